 /**************************************************
 * Name			: CommonConfig.cs
 **************************************************/
using System;
using System.Xml;
using System.Collections;

namespace com.welnotia.config
{
  /// <summary>
  /// Common configuration section holding the configuration and file versions.
  /// </summary>
  public class CommonConfig : ConfigBase
	{
    /// <summary>
    /// Starts at the current format version and file version 0, so a section that is never loaded
    /// saves as current.
    /// </summary>
    public CommonConfig( ConfigFile cfgFile ) :base( cfgFile )
    {
      ConfigVersion = CONFIG_VERSION;
      m_nVer = 0;
    }

    public override void LoadSettings( XmlElement elemConfig, XmlDocument xmlDoc )
    {
      Hashtable propHashtable = new Hashtable();
      ImportProperties( propHashtable, elemConfig );

      // A missing config version falls back to the current constant and a missing file version to
      // 0. An older stored config version stays in ConfigVersion, which is what IsUpgrade reports.
      ConfigVersion = GetProperty( propHashtable, PROP_VERSION, CONFIG_VERSION );
      m_nVer = GetProperty( propHashtable, PROP_FILE_VERSION, 0 );
    }

    public override void SaveSettings( XmlElement elemConfig, XmlDocument xmlDoc )
    {
      Hashtable propHashtable = new Hashtable();
      // Always writes the current constant, not ConfigVersion, so saving a loaded older file
      // stamps it as current on disk.
      propHashtable.Add( PROP_VERSION, CONFIG_VERSION.ToString() );
      propHashtable.Add( PROP_FILE_VERSION, m_nVer.ToString() );

      ExportProperties( propHashtable, elemConfig, xmlDoc );
    }

    #region Accessor
    public float ConfigVersion
    {
      get { return m_fCfgVer; }
      set { m_fCfgVer = value; }
    }

    public int FileVersion
    {
      get { return m_nVer; }
      set { m_nVer = value; }
    }

    /// <summary>
    /// True when the loaded version differs from CONFIG_VERSION. For example, a file saved with
    /// "2.7" loads as 2.7, which is not 2.8.
    /// </summary>
    public bool IsUpgrade
    {
      get { return m_fCfgVer != CONFIG_VERSION; }
    }
    #endregion

    #region static
    public const float CONFIG_VERSION_1_0 = 1.0f;
    public const float CONFIG_VERSION_1_1 = 1.1f;
    public const float CONFIG_VERSION_2_0 = 2.0f;
    public const float CONFIG_VERSION_2_1 = 2.1f;
    public const float CONFIG_VERSION_2_2 = 2.2f;
    public const float CONFIG_VERSION_2_5 = 2.5f;
    public const float CONFIG_VERSION_2_6 = 2.6f;
    public const float CONFIG_VERSION_2_7 = 2.7f;
    public const float CONFIG_VERSION_2_8 = 2.8f;
    /// <summary>
    /// The version written on save; raising it makes every existing file report IsUpgrade.
    /// </summary>
    public const float CONFIG_VERSION = CONFIG_VERSION_2_8;

    private const string PROP_VERSION = "ConfigVersion";
    private const string PROP_FILE_VERSION = "Version";
    #endregion

    #region Data members
    private int m_nVer;
    private float m_fCfgVer;
    #endregion
	}
}
