/*
 * An import request holding a file path and an optional customer Id.
 */
namespace MIROVIA.Services.YN.Model
{
    /// <summary>
    /// 导入快递数据
    /// </summary>
    public class ImportDataModel
    {
        public string FilePath { get; set; }
        public long? CustomerId { get; set; }
    }
}
