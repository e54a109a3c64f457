/*
 * Describes a staff member with company names, status and a list of post entries.
 */
using System.Collections.Generic;

namespace MIROVIA.Services.YN.Model
{
    /// <summary>
    /// 员工（T_BD_STAFF）
    /// </summary>
    public class StaffModel
    {
        public long? Id { get; set; }
        public string CompanyName { get; set; }
        public string NCompany { get; set; }
        /// <summary>
        /// Null until assigned. One staff member can hold several StaffPostModel entries.
        /// </summary>
        public List<StaffPostModel> Post { get; set; }
            public string Number { get; set; }
        public string Name { get; set; }
        public string Tel { get; set; }
        public string ForbidStatus { get; set; }
    }
}
