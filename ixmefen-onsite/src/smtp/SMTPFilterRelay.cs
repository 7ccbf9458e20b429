/*
 * Relays a spooled mail straight to its recipients with the LumiSoft SMTP client when relaying is
 * switched on in the SMTP configuration. Subclasses supply the delivery settings through the
 * abstract properties, and SMTPFilterRelayOutbound reads each one from Proxy.Config.SMTPConf.
 * Relay maps the boolean result of Send to handled or reject. The client's error handler bounces a
 * notice to the sender, and the completion handler only writes to the log.
 */
using System.Collections;
using System.IO;
using System.Web.Services.Protocols;
using com.welnotia.ixmefen;
using com.welnotia.config;
using LumiSoft.Net;
using LumiSoft.Net.SMTP;
using LumiSoft.Net.SMTP.Client;

namespace com.welnotia.smtp
{
	/// <summary>
	/// Base filter that relays mail to its recipients over SMTP.
	/// </summary>
	internal abstract class SMTPFilterRelay: SMTPFilter
	{
		internal abstract string SmartHost
		{
			get;
		}

		internal abstract int SmartHostPort
		{
			get;
		}

		internal abstract ArrayList DNS
		{
			get;
		}

		internal abstract bool UseSmartHost
		{
			get;
		}

		internal abstract SMTPOptionTLS TLSOption
		{
			get;
		}

		internal abstract string CertificateStore
		{
			get;
		}

		internal abstract string CertificateStorePassword
		{
			get;
		}

		internal abstract byte[] CertificateThumb
		{
			get;
		}

		internal SMTPFilterRelay(SMTPProxy proxy): base(proxy){}

		/// <summary>
		/// Returns pass without touching the mail when relaying is off. Otherwise it returns
		/// handled when Send reports success and reject when it does not. In both cases it then
		/// deletes the spool file, so a rejected mail cannot be sent again from it.
		/// </summary>
		internal SMTPAction Relay(SMTPMail mail)
		{
			SMTPAction action = SMTPAction.pass;
			// Relay uses To, Cc and Bcc, unlike the IXMEFEN path, so blind copies are delivered too.
			if (Proxy.Config.SMTPConf.Relay) //密送也算
			{
				System.Collections.ArrayList recep = new System.Collections.ArrayList();
				// Set before To, Cc and Bcc are read, so the address lists come back in the
				// parser's normalized form.
				mail.Parser.NormalizeAddresses = true;
				recep.AddRange(mail.Parser.To);
				recep.AddRange(mail.Parser.Cc);
				recep.AddRange(mail.Parser.Bcc);
				string[] recepients = (string[])recep.ToArray(typeof(string));

				// 使用组件发送邮件
				bool sucess = false;
				SMTP_Client smtpClient = new SMTP_Client();
				// Both handlers cast their user data to SMTPMail, and the mail is what is passed
				// as the last argument of Send below.
				smtpClient.Error += new SMTP_Error_EventHandler(SMTPSendError);
				smtpClient.SendJobCompleted += new SMTP_SendJob_EventHandler(SMTPSendComplete);
				
				smtpClient.UseSmartHost = this.UseSmartHost;

				if (this.DNS != null)
				{
					smtpClient.DnsServers = (string[])this.DNS.ToArray(typeof(string));
				}
				if (this.UseSmartHost)
				{
					// A null or empty smart host leaves the client's host and port as they were,
					// even though UseSmartHost stays on.
					if (this.SmartHost != null && this.SmartHost.Length > 0)
					{
						smtpClient.SmartHost = this.SmartHost;
						smtpClient.UseSmartHost = UseSmartHost;
						smtpClient.Port = this.SmartHostPort;
					}
				}

                // The certificate file, password, thumbprint and TLS option are passed on every
                // relay, whatever their values.
                smtpClient.SetSSLCredentials(this.CertificateStore, this.CertificateStorePassword, this.CertificateThumb, this.TLSOption);

				sucess = smtpClient.Send(recepients, mail.Parser.From, mail.MsgFile, mail);

				if(sucess)
					action = SMTPAction.handled;
				else
					action = SMTPAction.reject;

				File.Delete(mail.MsgFile);
			}

			return action;
		}
		
		private void OnRelaySendJobCompleted(object sender, SendJob_EventArgs e)
		{
			//Log job id
			this.Proxy.Log.Log(Logger.LogType.INFO, this.Name + e.JobID);
		}

