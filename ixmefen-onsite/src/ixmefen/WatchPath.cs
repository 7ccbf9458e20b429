using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Threading;
using com.welnotia.config;

namespace com.welnotia.ixmefen
{
	/// <summary>
	/// Watches one folder and turns the files matching its filter into packages for the service.
	/// Each package is taken into the watch's own pending folder under a new id: the file that defines
	/// the package (cover page or trigger file) as "&lt;name&gt;.&lt;id&gt;.pkg", its other attachments
	/// as "&lt;name&gt;.&lt;id&gt;.att". The originals stay in the watch folder as
	/// "&lt;name&gt;.&lt;id&gt;.sending" until CleanUp deletes them (sent) or renames them to
	/// "&lt;name&gt;.&lt;id&gt;.failed". In pending mode the folder watched is a pending folder and the
	/// packages are rebuilt from the files already there.
	/// </summary>
	public class WatchPath : IPackageSource, IDisposable
	{
		/// <summary>Ending of the one pending file per package the package is rebuilt from.</summary>
		public const string PACKAGE_SUFFIX = ".pkg";
		private const string ATTACH_SUFFIX = ".att";
		private const string HELD_SUFFIX = ".sending";
		private const string FAILED_SUFFIX = ".failed";
		private const string SENT_DIR = "Sent";

		private static long m_lLastId = 0;

		private IXMEFENOnsiteService m_service;
		private ParserProxy m_parser;
		private bool m_bPendingMode;
		private string m_sPendingRoot;
		private string m_sPendingPath;
		private string m_sWatchingPath;
		private string m_sUsername;
		private string m_sPassword;
		private string[] m_arrFilters;
		private string m_sReplyTo;
		private string m_sRecipientField;
		private string[] m_arrSubjectFields;
		private string[] m_arrBodyFields;
		private string[] m_arrPclFiles;
		private string m_sAlternateUrl;
		private string m_sFilterField;
		private string m_sFilterFieldValue;
		private FieldFilterType m_FilterType = FieldFilterType.Disable;
		private string m_sFolder;
		private bool m_bSendEnhanced;
		private string m_sError;
		private System.Threading.Timer m_timer;
		private object m_lockScan = new object();
		private ArrayList m_listReadOnly = new ArrayList();

		/// <param name="service">The service packages are queued on.</param>
		/// <param name="sPendingPath">Root of the pending folders, or in pending mode the pending folder itself.</param>
		/// <param name="bPendingMode">Rebuild the packages already in the pending folder.</param>
		/// <param name="parser">Parser for cover pages and trigger files.</param>
		public WatchPath(IXMEFENOnsiteService service, string sPendingPath, bool bPendingMode, ParserProxy parser)
		{
			m_service = service;
			m_bPendingMode = bPendingMode;
			m_parser = parser;
			m_sPendingRoot = sPendingPath;
			m_sPendingPath = new DirectoryInfo(sPendingPath).FullName;
		}

		#region properties
		public string Username
		{
			set { m_sUsername = value; }
		}

		public string Password
		{
			set { m_sPassword = value; }
		}

		/// <summary>
		/// Folder scanned. Outside pending mode this also chooses the watch's pending folder, a
		/// sub-folder of the pending root named after the hash of this path.
		/// </summary>
		public string WatchingPath
		{
			get { return m_sWatchingPath; }
			set
			{
				m_sWatchingPath = value;
				if(!m_bPendingMode)
				{
					m_sPendingPath = new DirectoryInfo(Path.Combine(m_sPendingRoot, "Watch" + Utility.GetCanonicalHash(value))).FullName;
					try
					{
						Directory.CreateDirectory(m_sPendingPath);
					}
					catch(Exception exp)
					{
						m_sError = "Cannot create pending folder " + m_sPendingPath + ": " + exp.Message;
					}
				}
			}
		}

		public string[] Filter
		{
			set { m_arrFilters = value; }
		}

