/*
 * Holds the static PCL tables the parser matches against: control characters, a table of symbol
 * sets keyed by short codes, a preferred subset of that table, and the escape-sequence bodies for
 * page size, orientation, rotation and raster start and end. FindSymbolSet is the one lookup over
 * the symbol-set table, and SymbolSet.ToSymbolSets uses it to turn codes back into objects. The
 * static fields depend on each other in declaration order: the default list indexes the full
 * table, and each command string extends a prefix defined above it.
 */
using System;
using System.Text;

namespace PCLParser
{
	internal class PCL
	{
        /// <summary>
        /// ESC, byte 27; the command strings below are stored without it.
        /// </summary>
        internal const char CHAR_ESC = (char) 27;
        internal const char CHAR_FORMFEED = '\f';
        internal const char CHAR_CR = '\r';
        internal const char CHAR_NL = '\n';
        /// <summary>
        /// Separator used by SymbolSet.ToCodes and ToSymbolSets to join codes into, or split them
        /// from, one string such as "0u;8u".
        /// </summary>
        internal const char FIELD_DELIM = ';';

        /// <summary>
        /// Linear, case-sensitive scan of ARR_SYM_SETS by code. The loop has no early exit, so if
        /// two entries ever shared a code the later one would be returned. Returns null when
        /// nothing matches, for example "0U", because every code in the table is lower case;
        /// ToSymbolSets turns that null into InvalidSymbolSetException. A null sCode also yields
        /// null, since each entry's Code is the receiver of Equals.
        /// </summary>
        internal static SymbolSet FindSymbolSet(string sCode)
        {
            SymbolSet symsetFound = null;
            foreach ( SymbolSet symset in ARR_SYM_SETS )
            {
                if (symset.Code.Equals(sCode))
                    symsetFound = symset;
            }
            return symsetFound;
        }

        /// <summary>
        /// Everything in the class is static, so instances carry no state.
        /// </summary>
        internal PCL()
        {
        }

        /// <summary>
        /// Alias of the parse option that stops at the first page, exposed on this class as a
        /// constant.
        /// </summary>
        public const Parse.Options STOP_FIRSTPAGE = Parse.Options.STOP_AT_FIRSTPAGE;

        /// <summary>
        /// Length of each RASTER_START entry ("*r0A" is 4 characters); RASTER_END_LEN matches the
        /// 3-character "*rB" and "*rC". Changing either table's strings means updating these values
        /// too.
        /// </summary>
        internal const int RASTER_START_LEN = 4;
        internal const int RASTER_END_LEN = 3;

