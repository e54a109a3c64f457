/*
 * Web API actions here add, delete and query track records for containers and waybills, and one
 * action stores push messages. Every action checks the request's token first, fills in session
 * data, calls a static DAL helper, and returns an HttpResponseModel as JSON. Any exception is
 * caught, its message goes into msg, and the error is logged through
 * CommonController.WriteErroLog, so callers always get a JSON body and never an HTTP error. Query
 * actions load the whole list and page it in memory. For the "lanrerio" login company, waybill
 * queries may return raw JSON from QueryYHWayBillTrack instead of the usual envelope.
 */
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Web.Http;
using MIROVIA.Services.YN.DAL;
using MIROVIA.Services.YN.Library;
using MIROVIA.Services.YN.Model;

namespace MIROVIA.Services.YN.WebApi.Controllers
{
    public class TrackController : ApiController
    {
        /// <summary>
        /// Static log4net logger looked up by the name "logger"; one instance is shared by every
        /// controller instance and request.
        /// </summary>
        private static readonly log4net.ILog logger = LogManager.GetLogger("logger");

        #region 柜子/集装箱轨迹

        #region 批量柜子添加轨迹

        /// <summary>
        /// 批量柜子添加轨迹
        /// </summary>
        /// <param name="supportTrackModel"></param>
        /// <returns></returns>
        [HttpPost]
        public IHttpActionResult BacthAddWayBillTrack(SupportTrackModel supportTrackModel)
        {
            // The result starts as Fail, so any path that never reaches the success assignment
            // reports failure. If the DAL returns false without throwing, the response has the
            // Fail code and msg is left unset.
            HttpResponseModel result = new HttpResponseModel { code = HttpResponseCode.Fail };
            // Created up front so the catch block has a non-null session to log. ValidSession's
            // out parameter overwrites it on a normal return, but an exception before that point
            // (such as a null request model when reading Token) leaves this empty instance in
            // place.
            UserSession userSession = new UserSession();
            try
            {
                #region MyRegion

                // Runs before anything else. When the token does not validate, the action returns
                // at once with the Fail code and a re-login message, and the DAL is never called.
                if (!CommonFunctionHelper.ValidSession(supportTrackModel.Token, out userSession))
                {
                    result.msg = string.Format("身份识别错误，请重新登录！");
                    return Json(result);
                }

                // The creator id always comes from the validated session, which replaces any
                // CreaterId value sent in the request body.
                supportTrackModel.CreaterId = userSession.UserId;
                // The company name comes from CommonCache, keyed by the full request URL in lower
                // case, and is stored on the session so the DAL call below gets it together with
                // the user data.
                userSession.LoginCompany = CommonCache.GetCompanyName(this.ControllerContext.Request.RequestUri.ToString().ToLower());
                // The whole batch goes to the DAL in one call; only its single boolean result
                // decides between success and failure.
                var isSuccess = TrackDALHelper.BatchAddWayBillTrack(supportTrackModel, userSession);
                if (isSuccess)
                {
                    result.code = HttpResponseCode.Success;
                    result.msg = "柜子批量添加轨迹成功！";
                }

                #endregion
            }
            catch (Exception ex)
            {
                result.msg = string.Format("柜子添加轨迹失败：{0}！", ex.Message);
                CommonController.WriteErroLog(userSession, ErrorLogType.AddCustomer, "", false, CommonFunctionHelper.GetExceptionMessage(ex));
            }
            return Json(result);
        }
        #endregion

        #region 柜子添加轨迹

        /// <summary>
        /// 柜子添加轨迹
        /// </summary>
        /// <param name="supportTrackModel"></param>
        /// <returns></returns>
        [HttpPost]
        public IHttpActionResult AddContainerTrack(SupportTrackModel supportTrackModel)
        {
            HttpResponseModel result = new HttpResponseModel { code = HttpResponseCode.Fail };
            UserSession userSession = new UserSession();
            try
            {
                #region MyRegion

                if (!CommonFunctionHelper.ValidSession(supportTrackModel.Token, out userSession))
                {
                    result.msg = string.Format("身份识别错误，请重新登录！");
                    return Json(result);
                }

                // As in the batch action, the creator id comes from the session and the request
                // URL sets the company before the DAL call.
                supportTrackModel.CreaterId = userSession.UserId;
                userSession.LoginCompany = CommonCache.GetCompanyName(this.ControllerContext.Request.RequestUri.ToString().ToLower());
                // Single-container insert. The DAL gets both the model and the session, so it can
                // use the company set just above.
                var isSuccess = TrackDALHelper.AddContainerTrack(supportTrackModel, userSession);
                if (isSuccess)
                {
                    result.code = HttpResponseCode.Success;
                    result.msg = "柜子添加轨迹成功！";
                }

                #endregion
            }
            catch (Exception ex)
            {
                result.msg = string.Format("柜子添加轨迹失败：{0}！", ex.Message);
                CommonController.WriteErroLog(userSession, ErrorLogType.AddCustomer, "", false, CommonFunctionHelper.GetExceptionMessage(ex));
            }
            return Json(result);
        }
        #endregion

