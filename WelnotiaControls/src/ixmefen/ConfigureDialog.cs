/*
 * A modal settings dialog for the service section of a shared config: login, service URL, PCL and
 * Office extension lists, three checkboxes and a printer choice. InitialiseIXMEFEN hands in the
 * config and web service client. When the form becomes visible, OnVisible copies m_cfg.ServiceConf
 * into the controls. OK runs OnSave, which validates through IsValid and tries a login through the
 * client if the URL or credentials changed. Only after that does it write the controls back into
 * the config and close with DialogResult.OK. Small handlers keep the Add, Remove and cover page
 * controls enabled or disabled to match the current text, selection and checkbox.
 */
using System;
using System.Drawing;
using System.Drawing.Printing;
using System.ComponentModel;
using System.Windows.Forms;

using com.welnotia.config;

namespace com.welnotia.ixmefen
{
	/// <summary>
	/// Cancel and the window close path never write to m_cfg, so only a successful OnSave changes
	/// the config.
	/// </summary>
	public class ConfigureDialog : System.Windows.Forms.Form
	{
		private System.Windows.Forms.TabPage tabPage1;
		private System.Windows.Forms.TabPage m_tabConnect;
		private System.Windows.Forms.GroupBox groupBox2;
		private System.Windows.Forms.Button m_btnSave;
		private System.Windows.Forms.TabPage m_tabAdvanced;
		private System.Windows.Forms.CheckBox m_cbCoverPage;
		private System.Windows.Forms.CheckBox m_cbCombinePCL;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.ListBox m_listBoxPcl;
		private System.Windows.Forms.Button m_btnRemovePcl;
		private System.Windows.Forms.Button m_btnAddPcl;
		private System.Windows.Forms.TextBox m_txtPcl;
		private System.Windows.Forms.ImageList imageList1;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.GroupBox grpOffice;
		private System.Windows.Forms.Button m_btnAddOffice;
		private System.Windows.Forms.ListBox m_listBoxOffice;
		private System.Windows.Forms.TextBox m_txtOffice;
		private System.Windows.Forms.Button m_btnRemoveOffice;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.Button m_btnCancel;
		private System.Windows.Forms.CheckBox m_cbPrintOffice;
		private System.Windows.Forms.PrintDialog m_printDialog;
		private System.Windows.Forms.ToolTip toolTip1;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.ComboBox m_cmbPrinters;

		private URLSelector urlSelector;
		private TabControl m_tabControl;
		private TabPage m_tabLogin;
		private Label label1;
		private TextBox m_txtUser;
		private TextBox m_txtPassword;
		private Label label2;
		private GroupBox groupBox3;
	    private IContainer components;

	    /// <summary>
	    /// Set through LoginOnly. When true, IsValid demands a user name and password even if
	    /// neither box was edited, and OnVisible runs validation as soon as the form appears.
	    /// </summary>
	    private bool m_bForceLogin;
		/// <summary>
		/// Its ServiceConf is read by OnVisible to fill the controls and written by OnSave once
		/// validation and any login have passed.
		/// </summary>
		private OnsiteConfig m_cfg;
		private IXMEFENWebServiceClient m_ixmefen;

		public ConfigureDialog()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			// The Add/Remove button images are blank placeholders: the resources carry no ImageStream.
			if( imageList1.Images.Count == 0 )
			{
				// Two images are needed because both Add buttons use ImageIndex 0 and both Remove
				// buttons use ImageIndex 1.
				imageList1.Images.Add( new Bitmap( 16, 16 ) );
				imageList1.Images.Add( new Bitmap( 16, 16 ) );
			}

			// These stay disabled until text or a list selection makes them usable.
			m_btnRemoveOffice.Enabled = false;
			m_btnRemovePcl.Enabled = false;
			m_btnAddPcl.Enabled = false;
			m_btnAddOffice.Enabled = false;

			// Pressing Enter on the form runs OnSave, the same path as clicking OK.
			AcceptButton = m_btnSave;
		}

		/// <summary>
		/// Must be called before the form is shown, since OnVisible and OnSave read both fields.
		/// </summary>
		public void InitialiseIXMEFEN(ref OnsiteConfig cfg, ref IXMEFENWebServiceClient ixmefen)
		{
			m_cfg = cfg;
			m_ixmefen = ixmefen;
		}

