/*
 * A storage area row with used, total and max capacity, sequence and audit fields.
 */
namespace MIROVIA.Services.YN.Model
{
    /// <summary>
    /// 库区（仓库容量）视图
    /// </summary>
    public class V_WarehouseCapacityModel
    {
        public long? Id { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// UsedStorage is a non-nullable decimal defaulting to 0, while TotalStorage and MaxStorage
        /// are nullable. An unset used value therefore reads as 0, but unset limits read as null.
        /// </summary>
        public decimal UsedStorage { get; set; }
        public decimal? TotalStorage { get; set; }
        public decimal? MaxStorage { get; set; }
        public string SequenceNO { get; set; }
        public string Remark { get; set; }
        public long? CreaterId { get; set; }
        public string CreaterName { get; set; }
        public string CreateDate { get; set; }
        public long? ModifierID { get; set; }
        public string ModifierName { get; set; }
        public string ModifyDate { get; set; }
    }
}
