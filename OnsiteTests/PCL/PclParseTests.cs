using System;
using System.Collections;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using Xunit;

namespace OnsiteTests.PCL
{
	public class PclParseTests
	{
		// Reset, letter paper size, a listed symbol set, then two fields at their own positions.
		private const string COVER_PAGE = "\x1b" + "E\x1b&l2A\x1b(8U\x1b*p100x200YName: John Smith\x1b*p100x300YRecipient: jsmith@example.com\f";

		private static Hashtable ToPairs(string sResult)
		{
			Hashtable tblPairs = new Hashtable();
			foreach (string sPair in sResult.Split(';'))
			{
				int nIndex = sPair.IndexOf('=');
				if (nIndex > 0)
					tblPairs[sPair.Substring(0, nIndex)] = sPair.Substring(nIndex + 1);
			}
			return tblPairs;
		}

		private static Hashtable ParsePage(string sPage)
		{
			string sFile = Path.GetTempFileName();
			try
			{
				File.WriteAllBytes(sFile, Encoding.ASCII.GetBytes(sPage));
				return ToPairs(new PCLParser.Parse().getValuePairs(sFile));
			}
			finally
			{
				File.Delete(sFile);
			}
		}

		[Fact]
		public void ParsePclCoverPageGivesNameValuePairs()
		{
			Hashtable tblPairs = ParsePage(COVER_PAGE);

			Assert.Equal("2", tblPairs["FieldCount"]);
			Assert.Equal("John Smith", tblPairs["Name"]);
			Assert.Equal("jsmith@example.com", tblPairs["Recipient"]);
		}

		[Fact]
		public void RasterRowPayloadIsSkippedNotReadAsPageBreak()
		{
			// A compressed raster row ("2m" combined before the count) whose payload holds a form feed byte.
			string sPage = COVER_PAGE.Replace("\x1b*p100x300Y", "\x1b*r1A\x1b*b2m3W\x01\f\x02\x1b*rB\x1b*p100x300Y");
			Hashtable tblPairs = ParsePage(sPage);

			Assert.Equal("John Smith", tblPairs["Name"]);
			Assert.Equal("jsmith@example.com", tblPairs["Recipient"]);
		}

		[Fact]
		public void UnknownSymbolSetIsRejectedAndCrossesDomains()
		{
			PCLParser.Parse parser = new PCLParser.Parse();
			PCLParser.InvalidSymbolSetException ex = Assert.Throws<PCLParser.InvalidSymbolSetException>(() => parser.SymbolSets = "8u;99q");

			// The parser runs in its own AppDomain, so its exception must serialize.
			BinaryFormatter formatter = new BinaryFormatter();
			MemoryStream strm = new MemoryStream();
			formatter.Serialize(strm, ex);
			strm.Position = 0;
			Assert.Equal("Invalid symbol set 99q", ((Exception)formatter.Deserialize(strm)).Message);
		}
	}
}
