/*
 * Sends a Mail through the SMTP smart host and port set in the service configuration, after
 * building a MIME message from its recipients, sender, subject and body. Send attaches handlers
 * that log when a job starts, completes or errors. The Mail is passed as user data so the handlers
 * can log its subject. Each error overwrites the text that LastError returns.
 */
using com.welnotia.ixmefen;
using LumiSoft.Net.Mime;
using LumiSoft.Net.SMTP.Client;

namespace com.welnotia.config
{
	public class SendMail
	{
		private OnsiteConfig m_cfg;
		private string m_sLastError;
		private Logger m_logger;

		public SendMail(OnsiteConfig cfg)
		{
			m_cfg = cfg;
			m_logger = new Logger();
			m_logger.Prefix = "SendMail";
			m_logger.LogDir = cfg.ServiceConf.PathLog;
			m_logger.EnableLog = cfg.ServiceConf.LogSendMail;
		}

		/// <summary>
		/// With bSync true, the result is whatever the synchronous SMTP send returns. Otherwise the
		/// send is only started and true is returned at once, so failures then show up only through
		/// the error handler and LastError.
		/// </summary>
		public bool Send(Mail mail, bool bSync)
		{
			bool bRet = false;

			MimeConstructor mailCtor = new MimeConstructor();
			mailCtor.To = (string[])mail.To.ToArray(typeof(string));
			mailCtor.From = mail.From;
			mailCtor.Subject = mail.Subject;
			mailCtor.Body = mail.Body;

			// Send mail
			SMTP_Client smtp = new SMTP_Client();
			smtp.UseSmartHost = true;
			smtp.SmartHost = m_cfg.ServiceConf.SMTPHost;
			smtp.Port = m_cfg.ServiceConf.SMTPPort;
			smtp.Error += new SMTP_Error_EventHandler(OnSendError);
			smtp.NewSendJob += new SMTP_SendJob_EventHandler(OnNewSendJob);
			smtp.SendJobCompleted += new SMTP_SendJob_EventHandler(OnSendJobCompleted);

			if( bSync ) // Synchronized send
				bRet = smtp.Send(mailCtor.To, mailCtor.From, mailCtor.ConstructBinaryMime(), mail);
			else
			{
				smtp.BeginSend(mailCtor.To, mailCtor.From, mailCtor.ConstructBinaryMime(), mail);
				bRet = true;
			}

			return bRet;
		}

		private void OnSendError(object sender, SMTP_Error err, object objUserData)
		{
			m_sLastError = err.ToString();
			m_logger.Log(Logger.LogType.Error, m_sLastError);
			Utility.LogError(m_sLastError);
		}

		/// <summary>
		/// Any defective addresses reported for the job cause the whole job to be logged as failed.
		/// </summary>
		private void OnSendJobCompleted(object sender, SendJob_EventArgs evt)
		{
			if( evt.DeffectiveEmails!=null && evt.DeffectiveEmails.Length>0 )
				m_logger.Log(Logger.LogType.Error, "Failed " + evt + ", " + ((Mail)evt.UserData).Subject);
			else
				m_logger.Log(Logger.LogType.Info, "Done " + evt + ", " + ((Mail)evt.UserData).Subject);
		}

		private void OnNewSendJob(object sender, SendJob_EventArgs evt)
		{
			m_logger.Log(Logger.LogType.Info, "Sending " + evt + ", " + ((Mail)evt.UserData).Subject);
		}

		public string LastError
		{
			get { return m_sLastError; }
		}
	}
}
