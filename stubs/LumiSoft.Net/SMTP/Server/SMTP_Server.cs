// Stand-in for LumiSoft.Net's SMTP server (not served by any registry): a small SMTP listener on a
// TcpListener with only the members the SMTP proxy uses. Each session runs on its own thread (at most
// Threads at once); every received message is written to a unique file in TempPath, with a Received
// header naming the sending host, and handed to StoreMessage.
using System;
using System.ComponentModel;
using System.Collections;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;

namespace LumiSoft.Net.SMTP.Server
{
	public class SMTP_Server : Component
	{
		private int m_nPort = 25;
		private int m_nThreads = 100;
		private int m_nCommandIdleTimeOut = 60000;
		private int m_nSessionIdleTimeOut = 80000;
		private int m_nMaxBadCommands = 8;
		private int m_nMaxMessageSize = 1000000;
		private int m_nMaxRecipients = 100;
		private string m_sTempPath = "";
		private bool m_bLogCommands = false;
		private bool m_bEnableLogging = false;
		private string m_sLogDir = null;
		private string m_sCertFile = null;
		private string m_sCertPassword = null;
		private byte[] m_arrCertThumbPrint = null;
		private SMTPOptionTLS m_StartTLS = SMTPOptionTLS.none;

		private TcpListener m_Listener = null;
		private X509Certificate2 m_Certificate = null;
		private int m_nSessions = 0;
		private object m_LogLock = new object();

		public event LogEventHandler SessionLog;
		public event ErrorEventHandler SysError;
		public event ValidateIPHandler ValidateIPAddress;
		public event ValidateMailFromHandler ValidateMailFrom;
		public event ValidateMailToHandler ValidateMailTo;
		public event ValidateMailboxSize ValidateMailboxSize;
		public event AuthUserEventHandler AuthUser;
		public event NewMailEventHandler StoreMessage;

		public SMTP_Server(IContainer container)
		{
			container.Add(this);
		}

		#region Properties

		public int Port
		{
			get { return m_nPort; }
			set { m_nPort = value; }
		}

		/// <summary>
		/// Maximum number of concurrent sessions.
		/// </summary>
		public int Threads
		{
			get { return m_nThreads; }
			set { m_nThreads = value; }
		}

		/// <summary>
		/// Milliseconds a client may stay silent while sending message data.
		/// </summary>
		public int CommandIdleTimeOut
		{
			get { return m_nCommandIdleTimeOut; }
			set { m_nCommandIdleTimeOut = value; }
		}

		/// <summary>
		/// Milliseconds a client may stay silent between commands.
		/// </summary>
		public int SessionIdleTimeOut
		{
			get { return m_nSessionIdleTimeOut; }
			set { m_nSessionIdleTimeOut = value; }
		}

		public int MaxBadCommands
		{
			get { return m_nMaxBadCommands; }
			set { m_nMaxBadCommands = value; }
		}

		/// <summary>
		/// Maximum message size in bytes, 0 for no limit.
		/// </summary>
		public int MaxMessageSize
		{
			get { return m_nMaxMessageSize; }
			set { m_nMaxMessageSize = value; }
		}

		public int MaxRecipients
		{
			get { return m_nMaxRecipients; }
			set { m_nMaxRecipients = value; }
		}

		/// <summary>
		/// Folder the received messages are written to.
		/// </summary>
		public string TempPath
		{
			get { return m_sTempPath; }
			set { m_sTempPath = value; }
		}

		/// <summary>
		/// Log every command and reply, not only connections and errors.
		/// </summary>
		public bool LogCommands
		{
			get { return m_bLogCommands; }
			set { m_bLogCommands = value; }
		}

		public bool EnableLogging
		{
			get { return m_bEnableLogging; }
			set { m_bEnableLogging = value; }
		}

		public string LogDir
		{
			get { return m_sLogDir; }
			set { m_sLogDir = value; }
		}

		/// <summary>
		/// PFX file holding the server certificate for STARTTLS.
		/// </summary>
		public string CertFile
		{
			get { return m_sCertFile; }
			set { m_sCertFile = value; }
		}

		public string CertPassword
		{
			get { return m_sCertPassword; }
			set { m_sCertPassword = value; }
		}

