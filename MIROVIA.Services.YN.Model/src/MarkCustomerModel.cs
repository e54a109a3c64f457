/*
 * Links a shipping mark to a customer and a salesperson; a Token travels with the request.
 */
namespace MIROVIA.Services.YN.Model
{
    /// <summary>
    /// 唛头关联客户（T_BD_MARKS_CUSTOMER）
    /// </summary>
    public class MarkCustomerModel
    {
        public string Token { get; set; }
        /// <summary>
        /// Id is flagged as the key by the Field attribute with PKField set to true.
        /// </summary>
        [Field(PKField = true)]
        public long? Id { get; set; }
        public string Mark { get; set; }
        public string Marks { get; set; }
        public string WaybillMark { get; set; }
        public long? CustomerId { get; set; }
        public string CustomerName { get; set; }
        public string CustomerNumber { get; set; }
        public long? SaleerId { get; set; }
    }
}