        /// <summary>
        /// Each entry pairs a display name with the short code that FindSymbolSet matches on. Entry
        /// order matters because the SymbolSets enum values are used as indices into this array.
        /// </summary>
        public static SymbolSet[] ARR_SYM_SETS = {
                                        new SymbolSet("PCL ISO 6: ASCII", "0u"),
                                        new SymbolSet("PCL ISO 8859/1 Latin 1 (EC94)", "0n"),
                                        new SymbolSet("PCL Code Page 864 Latin/Arabic 10V 342", "10v"),
                                        new SymbolSet("PCL Code Page 864 Latin/Arabic 8V", "8v"),
                                        new SymbolSet("PCL Cyrillic ASCII (8859/5-1986)", "0r"),
                                        new SymbolSet("PCL DeskTop", "7j"),
                                        new SymbolSet("PCL German", "0g"),
                                        new SymbolSet("PCL Greek-8 - Code Page 869", "8g"),
                                        new SymbolSet("PCL ISO 10: Swedish", "3s"),
						                new SymbolSet("PCL ISO 11: Swedish", "0s"),
                                        new SymbolSet("PCL ISO 11: Swedish names", "0ss"),
                                        new SymbolSet("PCL ISO 13: Katakana", "1k"),
                                        new SymbolSet("PCL ISO 14: JIS ASCII", "0k"),
						                new SymbolSet("PCL ISO 15: Italian", "0i"),
                                        new SymbolSet("PCL ISO 16: Portuguese", "4s"),
                                        new SymbolSet("PCL ISO 17: Spanish", "2s"),
						                new SymbolSet("PCL ISO 2: International Reference", "2u"),
                                        new SymbolSet("PCL ISO 21: German", "1g"),
                                        new SymbolSet("PCL ISO 25: French", "0f"),
                                        new SymbolSet("PCL ISO 4: United Kingdom", "1e"),
                                        new SymbolSet("PCL ISO 57: Chinese", "2k"),
                                        new SymbolSet("PCL ISO 60: Danish/Norwegian", "0d"),
                                        new SymbolSet("PCL ISO 61: Norwegian v2", "1d"),
                                        new SymbolSet("PCL ISO 69: French", "1f"),
                                        new SymbolSet("PCL ISO 84: Portuguese", "5s"),
                                        new SymbolSet("PCL ISO 85: Spanish", "6s"),
						                new SymbolSet("PCL ISO 8859/15 Latin 9", "9n"),
						                new SymbolSet("PCL ISO 8859/2 Latin 2", "2n"),
                                        new SymbolSet("PCL ISO 8859/3 Latin 3", "3n"),
                                        new SymbolSet("PCL ISO 8859/4 Latin 4 (Baltic)", "4n"),
                                        new SymbolSet("PCL ISO 8859/5 Latin/Cyrillic", "10n"),
                                        new SymbolSet("PCL ISO 8859/6 Latin/Arabic", "11n"),
                                        new SymbolSet("PCL ISO 8859/7 Latin/Greek", "12n"),
						                new SymbolSet("PCL ISO 8859/8 Latin/Hebrew", "7h"),
                                        new SymbolSet("PCL ISO 8859/9 Latin 5", "5n"),
                                        new SymbolSet("PCL iso 8859/10 Latin 6", "6n"),
                                        new SymbolSet("PCL ITC ZAPF DINGBATS", "14l"),
                                        new SymbolSet("PCL Legal", "1u"),
						                new SymbolSet("PCL Line Draw-7", "0l"),
						                new SymbolSet("PCL Line Draw-7 (same as 0L)", "0b"),
                                        new SymbolSet("PCL Macintosh", "12j"),
                                        new SymbolSet("PCL Math Symbol Set", "19m"),
                                        new SymbolSet("PCL Microsoft Publishing", "6j"),
						                new SymbolSet("PCL Microsoft Windows MS LineDraw", "8l"),
                                        new SymbolSet("PCL PC-1004", "9j"),
                                        new SymbolSet("PCL PC-775 Baltic Rim codepage", "26u"),
						                new SymbolSet("PCL PC-8", "12g"),
				                        new SymbolSet("PCL PC-8 D/N, Code Page 437N", "11u"),
                                        new SymbolSet("PCL PC-8 TK, Code Page 437T", "9t"),
                                        new SymbolSet("PCL PC-8, Code Page 437", "10u"),
						                new SymbolSet("PCL PC-850 Multilingual", "12u"),
				                        new SymbolSet("PCL PC-851 Latin/Greek", "10g"),
                                        new SymbolSet("PCL PC-852 Latin 2", "17u"),
                                        new SymbolSet("PCL PC-858", "13u"),
						                new SymbolSet("PCL PC-860 Portugal", "20u"),
						                new SymbolSet("PCL PC-861 Iceland", "21u"),
                                        new SymbolSet("PCL PC-862 Latin/Hebrew", "15h"),
				                        new SymbolSet("PCL PC-863 Canada-French", "23u"),
                                        new SymbolSet("PCL PC-865 Norway", "25u"),
                                        new SymbolSet("PCL PC 857 Turkish", "16u"),
						                new SymbolSet("PCL PC 857 Turkish", "8t"),
                                        new SymbolSet("PCL PS Math Symbol Set", "5m"),
                                        new SymbolSet("PCL PS Text", "10j"),
                                        new SymbolSet("PCL Roman-8", "8u"),
						                new SymbolSet("PCL Spanish", "1s"),
                                        new SymbolSet("PCL TISI 620-2533 (Thai)", "0t"),
                                        new SymbolSet("PCL Ventura International", "13j"),
						                new SymbolSet("PCL Ventura US", "14j"),
						                new SymbolSet("PCL Windows-874 superset of TISI 620-2533 (Thai)", "1t"),
                                        new SymbolSet("PCL Windows 3.0 Latin 1", "9u"),
                                        new SymbolSet("PCL Windows 3.1 Latin 1", "19u"),
                                        new SymbolSet("PCL Windows 3.1 Latin 2", "9e"),
                                        new SymbolSet("PCL Windows 3.1 Latin 5", "5t")};

