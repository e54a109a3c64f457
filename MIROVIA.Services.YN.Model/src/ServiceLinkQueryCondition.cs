/*
 * Holds a list of business type strings as a query condition.
 */
using System.Collections.Generic;

namespace MIROVIA.Services.YN.Model
{
    /// <summary>
    /// 业务链接查询条件
    /// </summary>
    public class ServiceLinkQueryCondition
    {
        /// <summary>
        /// Null unless set, and an empty list is a different value from null.
        /// </summary>
        public List<string> BizTypes { get; set; }
    }
}
