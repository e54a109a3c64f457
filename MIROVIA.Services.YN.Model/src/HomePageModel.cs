/*
 * Holds one home-page statistic: a number, a status in two text forms, and its count.
 */
namespace MIROVIA.Services.YN.Model
{
    /// <summary>
    /// 首页统计（编号、状态、数量）
    /// </summary>
    public class HomePageModel
    {
        public string Number { get; set; }
        public string Status { get; set; }
        public string EnStatus { get; set; }
        /// <summary>
        /// Count is a non-nullable int, so it defaults to 0.
        /// </summary>
        public int Count { get; set; }
    }
}
