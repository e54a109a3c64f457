/*
 * Carries the filter and paging values for querying group-buy waybills, plus descriptive fields
 * such as country, channel, contact and address. The class has no logic, so each property stays
 * null, or 0 for the ints, until the caller or a binder sets it.
 */
namespace MIROVIA.Services.YN.Model
{
    /// <summary>
    /// 拼团收货单查询条件
    /// </summary>
    public class V_WayBillModelGroup
    {
        public long? CustomerId { get; set; }
        public string City { get; set; }
        /// <summary>
        /// EndDate and CreateDate are plain strings, so nothing here parses a date or checks its
        /// format.
        /// </summary>
        public string EndDate { get; set; }
        public string GoodsNatureIds { get; set; }
        public string FormNO { get; set; }
        public string Keywords { get; set; }
        public string Token { get; set; }
        /// <summary>
        /// page and limit are non-nullable ints, so when a request omits them they read 0 rather
        /// than null, unlike the nullable ids beside them.
        /// </summary>
        public int page { get; set; }
        public int limit { get; set; }
        public long? Id { get; set; }
        public long? PortId { get; set; }
        public string CountryName { get; set; }
        public string CountryNumber { get; set; }
        public string KOLName { get; set; }
        public long? ShippingChannelId { get; set; }
        public string ShippingChannelName { get; set; }
        public string Name { get; set; }
        public string LineFeature { get; set; }
        public string TimeLiness { get; set; }
        public string State { get; set; }
        public string Area { get; set; }
        public string PostCode { get; set; }
        public string Tel { get; set; }
        public string Contact { get; set; }
        public string Addr { get; set; }
        public string CreateDate { get; set; }
        public string CountryNameEn { get; set; }
        public string Address { get; set; }
        public string Phone { get; set; }
        public long? CountryId { get; set; }
    }
}
