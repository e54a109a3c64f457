/*
 * An exchange rate query and its result: customer and source currency, target currency, the rate,
 * and the currency names and numbers.
 */
namespace MIROVIA.Services.YN.Model
{
    /// <summary>
    /// 汇率查询
    /// </summary>
    public class RateModel
    {
        public string Token { get; set; }
        public long? CustomerId { get; set; }
        public long? CurrencyId { get; set; }
        public string ExchangeCurrencyNumber { get; set; }
            /// <summary>
            /// ExchangeRate is nullable, so a missing rate can be told apart from a zero rate.
            /// </summary>
            public decimal? ExchangeRate { get; set; }
        public string CurrencyNumber { get; set; }
        public string CurrencyName { get; set; }
        public long? ExchangeCurrencyId { get; set; }
        public string ExchangeCurrencyName { get; set; }
    }
}
