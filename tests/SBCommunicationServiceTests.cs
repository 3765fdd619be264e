using System;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Web.Services.Protocols;
using System.Xml;
using RalleTor.BravoTia.Service;
using VoucherServer;
using Xunit;

namespace RalleTor.Tests
{
    /// <summary>
    /// Each test gets a fresh voucher service stand-in on a free local port, so no state carries
    /// over. The tests of one class never run in parallel, which the process-wide cache and
    /// injection flag need.
    /// </summary>
    public class SBCommunicationServiceTests : IDisposable
    {
        const string Token = "TOKEN-123";
        readonly string url;
        readonly VoucherService server;
        readonly SBCommunicationService service;

        public SBCommunicationServiceTests()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            url = $"http://127.0.0.1:{port}/ws/voucher";
            // Each test loads vouchers.xml afresh, so a voucher burned or disabled in one test
            // starts at its file state in the next.
            server = new VoucherService($"http://127.0.0.1:{port}/", DataFile);
            service = new SBCommunicationService(url);
        }

        public void Dispose()
        {
            server.Dispose();
        }

        static string DataFile => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "vouchers.xml");

        [Fact]
        public void GetVersionInfo_NamesProductAndAssemblyVersion()
        {
            Assert.Equal($"RalleTor [{typeof(SBCommunicationService).Assembly.GetName().Version}]", service.GetVersionInfo());
        }

        [Fact]
        public void Constructor_MalformedAddress_ThrowsUriFormatException()
        {
            // The constructor rejects a string that is not an absolute address, so the failure
            // comes there and not on the first call.
            Assert.Throws<UriFormatException>(() => new SBCommunicationService("not an address"));
        }

        [Fact]
        public void DefaultConstructor_UsesAddressFromSettings()
        {
            // The library's settings object is fetched through its static Default property. The
            // generated client reads its Url from that object in its constructor.
            var settings = (ApplicationSettingsBase)typeof(SBCommunicationService).Assembly
                .GetType("RalleTor.Properties.Settings").GetProperty("Default").GetValue(null);
            const string name = "ralletor_SvcVoucher_ApyMyBox_Webservice_VoucherWebserviceService";
            object configured = settings[name];
            settings[name] = url;
            try
            {
                Assert.True(new SBCommunicationService().CheckToken(Token));
            }
            finally
            {
                // Settings.Default is one object for the whole process, so the old address is
                // restored even when the assertion fails.
                settings[name] = configured;
            }
        }

        [Fact]
        public void CheckToken_TrueOnlyForListedToken()
        {
            Assert.True(service.CheckToken(Token));
            Assert.False(service.CheckToken("TOKEN-999"));
        }

        [Fact]
        public void GetVoucherInfo_MapsFieldsAndOptionalCurrency()
        {
            // Counted before the call, not assumed to be zero, because the cache is shared by the
            // whole process.
            int cached = SoapXmlCache.Instance.Content.Count;
            var voucher = service.GetVoucherInfo(Token, "VCH-1001");
            Assert.Equal(1, voucher.id);
            Assert.Equal("VCH-1001", voucher.reference);
            Assert.Equal("Dinner for two", voucher.title);
            // 80 and 4.5 are exact as floats, so Assert.Equal needs no tolerance.
            Assert.Equal(80f, voucher.unusedAmount);
            Assert.Equal(4.5f, voucher.packagingPrice);
            Assert.True(voucher.isPackagingOffered);
            Assert.Equal("experience", voucher.productType);
            Assert.Equal("CUST-77", voucher.customerExternalReference);
            Assert.Equal("EUR", voucher.currency.code);
            Assert.Equal("€", voucher.currency.symbol);
            // Each cached reply is read once and then dropped.
            Assert.Equal(cached, SoapXmlCache.Instance.Content.Count);

            var withoutCurrency = service.GetVoucherInfo(Token, "VCH-1002");
            Assert.Equal("Spa day", withoutCurrency.title);
            // With this test data, VCH-1002 comes back with a null currency, not an empty Currency
            // object.
            Assert.Null(withoutCurrency.currency);

            // Dot decimals in the reply read the same under a comma-decimal culture.
            CultureInfo culture = CultureInfo.CurrentCulture;
            // Under de-DE the dot is a group separator, so a reply parsed with the current culture
            // would turn "4.5" into 45 and not 4.5.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                Assert.Equal(4.5f, service.GetVoucherInfo(Token, "VCH-1001").packagingPrice);
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void ReserveThenCancel_TogglesReserved()
        {
            // Each call returns the new reserved value as text, and the info read after it shows
            // the change was stored.
            Assert.Equal("true", service.ReserveAVoucher(Token, "VCH-1001"));
            Assert.True(service.GetVoucherInfo(Token, "VCH-1001").reserved);
            Assert.Equal("false", service.CancelAVoucherReservation(Token, "VCH-1001"));
            Assert.False(service.GetVoucherInfo(Token, "VCH-1001").reserved);
        }

        [Fact]
        public void BurnAVoucher_TakesAmountOffUnusedAmount()
        {
            Assert.Equal("49.5", service.BurnAVoucher(Token, "VCH-1001", 30.5f));
            Assert.Equal(49.5f, service.GetVoucherInfo(Token, "VCH-1001").unusedAmount);
        }

        [Fact]
        public void DisableAVoucher_SetsStatusDisabled()
        {
            Assert.Equal("disabled", service.DisableAVoucher(Token, "VCH-1002"));
            Assert.Equal("disabled", service.GetVoucherInfo(Token, "VCH-1002").status);
        }

        [Fact]
        public void ServiceFault_ComesOutAsSoapException()
        {
            Assert.ThrowsAny<SoapException>(() => service.GetVoucherInfo(Token, "VCH-0000"));
            Assert.ThrowsAny<SoapException>(() => service.BurnAVoucher(Token, "VCH-1001", 1000f));
        }

        [Fact]
        public void InjectedFile_ReplacesServiceReply()
        {
            var data = new XmlDocument();
            data.Load(DataFile);
            string file = Path.GetTempFileName();
            // A hand-made reply whose return element holds VCH-1002's fields, copied from the data
            // file, so it can be told apart from the server's answer for VCH-1001.
            File.WriteAllText(file, "<SOAP-ENV:Envelope xmlns:SOAP-ENV=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:ns1=\"urn:VoucherWebservice\""
                + " xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">"
                + "<SOAP-ENV:Body><ns1:getVoucherInfoResponse><return>" + data.SelectSingleNode("//voucher[ref='VCH-1002']").InnerXml
                + "</return></ns1:getVoucherInfoResponse></SOAP-ENV:Body></SOAP-ENV:Envelope>");
            SoapPatchExtensionContext.Instance.fname = file;
            // The switch is process-wide, so while it is on, any call gets the file's content. The
            // finally block turns it off before deleting the file.
            SoapPatchExtensionContext.Instance.needInjectFile = true;
            try
            {
                // The request is for VCH-1001, so VCH-1002 can only have come from the injected
                // file.
                Assert.Equal("VCH-1002", service.GetVoucherInfo(Token, "VCH-1001").reference);
            }
            finally
            {
                SoapPatchExtensionContext.Instance.needInjectFile = false;
                File.Delete(file);
            }
        }
    }
}
