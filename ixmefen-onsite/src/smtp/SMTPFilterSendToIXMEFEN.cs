/*
 * Decides whether a spooled mail goes to the SDX web service as a package. A chosen mail's
 * attachments are compressed to temporary files, read back into memory and submitted through
 * Proxy.WebService.SendPackage with the sender, the To and Cc recipients, the subject and the
 * body. PackageSent checks the returned id and may write a status report. On an error reply it
 * bounces the mail and throws StoreException back into HandleMail's catch. HandleMail turns the
 * outcome into handled, reject, relay or pass, and deletes the spool file only for handled and
 * reject.
 */
using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Web.Services.Protocols;
using com.welnotia.ixmefen;
using com.welnotia.config;
using LumiSoft.Net.Mime;
using LumiSoft.Net.SMTP;

namespace com.welnotia.smtp
{
	/// <summary>
	/// Sends email to IXMEFEN.
	/// </summary>
	internal class SMTPFilterSendToIXMEFEN: SMTPFilter
	{
		/// <summary>
		/// Default ctor.
		/// </summary>
		/// <param name="proxy"></param>
		internal SMTPFilterSendToIXMEFEN(SMTPProxy proxy) : base(proxy){}

		#region Implementation of SMTPFilter
		internal override string Name
		{
			get{return "Send to IXMEFEN";}
		}

		/// <summary>
		/// Checks filter constrains and takes correct action.
		/// </summary>
		/// <param name="mail">Mail to check.</param>
		/// <returns></returns>
		internal override SMTPAction HandleMail(SMTPMail mail)
		{
			SMTPAction action = SMTPAction.pass;

			// If neither the subject option nor the confidential-only option is set, every mail is
			// a candidate. Otherwise the confidential flag is tried first, and the subject prefix
			// is tried only if the flag did not already select the mail.
			bool blnIsIXMEFENMail = false;
			//Determine if this is a mail to be handled by this filter
			if(Proxy.Config.SMTPConf.IXMEFENSubject || Proxy.Config.SMTPConf.IXMEFENConfidentialOnly)
			{
				if (Proxy.Config.SMTPConf.IXMEFENConfidentialOnly)
					blnIsIXMEFENMail = mail.Parser.Confidential;

				if(Proxy.Config.SMTPConf.IXMEFENSubject && !blnIsIXMEFENMail &&
					mail.Parser.Subject != null && Proxy.Config.SMTPConf.IXMEFENSubjectText != null && Proxy.Config.SMTPConf.IXMEFENSubjectText.Length > 0)
				{
					// Case-insensitive prefix match: a configured text of "[SDX]" selects the
					// subject "[sdx] Figures" but not "Re: [SDX] Figures".
					string lwrDeclaredSubject = mail.Parser.Subject.ToLower();
					string lwrConfigSubject = Proxy.Config.SMTPConf.IXMEFENSubjectText.ToLower();

					blnIsIXMEFENMail = lwrDeclaredSubject.StartsWith(lwrConfigSubject);
				}
			}
			else //Check recipients
				blnIsIXMEFENMail = true;

			if(blnIsIXMEFENMail)
			{
				System.Collections.ArrayList recep = new System.Collections.ArrayList();
				mail.Parser.NormalizeAddresses = true;
				recep.AddRange(mail.Parser.To);
				// Bcc is left out here, so blind copies are neither checked against SDX nor
				// included in the package.
				recep.AddRange(mail.Parser.Cc);
									
				string[] recepients = (string[])recep.ToArray(typeof(string));
				Proxy.Log.Log(Logger.LogType.DEBUG, mail.Parser.From + "SendToIXMEFEN Handle Mail " + mail.MsgFile);

				string sUnknownMails;
				if (Proxy.AreIXMEFENRecipients(recepients, mail.Parser.From, out sUnknownMails))
				{
					try
					{
						// Send to IXMEFEN.
						MimeEntry[] attachments = mail.Parser.Attachments;
						string folder = "";
						if (attachments.Length == 0)
						{
							Proxy.Log.Log(Logger.LogType.DEBUG, mail.Parser.From + "SendToIXMEFEN No attachments ");
						}						
						else
						{
							FileInfo fi = new FileInfo(mail.MsgFile);
						
							// the part of the .spool file name before the first dot
							// names the package folder so it does not collide
							// with the .spool content
							string sPath = fi.Name.Substring(0,fi.Name.IndexOf("."));
							// A spool name such as "a1b2.msg.spool" gives a folder "a1b2" next to
							// it. A name with no dot makes Substring throw, and the catch bounces
							// that as a failure.
							string pkgfolder = Path.Combine(fi.DirectoryName,sPath);
							folder = Directory.CreateDirectory(pkgfolder).FullName;
						}

						// With no attachments the folder stays empty, this array has length zero,
						// and both the loop and the folder delete are skipped.
						com.welnotia.ixmefen.IXMEFEN.Attachment[] atts = new com.welnotia.ixmefen.IXMEFEN.Attachment[attachments.Length];
						int i = 0;

						foreach (MimeEntry att in attachments)
						{
							// GetFileName drops any directory part of the attachment name, and the
							// check rejects any path that still resolves outside the package
							// folder. An empty name resolves to the folder itself and is rejected
							// too. The IOException ends in a WS_FAIL bounce.
							string path = Path.GetFullPath(Path.Combine(folder, Path.GetFileName(att.FileName)));
							if (!string.Equals(Path.GetDirectoryName(path), folder, StringComparison.OrdinalIgnoreCase))
								throw new IOException("Invalid attachment file name " + att.FileName);
							
							MemoryStream stream = new MemoryStream(att.Data);

							com.welnotia.ixmefen.IXMEFEN.Attachment a = new com.welnotia.ixmefen.IXMEFEN.Attachment();

							// The compressed file at path is read back whole into content and then
							// deleted, which leaves the folder empty for the non-recursive
							// Directory.Delete below.
							CompressionUtils.CompressStream(stream, path);

							using (FileStream fInput = File.OpenRead(path))
							{
								byte[] buffer = new byte[fInput.Length];
								fInput.Read(buffer, 0, buffer.Length);
								fInput.Close();
								a.content = buffer;
							
								a.contentType = att.ContentType;
								a.compressed = true;

								// IXMEFEN-734 Should not be saving filenames with .gz extension
								a.filename = att.FileName;
								atts[i++] = a;
							}
							File.Delete(path);
						}

						if (folder != null && folder.Length > 0)
							Directory.Delete(folder);

						{
							String pkgId = Proxy.WebService.SendPackage(mail.Parser.From, 
								recepients, 
								mail.Parser.Subject, true,
								mail.Parser.BodyText, 
								atts,
								null);

							this.PackageSent(mail, pkgId);

							action = SMTPAction.handled;
						}
					}
					catch(Exception ex)
					{
						// Every failure, a delay included, ends as reject, so the spool file is
						// deleted below after the bounce.
						action = SMTPAction.reject;
			
						this.Proxy.Log.Log(Logger.LogType.ERROR, ex.ToString());

						// Address, network and SOAP errors are treated as temporary and bounced as
						// a delay; all other errors are bounced as a failure, except an error reply
						// that PackageSent has already bounced.
						if (ex is System.UriFormatException ||
							ex is WebException ||
							ex is SoapException)
						{
							//Queue mail for resending
							Proxy.BounceMail("Delay forwarding to SDX ", ex, mail, SmtpMessageType.WS_DELAY);
						}
						else if (!(ex is StoreException))
						{
							Proxy.BounceMail("Failed to send to SDX ", ex, mail, SmtpMessageType.WS_FAIL);
						}
					}
				}
	
				//IXMEFEN-3299
				//Send a mail to mailbox saying that recepients are unknown
				else if (Proxy.Config.SMTPConf.IXMEFENConfidentialOnly)
				{
					action = SMTPAction.reject;
					Proxy.BounceMail("Unknown recipents in smtp (confidential) msg: " + sUnknownMails, null, mail, SmtpMessageType.IS_NOT_IXMEFEN_USER);
				}
				else if(this.Proxy.Service.Config.SMTPConf.Relay)
				{
					// Only reject and handled delete the spool file, so here it stays in place for
					// relaying.
					action = SMTPAction.relay;
				}
				else
				{
					action = SMTPAction.reject;
					Proxy.BounceMail("Unknown recipents in smtp msg: " + sUnknownMails, null, mail, SmtpMessageType.IS_NOT_IXMEFEN_USER);
				}

				if (action == SMTPAction.reject || action == SMTPAction.handled)
				{
					File.Delete(mail.MsgFile);
				}
			}
			return action;
		}
		#endregion

