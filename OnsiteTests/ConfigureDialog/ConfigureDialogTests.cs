/*
 * Drives the controller's Configure Service dialog through DialogDriver. The driver types into
 * boxes and clicks buttons by their field names, and records message boxes in Messages and
 * AllMessages. It answers Yes/No questions with Answer and hands each nested dialog to OnDialog.
 * Each test opens a dialog on m_standIn.Config, acts on it, then calls Reload, which saves and
 * reads the file back as a new OnsiteConfig, so only what reached the file passes. To reach
 * failure paths, some tests change the config between two dialogs, such as pointing the
 * web-service URL at port 1.
 */
using System;
using System.Collections;
using System.IO;
using System.Windows.Forms;
using com.welnotia.config;
using Microsoft.Win32;
using OnsiteTests.Soap;
using Xunit;

namespace OnsiteTests.ConfigureDialog
{
	/// <summary>
	/// The Configure Service dialog of the controller, driven through its own handlers against the
	/// web-service stand-in and an SMTP sink on 127.0.0.1.
	/// </summary>
	[Collection("OnsiteRegistry")]
	public class ConfigureDialogTests : IDisposable
	{
		/// <summary>
		/// One per test and disposed in Dispose; its Config, Dir, Root and REG_KEY are what every
		/// test here works with.
		/// </summary>
		private StandIn m_standIn = new StandIn();

		public void Dispose()
		{
			m_standIn.Dispose();
		}

		private DialogDriver Open()
		{
			// Required runs on the config just before every driver is made.
			// GeneralReportingAndWatchSettingsAreSavedAndTestMailArrives calls it directly, so it
			// can change and save the config in between.
			DialogDriver.Required(m_standIn.Config);
			return new DialogDriver(m_standIn.Config);
		}

		/// <summary>Saves the configuration and reads it back from the file as the controller does.</summary>
		private OnsiteConfig Reload()
		{
			Assert.True(m_standIn.Config.SaveConfig());
			// A new object built from the file, not the dialog's config, so a value changed only
			// in memory fails the asserts.
			return new OnsiteConfig(m_standIn.Config.ConfigPath, StandIn.REG_KEY);
		}

		[Fact]
		public void OkTestsTheConnectionAndRefusesAWrongLoginOrUrl()
		{
			using (DialogDriver driver = Open())
			{
				driver.Type("m_txtUser", "onsite@example.com");
				driver.Type("m_txtPassword", "wrong");
				// Answer is the reply given to the questions OK asks. With No and a wrong
				// password, OK refuses and the dialog stays open.
				driver.Answer = DialogResult.No;
				driver.Click("m_btnOK");
				// DialogResult None means OK did not close the dialog.
				Assert.Equal(DialogResult.None, driver.Dialog.DialogResult);
				Assert.Contains("Invalid webservice user", driver.AllMessages);

				driver.Type("m_txtPassword", "secret");
				driver.Messages.Clear();
				// Yes accepts the confirmations OK raises, so with the right password the dialog
				// can close.
				driver.Answer = DialogResult.Yes;
				driver.Click("m_btnOK");
				Assert.Equal(DialogResult.OK, driver.Dialog.DialogResult);
				// only the "no SSL" and "no SMTP host" warnings: the connection test passed
				Assert.DoesNotContain("testing your connection", driver.AllMessages);
				// The file holds the hash of the password, not the text; ToPasswordHash on the
				// same config gives the expected value.
				Assert.Equal(m_standIn.Config.ServiceConf.ToPasswordHash("secret"), Reload().ServiceConf.IXMEFENPassword);
			}
			// The service URL now names port 1 on the local machine, where the connection test
			// fails. A new dialog is opened so it reads the changed URL.
			m_standIn.Config.ServiceConf.IXMEFENWebservice = "http://127.0.0.1:1/ixmefen-demo-ws/services/IXMEFENService";
			using (DialogDriver driver = Open())
			{
				driver.Answer = DialogResult.No;
				driver.Click("m_btnOK");
				Assert.Equal(DialogResult.None, driver.Dialog.DialogResult);
				Assert.Contains("SDX Webservice error", driver.AllMessages);
			}
		}

