/*
 * The customer found for a shipping mark: customer Id, two number strings, a salesperson Id and
 * the company.
 */
namespace MIROVIA.Services.YN.Model
{
    /// <summary>
    /// 唛头对应的客户
    /// </summary>
    public class MarkAddressCustomer
    {
        public long? CustomerId { get; set; }
        public string SNumber { get; set; }
        public long? SaleerId { get; set; }
        public string Company { get; set; }
        public string CSNumber { get; set; }
    }
}
