/*
 * Describes one volume line of a waybill: packaging, box number, goods names in both languages,
 * dimensions, unit and total volume and weight, quantities, price and amount. It also holds two
 * sets of goods nature fields prefixed CN and IDN, and the linked parcel's number and batch. The
 * class holds values only, so every figure in it is whatever the caller stored.
 */
namespace MIROVIA.Services.YN.Model
{
    /// <summary>
    /// 收货单体积明细（T_SAL_WAYBILL_V / T_SAL_WAYBILL_CV）
    /// </summary>
    public class WayBillVolumeModel
    {
        [Field(PKField = true)]
        public long? Id { get; set; }
        public long? WayBillId { get; set; }
        public long? PackagingId { get; set; }
        public string PackagingType { get; set; }
        public string BoxNo { get; set; }
        public string GoodsName { get; set; }
        public string GoodsEnName { get; set; }
        public string Picture { get; set; }
        public decimal? Length { get; set; }
        public decimal? Width { get; set; }
        public decimal? Height { get; set; }
        /// <summary>
        /// Volume and UnitVolume, like Weight and UnitWeight, are stored independently. Nothing
        /// here multiplies a unit value by QTY or recomputes Volume from Length, Width and Height.
        /// </summary>
        public decimal? Volume { get; set; }
        public decimal? UnitVolume { get; set; }
        public decimal? Weight { get; set; }
        public decimal? UnitWeight { get; set; }
        /// <summary>
        /// QTY is long? while PCS, SplitQty and TotalQTY are int?, so copying QTY into them needs
        /// an explicit cast.
        /// </summary>
        public long? QTY { get; set; }
        public int? PCS { get; set; }
        public int? SplitQty { get; set; }
        public decimal? Price { get; set; }
        public decimal? Amount { get; set; }
        public string IsFullVolume { get; set; }
        public long? CreaterId { get; set; }
        public string Token { get; set; }
        public string CreateDate { get; set; }
        public string CustomerName { get; set; }
        public string Remarks { get; set; }
        public long? ExpressId { get; set; }
        /// <summary>
        /// ExpressNumber and ExpressNo are two separate properties, and setting one leaves the
        /// other unchanged.
        /// </summary>
        public string ExpressNumber { get; set; }
        public string WayBillNumber { get; set; }
        public string GoodsModel { get; set; }
        public int? TotalQTY { get; set; }
        public string CartonSize { get; set; }
        public string Brands { get; set; }
        public string Material { get; set; }
        public string PackagingTypeIds { get; set; }
        public long? CNGoodsNatureId { get; set; }
        public string CNGoodsNatureName { get; set; }
        public string CNGoodsNatureEName { get; set; }
        public long? IDNGoodsNatureId { get; set; }
        public string IDNGoodsNatureName { get; set; }
        public string IDNGoodsNatureEName { get; set; }
        public string EntryDate { get; set; }
        public string Supplier { get; set; }
        public string ExpressNo { get; set; }
        public string BatchNo { get; set; }
        public string ExpressCompany { get; set; }
        public string Marks { get; set; }
        public string WaybillCreateDate { get; set; }
    }
}