		/// <summary>
		/// SHA-1 hash of the server certificate, looked up in the machine store when CertFile does not exist.
		/// </summary>
		public byte[] CertThumbPrint
		{
			get { return m_arrCertThumbPrint; }
			set { m_arrCertThumbPrint = value; }
		}

		/// <summary>
		/// none: no STARTTLS; optional: offered; required: MAIL is refused before STARTTLS.
		/// </summary>
		public SMTPOptionTLS StartTLS
		{
			get { return m_StartTLS; }
			set { m_StartTLS = value; }
		}

		/// <summary>
		/// Setting it starts or stops listening on Port; it stays false when the port cannot be opened (SysError).
		/// </summary>
		public bool Enabled
		{
			get { return m_Listener != null; }
			set
			{
				if (value && m_Listener == null)
				{
					StartListening();
				}
				else if (!value && m_Listener != null)
				{
					m_Listener.Stop();
					m_Listener = null;
				}
			}
		}

		#endregion

		private void StartListening()
		{
			try
			{
				m_Certificate = null;
				if (m_StartTLS != SMTPOptionTLS.none)
				{
					m_Certificate = LoadCertificate();
				}
				TcpListener listener = new TcpListener(IPAddress.Any, m_nPort);
				listener.Start();
				m_Listener = listener;
				Thread thread = new Thread(new ParameterizedThreadStart(AcceptLoop));
				thread.IsBackground = true;
				thread.Name = "SMTP_Server:" + m_nPort;
				thread.Start(listener);
			}
			catch (Exception x)
			{
				OnSysError(x);
			}
		}

		private X509Certificate2 LoadCertificate()
		{
			if (m_sCertFile != null && File.Exists(m_sCertFile))
			{
				return new X509Certificate2(m_sCertFile, m_sCertPassword);
			}
			if (m_arrCertThumbPrint != null)
			{
				X509Store store = new X509Store(StoreName.My, StoreLocation.LocalMachine);
				store.Open(OpenFlags.ReadOnly);
				try
				{
					foreach (X509Certificate2 cert in store.Certificates)
					{
						if (Convert.ToBase64String(cert.GetCertHash()) == Convert.ToBase64String(m_arrCertThumbPrint))
						{
							return cert;
						}
					}
				}
				finally
				{
					store.Close();
				}
			}
			OnSysError(new Exception("SMTP server certificate not found: " + m_sCertFile));
			return null;
		}

		private void AcceptLoop(object state)
		{
			TcpListener listener = (TcpListener)state;
			while (true)
			{
				TcpClient client;
				try
				{
					client = listener.AcceptTcpClient();
				}
				catch (Exception)
				{
					// listener stopped
					return;
				}
				if (Interlocked.Increment(ref m_nSessions) > m_nThreads)
				{
					Interlocked.Decrement(ref m_nSessions);
					try
					{
						byte[] reply = Encoding.ASCII.GetBytes("421 4.3.2 Too many connections, try later\r\n");
						client.GetStream().Write(reply, 0, reply.Length);
					}
					catch (Exception)
					{
					}
					client.Close();
					continue;
				}
				Thread thread = new Thread(new ParameterizedThreadStart(RunSession));
				thread.IsBackground = true;
				thread.Start(client);
			}
		}

		private void RunSession(object state)
		{
			TcpClient client = (TcpClient)state;
			SMTP_Session session = new SMTP_Session(this, client);
			try
			{
				session.Run();
			}
			catch (IOException)
			{
				// connection lost or idle time-out
			}
			catch (ObjectDisposedException)
			{
			}
			catch (Exception x)
			{
				OnSysError(x);
			}
			finally
			{
				client.Close();
				Interlocked.Decrement(ref m_nSessions);
				session.Log("Session ended", false);
			}
		}

		#region Events

		internal void OnSysError(Exception x)
		{
			Log("Error: " + x.Message, false);
			if (SysError != null)
			{
				SysError(this, new Error_EventArgs(x));
			}
		}

		internal bool OnValidateIPAddress(string sIP)
		{
			ValidateIP_EventArgs e = new ValidateIP_EventArgs(sIP);
			if (ValidateIPAddress != null)
			{
				ValidateIPAddress(this, e);
			}
			return e.Validated;
		}

