/*
 * Maps a coupon with name, numbers, coupon and limit amounts, claimant limit, use-time limit,
 * useful life and begin/end dates. It also carries target customers, audit status, creator,
 * received and used counts, and search inputs.
 */
namespace MIROVIA.Services.YN.Model
{
    /// <summary>
    /// 优惠券（T_BD_CouponINFO / V_BD_CouponINFO）
    /// </summary>
    public class CouponInfoModel
    {
        [Field(PKField = true)]
        public long? Id { get; set; }
        public string Name { get; set; }
        public string Number { get; set; }
        public string InitialNumber { get; set; }
        public decimal? CouponAmount { get; set; }
        public decimal? LimitAmount { get; set; }
        /// <summary>
        /// ClaimantLimit holds texts such as ClaimantLimit.CustomerSpecified, while CustomerIds
        /// packs several customers into one string.
        /// </summary>
        public string ClaimantLimit { get; set; }
        public string UseTimeLimit { get; set; }
        public int? UsefulLife { get; set; }
        public string BegDate { get; set; }
        public string EndDate { get; set; }
        public long? CustomerId { get; set; }
        public string CustomerIds { get; set; }
        /// <summary>
        /// AuditStatus is a nullable int here, unlike the string AuditStatus in BatchReceivables.
        /// </summary>
        public int? AuditStatus { get; set; }
        public long? CreaterId { get; set; }
        public int? ReceivedCount { get; set; }
        public int? UsedCount { get; set; }
        public string Keywords { get; set; }
        public string BegEndDate { get; set; }
    }
}
