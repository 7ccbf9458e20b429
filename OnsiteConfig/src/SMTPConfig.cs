/*
 * Holds the SMTP interception and relay settings for the onsite configuration, reading them from
 * XML and writing them back through the ConfigBase helpers. LoadSettings gathers name/value pairs
 * into a Hashtable, SetProperties turns that table into typed fields, and SaveSettings builds a
 * new table from the fields and exports it under a nested SMTP element with IPFilter and Inbound
 * children. The constructor runs SetProperties on an empty table, so every field starts at the
 * default passed there. Public setters change a field and raise the inherited Modified flag only
 * when the value differs, except the two thumbprint setters, which raise it on every assignment.
 */
using System;
using System.Collections;
using System.Xml;
using System.Security.Cryptography;
using System.Net;
using LumiSoft.Net;
using com.welnotia.ixmefen;

namespace com.welnotia.config
{
	public class SMTPConfig : ConfigBase
	{
        /// <summary>
        /// Folder name passed to EnsureDirectoryExists together with the SMTPMailFolder key when
        /// SetProperties sets up the message store.
        /// </summary>
        private const string SMTP_DIR                   = "SMTPMail";
        /// <summary>
        /// Element names for the nested layout. It is read when ConfigVersion is 2.0 or later and
        /// is always written by SaveSettings: one SMTP element holding any number of IPFilter
        /// children and one Inbound child.
        /// </summary>
        public const string XML_SMTP                   = "SMTP";
        public const string XML_IPFILTER               = "IPFilter";
        public const string XML_INBOUND                = "Inbound";
        /// <summary>
        /// Keys used both in the Hashtable and in the exported XML. IPAddress and IPMask belong to
        /// each IPFilter element, the last four keys belong to the Inbound element, and the rest
        /// sit on the SMTP element itself.
        /// </summary>
        private const string PROP_SMTP_ENABLE           = "InterceptSMTP";
        private const string PROP_SMTP_DIR              = "SMTPMailFolder";
        private const string PROP_SMTP_PORT             = "SMTPPort";
        private const string PROP_SMTP_RELAY            = "SMTPRelay";
        private const string PROP_SMTP_DCXCONF          = "SMTPDCXConfidential";
        private const string PROP_SMTP_DCXDOMAIN        = "SMTPDCXDomain";
        private const string PROP_SMTP_DNS              = "SMTPDnsServers";
        private const string PROP_SMTP_SMARTHOST        = "SMTPSmartHost";
        private const string PROP_SMTP_SMARTHOST_ENABLE = "SMTPEnableSmartHost";
        private const string PROP_SMTP_LOGGING          = "SMTPLogging";
        private const string PROP_SMTP_FULLLOGGING      = "SMTPFullLogging";
        private const string PROP_SMTP_SMARTHOST_PORT   = "SMTPSmartHostPort";
        private const string PROP_SMTP_CONMAX           = "SMTPMaxConnections";
        private const string PROP_SMTP_HANDLERS         = "SMTPHandlers";
        private const string PROP_SMTP_TLS              = "SMTPStartTLS";
        private const string PROP_SMTP_CERT             = "SMTPCertFile";
        private const string PROP_SMTP_CERTPASS         = "SMTPCertPass";
        private const string PROP_SMTP_CERTPRINT        = "SMTPCertPrint";
        private const string PROP_SMTP_IXMEFEN_SUBJECT      = "IXMEFENSubject";
        private const string PROP_SMTP_IXMEFEN_SUBJECTTEXT  = "IXMEFENSubjectText";
        private const string PROP_SMTP_DROP             = "Drop";
        private const string PROP_SDXUSERS_ONLY         = "SDXUsersOnly";
        private const string PROP_SMTP_CLIENT_CERT      = "ClientCertFile";
        private const string PROP_SMTP_CLIENT_CERTPASS  = "ClientCertPass";
        private const string PROP_SMTP_CLIENT_CERTPRINT = "ClientCertPrint";
        private const string PROP_SMTP_CLIENT_TLS       = "ClientTLS";
        private const string PROP_SMTP_SAVETOWATCHENABLE= "SMTPSaveToWatchEnable";
        private const string PROP_SMTP_SAVETOWATCHFROM  = "SMTPSaveToWatchFrom";
        private const string PROP_SMTP_SAVETOWATCH      = "SMTPSaveToWatch";
        private const string PROP_SMTP_IPFILTER_ALLOW   = "FilterAllow";
        private const string PROP_SMTP_IPFILTER         = "IPAddress";
        private const string PROP_SMTP_IPFILTERMASK     = "IPMask";
        private const string PROP_INBOUND               = "RelayInbound";
        private const string PROP_INBOUND_SOURCE        = "Sources";
        private const string PROP_INBOUND_DESTINATION   = "Destination";
        private const string PROP_INBOUND_DEST_PORT     = "DestPort";

