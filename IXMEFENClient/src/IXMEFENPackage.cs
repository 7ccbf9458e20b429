/*
 * Holds one package described by a cover page: its recipients, paper-out accounts, attachments,
 * subject, body and the flags that control how it is sent. PopulatePackageFields takes a field
 * table in which each key maps to an ArrayList of strings. It fills recipients and reply-to,
 * builds the body and subject through buildString, and reports each problem through PackageError.
 * PackageError deletes the package's files through CleanUp, lets the package source rename what it
 * handles, logs the text and mails it through the config. The lists are created on first add, so
 * the get methods return null rather than an empty array when nothing was added.
 */
using System;
using System.Collections;
using System.Text;
using System.IO;
using com.welnotia.config;

namespace com.welnotia.ixmefen
{
    public class IXMEFENPackage
    {
        /// <summary>
        /// Keys of internal fields that ToString leaves out when it dumps the cover page into an
        /// error message.
        /// </summary>
        public static string FIELD_PKGID = "PackageID";
        public static string FIELD_CLIENTIP = "OnsiteClientIP";
        public static string FIELD_FILENAME = "Filename";
        
        /// <summary>
        /// Fixed opening lines of the error text that PackageError builds, placed before the source
        /// file name and the reason.
        /// </summary>
        private static string ERROR_PACKAGE = "An error occured processing the file:\n";
        private static string ERROR_REASON = "The reason is:\n";

		private OnsiteConfig m_cfg = null;
		private IPackageSource m_pkgSrc = null;
    	/// <summary>
    	/// Cover-page field table, set only when PopulatePackageFields receives a non-empty table;
    	/// PackageError prints it and CoverPageFields exposes it.
    	/// </summary>
    	private Hashtable m_hashFields = null;
        /// <summary>
        /// Attachment paths, without duplicates; CleanUp deletes these files and then empties the
        /// list.
        /// </summary>
        private ArrayList m_listAttachments = null;
        /// <summary>
        /// Extra files for CleanUp to delete along with the attachments.
        /// </summary>
        private ArrayList m_listCleanUp = null;
        /// <summary>
        /// Holds FileInfo objects, not paths, and is only read back through DeadAttachments;
        /// CleanUp does not touch it.
        /// </summary>
        private ArrayList m_listDeadAttachments = null;

        private string m_sBody = null;
        private string m_sLocalID = null;
        private string m_sSubject = null;
        private string m_srcFile = null;
		private string m_replyTo = null;
        private string m_sUrl = null;
        private bool m_bSendEnhanced = false;
        private bool m_bTrigger = false;
        private bool m_bRemoveOnError = false;
        private bool m_bSign = false;
        private bool m_bAuthenticate = false;
        /// <summary>
        /// Stays at DateTime.MaxValue until ApplicationDate is set.
        /// </summary>
        private System.DateTime m_datePkg=System.DateTime.MaxValue;

        
        private ArrayList m_listRecipients = null;
		private ArrayList m_listPaperOutAccount = null;

        private Logger m_log = null;

        /// <summary>
        /// Use for trigger packages
        /// </summary>
        public IXMEFENPackage(string sId, OnsiteConfig config)
            : this(sId, null, config, null) {}


        /// <summary>
        /// Reads config.ServiceConf.PathLog at once, so config and its ServiceConf must be
        /// non-null; the debug logger is created with logging turned off.
        /// </summary>
        public IXMEFENPackage (string sId, string sFile, OnsiteConfig config, IPackageSource pkgSrc)
        {
            m_sLocalID = sId;
            m_srcFile = sFile;
            m_cfg = config;
            m_pkgSrc = pkgSrc;
            m_log = new Logger();
            m_log.Prefix="DebugLog";
            m_log.LogDir = m_cfg.ServiceConf.PathLog;
            m_log.EnableLog = false;
            m_bSign = false;
            m_bAuthenticate = false;
            m_datePkg = System.DateTime.MaxValue;
        }