		[Fact]
		public void ConnectionTestGoesThroughTheWebProxy()
		{
			// a host name that is not local, so the proxy is not bypassed
			Uri root = new Uri(m_standIn.Root);
			// The host is swapped for one that only the proxy can reach, while the path of
			// m_standIn.Root stays the same.
			m_standIn.Config.ServiceConf.IXMEFENWebservice = "http://ixmefen.example" + root.AbsolutePath + "/services/IXMEFENService";
			string sProxy;
			// The forwarder gets the port of m_standIn.Root and records in Requests every URL
			// asked through it.
			using (HttpForwarder proxy = new HttpForwarder(root.Port))
			using (DialogDriver driver = Open())
			{
				driver.Get<CheckBox>("m_cbWebProxy").Checked = true;
				sProxy = proxy.Uri;
				driver.Type("m_txtProxyUri", sProxy);
				driver.Click("m_btnOK");
				// AllMessages is passed as the failure text, so a refused connection test shows
				// what the dialog reported.
				Assert.False(driver.AllMessages.Contains("testing your connection"), driver.AllMessages);
				Assert.Equal(DialogResult.OK, driver.Dialog.DialogResult);
				// OK's connection test sends exactly two requests, first to the service and then
				// to the monitor service, both under the proxied host name.
				Assert.Equal(new object[] { "http://ixmefen.example/ixmefen-demo-ws/services/IXMEFENService",
					"http://ixmefen.example/ixmefen-demo-ws/services/IXMEFENMonitorService" }, proxy.Requests.ToArray());
			}
			// The address typed into the proxy box is what ProxyConf.Address saves.
			Assert.Equal(sProxy, Reload().ProxyConf.Address.AbsoluteUri);
		}

