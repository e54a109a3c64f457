/*
 * Carries the parameters of a generic query, edit or import request. These cover the target table
 * and joins, selected and grouped fields, sort, paging, filter text, submitted values and arrays,
 * and fields allowed to change. Import headers, columns and duplicate-check fields, row and column
 * indexes, and a delete count are included too. Several property names end in a Chinese gloss, and
 * that gloss is part of the identifier.
 */
namespace MIROVIA.Services.YN.Model
{
    /// <summary>
    /// 通用增删改查 / 导入的请求条件（字段名带中文说明）
    /// </summary>
    public class Conditions
    {
        public string Token { get; set; }
        public bool IsClient { get; set; }
        public bool IsServer { get; set; }
        /// <summary>
        /// Both a Token string and a UserSession object travel with the request.
        /// </summary>
        public UserSession userSession { get; set; }
        public string type { get; set; }
        public string sbcs识别参数 { get; set; }
        public string bm表名 { get; set; }
        public string withTable { get; set; }
        public string SelectField { get; set; }
        /// <summary>
        /// GrouByField is spelled as it stands; name-based binding must use that exact name.
        /// </summary>
        public string GrouByField { get; set; }
        public string sidx { get; set; }
        /// <summary>
        /// page and limit bind as 0 when a request omits them.
        /// </summary>
        public int page { get; set; }
        public int limit { get; set; }
        public string fhdtj返回的条件 { get; set; }
        /// <summary>
        /// Submitted values and arrays are typed object, so their runtime shape depends on the
        /// deserializer; consumers must cast or convert them.
        /// </summary>
        public object qttjz前台提交值 { get; set; }
        public object tjdsz提交的数组 { get; set; }
        public string[] yxczdzd允许操作的字段 { get; set; }
        public string qtyj其它语句 { get; set; }
        public string ids { get; set; }
        public string[] drbt导入表头 { get; set; }
        public string[] drblzd导入表列字段 { get; set; }
        public string[] cczd查重字段 { get; set; }
        /// <summary>
        /// rowIndex, columIndex and the delete count are plain ints and default to 0 when not sent.
        /// </summary>
        public int rowIndex { get; set; }
        public int columIndex { get; set; }
        public string setFixedValue { get; set; }
        public string copyField { get; set; }
        public int schs删除行数 { get; set; }
        public string xxzd消息字段 { get; set; }
        public string ycxbm要查询的表名 { get; set; }
        public string ycxbl要查询的表列 { get; set; }
    }
}
