/*
 * One detail row of a printed packing list. It holds goods names and picture, box and model,
 * counts, price and amount, dimensions, volume, weights, storage and supply info, packaging type,
 * and goods nature names.
 */
namespace MIROVIA.Services.YN.Model
{
    /// <summary>
    /// 打印装箱单（运单体积明细）
    /// </summary>
    public class PrintPacklingWaybill_V
    {
        public string Number { get; set; }
        public string Marks { get; set; }
        public string GoodsName { get; set; }
        public string GoodsEnName { get; set; }
        public string Picture { get; set; }
        public string BoxNo { get; set; }
        public string GoodsModel { get; set; }
        /// <summary>
        /// PCS is a string, kept separate from the int QTY.
        /// </summary>
        public string PCS { get; set; }
        /// <summary>
        /// QTY and TotalQTY are both nullable, and no link between them is computed here.
        /// </summary>
        public int? QTY { get; set; }
        public int? TotalQTY { get; set; }
        public decimal? Price { get; set; }
        public decimal? Amount { get; set; }
        /// <summary>
        /// Length, Width and Height are non-nullable decimals, so a missing size reads 0, while
        /// Volume and the weights stay nullable.
        /// </summary>
        public decimal Length { get; set; }
        public decimal Width { get; set; }
        public decimal Height { get; set; }
        public decimal? Volume { get; set; }
        public decimal? UnitWeight { get; set; }
        public decimal? Weight { get; set; }
        public string StorageDate { get; set; }
        public string Supplier { get; set; }
        public string ExpressNo { get; set; }
        public string PackagingType { get; set; }
        public string Remarks { get; set; }
        public string InsideNO { get; set; }
        public string CNGoodsNatureName { get; set; }
        public string IDNGoodsNatureName { get; set; }
    }
}
