/**************************************************
 * Name			: ConfigBase.cs
 **************************************************/
using System;
using Microsoft.Win32;
using System.IO;
using System.Collections;

using System.Security.Cryptography;
using System.Text;

using System.Xml;
using com.welnotia.ixmefen;

namespace com.welnotia.config
{
	/// <summary>
	/// Base class for storing configuration
	/// </summary>
	public abstract class ConfigBase
	{
    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="cfgFile"></param>
    public ConfigBase( ConfigFile cfgFile )
    {
      // The shared ConfigFile: Modified and Config route through it, and EnsureDirectoryExists
      // uses its InstallDir.
      m_cfgFile = cfgFile;
    }

    #region persistence
    /// <summary>
    /// Loads settings
    /// </summary>
    /// <param name="elemConfig"></param>
    /// <param name="xmlDoc"></param>
    public abstract void LoadSettings( XmlElement elemConfig, XmlDocument xmlDoc );

    /// <summary>
    /// Saves sttings
    /// </summary>
    /// <param name="elemConfig"></param>
    /// <param name="xmlDoc"></param>
    public abstract void SaveSettings( XmlElement elemConfig, XmlDocument xmlDoc );
    #endregion

    #region Helper methods
		protected void SetValue( Hashtable tblValues, string sName, string sValue )
		{
			// Null or whitespace-only values are not stored, so an existing entry under sName is
			// left unchanged rather than cleared.
			if ( sValue != null && sValue.Trim().Length > 0 )
        tblValues[ sName ] = sValue;
		}

		protected void SetValue( Hashtable tblValues, string sName, int nValue )
		{
			SetValue( tblValues, sName, nValue.ToString() );
		}

		protected void SetValue( Hashtable tblValues, string sName, bool bValue )
		{
			// Booleans are stored as "1" or "0", the form the bool GetProperty reads back.
			SetValue( tblValues, sName, (bValue) ? "1" : "0" );
		}

    public const string CFG_DELIM = ";";

    /// <summary>
    /// Each section instance has one TripleDES provider and one MD5 provider, reused by
    /// EncryptDecryptPassword and ToPasswordHash.
    /// </summary>
    private System.Security.Cryptography.TripleDESCryptoServiceProvider
      m_CryptProvider = new TripleDESCryptoServiceProvider();
    private MD5 m_md5Prov = new MD5CryptoServiceProvider();
    #endregion

    #region Serialization helpers

    /// <summary>
    /// Exports properties into XML element
    /// </summary>
    /// <param name="tblValues"></param>
    /// <param name="elemParent"></param>
    /// <param name="xmlDoc"></param>
    protected void ExportProperties( Hashtable tblValues, XmlElement elemParent, XmlDocument xmlDoc )
    {
      ArrayList listNames = new ArrayList( tblValues.Keys );
      // Names are sorted so the Property elements are written in the same order on every save,
      // whatever the hashtable order.
      listNames.Sort( System.Collections.Comparer.Default );
      foreach ( string sName in listNames )
      {
        XmlElement elemProp = xmlDoc.CreateElement( XML_PROPERTY );
        XmlAttribute attrProp = xmlDoc.CreateAttribute( XML_PROPERTY_NAME );
        attrProp.Value = sName; 
        elemProp.SetAttributeNode( attrProp );

        // Each value must be a string, or the cast fails. It becomes the CDATA content of a
        // Property child carrying a Name attribute, the layout ImportProperties reads.
        XmlCDataSection cdataVal = xmlDoc.CreateCDataSection( (string)tblValues[ sName ] );
        elemProp.AppendChild( cdataVal );

        elemParent.AppendChild( elemProp );
      }
    }

    /// <summary>
    /// Imports properties from XML element
    /// </summary>
    /// <param name="tableValues"></param>
    /// <param name="elemParent"></param>
    protected void ImportProperties( Hashtable tableValues, XmlElement elemParent )
    {
      // Only direct Property children of elemParent are read.
      XmlNodeList propList = elemParent.SelectNodes( XML_PROPERTY );
      foreach ( XmlNode propNode in propList )
      {
        XmlAttribute attrName = (XmlAttribute) propNode.Attributes.GetNamedItem( XML_PROPERTY_NAME );
        foreach ( XmlNode node in ((XmlElement)propNode).ChildNodes )
        {
          // Only the first CDATA child is taken. A Property without CDATA adds nothing, and a
          // repeated name overwrites the earlier value.
          if ( node.NodeType == XmlNodeType.CDATA )
          {
            tableValues[attrName.Value] = ((XmlCDataSection)node).Data;
            break;
          }
        }
      }
    }

    public const string XML_PROPERTY = "Property";
    public const string XML_PROPERTY_NAME = "Name";
    #endregion