        /// <summary>
        /// Positional names for ARR_SYM_SETS: each member's integer value is the index of the entry
        /// on the matching row of the table, so Roman8 selects the "8u" entry. Adding, removing or
        /// reordering an entry here or in the array without the other shifts every later lookup,
        /// including those in ARR_DEFAULT_SYMSETS.
        /// </summary>
        public enum SymbolSets
        {
            ISO_6_ASCII,
            ISO_8859_1_Latin_1_EC94,
            Code_Page_864_Latin_Arabic_10V_342,
            Code_Page_864_Latin_Arabic_8V,
            Cyrillic_ASCII_8859_5,
            DeskTop,
            German,
            Greek8_Code_Page_869,
            ISO_10_Swedish,
			ISO_11_Swedish,
            ISO_11_Swedish_names,
            ISO_13_Katakana,
            ISO_14_JIS_ASCII,
			ISO_15_Italian,
            ISO_16_Portuguese,
            ISO_17_Spanish,
			ISO_2_International_Reference,
            ISO_21_German,
            ISO_25_French,
            ISO_4_United_Kingdom,
            ISO_57_Chinese,
            ISO_60_Danish_Norwegian,
            ISO_61_Norwegian_v2,
            ISO_69_French,
            ISO_84_Portuguese,
            ISO_85_Spanish,
			ISO_8859_15_Latin_9,
			ISO_8859_2_Latin_2,
            ISO_8859_3_Latin_3,
            ISO_8859_4_Latin_4_Baltic,
            ISO_8859_5_Latin_Cyrillic,
            ISO_8859_6_Latin_Arabic,
            ISO_8859_7_Latin_Greek,
			ISO_8859_8_Latin_Hebrew,
            ISO_8859_9_Latin_5,
            iso_8859_10_Latin_6,
            ITC_ZAPF_DINGBATS,
            Legal,
			Line_Draw7,
			Line_Draw7_same_as_0L,
            Macintosh,
            Math_Symbol_Set,
            Microsoft_Publishing,
			Microsoft_Windows_MS_LineDraw,
            PC1004,
            PC775_Baltic_Rim_codepage,
			PC8,
	        PC8_D_N_Code_Page_437N,
            PC8_TK_Code_Page_437T,
            PC8_Code_Page_437,
			PC850_Multilingual,
	        PC851_Latin_Greek,
            PC852_Latin_2,
            PC858,
			PC860_Portugal,
			PC861_Iceland,
            PC862_Latin_Hebrew,
	        PC863_CanadaFrench,
            PC865_Norway,
            PC_857_Turkish,
			/// <summary>
			/// Second member for the PC 857 Turkish name; it indexes the "8t" entry, while the
			/// member above indexes "16u".
			/// </summary>
			PC_857_Turkish_,
            PS_Math_Symbol_Set,
            PS_Text,
            Roman8,
			Spanish,
            TISI_620_2533_Thai,
            Ventura_International,
			Ventura_US,
			Windows874_superset_of_TISI_620_2533_Thai,
            Windows_30_Latin_1,
            Windows_31_Latin_1,
            Windows_31_Latin_2,
            Windows_31_Latin_5,
        }

        /// <summary>
        /// Preferred subset taken straight from ARR_SYM_SETS, so its entries are the same objects
        /// FindSymbolSet returns. C# runs static initializers in textual order, so this field must
        /// stay below ARR_SYM_SETS. If it were moved above, the indexing would hit a null array
        /// during type initialization.
        /// </summary>
        public static SymbolSet[] ARR_DEFAULT_SYMSETS =  {
															ARR_SYM_SETS[(int) SymbolSets.ISO_6_ASCII],
                                                            ARR_SYM_SETS[(int) SymbolSets.ISO_8859_1_Latin_1_EC94],
                                                        ARR_SYM_SETS[(int) SymbolSets.Windows_30_Latin_1],
                                                        ARR_SYM_SETS[(int) SymbolSets.Windows_31_Latin_1],
															ARR_SYM_SETS[(int) SymbolSets.Windows_31_Latin_2], 
															ARR_SYM_SETS[(int) SymbolSets.Windows_31_Latin_5],
															ARR_SYM_SETS[(int) SymbolSets.PC8_Code_Page_437],
															ARR_SYM_SETS[(int) SymbolSets.Roman8]};