        /// <summary>
        /// SetProperties assigns most of these. The IP filter list and the four inbound fields are
        /// set only by the version 2.0 branch of LoadSettings or by their own setters, and the
        /// three lists that SetProperties handles are filled through ParseFields rather than
        /// replaced.
        /// </summary>
        private bool m_bSMTPIntercept;
        private int m_nSMTPPort;
        private string m_sSMTPMessageFolder;
        private bool m_bRelay;
        private ArrayList m_listDNSServers = new ArrayList();
        private string m_sSmartHost;
        private bool m_bSmartHost;
        private bool m_bConfidentialOnly;
        private bool m_bSMTPLogging;
        private bool m_bSMTPFullLog;
        /// <summary>
        /// These initial values match the defaults SetProperties passes: 50 connections and 10
        /// handlers.
        /// </summary>
        private int m_nSMTPMaxConn = 50;
        private int m_nSMTPHandler = 10;
        private int m_nSmartHostPort;
        private LumiSoft.Net.SMTPOptionTLS m_StartTLS;
        private string m_sCertFile;
        private string m_sCertPass;
        /// <summary>
        /// Stays null unless a non-empty SMTPCertPrint string was loaded or CertThumbPrint was
        /// assigned.
        /// </summary>
        private byte[] m_arrThumbPrint;
        private bool m_bSaveToWatch;
        private ArrayList m_listSaveToWatchFrom = new ArrayList();
        private string m_sSaveToWatchFolder;
        private bool m_bIXMEFENSubjectOnly;
        private string m_sIXMEFENSubject;
        private ArrayList m_listIXMEFENDomains = new ArrayList();
        private bool m_bFilterAllow = true;
        private ArrayList m_listIPFilters = new ArrayList();
        private bool m_bDrop;
        private bool m_bIXMEFENUsersOnly;
        private bool m_bInboundRelay;
        private ArrayList m_listInSources = new ArrayList();
        private string m_sInDestination;
        /// <summary>
        /// Starts at 25 and keeps that value when no Inbound element is loaded. LoadSettings passes
        /// -1 as the default when it reads DestPort from an Inbound element.
        /// </summary>
        private int m_nInDestPort = 25;
        private string m_sClientCertFile;
        private string m_sClientCertPass;
        private byte[] m_arrClientThumbPrint;
        private LumiSoft.Net.SMTPOptionTLS m_ClientTLS;

        /// <summary>
        /// Building from an empty table puts every setting SetProperties handles at the default
        /// given there, before LoadSettings ever runs.
        /// </summary>
        internal SMTPConfig(ConfigFile confFile)
            : base(confFile)
        {
            Hashtable tblProperties = new Hashtable();
            SetProperties(tblProperties);
        }

