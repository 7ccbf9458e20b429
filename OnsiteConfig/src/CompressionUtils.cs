using System.IO;
using System.IO.Compression;

namespace com.welnotia.ixmefen
{
	/// <summary>
	/// Compresses attachments for the web service (one gzip stream).
	/// </summary>
	public class CompressionUtils
	{
		public static void CompressFile(string sSrc, string sDest)
		{
			using( FileStream src = File.OpenRead(sSrc) )
				CompressStream(src, sDest);
		}

		public static void CompressStream(Stream src, string sDest)
		{
			using( FileStream dest = File.Create(sDest) )
			using( GZipStream zip = new GZipStream(dest, CompressionMode.Compress) )
				src.CopyTo(zip);
		}
	}
}
