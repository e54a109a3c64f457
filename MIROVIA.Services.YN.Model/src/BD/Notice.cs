/*
 * Notice record carrying a token and audit fields. Its dates and ForbidStatus are strings rather
 * than typed values, and CompanyName and CreaterName sit beside the ids as display text.
 */
namespace MIROVIA.Services.YN.Model.BD
{
    /// <summary>
    /// 公告
    /// </summary>
    public class Notice
    {
        public string Token { get; set; }
        public long? CreaterId { get; set; }
        public long? ModifierId { get; set; }
        public string ModifyDate { get; set; }
            public long? Id { get; set; }
        public string Title { get; set; }
        public string Content { get; set; }
        public long? CompanyId { get; set; }
        public string CompanyName { get; set; }
        public string ForbidStatus { get; set; }
        public string CreaterName { get; set; }
        public string CreateDate { get; set; }
    }
}
