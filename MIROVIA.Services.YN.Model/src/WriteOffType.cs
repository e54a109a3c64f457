/*
 * The texts for the write-off type column; as consts, they are inlined wherever they are used.
 */
namespace MIROVIA.Services.YN.Model
{
    /// <summary>
    /// 核销类型（T_AR_WRITEOFFRECORDS.FWRITEOFFTYPE）
    /// </summary>
    public class WriteOffType
    {
        public const string ReceivableReceiptBalance = "收款单核销";
        public const string OnlineBalance = "充值";
    }
}
