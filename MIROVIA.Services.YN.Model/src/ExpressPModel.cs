/*
 * Holds one product line of an express parcel: name, unit price, quantity and the owning parcel
 * id.
 */
namespace MIROVIA.Services.YN.Model
{
    /// <summary>
    /// 快递商品明细（T_SAL_DELIVERYEXPRESS_P）
    /// </summary>
    public class ExpressPModel
    {
        public string ProductName { get; set; }
        public decimal? UnitPrice { get; set; }
        public int? QTY { get; set; }
        public long? ExpressId { get; set; }
    }
}