		internal bool OnValidateMailFrom(string sFrom)
		{
			ValidateSender_EventArgs e = new ValidateSender_EventArgs(sFrom);
			if (ValidateMailFrom != null)
			{
				ValidateMailFrom(this, e);
			}
			return e.Validated;
		}

		internal bool OnValidateMailTo(string sTo)
		{
			ValidateRecipient_EventArgs e = new ValidateRecipient_EventArgs(sTo);
			if (ValidateMailTo != null)
			{
				ValidateMailTo(this, e);
			}
			return e.Validated;
		}

		internal bool OnValidateMailboxSize()
		{
			ValidateMailboxSize_EventArgs e = new ValidateMailboxSize_EventArgs();
			ValidateMailboxSize handler = this.ValidateMailboxSize;
			if (handler != null)
			{
				handler(this, e);
			}
			return e.IsValid;
		}

		internal bool OnAuthUser()
		{
			// In this stub the arguments carry no user name or password, because Auth throws away
			// the client's answers that ReadAuthLine returns. A handler of AuthUser can only set
			// Validated without seeing who is logging in. LumiSoft's server hands the decoded user
			// name and password to AuthUser instead.
			AuthUser_EventArgs e = new AuthUser_EventArgs();
			if (AuthUser != null)
			{
				AuthUser(this, e);
			}
			return e.Validated;
		}

		internal void OnStoreMessage(FileInfo file)
		{
			if (StoreMessage != null)
			{
				StoreMessage(this, new NewMail_EventArgs(file));
			}
		}

		internal void Log(string sText, bool bCommand)
		{
			if (!m_bEnableLogging || (bCommand && !m_bLogCommands))
			{
				return;
			}
			string sLine = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + sText;
			if (SessionLog != null)
			{
				SessionLog(this, new Log_EventArgs(sLine));
			}
			if (m_sLogDir != null && m_sLogDir.Length > 0)
			{
				try
				{
					lock (m_LogLock)
					{
						File.AppendAllText(Path.Combine(m_sLogDir, "SMTPServer" + DateTime.Now.ToString("yyyyMMdd") + ".log"),
							sLine + "\r\n");
					}
				}
				catch (IOException)
				{
				}
			}
		}

		internal X509Certificate2 Certificate
		{
			get { return m_Certificate; }
		}

		#endregion
	}

	/// <summary>
	/// One SMTP conversation with a client.
	/// </summary>
	internal class SMTP_Session
	{
		private SMTP_Server m_Server;
		private TcpClient m_Client;
		private Stream m_Stream;
		private Stream m_Reader;
		private string m_sID;
		private string m_sRemoteIP;
		private string m_sHelo = null;
		private bool m_bTLS = false;
		private bool m_bAuthenticated = false;
		private string m_sMailFrom = null;
		private ArrayList m_listRecipients = new ArrayList();
		private int m_nBadCommands = 0;

		internal SMTP_Session(SMTP_Server server, TcpClient client)
		{
			m_Server = server;
			m_Client = client;
			m_sID = Guid.NewGuid().ToString("N").Substring(0, 8);
			m_sRemoteIP = ((IPEndPoint)client.Client.RemoteEndPoint).Address.ToString();
			m_Stream = client.GetStream();
			m_Reader = new BufferedStream(m_Stream);
		}

