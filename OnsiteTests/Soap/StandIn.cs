/*
 * Sets up everything one SOAP test needs and tears it down in Dispose. It writes a users file,
 * starts IxmefenServer on a free port with its own package folder, and builds an OnsiteConfig
 * whose service and monitor URLs point at that server. Service builds a fresh service wrapper from
 * that configuration on each call.
 */
using System;
using System.IO;
using System.Net;
using Microsoft.Win32;
using com.welnotia.config;
using com.welnotia.ixmefen;

namespace OnsiteTests.Soap
{
	/// <summary>
	/// Starts the ixmefen-server stand-in on a free 127.0.0.1 port with its own users file and
	/// package folder, and an OnsiteConfig whose login is onsite@example.com / secret.
	/// </summary>
	public class StandIn : IDisposable
	{
		/// <summary>
		/// Registry key given to OnsiteConfig under HKLM, removed again in Dispose.
		/// </summary>
		public const string REG_KEY = "SOFTWARE\\SecureDocumentExchange\\onsite-soap-tests";
		public string Root;
		public string PackageDir;
		public OnsiteConfig Config;
		private string m_sDir;
		private IxmefenServer.Server m_server;

		public StandIn()
		{
			// A unique temp folder per instance keeps parallel or repeated test runs from sharing
			// files.
			m_sDir = Path.Combine(Path.GetTempPath(), "soap-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(m_sDir);
			string sUsers = Path.Combine(m_sDir, "users.txt");
			// The first line is a user with a password, and the other two lines are bare entries
			// that count as registered. SoapTests relies on exactly these entries.
			File.WriteAllText(sUsers, "onsite@example.com secret\nalice@example.com\npaperout:1001\n");
			PackageDir = Path.Combine(m_sDir, "packages");
			int nPort = OnsiteTests.Service.ServiceRig.FreePort();
			m_server = new IxmefenServer.Server(nPort, sUsers, PackageDir);
			m_server.Start();
			Root = "http://127.0.0.1:" + nPort + "/ixmefen-demo-ws";
			Config = new OnsiteConfig(Path.Combine(m_sDir, "OnsiteConfig.xml"), REG_KEY);
			Config.ServiceConf.IXMEFENUser = "onsite@example.com";
			Config.ServiceConf.IXMEFENPassword = "secret";
			Config.ServiceConf.IXMEFENWebservice = Root + "/services/IXMEFENService";
			Config.ServiceConf.MonitorWebservice = Root + "/services/IXMEFENMonitorService";
		}

		/// <summary>
		/// The wrapper as the service's GetService makes it.
		/// </summary>
		public IXMEFENServiceWrapper Service()
		{
			IXMEFENServiceWrapper service = new IXMEFENServiceWrapper(Config.ServiceConf.IXMEFENUser,
				Config.ServiceConf.IXMEFENPassword, true);
			service.Url = Config.ServiceConf.IXMEFENWebservice;
			return service;
		}

		public string Dir
		{
			get { return m_sDir; }
		}

		public void Dispose()
		{
			// The server is stopped first, so it no longer holds files when the folder is deleted.
			m_server.Stop();
			// Passing false means no exception is thrown when the key was never created.
			Registry.LocalMachine.DeleteSubKeyTree(REG_KEY, false);
			Directory.Delete(m_sDir, true);
		}
	}
}
