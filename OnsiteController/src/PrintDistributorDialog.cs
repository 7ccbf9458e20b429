/*
 * Manages the virtual printers held in the Print Distributor config at the given path, all through
 * one PrintDistributor instance built in the constructor. The constructor fills the driver list
 * and the watch-folder suggestions, then LoadPrinters fills the printer list. After every add or
 * delete the list is rebuilt from m_pd, so it shows what m_pd reports at that point. Add and
 * delete both call ConsoleClosed first. A failure, whether returned or thrown, ends in an error
 * box rather than an exception leaving the handler.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using com.welnotia.config;

namespace com.welnotia.ixmefen.OnsiteController
{
	/// <summary>
	/// Lists the Print Distributor 3 virtual printers that write into a folder, adds one for a
	/// watch folder and deletes one. It changes the Print Distributor config and the spooler,
	/// never the watches.
	/// </summary>
	public class PrintDistributorDialog : System.Windows.Forms.Form
	{
		private System.Windows.Forms.GroupBox m_grpPrinters;
		private System.Windows.Forms.ListBox m_listPrinters;
		private System.Windows.Forms.Button m_btnDelete;
		private System.Windows.Forms.GroupBox m_grpNew;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox m_txtName;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.ComboBox m_cmbDriver;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.ComboBox m_cmbWatch;
		private System.Windows.Forms.Button m_btnBrowse;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.TextBox m_txtComment;
		private System.Windows.Forms.Button m_btnAdd;
		private System.Windows.Forms.Button m_btnClose;
		private System.Windows.Forms.FolderBrowserDialog m_folderBrowser;
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// The only path to the config and spooler; every handler goes through this instance.
		/// </summary>
		private PrintDistributor m_pd;

		public PrintDistributorDialog( OnsiteConfig cfg, string sPDConfigPath )
		{
			InitializeComponent();
			m_pd = new PrintDistributor( sPDConfigPath );
			// The first driver is preselected when any exist; with none, Add gets an empty driver
			// name.
			m_cmbDriver.Items.AddRange( PrintDistributor.ListPrinterDrivers() );
			if ( m_cmbDriver.Items.Count > 0 )
				m_cmbDriver.SelectedIndex = 0;
			// Watch paths are only suggestions, because the combo box also accepts typed text or a
			// browsed folder.
			foreach ( WatchConfig watch in cfg.ServiceConf.Watches )
				m_cmbWatch.Items.Add( watch.Path );
			LoadPrinters();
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
			this.m_grpPrinters = new System.Windows.Forms.GroupBox();
			this.m_listPrinters = new System.Windows.Forms.ListBox();
			this.m_btnDelete = new System.Windows.Forms.Button();
			this.m_grpNew = new System.Windows.Forms.GroupBox();
			this.label1 = new System.Windows.Forms.Label();
			this.m_txtName = new System.Windows.Forms.TextBox();
			this.label2 = new System.Windows.Forms.Label();
			this.m_cmbDriver = new System.Windows.Forms.ComboBox();
			this.label3 = new System.Windows.Forms.Label();
			this.m_cmbWatch = new System.Windows.Forms.ComboBox();
			this.m_btnBrowse = new System.Windows.Forms.Button();
			this.label4 = new System.Windows.Forms.Label();
			this.m_txtComment = new System.Windows.Forms.TextBox();
			this.m_btnAdd = new System.Windows.Forms.Button();
			this.m_btnClose = new System.Windows.Forms.Button();
			this.m_folderBrowser = new System.Windows.Forms.FolderBrowserDialog();
			this.m_grpPrinters.SuspendLayout();
			this.m_grpNew.SuspendLayout();
			this.SuspendLayout();
			// 
			// m_grpPrinters
			// 
			this.m_grpPrinters.Controls.AddRange(new System.Windows.Forms.Control[] {
																						this.m_listPrinters,
																						this.m_btnDelete});
			this.m_grpPrinters.Location = new System.Drawing.Point(8, 8);
			this.m_grpPrinters.Name = "m_grpPrinters";
			this.m_grpPrinters.Size = new System.Drawing.Size(440, 152);
			this.m_grpPrinters.TabIndex = 0;
			this.m_grpPrinters.TabStop = false;
			this.m_grpPrinters.Text = "Virtual Printers";
			// 
			// m_listPrinters
			// 
			this.m_listPrinters.Location = new System.Drawing.Point(8, 20);
			this.m_listPrinters.Name = "m_listPrinters";
			this.m_listPrinters.Size = new System.Drawing.Size(424, 95);
			this.m_listPrinters.TabIndex = 0;
			this.m_listPrinters.SelectedIndexChanged += new System.EventHandler(this.OnPrinterSelected);
			// 
			// m_btnDelete
			// 
			this.m_btnDelete.Enabled = false;
			this.m_btnDelete.Location = new System.Drawing.Point(357, 121);
			this.m_btnDelete.Name = "m_btnDelete";
			this.m_btnDelete.Size = new System.Drawing.Size(75, 23);
			this.m_btnDelete.TabIndex = 1;
			this.m_btnDelete.Text = "Delete";
			this.m_btnDelete.Click += new System.EventHandler(this.OnDelete);
			// 
			// m_grpNew
			// 
			this.m_grpNew.Controls.AddRange(new System.Windows.Forms.Control[] {
																				   this.label1,
																				   this.m_txtName,
																				   this.label2,
																				   this.m_cmbDriver,
																				   this.label3,
																				   this.m_cmbWatch,
																				   this.m_btnBrowse,
																				   this.label4,
																				   this.m_txtComment,
																				   this.m_btnAdd});
			this.m_grpNew.Location = new System.Drawing.Point(8, 168);
			this.m_grpNew.Name = "m_grpNew";
			this.m_grpNew.Size = new System.Drawing.Size(440, 152);
			this.m_grpNew.TabIndex = 1;
			this.m_grpNew.TabStop = false;
			this.m_grpNew.Text = "New Virtual Printer";
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(8, 24);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(88, 16);
			this.label1.TabIndex = 0;
			this.label1.Text = "Printer name:";
			// 
			// m_txtName
			// 
			this.m_txtName.Location = new System.Drawing.Point(104, 20);
			this.m_txtName.Name = "m_txtName";
			this.m_txtName.Size = new System.Drawing.Size(328, 20);
			this.m_txtName.TabIndex = 1;
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(8, 52);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(88, 16);
			this.label2.TabIndex = 2;
			this.label2.Text = "Printer driver:";
			// 
			// m_cmbDriver
			// 
			this.m_cmbDriver.Location = new System.Drawing.Point(104, 48);
			this.m_cmbDriver.Name = "m_cmbDriver";
			this.m_cmbDriver.Size = new System.Drawing.Size(328, 21);
			this.m_cmbDriver.TabIndex = 3;
			// 
			// label3
			// 
			this.label3.Location = new System.Drawing.Point(8, 80);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(88, 16);
			this.label3.TabIndex = 4;
			this.label3.Text = "Watch folder:";
			// 
			// m_cmbWatch
			// 
			this.m_cmbWatch.Location = new System.Drawing.Point(104, 76);
			this.m_cmbWatch.Name = "m_cmbWatch";
			this.m_cmbWatch.Size = new System.Drawing.Size(296, 21);
			this.m_cmbWatch.TabIndex = 5;
			// 
			// m_btnBrowse
			// 
			this.m_btnBrowse.Location = new System.Drawing.Point(404, 75);
			this.m_btnBrowse.Name = "m_btnBrowse";
			this.m_btnBrowse.Size = new System.Drawing.Size(28, 23);
			this.m_btnBrowse.TabIndex = 6;
			this.m_btnBrowse.Text = "...";
			this.m_btnBrowse.Click += new System.EventHandler(this.OnBrowse);
			// 
			// label4
			// 
			this.label4.Location = new System.Drawing.Point(8, 108);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(88, 16);
			this.label4.TabIndex = 7;
			this.label4.Text = "Comment:";
			// 
			// m_txtComment
			// 
			this.m_txtComment.Location = new System.Drawing.Point(104, 104);
			this.m_txtComment.Name = "m_txtComment";
			this.m_txtComment.Size = new System.Drawing.Size(248, 20);
			this.m_txtComment.TabIndex = 8;
			// 
			// m_btnAdd
			// 
			this.m_btnAdd.Location = new System.Drawing.Point(357, 103);
			this.m_btnAdd.Name = "m_btnAdd";
			this.m_btnAdd.Size = new System.Drawing.Size(75, 23);
			this.m_btnAdd.TabIndex = 9;
			this.m_btnAdd.Text = "Add";
			this.m_btnAdd.Click += new System.EventHandler(this.OnAdd);
			// 
			// m_btnClose
			// 
			this.m_btnClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.m_btnClose.Location = new System.Drawing.Point(373, 328);
			this.m_btnClose.Name = "m_btnClose";
			this.m_btnClose.Size = new System.Drawing.Size(75, 23);
			this.m_btnClose.TabIndex = 2;
			this.m_btnClose.Text = "Close";
			// 
			// PrintDistributorDialog
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.m_btnClose;
			this.ClientSize = new System.Drawing.Size(456, 359);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.m_grpPrinters,
																		  this.m_grpNew,
																		  this.m_btnClose});
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "PrintDistributorDialog";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Print Distributor Virtual Printers";
			this.m_grpPrinters.ResumeLayout(false);
			this.m_grpNew.ResumeLayout(false);
			this.m_grpNew.PerformLayout();
			this.ResumeLayout(false);
		}
		#endregion

		private void LoadPrinters()
		{
			m_listPrinters.Items.Clear();
			m_listPrinters.Items.AddRange( m_pd.PrintToWatches );
			// Called directly so Delete is disabled, since Clear leaves nothing selected.
			OnPrinterSelected( null, null );
		}

		/// <summary>
		/// Print Distributor's console rewrites its config file, so no change is made while it runs.
		/// </summary>
		private bool ConsoleClosed()
		{
			if ( m_pd.IsPD3ConsoleRunning() )
			{
				MessageBox.Show( this, "Please close the Print Distributor console first.",
					"Print Distributor", MessageBoxButtons.OK, MessageBoxIcon.Warning );
				return false;
			}
			return true;
		}

		private void OnPrinterSelected( object sender, System.EventArgs e )
		{
			m_btnDelete.Enabled = m_listPrinters.SelectedIndex >= 0;
		}

		private void OnBrowse( object sender, System.EventArgs e )
		{
			if ( m_folderBrowser.ShowDialog( this ) == DialogResult.OK )
				m_cmbWatch.Text = m_folderBrowser.SelectedPath;
		}

		private void OnAdd( object sender, System.EventArgs e )
		{
			if ( ! ConsoleClosed() )
				return;
			// This default message covers the case where Add returns null without throwing; an
			// exception replaces it with its own message.
			string sError = "The printer needs a name, a driver and an existing watch folder not used by another printer.";
			PrinterToWatch ptw = null;
			try
			{
				ptw = m_pd.Add( m_cmbDriver.Text, m_cmbWatch.Text, m_txtName.Text, m_txtComment.Text );
			}
			catch ( Exception ex )
			{
				sError = "The printer could not be created: " + ex.Message;
			}
			// Reloaded on both success and failure, so the list matches m_pd's printers either
			// way.
			LoadPrinters();
			// Only a null result counts as failure. On success just the name is cleared, so the
			// driver, folder and comment stay ready for another printer.
			if ( ptw == null )
				MessageBox.Show( this, sError, "Print Distributor", MessageBoxButtons.OK, MessageBoxIcon.Error );
			else
				m_txtName.Text = "";
		}

		private void OnDelete( object sender, System.EventArgs e )
		{
			// The selection is tested first, so no console warning appears when nothing is
			// selected.
			if ( m_listPrinters.SelectedIndex < 0 || ! ConsoleClosed() )
				return;
			// List items come only from PrintToWatches in LoadPrinters.
			PrinterToWatch ptw = (PrinterToWatch)m_listPrinters.SelectedItem;
			try
			{
				// Deletion is by label; a false return and an exception both end in an error box.
				if ( ! m_pd.DeletePrinter( ptw.Label ) )
					MessageBox.Show( this, "The printer could not be deleted.",
						"Print Distributor", MessageBoxButtons.OK, MessageBoxIcon.Error );
			}
			catch ( Exception ex )
			{
				MessageBox.Show( this, "The printer could not be deleted: " + ex.Message,
					"Print Distributor", MessageBoxButtons.OK, MessageBoxIcon.Error );
			}
			// Reloading clears the selection, so LoadPrinters disables Delete again.
			LoadPrinters();
		}
	}
}
