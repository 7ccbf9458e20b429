// Stand-in for LumiSoft.Net (not served by any registry): only the members the project calls.
namespace LumiSoft.Net
{
	/// <summary>
	/// TLS policy of an SMTP connection (stored in the config as its int value).
	/// </summary>
	public enum SMTPOptionTLS
	{
		none = 0,
		optional = 1,
		required = 2
	}
}
