using System;
using System.Runtime.InteropServices;

namespace com.welnotia.ixmefen.OnsiteController
{
	/// <summary>
	/// crypt32 data blob (PfxCertStore).
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct CRYPT_DATA_BLOB
	{
		public int cbData;
		public IntPtr pbData;
	}

	/// <summary>
	/// winspool port level 1, for the Unicode AddPortExW.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, CharSet=CharSet.Unicode)]
	public struct PORT_INFO_1
	{
		public string pPortName;
	}

	/// <summary>
	/// winspool printer level 2 for the ANSI AddPrinter. The pointers that PrintDistributor
	/// leaves at 0 are ints, which matches a 32-bit process.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, CharSet=CharSet.Ansi)]
	public struct PRINTER_INFO_2
	{
		public int pServerName;
		public string pPrinterName;
		public int pShareName;
		public string pPortName;
		public string pDriverName;
		public string pComment;
		public int pLocation;
		public int pDevMode;
		public int pSepFile;
		public string pPrintProcessor;
		public int pDatatype;
		public int pParameters;
		public int pSecurityDescriptor;
		public uint Attributes;
		public uint Priority;
		public uint DefaultPriority;
		public uint StartTime;
		public uint UntilTime;
		public uint Status;
		public uint cJobs;
		public uint AveragePPM;
	}

	/// <summary>
	/// winspool driver level 1, ANSI like EnumPrinterDrivers' declaration.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, CharSet=CharSet.Ansi)]
	public struct DRIVER_INFO_1
	{
		public string sName;
	}
}