    /// <summary>
    /// Matches DISCOVERY_TYPES ignoring case; anything else, including null, yields
    /// Discovery.Unknown.
    /// </summary>
    internal Discovery toDiscoveryType( string strDiscovery )
    {
      Discovery disc = Discovery.Unknown;
      if ( strDiscovery != null )
      {
        if ( String.Compare( DISCOVERY_TYPES[0], strDiscovery, true ) == 0 )
          disc = Discovery.CoverPage;
        if ( String.Compare( DISCOVERY_TYPES[1], strDiscovery, true ) == 0 )
          disc = Discovery.TriggerFile;
      }
      return disc;
    }

    internal string fromDiscoveryType( Discovery disc )
    {
      // Uses the enum's numeric value as the index into DISCOVERY_TYPES, so the entry order must
      // follow the Discovery values.
      return DISCOVERY_TYPES[(int)disc];
    }

    #region property helpers
    protected string GetProperty( Hashtable tblProps, string sProp, string sDefault )
    {
      string sVal = sDefault;
      if ( tblProps[sProp] != null )
        sVal = (string)tblProps[sProp];
      return sVal;
    }
    
    protected int GetProperty( Hashtable tblProps, string sProp, int iDefault )
    {
      int iVal = iDefault;
      // Convert.ToInt32 throws on a non-numeric stored string; the default applies only when the
      // key is absent.
      if ( tblProps[sProp] != null )
        iVal = Convert.ToInt32( (string)tblProps[sProp] );
      return iVal;
    }

    protected float GetProperty( Hashtable tblProps, string sProp, float fDefault )
    {
      float fVal = fDefault;
      // Parsed through decimal, so "2.8" becomes 2.8f; a non-numeric value throws.
      if ( tblProps[sProp] != null )
        fVal = (float)Convert.ToDecimal( (string)tblProps[sProp] );
      return fVal;
    }

    protected TimeSpan GetProperty( Hashtable tblProps, string sProp, TimeSpan spanDefault,
      bool bMin )
    {
      // The value is stored as whole milliseconds, and zero or negative gives a zero span, not the
      // default. With bMin, a positive value below a positive default is raised to it: a default
      // of 5000 ms with a stored "2000" gives 5000 ms. A missing key gives the default.
      int nValue = GetProperty( tblProps, sProp, (int)spanDefault.TotalMilliseconds );
      TimeSpan spanRet = new TimeSpan( 0 );
      if ( nValue > 0 )
        spanRet = new TimeSpan( 0, 0, 0, 0, nValue );
      if ( bMin && spanRet.Ticks > 0 && spanDefault.Ticks > 0 )
      {
        if ( spanRet.Subtract( spanDefault ).Ticks < 0 )
          spanRet = spanDefault;
      }
      return spanRet;
    }

    protected bool GetProperty( Hashtable tblProps, string sProp, bool bDefault )
    {
      bool bVal = bDefault;
      if ( tblProps[sProp] != null )
        bVal = tblProps[sProp].Equals( "1" );
      return bVal;
    }

    /// <summary>
    /// Set property
    /// </summary>
    /// <param name="tblProps"></param>
    /// <param name="sProp"></param>
    /// <param name="span"></param>
    protected void SetProperty( Hashtable tblProps, string sProp, TimeSpan span )
    {
      double nMilliSecs = span.TotalMilliseconds;
      // Rounded to whole milliseconds, so 1.6 ms is stored as "2". Hashtable.Add throws if sProp
      // is already present.
      int nVal = (int)Math.Round( nMilliSecs );
      tblProps.Add( sProp, nVal.ToString() );
    }
    #endregion

    protected string EnsureDirectoryExists( Hashtable tblProperties, 
      string sRegValue, string sDefault )
    {
      string sBatchDir = (string)tblProperties[sRegValue];
      try
      {
        // A missing or empty entry creates sDefault under the install directory and returns its
        // full path. An existing directory is returned exactly as stored.
        if ( sBatchDir == null || sBatchDir.Length == 0 )
        {
          DirectoryInfo dirInfo = m_cfgFile.InstallDir.CreateSubdirectory( sDefault );
          sBatchDir = dirInfo.FullName;
        }
        else
        {
          DirectoryInfo info = new DirectoryInfo( sBatchDir );
          if ( !info.Exists )
          {
            DirectoryInfo dirInfo = Directory.CreateDirectory( sBatchDir );
            sBatchDir = dirInfo.FullName;
          }
        }
      }
      catch ( Exception )
      {
        // Any failure is logged, and the unchanged stored value, possibly null, is returned.
        Utility.LogError( "Access denied for directory " + sBatchDir );
      }
      return sBatchDir;
    }

