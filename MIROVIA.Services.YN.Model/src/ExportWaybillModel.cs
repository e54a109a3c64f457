/*
 * Carries one waybill line for a container export: identifiers, goods name, nullable dimensions,
 * quantity, volume and total weight, plus the loading date and remarks.
 */
namespace MIROVIA.Services.YN.Model
{
    /// <summary>
    /// 导出柜子运单数据
    /// </summary>
    public class ExportWaybillModel
    {
        public string InsideNO { get; set; }
        public string Marks { get; set; }
        public string TrackNo { get; set; }
        public string Number { get; set; }
        public string ExpressNos { get; set; }
        public string GoodsName { get; set; }
        public decimal? Weight { get; set; }
        public decimal? Length { get; set; }
        public decimal? Width { get; set; }
        public decimal? Height { get; set; }
        public int? QTY { get; set; }
        public decimal? Volume { get; set; }
        /// <summary>
        /// Volume and TotleWeight are set independently of the dimensions, weight and quantity, so
        /// nothing here recomputes or checks them against each other.
        /// </summary>
        public decimal? TotleWeight { get; set; }
        public string LoadingDate { get; set; }
        public string Remarks { get; set; }
    }
}