        /// <summary>
        /// Chooses the layout by Config.Common.ConfigVersion. From 2.0 on, properties come from the
        /// first SMTP descendant of elemConfig, IP filters from every IPFilter descendant of that
        /// element, and inbound relay settings from its first Inbound descendant, if any. Before
        /// 2.0, the properties sit directly on elemConfig, and neither filters nor inbound settings
        /// are read. Both paths end in SetProperties, which needs the table already filled.
        /// </summary>
        public override void LoadSettings(XmlElement elemConfig, XmlDocument xmlDoc)
        {
            Hashtable tblProperties = new Hashtable();
            if (Config.Common.ConfigVersion >= 2.0F)
            {
                XmlNodeList nListSMTP = elemConfig.GetElementsByTagName(XML_SMTP);
                XmlElement elemSMTP = (XmlElement)nListSMTP.Item(0);
                ImportProperties(tblProperties, elemSMTP);
                // GetElementsByTagName searches all descendants, so an IPFilter nested at any
                // depth under SMTP counts. Each one yields one IPRange, appended to the list in
                // document order.
                XmlNodeList nListIPFilter = elemSMTP.GetElementsByTagName(XML_IPFILTER);
                foreach (XmlNode nodeFilter in nListIPFilter)
                {
                    Hashtable tblFilter = new Hashtable();
                    ImportProperties(tblFilter, (XmlElement)nodeFilter);
                    IPRange filterRange = ToRange(tblFilter);
                    if (filterRange != null)
                        m_listIPFilters.Add(filterRange);
                }
                XmlNodeList nListInbound = elemSMTP.GetElementsByTagName(XML_INBOUND);
                // The Inbound element is optional. Without it, the inbound fields keep their
                // current values.
                if (nListInbound.Count > 0)
                {
                    XmlElement elemInbound = (XmlElement)nListInbound.Item(0);
                    Hashtable tblInbound = new Hashtable();
                    ImportProperties(tblInbound, elemInbound);
                    m_bInboundRelay = GetProperty(tblInbound, PROP_INBOUND, false);
                    // Sources is a single string that ParseFields splits into m_listInSources.
                    ParseFields(GetProperty(tblInbound, PROP_INBOUND_SOURCE, null), m_listInSources);
                    m_sInDestination = GetProperty(tblInbound, PROP_INBOUND_DESTINATION, null);
                    m_nInDestPort = GetProperty(tblInbound, PROP_INBOUND_DEST_PORT, -1);
                }
            }
            else
                ImportProperties(tblProperties, elemConfig);
            // Runs for both layouts. SetProperties also checks ConfigVersion to decide whether the
            // server certificate password must be decrypted.
            SetProperties(tblProperties);
        }