        public void addRecipient(string sRecipient)
        {
            if (m_listRecipients == null)
                m_listRecipients = new ArrayList();
            m_listRecipients.Add(sRecipient);
        }

        public void AddPaperOutAccount(string sPaperOutAccount)
        {
            if (m_listPaperOutAccount == null)
                m_listPaperOutAccount = new ArrayList();
            m_listPaperOutAccount.Add(sPaperOutAccount);
        }

        /// <summary>
        /// Duplicate paths are ignored by string equality, unlike recipients and paper-out
        /// accounts, which keep repeats.
        /// </summary>
        public void addAttachment (string sPath)
        {
            if (m_listAttachments == null)
                m_listAttachments = new ArrayList();

            if(!m_listAttachments.Contains(sPath))
                m_listAttachments.Add(sPath);
        }

        public string[] getRecipients()
        {
            string[] arrRecipients = null;
            if (m_listRecipients != null && m_listRecipients.Count > 0)
            {
                // The array type comes from the first element, which is always a string because
                // addRecipient only adds strings; an empty list gives null, not an empty array.
                arrRecipients = (string[])m_listRecipients.ToArray(m_listRecipients[0].GetType());
            }
            return arrRecipients;
        }

		public string[] getPaperOutAccount()
		{
			string[] arrPaperOutaccounts = null;
			if (m_listPaperOutAccount != null && m_listPaperOutAccount.Count > 0)
			{
				arrPaperOutaccounts = (string[])m_listPaperOutAccount.ToArray(m_listPaperOutAccount[0].GetType());
			}
			return arrPaperOutaccounts;
		}

        public string[] getAttachments()
        {
            string[] arrAttachments = null;
            if (m_listAttachments != null && m_listAttachments.Count > 0)
            {
                arrAttachments = (string[])m_listAttachments.ToArray(m_listAttachments[0].GetType());
            }
            return arrAttachments;
        }
        public bool PopulatePackageFields (Hashtable mapFields, string srcFile, 
                                    ref string[] arrSubjectFields, 
                                    ref string[] arrBodyFields,  string sRecipientField )
        {
            return PopulatePackageFields(mapFields, srcFile, ref arrSubjectFields,true, ref arrBodyFields,true,
                                                sRecipientField, null);
        }



