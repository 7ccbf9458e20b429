/*
 * Lists the results a mail filter returns, which decide how each queued message continues.
 */
namespace com.welnotia.smtp
{
	public enum SMTPAction
	{
		handled,
		reject,
		pass,
		relay,
		ixmefen
	}
}
