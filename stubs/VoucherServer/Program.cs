// Stand-in for the voucher web service, which can't be had here. It answers the six SOAP calls of
// the library's generated client in rpc/encoded form, from the tokens and vouchers read from
// vouchers.xml, and keeps the changes that reserve, cancel, burn and disable make in memory.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Security;
using System.Text;
using System.Threading;
using System.Xml;

namespace VoucherServer
{
    public class Program
    {
        public static void Main(string[] args)
        {
            string prefix = args.Length > 0 ? args[0] : "http://127.0.0.1:8080/";
            using (new VoucherService(prefix, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "vouchers.xml")))
            {
                Console.WriteLine("Voucher service stand-in listening on " + prefix);
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }

    public sealed class VoucherService : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly XmlDocument data = new XmlDocument();

        public VoucherService(string prefix, string dataFile)
        {
            data.Load(dataFile);
            listener.Prefixes.Add(prefix);
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            listener.Close();
        }

        private void Serve()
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
                int status = 200;
                string reply;
                try
                {
                    XmlDocument request = new XmlDocument();
                    request.Load(context.Request.InputStream);
                    XmlElement call = (XmlElement)request.SelectSingleNode("//*[local-name()='Body']/*");
                    reply = Envelope("<ns1:" + call.LocalName + "Response>" + Answer(call) + "</ns1:" + call.LocalName + "Response>");
                }
                catch (Exception e)
                {
                    status = 500;
                    reply = Envelope("<SOAP-ENV:Fault><faultcode>SOAP-ENV:Server</faultcode><faultstring>"
                        + SecurityElement.Escape(e.Message) + "</faultstring></SOAP-ENV:Fault>");
                }
                byte[] body = Encoding.UTF8.GetBytes(reply);
                context.Response.StatusCode = status;
                context.Response.ContentType = "text/xml; charset=utf-8";
                context.Response.ContentLength64 = body.Length;
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        }

        /// <summary>
        /// Carries out one call on the stored state and gives the return element of its reply.
        /// </summary>
        private string Answer(XmlElement call)
        {
            string token = Argument(call, "token");
            bool tokenKnown = data.SelectNodes("/vouchers/token").Cast<XmlNode>().Any(t => t.InnerText == token);
            if (call.LocalName == "checkToken")
                return Return("xsd:boolean", tokenKnown ? "true" : "false");
            if (!tokenKnown)
                throw new InvalidOperationException("Unknown token");
            string reference = Argument(call, "reference");
            XmlElement voucher = data.SelectNodes("/vouchers/voucher").Cast<XmlElement>().FirstOrDefault(v => v["ref"].InnerText == reference);
            if (voucher == null)
                throw new InvalidOperationException("Unknown voucher " + reference);
            switch (call.LocalName)
            {
                case "getVoucherInfo":
                    return "<return xsi:type=\"ns1:VoucherInfo\">" + voucher.InnerXml + "</return>";
                case "reserveAVoucher":
                    return Set(voucher, "reserved", "true");
                case "cancelAVoucherReservation":
                    return Set(voucher, "reserved", "false");
                case "burnAVoucher":
                    decimal unused = decimal.Parse(voucher["unusedAmount"].InnerText, CultureInfo.InvariantCulture);
                    decimal amount = decimal.Parse(Argument(call, "amount"), CultureInfo.InvariantCulture);
                    if (amount > unused)
                        throw new InvalidOperationException("Amount " + amount + " is over the unused amount " + unused);
                    return Set(voucher, "unusedAmount", (unused - amount).ToString(CultureInfo.InvariantCulture));
                case "disableAVoucher":
                    return Set(voucher, "status", "disabled");
                default:
                    throw new InvalidOperationException("Unknown call " + call.LocalName);
            }
        }

        private static string Argument(XmlElement call, string name)
        {
            return call.ChildNodes.Cast<XmlNode>().FirstOrDefault(n => n.LocalName == name)?.InnerText;
        }

        private static string Set(XmlElement voucher, string field, string value)
        {
            voucher[field].InnerText = value;
            return Return("xsd:string", value);
        }

        private static string Return(string xsdType, string value)
        {
            return "<return xsi:type=\"" + xsdType + "\">" + SecurityElement.Escape(value) + "</return>";
        }

        private static string Envelope(string body)
        {
            return "<?xml version=\"1.0\" encoding=\"UTF-8\"?>"
                + "<SOAP-ENV:Envelope xmlns:SOAP-ENV=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:ns1=\"urn:VoucherWebservice\""
                + " xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\""
                + " xmlns:SOAP-ENC=\"http://schemas.xmlsoap.org/soap/encoding/\" SOAP-ENV:encodingStyle=\"http://schemas.xmlsoap.org/soap/encoding/\">"
                + "<SOAP-ENV:Body>" + body + "</SOAP-ENV:Body></SOAP-ENV:Envelope>";
        }
    }
}
