/*
 * Holds the data printed on one express parcel label.
 */
namespace MIROVIA.Services.YN.Model
{
    /// <summary>
    /// 快递标签打印数据（V_SAL_ExpressLabelData）
    /// </summary>
    public class Express_LABELModel
    {
        public long? Id { get; set; }
        public string ExpressNO { get; set; }
        public string DisExpress { get; set; }
        public string CustomerNumber { get; set; }
        public string ShippingMarksNumber { get; set; }
        /// <summary>
        /// BOXInfo and VolumeInfo are strings, so box and volume details reach the label already
        /// formatted as text.
        /// </summary>
        public string BOXInfo { get; set; }
        public string VolumeInfo { get; set; }
        public int? Qty { get; set; }
        public string PostStationName { get; set; }
        public string GoodsNatureName { get; set; }
        public string Remarks { get; set; }
    }
}
