/*
 * Collects a user, a folder and a printer driver, and checks them against the configuration's
 * existing watches. It then creates the folder and a virtual printer through PrintDistributor, and
 * only after that registers a .prn watch in the configuration. The driver list is filled once in
 * the constructor. OK has no DialogResult of its own, so the dialog stays open after every failed
 * check or creation and closes only when OnOK sets DialogResult.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using com.welnotia.config;

namespace com.welnotia.ixmefen.OnsiteController
{
	/// <summary>
	/// Sets up printing to SDX for one SDX user: a watch folder, a Print Distributor 3 virtual
	/// printer that writes into it and a watch for that user. Returns OK once the watch is added
	/// to the configuration; the caller saves it.
	/// </summary>
	public class AddPrintToWatchUser : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox m_txtUser;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.TextBox m_txtFolder;
		private System.Windows.Forms.Button m_btnBrowse;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.ComboBox m_cmbDriver;
		private System.Windows.Forms.Button m_btnOK;
		private System.Windows.Forms.Button m_btnCancel;
		private System.Windows.Forms.FolderBrowserDialog m_folderBrowser;
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// The virtual printer writes ?DY?_?SN?.prn files (PrinterToWatch), so the watch takes .prn.
		/// </summary>
		private const string PRINT_FILTER = ".prn";

		private OnsiteConfig m_cfg;
		private PrintDistributor m_pd;

		public AddPrintToWatchUser( OnsiteConfig cfg, string sPDConfigPath )
		{
			InitializeComponent();
			m_cfg = cfg;
			m_pd = new PrintDistributor( sPDConfigPath );
			// The first driver is preselected, so m_cmbDriver.Text is not empty whenever any
			// driver exists; if the list is empty nothing is selected.
			m_cmbDriver.Items.AddRange( PrintDistributor.ListPrinterDrivers() );
			if ( m_cmbDriver.Items.Count > 0 )
				m_cmbDriver.SelectedIndex = 0;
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

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.label1 = new System.Windows.Forms.Label();
			this.m_txtUser = new System.Windows.Forms.TextBox();
			this.label2 = new System.Windows.Forms.Label();
			this.m_txtFolder = new System.Windows.Forms.TextBox();
			this.m_btnBrowse = new System.Windows.Forms.Button();
			this.label3 = new System.Windows.Forms.Label();
			this.m_cmbDriver = new System.Windows.Forms.ComboBox();
			this.m_btnOK = new System.Windows.Forms.Button();
			this.m_btnCancel = new System.Windows.Forms.Button();
			this.m_folderBrowser = new System.Windows.Forms.FolderBrowserDialog();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(8, 16);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(88, 16);
			this.label1.TabIndex = 0;
			this.label1.Text = "SDX user:";
			// 
			// m_txtUser
			// 
			this.m_txtUser.Location = new System.Drawing.Point(104, 12);
			this.m_txtUser.Name = "m_txtUser";
			this.m_txtUser.Size = new System.Drawing.Size(296, 20);
			this.m_txtUser.TabIndex = 1;
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(8, 44);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(88, 16);
			this.label2.TabIndex = 2;
			this.label2.Text = "Watch folder:";
			// 
			// m_txtFolder
			// 
			this.m_txtFolder.Location = new System.Drawing.Point(104, 40);
			this.m_txtFolder.Name = "m_txtFolder";
			this.m_txtFolder.Size = new System.Drawing.Size(264, 20);
			this.m_txtFolder.TabIndex = 3;
			// 
			// m_btnBrowse
			// 
			this.m_btnBrowse.Location = new System.Drawing.Point(372, 39);
			this.m_btnBrowse.Name = "m_btnBrowse";
			this.m_btnBrowse.Size = new System.Drawing.Size(28, 23);
			this.m_btnBrowse.TabIndex = 4;
			this.m_btnBrowse.Text = "...";
			this.m_btnBrowse.Click += new System.EventHandler(this.OnBrowse);
			// 
			// label3
			// 
			this.label3.Location = new System.Drawing.Point(8, 72);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(88, 16);
			this.label3.TabIndex = 5;
			this.label3.Text = "Printer driver:";
			// 
			// m_cmbDriver
			// 
			this.m_cmbDriver.Location = new System.Drawing.Point(104, 68);
			this.m_cmbDriver.Name = "m_cmbDriver";
			this.m_cmbDriver.Size = new System.Drawing.Size(296, 21);
			this.m_cmbDriver.TabIndex = 6;
			// 
			// m_btnOK
			// 
			this.m_btnOK.Location = new System.Drawing.Point(244, 104);
			this.m_btnOK.Name = "m_btnOK";
			this.m_btnOK.Size = new System.Drawing.Size(75, 23);
			this.m_btnOK.TabIndex = 7;
			this.m_btnOK.Text = "OK";
			this.m_btnOK.Click += new System.EventHandler(this.OnOK);
			// 
			// m_btnCancel
			// 
			this.m_btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.m_btnCancel.Location = new System.Drawing.Point(325, 104);
			this.m_btnCancel.Name = "m_btnCancel";
			this.m_btnCancel.Size = new System.Drawing.Size(75, 23);
			this.m_btnCancel.TabIndex = 8;
			this.m_btnCancel.Text = "Cancel";
			// 
			// AddPrintToWatchUser
			// 
			this.AcceptButton = this.m_btnOK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.m_btnCancel;
			this.ClientSize = new System.Drawing.Size(410, 137);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.label1,
																		  this.m_txtUser,
																		  this.label2,
																		  this.m_txtFolder,
																		  this.m_btnBrowse,
																		  this.label3,
																		  this.m_cmbDriver,
																		  this.m_btnOK,
																		  this.m_btnCancel});
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "AddPrintToWatchUser";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Add Print To Watch User";
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion

		private void OnBrowse( object sender, System.EventArgs e )
		{
			if ( m_folderBrowser.ShowDialog( this ) == DialogResult.OK )
				m_txtFolder.Text = m_folderBrowser.SelectedPath;
		}

		private void ShowError( string sMsg, Control ctrl )
		{
			MessageBox.Show( this, sMsg, "Add Print To Watch User", MessageBoxButtons.OK, MessageBoxIcon.Error );
			ctrl.Focus();
		}

		private void OnOK( object sender, System.EventArgs e )
		{
			string sUser = m_txtUser.Text.Trim();
			string sFolder = m_txtFolder.Text.Trim();
			if ( sUser.Length == 0 )
			{
				ShowError( "Please enter the SDX user", m_txtUser );
				return;
			}
			// A user may have at most one watch; a negative index means none exists yet.
			if ( m_cfg.ServiceConf.GetWatchIndexForSDXUser( sUser ) >= 0 )
			{
				ShowError( "There is already a watch for " + sUser, m_txtUser );
				return;
			}
			// An empty folder and an already watched folder are both rejected with the same
			// message.
			if ( sFolder.Length == 0 || m_cfg.ServiceConf.GetWatchIndex( sFolder ) >= 0 )
			{
				ShowError( "Please choose a folder that is not watched yet", m_txtFolder );
				return;
			}
			// This is checked before anything is created, so refusing here leaves neither a folder
			// nor a printer behind.
			if ( m_pd.IsPD3ConsoleRunning() )
			{
				ShowError( "Please close the Print Distributor console first.", m_btnOK );
				return;
			}

			PrinterToWatch ptw = null;
			try
			{
				// CreateDirectory does nothing when the folder already exists, so an existing
				// folder that is not watched yet is accepted.
				Directory.CreateDirectory( sFolder );
				ptw = m_pd.Add( m_cmbDriver.Text, sFolder, sUser, "Print to SDX for " + sUser );
			}
			catch ( Exception ex )
			{
				ShowError( "The printer could not be created: " + ex.Message, m_cmbDriver );
				return;
			}
			// Add reports failure either by throwing or by returning null, and both cases stop
			// before any watch is added.
			if ( ptw == null )
			{
				ShowError( "The printer could not be created: check the driver, and that no printer uses this name or folder.", m_cmbDriver );
				return;
			}

			WatchConfig watch = new WatchConfig();
			watch.Path = sFolder;
			watch.Enabled = true;
			watch.SDXUser = sUser;
			watch.Filters = new string[]{ PRINT_FILTER };
			// The watch is added only after the printer exists, so a failed printer never leaves a
			// watch in the configuration.
			m_cfg.ServiceConf.AddWatch( watch );
			DialogResult = DialogResult.OK;
		}
	}
}
