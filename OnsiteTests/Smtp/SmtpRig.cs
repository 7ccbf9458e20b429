/*
 * Sets up an in-process service for the SMTP tests. The constructor starts an IxmefenServer.Server
 * on a free port with a two-user file, a LumiSoft SMTP_Server sink that loads every stored mail
 * into SinkMails, and an OnsiteConfig pointed at both with interception on ProxyPort. Tests change
 * Config and then call Start, which creates IXMEFENOnsiteService, puts Config into its private
 * m_config and runs its private Start through Call. Dispose stops the service, the sink and the
 * server, removes the REG_KEY tree and deletes the temp folder.
 */
using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Reflection;
using System.Threading;
using Microsoft.Win32;
using MimeKit;
using com.welnotia.config;
using com.welnotia.ixmefen;
using LumiSoft.Net.SMTP.Server;

namespace OnsiteTests.Smtp
{
	/// <summary>
	/// The service with SMTP intercept on a free port, the web-service stand-in (users onsite@example.com /
	/// secret, alice@example.com) and a second SMTP server on 127.0.0.1 that keeps every mail it gets
	/// (relayed mail and bounces: ServiceConf.SMTPHost points at it).
	/// </summary>
	public class SmtpRig : IDisposable
	{
		/// <summary>
		/// Passed to OnsiteConfig and deleted from LocalMachine in Dispose.
		/// </summary>
		public const string REG_KEY = "SOFTWARE\\SecureDocumentExchange\\onsite-smtp-tests";
		public const string SENDER = "onsite@example.com";
		public OnsiteConfig Config;
		public string Dir;
		public string PackageDir;
		public int ProxyPort;
		public int SinkPort;
		/// <summary>
		/// Synchronized because OnSinkMail adds to it while tests read it through ToArray.
		/// </summary>
		public ArrayList SinkMails = ArrayList.Synchronized(new ArrayList());
		public IXMEFENOnsiteService Service;
		private IxmefenServer.Server m_StandIn;
		private SMTP_Server m_Sink;
		/// <summary>
		/// Kept so that StartWebService can bring the server back on the same port that the Config
		/// URLs use.
		/// </summary>
		private int m_nWsPort;

