/*
 * Carries one customer address as a flat bag of settable properties. Nullable ids stay null when
 * unset, and every text field is a plain string with no validation or default. Id is the one
 * property flagged as primary key.
 */
namespace MIROVIA.Services.YN.Model
{
    /// <summary>
    /// 客户地址（存为唛头 T_BD_SHIPPINGMARKS）
    /// </summary>
    public class CustomerAddressModel
    {
        public string Token { get; set; }
        /// <summary>
        /// The Field attribute with PKField set to true is metadata read through reflection, and it
        /// marks only the Id property below.
        /// </summary>
        [Field(PKField = true)]
        public long? Id { get; set; }
        public long? CustomerId { get; set; }
        public string CustomerNumber { get; set; }
        public string Contact { get; set; }
        public string Phone { get; set; }
        public string Email { get; set; }
        public string ReceveCompany { get; set; }
        public long? CountryId { get; set; }
        public string State { get; set; }
        public string City { get; set; }
        public string Area { get; set; }
        public string Street { get; set; }
        public string Address { get; set; }
        public string PostCode { get; set; }
        /// <summary>
        /// IsDefault is a string rather than a bool, so the accepted values depend on whatever the
        /// reading and writing code agree on.
        /// </summary>
        public string IsDefault { get; set; }
        public string type { get; set; }
        public string Ticket { get; set; }
        public long? CreaterId { get; set; }
        public long? ModifierId { get; set; }
        public string ModifyDate { get; set; }
    }
}
