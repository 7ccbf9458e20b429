/*
 * Provides a list-editing control whose entries are checked against the kind chosen by ListType,
 * plus the event data it raises when the user changes the list. Two enable rules always hold: Add
 * is on only when the trimmed entry is valid and not already listed, and Remove only when a row is
 * selected. Every change to the text, selection, type or contents reruns OnEntryChanged or
 * OnSelectionChanged to restore them. ListChanged carries the action and the string that was added
 * or removed.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;

namespace com.welnotia.controls
{
	/// <summary>
	/// What the entries of a ListEditor are: DNS server IPv4 addresses, e-mail addresses or
	/// host names.
	/// </summary>
	public enum ListEditorType { DNSIP, Address, FQDN }

	public delegate void ListChangedEventHandler( object sender, ListEditorEventArgs e );

	public class ListEditorEventArgs : EventArgs
	{
		public enum EditAction { ADD, REMOVE }

		private EditAction m_action;
		private string m_sValue;

		public ListEditorEventArgs( EditAction action, string sValue )
		{
			m_action = action;
			m_sValue = sValue;
		}

		public EditAction Action
		{
			get { return m_action; }
		}

		public string Value
		{
			get { return m_sValue; }
		}
	}

	/// <summary>
	/// An entry box with Add and Remove over a list. ListChanged is raised only for the user's
	/// Add and Remove, never when Values is assigned; Values is copied in and out.
	/// </summary>
	public class ListEditor : System.Windows.Forms.UserControl
	{
		private System.Windows.Forms.TextBox m_txtEntry;
		private System.Windows.Forms.Button m_btnAdd;
		private System.Windows.Forms.Button m_btnRemove;
		private System.Windows.Forms.ListBox m_listValues;
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// With the default DNSIP, a control whose ListType is never set accepts only IPv4
		/// addresses.
		/// </summary>
		private ListEditorType m_listType = ListEditorType.DNSIP;

		public event ListChangedEventHandler ListChanged;

		public ListEditor()
		{
			InitializeComponent();
			// Sets the starting states: Add is off because the box is empty, and Remove is off
			// because nothing is selected.
			OnEntryChanged( null, null );
			OnSelectionChanged( null, null );
		}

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

		#region Component Designer generated code
		private void InitializeComponent()
		{
			this.m_txtEntry = new System.Windows.Forms.TextBox();
			this.m_btnAdd = new System.Windows.Forms.Button();
			this.m_btnRemove = new System.Windows.Forms.Button();
			this.m_listValues = new System.Windows.Forms.ListBox();
			this.SuspendLayout();
			// 
			// m_txtEntry
			// 
			this.m_txtEntry.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.m_txtEntry.Location = new System.Drawing.Point(0, 0);
			this.m_txtEntry.Name = "m_txtEntry";
			this.m_txtEntry.Size = new System.Drawing.Size(120, 20);
			this.m_txtEntry.TabIndex = 0;
			this.m_txtEntry.TextChanged += new System.EventHandler(this.OnEntryChanged);
			// 
			// m_btnAdd
			// 
			this.m_btnAdd.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.m_btnAdd.Location = new System.Drawing.Point(124, 0);
			this.m_btnAdd.Name = "m_btnAdd";
			this.m_btnAdd.Size = new System.Drawing.Size(60, 23);
			this.m_btnAdd.TabIndex = 1;
			this.m_btnAdd.Text = "Add";
			this.m_btnAdd.Click += new System.EventHandler(this.OnAdd);
			// 
			// m_listValues
			// 
			this.m_listValues.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.m_listValues.IntegralHeight = false;
			this.m_listValues.Location = new System.Drawing.Point(0, 26);
			this.m_listValues.Name = "m_listValues";
			this.m_listValues.Size = new System.Drawing.Size(120, 70);
			this.m_listValues.TabIndex = 2;
			this.m_listValues.SelectedIndexChanged += new System.EventHandler(this.OnSelectionChanged);
			// 
			// m_btnRemove
			// 
			this.m_btnRemove.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.m_btnRemove.Location = new System.Drawing.Point(124, 26);
			this.m_btnRemove.Name = "m_btnRemove";
			this.m_btnRemove.Size = new System.Drawing.Size(60, 23);
			this.m_btnRemove.TabIndex = 3;
			this.m_btnRemove.Text = "Remove";
			this.m_btnRemove.Click += new System.EventHandler(this.OnRemove);
			// 
			// ListEditor
			// 
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.m_txtEntry,
																		  this.m_btnAdd,
																		  this.m_listValues,
																		  this.m_btnRemove});
			this.Name = "ListEditor";
			this.Size = new System.Drawing.Size(184, 96);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion

		#region Properties
		public ListEditorType ListType
		{
			get { return m_listType; }
			set
			{
				m_listType = value;
				// Revalidates the current text, since an entry valid under the old type may be
				// invalid under the new one.
				OnEntryChanged( null, null );
			}
		}

		/// <summary>
		/// A copy of the entries. Assigning copies the given list and raises no ListChanged.
		/// </summary>
		public ArrayList Values
		{
			// A new ArrayList on every read, so changing the returned list does not touch the
			// control.
			get { return new ArrayList( m_listValues.Items ); }
			set
			{
				m_listValues.Items.Clear();
				if ( value != null )
					m_listValues.Items.AddRange( value.ToArray() );
				// Both rules are recomputed, because new contents can turn the typed entry into a
				// duplicate and Clear drops the selection.
				OnEntryChanged( null, null );
				OnSelectionChanged( null, null );
			}
		}
		#endregion

		/// <summary>
		/// DNSIP takes an IPv4 address, Address an e-mail address and FQDN a host name.
		/// </summary>
		private bool IsValidEntry( string sEntry )
		{
			if ( sEntry == null || sEntry.Length == 0 )
				return false;
			switch ( m_listType )
			{
				case ListEditorType.DNSIP:
					IPAddress ip;
					return IPAddress.TryParse( sEntry, out ip ) &&
						ip.AddressFamily == AddressFamily.InterNetwork &&
						sEntry.Split( '.' ).Length == 4;
				case ListEditorType.Address:
					int idx = sEntry.IndexOf( '@' );
					return idx > 0 && idx == sEntry.LastIndexOf( '@' ) &&
						Uri.CheckHostName( sEntry.Substring( idx + 1 ) ) == UriHostNameType.Dns &&
						sEntry.IndexOf( ' ' ) < 0;
				case ListEditorType.FQDN:
					// IP literals fail, because CheckHostName reports them as IPv4 or IPv6, not
					// Dns.
					return Uri.CheckHostName( sEntry ) == UriHostNameType.Dns;
			}
			return false;
		}

		private void OnEntryChanged( object sender, System.EventArgs e )
		{
			// Trimmed, so " a.b " and "a.b" count as the same entry. Contains uses string
			// equality, so "A.b" and "a.b" are distinct.
			string sEntry = m_txtEntry.Text.Trim();
			m_btnAdd.Enabled = IsValidEntry( sEntry ) && ! m_listValues.Items.Contains( sEntry );
		}

		private void OnSelectionChanged( object sender, System.EventArgs e )
		{
			m_btnRemove.Enabled = m_listValues.SelectedIndex >= 0;
		}

		private void OnAdd( object sender, System.EventArgs e )
		{
			string sEntry = m_txtEntry.Text.Trim();
			// Applies the same test as OnEntryChanged, so a stale button state can still never add
			// an invalid or duplicate entry.
			if ( IsValidEntry( sEntry ) && ! m_listValues.Items.Contains( sEntry ) )
			{
				m_listValues.Items.Add( sEntry );
				// Clearing the box fires TextChanged, which disables Add again.
				m_txtEntry.Text = "";
				if ( ListChanged != null )
					ListChanged( this, new ListEditorEventArgs( ListEditorEventArgs.EditAction.ADD, sEntry ) );
			}
		}

		private void OnRemove( object sender, System.EventArgs e )
		{
			if ( m_listValues.SelectedIndex >= 0 )
			{
				// Read before RemoveAt, so the event can report the removed string.
				string sEntry = (string)m_listValues.SelectedItem;
				m_listValues.Items.RemoveAt( m_listValues.SelectedIndex );
				// Removal may leave no selection and may stop the typed entry from being a
				// duplicate, so both rules are recomputed.
				OnSelectionChanged( null, null );
				OnEntryChanged( null, null );
				if ( ListChanged != null )
					ListChanged( this, new ListEditorEventArgs( ListEditorEventArgs.EditAction.REMOVE, sEntry ) );
			}
		}
	}
}
