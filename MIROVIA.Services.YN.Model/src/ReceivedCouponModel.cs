/*
 * Describes one received-coupon record, with its dates held as strings and Id as the key.
 */
namespace MIROVIA.Services.YN.Model
{
    /// <summary>
    /// 优惠券领取记录查询
    /// </summary>
    public class ReceivedCouponModel
    {
        public string CreateDate { get; set; }
        /// <summary>
        /// Id is the only property in this class marked Field(PKField = true).
        /// </summary>
        [Field(PKField = true)]
        public long? Id { get; set; }
        public long? CouponId { get; set; }
        public long? CustomerId { get; set; }
        public string CustomerNumber { get; set; }
        /// <summary>
        /// IsUsed is a long? while IsDisable is an int?, so readers must not assume one type for
        /// both flags.
        /// </summary>
        public long? IsUsed { get; set; }
        public string EndDate { get; set; }
        public int? IsDisable { get; set; }
        public string DisableDate { get; set; }
    }
}
