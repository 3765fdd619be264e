/*
 * Wraps the voucher web service. Each call builds a fresh generated SOAP client, points it at the
 * stored base URI and invokes one operation. For the five voucher operations, SoapPatchExtension
 * replaces the reply's content with a new GUID and keeps the whole parsed reply in SoapXmlCache
 * under that GUID. The methods here use the returned string as a key, remove the cached
 * XmlDocument and read their result from it. CheckToken does not use the cache and returns the
 * service's own boolean.
 */
using log4net;
using Newtonsoft.Json;
using System;
using System.Globalization;
using System.Reflection;
using RalleTor.BravoTia.Model;
using RalleTor.SvcVoucher;
using RalleTor.VegaLayer;

namespace RalleTor.BravoTia.Service
{
    /// <summary>
    /// Keeps only the endpoint address between calls; state shared with other code goes through
    /// SoapXmlCache.
    /// </summary>
    public class SBCommunicationService
    {
        #region ATTRIBUTES
        /// <summary>
        /// The endpoint each new client is pointed at; a constructor sets it and nothing here
        /// changes it.
        /// </summary>
        Uri baseUri;
        private static readonly ILog log = LogManager.GetLogger(typeof(SBCommunicationService));
        #endregion

        #region INITIALISATION
        /// <summary>
        /// A null or malformed string makes new Uri throw here, so a bad address fails at
        /// construction rather than at the first call.
        /// </summary>
        public SBCommunicationService(string baseUri)
        {
            this.baseUri = new Uri(baseUri);
            RalleTor.VegaLayer.LogHelper.LogInfo(log, "API: " + baseUri);
        }
        /// <summary>
        /// Runs once, before the first instance is made, so MainEnv.Initialize precedes any service
        /// call made from this class.
        /// </summary>
        static SBCommunicationService()
        {
            MainEnv.Initialize();
        }

        /// <summary>
        /// Takes the address that a newly built generated client starts with, so the caller
        /// supplies no endpoint.
        /// </summary>
        public SBCommunicationService()
        {
            var service = new SvcVoucher.ApyMyBoxWebserviceVoucherWebserviceService();
            this.baseUri = new Uri(service.Url);
            RalleTor.VegaLayer.LogHelper.LogInfo(log, $"API: {this.baseUri}");
        }
        #endregion
        #region METHODS
        /// <summary>
        /// Builds "name [version]" from this assembly's attributes. Without an
        /// AssemblyProductAttribute the name part is "?", so the result reads "? [" followed by the
        /// version and "]".
        /// </summary>
        public string GetVersionInfo()
        {
            Assembly thisAssembly = Assembly.GetAssembly(typeof(SBCommunicationService));
            object[] attribs = thisAssembly.GetCustomAttributes(typeof(AssemblyProductAttribute), true);
            string productName = attribs.Length > 0 ? ((AssemblyProductAttribute)attribs[0]).Product : "?";
            return $"{productName} [{thisAssembly.GetName().Version}]";
        }