        /// <summary>
        /// Always writes the 2.0 layout, whatever version was loaded: a new SMTP element appended
        /// to elemConfig with the flat properties, then one IPFilter element per range, then one
        /// Inbound element. Most booleans become "1" or "0", TLS options their integer value, lists
        /// go through FieldsToString, and thumbprints go through Utility.BytesToString.
        /// SMTPMaxConnections and SMTPHandlers are not among the written keys.
        /// </summary>
        public override void SaveSettings(XmlElement elemConfig, XmlDocument xmlDoc)
        {
            Hashtable tblProperties = new Hashtable();
            SetValue(tblProperties, PROP_SMTP_ENABLE, (m_bSMTPIntercept) ? "1" : "0");
            SetValue(tblProperties, PROP_SMTP_DIR, m_sSMTPMessageFolder);
            SetValue(tblProperties, PROP_SMTP_PORT, m_nSMTPPort);
            SetValue(tblProperties, PROP_SMTP_RELAY, (m_bRelay) ? "1" : "0");
            SetValue(tblProperties, PROP_SMTP_DCXDOMAIN, FieldsToString(m_listIXMEFENDomains));
            SetValue(tblProperties, PROP_SMTP_SMARTHOST, m_sSmartHost);
            SetValue(tblProperties, PROP_SMTP_SMARTHOST_PORT, m_nSmartHostPort);
            SetValue(tblProperties, PROP_SMTP_SMARTHOST_ENABLE, (m_bSmartHost) ? "1" : "0");
            SetValue(tblProperties, PROP_SMTP_DNS, FieldsToString(m_listDNSServers));
            SetValue(tblProperties, PROP_SMTP_DCXCONF, (m_bConfidentialOnly) ? "1" : "0");
            SetValue(tblProperties, PROP_SMTP_LOGGING, (m_bSMTPLogging) ? "1" : "0");
            SetValue(tblProperties, PROP_SMTP_FULLLOGGING, (m_bSMTPFullLog) ? "1" : "0");
            // Stored as the enum's numeric value, so SetProperties can cast the integer straight
            // back.
            SetValue(tblProperties, PROP_SMTP_TLS, ((int)m_StartTLS).ToString());
            SetValue(tblProperties, PROP_SMTP_CERT, m_sCertFile);
            // Only a non-empty server password is encrypted; null or empty is written unchanged.
            if (m_sCertPass != null && m_sCertPass.Length > 0)
                SetValue(tblProperties, PROP_SMTP_CERTPASS, EncryptDecryptPassword(m_sCertPass, true));
            else
                SetValue(tblProperties, PROP_SMTP_CERTPASS, m_sCertPass);
            SetValue(tblProperties, PROP_SMTP_CERTPRINT, Utility.BytesToString(m_arrThumbPrint));
            SetValue(tblProperties, PROP_SMTP_SAVETOWATCHENABLE, (m_bSaveToWatch) ? "1" : "0");
            SetValue(tblProperties, PROP_SMTP_SAVETOWATCHFROM, FieldsToString(m_listSaveToWatchFrom));
            SetValue(tblProperties, PROP_SMTP_SAVETOWATCH, m_sSaveToWatchFolder);
            SetValue(tblProperties, PROP_SMTP_IXMEFEN_SUBJECT, (m_bIXMEFENSubjectOnly) ? "1" : "0");
            SetValue(tblProperties, PROP_SMTP_IXMEFEN_SUBJECTTEXT, m_sIXMEFENSubject);
            SetValue(tblProperties, PROP_SMTP_IPFILTER_ALLOW, (m_bFilterAllow) ? "1" : "0");
            SetValue(tblProperties, PROP_SDXUSERS_ONLY, (m_bIXMEFENUsersOnly) ? "1" : "0");
            SetValue(tblProperties, PROP_SMTP_DROP, m_bDrop);
            SetValue(tblProperties, PROP_SMTP_CLIENT_CERT, m_sClientCertFile);
            SetValue(tblProperties, PROP_SMTP_CLIENT_CERTPASS, EncryptDecryptPassword(m_sClientCertPass, true));
            SetValue(tblProperties, PROP_SMTP_CLIENT_CERTPRINT, Utility.BytesToString(m_arrClientThumbPrint));
            SetValue(tblProperties, PROP_SMTP_CLIENT_TLS, ((int)m_ClientTLS).ToString());

            XmlElement elemSMTP = xmlDoc.CreateElement(XML_SMTP);
            // The IPFilter and Inbound children below are appended to this same element after
            // ExportProperties has run on it.
            elemConfig.AppendChild(elemSMTP);
            ExportProperties(tblProperties, elemSMTP, xmlDoc);

            foreach (IPRange iFilter in m_listIPFilters)
            {
                Hashtable ht = new Hashtable();
                SetValue(ht, PROP_SMTP_IPFILTER, iFilter.Address.ToString());
                // A mask is written only for ranges whose Range flag is set. ToRange uses the
                // mask's presence to choose between the two IPRange constructors, so the
                // distinction survives a save and reload.
                if (iFilter.Range)
                    SetValue(ht, PROP_SMTP_IPFILTERMASK, iFilter.Mask.ToString());
                XmlElement elemFilter = xmlDoc.CreateElement(XML_IPFILTER);
                elemSMTP.AppendChild(elemFilter);
                ExportProperties(ht, elemFilter, xmlDoc);
            }
            {
                // Written whether or not inbound relay is on, so a file saved here always gives
                // the next LoadSettings an Inbound element to read.
                Hashtable tblInbound = new Hashtable();
                SetValue(tblInbound, PROP_INBOUND, m_bInboundRelay);
                SetValue(tblInbound, PROP_INBOUND_SOURCE, FieldsToString(m_listInSources));
                SetValue(tblInbound, PROP_INBOUND_DESTINATION, m_sInDestination);
                SetValue(tblInbound, PROP_INBOUND_DEST_PORT, m_nInDestPort);
                XmlElement elemInbound = xmlDoc.CreateElement(XML_INBOUND);
                elemSMTP.AppendChild(elemInbound);
                ExportProperties(tblInbound, elemInbound, xmlDoc);
            }
        }

