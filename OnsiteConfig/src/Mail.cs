/*
 * Holds one outgoing message: sender, subject, body, a recipient list, an attachment list and a
 * flag about deleting attachments. SendMail reads the recipients, sender, subject and body from
 * it.
 */
using System;
using System.Collections;

namespace com.welnotia.config
{
	public class Mail
	{
		private ArrayList m_arrTo = new ArrayList();
		private string m_sFrom;
		private string m_sSubject;
		private string m_sBody;
		private ArrayList m_arrAttach = new ArrayList();
		private bool m_bDeleteAttach;

		public Mail()
		{
		}

		public string From { get { return m_sFrom; } set { m_sFrom = value; } }
		public string Subject { get { return m_sSubject; } set { m_sSubject = value; } }
		public string Body { get { return m_sBody; } set { m_sBody = value; } }
		public ArrayList To { get { return m_arrTo; } }
		public ArrayList Attach { get { return m_arrAttach; } }
		public bool DeleteAttachments { get { return m_bDeleteAttach; } set { m_bDeleteAttach = value; } }

		public void AddRecipient(string sTo)
		{
			// A string containing a semicolon is split into one entry per part, with no trimming,
			// so "a@x;b@y" adds two entries and a trailing ";" adds an empty one.
			if( sTo.IndexOf(";")>=0 )
				m_arrTo.AddRange(sTo.Split(';'));
			else
				m_arrTo.Add(sTo);
		}
	}
}
