using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Text;


namespace com.welnotia.ixmefen
{
	/// <summary>
	/// URLChanged Delegate
	/// </summary>
	public delegate void URLChangedEventHandler(object sender, URLChangedEventArgs e);

	/// <summary>
	/// URL Selector User control - allows you to select the current host URL parameters
	/// </summary>
	public class URLSelector : System.Windows.Forms.UserControl
	{
		#region Variables & Constants
		public event URLChangedEventHandler URLChanged;

		protected virtual void OnURLChanged(URLChangedEventArgs e)
		{
			if(URLChanged != null)
				URLChanged(this, e);
		}

		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.ComboBox cmbHost;
		private System.Windows.Forms.TextBox txtSkin;
		private System.Windows.Forms.TextBox txtURL;
		private System.Windows.Forms.CheckBox m_cbSSL;
		private System.Windows.Forms.Label lblURL;
		private bool bModified;
		private bool bMonitor;
		private int m_nPort = -1;
		private System.Windows.Forms.Label label2;
		private System.ComponentModel.Container components = null;

		#endregion

		/// <summary>
		/// Constructor
		/// </summary>
		public URLSelector()
		{
			InitializeComponent();
			bModified = false;
		}

		/// <summary>
		/// Dispose - Cleanup resources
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
		/// Build URL
		/// </summary>
		/// <param name="bAppendService">Whether to append the service path</param>
		/// <returns>The built URL, or null if it is not valid</returns>
		private string BuildURL(bool bAppendService)
		{
			string strReturn = null;

			UriBuilder builder = new UriBuilder();

			// Without this, UriBuilder keeps its default "http" scheme.
			if(m_cbSSL.Checked)
				builder.Scheme = "https";

			builder.Host = cmbHost.Text;
			builder.Port = m_nPort;

			StringBuilder buffer = new StringBuilder();

			// Adds the "ixmefen-" prefix and "-ws" suffix only when they are missing, ignoring case.
			// Skin "abc" becomes "ixmefen-abc-ws", while "IXMEFEN-abc-ws" is kept as typed.
			if(txtSkin.Text.ToLower().StartsWith("ixmefen-"))
				buffer.Append(txtSkin.Text);
			else
			{
				buffer.Append("ixmefen-");
				buffer.Append(txtSkin.Text);
			}

			if(!txtSkin.Text.ToLower().EndsWith("-ws"))
				buffer.Append("-ws");

			// Make it possible to access the monitor service too.
			if(bAppendService)
			{
				if(bMonitor)
					buffer.Append("/services/IXMEFENMonitorService");
				else
					buffer.Append("/services/IXMEFENService");
			}

			builder.Path = buffer.ToString();

			try
			{
				// A host that UriBuilder rejects throws here. The error text goes into the label
				// and null is returned, so UpdateUrl leaves the URL box and listeners untouched.
				strReturn = builder.Uri.AbsoluteUri;
			}
			catch(UriFormatException e)
			{
				lblURL.Text = e.Message;
			}

			return strReturn;
		}

		#region Properties

		/// <summary>
		/// Get/Set the host combo given an array of strings representing valid hosts
		/// </summary>
		public string[] Hosts
		{
			get 
			{
				string[] aHosts = new string[cmbHost.Items.Count];
				// Items are copied as objects, so this expects every entry to be a string.
				cmbHost.Items.CopyTo(aHosts, 0);
				return aHosts; 
			}
			set 
			{
				// Null or an empty array keeps the current host list.
				if(value != null && value.Length > 0)
				{
					cmbHost.Items.Clear();
					cmbHost.Items.AddRange(value);
				}
			}
		}

		/// <summary>
		/// Get the Absolute URl (the complete URL)
		/// </summary>
		public string AbsoluteURL 
		{
			get { return txtURL.Text; }
			set
			{
				// Setting the host, SSL and skin controls below fires their change handlers. Those
				// handlers rebuild the URL box from the parts, raise URLChanged and set bModified.
				txtURL.Text = value;
				if(value != null)
				{
					try
					{
						// Simply use the .Uri to find out the scheme in a .NET1.1 Compliant way
						Uri uri = new Uri(value);
						// Keep a non-default port, e.g. a service on a test port.
						m_nPort = uri.IsDefaultPort ? -1 : uri.Port;

							// We invariably require the host name.
						cmbHost.Text = uri.Host;
						//Ensure that the combo box listing contains the given host
						if(!cmbHost.Items.Contains(uri.Host))
							cmbHost.Items.Add(uri.Host);
						
						// ssl or not - use ssl if it's the default

						m_cbSSL.Checked = (string.Compare(uri.Scheme, "https",true) == 0);
						
						// "/ixmefen-abc-ws/services/IXMEFENService" splits to "", "ixmefen-abc-ws", ..., so
						// index 1 holds the skin.
						string[] paths = uri.AbsolutePath.Split('/');
							// Skin is the second path derived from the absolute path segment of the URL
						if(null != paths && paths.Length>=2)
							txtSkin.Text = paths[1];
					}
					catch(UriFormatException e)
					{
						lblURL.Text = e.Message;
					}
				}
				// Cleared after the controls are set, because their change handlers have just
				// marked the control as modified.
				bModified = false;
			}
		}

		/// <summary>
		/// Get the web service URL base
		/// </summary>
		public string ServiceRoot
		{
			get { return BuildURL(false); }
		}

		/// <summary>
		/// Get/Set the modified flag
		/// </summary>
		public bool Modified
		{
			// Also reports text typed directly into the URL box.
			get { return bModified || txtURL.Modified; } 
			set { bModified = value; txtURL.Modified = value; }
		}

