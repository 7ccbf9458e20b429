// Stand-in for LumiSoft.Net (not served by any registry): MIME parsing of a received message,
// only the members the SMTP proxy uses, handing on to MimeKit.
using System;
using System.Collections;
using System.IO;
using MimeKit;

namespace LumiSoft.Net.Mime
{
	/// <summary>
	/// Parses a whole RFC 822 message.
	/// </summary>
	public class MimeParser
	{
		private MimeMessage m_Message;
		private bool m_bNormalizeAddresses = false;
		private MimeEntry[] m_arrAttachments;

		public MimeParser(byte[] msg)
		{
			m_Message = MimeMessage.Load(new MemoryStream(msg));
		}

		/// <summary>
		/// When set, To, Cc and Bcc return bare local@domain addresses.
		/// </summary>
		public bool NormalizeAddresses
		{
			get { return m_bNormalizeAddresses; }
			set { m_bNormalizeAddresses = value; }
		}

		/// <summary>
		/// Bare address of the first sender, or null.
		/// </summary>
		public string From
		{
			get
			{
				foreach (MailboxAddress box in m_Message.From.Mailboxes)
				{
					return box.Address;
				}
				return null;
			}
		}

		public string[] To
		{
			get { return GetAddresses(m_Message.To); }
		}

		public string[] Cc
		{
			get { return GetAddresses(m_Message.Cc); }
		}

		public string[] Bcc
		{
			get { return GetAddresses(m_Message.Bcc); }
		}

		public string Subject
		{
			get { return m_Message.Subject; }
		}

		public string BodyText
		{
			get { return m_Message.TextBody; }
		}

		/// <summary>
		/// True for a mail marked "Sensitivity: Company-Confidential".
		/// </summary>
		public bool Confidential
		{
			get
			{
				string s = m_Message.Headers["Sensitivity"];
				return s != null && string.Compare(s.Trim(), "Company-Confidential", true) == 0;
			}
		}

		/// <summary>
		/// Host name after "from" in the newest Received header, or null.
		/// </summary>
		public string ReceivedFrom
		{
			get
			{
				string s = m_Message.Headers[HeaderId.Received];
				if (s == null)
				{
					return null;
				}
				string[] arrTokens = s.Split(new char[]{' ', '\t', '\r', '\n'}, StringSplitOptions.RemoveEmptyEntries);
				for (int i = 0; i < arrTokens.Length - 1; i++)
				{
					if (string.Compare(arrTokens[i], "from", true) == 0)
					{
						return arrTokens[i + 1];
					}
				}
				return null;
			}
		}

		/// <summary>
		/// Attached files (decoded), each with a file name.
		/// </summary>
		public MimeEntry[] Attachments
		{
			get
			{
				if (m_arrAttachments == null)
				{
					ArrayList list = new ArrayList();
					foreach (MimeEntity entity in m_Message.BodyParts)
					{
						MemoryStream stream = new MemoryStream();
						string sName = null;
						MimePart part = entity as MimePart;
						MessagePart msgPart = entity as MessagePart;
						if (part != null && (part.IsAttachment || part.FileName != null))
						{
							if (part.Content != null)
							{
								part.Content.DecodeTo(stream);
							}
							sName = part.FileName;
						}
						else if (msgPart != null && msgPart.IsAttachment)
						{
							msgPart.Message.WriteTo(stream);
							sName = msgPart.ContentDisposition.FileName;
						}
						else
						{
							continue;
						}
						if (sName == null || sName.Length == 0)
						{
							sName = "attachment" + (list.Count + 1);
						}
						list.Add(new MimeEntry(sName, stream.ToArray(), entity.ContentType.MimeType));
					}
					m_arrAttachments = (MimeEntry[])list.ToArray(typeof(MimeEntry));
				}
				return m_arrAttachments;
			}
		}

		private string[] GetAddresses(InternetAddressList addresses)
		{
			ArrayList list = new ArrayList();
			foreach (MailboxAddress box in addresses.Mailboxes)
			{
				list.Add(m_bNormalizeAddresses ? box.Address : box.ToString());
			}
			return (string[])list.ToArray(typeof(string));
		}
	}

	/// <summary>
	/// One attached file of a parsed message.
	/// </summary>
	public class MimeEntry
	{
		private string m_sFileName;
		private byte[] m_arrData;
		private string m_sContentType;

		internal MimeEntry(string sFileName, byte[] arrData, string sContentType)
		{
			m_sFileName = sFileName;
			m_arrData = arrData;
			m_sContentType = sContentType;
		}

		public string FileName
		{
			get { return m_sFileName; }
		}

		public byte[] Data
		{
			get { return m_arrData; }
		}

		public string ContentType
		{
			get { return m_sContentType; }
		}
	}
}
