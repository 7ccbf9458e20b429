/*
 * Holds the service's settings and moves them between three stores: the Windows registry for
 * connection values, a flat property table imported from an XML element, and child XML elements
 * for watch folders, parsers and auto-print options. LoadSettings reads the registry first and
 * then calls SetProperties on the imported table, which fills the URLs, user and password only
 * where the registry left them empty. SaveSettings writes everything back, splitting fields by
 * Config.ClientConfig. Property setters raise Modified so callers know a save is due, and checks
 * on Config.Common.ConfigVersion choose between older flat keys and newer child elements.
 */
using System;
using System.Collections;
using System.Xml;
using System.Net;
using Microsoft.Win32;

namespace com.welnotia.config
{
	///<summary>
	/// Contains Service configuration and provides methods needed to access these properties.
	///	</summary>
	public class ServiceConfig : ConfigBase
	{
		#region Types

		/// <summary>
		/// Printer name that UseDefaultPrinter treats like an empty printer setting; that
		/// comparison is exact and case-sensitive.
		/// </summary>
		public const string DEFAULT_PRINTER = "Default Printer";

		#endregion

		#region Constants

		/// <summary>
		/// Child element names under the configuration element. LoadSettings uses only the first
		/// PCLParser, XMLParser, AutoPrint and PDFParser element it finds, but every Watch element,
		/// because GetElementsByTagName searches all descendants.
		/// </summary>
		private const string XML_WATCH = "Watch";
		private const string XML_WATCH_NAME = "Name";
		private const string XML_PCLPARSER = "PCLParser";
		private const string XML_XMLPARSER = "XMLParser";
		private const string XML_PDFPARSER = "PDFParser";
		private const string XML_XPATH = "XPath";
		private const string XML_AUTOPRINT = "AutoPrint";

		/// <summary>
		/// Default pickup patterns: the &lt;NAME&gt; token, an underscore and digits, then .prn,
		/// .pcl or .pdf at the end. The pending form expects the extension followed by the
		/// &lt;ID&gt; token and further text. The tokens stay literal here. SetProperties compares
		/// stored patterns with exact older strings and puts these in their place when they match.
		/// </summary>
		private const string PRINT_FILE_REGEXPR = @"<NAME>_\d+(\.prn$)|<NAME>_\d+(\.pcl$)|<NAME>_\d+(\.pdf$)";
		private const string PRINT_FILE_PENDING_REGEXPR = @"<NAME>_\d+\.prn\.<ID>\..*|<NAME>_\d+\.pcl\.<ID>\..*|<NAME>_\d+\.pdf\.<ID>\..*";

		///<summary>Registry value holding Manifest Web Service URL.</summary>
		internal const string REG_VALUE_URL = "WebService";
		///<summary>Registry value holding Manager Web Service URL.</summary>
		internal const string REG_VALUE_MONITOR_URL = "MonitorWS";
		///<summary>Registry value holding IXMEFEN User ID used for communications with Manifest.</summary>
		internal const string REG_VALUE_USER = "SenderID";
		///<summary>Registry value holding IXMEFEN password used for communications with Manifest.</summary>
		internal const string REG_VALUE_PASSWORD = "Sender";

		///<summary>Folder name for Pending Packages.</summary>
		private const string PENDING_DIR = "PendingPackages";

		///<summary>Folder name for Service Status Files.</summary>
		private const string STATUS_DIR = "StatusFiles";

		///<summary>Folder name for Service Logs.</summary>
		private const string LOG_DIR = "ServiceLogs";

		/// <summary>
		/// Keys of the flat property tables passed to ImportProperties and ExportProperties. Some
		/// share text, such as PROP_WATCH_URL with REG_VALUE_URL, or PROP_COVERPAGE with
		/// PROP_PARSER_FIRSTPAGE. They do not clash because each is used in a different table or
		/// store: registry, main table, watch table or parser table.
		/// </summary>
		private const string PROP_PATH = "Path";
		private const string PROP_ENABLE = "Enabled";
		private const string PROP_FILTER = "Filter";
		private const string PROP_WATCH_USER = "User";
		private const string PROP_WATCH_PASSWORD = "Password";
		private const string PROP_WATCH_URL = "WebService";
		private const string PROP_WATCH_FILTER_FIELD = "FilterField";
		private const string PROP_WATCH_FILTER_VALUE = "FilterValue";
		private const string PROP_WATCH_FILTER_TYPE = "FilterType";
		private const string PROP_WATCH_FILTER_FOLDER = "FilterFolder";
		private const string PROP_WATCH_ENHANCED = "SendEnhanced";
		private const string PROP_WATCH_SDXUSER = "SDXUser";
		private const string PROP_PINGINT = "PingInterval";
		private const string PROP_WATCHINT = "WatchInterval";
		private const string PROP_REPORTINT = "ReportInterval";
		private const string PROP_SITENAME = "SiteName";
		private const string PROP_ERRORMAIL = "ErrorMail";
		private const string PROP_PAPEROUTACCOUNT = "PaperOutAccount";
		private const string PROP_ADMIN_ERRORMAIL = "AdminMail";
		private const string PROP_PENDINGPATH = "PendingPath";
		private const string PROP_STATUSPATH = "StatusPath";
		private const string PROP_LOGPATH = "LogPath";
		private const string PROP_DISCOVER = "DiscoveryMethod";
		//SendTo
		private const string PROP_RECIP = "FieldForRecipient";
		//Subject
		private const string PROP_SUBJECT = "FieldsForSubject";
		//Body
		private const string PROP_BODY = "FieldsForBody";
		//Address
		private const string PROP_SMTP = "SMTPHost";
		//AddressPort
		private const string PROP_SMTPPORT = "SMTPHostPort";
		//PCLExtensions
		private const string PROP_PCLFILES = "PclFiles";
		//FileDelim
		private const string PROP_PACKAGEDELIM = "CommonFileDelim";
		//FileAllFields
		private const string PROP_FILEALLFIELDS = "AllFieldsFile";
		//ErrorTime
		private const string PROP_ERRORTIME = "TimeBetweenErrors";

		//AttachDocs
		private const string PROP_ATTACHFIELD = "AttachmentField";
		//ReplyTo
		private const string PROP_REPLYFIELD = "ReplyField";
		//TouchWatch
		private const string PROP_TOUCHWATCH = "TouchWatch";
		//DCXcomment
		private const string PROP_SUPPORT_NUM = "SupportNumber";
		//SDXText
		private const string PROP_BRAND_TEXT = @"BrandText";
		//EmailFrom
		private const string PROP_EMAIL_FROM = @"MailFrom";
		//PrintComment
		private const string PROP_PRINTER_COMMENT = @"PrinterComment";
		//SendMSDXMail
		private const string PROP_LOG_SENDMAIL = @"LogSendMail";
		//SymbolSets
		private const string PROP_PARSER_SYMSETS = "SymbolSets";
		//CoverPage
		private const string PROP_PARSER_FIRSTPAGE = "CoverPage";
		//PCLOption
		private const string PROP_PARSER_OPTIONS = "Options";
		//Package Reports
		private const string PROP_ENABLE_PACKAGEREPORTS = "EnablePackageReports";
		//Package Status
		private const string PROP_ENABLE_ENHANCEDSTATUS = "EnableEnhancedStatus";
		//DCXinfinite timeout
		private const string PROP_USE_INFINITE_TIMEOUT = "UseInfiniteTimeout";
		//DCXdebug
		private const string PROP_DEBUG = "ServiceDebug";
		//StatusCleanup
		private const string PROP_ENABLE_STATUSCLEANUP = "EnableStatusCleanup";
		//StatusCleanupDays
		private const string PROP_STATUS_CLEANUPDAYS = "StatusCleanupDays";
		//LogCleanupDays
		private const string PROP_LOG_CLEANUPDAYS = "LogCleanupDays";
		//IXMEFENCombPCLs
		private const string PROP_COMBPCL = "CombinePCLS";
		//AttachTrigger
		private const string PROP_ATTACHTRIGGER = "AttachTrigger";

		/// <summary>
		/// Keys inside each XPath element; LoadSettings keeps an entry only when both are present.
		/// </summary>
		private const string PROP_XPATH = "XPath";
		private const string PROP_XPATH_NAME = "FieldName";
		//XMLImage
		private const string PROP_CONVERT = "Convert";

		//PrinterFiles
		private const string PROP_PRINTERFILES = @"PrinterFileNames";
		/// <summary>
		/// Auto-print pattern keys. Above version 2.2 they live in the AutoPrint element; at 2.2 or
		/// below they live in the main table.
		/// </summary>
		private const string PROP_PRINTERFILES_REGEXPR = @"PrinterFileNameString";
		private const string PROP_PRINTERFILES_PEND_REGEXPR = @"PrinterFileNamePendingString";

		//Ready Field
		private const string PROP_READYFIELD = @"ReadyField";
		//Ready Field Value
		private const string PROP_READYVALUE = @"ReadyValue";
		//KeepSent
		private const string PROP_KEEPSENT = @"KeepSent";
		//Enhanced Field
		private const string PROP_ENHANCEDFIELD = @"EnhancedField";
		//Enhanced Field Value
		private const string PROP_ENHANCEDVALUE = @"EnhancedValue";
		//Combined filename Field
		private const string PROP_COMBINEDFILENAME = @"CombinedFileNameField";

		//PrinterPCLandPDF
		private const string PROP_PRINTER_PCLANDPDF = @"PrinterPCLAndPDF";
		//PrinterTiffs
		private const string PROP_PRINTER_TIFFS = @"PrinterTiffs";
		//PrinterTiffsLetterDir
		private const string PROP_PRINTERLETTER_DIR = @"PrinterTiffsLetterDir";
		//PrinterTiffsLegalDir
		private const string PROP_PRINTERLEGAL_DIR = @"PrinterTiffsLegalDir";

		//Maximum unexpected errors before delay
		private const string PROP_MAXUNEXPECTEDERRORS = @"MaxUnexpectedSendErrors";
		//Don't queue packages due to errors
		private const string PROP_NOQUEUEONERROR = @"NoQueueOnError";
		//Don't include these fields in errors and fields files
		private const string PROP_OMITERRORFIELDS = @"OmitErrorFields";
		//Don't include all fields in errors and fields files
		private const string PROP_OMITALLFIELDS = @"OmitErrorAllFields";

		//PDFPass
		private const string PROP_PDF_PASSWORD = @"PdfPassword";
		//PDFFirstPage
		private const string PROP_PDF_FIRSTPAGE = @"ParseFirstPage";
		//PDFOption
		private const string PROP_PDF_OPTION = @"ExtractOption";

