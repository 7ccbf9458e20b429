/*
 * Writes batches of trigger files into a chosen folder. Each file is a text file of name=value
 * lines, paired with a copy of a chosen attachment, and the field names come from the service
 * configuration. The constructor finds that configuration through the service's registry entry.
 * OnGenerate checks the form and then either runs one batch through GenerateTestFiles or starts a
 * thread-pool timer. That timer's TimedTest callback moves each batch onto the form's thread.
 * Batches read the form's controls directly, and during a ranged continuous test getRecipient
 * carries the m_nRecipient counter from one file to the next.
 */
#region --- using directives
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Threading;
using Microsoft.Win32;
using System.IO;
using System.Diagnostics;

#endregion unsing directives

namespace TestHarness
{
	/// <summary>
	/// Summary description for mainForm.
	/// </summary>
	public class MainForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Button m_btnGenerate;
		private System.Windows.Forms.FolderBrowserDialog m_BrowseFolder;
		private System.ComponentModel.Container components;

		#region --- Windows Form Designer generated members
		/// <summary>
		/// Required members required by the Windows.Forms Designer
		/// </summary>
		private System.Windows.Forms.TextBox m_txtAttach;
		private System.Windows.Forms.Button button1;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.OpenFileDialog m_openFile;
		private System.Windows.Forms.TextBox m_txtTo;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.NumericUpDown m_spinCount;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.GroupBox groupBox2;
		private System.Windows.Forms.Button button2;
		private System.Windows.Forms.TextBox m_txtDestination;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.TextBox m_txtFieldValue;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.NumericUpDown m_spinStart;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.TextBox m_txtFileName;
		private System.Windows.Forms.Button m_btnExit;
		private System.Windows.Forms.CheckBox m_cbTimed;
		private System.Windows.Forms.NumericUpDown m_spinMinutes;
		private System.Windows.Forms.Label label7;
		private System.Windows.Forms.Button m_btnStop;
		private System.Windows.Forms.GroupBox groupBox3;
		private System.Windows.Forms.Label label8;
		private System.Windows.Forms.Label label9;
		#endregion

		/// <summary>
		/// Created in OnGenerate only for continuous tests and disposed in OnStop, which sets it
		/// back to null.
		/// </summary>
		private System.Threading.Timer m_timer;

		/// <summary>
		/// Loaded once in the constructor; it supplies the recipient field name, the subject and
		/// body field lists and the file delimiter that GenerateTestFiles uses.
		/// </summary>
		com.welnotia.config.OnsiteConfig	m_cfg;
		private System.Windows.Forms.NumericUpDown m_spinRangeFrom;
		private System.Windows.Forms.NumericUpDown m_spinRangeTo;
		private System.Windows.Forms.CheckBox m_cbRange;
		/// <summary>
		/// Number appended to the recipient's local part; set to the range start when a continuous
		/// test begins and advanced once per file by getRecipient.
		/// </summary>
		private int m_nRecipient;


		//	*******************************************************************************
		//		
		//
		//		MainForm
		//
		//		Constructor
		//
		//			
		//	*******************************************************************************
		public MainForm()
		{
			
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			m_BrowseFolder.Description = 
				"Browse to the destination folder for the generated files";

			// Opened read-only; the service's ImagePath value gives its executable path, and that
			// executable's folder holds the configuration file.
			Microsoft.Win32.RegistryKey LMKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SYSTEM\\CurrentControlSet\\Services\\SDX Onsite", false);
			string	sImagePath = (string) LMKey.GetValue("ImagePath");
			// The service installer records ImagePath in quotes.
			sImagePath = sImagePath.Trim('"');
			LMKey.Close(); 

			// For example, an ImagePath of C:\Svc\svc.exe gives C:\Svc\OnsiteConfig.xml.
			string	sCfgPath = Path.GetDirectoryName(sImagePath) + "\\OnsiteConfig.xml";

			m_cfg = new com.welnotia.config.OnsiteConfig(sCfgPath, @"SOFTWARE\SecureDocumentExchange\onsite");

			// The handlers ignore their arguments, so calling them with null makes the minutes and
			// range boxes start enabled or disabled to match their check boxes.
			OnEnableContinous(null, null);
			OnRecipientRange(null, null);
		}

