/*
 * Holds one row of receipt write-off data for a receivable. It carries the receivable and receipt
 * ids, several amounts, and the currency, statement, waybill and customer columns. Every property
 * is nullable or a string, so a column the query does not fill stays null rather than zero.
 */
namespace MIROVIA.Services.YN.Model
{
    /// <summary>
    /// 应收单的收款核销记录
    /// </summary>
    public class ReceivableWaterListModel
    {
        public long? ReceivableId { get; set; }
        public long? ReceiptId { get; set; }
        /// <summary>
        /// CurrentVerificationAmount, Amount and WriteoffAmount are three independent nullable
        /// decimals, and nothing here ties them together. Any sum, comparison or null handling
        /// between them happens in the code that fills or reads this object.
        /// </summary>
        public decimal? CurrentVerificationAmount { get; set; }
        public decimal? Amount { get; set; }
        public long? CurrencyId { get; set; }
        public string CurrencyName { get; set; }
        public string CurrencyNumber { get; set; }
        public string SysmBOL { get; set; }
        public string ExpenseTypeName { get; set; }
        public string ReceivableNo { get; set; }
        public long? StatementId { get; set; }
        public string StatementNumber { get; set; }
        /// <summary>
        /// StatementCurrencyId is kept apart from CurrencyId, so the two may hold different ids,
        /// and no conversion happens in this class.
        /// </summary>
        public long? StatementCurrencyId { get; set; }
        public string StatementCurrencyNumber { get; set; }
        public string WriteoffStatus { get; set; }
        public decimal? WriteoffAmount { get; set; }
        public long? WaybillId { get; set; }
        public string WaybillNumber { get; set; }
        public string InsideNO { get; set; }
        public long? CustomerId { get; set; }
        public string CustomerName { get; set; }
        public string CustomerNumber { get; set; }
    }
}