		//Sign Field
		private const string PROP_SIGNFIELD = @"SignField";
		//Sign Value
		private const string PROP_SIGNVALUE = @"SignValue";
		//Authenticate Field
		private const string PROP_AUTHENTICATEFIELD = @"AuthenticateField";
		//Authenticate Value
		private const string PROP_AUTHENTICATEVALUE = @"AuthenticateValue";
		//AppDate Field
		private const string PROP_APPDATEFIELD = @"AppDateField";
		//AppDate Value
		private const string PROP_APPDATEVALUE = @"AppDateValue";
		//AppDate Format
		private const string PROP_APPDATEFORMAT = @"AppDateFormat";

		/// <summary>
		/// Keys saved and loaded only when Config.ClientConfig is true.
		/// </summary>
		private const string PROP_SUBJECTFIELD = "SubjectField";
		private const string PROP_BODYFIELD = "BodyField";
		private const string PROP_PRINTOFFICE = "PrintOffice";
		private const string PROP_COVERPAGE = "CoverPage";
		private const string PROP_OFFICEDOCS = "OfficeDocs";
		private const string PROP_PRINTER = "Printer";
		#endregion

		#region Members

		/// <summary>
		/// Interval defaults used when the table lacks a value: watch 10 seconds, ping 1 minute,
		/// report 5 minutes.
		/// </summary>
		public static TimeSpan MIN_WATCH = new TimeSpan(0, 0, 10);
		public static TimeSpan DEF_WATCH = new TimeSpan(0, 0, 10);
		public static TimeSpan DEF_PING = new TimeSpan(0, 1, 0);
		public static TimeSpan DEF_REPORT = new TimeSpan(0, 5, 0);

		///<summary>IXMEFEN User-id.</summary>
		private string m_dcxuser;
		///<summary>Manifest password.</summary>
		private string m_dcxpassword;
		///<summary>Paper Out Accoung.</summary>
		private string m_PaperOutAccount;

		///<summary>IXMEFEN Web Service URL.</summary>
		private string m_urlWSDCX;
		///<summary>IXMEFEN Web Service URL.</summary>
		private string m_urlWSMonitor;
		///<summary>Time between connections to out Ping Method.</summary>
		private TimeSpan m_pingInterval;
		///<summary>Time between watch folders.</summary>
		private TimeSpan m_watchInterval;
		///<summary>Time between reports.</summary>
		private TimeSpan m_reportInterval;
		///<summary>User friendly site name.</summary>
		private string m_siteName;
		///<summary>Site ID.</summary>
		private string m_clientID;
		///<summary>Site ip address.</summary>
		private string m_siteIp;
		///<summary>Address Error Report should be sent to.</summary>
		private string m_errorMail;
		///<summary>Address Admin Error Report should be sent to.</summary>
		private string m_adminMail;
		///<summary>Pending package path.</summary>
		private string m_sPathPending;
		///<summary>Status File Path.</summary>
		private string m_sPathStatus;
		///<summary>Log file Path.</summary>
		private string m_sPathLog;

		///<summary>SMTP host used for sending error reports.</summary>
		private string m_sSmtpHost;
		///<summary>SMTP port used for sending error reports.</summary>
		private int m_nSmtpPort = 25;
		///<summary>Watch directory list</summary>
		private ArrayList m_listWatches = new ArrayList();

		///<summary>How should PCLs be discovered.</summary>
		private Discovery m_DiscoveryType;
		///<summary>Receipient field name.</summary>
		private string m_sRecipField;

		///<summary>Subject fields list</summary>
		private ArrayList m_listSubjectFields = new ArrayList();
		///<summary>Body fields list</summary>
		private string[] m_arrBodyFields;

		///<summary>PCL extensions list.</summary>
		private string[] m_arrPclFiles = new string[]{".prn", ".pcl"};
		///<summary>On client this triggers updating from registry.</summary>
		private bool ModifiedClientID; //only used for client
		///<summary>Extension delimiter used when full path is not included in file metadata.</summary>
		private char m_chCommonFileDelim = '.';

		///<summary>File to save all fields</summary>
		private string m_fileAllFields;
		///<summary>Time between reporting connection errors.</summary>
		private int m_nErrorMinutes;

		///<summary>Attach field name</summary>
		private string m_sAttachField;
		///<summary>Reply-to field name</summary>
		private string m_sReplyToField;

		/// <summary>Touch watch directory on startup.</summary>
		private bool m_bTouchWatch;
		/// <summary>Text containinig support telephone number.</summary>
		private string m_sSupportNum;
		/// <summary>Branding text.</summary>
		private string m_sBrandingText;
		/// <summary>Mail from address.</summary>
		private string m_sMailFrom;
		/// <summary>Text for comment when printing to injector.</summary>
		private string m_sPrinterComment;
		/// <summary>Log email sending.</summary>
		private bool m_bLogSendMail = true;
		/// <summary>PCL symbols sets.</summary>
		private string m_sPCLSymSets;
		/// <summary>PCL parsing option.</summary>
		private ParserProxy.Options m_ParserOption;

		/// <summary>Enable sending of manifest package reports logo.</summary>
		private bool m_bEnablePackageReports;
		/// <summary>Enable enhanced status.</summary>
		private bool m_bEnableEnhancedStatus = true;				//EnableEnhancedStatus
		/// <summary>Use infinite timeout.</summary>
		private bool m_bUseInfiniteTimeout;
		/// <summary>PDF Document Password.</summary>
		private string m_sPdfPassword;

		/// <summary>Indicates whether the service should write debug messages to the eventlog.</summary>
		private bool m_bServiceDebug;
		/// <summary>Enable deleting old status reports.</summary>
		private bool m_bEnableStatusCleanup;
		/// <summary>Days before deleting old status reports.</summary>
		private int m_nDeleteLogDays = 7;
		/// <summary>
		/// Days before old status files are deleted. The initializer is 45, and SetProperties also
		/// ends at 45 when the table holds 30 or nothing, because it raises its own default of 30.
		/// </summary>
		private int m_nDeleteStatusDays = 45;
		/// <summary>Combine extension pages into a single TIFF.</summary>
		private bool m_bCombinePCLs = true;
		/// <summary>Attach image as filename_full.tif to all packages.</summary>
		private bool m_bAttachTrigger;

		/// <summary>List of fields to extract for each XMLImage.</summary>
		private ArrayList m_listXPaths = new ArrayList();
		/// <summary>Convert non-PDF/PCL documents to PCL using Image Converter application.</summary>
		private bool m_bConvertImages;

		/// <summary>Submit .prn and .pcl files picked up by printer.</summary>
		private bool m_bPrinterFiles;
		/// <summary>Default file regular expression.</summary>
		private string m_sAutoPrintRegExpr = PRINT_FILE_REGEXPR;
		/// <summary>Default pending file regular expression.</summary>
		private string m_sAutoPrintRegExprPending = PRINT_FILE_PENDING_REGEXPR;

		/// <summary>Ready field name. Package is not sent if field value != savedvalue.</summary>
		private string m_sReadyField;
		/// <summary>Ready field value.</summary>
		private string m_sReadyValue;
		/// <summary>Keep PendingPackage after sending.</summary>
		private bool m_bKeepSent;
		/// <summary>Enhanced documents only field name.</summary>
		private string m_sEnhancedField;
		/// <summary>Enhanced documents only field value.</summary>
		private string m_sEnhancedValue = "1";
		/// <summary>Field to use to append to end of filename.</summary>
		private string m_sCombinedFileNameField;

		/// <summary>Convert all prn/pcl sent to printer to PDF and PCL.</summary>
		private bool m_bAutoPrintPCLPDF;
		/// <summary>Convert to Tiff any other files sent to printer.</summary>
		private bool m_bAutoPrintTiffs;
		/// <summary>Auto Print path for Letter images.</summary>
		private string m_sAutoPrintLetterDir;
		/// <summary>Auto Print Path for Legal images.</summary>
		private string m_sAutoPrintLegalDir;

		/// <summary>Maximum unexpected send errors.</summary>
		private int m_nMaxUnexpected;

		/// <summary>Don't place failed packages in queue.</summary>
		private bool m_bNoQueueOnError;
		/// <summary>Fields to remove from error reports.</summary>
		private ArrayList m_listOmitErrorFields = new ArrayList();
		/// <summary>Removing all fields from error reports.</summary>
		private bool m_bOmitFieldsFromErrors;

		/// <summary>Convert only the first page of PDF files.</summary>
		private bool m_bPDFFirstPage = true;
		/// <summary>PDF Text Extraction Options.</summary>
		private ParserProxy.PdfOption m_pdfOption;

		/// <summary>Sign Field.</summary>
		private string m_sSignField;
		/// <summary>Sign Value.</summary>
		private string m_sSignValue;
		/// <summary>Authentication Field.</summary>
		private string m_sAuthenticateField;
		/// <summary>Authentication Value.</summary>
		private string m_sAuthenticateValue;
		/// <summary>Application Date Field.</summary>
		private string m_sAppDateField;
		/// <summary>Application Date Value.</summary>
		private string m_sAppDateValue;
		/// <summary>Application Date Format.</summary>
		private string m_sAppDateFormat;

		/// <summary>Convert Office documents for these file extensions.</summary>
		private string[] m_arrOfficeFiles = new string[] { ".doc", ".xls" };

		/// <summary>Subject fields list</summary>
		private string m_sSubjectField;
		/// <summary>Body fields list</summary>
		private string m_sBodyField;
		/// <summary>Convert Cover Pages.</summary>
		private bool m_bPrintOfficeDocs = true;
		/// <summary>Create Cover Page.</summary>
		private bool m_bCoverPage = true;

		/// <summary>Print to printer.</summary>
		private string m_sPrinter;

		#endregion

