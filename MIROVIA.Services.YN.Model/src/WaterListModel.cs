/*
 * Each row ties one Amount to a receipt, a receivable and a waybill through nullable ids, with
 * WriteOffSeq as a separate nullable number. Nothing here checks that the ids are set or that the
 * amount is positive.
 */
namespace MIROVIA.Services.YN.Model
{
    /// <summary>
    /// 收款单水单行（核销到应收单/收货单的金额）
    /// </summary>
    public class WaterListModel
    {
        public long? ReceiptId { get; set; }
        public long? ReceivableId { get; set; }
        public long? WayBillId { get; set; }
        public long? WriteOffSeq { get; set; }
        public decimal? Amount { get; set; }
        public string Number { get; set; }
        public string InsideNO { get; set; }
    }
}
