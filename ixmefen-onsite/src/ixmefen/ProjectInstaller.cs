using System;
using System.ComponentModel;
using System.Configuration.Install;
using System.Diagnostics;
using System.ServiceProcess;
using System.Windows.Forms;
using Microsoft.Win32;
using Lormedex.ServiceUtils;

namespace com.welnotia.ixmefen
{
	/// <summary>
	/// This installer handles both the installation and
	/// uninstallation of IXMEFEN Onsite.
	/// </summary>
	[RunInstaller(true)]
	public class ProjectInstaller : System.Configuration.Install.Installer
	{
		private ServiceProcessInstaller m_InstallerService;
		private ServiceInstallerEx m_InstallerMain;
		private EventLogInstaller m_InstallerLog;
		private System.ComponentModel.Container components = null;

		public ProjectInstaller() 
		{
			InitializeComponent();
			// The fail counter resets after one day, in seconds: 24 * 60 * 60 = 86400.
			m_InstallerMain.FailCountResetTime = 24 * 60 * 60;
			// First and second failures restart the service after 60000 ms (one minute); the third
			// failure and later take no action.
			m_InstallerMain.FailureActions.Add(new FailureAction(RecoverAction.RestartService, 60000));
			m_InstallerMain.FailureActions.Add(new FailureAction(RecoverAction.RestartService, 60000));
			m_InstallerMain.FailureActions.Add(new FailureAction(RecoverAction.NoAction, 0));
		}

		/// <summary>
		/// Mono's Installer.Install runs none of the installers added below (and its EventLogInstaller
		/// is not implemented), so the service entry and the event log source are recorded here. Both
		/// steps may run again where the framework has already run them.
		/// </summary>
		public override void Install(System.Collections.IDictionary stateSaver)
		{
			base.Install(stateSaver);
			m_InstallerMain.Install(stateSaver);
			if(!EventLog.SourceExists(m_InstallerLog.Source))
			{
				EventLog.CreateEventSource(m_InstallerLog.Source, m_InstallerLog.Log);
			}
		}

		public override void Uninstall(System.Collections.IDictionary savedState)
		{
			base.Uninstall(savedState);
			m_InstallerMain.Uninstall(savedState);
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.m_InstallerService = new System.ServiceProcess.ServiceProcessInstaller();
			this.m_InstallerMain = new Lormedex.ServiceUtils.ServiceInstallerEx();
			this.m_InstallerLog = new System.Diagnostics.EventLogInstaller();
			// 
			// m_InstallerService
			// 
			this.m_InstallerService.Account = System.ServiceProcess.ServiceAccount.LocalSystem;
			this.m_InstallerService.Password = null;
			this.m_InstallerService.Username = null;
			this.m_InstallerService.BeforeInstall += new System.Configuration.Install.InstallEventHandler(this.BeforeServiceInstall);
			// 
			// m_InstallerMain
			// 
			this.m_InstallerMain.DisplayName = "Secure Document Exchange Onsite";
			this.m_InstallerMain.ServiceName = "SDX Onsite";
			this.m_InstallerMain.StartType = System.ServiceProcess.ServiceStartMode.Automatic;
			this.m_InstallerMain.Committed += new System.Configuration.Install.InstallEventHandler(this.AfterOnsiteCommit);
			this.m_InstallerMain.BeforeUninstall += new System.Configuration.Install.InstallEventHandler(this.BeforeOnsiteUnistall);
			// 
			// m_InstallerLog
			// 
			this.m_InstallerLog.Log = "SDX";
			this.m_InstallerLog.Source = "SDXOnsite";
			this.m_InstallerLog.Committed += new System.Configuration.Install.InstallEventHandler(this.AfterLogCommit);
			// 
			// ProjectInstaller
			// 
			this.Installers.AddRange(new System.Configuration.Install.Installer[] {
				this.m_InstallerService,
				this.m_InstallerMain,
				this.m_InstallerLog});
		}