		internal void Run()
		{
			Log("Connection from " + m_sRemoteIP, false);
			bool bAllowed;
			try
			{
				bAllowed = m_Server.OnValidateIPAddress(m_sRemoteIP);
			}
			catch (Exception x)
			{
				Reply(HandlerErrorReply(x, "421"));
				return;
			}
			if (!bAllowed)
			{
				Reply("554 5.7.1 Connection refused for " + m_sRemoteIP);
				return;
			}
			Reply("220 " + Dns.GetHostName() + " SMTP service ready");

			while (true)
			{
				m_Client.Client.ReceiveTimeout = m_Server.SessionIdleTimeOut;
				byte[] arrLine = ReadLine();
				if (arrLine == null)
				{
					return;
				}
				string sLine = Encoding.UTF8.GetString(arrLine);
				Log("C: " + sLine, true);
				string sCmd = sLine;
				string sArgs = "";
				int nSpace = sLine.IndexOf(' ');
				if (nSpace >= 0)
				{
					sCmd = sLine.Substring(0, nSpace);
					sArgs = sLine.Substring(nSpace + 1).Trim();
				}
				bool bOK = true;
				switch (sCmd.ToUpper())
				{
					case "HELO":
						bOK = Helo(sArgs, false);
						break;
					case "EHLO":
						bOK = Helo(sArgs, true);
						break;
					case "STARTTLS":
						bOK = StartTLS();
						break;
					case "AUTH":
						bOK = Auth(sArgs);
						break;
					case "MAIL":
						bOK = Mail(sArgs);
						break;
					case "RCPT":
						bOK = Rcpt(sArgs);
						break;
					case "DATA":
						bOK = Data();
						break;
					case "RSET":
						ResetTransaction();
						Reply("250 2.0.0 OK");
						break;
					case "NOOP":
						Reply("250 2.0.0 OK");
						break;
					case "VRFY":
						Reply("252 2.5.0 Cannot verify user, will attempt delivery");
						break;
					case "QUIT":
						Reply("221 2.0.0 Bye");
						return;
					default:
						Reply("500 5.5.1 Command unrecognized");
						bOK = false;
						break;
				}
				if (!bOK && ++m_nBadCommands > m_Server.MaxBadCommands)
				{
					Reply("421 4.7.0 Too many bad commands, closing connection");
					return;
				}
			}
		}

		private bool Helo(string sArgs, bool bExtended)
		{
			if (sArgs.Length == 0)
			{
				Reply("501 5.5.4 Syntax: " + (bExtended ? "EHLO" : "HELO") + " domain");
				return false;
			}
			m_sHelo = sArgs.Split(' ')[0];
			ResetTransaction();
			string sHost = Dns.GetHostName();
			if (!bExtended)
			{
				Reply("250 " + sHost + " Hello " + m_sHelo);
				return true;
			}
			StringBuilder sb = new StringBuilder();
			sb.Append("250-" + sHost + " Hello " + m_sHelo + "\r\n");
			if (m_Server.MaxMessageSize > 0)
			{
				sb.Append("250-SIZE " + m_Server.MaxMessageSize + "\r\n");
			}
			sb.Append("250-8BITMIME\r\n");
			if (m_Server.StartTLS != SMTPOptionTLS.none && m_Server.Certificate != null && !m_bTLS)
			{
				sb.Append("250-STARTTLS\r\n");
			}
			sb.Append("250 AUTH LOGIN PLAIN");
			Reply(sb.ToString());
			return true;
		}

		private bool StartTLS()
		{
			if (m_Server.StartTLS == SMTPOptionTLS.none || m_Server.Certificate == null || m_bTLS)
			{
				Reply("454 4.7.0 TLS not available");
				return false;
			}
			Reply("220 2.0.0 Ready to start TLS");
			SslStream ssl = new SslStream(m_Client.GetStream(), false);
			ssl.AuthenticateAsServer(m_Server.Certificate, false,
				SslProtocols.Tls12 | SslProtocols.Tls11 | SslProtocols.Tls, false);
			m_Stream = ssl;
			m_Reader = new BufferedStream(ssl);
			m_bTLS = true;
			m_sHelo = null;
			ResetTransaction();
			Log("TLS started", false);
			return true;
		}

		private bool Auth(string sArgs)
		{
			if (m_bAuthenticated)
			{
				Reply("503 5.5.1 Already authenticated");
				return false;
			}
			string[] arrArgs = sArgs.Split(new char[]{' '}, StringSplitOptions.RemoveEmptyEntries);
			string sMechanism = arrArgs.Length > 0 ? arrArgs[0].ToUpper() : "";
			if (sMechanism == "PLAIN")
			{
				if (arrArgs.Length < 2 && ReadAuthLine("") == null)
				{
					return false;
				}
			}
			else if (sMechanism == "LOGIN")
			{
				if (arrArgs.Length < 2 && ReadAuthLine("VXNlcm5hbWU6") == null)
				{
					return false;
				}
				if (ReadAuthLine("UGFzc3dvcmQ6") == null)
				{
					return false;
				}
			}
			else
			{
				Reply("504 5.5.4 Unrecognized authentication type");
				return false;
			}
			bool bValid;
			try
			{
				bValid = m_Server.OnAuthUser();
			}
			catch (Exception x)
			{
				Reply(HandlerErrorReply(x, "454"));
				return true;
			}
			m_bAuthenticated = bValid;
			Reply(bValid ? "235 2.7.0 Authentication successful" : "535 5.7.8 Authentication credentials invalid");
			return bValid;
		}

