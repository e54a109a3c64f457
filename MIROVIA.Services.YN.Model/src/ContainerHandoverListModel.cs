/*
 * Describes one row of a container handover list. It is a waybill detail line with marks,
 * customer, sequence, goods names, dimensions, volume, weight, two counts, a full-volume flag,
 * remarks, a picture and a creation date.
 */
namespace MIROVIA.Services.YN.Model
{
    /// <summary>
    /// 柜子交接清单行（收货单明细）
    /// </summary>
    public class ContainerHandoverListModel
    {
        public long? Id { get; set; }
        public long? WayBillId { get; set; }
        public string Marks { get; set; }
        public string CustomerName { get; set; }
        public long? Seq { get; set; }
        public string GoodsName { get; set; }
        public string GoodsEnName { get; set; }
        public decimal? Length { get; set; }
        public decimal? Width { get; set; }
        public decimal? Height { get; set; }
        /// <summary>
        /// Volume is a stored value and is not computed here from Length, Width and Height, so the
        /// two can differ.
        /// </summary>
        public decimal? Volume { get; set; }
        public decimal? Weight { get; set; }
        public int? QTY { get; set; }
        public int? PCS { get; set; }
        /// <summary>
        /// IsFullVolume is text rather than bool, so its values are whatever the source writes.
        /// </summary>
        public string IsFullVolume { get; set; }
        public string Remarks { get; set; }
        public string Picture { get; set; }
        public string CreateDate { get; set; }
    }
}
