/*
 * Describes one delivery note that summarises the container's waybills under a mark, address and
 * recipient. It carries the customer, ship-to details, container and job numbers, dates, port,
 * method and goods names, and the express number. It also has charges with a total, a write-off
 * status and the issuing company's details. The underlying waybills and volume lines are attached.
 */
using System.Collections.Generic;

namespace MIROVIA.Services.YN.Model
{
    /// <summary>
    /// 派送单（按唛头、收货地址、收件人汇总的柜内收货单）
    /// </summary>
    public class ContainerSendWayBillModel
    {
        public long? Id { get; set; }
        public long? CustomerId { get; set; }
        public string CustomerName { get; set; }
        public string Marks { get; set; }
        public string ShipAddress { get; set; }
        public string ShipToTel { get; set; }
        public string Postcode { get; set; }
        public string ShipToContact { get; set; }
        public string ShipToState { get; set; }
        public string InsideNO { get; set; }
        public string ExternalNO { get; set; }
        public string JobNo { get; set; }
        public string LoadingDate { get; set; }
        public string EstimatedArrivalDate { get; set; }
        /// <summary>
        /// SerialNumber is a nullable decimal rather than an integer.
        /// </summary>
        public decimal? SerialNumber { get; set; }
        public string PortNumber { get; set; }
        public string ShippingMethodName { get; set; }
        public string GoodsNatureName { get; set; }
        public string GoodsName { get; set; }
        public string ExpressNo { get; set; }
        public string PsRemarks { get; set; }
        public int? QTY { get; set; }
        public decimal? Volume { get; set; }
        public decimal? Weight { get; set; }
        /// <summary>
        /// The charge parts sit beside TotalAmount; nothing in this class computes the total, so
        /// the filler must keep them consistent.
        /// </summary>
        public decimal? Freight { get; set; }
        public decimal? Tax { get; set; }
        public decimal? CustomsClearanceFee { get; set; }
        public decimal? OtherTotalCost { get; set; }
        public decimal? TotalAmount { get; set; }
        public string WriteOffStatus { get; set; }
        public long? CompanyId { get; set; }
        public string CompanyName { get; set; }
        public string CompanyLogo { get; set; }
        public string CompanyAddr { get; set; }
        public string CompanyTel { get; set; }
        /// <summary>
        /// IsShow is text, not bool.
        /// </summary>
        public string IsShow { get; set; }
        /// <summary>
        /// The waybill and volume lists are separate; each ContainerWayBillVolumeModel points back
        /// to its waybill through WayBillId.
        /// </summary>
        public List<WayBillModel> WayBillCollection { get; set; }
        public List<ContainerWayBillVolumeModel> WayBillVolumeCollection { get; set; }
    }
}
