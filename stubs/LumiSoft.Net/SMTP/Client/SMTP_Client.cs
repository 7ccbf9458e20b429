// Stand-in for LumiSoft.Net (not served by any registry): only the members the project calls.
// Messages are sent by MailKit, to the smart host or to each recipient domain's mail host.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using MailKit.Net.Smtp;
using MailKit.Security;
using MimeKit;

namespace LumiSoft.Net.SMTP.Client
{
	/// <summary>
	/// Sends a message to a list of recipients, synchronously or in the background, and reports
	/// each job through NewSendJob, Error and SendJobCompleted with the caller's user data.
	/// </summary>
	public class SMTP_Client
	{
		private bool m_bUseSmartHost;
		private string m_sSmartHost = "";
		private int m_nPort = 25;
		private string[] m_dnsServers;
		private X509Certificate2 m_cert;
		private SMTPOptionTLS m_tls = SMTPOptionTLS.none;

		public event SMTP_Error_EventHandler Error;
		public event SMTP_SendJob_EventHandler NewSendJob;
		public event SMTP_SendJob_EventHandler SendJobCompleted;

		public bool UseSmartHost
		{
			get { return m_bUseSmartHost; }
			set { m_bUseSmartHost = value; }
		}

		public string SmartHost
		{
			get { return m_sSmartHost; }
			set { m_sSmartHost = value; }
		}

		public int Port
		{
			get { return m_nPort; }
			set { m_nPort = value; }
		}

		/// <summary>
		/// DNS servers asked for the recipient domains' MX records when no smart host is used.
		/// </summary>
		public string[] DnsServers
		{
			get { return m_dnsServers; }
			set { m_dnsServers = value; }
		}

		/// <summary>
		/// Client certificate (PFX file, password, SHA-1 thumbprint) and the STARTTLS policy.
		/// </summary>
		public void SetSSLCredentials(string sCertStore, string sCertStorePassword, byte[] certThumbPrint, SMTPOptionTLS tls)
		{
			m_tls = tls;
			m_cert = null;
			if( sCertStore == null || sCertStore.Length == 0 || !File.Exists(sCertStore) )
				return;
			X509Certificate2Collection certs = new X509Certificate2Collection();
			certs.Import(sCertStore, sCertStorePassword, X509KeyStorageFlags.DefaultKeySet);
			foreach( X509Certificate2 cert in certs )
			{
				if( certThumbPrint == null || BitConverter.ToString(cert.GetCertHash()) == BitConverter.ToString(certThumbPrint) )
				{
					m_cert = cert;
					break;
				}
			}
		}

		/// <summary>
		/// Sends a message file; the file is read before the call returns.
		/// </summary>
		public bool Send(string[] to, string from, string sMessageFile, object userData)
		{
			return Send(to, from, File.ReadAllBytes(sMessageFile), userData);
		}

		/// <summary>
		/// Sends the message now. False if it reached no server or any recipient was refused.
		/// </summary>
		public bool Send(string[] to, string from, byte[] message, object userData)
		{
			string sJobID = Guid.NewGuid().ToString();
			if( NewSendJob != null )
				NewSendJob(this, new SendJob_EventArgs(sJobID, userData, null));

			ArrayList deffective = new ArrayList();
			bool bOK = true;
			try
			{
				MimeMessage msg;
				using( MemoryStream stream = new MemoryStream(message) )
					msg = MimeMessage.Load(stream);
				MailboxAddress sender = new MailboxAddress("", from == null ? "" : from);

				// one connection per mail host: the smart host, or each recipient's domain
				Hashtable hosts = new Hashtable();
				foreach( string sTo in to )
				{
					string sHost = m_bUseSmartHost ? m_sSmartHost : GetMailHost(sTo.Substring(sTo.LastIndexOf('@') + 1));
					if( hosts[sHost] == null )
						hosts[sHost] = new List<MailboxAddress>();
					((List<MailboxAddress>)hosts[sHost]).Add(new MailboxAddress("", sTo));
				}
				foreach( DictionaryEntry entry in hosts )
				{
					try
					{
						SendToHost((string)entry.Key, m_bUseSmartHost ? m_nPort : 25, msg, sender, (List<MailboxAddress>)entry.Value, deffective);
					}
					catch( Exception ex )
					{
						bOK = false;
						OnError(new SMTP_Error(SMTP_ErrorType.ConnectionError, entry.Key + ": " + ex.Message), userData);
					}
				}
			}
			catch( Exception ex )
			{
				bOK = false;
				OnError(new SMTP_Error(SMTP_ErrorType.UnKnown, ex.Message), userData);
			}

			string[] deffectiveEmails = (string[])deffective.ToArray(typeof(string));
			if( deffectiveEmails.Length > 0 )
			{
				bOK = false;
				OnError(new SMTP_Error(SMTP_ErrorType.InvalidEmailAddress, "Recipients refused: " + string.Join(";", deffectiveEmails)), userData);
			}
			if( SendJobCompleted != null )
				SendJobCompleted(this, new SendJob_EventArgs(sJobID, userData, deffectiveEmails));
			return bOK;
		}

