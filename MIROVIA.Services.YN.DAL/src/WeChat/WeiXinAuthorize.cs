/*
 * Trades a login code for the user's openid in its constructor, sending one GET to the WeChat API.
 * The AppID picks the route: the mini-program AppID from configuration goes to jscode2session, and
 * any other AppID goes to web authorization. The answer fills openId and SessionKey.
 */
using MIROVIA.Services.YN.Library;
using Newtonsoft.Json.Linq;

namespace MIROVIA.Services.YN.DAL
{
    /// <summary>
    /// 微信用户授权：以登录code换取openid（小程序走 jscode2session，公众号走网页授权 sns/oauth2/access_token）
    /// </summary>
    public class WeiXinAuthorize
    {
        /// <summary>
        /// 用户在该AppID下的openid，换取失败时为空
        /// </summary>
        public string openId { get; set; }

        /// <summary>
        /// 小程序会话密钥 session_key
        /// </summary>
        public string SessionKey { get; set; }

        /// <summary>
        /// 以登录code换取openid
        /// </summary>
        /// <param name="code">前端取得的登录code</param>
        /// <param name="state">保留参数（调用方传空）</param>
        /// <param name="appId">小程序或公众号AppID</param>
        /// <param name="appSecret">对应的AppSecret</param>
        /// <param name="accessToken">接口调用凭据（换取openid不需要）</param>
        public WeiXinAuthorize(string code, string state, string appId, string appSecret, string accessToken)
        {
            // 未传AppID时为小程序（WxAppID、WxSecret）
            if (string.IsNullOrWhiteSpace(appId)) appId = WxPayConfig.GetConfig().GetAppID_X();
            // The secret is filled in from WxSecret only for the mini-program AppID, so a caller
            // with another AppID must pass its own secret.
            if (string.IsNullOrWhiteSpace(appSecret) && appId == WxPayConfig.GetConfig().GetAppID_X()) appSecret = ConfigHelper.GetConfigValue("WxSecret");
            // This choice is made after the AppID defaulting above, so an empty appId always takes
            // the jscode2session route.
            string url = appId == WxPayConfig.GetConfig().GetAppID_X()
                ? WxHttp.Url("WxApiUrl", "/sns/jscode2session", "appid", appId, "secret", appSecret, "js_code", code, "grant_type", "authorization_code")
                : WxHttp.Url("WxApiUrl", "/sns/oauth2/access_token", "appid", appId, "secret", appSecret, "code", code, "grant_type", "authorization_code");
            JObject answer = JObject.Parse(WxHttp.Get(url));
            // Value<string> gives null for a missing key, so a failed exchange leaves openId null
            // instead of throwing.
            openId = answer.Value<string>("openid");
            // The web-authorization answer carries no session_key, so SessionKey stays null on
            // that route.
            SessionKey = answer.Value<string>("session_key");
        }
    }
}
