/*
 * Logs a failed operation twice: first a log4net line, then a T_SYS_ERRORLOG row inserted with
 * Dapper over a new SqlConnection. Because the file line comes first, it is kept even when the
 * database is out of reach, and a failed insert is only logged, not thrown to the caller.
 */
using System;
using System.Web.Http;
using System.Data.SqlClient;
using Dapper;
using log4net;
using MIROVIA.Services.YN.Model;
using MIROVIA.Services.YN.Library;

namespace MIROVIA.Services.YN.WebApi.Controllers
{
    /// <summary>
    /// 公共
    /// </summary>
    public class CommonController : ApiController
    {
        private static readonly ILog logger = LogManager.GetLogger("logger");

        /// <summary>
        /// 记录操作失败的错误日志
        /// </summary>
        /// <param name="userSession">当前会话，身份识别失败时可为空</param>
        /// <param name="OperateType">ErrorLogType 中的操作名</param>
        /// <param name="BillNumber">单据名称或编号</param>
        /// <param name="IsSuccess">操作是否成功</param>
        /// <param name="Message">错误信息</param>
        public static void WriteErroLog(UserSession userSession, string OperateType, string BillNumber, bool IsSuccess, string Message)
        {
            // The file line is "{OperateType} {BillNumber}：{Message}" with a full-width colon, for
            // example "Save WB01：timeout"; IsSuccess and the user are not in it.
            logger.Error(string.Format("{0} {1}：{2}", OperateType, BillNumber, Message));
            try
            {
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // A null session is stored as user id 0, and FCREATEDATE takes the database
                    // server's clock through getdate().
                    conn.Execute(@"insert into T_SYS_ERRORLOG(FUSERID,FOPERATETYPE,FBILLNUMBER,FISSUCCESS,FMESSAGE,FCREATEDATE)
                                   values(@UserId,@OperateType,@BillNumber,@IsSuccess,@Message,getdate());",
                        new { UserId = userSession == null ? 0 : userSession.UserId, OperateType, BillNumber, IsSuccess, Message });
                }
            }
            catch (Exception ex)
            {
                logger.Error("写入错误日志失败：" + ex.Message);
            }
        }
    }
}
