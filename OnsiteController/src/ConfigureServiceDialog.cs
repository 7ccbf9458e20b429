/*
 * Declares the controls and working state of a partial Windows Forms dialog class, and handles its
 * construction and teardown. The constructor builds the controls through InitializeComponent and
 * only then creates a ParserLoader. Dispose works in the reverse order: it unloads that loader,
 * then releases the component container, and finally disposes the base Form. Field initializers
 * create the field table and the PDF options object before either constructor step runs. The
 * configuration, service and recovery references start as null, and the flags start as false.
 */
using System.ComponentModel;
using System.Windows.Forms;
using System.ServiceProcess;
using LumiSoft.Net;
using Microsoft.Win32;
using Lormedex.ServiceUtils;
using com.welnotia.controls;
using com.welnotia.config;
using com.welnotia.ixmefen.IXMEFEN;

namespace com.welnotia.ixmefen.OnsiteController
{
	public partial class ConfigureServiceDialog : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Button m_btnCancel;
		private System.Windows.Forms.Button m_btnOK;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.TabControl tabControl1;
		private System.Windows.Forms.TabPage m_TabFields;
		/// <summary>
		/// Has no initializer and is not set in the constructor, so it is null from construction
		/// until something assigns it; any member that reads it must run after that assignment.
		/// </summary>
		private OnsiteConfig m_onsiteConfig;
		/// <summary>
		/// Created by the field initializer, which runs before the constructor body, so the table
		/// already exists when InitializeComponent is called and is non-null from the start of
		/// construction.
		/// </summary>
		private CaseInsensitiveHashtable m_tblFields = new CaseInsensitiveHashtable();
		private System.Windows.Forms.OpenFileDialog m_openFile;
		private System.Windows.Forms.Button m_btnBrowse;
		private System.Windows.Forms.TextBox m_txtFile;
		private System.Windows.Forms.ListBox m_listAllFields;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.RadioButton m_radTrigger;
		private System.Windows.Forms.RadioButton m_radCoverPage;
		private System.Windows.Forms.TextBox m_txtRecipientField;
		private System.Windows.Forms.Button m_btnSubject;
		private System.Windows.Forms.ListBox m_listBody;
		private System.Windows.Forms.ListBox m_listSubject;
		private System.Windows.Forms.Button m_btnRecipient;
		private System.Windows.Forms.Button m_btnBody;
		private System.Windows.Forms.Button m_btnRemSubject;
		private System.Windows.Forms.Button m_btnRemBody;
		private System.Windows.Forms.Label label11;
		private System.Windows.Forms.Label label12;
		private System.Windows.Forms.TextBox m_txtTrigDelim;
		private System.Windows.Forms.GroupBox groupBox5;
		private System.Windows.Forms.Label label14;
		private System.Windows.Forms.TextBox m_txtSiteName;
		private System.Windows.Forms.TextBox m_txtSiteAddress;
		private System.Windows.Forms.Label label15;
		private System.Windows.Forms.ImageList m_RemoveImgList;
		private System.Windows.Forms.Button m_btnSubjectRemoveAll;
		private System.Windows.Forms.Button m_btnRemovaAllBody;
		private System.Windows.Forms.TabPage m_TabError;
		private System.Windows.Forms.GroupBox groupBox4;
		private System.Windows.Forms.Button m_btnTestMail;
		/// <summary>
		/// Explicitly initialized to false, the same value C# would give by default, so a newly
		/// constructed dialog starts with this flag and the other modification flags initialized
		/// the same way cleared.
		/// </summary>
		private bool m_discoveryChanged = false;
		private bool m_bSubjectMod = false;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.TextBox m_txtSmtpHost;
		private System.Windows.Forms.NumericUpDown m_spinError;
		private System.Windows.Forms.Label label7;
		private System.Windows.Forms.Label label16;
		private System.Windows.Forms.GroupBox groupBox3;
		private System.Windows.Forms.TextBox m_txtReports;
		private System.Windows.Forms.Button m_btnReportFolder;
		private System.Windows.Forms.TabPage m_tabWatch;
		private System.Windows.Forms.GroupBox groupBox6;
		private System.Windows.Forms.NumericUpDown m_spinPing;
		private System.Windows.Forms.NumericUpDown m_spinReport;
		private System.Windows.Forms.Label label17;
		private System.Windows.Forms.Label label18;
		private System.Windows.Forms.Label label19;
		private System.Windows.Forms.Label label20;
		private System.Windows.Forms.GroupBox groupBox7;
		private System.Windows.Forms.Button m_btnPending;
		private System.Windows.Forms.TextBox m_txtPending;
		private System.Windows.Forms.GroupBox groupBox8;
		private System.Windows.Forms.NumericUpDown m_spinWatch;
		/// <summary>
		/// Assigned in the constructor after InitializeComponent and set back to null in Dispose,
		/// so it refers to a live loader only between those two points.
		/// </summary>
		private ParserLoader m_parserLoader;
		private System.Windows.Forms.Label label21;
		private System.Windows.Forms.RadioButton m_radSeconds;
		private System.Windows.Forms.RadioButton m_radMinutes;
		private bool m_bBodyMod = false;
		/// <summary>
		/// Unlike the flags around it, this has no initializer and relies on the C# default of
		/// false until it is assigned.
		/// </summary>
		private bool m_bServiceRunning;
		/// <summary>
		/// Has no initializer, so it holds default(TimeUnits) until a value is assigned.
		/// </summary>
		private TimeUnits m_timeUnits;
		private System.Windows.Forms.FolderBrowserDialog m_FolderBrowser;
		private System.Windows.Forms.Button m_btnSetAttachField;
		private System.Windows.Forms.TextBox m_txtAttachmentField;
		private System.Windows.Forms.Button m_btnClrRecipient;
		private System.Windows.Forms.Button m_btnClrAttachment;
		private System.Windows.Forms.Button m_btnSendAs;
		private System.Windows.Forms.Button m_btnClearReplyTo;
		private System.Windows.Forms.TextBox m_txtReplyto;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Label label13;
		private System.Windows.Forms.TextBox m_txtEmailAdmin;
		private System.Windows.Forms.TextBox m_txtEmailAll;
		private System.Windows.Forms.TabPage m_tabSMTP;
		private System.Windows.Forms.GroupBox groupBox11;
		private System.Windows.Forms.RadioButton m_rdSMTPUnsecure;
		private System.Windows.Forms.RadioButton m_rdTLSOptional;
		private System.Windows.Forms.RadioButton m_rdTLSRequired;
		private System.Windows.Forms.GroupBox groupBox12;
		private System.Windows.Forms.CheckBox m_cbSMTPLogging;
		private System.Windows.Forms.TextBox m_txtMsgFolder;
		private System.Windows.Forms.Button m_btnSMTPFolder;
		private System.Windows.Forms.Label lblMsgFolder;
		private System.Windows.Forms.GroupBox groupBox13;
		private System.Windows.Forms.Button m_btnAddIP;
		private System.Windows.Forms.Button m_btnRemoveIP;
		private System.Windows.Forms.ListBox m_listIPFilters;
		private System.Windows.Forms.RadioButton m_radAllow;
		private System.Windows.Forms.RadioButton m_radRefuse;
		private NumericTextBox m_txtSmtpHostPort;
		private System.Windows.Forms.Label label25;
		private System.Windows.Forms.Button m_btnCfgParser;
		private System.Windows.Forms.CheckBox m_cbReportsEnabled;
		private System.Windows.Forms.CheckBox m_chkEnableEnhancedStatus;
		private System.Windows.Forms.GroupBox groupBox14;
		private System.Windows.Forms.CheckBox m_cbStatusCleanup;
		private System.Windows.Forms.Label label26;
		private System.Windows.Forms.Label label27;
		private System.Windows.Forms.Label label28;
		private System.Windows.Forms.Label label29;
		private System.Windows.Forms.NumericUpDown m_spinLogDelete;
		private System.Windows.Forms.NumericUpDown m_spinStatusDelete;
		private System.Windows.Forms.CheckBox m_cbCombinePCL;
		private System.Windows.Forms.CheckBox m_cbAttachTrigger;
		private System.Windows.Forms.Button m_btnServerCert;
		private System.Windows.Forms.GroupBox groupBox15;
		private System.Windows.Forms.Button m_btnClientCert;
		private System.Windows.Forms.RadioButton m_rdTLSClientRequired;
		private System.Windows.Forms.RadioButton m_rdTLSClientOptional;
		private System.Windows.Forms.RadioButton m_rdSMTPClientUnsecure;
		private System.Windows.Forms.GroupBox groupBox9;
		private System.Windows.Forms.GroupBox groupBox16;
		private System.Windows.Forms.GroupBox groupBox17;
		private System.Windows.Forms.TabPage m_tabPageSetRoutingFields;
		private System.Windows.Forms.TabPage m_tabPageSetSubjectFields;
		private System.Windows.Forms.TabPage m_tabPageSetBodyFields;
		private System.Windows.Forms.GroupBox groupBox18;
		private System.Windows.Forms.GroupBox groupBox19;
		private System.Windows.Forms.Button m_btnSetReadyField;
		private System.Windows.Forms.TextBox m_txtReadyField;
		private System.Windows.Forms.Button m_btnClrReady;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.TextBox m_txtReadyValue;
		private System.Windows.Forms.CheckBox m_cbKeepSent;
		private System.Windows.Forms.GroupBox groupBox20;
		private System.Windows.Forms.Button m_btnClrEnhanced;
		private System.Windows.Forms.Button m_btnEnhanced;
		private System.Windows.Forms.TextBox m_txtEnhancedField;
		private System.Windows.Forms.TabPage m_tabPageSetSpecialFields2;
		private System.Windows.Forms.TabPage m_tabPageSetSpecialFields1;
		private System.Windows.Forms.Label label8;
		private System.Windows.Forms.TextBox m_txtEnhancedValue;
		private System.Windows.Forms.TabControl m_tabControlSetFields;
		private System.Windows.Forms.GroupBox grpSetCombinedFilenameField;
		private System.Windows.Forms.Button m_btnClrCombinedFilename;
		private System.Windows.Forms.TextBox m_txtCombinedFilename;
		private System.Windows.Forms.Button m_btnCombinedFilename;
		private System.Windows.Forms.TabPage m_tabAutoPrint;
		private System.Windows.Forms.CheckBox m_cbAutoPrintPDFPCL;
		private System.Windows.Forms.CheckBox m_cbAutoPrint;
		private System.Windows.Forms.GroupBox grpAutoPrint;
		private System.Windows.Forms.Label label9;
		private System.Windows.Forms.Label label10;
		private System.Windows.Forms.GroupBox groupBox21;
		private System.Windows.Forms.Label label22;
		private System.Windows.Forms.Label label23;
		private System.Windows.Forms.Label label24;
		private System.Windows.Forms.RadioButton m_radAutoPrintTiffs;
		private System.Windows.Forms.RadioButton m_radTiffsAlreadyPrinted;
		private System.Windows.Forms.TextBox m_txtAutoPrintLegal;
		private System.Windows.Forms.TextBox m_txtAutoPrintLetter;
		private System.Windows.Forms.Button m_btnBrowseAutoPrintLegal;
		private System.Windows.Forms.Button m_btnBrowseAutoPrintLetter;
		private System.Windows.Forms.TextBox m_txtAutoPrintRegExpr;
		private System.Windows.Forms.TextBox m_txtAutoPrintRegExprPending;
		private System.Windows.Forms.GroupBox grpAutoPrintFolders;
		/// <summary>
		/// Has no initializer, so it is null until assigned.
		/// </summary>
		private string m_sPdfPass;
		/// <summary>
		/// Created at field initialization like the field table, so it exists before
		/// InitializeComponent runs and never has to be created on demand during construction.
		/// </summary>
		private PdfOptions m_pdfOptions = new PdfOptions();
		private System.Windows.Forms.TabPage m_TabGeneral;
		private System.Windows.Forms.GroupBox groupBox2;
		private URLSelector urlSelector;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox m_txtUser;
		private System.Windows.Forms.TextBox m_txtPassword;
		private System.Windows.Forms.GroupBox m_grpWebProxy;
		private System.Windows.Forms.Label label30;
		private System.Windows.Forms.Label label31;
		private System.Windows.Forms.TextBox m_txtProxyUser;
		private System.Windows.Forms.TextBox m_txtProxyPass;
		private System.Windows.Forms.Label label32;
		private System.Windows.Forms.CheckBox m_cbWebProxy;
		private System.Windows.Forms.TabPage m_TabConnection;
		private System.Windows.Forms.TextBox m_txtProxyUri;
		private System.Windows.Forms.Label label37;
		private System.Windows.Forms.NumericUpDown m_spinRecoverMaxErrors;
		private System.Windows.Forms.Label m_lblMaxError;
		/// <summary>
		/// Has no initializer, so it starts at the C# default of false until assigned.
		/// </summary>
		private bool m_bValidProxyUri;
		private System.Windows.Forms.TabPage m_tabPageErrorFields;
		private System.Windows.Forms.Button m_btnAddOmitField;
		private System.Windows.Forms.Button m_btnClrOmitField;
		private System.Windows.Forms.Button m_btnRemOmitField;
		private System.Windows.Forms.GroupBox groupBox10;
		private System.Windows.Forms.CheckBox m_cbRecoverDequeue;
		private System.Windows.Forms.ListView m_listRecoverActions;
		private System.Windows.Forms.ColumnHeader clmAction;
		private System.Windows.Forms.ColumnHeader clmDelay;
		/// <summary>
		/// Declared without an access modifier, which in C# makes a class member private like the
		/// fields around it; it starts false.
		/// </summary>
		bool m_bErrorFieldsMod = false;
		private System.Windows.Forms.ListBox m_listOmitErrorFields;
		private System.Windows.Forms.CheckBox m_cbOmitFields;
		private System.Windows.Forms.Button m_btnPdfOptions;
		/// <summary>
		/// Also implicitly private; it is a null reference until assigned.
		/// </summary>
		RecoveryOptions m_recoveryOptions;
        private System.Windows.Forms.Button m_btnViewFields;
        private System.Windows.Forms.TabPage m_tabPageDisclosures;
        private System.Windows.Forms.GroupBox groupBox22;
        private System.Windows.Forms.Label label33;
        private System.Windows.Forms.TextBox m_txtSignValue;
        private System.Windows.Forms.Button m_btnClrSign;
        private System.Windows.Forms.Button m_btnSetSignFlag;
        private System.Windows.Forms.TextBox m_txtSignField;
        private System.Windows.Forms.GroupBox groupBox23;
        private System.Windows.Forms.Label label34;
        private System.Windows.Forms.TextBox m_txtAuthenticateValue;
        private System.Windows.Forms.Button m_btnClrAuthenticate;
        private System.Windows.Forms.Button m_btnSetAuthenticateFlag;
        private System.Windows.Forms.TextBox m_txtAuthenticateField;
        private System.Windows.Forms.TabPage m_tabPaper;
        private System.Windows.Forms.GroupBox groupBox24;
        private System.Windows.Forms.Label label35;
        private System.Windows.Forms.TextBox m_txtAppDateValue;
        private System.Windows.Forms.Button m_btnClrAppDate;
        private System.Windows.Forms.Button m_btnSetAppDate;
        private System.Windows.Forms.TextBox m_txtAppDateField;
        private System.Windows.Forms.Label label36;
        private System.Windows.Forms.TextBox m_txtAppDateFormat;
        private System.Windows.Forms.Label m_lblAppDateOK;
        private System.Windows.Forms.Label label38;
        private System.Windows.Forms.Button m_btnValidate;
        private System.Windows.Forms.TextBox m_txtPaperOutAccount;
        private System.Windows.Forms.CheckBox m_chkUseInfiniteTimeout;
        private System.Windows.Forms.Button m_btnCheckPaperOutAccount;
        /// <summary>
        /// Has no initializer and is not set in the constructor, so it is null on a freshly
        /// constructed dialog.
        /// </summary>
        private IXMEFENService m_IXMEFENService;