        /// <summary>
        /// Converts a property table into fields, passing a default for each key. It runs from the
        /// constructor with an empty table and from LoadSettings with the imported one. The server
        /// thumbprint keeps its previous value when its string is missing or empty.
        /// </summary>
        private void SetProperties(Hashtable tblProperties)
        {
            m_bSMTPIntercept = GetProperty(tblProperties, PROP_SMTP_ENABLE, false);
            // EnsureDirectoryExists receives the table, the key and the SMTP_DIR folder name, and
            // its result becomes the message store path.
            m_sSMTPMessageFolder = EnsureDirectoryExists(tblProperties, PROP_SMTP_DIR, SMTP_DIR);
            m_nSMTPPort = GetProperty(tblProperties, PROP_SMTP_PORT, 25);
            ParseFields(GetProperty(tblProperties, PROP_SMTP_DCXDOMAIN, null), m_listIXMEFENDomains);
            m_bRelay = GetProperty(tblProperties, PROP_SMTP_RELAY, true);
            ParseFields(GetProperty(tblProperties, PROP_SMTP_DNS, null), m_listDNSServers);
            m_sSmartHost = GetProperty(tblProperties, PROP_SMTP_SMARTHOST, null);
            // If absent, the smart host port defaults to 25, like the listener and inbound
            // destination.
            m_nSmartHostPort = GetProperty(tblProperties, PROP_SMTP_SMARTHOST_PORT, 25);
            m_bSmartHost = GetProperty(tblProperties, PROP_SMTP_SMARTHOST_ENABLE, false);
            m_bConfidentialOnly = GetProperty(tblProperties, PROP_SMTP_DCXCONF, false);
            m_bSMTPLogging = GetProperty(tblProperties, PROP_SMTP_LOGGING, false);
            m_bSMTPFullLog = GetProperty(tblProperties, PROP_SMTP_FULLLOGGING, false);
            m_nSMTPMaxConn = GetProperty(tblProperties, PROP_SMTP_CONMAX, 50);
            m_nSMTPHandler = GetProperty(tblProperties, PROP_SMTP_HANDLERS, 10);
            // The cast turns any stored integer into an SMTPOptionTLS without checking that it
            // names a defined option; the default is 0.
            m_StartTLS = (LumiSoft.Net.SMTPOptionTLS)GetProperty(tblProperties, PROP_SMTP_TLS, 0);
            m_sCertFile = GetProperty(tblProperties, PROP_SMTP_CERT, null);
            m_sCertPass = GetProperty(tblProperties, PROP_SMTP_CERTPASS, null); 
            // Files older than 2.0 hold this password unencrypted, so decryption is applied only
            // from version 2.0 on, matching SaveSettings, which always encrypts a non-empty
            // password.
            if (Config.Common.ConfigVersion >= 2.0F)
                m_sCertPass = EncryptDecryptPassword(m_sCertPass, false);
            string sThumb = GetProperty(tblProperties, PROP_SMTP_CERTPRINT, null);
            // SaveSettings writes this key with Utility.BytesToString; here the string is turned
            // back into bytes.
            if (sThumb != null && sThumb.Length > 0)
                m_arrThumbPrint = Utility.StringBytesToBytes(sThumb);
            m_bSaveToWatch = GetProperty(tblProperties, PROP_SMTP_SAVETOWATCHENABLE, false);
            ParseFields(GetProperty(tblProperties, PROP_SMTP_SAVETOWATCHFROM, null), m_listSaveToWatchFrom);
            m_sSaveToWatchFolder = GetProperty(tblProperties, PROP_SMTP_SAVETOWATCH, null);
            m_bIXMEFENSubjectOnly = GetProperty(tblProperties, PROP_SMTP_IXMEFEN_SUBJECT, false);
            m_sIXMEFENSubject = GetProperty(tblProperties, PROP_SMTP_IXMEFEN_SUBJECTTEXT, "SDX");
            m_bFilterAllow = GetProperty(tblProperties, PROP_SMTP_IPFILTER_ALLOW, true);
            m_bIXMEFENUsersOnly = GetProperty(tblProperties, PROP_SDXUSERS_ONLY, false);
            m_bDrop = GetProperty(tblProperties, PROP_SMTP_DROP, false);
            m_sClientCertFile = GetProperty(tblProperties, PROP_SMTP_CLIENT_CERT, "SMTPClientCert.pfx");
            // A value without the platform's DirectorySeparatorChar is taken as relative to the
            // folder holding Config.ConfigPath. For example, the default SMTPClientCert.pfx
            // becomes that folder joined with SMTPClientCert.pfx. A path using only the alternate
            // separator character does not pass this test and is joined too.
            if (m_sClientCertFile.IndexOf(System.IO.Path.DirectorySeparatorChar) < 0)
                m_sClientCertFile = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(Config.ConfigPath), m_sClientCertFile);
            // Unlike the server password, this one is decrypted for every config version. The
            // fallback is a fixed literal that is encrypted first, so decrypting it returns that
            // literal when the key is absent.
            m_sClientCertPass = EncryptDecryptPassword(GetProperty(tblProperties, PROP_SMTP_CLIENT_CERTPASS, EncryptDecryptPassword("password", true)), false);
            // When the key is absent, a built-in thumbprint string is used, so the client
            // thumbprint is set unless the file stores an empty value.
            sThumb = GetProperty(tblProperties, PROP_SMTP_CLIENT_CERTPRINT, "35 8a 9d 6 d4 21 c8 ca cb bb 51 20 c4 d5 8d 33 74 6a 5 55");
            if (sThumb != null && sThumb.Length > 0)
                m_arrClientThumbPrint = Utility.StringBytesToBytes(sThumb);
            // Client TLS defaults to option value 1, while the server StartTLS defaults to 0.
            m_ClientTLS = (LumiSoft.Net.SMTPOptionTLS)GetProperty(tblProperties, PROP_SMTP_CLIENT_TLS, 1);
        }

