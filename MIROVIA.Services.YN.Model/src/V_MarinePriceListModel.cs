/*
 * Marine price list query input and row: keyword, shipping method and channel, name, currency and
 * status.
 */
namespace MIROVIA.Services.YN.Model
{
    /// <summary>
    /// 海运价目表视图（查询条件）
    /// </summary>
    public class V_MarinePriceListModel
    {
        /// <summary>
        /// Keywords is a search input, not a price list column.
        /// </summary>
        public string Keywords { get; set; }
        /// <summary>
        /// No property here carries a Field attribute.
        /// </summary>
        public long? Id { get; set; }
        public long? ShippingMethodId { get; set; }
        public string ShippingMethodName { get; set; }
        public string Remarks { get; set; }
        public string ForbidStatus { get; set; }
        public string CreateDate { get; set; }
        public string ModifyDate { get; set; }
        public string ShippingChannelName { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// CurrencyId, CurrencyName and Sysmbol describe the currency in three separate properties.
        /// </summary>
        public long? CurrencyId { get; set; }
        public string CurrencyName { get; set; }
        public string Sysmbol { get; set; }
    }
}
