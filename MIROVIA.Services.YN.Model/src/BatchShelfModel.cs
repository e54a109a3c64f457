/*
 * Describes shelf positions to add in bulk, given either as an area and shelf with level and
 * position bounds or as a comma-separated location string. It also carries a remark and the
 * creator id.
 */
namespace MIROVIA.Services.YN.Model
{
    /// <summary>
    /// 批量添加货架（区 + 架 + 层号范围 + 位置范围，或逗号分隔的位置编码）
    /// </summary>
    public class BatchShelfModel
    {
        public string Area { get; set; }
        public string Shelf { get; set; }
        public int LevelFrom { get; set; }
        public int LevelTo { get; set; }
        public int LocationFrom { get; set; }
        public int LocationTo { get; set; }
        public string Location { get; set; }
        public string Remark { get; set; }
        public long CreaterId { get; set; }
    }
}
