namespace com.welnotia.smtp
{
    internal abstract class SMTPFilter : object
    {
        private SMTPProxy m_proxy = null;

        /// <summary>
        /// Each subclass decides, for each message, the action to take.
        /// </summary>
        internal abstract SMTPAction HandleMail(SMTPMail mail);

        internal abstract string Name
        {
            get;
        }
        
        /// <summary>
        /// Constructor to setup the filter to send email 
        /// </summary>
        /// <param name="proxy"></param>
        internal SMTPFilter(SMTPProxy proxy)
        {
            // The proxy is stored as given, with no null check, so Proxy returns null if null was
            // passed.
            m_proxy = proxy;
        }

        /// <summary>
        /// The object to which to send the email itself
        /// </summary>
        protected SMTPProxy Proxy
        {
            get
            {
                return m_proxy;
            }
        }
    }
}
