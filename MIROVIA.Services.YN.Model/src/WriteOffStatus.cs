/*
 * The status texts kept in the status columns; as const fields, their values are copied into every
 * assembly that compiles against them.
 */
namespace MIROVIA.Services.YN.Model
{
    /// <summary>
    /// 核销状态（应收、运单费用的 FWRITEOFFSTATUS，对账单的 FSTATUS）
    /// </summary>
    public class WriteOffStatus
    {
        public const string ToBeVerified = "待确认";
        public const string Verified = "已确认";
        public const string WaterBill = "水单";
        public const string Portion = "部分";
        public const string Complete = "完全";
    }
}
