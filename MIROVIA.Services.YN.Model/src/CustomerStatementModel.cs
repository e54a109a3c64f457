/*
 * Describes one customer statement entry: customer, statement type, linked number, payment date,
 * amount, running balance, currency, company, receipt and waybill. Delete and status flags are
 * nullable ints. It also carries the free-text Company, Keywords and BegEndDate strings beside the
 * record columns. The System namespace is needed for the DateTime fields.
 */
using System;

namespace MIROVIA.Services.YN.Model
{
    /// <summary>
    /// 客户流水（T_BD_CUSTOMERSTATEMENT / V_BD_CUSTOMERSTATEMENT）
    /// </summary>
    public class CustomerStatementModel
    {
        [Field(PKField = true)]
        public long? Id { get; set; }
        public long? CustomerId { get; set; }
        public string CustomerName { get; set; }
        public string CustomerNumber { get; set; }
        public long? StatementId { get; set; }
        public string StatementName { get; set; }
        public string AssociatedNumber { get; set; }
        /// <summary>
        /// PayDate and CreateDate are nullable DateTime values, unlike the string dates used by the
        /// neighbouring models, so they serialize and compare as real dates.
        /// </summary>
        public DateTime? PayDate { get; set; }
        public decimal? Amount { get; set; }
        /// <summary>
        /// Balance is held as its own value next to Amount. Nothing in this class derives one from
        /// the other, so they can disagree if set separately.
        /// </summary>
        public decimal? Balance { get; set; }
        public string TransactionType { get; set; }
        public long? CurrencyId { get; set; }
        public string CurrencyName { get; set; }
        public long? CompanyId { get; set; }
        public string CompanyName { get; set; }
        public long? ReceiptId { get; set; }
        public string WaybillNumber { get; set; }
        public string Remarks { get; set; }
        public int? IsDelete { get; set; }
        public int? Status { get; set; }
        public DateTime? CreateDate { get; set; }
        public string Company { get; set; }
        public string Keywords { get; set; }
        public string BegEndDate { get; set; }
    }
}
