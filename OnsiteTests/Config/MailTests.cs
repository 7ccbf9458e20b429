using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using com.welnotia.config;
using Xunit;

namespace OnsiteTests.Config
{
	[Collection("OnsiteRegistry")]
	public class MailTests : IDisposable
	{
		private string m_sDir;
		private TcpListener m_listener;
		private ArrayList m_mails = new ArrayList();

		public MailTests()
		{
			m_sDir = Path.Combine(Path.GetTempPath(), "mailtest" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(m_sDir);
			m_listener = new TcpListener(IPAddress.Loopback, 0);
			m_listener.Start();
			new Thread(Serve) { IsBackground = true }.Start();
		}

		public void Dispose()
		{
			m_listener.Stop();
			Directory.Delete(m_sDir, true);
		}

		/// <summary>
		/// A minimal SMTP server: keeps "RCPT list" + "\n" + message text of each mail.
		/// </summary>
		private void Serve()
		{
			try
			{
				while (true)
				{
					using (TcpClient client = m_listener.AcceptTcpClient())
					using (StreamReader reader = new StreamReader(client.GetStream()))
					using (StreamWriter writer = new StreamWriter(client.GetStream()))
					{
						writer.AutoFlush = true;
						writer.Write("220 sink\r\n");
						string sRcpt = "", sLine;
						while ((sLine = reader.ReadLine()) != null)
						{
							string sCmd = sLine.ToUpperInvariant();
							if (sCmd.StartsWith("RCPT TO:"))
								sRcpt += sLine.Substring(8).Trim() + ";";
							if (sCmd == "DATA")
							{
								writer.Write("354 go\r\n");
								string sData = "";
								while ((sLine = reader.ReadLine()) != ".")
									sData += sLine + "\n";
								lock (m_mails)
								{
									m_mails.Add(sRcpt + "\n" + sData);
									Monitor.PulseAll(m_mails);
								}
								sRcpt = "";
							}
							else if (sCmd == "QUIT")
							{
								writer.Write("221 bye\r\n");
								break;
							}
							writer.Write(sCmd.StartsWith("EHLO") ? "250-sink\r\n250 8BITMIME\r\n" : "250 ok\r\n");
						}
					}
				}
			}
			catch (Exception)
			{
			}
		}

		private string WaitForMail()
		{
			lock (m_mails)
			{
				if (m_mails.Count == 0)
					Monitor.Wait(m_mails, 20000);
				Assert.NotEmpty(m_mails);
				return (string)m_mails[0];
			}
		}

		private OnsiteConfig NewMailConfig()
		{
			OnsiteConfig cfg = ConfigTests.NewConfig(m_sDir);
			cfg.ServiceConf.SMTPHost = "127.0.0.1";
			cfg.ServiceConf.SMTPPort = ((IPEndPoint)m_listener.LocalEndpoint).Port;
			cfg.ServiceConf.AdminEmail = "admin@site.test";
			return cfg;
		}

		[Fact]
		public void TestMailReachesMonitorAndAdmin()
		{
			OnsiteConfig cfg = NewMailConfig();
			cfg.ServiceConf.MonitorEmail = "monitor@site.test";
			cfg.SendSMTPMail("Test mail", null, null, SmtpMessageType.INFO, "This is a test.");

			string sMail = WaitForMail();
			Assert.StartsWith("<monitor@site.test>;<admin@site.test>;\n", sMail);
			Assert.Contains("Subject: Test mail", sMail);
			Assert.Contains("This is a test.", sMail);
			Assert.Contains("The following may be of help to technical staff.", sMail);
		}

		[Fact]
		public void ErrorMailGoesToAdminAlone()
		{
			OnsiteConfig cfg = NewMailConfig();
			cfg.SendSMTPMail("Package failed", null, "http://127.0.0.1:1/ws", SmtpMessageType.UnexpectedError, "Could not send package.");

			string sMail = WaitForMail();
			Assert.StartsWith("<admin@site.test>;\n", sMail);
			Assert.Contains("Subject: Package failed", sMail);
			Assert.Contains("Onsite Webservice: http://127.0.0.1:1/ws", sMail);
		}

		[Fact]
		public void FailedTestMailThrows()
		{
			OnsiteConfig cfg = NewMailConfig();
			m_listener.Stop();
			Assert.ThrowsAny<Exception>(() => cfg.SendSMTPMail("Test mail", null, null, SmtpMessageType.Test, "x"));
		}
	}
}
