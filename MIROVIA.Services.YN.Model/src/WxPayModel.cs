/*
 * One mutable bag serves as both the request and the result. Nothing here says which properties a
 * given call fills. Every property defaults to null, and the amounts and ids are nullable, so a
 * missing value reads as null rather than 0.
 */
namespace MIROVIA.Services.YN.Model
{
    /// <summary>
    /// 微信/合利宝支付请求与下单结果
    /// </summary>
    public class WxPayModel
    {
        public string product_id { get; set; }
        public decimal? total_fee { get; set; }
        public string trade_type { get; set; }
        public string out_trade_no { get; set; }
        public string transaction_id { get; set; }
        public string code_url { get; set; }
        /// <summary>
        /// appId, timeStamp, nonceStr, package, signType and paySign carry the names and casing of
        /// the parameters that WeChat Pay's in-page payment call takes.
        /// </summary>
        public string appId { get; set; }
        public string openId { get; set; }
        public string code { get; set; }
        public string timeStamp { get; set; }
        public string nonceStr { get; set; }
        public string package { get; set; }
        public string signType { get; set; }
        public string paySign { get; set; }
        public string url { get; set; }
        public string imgUrl { get; set; }
        public string TZ { get; set; }
        public string FGROUPNUMBER { get; set; }
        public string merchantNo { get; set; }
        public string productCode { get; set; }
        public string bizType { get; set; }
        public string orderIp { get; set; }
        public string serialNumber { get; set; }
        public string qrCode { get; set; }
        public string PayType { get; set; }
        public long? CompanyId { get; set; }
        public long? CustomerId { get; set; }
        public long? CurrencyId { get; set; }
        public string CurrencyNumber { get; set; }
        public decimal? ExchangeRate { get; set; }
        public decimal? SourceAmount { get; set; }
        public long? CouponId { get; set; }
        public decimal? Coupon { get; set; }
        public string Status { get; set; }
        public string Token { get; set; }
    }
}
