/*
 * Holds the PCL parser settings in a modal dialog: an editable list of symbol-set codes and one of
 * three cover-page handling modes. The caller writes stored values through SymbolSets and Option,
 * shows the form, and reads both properties back after OK. Each code is checked by handing it to a
 * throwaway Parse before it enters the list, while the SymbolSets setter fills the list without
 * that check.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using com.welnotia.config;

namespace PCLParser
{
	/// <summary>
	/// Settings of the PCL cover-page parser: the symbol sets it reads text in (codes joined by
	/// ';', as Parse.SymbolSets takes them) and which pages it keeps.
	/// </summary>
	public class ConfigureParser : System.Windows.Forms.Form
	{
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.ListBox m_listSymSets;
		private System.Windows.Forms.TextBox m_txtSymSet;
		private System.Windows.Forms.Button m_btnAdd;
		private System.Windows.Forms.Button m_btnRemove;
		private System.Windows.Forms.GroupBox groupBox2;
		private System.Windows.Forms.RadioButton m_radFirstPage;
		private System.Windows.Forms.RadioButton m_radTerminated;
		private System.Windows.Forms.RadioButton m_radKeepAll;
		private System.Windows.Forms.Button m_btnOK;
		private System.Windows.Forms.Button m_btnCancel;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public ConfigureParser()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			// The parser's own defaults until the caller sets stored values.
			SymbolSets = new Parse().SymbolSets;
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

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.m_listSymSets = new System.Windows.Forms.ListBox();
			this.m_txtSymSet = new System.Windows.Forms.TextBox();
			this.m_btnAdd = new System.Windows.Forms.Button();
			this.m_btnRemove = new System.Windows.Forms.Button();
			this.groupBox2 = new System.Windows.Forms.GroupBox();
			this.m_radFirstPage = new System.Windows.Forms.RadioButton();
			this.m_radTerminated = new System.Windows.Forms.RadioButton();
			this.m_radKeepAll = new System.Windows.Forms.RadioButton();
			this.m_btnOK = new System.Windows.Forms.Button();
			this.m_btnCancel = new System.Windows.Forms.Button();
			this.groupBox1.SuspendLayout();
			this.groupBox2.SuspendLayout();
			this.SuspendLayout();
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.AddRange(new System.Windows.Forms.Control[] {
																					this.m_btnRemove,
																					this.m_btnAdd,
																					this.m_txtSymSet,
																					this.m_listSymSets});
			this.groupBox1.Location = new System.Drawing.Point(8, 8);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(296, 160);
			this.groupBox1.TabIndex = 0;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "Symbol sets (PCL codes, e.g. 0u, 8u, 19u)";
			// 
			// m_listSymSets
			// 
			this.m_listSymSets.Location = new System.Drawing.Point(8, 20);
			this.m_listSymSets.Name = "m_listSymSets";
			this.m_listSymSets.Size = new System.Drawing.Size(192, 134);
			this.m_listSymSets.TabIndex = 0;
			// 
			// m_txtSymSet
			// 
			this.m_txtSymSet.Location = new System.Drawing.Point(208, 20);
			this.m_txtSymSet.Name = "m_txtSymSet";
			this.m_txtSymSet.Size = new System.Drawing.Size(80, 20);
			this.m_txtSymSet.TabIndex = 1;
			this.m_txtSymSet.Text = "";
			// 
			// m_btnAdd
			// 
			this.m_btnAdd.Location = new System.Drawing.Point(208, 48);
			this.m_btnAdd.Name = "m_btnAdd";
			this.m_btnAdd.Size = new System.Drawing.Size(80, 23);
			this.m_btnAdd.TabIndex = 2;
			this.m_btnAdd.Text = "Add";
			this.m_btnAdd.Click += new System.EventHandler(this.OnAddSymSet);
			// 
			// m_btnRemove
			// 
			this.m_btnRemove.Location = new System.Drawing.Point(208, 80);
			this.m_btnRemove.Name = "m_btnRemove";
			this.m_btnRemove.Size = new System.Drawing.Size(80, 23);
			this.m_btnRemove.TabIndex = 3;
			this.m_btnRemove.Text = "Remove";
			this.m_btnRemove.Click += new System.EventHandler(this.OnRemoveSymSet);
			// 
			// groupBox2
			// 
			this.groupBox2.Controls.AddRange(new System.Windows.Forms.Control[] {
																					this.m_radKeepAll,
																					this.m_radTerminated,
																					this.m_radFirstPage});
			this.groupBox2.Location = new System.Drawing.Point(8, 176);
			this.groupBox2.Name = "groupBox2";
			this.groupBox2.Size = new System.Drawing.Size(296, 96);
			this.groupBox2.TabIndex = 1;
			this.groupBox2.TabStop = false;
			this.groupBox2.Text = "Cover pages";
			// 
			// m_radFirstPage
			// 
			this.m_radFirstPage.Checked = true;
			this.m_radFirstPage.Location = new System.Drawing.Point(8, 20);
			this.m_radFirstPage.Name = "m_radFirstPage";
			this.m_radFirstPage.Size = new System.Drawing.Size(280, 20);
			this.m_radFirstPage.TabIndex = 0;
			this.m_radFirstPage.TabStop = true;
			this.m_radFirstPage.Text = "Stop at first parsable page";
			// 
			// m_radTerminated
			// 
			this.m_radTerminated.Location = new System.Drawing.Point(8, 44);
			this.m_radTerminated.Name = "m_radTerminated";
			this.m_radTerminated.Size = new System.Drawing.Size(280, 20);
			this.m_radTerminated.TabIndex = 1;
			this.m_radTerminated.Text = "Disregard pages until a terminator string";
			// 
			// m_radKeepAll
			// 
			this.m_radKeepAll.Location = new System.Drawing.Point(8, 68);
			this.m_radKeepAll.Name = "m_radKeepAll";
			this.m_radKeepAll.Size = new System.Drawing.Size(280, 20);
			this.m_radKeepAll.TabIndex = 2;
			this.m_radKeepAll.Text = "Keep every page that has a cover page";
			// 
			// m_btnOK
			// 
			this.m_btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.m_btnOK.Location = new System.Drawing.Point(148, 280);
			this.m_btnOK.Name = "m_btnOK";
			this.m_btnOK.TabIndex = 2;
			this.m_btnOK.Text = "OK";
			// 
			// m_btnCancel
			// 
			this.m_btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.m_btnCancel.Location = new System.Drawing.Point(229, 280);
			this.m_btnCancel.Name = "m_btnCancel";
			this.m_btnCancel.TabIndex = 3;
			this.m_btnCancel.Text = "Cancel";
			// 
			// ConfigureParser
			// 
			this.AcceptButton = this.m_btnOK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.m_btnCancel;
			this.ClientSize = new System.Drawing.Size(312, 311);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.m_btnCancel,
																		  this.m_btnOK,
																		  this.groupBox2,
																		  this.groupBox1});
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ConfigureParser";
			this.ShowInTaskbar = false;
			this.Text = "PCL Parser Options";
			this.groupBox1.ResumeLayout(false);
			this.groupBox2.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		#region EventHandlers
		/// <summary>
		/// Trims the typed code and ignores empty input and codes already listed, so the list holds
		/// no exact duplicates.
		/// </summary>
		private void OnAddSymSet(object sender, System.EventArgs e)
		{
			string sCode = m_txtSymSet.Text.Trim();
			if (sCode.Length > 0 && !m_listSymSets.Items.Contains(sCode))
			{
				try
				{
					// The parser rejects a code it has no table for.
					new Parse().SymbolSets = sCode;
					m_listSymSets.Items.Add(sCode);
					// The box is cleared only on success, so a rejected code stays in place for
					// editing.
					m_txtSymSet.Text = "";
				}
				catch (InvalidSymbolSetException)
				{
					MessageBox.Show(this, "Unknown symbol set: " + sCode, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
			}
		}

		private void OnRemoveSymSet(object sender, System.EventArgs e)
		{
			if (m_listSymSets.SelectedIndex >= 0)
			{
				m_listSymSets.Items.RemoveAt(m_listSymSets.SelectedIndex);
			}
		}
		#endregion

		/// <summary>
		/// Joins the list in display order; items "0u" and "8u" give "0u;8u", and an empty list
		/// gives an empty string.
		/// </summary>
		public string SymbolSets
		{
			get
			{
				string[] arrCodes = new string[m_listSymSets.Items.Count];
				m_listSymSets.Items.CopyTo(arrCodes, 0);
				return String.Join(";", arrCodes);
			}
			set
			{
				m_listSymSets.Items.Clear();
				if (value != null && value.Length > 0)
				{
					// Split pieces are added as they are, without the emptiness, duplicate or
					// table checks the Add button applies.
					m_listSymSets.Items.AddRange(value.Split(';'));
				}
			}
		}

		public ParserProxy.Options Option
		{
			get
			{
				if (m_radTerminated.Checked)
					return ParserProxy.Options.DISARD_UNTILL_TERMINATED;
				if (m_radKeepAll.Checked)
					return ParserProxy.Options.KEEP_ALL;
				// STOP_AT_FIRSTPAGE is also the fallback when no radio button is checked, for
				// example after the setter received a value matching none of the three.
				return ParserProxy.Options.STOP_AT_FIRSTPAGE;
			}
			set
			{
				m_radFirstPage.Checked = (value == ParserProxy.Options.STOP_AT_FIRSTPAGE);
				m_radTerminated.Checked = (value == ParserProxy.Options.DISARD_UNTILL_TERMINATED);
				m_radKeepAll.Checked = (value == ParserProxy.Options.KEEP_ALL);
			}
		}
	}
}
