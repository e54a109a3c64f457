/*
 * Sums a container's expenses per month. It holds actual payment and total cost, each paired with
 * an _r value in RMB, plus the exchange rate and loading date.
 */
namespace MIROVIA.Services.YN.Model
{
    /// <summary>
    /// 柜子月度费用汇总（_r 为人民币部分）
    /// </summary>
    public class ContainerTotalExpenseModel
    {
        public string InsideNO { get; set; }
        public string LoadingDate { get; set; }
        public decimal? ExchangeRate { get; set; }
        public decimal? ActualPayment { get; set; }
        /// <summary>
        /// The _r values are stored as given and are not derived from ExchangeRate in this class.
        /// </summary>
        public decimal? ActualPayment_r { get; set; }
        public decimal? TotalCost { get; set; }
        public decimal? TotalCost_r { get; set; }
    }
}
