namespace com.welnotia.ixmefen.IXMEFEN {
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.1433")]
    public delegate void sendPackageCompletedEventHandler(object sender, sendPackageCompletedEventArgs e);
}
