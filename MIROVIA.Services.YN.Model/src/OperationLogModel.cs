/*
 * One operation log entry: user, bill and table, date, operation type, text contents, a JSON
 * payload and remarks.
 */
namespace MIROVIA.Services.YN.Model
{
    /// <summary>
    /// 操作日志
    /// </summary>
    public class OperationLogModel
    {
        public long? UserId { get; set; }
        public long? BillId { get; set; }
        public string TableName { get; set; }
        public string OperateDate { get; set; }
        public string OperateType { get; set; }
        public string Contents { get; set; }
        /// <summary>
        /// JsonData is a raw string, and nothing here parses or validates it.
        /// </summary>
        public string JsonData { get; set; }
        public string Remarks { get; set; }
    }
}
