/*
 * Pulls printable text out of a PCL print file and turns its "name: value" lines into one flat
 * string. ExtractCoverPage walks the file byte by byte, skipping escape sequences and binary
 * payloads while tracking the cursor set by position commands. It stores each captured byte with
 * its coordinates as a PCLCharacter. WritePCLPage sorts each page's characters into rows and stops
 * at a terminator. ExtractFields then groups the lines into values per name and serializes them as
 * "FieldCount=n;;name=value...". Option decides whether earlier pages are erased or kept, and
 * SymbolSets decides which font selections turn capture on.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Collections;
using System.Text;
using com.welnotia.ixmefen;

namespace PCLParser {
  public class Parse {

    #region PCL cmd/commands bytes
    /// <summary>
    /// Each terminator is exactly COVERPAGE_TERMINATOR_LEN (4) characters, because WritePCLPage
    /// tests a sliding window of the last four written bytes against them with StartsWith.
    /// </summary>
    private static string[] COVERPAGE_TERMINATORS = { "xxx:", "XXX:", "####", "XXXX" };

    /// <summary>
    /// Letters that end a two-byte escape sequence; IsSingleCommand consumes just that one byte
    /// after ESC. 'E' never reaches that check because IsReset runs first in the main loop.
    /// </summary>
    private static string PCL_CMDS_2CHAR = "9EYZ=";
    /// <summary>
    /// Uppercase letters (and '@') terminate a parameterized command: GetCommandPos scans for the
    /// first one, and IsWideCmd uses their lowercase forms as separators between combined
    /// parameters.
    /// </summary>
    private static string PCL_CMDS = "@ABCDEFGHIJKLMNOPQRSTUVWXYZ";

    /// <summary>
    /// Matching this after ESC sets bParseOn, which suspends text capture until a reset (ESC E)
    /// clears it.
    /// </summary>
    private static string     UEL_CMD = "%-12345X";
    private static string     PCL_PARAMS_ORDINATE = "*p";

    private static char       PCL_WIDE_CMD = 'W';
    /// <summary>
    /// Parameter groups whose 'W' command is followed by a binary payload of the stated length;
    /// only the first PCL_WIDE_CMD_PARAM_GRPS_LEN bytes after ESC are compared.
    /// </summary>
    private static string[]   PCL_WIDE_CMD_PARAM_GRPS = { "*c", ")s", "(s", "*b" };
    private static int        PCL_WIDE_CMD_PARAM_GRPS_LEN = 2;
    #endregion

    #region Fields
    private const int       COVERPAGE_TERMINATOR_LEN = 4;

    /// <summary>
    /// When true, ExtractCoverPage writes the page to "&lt;input&gt;.txt" and reads it back instead
    /// of using a memory stream; the file is left on disk.
    /// </summary>
    private bool            m_bSaveText = false;

    private Options         m_option = Options.STOP_AT_FIRSTPAGE;

    /// <summary>
    /// Holds SymbolSet entries; text is captured only while the most recently selected symbol set
    /// matches one of them.
    /// </summary>
    private ArrayList       m_listSymbolSets = new ArrayList();
    #endregion

    #region Constructors
    public  Parse() {
      m_listSymbolSets.AddRange(PCL.ARR_DEFAULT_SYMSETS);
    }
    #endregion

    #region Public methods
    /// <summary>
    /// Public entry for PCL files: extracts the page text, then splits it on ':' into name/value
    /// pairs.
    /// </summary>
    public string getValuePairs(string filename) {
      return ParsePCL(filename);
    }

    #endregion

    #region Clean Up Text Routines
    /// <summary>
    /// Reads a plain text file, drops empty lines and lines starting with '#', and joins the rest
    /// with Environment.NewLine. A missing file yields "No File", which ExtractFields (with '=')
    /// turns into "FieldCount=0" because the line has no delimiter.
    /// </summary>
    private string CleanupTextString(String input) {

      string        output = "";

      #region Handle filename not a file
      if (File.Exists(input) == false)
        return "No File";
      #endregion

      #region Parse Out the Fields in the Coverpage (look for terminating strings);

      string      strInLine;

      System.IO.StreamReader  file = System.IO.File.OpenText(input);

      bool        done = false;

      // done is never set inside the loop, so the whole file is read.
      while (done == false && ((strInLine = file.ReadLine()) != null)) {

        if (strInLine == null)
          break;

        if (strInLine.Length > 0 && strInLine.StartsWith("#") == false)
          output += strInLine + Environment.NewLine; 

      }
      file.Close();
      #endregion

      return output;
    }
    #endregion

    #region Cover Page Extract
    /// <summary>
    /// Chooses between round-tripping through a text file and decoding in memory. For "job.pcl"
    /// with SaveText on, the intermediate file is "job.pcl.txt". Either way the bytes are decoded
    /// as ASCII.
    /// </summary>
    private string            ExtractCoverPage(string strFile) {

      #region Use Temp File?
      string            strOut;

      if (m_bSaveText) {

        string        sFileOut = strFile + ".txt";

        #region Extract Cover Page
        ExtractCoverPage(strFile, sFileOut);
        #endregion

        #region Read Text From File;
        using (FileStream fs = new FileStream(sFileOut, FileMode.Open, FileAccess.Read, FileShare.Read)) {
          using (StreamReader sr = new StreamReader(fs, Encoding.ASCII)) {
            strOut = sr.ReadToEnd();
          }
        }
        #endregion

      } else {

        strOut = ExtractCoverPageInMemory(strFile);

      }
      #endregion

      return strOut;
    }

    /// <summary>
    /// Writes only the coverpage (svs.pcl) to sFileOut (svs.txt)
    /// </summary>
    private void              ExtractCoverPage(string sFileIn, string sFileOut) {

      using (FileStream strmOut = new FileStream(sFileOut, FileMode.Create, FileAccess.Write, FileShare.Read)) {

        using(Stream bofOut = new BufferedStream(strmOut)) {
          ExtractCoverPage(sFileIn, bofOut);
        }
      }
    }

    /// <summary>
    /// GetBuffer returns the whole internal buffer, so decoding is limited to Length. After
    /// SetLength(0) truncations in the extractor, that covers only the page that was kept.
    /// </summary>
    private string            ExtractCoverPageInMemory(string strFile) {

      string        strOut;

      using (MemoryStream strmOut = new MemoryStream(4096)) {

        #region ExtractCoverPage(strFile, strmOut);
        ExtractCoverPage(strFile, strmOut);
        #endregion

        #region string strOut = Encoding.ASCII.GetString(strmOut.GetBuffer(), 0, (int)strmOut.Length);
        strOut = Encoding.ASCII.GetString(strmOut.GetBuffer(), 0, (int)strmOut.Length);
        #endregion
      }

      return strOut;
    }

    /// <summary>
    /// Opens the input for shared reading, buffers it, and hands both streams to the byte-level
    /// extractor.
    /// </summary>
    private void              ExtractCoverPage(String strFile, Stream strmOut) {

      using (FileStream strmIn = new FileStream(strFile, FileMode.Open, FileAccess.Read, FileShare.Read)) {

        using (BufferedStream bofIn = new BufferedStream(strmIn)) {

          ExtractCoverPage(bofIn, strmOut);
        }
      }
    }

    /// <summary>
    /// Byte-level state machine. Every Is* probe returns the stream to where it started when it
    /// does not match, so the probes can run in sequence on the same bytes. A form feed or
    /// page-size command marks a page break, and the page is written at the top of the next pass. A
    /// printable byte is captured only when a listed symbol set is active, capture is not
    /// suspended, and no raster data is running.
    /// </summary>
    private void              ExtractCoverPage(Stream strmIn, Stream strmOut) {

      #region Local Vars
      // -1 means no position command has been seen on this page yet.
      double          currY       = -1;
      double          currX       = -1;

      bool            page_brk    = false;
      // Capture starts suspended; it is enabled only after a reset (ESC E) is processed at the end
      // of a pass.
      bool            bParseOn    = true;
      bool            done        = false;
      bool            hasfields   = false;
      bool            rasterOn    = false;
      bool            bReset      = false;
      bool            bSymSetON   = false;

      ArrayList       listPCLChars = new ArrayList();
      Hashtable       JIT_SymSets = new Hashtable();
      #endregion

      #region Parse Out the Fields in the Coverpage (look for terminating strings);
      int     byteIn = strmIn.ReadByte();

      while (byteIn >= 0 && done == false) {

        // state
        long lPos = strmIn.Position;

        // A page break flagged in the previous pass is flushed here. If WritePCLPage finds a
        // terminator, done ends the loop with that page's text left in strmOut.
        if (page_brk)
        {
          done = WritePCLPage(listPCLChars, strmOut);

          currY       = -1;
          currX       = -1;
          page_brk    = false;
          hasfields   = false;

          // For every option except KEEP_ALL, a page without a terminator is erased, so strmOut
          // holds only the latest page. Any int other than 0 or 2 set through Option lands here
          // too.
          if (  (m_option != Options.KEEP_ALL)
                &&  (done == false)
              ) {
            strmOut.SetLength(0);
            strmOut.Seek(0, SeekOrigin.Begin);
          }
          listPCLChars.Clear();
        }

        if (done == false) 
        {
          switch (byteIn)
          {
            case PCL.CHAR_FORMFEED:
              page_brk = true;
              break;

            case PCL.CHAR_ESC:

              string sSymSet;

              #region Raster Data?
              // Inside raster data only a raster end or a wide command is interpreted, so image
              // bytes are not captured as text.
              if (rasterOn == true ) {

                bool      bResetRaster = false;
                // A "*rC" end also flags a reset, which after this pass suspends capture and turns
                // the symbol set off.
                if (IsRasterEnd(strmIn, ref bResetRaster) == true) {
                  rasterOn = false;

                  if (bResetRaster)
                    bReset = true;
                } else {

                  // Raster rows are wide commands too: their binary payload is skipped, so its bytes
                  // are not read as form feeds or escapes.
                  long lCmdPos = GetCommandPos(strmIn);
                  int nBytes;

                  if (lCmdPos >= 0 && IsWideCmd(out nBytes, strmIn, lCmdPos) == true && nBytes > 0)
                    strmIn.Seek(strmIn.Position + nBytes, SeekOrigin.Begin);
                }

              } else {

                // Order matters: each probe consumes its bytes only on a match. A page-size
                // command counts as a page break, just like a form feed.
                if (IsPageSize(strmIn) == true)
                  page_brk = true;
                else if (IsUEL(strmIn) == true)
                  bParseOn = true;
                else if (IsReset(strmIn) == true)
                  bReset = true;
                else if (IsSingleCommand(strmIn) == true)
                  ;
                else if (IsSymbolSet(out sSymSet, strmIn) == true) {

                  // Each selection replaces the previous state. Choosing a set not in
                  // m_listSymbolSets stops capture until a listed one is selected.
                  bSymSetON = ParseSymbolSet(sSymSet);

                  if (JIT_SymSets.Contains(sSymSet) == false)
                    JIT_SymSets.Add(sSymSet, sSymSet);

                } else if (IsRasterStart(strmIn) == true) {
                  rasterOn = true;
                } else { 

                  // Any other parameterized command: find its terminating uppercase letter, then
                  // try the wide and ordinate interpretations.
                  long lCmdPos = GetCommandPos(strmIn);

                  if (lCmdPos >= 0) {

                    int   nBytes;

                    double dXOrd = 0;
                    double dYOrd = 0;

                    // After a wide command the stream sits just past 'W'; the payload is then
                    // skipped so its bytes are not read as form feeds, escapes or text.
                    if (IsWideCmd(out nBytes, strmIn, lCmdPos) == true) {
                      if (nBytes > 0)
                        strmIn.Seek(strmIn.Position + nBytes, SeekOrigin.Begin);
                    } else if (IsOrdinateCmd(strmIn, lCmdPos, ref dXOrd, ref dYOrd) == true) {

                      // Only positive values move the cursor. An axis absent from the command
                      // keeps 0 and leaves the current value unchanged, and so does an explicit 0.
                      if (dYOrd > 0)
                        currY = dYOrd;

                      if (dXOrd > 0)
                        currX = dXOrd;

                    } else {

                      // Unrecognized command: resume right after its terminating letter.
                      strmIn.Seek(lCmdPos+1, SeekOrigin.Begin);
                    }
                  }
                }
              }
              #endregion

              break;

            default:

              // NUL bytes are never captured.
              if (byteIn > 0) {
                if ((bSymSetON == true && bParseOn == false && rasterOn == false)) {

                  bool bFakeX = false;

                  // Consecutive characters with no position command between them would share an X.
                  // The caller bumps X by one so sorting keeps their order, e.g. currX 100 and
                  // "ABC" gives X 100, 101, 102, with FakeX set on B and C.
                  if (listPCLChars.Count > 0 && ((PCLCharacter)listPCLChars[listPCLChars.Count - 1]).Xord == currX) {

                    currX += 1;
                    bFakeX = true;
                  }

                  listPCLChars.Add(new PCLCharacter(currX, currY, (byte)byteIn, bFakeX));

                  // A ':' or '=' marks the page as having fields, which STOP_AT_FIRSTPAGE uses to
                  // decide when to stop.
                  if (byteIn == ':' || byteIn == '=')
                    hasfields = true;

                }
              }

              break;
          }

          byteIn = strmIn.ReadByte();
        }

        // With STOP_AT_FIRSTPAGE, the first page break on a page holding ':' or '=' ends the loop
        // before the flush at the top. The final write below then outputs that page; pages without
        // such characters are written and erased as usual.
        if (m_option == Options.STOP_AT_FIRSTPAGE) {

          if (page_brk) {
            if (hasfields) {
              done = true;
            }
          }
        }

        // Applied at the end of the pass, so the reset takes effect from the next byte. Capture is
        // re-enabled (bParseOn false) but stays off until a listed symbol set is selected.
        if (bReset) {
          bParseOn = false;
          bSymSetON = false;
          bReset = false;
        }
      }

      // Flushes characters after the last page break, or the page that stopped the loop. The
      // terminator result is not needed here.
      WritePCLPage(listPCLChars, strmOut);
      #endregion

      return;
    }

    /// <summary>
    /// Sorts the page by Y then X (see PCLCharacter.CompareTo) and writes PCL.NEWLINE before the
    /// first character and whenever Y changes. It stops right after the byte that completes a
    /// terminator, so the terminator is written and the rest of the page is dropped. It returns
    /// whether a terminator was found.
    /// </summary>
    private bool              WritePCLPage(ArrayList listPCLChars, Stream strmOut) {

      bool      bTerminator = false;

      if (listPCLChars.Count > 0) {

        // ArrayList.Sort is not stable, so characters with identical coordinates may come out in
        // any order.
        listPCLChars.Sort();

        // terminators:
        //    ####
        //    xxx:
        //    XXX:
        //    XXXX

        ArrayList listTerminatorCheck = new ArrayList();

        for (int y=0; y < listPCLChars.Count; y++) {

          PCLCharacter chPClChar = (PCLCharacter)listPCLChars[y];

          if (y == 0 || ((PCLCharacter)listPCLChars[y-1]).Yord != chPClChar.Yord)
            strmOut.Write(PCL.NEWLINE, 0, PCL.NEWLINE.Length);

          strmOut.WriteByte(chPClChar.Byte);

          listTerminatorCheck.Add(chPClChar.Byte);

          // Example: writing 'a','X','X','X',':' gives the window "aXXX" (no match); 'a' is
          // removed, then ':' makes "XXX:", which matches.
          if (listTerminatorCheck.Count >= COVERPAGE_TERMINATOR_LEN) {
            byte[] byTerminatorCheckCandidates = (byte[])listTerminatorCheck.ToArray(typeof(byte));

            string strTerminatorCheckCandidates = Encoding.ASCII.GetString(byTerminatorCheckCandidates);

            if (IsPageTerm(strTerminatorCheckCandidates))
              bTerminator = true;

            // Drop the oldest byte so the window is back to three, ready for the next byte.
            listTerminatorCheck.RemoveAt(0);    // recycle
          }

          if (bTerminator)
            break;
        }
      }
      return bTerminator;
    }

    #region PCL FILE READER STREAM UTILITY FUNCTIONS

    /// <summary>
    /// Sets strm to beginning of bitmap data (ignore any blank rows); 
    ///     resets to beginning of bitmap start if any trailing data
    /// </summary>
    private bool              IsRasterStart(Stream strm) {
      // Reads PCL.RASTER_START_LEN bytes and compares them with each PCL.RASTER_START entry. On a
      // match the stream stays after them; otherwise it is restored.
      bool      bIsRast = false;

      long      lCmdStartPos = strm.Position;

      byte[] byPotentialRasterStart = new byte[PCL.RASTER_START_LEN];
      int nBytes;

      nBytes = strm.Read(byPotentialRasterStart, 0, byPotentialRasterStart.Length);

      if (nBytes > 0) {
        string strPotentialRasterStart = Encoding.ASCII.GetString(byPotentialRasterStart);

        #region Check For Raster Start
        foreach (string strRastBegDels in PCL.RASTER_START) {

          if ( strRastBegDels.Equals(strPotentialRasterStart) ) {
            bIsRast = true;
          }
        }
        #endregion
      }

      if (bIsRast == false)
        strm.Seek(lCmdStartPos, SeekOrigin.Begin);

      return bIsRast;
    }

    /// <param name="bReset">out</param>
    private bool              IsRasterEnd(Stream strm, ref bool bReset) {
      bool      bIsRastEnd = false;

      long      lCmdStartPos = strm.Position;

      byte[] byPotentialRasterEnd = new byte[PCL.RASTER_END_LEN];
      int nBytes;

      nBytes = strm.Read(byPotentialRasterEnd, 0, byPotentialRasterEnd.Length);

      if (nBytes > 0) {
        string strPotentialRasterEnd = Encoding.ASCII.GetString(byPotentialRasterEnd);

        #region Check For Raster End
        foreach (string strRastEndDels in PCL.RASTER_END) {

          if ( strRastEndDels.Equals(strPotentialRasterEnd) ) {

            if (strRastEndDels.Equals("*rC"))
              bReset = true;

            bIsRastEnd = true;
          }
        }
        #endregion
      }

      if (bIsRastEnd == false)
        strm.Seek(lCmdStartPos, SeekOrigin.Begin);

      return bIsRastEnd;
    }

    private bool              IsOrdinateCmd(Stream strm, long lCmdPos, ref double X, ref double Y) {
      bool      bIsOrdinateCmd = false;

      long lCmdStartPos = strm.Position;

      String strPotentialOrdinate = "";

      #region Get Back 1st Char to ID this as "X" / "Y"
      strm.Seek(lCmdPos, SeekOrigin.Begin);
      char chCmd = (char)strm.ReadByte();

      strm.Seek(lCmdStartPos, SeekOrigin.Begin);
      #endregion

      if (chCmd == 'X' || chCmd == 'Y') {

        // dont need to exactly rid of command char - i will toss it in conversion to double step
        // there are <embedded> checks for x or y ordinates in Ordinate Cmd *p%-1234230.22400X
        byte[] byPotentialOrdinateCmd = new byte[2];

        int nBytes = strm.Read(byPotentialOrdinateCmd, 0, byPotentialOrdinateCmd.Length);

        string strPotentialOrdinateCmd = Encoding.ASCII.GetString(byPotentialOrdinateCmd);

        if (nBytes > 0 && strPotentialOrdinateCmd.Equals(PCL_PARAMS_ORDINATE)) {

          bIsOrdinateCmd = true;

          // Holds every byte between "*p" and the terminating letter, i.e. the numeric parameter
          // text.
          byte[] byOrdinate = new byte[lCmdPos - strm.Position];
          nBytes = strm.Read(byOrdinate, 0, byOrdinate.Length);

          if (nBytes > 0) {

            strPotentialOrdinate = Encoding.ASCII.GetString(byOrdinate);

            //...localize radix char for this command
            int indexOrdinateChar;

            indexOrdinateChar = strPotentialOrdinate.IndexOf('x');
            if (indexOrdinateChar < 0)
              indexOrdinateChar = strPotentialOrdinate.IndexOf('y');

            // forms like: *p+60184yYY contain an embedded y...  
            if (indexOrdinateChar >= 0) {

              string strFor2ndOrd = strPotentialOrdinate.Substring(indexOrdinateChar+1, strPotentialOrdinate.Length - (indexOrdinateChar+1));

              // e.g. "*p1497x27852068y"
              if (strFor2ndOrd.Length > 0) {
                double ord2ndExtract = System.Convert.ToDouble(strFor2ndOrd);

                if (strPotentialOrdinate.IndexOf('x') > 0)
                  Y = ord2ndExtract;
                else
                  X = ord2ndExtract;
              }

              strPotentialOrdinate = strPotentialOrdinate.Substring(0, indexOrdinateChar);

              #region Relocate Ordinate Value
              if (strPotentialOrdinate.Length > 0) {

                double currentOrdinateVal = System.Convert.ToDouble(strPotentialOrdinate);

                if (chCmd == 'Y')
                  X = currentOrdinateVal;
                else
                  Y = currentOrdinateVal;
              }
              #endregion

            } else if (strPotentialOrdinate.Length > 0) {

              double currentOrdinateVal = System.Convert.ToDouble(strPotentialOrdinate);

              if (chCmd == 'X')
                X = currentOrdinateVal;
              else
                Y = currentOrdinateVal;
            }
          }
        }
      }


      // On success the caller resumes just past the command letter; otherwise nothing was
      // consumed.
      if (bIsOrdinateCmd)
        strm.Seek(lCmdPos+1, SeekOrigin.Begin);
      else
        strm.Seek(lCmdStartPos, SeekOrigin.Begin);

      return bIsOrdinateCmd;
    }

    /// <summary>
    /// Recognizes a command ending in 'W' whose first two bytes match a group in
    /// PCL_WIDE_CMD_PARAM_GRPS, and returns its payload length in nBytes (-1 if not wide). Example
    /// "*b2m120W": the text between is "2m120", the last lowercase letter is 'm', so nBytes = 120.
    /// An empty or non-numeric count makes Convert.ToInt32 throw.
    /// </summary>
    private bool              IsWideCmd(out int nBytes, Stream strm, long lCmdPos) {
      bool      bIsWideCmd = false;

      nBytes = -1;

      long lCmdStartPos = strm.Position;

      #region Get Back 1st Char to ID this as "W"
      strm.Seek(lCmdPos, SeekOrigin.Begin);
      char chCmd = (char)strm.ReadByte();

      strm.Seek(lCmdStartPos, SeekOrigin.Begin);
      #endregion

      if (chCmd == PCL_WIDE_CMD) {

        // only need 2 checks... 
        byte[] byWideCmd = new byte[PCL_WIDE_CMD_PARAM_GRPS_LEN];

        int n = strm.Read(byWideCmd, 0, byWideCmd.Length);

        if (n > 0) {
          string strWideCmd = Encoding.ASCII.GetString(byWideCmd);

          // The groups are distinct two-character strings, so at most one can match.
          foreach (string s in PCL_WIDE_CMD_PARAM_GRPS) {

            if (strWideCmd.StartsWith(s)) {

              bIsWideCmd = true;

              // The bytes between the group and the 'W' end with the decimal payload length, e.g.
              // "120", or "2m120" when other parameters are combined before it.
              byte[] byPayloadLen = new byte[lCmdPos - strm.Position];

              n = strm.Read(byPayloadLen, 0, byPayloadLen.Length);

              string nBytesASCII = Encoding.ASCII.GetString(byPayloadLen);
              nBytesASCII = nBytesASCII.Substring(nBytesASCII.LastIndexOfAny(PCL_CMDS.ToLower().ToCharArray()) + 1);

              nBytes = System.Convert.ToInt32(nBytesASCII);
            }
          }
        }
      }

      if (bIsWideCmd)
        strm.Seek(lCmdPos+1, SeekOrigin.Begin);
      else
        strm.Seek(lCmdStartPos, SeekOrigin.Begin);

      return bIsWideCmd;
    }

    /// <summary>
    /// Case-insensitive match of the selected code against the configured list; for example "8u"
    /// matches a set whose Code is "8U".
    /// </summary>
    private bool              ParseSymbolSet(string strSet) {

      bool      bParseSymSet = false;

      foreach (SymbolSet ss in m_listSymbolSets) {

        if (string.Compare(ss.Code, strSet, true) == 0) {
          bParseSymSet = true;
          break;
        }
      }

      return bParseSymSet;
    }

    /// <summary>
    /// Scans forward to the first uppercase letter or '@' and returns its absolute position, or -1
    /// at end of stream. The stream position is always restored, so this is a pure look-ahead.
    /// </summary>
    private long              GetCommandPos(Stream strm) {

      long        lCmdPos = -1L;

      long        lCmdStartPos = strm.Position;

      int         chByte = strm.ReadByte();
      while (PCL_CMDS.IndexOf((char)chByte) < 0 && chByte != -1)
        chByte = strm.ReadByte();

      if (chByte != -1)
        lCmdPos = strm.Position - 1;

      strm.Seek(lCmdStartPos, SeekOrigin.Begin);

      return lCmdPos;
    }

    /// <summary>
    /// Recognizes a symbol-set selection: '(' followed by a digit. sSymSet is the text from that
    /// digit through the terminating letter, e.g. ESC "(8U" yields "8U", and the stream is left
    /// after the letter.
    /// </summary>
    private bool              IsSymbolSet(out string sSymSet, Stream strm) {
      bool      bIsSymSet = false;
      sSymSet = "";

      long      lStartPos = strm.Position;

      char    c;

      c = (char)strm.ReadByte();
      if (c == '(') {

        long lSymSetStart = strm.Position;

        c = (char)strm.ReadByte();
        if (char.IsDigit(c)) {

          bIsSymSet = true;

          // ReadByte's -1 becomes 0xFFFF when cast to char, so reaching end of stream also stops
          // the scan.
          while (PCL_CMDS.IndexOf(c) < 0 && c != (char)0xFFFF)
            c = (char)strm.ReadByte();

          long lSymSetEnd = strm.Position;

          byte[] symset = new byte[lSymSetEnd - lSymSetStart];

          strm.Seek(lSymSetStart, SeekOrigin.Begin);

          int br = strm.Read(symset, 0, symset.Length);

          if (br > 0)
            sSymSet = Encoding.ASCII.GetString(symset);

        }
      }

      if (bIsSymSet == false)
        strm.Seek(lStartPos, SeekOrigin.Begin);

      return bIsSymSet;
    }

    /// <summary>
    /// Consumes one byte if it ends a two-byte escape listed in PCL_CMDS_2CHAR.
    /// </summary>
    private bool              IsSingleCommand(Stream strm) {

      bool      bSingleCmd = false;
      long      lStartPos = strm.Position;

      char      chCmd;

      chCmd = (char)strm.ReadByte();

      if (PCL_CMDS_2CHAR.IndexOf(chCmd) >= 0) {
        bSingleCmd = true;
      } else {

        strm.Seek(lStartPos, SeekOrigin.Begin);
      }

      return bSingleCmd;
    }

    /// <summary>
    /// ESC E: consumes the 'E' and reports a reset.
    /// </summary>
    private bool              IsReset(Stream strm) {

      bool      bReset = false;
      long      lStartPos = strm.Position;

      char      chCmd;

      chCmd = (char)strm.ReadByte();
      if (chCmd == 'E') {

        bReset = true;
      } else {

        strm.Seek(lStartPos, SeekOrigin.Begin);
      }

      return bReset;
    }

    /// <summary>
    /// Compares the next UEL_CMD.Length bytes with UEL_CMD and consumes them only on a match.
    /// </summary>
    private bool              IsUEL(Stream strm) {

      bool        bIsUEL = false;

      long        lStartPos = strm.Position;

      Byte[]      by = new byte[UEL_CMD.Length];

      int nBytes = strm.Read(by, 0, by.Length);

      if (nBytes > 0) {

        string sCmd = Encoding.ASCII.GetString(by);

        if (UEL_CMD.Equals(sCmd)) {
          bIsUEL = true;
        }
      }

      if (bIsUEL == false)
        strm.Seek(lStartPos, SeekOrigin.Begin);

      return bIsUEL;
    }

    /// <summary>
    /// Reads PCL.PAPER_CMD_LEN bytes. On a match the stream is placed just after the matched
    /// PCL.PAPERCMD entry, not after the full read, so longer reads do not swallow following bytes.
    /// </summary>
    private bool              IsPageSize(Stream strm) {

      bool        bIsPageSize = false;

      long        lStartPos = strm.Position;

      Byte[]      by = new byte[PCL.PAPER_CMD_LEN];

      int         nBytes = strm.Read(by, 0, PCL.PAPER_CMD_LEN);

      if (nBytes > 0) {

        string sCmd = Encoding.ASCII.GetString(by);

        if (sCmd.StartsWith("&")) {

          foreach (string s in PCL.PAPERCMD) {

            if (sCmd.StartsWith(s)) {
              bIsPageSize = true;
              strm.Seek(lStartPos + s.Length, SeekOrigin.Begin);
              break;
            }
          }
        }
      }

      if (bIsPageSize == false)
        strm.Seek(lStartPos, SeekOrigin.Begin);

      return bIsPageSize;
    }
    #endregion

    /// <summary>
    /// Prefix test, so a line such as "XXXX end" counts as a terminator; ExtractFields skips such
    /// lines.
    /// </summary>
    private bool              IsPageTerm(string sCandidate) {

      bool bTerminatorCheck = false;

      foreach (string s in COVERPAGE_TERMINATORS) {

        if (sCandidate.StartsWith(s)) {
          bTerminatorCheck = true;
          break;
        }
      }

      return bTerminatorCheck;
    }
    #endregion

    #region Generic Field/Values Extraction
    /// <summary>
    /// Splits the text into lines. A line with NameValueDelim at index &gt; 0 starts or extends
    /// that field, and other non-empty lines continue the last named field. Output is
    /// "FieldCount=n", a ';' if any fields exist, then ";name=value" for each value. For example,
    /// "Name: Bob" and "Phone: 1;2" give "FieldCount=2;;Name=Bob;Phone=1;Phone=2", in the table's
    /// enumeration order.
    /// </summary>
    private string            ExtractFields(ref string fromString, char NameValueDelim) {

      #region Fields and map local const to instance datas
      char                                                        []CRLF                  = {'\r', '\n'};
      String                                                      []arrLines;
      CaseInsensitiveHashtable                                    mapFields               = new CaseInsensitiveHashtable();
      string                                                      valuePairName           = null;

      char                                                        []VALUE_DELIM           = {';'};
      #endregion

      #region Parsing Variables
      // Splitting on CR and LF separately turns CRLF into an empty line, which the length check
      // skips. The count argument equals the text length, so it never limits the split.
      arrLines = fromString.Split(CRLF, fromString.Length);
      #endregion

      #region Handle field name/value pairs over multiple lines
      foreach (String s in arrLines) {

        if (s.Length > 0 && IsPageTerm(s) == false) {

          int indexNameValuePair;

          // e.g. FieldName: Value
          indexNameValuePair = s.IndexOf(NameValueDelim);

          // A delimiter at index 0 gives no name, so such a line is treated as a continuation.
          if (indexNameValuePair > 0) {

            valuePairName = s.Substring(0, indexNameValuePair).Trim();

            if (valuePairName.Length > 0) {

              // A repeated field name appends to the same value list instead of replacing it.
              ArrayList             listValues = (ArrayList)mapFields[valuePairName];

              if (listValues == null) {

                listValues = new ArrayList();
                mapFields[valuePairName] = listValues;
              }

              // "Name:" with nothing after it leaves an empty list, which is serialized as "Name=
              // ".
              if (s.Length > indexNameValuePair+1) {

                string strVal = s.Substring(indexNameValuePair+1).Trim();

                AddValues(ref listValues, strVal);
              }
            }
          } else {

            #region Multi-line PDF ValuePair support
            // for a field-value pair like this     "Remote_Host: 192.168.1.120, 192.168.1.123"
            String    strFieldValue = s.Trim();

            if (  (strFieldValue.Length > 0)
                  &&  (valuePairName != null)
                  &&  (valuePairName.Length > 0)
        ) {

              ArrayList     listValues = (ArrayList)mapFields[valuePairName];

              if (listValues == null)
              {
                listValues = new ArrayList();
                mapFields[valuePairName] = listValues;
              }

              if (listValues.Count > 0) {

                if (strFieldValue.IndexOf(';') > 0) {

                  string[]  vals = strFieldValue.Split(VALUE_DELIM);

                  listValues[listValues.Count - 1] = listValues[listValues.Count - 1] + System.Environment.NewLine + vals[0];

                  // Multiple values: add them to this field.
                  for (int i=1; i < vals.Length; i++)  {
                    string v = vals[i].Trim();

                    if (v.Length > 0)
                      listValues.Add(vals[i]);
                  }
                } else {

                  listValues[listValues.Count - 1] = listValues[listValues.Count - 1] + System.Environment.NewLine + strFieldValue;
                }
              } else {

                AddValues(ref listValues, strFieldValue);
              }
            }
            #endregion
          }
        }
      }
      #endregion


      #region Serialize Hashtable with ';' Split field value pairs
      StringBuilder           buff = new StringBuilder();

      buff.Append("FieldCount=");
      buff.Append(mapFields.Count);

      if (mapFields.Count > 0)
        buff.Append(VALUE_DELIM[0]);

      foreach (DictionaryEntry de in mapFields) {

        valuePairName = (String)de.Key;

        // index based enumeration is oftens confused w/ id based enumeration!
        ArrayList listValues = (ArrayList)de.Value;

        if (listValues.Count > 0)
        {
          foreach(string strVal in listValues) {

            buff.Append(VALUE_DELIM[0]);
            buff.Append(valuePairName);
            buff.Append('=');
            buff.Append(strVal);
          }
        } else {

          buff.Append(VALUE_DELIM[0]);
          buff.Append(valuePairName);
          buff.Append('=');
          buff.Append(' ');   // space indicates no data
        }
      }
      #endregion

      return buff.ToString();
    }

    /// <summary>
    /// Splits on ';' only when it appears past index 0, keeping empty pieces ("a;;b" gives "a", "",
    /// "b"); a value starting with ';' stays whole. Empty input adds nothing.
    /// </summary>
    private void              AddValues(ref ArrayList listValues, string sFieldValue) {

      if (sFieldValue.Length > 0) {

        if (sFieldValue.IndexOf(';') > 0)
        {
          string[] vals;
          char []  VALUE_DELIM = {';'};

          vals = sFieldValue.Split(VALUE_DELIM);

          listValues.AddRange(vals);
        }
        else {

          listValues.Add(sFieldValue);
        }
      }
    }
    #endregion

    #region ParsePCL
    /// <summary>
    /// PCL path: extracted page text with ':' as the name/value delimiter.
    /// </summary>
    private String            ParsePCL(String sFile) {

      // getting the cover page into a string
      String          strPCLCoverPage          = ExtractCoverPage(sFile);

      char            NameValueDelim            =  ':';
      return ExtractFields(ref strPCLCoverPage, NameValueDelim);
    }

    #region ParseText
    /// <summary>
    /// Text-file path: filtered lines with '=' as the delimiter.
    /// </summary>
    private String                ParseText(String lpstrPath) {

      #region Separator Char
      char            chNameValuePairSepChar      =  '=';
      #endregion

      // getting the file into a string
      String          strPCLCoverPage          = CleanupTextString(lpstrPath);
      return ExtractFields(ref strPCLCoverPage, chNameValuePairSepChar);
    }
    #endregion
    #endregion

    #region Attributes


    /// <summary>
    /// Returns the extracted page text without splitting it into fields.
    /// </summary>
    public String getCleanString(String strFile) {

      return ExtractCoverPage(strFile);

    }

    [Category("Operation")]
    [Description("Option, 0 default: stop at first page; 1: disregard printed pages until hit terminator; 2: keep every page that has a PCL coverpage")]
    [DefaultValue(Options.STOP_AT_FIRSTPAGE)]
    public int     Option {
      get { return (int)m_option; }
      set { m_option = (Options)value; }
    }

    /// <summary>
    /// DISARD_UNTILL_TERMINATED has no dedicated check: it gets the default path of erasing each
    /// page until one ends in a terminator.
    /// </summary>
    public enum Options {
      STOP_AT_FIRSTPAGE = 0,      // default
      DISARD_UNTILL_TERMINATED,   // delimited pcl ...
      KEEP_ALL,                   // delimited ...
    }

    [Category("Operation")]
    [Description("Save Cover Page as Text - CoverPage.Txt")]
    [DefaultValue(false)]
    public bool     SaveText {
      get { return m_bSaveText; }
      set { m_bSaveText = value; }
    }

    [Category("Operation")]
    [Description("Symbol Sets")]
    [DefaultValue(false)]
    public string   SymbolSets {
      get {

        return SymbolSet.ToCodes(m_listSymbolSets);
      }
      set {

        if (value != null && value.Length > 0) {

          IList listSymbolSets = SymbolSet.ToSymbolSets(value);
          m_listSymbolSets.Clear();
          m_listSymbolSets.AddRange(listSymbolSets);
        }
      }
    }

    public string   getValuePairsFromTextFile(string filename) {

      return ParseText(filename);
    }

    /// <summary>
    /// Parses text already in memory with a caller-chosen delimiter, skipping all PCL handling.
    /// </summary>
    public string getValuePairsFromText(String sText, char chDelim)
    {
      return ExtractFields(ref sText, chDelim);
    }

    #endregion
  }

  /// <summary>
  /// One captured byte with the cursor coordinates in force when it was read. The ordering is by Y,
  /// then X, so sorting yields reading order; comparing with a non-PCLCharacter returns 1.
  /// </summary>
  class PCLCharacter : IComparable {

    #region Fields
    private double m_Xord;
    private double m_Yord;

    private byte m_Ch;

    /// <summary>
    /// True when the caller bumped X to keep consecutive characters apart rather than taking it
    /// from a position command.
    /// </summary>
    bool m_bFakeX;
    #endregion

    #region Constructor
    internal PCLCharacter(double Xord, double Yord, byte ch, bool bFakeX) {
      m_Xord = Xord;
      m_Yord = Yord;
      m_Ch = ch;

      m_bFakeX = bFakeX;
    }
    #endregion

    #region IComparable implementation
    public int CompareTo(object obj)  {

      int result = 1;

      if (obj is PCLCharacter) {

        PCLCharacter      rhsPclChar = (PCLCharacter)obj;

        if (this.m_Yord > rhsPclChar.m_Yord)
          result = 1;
        else if (this.m_Yord < rhsPclChar.m_Yord) {

          result = -1;

        } else {

          if (this.m_Xord > rhsPclChar.m_Xord)
            result = 1;
          else  if (this.m_Xord < rhsPclChar.m_Xord)
            result = -1;
          else
            result = 0;
        }
      }

      return result;
    }
    #endregion

    #region Attributes
    internal double Xord {
      get { return m_Xord; }
    }
    internal double Yord {
      get { return m_Yord; }
    }
    internal byte Byte {
      get { return m_Ch; }
    }

    internal bool FakeX {
      get { return m_bFakeX; }
    }

    internal char Char {
      get { return (char)m_Ch; }
    }
    #endregion

    public override string ToString()
    {
      // Formats as "(X,Y) = c", e.g. "(100,200) = A".
      return string.Format("({0},{1}) = {2}", m_Xord, m_Yord, Encoding.ASCII.GetString(new byte[] {m_Ch}));
    }
  }
}