		public bool LoginOnly 
		{
			get
			{
				return m_bForceLogin;
			}
			set
			{
				m_bForceLogin = value;
				// Login-only mode hides the Advanced tab; the Contains check keeps it from being
				// added twice.
				if( m_bForceLogin )
				{
					m_tabControl.TabPages.Remove( m_tabAdvanced );
				}
				else
				{
					if( !m_tabControl.TabPages.Contains( m_tabAdvanced ) )	m_tabControl.TabPages.Add( m_tabAdvanced );
				}
			}
		}
		
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// components holds the ImageList and ToolTip, which were created with it as their
			// container.
			if( disposing )
			{
				if(components != null)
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
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(ConfigureDialog));
            this.m_tabControl = new System.Windows.Forms.TabControl();
            this.m_tabConnect = new System.Windows.Forms.TabPage();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.urlSelector = new com.welnotia.ixmefen.URLSelector();
            this.m_tabAdvanced = new System.Windows.Forms.TabPage();
            this.grpOffice = new System.Windows.Forms.GroupBox();
            this.label6 = new System.Windows.Forms.Label();
            this.m_cmbPrinters = new System.Windows.Forms.ComboBox();
            this.m_btnAddOffice = new System.Windows.Forms.Button();
            this.imageList1 = new System.Windows.Forms.ImageList(this.components);
            this.m_listBoxOffice = new System.Windows.Forms.ListBox();
            this.m_txtOffice = new System.Windows.Forms.TextBox();
            this.m_btnRemoveOffice = new System.Windows.Forms.Button();
            this.label5 = new System.Windows.Forms.Label();
            this.m_cbCoverPage = new System.Windows.Forms.CheckBox();
            this.m_cbPrintOffice = new System.Windows.Forms.CheckBox();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.m_btnAddPcl = new System.Windows.Forms.Button();
            this.m_listBoxPcl = new System.Windows.Forms.ListBox();
            this.m_txtPcl = new System.Windows.Forms.TextBox();
            this.m_btnRemovePcl = new System.Windows.Forms.Button();
            this.m_cbCombinePCL = new System.Windows.Forms.CheckBox();
            this.label4 = new System.Windows.Forms.Label();
            this.m_btnCancel = new System.Windows.Forms.Button();
            this.m_btnSave = new System.Windows.Forms.Button();
            this.tabPage1 = new System.Windows.Forms.TabPage();
            this.m_printDialog = new System.Windows.Forms.PrintDialog();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.m_tabLogin = new System.Windows.Forms.TabPage();
            this.label1 = new System.Windows.Forms.Label();
            this.m_txtUser = new System.Windows.Forms.TextBox();
            this.m_txtPassword = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.m_tabControl.SuspendLayout();
            this.m_tabConnect.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.m_tabAdvanced.SuspendLayout();
            this.grpOffice.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.m_tabLogin.SuspendLayout();
            this.groupBox3.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_tabControl
            // 
            this.m_tabControl.Controls.Add(this.m_tabLogin);
            this.m_tabControl.Controls.Add(this.m_tabConnect);
            this.m_tabControl.Controls.Add(this.m_tabAdvanced);
            this.m_tabControl.Dock = System.Windows.Forms.DockStyle.Top;
            this.m_tabControl.Location = new System.Drawing.Point(0, 0);
            this.m_tabControl.Name = "m_tabControl";
            this.m_tabControl.SelectedIndex = 0;
            this.m_tabControl.Size = new System.Drawing.Size(512, 192);
            this.m_tabControl.TabIndex = 0;
            // 
            // m_tabConnect
            // 
            this.m_tabConnect.Controls.Add(this.groupBox2);
            this.m_tabConnect.Location = new System.Drawing.Point(4, 22);
            this.m_tabConnect.Name = "m_tabConnect";
            this.m_tabConnect.Size = new System.Drawing.Size(504, 166);
            this.m_tabConnect.TabIndex = 0;
            this.m_tabConnect.Text = "Connection Settings";
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.urlSelector);
            this.groupBox2.Location = new System.Drawing.Point(8, 8);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(488, 144);
            this.groupBox2.TabIndex = 15;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "SDX Service";
            // 
            // urlSelector
            // 
            this.urlSelector.AbsoluteURL = "";
            this.urlSelector.Hosts = new string[] {
        "service.example",
        "staging.service.example"};
            this.urlSelector.Location = new System.Drawing.Point(24, 32);
            this.urlSelector.Modified = false;
            this.urlSelector.MonitorService = false;
            this.urlSelector.Name = "urlSelector";
            this.urlSelector.Size = new System.Drawing.Size(432, 88);
            this.urlSelector.TabIndex = 0;
            // 
            // m_tabAdvanced
            // 
            this.m_tabAdvanced.Controls.Add(this.grpOffice);
            this.m_tabAdvanced.Controls.Add(this.groupBox1);
            this.m_tabAdvanced.Location = new System.Drawing.Point(4, 22);
            this.m_tabAdvanced.Name = "m_tabAdvanced";
            this.m_tabAdvanced.Size = new System.Drawing.Size(504, 166);
            this.m_tabAdvanced.TabIndex = 1;
            this.m_tabAdvanced.Text = "Advanced";
            // 
            // grpOffice
            // 
            this.grpOffice.Controls.Add(this.label6);
            this.grpOffice.Controls.Add(this.m_cmbPrinters);
            this.grpOffice.Controls.Add(this.m_btnAddOffice);
            this.grpOffice.Controls.Add(this.m_listBoxOffice);
            this.grpOffice.Controls.Add(this.m_txtOffice);
            this.grpOffice.Controls.Add(this.m_btnRemoveOffice);
            this.grpOffice.Controls.Add(this.label5);
            this.grpOffice.Controls.Add(this.m_cbCoverPage);
            this.grpOffice.Controls.Add(this.m_cbPrintOffice);
            this.grpOffice.Location = new System.Drawing.Point(208, 8);
            this.grpOffice.Name = "grpOffice";
            this.grpOffice.Size = new System.Drawing.Size(288, 152);
            this.grpOffice.TabIndex = 25;
            this.grpOffice.TabStop = false;
            this.grpOffice.Text = "Office Documents";
            // 
            // label6
            // 
            this.label6.Location = new System.Drawing.Point(120, 96);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(64, 16);
            this.label6.TabIndex = 30;
            this.label6.Text = "Printer:";
            // 
            // m_cmbPrinters
            // 
            this.m_cmbPrinters.Location = new System.Drawing.Point(120, 120);
            this.m_cmbPrinters.Name = "m_cmbPrinters";
            this.m_cmbPrinters.Size = new System.Drawing.Size(152, 21);
            this.m_cmbPrinters.TabIndex = 29;
            // 
            // m_btnAddOffice
            // 
            this.m_btnAddOffice.ImageIndex = 0;
            this.m_btnAddOffice.ImageList = this.imageList1;
            this.m_btnAddOffice.Location = new System.Drawing.Point(72, 64);
            this.m_btnAddOffice.Name = "m_btnAddOffice";
            this.m_btnAddOffice.Size = new System.Drawing.Size(23, 23);
            this.m_btnAddOffice.TabIndex = 9;
            this.m_btnAddOffice.Click += new System.EventHandler(this.OnAddExtension);
            // 
            // imageList1
            // 
            this.imageList1.ImageSize = new System.Drawing.Size(16, 16);
            this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
            this.imageList1.TransparentColor = System.Drawing.Color.White;
            // 
            // m_listBoxOffice
            // 
            this.m_listBoxOffice.Location = new System.Drawing.Point(16, 96);
            this.m_listBoxOffice.Name = "m_listBoxOffice";
            this.m_listBoxOffice.Size = new System.Drawing.Size(48, 43);
            this.m_listBoxOffice.TabIndex = 10;
            this.m_listBoxOffice.SelectedIndexChanged += new System.EventHandler(this.ExtensionSelected);
            // 
            // m_txtOffice
            // 
            this.m_txtOffice.Location = new System.Drawing.Point(16, 65);
            this.m_txtOffice.Name = "m_txtOffice";
            this.m_txtOffice.Size = new System.Drawing.Size(48, 20);
            this.m_txtOffice.TabIndex = 8;
            this.m_txtOffice.Text = "";
            this.m_txtOffice.TextChanged += new System.EventHandler(this.ExtensionEntered);
            // 
            // m_btnRemoveOffice
            // 
            this.m_btnRemoveOffice.ImageIndex = 1;
            this.m_btnRemoveOffice.ImageList = this.imageList1;
            this.m_btnRemoveOffice.Location = new System.Drawing.Point(72, 116);
            this.m_btnRemoveOffice.Name = "m_btnRemoveOffice";
            this.m_btnRemoveOffice.Size = new System.Drawing.Size(23, 23);
            this.m_btnRemoveOffice.TabIndex = 11;
            this.m_btnRemoveOffice.Click += new System.EventHandler(this.OnRemoveExtension);
            // 
            // label5
            // 
            this.label5.Location = new System.Drawing.Point(16, 48);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(120, 16);
            this.label5.TabIndex = 28;
            this.label5.Text = "Office File Extentions";
            // 
            // m_cbCoverPage
            // 
            this.m_cbCoverPage.Location = new System.Drawing.Point(160, 24);
            this.m_cbCoverPage.Name = "m_cbCoverPage";
            this.m_cbCoverPage.Size = new System.Drawing.Size(120, 16);
            this.m_cbCoverPage.TabIndex = 7;
            this.m_cbCoverPage.Text = "Create Cover Page";
            // 
            // m_cbPrintOffice
            // 
            this.m_cbPrintOffice.Location = new System.Drawing.Point(16, 24);
            this.m_cbPrintOffice.Name = "m_cbPrintOffice";
            this.m_cbPrintOffice.Size = new System.Drawing.Size(136, 16);
            this.m_cbPrintOffice.TabIndex = 6;
            this.m_cbPrintOffice.Text = "Print Office Docs";
            this.m_cbPrintOffice.CheckedChanged += new System.EventHandler(this.OnCheckChanged);
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.m_btnAddPcl);
            this.groupBox1.Controls.Add(this.m_listBoxPcl);
            this.groupBox1.Controls.Add(this.m_txtPcl);
            this.groupBox1.Controls.Add(this.m_btnRemovePcl);
            this.groupBox1.Controls.Add(this.m_cbCombinePCL);
            this.groupBox1.Controls.Add(this.label4);
            this.groupBox1.Location = new System.Drawing.Point(8, 8);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(192, 152);
            this.groupBox1.TabIndex = 24;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "PCL Files";
            // 
            // m_btnAddPcl
            // 
            this.m_btnAddPcl.ImageIndex = 0;
            this.m_btnAddPcl.ImageList = this.imageList1;
            this.m_btnAddPcl.Location = new System.Drawing.Point(64, 64);
            this.m_btnAddPcl.Name = "m_btnAddPcl";
            this.m_btnAddPcl.Size = new System.Drawing.Size(23, 23);
            this.m_btnAddPcl.TabIndex = 3;
            this.m_btnAddPcl.Click += new System.EventHandler(this.OnAddExtension);
            // 
            // m_listBoxPcl
            // 
            this.m_listBoxPcl.Location = new System.Drawing.Point(8, 96);
            this.m_listBoxPcl.Name = "m_listBoxPcl";
            this.m_listBoxPcl.Size = new System.Drawing.Size(48, 43);
            this.m_listBoxPcl.TabIndex = 4;
            this.m_listBoxPcl.SelectedIndexChanged += new System.EventHandler(this.ExtensionSelected);
            // 
            // m_txtPcl
            // 
            this.m_txtPcl.Location = new System.Drawing.Point(8, 65);
            this.m_txtPcl.Name = "m_txtPcl";
            this.m_txtPcl.Size = new System.Drawing.Size(48, 20);
            this.m_txtPcl.TabIndex = 2;
            this.m_txtPcl.Text = "";
            this.m_txtPcl.TextChanged += new System.EventHandler(this.ExtensionEntered);
            // 
            // m_btnRemovePcl
            // 
            this.m_btnRemovePcl.ImageIndex = 1;
            this.m_btnRemovePcl.ImageList = this.imageList1;
            this.m_btnRemovePcl.Location = new System.Drawing.Point(64, 116);
            this.m_btnRemovePcl.Name = "m_btnRemovePcl";
            this.m_btnRemovePcl.Size = new System.Drawing.Size(23, 23);
            this.m_btnRemovePcl.TabIndex = 5;
            this.m_btnRemovePcl.Click += new System.EventHandler(this.OnRemoveExtension);
            // 
            // m_cbCombinePCL
            // 
            this.m_cbCombinePCL.Location = new System.Drawing.Point(8, 24);
            this.m_cbCombinePCL.Name = "m_cbCombinePCL";
            this.m_cbCombinePCL.Size = new System.Drawing.Size(120, 16);
            this.m_cbCombinePCL.TabIndex = 1;
            this.m_cbCombinePCL.Text = "Combine PCL files";
            // 
            // label4
            // 
            this.label4.Location = new System.Drawing.Point(8, 48);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(120, 16);
            this.label4.TabIndex = 23;
            this.label4.Text = "PCL File Extentions";
            // 
            // m_btnCancel
            // 
            this.m_btnCancel.Location = new System.Drawing.Point(344, 200);
            this.m_btnCancel.Name = "m_btnCancel";
            this.m_btnCancel.TabIndex = 13;
            this.m_btnCancel.Text = "Cancel";
            this.m_btnCancel.Click += new System.EventHandler(this.OnCancel);
            // 
            // m_btnSave
            // 
            this.m_btnSave.Location = new System.Drawing.Point(432, 200);
            this.m_btnSave.Name = "m_btnSave";
            this.m_btnSave.TabIndex = 12;
            this.m_btnSave.Text = "OK";
            this.m_btnSave.Click += new System.EventHandler(this.OnSave);
            // 
            // tabPage1
            // 
            this.tabPage1.Location = new System.Drawing.Point(0, 0);
            this.tabPage1.Name = "tabPage1";
            this.tabPage1.TabIndex = 0;
            // 
            // m_tabLogin
            // 
            this.m_tabLogin.Controls.Add(this.groupBox3);
            this.m_tabLogin.Location = new System.Drawing.Point(4, 22);
            this.m_tabLogin.Name = "m_tabLogin";
            this.m_tabLogin.Size = new System.Drawing.Size(504, 166);
            this.m_tabLogin.TabIndex = 2;
            this.m_tabLogin.Text = "Login";
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(136, 48);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(72, 14);
            this.label1.TabIndex = 19;
            this.label1.Text = "User Name";
            // 
            // m_txtUser
            // 
            this.m_txtUser.AcceptsReturn = true;
            this.m_txtUser.Location = new System.Drawing.Point(240, 45);
            this.m_txtUser.Name = "m_txtUser";
            this.m_txtUser.Size = new System.Drawing.Size(120, 20);
            this.m_txtUser.TabIndex = 17;
            this.m_txtUser.Text = "";
            // 
            // m_txtPassword
            // 
            this.m_txtPassword.AcceptsReturn = true;
            this.m_txtPassword.Location = new System.Drawing.Point(240, 77);
            this.m_txtPassword.Name = "m_txtPassword";
            this.m_txtPassword.PasswordChar = '*';
            this.m_txtPassword.Size = new System.Drawing.Size(120, 20);
            this.m_txtPassword.TabIndex = 18;
            this.m_txtPassword.Text = "";
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(136, 80);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(72, 14);
            this.label2.TabIndex = 20;
            this.label2.Text = "Password";
            // 
            // groupBox3
            // 
            this.groupBox3.Controls.Add(this.label1);
            this.groupBox3.Controls.Add(this.m_txtUser);
            this.groupBox3.Controls.Add(this.m_txtPassword);
            this.groupBox3.Controls.Add(this.label2);
            this.groupBox3.Location = new System.Drawing.Point(8, 8);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Size = new System.Drawing.Size(488, 144);
            this.groupBox3.TabIndex = 21;
            this.groupBox3.TabStop = false;
            this.groupBox3.Text = "Send As";
            // 
            // ConfigureDialog
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(512, 232);
            this.Controls.Add(this.m_tabControl);
            this.Controls.Add(this.m_btnSave);
            this.Controls.Add(this.m_btnCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Name = "ConfigureDialog";
            this.Text = "ConfigureDialog";
            this.VisibleChanged += new System.EventHandler(this.OnVisible);
            this.m_tabControl.ResumeLayout(false);
            this.m_tabConnect.ResumeLayout(false);
            this.groupBox2.ResumeLayout(false);
            this.m_tabAdvanced.ResumeLayout(false);
            this.grpOffice.ResumeLayout(false);
            this.groupBox1.ResumeLayout(false);
            this.m_tabLogin.ResumeLayout(false);
            this.groupBox3.ResumeLayout(false);
            this.ResumeLayout(false);
        }
		#endregion

		/// <summary>
		/// Runs in a fixed order: validate, stage the new URL, log in if needed, then save the
		/// Advanced tab. Any failure leaves bOK false, so the dialog stays open.
		/// </summary>
		private void OnSave(object sender, System.EventArgs e)
		{
			bool bOK = false;

			if( IsValid( sender ) )
			{
				// Kept so a rejected login can restore the previous URL and leave the config as it
				// was.
				string sOldURL = m_cfg.ServiceConf.IXMEFENWebservice;
				if( urlSelector.Modified )
				{
					// The new URL goes into the config before the login below is attempted, since
					// the login reads it from there; a failed login puts the old one back.
					m_cfg.ServiceConf.IXMEFENWebservice = urlSelector.AbsoluteURL;
				}

				// Any URL or login change triggers a login check. The Advanced tab is saved
				// below once that check, if any, has passed.
				if( urlSelector.Modified || LoginModified() )
				{
					// The third argument is true when the password box was not edited since the
					// form was filled.
					string sRes = m_ixmefen.Login( m_txtUser.Text, m_txtPassword.Text, !m_txtPassword.Modified );
					// Any reply other than "YES" is shown to the user as the error text.
					if( sRes.Equals("YES" ) )
					{
						// The user name is written only after the service has accepted it, so bad
						// credentials never reach the config.
						m_cfg.ServiceConf.IXMEFENUser = m_txtUser.Text;
						// The box holds the stored hash unless it was edited, and the setter hashes again.
						if( m_txtPassword.Modified ) m_cfg.ServiceConf.IXMEFENPassword = m_txtPassword.Text;
						bOK = true;
					}
					else
					{
						if( urlSelector.Modified ) m_cfg.ServiceConf.IXMEFENWebservice = sOldURL;
						MessageBox.Show( this, sRes, "SDX Client", MessageBoxButtons.OK, MessageBoxIcon.Error );
					}

				}
				else
				{
					bOK = true;
				}

				if( bOK )
				{
					// Save newly created office doc list
					string[] arr = new String[m_listBoxOffice.Items.Count];
					// Items are copied into a string array. This relies on the lists holding only
					// strings, which both the text boxes and the config arrays supply.
					m_listBoxOffice.Items.CopyTo( arr, 0 );
					m_cfg.ServiceConf.OfficeFiles = arr;

					// Save newly created pcl list
					arr = new String[m_listBoxPcl.Items.Count];
					m_listBoxPcl.Items.CopyTo( arr, 0 );
					m_cfg.ServiceConf.PCLFiles = arr;

					// Save checkbox vals
					m_cfg.ServiceConf.CombinePCLs = m_cbCombinePCL.Checked;
					m_cfg.ServiceConf.PrintOfficeDocs = m_cbPrintOffice.Checked;
					m_cfg.ServiceConf.CreateCoverPage = m_cbCoverPage.Checked;

					// With index 0 selected, the literal "Default Printer" is saved. OnVisible
					// treats that value the same as an empty one when the form is filled again.
					m_cfg.ServiceConf.Printer = (string) m_cmbPrinters.SelectedItem;
				}
			}

			// Without DialogResult set, the dialog stays open so the user can correct the input.
			if( bOK ) DialogResult = DialogResult.OK;
		}

		/// <summary>
		/// Setting DialogResult closes the modal form without touching m_cfg.
		/// </summary>
		private void OnCancel(object sender, System.EventArgs e)
		{
			// leave dialog
			DialogResult = DialogResult.Cancel;
		}

		/// <summary>
		/// VisibleChanged fires on both show and hide; the Visible check limits the filling to
		/// showing.
		/// </summary>
		private void OnVisible(object sender, System.EventArgs e)
		{
			if( this.Visible )
			{
				// Must be after Form is created (otherwise it clears out the list !!)
				m_txtUser.Text = m_cfg.ServiceConf.IXMEFENUser;
				m_txtPassword.Text = m_cfg.ServiceConf.IXMEFENPassword;

				// Sort out selectors
				urlSelector.AbsoluteURL = m_cfg.ServiceConf.IXMEFENWebservice;

				// Add extension lists
				string[] arr = m_cfg.ServiceConf.OfficeFiles;
				// A null array from the config leaves the list empty. IsValid will then block
				// saving until at least one PCL extension is added.
				if( arr != null )
				{
					m_listBoxOffice.Items.AddRange( arr );
				}
				arr = m_cfg.ServiceConf.PCLFiles;
				if( arr != null )
				{
					m_listBoxPcl.Items.AddRange( arr );
				}

				// Sort out checks
				m_cbCombinePCL.Checked = m_cfg.ServiceConf.CombinePCLs;
				m_cbPrintOffice.Checked = m_cfg.ServiceConf.PrintOfficeDocs;
				m_cbCoverPage.Checked = m_cfg.ServiceConf.CreateCoverPage;
				// Brings the cover page enabled state into line with the loaded checkbox value.
				// Otherwise it would only be updated once the user toggles the Office box.
				m_cbCoverPage.Enabled = m_cbPrintOffice.Checked;

				// Add printers
				m_cmbPrinters.Items.Add( "Default Printer" );
				// InstalledPrinters gives printer names as strings, so saved names can be matched
				// against the combo items by equality.
				foreach( String str in PrinterSettings.InstalledPrinters)
				{
					m_cmbPrinters.Items.Add( str );
				}
				// Index 0 is the "Default Printer" entry. A saved printer is selected only if it
				// is still installed; otherwise the default entry is used.
				if( m_cfg.ServiceConf.Printer != null && m_cfg.ServiceConf.Printer.Length > 0 && !m_cfg.ServiceConf.Printer.Equals("Default Printer") && m_cmbPrinters.Items.Contains( m_cfg.ServiceConf.Printer ) )
				{
					// For example, a saved printer that is no longer installed fails the Contains
					// test and falls through to index 0.
					m_cmbPrinters.SelectedItem = m_cfg.ServiceConf.Printer;
				}
				else
				{
					m_cmbPrinters.SelectedIndex = 0;
				}

				// In login-only mode, validating at once moves to the Login tab and asks for any
				// missing user name or password.
				if( m_bForceLogin )
				{
					IsValid(sender);
				}
			}
		}

		private void ExtensionEntered(object sender, System.EventArgs e)
		{
			// The same handler serves both extension boxes, so sender picks which list and which
			// Add button are checked.
			string s = ((TextBox)sender).Text;

			if( sender == m_txtOffice )
			{
				// Add is enabled only for text of at least two characters starting with a dot that
				// is not already listed, e.g. ".pcl" but not "." or "pcl". The match is exact, so
				// ".PCL" and ".pcl" are separate entries.
				m_btnAddOffice.Enabled = ( s.Length > 1 && s.StartsWith(".") && !m_listBoxOffice.Items.Contains( s ) );
			}
			else
			{
				m_btnAddPcl.Enabled = ( s.Length > 1 && s.StartsWith(".") && !m_listBoxPcl.Items.Contains( s ) );
			}
		}

		private void ExtensionSelected(object sender, System.EventArgs e)
		{
			if( sender == m_listBoxOffice )
			{
				// SelectedIndex is -1 when nothing is selected, which disables Remove.
				m_btnRemoveOffice.Enabled = ( ((ListBox)sender).SelectedIndex >= 0 );
			}
			else
			{
				m_btnRemovePcl.Enabled = ( ((ListBox)sender).SelectedIndex >= 0 );
			}
		}

		/// <summary>
		/// Shared by both Add buttons; any sender other than the Office button acts on the PCL
		/// list.
		/// </summary>
		private void OnAddExtension(object sender, System.EventArgs e)
		{
			// The Office button selects the Office pair; every other sender falls through to the
			// PCL list and box.
			ListBox lb;
			TextBox tb;

			if( sender == m_btnAddOffice )
			{
				lb = m_listBoxOffice;
				tb = m_txtOffice;
			}
			else
			{
				lb = m_listBoxPcl;
				tb = m_txtPcl;
			}
			// The text box is not cleared after an add, and the button state only changes on
			// TextChanged, so Add stays enabled. A second click adds nothing because of the
			// Contains check.
			string s = tb.Text;
			
			// Only emptiness and duplicates are checked here; the dot rule is enforced through the
			// button's enabled state.
			if( s.Length > 0 && !lb.Items.Contains( s ) ) lb.Items.Add( s );
		}

		private void OnRemoveExtension(object sender, System.EventArgs e)
		{
			ListBox lb;
			// As with Add, any sender other than the Office Remove button acts on the PCL list.
			if( sender == m_btnRemoveOffice )
			{
				lb = m_listBoxOffice;
			}
			else
			{
				lb = m_listBoxPcl;
			}
			// The guard makes a click with no selection do nothing instead of calling
			// RemoveAt(-1).
			if( lb.SelectedIndex >= 0 ) lb.Items.RemoveAt( lb.SelectedIndex );
		}

		/// <summary>
		/// Check if the various text fields have something in them.
		/// The first problem found is reported to the user.
		/// </summary>
		/// <returns>true if all the fields are valid</returns>
		private bool IsValid( object sender )
		{
			// The checks run in tab order and only the first failure is reported. User and
			// password are required only in login-only mode or after they are edited.
			Control errorCtrl = null;
			TabPage errorTab = null;
			string sErrorMsg = "";

			// Check Service
			if( urlSelector.AbsoluteURL.Length == 0 )
			{
				sErrorMsg = "Please enter a IXMEFEN server URL";
				errorCtrl = urlSelector;
				errorTab = m_tabConnect;
			}

			// ---------- login tab ------------------
			else if( ( m_bForceLogin || LoginModified() ) && m_txtUser.Text.Length == 0 )
			{
				sErrorMsg = "Please enter your username";
				errorCtrl = m_txtUser;
				errorTab = m_tabLogin;
			}
			else if( ( m_bForceLogin || LoginModified() ) && m_txtPassword.Text.Length == 0 )
			{
				sErrorMsg = "Please enter your IXMEFEN password";
				errorCtrl = m_txtPassword;
				errorTab = m_tabLogin;
			}
				// ---------- advanced tab ------------------
			else if( m_listBoxPcl.Items.Count == 0 )
			{
				sErrorMsg = "Please add at least one PCL file extension";
				errorCtrl = m_txtPcl;
				errorTab = m_tabAdvanced;
			}
			else if( m_cbPrintOffice.Checked && m_listBoxOffice.Items.Count == 0 )
			{
				sErrorMsg = "Please add at least one Office file extension";
				errorCtrl = m_txtOffice;
				errorTab = m_tabAdvanced;		
			}

			// ------------ if there is a problem tell the user
			if( errorCtrl != null )
			{
				MessageBox.Show( this, sErrorMsg, "SDX Client", MessageBoxButtons.OK, MessageBoxIcon.Question );
				// The tab is switched before the focus call because a control on a tab page that
				// is not shown cannot take focus.
				if( m_tabControl.SelectedTab != errorTab ) m_tabControl.SelectedTab = errorTab;
				// Focus is not moved when the failing control is the one that triggered
				// validation.
				if( sender != errorCtrl ) errorCtrl.Focus();
			}
			
			// An empty errorCtrl means every check passed. sErrorMsg is only shown when a check
			// fails.
			return ( errorCtrl == null );
		}

		/// <summary>
		/// True once either credential box has been edited by the user since it was filled from the
		/// config in OnVisible.
		/// </summary>
		private bool LoginModified()
		{
			return m_txtUser.Modified || m_txtPassword.Modified;
		}

		/// <summary>
		/// Wired only to the Office print checkbox's CheckedChanged event; OnVisible applies the
		/// same rule once when the form is filled.
		/// </summary>
		private void OnCheckChanged(object sender, System.EventArgs e)
		{
			// A cover page can be chosen only while Office printing is on.
			m_cbCoverPage.Enabled = m_cbPrintOffice.Checked;
		}
	}
}
