/*
 * A goods category record that also carries paging. It holds Token, page and limit, the category
 * fields, the customer links and Keywords.
 */
namespace MIROVIA.Services.YN.Model
{
    /// <summary>
    /// 商品类目
    /// </summary>
    public class MerchandiseCatModel
    {
        public string Token { get; set; }
        /// <summary>
        /// page and limit are non-nullable ints, so they default to 0 when omitted.
        /// </summary>
        public int page { get; set; }
        public int limit { get; set; }
        [Field(PKField = true)]
        public long? Id { get; set; }
        public string Name { get; set; }
        public string EName { get; set; }
        public string HSCode { get; set; }
        public string Unit { get; set; }
        public decimal? Price { get; set; }
        public string Remarks { get; set; }
        public long? CustomerId { get; set; }
        /// <summary>
        /// CustomerIds is a single string beside the numeric CustomerId, and this class does not
        /// fix its format.
        /// </summary>
        public string CustomerIds { get; set; }
        public string CustomerNumber { get; set; }
        public string CustomerName { get; set; }
        public int? CustomerCount { get; set; }
        public long? CreaterId { get; set; }
        public string CreateDate { get; set; }
        public string Keywords { get; set; }
    }
}