        /// <summary>
        /// Builds one IPRange from an IPFilter element's table. A present IPMask selects the
        /// address-and-mask constructor; otherwise the single-address constructor is used.
        /// IPAddress.Parse throws FormatException on malformed text, which propagates out of
        /// LoadSettings. A missing IPAddress reaches IPRange as a null address.
        /// </summary>
        private IPRange ToRange(Hashtable tblProperties)
        {
            IPRange iRange = null;
            string sAddress = GetProperty(tblProperties, PROP_SMTP_IPFILTER, null);
            string sMask = GetProperty(tblProperties, PROP_SMTP_IPFILTERMASK, null);
            IPAddress ipaAddress = null;
            IPAddress ipaMask = null;
            if (sAddress != null)
                ipaAddress = IPAddress.Parse(sAddress);
            if (sMask != null)
                ipaMask = IPAddress.Parse(sMask);
            if (ipaMask != null)
                iRange = new IPRange(ipaAddress, ipaMask);
            else
                iRange = new IPRange(ipaAddress);
            return iRange;
        }

        /// <summary>
        /// Like the other value setters below, assignment raises Modified only when the new value
        /// differs, so writing back an unchanged value leaves the flag as it was.
        /// </summary>
        public bool InterceptEnabled
        {
            get { return m_bSMTPIntercept; }
            set 
            {
                if (m_bSMTPIntercept != value)
                {
                    m_bSMTPIntercept = value;
                    Modified = true;
                }
            }
        }

        public int Port
        {
            get { return m_nSMTPPort; }
            set
            {
                if (m_nSMTPPort != value)
                {
                    m_nSMTPPort = value;
                    Modified = true;
                }
            }
        }

        /// <summary>
        /// ValueChanged receives true here, as for the other file, folder and host strings; the
        /// password and subject text setters pass false.
        /// </summary>
        public string Store
        {
            get { return m_sSMTPMessageFolder; }
            set
            {
                if (ValueChanged(m_sSMTPMessageFolder, value, true))
                {
                    m_sSMTPMessageFolder = value;
                    Modified = true;
                }
            }
        }

        public bool Relay
        {
            get { return m_bRelay; }
            set
            {
                if (m_bRelay != value)
                {
                    m_bRelay = value;
                    Modified = true;
                }
            }
        }

        /// <summary>
        /// Returns the live list. Adding or removing through this reference does not raise
        /// Modified, whereas DnsAddServer and DnsRemoveServer do.
        /// </summary>
        public ArrayList DNSServers
        {
            get { return m_listDNSServers; }
        }

        /// <summary>
        /// Ignores null, empty and already listed names. ArrayList.Contains compares strings
        /// case-sensitively, so a name differing only in case is added as a new entry.
        /// </summary>
        public void DnsAddServer(string sServer)
        {
            if (sServer != null && sServer.Length > 0 && !m_listDNSServers.Contains(sServer))
            {
                m_listDNSServers.Add(sServer);
                Modified = true;
            }
        }

        /// <summary>
        /// Removes the first entry equal to the name; null or empty names are ignored.
        /// </summary>
        public void DnsRemoveServer(string sServer)
        {
            if (sServer != null && sServer.Length > 0)
            {
                m_listDNSServers.Remove(sServer);
                Modified = true;
            }
        }

