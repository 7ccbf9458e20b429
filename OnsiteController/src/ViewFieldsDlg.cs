/*
 * Shows a two-column table of field names and their joined values. The caller assigns Fields,
 * which replaces every row, and then shows the form. Rows sort ascending by field name, so the
 * order of the table does not matter, and the list grows with the form because it is anchored on
 * all four sides.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;

namespace com.welnotia.ixmefen.OnsiteController
{
	/// <summary>
	/// Read-only list of the fields extracted from the sample cover page and their sample values.
	/// </summary>
	public class ViewFieldsDlg : System.Windows.Forms.Form
	{
		private System.Windows.Forms.ListView m_listFields;
		private System.Windows.Forms.ColumnHeader m_colField;
		private System.Windows.Forms.ColumnHeader m_colValues;
		private System.Windows.Forms.Button m_btnClose;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public ViewFieldsDlg()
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

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.m_listFields = new System.Windows.Forms.ListView();
			this.m_colField = new System.Windows.Forms.ColumnHeader();
			this.m_colValues = new System.Windows.Forms.ColumnHeader();
			this.m_btnClose = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// m_listFields
			// 
			this.m_listFields.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.m_listFields.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
																						   this.m_colField,
																						   this.m_colValues});
			this.m_listFields.FullRowSelect = true;
			this.m_listFields.GridLines = true;
			this.m_listFields.Location = new System.Drawing.Point(8, 8);
			this.m_listFields.Name = "m_listFields";
			this.m_listFields.Size = new System.Drawing.Size(416, 248);
			this.m_listFields.Sorting = System.Windows.Forms.SortOrder.Ascending;
			this.m_listFields.TabIndex = 0;
			this.m_listFields.View = System.Windows.Forms.View.Details;
			// 
			// m_colField
			// 
			this.m_colField.Text = "Field";
			this.m_colField.Width = 140;
			// 
			// m_colValues
			// 
			this.m_colValues.Text = "Sample values";
			this.m_colValues.Width = 270;
			// 
			// m_btnClose
			// 
			this.m_btnClose.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.m_btnClose.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.m_btnClose.Location = new System.Drawing.Point(349, 264);
			this.m_btnClose.Name = "m_btnClose";
			this.m_btnClose.TabIndex = 1;
			this.m_btnClose.Text = "Close";
			// 
			// ViewFieldsDlg
			// 
			this.AcceptButton = this.m_btnClose;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.m_btnClose;
			this.ClientSize = new System.Drawing.Size(432, 293);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.m_btnClose,
																		  this.m_listFields});
			this.MinimizeBox = false;
			this.Name = "ViewFieldsDlg";
			this.ShowInTaskbar = false;
			this.Text = "Extracted Fields";
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// The field table: field name to an ArrayList of the values found for it.
		/// </summary>
		public Hashtable Fields
		{
			set
			{
				// Cleared first, so assigning twice never mixes tables; a null table throws in the
				// foreach after the clear.
				m_listFields.Items.Clear();
				foreach (DictionaryEntry entry in value)
				{
					ListViewItem item = new ListViewItem((string)entry.Key);
					// Keys must be strings and values ArrayLists of strings, or the casts throw.
					// ["A", "B"] becomes "A; B", and an empty list gives an empty cell.
					item.SubItems.Add(String.Join("; ", (string[])((ArrayList)entry.Value).ToArray(typeof(string))));
					m_listFields.Items.Add(item);
				}
			}
		}
	}
}