        #region 柜子删除轨迹

        /// <summary>
        /// 柜子删除轨迹
        /// </summary>
        /// <param name="supportTrackModel"></param>
        /// <returns></returns>
        [HttpPost]
        public IHttpActionResult DelContainerTrack(SupportTrackModel supportTrackModel)
        {
            HttpResponseModel result = new HttpResponseModel { code = HttpResponseCode.Fail };
            UserSession userSession = new UserSession();
            try
            {
                #region MyRegion

                if (!CommonFunctionHelper.ValidSession(supportTrackModel.Token, out userSession))
                {
                    result.msg = string.Format("身份识别错误，请重新登录！");
                    return Json(result);
                }

                // The creator id is set, but no company is looked up, and only the model is passed
                // to the DAL. The delete therefore depends only on the fields of the request
                // model.
                supportTrackModel.CreaterId = userSession.UserId;
                var isSuccess = TrackDALHelper.DelContainerTrack(supportTrackModel);
                if (isSuccess)
                {
                    result.code = HttpResponseCode.Success;
                    result.msg = "柜子删除轨迹成功！";
                }

                #endregion
            }
            catch (Exception ex)
            {
                result.msg = string.Format("柜子删除轨迹失败：{0}！", ex.Message);
                CommonController.WriteErroLog(userSession, ErrorLogType.AddCustomer, "", false, CommonFunctionHelper.GetExceptionMessage(ex));
            }
            return Json(result);
        }
        #endregion

        #region 查询柜子轨迹记录
        /// <summary>
        /// 查询柜子轨迹
        /// </summary>
        /// <param name="v_SupportTrackModel"></param>
        /// <returns></returns>
        [HttpPost]
        public IHttpActionResult QueryContainerTrack(V_SupportTrackModel v_SupportTrackModel)
        {
            HttpResponseModel result = new HttpResponseModel { code = HttpResponseCode.Fail };
            UserSession userSession = new UserSession();
            try
            {
                #region MyRegion

                // Only the token is checked. The query itself gets just the request model, so the
                // session adds nothing to the filter.
                if (!CommonFunctionHelper.ValidSession(v_SupportTrackModel.Token, out userSession))
                {
                    result.msg = string.Format("身份识别错误，请重新登录！");
                    return Json(result);
                }


                var datalst = TrackDALHelper.QueryContainerTrack(v_SupportTrackModel);
                // Paging is applied only when both page and limit are positive, and count holds
                // the total before slicing. Example: page 3, limit 20 and 45 rows give count 45,
                // skip 40, take 5. If either value is zero or negative, the full list is returned
                // and count keeps its default.
                if (v_SupportTrackModel.page > 0 && v_SupportTrackModel.limit > 0)
                {
                    result.count = datalst.Count();
                    datalst = datalst.Skip((v_SupportTrackModel.page - 1) * v_SupportTrackModel.limit).Take(v_SupportTrackModel.limit).ToList();
                }
                result.code = HttpResponseCode.Success;
                result.data = datalst;

                #endregion
            }
            catch (Exception ex)
            {
                result.msg = string.Format("查询柜子轨迹信息失败：{0}！", ex.Message);
                CommonController.WriteErroLog(userSession, ErrorLogType.QueryCustomer, "", false, CommonFunctionHelper.GetExceptionMessage(ex));
            }
            return Json(result);
        }
        #endregion


        #region 运单添加轨迹

