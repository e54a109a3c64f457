/*
 * Applies one address to many waybills: every id in the list pairs with the single WayBillModel
 * carried alongside.
 */
using System.Collections.Generic;

namespace MIROVIA.Services.YN.Model
{
    /// <summary>
    /// 批量修改收货单地址
    /// </summary>
    public class BatchWaybillAddress
    {
        public string Token { get; set; }
        public List<long> WaybillIds { get; set; }
        public WayBillModel WayBills { get; set; }
    }
}