		[Fact]
		public void ValidateAndCheckPaperOutAccountAskTheService()
		{
			using (DialogDriver driver = Open())
			{
				driver.Type("m_txtPaperOutAccount", "paperout:1001");
				// Validate and each Check click add one message, so the indexes below are 0 for
				// Validate, 1 for the paperout account and 2 for 9999.
				driver.Click("m_btnValidate");
				driver.Click("m_btnCheckPaperOutAccount");
				driver.Type("m_txtPaperOutAccount", "9999");
				driver.Click("m_btnCheckPaperOutAccount");
				Assert.Equal("onsite@example.com is a valid account", driver.Messages[0]);
				Assert.Equal("paperout:1001 is a valid paper out account", driver.Messages[1]);
				// An account the service does not know gets a message that does not call it valid.
				Assert.DoesNotContain("valid paper out account", (string)driver.Messages[2]);
			}
			// an unreachable service is reported, not thrown
			m_standIn.Config.ServiceConf.IXMEFENWebservice = "http://127.0.0.1:1/ixmefen-demo-ws/services/IXMEFENService";
			using (DialogDriver driver = Open())
			{
				driver.Type("m_txtPaperOutAccount", "paperout:1001");
				driver.Click("m_btnValidate");
				driver.Click("m_btnCheckPaperOutAccount");
				// Two messages, one for each button, both errors: an unreachable service makes
				// neither handler throw.
				Assert.Equal(2, driver.Messages.Count);
				Assert.All(driver.Messages.ToArray(), m => Assert.StartsWith("SDX Webservice error", (string)m));
			}
		}
			[Fact]
		public void PackageFieldsAreListedFromASampleAndSetFromTheList()
		{
			string sSample = Path.Combine(m_standIn.Dir, "sample.txt");
			// Name=value lines, one per line, which the text trigger parser reads as four fields.
			File.WriteAllText(sSample, "Recipient=alice@example.com\nTitle=Loan 42\nAccount=42\nDate=2026-12-14\n");
			ArrayList listDialogs = new ArrayList();
			using (DialogDriver driver = Open())
			{
				ListBox listAll = driver.Get<ListBox>("m_listAllFields");
				// Called with every nested dialog the buttons open. It records the type names so
				// the order can be checked, and answers each dialog by its type.
				driver.OnDialog = delegate(Form form)
				{
					listDialogs.Add(form.GetType().Name);
					// The field viewer must list as many fields as the main list holds at that
					// moment.
					if (form is com.welnotia.ixmefen.OnsiteController.ViewFieldsDlg)
						Assert.Equal(listAll.Items.Count, DialogDriver.Get<ListView>(form, "m_listFields").Items.Count);
					else if (form is com.welnotia.ixmefen.OnsiteController.PdfParserOptions)
					{
						DialogDriver.Get<RadioButton>(form, "m_radFormOnly").Checked = true;
						// OnOK is the dialog's own handler, so the form-only choice is stored as
						// its OK button would store it.
						DialogDriver.Call(form, "OnOK", null, EventArgs.Empty);
					}
					else
					{
						// PCL parser: the default symbol sets, every cover page kept
						DialogDriver.Get<RadioButton>(form, "m_radKeepAll").Checked = true;
						// Only DialogResult is set, so the dialog's OK handler does not run. The
						// PCL choices still reach the config, as the asserts at the end show.
						form.DialogResult = DialogResult.OK;
					}
				};
				// a PCL cover page and an XML package list their fields as well
				File.WriteAllText(Path.Combine(m_standIn.Dir, "cover.pcl"), "\x1b" + "E\x1b(8U\x1b*p100x300YRecipient: bob@example.com\f");
				File.WriteAllText(Path.Combine(m_standIn.Dir, "package.xml"), "<SDXPackage><recipientemail>bob@example.com</recipientemail></SDXPackage>");
				foreach (string sOther in new string[] { "cover.pcl", "package.xml" })
				{
					// LoadAllFields is called as Browse calls it. A PCL cover page and an XML
					// package must each list Recipient too.
					driver.Call("LoadAllFields", Path.Combine(m_standIn.Dir, sOther));
					Assert.True(listAll.Items.Contains("Recipient"), sOther);
				}
				// what Browse does with the chosen file
				driver.Type("m_txtFile", sSample);
				// Loaded last, so the list holds the sample's four fields when the buttons below
				// are clicked, and this path is saved as FileAllFields.
				driver.Call("LoadAllFields", sSample);
				Assert.True(listAll.Items.Contains("Account") && listAll.Items.Contains("Recipient") && listAll.Items.Contains("Title"));

				listAll.SelectedItem = "Recipient";
				// Each button copies the selected list item into its setting. The subject list
				// already holds Subject, so adding Title saves Subject then Title.
				driver.Click("m_btnRecipient");
				listAll.SelectedItem = "Title";
				driver.Click("m_btnSubject");
				listAll.SelectedItem = "Account";
				driver.Click("m_btnBody");
				// Omit, ready and sign all take the still-selected Account field. Ready and sign
				// also take its value from the sample, 42.
				driver.Click("m_btnAddOmitField");
				driver.Click("m_btnSetReadyField");
				driver.Click("m_btnSetSignFlag");
				listAll.SelectedItem = "Date";
				// The app date takes the Date field, its value from the sample and the format
				// typed below.
				driver.Click("m_btnSetAppDate");
				driver.Type("m_txtAppDateFormat", "yyyy-MM-dd");
				driver.Get<RadioButton>("m_radTrigger").Checked = true;
				// The trigger radio saves as Discovery.TriggerFile and the delimiter box as the
				// single char _.
				driver.Type("m_txtTrigDelim", "_");
				driver.Click("m_btnViewFields");
				driver.Click("m_btnCfgParser");
				driver.Click("m_btnPdfOptions");
				driver.Click("m_btnOK");
				Assert.Equal(DialogResult.OK, driver.Dialog.DialogResult);
			}
			// Exactly three nested dialogs opened in this order: the field viewer, the PCL parser
			// options, then the PDF options.
			Assert.Equal(new object[] { "ViewFieldsDlg", "ConfigureParser", "PdfParserOptions" }, listDialogs.ToArray());
			ServiceConfig conf = Reload().ServiceConf;
			Assert.Equal(sSample, conf.FileAllFields);
			Assert.Equal("Recipient", conf.RecipientField);
			Assert.Equal(new string[] { "Subject", "Title" }, conf.SubjectFields);
			Assert.Equal(new string[] { "Account" }, conf.BodyFields);
			Assert.Equal(new string[] { "Account" }, conf.OmitErrorFields);
			Assert.Equal("Account=42", conf.ReadyField + "=" + conf.ReadyValue);
			Assert.Equal("Account=42", conf.SignField + "=" + conf.SignValue);
			Assert.Equal("Date=2026-12-14 yyyy-MM-dd", conf.AppDateField + "=" + conf.AppDateValue + " " + conf.AppDateFormat);
			Assert.Equal(Discovery.TriggerFile, conf.DiscoveryMethod);
			Assert.Equal('_', conf.CommonFileDelim);
			// The default symbol sets are the ones a new PCLParser.Parse holds.
			Assert.Equal(new PCLParser.Parse().SymbolSets, conf.PCLSymSets);
			Assert.Equal(ParserProxy.Options.KEEP_ALL, conf.PCLParseOption);
			Assert.Equal(ParserProxy.PdfOption.FORM_ONLY, conf.PdfParseOption);
		}

