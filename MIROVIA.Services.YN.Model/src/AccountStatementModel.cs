/*
 * Export payload grouping a token, a date range string, a company name and the waybill rows to
 * print.
 */
using System.Collections.Generic;

namespace MIROVIA.Services.YN.Model
{
    /// <summary>
    /// 对账单（导出用）
    /// </summary>
    public class AccountStatementModel
    {
        public string Token { get; set; }
        public string BegEndDate { get; set; }
        public string CompanyName { get; set; }
        public List<V_WayBillModel> v_WayBillModels { get; set; }
    }
}
