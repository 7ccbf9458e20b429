namespace com.welnotia.smtp
{
    internal class SMTPSendDomainsToIXMEFEN : SMTPFilter
    {
        internal SMTPSendDomainsToIXMEFEN(SMTPProxy proxy)
            : base(proxy)
        {
        }

        #region SMTPFilter Members

        /// <summary>
        /// Return the name of the filter (used for display purposes)
        /// </summary>
        internal override string Name
        {
            // This fixed text is the display name for this filter.
            get { return "Send Domain to IXMEFEN"; }
        }

        /// <summary>
        /// Examine the contents of the SMTPMail obejct and return the appropriate action
        /// </summary>
        /// <param name="mail"></param>
        /// <returns></returns>
        internal override SMTPAction HandleMail(SMTPMail mail)
        {
            // Every message gets SMTPAction.pass regardless of its content, and nothing in this
            // method reports a domain.
            return SMTPAction.pass;
        }
        #endregion
    }
}
