/*
 * Links a statement, by id and number, to an account id string, with a token.
 */
namespace MIROVIA.Services.YN.Model
{
    /// <summary>
    /// 对账单银行账户
    /// </summary>
    public class StatementAccount
    {
        public string Token { get; set; }
        /// <summary>
        /// StatementId is a non-nullable long, so an unset value reads as 0, not null.
        /// </summary>
        public long StatementId { get; set; }
        public string StatementNumber { get; set; }
        public string AccountIds { get; set; }
    }
}
