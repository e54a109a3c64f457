/*
 * Plain carrier for three string values read from an authorization response; it has no behaviour.
 */
namespace MIROVIA.Services.YN.Model
{
    /// <summary>
    /// 微信网页授权 access_token 返回
    /// </summary>
    public class AccessToken
    {
        public string Access_token { get; set; }
        public string openid { get; set; }
        public string unionid { get; set; }
    }
}
