/*
 * Holds the customer coupon status labels as Chinese string constants, compared by exact string
 * value.
 */
namespace MIROVIA.Services.YN.Model
{
    /// <summary>
    /// 客户优惠券状态
    /// </summary>
    public class CouponStatus
    {
        public const string CanReceive = "可领取";
        public const string Usable = "可使用";
        public const string Used = "已使用";
        public const string Expired = "已过期";
    }
}
