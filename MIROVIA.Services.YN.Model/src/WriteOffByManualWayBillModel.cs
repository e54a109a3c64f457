/*
 * One waybill line of a manual write-off; every value is nullable, so unset ones read null, not
 * zero.
 */
namespace MIROVIA.Services.YN.Model
{
    /// <summary>
    /// 手工核销的收货单行
    /// </summary>
    public class WriteOffByManualWayBillModel
    {
        public long? WayBillId { get; set; }
        public long? CouponId { get; set; }
        public decimal? Coupon { get; set; }
        public decimal? WriteOffAmount { get; set; }
    }
}
