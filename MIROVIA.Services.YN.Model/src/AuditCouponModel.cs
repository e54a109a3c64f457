/*
 * Carries coupon ids plus one AuditStatus for all of them; AuditStatus is a non-nullable int, so
 * it defaults to 0 when omitted.
 */
using System.Collections.Generic;

namespace MIROVIA.Services.YN.Model
{
    /// <summary>
    /// 优惠券审核（发放 / 取消发放）
    /// </summary>
    public class AuditCouponModel
    {
        public List<long> IdCollection { get; set; }
        public int AuditStatus { get; set; }
    }
}