        /// <summary>
        /// 运单添加轨迹
        /// </summary>
        /// <param name="supportTrackModel"></param>
        /// <returns></returns>
        [HttpPost]
        public IHttpActionResult AddWayBillTrack(SupportTrackModel supportTrackModel)
        {
            HttpResponseModel result = new HttpResponseModel { code = HttpResponseCode.Fail };
            UserSession userSession = new UserSession();
            try
            {
                #region MyRegion

                if (!CommonFunctionHelper.ValidSession(supportTrackModel.Token, out userSession))
                {
                    result.msg = string.Format("身份识别错误，请重新登录！");
                    return Json(result);
                }

                // Same session stamping as the container insert: the session gives the creator,
                // and the request URL gives the company.
                supportTrackModel.CreaterId = userSession.UserId;
                userSession.LoginCompany = CommonCache.GetCompanyName(this.ControllerContext.Request.RequestUri.ToString().ToLower());
                var isSuccess = TrackDALHelper.AddWayBillTrack(supportTrackModel, userSession);
                if (isSuccess)
                {
                    result.code = HttpResponseCode.Success;
                    result.msg = "运单添加轨迹成功！";
                }

                #endregion
            }
            catch (Exception ex)
            {
                result.msg = string.Format("运单添加轨迹失败：{0}！", ex.Message);
                CommonController.WriteErroLog(userSession, ErrorLogType.AddCustomer, "", false, CommonFunctionHelper.GetExceptionMessage(ex));
            }
            return Json(result);
        }
        #endregion

        #region 运单删除轨迹

        /// <summary>
        /// 运单删除轨迹
        /// </summary>
        /// <param name="supportTrackModel"></param>
        /// <returns></returns>
        [HttpPost]
        public IHttpActionResult DelWayBillTrack(SupportTrackModel supportTrackModel)
        {
            HttpResponseModel result = new HttpResponseModel { code = HttpResponseCode.Fail };
            UserSession userSession = new UserSession();
            try
            {
                #region MyRegion

                if (!CommonFunctionHelper.ValidSession(supportTrackModel.Token, out userSession))
                {
                    result.msg = string.Format("身份识别错误，请重新登录！");
                    return Json(result);
                }

                // Like the container delete, this passes only the model to the DAL and sets no
                // login company.
                supportTrackModel.CreaterId = userSession.UserId;
                var isSuccess = TrackDALHelper.DelWayBillTrack(supportTrackModel);
                if (isSuccess)
                {
                    result.code = HttpResponseCode.Success;
                    result.msg = "运单删除轨迹成功！";
                }

                #endregion
            }
            catch (Exception ex)
            {
                result.msg = string.Format("运单删除轨迹失败：{0}！", ex.Message);
                CommonController.WriteErroLog(userSession, ErrorLogType.AddCustomer, "", false, CommonFunctionHelper.GetExceptionMessage(ex));
            }
            return Json(result);
        }
        #endregion

