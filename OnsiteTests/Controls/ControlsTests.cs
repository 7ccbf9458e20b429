/*
 * Exercises the digit-only NumericTextBox and the IPAddressEdit by sending each character through
 * the control's protected WndProc as a WM_CHAR message. The controls' own key filtering therefore
 * runs as it does for typed input. The editor's private byte boxes are reached by reflection.
 */
using System;
using System.ComponentModel;
using System.Net;
using System.Reflection;
using System.Windows.Forms;
using com.welnotia.controls;
using Xunit;

namespace OnsiteTests.Controls
{
	/// <summary>
	/// The digit-only boxes and the IP address editor, fed keystrokes as WM_CHAR messages.
	/// </summary>
	[Collection("OnsiteRegistry")]
	public class ControlsTests
	{
		private const BindingFlags ANY = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;
		private const int WM_CHAR = 0x102;

		private static void Key(TextBox box, string sKeys)
		{
			MethodInfo wndProc = box.GetType().GetMethod("WndProc", ANY);
			foreach (char ch in sKeys)
			{
				// Reading box.Handle creates the window if it does not exist yet; the character
				// code travels in WParam.
				object[] args = { Message.Create(box.Handle, WM_CHAR, (IntPtr)ch, IntPtr.Zero) };
				wndProc.Invoke(box, args);
			}
		}

		[Fact]
		public void NumericTextBoxTakesDigitsInRangeOnly()
		{
			using (NumericTextBox box = new NumericTextBox())
			{
				box.Maximum = 1024;
				// Letters, minus and space are dropped, and a digit is kept only while the number
				// stays within Maximum. The digits 1, 0, 2 and 4 give 1024, and the final 5 would
				// give 10245, so it is refused.
				Key(box, "1a-0 2x45");
				Assert.Equal("1024", box.Text);
				box.Value = 2000;
				// A value assigned above Maximum is stored as Maximum, so 2000 reads back as 1024.
				Assert.Equal(1024, box.Value);

				// a value above 9 can be typed under its Minimum; text that is no number reads as no value
				box.Text = "";
				box.Minimum = 100;
				// The partial values 1 and 15 are below Minimum 100 and are still accepted, ending
				// at 150.
				Key(box, "150");
				Assert.Equal(150, box.Value);
				box.Text = "12a";
				Assert.Equal(Int32.MinValue, box.Value);
			}
		}

		[Fact]
		public void DotMovesToTheNextByteOfTheAddress()
		{
			using (Form form = new Form())
			{
				IPAddressEdit edit = new IPAddressEdit();
				form.Controls.Add(edit);
				form.Show();
				NumericTextBox byte0 = (NumericTextBox)typeof(IPAddressEdit).GetField("m_txtByte0", ANY).GetValue(edit);
				byte0.Focus();
				// 10 fills the first byte and the dot moves focus to the second box; the form must
				// be shown for Focused to report true.
				Key(byte0, "10.");
				Assert.True(((Control)typeof(IPAddressEdit).GetField("m_txtByte1", ANY).GetValue(edit)).Focused);
			}
		}

		[Fact]
		public void IPAddressEditKeepsEveryByteInRangeAndRoundTrips()
		{
			using (IPAddressEdit edit = new IPAddressEdit())
			{
				edit.AddressValue = IPAddress.Parse("192.168.10.7");
				Assert.Equal("192.168.10.7", edit.Address);

				NumericTextBox byte3 = (NumericTextBox)typeof(IPAddressEdit).GetField("m_txtByte3", ANY).GetValue(edit);
				byte3.Text = "";
				// The final 0 would make 300, which is past a byte's range, so it is refused and
				// the last byte reads 30.
				Key(byte3, "300");
				Assert.Equal(IPAddress.Parse("192.168.10.30"), edit.AddressValue);

				byte3.Text = "300";
				CancelEventArgs validating = new CancelEventArgs();
				typeof(Control).GetMethod("OnValidating", ANY).Invoke(byte3, new object[] { validating });
				// Text of 300 set directly bypasses the key filter, so validation catches it and
				// cancels leaving the box.
				Assert.True(validating.Cancel);
			}
		}
	}
}
