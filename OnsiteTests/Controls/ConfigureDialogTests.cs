/*
 * Drives the settings dialog through reflection. Each test shows it bound to the StandIn's config
 * and web-service client, writes into its private text boxes and check boxes, and presses its
 * buttons by invoking Button.OnClick. It then checks the dialog's DialogResult and the
 * ServiceConfig the tests share with it. A WinForms timer started in the constructor ticks every
 * 50 ms while Show and the click handlers pump messages. On each tick it answers any open form
 * that has a msgbox_text field and keeps that text in m_messages, in the order shown. Dispose
 * stops the timer before it releases the dialog and the StandIn.
 */
using System;
using System.Collections;
using System.Reflection;
using System.Windows.Forms;
using com.welnotia.config;
using com.welnotia.ixmefen;
using OnsiteTests.Soap;
using Xunit;

namespace OnsiteTests.Controls
{
	/// <summary>
	/// The SDX Client settings dialog (002) shown as a client program shows it, against the web-service
	/// stand-in; message boxes it opens are answered and their text kept.
	/// </summary>
	[Collection("OnsiteRegistry")]
	public class ConfigureDialogTests : IDisposable
	{
		/// <summary>
		/// Reaches private instance fields and the protected OnClick method as well as public
		/// members.
		/// </summary>
		private const BindingFlags ANY = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;
		private StandIn m_standIn = new StandIn();
		private com.welnotia.ixmefen.ConfigureDialog m_dlg = new com.welnotia.ixmefen.ConfigureDialog();
		/// <summary>
		/// Texts of every answered message box, oldest first; tests read the last entry to get the
		/// latest refusal.
		/// </summary>
		private ArrayList m_messages = new ArrayList();
		/// <summary>
		/// A Windows Forms timer, so OnTick runs on the test thread only while a message loop is
		/// pumping, for example inside a modal message box.
		/// </summary>
		private Timer m_timer = new Timer();

		public ConfigureDialogTests()
		{
			OnsiteConfig cfg = m_standIn.Config;
			IXMEFENWebServiceClient client = new IXMEFENWebServiceClient(cfg);
			// Passed by ref, and the tests later read their results through m_standIn.Config, so
			// the dialog must write into the object passed here.
			m_dlg.InitialiseIXMEFEN(ref cfg, ref client);
			m_timer.Interval = 50;
			m_timer.Tick += new EventHandler(OnTick);
			m_timer.Start();
		}

		private void OnTick(object sender, EventArgs e)
		{
			// Copies OpenForms first, because answering a modal box closes it and may change the
			// collection while the loop walks it.
			foreach (Form form in new ArrayList(Application.OpenForms))
			{
				FieldInfo text = form.GetType().GetField("msgbox_text", ANY);
				// Takes only a visible box not yet answered, so a box is recorded once even if
				// several ticks come before it closes.
				if (text != null && form.Visible && form.DialogResult == DialogResult.None)
				{
					m_messages.Add(text.GetValue(form));
					// Setting DialogResult ends the box's modal loop with OK, which hands control
					// back to the dialog code that opened it.
					form.DialogResult = DialogResult.OK;
				}
			}
		}

		public void Dispose()
		{
			m_timer.Stop();
			m_dlg.Dispose();
			m_standIn.Dispose();
		}

		private T Get<T>(object target, string sField)
		{
			// An absent field name makes GetField return null and this line throw, which fails the
			// test at the call.
			return (T)target.GetType().GetField(sField, ANY).GetValue(target);
		}

		private void Type(object target, string sField, string sText)
		{
			TextBox box = Get<TextBox>(target, sField);
			box.Text = sText;
			// Assigning Text is not seen as user input, so Modified is set the way typing would
			// set it.
			box.Modified = true;
		}

		private void Click(string sButton)
		{
			// OnClick is protected, so reflection is used to raise the button's Click event as a
			// press would.
			typeof(Button).GetMethod("OnClick", ANY).Invoke(Get<Button>(m_dlg, sButton), new object[] { EventArgs.Empty });
		}

		[Fact]
		public void LoginWithRegisteredUserSavesAndWrongPasswordIsRefused()
		{
			ServiceConfig sc = m_standIn.Config.ServiceConf;
			// With no stored user, showing the login-only dialog opens a prompt for the username,
			// and OnTick records it.
			sc.IXMEFENUser = null;
			m_dlg.LoginOnly = true;
			m_dlg.Show();
			Assert.Contains("Please enter your username", m_messages.ToArray());

			Type(m_dlg, "m_txtUser", "onsite@example.com");
			Type(m_dlg, "m_txtPassword", "wrong");
			Click("m_btnSave");
			// A refused login leaves DialogResult at None, so the dialog stays open and the config
			// user stays null.
			Assert.Equal(DialogResult.None, m_dlg.DialogResult);
			Assert.Contains("Invalid user name or password", (string)m_messages[m_messages.Count - 1]);
			Assert.Null(sc.IXMEFENUser);

			Type(m_dlg, "m_txtPassword", "secret");
			Click("m_btnSave");
			Assert.Equal(DialogResult.OK, m_dlg.DialogResult);
			Assert.Equal("onsite@example.com", sc.IXMEFENUser);
			// The config stores ServiceConfig.ToPasswordHash of the typed password, not the text
			// itself.
			Assert.Equal(sc.ToPasswordHash("secret"), sc.IXMEFENPassword);
		}

