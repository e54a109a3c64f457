/*
 * An export request: a token and an array of bill Ids.
 */
namespace MIROVIA.Services.YN.Model
{
    /// <summary>
    /// 到货收货单导出
    /// </summary>
    public class ReachWayBillModels
    {
        public string Token { get; set; }
        public long[] Ids { get; set; }
    }
}
