/*
 * Declaration line for a waybill, with Chinese and English names, quantity and out quantity,
 * price, amount and currency. page and limit also sit here as non-nullable ints that default to 0.
 */
namespace MIROVIA.Services.YN.Model
{
    /// <summary>
    /// 收货单报关（发票）信息（T_SAL_WAYBILL_D）
    /// </summary>
    public class WayBillDeclareModel
    {
        [Field(PKField = true)]
        public long? Id { get; set; }
        public long? WayBillId { get; set; }
        public string DeclareName { get; set; }
        public string DeclareEnName { get; set; }
        public int? QTY { get; set; }
        public int? OutQTY { get; set; }
        public decimal? Price { get; set; }
        /// <summary>
        /// Amount is stored as given; this class does not derive it from QTY, Price or
        /// ExchangeRate.
        /// </summary>
        public decimal? Amount { get; set; }
        public long? CurrencyId { get; set; }
        public string CurrencyName { get; set; }
        public decimal? ExchangeRate { get; set; }
        public string Token { get; set; }
        public int page { get; set; }
        public int limit { get; set; }
    }
}
