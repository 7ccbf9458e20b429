/*
 * Round-trip tests of OnsiteConfig against a config file in a fresh temporary folder and the
 * machine registry key REG_KEY. Each test edits a config, saves it, builds a new one on the same
 * file and checks what came back. Some tests patch the saved XML between saves to plant a log path
 * or an older ConfigVersion. NewConfig clears the registry values before every construction, so
 * the config always reads the path it is given; MailTests, ParserTests and other classes call it
 * for the same reason.
 */
using System;
using System.IO;
using System.Net;
using System.Xml;
using com.welnotia.config;
using LumiSoft.Net;
using Microsoft.Win32;
using Xunit;

namespace OnsiteTests.Config
{
	/// <summary>
	/// Tests that use the onsite registry key run one after the other.
	/// </summary>
	[CollectionDefinition("OnsiteRegistry", DisableParallelization = true)]
	public class OnsiteRegistryCollection
	{
	}

	[Collection("OnsiteRegistry")]
	public class ConfigTests : IDisposable
	{
		/// <summary>
		/// Under HKLM, so every class that writes here joins the OnsiteRegistry collection and none
		/// of them run in parallel.
		/// </summary>
		internal const string REG_KEY = "SOFTWARE\\SecureDocumentExchange\\onsite";
		private string m_sDir;

