/*
 * Describes one coupon held by a customer. It combines the coupon's terms (amount, restriction,
 * limit, validity window, currency, company) with the holder, an optional waybill and a status
 * string. Every value-type field is nullable, so an unsupplied value reads as null rather than
 * zero.
 */
namespace MIROVIA.Services.YN.Model
{
    /// <summary>
    /// 客户优惠券明细（按状态查询；platform 为 "count" 时返回统计 SQL 片段）
    /// </summary>
    public class CustomerCouponDetailsModel
    {
        public long? CustomerId { get; set; }
        public long? CouponId { get; set; }
        public string CouponNumber { get; set; }
        public string CouponName { get; set; }
        public decimal? CouponAmount { get; set; }
        public string UseRestriction { get; set; }
        public decimal? LimitAmount { get; set; }
        public string ClaimantLimit { get; set; }
        public string UseTimeLimit { get; set; }
        public int? UsefulLife { get; set; }
        /// <summary>
        /// BegDate and EndDate are strings, so any date comparison depends on the text format the
        /// caller supplies.
        /// </summary>
        public string BegDate { get; set; }
        public string EndDate { get; set; }
        public long? CurrencyId { get; set; }
        public long? CompanyId { get; set; }
        public long? WaybillId { get; set; }
        public string Status { get; set; }
        public string platform { get; set; }
    }
}