        /// <summary>
        /// Returns true only when recipients came from sRecipientField and both Subject and
        /// MessageBody ended up set. A failure can lead to more than one PackageError call, and
        /// each call logs, cleans up and mails. For example, an empty table reports "No fields
        /// found" and then also reports the missing recipients.
        /// </summary>
        public bool PopulatePackageFields (Hashtable mapFields, string srcFile, 
                                           ref string[] arrSubjectFields, bool bAllowMissingSubject, 
                                           ref string[] arrBodyFields,  bool bAllowMissingBody, 
                                           string sRecipientField, string sReplyToField)
        {
            bool bOk = false;
            bool bRecipientFound = true;
            // An empty table skips every step below, so m_hashFields stays null and the later
            // recipient check fails unless accounts were added earlier.
            if (mapFields.Count > 0)
            {
                m_hashFields = mapFields;
            	
				if (mapFields[sRecipientField] != null)
				{
					// Each field value must be an ArrayList of strings, or the cast and the
					// foreach throw.
					ArrayList list = (ArrayList)mapFields[sRecipientField];
					foreach(string sRecipient in list)
					{
						addRecipient(sRecipient);
					}
				}
                else
                {
                    bRecipientFound = false;
                }

                // Reply-to is only looked at when a field name is given; only the first value is
                // used, and its absence raises a warning in the logs but no error.
                if (sReplyToField != null && sReplyToField.Length > 0)
                {
                    if (mapFields[sReplyToField] != null)
                    {
                        ArrayList replytolist = (ArrayList)mapFields[sReplyToField];
                        if (replytolist.Count > 0)
                        {
                            this.ReplyTo = (string)replytolist[0];
                        }
                    }

                    if (this.ReplyTo == null || this.ReplyTo.Length == 0)
                    {
                        Utility.LogWarning("Missing replyto field in " + srcFile);
                        m_log.Log(Logger.LogType.Warning, "Missing replyto in " + srcFile);
                    }

                }

            	// A configured paper-out account is added on every call, so calling this twice
            	// adds it twice.
            	if (m_cfg.ServiceConf.IXMEFENPaperOutAccount != null && m_cfg.ServiceConf.IXMEFENPaperOutAccount.Length >0)
            	{
            	    AddPaperOutAccount(m_cfg.ServiceConf.IXMEFENPaperOutAccount);
            	}
            	
                // Without the recipient field, the body and subject are never built. The package
                // then fails in the check below, even when a paper-out account lets it past the
                // recipient test.
                if(bRecipientFound)
                {
                    if (arrBodyFields != null && arrBodyFields.Length > 0)
                    {
                        string[] arrMissing = null;
         	            // The body joins fields with newlines and, when only one field is
         	            // configured, leaves out its name.
         	            string builtstr = buildString(ref arrBodyFields, mapFields, out arrMissing, '\n', true);
                    	
                    	// When missing body fields are allowed, the partial text is still used as
                    	// the body; otherwise MessageBody stays null and the final check reports
                    	// it again.
                    	if(!bAllowMissingBody && arrMissing != null)
                            //Package error reports errors and also cleans up the directory
                            PackageError("Missing body fields ", ref arrMissing, null, null ,SmtpMessageType.Error);
                    	else 
                            MessageBody = builtstr;
                     }
                    	
                    else
                        MessageBody = "Body fields not configured";
                        
                    string[] arrMissingSubject = null;
                    // The subject joins name=value pairs with ':'. A null arrSubjectFields gives
                    // an empty subject, not null.
                    string sSubject =  buildString(ref arrSubjectFields, mapFields, out arrMissingSubject, ':', false);
                    if (!bAllowMissingSubject & arrMissingSubject != null )
                        //Package error reports errors and also cleans up the directory
                        PackageError ("Missing subject fields in coverpage", ref arrMissingSubject, null, null, SmtpMessageType.Error);
                    else
                        this.Subject = sSubject;
                }
            }
            else
            {
                m_log.Log(Logger.LogType.Warning, "No fields found " + srcFile);
                PackageError ("No fields found ", null, SmtpMessageType.Error);
            }


            // Needs at least one recipient or paper-out account; failing this sends a Warning-type
            // notification and returns false.
            if ((getRecipients() == null || getRecipients().Length == 0) && (getPaperOutAccount() == null || getPaperOutAccount().Length == 0))
            {
                m_log.Log(Logger.LogType.Warning, "No recipients " + srcFile + " or a paper out account has been set");
                PackageError ("No recipients in coverpage or a paper out account has been set", null, SmtpMessageType.Warning);
            }
            else
            {
                // A body or subject left null by a missing-field error above makes this false and
                // sends a second, Error-type notification.
                bOk = (Subject != null && MessageBody != null  && bRecipientFound);

                if (!bOk)
                    PackageError ("Missing subject or body", null, SmtpMessageType.Error);
            }

            return bOk;
        }


