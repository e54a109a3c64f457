/*
 * Has the same shape as the air price list import: a file path and an optional scheme Id.
 */
namespace MIROVIA.Services.YN.Model
{
    /// <summary>
    /// 导入海运价目表
    /// </summary>
    public class ImportMarinePriceListModel
    {
        public string FilePath { get; set; }
        public long? SchemeId { get; set; }
    }
}
