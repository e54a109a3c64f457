/*
 * Holds a request to build a statement from selected receivables, with an account period, a bank
 * account and receivable rows grouped per customer.
 */
using System.Collections.Generic;

namespace MIROVIA.Services.YN.Model
{
    /// <summary>
    /// 生成对账单（所选应收、账期、银行账户，按客户分组的应收）
    /// </summary>
    public class BatchReceivable
    {
        public string Token { get; set; }
        /// <summary>
        /// The receivable ids arrive as one string rather than a list, so whoever reads this must
        /// split them.
        /// </summary>
        public string ReceivableIds { get; set; }
        public string AccountPeriod { get; set; }
        public string BankAccount { get; set; }
        public List<WaybillReceivableModel> CustomerStatementInfo { get; set; }
    }
}
