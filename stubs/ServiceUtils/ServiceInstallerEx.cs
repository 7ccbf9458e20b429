// Stand-in for the outside library Lormedex.ServiceUtils (not served by any registry): a ServiceInstaller with
// SCM recovery options. Only the members the project calls. There is no Windows SCM here and Mono's
// ServiceInstaller records nothing, so Install writes what the SCM would keep for the service under
// HKLM\SYSTEM\CurrentControlSet\Services\<ServiceName> (ImagePath, DisplayName, Start and the
// FailureActions value in the SERVICE_FAILURE_ACTIONS layout) and GetRecoveryOptions reads it back.
using System;
using System.Collections;
using System.Configuration.Install;
using System.IO;
using System.ServiceProcess;
using Microsoft.Win32;

namespace Lormedex.ServiceUtils
{
	/// <summary>SC_ACTION_TYPE values.</summary>
	public enum RecoverAction
	{
		NoAction = 0,
		NONE = 0,
		RestartService = 1,
		Reboot = 2,
		RunCommand = 3
	}

	/// <summary>One recovery action: what to do and the delay in milliseconds before doing it.</summary>
	public class FailureAction
	{
		/// <summary>Display names, indexed by (int)RecoverAction.</summary>
		public static string[] RecoverActionName = new string[] {"Take No Action", "Restart the Service", "Restart the Computer", "Run a Program"};

		private RecoverAction m_type;
		private int m_nDelay;

		public FailureAction(RecoverAction type, int nDelay)
		{
			m_type = type;
			m_nDelay = nDelay;
		}

		public RecoverAction Type
		{
			get { return m_type; }
		}

		/// <summary>Delay in milliseconds.</summary>
		public int Delay
		{
			get { return m_nDelay; }
		}

		public override string ToString()
		{
			return RecoverActionName[(int)m_type] + " after " + (m_nDelay / 1000) + " seconds";
		}
	}

	/// <summary>Recovery options of an installed service.</summary>
	public class RecoveryOptions
	{
		private FailureAction[] m_arrActions;
		private int m_nResetTime;

		internal RecoveryOptions(FailureAction[] arrActions, int nResetTime)
		{
			m_arrActions = arrActions;
			m_nResetTime = nResetTime;
		}

		public FailureAction[] FailureActions
		{
			get { return m_arrActions; }
		}

		/// <summary>Seconds without failure after which the failure count is reset.</summary>
		public int FailCountResetTime
		{
			get { return m_nResetTime; }
		}
	}

	/// <summary>ServiceInstaller that also records the service's recovery options.</summary>
	public class ServiceInstallerEx : ServiceInstaller
	{
		private const string SERVICES_KEY = "SYSTEM\\CurrentControlSet\\Services\\";
		private const string VALUE_FAILURE_ACTIONS = "FailureActions";

		private int m_nFailCountResetTime = 0;
		private ArrayList m_listFailureActions = new ArrayList();

		public ServiceInstallerEx()
		{
		}

		/// <summary>Seconds without failure after which the failure count is reset.</summary>
		public int FailCountResetTime
		{
			get { return m_nFailCountResetTime; }
			set { m_nFailCountResetTime = value; }
		}

		/// <summary>Actions for the first, second and later failures, in that order.</summary>
		public ArrayList FailureActions
		{
			get { return m_listFailureActions; }
		}

		/// <summary>
		/// Records the service as the SCM would (Mono's ServiceInstaller.Install is not implemented). The image
		/// is the install context's assembly path, or without a context the assembly of the parent installer.
		/// Running it again rewrites the same values.
		/// </summary>
		public override void Install(IDictionary stateSaver)
		{
			string sImage = Context != null ? Context.Parameters["assemblypath"] : null;
			if(sImage == null || sImage.Length == 0)
			{
				sImage = (Parent != null ? Parent : this).GetType().Assembly.Location;
			}
			RegistryKey key = Registry.LocalMachine.CreateSubKey(SERVICES_KEY + ServiceName);
			try
			{
				// Quoted as the SCM keeps it; the service trims the quotes.
				key.SetValue("ImagePath", "\"" + Path.GetFullPath(sImage) + "\"");
				key.SetValue("DisplayName", DisplayName != null ? DisplayName : ServiceName);
				key.SetValue("Start", StartType == ServiceStartMode.Automatic ? 2 : StartType == ServiceStartMode.Manual ? 3 : 4);
				key.SetValue(VALUE_FAILURE_ACTIONS, ToBinary());
			}
			finally
			{
				key.Close();
			}
		}

		public override void Uninstall(IDictionary savedState)
		{
			Registry.LocalMachine.DeleteSubKeyTree(SERVICES_KEY + ServiceName, false);
		}

		/// <summary>
		/// Reads the recovery options recorded for the service; no actions when it has none.
		/// </summary>
		public static RecoveryOptions GetRecoveryOptions(string sServiceName)
		{
			FailureAction[] arrActions = new FailureAction[0];
			int nReset = 0;
			RegistryKey key = Registry.LocalMachine.OpenSubKey(SERVICES_KEY + sServiceName, false);
			if(key != null)
			{
				byte[] data = key.GetValue(VALUE_FAILURE_ACTIONS) as byte[];
				key.Close();
				if(data != null && data.Length >= 20)
				{
					nReset = BitConverter.ToInt32(data, 0);
					int nCount = BitConverter.ToInt32(data, 12);
					arrActions = new FailureAction[nCount];
					for(int i = 0; i < nCount; i++)
					{
						arrActions[i] = new FailureAction((RecoverAction)BitConverter.ToInt32(data, 20 + i * 8),
							BitConverter.ToInt32(data, 24 + i * 8));
					}
				}
			}
			return new RecoveryOptions(arrActions, nReset);
		}

		/// <summary>
		/// SERVICE_FAILURE_ACTIONS as the SCM stores it: reset period, reboot message, command, action count,
		/// actions pointer (32-bit each), then Type and Delay of every SC_ACTION.
		/// </summary>
		private byte[] ToBinary()
		{
			MemoryStream stream = new MemoryStream();
			BinaryWriter writer = new BinaryWriter(stream);
			writer.Write(m_nFailCountResetTime);
			writer.Write(0);
			writer.Write(0);
			writer.Write(m_listFailureActions.Count);
			writer.Write(m_listFailureActions.Count > 0 ? 20 : 0);
			foreach(FailureAction action in m_listFailureActions)
			{
				writer.Write((int)action.Type);
				writer.Write(action.Delay);
			}
			writer.Flush();
			return stream.ToArray();
		}
	}
}
