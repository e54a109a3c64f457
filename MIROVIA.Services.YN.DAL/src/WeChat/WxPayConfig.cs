/*
 * Gives one shared access point to WeChat and WeChat Pay settings. Each getter reads its
 * configuration key on every call and stores no values.
 */
using MIROVIA.Services.YN.Library;

namespace MIROVIA.Services.YN.DAL
{
    /// <summary>
    /// 微信（公众号、小程序、PC扫码登录）与微信支付商户的配置，取自Web.config
    /// </summary>
    public class WxPayConfig
    {
        /// <summary>
        /// Holds no fields, so sharing this one instance across threads shares no state.
        /// </summary>
        private static readonly WxPayConfig config = new WxPayConfig();

        /// <summary>
        /// 取得配置
        /// </summary>
        /// <returns></returns>
        public static WxPayConfig GetConfig()
        {
            return config;
        }

        /// <summary>
        /// 公众号AppID（WxGzhAppID）
        /// </summary>
        public string GetAppID() { return ConfigHelper.GetConfigValue("WxGzhAppID"); }

        /// <summary>
        /// 公众号AppSecret（WxGzhSecret）
        /// </summary>
        public string GetAppSecret() { return ConfigHelper.GetConfigValue("WxGzhSecret"); }

        /// <summary>
        /// 小程序AppID（WxAppID）
        /// </summary>
        public string GetAppID_X() { return ConfigHelper.GetConfigValue("WxAppID"); }

        /// <summary>
        /// PC扫码登录（网站应用）AppID（WxPcAppID）
        /// </summary>
        public string GetAppID_PC() { return ConfigHelper.GetConfigValue("WxPcAppID"); }

        /// <summary>
        /// PC扫码登录（网站应用）AppSecret（WxPcSecret）
        /// </summary>
        public string GetAppSecret_PC() { return ConfigHelper.GetConfigValue("WxPcSecret"); }

        /// <summary>
        /// 微信支付商户号（WxMchID）
        /// </summary>
        public string GetMchID() { return ConfigHelper.GetConfigValue("WxMchID"); }

        /// <summary>
        /// 微信支付商户密钥，用于签名（WxPayKey）
        /// </summary>
        public string GetKey() { return ConfigHelper.GetConfigValue("WxPayKey"); }

        /// <summary>
        /// 微信支付结果通知地址（WxPayNotifyUrl）
        /// </summary>
        public string GetNotifyUrl() { return ConfigHelper.GetConfigValue("WxPayNotifyUrl"); }
    }
}
