/*
 * Describes one transaction record, with a range string for filtering and a status string.
 */
namespace MIROVIA.Services.YN.Model
{
    /// <summary>
    /// 交易记录查询
    /// </summary>
    public class TransactionRecordsModel
    {
        /// <summary>
        /// Id is the only property in this class marked Field(PKField = true).
        /// </summary>
        [Field(PKField = true)]
        public long? Id { get; set; }
        /// <summary>
        /// BegEndDate is a single string, and any split into two dates happens elsewhere.
        /// </summary>
        public string BegEndDate { get; set; }
        public string TransactionType { get; set; }
        public long? CustomerId { get; set; }
        public decimal? Amount { get; set; }
        public string PaidDate { get; set; }
        public string CurrencyNumber { get; set; }
        public string CurrencyName { get; set; }
        public string Status { get; set; }
    }
}