        /// <summary>
        /// Joins the values of the listed fields into one string and collects the names of fields
        /// that are absent or have no values. For example, fields {Name, Id} with Name=[A] and
        /// Id=[1,2] and ':' give "Name=A:Id=1,2". Body mode with the single field Name gives just
        /// "A". arrMissing is null when nothing is missing, and a null field list gives an empty
        /// string.
        /// </summary>
        public static string buildString (ref string[] arrFields, Hashtable tableValues, out string[] arrMissing, char FieldSep, bool bBodyFields)
        {
            StringBuilder sb = new StringBuilder();
            ArrayList arrMissingTemp = new ArrayList();
            if (arrFields != null)
            {
                foreach(string sField in arrFields)
                {   
                    ArrayList arrValues = (ArrayList)tableValues[sField];
                    if (arrValues != null && arrValues.Count > 0)
                    {
                        // The separator goes only between fields that produced output, so missing
                        // fields leave no empty slots.
                        if (sb.Length > 0)
                            sb.Append(FieldSep);
                        
                         //Body section only use values without the name
                         if(!bBodyFields || arrFields.Length > 1)
                         {
                            // Names and values go through Normalize so that a stray separator or
                            // '=' cannot split one pair into two.
                            sb.Append(IXMEFENPackage.Normalize(sField, FieldSep));
                            sb.Append("=");
                         }
                        
                        bool bSep = false;

                        foreach(string sVal in arrValues)
                        {   
                            // Values of one field are joined with commas; commas are not stripped
                            // from values, so they can run together with these.
                            if (bSep)
                                sb.Append(",");
                            sb.Append(IXMEFENPackage.Normalize(sVal, FieldSep));
                            bSep = true;
                        }
                    }
                    else
                        arrMissingTemp.Add(sField);
                }
            }
            if (arrMissingTemp.Count > 0)
                arrMissing = (string[])arrMissingTemp.ToArray(arrMissingTemp[0].GetType());
            else
                arrMissing = null;
            return sb.ToString();
        }

        /// <summary>
        /// Removes every copy of the field separator and of '=' from the string, and returns the
        /// input itself when neither appears. For example, "a=b:c" with ':' becomes "abc". The
        /// output is never longer than the input, so the StringBuilder's maximum capacity of
        /// str.Length is enough.
        /// </summary>
        private static string Normalize (string str, char chFieldSep)
        {
            string normalStr = str;
            char[] chSep = {chFieldSep,'='};
            bool bChange = false;
             foreach(char ch in chSep)
            {
                if (str.IndexOf(ch) >= 0)
                {
                    bChange = true;
                    break;
                }
            }

            if (bChange)
            {
                // strip fields separator characters
                string sep = new string(chSep);
                StringBuilder sb = new StringBuilder(str.Length, str.Length);
                char [] chArray = str.ToCharArray();
                for (int i=0; i<str.Length; i++)
                {
                    if (sep.IndexOf(chArray[i]) < 0)
                        sb.Append(chArray[i]);
                }
                normalStr = sb.ToString();
            }
            return normalStr;
        }

        /// <summary>
        /// Writes each non-internal field as its key, '=', each value followed by a comma, then
        /// ".\n". For example, Name=[A,B] gives "Name=A,B,.\n". Values must be an IList of strings.
        /// </summary>
        public static string ToString (Hashtable tblFields)
        {
            StringBuilder sb = new StringBuilder();
            foreach (DictionaryEntry entry in tblFields)
            {
                // Filter out internal fields
                if (!entry.Key.Equals(IXMEFENPackage.FIELD_PKGID) && 
                    !entry.Key.Equals (IXMEFENPackage.FIELD_CLIENTIP) &&
                    !entry.Key.Equals (IXMEFENPackage.FIELD_FILENAME))
                {
                    sb.Append (entry.Key);
                    sb.Append('=');
                    IList Vals = (IList) entry.Value;
                    foreach (string strVal in Vals)
                    {
                        sb.Append(strVal);
                        sb.Append(',');
                    }
                    sb.Append(".\n");
                }
            }
            return sb.ToString();
        }
      

        // Common error handling code
        public void PackageError(string sMessage, Exception exp, SmtpMessageType type)
        {
            string[] arrMissing = null;
            PackageError(sMessage, ref arrMissing, exp, null, type);
        }

