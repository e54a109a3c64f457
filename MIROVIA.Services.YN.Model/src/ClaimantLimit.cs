/*
 * Holds the claimant-limit text that a coupon's ClaimantLimit string can carry when the coupon is
 * restricted to named customers.
 */
namespace MIROVIA.Services.YN.Model
{
    /// <summary>
    /// 优惠券领取限制（T_BD_COUPONINFO.FCLAIMANTLIMIT，另有 Unlimited、Newcustomer）
    /// </summary>
    public class ClaimantLimit
    {
        public const string CustomerSpecified = "CustomerSpecified";
    }
}
