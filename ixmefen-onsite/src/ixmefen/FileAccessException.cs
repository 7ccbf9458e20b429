using System;
using System.IO;

namespace com.welnotia.ixmefen
{
	/// <summary>Exception if a file operation fails.</summary>
	public class FileAccessException: Exception
	{
		/// <summary>
		/// Kind of failure; decides which of PendingFile or PendingLockFile is meaningful.
		/// </summary>
		public enum AccessError
		{
			READONLY =0,
			LOCKED = 1
		}

		private string m_sFile;
		private FileInfo m_fInfoPendingLockFile;
		private string m_sPending;
		private AccessError m_error;
		
		/// <summary> Constructs FileAccessException.
		/// </summary>
		/// <param name="sFile">Filename of the failed op.</param>
		/// <param name="exp">The exception if any.</param>
		/// <param name="sMsg">Message to dysplay.</param>
		/// <param name="error">The error type.</param>
		/// <param name="sPending">Filename of the pending file if read-only.</param>
		/// <param name="fInfoPendingLockFile">Pending info file if LOCKED.</param>
		public FileAccessException(string sFile,
			Exception exp,
			string sMsg,
			FileInfo fInfoPendingLockFile,
			AccessError error,
			string sPending): base(sMsg, exp)
		{
			this.m_sFile = sFile;
			this.m_fInfoPendingLockFile = fInfoPendingLockFile;
			this.m_error = error;
			this.m_sPending = sPending;
		}

		/// <summary>Filename of op.</summary>
		public string FilePath
		{
			get{return this.m_sFile;}
		}

		/// <summary>Pending lock file, if locked.</summary>
		public FileInfo PendingLockFile
		{
			get{ return this.m_fInfoPendingLockFile; }
		}

		/// <summary>Pending file path, if read-only.</summary>
		public string PendingFile
		{
			get{ return this.m_sPending; }
		}

		/// <summary>Read-only or locked.</summary>
		public AccessError Error
		{
			get{ return this.m_error; }
		}
	}
}
