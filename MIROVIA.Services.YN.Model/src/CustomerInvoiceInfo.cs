/*
 * Serves two roles: a container export record row and a query input. Record columns sit beside the
 * filter and paging fields Company, BegEndDate, page and limit. Id is flagged as the primary key.
 */
namespace MIROVIA.Services.YN.Model
{
    /// <summary>
    /// 客户柜子导出记录（T_BD_CONTAINER_EXPORT）/ 客户待导出批次查询
    /// </summary>
    public class CustomerInvoiceInfo
    {
        public string Token { get; set; }
        [Field(PKField = true)]
        public long? Id { get; set; }
        public long? ContainerId { get; set; }
        public string InsideNO { get; set; }
        public string LoadingDate { get; set; }
        public long? CustomerId { get; set; }
        public string CustomerNumber { get; set; }
        public string InvoiceNo { get; set; }
        public string IsExportContainer { get; set; }
        public string IsExportInvoice { get; set; }
        public int? AuditStatus { get; set; }
        public long? SalerId { get; set; }
        public string Company { get; set; }
        /// <summary>
        /// BegEndDate packs a date range into a single string, so splitting it into two dates is
        /// left to whoever reads it.
        /// </summary>
        public string BegEndDate { get; set; }
        /// <summary>
        /// page and limit are non-nullable ints, so they read as 0 when a request leaves them out.
        /// </summary>
        public int page { get; set; }
        public int limit { get; set; }
    }
}
