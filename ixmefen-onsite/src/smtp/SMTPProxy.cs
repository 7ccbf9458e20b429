/*
 * Runs an SMTP listener that accepts mail, copies each accepted message into a store directory and
 * queues its path, while a pool of MailHandler threads dequeues paths and passes each parsed
 * message through a fixed chain of SMTPFilter objects. SMTPProxy wires the LumiSoft SMTP_Server
 * events to handlers that check client IPs, senders and recipients against configuration and the
 * web service. It tracks the web service state in m_ConnStatus, which lookups and the service's
 * ConnectionStatus event both update. Start must run before any event or handler uses the service,
 * wrapper or queue.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Mail;
using System.Collections;
using System.ComponentModel;
using LumiSoft.Net;
using LumiSoft.Net.SMTP;
using LumiSoft.Net.SMTP.Server;
using LumiSoft.Net.Mime;
using com.welnotia.config;
using com.welnotia.ixmefen;

namespace com.welnotia.smtp
{
	/// <summary>
	/// Derives from Component so it can sit in a container; the SMTP server and logger are created
	/// inside its own components container, which Dispose releases.
	/// </summary>
	public class SMTPProxy : Component
	{
		private SMTP_Server m_SMTPServer;
		private System.ComponentModel.IContainer components;
		private static string URL_ERROR = "Invalid SDX URL";
		private static string SERVICE_DOWN = "SDX Webservice unavailable at the configured URL";
		private static string USER_ERROR = "Invalid SDX user configured";

		private IXMEFENOnsiteService m_Service;
		private IXMEFENServiceWrapper m_webService;
		/// <summary>
		/// Set by Stop and cleared by Start; while true, OnSMTPStoreEmail refuses every new message
		/// with a temporarily-unavailable error.
		/// </summary>
		private bool m_bClosing = false;
		private Logger m_logger;
		/// <summary>
		/// Starts as DOWN, so mail cannot be stored until Start copies the service status;
		/// successful web service calls set it to CONNECTED and failures to DOWN or URL_ERROR.
		/// </summary>
		private ConnectionStatusEventArgs.Status m_ConnStatus = ConnectionStatusEventArgs.Status.DOWN;
		/// <summary>
		/// Shared by every MailHandler; holds full paths of message files in the store directory.
		/// </summary>
		private SynchronizedQueue m_MailQueue;
		private MailHandler[] m_arrHandlers;

		/// <summary>
		/// Adding itself to the container means disposing the container also disposes this proxy.
		/// </summary>
		public SMTPProxy(System.ComponentModel.IContainer container)
		{
			container.Add(this);
			InitializeComponent();
		}
		public SMTPProxy()
		{
			InitializeComponent();
		}
 
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
 
		/// <summary>
		/// Creates the server and logger inside components and subscribes every server event; Start
		/// later overrides the port, temp path, logging, thread count and message size from
		/// configuration.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.m_SMTPServer = new LumiSoft.Net.SMTP.Server.SMTP_Server(components);
			this.m_logger = new Logger(components);

			this.m_SMTPServer.CommandIdleTimeOut = 60000;
			this.m_SMTPServer.LogCommands = false;
			this.m_SMTPServer.MaxBadCommands = 8;
			this.m_SMTPServer.MaxMessageSize = 1000000;
			this.m_SMTPServer.MaxRecipients = 100;
			this.m_SMTPServer.SessionIdleTimeOut = 80000;
			this.m_SMTPServer.TempPath = "C:\\Documents and Settings\\jsmith\\Local Settings\\Application Data";
			this.m_SMTPServer.SessionLog += new LumiSoft.Net.LogEventHandler(OnSMTPSessionLog);
			this.m_SMTPServer.ValidateMailFrom += new LumiSoft.Net.SMTP.Server.ValidateMailFromHandler(OnSMTPValidateMailFrom);
			this.m_SMTPServer.StoreMessage += new LumiSoft.Net.SMTP.Server.NewMailEventHandler(this.OnSMTPStoreEmail);
			this.m_SMTPServer.SysError += new LumiSoft.Net.ErrorEventHandler(OnSMTPSysError);
			this.m_SMTPServer.AuthUser  += new LumiSoft.Net.SMTP.Server.AuthUserEventHandler(OnSMTPAuthUser);
			this.m_SMTPServer.ValidateMailTo += new LumiSoft.Net.SMTP.Server.ValidateMailToHandler(OnSMTPValidateMailTo);
			this.m_SMTPServer.ValidateMailboxSize +=new LumiSoft.Net.SMTP.Server.ValidateMailboxSize(OnSMTPValidateMailboxSize);
			this.m_SMTPServer.ValidateIPAddress += new LumiSoft.Net.ValidateIPHandler(OnSMTPValidateIP);

			m_logger.EnableLog = true;
			m_logger.Prefix = "SMTPProxy";
		}

		#region Properties

		/// <summary>
		/// Reads through m_Service, so it can only be used after Start has assigned a service.
		/// </summary>
		public OnsiteConfig Config
		{
			get{return m_Service.Config;}
		}
		
		public Logger Log
		{
			get {return m_logger;}
		}
		public IXMEFENServiceWrapper WebService
		{
			get{return m_webService;}
		}	
		public IXMEFENOnsiteService Service
		{
			get{return m_Service;}
		}
		#endregion

		public void Start(IXMEFENOnsiteService service)
		{
			// Start may run again after Stop; the event handler is only added when a different
			// service is passed, so restarting with the same one does not subscribe twice.
			if (m_Service != service)
			{
				service.ConnectionStatus += new IXMEFENOnsiteService.ConnectionStatusEventHandler(OnIXMEFENConnectionEvent);
			}
			m_Service = service;
			m_bClosing = false;
			
			// The wrapper is built once with the first service's credentials and kept on later
			// starts; only its Url is refreshed below.
			if ( m_webService == null)
			{
				m_webService = new IXMEFENServiceWrapper(m_Service.Config.ServiceConf.IXMEFENUser, 
					m_Service.Config.ServiceConf.IXMEFENPassword, true);
			}
			
			m_logger.LogDir = service.Config.ServiceConf.PathLog;
			m_logger.EnableLog = service.Config.SMTPConf.Logging;
			// With interception off only the logger settings are applied: no queue or handlers are
			// created and the server is never enabled here, so a later Stop does nothing.
			if (service.Config.SMTPConf.InterceptEnabled)
			{
				m_logger.Log(Logger.LogType.General, "Starting SMTP");
				IPHostEntry oIp;
				if ( service.Config.SMTPConf.Relay && service.Config.SMTPConf.UseSmartHost)
				{
					// The ports are compared as strings; only when they match is the smart host
					// resolved and its name compared, ignoring case, with this machine's. A match
					// is reported as an error but startup continues.
					if ( Convert.ToString(service.Config.SMTPConf.Port).Equals(Convert.ToString(service.Config.SMTPConf.SmartHostPort)) )
					{
						oIp = System.Net.Dns.Resolve(service.Config.SMTPConf.SmartHost);
						if ( string.Compare(oIp.HostName, System.Net.Dns.GetHostName(), true) == 0 )
						{
							service.LogError("SMTP Relay and SMTP Intercept hosts are the same", null,
								null, null, SmtpMessageType.AlertRecipientBcc );
						}
					}
				}
				
				// The server writes incoming messages into this temp subfolder; OnSMTPStoreEmail
				// copies them one level up into Store, the folder scanned below.
				string sStore = Path.Combine(service.Config.SMTPConf.Store, "temp");
				if (! Directory.Exists(sStore))
				{
					Directory.CreateDirectory(sStore);
				}
				
				m_webService.Url = service.Config.ServiceConf.IXMEFENWebservice;
				m_MailQueue = new SynchronizedQueue();
				// Message files left in Store from an earlier run are queued before any handler
				// starts, so they are processed again; GetFiles searches only the top folder, so
				// temp is not scanned.
				string[] files = Directory.GetFiles(m_Service.Config.SMTPConf.Store, '*' + Core.MSG_FILE_EXT);

				foreach (string s in files)
				{
					m_MailQueue.Enqueue(s);
				}
				
				m_arrHandlers = new MailHandler[service.Config.SMTPConf.Handlers];
				for (int i = 0; i < m_arrHandlers.Length ; i++)
				{
					m_arrHandlers[i] = new MailHandler( this, m_MailQueue, "MailHandler"+i );
					m_arrHandlers[i].Start();
				}
				m_logger.Log(Logger.LogType.General, "Total SMTP Handlers = " + service.Config.SMTPConf.Handlers);
				
				// Takes the current status once; afterwards the ConnectionStatus event and the web
				// service calls keep it up to date.
				m_ConnStatus = m_Service.Status;
				
				#region SMTP Server
				m_SMTPServer.LogCommands = service.Config.SMTPConf.FullLogging;
				m_SMTPServer.Port = service.Config.SMTPConf.Port;
				m_SMTPServer.TempPath = sStore;
				// Replaces the MaxMessageSize set in InitializeComponent.
				m_SMTPServer.MaxMessageSize = 0x1400000;
				m_SMTPServer.EnableLogging = service.Config.SMTPConf.Logging;
				m_SMTPServer.Threads = service.Config.SMTPConf.Connections;
				m_SMTPServer.LogDir = service.Config.ServiceConf.PathLog;
				m_SMTPServer.CertFile = service.Config.SMTPConf.CertFile;
				m_SMTPServer.CertPassword = service.Config.SMTPConf.CertPass;
				m_SMTPServer.CertThumbPrint = service.Config.SMTPConf.CertThumbPrint;
				m_SMTPServer.StartTLS = service.Config.SMTPConf.StartTLS;

				m_SMTPServer.Enabled = true;

				if (m_SMTPServer.Enabled)
					Utility.Log("SMTP server started");

				#endregion
			}
		}
		
		/// <summary>
		/// Acts only when the listener is enabled, which takes a Start with interception on, so
		/// m_MailQueue exists here. m_bClosing is set first so a store event still running refuses
		/// its message; handler threads leave their loop only when Dequeue returns null.
		/// </summary>
		public void Stop()
		{
			if (m_SMTPServer != null && m_SMTPServer.Enabled)
			{
				m_bClosing = true;
				m_SMTPServer.Enabled = false;
				m_logger.Log(Logger.LogType.General, "Stop listening for SMTP on " + m_Service.Config.SMTPConf.Port);
				m_MailQueue.Stop();
			}
		}
		/// <summary>
		/// Logs the error against the mail's From address, then sends an "Undeliverable:" notice
		/// with the original subject to that sender, passing along the id LogError returned.
		/// </summary>
		internal void BounceMail( string sMsg, Exception exp, SMTPMail mail, SmtpMessageType type)
		{
			string sLogId = m_Service.LogError(sMsg, exp, mail.Parser.From,
				m_webService.Url, type, false);
			Config.SendSMTPMail("Undeliverable: " + mail.Parser.Subject, mail.Parser.From,
				WebService.Url, type, sLogId);
		}

		#region Events

		private void OnIXMEFENConnectionEvent(object sender, ConnectionStatusEventArgs evt)
		{
			m_ConnStatus = evt.ConnectStatus;
		}
		
		/// <summary>
		/// Keeps a message only while connected and not closing; otherwise ThrowUnavailable raises
		/// TemporarilyUnavailableException out of this handler to the server.
		/// </summary>
		private void OnSMTPStoreEmail(object sender, LumiSoft.Net.SMTP.Server.NewMail_EventArgs evt)
		{
			if (m_ConnStatus == ConnectionStatusEventArgs.Status.CONNECTED && ! m_bClosing )
			{
				if (m_Service.Config.SMTPConf.Drop == false)
				{
					FileInfo file = evt.TempFile;
					string sDest = Path.Combine(m_Service.Config.SMTPConf.Store, file.Name);
					// The temp file is copied under the same name; File.Copy throws if a file of
					// that name already exists in Store.
					File.Copy(file.FullName, sDest);
					m_MailQueue.Enqueue(sDest);
					m_logger.Log(Logger.LogType.Debug, "Queued Mail " + sDest);
				}
				else
				{
					// With Drop set the message is still accepted from the client but only logged,
					// never queued.
					m_logger.Log( Logger.LogType.Debug, "Dropped Mail " + evt.TempFile);
				}
			}
			else
			{
				ThrowUnavailable(m_ConnStatus, null);
			}
		}
		
		private void OnSMTPSysError(object sender, LumiSoft.Net.Error_EventArgs evt)
		{
			m_Service.LogError("SMTP System error " + evt.Exception.Message, evt.Exception,
				null, m_webService.Url, SmtpMessageType.AlertRecipientBcc );
		}

		/// <summary>
		/// With no filters configured evt.Validated is left unchanged. Each entry matches either a
		/// range or one exact address.
		/// </summary>
		private void OnSMTPValidateIP(object sender, LumiSoft.Net.ValidateIP_EventArgs evt)
		{
			ArrayList filters = Config.SMTPConf.IPFilters;
			if (filters.Count > 0)
			{
				// IPAddress.Parse throws a FormatException if the connected address cannot be
				// parsed.
				IPAddress oAddress = IPAddress.Parse(evt.ConnectedIP);

				bool bMatch = false;

				foreach (IPRange range in filters)
				{
					if (range.Range)
					{
						if (range.InRange(oAddress))
						{
							bMatch = true;
							break;
						}
					}
					else
					{
						if (oAddress.Equals(range.Address))
						{
							bMatch = true;
							break;
						}
					}
				}
				// Equivalent to bMatch == AllowFiltered: AllowFiltered makes the list an allow
				// list, otherwise a deny list. Example: with AllowFiltered false, a listed address
				// gives bMatch true and is refused, an unlisted one is allowed.
				evt.Validated = ( bMatch && (Config.SMTPConf.AllowFiltered)
					|| ! bMatch && (! Config.SMTPConf.AllowFiltered) );

				m_logger.Log(Logger.LogType.Debug, "Connection from " + evt.ConnectedIP 
					+ ( evt.Validated ? " Allowed" : " Refused"));

			}
		}

		private void OnSMTPValidateMailboxSize(object sender, LumiSoft.Net.SMTP.Server.ValidateMailboxSize_EventArgs evt)
		{
			evt.IsValid = true;
		}

		/// <summary>
		/// When only registered users may send, the sender is accepted only if the web service
		/// reply starts with WS_RESULT_YES; any reply at all shows the service is reachable, so the
		/// status becomes CONNECTED.
		/// </summary>
		private void OnSMTPValidateMailFrom(object sender, LumiSoft.Net.SMTP.Server.ValidateSender_EventArgs evt)
		{
			try
			{
				if (Config.SMTPConf.IXMEFENUsersOnly)
				{
					String sResult = m_webService.IsRegisteredUser(evt.MailFrom);
					evt.Validated = sResult.StartsWith(Constants.WS_RESULT_YES);
					if ( ! evt.Validated )
					{
						m_logger.Log(Logger.LogType.Debug, "Mail from, " + evt.MailFrom + ", "  + sResult);
					}
					m_ConnStatus = ConnectionStatusEventArgs.Status.CONNECTED;
				}
				else
				{
					evt.Validated = true;
				}
			}
			catch (Exception e)
			{
				// HandleWebserviceException always throws, so a failed lookup reaches the server
				// as an exception rather than a validation result.
				HandleWebserviceException(e, null);
			}
		}
		
		private void OnSMTPValidateMailTo(object sender, LumiSoft.Net.SMTP.Server.ValidateRecipient_EventArgs evt)
		{
			try 
			{
				// Recipients are looked up only when neither relay nor confidential-only mode is
				// on; in those modes every recipient is accepted here and the filters decide
				// routing later.
				if ( ! m_Service.Config.SMTPConf.Relay && ! m_Service.Config.SMTPConf.IXMEFENConfidentialOnly )
				{
					string sResult = m_webService.IsRegisteredUser(evt.MailTo);
					evt.Validated = sResult.StartsWith(Constants.WS_RESULT_YES);
					
					if (! evt.Validated)
					{
						m_logger.Log(Logger.LogType.General, "RCPT command, invalid Recipient " +  sResult);
					}
					m_ConnStatus = ConnectionStatusEventArgs.Status.CONNECTED;
				}
				else
				{
					evt.Validated = true;
				}
			}
			catch (Exception e)
			{
				HandleWebserviceException(e, null);
			}
		}
		
		private void OnSMTPSessionLog(object sender, LumiSoft.Net.Log_EventArgs evt)
		{
		}
		
		private void OnSMTPAuthUser(object sender, LumiSoft.Net.SMTP.Server.AuthUser_EventArgs evt)
		{
			evt.Validated = true;
		}

		#endregion
		/// <summary>
		/// On success sResponse carries the raw reply and the result is true only if it starts with
		/// WS_RESULT_YES. A failed call never returns false: HandleWebserviceException always
		/// throws.
		/// </summary>
		public bool AreIXMEFENRecipients(string[] arrRecipients, string sFrom, out string sResponse)
		{
			// Gives the out parameter a value before the call that may fail.
			sResponse = Constants.WS_RESULT_NO;			
			try 
			{
				sResponse = m_webService.AreRegisteredUsersEx(arrRecipients, sFrom, null);
				m_logger.Log(Logger.LogType.Debug, "Are registered " + sResponse);
				m_ConnStatus = ConnectionStatusEventArgs.Status.CONNECTED;
			}
			catch (Exception e)
			{
				HandleWebserviceException(e, sFrom);
			}
			return sResponse.StartsWith(Constants.WS_RESULT_YES);
		}

		#region Helper Methods
		/// <summary>
		/// Never returns. A UriFormatException sets URL_ERROR and a WebException or SoapException
		/// sets DOWN, each logged with an alert to the sender and raised as
		/// TemporarilyUnavailableException; because ThrowUnavailable throws, any other exception is
		/// only logged as an alarm and rethrown.
		/// </summary>
		private void HandleWebserviceException(Exception exp, string sFrom)
		{
			m_logger.Log(Logger.LogType.Alarm, exp.ToString());
			if (exp is System.UriFormatException)
			{
				m_Service.LogError("Error sending to SDX ", exp, sFrom,
					m_webService.Url, SmtpMessageType.AlertSender );
				m_ConnStatus = ConnectionStatusEventArgs.Status.URL_ERROR;
				ThrowUnavailable(m_ConnStatus, exp);
			}
			if (exp is System.Net.WebException || exp is System.Web.Services.Protocols.SoapException)
			{
				m_Service.LogError("Error sending to SDX ", exp, sFrom, 
					m_webService.Url, SmtpMessageType.AlertSender );
				m_ConnStatus = ConnectionStatusEventArgs.Status.DOWN;
				ThrowUnavailable(m_ConnStatus, exp);
			}
			throw exp;
		}
		
		/// <summary>
		/// Always throws; exp, which may be null, becomes the inner exception. Any status not
		/// listed, including CONNECTED, gets the service-down message.
		/// </summary>
		private void ThrowUnavailable(ConnectionStatusEventArgs.Status status, Exception exp)
		{
			switch ( status )
			{
				case ConnectionStatusEventArgs.Status.DOWN:
					throw new LumiSoft.Net.SMTP.TemporarilyUnavailableException(SERVICE_DOWN, exp);
				case ConnectionStatusEventArgs.Status.URL_ERROR:
					throw new LumiSoft.Net.SMTP.TemporarilyUnavailableException(URL_ERROR, exp);
				case ConnectionStatusEventArgs.Status.USER_ERROR:
					throw new LumiSoft.Net.SMTP.TemporarilyUnavailableException(USER_ERROR, exp);
				default:
					throw new LumiSoft.Net.SMTP.TemporarilyUnavailableException(SERVICE_DOWN, exp);
			}
		}
		#endregion
	}
	
	/// <summary>
	/// Wraps one worker thread; several instances share the proxy's single queue.
	/// </summary>
	public class MailHandler
	{
		private SMTPProxy m_proxy;
		private System.Threading.Thread m_ProcessThread;
		private SynchronizedQueue m_queue;
		
		
		private SMTPFilter[] m_arrFilters;
		private SMTPFilter m_FilterSendToIXMEFEN;
		private SMTPFilter m_FilterRelay;
		/// <summary>
		/// Each handler builds its own filters. The chain runs inbound relay, save to watch, send
		/// to IXMEFEN, outbound relay; the last two are also kept in fields so a relay or ixmefen
		/// result from any filter can be sent straight to them.
		/// </summary>
		public MailHandler(SMTPProxy proxy, SynchronizedQueue queue, string sName)
		{
			m_proxy = proxy;
			m_queue = queue;
			m_FilterSendToIXMEFEN = new SMTPFilterSendToIXMEFEN(m_proxy);
			m_FilterRelay = new SMTPFilterRelayOutbound(m_proxy);
			m_arrFilters = new SMTPFilter[4];
			m_arrFilters[0] = new SMTPFilterRelayInbound(m_proxy);
			m_arrFilters[1] = new SMTPFilterSaveToWatch(m_proxy);
			m_arrFilters[2] = m_FilterSendToIXMEFEN;
			m_arrFilters[3] = m_FilterRelay;

			m_ProcessThread = new System.Threading.Thread( 
				new System.Threading.ThreadStart(ProcessQueueLoop) );
			m_ProcessThread.Name = sName;
		}
		
		public void Start()
		{
			m_ProcessThread.Start();
		}

		/// <summary>
		/// Runs until Dequeue returns null, which ends the thread.
		/// </summary>
		private void ProcessQueueLoop()
		{
			string sMail = (string)m_queue.Dequeue();
			while (sMail != null)
			{
				m_proxy.Log.Log(Logger.LogType.Debug, "Processing Mail " + sMail);
				HandleMail(sMail);
				sMail = (string)m_queue.Dequeue();
			}
		}

		/// <summary>
		/// Reads the whole file, parses it and offers it to each filter in order: pass moves on,
		/// relay or ixmefen is replaced by the outbound relay or send filter's result, handled or
		/// reject stops the chain. Example: save to watch returns pass, send to IXMEFEN returns
		/// relay, the relay filter returns handled, so the loop ends at the third filter.
		/// </summary>
		private void HandleMail(string sMail)
		{
			byte[] buf = null;
			FileInfo oInfo = new FileInfo(sMail);
			SMTPMail mail = null;
			try
			{
				using (FileStream stream=new FileStream(sMail,FileMode.Open,FileAccess.Read,FileShare.Read))
				{
					buf = new byte[oInfo.Length];
					stream.Read(buf, 0, buf.Length);
					stream.Close();
				}
				MimeParser oParser = new MimeParser(buf);

				mail = new SMTPMail(sMail, oParser);
				// Starts as pass so that mail every filter passes is treated as unhandled after
				// the loop.
				SMTPAction oAction = SMTPAction.pass;
				foreach (SMTPFilter oFilter in m_arrFilters)
				{
					oAction = oFilter.HandleMail(mail);
					switch ( oAction )
					{
						case SMTPAction.relay:
							m_proxy.Log.Log(Logger.LogType.Debug, 
								"SMTP Passed to Relay by " + oFilter.Name);
							oAction = m_FilterRelay.HandleMail(mail);
							break;
						case SMTPAction.ixmefen:
							m_proxy.Log.Log(Logger.LogType.Debug,
								"SMTP Passed to IXMEFEN by " + oFilter.Name);
							oAction = m_FilterSendToIXMEFEN.HandleMail(mail);
							break;
						default:
							break;
					}
					if (oAction == SMTPAction.reject)
					{
						m_proxy.Log.Log(Logger.LogType.Debug, oParser.From 
							+ " Rejected by " + oFilter.Name);
						//No bounce, error already sent in handler
						break;
					}
					if (oAction == SMTPAction.handled)
					{
						m_proxy.Log.Log(Logger.LogType.Debug, oParser.From 
							+ " Handled by " + oFilter.Name);
						break;
					}
				}
				//Nothing happened
				if (oAction != SMTPAction.handled && oAction != SMTPAction.reject)
				{
					m_proxy.Log.Log(Logger.LogType.Alarm, oParser.From 
						+ " Don't know what to do with this mail");
					m_proxy.BounceMail("Sorry not enough routing information in your email ", 
						null, mail, SmtpMessageType.AlertRecipientBcc);
					File.Delete(sMail);
				}
			}
			catch (Exception e)
			{
				// A file that cannot be read or parsed has no sender to bounce to, so it is only
				// reported and stays in the store.
				if (mail == null)
				{
					m_proxy.Service.LogError("SMTP SDX proxy could not read " + sMail, e, null,
						m_proxy.WebService.Url, SmtpMessageType.AlertRecipientBcc);
				}
				else
				{
					// Once the mail has parsed, an error bounces it to its sender and deletes the
					// file, so it is not queued again on the next Start.
					m_proxy.BounceMail("SMTP SDX proxy error " + e.Message, 
						e, mail, SmtpMessageType.AlertRecipientBcc);
					File.Delete(sMail);
				}
			}
		}
	}
	
	/// <summary>
	/// Relays mail whose ReceivedFrom matches an entry in InboundSources, ignoring case, through
	/// the base class's Relay, always via the inbound destination with the client TLS and
	/// certificate settings; all other mail passes.
	/// </summary>
	class SMTPFilterRelayInbound : SMTPFilterRelay
	{
		internal SMTPFilterRelayInbound(SMTPProxy proxy) : base(proxy)
		{
		}
		
		internal override string Name
		{
			get {return "InboundRelay";}
		}
		
		internal override SMTPAction HandleMail(SMTPMail mail)
		{
			SMTPAction oAction = SMTPAction.pass;
			if (Proxy.Config.SMTPConf.InboundRelay)
			{
				string sFrom = mail.Parser.ReceivedFrom;
				foreach (string s in Proxy.Config.SMTPConf.InboundSources)
				{
					if (string.Compare(s, sFrom, true) == 0)
					{
						oAction = Relay(mail);
						break;
					}
				}
			}
			return oAction;
		}
		
		internal override string SmartHost
		{
			get {return Proxy.Config.SMTPConf.InboundDestination;}
		}
		
		internal override int SmartHostPort
		{
			get {return Proxy.Config.SMTPConf.InboundDestinationPort;}
		}
		
		/// <summary>
		/// Returns null; this filter always uses its smart host.
		/// </summary>
		internal override ArrayList DNS
		{
			get {return null;}
		}
		
		internal override bool UseSmartHost
		{
			get {return true;}
		}
			
		internal override	SMTPOptionTLS TLSOption
		{
			get {return Proxy.Config.SMTPConf.ClientTLS;}
		}
			
		internal override string CertificateStore
		{
			get {return Proxy.Config.SMTPConf.ClientCertFile;}
		}
			
		internal override string CertificateStorePassword
		{
			get { return Proxy.Config.SMTPConf.ClientCertPass;}
		}
			
		internal override byte[] CertificateThumb
		{
			get { return Proxy.Config.SMTPConf.ClientCertThumbPrint;}
		}
	}
	
	/// <summary>
	/// For mail from an address in SaveToWatchFrom, writes every attachment into the SaveToWatch
	/// folder and reports handled, or bounces mail without attachments and reports reject; either
	/// way the message file is deleted. Other mail, or any mail with the feature off, passes.
	/// </summary>
	class SMTPFilterSaveToWatch : SMTPFilter
	{
		internal SMTPFilterSaveToWatch(SMTPProxy proxy) : base(proxy)
		{
		}
		
		internal override string Name
		{
			get {return "Save to Watch";}
		}
		
		internal override SMTPAction HandleMail(SMTPMail mail)
		{
			SMTPAction oAction = SMTPAction.pass;
			if (Proxy.Config.SMTPConf.SaveToWatchEnabled)
			{
				foreach (string s in Proxy.Config.SMTPConf.SaveToWatchFrom)
				{
					if (string.Compare(s, mail.Parser.From, true) == 0)
					{
						DirectoryInfo oDir = new DirectoryInfo(
							Proxy.Config.SMTPConf.SaveToWatch);

						if (! oDir.Exists)
						{
							oDir.Create();
						}
						if (mail.Parser.Attachments.Length > 0)
						{
							foreach (MimeEntry entry in mail.Parser.Attachments)
							{
								// GetFileName drops any folder part of the attachment name, so
								// files land directly in the watch folder.
								string sBaseName = Path.GetFileName(entry.FileName);
								string sFile = Path.Combine(oDir.FullName, sBaseName);
								
								int i = 0;
								// Clashes are avoided with a counter prefix: if report.pdf exists,
								// 1report.pdf is tried, then 2report.pdf, and so on.
								while (File.Exists(sFile))
								{
									i++;
									string sName = i + sBaseName;
									sFile = Path.Combine(oDir.FullName, sName);
								}
								using (FileStream stream = File.Create(sFile, Core.FILE_BUFF_SIZE))
								{
									stream.Write(entry.Data, 0, entry.Data.Length);
								}
								Proxy.Log.Log(Logger.LogType.Debug, "Saved to watch " + sFile);
							}
							oAction = SMTPAction.handled;
						}
						else
						{
							Proxy.BounceMail("No attachments in mail save to watch",
								null,	mail,	SmtpMessageType.AlertRecipientBcc);
							oAction = SMTPAction.reject;
						}
						// Deleted after either outcome; the break stops checking further sender
						// addresses.
						File.Delete(mail.MsgFile);
						break;
					}
				}
			}
			return oAction;
		}
	}
}
