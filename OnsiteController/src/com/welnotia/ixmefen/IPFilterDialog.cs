/*
 * Collects one IPv4 filter from the user, either a single address or an address plus net mask. Two
 * radio buttons switch between the modes, and OnIPTypeChanged enables only the group box for the
 * selected mode. While a range is being edited, OnRangeChanged shows the lowest and highest
 * addresses that IPRange computes from the address and mask. OnOK validates the fields of the
 * selected mode and closes with DialogResult.OK only when they are valid. The caller then reads
 * Range, which builds a new IPRange from the current control values.
 */
#region Using Directives

using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Net;

using com.welnotia.config;
#endregion


namespace com.welnotia.ixmefen
{
    /// <summary>
    /// Summary description for IPFilterDialog.
    /// </summary>
    public class IPFilterDialog : System.Windows.Forms.Form
    {
        /// <summary>
        /// Address used when Single Address is selected.
        /// </summary>
        private com.welnotia.controls.IPAddressEdit m_ipFilter;
        private System.Windows.Forms.RadioButton m_radIP;
        /// <summary>
        /// Base address of a range, paired with m_ipMask.
        /// </summary>
        private com.welnotia.controls.IPAddressEdit m_ipRange;
        private System.Windows.Forms.RadioButton m_radIPRange;
        private System.Windows.Forms.GroupBox m_grpIP;
        private System.Windows.Forms.GroupBox m_grpRange;
        /// <summary>
        /// Shows the computed "min -&gt; max" span and starts as "No Range".
        /// </summary>
        private System.Windows.Forms.Label m_lblRange;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label3;
        private com.welnotia.controls.IPAddressEdit m_ipMask;
        private System.Windows.Forms.Button m_btnOK;
        private System.Windows.Forms.Button m_btnCancel;

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;
        public IPFilterDialog()
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
            
            // Syncs the group boxes with the designer's initial selection, where Single Address is
            // checked, so the range group starts disabled.
            OnIPTypeChanged(null, null);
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
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(IPFilterDialog));
            this.m_grpIP = new System.Windows.Forms.GroupBox();
            this.label3 = new System.Windows.Forms.Label();
            this.m_ipFilter = new com.welnotia.controls.IPAddressEdit();
            this.m_radIP = new System.Windows.Forms.RadioButton();
            this.m_grpRange = new System.Windows.Forms.GroupBox();
            this.m_ipMask = new com.welnotia.controls.IPAddressEdit();
            this.label2 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.m_lblRange = new System.Windows.Forms.Label();
            this.m_ipRange = new com.welnotia.controls.IPAddressEdit();
            this.m_radIPRange = new System.Windows.Forms.RadioButton();
            this.m_btnOK = new System.Windows.Forms.Button();
            this.m_btnCancel = new System.Windows.Forms.Button();
            this.m_grpIP.SuspendLayout();
            this.m_grpRange.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_grpIP
            // 
            this.m_grpIP.Controls.AddRange(new System.Windows.Forms.Control[] {
                                                                                  this.label3,
                                                                                  this.m_ipFilter});
            this.m_grpIP.Location = new System.Drawing.Point(12, 8);
            this.m_grpIP.Name = "m_grpIP";
            this.m_grpIP.Size = new System.Drawing.Size(220, 56);
            this.m_grpIP.TabIndex = 3;
            this.m_grpIP.TabStop = false;
            // 
            // label3
            // 
            this.label3.Location = new System.Drawing.Point(8, 28);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(64, 16);
            this.label3.TabIndex = 6;
            this.label3.Text = "IP Address:";
            // 
            // m_ipFilter
            // 
            this.m_ipFilter.Address = "0.0.0.0";
            this.m_ipFilter.AddressValue = ((System.Net.IPAddress)(resources.GetObject("m_ipFilter.AddressValue")));
            this.m_ipFilter.Location = new System.Drawing.Point(80, 24);
            this.m_ipFilter.Modified = false;
            this.m_ipFilter.Name = "m_ipFilter";
            this.m_ipFilter.Size = new System.Drawing.Size(120, 24);
            this.m_ipFilter.TabIndex = 4;
            // 
            // m_radIP
            // 
            this.m_radIP.Checked = true;
            this.m_radIP.Location = new System.Drawing.Point(16, 0);
            this.m_radIP.Name = "m_radIP";
            this.m_radIP.Size = new System.Drawing.Size(104, 32);
            this.m_radIP.TabIndex = 3;
            this.m_radIP.TabStop = true;
            this.m_radIP.Text = "Single Address";
            this.m_radIP.CheckedChanged += new System.EventHandler(this.OnIPTypeChanged);
            // 
            // m_grpRange
            // 
            this.m_grpRange.Controls.AddRange(new System.Windows.Forms.Control[] {
                                                                                     this.m_ipMask,
                                                                                     this.label2,
                                                                                     this.label1,
                                                                                     this.m_lblRange,
                                                                                     this.m_ipRange});
            this.m_grpRange.Location = new System.Drawing.Point(12, 80);
            this.m_grpRange.Name = "m_grpRange";
            this.m_grpRange.Size = new System.Drawing.Size(220, 120);
            this.m_grpRange.TabIndex = 4;
            this.m_grpRange.TabStop = false;
            // 
            // m_ipMask
            // 
            this.m_ipMask.Address = "0.0.0.0";
            this.m_ipMask.AddressValue = ((System.Net.IPAddress)(resources.GetObject("m_ipMask.AddressValue")));
            this.m_ipMask.Location = new System.Drawing.Point(80, 56);
            this.m_ipMask.Modified = false;
            this.m_ipMask.Name = "m_ipMask";
            this.m_ipMask.Size = new System.Drawing.Size(120, 22);
            this.m_ipMask.TabIndex = 7;
            this.m_ipMask.AddressChanged += new com.welnotia.controls.AddressChangedEventHandler(this.OnRangeChanged);
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(8, 59);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(56, 16);
            this.label2.TabIndex = 6;
            this.label2.Text = "Net Mask:";
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(8, 27);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(64, 16);
            this.label1.TabIndex = 5;
            this.label1.Text = "IP Address:";
            // 
            // m_lblRange
            // 
            this.m_lblRange.Location = new System.Drawing.Point(8, 88);
            this.m_lblRange.Name = "m_lblRange";
            this.m_lblRange.Size = new System.Drawing.Size(200, 16);
            this.m_lblRange.TabIndex = 3;
            this.m_lblRange.Text = "No Range";
            this.m_lblRange.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // m_ipRange
            // 
            this.m_ipRange.Address = "0.0.0.0";
            this.m_ipRange.AddressValue = ((System.Net.IPAddress)(resources.GetObject("m_ipRange.AddressValue")));
            this.m_ipRange.Location = new System.Drawing.Point(80, 24);
            this.m_ipRange.Modified = false;
            this.m_ipRange.Name = "m_ipRange";
            this.m_ipRange.Size = new System.Drawing.Size(120, 22);
            this.m_ipRange.TabIndex = 2;
            this.m_ipRange.AddressChanged += new com.welnotia.controls.AddressChangedEventHandler(this.OnRangeChanged);
            // 
            // m_radIPRange
            // 
            this.m_radIPRange.Location = new System.Drawing.Point(16, 72);
            this.m_radIPRange.Name = "m_radIPRange";
            this.m_radIPRange.Size = new System.Drawing.Size(104, 32);
            this.m_radIPRange.TabIndex = 6;
            this.m_radIPRange.Text = "Address Range";
            this.m_radIPRange.CheckedChanged += new System.EventHandler(this.OnIPTypeChanged);
            // 
            // m_btnOK
            // 
            this.m_btnOK.Location = new System.Drawing.Point(128, 208);
            this.m_btnOK.Name = "m_btnOK";
            this.m_btnOK.TabIndex = 7;
            this.m_btnOK.Text = "OK";
            this.m_btnOK.Click += new System.EventHandler(this.OnOK);
            // 
            // m_btnCancel
            // 
            this.m_btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.m_btnCancel.Location = new System.Drawing.Point(40, 208);
            this.m_btnCancel.Name = "m_btnCancel";
            this.m_btnCancel.TabIndex = 8;
            this.m_btnCancel.Text = "Cancel";
            // 
            // IPFilterDialog
            // 
            this.AcceptButton = this.m_btnOK;
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.CancelButton = this.m_btnCancel;
            this.ClientSize = new System.Drawing.Size(248, 237);
            this.Controls.AddRange(new System.Windows.Forms.Control[] {
                                                                          this.m_btnCancel,
                                                                          this.m_btnOK,
                                                                          this.m_radIPRange,
                                                                          this.m_radIP,
                                                                          this.m_grpRange,
                                                                          this.m_grpIP});
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "IPFilterDialog";
            this.Text = "Add IP Filter";
            this.m_grpIP.ResumeLayout(false);
            this.m_grpRange.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion

