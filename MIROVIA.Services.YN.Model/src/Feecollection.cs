/*
 * Lists the order fee components sent back with weight information.
 */
namespace MIROVIA.Services.YN.Model
{
    /// <summary>
    /// 订单费用（回传重量信息用）
    /// </summary>
    public class Feecollection
    {
        /// <summary>
        /// Every fee is a string rather than a decimal, so summing the fees requires parsing them
        /// first.
        /// </summary>
        public string CustomsClearanceFee { get; set; }
        public string DeliveryCharge { get; set; }
        public string ExtrasAmount { get; set; }
        public string FumigationCost { get; set; }
        public string InsuranceCost { get; set; }
        public string PackingCharge { get; set; }
        public string PayCharge { get; set; }
        public string SpecialOperationFee { get; set; }
        public string Tax { get; set; }
    }
}