		///<summary>Constructor</summary>
		///<param name="confFile">The associated <b>configFile</b></param>
		internal ServiceConfig(ConfigFile confFile) : base(confFile)
		{
			// Runs SetProperties on an empty table so every field gets its default. With nothing
			// loaded yet, the URL, user and password checks all see null, assign null from the
			// table and set Modified. On a service configuration this also calls
			// EnsureDirectoryExists for the pending, status and log folders and resolves the site
			// address.
			Hashtable tblProperties = new Hashtable();
			SetProperties(tblProperties);

			// Default XPath fields, replaced by whatever LoadSettings reads. LoadSettings re-adds
			// the same six entries when the configuration has none.
			m_listXPaths.Add(new XPathField("/SDXPackage/date/text()", "Date"));
			m_listXPaths.Add(new XPathField("/SDXPackage/loannumber/text()", "LoanNumber"));
			m_listXPaths.Add(new XPathField("/SDXPackage/recipientemail/text()", "Recipient"));
			m_listXPaths.Add(new XPathField("/SDXPackage/senderemail/text()", "Sender"));
			m_listXPaths.Add(new XPathField("/SDXPackage/attachment/text()", "Attachment"));
			m_listXPaths.Add(new XPathField("/SDXPackage/processing/text()", "Processing"));		
		}

		///<summary>Load setting from config file.</summary>
		///<param name="elemConfig"></param>
		///<param name="xmlDoc"></param>
		public override void LoadSettings(XmlElement elemConfig, XmlDocument xmlDoc)
		{
			//connection values
			RegistryKey keyApp = Config.OpenAppKey(false);
			// Connection values come from the registry only for a service configuration. On a
			// client they are left as they are, and SetProperties takes the URL from the file
			// instead.
			if(!Config.ClientConfig)
			{
				// GetValue returns null for a missing registry value; SetProperties then tries the
				// same names in the file's table.
				m_urlWSDCX = (string)keyApp.GetValue(REG_VALUE_URL);
				m_urlWSMonitor = (string)keyApp.GetValue(REG_VALUE_MONITOR_URL);
				m_dcxpassword = (string)keyApp.GetValue(REG_VALUE_PASSWORD);
				m_dcxuser = (string)keyApp.GetValue(REG_VALUE_USER);
				if(m_urlWSMonitor != null && m_urlWSMonitor.Length > 0)
				{
					// The site ID is stored under a registry value whose name is the monitor URL
					// itself. Changing the monitor URL therefore looks up a different value, which
					// can leave the site ID null.
					m_clientID = (string)keyApp.GetValue(m_urlWSMonitor);
				}
			}
			// The registry fields must be loaded before SetProperties runs, because SetProperties
			// fills the URLs, user and password from the file only while they are still null or
			// empty.
			keyApp.Close();

			Hashtable tblProperties = new Hashtable();
			// Flattens the configuration element's values into the table; SetProperties then
			// applies defaults for every missing key.
			ImportProperties(tblProperties, elemConfig);

			SetProperties(tblProperties);

			// The list is cleared first so that reloading replaces the watches rather than
			// appending to them.
			XmlNodeList elemWatches = elemConfig.GetElementsByTagName(XML_WATCH);
			Hashtable tblElemVals = new Hashtable();
			m_listWatches.Clear();
			foreach(XmlNode elemWatch in elemWatches)
			{
				// The table is reused across watches and must be cleared each pass. Otherwise a
				// key missing from this watch would keep the previous watch's value.
				tblElemVals.Clear();
				WatchConfig cfgWatch = new WatchConfig();
				ImportProperties(tblElemVals, (XmlElement)elemWatch);
				//get password
				string sPass = (string)tblElemVals[PROP_WATCH_PASSWORD];
				// Passwords are decrypted only from configuration version 1.1 on. Older files keep
				// the text as stored, and empty or missing passwords pass through unchanged.
				if(sPass != null && sPass.Length > 0 
					&& Config.Common.ConfigVersion >= 1.1f)
				{
					sPass = EncryptDecryptPassword(sPass, false);
				}
				//load WatchConfig
				cfgWatch.Path = (string)tblElemVals[PROP_PATH];
				// A missing Enabled value defaults to false, so such a Watch element is loaded but
				// disabled.
				cfgWatch.Enabled = GetProperty(tblElemVals, PROP_ENABLE, false);
				cfgWatch.Filter = (string)tblElemVals[PROP_FILTER];
				cfgWatch.Username = (string)tblElemVals[PROP_WATCH_USER];
				cfgWatch.Password = sPass;
				cfgWatch.AlternateUrl = GetProperty(tblElemVals, PROP_WATCH_URL, null);
				cfgWatch.FilterField = GetProperty(tblElemVals, PROP_WATCH_FILTER_FIELD, null);
				cfgWatch.FilterFieldValue = GetProperty(tblElemVals, PROP_WATCH_FILTER_VALUE, null);
				cfgWatch.SendEnhanced = GetProperty(tblElemVals, PROP_WATCH_ENHANCED, false);
				cfgWatch.SDXUser = GetProperty(tblElemVals, PROP_WATCH_SDXUSER, null);
				string sTmp = GetProperty(tblElemVals, PROP_WATCH_FILTER_TYPE, null);
				// FilterType is set only when the element has a non-empty value; otherwise the
				// WatchConfig keeps whatever its constructor gives.
				if(sTmp != null && sTmp.Length > 0)
				{
					cfgWatch.FilterType = WatchConfig.ToType(sTmp);
				}
				cfgWatch.FilterFolder = GetProperty(tblElemVals, PROP_WATCH_FILTER_FOLDER, null);
				m_listWatches.Add(cfgWatch);
			}

			//PCL Parser
			XmlNodeList elemsPCLParsers = elemConfig.GetElementsByTagName(XML_PCLPARSER);
			// Only the first PCLParser element counts. When there is none, m_ParserOption and
			// m_sPCLSymSets keep their earlier values.
			if(elemsPCLParsers.Count > 0)
			{
				XmlElement elemPCLParser = (XmlElement)elemsPCLParsers.Item(0);
				Hashtable tblPCLVals = new Hashtable();
				ImportProperties(tblPCLVals, elemPCLParser);
				// Older files store a CoverPage flag instead of Options: true maps to FIRST_PAGE
				// and false to ALL_BUT_FIRST_PAGE. SaveSettings writes only Options, so a file
				// saved by this class takes the else branch on its next load.
				if (tblPCLVals.ContainsKey(PROP_PARSER_FIRSTPAGE)) // 9.2 and before
				{
					bool bHonorCoverPage = GetProperty(tblPCLVals, PROP_PARSER_FIRSTPAGE, true);
					m_ParserOption = bHonorCoverPage
							? ParserProxy.Options.FIRST_PAGE
							: ParserProxy.Options.ALL_BUT_FIRST_PAGE;
				}
				else
				{
					// The option is stored as an integer and cast back; a missing key yields
					// FIRST_PAGE.
					m_ParserOption = (ParserProxy.Options)GetProperty(tblPCLVals, PROP_PARSER_OPTIONS, (int)ParserProxy.Options.FIRST_PAGE);
				}
				// A missing SymbolSets key leaves null.
				m_sPCLSymSets = GetProperty(tblPCLVals, PROP_PARSER_SYMSETS, null);
			}

			//Generic XML Parser
			m_listXPaths.Clear();
			// The list was cleared just above, so the constructor's defaults are dropped and
			// rebuilt from the file or below.
			XmlNodeList elemsXMLParsers = elemConfig.GetElementsByTagName(XML_XMLPARSER);
			if(elemsXMLParsers.Count > 0)
			{
				XmlElement elemXMLParser = (XmlElement)elemsXMLParsers.Item(0);
				XmlNodeList elemXPaths = elemXMLParser.GetElementsByTagName(XML_XPATH);
				if(elemXPaths.Count > 0)
				{
					foreach(XmlNode elemXPath in elemXPaths)
					{
						Hashtable tbl = new Hashtable();
						ImportProperties(tbl, (XmlElement)elemXPath);
						string sXPath = GetProperty(tbl, PROP_XPATH, null);
						string sName = GetProperty(tbl, PROP_XPATH_NAME, null);
						// Entries missing either the path or the field name are skipped without
						// any error.
						if(sXPath != null && sName != null)
						{
							m_listXPaths.Add(new XPathField(sXPath, sName));
						}				
					}
				}
			}
			//make sure these transactional field are present
			XPathField fiProcess = new XPathField("/SDXPackage/processing/text()", "Processing");
			// With no usable XPath entries, the same six defaults as the constructor are restored,
			// and the shared fiProcess instance is the one added.
			if(m_listXPaths.Count == 0)
			{
				//update from old templates
				m_listXPaths.Add(new XPathField("/SDXPackage/date/text()", "Date"));
				m_listXPaths.Add(new XPathField("/SDXPackage/loannumber/text()", "LoanNumber"));
				m_listXPaths.Add(new XPathField("/SDXPackage/recipientemail/text()", "Recipient"));
				m_listXPaths.Add(new XPathField("/SDXPackage/senderemail/text()", "Sender"));
				m_listXPaths.Add(new XPathField("/SDXPackage/attachment/text()", "Attachment"));
				m_listXPaths.Add(fiProcess);
			}
			// Makes sure a Processing entry is present. In the default case above, IndexOf finds
			// fiProcess itself, so it is not added twice. For a configured list, whether a loaded
			// Processing entry matches depends on how XPathField compares for equality.
			if(m_listXPaths.IndexOf(fiProcess) < 0)
			{
				m_listXPaths.Add(fiProcess);
			}

			//Watch Values
			if(Config.Common.ConfigVersion > 2.2f)
			{
				// Above version 2.2 the auto-print values sit in a child AutoPrint element. At 2.2
				// or below, SetProperties has already read them from the main table. If the
				// element is missing, the empty table gives each value its default.
				Hashtable tblAutoPrintVals = new Hashtable();
				XmlNodeList elemsAutoPrintParsers = elemConfig.GetElementsByTagName(XML_AUTOPRINT);
				if(elemsAutoPrintParsers.Count > 0)
				{
					XmlElement elemAutoPrintParser = (XmlElement)elemsAutoPrintParsers.Item(0);
					ImportProperties(tblAutoPrintVals, elemAutoPrintParser);
				}
				//PrinterFiles
				m_bPrinterFiles = GetProperty(tblAutoPrintVals, PROP_PRINTERFILES, false);
				// When the keys are absent, the default patterns come from the constants.
				m_sAutoPrintRegExpr = GetProperty(tblAutoPrintVals, PROP_PRINTERFILES_REGEXPR, PRINT_FILE_REGEXPR);
				m_sAutoPrintRegExprPending = GetProperty(tblAutoPrintVals, PROP_PRINTERFILES_PEND_REGEXPR, PRINT_FILE_PENDING_REGEXPR);
			
				//PrintToPDF
				m_bAutoPrintPCLPDF = GetProperty(tblAutoPrintVals, PROP_PRINTER_PCLANDPDF, false);
				m_bAutoPrintTiffs = GetProperty(tblAutoPrintVals, PROP_PRINTER_TIFFS, false);
				m_sAutoPrintLetterDir = GetProperty(tblAutoPrintVals, PROP_PRINTERLETTER_DIR, null);
				m_sAutoPrintLegalDir = GetProperty(tblAutoPrintVals, PROP_PRINTERLEGAL_DIR, null);
			}

			//PDF Parse Options
			if(Config.Common.ConfigVersion >= 2.8f)
			{
				// From version 2.8 the PDF options live in a PDFParser element. If it is absent,
				// the three PDF fields keep their previous values, since SetProperties reads the
				// password from the main table only below 2.8.
				XmlNodeList elemsPDFParsers = elemConfig.GetElementsByTagName(XML_PDFPARSER);
				if(elemsPDFParsers.Count > 0)
				{
					XmlElement elemPDFParser = (XmlElement)elemsPDFParsers.Item(0);
					Hashtable tblPDFVals = new Hashtable();
					ImportProperties(tblPDFVals, elemPDFParser);
					// The stored password is decrypted here; SaveSettings encrypts it again when
					// writing.
					m_sPdfPassword = EncryptDecryptPassword(GetProperty(tblPDFVals, PROP_PDF_PASSWORD, null), false);
					m_bPDFFirstPage = GetProperty(tblPDFVals, PROP_PDF_FIRSTPAGE, true);
					// Stored as an integer and cast back; DEFAULT_OPTIONS is used when the key is
					// missing.
					m_pdfOption = (ParserProxy.PdfOption)GetProperty(tblPDFVals, PROP_PDF_OPTION, (int)ParserProxy.PdfOption.DEFAULT_OPTIONS);
				}
			}
		}

