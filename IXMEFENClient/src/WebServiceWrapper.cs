using System;
using System.Web.Services.Protocols;

namespace com.welnotia.ixmefen
{
	/// <summary>
	/// Base of the SOAP wrappers: holds the login sent with every call and forwards Url and Dispose
	/// to the wrapped proxy.
	/// </summary>
	public abstract class WebServiceWrapper : IDisposable
	{
		private string m_sUser;
		private string m_sPassword;
		private bool m_bEncodedPassword;

		protected WebServiceWrapper(string sUser, string sPass, bool bEncodedPass)
		{
			m_sUser = sUser;
			m_sPassword = sPass;
			m_bEncodedPassword = bEncodedPass;
		}

		public abstract SoapHttpClientProtocol WebService { get; }

		protected string User
		{
			get { return m_sUser; }
		}

		/// <summary>
		/// The password as sent: the Base64 MD5 hash when EncodedPassword is true.
		/// </summary>
		protected string Password
		{
			get { return m_sPassword; }
		}

		protected bool EncodedPassword
		{
			get { return m_bEncodedPassword; }
		}

		public string Url
		{
			get { return WebService.Url; }
			set { WebService.Url = value; }
		}

		/// <summary>
		/// A known temporary error is a reply that starts with "ERROR" and says that the condition is
		/// temporary ("temporarily unavailable", "temporary failure"). With bRetry true the wrapper
		/// repeats the call once when this returns true; with false only the logging differs.
		/// </summary>
		protected bool KnownTempError(string sResult, bool bRetry)
		{
			bool bKnown = sResult != null && sResult.ToUpper().StartsWith("ERROR")
				&& sResult.ToUpper().IndexOf("TEMPORAR") >= 0;
			if(bKnown)
			{
				if(bRetry)
				{
					Utility.LogWarning("Temporary error from " + Url + ", retrying once: " + sResult);
				}
				else
				{
					Utility.LogWarning("Temporary error from " + Url + ", retry also failed: " + sResult);
				}
			}
			return bKnown;
		}

		public void Dispose()
		{
			WebService.Dispose();
		}
	}
}
