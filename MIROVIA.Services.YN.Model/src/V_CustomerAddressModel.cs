/*
 * Serves as both the filter and the result row for customer addresses. It carries Token, keyword,
 * form and paging inputs beside the address columns.
 */
namespace MIROVIA.Services.YN.Model
{
    /// <summary>
    /// 客户收货地址视图（查询条件与结果）
    /// </summary>
    public class V_CustomerAddressModel
    {
        /// <summary>
        /// CustomerId is a string here, unlike the long? ids in most models.
        /// </summary>
        public string CustomerId { get; set; }
        public string Contact { get; set; }
        public string Tag { get; set; }
        /// <summary>
        /// FormNO, Keywords, Token, page and limit are request fields. page and limit default to 0
        /// when unset.
        /// </summary>
        public string FormNO { get; set; }
        public string Keywords { get; set; }
        public string Token { get; set; }
        public int page { get; set; }
        public int limit { get; set; }
        /// <summary>
        /// ShipToArea and Area are separate properties, and the class does not keep them in step.
        /// </summary>
        public string ShipToArea { get; set; }
        public string Street { get; set; }
        public string Type { get; set; }
        /// <summary>
        /// Id is long? and carries no Field attribute.
        /// </summary>
        public long? Id { get; set; }
        public string CustomerName { get; set; }
        public string CustomerNumber { get; set; }
        /// <summary>
        /// CountryId, CountryName, CountryNumber and CountryNameEn describe the country in four
        /// separate properties.
        /// </summary>
        public long? CountryId { get; set; }
        public string CountryName { get; set; }
        public string CountryNumber { get; set; }
        public string Email { get; set; }
        public string IsDefault { get; set; }
        public string State { get; set; }
        public string City { get; set; }
        public string Area { get; set; }
        public string PostCode { get; set; }
        public string Phone { get; set; }
        public string Address { get; set; }
        public string CreateDate { get; set; }
        public string CountryNameEn { get; set; }
        public string ReceveCompany { get; set; }
    }
}
