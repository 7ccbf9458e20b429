using System;
using System.ComponentModel;
using System.IO;

namespace com.welnotia.ixmefen
{
	/// <summary>
	/// File logger of the onsite parts: appends timestamped lines to LogDir\Prefix-yyyyMMdd.log
	/// while EnableLog is set. One lock for all instances, as several loggers may share a folder.
	/// </summary>
	public class Logger : Component
	{
		public enum LogType
		{
			LOG_DETAIL,
			INFO_SIMPLE,
			LOG_ERROR,
			General,
			Debug,
			DEBUG,
			Alarm,
			INFO,
			Info,
			ERROR,
			Error,
			Warning
		}

		private static object s_lock = new object();
		private bool m_bEnableLog;
		private string m_sPrefix = "";
		private string m_sLogDir = "";

		public Logger()
		{
		}

		public Logger(IContainer container)
		{
			container.Add(this);
		}

		public bool EnableLog
		{
			get { return m_bEnableLog; }
			set { m_bEnableLog = value; }
		}

		public string Prefix
		{
			get { return m_sPrefix; }
			set { m_sPrefix = value; }
		}

		public string LogDir
		{
			get { return m_sLogDir; }
			set { m_sLogDir = value; }
		}

		public void Log(LogType type, string sText)
		{
			if( !m_bEnableLog )
				return;
			DateTime now = DateTime.Now;
			string sFile = Path.Combine(m_sLogDir == null ? "" : m_sLogDir, m_sPrefix + now.ToString("yyyyMMdd") + ".log");
			lock( s_lock )
			{
				try
				{
					File.AppendAllText(sFile, now.ToString("yyyy-MM-dd HH:mm:ss.fff") + "\t" + type + "\t" + sText + Environment.NewLine);
				}
				catch( Exception )
				{
				}
			}
		}
	}
}
