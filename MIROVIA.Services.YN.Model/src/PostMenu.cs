/*
 * Menu rights for a post or a staff member: their Ids, the list of granted menu Ids, and creator
 * info.
 */
using System.Collections.Generic;

namespace MIROVIA.Services.YN.Model
{
    /// <summary>
    /// 岗位（员工）菜单权限
    /// </summary>
    public class PostMenu
    {
        public long? PostId { get; set; }
        public long? StaffId { get; set; }
        /// <summary>
        /// MenuIdCollection holds ints, while MenuModel.Id is a nullable long.
        /// </summary>
        public List<int> MenuIdCollection { get; set; }
        public long? CreaterId { get; set; }
        public string CreateDate { get; set; }
    }
}
