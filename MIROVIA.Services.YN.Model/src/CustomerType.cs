/*
 * Holds a single lowercase string constant used as a customer type value.
 */
namespace MIROVIA.Services.YN.Model
{
    /// <summary>
    /// 费用客户类型（T_SAL_WAYBILL_FEE.FCUSTOMERTYPE）
    /// </summary>
    public class CustomerType
    {
        public const string customer = "customer";
    }
}
