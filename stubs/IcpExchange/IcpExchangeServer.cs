// Stand-in for the partner agency's ICP exchange SOAP service: answers the SOAP 1.1 requests
// SendICPComposite and GetICPComposite as the project's proxies send them, and keeps one case
// file per client EDIPI (the ICP_PLAN element as it travels) in a folder.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace IcpExchange
{
    public class IcpExchangeServer : IDisposable
    {
        private static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";
        private readonly HttpListener listener = new HttpListener();
        private readonly string casesFolder;

        public IcpExchangeServer(string url, string casesFolder)
        {
            this.casesFolder = casesFolder;
            Directory.CreateDirectory(casesFolder);
            listener.Prefixes.Add(url);
            listener.Start();
            new Thread(Listen) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            listener.Close();
        }

        private void Listen()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                XElement answer;
                int httpStatus = 200;
                try
                {
                    XElement operation = XDocument.Load(context.Request.InputStream).Root.Element(Soap + "Body").Elements().First();
                    answer = Answer(operation);
                }
                catch (Exception ex)
                {
                    answer = Fault("soap:Server", ex.Message, ex.Message);
                }
                if (answer.Name == Soap + "Fault")
                    httpStatus = 500;
                byte[] body = Encoding.UTF8.GetBytes(new XElement(Soap + "Envelope", new XAttribute(XNamespace.Xmlns + "soap", Soap), new XElement(Soap + "Body", answer)).ToString(SaveOptions.DisableFormatting));
                context.Response.StatusCode = httpStatus;
                context.Response.ContentType = "text/xml; charset=utf-8";
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        }

        private XElement Answer(XElement operation)
        {
            XNamespace ns = operation.Name.Namespace;
            string name = operation.Name.LocalName;
            XElement result = new XElement(ns + (name + "Result"));
            if (name == "SendICPComposite")
            {
                XElement plan = operation.Element(ns + "ICP_PLAN");
                XElement core = plan == null ? null : plan.Element(ns + "ICP_CORE");
                string icpId = Text(core, ns + "ICP_ICPID");
                string edipi = Text(core == null ? null : core.Element(ns + "CLIENT"), ns + "EDIPI");
                if (string.IsNullOrEmpty(icpId) || string.IsNullOrEmpty(edipi))
                {
                    result.Add(Acknowledgement(ns, 400, "The plan lacks ICP_CORE/ICP_ICPID or CLIENT/EDIPI; it was not stored."));
                }
                else
                {
                    plan.Save(CaseFile(edipi));
                    result.Add(Acknowledgement(ns, 202, "Plan " + icpId + " stored for EDIPI " + edipi + "."));
                }
            }
            else if (name == "GetICPComposite")
            {
                string edipi = Text(operation.Element(ns + "CHECK_CASE"), ns + "EDIPI");
                if (string.IsNullOrEmpty(edipi))
                    return Fault("soap:Client", "EDIPI is required.", "GetICPComposite was called without an EDIPI.");
                if (File.Exists(CaseFile(edipi)))
                {
                    XElement plan = XElement.Load(CaseFile(edipi));
                    plan.DescendantsAndSelf().Attributes().Where(a => a.IsNamespaceDeclaration).Remove();
                    foreach (XElement element in plan.DescendantsAndSelf())
                        element.Name = ns + element.Name.LocalName;
                    result.Add(plan);
                }
                else
                {
                    result.Add(Acknowledgement(ns, 404, "No case for EDIPI " + edipi + "."));
                }
            }
            else
            {
                return Fault("soap:Client", "Unknown operation " + name + ".", name);
            }
            return new XElement(ns + (name + "Response"), result);
        }

        private string CaseFile(string edipi)
        {
            return Path.Combine(casesFolder, edipi + ".xml");
        }

        private static string Text(XElement parent, XName name)
        {
            XElement element = parent == null ? null : parent.Element(name);
            return element == null ? null : element.Value;
        }

        private static XElement Acknowledgement(XNamespace ns, int code, string description)
        {
            return new XElement(ns + "Acknowledgement", new XElement(ns + "System", new XElement(ns + "Event",
                new XElement(ns + "Code", code), new XElement(ns + "Description", description))));
        }

        private static XElement Fault(string code, string text, string detail)
        {
            return new XElement(Soap + "Fault", new XElement("faultcode", code), new XElement("faultstring", text), new XElement("detail", detail));
        }
    }
}