		/// <summary>Name of the cover page field holding the reply-to address.</summary>
		public string ReplyTo
		{
			set { m_sReplyTo = value; }
		}

		public string RecipientField
		{
			set { m_sRecipientField = value; }
		}

		public void setSubjectFields(ref string[] arrFields)
		{
			m_arrSubjectFields = arrFields;
		}

		public void setBodyFields(ref string[] arrFields)
		{
			m_arrBodyFields = arrFields;
		}

		public void setPclFiles(ref string[] arrExts)
		{
			m_arrPclFiles = arrExts;
		}

		public string AlternateUrl
		{
			get { return m_sAlternateUrl; }
			set { m_sAlternateUrl = value; }
		}

		public string FilterField
		{
			set { m_sFilterField = value; }
		}

		public string FilterFieldValue
		{
			set { m_sFilterFieldValue = value; }
		}

		public FieldFilterType FilterType
		{
			set { m_FilterType = value; }
		}

		/// <summary>Folder the packages failing the field filter are moved to.</summary>
		public string Folder
		{
			set { m_sFolder = value; }
		}

		public bool SendEnhanced
		{
			set { m_bSendEnhanced = value; }
		}

		/// <summary>Starts or stops scanning every ServiceConf.WatchInterval.</summary>
		public bool EnableWatch
		{
			get { return m_timer != null; }
			set
			{
				lock(this)
				{
					if(value && m_timer == null)
					{
						TimeSpan interval = m_service.Config.ServiceConf.WatchInterval;
						m_timer = new System.Threading.Timer(new TimerCallback(OnWatchTimer), null, interval, interval);
					}
					else if(!value && m_timer != null)
					{
						m_timer.Dispose();
						m_timer = null;
					}
				}
			}
		}

		/// <summary>Set when the watch could not be set up.</summary>
		public string Error
		{
			get { return m_sError; }
		}

		/// <summary>The watch's own pending folder.</summary>
		public string PendingPath
		{
			get { return m_sPendingPath; }
		}
		#endregion

		/// <summary>Scans the folder once and queues every package found.</summary>
		public void SendNow()
		{
			lock(m_lockScan)
			{
				Scan();
			}
		}

		public void Dispose()
		{
			EnableWatch = false;
			// waits for a running scan
			lock(m_lockScan)
			{
				m_parser = null;
			}
		}

		/// <summary>
		/// "&lt;name&gt;.&lt;id&gt;.&lt;suffix&gt;" back to "&lt;name&gt;"; other names are returned as they are.
		/// </summary>
		public static string ToOriginalFilename(string sPendingFileName)
		{
			if(GetId(sPendingFileName) == null)
			{
				return sPendingFileName;
			}
			return Path.GetFileNameWithoutExtension(Path.GetFileNameWithoutExtension(sPendingFileName));
		}

		/// <summary>True if the pending attachment is in this watch's pending folder.</summary>
		public bool OriginatedHere(string sAttachmentPath)
		{
			string sDir = new FileInfo(sAttachmentPath).DirectoryName;
			return string.Compare(sDir, m_sPendingPath, false) == 0;
		}

		/// <summary>Copies the sent pending files, under their original names, to the watch's sent folder.</summary>
		public void KeepSent(string[] arrAttachments)
		{
			string sSentDir = Path.Combine(m_sPendingPath, SENT_DIR);
			Directory.CreateDirectory(sSentDir);
			foreach(string sFile in arrAttachments)
			{
				string sName = ToOriginalFilename(Path.GetFileName(sFile));
				File.Copy(sFile, Path.Combine(sSentDir, sName), true);
			}
		}

