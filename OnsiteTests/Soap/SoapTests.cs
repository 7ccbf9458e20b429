/*
 * Drives the SOAP service and monitor wrappers end to end against the IxmefenServer that StandIn
 * runs: registration checks, sending a package and reading its stored bytes back, status and
 * viewed tracking, the monitor cycle from register to deregister, and login. xUnit builds a new
 * instance for each test and disposes it afterwards, so every test gets its own server, users file
 * and package folder. Send builds and posts a package, and Read and Ids turn the XML replies into
 * a DataSet or an array of package ids.
 */
using System;
using System.Collections;
using System.Data;
using System.IO;
using System.Net;
using System.Text;
using Xunit;
using com.welnotia.ixmefen;
using com.welnotia.ixmefen.IXMEFEN;
using com.welnotia.ixmefen.IXMEFENMonitor;

namespace OnsiteTests.Soap
{
	/// <summary>
	/// The SOAP jobs through the wrappers, as the service and the dialogs call them, against the stand-in.
	/// </summary>
	public class SoapTests : IDisposable
	{
		/// <summary>
		/// Made per test instance and disposed in Dispose, so no state is shared between tests.
		/// </summary>
		private StandIn m_standIn = new StandIn();

		public void Dispose()
		{
			m_standIn.Dispose();
		}

		[Fact]
		public void IsRegisteredUserAnswersYesOrTheReason()
		{
			IXMEFENServiceWrapper service = m_standIn.Service();
			// The first address is listed in the users file that StandIn writes, so the reply
			// starts with the yes marker. The second is not listed, and the reply must name it.
			Assert.StartsWith(Constants.WS_RESULT_YES, service.IsRegisteredUser("alice@example.com"));
			string sReply = service.IsRegisteredUser("mallory@example.com");
			Assert.False(sReply.StartsWith(Constants.WS_RESULT_YES));
			Assert.Contains("mallory@example.com", sReply);
		}

		[Fact]
		public void AreRegisteredUsersExChecksRecipientsElsePaperOutAccounts()
		{
			IXMEFENServiceWrapper service = m_standIn.Service();
			// This account is not in the users file, while the one used in the last call is listed
			// there.
			string[] arrPaperOut = {"paperout:9"};
			Assert.StartsWith(Constants.WS_RESULT_YES, service.AreRegisteredUsersEx(
				new string[] {"alice@example.com"}, "onsite@example.com", arrPaperOut));
			Assert.Contains("eve@example.com", service.AreRegisteredUsersEx(
				new string[] {"alice@example.com", "eve@example.com"}, "onsite@example.com", arrPaperOut));
			// With no recipients the paper-out accounts are checked instead, so the unknown
			// account is reported here and the listed one gets a yes.
			Assert.Contains("paperout:9", service.AreRegisteredUsersEx(null, "onsite@example.com", arrPaperOut));
			Assert.StartsWith(Constants.WS_RESULT_YES, service.AreRegisteredUsersEx(
				null, "onsite@example.com", new string[] {"paperout:1001"}));
		}

		[Theory]
		[InlineData(false)]	// sendPackageEx2
		[InlineData(true)]	// sendPackageEx3: application date set, id unwrapped from the reply
		public void SendPackageStoresTheOriginalBytes(bool bApplicationDate)
		{
			// Sends 3000 bytes of 'x' plus an escape byte and some text. The payload travels
			// gzipped, but the file in PackageDir/<id>/letter.pcl must hold exactly these bytes.
			byte[] arrData = Encoding.ASCII.GetBytes(new string('x', 3000) + "\u001bE letter");
			string sId = Send(arrData, bApplicationDate);
			// The returned tracking id must be digits only, and it also names the package's
			// folder.
			Assert.Matches("^[0-9]+$", sId);
			Assert.Equal(arrData, File.ReadAllBytes(Path.Combine(Path.Combine(m_standIn.PackageDir, sId), "letter.pcl")));
		}

		[Fact]
		public void StatusAndViewedTrackingIdsFollowTheRecipient()
		{
			string sId = Send(Encoding.ASCII.GetBytes("letter"), false);
			IXMEFENServiceWrapper service = m_standIn.Service();
			DataSet status = Read(service.GetExtendedPackageStatus(sId));
			// Viewed is empty until the package is fetched, and Received must parse in the exact
			// "yyyy-MM-dd HH:mm:ss" form or ParseExact throws.
			Assert.Equal("", (string) status.Tables["PackageStatus"].Rows[0]["Viewed"]);
			DateTime.ParseExact((string) status.Tables["PackageStatus"].Rows[0]["Received"], "yyyy-MM-dd HH:mm:ss", null);
			Assert.Equal("letter.pcl", (string) status.Tables["Attachment"].Rows[0]["Name"]);
			Assert.DoesNotContain(sId, Ids(service.GetPackageTrackingIds("VIEWED")));

			// Fetching /view/<id> on the server is what marks the package as viewed.
			new WebClient().DownloadString(m_standIn.Root + "/view/" + sId);

			Assert.Contains(sId, Ids(service.GetPackageTrackingIds("VIEWED")));
			status = Read(service.GetExtendedPackageStatusEx(sId));
			Assert.NotEqual("", (string) status.Tables["PackageStatus"].Rows[0]["Viewed"]);
		}

