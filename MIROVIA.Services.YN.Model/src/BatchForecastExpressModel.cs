/*
 * One imported forecast row. StockId is a string beside its StockName, and msg holds a per-row
 * message text, so each row can carry its own outcome.
 */
namespace MIROVIA.Services.YN.Model
{
    /// <summary>
    /// 快递预报导入行
    /// </summary>
    public class BatchForecastExpressModel
    {
        public string ExpressNO { get; set; }
        public string ExpressCompany { get; set; }
        public long? CustomerId { get; set; }
        public string StockId { get; set; }
        public string StockName { get; set; }
        public string GoodsName { get; set; }
        public decimal? GoodsValue { get; set; }
        public int? PCS { get; set; }
        public string Remarks { get; set; }
        public string msg { get; set; }
    }
}
