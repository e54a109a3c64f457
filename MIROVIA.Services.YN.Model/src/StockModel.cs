/*
 * Describes a stock record with address, contact and status fields. It also carries Keywords and
 * FormNO so it can be used as a query object.
 */
namespace MIROVIA.Services.YN.Model
{
    /// <summary>
    /// 仓库（T_BD_STOCK）
    /// </summary>
    public class StockModel
    {
        /// <summary>
        /// Keywords and FormNO are query inputs, not stock columns.
        /// </summary>
        public string Keywords { get; set; }
        public string FormNO { get; set; }
        /// <summary>
        /// Id is the only property in this class marked Field(PKField = true).
        /// </summary>
        [Field(PKField = true)]
        public long? Id { get; set; }
        public string Number { get; set; }
        public long? CompanyId { get; set; }
        public string NCompany { get; set; }
        public string ForbidStatus { get; set; }
        /// <summary>
        /// SaleerId is a string here, unlike the long? SaleerId in ShippingMarksModel, so moving
        /// values between them needs conversion.
        /// </summary>
        public string SaleerId { get; set; }
        public string Name { get; set; }
        public long? CountryId { get; set; }
        public string CountryNumber { get; set; }
        public string CountryName { get; set; }
        public string State { get; set; }
        public string City { get; set; }
        public string Address { get; set; }
        public string PostCode { get; set; }
        public string Contact { get; set; }
        public string Phone { get; set; }
        public string Tel { get; set; }
        public string IsSaleTel { get; set; }
        public string WorkHours { get; set; }
        public string Remarks { get; set; }
        public string CreateDate { get; set; }
        public string NCompanyName { get; set; }
    }
}
