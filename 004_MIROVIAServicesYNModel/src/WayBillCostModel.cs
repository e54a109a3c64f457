namespace MIROVIA.Services.YN.Model
{
    /// <summary>
    /// 收货单成本（T_SAL_WAYBILL_C）
    /// </summary>
    public class WayBillCostModel
    {
        [Field(PKField = true)]
        public long? Id { get; set; }
        public long? WayBillId { get; set; }
        public string AuditStatus { get; set; }
        public string SubmitStatus { get; set; }
        public long? CreaterId { get; set; }
        public string CreateDate { get; set; }
        public long? ModifierId { get; set; }
        public string ModifyDate { get; set; }
        public string Token { get; set; }
    }
}
