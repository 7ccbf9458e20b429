namespace com.welnotia.ixmefen.IXMEFEN {
    using System.Web.Services;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.312")]
    public delegate void createWorkFlowPackageCompletedEventHandler(object sender, createWorkFlowPackageCompletedEventArgs e);
}
