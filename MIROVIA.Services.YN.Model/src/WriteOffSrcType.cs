/*
 * Holds the text stored as a write-off record's source type.
 */
namespace MIROVIA.Services.YN.Model
{
    /// <summary>
    /// 核销来源单据类型（T_AR_WRITEOFFRECORDS.FSRCTYPE）
    /// </summary>
    public class WriteOffSrcType
    {
        public const string Receivable = "应收单";
    }
}
