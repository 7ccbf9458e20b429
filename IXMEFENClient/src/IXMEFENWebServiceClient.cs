using System;
using System.Net;
using System.IO;
using System.Web.Services.Protocols;
using com.welnotia.ixmefen.IXMEFEN;
using com.welnotia.config;

namespace com.welnotia.ixmefen
{
	/// <summary>
	/// One proxy instance is shared by all calls, so Cancel aborts whatever request that proxy is
	/// running.
	/// </summary>
	public class IXMEFENWebServiceClient
	{
		OnsiteConfig m_cfg;
		IXMEFENService m_wsIXMEFENService;
		bool m_bSending;

		public IXMEFENWebServiceClient(OnsiteConfig cfg)
		{
			m_cfg = cfg;
			m_wsIXMEFENService = new IXMEFENService();
		}

		/// <summary>
		/// Returns "Unknown error" when the send was started; any text beginning "Error:" means
		/// nothing was sent. Completion is reported only through CallBack, with package as its
		/// state.
		/// </summary>
		public string SendPackage(IXMEFENPackage package, System.AsyncCallback CallBack)
		{
			string retval = "Unknown error";
			bool compress = true;

			// check that the package does not contain errors
			string[] recipients = package.getRecipients();
			string[] attachments = package.getAttachments();

			// An empty recipients array still passes this check; only null fails it.
			if(recipients != null && package.Subject != null)
			{
				if(attachments != null || package.MessageBody != null)
				{
					try
					{
						// May not need this because did it to create proxy
						m_wsIXMEFENService.Url = m_cfg.ServiceConf.IXMEFENWebservice;

						//first check that the recipients are registered users
						string user;
						user = m_wsIXMEFENService.areRegisteredUsers(
							m_cfg.ServiceConf.IXMEFENUser, 
							m_cfg.ServiceConf.IXMEFENPassword,
							true /* encoded */,
							recipients );

						// Any reply not starting with "YES" is treated as the offending recipient
						// and put in the error text.
						if(user.StartsWith("YES"))
						{
							// A null attachments list gives a zero-length array, so the loop is
							// skipped and i == 0 lets a message-only package be sent.
							Attachment[] attachmentsForSend = new Attachment[(attachments!=null)?attachments.Length:0];
							int i;
							for(i = 0; i < attachmentsForSend.Length; i++)
							{
								if(File.Exists(attachments[i]))
								{
									try
									{
										attachmentsForSend[i] = new Attachment();
										string fpath = attachments[i];
										if(compress)
										{
											// compress file to same name + .zip
											fpath =attachments[i] + ".zip";
											// The zip sits beside the source as name + ".zip", so
											// an existing file of that name is in the way and the
											// folder must be writable.
											CompressionUtils.CompressFile(attachments[i], fpath);
										}
										byte[] myFileData;
										using(FileStream myFile = File.OpenRead(fpath))
										{
											myFileData = new byte[myFile.Length];
											// A single Read is assumed to fill the whole buffer; the
											// length comes from the stream before reading.
											myFile.Read(myFileData, 0, myFileData.Length);
											myFile.Close();
										}
										attachmentsForSend[i].content = myFileData;
										attachmentsForSend[i].contentType = "unknown";
										FileInfo myFileInfo = new FileInfo(attachments[i]);
										// The name sent is the original file's, not the .zip, and
										// the compressed flag tells the server to unzip it.
										attachmentsForSend[i].filename = myFileInfo.Name;		// filename without path
										attachmentsForSend[i].compressed = compress;		// file is zipped
										if(compress)
										{
											// The zip is deleted only on success; after an
											// IOException a leftover .zip may remain.
											File.Delete(fpath);
										}
									}
									catch(IOException e)
									{
										retval = "Error: Failed compressing files " + e.Message;
										break;	// exit loop
									}
								}
								else
								{
									retval = "Error: File does not exist" + attachments[i];
									break;	// exit loop
								}
							}

							// if no files have problems send the package
							if(i == attachmentsForSend.Length)
							{
								// Set before BeginsendPackage, whose callback may run EndSend and
								// clear it before the call returns.
								m_bSending = true;
								m_wsIXMEFENService.BeginsendPackage(
									m_cfg.ServiceConf.IXMEFENUser, 
									m_cfg.ServiceConf.IXMEFENPassword,
									true,	/* encoded */
									null,	/* fromAddress = use users from from user and password */
									recipients,
									package.Subject,
									true,	/* true = do not encode header */
									package.MessageBody,
									attachmentsForSend,
									null,	/*  uploadId  not sure what this is */
									CallBack,
									package
									);
							}
						}
						else
						{
							retval = "Error: Recipient " + user;
						}
					}
					catch(System.UriFormatException e)
					{
						retval = "Error: Invalid URL:\n" +  m_cfg.ServiceConf.IXMEFENWebservice + "\n" + e.Message;
					}
					catch(SoapException e)
					{
						retval = "Error: Invalid URL:\n" +  m_cfg.ServiceConf.IXMEFENWebservice + "\n" + e.Message;
					}
					catch(WebException e)
					{
						retval = "Error: Invalid URL:\n" +  m_cfg.ServiceConf.IXMEFENWebservice + "\n" + e.Message;
					}
				}
				else
				{
					retval = "Error: Need at least 1 recipient a subject and a message or attachment";
				}
			}
			else
			{
				retval = "Error: Need at least 1 recipient a subject and a message or attachment";
			}


			return retval;
		}

		public string EndSend(IAsyncResult result)
		{
			// EndSend must be called from the callback with its IAsyncResult; it clears the flag
			// first, so the flag is cleared even if EndsendPackage throws.
			m_bSending = false;
			return	m_wsIXMEFENService.EndsendPackage (result);
		}


		// only cancel if we are sending
		public void Cancel()
		{
			if(m_bSending)
			{
				// if we are sending then cancel it 
				m_bSending = false;
				m_wsIXMEFENService.Abort();
			}
		}


		public string Login(string sUser, string sPassword, bool bEncodedPass)
		{
			try
			{
				// May not need this because did it to create proxy
				m_wsIXMEFENService.Url = m_cfg.ServiceConf.IXMEFENWebservice;
				// The user is checked against their own name, so the reply is the server's verdict
				// on that login.
				return	m_wsIXMEFENService.isRegisteredUser(sUser, sPassword, bEncodedPass, sUser);
			}
			catch(System.UriFormatException e)
			{
				return  "Error: Invalid URL:\n" +  m_cfg.ServiceConf.IXMEFENWebservice + "\n" + e.Message;
			}
			catch(SoapException e)
			{
				return  "Error: Invalid URL:\n" +  m_cfg.ServiceConf.IXMEFENWebservice + "\n" + e.Message;
			}
			catch(WebException e)
			{
				return  "Error: Invalid URL:\n" +  m_cfg.ServiceConf.IXMEFENWebservice + "\n" + e.Message;
			}
		}
	}
}
