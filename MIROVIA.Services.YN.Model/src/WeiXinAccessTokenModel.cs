/*
 * Groups the values of a WeChat login: Code, Appid and Secret; access_token, openid and unionid;
 * profile fields such as nickName, avatarUrl and headimgurl; and the account's Email, Pwd, Token,
 * company and ids.
 */
namespace MIROVIA.Services.YN.Model
{
    /// <summary>
    /// 微信登录请求与授权信息（公众号/小程序 access_token、用户信息）
    /// </summary>
    public class WeiXinAccessTokenModel
    {
        public string Code { get; set; }
        public string Appid { get; set; }
        public string Secret { get; set; }
        public string access_token { get; set; }
        public string openid { get; set; }
        public string APPOPENID { get; set; }
        public string unionid { get; set; }
        public string nickName { get; set; }
        public string avatarUrl { get; set; }
        public string headimgurl { get; set; }
        public string subscribe { get; set; }
        public string publicImg { get; set; }
        public string type { get; set; }
        public string Company { get; set; }
        /// <summary>
        /// CustomerId is a string here, unlike the long? CustomerId in the other models, so it has
        /// to be parsed before it can serve as a numeric id.
        /// </summary>
        public string CustomerId { get; set; }
        public string SaleerId { get; set; }
        public string Email { get; set; }
        public string Pwd { get; set; }
        public string Token { get; set; }
    }
}
