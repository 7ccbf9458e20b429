/*
 * Runs a window that edits a service's XML configuration and lets the user start, stop, pause or
 * restart that service through the Windows service manager. Closing to the tray works by hiding
 * the form on minimize. The constructor checks whether the service is installed, takes the config
 * path from the service's registry ImagePath, loads an OnsiteConfig and fills the watch list and
 * SMTP tabs from it. Watch edits go from control handlers into SaveCurrentWatch, which writes the
 * selected WatchConfig back into m_cfg. SMTP handlers instead write each control straight into
 * m_cfg.SMTPConf. SaveConfig checks every watch and then the SMTP settings before writing the file
 * and offering a restart, and the flags m_bSelectionChanging, m_bSavingWatch and m_bInitSMTP keep
 * handlers raised by code-driven control changes from writing back early.
 */
using System;
using System.ServiceProcess;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using com.welnotia.config;
using com.welnotia.controls;
using Microsoft.Win32;
using System.IO;
using System.Text;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Net.Sockets;
using System.Net;
using com.welnotia.SingleInstance;

namespace com.welnotia.ixmefen.OnsiteController
{
	/// <summary>
	/// Holds one OnsiteConfig for its whole life. Every handler below reads and writes that same
	/// object, and this form writes it to disk only inside SaveConfig.
	/// </summary>
	public class MainForm : System.Windows.Forms.Form
	{
		#region Fields
		private System.ComponentModel.IContainer components;
		/// <summary>
		/// This is bound to the service by name in InitializeComponent. The form reads its Status
		/// only when m_bServiceInstalled is true and m_bNoServiceManager is false, so every
		/// service-control path checks those two flags before touching it.
		/// </summary>
		private System.ServiceProcess.ServiceController m_SrvCtrlOnsite;
		private System.Windows.Forms.ToolBar m_ToolBar;
		private System.Windows.Forms.ToolBarButton m_tbStart;
		private System.Windows.Forms.ToolBarButton m_tbStop;
		private System.Windows.Forms.ToolBarButton m_tbPause;
		private System.Windows.Forms.ToolBarButton m_tbRestart;
		private System.Windows.Forms.StatusBar m_statusBar;
		private System.Windows.Forms.CheckBox m_cbUser;
		private System.Windows.Forms.StatusBarPanel m_statusPanelService;
		private System.Windows.Forms.StatusBarPanel m_statusPanelEvent;
		private System.Windows.Forms.ImageList m_tbImages;
		private System.Windows.Forms.GroupBox m_grpWatch;
		private System.Windows.Forms.Button m_btnAddWatch;
		private System.Windows.Forms.Button m_btnRemoveWatch;
		private System.Windows.Forms.ListBox m_listWatches;
		private System.Windows.Forms.ToolBarButton m_btnConfig;
		private System.Windows.Forms.Button m_btnSave;
		private System.Windows.Forms.Button m_btnExit;
		private System.Windows.Forms.NotifyIcon m_icontray;
		private System.Windows.Forms.Button m_btnBrowse;
		private System.Windows.Forms.CheckBox m_cbEnabled;
		private System.Windows.Forms.TextBox m_txtPath;
		private System.Windows.Forms.FolderBrowserDialog m_folderBrowser;
		private System.Windows.Forms.TextBox m_txtNewFilter;
		private System.Windows.Forms.Button m_btnRemoveFilter;
		private System.Windows.Forms.ListBox m_listBoxFilters;
		private System.Windows.Forms.Button m_btnAddFilter;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Button m_btnImpersonate;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.TextBox m_txtUsername;
		private System.Windows.Forms.TextBox m_txtPasswd;
		private System.Windows.Forms.TabControl m_tabCtrlWatch;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.CheckBox m_cbFilterField;
		private System.Windows.Forms.TextBox m_txtFieldValue;
		private System.Windows.Forms.RadioButton m_radioNotequal;
		private System.Windows.Forms.RadioButton m_radioEquals;
		private System.Windows.Forms.ComboBox m_cmbFieldToMatch;
		private System.Windows.Forms.TextBox m_txtFilteredFolder;
		private System.Windows.Forms.Button m_btnBrowseFilterFolder;
		private System.Windows.Forms.TabPage m_tabBasic;
		private System.Windows.Forms.TabPage m_tabUser;
		private System.Windows.Forms.TabPage m_tabFilterField;
		private System.Windows.Forms.TabPage m_tabUrl;
		private URLSelector m_urlSelector;
		private System.Windows.Forms.CheckBox m_cbAlternateURL;
		private System.Windows.Forms.RadioButton m_radioContains;
		private System.Windows.Forms.GroupBox groupBox2;
		private System.Windows.Forms.TabControl m_tabctrlMain;
		private System.Windows.Forms.TabPage m_tabWatches;
		private System.Windows.Forms.TabPage m_tabSMTP;
		private System.Windows.Forms.TabPage m_tabFilterToWatch;
		private System.Windows.Forms.Label label9;
		private System.Windows.Forms.Label label10;
		private System.Windows.Forms.TabPage m_tabRelaySettings;
		private System.Windows.Forms.TextBox m_txtSmartHost; 
		private System.Windows.Forms.CheckBox m_cbEnableSMTP;
		private System.Windows.Forms.CheckBox m_cbEnableRelay;
		private System.Windows.Forms.TabControl m_tabCtrlSMTPRelay;
		private System.Windows.Forms.Label lblPort;
		private System.Windows.Forms.CheckBox m_cbSaveToWatch;
		private System.Windows.Forms.ComboBox m_cmbSaveToWatch;
		private ListEditor m_lstEditDNS;
		private ListEditor m_lstEditSaveToWatchFrom;
		private NumericTextBox m_txtSmtpPort;
		private RadioButton m_radIXMEFENAll;
		private CheckBox m_cbIXMEFENConfid;
		private GroupBox m_grpSendToIXMEFEN;
		private ToolBarButton m_btnPrintDist;
		private Label label7;
		private Label label8;
		private GroupBox groupBox3;
		private RadioButton m_radSMTPUseDNS;
		private NumericTextBox m_txtSmartHostPort;
		private RadioButton m_radSMTPUseSmartHost;
		private GroupBox m_grpSmartHost;
		private ToolBarButton m_btnAbout;
		private CheckBox m_cbIXMEFENSubject;
		private RadioButton m_radMailContains;
		private GroupBox m_grpMailIs;
		private CheckBox m_cbDCXusers;
		private CheckBox m_cbEnhanced;
		private TabPage m_tabInbound;
		private ListEditor m_listServersInbound;
		private TextBox m_txtInboundHost;
		private Label label11;
		private Label label12;
		private NumericTextBox m_InboundPort;
		private GroupBox grpInboundSrv;
		private GroupBox grpInboundDest;
		private CheckBox m_cbInbound;
		
		private const string TRIGGER_FILTER = 
			"The filter must identify the control/trigger file only so if the control file is 12345.wbc and the loan file 12345.pcl the filter must contain .wbc and NOT .pcl\n" +
			"If more than one file is to be sent per trigger file then the package delimiter must be setup accordingly\n" +
			"eg. To send 12345_a.pcl and 12345_b.pcl, the package name delimiter is _";
		private const string COVERPAGE_FILTER = 
			"The filters must identify the extension of the file containing a coverpage to be sent.\n" +
			"For Example:\n" +
			"If the files are 12345.prn and 7673.pcl then the filter must be .prn and .pcl";

		/// <summary>
		/// This is created once in the constructor. Its ServiceConf.Watches list is kept in the
		/// same order as m_listWatches.Items, and both hold the same WatchConfig objects, so an
		/// index into one is an index into the other.
		/// </summary>
		private com.welnotia.config.OnsiteConfig m_cfg;
		/// <summary>
		/// This is true while controls are being filled from code, so their change handlers do not
		/// save into the current watch.
		/// </summary>
		private bool m_bSelectionChanging;
		/// <summary>
		/// -1 means no watch is loaded in the editor, so WatchModified reports false and
		/// SaveCurrentWatch writes nothing.
		/// </summary>
		private int m_idxCurrentWatch = -1;
		/// <summary>
		/// This is set by edits that have no Modified flag of their own, such as filter list
		/// changes and the Enable box. Only PopulateWatch clears it, when it loads a watch, not
		/// SaveCurrentWatch, so once it is set every later WatchModified call for that watch
		/// returns true.
		/// </summary>
		private bool m_bWatchModified;
		/// <summary>
		/// This is true while SaveCurrentWatch writes into the list. It makes WatchModified return
		/// false and makes m_listWatches_SelectedIndexChanged return at once, so replacing a list
		/// item during a save does not reload the editor.
		/// </summary>
		private bool m_bSavingWatch;
		/// <summary>
		/// This is the wait, in seconds, for each start, stop or pause to reach its target state.
		/// </summary>
		private static int STATUS_WAIT_TIMEOUT_SECS = 30;
		/// <summary>
		/// Path of config.xml in the PD3 service executable's folder. It is set only when that
		/// executable exists, which is also when the two PD3 toolbar buttons are made visible, so
		/// both dialogs that take this path always get a value.
		/// </summary>
		private string m_sPDConfig;
		/// <summary>
		/// Field names read from the sample file. EnableFilterSettings rebuilds it and
		/// FilterFieldChanged reads it.
		/// </summary>
		private CaseInsensitiveHashtable m_hashFields = new CaseInsensitiveHashtable();
		/// <summary>
		/// True when the service manager lists a service with this exact, case-sensitive name.
		/// Without a service manager it is true when the service's registry key exists. When it is
		/// false the whole toolbar is disabled at the end of the constructor.
		/// </summary>
		private bool m_bServiceInstalled;
		/// <summary>
		/// Set only when GetServices throws NotImplementedException. In that case the service
		/// counts as installed or not by registry alone, and SetServiceStatus, ConfigureService and
		/// SaveConfig never query the controller.
		/// </summary>
		private bool m_bNoServiceManager;
		private ToolBarButton m_btnPDUsers;
		#endregion
		/// <summary>
		/// The order of steps matters. Service detection decides the config path, the path must be
		/// known before OnsiteConfig is built, and every step after that reads m_cfg.
		/// </summary>
		public MainForm()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			// Both Print Distributor buttons stay hidden unless that service's executable is found
			// further down.
			m_btnPrintDist.Enabled = false;
			m_btnPrintDist.Visible = false;

            m_btnPDUsers.Enabled = false;
            m_btnPDUsers.Visible = false;

            //see if the service is installed
			try
			{
            // The name test below is an exact, case-sensitive match. The loop keeps going after a
            // match, which only sets the flag again.
            ServiceController[] services  = ServiceController.GetServices();
            foreach ( ServiceController srv in services )
				if ( srv.ServiceName.Equals( "SDX Onsite" ) )
					m_bServiceInstalled = true;
			}
			catch ( NotImplementedException )
			{
				// A host without the Windows service manager (Mono): the service counts as installed
				// when its registry entry exists, and no service control call is made.
				m_bNoServiceManager = true;
				RegistryKey srvKey = Registry.LocalMachine.OpenSubKey(
					@"SYSTEM\CurrentControlSet\Services\SDX Onsite", false );
				m_bServiceInstalled = srvKey != null;
				if ( srvKey != null )
					srvKey.Close();
			}

			// When the service is not installed, the config path stays a bare file name with no
			// directory part.
			string sCfgPath = "OnsiteConfig.xml";
			if ( m_bServiceInstalled )
			{
				if ( m_bNoServiceManager )
				{
					// Without a service manager the buttons cannot act, so all four are disabled
					// even though the service counts as installed.
					m_tbStart.Enabled = false;
					m_tbStop.Enabled = false;
					m_tbPause.Enabled = false;
					m_tbRestart.Enabled = false;
				}
				else
					DisplayBasedOnStatus( m_SrvCtrlOnsite.Status );

				RegistryKey srvKey = Registry.LocalMachine.OpenSubKey(
					@"SYSTEM\CurrentControlSet\Services\SDX Onsite", false );
				string imageName = (string)srvKey.GetValue( "ImagePath" );
				// ImagePath may be quoted. The quotes are trimmed so GetDirectoryName gets a plain
				// path: "\"C:\\X\\svc.exe\"" gives "C:\\X\\OnsiteConfig.xml".
				imageName = imageName.Trim( new char[]{'\"'} );
				srvKey.Close();
				sCfgPath = Path.GetDirectoryName(imageName) + "\\OnsiteConfig.xml";
			}
			m_cfg = new OnsiteConfig( sCfgPath, "SOFTWARE\\SecureDocumentExchange\\onsite" );
			ArrayList watches = m_cfg.ServiceConf.Watches;
			foreach ( WatchConfig w in watches )
				m_listWatches.Items.Add( w );
			// Nothing is selected at start, so the editor opens cleared and its inputs disabled
			// until a watch is picked.
			PopulateWatch( null );

			// This runs before any watch is loaded. It fills the field combo from the sample file
			// named in the config, if that file exists.
			EnableFilterSettings();
			PopulateSMTP();

			if ( m_bServiceInstalled )
			{
				// Event log entries are only followed when the service is installed. Otherwise the
				// event panel keeps its initial text.
				EventLog evt = Utility.GetEventLog();
				evt.EnableRaisingEvents = true;
				evt.EntryWritten += new System.Diagnostics.EntryWrittenEventHandler( LogEventWritten );
			}

