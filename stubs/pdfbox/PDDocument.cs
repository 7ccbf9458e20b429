// Stand-in for PDFBox (org.pdfbox, not served by any registry): only the members that
// ParserProxy.ParsePDFText calls. The PDF is read by PdfPig.
using System;
using UglyToad.PdfPig;
using UglyToad.PdfPig.Exceptions;

namespace org.pdfbox.pdmodel
{
	/// <summary>
	/// An opened PDF file. An encrypted file that cannot be opened without a password is held
	/// closed until decrypt is called.
	/// </summary>
	public class PDDocument
	{
		private string m_sFile;
		private PdfDocument m_doc;
		private bool m_bEncrypted;

		public static PDDocument load(string sFile)
		{
			PDDocument pdDoc = new PDDocument();
			pdDoc.m_sFile = sFile;
			try
			{
				pdDoc.m_doc = PdfDocument.Open(sFile);
				pdDoc.m_bEncrypted = pdDoc.m_doc.IsEncrypted;
			}
			catch( PdfDocumentEncryptedException )
			{
				pdDoc.m_bEncrypted = true;
			}
			return pdDoc;
		}

		public bool isEncrypted()
		{
			return m_bEncrypted;
		}

		public void decrypt(string sPassword)
		{
			close();
			ParsingOptions options = new ParsingOptions();
			options.Password = sPassword;
			m_doc = PdfDocument.Open(m_sFile, options);
		}

		public int getNumberOfPages()
		{
			return Document.NumberOfPages;
		}

		public void close()
		{
			if( m_doc != null )
				m_doc.Dispose();
			m_doc = null;
		}

		internal PdfDocument Document
		{
			get
			{
				if( m_doc == null )
					throw new InvalidOperationException("The PDF document is encrypted or closed: " + m_sFile);
				return m_doc;
			}
		}
	}
}
