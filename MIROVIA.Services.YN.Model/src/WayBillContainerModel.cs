/*
 * Summary row for one container: QTY, Volume and Weight are nullable totals and the three dates
 * are strings, so a missing figure arrives as null rather than zero.
 */
namespace MIROVIA.Services.YN.Model
{
    /// <summary>
    /// 收货单所在柜子（收货单明细中的装柜汇总）
    /// </summary>
    public class WayBillContainerModel
    {
        public long? WayBillId { get; set; }
        public string ExternalNO { get; set; }
        public string TitleNO { get; set; }
        public string InsideNO { get; set; }
        public string EstimatedArrivalDate { get; set; }
        public string ExpectedDeliveryDate { get; set; }
        public string LoadingDate { get; set; }
        public int? QTY { get; set; }
        public decimal? Volume { get; set; }
        public decimal? Weight { get; set; }
    }
}
