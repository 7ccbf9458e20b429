namespace com.welnotia.smtp
{
    /// <summary>
    /// Wrapper class for a MimeParser and the filename associated with it.
    /// </summary>
    class SMTPMail
    {
        /// <summary>
        /// Set only by the constructor and never reassigned, so the file name stays paired with the
        /// parser it was given with for the life of this object.
        /// </summary>
        string m_sMsgFile;
        LumiSoft.Net.Mime.MimeParser m_parser;

        /// <summary>
        /// Create one of these with the given parms.
        /// </summary>
        /// <param name="sMsgFile">The sessions filename.</param>
        /// <param name="parser">The (loaded) MimeParser.</param>
        internal SMTPMail(string sMsgFile, LumiSoft.Net.Mime.MimeParser parser)
        {
            // Neither argument is checked, so a null file name or parser is stored as is and
            // returned later by the getters.
            m_sMsgFile = sMsgFile;
            m_parser = parser;
        }
        /// <summary>
        /// Get the message file.
        /// </summary>
        internal string MsgFile
        {
            get
            {
                return m_sMsgFile;
            }
        }
        /// <summary>
        /// Get the parser.
        /// </summary>
        internal LumiSoft.Net.Mime.MimeParser Parser
        {
            get
            {
                return m_parser;
            }
        }
    }
}