		/// <summary>
		/// An id that starts with WS_RESULT_ERROR, compared after upper-casing, counts as a failed
		/// send. sStatusFile stays WS_RESULT_OK unless package reports are enabled, which raises
		/// the package count and creates a basic or extended RECEIVED status file.
		/// </summary>
		private void PackageSent(SMTPMail mail, string sPkgId)
		{
			string sStatusFile = Constants.WS_RESULT_OK;

			Proxy.Log.Log(Logger.LogType.DEBUG, "Message transmitted " + sPkgId);

			if (sPkgId.ToUpper().StartsWith(Constants.WS_RESULT_ERROR))
			{
				// bounce the message
				Proxy.Log.Log(Logger.LogType.ERROR, "Failed to send message " + mail.Parser.From
					+ ", " + mail.Parser.Subject + ", service " + this.Proxy.WebService.Url);

				Proxy.BounceMail("Error sending to SDX " + sPkgId, null, mail, SmtpMessageType.WS_FAIL);

				throw new LumiSoft.Net.SMTP.StoreException(sPkgId);
			}


			if(this.Proxy.Config.ServiceConf.EnablePackageReports)
			{
				// SCHEDULE:0054 Create record file/status file
				Proxy.Service.Counts.IncPackageCount();
				if(!this.Proxy.Config.ServiceConf.EnableEnhancedStatus)
				{
					sStatusFile = Proxy.Service.CreatePackageStatusFile(IXMEFENOnsiteService.PackageReportType.RECEIVED,
						sPkgId,
						Proxy.WebService);
				}
				else
				{
					sStatusFile = Proxy.Service.CreateExtendedPackageStatusFile(IXMEFENOnsiteService.PackageReportType.RECEIVED,
						sPkgId,
						Proxy.WebService);
				}
			}

			// A status error bounces a WS_FAIL notice but throws nothing, so HandleMail still
			// returns handled. This prefix test is case-sensitive.
			if (sStatusFile.StartsWith(Constants.WS_RESULT_ERROR))
			{
				// bounce the message
				Proxy.Log.Log(Logger.LogType.DEBUG,
					"Message sent, error getting status file " + mail.Parser.From
					+ ", " + mail.Parser.Subject + ", service " + Proxy.WebService.Url);

				Proxy.BounceMail("Error getting status: " + sStatusFile, null, mail, SmtpMessageType.WS_FAIL);
			}
			else
				Utility.Log("SMTP Proxied " + mail.Parser.Subject
					+ " from " + mail.Parser.From + ", service " + Proxy.WebService.Url);

			File.Delete(mail.MsgFile);

		}
	}
}
