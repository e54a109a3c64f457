/*
 * Describes a support-info entry with its type, ordering, status and audit fields.
 */
namespace MIROVIA.Services.YN.Model
{
    /// <summary>
    /// 辅助资料（T_BD_SUPPORTINFO）
    /// </summary>
    public class SupportInfoModel
    {
        /// <summary>
        /// Id is the only property in this class marked Field(PKField = true).
        /// </summary>
        [Field(PKField = true)]
        public long? Id { get; set; }
        public string Number { get; set; }
        public string Name { get; set; }
        public string EName { get; set; }
        public string Code { get; set; }
        public string IsDefault { get; set; }
        /// <summary>
        /// CompanyId is a string here, not a numeric id.
        /// </summary>
        public string CompanyId { get; set; }
        /// <summary>
        /// The type appears three ways: a number string here, plus SupportInfoTypeId and
        /// SupportInfoTypeName below. The class does not keep them consistent.
        /// </summary>
        public string SupporInfoTypeNumber { get; set; }
        public string Remarks { get; set; }
        /// <summary>
        /// Seq is int?, so unordered entries may carry null.
        /// </summary>
        public int? Seq { get; set; }
        public long? SupportInfoTypeId { get; set; }
        public string SupportInfoTypeName { get; set; }
        public string ForbidStatus { get; set; }
        public string ForbidderName { get; set; }
        /// <summary>
        /// Forbiddate, ModifyDate and CreateDate are strings, so no date parsing happens here.
        /// </summary>
        public string Forbiddate { get; set; }
        public string ModiferName { get; set; }
        public string ModifyDate { get; set; }
        public string CreaterName { get; set; }
        public string CreateDate { get; set; }
    }
}
