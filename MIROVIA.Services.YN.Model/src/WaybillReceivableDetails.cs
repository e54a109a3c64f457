/*
 * Serves as the header of a statement (StatementId, StatementNumber, Status, WriteoffAmount), with
 * its receivable lines and bank accounts as nested lists. It also carries per-waybill details such
 * as customer, channel, quantities, dates, currency and unverified amount.
 */
using System;
using System.Collections.Generic;

namespace MIROVIA.Services.YN.Model
{
    /// <summary>
    /// 收货单应收明细 / 对账单明细
    /// </summary>
    public class WaybillReceivableDetails
    {
        public long? Id { get; set; }
        public long? StatementId { get; set; }
        public string StatementNumber { get; set; }
        public string Status { get; set; }
        public decimal? WriteoffAmount { get; set; }
        /// <summary>
        /// ReceivableList and BankAccountList are null until set, so code that iterates over them
        /// meets null when nothing was assigned.
        /// </summary>
        public List<ReceivableInfoModel> ReceivableList { get; set; }
        public List<BankAccountModel> BankAccountList { get; set; }
        public string Token { get; set; }
        public string Number { get; set; }
        public string CustomerNumber { get; set; }
        public string CustomerName { get; set; }
        public int? QTY { get; set; }
        public decimal? Weight { get; set; }
        public long? CustomerId { get; set; }
        public long? ShippingChannelId { get; set; }
        public decimal? Volume { get; set; }
        public string Remarks { get; set; }
        public string ShippingChannelNumber { get; set; }
        public string ShippingChannelName { get; set; }
        public string DeliveryDate { get; set; }
        public string StorageDate { get; set; }
        public long? CompanyId { get; set; }
        public string CompanyName { get; set; }
        public string Marks { get; set; }
        /// <summary>
        /// CreateDate is DateTime? while DeliveryDate and StorageDate are strings, and EnglishDate
        /// is its own string, so no date here is formatted from another.
        /// </summary>
        public DateTime? CreateDate { get; set; }
        public long? SalerId { get; set; }
        public string SalerName { get; set; }
        public string InsideNO { get; set; }
        public string PortName { get; set; }
        public long? StockId { get; set; }
        public string StockName { get; set; }
        public string AccountPeriod { get; set; }
        /// <summary>
        /// Amount, UnverifiedAmount and WriteoffAmount are stored separately, and this class does
        /// not compute one from the others.
        /// </summary>
        public decimal? Amount { get; set; }
        public long? CurrencyId { get; set; }
        public string CurrencyName { get; set; }
        public string CurrencyNumber { get; set; }
        public string SysmBOL { get; set; }
        public decimal? UnverifiedAmount { get; set; }
        public string EnglishDate { get; set; }
        public string CustomerAccountPeriod { get; set; }
    }
}
