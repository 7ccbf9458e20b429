/**************************************************
 * Name			: ParserProxy.cs
 * Description	: Provides interface to PCL Parser
 *                engine
 **************************************************/
using System;
using System.IO;
using System.Reflection;
using System.Xml.XPath;
using System.Xml;

using System.Collections;
using com.welnotia.ixmefen;
using iTextSharp.text.pdf;

namespace com.welnotia.config
{
  /// <summary>
  /// Serializable class to store Xpath path and field
  /// </summary>
  [Serializable]
  public class XPathField
  {
    /// <summary>
    /// constructor
    /// </summary>
    /// <param name="sXPath"></param>
    /// <param name="sField"></param>
    public XPathField( string sXPath, string sField )
    {
      // Both fields are set only here, so an instance never changes after construction.
      m_sPath = sXPath;
      m_sField = sField;
    }

    /// <summary>
    /// Overriten Equals, since both fields are read-only
    /// </summary>
    /// <param name="obj"></param>
    /// <returns></returns>
    public override bool Equals(object obj)
    {
      bool bRet = false;
      if ( obj is XPathField ) 
      {
        XPathField fld = (XPathField)obj;
        // The field name is compared ignoring case; the XPath is compared exactly.
        bRet = String.Compare( fld.Field, m_sField, true ) == 0
          && m_sPath.Equals( fld.Path );
      }
      return bRet;
    }

    /// <summary>
    /// Read-only property path
    /// </summary>
    public string Path
    {
      get { return m_sPath; }
    }

    /// <summary>
    /// Read-only property field
    /// </summary>
    public string Field
    {
      get { return m_sField; }
    }

    // members
    private string m_sPath;
    private string m_sField;
  }

  /// <summary>
  /// Provides interface to PCL Parser engine
  /// </summary>
  public class ParserProxy : MarshalByRefObject
  {
    /// <summary>
    /// Equals the length of each entry in COVERPAGE_TERMINATORS.
    /// </summary>
    public const int COVERPAGE_TERMINATOR_LEN = 4;

    /// <summary>
    /// Default constructor
    /// </summary>
    public ParserProxy()
    {
      // have to set up objects after new appdomain has been created first
    }

    /// <summary>
    /// A watcher keeps its parser for the service's lifetime: no lease, so an idle parser is not disconnected.
    /// </summary>
    public override object InitializeLifetimeService()
    {
      return null;
    }

    /// <summary>
    /// Binds PCL Parser DLL
    /// </summary>
    public void BindParser()
    {
      // Binds lazily on first use and caches the reflection handles. Every parse method and
      // property calls this first, so later calls reuse the same parser object.
      if ( m_parserAssembly == null )
      {
        // load the assembly once for this session
        m_parserAssembly = AppDomain.CurrentDomain.Load( "PCLParser" );
        Version ver = m_parserAssembly.GetName().Version;

        // get the type
        Type typeParse = m_parserAssembly.GetType( "PCLParser.Parse" );
        // Methods are looked up by name only. If the assembly lacks one, its handle is null and
        // the matching Parse call fails when invoked.
        m_MethodParsePcl = typeParse.GetMethod( "getValuePairs" );
        m_MethodParseText = typeParse.GetMethod( "getValuePairsFromTextFile" );
        m_MethodParseString = typeParse.GetMethod( "getValuePairsFromText" );

        m_PropertySymbolSets = typeParse.GetProperty( "SymbolSets" );
        // Null for parsers without an Option property, in which case ParserOptions falls back to
        // FirstPageOnly.
        m_PropertyParserOption = typeParse.GetProperty( "Option" );
        m_PropertyFirstPage = typeParse.GetProperty( "FirstPageOnly" );
        
        m_optionType = typeParse.GetNestedType( "Options" );

        // create parser object
        m_objParser = Activator.CreateInstance( typeParse );
      }
    }

    /// <summary>
    /// Returns the revision of the PCL Parser engine
    /// </summary>
    /// <returns></returns>
    public string GetParserVersion()
    {
      // Reads the version from the file in the current directory without loading the assembly, so
      // it works before BindParser.
      AssemblyName an = AssemblyName.GetAssemblyName( "PCLParser.dll" );
      return an.Version.ToString();
    }

