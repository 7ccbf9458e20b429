/*
 * Runs as a Windows service that picks up packages from watched folders, sends them to the IXMEFEN
 * web service on a background thread, and reports its health to a monitor web service on two
 * timers. OnStart loads the configuration and checks directory access, then Start runs a fixed
 * chain: service check, daily timer, monitor registration, watchers, leftover pending files,
 * sender thread and optional SMTP proxy. Web service wrappers are cached per URL in a locked table
 * that the sender thread, the report timer and Stop all share. Connection health is tracked in one
 * status field whose changes raise ConnectionStatus, and send failures feed a retry counter that
 * also holds back the monitor timers.
 */
namespace com.welnotia.ixmefen
{
    using System;
	using System.Data;
	using System.ServiceProcess;
	using System.Diagnostics;
	using com.welnotia.config;
	using System.Net;
	using System.IO;
	using System.Xml;
	using System.Collections;
	using System.Reflection.Emit;
	using System.Globalization;
	using System.Net.Mail;
	using System.Xml.Serialization;
	using System.Xml.XPath;
	using System.Threading;
	using System.Text;
	using Lormedex.ServiceUtils;
	using System.Collections.Generic;
	using System.Net.Sockets;
	using Microsoft.Win32;
	using System.Security.AccessControl;
	using com.welnotia.smtp;

	/// <summary>
	/// Besides the service callbacks, this class is the central object the watchers are built with,
	/// and through queuePackage, Config, Counts and Logger it gives them the queue, settings,
	/// counters and log.
	/// </summary>
	public  class IXMEFENOnsiteService : ServiceBase
	{
		/// <summary>
		/// The ordinal of each member indexes PackageReportTypeStrings, so the order of the two
		/// must stay the same.
		/// </summary>
		public enum PackageReportType
		{
			ALL,
			OPEN,
			RECEIVED,
			VIEWED,
			RECALLED,
			PURGED		
		}
		/// <summary>
		/// Indexed by (int)PackageReportType to get the text sent to GetPackageTrackingIds and used
		/// in status file and marker names; a new enum member needs a string at the same position.
		/// </summary>
		public static string[] PackageReportTypeStrings = new String[] 
		{
			"ALL", "OPEN", "RECEIVED", "VIEWED", "RECALLED","PURGED" 
		};
		/// <summary>
		/// ReportError builds its message as ERROR_TITLE, the activity, a blank line, ERROR_REASON
		/// and then the reason, so these texts are joined with no extra spacing.
		/// </summary>
		private static string ERROR_TITLE = "An error occured while:";
		private static string ERROR_REASON = "\n\nThe reason is:\n";
		private static string LOOKUP_USER = "Looking up IXMEFEN User: ";
		/// <summary>
		/// Used for network and SOAP failures, which the code treats as recoverable; URL_ERROR
		/// below is used for malformed URLs, which it treats as fatal.
		/// </summary>
		private static string CONNECT_FAILED = "Failed to connect to the webservice.\n\nThis may be temporary and requires NO action. However, if you continue to get these messages, please check the webservice URL is correct.";
		private static string URL_ERROR = "Failed to connect to the webservice.\n\nplease check the webservice URL is correct.";
		private static string UNEXPECTED_ERROR = "Unexpected exception.";


		/// <summary>
		/// Set as the FullDateTimePattern when SaveAsArgentStatus parses the Received and Viewed
		/// times of the extended status report.
		/// </summary>
		private static string IXMEFEN_DATETIMEFORMAT = "yyyy-MM-dd HH:mm:ss";
		/// <summary>
		/// Table and column that a GetPackageTrackingIds reply must contain, once read into a
		/// DataSet, for PackageReportDetail to find any package ids.
		/// </summary>
		private static string IXMEFEN_REPORT_TBL_PACKAGEID = "PackageId";
		private static string IXMEFEN_REPORT_COL_PACKAGEID = "Id";
		/// <summary>
		/// Tables and fields of the extended package status reply that SaveAsArgentStatus reads;
		/// PackageDetail and PackageStatus must both be present or nothing is written.
		/// </summary>
		private static string IXMEFEN_PKGREPORT_TBL_DETAIL = "PackageDetail";
		private static string IXMEFEN_PKGREPORT_TBL_STATUS = "PackageStatus";
		private static string IXMEFEN_PKGREPORT_TBL_ATTACH = "Attachment";
		private static string IXMEFEN_PKGREPORT_COL_ATTACH = "Name";
		private static string IXMEFEN_PKGREPORT_STATUS_VIEWED = "Viewed";
		private static string IXMEFEN_PKGREPORT_STATUS_RECIEVED = "Received";


		/// <summary>
		/// Output formats for the Argent status file; the date-time format is the date and time
		/// formats joined with a space.
		/// </summary>
		private static string ARGENT_DATEFORMAT = "yyyy-MM-dd";
		private static string ARGENT_TIMEFORMAT = "HH:mm:ss";
		private static string ARGENT_DATETIMEFORMAT	= ARGENT_DATEFORMAT + ' ' + ARGENT_TIMEFORMAT;
		/// <summary>
		/// Table names in the schema loaded from argentstatusfile.xsd; the ARGENT_MAP names are
		/// columns looked up in the PackageDetail row.
		/// </summary>
		private static string ARGENT_TBL_TRANSACTION = "TransactionInformation";

		private static string ARGENT_TBL_FROM ="Source";
		private static string ARGENT_MAP_SRC_CUSTOMER ="CompanyName";
		private static string ARGENT_MAP_SRC_USER ="EmailAddress";
		private static string ARGENT_TBL_TO ="Target";
		private static string ARGENT_MAP_TRGT_CUSTOMER ="RecipientInformation";
		private static string ARGENT_MAP_TRGT_USER ="Recipientemail1";
		private static string ARGENT_TBL_PACKAGE ="Package";
		private static string ARGENT_MAP_PACKAGE_LOANNUM ="LoanNumber";
		private static string ARGENT_MAP_PACKAGE_BORROWER ="BorrowerName";
		private static string ARGENT_MAP_PROPERTY_ADDRESS ="PropertyAddress";
		private static string ARGENT_MAP_COMMENT ="Comment";
		private static string ARGENT_MAP_BRANCH ="BranchCode";
		/// <summary>
		/// Delays in milliseconds for SenderRestart, picked by m_nTries: 30 seconds for tries 0 to
		/// 4, 60 seconds for tries 5 to 9, and 5 minutes from then on.
		/// </summary>
		private static int[] RETRY_TIMES = new int[] {30000, 60000, 300000};

		/// <summary>
		/// Event IDs for the service event log; ID_SENDER marks the entry written after each
		/// successful send.
		/// </summary>
		public static int   ID_WATCHER = 100;
		public static int   ID_SENDER  = 200;
		public static int   ID_QUEUE  = 300;

		/// <summary>
		/// Empty state object passed to every timer here; none of the callbacks reads it.
		/// </summary>
		internal class TimerData
		{
			public TimerData(){}
		}
		/// <summary>
		/// Two counters for the monitor reports: the total is cleared when the service registers
		/// with the monitor, and Packages is cleared after each accepted report.
		/// </summary>
		internal class PackageCounts
		{
			private int m_nTotalPackages=0,m_nPackages=0;
			internal PackageCounts(){}
			/// <summary>
			/// Each sent package raises both counters under the same lock so a report never sees
			/// one incremented without the other.
			/// </summary>
			internal void IncPackageCount()
			{
				lock(this)
				{
					m_nTotalPackages++;
					m_nPackages++;
				}
			}
			internal void ResetPackages()
			{
				lock(this)
				{
					m_nPackages=0;
				}
			}
			internal void ResetTotalPackages()
			{
				lock(this)
				{
					m_nTotalPackages=0;
				}
			}
			internal int PackageTotal 
			{
				get {return m_nTotalPackages;} 
			}
			internal int Packages
			{
				get {return m_nPackages;}

			}
		}
		//exception class for early termination on startup.
		internal class StartException : Exception
		{
			/// <summary>
			/// Start and OnStart throw this after writing their own event log entry, so OnStart's
			/// handler does not log it a second time.
			/// </summary>
			internal StartException(string sMsg) : base(sMsg)
			{
			}
		}

		#region event handling
		/// <summary>
		/// Handlers are called from whichever thread calls SetStatus: the sender thread, a timer
		/// callback or the service control thread.
		/// </summary>
		public delegate void ConnectionStatusEventHandler(object sender, ConnectionStatusEventArgs e); 
		public event ConnectionStatusEventHandler ConnectionStatus;
		/// <summary>
		/// SendPackages acts only on Success and WebServiceError; the other failure values are
		/// reported and cleaned up inside PostDispatch.
		/// </summary>
		public enum SendPackageResult
		{
			Success,
			Failed,
			PackageInvalid,
			RecipientError,
			AttachmentError,
			IXMEFENError,
			WebServiceError,
			StatusError,
			UrlError,
			ServiceVersion
		}
		
		/// <summary>
		/// Get the connection status
		/// </summary>
		public ConnectionStatusEventArgs.Status Status
		{
			get 
			{
				return m_connectionStatus;
			}
		}

		/// <summary>
		/// Sets the connection status this is only done on the first occurence to prevent repeated events from being raised
		/// </summary>
		private void SetStatus(ConnectionStatusEventArgs.Status status)
		{
			if (m_connectionStatus != status)
			{
				m_connectionStatus  = status;
				OnConnectionStatus(new ConnectionStatusEventArgs(m_connectionStatus));
			}
		}

		/// <summary>
		/// Raises the connection status event
		/// </summary>
		protected virtual void OnConnectionStatus(ConnectionStatusEventArgs e)
		{
			if(ConnectionStatus != null)
			{
				ConnectionStatus(this, e);
			}
		}
		#endregion

		/// <summary>
		/// Cache of IXMEFENServiceWrapper objects keyed by the exact URL string, filled by
		/// GetService, copied by PackageReportDetail and disposed and emptied by Stop; every access
		/// locks the table itself.
		/// </summary>
		Hashtable m_mapServices = new Hashtable();
		PackageCounts m_counts = new PackageCounts();
		/// <summary>
		/// Besides building the components, this sets the SDX event log to overwrite old entries
		/// and to a minimum size, and creates the objects that must outlive restarts.
		/// </summary>
		public IXMEFENOnsiteService()
		{
			// This call is required by the Windows.Forms Component Designer.
			InitializeComponent();
			RegistryKey reg = Registry.LocalMachine;
			string sRegKey ="SYSTEM\\CurrentControlSet\\Services\\Eventlog\\SDX";
			// Opened writable so the values can be set; if the key is missing the log settings are
			// left as they are.
			reg= reg.OpenSubKey(sRegKey,true);
			if (reg != null)
			{
				int nRetention =0;
				reg.SetValue("Retention",nRetention); //overwrite as needed
				int nLogSize =4194304; //4 megs
				object oMaxSize = reg.GetValue("MaxSize");
				// The size is only raised: an existing MaxSize of 1048576 becomes 4194304, while
				// 8388608 is kept.
				if ((oMaxSize == null) || (nLogSize > (int)oMaxSize))
				{
					reg.SetValue("MaxSize",nLogSize); 
				}
				reg.Close();
			}
			// Created here rather than in Start, so the watcher list, the pending map and the
			// queue survive a full restart by RestartAll; StopWatchers only empties the list.
			m_listWatchers = new ArrayList();
			m_mapPendingWatchCfg = new Hashtable();
			m_QueuePackages = new PackageQueue();
		}

		/// <summary>
		/// Entry point into the queue that the sender thread drains; SendPackages also calls it to
		/// put back a package after a web service or unexpected error.
		/// </summary>
		public void queuePackage(IXMEFENPackage package)
		{
			m_QueuePackages.queuePackage(package);
		}

		public  OnsiteConfig Config
		{
			get { return m_config;}
		}

		/// <summary>
		/// reload the parser. During editing of the configuration file 
		/// we need to reload the parser to get and reload the users registered.
		/// </summary>
		public void ReloadParser()
		{
			StopWatchers();
			try
			{
				if(m_parserLoader != null)
				{
					m_parserLoader.Unload();
				}
			}
			catch(Exception exp)
			{
				// An unload failure goes to the event log only and does not stop the new loader
				// from being created.
				m_serviceLog.WriteEntry(exp.ToString(),EventLogEntryType.Error);
			}
			m_parserLoader = new ParserLoader();
			if(m_bInitialised)
			{
				StartWatchers();
			}
		}

