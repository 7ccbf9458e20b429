using System;

namespace com.welnotia.ixmefen
{
	/// <summary>
	/// EventArgs for the connecion status Event.
	/// Sent after the webservice has been contacted.
	/// </summary>
	public class ConnectionStatusEventArgs
	{
		private Status m_status;
		/// <summary>
		/// Reported state of the last contact with the web service.
		/// </summary>
		public enum Status
		{
				CONNECTED,
				DOWN,
				URL_ERROR,
				USER_ERROR,
				UNKNOWN
				
		}

		public ConnectionStatusEventArgs(Status status)
		{
			m_status = status;
		}

		public Status ConnectStatus
		{
			get { return m_status; }
		}
	}
}
