/*
 * An import request holding a token, a file path, and an Id kept as a string rather than a number.
 */
namespace MIROVIA.Services.YN.Model
{
    /// <summary>
    /// 导入文件（柜子相关导入）
    /// </summary>
    public class ImportFilePath
    {
        public string Token { get; set; }
        public string FilePath { get; set; }
        public string Id { get; set; }
    }
}
