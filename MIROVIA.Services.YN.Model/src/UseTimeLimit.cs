/*
 * Two string constants whose values equal their own names.
 */
namespace MIROVIA.Services.YN.Model
{
    /// <summary>
    /// 优惠券使用时间限制（T_BD_COUPONINFO.FUSETIMELIMIT）
    /// </summary>
    public class UseTimeLimit
    {
        /// <summary>
        /// These are const, so callers compile the text into their own code.
        /// </summary>
        public const string ActivitiesCoupon = "ActivitiesCoupon";
        public const string UsefulLife = "UsefulLife";
    }
}
