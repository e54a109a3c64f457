/*
 * One abnormal-item entry for a waybill, optionally tied to a container, with its cause, handling
 * method and creator. Id carries the PKField flag even though it is declared after the other
 * fields.
 */
namespace MIROVIA.Services.YN.Model
{
    /// <summary>
    /// 收货单异常登记与处理
    /// </summary>
    public class WaybillAbnormal
    {
        public long? WayBillId { get; set; }
        public long? ContainerId { get; set; }
        public string AbnormalCause { get; set; }
        public string AbnormalMethod { get; set; }
        public long? CreaterId { get; set; }
        public string CreateDate { get; set; }
        public string Token { get; set; }
        [Field(PKField = true)]
        public long? Id { get; set; }
        public string CreateName { get; set; }
        public string WaybillNumber { get; set; }
    }
}
