/*
 * Intercepts the voucher client's SOAP traffic. ChainStream hands the client a memory buffer.
 * After serialization the request is copied from that buffer to the framework's stream. Before
 * deserialization the reply is read from that stream, or from a file when
 * SoapPatchExtensionContext asks for it, then patched and written back into the buffer. Patching
 * recognises five voucher response elements: it caches the full parsed reply under a new GUID and
 * replaces the response's first child with a return element carrying that GUID.
 */
using log4net;
using log4net.Repository.Hierarchy;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Policy;
using System.Web.Services.Description;
using System.Web.Services.Protocols;
using System.Xml;

namespace RalleTor.BravoTia.Service
{
    /// <summary>
    /// Process-wide settings read by every SoapPatchExtension; Lazy creates the single instance on
    /// first access, thread-safely by default.
    /// </summary>
    public sealed class SoapPatchExtensionContext
    {
        private static readonly Lazy<SoapPatchExtensionContext> lazy =
        new Lazy<SoapPatchExtensionContext>(() => new SoapPatchExtensionContext());

        public static SoapPatchExtensionContext Instance { get { return lazy.Value; } }

        private SoapPatchExtensionContext()
        {
        }

        /// <summary>
        /// When true, the reply is read from the file named by fname instead of from the network;
        /// it defaults to false.
        /// </summary>
        public bool needInjectFile { get; set; }
        public string fname { get; set; } = @"C:\Users\developer\Projects\voucherclient\r.xml";
    }

    public sealed class SoapXmlCache
    {
        private static readonly Lazy<SoapXmlCache> lazy =
        new Lazy<SoapXmlCache>(() => new SoapXmlCache());

        public static SoapXmlCache Instance { get { return lazy.Value; } }

        private SoapXmlCache()
        {
        }

        /// <summary>
        /// Maps GUID keys to full parsed replies. SoapPatchExtension adds the entries and the
        /// readers remove each one they use.
        /// </summary>
        public Dictionary<string, XmlDocument> Content { get; private set; } = new Dictionary<string, XmlDocument>();
    }

    /// <summary>
    /// Puts SoapPatchExtension on the generated client's methods, so their messages pass through it.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class SoapPatchExtensionAttribute : SoapExtensionAttribute
    {
        public override Type ExtensionType { get { return typeof(SoapPatchExtension); } }
        public override int Priority { get; set; }
    }

    public class SoapPatchExtension : SoapExtension
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// The stream passed to ChainStream; the request is written to it and the reply is read
        /// from it.
        /// </summary>
        Stream originalStream;

        /// <summary>
        /// The memory buffer the client serializes into and deserializes from, in place of
        /// originalStream.
        /// </summary>
        Stream workStream;

        /// <summary>
        /// No per-method setup is needed, so null is returned and Initialize ignores it.
        /// </summary>
        public override object GetInitializer(LogicalMethodInfo methodInfo,
                                                SoapExtensionAttribute attribute)
        {
            return null;
        }
        public override object GetInitializer(Type serviceType)
        {
            return null;
        }
        public override void Initialize(object initializer) { }

        public override Stream ChainStream(Stream stream)
        {
            originalStream = stream;
            workStream = new MemoryStream();
            return workStream;
        }

        public override void ProcessMessage(SoapMessage message)
        {
            log.Debug(message.Stage);
            switch (message.Stage)
            {
                case SoapMessageStage.AfterSerialize:
                    // Rewinds the buffer so the whole serialized request is copied, not just the
                    // part after the write position.
                    workStream.Position = 0;
                    Copy(workStream, originalStream);
                    LogStream(workStream, message.Stage.ToString());
                    break;
                case SoapMessageStage.BeforeDeserialize:
                    // The reply is first gathered in a separate buffer so its text can be logged
                    // and parsed before the patched version goes into workStream.
                    MemoryStream tmpStream = new MemoryStream();
                    if (SoapPatchExtensionContext.Instance.needInjectFile)
                        InjectDebugResponse(tmpStream);
                    else
                        Copy(originalStream, tmpStream);
                    string responseContent = StreamToStr(tmpStream);
                    LogStream(tmpStream, "BEFORE-" + message.Stage.ToString());
                    Stream fixedResponse = PatchSoapResponseIfNeeded(responseContent);
                    Copy(fixedResponse, workStream);
                    LogStream(workStream, "AFTER-" + message.Stage.ToString());
                    // Rewinds the buffer so the deserializer reads the patched reply from its
                    // start.
                    workStream.Position = 0;
                    break;
                case SoapMessageStage.BeforeSerialize:
                    break;
            }
        }

