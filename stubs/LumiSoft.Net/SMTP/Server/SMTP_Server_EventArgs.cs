// Stand-in for LumiSoft.Net (not served by any registry): the delegates and event arguments of the
// SMTP server stand-in (SMTP_Server.cs), only the members the SMTP proxy uses.
using System;
using System.IO;

namespace LumiSoft.Net
{
	public delegate void LogEventHandler(object sender, Log_EventArgs e);
	public delegate void ErrorEventHandler(object sender, Error_EventArgs e);
	public delegate void ValidateIPHandler(object sender, ValidateIP_EventArgs e);

	/// <summary>
	/// One line of a session log.
	/// </summary>
	public class Log_EventArgs
	{
		private string m_sText;

		public Log_EventArgs(string sText)
		{
			m_sText = sText;
		}

		public string Text
		{
			get { return m_sText; }
		}
	}

	/// <summary>
	/// An unexpected error inside the server or one of its event handlers.
	/// </summary>
	public class Error_EventArgs
	{
		private Exception m_Exception;

		public Error_EventArgs(Exception x)
		{
			m_Exception = x;
		}

		public Exception Exception
		{
			get { return m_Exception; }
		}
	}

	/// <summary>
	/// A new connection: the handler clears Validated to refuse it.
	/// </summary>
	public class ValidateIP_EventArgs
	{
		private string m_sConnectedIP;
		private bool m_bValidated = true;

		public ValidateIP_EventArgs(string sConnectedIP)
		{
			m_sConnectedIP = sConnectedIP;
		}

		public string ConnectedIP
		{
			get { return m_sConnectedIP; }
		}

		public bool Validated
		{
			get { return m_bValidated; }
			set { m_bValidated = value; }
		}
	}
}

namespace LumiSoft.Net.SMTP.Server
{
	public delegate void ValidateMailFromHandler(object sender, ValidateSender_EventArgs e);
	public delegate void ValidateMailToHandler(object sender, ValidateRecipient_EventArgs e);
	public delegate void ValidateMailboxSize(object sender, ValidateMailboxSize_EventArgs e);
	public delegate void AuthUserEventHandler(object sender, AuthUser_EventArgs e);
	public delegate void NewMailEventHandler(object sender, NewMail_EventArgs e);

	/// <summary>
	/// MAIL FROM: the handler clears Validated to refuse the sender.
	/// </summary>
	public class ValidateSender_EventArgs
	{
		private string m_sMailFrom;
		private bool m_bValidated = true;

		public ValidateSender_EventArgs(string sMailFrom)
		{
			m_sMailFrom = sMailFrom;
		}

		public string MailFrom
		{
			get { return m_sMailFrom; }
		}

		public bool Validated
		{
			get { return m_bValidated; }
			set { m_bValidated = value; }
		}
	}

	/// <summary>
	/// RCPT TO: the handler clears Validated to refuse the recipient.
	/// </summary>
	public class ValidateRecipient_EventArgs
	{
		private string m_sMailTo;
		private bool m_bValidated = true;

		public ValidateRecipient_EventArgs(string sMailTo)
		{
			m_sMailTo = sMailTo;
		}

		public string MailTo
		{
			get { return m_sMailTo; }
		}

		public bool Validated
		{
			get { return m_bValidated; }
			set { m_bValidated = value; }
		}
	}

	/// <summary>
	/// RCPT TO, after the recipient was accepted: the handler clears IsValid when the mailbox is full.
	/// </summary>
	public class ValidateMailboxSize_EventArgs
	{
		private bool m_bIsValid = true;

		public bool IsValid
		{
			get { return m_bIsValid; }
			set { m_bIsValid = value; }
		}
	}

	/// <summary>
	/// AUTH: the handler sets Validated to accept the credentials.
	/// </summary>
	public class AuthUser_EventArgs
	{
		private bool m_bValidated = false;

		public bool Validated
		{
			get { return m_bValidated; }
			set { m_bValidated = value; }
		}
	}

	/// <summary>
	/// A received message, written to TempFile; the file is deleted once the handler returns.
	/// </summary>
	public class NewMail_EventArgs
	{
		private FileInfo m_TempFile;

		public NewMail_EventArgs(FileInfo tempFile)
		{
			m_TempFile = tempFile;
		}

		public FileInfo TempFile
		{
			get { return m_TempFile; }
		}
	}
}
