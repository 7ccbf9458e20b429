/*
 * Xunit tests of the service's SMTP intercept. Each test gets a fresh SmtpRig through the field
 * initializer, sets Config options before Start, and sends one message through MailKit while
 * greeting as a chosen host name. The outcome is checked as package files under PackageDir, as
 * mail at the rig's sink or as an SMTP error code. Xunit builds a new instance per test and calls
 * Dispose after it, so each test has its own folders and ports. Some tests use reflection to set
 * private state or to call the service's own Start, Stop and SetStatus.
 */
using System;
using System.IO;
using System.Net;
using System.Reflection;
using System.Text;
using Xunit;
using MimeKit;
using MailKit.Net.Smtp;
using com.welnotia.config;

namespace OnsiteTests.Smtp
{
	/// <summary>
	/// The SMTP intercept jobs: mail sent to the proxy's port as the service starts it.
	/// </summary>
	public class SmtpProxyTests : IDisposable
	{
		private SmtpRig m_rig = new SmtpRig();
		/// <summary>
		/// 2000 bytes of x followed by a short tail, used as attachment content and compared byte
		/// for byte with what ends up stored.
		/// </summary>
		private byte[] m_arrData = Encoding.ASCII.GetBytes(new string('x', 2000) + "\u001bE letter");

		public void Dispose()
		{
			m_rig.Dispose();
		}

		[Fact]
		public void ConfidentialMailToRegisteredRecipientBecomesAPackage()
		{
			// With IXMEFENConfidentialOnly set, the mail is marked by the Sensitivity header added
			// below.
			m_rig.Config.SMTPConf.IXMEFENConfidentialOnly = true;
			m_rig.Config.ServiceConf.EnablePackageReports = true;
			m_rig.Start();
			MimeMessage msg = SmtpRig.Mail(SmtpRig.SENDER, "alice@example.com", "Contract", "letter.pdf", m_arrData);
			msg.Headers.Add("Sensitivity", "Company-Confidential");
			m_rig.Send(msg, "client.example.test");

			// WaitFiles also searches subfolders, so it finds the attachment in the package's own
			// folder under PackageDir.
			string[] arrFiles = SmtpRig.WaitFiles(m_rig.PackageDir);
			Assert.Single(arrFiles);
			Assert.Equal("letter.pdf", Path.GetFileName(arrFiles[0]));
			Assert.Equal(m_arrData, File.ReadAllBytes(arrFiles[0]));
			// EnablePackageReports is on, so a status file also shows up under PathStatus.
			Assert.NotEmpty(SmtpRig.WaitFiles(m_rig.Config.ServiceConf.PathStatus));
		}

		[Fact]
		public void MailToUnknownRecipientIsBouncedToTheSender()
		{
			m_rig.Config.SMTPConf.IXMEFENConfidentialOnly = true;
			m_rig.Start();
			MimeMessage msg = SmtpRig.Mail(SmtpRig.SENDER, "nobody@example.com", "Offer", "a.txt", m_arrData);
			msg.Headers.Add("Sensitivity", "Company-Confidential");
			m_rig.Send(msg, "client.example.test");

			// The bounce goes out through ServiceConf.SMTPHost, which is the sink, and is matched
			// by subject prefix.
			MimeMessage bounce = m_rig.SinkMail("Undeliverable: Offer");
			Assert.NotNull(bounce);
			Assert.Equal(SmtpRig.SENDER, ((MailboxAddress)bounce.To[0]).Address);
			// Files does not wait; by the time the bounce has arrived, no package was made.
			Assert.Empty(SmtpRig.Files(m_rig.PackageDir));
		}

		[Fact]
		public void MailToOutsideRecipientIsRelayedThroughTheSmartHost()
		{
			m_rig.Config.SMTPConf.Relay = true;
			m_rig.Config.SMTPConf.UseSmartHost = true;
			m_rig.Config.SMTPConf.SmartHost = "127.0.0.1";
			// The smart host is the sink itself, so relayed mail can be read back from SinkMails.
			m_rig.Config.SMTPConf.SmartHostPort = m_rig.SinkPort;
			m_rig.Start();
			m_rig.Send(SmtpRig.Mail(SmtpRig.SENDER, "carol@outside.test", "Minutes", "m.txt", m_arrData), "client.example.test");

			MimeMessage relayed = m_rig.SinkMail("Minutes");
			Assert.NotNull(relayed);
			Assert.Equal("carol@outside.test", ((MailboxAddress)relayed.To[0]).Address);
		}

		[Fact]
		public void MailFromAnInboundSourceIsRelayedToTheInboundDestination()
		{
			m_rig.Config.SMTPConf.Relay = true;
			m_rig.Config.SMTPConf.InboundRelay = true;
			// The client greets as mx.partner.test below, which matches this inbound source.
			m_rig.Config.SMTPConf.AddInboundSource("mx.partner.test");
			m_rig.Config.SMTPConf.InboundDestination = "127.0.0.1";
			m_rig.Config.SMTPConf.InboundDestinationPort = m_rig.SinkPort;
			m_rig.Start();
			m_rig.Send(SmtpRig.Mail("dave@partner.test", "alice@example.com", "Inbound", null, null), "mx.partner.test");

			MimeMessage relayed = m_rig.SinkMail("Inbound");
			Assert.NotNull(relayed);
			// Relayed inbound mail is delivered as it is and makes no package.
			Assert.Empty(SmtpRig.Files(m_rig.PackageDir));
		}

