/*
 * Stores and reads offline push messages. AddOfflinePushMessage forces each new row to unread and
 * takes the company from the login session, ModifyOfflinePushMessage changes only the status and
 * modify time of one row by Id, and QueryOfflinePushMessage combines optional exact-match filters
 * with one keyword search. Each method logs and rethrows its exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;
using Dapper;
using MIROVIA.Services.YN.Library;
using MIROVIA.Services.YN.Model;

namespace MIROVIA.Services.YN.DAL
{
    /// <summary>
    /// 离线推送消息（T_BD_OFFLINEPUSHMESSAGE）：用户离线时由外部推送过来的消息，
    /// 客户端读取后回执状态（Status：0 未读，1 已读）。
    /// </summary>
    public class OfflinePushMessageDALHelper
    {
        private static readonly log4net.ILog logger = log4net.LogManager.GetLogger("logger");

        /// <summary>
        /// 添加离线推送消息
        /// </summary>
        /// <param name="offlinePushMessageModel"></param>
        /// <param name="userSession">只用 LoginCompany（按访问域名得到的公司）</param>
        /// <returns></returns>
        public static bool AddOfflinePushMessage(OfflinePushMessageModel offlinePushMessageModel, UserSession userSession)
        {
            bool result = false;
            try
            {
                if (offlinePushMessageModel == null) throw new Exception("插入内容不能为空！");
                // OpenId is the only required field; a message without it is rejected before
                // anything else is touched.
                if (string.IsNullOrWhiteSpace(offlinePushMessageModel.OpenId)) throw new Exception("消息的openid不能为空！");

                offlinePushMessageModel.Id = null;
                // Whatever the caller sent, a new message starts with status "0" and no Id, so the
                // database assigns the key.
                offlinePushMessageModel.Status = "0";
                // The session's LoginCompany overrides the CompanyName sent in; without a session,
                // or with a blank LoginCompany, the caller's value is kept.
                if (userSession != null && !string.IsNullOrWhiteSpace(userSession.LoginCompany))
                    offlinePushMessageModel.CompanyName = userSession.LoginCompany;

                // Column and value lists come from the model's properties after the overrides
                // above; an empty column list is rejected.
                SearchFormateModel searchFormate = CommonFunctionHelper.GetSearchFormate(offlinePushMessageModel);
                if (searchFormate == null || string.IsNullOrWhiteSpace(searchFormate.InsertField))
                    throw new Exception("插入内容不能为空！");

                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    string insertSQL = $@"insert T_BD_OFFLINEPUSHMESSAGE {searchFormate.InsertField}
                                                values {searchFormate.InsertValue};SELECT SCOPE_IDENTITY();";
                    // SCOPE_IDENTITY returns the new FID, and the result is true only when it is
                    // positive.
                    long id = conn.QueryFirstOrDefault<long>(insertSQL, offlinePushMessageModel);
                    result = id > 0;
                }
            }
            catch (Exception ex)
            {
                logger.Error("AddOfflinePushMessage error", ex);
                throw ex;
            }
            return result;
        }

        /// <summary>
        /// 离线推送消息状态回执：按 Id 改状态（Status 为空时记为已读 "1"）
        /// </summary>
        /// <param name="offlinePushMessageModel"></param>
        /// <returns></returns>
        public static bool ModifyOfflinePushMessage(OfflinePushMessageModel offlinePushMessageModel)
        {
            bool result = false;
            try
            {
                if (offlinePushMessageModel == null || offlinePushMessageModel.Id == null || offlinePushMessageModel.Id <= 0)
                    throw new Exception("更新时不能没有主键！");
                // A blank or missing Status becomes "1"; any other value is trimmed and stored as
                // given, so a caller can also set a message back to "0".
                string status = string.IsNullOrWhiteSpace(offlinePushMessageModel.Status) ? "1" : offlinePushMessageModel.Status.Trim();

                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // Only FSTATUS and FMODIFYDATE change, and the modify time comes from the
                    // database clock.
                    int count = conn.Execute(@"update T_BD_OFFLINEPUSHMESSAGE set FSTATUS=@Status,FMODIFYDATE=getdate() where FID=@Id;",
                        new { Status = status, Id = offlinePushMessageModel.Id });
                    // No matching row is reported as an exception rather than as false.
                    if (count <= 0) throw new Exception("离线推送消息不存在！");
                    result = true;
                }
            }
            catch (Exception ex)
            {
                logger.Error("ModifyOfflinePushMessage error", ex);
                throw ex;
            }
            return result;
        }

        /// <summary>
        /// 查询离线推送消息
        /// </summary>
        /// <param name="offlinePushMessageModel">条件：Id、OpenId、Status、Scene、CompanyName、Keywords（昵称、用户名、内容模糊）</param>
        /// <returns></returns>
        public static List<OfflinePushMessageModel> QueryOfflinePushMessage(OfflinePushMessageModel offlinePushMessageModel)
        {
            List<OfflinePushMessageModel> result = new List<OfflinePushMessageModel>();
            try
            {
                // A null filter means no conditions, which returns every message, newest first.
                if (offlinePushMessageModel == null) offlinePushMessageModel = new OfflinePushMessageModel();
                DynamicParameters parameters = new DynamicParameters();
                string wheresql = " 1=1 ";
                if (offlinePushMessageModel.Id != null && offlinePushMessageModel.Id > 0)
                {
                    wheresql += " and a.FID=@Id ";
                    parameters.Add("Id", offlinePushMessageModel.Id);
                }
                if (!string.IsNullOrWhiteSpace(offlinePushMessageModel.OpenId))
                {
                    // OpenId, Status, Scene and CompanyName are exact matches on trimmed values;
                    // only Keywords uses a substring match.
                    wheresql += " and a.FOPENID=@OpenId ";
                    parameters.Add("OpenId", offlinePushMessageModel.OpenId.Trim());
                }
                if (!string.IsNullOrWhiteSpace(offlinePushMessageModel.Status))
                {
                    wheresql += " and a.FSTATUS=@Status ";
                    parameters.Add("Status", offlinePushMessageModel.Status.Trim());
                }
                if (!string.IsNullOrWhiteSpace(offlinePushMessageModel.Scene))
                {
                    wheresql += " and a.FSCENE=@Scene ";
                    parameters.Add("Scene", offlinePushMessageModel.Scene.Trim());
                }
                if (!string.IsNullOrWhiteSpace(offlinePushMessageModel.CompanyName))
                {
                    wheresql += " and a.FCOMPANYNAME=@CompanyName ";
                    parameters.Add("CompanyName", offlinePushMessageModel.CompanyName.Trim());
                }
                if (!string.IsNullOrWhiteSpace(offlinePushMessageModel.Keywords))
                {
                    wheresql += " and (a.FNICKNAME like @Keywords or a.FUSERNAME like @Keywords or a.FCONTENT like @Keywords) ";
                    // The keyword "order" becomes "%order%" and is tried against the nickname,
                    // user name and content, and a match in any one of them is enough.
                    parameters.Add("Keywords", string.Format("%{0}%", offlinePushMessageModel.Keywords.Trim()));
                }

                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // Dates are formatted with style 20 as yyyy-mm-dd hh:mi:ss text; FID
                    // descending puts the newest rows first.
                    string selectSQL = $@"select a.FID Id,a.FOPENID OpenId,a.FNICKNAME NickName,a.FUSERNAME UserName,a.FSCENE Scene,a.FCONTENT Content
                                        ,Convert(nvarchar,a.FPUSHDATE,20) PushDate,a.FCHANNELPATH ChannelPath,a.FLONGCHANNELPATH LongChannelPath
                                        ,a.FSTATUS Status,a.FCOMPANYNAME CompanyName,Convert(nvarchar,a.FCREATEDATE,20) CreateDate
                                        from T_BD_OFFLINEPUSHMESSAGE a
                                        where {wheresql} order by a.FID desc;";
                    result = conn.Query<OfflinePushMessageModel>(selectSQL, parameters).ToList();
                }
            }
            catch (Exception ex)
            {
                logger.Error("QueryOfflinePushMessage error", ex);
                throw ex;
            }
            return result;
        }
    }
}
