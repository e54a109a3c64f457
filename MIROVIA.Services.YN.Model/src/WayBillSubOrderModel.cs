/*
 * WaybillId is a non-nullable long and reads 0 when it is unset, while PackageId is nullable.
 */
namespace MIROVIA.Services.YN.Model
{
    /// <summary>
    /// 收货单子单（T_BD_KERRY 包裹行）
    /// </summary>
    public class WayBillSubOrderModel
    {
        public long WaybillId { get; set; }
        public string ReferenceNumber { get; set; }
        public long? PackageId { get; set; }
    }
}
