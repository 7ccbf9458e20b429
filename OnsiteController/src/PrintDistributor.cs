using System;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using System.Text;
using System.Collections;
using System.Runtime.InteropServices;
using com.welnotia.ixmefen.OnsiteController.Properties;
using System.Diagnostics;

namespace com.welnotia.ixmefen.OnsiteController
{
	// works with printer drivers installed on the local machine
	//-------------------------------------------------------
	public class PrintDistributor 
	{
		#region DLLImports
		// PD3 imports
		[DllImport("winspool.drv",CharSet=CharSet.Ansi,SetLastError=true)]
		public static extern IntPtr AddPrinter(int pName,UInt32 Level,ref PRINTER_INFO_2 pPrinter);
		[DllImport("winspool.drv",CharSet=CharSet.Ansi,SetLastError=true)]
		public static extern bool AddPortExW(int ServerName, UInt32 Level,ref PORT_INFO_1 PortInfo,[MarshalAsAttribute(UnmanagedType.LPWStr)] string pMonitorName);
		[DllImport("winspool.drv",CharSet=CharSet.Ansi,SetLastError=true)]
		public static extern bool EnumPrinterDrivers([MarshalAsAttribute(UnmanagedType.LPWStr)] string pName,[MarshalAsAttribute(UnmanagedType.LPWStr)] string pEnvironment,UInt32 Level,IntPtr pBuff,UInt32 cbBuf,out UInt32 pcbNeeded,out UInt32 pcReturned);
		
		// Windows dlls
		[DllImport("winspool.drv",CharSet=CharSet.Ansi,SetLastError=true)]
		public static extern bool DeletePort([MarshalAs(UnmanagedType.LPWStr)] string pszServer,IntPtr hWnd,[MarshalAs(UnmanagedType.LPWStr)] string pszPortName);
		[DllImport("winspool.drv",CharSet=CharSet.Ansi,SetLastError=true)]
		public static extern bool OpenPrinter([MarshalAs(UnmanagedType.LPStr)] string szPrinter,out IntPtr hPrinter, IntPtr pd);
		[DllImport("winspool.drv",CharSet=CharSet.Ansi,SetLastError=true)]
		public static extern bool ClosePrinter(IntPtr hPrinter);
		[DllImport("winspool.drv",CharSet=CharSet.Ansi,SetLastError=true)]
		public static extern bool DeletePrinter(IntPtr hPrinter);
		#endregion

		#region Member Variables
		private string m_sCfgPath;
		
		private bool m_bGetProcsNotAvailable;

		private static string ELEM_SETTINGS = "Settings";
		private static string ELEM_PORTS = "Ports";
		private static string PRINT_DISTRIBUTOR_3_PROC = "console";
		#endregion

		//-------------------------------------------------------
		public PrintDistributor(string sConfigPath)
		{
			m_sCfgPath = sConfigPath;
		}

		//-------------------------------------------------------
		private XmlDocument LoadConfig(string sConfigPath,out PrinterToWatch[] arrVirtualPrinters)
		{
			XmlDocument xmlDoc = new XmlDocument();
			XmlElement xmlConfig = null;
			if(File.Exists(sConfigPath))
			{
				// Print distributor has the nasty habit of leaving the XML file in an unreadable state
				// so we make a copy then try to load it
				string sConfigCopyPath = sConfigPath+"."+DateTime.Now.Ticks;
				// The load works on a uniquely named copy made from the current tick count. A
				// second copy in the same tick would fail on File.Copy.
				File.Copy(sConfigPath, sConfigCopyPath);
				XmlTextReader xrdr = new XmlTextReader(sConfigCopyPath);
				// A null resolver stops the reader from fetching external DTDs or entities.
				xrdr.XmlResolver = null;
				try
				{
					xmlDoc.Load(xrdr);
				}
				finally
				{
					xrdr.Close();
					xrdr = null;
					File.Delete(sConfigCopyPath);
				}
				// Missing Settings or Ports elements are created in memory only. They reach disk
				// only when Add saves the document.
				xmlConfig = (XmlElement)(xmlDoc.SelectSingleNode("/Settings/Ports"));
				if(xmlConfig == null)
				{
					XmlElement xmlSettings = (XmlElement)(xmlDoc.SelectSingleNode("/Settings"));
					if(xmlSettings == null)
					{
						xmlSettings = xmlDoc.CreateElement(ELEM_SETTINGS);
						xmlDoc.AppendChild(xmlSettings);
					}
					xmlConfig = xmlDoc.CreateElement(ELEM_PORTS);
					xmlSettings.AppendChild(xmlConfig);
				}
			}
			else
			{
				xmlDoc.AppendChild(xmlDoc.CreateXmlDeclaration("1.0", Encoding.UTF8.WebName, null));
				XmlElement root = xmlDoc.CreateElement(ELEM_SETTINGS);
				xmlDoc.AppendChild(root);
				xmlConfig = xmlDoc.CreateElement(ELEM_PORTS);
				root.AppendChild(xmlConfig);
			}
			// for each port check if it is a print to watch
			ArrayList ptwList = new ArrayList();
			// The path is absolute, so it searches the whole document, not just below xmlConfig.
			// Only Port elements accepted by IsPrintToWatch become entries.
			XmlNodeList portList = xmlConfig.SelectNodes("/Settings/Ports/Port");
			foreach(XmlNode portNode in portList)
			{
				if(PrinterToWatch.IsPrintToWatch((XmlElement)portNode))
				{
					PrinterToWatch ptw = new PrinterToWatch((XmlElement)portNode);
					ptwList.Add(ptw);
				}
			}
			arrVirtualPrinters = (PrinterToWatch[])ptwList.ToArray(typeof(PrinterToWatch));
			return xmlDoc;
		}