    /// <summary>
    /// Parses an XML file and get the field data
    /// </summary>
    /// <param name="sFile"></param>
    /// <param name="mapFields"></param>
    public void ParseXML( string sFile, ref CaseInsensitiveHashtable mapFields, ref ArrayList listFieldPaths )
    {
      using ( StreamReader reader = new StreamReader( sFile ) )
      {
        XmlTextReader xmlreader = new XmlTextReader( reader );
        // With no resolver, external DTDs and entities referenced by the file are not fetched.
        xmlreader.XmlResolver = null;
        XPathDocument doc = new XPathDocument( xmlreader );
        XPathNavigator nav = doc.CreateNavigator();
        ExtractFields( nav, mapFields, listFieldPaths ); 
      }
    }

    /// <summary>
    /// For every configured XPath, the trimmed text of each matching node is appended under its
    /// field name. Blank values are skipped and duplicates kept, so a path matching three nodes
    /// adds three values.
    /// </summary>
    internal void ExtractFields( XPathNavigator nav, CaseInsensitiveHashtable mapFields, ArrayList listFieldPaths )
    {
      foreach ( XPathField field in listFieldPaths )
      {
        XPathNodeIterator nodeIter = nav.Select( field.Path );
        while ( nodeIter.MoveNext() )
        {
          string sValue = nodeIter.Current.Value.Trim();
          if ( sValue.Length > 0 )
          {
            ArrayList listValues = (ArrayList)mapFields[field.Field];
            if ( listValues == null )
            {
              listValues = new ArrayList();
              mapFields[field.Field] = listValues;
            }
            listValues.Add( sValue );
          }
        }
      }
    }

    /// <summary>
    /// Parses the result of a 'getValuePairs' and extract the fields into given hashtable
    /// 
    /// property[;property]
    /// property = propertyname=propertyvalue
    /// 
    /// </summary>
    /// <param name="sValues">From PCL Parser</param>
    /// <param name="mapFields">Case-insensitive Hashtable to store the name/value pairs</param>
    public void ExtractFields( string sValues, ref CaseInsensitiveHashtable mapFields )
    {
      // Empty values are dropped in this overload.
      ExtractFields( sValues, ref mapFields, false );
    }

    /// <summary>
    /// Parses the result of a 'getValuePairs' and extract the fields into given hashtable
    /// 
    /// property[;property]
    /// property = propertyname=propertyvalue
    /// 
    /// </summary>
    /// <param name="sValues">From PCL Parser</param>
    /// <param name="mapFields">Case-insensitive Hashtable to store the name/value pairs</param>
    /// <param name="bIncludeEmpty">Specifies whether fields with values are added</param>
    public void ExtractFields( string sValues, ref CaseInsensitiveHashtable mapFields, bool bIncludeEmpty )
    {
      // For example, "Name=Bob;Fax= ;A=b=c" adds "Bob" under Name. Fax gets an empty list only
      // when bIncludeEmpty is set. "A=b=c" splits into three parts and is ignored, so values can
      // contain neither "=" nor ";".
      string [] arrParsed = sValues.Split( ';' );
      foreach ( string sValue in arrParsed )
      {
        string [] arrPair = sValue.Split( '=' );
        if ( arrPair.Length == 2 )
        {
          string sName = arrPair[0].Trim();
          string sVal = arrPair[1].Trim();
          if ( sName.Length > 0 )
          {
            if ( bIncludeEmpty || sVal.Length > 0 )
            {
              ArrayList listValues = (ArrayList)mapFields[sName];
              if ( listValues == null )
              {
                listValues = new ArrayList();
                mapFields[sName] = listValues;
              }
              if ( sVal.Length > 0 )
              {
                // A repeated value for a name is stored once, unlike in the XPath and form paths.
                if ( ! listValues.Contains( sVal ) )
                  listValues.Add( sVal );
              }
            }
          }
        }
      }
    }

