/*
 * Holds the single Chinese status label marking a group that is not yet closed.
 */
namespace MIROVIA.Services.YN.Model
{
    /// <summary>
    /// 拼团状态（T_SAL_GROUP.FSTATUS）
    /// </summary>
    public class GroupStatus
    {
        public const string Untruncated = "未截团";
    }
}
