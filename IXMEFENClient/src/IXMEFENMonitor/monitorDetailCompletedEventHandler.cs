namespace com.welnotia.ixmefen.IXMEFENMonitor {
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.1433")]
    public delegate void monitorDetailCompletedEventHandler(object sender, monitorDetailCompletedEventArgs e);
}
