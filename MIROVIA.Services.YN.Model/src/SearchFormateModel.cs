/*
 * Holds five strings named for insert fields, insert values, update fields, the key field and
 * query fields. This class builds none of them.
 */
namespace MIROVIA.Services.YN.Model
{
    /// <summary>
    /// 由实体生成的插入、更新、查询字段
    /// </summary>
    public class SearchFormateModel
    {
        public string InsertField { get; set; }
        public string InsertValue { get; set; }
        public string UpdateField { get; set; }
        public string PKField { get; set; }
        public string QueryField { get; set; }
    }
}
