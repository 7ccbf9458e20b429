using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;

namespace com.welnotia.SingleInstance
{
	/// <summary>
	/// Runs one instance of the application at a time across processes. The first instance
	/// listens on a loopback port written to a lock file in the temp folder; a later start
	/// connects to it, which brings the running window forward, and then returns.
	/// </summary>
	public class SingleApplication
	{
		private static Form m_mainForm;
		private static TcpListener m_listener;

		private SingleApplication()
		{
		}

		/// <summary>
		/// Runs mainForm unless another instance is running. Returns false when the other
		/// instance was brought forward instead.
		/// </summary>
		public static bool Run( Form mainForm )
		{
			string sLockFile = Path.Combine( Path.GetTempPath(), mainForm.GetType().Assembly.GetName().Name + ".lock" );
			if ( SignalRunningInstance( sLockFile ) )
			{
				mainForm.Dispose();
				return false;
			}

			m_mainForm = mainForm;
			m_listener = new TcpListener( IPAddress.Loopback, 0 );
			m_listener.Start();
			File.WriteAllText( sLockFile, ((IPEndPoint)m_listener.LocalEndpoint).Port.ToString() );
			Thread listenThread = new Thread( new ThreadStart( Listen ) );
			listenThread.IsBackground = true;
			listenThread.Start();
			try
			{
				Application.Run( mainForm );
			}
			finally
			{
				m_listener.Stop();
				File.Delete( sLockFile );
			}
			return true;
		}

		private static bool SignalRunningInstance( string sLockFile )
		{
			try
			{
				int nPort = Int32.Parse( File.ReadAllText( sLockFile ).Trim() );
				TcpClient client = new TcpClient();
				client.Connect( IPAddress.Loopback, nPort );
				client.Close();
				return true;
			}
			catch ( Exception )
			{
				// No lock file, or nobody listens on its port any more: this is the first instance.
				return false;
			}
		}

		private static void Listen()
		{
			try
			{
				while ( true )
				{
					TcpClient client = m_listener.AcceptTcpClient();
					client.Close();
					m_mainForm.Invoke( new MethodInvoker( BringToFront ) );
				}
			}
			catch ( Exception )
			{
				// The listener was stopped when the application ended.
			}
		}

		private static void BringToFront()
		{
			if ( m_mainForm.WindowState == FormWindowState.Minimized )
				m_mainForm.WindowState = FormWindowState.Normal;
			m_mainForm.Visible = true;
			m_mainForm.Activate();
		}
	}
}
