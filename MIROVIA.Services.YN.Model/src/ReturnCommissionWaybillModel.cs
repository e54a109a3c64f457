/*
 * Adds return-commission status, amounts and a symbol string to the waybill view columns it
 * inherits.
 */
namespace MIROVIA.Services.YN.Model
{
    /// <summary>
    /// 返佣收货单查询：返佣金额与其收货单（V_SAL_WayBill 的列）
    /// </summary>
    public class ReturnCommissionWaybillModel : V_WayBillModel
    {
        /// <summary>
        /// The new keyword hides the base Id so this one can carry Field(PKField = true). Code
        /// holding a V_WayBillModel reference still reads the base property.
        /// </summary>
        [Field(PKField = true)]
        public new long? Id { get; set; }
        public string ReturnCommissionStatus { get; set; }
        public decimal? ReturnCommissionAmount { get; set; }
        public decimal? RebatePrice { get; set; }
        public string SysMBOL { get; set; }
    }
}
