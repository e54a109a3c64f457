/*
 * Exposes POST endpoints that add, modify, enable/disable and query loading channels, each
 * wrapping one LoadingChannelsDALHelper call in the same response envelope. Every action starts an
 * HttpResponseModel at Fail and validates the request's Token to obtain a UserSession. It then
 * copies user data from that session onto the model or passes the session on, calls the DAL, and
 * switches the code to Success only when the call reports success. Exceptions are caught inside
 * each action, turned into a Fail message carrying ex.Message, and written through
 * CommonController.WriteErroLog with whatever session is held at that point. Results and failures
 * are both reported in the JSON body rather than through the HTTP status.
 */
using System;
using System.Web.Http;
using System.Collections.Generic;
using MIROVIA.Services.YN.Model;
using MIROVIA.Services.YN.DAL;
using MIROVIA.Services.YN.Library;

namespace MIROVIA.Services.YN.WebApi.Controllers
{
    /// <summary>
    /// 配载渠道
    /// </summary>
    public class LoadingChannelsController : ApiController
    {


        /// <summary>
        /// 添加配载渠道
        /// </summary>
        /// <param name="loadingChannelsModel"></param>
        /// <returns></returns>
        [HttpPost]
        public IHttpActionResult AddLoadingChannels(LoadingChannelsModel loadingChannelsModel)
        {
            // The response starts as Fail so that an early return, or a DAL call that does not
            // report success, is returned as a failure unless a later step explicitly sets
            // Success.
            HttpResponseModel responseMsg = new HttpResponseModel();
            responseMsg.code = HttpResponseCode.Fail;

            // The session is created before the try so the catch block always has a session object
            // to log. If ValidSession throws before assigning its out parameter, this initial
            // object is the one that gets logged.
            var session = new UserSession();
            try
            {
                if (!CommonFunctionHelper.ValidSession(loadingChannelsModel.Token, out session))
                {
                    responseMsg.msg = string.Format("身份识别错误，请重新登录！");
                    return Json<HttpResponseModel>(responseMsg);
                }
                // The creator is taken from the validated session, not from the request body, so
                // any CreaterId the client sent is overwritten.
                loadingChannelsModel.CreaterId = session.UserId;
                Boolean result = LoadingChannelsDALHelper.AddLoadingChannels(loadingChannelsModel);
                // When the DAL returns false without throwing, the code stays Fail and msg is left
                // unset, because there is no else branch here.
                if (result)
                {
                    responseMsg.code = HttpResponseCode.Success;
                    responseMsg.msg = "新增配载渠道成功！";
                }
            }
            catch (Exception ex)
            {
                // ex.Message goes into the text sent to the client, while the text from
                // GetExceptionMessage goes to the error log together with the channel Name.
                responseMsg.msg = string.Format("新增配载渠道失败：{0}！", ex.Message);

                //添加日志记录
                CommonController.WriteErroLog(session, ErrorLogType.AddLoadingChannels, loadingChannelsModel.Name, false, ex.GetExceptionMessage());
            }
            return Json<HttpResponseModel>(responseMsg);
        }

        /// <summary>
        /// 修改配载渠道
        /// </summary>
        /// <param name="loadingChannelsModel"></param>
        /// <returns></returns>
        [HttpPost]
        public IHttpActionResult ModifyLoadingChannels(LoadingChannelsModel loadingChannelsModel)
        {
            HttpResponseModel responseMsg = new HttpResponseModel();
            responseMsg.code = HttpResponseCode.Fail;
            var session = new UserSession();
            try
            {
                if (!CommonFunctionHelper.ValidSession(loadingChannelsModel.Token, out session))
                {
                    responseMsg.msg = string.Format("身份识别错误，请重新登录！");
                    return Json<HttpResponseModel>(responseMsg);
                }
                loadingChannelsModel.ModifierId = session.UserId;
                // ModifyDate is stored as a string taken from the server's local clock and
                // formatted with the current culture.
                loadingChannelsModel.ModifyDate = System.DateTime.Now.ToString();
                Boolean result = LoadingChannelsDALHelper.ModifyLoadingChannels(loadingChannelsModel);
                if (result)
                {
                    responseMsg.code = HttpResponseCode.Success;
                    responseMsg.msg = "修改配载渠道成功！";
                }
            }
            catch (Exception ex)
            {
                responseMsg.msg = string.Format("修改配载渠道失败：{0}！", ex.Message);

                //添加日志记录
                CommonController.WriteErroLog(session, ErrorLogType.ModifyLoadingChannels, loadingChannelsModel.Name, false, ex.GetExceptionMessage());
            }
            return Json<HttpResponseModel>(responseMsg);
        }



