// Stand-in for the NAV web service codeunit DocOutputMailLog, which can't be had here. It answers
// SOAP 1.1 calls of CreateEMailLogEntry and keeps the e-mail log entries in EMailLog.txt in its
// working folder, one line each.
namespace Dalrodex.DocumentOutput.Monitor.NAVWebService
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Security;
    using System.Text;
    using System.Xml;
    using System.Xml.Linq;

    static class Program
    {
        private const string CodeunitNamespace = "urn:microsoft-dynamics-schemas/codeunit/DocOutputMailLog";
        private const string LogFile = "EMailLog.txt";

        /// <summary>
        /// Listens on http://localhost:7047/, or on the URL prefix given as the argument.
        /// </summary>
        static void Main(string[] args)
        {
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(args.Length > 0 ? args[0] : "http://localhost:7047/");
            listener.Start();
            Console.WriteLine("NAV web service stand-in listening on " + listener.Prefixes.First());

            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                try
                {
                    Answer(context);
                }
                catch (Exception e)
                {
                    Console.WriteLine("[ERROR] " + e.Message);
                }
                context.Response.Close();
            }
        }

        private static void Answer(HttpListenerContext context)
        {
            HttpListenerRequest request = context.Request;
            if (request.HttpMethod != "POST" || !request.Url.AbsolutePath.EndsWith("/Codeunit/DocOutputMailLog", StringComparison.OrdinalIgnoreCase))
            {
                context.Response.StatusCode = 404;
                return;
            }

            string body;
            try
            {
                if (request.Headers["SOAPAction"]?.Trim('"') != CodeunitNamespace + ":CreateEMailLogEntry")
                {
                    throw new InvalidOperationException("Unknown SOAP action: " + request.Headers["SOAPAction"]);
                }
                XDocument envelope = XDocument.Load(request.InputStream);
                XElement xmlText = envelope.Descendants(XName.Get("xMLText", CodeunitNamespace)).Single();
                CreateEMailLogEntry(xmlText.Value);
                body = $"<CreateEMailLogEntry_Result xmlns=\"{CodeunitNamespace}\" />";
            }
            catch (Exception e) when (e is XmlException || e is InvalidOperationException)
            {
                // An error in the codeunit reaches the caller as a SOAP fault.
                context.Response.StatusCode = 500;
                body = $"<s:Fault><faultcode>s:Server</faultcode><faultstring>{SecurityElement.Escape(e.Message)}</faultstring></s:Fault>";
            }

            byte[] response = Encoding.UTF8.GetBytes(
                "<?xml version=\"1.0\" encoding=\"utf-8\"?><s:Envelope xmlns:s=\"http://schemas.xmlsoap.org/soap/envelope/\"><s:Body>" +
                body + "</s:Body></s:Envelope>");
            context.Response.ContentType = "text/xml; charset=utf-8";
            context.Response.OutputStream.Write(response, 0, response.Length);
        }

        /// <summary>
        /// Appends the entry with the next entry no., date and time, BillingInformation, To and Subject.
        /// </summary>
        private static void CreateEMailLogEntry(string xmlText)
        {
            XElement emailLog = XDocument.Parse(xmlText).Root;
            if (emailLog.Name != "EMailLog")
            {
                throw new InvalidOperationException("xMLText is not an EMailLog document.");
            }

            int entryNo = (File.Exists(LogFile) ? File.ReadAllLines(LogFile).Length : 0) + 1;
            string entry = string.Join("\t", entryNo, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
                (string)emailLog.Element("BillingInformation"), (string)emailLog.Element("To"), (string)emailLog.Element("Subject"));
            File.AppendAllText(LogFile, entry + Environment.NewLine);
            Console.WriteLine(entry);
        }
    }
}
