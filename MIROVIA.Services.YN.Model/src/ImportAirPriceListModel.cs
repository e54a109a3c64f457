/*
 * An import request holding the path of the file to import and an optional scheme Id.
 */
namespace MIROVIA.Services.YN.Model
{
    /// <summary>
    /// 导入空运价目表
    /// </summary>
    public class ImportAirPriceListModel
    {
        public string FilePath { get; set; }
        public long? SchemeId { get; set; }
    }
}
