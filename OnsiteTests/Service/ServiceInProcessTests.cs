/*
 * Runs service code directly in the test process, setting private fields by reflection instead of
 * starting the service. The install test installs under a unique service name and uninstalls in a
 * finally block. The daily-roll test builds a config from a minimal XML file and a unique registry
 * key, fills a private event log, and calls the daily timer handler. The watch test checks which
 * of two watches claims a package. Each test removes its folders, registry keys and event source
 * when it finishes.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using com.welnotia.config;
using com.welnotia.ixmefen;
using Lormedex.ServiceUtils;
using Microsoft.Win32;
using Xunit;

namespace OnsiteTests.Service
{
	/// <summary>
	/// Service jobs that cannot wait for their host (install, the midnight roll) and the watcher rule the
	/// sender's clean-up loop rests on; run on the service's own classes in this process.
	/// </summary>
	public class ServiceInProcessTests
	{
		private static object Field(object obj, string sName)
		{
			return obj.GetType().GetField(sName, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(obj);
		}

		private static void SetField(object obj, string sName, object value)
		{
			obj.GetType().GetField(sName, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(obj, value);
		}

		[Fact]
		public void Install_RecordsImagePathAndRecoveryOptions()
		{
			ProjectInstaller installer = new ProjectInstaller();
			ServiceInstallerEx main = (ServiceInstallerEx)Field(installer, "m_InstallerMain");
			// A unique name keeps the test clear of any real installed service.
			main.ServiceName = "SDX Onsite Test " + Guid.NewGuid().ToString("N");
			installer.Install(new Hashtable());
			try
			{
				RecoveryOptions options = ServiceInstallerEx.GetRecoveryOptions(main.ServiceName);
				// Only the second and third failure actions are checked here: restart after a
				// delay, then no action.
				Assert.Equal(3, options.FailureActions.Length);
				Assert.Equal(RecoverAction.RestartService, options.FailureActions[1].Type);
				Assert.Equal(60000, options.FailureActions[1].Delay);
				Assert.Equal(RecoverAction.NONE, options.FailureActions[2].Type);
				Assert.Equal(86400, options.FailCountResetTime);
				using(RegistryKey key = Registry.LocalMachine.OpenSubKey("SYSTEM\\CurrentControlSet\\Services\\" + main.ServiceName))
				{
					// The closing quote shows ImagePath is written in quoted form.
					Assert.EndsWith("ixmefen-onsite.exe\"", (string)key.GetValue("ImagePath"));
				}
			}
			finally
			{
				installer.Uninstall(new Hashtable());
			}
			// After uninstall, the lookup returns an empty action list rather than throwing.
			Assert.Empty(ServiceInstallerEx.GetRecoveryOptions(main.ServiceName).FailureActions);
		}

		[Fact]
		public void DailyRoll_ExportsClearsAndDeletesOldFiles()
		{
			string sDir = Path.Combine(Path.GetTempPath(), "roll-" + Guid.NewGuid().ToString("N"));
			string sRegKey = "SOFTWARE\\SecureDocumentExchange\\roll-tests-" + Guid.NewGuid().ToString("N");
			string sLogName = "Roll" + Guid.NewGuid().ToString("N").Substring(0, 8);
			Directory.CreateDirectory(sDir);
			// Only a version and an empty SMTP section are written; PathLog and PathStatus are
			// read back from the loaded config, not set here.
			File.WriteAllText(Path.Combine(sDir, "OnsiteConfig.xml"), "<OnsiteConfig><Property Name=\"ConfigVersion\"><![CDATA[2.8]]></Property>"
				+ "<SMTP></SMTP></OnsiteConfig>");
			// A dedicated source and log means that clearing entries touches no other log; both
			// are deleted in finally.
			EventLog.CreateEventSource(sLogName, sLogName);
			EventLog log = new EventLog(sLogName, ".", sLogName);
			try
			{
				OnsiteConfig config = new OnsiteConfig(Path.Combine(sDir, "OnsiteConfig.xml"), sRegKey);
				string sPathLog = config.ServiceConf.PathLog;
				// Marker files live in a Log folder under PathStatus.
				string sMarkers = Path.Combine(config.ServiceConf.PathStatus, "Log");
				Directory.CreateDirectory(sMarkers);
				string[] arrOld = {Path.Combine(sPathLog, "OnsiteService-old.log"), Path.Combine(sPathLog, "01012020000000.csv"),
									  Path.Combine(sMarkers, "VIEWED.1abc.log")};
				string[] arrNew = {Path.Combine(sPathLog, "OnsiteService-new.log"), Path.Combine(sMarkers, "VIEWED.2abc.log")};
				foreach(string sFile in arrOld)
				{
					File.WriteAllText(sFile, "old");
					// Backdated 60 days so the roll counts them as old; the arrNew files keep the
					// current time and must survive.
					File.SetLastWriteTime(sFile, DateTime.Now.AddDays(-60));
				}
				foreach(string sFile in arrNew)
					File.WriteAllText(sFile, "new");
				// The message holds a comma and a newline, to check how the export rewrites them.
				log.WriteEntry("Sent, first\nsecond line", EventLogEntryType.Information, 200);

				IXMEFENOnsiteService service = new IXMEFENOnsiteService();
				SetField(service, "m_config", config);
				SetField(service, "m_serviceLog", log);
				// The daily handler is called once, with null as its single argument.
				service.GetType().GetMethod("OnDailyTimerTasks", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(service, new object[] {null});

				string[] arrCsv = Directory.GetFiles(sPathLog, "*.csv");
				Assert.Single(arrCsv);
				// The export turns "Sent, first" plus the newline into "Sent; first:", so ", "
				// becomes "; " and the newline becomes ":".
				Assert.Contains("Sent; first:second line", File.ReadAllText(arrCsv[0]));
				// The event log is cleared once its entries are exported.
				Assert.Empty(log.Entries);
				foreach(string sFile in arrOld)
					Assert.False(File.Exists(sFile), sFile);
				foreach(string sFile in arrNew)
					Assert.True(File.Exists(sFile), sFile);
			}
			finally
			{
				log.Dispose();
				EventLog.Delete(sLogName);
				Registry.LocalMachine.DeleteSubKeyTree(sRegKey, false);
				Directory.Delete(sDir, true);
			}
		}

		[Fact]
		public void WatchPath_CleanUp_OnlyTheWatchHoldingTheOriginalsAnswers()
		{
			string sDir = Path.Combine(Path.GetTempPath(), "watch-" + Guid.NewGuid().ToString("N"));
			string sPending = Path.Combine(sDir, "pending");
			Directory.CreateDirectory(Path.Combine(sDir, "a"));
			Directory.CreateDirectory(Path.Combine(sDir, "b"));
			try
			{
				IXMEFENOnsiteService service = new IXMEFENOnsiteService();
				// Both watches share the pending root; the last assertions show each one gets its
				// own subfolder there.
				WatchPath watchA = new WatchPath(service, sPending, false, null);
				watchA.WatchingPath = Path.Combine(sDir, "a");
				WatchPath watchB = new WatchPath(service, sPending, false, null);
				watchB.WatchingPath = Path.Combine(sDir, "b");
				// The original of a package being sent sits in its watch folder with the .sending
				// suffix.
				File.WriteAllText(Path.Combine(sDir, "a/doc.txt.123.sending"), "original");
				// A package name is the original file name followed by a number and .pkg.
				ArrayList listNames = new ArrayList(new string[] {"doc.txt.123.pkg"});

				// PostDispatch stops at the first watch that answers, so the others must answer null
				Assert.Null(watchB.CleanUp(listNames, true));
				ArrayList listRenamed = watchA.CleanUp(listNames, true);
				// With true, the original is renamed from .sending to .failed, and the new path is
				// returned in the list.
				Assert.Equal(Path.Combine(sDir, "a/doc.txt.123.failed"), (string)listRenamed[0]);
				Assert.True(File.Exists((string)listRenamed[0]));
				Assert.Equal("doc.txt", WatchPath.ToOriginalFilename("doc.txt.123.pkg"));
				Assert.NotEqual(watchA.PendingPath, watchB.PendingPath);
				// Two watches give two subfolders under pending.
				Assert.Equal(new DirectoryInfo(sPending).GetDirectories().Length, 2);
			}
			finally
			{
				Directory.Delete(sDir, true);
			}
		}
	}
}