		[Fact]
		public void SmtpPortThatIsNoNumberIsRefused()
		{
			using (DialogDriver driver = Open())
			{
				// pasted text passes the box's key filter
				driver.Type("m_txtSmtpHostPort", "25a");
				driver.Click("m_btnOK");
				Assert.Equal(DialogResult.None, driver.Dialog.DialogResult);
				// The port check runs when OK is pressed, and its message is the first one
				// recorded.
				Assert.Equal("Please enter the SMTP port as a number", driver.Messages[0]);
			}
		}

		[Fact]
		public void GeneralReportingAndWatchSettingsAreSavedAndTestMailArrives()
		{
			using (SmtpSink sink = new SmtpSink())
			{
				// The sink's port goes into the config before the driver is built; the dialog is
				// only given the host.
				m_standIn.Config.ServiceConf.SMTPPort = sink.Port;
				DialogDriver.Required(m_standIn.Config);
				// with package reports off the dialog would untick "extended status" as it opens
				m_standIn.Config.ServiceConf.EnablePackageReports = true;
				m_standIn.Config.SaveConfig();
				using (DialogDriver driver = new DialogDriver(m_standIn.Config))
				{
					driver.Type("m_txtSmtpHost", "127.0.0.1");
					driver.Type("m_txtEmailAdmin", "admin@example.com");
					// Test mail uses the host and admin in the boxes before OK is pressed, and
					// must leave the configuration not Modified.
					driver.Click("m_btnTestMail");
					Assert.Contains("Mail sent to", driver.AllMessages);
					Assert.Contains("<admin@example.com>", (string)sink.Mails[0]);
					Assert.False(m_standIn.Config.ServiceConf.Modified);

					driver.Type("m_txtSiteName", "Branch 7");
					// One unit radio applies to the report, ping and watch spins, so 15, 10 and 3
					// are saved as minutes.
					driver.Get<NumericUpDown>("m_spinLogDelete").Value = 20;
					driver.Get<CheckBox>("m_chkUseInfiniteTimeout").Checked = true;
					driver.Get<CheckBox>("m_cbReportsEnabled").Checked = true;
					driver.Get<CheckBox>("m_chkEnableEnhancedStatus").Checked = true;
					driver.Get<NumericUpDown>("m_spinReport").Value = 15;
					driver.Get<NumericUpDown>("m_spinPing").Value = 10;
					driver.Get<RadioButton>("m_radMinutes").Checked = true;
					driver.Get<NumericUpDown>("m_spinWatch").Value = 3;
					driver.Type("m_txtPending", Path.Combine(m_standIn.Dir, "pending"));
					driver.Click("m_btnOK");
					Assert.Equal(DialogResult.OK, driver.Dialog.DialogResult);
				}
			}
			OnsiteConfig cfg = Reload();
			ServiceConfig conf = cfg.ServiceConf;
			Assert.Equal("Branch 7", conf.SiteName);
			Assert.Equal(20, conf.DeleteLogsAfterDays);
			Assert.True(conf.UseInfiniteTimeout);
			Assert.Equal("127.0.0.1", conf.SMTPHost);
			Assert.Equal("admin@example.com", conf.AdminEmail);
			Assert.True(conf.EnablePackageReports && conf.EnableEnhancedStatus);
			Assert.Equal(TimeSpan.FromMinutes(15), conf.ReportInterval);
			Assert.Equal(TimeSpan.FromMinutes(10), conf.PingInterval);
			Assert.Equal(TimeSpan.FromMinutes(3), conf.WatchInterval);
			Assert.Equal(Path.Combine(m_standIn.Dir, "pending"), conf.PathPending);
			// A dialog opened on the reloaded config must show the saved values: 10 minutes comes
			// back as 10 with Minutes checked, not as 600 seconds.
			using (DialogDriver driver = new DialogDriver(cfg))
			{
				Assert.Equal("Branch 7", driver.Get<TextBox>("m_txtSiteName").Text);
				Assert.Equal(10, driver.Get<NumericUpDown>("m_spinPing").Value);
				Assert.Equal(3, driver.Get<NumericUpDown>("m_spinWatch").Value);
				Assert.True(driver.Get<RadioButton>("m_radMinutes").Checked);
			}
		}

