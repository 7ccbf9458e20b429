using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Diagnostics;

namespace com.welnotia.controls
{
	/// <summary>
	/// Textbox which only allows digits to be entered; '.' moves to the next control.
	/// </summary>
	public class NumericTextBox : TextBox
	{
		/// <summary>
		/// Only WM_CHAR is filtered, so key-down messages and pasted text are not checked here.
		/// </summary>
		private const int WM_CHAR = 0x102;			// Windows message for a character being pressed

		private const char CHAR_BACK	= (char) 0x08;
		private const char CHAR_TAB		= (char) 0x09;
		private const char CHAR_CLEAR	= (char) 0x0C;
		private const char CHAR_RETURN  = (char) 0x0D;
		private const char CHAR_DOT		= (char) 0x2E;

		private int		m_nMin;
		private int		m_nMax = Int32.MaxValue;

		private System.ComponentModel.Container components = null;

		public NumericTextBox()
		{
			InitializeComponent();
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

		private void InitializeComponent()
		{
			// 
			// NumericTextBox
			// 
			components = new System.ComponentModel.Container();
		}

		protected override void WndProc(ref Message message) 
		{
			if(message.Msg == WM_CHAR)					// Test for a key being pressed inside this text box
			{
				// For WM_CHAR, WParam carries the character code.
				char theChar = (char)(int)message.WParam; // Get the character pressed

				if(Char.IsDigit(theChar))				// If this a numeric then ...
				{
					// Builds the text as it would be after the keystroke by replacing the
					// selection with the typed digit. The range check runs on that result rather
					// than on the current text.
					string theOldString = this.Text.Remove(this.SelectionStart, this.SelectionLength);	
					string theNewString =  new String(theChar, 1);
				
					// Check that the string is between our Min and Max range

					string theNewText = theOldString.Insert(this.SelectionStart, theNewString);

					// With Minimum 0 and Maximum 255, typing '6' after "25" gives "256", so the
					// keystroke is dropped. A result past Int32 range makes Parse throw, and that
					// keystroke is dropped too. A result below Minimum is kept while one more digit
					// would stay within Maximum, so with Minimum 100 the "1" of "150" can be typed.
					int nValue = m_nMin;
					try
					{
						nValue = Int32.Parse(theNewText);
						if((nValue >= m_nMin || nValue <= m_nMax / 10) && nValue <= m_nMax)
							base.WndProc(ref message);
					}
					catch (Exception)
					{
					}
				}
				else									// Look for and handle special characters
				{
					switch(theChar)
					{
					case CHAR_BACK:
					case CHAR_RETURN:
					case CHAR_TAB:
					case CHAR_CLEAR:
						base.WndProc(ref message);	// Process these characters normally
						break;

					// '.' is never inserted. It moves focus to the next control in tab order, so
					// an address can be typed straight across several boxes.
					case CHAR_DOT:					// see if we can move to the next control
						{
							Control ctrl = (Parent != null) ? Parent.GetNextControl(this, true) : null;
							if(ctrl != null)
								ctrl.Focus();
						}
						break;

					default:						// Discard all other characters
						break;
					}
				}
			}
			else
				base.WndProc(ref message);			// let the normal handler deal with this message
		}


		#region Properties

		[DefaultValue(0)]
		[Description("Get/Set Minimum value allowed")]
		public int Minimum
		{
			get { return m_nMin; } 
			set { m_nMin = value; }
		}

		[DefaultValue(Int32.MaxValue)]
		[Description("Get/Set Maximum value allowed")]
		public int Maximum
		{
			get { return m_nMax; } 
			set { m_nMax = value; }
		}

		[Description("Get/Set the numeric value of this edit")]
		public int Value
		{
            // An empty box, or text that is no number (pasted or set through Text), returns
            // Int32.MinValue, which callers must treat as "no value".
            get  { 
				   int nValue;
				   if(this.Text.Length > 0 && Int32.TryParse(this.Text, out nValue))
				   	  return nValue; 
				   else
					   return Int32.MinValue;
                 } 
			// A value outside Minimum..Maximum is ignored and the text is left unchanged.
			set  { 
					if(value >= m_nMin && value <= m_nMax)
						this.Text = Convert.ToString(value); 
                 }
		}
		#endregion
	}
}