        #region 查询运单轨迹记录
        /// <summary>
        /// 运单轨迹
        /// </summary>
        /// <param name="v_SupportTrackModel"></param>
        /// <returns></returns>
        [HttpPost]
        public IHttpActionResult QueryWayBillTrack(V_SupportTrackModel v_SupportTrackModel)
        {
            HttpResponseModel result = new HttpResponseModel { code = HttpResponseCode.Fail };
            UserSession userSession = new UserSession();
            try
            {
                #region MyRegion

                if (!CommonFunctionHelper.ValidSession(v_SupportTrackModel.Token, out userSession))
                {
                    result.msg = string.Format("身份识别错误，请重新登录！");
                    return Json(result);
                }

                // The company must be resolved here, before the branch below, because the special
                // lookup is chosen by its value.
                userSession.LoginCompany = CommonCache.GetCompanyName(this.ControllerContext.Request.RequestUri.ToString().ToLower());
                //是否是指定登录公司
                string wayBillNoStr = "";
                string wayBillExternalStr = v_SupportTrackModel.TrackKeywords;
                // Only the "lanrerio" login company, as named by the request URL, goes through the
                // WLS lookup. For every other company wayBillNoStr stays empty and the local track
                // query runs.
                if (!string.IsNullOrWhiteSpace(wayBillExternalStr) && userSession.LoginCompany == "lanrerio")
                {
                    // Turns the search keywords into a waybill number string. A non-empty result
                    // sends the request down the raw-JSON path below; an empty or blank result
                    // falls back to the local query.
                    wayBillNoStr = TrackDALHelper.QueryContainerWLS(wayBillExternalStr);
                }

                string returnStr = "";
                List<V_SupportTrackModel> datalst = new List<V_SupportTrackModel>();
                if (!string.IsNullOrWhiteSpace(wayBillNoStr))
                {
                    // The helper's response is parsed into a JObject and returned as it is,
                    // without the HttpResponseModel envelope, sorting or paging. If the text is
                    // not valid JSON, parsing throws and the catch block sends a Fail response
                    // instead.
                    returnStr = TrackDALHelper.QueryYHWayBillTrack(wayBillNoStr);
                    JObject destObj = JsonConvert.DeserializeObject<JObject>(returnStr);
                    return Json(destObj);
                }
                else
                {
                    // The local query gets the session, so the company set above can reach the
                    // DAL.
                    datalst = TrackDALHelper.QueryWayBillTrack(v_SupportTrackModel, userSession);

                    if (datalst != null && datalst.Count > 0)
                    {
                        // Sorting is skipped for a null or empty list, so SortlstReturn only ever
                        // receives rows here.
                        datalst = TrackDALHelper.SortlstReturn(datalst);
                    }
                }

                // Paging runs after sorting, so each page is a slice of the sorted order. It uses
                // the same page and limit rules as the container query, with count set before
                // slicing.
                if (v_SupportTrackModel.page > 0 && v_SupportTrackModel.limit > 0)
                {
                    result.count = datalst.Count();
                    datalst = datalst.Skip((v_SupportTrackModel.page - 1) * v_SupportTrackModel.limit).Take(v_SupportTrackModel.limit).ToList();
                }
                result.code = HttpResponseCode.Success;
                result.data = datalst;

                #endregion
            }
            catch (Exception ex)
            {
                result.msg = string.Format("查询运单轨迹信息失败：{0}！", ex.Message);
                CommonController.WriteErroLog(userSession, ErrorLogType.QueryCustomer, "", false, CommonFunctionHelper.GetExceptionMessage(ex));
            }
            return Json(result);
        }
        #endregion

        #region 对外运单轨迹查询
        /// <summary>
        /// 对外运单轨迹查询
        /// </summary>
        /// <param name="v_SupportTrackModel"></param>
        /// <returns></returns>
        [HttpPost]
        public IHttpActionResult QueryWayBillTrackbyExternal(V_SupportTrackModel v_SupportTrackModel)
        {
            HttpResponseModel result = new HttpResponseModel { code = HttpResponseCode.Fail };
            UserSession userSession = new UserSession();
            try
            {
                #region MyRegion

                // This action uses the external token check instead of ValidSession. It is the
                // entry point for callers outside the normal login.
                if (!CommonFunctionHelper.ExternalValidSession(v_SupportTrackModel.Token, out userSession))
                {
                    result.msg = string.Format("身份识别错误，请重新登录！");
                    return Json(result);
                }
                // An external caller must send track keywords; a blank value ends the request with
                // a Fail response before any lookup.
                if (v_SupportTrackModel == null || string.IsNullOrWhiteSpace(v_SupportTrackModel.TrackKeywords))
                {
                    result.msg = string.Format("运单号不可为空！");
                    return Json(result);
                }


                userSession.LoginCompany = CommonCache.GetCompanyName(this.ControllerContext.Request.RequestUri.ToString().ToLower());
                //是否是指定登录公司
                string wayBillNoStr = "";
                string wayBillExternalStr = v_SupportTrackModel.TrackKeywords;
                // The same "lanrerio" rule as the internal waybill query: only that company gets
                // the WLS lookup.
                if (!string.IsNullOrWhiteSpace(wayBillExternalStr) && userSession.LoginCompany == "lanrerio")
                {
                    wayBillNoStr = TrackDALHelper.QueryContainerWLS(wayBillExternalStr);
                }

                string returnStr = "";
                List<V_SupportTrackModel> lstReturn = new List<V_SupportTrackModel>();
                if (!string.IsNullOrWhiteSpace(wayBillNoStr))
                {
                    // As in the internal query, a found waybill number returns the parsed JSON
                    // directly, outside the envelope.
                    returnStr = TrackDALHelper.QueryYHWayBillTrack(wayBillNoStr);
                    JObject destObj = JsonConvert.DeserializeObject<JObject>(returnStr);
                    return Json(destObj);
                }
                else
                {

                    // The DAL result is copied into lstReturn, which is never null, so the sort
                    // below always gets a list. A null result becomes an empty data array.
                    var lst = TrackDALHelper.QueryWayBillTrack(v_SupportTrackModel, userSession);
                    if (lst != null)
                    {
                        lstReturn.AddRange(lst);
                    }
                }

                // Unlike the internal query, this one has no paging: every matching row is
                // returned, and count is not set.
                result.code = HttpResponseCode.Success;
                // Sorting runs even on an empty list here, while the internal query sorts only
                // when rows exist.
                result.data = TrackDALHelper.SortlstReturn(lstReturn);

                #endregion
            }
            catch (Exception ex)
            {
                result.msg = string.Format("查询运单轨迹信息失败：{0}！", ex.Message);
                CommonController.WriteErroLog(userSession, ErrorLogType.QueryCustomer, "", false, CommonFunctionHelper.GetExceptionMessage(ex));
            }
            return Json(result);
        }
        #endregion

