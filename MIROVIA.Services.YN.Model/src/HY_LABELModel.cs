/*
 * Holds one label row for a receiving bill: waybill number, marks, port, channel, recipient
 * contact, goods, country and volume.
 */
namespace MIROVIA.Services.YN.Model
{
    /// <summary>
    /// 收货单标签
    /// </summary>
    public class HY_LABELModel
    {
        /// <summary>
        /// Id, Qty and Volume are nullable, so a missing value stays null instead of becoming zero.
        /// </summary>
        public long? Id { get; set; }
        public string WayBillNumber { get; set; }
        public string Marks { get; set; }
        public string Mark { get; set; }
        public string Status { get; set; }
        public int? Qty { get; set; }
        public string PortName { get; set; }
        public string PortNumber { get; set; }
        public string ShippingChannelNumber { get; set; }
        public string ShippingChannelName { get; set; }
        /// <summary>
        /// StorageDate is held as a string, so nothing here parses it or enforces a format.
        /// </summary>
        public string StorageDate { get; set; }
        public string ShippingMarks { get; set; }
        public string ShippingMethodName { get; set; }
        public string ShipToContact { get; set; }
        public string ShipToAddress { get; set; }
        public string ShipToTel { get; set; }
        /// <summary>
        /// IsDefault is a string flag, not a bool; its allowed values are not set in this class.
        /// </summary>
        public string IsDefault { get; set; }
        public decimal? Volume { get; set; }
        public string GoodsName { get; set; }
        public string CountryCode { get; set; }
        public string ShortNumber { get; set; }
    }
}