		//-------------------------------------------------------
		public PrinterToWatch Add(string sPrinterDriver,string sWatch,string sName,string sComment)
		{
			PrinterToWatch retPrinter = null;
			// Driver, watch folder and name must all be non-empty, and the watch folder must
			// already exist. Otherwise the method returns null and changes nothing.
			if(sPrinterDriver != null && sPrinterDriver.Length > 0 && sWatch != null && sWatch.Length > 0 && sName != null && sName.Length > 0 && System.IO.Directory.Exists(sWatch))
			{
				bool bExists = false;
				PrinterToWatch[] arrPtW;
				XmlDocument xmlDoc = LoadConfig(m_sCfgPath, out arrPtW);
				
				// check that the locall printer doesn't already exist
				foreach(PrinterToWatch ptw in arrPtW)
				{
					// A printer counts as a duplicate if its label or its watch folder is already
					// in use. The comparison is ordinal and case-sensitive.
					if(ptw.Label.Equals(sName) || ptw.Watch.Equals(sWatch))
					{
						bExists = true;
						break;
					}
				}	
				if(!bExists)
				{
					// add the new one to the xml doc
					PrinterToWatch newPtw = new PrinterToWatch(xmlDoc,sWatch, sName);
					// print distributor has the nasty habit of leaving the XML file in an unreadable state
					// so we save to a temporary file and then replace the config with it
					string sTempConfigPath = m_sCfgPath+".tmp";
					// Saving to a temporary file first means a failed save leaves the old config
					// in place. Delete and then Move are used because Move will not overwrite an
					// existing file.
					xmlDoc.Save(sTempConfigPath);
					File.Delete(m_sCfgPath);
					File.Move(sTempConfigPath, m_sCfgPath);
						
					// This avoids the need to restart the PrintDistributorService:
					// just add the port and the actual local printer

					// we add the ptw config info to the PD xml config, as required
					
					try
					{
						// create the port
						PORT_INFO_1 pi = new PORT_INFO_1();
						pi.pPortName = sName;
						// The port name is the same as the printer name, and AddPrinter below connects
						// the two. The config is already saved at this point; on a failure here the
						// finally block takes the entry out again and null is returned.
						if(PrintDistributor.AddPortExW(0,1,ref pi,"Print Distributor 3"))
						{
							// create the printer
							PRINTER_INFO_2 prninfo = new PRINTER_INFO_2();
							prninfo.Attributes = 0;
							prninfo.AveragePPM = 0;
							prninfo.cJobs = 0;
							prninfo.DefaultPriority = 0;
							prninfo.pComment = sComment;
							prninfo.pDatatype = 0;
							prninfo.pDevMode = 0;
							prninfo.pDriverName = sPrinterDriver;
							prninfo.pLocation = 0;
							prninfo.pParameters = 0;
							prninfo.pPortName = sName;
							prninfo.pPrinterName = sName;
							prninfo.pPrintProcessor = "WinPrint";
							prninfo.Priority = 0;
							prninfo.pSecurityDescriptor = 0;
							prninfo.pSepFile = 0;
							prninfo.pServerName = 0;
							prninfo.pShareName = 0;
							prninfo.StartTime = 0;
							prninfo.Status = 0;
							prninfo.UntilTime = 0;
							// Level 2 takes a PRINTER_INFO_2. Zero fields are left for the spooler to
							// fill with defaults. On failure null is returned, and the new port
							// remains.
							IntPtr hPrinter = PrintDistributor.AddPrinter(0, 2, ref prninfo);
							if(IntPtr.Zero == hPrinter)
							{
								Console.WriteLine("Error creating printer "+prninfo.pPrinterName+" "+Marshal.GetLastWin32Error());
							}
							else
							{
								PrintDistributor.ClosePrinter(hPrinter);
								retPrinter = newPtw;
							}
						}
					}
					finally
					{
						// A port or printer that could not be created takes its entry out of the config
						// again, so that the name and folder can be tried once more.
						if(retPrinter == null)
						{
							XmlNode xmlPorts = xmlDoc.SelectSingleNode("/Settings/Ports");
							xmlPorts.RemoveChild(xmlPorts.LastChild);
							xmlDoc.Save(sTempConfigPath);
							File.Delete(m_sCfgPath);
							File.Move(sTempConfigPath, m_sCfgPath);
						}
					}
				}
			}
			return retPrinter;
		}