        /// <summary>
        /// 禁用反禁用配载渠道
        /// </summary>
        /// <param name="forbiddenModel"></param>
        /// <returns></returns>
        [HttpPost]
        public IHttpActionResult ForbiddenLoadingChannels(ForbiddenModel forbiddenModel)
        {
            HttpResponseModel responseMsg = new HttpResponseModel();
            responseMsg.code = HttpResponseCode.Fail;
            var session = new UserSession();
            try
            {
                if (!CommonFunctionHelper.ValidSession(forbiddenModel.Token, out session))
                {
                    responseMsg.msg = string.Format("身份识别错误，请重新登录！");
                    return Json<HttpResponseModel>(responseMsg);
                }

                // The session itself is handed to the DAL rather than copied onto the model.
                // Unlike add and modify, a false result here gets an explicit failure message.
                Boolean result = LoadingChannelsDALHelper.ForbiddenLoadingChannels(session, forbiddenModel);
                if (result)
                {
                    responseMsg.code = HttpResponseCode.Success;
                    responseMsg.msg = "操作成功！";
                }
                else
                {
                    responseMsg.msg = "禁用/反禁用失败，请联系管理员！";
                }

            }
            catch (Exception ex)
            {
                responseMsg.msg = string.Format("禁用反禁用配载渠道：{0}！", ex.Message);

                //添加日志记录
                CommonController.WriteErroLog(session, ErrorLogType.ModifyLoadingChannels, "", false, ex.GetExceptionMessage());
            }
            return Json<HttpResponseModel>(responseMsg);
        }

        /// <summary>
        /// 查询配载渠道
        /// </summary>
        /// <param name="loadingChannelsModel"></param>
        /// <returns></returns>
        [HttpPost]
        public IHttpActionResult QueryLoadingChannels(LoadingChannelsModel loadingChannelsModel)
        {
            HttpResponseModel responseMsg = new HttpResponseModel();
            responseMsg.code = HttpResponseCode.Fail;
            var session = new UserSession();
            try
            {
                // The query accepts both token kinds. ExternalValidSession is tried first, and
                // only if it fails does ValidSession run and overwrite session through its out
                // parameter. The session that reaches the DAL is therefore the one from whichever
                // check ran last.
                if (!CommonFunctionHelper.ExternalValidSession(loadingChannelsModel.Token, out session) && !CommonFunctionHelper.ValidSession(loadingChannelsModel.Token, out session))
                {
                    responseMsg.msg = string.Format("身份识别错误，请重新登录！");
                    return Json<HttpResponseModel>(responseMsg);
                }

                // When the caller has an AllCompany value and asks with IsViewChannel "1", the
                // filter is rewritten: NCompany receives AllCompany and IsViewChannel is cleared.
                // For example, IsViewChannel "1" with AllCompany set yields NCompany = AllCompany
                // and IsViewChannel = null, whereas IsViewChannel "0" leaves both unchanged. The
                // null check covers a validator that hands back a null session.
                if (session != null && !string.IsNullOrWhiteSpace(session.AllCompany) && loadingChannelsModel.IsViewChannel == "1")
                {
                    loadingChannelsModel.NCompany = session.AllCompany;
                    loadingChannelsModel.IsViewChannel = null;
                }

                List<LoadingChannelsModel> result = LoadingChannelsDALHelper.QueryLoadingChannels(loadingChannelsModel, session);
                // Whatever list the DAL returns, including an empty one, is sent as data with
                // Success.
                responseMsg.code = HttpResponseCode.Success;
                responseMsg.data = result;
            }
            catch (Exception ex)
            {
                responseMsg.msg = string.Format("查询配载渠道异常：{0}！", ex.Message);

                //添加日志记录
                CommonController.WriteErroLog(session, ErrorLogType.QueryLoadingChannels, "", false, ex.GetExceptionMessage());
            }
            return Json<HttpResponseModel>(responseMsg);
        }


    }
}