        public string StreamToStr(Stream stream)
        {
            stream.Position = 0;
            // The reader is not disposed, because disposing it would also close the stream, which
            // is still used after this call.
            string text = new StreamReader(stream).ReadToEnd();
            stream.Position = 0;
            return text;
        }
        public void LogStream(Stream stream, string stage)
        {
            string text = String.Format("{0}={1};", stage, stream.GetType());
            text += StreamToStr(stream);
            log.Debug(text);
        }
        private List<XmlNode> docNamespaces(XmlDocument doc)
        {
            List<XmlNode> namespaceList = new List<XmlNode>();
            // Selects each namespace node whose value is not among the parent element's
            // namespaces, which means namespaces newly declared on an element.
            XmlNodeList list = doc.SelectNodes("//namespace::*[not(. = ../../namespace::*)]");
            foreach (XmlNode node in list)
            {
                namespaceList.Add(node);
            }
            return namespaceList;
        }

        private bool handleDeportResponseWithGuid(XmlDocument doc, XmlNamespaceManager nsmgr, string responseContent, string xpath)
        {
            // Only the first match for xpath is used. Returning false lets the caller try the next
            // operation name.
            XmlNode root = doc.SelectSingleNode(xpath, nsmgr);
            if (root != null)
            {
                XmlDocument partialDoc = new XmlDocument();
                // The cached copy is parsed from the untouched text, so it holds the full original
                // envelope rather than the patched one.
                partialDoc.LoadXml(responseContent);
                // An empty response element makes RemoveChild throw before anything is cached, and
                // the catch in PatchSoapResponseIfNeeded then passes the reply on unchanged.
                root.RemoveChild(root.FirstChild);
                string guid = Guid.NewGuid().ToString();
                SoapXmlCache.Instance.Content.Add(guid, partialDoc);

                XmlElement newElement = doc.CreateElement("return");
                XmlAttribute myAttrib = doc.CreateAttribute("xsi:type");
                myAttrib.Value = "xsd:string";
                newElement.Attributes.Append(myAttrib);
                newElement.InnerText = guid;
                root.AppendChild(newElement);
                return true;
            }
            return false;
        }

        private Stream PatchSoapResponseIfNeeded(string responseContent)
        {
            MemoryStream fixedStream = new MemoryStream();
            StreamWriter write = new StreamWriter(fixedStream);
            XmlDocument doc = new XmlDocument();
            
            try
            {
                doc.LoadXml(responseContent);
                XmlNamespaceManager xmlns = new XmlNamespaceManager(doc.NameTable);
                
                // Finds the URI bound to the ns1 prefix in the reply; the five response names
                // below are matched in that namespace.
                var xns = docNamespaces(doc).FirstOrDefault(x => x.Name == "xmlns:ns1")?.Value ?? "";
                xmlns.AddNamespace("ns1", xns);
                // The || short-circuits, so at most one response element is rewritten and the
                // first name that matches wins.
                if(handleDeportResponseWithGuid(doc, xmlns, responseContent, "//ns1:getVoucherInfoResponse") ||
                handleDeportResponseWithGuid(doc, xmlns, responseContent, "//ns1:reserveAVoucherResponse") ||
                handleDeportResponseWithGuid(doc, xmlns, responseContent, "//ns1:cancelAVoucherReservationResponse") ||
                handleDeportResponseWithGuid(doc, xmlns, responseContent, "//ns1:burnAVoucherResponse") ||
                handleDeportResponseWithGuid(doc, xmlns, responseContent, "//ns1:disableAVoucherResponse"))
                {
                    write.Write(doc.InnerXml.Replace("type", "xsi:type"));
                }
                else
                {
                    // Replies that match none of the five names, such as checkToken's, are passed
                    // on unchanged.
                    write.Write(responseContent);
                }
                write.Flush();
            }
            catch(Exception e)
            {
                // The reply is handed on as it came, so the deserializer reports what the service
                // sent.
                log.Error(e.ToString());
                write.Write(responseContent);
                write.Flush();
            }
            fixedStream.Position = 0;
            return fixedStream;
        }
        private void InjectDebugResponse(Stream stream)
        {
            XmlDocument doc = new XmlDocument();
            stream.Position = 0;
            // A missing or malformed file makes Load throw out of ProcessMessage, since nothing on
            // that path catches it.
            doc.Load(SoapPatchExtensionContext.Instance.fname);
            StreamWriter writer = new StreamWriter(stream);
            writer.Write(doc.InnerXml);
            writer.Flush();
            stream.Position = 0;
        }
        private void Copy(Stream from, Stream to)
        {
            // Reads from the source's current position, so callers rewind first when they need the
            // whole content. Failures are logged and swallowed, which can leave the target partly
            // written or empty.
            try
            {
                StreamReader reader = new StreamReader(from);
                StreamWriter writer = new StreamWriter(to);
                writer.Write(reader.ReadToEnd());
                writer.Flush();
            }
            catch (Exception ex)
            {
                log.Error(string.Format("CopyStream failed because: {0}", ex.Message), ex);
            }
        }
    }
}
