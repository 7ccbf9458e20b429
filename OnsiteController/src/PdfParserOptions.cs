/*
 * Edits the PDF parsing settings held in a ConfigureServiceDialog.PdfOptions object: which content
 * to parse, an optional password, and whether text parsing stops at the first page. The caller
 * assigns Options before showing the dialog, and the setter copies the stored values into the
 * radio buttons, password box and checkbox. OnOptionChanged keeps the first-page checkbox enabled
 * only while Text Only is selected. Clicking OK writes the controls back into that same object and
 * closes the dialog with DialogResult.OK, so the caller reads the result through Options.
 */
#region Using Directives

using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;


#endregion Using Directives


namespace com.welnotia.ixmefen.OnsiteController
{
    /// <summary>
    /// Summary description for PdfParserOptions.
    /// </summary>
    public class PdfParserOptions : System.Windows.Forms.Form
    {
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox m_txtPassword;
        private System.Windows.Forms.CheckBox m_cbFirstPage;
        private System.Windows.Forms.RadioButton m_radFormOnly;
        private System.Windows.Forms.RadioButton m_radTextOnly;
        private System.Windows.Forms.RadioButton m_radMixed;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.Button m_btnCancel;
        private System.Windows.Forms.Button m_btnOK;

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;

        /// <summary>
        /// Stays null until Options is set; OnOK writes straight into it, so Options must be
        /// assigned before OK can be clicked.
        /// </summary>
        private ConfigureServiceDialog.PdfOptions m_Options = null;

        public PdfParserOptions()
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
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.m_txtPassword = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.m_cbFirstPage = new System.Windows.Forms.CheckBox();
            this.m_radFormOnly = new System.Windows.Forms.RadioButton();
            this.m_radTextOnly = new System.Windows.Forms.RadioButton();
            this.m_radMixed = new System.Windows.Forms.RadioButton();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.m_btnCancel = new System.Windows.Forms.Button();
            this.m_btnOK = new System.Windows.Forms.Button();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_txtPassword
            // 
            this.m_txtPassword.Location = new System.Drawing.Point(96, 6);
            this.m_txtPassword.Name = "m_txtPassword";
            this.m_txtPassword.PasswordChar = '*';
            this.m_txtPassword.Size = new System.Drawing.Size(184, 20);
            this.m_txtPassword.TabIndex = 0;
            this.m_txtPassword.Text = "";
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(16, 8);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(72, 16);
            this.label1.TabIndex = 1;
            this.label1.Text = "Password:";
            // 
            // m_cbFirstPage
            // 
            this.m_cbFirstPage.CheckAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.m_cbFirstPage.Location = new System.Drawing.Point(128, 32);
            this.m_cbFirstPage.Name = "m_cbFirstPage";
            this.m_cbFirstPage.Size = new System.Drawing.Size(128, 16);
            this.m_cbFirstPage.TabIndex = 2;
            this.m_cbFirstPage.Text = "Text on page1 only.";
            // 
            // m_radFormOnly
            // 
            this.m_radFormOnly.Location = new System.Drawing.Point(16, 56);
            this.m_radFormOnly.Name = "m_radFormOnly";
            this.m_radFormOnly.Size = new System.Drawing.Size(104, 16);
            this.m_radFormOnly.TabIndex = 5;
            this.m_radFormOnly.Text = "Form Only";
            this.m_radFormOnly.CheckedChanged += new System.EventHandler(this.OnOptionChanged);
            // 
            // m_radTextOnly
            // 
            this.m_radTextOnly.Location = new System.Drawing.Point(16, 32);
            this.m_radTextOnly.Name = "m_radTextOnly";
            this.m_radTextOnly.Size = new System.Drawing.Size(104, 16);
            this.m_radTextOnly.TabIndex = 6;
            this.m_radTextOnly.Text = "Text Only";
            this.m_radTextOnly.CheckedChanged += new System.EventHandler(this.OnOptionChanged);
            // 
            // m_radMixed
            // 
            this.m_radMixed.Location = new System.Drawing.Point(16, 80);
            this.m_radMixed.Name = "m_radMixed";
            this.m_radMixed.Size = new System.Drawing.Size(104, 16);
            this.m_radMixed.TabIndex = 7;
            this.m_radMixed.Text = "Mixed";
            this.m_radMixed.CheckedChanged += new System.EventHandler(this.OnOptionChanged);
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.AddRange(new System.Windows.Forms.Control[] {
                                                                                    this.m_radFormOnly,
                                                                                    this.m_radTextOnly,
                                                                                    this.m_radMixed,
                                                                                    this.m_cbFirstPage});
            this.groupBox1.Location = new System.Drawing.Point(8, 40);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(272, 112);
            this.groupBox1.TabIndex = 8;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Parse";
            // 
            // m_btnCancel
            // 
            this.m_btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.m_btnCancel.Location = new System.Drawing.Point(205, 160);
            this.m_btnCancel.Name = "m_btnCancel";
            this.m_btnCancel.TabIndex = 9;
            this.m_btnCancel.Text = "Cancel";
            // 
            // m_btnOK
            // 
            this.m_btnOK.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.m_btnOK.Location = new System.Drawing.Point(120, 160);
            this.m_btnOK.Name = "m_btnOK";
            this.m_btnOK.TabIndex = 10;
            this.m_btnOK.Text = "OK";
            this.m_btnOK.Click += new System.EventHandler(this.OnOK);
            // 
            // PdfParserOptions
            // 
            this.AcceptButton = this.m_btnOK;
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.CancelButton = this.m_btnCancel;
            this.ClientSize = new System.Drawing.Size(292, 187);
            this.Controls.AddRange(new System.Windows.Forms.Control[] {
                                                                          this.m_btnOK,
                                                                          this.m_btnCancel,
                                                                          this.groupBox1,
                                                                          this.label1,
                                                                          this.m_txtPassword});
            this.Name = "PdfParserOptions";
            this.Text = "PDF Parser Options";
            this.groupBox1.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion

        #region EventHandlers
        private void OnOptionChanged(object sender, System.EventArgs e)
        {
            // Choosing Form Only or Mixed greys the checkbox out but keeps its checked state,
            // which OnOK still saves.
            m_cbFirstPage.Enabled = m_radTextOnly.Checked;
        }

        private void OnOK (object sender, System.EventArgs e)
        {
            // If no radio button is checked, PdfParseOption keeps its previous value.
            if (m_radTextOnly.Checked)
            {
                m_Options.PdfParseOption = com.welnotia.config.ParserProxy.PdfOption.POPT_TEXTONLY;
            }
            else if (m_radFormOnly.Checked)
            {
                m_Options.PdfParseOption = com.welnotia.config.ParserProxy.PdfOption.POPT_FORMONLY;
            }
            else if (m_radMixed.Checked)
            {
                m_Options.PdfParseOption = com.welnotia.config.ParserProxy.PdfOption.POPT_MIXED;
            }

            // Because the setter clears Modified after loading the stored password, the saved
            // password is replaced only when the user has typed in the box.
            if (m_txtPassword.Modified)
            {
                m_Options.PdfPassword = m_txtPassword.Text;
            }

            // Saved whatever the parse mode, even while the checkbox is disabled.
            m_Options.PdfParseFirstPage = m_cbFirstPage.Checked;

            // Setting the form's DialogResult closes the modal dialog and reports OK to the
            // caller.
            this.DialogResult = DialogResult.OK;
        }
        #endregion

        public ConfigureServiceDialog.PdfOptions Options
        {
            set
            {
                m_Options = value;	
                // A value other than these three checks no radio button, so the controls keep
                // their current selection.
                switch(m_Options.PdfParseOption)
                {
                    case com.welnotia.config.ParserProxy.PdfOption.POPT_TEXTONLY:
                            m_radTextOnly.Checked = true;
                        break;
                    case com.welnotia.config.ParserProxy.PdfOption.POPT_FORMONLY:
                            m_radFormOnly.Checked = true;
                        break;
                    case com.welnotia.config.ParserProxy.PdfOption.POPT_MIXED:
                            m_radMixed.Checked = true;
                        break;
                }
               
                m_txtPassword.Text = m_Options.PdfPassword;
                // Resets the edit flag so that loading the stored text does not count as a user
                // change in OnOK.
                m_txtPassword.Modified = false;
                m_cbFirstPage.Checked = m_Options.PdfParseFirstPage;
                // Called directly so the checkbox enablement matches the loaded mode even when no
                // radio button's state actually changed.
                OnOptionChanged(null, null);
            }
        
            get
            {
                return (m_Options);
            }
        }

    }//End Class
}//end namespace
