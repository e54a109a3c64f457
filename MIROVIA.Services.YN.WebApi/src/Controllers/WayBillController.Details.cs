/*
 * Web API endpoints for querying, splitting, entering, labelling and exporting waybills. Every
 * action starts from a response marked Fail and checks the request token. Most also derive the
 * login company from the request URL. The real work is handed to DAL.WayBillDALHelper, and the
 * result is wrapped in a JSON HttpResponseModel. Exceptions are caught inside each action: the
 * client gets ex.Message in msg, and full detail goes to CommonController.WriteErroLog. Paging is
 * done in two ways. Some queries slice the DAL list in memory, while others pass page and limit
 * through and get a total back by ref.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Http;
using MIROVIA.Services.YN.Library;
using MIROVIA.Services.YN.Model;

namespace MIROVIA.Services.YN.WebApi.Controllers
{


    public partial class WayBillController : ApiController
    {

        #region V3.4.0

        /// <summary>
        /// 通过运单运输计划查询明细列表
        /// </summary>
        /// <param name="v_WayBillModel"></param>
        [HttpPost]
        public IHttpActionResult QueryWayBillDetailsList(V_WayBillModel v_WayBillModel)
        {
            // The code starts as Fail, so an early return or a caught exception reports failure;
            // only reaching the end of the try block switches it to Success.
            HttpResponseModel responseModel = new HttpResponseModel();
            responseModel.code = HttpResponseCode.Fail;
            // Initialized up front because the catch block passes it to the error log, and a
            // variable assigned only through out inside try would not be definitely assigned
            // there.
            UserSession userSession = new UserSession();
            try
            {
                // The internal session check runs first, and the external check runs only if it
                // fails. The external call then overwrites userSession through its out parameter,
                // so the session used below comes from whichever check accepted the token.
                if (!CommonFunctionHelper.ValidSession(v_WayBillModel.Token, out userSession)
                    && !CommonFunctionHelper.ExternalValidSession(v_WayBillModel.Token, out userSession))
                {
                    responseModel.msg = string.Format("身份识别错误，请重新登录！");
                    return Json(responseModel);
                }
                // The company name is looked up from the full request URL lowercased, and stored
                // on the session passed to the DAL call below.
                userSession.LoginCompany = DAL.CommonCache.GetCompanyName(ControllerContext.Request.RequestUri.ToString().ToLower());
                // When the caller's post name equals the salesperson role string, SalerId is
                // replaced with the caller's own user id. Whatever SalerId the client sent is
                // discarded, so such a user's query is tied to their own id.
                if (userSession.PostName == "销售员")
                {
                    v_WayBillModel.SalerId = userSession.UserId;
                }
                int totalCount = 0;
                // The DAL returns the rows and writes a total into totalCount through ref. The
                // response count comes from that total, not from the length of the returned list.
                List<V_WayBillModel> listChangJingVM = DAL.WayBillDALHelper.QueryWayBillDetailsList(userSession, v_WayBillModel, ref totalCount);
                responseModel.count = totalCount;
                responseModel.code = HttpResponseCode.Success;
                responseModel.data = listChangJingVM;
            }
            catch (Exception ex)
            {
                responseModel.msg = string.Format("查询运单信息失败：{0}！", ex.Message);
                // Only ex.Message reaches the client; the fuller text from GetExceptionMessage is
                // what gets logged.
                CommonController.WriteErroLog(userSession, ErrorLogType.QueryWayBill, "", false, CommonFunctionHelper.GetExceptionMessage(ex));
            }
            return Json(responseModel);
        }


        /// <summary>
        /// 通过运单Id查询运单信息
        /// </summary>
        /// <param name="v_WayBillModel"></param>
        [HttpPost]
        public IHttpActionResult QueryWayBillDetailById(V_WayBillModel v_WayBillModel)
        {
            HttpResponseModel responseModel = new HttpResponseModel();
            responseModel.code = HttpResponseCode.Fail;
            UserSession userSession = new UserSession();
            try
            {
                if (!CommonFunctionHelper.ValidSession(v_WayBillModel.Token, out userSession)
                    && !CommonFunctionHelper.ExternalValidSession(v_WayBillModel.Token, out userSession))
                {
                    responseModel.msg = string.Format("身份识别错误，请重新登录！");
                    return Json(responseModel);
                }
                userSession.LoginCompany = DAL.CommonCache.GetCompanyName(ControllerContext.Request.RequestUri.ToString().ToLower());
                // The Id is passed as a string together with the session carrying the company
                // name. Whatever the DAL returns, including null, goes into data with a Success
                // code.
                V_WayBillModel model = DAL.WayBillDALHelper.QueryWayBillDetailById(v_WayBillModel.Id.ToString(), userSession);
                responseModel.code = HttpResponseCode.Success;
                responseModel.data = model;
            }
            catch (Exception ex)
            {
                responseModel.msg = string.Format("查询运单信息失败：{0}！", ex.Message);
                CommonController.WriteErroLog(userSession, ErrorLogType.QueryWayBill, "", false, CommonFunctionHelper.GetExceptionMessage(ex));
            }
            return Json(responseModel);
        }
        #endregion

        #region V2.2.2增加分箱功能

        /// <summary>
        /// 分箱操作
        /// </summary>
        /// <param name="v_WayBillModel"></param>
        [HttpPost]
        public IHttpActionResult AddWayBillVolumeByMainId(V_WayBillModel v_WayBillModel)
        {
            HttpResponseModel responseModel = new HttpResponseModel();
            responseModel.code = HttpResponseCode.Fail;
            UserSession userSession = new UserSession();
            try
            {
                if (!CommonFunctionHelper.ValidSession(v_WayBillModel.Token, out userSession)
                    && !CommonFunctionHelper.ExternalValidSession(v_WayBillModel.Token, out userSession))
                {
                    responseModel.msg = string.Format("身份识别错误，请重新登录！");
                    return Json(responseModel);
                }
                userSession.LoginCompany = DAL.CommonCache.GetCompanyName(ControllerContext.Request.RequestUri.ToString().ToLower());

                // The split call returns nothing, so Success here means only that no exception was
                // thrown; data stays unset.
                DAL.WayBillDALHelper.AddWayBillVolumeByMainId(v_WayBillModel.Id.ToString(), userSession);
                responseModel.code = HttpResponseCode.Success;

            }
            catch (Exception ex)
            {
                responseModel.msg = string.Format("查询运单信息失败：{0}！", ex.Message);
                CommonController.WriteErroLog(userSession, ErrorLogType.QueryWayBill, "", false, CommonFunctionHelper.GetExceptionMessage(ex));
            }
            return Json(responseModel);
        }
        #endregion

        #region 提单放货

        /// <summary>
        /// 查询运单支付金额
        /// </summary>
        /// <param name="v_WayBillModel"></param>
        [HttpPost]
        public IHttpActionResult QueryWayBillPayment(V_WayBillModel v_WayBillModel)
        {
            HttpResponseModel responseModel = new HttpResponseModel();
            responseModel.code = HttpResponseCode.Fail;
            UserSession userSession = new UserSession();
            try
            {
                if (!CommonFunctionHelper.ValidSession(v_WayBillModel.Token, out userSession)
                    && !CommonFunctionHelper.ExternalValidSession(v_WayBillModel.Token, out userSession))
                {
                    responseModel.msg = string.Format("身份识别错误，请重新登录！");
                    return Json(responseModel);
                }
                // Unlike the detail queries, no company name is resolved here; only the request
                // model goes to the DAL, which returns the complete list.
                List<V_WayBillModel> listChangJingVM = DAL.WayBillDALHelper.QueryWayBillPayment(v_WayBillModel);
                // Paging is applied only when both page and limit are positive; otherwise the
                // whole list is returned and count is left unset. Example: with 25 rows, page 2
                // and limit 10, count is 25 and Skip(10).Take(10) returns rows 11 to 20; page 3
                // returns rows 21 to 25.
                if (v_WayBillModel.page > 0 && v_WayBillModel.limit > 0)
                {
                    responseModel.count = listChangJingVM.Count;
                    listChangJingVM = listChangJingVM.Skip((v_WayBillModel.page - 1) * v_WayBillModel.limit).Take(v_WayBillModel.limit).ToList();
                }
                responseModel.code = HttpResponseCode.Success;
                responseModel.data = listChangJingVM;
            }
            catch (Exception ex)
            {
                responseModel.msg = string.Format("查询运单信息失败：{0}！", ex.Message);
                CommonController.WriteErroLog(userSession, ErrorLogType.QueryWayBill, "", false, CommonFunctionHelper.GetExceptionMessage(ex));
            }
            return Json(responseModel);
        }
        #endregion

        #region H5查询

        /// <summary>
        /// 查询运单信息(H5)
        /// </summary>
        /// <param name="v_WayBillModel"></param>
        [HttpPost]
        public IHttpActionResult QueryWayBillbyH5(V_WayBillModel v_WayBillModel)
        {
            HttpResponseModel responseModel = new HttpResponseModel();
            responseModel.code = HttpResponseCode.Fail;
            UserSession userSession = new UserSession();
            try
            {
                if (!CommonFunctionHelper.ValidSession(v_WayBillModel.Token, out userSession)
                    && !CommonFunctionHelper.ExternalValidSession(v_WayBillModel.Token, out userSession))
                {
                    responseModel.msg = string.Format("身份识别错误，请重新登录！");
                    return Json(responseModel);
                }
                // A missing or non-positive page becomes 1, and a missing limit becomes 99999, so
                // a request without paging asks the DAL for one large first page.
                if (v_WayBillModel.page < 1)
                {
                    v_WayBillModel.page = 1;
                }
                if (v_WayBillModel.limit < 1)
                {
                    v_WayBillModel.limit = 99999;
                }

                int totalCount = 0;
                // Here the DAL receives the normalized page and limit itself and reports the total
                // by ref; the list is not sliced again in this method.
                List<V_WayBillModel> listChangJingVM = DAL.WayBillDALHelper.QueryWayBillbyH5New(v_WayBillModel, ref totalCount);
                if (v_WayBillModel.page > 0 && v_WayBillModel.limit > 0)
                {
                    responseModel.count = totalCount;
                }
                responseModel.code = HttpResponseCode.Success;
                responseModel.data = listChangJingVM;
            }
            catch (Exception ex)
            {
                responseModel.msg = string.Format("查询运单信息失败：{0}！", ex.Message);
                CommonController.WriteErroLog(userSession, ErrorLogType.QueryWayBill, "", false, CommonFunctionHelper.GetExceptionMessage(ex));
            }
            return Json(responseModel);
        }


        /// <summary>
        /// 总单查询
        /// </summary>
        /// <param name="v_WayBillModel"></param>
        [HttpPost]
        public IHttpActionResult QueryGroupWayBillbyH5(V_WayBillModel v_WayBillModel)
        {
            HttpResponseModel responseModel = new HttpResponseModel();
            responseModel.code = HttpResponseCode.Fail;
            UserSession userSession = new UserSession();
            try
            {
                if (!CommonFunctionHelper.ValidSession(v_WayBillModel.Token, out userSession)
                    && !CommonFunctionHelper.ExternalValidSession(v_WayBillModel.Token, out userSession))
                {
                    responseModel.msg = string.Format("身份识别错误，请重新登录！");
                    return Json(responseModel);
                }
                // Same in-memory paging as the payment query: the DAL returns every match, count
                // is set to the full size, and the page is cut out here.
                List<V_WayBillModel> listChangJingVM = DAL.WayBillDALHelper.QueryGroupWayBillbyH5(v_WayBillModel);
                if (v_WayBillModel.page > 0 && v_WayBillModel.limit > 0)
                {
                    responseModel.count = listChangJingVM.Count;
                    listChangJingVM = listChangJingVM.Skip((v_WayBillModel.page - 1) * v_WayBillModel.limit).Take(v_WayBillModel.limit).ToList();
                }
                responseModel.code = HttpResponseCode.Success;
                responseModel.data = listChangJingVM;
            }
            catch (Exception ex)
            {
                responseModel.msg = string.Format("查询运单信息失败：{0}！", ex.Message);
                CommonController.WriteErroLog(userSession, ErrorLogType.QueryWayBill, "", false, CommonFunctionHelper.GetExceptionMessage(ex));
            }
            return Json(responseModel);
        }
        #endregion

        #region H5运单详情2.1.2版本


        /// <summary>
        /// 通过运单Id查询运单详情
        /// </summary>
        /// <param name="v_WayBillModel"></param>
        [HttpPost]
        public IHttpActionResult QueryWayBillDetail(V_WayBillModel v_WayBillModel)
        {
            HttpResponseModel responseModel = new HttpResponseModel();
            responseModel.code = HttpResponseCode.Fail;
            UserSession userSession = new UserSession();
            try
            {
                if (!CommonFunctionHelper.ValidSession(v_WayBillModel.Token, out userSession)
                    && !CommonFunctionHelper.ExternalValidSession(v_WayBillModel.Token, out userSession))
                {
                    responseModel.msg = string.Format("身份识别错误，请重新登录！");
                    return Json(responseModel);
                }
                userSession.LoginCompany = DAL.CommonCache.GetCompanyName(ControllerContext.Request.RequestUri.ToString().ToLower());
                // This endpoint returns a V_WayBillDetailModel built from the Id and company-aware
                // session, a different shape from the V_WayBillModel returned by
                // QueryWayBillDetailById.
                V_WayBillDetailModel model = DAL.WayBillDALHelper.QueryWayBillDetail(v_WayBillModel.Id.ToString(), userSession);
                responseModel.code = HttpResponseCode.Success;
                responseModel.data = model;
            }
            catch (Exception ex)
            {
                responseModel.msg = string.Format("查询运单信息失败：{0}！", ex.Message);
                CommonController.WriteErroLog(userSession, ErrorLogType.QueryWayBill, "", false, CommonFunctionHelper.GetExceptionMessage(ex));
            }
            return Json(responseModel);
        }
        #endregion



        #region V2.2.6录单
        /// <summary>
        /// 操作员录单
        /// </summary>
        /// <param name="wayBillModel"></param>
        [HttpPost]
        public IHttpActionResult AddWayBillByOperator(WayBillModel wayBillModel)
        {
            HttpResponseModel responseModel = new HttpResponseModel();
            responseModel.code = HttpResponseCode.Fail;
            UserSession userSession = new UserSession();
            try
            {
                // Order entry accepts only the internal session check; there is no fallback to
                // external validation here.
                if (!CommonFunctionHelper.ValidSession(wayBillModel.Token, out userSession))
                {
                    responseModel.msg = string.Format("身份识别错误，请重新登录！");
                    return Json(responseModel);
                }

                // The creator is taken from the validated session, overriding any CreaterId
                // supplied in the request body.
                wayBillModel.CreaterId = userSession.UserId;
                // initCurrentLoginCompany receives the request Uri before the company name is
                // looked up. The endpoints here that call it do so in this order.
                DAL.CommonCache.initCurrentLoginCompany(ControllerContext.Request.RequestUri);
                userSession.LoginCompany = DAL.CommonCache.GetCompanyName(ControllerContext.Request.RequestUri.ToString().ToLower());
                long returnId = DAL.WayBillDALHelper.AddWayBillByOperator(userSession, wayBillModel);
                // Only a positive id counts as success; a zero or negative result leaves the code
                // at Fail with no msg set.
                if (returnId > 0)
                {
                    responseModel.code = HttpResponseCode.Success;
                    responseModel.msg = string.Format("操作员录单成功！");
                    // The new id is sent back as a string in data.
                    responseModel.data = returnId.ToString();
                }
            }
            catch (Exception ex)
            {
                responseModel.msg = string.Format("操作员录单失败：{0}！", ex.Message);
                CommonController.WriteErroLog(userSession, ErrorLogType.AddWayBill, "", false, CommonFunctionHelper.GetExceptionMessage(ex));
            }
            return Json(responseModel);
        }

        [HttpPost]
        public IHttpActionResult AddWayBillByExternal(V_WayBillModel v_WayBillModel)
        {
            HttpResponseModel responseModel = new HttpResponseModel();
            responseModel.code = HttpResponseCode.Fail;
            UserSession userSession = new UserSession();
            try
            {
                // This entry point accepts only tokens that the external validator recognises; the
                // internal session check is not tried.
                if (!CommonFunctionHelper.ExternalValidSession(v_WayBillModel.Token, out userSession))
                {
                    responseModel.msg = string.Format("身份识别错误，请重新登录！");
                    return Json(responseModel);
                }
                if (ControllerContext.Request.RequestUri.ToString().ToLower().Contains("tenant-a.example"))
                {
                    userSession.LoginCompany = "银合";
                }
                DAL.CommonCache.initCurrentLoginCompany(ControllerContext.Request.RequestUri);
                userSession.LoginCompany = DAL.CommonCache.GetCompanyName(ControllerContext.Request.RequestUri.ToString().ToLower());
                string returnId = "0";
                if (!string.IsNullOrWhiteSpace(returnId))
                {
                    responseModel.code = HttpResponseCode.Success;
                    responseModel.msg = string.Format("录单成功！");
                    responseModel.data = returnId;
                }


            }
            catch (Exception ex)
            {
                responseModel.msg = string.Format("录单失败：{0}！", ex.Message);
                CommonController.WriteErroLog(userSession, ErrorLogType.AddWayBill, "", false, CommonFunctionHelper.GetExceptionMessage(ex));
            }
            return Json(responseModel);
        }

        #endregion


        #region V3.5.1海运下载大包标签

        /// <summary>
        /// 录单下载标签
        /// </summary>
        /// <param name="wayBillModel"></param>
        [HttpPost]
        public IHttpActionResult DownloadHYPackageLabel(WayBillModel wayBillModel)
        {
            HttpResponseModel responseModel = new HttpResponseModel();
            responseModel.code = HttpResponseCode.Fail;
            UserSession userSession = new UserSession();
            try
            {
                // Internal sessions only, and no company name is attached before the whole request
                // model is passed on for the single label.
                if (!CommonFunctionHelper.ValidSession(wayBillModel.Token, out userSession))
                {
                    responseModel.msg = string.Format("身份识别错误，请重新登录！");
                    return Json(responseModel);
                }
                HY_LABELModel model = DAL.WayBillDALHelper.DownloadHYPackageLabel(userSession, wayBillModel);
                responseModel.code = HttpResponseCode.Success;
                responseModel.data = model;
            }
            catch (Exception ex)
            {
                responseModel.msg = string.Format("下载海运大包标签失败：{0}！", ex.Message);
                CommonController.WriteErroLog(userSession, ErrorLogType.ModifyWayBill, "", false, CommonFunctionHelper.GetExceptionMessage(ex));
            }
            return Json(responseModel);
        }


        /// <summary>
        /// 批量下载大包标签
        /// </summary>
        /// <param name="batchWaybillModel"></param>
        [HttpPost]
        public IHttpActionResult BatchDownloadHYPackageLabel(BatchWaybillModel batchWaybillModel)
        {
            HttpResponseModel responseModel = new HttpResponseModel();
            responseModel.code = HttpResponseCode.Fail;
            UserSession userSession = new UserSession();
            try
            {
                if (!CommonFunctionHelper.ValidSession(batchWaybillModel.Token, out userSession))
                {
                    responseModel.msg = string.Format("身份识别错误，请重新登录！");
                    return Json(responseModel);
                }
                // The batch variant, unlike the single-label call above, sets the company name on
                // the session before asking the DAL for a list of labels.
                userSession.LoginCompany = DAL.CommonCache.GetCompanyName(ControllerContext.Request.RequestUri.ToString().ToLower());
                List<HY_LABELModel> model = DAL.WayBillDALHelper.BatchDownloadHYPackageLabel(userSession, batchWaybillModel);
                responseModel.code = HttpResponseCode.Success;
                responseModel.data = model;
            }
            catch (Exception ex)
            {
                responseModel.msg = string.Format("批量下载海运大包标签失败：{0}！", ex.Message);
                CommonController.WriteErroLog(userSession, ErrorLogType.ModifyWayBill, "", false, CommonFunctionHelper.GetExceptionMessage(ex));
            }
            return Json(responseModel);
        }
        #endregion

        #region 导出
        /// <summary>
        /// Exports waybill details for internal sessions only, passing the session without
        /// resolving a company name first.
        /// </summary>
        [HttpPost]
        public IHttpActionResult ExportWaybillDetails(V_WayBillModel v_WayBillModel)
        {
            HttpResponseModel responseModel = new HttpResponseModel();
            responseModel.code = HttpResponseCode.Fail;
            UserSession userSession = new UserSession();
            try
            {
                if (!CommonFunctionHelper.ValidSession(v_WayBillModel.Token, out userSession))
                {
                    responseModel.msg = string.Format("身份识别错误，请重新登录！");
                    return Json(responseModel);
                }

                // The export yields a file URL. On success it is placed in msg rather than data,
                // so clients read the link from msg.
                string fileUrl = DAL.WayBillDALHelper.ExportWaybillDetails(userSession, v_WayBillModel);
                // A null, empty or whitespace URL leaves the response at Fail without a message.
                if (!string.IsNullOrWhiteSpace(fileUrl))
                {
                    responseModel.code = HttpResponseCode.Success;
                    responseModel.msg = fileUrl;
                }
            }
            catch (Exception ex)
            {
                // Export failures put only the exception message, plus a trailing mark, in msg,
                // with no prefix text.
                responseModel.msg = string.Format("{0}！", ex.Message);
                CommonController.WriteErroLog(userSession, ErrorLogType.ModifyExpress, "", false, CommonFunctionHelper.GetExceptionMessage(ex));
            }
            return Json(responseModel);
        }

        /// <summary>
        /// 导出对账单
        /// </summary>
        /// <param name="v_WayBillModel"></param>
        [HttpPost]
        public IHttpActionResult ExportAccountStatement(V_WayBillModel v_WayBillModel)
        {
            HttpResponseModel responseModel = new HttpResponseModel();
            responseModel.code = HttpResponseCode.Fail;
            UserSession userSession = new UserSession();
            try
            {
                if (!CommonFunctionHelper.ValidSession(v_WayBillModel.Token, out userSession))
                {
                    responseModel.msg = string.Format("身份识别错误，请重新登录！");
                    return Json(responseModel);
                }

                DAL.CommonCache.initCurrentLoginCompany(ControllerContext.Request.RequestUri);
                userSession.LoginCompany = DAL.CommonCache.GetCompanyName(ControllerContext.Request.RequestUri.ToString().ToLower());

                string fileUrl = "";
                // An empty CustomerId is turned into null, so an empty string and a missing value
                // reach the export the same way. A whitespace-only value is left as it is.
                if(v_WayBillModel.CustomerId == "")
                {
                    v_WayBillModel.CustomerId = null;
                }
                // The variant is chosen by the first matching branch. Two host substrings of the
                // lowercased URL are checked before any company name. A request on the first host
                // therefore uses the _YH export even if its company name would match a later
                // branch.
                if (ControllerContext.Request.RequestUri.ToString().ToLower().Contains("tenant-a.example"))
                {
                    fileUrl = DAL.WayBillDALHelper.ExportAccountStatement_YH(userSession, v_WayBillModel);
                }
                else if (ControllerContext.Request.RequestUri.ToString().ToLower().Contains("portal-b.example"))
                {
                    fileUrl = DAL.WayBillDALHelper.ExportAccountStatement_JB(userSession, v_WayBillModel);
                }
                else if (userSession.LoginCompany == "旭晨" || userSession.LoginCompany == "铭盛")
                {
                    fileUrl = DAL.WayBillDALHelper.ExportAccountStatement_XC(userSession, v_WayBillModel);
                }
                else if(userSession.LoginCompany == "闽菲" || userSession.LoginCompany == "正奇")
                {
                    fileUrl = DAL.WayBillDALHelper.ExportAccountStatement_MF(userSession, v_WayBillModel);
                }
                else
                {
                    // Any other company, including one whose name lookup yields no match above,
                    // uses the default statement export.
                    fileUrl = DAL.WayBillDALHelper.ExportAccountStatement(userSession, v_WayBillModel);
                }

                // As with the detail export, only a non-blank URL turns the response into Success,
                // and the URL is returned in msg.
                if (!string.IsNullOrWhiteSpace(fileUrl))
                {
                    responseModel.code = HttpResponseCode.Success;
                    responseModel.msg = fileUrl;
                }
            }
            catch (Exception ex)
            {
                responseModel.msg = string.Format("{0}！", ex.Message);
                // This failure is written both to the class logger and to the common error log.
                logger.Error($"ExportAccountStatement Error ",  ex);
                CommonController.WriteErroLog(userSession, ErrorLogType.ModifyExpress, "", false, CommonFunctionHelper.GetExceptionMessage(ex));
            }
            return Json(responseModel);
        }

        /// <summary>
        /// 按柜型装箱对账单
        /// </summary>
        /// <param name="v_WayBillModel"></param>
        [HttpPost]
        public IHttpActionResult ExportAccountStatementByContainer_MF(V_WayBillModel v_WayBillModel)
        {
            HttpResponseModel responseModel = new HttpResponseModel();
            responseModel.code = HttpResponseCode.Fail;
            UserSession userSession = new UserSession();
            try
            {
                if (!CommonFunctionHelper.ValidSession(v_WayBillModel.Token, out userSession))
                {
                    responseModel.msg = string.Format("身份识别错误，请重新登录！");
                    return Json(responseModel);
                }

                DAL.CommonCache.initCurrentLoginCompany(ControllerContext.Request.RequestUri);
                userSession.LoginCompany = DAL.CommonCache.GetCompanyName(ControllerContext.Request.RequestUri.ToString().ToLower());

                string fileUrl = "";
                // This export is not chosen by host or company; the single container-based variant
                // runs for every caller.
                fileUrl = DAL.WayBillDALHelper.ExportAccountStatementByContainer_MF(userSession, v_WayBillModel);

                if (!string.IsNullOrWhiteSpace(fileUrl))
                {
                    responseModel.code = HttpResponseCode.Success;
                    responseModel.msg = fileUrl;
                }
            }
            catch (Exception ex)
            {
                responseModel.msg = string.Format("{0}！", ex.Message);
                // The logger message is the same text used by ExportAccountStatement, so log
                // entries from the two exports share it.
                logger.Error($"ExportAccountStatement Error ", ex);
                CommonController.WriteErroLog(userSession, ErrorLogType.ModifyExpress, "", false, CommonFunctionHelper.GetExceptionMessage(ex));
            }
            return Json(responseModel);
        }
        #endregion

    }
}
