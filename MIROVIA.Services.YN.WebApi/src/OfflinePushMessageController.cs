/*
 * Receives offline push messages posted in a snake_case shape, maps them into
 * OfflinePushMessageModel and stores them, and lets token holders update and list stored messages.
 * The add action takes no token. Instead it derives the company from the request URL through
 * CommonCache and passes it in a bare session to OfflinePushMessageDALHelper. The Unix time field
 * is turned into local time by GetDateTimeFrom1970Ticks.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Http;
using MIROVIA.Services.YN.DAL;
using MIROVIA.Services.YN.Library;
using MIROVIA.Services.YN.Model;
using MIROVIA.Services.YN.Model.BD;

namespace MIROVIA.Services.YN.WebApi
{
    /// <summary>
    /// 离线推送消息接口
    /// </summary>
    public class OfflinePushMessageController : ApiController
    {
        /// <summary>
        /// 添加离线推送消息
        /// </summary>
        /// <param name="m_OfflinePushMessageModel"></param>
        /// <returns></returns>
        [HttpPost]
        public IHttpActionResult AddOfflinePushMessage(ZM_OfflinePushMessageModel m_OfflinePushMessageModel)
        {
            HttpResponseModel result = new HttpResponseModel();
            result.code = HttpResponseCode.Fail;
            UserSession session = new UserSession();
            try
            {
                OfflinePushMessageModel offlinePushMessageModel = new OfflinePushMessageModel();
                // When the body is null, the empty model is still passed to the DAL with no fields
                // mapped.
                if (m_OfflinePushMessageModel != null)
                {
                    offlinePushMessageModel.OpenId = m_OfflinePushMessageModel.openid;
                    offlinePushMessageModel.NickName = m_OfflinePushMessageModel.nick_name;
                    offlinePushMessageModel.UserName = m_OfflinePushMessageModel.user_name;
                    offlinePushMessageModel.Scene = m_OfflinePushMessageModel.scene;
                    offlinePushMessageModel.Content = m_OfflinePushMessageModel.content;
                    offlinePushMessageModel.CreateDate = DateTime.Now.ToString();
                    // time is read as seconds since 1970 through Convert.ToInt32, so a value past
                    // int range throws and ends in the catch; a null value becomes 0 and maps to
                    // the epoch itself.
                    offlinePushMessageModel.PushDate = GetDateTimeFrom1970Ticks(Convert.ToInt32(m_OfflinePushMessageModel.time)).ToString();
                    offlinePushMessageModel.ChannelPath = m_OfflinePushMessageModel.channel_path;
                    offlinePushMessageModel.LongChannelPath = m_OfflinePushMessageModel.long_channel_path;

                }
                // The session handed to the DAL carries a company chosen from the lower-cased URL
                // the push arrived on, and no other session field is set.
                session.LoginCompany = CommonCache.GetCompanyName(ControllerContext.Request.RequestUri.ToString().ToLower());
                // Success needs the DAL to return true; otherwise code stays Fail with no message.
                bool isSuccess = OfflinePushMessageDALHelper.AddOfflinePushMessage(offlinePushMessageModel, session);
                if (isSuccess)
                {
                    result.code = HttpResponseCode.Success;
                    result.msg = "离线推送消息添加成功！";
                }
            }
            catch (Exception e)
            {
                result.msg = string.Format("离线推送消息添加失败：{0}！", e.Message);
            }
            return Json(result);
        }

        /// <summary>
        /// 离线推送消息状态回执
        /// </summary>
        /// <param name="offlinePushMessageModel"></param>
        /// <returns></returns>
        [HttpPost]
        public IHttpActionResult ModifyOfflinePushMessage(OfflinePushMessageModel offlinePushMessageModel)
        {
            HttpResponseModel result = new HttpResponseModel();
            result.code = HttpResponseCode.Fail;
            UserSession session = new UserSession();
            try
            {
                // ValidSession is tried first, then ExternalValidSession, and either one is
                // enough.
                if (!CommonFunctionHelper.ValidSession(offlinePushMessageModel.Token, out session) && !CommonFunctionHelper.ExternalValidSession(offlinePushMessageModel.Token, out session))
                {
                    result.msg = string.Format("身份识别错误，请重新登录！");
                    return Json(result);
                }

                // The session is checked but not passed on; the DAL gets only the posted model.
                bool isSuccess = OfflinePushMessageDALHelper.ModifyOfflinePushMessage(offlinePushMessageModel);

                if (isSuccess)
                {
                    result.code = HttpResponseCode.Success;
                    result.msg = "离线推送消息修改成功！";
                }
            }
            catch (Exception e)
            {
                result.msg = string.Format("离线推送消息修改失败：{0}！", e.Message);
            }
            return Json(result);
        }

        /// <summary>
        /// 查询离线推送消息 
        /// </summary>
        /// <param name="offlinePushMessageModel"></param>
        /// <returns></returns>
        [HttpPost]
        public IHttpActionResult QueryOfflinePushMessage(OfflinePushMessageModel offlinePushMessageModel)
        {
            HttpResponseModel result = new HttpResponseModel();
            result.code = HttpResponseCode.Fail;
            UserSession session = new UserSession();
            try
            {
                if (!CommonFunctionHelper.ValidSession(offlinePushMessageModel.Token, out session) && !CommonFunctionHelper.ExternalValidSession(offlinePushMessageModel.Token, out session))
                {
                    result.msg = string.Format("身份识别错误，请重新登录！");
                    return Json(result);
                }
                // The posted model is passed straight to the DAL as the query argument, and the
                // session is not.
                List<OfflinePushMessageModel> listOfflinePushMessageModel = OfflinePushMessageDALHelper.QueryOfflinePushMessage(offlinePushMessageModel);
                result.data = listOfflinePushMessageModel;
                result.code = HttpResponseCode.Success;
            }
            catch (Exception e)
            {
                result.msg = string.Format("离线推送消息查询失败：{0}！", e.Message);
            }
            return Json(result);
        }

        /// <summary>
        /// 时间戳转为c#格式时间
        /// </summary>
        /// <param name="timeStamp">Unix时间戳格式</param>
        /// <returns>C#格式时间</returns>
        private DateTime ConvertStringToDateTime(string timeStamp)
        {
            // The epoch is treated as UTC and shifted into the server's local time zone, so the
            // result is a local wall-clock time.
            DateTime dtStart = TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1));
            // Appending four zeros multiplies by 10,000, turning milliseconds into 100-nanosecond
            // ticks: "1500" becomes 15,000,000 ticks, which is 1.5 seconds. A non-numeric string
            // makes long.Parse throw.
            long lTime = long.Parse(timeStamp + "0000");
            TimeSpan toNow = new TimeSpan(lTime);
            return dtStart.Add(toNow);
        }

        public static DateTime GetDateTimeFrom1970Ticks(long curSeconds)
        {
            // Same epoch handling as above, but the input is whole seconds: 90 gives the epoch
            // plus one minute and thirty seconds, in local time.
            DateTime dt1970 = TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1));
            return dt1970.AddSeconds(curSeconds);
        }
    }
}
