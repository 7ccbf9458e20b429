/*
 * Hosts parser objects in a separate shadow-copying application domain over the current base
 * directory, so the assemblies it loads are released when that domain is unloaded. NewParser
 * creates a ParserProxy there and copies the PCL settings into it; Unload tears the domain down
 * and clears the field, after which NewParser cannot create parsers.
 */
using System;

namespace com.welnotia.config
{
	public class ParserLoader
    {
      private AppDomain m_domain;        
      
      public ParserLoader()
      {
            System.IO.DirectoryInfo di = new System.IO.DirectoryInfo( AppDomain.CurrentDomain.BaseDirectory );      
      
            AppDomainSetup setup = new AppDomainSetup();
            setup.ApplicationBase = AppDomain.CurrentDomain.BaseDirectory;
            setup.ApplicationName = "Parser";
            setup.PrivateBinPath = di.FullName;
            setup.ShadowCopyFiles = 	"true";
            setup.ShadowCopyDirectories = di.FullName;

            m_domain = AppDomain.CreateDomain("ParserDomain", null, setup);
      }

		public ParserProxy NewParser(OnsiteConfig cfg)
      {
            ParserProxy p = (ParserProxy) 
                m_domain.CreateInstanceAndUnwrap("OnsiteConfig", "com.welnotia.config.ParserProxy");

            p.SymbolSets = cfg.ServiceConf.PCLSymSets;
            p.ParserOptions = cfg.ServiceConf.PCLParseOption;
            
            return p;
      }

      public void Unload()
      {
            if( m_domain != null)
            {
                  AppDomain.Unload(m_domain);  
                  m_domain = null;      
            }
      }

	}
}
