/*
 * One wide type shared by receivable queries and receivable rows. It holds filters (Keywords,
 * BegEndDate, FormNO, page, limit); the waybill, container, customer, channel, goods nature and
 * expense type a charge refers to; and the billing figures and currencies of that charge.
 * Multi-value filters arrive as strings such as ReceivableIds and StatementIds, beside single
 * nullable ids such as ReceivableId and StatementId.
 */
namespace MIROVIA.Services.YN.Model
{
    /// <summary>
    /// 收货单应收（查询条件、应收明细、确认分类、对账导出）
    /// </summary>
    public class WaybillReceivableModel
    {
        public long? ReceivableId { get; set; }
        /// <summary>
        /// ReceivableIds is one string, not a list. This class does not split it, and it is
        /// independent of ReceivableId.
        /// </summary>
        public string ReceivableIds { get; set; }
        public string ReceivableNo { get; set; }
        public decimal? UnverifiedAmount { get; set; }
        public long? WaybillId { get; set; }
        public string Number { get; set; }
        /// <summary>
        /// PackagingId and VolumeId are strings, unlike the long? ids around them, so they are not
        /// checked as numbers here.
        /// </summary>
        public string PackagingId { get; set; }
        public string VolumeId { get; set; }
        public long? ContainerId { get; set; }
        public string InsideNO { get; set; }
        public string InvoiceNo { get; set; }
        public long? CompanyId { get; set; }
        public long? CustomerId { get; set; }
        public string CustomerNumber { get; set; }
        public long? SalerId { get; set; }
        public string Marks { get; set; }
        public string Status { get; set; }
        public string WriteoffStatus { get; set; }
        public string StatementIds { get; set; }
        public string StatementNumber { get; set; }
        public long? ShippingChannelId { get; set; }
        public string ShippingChannelNumber { get; set; }
        public string ShippingChannelName { get; set; }
        public long? IDNGoodsNatureId { get; set; }
        public string ExpenseTypeNumber { get; set; }
        public string ExpenseTypeName { get; set; }
        public string CurrencyNumber { get; set; }
        public long? CurrencyId { get; set; }
        public string GoodsName { get; set; }
        public string GoodsEnName { get; set; }
        public int? QTY { get; set; }
        public decimal? Volume { get; set; }
        public decimal? Weight { get; set; }
        /// <summary>
        /// ChargeQuantity, UnitPrice, Amount, BillingValue and CarryValue are stored values; no
        /// multiplication or rounding happens in this class.
        /// </summary>
        public decimal? ChargeQuantity { get; set; }
        public decimal? UnitPrice { get; set; }
        public decimal? Amount { get; set; }
        public string BillingMethod { get; set; }
        public decimal? BillingValue { get; set; }
        public decimal? CarryValue { get; set; }
        public string AccountPeriod { get; set; }
        /// <summary>
        /// AccountPeriod and AccountPeriod_C are two distinct strings, and setting one does not
        /// fill the other.
        /// </summary>
        public string AccountPeriod_C { get; set; }
        public string StorageDate { get; set; }
        public string LoadingDate { get; set; }
        public string DeliveryDate { get; set; }
        public string BegEndDate { get; set; }
        public string Remarks { get; set; }
        public string FormNO { get; set; }
        public string Keywords { get; set; }
        public string Token { get; set; }
        /// <summary>
        /// page and limit are non-nullable ints and default to 0 when they are not supplied.
        /// </summary>
        public int page { get; set; }
        public int limit { get; set; }
        public long? StatementId { get; set; }
        public string CustomerName { get; set; }
        public string CurrencyName { get; set; }
        public string SysmBOL { get; set; }
        public decimal? WriteoffAmount { get; set; }
        public decimal? GoodsAmount { get; set; }
        /// <summary>
        /// BaseCurrencyAmount is not derived here from Amount and ExchangeRate.
        /// </summary>
        public decimal? BaseCurrencyAmount { get; set; }
        public decimal? ExchangeRate { get; set; }
        public long? SalesChannelId { get; set; }
        public string SalesChannelName { get; set; }
        public string SalesChannelNumber { get; set; }
        public string ShippingChannelEName { get; set; }
        public string IDNGoodsNatureName { get; set; }
        public string IDNGoodsNatureEName { get; set; }
        public string IDNGoodsNatureNumber { get; set; }
        public long? SchemeId { get; set; }
        public long? PortId { get; set; }
        public long? CustomerCurrencyId { get; set; }
        public string CustomerCurrencyName { get; set; }
        public long? ExpenseTypeId { get; set; }
        public string CreateDate { get; set; }
        public string SalerName { get; set; }
        /// <summary>
        /// FWAYBILLID is a separate property from WaybillId; both can be set, and they are not
        /// linked.
        /// </summary>
        public long? FWAYBILLID { get; set; }
    }
}
