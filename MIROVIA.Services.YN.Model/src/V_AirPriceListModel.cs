/*
 * Serves as both the filter and the result row for air price lists. Customer, salesperson, scheme
 * and Keywords act as inputs, next to the channel, charging, currency and status columns.
 */
namespace MIROVIA.Services.YN.Model
{
    /// <summary>
    /// 空运价目表视图（查询条件与结果）
    /// </summary>
    public class V_AirPriceListModel
    {
        /// <summary>
        /// No property here carries a Field attribute, unlike the cost list model.
        /// </summary>
        public long? Id { get; set; }
        public long? CustomerId { get; set; }
        public long? SalerId { get; set; }
        public long? SchemeId { get; set; }
        /// <summary>
        /// Keywords is a search input, not a price list column.
        /// </summary>
        public string Keywords { get; set; }
        public long? ShippingChannelId { get; set; }
        public string ShippingChannelName { get; set; }
        public string ShippingMethodName { get; set; }
        public string ChargingMode { get; set; }
        /// <summary>
        /// FreeWeight and CalRadio are nullable decimals, so null means unset rather than zero.
        /// </summary>
        public decimal? FreeWeight { get; set; }
        public decimal? CalRadio { get; set; }
        public string Name { get; set; }
        public string Remarks { get; set; }
        public string ForbidStatus { get; set; }
        public string CreateDate { get; set; }
        public string ModifyDate { get; set; }
        public long? CurrencyId { get; set; }
        public string CurrencyName { get; set; }
        public string Sysmbol { get; set; }
        /// <summary>
        /// FSHIPPINGMETHODID is separate from ShippingChannelId, and nothing here links the two.
        /// </summary>
        public long? FSHIPPINGMETHODID { get; set; }
    }
}
