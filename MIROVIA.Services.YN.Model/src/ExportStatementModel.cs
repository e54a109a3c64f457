/*
 * Wraps a list of statement rows for export. The list is null until assigned.
 */
using System.Collections.Generic;

namespace MIROVIA.Services.YN.Model
{
    /// <summary>
    /// 导出商业发票（对账单）
    /// </summary>
    public class ExportStatementModel
    {
        public List<ExportStatementItemModel> statementItemItemModel { get; set; }
    }
}
