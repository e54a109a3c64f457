/*
 * Wraps the list of coupon ids to delete in one request.
 */
using System.Collections.Generic;

namespace MIROVIA.Services.YN.Model
{
    /// <summary>
    /// 批量删除优惠券
    /// </summary>
    public class BatchCouponInfoModel
    {
        public List<long> CouponIds { get; set; }
    }
}
