/*
 * One report row: a date string and five nullable daily counts.
 */
namespace MIROVIA.Services.YN.Model
{
    /// <summary>
    /// 每日统计报表
    /// </summary>
    public class StatisticalReportModel
    {
        public string CreateDate { get; set; }
        /// <summary>
        /// The counts are int?, so a missing count is null rather than 0.
        /// </summary>
        public int? NewCustomer { get; set; }
        public int? NewForecast { get; set; }
        public int? NewWaybill { get; set; }
        public int? DeliveryWaybill { get; set; }
        public int? NewWarehousingExpress { get; set; }
    }
}
