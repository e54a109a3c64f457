/*
 * A batch request on mark-customer links: a token and the Ids to act on.
 */
using System.Collections.Generic;

namespace MIROVIA.Services.YN.Model
{
    /// <summary>
    /// 唛头关联客户批量操作条件
    /// </summary>
    public class MarkCustomerQueryCondition
    {
        public string Token { get; set; }
        public List<long> Ids { get; set; }
    }
}
