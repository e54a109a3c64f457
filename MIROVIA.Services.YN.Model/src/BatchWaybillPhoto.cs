/*
 * Requests batch sign-for of waybills with their ids, a sign-for date kept as a string, and
 * remarks.
 */
using System.Collections.Generic;

namespace MIROVIA.Services.YN.Model
{
    /// <summary>
    /// 收货单批量签收
    /// </summary>
    public class BatchWaybillPhoto
    {
        public string Token { get; set; }
        public List<long> WaybillIds { get; set; }
        public string SignForDate { get; set; }
        public string Remarks { get; set; }
    }
}
