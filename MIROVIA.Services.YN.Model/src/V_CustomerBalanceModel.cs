/*
 * Serves as both the filter and the result row for customer balances. It carries kws, Token and
 * paging inputs beside the balance and currency columns.
 */
namespace MIROVIA.Services.YN.Model
{
    /// <summary>
    /// 客户余额视图（查询条件与结果）
    /// </summary>
    public class V_CustomerBalanceModel
    {
        /// <summary>
        /// Id is a string here, not a numeric id.
        /// </summary>
        public string Id { get; set; }
        public string Company { get; set; }
        public long? SaleerId { get; set; }
        /// <summary>
        /// BalanceAmount, NotPayment and WriteOffAmount are independent nullable decimals. Any
        /// relation between them is computed elsewhere.
        /// </summary>
        public decimal? BalanceAmount { get; set; }
        public string kws { get; set; }
        public string Token { get; set; }
        /// <summary>
        /// page and limit are non-nullable ints and default to 0.
        /// </summary>
        public int page { get; set; }
        public int limit { get; set; }
        public string Name { get; set; }
        public string SaleerName { get; set; }
        public string CurrencyName { get; set; }
        public decimal? NotPayment { get; set; }
        public decimal? WriteOffAmount { get; set; }
        public string CustomerName { get; set; }
        public string CustomerNumber { get; set; }
        public long? CurrencyId { get; set; }
        public string CurrencyNumber { get; set; }
        public string SysmBOL { get; set; }
    }
}
