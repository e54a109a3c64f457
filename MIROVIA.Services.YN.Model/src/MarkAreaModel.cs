/*
 * Maps a shipping mark to an area within a stock, with Token and Keywords carried for queries.
 */
namespace MIROVIA.Services.YN.Model
{
    /// <summary>
    /// 唛头区域
    /// </summary>
    public class MarkAreaModel
    {
        public string Token { get; set; }
        /// <summary>
        /// Id and StockId are nullable longs, so a new record can be sent without an Id.
        /// </summary>
        public long? Id { get; set; }
            public long? StockId { get; set; }
        public string StockName { get; set; }
        public string Mark { get; set; }
        public string Area { get; set; }
        public string Marks { get; set; }
        public string WaybillMark { get; set; }
        public string Keywords { get; set; }
    }
}