		/// <summary>
		/// Same as the overload below with the email step on.
		/// </summary>
		public void LogError(string sMessage, Exception exp, string emailTo, string sUrl, SmtpMessageType type, params string[] argsDetail)
		{
			LogError(sMessage, exp, emailTo, sUrl, type, true, argsDetail);
		}
		/// <summary>
		/// The event log and the email get the message plus only the exception's Message, while the
		/// file logger also gets the full exception text with stack. The short text is returned.
		/// </summary>
		public string LogError(string sMessage, Exception exp, string emailTo, string sUrl, SmtpMessageType type, bool bEmail, params string[] argsDetail)
		{
			StringBuilder sbMessage = new StringBuilder();
			sbMessage.Append(sMessage);
			sbMessage.Append("\n\n");
			if(exp != null)
			{
				sbMessage.Append("\n\n\tException: ");
				sbMessage.Append(exp.Message);
			}
			string sErrorMsg = sbMessage.ToString();
			m_serviceLog.WriteEntry(sErrorMsg,EventLogEntryType.Error);
			string sSubject = "SDX Onsite Error";
			// For unknown recipients the subject names the first detail value, for example "SDX
			// Onsite, Package failed, Unknown recipients " followed by the registration reply;
			// other types keep the generic subject and ignore the details here.
			if(type  == SmtpMessageType.UnknownRecipients)
			{
				sSubject = "SDX Onsite, Package failed, Unknown recipients ";
				if(argsDetail != null && argsDetail.Length > 0)
				{
					sSubject += argsDetail[0];
				}
			}
			if(bEmail)
				m_config.SendSMTPMail(sSubject,emailTo,sUrl, type, sErrorMsg);
			//append the exception to the bottom of the message
			//for the logs
			if(exp != null)
			{
				sbMessage.Append("\n\n\tException: ");
				sbMessage.Append(exp.ToString());
			}
			m_Logger.Log(Logger.LogType.LOG_ERROR,sbMessage.ToString());
			return sErrorMsg;
		}

		
		/// <summary>
		/// Fetches the extended status of one package and, unless the reply starts with the error
		/// marker, writes it to PathStatus and then creates the empty marker file that
		/// PackageReportDetail checks to avoid fetching it again. The raw reply is returned so
		/// callers can test for the error marker.
		/// </summary>
		public string CreatePackageStatusFile(PackageReportType type, string sPkgId, IXMEFENServiceWrapper service)
		{
			string sDCXreport = service.GetExtendedPackageStatus(sPkgId);
			if(!sDCXreport.StartsWith(Constants.WS_RESULT_ERROR))
			{
				string sFileName = GetStatusFilename(type,sPkgId,service.Url);
				// The file format depends on the main web service URL, not on service.Url:
				// Argent-style XML via SaveAsArgentStatus, or the raw reply via LogReport.
				if(isArgent())
				{
					SaveAsArgentStatus(ref sDCXreport, sFileName);
				}else{
					LogReport(ref sDCXreport, sFileName);
				}
				// Only the new marker name is created here; the old name is used for migration in
				// PackageReportDetail.
				string sOldLogFile=null;
				string sLogFileName = GetStatusLogName(type,sPkgId,service.Url,out sOldLogFile);
				// The marker is created even when SaveAsArgentStatus found the report incomplete
				// and wrote nothing.
				Stream stream = File.Create(sLogFileName);
				stream.Close();
			}
			return sDCXreport;
		}
		/// <summary>
		/// Same steps as CreatePackageStatusFile but with GetExtendedPackageStatusEx as the source
		/// of the report.
		/// </summary>
		public string CreateExtendedPackageStatusFile(PackageReportType type, string sPkgId, IXMEFENServiceWrapper service)
		{
			string sDCXreport = service.GetExtendedPackageStatusEx(sPkgId);
			if(!sDCXreport.StartsWith(Constants.WS_RESULT_ERROR))
			{
				string sFileName = GetStatusFilename(type,sPkgId,service.Url);
				if(isArgent())
				{
					SaveAsArgentStatus(ref sDCXreport, sFileName);
				}else{
					LogReport(ref sDCXreport, sFileName);
				}
				string sOldLogFile=null;
				string sLogFileName = GetStatusLogName(type,sPkgId,service.Url,out sOldLogFile);
				Stream stream = File.Create(sLogFileName);
				stream.Close();
			}
			return sDCXreport;
		}
		

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.m_serviceLog = new System.Diagnostics.EventLog();
			((System.ComponentModel.ISupportInitialize)(this.m_serviceLog)).BeginInit();
			// 
			// eventLog1
			// 
			this.m_serviceLog.Log = "SDX";
			this.m_serviceLog.Source = "SDXOnsite";
			this.m_Logger = new Logger(this.components);

			this.m_Logger.EnableLog = true;
			this.m_Logger.Prefix = "OnsiteService";
			this.m_smtpProxy = new SMTPProxy(this.components);
			// 
			// MyNewService
			// 
			this.AutoLog = false;
			this.CanPauseAndContinue = true;
			this.CanShutdown = true;
			this.ServiceName = "SDX Onsite";
			((System.ComponentModel.ISupportInitialize)(this.m_serviceLog)).EndInit();

		}
		#endregion

		#region send package to service
		/// <summary>
		/// Body of the PackageSender thread. It takes packages from the queue and dispatches them
		/// until getPackage returns null, a web service error occurs or an exception escapes. On
		/// the last two it schedules a restart through SenderRestart, a partial one for web service
		/// errors and a full one for exceptions; a thread abort or a null package ends it with no
		/// restart.
		/// </summary>
		private void SendPackages()
		{
		   m_Logger.Log(Logger.LogType.LOG_DETAIL,"Send package thread started ");
		   bool bKeepGoing = true;
		   bool bRestartNow = false;
		   IXMEFENPackage package = null;
		   try
		   {
			   bool iterate = true;
			   package = m_QueuePackages.getPackage();
			   try
			   {
				   while(package != null && iterate != false)
				   {
					   // DispatchPackage has already reported and cleaned up any failure except
					   // WebServiceError, so the loop just moves on for those results.
					   SendPackageResult result = DispatchPackage(package);
					   switch(result)
					   {
						   case SendPackageResult.Success:
							   //increase package count
							   m_counts.IncPackageCount();
							   // Only a successful send clears the retry count that sets the
							   // restart delay and pauses the monitor ping and report timers, and
							   // the count of errors in a row.
							   m_nTries=0;
							   m_nUnexpectedErrors = 0;
							   break;
						   case SendPackageResult.WebServiceError:
							   //stop everything and restart, after package re-work
							   m_Logger.Log(Logger.LogType.LOG_DETAIL,"Webservice error ");
							   // The package goes back on the queue and is not refetched, so
							   // package stays non-null and SenderRestart is called after the
							   // loop.
							   queuePackage(package);
							   iterate = false;
							   break;
					   }
					   if(iterate)
					   {
						   package = m_QueuePackages.getPackage();
					   }
				   }
			   }
			   catch(Exception exp)
			   {
				   // Counts unexpected errors in a row; only a successful send resets it.
				   m_nUnexpectedErrors++;
				   StringBuilder sbErrorMessage = new StringBuilder();
				   sbErrorMessage.Append("Unexpected error: ");
				   sbErrorMessage.Append(exp.Message);
				   sbErrorMessage.Append('\n');
				   if(package != null)
				   {
					   // A package that already failed once under the don't re-queue option is
					   // dropped now. Otherwise the option marks it and re-queues it once, and
					   // without the option it is re-queued on every failure.
					   if(package.NoReQueueOnError)
					   {
						   sbErrorMessage.Append("This package has been dropped, please check that it has been removed from:\n");
						   sbErrorMessage.Append(m_config.ServiceConf.PathPending);
					   }
					   else
					   {
						   if(m_config.ServiceConf.NoQueueOnError)
						   {
							   package.NoReQueueOnError = true;	
							   sbErrorMessage.Append("This package will be dropped if the error occurs again");
						   }
						   else
						   {
							   sbErrorMessage.Append("This package will be re-queued. ");
							   sbErrorMessage.Append("If you see lots of these errors; you should consider enabling the \"don't re-queue\" option.\n");
						   }
						   queuePackage(package);
					   }
				   }
				   sbErrorMessage.Append('\n');
				   // With a limit set, for example 3, the fourth error in a row makes 4 > 3, the
				   // message lists the service recovery actions, and SenderRestart(true) then ends
				   // the process with exit code 1.
				   if(Config.ServiceConf.MaxUnexpectedSendErrors > 0)
				   {
					   if(m_nUnexpectedErrors > Config.ServiceConf.MaxUnexpectedSendErrors)
					   {				
						   Lormedex.ServiceUtils.RecoveryOptions ro = Lormedex.ServiceUtils.ServiceInstallerEx.GetRecoveryOptions(ServiceName);
						   sbErrorMessage.Append(m_nUnexpectedErrors);
						   sbErrorMessage.Append(" unexpected send errors have occured\n. Exceeded maximum (");
						   sbErrorMessage.Append(Config.ServiceConf.MaxUnexpectedSendErrors);
						   sbErrorMessage.Append(") allowed, Onsite will exit. Service recovery options are expected to restart the service\n");
						   sbErrorMessage.Append("These recovery options are:\n");
						   foreach(Lormedex.ServiceUtils.FailureAction action in ro.FailureActions)
						   {
							   sbErrorMessage.Append(action.ToString());
							   sbErrorMessage.Append('\n');
						   }
					   }
					   else
					   {				
						   sbErrorMessage.Append("The service is set to stop if more than ");
						   sbErrorMessage.Append(Config.ServiceConf.MaxUnexpectedSendErrors);
						   sbErrorMessage.Append(" unexpected send errors occur in a row.");
						   sbErrorMessage.Append(" The count of sequencial errors is : ");
						   sbErrorMessage.Append(m_nUnexpectedErrors);
					   }
				   }
				   else
				   {
					   sbErrorMessage.Append("The total number of sequencial errors that have occured is: ");
					   sbErrorMessage.Append(m_nUnexpectedErrors);
					   sbErrorMessage.Append("\nIf this number is higher than 3 you should consider setting the recovery options.");
				   }
				   // The source file is passed as the detail value; without a package a fixed text
				   // is used instead.
				   ReportError("Sending Package", sbErrorMessage.ToString(), exp, null, SmtpMessageType.UnexpectedError,
					   package != null? package.SourceFile :"No package to send");
				   iterate = false;
				   // Asks for a full restart: Stop(false) and then Start from a timer.
				   bRestartNow = true;
			   }
		   }
		   catch(System.Threading.ThreadAbortException)
		   {
			   bKeepGoing = false;
		   }
		   m_Logger.Log(Logger.LogType.LOG_DETAIL ,"Send package thread exiting ");
		   // No restart when the thread was aborted or when the queue returned null.
		   if(bKeepGoing && package != null)
			   SenderRestart(bRestartNow);
		}
		/// <summary>
		/// Schedules a one-shot restart after a delay that grows with m_nTries. Only one restart
		/// can be pending, so a call while m_timerRestartSender exists does nothing. A full restart
		/// first calls Stop(false), which keeps the monitor registration, and exits the process
		/// once the error limit is passed.
		/// </summary>
		private void SenderRestart(bool bFull)
		{
			if(m_timerRestartSender == null)
			{
				TimerCallback callback = null;
				if(bFull)
				{
					callback = new TimerCallback(RestartAll);
					m_Logger.Log(Logger.LogType.LOG_DETAIL ,"Restarting everything...");
					Stop(false);
					if(Config.ServiceConf.MaxUnexpectedSendErrors > 0 && m_nUnexpectedErrors > Config.ServiceConf.MaxUnexpectedSendErrors)
					{
						m_Logger.Log(Logger.LogType.LOG_DETAIL ,"!!!Exiting service!!!");
						System.Environment.Exit(1);
					}
				}
				else
				{
					callback = new TimerCallback(RestartSenders);
					m_Logger.Log(Logger.LogType.LOG_DETAIL ,"Restarting send package thread...");
				}
				TimerData td = new TimerData();
				// For example, with m_nTries at 7 the delay is 60000 ms and the count becomes 8.
				int nRetry = RETRY_TIMES[0];
				if(m_nTries < 5)
				{
					nRetry = RETRY_TIMES[0];					
				}
				else if(m_nTries < 10)
				{
					nRetry = RETRY_TIMES[1];
				}
				else
				{
					nRetry = RETRY_TIMES[2];
				}
				m_nTries++;
				// Due time and period are the same, but the callback disposes the timer on its
				// first run, so it fires once.
				m_timerRestartSender = new Timer(callback,td,nRetry,nRetry);
			}
		}

		/// <summary>
		/// The timer field is cleared before Start so that a failure during the restart can
		/// schedule a new one.
		/// </summary>
		private void  RestartAll(Object state)
		{
			m_timerRestartSender.Dispose();
			m_timerRestartSender=null;
			Start();
		}
		/// <summary>
		/// Only the sender thread is restarted; watchers, monitor timers and cached services are
		/// left as they are.
		/// </summary>
		private void RestartSenders(Object state)
		{
			m_timerRestartSender.Dispose();
			m_timerRestartSender=null;
			StartSenderThread();
		}
		#endregion

