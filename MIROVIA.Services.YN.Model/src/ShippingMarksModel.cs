/*
 * Combines shipping mark record columns with request fields for token, keyword search and paging.
 * One object can therefore act as both query input and result.
 */
namespace MIROVIA.Services.YN.Model
{
    /// <summary>
    /// 唛头（T_BD_SHIPPINGMARKS）
    /// </summary>
    public class ShippingMarksModel
    {
        /// <summary>
        /// Token, Keywords, page and limit are request fields, not mark columns. page and limit are
        /// non-nullable ints that default to 0 when unset.
        /// </summary>
        public string Token { get; set; }
        public string Keywords { get; set; }
        public int page { get; set; }
        public int limit { get; set; }
        /// <summary>
        /// Id is the only property in this class marked Field(PKField = true).
        /// </summary>
        [Field(PKField = true)]
        public long? Id { get; set; }
        public string Number { get; set; }
        public long? CustomerId { get; set; }
        /// <summary>
        /// IsDefault and IsSave are strings, not booleans, so comparisons depend on the exact text
        /// stored.
        /// </summary>
        public string IsDefault { get; set; }
        public string IsSave { get; set; }
        public string Ticket { get; set; }
        public string Tag { get; set; }
        public string type { get; set; }
        public string ReceveCompany { get; set; }
        /// <summary>
        /// ShipToCountry holds an id as long?, while ShipToCountryName carries the display text
        /// separately.
        /// </summary>
        public long? ShipToCountry { get; set; }
        public string ShipToState { get; set; }
        public string ShipToCity { get; set; }
        public string ShipToArea { get; set; }
        public string Street { get; set; }
        public string ShipToAddr { get; set; }
        public string ShipToPostCode { get; set; }
        public string ShipToContact { get; set; }
        public string ShipToTel { get; set; }
        public string ShipToEmail { get; set; }
        public long? SaleerId { get; set; }
        public long? CreaterId { get; set; }
        public long? ModifierId { get; set; }
        public string ModifyDate { get; set; }
        public string CustomerName { get; set; }
        public string CustomerNumber { get; set; }
        public string ShipToCountryName { get; set; }
        public string SalesMan { get; set; }
        public string Remarks { get; set; }
        public string ForbidStatus { get; set; }
        public string CompanyId { get; set; }
    }
}
