/*
 * Xunit tests that each build a fresh ServiceRig, adjust Settings before Install, start the real
 * service and then poll for the effects of one job. Those effects are read from files: packages
 * under PackageDir, status XML under ServiceDir/StatusFiles, pending package folders under
 * ServiceDir/PendingPackages and *.failed files left in the watch folder. They are also read from
 * the event log, the debug log, the mails the sink received and the server's /view page. Every
 * wait goes through ServiceRig.WaitFor with its own timeout, and the rig's Dispose tears
 * everything down even when an assertion throws.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using com.welnotia.ixmefen;
using Xunit;

namespace OnsiteTests.Service
{
	/// <summary>
	/// The service's jobs, run as its users run it: installutil, mono-service and its signals (see ServiceRig).
	/// </summary>
	public class ServiceTests
	{
		/// <summary>
		/// Returns the only subfolder of PendingPackages, or null when there are none or several;
		/// Directory.GetDirectories throws if PendingPackages does not exist yet.
		/// </summary>
		private static string Pending(ServiceRig rig)
		{
			string[] arrDirs = Directory.GetDirectories(Path.Combine(rig.ServiceDir, "PendingPackages"));
			return arrDirs.Length == 1 ? arrDirs[0] : null;
		}

		private static string MonitorPing(ServiceRig rig, string sSiteId)
		{
			// Uses the same user and credential strings as the rig's SenderID and Sender settings
			// and asks the server directly, without going through the service.
			MonitorServiceWrapper monitor = new MonitorServiceWrapper("onsite@example.com", "Xr4ilOzQ4PCOq3aQ0qbuaQ==", true);
			monitor.Url = (string)rig.Settings["MonitorWS"];
			return monitor.MonitorPing(sSiteId);
		}

		[Fact]
		public void Start_ChecksUserRegistersWithMonitorAndStartsWatchers()
		{
			using(ServiceRig rig = new ServiceRig())
			{
				rig.StartWebService();
				rig.Install();
				Assert.True(rig.Start());
				string sLog = rig.EventLogText();
				// The WebService URL in the log is the one built from WebPort, which shows the
				// service read the written config.
				Assert.Contains("Initialised ixmefen webservice " + rig.Settings["WebService"], sLog);
				Assert.Contains("Registered with monitor service SITE1", sLog);
				// A reply starting with OK shows that the server knows the site id SITE1, which
				// the service logged as registered.
				Assert.StartsWith("OK", MonitorPing(rig, "SITE1"));
				// the site id is kept in the registry under the monitor URL
				string sValues = File.ReadAllText(Path.Combine(rig.Dir, "reg/LocalMachine/software/securedocumentexchange/onsite/values.xml"));
				// The text check only shows that the id was stored somewhere in that registry
				// values file.
				Assert.Contains("SITE1", sValues);
				// The service has set up exactly one pending-package folder by the time it starts.
				Assert.NotNull(Pending(rig));
			}
		}

		[Fact]
		public void Start_UnknownUser_FailsWithEventAndMail()
		{
			using(ServiceRig rig = new ServiceRig())
			{
				rig.StartWebService();
				// Changed before Install, since Install is where Settings are written; this user
				// is missing from users.txt.
				rig.Settings["SenderID"] = "nobody@example.com";
				rig.Install();
				Assert.False(rig.Start());
				Assert.Contains("Configuration error, service will shutdown", rig.EventLogText());
				// The failure mail arrives after start, so it is polled for up to 10 s.
				Assert.True(ServiceRig.WaitFor(delegate { return rig.Mail("Looking up IXMEFEN User") != null; }, 10));
			}
		}

		[Fact]
		public void WatchFolder_TriggerFileAndAttachment_AreSent()
		{
			using(ServiceRig rig = new ServiceRig())
			{
				rig.StartWebService();
				rig.Install();
				Assert.True(rig.Start());
				// The loan number keeps its spaces and becomes the subject field as written.
				rig.DropTrigger("test7", "alice@example.com", " test 7");
				// On a fresh server the first package gets the id 1.
				Assert.True(ServiceRig.WaitFor(delegate { return rig.Sent("1", "test7.pdf") != null; }, 30));
				Assert.Equal("%PDF-1.4 attachment of test7", rig.Sent("1", "test7.pdf"));
				// Both the .txt and the .pdf leave the watch folder once sending is done.
				Assert.True(ServiceRig.WaitFor(delegate { return Directory.GetFiles(rig.WatchDir).Length == 0; }, 10));
				Assert.Contains("InstanceID: 200", rig.EventLogText());
				// The status file name is the status plus the package id, here RECEIVED for
				// package 1.
				string sStatus = Path.Combine(rig.ServiceDir, "StatusFiles/RECEIVED.1.xml");
				Assert.True(ServiceRig.WaitFor(delegate { return File.Exists(sStatus); }, 10));
				Assert.Contains("alice@example.com", File.ReadAllText(sStatus));
			}
		}

		[Fact]
		public void WatchFolder_PdfCoverPage_IsSent()
		{
			using(ServiceRig rig = new ServiceRig())
			{
				rig.StartWebService();
				// With coverpage discovery and a .pdf filter, the fields come from the PDF's own
				// text and no trigger file is used.
				rig.Settings["DiscoveryMethod"] = "coverpage";
				rig.Settings["WatchFilter"] = ".pdf";
				rig.Install();
				Assert.True(rig.Start());
				File.WriteAllBytes(Path.Combine(rig.WatchDir, "loan42.pdf"),
					Pdf("Recipient: alice@example.com", "Sender: onsite@example.com", "LoanNumber: 42", "Comment: cover"));
				Assert.True(ServiceRig.WaitFor(delegate { return rig.Sent("1", "loan42.pdf") != null; }, 30));
				// The server's view page lists the fields as Name=value, so this shows LoanNumber
				// was parsed from the cover page line.
				Assert.Contains("LoanNumber=42", new WebClient().DownloadString("http://127.0.0.1:" + rig.WebPort + "/view/1"));
			}
		}

		[Fact]
		public void UnknownRecipientOrMissingSubject_MailsRenamesOriginalsAndSendsNothing()
		{
			using(ServiceRig rig = new ServiceRig())
			{
				rig.StartWebService();
				rig.Install();
				Assert.True(rig.Start());
				// Each bad drop leaves two files, the .txt and the .pdf, renamed with .failed at
				// the end, which gives the four files waited for below.
				rig.DropTrigger("unknown", "nobody@example.com", "1");
				rig.DropTrigger("nosubject", "alice@example.com", null);
				Assert.True(ServiceRig.WaitFor(delegate { return Directory.GetFiles(rig.WatchDir, "*.failed").Length == 4; }, 30));
				Assert.True(ServiceRig.WaitFor(delegate { return rig.Mail("Unknown recipients") != null && rig.Mail("Missing subject fields") != null; }, 10));
				Assert.Contains("nobody@example.com", rig.Mail("Unknown recipients"));
				// The mail names the renamed original, so the name is followed by a dot and a
				// suffix.
				Assert.Contains("unknown.pdf.", rig.Mail("Unknown recipients"));
				Assert.Contains("nosubject.txt.", rig.Mail("Missing subject fields"));
				// Nothing was sent: either PackageDir was never created or it holds no package
				// folders.
				Assert.False(Directory.Exists(rig.PackageDir) && Directory.GetDirectories(rig.PackageDir).Length > 0);
			}
		}

		[Fact]
		public void PendingPackages_AreSentAtNextStart()
		{
			using(ServiceRig rig = new ServiceRig())
			{
				// the web service is down: the package is taken but stays pending
				rig.Install();
				// No server is listening on WebPort yet, but the service still starts.
				Assert.True(rig.Start());
				rig.DropTrigger("later", "alice@example.com", "9");
				// The package shows up as exactly one file with the PACKAGE_SUFFIX ending in the
				// single pending folder.
				Assert.True(ServiceRig.WaitFor(delegate { return Pending(rig) != null && Directory.GetFiles(Pending(rig), "*" + WatchPath.PACKAGE_SUFFIX).Length == 1; }, 30));
				rig.Stop();
				// The service is restarted from the same install after the server comes up, so the
				// pending package is sent during the new start.
				rig.StartWebService();
				Assert.True(rig.Start());
				Assert.True(ServiceRig.WaitFor(delegate { return rig.Sent("1", "later.pdf") != null; }, 20));
				// Both the pending folder and the watch folder must end up empty.
				Assert.True(ServiceRig.WaitFor(delegate { return Directory.GetFiles(Pending(rig)).Length == 0 && Directory.GetFiles(rig.WatchDir).Length == 0; }, 10));
			}
		}

		[Fact]
		public void Monitor_ReportAndPing_ViewedStatusAfterReport()
		{
			using(ServiceRig rig = new ServiceRig())
			{
				rig.StartWebService();
				rig.Install();
				Assert.True(rig.Start());
				rig.DropTrigger("seen", "alice@example.com", "5");
				Assert.True(ServiceRig.WaitFor(delegate { return rig.Sent("1", "seen.pdf") != null; }, 25));
				// Fetching the view page marks package 1 as viewed on the server, which the
				// service's next report turns into the VIEWED status file.
				new WebClient().DownloadString("http://127.0.0.1:" + rig.WebPort + "/view/1");
				// first report 30 s after the start, pings every minute
				string sViewed = Path.Combine(rig.ServiceDir, "StatusFiles/VIEWED.1.xml");
				// 40 s covers the first report 30 s after start.
				Assert.True(ServiceRig.WaitFor(delegate { return File.Exists(sViewed); }, 40));
				Assert.Contains("Report SDX", rig.LoggerText());
				// Polls again after the report until the first ping line shows up.
				Assert.True(ServiceRig.WaitFor(delegate { return rig.LoggerText().IndexOf("Ping SDX") >= 0; }, 45));
			}
		}

		[Fact]
		public void PauseContinueStop()
		{
			using(ServiceRig rig = new ServiceRig())
			{
				rig.StartWebService();
				rig.Install();
				Assert.True(rig.Start());
				rig.Signal("USR1");
				// The pause is confirmed from the debug log before anything is dropped into the
				// watch folder.
				Assert.True(ServiceRig.WaitFor(delegate { return rig.LoggerText().IndexOf("Service pause") >= 0; }, 10));
				rig.DropTrigger("paused", "alice@example.com", "3");
				System.Threading.Thread.Sleep(12000);
				// After 12 s paused, the trigger file is still in place, showing the service did
				// not pick it up.
				Assert.True(File.Exists(Path.Combine(rig.WatchDir, "paused.txt")));
				rig.Signal("USR2");
				// After USR2 the same drop is sent, so the pause only held it back.
				Assert.True(ServiceRig.WaitFor(delegate { return rig.Sent("1", "paused.pdf") != null; }, 25));
				// Stop sends TERM and waits for the process to exit.
				rig.Stop();
				Assert.False(rig.Running);
				// stop de-registers from the monitor
				Assert.Contains("No such client", MonitorPing(rig, "SITE1"));
			}
		}

		/// <summary>A one-page PDF with one text line per entry.</summary>
		private static byte[] Pdf(params string[] arrLines)
		{
			// Content stream: BT starts text, F1 is set at 12 pt, the first line starts at 72,720
			// and the line spacing is 16. Each entry is shown with Tj, and T* moves down to the
			// next line.
			StringBuilder sbText = new StringBuilder("BT /F1 12 Tf 72 720 Td 16 TL\n");
			foreach(string sLine in arrLines)
				sbText.Append("(" + sLine + ") Tj T*\n");
			sbText.Append("ET");
			// The objects are numbered from 1 in array order, so the references 2 0 R, 3 0 R, 4 0
			// R and 5 0 R point at the Pages, Page, Font and content objects.
			string[] arrObjects = {
				"<< /Type /Catalog /Pages 2 0 R >>",
				"<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
				"<< /Type /Page /Parent 2 0 R /MediaBox [0 0 612 792] /Resources << /Font << /F1 4 0 R >> >> /Contents 5 0 R >>",
				"<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica >>",
				"<< /Length " + sbText.Length + " >>\nstream\n" + sbText + "\nendstream" };
			StringBuilder sb = new StringBuilder("%PDF-1.4\n");
			int[] arrOffsets = new int[arrObjects.Length];
			for(int i = 0; i < arrObjects.Length; i++)
			{
				// Each object's offset is taken before the object is appended, so it points at its
				// "n 0 obj" line.
				arrOffsets[i] = sb.Length;
				sb.Append((i + 1) + " 0 obj\n" + arrObjects[i] + "\nendobj\n");
			}
			int nXref = sb.Length;
			// The table has objects plus one entries, here 6, starting with the free entry 0.
			sb.Append("xref\n0 " + (arrObjects.Length + 1) + "\n0000000000 65535 f \n");
			foreach(int nOffset in arrOffsets)
				sb.Append(nOffset.ToString("D10") + " 00000 n \n");
			// startxref holds the byte offset of the xref keyword, which was taken before the
			// table was written.
			sb.Append("trailer\n<< /Size " + (arrObjects.Length + 1) + " /Root 1 0 R >>\nstartxref\n" + nXref + "\n%%EOF\n");
			return Encoding.ASCII.GetBytes(sb.ToString());
		}
	}
}