		/// <summary>
		/// Writes the registry first, then the flat table onto elemConfig, then, for a service
		/// configuration, new Watch, PCLParser, XMLParser, AutoPrint and PDFParser children.
		/// AppendChild only adds; children already under elemConfig are not removed here.
		/// </summary>
		public override void SaveSettings(XmlElement elemConfig, XmlDocument xmlDoc)
		{
			//connection values
			RegistryKey keyApp = Config.OpenAppKey(true);
			if(!Config.ClientConfig)
			{
				// Empty values are not written, so clearing a URL, user or password in memory
				// leaves the old registry value in place.
				if(m_urlWSDCX != null && m_urlWSDCX.Length > 0)
				{
					keyApp.SetValue(REG_VALUE_URL, m_urlWSDCX);
				}
				if(m_urlWSMonitor != null && m_urlWSMonitor.Length > 0)
				{
					keyApp.SetValue(REG_VALUE_MONITOR_URL, m_urlWSMonitor);
				}
				if(m_dcxpassword != null && m_dcxpassword.Length > 0)
				{
					keyApp.SetValue(REG_VALUE_PASSWORD, m_dcxpassword);
				}
				if(m_dcxuser != null && m_dcxuser.Length > 0)
				{
					keyApp.SetValue(REG_VALUE_USER, m_dcxuser);
				}
				// The site ID is written only after the SiteID setter has seen a real change. It
				// goes under a value named by the monitor URL, matching how LoadSettings reads it.
				if(m_clientID != null && m_clientID.Length > 0
					&& m_urlWSMonitor != null && m_urlWSMonitor.Length > 0
					&& ModifiedClientID)
				{
					keyApp.SetValue(m_urlWSMonitor, m_clientID);
				}
			}
			keyApp.Close();

			Hashtable tblProperties = new Hashtable();
			// Service and client configurations save different key sets; the keys after this
			// if/else are saved for both.
			if(!Config.ClientConfig)
			{
				SetValue(tblProperties, PROP_PENDINGPATH, m_sPathPending);
				SetValue(tblProperties, PROP_STATUSPATH, m_sPathStatus);
				SetValue(tblProperties, PROP_LOGPATH, m_sPathLog);
				SetValue(tblProperties, PROP_SMTP, m_sSmtpHost);
				SetValue(tblProperties, PROP_SMTPPORT, m_nSmtpPort);
				SetValue(tblProperties, PROP_SITENAME, m_siteName);
				SetValue(tblProperties, PROP_ERRORMAIL, m_errorMail);
				SetValue(tblProperties, PROP_PAPEROUTACCOUNT, m_PaperOutAccount);
				SetValue(tblProperties, PROP_ADMIN_ERRORMAIL, m_adminMail);
				// TimeSpan values go through SetProperty, the counterpart of the four-argument
				// GetProperty that SetProperties uses for them.
				SetProperty(tblProperties, PROP_PINGINT, m_pingInterval);
				SetProperty(tblProperties, PROP_WATCHINT, m_watchInterval);
				SetProperty(tblProperties, PROP_REPORTINT, m_reportInterval);
				// Some booleans are written as explicit "1" or "0" strings, others are passed to
				// SetValue as bool.
				SetValue(tblProperties, PROP_TOUCHWATCH, m_bTouchWatch ? "1" : "0");
				SetValue(tblProperties, PROP_ENABLE_PACKAGEREPORTS, m_bEnablePackageReports);
				SetValue(tblProperties, PROP_ENABLE_ENHANCEDSTATUS, m_bEnableEnhancedStatus);
				SetValue(tblProperties, PROP_USE_INFINITE_TIMEOUT, m_bUseInfiniteTimeout);
				SetValue(tblProperties, PROP_PRINTER_COMMENT, m_sPrinterComment);
				SetValue(tblProperties, PROP_LOG_SENDMAIL, m_bLogSendMail ? "1" : "0");
				SetValue(tblProperties, PROP_DEBUG, m_bServiceDebug);
				SetValue(tblProperties, PROP_ENABLE_STATUSCLEANUP, m_bEnableStatusCleanup);
				SetValue(tblProperties, PROP_STATUS_CLEANUPDAYS, m_nDeleteStatusDays);
				SetValue(tblProperties, PROP_LOG_CLEANUPDAYS, m_nDeleteLogDays);
				SetValue(tblProperties, PROP_ATTACHTRIGGER, m_bAttachTrigger);
				SetValue(tblProperties, PROP_READYFIELD, m_sReadyField);
				SetValue(tblProperties, PROP_READYVALUE, m_sReadyValue);
				SetValue(tblProperties, PROP_KEEPSENT, m_bKeepSent);
				SetValue(tblProperties, PROP_ENHANCEDFIELD, m_sEnhancedField);
				SetValue(tblProperties, PROP_ENHANCEDVALUE, m_sEnhancedValue);
				SetValue(tblProperties, PROP_COMBINEDFILENAME, m_sCombinedFileNameField);
				SetValue(tblProperties, PROP_SIGNFIELD, m_sSignField);
				SetValue(tblProperties, PROP_SIGNVALUE, m_sSignValue);
				SetValue(tblProperties, PROP_AUTHENTICATEFIELD, m_sAuthenticateField);
				SetValue(tblProperties, PROP_AUTHENTICATEVALUE, m_sAuthenticateValue);
				SetValue(tblProperties, PROP_APPDATEFIELD, m_sAppDateField);
				SetValue(tblProperties, PROP_APPDATEVALUE, m_sAppDateValue);
				SetValue(tblProperties, PROP_APPDATEFORMAT, m_sAppDateFormat);
			}
			else
			{
				SetValue(tblProperties, PROP_SUBJECTFIELD, m_sSubjectField);
				SetValue(tblProperties, PROP_BODYFIELD, m_sBodyField);
				SetValue(tblProperties, PROP_PRINTOFFICE, m_bPrintOfficeDocs ? "1" : "0");
				SetValue(tblProperties, PROP_COVERPAGE, m_bCoverPage ? "1" : "0");
				// Office extensions are joined with FieldsToString; SetProperties splits them
				// again with ParseFields, defaulting to ".doc;.xls".
				SetValue(tblProperties, PROP_OFFICEDOCS, FieldsToString(m_arrOfficeFiles));
				SetValue(tblProperties, PROP_PRINTER, m_sPrinter);
			}
			SetValue(tblProperties, PROP_COMBPCL, m_bCombinePCLs ? "1" : "0");
			SetValue(tblProperties, PROP_CONVERT, m_bConvertImages);

			SetValue(tblProperties, PROP_ATTACHFIELD, m_sAttachField);
			SetValue(tblProperties, PROP_REPLYFIELD, m_sReplyToField);
			SetValue(tblProperties, PROP_DISCOVER, fromDiscoveryType(m_DiscoveryType));
			SetValue(tblProperties, PROP_RECIP, m_sRecipField);
			// Subject, body and PCL lists are joined with FieldsToString and split again by
			// ParseFields on load.
			SetValue(tblProperties, PROP_SUBJECT, FieldsToString(m_listSubjectFields));
			SetValue(tblProperties, PROP_BODY, FieldsToString(m_arrBodyFields));
			SetValue(tblProperties, PROP_PCLFILES, FieldsToString(m_arrPclFiles));
			SetValue(tblProperties, PROP_SUPPORT_NUM, m_sSupportNum);
			SetValue(tblProperties, PROP_BRAND_TEXT, m_sBrandingText);
			SetValue(tblProperties, PROP_EMAIL_FROM, m_sMailFrom);
			SetValue(tblProperties, PROP_MAXUNEXPECTEDERRORS, m_nMaxUnexpected);
			SetValue(tblProperties, PROP_NOQUEUEONERROR, m_bNoQueueOnError);
			SetValue(tblProperties, PROP_OMITERRORFIELDS, FieldsToString(m_listOmitErrorFields));
			SetValue(tblProperties, PROP_OMITALLFIELDS, m_bOmitFieldsFromErrors ? "1" : "0");
			if(Config.ClientConfig)
			{
				// On a client the web service URL is saved in the file, since the client path of
				// LoadSettings skips the registry.
				SetValue( tblProperties, PROP_WATCH_URL, m_urlWSDCX);
			}
			// These three keys are added with Hashtable.Add and only under a condition. A zero
			// delimiter character, a null all-fields file or an error time of 0 or less leaves the
			// key out. On load SetProperties then uses '.', null and 30.
			if(m_chCommonFileDelim > (char)0)
			{
				tblProperties.Add(PROP_PACKAGEDELIM, new string(new char[]{m_chCommonFileDelim}));
			}
			if(m_fileAllFields != null)
			{
				tblProperties.Add(PROP_FILEALLFIELDS, m_fileAllFields);
			}
			if(m_nErrorMinutes > 0)
			{
				tblProperties.Add(PROP_ERRORTIME, m_nErrorMinutes.ToString());
			}
			// The main table is exported before any child elements are appended below.
			ExportProperties(tblProperties, elemConfig, xmlDoc);

			// Client configurations save no watches, parsers or auto-print settings.
			if(!Config.ClientConfig)
			{
				//watches
				foreach(WatchConfig cfgWatch in m_listWatches)
				{
					// Each watch gets a new Watch element under elemConfig, with its own table
					// holding only that watch's values.
					XmlElement elemWatch = xmlDoc.CreateElement(XML_WATCH);
					elemConfig.AppendChild(elemWatch);
					Hashtable tblWatch = new Hashtable();
					tblWatch.Add(PROP_PATH, cfgWatch.Path);
					// Enabled is written as "1" or "0"; LoadSettings reads it with a false
					// default.
					tblWatch.Add(PROP_ENABLE, cfgWatch.Enabled ? "1" : "0");
					tblWatch.Add(PROP_FILTER, cfgWatch.Filter);
					SetValue(tblWatch, PROP_WATCH_USER, cfgWatch.Username);
					// An empty password is left out entirely. Otherwise it is encrypted, the
					// counterpart of the decryption LoadSettings does for version 1.1 and later.
					if(cfgWatch.Password != null && cfgWatch.Password.Length > 0)
					{
						string sEncrypt = EncryptDecryptPassword(cfgWatch.Password, true);
						tblWatch.Add(PROP_WATCH_PASSWORD, sEncrypt);
					}
					SetValue(tblWatch, PROP_WATCH_URL, cfgWatch.AlternateUrl);
					SetValue(tblWatch, PROP_WATCH_FILTER_FIELD, cfgWatch.FilterField);
					SetValue(tblWatch, PROP_WATCH_FILTER_VALUE, cfgWatch.FilterFieldValue);
					// The filter type is written as text through WatchConfig.FromType and turned
					// back with WatchConfig.ToType on load.
					SetValue(tblWatch, PROP_WATCH_FILTER_TYPE, WatchConfig.FromType(cfgWatch.FilterType));
					SetValue(tblWatch, PROP_WATCH_FILTER_FOLDER, cfgWatch.FilterFolder);
					SetValue(tblWatch, PROP_WATCH_ENHANCED, cfgWatch.SendEnhanced);
					SetValue(tblWatch, PROP_WATCH_SDXUSER, cfgWatch.SDXUser);
					ExportProperties(tblWatch, elemWatch, xmlDoc);
				}

				//PCL
				Hashtable tblPCLVals = new Hashtable();
				// The enum is written as its integer value, matching the cast in LoadSettings.
				SetValue(tblPCLVals, PROP_PARSER_OPTIONS, (int)m_ParserOption);
				SetValue(tblPCLVals, PROP_PARSER_SYMSETS, m_sPCLSymSets);
				XmlElement elemsPCLParser = xmlDoc.CreateElement(XML_PCLPARSER);
				elemConfig.AppendChild(elemsPCLParser);
				ExportProperties(tblPCLVals, elemsPCLParser, xmlDoc);

				//XPaths
				if(m_listXPaths.Count > 0)
				{
					// The XMLParser element is written only when XPaths exist; LoadSettings
					// restores the defaults when it finds none.
					XmlElement elemXPaths = xmlDoc.CreateElement(XML_XMLPARSER);
					elemConfig.AppendChild(elemXPaths);
					foreach(XPathField fiXPath in m_listXPaths)
					{
						Hashtable tblXPaths = new Hashtable();
						SetValue(tblXPaths, PROP_XPATH, fiXPath.Path);
						SetValue(tblXPaths, PROP_XPATH_NAME, fiXPath.Field);
						XmlElement elemXPath = xmlDoc.CreateElement(XML_XPATH);
						elemXPaths.AppendChild(elemXPath);
						ExportProperties(tblXPaths, elemXPath, xmlDoc);
					}
				}

				//AutoPrint
				Hashtable tblAutoPrintVals = new Hashtable();
				// AutoPrint is written every time, even when all its values are defaults.
				XmlElement elemAutoPrintParser = xmlDoc.CreateElement(XML_AUTOPRINT);
				elemConfig.AppendChild(elemAutoPrintParser);
				//PrinterFiles
				SetValue(tblAutoPrintVals, PROP_PRINTERFILES, m_bPrinterFiles);
				SetValue(tblAutoPrintVals, PROP_PRINTERFILES_REGEXPR, m_sAutoPrintRegExpr);
				SetValue(tblAutoPrintVals, PROP_PRINTERFILES_PEND_REGEXPR, m_sAutoPrintRegExprPending);
				//PrintToPDF
				SetValue(tblAutoPrintVals, PROP_PRINTER_PCLANDPDF, m_bAutoPrintPCLPDF);
				SetValue(tblAutoPrintVals, PROP_PRINTER_TIFFS, m_bAutoPrintTiffs);
				SetValue(tblAutoPrintVals, PROP_PRINTERLETTER_DIR, m_sAutoPrintLetterDir);
				SetValue(tblAutoPrintVals, PROP_PRINTERLEGAL_DIR, m_sAutoPrintLegalDir);
				ExportProperties(tblAutoPrintVals, elemAutoPrintParser, xmlDoc);

				//PDF
				XmlElement elemsPDFParser = xmlDoc.CreateElement(XML_PDFPARSER);
				elemConfig.AppendChild(elemsPDFParser);
				Hashtable tblPDFVals = new Hashtable();
				// The PDF password is encrypted before saving, and the PDFParser element is
				// written without any version check.
				SetValue(tblPDFVals, PROP_PDF_PASSWORD, EncryptDecryptPassword(m_sPdfPassword, true));
				SetValue(tblPDFVals, PROP_PDF_FIRSTPAGE, m_bPDFFirstPage);
				SetValue(tblPDFVals, PROP_PDF_OPTION, (int)m_pdfOption);
				ExportProperties(tblPDFVals, elemsPDFParser, xmlDoc);
			}
		}

