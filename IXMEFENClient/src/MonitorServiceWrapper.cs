using System.Web.Services.Protocols;
using com.welnotia.ixmefen.IXMEFENMonitor;

namespace com.welnotia.ixmefen
{
	/// <summary>
	/// Thin wrapper over the monitoring SOAP proxy; every call sends the stored user, password and
	/// encoding flag from the base class.
	/// </summary>
	public class MonitorServiceWrapper : WebServiceWrapper
	{
		private IXMEFENMonitorService m_WebService;

		public MonitorServiceWrapper(string sUser, string sPass, bool bEncodedPass) : base (sUser, sPass, bEncodedPass)
		{
			m_WebService = new IXMEFENMonitorService();
		}

		// This is used by the base class to get the objects Webservice 
		public override SoapHttpClientProtocol WebService { get { return m_WebService; } }

		/// <summary>
		/// This is used by the Unregister button to deregister the current site
		/// from the server's list of monitored sites
		/// </summary>
		public string MonitorDeregister(string sSiteID)
		{
			string szReturn = m_WebService.monitorDeregister(User, Password, EncodedPassword, sSiteID);
			// A known temporary error gets exactly one retry; the second result is returned
			// whatever it is, so callers must still check it.
			if(KnownTempError(szReturn, true))
			{
				// If it succeeded this time then report that all is OK
				szReturn = m_WebService.monitorDeregister(User, Password, EncodedPassword, sSiteID);
				// The second check passes false, so its boolean result is ignored and only the
				// reporting differs from the first check.
				KnownTempError(szReturn, false);
			}
			return szReturn;
		}

		/// <summary>
		/// This is used to ping the status of the current site
		/// </summary>
		public string MonitorPing(string sSiteID)
		{
			string szReturn = m_WebService.monitorPing(User, Password, EncodedPassword, sSiteID);
			if(KnownTempError(szReturn, true))
			{
				// If it succeeded this time then report that all is OK
				szReturn = m_WebService.monitorPing(User, Password, EncodedPassword, sSiteID);
				KnownTempError(szReturn, false);
			}
			return szReturn;
		}

		/// <summary>
		/// This is used to send a report listing the packages that are on the current site
		/// </summary>
		public string MonitorReport(string sSiteID, int nPkgTotal, int nPkgs)
		{
			// nPkgTotal and nPkgs are passed through unchanged; this wrapper applies no range
			// checks to them.
			string szReturn = m_WebService.monitorReport(User, Password, EncodedPassword, sSiteID, nPkgTotal, nPkgs);
			if(KnownTempError(szReturn, true))
			{
				// If it succeeded this time then report that all is OK
				szReturn = m_WebService.monitorReport(User, Password, EncodedPassword, sSiteID, nPkgTotal, nPkgs);
				KnownTempError(szReturn, false);
			}
			return szReturn;
		}

		/// <summary>
		/// This is used by the Register button to register the current site
		/// with the server's list of monitored sites
		/// </summary>
		public string MonitorRegister(string sSiteID, string sSiteName, string sSiteAddress, int nPingInterval, int nReportInterval, string sEmailNotify)
		{
			// The same retry-once pattern applies, so registration may reach the server twice if
			// the first reply was a temporary error.
			string szReturn = m_WebService.monitorRegister(User, Password, EncodedPassword, sSiteID, sSiteName, sSiteAddress, nPingInterval, nReportInterval, sEmailNotify);

			if(KnownTempError(szReturn, true))
			{
				// If it succeeded this time then report that all is OK
				szReturn = m_WebService.monitorRegister(User, Password, EncodedPassword, sSiteID, sSiteName, sSiteAddress, nPingInterval, nReportInterval, sEmailNotify);
				KnownTempError(szReturn, false);
			}
			return szReturn;
		}

		/// <summary>
		/// This is used by the Register button to detail the site version and configuration
		/// </summary>
		public string MonitorDetail(string sSiteID, string sSiteVersion, string sSiteConfigPath, string sSiteConfig)
		{
			string szReturn = m_WebService.monitorDetail(User, Password, EncodedPassword, sSiteID, sSiteVersion, sSiteConfigPath, sSiteConfig);
			if(KnownTempError(szReturn, true))
			{
				// If it succeeded this time then report that all is OK
				szReturn = m_WebService.monitorDetail(User, Password, EncodedPassword, sSiteID, sSiteVersion, sSiteConfigPath, sSiteConfig);
				KnownTempError(szReturn, false);
			}
			return szReturn;
		}
	}
}
