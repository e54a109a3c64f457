/*
 * A member card definition with name, price, discount, validity days, company and audit fields,
 * plus Token and Keywords for queries.
 */
namespace MIROVIA.Services.YN.Model
{
    /// <summary>
    /// 会员卡信息
    /// </summary>
    public class MemberCardInfoModel
    {
        public string Token { get; set; }
        public long? Id { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// Forfree is a nullable int, not a bool, so its values are not fixed by this class.
        /// </summary>
        public int? Forfree { get; set; }
        public string ForbidStatus { get; set; }
        public long? CompanyId { get; set; }
        public long? CreaterId { get; set; }
        public long? ModifierId { get; set; }
        public string ModifyDate { get; set; }
            /// <summary>
            /// Price, Discount and ValidDays are nullable, and this class applies no range or
            /// default to them.
            /// </summary>
            public decimal? Price { get; set; }
        public decimal? Discount { get; set; }
        public int? ValidDays { get; set; }
        public string Remarks { get; set; }
        public string CompanyName { get; set; }
        public string CreateDate { get; set; }
        public string Keywords { get; set; }
    }
}