		/// <summary>
		/// Sends a 334 challenge and reads the client's answer; null (and 501) when the client cancels.
		/// </summary>
		private string ReadAuthLine(string sChallenge)
		{
			Reply("334 " + sChallenge);
			byte[] arrLine = ReadLine();
			if (arrLine == null)
			{
				throw new IOException("Connection closed");
			}
			string sLine = Encoding.ASCII.GetString(arrLine);
			if (sLine == "*")
			{
				Reply("501 5.0.0 Authentication cancelled");
				return null;
			}
			return sLine;
		}

		private bool Mail(string sArgs)
		{
			if (m_sHelo == null)
			{
				Reply("503 5.5.1 Send HELO/EHLO first");
				return false;
			}
			if (m_Server.StartTLS == SMTPOptionTLS.required && !m_bTLS)
			{
				Reply("530 5.7.0 Must issue a STARTTLS command first");
				return false;
			}
			if (m_sMailFrom != null)
			{
				Reply("503 5.5.1 Sender already specified");
				return false;
			}
			string sParams;
			string sFrom = ParsePath(sArgs, "FROM:", out sParams);
			if (sFrom == null)
			{
				Reply("501 5.5.4 Syntax: MAIL FROM:<address>");
				return false;
			}
			foreach (string sParam in sParams.Split(new char[]{' '}, StringSplitOptions.RemoveEmptyEntries))
			{
				long nSize;
				if (sParam.ToUpper().StartsWith("SIZE=") && long.TryParse(sParam.Substring(5), out nSize)
					&& m_Server.MaxMessageSize > 0 && nSize > m_Server.MaxMessageSize)
				{
					Reply("552 5.3.4 Message size exceeds fixed maximum message size");
					return true;
				}
			}
			try
			{
				if (!m_Server.OnValidateMailFrom(sFrom))
				{
					Reply("550 5.7.1 Sender <" + sFrom + "> refused");
					return true;
				}
			}
			catch (Exception x)
			{
				Reply(HandlerErrorReply(x, "451"));
				return true;
			}
			m_sMailFrom = sFrom;
			Reply("250 2.1.0 <" + sFrom + "> Sender ok");
			return true;
		}

		private bool Rcpt(string sArgs)
		{
			if (m_sMailFrom == null)
			{
				Reply("503 5.5.1 Need MAIL command");
				return false;
			}
			string sParams;
			string sTo = ParsePath(sArgs, "TO:", out sParams);
			if (sTo == null || sTo.Length == 0)
			{
				Reply("501 5.5.4 Syntax: RCPT TO:<address>");
				return false;
			}
			if (m_listRecipients.Count >= m_Server.MaxRecipients)
			{
				Reply("452 4.5.3 Too many recipients");
				return true;
			}
			try
			{
				if (!m_Server.OnValidateMailTo(sTo))
				{
					Reply("550 5.1.1 <" + sTo + "> Recipient refused");
					return true;
				}
				if (!m_Server.OnValidateMailboxSize())
				{
					Reply("552 5.2.2 <" + sTo + "> Mailbox full");
					return true;
				}
			}
			catch (Exception x)
			{
				Reply(HandlerErrorReply(x, "451"));
				return true;
			}
			m_listRecipients.Add(sTo);
			Reply("250 2.1.5 <" + sTo + "> Recipient ok");
			return true;
		}

