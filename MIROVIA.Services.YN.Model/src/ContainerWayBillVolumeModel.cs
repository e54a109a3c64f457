/*
 * Holds one loaded piece line under a delivery note. It has goods, dimensions, volume, weight and
 * count, the owning waybill's totals, unit price, chargeable volume, billing method and remarks.
 */
namespace MIROVIA.Services.YN.Model
{
    /// <summary>
    /// 派送单下的装柜件毛体明细（T 开头为所属收货单合计）
    /// </summary>
    public class ContainerWayBillVolumeModel
    {
        public long? WayBillId { get; set; }
        public string GoodsName { get; set; }
        public decimal? Length { get; set; }
        public decimal? Width { get; set; }
        public decimal? Height { get; set; }
        public decimal? Volume { get; set; }
        public decimal? Weight { get; set; }
        public int? QTY { get; set; }
        /// <summary>
        /// The T fields repeat the whole waybill's totals on every line. For example, three lines
        /// of one waybill each showing TQTY 10 add to 30, not 10, so sum only one line per waybill.
        /// </summary>
        public int? TQTY { get; set; }
        public decimal? TVolume { get; set; }
        public decimal? TWeight { get; set; }
        public decimal? UnitPrice { get; set; }
        public decimal? ChargeVolume { get; set; }
        public string BillingMethod { get; set; }
        public string Remarks { get; set; }
    }
}
