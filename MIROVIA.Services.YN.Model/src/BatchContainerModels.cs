/*
 * Applies one destination stock and one arrival date string to every container id in Ids; the date
 * stays a string.
 */
using System.Collections.Generic;

namespace MIROVIA.Services.YN.Model
{
    /// <summary>
    /// 柜子批量入仓（目的仓库、入仓时间）
    /// </summary>
    public class BatchContainerModels
    {
        public string Token { get; set; }
        public List<long> Ids { get; set; }
        public long? EndStockId { get; set; }
        public string ArrivalEndStockDate { get; set; }
    }
}