        /// <summary>
        /// Host names compare without regard to case, so changing only letter case, say HOST to
        /// host, neither stores the new text nor raises Modified. A change between null and
        /// non-null always counts.
        /// </summary>
        public string SmartHost
        {
            get { return m_sSmartHost; }
            set
            {
                if ((m_sSmartHost == null && value != null) ||
                    (m_sSmartHost != null && value == null) ||
                    (m_sSmartHost != null && value != null &&
                    (string.Compare(m_sSmartHost, value, true) != 0)))
                {
                    m_sSmartHost = value;
                    Modified = true;
                }
            }
        }

        public int SmartHostPort
        {
            get { return m_nSmartHostPort; }
            set 
            {
                if (m_nSmartHostPort != value)
                {
                    m_nSmartHostPort = value;
                    Modified = true;
                }
            }
        }

        public bool UseSmartHost
        {
            get { return m_bSmartHost; }
            set
            {
                if (m_bSmartHost != value)
                {
                    m_bSmartHost = value;
                    Modified = true;
                }
            }
        }

        public bool IXMEFENConfidentialOnly
        {
            get { return m_bConfidentialOnly; }
            set
            {
                if (m_bConfidentialOnly != value)
                {
                    m_bConfidentialOnly = value;
                    Modified = true;
                }
            }
        }

        public bool Logging
        {
            get { return m_bSMTPLogging; }
            set
            {
                if (m_bSMTPLogging != value)
                {
                    m_bSMTPLogging = value;
                    Modified = true;
                }
            }
        }

        /// <summary>
        /// FullLogging, Connections and Handlers have no setters; only SetProperties assigns them.
        /// </summary>
        public bool FullLogging
        {
            get { return m_bSMTPFullLog; }
        }

        /// <summary>
        /// Neither this nor Handlers is written by SaveSettings, so their values come only from a
        /// loaded file or from the defaults of 50 and 10.
        /// </summary>
        public int Connections
        {
            get { return m_nSMTPMaxConn; }
        }

        public int Handlers
        {
            get { return m_nSMTPHandler; }
        }

        public bool SaveToWatchEnabled
        {
            get { return m_bSaveToWatch; }
            set
            {
                if (m_bSaveToWatch != value)
                {
                    m_bSaveToWatch = value;
                    Modified = true;
                }
            }
        }

        /// <summary>
        /// Live list; AddSaveToWatchFrom and RemoveSaveToWatchFrom are the methods that raise
        /// Modified.
        /// </summary>
        public ArrayList SaveToWatchFrom
        {
            get { return m_listSaveToWatchFrom; }
        }

        public void AddSaveToWatchFrom(string sValue)
        {
            if (sValue != null && sValue.Length > 0 && !m_listSaveToWatchFrom.Contains(sValue))
            {
                m_listSaveToWatchFrom.Add(sValue);
                Modified = true;
            }
        }

        /// <summary>
        /// Checks membership first, so Modified is raised only when an entry is actually removed.
        /// </summary>
        public void RemoveSaveToWatchFrom(string sValue)
        {
            if (sValue != null && sValue.Length > 0 && m_listSaveToWatchFrom.Contains(sValue))
            {
                m_listSaveToWatchFrom.Remove(sValue);
                Modified = true;
            }
        }
        public string SaveToWatch
        {
            get { return m_sSaveToWatchFolder; }
            set
            {
                if (ValueChanged(m_sSaveToWatchFolder, value, true))
                {
                    m_sSaveToWatchFolder = value;
                    Modified = true;
                }
            }
        }

        public LumiSoft.Net.SMTPOptionTLS StartTLS
        {
            get { return m_StartTLS; }
            set
            {
                if (m_StartTLS != value)
                {
                    m_StartTLS = value;
                    Modified = true;
                }
            }
        }

        public string CertFile
        {
            get { return m_sCertFile; }
            set
            {
                if (ValueChanged(m_sCertFile, value, true))
                {
                    Modified = true;
                    m_sCertFile = value;
                }
            }
        }

        /// <summary>
        /// Holds the decrypted password; SaveSettings encrypts it only when writing.
        /// </summary>
        public string CertPass
        {
            get { return m_sCertPass; }
            set
            {
                if (ValueChanged(m_sCertPass, value, false))
                {
                    Modified = true;
                    m_sCertPass = value;
                }
            }
        }

