/*
 * Wraps one nullable CostFreight value, which is null when no cost was set.
 */
namespace MIROVIA.Services.YN.Model
{
    /// <summary>
    /// 收货单费用计算结果
    /// </summary>
    public class WayBillFeeModel
    {
        public decimal? CostFreight { get; set; }
    }
}
