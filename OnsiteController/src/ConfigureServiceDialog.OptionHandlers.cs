/*
 * Event handlers and helpers for the service configuration dialog: they test web service and SMTP
 * settings against live servers, keep dependent controls enabled or disabled, and pick folders,
 * certificates, IP filters and date formats. The test handlers temporarily combine unsaved text
 * box values with the stored configuration held in m_onsiteConfig. The mail test restores the
 * stored values afterwards. Results are reported to the user through message boxes or labels
 * instead of being returned. TestConnection and SetProxy return null on success and a readable
 * error message otherwise, and callers rely on that null convention.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Data;
using System.Text;
using System.Windows.Forms;
using System.Threading;
using System.Security.Cryptography;
using System.ServiceProcess;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Net;
using System.Net.Sockets;
using System.Globalization;

using com.welnotia.config;
using PdfOption = com.welnotia.config.ParserProxy.PdfOption;
using com.welnotia.ixmefen.IXMEFEN;
using com.welnotia.ixmefen.IXMEFENMonitor;

namespace com.welnotia.ixmefen.OnsiteController
{
	public partial class ConfigureServiceDialog : System.Windows.Forms.Form
	{
		private static string MSG_TITLE = "Service Configuration";
		private static string MSG_SELECTFIELD = "Please select a field from the extracted list" ;
		enum TimeUnits {Seconds,Minutes};
		private static int MIN_MINUTES = 1;
		private static int MAX_MINUTES = 1440; // day
		/// <summary>
		/// The lower seconds bound comes from ServiceConfig.MIN_WATCH, so the spinner can never go
		/// below the watch interval the service itself accepts.
		/// </summary>
		private static int MIN_SECONDS = (int)ServiceConfig.MIN_WATCH.TotalSeconds;
		private static int MAX_SECONDS = 60;
		private static string MAX_ERRORS_ENABLED = "The service will be stopped if the following number of sequencial unexpected send errors is exceeded. Zero means the service will never be stopped. You can modify recovery actions in the service control manager";
		private static string MAX_ERRORS_ALLOWED = "The service will NOT be stopped if any sequencial error occur. Increase this number to stop the service in the event of sequencial unexpected errors.";
		private static string MAX_ERRORS_DISABLE = "Please set recovery actions in the service control panel before setting the max number of errors:";


		/// <summary>
		/// Pairs a warning message with the control and tab page it concerns; m_bIgnore is never
		/// set here and starts false.
		/// </summary>
		internal class Warning
		{
			internal string m_sMsg;
			internal System.Windows.Forms.Control m_ctrl;
			internal System.Windows.Forms.TabPage m_tab;
			internal bool m_bIgnore;  
			internal Warning(string sMsg,System.Windows.Forms.Control ctrl,System.Windows.Forms.TabPage tab)
			{
				m_sMsg=sMsg;
				m_ctrl=ctrl;
				m_tab=tab;
			}
		}

        /// <summary>
        /// PDF printer config
        /// </summary>
		public class PdfOptions
		{
			private string m_sPdfPassword;
			private com.welnotia.config.ParserProxy.PdfOption m_option;
			private bool m_bFirstPage;
			/// <summary>
			/// Defaults are no password, PdfOption.NONE and first-page parsing on; Set replaces all
			/// three from a ServiceConfig.
			/// </summary>
			public PdfOptions()
			{
				m_sPdfPassword=null;
				m_option=PdfOption.NONE;
				m_bFirstPage=true;
			}
			public void Set(ServiceConfig cfg)
			{
				m_sPdfPassword=cfg.PdfPassword;
				m_option=cfg.PdfParseOption;
				m_bFirstPage = cfg.PdfParseFirstPage;
			}
			public string PdfPassword
			{
				get { return m_sPdfPassword; }
				set { m_sPdfPassword=value; }
			}
			public bool PdfParseFirstPage
			{
				get { return m_bFirstPage; }
				set { m_bFirstPage=value; }
			}

			public PdfOption PdfParseOption
			{
				get { return m_option; }
				set { m_option=value; }
			}
		}
		

		/// <summary>
		/// Tests connection with webservices before changes are applied to avoid bricking the service
		/// If the connection fails the user can either correct the proxy settings or drop the webservice URL
		/// Otherwise the user is locked into valid webservice setting.
		/// </summary>
		/// <returns></returns>
		private string TestConnection()
		{
			Cursor selectCursor = this.Cursor;
			this.Cursor = Cursors.WaitCursor;
			// Starts from the stored password hash, because the stored value is already hashed and
			// the text box holds plain text only after the user edits it.
			string sPassword = m_onsiteConfig.ServiceConf.IXMEFENPassword;
			// if the user relies on a password from the SMTP plug in, we need to use the hash from ths UI.
			if (m_txtPassword.Modified )
			{
				sPassword = m_onsiteConfig.ServiceConf.ToPasswordHash(m_txtPassword.Text);
			}
			string sRespond = null;
			try
			{
				// connect to main service
				IXMEFENService service = new IXMEFENService();
				service.Url = urlSelector.ServiceRoot +"/services/IXMEFENService";
				sRespond = SetProxy(service);
				// The user check runs only if the proxy settings were valid; otherwise the proxy
				// message is returned unchanged.
				if (sRespond == null)
				{
					// test validity of user
					string sValid = service.isRegisteredUser(m_txtUser.Text, sPassword, true, m_txtUser.Text);
					// Any reply not beginning with the yes marker is treated as a rejection and
					// appended to the message.
					if ( !sValid.StartsWith(Constants.WS_RESULT_YES))
					{
						sRespond = "Invalid webservice user\n" + sValid;
					}
				}
			}
			catch (Exception ex)
			{
				sRespond = "SDX Webservice error:\n" + ex.Message;
			}
			// The monitor service is tried only after the main service succeeded, so at most one
			// error message is ever returned.
			if (sRespond == null )
			{
				try
				{
					// connect to monitor service
					IXMEFENMonitorService service = new IXMEFENMonitorService();
					sRespond = SetProxy(service);
					if (sRespond == null )
					{
						service.Url = urlSelector.ServiceRoot +"/services/IXMEFENMonitorService";
						service.serviceVersion();
					}
				}
				catch (Exception ex)
				{
					sRespond = "SDX Monitor Webservice error:\n" + ex.Message;
				}
			}
			// The cursor is restored on every path because both blocks catch all exceptions.
			this.Cursor = selectCursor;
			return sRespond;
		}
		/// <summary>
		/// Set optional proxy
		/// </summary>
		private string SetProxy(HttpWebClientProtocol webClient)
		{
			string sResult = null;
			// With the proxy box unchecked the client keeps whatever proxy it already had and null
			// is returned.
			if (m_cbWebProxy.Checked)
			{
				// using Web proxy
				try
				{
					Uri uri = new Uri(m_txtProxyUri.Text);
					WebProxy webProxy = new WebProxy(uri);
					webProxy.BypassProxyOnLocal = true;
					// Credentials are attached only when a proxy user name is given; the password
					// box is read only in that case.
					if (m_txtProxyUser.Text != null && m_txtProxyUser.Text.Length > 0)
					{
						webProxy.Credentials = new NetworkCredential(m_txtProxyUser.Text,m_txtProxyPass.Text);
					}
					// Proxy is a variable visible in Web service class (defined by System.Web.Services.)
					webClient.Proxy = webProxy;
				}
				catch (UriFormatException ex)
				{
					sResult = "Invalid proxy URI\n" + ex.Message;
				}
			}
			return sResult;
		}

		private void groupBox2_Enter(object sender, System.EventArgs e)
		{
			// This handler only warns; it does not stop the user from editing the group.
			if (m_bServiceRunning)
			{
				MessageBox.Show(this, "To change the Web Service URL, you must first stop this service.");
			}
		}

		private void ProxyURIChanged(object sender, System.EventArgs e)
		{
			// test the URI
			if ( m_txtProxyUri.Text != null )
			{
				try
				{
					new Uri(m_txtProxyUri.Text);
					m_bValidProxyUri = true;
				}
				catch (UriFormatException)
				{
					m_bValidProxyUri = false;
				}
			}
		}

		private void OnProxyClicked(object sender, System.EventArgs e)
		{
			m_grpWebProxy.Enabled = m_cbWebProxy.Checked;
		}

		private void OnEnableReporting(object sender, System.EventArgs e)
		{
			m_txtReports.Enabled = m_cbReportsEnabled.Checked;
			m_btnReportFolder.Enabled = m_cbReportsEnabled.Checked;
			m_cbStatusCleanup.Enabled= m_cbReportsEnabled.Checked;
			m_spinStatusDelete.Enabled = m_cbReportsEnabled.Checked;

			// Turning reports off also unchecks enhanced status, so that option can never stay on
			// while reporting is disabled.
			if (m_cbReportsEnabled.Checked)
			{
				m_chkEnableEnhancedStatus.Enabled = true;
			}
			else
			{
				m_chkEnableEnhancedStatus.Enabled = false;	
				m_chkEnableEnhancedStatus.Checked = false;	
			}
		}

		private void m_btnTestMail_Click(object sender, System.EventArgs e)
		{
			Cursor selectCursor = this.Cursor;
			this.Cursor = Cursors.WaitCursor;
			this.m_btnTestMail.Enabled = false;

			// modified during send
			string hostOriginal = m_onsiteConfig.ServiceConf.SMTPHost;
			string monitorOriginal = m_onsiteConfig.ServiceConf.MonitorEmail;
			string adminOriginal = m_onsiteConfig.ServiceConf.AdminEmail;
			// The Modified flag is saved as well, so that the temporary writes do not leave the
			// configuration marked as changed.
			bool bModified=m_onsiteConfig.ServiceConf.Modified;

			try
			{
				m_onsiteConfig.ServiceConf.SMTPHost = this.m_txtSmtpHost.Text;
				// An empty address box leaves the stored address in place, so the test still goes
				// to the saved recipients.
				if ( this.m_txtEmailAll.Text != null && this.m_txtEmailAll.Text.Length > 0 )
				{
					m_onsiteConfig.ServiceConf.MonitorEmail = this.m_txtEmailAll.Text;
				}
				if ( this.m_txtEmailAdmin.Text != null && this.m_txtEmailAdmin.Text.Length > 0 )
				{
					m_onsiteConfig.ServiceConf.AdminEmail = this.m_txtEmailAdmin.Text;
				}
				m_onsiteConfig.SendSMTPMail("Test Mail", null, null, SmtpMessageType.INFO,"Test");
				MessageBox.Show("Mail sent to\n" + this.m_txtEmailAll.Text + ";" + this.m_txtEmailAdmin.Text,"SMTP Test",MessageBoxButtons.OK,MessageBoxIcon.Asterisk);
			}
			catch ( Exception ex )
			{
				MessageBox.Show( "SMTP error\n " + ex.ToString(),"SMTP Test",MessageBoxButtons.OK,MessageBoxIcon.Error);
			}
			// Runs after both success and failure, putting back the saved host, addresses and
			// flag.
			m_onsiteConfig.ServiceConf.SMTPHost=hostOriginal;
			m_onsiteConfig.ServiceConf.MonitorEmail=monitorOriginal;
			m_onsiteConfig.ServiceConf.AdminEmail=adminOriginal;
			m_onsiteConfig.ServiceConf.Modified=bModified;

			this.Cursor = selectCursor;
			this.m_btnTestMail.Enabled = true;
		}
		/// <summary>
		/// Check seconds vs seconds are in a valid range
		/// </summary>
		private void WatchUnitsChanged(object sender, System.EventArgs e)
		{
			if ( this.m_radMinutes.Checked )
			{
				this.m_spinWatch.Maximum = MAX_MINUTES;
				this.m_spinWatch.Minimum = MIN_MINUTES;
				// Converting from seconds divides by 60; 30 seconds gives 0.5, which is below
				// MIN_MINUTES and so becomes 1 minute.
				if ( m_timeUnits == TimeUnits.Seconds )
				{
					decimal val = this.m_spinWatch.Value / 60;   
					if (val > MAX_MINUTES || val < MIN_MINUTES ) val = MIN_MINUTES;
					this.m_spinWatch.Value = val;
				}
				m_timeUnits = TimeUnits.Minutes;
			}
			else
			{
				this.m_spinWatch.Maximum = MAX_SECONDS;
				this.m_spinWatch.Minimum = MIN_SECONDS;
				if ( m_timeUnits == TimeUnits.Minutes )
				{
					// Converting from minutes multiplies by 60; 2 minutes gives 120, above
					// MAX_SECONDS, so it becomes 60 seconds.
					decimal val = this.m_spinWatch.Value * 60;   
					if (val > MAX_SECONDS || val < MIN_SECONDS ) val = MAX_SECONDS;
					this.m_spinWatch.Value = val;
				}
				m_timeUnits = TimeUnits.Seconds;
			}
		}
		/// <summary>
		/// If number of seconds is on the low end of the scale, it would
		/// be still changed to the smallest of minutes, but 1 second
		/// </summary>
		private void WatchValueChanged(object sender, System.EventArgs e)
		{
			if ( this.m_radMinutes.Checked )
			{
				// Seconds can be chosen only at 1 minute or less, the only minute value whose
				// conversion (60 seconds) still fits the seconds range.
				this.m_radSeconds.Enabled = (this.m_spinWatch.Value <= 1 );
			}
		}
		private void OnServerCert(object sender, System.EventArgs e)
		{
			SelectCertDlg diag = new SelectCertDlg();
			diag.Icon = this.Icon;
			diag.CertificateStore = m_onsiteConfig.SMTPConf.CertFile;
			diag.CertificateStorePassword = m_onsiteConfig.SMTPConf.CertPass;
			diag.CertificateThumb = m_onsiteConfig.SMTPConf.CertThumbPrint;
			// The stored certificate settings are replaced only when the user confirmed with OK
			// and the dialog reports a change.
			if ( diag.ShowDialog(this) == DialogResult.OK)
			{
				if ( diag.Modified)
				{
					m_onsiteConfig.SMTPConf.CertFile = diag.CertificateStore;
					m_onsiteConfig.SMTPConf.CertPass = diag.CertificateStorePassword;
					m_onsiteConfig.SMTPConf.CertThumbPrint = diag.CertificateThumb;
				}
			}
		}
		private void OnClientCert(object sender, System.EventArgs e)
		{
			SelectCertDlg diag = new SelectCertDlg();
			diag.Icon = this.Icon;
			diag.CertificateStore = m_onsiteConfig.SMTPConf.ClientCertFile;
			diag.CertificateStorePassword = m_onsiteConfig.SMTPConf.ClientCertPass;
			diag.CertificateThumb = m_onsiteConfig.SMTPConf.ClientCertThumbPrint;

			if ( diag.ShowDialog(this) == DialogResult.OK)
			{
				if ( diag.Modified)
				{
					m_onsiteConfig.SMTPConf.ClientCertFile = diag.CertificateStore;
					m_onsiteConfig.SMTPConf.ClientCertPass = diag.CertificateStorePassword;
					m_onsiteConfig.SMTPConf.ClientCertThumbPrint = diag.CertificateThumb;
				}
			}
		}

		private void SSLOptionChanged(object sender, System.EventArgs e)
		{
			// One handler serves several radio buttons: the unsecure option drives the server
			// certificate button, and any other sender drives the client certificate button, each
			// enabled only while its sender is unchecked.
			if (sender==this.m_rdSMTPUnsecure)
			{
				this.m_btnServerCert.Enabled=!( (RadioButton) sender).Checked;
			}
			else
			{
				this.m_btnClientCert.Enabled=!( (RadioButton) sender).Checked;
			}
		}
		private void OnAddIPFilter(object sender, System.EventArgs e)
		{
			IPFilterDialog diag = new IPFilterDialog();
			diag.Icon = this.Icon;
			if ( diag.ShowDialog(this) == DialogResult.OK )
			{
				// The range text is added as the dialog returns it, without a duplicate check.
				this.m_listIPFilters.Items.Add(diag.Range);
			}
		}
		private void OnRemoveIPFilter(object sender, System.EventArgs e)
		{
			if ( this.m_listIPFilters.SelectedIndex >= 0) this.m_listIPFilters.Items.RemoveAt(this.m_listIPFilters.SelectedIndex);
		}

        /// <summary>
        /// Enable correct control for latest version
        /// </summary>
		private void OnAutoPrint(object sender, System.EventArgs e)
		{
			this.grpAutoPrint.Enabled = this.m_cbAutoPrint.Checked;
		}

        private void OnTiffPrint(object sender, System.EventArgs e)
		{
			this.grpAutoPrintFolders.Enabled = this.m_radAutoPrintTiffs.Checked;
		}


		private void OnClickNoQueueOnError(object sender, System.EventArgs e)
		{
			if ( m_cbRecoverDequeue.Checked )
			{
				MessageBox.Show(this, "If an unexpected error occures twice when sending a package it will not be queued for sending. You will recieve a notification when this occures." +
					"\n The package may still exist in the pending directory and should be deleted by the administrator",MSG_TITLE,MessageBoxButtons.OK,MessageBoxIcon.Error);

			}

		}
		private void OnMaxErrorsChanged(object sender, System.EventArgs e)
		{
			// The label text depends on two things: if the label is disabled it asks for recovery
			// actions, and otherwise a value above zero explains the stop limit while zero
			// explains that the service never stops.
			m_lblMaxError.Text = (m_lblMaxError.Enabled)?((m_spinRecoverMaxErrors.Value>0)?MAX_ERRORS_ENABLED:MAX_ERRORS_ALLOWED):MAX_ERRORS_DISABLE;
		}
        

        /// <summary>
        /// For setting different paths for files
        /// </summary>
		private void BrowseForFolder(object sender, System.EventArgs e)
		{
			string sFolder = null;
			if ( sender == m_btnReportFolder )
			{
				m_FolderBrowser.Description = "Set the folder for package reports";
				sFolder = this.m_txtReports.Text;
			}
			else if ( sender == m_btnPending )
			{
				m_FolderBrowser.Description = "Set the folder for pending packages";
				sFolder = this.m_txtPending.Text;
			}
			else if ( sender == m_btnSMTPFolder )
			{
				m_FolderBrowser.Description = "Set the folder for SMTP mail";
				sFolder = this.m_txtMsgFolder.Text;
			}
			else if ( sender == this.m_btnBrowseAutoPrintLegal)
			{
				m_FolderBrowser.Description = "Set the folder for printing U.S. legal sized pages";
				sFolder = this.m_txtAutoPrintLegal.Text;
			}
			else if ( sender == this.m_btnBrowseAutoPrintLetter)
			{
				m_FolderBrowser.Description = "Set the folder for printing U.S. letter sized pages";
				sFolder = this.m_txtAutoPrintLetter.Text;
			}
			else
			{
				m_FolderBrowser.Description = "Browse to folder";
			}

			string result = null;
			if ( sFolder != null && sFolder.Length > 0 )
			{
				m_FolderBrowser.SelectedPath = sFolder;
			}
			else
			{
				// An empty text box starts browsing at the root of drive C.
				m_FolderBrowser.SelectedPath = "C:\\";
			}

			if ( this.m_FolderBrowser.ShowDialog(this) == DialogResult.OK)
			{
				result = m_FolderBrowser.SelectedPath;
			}
			// A cancelled dialog leaves result null, and any sender not listed above gets only the
			// generic prompt and no text box update.
			if (result!= null )
			{
				if ( sender == m_btnReportFolder )
				{
				this.m_txtReports.Text = result;
				// Setting Modified marks the box the same way typing would, so a browsed path
				// counts as a user edit.
				this.m_txtReports.Modified = true;
				}
				else if ( sender == m_btnPending )
				{
				this.m_txtPending.Text = result;
				this.m_txtPending.Modified = true;
				}
				else if ( sender == m_btnSMTPFolder )
				{
				this.m_txtMsgFolder.Text = result;
				this.m_txtMsgFolder.Modified = true;
				}
				else if ( sender == m_btnBrowseAutoPrintLegal)
				{
					this.m_txtAutoPrintLegal.Text = result;
					this.m_txtAutoPrintLegal.Modified = true;
				}
				else if ( sender == m_btnBrowseAutoPrintLetter)
				{
					this.m_txtAutoPrintLetter.Text = result;
					this.m_txtAutoPrintLetter.Modified=true;
				}
			}
		}

		private void ConfigureServiceDialog_VisibleChanged(object sender, System.EventArgs e)
		{
            this.Text = "SDX Onsite";
		}

 
        #region Date Format stuff

    // Enable testing of dateformats
    // Most are from Visual Basic
    // by default c# calls this parsing method with culture from user profile
		private void OnAppDateFormat(object sender, System.EventArgs e)
		{
			string sValue = this.m_txtAppDateValue.Text;
			if ( sValue !=null && sValue.Length > 0 )
			{
				string sFormat = this.m_txtAppDateFormat.Text;
                if (sFormat != null && sFormat.Length > 0)
                {
                    try
                    {
                        // Uses the current culture, so month and day names in the test value must
                        // match the user's regional settings.
                        DateTime dt = DateTime.ParseExact(sValue, sFormat, System.Globalization.DateTimeFormatInfo.CurrentInfo);
                        this.m_lblAppDateOK.Text = dt.ToString() + " Parsed OK";
                    }
                    catch (Exception ex)
                    {
                        // Any parse failure is shown as the exception text in the label instead of
                        // a message box.
                        this.m_lblAppDateOK.Text = ex.Message;
                    }
                }
                else 
                {
                    this.m_lblAppDateOK.Text ="No date format";
                    return;
                }
			}
			else
			{
				this.m_lblAppDateOK.Text ="No date";
			}
		}
        #endregion

		public bool ServiceRunning
		{
			get {return m_bServiceRunning;}
			set {m_bServiceRunning = value;}
		}

		private void m_chkEnableEnhancedStatus_CheckedChanged(object sender, System.EventArgs e)
		{
			// Unlike the other fields, this option is written into the configuration immediately
			// on each change.
			m_onsiteConfig.ServiceConf.EnableEnhancedStatus = m_chkEnableEnhancedStatus.Checked;
		}

		private void m_btnValidate_Click(object sender, System.EventArgs e)
		{
			string wsResult = "";
			string user = m_onsiteConfig.ServiceConf.IXMEFENUser;
			string password = m_onsiteConfig.ServiceConf.IXMEFENPassword;
			
			System.Security.Cryptography.MD5 md5CryptService = new MD5CryptoServiceProvider();

			// Stored credentials are used only when both are present; otherwise the user name
			// comes from the text box and the password is hashed as Base64 MD5 of its ASCII bytes.
			if(user == null || password == null)
			{
				user = m_txtUser.Text;
				if(m_txtPassword.Text != null) 
				{
					byte[] buffer = System.Text.Encoding.ASCII.GetBytes(m_txtPassword.Text);
					byte[] md5Buffer = md5CryptService.ComputeHash(buffer);
					password = System.Convert.ToBase64String(md5Buffer);
				} 
				else 
				{
					MessageBox.Show("Please enter a password");
				}
			}

			if(user != null && password != null)
			{
				IXMEFENService srv = new IXMEFENService();

				// A stored web service address overrides the one built from urlSelector.
				if(m_onsiteConfig.ServiceConf.IXMEFENWebservice == null) 
				{
					srv.Url = urlSelector.ServiceRoot +"/services/IXMEFENService";
				} 
				else 
				{
					srv.Url = m_onsiteConfig.ServiceConf.IXMEFENWebservice;
				}

				try
				{
					wsResult = srv.isRegisteredUser(user,password,true,user);
				}
				catch (Exception ex)
				{
					wsResult = "SDX Webservice error:\n" + ex.Message;
				}
				
				// Success requires a reply exactly equal to the yes marker, which is stricter than
				// the prefix test in TestConnection.
				if ( wsResult.Equals( Constants.WS_RESULT_YES) ) 
				{
					MessageBox.Show(user+" is a valid account");
				} 
				else 
				{
					MessageBox.Show(wsResult);
				}			
			} 
			else 
			{
				MessageBox.Show("Please enter a username and password");
			}
		}

		private void m_btnCheckPaperOutAccount_Click(object sender, System.EventArgs e)
		{
			string wsResult="";
			string user = m_onsiteConfig.ServiceConf.IXMEFENUser;
			string password = m_onsiteConfig.ServiceConf.IXMEFENPassword;

			System.Security.Cryptography.MD5 md5CryptService = new MD5CryptoServiceProvider();

			// Credentials are chosen exactly as in the account validation handler above.
			if(user == null || password == null)
			{
				user = m_txtUser.Text;
				if(m_txtPassword.Text != null) 
				{
					byte[] buffer = System.Text.Encoding.ASCII.GetBytes(m_txtPassword.Text);
					byte[] md5Buffer = md5CryptService.ComputeHash(buffer);
					password = System.Convert.ToBase64String(md5Buffer);
				} 
				else 
				{
					MessageBox.Show("Please enter a password");
				}
			}

			if(m_txtPaperOutAccount.Text != null && user != null && password != null)
			{
				IXMEFENService srv = new IXMEFENService();

				if(m_onsiteConfig.ServiceConf.IXMEFENWebservice == null) 
				{
					srv.Url = urlSelector.ServiceRoot +"/services/IXMEFENService";
				} 
				else 
				{
					srv.Url = m_onsiteConfig.ServiceConf.IXMEFENWebservice;
				}

				try
				{
					// The paper out account is passed as the last argument, so the service checks
					// that account using the configured user's credentials.
					wsResult = srv.isRegisteredUser(user,password,true,m_txtPaperOutAccount.Text);
				}
				catch (Exception ex)
				{
					wsResult = "SDX Webservice error:\n" + ex.Message;
				}
				
				if ( wsResult.Equals( Constants.WS_RESULT_YES) ) 
				{
					MessageBox.Show(m_txtPaperOutAccount.Text+" is a valid paper out account");
				} 
				else 
				{
					MessageBox.Show(wsResult);
				}			
			} 
			else 
			{
				MessageBox.Show("Please enter a username, password and paper out account");
			}
		}
	}
}
