/*
 * A customer id and a list of waybill lines; the list stays null until set.
 */
using System.Collections.Generic;

namespace MIROVIA.Services.YN.Model
{
    /// <summary>
    /// 手工核销（收货单使用优惠券）
    /// </summary>
    public class WriteOffByManualModel
    {
        public long? CustomerId { get; set; }
        public List<WriteOffByManualWayBillModel> WayBillCollection { get; set; }
    }
}
