/*
 * Carries waybill ids as strings rather than longs, along with a form number and a sort field
 * name, for batch operations on waybills.
 */
using System.Collections.Generic;

namespace MIROVIA.Services.YN.Model
{
    /// <summary>
    /// 按收货单 Id 批量操作
    /// </summary>
    public class BatchWaybillModel
    {
        public string Token { get; set; }
        public List<string> WaybillIds { get; set; }
        public string FormNO { get; set; }
        public string SortField { get; set; }
    }
}