		// Controls installer behaviour
		private void BeforeServiceInstall(object sender, InstallEventArgs e)
		{
			string sUsername = Context.Parameters["SERVICE_USER"];
			string sPassword = Context.Parameters["SERVICE_PASSWORD"];
			System.Text.StringBuilder sb = new System.Text.StringBuilder(); 
			sb.Append("Service user: = ");
			sb.Append(sUsername != null ? sUsername : "");
			sb.Append("\nService password: = ");
			// The password itself is never logged, only a mask showing that one was given.
			sb.Append(sPassword != null ? "*****" : "");

			this.LogInstallMessage(EventLogEntryType.Information, sb.ToString()); 

			//If a username and password has been specified use it instead
			//of localsystem 
			if (sUsername != null && 
				sUsername.Length > 0 && 
				sPassword != null && 
				sPassword.Length > 0)
			{
				// A bare account name gets the ".\" prefix so it resolves as a local machine
				// account.
				if (sUsername.IndexOf(@"\") < 0)
					sUsername = @".\" + sUsername;
				// Only when both user and password are non-empty does the service run under that
				// account; otherwise it stays LocalSystem.
				m_InstallerService.Account = System.ServiceProcess.ServiceAccount.User;
				m_InstallerService.Password = sPassword;
				m_InstallerService.Username = sUsername;
			}
			
			// The controller is stopped before files are replaced so it does not hold them open.
			this.KillController();
		}
		
		private void BeforeOnsiteUnistall(object sender, InstallEventArgs e)
		{
			this.KillController();
		}

		private void AfterOnsiteCommit(object sender, InstallEventArgs e)
		{
			// start onsite controller
			string sInstallDir = this.Context.Parameters["TARGETDIR"];
			// TARGETDIR is absent when the install is not run with that parameter; the controller
			// is then not started.
			if (sInstallDir != null)
			{
				string sControllerFile = sInstallDir + "\\OnsiteController.exe";
				if (System.IO.File.Exists(sControllerFile))
				{
					Process p = new Process();
					p.StartInfo.FileName = sControllerFile;
					p.Start();
				}
			}

		}

		private void AfterLogCommit(object sender, InstallEventArgs e)
		{
			RegistryKey lm = Microsoft.Win32.Registry.LocalMachine;
			string sKeyPath = @"SYSTEM\CurrentControlSet\Services\Eventlog\SDX";
			lm = lm.OpenSubKey(sKeyPath, true);

			if (lm != null)
			{
				int iRetention = 0;
				// Retention 0 lets the log overwrite entries as needed instead of refusing new
				// ones.
				lm.SetValue("Retention", iRetention);

				// 4194304 bytes is 4 MB; an existing MaxSize is only ever raised to this, never
				// lowered.
				int iMaximumLogSize = 4194304;
				object oValue = lm.GetValue("MaxSize");
				if (oValue == null || (iMaximumLogSize > (int)oValue))
					lm.SetValue("MaxSize", iMaximumLogSize);

				lm.Close();
			}
			else
				this.LogInstallMessage(EventLogEntryType.Error, "Failed to open event log key " + sKeyPath);	
		}

		/// <summary>
		/// Log the message to the console and
		/// to the event log
		/// </summary>
		/// <param name="logLevel">The <b>EventLogEntryType</b>
		///  with which to log the message.</param>
		/// <param name="msg">The message to log.</param>
		private void LogInstallMessage(EventLogEntryType logLevel, string msg)
		{
			Console.WriteLine(msg);

			try
			{
				// Writing to the event log can fail, for example if the source is not registered
				// yet, so the message always goes to the console first.
				EventLog.WriteEntry(m_InstallerMain.ServiceName, msg, logLevel);
			}
			catch (Exception e)
			{
				Console.WriteLine(e.ToString());
			}
		}
		
		/// <summary>
		/// Kill the controller if it is running
		/// </summary>
		private void KillController()
		{
			try
			{
				// find the onsite controller and kill it
				Process[] processArr = Process.GetProcessesByName("OnsiteController");
				if (processArr.Length > 0)
				{
					MessageBox.Show("The onsite controller is running it will be closed now");
					// The process list is read again after the message box, since processes may
					// have exited or started while it was open.
					processArr = Process.GetProcessesByName("OnsiteController");
					foreach (Process pro in processArr)
					{
						pro.Kill();
					}
				}
			}		
			catch (InvalidOperationException)
			{
				MessageBox.Show("The Onsite installer could not determine if the onsite controller is running\n If it is, please close it now.");
			}
		}
		#endregion
	}
}