    // if either one is null and the other not, return true
    // returns true if not matched
    protected static bool ValueChanged( string sOriginal, string sNew, bool bIgnoreCase )
    {
      // Both null counts as unchanged. A null on only one side, or differing text, counts as a
      // change.
      return ( sOriginal == null && sNew != null )
        || ( sOriginal != null && sNew == null )
        || ( sOriginal != null && sNew != null && 
        String.Compare( sOriginal, sNew, bIgnoreCase ) != 0 );
    }

    /// <summary>
    /// Encrypting ASCII-encodes the password, runs TripleDES with a key and IV taken from fixed
    /// ASCII strings, and returns Base64. Decrypting decodes Base64 and reverses this with the same
    /// key and IV. Null input returns null.
    /// </summary>
    protected string EncryptDecryptPassword( string sPassword, bool bEncrypt )
    {
      string sRetVal = null;
      if ( sPassword != null )
      {
        String sKey = "KEY_PLACEHOLDER!";
        String sIV = "IV_HOLDER";

        byte[] arrKey = Encoding.ASCII.GetBytes( sKey );
        byte[] arrIV = Encoding.ASCII.GetBytes( sIV );
        byte[] arrPass;
        if ( bEncrypt )
          arrPass = Encoding.ASCII.GetBytes( sPassword );
        else
          arrPass = Convert.FromBase64String( sPassword );

        // now do it
        MemoryStream memStream = new MemoryStream();
        ICryptoTransform cryptStream;
        if ( bEncrypt )
          cryptStream = m_CryptProvider.CreateEncryptor( arrKey, arrIV );
        else
          cryptStream = m_CryptProvider.CreateDecryptor( arrKey, arrIV );

        CryptoStream cstr = new CryptoStream( memStream, cryptStream, CryptoStreamMode.Write );

        cstr.Write( arrPass, 0, arrPass.Length );
        // FlushFinalBlock writes the padded last block; without it the output would be cut short.
        cstr.FlushFinalBlock();
        cstr.Close();

        byte [] arrData = memStream.ToArray();
        if ( bEncrypt )
          sRetVal = Convert.ToBase64String( arrData );
        else
          sRetVal = new string( Encoding.ASCII.GetChars( arrData ) );
      }
      return sRetVal;
    }

    public string ToPasswordHash( string sData )
    {
      // Takes the MD5 of the ASCII bytes and encodes it as Base64, giving a 24-character string.
      byte [] arrData = Encoding.ASCII.GetBytes( sData );
      byte [] arrRet = m_md5Prov.ComputeHash( arrData );
      return Convert.ToBase64String( arrRet );
    }

    protected void ParseFields( string sFields, ArrayList listFields )
    {
      string [] arrRet = null;
      ParseFields( sFields, out arrRet );
      // Null or blank input leaves listFields untouched.
      if ( arrRet != null )
      {
        listFields.AddRange( arrRet );
      }
    }

    protected void ParseFields( string sFields, out string [] arrFields )
    {
      arrFields = null;
      if ( sFields != null )
      {
        sFields = sFields.Trim();
        if ( sFields.Length > 0 )
        {
          // Empty segments are kept as empty strings, so "a; ;b" gives "a", "" and "b".
          arrFields = sFields.Split( ";".ToCharArray() );
          // trim off and empty spaces
          for ( int i = 0; i < arrFields.Length; i++ )
            arrFields[i] = arrFields[i].Trim();
        }
      }
    }

    protected string FieldsToString( ArrayList listFields )
    {
      string sRetVal = FieldsToString( (string [])listFields.ToArray( typeof(string) ) );
      return sRetVal;
    }

    /// <summary>
    /// Joins with ";", reversing ParseFields for non-empty fields: "a" and "b" give "a;b". A null
    /// or empty array gives "".
    /// </summary>
    protected string FieldsToString( string [] arrFields )
    {
      System.Text.StringBuilder sbFields = new System.Text.StringBuilder();
      if ( arrFields != null && arrFields.Length > 0 )
      {
        foreach ( string sField in arrFields )
        {
          if ( sbFields.Length > 0 )
            sbFields.Append( ";" );
          sbFields.Append( sField );
        }
      }
      return sbFields.ToString();
    }

    #region static members
    /// <summary>
    /// Indexed by Discovery value in fromDiscoveryType.
    /// </summary>
    internal static string [] DISCOVERY_TYPES = new string [] { 
      "coverpage", "triggerfile" };
    #endregion

    #region Accessor
    /// <summary>
    /// Reads and writes the flag on the shared ConfigFile, so marking any section modified marks
    /// the whole file.
    /// </summary>
    public bool Modified
    {
      get { return m_cfgFile.Modified; }
      set { m_cfgFile.Modified = value; }
    }

    internal ConfigFile Config
    {
      get { return m_cfgFile; }
    }
    #endregion

    private ConfigFile m_cfgFile;
	}
}
