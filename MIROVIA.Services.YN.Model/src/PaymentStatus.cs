/*
 * Five Chinese status texts for fee payment state: awaiting a freight update, pending payment,
 * unpaid, paid, and transferred to an agent.
 */
namespace MIROVIA.Services.YN.Model
{
    /// <summary>
    /// 付款状态（T_SAL_WAYBILL_FEE.FPAYMENTSTATUS）
    /// </summary>
    public class PaymentStatus
    {
        public const string updatedFreight = "待更新运费";
        public const string TobePaid = "待付款";
        public const string NoPaid = "未付款";
        public const string Paid = "已付款";
        public const string TransferredAgent = "已转代理";
    }
}
