/*
 * Carries an order's number, status, amount, string dates and serial number plus a Token;
 * orderAmount alone is a non-nullable decimal, so it reads 0 when unset.
 */
namespace MIROVIA.Services.YN.Model
{
    /// <summary>
    /// 合利宝响应（回调）内容
    /// </summary>
    public class HLBResponseContent
    {
        public string orderNo { get; set; }
        public string productCode { get; set; }
        public string orderStatus { get; set; }
        public decimal orderAmount { get; set; }
        public string createDate { get; set; }
        public string finishDate { get; set; }
        public string serialNumber { get; set; }
        public string Token { get; set; }
    }
}
