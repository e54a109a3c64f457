/*
 * Holds a waybill's cost line: unit price, charge volume, total and the separate surcharges, plus
 * audit and submit status strings and creator and modifier stamps.
 */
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
        public decimal? UnitPrice { get; set; }
        public decimal? ChargeVolume { get; set; }
        /// <summary>
        /// TotalAmount is a stored value, not computed from UnitPrice, ChargeVolume or the
        /// surcharges, and nothing in this class keeps it in step with them.
        /// </summary>
        public decimal? TotalAmount { get; set; }
        public decimal? Tax { get; set; }
        public decimal? ExtrasAmount { get; set; }
        public decimal? DeliveryCharge { get; set; }
        public decimal? PackingCharge { get; set; }
        public decimal? SpecialOperationFee { get; set; }
        public decimal? PayCharge { get; set; }
        public string Remarks { get; set; }
        public long? CreaterId { get; set; }
        public string CreateDate { get; set; }
        public long? ModifierId { get; set; }
        public string ModifyDate { get; set; }
        public string Token { get; set; }
    }
}
