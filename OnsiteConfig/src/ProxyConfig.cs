using System;
using System.Xml;
using System.Collections;
using System.Security.Cryptography;

namespace com.welnotia.config
{
	/// <summary>
	/// Configuration for http proxy.
	/// </summary>
	public class ProxyConfig : ConfigBase
	{
		#region Constants

		private const string XML_WEBPROXY = "WebProxy";

		private const string PROP_PROXY = "EnableWebProxy";
		private const string PROP_PROXYURL = "WebProxyURL";
		private const string PROP_PROXYUSER = "WebProxyUserName";
		private const string PROP_PROXYPASS = "WebProxyPassword";

		#endregion

		private bool m_bEnabled;
		private Uri m_Uri;
		private string m_sPassword;
		private string m_sUsername;

		#region Constructor/Destructor

		internal ProxyConfig(ConfigFile confFile) : base(confFile)
		{
			// Starting from an empty table leaves every field at its default until LoadSettings
			// runs.
			Hashtable tblProps = new Hashtable();
			SetProperties(tblProps);
		}
		#endregion

		#region Import Export

		/// <summary>
		/// Loads settings.
		/// </summary>
		/// <param name="elemConfig">Config XML element.</param>
		/// <param name="xmlDoc">Xml document.</param>
		public override void LoadSettings(XmlElement elemConfig, XmlDocument xmlDoc)
		{
			System.Xml.XmlNodeList elemList = elemConfig.GetElementsByTagName(XML_WEBPROXY);
			// Settings are read only when exactly one WebProxy element exists; otherwise current
			// values are kept.
			if(elemList.Count == 1)
			{
				XmlElement elem = (XmlElement) elemList.Item(0);
				Hashtable tblProps = new Hashtable();
				ImportProperties(tblProps, elem);
				SetProperties(tblProps);
			}
		}

		/// <summary>
		/// Saves settings.
		/// </summary>
		/// <param name="elemConfig">Config XML element.</param>
		/// <param name="xmlDoc">Xml document.</param>
		public override void SaveSettings(XmlElement elemConfig, XmlDocument xmlDoc)
		{
			Hashtable tblProps = new Hashtable();
			SetValue(tblProps, PROP_PROXY, m_bEnabled);
			// The password is written encrypted and decrypted again in SetProperties, so the
			// in-memory value is always plain text.
			SetValue(tblProps, PROP_PROXYPASS, EncryptDecryptPassword(m_sPassword, true));
			SetValue(tblProps, PROP_PROXYUSER, m_sUsername);
			// With no address, the URL property is left out entirely.
			if(m_Uri != null)
				SetValue(tblProps, PROP_PROXYURL, m_Uri.AbsoluteUri);

			// Appends a new element on every save, so the caller should pass a config element
			// without an existing WebProxy child.
			XmlElement elem = xmlDoc.CreateElement(XML_WEBPROXY);
			elemConfig.AppendChild(elem);
			ExportProperties(tblProps, elem, xmlDoc);
		}
		
		private void SetProperties(Hashtable tblProxyProps)
		{
			m_bEnabled = GetProperty(tblProxyProps, PROP_PROXY, false);

			m_sPassword = GetProperty(tblProxyProps, PROP_PROXYPASS, null);
			if(m_sPassword != null)
				m_sPassword = EncryptDecryptPassword(m_sPassword, false);
			m_sUsername = GetProperty(tblProxyProps, PROP_PROXYUSER, null);
			string sProxyUrl = GetProperty(tblProxyProps, PROP_PROXYURL, null);
			m_Uri = null;
			if(sProxyUrl != null)
			{
				try
				{
					m_Uri = new Uri(sProxyUrl);
				}
				catch(UriFormatException){}
			}
		}

		#endregion

		#region Properties implementation

		/// <summary>
		/// Gets or sets whether to use http proxy or not.
		/// </summary>
		public bool Enabled
		{
			get { return m_bEnabled; }
			// Every setter marks the configuration as modified so it gets saved.
			set { m_bEnabled = value; Modified = true; }
		}

		/// <summary>
		/// Gets or sets http proxy URL.
		/// </summary>
		public Uri Address
		{
			get { return m_Uri; }
			set { m_Uri = value; Modified = true; }
		}
		
		/// <summary>
		/// Gets or sets password for http proxy.
		/// </summary>
		public string Password
		{
			get { return m_sPassword; }
			set { m_sPassword = value; Modified = true; }
		}

		/// <summary>
		/// Gets or sets user name for http proxy.
		/// </summary>
		public string Username
		{
			get { return m_sUsername; }
			set { m_sUsername = value; Modified = true; }
		}

		#endregion
	}
}
