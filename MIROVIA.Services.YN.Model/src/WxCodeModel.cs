/*
 * The ids go in as strings, and the address of the generated image comes back in Url.
 */
namespace MIROVIA.Services.YN.Model
{
    /// <summary>
    /// 小程序/公众号二维码生成请求与结果（Url 为生成的二维码图片地址）
    /// </summary>
    public class WxCodeModel
    {
        public string CompanyId { get; set; }
        public string CustomerId { get; set; }
        public string UserId { get; set; }
        public string Url { get; set; }
    }
}
