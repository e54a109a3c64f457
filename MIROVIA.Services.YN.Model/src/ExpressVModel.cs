/*
 * Describes one measured box line of an express parcel: dimensions, weight, volume, quantity,
 * goods, value, supplier and storage date. Id is flagged as the primary key.
 */
namespace MIROVIA.Services.YN.Model
{
    /// <summary>
    /// 快递体积明细（T_SAL_DELIVERYEXPRESS_V）
    /// </summary>
    public class ExpressVModel
    {
        [Field(PKField = true)]
        public long? Id { get; set; }
        public long? ExpressId { get; set; }
        public string ExpressNO { get; set; }
        public decimal? Length { get; set; }
        public decimal? Width { get; set; }
        public decimal? Height { get; set; }
        public decimal? Weight { get; set; }
        /// <summary>
        /// Volume is stored rather than computed, so it can differ from Length × Width × Height if
        /// those are changed without updating it.
        /// </summary>
        public decimal? Volume { get; set; }
        public int? QTY { get; set; }
        public string GoodsName { get; set; }
        public decimal? GoodsValue { get; set; }
        public string Supplier { get; set; }
        public string StorageDate { get; set; }
        /// <summary>
        /// IsFullVolume is a string flag, so its valid values are set by whatever code reads it.
        /// </summary>
        public string IsFullVolume { get; set; }
    }
}
