/*
 * Edits an IPv4 address as four NumericTextBox fields, one per octet, each capped at 255 and three
 * characters. A text change in any field raises AddressChanged. Validating keeps focus in a field
 * whose text is not a byte. Address joins the four Values with dots, and AddressValue converts to
 * and from IPAddress through it. Modified, Enabled and Valid are true when any one field makes
 * them true.
 */
using System;
using System.Net;
using System.Drawing;
using System.Text;
using System.ComponentModel;
using System.Windows.Forms;


namespace com.welnotia.controls
{
	public delegate void AddressChangedEventHandler(object sender, System.EventArgs e);

	/// <summary>
	/// User control to edit IP addresses
	/// </summary>
	public class IPAddressEdit : System.Windows.Forms.UserControl
	{
		#region Variables & Constants

		public event AddressChangedEventHandler AddressChanged;

		protected virtual void OnAddressChanged(System.EventArgs e)
		{
			if(AddressChanged != null)
				AddressChanged(this, e);
		}

		/// <summary>
		/// Octets left to right at x 0, 32, 64 and 96; Address reads and writes them as bytes 0 to
		/// 3.
		/// </summary>
		private NumericTextBox m_txtByte0;
		private NumericTextBox m_txtByte1;
		private NumericTextBox m_txtByte2;
		private NumericTextBox m_txtByte3;

		private System.ComponentModel.Container components = null;

		#endregion

		/// <summary>
		/// Constructor
		/// </summary>
		public IPAddressEdit()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Dispose - cleanup resources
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

		/// <summary>
		/// Initialise the components of the user control
		/// </summary>
		private void InitializeComponent()
		{
			this.m_txtByte0 = new NumericTextBox();
			this.m_txtByte1 = new NumericTextBox();
			this.m_txtByte2 = new NumericTextBox();
			this.m_txtByte3 = new NumericTextBox();
			this.SuspendLayout();
			// 
			// m_txtByte0
			// 
			this.m_txtByte0.Location = new System.Drawing.Point(0, 0);
			this.m_txtByte0.Maximum = 255;
			this.m_txtByte0.MaxLength = 3;
			this.m_txtByte0.Name = "m_txtByte0";
			this.m_txtByte0.Size = new System.Drawing.Size(24, 20);
			this.m_txtByte0.TabIndex = 0;
			this.m_txtByte0.Text = "";
			this.m_txtByte0.Value = -2147483648;
			this.m_txtByte0.Validating += new System.ComponentModel.CancelEventHandler(this.OnValidateByte);
			this.m_txtByte0.TextChanged += new System.EventHandler(this.OnTextChanged);
			// 
			// m_txtByte1
			// 
			this.m_txtByte1.Location = new System.Drawing.Point(32, 0);
			this.m_txtByte1.Maximum = 255;
			this.m_txtByte1.MaxLength = 3;
			this.m_txtByte1.Name = "m_txtByte1";
			this.m_txtByte1.Size = new System.Drawing.Size(24, 20);
			this.m_txtByte1.TabIndex = 1;
			this.m_txtByte1.Text = "";
			this.m_txtByte1.Value = -2147483648;
			this.m_txtByte1.Validating += new System.ComponentModel.CancelEventHandler(this.OnValidateByte);
			this.m_txtByte1.TextChanged += new System.EventHandler(this.OnTextChanged);
			// 
			// m_txtByte2
			// 
			this.m_txtByte2.Location = new System.Drawing.Point(64, 0);
			this.m_txtByte2.Maximum = 255;
			this.m_txtByte2.MaxLength = 3;
			this.m_txtByte2.Name = "m_txtByte2";
			this.m_txtByte2.Size = new System.Drawing.Size(24, 20);
			this.m_txtByte2.TabIndex = 2;
			this.m_txtByte2.Text = "";
			this.m_txtByte2.Value = -2147483648;
			this.m_txtByte2.Validating += new System.ComponentModel.CancelEventHandler(this.OnValidateByte);
			this.m_txtByte2.TextChanged += new System.EventHandler(this.OnTextChanged);
			// 
			// m_txtByte3
			// 
			this.m_txtByte3.Location = new System.Drawing.Point(96, 0);
			this.m_txtByte3.Maximum = 255;
			this.m_txtByte3.MaxLength = 3;
			this.m_txtByte3.Name = "m_txtByte3";
			this.m_txtByte3.Size = new System.Drawing.Size(24, 20);
			this.m_txtByte3.TabIndex = 3;
			this.m_txtByte3.Text = "";
			this.m_txtByte3.Value = -2147483648;
			this.m_txtByte3.Validating += new System.ComponentModel.CancelEventHandler(this.OnValidateByte);
			this.m_txtByte3.TextChanged += new System.EventHandler(this.OnTextChanged);
			// 
			// IPAddressEdit
			// 
			this.Controls.Add(this.m_txtByte3);
			this.Controls.Add(this.m_txtByte2);
			this.Controls.Add(this.m_txtByte1);
			this.Controls.Add(this.m_txtByte0);
			this.Name = "IPAddressEdit";
			this.Size = new System.Drawing.Size(120, 22);
			this.ResumeLayout(false);

		}