		private bool Data()
		{
			if (m_listRecipients.Count == 0)
			{
				Reply("503 5.5.1 Need RCPT command");
				return false;
			}
			Reply("354 Start mail input; end with <CRLF>.<CRLF>");
			m_Client.Client.ReceiveTimeout = m_Server.CommandIdleTimeOut;

			string sFile = Path.Combine(m_Server.TempPath, Guid.NewGuid().ToString("N") + Core.MSG_FILE_EXT);
			bool bTooBig = false;
			try
			{
				using (FileStream file = File.Create(sFile))
				{
					byte[] arrHeader = Encoding.ASCII.GetBytes("Received: from " + m_sHelo + " ([" + m_sRemoteIP + "])\r\n\tby "
						+ Dns.GetHostName() + " with " + (m_bTLS ? "ESMTPS" : "ESMTP") + " id " + m_sID + ";\r\n\t"
						+ MimeKit.Utils.DateUtils.FormatDate(DateTimeOffset.Now) + "\r\n");
					file.Write(arrHeader, 0, arrHeader.Length);
					long nSize = 0;
					while (true)
					{
						byte[] arrLine = ReadLine();
						if (arrLine == null)
						{
							throw new IOException("Connection closed during DATA");
						}
						if (arrLine.Length == 1 && arrLine[0] == (byte)'.')
						{
							break;
						}
						int nStart = (arrLine.Length > 0 && arrLine[0] == (byte)'.') ? 1 : 0;
						nSize += arrLine.Length - nStart + 2;
						if (m_Server.MaxMessageSize > 0 && nSize > m_Server.MaxMessageSize)
						{
							bTooBig = true;
							continue;
						}
						file.Write(arrLine, nStart, arrLine.Length - nStart);
						file.WriteByte((byte)'\r');
						file.WriteByte((byte)'\n');
					}
				}
				if (bTooBig)
				{
					Reply("552 5.3.4 Message size exceeds fixed maximum message size");
				}
				else
				{
					try
					{
						m_Server.OnStoreMessage(new FileInfo(sFile));
						Reply("250 2.6.0 Message accepted for delivery");
					}
					catch (Exception x)
					{
						Reply(HandlerErrorReply(x, "451"));
					}
				}
			}
			finally
			{
				if (File.Exists(sFile))
				{
					File.Delete(sFile);
				}
				ResetTransaction();
			}
			return true;
		}

		/// <summary>
		/// Reply text for a handler's exception: 4xx for TemporarilyUnavailableException, else an error and SysError.
		/// </summary>
		private string HandlerErrorReply(Exception x, string sTempCode)
		{
			if (x is TemporarilyUnavailableException)
			{
				Log("Temporarily unavailable: " + x.Message, false);
				return sTempCode + " 4.3.0 " + x.Message;
			}
			m_Server.OnSysError(x);
			return "554 5.3.0 Error: " + x.Message;
		}

		/// <summary>
		/// Address of "FROM:&lt;a@b&gt; params" (empty for the null sender), or null on bad syntax.
		/// </summary>
		private string ParsePath(string sArgs, string sKeyword, out string sParams)
		{
			sParams = "";
			if (!sArgs.ToUpper().StartsWith(sKeyword))
			{
				return null;
			}
			string sRest = sArgs.Substring(sKeyword.Length).Trim();
			string sPath = sRest;
			int nSpace = sRest.IndexOf(' ');
			if (sRest.StartsWith("<"))
			{
				nSpace = sRest.IndexOf('>') + 1;
				if (nSpace == 0)
				{
					return null;
				}
			}
			if (nSpace > 0)
			{
				sPath = sRest.Substring(0, nSpace);
				sParams = sRest.Substring(nSpace);
			}
			return sPath.Trim('<', '>', ' ');
		}

		private void ResetTransaction()
		{
			m_sMailFrom = null;
			m_listRecipients.Clear();
		}

		private void Reply(string sText)
		{
			Log("S: " + sText, true);
			byte[] arrReply = Encoding.UTF8.GetBytes(sText + "\r\n");
			m_Stream.Write(arrReply, 0, arrReply.Length);
		}

		/// <summary>
		/// One line without its CRLF, or null when the client closed the connection.
		/// </summary>
		private byte[] ReadLine()
		{
			MemoryStream line = new MemoryStream();
			while (true)
			{
				int b = m_Reader.ReadByte();
				if (b < 0)
				{
					return line.Length > 0 ? line.ToArray() : null;
				}
				if (b == '\n')
				{
					break;
				}
				line.WriteByte((byte)b);
			}
			byte[] arrLine = line.ToArray();
			if (arrLine.Length > 0 && arrLine[arrLine.Length - 1] == '\r')
			{
				Array.Resize(ref arrLine, arrLine.Length - 1);
			}
			return arrLine;
		}

		internal void Log(string sText, bool bCommand)
		{
			m_Server.Log(m_sID + " " + sText, bCommand);
		}
	}
}
