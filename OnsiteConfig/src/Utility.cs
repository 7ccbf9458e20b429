using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;

namespace com.welnotia.ixmefen
{
	/// <summary>
	/// Helpers shared by the onsite parts: the product event log ("SDX", source "SDXOnsite"),
	/// folder checks, versions, URL hashes and thumbprint text.
	/// </summary>
	public class Utility
	{
		public const string EVENT_LOG = "SDX";
		public const string EVENT_SOURCE = "SDXOnsite";

		public static EventLog GetEventLog()
		{
			if( !EventLog.SourceExists(EVENT_SOURCE) )
				EventLog.CreateEventSource(EVENT_SOURCE, EVENT_LOG);
			return new EventLog(EVENT_LOG, ".", EVENT_SOURCE);
		}

		public static void Log(string sMsg)
		{
			WriteEntry(sMsg, EventLogEntryType.Information);
		}

		public static void LogError(string sMsg)
		{
			WriteEntry(sMsg, EventLogEntryType.Error);
		}

		public static void LogWarning(string sMsg)
		{
			WriteEntry(sMsg, EventLogEntryType.Warning);
		}

		private static void WriteEntry(string sMsg, EventLogEntryType type)
		{
			try
			{
				using( EventLog evt = GetEventLog() )
					evt.WriteEntry(sMsg, type);
			}
			catch( Exception )
			{
			}
		}

		/// <summary>
		/// True if files can be created, written and deleted in the folder.
		/// </summary>
		public static bool TestDirectoryAccess(string sDir)
		{
			try
			{
				string sFile = Path.Combine(sDir, Guid.NewGuid().ToString("N") + ".tmp");
				File.WriteAllText(sFile, "test");
				File.Delete(sFile);
				return true;
			}
			catch( Exception )
			{
				return false;
			}
		}

		/// <summary>
		/// Version of the loaded assembly with that simple name, or null.
		/// </summary>
		public static Version GetAssemblyVersion(string sAssemblyName)
		{
			foreach( Assembly asm in AppDomain.CurrentDomain.GetAssemblies() )
			{
				AssemblyName name = asm.GetName();
				if( string.Compare(name.Name, sAssemblyName, true) == 0 )
					return name.Version;
			}
			return null;
		}

		/// <summary>
		/// File-name safe hash of a URL, the same on every run and runtime: MD5 of the lower-cased
		/// URL without trailing '/', as hex.
		/// </summary>
		public static string GetCanonicalHash(string sUrl)
		{
			string sCanonical = (sUrl == null ? "" : sUrl.Trim().ToLowerInvariant().TrimEnd('/'));
			using( MD5 md5 = MD5.Create() )
			{
				byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(sCanonical));
				return BitConverter.ToString(hash).Replace("-", "").ToLowerInvariant();
			}
		}

		/// <summary>
		/// Bytes as space-separated lower-case hex without zero padding ("35 8a 9d 6 d4").
		/// </summary>
		public static string BytesToString(byte[] data)
		{
			if( data == null )
				return null;
			StringBuilder sb = new StringBuilder();
			foreach( byte b in data )
			{
				if( sb.Length > 0 )
					sb.Append(' ');
				sb.Append(b.ToString("x"));
			}
			return sb.ToString();
		}

		public static byte[] StringBytesToBytes(string s)
		{
			if( s == null )
				return null;
			string[] parts = s.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
			byte[] data = new byte[parts.Length];
			for( int i = 0; i < parts.Length; i++ )
				data[i] = Convert.ToByte(parts[i], 16);
			return data;
		}
	}
}
