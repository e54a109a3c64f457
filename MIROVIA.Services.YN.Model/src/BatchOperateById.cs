/*
 * Carries one batch request over many records: a list of numeric ids, a status text to apply and
 * an integer print flag.
 */
using System.Collections.Generic;

namespace MIROVIA.Services.YN.Model
{
    /// <summary>
    /// 按 Id 批量操作
    /// </summary>
    public class BatchOperateById
    {
        public string Token { get; set; }
        public List<long> IdCollection { get; set; }
        public string Status { get; set; }
        public int IsPrintExpress { get; set; }
    }
}
