/*
 * Writes sample cover pages and trigger files, checks that OnsiteConfig.GetPageType classifies
 * each one, and parses them through a ParserProxy that a ParserLoader built for the test's config.
 * Parsed fields collect in a case-insensitive table that maps each name to an ArrayList of values.
 * Field joins those values with | so they compare as one string. The PDF tests build their input
 * with iTextSharp, placing form fields and text so that reading order and the terminator text XXXX
 * decide what is kept.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;
using com.welnotia.config;
using com.welnotia.ixmefen;
using iTextSharp.text;
using iTextSharp.text.pdf;
using Xunit;

namespace OnsiteTests.Config
{
	/// <summary>
	/// Cover pages classified by GetPageType and parsed through a ParserProxy in the parser AppDomain.
	/// </summary>
	[Collection("OnsiteRegistry")]
	public class ParserTests : IDisposable
	{
		private string m_sDir;
		private OnsiteConfig m_cfg;
		private ParserLoader m_loader = new ParserLoader();
		private ParserProxy m_parser;
		private CaseInsensitiveHashtable m_fields = new CaseInsensitiveHashtable();

		public ParserTests()
		{
			m_sDir = Path.Combine(Path.GetTempPath(), "parsetest" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(m_sDir);
			m_cfg = ConfigTests.NewConfig(m_sDir);
			// The parser is built from the config after NewConfig has cleared the registry values,
			// so it parses with that config's settings; there is one parser per test.
			m_parser = m_loader.NewParser(m_cfg);
		}

		public void Dispose()
		{
			m_loader.Unload();
			Directory.Delete(m_sDir, true);
		}

		private string WriteFile(string sName, string sText)
		{
			string sFile = Path.Combine(m_sDir, sName);
			// ASCII bytes written as given, with no byte-order mark, so the escape characters
			// reach the parser unchanged.
			File.WriteAllBytes(sFile, Encoding.ASCII.GetBytes(sText));
			return sFile;
		}

		private string Field(string sName)
		{
			ArrayList values = (ArrayList)m_fields[sName];
			// Null when the name was never found; the PDF tests rely on this to show a field was
			// left out.
			return values == null ? null : string.Join("|", (string[])values.ToArray(typeof(string)));
		}

		[Fact]
		public void PclCoverPageGivesFields()
		{
			string sFile = WriteFile("cover.pcl", "\x1b" + "E\x1b(8U\x1b*p100x200YName: John Smith\x1b*p100x300YRecipient: jsmith@example.com\f");
			Assert.Equal(CoverPageType.PCL, m_cfg.GetPageType(sFile));
			m_parser.ExtractFields(m_parser.ParsePCL(sFile), ref m_fields, true);
			// The lookup ignores case, so name finds the Name field. The value comes back without
			// the label's colon and the space after it.
			Assert.Equal("John Smith", Field("name"));
			Assert.Equal("jsmith@example.com", Field("Recipient"));
		}

		[Fact]
		public void TextTriggerFileGivesFields()
		{
			// The comment line and the empty line must both be skipped; only the two Name= and
			// Recipient= lines become fields.
			string sFile = WriteFile("trigger.txt", "# comment\r\nName=John Smith\r\n\r\nRecipient=jsmith@example.com\r\n");
			Assert.Equal(CoverPageType.TXT, m_cfg.GetPageType(sFile));
			m_parser.ExtractFields(m_parser.ParseText(sFile), ref m_fields, true);
			Assert.Equal("John Smith", Field("Name"));
			Assert.Equal("jsmith@example.com", Field("recipient"));
		}

		[Fact]
		public void XmlFileGivesXPathFields()
		{
			string sFile = WriteFile("package.xml", "<SDXPackage><loannumber> 4711 </loannumber><recipientemail>jsmith@example.com</recipientemail></SDXPackage>");
			Assert.Equal(CoverPageType.XML, m_cfg.GetPageType(sFile));
			ArrayList xpaths = m_cfg.ServiceConf.XPaths;
			m_parser.ParseXML(sFile, ref m_fields, ref xpaths);
			// The names come from the config's default XPaths: loannumber is stored as LoanNumber
			// with its surrounding spaces trimmed, and recipientemail as Recipient.
			Assert.Equal("4711", Field("LoanNumber"));
			Assert.Equal("jsmith@example.com", Field("Recipient"));
			// Exactly two fields: nothing outside the XPath matches, not even the root element, is
			// added.
			Assert.Equal(2, m_fields.Count);
		}

		[Fact]
		public void PdfFormFieldsAreReadInRowOrderUpToTerminator()
		{
			string sFile = Path.Combine(m_sDir, "form.pdf");
			using (FileStream stream = File.Create(sFile))
			{
				Document doc = new Document(PageSize.A4);
				PdfWriter writer = PdfWriter.GetInstance(doc, stream);
				doc.Open();
				doc.Add(new Paragraph("Cover page"));
				AddField(writer, "Name", "John Smith", 50, 700);
				AddField(writer, "Left", "L", 50, 650);
				// End holds XXXX and shares a row with Left and Right. The asserts show fields are
				// read top to bottom and left to right until the terminator: Left at x 50 is kept,
				// while Right at x 350 and the lower row Below are not.
				AddField(writer, "End", "XXXX", 200, 650);
				AddField(writer, "Right", "R", 350, 650);
				AddField(writer, "Below", "B", 50, 600);
				doc.Close();
			}
			Assert.Equal(CoverPageType.PDF, m_cfg.GetPageType(sFile));
			m_parser.ParsePDFForm(sFile, ref m_fields, null);
			Assert.Equal("John Smith", Field("Name"));
			Assert.Equal("L", Field("Left"));
			Assert.Null(Field("Right"));
			Assert.Null(Field("Below"));
		}

		private static void AddField(PdfWriter writer, string sName, string sValue, float x, float y)
		{
			// PDF coordinates start at the bottom left, so a field with a larger y sits higher on
			// the page and is read earlier.
			TextField field = new TextField(writer, new Rectangle(x, y, x + 100, y + 20), sName);
			field.Text = sValue;
			writer.AddAnnotation(field.GetTextField());
		}

		[Fact]
		public void PdfTextStopsAtPageStartingWithTerminator()
		{
			string sFile = Path.Combine(m_sDir, "text.pdf");
			using (FileStream stream = File.Create(sFile))
			{
				Document doc = new Document(PageSize.A4);
				PdfWriter.GetInstance(doc, stream);
				doc.Open();
				// The first page begins with XXXX. The lines after it on that page are still read,
				// and nothing from the next page is.
				doc.Add(new Paragraph("XXXX"));
				doc.Add(new Paragraph("Name: John Smith"));
				doc.Add(new Paragraph("Recipient: jsmith@example.com"));
				doc.NewPage();
				doc.Add(new Paragraph("Other: not on the cover page"));
				doc.Close();
			}
			m_parser.ParsePDFText(sFile, ref m_fields, false, null);
			Assert.Equal("John Smith", Field("Name"));
			Assert.Equal("jsmith@example.com", Field("Recipient"));
			// Other is on the second page, so the text parse has stopped after the cover page.
			Assert.Null(Field("Other"));
		}
	}
}
