/*
 * Models the JSON answer from the Tencent captcha ticket check, and offers one static call that
 * sends the front end's ticket and returns the parsed result.
 */
using Newtonsoft.Json;

namespace MIROVIA.Services.YN.DAL
{
    /// <summary>
    /// 腾讯验证码票据校验结果（response 为 1 时校验通过）
    /// </summary>
    public class TencentVerifyModel
    {
        public int response { get; set; }
        public int evil_level { get; set; }
        public string err_msg { get; set; }

        /// <summary>
        /// 向腾讯验证码服务校验前端取得的票据（服务地址取自Web.config的TencentCaptchaUrl）
        /// </summary>
        /// <param name="aid">验证码应用ID</param>
        /// <param name="AppSecretKey">验证码应用密钥</param>
        /// <param name="Ticket">前端取得的票据</param>
        /// <param name="Randstr">前端取得的随机串</param>
        /// <param name="UserIP">用户IP</param>
        /// <returns></returns>
        public static TencentVerifyModel GetTencentVerifyResult(string aid, string AppSecretKey, string Ticket, string Randstr, string UserIP)
        {
            // The service address comes from the TencentCaptchaUrl setting; each name/value pair
            // becomes an escaped query parameter, and a null value is sent as an empty one.
            string url = WxHttp.Url("TencentCaptchaUrl", "/ticket/verify", "aid", aid, "AppSecretKey", AppSecretKey, "Ticket", Ticket, "Randstr", Randstr, "UserIP", UserIP);
            // Any field missing from the answer keeps its default: 0 for the two ints and null for
            // err_msg.
            return JsonConvert.DeserializeObject<TencentVerifyModel>(WxHttp.Get(url));
        }
    }
}