		/// <summary>
		/// Validate that the byte is a valid byte between 0 and 255
		/// </summary>
		/// <param name="sender">The textbox that generated this event</param>
		/// <param name="e"></param>
		private void OnValidateByte(object sender, System.ComponentModel.CancelEventArgs e)
		{
			string strByteVal = ((TextBox)sender).Text;

			// byte.Parse throws on empty text, non-digits and anything above 255, so "256" sets
			// Cancel and focus stays in that field.
			try
			{
				byte.Parse(strByteVal);
			}
			catch(Exception)
			{
				e.Cancel = true;				// Out of range
			}
		}

		/// <summary>
		/// Raise the AddressChanged event when any part of the address changes
		/// </summary>
		private void OnTextChanged(object sender, System.EventArgs e)
		{
			// Runs on every keystroke and also when a setter writes Value, so assigning Address
			// can raise the event once per field whose text changes.
			OnAddressChanged(e);
		}


		#region Properties

		/// <summary>
		/// Get/Set the IP address as a string
		/// </summary>
		[Description("Get/Set the IP address to edit")]
		public string Address
		{
			get 
			{ 
				StringBuilder buildStr = new StringBuilder();

				buildStr.Append((byte) m_txtByte0.Value);
				buildStr.Append(".");
				buildStr.Append((byte) m_txtByte1.Value);
				buildStr.Append(".");
				buildStr.Append((byte) m_txtByte2.Value);
				buildStr.Append(".");
				buildStr.Append((byte) m_txtByte3.Value);
				return buildStr.ToString(); 
			}
			set 
			{ 
				// Null or empty input leaves the fields unchanged, and text IPAddress cannot parse
				// is ignored, so the previous address stays.
				if(value != null && value.Length > 0)
				{
					try
					{
						IPAddress ipAddr = IPAddress.Parse(value);
						byte[] aBytes = ipAddr.GetAddressBytes();

						m_txtByte0.Value = aBytes[0];
						m_txtByte1.Value = aBytes[1];
						m_txtByte2.Value = aBytes[2];
						m_txtByte3.Value = aBytes[3];
					}
					catch(FormatException)
					{
						//no need to do anything here
					}
				}
			}
		}

		/// <summary>
		/// Get/Set the IP address as an IPAddress object
		/// </summary>
		[Description("Get/Set the IP address to edit")]
		public IPAddress AddressValue
		{
			// Goes through the dotted Address string, so empty fields come back as 0.
			get { return IPAddress.Parse(Address); } 
			set 
			{ 
				byte[] aBytes = value.GetAddressBytes();
				m_txtByte0.Value = aBytes[0];
				m_txtByte1.Value = aBytes[1];
				m_txtByte2.Value = aBytes[2];
				m_txtByte3.Value = aBytes[3];
			}
		}

		[Description("Get/Set the modified flag")]
		public bool Modified
		{
			get { return m_txtByte3.Modified || m_txtByte2.Modified || m_txtByte1.Modified || m_txtByte0.Modified; } 
			set 
			{ 
				m_txtByte3.Modified = value;
				m_txtByte2.Modified = value;
				m_txtByte1.Modified = value;
				m_txtByte0.Modified = value;
			}
		}

		[Description("Get/Set the enabled flag")]
		public bool Enabled
		{
			get { return m_txtByte3.Enabled || m_txtByte2.Enabled || m_txtByte1.Enabled || m_txtByte0.Enabled; } 
			set 
			{ 
				m_txtByte3.Enabled = value;
				m_txtByte2.Enabled = value;
				m_txtByte1.Enabled = value;
				m_txtByte0.Enabled = value;
			}
		}

		[Description("Is there a valid IP address ")]
		public bool Valid
		{
			get { return m_txtByte0.Value > 0 || m_txtByte1.Value > 0 || m_txtByte2.Value > 0 || m_txtByte3.Value > 0; } 
		}
		#endregion
	}
}
