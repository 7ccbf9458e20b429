using System;
using System.Xml;
using System.Web.Services;
using com.welnotia.ixmefen;
using com.welnotia.ixmefen.IXMEFEN;

namespace com.welnotia.ixmefen
{
	/// <summary>
	/// Summary description for IXMEFENServiceWrapper.
	/// </summary>
	public class IXMEFENServiceWrapper:WebServiceWrapper
	{
		/// <summary>
		/// The proxy is created once in the constructor and reused for every call, so property
		/// changes such as Timeout persist across calls.
		/// </summary>
		private IXMEFENService m_WebService;
		/// <summary>
		/// The credentials are handed to the base class and read back through User, Password and
		/// EncodedPassword on every service call.
		/// </summary>
		public IXMEFENServiceWrapper(string sUser,string sPass,bool bEncodedPass):
			base(sUser,sPass,bEncodedPass)
		{
			m_WebService=new IXMEFENService();
		}
		/// <summary>
		/// This property returns the same proxy instance the methods call directly, so the base
		/// class and the methods configure one shared object.
		/// </summary>
		public override System.Web.Services.Protocols.SoapHttpClientProtocol WebService
		{
			get{ return m_WebService; }
		}
		public string GetExtendedPackageStatus(string sPkgId)
		{
			string sRet=m_WebService.getExtendedPackageStatus(User,Password,EncodedPassword, sPkgId);
			// The first check passes true and may ask for a retry. The single retry is then
			// checked with false, so no call is ever sent more than twice.
			if(KnownTempError(sRet,true))
			{
				sRet=m_WebService.getExtendedPackageStatus(User,Password,EncodedPassword, sPkgId);
				KnownTempError(sRet,false);
			}
			return sRet;
		}
		/// <summary>
		/// Same as calling GetExtendedPackageStatus except that if 
		/// the status of the package is RETRIEVED, this service 
		/// method will also return five (5) audit trail entries 
		/// containing details about the retrieval of the message
		/// (and its attachments).
		/// </summary>
		/// <param name="sPkgId">IxmeFen Id of the package</param>
		/// <returns>XML</returns>
		public string GetExtendedPackageStatusEx(string sPkgId)
		{
			string sRet=m_WebService.getExtendedPackageStatusEx(User,Password,EncodedPassword, sPkgId,true);
			if(KnownTempError(sRet,true))
			{
				sRet=m_WebService.getExtendedPackageStatusEx(User,Password,EncodedPassword, sPkgId,true);
				KnownTempError(sRet,false);
			}
			return sRet;
		}
		/// <summary>
		/// Checks the validity of the sUser parameter for use as the 
		/// "To:" address in the sendPackage service call.
		/// 
		/// If the value is an integer, it is checked for its presence in the 
		/// configured domain(s).If the user is not found, it is considered 
		/// as an invalid user.
		/// 
		/// If the value is a valid e-mail address format, it is checked for 
		/// its presence in the configured domain(s). If the user is not found, 
		/// it is considered as an outsider.
		/// 
		/// If the value is a string with the "paperout:" prefix, it is a non-welnoTia 
		/// printout recipient and is treated as a registered user candidate.
		/// If the value is an mobile phone number beginning which prefix sms:, 'IsRegisteredUser' will check the validity of the number
		/// </summary>
		/// <param name="sUser">String</param>
		/// <returns>XML</returns>
		public string IsRegisteredUser(string sUser)
		{
			string sRet=m_WebService.isRegisteredUser(User,Password,EncodedPassword, sUser);
			if(KnownTempError(sRet,true))
			{
				sRet=m_WebService.isRegisteredUser(User,Password,EncodedPassword, sUser);
				KnownTempError(sRet,false);
			}
			return sRet;
		}
		/// <summary>
		/// Gets a list of tracking IDs (package IDs) of either packages sent or received
		/// by the authenticated user. Used together with getPackageStatus service call 
		/// to refresh the client's current view of the status of these packages sent 
		/// or received on the server.
		/// </summary>
		/// <param name="sType">SENT or RCVD parameter</param>
		/// <returns>XML (IdList element)</returns>
		public string GetPackageTrackingIds(string sType)
		{
			string sRet=m_WebService.getPackageTrackingIds(User,Password,EncodedPassword, sType);
			if(KnownTempError(sRet,true))
			{
				sRet=m_WebService.getPackageTrackingIds(User,Password,EncodedPassword, sType);
				KnownTempError(sRet,false);
			}
			return sRet;
		}
		/// <summary>
		/// Same as areRegisteredUsers except that an optional classification identifier 
		/// (for external composition only) for each recipient can also be specified.
		/// </summary>
		/// <param name="arrUsers">An array of Strings</param>
		/// <param name="sCreatedBy">Username of package creator.</param>
		/// <returns>XML, where cc="#" attribute is the classification ID</returns>
		public string AreRegisteredUsersEx(string[] arrUsers,string sCreatedBy, string [] arrPaperOutAccount)
		{
			string sRet="";
			// A null arrUsers means the paperout accounts are checked in its place. The retry
			// below makes the same choice.
			if (arrUsers == null)
			{
				sRet=m_WebService.areRegisteredUsersEx(User,Password,EncodedPassword, arrPaperOutAccount, sCreatedBy);
			}
			else
			{
				sRet=m_WebService.areRegisteredUsersEx(User,Password,EncodedPassword, arrUsers, sCreatedBy);
			}
			if(KnownTempError(sRet,true))
			{
				if (arrUsers == null)
				{
					sRet=m_WebService.areRegisteredUsersEx(User,Password,EncodedPassword, arrPaperOutAccount, sCreatedBy);
				}
				else
				{
					sRet=m_WebService.areRegisteredUsersEx(User,Password,EncodedPassword, arrUsers, sCreatedBy);
				}
				KnownTempError(sRet,false);
			}
			return sRet;
		}
		/// <summary>
		/// Same as isRegisteredUser but checks for multiple recipients instead of 
		/// a single one.
		/// </summary>
		/// <param name="arrUsers">An array of Strings</param>
		/// <returns>XML</returns>
		public string AreRegisteredUsers(string[] arrUsers)
		{
			string sRet=m_WebService.areRegisteredUsers(User,Password,EncodedPassword, arrUsers);
			if(KnownTempError(sRet,true))
			{
				sRet=m_WebService.areRegisteredUsers(User,Password,EncodedPassword, arrUsers);
				KnownTempError(sRet,false);
			}
			return sRet;
		}
		/// <summary>
		/// This version forwards raw fields to sendPackage and returns the reply as it comes, with
		/// no XML unwrapping.
		/// </summary>
		public string SendPackage(string sReplyTo, string[] arrRecipients,string sSubject,bool bSubjectMeta,string sBody, Attachment[] arrWSAttachments, Settings settings)
		{
			string sRet=m_WebService.sendPackage(User, Password, EncodedPassword,
				sReplyTo, arrRecipients, sSubject, bSubjectMeta, sBody, arrWSAttachments, settings);
			if(KnownTempError(sRet,true))
			{
				sRet=m_WebService.sendPackage(User,Password,EncodedPassword,
					sReplyTo,arrRecipients,sSubject,bSubjectMeta,sBody,arrWSAttachments, settings);
				KnownTempError(sRet,false);
			}
			return sRet;
		}

