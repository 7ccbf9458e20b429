/*
 * Describes one folder watch: the folder to scan, which file extensions to pick up, optional
 * credentials for reaching the folder, an optional web service address, and an optional field
 * filter with a target folder. Filter converts between a semicolon-separated string and the
 * extension array. ValidateWatch checks the settings in a fixed order and impersonates the
 * configured user only while it tests that the folder exists. FromType and ToType map
 * FieldFilterType values to and from the names in ARR_TYPES by array index.
 */
using System;
using System.IO;
using System.Text;

namespace com.welnotia.config
{
	public class WatchConfig
	{
        /// <summary>
        /// The position in this array is used as the FieldFilterType value by FromType and ToType,
        /// so its order must match that enum.
        /// </summary>
        public static string[] ARR_TYPES = { "Disable", "Equal", "EqualCaseSensitive", "NotEqual", "NotEqualCaseSensitive", "Contains", "ContainsCaseSensitive" };
        /// <summary>
        /// Messages in the same order as the seven distinct Valid values, so a Valid result can
        /// index this array; for example, Valid.Invalid selects "Invalid watch".
        /// </summary>
        public static string[] WatchErrors = {"Valid", "Watch path is invalid", "Watch path does not exist", 
                                                  "File filter is invalid", "Webservice is invalid", "Field filter is invalid", "Invalid watch"};
        /// <summary>
        /// The upper-case names are aliases sharing the numeric values of the descriptive ones, so
        /// either spelling compares equal.
        /// </summary>
        public enum Valid { Valid, InvalidPath, PathNotExist, InvalidFilter, InvalidWebservice, InvalidFieldFilter, Invalid,
            OK = Valid, WATCH_OK = Valid, NO_PATH = InvalidPath, NO_SUCH_PATH = PathNotExist, NO_FILTER = InvalidFilter,
            ALT_URL_BAD = InvalidWebservice, NO_FILTER_FIELD = InvalidFieldFilter };
        private bool m_bEnabled;
        private string m_sPath;
        private string[] m_arrFilters;
        private string m_sUsername;
        private string m_sPassword;
        private string m_sAlternateUrl;
        private string m_sFilterField;
        private string m_sFilterFieldValue;
        private string m_sFilterFolder;
        private FieldFilterType m_FilterType;
        private bool m_bEnhanced;
        private string m_sSDXUser;

		public WatchConfig()
		{
		}

        /// <summary>
        /// When true, scan for new files
        /// </summary>
        public bool Enabled
        {
            get { return m_bEnabled; }
            set { m_bEnabled = value; }
        }

        public string[] Filters
        {
            get { return m_arrFilters; }
            set { m_arrFilters = value; }
        }

        /// <summary>
        /// The getter joins the array with semicolons, so { ".txt", ".doc" } gives ".txt;.doc". A
        /// null or empty array gives an empty string.
        /// </summary>
        public string Filter
        {
            get
            {
                string sResult = "";
                if (m_arrFilters != null && m_arrFilters.Length > 0)
                {
                    StringBuilder sbFilter = new StringBuilder();
                    foreach (string sFilter in m_arrFilters)
                    {
                        if (sbFilter.Length > 0)
                            sbFilter.Append(";");
                        sbFilter.Append(sFilter);
                    }
                    sResult = sbFilter.ToString();
                }
                return sResult;
            }
            // Each part is trimmed, lower-cased and cut to start at its first dot when longer than
            // one character. For example, "*.TXT; *.Doc" becomes { ".txt", ".doc" }, "a.b.c"
            // becomes ".b.c", and "readme" is kept whole. Null clears the array. An empty string
            // yields one empty entry, which ValidateWatch still counts as a filter.
            set
            {
                if (value != null)
                {
                    m_arrFilters = value.Split(";".ToCharArray());
                    for (int i = 0; i < m_arrFilters.Length; i++)
                    {
                        m_arrFilters[i] = m_arrFilters[i].Trim().ToLower();
                        int nPos = m_arrFilters[i].IndexOf(".");
                        if ((nPos >= 0) && (m_arrFilters[i].Length > 1))
                        {
                            m_arrFilters[i] = m_arrFilters[i].Substring(nPos);
                        }
                    }
                }
                else
                    m_arrFilters = null;
            }
        }

        public string Path
        {
            get { return m_sPath; }
            set { m_sPath = value; }
        }

        public string Username
        {
            get { return m_sUsername; }
            set { m_sUsername = value; }
        }

        public string Password
        {
            get { return m_sPassword; }
            set { m_sPassword = value; }
        }

        /// <summary>
        /// True when either the user name or the password is non-empty, whereas ValidateWatch
        /// impersonates only when both are.
        /// </summary>
        public bool ConnectAsUser
        {
            get { return ((m_sUsername != null && m_sUsername.Length > 0) || 
                          (m_sPassword != null && m_sPassword.Length > 0)); }
        }
        
