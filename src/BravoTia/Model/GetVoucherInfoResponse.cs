/*
 * A plain data holder with public auto-properties and no constructor or logic, so any property
 * left unset keeps the language default: null for strings and currency, 0 for numbers and false
 * for flags.
 */
namespace RalleTor.BravoTia.Model
{
    /// <summary>
    /// Voucher info as read from a getVoucherInfo reply.
    /// </summary>
    public class GetVoucherInfoResponse
    {
        public int id { get; set; }
        public string reference { get; set; }
        public string status { get; set; }
        public bool reserved { get; set; }
        public string rawStatus { get; set; }
        public string title { get; set; }
        public string secondeTitle { get; set; }
        /// <summary>
        /// Every amount here is a float. Values such as 80 or 49.5 are held exactly, but most
        /// decimal fractions, such as 0.1, are held only approximately, so compare them with float
        /// literals, as the tests do.
        /// </summary>
        public float unusedAmount { get; set; }
        public string description { get; set; }
        public string descriptionOnVoucher { get; set; }
        public float productCalculatedPrice { get; set; }
        public float productPrice { get; set; }
        public float productCouponDiscount { get; set; }
        public float initialPrice { get; set; }
        public float catalogue_price { get; set; }
        public float initial_price { get; set; }
        public float optionPrice { get; set; }
        public float optionCouponDiscount { get; set; }
        public float optionCalculatedPrice { get; set; }
        public float option_price { get; set; }
        public float packagingPrice { get; set; }
        public bool isPackagingOffered { get; set; }
        public float packagingCouponDiscount { get; set; }
        public float packagingCalculatedPrice { get; set; }
        public float postage { get; set; }
        public float price { get; set; }
        public float couponDiscount { get; set; }
        public float customerDiscount { get; set; }
        public float calculatedPrice { get; set; }
        public float discount { get; set; }
        public string category { get; set; }
        public string pseRef { get; set; }
        public string attribute { get; set; }
        public string productRef { get; set; }
        public string productType { get; set; }
        /// <summary>
        /// The only nested object, and it can be null (the tests get none for VCH-1002). Callers
        /// must check it before reading code or symbol, as the example's Describe does.
        /// </summary>
        public Currency currency { get; set; }
        public string template { get; set; }
        public string templateType { get; set; }
        public string availabilities { get; set; }
        public string establishment { get; set; }
        public string orderRef { get; set; }
        public string customerExternalReference { get; set; }
    }
}
