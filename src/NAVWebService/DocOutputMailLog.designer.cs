namespace Dalrodex.DocumentOutput.Monitor.NAVWebService {
    using System.Web.Services;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;
    using System.ComponentModel;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.7.2053.0")]
    public delegate void CreateEMailLogEntryCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
}
