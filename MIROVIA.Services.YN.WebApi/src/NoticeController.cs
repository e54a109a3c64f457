/*
 * Exposes POST actions to add, modify, list, and enable or disable notices through
 * NoticeDALHelper, wrapping each result in an HttpResponseModel returned as JSON. Add, modify and
 * enable/disable require a token accepted by ValidSession. QueryAllNotice also accepts external
 * tokens, and QueryNotice runs without a token check. Exceptions become a Fail code carrying the
 * message text.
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
    /// 公告接口
    /// </summary>
    public class NoticeController : ApiController
    {
        /// <summary>
        /// 公告添加
        /// </summary>
        /// <param name="_Notice">公告类实体</param>
        /// <returns>返回公告添加成功或失败提示信息</returns>
        [HttpPost]
        public IHttpActionResult AddNotice(Notice _Notice)
        {
            HttpResponseModel result = new HttpResponseModel();
            result.code = HttpResponseCode.Fail;
            UserSession session = new UserSession();
            try
            {
                // Any logged-in user may add a notice; unlike the member card actions, there is no
                // PostName check.
                if (!CommonFunctionHelper.ValidSession(_Notice.Token, out session))
                {
                    result.msg = string.Format("身份识别错误，请重新登录！");
                    return Json(result);
                }
                // CreaterId always comes from the session, not from the posted model.
                _Notice.CreaterId = session.UserId;
                bool isSuccess = NoticeDALHelper.AddNotice(_Notice);
                // Fail is preset, so a false return from the DAL is reported as Fail with an empty
                // msg.
                if (isSuccess)
                {
                    result.code = HttpResponseCode.Success;
                    result.msg = "公告添加成功！";
                }
            }
            catch (Exception e)
            {
                result.msg = string.Format("公告添加失败：{0}！", e.Message);
            }
            return Json(result);
        }

        /// <summary>
        /// 公告信息修改
        /// </summary>
        /// <param name="_Notice">公告类实体</param>
        /// <returns>返回修改成功或失败提示信息</returns>
        [HttpPost]
        public IHttpActionResult ModifyNotice(Notice _Notice)
        {
            HttpResponseModel result = new HttpResponseModel();
            result.code = HttpResponseCode.Fail;
            UserSession session = new UserSession();
            try
            {
                if (!CommonFunctionHelper.ValidSession(_Notice.Token, out session))
                {
                    result.msg = string.Format("身份识别错误，请重新登录！");
                    return Json(result);
                }
                _Notice.ModifierId = session.UserId;
                // ModifyDate is the server's local time, formatted with the current culture.
                _Notice.ModifyDate = DateTime.Now.ToString();
                bool isSuccess = NoticeDALHelper.ModifyNotice(_Notice);
                if (isSuccess)
                {
                    result.code = HttpResponseCode.Success;
                    result.msg = "公告修改成功！";
                }
            }
            catch (Exception e)
            {
                result.msg = string.Format("公告修改失败：{0}！", e.Message);
            }
            return Json(result);
        }

        /// <summary>
        /// 公告查询
        /// </summary>
        /// <param name="_Notice">公告类实体</param>
        /// <returns>返回公告列表信息</returns>
        [HttpPost]
        public IHttpActionResult QueryNotice(Notice _Notice)
        {
            HttpResponseModel result = new HttpResponseModel();
            result.code = HttpResponseCode.Fail;

            UserSession session = new UserSession();
            try
            {
                // No Token is read here: the DAL receives the freshly constructed UserSession, and
                // the posted _Notice is not passed on. A single Notice, not a list, is returned as
                // data.
                Notice dataNotice = NoticeDALHelper.QueryNotice(session);
                result.data = dataNotice;
                result.code = HttpResponseCode.Success;
            }
            catch (Exception e)
            {
                // Query errors are reported as Fail with only the exception message.
                result.msg = string.Format("公告查询失败：{0}！", e.Message);
            }
            return Json(result);
        }

        /// <summary>
        /// 总览页面的公告查询
        /// </summary>
        /// <param name="_Notice">公告类实体</param>
        /// <returns>返回公告列表信息</returns>
        [HttpPost]
        public IHttpActionResult QueryAllNotice(Notice _Notice)
        {
            HttpResponseModel result = new HttpResponseModel();
            result.code = HttpResponseCode.Fail;

            UserSession session = new UserSession();
            try
            {
                // The order is the reverse of the member card queries: ValidSession runs first,
                // then ExternalValidSession, so session holds the result of whichever check ran
                // last.
                if (!CommonFunctionHelper.ValidSession(_Notice.Token, out session) && !CommonFunctionHelper.ExternalValidSession(_Notice.Token, out session))
                {
                    result.msg = string.Format("身份识别错误，请重新登录！");
                    return Json(result);
                }
                // Returns a list, unlike QueryNotice, which returns one Notice.
                List<Notice> dataNotice = NoticeDALHelper.QueryAllNotice(session);
                result.data = dataNotice;
                result.code = HttpResponseCode.Success;
            }
            catch (Exception e)
            {
                result.msg = string.Format("公告查询失败：{0}！", e.Message);
            }
            return Json(result);
        }

        /// <summary>
        /// 启用禁用通知公告
        /// </summary>
        /// <param name="forbiddenModel">禁用模型</param>
        /// <returns></returns>
        [HttpPost]
        public IHttpActionResult ForbiddenNotice(ForbiddenModel forbiddenModel)
        {
            HttpResponseModel result = new HttpResponseModel();
            result.code = HttpResponseCode.Fail;
            UserSession session = new UserSession();
            try
            {
                // Only ValidSession is accepted here, so external tokens are refused.
                if (!CommonFunctionHelper.ValidSession(forbiddenModel.Token, out session))
                {
                    result.msg = string.Format("身份识别错误，请重新登录！");
                    return Json(result);
                }

                // Which notices change, and in which direction, is left to the DAL, which receives
                // the session and the ForbiddenModel as posted.
                bool isSuccess = NoticeDALHelper.ForbiddenNotice(session, forbiddenModel);
                if (isSuccess)
                {
                    result.code = HttpResponseCode.Success;
                    result.msg = "操作成功！";
                }
                else
                {
                    // A false return from the DAL yields a message asking the user to contact an
                    // administrator, and code stays Fail.
                    result.msg = "禁用/反禁用失败，请联系管理员！";
                }
            }
            catch (Exception ex)
            {
                // No error log is written here, unlike ForbiddenMemberCard; only msg carries the
                // cause.
                result.msg = string.Format("禁用反禁用通知：{0}！", ex.Message);
            }
            return Json(result);
        }
    }
}