		#region initialisation methods
		/// <summary>
		/// Returns false when any of the web service URL, monitor URL, user or password is empty,
		/// when the user is not registered, or when the URL is malformed; Start then throws
		/// StartException. Network and SOAP failures return true so the service starts and retries
		/// later, with the status set to DOWN.
		/// </summary>
		private bool InitialiseWebServices()
		{
			bool bInitSuccess = false;
            if (m_config.ServiceConf.IXMEFENWebservice != null && m_config.ServiceConf.IXMEFENWebservice.Length > 0
				&& m_config.ServiceConf.MonitorWebservice != null && m_config.ServiceConf.MonitorWebservice.Length > 0
				&& m_config.ServiceConf.IXMEFENUser != null && m_config.ServiceConf.IXMEFENUser.Length > 0
				&& m_config.ServiceConf.IXMEFENPassword != null && m_config.ServiceConf.IXMEFENPassword.Length > 0 )
			{
				IXMEFENServiceWrapper ixmefenService = null;
				try
				{
					// The wrapper goes into the URL cache, so DispatchPackage and
					// PackageReportDetail later use this same object.
					GetService(m_config.ServiceConf.IXMEFENWebservice,out ixmefenService);

                    string sIsRegistered = ixmefenService.IsRegisteredUser(m_config.ServiceConf.IXMEFENUser);
					// Replies are text codes checked by prefix against the constants; anything
					// without the yes prefix, including error replies, counts as not registered.
					if(sIsRegistered.StartsWith(Constants.WS_RESULT_YES))
					{
						m_serviceLog.WriteEntry("Initialised ixmefen webservice " + m_config.ServiceConf.IXMEFENWebservice);
						bInitSuccess = true;
						SetStatus(ConnectionStatusEventArgs.Status.CONNECTED);
					}
					else
					{
						string[] args = {m_config.ServiceConf.IXMEFENWebservice};
						ReportError(LOOKUP_USER, sIsRegistered, null, ixmefenService.Url,
							SmtpMessageType.UnexpectedError, args);
						SetStatus(ConnectionStatusEventArgs.Status.USER_ERROR);
					}
				}
				catch(System.UriFormatException exp)
				{
					bInitSuccess = false;
					string[] args = {m_config.ServiceConf.IXMEFENWebservice};
					ReportError(LOOKUP_USER, URL_ERROR, exp, ixmefenService.Url,
						SmtpMessageType.FatalError, args);			
					SetStatus(ConnectionStatusEventArgs.Status.URL_ERROR);
				}
				catch(System.Net.WebException exp)
				{
					bInitSuccess = true; //got connection will try later
					string[] args = {m_config.ServiceConf.IXMEFENWebservice};
					ReportError(LOOKUP_USER, CONNECT_FAILED, exp, ixmefenService.Url,
						SmtpMessageType.UnexpectedError, args);
					SetStatus(ConnectionStatusEventArgs.Status.DOWN);
				}
  				catch(System.Web.Services.Protocols.SoapException exp)
				{
					bInitSuccess = true; //got connection will try later
					string[] args = {m_config.ServiceConf.IXMEFENWebservice};
					ReportError(LOOKUP_USER, CONNECT_FAILED, exp, ixmefenService.Url,
						SmtpMessageType.UnexpectedError, args);
					SetStatus(ConnectionStatusEventArgs.Status.DOWN);
				}
			}
			else
			{
				m_serviceLog.WriteEntry("Missing web service URL",EventLogEntryType.Error);
			}
			return bInitSuccess;
		}
		/// <summary>
		/// Builds one WatchPath per configured watch, in order, each with its own parser and the
		/// pending path. It stops at the first failure. An invalid configuration stops before the
		/// watch is created; a watch error or a failed alternate URL check stops after the watch
		/// has been added. A false result makes Start throw StartException.
		/// </summary>
		private bool StartWatchers()
		{			
			bool bSuccess = true;
			string [] aSubjectFields = m_config.ServiceConf.SubjectFields;
			string [] aBodyFields = m_config.ServiceConf.BodyFields;
			string [] aPclFiles = m_config.ServiceConf.PCLFiles;
			IList watches = m_config.ServiceConf.Watches;
			int iWatch = 0;
			foreach(WatchConfig cfg in watches)
			{							
				//need to initialise the threads paths etc..
				WatchConfig.Valid valid = cfg.ValidateWatch();
				if(valid != WatchConfig.Valid.Valid)
				{
					string[] args = {cfg.ToString()};
					// The validation result's ordinal indexes WatchConfig.WatchErrors to get the
					// reported text.
					ReportError("Starting watch ", WatchConfig.WatchErrors[(int)valid],
						null, null, SmtpMessageType.FatalError, args);
					bSuccess = false;
					break;
				}
				m_serviceLog.WriteEntry("Watch " + cfg.ToString());				
				
				WatchPath watch = new WatchPath(this,
					m_config.ServiceConf.PathPending,false,m_parserLoader.NewParser(m_config));
				watch.Username = cfg.Username;
				watch.Password = cfg.Password;
				watch.WatchingPath = cfg.Path;
				watch.Filter = cfg.Filters;
				//config file defined fields
				
				watch.ReplyTo = m_config.ServiceConf.ReplytoField;
				watch.RecipientField = m_config.ServiceConf.RecipientField;
				// The same subject, body and PCL arrays from the configuration are handed to every
				// watcher.
				watch.setSubjectFields(ref aSubjectFields);
				watch.setBodyFields(ref aBodyFields);
				watch.setPclFiles(ref aPclFiles);
				watch.AlternateUrl = cfg.AlternateUrl;
				watch.FilterField = cfg.FilterField;
				watch.FilterFieldValue = cfg.FilterFieldValue;
				watch.FilterType = cfg.FilterType;
				watch.Folder = cfg.FilterFolder;
				watch.EnableWatch = cfg.Enabled;
				watch.SendEnhanced = cfg.SendEnhanced;
				if(watch.Error != null && watch.Error.Length > 0)
				{
					bSuccess = false;
				}
				// An alternate URL is checked with the main IXMEFENUser, and its wrapper is cached
				// for later sends through that watch.
				if(bSuccess && watch.AlternateUrl != null && watch.AlternateUrl.Length > 0)
				{
					IXMEFENServiceWrapper ixmefenService=null;
					try
					{
						GetService(watch.AlternateUrl, out ixmefenService);
						string sIsAlternateWSRegistered = ixmefenService.IsRegisteredUser(m_config.ServiceConf.IXMEFENUser);
						if(!sIsAlternateWSRegistered.StartsWith(Constants.WS_RESULT_YES))
						{
							string[] args = {sIsAlternateWSRegistered, ixmefenService.Url};
							ReportError("Starting Watch " + LOOKUP_USER,sIsAlternateWSRegistered, null, ixmefenService.Url,
								SmtpMessageType.UnexpectedError, args);
							bSuccess =false;
							SetStatus(ConnectionStatusEventArgs.Status.USER_ERROR);
						}
						else
						{
							SetStatus(ConnectionStatusEventArgs.Status.CONNECTED);
						}
					}
					catch(System.UriFormatException exp)
					{
						string[] args = {exp.Message, ixmefenService.Url};
						ReportError("Initialising watch ", URL_ERROR, exp, ixmefenService.Url,
							SmtpMessageType.FatalError,args);
						bSuccess = false;
						SetStatus(ConnectionStatusEventArgs.Status.URL_ERROR);
					}
				}
				m_listWatchers.Add(watch);
				// Keyed by the watch's pending path so that SendPending can look up the settings
				// for a pending subdirectory by its full name.
				m_mapPendingWatchCfg[watch.PendingPath] = cfg;
				iWatch++;
				if(!bSuccess)
				{
					break;				
				}
			}		
			return bSuccess;
		}

		/// <summary>
		/// Sends files left in the subdirectories of PathPending, one directory at a time, with a
		/// temporary WatchPath that sends immediately and is then disposed. Start calls it after
		/// StartWatchers, which fills the pending map, and before StartSenderThread.
		/// </summary>
		private void SendPending()
		{
			//send pending first
			DirectoryInfo di = new DirectoryInfo(m_config.ServiceConf.PathPending);
			DirectoryInfo[] dirs = di.GetDirectories();
			foreach(DirectoryInfo dir in dirs)
			{
				WatchPath watch = new WatchPath(this,
					dir.FullName,true, m_parserLoader.NewParser(m_config));
				watch.WatchingPath = dir.FullName;
				// Only files with the package suffix are picked up from the pending directories.
				watch.Filter = new string [] {WatchPath.PACKAGE_SUFFIX};
				watch.RecipientField = m_config.ServiceConf.RecipientField;
				watch.ReplyTo = m_config.ServiceConf.ReplytoField;
				//config file defined fields
				string [] aSubjectFields = m_config.ServiceConf.SubjectFields;
				string [] aBodyFields = m_config.ServiceConf.BodyFields;
				string [] aPclFiles = m_config.ServiceConf.PCLFiles;
				watch.setSubjectFields(ref aSubjectFields);
				watch.setBodyFields(ref aBodyFields);
				watch.setPclFiles(ref aPclFiles);

				// A directory with no current watch configuration is still sent, but through the
				// main web service URL and without the enhanced setting.
				WatchConfig cfg = (WatchConfig)	m_mapPendingWatchCfg[dir.FullName];
				if(cfg != null)
				{
					this.Logger.Log(Logger.LogType.LOG_DETAIL, "Send Pending " + cfg.ToString());
					watch.AlternateUrl = cfg.AlternateUrl;
					watch.SendEnhanced = cfg.SendEnhanced;
				}
				else
				{
					this.Logger.Log(Logger.LogType.LOG_DETAIL, "Send Pending " + dir.FullName);
				}
				watch.SendNow();
				watch.Dispose();	
				if(cfg != null)
				{
					this.Logger.Log(Logger.LogType.LOG_DETAIL, "Pending Sent " + cfg.ToString());
				}
				else
				{
					this.Logger.Log(Logger.LogType.LOG_DETAIL, "Pending Sent" + dir.FullName);
				}
			}
		}
		#endregion 

		#region daily timer methods
		/// <summary>
		/// Starts a timer that first fires at the next local midnight and then every 24 hours; for
		/// example, at 22:15 the first run is 1 hour 45 minutes away. A second call does nothing
		/// while the timer exists.
		/// </summary>
		private void StartDailyTimer()
		{
			if(m_timerDaily == null)
			{
				DateTime dt = DateTime.Now.AddDays(1);
				DateTime midnightTomorrow = new DateTime(dt.Year,dt.Month,dt.Day,0,0,0);
				TimeSpan TimeTillmidnightTomorrow = midnightTomorrow.Subtract(DateTime.Now);
				//once every day
				TimeSpan spanPeriod = new TimeSpan(24,0,0);
				TimerCallback callback = new TimerCallback(OnDailyTimerTasks);
				TimerData td = new TimerData();
				m_timerDaily = new Timer(callback,td,TimeTillmidnightTomorrow,spanPeriod);
			}
		}
		private void StopDailyTimer()
		{
			if(m_timerDaily != null)
			{
				m_timerDaily.Dispose();
				m_timerDaily=null;
			}
		}

