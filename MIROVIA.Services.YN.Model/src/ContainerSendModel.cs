/*
 * Heads a container delivery list with container numbers, loading, arrival, expected delivery and
 * creation dates as text, and remarks. It also holds the container's waybills as SendWaybillModel
 * rows.
 */
using System.Collections.Generic;

namespace MIROVIA.Services.YN.Model
{
    /// <summary>
    /// 柜子派送 / 清单表头（含该柜的收货单）
    /// </summary>
    public class ContainerSendModel
    {
        public string InsideNO { get; set; }
        public string ExternalNO { get; set; }
        public string TitleNO { get; set; }
        public string LoadingDate { get; set; }
        public string EstimatedArrivalDate { get; set; }
        public string ExpectedDeliveryDate { get; set; }
        public string CreateDate { get; set; }
        public string Remarks { get; set; }
        /// <summary>
        /// The waybill list stays null unless the filler sets it.
        /// </summary>
        public List<SendWaybillModel> SendWayBillCollection { get; set; }
    }
}