		/// <summary>
		/// The pending files of those names are gone; their originals held in the watch folder are
		/// deleted, or renamed to "*.failed" when bRename. Returns the paths dealt with, null when none
		/// of the names is this watch's.
		/// </summary>
		public ArrayList CleanUp(ArrayList arrPackageFiles, bool bRename)
		{
			ArrayList listDone = null;
			if(arrPackageFiles == null || m_sWatchingPath == null)
			{
				return null;
			}
			foreach(string sName in arrPackageFiles)
			{
				string sId = GetId(sName);
				if(sId == null)
				{
					continue;
				}
				string sStem = Path.Combine(m_sWatchingPath, ToOriginalFilename(sName) + "." + sId);
				if(File.Exists(sStem + HELD_SUFFIX))
				{
					if(listDone == null)
					{
						listDone = new ArrayList();
					}
					if(bRename)
					{
						File.Move(sStem + HELD_SUFFIX, sStem + FAILED_SUFFIX);
						listDone.Add(sStem + FAILED_SUFFIX);
					}
					else
					{
						File.Delete(sStem + HELD_SUFFIX);
						listDone.Add(sStem + HELD_SUFFIX);
					}
				}
			}
			return listDone;
		}

		#region scanning
		private void OnWatchTimer(object state)
		{
			// a tick while the previous scan still runs is skipped
			if(Monitor.TryEnter(m_lockScan))
			{
				try
				{
					if(m_parser != null)
					{
						Scan();
					}
				}
				catch(Exception exp)
				{
					m_service.LogError("Error watching " + m_sWatchingPath, exp, null, null, SmtpMessageType.UnexpectedError);
				}
				finally
				{
					Monitor.Exit(m_lockScan);
				}
			}
		}

		private void Scan()
		{
			Impersonator user = null;
			if(m_sUsername != null && m_sPassword != null && m_sUsername.Length > 0 && m_sPassword.Length > 0)
			{
				user = new Impersonator(m_sUsername, m_sPassword);
				user.BeginImpersonate();
			}
			try
			{
				FileInfo[] arrFiles = new DirectoryInfo(m_sWatchingPath).GetFiles();
				Array.Sort(arrFiles, new FileNameComparer());
				foreach(FileInfo file in arrFiles)
				{
					if(!IsPackageFile(file.Name))
					{
						continue;
					}
					try
					{
						if(m_bPendingMode)
						{
							RebuildPackage(file, arrFiles);
						}
						else
						{
							TakePackage(file, arrFiles);
						}
					}
					catch(FileAccessException exp)
					{
						if(exp.Error == FileAccessException.AccessError.LOCKED)
						{
							// still being written, next scan
							m_service.Logger.Log(Logger.LogType.LOG_DETAIL, exp.Message);
						}
						else if(!m_listReadOnly.Contains(exp.FilePath))
						{
							m_listReadOnly.Add(exp.FilePath);
							m_service.LogError(exp.Message, null, null, null, SmtpMessageType.UnexpectedError);
						}
					}
					catch(Exception exp)
					{
						m_service.LogError("Error taking " + file.FullName, exp, null, null, SmtpMessageType.UnexpectedError);
					}
				}
			}
			finally
			{
				if(user != null)
				{
					user.EndImpersonate();
				}
			}
		}

