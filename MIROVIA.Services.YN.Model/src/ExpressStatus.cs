/*
 * Lists the express status labels as Chinese string constants. Callers match them against stored
 * values by exact text.
 */
namespace MIROVIA.Services.YN.Model
{
    /// <summary>
    /// 快递状态（T_SAL_DELIVERYEXPRESS.FSTATUS；ApplyforShipment 为 FISORDER 的值）
    /// </summary>
    public class ExpressStatus
    {
        public const string Waitstock = "待入库";
        public const string Instock = "已入库";
        public const string FinishPacking = "已拣货";
        public const string ApplyforShipment = "已下单";
    }
}
