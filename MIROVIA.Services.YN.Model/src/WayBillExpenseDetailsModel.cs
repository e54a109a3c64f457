/*
 * One fee row for a waybill: fee type and currency ids with their display names, the amount, the
 * exchange rate and a payment method string. No currency conversion happens in this class.
 */
namespace MIROVIA.Services.YN.Model
{
    /// <summary>
    /// 收货单费用明细（T_BD_EXPENSE）
    /// </summary>
    public class WayBillExpenseDetailsModel
    {
        [Field(PKField = true)]
        public long? Id { get; set; }
        public long? WayBillId { get; set; }
        public long? FeeTypeId { get; set; }
        public long? CurrencyId { get; set; }
        public string PaymentMethod { get; set; }
        public decimal? Amount { get; set; }
        public decimal? ExchangeRate { get; set; }
        public string Token { get; set; }
        public string FeeTypeName { get; set; }
        public string CurrencyName { get; set; }
    }
}
