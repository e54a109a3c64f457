/*
 * A receipt record that also serves as a query and edit model. It holds search fields, the receipt
 * header with customer, company, currency, amounts and payment details, several status strings,
 * links to a statement and a waybill, two water lists, and display names. Amounts, rates and
 * write-off figures are nullable decimals, so each can be absent on its own.
 */
using System.Collections.Generic;

namespace MIROVIA.Services.YN.Model
{
    /// <summary>
    /// 收款单（T_AR_RECEIPT）
    /// </summary>
    public class ReceiptModel
    {
        /// <summary>
        /// Token, Keywords, FormNO, BegEndDate and platform serve queries; BegEndDate and
        /// AmountRange are single strings, so any range they hold is text that this class does not
        /// parse.
        /// </summary>
        public string Token { get; set; }
        public string Keywords { get; set; }
        public string FormNO { get; set; }
        public string BegEndDate { get; set; }
        public string platform { get; set; }
        /// <summary>
        /// Id is flagged as the key field by the Field attribute with PKField set to true.
        /// </summary>
        [Field(PKField = true)]
        public long? Id { get; set; }
        public string Number { get; set; }
        public long? CustomerId { get; set; }
        public string CustomerNumber { get; set; }
        public string Company { get; set; }
        public long? CompanyId { get; set; }
        public long? CurrencyId { get; set; }
        /// <summary>
        /// Amount, RechargeAmount and ExchangeRate are separate nullable values, and this class
        /// does not derive one from the others.
        /// </summary>
        public decimal? Amount { get; set; }
        public string AmountRange { get; set; }
        public decimal? ExchangeRate { get; set; }
        public decimal? RechargeAmount { get; set; }
        public long? RechargeCurrencyId { get; set; }
        public long? AccountId { get; set; }
        public string PaidDate { get; set; }
        public string PayType { get; set; }
        public string SerialNumber { get; set; }
        public string FileName { get; set; }
        public string Marks { get; set; }
        /// <summary>
        /// Status, AuditStatus and CancelStatus are free strings, and no allowed values are
        /// enforced here.
        /// </summary>
        public string Status { get; set; }
        public string AuditStatus { get; set; }
        public string CancelStatus { get; set; }
        public string Remarks { get; set; }
        public long? SaleerId { get; set; }
        public long? StatementId { get; set; }
        public string StatementNumber { get; set; }
        public string WaybillNumber { get; set; }
        public long? CreaterId { get; set; }
        public long? ModifierId { get; set; }
        /// <summary>
        /// WaterList and ReceivableWaterList have no initializers, so both are null until a caller
        /// assigns them.
        /// </summary>
        public List<WaterListModel> WaterList { get; set; }
        public List<ReceivableWaterListModel> ReceivableWaterList { get; set; }
        public string CustomerName { get; set; }
        public string CurrencyName { get; set; }
        public string SysmBOL { get; set; }
        public string CompanyName { get; set; }
        public long? RechargeMethodId { get; set; }
        public string RechargeMethodName { get; set; }
        public string RechargeMethodNumber { get; set; }
        public string RechargeCurrencyName { get; set; }
        public string AccountName { get; set; }
        /// <summary>
        /// WriteoffAmount and UnverifiedAmount are held as given, and no relation to Amount is
        /// computed or checked here.
        /// </summary>
        public decimal? WriteoffAmount { get; set; }
        public decimal? UnverifiedAmount { get; set; }
    }
}