		public ConfigTests()
		{
			// xUnit makes a new instance for every test, so the GUID gives each test its own
			// folder and config file.
			m_sDir = Path.Combine(Path.GetTempPath(), "cfgtest" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(m_sDir);
		}

		public void Dispose()
		{
			// Recursive, so the config, any backup beside it and the created subfolders all go;
			// Directory.Delete throws if a file in the folder is still open.
			Directory.Delete(m_sDir, true);
		}

		/// <summary>
		/// A config at dir/OnsiteConfig.xml; the registry names no other file and no web service.
		/// </summary>
		internal static OnsiteConfig NewConfig(string sDir)
		{
			using (RegistryKey key = Registry.LocalMachine.CreateSubKey(REG_KEY))
			{
				// false: a value that is already missing is not an error, so this also works on a
				// machine where the key is new.
				key.DeleteValue("ConfigFile", false);
				key.DeleteValue("WebService", false);
			}
			return new OnsiteConfig(Path.Combine(sDir, "OnsiteConfig.xml"), REG_KEY);
		}

		[Fact]
		public void EditedConfigLoadsBackTheSame()
		{
			OnsiteConfig cfg = NewConfig(m_sDir);
			cfg.ServiceConf.SMTPHost = "127.0.0.1";
			cfg.ServiceConf.SMTPPort = 2525;
			cfg.ServiceConf.AdminEmail = "admin@site.test";
			cfg.ServiceConf.ConvertImages = true;
			cfg.SMTPConf.Port = 2626;
			cfg.SMTPConf.StartTLS = SMTPOptionTLS.required;
			cfg.ProxyConf.Enabled = true;
			cfg.ProxyConf.Address = new Uri("http://127.0.0.1:3128/");
			WatchConfig watch = new WatchConfig();
			watch.Path = m_sDir;
			watch.Filter = "*.PCL";
			watch.AlternateUrl = "http://127.0.0.1:8080/alt";
			cfg.ServiceConf.AddWatch(watch);
			// SaveConfig reports failure as false rather than throwing, so each save here is
			// asserted.
			Assert.True(cfg.SaveConfig());

			// a log folder set in the file survives the next save
			string sLogDir = Path.Combine(m_sDir, "logs");
			XmlDocument doc = new XmlDocument();
			doc.Load(cfg.ConfigPath);
			((XmlElement)doc.SelectSingleNode("/OnsiteConfig/Property[@Name='LogPath']")).InnerXml = "<![CDATA[" + sLogDir + "]]>";
			doc.Save(cfg.ConfigPath);
			// Loading the patched file puts the planted log path in memory, so the second save has
			// to write it back next to the new monitor address.
			cfg = NewConfig(m_sDir);
			cfg.ServiceConf.MonitorEmail = "monitor@site.test";
			Assert.True(cfg.SaveConfig());

			cfg = NewConfig(m_sDir);
			Assert.Equal("127.0.0.1", cfg.ServiceConf.SMTPHost);
			Assert.Equal(2525, cfg.ServiceConf.SMTPPort);
			Assert.Equal("admin@site.test", cfg.ServiceConf.AdminEmail);
			Assert.Equal("monitor@site.test", cfg.ServiceConf.MonitorEmail);
			Assert.True(cfg.ServiceConf.ConvertImages);
			Assert.Equal(sLogDir, cfg.ServiceConf.PathLog);
			Assert.Equal(2626, cfg.SMTPConf.Port);
			Assert.Equal(SMTPOptionTLS.required, cfg.SMTPConf.StartTLS);
			// never set, the smart host port is the SMTP port
			Assert.Equal(25, cfg.SMTPConf.SmartHostPort);
			Assert.True(cfg.ProxyConf.Enabled);
			Assert.Equal(new Uri("http://127.0.0.1:3128/"), cfg.ProxyConf.Address);
			Assert.Single(cfg.ServiceConf.Watches);
			WatchConfig loaded = (WatchConfig)cfg.ServiceConf.Watches[0];
			// Set as *.PCL, the filter comes back as .pcl: the wildcard is dropped and the case
			// lowered somewhere between setting, saving and loading.
			Assert.Equal(".pcl", loaded.Filter);
			Assert.Equal("http://127.0.0.1:8080/alt", loaded.AlternateUrl);
			// the watch's own URL is not the main web service
			Assert.True(string.IsNullOrEmpty(cfg.ServiceConf.IXMEFENWebservice));
		}

		[Fact]
		public void UpgradeKeepsBackupOfOriginalFile()
		{
			OnsiteConfig cfg = NewConfig(m_sDir);
			cfg.ServiceConf.SMTPHost = "127.0.0.1";
			cfg.SaveConfig();
			XmlDocument doc = new XmlDocument();
			doc.Load(cfg.ConfigPath);
			((XmlElement)doc.SelectSingleNode("/OnsiteConfig/Property[@Name='ConfigVersion']")).InnerXml = "<![CDATA[2.2]]>";
			doc.Save(cfg.ConfigPath);
			// The exact text before the upgrade is what the backup has to match byte for byte.
			string sOriginal = File.ReadAllText(cfg.ConfigPath);

			cfg = NewConfig(m_sDir);
			cfg.ServiceConf.SMTPPort = 26;
			cfg.SaveConfig();
			cfg.ServiceConf.SMTPPort = 27;
			// A second save after the upgrade must leave the backup alone; the assert fails if the
			// backup is rewritten with upgraded text.
			cfg.SaveConfig();

			// The backup name puts the old version in front of the file name: 2.2 plus
			// OnsiteConfig.xml.
			Assert.Equal(sOriginal, File.ReadAllText(Path.Combine(m_sDir, "2.2OnsiteConfig.xml")));
		}

		[Fact]
		public void MalformedConfigFileCanBeSavedOver()
		{
			// A truncated document that cannot be parsed. Building the config must not throw, and
			// the save then writes over it.
			File.WriteAllText(Path.Combine(m_sDir, "OnsiteConfig.xml"), "<OnsiteConfig><Property");
			OnsiteConfig cfg = NewConfig(m_sDir);
			cfg.ServiceConf.SMTPHost = "127.0.0.1";
			Assert.True(cfg.SaveConfig());
		}

		[Fact]
		public void ValidateWatchReportsEachFault()
		{
			WatchConfig watch = new WatchConfig();
			watch.Path = m_sDir;
			watch.Filter = ".pdf";
			// A path that exists, one filter and no alternate URL pass. Each later step adds one
			// fault, so the return value names that fault.
			Assert.Equal(WatchConfig.Valid.Valid, watch.ValidateWatch());

			watch.AlternateUrl = "not a url";
			Assert.Equal(WatchConfig.Valid.InvalidWebservice, watch.ValidateWatch());

			watch.AlternateUrl = null;
			// Filters holds what Filter set; null leaves the watch with no filter at all.
			watch.Filters = null;
			Assert.Equal(WatchConfig.Valid.InvalidFilter, watch.ValidateWatch());

			// Filters is still null here, so getting PathNotExist and not InvalidFilter shows the
			// path is checked before the filters.
			watch.Path = Path.Combine(m_sDir, "missing");
			Assert.Equal(WatchConfig.Valid.PathNotExist, watch.ValidateWatch());
		}

		[Fact]
		public void IPFilterMatchesItsOwnHost()
		{
			IPAddress host = IPAddress.Parse("192.0.2.10");
			Assert.True(new IPRange(host).InRange(host));
			// A bare address and a 32-bit prefix both describe the one host, so InRange must
			// accept it either way.
			Assert.True(new IPRange(host, 32).InRange(host));
		}
	}
}
