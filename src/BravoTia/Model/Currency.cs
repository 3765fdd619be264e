/*
 * Holds a currency's code and symbol, filled from a voucher reply.
 */
namespace RalleTor.BravoTia.Model
{
    public class Currency
    {
        public string code { get; set; }
        public string symbol { get; set; }
    }
}