		public SmtpRig()
		{
			Dir = Path.Combine(Path.GetTempPath(), "smtp-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(Dir);
			string sUsers = Path.Combine(Dir, "users.txt");
			File.WriteAllText(sUsers, SENDER + " secret\nalice@example.com\n");
			PackageDir = Path.Combine(Dir, "packages");
			m_nWsPort = OnsiteTests.Service.ServiceRig.FreePort();
			// The server stores packages under PackageDir; the rig does not create that folder.
			m_StandIn = new IxmefenServer.Server(m_nWsPort, sUsers, PackageDir);
			m_StandIn.Start();

			SinkPort = OnsiteTests.Service.ServiceRig.FreePort();
			m_Sink = new SMTP_Server(new System.ComponentModel.Container());
			m_Sink.Port = SinkPort;
			// The sink writes each received mail to a temp file under Dir, which OnSinkMail reads
			// back.
			m_Sink.TempPath = Dir;
			m_Sink.StoreMessage += new NewMailEventHandler(OnSinkMail);
			m_Sink.Enabled = true;

			ProxyPort = OnsiteTests.Service.ServiceRig.FreePort();
			Config = new OnsiteConfig(Path.Combine(Dir, "OnsiteConfig.xml"), REG_KEY);
			// Both service URLs share this base and point at m_nWsPort.
			string sUrl = "http://127.0.0.1:" + m_nWsPort + "/ixmefen-demo-ws/services/";
			Config.ServiceConf.IXMEFENUser = SENDER;
			Config.ServiceConf.IXMEFENPassword = "secret";
			Config.ServiceConf.IXMEFENWebservice = sUrl + "IXMEFENService";
			Config.ServiceConf.MonitorWebservice = sUrl + "IXMEFENMonitorService";
			Config.ServiceConf.PathPending = Folder("pending");
			Config.ServiceConf.PathStatus = Folder("status");
			Config.ServiceConf.SMTPHost = "127.0.0.1";
			Config.ServiceConf.SMTPPort = SinkPort;
			Config.SMTPConf.InterceptEnabled = true;
			Config.SMTPConf.Port = ProxyPort;
			Config.SMTPConf.Store = Folder("spool");
			// Relay starts off, and tests that need it turn it on before Start.
			Config.SMTPConf.Relay = false;
		}

		public string Folder(string sName)
		{
			// CreateDirectory also succeeds when the folder exists, so calling Folder twice with
			// one name gives the same full path.
			return Directory.CreateDirectory(Path.Combine(Dir, sName)).FullName;
		}

		/// <summary>
		/// Starts the service the way OnStart does once the config is loaded.
		/// </summary>
		public void Start()
		{
			Service = new IXMEFENOnsiteService();
			// Does the config loading that OnStart would do; it must happen before the private
			// Start runs.
			typeof(IXMEFENOnsiteService).GetField("m_config", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(Service, Config);
			Call("Start");
		}

		public void Call(string sMethod, params object[] args)
		{
			// Looks up a non-public instance method by name and invokes it; any exception the
			// method throws comes back wrapped in a TargetInvocationException.
			typeof(IXMEFENOnsiteService).GetMethod(sMethod, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Service, args);
		}

		public void StopWebService()
		{
			m_StandIn.Stop();
		}

		public void StartWebService()
		{
			// A new server object on the same port, users file and PackageDir, since the stopped
			// one is not reused.
			m_StandIn = new IxmefenServer.Server(m_nWsPort, Path.Combine(Dir, "users.txt"), PackageDir);
			m_StandIn.Start();
		}

		public static MimeMessage Mail(string sFrom, string sTo, string sSubject, string sFile, byte[] arrData)
		{
			MimeMessage msg = new MimeMessage();
			msg.From.Add(MailboxAddress.Parse(sFrom));
			msg.To.Add(MailboxAddress.Parse(sTo));
			msg.Subject = sSubject;
			BodyBuilder body = new BodyBuilder();
			body.TextBody = "Hello";
			// Without a file name the body is only the text Hello.
			if (sFile != null)
			{
				body.Attachments.Add(sFile, arrData);
			}
			msg.Body = body.ToMessageBody();
			return msg;
		}

		/// <summary>
		/// Sends with an ordinary SMTP client that greets as sHelo.
		/// </summary>
		public void Send(MimeMessage msg, string sHelo)
		{
			using (MailKit.Net.Smtp.SmtpClient client = new MailKit.Net.Smtp.SmtpClient())
			{
				// LocalDomain sets the HELO/EHLO name, which lets tests appear as an inbound
				// source.
				client.LocalDomain = sHelo;
				// Plain connection with no TLS, straight to the proxy port.
				client.Connect("127.0.0.1", ProxyPort, MailKit.Security.SecureSocketOptions.None);
				client.Send(msg);
				client.Disconnect(true);
			}
		}

		/// <summary>
		/// The first mail at the second SMTP server whose subject starts with sSubject (waits up to 30 s).
		/// </summary>
		public MimeMessage SinkMail(string sSubject)
		{
			// 300 rounds of 100 ms give the 30 s limit, and each round scans a snapshot of
			// SinkMails.
			for (int i = 0; i < 300; i++)
			{
				foreach (MimeMessage msg in SinkMails.ToArray())
				{
					if (msg.Subject != null && msg.Subject.StartsWith(sSubject))
					{
						return msg;
					}
				}
				Thread.Sleep(100);
			}
			return null;
		}

		/// <summary>
		/// Files named sPattern under sDir once at least one is there (waits up to 30 s).
		/// </summary>
		public static string[] WaitFiles(string sDir, string sPattern = "*")
		{
			string[] arrFiles = new string[0];
			// Sleeps before the first look, so it always waits at least 100 ms; after 30 s it
			// returns an empty array.
			for (int i = 0; i < 300 && arrFiles.Length == 0; i++)
			{
				Thread.Sleep(100);
				arrFiles = Files(sDir, sPattern);
			}
			return arrFiles;
		}

		public static string[] Files(string sDir, string sPattern = "*")
		{
			// A folder that does not exist counts as empty, and subfolders are included.
			return Directory.Exists(sDir) ? Directory.GetFiles(sDir, sPattern, SearchOption.AllDirectories) : new string[0];
		}

		private void OnSinkMail(object sender, NewMail_EventArgs e)
		{
			// Parses the temp file the sink wrote for this mail.
			SinkMails.Add(MimeMessage.Load(e.TempFile.FullName));
		}

		public void Dispose()
		{
			if (Service != null)
			{
				// The service is stopped through its private Stop(false) before being disposed.
				Call("Stop", false);
				((IDisposable)Service).Dispose();
			}
			m_Sink.Enabled = false;
			m_StandIn.Stop();
			// Passing false means a missing key does not throw.
			Registry.LocalMachine.DeleteSubKeyTree(REG_KEY, false);
			try
			{
				// IOException while deleting the folder is ignored.
				Directory.Delete(Dir, true);
			}
			catch (IOException)
			{
			}
		}
	}
}
