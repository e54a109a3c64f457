/*
 * A receivable line for a receiving bill, joined with its waybill, expense type, statement,
 * currencies, charge basis and goods details. It carries a Token for requests and many display
 * fields. Amounts appear in the line currency, the customer currency and a base currency, with
 * ExchangeRate beside them.
 */
namespace MIROVIA.Services.YN.Model
{
    /// <summary>
    /// 收货单应收（T_AR_RECEIVABLE）
    /// </summary>
    public class ReceivableInfoModel
    {
        public string Token { get; set; }
        /// <summary>
        /// Id is the key field, marked through the Field attribute with PKField set to true.
        /// </summary>
        [Field(PKField = true)]
        public long? Id { get; set; }
        public long? WayBillId { get; set; }
        public string Number { get; set; }
        public string WayBillNumber { get; set; }
        /// <summary>
        /// VolumeId and PackagingId are strings, while the other Ids in this class are nullable
        /// longs.
        /// </summary>
        public string VolumeId { get; set; }
        public string AuditStatus { get; set; }
        public long? ExpenseTypeId { get; set; }
        public string ExpenseTypeName { get; set; }
        public string PackagingId { get; set; }
        public long? StatementId { get; set; }
        public long? CreaterId { get; set; }
        public long? ModifierId { get; set; }
        public string ModifyDate { get; set; }
        public string WriteoffStatus { get; set; }
        /// <summary>
        /// Amount, UnitPrice, ChargeQuantity and BillingValue are all nullable, and no product of
        /// quantity and price is computed here.
        /// </summary>
        public decimal? Amount { get; set; }
        public decimal? UnitPrice { get; set; }
        public decimal? WriteoffAmount { get; set; }
        public string Remarks { get; set; }
        public long? CustomerId { get; set; }
        public long? CurrencyId { get; set; }
        public string CurrencyName { get; set; }
        public string CurrencyNumber { get; set; }
        public string SysmBOL { get; set; }
        public long? CustomerCurrencyId { get; set; }
        public string CustomerCurrencyName { get; set; }
        public string CustomerCurrencyNumber { get; set; }
        public string CustomerSysmBOL { get; set; }
        /// <summary>
        /// ExchangeRate and BaseCurrencyAmount are stored as given, and this class does not convert
        /// Amount between currencies.
        /// </summary>
        public decimal? ExchangeRate { get; set; }
        public decimal? BaseCurrencyAmount { get; set; }
        public decimal? ChargeQuantity { get; set; }
        public long? ChargeUnit { get; set; }
        public string ChargeUnitName { get; set; }
        public decimal? BillingValue { get; set; }
        public string ExpenseTypeNumber { get; set; }
        public string StatementNumber { get; set; }
        public string InvoiceNo { get; set; }
        /// <summary>
        /// CreateDate, StorageDate and DeliveryDate are strings, so no date format is enforced
        /// here.
        /// </summary>
        public string CreateDate { get; set; }
        public string StorageDate { get; set; }
        public string DeliveryDate { get; set; }
        public string WayBillStatus { get; set; }
        public string InsideNO { get; set; }
        public string Marks { get; set; }
        public string GoodsName { get; set; }
        public string GoodsEnName { get; set; }
        /// <summary>
        /// QTY, GoodsAmount, Volume and Weight are nullable goods figures that may each be absent.
        /// </summary>
        public int? QTY { get; set; }
        public decimal? GoodsAmount { get; set; }
        public decimal? Volume { get; set; }
        public decimal? Weight { get; set; }
        public long? IDNGoodsNatureId { get; set; }
        public string IDNGoodsNatureName { get; set; }
        public string IDNGoodsNatureNumber { get; set; }
        public long? ShippingChannelId { get; set; }
        public string ShippingChannelName { get; set; }
        /// <summary>
        /// Code that reads this value must use the exact name ShippingChannelNumbe.
        /// </summary>
        public string ShippingChannelNumbe { get; set; }
    }
}
