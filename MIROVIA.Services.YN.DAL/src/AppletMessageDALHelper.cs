/*
 * Records outgoing mini-program push messages as rows of T_BD_PUSH marked not pushed; nothing here
 * sends them. AddPushMessage writes one row for the model's openid. AddAllPushMessage writes one
 * row per recipient inside a transaction: the model's trimmed openid, or every distinct non-blank
 * openid of a customer not forbidden. Both build each row through ToParameters, which serializes
 * the model with ContentJson and stamps the recipient into the JSON, and both use InsertSql.
 * Failures are logged with the model as JSON and then rethrown.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Data.SqlClient;
using Dapper;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using MIROVIA.Services.YN.Library;
using MIROVIA.Services.YN.Model;

namespace MIROVIA.Services.YN.DAL
{
    /// <summary>
    /// 小程序推送消息（T_BD_PUSH）：业务操作把要发给客户的消息记下来（ISPUSH 为 "未推送"），
    /// 由发送方取出发送后改为 "已推送"。FCONTENT 是消息的 JSON，键名一律小写
    /// （到货快递按 "expressno" 查它的入库推送）。
    /// </summary>
    public class AppletMessageDALHelper
    {
        private static readonly log4net.ILog logger = log4net.LogManager.GetLogger("logger");

        /// <summary>
        /// 未推送
        /// </summary>
        public const string NotPushed = "未推送";

        /// <summary>
        /// 记一条要推送给某个客户（openid）的消息
        /// </summary>
        /// <param name="appletMessageModel"></param>
        /// <param name="userSession">可为空；有值时记录创建人</param>
        /// <returns></returns>
        public static bool AddPushMessage(AppletMessageModel appletMessageModel, UserSession userSession)
        {
            bool result = false;
            try
            {
                // Only a null model or a blank openid is refused here; unlike AddAllPushMessage, a
                // message with no body at all is still stored, and the openid is stored untrimmed.
                if (appletMessageModel == null) throw new Exception("推送内容不能为空！");
                if (string.IsNullOrWhiteSpace(appletMessageModel.openid)) throw new Exception("推送消息的openid不能为空！");

                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // Single-row insert on a connection Dapper opens for the call; true when a row
                    // is reported.
                    int count = conn.Execute(InsertSql, ToParameters(appletMessageModel, appletMessageModel.openid, userSession));
                    result = count > 0;
                }
            }
            catch (Exception ex)
            {
                logger.Error("AddPushMessage error:" + StringUtils.JsonToString(appletMessageModel), ex);
                throw ex;
            }
            return result;
        }

        /// <summary>
        /// 推送给全部客户：openid 有值时只给该客户，否则给所有绑定了微信（FOPENID 不为空）且未禁用的客户各记一条
        /// </summary>
        /// <param name="appletMessageModel"></param>
        /// <returns></returns>
        public static bool AddAllPushMessage(AppletMessageModel appletMessageModel)
        {
            IDbTransaction trans = null;
            bool result = false;
            try
            {
                if (appletMessageModel == null) throw new Exception("推送内容不能为空！");
                // At least one of Remarks, Boby or Title must be non-blank, so a model carrying
                // only a template id is refused.
                if (string.IsNullOrWhiteSpace(appletMessageModel.Remarks) && string.IsNullOrWhiteSpace(appletMessageModel.Boby)
                    && string.IsNullOrWhiteSpace(appletMessageModel.Title))
                    throw new Exception("推送内容不能为空！");

                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (conn.State == ConnectionState.Closed) conn.Open();
                    trans = conn.BeginTransaction();

                    List<string> openIds = new List<string>();
                    if (!string.IsNullOrWhiteSpace(appletMessageModel.openid))
                    {
                        openIds.Add(appletMessageModel.openid.Trim());
                    }
                    else
                    {
                        // Broadcast list: distinct customer openids that are non-blank and whose
                        // forbid status is null or 0, read inside the transaction.
                        openIds = conn.Query<string>(@"select distinct FOPENID from T_BD_CUSTOMER
                                                    where isnull(FOPENID,'')<>'' and isnull(FFORBIDSTATUS,0)=0;", null, trans).ToList();
                    }
                    if (openIds.Count == 0) throw new Exception("没有可推送的客户！");

                    // Dapper runs InsertSql once per parameter object in the list and returns the
                    // summed row count, so 3 recipients normally give 3; the commit happens only
                    // when at least one row went in.
                    List<object> rows = openIds.Select(o => ToParameters(appletMessageModel, o, null)).ToList();
                    int count = conn.Execute(InsertSql, rows, trans);
                    result = count > 0;
                    if (result)
                        trans.Commit();
                    else
                        trans.Rollback();
                }
            }
            catch (Exception ex)
            {
                logger.Error("AddAllPushMessage error:" + StringUtils.JsonToString(appletMessageModel), ex);
                throw ex;
            }
            return result;
        }

        private const string InsertSql = @"insert T_BD_PUSH(FOPENID,FTEMPLATEID,FPUSHTYPE,FCONTENT,ISPUSH,FCOMPANYNAME,FCREATERID)
                                        values (@OpenId,@TemplateId,@PushType,@Content,@IsPush,@CompanyName,@CreaterId);";

        /// <summary>
        /// 一行 T_BD_PUSH 的参数；推送类型取消息的 Status（空时为 "消息"）
        /// </summary>
        private static object ToParameters(AppletMessageModel appletMessageModel, string openId, UserSession userSession)
        {
            // CreaterId falls back to 0 without a session, and broadcast rows always take that
            // path.
            return new
            {
                OpenId = openId,
                TemplateId = appletMessageModel.templateId,
                PushType = string.IsNullOrWhiteSpace(appletMessageModel.Status) ? "消息" : appletMessageModel.Status,
                Content = ContentJson(appletMessageModel, openId),
                IsPush = NotPushed,
                CompanyName = appletMessageModel.CompanyName,
                CreaterId = userSession != null ? userSession.UserId : 0
            };
        }

        /// <summary>
        /// 消息 JSON：键名小写，不带 token，空值不写
        /// </summary>
        private static string ContentJson(AppletMessageModel appletMessageModel, string openId)
        {
            // Serializes every public property of the model with Json.NET and copies each under
            // its lowercased name; two names that differ only in case end with the later value.
            JObject source = JObject.FromObject(appletMessageModel);
            JObject content = new JObject();
            foreach (JProperty property in source.Properties())
            {
                string name = property.Name.ToLowerInvariant();
                // Token is dropped in any casing, and null values are left out rather than written
                // as null, so Title "Hi" with Boby null yields "title":"Hi" and no "boby" key.
                if (name == "token" || property.Value.Type == JTokenType.Null) continue;
                content[name] = property.Value;
            }
            // Set after the loop so the recipient replaces whatever openid the model carried; in a
            // broadcast each row's JSON names its own customer.
            content["openid"] = openId;
            return content.ToString(Formatting.None);
        }
    }
}
