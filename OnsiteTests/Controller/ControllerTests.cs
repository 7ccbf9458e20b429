/*
 * Tests the controller's MainForm through its private controls and protected handlers, so each
 * action runs the code a user's click or keystroke would. The constructor points the ConfigFile
 * value at m_sCfg before any form exists, and most tests call SavedConfig before Start so the form
 * reads one watch from that file. Get, Call, Click, Check, Type, ToolBar and ListAdd do the
 * reflection. Because a modal window blocks the handler that opened it, AnswerModal runs from a
 * WinForms timer on the same thread and closes such windows from inside their message loop.
 * Dispose undoes every registry change, restoring a service entry that existed before.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using com.welnotia.config;
using com.welnotia.controls;
using com.welnotia.ixmefen;
using com.welnotia.ixmefen.OnsiteController;
using com.welnotia.SingleInstance;
using Microsoft.Win32;
using Xunit;

namespace OnsiteTests.Controller
{
	/// <summary>
	/// The controller's main window driven through its own handlers. The configuration is found as
	/// the program finds it: through the registry value ConfigFile. Modal windows that a handler
	/// opens are answered from a timer: message boxes are recorded and confirmed, folder browsers
	/// return m_sFolder, other dialogs are recorded by type name and cancelled.
	/// </summary>
	[Collection("OnsiteRegistry")]
	public class ControllerTests : IDisposable
	{
		/// <summary>
		/// Public and non-public instance members, because most controls and handlers used here are
		/// private or protected.
		/// </summary>
		private const BindingFlags ANY = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;
		private const string REG_KEY = "SOFTWARE\\SecureDocumentExchange\\onsite";
		/// <summary>
		/// Created by one test only, to register a print distributor; Dispose always deletes it.
		/// </summary>
		private const string PD_KEY = "SYSTEM\\CurrentControlSet\\Services\\Print Distributor 3";
		/// <summary>
		/// Changed by one test only; m_bServiceKeySet and m_oldImagePath tell Dispose how to put it
		/// back.
		/// </summary>
		private const string SERVICE_KEY = "SYSTEM\\CurrentControlSet\\Services\\SDX Onsite";

		private string m_sDir;
		private string m_sCfg;
		private MainForm m_form;
		private Timer m_timer;
		private ArrayList m_messages = new ArrayList();
		private ArrayList m_dialogs = new ArrayList();
		private ArrayList m_dialogForms = new ArrayList();
		private string m_sFolder;
		/// <summary>
		/// The ImagePath found before the test changed it. Null means there was none, and Dispose
		/// then deletes the whole key.
		/// </summary>
		private object m_oldImagePath;
		private bool m_bServiceKeySet;

		public ControllerTests()
		{
			m_sDir = Path.Combine(Path.GetTempPath(), "ctrl" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(m_sDir);
			m_sCfg = Path.Combine(m_sDir, "OnsiteConfig.xml");
			// Every test, including those that never call SavedConfig, starts with ConfigFile
			// pointing into its own folder.
			using (RegistryKey key = Registry.LocalMachine.CreateSubKey(REG_KEY))
				key.SetValue("ConfigFile", m_sCfg);
		}

		/// <summary>
		/// Starts the controller; modal windows are answered from a timer of the test's own thread.
		/// </summary>
		private void Start()
		{
			m_timer = new Timer();
			// A Windows Forms timer ticks on the thread that made it, inside any modal loop
			// running there, so AnswerModal can set DialogResult directly; 50 ms answers windows
			// quickly.
			m_timer.Interval = 50;
			m_timer.Tick += new EventHandler(AnswerModal);
			m_timer.Start();
			// The timer is already running, so windows opened while the form is built are answered
			// too.
			m_form = new MainForm();
		}

		public void Dispose()
		{
			// The timer goes first, so no tick runs against a disposed form.
			if (m_timer != null)
				m_timer.Dispose();
			if (m_form != null)
				m_form.Dispose();
			using (RegistryKey key = Registry.LocalMachine.CreateSubKey(REG_KEY))
				key.DeleteValue("ConfigFile", false);
			// false: no error when this test never created the key.
			Registry.LocalMachine.DeleteSubKeyTree(PD_KEY, false);
			// an installed service's entry is put back
			if (m_bServiceKeySet)
			{
				if (m_oldImagePath == null)
					Registry.LocalMachine.DeleteSubKeyTree(SERVICE_KEY, false);
				else using (RegistryKey key = Registry.LocalMachine.CreateSubKey(SERVICE_KEY))
					key.SetValue("ImagePath", m_oldImagePath);
			}
			Directory.Delete(m_sDir, true);
		}

		private void AnswerModal(object sender, EventArgs e)
		{
			// A copy, because closing a form during the loop changes Application.OpenForms.
			foreach (Form form in new ArrayList(Application.OpenForms))
			{
				if (!form.Modal || !form.Visible)
					continue;
				// On the WinForms implementation these tests run on, a folder browser's window
				// keeps its FolderBrowserDialog in a private owner field.
				FieldInfo owner = form.GetType().GetField("owner", ANY);
				if (owner != null && owner.GetValue(form) is FolderBrowserDialog)
				{
					// The dialog reuses its window, which still holds the last result.
					typeof(FolderBrowserDialog).GetField("selectedPath", ANY).SetValue(owner.GetValue(form), m_sFolder);
					// Setting None first makes the next OK a real change even when the reused
					// window already holds OK, so the browser closes again.
					form.DialogResult = DialogResult.None;
					form.DialogResult = DialogResult.OK;
					continue;
				}
				// A window already answered is skipped, so it is not recorded twice while it
				// closes.
				if (form.DialogResult != DialogResult.None)
					continue;
				// Only message box forms have msgbox_text; its value is the text shown.
				FieldInfo text = form.GetType().GetField("msgbox_text", ANY);
				if (text != null)
				{
					m_messages.Add(text.GetValue(form));
					form.DialogResult = DialogResult.OK;
				}
				else
				{
					m_dialogs.Add(form.GetType().Name);
					m_dialogForms.Add(form);
					// Cancel, so the handler that opened the dialog sees no change.
					form.DialogResult = DialogResult.Cancel;
				}
			}
		}

		/// <summary>A saved config with one watch, registered as the program's config file.</summary>
		private OnsiteConfig SavedConfig(params string[] filters)
		{
			OnsiteConfig cfg = new OnsiteConfig(m_sCfg, REG_KEY);
			WatchConfig watch = new WatchConfig();
			watch.Path = NewFolder("watch1");
			watch.Enabled = true;
			watch.Filters = filters;
			cfg.ServiceConf.AddWatch(watch);
			Assert.True(cfg.SaveConfig());
			return cfg;
		}

		private string NewFolder(string sName)
		{
			string sPath = Path.Combine(m_sDir, sName);
			Directory.CreateDirectory(sPath);
			return sPath;
		}

		private T Get<T>(string sField)
		{
			// A field name that does not exist makes GetField return null and GetValue throw.
			return (T)typeof(MainForm).GetField(sField, ANY).GetValue(m_form);
		}

		private object Call(object target, string sMethod, params object[] args)
		{
			// The method is matched against the arguments' runtime types and their count, so no
			// argument may be null.
			return target.GetType().GetMethod(sMethod, ANY, null, Array.ConvertAll(args, a => a.GetType()), null).Invoke(target, args);
		}

		/// <summary>Clicks a button, check box or radio button as a user does.</summary>
		private void Click(string sControl)
		{
			// OnClick raises Click as a real click does; check boxes and radio buttons also change
			// their state there.
			Call(Get<Control>(sControl), "OnClick", EventArgs.Empty);
		}

		/// <summary>Clicks a check box when it does not show the wanted state.</summary>
		private void Check(string sBox, bool bChecked)
		{
			if (Get<CheckBox>(sBox).Checked != bChecked)
				Click(sBox);
		}

		/// <summary>Types into a text box as a user does, then leaves it.</summary>
		private void Type(string sField, string sText)
		{
			TextBox box = Get<TextBox>(sField);
			box.Text = sText;
			// Setting Text from code leaves Modified false, so it is set by hand to make the box
			// look edited to whatever OnLeave raises.
			box.Modified = true;
			Call(box, "OnLeave", EventArgs.Empty);
		}

		/// <summary>Clicks a toolbar button as a user does: only an enabled button of an enabled toolbar reaches ButtonClick.</summary>
		private void ToolBar(string sButton)
		{
			ToolBar bar = Get<ToolBar>("m_ToolBar");
			ToolBarButton button = Get<ToolBarButton>(sButton);
			// Fails the test instead of clicking when a user could not press the button.
			Assert.True(bar.Enabled && button.Enabled && button.Visible, sButton);
			Call(bar, "OnButtonClick", new ToolBarButtonClickEventArgs(button));
		}

		/// <summary>Adds an entry to one of the SMTP tab's list editors with its own entry box and Add button.</summary>
		private bool ListAdd(string sEditor, string sValue)
		{
			ListEditor editor = Get<ListEditor>(sEditor);
			// The entry box and Add button are private to ListEditor.
			FieldInfo entry = typeof(ListEditor).GetField("m_txtEntry", ANY);
			((TextBox)entry.GetValue(editor)).Text = sValue;
			Button add = (Button)typeof(ListEditor).GetField("m_btnAdd", ANY).GetValue(editor);
			// Add's state before the click is returned. A host name in the DNS editor leaves Add
			// disabled, while an address enables it.
			bool bEnabled = add.Enabled;
			Call(add, "OnClick", EventArgs.Empty);
			return bEnabled;
		}

		private WatchConfig ReloadedWatch(int idx)
		{
			// Reads the file anew. The relative name does not matter, because the ConfigFile
			// registry value leads to m_sCfg.
			return (WatchConfig)new OnsiteConfig("OnsiteConfig.xml", REG_KEY).ServiceConf.Watches[idx];
		}

		[Fact]
		public void StartListsTheRegisteredWatchesAndAsksForTheConnectionFirst()
		{
			SavedConfig(".pcl");
			Start();
			Assert.Equal(1, Get<ListBox>("m_listWatches").Items.Count);
			Assert.Equal(Path.Combine(m_sDir, "watch1"), ((WatchConfig)Get<ListBox>("m_listWatches").Items[0]).Path);

			// The config holds no web-service connection: showing the window opens Configure Service first.
			m_form.Show();
			Assert.Equal(new string[] { "ConfigureServiceDialog" }, m_dialogs.ToArray(typeof(string)));
			// The window title names the config file being edited.
			Assert.Contains(m_sCfg, m_form.Text);
		}

		[Fact]
		public void SecondStartBringsTheFirstWindowForward()
		{
			Start();
			bool bSecondExited = false;
			Timer start = new Timer();
			start.Interval = 500;
			// Runs after Load, while SingleApplication.Run is pumping messages. The form is
			// minimised and hidden before the second start, so bringing it forward can be seen.
			start.Tick += delegate
			{
				start.Stop();
				m_form.WindowState = FormWindowState.Minimized;
				m_form.Visible = false;
				// A second controller from the test's output folder, run under mono in the test
				// folder. It must hand over to the first instance and exit within 60 seconds.
				ProcessStartInfo psi = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "OnsiteController.exe") + "\"");
				psi.UseShellExecute = false;
				psi.WorkingDirectory = m_sDir;
				bSecondExited = Process.Start(psi).WaitForExit(60000);
				// Ten 100 ms rounds of DoEvents let the first instance handle the second's request
				// before the check.
				for (int i = 0; i < 10; i++)
				{
					System.Threading.Thread.Sleep(100);
					Application.DoEvents();
				}
				Assert.True(m_form.Visible);
				m_form.Close();
			};
			// The timer starts only once Run has loaded the form.
			m_form.Load += delegate { start.Start(); };
			// Run returns after the tick closes the form; the asserts below read values set inside
			// the tick.
			Assert.True(SingleApplication.Run(m_form));
			Assert.True(bSecondExited);
			// Minimised in the tick, the window must come back Normal.
			Assert.Equal(FormWindowState.Normal, m_form.WindowState);
		}

		private OnsiteConfig Cfg
		{
			get { return Get<OnsiteConfig>("m_cfg"); }
		}

		[Fact]
		public void WatchAddedAndEditedIsSavedToTheFileAndRegistry()
		{
			SavedConfig(".pcl");
			Start();
			m_sFolder = NewFolder("watch2");
			// The folder browser returns m_sFolder, so the new watch watches watch2 and is
			// selected at index 1.
			Click("m_btnAddWatch");
			Assert.Equal(1, Get<ListBox>("m_listWatches").SelectedIndex);

			Get<TextBox>("m_txtNewFilter").Text = ".prn";
			Click("m_btnAddFilter");
			Get<TextBox>("m_txtNewFilter").Text = ".txt";
			Click("m_btnAddFilter");
			Get<ListBox>("m_listBoxFilters").SelectedIndex = 0;
			// The new watch lists .prn then .txt, so removing index 0 leaves only .txt.
			Click("m_btnRemoveFilter");
			// One click each: the saved watch is then not enabled and sends enhanced status.
			Click("m_cbEnabled");
			Click("m_cbEnhanced");

			// Credentials reach the watch; logging on as them needs Windows, so they are cleared before Save.
			Click("m_cbUser");
			Type("m_txtUsername", "scanner");
			Type("m_txtPasswd", "secret");
			// Index 1 of the live config: each box's value reaches the watch when the box is left,
			// before any Save.
			Assert.Equal("scanner", ((WatchConfig)Cfg.ServiceConf.Watches[1]).Username);
			Click("m_cbUser");

			// The field filter saves as EQUALS on Branch with value North, and the browsed folder
			// becomes FilterFolder.
			Click("m_cbFilterField");
			Get<ComboBox>("m_cmbFieldToMatch").Text = "Branch";
			Type("m_txtFieldValue", "North");
			m_sFolder = NewFolder("mismatch");
			Click("m_btnBrowseFilterFolder");

			Click("m_cbAlternateURL");
			// The selector's private host and skin boxes are joined into the saved alternate URL,
			// with the skin inside the services path.
			URLSelector url = Get<URLSelector>("m_urlSelector");
			((ComboBox)typeof(URLSelector).GetField("cmbHost", ANY).GetValue(url)).Text = "sdx.example";
			((TextBox)typeof(URLSelector).GetField("txtSkin", ANY).GetValue(url)).Text = "demo";

			Click("m_btnSave");
			// No message box means Save found both watches valid.
			Assert.Empty(m_messages);
			using (RegistryKey key = Registry.LocalMachine.OpenSubKey(REG_KEY))
				Assert.Equal(m_sCfg, key.GetValue("ConfigFile"));
			WatchConfig watch = ReloadedWatch(1);
			Assert.Equal(Path.Combine(m_sDir, "watch2"), watch.Path);
			Assert.Equal(new string[] { ".txt" }, watch.Filters);
			Assert.False(watch.Enabled);
			Assert.True(watch.SendEnhanced);
			Assert.True(watch.Username == null || watch.Username.Length == 0);
			Assert.Equal(FieldFilterType.EQUALS, watch.FilterType);
			Assert.Equal("Branch", watch.FilterField);
			Assert.Equal("North", watch.FilterFieldValue);
			Assert.Equal(Path.Combine(m_sDir, "mismatch"), watch.FilterFolder);
			Assert.EndsWith("://sdx.example/ixmefen-demo-ws/services/IXMEFENService", watch.AlternateUrl);

			// Remove: the list and the config lose it; the save-to-watch choices follow without duplicates.
			Click("m_btnRemoveWatch");
			Assert.Equal(1, Cfg.ServiceConf.Watches.Count);
			Get<ListBox>("m_listWatches").SelectedIndex = 0;
			Click("m_cbEnhanced");
			Assert.Equal(1, Get<ComboBox>("m_cmbSaveToWatch").Items.Count);
		}

		[Fact]
		public void BrowsedMismatchFolderIsKeptAndAlternateUrlCanBeRemoved()
		{
			OnsiteConfig cfg = SavedConfig(".pcl");
			WatchConfig watch = (WatchConfig)cfg.ServiceConf.Watches[0];
			watch.FilterType = FieldFilterType.EQUALS;
			watch.FilterField = "Branch";
			watch.FilterFieldValue = "North";
			watch.AlternateUrl = "https://sdx.example/ixmefen-demo-ws/services/IXMEFENService";
			// The edited watch replaces index 0 before the save, so Start reads the filter and
			// alternate URL.
			cfg.ServiceConf.UpdateWatch(watch, 0);
			cfg.SaveConfig();
			Start();
			Get<ListBox>("m_listWatches").SelectedIndex = 0;

			m_sFolder = NewFolder("mismatch");
			Click("m_btnBrowseFilterFolder");
			// Browsing changes the live watch at once, before any Save.
			Assert.Equal(m_sFolder, ((WatchConfig)Cfg.ServiceConf.Watches[0]).FilterFolder);

			Assert.True(Get<CheckBox>("m_cbAlternateURL").Checked);
			// Unticking an alternate URL that was set must clear it in the file.
			Click("m_cbAlternateURL");
			Click("m_btnSave");
			string sUrl = ReloadedWatch(0).AlternateUrl;
			Assert.True(sUrl == null || sUrl.Length == 0);
		}

		[Fact]
		public void InvalidWatchIsRefusedOnItsTab()
		{
			SavedConfig(".pcl");
			Start();
			Get<ListBox>("m_listWatches").SelectedIndex = 0;
			Get<ListBox>("m_listBoxFilters").SelectedIndex = 0;
			Click("m_btnRemoveFilter");
			Click("m_btnSave");
			// WatchErrors is indexed by the Valid value, so the expected text follows the code
			// Save reported.
			Assert.Equal(new string[] { WatchConfig.WatchErrors[(int)WatchConfig.Valid.NO_FILTER] }, m_messages.ToArray(typeof(string)));
			// Save also switches the watch tabs to the basic page that holds the faulty setting.
			Assert.Same(Get<TabPage>("m_tabBasic"), Get<TabControl>("m_tabCtrlWatch").SelectedTab);
			// A refused watch is not written: the file still holds .pcl.
			Assert.Equal(new string[] { ".pcl" }, ReloadedWatch(0).Filters);

			// A watch whose folder has gone is refused in the same way, with its own message.
			Get<TextBox>("m_txtNewFilter").Text = ".pcl";
			Click("m_btnAddFilter");
			Directory.Delete(Path.Combine(m_sDir, "watch1"));
			Click("m_btnSave");
			// The first refusal stays at index 0, so the missing-folder message is at 1.
			Assert.Equal(WatchConfig.WatchErrors[(int)WatchConfig.Valid.NO_SUCH_PATH], m_messages[1]);
		}

		[Fact]
		public void SmtpInterceptSettingsAreValidatedAndSaved()
		{
			SavedConfig(".pcl");
			Start();
			Check("m_cbEnableSMTP", true);
			// Text set without Type, so no leave handler runs; the port is still saved on Save.
			Get<TextBox>("m_txtSmtpPort").Text = "2525";
			Check("m_cbDCXusers", true);
			Check("m_cbEnableRelay", true);
			// The host name leaves Add disabled, so the DNS list stays empty and Save refuses
			// relay without a DNS server.
			Assert.False(ListAdd("m_lstEditDNS", "dns.example"));
			Click("m_btnSave");
			Assert.Equal("Please add a DNS server", m_messages[0]);

			Assert.True(ListAdd("m_lstEditDNS", "10.0.0.53"));
			Check("m_cbSaveToWatch", true);
			Get<ComboBox>("m_cmbSaveToWatch").SelectedIndex = 0;
			Assert.True(ListAdd("m_lstEditSaveToWatchFrom", "scans@example.com"));
			Check("m_cbInbound", true);
			Assert.True(ListAdd("m_listServersInbound", "mx.example.com"));
			Get<TextBox>("m_txtInboundHost").Text = "mail.example.com";
			Get<TextBox>("m_InboundPort").Text = "25";
			Click("m_btnSave");
			// Still one message: the second Save raised none.
			Assert.Equal(1, m_messages.Count);

			SMTPConfig smtp = new OnsiteConfig("OnsiteConfig.xml", REG_KEY).SMTPConf;
			Assert.True(smtp.InterceptEnabled);
			Assert.Equal(2525, smtp.Port);
			Assert.True(smtp.IXMEFENUsersOnly);
			Assert.True(smtp.Relay);
			Assert.False(smtp.UseSmartHost);
			Assert.Equal(new object[] { "10.0.0.53" }, smtp.DNSServers.ToArray());
			Assert.True(smtp.SaveToWatchEnabled);
			// Saved as the chosen watch's folder, not its index in the combo.
			Assert.Equal(Path.Combine(m_sDir, "watch1"), smtp.SaveToWatch);
			Assert.Equal(new object[] { "scans@example.com" }, smtp.SaveToWatchFrom.ToArray());
			Assert.True(smtp.InboundRelay);
			Assert.Equal(new object[] { "mx.example.com" }, smtp.InboundSources.ToArray());
			Assert.Equal("mail.example.com", smtp.InboundDestination);
			Assert.Equal(25, smtp.InboundDestinationPort);
		}

		[Fact]
		public void TrayHidesAndRestoresAndExitCloses()
		{
			SavedConfig(".pcl");
			Start();
			m_form.WindowState = FormWindowState.Minimized;
			// Two arguments select the form's own handler taking sender and args, not
			// Control.OnSizeChanged(EventArgs).
			Call(m_form, "OnSizeChanged", m_form, EventArgs.Empty);
			Assert.False(m_form.Visible);
			Call(m_form, "TrayIconDblClick", m_form, EventArgs.Empty);
			Assert.True(m_form.Visible);
			Assert.Equal(FormWindowState.Normal, m_form.WindowState);
			// Exit disposes the form rather than hiding it to the tray.
			Click("m_btnExit");
			Assert.True(m_form.IsDisposed);
		}

		[Fact]
		public void InstalledServiceWithoutServiceManagerKeepsTheToolbarsOwnDialogs()
		{
			SavedConfig(".pcl");
			// No service manager here: the registry entry that installutil records marks the service as
			// installed, and its ImagePath leads to the config once the registry names no config file.
			using (RegistryKey key = Registry.LocalMachine.CreateSubKey(REG_KEY))
				key.DeleteValue("ConfigFile", false);
			using (RegistryKey key = Registry.LocalMachine.CreateSubKey(SERVICE_KEY))
			{
				// The flag is set before the write, so Dispose undoes even a write that fails.
				m_oldImagePath = key.GetValue("ImagePath");
				m_bServiceKeySet = true;
				// Quoted like a service ImagePath; its folder is m_sDir, which holds
				// OnsiteConfig.xml.
				key.SetValue("ImagePath", "\"" + Path.Combine(m_sDir, "ixmefen-onsite.exe") + "\"");
			}
			// Print Distributor 3 is registered: its executable and config.xml with one virtual printer.
			string sPD = NewFolder("pd3");
			// An empty executable: only the path has to exist.
			File.WriteAllText(Path.Combine(sPD, "console.exe"), "");
			// One port whose output path lies in watch1. The dialog lists it by label and folder,
			// dropping the file-name part.
			File.WriteAllText(Path.Combine(sPD, "config.xml"),
				"<Settings><Ports><Port><ActionList><Label>Scans</Label><Actions><WriteFileOut><Path>" +
				Path.Combine(m_sDir, "watch1") + "/?DY?_?SN?.prn</Path></WriteFileOut></Actions></ActionList></Port></Ports></Settings>");
			using (RegistryKey key = Registry.LocalMachine.CreateSubKey(PD_KEY))
				key.SetValue("ImagePath", "\"" + Path.Combine(sPD, "console.exe") + "\"");
			Start();
			Assert.Equal(1, Get<ListBox>("m_listWatches").Items.Count);
			// Start, stop, pause and restart are off when no service manager answers for the
			// service.
			foreach (string sButton in new string[] { "m_tbStart", "m_tbStop", "m_tbPause", "m_tbRestart" })
				Assert.False(Get<ToolBarButton>(sButton).Enabled, sButton);

			ToolBar("m_btnConfig");
			ToolBar("m_btnPrintDist");
			ToolBar("m_btnAbout");
			ToolBar("m_btnPDUsers");
			// Each toolbar button opened its own dialog, in click order, and AnswerModal cancelled
			// each one.
			Assert.Equal(new string[] { "ConfigureServiceDialog", "PrintDistributorDialog", "AboutDialog", "AddPrintToWatchUser" }, m_dialogs.ToArray(typeof(string)));
			// Index 1 is the second dialog opened, so these are the print distributor's printers.
			ListBox printers = (ListBox)typeof(PrintDistributorDialog).GetField("m_listPrinters", ANY).GetValue(m_dialogForms[1]);
			Assert.Equal("Scans - " + Path.Combine(m_sDir, "watch1"), printers.Items[0].ToString());
		}

		[Fact]
		public void PrinterThatCannotBeCreatedLeavesNoPrintDistributorEntry()
		{
			OnsiteConfig cfg = SavedConfig(".pcl");
			string sPDConfig = Path.Combine(NewFolder("pd3"), "config.xml");
			// A config with no ports, so any printer listed after OnAdd would be new.
			File.WriteAllText(sPDConfig, "<Settings><Ports /></Settings>");
			Start();
			// Built directly with the config and this config.xml path, not through the toolbar.
			using (PrintDistributorDialog dlg = new PrintDistributorDialog(cfg, sPDConfig))
			{
				Func<string, Control> field = s => (Control)typeof(PrintDistributorDialog).GetField(s, ANY).GetValue(dlg);
				field("m_cmbDriver").Text = "Generic / Text Only";
				field("m_cmbWatch").Text = Path.Combine(m_sDir, "watch1");
				field("m_txtName").Text = "Scans";
				// No spooler here, so adding the port fails; a second try meets that failure again, not a duplicate.
				Call(dlg, "OnAdd", dlg, EventArgs.Empty);
				Call(dlg, "OnAdd", dlg, EventArgs.Empty);
				Assert.Equal(0, ((ListBox)field("m_listPrinters")).Items.Count);
			}
			// AnswerModal records each failure's message box, one per OnAdd call.
			Assert.Equal(2, m_messages.Count);
			foreach (string sMessage in m_messages)
				Assert.StartsWith("The printer could not be created: ", sMessage);
		}
	}
}
