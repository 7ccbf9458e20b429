using System;
using System.Windows.Forms;

using com.welnotia.config;
using com.welnotia.ixmefen;

namespace ConfigureDialogExample
{
	/// <summary>
	/// Example client: loads a configuration, shows the SDX Client settings dialog and saves on OK.
	/// Usage: ConfigureDialogExample.exe config.xml [-login]   (-login shows the dialog with LoginOnly)
	/// </summary>
	public class Program
	{
		private const string REG_KEY = "SOFTWARE\\SecureDocumentExchange\\ConfigureDialogExample";

		[STAThread]
		public static void Main(string[] args)
		{
			OnsiteConfig cfg = new OnsiteConfig(args.Length > 0 ? args[0] : "ClientConfig.xml", REG_KEY);
			IXMEFENWebServiceClient ixmefen = new IXMEFENWebServiceClient(cfg);

			ConfigureDialog dlg = new ConfigureDialog();
			dlg.InitialiseIXMEFEN(ref cfg, ref ixmefen);
			dlg.LoginOnly = ( args.Length > 1 && args[1].Equals("-login") );
			if( dlg.ShowDialog() == DialogResult.OK )
			{
				ServiceConfig sc = cfg.ServiceConf;
				Console.WriteLine("URL " + sc.IXMEFENWebservice + ", user " + sc.IXMEFENUser + ", password hash " + sc.IXMEFENPassword);
				Console.WriteLine("PCL " + String.Join(";", sc.PCLFiles) + ", Office " + String.Join(";", sc.OfficeFiles) + ", print Office " + sc.PrintOfficeDocs
					+ " on " + sc.Printer + ", cover page " + sc.CreateCoverPage + ", combine PCL " + sc.CombinePCLs);
				cfg.SaveConfig();
				Console.WriteLine("Saved " + cfg.ConfigPath);
			}
			dlg.Dispose();
		}
	}
}
