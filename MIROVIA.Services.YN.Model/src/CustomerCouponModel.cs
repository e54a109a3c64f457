/*
 * Links a coupon to a customer with a validity window and a disable flag. The dates and the flag
 * are plain strings.
 */
namespace MIROVIA.Services.YN.Model
{
    /// <summary>
    /// 客户优惠券（T_BD_CUSTOMER_COUPON）
    /// </summary>
    public class CustomerCouponModel
    {
        public long? CouponId { get; set; }
        public long? CustomerId { get; set; }
        public string BegDate { get; set; }
        public string EndDate { get; set; }
        public string IsDisable { get; set; }
        public long? CreaterId { get; set; }
    }
}