		private void OnRelayPartOfMessageIsSent(object sender, PartOfMessage_EventArgs e)
		{

		}

		private void OnRelayError(object sender, SMTP_Error e)
		{
			this.Proxy.Log.Log(Logger.LogType.ERROR, this.Name + " Failed to relay " + e.ErrorText);
		}

		/// <summary>
		/// Bounces a WS_FAIL notice to the sender. For an invalid address the notice lists only the
		/// To recipients, not Cc or Bcc, and ends with the client's error text.
		/// </summary>
		private void SMTPSendError(object sender, SMTP_Error err, object objUserData)
		{
			SMTPMail mail = (SMTPMail)objUserData;
			string msg = err.ToString();
			Proxy.Log.Log(Logger.LogType.ERROR, msg);

			System.Text.StringBuilder sbMessage = new System.Text.StringBuilder();
			if(err.ErrorType == SMTP_ErrorType.InvalidEmailAddress)
			{
				sbMessage.Append("Your mail did not reach some or all of the recipients:\n");
				foreach(string s in mail.Parser.To)
				{
					sbMessage.Append(s);
					sbMessage.Append(";");
				}
				sbMessage.Append("\n");
				sbMessage.Append("Check the email address, or contact the recipient directly.\n");
			}
			else
			{
				sbMessage.Append("Your mail did not reach some or all of the recipients:\n");
			}
			sbMessage.Append(msg);

			Proxy.BounceMail(sbMessage.ToString(), null, mail, SmtpMessageType.WS_FAIL);
		}

		/// <summary>
		/// Only writes to the log: defective addresses give an error entry, but no bounce is sent
		/// from here.
		/// </summary>
		private void SMTPSendComplete(object sender, SendJob_EventArgs evt)
		{
			SMTPMail mail = (SMTPMail)evt.UserData;
			if(evt.DeffectiveEmails != null && evt.DeffectiveEmails.Length > 0)
			{
				Proxy.Log.Log(Logger.LogType.ERROR, this.Name + " Relay failed " + evt.ToString());
			}
			else
				Proxy.Log.Log(Logger.LogType.INFO, this.Name + " Relayed message " + evt.ToString());
		}
	}

	/// <summary>
	/// Relay mail send from exchange
	/// </summary>
	internal class SMTPFilterRelayOutbound: SMTPFilterRelay
	{
		internal SMTPFilterRelayOutbound(SMTPProxy proxy):base(proxy){}

		#region Implementation of SMTPFilter
		internal override string Name
		{
			get{return "OutboundRelay";}
		}

		/// <summary>
		/// Checks filter constrains and takes correct action.
		/// </summary>
		/// <param name="mail">Mail to check.</param>
		/// <returns></returns>
		internal override SMTPAction HandleMail(SMTPMail mail)
		{
			SMTPAction action = SMTPAction.pass;
			// Relay checks the same flag again, so with relaying off this returns pass and the
			// spool file is left in place.
			if(Proxy.Config.SMTPConf.Relay)
			{
				action = this.Relay(mail);
			}
				
			return action;
		}
		#endregion

		#region Properties
		/// <summary>
		/// Each property reads Proxy.Config.SMTPConf on every access and keeps no copy of its own.
		/// </summary>
		internal override string SmartHost
		{
			get	{return this.Proxy.Config.SMTPConf.SmartHost;}
		}

		internal override int SmartHostPort
		{
			get	{return this.Proxy.Config.SMTPConf.SmartHostPort;}
		}

		internal override ArrayList DNS
		{
			get	{return Proxy.Config.SMTPConf.DNSServers;}
		}

		internal override bool UseSmartHost
		{
			get	{return this.Proxy.Config.SMTPConf.UseSmartHost;}
		}

		internal override SMTPOptionTLS TLSOption
		{
			get{ return this.Proxy.Config.SMTPConf.ClientTLS; }
		}

		internal override string CertificateStore
		{
			get{ return this.Proxy.Config.SMTPConf.ClientCertFile; }
		}

		internal override string CertificateStorePassword
		{
			get{ return this.Proxy.Config.SMTPConf.ClientCertPass;  }
		}

		internal override byte[] CertificateThumb
		{
			get{ return this.Proxy.Config.SMTPConf.ClientCertThumbPrint; }
		}

		#endregion
	}
}
