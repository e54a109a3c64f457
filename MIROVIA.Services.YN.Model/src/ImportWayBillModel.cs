/*
 * An import request holding a token, a file path and a creator Id.
 */
namespace MIROVIA.Services.YN.Model
{
    /// <summary>
    /// 导入收货单
    /// </summary>
    public class ImportWayBillModel
    {
        public string Token { get; set; }
        public string FilePath { get; set; }
        /// <summary>
        /// CreaterId is not nullable, so an omitted value becomes 0.
        /// </summary>
        public long CreaterId { get; set; }
    }
}