		///<summary>Loads the <i>serviceConfig</i></summary>
		///<param name="tblProperties">A hashtable containing the configuration values</param>
		private void SetProperties(Hashtable tblProperties)
		{
			//urls
			if(m_urlWSDCX == null || m_urlWSDCX.Length == 0 || Config.ClientConfig)
			{
				// On a client the URL always comes from the table; on a service it does so only
				// when the registry gave nothing. Each of these assignments sets Modified, even
				// when the table's value is also null.
				m_urlWSDCX = (string)tblProperties[PROP_WATCH_URL];
				this.Modified = true;
			}
			if(m_urlWSMonitor == null || m_urlWSMonitor.Length == 0)
			{
				// The monitor URL, user and password are read from the table under their registry
				// value names, as a fallback when the registry values are null or empty.
				m_urlWSMonitor = (string)tblProperties[REG_VALUE_MONITOR_URL];
				this.Modified = true;
			}

			//connection values
			if(m_dcxuser == null || m_dcxuser.Length == 0)
			{
				m_dcxuser = (string)tblProperties[REG_VALUE_USER];
				this.Modified = true;
			}
			if(m_dcxpassword == null || m_dcxpassword.Length == 0)
			{
				m_dcxpassword = (string)tblProperties[REG_VALUE_PASSWORD];
				this.Modified = true;
			}

			// Service-only settings; the else branch handles the client-only keys.
			if(!Config.ClientConfig)
			{
				//pending
				m_sPathPending = EnsureDirectoryExists(tblProperties, PROP_PENDINGPATH, PENDING_DIR);
				//status
				m_sPathStatus = EnsureDirectoryExists(tblProperties, PROP_STATUSPATH, STATUS_DIR);
				//log
				m_sPathLog = EnsureDirectoryExists(tblProperties, PROP_LOGPATH, LOG_DIR);
				m_errorMail = (string)tblProperties[PROP_ERRORMAIL];
				m_adminMail = (string)tblProperties[PROP_ADMIN_ERRORMAIL];
				m_PaperOutAccount = (string)tblProperties[PROP_PAPEROUTACCOUNT];
				m_sSmtpHost = (string)tblProperties[PROP_SMTP];
				m_nSmtpPort = GetProperty(tblProperties, PROP_SMTPPORT, 25);
				// The site name falls back to the machine name.
				m_siteName = GetProperty(tblProperties, PROP_SITENAME, Environment.MachineName);
				try
				{
					// The site address is the first address DNS returns for the machine name. An
					// empty list or any exception gives "Unknown" rather than failing the load.
					IPHostEntry ipHost = Dns.Resolve(Environment.MachineName);
					if(ipHost.AddressList.Length > 0)
					{
						m_siteIp = ipHost.AddressList[0].ToString();
					}
					else
					{
						m_siteIp = "Unknown";
					}
				}
				catch(Exception)
				{
					m_siteIp = "Unknown";
				}
				m_pingInterval = GetProperty(tblProperties, PROP_PINGINT, DEF_PING, true);
				m_watchInterval = GetProperty(tblProperties, PROP_WATCHINT, DEF_WATCH, true);
				m_reportInterval = GetProperty(tblProperties, PROP_REPORTINT, DEF_REPORT, true);
				m_fileAllFields = (string)tblProperties[PROP_FILEALLFIELDS];
				// The error time defaults to 30 minutes. SaveSettings omits the key when the value
				// is 0 or less, so such a value loads back as 30.
				m_nErrorMinutes = GetProperty(tblProperties, PROP_ERRORTIME, 30);
				m_bTouchWatch = GetProperty(tblProperties, PROP_TOUCHWATCH, false);
				m_bEnablePackageReports = GetProperty(tblProperties, PROP_ENABLE_PACKAGEREPORTS, false);
				m_bEnableEnhancedStatus = GetProperty(tblProperties, PROP_ENABLE_ENHANCEDSTATUS, true);
				m_bUseInfiniteTimeout = GetProperty(tblProperties, PROP_USE_INFINITE_TIMEOUT, false);
				m_bServiceDebug = GetProperty(tblProperties, PROP_DEBUG, false);
				m_sPrinterComment = GetProperty(tblProperties, PROP_PRINTER_COMMENT, "Print to SDXOnsite Server");
				m_bLogSendMail = GetProperty(tblProperties, PROP_LOG_SENDMAIL, false);
				m_bEnableStatusCleanup = GetProperty(tblProperties, PROP_ENABLE_STATUSCLEANUP, false);
				// The default of 30 here is raised to 45 at the end of this method.
				m_nDeleteStatusDays = GetProperty(tblProperties, PROP_STATUS_CLEANUPDAYS, 30);
				m_nDeleteLogDays = GetProperty(tblProperties, PROP_LOG_CLEANUPDAYS, 7);
				m_bAttachTrigger = GetProperty(tblProperties, PROP_ATTACHTRIGGER, false);
				m_sReadyField = GetProperty(tblProperties, PROP_READYFIELD, null);
				m_sReadyValue = GetProperty(tblProperties, PROP_READYVALUE, null);
				m_bKeepSent = GetProperty(tblProperties, PROP_KEEPSENT, false);
				m_sEnhancedField = GetProperty(tblProperties, PROP_ENHANCEDFIELD, null);
				m_sEnhancedValue = GetProperty(tblProperties, PROP_ENHANCEDVALUE, "1");
				m_sCombinedFileNameField = GetProperty(tblProperties, PROP_COMBINEDFILENAME, null);
				m_nMaxUnexpected = GetProperty(tblProperties, PROP_MAXUNEXPECTEDERRORS, 0);
				m_bNoQueueOnError = GetProperty(tblProperties, PROP_NOQUEUEONERROR, false);

				//V2 AutoPrint corrected reg expressions
				//V2.1 corrected . (dot) in extension characters
				if( Config.Common.ConfigVersion <= 2.2f )
				{
					//PrinterFiles Values
					m_bPrinterFiles = GetProperty(tblProperties, PROP_PRINTERFILES, false);
					// At version 2.2 or below, the auto-print keys are read from the main table.
					// LoadSettings reads the AutoPrint element only above 2.2, so the two version
					// ranges do not overlap.
					m_sAutoPrintRegExpr = GetProperty(tblProperties, PROP_PRINTERFILES_REGEXPR, PRINT_FILE_REGEXPR);
					m_sAutoPrintRegExprPending = GetProperty(tblProperties, PROP_PRINTERFILES_PEND_REGEXPR, PRINT_FILE_PENDING_REGEXPR);
					
					//PDF convert
					m_bAutoPrintPCLPDF = GetProperty(tblProperties, PROP_PRINTER_PCLANDPDF, false);
					m_bAutoPrintTiffs = GetProperty(tblProperties, PROP_PRINTER_TIFFS, false);
					m_sAutoPrintLetterDir = GetProperty(tblProperties, PROP_PRINTERLETTER_DIR, null);
					m_sAutoPrintLegalDir = GetProperty(tblProperties, PROP_PRINTERLEGAL_DIR, null);
				}
				//V4.6 custom pdf parser
				if(Config.Common.ConfigVersion < 2.8f)
				{
					//Encrypted PDF Password
					m_sPdfPassword = EncryptDecryptPassword(GetProperty(tblProperties, PROP_PDF_PASSWORD, null), false);
				}
				//V4.9 stamps
				m_sSignField = GetProperty(tblProperties, PROP_SIGNFIELD, null);
				m_sSignValue = GetProperty(tblProperties, PROP_SIGNVALUE, null);
				m_sAuthenticateField = GetProperty(tblProperties, PROP_AUTHENTICATEFIELD, null);
				m_sAuthenticateValue = GetProperty(tblProperties, PROP_AUTHENTICATEVALUE, null);
				m_sAppDateField = GetProperty(tblProperties, PROP_APPDATEFIELD, null);
				m_sAppDateValue = GetProperty(tblProperties, PROP_APPDATEVALUE, null);
				m_sAppDateFormat = GetProperty(tblProperties, PROP_APPDATEFORMAT, null);
			}
			else
			{
				// Client-only keys; the office extension list defaults to ".doc;.xls" when absent.
				m_sSubjectField = (string)tblProperties[PROP_SUBJECTFIELD];
				m_sBodyField = (string)tblProperties[PROP_BODYFIELD];
				m_bPrintOfficeDocs = GetProperty(tblProperties, PROP_PRINTOFFICE, true);
				m_bCoverPage = GetProperty(tblProperties, PROP_COVERPAGE, true);
				// ParseFields with out replaces the array, so the field initializer's values last
				// only until this first runs.
				ParseFields(GetProperty(tblProperties, PROP_OFFICEDOCS, ".doc;.xls"), out m_arrOfficeFiles);
				m_sPrinter = (string)tblProperties[PROP_PRINTER];
			}
			
			// These settings are shared by both configuration kinds.
			m_bCombinePCLs = GetProperty(tblProperties, PROP_COMBPCL, true);
			m_bConvertImages = GetProperty(tblProperties, PROP_CONVERT, false);
			m_sRecipField = GetProperty(tblProperties, PROP_RECIP, null);
			// Spaces around the recipient field name are trimmed; null and empty pass through.
			if(m_sRecipField != null && m_sRecipField.Length > 0)
			{
				m_sRecipField = m_sRecipField.Trim();
			}

			m_sAttachField = (string)tblProperties[PROP_ATTACHFIELD];
			m_sReplyToField = (string)tblProperties[PROP_REPLYFIELD];

			
			//need to trim spaces from these fields
			m_listSubjectFields.Clear();
			// The subject list is cleared and refilled in place, while the body and PCL arrays are
			// replaced through out parameters. Body defaults to an empty string, and PCL
			// extensions to ".pcl;.prn".
			ParseFields(GetProperty(tblProperties, PROP_SUBJECT, null), m_listSubjectFields);
			ParseFields(GetProperty(tblProperties, PROP_BODY, string.Empty), out m_arrBodyFields);
			ParseFields(GetProperty(tblProperties, PROP_PCLFILES, ".pcl;.prn"), out m_arrPclFiles);

			// When toDiscoveryType returns Unknown, CoverPage is used instead.
			m_DiscoveryType = toDiscoveryType((string)tblProperties[PROP_DISCOVER]);
			//set to default if something is wrong.
			if(m_DiscoveryType == Discovery.Unknown)
			{
				m_DiscoveryType = Discovery.CoverPage;
			}

			// Only the first character of the stored delimiter is kept: "::" yields ':', and an
			// empty string falls back to '.'.
			string sDelim = GetProperty(tblProperties, PROP_PACKAGEDELIM, ".");
			if(sDelim.Length > 0)
			{
				m_chCommonFileDelim = sDelim.ToCharArray()[0];
			}
			else
			{
				m_chCommonFileDelim = '.';
			}

			// Built-in texts used when the file holds none.
			m_sSupportNum = GetProperty(tblProperties, PROP_SUPPORT_NUM, "800.555.0100.");
			m_sBrandingText = GetProperty(tblProperties, PROP_BRAND_TEXT, "Thank you for using Solritia Dalnovik Financial Services Secure Document Exchange");
			m_sMailFrom = GetProperty(tblProperties, PROP_EMAIL_FROM, "noreply@mail.example");

			m_listOmitErrorFields.Clear();
			// The omitted error fields are rebuilt like the subject list: cleared, then parsed. A
			// missing key passes null to ParseFields.
			ParseFields(GetProperty(tblProperties, PROP_OMITERRORFIELDS, null), m_listOmitErrorFields);
			m_bOmitFieldsFromErrors = GetProperty(tblProperties, PROP_OMITALLFIELDS, false);

			//v1.0.1 incorrect default value fix
			if(m_sMailFrom.Equals("noreply@mail-.example"))
			{
				// Only the exact value compared above is replaced with the current default; any
				// other sender address is kept.
				m_sMailFrom = "noreply@mail.example";
			}
			//v1 fixed
			if(Config.Common.ConfigVersion <= 2.0f)
			{
				//corrected regular expression values
				if(m_sAutoPrintRegExpr.Equals(@"<NAME>_\d+.prn|<NAME>_\d+.pcl"))
				{
					// Up to version 2.0, a pattern exactly equal to the older two-extension string
					// is replaced with PRINT_FILE_REGEXPR. A pattern that differs in any character
					// is left alone.
					m_sAutoPrintRegExpr = PRINT_FILE_REGEXPR;
				}
			}
			else if( Config.Common.ConfigVersion <= 2.1f )  //V4.3 in case 4.1 or 4.2
			{
				//corrected .bugs and ignored extension possibility
				if(m_sAutoPrintRegExpr.Equals(@"<NAME>_\d+(\.prn$)|<NAME>_\d+(\.pcl$)"))
				{
					// Above 2.0 and up to 2.1, both the normal and the pending pattern are swapped
					// for the three-extension defaults when they exactly equal the anchored
					// two-extension forms.
					m_sAutoPrintRegExpr = PRINT_FILE_REGEXPR;
				}
				if(m_sAutoPrintRegExprPending.Equals(@"<NAME>_\d+\.prn\.<ID>\..*|<NAME>_\d+\.pcl\.<ID>\..*"))
				{
					m_sAutoPrintRegExprPending = PRINT_FILE_PENDING_REGEXPR;
				}
			}
			// Because this goes through the DeleteStatusAfterDays setter, changing 30 to 45 also
			// sets Modified, so the next save stores 45. A file that explicitly holds 30 is raised
			// as well.
			if(m_nDeleteStatusDays == 30)
			{
				DeleteStatusAfterDays = 45;
			}
		}

