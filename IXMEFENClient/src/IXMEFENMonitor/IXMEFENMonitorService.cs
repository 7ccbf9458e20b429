namespace com.welnotia.ixmefen.IXMEFENMonitor {
    using System;
    using System.Web.Services;
    using System.Diagnostics;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.1433")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="IXMEFENMonitorServiceSoapBinding", Namespace="http://192.168.6.5/ixmefen-demo-ws/services/IXMEFENMonitorService")]
    public class IXMEFENMonitorService : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        public IXMEFENMonitorService() {
            this.Url = "http://192.168.6.5/ixmefen-demo-ws/services/IXMEFENMonitorService";
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://192.168.6.5/ixmefen-demo-ws/services/IXMEFENMonitorService", ResponseNamespace="http://192.168.6.5/ixmefen-demo-ws/services/IXMEFENMonitorService")]
        [return: System.Xml.Serialization.SoapElementAttribute("serviceVersionReturn")]
        public string serviceVersion() {
            object[] results = this.Invoke("serviceVersion", new object[0]);
            return ((string)(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://192.168.6.5/ixmefen-demo-ws/services/IXMEFENMonitorService", ResponseNamespace="http://192.168.6.5/ixmefen-demo-ws/services/IXMEFENMonitorService")]
        [return: System.Xml.Serialization.SoapElementAttribute("monitorRegisterReturn")]
        public string monitorRegister(string in0, string in1, bool in2, string in3, string in4, string in5, int in6, int in7, string in8) {
            object[] results = this.Invoke("monitorRegister", new object[] {
                        in0,
                        in1,
                        in2,
                        in3,
                        in4,
                        in5,
                        in6,
                        in7,
                        in8});
            return ((string)(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://192.168.6.5/ixmefen-demo-ws/services/IXMEFENMonitorService", ResponseNamespace="http://192.168.6.5/ixmefen-demo-ws/services/IXMEFENMonitorService")]
        [return: System.Xml.Serialization.SoapElementAttribute("monitorDetailReturn")]
        public string monitorDetail(string in0, string in1, bool in2, string in3, string in4, string in5, string in6) {
            object[] results = this.Invoke("monitorDetail", new object[] {
                        in0,
                        in1,
                        in2,
                        in3,
                        in4,
                        in5,
                        in6});
            return ((string)(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://192.168.6.5/ixmefen-demo-ws/services/IXMEFENMonitorService", ResponseNamespace="http://192.168.6.5/ixmefen-demo-ws/services/IXMEFENMonitorService")]
        [return: System.Xml.Serialization.SoapElementAttribute("monitorPingReturn")]
        public string monitorPing(string in0, string in1, bool in2, string in3) {
            object[] results = this.Invoke("monitorPing", new object[] {
                        in0,
                        in1,
                        in2,
                        in3});
            return ((string)(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://192.168.6.5/ixmefen-demo-ws/services/IXMEFENMonitorService", ResponseNamespace="http://192.168.6.5/ixmefen-demo-ws/services/IXMEFENMonitorService")]
        [return: System.Xml.Serialization.SoapElementAttribute("monitorReportReturn")]
        public string monitorReport(string in0, string in1, bool in2, string in3, int in4, int in5) {
            object[] results = this.Invoke("monitorReport", new object[] {
                        in0,
                        in1,
                        in2,
                        in3,
                        in4,
                        in5});
            return ((string)(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://192.168.6.5/ixmefen-demo-ws/services/IXMEFENMonitorService", ResponseNamespace="http://192.168.6.5/ixmefen-demo-ws/services/IXMEFENMonitorService")]
        [return: System.Xml.Serialization.SoapElementAttribute("monitorDeregisterReturn")]
        public string monitorDeregister(string in0, string in1, bool in2, string in3) {
            object[] results = this.Invoke("monitorDeregister", new object[] {
                        in0,
                        in1,
                        in2,
                        in3});
            return ((string)(results[0]));
        }
    }
}
