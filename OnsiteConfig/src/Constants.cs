namespace com.welnotia.ixmefen
{
	/// <summary>
	/// Result strings of the IXMEFEN web service calls.
	/// </summary>
	public class Constants
	{
		public const string WS_RESULT_YES = "YES";
		public const string WS_RESULT_NO = "NO";
		public const string WS_RESULT_OK = "OK";
		public const string WS_RESULT_ERROR = "ERROR";
	}
}