		///<summary>Get the index of a WatchFolder to SDX User.</summary>
		public int GetWatchIndexForSDXUser(string sUser)
		{
			// Compares SDXUser ignoring case and keeps scanning after a match, so with duplicates
			// the last matching index is returned. Returns -1 when nothing matches.
			int nIndex = -1; 
			int nCtr = 0;
			foreach(WatchConfig cfgWatch in m_listWatches)
			{
				if(string.Compare(cfgWatch.SDXUser, sUser, true) == 0)
				{
					nIndex = nCtr;
				}
				nCtr++;
			}
			return nIndex;
		}

		///<summary>Get the index of a WatchFolder.</summary>
		public int GetWatchIndex(string sPath)
		{
			// The same scan on Path: case-insensitive, the last match wins, and -1 means the path
			// is absent.
			int nIndex = -1; 
			int nCtr = 0;
			foreach(WatchConfig cfgWatch in m_listWatches)
			{
				if(string.Compare(cfgWatch.Path, sPath, true) == 0)
				{
					nIndex = nCtr;
				}
				nCtr++;
			}
			return nIndex;
		}

		///<summary>Add a new watch folder.</summary>
		public bool AddWatch(WatchConfig cfg)
		{
			// A path already present, ignoring case, is rejected: false is returned and the list
			// is not changed.
			bool bAdded = GetWatchIndex(cfg.Path) < 0;
			if(bAdded)
			{
				m_listWatches.Add(cfg);
				// Modified is set only when the watch was actually added.
				Modified = true;
			}
			return bAdded;
		}

