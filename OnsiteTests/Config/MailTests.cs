/*
 * Sends mail through OnsiteConfig.SendSMTPMail to an SmtpSink listening on its own port, then
 * checks what the sink recorded. Each recorded mail begins with the recipients as <address>; on
 * one line, then the message text; the tests use that line to tell who was addressed.
 * NewMailConfig points a NewConfig at the sink, so each test only adds what it varies.
 */
using System;
using System.Collections;
using System.IO;
using System.Threading;
using com.welnotia.config;
using Xunit;

namespace OnsiteTests.Config
{
	[Collection("OnsiteRegistry")]
	public class MailTests : IDisposable
	{
		private string m_sDir;
		private SmtpSink m_sink = new SmtpSink();

		public MailTests()
		{
			m_sDir = Path.Combine(Path.GetTempPath(), "mailtest" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(m_sDir);
		}

		public void Dispose()
		{
			m_sink.Dispose();
			Directory.Delete(m_sDir, true);
		}

		private string WaitForMail()
		{
			// Polls up to 80 times at 250 ms, about 20 seconds, and stops at the first recorded
			// mail.
			for (int i = 0; i < 80 && m_sink.Mails.Count == 0; i++)
				Thread.Sleep(250);
			Assert.NotEmpty(m_sink.Mails);
			return (string)m_sink.Mails[0];
		}

		private OnsiteConfig NewMailConfig()
		{
			OnsiteConfig cfg = ConfigTests.NewConfig(m_sDir);
			cfg.ServiceConf.SMTPHost = "127.0.0.1";
			cfg.ServiceConf.SMTPPort = m_sink.Port;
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
			// An INFO mail goes to the monitor first, then the admin.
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
			// With no monitor set and an UnexpectedError type, the admin is the only recipient.
			Assert.StartsWith("<admin@site.test>;\n", sMail);
			Assert.Contains("Subject: Package failed", sMail);
			Assert.Contains("Onsite Webservice: http://127.0.0.1:1/ws", sMail);
		}

		[Fact]
		public void FailedTestMailThrows()
		{
			OnsiteConfig cfg = NewMailConfig();
			// Disposing the sink first leaves nothing listening on its port. The Test type must
			// surface that failure as an exception, not swallow it.
			m_sink.Dispose();
			Assert.ThrowsAny<Exception>(() => cfg.SendSMTPMail("Test mail", null, null, SmtpMessageType.Test, "x"));
		}
	}
}
