/*
 * A customer record from the older system with balance, type and status, plus Token and paging
 * fields.
 */
namespace MIROVIA.Services.YN.Model
{
    /// <summary>
    /// 老系统客户（T_BD_OLDCUSTOMER）
    /// </summary>
    public class OldCustomerModel
    {
        public string Token { get; set; }
        /// <summary>
        /// page and limit are non-nullable and default to 0 if not sent.
        /// </summary>
        public int page { get; set; }
        public int limit { get; set; }
        [Field(PKField = true)]
        public long? Id { get; set; }
        public string Number { get; set; }
        public string Email { get; set; }
        public decimal? Balance { get; set; }
        public string UserType { get; set; }
        public string Reference { get; set; }
        /// <summary>
        /// CreatDate holds the creation date as a string under this exact name.
        /// </summary>
        public string CreatDate { get; set; }
        public string Status { get; set; }
    }
}
