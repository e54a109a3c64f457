/*
 * One row of the delivery list. QTY, Weight and Volume are nullable, so a missing figure stays
 * empty instead of becoming 0. PaymentStatus and IsCabinet are text, not bool, so whatever wording
 * the source gives is kept.
 */
namespace MIROVIA.Services.YN.Model
{
    /// <summary>
    /// 合并单号下的收货单明细（派送清单导出）
    /// </summary>
    public class xbWayBillDetailModel
    {
        public string TrackNo { get; set; }
        public string Account { get; set; }
        public string ShipAddress { get; set; }
        public string ShipToPostCode { get; set; }
        public string ShipToContact { get; set; }
        public string ShipToTel { get; set; }
        public int? QTY { get; set; }
        public decimal? Weight { get; set; }
        public string PaymentStatus { get; set; }
        public string IsCabinet { get; set; }
        public string GoodsName { get; set; }
        public string Remarks { get; set; }
        public decimal? Volume { get; set; }
        public string Number { get; set; }
    }
}
