/*
 * Holds the file-level state that all configuration sections share: the install directory, the
 * registry location and a modified flag. Each ConfigBase section reads and sets these through its
 * Config. OpenAppKey picks the current-user or local-machine hive from UserKey and opens RegKey
 * there, creating the key when it is absent, so RegKey must be set before the call. Concrete files
 * supply the Common section.
 */
using Microsoft.Win32;
using System.IO;
using com.welnotia.ixmefen;

namespace com.welnotia.config
{
	/// <summary>
	/// Base class for storing configuration
	/// </summary>
	public abstract class ConfigFile
	{
      #region Internal methods
      internal RegistryKey OpenAppKey( bool bWriteable )
      {
        RegistryKey rkey = ( UserKey ) ? Registry.CurrentUser : Registry.LocalMachine;
        RegistryKey appkey = rkey.OpenSubKey( m_sRegKey, bWriteable );
        if ( appkey == null )
        {
          rkey = ( UserKey ) ? Registry.CurrentUser : Registry.LocalMachine;
          // CreateSubKey returns the new key open for writing, whatever bWriteable asked for.
          appkey = rkey.CreateSubKey( m_sRegKey );
        }
        return appkey;
      }

      internal DirectoryInfo InstallDir
      {
        get { return m_InstallDir; }
        set { m_InstallDir = value; }
      }

      internal bool ClientConfig
      {
        get { return m_bClientConfig; }
        set { m_bClientConfig = value; }
      }

      internal bool UserKey
      {
        get { return m_bUserKey; }
        set { m_bUserKey = value; }
      }

      internal string RegKey
      {
        get { return m_sRegKey; }
        set { m_sRegKey = value; }
      }
      #endregion

      #region Accessor
      public bool Modified
      {
        get { return m_bModified; }
        set { m_bModified = value; }
      }

      public string ConfigPath
      {
        get { return m_fileCfg; }
        set 
        { 
          m_fileCfg = value; 
          // Changing the path marks the file as needing a save.
          Modified = true;
        }
      }

      public abstract CommonConfig Common { get;}
      #endregion

      #region Private fields
      private bool m_bModified = false;
      private DirectoryInfo m_InstallDir;
      private bool m_bClientConfig;
      private bool m_bUserKey;
      private string m_fileCfg;

      private string m_sRegKey;
      #endregion

	}
}
