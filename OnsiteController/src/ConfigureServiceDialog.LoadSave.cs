/*
 * Moves settings between an OnsiteConfig object and the controls of the service configuration
 * dialog, in both directions. SetConfig copies the service, SMTP and proxy sections into the
 * controls. It also reads the recovery actions of the Windows service and decides which tabs and
 * controls are enabled. m_btnOK_Click runs after the user confirms: once IsValidate passes, it
 * writes the controls back into the same config object that SetConfig stored in m_onsiteConfig.
 * SetConfig must therefore run before the OK button is used. Most text fields are written back
 * only when the user edited them.
 */
using System;
using System.Windows.Forms;
using System.ServiceProcess;
using Lormedex.ServiceUtils;

using com.welnotia.config;
using System.IO;
using LumiSoft.Net;
using System.Xml.Serialization;
using PCLParser;

namespace com.welnotia.ixmefen.OnsiteController
{
	public partial class ConfigureServiceDialog : System.Windows.Forms.Form
	{
		/// <summary>
		/// Keeps the given config as the object that m_btnOK_Click later changes in place, then
		/// loads it into the controls and runs the dependent-enable handlers.
		/// </summary>
		public void SetConfig(OnsiteConfig Config)
		{
			this.m_onsiteConfig = Config;

			// A failed lookup of the service's recovery settings is swallowed, so the dialog still
			// opens.
			try
			{
				m_recoveryOptions = ServiceInstallerEx.GetRecoveryOptions("SDX Onsite");
			}
			catch (Exception )
			{
			}

			if (m_onsiteConfig != null)
			{
				m_txtUser.Text = m_onsiteConfig.ServiceConf.IXMEFENUser;
				m_txtPaperOutAccount.Text = m_onsiteConfig.ServiceConf.IXMEFENPaperOutAccount;

				m_txtSmtpHost.Text = m_onsiteConfig.ServiceConf.SMTPHost;
				m_txtSmtpHostPort.Value = m_onsiteConfig.ServiceConf.SMTPPort;

				m_txtEmailAll.Text = m_onsiteConfig.ServiceConf.MonitorEmail;
				m_txtEmailAdmin.Text = m_onsiteConfig.ServiceConf.AdminEmail;
				
				m_txtRecipientField.Text = m_onsiteConfig.ServiceConf.RecipientField;
				m_txtAttachmentField.Text = m_onsiteConfig.ServiceConf.AttachField;
				// The main web service address is preferred and the monitor address is the
				// fallback; when both are null or empty, the URL selector keeps its designer
				// value.
				if (m_onsiteConfig.ServiceConf.IXMEFENWebservice != null && m_onsiteConfig.ServiceConf.IXMEFENWebservice.Length > 0)
					urlSelector.AbsoluteURL = m_onsiteConfig.ServiceConf.IXMEFENWebservice;
				else if (m_onsiteConfig.ServiceConf.MonitorWebservice != null && m_onsiteConfig.ServiceConf.MonitorWebservice.Length > 0)
					urlSelector.AbsoluteURL = m_onsiteConfig.ServiceConf.MonitorWebservice;
				// The service URL can only be edited while the service is stopped.
				urlSelector.Enabled = !m_bServiceRunning;
				

				// AddRange appends to whatever the list already holds and does not clear it first.
				string[] body	= m_onsiteConfig.ServiceConf.BodyFields;
				if (body != null)
					m_listBody.Items.AddRange(body);
				
				string [] subject = m_onsiteConfig.ServiceConf.SubjectFields;
				if (subject != null)
					m_listSubject.Items.AddRange(subject);

				Discovery discovery = m_onsiteConfig.ServiceConf.DiscoveryMethod;
				// A discovery value other than these two leaves both radio buttons in their
				// designer state.
				switch(discovery)
				{
					case Discovery.COVER_PAGE:
						m_radCoverPage.Checked = true;
						break;
					case Discovery.TRIGGER:
						m_radTrigger.Checked = true;
						break;
					default:
						break;
				}

				// The delimiter box and its label are enabled only in trigger mode; the delimiter
				// is a single char shown as a one-character string.
				m_txtTrigDelim.Enabled = m_radTrigger.Checked;
				label11.Enabled = m_radTrigger.Checked;
				m_txtTrigDelim.Text = new string(new char[] { m_onsiteConfig.ServiceConf.CommonFileDelim });

				m_txtSiteName.Text = m_onsiteConfig.ServiceConf.SiteName;
				m_txtSiteAddress.Text = m_onsiteConfig.ServiceConf.SiteAddress;
				m_txtFile.Text = m_onsiteConfig.ServiceConf.FileAllFields;
				m_spinError.Value = m_onsiteConfig.ServiceConf.ConnectionErrorMinutes;
				if (m_onsiteConfig.ServiceConf.RequiresConnectionConfig)
				{
					tabControl1.SelectedTab = m_TabConnection;
				}
				m_txtReports.Text = m_onsiteConfig.ServiceConf.PathStatus;
				m_txtPending.Text = m_onsiteConfig.ServiceConf.PathPending;
				// NumericUpDown.Value throws ArgumentOutOfRangeException, which is an
				// ArgumentException, for a value outside the spinner's range. A report interval
				// out of range therefore skips the ping line too, and both spinners keep their
				// earlier values.
				try 
				{
					m_spinReport.Value = (decimal)m_onsiteConfig.ServiceConf.ReportInterval.TotalMinutes;
					m_spinPing.Value = (decimal)m_onsiteConfig.ServiceConf.PingInterval.TotalMinutes;
				}
				catch (System.ArgumentException )
				{
					//ignore
				}

				System.TimeSpan ts = m_onsiteConfig.ServiceConf.WatchInterval;

				// Intervals above one minute are shown in minutes, and the rest in seconds. For
				// example, 60 s gives TotalMinutes 1, which is not > 1, so the spinner shows 60
				// seconds, while 5 min shows 5 minutes. Minimum and Maximum are set before Value
				// so the value is checked against the range of the chosen unit.
				if (ts.TotalMinutes > 1)
				{
					m_timeUnits = TimeUnits.Minutes;
					m_spinWatch.Minimum = MIN_MINUTES;
					m_spinWatch.Maximum = MAX_MINUTES;

					m_spinWatch.Value = (decimal)ts.TotalMinutes;
					m_radMinutes.Checked = true;
				}
				else
				{
					m_timeUnits = TimeUnits.Seconds;
					m_spinWatch.Minimum = MIN_SECONDS;
					m_spinWatch.Maximum = MAX_SECONDS;
			
					m_spinWatch.Value = (decimal)ts.TotalSeconds;
					m_radSeconds.Checked = true;
				}
				// A null reply-to field leaves the text box as it was.
				if (m_onsiteConfig.ServiceConf.ReplytoField != null)
					m_txtReplyto.Text = m_onsiteConfig.ServiceConf.ReplytoField;

				// Each of the three radio buttons matches one enum value, so a stored value
				// outside these three leaves none of them checked.
				m_rdSMTPUnsecure.Checked = (m_onsiteConfig.SMTPConf.StartTLS == SMTPOptionTLS.none);
				m_rdTLSOptional.Checked = (m_onsiteConfig.SMTPConf.StartTLS == SMTPOptionTLS.optional);
				m_rdTLSRequired.Checked = (m_onsiteConfig.SMTPConf.StartTLS == SMTPOptionTLS.required);

				m_rdSMTPClientUnsecure.Checked = (m_onsiteConfig.SMTPConf.ClientTLS == SMTPOptionTLS.none);
				m_rdTLSClientOptional.Checked = (m_onsiteConfig.SMTPConf.ClientTLS == SMTPOptionTLS.optional);
				m_rdTLSClientRequired.Checked = (m_onsiteConfig.SMTPConf.ClientTLS == SMTPOptionTLS.required);

				m_cbSMTPLogging.Checked = m_onsiteConfig.SMTPConf.Logging;
				m_txtMsgFolder.Text = m_onsiteConfig.SMTPConf.Store;

				m_radAllow.Checked = m_onsiteConfig.SMTPConf.AllowFiltered;
				m_radRefuse.Checked = !m_onsiteConfig.SMTPConf.AllowFiltered;

				// The filter list is filled with IPRange objects, and m_btnOK_Click casts each
				// item back to IPRange.
				m_listIPFilters.Items.AddRange(m_onsiteConfig.SMTPConf.IPFilters.ToArray());

				m_cbReportsEnabled.Checked = m_onsiteConfig.ServiceConf.EnablePackageReports;
				m_chkEnableEnhancedStatus.Checked = m_onsiteConfig.ServiceConf.EnableEnhancedStatus;
				m_chkUseInfiniteTimeout.Checked = m_onsiteConfig.ServiceConf.UseInfiniteTimeout;
				
				m_cbStatusCleanup.Checked = m_onsiteConfig.ServiceConf.StatusReportsClean;
				// The PDF password is kept in a field rather than a control, and is written back
				// only when it is not null.
				m_sPdfPass = m_onsiteConfig.ServiceConf.PdfPassword;
				m_spinStatusDelete.Value = m_onsiteConfig.ServiceConf.DeleteStatusAfterDays;
				m_spinLogDelete.Value = m_onsiteConfig.ServiceConf.DeleteLogsAfterDays;
				m_cbCombinePCL.Checked = m_onsiteConfig.ServiceConf.CombinePCLs;
				m_cbAttachTrigger.Checked = m_onsiteConfig.ServiceConf.AttachTrigger;
				m_pdfOptions.Set(m_onsiteConfig.ServiceConf);
				m_txtReadyField.Text = m_onsiteConfig.ServiceConf.ReadyField;
				m_txtReadyValue.Text = m_onsiteConfig.ServiceConf.ReadyValue;
				m_cbKeepSent.Checked = m_onsiteConfig.ServiceConf.KeepSent;
				m_txtEnhancedField.Text = m_onsiteConfig.ServiceConf.EnhancedField;
				m_txtEnhancedValue.Text = m_onsiteConfig.ServiceConf.EnhancedValue;
				m_txtCombinedFilename.Text = m_onsiteConfig.ServiceConf.CombinedFileNameField;
				m_cbAutoPrint.Checked = m_onsiteConfig.ServiceConf.PrinterFileNames;
				m_cbAutoPrintPDFPCL.Checked = m_onsiteConfig.ServiceConf.PrinterFilePDFAndPCL;
				// The PDF-and-PCL option can be changed only while auto-printing of file names is
				// on.
				m_cbAutoPrintPDFPCL.Enabled = m_onsiteConfig.ServiceConf.PrinterFileNames;
				m_txtAutoPrintLegal.Text = m_onsiteConfig.ServiceConf.PrinterLegalPath;
				m_txtAutoPrintLetter.Text = m_onsiteConfig.ServiceConf.PrinterLetterPath;
				m_txtAutoPrintRegExpr.Text = m_onsiteConfig.ServiceConf.PrinterFileRegularExpression;
				m_txtAutoPrintRegExprPending.Text = m_onsiteConfig.ServiceConf.PrinterFilePendingRegularExpression;
				m_radAutoPrintTiffs.Checked = m_onsiteConfig.ServiceConf.PrinterTiffs;
				m_radTiffsAlreadyPrinted.Checked = !m_onsiteConfig.ServiceConf.PrinterTiffs;
				// Auto-printing needs an attachment field, so its tab is disabled while that field
				// is empty.
				m_tabAutoPrint.Enabled = (m_txtAttachmentField.Text.Length > 0);
                // These handlers are called directly with null sender and event args, so they must
                // not dereference either.
                OnAutoPrint(null, null);
                OnTiffPrint(null, null);

                m_cbWebProxy.Checked = m_onsiteConfig.ProxyConf.Enabled;
				m_grpWebProxy.Enabled = m_onsiteConfig.ProxyConf.Enabled;
				m_txtProxyPass.Text = m_onsiteConfig.ProxyConf.Password;
				m_txtProxyUser.Text = m_onsiteConfig.ProxyConf.Username;
				// A null proxy address leaves the box empty, because a WinForms text box shows
				// null as an empty string.
				m_txtProxyUri.Text = m_onsiteConfig.ProxyConf.Address != null? m_onsiteConfig.ProxyConf.Address.AbsoluteUri : null;

				// Recovery options are null when the lookup in the try above failed, and then the
				// action list stays at its designer defaults.
				if (m_recoveryOptions != null)
				{

					FailureAction[] arActions = m_recoveryOptions.FailureActions;
					// Actions of type NONE are skipped. The others each get a row with the action
					// name, looked up by the numeric type, and the delay divided by 1000; for
					// example, a delay of 60000 shows as 60.
					if (arActions.Length > 0)
					{
						foreach(FailureAction action in arActions)
						{
							if (action.Type != RecoverAction.NONE )
							{
								ListViewItem item = new ListViewItem( FailureAction.RecoverActionName[(int)action.Type] );
								item.SubItems.Add( Convert.ToString(action.Delay / 1000) );
								m_listRecoverActions.Items.Add( item );
								// The Enabled state of the max-errors spinner doubles as the flag
								// that at least one real action was found; the check below relies
								// on the spinner starting disabled.
								m_spinRecoverMaxErrors.Enabled = true;
								m_lblMaxError.Enabled = true;
							}
						}
					}
					if (!m_spinRecoverMaxErrors.Enabled)
					{
						ListViewItem item = new ListViewItem("No Actions");
						m_listRecoverActions.Items.Add(item);
					}

					// The label text follows the flag: disabled gives MAX_ERRORS_DISABLE, enabled
					// with a limit above 0 gives MAX_ERRORS_ENABLED, and enabled with 0 gives
					// MAX_ERRORS_ALLOWED.
					m_lblMaxError.Text =  m_lblMaxError.Enabled? (m_onsiteConfig.ServiceConf.MaxUnexpectedSendErrors > 0? MAX_ERRORS_ENABLED : MAX_ERRORS_ALLOWED) : MAX_ERRORS_DISABLE;
				}
				// The stored values are loaded in any case, as m_btnOK_Click writes them back.
				m_cbRecoverDequeue.Checked = m_onsiteConfig.ServiceConf.NoQueueOnError;
				m_spinRecoverMaxErrors.Value = m_onsiteConfig.ServiceConf.MaxUnexpectedSendErrors;


				string[] omitFields = m_onsiteConfig.ServiceConf.OmitErrorFields;
				if (omitFields != null)
					m_listOmitErrorFields.Items.AddRange(omitFields);
				m_cbOmitFields.Checked = m_onsiteConfig.ServiceConf.OmitAllFieldsOnError;

				m_txtSignField.Text = m_onsiteConfig.ServiceConf.SignField;
				m_txtSignValue.Text = m_onsiteConfig.ServiceConf.SignValue;
				m_txtAuthenticateField.Text = m_onsiteConfig.ServiceConf.AuthenticateField;
				m_txtAuthenticateValue.Text = m_onsiteConfig.ServiceConf.AuthenticateValue;
				m_txtAppDateField.Text = m_onsiteConfig.ServiceConf.AppDateField;
				m_txtAppDateValue.Text = m_onsiteConfig.ServiceConf.AppDateValue;
				m_txtAppDateFormat.Text = m_onsiteConfig.ServiceConf.AppDateFormat;

			}
			// These handlers run after the lists and check boxes are filled, so the enable states
			// they set match the loaded values.
			this.SelectedSubjectChanged(null, null);
			this.SelectedBodyIndexChanged(null, null);
			this.OnEnableReporting(null, null);

			// Without SMTP intercept the SMTP tab is removed, and the connection tab is selected
			// in its place.
			if (!m_onsiteConfig.SMTPConf.InterceptEnabled)
			{
				this.tabControl1.TabPages.Remove(this.m_tabSMTP);
				tabControl1.SelectedTab = m_TabConnection;
			}

			// The all-fields file is loaded only when it is named and exists on disk.
			if (m_onsiteConfig.ServiceConf.FileAllFields != null && System.IO.File.Exists(m_onsiteConfig.ServiceConf.FileAllFields))
				this.LoadAllFields(m_onsiteConfig.ServiceConf.FileAllFields);
		}