			m_tabCtrlWatch.SelectedTab = m_tabBasic;
			try
			{
				string sPD3ServiceKey = "SYSTEM\\CurrentControlSet\\Services\\Print Distributor 3";
				RegistryKey key = Registry.LocalMachine.OpenSubKey( sPD3ServiceKey, false );
				if ( key != null )
				{
					string imageName = (string)key.GetValue( "ImagePath" );
					// Doubled backslashes in the registry path are collapsed before the file
					// check. Any failure in this block leaves the Print Distributor buttons
					// hidden.
					imageName = imageName.Replace("\\\\", "\\");
					imageName = imageName.Trim( new char[]{'\"'} );
					FileInfo f = new FileInfo( imageName );
					if ( f.Exists )
					{
						// config.xml is taken from the executable's own folder. The PD3 dialog and
						// the print-to-watch user dialog both receive this path.
						m_sPDConfig = Path.Combine( f.DirectoryName, "config.xml" );
						m_btnPrintDist.Enabled = true;
						m_btnPrintDist.Visible = true;
                        m_btnPDUsers.Enabled = true;
                        m_btnPDUsers.Visible = true;
					}
				}
			}
			catch(System.Exception){}
			// Disabling the whole toolbar also blocks Configure, About and the PD3 buttons, not
			// just the service buttons.
			if ( !m_bServiceInstalled )
				m_ToolBar.Enabled = false;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if ( components != null )
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
			this.m_SrvCtrlOnsite = new System.ServiceProcess.ServiceController();
			this.m_ToolBar = new System.Windows.Forms.ToolBar();
			this.m_tbStart = new System.Windows.Forms.ToolBarButton();
			this.m_tbStop = new System.Windows.Forms.ToolBarButton();
			this.m_tbPause = new System.Windows.Forms.ToolBarButton();
			this.m_tbRestart = new System.Windows.Forms.ToolBarButton();
			this.m_btnConfig = new System.Windows.Forms.ToolBarButton();
			this.m_btnPrintDist = new System.Windows.Forms.ToolBarButton();
			this.m_btnPDUsers = new System.Windows.Forms.ToolBarButton();
			this.m_btnAbout = new System.Windows.Forms.ToolBarButton();
			this.m_tbImages = new System.Windows.Forms.ImageList(this.components);
			this.m_statusBar = new System.Windows.Forms.StatusBar();
			this.m_statusPanelService = new System.Windows.Forms.StatusBarPanel();
			this.m_statusPanelEvent = new System.Windows.Forms.StatusBarPanel();
			this.m_grpWatch = new System.Windows.Forms.GroupBox();
			this.m_listWatches = new System.Windows.Forms.ListBox();
			this.m_btnAddWatch = new System.Windows.Forms.Button();
			this.m_btnRemoveWatch = new System.Windows.Forms.Button();
			this.m_btnSave = new System.Windows.Forms.Button();
			this.m_btnExit = new System.Windows.Forms.Button();
			this.m_icontray = new System.Windows.Forms.NotifyIcon(this.components);
			this.m_cbEnabled = new System.Windows.Forms.CheckBox();
			this.m_txtPath = new System.Windows.Forms.TextBox();
			this.m_folderBrowser = new System.Windows.Forms.FolderBrowserDialog();
			this.m_cbUser = new System.Windows.Forms.CheckBox();
			this.m_txtPasswd = new System.Windows.Forms.TextBox();
			this.m_txtUsername = new System.Windows.Forms.TextBox();
			this.label3 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.m_btnImpersonate = new System.Windows.Forms.Button();
			this.label1 = new System.Windows.Forms.Label();
			this.m_listBoxFilters = new System.Windows.Forms.ListBox();
			this.m_txtNewFilter = new System.Windows.Forms.TextBox();
			this.m_tabCtrlWatch = new System.Windows.Forms.TabControl();
			this.m_tabBasic = new System.Windows.Forms.TabPage();
			this.m_cbEnhanced = new System.Windows.Forms.CheckBox();
			this.m_tabUser = new System.Windows.Forms.TabPage();
			this.m_tabFilterField = new System.Windows.Forms.TabPage();
			this.m_radioContains = new System.Windows.Forms.RadioButton();
			this.label6 = new System.Windows.Forms.Label();
			this.m_txtFilteredFolder = new System.Windows.Forms.TextBox();
			this.label5 = new System.Windows.Forms.Label();
			this.label4 = new System.Windows.Forms.Label();
			this.m_cbFilterField = new System.Windows.Forms.CheckBox();
			this.m_txtFieldValue = new System.Windows.Forms.TextBox();
			this.m_radioNotequal = new System.Windows.Forms.RadioButton();
			this.m_radioEquals = new System.Windows.Forms.RadioButton();
			this.m_cmbFieldToMatch = new System.Windows.Forms.ComboBox();
			this.m_tabUrl = new System.Windows.Forms.TabPage();
			this.m_cbAlternateURL = new System.Windows.Forms.CheckBox();
			this.m_btnBrowse = new System.Windows.Forms.Button();
			this.m_btnAddFilter = new System.Windows.Forms.Button();
			this.m_btnRemoveFilter = new System.Windows.Forms.Button();
			this.m_btnBrowseFilterFolder = new System.Windows.Forms.Button();
			this.m_urlSelector = new URLSelector();
			this.m_tabctrlMain = new System.Windows.Forms.TabControl();
			this.m_tabWatches = new System.Windows.Forms.TabPage();
			this.m_tabSMTP = new System.Windows.Forms.TabPage();
			this.m_tabCtrlSMTPRelay = new System.Windows.Forms.TabControl();
			this.m_tabRelaySettings = new System.Windows.Forms.TabPage();
			this.m_radSMTPUseSmartHost = new System.Windows.Forms.RadioButton();
			this.m_radSMTPUseDNS = new System.Windows.Forms.RadioButton();
			this.groupBox3 = new System.Windows.Forms.GroupBox();
			this.m_lstEditDNS = new ListEditor();
			this.m_grpSmartHost = new System.Windows.Forms.GroupBox();
			this.m_txtSmartHost = new System.Windows.Forms.TextBox();
			this.label7 = new System.Windows.Forms.Label();
			this.label8 = new System.Windows.Forms.Label();
			this.m_txtSmartHostPort = new NumericTextBox();
			this.m_cbEnableRelay = new System.Windows.Forms.CheckBox();
			this.m_tabFilterToWatch = new System.Windows.Forms.TabPage();
			this.m_lstEditSaveToWatchFrom = new ListEditor();
			this.m_cbSaveToWatch = new System.Windows.Forms.CheckBox();
			this.label10 = new System.Windows.Forms.Label();
			this.m_cmbSaveToWatch = new System.Windows.Forms.ComboBox();
			this.label9 = new System.Windows.Forms.Label();
			this.m_tabInbound = new System.Windows.Forms.TabPage();
			this.grpInboundSrv = new System.Windows.Forms.GroupBox();
			this.m_listServersInbound = new ListEditor();
			this.grpInboundDest = new System.Windows.Forms.GroupBox();
			this.m_txtInboundHost = new System.Windows.Forms.TextBox();
			this.label11 = new System.Windows.Forms.Label();
			this.label12 = new System.Windows.Forms.Label();
			this.m_InboundPort = new NumericTextBox();
			this.m_cbInbound = new System.Windows.Forms.CheckBox();
			this.groupBox2 = new System.Windows.Forms.GroupBox();
			this.m_cbDCXusers = new System.Windows.Forms.CheckBox();
			this.m_grpSendToIXMEFEN = new System.Windows.Forms.GroupBox();
			this.m_grpMailIs = new System.Windows.Forms.GroupBox();
			this.m_cbIXMEFENConfid = new System.Windows.Forms.CheckBox();
			this.m_cbIXMEFENSubject = new System.Windows.Forms.CheckBox();
			this.m_radMailContains = new System.Windows.Forms.RadioButton();
			this.m_radIXMEFENAll = new System.Windows.Forms.RadioButton();
			this.m_cbEnableSMTP = new System.Windows.Forms.CheckBox();
			this.m_txtSmtpPort = new NumericTextBox();
			this.lblPort = new System.Windows.Forms.Label();
			((System.ComponentModel.ISupportInitialize)(this.m_statusPanelService)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.m_statusPanelEvent)).BeginInit();
			this.m_grpWatch.SuspendLayout();
			this.m_tabCtrlWatch.SuspendLayout();
			this.m_tabBasic.SuspendLayout();
			this.m_tabUser.SuspendLayout();
			this.m_tabFilterField.SuspendLayout();
			this.m_tabUrl.SuspendLayout();
			this.m_tabctrlMain.SuspendLayout();
			this.m_tabWatches.SuspendLayout();
			this.m_tabSMTP.SuspendLayout();
			this.m_tabCtrlSMTPRelay.SuspendLayout();
			this.m_tabRelaySettings.SuspendLayout();
			this.groupBox3.SuspendLayout();
			this.m_grpSmartHost.SuspendLayout();
			this.m_tabFilterToWatch.SuspendLayout();
			this.m_tabInbound.SuspendLayout();
			this.grpInboundSrv.SuspendLayout();
			this.grpInboundDest.SuspendLayout();
			this.groupBox2.SuspendLayout();
			this.m_grpSendToIXMEFEN.SuspendLayout();
			this.m_grpMailIs.SuspendLayout();
			this.SuspendLayout();
			// 
			// m_SrvCtrlOnsite
			// 
			try
			{
				this.m_SrvCtrlOnsite.ServiceName = "SDX Onsite";
			}
			catch ( NotImplementedException )
			{
				// No Windows service manager: the constructor then takes the "not installed" path.
			}
			// 
			// m_ToolBar
			// 
			this.m_ToolBar.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.m_ToolBar.Appearance = System.Windows.Forms.ToolBarAppearance.Flat;
			this.m_ToolBar.Buttons.AddRange(new System.Windows.Forms.ToolBarButton[] {
																						  this.m_tbStart,
																						  this.m_tbStop,
																						  this.m_tbPause,
																						  this.m_tbRestart,
																						  this.m_btnConfig,
																						  this.m_btnPrintDist,
                                                                                          this.m_btnPDUsers,
                                                                                          this.m_btnAbout});
			this.m_ToolBar.ButtonSize = new System.Drawing.Size(16, 16);
			this.m_ToolBar.Dock = System.Windows.Forms.DockStyle.None;
			this.m_ToolBar.DropDownArrows = true;
			this.m_ToolBar.ImageList = this.m_tbImages;
			this.m_ToolBar.Location = new System.Drawing.Point(2, 2);
			this.m_ToolBar.Name = "m_ToolBar";
			this.m_ToolBar.ShowToolTips = true;
			this.m_ToolBar.Size = new System.Drawing.Size(793, 42);
			this.m_ToolBar.TabIndex = 1;
			this.m_ToolBar.Wrappable = false;
			this.m_ToolBar.ButtonClick += new System.Windows.Forms.ToolBarButtonClickEventHandler(this.m_ToolBar_ButtonClick);
			this.m_ToolBar.SizeChanged += new System.EventHandler(this.OnSizeChanged);
			// 
			// m_tbStart
			// 
			this.m_tbStart.ImageIndex = 0;
			this.m_tbStart.Name = "m_tbStart";
			this.m_tbStart.Text = "Start";
			this.m_tbStart.ToolTipText = "Start Service";
			// 
			// m_tbStop
			// 
			this.m_tbStop.ImageIndex = 1;
			this.m_tbStop.Name = "m_tbStop";
			this.m_tbStop.Text = "Stop";
			this.m_tbStop.ToolTipText = "Stop Service";
			// 
			// m_tbPause
			// 
			this.m_tbPause.ImageIndex = 2;
			this.m_tbPause.Name = "m_tbPause";
			this.m_tbPause.Text = "Pause";
			this.m_tbPause.ToolTipText = "Pause Service";
			// 
			// m_tbRestart
			// 
			this.m_tbRestart.ImageIndex = 3;
			this.m_tbRestart.Name = "m_tbRestart";
			this.m_tbRestart.Text = "Restart";
			this.m_tbRestart.ToolTipText = "Stop start the service";
			// 
			// m_btnConfig
			// 
			this.m_btnConfig.ImageIndex = 4;
			this.m_btnConfig.Name = "m_btnConfig";
			this.m_btnConfig.Text = "Configure";
			this.m_btnConfig.ToolTipText = "Configure Service";
			// 
			// m_btnPrintDist
			// 
			this.m_btnPrintDist.ImageIndex = 8;
			this.m_btnPrintDist.Name = "m_btnPrintDist";
			this.m_btnPrintDist.Text = "PD3";
			this.m_btnPrintDist.ToolTipText = "Manage Virtual Printers";
            // 
            // m_btnPDUsers
            // 
            this.m_btnPDUsers.ImageIndex = 10;
            this.m_btnPDUsers.Name = "m_btnPDUsers";
            this.m_btnPDUsers.Text = "PD3 Printers";
            this.m_btnPDUsers.ToolTipText = "Add Print To Watch User";

