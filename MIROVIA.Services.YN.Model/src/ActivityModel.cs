/*
 * Activity record whose Id carries the primary-key Field attribute; the other values are nullable
 * or string and stay null when unset.
 */
namespace MIROVIA.Services.YN.Model
{
    /// <summary>
    /// 活动（T_BD_ACTIVITY）
    /// </summary>
    public class ActivityModel
    {
        [Field(PKField = true)]
        public long? Id { get; set; }
        public string BizType { get; set; }
        public string PicUrl { get; set; }
        public long? CompanyId { get; set; }
    }
}