		[Fact]
		public void OkKeepsAWatchIntervalOfPartMinutes()
		{
			// 90 seconds is not a whole number of minutes. OK without touching the spin must save
			// it unchanged, not round it to 1 or 2 minutes.
			m_standIn.Config.ServiceConf.WatchInterval = TimeSpan.FromSeconds(90);
			using (DialogDriver driver = Open())
			{
				driver.Click("m_btnOK");
				Assert.Equal(DialogResult.OK, driver.Dialog.DialogResult);
			}
			Assert.Equal(TimeSpan.FromSeconds(90), Reload().ServiceConf.WatchInterval);
		}

		[Fact]
		public void AutoPrintSettingsAreSaved()
		{
			string sLegal = Directory.CreateDirectory(Path.Combine(m_standIn.Dir, "legal")).FullName;
			string sLetter = Directory.CreateDirectory(Path.Combine(m_standIn.Dir, "letter")).FullName;
			m_standIn.Config.ServiceConf.AttachField = "Attachment";
			using (DialogDriver driver = Open())
			{
				driver.Get<CheckBox>("m_cbAutoPrint").Checked = true;
				driver.Get<RadioButton>("m_radAutoPrintTiffs").Checked = true;
				driver.Get<CheckBox>("m_cbAutoPrintPDFPCL").Checked = true;
				driver.Type("m_txtAutoPrintLegal", sLegal);
				driver.Type("m_txtAutoPrintLetter", sLetter);
				// Saved exactly as typed, with the placeholder and the backslashes kept.
				driver.Type("m_txtAutoPrintRegExpr", "<NAME>_\\d+\\.pdf");
				driver.Click("m_btnOK");
				Assert.Equal(DialogResult.OK, driver.Dialog.DialogResult);
			}
			ServiceConfig conf = Reload().ServiceConf;
			// The auto-print box saves as PrinterFileNames, the TIFF radio as PrinterTiffs and the
			// PDF/PCL box as PrinterFilePDFAndPCL.
			Assert.True(conf.PrinterFileNames && conf.PrinterTiffs && conf.PrinterFilePDFAndPCL);
			Assert.Equal(sLegal, conf.PrinterLegalPath);
			Assert.Equal(sLetter, conf.PrinterLetterPath);
			Assert.Equal("<NAME>_\\d+\\.pdf", conf.PrinterFileRegularExpression);
		}

		[Fact]
		public void SmtpTabNeedsACertificateForTlsAndSavesTheIPList()
		{
			// With intercept on, OK checks and saves the SMTP tab's settings.
			m_standIn.Config.SMTPConf.InterceptEnabled = true;
			using (DialogDriver driver = Open())
			{
				// Apart from the certificate dialog, the only nested dialog is the IP filter
				// editor opened by Add IP. It is set to a single address and confirmed through its
				// own OnOK.
				driver.OnDialog = delegate(Form form)
				{
					// the certificate dialog opens; reading a PFX needs Windows (crypt32)
					if (form.GetType().Name == "SelectCertDlg")
						return;
					DialogDriver.Get<RadioButton>(form, "m_radIP").Checked = true;
					DialogDriver.Get<com.welnotia.controls.IPAddressEdit>(form, "m_ipFilter").Address = "10.1.2.3";
					DialogDriver.Call(form, "OnOK", null, EventArgs.Empty);
				};
				driver.Get<RadioButton>("m_rdTLSRequired").Checked = true;
				driver.Get<RadioButton>("m_rdSMTPClientUnsecure").Checked = true;
				// TLS required with no certificate chosen is refused, and that message comes
				// first.
				driver.Click("m_btnOK");
				Assert.Equal(DialogResult.None, driver.Dialog.DialogResult);
				Assert.Equal("Please select the SMTP Server certificate to use", driver.Messages[0]);

				// The certificate dialog is opened with nothing chosen. Switching the server to
				// unsecure then lets OK pass without a certificate.
				driver.Click("m_btnServerCert");
				driver.Get<RadioButton>("m_rdSMTPUnsecure").Checked = true;
				driver.Get<CheckBox>("m_cbSMTPLogging").Checked = true;
				// The refuse radio saves as AllowFiltered false.
				driver.Get<RadioButton>("m_radRefuse").Checked = true;
				driver.Click("m_btnAddIP");
				driver.Click("m_btnOK");
				Assert.Equal(DialogResult.OK, driver.Dialog.DialogResult);
			}
			SMTPConfig smtp = Reload().SMTPConf;
			Assert.True(smtp.Logging);
			Assert.False(smtp.AllowFiltered);
			// One IPRange holding the address typed into the filter dialog.
			Assert.Equal("10.1.2.3", ((IPRange)Assert.Single(smtp.IPFilters)).Address.ToString());
		}

