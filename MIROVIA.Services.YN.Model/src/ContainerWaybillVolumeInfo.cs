/*
 * Flattens one container packing-list row by joining the container numbers and loading date with a
 * single waybill detail line. That line brings its number, customer number, marks, storage date
 * and goods names, plus counts, dimensions, volume, weight, unit price, full-volume flag, picture
 * and remarks.
 */
namespace MIROVIA.Services.YN.Model
{
    /// <summary>
    /// 装柜清单行（柜子 + 收货单明细）
    /// </summary>
    public class ContainerWaybillVolumeInfo
    {
        public string InsideNO { get; set; }
        public string ExternalNO { get; set; }
        public string TitleNO { get; set; }
        public string LoadingDate { get; set; }
        public long? WayBillId { get; set; }
        public string Number { get; set; }
        public string CustomerNumber { get; set; }
        public string Marks { get; set; }
        public string StorageDate { get; set; }
        public string GoodsName { get; set; }
        public string GoodsEnName { get; set; }
        /// <summary>
        /// PCS and QTY are separate counts, and neither is derived from the other here.
        /// </summary>
        public int? PCS { get; set; }
        public int? QTY { get; set; }
        public decimal? Length { get; set; }
        public decimal? Width { get; set; }
        public decimal? Height { get; set; }
        /// <summary>
        /// Volume is stored as given and is independent of Length, Width and Height in this class.
        /// </summary>
        public decimal? Volume { get; set; }
        public decimal? Weight { get; set; }
        public decimal? UnitPrice { get; set; }
        public string IsFullVolume { get; set; }
        public string Picture { get; set; }
        public string Remarks { get; set; }
    }
}