        /// <summary>
        /// Builds the error text, deletes the package's files, logs the text and sends it by SMTP.
        /// File deletion happens before mailing, so the attachments are gone even if sending fails.
        /// MissingFields is only read, never changed.
        /// </summary>
        public void PackageError (string sMessage, ref string[] MissingFields, Exception exp, string sUrl, SmtpMessageType type)
        {
            StringBuilder errMsg = new StringBuilder();
            errMsg.Append(IXMEFENPackage.ERROR_PACKAGE);
            errMsg.Append(SourceFile);
            errMsg.Append("\n\n");
            errMsg.Append(IXMEFENPackage.ERROR_REASON);
            errMsg.Append(sMessage);
            if (MissingFields != null && MissingFields.Length > 0)
            {
                errMsg.Append("\nMissing fields:");
                foreach(string sField in MissingFields)
                {
                    errMsg.Append(sField);
                    // Each missing field is followed by ", ", and the exception message comes
                    // right after the last one with no extra separator.
                    errMsg.Append(", ");
                }
            }
            if (exp != null)
                errMsg.Append(exp.Message);
            errMsg.Append("\n\n");

            ArrayList arrCleanUp = this.CleanUp();
            if (m_pkgSrc != null)
            {
				// The package source gets the names of the deleted files and returns the new names
				// it gave to files; these are listed in the mail.
				ArrayList arrRenamed = m_pkgSrc.CleanUp(arrCleanUp, true);
				if (arrRenamed != null)
				{	
					for(int i =0; i < arrRenamed.Count; i++)
					{
						if (i>0)
							errMsg.Append('\n');
						else
							errMsg.Append("The following files have been renamed to:\n");
						errMsg.Append('\t');
						errMsg.Append(arrRenamed[i]);
					}
				}
			}
            errMsg.Append("\n\n");
            errMsg.Append("Please check the file content and re-submit");
            if (m_hashFields != null && m_hashFields.Count > 0)
            {
                errMsg.Append("\n\n");
                errMsg.Append("Cover page fields below :\n");
                errMsg.Append(IXMEFENPackage.ToString(m_hashFields));
                errMsg.Append("\n\n");
            }
            string sMsg = errMsg.ToString();
           
            // Log the Error
            Utility.LogError(sMsg);
            
            // Only warnings carry the reason in the subject line; errors get the fixed prefix
            // alone.
            string sSubject = "SDX Onsite ";
            if (type ==SmtpMessageType.Warning)
                sSubject += sMessage;
            
 			// and Send the SMTP notification
            string[] sMsgBody = {sMsg};
            // ReplyTo and sUrl are passed straight through, so for trigger packages or when no
            // reply-to field was set, the ReplyTo argument is null.
            m_cfg.SendSMTPMail(sSubject, 
                                             this.ReplyTo,
                                             sUrl,
                                             type,
                                             sMsgBody);
        }

        public void RemoveAttachments()
        {
            if (m_listAttachments != null)
                m_listAttachments.Clear();
        }

        public void AddFileToCleanup (string sFile)
        {
            if (m_listCleanUp == null)
                m_listCleanUp = new ArrayList();
            m_listCleanUp.Add(sFile);
        }


        /// <summary>
        /// Deletes every attachment file and every cleanup file and returns their names without
        /// directories. Both lists are emptied afterwards, so a second call returns an empty list.
        /// Dead attachments are neither deleted nor returned.
        /// </summary>
        public ArrayList CleanUp()
        {
            ArrayList arrFileNames = new ArrayList();
            if (m_listAttachments != null)
            {
                foreach(string sFile in m_listAttachments)
                {
                    FileInfo fi = new FileInfo (sFile);
                    fi.Delete();
                    arrFileNames.Add(fi.Name);
                }
                m_listAttachments.Clear();
            }
            if (m_listCleanUp != null)
            {
                foreach(string sFile in m_listCleanUp)
                {
                    FileInfo fi = new FileInfo (sFile);
                    fi.Delete();
                    arrFileNames.Add(fi.Name);
                }
                m_listCleanUp.Clear();
            }

            return arrFileNames;
        }

        public string MessageBody 
        {
            get 
            {
                return m_sBody;
            }
            set 
            {
                m_sBody = value;
            }
        }
        public string LocalID 
        {
            get 
            {
                return m_sLocalID;
            }
        }

        public string Subject 
        {
            get 
            {
                return m_sSubject;
            }
            set 
            {
                m_sSubject = value;
            }
        }