            // 
			// m_btnAbout
			// 
			this.m_btnAbout.ImageIndex = 9;
			this.m_btnAbout.Name = "m_btnAbout";
			this.m_btnAbout.Text = "About";
			this.m_btnAbout.ToolTipText = "About SDXOnsite";
			// 
			// m_tbImages
			// 
			this.m_tbImages.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("m_tbImages.ImageStream")));
			this.m_tbImages.TransparentColor = System.Drawing.Color.White;
			this.m_tbImages.Images.SetKeyName(0, "");
			this.m_tbImages.Images.SetKeyName(1, "");
			this.m_tbImages.Images.SetKeyName(2, "");
			this.m_tbImages.Images.SetKeyName(3, "");
			this.m_tbImages.Images.SetKeyName(4, "");
			this.m_tbImages.Images.SetKeyName(5, "");
			this.m_tbImages.Images.SetKeyName(6, "");
			this.m_tbImages.Images.SetKeyName(7, "");
			this.m_tbImages.Images.SetKeyName(8, "");
			this.m_tbImages.Images.SetKeyName(9, "");
            this.m_tbImages.Images.SetKeyName(10, "");
            // 
			// m_statusBar
			// 
			this.m_statusBar.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.m_statusBar.Dock = System.Windows.Forms.DockStyle.None;
			this.m_statusBar.Enabled = false;
			this.m_statusBar.Location = new System.Drawing.Point(0, 421);
			this.m_statusBar.Name = "m_statusBar";
			this.m_statusBar.Panels.AddRange(new System.Windows.Forms.StatusBarPanel[] {
																							this.m_statusPanelService,
																							this.m_statusPanelEvent});
			this.m_statusBar.ShowPanels = true;
			this.m_statusBar.Size = new System.Drawing.Size(795, 61);
			this.m_statusBar.SizingGrip = false;
			this.m_statusBar.TabIndex = 2;
			this.m_statusBar.Text = "statusBar1";
			// 
			// m_statusPanelService
			// 
			this.m_statusPanelService.AutoSize = System.Windows.Forms.StatusBarPanelAutoSize.Contents;
			this.m_statusPanelService.Name = "m_statusPanelService";
			this.m_statusPanelService.Text = "Service:";
			this.m_statusPanelService.ToolTipText = "Current Service Status";
			this.m_statusPanelService.Width = 55;
			// 
			// m_statusPanelEvent
			// 
			this.m_statusPanelEvent.AutoSize = System.Windows.Forms.StatusBarPanelAutoSize.Spring;
			this.m_statusPanelEvent.Name = "m_statusPanelEvent";
			this.m_statusPanelEvent.Text = "Last Event:";
			this.m_statusPanelEvent.ToolTipText = "Last event reported in the event log";
			this.m_statusPanelEvent.Width = 1171;
			// 
			// m_grpWatch
			// 
			this.m_grpWatch.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.m_grpWatch.Controls.AddRange(new System.Windows.Forms.Control[] {
																					 this.m_listWatches,
																					 this.m_btnAddWatch,
																					 this.m_btnRemoveWatch});
			this.m_grpWatch.Location = new System.Drawing.Point(8, 8);
			this.m_grpWatch.Name = "m_grpWatch";
			this.m_grpWatch.Size = new System.Drawing.Size(297, 293);
			this.m_grpWatch.TabIndex = 3;
			this.m_grpWatch.TabStop = false;
			this.m_grpWatch.Text = "Current Watches";
			// 
			// m_listWatches
			// 
			this.m_listWatches.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.m_listWatches.Location = new System.Drawing.Point(8, 117);
			this.m_listWatches.Name = "m_listWatches";
			this.m_listWatches.Size = new System.Drawing.Size(281, 160);
			this.m_listWatches.TabIndex = 5;
			this.m_listWatches.SelectedIndexChanged += new System.EventHandler(this.m_listWatches_SelectedIndexChanged);
			// 
			// m_btnAddWatch
			// 
			this.m_btnAddWatch.Location = new System.Drawing.Point(8, 24);
			this.m_btnAddWatch.Name = "m_btnAddWatch";
			this.m_btnAddWatch.Size = new System.Drawing.Size(104, 23);
			this.m_btnAddWatch.TabIndex = 1;
			this.m_btnAddWatch.Text = "Add New Watch";
			this.m_btnAddWatch.Click += new System.EventHandler(this.m_btnAddWatch_Click);
			// 
			// m_btnRemoveWatch
			// 
			this.m_btnRemoveWatch.Enabled = false;
			this.m_btnRemoveWatch.Location = new System.Drawing.Point(120, 24);
			this.m_btnRemoveWatch.Name = "m_btnRemoveWatch";
			this.m_btnRemoveWatch.Size = new System.Drawing.Size(104, 23);
			this.m_btnRemoveWatch.TabIndex = 2;
			this.m_btnRemoveWatch.Text = "Remove Watch";
			this.m_btnRemoveWatch.Click += new System.EventHandler(this.m_btnRemoveWatch_Click);
			// 
			// m_btnSave
			// 
			this.m_btnSave.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.m_btnSave.Enabled = false;
			this.m_btnSave.Location = new System.Drawing.Point(633, 392);
			this.m_btnSave.Name = "m_btnSave";
			this.m_btnSave.Size = new System.Drawing.Size(75, 23);
			this.m_btnSave.TabIndex = 4;
			this.m_btnSave.Text = "Save";
			this.m_btnSave.Click += new System.EventHandler(this.m_btnSave_Click);
			// 
			// m_btnExit
			// 
			this.m_btnExit.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.m_btnExit.Location = new System.Drawing.Point(713, 392);
			this.m_btnExit.Name = "m_btnExit";
			this.m_btnExit.Size = new System.Drawing.Size(75, 23);
			this.m_btnExit.TabIndex = 6;
			this.m_btnExit.Text = "Exit";
			this.m_btnExit.Click += new System.EventHandler(this.m_btnExit_Click);
			// 
			// m_icontray
			// 
			this.m_icontray.Icon = ((System.Drawing.Icon)(resources.GetObject("m_icontray.Icon")));
			this.m_icontray.Text = "Onsite Controller";
			this.m_icontray.Visible = true;
			this.m_icontray.DoubleClick += new System.EventHandler(this.TrayIconDblClick);
			// 
			// m_cbEnabled
			// 
			this.m_cbEnabled.Location = new System.Drawing.Point(8, 8);
			this.m_cbEnabled.Name = "m_cbEnabled";
			this.m_cbEnabled.RightToLeft = System.Windows.Forms.RightToLeft.No;
			this.m_cbEnabled.Size = new System.Drawing.Size(112, 16);
			this.m_cbEnabled.TabIndex = 10;
			this.m_cbEnabled.Text = "Enable Watch";
			this.m_cbEnabled.CheckedChanged += new System.EventHandler(this.WatchEnableChanged);
			// 
			// m_txtPath
			// 
			this.m_txtPath.Location = new System.Drawing.Point(8, 40);
			this.m_txtPath.Name = "m_txtPath";
			this.m_txtPath.Size = new System.Drawing.Size(400, 20);
			this.m_txtPath.TabIndex = 8;
			this.m_txtPath.TextChanged += new System.EventHandler(this.WatchChanged);
			// 
			// m_cbUser
			// 
			this.m_cbUser.Location = new System.Drawing.Point(8, 8);
			this.m_cbUser.Name = "m_cbUser";
			this.m_cbUser.Size = new System.Drawing.Size(104, 16);
			this.m_cbUser.TabIndex = 24;
			this.m_cbUser.Text = "Login as user";
			this.m_cbUser.CheckedChanged += new System.EventHandler(this.LoginAsChanged);
			// 
			// m_txtPasswd
			// 
			this.m_txtPasswd.Location = new System.Drawing.Point(168, 88);
			this.m_txtPasswd.Name = "m_txtPasswd";
			this.m_txtPasswd.PasswordChar = '*';
			this.m_txtPasswd.Size = new System.Drawing.Size(152, 20);
			this.m_txtPasswd.TabIndex = 23;
			this.m_txtPasswd.Leave += new System.EventHandler(this.WatchChanged);
			// 
			// m_txtUsername
			// 
			this.m_txtUsername.Location = new System.Drawing.Point(168, 56);
			this.m_txtUsername.Name = "m_txtUsername";
			this.m_txtUsername.Size = new System.Drawing.Size(152, 20);
			this.m_txtUsername.TabIndex = 22;
			this.m_txtUsername.Leave += new System.EventHandler(this.WatchChanged);
			// 
			// label3
			// 
			this.label3.Location = new System.Drawing.Point(96, 88);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(64, 16);
			this.label3.TabIndex = 21;
			this.label3.Text = "Password:";
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(96, 56);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(64, 16);
			this.label2.TabIndex = 20;
			this.label2.Text = "User Name:";
			// 
			// m_btnImpersonate
			// 
			this.m_btnImpersonate.Location = new System.Drawing.Point(184, 112);
			this.m_btnImpersonate.Name = "m_btnImpersonate";
			this.m_btnImpersonate.Size = new System.Drawing.Size(75, 23);
			this.m_btnImpersonate.TabIndex = 19;
			this.m_btnImpersonate.Text = "Test";
			this.m_btnImpersonate.Click += new System.EventHandler(this.TestImpersonate);
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(120, 72);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(88, 16);
			this.label1.TabIndex = 18;
			this.label1.Text = "Filters (eg .pcl):";
			// 
			// m_listBoxFilters
			// 
			this.m_listBoxFilters.Location = new System.Drawing.Point(216, 88);
			this.m_listBoxFilters.Name = "m_listBoxFilters";
			this.m_listBoxFilters.Size = new System.Drawing.Size(48, 43);
			this.m_listBoxFilters.TabIndex = 14;
			this.m_listBoxFilters.SelectedIndexChanged += new System.EventHandler(this.WatchFilterSelected);
			// 
			// m_txtNewFilter
			// 
			this.m_txtNewFilter.Location = new System.Drawing.Point(120, 88);
			this.m_txtNewFilter.Name = "m_txtNewFilter";
			this.m_txtNewFilter.Size = new System.Drawing.Size(48, 20);
			this.m_txtNewFilter.TabIndex = 17;
			this.m_txtNewFilter.TextChanged += new System.EventHandler(this.FilterEntered);
			// 
			// m_tabCtrlWatch
			// 
			this.m_tabCtrlWatch.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.m_tabCtrlWatch.Controls.AddRange(new System.Windows.Forms.Control[] {
																						 this.m_tabBasic,
																						 this.m_tabUser,
																						 this.m_tabFilterField,
																						 this.m_tabUrl});
			this.m_tabCtrlWatch.Location = new System.Drawing.Point(313, 8);
			this.m_tabCtrlWatch.Name = "m_tabCtrlWatch";
			this.m_tabCtrlWatch.SelectedIndex = 0;
			this.m_tabCtrlWatch.Size = new System.Drawing.Size(464, 293);
			this.m_tabCtrlWatch.TabIndex = 15;
			// 
			// m_tabBasic
			// 
			this.m_tabBasic.Controls.AddRange(new System.Windows.Forms.Control[] {
																					 this.m_cbEnhanced,
																					 this.m_txtPath,
																					 this.m_cbEnabled,
																					 this.m_btnBrowse,
																					 this.m_txtNewFilter,
																					 this.m_btnAddFilter,
																					 this.m_btnRemoveFilter,
																					 this.m_listBoxFilters,
																					 this.label1});
			this.m_tabBasic.Location = new System.Drawing.Point(4, 22);
			this.m_tabBasic.Name = "m_tabBasic";
			this.m_tabBasic.Size = new System.Drawing.Size(456, 267);
			this.m_tabBasic.TabIndex = 0;
			this.m_tabBasic.Text = "Basic Settings";
			// 
			// m_cbEnhanced
			// 
			this.m_cbEnhanced.Location = new System.Drawing.Point(148, 152);
			this.m_cbEnhanced.Name = "m_cbEnhanced";
			this.m_cbEnhanced.Size = new System.Drawing.Size(160, 24);
			this.m_cbEnhanced.TabIndex = 19;
			this.m_cbEnhanced.Text = "Send Enhanced Packages";
			this.m_cbEnhanced.CheckedChanged += new System.EventHandler(this.OnCheckEnhanced);
			// 
			// m_tabUser
			// 
			this.m_tabUser.Controls.AddRange(new System.Windows.Forms.Control[] {
																					this.label2,
																					this.m_btnImpersonate,
																					this.label3,
																					this.m_txtUsername,
																					this.m_txtPasswd,
																					this.m_cbUser});
			this.m_tabUser.Location = new System.Drawing.Point(4, 22);
			this.m_tabUser.Name = "m_tabUser";
			this.m_tabUser.Size = new System.Drawing.Size(456, 267);
			this.m_tabUser.TabIndex = 1;
			this.m_tabUser.Text = "Windows Credentials";
			// 
			// m_tabFilterField
			// 
			this.m_tabFilterField.Controls.AddRange(new System.Windows.Forms.Control[] {
																						   this.m_radioContains,
																						   this.label6,
																						   this.m_txtFilteredFolder,
																						   this.label5,
																						   this.label4,
																						   this.m_cbFilterField,
																						   this.m_txtFieldValue,
																						   this.m_radioNotequal,
																						   this.m_radioEquals,
																						   this.m_cmbFieldToMatch,
																						   this.m_btnBrowseFilterFolder});
			this.m_tabFilterField.Location = new System.Drawing.Point(4, 22);
			this.m_tabFilterField.Name = "m_tabFilterField";
			this.m_tabFilterField.Size = new System.Drawing.Size(456, 267);
			this.m_tabFilterField.TabIndex = 2;
			this.m_tabFilterField.Text = "Filter Field";
			// 
			// m_radioContains
			// 
			this.m_radioContains.Location = new System.Drawing.Point(160, 96);
			this.m_radioContains.Name = "m_radioContains";
			this.m_radioContains.Size = new System.Drawing.Size(104, 16);
			this.m_radioContains.TabIndex = 17;
			this.m_radioContains.Text = "Contains";
			this.m_radioContains.CheckedChanged += new System.EventHandler(this.WatchChanged);
			// 
			// label6
			// 
			this.label6.Location = new System.Drawing.Point(8, 136);
			this.label6.Name = "label6";
			this.label6.Size = new System.Drawing.Size(160, 16);
			this.label6.TabIndex = 16;
			this.label6.Text = "Move mismatches to folder:";
			// 
			// m_txtFilteredFolder
			// 
			this.m_txtFilteredFolder.Location = new System.Drawing.Point(9, 160);
			this.m_txtFilteredFolder.Name = "m_txtFilteredFolder";
			this.m_txtFilteredFolder.Size = new System.Drawing.Size(400, 20);
			this.m_txtFilteredFolder.TabIndex = 7;
			this.m_txtFilteredFolder.TextChanged += new System.EventHandler(this.WatchChanged);
			// 
			// label5
			// 
			this.label5.Location = new System.Drawing.Point(256, 48);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(72, 16);
			this.label5.TabIndex = 7;
			this.label5.Text = "Field Value:";
			// 
			// label4
			// 
			this.label4.Location = new System.Drawing.Point(8, 48);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(96, 16);
			this.label4.TabIndex = 6;
			this.label4.Text = "Coverpage Field:";
			// 
			// m_cbFilterField
			// 
			this.m_cbFilterField.Location = new System.Drawing.Point(8, 8);
			this.m_cbFilterField.Name = "m_cbFilterField";
			this.m_cbFilterField.Size = new System.Drawing.Size(168, 16);
			this.m_cbFilterField.TabIndex = 1;
			this.m_cbFilterField.Text = "Only send packages where:";
			this.m_cbFilterField.CheckedChanged += new System.EventHandler(this.OnFilterField);
			// 
			// m_txtFieldValue
			// 
			this.m_txtFieldValue.Location = new System.Drawing.Point(256, 72);
			this.m_txtFieldValue.Name = "m_txtFieldValue";
			this.m_txtFieldValue.Size = new System.Drawing.Size(176, 20);
			this.m_txtFieldValue.TabIndex = 5;
			this.m_txtFieldValue.TextChanged += new System.EventHandler(this.WatchChanged);
			// 
			// m_radioNotequal
			// 
			this.m_radioNotequal.Location = new System.Drawing.Point(160, 48);
			this.m_radioNotequal.Name = "m_radioNotequal";
			this.m_radioNotequal.Size = new System.Drawing.Size(88, 16);
			this.m_radioNotequal.TabIndex = 4;
			this.m_radioNotequal.Text = "Not equal to";
			this.m_radioNotequal.CheckedChanged += new System.EventHandler(this.WatchChanged);
			// 
			// m_radioEquals
			// 
			this.m_radioEquals.Checked = true;
			this.m_radioEquals.Location = new System.Drawing.Point(160, 72);
			this.m_radioEquals.Name = "m_radioEquals";
			this.m_radioEquals.Size = new System.Drawing.Size(88, 16);
			this.m_radioEquals.TabIndex = 3;
			this.m_radioEquals.TabStop = true;
			this.m_radioEquals.Text = "Equal To";
			this.m_radioEquals.CheckedChanged += new System.EventHandler(this.WatchChanged);
			// 
			// m_cmbFieldToMatch
			// 
			this.m_cmbFieldToMatch.Location = new System.Drawing.Point(8, 72);
			this.m_cmbFieldToMatch.Name = "m_cmbFieldToMatch";
			this.m_cmbFieldToMatch.Size = new System.Drawing.Size(144, 21);
			this.m_cmbFieldToMatch.TabIndex = 2;
			this.m_cmbFieldToMatch.TextChanged += new System.EventHandler(this.FilterFieldChanged);
			// 
			// m_tabUrl
			// 
			this.m_tabUrl.Controls.AddRange(new System.Windows.Forms.Control[] {
																				   this.m_cbAlternateURL,
																				   this.m_urlSelector});
			this.m_tabUrl.Location = new System.Drawing.Point(4, 22);
			this.m_tabUrl.Name = "m_tabUrl";
			this.m_tabUrl.Size = new System.Drawing.Size(456, 267);
			this.m_tabUrl.TabIndex = 3;
			this.m_tabUrl.Text = "Alternate URL";
			// 
			// m_cbAlternateURL
			// 
			this.m_cbAlternateURL.Location = new System.Drawing.Point(8, 8);
			this.m_cbAlternateURL.Name = "m_cbAlternateURL";
			this.m_cbAlternateURL.Size = new System.Drawing.Size(168, 16);
			this.m_cbAlternateURL.TabIndex = 1;
			this.m_cbAlternateURL.Text = "Send to an alternative URL";
			this.m_cbAlternateURL.CheckedChanged += new System.EventHandler(this.OnAlternativeURL);
			// 
			// m_btnBrowse
			// 
			this.m_btnBrowse.ImageIndex = 5;
			this.m_btnBrowse.ImageList = this.m_tbImages;
			this.m_btnBrowse.Location = new System.Drawing.Point(416, 40);
			this.m_btnBrowse.Name = "m_btnBrowse";
			this.m_btnBrowse.Size = new System.Drawing.Size(23, 23);
			this.m_btnBrowse.TabIndex = 13;
			this.m_btnBrowse.Click += new System.EventHandler(this.m_btnBrowse_Click);
			// 
			// m_btnAddFilter
			// 
			this.m_btnAddFilter.ImageIndex = 6;
			this.m_btnAddFilter.ImageList = this.m_tbImages;
			this.m_btnAddFilter.Location = new System.Drawing.Point(168, 88);
			this.m_btnAddFilter.Name = "m_btnAddFilter";
			this.m_btnAddFilter.Size = new System.Drawing.Size(23, 23);
			this.m_btnAddFilter.TabIndex = 15;
			this.m_btnAddFilter.Click += new System.EventHandler(this.m_btnAddFilter_Click);
			// 
			// m_btnRemoveFilter
			// 
			this.m_btnRemoveFilter.ImageIndex = 7;
			this.m_btnRemoveFilter.ImageList = this.m_tbImages;
			this.m_btnRemoveFilter.Location = new System.Drawing.Point(264, 88);
			this.m_btnRemoveFilter.Name = "m_btnRemoveFilter";
			this.m_btnRemoveFilter.Size = new System.Drawing.Size(23, 23);
			this.m_btnRemoveFilter.TabIndex = 16;
			this.m_btnRemoveFilter.Click += new System.EventHandler(this.m_btnRemoveFilter_Click);
			// 
			// m_btnBrowseFilterFolder
			// 
			this.m_btnBrowseFilterFolder.ImageIndex = 5;
			this.m_btnBrowseFilterFolder.ImageList = this.m_tbImages;
			this.m_btnBrowseFilterFolder.Location = new System.Drawing.Point(417, 160);
			this.m_btnBrowseFilterFolder.Name = "m_btnBrowseFilterFolder";
			this.m_btnBrowseFilterFolder.Size = new System.Drawing.Size(23, 23);
			this.m_btnBrowseFilterFolder.TabIndex = 6;
			this.m_btnBrowseFilterFolder.Click += new System.EventHandler(this.OnFilterFolder);
			// 
			// m_urlSelector
			// 
			this.m_urlSelector.AbsoluteURL = "";
			this.m_urlSelector.Hosts = new string[] {
														"live.upload.example",
														"pilot.upload.example"};
			this.m_urlSelector.Location = new System.Drawing.Point(8, 56);
			this.m_urlSelector.Modified = false;
			this.m_urlSelector.MonitorService = false;
			this.m_urlSelector.Name = "m_urlSelector";
			this.m_urlSelector.Size = new System.Drawing.Size(432, 96);
			this.m_urlSelector.TabIndex = 0;
			this.m_urlSelector.URLChanged += new com.welnotia.ixmefen.URLChangedEventHandler(this.OnUrlChanged);
			// 
			// m_tabctrlMain
			// 
			this.m_tabctrlMain.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.m_tabctrlMain.Controls.AddRange(new System.Windows.Forms.Control[] {
																						this.m_tabWatches,
																						this.m_tabSMTP});
			this.m_tabctrlMain.Location = new System.Drawing.Point(0, 50);
			this.m_tabctrlMain.Multiline = true;
			this.m_tabctrlMain.Name = "m_tabctrlMain";
			this.m_tabctrlMain.SelectedIndex = 0;
			this.m_tabctrlMain.Size = new System.Drawing.Size(795, 333);
			this.m_tabctrlMain.TabIndex = 16;
			// 
			// m_tabWatches
			// 
			this.m_tabWatches.Controls.AddRange(new System.Windows.Forms.Control[] {
																					   this.m_grpWatch,
																					   this.m_tabCtrlWatch});
			this.m_tabWatches.Location = new System.Drawing.Point(4, 22);
			this.m_tabWatches.Name = "m_tabWatches";
			this.m_tabWatches.Size = new System.Drawing.Size(787, 307);
			this.m_tabWatches.TabIndex = 0;
			this.m_tabWatches.Text = "Watched Directories";
			// 
			// m_tabSMTP
			// 
			this.m_tabSMTP.Controls.AddRange(new System.Windows.Forms.Control[] {
																					this.m_tabCtrlSMTPRelay,
																					this.groupBox2});
			this.m_tabSMTP.Location = new System.Drawing.Point(4, 22);
			this.m_tabSMTP.Name = "m_tabSMTP";
			this.m_tabSMTP.Size = new System.Drawing.Size(1218, 307);
			this.m_tabSMTP.TabIndex = 1;
			this.m_tabSMTP.Text = "SMTP Intercept";			
			// 
			// m_tabCtrlSMTPRelay
			// 
			this.m_tabCtrlSMTPRelay.Controls.AddRange(new System.Windows.Forms.Control[] {
																							 this.m_tabRelaySettings,
																							 this.m_tabFilterToWatch,
																							 this.m_tabInbound});
			this.m_tabCtrlSMTPRelay.Location = new System.Drawing.Point(256, 8);
			this.m_tabCtrlSMTPRelay.Name = "m_tabCtrlSMTPRelay";
			this.m_tabCtrlSMTPRelay.SelectedIndex = 0;
			this.m_tabCtrlSMTPRelay.Size = new System.Drawing.Size(464, 240);
			this.m_tabCtrlSMTPRelay.TabIndex = 21;
			// 
			// m_tabRelaySettings
			// 
			this.m_tabRelaySettings.Controls.AddRange(new System.Windows.Forms.Control[] {
																							 this.m_radSMTPUseSmartHost,
																							 this.m_radSMTPUseDNS,
																							 this.groupBox3,
																							 this.m_grpSmartHost,
																							 this.m_cbEnableRelay});
			this.m_tabRelaySettings.Location = new System.Drawing.Point(4, 22);
			this.m_tabRelaySettings.Name = "m_tabRelaySettings";
			this.m_tabRelaySettings.Size = new System.Drawing.Size(456, 214);
			this.m_tabRelaySettings.TabIndex = 1;
			this.m_tabRelaySettings.Text = "Outbound Relay";
			// 
			// m_radSMTPUseSmartHost
			// 
			this.m_radSMTPUseSmartHost.Location = new System.Drawing.Point(280, 32);
			this.m_radSMTPUseSmartHost.Name = "m_radSMTPUseSmartHost";
			this.m_radSMTPUseSmartHost.Size = new System.Drawing.Size(128, 16);
			this.m_radSMTPUseSmartHost.TabIndex = 26;
			this.m_radSMTPUseSmartHost.Text = "Relay via Smart Host";
			this.m_radSMTPUseSmartHost.Click += new System.EventHandler(this.OnRelayUsingChanged);
			// 
			// m_radSMTPUseDNS
			// 
			this.m_radSMTPUseDNS.Checked = true;
			this.m_radSMTPUseDNS.Location = new System.Drawing.Point(56, 32);
			this.m_radSMTPUseDNS.Name = "m_radSMTPUseDNS";
			this.m_radSMTPUseDNS.Size = new System.Drawing.Size(112, 16);
			this.m_radSMTPUseDNS.TabIndex = 25;
			this.m_radSMTPUseDNS.TabStop = true;
			this.m_radSMTPUseDNS.Text = "Relay via DNS";
			this.m_radSMTPUseDNS.CheckedChanged += new System.EventHandler(this.OnRelayUsingChanged);
			// 
			// groupBox3
			// 
			this.groupBox3.Controls.AddRange(new System.Windows.Forms.Control[] {
																					this.m_lstEditDNS});
			this.groupBox3.Location = new System.Drawing.Point(8, 64);
			this.groupBox3.Name = "groupBox3";
			this.groupBox3.Size = new System.Drawing.Size(208, 136);
			this.groupBox3.TabIndex = 24;
			this.groupBox3.TabStop = false;
			this.groupBox3.Text = "DNS Servers";
			// 
			// m_lstEditDNS
			// 
			this.m_lstEditDNS.ListType = com.welnotia.controls.ListEditorType.DNSIP;
			this.m_lstEditDNS.Location = new System.Drawing.Point(8, 24);
			this.m_lstEditDNS.Name = "m_lstEditDNS";
			this.m_lstEditDNS.Size = new System.Drawing.Size(184, 96);
			this.m_lstEditDNS.TabIndex = 5;
			this.m_lstEditDNS.Values = ((ArrayList)(resources.GetObject("m_lstEditDNS.Values")));
			this.m_lstEditDNS.ListChanged += new com.welnotia.controls.ListChangedEventHandler(this.OnDNSlistChanged);
			// 
			// m_grpSmartHost
			// 
			this.m_grpSmartHost.Controls.AddRange(new System.Windows.Forms.Control[] {
																						 this.m_txtSmartHost,
																						 this.label7,
																						 this.label8,
																						 this.m_txtSmartHostPort});
			this.m_grpSmartHost.Location = new System.Drawing.Point(240, 64);
			this.m_grpSmartHost.Name = "m_grpSmartHost";
			this.m_grpSmartHost.Size = new System.Drawing.Size(208, 136);
			this.m_grpSmartHost.TabIndex = 23;
			this.m_grpSmartHost.TabStop = false;
			this.m_grpSmartHost.Text = "Smart Host";
			// 
			// m_txtSmartHost
			// 
			this.m_txtSmartHost.Location = new System.Drawing.Point(56, 48);
			this.m_txtSmartHost.Name = "m_txtSmartHost";
			this.m_txtSmartHost.Size = new System.Drawing.Size(144, 20);
			this.m_txtSmartHost.TabIndex = 2;
			this.m_txtSmartHost.TextChanged += new System.EventHandler(this.OnSmartHostChanged);
			// 
			// label7
			// 
			this.label7.Location = new System.Drawing.Point(8, 51);
			this.label7.Name = "label7";
			this.label7.Size = new System.Drawing.Size(40, 14);
			this.label7.TabIndex = 21;
			this.label7.Text = "Host";
			// 
			// label8
			// 
			this.label8.Location = new System.Drawing.Point(8, 82);
			this.label8.Name = "label8";
			this.label8.Size = new System.Drawing.Size(32, 16);
			this.label8.TabIndex = 22;
			this.label8.Text = "Port:";
			// 
			// m_txtSmartHostPort
			// 
			this.m_txtSmartHostPort.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.m_txtSmartHostPort.Location = new System.Drawing.Point(56, 80);
			this.m_txtSmartHostPort.Name = "m_txtSmartHostPort";
			this.m_txtSmartHostPort.Size = new System.Drawing.Size(64, 20);
			this.m_txtSmartHostPort.TabIndex = 20;
			this.m_txtSmartHostPort.Value = int.MinValue;
			this.m_txtSmartHostPort.TextChanged += new System.EventHandler(this.OnSmartHostPortChanged);
			// 
			// m_cbEnableRelay
			// 
			this.m_cbEnableRelay.CheckAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.m_cbEnableRelay.Location = new System.Drawing.Point(8, 8);
			this.m_cbEnableRelay.Name = "m_cbEnableRelay";
			this.m_cbEnableRelay.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
			this.m_cbEnableRelay.Size = new System.Drawing.Size(96, 16);
			this.m_cbEnableRelay.TabIndex = 19;
			this.m_cbEnableRelay.Text = "SMTP Relay";
			this.m_cbEnableRelay.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.m_cbEnableRelay.CheckedChanged += new System.EventHandler(this.OnEnableSMTPRelay);
			// 
			// m_tabFilterToWatch
			// 
			this.m_tabFilterToWatch.Controls.AddRange(new System.Windows.Forms.Control[] {
																							 this.m_lstEditSaveToWatchFrom,
																							 this.m_cbSaveToWatch,
																							 this.label10,
																							 this.m_cmbSaveToWatch,
																							 this.label9});
			this.m_tabFilterToWatch.Location = new System.Drawing.Point(4, 22);
			this.m_tabFilterToWatch.Name = "m_tabFilterToWatch";
			this.m_tabFilterToWatch.Size = new System.Drawing.Size(456, 214);
			this.m_tabFilterToWatch.TabIndex = 0;
			this.m_tabFilterToWatch.Text = "Save to watch";
			// 
			// m_lstEditSaveToWatchFrom
			// 
			this.m_lstEditSaveToWatchFrom.Enabled = false;
			this.m_lstEditSaveToWatchFrom.ListType = com.welnotia.controls.ListEditorType.Address;
			this.m_lstEditSaveToWatchFrom.Location = new System.Drawing.Point(200, 96);
			this.m_lstEditSaveToWatchFrom.Name = "m_lstEditSaveToWatchFrom";
			this.m_lstEditSaveToWatchFrom.Size = new System.Drawing.Size(184, 96);
			this.m_lstEditSaveToWatchFrom.TabIndex = 45;
			this.m_lstEditSaveToWatchFrom.Values = ((ArrayList)(resources.GetObject("m_lstEditSaveToWatchFrom.Values")));
			this.m_lstEditSaveToWatchFrom.ListChanged += new com.welnotia.controls.ListChangedEventHandler(this.OnSaveToWatchFromListChanged);
			// 
			// m_cbSaveToWatch
			// 
			this.m_cbSaveToWatch.Location = new System.Drawing.Point(8, 8);
			this.m_cbSaveToWatch.Name = "m_cbSaveToWatch";
			this.m_cbSaveToWatch.Size = new System.Drawing.Size(144, 16);
			this.m_cbSaveToWatch.TabIndex = 44;
			this.m_cbSaveToWatch.Text = "Save to Watch.";
			this.m_cbSaveToWatch.Click += new System.EventHandler(this.OnEnableSaveToWatch);
			// 
			// label10
			// 
			this.label10.Enabled = false;
			this.label10.Location = new System.Drawing.Point(68, 50);
			this.label10.Name = "label10";
			this.label10.Size = new System.Drawing.Size(112, 16);
			this.label10.TabIndex = 42;
			this.label10.Text = "Save attachments to:";
			// 
			// m_cmbSaveToWatch
			// 
			this.m_cmbSaveToWatch.Enabled = false;
			this.m_cmbSaveToWatch.Location = new System.Drawing.Point(196, 48);
			this.m_cmbSaveToWatch.Name = "m_cmbSaveToWatch";
			this.m_cmbSaveToWatch.Size = new System.Drawing.Size(192, 21);
			this.m_cmbSaveToWatch.TabIndex = 41;
			this.m_cmbSaveToWatch.SelectedValueChanged += new System.EventHandler(this.OnSaveToWatchChanged);
			// 
			// label9
			// 
			this.label9.Enabled = false;
			this.label9.Location = new System.Drawing.Point(68, 112);
			this.label9.Name = "label9";
			this.label9.Size = new System.Drawing.Size(112, 48);
			this.label9.TabIndex = 1;
			this.label9.Text = "Save attachments to watch directory if message is from:";
			// 
			// m_tabInbound
			// 
			this.m_tabInbound.Controls.AddRange(new System.Windows.Forms.Control[] {
																					   this.grpInboundSrv,
																					   this.grpInboundDest,
																					   this.m_cbInbound});
			this.m_tabInbound.Location = new System.Drawing.Point(4, 22);
			this.m_tabInbound.Name = "m_tabInbound";
			this.m_tabInbound.Size = new System.Drawing.Size(456, 214);
			this.m_tabInbound.TabIndex = 2;
			this.m_tabInbound.Text = "Inbound relay";
			// 
			// grpInboundSrv
			// 
			this.grpInboundSrv.Controls.AddRange(new System.Windows.Forms.Control[] {
																						this.m_listServersInbound});
			this.grpInboundSrv.Location = new System.Drawing.Point(8, 64);
			this.grpInboundSrv.Name = "grpInboundSrv";
			this.grpInboundSrv.Size = new System.Drawing.Size(208, 136);
			this.grpInboundSrv.TabIndex = 26;
			this.grpInboundSrv.TabStop = false;
			this.grpInboundSrv.Text = "Inbound Servers";
			// 
			// m_listServersInbound
			// 
			this.m_listServersInbound.ListType = com.welnotia.controls.ListEditorType.FQDN;
			this.m_listServersInbound.Location = new System.Drawing.Point(8, 24);
			this.m_listServersInbound.Name = "m_listServersInbound";
			this.m_listServersInbound.Size = new System.Drawing.Size(184, 96);
			this.m_listServersInbound.TabIndex = 5;
			this.m_listServersInbound.Values = ((ArrayList)(resources.GetObject("m_listServersInbound.Values")));
			this.m_listServersInbound.ListChanged += new com.welnotia.controls.ListChangedEventHandler(this.OnInboundSourceChanged);
			// 
			// grpInboundDest
			// 
			this.grpInboundDest.Controls.AddRange(new System.Windows.Forms.Control[] {
																						 this.m_txtInboundHost,
																						 this.label11,
																						 this.label12,
																						 this.m_InboundPort});
			this.grpInboundDest.Location = new System.Drawing.Point(240, 64);
			this.grpInboundDest.Name = "grpInboundDest";
			this.grpInboundDest.Size = new System.Drawing.Size(208, 136);
			this.grpInboundDest.TabIndex = 25;
			this.grpInboundDest.TabStop = false;
			this.grpInboundDest.Text = "Inbound Destination";
			// 
			// m_txtInboundHost
			// 
			this.m_txtInboundHost.Location = new System.Drawing.Point(56, 48);
			this.m_txtInboundHost.Name = "m_txtInboundHost";
			this.m_txtInboundHost.Size = new System.Drawing.Size(144, 20);
			this.m_txtInboundHost.TabIndex = 2;
			this.m_txtInboundHost.TextChanged += new System.EventHandler(this.OnInboundDestChanged);
			// 
			// label11
			// 
			this.label11.Location = new System.Drawing.Point(8, 51);
			this.label11.Name = "label11";
			this.label11.Size = new System.Drawing.Size(40, 14);
			this.label11.TabIndex = 21;
			this.label11.Text = "Host";
			// 
			// label12
			// 
			this.label12.Location = new System.Drawing.Point(8, 82);
			this.label12.Name = "label12";
			this.label12.Size = new System.Drawing.Size(32, 16);
			this.label12.TabIndex = 22;
			this.label12.Text = "Port:";
			// 
			// m_InboundPort
			// 
			this.m_InboundPort.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.m_InboundPort.Location = new System.Drawing.Point(56, 80);
			this.m_InboundPort.Name = "m_InboundPort";
			this.m_InboundPort.Size = new System.Drawing.Size(64, 20);
			this.m_InboundPort.TabIndex = 20;
			this.m_InboundPort.Value = int.MinValue;
			this.m_InboundPort.TextChanged += new System.EventHandler(this.OnInboundPortChanged);
			// 
			// m_cbInbound
			// 
			this.m_cbInbound.Location = new System.Drawing.Point(8, 8);
			this.m_cbInbound.Name = "m_cbInbound";
			this.m_cbInbound.Size = new System.Drawing.Size(104, 16);
			this.m_cbInbound.TabIndex = 0;
			this.m_cbInbound.Text = "Inbound Relay";
			this.m_cbInbound.CheckedChanged += new System.EventHandler(this.OnEnableInbound);
			// 
			// groupBox2
			// 
			this.groupBox2.Anchor = System.Windows.Forms.AnchorStyles.None;
			this.groupBox2.Controls.AddRange(new System.Windows.Forms.Control[] {
																					this.m_cbDCXusers,
																					this.m_grpSendToIXMEFEN,
																					this.m_cbEnableSMTP,
																					this.m_txtSmtpPort,
																					this.lblPort});
			this.groupBox2.Location = new System.Drawing.Point(252, 34);
			this.groupBox2.Name = "groupBox2";
			this.groupBox2.Size = new System.Drawing.Size(240, 240);
			this.groupBox2.TabIndex = 20;
			this.groupBox2.TabStop = false;
			this.groupBox2.Text = "General Settings";
			// 
			// m_cbDCXusers
			// 
			this.m_cbDCXusers.Location = new System.Drawing.Point(16, 48);
			this.m_cbDCXusers.Name = "m_cbDCXusers";
			this.m_cbDCXusers.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
			this.m_cbDCXusers.Size = new System.Drawing.Size(200, 24);
			this.m_cbDCXusers.TabIndex = 21;
			this.m_cbDCXusers.Text = "From SDX users only";
			this.m_cbDCXusers.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.m_cbDCXusers.CheckedChanged += new System.EventHandler(this.OnSMTPDCXUsersOnly);
			// 
			// m_grpSendToIXMEFEN
			// 
			this.m_grpSendToIXMEFEN.Controls.AddRange(new System.Windows.Forms.Control[] {
																						 this.m_grpMailIs,
																						 this.m_radMailContains,
																						 this.m_radIXMEFENAll});
			this.m_grpSendToIXMEFEN.Location = new System.Drawing.Point(12, 80);
			this.m_grpSendToIXMEFEN.Name = "m_grpSendToIXMEFEN";
			this.m_grpSendToIXMEFEN.Size = new System.Drawing.Size(216, 152);
			this.m_grpSendToIXMEFEN.TabIndex = 20;
			this.m_grpSendToIXMEFEN.TabStop = false;
			this.m_grpSendToIXMEFEN.Text = "Send to IXMEFEN";
			// 
			// m_grpMailIs
			// 
			this.m_grpMailIs.Controls.AddRange(new System.Windows.Forms.Control[] {
																					  this.m_cbIXMEFENConfid,
																					  this.m_cbIXMEFENSubject});
			this.m_grpMailIs.Location = new System.Drawing.Point(8, 72);
			this.m_grpMailIs.Name = "m_grpMailIs";
			this.m_grpMailIs.Size = new System.Drawing.Size(200, 72);
			this.m_grpMailIs.TabIndex = 4;
			this.m_grpMailIs.TabStop = false;
			this.m_grpMailIs.Text = "Mail Is";
			// 
			// m_cbIXMEFENConfid
			// 
			this.m_cbIXMEFENConfid.Location = new System.Drawing.Point(14, 24);
			this.m_cbIXMEFENConfid.Name = "m_cbIXMEFENConfid";
			this.m_cbIXMEFENConfid.Size = new System.Drawing.Size(132, 16);
			this.m_cbIXMEFENConfid.TabIndex = 1;
			this.m_cbIXMEFENConfid.Text = "Confidential mail only";
			this.m_cbIXMEFENConfid.CheckedChanged += new System.EventHandler(this.OnSendToIXMEFENChanged);
			// 
			// m_cbIXMEFENSubject
			// 
			this.m_cbIXMEFENSubject.Location = new System.Drawing.Point(14, 48);
			this.m_cbIXMEFENSubject.Name = "m_cbIXMEFENSubject";
			this.m_cbIXMEFENSubject.Size = new System.Drawing.Size(172, 16);
			this.m_cbIXMEFENSubject.TabIndex = 2;
			this.m_cbIXMEFENSubject.Text = "Subject line starts with SDX";
			this.m_cbIXMEFENSubject.CheckedChanged += new System.EventHandler(this.OnSendToIXMEFENChanged);
			// 
			// m_radMailContains
			// 
			this.m_radMailContains.Location = new System.Drawing.Point(20, 48);
			this.m_radMailContains.Name = "m_radMailContains";
			this.m_radMailContains.Size = new System.Drawing.Size(104, 16);
			this.m_radMailContains.TabIndex = 3;
			this.m_radMailContains.Text = "Where mail is:";
			this.m_radMailContains.CheckedChanged += new System.EventHandler(this.OnSendToIXMEFENChanged);
			// 
			// m_radIXMEFENAll
			// 
			this.m_radIXMEFENAll.Checked = true;
			this.m_radIXMEFENAll.Location = new System.Drawing.Point(20, 24);
			this.m_radIXMEFENAll.Name = "m_radIXMEFENAll";
			this.m_radIXMEFENAll.Size = new System.Drawing.Size(176, 16);
			this.m_radIXMEFENAll.TabIndex = 0;
			this.m_radIXMEFENAll.TabStop = true;
			this.m_radIXMEFENAll.Text = "All mail with IXMEFEN recipients";
			this.m_radIXMEFENAll.CheckedChanged += new System.EventHandler(this.OnSendToIXMEFENChanged);
			// 
			// m_cbEnableSMTP
			// 
			this.m_cbEnableSMTP.Location = new System.Drawing.Point(16, 24);
			this.m_cbEnableSMTP.Name = "m_cbEnableSMTP";
			this.m_cbEnableSMTP.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
			this.m_cbEnableSMTP.Size = new System.Drawing.Size(96, 18);
			this.m_cbEnableSMTP.TabIndex = 15;
			this.m_cbEnableSMTP.Text = "Enable SMTP";
			this.m_cbEnableSMTP.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.m_cbEnableSMTP.CheckedChanged += new System.EventHandler(this.OnEnableSMTP);
			// 
			// m_txtSmtpPort
			// 
			this.m_txtSmtpPort.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.m_txtSmtpPort.Location = new System.Drawing.Point(184, 23);
			this.m_txtSmtpPort.MaxLength = 4;
			this.m_txtSmtpPort.Name = "m_txtSmtpPort";
			this.m_txtSmtpPort.Size = new System.Drawing.Size(32, 20);
			this.m_txtSmtpPort.TabIndex = 18;
			this.m_txtSmtpPort.Text = "25";
			this.m_txtSmtpPort.Value = 25;
			this.m_txtSmtpPort.TextChanged += new System.EventHandler(this.OnSmtpPortChanged);
			// 
			// lblPort
			// 
			this.lblPort.Enabled = false;
			this.lblPort.Location = new System.Drawing.Point(144, 25);
			this.lblPort.Name = "lblPort";
			this.lblPort.Size = new System.Drawing.Size(32, 16);
			this.lblPort.TabIndex = 17;
			this.lblPort.Text = "Port:";
			// 
			// MainForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(795, 481);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.m_tabctrlMain,
																		  this.m_btnExit,
																		  this.m_btnSave,
																		  this.m_statusBar,
																		  this.m_ToolBar});
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.Name = "MainForm";
			this.ShowInTaskbar = false;
			this.Text = "SDX Onsite";
			this.SizeChanged += new System.EventHandler(this.OnSizeChanged);
			this.VisibleChanged += new System.EventHandler(this.MainForm_VisibleChanged);
			((System.ComponentModel.ISupportInitialize)(this.m_statusPanelService)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.m_statusPanelEvent)).EndInit();
			this.m_grpWatch.ResumeLayout(false);
			this.m_tabCtrlWatch.ResumeLayout(false);
			this.m_tabBasic.ResumeLayout(false);
			this.m_tabBasic.PerformLayout();
			this.m_tabUser.ResumeLayout(false);
			this.m_tabUser.PerformLayout();
			this.m_tabFilterField.ResumeLayout(false);
			this.m_tabFilterField.PerformLayout();
			this.m_tabUrl.ResumeLayout(false);
			this.m_tabctrlMain.ResumeLayout(false);
			this.m_tabWatches.ResumeLayout(false);
			this.m_tabSMTP.ResumeLayout(false);
			this.m_tabCtrlSMTPRelay.ResumeLayout(false);
			this.m_tabRelaySettings.ResumeLayout(false);
			this.groupBox3.ResumeLayout(false);
			this.m_grpSmartHost.ResumeLayout(false);
			this.m_grpSmartHost.PerformLayout();
			this.m_tabFilterToWatch.ResumeLayout(false);
			this.m_tabInbound.ResumeLayout(false);
			this.grpInboundSrv.ResumeLayout(false);
			this.grpInboundDest.ResumeLayout(false);
			this.grpInboundDest.PerformLayout();
			this.groupBox2.ResumeLayout(false);
			this.groupBox2.PerformLayout();
			this.m_grpSendToIXMEFEN.ResumeLayout(false);
			this.m_grpMailIs.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion
		
		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		static void Main() 
		{
			// The form is built before Run is called, so all of the constructor's registry,
			// service and config work finishes first.
			SingleApplication.Run(new MainForm());
		}
		
		#region Service Status Related Methods

		/// <summary>
		/// This maps the service state to the toolbar. Paused allows Start, which means Continue,
		/// and Stop. Pending states disable every button.
		/// </summary>
		private void DisplayBasedOnStatus( ServiceControllerStatus status )
		{
			// The first two tests form an if/else-if pair and the rest are separate ifs. A status
			// equals only one value, so at most one block runs. ContinuePending matches none of
			// them and leaves the buttons and panel as they were.
			if ( status.Equals( ServiceControllerStatus.Stopped ) )
			{
				SetStatusPanelText( true, "Stopped", EventLogEntryType.Information );
				m_tbStart.Enabled = true;
				m_tbStop.Enabled = false;
				m_tbPause.Enabled = false;
				m_tbRestart.Enabled = false;
			}
			else if ( status.Equals( ServiceControllerStatus.StartPending ) )
			{
				SetStatusPanelText( true, "Starting...", EventLogEntryType.Information );
				m_tbStart.Enabled = false;
				m_tbStop.Enabled = false;
				m_tbPause.Enabled = false;
				m_tbRestart.Enabled = false;
			}
			if ( status.Equals( ServiceControllerStatus.Running ) )
			{
				SetStatusPanelText( true, "Started", EventLogEntryType.Information );
				m_tbStart.Enabled = false;
				m_tbStop.Enabled = true;
				m_tbPause.Enabled = true;
				m_tbRestart.Enabled = true;
			}
			if ( status.Equals(ServiceControllerStatus.PausePending ) )
			{
				SetStatusPanelText( true, "Pausing...", EventLogEntryType.Information );
				m_tbStart.Enabled = false;
				m_tbStop.Enabled = false;
				m_tbPause.Enabled = false;
				m_tbRestart.Enabled = false;
			}
			if ( status.Equals( ServiceControllerStatus.StopPending ) )
			{
				SetStatusPanelText( true, "Stopping...", EventLogEntryType.Information );
				m_tbStart.Enabled = false;
				m_tbStop.Enabled = false;
				m_tbPause.Enabled = false;
				m_tbRestart.Enabled = false;
			}
			if ( status.Equals( ServiceControllerStatus.Paused ) )
			{
				SetStatusPanelText( true, "Paused", EventLogEntryType.Information );
				m_tbStart.Enabled = true;
				m_tbStop.Enabled = true;
				m_tbPause.Enabled = false;
				m_tbRestart.Enabled = false;
			}
		}

		private void SetServiceStatus( ServiceControllerStatus status )
		{
			// Without an installed service or a service manager the request is ignored, with no
			// message.
			if ( !m_bServiceInstalled || m_bNoServiceManager )
				return;

			string sAction = "";
			// For example, STATUS_WAIT_TIMEOUT_SECS of 30 gives a TimeSpan of 0 hours, 0 minutes
			// and 30 seconds. Each of Start, Stop and Pause waits at most that long.
			TimeSpan timeout = new TimeSpan( 0,0, STATUS_WAIT_TIMEOUT_SECS );
			try
			{
				if ( status.Equals( ServiceControllerStatus.Running ) )
				{
					sAction = "Start";
					// Starting from Stopped calls Start, and from Paused calls Continue. Any other
					// state sends no command and only waits.
					if ( m_SrvCtrlOnsite.Status.Equals(ServiceControllerStatus.Stopped 
						) )
						m_SrvCtrlOnsite.Start();
					else if ( m_SrvCtrlOnsite.Status.Equals( ServiceControllerStatus.Paused 
						) )
						m_SrvCtrlOnsite.Continue();

					// The buttons are disabled before WaitForStatus blocks the calling thread,
					// which is the UI thread when this comes from a toolbar click.
					DisplayBasedOnStatus( ServiceControllerStatus.StartPending );
					if ( ! m_SrvCtrlOnsite.Status.Equals( ServiceControllerStatus.Running ) )
					{
						// WaitForStatus throws System.ServiceProcess.TimeoutException if the
						// target state is not reached in time. The catch below reports it and
						// skips the final display update.
						m_SrvCtrlOnsite.WaitForStatus( ServiceControllerStatus.Running, timeout );
						DisplayBasedOnStatus( ServiceControllerStatus.Running );
					}
				}
				else if ( status.Equals( ServiceControllerStatus.Stopped ) )
				{
					sAction = "Stop";
					// Stop is sent from Running or Paused. A pending state sends nothing and
					// leaves the display unchanged.
					if ( m_SrvCtrlOnsite.Status.Equals(
						ServiceControllerStatus.Running ) || m_SrvCtrlOnsite.Status.Equals(ServiceControllerStatus.Paused ) )
					{
						m_SrvCtrlOnsite.Stop();
						DisplayBasedOnStatus( ServiceControllerStatus.StopPending );
						if ( ! m_SrvCtrlOnsite.Status.Equals( ServiceControllerStatus.Stopped ) )
						{
							m_SrvCtrlOnsite.WaitForStatus( ServiceControllerStatus.Stopped, timeout );
							DisplayBasedOnStatus( ServiceControllerStatus.Stopped );
						}
					}
				}
				else if ( status.Equals( ServiceControllerStatus.Paused ) )
				{
					sAction = "Pause";
					// Pause is sent only from Running. A paused or stopped service is left as it
					// is.
					if ( m_SrvCtrlOnsite.Status.Equals( ServiceControllerStatus.Running ) )
					{
						m_SrvCtrlOnsite.Pause();
						DisplayBasedOnStatus( ServiceControllerStatus.PausePending );
						if ( ! m_SrvCtrlOnsite.Status.Equals( ServiceControllerStatus.Paused ) )
						{
							m_SrvCtrlOnsite.WaitForStatus( ServiceControllerStatus.Paused, timeout );
							DisplayBasedOnStatus( ServiceControllerStatus.Paused );
						}
					}
				}
			}
			catch ( System.ServiceProcess.TimeoutException )
			{
				// sAction tells which step timed out. During a restart it can be either Stop or
				// Start, and the ERROR marker comes from the type switch in SetStatusPanelText.
				SetStatusPanelText( true, "Timed out trying to " + sAction + ", Service is " + 
					m_SrvCtrlOnsite.Status.ToString() , EventLogEntryType.Error );
			}
		}

		/// <summary>
		/// This matches SetStatusPanelText's signature, so Invoke can call that method again on the
		/// form's thread with the same three arguments.
		/// </summary>
		private delegate void SetStatusPanelTextCallback(bool bService, string sMsg, EventLogEntryType type);

		private void SetStatusPanelText( bool bService, string sMsg, EventLogEntryType type )
		{
			// EntryWritten is raised off the UI thread, so the panel update is marshalled to the
			// form's thread with Invoke.
			if (this.InvokeRequired)
			{
				// Invoke blocks the event-log thread until the UI thread has run the update. The
				// second call then takes the else branch.
				this.Invoke( new MainForm.SetStatusPanelTextCallback(this.SetStatusPanelText), new object[]{bService, sMsg , type});
			}
			else
			{
				StringBuilder buf = new StringBuilder();
				StatusBarPanel panel;
				// The default prefix is the event panel's own. Service messages replace it with
				// their own prefix and go to the service panel.
				string sMessage = "Last Event: ";
				if ( bService )
				{
					panel = m_statusPanelService;
					sMessage = "Service: ";
				}
				else
					panel = m_statusPanelEvent;

				buf.Append( sMessage );
				// Only Error and Warning add a marker. Information and the other types show the
				// bare message. For example, (false, "Disk full", Warning) gives "Last Event:
				// WARNING: Disk full" in the event panel.
				switch( type )
				{
					case EventLogEntryType.Error:
						buf.Append( "ERROR: " );
						break;
					case EventLogEntryType.Warning:
						buf.Append( "WARNING: " );
						break;
				}
				buf.Append( sMsg );
				panel.Text = buf.ToString();
			}
		}

		private void LogEventWritten( object sender, System.Diagnostics.EntryWrittenEventArgs e )
		{
			// A message that starts with a line break has index 0. It fails the > 0 test below and
			// is shown whole.
			string sMsg = e.Entry.Message;
			char[] chrs = new char[]{ '\n', '\r' };
			// Only the first line of the entry is shown, to keep the status panel on one line. For
			// example, "Stopped\r\nReason: x" becomes "Stopped".
			if ( sMsg.IndexOfAny( chrs ) > 0 )
				sMsg = sMsg.Substring( 0, sMsg.IndexOfAny( chrs ) );

			SetStatusPanelText( false, sMsg, e.Entry.EntryType );
		}
		#endregion

		#region Configure service

		/// <summary>
		/// The title shows the config path, with " *" added while there are unsaved changes.
		/// </summary>
		private void SetWindowText()
		{
			StringBuilder buf = new StringBuilder();
			buf.Append( "SDX Onsite" );
			buf.Append( " - " );
			buf.Append( m_cfg.ConfigPath );
			if ( m_cfg.Modified )
				buf.Append( " *" );
			this.Text = buf.ToString();

		}
		/// <summary>
		/// ServiceRunning is false whenever the service cannot be queried, that is, when it is not
		/// installed or there is no service manager.
		/// </summary>
		private void ConfigureService()
		{
			ConfigureServiceDialog dlg = new ConfigureServiceDialog();
			dlg.Icon = this.Icon;
			if ( m_bServiceInstalled && !m_bNoServiceManager )
				dlg.ServiceRunning = m_SrvCtrlOnsite.Status.Equals(ServiceControllerStatus.Running );
			else
				dlg.ServiceRunning = false;
			dlg.SetConfig( m_cfg );
			DialogResult result = dlg.ShowDialog( this );
			dlg.Dispose();
			// The config is saved only when the dialog returned OK and something in m_cfg changed.
			if ( result == DialogResult.OK && m_cfg.Modified )
				SaveConfig();
		}

		private string BrowseForFolder( string sStartFrom )
		{
			string ret = null;
			// An empty or null start path falls back to the root of C:.
			if ( sStartFrom != null && sStartFrom.Length > 0 )
				m_folderBrowser.SelectedPath = sStartFrom;
			else
				m_folderBrowser.SelectedPath = @"C:\";

			// Null is returned on cancel, or when the chosen path is empty or no longer exists.
			if ( m_folderBrowser.ShowDialog( this ) == DialogResult.OK )
			{
				if ( m_folderBrowser.SelectedPath != null &&
					 m_folderBrowser.SelectedPath.Length > 0 &&
					 Directory.Exists( m_folderBrowser.SelectedPath ) )
					 ret = m_folderBrowser.SelectedPath;
			}
			return ret;
		}

		/// <summary>
		/// When m_cfg.Modified is false nothing is checked or written. Only the Save button and the
		/// title are refreshed at the end.
		/// </summary>
		private void SaveConfig()
		{
			if ( m_cfg.Modified )
			{
				bool bWatchValidated = true;
				ArrayList watches = m_cfg.ServiceConf.Watches;
				// Watches are checked in config order. Because the config list and the list box
				// stay aligned, i is also the list box index used further down.
				for ( int i = 0; i < watches.Count; i++ )
				{
					WatchConfig watch = (WatchConfig)watches[i];
					WatchConfig.Valid valid = watch.ValidateWatch();
					if ( valid != WatchConfig.Valid.WATCH_OK )
					{
						// WatchErrors is indexed by the numeric value of the Valid enum. The array
						// order has to follow the enum order.
						string sError = WatchConfig.WatchErrors[(int)valid];
						Control focusCtrl = null;
						TabPage watchTab = null;
						// A Valid value without a case here still shows its message and selects
						// the watch, but no sub-tab or control is focused. Focus is set before the
						// list selection changes, so the watch is loaded into the editor after the
						// control already has focus.
						switch ( valid )
						{
							case WatchConfig.Valid.NO_PATH:
							case WatchConfig.Valid.NO_SUCH_PATH:
								focusCtrl = m_txtPath;
								watchTab = m_tabBasic;
								break;
							case WatchConfig.Valid.NO_FILTER:
								focusCtrl = m_txtNewFilter;
								watchTab = m_tabBasic;
								break;
							case WatchConfig.Valid.NO_FILTER_FIELD:
								focusCtrl = m_cmbFieldToMatch;
								watchTab = m_tabFilterField;
								break;
							case WatchConfig.Valid.ALT_URL_BAD:
								focusCtrl = m_urlSelector;
								watchTab = m_tabUrl;
								break;
						}

						MessageBox.Show( this,
							sError,
							"SDX Onsite", MessageBoxButtons.OK);
						m_tabctrlMain.SelectedTab = m_tabWatches;
						if ( watchTab != null )
							m_tabCtrlWatch.SelectedTab = watchTab;
						if ( focusCtrl != null )
							focusCtrl.Focus();
						// Selecting the failing watch raises SelectedIndexChanged, which loads it
						// into the editor. The break means only the first invalid watch is
						// reported.
						m_listWatches.SelectedIndex = i;
						bWatchValidated = false;
						break;
					}
				}

				if ( bWatchValidated )
				{
					string sMsg;
					TabPage tabPage;
					Control focusCtrl;
					// SMTP settings are only checked once every watch has passed. A config failing
					// both shows just the watch error.
					if ( ! ValidateSMTP( out sMsg, out tabPage, out focusCtrl ) )
					{
						bWatchValidated = false;
						MessageBox.Show( this,
							sMsg,
							"SDX Onsite", MessageBoxButtons.OK);
						m_tabctrlMain.SelectedTab = m_tabSMTP;
						if ( tabPage != null )
							m_tabCtrlSMTPRelay.SelectedTab = tabPage;
						if ( focusCtrl != null )
							focusCtrl.Focus();
					}
				}
				// A failed check leaves m_cfg.Modified set, so the Save button stays enabled and
				// the title keeps its " *" marker.
				if ( bWatchValidated )
				{
					// When SaveConfig returns false, the user is only sent to the event log and
					// nothing else changes here.
					if ( m_cfg.SaveConfig() )
					{
						// The restart offer needs three things: the service installed, a service
						// manager, and the service currently Running. A stopped or paused service
						// is not offered one.
						if ( m_bServiceInstalled && !m_bNoServiceManager &&
							m_SrvCtrlOnsite.Status.Equals(ServiceControllerStatus.Running ) )
						{
							if ( DialogResult.Yes == MessageBox.Show( this,
								"The config has changed do you wish to restart the service to apply changes now?",
								"SDX Onsite",
								MessageBoxButtons.YesNo,
								MessageBoxIcon.Question) )
							{
								// Restart is stop then start. Each call blocks for up to
								// STATUS_WAIT_TIMEOUT_SECS waiting for the target state.
								SetServiceStatus( ServiceControllerStatus.Stopped );
								SetServiceStatus( ServiceControllerStatus.Running );
							}
						}
					}
					else
					{
						MessageBox.Show( this,
							"An error occured when writing the config, check the IXMEFEN event log"
							,
							"IXMEFEN Onsite", MessageBoxButtons.OK);
					}
				}
			}
			// This runs whether or not anything was saved, so the Save button and the " *" title
			// marker follow m_cfg.Modified after a failed validation too.
			m_btnSave.Enabled = m_cfg.Modified;
			SetWindowText();

		}

		private void EnableFilterSettings()
		{
			// Field filtering is only offered when no attachment field is set and the discovery
			// method is NONE. OnFilterField applies the same rule when the box is ticked.
			bool bEnable = ( m_cfg.ServiceConf.AttachField == null || 
				m_cfg.ServiceConf.AttachField.Length == 0 ) &&
				m_cfg.ServiceConf.DiscoveryMethod == Discovery.NONE;

			if ( bEnable )
			{
				// A missing, empty or unset sample file path leaves both the field combo and
				// m_hashFields as they were.
				if ( m_cfg.ServiceConf.FileAllFields != null && 
					m_cfg.ServiceConf.FileAllFields.Length > 0  && 
					File.Exists( m_cfg.ServiceConf.FileAllFields ) )
				{
					//get a list of fields
					ParserLoader loader = new ParserLoader();
					// The parser is built from the whole config. ParsePCL takes the sample file
					// path and returns a string, which ExtractFields then scans.
					ParserProxy parser = loader.NewParser( m_cfg );
					string pcl = parser.ParsePCL( m_cfg.ServiceConf.FileAllFields );
					m_hashFields.Clear();
					// This fills m_hashFields with field names from the sample file, each mapped
					// to a list of values. FilterFieldChanged takes the first value as the
					// default, and lookups ignore case.
					parser.ExtractFields( pcl, ref m_hashFields, true );
					m_cmbFieldToMatch.Items.Clear();
					foreach ( string field in m_hashFields.Keys )
						m_cmbFieldToMatch.Items.Add( field );
				}
			}
			else
			{
				//lets suppose someone did it by other means - ie svr editor
				m_cbFilterField.Checked = false;
			}
		}
		#endregion

		#region Field Watch Related Code

		private void m_btnAddWatch_Click(object sender, System.EventArgs e)
		{
			// This keeps the edit-control handlers from saving into the previously selected watch
			// while the new one is being added and selected.
			m_bSelectionChanging = true;

			string sSelPath = BrowseForFolder( m_txtPath.Text );

			if ( sSelPath != null )
			{
				WatchConfig watch = new WatchConfig();
				watch.Path = sSelPath;
				watch.Enabled = true;
				// AddWatch can refuse the watch. If it does, nothing is added to the list and the
				// folder choice is dropped without a message.
				if ( m_cfg.ServiceConf.AddWatch( watch ) )
				{
					m_listWatches.Items.Add( watch );
					// Setting SelectedIndex raises SelectedIndexChanged, which loads the new watch
					// through PopulateWatch. PopulateWatch clears m_bSelectionChanging when it
					// finishes.
					m_listWatches.SelectedIndex = m_listWatches.Items.Count - 1;
					m_txtPath.Text = sSelPath;
					// Assigning Text from code leaves TextBox.Modified false, and WatchModified
					// only sees path edits through Modified. It is set here so SaveCurrentWatch
					// writes the new path.
					m_txtPath.Modified = true;
					// SaveCurrentWatch writes into m_listWatches.Items[m_idxCurrentWatch]. The
					// index must point at the watch just appended before the save runs.
					m_idxCurrentWatch = m_listWatches.Items.Count - 1;
					SaveCurrentWatch();
				}
			}
			m_bSelectionChanging = false;
		}

		private void m_btnRemoveWatch_Click(object sender, System.EventArgs e)
		{
			DialogResult dlgRes = MessageBox.Show( this,
				"This will remove the selected watch, are you sure?",
				"IXMEFEN Onsite", MessageBoxButtons.OKCancel);
			if ( dlgRes == DialogResult.OK )
			{
				// This relies on a selected watch. m_listWatches_SelectedIndexChanged enables this
				// button only when SelectedIndex is 0 or more.
				m_cfg.ServiceConf.RemoveWatch( m_listWatches.SelectedIndex );
				// The config entry and the list item are removed at the same index, keeping the
				// two collections aligned.
				m_listWatches.Items.RemoveAt( m_listWatches.SelectedIndex );
				// Resetting the index stops later saves from writing into the item that moved into
				// the removed slot.
				m_idxCurrentWatch = -1;
				PopulateWatch( null );
			}
			m_btnSave.Enabled = m_cfg.Modified;
			SetWindowText();
		}

		private void OnCheckEnhanced(object sender, System.EventArgs e)
		{
			if ( ! m_bSelectionChanging )
				SaveCurrentWatch();
		}

		/// <summary>
		/// This is also called directly, with null arguments, after the configure dialog closes, so
		/// it reloads the selected watch from m_cfg. With nothing selected, the editor keeps what
		/// it showed and m_idxCurrentWatch stays unchanged.
		/// </summary>
		private void m_listWatches_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if ( m_bSavingWatch )
				return;

			m_bSelectionChanging = true;
			if ( m_listWatches.SelectedIndex >= 0 )
			{
				PopulateWatch( (WatchConfig)m_listWatches.Items[m_listWatches.SelectedIndex]);
				m_idxCurrentWatch = m_listWatches.SelectedIndex;
			}
			m_btnRemoveWatch.Enabled = m_listWatches.SelectedIndex >= 0;
			m_bSelectionChanging = false;
		}

		/// <summary>
		/// Passing null clears the path and credential fields and disables the editing inputs. It
		/// does not change m_idxCurrentWatch. PopulateWatch always clears m_bSelectionChanging at
		/// the end, whatever value it had on entry, so a caller's own setting of that flag does not
		/// outlast this call.
		/// </summary>
		private void PopulateWatch( WatchConfig watch )
		{
			m_bSelectionChanging = true;

			if ( watch != null )
			{
				// These assignments raise the TextChanged and CheckedChanged handlers. Each of
				// those that saves checks m_bSelectionChanging first, so the half-loaded watch is
				// not written back.
				m_txtPath.Text = watch.Path;
				m_listBoxFilters.Items.Clear();
				string[] filts = watch.Filters;
				if ( filts != null && filts.Length > 0 )
					m_listBoxFilters.Items.AddRange( filts );

				m_cbEnabled.Checked = watch.Enabled;
				m_cbUser.Checked = watch.ConnectAsUser;
				m_txtUsername.Enabled = m_cbUser.Checked;
				m_txtPasswd.Enabled = m_cbUser.Checked;
				// When the watch does not log in as a user, the boxes are not set here. They are
				// cleared only if LoginAsChanged runs because m_cbUser went from ticked to
				// unticked.
				if ( watch.ConnectAsUser )
				{
					m_txtUsername.Text = watch.Username;
					m_txtPasswd.Text = watch.Password;
				}

				//filter field settings
				if ( watch.FilterField != null )
				{
					// A stored field that the sample file did not list is added to the combo, so
					// it still shows and can be picked again.
					m_cmbFieldToMatch.Text = watch.FilterField;
					if ( ! m_cmbFieldToMatch.Items.Contains( watch.FilterField ) )
						m_cmbFieldToMatch.Items.Add( watch.FilterField );
				}
				else
				{
					m_cmbFieldToMatch.Text = "";
				}
				
				m_txtFieldValue.Text = watch.FilterFieldValue;
				switch ( watch.FilterType )
				{
					// The NONE_* filter types load into the same radio as their plain
					// counterparts. A watch of type NONE leaves the radios as they were.
					case FieldFilterType.EQUALS:
					case FieldFilterType.NONE_EQUAL:
						m_radioEquals.Checked = true;
						break;
					case FieldFilterType.NOT_EQUALS:
					case FieldFilterType.NONE_NOT_EQUAL:
						m_radioNotequal.Checked = true;
						break;
					case FieldFilterType.CONTAINS:
					case FieldFilterType.NONE_CONTAINS:
						m_radioContains.Checked = true;
						break;
				}
				m_txtFilteredFolder.Text = watch.FilterFolder;

				//alt url
				if ( watch.AlternateUrl != null && watch.AlternateUrl.Length > 0 )
				{
					m_urlSelector.AbsoluteURL = watch.AlternateUrl;
				}
				else
				{
					m_urlSelector.AbsoluteURL = "";
				}

				m_cbEnhanced.Checked = watch.SendEnhanced;
				
				// The load itself changed several controls, so the flag is cleared here. That way
				// WatchModified only reports edits made after the watch was shown.
				m_bWatchModified = false;
			}
			else
			{
				// In the null branch the filter list box keeps its items, and the field-filter
				// values and URL are not cleared. The controls that edit them are disabled below.
				m_txtPath.Text = "";
				m_txtNewFilter.Text = "";
				m_cbEnabled.Checked = false;
				m_txtUsername.Text = "";
				m_txtPasswd.Text = "";
				m_txtUsername.Enabled = false;
				m_txtPasswd.Enabled = false;
			}

			m_txtNewFilter.Enabled = (watch != null);
			m_cbEnabled.Enabled = (watch != null);

			
			m_btnBrowse.Enabled = (watch != null);
			m_btnAddFilter.Enabled = (watch != null);
			m_btnRemoveFilter.Enabled = (watch != null);
			m_cbUser.Enabled = (watch != null);
			m_btnImpersonate.Enabled = (watch != null);
			m_cbEnhanced.Enabled = (watch != null);

			//filter field
			m_cmbFieldToMatch.Enabled = ( watch != null && watch.FilterType != FieldFilterType.NONE );
			m_txtFieldValue.Enabled = ( watch != null && watch.FilterType != FieldFilterType.NONE );
			m_radioEquals.Enabled = ( watch != null && watch.FilterType != FieldFilterType.NONE );
			m_radioNotequal.Enabled = ( watch != null && watch.FilterType != FieldFilterType.NONE );
			m_radioContains.Enabled = ( watch != null && watch.FilterType != FieldFilterType.NONE );
			m_txtFilteredFolder.Enabled = ( watch != null && watch.FilterType != FieldFilterType.NONE );
			// m_bSelectionChanging is still true here. OnFilterField, raised by this assignment,
			// therefore does not save back into the watch.
			m_cbFilterField.Checked = ( watch != null && watch.FilterType != FieldFilterType.NONE );

			//alt url
			m_cbAlternateURL.Checked = ( watch != null && watch.AlternateUrl != null && watch.AlternateUrl.Length > 0 );
			m_urlSelector.Enabled = m_cbAlternateURL.Checked; 

			// This refreshes the Add and Remove filter buttons for the newly loaded filter list
			// and the cleared entry box.
			FilterEntered( null, null );
			WatchFilterSelected( null, null );
			m_bSelectionChanging = false;
		}

		/// <summary>
		/// This returns true both when it saved and when there was nothing to save, so the result
		/// does not tell the two apart.
		/// </summary>
		private bool SaveCurrentWatch()
		{
			bool ret = false;
			if ( WatchModified() )
			{
				m_bSavingWatch = true;
				string[] filters = new string[m_listBoxFilters.Items.Count];
				// Filters are stored in the order they appear in the list box.
				m_listBoxFilters.Items.CopyTo( filters, 0 );
				// WatchModified returned true, which only happens when m_idxCurrentWatch is 0 or
				// more, so this index is valid for the list.
				WatchConfig watch = (WatchConfig)m_listWatches.Items[m_idxCurrentWatch];

				watch.Path = m_txtPath.Text;
				watch.Filters = filters;
				watch.Enabled = m_cbEnabled.Checked;
				// Username and password are copied even when Login as user is unticked. In that
				// case LoginAsChanged has already emptied both boxes.
				watch.Username = m_txtUsername.Text;
				watch.Password = m_txtPasswd.Text;
				watch.SendEnhanced = m_cbEnhanced.Checked;

				//alt url
				if ( m_cbAlternateURL.Checked )
				{
					watch.AlternateUrl = m_urlSelector.AbsoluteURL;
				}
				else
				{
					watch.AlternateUrl = null;
				}
				
				if ( m_cbFilterField.Checked )
				{
					watch.FilterField = m_cmbFieldToMatch.Text;
					watch.FilterFolder = m_txtFilteredFolder.Text;
					watch.FilterFieldValue = m_txtFieldValue.Text;
					if ( m_radioContains.Checked )
						watch.FilterType = FieldFilterType.CONTAINS;
					else if ( m_radioNotequal.Checked )
						watch.FilterType = FieldFilterType.NOT_EQUALS;
					else
						watch.FilterType = FieldFilterType.EQUALS;
				}
				else
				{
					// Only the type is reset. The stored field, value and folder stay on the watch
					// and come back if filtering is ticked again.
					watch.FilterType = FieldFilterType.NONE;
				}

				ret = true;
				// UpdateWatch gets the object just edited, at the same index, so the config list
				// and the list box stay aligned.
				m_cfg.ServiceConf.UpdateWatch( watch, m_idxCurrentWatch );
				// The same object is stored back so the list box redraws its text from the updated
				// watch.
				m_listWatches.Items[m_idxCurrentWatch] = watch;
				m_bSavingWatch = false;

				// The SMTP tab is reloaded after each watch save because its save-to-watch combo
				// lists the watch paths.
				PopulateSMTP();
			}
			else
				ret = true;				


			m_btnSave.Enabled = m_cfg.Modified;
			SetWindowText();

			return ret;
		}

		/// <summary>
		/// Text boxes are judged by their Modified flag, not by comparing values. Typing a value
		/// and then typing the old one back still counts as a change.
		/// </summary>
		public bool WatchModified()
		{
			if ( ! m_bSavingWatch && m_idxCurrentWatch >= 0 )
			{
				WatchConfig watch = (WatchConfig)m_listWatches.Items[m_idxCurrentWatch];
				// Text boxes are checked through their Modified flags. Check boxes, radios and the
				// field combo are compared against the stored watch, so any mismatch counts as a
				// change.
				if ( 
					m_txtPath.Modified ||
					m_bWatchModified ||
					m_txtPasswd.Modified ||
					m_txtUsername.Modified ||
					m_txtFieldValue.Modified ||
					m_txtFilteredFolder.Modified ||
					m_urlSelector.Modified ||
					( m_cbAlternateURL.Checked != ( watch.AlternateUrl != null && watch.AlternateUrl.Length > 0 ) ) ||
					( m_cbFilterField.Checked && watch.FilterType == FieldFilterType.NONE ) ||
					( ! m_cbFilterField.Checked && watch.FilterType != FieldFilterType.NONE ) ||
					( m_radioEquals.Checked && FieldFilterType.EQUALS != watch.FilterType ) ||
					( m_radioNotequal.Checked &&  FieldFilterType.NOT_EQUALS != watch.FilterType ) ||
					( m_radioContains.Checked && FieldFilterType.CONTAINS != watch.FilterType ) ||
					( m_cmbFieldToMatch.Text != watch.FilterField ) ||
					( m_cbEnhanced.Checked != watch.SendEnhanced )
					)
					return true;
			}
			return false;
		}

		/// <summary>
		/// Cancelling the folder browser leaves both the path box and the watch untouched.
		/// </summary>
		private void m_btnBrowse_Click(object sender, System.EventArgs e)
		{
			string sSelPath = BrowseForFolder( m_txtPath.Text );
			if ( sSelPath != null )
			{
				m_txtPath.Text = sSelPath;
				m_txtPath.Modified = true;
				SaveCurrentWatch();
			}
		}

		/// <summary>
		/// One handler serves text, radio and focus-leave events. Username and password are wired
		/// to Leave, so they save when the box loses focus rather than on each keystroke.
		/// </summary>
		private void WatchChanged(object sender, System.EventArgs e)
		{
			if ( ! m_bSelectionChanging )
				SaveCurrentWatch();
		}

		private void m_btnAddFilter_Click(object sender, System.EventArgs e)
		{
			string sFilt = m_txtNewFilter.Text;
			// An empty entry or a duplicate is ignored without a message. Only a missing leading
			// "." is reported.
			if ( sFilt.Length > 0 && ! m_listBoxFilters.Items.Contains( sFilt ) )
			{
				if ( ! sFilt.StartsWith( "." ) )
				{
					MessageBox.Show(
						this,
						"Filter strings must start with a \".\"",
						"File Filter",
						MessageBoxButtons.OK,
						MessageBoxIcon.Error);
					return;
				}
				m_listBoxFilters.Items.Add( sFilt );
				// The list box has no Modified flag, so m_bWatchModified is what tells
				// WatchModified about the new filter.
				m_bWatchModified = true;
				SaveCurrentWatch();
				// Clearing the entry and then refreshing both buttons leaves Add disabled until a
				// new extension is typed.
				m_txtNewFilter.Text = "";
				WatchFilterSelected( null, null );
				FilterEntered( null, null );
			}
		}

		/// <summary>
		/// A filter is removed without confirmation and the change is saved at once.
		/// </summary>
		private void m_btnRemoveFilter_Click(object sender, System.EventArgs e)
		{
			if ( m_listBoxFilters.SelectedIndex >= 0 )
			{
				m_listBoxFilters.Items.RemoveAt( m_listBoxFilters.SelectedIndex );
				m_bWatchModified = true;
				SaveCurrentWatch();
			}
		}

		/// <summary>
		/// WatchModified does not compare m_cbEnabled with the stored watch, so the change is
		/// signalled by setting m_bWatchModified here.
		/// </summary>
		private void WatchEnableChanged(object sender, System.EventArgs e)
		{
			if ( ! m_bSelectionChanging )
			{
				m_bWatchModified = true;
				SaveCurrentWatch();
			}
		}
			

		private void WatchFilterSelected(object sender, System.EventArgs e)
		{
			m_btnRemoveFilter.Enabled = m_listBoxFilters.SelectedIndex >= 0;
		}

		private void FilterEntered(object sender, System.EventArgs e)
		{
			string sText = m_txtNewFilter.Text;
			// The entry must begin with "." and have at least one more character, and must not
			// already be in the list. For example, ".pcl" enables the button, but "." or "pcl"
			// does not.
			m_btnAddFilter.Enabled = ( sText.Length > 1 && 
				sText.StartsWith( "." ) && 
				! m_listBoxFilters.Items.Contains( sText ) );
		}

		/// <summary>
		/// This tests the credentials typed into the boxes, not the ones saved on the watch. On
		/// success the impersonation ends straight away. On failure, imp.ErrorText gives the
		/// message.
		/// </summary>
		private void TestImpersonate(object sender, System.EventArgs e)
		{
			Impersonator imp = new Impersonator(m_txtUsername.Text, m_txtPasswd.Text );
			if ( imp.BeginImpersonate() )
			{
				imp.EndImpersonate();
				MessageBox.Show(this,
					"Login Successful",
					"Login Test", MessageBoxButtons.OK, MessageBoxIcon.Information);
			}
			else
			{
				MessageBox.Show(this,
					imp.ErrorText,
					"Login Failed", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		private void LoginAsChanged(object sender, System.EventArgs e)
		{
			if ( ! m_cbUser.Checked )
			{
				// Clearing the credentials and marking both boxes Modified makes WatchModified
				// report the change, so empty credentials are written to the watch.
				m_txtPasswd.Text = "";
				m_txtUsername.Text = "";
				m_txtPasswd.Modified = true;
				m_txtUsername.Modified = true;
				m_txtPasswd.Enabled = false;
				m_txtUsername.Enabled = false;
				if ( ! m_bSelectionChanging )
					SaveCurrentWatch();
			}
			else
			{
				// Ticking the box only enables the two fields and saves nothing. The credentials
				// are saved when a field loses focus after being edited.
				m_txtPasswd.Enabled = true;
				m_txtUsername.Enabled = true;
			}
		}

		/// <summary>
		/// With the box unticked, SaveCurrentWatch stores AlternateUrl as null. With it ticked, it
		/// stores the selector's current AbsoluteURL.
		/// </summary>
		private void OnAlternativeURL(object sender, System.EventArgs e)
		{
            m_urlSelector.Enabled = m_cbAlternateURL.Checked;

            WatchChanged(sender, e);
		}

		/// <summary>
		/// This uses the same rule as EnableFilterSettings. Unticking is always allowed. Ticking is
		/// refused with a message when an attachment field is set or the discovery method is not
		/// NONE.
		/// </summary>
		private void OnFilterField(object sender, System.EventArgs e)
		{
			bool bChecked = m_cbFilterField.Checked;
			if ( ( m_cfg.ServiceConf.AttachField == null || m_cfg.ServiceConf.AttachField.Length == 0 ) &&
				m_cfg.ServiceConf.DiscoveryMethod == Discovery.NONE &&
				m_cbFilterField.Checked )
			{
				//ok its valid to filter
				bChecked = true;
			}
			else if ( m_cbFilterField.Checked )
			{
				MessageBox.Show(this, "Sorry filtering is only available where there are no attachments", "SDX Onsite", MessageBoxButtons.OK);
				bChecked = false;
				// Setting Checked back to false raises this handler again. That inner call takes
				// the unticked path, disables the inputs and saves, and then the outer call
				// repeats both steps.
				m_cbFilterField.Checked = bChecked;
			}


			m_cmbFieldToMatch.Enabled = bChecked;
			m_txtFieldValue.Enabled = bChecked;
			m_radioEquals.Enabled = bChecked;
			m_radioNotequal.Enabled = bChecked;
			m_radioContains.Enabled = bChecked;
			m_txtFilteredFolder.Enabled = bChecked;
			WatchChanged( sender, e );

		}

		private void OnUrlChanged(object sender, URLChangedEventArgs e)
		{
			WatchChanged( sender, e );
		}

		private void OnFilterFolder(object sender, System.EventArgs e)
		{
			// Cancelling the browser leaves the mismatch folder unchanged and saves nothing.
			string sSelFolder = BrowseForFolder( m_txtFilteredFolder.Text );
			if ( sSelFolder != null )
			{
				m_txtFilteredFolder.Text = sSelFolder;
				m_txtFilteredFolder.Modified = true;
				WatchChanged( sender, e );
			}
		}

		/// <summary>
		/// This runs on TextChanged, so typing a known field name, not only picking one, also fills
		/// in the value box.
		/// </summary>
		private void FilterFieldChanged(object sender, System.EventArgs e)
		{
			if ( ! m_bSelectionChanging )
			{
				//set default value
				IList lValues = (IList)m_hashFields[m_cmbFieldToMatch.Text];
				// A chosen field pre-fills the value box with the first sample value found for
				// that field. Unknown fields leave the value unchanged.
				if ( lValues != null && lValues.Count > 0 )
				{
					m_txtFieldValue.Text = (string)lValues[0];
				}
			}

			WatchChanged( sender, e );
		}
		#endregion

		#region General Event Handlers

		private void m_ToolBar_ButtonClick(object sender, System.Windows.Forms.ToolBarButtonClickEventArgs e)
		{
			if ( e.Button == m_tbStart )
			{
				SetServiceStatus( ServiceControllerStatus.Running );
			}
			else if ( e.Button == m_tbStop )
			{
				SetServiceStatus( ServiceControllerStatus.Stopped );
			}
			else if ( e.Button == m_tbPause )
			{
				SetServiceStatus( ServiceControllerStatus.Paused );
			}
			else if ( e.Button == m_tbRestart )
			{
				// A restart is two blocking calls. If Stop times out, Start still runs, because
				// SetServiceStatus catches the timeout itself.
				SetServiceStatus( ServiceControllerStatus.Stopped );
				SetServiceStatus( ServiceControllerStatus.Running );
			}
			else if ( e.Button == m_btnConfig )
			{
				ConfigureService();
				// The configuration dialog can change m_cfg, so the selected watch and the field
				// list are reloaded from it.
				m_listWatches_SelectedIndexChanged( null, null );
				// The configure dialog may change the attachment field or the discovery method, so
				// filter availability and the field list are worked out again.
				EnableFilterSettings();
			}
			else if ( e.Button == m_btnPrintDist )
			{
                // m_sPDConfig is set whenever this button is visible, because the constructor sets
                // both in the same step.
                PrintDistributorDialog dlg = new PrintDistributorDialog(m_cfg, m_sPDConfig);
				dlg.ShowDialog(this);
				dlg.Dispose();
			}
			else if ( e.Button == m_btnAbout )
			{
				AboutDialog dlg = new AboutDialog();
				dlg.Config = this.m_cfg;
				dlg.ShowDialog(this);
				dlg.Dispose();
			} else if ( e.Button == m_btnPDUsers ) {
                AddPrintToWatchUser dlg = new AddPrintToWatchUser(m_cfg, m_sPDConfig);
                if (dlg.ShowDialog(this) == DialogResult.OK){
                    // The dialog may add watches to m_cfg, so the config is saved and the watch
                    // list rebuilt from it. Nothing is left selected afterwards.
                    SaveConfig();
                    // The list is cleared and filled again rather than appended to, so it matches
                    // the order of m_cfg's watch list.
                    m_listWatches.Items.Clear();
                    IList watches = m_cfg.ServiceConf.Watches;
                    foreach (WatchConfig w in watches)
                        m_listWatches.Items.Add(w);
                    PopulateWatch(null);
                }
                dlg.Dispose();
            }
		}

		private void m_btnSave_Click(object sender, System.EventArgs e)
		{
			SaveConfig();
		}

		private void m_btnExit_Click(object sender, System.EventArgs e)
		{
			Close();
		}
		#endregion
		/// <summary>
		/// SetWindowText runs on every visibility change, including when the form is hidden.
		/// </summary>
		private void MainForm_VisibleChanged(object sender, System.EventArgs e)
		{
			SetWindowText();
			if ( this.Visible )
			{
				// Each time the form is shown, the configuration dialog opens first if the config
				// file does not exist or the service config still needs connection settings.
				if ( ! (File.Exists( m_cfg.ConfigPath ) ) || m_cfg.ServiceConf.RequiresConnectionConfig )
					ConfigureService();
			}
		}

		/// <summary>
		/// This is wired to the SizeChanged events of both the form and the toolbar.
		/// </summary>
		private void OnSizeChanged(object sender, System.EventArgs e)
		{
			// Minimizing hides the form, leaving only the tray icon. TrayIconDblClick restores it.
			if (WindowState == FormWindowState.Minimized) 
			{
				this.Visible = false;
			}
		}

		/// <summary>
		/// Activate runs even when the form was not minimized, bringing an open window to the
		/// front.
		/// </summary>
		private void TrayIconDblClick(object sender, System.EventArgs e)
		{
			if (WindowState == FormWindowState.Minimized) 
			{
				WindowState = FormWindowState.Normal;
				this.Visible = true;
				// The restored size is always 744 x 423, not the size the form had before it was
				// minimized.
				Size = new Size( 744, 423 );
			}
			Activate();
		}

		#region SMTP/Relay stuff
		/// <summary>
		/// This is set only while PopulateSMTP loads the controls. See the note in that method.
		/// </summary>
		private bool m_bInitSMTP;
		private void PopulateSMTP()
		{
			// While this flag is set, OnSendToIXMEFENChanged does nothing. The other handlers raised
			// by the assignments below are not guarded, and each writes its control's value
			// straight back into m_cfg.SMTPConf.
			m_bInitSMTP = true;
			m_lstEditDNS.Values = m_cfg.SMTPConf.DNSServers;
			m_txtSmtpPort.Value = m_cfg.SMTPConf.Port;
			m_lstEditSaveToWatchFrom.Values = m_cfg.SMTPConf.SaveToWatchFrom;

			ArrayList watches = m_cfg.ServiceConf.Watches;
			m_cmbSaveToWatch.Items.Clear();
			foreach ( WatchConfig watch in watches )
				m_cmbSaveToWatch.Items.Add( watch.Path );
			// SelectedItem is matched against the watch paths just listed. A saved path that is no
			// longer a watch matches no item.
			if ( m_cfg.SMTPConf.SaveToWatch != null )
				m_cmbSaveToWatch.SelectedItem = m_cfg.SMTPConf.SaveToWatch;

			m_cbEnableSMTP.Checked = m_cfg.SMTPConf.InterceptEnabled;
			m_cbEnableRelay.Checked = m_cfg.SMTPConf.Relay;
			m_txtSmartHost.Text = m_cfg.SMTPConf.SmartHost;
			m_txtSmartHostPort.Value = m_cfg.SMTPConf.SmartHostPort;
			m_radSMTPUseSmartHost.Checked = m_cfg.SMTPConf.UseSmartHost;
			m_cbSaveToWatch.Checked = m_cfg.SMTPConf.SaveToWatchEnabled;
			// Exactly one radio ends up checked: All when neither option is set, and "Where mail
			// is" when either one is. For example, confidential-only false with subject true gives
			// "Where mail is" with only the subject box ticked.
			m_radIXMEFENAll.Checked = ( ! m_cfg.SMTPConf.IXMEFENConfidentialOnly && !m_cfg.SMTPConf.IXMEFENSubject );
			m_radMailContains.Checked = (  m_cfg.SMTPConf.IXMEFENConfidentialOnly || m_cfg.SMTPConf.IXMEFENSubject );
			m_cbIXMEFENConfid.Checked = m_cfg.SMTPConf.IXMEFENConfidentialOnly;
			m_cbIXMEFENSubject.Checked = m_cfg.SMTPConf.IXMEFENSubject;
			// The check box label is rebuilt from the configured subject text on every load.
			m_cbIXMEFENSubject.Text = "Subject starts with " + m_cfg.SMTPConf.IXMEFENSubjectText;
			m_cbDCXusers.Checked = m_cfg.SMTPConf.IXMEFENUsersOnly;

			m_cbInbound.Checked = m_cfg.SMTPConf.InboundRelay;
			m_listServersInbound.Values = m_cfg.SMTPConf.InboundSources;
			m_txtInboundHost.Text = m_cfg.SMTPConf.InboundDestination;
			m_InboundPort.Value = m_cfg.SMTPConf.InboundDestinationPort;

			m_bInitSMTP = false;
			// With the flag cleared, each handler is run once so the enabled states of the
			// dependent controls match the values just loaded. OnSendToIXMEFENChanged runs last among
			// the IXMEFEN-related ones, after both checkboxes hold their config values.
			OnEnableSMTPRelay( null, null );
			OnEnableSMTP( null, null );
			OnRelayUsingChanged( null, null );
			OnEnableSaveToWatch( null, null );
			OnSendToIXMEFENChanged( null, null );
			OnEnableInbound( null, null );
		}

		private void OnSaveToWatchFromListChanged(object sender, ListEditorEventArgs evt)
		{
			// Only ADD and REMOVE change the config. Any other action value falls through, and the
			// title and Save button are not refreshed.
			switch ( evt.Action )
			{
				case ListEditorEventArgs.EditAction.ADD:
					m_cfg.SMTPConf.AddSaveToWatchFrom( evt.Value );
					SMTPConfigChanged();
					break;

				case ListEditorEventArgs.EditAction.REMOVE:
					m_cfg.SMTPConf.RemoveSaveToWatchFrom( (string)evt.Value );
					SMTPConfigChanged();
					break;
			}
		}

		private void OnDNSlistChanged(object sender, ListEditorEventArgs evt)
		{
			switch ( evt.Action )
			{
				case ListEditorEventArgs.EditAction.ADD:
					m_cfg.SMTPConf.DnsAddServer( evt.Value );
					SMTPConfigChanged();
					break;

				case ListEditorEventArgs.EditAction.REMOVE:
					m_cfg.SMTPConf.DnsRemoveServer( evt.Value );
					SMTPConfigChanged();
					break;
			}
		}

		private void OnSmartHostChanged(object sender, System.EventArgs e)
		{
			m_cfg.SMTPConf.SmartHost = m_txtSmartHost.Text;
			SMTPConfigChanged();
		}

		private void OnSmartHostPortChanged(object sender, System.EventArgs e)
		{
			try
			{
				// On the -1 path below, SMTPConfigChanged is not called, so the Save button and
				// title are not refreshed for that edit.
				m_cfg.SMTPConf.SmartHostPort = m_txtSmartHostPort.Value;
				SMTPConfigChanged();
			}
			catch ( System.FormatException )
			{
				// A port that cannot be parsed is stored as -1, so ValidateSMTP rejects it through
				// the "<= 0" check.
				m_cfg.SMTPConf.SmartHostPort = -1;
			}
		}

		private void OnEnableSMTP(object sender, System.EventArgs e)
		{
			m_cfg.SMTPConf.InterceptEnabled = m_cbEnableSMTP.Checked;

			// Disabling intercept disables every SMTP control except the enable box itself. The
			// stored values are kept.
			m_txtSmtpPort.Enabled = m_cfg.SMTPConf.InterceptEnabled;
			m_cbEnableRelay.Enabled = m_cfg.SMTPConf.InterceptEnabled;
			lblPort.Enabled = m_cfg.SMTPConf.InterceptEnabled;
			m_tabCtrlSMTPRelay.Enabled = m_cfg.SMTPConf.InterceptEnabled;
			m_grpSendToIXMEFEN.Enabled = m_cfg.SMTPConf.InterceptEnabled;
			m_cbDCXusers.Enabled = m_cfg.SMTPConf.InterceptEnabled;
			
			SMTPConfigChanged();
		}

		private void OnEnableSaveToWatch(object sender, System.EventArgs e)
		{
			// This is wired to the check box's Click event, not CheckedChanged. PopulateSMTP's
			// assignment of Checked therefore does not raise it, which is why PopulateSMTP calls
			// it directly at the end. The combo and sender list keep their values in SMTPConf
			// while disabled.
			m_cfg.SMTPConf.SaveToWatchEnabled = m_cbSaveToWatch.Checked;
			m_cmbSaveToWatch.Enabled = m_cfg.SMTPConf.SaveToWatchEnabled;
			m_lstEditSaveToWatchFrom.Enabled = m_cfg.SMTPConf.SaveToWatchEnabled;
			label10.Enabled = m_cfg.SMTPConf.SaveToWatchEnabled;
			label9.Enabled = m_cfg.SMTPConf.SaveToWatchEnabled;
			SMTPConfigChanged();
		}

		/// <summary>
		/// Unlike the other SMTP handlers, this one does not call SMTPConfigChanged, so the Save
		/// button and title are not refreshed here.
		/// </summary>
		private void OnSaveToWatchChanged(object sender, System.EventArgs e)
		{
			// This stores the combo's Text. After a selection, that is the chosen watch path.
			m_cfg.SMTPConf.SaveToWatch = m_cmbSaveToWatch.Text;
		}

		/// <summary>
		/// This is called after each SMTP edit and checks nothing itself. ValidateSMTP runs only
		/// from SaveConfig.
		/// </summary>
		private void SMTPConfigChanged()
		{
			SetWindowText();
			m_btnSave.Enabled = m_cfg.Modified;
		}

		/// <summary>
		/// OnRelayUsingChanged also sets m_lstEditDNS, so that list's final enabled state comes
		/// from whichever of the two ran last. PopulateSMTP calls this one first.
		/// </summary>
		private void OnEnableSMTPRelay(object sender, System.EventArgs e)
		{
			m_cfg.SMTPConf.Relay = m_cbEnableRelay.Checked;
			
			m_radSMTPUseDNS.Enabled = m_cfg.SMTPConf.Relay;
			m_radSMTPUseSmartHost.Enabled = m_cfg.SMTPConf.Relay;
			m_grpSmartHost.Enabled = m_cfg.SMTPConf.Relay;
			m_lstEditDNS.Enabled = m_cfg.SMTPConf.Relay;
			SMTPConfigChanged();
		}

		private void OnSmtpPortChanged(object sender, System.EventArgs e)
		{
			// The port box has MaxLength 4, so a port typed into it is at most 9999. ValidateSMTP
			// rejects 0 and below.
			m_cfg.SMTPConf.Port = m_txtSmtpPort.Value;
			SMTPConfigChanged();
		}

		private void OnSendToIXMEFENChanged(object sender, System.EventArgs e)
		{
			if ( ! m_bInitSMTP )
			{
				// Switching radios raises this handler once for each radio. When All is chosen,
				// unticking the two options raises it again through their own CheckedChanged, and
				// that call writes the same false values.
				m_grpMailIs.Enabled = m_radMailContains.Checked;
				if ( m_radIXMEFENAll.Checked )
				{
					m_cbIXMEFENConfid.Checked = false;
					m_cbIXMEFENSubject.Checked = false;
				}
				m_cfg.SMTPConf.IXMEFENConfidentialOnly = m_cbIXMEFENConfid.Checked;
				m_cfg.SMTPConf.IXMEFENSubject = m_cbIXMEFENSubject.Checked;
				SMTPConfigChanged();
			}
		}

		private void OnRelayUsingChanged(object sender, System.EventArgs e)
		{
			// This is wired to the DNS radio's CheckedChanged and the smart host radio's Click. In
			// both cases UseSmartHost is read from the smart host radio.
			m_cfg.SMTPConf.UseSmartHost = m_radSMTPUseSmartHost.Checked;
			// Smart host and DNS relay exclude each other. The DNS list is editable only when the
			// smart host is not used.
			m_lstEditDNS.Enabled = ! m_cfg.SMTPConf.UseSmartHost;
			label7.Enabled = m_cfg.SMTPConf.UseSmartHost;
			label8.Enabled = m_cfg.SMTPConf.UseSmartHost;
			m_txtSmartHost.Enabled = m_cfg.SMTPConf.UseSmartHost;
			m_txtSmartHostPort.Enabled = m_cfg.SMTPConf.UseSmartHost;
			SMTPConfigChanged();
		}

		private void OnSMTPDCXUsersOnly(object sender, System.EventArgs e)
		{
			m_cfg.SMTPConf.IXMEFENUsersOnly = m_cbDCXusers.Checked;
			SMTPConfigChanged();
		}

		private void OnEnableInbound(object sender, System.EventArgs e)
		{
			// The inbound source list and destination stay in SMTPConf when this is unticked.
			// ValidateSMTP checks them only while InboundRelay is true.
			grpInboundDest.Enabled = m_cbInbound.Checked;
			grpInboundSrv.Enabled = m_cbInbound.Checked;
			m_cfg.SMTPConf.InboundRelay = m_cbInbound.Checked;
			SMTPConfigChanged();
		}

		private void OnInboundSourceChanged(object sender, ListEditorEventArgs evt)
		{
			switch ( evt.Action )
			{
				case ListEditorEventArgs.EditAction.ADD:
					m_cfg.SMTPConf.AddInboundSource( evt.Value );
					SMTPConfigChanged();
					break;

				case ListEditorEventArgs.EditAction.REMOVE:
					m_cfg.SMTPConf.RemoveInboundSource( evt.Value );
					SMTPConfigChanged();
					break;
			}
		}

		private void OnInboundDestChanged(object sender, System.EventArgs e)
		{
			m_cfg.SMTPConf.InboundDestination = m_txtInboundHost.Text;
			SMTPConfigChanged();
		}

		private void OnInboundPortChanged(object sender, System.EventArgs e)
		{
			// The value goes straight to the config. A port of 0 or less is caught later by
			// ValidateSMTP.
			m_cfg.SMTPConf.InboundDestinationPort = m_InboundPort.Value;
			SMTPConfigChanged();
		}

		/// <summary>
		/// Checks do not stop at the first failure. A later failing check replaces the message,
		/// page and control set by an earlier one.
		/// </summary>
		private bool ValidateSMTP( out string sMsg, out TabPage invalidSMTPPage, out Control invalidCtrl ) 
		{
			bool bValid = true;
			sMsg = null;
			invalidCtrl = null;
			invalidSMTPPage = null;
			// With intercept disabled nothing is checked, so incomplete relay, save-to-watch and
			// inbound settings still save.
			if ( m_cfg.SMTPConf.InterceptEnabled )
			{
				//validate the smtp settings
				if ( m_cfg.SMTPConf.Port <= 0 )
				{
					sMsg = "Invalid SMTP port";
					invalidCtrl = m_txtSmtpPort;
					bValid = false;
				}
				else
				{
					if ( m_cfg.SMTPConf.Relay )
					{
						if ( m_cfg.SMTPConf.UseSmartHost )
						{
							if ( m_cfg.SMTPConf.SmartHost == null || m_cfg.SMTPConf.SmartHost.Length == 0 )
							{
								sMsg = "Please set the smarthost";
								invalidCtrl = m_txtSmartHost;
								bValid = false;
							}
							else if ( m_cfg.SMTPConf.SmartHostPort <= 0 )
							{
								sMsg = "Please set the smarthost port";
								invalidCtrl = m_txtSmartHostPort;
								bValid = false;
							}

                            // When the smart host listens on the same port as the intercept, the
                            // host is resolved and its name compared, ignoring case, with the
                            // local machine name. A lookup failure is ignored, so an unresolvable
                            // host does not block saving.
                            if ( m_cfg.SMTPConf.SmartHost != null && m_cfg.SMTPConf.SmartHost.Length > 0 &&
                                m_cfg.SMTPConf.Port == m_cfg.SMTPConf.SmartHostPort )
                            {
                                try
                                {
                                    IPHostEntry smartHostEntry = Dns.GetHostEntry( m_cfg.SMTPConf.SmartHost );

                                    if ( string.Compare( smartHostEntry.HostName, Dns.GetHostName(), true ) == 0 )
                                    {
                                        sMsg = "You cannot relay to the same host you are intercepting";
                                        invalidCtrl = m_txtSmartHostPort;
                                        bValid = false;
                                    }
                                }
                                catch ( SocketException )
                                {
                                }
                            }
						}
						else if ( ! m_cfg.SMTPConf.UseSmartHost &&  m_cfg.SMTPConf.DNSServers.Count == 0 )
						{
							sMsg = "Please add a DNS server";
							invalidCtrl = m_lstEditDNS;
							bValid = false;
						}
					}

					if ( m_cfg.SMTPConf.SaveToWatchEnabled )
					{
						if ( m_cfg.SMTPConf.SaveToWatch == null || m_cfg.SMTPConf.SaveToWatch.Length == 0 )
						{
							sMsg = "Please set which watch to save to";
							invalidCtrl = m_cmbSaveToWatch;
							// Only the save-to-watch failures name a sub-tab. For every other
							// failure, SaveConfig shows the SMTP tab without changing the sub-tab.
							invalidSMTPPage = m_tabFilterToWatch;
							bValid = false;
						}
						else if ( m_cfg.SMTPConf.SaveToWatchFrom.Count == 0 )
						{
							sMsg = "Please add a address to from which attachments will be saved";
							invalidCtrl = m_lstEditSaveToWatchFrom;
							invalidSMTPPage = m_tabFilterToWatch;
							bValid = false;
						}
					}

					// This check reads the radio and check boxes directly rather than SMTPConf.
					if ( m_radMailContains.Checked )
					{
						if ( ! m_cbIXMEFENConfid.Checked && ! m_cbIXMEFENSubject.Checked )
						{
							sMsg = "Please specify confidential and/or subject line options for SMTP filter";
							invalidCtrl = m_cbIXMEFENConfid;
							bValid = false;
						}
					}

					if ( m_cfg.SMTPConf.InboundRelay )
					{
						if ( m_cfg.SMTPConf.InboundDestination == null || 
							m_cfg.SMTPConf.InboundDestination.Length == 0 )
						{
							sMsg = "Please specify a destination for inbound mail";
							invalidCtrl = m_txtInboundHost;
							bValid = false;
						}
						else if ( m_cfg.SMTPConf.InboundDestinationPort <= 0 )
						{
							sMsg = "Please specify a destination port for inbound mail";
							invalidCtrl = m_InboundPort;
							bValid = false;
						}
						else if ( m_cfg.SMTPConf.InboundSources.Count == 0 )
						{
							sMsg = "Please specify at least 1 source for inbound mail";
							invalidCtrl = m_listServersInbound;
							bValid = false;
						}
						else if ( m_cfg.SMTPConf.InboundSources.Contains( m_cfg.SMTPConf.InboundDestination ) )
						{
							sMsg = "Inbound source and destination cannot be the same.";
							invalidCtrl = m_txtInboundHost;
							bValid = false;						
						}
					}
				}
			}
			return bValid;
		}

		#endregion

	}
}