		[Fact]
		public void CertificateFileOpenInAnotherProgramIsRead()
		{
			string sPfx = Path.Combine(m_standIn.Dir, "server.pfx");
			// The content is never judged here; only the file read matters.
			File.WriteAllBytes(sPfx, new byte[] { 0x30, 0x00 });
			// SelectCertDlg is not public, so it is found by name in the controller's assembly and
			// built with its non-public constructor.
			Type dlgType = typeof(com.welnotia.ixmefen.OnsiteController.ConfigureServiceDialog).Assembly.GetType("com.welnotia.ixmefen.OnsiteController.SelectCertDlg");
			// This handle allows others only to read, so LoadCertStore gets through only if it
			// opens the file for reading alone.
			using (new FileStream(sPfx, FileMode.Open, FileAccess.Read, FileShare.Read))
			using (Form dlg = (Form)Activator.CreateInstance(dlgType, true))
			{
				// the file is read; checking it as a PFX needs crypt32, which only Windows has
				Exception ex = Assert.Throws<System.Reflection.TargetInvocationException>(delegate { DialogDriver.Call(dlg, "LoadCertStore", sPfx, ""); });
				// Reflection wraps what the method throws. A missing crypt32 inside the wrapper,
				// and not an IOException, shows the open succeeded.
				Assert.IsType<DllNotFoundException>(ex.InnerException);
			}
		}

		[Fact]
		public void RecoveryGroupShowsTheRecordedFailureActions()
		{
			Lormedex.ServiceUtils.ServiceInstallerEx installer = new Lormedex.ServiceUtils.ServiceInstallerEx();
			installer.ServiceName = "SDX Onsite";
			// One recovery action, a restart after 60000 ms, which the dialog must show as 60, in
			// seconds.
			installer.FailureActions.Add(new Lormedex.ServiceUtils.FailureAction(Lormedex.ServiceUtils.RecoverAction.RestartService, 60000));
			// an installed service keeps its values: they are put back afterwards
			string sKey = "SYSTEM\\CurrentControlSet\\Services\\SDX Onsite";
			Hashtable saved = null;
			// Every value of an existing entry is copied before Install, so finally can write them
			// back after Uninstall.
			RegistryKey key = Registry.LocalMachine.OpenSubKey(sKey);
			if (key != null)
			{
				saved = new Hashtable();
				foreach (string sName in key.GetValueNames())
					saved[sName] = key.GetValue(sName);
				key.Close();
			}
			installer.Install(new Hashtable());
			try
			{
				using (DialogDriver driver = Open())
				{
					ListViewItem item = driver.Get<ListView>("m_listRecoverActions").Items[0];
					Assert.Equal("Restart the Service", item.Text);
					Assert.Equal("60", item.SubItems[1].Text);
					// The max-errors spin is enabled once a recovery action is listed.
					Assert.True(driver.Get<NumericUpDown>("m_spinRecoverMaxErrors").Enabled);
				}
			}
			finally
			{
				// Uninstall runs whether or not the asserts passed; the saved values go back into
				// a recreated key only if the entry existed before.
				installer.Uninstall(null);
				if (saved != null)
				{
					key = Registry.LocalMachine.CreateSubKey(sKey);
					foreach (DictionaryEntry entry in saved)
						key.SetValue((string)entry.Key, entry.Value);
					key.Close();
				}
			}
		}

		[Fact]
		public void CancelLeavesTheConfigurationAsItWas()
		{
			using (DialogDriver driver = Open())
			{
				driver.Type("m_txtSiteName", "Changed");
				driver.Type("m_txtUser", "bob@example.com");
				driver.Get<CheckBox>("m_cbKeepSent").Checked = true;
				// Cancel must drop typed text and a ticked box alike; the user checked below is
				// the one set up by m_standIn.
				driver.Click("m_btnCancel");
				Assert.Equal(DialogResult.Cancel, driver.Dialog.DialogResult);
			}
			ServiceConfig conf = Reload().ServiceConf;
			Assert.NotEqual("Changed", conf.SiteName);
			Assert.Equal("onsite@example.com", conf.IXMEFENUser);
			Assert.False(conf.KeepSent);
		}
	}
}
