/*
 * A batch request on mark areas: a token and the list of record Ids to act on.
 */
using System.Collections.Generic;

namespace MIROVIA.Services.YN.Model
{
    /// <summary>
    /// 唛头区域批量操作条件
    /// </summary>
    public class MarkAreaQueryCondition
    {
        public string Token { get; set; }
        public List<long> Ids { get; set; }
    }
}