        /// <summary>
        /// With TriggerIncluded set, one list entry is not counted. For example, a single
        /// attachment gives false when the trigger flag is on and true when it is off.
        /// </summary>
        public bool HasAttachments
        {
            get 
            {
                return  !m_bTrigger && m_listAttachments != null && m_listAttachments.Count > 0
                         || m_bTrigger && m_listAttachments != null && m_listAttachments.Count > 1;
            }
        }
        
        public string SourceFile
        {
            get 
            {
                return m_srcFile;
            }
        }
        /// <summary>
        /// Directory part of the source file, or null when there is no source file, as with trigger
        /// packages.
        /// </summary>
        public string OriginalDirectory
        {
            get
            {
                string sDir = null;
                if (m_srcFile != null && m_srcFile.Length > 0)
                {
                    sDir = System.IO.Path.GetDirectoryName(m_srcFile);
                }
                return sDir;
            }
        }

		public string ReplyTo
		{
			get 
			{
				return m_replyTo;
			}
			set 
			{
				m_replyTo = value;
			}
		}
	
		public string AlternateWS
        {
            get 
            {
                return m_sUrl;
            }
            set 
            {
                m_sUrl = value;
            }
        }
        public bool SendEnhanced
        {
            get 
            {
                return m_bSendEnhanced;
            }
            set 
            {
                m_bSendEnhanced = value;
            }
        }

        public Hashtable CoverPageFields 
        {
            get 
            {
                return m_hashFields;
            }
        }


        public bool TriggerIncluded
        {
            get
            {
            	return m_bTrigger;
            }
            
            set 
            {
            	m_bTrigger = value;
            }
        }
 	
 	    public void AddDeadAttachment(FileInfo file)
 	    {
 	        if (m_listDeadAttachments == null)
 	            m_listDeadAttachments = new ArrayList();
 	        m_listDeadAttachments.Add(file);
 	    }
 	    
 	    public void AddDeadAttachments(FileInfo[] arrfiles)
 	    {
 	        if(m_listDeadAttachments == null)
 	            m_listDeadAttachments = new ArrayList();
 	        m_listDeadAttachments.AddRange(arrfiles);
 	    }
 	    
 	    /// <summary>
 	    /// Unlike the get methods above, this returns an empty array rather than null when nothing
 	    /// was added.
 	    /// </summary>
 	    public FileInfo[] DeadAttachments
 	    {
 	        get 
 	        {
 	            FileInfo[] arrFiles;
                if (m_listDeadAttachments == null)
                    arrFiles = new FileInfo[0];
                else
                    arrFiles = (FileInfo[])m_listDeadAttachments.ToArray(typeof(FileInfo));
               return arrFiles;
            }
        }
 	
 	    public bool NoReQueueOnError
 	    {
 	        get
 	        {
 	            return m_bRemoveOnError;
 	        }
 	        
 	        set 
 	        {
 	            m_bRemoveOnError  = value;
 	        }
 	    }
 	
 	    /// <summary>
 	    /// SendEnhanced forces this to true whatever was set, while the stored value is kept and
 	    /// returns once SendEnhanced is cleared.
 	    /// </summary>
 	    public bool Sign
        {
             get
             {
                 if (this.m_bSendEnhanced)
                    return true;
                else
                    return this.m_bSign;
             }
             
             set
             {
                 m_bSign = value;
             }
        }
        /// <summary>
        /// Follows the same rule as Sign: SendEnhanced overrides the stored value without changing
        /// it.
        /// </summary>
        public bool Authenticate
        {
             get
             {
                 if (this.m_bSendEnhanced)
                     return true;
                 else
                     return m_bAuthenticate;
             }
             
             set
             {
                 m_bAuthenticate = value;
             }
        }
        
        /// <summary>
        /// Reads as DateTime.MaxValue until a caller sets a date.
        /// </summary>
        public System.DateTime ApplicationDate
        {
            get
            {
                return m_datePkg;
            }
            
            set
            {
                m_datePkg = value;
            }
        }
        
 	    
    }
}
