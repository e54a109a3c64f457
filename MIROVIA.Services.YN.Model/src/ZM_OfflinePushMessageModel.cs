/*
 * Every field is a string, time included, so binding a message neither parses nor checks anything;
 * name-based binding has to match these snake_case names.
 */
namespace MIROVIA.Services.YN.Model
{
    /// <summary>
    /// 小程序客服消息推送（原始字段）
    /// </summary>
    public class ZM_OfflinePushMessageModel
    {
        public string openid { get; set; }
        public string nick_name { get; set; }
        public string user_name { get; set; }
        public string scene { get; set; }
        public string content { get; set; }
        public string time { get; set; }
        public string channel_path { get; set; }
        public string long_channel_path { get; set; }
    }
}