		/// <summary>
		/// Writes the controls back into m_onsiteConfig and closes the dialog with OK; if
		/// validation fails, the config is left untouched and DialogResult is not set.
		/// </summary>
		private void m_btnOK_Click(object sender, System.EventArgs e)
		{
			if (this.IsValidate())
			{
				// TextBoxBase.Modified turns true only after a user edit, so loaded text,
				// including a null value that was shown as "", is not written back unless the user
				// changed it.
				if (m_txtUser.Modified)
					m_onsiteConfig.ServiceConf.IXMEFENUser = m_txtUser.Text;
				// The password box is never filled by SetConfig, so leaving it empty keeps the
				// stored password.
				if (m_txtPassword.Modified)
					m_onsiteConfig.ServiceConf.IXMEFENPassword = m_txtPassword.Text;
				if (m_txtPaperOutAccount.Modified)
					m_onsiteConfig.ServiceConf.IXMEFENPaperOutAccount = m_txtPaperOutAccount.Text;
				if (urlSelector.Modified)
				{
					// Both service addresses come from one root: a root R gives
					// R/services/IXMEFENService and R/services/IXMEFENMonitorService.
					m_onsiteConfig.ServiceConf.IXMEFENWebservice = urlSelector.ServiceRoot + "/services/IXMEFENService";
					m_onsiteConfig.ServiceConf.MonitorWebservice = urlSelector.ServiceRoot + "/services/IXMEFENMonitorService";
				}
				if (m_txtSmtpHost.Modified)
					m_onsiteConfig.ServiceConf.SMTPHost = m_txtSmtpHost.Text;
				// The text is parsed rather than Value being used; IsValidate has refused text that
				// is no number.
				if (m_txtSmtpHostPort.Modified)
					m_onsiteConfig.ServiceConf.SMTPPort = Int32.Parse(m_txtSmtpHostPort.Text);
				if (m_txtEmailAll.Modified)
					m_onsiteConfig.ServiceConf.MonitorEmail = m_txtEmailAll.Text;
				if (m_txtEmailAdmin.Modified)
					m_onsiteConfig.ServiceConf.AdminEmail = m_txtEmailAdmin.Text;
			
				if (m_txtRecipientField.Modified)
					m_onsiteConfig.ServiceConf.RecipientField = m_txtRecipientField.Text;

				// Only the first character is kept, so "ab" gives 'a'; clearing the box leaves the
				// stored delimiter as it was.
				if (m_txtTrigDelim.Modified && m_txtTrigDelim.Text.Length>0)
					m_onsiteConfig.ServiceConf.CommonFileDelim = m_txtTrigDelim.Text.ToCharArray()[0];
				// When the subject list was changed, the whole stored array is replaced by a copy
				// of the list items.
				if (m_bSubjectMod)
				{
					string[] subject = new string[m_listSubject.Items.Count];
					m_listSubject.Items.CopyTo(subject, 0);
					m_onsiteConfig.ServiceConf.SubjectFields = subject;
				}
				if (m_bBodyMod)
				{
					string[] body = new string[m_listBody.Items.Count];
					m_listBody.Items.CopyTo(body, 0);
					m_onsiteConfig.ServiceConf.BodyFields = body;
				}
				// If neither discovery radio button is checked, the stored method stays the same.
				if (m_discoveryChanged)
				{
					if (m_radCoverPage.Checked)
						m_onsiteConfig.ServiceConf.DiscoveryMethod = Discovery.COVER_PAGE;
					else
						if (m_radTrigger.Checked)
							m_onsiteConfig.ServiceConf.DiscoveryMethod = Discovery.TRIGGER;
				}
				if (m_txtSiteName.Modified)
					m_onsiteConfig.ServiceConf.SiteName = m_txtSiteName.Text;
				
				if (m_txtSiteAddress.Modified)
					m_onsiteConfig.ServiceConf.SiteAddress = m_txtSiteAddress.Text;
			
				if (m_txtFile.Modified)
					m_onsiteConfig.ServiceConf.FileAllFields = m_txtFile.Text;

				// The spinner value is cast to int, which drops any fraction.
				if (m_onsiteConfig.ServiceConf.ConnectionErrorMinutes != m_spinError.Value)
					m_onsiteConfig.ServiceConf.ConnectionErrorMinutes  = (int)m_spinError.Value;
				if (m_txtReports.Modified)
					m_onsiteConfig.ServiceConf.PathStatus = m_txtReports.Text;
				if (m_txtPending.Modified)
					m_onsiteConfig.ServiceConf.PathPending = m_txtPending.Text;
				// Intervals are compared in minutes and rebuilt from whole minutes; for example, a
				// stored 1.5 minutes with the spinner on 1 is rewritten as 1 minute.
				if (m_spinPing.Value != (decimal)m_onsiteConfig.ServiceConf.PingInterval.TotalMinutes)
					m_onsiteConfig.ServiceConf.PingInterval = new System.TimeSpan(0,(int)m_spinPing.Value,0);
				if (m_spinReport.Value != (decimal)m_onsiteConfig.ServiceConf.ReportInterval.TotalMinutes)
					m_onsiteConfig.ServiceConf.ReportInterval = new System.TimeSpan(0,(int)m_spinReport.Value ,0);
				System.TimeSpan tsNew;

				// Minutes keep their fraction, so a 1.5 minute watch loaded earlier stays 90 seconds
				// (the config stores whole milliseconds).
				if (m_radMinutes.Checked)
					tsNew = TimeSpan.FromMinutes((double)m_spinWatch.Value);
				else
					tsNew = new TimeSpan(0, 0, (int)m_spinWatch.Value);

				// Comparing ticks means the watch interval is written only when it really changed.
				if (tsNew.Ticks != m_onsiteConfig.ServiceConf.WatchInterval.Ticks)
					m_onsiteConfig.ServiceConf.WatchInterval = tsNew;

				if (m_txtAttachmentField.Modified)
					m_onsiteConfig.ServiceConf.AttachField = m_txtAttachmentField.Text;
				if (m_txtReplyto.Modified)
					m_onsiteConfig.ServiceConf.ReplytoField = m_txtReplyto.Text;

				// The first checked radio button wins; if none is checked, StartTLS keeps its
				// stored value.
				if (m_rdSMTPUnsecure.Checked)
					m_onsiteConfig.SMTPConf.StartTLS = SMTPOptionTLS.none;
				else if (m_rdTLSOptional.Checked)
					m_onsiteConfig.SMTPConf.StartTLS = SMTPOptionTLS.optional;
				else if (m_rdTLSRequired.Checked)
					m_onsiteConfig.SMTPConf.StartTLS = SMTPOptionTLS.required;
				
				if (m_rdSMTPClientUnsecure.Checked)
					m_onsiteConfig.SMTPConf.ClientTLS = SMTPOptionTLS.none;
				else if (m_rdTLSClientOptional.Checked)
					m_onsiteConfig.SMTPConf.ClientTLS = SMTPOptionTLS.optional;
				else if (m_rdTLSClientRequired.Checked)
					m_onsiteConfig.SMTPConf.ClientTLS = SMTPOptionTLS.required;
		
				if (m_txtMsgFolder.Modified)
					m_onsiteConfig.SMTPConf.Store = m_txtMsgFolder.Text;
				m_onsiteConfig.SMTPConf.Logging = m_cbSMTPLogging.Checked;
				m_onsiteConfig.SMTPConf.AllowFiltered = m_radAllow.Checked;

				// The filter list is rebuilt from the list box, so a filter removed there is gone
				// from the config; any item that is not an IPRange throws InvalidCastException.
				m_onsiteConfig.SMTPConf.IPFilters.Clear();
				foreach(IPRange iprange in m_listIPFilters.Items)
				{
					m_onsiteConfig.SMTPConf.IPFilters.Add(iprange);
				}

				// Check boxes and spinners from here on are written every time, whether they
				// changed or not.
				m_onsiteConfig.ServiceConf.EnablePackageReports = m_cbReportsEnabled.Checked;
				m_onsiteConfig.ServiceConf.StatusReportsClean = m_cbStatusCleanup.Checked;
				m_onsiteConfig.ServiceConf.EnableEnhancedStatus = m_chkEnableEnhancedStatus.Checked;
				m_onsiteConfig.ServiceConf.UseInfiniteTimeout = m_chkUseInfiniteTimeout.Checked;

				if (m_sPdfPass != null)
					m_onsiteConfig.ServiceConf.PdfPassword = m_sPdfPass;

				m_onsiteConfig.ServiceConf.DeleteLogsAfterDays = (int)m_spinLogDelete.Value;
				m_onsiteConfig.ServiceConf.DeleteStatusAfterDays = (int)m_spinStatusDelete.Value;
				m_onsiteConfig.ServiceConf.CombinePCLs = m_cbCombinePCL.Checked;
				m_onsiteConfig.ServiceConf.AttachTrigger = m_cbAttachTrigger.Checked;
				if (m_txtReadyField.Modified)
					m_onsiteConfig.ServiceConf.ReadyField = m_txtReadyField.Text;
				if (m_txtReadyValue.Modified)
					m_onsiteConfig.ServiceConf.ReadyValue = m_txtReadyValue.Text;
				if (m_txtEnhancedField.Modified)
					m_onsiteConfig.ServiceConf.EnhancedField = m_txtEnhancedField.Text;
				if (m_txtEnhancedValue.Modified)
					m_onsiteConfig.ServiceConf.EnhancedValue = m_txtEnhancedValue.Text;
				m_onsiteConfig.ServiceConf.KeepSent = m_cbKeepSent.Checked;
				m_onsiteConfig.ServiceConf.PdfParseFirstPage = m_pdfOptions.PdfParseFirstPage;
				m_onsiteConfig.ServiceConf.PdfParseOption = m_pdfOptions.PdfParseOption;
				m_onsiteConfig.ServiceConf.PdfPassword = m_pdfOptions.PdfPassword;
                m_onsiteConfig.ServiceConf.PrinterTiffs = m_radAutoPrintTiffs.Checked;
                m_onsiteConfig.ServiceConf.PrinterFileNames = m_cbAutoPrint.Checked;
                m_onsiteConfig.ServiceConf.PrinterFilePDFAndPCL = m_cbAutoPrintPDFPCL.Checked;
                if (m_txtCombinedFilename.Modified)
					m_onsiteConfig.ServiceConf.CombinedFileNameField = m_txtCombinedFilename.Text;
                if (m_txtAutoPrintLegal.Modified)
					m_onsiteConfig.ServiceConf.PrinterLegalPath = m_txtAutoPrintLegal.Text;
				if (m_txtAutoPrintLetter.Modified)
					m_onsiteConfig.ServiceConf.PrinterLetterPath = m_txtAutoPrintLetter.Text;
				if (m_txtAutoPrintRegExpr.Modified)
					m_onsiteConfig.ServiceConf.PrinterFileRegularExpression = m_txtAutoPrintRegExpr.Text;
				if (m_txtAutoPrintRegExprPending.Modified)
					m_onsiteConfig.ServiceConf.PrinterFilePendingRegularExpression = m_txtAutoPrintRegExprPending.Text;

				// Proxy settings are written only when they differ from the stored values or the
				// box was edited.
				if (m_cbWebProxy.Checked != m_onsiteConfig.ProxyConf.Enabled)
					m_onsiteConfig.ProxyConf.Enabled = m_cbWebProxy.Checked;
				if (m_txtProxyPass.Modified)
					m_onsiteConfig.ProxyConf.Password = m_txtProxyPass.Text;
				if (m_txtProxyUser.Modified)
					m_onsiteConfig.ProxyConf.Username = m_txtProxyUser.Text;
				// Text that Uri cannot parse, an empty box included, throws UriFormatException,
				// and the stored address stays unchanged.
				try
				{
					if (m_txtProxyUri.Modified)
						m_onsiteConfig.ProxyConf.Address = new Uri(m_txtProxyUri.Text);
				}
				catch (System.UriFormatException)
				{
				}

				m_onsiteConfig.ServiceConf.MaxUnexpectedSendErrors = (int)m_spinRecoverMaxErrors.Value;
				m_onsiteConfig.ServiceConf.NoQueueOnError = m_cbRecoverDequeue.Checked;

				// The omitted-fields array is replaced only when the list was edited.
				if (m_bErrorFieldsMod)
				{
					string[] omitFields = new string[m_listOmitErrorFields.Items.Count];
					m_listOmitErrorFields.Items.CopyTo(omitFields, 0);
					m_onsiteConfig.ServiceConf.OmitErrorFields = omitFields;
				}
				m_onsiteConfig.ServiceConf.OmitAllFieldsOnError = m_cbOmitFields.Checked;

				if (m_txtSignField.Modified)
					m_onsiteConfig.ServiceConf.SignField = m_txtSignField.Text;
				if (m_txtSignValue.Modified)
					m_onsiteConfig.ServiceConf.SignValue = m_txtSignValue.Text;
				if (m_txtAuthenticateField.Modified)
					m_onsiteConfig.ServiceConf.AuthenticateField = m_txtAuthenticateField.Text;
				if (m_txtAuthenticateValue.Modified)
					m_onsiteConfig.ServiceConf.AuthenticateValue = m_txtAuthenticateValue.Text;
				if (m_txtAppDateField.Modified)
					m_onsiteConfig.ServiceConf.AppDateField = m_txtAppDateField.Text;
				if (m_txtAppDateValue.Modified)
					m_onsiteConfig.ServiceConf.AppDateValue = m_txtAppDateValue.Text;
				if (m_txtAppDateFormat.Modified)
					m_onsiteConfig.ServiceConf.AppDateFormat = m_txtAppDateFormat.Text;
				// Setting DialogResult on a form shown with ShowDialog closes it with OK, after
				// every write above.
				this.DialogResult = System.Windows.Forms.DialogResult.OK;
			}

		}
	}
}
