namespace com.welnotia.ixmefen.IXMEFEN {
    using System;
    using System.Web.Services;
    using System.Diagnostics;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.1433")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.SoapIncludeAttribute(typeof(Attachment))]
    [System.Xml.Serialization.SoapIncludeAttribute(typeof(WorkFlowParticipant))]
    [System.Web.Services.WebServiceBindingAttribute(Name="IXMEFENServiceSoapBinding", Namespace="http://192.168.6.5/ixmefen-demo-ws/services/IXMEFENService")]
    public class IXMEFENService : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        private System.Threading.SendOrPostCallback serviceVersionOperationCompleted;
        
        private System.Threading.SendOrPostCallback isRegisteredUserOperationCompleted;
        
        private System.Threading.SendOrPostCallback areRegisteredUsersOperationCompleted;
        
        private System.Threading.SendOrPostCallback areRegisteredUsersExOperationCompleted;
        
        private System.Threading.SendOrPostCallback sendPackageOperationCompleted;
        
        private System.Threading.SendOrPostCallback sendPackageExOperationCompleted;
        
        private System.Threading.SendOrPostCallback sendPackageEx2OperationCompleted;
        
        private System.Threading.SendOrPostCallback sendPackageEx3OperationCompleted;
        
        private System.Threading.SendOrPostCallback getPackageStatusOperationCompleted;
        
        private System.Threading.SendOrPostCallback getExtendedPackageStatusOperationCompleted;
        
        private System.Threading.SendOrPostCallback getExtendedPackageStatusExOperationCompleted;
        
        private System.Threading.SendOrPostCallback recallPackageOperationCompleted;
        
        private System.Threading.SendOrPostCallback getPackageTrackingIdsOperationCompleted;
        
        private System.Threading.SendOrPostCallback getPackageTrackingIdsSinceOperationCompleted;
        
        private System.Threading.SendOrPostCallback isRegisteredUserExOperationCompleted;
        
        private System.Threading.SendOrPostCallback createWorkFlowPackageOperationCompleted;
        
        private bool useDefaultCredentialsSetExplicitly;
        
        public IXMEFENService() {
            this.Url = "http://192.168.6.5/ixmefen-demo-ws/services/IXMEFENService";
            if ((this.IsLocalFileSystemWebService(this.Url) == true)) {
                this.UseDefaultCredentials = true;
                this.useDefaultCredentialsSetExplicitly = false;
            }
            else {
                this.useDefaultCredentialsSetExplicitly = true;
            }
        }
        
        public new string Url {
            get {
                return base.Url;
            }
            set {
                if ((((this.IsLocalFileSystemWebService(base.Url) == true) 
                            && (this.useDefaultCredentialsSetExplicitly == false)) 
                            && (this.IsLocalFileSystemWebService(value) == false))) {
                    base.UseDefaultCredentials = false;
                }
                base.Url = value;
            }
        }
        
        public new bool UseDefaultCredentials {
            get {
                return base.UseDefaultCredentials;
            }
            set {
                base.UseDefaultCredentials = value;
                this.useDefaultCredentialsSetExplicitly = true;
            }
        }
        
        public event serviceVersionCompletedEventHandler serviceVersionCompleted;

        public event isRegisteredUserCompletedEventHandler isRegisteredUserCompleted;
        
        public event areRegisteredUsersCompletedEventHandler areRegisteredUsersCompleted;
        
        public event areRegisteredUsersExCompletedEventHandler areRegisteredUsersExCompleted;
        
        public event sendPackageCompletedEventHandler sendPackageCompleted;
        
        public event sendPackageExCompletedEventHandler sendPackageExCompleted;
        
        public event sendPackageEx2CompletedEventHandler sendPackageEx2Completed;
        
        public event sendPackageEx3CompletedEventHandler sendPackageEx3Completed;
        
        public event getPackageStatusCompletedEventHandler getPackageStatusCompleted;
        
        public event getExtendedPackageStatusCompletedEventHandler getExtendedPackageStatusCompleted;
        
        public event getExtendedPackageStatusExCompletedEventHandler getExtendedPackageStatusExCompleted;
        
        public event recallPackageCompletedEventHandler recallPackageCompleted;
        
        public event getPackageTrackingIdsCompletedEventHandler getPackageTrackingIdsCompleted;
        
        public event getPackageTrackingIdsSinceCompletedEventHandler getPackageTrackingIdsSinceCompleted;
        
        public event isRegisteredUserExCompletedEventHandler isRegisteredUserExCompleted;
        
