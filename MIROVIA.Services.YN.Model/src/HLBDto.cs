/*
 * Holds a payment request message as five strings: merchant, order and product identifiers, plus
 * the content and sign values.
 */
namespace MIROVIA.Services.YN.Model
{
    /// <summary>
    /// 合利宝请求报文（加密后的内容与签名）
    /// </summary>
    public class HLBDto
    {
        public string merchantNo { get; set; }
        public string orderNo { get; set; }
        public string productCode { get; set; }
        public string content { get; set; }
        public string sign { get; set; }
    }
}
