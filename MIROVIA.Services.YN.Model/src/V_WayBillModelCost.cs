/*
 * Serves as both the filter and the result row for waybill cost settings. The first ten properties
 * take company, salesperson, audit and freight-set status, date range, form, keyword, token and
 * paging. The rest carry the waybill, customer, shipping, channel and port columns, followed by
 * cost-side fees and their Sale-prefixed counterparts. All amounts are nullable decimals, and
 * dates are strings.
 */
namespace MIROVIA.Services.YN.Model
{
    /// <summary>
    /// 收货单成本（运费设置/审核）查询条件
    /// </summary>
    public class V_WayBillModelCost
    {
        /// <summary>
        /// Company through limit are query inputs. page and limit are non-nullable ints that
        /// default to 0.
        /// </summary>
        public string Company { get; set; }
        public long? SalerId { get; set; }
        public string AuditStatus { get; set; }
        public string IsSetFreight { get; set; }
        public string BegEndDate { get; set; }
        public string FormNO { get; set; }
        public string Keywords { get; set; }
        public string Token { get; set; }
        public int page { get; set; }
        public int limit { get; set; }
        public long? Id { get; set; }
        public string Number { get; set; }
        public string CustomerNumber { get; set; }
        public string CustomerName { get; set; }
        /// <summary>
        /// QTY is int? and Weight and Volume are decimal?, so null means not measured rather than
        /// zero.
        /// </summary>
        public int? QTY { get; set; }
        public decimal? Weight { get; set; }
        /// <summary>
        /// CombineNO and IsCombine are separate properties; IsCombine is int?, not a bool.
        /// </summary>
        public string CombineNO { get; set; }
        public long? CustomerId { get; set; }
        /// <summary>
        /// FCURRENCYID holds the currency id, and CurrencyName holds its text separately.
        /// </summary>
        public long? FCURRENCYID { get; set; }
        public string CurrencyName { get; set; }
        public string GoodsNatureName { get; set; }
        public string Status { get; set; }
        public decimal? Volume { get; set; }
        public string GoodsName { get; set; }
        /// <summary>
        /// The shipping method and shipping channel each appear as a separate id, number and name,
        /// and nothing here keeps those triples consistent.
        /// </summary>
        public string ShippingMethodNumber { get; set; }
        public string ShippingMethodName { get; set; }
        public long? ShippingMethodId { get; set; }
        public long? GoodsNatureId { get; set; }
        public int? IsCombine { get; set; }
        public string CreateDate { get; set; }
        public long? ShippingChannelId { get; set; }
        public string ShippingChannelNumber { get; set; }
        public string ShippingChannelName { get; set; }
        public string WriteOffStatus { get; set; }
        public decimal? WriteOffAmount { get; set; }
        /// <summary>
        /// Freight and CostFreight are separate decimals, and nothing in this class derives one
        /// from the other.
        /// </summary>
        public decimal? Freight { get; set; }
        public long? PrintFormatId { get; set; }
        public string PrintFormatName { get; set; }
        public string PortName { get; set; }
        public string ChannelSupplierName { get; set; }
        public string ChannelRemark { get; set; }
        public string ChannelSupplierRemark { get; set; }
        public string CompanyName { get; set; }
        public long? FeeId { get; set; }
        /// <summary>
        /// CustomerVolume, Volume and ChargeVolume are three separate volume values.
        /// </summary>
        public decimal? CustomerVolume { get; set; }
        public decimal? PreferentialAmount { get; set; }
        public string TrackNo { get; set; }
        public long? ChannelSupplierId { get; set; }
        public string Postcode { get; set; }
        public string Address { get; set; }
        public string Tel { get; set; }
        public string Marks { get; set; }
        public string Consignees { get; set; }
        public long? PortId { get; set; }
        public string SalerName { get; set; }
        public string LoadingDate { get; set; }
        public string InsideNO { get; set; }
        /// <summary>
        /// LoadingDate, PackedDate and DeliveryDate are strings, so ordering them compares text.
        /// </summary>
        public string PackedDate { get; set; }
        public string DeliveryDate { get; set; }
        public string BillRemarks { get; set; }
        public decimal? OtherTotalCost { get; set; }
        public string CustNumer { get; set; }
        /// <summary>
        /// TotalAmount is stored, not computed, so it does not update when Tax or the other fees
        /// change.
        /// </summary>
        public decimal? TotalAmount { get; set; }
        /// <summary>
        /// Tax, ExtrasAmount, DeliveryCharge, PackingCharge, SpecialOperationFee, PayCharge,
        /// UnitPrice and ChargeVolume each have a Sale-prefixed twin below. The two sets are
        /// independent values.
        /// </summary>
        public decimal? Tax { get; set; }
        public decimal? ExtrasAmount { get; set; }
        public decimal? DeliveryCharge { get; set; }
        public decimal? PackingCharge { get; set; }
        public decimal? SpecialOperationFee { get; set; }
        public decimal? PayCharge { get; set; }
        public string Remarks { get; set; }
        public string OrderRemarks { get; set; }
        public string SubmitStatus { get; set; }
        public decimal? UnitPrice { get; set; }
        public decimal? ChargeVolume { get; set; }
        public decimal? CostFreight { get; set; }
        /// <summary>
        /// The Sale-prefixed fields mirror the fee set above. TotalSaleAmount is likewise stored,
        /// not summed here.
        /// </summary>
        public decimal? TotalSaleAmount { get; set; }
        public decimal? SaleTax { get; set; }
        public decimal? SaleExtrasAmount { get; set; }
        public decimal? SaleDeliveryCharge { get; set; }
        public decimal? SalePackingCharge { get; set; }
        public decimal? SaleSpecialOperationFee { get; set; }
        public decimal? SalePayCharge { get; set; }
        public decimal? SaleUnitPrice { get; set; }
        public decimal? SaleChargeVolume { get; set; }
    }
}
