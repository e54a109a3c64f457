/*
 * Serves two batch actions on waybills: declaration entries for a list of waybill ids, or a shelf
 * number to place them on.
 */
using System.Collections.Generic;

namespace MIROVIA.Services.YN.Model
{
    /// <summary>
    /// 批量收货单申报（发票）信息 / 批量上架
    /// </summary>
    public class BatchWaybillDeclare
    {
        public string Token { get; set; }
        public List<long> lstWayBillId { get; set; }
        public List<WayBillDeclareModel> DeclareCollection { get; set; }
        public string ShelfNO { get; set; }
    }
}