        #region 查询操作轨迹支持信息
        /// <summary>
        /// 支持信息
        /// </summary>
        /// <param name="supportTrackModel"></param>
        /// <returns></returns>
        [HttpPost]
        public IHttpActionResult QuerySupportTrackInfo(SupportTrackModel supportTrackModel)
        {
            HttpResponseModel result = new HttpResponseModel { code = HttpResponseCode.Fail };
            UserSession userSession = new UserSession();
            try
            {
                #region MyRegion

                // This action checks the token but does not use the session; the DAL gets only the
                // request model.
                if (!CommonFunctionHelper.ValidSession(supportTrackModel.Token, out userSession))
                {
                    result.msg = string.Format("身份识别错误，请重新登录！");
                    return Json(result);
                }

                // Whatever the DAL returns becomes data, with no paging or count. Success is set
                // as soon as the call returns without throwing.
                var datalst = TrackDALHelper.QuerySupportTrackInfo(supportTrackModel);
                result.code = HttpResponseCode.Success;
                result.data = datalst;

                #endregion
            }
            catch (Exception ex)
            {
                result.msg = string.Format("查询轨迹失败：{0}！", ex.Message);
                CommonController.WriteErroLog(userSession, ErrorLogType.QuerySupportInfo, "", false, CommonFunctionHelper.GetExceptionMessage(ex));
            }
            return Json(result);
        }

        #endregion

        #region 添加推送帮助消息
        /// <summary>
        /// 添加推送帮助消息
        /// </summary>
        /// <param name="appletMessageModel"></param>
        /// <returns></returns>
        [HttpPost]
        public IHttpActionResult AddAllPushMessage(AppletMessageModel appletMessageModel)
        {
            HttpResponseModel result = new HttpResponseModel { code = HttpResponseCode.Fail };
            UserSession userSession = new UserSession();
            try
            {
                #region MyRegion

                // Either kind of token is accepted. The external check runs only when the internal
                // one fails, and both write to the same userSession, so the session comes from
                // whichever check ran last. The request is rejected only when both fail.
                if (!CommonFunctionHelper.ValidSession(appletMessageModel.Token, out userSession)
                    && !CommonFunctionHelper.ExternalValidSession(appletMessageModel.Token, out userSession))
                {
                    result.msg = string.Format("身份识别错误，请重新登录！");
                    return Json(result);
                }

                // No creator id or company is set before this call; the message model goes to
                // AppletMessageDALHelper unchanged.
                bool flag = AppletMessageDALHelper.AddAllPushMessage(appletMessageModel);
                if (flag)
                {
                    result.code = HttpResponseCode.Success;
                    result.msg = "更新运单轨迹推送消息成功！";
                }

                #endregion
            }
            catch (Exception ex)
            {
                result.msg = string.Format("运单更新轨迹推送消息失败：{0}！", ex.Message);
                // Unlike the other actions, this log entry uses a plain string category, and it
                // records the exception message together with the serialized request model.
                CommonController.WriteErroLog(userSession, "轨迹推送", "", false, $"{ex.Message},{StringUtils.JsonToString(appletMessageModel)}");
            }
            return Json(result);
        }
        #endregion



        #endregion
    }
}