		/// <summary>
		/// Creates and sends a IxmeFen MESSAGE package.
		/// </summary>
		/// <param name="package">IXMEFENPackage object instance.</param>
		/// <param name="arrRecipients">An array of e-mail addresses or welnoTia user IDs, or NULL to send to arrPaperOutAccount.</param>
		/// <param name="bSubjectMeta">Package attribute which indicates that the welnoTia complete 
		/// IxmeFen package subject filtering mechanism is to be invoked.</param>
		/// <param name="arrWSAttachments">Optional array of Attachment objects.</param>
		/// <param name="settings">Settings object instance.</param>
		/// <param name="arrPaperOutAccount">NULL, or an array of strings containing URLs of the format paperout:<subscriber-id>.</param>
		/// <param name="bUseInfiniteTimer">Set to TRUE if the Timeout property of the Web service should be set to wait indefinitely for a response. This setting is useful if sending large amounts of data or if the sending of the package repeatedly times out.</param>
		/// <returns>XML</returns>
		public string SendPackage(IXMEFENPackage package, string[] arrRecipients, bool bSubjectMeta, Attachment[] arrWSAttachments, Settings settings, string[] arrPaperOutAccount, bool bUseInfiniteTimer)
		{
			// The timeout is changed on the shared m_WebService and never put back, so later calls
			// through this wrapper also wait without limit.
			if (bUseInfiniteTimer)
			{
				// Must disable timeout. Seems to be a problem with serialization of large SOAP data sets
				m_WebService.Timeout = System.Threading.Timeout.Infinite;
			}

			string sRet;

			// DateTime.MaxValue means no application date was set, so sendPackageEx2 is used. Any
			// other date goes through sendPackageEx3 after conversion to UTC.
			if (package.ApplicationDate == DateTime.MaxValue)
			{
				// A null recipient list sends to arrPaperOutAccount. The same choice is made again
				// for the retry.
				if (arrRecipients == null)
				{
					sRet = m_WebService.sendPackageEx2(User, Password, EncodedPassword,
						package.ReplyTo, arrPaperOutAccount, package.Subject, bSubjectMeta, package.MessageBody, arrWSAttachments, settings, package.Authenticate, package.Sign);
				}
				else
				{
					sRet = m_WebService.sendPackageEx2(User,Password,EncodedPassword,
						package.ReplyTo, arrRecipients, package.Subject, bSubjectMeta, package.MessageBody, arrWSAttachments, settings, package.Authenticate, package.Sign);
				}
				if(KnownTempError(sRet,true))
				{
					if (arrRecipients == null)
					{
						sRet = m_WebService.sendPackageEx2(User, Password, EncodedPassword,
							package.ReplyTo, arrPaperOutAccount, package.Subject, bSubjectMeta, package.MessageBody, arrWSAttachments, settings, package.Authenticate, package.Sign);
					}
					else
					{
						sRet = m_WebService.sendPackageEx2(User,Password,EncodedPassword,
							package.ReplyTo, arrRecipients, package.Subject, bSubjectMeta, package.MessageBody, arrWSAttachments, settings, package.Authenticate, package.Sign);
					}
				}
			}
			else
			{
				if (arrRecipients == null)
				{
					sRet = m_WebService.sendPackageEx3(User, Password, EncodedPassword,
						package.ReplyTo, arrPaperOutAccount, package.Subject, bSubjectMeta, package.MessageBody, arrWSAttachments, settings, package.Authenticate, package.Sign, package.ApplicationDate.ToUniversalTime());
				}
				else
				{
					sRet = m_WebService.sendPackageEx3(User, Password, EncodedPassword,
						package.ReplyTo, arrRecipients, package.Subject, bSubjectMeta, package.MessageBody, arrWSAttachments, settings, package.Authenticate, package.Sign, package.ApplicationDate.ToUniversalTime());
				}
				if(KnownTempError(sRet,true))
				{
					if (arrRecipients == null)
					{
						sRet = m_WebService.sendPackageEx3(User, Password, EncodedPassword,
							package.ReplyTo, arrPaperOutAccount, package.Subject, bSubjectMeta, package.MessageBody, arrWSAttachments, settings, package.Authenticate, package.Sign, package.ApplicationDate.ToUniversalTime());
					}
					else
					{
						sRet = m_WebService.sendPackageEx3(User, Password, EncodedPassword,
							package.ReplyTo, arrRecipients, package.Subject, bSubjectMeta, package.MessageBody, arrWSAttachments, settings, package.Authenticate, package.Sign, package.ApplicationDate.ToUniversalTime());
					}
				}

				// The Ex3 reply can be an XML fragment instead of a plain id, so on success only
				// the text of its first node is returned to keep callers that expect the bare
				// value working. Example: a reply of <id>123</id> returns "123". The Ex2 branch
				// returns the reply unchanged.
				if(!sRet.ToUpper().StartsWith("ERROR"))
				{
					// sRet could be a structured XML document and not simply an integer.
					// The following is therefore required for backwards compatability.
					XmlDocument xmlDoc = new XmlDocument();
					XmlDocumentFragment xmlDocFragment = xmlDoc.CreateDocumentFragment();
					xmlDocFragment.InnerXml = sRet;
					sRet = xmlDocFragment.FirstChild.InnerText;
				}
			}
			// Both branches go through this final check with false, so a temporary error that
			// remains after the retry is handled the same way as in the other methods.
			KnownTempError(sRet,false);

			return sRet;
		}
	}
}