        #region EventHandlers
        private void OnIPTypeChanged(object sender, EventArgs e)
        {
            // Both radio buttons share this handler, and each group box is enabled only while its
            // own radio button is checked.
            m_grpRange.Enabled = m_radIPRange.Checked;
            m_grpIP.Enabled    = m_radIP.Checked;
        }

        private void OnRangeChanged(object sender, EventArgs e)
        {
            // When either field is invalid, the label keeps whatever text it showed before.
            if (m_ipRange.Valid && m_ipMask.Valid)
            {
                IPRange range = new IPRange(m_ipRange.AddressValue, m_ipMask.AddressValue);

                IPAddress maxVal = range.Max;
                IPAddress minVal = range.Min;

                // Min and Max come from IPRange, built from the base address and mask.
                m_lblRange.Text = minVal.ToString() + " -> " + maxVal.ToString();
            }

            return;
        }

        private void OnOK(object sender, EventArgs e)
        {
            // The OK button has no DialogResult of its own, so returning early after a failed
            // check leaves the dialog open with focus on the bad field.
            if (m_radIP.Checked)
            {
                if (!m_ipFilter.Valid)
                {
                    MessageBox.Show(this, "Please enter a valid IP");
                    m_ipFilter.Focus();
                    return;
                }
            }

            // Checks the address before the mask, so focus goes to the first invalid field.
            if (m_radIPRange.Checked)
            {
                if (!m_ipRange.Valid)
                {
                    MessageBox.Show(this, "Please enter a valid IP");
                    m_ipRange.Focus();
                    return;
                }

                if (!m_ipMask.Valid)
                {
                    MessageBox.Show(this, "Please enter a NetMask");
                    m_ipMask.Focus();
                    return;
                }

                this.DialogResult = DialogResult.OK;

            }//if ipRanged

            this.DialogResult = DialogResult.OK;
        }
        #endregion


        /// <summary>
        /// Builds a new IPRange on each read, using the one-argument constructor for a single
        /// address or the address and mask for a range. Returns null when the selected mode's
        /// fields are not valid.
        /// </summary>
        internal IPRange Range
        {
            get
            {
                IPRange range = null;

                if (m_radIP.Checked && m_ipFilter.Valid)
                {
                    range = new IPRange(m_ipFilter.AddressValue);
                }
                else if (m_radIPRange.Checked && m_ipRange.Valid && m_ipMask.Valid)
                {
                    range = new IPRange(m_ipRange.AddressValue, m_ipMask.AddressValue);
                }

                return (range);
            }
        }


    }//End Class
}//end namespace
