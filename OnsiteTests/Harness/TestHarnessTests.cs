/*
 * Tests the batch generator form of TestHarness against a temporary folder. The constructor
 * creates a watch folder and an attachment, points the service's registry ImagePath into that
 * folder, puts the stubs folder on PATH, and fixes the config's recipient, subject and body
 * fields. Tests fill the form's private controls by reflection and call its handlers directly. One
 * batch writes one trigger file and one attachment copy per number, and the timed tests pump
 * messages until the first batch's last file appears. Dispose restores the registry as it was and
 * deletes the folder.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

namespace OnsiteTests.Harness
{
	public class TestHarnessTests : IDisposable
	{
		private const string SERVICE_KEY = "SYSTEM\\CurrentControlSet\\Services\\SDX Onsite";

		private string m_sDir;
		private string m_sDest;
		private string m_sAttach;
		private object m_oldImagePath;
		/// <summary>
		/// Records whether the service key existed, so Dispose deletes only a key this class
		/// created and otherwise restores the old ImagePath.
		/// </summary>
		private bool m_bKeyExisted;
		private TestHarness.MainForm m_form;

		public TestHarnessTests()
		{
			// A GUID suffix gives each test its own folder, because xUnit creates a new instance
			// for every test.
			m_sDir = Path.Combine(Path.GetTempPath(), "harness" + Guid.NewGuid().ToString("N"));
			m_sDest = Path.Combine(m_sDir, "watch");
			Directory.CreateDirectory(m_sDest);
			m_sAttach = Path.Combine(m_sDir, "doc.pdf");
			File.WriteAllText(m_sAttach, "attachment");

			// The harness finds its OnsiteConfig.xml beside the service's ImagePath, quoted as the installer writes it.
			using (RegistryKey old = Registry.LocalMachine.OpenSubKey(SERVICE_KEY))
				m_bKeyExisted = old != null;
			using (RegistryKey key = Registry.LocalMachine.CreateSubKey(SERVICE_KEY))
			{
				m_oldImagePath = key.GetValue("ImagePath");
				// No file of that name is created; the path only places the folder where the
				// config is looked for.
				key.SetValue("ImagePath", "\"" + Path.Combine(m_sDir, "ixmefen-onsite.exe") + "\"");
			}

			// After each batch the harness starts "explorer": the stand-in in stubs/ must be on PATH.
			DirectoryInfo dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
			// Walks up from the folder of the test binaries until a stubs/explorer file is found;
			// if none is found, PATH is left unchanged.
			while (dir != null && !File.Exists(Path.Combine(dir.FullName, "stubs/explorer")))
				dir = dir.Parent;
			if (dir != null)
				Environment.SetEnvironmentVariable("PATH", Path.Combine(dir.FullName, "stubs") + ":" + Environment.GetEnvironmentVariable("PATH"));

			m_form = new TestHarness.MainForm();
			// The form's config already exists once it is constructed, so these fields are set
			// afterwards on its private m_cfg.
			com.welnotia.config.ServiceConfig cfg = ((com.welnotia.config.OnsiteConfig)Field("m_cfg")).ServiceConf;
			cfg.RecipientField = "To";
			cfg.SubjectFields = new string[] { "Subject" };
			cfg.BodyFields = new string[] { "Subject", "To", "Body" };
			// '_' joins the trigger name to the attachment copy, giving names such as trig5_.pdf.
			cfg.CommonFileDelim = '_';
		}

		public void Dispose()
		{
			m_form.Dispose();
			// The whole key tree is removed only when the constructor created it.
			if (!m_bKeyExisted)
				Registry.LocalMachine.DeleteSubKeyTree(SERVICE_KEY);
			else using (RegistryKey key = Registry.LocalMachine.CreateSubKey(SERVICE_KEY))
			{
				if (m_oldImagePath != null)
					key.SetValue("ImagePath", m_oldImagePath);
				else
					key.DeleteValue("ImagePath", false);
			}
			// A recursive delete removes the watch folder and every generated file with it.
			Directory.Delete(m_sDir, true);
		}

		private object Field(string sName)
		{
			return typeof(TestHarness.MainForm).GetField(sName, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(m_form);
		}

		/// <summary>
		/// Sets the fields every test needs: base name trig and field value val, with count 2 from
		/// start 5 giving the numbers 5 and 6.
		/// </summary>
		private void Fill(string sTo, string sAttach, string sDest)
		{
			((TextBox)Field("m_txtTo")).Text = sTo;
			((TextBox)Field("m_txtAttach")).Text = sAttach;
			((TextBox)Field("m_txtDestination")).Text = sDest;
			((TextBox)Field("m_txtFileName")).Text = "trig";
			((TextBox)Field("m_txtFieldValue")).Text = "val";
			((NumericUpDown)Field("m_spinCount")).Value = 2;
			((NumericUpDown)Field("m_spinStart")).Value = 5;
		}

		private void Handler(string sName)
		{
			// Handlers take (sender, EventArgs), and sender is passed as null.
			typeof(TestHarness.MainForm).GetMethod(sName, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(m_form, new object[] { null, EventArgs.Empty });
		}

		[Fact]
		public void GenerateBatchWritesTriggerFilesAndAttachmentCopies()
		{
			Fill("user@example.com", m_sAttach, m_sDest);
			Handler("OnGenerate");

			string nl = Environment.NewLine;
			for (int n = 5; n <= 6; n++)
			{
				// To is written once even though it is also a body field. Subject and Body each
				// get val followed by the number, and a blank line ends the file.
				Assert.Equal("To=user@example.com" + nl + "Subject=val" + n + nl + "Body=val" + n + nl + nl, File.ReadAllText(Path.Combine(m_sDest, "trig" + n + ".txt")));
				Assert.Equal("attachment", File.ReadAllText(Path.Combine(m_sDest, "trig" + n + "_.pdf")));
			}
			// Two triggers and two copies, so nothing else was written to the folder.
			Assert.Equal(4, Directory.GetFiles(m_sDest).Length);
		}

		/// <summary>
		/// Starts a continuous test on the shown form, runs its message loop until the first batch
		/// wrote sLast, and stops it.
		/// </summary>
		private void RunFirstTimedBatch(string sLast)
		{
			m_form.Show();
			((CheckBox)Field("m_cbTimed")).Checked = true;
			Handler("OnGenerate");
			// Waits up to 100 rounds of 100 ms, pumping messages so the form's timer-driven work
			// runs on this thread.
			for (int i = 0; i < 100 && !File.Exists(Path.Combine(m_sDest, sLast)); i++)
			{
				Application.DoEvents();
				System.Threading.Thread.Sleep(100);
			}
			// Stop is called even if the file never appeared, so a timeout shows up as a failed
			// assertion rather than a batch left running.
			Handler("OnStop");
		}

		[Fact]
		public void ContinuousTestCyclesNumberedRecipientsUntilStop()
		{
			Fill("user@example.com", m_sAttach, m_sDest);
			((CheckBox)Field("m_cbRange")).Checked = true;
			((NumericUpDown)Field("m_spinCount")).Value = 3;
			((NumericUpDown)Field("m_spinRangeFrom")).Value = 1;
			((NumericUpDown)Field("m_spinRangeTo")).Value = 2;
			// Records which thread changes the start value, to show the timed batch advances it on
			// the form's thread.
			System.Threading.Thread batchThread = null;
			((NumericUpDown)Field("m_spinStart")).ValueChanged += delegate { batchThread = System.Threading.Thread.CurrentThread; };

			// The first timed batch runs at once, on the form's thread, its start advanced by the count: 8, 9, 10.
			RunFirstTimedBatch("trig10_.pdf");

			Assert.Same(System.Threading.Thread.CurrentThread, batchThread);
			// Recipients cycle through the range 1 to 2, with the number inserted before the @: 8
			// gets user1, 9 gets user2 and 10 gets user1 again.
			Assert.StartsWith("To=user1@example.com", File.ReadAllText(Path.Combine(m_sDest, "trig8.txt")));
			Assert.StartsWith("To=user2@example.com", File.ReadAllText(Path.Combine(m_sDest, "trig9.txt")));
			Assert.StartsWith("To=user1@example.com", File.ReadAllText(Path.Combine(m_sDest, "trig10.txt")));
			// After OnStop, the Generate button is enabled again.
			Assert.True(((Button)Field("m_btnGenerate")).Enabled);
		}

		[Fact]
		public void ContinuousTestStartsAgainFromZeroPastTheStartMaximum()
		{
			Fill("user@example.com", m_sAttach, m_sDest);
			((NumericUpDown)Field("m_spinStart")).Value = 998;

			// Start 998 advanced by count 2 passes the spin's maximum, so it restarts at 0; the
			// batch writes 0 and 1 and ends with trig1_.pdf.
			RunFirstTimedBatch("trig1_.pdf");

			Assert.Equal(0, ((NumericUpDown)Field("m_spinStart")).Value);
			Assert.True(File.Exists(Path.Combine(m_sDest, "trig0.txt")));
		}

		[Theory]
		[InlineData("", "doc.pdf", "watch", "Enter a recipient email address")]
		[InlineData("user@example.com", "", "watch", "Please Select a file to attach")]
		[InlineData("user@example.com", "missing.pdf", "watch", "Attachment file does not exist")]
		[InlineData("user@example.com", "doc.pdf", "", "Please enter a destination folder")]
		public void MissingInputShowsMessageAndWritesNothing(string sTo, string sAttach, string sDest, string sMessage)
		{
			// Names are made absolute inside the temporary folder and an empty name stays empty;
			// missing.pdf is never created.
			Fill(sTo, sAttach.Length > 0 ? Path.Combine(m_sDir, sAttach) : "", sDest.Length > 0 ? m_sDest : "");

			// The message box is modal: a timer on its loop reads its text and closes it.
			string sShown = null;
			// Each run uses its own timer, which stops itself after reading one box.
			Timer timer = new Timer();
			timer.Interval = 200;
			timer.Tick += delegate
			{
				foreach (Form f in Application.OpenForms)
				{
					// Any open form other than the harness is taken to be the message box.
					if (f != m_form)
					{
						sShown = (string)f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(f);
						f.Close();
						timer.Stop();
						break;
					}
				}
			};
			timer.Start();
			// Returns only after the timer has closed the box, because the modal box blocks this
			// call.
			Handler("OnGenerate");
			timer.Dispose();

			Assert.Equal(sMessage, sShown);
			// The check failed before any file was written.
			Assert.Empty(Directory.GetFiles(m_sDest));
		}
	}
}