		[Fact]
		public void UrlSelectorBuildsTheUrlIntoTheConfigAndKeepsTheStoredPassword()
		{
			ServiceConfig sc = m_standIn.Config.ServiceConf;
			string sHash = sc.IXMEFENPassword;
			m_dlg.Show();
			URLSelector selector = Get<URLSelector>(m_dlg, "urlSelector");
			// The port is read from the configured URL, so the expected address follows whatever
			// port the StandIn uses.
			string sPort = new Uri(sc.IXMEFENWebservice).Port.ToString();

			Get<TextBox>(selector, "txtSkin").Text = "other";
			Get<CheckBox>(selector, "m_cbSSL").Checked = true;
			Assert.Equal("https://127.0.0.1:" + sPort + "/ixmefen-other-ws/services/IXMEFENService", selector.AbsoluteURL);
			// SSL is turned off before saving, so the saved URL must be http; this shows the save
			// reads the selector's current state.
			Get<CheckBox>(selector, "m_cbSSL").Checked = false;
			Click("m_btnSave");

			Assert.Equal(DialogResult.OK, m_dlg.DialogResult);
			Assert.Equal("http://127.0.0.1:" + sPort + "/ixmefen-other-ws/services/IXMEFENService", sc.IXMEFENWebservice);
			// The box held the stored hash; it must not be hashed again.
			Assert.Equal(sHash, sc.IXMEFENPassword);
		}

		[Fact]
		public void UrlChangeIsKeptOnlyAfterItsLoginPassesAndSavesTheAdvancedTabToo()
		{
			ServiceConfig sc = m_standIn.Config.ServiceConf;
			string sURL = sc.IXMEFENWebservice;
			m_dlg.Show();
			Get<TextBox>(Get<URLSelector>(m_dlg, "urlSelector"), "txtSkin").Text = "other";
			// The flag is flipped from the config's value, so a saved change can be told apart
			// from the old value.
			Get<CheckBox>(m_dlg, "m_cbCombinePCL").Checked = !sc.CombinePCLs;
			bool bCombine = !sc.CombinePCLs;

			Type(m_dlg, "m_txtPassword", "wrong");
			Click("m_btnSave");
			// The wrong password refuses the whole save, and the config still holds the old URL.
			Assert.Equal(DialogResult.None, m_dlg.DialogResult);
			// what a Cancel now leaves behind
			Assert.Equal(sURL, sc.IXMEFENWebservice);

			Type(m_dlg, "m_txtPassword", "secret");
			Click("m_btnSave");
			Assert.Equal(DialogResult.OK, m_dlg.DialogResult);
			Assert.Contains("/ixmefen-other-ws/", sc.IXMEFENWebservice);
			// Only after the login against the new URL passes are both the URL and the flipped
			// flag written.
			Assert.Equal(bCombine, sc.CombinePCLs);
		}

		[Fact]
		public void AdvancedTabSettingsReachTheConfig()
		{
			ServiceConfig sc = m_standIn.Config.ServiceConf;
			// A printer name that is not offered makes the dialog select the "Default Printer"
			// entry, and that entry is what gets saved.
			sc.Printer = "nowhere";
			m_dlg.Show();
			Assert.Equal("Default Printer", Get<ComboBox>(m_dlg, "m_cmbPrinters").SelectedItem);

			Get<TextBox>(m_dlg, "m_txtOffice").Text = ".rtf";
			// Typing an extension and pressing add puts it on the office file list that is saved
			// with the form.
			Click("m_btnAddOffice");
			Get<CheckBox>(m_dlg, "m_cbCombinePCL").Checked = !sc.CombinePCLs;
			Get<CheckBox>(m_dlg, "m_cbCoverPage").Checked = !sc.CreateCoverPage;
			bool bCombine = !sc.CombinePCLs, bCover = !sc.CreateCoverPage;
			Click("m_btnSave");

			Assert.Equal(DialogResult.OK, m_dlg.DialogResult);
			Assert.Contains(".rtf", sc.OfficeFiles);
			Assert.Equal(bCombine, sc.CombinePCLs);
			Assert.Equal(bCover, sc.CreateCoverPage);
			Assert.Equal("Default Printer", sc.Printer);
		}
	}
}
