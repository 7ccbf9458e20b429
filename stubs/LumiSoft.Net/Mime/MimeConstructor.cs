// Stand-in for LumiSoft.Net (not served by any registry): only the members the project calls.
// The message is built by MimeKit.
using System.IO;
using MimeKit;

namespace LumiSoft.Net.Mime
{
	/// <summary>
	/// Builds a plain text RFC 822 message.
	/// </summary>
	public class MimeConstructor
	{
		private string[] m_to = new string[0];
		private string m_sFrom = "";
		private string m_sSubject = "";
		private string m_sBody = "";

		public string[] To
		{
			get { return m_to; }
			set { m_to = value; }
		}

		public string From
		{
			get { return m_sFrom; }
			set { m_sFrom = value; }
		}

		public string Subject
		{
			get { return m_sSubject; }
			set { m_sSubject = value; }
		}

		public string Body
		{
			get { return m_sBody; }
			set { m_sBody = value; }
		}

		/// <summary>
		/// The whole message as bytes.
		/// </summary>
		public byte[] ConstructBinaryMime()
		{
			MimeMessage msg = new MimeMessage();
			if( m_sFrom != null && m_sFrom.Length > 0 )
				msg.From.Add(MailboxAddress.Parse(m_sFrom));
			if( m_to != null )
			{
				foreach( string sTo in m_to )
					msg.To.Add(MailboxAddress.Parse(sTo));
			}
			msg.Subject = m_sSubject == null ? "" : m_sSubject;
			TextPart body = new TextPart("plain");
			body.Text = m_sBody == null ? "" : m_sBody;
			msg.Body = body;
			using( MemoryStream stream = new MemoryStream() )
			{
				msg.WriteTo(stream);
				return stream.ToArray();
			}
		}
	}
}