		[Fact]
		public void MonitorRegisterPingReportDetailDeregister()
		{
			MonitorServiceWrapper monitor = new MonitorServiceWrapper(m_standIn.Config.ServiceConf.IXMEFENUser,
				m_standIn.Config.ServiceConf.IXMEFENPassword, true);
			monitor.Url = m_standIn.Config.ServiceConf.MonitorWebservice;
			// An empty id asks for a new registration, and the reply is the new site id unless it
			// starts with ERROR.
			string sSite = monitor.MonitorRegister("", "Site", "1 High Street", 5, 60, "admin@example.com");
			Assert.False(sSite.StartsWith("ERROR"));
			Assert.StartsWith("OK", monitor.MonitorPing(sSite));
			Assert.StartsWith("OK", monitor.MonitorReport(sSite, 3, 1));
			Assert.StartsWith("OK", monitor.MonitorDetail(sSite, "1.0", "OnsiteConfig.xml", "<OnsiteConfig/>"));
			monitor.MonitorDeregister(sSite);
			// After deregistering, both a ping and a re-register with the old id must report the
			// unknown client.
			Assert.Contains("No such client", monitor.MonitorPing(sSite));
			Assert.Contains("No such client", monitor.MonitorRegister(sSite, "Site", "1 High Street", 5, 60, ""));

			// the controller's connectivity test
			IXMEFENMonitorService service = new IXMEFENMonitorService();
			// Plain client pointed straight at the monitor service path, with only the version
			// call checked.
			service.Url = m_standIn.Root + "/services/IXMEFENMonitorService";
			Assert.NotEmpty(service.serviceVersion());
		}

		[Fact]
		public void LoginChecksTheUsersOwnPassword()
		{
			IXMEFENWebServiceClient client = new IXMEFENWebServiceClient(m_standIn.Config);
			Assert.StartsWith("YES", client.Login("onsite@example.com", "secret", false));
			// With the flag set, the configured service password is passed. It is the same
			// "secret", so the login still succeeds.
			Assert.StartsWith("YES", client.Login("onsite@example.com", m_standIn.Config.ServiceConf.IXMEFENPassword, true));
			Assert.False(client.Login("onsite@example.com", "wrong", false).StartsWith("YES"));

			// Nothing listens on port 1 of loopback. The client reads Config on each call, so this
			// late change takes effect and the login reports an invalid URL.
			m_standIn.Config.ServiceConf.IXMEFENWebservice = "http://127.0.0.1:1/ixmefen-demo-ws/services/IXMEFENService";
			Assert.StartsWith("Error: Invalid URL", client.Login("onsite@example.com", "secret", false));
		}

		/// <summary>
		/// Builds the package and its attachments as DispatchPackage does (gzip, null slot for an
		/// empty file) and sends it through the wrapper.
		/// </summary>
		private string Send(byte[] arrData, bool bApplicationDate)
		{
			string sFile = Path.Combine(m_standIn.Dir, "letter.pcl");
			File.WriteAllBytes(sFile, arrData);
			// Package id "1", built on the file just written and on StandIn's configuration.
			IXMEFENPackage package = new IXMEFENPackage("1", sFile, m_standIn.Config, null);
			package.addRecipient("alice@example.com");
			package.ReplyTo = "onsite@example.com";
			package.Subject = "Letter";
			package.MessageBody = "Body";
			if(bApplicationDate)
			{
				package.ApplicationDate = new DateTime(2020, 1, 2, 3, 4, 5);
			}
			// The attachment carries the gzipped copy and is flagged compressed. The temporary
			// .zip is deleted once its bytes have been read.
			CompressionUtils.CompressFile(sFile, sFile + ".zip");
			// Only slot 0 is filled, and slot 1 stays null.
			Attachment[] attachments = new Attachment[2];
			attachments[0] = new Attachment();
			attachments[0].content = File.ReadAllBytes(sFile + ".zip");
			attachments[0].contentType = "unknown";
			attachments[0].filename = "letter.pcl";
			attachments[0].compressed = true;
			File.Delete(sFile + ".zip");
			return m_standIn.Service().SendPackage(package, package.getRecipients(), true, attachments, null,
				package.getPaperOutAccount(), false);
		}

		private static DataSet Read(string sXml)
		{
			DataSet ds = new DataSet();
			// With XmlReadMode.Auto the schema is inferred and inferred columns are strings, which
			// is why callers cast each cell to string.
			ds.ReadXml(new StringReader(sXml), XmlReadMode.Auto);
			return ds;
		}

		private static string[] Ids(string sXml)
		{
			ArrayList list = new ArrayList();
			DataSet ds = Read(sXml);
			// A reply with no ids has no PackageId table, so an empty array comes back instead of
			// an exception.
			if(ds.Tables.Contains("PackageId"))
			{
				foreach(DataRow row in ds.Tables["PackageId"].Rows)
				{
					list.Add((string) row["Id"]);
				}
			}
			return (string[]) list.ToArray(typeof(string));
		}
	}
}
