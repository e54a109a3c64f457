/*
 * An offline push message: recipient open id and names, scene, content, create and push dates,
 * channel paths and status, plus Token and Keywords.
 */
namespace MIROVIA.Services.YN.Model
{
    /// <summary>
    /// 离线推送消息
    /// </summary>
    public class OfflinePushMessageModel
    {
        public string Token { get; set; }
        public string OpenId { get; set; }
        public string NickName { get; set; }
        public string UserName { get; set; }
        public string Scene { get; set; }
        public string Content { get; set; }
        /// <summary>
        /// CreateDate and PushDate are strings, so no date format is enforced here.
        /// </summary>
        public string CreateDate { get; set; }
        public string PushDate { get; set; }
        public string ChannelPath { get; set; }
        public string LongChannelPath { get; set; }
            public long? Id { get; set; }
        public string Status { get; set; }
        public string CompanyName { get; set; }
        public string Keywords { get; set; }
    }
}
