// Stand-in for LumiSoft.Net (not served by any registry): only the members the project calls.
namespace LumiSoft.Net
{
	/// <summary>
	/// Constants of the mail store.
	/// </summary>
	public class Core
	{
		/// <summary>Extension of a spooled message file.</summary>
		public const string MSG_FILE_EXT = ".spool";
		/// <summary>Buffer size for message files.</summary>
		public const int FILE_BUFF_SIZE = 32768;
	}
}