		//-------------------------------------------------------
		public bool DeletePrinter(string sPrinter)
		{
			IntPtr hPrinter = new IntPtr(0);
			bool bDeleted = false;
			
			// Open the printer.
    
			if(OpenPrinter(sPrinter, out hPrinter, IntPtr.Zero))
			{
				// delete the printer
				bDeleted = PrintDistributor.DeletePrinter(hPrinter);
				if (!bDeleted)
				{
					Console.WriteLine("Error deleting printer "+sPrinter+" "+Marshal.GetLastWin32Error());
				}
				PrintDistributor.ClosePrinter(hPrinter);
			}
			
			// False when the printer could not be opened or deleted.
			return bDeleted;
		}

		//-------------------------------------------------------
		public static string[] ListPrinterDrivers()
		{
			string[] arrDrvNames = new String[0];
			// establish how many print drivers are installed
			try
			{
				UInt32 cbNeeded = 0;
				UInt32 cReturned = 0;
				IntPtr pDrivers= IntPtr.Zero;
				// The first call uses a zero-size buffer only to learn the required size in
				// cbNeeded.
				PrintDistributor.EnumPrinterDrivers(null,null,1,(IntPtr)0,0,out cbNeeded,out cReturned);
				if(cbNeeded > 0)
				{
					// The memory is freed only if no exception occurs before FreeHGlobal. Any
					// exception is swallowed and an empty array is returned.
					pDrivers = Marshal.AllocHGlobal((int)cbNeeded);
					bool bRet = PrintDistributor.EnumPrinterDrivers(null,null,1,pDrivers,cbNeeded,out cbNeeded,out cReturned);
					if(bRet && cReturned>0)
					{
						arrDrvNames = new string[cReturned];
						IntPtr iptr = pDrivers;
						for(int i=0;i<cReturned;i++)
						{
							// print out all the names
							DRIVER_INFO_1 prnDrv = (DRIVER_INFO_1)Marshal.PtrToStructure(iptr,typeof(DRIVER_INFO_1));
							arrDrvNames[i] = prnDrv.sName;
							// move the pointer forward to the next returned structure
							int iDelta = Marshal.SizeOf(prnDrv);
							iptr = (IntPtr)((long)iptr+iDelta);
						}
					}
					Marshal.FreeHGlobal(pDrivers);
				}
			}
			catch(Exception)
			{}
			return arrDrvNames;
		}

		//-------------------------------------------------------
		public bool IsPD3ConsoleRunning()
		{
			bool bRunning = true;
			// This assignment is always overwritten by the try block below. Once the process list
			// has failed, each later failure returns false again.
			if(m_bGetProcsNotAvailable)
				bRunning = false;
			try
			{
				// The lookup matches the executable name without its extension, so any process
				// named "console" counts.
				Process[] procs = Process.GetProcessesByName(PRINT_DISTRIBUTOR_3_PROC);
				bRunning = (procs.Length > 0);
			}
			catch(InvalidOperationException)
			{
				MessageBox.Show("Could not determine if the Print Distributor console is running\n If it is, please close it now.");
				m_bGetProcsNotAvailable = true;
				bRunning = false;
			}
			return bRunning;
		}

		#region Properties
		//-------------------------------------------------------
		public PrinterToWatch[] PrintToWatches
		{
			get
			{
				// load the config
				PrinterToWatch[] virtualPrinters = null;
				// The config file is read again on every access. A missing file gives an empty
				// array.
				LoadConfig(m_sCfgPath, out virtualPrinters);
				return virtualPrinters;
			}
		}

		public string ConfigFile
		{
			get
			{
				return m_sCfgPath;
			}
		}
		#endregion
		
	}
}
