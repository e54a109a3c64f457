/*
 * Print data for one small label: waybill and marks, customer, port, full recipient address,
 * weight, volume, quantity, status and remarks.
 */
namespace MIROVIA.Services.YN.Model
{
    /// <summary>
    /// 拼团小标签打印数据
    /// </summary>
    public class HySmallLABELModel
    {
        public string WayBillNumber { get; set; }
        public string ShippingMarks { get; set; }
        public string CustomerName { get; set; }
        public string CustomerNumber { get; set; }
        public string PortName { get; set; }
        public string ShipToContact { get; set; }
        public string ShipToTel { get; set; }
        public string ShipToAddress { get; set; }
        public string ShipToCity { get; set; }
        public string ShipToState { get; set; }
        public string ShipToPostCode { get; set; }
        /// <summary>
        /// Weight, Volume and Qty are nullable, so a label can be filled even when these figures
        /// are absent.
        /// </summary>
        public decimal? Weight { get; set; }
        public decimal? Volume { get; set; }
        public int? Qty { get; set; }
        public string Status { get; set; }
        public string Remarks { get; set; }
    }
}