		/// <summary>
		/// Construction runs in a fixed order: first the field initializers for the field table and
		/// PDF options, then the control setup, then the parser loader. Because the loader is
		/// created last, it does not yet exist while InitializeComponent runs, so nothing triggered
		/// during control setup can use it.
		/// </summary>
		public ConfigureServiceDialog()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			// Created after the controls, so once the constructor finishes normally, Dispose finds
			// a loader to unload.
			m_parserLoader = new ParserLoader();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Managed objects are released only when disposing is true, which is the explicit
			// Dispose path. On the finalizer path (false), other managed objects may already have
			// been finalized, so only the base class call runs.
			if( disposing )
			{
				// The loader is unloaded before the component container is disposed, so it shuts
				// down while the form's components still exist.
				m_parserLoader.Unload();
				// Clearing the reference drops this form's hold on the unloaded loader, so it can
				// no longer be reached through the dialog.
				m_parserLoader = null;
				// In the Windows Forms designer pattern, the container can be null when no
				// component on the form needed one, so it is checked before use.
				if(components != null)
				{
					// Disposes the components that were added to the designer's container along
					// with the container itself.
					components.Dispose();
				}
			}
			// Runs on both paths and runs last, so the Form base class releases its window handle
			// and child controls only after this class has released its own resources.
			base.Dispose( disposing );
		}
	}
}
