namespace Dalrodex.DocumentOutput.Monitor.NAVWebService
{
    using System;
    using System.Diagnostics;
    using System.Web.Services;
    using System.Web.Services.Protocols;
    using System.ComponentModel;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.7.2053.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="DocOutputMailLog_Binding", Namespace="urn:microsoft-dynamics-schemas/codeunit/DocOutputMailLog")]
    public partial class DocOutputMailLog : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        private System.Threading.SendOrPostCallback CreateEMailLogEntryOperationCompleted;
        
        private bool useDefaultCredentialsSetExplicitly;
        
        public DocOutputMailLog() {
            this.Url = global::Dalrodex.DocumentOutput.Monitor.Properties.Settings.Default.Dalrodex_DocumentOutput_OutlookTest_NAVWebService_EMailLog;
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
                if (((this.IsLocalFileSystemWebService(base.Url) == true) 
                            && (this.useDefaultCredentialsSetExplicitly == false) 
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
        
        public event CreateEMailLogEntryCompletedEventHandler CreateEMailLogEntryCompleted;
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("urn:microsoft-dynamics-schemas/codeunit/DocOutputMailLog:CreateEMailLogEntry", RequestNamespace="urn:microsoft-dynamics-schemas/codeunit/DocOutputMailLog", ResponseElementName="CreateEMailLogEntry_Result", ResponseNamespace="urn:microsoft-dynamics-schemas/codeunit/DocOutputMailLog", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void CreateEMailLogEntry(string xMLText) {
            this.Invoke("CreateEMailLogEntry", new object[] {
                        xMLText});
        }
        
        public void CreateEMailLogEntryAsync(string xMLText) {
            this.CreateEMailLogEntryAsync(xMLText, null);
        }
        
        public void CreateEMailLogEntryAsync(string xMLText, object userState) {
            if ((this.CreateEMailLogEntryOperationCompleted == null)) {
                this.CreateEMailLogEntryOperationCompleted = new System.Threading.SendOrPostCallback(this.OnCreateEMailLogEntryOperationCompleted);
            }
            this.InvokeAsync("CreateEMailLogEntry", new object[] {
                        xMLText}, this.CreateEMailLogEntryOperationCompleted, userState);
        }
        
        private void OnCreateEMailLogEntryOperationCompleted(object arg) {
            if ((this.CreateEMailLogEntryCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.CreateEMailLogEntryCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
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
