/*
 * Validates the service settings before they are saved, finds field names in a sample file, and
 * lets the user map those fields to message roles. A sample file chosen with the browse button
 * goes to LoadAllFields, which parses it into m_tblFields (field name mapped to an ArrayList of
 * its sample values) and lists the names in m_listAllFields. The field buttons copy the selected
 * name, and for flag fields the first sample value, into text boxes and mark them Modified. The
 * add, remove and clear handlers set the m_bSubjectMod, m_bBodyMod and m_bErrorFieldsMod flags.
 * IsValidate checks those boxes and the stored configuration, shows the first blocking error, asks
 * the user to confirm any warnings, and runs TestConnection. The parser option dialogs write to
 * the configuration and can reload the sample file through LoadAllFields.
 */
using System;
using System.ServiceProcess;
using System.Text;
using System.IO;
using System.Configuration;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;
using System.Web.Services.Protocols;

using Lormedex.ServiceUtils;
using com.welnotia.config;

namespace com.welnotia.ixmefen.OnsiteController
{
	public partial class ConfigureServiceDialog : System.Windows.Forms.Form
	{
		/// <summary>
		/// Checks the dialog fields in a fixed order and stops at the first blocking problem, which
		/// is shown with its tab selected and its control focused. If nothing blocks, a list of
		/// warnings is built, and the user must answer Yes to every one before true is returned.
		/// </summary>
		private bool IsValidate()
		{
            // sMsg holds the first blocking error. Null means none was found, and at the end that
            // decides, together with the warning list, which outcome is shown.
            string sMsg = null;
			// Starts false, so every path that shows an error or meets a declined warning returns
			// false. Only two places set it true.
			bool bStatus = false;
            // ctrlFocus and tab are always set together with sMsg, so the error can be shown on
            // the right tab with the right control focused.
            Control ctrlFocus = null;
            TabPage tab = null;

            // The cast to int drops any fraction from the spinner, so a value of 5 gives a span of
            // 0:05:00 with TotalMinutes 5.
            TimeSpan report = new TimeSpan(0, (int)m_spinReport.Value, 0);
            // Collects Warning objects in the order the user will be asked about them; the
            // connection test result may be put in front later.
            ArrayList ignore = new ArrayList();

            // One else-if chain, so only the first failing condition is reported. Reordering the
            // branches changes which error the user sees when several apply at once.
            if (m_listSubject.Items.Count == 0)
            {
                sMsg = "Please add at least 1 subject field";
                ctrlFocus = m_btnSubject;
                tab = m_TabFields;
            }
            else if (m_txtRecipientField.Text.Length == 0)
            {
                sMsg = "Please set the recipient field";
                ctrlFocus = m_btnRecipient;
                tab = m_TabFields;
            }
            else if (m_txtTrigDelim.Text.Length == 0 && m_radTrigger.Checked)
            {
                sMsg = "When using a trigger file you must specifiy the file name delimeter used to identify files linked to the trigger file";
                ctrlFocus = m_txtTrigDelim;
                tab = m_TabFields;
            }
            else if (m_txtUser.Text.Length == 0)
            {
                sMsg = "Please set the IXMEFEN user";
                ctrlFocus = m_txtUser;
                tab = m_TabConnection;
            }
            else if ((m_txtPassword.Text.Length == 0 && 
                (m_onsiteConfig.ServiceConf.IXMEFENPassword == null || m_onsiteConfig.ServiceConf.IXMEFENPassword.Length == 0)))
            {
                sMsg = "Please set the IXMEFEN password";
                tab = m_TabConnection;
                ctrlFocus = m_txtPassword;
            }
            else if (urlSelector.AbsoluteURL == null || urlSelector.AbsoluteURL.Length ==0)
            {
                sMsg = "Please set the Webservice URL";
                ctrlFocus = urlSelector;
                tab = m_TabConnection;
            }            
            else if (m_txtEmailAll.Text.Length == 0 && m_txtEmailAdmin.Text.Length==0)
            {
                sMsg = "Please enter an address to recieve error notifications";
                ctrlFocus = m_txtEmailAll;
                tab = m_TabError;
            }
            else if (m_txtSmtpHostPort.Value == Int32.MinValue)
            {
                sMsg = "Please enter the SMTP port as a number";
                ctrlFocus = m_txtSmtpHostPort;
                tab = m_TabError;
            }
            else if (m_txtMsgFolder.Text.Length == 0)
            {
                sMsg = "Invalid SMTP Folder";
                ctrlFocus = m_txtMsgFolder;
                tab = m_tabSMTP;
            }
            else if (m_txtReadyField.Text.Length > 0 && m_txtReadyValue.Text.Length == 0)
            {
                sMsg = "Please set a value to indicate a ready package";
                ctrlFocus = m_txtReadyValue;
                tab = m_TabFields;
            }            
            else if (m_txtReadyValue.Text.Length > 0 && m_txtReadyField.Text.Length == 0)
            {
                sMsg = "Please set a field to indicate a ready package";
                ctrlFocus = m_txtReadyField;
                tab = m_TabFields;
            }
            else if (m_txtEnhancedField.Text.Length > 0 && m_txtEnhancedValue.Text.Length == 0)
            {
                sMsg = "Please set a value to indicate a package with enhanced authentication";
                ctrlFocus = m_txtEnhancedValue;
                tab = m_TabFields;
            }
            else if (m_txtEnhancedValue.Modified && m_txtEnhancedValue.Text.Length>0 && m_txtEnhancedField.Text.Length ==0)
            {
                sMsg = "Please set a field to indicate a package with enhanced authentication";
                ctrlFocus = m_txtEnhancedField;
                tab = m_TabFields;
            }
            else if ((m_rdTLSOptional.Checked || m_rdTLSRequired.Checked) && 
                (m_onsiteConfig.SMTPConf.CertFile == null || 
                (m_onsiteConfig.SMTPConf.CertPass == null && m_onsiteConfig.SMTPConf.CertThumbPrint == null)))
			{
				sMsg = "Please select the SMTP Server certificate to use";
                ctrlFocus = m_btnServerCert;
                tab = m_tabSMTP;
			}
			else if ((m_rdTLSClientOptional.Checked || m_rdTLSClientRequired.Checked) && 
                (m_onsiteConfig.SMTPConf.ClientCertFile == null && m_onsiteConfig.SMTPConf.ClientCertPass == null && m_onsiteConfig.SMTPConf.ClientCertThumbPrint == null))
            {
                sMsg = "Please select the SMTP Client certificate to use";
                // The client certificate error also focuses the server certificate button.
                ctrlFocus = m_btnServerCert;
                tab = m_tabSMTP;
            }
            else if (m_cbAutoPrint.Checked && m_txtAttachmentField.Text.Trim().Length == 0)
            {
                sMsg = "You can only use Auto Printing when an attachment field is available in the trigger file or coverpage";
                ctrlFocus = m_cbAutoPrint;
                tab = m_tabAutoPrint;
            }
            else if (m_cbAutoPrint.Checked && m_radAutoPrintTiffs.Checked &&
                (m_txtAutoPrintLegal.Text == null || !Directory.Exists(m_txtAutoPrintLegal.Text)))
            {
                sMsg = "Please set the Auto Print folder for legal sized pages to an existing folder";
                // This branch alone also unticks auto print, so the letter folder check below is
                // skipped until auto print is ticked again.
                m_cbAutoPrint.Checked = false;
                ctrlFocus = m_txtAutoPrintLegal;
                tab = m_tabAutoPrint;
            }
            else if (m_cbAutoPrint.Checked && m_radAutoPrintTiffs.Checked &&
                (m_txtAutoPrintLetter.Text == null || !Directory.Exists(m_txtAutoPrintLetter.Text)))
            {
                sMsg = "Please set the Auto Print folder for letter sized pages to an existing folder";
                ctrlFocus = m_txtAutoPrintLetter;
                tab = m_tabAutoPrint;
            }
            else if (m_cbWebProxy.Checked && 
                (m_txtProxyUri.Text == null || !m_bValidProxyUri))
            {
                sMsg = "Please set a valid webproxy URL";
                ctrlFocus = m_txtProxyUri;
                tab = m_TabConnection;
            }
            else if (m_txtEnhancedField.Text != null && m_txtEnhancedField.Text.Length > 0 &&
                (m_txtSignField.Text != null && m_txtSignField.Text.Length > 0 ||
                 m_txtAuthenticateField.Text != null && m_txtAuthenticateField.Text.Length > 0))
            {
                sMsg = "You have set the enhanced packages field AND one or more eDisclosures fields\n" ;
                sMsg += "You should either clear the enhanced package field or clear all the eDisclosures fields\n" ;
                sMsg += "Enhanced packages always require signing and authentication and may have an optional application date\n" ;
                sMsg += "eDisclosures have an optional application date, optional signable flag, and optional authentication flag";
                ctrlFocus = m_txtEnhancedField;
                tab = m_TabFields;
            }
            else if (m_txtSignField.Text !=null && m_txtSignField.Text.Length > 0 && 
                (m_txtSignValue.Text == null || m_txtSignValue.Text.Length == 0))
            {
                sMsg = "Please set the value that indicates that the package should be signed";
                ctrlFocus = m_txtSignValue;
                tab = m_TabFields;
            }
            else if (m_txtSignValue.Text != null && m_txtSignValue.Text.Length > 0 && 
                (m_txtSignField.Text == null || m_txtSignField.Text.Length==0))
            {
                sMsg = "Please set the field that indicates that the package should be signed";
                ctrlFocus = m_txtSignField;
                tab = m_TabFields;
            }
            else if (m_txtAuthenticateField.Text != null && m_txtAuthenticateField.Text.Length > 0 &&
                (m_txtAuthenticateValue.Text == null || m_txtAuthenticateValue.Text.Length == 0))
            {
                sMsg = "Please set the value that indicates that the package requires additional authentication";
                ctrlFocus = m_txtAuthenticateValue;
                tab = m_TabFields;
            }
            else if (m_txtAuthenticateValue.Text != null && m_txtAuthenticateValue.Text.Length > 0 &&
                (m_txtAuthenticateField.Text == null || m_txtAuthenticateField.Text.Length==0))
            {
                sMsg = "Please set the field that indicates that the package requires additional authentication";
                ctrlFocus = m_txtAuthenticateField;
                tab = m_TabFields;
            }
            else if (m_txtAppDateField.Text != null && m_txtAppDateField.Text.Length > 0 && 
                !m_lblAppDateOK.Text.EndsWith("OK"))
            {
                sMsg = "The date value of the Application Date field must correctly formatted";
                ctrlFocus = m_txtAppDateValue;
                tab = m_TabFields;
            }
            else 
            {
                // SSL turned off only gives a warning, tied to the URL selector on the connection
                // tab.
                if (!urlSelector.SSLEnabled)
                {
                    string sWarning = "You have chosen not to enable SSL\n";
                    sWarning += "This means all communication with the SDX server will not be secure.\n";
                    sWarning += "It is recommended that you enable SSL.\n";
                    sWarning += "\nClick Yes to ignore this warning\n";
                    
                    // Each Warning carries its text, the control to focus and the tab to select if
                    // the user answers No.
                    Warning ssl = new Warning(sWarning, urlSelector, m_TabConnection);
                    ignore.Add(ssl);
                }
                // An empty SMTP host is only a warning, while a port that is not a number blocks
                // saving.
                if (m_txtSmtpHost.Text.Length == 0)
                {
                    Warning smtp = new Warning(
                        "No SMTP host is not specified; SMTP error messages will not be sent, or you sure",
                        m_txtSmtpHost,
                        m_TabError
                        );
                    ignore.Add(smtp);
                }
                // The spinner value is read as whole minutes, so a setting of 5 or less triggers
                // the warning; 6 does not.
                if (m_cbReportsEnabled.Checked && report.TotalMinutes <= 5)
                {
                    string sWarning = "You have selected a short reporting interval with package reporting enabled.\n";
                    sWarning += "Under certain circumstances this can result in excessive network traffic.\n";
                    sWarning += "It is recommended that you either increase the interval or disable package reporting.\n";
                    sWarning += "\nClick Yes to ignore this warning\n";

                    Warning fast = new Warning(sWarning, m_spinReport, m_TabError);
                    ignore.Add(fast);
                }
                // This warning about deleting status logs is only raised when package reporting is
                // enabled.
                if (m_cbReportsEnabled.Checked && m_spinStatusDelete.Value < 30)
                {
                    string sWarning = "You have chosen to delete old status log files before 30 days.\n";
                    sWarning += "You must ensure that these files are deleted only after corresponding packages have been purged from SDX (i.e. deleted from the sender's \'Deleted Items\' folder).\n";
                    sWarning += "The settings that control the rate at which packages are purged from SDX are located by selecting Group Archive from the menu in the SDX Administration website, and choosing the sender's group.\n";
                    sWarning += "Deleted status files will be re-requested if the corresponding packages in SDX have not been purged.\n";
                    sWarning += "\nClick Yes to ignore this warning\n";

                    Warning delete = new Warning(sWarning, m_spinStatusDelete, m_TabGeneral);
                    ignore.Add(delete);
                }
			}
                        
            // The connection test also runs when only ignorable warnings were queued, but never
            // when a blocking error was found; a failed test is inserted first so it is asked
            // about before the others.
            if (sMsg == null || ignore.Count > 0)
            {
                // Runs on every save attempt with no blocking error, so the dialog waits for the
                // connection attempt before any prompt appears.
                string sTestConn = TestConnection();
                if (sTestConn != null)
                {
                    // The test's error text is wrapped in a Yes/No warning that points back to the
                    // connection tab.
                    StringBuilder sWarn = new StringBuilder("There following error occured when testing your connection settings:\n");
                    sWarn.Append(sTestConn);
                    sWarn.Append('\n');
                    sWarn.Append("This means that SDXOnsite may not be able to connect to it's webservice\n");
                    sWarn.Append("click Yes to ignore this warning and save your settings regardless.");
                    Warning connWarning = new Warning(sWarn.ToString(), urlSelector, m_TabConnection);
                    ignore.Insert(0, connWarning);
                }
            }

            // When ignorable warnings exist, sMsg is always null here, because warnings are only
            // queued in the final else branch.
            if (sMsg != null || ignore.Count >0)
            {
                // Warnings and a blocking error never occur together, so this picks the Yes/No
                // flow or the single error box.
                if (ignore.Count > 0)
                {
                    int iIgnore = 0;
                    // Each warning is shown as its own Yes/No box in list order.
                    foreach (Warning warn in ignore)
                    {
                        DialogResult res = MessageBox.Show(this, warn.m_sMsg, MSG_TITLE, MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation);
                        // Any answer but Yes, such as No, selects that warning's tab and focuses
                        // its control.
                        if (res != DialogResult.Yes)
                        {
                            if (warn.m_tab != null)
                            {
                                tabControl1.SelectedTab = warn.m_tab;
                            }
                            if (warn.m_ctrl != null)
                            {
                                warn.m_ctrl.Focus();
                            }
                            break;
                        }
                        ++iIgnore;
                        // m_bIgnore is set only after a Yes, so a declined warning and all the
                        // warnings after it stay unmarked.
                        warn.m_bIgnore = true;
                    }
                    // True only when the user answered Yes to every warning. The first No stops
                    // the loop, so later warnings are neither shown nor marked as ignored.
                    bStatus = (iIgnore == ignore.Count);
                }
                else
                {
                    // A blocking error gets only an OK button, and bStatus stays false.
                    MessageBox.Show(this, sMsg, MSG_TITLE, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    if (tab != null)
                    {
                        tabControl1.SelectedTab = tab;
                    }
                    if (ctrlFocus != null)
                    {
                        ctrlFocus.Focus();
                    }
                }
            }
            else
            {
                // No error, no warnings and a successful connection test return true without any
                // prompt.
                bStatus = true;
            }
			return bStatus;
		}

		private void m_btnCancel_Click(object sender, System.EventArgs e)
		{
			// Setting DialogResult on a modal form closes it with Cancel, with no validation and
			// no saving.
			DialogResult = DialogResult.Cancel;
		}

		/// <summary>
		/// Re-reads the field table from a sample file and refills the list of all fields. It does
		/// nothing when the file does not exist. m_tblFields maps each field name to an ArrayList
		/// of its values.
		/// </summary>
		private void LoadAllFields(string sFile)
		{
			// A missing file does nothing, so the previous field table and list stay as they were.
			if (File.Exists(sFile))
			{
				// A new parser is made for every load from the current configuration, so parser
				// settings changed in OnConfigParser apply on reload.
				ParserProxy parser = m_parserLoader.NewParser(m_onsiteConfig);
				// The table is cleared before parsing so fields from an earlier file do not mix
				// in; the parse calls fill it through ref.
				m_tblFields.Clear();
				string sCoverpage = "";
                // The starting value is replaced at once by the type read from the configuration.
                CoverPageType type = CoverPageType.NotCoverPage;

                // The page type comes from the configuration, not from the radio buttons, so the
                // parser used can differ from the chosen discovery method.
                type = m_onsiteConfig.GetPageType(sFile);
				switch (type)
				{
					case CoverPageType.PCL :
						// For PCL, the file is turned into text first and fields are then taken
						// from that text.
						sCoverpage = parser.ParsePCL(sFile);
						parser.ExtractFields(sCoverpage, ref m_tblFields, true);
						break;
                    case CoverPageType.PDF:
                        // The PDF mode comes from m_pdfOptions, which OnPDFConfig edits. A mode
                        // that matches no case leaves the table empty, which leads to the
                        // no-fields message.
                        switch (m_pdfOptions.PdfParseOption)
                        {
                            case ParserProxy.PdfOption.ParseText:
                                parser.ParsePDFText(sFile, ref m_tblFields, m_pdfOptions.PdfParseFirstPage, m_pdfOptions.PdfPassword);
                                break;
                            case ParserProxy.PdfOption.ParseFormFields:
                                parser.ParsePDFForm(sFile, ref m_tblFields, m_pdfOptions.PdfPassword);
                                break;
                            // Parsing both text and form fields fills the same table, and text
                            // parsing here is always limited to the first page, whatever the
                            // stored first-page option is.
                            case ParserProxy.PdfOption.BothParse:
                                parser.ParsePDFText(sFile, ref m_tblFields, true, m_pdfOptions.PdfPassword);
                                parser.ParsePDFForm(sFile, ref m_tblFields, m_pdfOptions.PdfPassword);
                                break;
                        }
                        break;
                    case CoverPageType.XML:
                        // Starts from the XPath list stored in the service configuration.
                        ArrayList arXPath = m_onsiteConfig.ServiceConf.XPaths;
                        try
                        {
                            // The XPath list is passed by ref, so the parser can replace the list
                            // stored in the service configuration. A parse error only warns the
                            // user; the fields found before it are still listed.
                            parser.ParseXML(sFile, ref m_tblFields, ref arXPath);
                        }
                        catch (Exception xe)
                        {
                            MessageBox.Show(this, "XML Parse Error " + xe.Message, 
                                "XML Parser", 
                                 MessageBoxButtons.OK, 
                                 MessageBoxIcon.Warning
                                 );
                        }
                        break;
#pragma warning disable 612,618
                    case CoverPageType.Text:
                        // Text files use the same two steps as PCL: turn the file into text, then
                        // take the fields from it.
                        sCoverpage = parser.ParseText(sFile);
                        parser.ExtractFields(sCoverpage, ref m_tblFields, true);
                        break;
#pragma warning restore 612,618
					default:
						// Unknown page types are handled like text files.
						sCoverpage = parser.ParseText(sFile);
						parser.ExtractFields(sCoverpage, ref m_tblFields, true);
                        break;
				}
				// The list is rebuilt from the table keys in the table's own order; the values
				// stay in m_tblFields for OnSetSpecialField and the viewer.
				m_listAllFields.Items.Clear();
				foreach (DictionaryEntry entry in m_tblFields)
				{
					m_listAllFields.Items.Add(entry.Key);
				}
				// When no fields are found, explains what to check for the file type; the title
				// depends on the discovery method.
				if (m_tblFields.Count == 0)
				{
					// The title follows the radio buttons, while the advice below follows the page
					// type from the configuration.
					string sTitle = "Parse Trigger File";
					if (m_radCoverPage.Checked)
					{
						sTitle = "Parse PCL File";
					}
					StringBuilder sb = new StringBuilder();
					sb.Append("No fields found in ");
					sb.Append(sFile);
					// Adds advice that fits the file type the configuration reported.
					switch (type)
					{
						case CoverPageType.PCL:
							sb.Append("\nPlease check that the file contains a coverpage.");
                            sb.Append("\nIf the coverpage does not ends with a terminator string");
                            sb.Append("\nit must be the first page in the package.");
                            sb.Append("\nIf the coverpage ends with a terminator string");
                            sb.Append("\nplease ensure that \"Stop at first parsable page\" is unchecked.");
                            sb.Append("\n");
                            sb.Append("\nClick Cancel to see the parser settings.");
							break;
                        case CoverPageType.PDF:
                            sb.Append("\nPlease check that the PDF file starts with a coverpage");
                            break;
                        case CoverPageType.XML:
                            sb.Append("\nPlease check that the XML file is correctly formed.");
                            break;
# pragma warning disable 612,618
                        case CoverPageType.Text:
# pragma warning restore 612,618
                            sb.Append("\nPlease check that the text file is in the correct format.");
                            break;

						default:
							sb.Append("\nThe file not a known type");
							break;
					}
					// OKCancel lets the user jump to the parser settings from the warning.
					DialogResult result = MessageBox.Show(
						this,
						sb.ToString(),
						sTitle,
						MessageBoxButtons.OKCancel,
						MessageBoxIcon.Warning
						);
                    // Cancel opens the PCL parser settings only for PCL files. OnConfigParser can
                    // then call this method again to reload the file.
                    if (result == DialogResult.Cancel && type == CoverPageType.PCL)
                    {
                        OnConfigParser(null, null);
                    }
                }
			}
		}

		/// <summary>
		/// Runs when the discovery radio buttons change.
		/// </summary>
		private void DiscoveryChanged(object sender, System.EventArgs e)
		{
			// Records whether the chosen discovery method now differs from the stored one. The
			// trigger delimiter and attach-trigger controls are only usable in trigger file mode.
			m_discoveryChanged = (m_radCoverPage.Checked && 
				m_onsiteConfig.ServiceConf.DiscoveryMethod != Discovery.CoverPage ||
				m_radTrigger.Checked  && m_onsiteConfig.ServiceConf.DiscoveryMethod != Discovery.TriggerFile);
			m_txtTrigDelim.Enabled = m_radTrigger.Checked;
            m_cbAttachTrigger.Enabled = m_radTrigger.Checked;
            label11.Enabled = m_radTrigger.Checked;
            // Also re-runs OnCombinePCL, which ignores its arguments, so the combined filename
            // group stays in step.
            OnCombinePCL(sender, e);

		}

		private void m_btnBrowse_Click(object sender, System.EventArgs e)
		{
			// The delimiter box is enabled only in trigger mode, so its state decides the dialog
			// title.
			if (m_txtTrigDelim.Enabled)
			{
				m_openFile.Title = "Select a trigger file to examine for fields";
			}
			else
			{
				m_openFile.Title = "Select a pcl file to examine for coverpage fields";
			}
			// Cancelling the file dialog leaves the path, the list and the table unchanged.
			if (m_openFile.ShowDialog() == DialogResult.OK)
			{
				// The list is emptied before loading, so it stays empty if LoadAllFields finds no
				// file.
				m_listAllFields.Items.Clear();
				m_txtFile.Text = m_openFile.FileName;
				// Marking the path as modified lets the new sample file be saved even though it
				// was set in code.
				m_txtFile.Modified = true;
				LoadAllFields(m_openFile.FileName);
			}
		}

		/// <summary>
		/// Adds the selected field to the subject list, ignoring duplicates. With no fields loaded
		/// yet it opens the file browser instead; with fields but no selection it prompts.
		/// </summary>
		private void m_btnSubject_Click(object sender, System.EventArgs e)
		{
			// List items come from the table keys, so the cast to string matches what
			// LoadAllFields added.
			if (m_listAllFields.SelectedItem != null)
			{
                string sField = (string)m_listAllFields.SelectedItem;
				// Duplicates are skipped, and m_bSubjectMod is set only when the list really
				// changes.
				if (!m_listSubject.Items.Contains(sField))
				{
					m_listSubject.Items.Add(sField);
					m_bSubjectMod = true;
				}
			}
			else
			{
				if (m_listAllFields.Items.Count == 0)
				{
					// With no fields loaded yet, the file browser opens so a sample can be loaded.
					// The field is not added afterwards; the user must click again.
					m_btnBrowse_Click(null, null);
				}
				else
				{
					MessageBox.Show(this, MSG_SELECTFIELD, MSG_TITLE);
				}
			}
		}

		/// <summary>
		/// Works like the subject button but fills the body list and sets m_bBodyMod.
		/// </summary>
		private void m_btnBody_Click(object sender, System.EventArgs e)
		{
			if (m_listAllFields.SelectedItem != null)
			{
                string sField = (string)m_listAllFields.SelectedItem;
				if (!m_listBody.Items.Contains(sField))
				{
					m_listBody.Items.Add(sField);
					m_bBodyMod = true;
				}
			}
			else
			{
				if (m_listAllFields.Items.Count == 0)
				{
					m_btnBrowse_Click(null, null);
				}
				else
				{
					MessageBox.Show(this, MSG_SELECTFIELD, MSG_TITLE);
				}
			}
		}

		private void m_btnRemSubject_Click(object sender, System.EventArgs e)
		{
			// With no selection the handler does nothing and the flag stays unchanged.
			if (m_listSubject.SelectedIndex >= 0)
			{
				m_listSubject.Items.RemoveAt(m_listSubject.SelectedIndex);
				m_bSubjectMod = true;
			}
		}

		private void m_btnRemBody_Click(object sender, System.EventArgs e)
		{
			if (m_listBody.SelectedIndex >= 0)
			{
				m_listBody.Items.RemoveAt(m_listBody.SelectedIndex);
				m_bBodyMod = true;
			}
		}

		private void RemoveAllSubject(object sender, System.EventArgs e)
		{
			// The flag is set even when the list was already empty.
			m_listSubject.Items.Clear();
			m_bSubjectMod = true;
		}

		private void RemoveAllBody(object sender, System.EventArgs e)
		{
			m_listBody.Items.Clear();
			m_bBodyMod = true;
		}

		private void SelectedSubjectChanged(object sender, System.EventArgs e)
		{
			// The remove button is enabled only while a subject item is selected.
			m_btnRemSubject.Enabled = m_listSubject.SelectedIndex >= 0;
		}

		private void SelectedBodyIndexChanged(object sender, System.EventArgs e)
		{
			// The remove button is enabled only while a body item is selected.
			m_btnRemBody.Enabled = m_listBody.SelectedIndex >= 0;
		}

		/// <summary>
		/// Shared handler that acts by the identity of the sender; a sender that matches no button
		/// does nothing. Marking each box Modified makes a clear count as a change.
		/// </summary>
		private void ClearField(object sender, System.EventArgs e)
		{
			if (sender == m_btnClrRecipient)
			{
				m_txtRecipientField.Text = "";
				m_txtRecipientField.Modified = true;
			}
			else if (sender == m_btnClrAttachment)
			{
				m_txtAttachmentField.Text = "";
				m_txtAttachmentField.Modified = true;
                // Clearing the attachment field disables the auto print tab and unticks auto
                // print, which IsValidate would otherwise reject.
                m_tabAutoPrint.Enabled = (m_txtAttachmentField.Text.Length > 0);
                if (m_cbAutoPrint.Checked && !m_tabAutoPrint.Enabled)
                {
                    m_cbAutoPrint.Checked = false;
                }
			}
			else if (sender == m_btnClearReplyTo)
			{
				m_txtReplyto.Text = "";
				m_txtReplyto.Modified = true;
			}
			else if (sender == m_btnClrReady)
			{
				// Field and value are cleared together, so the pair checks in IsValidate pass
				// after a clear.
				m_txtReadyField.Text = "";
				m_txtReadyField.Modified = true;

				m_txtReadyValue.Text = "";
				m_txtReadyValue.Modified = true;
			}
            else if (sender == m_btnClrEnhanced)
            {
                // Clearing both halves also stops the enhanced checks in IsValidate.
                m_txtEnhancedField.Text = "";
                m_txtEnhancedField.Modified = true;

                m_txtEnhancedValue.Text = "";
                m_txtEnhancedValue.Modified = true;
            }
			else if (sender == m_btnClrCombinedFilename)
			{
				m_txtCombinedFilename.Text = "";
				m_txtCombinedFilename.Modified = true;
			}
            else if (sender == m_btnClrSign)
            {
                m_txtSignField.Text = "";
                m_txtSignField.Modified = true;
                m_txtSignValue.Text = "";
                m_txtSignValue.Modified = true;
            }
            else if (sender == m_btnClrAuthenticate)
            {
                m_txtAuthenticateField.Text = "";
                m_txtAuthenticateField.Modified = true;
                m_txtAuthenticateValue.Text = "";
                m_txtAuthenticateValue.Modified = true;
            }
            else if (sender == m_btnClrAppDate)
            {
                // The date clear also empties the format, since the format is set together with
                // the field.
                m_txtAppDateField.Text = "";
                m_txtAppDateField.Modified = true;
                m_txtAppDateValue.Text = "";
                m_txtAppDateValue.Modified = true;
                m_txtAppDateFormat.Text = "";
                m_txtAppDateFormat.Modified = true;
            }
		}

		/// <summary>
		/// Copies the selected field name into the matching box, and for flag fields fills the
		/// value box with the first sample value. If the field has no sample values, the existing
		/// value box is left unchanged.
		/// </summary>
		private void OnSetSpecialField(object sender, System.EventArgs e)
		{
			if (m_listAllFields.SelectedItem != null)
			{
				// Finds the target box by the identity of the sender; for the reply-to, recipient
				// and filename buttons only the name is copied.
				if (sender == m_btnSendAs)
				{
                    m_txtReplyto.Text = (string)m_listAllFields.SelectedItem;
					m_txtReplyto.Modified = true;
				}
				else if (sender == m_btnRecipient)
				{
                    m_txtRecipientField.Text = (string)m_listAllFields.SelectedItem;
					m_txtRecipientField.Modified = true;
				}
				else if (sender == m_btnSetAttachField)
				{
                    m_txtAttachmentField.Text = (string)m_listAllFields.SelectedItem;
					m_txtAttachmentField.Modified = true;
                    // Setting an attachment field makes the auto print tab usable again, but does
                    // not tick auto print.
                    m_tabAutoPrint.Enabled = (m_txtAttachmentField.Text.Length > 0);
                }
				else if (sender == m_btnSetReadyField)
				{
                    m_txtReadyField.Text = (string)m_listAllFields.SelectedItem;
					m_txtReadyField.Modified = true;
                    // Looks up the field's sample values; for example, if "Status" maps to
                    // ["READY", "DONE"], the value box gets "READY".
                    ArrayList values = (ArrayList)m_tblFields[m_txtReadyField.Text];
					if (values != null && values.Count > 0)
					{
						m_txtReadyValue.Text =  (string)values[0];
						m_txtReadyValue.Modified = true;
					}
				}
                else if (sender == m_btnEnhanced)
                {
                    m_txtEnhancedField.Text = (string)m_listAllFields.SelectedItem;
                    m_txtEnhancedField.Modified = true;
                    // Same lookup as for the ready field, filling the enhanced value box.
                    ArrayList values = (ArrayList)m_tblFields[m_txtEnhancedField.Text];
                    if (values != null && values.Count > 0)
                    {
                        m_txtEnhancedValue.Text = (string)values[0];
                        m_txtEnhancedValue.Modified = true;
                    }
                }
				else if (sender == m_btnCombinedFilename)
				{
                    m_txtCombinedFilename.Text = (string)m_listAllFields.SelectedItem;
					m_txtCombinedFilename.Modified = true;
                }
                else if (sender == m_btnSetSignFlag)
                {
                    m_txtSignField.Text = (string)m_listAllFields.SelectedItem;
                    m_txtSignField.Modified = true;
                    // Fills the sign value box from the first sample value of the chosen field.
                    ArrayList values = (ArrayList)m_tblFields[m_txtSignField.Text];
                    if (values != null && values.Count > 0)
                    {
                        m_txtSignValue.Text = (string)values[0];
                        m_txtSignValue.Modified = true;
                    }
                }
                else if (sender == m_btnSetAuthenticateFlag)
                {
                    m_txtAuthenticateField.Text = (string)m_listAllFields.SelectedItem;
                    m_txtAuthenticateField.Modified = true;
                    // Fills the authenticate value box from the first sample value of the chosen
                    // field.
                    ArrayList values = (ArrayList)m_tblFields[m_txtAuthenticateField.Text];
                    if (values != null && values.Count > 0)
                    {
                        m_txtAuthenticateValue.Text = (string)values[0];
                        m_txtAuthenticateValue.Modified = true;
                    }
                }
                else if (sender == m_btnSetAppDate)
                {
                    m_txtAppDateField.Text = (string)m_listAllFields.SelectedItem;
                    m_txtAppDateField.Modified = true;
                    // The sample date becomes the value box text, which the format check shown by
                    // the OK label is compared against.
                    ArrayList values = (ArrayList)m_tblFields[m_txtAppDateField.Text];
                    if (values != null && values.Count > 0)
                    {
                        m_txtAppDateValue.Text = (string)values[0];
                        m_txtAppDateValue.Modified = true;
                    }
                    // The format starts as the current culture's full date and time pattern and
                    // does not depend on the sample value.
                    m_txtAppDateFormat.Text = System.Globalization.DateTimeFormatInfo.CurrentInfo.FullDateTimePattern;
                    m_txtAppDateFormat.Modified = true;
                }
			}
			else
			{
				if (m_listAllFields.Items.Count == 0)
				{
					// Same fallback as the subject button: with no fields loaded, open the file
					// browser.
					m_btnBrowse_Click(null, null);
				}
				else
				{
					MessageBox.Show(this, MSG_SELECTFIELD, MSG_TITLE);
				}
			}
		}

		private void OnCombinePCL(object sender, System.EventArgs e)
		{
			// The combined filename group is usable only while combine PCL is ticked.
			grpSetCombinedFilenameField.Enabled = m_cbCombinePCL.Checked;
        }

        private void OnConfigParser(object sender, System.EventArgs e)
        {
            // A new parser settings dialog is made each time it is opened.
            PCLParser.ConfigureParser configParser = new PCLParser.ConfigureParser();
            configParser.Icon = this.Icon;

            // Stored parse settings are passed in only when symbol sets exist; otherwise the
            // parser dialog keeps its own defaults.
            if (m_onsiteConfig.ServiceConf.PCLSymSets != null && m_onsiteConfig.ServiceConf.PCLSymSets.Length > 0)
            {
                configParser.SymbolSets = m_onsiteConfig.ServiceConf.PCLSymSets;
                configParser.Option = m_onsiteConfig.ServiceConf.PCLParseOption;
            }
            // On Cancel the configuration is not touched and nothing is reloaded.
            if (configParser.ShowDialog(this) == DialogResult.OK)
            {
                // Accepted parser settings go straight into the in-memory configuration, even if
                // this dialog is later cancelled.
                m_onsiteConfig.ServiceConf.PCLSymSets = configParser.SymbolSets;
                m_onsiteConfig.ServiceConf.PCLParseOption = configParser.Option;
                // A reload is offered only when the sample path points to an existing file, and
                // only after the user agrees.
                if (File.Exists(m_txtFile.Text) &&
                    MessageBox.Show(this, "Reload the fields from: " + m_txtFile.Text + " ?", "SDX Onsite", MessageBoxButtons.YesNo) == DialogResult.Yes)
                {
                    LoadAllFields(m_txtFile.Text);
                }
            }
        }

        private void OnPDFConfig(object sender, System.EventArgs e)
        {
            PdfParserOptions options = new PdfParserOptions();
            // The options object is handed to the dialog rather than read back afterwards, so any
            // change is seen through m_pdfOptions.
            options.Options = m_pdfOptions;
            options.Icon = this.Icon;
            // Short-circuit order: the file check and the question come only after the options
            // dialog returns OK.
            if (options.ShowDialog(this) == DialogResult.OK &&
                File.Exists(m_txtFile.Text) &&
                MessageBox.Show(this, "Reload the fields from: " + m_txtFile.Text + " ?", "SDX Onsite", MessageBoxButtons.YesNo) == DialogResult.Yes)
            {
                LoadAllFields(m_txtFile.Text);
            }
        }

        private void OnAddOmitField(object sender, System.EventArgs e)
        {
            // Unlike the subject and body buttons, there is no browse fallback here; with nothing
            // selected the user is always asked to select a field.
            if (m_listAllFields.SelectedItem != null)
            {
                string sText = (string)m_listAllFields.SelectedItem;
                // Duplicates are skipped, and m_bErrorFieldsMod is set only when an item is really
                // added.
                if (!m_listOmitErrorFields.Items.Contains(sText))
                {
                    m_listOmitErrorFields.Items.Add(sText);
                    m_bErrorFieldsMod = true;
                }
            }
            else
            {
                MessageBox.Show(this, MSG_SELECTFIELD, MSG_TITLE);
            }
        }

        private void OnRemoveOmitField(object sender, System.EventArgs e)
        {
            if (m_listOmitErrorFields.SelectedIndex >= 0)
            {
                // Removes only the selected entry; with no selection nothing changes.
                m_listOmitErrorFields.Items.RemoveAt(m_listOmitErrorFields.SelectedIndex);
                m_bErrorFieldsMod = true;
            }
        }

        private void OnClearOmitField(object sender, System.EventArgs e)
        {
            // The flag is set even when the list was already empty.
            m_listOmitErrorFields.Items.Clear();
            m_bErrorFieldsMod = true;
        }

        private void OnOmitAllFields(object sender, System.EventArgs e)
        {
            // When all fields are omitted, the individual omit list and its buttons are disabled,
            // but the list contents are kept.
            m_listOmitErrorFields.Enabled = !m_cbOmitFields.Checked;
            m_btnAddOmitField.Enabled = !m_cbOmitFields.Checked;
            m_btnRemOmitField.Enabled = !m_cbOmitFields.Checked;
            m_btnClrOmitField.Enabled = !m_cbOmitFields.Checked;
        }

        private void OnViewFields(object sender, System.EventArgs e)
        {
            // Shows the field table from the last load, including each field's sample values.
            ViewFieldsDlg viewer = new ViewFieldsDlg();
            viewer.Fields = m_tblFields;
            viewer.Icon = this.Icon;
            viewer.ShowDialog(this);
        }

		/// <summary>
		/// Runs the same connection test that IsValidate uses, but only reports the result and
		/// saves nothing.
		/// </summary>
		private void m_btnTestConnection_Click(object sender, System.EventArgs e)
		{
			// TestConnection returns null on success and an error text otherwise.
			string sErr = TestConnection();
			if (sErr != null)
			{
				MessageBox.Show(sErr,"Test Webservice",MessageBoxButtons.OK,MessageBoxIcon.Hand);
			}
			else
			{
				MessageBox.Show("Webservice connection OK","Test Webservice",MessageBoxButtons.OK,MessageBoxIcon.Asterisk);
			}
		}
	}
}