		/// <summary>
		/// The flag skips a run that starts while the previous one is still going, and finally
		/// clears it even when RollEventLog throws.
		/// </summary>
		private void OnDailyTimerTasks(Object state)
		{
			if(!m_bDaily)
			{
				m_bDaily=true;
				try
				{
					RollEventLog();
				}
				finally
				{
					m_bDaily=false;
				}
			}
		}
		/// <summary>
		/// Copies every SDX event log entry into a CSV named with the UTC time as ddMMyyyyHHmmss in
		/// PathLog, clears the event log, then deletes aged files. The ages are DeleteLogsAfterDays
		/// for CSV and log files in PathLog, and DeleteStatusAfterDays for status markers and, when
		/// StatusReportsClean is set, status XML.
		/// </summary>
		private void RollEventLog()
		{
			StringBuilder sbFile = new StringBuilder();
			sbFile.Append(m_config.ServiceConf.PathLog);
			sbFile.Append("\\");
			sbFile.Append(DateTime.Now.ToUniversalTime().ToString("ddMMyyyyHHmmss"));
			sbFile.Append(".csv");
			string sFilename = sbFile.ToString();
			Exception exp = null;
			try
			{
				using(StreamWriter writer = new StreamWriter(sFilename))
				{
					writer.WriteLine("Date,Time,Type,Message,Category");
					foreach(EventLogEntry eve in m_serviceLog.Entries)
					{
						writer.Write(eve.TimeGenerated.ToUniversalTime().ToShortDateString());
						writer.Write(",");
						writer.Write(eve.TimeGenerated.ToUniversalTime().ToShortTimeString());
						writer.Write(",");
						writer.Write(eve.EntryType.ToString());
						writer.Write(",");
						// Line breaks become ":" and commas ";" so each entry stays one row of
						// five columns; "Sent, ok" followed by a new line and "A" becomes "Sent;
						// ok:A".
						string sMesg = eve.Message.Replace(Environment.NewLine,":");
						sMesg = sMesg.Replace("\n",":");
						sMesg=  sMesg.Replace(',',';');
						sMesg = sMesg.Trim();
						writer.Write(sMesg);
						writer.Write(",");
						writer.Write(eve.Category); 
						writer.WriteLine();
					}
					writer.Close();
				}
			}
			catch(Exception e)
			{
				exp = e; 
			}
			// The log is cleared whether or not the export worked; an export failure is logged
			// afterwards, so it is the first entry of the new log.
			m_serviceLog.Clear();
			if(exp != null)
			{
				LogError("Error saving event log ", exp, null, null, SmtpMessageType.UnexpectedError);
			}
			
			// DeleteLogsAfterDays is taken as whole days, so 30 gives a span of 30 days.
			TimeSpan logSpan = new TimeSpan(m_config.ServiceConf.DeleteLogsAfterDays,0,0,0,0);
			DirectoryInfo di = new DirectoryInfo(m_config.ServiceConf.PathLog);		
			FileInfo [] arrFile = di.GetFiles("*.csv");
			DeleteOldFiles(ref arrFile, logSpan);
			arrFile = di.GetFiles("*.log");
			DeleteOldFiles(ref arrFile, logSpan);
			
			TimeSpan statusSpan =  new TimeSpan(m_config.ServiceConf.DeleteStatusAfterDays,0,0,0,0);
			di = new DirectoryInfo(GetStatusLogDir());
			arrFile = di.GetFiles("*.log");
			DeleteOldFiles(ref arrFile, statusSpan);

			if(m_config.ServiceConf.StatusReportsClean)
			{
				di = new DirectoryInfo(m_config.ServiceConf.PathStatus);
				arrFile = di.GetFiles("*.xml");
				DeleteOldFiles(ref arrFile, statusSpan);
			}
		}

		/// <summary>
		/// Age is measured from the last write time, and a file exactly as old as the span is
		/// deleted; a span of zero deletes every file. Delete failures are ignored and the rest are
		/// still tried.
		/// </summary>
		private void DeleteOldFiles(ref FileInfo[] arrFiles, TimeSpan spanAge)
		{
			foreach(FileInfo file in arrFiles)
			{
				TimeSpan spanOldness = DateTime.Now.Subtract(file.LastWriteTime);
				if(spanOldness.Ticks >= spanAge.Ticks)
				{
					try
					{
						file.Delete();
					}
					catch(Exception)
					{
					}
				}
			}
		}

		#endregion
		#region monitor service methods
		/// <summary>
		/// Registers with the monitor web service when not registered and creates the ping and
		/// report timers once. If the monitor does not know the configured site ID, the ID is
		/// cleared, saved, and registration runs again to get a new one. Every exception is
		/// reported and turned into a status, so nothing escapes, and the timers are created even
		/// when registration fails so their callbacks can try again.
		/// </summary>
		private void StartMonitorService()
		{
			if(!m_bRegistered)
			{
				//make sure its in the eventlog
				try
				{
					// The wrapper is reused across calls until StopMonitorService disposes it; the
					// proxy is set once, when it is created.
					if(m_wsMonitor == null)
					{
						 m_wsMonitor = new MonitorServiceWrapper(m_config.ServiceConf.IXMEFENUser,
						m_config.ServiceConf.IXMEFENPassword, true);
						SetProxy(m_wsMonitor.WebService);
					}
					m_wsMonitor.Url = m_config.ServiceConf.MonitorWebservice;

					string sRegRes = RegisterMonitor();
					// The reply text is searched for the literal "No such client" rather than
					// checked by prefix.
					if(sRegRes.IndexOf("No such client") >= 0)
					{
						m_serviceLog.WriteEntry("Monitor registration failed, re-registering.." + m_config.ServiceConf.SiteID,
							EventLogEntryType.Warning);
						m_config.ServiceConf.SiteID = null;
						m_config.SaveConfig();
						sRegRes = RegisterMonitor();
					}
					if(!sRegRes.StartsWith(Constants.WS_RESULT_ERROR))
					{
						m_bRegistered = true;
						// A returned value is saved as the site ID only when none is configured.
						if(m_config.ServiceConf.SiteID == null ||
							m_config.ServiceConf.SiteID.Length == 0)
						{
							//save site id
							m_config.ServiceConf.SiteID = sRegRes;
							m_config.SaveConfig();
						}
						// The total count restarts from zero for each registration.
						m_counts.ResetTotalPackages();
						m_serviceLog.WriteEntry("Registered with monitor service " + m_config.ServiceConf.SiteID);
						SendMonitorDetail(m_config.ServiceConf.SiteID);
					}
					else
					{
						m_serviceLog.WriteEntry("Failed to registered with monitor service " +
							sRegRes,EventLogEntryType.Error);
					}
				    SetStatus(ConnectionStatusEventArgs.Status.CONNECTED);
				}
				catch(System.UriFormatException exp)
				{
					ReportError("Registering with monitor ", URL_ERROR, exp, null, 
						SmtpMessageType.FatalError,m_wsMonitor.Url);
					SetStatus(ConnectionStatusEventArgs.Status.URL_ERROR);
				}
                catch (System.Net.WebException exp)
				{
					ReportError("Registering with monitor ", CONNECT_FAILED, exp, null, SmtpMessageType.GeneralError,
						m_wsMonitor.Url);
					SetStatus(ConnectionStatusEventArgs.Status.DOWN);
				}
				catch(System.Web.Services.Protocols.SoapException exp)
				{
					ReportError("Registering with monitor ", CONNECT_FAILED, exp, null, SmtpMessageType.GeneralError,
						m_wsMonitor.Url);
					SetStatus(ConnectionStatusEventArgs.Status.DOWN);
				}
				catch(Exception exp)
				{
					ReportError("Registering with monitor ", UNEXPECTED_ERROR, exp, null, SmtpMessageType.GeneralError,
						m_wsMonitor.Url);
					SetStatus(ConnectionStatusEventArgs.Status.DOWN);
				}
				//registered with monitor service, now start 
				if(m_timerPing == null)
				{
					m_Logger.Log(Logger.LogType.INFO_SIMPLE, "Ping interval is " + (int)m_config.ServiceConf.PingInterval.TotalMinutes + " minutes");
					TimerCallback callback = new TimerCallback(PingMonitorService);
					TimerData td = new TimerData();
					m_timerPing = new Timer(callback,td,m_config.ServiceConf.PingInterval,m_config.ServiceConf.PingInterval);
				}
				if(m_timerReport == null)
				{
					m_Logger.Log(Logger.LogType.INFO_SIMPLE, "Report interval is " + (int)m_config.ServiceConf.ReportInterval.TotalMinutes + " minutes");
					TimerCallback callback = new TimerCallback(ReportMonitorService);
					TimerData td = new TimerData();
					TimeSpan halfMinute = new TimeSpan(0,0,30);
					// The first report is sent 30 seconds after the timer is created and then
					// every ReportInterval; the ping waits a full PingInterval before its first
					// run.
					m_timerReport = new Timer(callback,td,halfMinute,m_config.ServiceConf.ReportInterval);
				}
			}
		}
		/// <summary>
		/// Does nothing unless registered. It disposes both timers, optionally deregisters,
		/// disposes the wrapper and clears the flag, so the next StartMonitorService builds a fresh
		/// wrapper and timers. Deregistration errors are reported and the shutdown goes on.
		/// </summary>
		private void StopMonitorService(bool bDeRegister)
		{
			if(m_bRegistered)
			{
				if(m_timerPing != null)
				{
					m_timerPing.Dispose();
					m_timerPing=null;
				}
				if(m_timerReport != null)
				{
					m_timerReport.Dispose();
					m_timerReport=null;
				}
				if(bDeRegister)
				{
					try
					{
						m_wsMonitor.MonitorDeregister(m_config.ServiceConf.SiteID);					
					}
					catch(System.UriFormatException exp)
					{
						ReportError("De-registering", URL_ERROR, exp, null, SmtpMessageType.FatalError,
							m_wsMonitor.Url);
						SetStatus(ConnectionStatusEventArgs.Status.URL_ERROR);
					}
 					catch(System.Net.WebException exp)
					{
						ReportError("De-registering", CONNECT_FAILED, exp, null, SmtpMessageType.GeneralError,
							m_wsMonitor.Url);
                        SetStatus(ConnectionStatusEventArgs.Status.DOWN);
                    }
					catch(System.Web.Services.Protocols.SoapException exp)
					{
						ReportError("De-registering", CONNECT_FAILED, exp, null, SmtpMessageType.GeneralError,
							m_wsMonitor.Url);
						SetStatus(ConnectionStatusEventArgs.Status.DOWN);
                    }
					catch(Exception exp)
					{
						ReportError("De-registering", UNEXPECTED_ERROR, exp, null, SmtpMessageType.GeneralError,
							m_wsMonitor.Url);
					}
				}
				if(m_wsMonitor != null)
				{
					m_wsMonitor.Dispose();
					m_wsMonitor = null;
				}
				m_bRegistered = false;
			}			
		}
		/// <summary>
		/// Ping timer callback. The flag keeps two runs from overlapping, and a missing
		/// registration is retried first. Pings are skipped while m_nTries is non-zero. A non-OK
		/// reply or an unexpected exception makes the service deregister and register again;
		/// network, SOAP and URL errors only set the status.
		/// </summary>
		private void PingMonitorService(Object state)
		{
			if(!m_bPinging)
			{
				m_bPinging = true;
				try
				{			
					if(!m_bRegistered)
					{
						StartMonitorService();
					}
					// The other monitor timer can re-register meanwhile, which nulls and replaces
					// the wrapper, so it is read once here.
					MonitorServiceWrapper wsMonitor = m_wsMonitor;
					if(m_bRegistered && wsMonitor != null)
					{			
						if(m_nTries == 0)
						{
							bool bFailed = false;
							try
							{
								Logger.Log(Logger.LogType.LOG_DETAIL, "Ping SDX");
								string res = wsMonitor.MonitorPing(m_config.ServiceConf.SiteID);
								if(!res.StartsWith(Constants.WS_RESULT_OK))
								{
									bFailed = true;
									ReportError("Pinging monitor", res, null, 
										null, SmtpMessageType.GeneralError,
										wsMonitor.Url);
								}
                                else
                                    SetStatus(ConnectionStatusEventArgs.Status.CONNECTED);
                            }
							catch(System.UriFormatException exp)
							{
								ReportError("Pinging monitor", URL_ERROR, exp, null, SmtpMessageType.FatalError,
									wsMonitor.Url);
								SetStatus(ConnectionStatusEventArgs.Status.URL_ERROR);
							}
							catch (System.Net.WebException exp)
							{
								ReportError("Pinging monitor", CONNECT_FAILED, exp, null, SmtpMessageType.GeneralError,
									wsMonitor.Url);
								SetStatus(ConnectionStatusEventArgs.Status.DOWN);
							}
							catch(System.Web.Services.Protocols.SoapException exp)
							{
								ReportError("Pinging monitor", CONNECT_FAILED, exp, null, SmtpMessageType.GeneralError,
									wsMonitor.Url);
								SetStatus(ConnectionStatusEventArgs.Status.DOWN);
							}
							catch(Exception exp)
							{
								bFailed=true;
								ReportError("Pinging monitor", UNEXPECTED_ERROR, exp, null, SmtpMessageType.GeneralError,
									wsMonitor.Url);
							}
							if(bFailed)
							{
								SetStatus(ConnectionStatusEventArgs.Status.DOWN);
								//monitor connection has probably got stale
								StopMonitorService(true);
								StartMonitorService();                                
							}
						}
					}
				}
				finally
				{
					m_bPinging = false;
				}
			}
		}
		/// <summary>
		/// Report timer callback, with the same overlap guard, re-registration and m_nTries check
		/// as the ping. It sends the total and the since-last-report package counts; an OK reply
		/// clears the since-last-report count and then pulls package status for VIEWED packages.
		/// </summary>
		private void ReportMonitorService(Object state)
		{
			if(!m_bReporting)
			{
				m_bReporting = true;
				try
				{			
					if(!m_bRegistered)
					{
						StartMonitorService();
					}
					// The other monitor timer can re-register meanwhile, which nulls and replaces
					// the wrapper, so it is read once here.
					MonitorServiceWrapper wsMonitor = m_wsMonitor;
					if(m_bRegistered && wsMonitor != null)
					{
						if(m_nTries == 0)
						{
							bool bFailed = false;
							try
							{
								Logger.Log(Logger.LogType.LOG_DETAIL, "Report SDX");
								// Both counters are read separately, so a package sent between the
								// two reads can be in one figure and not the other.
								string res = wsMonitor.MonitorReport(m_config.ServiceConf.SiteID,
									m_counts.PackageTotal,m_counts.Packages);
								if(!res.StartsWith(Constants.WS_RESULT_OK))
								{
									bFailed = true;
									ReportError("Reporting to monitor", res, null, null,
										SmtpMessageType.GeneralError,wsMonitor.Url);
								}
								else
								{
									// Cleared only on an OK reply, so a failed report carries the
									// packages into the next one.
									m_counts.ResetPackages();				
									SetStatus(ConnectionStatusEventArgs.Status.CONNECTED);
								}
							}
							catch(System.UriFormatException exp)
							{
								string[] args = {exp.Message,wsMonitor.Url};
								ReportError("Reporting to monitor", URL_ERROR, exp, null,
									SmtpMessageType.FatalError, args);
								SetStatus(ConnectionStatusEventArgs.Status.URL_ERROR);
							}
							catch (System.Net.WebException exp)
							{
								string[] args = {exp.Message,wsMonitor.Url};
								ReportError("Reporting to monitor", CONNECT_FAILED, exp, null,
									SmtpMessageType.GeneralError, args);
								SetStatus(ConnectionStatusEventArgs.Status.DOWN);
							}
							catch(System.Web.Services.Protocols.SoapException exp)
							{
								string[] args = {exp.Message,wsMonitor.Url};
								ReportError("Reporting to monitor", CONNECT_FAILED, exp, null,
									SmtpMessageType.GeneralError, args);
								SetStatus(ConnectionStatusEventArgs.Status.DOWN);
							}
  
							catch(Exception exp)
							{
								bFailed = true;
								ReportError("Reporting to monitor", UNEXPECTED_ERROR, exp, null, SmtpMessageType.GeneralError,
									wsMonitor.Url);
							}
							if(bFailed)
							{
								SetStatus(ConnectionStatusEventArgs.Status.DOWN);
								//monitor connection has probably got stale
								StopMonitorService(true);
								StartMonitorService();
							}
							else
							{
								PackageReportDetail(PackageReportType.VIEWED);
							
							}
						}
					}
				}
				finally
				{
					m_bReporting = false;
				}
			}
		}
		#endregion
	
