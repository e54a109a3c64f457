/*
 * Serves as both the filter and the result row for shelves, with area, shelf, location, level and
 * audit fields.
 */
using System;
namespace MIROVIA.Services.YN.Model
{
    /// <summary>
    /// 货架视图（查询条件与结果）
    /// </summary>
    public class V_ShelfModel
    {
        public string Area { get; set; }
        public string Shelf { get; set; }
        public string Location { get; set; }
        /// <summary>
        /// Level is int?, so null means no level filter.
        /// </summary>
        public int? Level { get; set; }
        /// <summary>
        /// CreateDateFrom is a string filter, while CreateDate and ModifyDate are DateTime?, so
        /// callers must convert between the two formats.
        /// </summary>
        public string CreateDateFrom { get; set; }
        public long? Id { get; set; }
        public string Remark { get; set; }
        public DateTime? CreateDate { get; set; }
        public DateTime? ModifyDate { get; set; }
        public string CreateUser { get; set; }
        public string ModifyUser { get; set; }
    }
}
