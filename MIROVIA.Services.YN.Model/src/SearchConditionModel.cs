/*
 * Holds three optional string filters for a default document search.
 */
namespace MIROVIA.Services.YN.Model
{
    /// <summary>
    /// 单据默认查询条件
    /// </summary>
    public class SearchConditionModel
    {
        public string FormNumber { get; set; }
        public string KeywordsValue { get; set; }
        public string ProcessStatus { get; set; }
    }
}
