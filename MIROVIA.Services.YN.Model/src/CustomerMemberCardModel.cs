/*
 * Carries the customer, member card and creator ids for giving a card to a customer, plus a token.
 */
namespace MIROVIA.Services.YN.Model
{
    /// <summary>
    /// 客户会员卡（赠送）
    /// </summary>
    public class CustomerMemberCardModel
    {
        public string Token { get; set; }
        public long? CustomerId { get; set; }
        public long? MemberCardId { get; set; }
        public long? CreaterId { get; set; }
    }
}