    /// <summary>
    /// Parses a PCL file and returns results from 'getValuePairs'
    /// </summary>
    /// <param name="sPCLFile"></param>
    /// <returns></returns>
    public string ParsePCL( string sPCLFile )
    {
      // bind to PCL Parser
      BindParser();
      // go
      object[] parms = new object[] { sPCLFile };
      // Returns the raw name=value string from getValuePairs, which ExtractFields(string, ...)
      // then splits.
      string sRetVal = (string) m_MethodParsePcl.Invoke( m_objParser, parms );
      return sRetVal;
    }

    /// <summary>
    /// Parses a plain text file
    /// </summary>
    /// <param name="sTextFile"></param>
    public string ParseText( string sTextFile )
    {
      // bind to PCL Parser
      BindParser();
      // go
      object[] parms = new object[] { sTextFile };
      string sRetVal = (string) m_MethodParseText.Invoke( m_objParser, parms );
      return sRetVal;
    }

    /// <summary>
    /// Parse a string buffer
    /// </summary>
    /// <param name="sText"></param>
    /// <param name="chDelim"></param>
    public string ParseString( string sText, char chDelim )
    {
      // bind to PCL Parser
      BindParser();
      // go
      object[] parms = new object[] { sText, chDelim };
      // The delimiter is passed to the parser unchanged; ParsePDFText passes ':'.
      string sRetVal = (string) m_MethodParseString.Invoke( m_objParser, parms );
      return sRetVal;
    }

    /// <summary>
    /// string value for symbol sets property
    /// </summary>
    public string SymbolSets
    {
      get 
      { 
        BindParser();
        return (string) m_PropertySymbolSets.GetValue( m_objParser, null );
      }
      set
      {
        // Null or empty input is ignored, leaving the parser's current symbol sets in place.
        if ( value != null && value.Length > 0 )
        {
          BindParser();
          m_PropertySymbolSets.SetValue( m_objParser, value, null );
        }
      }
    }

    /// <summary>
    /// get/set method for FirstPageOnly property
    /// </summary>
    public bool FirstPage
    {
      get 
      { 
        BindParser();
        return (bool) m_PropertyFirstPage.GetValue( m_objParser, null );
      }
      set
      {
        BindParser();
        m_PropertyFirstPage.SetValue( m_objParser, value, null );
      }
    }

    public Options ParserOptions
    {
      get 
      { 
        BindParser();
        Options option = Options.STOP_AT_FIRSTPAGE;
        // Parsers that expose Option are read directly. Others only know FirstPageOnly, which maps
        // to STOP_AT_FIRSTPAGE or DISARD_UNTILL_TERMINATED, so KEEP_ALL never comes back from
        // them.
        if ( m_PropertyParserOption != null )
        {
          option = (Options)m_PropertyParserOption.GetValue( m_objParser, null );
        }
        else
        {
          option = FirstPage ? Options.STOP_AT_FIRSTPAGE : Options.DISARD_UNTILL_TERMINATED;
        }
        return option; 
      }
      set
      {
        BindParser();
        if ( m_PropertyParserOption != null )
        {
          // Passed as its integer value.
          m_PropertyParserOption.SetValue( m_objParser, (int) value, null );
        }
        else
        {
          // Without Option, any value other than STOP_AT_FIRSTPAGE turns first-page-only off.
          FirstPage = value == Options.STOP_AT_FIRSTPAGE;
        }
      }
    }