        /// <summary>
        /// There is no comparison, so every assignment raises Modified, even one with the same
        /// array.
        /// </summary>
        public byte[] CertThumbPrint
        {
            get { return m_arrThumbPrint; }
            set {
                    Modified = true;
                    m_arrThumbPrint = value;
                }
        }

        public bool IXMEFENSubject
        {
            get { return m_bIXMEFENSubjectOnly; }
            set
            {
                if (m_bIXMEFENSubjectOnly != value)
                {
                    m_bIXMEFENSubjectOnly = value;
                    Modified = true;
                }
            }
        }
        public string IXMEFENSubjectText
        {
            get { return m_sIXMEFENSubject; }
            set
            {
                if (ValueChanged(m_sIXMEFENSubject, value, false))
                {
                    Modified = true;
                    m_sIXMEFENSubject = value;
                }
            }
        }

        /// <summary>
        /// Live list of IPRange objects filled by LoadSettings. No add or remove methods exist, so
        /// edits made through this reference do not raise Modified.
        /// </summary>
        public ArrayList IPFilters
        {
            get { return m_listIPFilters; }
        }

        public bool AllowFiltered
        {
            get { return m_bFilterAllow; }
            set
            {
                if (m_bFilterAllow != value)
                {
                    m_bFilterAllow = value;
                    Modified = true;
                }
            }
        }

        public bool IXMEFENUsersOnly
        {
            get { return m_bIXMEFENUsersOnly; }
            set
            {
                if (m_bIXMEFENUsersOnly != value)
                {
                    m_bIXMEFENUsersOnly = value;
                    Modified = true;
                }
            }
        }

        /// <summary>
        /// Read-only here, but SaveSettings still writes it back, passing the bool itself to
        /// SetValue.
        /// </summary>
        public bool Drop
        {
            get { return m_bDrop; }
        }

        /// <summary>
        /// Live list; AddInboundSource and RemoveInboundSource are the methods that raise Modified.
        /// </summary>
        public ArrayList InboundSources
        {
            get { return m_listInSources; }
        }

        public bool InboundRelay
        {
            get { return m_bInboundRelay; }
            set
            {
                if (m_bInboundRelay != value)
                {
                    m_bInboundRelay = value;
                    Modified = true;
                }
            }
        }

        public string InboundDestination
        {
            get { return m_sInDestination; }
            set
            {
                if (ValueChanged(m_sInDestination, value, true))
                {
                    m_sInDestination = value;
                    Modified = true;
                }
            }
        }

        public int InboundDestinationPort
        {
            get { return m_nInDestPort; }
            set
            {
                if (m_nInDestPort != value)
                {
                    m_nInDestPort = value;
                    Modified = true;
                }
            }
        }

        /// <summary>
        /// There is no null or empty check, so any value, including null, is added once.
        /// </summary>
        public void AddInboundSource(string sSource)
        {
            if (!m_listInSources.Contains(sSource))
            {
                m_listInSources.Add(sSource);
                Modified = true;
            }
        }

        public void RemoveInboundSource(string sSource)
        {
            if (m_listInSources.Contains(sSource))
            {
                m_listInSources.Remove(sSource);
                Modified = true;
            }
        }

        public LumiSoft.Net.SMTPOptionTLS ClientTLS
        {
            get { return m_ClientTLS; }
            set
            {
                if (m_ClientTLS != value)
                {
                    m_ClientTLS = value;
                    Modified = true;
                }
            }
        }

        /// <summary>
        /// The value is stored as given. The joining with the config folder in SetProperties
        /// applies only at load time.
        /// </summary>
        public string ClientCertFile
        {
            get { return m_sClientCertFile; }
            set
            {
                if (ValueChanged(m_sClientCertFile, value, true))
                {
                    Modified = true;
                    m_sClientCertFile = value;
                }
            }
        }

        public string ClientCertPass
        {
            get { return m_sClientCertPass; }
            set
            {
                if (ValueChanged(m_sClientCertPass, value, false))
                {
                    Modified = true;
                    m_sClientCertPass = value;
                }
            }
        }

        /// <summary>
        /// Like CertThumbPrint, every assignment raises Modified without comparing arrays.
        /// </summary>
        public byte[] ClientCertThumbPrint
        {
            get { return m_arrClientThumbPrint; }
            set
            {
                Modified = true;
                m_arrClientThumbPrint = value;
            }
        }
	}
}
