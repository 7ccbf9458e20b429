/*
 * Builds a throwaway temp folder holding the service binaries, a watch folder and a users file,
 * then drives the real service process through Mono's tools. StartWebService brings up the local
 * IxmefenServer.Server, Install writes OnsiteConfig.xml from Settings and runs installutil, and
 * Start launches mono-service and waits on the event log. Signal and Stop then act on that process
 * through Unix signals. Settings must be changed before Install, because Install is the only place
 * they are written out. Every Mono tool runs with environment variables that put the event log and
 * the registry inside the same folder, so the tests can read both back. Dispose stops the process,
 * the server and the SMTP sink, then deletes the folder.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using com.welnotia.ixmefen;

namespace OnsiteTests.Service
{
	/// <summary>
	/// Runs ixmefen-onsite.exe the way its users do: installed with Mono's installutil and started with
	/// mono-service, in a folder of its own with its own OnsiteConfig.xml, registry (MONO_REGISTRY_PATH) and
	/// event log, against the ixmefen-server stand-in and an SMTP sink on free 127.0.0.1 ports.
	/// </summary>
	public class ServiceRig : IDisposable
	{
		/// <summary>
		/// Root folder, unique per rig because its name holds a GUID without hyphens; the evt and
		/// reg trees and the lock file also live under it, so Dispose removes everything with one
		/// call.
		/// </summary>
		public string Dir;
		public string ServiceDir;
		public string WatchDir;
		public string PackageDir;
		/// <summary>
		/// Chosen by FreePort before the server starts and baked into the WebService and MonitorWS
		/// URLs, so it must stay the same for the life of the rig.
		/// </summary>
		public int WebPort;
		/// <summary>
		/// Written out by Install as Property elements; keys and values must be strings, since
		/// Install casts both. WatchFilter is the one key that goes into the Watch element instead.
		/// </summary>
		public Hashtable Settings = new Hashtable();
		/// <summary>
		/// Stays null until StartWebService runs; Dispose checks for null before stopping it.
		/// </summary>
		private IxmefenServer.Server m_server;
		/// <summary>
		/// Created together with the rig so that its Port can be written into SMTPHostPort by the
		/// constructor.
		/// </summary>
		private SmtpSink m_sink = new SmtpSink();
		/// <summary>
		/// Stays null until Start runs; Running reads null as not running.
		/// </summary>
		private Process m_process;

		public ServiceRig()
		{
			Dir = Path.Combine(Path.GetTempPath(), "svc-" + Guid.NewGuid().ToString("N"));
			ServiceDir = Path.Combine(Dir, "onsite");
			WatchDir = Path.Combine(Dir, "watch");
			PackageDir = Path.Combine(Dir, "packages");
			Directory.CreateDirectory(ServiceDir);
			Directory.CreateDirectory(WatchDir);
			// Users file for the server: the first line carries a password after the address, the
			// second has none. The tests use alice as a known recipient and any other address as
			// an unknown one.
			File.WriteAllText(Path.Combine(Dir, "users.txt"), "onsite@example.com secret\nalice@example.com\n");
			WebPort = FreePort();
			// the service's output beside the tests (not their shadow copy): the exe copied (installutil records
			// its path), the rest linked
			string sBin = Path.GetDirectoryName(new Uri(typeof(IXMEFENOnsiteService).Assembly.CodeBase).LocalPath);
			// StartsWith matches every file whose name begins with the exe name, such as a .config
			// beside it, so those files are copied too; OnsiteConfig.xml is skipped because
			// Install writes its own.
			foreach(string sFile in Directory.GetFiles(sBin))
			{
				string sTarget = Path.Combine(ServiceDir, Path.GetFileName(sFile));
				if(Path.GetFileName(sFile).StartsWith("ixmefen-onsite.exe"))
					File.Copy(sFile, sTarget);
				else if(Path.GetFileName(sFile) != "OnsiteConfig.xml")
					Run("ln", "-s " + sFile + " " + sTarget);
			}
			// Both URLs use WebPort, so the service talks to the server that StartWebService
			// starts.
			Settings["WebService"] = "http://127.0.0.1:" + WebPort + "/ixmefen/services/IXMEFENService";
			Settings["MonitorWS"] = "http://127.0.0.1:" + WebPort + "/ixmefen/services/IXMEFENMonitorService";
			Settings["SenderID"] = "onsite@example.com";
			Settings["Sender"] = "Xr3iwEcK8GOQv6kT6hwscZ==";	// Base64(MD5("secret"))
			Settings["SMTPHost"] = "127.0.0.1";
			// Every Settings value must be a string, hence ToString on the sink's port.
			Settings["SMTPHostPort"] = m_sink.Port.ToString();
			Settings["AdminMail"] = "admin@example.com";
			Settings["ErrorMail"] = "monitor@example.com";
			Settings["DiscoveryMethod"] = "triggerfile";
			// These four fields name the keys that DropTrigger writes into trigger files:
			// Recipient, Sender, LoanNumber and Comment.
			Settings["FieldForRecipient"] = "Recipient";
			Settings["ReplyField"] = "Sender";
			Settings["FieldsForSubject"] = "LoanNumber";
			Settings["FieldsForBody"] = "Comment";
			Settings["EnablePackageReports"] = "1";
			Settings["ServiceDebug"] = "1";
			Settings["WatchFilter"] = ".txt";
		}

		public static int FreePort()
		{
			// Binding to port 0 lets the OS pick an unused loopback port; the port is read back
			// and the listener stopped so the caller can bind it.
			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int nPort = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			return nPort;
		}

		public void StartWebService()
		{
			// The server reads users.txt and stores each sent package under PackageDir, in a
			// folder per package id that Sent reads from.
			m_server = new IxmefenServer.Server(WebPort, Path.Combine(Dir, "users.txt"), PackageDir);
			m_server.Start();
		}

		/// <summary>Writes OnsiteConfig.xml and installs the service with Mono's installutil.</summary>
		public void Install()
		{
			StringBuilder sb = new StringBuilder("<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<OnsiteConfig>\n");
			// The Watch element is built from WatchDir and the WatchFilter setting; the loop below
			// leaves WatchFilter out.
			sb.Append("<Watch>" + Prop("Path", WatchDir) + Prop("Enabled", "1") + Prop("Filter", (string)Settings["WatchFilter"]) + "</Watch>\n");
			sb.Append(Prop("ConfigVersion", "2.8"));
			// Hashtable enumeration has no fixed order, so the properties come out in an arbitrary
			// order.
			foreach(DictionaryEntry entry in Settings)
			{
				if((string)entry.Key != "WatchFilter")
					sb.Append(Prop((string)entry.Key, (string)entry.Value));
			}
			// InterceptSMTP is written as 0, so the SMTP intercept stays off in these tests.
			sb.Append("<SMTP>" + Prop("InterceptSMTP", "0") + "</SMTP>\n</OnsiteConfig>\n");
			File.WriteAllText(Path.Combine(ServiceDir, "OnsiteConfig.xml"), sb.ToString());
			// The working directory is ServiceDir, so the bare exe name resolves to the copy made
			// in the constructor.
			ProcessStartInfo info = MonoInfo("installutil.exe", "ixmefen-onsite.exe");
			info.RedirectStandardOutput = true;
			using(Process p = Process.Start(info))
			{
				// Reading stdout to the end before WaitForExit keeps a full pipe from blocking
				// installutil.
				p.StandardOutput.ReadToEnd();
				p.WaitForExit();
				Assert(p.ExitCode == 0, "installutil failed");
			}
		}

		private static string Prop(string sName, string sValue)
		{
			// CDATA keeps characters such as < and & in a value literal instead of parsing them as
			// markup.
			return "<Property Name=\"" + sName + "\"><![CDATA[" + sValue + "]]></Property>\n";
		}

		/// <summary>Starts the service with mono-service; returns false when its start failed.</summary>
		public bool Start()
		{
			// -l puts the lock file in Dir and -d runs the service from ServiceDir.
			m_process = Process.Start(MonoInfo("mono-service.exe", "-l:" + Path.Combine(Dir, "onsite.lock") + " -d:" + ServiceDir + " ixmefen-onsite.exe"));
			// started when the watchers are up; a failed start ends the process
			bool bStarted = WaitFor(delegate { return EventLogText().IndexOf("Watch " + WatchDir) >= 0 || !Running; }, 30);
			// mono-service takes signals only once OnStart has returned
			System.Threading.Thread.Sleep(3000);
			// Both conditions must hold: the watch line appeared within 30 s, and the process is
			// still alive after the pause. A process that logged the line and then exited still
			// counts as a failed start.
			return bStarted && Running;
		}

		public bool Running
		{
			// A process that was never started and one that has exited both read as not running.
			get { return m_process != null && !m_process.HasExited; }
		}

		/// <summary>stop = TERM, pause = USR1, continue = USR2</summary>
		public void Signal(string sSignal)
		{
			// Start must have run first, since the signal is sent to m_process.Id.
			Run("kill", "-" + sSignal + " " + m_process.Id);
		}

		public void Stop()
		{
			// Does nothing when the process is not running, so the second call from Dispose after
			// a test's own Stop does no harm. Otherwise it sends TERM and waits up to 20 s before
			// killing the process.
			if(Running)
			{
				Signal("TERM");
				if(!WaitFor(delegate { return !Running; }, 20))
					m_process.Kill();
			}
		}

		/// <summary>A trigger file as TestHarness writes it, and its attachment.</summary>
		public void DropTrigger(string sName, string sRecipient, string sLoanNumber)
		{
			// The attachment is written before the trigger file, so it already exists when the
			// .txt matching the watch filter appears.
			File.WriteAllText(Path.Combine(WatchDir, sName + ".pdf"), "%PDF-1.4 attachment of " + sName);
			StringBuilder sb = new StringBuilder("Recipient=" + sRecipient + "\nSender=onsite@example.com\n");
			// Passing null leaves out the subject field, which the tests use to provoke a
			// missing-subject failure.
			if(sLoanNumber != null)
				sb.Append("LoanNumber=" + sLoanNumber + "\n");
			// The Comment value keeps its leading space, and the text ends with a blank line.
			sb.Append("Comment= test\n\n");
			File.WriteAllText(Path.Combine(WatchDir, sName + ".txt"), sb.ToString());
		}

		public string Sent(string sId, string sFile)
		{
			string sPath = Path.Combine(Path.Combine(PackageDir, sId), sFile);
			// Returns null while the file is missing, so WaitFor can poll on it.
			return File.Exists(sPath) ? File.ReadAllText(sPath) : null;
		}

		/// <summary>All entries of the service's event log as text.</summary>
		public string EventLogText()
		{
			StringBuilder sb = new StringBuilder();
			// The SDX folder sits under the local event-log store that MonoInfo sets with
			// MONO_EVENTLOG_TYPE.
			string sLog = Path.Combine(Path.Combine(Dir, "evt"), "SDX");
			if(Directory.Exists(sLog))
			{
				// Every entry file is appended with a newline after it; when the folder does not
				// exist, the result is empty.
				foreach(string sFile in Directory.GetFiles(sLog, "*.log"))
					sb.Append(File.ReadAllText(sFile)).Append('\n');
			}
			return sb.ToString();
		}

		/// <summary>The service's own debug log (ServiceDebug).</summary>
		public string LoggerText()
		{
			StringBuilder sb = new StringBuilder();
			// The files are joined with no separator between them, and the result is empty when
			// ServiceLogs does not exist.
			string sDir = Path.Combine(ServiceDir, "ServiceLogs");
			if(Directory.Exists(sDir))
			{
				foreach(string sFile in Directory.GetFiles(sDir, "*.log"))
					sb.Append(File.ReadAllText(sFile));
			}
			return sb.ToString();
		}

		public string Mail(string sSubjectPart)
		{
			// Returns the first stored mail whose full text contains sSubjectPart anywhere, not
			// only in its subject, or null when none does.
			lock(m_sink.Mails.SyncRoot)
			{
				foreach(string sMail in m_sink.Mails)
				{
					if(sMail.IndexOf(sSubjectPart) >= 0)
						return sMail;
				}
			}
			return null;
		}

		public delegate bool Condition();

		public static bool WaitFor(Condition cond, int nSeconds)
		{
			// The condition is checked first, so a true result returns without sleeping. The
			// deadline is checked only after a false result: with nSeconds 10 that is about 40
			// checks, 250 ms apart.
			DateTime end = DateTime.Now.AddSeconds(nSeconds);
			while(!cond())
			{
				if(DateTime.Now > end)
					return false;
				Thread.Sleep(250);
			}
			return true;
		}

		/// <summary>
		/// Fails with a plain Exception carrying sMsg.
		/// </summary>
		private static void Assert(bool b, string sMsg)
		{
			if(!b)
				throw new Exception(sMsg);
		}

		private ProcessStartInfo MonoInfo(string sTool, string sArgs)
		{
			// The tools are looked up in the folder of the assembly that defines object, where
			// installutil.exe and mono-service.exe are expected to sit.
			string sTools = Path.GetDirectoryName(typeof(object).Assembly.Location);
			ProcessStartInfo info = new ProcessStartInfo("mono", Path.Combine(sTools, sTool) + " " + sArgs);
			info.WorkingDirectory = ServiceDir;
			info.UseShellExecute = false;
			// Makes Mono ignore differences of case and path separator in file names.
			info.EnvironmentVariables["MONO_IOMAP"] = "all";
			// Keeps the event log as files under Dir/evt, which EventLogText reads.
			info.EnvironmentVariables["MONO_EVENTLOG_TYPE"] = "local:" + Path.Combine(Dir, "evt");
			// Keeps the registry as files under Dir/reg; the tests read values.xml from there.
			info.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(Dir, "reg");
			return info;
		}

		private static void Run(string sFile, string sArgs)
		{
			ProcessStartInfo info = new ProcessStartInfo(sFile, sArgs);
			info.UseShellExecute = false;
			// Waits for the tool to finish, so the link exists or the signal has been sent before
			// the caller goes on.
			using(Process p = Process.Start(info))
			{
				p.WaitForExit();
			}
		}

		public void Dispose()
		{
			// The process is stopped first, so it no longer uses the server, the sink or the
			// folder while they are torn down.
			Stop();
			if(m_server != null)
				m_server.Stop();
			m_sink.Dispose();
			// Any failure to delete is ignored.
			try
			{
				Directory.Delete(Dir, true);
			}
			catch(Exception)
			{
			}
		}
	}
}