		/// <summary>
		/// Asks the main web service for the tracking ids of one report type and saves the raw
		/// reply in PathStatus under a UTC timestamp in ddMMyyyyHHmmss form followed by the type,
		/// such as a name ending "VIEWED.xml".
		/// </summary>
		private void PackageReport(PackageReportType rprtType)
		{
            IXMEFENServiceWrapper ixmefenService = null;
			try
			{
								
				GetService(m_config.ServiceConf.IXMEFENWebservice, out ixmefenService);

				string type = PackageReportTypeStrings[(int)rprtType];
				string sPackages = ixmefenService.GetPackageTrackingIds(type);
				string sName = DateTime.Now.ToUniversalTime().ToString("ddMMyyyyHHmmss");

				StringBuilder sbFile = new StringBuilder();
				sbFile.Append(sName);
				sbFile.Append(type);
				sbFile.Append(".xml");
				LogReport(ref sPackages,sbFile.ToString());
				SetStatus(ConnectionStatusEventArgs.Status.CONNECTED);
			}
			catch(System.UriFormatException exp)
			{
				string[] args = {exp.Message,ixmefenService.Url};
				ReportError("Getting IXMEFEN report", URL_ERROR, exp, ixmefenService.Url,SmtpMessageType.FatalError, args); 
				SetStatus(ConnectionStatusEventArgs.Status.URL_ERROR);
			}
			catch (System.Net.WebException exp)
			{
				string[] args = {exp.Message,ixmefenService.Url};
				ReportError("Getting IXMEFEN report", CONNECT_FAILED, exp, ixmefenService.Url,SmtpMessageType.GeneralError, args);
				SetStatus(ConnectionStatusEventArgs.Status.DOWN);
			}
			catch(System.Web.Services.Protocols.SoapException exp)
			{
				string[] args = {exp.Message,ixmefenService.Url};
				ReportError("Getting IXMEFEN report", CONNECT_FAILED, exp, ixmefenService.Url,SmtpMessageType.GeneralError, args);
				SetStatus(ConnectionStatusEventArgs.Status.DOWN);
			}
		}
		/// <summary>
		/// When package reports are enabled, asks every cached web service for the package ids of
		/// one type and fetches each package's status once per type and URL. A marker file from
		/// GetStatusLogName records a fetch, so for example package 123 of type VIEWED is skipped
		/// once "VIEWED.123" followed by the URL hash and ".log" exists.
		/// </summary>
		private void PackageReportDetail(PackageReportType rprtType)
		{
			if(m_config.ServiceConf.EnablePackageReports)
			{
				string type = PackageReportTypeStrings[(int)rprtType];
				// Only services already created by GetService are queried, so a URL is reported on
				// after it has been used in this run. The sender thread adds to the map and a
				// restart clears it, so a copy taken under its lock is enumerated.
				ArrayList listServices;
				lock(m_mapServices)
				{
					listServices = new ArrayList(m_mapServices.Values);
				}
				foreach(IXMEFENServiceWrapper ixmefenService in listServices)
				{
					try
					{
						string sPackages = ixmefenService.GetPackageTrackingIds(type);
						if(!sPackages.StartsWith(Constants.WS_RESULT_ERROR))
						{
							StringReader sr = new StringReader(sPackages);
							DataSet ds = new DataSet();
							// The reply is read as XML into a DataSet; a reply without the
							// PackageId table or Id column is skipped quietly.
							ds.ReadXml(sr,XmlReadMode.Auto);
							if(ds.Tables.Contains(IXMEFEN_REPORT_TBL_PACKAGEID))
							{
								DataTable tbl = ds.Tables[IXMEFEN_REPORT_TBL_PACKAGEID];
								if(tbl.Columns.Contains(IXMEFEN_REPORT_COL_PACKAGEID))
								{
									foreach(DataRow row in tbl.Rows)
									{
										string sPkgId = (string) row[IXMEFEN_REPORT_COL_PACKAGEID];									
										string sOldLogFile = null;
										string sLogFile = GetStatusLogName(rprtType, sPkgId, ixmefenService.Url, out sOldLogFile);
										// A marker with the old name, which had no URL hash, is
										// renamed to the new one so such packages are not fetched
										// again.
										if(File.Exists(sOldLogFile))
										{
											File.Move(sOldLogFile, sLogFile);
										}
										if(!File.Exists(sLogFile))
										{
											string sDCXresult = CreatePackageStatusFile(rprtType, sPkgId,ixmefenService);
											
											SetStatus(ConnectionStatusEventArgs.Status.CONNECTED);

											// The status fetch error is reported, and no marker is
											// written, so the package is tried again on the next
											// report.
											if(sDCXresult.StartsWith(Constants.WS_RESULT_ERROR))
											{
												ReportError("getExtendedPackageStatus returned error", sDCXresult,
													null, ixmefenService.Url, SmtpMessageType.UnexpectedError); 
											}
										}
										//else we already have the log entry
									}
								}
							}
							
						}
						else
						{
							// An error reply for the id list is reported and the loop goes on with
							// the next service.
							ReportError("getPackageTrackingIds returned error", sPackages,
								null, ixmefenService.Url,SmtpMessageType.UnexpectedError); 
						}
						SetStatus(ConnectionStatusEventArgs.Status.CONNECTED);
					}
					catch(System.UriFormatException exp)
					{
						string[] args = {exp.Message,ixmefenService.Url};
						ReportError("Getting package status", URL_ERROR, exp,
							ixmefenService.Url, SmtpMessageType.FatalError, args);
						SetStatus(ConnectionStatusEventArgs.Status.URL_ERROR);
					}
					catch (System.Net.WebException exp)
					{
						string[] args = {exp.Message,ixmefenService.Url};
						ReportError("Getting package status", CONNECT_FAILED, exp, ixmefenService.Url,
							SmtpMessageType.GeneralError,args);
						SetStatus(ConnectionStatusEventArgs.Status.DOWN);
					}
					catch(System.Web.Services.Protocols.SoapException exp)
					{
						string[] args = {exp.Message,ixmefenService.Url};
						ReportError("Getting package status", CONNECT_FAILED, exp, ixmefenService.Url,
							SmtpMessageType.GeneralError,args);
						SetStatus(ConnectionStatusEventArgs.Status.DOWN);
					}
				}
			}
		}
		/// <summary>
		/// Turns an extended status reply into a status file in the Argent schema and writes it to
		/// PathStatus under sFileName. The schema file is found next to the service executable
		/// through the service's ImagePath in the registry. A reply missing the detail or status
		/// table, or with no detail row, writes nothing. IO errors while writing are reported;
		/// other exceptions reach the caller.
		/// </summary>
		private void SaveAsArgentStatus(ref string sDCXreport, string sFileName)
		{
			DateTimeFormatInfo dtfi = new DateTimeFormatInfo();
			dtfi.FullDateTimePattern = IXMEFEN_DATETIMEFORMAT;
			RegistryKey reg = Registry.LocalMachine.OpenSubKey("SYSTEM\\CurrentControlSet\\Services\\SDX Onsite",false);
			string sServicePath = (string)reg.GetValue("ImagePath");
			char[] chars = {'"'};
			sServicePath = sServicePath.Trim(chars);
			FileInfo info = new FileInfo(sServicePath);
			sServicePath = info.DirectoryName;
			reg.Close();
			DataSet status = new DataSet();
			string sArgentSchemaFile = System.IO.Path.Combine(sServicePath,"argentstatusfile.xsd");
			status.ReadXml(sArgentSchemaFile,XmlReadMode.ReadSchema);
			StringReader sr = new StringReader(sDCXreport);
			DataSet result = new DataSet();
			result.ReadXml(sr,XmlReadMode.Auto);
		
			DataTable tblDetail  = result.Tables[IXMEFEN_PKGREPORT_TBL_DETAIL];		
			DataTable tblStatus  = result.Tables[IXMEFEN_PKGREPORT_TBL_STATUS];

			DataTable tblAttachment = result.Tables[IXMEFEN_PKGREPORT_TBL_ATTACH];
			if(tblDetail != null && tblStatus != null)
			{
				bool bViewed = false;
				// Both times start at the same fixed baseline, so bViewed turns true only when
				// some row has a parsable Viewed time later than it.
				DateTime dtReceived = new DateTime(1979,1,1);
				DateTime dtMaxViewed = new DateTime(1979,1,1);
				foreach(DataRow statusRow in tblStatus.Rows)
				{
					string sViewed = (string) statusRow[IXMEFEN_PKGREPORT_STATUS_VIEWED];
					string sReceived = (string) statusRow[IXMEFEN_PKGREPORT_STATUS_RECIEVED];
					try
					{
						// Each row whose Received time parses overwrites it, so the last such row
						// wins, and it is set even if the Viewed time of that row fails to parse.
						// Viewed keeps the latest time across rows.
						dtReceived = DateTime.Parse(sReceived,dtfi);
						DateTime dtViewed = DateTime.Parse(sViewed,dtfi);
						if(dtMaxViewed < dtViewed)
						{
							dtMaxViewed=dtViewed;
							bViewed = true;
						}
					}
					catch(Exception)
					{
					}
				}
				if(tblDetail.Rows.Count >0)
				{
					DataRow detailRow = tblDetail.Rows[0];
					DataRow attachRow = null;
					string sAttachment = "";
					if(tblAttachment != null && tblAttachment.Rows.Count > 0)
					{
						attachRow = tblAttachment.Rows[0];
						sAttachment = (string) attachRow[IXMEFEN_PKGREPORT_COL_ATTACH];
					}
					DataTable tblTransaction = status.Tables[ARGENT_TBL_TRANSACTION];
					// A viewed package is recorded as a download at its latest viewed time;
					// otherwise as a creation at its received time.
					tblTransaction.Rows.Add(new object[] {
															 bViewed ? "User.Download" : "PackageRouter.CreatePackage",
															 bViewed ? dtMaxViewed.ToString(ARGENT_DATEFORMAT) : dtReceived.ToString(ARGENT_DATEFORMAT),
															 bViewed ? dtMaxViewed.ToString(ARGENT_TIMEFORMAT) : dtReceived.ToString(ARGENT_TIMEFORMAT)});

					DataTable tblFrom = status.Tables[ARGENT_TBL_FROM];
					// Missing columns in the detail row become empty strings; the middle value is
					// always "main".
					tblFrom.Rows.Add(new object[] {detailRow.Table.Columns.Contains(ARGENT_MAP_SRC_CUSTOMER) ? detailRow[ARGENT_MAP_SRC_CUSTOMER] : "" ,
													  "main",
													  detailRow.Table.Columns.Contains(ARGENT_MAP_SRC_USER) ? detailRow[ARGENT_MAP_SRC_USER] : "" });

					DataTable tblTo = status.Tables[ARGENT_TBL_TO];
					tblTo.Rows.Add(new object[] {detailRow.Table.Columns.Contains(ARGENT_MAP_TRGT_CUSTOMER) ? detailRow[ARGENT_MAP_TRGT_CUSTOMER] : "" ,
													"main",
													detailRow.Table.Columns.Contains(ARGENT_MAP_TRGT_USER) ? detailRow[ARGENT_MAP_TRGT_USER] : "" });

					DataTable tblPackage = status.Tables[ARGENT_TBL_PACKAGE];
					// Values are positional and must follow the column order of the Package table
					// in argentstatusfile.xsd.
					tblPackage.Rows.Add(new object[] {"" ,
														 sAttachment,
														 "",
														 "",
														 dtReceived.ToString(ARGENT_DATETIMEFORMAT),
														 dtReceived.ToString(ARGENT_DATETIMEFORMAT),
														 bViewed ? "Y" : "N",
														 "",
														 detailRow.Table.Columns.Contains(ARGENT_MAP_TRGT_USER) ? detailRow[ARGENT_MAP_TRGT_USER] : "",
														 detailRow.Table.Columns.Contains(ARGENT_MAP_PACKAGE_LOANNUM) ? detailRow[ARGENT_MAP_PACKAGE_LOANNUM] : "",
														 detailRow.Table.Columns.Contains(ARGENT_MAP_PACKAGE_BORROWER) ? detailRow[ARGENT_MAP_PACKAGE_BORROWER] : "",
														 "",
														 detailRow.Table.Columns.Contains(ARGENT_MAP_PROPERTY_ADDRESS) ? detailRow[ARGENT_MAP_PROPERTY_ADDRESS] : "",
														 "N",
														 "",
														 "Y",
														 detailRow.Table.Columns.Contains(ARGENT_MAP_BRANCH) ? detailRow[ARGENT_MAP_BRANCH] : "",
														 "",
														 detailRow.Table.Columns.Contains(ARGENT_MAP_COMMENT) ? detailRow[ARGENT_MAP_COMMENT] : "",
														 "N",
														 "",
														 ""});
					string sArgentTempDir = System.IO.Path.Combine(m_config.ServiceConf.PathStatus,"temp");
					string sArgentStatusFile = System.IO.Path.Combine(m_config.ServiceConf.PathStatus,sFileName);
					try
					{
						if(!Directory.Exists(sArgentTempDir))
							Directory.CreateDirectory(sArgentTempDir);
						string sTempFile = System.IO.Path.Combine(sArgentTempDir,sFileName);
						// Written to a temp folder under PathStatus first, so the file only
						// appears in PathStatus once the Container element has been added.
						status.WriteXml(sTempFile);
						//append the <Container> tag as empty element along with an
						//explaining comment before copying the file to correct dir
						StreamReader reader = new StreamReader(sTempFile);
						XmlTextReader xmlreader = new XmlTextReader(reader);
						// DTDs are refused when the temp file is read back.
						xmlreader.DtdProcessing = DtdProcessing.Prohibit;
						//load the content of the xml file into XmlDocument
						XmlDocument xmldoc = new XmlDocument();
						xmldoc.Load(xmlreader);
						xmlreader.Close();
						reader.Close();

						//create <Container> element and add comment about missing data
						XmlElement root = xmldoc.CreateElement("Container");
						XmlComment xmlcomment;
						xmlcomment = xmldoc.CreateComment("Container Data Not Available - Package Reference is NULL");
						root.AppendChild(xmlcomment);

						//append the new element and save the file
						xmldoc.DocumentElement.AppendChild(root);
						xmldoc.Save(sTempFile);
						xmldoc = null;
						status.Dispose();
						status = null;
						// An existing status file with the same name is replaced.
						if(File.Exists(sArgentStatusFile))
							File.Delete(sArgentStatusFile);
						System.IO.File.Move(sTempFile,sArgentStatusFile);
					}
					catch(IOException exp)
					{
						string[] args = {sArgentTempDir,sArgentStatusFile};
						ReportError("Writing argent status file",exp.Message, exp,null,SmtpMessageType.UnexpectedError,args);
					}
				}
			}
		}

