/*
 * Runs a one-thread SMTP listener on loopback and records each mail in Mails as the recipients, a
 * newline, then the body lines, each ending in a newline. Clients are served one after another on
 * a background thread, and Dispose stops the listener, which ends that thread.
 */
using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace OnsiteTests
{
	/// <summary>
	/// A minimal SMTP server on a free 127.0.0.1 port; keeps "RCPT list\nmessage" of each mail.
	/// </summary>
	public class SmtpSink : IDisposable
	{
		public ArrayList Mails = ArrayList.Synchronized(new ArrayList());
		/// <summary>
		/// Port 0 lets the system pick a free port, and Port reads the chosen one once Start has
		/// run.
		/// </summary>
		private TcpListener m_listener = new TcpListener(IPAddress.Loopback, 0);

		public SmtpSink()
		{
			m_listener.Start();
			new Thread(Serve) { IsBackground = true }.Start();
		}

		public int Port
		{
			get { return ((IPEndPoint)m_listener.LocalEndpoint).Port; }
		}

		private void Serve()
		{
			// Once the listener is stopped, AcceptTcpClient throws; the exception is swallowed
			// here and the thread ends.
			try
			{
				while (true)
				{
					using (TcpClient client = m_listener.AcceptTcpClient())
					using (StreamReader reader = new StreamReader(client.GetStream()))
					using (StreamWriter writer = new StreamWriter(client.GetStream()))
					{
						writer.AutoFlush = true;
						writer.Write("220 sink\r\n");
						string sRcpt = "", sLine;
						while ((sLine = reader.ReadLine()) != null && sLine.ToUpperInvariant() != "QUIT")
						{
							if (sLine.ToUpperInvariant().StartsWith("RCPT TO:"))
								sRcpt += sLine.Substring(8).Trim() + ";";
							if (sLine.ToUpperInvariant() == "DATA")
							{
								writer.Write("354 go\r\n");
								string sData = "";
								while ((sLine = reader.ReadLine()) != ".")
									sData += sLine + "\n";
								Mails.Add(sRcpt + "\n" + sData);
								sRcpt = "";
							}
							// After DATA, sLine holds the closing ".", so the mail itself is
							// acknowledged with "250 ok".
							writer.Write(sLine.ToUpperInvariant().StartsWith("EHLO") ? "250-sink\r\n250 8BITMIME\r\n" : "250 ok\r\n");
						}
						writer.Write("221 bye\r\n");
					}
				}
			}
			catch (Exception)
			{
			}
		}

		public void Dispose()
		{
			m_listener.Stop();
		}
	}
}
