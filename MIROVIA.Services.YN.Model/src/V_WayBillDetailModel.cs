/*
 * Bundles three detail lists for one waybill: volumes, express entries and containers.
 */
using System.Collections.Generic;

namespace MIROVIA.Services.YN.Model
{
    /// <summary>
    /// 收货单明细（体积、快递、装柜）
    /// </summary>
    public class V_WayBillDetailModel
    {
        /// <summary>
        /// Each list is null until assigned, so readers must check before iterating.
        /// </summary>
        public List<WayBillVolumeModel> VolumeCollection { get; set; }
        public List<WayBillExpressModel> ExpressCollection { get; set; }
        public List<WayBillContainerModel> ContainerCollection { get; set; }
    }
}