		private bool IsPackageFile(string sName)
		{
			if(m_arrFilters == null || sName.EndsWith(HELD_SUFFIX) || sName.EndsWith(FAILED_SUFFIX))
			{
				return false;
			}
			foreach(string sFilter in m_arrFilters)
			{
				if(sName.EndsWith(sFilter, true, CultureInfo.InvariantCulture))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Name up to the package delimiter, or without its extension: "12345_a.pcl" and "12345.wbc"
		/// both give "12345" with '_'.
		/// </summary>
		private string GetStem(string sName)
		{
			char chDelim = m_service.Config.ServiceConf.CommonFileDelim;
			int nPos = sName.IndexOf(chDelim);
			return nPos > 0 ? sName.Substring(0, nPos) : Path.GetFileNameWithoutExtension(sName);
		}

		private static string GetId(string sPendingFileName)
		{
			string sId = Path.GetExtension(Path.GetFileNameWithoutExtension(sPendingFileName));
			if(sId.Length < 2)
			{
				return null;
			}
			sId = sId.Substring(1);
			foreach(char ch in sId)
			{
				if(!char.IsDigit(ch))
				{
					return null;
				}
			}
			return sId;
		}

		private static string NewId()
		{
			lock(typeof(WatchPath))
			{
				m_lLastId = Math.Max(DateTime.UtcNow.Ticks, m_lLastId + 1);
				return m_lLastId.ToString();
			}
		}

		/// <summary>
		/// Holds the originals under new names in the watch folder, copies them to the pending folder
		/// (the package file last) and builds the package.
		/// </summary>
		private void TakePackage(FileInfo source, FileInfo[] arrFiles)
		{
			ArrayList listOriginals = new ArrayList();
			listOriginals.Add(source);
			if(m_service.Config.ServiceConf.DiscoveryMethod == Discovery.TriggerFile)
			{
				string sStem = GetStem(source.Name);
				foreach(FileInfo file in arrFiles)
				{
					if(file.Name != source.Name && !IsPackageFile(file.Name) && !file.Name.EndsWith(HELD_SUFFIX)
						&& !file.Name.EndsWith(FAILED_SUFFIX) && GetStem(file.Name) == sStem)
					{
						file.Refresh();
						if(file.Exists)
						{
							listOriginals.Add(file);
						}
					}
				}
			}
			foreach(FileInfo file in listOriginals)
			{
				CheckAccess(file);
			}
			string sId = NewId();
			ArrayList listAttachments = new ArrayList();
			foreach(FileInfo file in listOriginals)
			{
				string sHeld = file.FullName + "." + sId + HELD_SUFFIX;
				File.Move(file.FullName, sHeld);
				if(file != source)
				{
					string sPending = Path.Combine(m_sPendingPath, file.Name + "." + sId + ATTACH_SUFFIX);
					File.Copy(sHeld, sPending);
					listAttachments.Add(sPending);
				}
			}
			string sPackageFile = Path.Combine(m_sPendingPath, source.Name + "." + sId + PACKAGE_SUFFIX);
			File.Copy(source.FullName + "." + sId + HELD_SUFFIX, sPackageFile);
			m_service.Logger.Log(Logger.LogType.LOG_DETAIL, "Taken " + source.FullName + " as " + sId);
			BuildPackage(sId, source.FullName, sPackageFile, listAttachments);
		}

		private void CheckAccess(FileInfo file)
		{
			if((file.Attributes & FileAttributes.ReadOnly) != 0)
			{
				throw new FileAccessException(file.FullName, null, "Read-only file cannot be taken: " + file.FullName,
					null, FileAccessException.AccessError.READONLY, null);
			}
			try
			{
				using(FileStream stream = new FileStream(file.FullName, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
				{
				}
			}
			catch(IOException exp)
			{
				throw new FileAccessException(file.FullName, exp, "File in use: " + file.FullName,
					null, FileAccessException.AccessError.LOCKED, null);
			}
		}

		/// <summary>Builds again a package left in the pending folder.</summary>
		private void RebuildPackage(FileInfo packageFile, FileInfo[] arrFiles)
		{
			string sId = GetId(packageFile.Name);
			if(sId == null)
			{
				return;
			}
			ArrayList listAttachments = new ArrayList();
			foreach(FileInfo file in arrFiles)
			{
				if(file.Name.EndsWith("." + sId + ATTACH_SUFFIX))
				{
					listAttachments.Add(file.FullName);
				}
			}
			BuildPackage(sId, packageFile.FullName, packageFile.FullName, listAttachments);
		}

		/// <summary>Parses the package file, builds the package and queues it.</summary>
		private void BuildPackage(string sId, string sSourceFile, string sPackageFile, ArrayList listAttachments)
		{
			ServiceConfig conf = m_service.Config.ServiceConf;
			IXMEFENPackage pkg = new IXMEFENPackage(sId, sSourceFile, m_service.Config, this);
			foreach(string sAttachment in listAttachments)
			{
				pkg.addAttachment(sAttachment);
			}
			if(conf.DiscoveryMethod == Discovery.TriggerFile && !conf.AttachTrigger)
			{
				pkg.AddFileToCleanup(sPackageFile);
			}
			else
			{
				pkg.TriggerIncluded = conf.DiscoveryMethod == Discovery.TriggerFile;
				pkg.addAttachment(sPackageFile);
			}

			string sOriginalName = ToOriginalFilename(Path.GetFileName(sPackageFile));
			CaseInsensitiveHashtable mapFields = new CaseInsensitiveHashtable();
			try
			{
				ParseFields(sPackageFile, sOriginalName, ref mapFields);
			}
			catch(Exception exp)
			{
				pkg.PackageError("Failed to parse the file ", exp, SmtpMessageType.Error);
				return;
			}
			if(mapFields.Count > 0)
			{
				mapFields[IXMEFENPackage.FIELD_PKGID] = new ArrayList(new string[] {sId});
				mapFields[IXMEFENPackage.FIELD_FILENAME] = new ArrayList(new string[] {sOriginalName});
				mapFields[IXMEFENPackage.FIELD_CLIENTIP] = new ArrayList(new string[] {conf.SiteAddress});
			}

			if(!MatchesFieldFilter(mapFields))
			{
				MoveMismatch(pkg);
				return;
			}

			string[] arrSubjectFields = m_arrSubjectFields;
			string[] arrBodyFields = m_arrBodyFields;
			if(!pkg.PopulatePackageFields(mapFields, sSourceFile, ref arrSubjectFields, false, ref arrBodyFields, false,
				m_sRecipientField, m_sReplyTo))
			{
				// PackageError has mailed and cleaned up
				return;
			}
			pkg.AlternateWS = m_sAlternateUrl;
			pkg.SendEnhanced = m_bSendEnhanced || FieldHasValue(mapFields, conf.EnhancedField, conf.EnhancedValue);
			pkg.Sign = FieldHasValue(mapFields, conf.SignField, conf.SignValue);
			pkg.Authenticate = FieldHasValue(mapFields, conf.AuthenticateField, conf.AuthenticateValue);
			string sAppDate = FirstValue(mapFields, conf.AppDateField);
			if(sAppDate != null)
			{
				try
				{
					pkg.ApplicationDate = conf.AppDateFormat != null && conf.AppDateFormat.Length > 0
						? DateTime.ParseExact(sAppDate, conf.AppDateFormat, CultureInfo.InvariantCulture)
						: DateTime.Parse(sAppDate, CultureInfo.InvariantCulture);
				}
				catch(FormatException exp)
				{
					pkg.PackageError("Invalid application date " + sAppDate + " ", exp, SmtpMessageType.Error);
					return;
				}
			}
			m_service.queuePackage(pkg);
			m_service.Logger.Log(Logger.LogType.LOG_DETAIL, "Queued " + sSourceFile + " " + sId);
		}

		private void ParseFields(string sFile, string sOriginalName, ref CaseInsensitiveHashtable mapFields)
		{
			ServiceConfig conf = m_service.Config.ServiceConf;
			CoverPageType type = m_service.Config.IsFileExtention(m_arrPclFiles, sOriginalName)
				? CoverPageType.PCL : m_service.Config.GetPageType(sOriginalName);
			switch(type)
			{
				case CoverPageType.PCL:
					m_parser.ExtractFields(m_parser.ParsePCL(sFile), ref mapFields);
					break;
				case CoverPageType.PDF:
					if(conf.PdfParseOption != ParserProxy.PdfOption.FORM_ONLY)
					{
						m_parser.ParsePDFText(sFile, ref mapFields, conf.PdfParseFirstPage, conf.PdfPassword);
					}
					if(conf.PdfParseOption != ParserProxy.PdfOption.TEXT_ONLY)
					{
						m_parser.ParsePDFForm(sFile, ref mapFields, conf.PdfPassword);
					}
					break;
				case CoverPageType.XML:
					ArrayList listXPaths = conf.XPaths;
					m_parser.ParseXML(sFile, ref mapFields, ref listXPaths);
					break;
				default:
					m_parser.ExtractFields(m_parser.ParseText(sFile), ref mapFields);
					break;
			}
		}
		#endregion

		#region field filter
		private bool MatchesFieldFilter(Hashtable mapFields)
		{
			if(m_FilterType == FieldFilterType.Disable || m_sFilterField == null || m_sFilterField.Length == 0)
			{
				return true;
			}
			string sWanted = m_sFilterFieldValue != null ? m_sFilterFieldValue : "";
			bool bFound = false;
			ArrayList listValues = (ArrayList)mapFields[m_sFilterField];
			if(listValues != null)
			{
				foreach(string sValue in listValues)
				{
					switch(m_FilterType)
					{
						case FieldFilterType.Equal:
						case FieldFilterType.NotEqual:
							bFound |= string.Compare(sValue, sWanted, true) == 0;
							break;
						case FieldFilterType.EqualCaseSensitive:
						case FieldFilterType.NotEqualCaseSensitive:
							bFound |= sValue == sWanted;
							break;
						case FieldFilterType.Contains:
							bFound |= sValue.ToLower().IndexOf(sWanted.ToLower()) >= 0;
							break;
						case FieldFilterType.ContainsCaseSensitive:
							bFound |= sValue.IndexOf(sWanted) >= 0;
							break;
					}
				}
			}
			bool bNot = m_FilterType == FieldFilterType.NotEqual || m_FilterType == FieldFilterType.NotEqualCaseSensitive;
			return bNot ? !bFound : bFound;
		}

		/// <summary>Drops the pending files and moves the originals to the mismatch folder (or deletes them).</summary>
		private void MoveMismatch(IXMEFENPackage pkg)
		{
			ArrayList listNames = pkg.CleanUp();
			foreach(string sName in listNames)
			{
				string sId = GetId(sName);
				string sOriginal = ToOriginalFilename(sName);
				string sHeld = Path.Combine(m_sWatchingPath, sOriginal + "." + sId + HELD_SUFFIX);
				if(File.Exists(sHeld))
				{
					if(m_sFolder != null && m_sFolder.Length > 0)
					{
						Directory.CreateDirectory(m_sFolder);
						string sTarget = Path.Combine(m_sFolder, sOriginal);
						if(File.Exists(sTarget))
						{
							File.Delete(sTarget);
						}
						File.Move(sHeld, sTarget);
					}
					else
					{
						File.Delete(sHeld);
					}
				}
			}
			m_service.Logger.Log(Logger.LogType.LOG_DETAIL, "Field filter mismatch " + pkg.SourceFile + " moved to " + m_sFolder);
		}

		private static string FirstValue(Hashtable mapFields, string sField)
		{
			if(sField == null || sField.Length == 0)
			{
				return null;
			}
			ArrayList listValues = (ArrayList)mapFields[sField];
			return listValues != null && listValues.Count > 0 ? (string)listValues[0] : null;
		}

		private static bool FieldHasValue(Hashtable mapFields, string sField, string sValue)
		{
			string sFound = FirstValue(mapFields, sField);
			return sFound != null && sValue != null && string.Compare(sFound, sValue, true) == 0;
		}
		#endregion

		private class FileNameComparer : IComparer
		{
			public int Compare(object x, object y)
			{
				return string.CompareOrdinal(((FileInfo)x).Name, ((FileInfo)y).Name);
			}
		}
	}
}