		private bool isArgent()
		{
            // The choice depends on the main IXMEFENWebservice path only, matched case-insensitively
            // by prefix. A malformed URL throws UriFormatException.
            Uri url = new Uri(m_config.ServiceConf.IXMEFENWebservice);
            // For example, a URL whose path starts "/IXMEFEN-Peltara/" is lowercased and matches,
            // which selects the Argent status format.
            string sPath = url.PathAndQuery.ToLower();
			return sPath.StartsWith("/ixmefen-argent") || sPath.StartsWith("/ixmefen-peltara") || sPath.StartsWith("/ixmefen-obtavo");
		}
		/// <summary>
		/// Get the filename of the package status file
		/// </summary>
		private string GetStatusFilename(PackageReportType rprtType, string sPkgId, string sUrl)
		{
			string sFileName=null;
			if(isArgent())
			{
				if(rprtType == PackageReportType.VIEWED)
				{
					sFileName = string.Format("download.{0}{1}.xml", sPkgId, Utility.GetCanonicalHash(sUrl));
				}
				else
				{
					sFileName = string.Format("createPackage.{0}{1}.xml", sPkgId, Utility.GetCanonicalHash(sUrl));
				}
			}
			else
			{
				string sReporetype = PackageReportTypeStrings[(int)rprtType];
				sFileName = string.Format("{0}.{1}.xml", sReporetype, sPkgId);
			}
			return sFileName;
		}
		/// <summary>
		/// get the name of the file that indicates we have downloaded
		/// this status.
		/// </summary>
		/// <param name="sOldName">old format of name for status log file</param>
		private string GetStatusLogName(PackageReportType rprtType, string sPkgId, string sUrl, out string sOldName)
		{
			string sDir = GetStatusLogDir();
			string sReporetype = PackageReportTypeStrings[(int)rprtType];
			string sFileName = string.Format("{0}.{1}{2}.log", sReporetype, sPkgId, Utility.GetCanonicalHash(sUrl));
			sOldName = System.IO.Path.Combine(sDir,string.Format("{0}.{1}.log", sReporetype, sPkgId));
			sDir = System.IO.Path.Combine(sDir,sFileName );
			return sDir;
		}

		/// <summary>
		/// Get the directory that stores the IXMEFEN onsite statuslog files
		/// </summary>
		private string GetStatusLogDir()
		{
			// Created on demand, so callers and RollEventLog can list or create files in it
			// without checking.
			string sDir = System.IO.Path.Combine(m_config.ServiceConf.PathStatus,"Log");
			if(!Directory.Exists(sDir))
			{
				Directory.CreateDirectory(sDir);
			}
			return sDir;
		}

		#region start/stop threads/timers etc...
		/// <summary>
		/// Each watcher is disabled before it is disposed; a failure on one is reported and the
		/// rest are still stopped. The pending map is left as it is.
		/// </summary>
		private void StopWatchers()
		{
			if(m_listWatchers != null)
			{
				for(int nWatch=0; nWatch<m_listWatchers.Count; nWatch++)
				{
					WatchPath watch = (WatchPath)m_listWatchers[nWatch];
					try
					{
						watch.EnableWatch = false;
						watch.Dispose();
					}
					catch(Exception exp)
					{
						ReportError("Stopping watchers", UNEXPECTED_ERROR, exp, null, SmtpMessageType.GeneralError,
							m_config.ServiceConf.MonitorWebservice);
					}
				}
				m_listWatchers.Clear();
			}
		}
		/// <summary>
		/// Resets the queue and starts a new named thread running SendPackages; the previous thread
		/// object is simply replaced.
		/// </summary>
		private void StartSenderThread()
		{
			m_QueuePackages.Reset();
			m_threadSender = new Thread(new ThreadStart(SendPackages));
			m_threadSender.Name = "PackageSender";
			m_threadSender.Start();
		}
		private void StopSenderThread()
		{
			// Only the queue is told to stop; the thread is neither joined nor aborted, and
			// SendPackages ends its loop when getPackage returns null.
			m_QueuePackages.Stop();
		}
		#endregion

		#region dispatch package to IXMEFEN
		/// <summary>
		/// Checks the package, picks the web service, confirms the recipients are registered,
		/// builds compressed attachments and sends. Every outcome goes through PostDispatch:
		/// success, unknown recipients, attachment, IXMEFEN, URL and web service errors, and an
		/// invalid package. Exceptions of other types reach SendPackages.
		/// </summary>
		private SendPackageResult DispatchPackage(IXMEFENPackage package)
		{
			this.Logger.Log(Logger.LogType.INFO_SIMPLE, "Dispatch " + package.SourceFile);
			bool bCompressed = true;
			IXMEFENServiceWrapper ixmefenService=null;
			SendPackageResult res = SendPackageResult.Failed;
			string [] arrRecipients = package.getRecipients();
			string [] arrAttachments = package.getAttachments();
			string [] arrPaperOutRecipients = package.getPaperOutAccount();
			// A package needs normal or paper-out recipients, a subject, and attachments or a
			// body; anything short of that leaves res at Failed and becomes PackageInvalid below.
			if(arrRecipients != null || arrPaperOutRecipients != null)
			{
				if(package.Subject != null)
				{
					if(arrAttachments != null || package.MessageBody != null)
					{	
						try
						{
							// A per-package alternate service overrides the main IXMEFENWebservice.
							if(package.AlternateWS != null && package.AlternateWS.Length > 0)
							{
                                GetService(package.AlternateWS, out ixmefenService);
                                
                            }
							else
							{
								GetService(m_config.ServiceConf.IXMEFENWebservice,
									out ixmefenService);
							}
							// Recipients, the reply-to address and paper-out accounts are checked
							// in one call; any reply without the yes prefix is passed on as the
							// unknown recipients detail.
							string sAreRegistered = ixmefenService.AreRegisteredUsersEx(
								arrRecipients,package.ReplyTo,arrPaperOutRecipients);
							if(sAreRegistered.StartsWith(Constants.WS_RESULT_YES))
							{
								
								// One slot per attachment path; an existing but empty file leaves
								// its slot null and is not sent.
								IXMEFEN.Attachment[] attachments = new IXMEFEN.Attachment[arrAttachments != null ? arrAttachments.Length : 0];
								for(int nAttach=0; nAttach<attachments.Length; nAttach++)
								{
									FileInfo info  = new FileInfo(arrAttachments[nAttach]);
									if(info.Exists && info.Length > 0 )
									{
										try
										{
											attachments[nAttach] = new IXMEFEN.Attachment();

											string sAttachSrc = arrAttachments[nAttach];
											if(bCompressed)
											{												
												// Each file is zipped next to itself, for example
												// "C:\p\a.pdf" to "C:\p\a.pdf.zip", read into memory
												// and then the zip is deleted.
												string newFileName = sAttachSrc + ".zip";
												CompressionUtils.CompressFile(arrAttachments[nAttach],newFileName);
												sAttachSrc = newFileName;
											}
											using(FileStream filestream = System.IO.File.OpenRead(sAttachSrc))
											{
												byte[] content = new byte[filestream.Length];
												filestream.Read(content,0,content.Length);
												filestream.Close();
												attachments[nAttach].content = content;
												attachments[nAttach].contentType = "unknown";
												FileInfo fileInfo = new FileInfo(arrAttachments[nAttach]);
												// The name sent is taken from the original path, not
												// the zip, through WatchPath.ToOriginalFilename.
												attachments[nAttach].filename = WatchPath.ToOriginalFilename(fileInfo.Name);
												attachments[nAttach].compressed = true;
											}
											if(bCompressed)
											{
												File.Delete(sAttachSrc);
											}
										}
										catch(System.IO.IOException exp)
										{
											res = SendPackageResult.AttachmentError;
											this.PostDispatch(null,res,arrAttachments[nAttach],
												package,exp, ref ixmefenService);
											// The first unreadable or missing attachment ends the
											// loop and the send; PostDispatch has already reported
											// it.
											break;
										}
									}
									else if(!info.Exists)
									{
										res = SendPackageResult.AttachmentError;
										IOException ioExp = new IOException(arrAttachments[nAttach] + " does not exist");
										this.PostDispatch(null,res,arrAttachments[nAttach],
											package,ioExp, ref ixmefenService);
										break;
									}
								}
								if(res != SendPackageResult.AttachmentError)
								{
                                    bool useInfiniteTimeout = m_config.ServiceConf.UseInfiniteTimeout;
									string sSendResult = ixmefenService.SendPackage(
										package,arrRecipients,true,attachments,null,
										arrPaperOutRecipients, useInfiniteTimeout);
									// Upper-cased so the error prefix is matched regardless of
									// case.
									if(sSendResult.ToUpper().StartsWith(Constants.WS_RESULT_ERROR))
									{
										if(res != SendPackageResult.ServiceVersion)
										{
											res = SendPackageResult.IXMEFENError;
										}
										this.PostDispatch(sSendResult,res,sSendResult,
											package, null,ref ixmefenService);
									}
									else
									{
										res = SendPackageResult.Success;

										StringBuilder sb = new StringBuilder();
										sb.Append(sSendResult);
										sb.Append(" ");
										if(package.ReplyTo != null && package.ReplyTo.Length >0)
										{

											sb.Append("Sent from ");
											sb.Append(package.ReplyTo);								
										}
										else
										{
											sb.Append("Sent package ");
										}
										if( package.SendEnhanced)
										{
											sb.Append(" Enhanced Enabled: ");
										}
										sb.Append(" to: ");
										// No normal recipients means a paper-out send, so the
										// paper-out accounts are listed instead.
										if(arrRecipients == null)//send as PO
										{
											foreach(string sRecip in arrPaperOutRecipients)
											{
												sb.Append(sRecip);
												sb.Append(",");
											}
										}
										else
										{
											foreach(string sRecip in arrRecipients)
											{
												sb.Append(sRecip);
												sb.Append(",");
											}	
										}
										sb.Append(" Using:");
										sb.Append(ixmefenService.Url);
										sb.Append("\n");
										sb.Append(package.LocalID);
										m_serviceLog.WriteEntry(sb.ToString(),EventLogEntryType.Information,
											ID_SENDER);
										// On success the whole send result string is passed to
										// PostDispatch as the package id.
										this.PostDispatch(sSendResult,SendPackageResult.Success,null,
											package,null,ref ixmefenService);
					
									}
								}
							}
							else //one of the recipients cannot be sent to
							{
                                res = SendPackageResult.RecipientError;
								this.PostDispatch(null,res,sAreRegistered,package,null, ref ixmefenService);
							}
							SetStatus(ConnectionStatusEventArgs.Status.CONNECTED);
						}
						catch(System.UriFormatException exp)
						{
							res = SendPackageResult.UrlError;
							this.PostDispatch(null,res,exp.Message,package,exp, ref ixmefenService);
							SetStatus(ConnectionStatusEventArgs.Status.URL_ERROR);
						}
						catch (System.Net.WebException exp)
						{
							// Network and SOAP failures return WebServiceError, which makes
							// SendPackages re-queue the package and restart the sender.
							res = SendPackageResult.WebServiceError;
							this.PostDispatch(null,res, exp.Message,package,exp, ref ixmefenService);
                            SetStatus(ConnectionStatusEventArgs.Status.DOWN);
                        }
						catch(System.Web.Services.Protocols.SoapException exp)
						{
							res = SendPackageResult.WebServiceError;
							this.PostDispatch(null,res, exp.Message,package,exp, ref ixmefenService);
							SetStatus(ConnectionStatusEventArgs.Status.DOWN);
						}
					}
				}				
			}
			//nothing could be sent, the package is invalid
			if(res == SendPackageResult.Failed)
			{
				res = SendPackageResult.PackageInvalid;
				this.PostDispatch(null,res,"Invalid package ",package,null, ref ixmefenService);
			}
			return res;
		}

