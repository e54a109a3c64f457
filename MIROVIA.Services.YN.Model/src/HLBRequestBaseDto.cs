/*
 * A plain property bag for an order request. It holds identifiers, app and payer fields, the
 * amount, the goods name, the caller IP, a callback URL and device info, and every field except
 * the amount is a string.
 */
namespace MIROVIA.Services.YN.Model
{
    /// <summary>
    /// 合利宝下单请求参数
    /// </summary>
    public class HLBRequestBaseDto
    {
        public string merchantNo { get; set; }
        public string orderNo { get; set; }
        public string productCode { get; set; }
        public string bizType { get; set; }
        public string appType { get; set; }
        public string payType { get; set; }
        public string appId { get; set; }
        public string subscribeAppId { get; set; }
        public string openId { get; set; }
        /// <summary>
        /// The only non-string field, and it is not nullable, so an unset amount reads as 0 rather
        /// than null.
        /// </summary>
        public decimal orderAmount { get; set; }
        public string goodsName { get; set; }
        public string orderIp { get; set; }
        public string serverCallbackUrl { get; set; }
        public string deviceInfo { get; set; }
    }
}
