/*
 * Account statement entry with names joined in for display, plus Keywords, Company and BegEndDate
 * strings for filtering. In rows written by the receipt audit, TransactionType is "0" for income
 * and "1" for expense, Balance is the account balance after that entry, and ReceiptId points at
 * the receipt. Id carries the primary-key Field attribute.
 */
using System;

namespace MIROVIA.Services.YN.Model
{
    /// <summary>
    /// 银行账户流水（T_AR_ACCOUNTSTATEMENT / V_BD_AccountStatement）
    /// </summary>
    public class BankAccountStatementModel
    {
        [Field(PKField = true)]
        public long? Id { get; set; }
        public long? AccountId { get; set; }
        public string AccountName { get; set; }
        public long? StatementId { get; set; }
        public string StatementName { get; set; }
        public string AssociatedNumber { get; set; }
        public DateTime? PayDate { get; set; }
        public decimal? Amount { get; set; }
        public decimal? Balance { get; set; }
        public string TransactionType { get; set; }
        public long? CurrencyId { get; set; }
        public string CurrencyName { get; set; }
        public long? CompanyId { get; set; }
        public string CompanyName { get; set; }
        public long? ReceiptId { get; set; }
        public string Remarks { get; set; }
        public int? IsDelete { get; set; }
        public int? Status { get; set; }
        public DateTime? CreateDate { get; set; }
        public string Company { get; set; }
        public string Keywords { get; set; }
        public string BegEndDate { get; set; }
    }
}
