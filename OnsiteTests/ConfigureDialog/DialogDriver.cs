using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using com.welnotia.config;
using com.welnotia.ixmefen.OnsiteController;

namespace OnsiteTests.ConfigureDialog
{
	/// <summary>
	/// Holds a ConfigureServiceDialog set up with a configuration, calls its own handlers and answers
	/// the modal windows they open: message boxes get Answer (their text is kept in Messages), any
	/// other dialog goes to OnDialog, which fills it and closes it.
	/// </summary>
	public class DialogDriver : IDisposable
	{
		public const BindingFlags ANY = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;
		public ConfigureServiceDialog Dialog = new ConfigureServiceDialog();
		public ArrayList Messages = new ArrayList();
		public DialogResult Answer = DialogResult.Yes;
		public Action<Form> OnDialog;
		private System.Windows.Forms.Timer m_timer = new System.Windows.Forms.Timer();

		public DialogDriver(OnsiteConfig cfg)
		{
			Dialog.SetConfig(cfg);
			m_timer.Interval = 50;
			m_timer.Tick += new EventHandler(OnTick);
			m_timer.Start();
		}

		private void OnTick(object sender, EventArgs e)
		{
			foreach (Form form in new ArrayList(Application.OpenForms))
			{
				if (!form.Modal || !form.Visible || form.DialogResult != DialogResult.None)
					continue;
				FieldInfo text = form.GetType().GetField("msgbox_text", ANY);
				if (text != null)
				{
					Messages.Add(text.GetValue(form));
					form.DialogResult = Answer;
				}
				else
				{
					OnDialog(form);
					if (form.DialogResult == DialogResult.None)
						form.DialogResult = DialogResult.Cancel;
				}
			}
		}

		/// <summary>Calls a handler or method of the form (or of a sub-dialog) by name.</summary>
		public static object Call(object target, string sMethod, params object[] args)
		{
			return target.GetType().GetMethod(sMethod, ANY).Invoke(target, args);
		}

		public static T Get<T>(object target, string sField)
		{
			return (T)target.GetType().GetField(sField, ANY).GetValue(target);
		}

		public object Call(string sMethod, params object[] args)
		{
			return Call(Dialog, sMethod, args);
		}

		public T Get<T>(string sField)
		{
			return Get<T>(Dialog, sField);
		}

		/// <summary>Types into a text box as a user does: the text and its Modified flag.</summary>
		public void Type(string sField, string sText)
		{
			TextBox box = Get<TextBox>(sField);
			box.Text = sText;
			box.Modified = true;
		}

		/// <summary>Clicks a button of the dialog: runs its Click handlers with the button as sender.</summary>
		public void Click(string sButton)
		{
			Call(Get<Button>(sButton), "OnClick", EventArgs.Empty);
		}

		public string AllMessages
		{
			get { return String.Join("\n", (string[])Messages.ToArray(typeof(string))); }
		}

		public void Dispose()
		{
			m_timer.Stop();
			Dialog.Dispose();
		}

		/// <summary>
		/// The settings every OK needs besides the ones a test is about: a subject and recipient field
		/// and an error recipient.
		/// </summary>
		public static void Required(OnsiteConfig cfg)
		{
			cfg.ServiceConf.SubjectFields = new string[] { "Subject" };
			cfg.ServiceConf.RecipientField = "To";
			cfg.ServiceConf.MonitorEmail = "ops@example.com";
		}
	}

	/// <summary>
	/// A minimal HTTP proxy on a free 127.0.0.1 port: takes a request for any host, keeps its
	/// request line and hands it to the web-service stand-in, one request a connection.
	/// </summary>
	public class HttpForwarder : IDisposable
	{
		public ArrayList Requests = ArrayList.Synchronized(new ArrayList());
		private TcpListener m_listener = new TcpListener(IPAddress.Loopback, 0);
		private int m_nTarget;

		public HttpForwarder(int nTargetPort)
		{
			m_nTarget = nTargetPort;
			m_listener.Start();
			new Thread(Serve) { IsBackground = true }.Start();
		}

		public string Uri
		{
			get { return "http://127.0.0.1:" + ((IPEndPoint)m_listener.LocalEndpoint).Port + "/"; }
		}

		private void Serve()
		{
			try
			{
				while (true)
				{
					TcpClient client = m_listener.AcceptTcpClient();
					new Thread(delegate() { Forward(client); }) { IsBackground = true }.Start();
				}
			}
			catch (Exception)
			{
			}
		}

		/// <summary>Each request of a kept-alive client connection goes to the stand-in on a new connection.</summary>
		private void Forward(TcpClient client)
		{
			try
			{
				Stream input = client.GetStream();
				string sLine;
				while ((sLine = ReadLine(input)).Length > 0)
				{
					string[] arrFirst = sLine.Split(' ');
					Requests.Add(arrFirst[1]);
					string sHead = arrFirst[0] + " " + new System.Uri(arrFirst[1]).PathAndQuery + " " + arrFirst[2] + "\r\n";
					int nLength = 0;
					while ((sLine = ReadLine(input)).Length > 0)
					{
						if (sLine.ToLowerInvariant().StartsWith("content-length:"))
							nLength = int.Parse(sLine.Substring(15).Trim());
						if (!sLine.ToLowerInvariant().StartsWith("host:") && !sLine.ToLowerInvariant().Contains("connection:"))
							sHead += sLine + "\r\n";
					}
					sHead += "Host: 127.0.0.1:" + m_nTarget + "\r\nConnection: close\r\n\r\n";
					byte[] arrHead = System.Text.Encoding.ASCII.GetBytes(sHead);
					byte[] arrBody = new byte[nLength];
					for (int nRead = 0; nRead < nLength; )
						nRead += input.Read(arrBody, nRead, nLength - nRead);
					using (TcpClient target = new TcpClient("127.0.0.1", m_nTarget))
					{
						Stream output = target.GetStream();
						output.Write(arrHead, 0, arrHead.Length);
						output.Write(arrBody, 0, nLength);
						output.CopyTo(input);
					}
				}
			}
			catch (Exception)
			{
			}
			client.Close();
		}

		private static string ReadLine(Stream input)
		{
			string sLine = "";
			int nChar;
			while ((nChar = input.ReadByte()) >= 0 && nChar != '\n')
				sLine += (char)nChar;
			return sLine.TrimEnd('\r');
		}

		public void Dispose()
		{
			m_listener.Stop();
		}
	}
}