		/// <summary>
		/// On success it logs the send, optionally writes the RECEIVED status file, keeps a copy of
		/// the attachments if configured and cleans up the package files. A failure of the status
		/// fetch turns the success into StatusError. On any failure it builds an explanation and
		/// emails it through LogError; files are kept for resending only on WebServiceError and are
		/// otherwise cleaned up with renaming.
		/// </summary>
		private void  PostDispatch(string sPkgID, SendPackageResult result,
			string sErrorDetail, IXMEFENPackage pkg, Exception exp, ref IXMEFENServiceWrapper service)
		{
			SmtpMessageType msgType = SmtpMessageType.UnexpectedError;
			if(result == SendPackageResult.Success)
			{

				if(this.Logger.EnableLog)
				{
					StringBuilder sbLogMessage = new StringBuilder();
					sbLogMessage.Append("Sent ");
					sbLogMessage.Append(sPkgID);
					sbLogMessage.Append(" ");
					sbLogMessage.Append(pkg.SourceFile);
					sbLogMessage.Append(pkg.Sign ? " sign " :"");
					sbLogMessage.Append(pkg.Authenticate ? " authenticate " : "");
					if(pkg.ApplicationDate != DateTime.MaxValue)
					{
						sbLogMessage.Append("App date ");
						sbLogMessage.Append(pkg.ApplicationDate.ToUniversalTime().ToString());
					}
					sbLogMessage.Append(" via ");
					sbLogMessage.Append(service.Url);
					sbLogMessage.Append(" proxy ");
					// The proxy URI shown is the one the configured proxy resolves for this
					// service URL, or " none ".
					sbLogMessage.Append(service.WebService.Proxy != null ?	service.WebService.Proxy.GetProxy(new Uri(service.Url)).AbsoluteUri :
						" none ");
					this.Logger.Log(Logger.LogType.INFO_SIMPLE, sbLogMessage.ToString());
				}
				bool bSuccess = true;
				if(m_config.ServiceConf.EnablePackageReports)
				{					
					string sDCXreport = CreatePackageStatusFile(PackageReportType.RECEIVED,
						sPkgID,service);					
					if(sDCXreport.StartsWith(Constants.WS_RESULT_ERROR))
					{
						result = SendPackageResult.StatusError;
						sErrorDetail = sDCXreport;
						bSuccess = false;
					}
				}
				if(bSuccess)
				{
					string [] attachments = pkg.getAttachments();
					//copy to sent
					if(m_config.ServiceConf.KeepSent && attachments != null && attachments.Length >0)
					{
						try
						{
							bool found = false;
							// The first watcher that claims any of the attachments keeps all of
							// them in its sent folder; the others are not asked.
							foreach(WatchPath path in m_listWatchers)
							{
								foreach(string attachment in attachments)
								{
									if(path.OriginatedHere(attachment))
									{
										path.KeepSent(attachments);
										found=true;
										break;
									}
								}
								if(found)
								{
									break;
								}
							}
						}
						catch(Exception e)
						{
							string[] args = {pkg.SourceFile,e.Message};
							LogError("Failed to save attachment to sent directory",e,
								pkg.ReplyTo,service.Url,SmtpMessageType.UnexpectedError,
								args);
						}
					}
					// Each watcher gets the list from the package's own cleanup, without renaming.
					ArrayList list = pkg.CleanUp();
					foreach(WatchPath path in m_listWatchers)
					{
						path.CleanUp(list, false);
					}
				}
			}
			if(result != SendPackageResult.Success)
			{
				this.Logger.Log(Logger.LogType.LOG_ERROR, "Failed to send " + sErrorDetail);
				StringBuilder sbErrorMessage = new StringBuilder();
				if(pkg.SendEnhanced)
				{
					sbErrorMessage.Append("An error occured sending as enhanced, the file\n\t");
				}
				else
				{
					sbErrorMessage.Append("An error occured sending the file\n\t");
				}
				sbErrorMessage.Append(pkg.SourceFile);
				sbErrorMessage.Append(ERROR_REASON);
				
				switch(result)
				{
					case SendPackageResult.RecipientError:
						msgType = SmtpMessageType.UnknownRecipients;
						sbErrorMessage.Append("Unknown recipents: ");
						if(sErrorDetail != null)
						{
							sbErrorMessage.Append(sErrorDetail);
						}
						break;
					case SendPackageResult.AttachmentError:
						sbErrorMessage.Append("Error picking up the pending file: ");
						if(sErrorDetail != null)
						{
							sbErrorMessage.Append("\n");
							sbErrorMessage.Append(sErrorDetail);
						}
						if(exp != null)
						{
							sbErrorMessage.Append("\n");
							sbErrorMessage.Append(exp.ToString());
						}
						break;
					case SendPackageResult.IXMEFENError:
						sbErrorMessage.Append("IXMEFEN WS returned: ");
						if(sErrorDetail != null)
						{
							sbErrorMessage.Append(sErrorDetail);
						}
						break;
					case SendPackageResult.UrlError:
						sbErrorMessage.Append(URL_ERROR);
						break;
					case SendPackageResult.WebServiceError:
						sbErrorMessage.Append(CONNECT_FAILED);
						msgType = SmtpMessageType.GeneralError;
						break;
					case SendPackageResult.StatusError:
						sbErrorMessage.Append("GetPackageStatus returned an error:\n");
						sbErrorMessage.Append(sErrorDetail);
						break;
					case SendPackageResult.ServiceVersion:
						sbErrorMessage.Append("WebService method not supported:\n");
						sbErrorMessage.Append(sErrorDetail);
						break;
					default:
						sbErrorMessage.Append("Unknown error");
						break;
				}
				sbErrorMessage.Append("\n\n");
				// Cover page fields are added unless all are omitted by configuration, minus the
				// names in OmitErrorFields.
				if(!m_config.ServiceConf.OmitAllFieldsOnError && 
					pkg != null && pkg.CoverPageFields != null && pkg.CoverPageFields.Count > 0)
				{
					// The table is cloned so removing fields for the message leaves the package
					// unchanged.
					Hashtable table = (Hashtable)pkg.CoverPageFields.Clone();
					String [] omitFields = m_config.ServiceConf.OmitErrorFields;
					foreach(String omitField in omitFields)
					{
						table.Remove(omitField);
					}
					sbErrorMessage.Append("Cover page fields below :\n");
					sbErrorMessage.Append(IXMEFENPackage.ToString(table));
					sbErrorMessage.Append("\n\n");
				}
				if(result == SendPackageResult.WebServiceError)
				{
					sbErrorMessage.Append("\n\n");
					sbErrorMessage.Append("The file(s) will be automatically resent as soon as possible");
				}
				else
				{
					//clean up the original filename if not already done
					ArrayList list = pkg.CleanUp();
					ArrayList alRenamedFiles = null;
					foreach(WatchPath watch in this.m_listWatchers)
					{
						// The renamed-file list comes from the first watcher that returns one;
						// later watchers are not asked once a list is found.
						alRenamedFiles = watch.CleanUp(list, true);
						if(alRenamedFiles != null)
						{
							for(int nFile=0; nFile<alRenamedFiles.Count; nFile++)
							{
								if(nFile >0)
								{
									sbErrorMessage.Append('\n');
								}
								else
								{
									sbErrorMessage.Append("The following original files have been renamed to:\n");
								}
								sbErrorMessage.Append('\t');
								sbErrorMessage.Append(alRenamedFiles[nFile]);
							}
							break;
						}
					}
					sbErrorMessage.Append("\n\n");
					if(result == SendPackageResult.RecipientError)
					{
						sbErrorMessage.Append("Please check the file content and resubmit");
					}
					else
					{
						sbErrorMessage.Append("Please check your onsite installation");
					}
				}
				// The service is null when the failure came before a web service was chosen, such
				// as an invalid package.
				string sUrl = service !=null ? service.Url : null;
				//email the administrator
				LogError(sbErrorMessage.ToString(),exp,null,sUrl,msgType,sErrorDetail, pkg.LocalID);
			}
		}

		#endregion

		/// <summary>
		/// Builds the title, activity and reason into one message and passes it to LogError with
		/// email on and no direct recipient. For example, "Pinging monitor" and a reply give the
		/// error title, the activity, two blank lines and then "The reason is:" with the reply.
		/// </summary>
		private void ReportError(string sDoingWhat, string sReason, Exception exp, string sUrl, SmtpMessageType type,  params string[] argsDetail)
		{
			StringBuilder sbErrorMessage = new StringBuilder();
			sbErrorMessage.Append(ERROR_TITLE);
			sbErrorMessage.Append(sDoingWhat);
			sbErrorMessage.Append("\n\n");
			sbErrorMessage.Append(ERROR_REASON);
			sbErrorMessage.Append(sReason);
			this.LogError(sbErrorMessage.ToString(),exp,null,sUrl, type, argsDetail);
		}

