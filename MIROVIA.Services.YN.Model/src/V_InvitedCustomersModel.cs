/*
 * Invited-customer query input with a keyword, token and customer columns.
 */
namespace MIROVIA.Services.YN.Model
{
    /// <summary>
    /// 邀请客户视图（查询条件）
    /// </summary>
    public class V_InvitedCustomersModel
    {
        public string Keywords { get; set; }
        public string Token { get; set; }
        /// <summary>
        /// Id is the only property in this class marked Field(PKField = true).
        /// </summary>
        [Field(PKField = true)]
        public long? Id { get; set; }
        public long? CustomerId { get; set; }
        public string CustomerName { get; set; }
        public string CustomerNumber { get; set; }
        public string CreateDate { get; set; }
        public string FImageUrl { get; set; }
    }
}
