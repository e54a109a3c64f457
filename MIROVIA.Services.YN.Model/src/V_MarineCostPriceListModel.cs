/*
 * Describes a marine cost price list row with channel, supplier and status columns.
 */
namespace MIROVIA.Services.YN.Model
{
    /// <summary>
    /// 海运成本价目表视图（V_BD_MarineCostPriceList）
    /// </summary>
    public class V_MarineCostPriceListModel
    {
        /// <summary>
        /// Id is the only property in this class marked Field(PKField = true).
        /// </summary>
        [Field(PKField = true)]
        public long? Id { get; set; }
        public long? ChannelId { get; set; }
        public string ChannelNumber { get; set; }
        public string ChannelName { get; set; }
        /// <summary>
        /// Supplier name and number are both strings and are not checked against each other.
        /// </summary>
        public string SupplierName { get; set; }
        public string SupplierNumber { get; set; }
        public string ForbidStatus { get; set; }
        public string CreateDate { get; set; }
        public string ModifyDate { get; set; }
        public string Remarks { get; set; }
    }
}
