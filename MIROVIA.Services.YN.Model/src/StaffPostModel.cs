/*
 * One post held by a staff member, given by name, id and number.
 */
namespace MIROVIA.Services.YN.Model
{
    /// <summary>
    /// 员工岗位（T_BD_STAFFPOST）
    /// </summary>
    public class StaffPostModel
    {
        public string PostName { get; set; }
            public long? PostId { get; set; }
        public string PostNumber { get; set; }
    }
}
