/*
 * Records what a waybill's freight came to and how it was paid: total, actual payment, coupon and
 * written-off amount, with payment and write-off status strings and the payment serial and trade
 * numbers.
 */
namespace MIROVIA.Services.YN.Model
{
    /// <summary>
    /// 收货单运费明细（T_SAL_WAYBILL_FEE）
    /// </summary>
    public class WayBillFeeDetailsModel
    {
        public long? WayBillId { get; set; }
        public long? CompanyId { get; set; }
        public long? CustomerId { get; set; }
        public string CustomerType { get; set; }
        /// <summary>
        /// TotalAmount, ActualPayment, Coupon and WriteOffAmount are stored side by side, and this
        /// class enforces no relation between them.
        /// </summary>
        public decimal? TotalAmount { get; set; }
        public decimal? ActualPayment { get; set; }
        public decimal? Coupon { get; set; }
        public decimal? WriteOffAmount { get; set; }
        public string PaymentStatus { get; set; }
        public string WriteOffStatus { get; set; }
        public string PaymentSerialNO { get; set; }
        public string OutTradeNo { get; set; }
        public string PaymentDate { get; set; }
        public long? CreaterId { get; set; }
        public string CreateDate { get; set; }
        public long? ModifierId { get; set; }
        public string ModifyDate { get; set; }
        public string Remarks { get; set; }
    }
}