    /// <summary>
    /// Parses a PDF Acroform and adds its fields to the hashtable
    /// </summary>
    /// <param name="sFile"></param>
    /// <param name="mapFields"></param>
    /// <param name="sPassword"></param>
    public void ParsePDFForm( string sFile, ref CaseInsensitiveHashtable mapFields, string sPassword )
    {
      PdfReader pdfReader;
      // A given password is turned into bytes with the system default encoding.
      if ( sPassword == null )
      {
        pdfReader = new PdfReader( sFile );
      }
      else
      {
        System.Text.Encoding encoding = System.Text.Encoding.Default;
        pdfReader = new PdfReader( sFile, encoding.GetBytes( sPassword ) );
      }

      // PdfStamper needs an output stream. The temp file receives it and is deleted in finally,
      // after the reader is closed.
      string sTempFile = Path.GetTempFileName();
      try
      {
        using ( FileStream tempStream = new FileStream( sTempFile, FileMode.Create, FileAccess.ReadWrite, FileShare.None ) )
        {
          PdfStamper pdfform = new PdfStamper( pdfReader, tempStream );
          pdfform.FormFlattening = true;
          AcroFields af = pdfform.AcroFields;

          // Field names are copied and sorted by page position with AcroFieldComparer, so values
          // are read page by page, top to bottom and left to right.
          ICollection fieldlist = new System.Collections.Generic.List<string>( af.Fields.Keys );
          Array sortedFields = Array.CreateInstance( typeof( string ), fieldlist.Count );
          fieldlist.CopyTo( sortedFields, 0 );
          AcroFieldComparer comp = new AcroFieldComparer( af );
          Array.Sort( sortedFields, comp );
          foreach ( string fld in sortedFields )
          {
            string sField = fld.Trim();
            string sValue = af.GetField( sField ).Trim();
            // check for cover page sheet terminat
            bool bBreak = false;
            foreach ( string strTerminator in COVERPAGE_TERMINATORS )
            {
              // A field whose trimmed value exactly equals a terminator ends the scan; neither
              // that field nor any later one in position order is stored.
              if ( sValue.Equals( strTerminator ) )
              {
                bBreak = true;
                break;
              }
            }
            if ( bBreak )
              break;

            ArrayList listValues = (ArrayList)mapFields[sField];
            if ( listValues == null )
            {
              listValues = new ArrayList();
              mapFields[sField] = listValues;
            }
            // Values are appended without removing duplicates.
            listValues.Add( sValue );
          }
        }
      }
      finally
      {
        pdfReader.Close();
        File.Delete( sTempFile );
      }
    }

    /// <summary>
    /// Parses the PDF Text section for delimited fields
    /// </summary>
    /// <param name="sFile"></param>
    /// <param name="mapFields"></param>
    /// <param name="bParseFirst"></param>
    /// <param name="sPassword"></param>
    public void ParsePDFText( string sFile, ref CaseInsensitiveHashtable mapFields,
        bool bParseFirst, string sPassword )
    {
      org.pdfbox.pdmodel.PDDocument pdfDoc = org.pdfbox.pdmodel.PDDocument.load( sFile );
      try
      {
        // Decryption runs only when a password is given; an encrypted file without one is read as
        // loaded.
        if ( pdfDoc.isEncrypted() && sPassword != null )
          pdfDoc.decrypt( sPassword );

        int nPages = pdfDoc.getNumberOfPages();
        // When bParseFirst is true, only page 1 is read. When it is false, pages are read until
        // one containing a terminator has been processed.
        bool bTerminate = !bParseFirst;
        if ( nPages > 0 )
        {
          org.pdfbox.util.PDFTextStripper stripper = new org.pdfbox.util.PDFTextStripper();
          bool bEnd = false;
          for ( int nPage = 1; !bEnd && nPage <= nPages; nPage++ )
          {
            // first check for cover page sheet terminat
            stripper.setStartPage( nPage );
            stripper.setEndPage( nPage );
            string text = stripper.getText( pdfDoc );

            int nIndex;
            foreach ( string strTerminator in COVERPAGE_TERMINATORS )
            {
              // Here a terminator anywhere in the page text matches, unlike the exact match in
              // ParsePDFForm, and the page holding it is still parsed before the loop ends.
              nIndex = text.IndexOf( strTerminator );
              if ( nIndex >= 0 )
              {
                bEnd = true;
                break;
              }
            }

            // check for seperator field
            string sText = ParseString( text, ':' );
            if ( sText != null && sText.Length > 0 )
            {
              // Names with empty values are kept, each with an empty list.
              ExtractFields( sText, ref mapFields, true );
            }
        
            // Tracing it: with bParseFirst true, bTerminate is false, so bEnd becomes true after
            // page 1. With bParseFirst false, bEnd stays false until a terminator is found.
            if ( !bEnd )
              bEnd = ! bTerminate;
          }
        }
      }
      finally
      {
        pdfDoc.close();
      }
    }