        /// <summary>
        /// Looks up a voucher by reference and maps the cached full reply into a
        /// GetVoucherInfoResponse. Returns null when the string the service call returns is not a
        /// cache key, for example when the reply went through unpatched.
        /// </summary>
        public GetVoucherInfoResponse GetVoucherInfo(string token, string reference)
        {
            var service = new SvcVoucher.ApyMyBoxWebserviceVoucherWebserviceService();
            // The client is new on every call, so the URL has to be set each time; otherwise the
            // client's default address would be used.
            service.Url = baseUri.ToString();
            // The string returned here is the GUID that SoapPatchExtension wrote into the reply,
            // not the reply's own content.
            string patchToken = service.getVoucherInfo(reference, token);
            // Removing the entry straight after the lookup means a key is read only once and the
            // shared cache does not keep served replies.
            if (SoapXmlCache.Instance.Content.TryGetValue(patchToken, out var result))
            {
                SoapXmlCache.Instance.Content.Remove(patchToken);

                GetVoucherInfoResponse ret = new GetVoucherInfoResponse();
                // Each '//' query searches the whole cached response and takes the first matching
                // element anywhere in it. A missing element makes InnerText throw, and int, float
                // and bool.Parse throw FormatException on malformed text. float.Parse reads
                // the reply's dot decimals whatever the current culture.
                ret.id = int.Parse(result.SelectSingleNode("//id").InnerText);
                ret.reference = result.SelectSingleNode("//ref").InnerText;
                ret.status = result.SelectSingleNode("//status").InnerText;
                ret.reserved = bool.Parse(result.SelectSingleNode("//reserved").InnerText);
                ret.rawStatus = result.SelectSingleNode("//rawStatus").InnerText;
                ret.title = result.SelectSingleNode("//title").InnerText;
                ret.secondeTitle = result.SelectSingleNode("//secondeTitle").InnerText;
                ret.unusedAmount = float.Parse(result.SelectSingleNode("//unusedAmount").InnerText, CultureInfo.InvariantCulture);
                ret.description = result.SelectSingleNode("//description").InnerText;
                ret.descriptionOnVoucher = result.SelectSingleNode("//descriptionOnVoucher").InnerText;
                ret.productCalculatedPrice = float.Parse(result.SelectSingleNode("//productCalculatedPrice").InnerText, CultureInfo.InvariantCulture);
                ret.productPrice = float.Parse(result.SelectSingleNode("//productPrice").InnerText, CultureInfo.InvariantCulture);
                ret.productCouponDiscount = float.Parse(result.SelectSingleNode("//productCouponDiscount").InnerText, CultureInfo.InvariantCulture);
                ret.productCalculatedPrice = float.Parse(result.SelectSingleNode("//productCalculatedPrice").InnerText, CultureInfo.InvariantCulture);
                ret.initialPrice = float.Parse(result.SelectSingleNode("//initialPrice").InnerText, CultureInfo.InvariantCulture);
                ret.catalogue_price = float.Parse(result.SelectSingleNode("//catalogue_price").InnerText, CultureInfo.InvariantCulture);
                ret.initial_price = float.Parse(result.SelectSingleNode("//initial_price").InnerText, CultureInfo.InvariantCulture);
                ret.optionPrice = float.Parse(result.SelectSingleNode("//optionPrice").InnerText, CultureInfo.InvariantCulture);
                ret.optionCouponDiscount = float.Parse(result.SelectSingleNode("//optionCouponDiscount").InnerText, CultureInfo.InvariantCulture);
                ret.optionCalculatedPrice = float.Parse(result.SelectSingleNode("//optionCalculatedPrice").InnerText, CultureInfo.InvariantCulture);
                ret.option_price = float.Parse(result.SelectSingleNode("//option_price").InnerText, CultureInfo.InvariantCulture);
                ret.packagingPrice = float.Parse(result.SelectSingleNode("//packagingPrice").InnerText, CultureInfo.InvariantCulture);
                ret.isPackagingOffered = bool.Parse(result.SelectSingleNode("//isPackagingOffered").InnerText);
                ret.packagingCouponDiscount = float.Parse(result.SelectSingleNode("//packagingCouponDiscount").InnerText, CultureInfo.InvariantCulture);
                ret.packagingCalculatedPrice = float.Parse(result.SelectSingleNode("//packagingCalculatedPrice").InnerText, CultureInfo.InvariantCulture);
                ret.postage = float.Parse(result.SelectSingleNode("//postage").InnerText, CultureInfo.InvariantCulture);
                ret.price = float.Parse(result.SelectSingleNode("//price").InnerText, CultureInfo.InvariantCulture);
                ret.couponDiscount = float.Parse(result.SelectSingleNode("//couponDiscount").InnerText, CultureInfo.InvariantCulture);
                ret.customerDiscount = float.Parse(result.SelectSingleNode("//customerDiscount").InnerText, CultureInfo.InvariantCulture);
                ret.calculatedPrice = float.Parse(result.SelectSingleNode("//calculatedPrice").InnerText, CultureInfo.InvariantCulture);
                ret.discount = float.Parse(result.SelectSingleNode("//discount").InnerText, CultureInfo.InvariantCulture);
                ret.category = result.SelectSingleNode("//category").InnerText;
                ret.pseRef = result.SelectSingleNode("//pseRef").InnerText;
                ret.attribute = result.SelectSingleNode("//attribute").InnerText;
                ret.productRef = result.SelectSingleNode("//productRef").InnerText;
                ret.productType = result.SelectSingleNode("//productType").InnerText;
                // Currency is optional. Without a currency element, ret.currency is left
                // unassigned. When the element is present, its code and symbol children are both
                // required.
                if (result.SelectSingleNode("//currency") != null)
                {
                    ret.currency = new Currency();
                    ret.currency.code = result.SelectSingleNode("//currency/code").InnerText;
                    ret.currency.symbol = result.SelectSingleNode("//currency/symbol").InnerText;
                }
                // From here on every element is required again, so a missing one throws instead of
                // producing a partial result.
                ret.template = result.SelectSingleNode("//template").InnerText;
                ret.templateType = result.SelectSingleNode("//templateType").InnerText;
                ret.availabilities = result.SelectSingleNode("//availabilities").InnerText;
                ret.establishment = result.SelectSingleNode("//establishment").InnerText;
                ret.orderRef = result.SelectSingleNode("//orderRef").InnerText;
                ret.customerExternalReference = result.SelectSingleNode("//customerExternalReference").InnerText;
                return ret;
            }
            else
                return null;
        }

