/*
 * Sales statistics filter: an optional salesperson id and two date strings.
 */
namespace MIROVIA.Services.YN.Model
{
    /// <summary>
    /// 销售数据统计条件
    /// </summary>
    public class StatisticsSaleDataModel
    {
        public long? SaleId { get; set; }
        public string DatePeriod1 { get; set; }
        public string DatePeriod2 { get; set; }
    }
}
