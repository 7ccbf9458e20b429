/*
 * Lets the user choose a PFX or PKCS#12 file, give its password and pick one certificate from it,
 * keeping the file path, password and certificate hash for the caller. The caller sets these
 * through the properties before showing the dialog. When the dialog is shown, OnShow reloads the
 * store and preselects the certificate whose hash matches the stored thumbprint. Browsing loads a
 * new store through LoadCertStore, and choosing a combo entry fills the thumbprint and expiry
 * fields. OnOK validates the choice and writes the path and the selected hash back to the fields
 * that the properties return.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Security.Cryptography.X509Certificates;

namespace com.welnotia.ixmefen.OnsiteController
{
	/// <summary>
	/// Dialog for selecting an SSL certificate from a PFX file.
	/// </summary>
	internal class SelectCertDlg : System.Windows.Forms.Form
	{
		private System.Windows.Forms.TextBox m_txtCertExpiry;
		private System.Windows.Forms.Label label22;
		private System.Windows.Forms.Label label24;
		private System.Windows.Forms.ComboBox m_cmbCerts;
		private System.Windows.Forms.Label label23;
		private System.Windows.Forms.TextBox m_txtThumbPrint;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.TextBox m_txtCertFile;
		private System.Windows.Forms.Button m_btnBrowsePFX;
		private System.Windows.Forms.OpenFileDialog m_openFile;
		private System.Windows.Forms.ImageList m_RemoveImgList;
		private System.Windows.Forms.Button m_btnOK;
		private System.Windows.Forms.Button m_btnCancel;
		private System.ComponentModel.IContainer components;

		/// <summary>
		/// Store that was loaded last; null until the first load. Each load replaces it, even one
		/// that fails, so IsValid checks both null and Valid.
		/// </summary>
		private PfxCertStore m_pfx			= null;
		private string		 m_sCertFile	= null;
		private string		 m_sCertPass	= null;
		/// <summary>
		/// Hash of the chosen certificate. The caller sets it, LoadCertStore compares against it to
		/// preselect an entry, and OnOK overwrites it.
		/// </summary>
		private byte[]		 m_arrThumbPrint= null;
		/// <summary>
		/// Set whenever a certificate is selected; OnShow clears it after the reload it does
		/// itself.
		/// </summary>
		private bool		 m_bModified	= false;


		internal SelectCertDlg()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}
	
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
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
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(SelectCertDlg));
			this.m_txtCertExpiry = new System.Windows.Forms.TextBox();
			this.label22 = new System.Windows.Forms.Label();
			this.label24 = new System.Windows.Forms.Label();
			this.m_cmbCerts = new System.Windows.Forms.ComboBox();
			this.label23 = new System.Windows.Forms.Label();
			this.m_txtThumbPrint = new System.Windows.Forms.TextBox();
			this.label4 = new System.Windows.Forms.Label();
			this.m_txtCertFile = new System.Windows.Forms.TextBox();
			this.m_btnBrowsePFX = new System.Windows.Forms.Button();
			this.m_openFile = new System.Windows.Forms.OpenFileDialog();
			this.m_RemoveImgList = new System.Windows.Forms.ImageList(this.components);
			this.m_btnOK = new System.Windows.Forms.Button();
			this.m_btnCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// m_txtCertExpiry
			// 
			this.m_txtCertExpiry.Location = new System.Drawing.Point(112, 80);
			this.m_txtCertExpiry.Name = "m_txtCertExpiry";
			this.m_txtCertExpiry.ReadOnly = true;
			this.m_txtCertExpiry.Size = new System.Drawing.Size(136, 20);
			this.m_txtCertExpiry.TabIndex = 23;
			this.m_txtCertExpiry.Text = "";
			// 
			// label22
			// 
			this.label22.Location = new System.Drawing.Point(8, 82);
			this.label22.Name = "label22";
			this.label22.Size = new System.Drawing.Size(88, 16);
			this.label22.TabIndex = 22;
			this.label22.Text = "Expiry Date";
			// 
			// label24
			// 
			this.label24.Location = new System.Drawing.Point(8, 50);
			this.label24.Name = "label24";
			this.label24.Size = new System.Drawing.Size(88, 16);
			this.label24.TabIndex = 21;
			this.label24.Text = "Certificate";
			// 
			// m_cmbCerts
			// 
			this.m_cmbCerts.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.m_cmbCerts.Location = new System.Drawing.Point(112, 48);
			this.m_cmbCerts.Name = "m_cmbCerts";
			this.m_cmbCerts.Size = new System.Drawing.Size(320, 21);
			this.m_cmbCerts.TabIndex = 20;
			this.m_cmbCerts.SelectedIndexChanged += new System.EventHandler(this.SelectedCertChanged);
			// 
			// label23
			// 
			this.label23.Location = new System.Drawing.Point(8, 114);
			this.label23.Name = "label23";
			this.label23.Size = new System.Drawing.Size(88, 16);
			this.label23.TabIndex = 19;
			this.label23.Text = "Thumb Print";
			// 
			// m_txtThumbPrint
			// 
			this.m_txtThumbPrint.Location = new System.Drawing.Point(112, 112);
			this.m_txtThumbPrint.Name = "m_txtThumbPrint";
			this.m_txtThumbPrint.ReadOnly = true;
			this.m_txtThumbPrint.Size = new System.Drawing.Size(320, 20);
			this.m_txtThumbPrint.TabIndex = 18;
			this.m_txtThumbPrint.Text = "";
			// 
			// label4
			// 
			this.label4.Location = new System.Drawing.Point(8, 18);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(100, 16);
			this.label4.TabIndex = 17;
			this.label4.Text = "PFX Certificate file";
			// 
			// m_txtCertFile
			// 
			this.m_txtCertFile.Location = new System.Drawing.Point(112, 16);
			this.m_txtCertFile.Name = "m_txtCertFile";
			this.m_txtCertFile.ReadOnly = true;
			this.m_txtCertFile.Size = new System.Drawing.Size(320, 20);
			this.m_txtCertFile.TabIndex = 16;
			this.m_txtCertFile.Text = "";
			// 
			// m_btnBrowsePFX
			// 
			this.m_btnBrowsePFX.ImageIndex = 4;
			this.m_btnBrowsePFX.ImageList = this.m_RemoveImgList;
			this.m_btnBrowsePFX.Location = new System.Drawing.Point(440, 15);
			this.m_btnBrowsePFX.Name = "m_btnBrowsePFX";
			this.m_btnBrowsePFX.Size = new System.Drawing.Size(22, 22);
			this.m_btnBrowsePFX.TabIndex = 15;
			this.m_btnBrowsePFX.Click += new System.EventHandler(this.OnBrowsePFX);
			// 
			// m_RemoveImgList
			// 
			this.m_RemoveImgList.ImageSize = new System.Drawing.Size(16, 16);
			this.m_RemoveImgList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("m_RemoveImgList.ImageStream")));
			this.m_RemoveImgList.TransparentColor = System.Drawing.Color.White;
			// 
			// m_btnOK
			// 
			this.m_btnOK.Location = new System.Drawing.Point(312, 144);
			this.m_btnOK.Name = "m_btnOK";
			this.m_btnOK.TabIndex = 24;
			this.m_btnOK.Text = "OK";
			this.m_btnOK.Click += new System.EventHandler(this.OnOK);
			// 
			// m_btnCancel
			// 
			this.m_btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.m_btnCancel.Location = new System.Drawing.Point(392, 144);
			this.m_btnCancel.Name = "m_btnCancel";
			this.m_btnCancel.TabIndex = 25;
			this.m_btnCancel.Text = "Cancel";
			// 
			// SelectCertDlg
			// 
			this.AcceptButton = this.m_btnOK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.m_btnCancel;
			this.ClientSize = new System.Drawing.Size(472, 173);
			this.Controls.Add(this.m_btnCancel);
			this.Controls.Add(this.m_btnOK);
			this.Controls.Add(this.m_txtCertExpiry);
			this.Controls.Add(this.label22);
			this.Controls.Add(this.label24);
			this.Controls.Add(this.m_cmbCerts);
			this.Controls.Add(this.label23);
			this.Controls.Add(this.m_txtThumbPrint);
			this.Controls.Add(this.label4);
			this.Controls.Add(this.m_txtCertFile);
			this.Controls.Add(this.m_btnBrowsePFX);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Name = "SelectCertDlg";
			this.Text = "SelectCertDlg";
			this.VisibleChanged += new System.EventHandler(this.OnShow);
			this.ResumeLayout(false);

		}

		/// <summary>
		/// Builds a new store from the file and password. For a valid store it rebuilds the combo
		/// and preselects the matching certificate; otherwise it only reports the store's error
		/// message.
		/// </summary>
		private void LoadCertStore(string sFile, string sPassword)
		{
			m_pfx = new PfxCertStore(sFile, sPassword);
			if(m_pfx.Valid)
			{
				m_txtCertFile.Text = sFile;
				m_cmbCerts.Items.Clear();
				// The blank first entry means "no certificate", so combo indexes run one ahead of
				// the certificate array; SelectedCertChanged and OnOK subtract 1.
				m_cmbCerts.Items.Add("");
				m_txtThumbPrint.Text = "";

				X509Certificate[] certs = null;
				m_pfx.EnumCerts(out certs);
				foreach(X509Certificate cert in certs)
				{
					m_cmbCerts.Items.Add(cert.Subject);
					if(CompareByteArrays(cert.GetCertHash(), m_arrThumbPrint) == true)
					{
						// Setting SelectedIndex raises SelectedCertChanged, which fills the
						// thumbprint and expiry fields for the certificate matching the stored
						// thumbprint.
						m_cmbCerts.SelectedIndex = m_cmbCerts.Items.Count-1;
						m_bModified = true;
					}
				}

			}
			else
			{
				MessageBox.Show(this, "SSL Certificate error: " + m_pfx.ErrorMsg,
					"Select Certificate", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		/// <summary>
		/// Element-wise equality; arrays of different lengths are unequal. For example, {1,2,3}
		/// against {1,2,4} breaks at i=2, and 2 != 3 gives false; two empty arrays leave i=0, which
		/// equals the length 0, giving true.
		/// </summary>
		private bool CompareByteArrays(byte[] arrOne, byte[] arrTwo)
		{
			bool bResult = false;

			if((arrOne != null) && (arrTwo != null))
			{
				if(arrOne.Length == arrTwo.Length)
				{
					int i;
					for(i = 0 ; i < arrOne.Length ; i++)
					{
						if(arrOne[i] != arrTwo[i]) break;
					}
					bResult = (i == arrOne.Length);
				}
			}
			else
			{
				// Two null arrays count as equal; one null against a non-null array does not.
				bResult = ((arrOne == null) && (arrTwo == null));
			}

			return bResult;
		}
		/// <summary>
		/// An empty thumbprint field stands for "no certificate chosen", because
		/// SelectedCertChanged clears it for the blank entry and for out-of-range indexes.
		/// </summary>
		private bool IsValid()
		{
			bool valid = false;

			if((m_pfx == null) || (m_pfx.Valid == false))
			{
				MessageBox.Show(this, "Please select a valid PFX file", "Select Certificate", 
					MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			else if(m_txtThumbPrint.Text.Length == 0)
			{
				MessageBox.Show(this, "Please select the SSL certificate to use", "Select Certificate", 
					MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			else valid = true;

			return valid;
		}

		/// <summary>
		/// Cancelling either the file dialog or the password dialog leaves the store, path and
		/// password as they were.
		/// </summary>
		private void OnBrowsePFX(object sender, EventArgs e)
		{
			m_openFile.Title = "Select a PFX file";
			m_openFile.CheckFileExists = true;
			m_openFile.DefaultExt = ".pfx";
			m_openFile.Filter = "PFX Files (*.pfx)|*.pfx|PKCS#12 Files (*.pkcs12)|*.pkcs12|All files (*.*)|*.*";
			m_openFile.FilterIndex = 0;
			m_openFile.FileName = m_txtCertFile.Text;

			if(m_openFile.ShowDialog() == DialogResult.OK)
			{
				PasswordDialog pwdDlg		= new PasswordDialog();
				// Prefills the password used for the last successful load, or the one the caller
				// supplied.
				pwdDlg.Password				= m_sCertPass;
				if(pwdDlg.ShowDialog() == DialogResult.OK)
				{
					LoadCertStore(m_openFile.FileName, pwdDlg.Password);
					// LoadCertStore replaces m_pfx even on failure; the password is kept only for
					// a store that loaded.
					if(m_pfx.Valid)
					{
						m_txtCertFile.Text = m_openFile.FileName;
						m_txtCertFile.Modified = true;
						// Stored at once, so CertificateStorePassword returns the new password
						// even if the dialog is later cancelled.
						m_sCertPass = pwdDlg.Password;
					}
				}
			}
		}

		/// <summary>
		/// The combo index is mapped back to the certificate array, so SelectedIndex 2 gives
		/// certs[1]. The blank entry (0) and "no selection" (-1) give negative indexes and clear
		/// both fields. The array is enumerated again on each change.
		/// </summary>
		private void SelectedCertChanged(object sender, EventArgs e)
		{
			int index = m_cmbCerts.SelectedIndex - 1;
			if((index >= 0) && (m_pfx != null))
			{
				X509Certificate[] certs = null;
				m_pfx.EnumCerts(out certs);
				
				if(index < certs.Length)
				{
					m_txtThumbPrint.Text	= Utility.BytesToString(certs[index].GetCertHash());
					m_txtCertExpiry.Text	= certs[index].GetExpirationDateString();
					m_bModified			= true;
				}
				else
				{
					m_txtThumbPrint.Text = "";
					m_txtCertExpiry.Text = "";
				}
			}
			else
			{
				m_txtThumbPrint.Text = "";
				m_txtCertExpiry.Text = "";
			}
		}


		//////////////////////////////////////////////////
		/// Event Handlers
		//////////////////////////////////////////////////
		private void OnOK(object sender, EventArgs e)
		{
			// When validation fails, DialogResult is not set, so the modal dialog stays open;
			// setting it closes the dialog.
			if(IsValid())
			{
				// When nothing changed, the file and thumbprint stay as the caller passed them.
				if(m_bModified)
				{
					// IsValid required a non-empty thumbprint, which SelectedCertChanged fills
					// only for an in-range entry past the blank one, so index is within the array.
					int index = m_cmbCerts.SelectedIndex - 1;
					X509Certificate[] certs = null;
					m_pfx.EnumCerts(out certs);
				
					m_sCertFile		= m_txtCertFile.Text;
					m_arrThumbPrint	= certs[index].GetCertHash();

					DialogResult = DialogResult.OK;
				}
				else
				{
					DialogResult = DialogResult.OK;
				}
			}
		}

		private void OnShow(object sender, EventArgs e)
		{
			// VisibleChanged also fires when the dialog hides, so only showing reloads. The store
			// is loaded only when the caller set both file and password.
			if(this.Visible && (m_sCertFile != null) && (m_sCertPass != null))
			{
				LoadCertStore(m_sCertFile, m_sCertPass);
				// LoadCertStore fills the path only for a valid store, so this shows the stored
				// path even when loading failed.
				m_txtCertFile.Text = m_sCertFile;
				// Preselecting the stored certificate in LoadCertStore sets the flag, so it is
				// cleared here; reopening with the caller's values is not a change.
				m_bModified = false;
			}
		}

		//////////////////////////////////////////////////
		/// Properties
		//////////////////////////////////////////////////
		internal string CertificateStore
		{
			// Path of the PFX file; after OK with a change it holds the text of the path box.
			get { return m_sCertFile;}
			set { m_sCertFile = value;}
		}

		internal string CertificateStorePassword
		{
			// Password for the store; it is needed with the path for OnShow to reload.
			get { return m_sCertPass;}
			set { m_sCertPass = value;}
		}

		internal byte[] CertificateThumb
		{
			// Certificate hash, set from the selected certificate when OK is pressed after a
			// change.
			get { return m_arrThumbPrint;}
			set { m_arrThumbPrint = value;}
		}

		internal bool Modified
		{
			// True when a certificate was selected after the last reload in OnShow; the dialog
			// itself never resets it elsewhere.
			get { return m_bModified; }
		}
	}
}
