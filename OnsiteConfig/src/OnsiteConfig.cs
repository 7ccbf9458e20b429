/*
 * Loads, holds and saves the onsite service's XML configuration, and builds alert mail, file-type
 * checks and Windows logon impersonation on top of it. The OnsiteConfig constructor picks the
 * config path from the registry or a supplied default, creates the four section objects, and lets
 * each section read its part of one root element. SaveConfig records the path in the registry and,
 * when Modified is set, writes every section back in the same order. SendSMTPMail keeps the time
 * of the last WebserviceDown alert in the instance to throttle repeats. Impersonator is used as
 * BeginImpersonate followed by EndImpersonate, which undoes the identity and releases the token.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.Xml;
using System.Text;
using Microsoft.Win32;
using System.Net.Mail;
using LumiSoft.Net.SMTP.Client;
using com.welnotia.ixmefen;

namespace com.welnotia.config
{
      /// <summary>
      /// NONE and COVER_PAGE share value 0 with CoverPage, and TRIGGER shares 1 with TriggerFile,
      /// so each alias compares equal to its primary member; Unknown is 2.
      /// </summary>
      public enum Discovery
      {
            CoverPage = 0,
            TriggerFile,
            Unknown,
            COVER_PAGE = CoverPage, TRIGGER = TriggerFile, NONE = CoverPage
      }
      

      /// <summary>
      /// Values run 0 to 4; NotCoverPage is the same value as Unknown, which GetPageType returns
      /// when no extension matches, and the obsolete Text alias equals TXT.
      /// </summary>
      public enum CoverPageType
      {
            Unknown = 0,
            PCL,
            PDF,
            TXT,
            XML,
            NotCoverPage = Unknown, [Obsolete] Text = TXT
      }

      /// <summary>
      /// Aliases are plain value copies. INFO equals Test (2), so SendSMTPMail treats it as a test
      /// send that reaches the monitor and throws on failure. GeneralError equals WebserviceDown
      /// (1) and is throttled. UnknownRecipients equals RecipientError and so skips the admin
      /// address. The five names ending the list all equal SMTPProxy (5) and cannot be told apart
      /// at runtime.
      /// </summary>
      public enum SmtpMessageType
      {
            General = 0,
            WebserviceDown,
            Test,
            UrlError,
            RecipientError,
            SMTPProxy,
            Warning,
            INFO = Test, UnknownRecipients = RecipientError, FatalError = UrlError, GeneralError = WebserviceDown,
            UnexpectedError = General, Error = General, AlertRecipientBcc = SMTPProxy, AlertSender = SMTPProxy,
            WS_FAIL = SMTPProxy, WS_DELAY = SMTPProxy, IS_NOT_IXMEFEN_USER = SMTPProxy
      }

      /// <summary>
      /// Values run 0 to 6 and each upper-case alias equals the member it is assigned, so NONE is
      /// Disable and NONE_EQUAL, NONE_NOT_EQUAL and NONE_CONTAINS are the case-sensitive variants.
      /// </summary>
      public enum FieldFilterType
      {            
            Disable = 0,
            Equal,
            EqualCaseSensitive,
            NotEqual,
            NotEqualCaseSensitive,
            Contains,
            ContainsCaseSensitive,
            NONE = Disable, EQUALS = Equal, NONE_EQUAL = EqualCaseSensitive, NOT_EQUALS = NotEqual,
            NONE_NOT_EQUAL = NotEqualCaseSensitive, CONTAINS = Contains, NONE_CONTAINS = ContainsCaseSensitive
      }

      /// <summary>
      /// Owns the common, service, SMTP and proxy sections, all created in the constructor with a
      /// back reference to this instance; loading and saving walk them in a fixed order under one
      /// root element named XML_CONFIG.
      /// </summary>
      public class OnsiteConfig : ConfigFile
      {
            /// <summary>
            /// Name of the registry value under the application key that stores the config file
            /// path; read by the constructor and rewritten by every SaveConfig call.
            /// </summary>
            internal const string REG_VALUE_CFGFILE  = "ConfigFile"; 
            public const string XML_CONFIG = "OnsiteConfig";
            
            /// <summary>
            /// Created last in the constructor, so if an exception is caught before that point it
            /// stays null.
            /// </summary>
            SendMail m_SendMail;

            SMTPConfig m_cfgSMTP;
            ServiceConfig m_cfgService;
            CommonConfig m_cfgCommon;
            ProxyConfig m_cfgProxy;
        
            /// <summary>
            /// Set only by the three-argument constructor, after the chained constructor has
            /// already run, so during construction it is still false and errors there are logged;
            /// it decides whether SaveConfig rethrows or logs.
            /// </summary>
            bool m_bNoLog;
            /// <summary>
            /// True after a successful load or when no file exists yet; false after a load error or
            /// a failed result from LoadConfig.
            /// </summary>
            bool m_bLoaded = false;
            
            /// <summary>
            /// Time of the most recent WebserviceDown alert; zero ticks means none yet, so the
            /// first alert is never throttled.
            /// </summary>
            DateTime m_ConnectDownDate = new DateTime(0);
                        
            public OnsiteConfig(string sDefaultCfg, string sRegistrySettings)
            {           
                  try
                  {                        
                        RegKey = sRegistrySettings;

                        RegistryKey appKey = OpenAppKey(false);
                        // The value is null when nothing has been stored under this name yet.
                        string cfgfile = (string)appKey.GetValue(REG_VALUE_CFGFILE);
                        appKey.Close();

                        // The default path wins only when it is non-blank and the registry path is
                        // blank or names a missing file; e.g. default onsite.xml with a registry
                        // path to a deleted file selects onsite.xml. Otherwise the registry path
                        // is used even if it is null.
                        if ((sDefaultCfg != null) && (sDefaultCfg.Trim().Length > 0)
                            && (((cfgfile == null) || (cfgfile.Trim().Length == 0)) || (!File.Exists(cfgfile))))
                        {
                            ConfigPath = sDefaultCfg;
                            // A bare file name has no directory part, so the install directory
                            // falls back to the process working directory; with any slash the
                            // directory of the default path is used.
                            if ((sDefaultCfg.IndexOf("\\") >= 0) || (sDefaultCfg.IndexOf("/") >= 0))
                            {
                                InstallDir = new DirectoryInfo(Path.GetDirectoryName(ConfigPath));
                            }
                            else
                            {
                                InstallDir = new DirectoryInfo(Environment.CurrentDirectory);
                            }
                        }                        
                        else
                        {
                            ConfigPath = cfgfile;
                            // With a registry path, the install directory is the executable's
                            // folder, not the config file's folder.
                            InstallDir = new DirectoryInfo(Application.StartupPath);
                        }

                        // The sections must exist before LoadConfig, which calls LoadSettings on
                        // each; without a file they keep whatever their constructors set.
                        m_cfgCommon = new CommonConfig(this);
                        m_cfgService = new ServiceConfig(this);
                        m_cfgSMTP = new SMTPConfig(this);
                        m_cfgProxy = new ProxyConfig(this);
                                                
                        // ConfigPath can be null here only if both the default and the registry
                        // value were blank.
                        if ((ConfigPath != null) && (File.Exists(ConfigPath)))                             
                        {                            
                              m_bLoaded = LoadConfig(ConfigPath);
                       
                        }
                        else
                        {
                              // A missing file is not an error: the sections keep their
                              // constructor values and m_bLoaded reports success.
                              m_bLoaded = true;
                              Modified = true;
                        }

                        m_SendMail = new SendMail(this);
                        
                  }
                  catch(Exception e)
                  {                         
                        if(m_bNoLog)
                        {
                              throw e;
                        }
                        else
                        {            
								// Registry, section and load failures end here; the object is
								// still constructed, with m_bLoaded false.
								Utility.LogError("Exception reading config: " + e.ToString());
                              m_bLoaded = false;                              
                        }                        
                  }
                  
                  // Runs on every path, including the missing-file branch and the error branch, so
                  // a new instance always starts with Modified false.
                  Modified = false;
            }

            public OnsiteConfig(string sDefaultCfg, string sRegistrySettings, bool bNoLog) : this(sDefaultCfg, sRegistrySettings)
            {
                  m_bNoLog = bNoLog;
            }
            
            // helpers
            private void SaveXML(string sPath)
            {
                  // A fresh document is built each time, so only what the sections write ends up
                  // in the file; Save overwrites sPath.
                  XmlDocument d = new XmlDocument();

                  XmlElement eCfgElement = d.CreateElement(XML_CONFIG);

                  // write it out
                  d.AppendChild(d.CreateXmlDeclaration("1.0", Encoding.UTF8.WebName, null));
                  d.AppendChild(eCfgElement);
                                    
                  // Section order matches LoadConfig: common, service, SMTP, proxy, each given the
                  // root element and the document.
                  Common.SaveSettings(eCfgElement, d);
                  m_cfgService.SaveSettings(eCfgElement, d);
                  m_cfgSMTP.SaveSettings(eCfgElement, d);
                  m_cfgProxy.SaveSettings(eCfgElement, d);

                  d.Save(sPath);
            }

            /// <summary>
            /// Returns true only when the file parses and contains an OnsiteConfig element; a parse
            /// error logs, sets Modified and returns false, and other exceptions propagate to the
            /// constructor's handler.
            /// </summary>
            private bool LoadConfig(string sFile)
            {
                  bool bRet = false;
                  XmlTextReader tr = new XmlTextReader(sFile);   
                  // Null resolvers on both the reader and the document stop external DTDs and
                  // entities from being fetched while loading.
                  tr.XmlResolver = null;
                  XmlDocument d = new XmlDocument();
                  d.XmlResolver = null;

                  try
                  {
                        d.Load(tr);
                        tr.Close();

                        // GetElementsByTagName searches the whole tree, so the root element may be
                        // nested anywhere; only the first match is read.
                        XmlNodeList cfgNodes = d.GetElementsByTagName(XML_CONFIG);

                        if(cfgNodes.Count > 0)
                        {
                              XmlElement cfgElement = (XmlElement)cfgNodes[0];

                              Common.LoadSettings(cfgElement, d);
                              m_cfgService.LoadSettings(cfgElement, d);

                              m_cfgSMTP.LoadSettings(cfgElement, d);
                              m_cfgProxy.LoadSettings(cfgElement, d);
 
                              // If no element matches, the method returns false without touching
                              // Modified.
                              Modified = false;
                              bRet = true;
                        }
                  }
                  catch (XmlException e)
                  {
                        tr.Close();
                        Utility.LogError("Exception reading XML config: " + e.ToString());
                  Modified = true;
                  bRet = false;
                  }

                  return bRet;
            }
            
            /// <summary>
            /// ConfigPath is changed first, so the parameterless overload also repoints the
            /// registry value to sFile.
            /// </summary>
            public bool SaveConfig(string sFile)
            {
                  ConfigPath = sFile;
                  return SaveConfig();
            }
            
            /// <summary>
            /// Returns true when nothing was modified or the write succeeded; false only when
            /// writing failed and m_bNoLog is false.
            /// </summary>
            public bool SaveConfig()
            {      
                  bool bRet = true;
                  // The registry path is written before the Modified check, so it is updated even
                  // when there is nothing to save.
                  RegistryKey appKey = OpenAppKey(true);                  

                  if ((ConfigPath != null) && (ConfigPath.Length > 0))
                  {
                        appKey.SetValue(REG_VALUE_CFGFILE, ConfigPath);  
                  }
                  
                  appKey.Close();
                 
                  if(Modified)
                  {
                        // FileVersion is captured so a failed write can roll the counter back.
                        int nFileVersion = Common.FileVersion;
                        try
                        {
                              // this a check the file has been saved once if
                              // the file exsits its been saved 
                              // so to enable rollback we backup the existing config with 
                              // a the version number as a prefix to the filename
                              if(Common.IsUpgrade)
                              {
                                    // save the existing config first
                                    // save the existing file under the version number ....
                                    FileInfo f = new FileInfo(ConfigPath);
                                    // The backup is the current file name prefixed with the old
                                    // config version; e.g. version 3 and onsite.xml give
                                    // 3onsite.xml in the same folder, overwriting an older copy of
                                    // that name.
                                    string sSaveFn = Common.ConfigVersion + f.Name;
                  
                                    sSaveFn = Path.Combine(f.DirectoryName, sSaveFn);

									System.IO.File.Copy(ConfigPath,sSaveFn,true);
                              }

                              // file saved new file becomes current version
                              ++Common.FileVersion;

                              // FileVersion was incremented just before this, so SaveXML sees the
                              // new number; ConfigVersion moves to CONFIG_VERSION only after the
                              // write succeeds.
                              SaveXML(ConfigPath);
                              Common.ConfigVersion = CommonConfig.CONFIG_VERSION;
                              Modified = false;
                        }                        
                        catch(Exception e)
                        {
                              // Undoes the increment; ConfigVersion has not been changed yet on
                              // this path.
                              Common.FileVersion = nFileVersion;

                              if(m_bNoLog)
                              {
                                    throw e;
                              }
                              else
                              {
									 Utility.LogError("Exception saving config\n:" + e.ToString());
                                    bRet = false;
                                    // Modified is cleared on failure too, so a later SaveConfig
                                    // writes nothing unless something sets Modified again.
                                    Modified = false;
                              }
                        }
                  }      
                  return bRet;

            }     
            
            /// <summary>
            /// Mail goes out only when it has a recipient (monitor, admin or explicit). Repeat
            /// WebserviceDown alerts inside the ConnectionErrorMinutes window are dropped. A failed
            /// Test send throws; other failures are silent.
            /// </summary>
            public void SendSMTPMail( string sSubject, string sTo, string sUrl, SmtpMessageType type, params string[] args )
            {
                  // A non-null but empty address passes this test; the To count check further down
                  // then returns without sending.
                  if((m_cfgService.MonitorEmail != null) || (m_cfgService.AdminEmail != null) || (sTo != null))
                  {                        
                        DateTime currDateTime = DateTime.Now;    
                        bool bSendMail = true;

                        // The window slides: with 10 minutes and alerts at 0, 5 and 12 minutes
                        // only the first is sent, because the suppressed alert at 5 also resets
                        // the stored time and 12 is then only 7 minutes later.
                        if((m_cfgService.ConnectionErrorMinutes > 0) // enabled
                              && (type == SmtpMessageType.WebserviceDown) // webserver down warning only
                              && (m_ConnectDownDate.Ticks > 0)) // date set                           
                        {
                              TimeSpan diff = currDateTime.Subtract(m_ConnectDownDate); 

                              if (diff.TotalMinutes < m_cfgService.ConnectionErrorMinutes)
                              {
                                    bSendMail = false;
                              }
                        }
              
                        if(type == SmtpMessageType.WebserviceDown)
                        {
                              // Stored for every WebserviceDown call, sent or not, and even when
                              // ConnectionErrorMinutes is zero.
                              m_ConnectDownDate = currDateTime;
                        }

                        if(bSendMail)
                        {
                              // add a premble
                              StringBuilder sb = new StringBuilder();
                              
                              // Each caller argument becomes its own line at the top of the body.
                              foreach( string s in args )
                              {
                                    sb.Append(s);
                                    sb.Append(Environment.NewLine);
                              }

                              // add some admin details                                                            
                              sb.Append("\n\nThe following may be of help to technical staff.");
                              sb.Append(Environment.NewLine);
                              sb.Append(Environment.NewLine);

                              sb.Append("Onsite Server: ");
                              sb.Append(m_cfgService.SiteName);
                              sb.Append(Environment.NewLine);

                              sb.Append("Onsite IP: ");
                              sb.Append(m_cfgService.SiteAddress);
                              sb.Append(Environment.NewLine);

                              sb.Append("Onsite ID: ");
                              sb.Append(m_cfgService.SiteID);
                              sb.Append(Environment.NewLine);

                              sb.Append("Onsite Webservice: ");
                              // An explicit sUrl replaces the configured webservice address in the
                              // details.
                              sb.Append( sUrl != null ? sUrl : m_cfgService.IXMEFENWebservice );                              
                              sb.Append(Environment.NewLine);

                              sb.Append("Onsite Monitor: ");
                              sb.Append(m_cfgService.MonitorWebservice);
                              sb.Append(Environment.NewLine);
                              sb.Append(Environment.NewLine);
                              
                              sb.Append(m_cfgService.BrandingText);
                              sb.Append(Environment.NewLine);
                              sb.Append(Environment.NewLine);

                              sb.Append("To contact product support please call: " );
                              sb.Append(m_cfgService.SupportNum);

                              Mail m = new Mail();

                              // the monitor only gets recipient error and test messages
                              if ( type == SmtpMessageType.RecipientError || type == SmtpMessageType.Test )
                              {
                              // Test also matches INFO, and RecipientError also matches
                              // UnknownRecipients, since those aliases share values.
                              if((m_cfgService.MonitorEmail != null) && ( m_cfgService.MonitorEmail.Length > 0 ))
                              {
                                    m.AddRecipient(m_cfgService.MonitorEmail);                                          
                              }
                              }
        
                              // send admin mail unless it's a recepient error message in which case ONLY the monitor server gets the mail.
                              if ( type != SmtpMessageType.RecipientError )
                              {
                                    if((m_cfgService.AdminEmail != null) && ( m_cfgService.AdminEmail.Length > 0 ))
                                    {
                                          m.AddRecipient(m_cfgService.AdminEmail);                              
                                    }
                              }

                              // sTo is added for every type, including RecipientError.
                              if((sTo != null) && (sTo.Length > 0))
                              {
                                    m.AddRecipient(sTo);                              
                              }
                              // Reached when every candidate address was empty or skipped by type,
                              // e.g. a RecipientError with no monitor address and no sTo.
                              if(m.To.Count == 0)
                                    return;

                              m.From = m_cfgService.MailFrom;
                              m.Subject = sSubject;
                              m.Body = sb.ToString();
                              
                              // The second argument is true only for Test and its alias INFO.
                              bool bSent = m_SendMail.Send( m, type==SmtpMessageType.Test );

                              if(!bSent && type == SmtpMessageType.Test)
                              {
                                    // The exception message is SendMail's LastError text.
                                    throw new Exception(m_SendMail.LastError);
                              }
                        }
                  }
            }

            /// <summary>
            /// Checks in fixed priority: configured PCL extensions first, then .pdf, then .txt or
            /// .wbc, then .xml, so an extension listed in PCLFiles is PCL even if it is .pdf.
            /// Matching ignores case, e.g. cover.TXT gives TXT; anything else gives Unknown.
            /// </summary>
            public CoverPageType GetPageType(string sFile)
            {
                  
                  CoverPageType ctype = CoverPageType.Unknown;

                  if ( IsPclFile(sFile) )
                  {
                        ctype = CoverPageType.PCL;
                  }
                  else
                  {                        
                        string[] reftypes; 

                        reftypes = new string[] {".pdf"};
                        if (IsFileExtention(reftypes, sFile))
                        {
                              ctype = CoverPageType.PDF;
                        }
                        else
                        {
                              reftypes = new string[] {".txt", ".wbc"}; 
                              if (IsFileExtention(reftypes, sFile))
                              {
                                    ctype = CoverPageType.TXT;
                              }
                              else
                              {
                                    reftypes = new string[] {".xml"}; 
                                    if (IsFileExtention(reftypes, sFile))
                                    {
                                          ctype = CoverPageType.XML;
                                    }
                              }
                        }
                  }                  
                  return ctype;
            }
            
            /// <summary>
            /// The PCL list comes from the service section; a null list means no file counts as
            /// PCL.
            /// </summary>
            public bool IsPclFile(string sFile)
            {                  
                  // check if the file is enabled in the config 
                  return IsFileExtention(m_cfgService.PCLFiles, sFile);
            }

            /// <summary>
            /// Same test against the service section's office extension list.
            /// </summary>
            public bool IsOfficeFile(string sFile)
            {                  
                  // check if the file is enabled in the config 
                  return IsFileExtention(m_cfgService.OfficeFiles, sFile);
            }
            
            /// <summary>
            /// Path.GetExtension keeps the leading dot, so list entries need it: report.Pdf yields
            /// .Pdf, which matches .pdf ignoring case but not pdf. A file with no extension yields
            /// an empty string and matches only an empty entry; a null list returns false.
            /// </summary>
            public bool IsFileExtention(string[] refTypes,  string sFile)
            {                  
                  bool bRet = false;
                  
                  // check if the file is enabled in the config 
                  string sExt = Path.GetExtension(sFile);

                  if( refTypes != null )
                  {
                        foreach( string s in refTypes )
                        {
                              if( 0 == string.Compare( sExt, s, true ))
                              {
                                    bRet = true;
                                    break;
                              }
                        }
                  }

                  return bRet;
            }
            
            /// <summary>
            /// Section accessors return the instances created in the constructor; this class
            /// assigns those fields nowhere else.
            /// </summary>
            public ServiceConfig ServiceConf { get { return m_cfgService; }}
            public SMTPConfig SMTPConf { get { return m_cfgSMTP; }}
            /// <summary>
            /// Overrides the base class's Common so it returns this instance's common section.
            /// </summary>
            public override CommonConfig Common { get { return m_cfgCommon; }}      

            public ProxyConfig ProxyConf { get { return m_cfgProxy; }}


      }      
      
      /// <summary>
      /// Wraps a Win32 logon so the calling thread runs as another account between BeginImpersonate
      /// and EndImpersonate; failures are reported through return values and ErrorText rather than
      /// thrown.
      /// </summary>
      public class Impersonator
      {
            /// <summary>
            /// SetLastError lets GetLastWin32Error return the logon failure code.
            /// </summary>
            [System.Runtime.InteropServices.DllImport("advapi32.dll", SetLastError=true)]
            public static extern bool LogonUser( 
                  String lpszUsername, 
                  String lpszDomain, 
                  String lpszPassword, 
                  int dwLogonType, 
                  int dwLogonProvider, 
                  ref IntPtr phToken);

            private string m_sUserName;
            private string m_sPassword;
            private System.Security.Principal.WindowsIdentity m_idUser;
            private System.Security.Principal.WindowsImpersonationContext m_impersonating;
            private string m_sError;
            /// <summary>
            /// Win32 code of the last failure, surfaced only inside ErrorText.
            /// </summary>
            private int m_nError;
            
            
            [System.Runtime.InteropServices.DllImport("kernel32.dll", CharSet=System.Runtime.InteropServices.CharSet.Auto)]
            static extern unsafe int FormatMessage(int dwFlags, ref IntPtr lpSource,
                  int dwMessageId, int dwLanguageId, ref String lpBuffer, int nSize, IntPtr * Arguments);

            /// <summary>
            /// Declared without SetLastError, so calling it does not replace the code
            /// GetLastWin32Error returns for the preceding call.
            /// </summary>
            [System.Runtime.InteropServices.DllImport("kernel32.dll", CharSet=System.Runtime.InteropServices.CharSet.Auto)]
            public static extern bool CloseHandle(IntPtr handle);
            
            /// <summary>
            /// Makes an impersonation-level copy of the logon token; the copy is kept in
            /// m_handleToken until EndImpersonate.
            /// </summary>
            [System.Runtime.InteropServices.DllImport("advapi32.dll", CharSet=System.Runtime.InteropServices.CharSet.Auto, SetLastError=true)]
            public static extern bool DuplicateToken(
                  IntPtr ExistingTokenHandle,
                  int SECURITY_IMPERSONATION_LEVEL,
                  ref IntPtr DuplicateTokenHandle);

            /// <summary>
            /// Holds the duplicated token; zero whenever no token is owned.
            /// </summary>
            IntPtr m_handleToken = new IntPtr(0);
            

            public Impersonator(string sUserName, string sPassword)
            {
                  m_sUserName = sUserName;
                  m_sPassword = sPassword;                  
                  m_handleToken = IntPtr.Zero;
            }

            public bool BeginImpersonate()
            {                  
                  bool bRet = false;

                  // Both name and password must be non-empty; otherwise only the error text is set
                  // and false is returned.
                  if( ( m_sUserName!= null ) && (m_sUserName.Length > 0)
                        && (m_sPassword!= null) && (m_sPassword.Length > 0) )
                  {
                        IntPtr handle = new IntPtr(0);
                        handle = IntPtr.Zero;
                        
                        // method 1 from microsoft
                        // get logon stuff
                        bool returnValue = LogonUser(
                              m_sUserName,           // User "username"
                              null,                  // Domain "."
                              m_sPassword,           // password "password"
                              2,                     // LOGON32_LOGON_INTERACTIVE
                              0,                     // LOGON32_PROVIDER_DEFAULT = 0
                              ref handle);                                          

                        if (false == returnValue) 
                        {
                              m_nError = System.Runtime.InteropServices.Marshal.GetLastWin32Error();
                              // If FormatMessage cannot describe the code, GetErrorMessage throws
                              // and the exception leaves BeginImpersonate.
                              m_sError = String.Format("Error: [{0}] {1}", m_nError, GetErrorMessage(m_nError));
                        }
                        else
                        {  
                              // method 2 for new users profile

                              // get secondary token for single user after login                         
                              bool bRet2 = DuplicateToken(handle, 2, ref m_handleToken);

                              // if fine we are logged
                              if (bRet2 == true)
                              {                        
                                    // become the impersonator
                                    m_idUser = new System.Security.Principal.WindowsIdentity(m_handleToken);                        
                                    // Impersonate switches the calling thread; the returned
                                    // context is what EndImpersonate undoes.
                                    m_impersonating = m_idUser.Impersonate();
                                    bRet = true;

                                    // close logon token 
                                    CloseHandle(handle);
                                    // The logon handle is closed once the duplicate exists; the
                                    // duplicate stays open.
                                    handle = IntPtr.Zero;                                                                                 
                              }
                              else
                              {
                                    // close and exit
                                    CloseHandle(handle);
                                    // Still yields DuplicateToken's code after CloseHandle,
                                    // because that import does not set last error.
                                    m_nError = System.Runtime.InteropServices.Marshal.GetLastWin32Error();
                                    m_sError = String.Format("Error: [{0}] {1}", m_nError, GetErrorMessage(m_nError));
                              }
                        }
                  }
                  else
                  {
                        m_sError = "No username or password provided";
                  }

                  // ErrorText is only assigned on failure, so after a success it may still hold an
                  // earlier message.
                  return bRet;
            }

            public string ErrorText { get { return m_sError; }}
            
            /// <summary>
            /// Undoes the identity before closing the token it was built from; each step is skipped
            /// once its field is cleared, so repeated calls or a call after a failed
            /// BeginImpersonate do nothing further.
            /// </summary>
            public void EndImpersonate()
            {
                  // undo the impersonator
                  if(m_impersonating != null)
                  {
                        m_impersonating.Undo();
                        m_impersonating = null;
                  }
                  
                  // close the impersonator token
                  if(m_handleToken != IntPtr.Zero)
                  {
                        CloseHandle(m_handleToken);
                        m_handleToken = IntPtr.Zero;
                  }
            }

            /// <summary>
            /// Asks the system message table for the text of errorCode; with ALLOCATE_BUFFER the
            /// system allocates the buffer, so messageSize is only a minimum, and a zero return
            /// throws instead of yielding an empty string.
            /// </summary>
            unsafe private static String GetErrorMessage(int errorCode)
            {
                  int FORMAT_MESSAGE_ALLOCATE_BUFFER = 0x00000100;
                  int FORMAT_MESSAGE_IGNORE_INSERTS  = 0x00000200;
                  int FORMAT_MESSAGE_FROM_SYSTEM     = 0x00001000;
                  
                  int messageSize = 255;
                  
                  String lpMsgBuf = "";
                  
                  int dwFlags = FORMAT_MESSAGE_ALLOCATE_BUFFER | FORMAT_MESSAGE_FROM_SYSTEM | FORMAT_MESSAGE_IGNORE_INSERTS;
                  
                  IntPtr ptrlpSource =  new IntPtr();
                  IntPtr prtArguments = new IntPtr();

                  // Language id 0 lets the system choose the language by its default lookup order.
                  int retVal = FormatMessage(dwFlags, ref ptrlpSource, errorCode, 0, ref lpMsgBuf, messageSize, &prtArguments);
                  if (0 == retVal) 
                  {
                        throw new Exception("Failed to format message for error code " + errorCode + ". ");
                  }
                  
                  return lpMsgBuf;
            }

            /// <summary>
            /// True from a successful BeginImpersonate until EndImpersonate.
            /// </summary>
            public bool IsImpersonating { get { return (m_impersonating!=null); }}
      }
}
