/*
 * Holds an openid, nickname, avatar URL and company string for a login user.
 */
namespace MIROVIA.Services.YN.Model
{
    /// <summary>
    /// 抖音登录用户信息
    /// </summary>
    public class TikTokModel
    {
        public string openid { get; set; }
        public string nickName { get; set; }
        public string headimgurl { get; set; }
        public string Company { get; set; }
    }
}
