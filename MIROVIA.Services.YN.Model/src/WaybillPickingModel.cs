/*
 * Gathers what a picking label shows for one waybill: customer, company, port, channel, saler,
 * group and marks, with the waybill's parcels in ExpressCollection.
 */
using System.Collections.Generic;

namespace MIROVIA.Services.YN.Model
{
    /// <summary>
    /// 收货单拣货单（拣货标签导出）
    /// </summary>
    public class WaybillPickingModel
    {
        public long? Id { get; set; }
        public string Number { get; set; }
        public long? CustomerId { get; set; }
        public string CustomerNumber { get; set; }
        public string CompanyName { get; set; }
        public string Marks { get; set; }
        public string PortName { get; set; }
        public string Postcode { get; set; }
        public string ShippingChannelName { get; set; }
        public string SalerName { get; set; }
        /// <summary>
        /// GroupId is a string here, while WayBillExpressModel.GroupId is long?, so moving a value
        /// between them needs a conversion.
        /// </summary>
        public string GroupId { get; set; }
        public string GroupName { get; set; }
        public string GroupNumber { get; set; }
        public string CreateDate { get; set; }
        public string Remarks { get; set; }
        /// <summary>
        /// Starts as an empty list, so items can be added without a null check unless someone
        /// assigns null.
        /// </summary>
        public List<WayBillExpressModel> ExpressCollection { get; set; } = new List<WayBillExpressModel>();
        public string CustomerName { get; set; }
        public long? PortId { get; set; }
        public decimal? Weight { get; set; }
        public string WaybillRemarks { get; set; }
    }
}
