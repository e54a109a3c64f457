/*
 * Maps one container fee line by its own key, the container it belongs to and its fee type; Id is
 * flagged as the primary key.
 */
namespace MIROVIA.Services.YN.Model
{
    /// <summary>
    /// 柜子费用明细（T_SAL_CONTAINER_FEE）
    /// </summary>
    public class ContainerExpenseModel
    {
        public string Token { get; set; }
        [Field(PKField = true)]
        public long? Id { get; set; }
        public long? ContainerId { get; set; }
        public long? FeeTypeId { get; set; }
    }
}
