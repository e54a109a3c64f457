/*
 * Two string constants whose values are the same as their names, Express and Large.
 */
namespace MIROVIA.Services.YN.Model
{
    /// <summary>
    /// 收货单类型（T_SAL_WAYBILL.FWAYBILLTYPE，为空视为大件）
    /// </summary>
    public class WaybillType
    {
        public const string Express = "Express";
        public const string Large = "Large";
    }
}
