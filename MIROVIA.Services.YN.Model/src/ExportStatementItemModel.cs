/*
 * Holds one row of a commercial invoice or statement export. It mixes customer, currency,
 * container and waybill identifiers with goods descriptions and monetary values. Most figures are
 * already strings, so the row can be written into a template cell as is.
 */
namespace MIROVIA.Services.YN.Model
{
    /// <summary>
    /// 导出商业发票的明细行
    /// </summary>
    public class ExportStatementItemModel
    {
        public long? ContainerId { get; set; }
        /// <summary>
        /// CustomerId is a string here, while CurrencyId, CompanyId and WayBillId below are
        /// nullable longs.
        /// </summary>
        public string CustomerId { get; set; }
        public string CustomerName { get; set; }
        /// <summary>
        /// Two currency numbers and, further down, two currency ids are kept side by side: one set
        /// for the customer and one for the row. Nothing here enforces that they match.
        /// </summary>
        public string CustomerCurrencyNumber { get; set; }
        public string CurrencyNumber { get; set; }
        public string StatementNumber { get; set; }
        public string InvoiceNo { get; set; }
        public string InsideNo { get; set; }
        public string Number_w { get; set; }
        public string Marks { get; set; }
        public string ShippingChannelName { get; set; }
        public string ExpenseTypeName { get; set; }
        public string GoodsNames { get; set; }
        public string GoodsEnNames { get; set; }
        public string IdnGoodsNatureName { get; set; }
        public string PackagingIdCount { get; set; }
        /// <summary>
        /// Volume, weight, price, amount, freight, rate and base-currency amount are strings. Any
        /// rounding or formatting is fixed in the text, and totals need parsing before arithmetic.
        /// </summary>
        public string TotalVolume { get; set; }
        public string TotalWeight { get; set; }
        public string UnitPrice { get; set; }
        public string Amount { get; set; }
        public string Freight { get; set; }
        public string ExchangeRate { get; set; }
        public string BaseCurrencyAmount { get; set; }
        public string DeliveryDate { get; set; }
        public string EnglishDate { get; set; }
        public string AuditDate { get; set; }
        public string AccountPeriod { get; set; }
        public string AccountPeriodDate { get; set; }
        public string PaymentMethod { get; set; }
        public string CompanyLogo { get; set; }
        public string Remarks { get; set; }
        public long? CurrencyId { get; set; }
        public long? CustomerCurrencyId { get; set; }
        public long? CompanyId { get; set; }
        public long? WayBillId { get; set; }
        public string Number_r { get; set; }
        public string PackagingId_r { get; set; }
        public string ChargeQuantity { get; set; }
        public string CreateDate { get; set; }
        public string StarLabel { get; set; }
        public string CompanyName { get; set; }
        public string CompanyEnName { get; set; }
    }
}