		[Fact]
		public void AttachmentsFromAWatchSenderGoOutThroughTheWatcher()
		{
			WatchConfig watch = new WatchConfig();
			watch.Path = m_rig.Folder("watch");
			watch.Enabled = true;
			watch.Filter = ".txt";
			m_rig.Config.ServiceConf.AddWatch(watch);
			m_rig.Config.ServiceConf.DiscoveryMethod = Discovery.TriggerFile;
			m_rig.Config.ServiceConf.RecipientField = "Recipient";
			m_rig.Config.ServiceConf.SubjectFields = new string[] {"LoanNumber"};
			m_rig.Config.ServiceConf.WatchInterval = TimeSpan.FromSeconds(1);
			m_rig.Config.SMTPConf.SaveToWatchEnabled = true;
			// Only mail from this address has its attachments saved into the watch folder.
			m_rig.Config.SMTPConf.AddSaveToWatchFrom("scanner@example.com");
			m_rig.Config.SMTPConf.SaveToWatch = watch.Path;
			m_rig.Start();
			MimeMessage msg = SmtpRig.Mail("scanner@example.com", "alice@example.com", "Scan", null, null);
			BodyBuilder body = new BodyBuilder();
			body.Attachments.Add("scan.pdf", m_arrData);
			// The two attachments form a trigger pair: the .txt holds the recipient and the
			// subject field, and the .pdf is the file sent.
			body.Attachments.Add("scan.txt", Encoding.ASCII.GetBytes("Recipient=alice@example.com\nLoanNumber=42\n"));
			msg.Body = body.ToMessageBody();
			m_rig.Send(msg, "client.example.test");

			// Filters on scan.pdf, so only the delivered attachment is returned.
			string[] arrFiles = SmtpRig.WaitFiles(m_rig.PackageDir, "scan.pdf");
			Assert.Equal(m_arrData, File.ReadAllBytes(arrFiles[0]));
		}

		[Fact]
		public void AnUnreadableQueuedMailDoesNotStallTheQueue()
		{
			// An empty message file already in the spool folder is met by the queue before the
			// mail sent below.
			File.WriteAllText(Path.Combine(m_rig.Config.SMTPConf.Store, "empty" + LumiSoft.Net.Core.MSG_FILE_EXT), "");
			typeof(SMTPConfig).GetField("m_nSMTPHandler", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(m_rig.Config.SMTPConf, 1);
			m_rig.Start();
			m_rig.Send(SmtpRig.Mail(SmtpRig.SENDER, "alice@example.com", "Next", "n.txt", m_arrData), "client.example.test");
			// The later mail still becomes exactly one package.
			Assert.Single(SmtpRig.WaitFiles(m_rig.PackageDir));
		}

		[Fact]
		public void ConnectionFromOutsideTheAllowedAddressesIsRefused()
		{
			m_rig.Config.SMTPConf.IPFilters.Add(new IPRange(IPAddress.Parse("192.0.2.10")));
			m_rig.Config.SMTPConf.AllowFiltered = true;
			m_rig.Start();
			SmtpCommandException x = Assert.Throws<SmtpCommandException>(() =>
				m_rig.Send(SmtpRig.Mail(SmtpRig.SENDER, "alice@example.com", "Hi", null, null), "client.example.test"));
			// The refusal comes back as SMTP status 554.
			Assert.Equal(554, (int)x.StatusCode);
		}

		[Fact]
		public void SdxUsersOnlyRefusesAnUnregisteredSender()
		{
			m_rig.Config.SMTPConf.IXMEFENUsersOnly = true;
			m_rig.Start();
			SmtpCommandException x = Assert.Throws<SmtpCommandException>(() =>
				m_rig.Send(SmtpRig.Mail("mallory@outside.test", "alice@example.com", "Hi", null, null), "client.example.test"));
			Assert.Equal(550, (int)x.StatusCode);
		}

		[Fact]
		public void WebServiceDownAnswers4xx()
		{
			m_rig.Config.SMTPConf.IXMEFENUsersOnly = true;
			m_rig.Start();
			// The server is stopped after Start, so the service only meets the outage while
			// checking the sender.
			m_rig.StopWebService();
			SmtpCommandException x = Assert.Throws<SmtpCommandException>(() =>
				m_rig.Send(SmtpRig.Mail(SmtpRig.SENDER, "alice@example.com", "Hi", null, null), "client.example.test"));
			// Integer division keeps the first digit, for example 451 / 100 = 4, so any 4xx status
			// passes.
			Assert.Equal(4, (int)x.StatusCode / 100);
		}

		[Fact]
		public void ProxyFollowsTheServiceConnectionStatus()
		{
			m_rig.Config.SMTPConf.Relay = true;
			// The server is down while the service starts; it is brought back and SetStatus
			// CONNECTED is called directly, so the proxy takes mail again.
			m_rig.StopWebService();
			m_rig.Start();
			m_rig.StartWebService();
			m_rig.Call("SetStatus", com.welnotia.ixmefen.ConnectionStatusEventArgs.Status.CONNECTED);
			m_rig.Send(SmtpRig.Mail(SmtpRig.SENDER, "alice@example.com", "Back", "c.txt", m_arrData), "client.example.test");
			Assert.Single(SmtpRig.WaitFiles(m_rig.PackageDir));
		}

		[Fact]
		public void MailIsStillAcceptedAfterTheServiceRestarts()
		{
			m_rig.Start();
			// Private Stop(false) and Start are called through the rig, the same way the rig's own
			// Start and Dispose call them.
			m_rig.Call("Stop", false);
			m_rig.Call("Start");
			m_rig.Send(SmtpRig.Mail(SmtpRig.SENDER, "alice@example.com", "Again", "b.txt", m_arrData), "client.example.test");
			Assert.Single(SmtpRig.WaitFiles(m_rig.PackageDir));
		}
	}
}
