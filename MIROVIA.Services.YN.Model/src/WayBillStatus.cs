/*
 * Seven string constants name the waybill states. Because they are const, their values are copied
 * into calling assemblies at compile time, so changing one means rebuilding those callers.
 */
namespace MIROVIA.Services.YN.Model
{
    /// <summary>
    /// 收货单状态（T_SAL_WAYBILL.FSTATUS）
    /// </summary>
    public class WayBillStatus
    {
        public const string Instock = "已入库";
        public const string OutWarehouse = "已出货";
        public const string Arrived = "已到库";
        public const string SignFor = "已签收";
        public const string Abnormal = "异常件";
        public const string Returned = "已退仓";
        public const string Voided = "已作废";
    }
}
