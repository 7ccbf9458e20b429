// Stand-in for LumiSoft.Net (not served by any registry): only the members the project calls.
namespace LumiSoft.Net.SMTP.Client
{
	/// <summary>
	/// A send job: its id, the caller's user data and the recipients the server refused.
	/// </summary>
	public class SendJob_EventArgs
	{
		private string m_sJobID;
		private object m_userData;
		private string[] m_deffectiveEmails;

		public SendJob_EventArgs(string sJobID, object userData, string[] deffectiveEmails)
		{
			m_sJobID = sJobID;
			m_userData = userData;
			m_deffectiveEmails = deffectiveEmails;
		}

		public string JobID
		{
			get { return m_sJobID; }
		}

		public object UserData
		{
			get { return m_userData; }
		}

		public string[] DeffectiveEmails
		{
			get { return m_deffectiveEmails; }
		}

		public override string ToString()
		{
			string sText = "job " + m_sJobID;
			if( m_deffectiveEmails != null && m_deffectiveEmails.Length > 0 )
				sText += " refused: " + string.Join(";", m_deffectiveEmails);
			return sText;
		}
	}

	/// <summary>
	/// Progress of a message being sent (nothing raises it: the project never subscribes).
	/// </summary>
	public class PartOfMessage_EventArgs
	{
	}
}
