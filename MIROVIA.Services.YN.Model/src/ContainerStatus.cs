/*
 * Lists the status texts stored for containers and container waybills. They cover loading,
 * completion, forecast, arrival at the overseas warehouse, unloading, warehouse entry, routing,
 * exit and sign-for. The values are Chinese display text, and C# comparisons against them match
 * exact text only.
 */
namespace MIROVIA.Services.YN.Model
{
    /// <summary>
    /// 柜子（T_SAL_CONTAINER.FSTATUS）与柜子运单（T_SAL_CABINETWAYBILL.FSTATUS）状态
    /// </summary>
    public class ContainerStatus
    {
        public const string Containing = "装车中";
        public const string Finish = "已完成";
        public const string ForCast = "已预报";
        public const string Arrived = "已入海外仓";
        public const string Unloaded = "已卸柜";
        public const string EnteredWarehouse = "已进仓";
        public const string Routed = "已安排线路";
        public const string OutOfWarehouse = "已出仓";
        public const string SignFor = "已签收";
    }
}
