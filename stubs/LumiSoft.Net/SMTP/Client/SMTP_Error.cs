// Stand-in for LumiSoft.Net (not served by any registry): only the members the project calls.
namespace LumiSoft.Net.SMTP.Client
{
	public enum SMTP_ErrorType
	{
		UnKnown,
		ConnectionError,
		InvalidEmailAddress
	}

	/// <summary>
	/// An error of a send job.
	/// </summary>
	public class SMTP_Error
	{
		private SMTP_ErrorType m_type;
		private string m_sErrorText;

		public SMTP_Error(SMTP_ErrorType type, string sErrorText)
		{
			m_type = type;
			m_sErrorText = sErrorText;
		}

		public SMTP_ErrorType ErrorType
		{
			get { return m_type; }
		}

		public string ErrorText
		{
			get { return m_sErrorText; }
		}

		public override string ToString()
		{
			return m_type + ": " + m_sErrorText;
		}
	}

	public delegate void SMTP_Error_EventHandler(object sender, SMTP_Error err, object userData);

	public delegate void SMTP_SendJob_EventHandler(object sender, SendJob_EventArgs e);
}