		//	*******************************************************************************
		//		
		//
		//		Dispose
		//
		//		Clean up any resources being used.
		//
		//			
		//	*******************************************************************************
		protected override void Dispose( bool disposing )
		{
			// Child components are released only on an explicit dispose, not when called from a
			// finalizer.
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
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(MainForm));
			this.m_btnGenerate = new System.Windows.Forms.Button();
			this.m_BrowseFolder = new System.Windows.Forms.FolderBrowserDialog();
			this.m_txtAttach = new System.Windows.Forms.TextBox();
			this.button1 = new System.Windows.Forms.Button();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.label4 = new System.Windows.Forms.Label();
			this.m_txtFieldValue = new System.Windows.Forms.TextBox();
			this.label3 = new System.Windows.Forms.Label();
			this.m_txtTo = new System.Windows.Forms.TextBox();
			this.label1 = new System.Windows.Forms.Label();
			this.m_openFile = new System.Windows.Forms.OpenFileDialog();
			this.m_spinCount = new System.Windows.Forms.NumericUpDown();
			this.label2 = new System.Windows.Forms.Label();
			this.groupBox2 = new System.Windows.Forms.GroupBox();
			this.m_txtFileName = new System.Windows.Forms.TextBox();
			this.label6 = new System.Windows.Forms.Label();
			this.label5 = new System.Windows.Forms.Label();
			this.m_spinStart = new System.Windows.Forms.NumericUpDown();
			this.button2 = new System.Windows.Forms.Button();
			this.m_txtDestination = new System.Windows.Forms.TextBox();
			this.label7 = new System.Windows.Forms.Label();
			this.m_spinMinutes = new System.Windows.Forms.NumericUpDown();
			this.m_cbTimed = new System.Windows.Forms.CheckBox();
			this.m_btnExit = new System.Windows.Forms.Button();
			this.m_btnStop = new System.Windows.Forms.Button();
			this.groupBox3 = new System.Windows.Forms.GroupBox();
			this.m_cbRange = new System.Windows.Forms.CheckBox();
			this.label9 = new System.Windows.Forms.Label();
			this.label8 = new System.Windows.Forms.Label();
			this.m_spinRangeTo = new System.Windows.Forms.NumericUpDown();
			this.m_spinRangeFrom = new System.Windows.Forms.NumericUpDown();
			this.groupBox1.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.m_spinCount)).BeginInit();
			this.groupBox2.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.m_spinStart)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.m_spinMinutes)).BeginInit();
			this.groupBox3.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.m_spinRangeTo)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.m_spinRangeFrom)).BeginInit();
			this.SuspendLayout();
			// 
			// m_btnGenerate
			// 
			this.m_btnGenerate.Location = new System.Drawing.Point(288, 376);
			this.m_btnGenerate.Name = "m_btnGenerate";
			this.m_btnGenerate.TabIndex = 0;
			this.m_btnGenerate.Text = "Start";
			this.m_btnGenerate.Click += new System.EventHandler(this.OnGenerate);
			// 
			// m_txtAttach
			// 
			this.m_txtAttach.Location = new System.Drawing.Point(88, 25);
			this.m_txtAttach.Name = "m_txtAttach";
			this.m_txtAttach.Size = new System.Drawing.Size(352, 20);
			this.m_txtAttach.TabIndex = 1;
			this.m_txtAttach.Text = "";
			// 
			// button1
			// 
			this.button1.Location = new System.Drawing.Point(448, 24);
			this.button1.Name = "button1";
			this.button1.TabIndex = 3;
			this.button1.Text = "Browse";
			this.button1.Click += new System.EventHandler(this.OnBrowseAttachment);
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.AddRange(new System.Windows.Forms.Control[] {
																					this.label4,
																					this.m_txtFieldValue,
																					this.label3,
																					this.button1,
																					this.m_txtAttach,
																					this.m_txtTo,
																					this.label1});
			this.groupBox1.Location = new System.Drawing.Point(8, 8);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(536, 96);
			this.groupBox1.TabIndex = 4;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "Message Content";
			// 
			// label4
			// 
			this.label4.Location = new System.Drawing.Point(272, 64);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(100, 16);
			this.label4.TabIndex = 11;
			this.label4.Text = "Field value suffix";
			// 
			// m_txtFieldValue
			// 
			this.m_txtFieldValue.Location = new System.Drawing.Point(392, 62);
			this.m_txtFieldValue.Name = "m_txtFieldValue";
			this.m_txtFieldValue.TabIndex = 10;
			this.m_txtFieldValue.Text = "";
			// 
			// label3
			// 
			this.label3.Location = new System.Drawing.Point(8, 27);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(64, 16);
			this.label3.TabIndex = 9;
			this.label3.Text = "Attach File";
			// 
			// m_txtTo
			// 
			this.m_txtTo.Location = new System.Drawing.Point(88, 62);
			this.m_txtTo.Name = "m_txtTo";
			this.m_txtTo.Size = new System.Drawing.Size(152, 20);
			this.m_txtTo.TabIndex = 5;
			this.m_txtTo.Text = "";
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(8, 64);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(56, 17);
			this.label1.TabIndex = 6;
			this.label1.Text = "Recipient:";
			// 
			// m_spinCount
			// 
			this.m_spinCount.Location = new System.Drawing.Point(104, 62);
			this.m_spinCount.Maximum = new System.Decimal(new int[] {
																		10000,
																		0,
																		0,
																		0});
			this.m_spinCount.Minimum = new System.Decimal(new int[] {
																		1,
																		0,
																		0,
																		0});
			this.m_spinCount.Name = "m_spinCount";
			this.m_spinCount.Size = new System.Drawing.Size(72, 20);
			this.m_spinCount.TabIndex = 7;
			this.m_spinCount.Value = new System.Decimal(new int[] {
																	  1,
																	  0,
																	  0,
																	  0});
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(8, 65);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(80, 14);
			this.label2.TabIndex = 8;
			this.label2.Text = "How many?";
			// 
			// groupBox2
			// 
			this.groupBox2.Controls.AddRange(new System.Windows.Forms.Control[] {
																					this.m_txtFileName,
																					this.label6,
																					this.label5,
																					this.m_spinStart,
																					this.button2,
																					this.m_txtDestination,
																					this.label2,
																					this.m_spinCount});
			this.groupBox2.Location = new System.Drawing.Point(8, 112);
			this.groupBox2.Name = "groupBox2";
			this.groupBox2.Size = new System.Drawing.Size(536, 128);
			this.groupBox2.TabIndex = 9;
			this.groupBox2.TabStop = false;
			this.groupBox2.Text = "Destination";
			// 
			// m_txtFileName
			// 
			this.m_txtFileName.Location = new System.Drawing.Point(312, 88);
			this.m_txtFileName.Name = "m_txtFileName";
			this.m_txtFileName.TabIndex = 12;
			this.m_txtFileName.Text = "test";
			// 
			// label6
			// 
			this.label6.Location = new System.Drawing.Point(200, 90);
			this.label6.Name = "label6";
			this.label6.Size = new System.Drawing.Size(88, 16);
			this.label6.TabIndex = 11;
			this.label6.Text = "Filename Prefix";
			// 
			// label5
			// 
			this.label5.Location = new System.Drawing.Point(8, 90);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(64, 16);
			this.label5.TabIndex = 10;
			this.label5.Text = "Start From:";
			// 
			// m_spinStart
			// 
			this.m_spinStart.Location = new System.Drawing.Point(104, 88);
			this.m_spinStart.Maximum = new System.Decimal(new int[] {
																		999,
																		0,
																		0,
																		0});
			this.m_spinStart.Name = "m_spinStart";
			this.m_spinStart.Size = new System.Drawing.Size(72, 20);
			this.m_spinStart.TabIndex = 9;
			// 
			// button2
			// 
			this.button2.Location = new System.Drawing.Point(448, 24);
			this.button2.Name = "button2";
			this.button2.TabIndex = 1;
			this.button2.Text = "Browse";
			this.button2.Click += new System.EventHandler(this.OnBrowseDestination);
			// 
			// m_txtDestination
			// 
			this.m_txtDestination.Location = new System.Drawing.Point(8, 24);
			this.m_txtDestination.Name = "m_txtDestination";
			this.m_txtDestination.Size = new System.Drawing.Size(432, 20);
			this.m_txtDestination.TabIndex = 0;
			this.m_txtDestination.Text = "";
			// 
			// label7
			// 
			this.label7.Enabled = false;
			this.label7.Location = new System.Drawing.Point(184, 24);
			this.label7.Name = "label7";
			this.label7.Size = new System.Drawing.Size(48, 16);
			this.label7.TabIndex = 15;
			this.label7.Text = "Minutes";
			// 
			// m_spinMinutes
			// 
			this.m_spinMinutes.Location = new System.Drawing.Point(136, 24);
			this.m_spinMinutes.Maximum = new System.Decimal(new int[] {
																		  1440,
																		  0,
																		  0,
																		  0});
			this.m_spinMinutes.Minimum = new System.Decimal(new int[] {
																		  1,
																		  0,
																		  0,
																		  0});
			this.m_spinMinutes.Name = "m_spinMinutes";
			this.m_spinMinutes.Size = new System.Drawing.Size(48, 20);
			this.m_spinMinutes.TabIndex = 14;
			this.m_spinMinutes.Value = new System.Decimal(new int[] {
																		1,
																		0,
																		0,
																		0});
			// 
			// m_cbTimed
			// 
			this.m_cbTimed.Location = new System.Drawing.Point(16, 24);
			this.m_cbTimed.Name = "m_cbTimed";
			this.m_cbTimed.Size = new System.Drawing.Size(112, 16);
			this.m_cbTimed.TabIndex = 13;
			this.m_cbTimed.Text = "Continuous Test";
			this.m_cbTimed.CheckedChanged += new System.EventHandler(this.OnEnableContinous);
			// 
			// m_btnExit
			// 
			this.m_btnExit.Location = new System.Drawing.Point(464, 376);
			this.m_btnExit.Name = "m_btnExit";
			this.m_btnExit.TabIndex = 10;
			this.m_btnExit.Text = "Exit";
			this.m_btnExit.Click += new System.EventHandler(this.OnExit);
			// 
			// m_btnStop
			// 
			this.m_btnStop.Enabled = false;
			this.m_btnStop.Location = new System.Drawing.Point(376, 376);
			this.m_btnStop.Name = "m_btnStop";
			this.m_btnStop.TabIndex = 11;
			this.m_btnStop.Text = "Stop";
			this.m_btnStop.Click += new System.EventHandler(this.OnStop);
			// 
			// groupBox3
			// 
			this.groupBox3.Controls.AddRange(new System.Windows.Forms.Control[] {
																					this.m_cbRange,
																					this.label9,
																					this.label8,
																					this.m_spinRangeTo,
																					this.m_spinRangeFrom,
																					this.m_cbTimed,
																					this.m_spinMinutes,
																					this.label7});
			this.groupBox3.Location = new System.Drawing.Point(8, 248);
			this.groupBox3.Name = "groupBox3";
			this.groupBox3.Size = new System.Drawing.Size(536, 112);
			this.groupBox3.TabIndex = 16;
			this.groupBox3.TabStop = false;
			this.groupBox3.Text = "Continuous";
			// 
			// m_cbRange
			// 
			this.m_cbRange.Location = new System.Drawing.Point(16, 64);
			this.m_cbRange.Name = "m_cbRange";
			this.m_cbRange.Size = new System.Drawing.Size(112, 16);
			this.m_cbRange.TabIndex = 20;
			this.m_cbRange.Text = "Recipient Range:";
			this.m_cbRange.CheckedChanged += new System.EventHandler(this.OnRecipientRange);
			// 
			// label9
			// 
			this.label9.Location = new System.Drawing.Point(256, 67);
			this.label9.Name = "label9";
			this.label9.Size = new System.Drawing.Size(24, 11);
			this.label9.TabIndex = 19;
			this.label9.Text = "To";
			// 
			// label8
			// 
			this.label8.Location = new System.Drawing.Point(144, 64);
			this.label8.Name = "label8";
			this.label8.Size = new System.Drawing.Size(40, 16);
			this.label8.TabIndex = 18;
			this.label8.Text = "From:";
			// 
			// m_spinRangeTo
			// 
			this.m_spinRangeTo.Location = new System.Drawing.Point(280, 62);
			this.m_spinRangeTo.Minimum = new System.Decimal(new int[] {
																		  1,
																		  0,
																		  0,
																		  0});
			this.m_spinRangeTo.Name = "m_spinRangeTo";
			this.m_spinRangeTo.Size = new System.Drawing.Size(48, 20);
			this.m_spinRangeTo.TabIndex = 17;
			this.m_spinRangeTo.Value = new System.Decimal(new int[] {
																		1,
																		0,
																		0,
																		0});
			// 
			// m_spinRangeFrom
			// 
			this.m_spinRangeFrom.Location = new System.Drawing.Point(192, 62);
			this.m_spinRangeFrom.Name = "m_spinRangeFrom";
			this.m_spinRangeFrom.Size = new System.Drawing.Size(48, 20);
			this.m_spinRangeFrom.TabIndex = 16;
			// 
			// MainForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(550, 411);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.groupBox3,
																		  this.m_btnStop,
																		  this.m_btnExit,
																		  this.groupBox2,
																		  this.groupBox1,
																		  this.m_btnGenerate});
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Name = "MainForm";
			this.Text = "Generate Trigger Files";
			this.groupBox1.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.m_spinCount)).EndInit();
			this.groupBox2.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.m_spinStart)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.m_spinMinutes)).EndInit();
			this.groupBox3.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.m_spinRangeTo)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.m_spinRangeFrom)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion

		//	*******************************************************************************
		//		
		//
		//		Main
		//
		//		The main entry point for the application.
		//
		//			
		//	*******************************************************************************
		[STAThread]
		static void Main() 
		{
			
			// Runs the message loop on this STA thread until the form closes.
			Application.Run(new MainForm());

		}

		//	*******************************************************************************
		//		
		//
		//		LoadFields
		//
		//		build a list of the fields to include in the message
		//			
		//	*******************************************************************************
		private ArrayList LoadFields()
		{
			// Subject fields come first in configured order, followed by body fields not already
			// listed, so a field in both lists is written once.
			ArrayList InFields = new ArrayList();

			string[]	subjectFields = m_cfg.ServiceConf.SubjectFields;

			if (subjectFields != null)
			{
				InFields.AddRange(subjectFields);
			}

			string[]	bodyFields = m_cfg.ServiceConf.BodyFields;

			if (bodyFields != null)
			{
				foreach (string s in bodyFields)
				{
					if (!InFields.Contains(s))
					{
						InFields.Add(s);
					}
				}
			}

			// The recipient field is dropped because GenerateTestFiles writes it first with its
			// own value; ArrayList.Remove takes out only the first match and does nothing if it is
			// absent.
			InFields.Remove(m_cfg.ServiceConf.RecipientField);

			return InFields;
		}


		//	*******************************************************************************
		//		
		//
		//		GenerateTestFiles
		//
		//		
		//			
		//	*******************************************************************************
		private void GenerateTestFiles(string sPath)
		{
			Cursor SaveCursor = this.Cursor;
			this.Cursor = Cursors.WaitCursor;

			// The designer limits Count to 1 to 10000 and Start to 0 to 999; nStart is a local
			// copy, so the Start box itself is not advanced here.
			int nCount = (int) m_spinCount.Value;
			long nStart = (long) m_spinStart.Value;

			for (int nLoop = 0; nLoop < nCount; nLoop++)
			{
				string	sText = "test";

				// An empty prefix box falls back to "test".
				if (m_txtFileName.Text != null && m_txtFileName.Text.Length > 0)
				{
					sText = m_txtFileName.Text;
				}

				// With prefix "test" and nStart 7 the file is test7.txt in the destination folder.
				string sName = sPath + "\\" + string.Format("{0}{1}.txt", sText, nStart);
				StreamWriter  sw = File.CreateText(sName);

				// The first line pairs the configured recipient field name with the address from
				// getRecipient.
				sw.Write(m_cfg.ServiceConf.RecipientField);
				sw.Write("=");
				sw.WriteLine(getRecipient());

				// The field list is rebuilt from the configuration for every file.
				ArrayList	InFields = LoadFields();



				foreach (string sField in InFields)
				{
					sw.Write(sField);
					sw.Write("=");
					// Each field line is the name, "=", then the suffix or " test ", then the file
					// number, e.g. Subject=abc7 or Subject= test 7.
					if (m_txtFieldValue.Text != null && m_txtFieldValue.Text.Length > 0)
					{
						sw.Write(m_txtFieldValue.Text);
					}
					else
					{
						sw.Write(" test ");
					}
					sw.WriteLine(nStart);
				}

				// A blank line closes the file content.
				sw.WriteLine();
				sw.Close();

				// The attachment path was checked to exist in OnGenerate before the batch began.
				FileInfo fiInput = new FileInfo(m_txtAttach.Text);

				string sOutName;

				// FileInfo.Extension keeps its leading dot: with delimiter '_' and a .pdf file the
				// copy is test7_.pdf, and with '.' it is test7.pdf, which avoids a doubled dot.
				if (m_cfg.ServiceConf.CommonFileDelim != '.')
				{
					sOutName = string.Format("{0}{1}{2}{3}", sText, nStart, m_cfg.ServiceConf.CommonFileDelim, fiInput.Extension);				
				}
				else
				{
					sOutName = string.Format("{0}{1}{2}", sText, nStart, fiInput.Extension);				
				}

				string outFile = sPath + "\\" + sOutName;
				// An existing copy of the same name is overwritten.
				fiInput.CopyTo(outFile, true);
				nStart++;
			}

			this.Cursor = SaveCursor;

			// Explorer opens on the folder after every batch, timed ones included; quotes are
			// stripped and the path re-wrapped so a path with spaces passes as one argument.
			Process p = new Process();
			p.StartInfo.FileName = "explorer";
			p.StartInfo.Arguments = "\"" + sPath.Replace("\"", "") + "\"";
			p.Start();
		}

		//	*******************************************************************************
		//		
		//
		//		OnGenerate
		//
		//		Generate trigger files
		//			
		//	*******************************************************************************
		private void OnGenerate(object sender, System.EventArgs e)
		{
			//
			//	validate
			//

			if (m_txtTo.Text == null || m_txtTo.Text.Length == 0)
			{
				MessageBox.Show(this, "Enter a recipient email address");
				return;
			}

			if (m_txtAttach.Text == null || m_txtAttach.Text.Length == 0)
			{
				MessageBox.Show(this, "Please Select a file to attach");
				return;
			}

			if (!System.IO.File.Exists(m_txtAttach.Text))
			{
				MessageBox.Show(this, "Attachment file does not exist");
				return;
			}


			if (m_txtDestination.Text == null || m_txtDestination.Text.Length == 0)
			{
				MessageBox.Show(this, "Please enter a destination folder");
				return;
			}

			// Every check above returns before any control changes, so a failed check leaves Start
			// enabled.
			if (m_cbTimed.Checked)
			{
				//
				//	setup to do a continuous test.  Use a timer to generate a batch at a time based on the 
				//	minutes specified on the form
				//
				m_nRecipient = (int)m_spinRangeFrom.Value;
				// Start stays disabled while the timer runs; only OnStop enables it again.
				m_btnGenerate.Enabled = false;
				m_btnStop.Enabled = true;

				TimerCallback tcj = new TimerCallback(TimedTest);

				TimeSpan dt1 = new TimeSpan(0, 0, 0);
				TimeSpan dt2 = new TimeSpan(0, (int)m_spinMinutes.Value, 0);

				// A zero due time fires the first batch at once, then one every m_spinMinutes
				// minutes (1 to 1440).
				m_timer = new System.Threading.Timer(tcj, null, dt1, dt2);
			}
			else
			{
				//
				//	do a single batch
				//
				m_btnGenerate.Enabled = false;
				// Runs on the UI thread, so the form does not respond until the whole batch is
				// written.
				GenerateTestFiles(m_txtDestination.Text);
				m_btnGenerate.Enabled = true;
			}
		}

		//	*******************************************************************************
		//		
		//
		//		OnBrowseAttachment
		//
		//		
		//			
		//	*******************************************************************************
		private void OnBrowseAttachment(object sender, System.EventArgs e)
		{
			m_openFile.Title = "Select a file to attach";
			if (m_openFile.ShowDialog() == DialogResult.OK)
			{
				m_txtAttach.Text = m_openFile.FileName;
			}
		}

		//	*******************************************************************************
		//		
		//
		//		OnBrowseDestination
		//
		//		
		//			
		//	*******************************************************************************
		private void OnBrowseDestination(object sender, System.EventArgs e)
		{
			if (m_txtDestination.Text != null && m_txtDestination.Text.Length > 0)
			{
				// Opens the dialog at the folder already typed, if any.
				m_BrowseFolder.SelectedPath = m_txtDestination.Text;
			}

			// Cancelling or an empty selection leaves the destination text unchanged.
			if (m_BrowseFolder.ShowDialog(this) == DialogResult.OK && (m_BrowseFolder.SelectedPath != null && m_BrowseFolder.SelectedPath.Length > 0))
			{
				m_txtDestination.Text = m_BrowseFolder.SelectedPath;
			}
		}

		//	*******************************************************************************
		//		
		//
		//		OnExit
		//
		//		Close this thing
		//			
		//	*******************************************************************************
		private void OnExit(object sender, System.EventArgs e)
		{
			this.Close();
		}

		//	*******************************************************************************
		//		
		//
		//		OnEnableContinous
		//
		//		Enable/disable the minute input control if the timed check box changes
		//		its checked state.
		//			
		//	*******************************************************************************
		private void OnEnableContinous(object sender, System.EventArgs e)
		{
			// The minutes box is usable only while the continuous check box is ticked; the Minutes
			// label beside it is not changed.
			m_spinMinutes.Enabled = m_cbTimed.Checked;
		}


		//	*******************************************************************************
		//		
		//
		//		TimedTest
		//
		//		Design a single batch to run.  Adjust the file nmae start ubased on the
		//		batch size
		//
		//		
		//			
		//	*******************************************************************************
		private void TimedTest(Object objState)
		{
			// The timer calls in on a pool thread: the batch runs on the form's thread, one at a time.
			if (this.InvokeRequired)
			{
				this.BeginInvoke(new TimerCallback(TimedTest), new object[] { objState });
				return;
			}

			// The start number is advanced before each timed batch, including the first, which
			// runs at once. With Start 0 and Count 5, the batches write 5 to 9, then 10 to 14.
			// Past the box's maximum it starts again from its minimum, as the recipient range does.
			decimal nNext = m_spinStart.Value + m_spinCount.Value;
			m_spinStart.Value = (nNext > m_spinStart.Maximum) ? m_spinStart.Minimum : nNext;
			// The destination box is read on every tick, so editing it during a continuous test
			// affects later batches.
			GenerateTestFiles(m_txtDestination.Text);
		}

		//	*******************************************************************************
		//		
		//
		//		OnStop
		//
		//	Stop continous tests
		//			
		//	*******************************************************************************
		private void OnStop(object sender, System.EventArgs e)
		{
			// Disposing stops the timer from scheduling more callbacks; a batch already posted to
			// the form through BeginInvoke is not withdrawn.
			m_timer.Dispose();
			m_timer = null;
			m_btnGenerate.Enabled = true;
			m_btnStop.Enabled = false;
		}

		//	*******************************************************************************
		//		
		//
		//		getRecipient
		//
		//		if we're doing a test against a range of recipients.  return the next
		//			
		//	*******************************************************************************
		private string getRecipient()
		{
			string	sRecipent = m_txtTo.Text;

			// Numbering applies only when both continuous and range are checked; otherwise the
			// text box value is returned as typed.
			if (m_cbTimed.Checked && m_cbRange.Checked)
			{
				// An address with no @, or one starting with @, gets no number, but the wrap check
				// below still runs.
				if (sRecipent.IndexOf('@') > 0)
				{
					string[] a = sRecipent.Split('@');
					if (a.Length > 0)
					{
						sRecipent = string.Format("{0}{1}@{2}", a[0], m_nRecipient++, a[1]);
					}
				}

				// With range 1 to 3 and address user@host, files get user1@host, user2@host and
				// user3@host; the counter then reaches 4, exceeds 3 and resets to 1.
				if (m_nRecipient > (int)m_spinRangeTo.Value)
				{
					m_nRecipient = (int)m_spinRangeFrom.Value;
				}
			}

			return sRecipent;
		}

		//	*******************************************************************************
		//		
		//
		//		OnRecipientRange
		//
		//		Enable disable the recipient range controls
		//			
		//	*******************************************************************************
		private void OnRecipientRange(object sender, System.EventArgs e)
		{
			// Both range boxes follow the range check box together.
			m_spinRangeFrom.Enabled = m_cbRange.Checked;
			m_spinRangeTo.Enabled = m_cbRange.Checked;

		}

	}
}
