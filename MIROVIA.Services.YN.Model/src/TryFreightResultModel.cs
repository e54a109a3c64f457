/*
 * A freight trial result with an online flag string and two nullable amounts.
 */
namespace MIROVIA.Services.YN.Model
{
    /// <summary>
    /// 试算运费结果
    /// </summary>
    public class TryFreightResultModel
    {
        public string IsOnLine { get; set; }
        public decimal? Freight { get; set; }
        public decimal? TotalAmount { get; set; }
    }
}
