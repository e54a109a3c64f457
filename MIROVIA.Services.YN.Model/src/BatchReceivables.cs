/*
 * Bundles a list of receivable records with a single audit status for batch handling of
 * receivables.
 */
using System.Collections.Generic;

namespace MIROVIA.Services.YN.Model
{
    /// <summary>
    /// 批量管理应收
    /// </summary>
    public class BatchReceivables
    {
        public string Token { get; set; }
        public string AuditStatus { get; set; }
        public List<ReceivableInfoModel> Receivables { get; set; }
    }
}