        /// <summary>
        /// checkToken is not one of the patched operations, so its boolean comes straight from the
        /// service with no cache lookup.
        /// </summary>
        public Boolean CheckToken(string token)
        {
            var service = new SvcVoucher.ApyMyBoxWebserviceVoucherWebserviceService();
            service.Url = baseUri.ToString();
            return service.checkToken(token);
        }
        /// <summary>
        /// Both trailing arguments go to the service as null. The result is InnerText of the whole
        /// cached envelope, meaning all of its text nodes joined. For example, an envelope whose
        /// only text is OK, inside its return element, yields OK.
        /// </summary>
        public string ReserveAVoucher(string token, string reference)
        {
            var service = new SvcVoucher.ApyMyBoxWebserviceVoucherWebserviceService();
            service.Url = baseUri.ToString();
            string patchToken = service.reserveAVoucher(reference, token, null, null);
            if (SoapXmlCache.Instance.Content.TryGetValue(patchToken, out var result))
            {
                SoapXmlCache.Instance.Content.Remove(patchToken);
                return result.InnerText;
            }
            else
                return null;
        }

        /// <summary>
        /// Follows the same key-and-cache pattern as ReserveAVoucher: null when the returned string
        /// is not a key, otherwise the reply's full text.
        /// </summary>
        public string CancelAVoucherReservation(string token, string reference)
        {
            var service = new SvcVoucher.ApyMyBoxWebserviceVoucherWebserviceService();
            service.Url = baseUri.ToString();
            string patchToken = service.cancelAVoucherReservation(reference, token);
            if (SoapXmlCache.Instance.Content.TryGetValue(patchToken, out var result))
            {
                SoapXmlCache.Instance.Content.Remove(patchToken);
                return result.InnerText;
            }
            else
                return null;
        }

        /// <summary>
        /// The amount is sent to the service as a float; the result follows the same cache pattern
        /// as the other voucher operations.
        /// </summary>
        public string BurnAVoucher(string token, string reference, float amount)
        {
            var service = new SvcVoucher.ApyMyBoxWebserviceVoucherWebserviceService();
            service.Url = baseUri.ToString();
            string patchToken = service.burnAVoucher(reference, token, amount);
            if (SoapXmlCache.Instance.Content.TryGetValue(patchToken, out var result))
            {
                SoapXmlCache.Instance.Content.Remove(patchToken);
                return result.InnerText;
            }
            else
                return null;
        }

        /// <summary>
        /// A null result here only means the returned string was not a key in SoapXmlCache.
        /// </summary>
        public string DisableAVoucher(string token, string reference)
        {
            var service = new SvcVoucher.ApyMyBoxWebserviceVoucherWebserviceService();
            service.Url = baseUri.ToString();
            string patchToken = service.disableAVoucher(reference, token);
            if (SoapXmlCache.Instance.Content.TryGetValue(patchToken, out var result))
            {
                SoapXmlCache.Instance.Content.Remove(patchToken);
                return result.InnerText;
            }
            else
                return null;
        }
        #endregion
    }
}