    /// <summary>
    /// Orders form field names by their first widget's position: by page ascending, then top of
    /// page first (higher lower-left y), then left to right (lower lower-left x).
    /// </summary>
    internal class AcroFieldComparer : IComparer
    {
      AcroFields m_form;

      internal AcroFieldComparer( AcroFields form )
      {
        m_form = form;
      }

      public int Compare(object fld1, object fld2) 
      {
        int ret = -1;
        // Index 0 is the page, 1 the lower-left x and 2 the lower-left y of the field's first
        // widget; any further widgets are ignored.
        float [] fld1Pos = m_form.GetFieldPositions( (string)fld1 );
        float [] fld2Pos = m_form.GetFieldPositions( (string)fld2 );
        // Y first
        if ( fld1Pos[0] == fld2Pos[0] ) // same page
        {
          // row next (lly, top first)
          if ( fld1Pos[2] == fld2Pos[2] ) // same row
          {
            // X (llx, left first)
            if ( fld1Pos[1] == fld2Pos[1] )
            {
              ret = 0;
            }
            else if ( fld1Pos[1] < fld2Pos[1] ) // ascending
            {
              ret = -1;
            }
            else
            {
              ret = 1;
            }
          }
          else if ( fld1Pos[2] < fld2Pos[2] ) // descending
          {
            // For example, on the same page, y 500 against y 700 returns 1, so the field at 700,
            // higher on the page, comes first.
            ret = 1;
          }
          else
          {
            ret = -1;
          }
        }
        else if ( fld1Pos[0] < fld2Pos[0] ) // smaller page num
        {
          ret = -1;
        }
        else
        {
          ret = 1;
        }
        return ret;
      }
    }

    #region static members
    public static string FIELD_COUNT = "FieldCount";
    /// <summary>
    /// Both PDF paths stop at these markers.
    /// </summary>
    public static string [] COVERPAGE_TERMINATORS = new string [] { "xxx:", "XXX:", "####", "XXXX" };
    #endregion

    #region Private members

    /// <summary>
    /// Null until BindParser runs; its null check is what makes binding happen only once.
    /// </summary>
    private Assembly m_parserAssembly;
    // PCLParser
    private object m_objParser;
    private MethodInfo m_MethodParsePcl;
    private MethodInfo m_MethodParseText;
    private MethodInfo m_MethodParseString;
    private PropertyInfo m_PropertySymbolSets;
    private PropertyInfo m_PropertyFirstPage;
    private PropertyInfo m_PropertyParserOption;
    private Type m_optionType;

    #endregion

    public enum Options
    {
      STOP_AT_FIRSTPAGE = 0,      // Stops at when the first terminator occurs on the first page
      DISARD_UNTILL_TERMINATED = 1, // Discard pages until the first page with terminator
      KEEP_ALL = 2,                 // Keep fields until the first terminator from the beginning
      /// <summary>
      /// Alias names sharing values with the first two members.
      /// </summary>
      FIRST_PAGE = STOP_AT_FIRSTPAGE, ALL_BUT_FIRST_PAGE = DISARD_UNTILL_TERMINATED
    }

    public enum PdfOption
    {
      TEXT_ONLY = 0, 
      FORM_ONLY = 1,
      MIXED = 2,
      /// <summary>
      /// Several names map to the same three values, so a switch statement can use only one name
      /// per value.
      /// </summary>
      DEFAULT_OPTIONS = TEXT_ONLY, NONE = TEXT_ONLY, POPT_TEXTONLY = TEXT_ONLY, POPT_FORMONLY = FORM_ONLY, POPT_MIXED = MIXED,
      ParseText = TEXT_ONLY, ParseFormFields = FORM_ONLY, BothParse = MIXED
    }

  }
}
