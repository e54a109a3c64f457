using System.Collections.Generic;

namespace MIROVIA.Services.YN.Model
{
    /// <summary>
    /// 收货单明细批量操作（Id 为分类等目标 Id，IdList 为所选 Id / 单号）
    /// </summary>
    public class BatchWaybillVolumeModel
    {
        public string Token { get; set; }
        public long? Id { get; set; }
        public List<string> IdList { get; set; }
    }
}
