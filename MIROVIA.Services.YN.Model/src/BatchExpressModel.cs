/*
 * Request body shared by batch express operations. It carries raw numbers in ExpressCollection,
 * parsed rows in batchtExpressCollection and products in ProductCollection, along with shared
 * customer, stock, goods and group values. CompanyId and StockId are strings, and NowDeliveryOrder
 * is an untyped object.
 */
using System.Collections.Generic;

namespace MIROVIA.Services.YN.Model
{
    /// <summary>
    /// 快递批量预报 / 批量操作
    /// </summary>
    public class BatchExpressModel
    {
        public List<string> ExpressCollection { get; set; }
        public List<BatchForecastExpressModel> batchtExpressCollection { get; set; }
        public List<ExpressPModel> ProductCollection { get; set; }
        public long? CustomerId { get; set; }
        public string CustomerNumber { get; set; }
        public string CompanyId { get; set; }
        public string StockId { get; set; }
        public string ExpressNo { get; set; }
        public string ExpressCompany { get; set; }
        public string IsOpen { get; set; }
        public long? GroupId { get; set; }
        public string GroupName { get; set; }
        public string GoodsName { get; set; }
        public long? GoodsNatureId { get; set; }
        public decimal? GoodsValue { get; set; }
        public int? QTY { get; set; }
        public int? PCS { get; set; }
        public string Supplier { get; set; }
        public string Remarks { get; set; }
        public string IsNowDelivery { get; set; }
        public object NowDeliveryOrder { get; set; }
    }
}
