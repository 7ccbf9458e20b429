/*
 * Shows a fixed-size modal about box. The constructor fills the version label from the
 * application's product version, and setting Config fills the configuration label with that
 * config's path. The OK button is both the accept and the cancel button, so Enter and Escape both
 * close the dialog with DialogResult.OK.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using com.welnotia.config;

namespace com.welnotia.ixmefen.OnsiteController
{
	/// <summary>
	/// About box: the controller's version and the configuration file it edits.
	/// </summary>
	public class AboutDialog : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label m_lblProduct;
		private System.Windows.Forms.Label m_lblVersion;
		private System.Windows.Forms.Label m_lblConfig;
		private System.Windows.Forms.Button m_btnOK;
		private System.ComponentModel.Container components = null;

		private OnsiteConfig m_cfg;

		public AboutDialog()
		{
			InitializeComponent();
			m_lblVersion.Text = "Version " + Application.ProductVersion;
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
			this.m_lblProduct = new System.Windows.Forms.Label();
			this.m_lblVersion = new System.Windows.Forms.Label();
			this.m_lblConfig = new System.Windows.Forms.Label();
			this.m_btnOK = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// m_lblProduct
			// 
			this.m_lblProduct.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Bold);
			this.m_lblProduct.Location = new System.Drawing.Point(16, 16);
			this.m_lblProduct.Name = "m_lblProduct";
			this.m_lblProduct.Size = new System.Drawing.Size(336, 20);
			this.m_lblProduct.TabIndex = 0;
			this.m_lblProduct.Text = "SDX Onsite Controller";
			// 
			// m_lblVersion
			// 
			this.m_lblVersion.Location = new System.Drawing.Point(16, 44);
			this.m_lblVersion.Name = "m_lblVersion";
			this.m_lblVersion.Size = new System.Drawing.Size(336, 16);
			this.m_lblVersion.TabIndex = 1;
			// 
			// m_lblConfig
			// 
			this.m_lblConfig.Location = new System.Drawing.Point(16, 68);
			this.m_lblConfig.Name = "m_lblConfig";
			this.m_lblConfig.Size = new System.Drawing.Size(336, 32);
			this.m_lblConfig.TabIndex = 2;
			// 
			// m_btnOK
			// 
			this.m_btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.m_btnOK.Location = new System.Drawing.Point(277, 108);
			this.m_btnOK.Name = "m_btnOK";
			this.m_btnOK.Size = new System.Drawing.Size(75, 23);
			this.m_btnOK.TabIndex = 3;
			this.m_btnOK.Text = "OK";
			// 
			// AboutDialog
			// 
			this.AcceptButton = this.m_btnOK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.m_btnOK;
			this.ClientSize = new System.Drawing.Size(368, 143);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.m_lblProduct,
																		  this.m_lblVersion,
																		  this.m_lblConfig,
																		  this.m_btnOK});
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "AboutDialog";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "About SDX Onsite";
			this.ResumeLayout(false);
		}
		#endregion

		public OnsiteConfig Config
		{
			get { return m_cfg; }
			set
			{
				m_cfg = value;
				// A null config blanks the label, so no stale path stays visible.
				m_lblConfig.Text = ( m_cfg != null ) ? "Configuration: " + m_cfg.ConfigPath : "";
			}
		}
	}
}
