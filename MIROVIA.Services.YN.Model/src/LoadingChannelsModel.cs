/*
 * A loading channel record that also serves as a query. Token and Keywords travel with the stock,
 * shipping channel and company links, the status flags and the audit fields.
 */
namespace MIROVIA.Services.YN.Model
{
    /// <summary>
    /// 配载渠道
    /// </summary>
    public class LoadingChannelsModel
    {
        public string Token { get; set; }
        public string Keywords { get; set; }
        /// <summary>
        /// Id is marked as the key field through the Field attribute with PKField set to true.
        /// </summary>
        [Field(PKField = true)]
        public long? Id { get; set; }
        public string Number { get; set; }
        public string Name { get; set; }
        public string EName { get; set; }
        public int? Seq { get; set; }
        public long? StockId { get; set; }
        public string StockName { get; set; }
        public long? ShippingChannelId { get; set; }
        public string ShippingChannelName { get; set; }
        public string ShippingChannelNumber { get; set; }
        public long? CompanyId { get; set; }
        public string CompanyName { get; set; }
        public string NCompany { get; set; }
        public string NCompanyName { get; set; }
        /// <summary>
        /// ForbidStatus and IsViewChannel are strings, not bools, so their allowed values are not
        /// fixed by this class.
        /// </summary>
        public string ForbidStatus { get; set; }
        public string IsViewChannel { get; set; }
        public long? CreaterId { get; set; }
        /// <summary>
        /// CreateDate and ModifyDate are strings, so no date parsing or format is enforced here.
        /// </summary>
        public string CreateDate { get; set; }
        public long? ModifierId { get; set; }
        public string ModifyDate { get; set; }
    }
}
