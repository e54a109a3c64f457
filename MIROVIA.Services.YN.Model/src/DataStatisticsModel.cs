/*
 * Holds one day of the seven-day dashboard figures: week and day labels as strings, and nullable
 * counts of created express items and waybills.
 */
namespace MIROVIA.Services.YN.Model
{
    /// <summary>
    /// 首页近七日统计（每日新建快递数、收货单数）
    /// </summary>
    public class DataStatisticsModel
    {
        public string weeknum { get; set; }
        public string daynum { get; set; }
        public int? ExpressCreateNumber { get; set; }
        public int? WaybillCreateNumber { get; set; }
    }
}