		/// <summary>
		/// Sends the message on a pool thread; the outcome comes through the events.
		/// </summary>
		public void BeginSend(string[] to, string from, byte[] message, object userData)
		{
			new Thread(delegate() { Send(to, from, message, userData); }).Start();
		}

		private void SendToHost(string sHost, int nPort, MimeMessage msg, MailboxAddress sender, List<MailboxAddress> recipients, ArrayList deffective)
		{
			using( Client client = new Client(deffective) )
			{
				client.ServerCertificateValidationCallback = delegate { return true; };
				if( m_cert != null )
				{
					client.ClientCertificates = new X509CertificateCollection();
					client.ClientCertificates.Add(m_cert);
				}
				SecureSocketOptions options = SecureSocketOptions.None;
				if( m_tls == SMTPOptionTLS.optional )
					options = SecureSocketOptions.StartTlsWhenAvailable;
				else if( m_tls == SMTPOptionTLS.required )
					options = SecureSocketOptions.StartTls;
				client.Connect(sHost, nPort, options);
				try
				{
					client.Send(msg, sender, recipients);
				}
				catch( Exception )
				{
					// no error of its own when every recipient of this host was refused
					foreach( MailboxAddress recipient in recipients )
					{
						if( !deffective.Contains(recipient.Address) )
							throw;
					}
				}
				client.Disconnect(true);
			}
		}

		/// <summary>
		/// The MX host of lowest preference that the DNS servers name, else the domain itself.
		/// </summary>
		private string GetMailHost(string sDomain)
		{
			if( m_dnsServers == null )
				return sDomain;
			byte[] query = new byte[12 + sDomain.Length + 2 + 4];
			query[0] = (byte)Environment.TickCount;
			query[2] = 1;	// recursion desired
			query[5] = 1;	// one question
			int nPos = 12;
			foreach( string sLabel in sDomain.Split('.') )
			{
				query[nPos++] = (byte)sLabel.Length;
				System.Text.Encoding.ASCII.GetBytes(sLabel, 0, sLabel.Length, query, nPos);
				nPos += sLabel.Length;
			}
			query[nPos + 2] = 15;	// MX
			query[nPos + 4] = 1;	// IN
			foreach( string sServer in m_dnsServers )
			{
				try
				{
					using( UdpClient udp = new UdpClient(sServer, 53) )
					{
						udp.Client.ReceiveTimeout = 5000;
						udp.Send(query, query.Length);
						IPEndPoint endPoint = null;
						byte[] reply = udp.Receive(ref endPoint);
						string sHost = sDomain;
						int nBest = int.MaxValue;
						nPos = query.Length;
						for( int nAnswer = (reply[6] << 8) | reply[7]; nAnswer > 0; nAnswer-- )
						{
							ReadName(reply, ref nPos);
							int nType = (reply[nPos] << 8) | reply[nPos + 1];
							int nLength = (reply[nPos + 8] << 8) | reply[nPos + 9];
							nPos += 10;
							int nPref = (reply[nPos] << 8) | reply[nPos + 1];
							if( nType == 15 && nPref < nBest )
							{
								int nName = nPos + 2;
								sHost = ReadName(reply, ref nName);
								nBest = nPref;
							}
							nPos += nLength;
						}
						return sHost;
					}
				}
				catch( Exception )
				{
				}
			}
			return sDomain;
		}

		/// <summary>
		/// A domain name of a DNS message (labels and compression pointers); nPos moves past it.
		/// </summary>
		private static string ReadName(byte[] msg, ref int nPos)
		{
			string sName = "";
			int nNext = -1;
			int nAt = nPos;
			while( msg[nAt] != 0 )
			{
				if( (msg[nAt] & 0xC0) == 0xC0 )
				{
					if( nNext < 0 )
						nNext = nAt + 2;
					nAt = ((msg[nAt] & 0x3F) << 8) | msg[nAt + 1];
					continue;
				}
				sName += (sName.Length > 0 ? "." : "") + System.Text.Encoding.ASCII.GetString(msg, nAt + 1, msg[nAt]);
				nAt += msg[nAt] + 1;
			}
			nPos = nNext >= 0 ? nNext : nAt + 1;
			return sName;
		}

		private void OnError(SMTP_Error err, object userData)
		{
			if( Error != null )
				Error(this, err, userData);
		}

		/// <summary>
		/// MailKit client that notes refused recipients instead of failing the whole message.
		/// </summary>
		private class Client : SmtpClient
		{
			private ArrayList m_deffective;

			public Client(ArrayList deffective)
			{
				m_deffective = deffective;
			}

			protected override void OnRecipientNotAccepted(MimeMessage message, MailboxAddress mailbox, SmtpResponse response)
			{
				lock( m_deffective )
					m_deffective.Add(mailbox.Address);
			}
		}
	}
}