        /// <summary>
        /// Bytes of the platform line terminator: two bytes (CR LF) on Windows and one (LF) on
        /// Unix-like systems, so output written with it differs between platforms.
        /// </summary>
        internal static byte[] NEWLINE = Encoding.ASCII.GetBytes(System.Environment.NewLine);

        /// <summary>
        /// Paper-size bodies are the "&amp;l" prefix plus a number and the terminator 'A'.
        /// PAPER_ORIENT below uses the same "&amp;l" prefix, so only the terminator letter ('A' or
        /// 'O') tells a size command from an orientation command.
        /// </summary>
        internal static string PAPER_SIZE = "&l";
        internal static string PAPER_LETTER = PAPER_SIZE + "2A";
        internal static string PAPER_EXEC = PAPER_SIZE + "1A";
        internal static string PAPER_LEGAL = PAPER_SIZE + "3A";
        internal static string PAPER_LEDG = PAPER_SIZE + "6A";
        internal static string PAPER_A4 = PAPER_SIZE + "26A";
        internal static string PAPER_A3 = PAPER_SIZE + "27A";
        internal static string PAPER_MON = PAPER_SIZE + "80A";
        internal static string PAPER_COM = PAPER_SIZE + "81A";
        internal static string PAPER_DL = PAPER_SIZE + "90A";
        internal static string PAPER_C5 = PAPER_SIZE + "91A";
        internal static string PAPER_B5 = PAPER_SIZE + "100A";

        internal static string PAPER_ORIENT = "&l";
        internal static string PAPER_ORIENT_LAND = PAPER_ORIENT + "0O";
        internal static string PAPER_ORIENT_PORT = PAPER_ORIENT + "1O";
        
        /// <summary>
        /// Rotation bodies use the "&amp;a" prefix with the angle in degrees and the terminator
        /// 'P', for example "&amp;a90P".
        /// </summary>
        internal static string PAPER_ROTATE = "&a";
        internal static string PAPER_ROTATE_0 = PAPER_ROTATE + "0P";
        internal static string PAPER_ROTATE_90 = PAPER_ROTATE + "90P";
        internal static string PAPER_ROTATE_180 = PAPER_ROTATE + "180P";
        internal static string PAPER_ROTATE_270 = PAPER_ROTATE + "270P";

        /// <summary>
        /// Longest length in PAPERCMD: "&amp;l100A" is 6 characters, the same as "&amp;a180P" and
        /// "&amp;a270P", and every other entry is shorter. It is computed from PAPER_B5 alone, so a
        /// longer command added later would not change it.
        /// </summary>
        internal static int PAPER_CMD_LEN = PAPER_B5.Length;

        /// <summary>
        /// All page-setup command bodies in one array: sizes first, then orientation, then
        /// rotation.
        /// </summary>
        internal static string[] PAPERCMD = { PAPER_LETTER, PAPER_EXEC, PAPER_LEGAL, PAPER_LEDG, PAPER_A4, PAPER_A3, PAPER_MON, PAPER_COM, PAPER_DL, PAPER_C5, PAPER_B5,
                                                  PAPER_ORIENT_LAND, PAPER_ORIENT_PORT, PAPER_ROTATE_0, PAPER_ROTATE_90, PAPER_ROTATE_180, PAPER_ROTATE_270};

        /// <summary>
        /// Raster-start bodies differ only in the numeric parameter 0 to 3; raster end has the two
        /// forms "*rB" and "*rC".
        /// </summary>
        internal static string[] RASTER_START = {"*r0A", "*r1A", "*r2A", "*r3A"};
        internal static string[] RASTER_END = {"*rB", "*rC"};
	}
}
