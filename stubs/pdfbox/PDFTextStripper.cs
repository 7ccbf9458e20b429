// Stand-in for PDFBox (org.pdfbox, not served by any registry): only the members that
// ParserProxy.ParsePDFText calls. Text is taken by PdfPig in reading order, one text line a line.
using System.Text;
using UglyToad.PdfPig.Content;
using UglyToad.PdfPig.DocumentLayoutAnalysis.TextExtractor;
using org.pdfbox.pdmodel;

namespace org.pdfbox.util
{
	/// <summary>
	/// Text of the pages from StartPage to EndPage (1-based, inclusive).
	/// </summary>
	public class PDFTextStripper
	{
		private int m_nStartPage = 1;
		private int m_nEndPage = int.MaxValue;

		public void setStartPage(int nPage)
		{
			m_nStartPage = nPage;
		}

		public void setEndPage(int nPage)
		{
			m_nEndPage = nPage;
		}

		public string getText(PDDocument doc)
		{
			StringBuilder sb = new StringBuilder();
			int nEnd = System.Math.Min(m_nEndPage, doc.getNumberOfPages());
			for( int nPage = m_nStartPage; nPage <= nEnd; nPage++ )
			{
				Page page = doc.Document.GetPage(nPage);
				sb.Append(ContentOrderTextExtractor.GetText(page));
				sb.Append("\n");
			}
			return sb.ToString();
		}
	}
}
