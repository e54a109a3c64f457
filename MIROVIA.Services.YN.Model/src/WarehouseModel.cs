/*
 * Describes a warehouse record together with the request values that travel with it. Token and
 * Keywords sit beside the stored columns, and display names such as CompanyName and NCompanyName
 * accompany the CompanyId and NCompany values.
 */
namespace MIROVIA.Services.YN.Model
{
    /// <summary>
    /// 仓库
    /// </summary>
    public class WarehouseModel
    {
        [Field(PKField = true)]
        public long? Id { get; set; }
        public string Name { get; set; }
        public long? CompanyId { get; set; }
        public string NCompany { get; set; }
        public long? CustomerId { get; set; }
        public long? StaffId { get; set; }
        public long? CreaterId { get; set; }
        public long? ModifierId { get; set; }
        public string ModifyDate { get; set; }
        public string Token { get; set; }
        public string Number { get; set; }
        public string Address { get; set; }
        public string Contact { get; set; }
        public string Tel { get; set; }
        public string Remarks { get; set; }
        public string CompanyName { get; set; }
        /// <summary>
        /// ForbidStatus is a free string, and this class enforces no set of allowed values.
        /// </summary>
        public string ForbidStatus { get; set; }
        public string CreateDate { get; set; }
        public string NCompanyName { get; set; }
        public string Keywords { get; set; }
    }
}
