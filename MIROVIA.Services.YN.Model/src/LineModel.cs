/*
 * Profile data from a Line sign-in: open id, nickname, avatar URL and company.
 */
namespace MIROVIA.Services.YN.Model
{
    /// <summary>
    /// Line 登录用户信息
    /// </summary>
    public class LineModel
    {
        public string openid { get; set; }
        public string nickName { get; set; }
        public string headimgurl { get; set; }
        public string Company { get; set; }
    }
}