		/// <summary>
		/// Get/Set the service type to generate. Default is IXMEFENSevice
		/// </summary>
		public bool MonitorService
		{
			get { return bMonitor; } 
			set { bMonitor = value;}
		}

		/// <summary>
		/// Set the enabled flag according to the value
		/// </summary>
		public bool Enabled
		{
			get { return txtURL.Enabled; } 
			set 
			{ 
				txtURL.Enabled = value;
				cmbHost.Enabled = value;
				txtSkin.Enabled = value;
				m_cbSSL.Enabled = value;
			}
		}

		/// <summary>
		/// Returns the checked state of the SSL CheckBox
		/// </summary>
		public bool SSLEnabled
		{
			get { return m_cbSSL.Checked; }
		}

		#endregion

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.label1 = new System.Windows.Forms.Label();
			this.cmbHost = new System.Windows.Forms.ComboBox();
			this.txtSkin = new System.Windows.Forms.TextBox();
			this.txtURL = new System.Windows.Forms.TextBox();
			this.lblURL = new System.Windows.Forms.Label();
			this.m_cbSSL = new System.Windows.Forms.CheckBox();
			this.label2 = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(330, 8);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(60, 16);
			this.label1.TabIndex = 4;
			this.label1.Text = "Enter Skin:";
			// 
			// cmbHost
			// 
			this.cmbHost.Items.AddRange(new object[] {
															 "host-a.example",
															 "host-b.example"});
			this.cmbHost.Location = new System.Drawing.Point(0, 24);
			this.cmbHost.Name = "cmbHost";
			this.cmbHost.Size = new System.Drawing.Size(280, 21);
			this.cmbHost.TabIndex = 1;
			this.cmbHost.TextChanged += new System.EventHandler(this.SelectedHostChanged);
			// 
			// txtSkin
			// 
			this.txtSkin.Location = new System.Drawing.Point(288, 24);
			this.txtSkin.Name = "txtSkin";
			this.txtSkin.Size = new System.Drawing.Size(144, 20);
			this.txtSkin.TabIndex = 2;
			this.txtSkin.Text = "";
			this.txtSkin.TextChanged += new System.EventHandler(this.SkinChanged);
			// 
			// txtURL
			// 
			this.txtURL.Location = new System.Drawing.Point(0, 64);
			this.txtURL.Name = "txtURL";
			this.txtURL.Size = new System.Drawing.Size(432, 20);
			this.txtURL.TabIndex = 4;
			this.txtURL.Text = "";
			// 
			// lblURL
			// 
			this.lblURL.Location = new System.Drawing.Point(0, 48);
			this.lblURL.Name = "lblURL";
			this.lblURL.Size = new System.Drawing.Size(432, 16);
			this.lblURL.TabIndex = 9;
			this.lblURL.Text = "Full URL";
			// 
			// m_cbSSL
			// 
			this.m_cbSSL.Checked = true;
			this.m_cbSSL.CheckState = System.Windows.Forms.CheckState.Checked;
			this.m_cbSSL.Location = new System.Drawing.Point(2, 4);
			this.m_cbSSL.Name = "m_cbSSL";
			this.m_cbSSL.Size = new System.Drawing.Size(48, 18);
			this.m_cbSSL.TabIndex = 3;
			this.m_cbSSL.Text = "SSL";
			this.m_cbSSL.CheckedChanged += new System.EventHandler(this.SSLChanged);
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(88, 8);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(104, 16);
			this.label2.TabIndex = 6;
			this.label2.Text = "Select / Enter Host";
			// 
			// URLSelector
			// 
			this.Controls.Add(this.m_cbSSL);
			this.Controls.Add(this.lblURL);
			this.Controls.Add(this.txtURL);
			this.Controls.Add(this.txtSkin);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.cmbHost);
			this.Controls.Add(this.label1);
			this.Name = "URLSelector";
			this.Size = new System.Drawing.Size(432, 96);
			this.ResumeLayout(false);

		}
		
		#endregion

		/// <summary>
		/// Rebuild the URL and notify listeners
		/// </summary>
		private void UpdateUrl()
		{
			string strURL = BuildURL(true);
			if(strURL != null)
			{
				txtURL.Text = strURL;
				lblURL.Text = "Full URL";
				// Listeners receive the URL with the service path appended, not ServiceRoot.
				OnURLChanged(new URLChangedEventArgs(strURL));
			}
		}

		/// <summary>
		/// Event Handler for a change in the selected host
		/// </summary>
		private void SelectedHostChanged(object sender, System.EventArgs e)
		{
			// The flag is set even when the rebuilt URL is invalid and nothing is raised.
			UpdateUrl();
			bModified = true;
		}

		/// <summary>
		/// Event handler for a change to the skin
		/// </summary>
		private void SkinChanged(object sender, System.EventArgs e)
		{
			UpdateUrl();
			bModified = true;
		}

		/// <summary>
		/// Event handler for the SSL checkbox
		/// </summary>
		private void SSLChanged(object sender, System.EventArgs e)
		{
			UpdateUrl();
			bModified = true;
		}
	}

	/// <summary>
	/// EventArgs class for URLChanged events
	/// </summary>
	public class URLChangedEventArgs : EventArgs
	{
		/// <summary>
		/// Member variable
		/// </summary>
		private readonly string m_sUrl;

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="sUrl">The new URL</param>
		public URLChangedEventArgs(string sUrl)
		{
			m_sUrl = sUrl;
		}

		#region Properties

		/// <summary>
		/// Return the URL 
		/// </summary>
		public string URL
		{
			get { return m_sUrl; }
		}

		#endregion

	}
}
