/*
 * Describes a member card held by a customer, with its discount, price, validity dates, status and
 * creation date.
 */
namespace MIROVIA.Services.YN.Model
{
    /// <summary>
    /// 客户会员卡查询（按客户）
    /// </summary>
    public class CustomerMemberCardDetailsModel
    {
        public string Token { get; set; }
        public long? CustomerId { get; set; }
            /// <summary>
            /// This Id carries no Field attribute, so nothing on this class marks a primary key.
            /// </summary>
            public long? Id { get; set; }
        public long? MemberCardId { get; set; }
        public string MemberCardName { get; set; }
        public decimal? Discount { get; set; }
        public decimal? Price { get; set; }
        public string BegDate { get; set; }
        public string EndDate { get; set; }
        public string Status { get; set; }
        public string CreateDate { get; set; }
    }
}