		///<summary>Remove a watch folder.</summary>
		public bool RemoveWatch(int idxWatch)
		{
			// An out-of-range index returns false and leaves the list and Modified untouched.
			bool bRemoved = idxWatch >= 0 && idxWatch < m_listWatches.Count;
			if(bRemoved)
			{
				m_listWatches.RemoveAt(idxWatch);
				Modified = true;
			}
			return bRemoved;
		}

		///<summary>Update a watch folder.</summary>
		public bool UpdateWatch(WatchConfig cfg, int idxWatch)
		{
			// Unlike AddWatch, no path comparison is made here. An out-of-range index returns
			// false.
			bool bUpdated = idxWatch >= 0 && idxWatch < m_listWatches.Count;
			if(bUpdated)
			{
				m_listWatches[idxWatch] = cfg;
				Modified = true;
			}
			return bUpdated;
		}

		#region Public Read/Write Properties

		//ServiceDebug
		public  bool ServiceDebug
		{
			get{return m_bServiceDebug;}
			set
			{ 
				// Setters of this form set Modified only when the value changes. The simpler
				// setters below set it on every assignment, even with the same value.
				if(m_bServiceDebug != value)
				{
					m_bServiceDebug = value; 
					Modified = true; 
				}
			}
		}
		//SenderID
		public string IXMEFENUser
		{
			// There is no comparison here, so assigning even the same user marks the configuration
			// modified.
			set{m_dcxuser = value; Modified = true;}
			get{return m_dcxuser;}
		}
		//Sender
		public string IXMEFENPassword
		{
			// The stored value is what ToPasswordHash returns, not the text passed in.
			// SaveSettings writes that stored form to the registry as it is.
			set{m_dcxpassword = ToPasswordHash(value); Modified = true;}
			get{return m_dcxpassword;}
		}
		//Paper Out Account
		public string IXMEFENPaperOutAccount
		{
			set{m_PaperOutAccount = value; Modified = true;}
			get{return m_PaperOutAccount;}
		}
		//IXMEFENInfiniteTimeout
		public  bool UseInfiniteTimeout
		{
			get{return m_bUseInfiniteTimeout;}
			set{ if(m_bUseInfiniteTimeout != value){m_bUseInfiniteTimeout = value; Modified = true;} }
		}
		//WatchUrl
		public string IXMEFENWebservice
		{
			// On a client this URL is saved to the file. On a service it goes to the registry, and
			// only when it is non-empty.
			set{m_urlWSDCX = value; Modified = true;}
			get{return m_urlWSDCX;}
		}
		public string MonitorWebservice
		{
			set{m_urlWSMonitor = value; Modified = true;}
			get{return m_urlWSMonitor;}
		}
		//WatchInterval
		public TimeSpan WatchInterval
		{
			set{m_watchInterval = value; Modified = true;}
			// Interval setters store any TimeSpan as given; only SetProperties applies defaults
			// when loading.
			get{return m_watchInterval;}
		}
		//PingInterval
		public TimeSpan PingInterval
		{
			set{m_pingInterval = value; Modified = true;}
			get{return m_pingInterval;}
		}
		//ReportInterval
		public TimeSpan ReportInterval
		{
			set{m_reportInterval = value; Modified = true;}
			get{return m_reportInterval;}
		}
		//SiteID
		public string SiteID
		{
			set
			{
				// Together the three tests mean "differs, counting null": null to "A" or "A" to
				// "B" sets the flags, while "A" to "A" sets nothing. The comparison is
				// case-sensitive, and the value is stored either way.
				if( (m_clientID == null && value != null)
					|| (m_clientID != null && value == null)
					|| (m_clientID != null && value != null && !m_clientID.Equals(value)) )
				{
					// This flag is what lets SaveSettings write the site ID to the registry.
					// Nothing in this class clears it, so later saves keep writing the value.
					ModifiedClientID = true;
					Modified = true;
				}
				m_clientID = value;
			}
			get{return m_clientID;}
		}
		//SiteName
		public string SiteName
		{
			set{m_siteName = value; Modified = true;}
			get{return m_siteName;}
		}
		//SiteAddress
		public string SiteAddress
		{
			// Overwrites the address derived from DNS. SaveSettings does not write it, and the
			// next SetProperties call resolves it again.
			set{m_siteIp = value; Modified = true;}
			get{return m_siteIp;}
		}
		//PendingPath
		public string PathPending
		{
			set{m_sPathPending = value; Modified = true;}
			get{return m_sPathPending;}
		}
		//StatusPath
		public string PathStatus
		{
			set{m_sPathStatus = value; Modified = true;}
			get{return m_sPathStatus;}
		}
		//Log file Path
		public string PathLog
		{
			// Read-only; the log folder comes from PROP_LOGPATH through SetProperties.
			get{return m_sPathLog;}
		}
		//ErrorMail
		public string MonitorEmail
		{
			set{m_errorMail = value; Modified = true;}
			get{return m_errorMail;}
		}
		//AdminMail
		public string AdminEmail
		{
			set{m_adminMail = value; Modified = true;}
			get{return m_adminMail;}
		}
		//Destination field
		public string RecipientField
		{
			get{return m_sRecipField;}
			set{m_sRecipField = value; Modified = true;}
		}
		//Host
		public string SMTPHost
		{
			get{return m_sSmtpHost;}
			set{m_sSmtpHost = value; Modified = true;}
		}
		//DiscoveryMethod
		public Discovery DiscoveryMethod
		{
			get{return m_DiscoveryType;}
			set{m_DiscoveryType = value; Modified = true;}
		}
		//Subject String
		public string[] SubjectFields
		{
			// Returns a new array copy, so changing the result does not change the configuration;
			// use the setter or addSubjectField instead.
			get{return (string[])m_listSubjectFields.ToArray(typeof(string));}
			set
			{ 
				m_listSubjectFields.Clear();
				// AddRange throws ArgumentNullException for a null array, and by then the list has
				// already been cleared.
				m_listSubjectFields.AddRange(value);
				Modified = true;
			}
		}
		///<summary>Add subject field to list</summary>
		public void addSubjectField(string sField)
		{
			// Matches ignoring case under the current culture, so "Loan" and "LOAN" count as the
			// same field.
			System.Collections.CaseInsensitiveComparer csmp = new System.Collections.CaseInsensitiveComparer(); 
 
			// The list keeps the order the fields were given in, so it is searched in full.
			// This does not mark the configuration modified.
			bool bFound = false;
			foreach(string sSubject in m_listSubjectFields)
				bFound = bFound || csmp.Compare(sSubject, sField) == 0;
			if(!bFound)
			{
				m_listSubjectFields.Add(sField);
			}
		}
		//Body String
		public string[] BodyFields
		{
			// Returns the live array, so a caller changing its elements changes this configuration
			// without setting Modified.
			get{return m_arrBodyFields;}
			set{m_arrBodyFields = value; Modified = true;}
		}
		//PCL filters
		public string[] PCLFiles
		{
			get{return m_arrPclFiles;}
			set{m_arrPclFiles = value; Modified = true;}
		}
		//Office filters
		public string[] OfficeFiles
		{
			get{return m_arrOfficeFiles;}
			set{m_arrOfficeFiles = value; Modified = true;}
		}
		//WatchFolder
		public ArrayList Watches
		{
			// The live list: adding or removing entries through it skips AddWatch's duplicate
			// check and does not set Modified.
			get{return m_listWatches;}
		}
		//PackageDelim
		public char CommonFileDelim
		{
			get{return m_chCommonFileDelim;}
			set{m_chCommonFileDelim = value; Modified = true;}
		}
		//FieldsFile
		public string FileAllFields
		{
			get{return m_fileAllFields;}
			set{m_fileAllFields = value; Modified = true;}
		}
		//ErrorMinutes
		public int ConnectionErrorMinutes
		{
			get{return m_nErrorMinutes;}
			set{m_nErrorMinutes = value; Modified = true;}
		}
		///<summary>Is additional configuration required.</summary>
		///<returns>True if additional configuration is required.</returns>
		public bool RequiresConnectionConfig
		{
			// True while any one of the web service URL, monitor URL, password or user is null or
			// empty.
			get{return m_urlWSDCX == null || m_urlWSDCX.Length == 0
						|| m_urlWSMonitor == null || m_urlWSMonitor.Length == 0
						|| m_dcxpassword == null || m_dcxpassword.Length == 0
						|| m_dcxuser == null || m_dcxuser.Length == 0;}
		}

