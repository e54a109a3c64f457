/*
 * Pairs a statement's id, number and status strings with one linked receipt's id and number.
 */
namespace MIROVIA.Services.YN.Model
{
    /// <summary>
    /// 对账单关联的收款单
    /// </summary>
    public class StatementReceiptInfo
    {
        public long? StatementId { get; set; }
        /// <summary>
        /// StatementStatus, AuditStatus and CancelStatus are three independent strings.
        /// </summary>
        public string StatementStatus { get; set; }
        public string AuditStatus { get; set; }
        public string CancelStatus { get; set; }
        public string StatementNumber { get; set; }
        public long? ReceiptId { get; set; }
        public string ReceiptNumber { get; set; }
    }
}
