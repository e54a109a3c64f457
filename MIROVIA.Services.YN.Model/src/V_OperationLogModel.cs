/*
 * Operation log filter by document Id with token, plus the log's text columns.
 */
namespace MIROVIA.Services.YN.Model
{
    /// <summary>
    /// 操作日志查询条件（按单据 Id）
    /// </summary>
    public class V_OperationLogModel
    {
        /// <summary>
        /// Id is a non-nullable long, so an unset filter sends 0.
        /// </summary>
        public long Id { get; set; }
        public string Token { get; set; }
        public string OperaterName { get; set; }
        public string OperateType { get; set; }
        public string Contents { get; set; }
        public string OperateDate { get; set; }
    }
}