		#region file system tasks
		/// <summary>
		/// create file with that contains the PackageReport from IXMEFEN
		/// </summary>
		/// <param name="sReport">the returned value of the PackageReport call</param>
		private void LogReport(ref string sReport,string sFileName)
		{
			// Writes the report as UTF-8 into PathStatus under sFileName, replacing any file of
			// the same name.
			string sDir = System.IO.Path.Combine(m_config.ServiceConf.PathStatus, sFileName);
			FileStream stream = File.Create(sDir);
			byte[] content = Encoding.UTF8.GetBytes(sReport);
			stream.Write(content,0,content.Length);
			stream.Close();
		}
		#endregion

		//send info to IXMEFEN WS
		#region register/de-register/report + send monitor data
		private string RegisterMonitor()
		{
			//if site id is null change to ""
			string sResult = m_wsMonitor.MonitorRegister(
				m_config.ServiceConf.SiteID != null ? m_config.ServiceConf.SiteID : ""
				,m_config.ServiceConf.SiteName != null ? m_config.ServiceConf.SiteName : ""
				,m_config.ServiceConf.SiteAddress != null ? m_config.ServiceConf.SiteAddress : ""
				,(int)m_config.ServiceConf.PingInterval.TotalMinutes 
				,(int)m_config.ServiceConf.ReportInterval.TotalMinutes 
				, m_config.ServiceConf.AdminEmail != null ? m_config.ServiceConf.AdminEmail : 
				  m_config.ServiceConf.MonitorEmail != null ? m_config.ServiceConf.MonitorEmail : "");
			return sResult;

		}
		/// <summary>
		/// Sends the site ID, the assembly version, or an empty string when none is found, and the
		/// full text of the configuration file; it does nothing unless registered.
		/// </summary>
		private void SendMonitorDetail(string sSiteID)
		{
			if(m_bRegistered)
			{
				string sConfigFile = "";
				using(StreamReader reader = new StreamReader(m_config.ConfigPath))
				{
					sConfigFile = reader.ReadToEnd();
				}
				System.Version version = Utility.GetAssemblyVersion("ixmefen-onsite");
				m_wsMonitor.MonitorDetail(sSiteID,version != null ? version.ToString() : "",m_config.ConfigPath,sConfigFile);
			}
		}
		#endregion
		/// <summary>
		/// Returns the cached wrapper for the exact URL string or creates one with the main user,
		/// password and proxy and caches it. URLs differing only in case or a trailing slash get
		/// separate wrappers.
		/// </summary>
		private void GetService(string sUrl, out IXMEFENServiceWrapper service)
		{
			lock(m_mapServices)
			{
				service = (IXMEFENServiceWrapper)m_mapServices[sUrl];
			
				if(service == null)
				{
					service = new IXMEFENServiceWrapper(m_config.ServiceConf.IXMEFENUser,m_config.ServiceConf.IXMEFENPassword,
						true);
					service.Url = sUrl;
					SetProxy(service.WebService);
					m_mapServices.Add(sUrl, service);
				}
			}
		}
		/// <summary>
		/// Only when the proxy is enabled: local addresses bypass it, credentials are set only for
		/// a non-empty user name, and the log shows the user name but not the password.
		/// </summary>
		private void SetProxy(System.Web.Services.Protocols.HttpWebClientProtocol webClient)
		{
			//using a proxy
			if(m_config.ProxyConf.Enabled)
			{
				WebProxy proxy = new WebProxy(m_config.ProxyConf.Address);
				proxy.BypassProxyOnLocal = true;
				StringBuilder sb = new StringBuilder("Using web proxy ");
				sb.Append(m_config.ProxyConf.Address.AbsoluteUri);
				if(m_config.ProxyConf.Username != null && m_config.ProxyConf.Username.Length >0)
				{
					proxy.Credentials = new NetworkCredential(m_config.ProxyConf.Username,
						m_config.ProxyConf.Password);
					sb.Append(" username = ");
					sb.Append(m_config.ProxyConf.Username);
				}
				m_Logger.Log(Logger.LogType.INFO_SIMPLE, sb.ToString());
				webClient.Proxy = proxy;
			}
		}

		#region start/stop stuff
		/// <summary>
		/// The order matters: the monitor must register before the sender thread because the site
		/// ID is needed, and watchers must exist before SendPending, which uses their pending map.
		/// A false result from InitialiseWebServices or StartWatchers writes an event log entry and
		/// throws StartException.
		/// </summary>
		internal void Start()
		{
			//load the parser
			m_parserLoader = new ParserLoader();
			//intialise web service + monitor service calls
			m_bInitialised = InitialiseWebServices();
			if(m_bInitialised)
			{
				StartDailyTimer();
				//register with monitor service
				//need to do before sender thread as we need the site id..
				StartMonitorService();
				if(StartWatchers())
				{
					SendPending();
					StartSenderThread();
					if(this.m_config.SMTPConf.InterceptEnabled)
					{
						this.m_smtpProxy.Start(this);
					}
				}
				else
				{
					m_serviceLog.WriteEntry("Configuration error, service will shutdown, please check the onsite configuration",
						EventLogEntryType.Error);
					throw new StartException("Failed to start watchers check config ");
				}
			}
			else
			{
				m_serviceLog.WriteEntry("Configuration error, service will shutdown, please check the onsite configuration",
					EventLogEntryType.Error);
				throw new StartException("Failed to intialise web services check config ");
			}
		}
		
		/// <summary>
		/// Stops the monitor first, optionally deregistering, then watchers, the queue, the SMTP
		/// proxy, the parser loader and the daily timer, and finally disposes every cached web
		/// service wrapper so later calls build new ones.
		/// </summary>
		internal void Stop(bool bDeRegister)
		{
			StopMonitorService(bDeRegister);
			StopWatchers();
			StopSenderThread();
			this.m_smtpProxy.Stop();
			if(m_parserLoader != null)
			{
				m_parserLoader.Unload();
				m_parserLoader = null;
			}
			StopDailyTimer();
			lock(m_mapServices)
			{
				foreach(IXMEFENServiceWrapper service in m_mapServices.Values){service.Dispose();}
				m_mapServices.Clear();
			}
		}
		#endregion
		internal PackageCounts Counts
		{
			get {return m_counts;}
		}

		internal Logger Logger
		{
			get {return m_Logger;}
		}
		
		/// <summary>
		/// Count of sender restarts since the last successful send; it sets the restart delay, and
		/// ping and report calls are skipped while it is non-zero.
		/// </summary>
		private int m_nTries=0;
		private int m_nUnexpectedErrors = 0;
		private bool m_bRegistered=false;
		/// <summary>
		/// Flags that stop a timer callback from running again while its previous run is still in
		/// progress.
		/// </summary>
		private bool m_bReporting = false;
		private bool m_bPinging = false;
		private bool m_bDaily = false;
		private System.ComponentModel.IContainer components;
		private MonitorServiceWrapper m_wsMonitor;
		private System.Collections.ArrayList m_listWatchers;
		/// <summary>
		/// Pending folder path to the WatchConfig of the watch that uses it, filled by
		/// StartWatchers and read by SendPending.
		/// </summary>
		private System.Collections.IDictionary m_mapPendingWatchCfg;
		private PackageQueue m_QueuePackages;
		private System.Threading.Thread m_threadSender ;
		private System.Threading.Timer m_timerPing;
		private System.Threading.Timer m_timerReport;
		private System.Threading.Timer m_timerRestartSender;
		private System.Threading.Timer m_timerDaily;
		private OnsiteConfig m_config=null;
		private EventLog m_serviceLog;
		private ParserLoader m_parserLoader = null;
		private bool m_bInitialised=false;
		private com.welnotia.smtp.SMTPProxy m_smtpProxy;
		private Logger m_Logger;
		/// <summary>
		/// Starts as UNKNOWN, so the first status set always raises ConnectionStatus.
		/// </summary>
		ConnectionStatusEventArgs.Status m_connectionStatus=ConnectionStatusEventArgs.Status.UNKNOWN;
	
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null) 
				{
					components.Dispose();
				}
				if(m_serviceLog != null)
				{
					m_serviceLog.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		#region service flow control
		/// <summary>
		/// Reads the service's ImagePath from the registry to find OnsiteConfig.xml next to the
		/// executable, loads it, sets up the file logger, and checks access to the pending, status
		/// and log folders, plus the SMTP store when interception is on. Any failure stops the
		/// start by rethrowing, after logging non-StartException errors to the event log.
		/// </summary>
		protected override void OnStart(string[] args)
		{
			try
			{
				RegistryKey reg = Registry.LocalMachine.OpenSubKey("SYSTEM\\CurrentControlSet\\Services\\SDX Onsite",false);
				string sImagePath = (string)reg.GetValue("ImagePath");
				char[] chars = {'"'};
				sImagePath = sImagePath.Trim(chars);
				reg.Close();
				
				string sConfig = Path.GetDirectoryName(sImagePath) + "\\OnsiteConfig.xml";
				m_config = new OnsiteConfig(sConfig,
					"SOFTWARE\\SecureDocumentExchange\\onsite");
				
				m_Logger.LogDir = m_config.ServiceConf.PathLog;
				m_Logger.EnableLog = m_config.ServiceConf.ServiceDebug;
				m_Logger.Log(Logger.LogType.INFO_SIMPLE , "Starting service ");

				//check access to directories
				ArrayList list = new ArrayList();
				list.Add(m_config.ServiceConf.PathPending);
				list.Add(m_config.ServiceConf.PathStatus);
				list.Add(m_config.ServiceConf.PathLog);
				if(m_config.SMTPConf.InterceptEnabled)
				{
					list.Add(m_config.SMTPConf.Store);
				}
				foreach(string sDir in list)
				{	
					if(!Utility.TestDirectoryAccess(sDir))
					{
						m_serviceLog.WriteEntry("Directory access denied, service will shutdown, please check the onsite configuration " + sDir,
						EventLogEntryType.Error);
						throw new StartException(
							"Failed to start check directory access ");
					}
				}
				this.Start();
				m_Logger.Log(Logger.LogType.LOG_DETAIL  , "Service started");
			}
			catch(Exception exp)
			{
				if(! (exp is StartException))
				{
					m_serviceLog.WriteEntry("Exception starting\n" + exp.ToString(),EventLogEntryType.Error);
				}
				throw exp;
			}
		}
		/// <summary>
		/// Builds a new parser loader and, if startup had reached the web services, re-registers if
		/// needed and restarts watchers and the sender thread. Errors, including a watcher failure,
		/// are only written to the event log.
		/// </summary>
		protected override void OnContinue()
		{
			try
			{
				m_parserLoader = new ParserLoader();
				if(m_bInitialised)
				{
					if(!m_bRegistered)
					{
						StartMonitorService();
					}
					StartWatchers();
					StartSenderThread();
				}				
			}
			catch(Exception exp)
			{
				m_serviceLog.WriteEntry("Exception resuming\n" + exp.ToString(),EventLogEntryType.Error);
			}
			m_Logger.Log(Logger.LogType.LOG_DETAIL  , "Service continue");
		}
		/// <summary>
		/// Stops watchers, the sender queue and the parser loader; the monitor ping and report
		/// timers and the daily timer keep running while paused.
		/// </summary>
		protected override void OnPause()
		{
			try
			{
				StopWatchers();
				StopSenderThread();
				if(m_parserLoader != null)
				{
					m_parserLoader.Unload();
					m_parserLoader = null;
				}
			}
			catch(Exception exp)
			{
				m_serviceLog.WriteEntry("Exception pausing\n" + exp.ToString(),EventLogEntryType.Error);
			}
			m_Logger.Log(Logger.LogType.LOG_DETAIL  , "Service pause");
		}
		/// <summary>
		/// Treated the same as a stop, including deregistration from the monitor.
		/// </summary>
		protected override void OnShutdown()
		{
			m_Logger.Log(Logger.LogType.LOG_DETAIL  , "Service shutdown");
			OnStop();
		}

		/// <summary>
		/// Stops everything and deregisters from the monitor; an exception is logged so the stop
		/// still completes.
		/// </summary>
		protected override void OnStop()
		{
			try
			{
				Stop(true/*de-register*/);
			}
			catch(Exception exp)
			{
				m_serviceLog.WriteEntry("Exception stopping\n" + exp.ToString(),EventLogEntryType.Error);
			}
			m_Logger.Log(Logger.LogType.LOG_DETAIL  , "Service stopped");
		}
		#endregion service flow control
		/// <summary>
		/// The main entry point for the process
		/// </summary>
		static void Main()
		{
			System.ServiceProcess.ServiceBase[] ServicesToRun;
	
			// Hands a single instance of this service to the service control manager, which then
			// drives OnStart and the other callbacks.
			ServicesToRun = new System.ServiceProcess.ServiceBase[] { new IXMEFENOnsiteService() };

			System.ServiceProcess.ServiceBase.Run(ServicesToRun);
		}
	}
}