        public event createWorkFlowPackageCompletedEventHandler createWorkFlowPackageCompleted;

        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://192.168.6.5/ixmefen-demo-ws/services/IXMEFENService", ResponseNamespace="http://192.168.6.5/ixmefen-demo-ws/services/IXMEFENService")]
        [return: System.Xml.Serialization.SoapElementAttribute("serviceVersionReturn")]
        public string serviceVersion() {
            object[] results = this.Invoke("serviceVersion", new object[0]);
            return ((string)(results[0]));
        }
        
        public System.IAsyncResult BeginserviceVersion(System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("serviceVersion", new object[0], callback, asyncState);
        }
        
        public string EndserviceVersion(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
        
        public void serviceVersionAsync() {
            this.serviceVersionAsync(null);
        }
        
        public void serviceVersionAsync(object userState) {
            if ((this.serviceVersionOperationCompleted == null)) {
                this.serviceVersionOperationCompleted = new System.Threading.SendOrPostCallback(this.OnserviceVersionOperationCompleted);
            }
            this.InvokeAsync("serviceVersion", new object[0], this.serviceVersionOperationCompleted, userState);
        }
        
        private void OnserviceVersionOperationCompleted(object arg) {
            if ((this.serviceVersionCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.serviceVersionCompleted(this, new serviceVersionCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://192.168.6.5/ixmefen-demo-ws/services/IXMEFENService", ResponseNamespace="http://192.168.6.5/ixmefen-demo-ws/services/IXMEFENService")]
        [return: System.Xml.Serialization.SoapElementAttribute("isRegisteredUserReturn")]
        public string isRegisteredUser(string in0, string in1, bool in2, string in3) {
            object[] results = this.Invoke("isRegisteredUser", new object[] {
                        in0,
                        in1,
                        in2,
                        in3});
            return ((string)(results[0]));
        }
        
        public System.IAsyncResult BeginisRegisteredUser(string in0, string in1, bool in2, string in3, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("isRegisteredUser", new object[] {
                        in0,
                        in1,
                        in2,
                        in3}, callback, asyncState);
        }
        
        public string EndisRegisteredUser(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
        
        public void isRegisteredUserAsync(string in0, string in1, bool in2, string in3) {
            this.isRegisteredUserAsync(in0, in1, in2, in3, null);
        }
        
        public void isRegisteredUserAsync(string in0, string in1, bool in2, string in3, object userState) {
            if ((this.isRegisteredUserOperationCompleted == null)) {
                this.isRegisteredUserOperationCompleted = new System.Threading.SendOrPostCallback(this.OnisRegisteredUserOperationCompleted);
            }
            this.InvokeAsync("isRegisteredUser", new object[] {
                        in0,
                        in1,
                        in2,
                        in3}, this.isRegisteredUserOperationCompleted, userState);
        }
        
        private void OnisRegisteredUserOperationCompleted(object arg) {
            if ((this.isRegisteredUserCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.isRegisteredUserCompleted(this, new isRegisteredUserCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://192.168.6.5/ixmefen-demo-ws/services/IXMEFENService", ResponseNamespace="http://192.168.6.5/ixmefen-demo-ws/services/IXMEFENService")]
        [return: System.Xml.Serialization.SoapElementAttribute("areRegisteredUsersReturn")]
        public string areRegisteredUsers(string in0, string in1, bool in2, string[] in3) {
            object[] results = this.Invoke("areRegisteredUsers", new object[] {
                        in0,
                        in1,
                        in2,
                        in3});
            return ((string)(results[0]));
        }
        
        public System.IAsyncResult BeginareRegisteredUsers(string in0, string in1, bool in2, string[] in3, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("areRegisteredUsers", new object[] {
                        in0,
                        in1,
                        in2,
                        in3}, callback, asyncState);
        }
        
        public string EndareRegisteredUsers(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
        
        public void areRegisteredUsersAsync(string in0, string in1, bool in2, string[] in3) {
            this.areRegisteredUsersAsync(in0, in1, in2, in3, null);
        }
        
        public void areRegisteredUsersAsync(string in0, string in1, bool in2, string[] in3, object userState) {
            if ((this.areRegisteredUsersOperationCompleted == null)) {
                this.areRegisteredUsersOperationCompleted = new System.Threading.SendOrPostCallback(this.OnareRegisteredUsersOperationCompleted);
            }
            this.InvokeAsync("areRegisteredUsers", new object[] {
                        in0,
                        in1,
                        in2,
                        in3}, this.areRegisteredUsersOperationCompleted, userState);
        }
        
        private void OnareRegisteredUsersOperationCompleted(object arg) {
            if ((this.areRegisteredUsersCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.areRegisteredUsersCompleted(this, new areRegisteredUsersCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://192.168.6.5/ixmefen-demo-ws/services/IXMEFENService", ResponseNamespace="http://192.168.6.5/ixmefen-demo-ws/services/IXMEFENService")]
        [return: System.Xml.Serialization.SoapElementAttribute("areRegisteredUsersExReturn")]
        public string areRegisteredUsersEx(string in0, string in1, bool in2, string[] in3, string in4) {
            object[] results = this.Invoke("areRegisteredUsersEx", new object[] {
                        in0,
                        in1,
                        in2,
                        in3,
                        in4});
            return ((string)(results[0]));
        }
        
        public System.IAsyncResult BeginareRegisteredUsersEx(string in0, string in1, bool in2, string[] in3, string in4, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("areRegisteredUsersEx", new object[] {
                        in0,
                        in1,
                        in2,
                        in3,
                        in4}, callback, asyncState);
        }
        
        public string EndareRegisteredUsersEx(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
        
        public void areRegisteredUsersExAsync(string in0, string in1, bool in2, string[] in3, string in4) {
            this.areRegisteredUsersExAsync(in0, in1, in2, in3, in4, null);
        }
        
        public void areRegisteredUsersExAsync(string in0, string in1, bool in2, string[] in3, string in4, object userState) {
            if ((this.areRegisteredUsersExOperationCompleted == null)) {
                this.areRegisteredUsersExOperationCompleted = new System.Threading.SendOrPostCallback(this.OnareRegisteredUsersExOperationCompleted);
            }
            this.InvokeAsync("areRegisteredUsersEx", new object[] {
                        in0,
                        in1,
                        in2,
                        in3,
                        in4}, this.areRegisteredUsersExOperationCompleted, userState);
        }
        
        private void OnareRegisteredUsersExOperationCompleted(object arg) {
            if ((this.areRegisteredUsersExCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.areRegisteredUsersExCompleted(this, new areRegisteredUsersExCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://192.168.6.5/ixmefen-demo-ws/services/IXMEFENService", ResponseNamespace="http://192.168.6.5/ixmefen-demo-ws/services/IXMEFENService")]
        [return: System.Xml.Serialization.SoapElementAttribute("sendPackageReturn")]
        public string sendPackage(string in0, string in1, bool in2, string in3, string[] in4, string in5, bool in6, string in7, Attachment[] in8, Settings in9) {
            object[] results = this.Invoke("sendPackage", new object[] {
                        in0,
                        in1,
                        in2,
                        in3,
                        in4,
                        in5,
                        in6,
                        in7,
                        in8,
                        in9});
            return ((string)(results[0]));
        }
        
        public System.IAsyncResult BeginsendPackage(string in0, string in1, bool in2, string in3, string[] in4, string in5, bool in6, string in7, Attachment[] in8, Settings in9, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("sendPackage", new object[] {
                        in0,
                        in1,
                        in2,
                        in3,
                        in4,
                        in5,
                        in6,
                        in7,
                        in8,
                        in9}, callback, asyncState);
        }
        
        public string EndsendPackage(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
        
        public void sendPackageAsync(string in0, string in1, bool in2, string in3, string[] in4, string in5, bool in6, string in7, Attachment[] in8, Settings in9) {
            this.sendPackageAsync(in0, in1, in2, in3, in4, in5, in6, in7, in8, in9, null);
        }
        
        public void sendPackageAsync(string in0, string in1, bool in2, string in3, string[] in4, string in5, bool in6, string in7, Attachment[] in8, Settings in9, object userState) {
            if ((this.sendPackageOperationCompleted == null)) {
                this.sendPackageOperationCompleted = new System.Threading.SendOrPostCallback(this.OnsendPackageOperationCompleted);
            }
            this.InvokeAsync("sendPackage", new object[] {
                        in0,
                        in1,
                        in2,
                        in3,
                        in4,
                        in5,
                        in6,
                        in7,
                        in8,
                        in9}, this.sendPackageOperationCompleted, userState);
        }
        
        private void OnsendPackageOperationCompleted(object arg) {
            if ((this.sendPackageCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.sendPackageCompleted(this, new sendPackageCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://192.168.6.5/ixmefen-demo-ws/services/IXMEFENService", ResponseNamespace="http://192.168.6.5/ixmefen-demo-ws/services/IXMEFENService")]
        [return: System.Xml.Serialization.SoapElementAttribute("sendPackageExReturn")]
        public string sendPackageEx(string in0, string in1, bool in2, string in3, string[] in4, string in5, bool in6, string in7, Attachment[] in8, Settings in9, bool in10) {
            object[] results = this.Invoke("sendPackageEx", new object[] {
                        in0,
                        in1,
                        in2,
                        in3,
                        in4,
                        in5,
                        in6,
                        in7,
                        in8,
                        in9,
                        in10});
            return ((string)(results[0]));
        }
        
        public System.IAsyncResult BeginsendPackageEx(string in0, string in1, bool in2, string in3, string[] in4, string in5, bool in6, string in7, Attachment[] in8, Settings in9, bool in10, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("sendPackageEx", new object[] {
                        in0,
                        in1,
                        in2,
                        in3,
                        in4,
                        in5,
                        in6,
                        in7,
                        in8,
                        in9,
                        in10}, callback, asyncState);
        }
        
        public string EndsendPackageEx(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
        
        public void sendPackageExAsync(string in0, string in1, bool in2, string in3, string[] in4, string in5, bool in6, string in7, Attachment[] in8, Settings in9, bool in10) {
            this.sendPackageExAsync(in0, in1, in2, in3, in4, in5, in6, in7, in8, in9, in10, null);
        }
        
        public void sendPackageExAsync(string in0, string in1, bool in2, string in3, string[] in4, string in5, bool in6, string in7, Attachment[] in8, Settings in9, bool in10, object userState) {
            if ((this.sendPackageExOperationCompleted == null)) {
                this.sendPackageExOperationCompleted = new System.Threading.SendOrPostCallback(this.OnsendPackageExOperationCompleted);
            }
            this.InvokeAsync("sendPackageEx", new object[] {
                        in0,
                        in1,
                        in2,
                        in3,
                        in4,
                        in5,
                        in6,
                        in7,
                        in8,
                        in9,
                        in10}, this.sendPackageExOperationCompleted, userState);
        }
        
        private void OnsendPackageExOperationCompleted(object arg) {
            if ((this.sendPackageExCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.sendPackageExCompleted(this, new sendPackageExCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://192.168.6.5/ixmefen-demo-ws/services/IXMEFENService", ResponseNamespace="http://192.168.6.5/ixmefen-demo-ws/services/IXMEFENService")]
        [return: System.Xml.Serialization.SoapElementAttribute("sendPackageEx2Return")]
        public string sendPackageEx2(string in0, string in1, bool in2, string in3, string[] in4, string in5, bool in6, string in7, Attachment[] in8, Settings in9, bool in10, bool in11) {
            object[] results = this.Invoke("sendPackageEx2", new object[] {
                        in0,
                        in1,
                        in2,
                        in3,
                        in4,
                        in5,
                        in6,
                        in7,
                        in8,
                        in9,
                        in10,
                        in11});
            return ((string)(results[0]));
        }
        
        public System.IAsyncResult BeginsendPackageEx2(string in0, string in1, bool in2, string in3, string[] in4, string in5, bool in6, string in7, Attachment[] in8, Settings in9, bool in10, bool in11, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("sendPackageEx2", new object[] {
                        in0,
                        in1,
                        in2,
                        in3,
                        in4,
                        in5,
                        in6,
                        in7,
                        in8,
                        in9,
                        in10,
                        in11}, callback, asyncState);
        }
        
        public string EndsendPackageEx2(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
        
        public void sendPackageEx2Async(string in0, string in1, bool in2, string in3, string[] in4, string in5, bool in6, string in7, Attachment[] in8, Settings in9, bool in10, bool in11) {
            this.sendPackageEx2Async(in0, in1, in2, in3, in4, in5, in6, in7, in8, in9, in10, in11, null);
        }
        
        public void sendPackageEx2Async(string in0, string in1, bool in2, string in3, string[] in4, string in5, bool in6, string in7, Attachment[] in8, Settings in9, bool in10, bool in11, object userState) {
            if ((this.sendPackageEx2OperationCompleted == null)) {
                this.sendPackageEx2OperationCompleted = new System.Threading.SendOrPostCallback(this.OnsendPackageEx2OperationCompleted);
            }
            this.InvokeAsync("sendPackageEx2", new object[] {
                        in0,
                        in1,
                        in2,
                        in3,
                        in4,
                        in5,
                        in6,
                        in7,
                        in8,
                        in9,
                        in10,
                        in11}, this.sendPackageEx2OperationCompleted, userState);
        }
        
        private void OnsendPackageEx2OperationCompleted(object arg) {
            if ((this.sendPackageEx2Completed != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.sendPackageEx2Completed(this, new sendPackageEx2CompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://192.168.6.5/ixmefen-demo-ws/services/IXMEFENService", ResponseNamespace="http://192.168.6.5/ixmefen-demo-ws/services/IXMEFENService")]
        [return: System.Xml.Serialization.SoapElementAttribute("sendPackageEx3Return")]
        public string sendPackageEx3(string in0, string in1, bool in2, string in3, string[] in4, string in5, bool in6, string in7, Attachment[] in8, Settings in9, bool in10, bool in11, System.DateTime in12) {
            object[] results = this.Invoke("sendPackageEx3", new object[] {
                        in0,
                        in1,
                        in2,
                        in3,
                        in4,
                        in5,
                        in6,
                        in7,
                        in8,
                        in9,
                        in10,
                        in11,
                        in12});
            return ((string)(results[0]));
        }
        
        public System.IAsyncResult BeginsendPackageEx3(string in0, string in1, bool in2, string in3, string[] in4, string in5, bool in6, string in7, Attachment[] in8, Settings in9, bool in10, bool in11, System.DateTime in12, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("sendPackageEx3", new object[] {
                        in0,
                        in1,
                        in2,
                        in3,
                        in4,
                        in5,
                        in6,
                        in7,
                        in8,
                        in9,
                        in10,
                        in11,
                        in12}, callback, asyncState);
        }
        
        public string EndsendPackageEx3(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
        
        public void sendPackageEx3Async(string in0, string in1, bool in2, string in3, string[] in4, string in5, bool in6, string in7, Attachment[] in8, Settings in9, bool in10, bool in11, System.DateTime in12) {
            this.sendPackageEx3Async(in0, in1, in2, in3, in4, in5, in6, in7, in8, in9, in10, in11, in12, null);
        }
        
        public void sendPackageEx3Async(string in0, string in1, bool in2, string in3, string[] in4, string in5, bool in6, string in7, Attachment[] in8, Settings in9, bool in10, bool in11, System.DateTime in12, object userState) {
            if ((this.sendPackageEx3OperationCompleted == null)) {
                this.sendPackageEx3OperationCompleted = new System.Threading.SendOrPostCallback(this.OnsendPackageEx3OperationCompleted);
            }
            this.InvokeAsync("sendPackageEx3", new object[] {
                        in0,
                        in1,
                        in2,
                        in3,
                        in4,
                        in5,
                        in6,
                        in7,
                        in8,
                        in9,
                        in10,
                        in11,
                        in12}, this.sendPackageEx3OperationCompleted, userState);
        }
        
        private void OnsendPackageEx3OperationCompleted(object arg) {
            if ((this.sendPackageEx3Completed != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.sendPackageEx3Completed(this, new sendPackageEx3CompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://192.168.6.5/ixmefen-demo-ws/services/IXMEFENService", ResponseNamespace="http://192.168.6.5/ixmefen-demo-ws/services/IXMEFENService")]
        [return: System.Xml.Serialization.SoapElementAttribute("getPackageStatusReturn")]
        public string getPackageStatus(string in0, string in1, bool in2, string in3) {
            object[] results = this.Invoke("getPackageStatus", new object[] {
                        in0,
                        in1,
                        in2,
                        in3});
            return ((string)(results[0]));
        }
        
        public System.IAsyncResult BegingetPackageStatus(string in0, string in1, bool in2, string in3, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("getPackageStatus", new object[] {
                        in0,
                        in1,
                        in2,
                        in3}, callback, asyncState);
        }
        
        public string EndgetPackageStatus(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
        
        public void getPackageStatusAsync(string in0, string in1, bool in2, string in3) {
            this.getPackageStatusAsync(in0, in1, in2, in3, null);
        }
        
        public void getPackageStatusAsync(string in0, string in1, bool in2, string in3, object userState) {
            if ((this.getPackageStatusOperationCompleted == null)) {
                this.getPackageStatusOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetPackageStatusOperationCompleted);
            }
            this.InvokeAsync("getPackageStatus", new object[] {
                        in0,
                        in1,
                        in2,
                        in3}, this.getPackageStatusOperationCompleted, userState);
        }
        
        private void OngetPackageStatusOperationCompleted(object arg) {
            if ((this.getPackageStatusCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.getPackageStatusCompleted(this, new getPackageStatusCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://192.168.6.5/ixmefen-demo-ws/services/IXMEFENService", ResponseNamespace="http://192.168.6.5/ixmefen-demo-ws/services/IXMEFENService")]
        [return: System.Xml.Serialization.SoapElementAttribute("getExtendedPackageStatusReturn")]
        public string getExtendedPackageStatus(string in0, string in1, bool in2, string in3) {
            object[] results = this.Invoke("getExtendedPackageStatus", new object[] {
                        in0,
                        in1,
                        in2,
                        in3});
            return ((string)(results[0]));
        }
        
        public System.IAsyncResult BegingetExtendedPackageStatus(string in0, string in1, bool in2, string in3, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("getExtendedPackageStatus", new object[] {
                        in0,
                        in1,
                        in2,
                        in3}, callback, asyncState);
        }
        
        public string EndgetExtendedPackageStatus(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
        
        public void getExtendedPackageStatusAsync(string in0, string in1, bool in2, string in3) {
            this.getExtendedPackageStatusAsync(in0, in1, in2, in3, null);
        }
        
        public void getExtendedPackageStatusAsync(string in0, string in1, bool in2, string in3, object userState) {
            if ((this.getExtendedPackageStatusOperationCompleted == null)) {
                this.getExtendedPackageStatusOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetExtendedPackageStatusOperationCompleted);
            }
            this.InvokeAsync("getExtendedPackageStatus", new object[] {
                        in0,
                        in1,
                        in2,
                        in3}, this.getExtendedPackageStatusOperationCompleted, userState);
        }
        
        private void OngetExtendedPackageStatusOperationCompleted(object arg) {
            if ((this.getExtendedPackageStatusCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.getExtendedPackageStatusCompleted(this, new getExtendedPackageStatusCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://192.168.6.5/ixmefen-demo-ws/services/IXMEFENService", ResponseNamespace="http://192.168.6.5/ixmefen-demo-ws/services/IXMEFENService")]
        [return: System.Xml.Serialization.SoapElementAttribute("getExtendedPackageStatusExReturn")]
        public string getExtendedPackageStatusEx(string in0, string in1, bool in2, string in3, bool in4) {
            object[] results = this.Invoke("getExtendedPackageStatusEx", new object[] {
                        in0,
                        in1,
                        in2,
                        in3,
                        in4});
            return ((string)(results[0]));
        }
        
        public System.IAsyncResult BegingetExtendedPackageStatusEx(string in0, string in1, bool in2, string in3, bool in4, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("getExtendedPackageStatusEx", new object[] {
                        in0,
                        in1,
                        in2,
                        in3,
                        in4}, callback, asyncState);
        }
        
        public string EndgetExtendedPackageStatusEx(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
        
        public void getExtendedPackageStatusExAsync(string in0, string in1, bool in2, string in3, bool in4) {
            this.getExtendedPackageStatusExAsync(in0, in1, in2, in3, in4, null);
        }
        
        public void getExtendedPackageStatusExAsync(string in0, string in1, bool in2, string in3, bool in4, object userState) {
            if ((this.getExtendedPackageStatusExOperationCompleted == null)) {
                this.getExtendedPackageStatusExOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetExtendedPackageStatusExOperationCompleted);
            }
            this.InvokeAsync("getExtendedPackageStatusEx", new object[] {
                        in0,
                        in1,
                        in2,
                        in3,
                        in4}, this.getExtendedPackageStatusExOperationCompleted, userState);
        }
        
        private void OngetExtendedPackageStatusExOperationCompleted(object arg) {
            if ((this.getExtendedPackageStatusExCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.getExtendedPackageStatusExCompleted(this, new getExtendedPackageStatusExCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://192.168.6.5/ixmefen-demo-ws/services/IXMEFENService", ResponseNamespace="http://192.168.6.5/ixmefen-demo-ws/services/IXMEFENService")]
        [return: System.Xml.Serialization.SoapElementAttribute("recallPackageReturn")]
        public string recallPackage(string in0, string in1, bool in2, string in3) {
            object[] results = this.Invoke("recallPackage", new object[] {
                        in0,
                        in1,
                        in2,
                        in3});
            return ((string)(results[0]));
        }
        
        public System.IAsyncResult BeginrecallPackage(string in0, string in1, bool in2, string in3, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("recallPackage", new object[] {
                        in0,
                        in1,
                        in2,
                        in3}, callback, asyncState);
        }
        
        public string EndrecallPackage(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
        
        public void recallPackageAsync(string in0, string in1, bool in2, string in3) {
            this.recallPackageAsync(in0, in1, in2, in3, null);
        }
        
        public void recallPackageAsync(string in0, string in1, bool in2, string in3, object userState) {
            if ((this.recallPackageOperationCompleted == null)) {
                this.recallPackageOperationCompleted = new System.Threading.SendOrPostCallback(this.OnrecallPackageOperationCompleted);
            }
            this.InvokeAsync("recallPackage", new object[] {
                        in0,
                        in1,
                        in2,
                        in3}, this.recallPackageOperationCompleted, userState);
        }
        
        private void OnrecallPackageOperationCompleted(object arg) {
            if ((this.recallPackageCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.recallPackageCompleted(this, new recallPackageCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://192.168.6.5/ixmefen-demo-ws/services/IXMEFENService", ResponseNamespace="http://192.168.6.5/ixmefen-demo-ws/services/IXMEFENService")]
        [return: System.Xml.Serialization.SoapElementAttribute("getPackageTrackingIdsReturn")]
        public string getPackageTrackingIds(string in0, string in1, bool in2, string in3) {
            object[] results = this.Invoke("getPackageTrackingIds", new object[] {
                        in0,
                        in1,
                        in2,
                        in3});
            return ((string)(results[0]));
        }
        
        public System.IAsyncResult BegingetPackageTrackingIds(string in0, string in1, bool in2, string in3, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("getPackageTrackingIds", new object[] {
                        in0,
                        in1,
                        in2,
                        in3}, callback, asyncState);
        }
        
        public string EndgetPackageTrackingIds(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
        
        public void getPackageTrackingIdsAsync(string in0, string in1, bool in2, string in3) {
            this.getPackageTrackingIdsAsync(in0, in1, in2, in3, null);
        }
        
        public void getPackageTrackingIdsAsync(string in0, string in1, bool in2, string in3, object userState) {
            if ((this.getPackageTrackingIdsOperationCompleted == null)) {
                this.getPackageTrackingIdsOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetPackageTrackingIdsOperationCompleted);
            }
            this.InvokeAsync("getPackageTrackingIds", new object[] {
                        in0,
                        in1,
                        in2,
                        in3}, this.getPackageTrackingIdsOperationCompleted, userState);
        }
        
        private void OngetPackageTrackingIdsOperationCompleted(object arg) {
            if ((this.getPackageTrackingIdsCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.getPackageTrackingIdsCompleted(this, new getPackageTrackingIdsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://192.168.6.5/ixmefen-demo-ws/services/IXMEFENService", ResponseNamespace="http://192.168.6.5/ixmefen-demo-ws/services/IXMEFENService")]
        [return: System.Xml.Serialization.SoapElementAttribute("getPackageTrackingIdsSinceReturn")]
        public string getPackageTrackingIdsSince(string in0, string in1, bool in2, string in3, System.DateTime in4) {
            object[] results = this.Invoke("getPackageTrackingIdsSince", new object[] {
                        in0,
                        in1,
                        in2,
                        in3,
                        in4});
            return ((string)(results[0]));
        }
        
        public System.IAsyncResult BegingetPackageTrackingIdsSince(string in0, string in1, bool in2, string in3, System.DateTime in4, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("getPackageTrackingIdsSince", new object[] {
                        in0,
                        in1,
                        in2,
                        in3,
                        in4}, callback, asyncState);
        }
        
        public string EndgetPackageTrackingIdsSince(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
        
        public void getPackageTrackingIdsSinceAsync(string in0, string in1, bool in2, string in3, System.DateTime in4) {
            this.getPackageTrackingIdsSinceAsync(in0, in1, in2, in3, in4, null);
        }
        
        public void getPackageTrackingIdsSinceAsync(string in0, string in1, bool in2, string in3, System.DateTime in4, object userState) {
            if ((this.getPackageTrackingIdsSinceOperationCompleted == null)) {
                this.getPackageTrackingIdsSinceOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetPackageTrackingIdsSinceOperationCompleted);
            }
            this.InvokeAsync("getPackageTrackingIdsSince", new object[] {
                        in0,
                        in1,
                        in2,
                        in3,
                        in4}, this.getPackageTrackingIdsSinceOperationCompleted, userState);
        }
        
        private void OngetPackageTrackingIdsSinceOperationCompleted(object arg) {
            if ((this.getPackageTrackingIdsSinceCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.getPackageTrackingIdsSinceCompleted(this, new getPackageTrackingIdsSinceCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://192.168.6.5/ixmefen-demo-ws/services/IXMEFENService", ResponseNamespace="http://192.168.6.5/ixmefen-demo-ws/services/IXMEFENService")]
        [return: System.Xml.Serialization.SoapElementAttribute("isRegisteredUserExReturn")]
        public string isRegisteredUserEx(string in0, string in1, bool in2, string in3, string in4, UserInfo in5) {
            object[] results = this.Invoke("isRegisteredUserEx", new object[] {
                        in0,
                        in1,
                        in2,
                        in3,
                        in4,
                        in5});
            return ((string)(results[0]));
        }
        
        public System.IAsyncResult BeginisRegisteredUserEx(string in0, string in1, bool in2, string in3, string in4, UserInfo in5, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("isRegisteredUserEx", new object[] {
                        in0,
                        in1,
                        in2,
                        in3,
                        in4,
                        in5}, callback, asyncState);
        }
        
        public string EndisRegisteredUserEx(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
        
        public void isRegisteredUserExAsync(string in0, string in1, bool in2, string in3, string in4, UserInfo in5) {
            this.isRegisteredUserExAsync(in0, in1, in2, in3, in4, in5, null);
        }
        
        public void isRegisteredUserExAsync(string in0, string in1, bool in2, string in3, string in4, UserInfo in5, object userState) {
            if ((this.isRegisteredUserExOperationCompleted == null)) {
                this.isRegisteredUserExOperationCompleted = new System.Threading.SendOrPostCallback(this.OnisRegisteredUserExOperationCompleted);
            }
            this.InvokeAsync("isRegisteredUserEx", new object[] {
                        in0,
                        in1,
                        in2,
                        in3,
                        in4,
                        in5}, this.isRegisteredUserExOperationCompleted, userState);
        }
        
        private void OnisRegisteredUserExOperationCompleted(object arg) {
            if ((this.isRegisteredUserExCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.isRegisteredUserExCompleted(this, new isRegisteredUserExCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://192.168.6.5/ixmefen-demo-ws/services/IXMEFENService", ResponseNamespace="http://192.168.6.5/ixmefen-demo-ws/services/IXMEFENService")]
        [return: System.Xml.Serialization.SoapElementAttribute("createWorkFlowPackageReturn")]
        public string createWorkFlowPackage(string in0, string in1, bool in2, Settings in3, WorkFlow in4) {
            object[] results = this.Invoke("createWorkFlowPackage", new object[] {
                        in0,
                        in1,
                        in2,
                        in3,
                        in4});
            return ((string)(results[0]));
        }
        
        public System.IAsyncResult BegincreateWorkFlowPackage(string in0, string in1, bool in2, Settings in3, WorkFlow in4, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("createWorkFlowPackage", new object[] {
                        in0,
                        in1,
                        in2,
                        in3,
                        in4}, callback, asyncState);
        }
        
        public string EndcreateWorkFlowPackage(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
        
        public void createWorkFlowPackageAsync(string in0, string in1, bool in2, Settings in3, WorkFlow in4) {
            this.createWorkFlowPackageAsync(in0, in1, in2, in3, in4, null);
        }
        
        public void createWorkFlowPackageAsync(string in0, string in1, bool in2, Settings in3, WorkFlow in4, object userState) {
            if ((this.createWorkFlowPackageOperationCompleted == null)) {
                this.createWorkFlowPackageOperationCompleted = new System.Threading.SendOrPostCallback(this.OncreateWorkFlowPackageOperationCompleted);
            }
            this.InvokeAsync("createWorkFlowPackage", new object[] {
                        in0,
                        in1,
                        in2,
                        in3,
                        in4}, this.createWorkFlowPackageOperationCompleted, userState);
        }
        
        private void OncreateWorkFlowPackageOperationCompleted(object arg) {
            if ((this.createWorkFlowPackageCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.createWorkFlowPackageCompleted(this, new createWorkFlowPackageCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        public new void CancelAsync(object userState) {
            base.CancelAsync(userState);
        }
        
        private bool IsLocalFileSystemWebService(string url) {
            if (((url == null) 
                        || (url == string.Empty))) {
                return false;
            }
            System.Uri wsUri = new System.Uri(url);
            if (((wsUri.Port >= 1024) 
                        && (string.Compare(wsUri.Host, "localHost", System.StringComparison.OrdinalIgnoreCase) == 0))) {
                return true;
            }
            return false;
        }
    }
}
