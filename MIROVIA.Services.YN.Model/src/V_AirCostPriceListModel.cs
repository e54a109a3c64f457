/*
 * Describes an air cost price list row with channel, charging, supplier and status columns.
 */
namespace MIROVIA.Services.YN.Model
{
    /// <summary>
    /// 空运成本价目表视图（V_BD_AirCostPriceList）
    /// </summary>
    public class V_AirCostPriceListModel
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
        /// ChargingMode is text, and CalRadio and FreeWeight are nullable decimals. This class
        /// performs no charge calculation with them.
        /// </summary>
        public string ChargingMode { get; set; }
        public decimal? CalRadio { get; set; }
        public decimal? FreeWeight { get; set; }
        public string SupplierName { get; set; }
        public string SupplierNumber { get; set; }
        public string ForbidStatus { get; set; }
        public string CreateDate { get; set; }
        public string ModifyDate { get; set; }
        public string Remarks { get; set; }
    }
}