        /// <summary>
        /// Builds a one-line summary: the path, then the joined filters, then the alternate URL and
        /// the field filter, each added only when set. The target folder is shown only together
        /// with a field filter.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sbTemp = new StringBuilder();
            sbTemp.Append((m_sPath != null) ? m_sPath : "");
            sbTemp.Append(", ");
            sbTemp.Append(Filter);
            if (m_sAlternateUrl != null && m_sAlternateUrl.Length > 0)
            {
                sbTemp.Append(", Use:");
                sbTemp.Append(m_sAlternateUrl);
            }
            if (m_sFilterField != null && m_sFilterField.Length > 0)
            {
                sbTemp.Append(", Filter:");
                sbTemp.Append(m_sFilterField);
                sbTemp.Append(' ');
                // FromType indexes ARR_TYPES, so m_FilterType must lie within its seven entries.
                sbTemp.Append(FromType(m_FilterType));
                sbTemp.Append(' ');
                sbTemp.Append(m_sFilterFieldValue);
                if (m_sFilterFolder != null && m_sFilterFolder.Length > 0)
                {
                    sbTemp.Append(", Move to ");
                    sbTemp.Append(m_sFilterFolder);
                }
            }
            return sbTemp.ToString();
        }

        /// <summary>
        /// Checks run in order and the first failure is returned: empty path, missing folder, no
        /// filters, an alternate URL that does not parse, then a field filter with only one of name
        /// and value set; otherwise the result is Valid. For example, an existing folder with
        /// filter ".txt", no URL, and field "Subject" with no value gives InvalidFieldFilter.
        /// </summary>
        public Valid ValidateWatch()
        {
            Valid retVal = Valid.Invalid;
            if (m_sPath == null || m_sPath.Length == 0)
                retVal = Valid.InvalidPath;
            else
            {
                Impersonator iUser = null;
                // Impersonation starts only when both user name and password are non-empty. The
                // finally block repeats the same test, so EndImpersonate pairs with
                // BeginImpersonate even if the existence check throws.
                if (m_sUsername != null && m_sPassword != null && 
                    m_sUsername.Length > 0 && m_sPassword.Length > 0)
                {
                    iUser = new Impersonator(m_sUsername, m_sPassword);
                    iUser.BeginImpersonate();
                }
                try
                {
                    DirectoryInfo diInfo = new DirectoryInfo(m_sPath);
                    if (!(diInfo.Exists))
                        retVal = Valid.PathNotExist;
                }
                finally
                {
                    if (m_sUsername != null && m_sPassword != null && 
                        m_sUsername.Length > 0 && m_sPassword.Length > 0)
                    {
                        iUser.EndImpersonate();
                    }
                }
                // At this point retVal is still Invalid unless the folder was missing, so each
                // branch below assigns the final result.
                if (retVal != Valid.PathNotExist)
                {
                    if (m_arrFilters == null || m_arrFilters.Length == 0)
                        retVal = Valid.InvalidFilter;
                    else
                    {
                        if (m_sAlternateUrl != null && m_sAlternateUrl.Length > 0)
                        {
                            try {
                                // Only whether the Uri constructor accepts the text matters. A
                                // relative or malformed address throws and gives
                                // InvalidWebservice.
                                Uri uriAlt = new Uri(m_sAlternateUrl);
                                retVal = Valid.Valid;
                            }
                            catch (Exception) {
                                retVal = Valid.InvalidWebservice;
                            }
                        }
                        // Reached when the URL parsed or no URL is set. A bad URL skips the field
                        // filter check and keeps InvalidWebservice.
                        if ((retVal == Valid.Valid) || 
                            m_sAlternateUrl == null || m_sAlternateUrl.Length == 0)
                        {
                            if ((m_sFilterField != null && m_sFilterField.Length > 0 && (m_sFilterFieldValue == null || m_sFilterFieldValue.Length == 0)) ||
                                ((m_sFilterField == null || m_sFilterField.Length == 0) && (m_sFilterFieldValue != null && m_sFilterFieldValue.Length > 0)))
                                retVal = Valid.InvalidFieldFilter;
                            else
                                retVal = Valid.Valid;
                        }
                    }
                }
            }
            return retVal;
        }

        public string AlternateUrl 
        {
            get { return m_sAlternateUrl; }
            set { m_sAlternateUrl = value; }
        }

        public string FilterField
        {
            get { return m_sFilterField; }
            set { m_sFilterField = value; }
        }

        public string FilterFieldValue
        {
            get { return m_sFilterFieldValue; }
            set { m_sFilterFieldValue = value; }
        }

        public FieldFilterType FilterType
        {
            get { return m_FilterType; }
            set { m_FilterType = value; }
        }

        public string FilterFolder
        {
            get { return m_sFilterFolder; }
            set { m_sFilterFolder = value; }
        }

        public bool SendEnhanced
        {
            get { return m_bEnhanced; }
            set { m_bEnhanced = value; }
        }

        public string SDXUser
        {
            get { return m_sSDXUser; }
            set { m_sSDXUser = value; }
        }

        /// <summary>
        /// A value outside 0 to 6 throws IndexOutOfRangeException.
        /// </summary>
        public static string FromType(FieldFilterType type)
        {
            return ARR_TYPES[(int)type];
        }

        /// <summary>
        /// Names are compared ignoring case, and Disable is returned when nothing matches. For
        /// example, "contains" gives the value at index 5, while an unknown name or null gives
        /// Disable.
        /// </summary>
        public static FieldFilterType ToType(string sType)
        {
            FieldFilterType retVal = FieldFilterType.Disable;
            for(int x=0; x<ARR_TYPES.Length; x++)
            {
                if (string.Compare(ARR_TYPES[x], sType, true) == 0)
                {
                    retVal = (FieldFilterType)x;
                }
            }
            return retVal;
        }
	}
}