		//SubjectField
		public string SubjectField
		{
			get{return m_sSubjectField;}
			set{m_sSubjectField = value; Modified = true;}
		}
		//SubjectField
		public string BodyField
		{
			get{return m_sBodyField;}
			set{m_sBodyField = value; Modified = true;}
		}
		//AttachField
		public string AttachField
		{
			get{return m_sAttachField;}
			set{m_sAttachField = value; Modified = true;}
		}
		//ReplytoField
		public string ReplytoField
		{
			get{return m_sReplyToField;}
			set{m_sReplyToField = value; Modified = true;}
		}
		//CoverPage
		public bool CreateCoverPage
		{
			get{return m_bCoverPage;}
			set{m_bCoverPage = value; Modified = true;}
		}
		//Office Conversion
		public bool PrintOfficeDocs
		{
			get{return m_bPrintOfficeDocs;}
			set{m_bPrintOfficeDocs = value; Modified = true;}
		}
		//PCL Combine
		public bool CombinePCLs
		{
			get{return m_bCombinePCLs;}
			set{ if(m_bCombinePCLs != value){m_bCombinePCLs = value; Modified = true;} }
		}
		//Printer is blank or "Default Printer"
		public bool UseDefaultPrinter
		{
			// A null, empty or exactly "Default Printer" setting counts as the default printer;
			// other casings of that name do not.
			get{return m_sPrinter == null || m_sPrinter.Length == 0 || m_sPrinter.Equals(DEFAULT_PRINTER);}
		}
		//Printer
		public string Printer
		{
			set{m_sPrinter = value;}
			get{return m_sPrinter;}
		}
		//TouchWatch
		public bool TouchWatch
		{
			get{return m_bTouchWatch;}
		}
		//PrinterComment
		public string PrinterComment
		{
			get{return m_sPrinterComment;}
		}
		//Log emails
		public bool LogSendMail
		{
			get{return m_bLogSendMail;}
		}
		//Branding Text
		public string BrandingText
		{
			get{return m_sBrandingText;}
		}
		//Support Number
		public string SupportNum
		{
			get{return m_sSupportNum;}
		}
		//DcxfromEMail
		public string MailFrom
		{
			get{return m_sMailFrom;}
		}
		//SMTPPort
		public int SMTPPort
		{
			get{return m_nSmtpPort;}
			set{ if(m_nSmtpPort != value){m_nSmtpPort = value; Modified = true;} }
		}
		//EnablePackageReports
		public bool EnablePackageReports
		{
			get{return m_bEnablePackageReports;}
			set{ if(m_bEnablePackageReports != value){m_bEnablePackageReports = value; Modified = true;} }
		}
		//EnableEnhancedStatus
		public bool EnableEnhancedStatus
		{
			get{return m_bEnableEnhancedStatus;}
			set{ if(m_bEnableEnhancedStatus != value){m_bEnableEnhancedStatus = value; Modified = true;} }
		}
		//StatusReportsClean
		public bool StatusReportsClean
		{
			get{return m_bEnableStatusCleanup;}
			set{ if(m_bEnableStatusCleanup != value){m_bEnableStatusCleanup = value; Modified = true;} }
		}
		//DeleteLogsAfterDays
		public int DeleteLogsAfterDays
		{
			get{return m_nDeleteLogDays;}
			set{ if(m_nDeleteLogDays != value){m_nDeleteLogDays = value; Modified = true;} }
		}
		//DeleteStatusAfterDays
		public int DeleteStatusAfterDays
		{
			get{return m_nDeleteStatusDays;}
			// SetProperties goes through this setter when it raises 30 to 45, which is why that
			// change is flagged as a modification.
			set{ if(m_nDeleteStatusDays != value){m_nDeleteStatusDays = value; Modified = true;} }
		}
		//AttachTrigger
		public bool AttachTrigger
		{
			get{return m_bAttachTrigger;}
			set{ if(m_bAttachTrigger != value){m_bAttachTrigger = value; Modified = true;} }
		}
		//XPaths
		public ArrayList XPaths
		{
			// The live list: SaveSettings writes changes made through it, but those changes do not
			// set Modified.
			get{return m_listXPaths;}
		}
		//XML Convert
		public bool ConvertImages
		{
			get{return m_bConvertImages;}
			set{ if(m_bConvertImages != value){m_bConvertImages = value; Modified = true;} }
		}
		//PrinterFiles
		public bool PrinterFileNames
		{
			get{return m_bPrinterFiles;}
			set{ if(m_bPrinterFiles != value){m_bPrinterFiles = value; Modified = true;} }
		}
		//PrinterFileNamesRegEx
		public string PrinterFileRegularExpression
		{
			get{return m_sAutoPrintRegExpr;}
			// String != compares by value, so assigning the same pattern text does not mark the
			// configuration modified.
			set{ if(m_sAutoPrintRegExpr != value){m_sAutoPrintRegExpr = value; Modified = true;} }
		}
		//PrinterFileNamesPendingRegEx
		public string PrinterFilePendingRegularExpression
		{
			get{return m_sAutoPrintRegExprPending;}
			set{ if(m_sAutoPrintRegExprPending != value){m_sAutoPrintRegExprPending = value; Modified = true;} }
		}
		//AutoPrintPDF
		public bool PrinterFilePDFAndPCL
		{
			get{return m_bAutoPrintPCLPDF;}
			set{ if(m_bAutoPrintPCLPDF != value){m_bAutoPrintPCLPDF = value; Modified = true;} }
		}
		//PrinterTiffs
		public bool PrinterTiffs
		{
			get{return m_bAutoPrintTiffs;}
			set{ if(m_bAutoPrintTiffs != value){m_bAutoPrintTiffs = value; Modified = true;} }
		}
		//PrinterLetterPath
		public string PrinterLetterPath
		{
			get{return m_sAutoPrintLetterDir;}
			set
			{
				// ValueChanged decides whether to store the value and set Modified. Its third
				// argument is true here and for most string fields, and false for
				// CombinedFileNameField, AuthenticateValue, AppDateValue, AppDateFormat and
				// PdfPassword.
				if(ValueChanged(m_sAutoPrintLetterDir, value, true))
				{
					m_sAutoPrintLetterDir = value;
					Modified = true;
				}
			}
		}
		//PrinterLegalPath
		public string PrinterLegalPath
		{
			get{return m_sAutoPrintLegalDir;}
			set
			{
				if(ValueChanged(m_sAutoPrintLegalDir, value, true))
				{
					m_sAutoPrintLegalDir = value;
					Modified = true;
				}
			}
		}
		//ReadyFieldName
		public string ReadyField
		{
			get{return m_sReadyField;}
			set
			{ 
				if(ValueChanged(m_sReadyField, value, true))
				{
					m_sReadyField = value;
					Modified = true;
				}
			}
		}
		//ReadyFieldValue
		public string ReadyValue
		{
			get{return m_sReadyValue;}
			set
			{ 
				if(ValueChanged(m_sReadyValue, value, true))
				{
					m_sReadyValue = value;
					Modified = true;
				}
			}
		}
		//KeepSent
		public bool KeepSent
		{
			get{return m_bKeepSent;}
			set{ if(m_bKeepSent != value){m_bKeepSent = value; Modified = true;} }
		}
		//EnhancedFieldName
		public string EnhancedField
		{
			get{return m_sEnhancedField;}
			set
			{ 
				if(ValueChanged(m_sEnhancedField, value, true))
				{
					m_sEnhancedField = value;
					Modified = true;
				}
			}
		}
		//EnhancedFieldValue
		public string EnhancedValue
		{
			get{return m_sEnhancedValue;}
			set
			{ 
				if(ValueChanged(m_sEnhancedValue, value, true))
				{
					m_sEnhancedValue = value;
					Modified = true;
				}
			}
		}
		//CombineFileNameField
		public string CombinedFileNameField
		{
			get{return m_sCombinedFileNameField;}
			set
			{ 
				if(ValueChanged(m_sCombinedFileNameField, value, false))
				{
					m_sCombinedFileNameField = value;
					Modified = true;
				}
			}
		}
		//MaxUnexpected
		public int MaxUnexpectedSendErrors
		{
			get{return m_nMaxUnexpected;}
			set{ if(m_nMaxUnexpected != value){m_nMaxUnexpected = value; Modified = true;} }
		}
		//NoQueueOnError
		public bool NoQueueOnError
		{
			get{return m_bNoQueueOnError;}
			set{ if(m_bNoQueueOnError != value){m_bNoQueueOnError = value; Modified = true;} }
		}
		//OmitErrorFields
		public string[] OmitErrorFields
		{
			// Returns a copy, like SubjectFields. The setter clears and refills the list, and
			// throws for null after the list has already been cleared.
			get{return (string[])m_listOmitErrorFields.ToArray(typeof(string));}
			set
			{ 
				m_listOmitErrorFields.Clear();
				m_listOmitErrorFields.AddRange(value);
				Modified = true;
			}
		}
		//OmitAllFieldsOnError
		public bool OmitAllFieldsOnError
		{
			get{return m_bOmitFieldsFromErrors;}
			set{ if(m_bOmitFieldsFromErrors != value){m_bOmitFieldsFromErrors = value; Modified = true;} }
		}

		//SignField
		public string SignField
		{
			get{return m_sSignField;}
			set
			{ 
				if(ValueChanged(m_sSignField, value, true))
				{
					m_sSignField = value;
					Modified = true;
				}
			}
		}
		//SignValue
		public string SignValue
		{
			get{return m_sSignValue;}
			set
			{ 
				if(ValueChanged(m_sSignValue, value, true))
				{
					m_sSignValue = value;
					Modified = true;
				}
			}
		}
		//AuthenticateField
		public string AuthenticateField
		{
			get{return m_sAuthenticateField;}
			set
			{ 
				if(ValueChanged(m_sAuthenticateField, value, true))
				{
					m_sAuthenticateField = value;
					Modified = true;
				}
			}
		}
		//AuthenticateValue
		public string AuthenticateValue
		{
			get{return m_sAuthenticateValue;}
			set
			{ 
				if(ValueChanged(m_sAuthenticateValue, value, false))
				{
					m_sAuthenticateValue = value;
					Modified = true;
				}
			}
		}
		//AppDateField
		public string AppDateField
		{
			get{return m_sAppDateField;}
			set
			{ 
				if(ValueChanged(m_sAppDateField, value, true))
				{
					m_sAppDateField = value;
					Modified = true;
				}
			}
		}
		//AppDateValue
		public string AppDateValue
		{
			get{return m_sAppDateValue;}
			set
			{ 
				if(ValueChanged(m_sAppDateValue, value, false))
				{
					m_sAppDateValue = value;
					Modified = true;
				}
			}
		}
		//AppDateFormat
		public string AppDateFormat
		{
			get{return m_sAppDateFormat;}
			set
			{ 
				if(ValueChanged(m_sAppDateFormat, value, false))
				{
					m_sAppDateFormat = value;
					Modified = true;
				}
			}
		}
		//PDFPassword
		public string PdfPassword
		{
			get{return m_sPdfPassword;}
			set
			{ 
				// The value is kept as given; SaveSettings encrypts it only when writing the
				// PDFParser element.
				if(ValueChanged(m_sPdfPassword, value, false))
				{
					m_sPdfPassword = value;
					Modified = true;
				}
			}
		}
		//PDFFirstPage
		public bool PdfParseFirstPage
		{
			get{return m_bPDFFirstPage;}
			set{ if(m_bPDFFirstPage != value){m_bPDFFirstPage = value; Modified = true;} }
		}
		//PDFParserOption
		public ParserProxy.PdfOption PdfParseOption
		{
			get{return m_pdfOption;}
			// Compared as enum values, so setting the same option leaves Modified unchanged.
			set{ if(m_pdfOption != value){m_pdfOption = value; Modified = true;} }
		}
		//PCLSymSetsToUse
		public string PCLSymSets
		{
			get{return m_sPCLSymSets;}
			set
			{ 
				if(ValueChanged(m_sPCLSymSets, value, true))
				{
					m_sPCLSymSets = value;
					Modified = true;
				}
			}
		}
		//PCLParserOption
		public ParserProxy.Options PCLParseOption
		{
			get{return m_ParserOption;}
			// Saved to the PCLParser element as an integer and read back by the cast in
			// LoadSettings.
			set{ if(m_ParserOption != value){m_ParserOption = value; Modified = true;} }
		}
		#endregion
	}
}
