/*
 * Filters and returns channel express numbers with supplier and creator data.
 */
using System;
namespace MIROVIA.Services.YN.Model
{
    /// <summary>
    /// 渠道单号视图（查询条件与结果）
    /// </summary>
    public class V_ChannelNo
    {
        public long? ChannelSupplierId { get; set; }
        public string ExpressNo { get; set; }
        /// <summary>
        /// Used is a string, not a bool.
        /// </summary>
        public string Used { get; set; }
        public long? Id { get; set; }
        public string CreaterName { get; set; }
        public string ChannelSupplierName { get; set; }
        /// <summary>
        /// FCREATEDATE is a DateTime?, while most models here keep dates as strings.
        /// </summary>
        public DateTime? FCREATEDATE { get; set; }
        public long? FCREATERID { get; set; }
    }
}
