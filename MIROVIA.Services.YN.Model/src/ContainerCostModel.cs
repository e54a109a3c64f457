/*
 * Identifies a container cost entry by its nullable Id alone.
 */
namespace MIROVIA.Services.YN.Model
{
    /// <summary>
    /// 柜子成本
    /// </summary>
    public class ContainerCostModel
    {
        public long? Id { get; set; }
    }
}
