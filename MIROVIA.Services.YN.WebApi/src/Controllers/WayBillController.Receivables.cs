/*
 * Exposes HTTP POST endpoints for waybill receivables, statements, statement export, Indonesian
 * goods classification, customer invoice queries, statement bank accounts and box-number resets,
 * all built on the same pattern. Each action starts from a Fail response and validates the request
 * Token through CommonFunctionHelper; the query and export actions also accept
 * ExternalValidSession as a fallback. Most actions then set the session's LoginCompany from the
 * lowercased request URI, and every action hands the real work to WayBillDALHelper. Exceptions
 * from validation or the DAL become a Fail response carrying the exception message and are
 * recorded through CommonController.WriteErroLog. Two query actions page the DAL's full result
 * list in memory.
 */
using log4net;
using Swashbuckle.Swagger.Annotations;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Web.Http;
using System.Web.Http.Cors;
using MIROVIA.Services.YN.DAL;
using MIROVIA.Services.YN.Library;
using MIROVIA.Services.YN.Model;

namespace MIROVIA.Services.YN.WebApi.Controllers
{
    /// <summary>
    /// 运单应收单
    /// </summary>
    public partial class WayBillController : System.Web.Http.ApiController
    {
        /// <summary>
        /// Shared log4net logger. In this file only the export action writes to it, and it does so
        /// in addition to the usual WriteErroLog call.
        /// </summary>
        private readonly ILog logger = LogManager.GetLogger("logger");

        #region 应收单

        /// <summary>
        /// 查询运单应收单信息
        /// </summary>
        [HttpPost]
        public IHttpActionResult QueryWayBillReceivableById(V_WayBillModel v_WayBillModel)
        {
            // The response starts as Fail so that an early return, a false DAL result or a caught
            // exception all report failure unless a later step explicitly sets Success.
            HttpResponseModel result = new HttpResponseModel();
            result.code = HttpResponseCode.Fail;
            // Placeholder session. If the model is null, reading Token throws before any
            // validation runs, and the catch then logs with this empty instance.
            UserSession session = new UserSession();
            try
            {
                // The && short-circuits, so ExternalValidSession runs only when the internal check
                // rejects the token, and it overwrites session through its out parameter. Only
                // when both checks fail does the action return the login error, and that path
                // writes no error log.
                if (!CommonFunctionHelper.ValidSession(v_WayBillModel.Token, out session) && !CommonFunctionHelper.ExternalValidSession(v_WayBillModel.Token, out session))
                {
                    result.msg = string.Format("身份识别错误，请重新登录！");
                    return Json<HttpResponseModel>(result);
                }
                // LoginCompany is derived from the full request URI, lowercased, and must be set
                // before the DAL call so the helper receives it with the session.
                session.LoginCompany = CommonCache.GetCompanyName(ActionContext.Request.RequestUri.ToString().ToLower());

                // Whatever the helper returns, including an empty result, is sent back as data
                // with Success. Only an exception produces Fail here.
                var resultModel = WayBillDALHelper.QueryWayBillReceivableById(session, v_WayBillModel.Id.ToString());

                result.code = HttpResponseCode.Success;
                result.data = resultModel;
            }
            catch (Exception ex)
            {
                // The caller sees only ex.Message in msg. The fuller text built by
                // GetExceptionMessage goes to the error log under the QueryWayBill type.
                result.msg = string.Format("查询运单应收单信息失败：{0}！", ex.Message);
                CommonController.WriteErroLog(session, ErrorLogType.QueryWayBill, "", false, CommonFunctionHelper.GetExceptionMessage(ex));
            }

            return Json<HttpResponseModel>(result);
        }

        /// <summary>
        /// 保存待审核运单收款信息
        /// </summary>
        [HttpPost]
        public IHttpActionResult SaveReceivableInfo(ReceivableInfoModel receivableInfoModel)
        {
            HttpResponseModel result = new HttpResponseModel();
            result.code = HttpResponseCode.Fail;
            UserSession session = new UserSession();
            try
            {
                // This is a write action, so only the internal session check is accepted and there
                // is no external fallback.
                if (!CommonFunctionHelper.ValidSession(receivableInfoModel.Token, out session))
                {
                    result.msg = string.Format("身份识别错误，请重新登录！");
                    return Json<HttpResponseModel>(result);
                }
                session.LoginCompany = CommonCache.GetCompanyName(ActionContext.Request.RequestUri.ToString().ToLower());
                // A false return without an exception leaves code at Fail and msg empty, so the
                // client gets a failure with no explanation.
                var flag = WayBillDALHelper.SaveReceivableInfo(receivableInfoModel, session);
                if (flag)
                {
                    result.code = HttpResponseCode.Success;
                    result.msg = "保存成功";
                }
            }
            catch (Exception ex)
            {
                result.msg = string.Format("保存失败：{0}！", ex.Message);
                // Save failures are logged under the ModifyWayBill type, the same type used by the
                // delete and batch-modify actions.
                CommonController.WriteErroLog(session, ErrorLogType.ModifyWayBill, "", false, CommonFunctionHelper.GetExceptionMessage(ex));
            }

            return Json<HttpResponseModel>(result);
        }

        /// <summary>
        /// 批量保存运单收款信息
        /// </summary>
        [HttpPost]
        public IHttpActionResult BatchModifyReceivableInfo(BatchReceivables batchReceivables)
        {
            HttpResponseModel result = new HttpResponseModel();
            result.code = HttpResponseCode.Fail;
            UserSession session = new UserSession();
            try
            {
                if (!CommonFunctionHelper.ValidSession(batchReceivables.Token, out session))
                {
                    result.msg = string.Format("身份识别错误，请重新登录！");
                    return Json<HttpResponseModel>(result);
                }
                session.LoginCompany = CommonCache.GetCompanyName(ActionContext.Request.RequestUri.ToString().ToLower());
                // The helper builds the whole response, replacing the Fail default together with
                // its code, msg and data. If it throws, the assignment never happens, and the
                // original Fail object receives the error message in the catch.
                result = WayBillDALHelper.BatchModifyReceivableInfo(batchReceivables, session);
            }
            catch (Exception ex)
            {
                result.msg = string.Format("保存失败：{0}！", ex.Message);
                CommonController.WriteErroLog(session, ErrorLogType.ModifyWayBill, "", false, CommonFunctionHelper.GetExceptionMessage(ex));
            }

            return Json<HttpResponseModel>(result);
        }

        /// <summary>
        /// 删除应收单明细
        /// </summary>
        [HttpPost]
        public IHttpActionResult DeleteReceivableInfo(ReceivableInfoModel receivableInfoModel)
        {
            HttpResponseModel result = new HttpResponseModel();
            result.code = HttpResponseCode.Fail;
            UserSession session = new UserSession();
            try
            {
                if (!CommonFunctionHelper.ValidSession(receivableInfoModel.Token, out session))
                {
                    result.msg = string.Format("身份识别错误，请重新登录！");
                    return Json<HttpResponseModel>(result);
                }
                session.LoginCompany = CommonCache.GetCompanyName(ActionContext.Request.RequestUri.ToString().ToLower());
                // Delete uses the same ReceivableInfoModel shape as save. Success depends only on
                // the boolean the helper returns.
                var flag = WayBillDALHelper.DeleteReceivableInfo(receivableInfoModel, session);
                if (flag)
                {
                    result.code = HttpResponseCode.Success;
                    result.msg = "删除成功";
                }
            }
            catch (Exception ex)
            {
                result.msg = string.Format("删除失败：{0}！", ex.Message);
                CommonController.WriteErroLog(session, ErrorLogType.ModifyWayBill, "", false, CommonFunctionHelper.GetExceptionMessage(ex));
            }

            return Json<HttpResponseModel>(result);
        }

        /// <summary>
        /// 批量保存应收单
        /// </summary>
        [HttpPost]
        public IHttpActionResult BatchSaveReceivableInfo(BatchReceivables batchReceivables)
        {
            HttpResponseModel result = new HttpResponseModel();
            result.code = HttpResponseCode.Fail;
            UserSession session = new UserSession();
            try
            {
                if (!CommonFunctionHelper.ValidSession(batchReceivables.Token, out session))
                {
                    result.msg = string.Format("身份识别错误，请重新登录！");
                    return Json<HttpResponseModel>(result);
                }
                session.LoginCompany = CommonCache.GetCompanyName(ActionContext.Request.RequestUri.ToString().ToLower());
                // This action takes the same BatchReceivables input as BatchModifyReceivableInfo
                // and, like it, returns the helper's own response object. The two differ only in
                // which DAL method they call and in the log label used on failure.
                result = WayBillDALHelper.BatchSaveReceivableInfo(batchReceivables, session);
            }
            catch (Exception ex)
            {
                result.msg = string.Format("保存失败：{0}！", ex.Message);
                // The error is logged under a literal label rather than an ErrorLogType constant.
                CommonController.WriteErroLog(session, "批量报价", "", false, CommonFunctionHelper.GetExceptionMessage(ex));
            }

            return Json<HttpResponseModel>(result);
        }
        #endregion

        #region 对账单

        /// <summary>
        /// 生成对账单信息
        /// </summary>
        [HttpPost]
        public IHttpActionResult GenerateStatementInfo(BatchReceivable batchReceivable)
        {
            HttpResponseModel result = new HttpResponseModel();
            result.code = HttpResponseCode.Fail;
            UserSession session = new UserSession();
            try
            {
                if (!CommonFunctionHelper.ValidSession(batchReceivable.Token, out session))
                {
                    result.msg = string.Format("身份识别错误，请重新登录！");
                    return Json<HttpResponseModel>(result);
                }
                session.LoginCompany = CommonCache.GetCompanyName(ActionContext.Request.RequestUri.ToString().ToLower());

                // The helper's boolean decides the outcome. A false return leaves Fail with no
                // message, and an exception is reported as a generation failure.
                var flag = WayBillDALHelper.GenerateStatementInfo(batchReceivable, session);
                if (flag)
                {
                    result.code = HttpResponseCode.Success;
                    result.msg = "生成成功";
                }

            }
            catch (Exception ex)
            {
                result.msg = string.Format("生成失败：{0}！", ex.Message);
                CommonController.WriteErroLog(session, "生成对账单", "", false, CommonFunctionHelper.GetExceptionMessage(ex));
            }

            return Json<HttpResponseModel>(result);
        }

        /// <summary>
        /// 对账单确认及撤回确认
        /// </summary>
        [HttpPost]
        public IHttpActionResult VerifyStatement(WaybillReceivableModel waybillReceivable)
        {
            HttpResponseModel result = new HttpResponseModel();
            result.code = HttpResponseCode.Fail;
            UserSession session = new UserSession();
            // name holds the operation label chosen from Status and is reused in the success
            // message, the failure message and the error log. It starts empty, so a failure before
            // it is set produces an unlabelled message and log entry.
            string name = "";
            try
            {
                if (!CommonFunctionHelper.ValidSession(waybillReceivable.Token, out session))
                {
                    result.msg = string.Format("身份识别错误，请重新登录！");
                    return Json<HttpResponseModel>(result);
                }
                session.LoginCompany = CommonCache.GetCompanyName(ActionContext.Request.RequestUri.ToString().ToLower());

                // The whole model, including Status, goes to the helper. This action uses Status
                // only to choose the label it reports.
                var flag = WayBillDALHelper.VerifyStatement(waybillReceivable, session);

                // A blank Status goes down the catch path. Because name is still empty at that
                // point, the reply consists only of the failure text and the exception message.
                if (string.IsNullOrWhiteSpace(waybillReceivable.Status))
                {
                    throw new Exception("请传入需要做的操作");
                }
                // Verified and ToBeVerified are the only two values mapped to labels. Any other
                // non-blank Status leaves name empty, while flag still decides whether the
                // response is Success.
                if (waybillReceivable.Status == WriteOffStatus.Verified)
                {
                    name = "对账单确认";
                }
                else if (waybillReceivable.Status == WriteOffStatus.ToBeVerified)
                {
                    name = "对账单退回待确认";
                }

                if (flag)
                {
                    result.code = HttpResponseCode.Success;
                    result.msg = name + "成功";
                }
            }
            catch (Exception ex)
            {
                // name is joined into the format string before formatting. For example, with
                // Status Verified, a thrown "x" yields the confirm label followed by the failure
                // text and "x".
                result.msg = string.Format(name + "失败：{0}！", ex.Message);
                CommonController.WriteErroLog(session, name, "", false, CommonFunctionHelper.GetExceptionMessage(ex));
            }

            return Json<HttpResponseModel>(result);
        }

        /// <summary>
        /// 查询运单对账单信息
        /// </summary>
        [HttpPost]
        public IHttpActionResult QueryWayBillStatementById(WaybillReceivableDetails waybillReceivableDetails)
        {
            HttpResponseModel result = new HttpResponseModel();
            result.code = HttpResponseCode.Fail;
            UserSession session = new UserSession();
            try
            {
                // Statement lookup accepts external sessions as a fallback, just as the receivable
                // lookup does.
                if (!CommonFunctionHelper.ValidSession(waybillReceivableDetails.Token, out session) && !CommonFunctionHelper.ExternalValidSession(waybillReceivableDetails.Token, out session))
                {
                    result.msg = string.Format("身份识别错误，请重新登录！");
                    return Json<HttpResponseModel>(result);
                }
                session.LoginCompany = CommonCache.GetCompanyName(ActionContext.Request.RequestUri.ToString().ToLower());

                // Only StatementId from the details model is used, converted to a string for the
                // helper.
                var resultModel = WayBillDALHelper.QueryWayBillStatementById(session, waybillReceivableDetails.StatementId.ToString());

                result.code = HttpResponseCode.Success;
                result.data = resultModel;
            }
            catch (Exception ex)
            {
                result.msg = string.Format("查询运单应收单信息失败：{0}！", ex.Message);
                CommonController.WriteErroLog(session, ErrorLogType.QueryWayBill, "", false, CommonFunctionHelper.GetExceptionMessage(ex));
            }

            return Json<HttpResponseModel>(result);
        }

        /// <summary>
        /// 撤回对账单
        /// </summary>
        [HttpPost]
        public IHttpActionResult WithdrawStatement(WaybillReceivableDetails waybillReceivableDetails)
        {
            HttpResponseModel result = new HttpResponseModel();
            result.code = HttpResponseCode.Fail;
            UserSession session = new UserSession();
            try
            {
                // Withdrawal is a write action, so only the internal session check is accepted.
                if (!CommonFunctionHelper.ValidSession(waybillReceivableDetails.Token, out session))
                {
                    result.msg = string.Format("身份识别错误，请重新登录！");
                    return Json<HttpResponseModel>(result);
                }
                session.LoginCompany = CommonCache.GetCompanyName(ActionContext.Request.RequestUri.ToString().ToLower());

                // As with the other boolean-returning actions, a false result produces a Fail
                // response with an empty message.
                var flag = WayBillDALHelper.WithdrawStatement(waybillReceivableDetails, session);
                if (flag)
                {
                    result.code = HttpResponseCode.Success;
                    result.msg = "撤回对账单成功";
                }
            }
            catch (Exception ex)
            {
                result.msg = string.Format("撤回对账单失败：{0}！", ex.Message);
                CommonController.WriteErroLog(session, "撤回对账单", "", false, CommonFunctionHelper.GetExceptionMessage(ex));
            }

            return Json<HttpResponseModel>(result);
        }
        #endregion

        #region 销售员维护应收单

        /// <summary>
        /// 查询运费待审核的运单明细
        /// </summary>
        [HttpPost]
        public IHttpActionResult QueryUnverifiedWayBillReceivable(WaybillReceivableModel waybillReceivable)
        {
            HttpResponseModel result = new HttpResponseModel();
            result.code = HttpResponseCode.Fail;
            UserSession session = new UserSession();
            try
            {
                // This query does not set LoginCompany, so the helper receives the session exactly
                // as validation produced it.
                if (!CommonFunctionHelper.ValidSession(waybillReceivable.Token, out session) && !CommonFunctionHelper.ExternalValidSession(waybillReceivable.Token, out session))
                {
                    result.msg = string.Format("身份识别错误，请重新登录！");
                    return Json<HttpResponseModel>(result);
                }

                // A user whose PostName is exactly 销售员 has SalerId forced to their own UserId,
                // replacing any SalerId sent by the client, so the filter passed to the DAL is
                // tied to that user. Other roles keep whatever SalerId the request carried.
                if (session.PostName == "销售员")
                {
                    waybillReceivable.SalerId = session.UserId;
                }
                // The DAL returns the complete filtered list. Paging happens afterwards in memory,
                // so every matching row is loaded on each request.
                List<WaybillReceivableModel> resultModel = WayBillDALHelper.QueryUnverifiedWayBillReceivable(session, waybillReceivable);
                // Paging applies only when both page and limit are positive. Otherwise the whole
                // list is returned and count stays unset.
                if (waybillReceivable.page > 0 && waybillReceivable.limit > 0)
                {
                    // count is captured before trimming, so it reports the total number of matches
                    // that the client uses to build page numbers.
                    result.count = resultModel.Count;
                    // page is 1-based. For example, page 3 with limit 20 skips 40 rows and takes
                    // up to 20, giving rows 41 to 60. A page past the end yields an empty list
                    // while count still shows the total.
                    resultModel = resultModel.Skip((waybillReceivable.page - 1) * waybillReceivable.limit).Take(waybillReceivable.limit).ToList();
                }
                result.code = HttpResponseCode.Success;
                result.data = resultModel;
            }
            catch (Exception ex)
            {
                result.msg = string.Format("查询运单信息失败：{0}！", ex.Message);
                CommonController.WriteErroLog(session, ErrorLogType.QueryWayBill, "", false, CommonFunctionHelper.GetExceptionMessage(ex));
            }

            return Json<HttpResponseModel>(result);
        }

        #endregion


        #region 对账单导出
        /// <summary>
        /// 导出对账单
        /// </summary>
        [HttpPost]
        public IHttpActionResult ExportAccountStatement_ZY(WaybillReceivableModel waybillReceivableModel)
        {
            HttpResponseModel result = new HttpResponseModel();
            result.code = HttpResponseCode.Fail;
            UserSession session = new UserSession();
            try
            {
                // Export accepts both internal and external sessions.
                if (!CommonFunctionHelper.ValidSession(waybillReceivableModel.Token, out session) && !CommonFunctionHelper.ExternalValidSession(waybillReceivableModel.Token, out session))
                {
                    result.msg = string.Format("身份识别错误，请重新登录！");
                    return Json<HttpResponseModel>(result);
                }
                session.LoginCompany = CommonCache.GetCompanyName(ActionContext.Request.RequestUri.ToString().ToLower());

                // The helper returns a string. A null or whitespace result leaves the response at
                // Fail with no message.
                string waybillReceivableDetails = WayBillDALHelper.ExportAccountStatement_ZY(session, waybillReceivableModel);
                if (!string.IsNullOrWhiteSpace(waybillReceivableDetails))
                {
                    result.code = HttpResponseCode.Success;
                    // On success the returned string travels back in msg, not in data, so clients
                    // read the export result from the message field.
                    result.msg = waybillReceivableDetails;
                }
            }
            catch (Exception ex)
            {
                // Only the bare exception message and a trailing mark reach the caller. The full
                // exception goes to log4net and to the error log under the ModifyExpress type.
                result.msg = string.Format("{0}！", ex.Message);
                logger.Error("ExportAccountStatement Error ", ex);
                CommonController.WriteErroLog(session, ErrorLogType.ModifyExpress, "", false, CommonFunctionHelper.GetExceptionMessage(ex));
            }

            return Json<HttpResponseModel>(result);
        }

        #endregion

        #region 印尼申报
        /// <summary>
        /// 批量确认印尼分类
        /// </summary>
        [HttpPost]
        public IHttpActionResult BatchConfirmIDNGoodsNature(BatchWaybillVolumeModel batchWaybillVolumeModel)
        {
            HttpResponseModel result = new HttpResponseModel();
            result.code = HttpResponseCode.Fail;
            UserSession session = new UserSession();
            try
            {
                // Only the internal check is accepted here, and LoginCompany is not set before the
                // DAL call. The same holds for the other classification, freight, bank account and
                // box-number actions below.
                if (!CommonFunctionHelper.ValidSession(batchWaybillVolumeModel.Token, out session))
                {
                    result.msg = string.Format("身份识别错误，请重新登录！");
                    return Json<HttpResponseModel>(result);
                }

                // The order of arguments differs between helpers: this one takes the session
                // first, while the return-classification and return-freight helpers take it
                // second.
                var flag = WayBillDALHelper.BatchConfirmIDNGoodsNature(session, batchWaybillVolumeModel);
                if (flag)
                {
                    result.code = HttpResponseCode.Success;
                    result.msg = "批量确认印尼分类成功";
                }
            }
            catch (Exception ex)
            {
                result.msg = string.Format("批量确认印尼分类失败：{0}！", ex.Message);
                CommonController.WriteErroLog(session, ErrorLogType.ModifyWayBill, "", false, CommonFunctionHelper.GetExceptionMessage(ex));
            }

            return Json<HttpResponseModel>(result);
        }

        /// <summary>
        /// 批量返回印尼分类
        /// </summary>
        [HttpPost]
        public IHttpActionResult BatchBackConfirmIDNGoodsNature(BatchWaybillVolumeModel batchWaybillVolumeModel)
        {
            HttpResponseModel result = new HttpResponseModel();
            result.code = HttpResponseCode.Fail;
            UserSession session = new UserSession();
            try
            {
                if (!CommonFunctionHelper.ValidSession(batchWaybillVolumeModel.Token, out session))
                {
                    result.msg = string.Format("身份识别错误，请重新登录！");
                    return Json<HttpResponseModel>(result);
                }

                // This call mirrors the confirm action with the same BatchWaybillVolumeModel
                // input. Only the helper and the reported text change.
                var flag = WayBillDALHelper.BatchBackConfirmIDNGoodsNature(batchWaybillVolumeModel, session);
                if (flag)
                {
                    result.code = HttpResponseCode.Success;
                    result.msg = "批量返回确认印尼分类成功";
                }
            }
            catch (Exception ex)
            {
                result.msg = string.Format("批量返回确认印尼分类失败：{0}！", ex.Message);
                CommonController.WriteErroLog(session, ErrorLogType.ModifyWayBill, "", false, CommonFunctionHelper.GetExceptionMessage(ex));
            }

            return Json<HttpResponseModel>(result);
        }

        /// <summary>
        /// 批量返回设置运费
        /// </summary>
        [HttpPost]
        public IHttpActionResult BatchBackSetFreight(BatchWaybillVolumeModel batchWaybillVolumeModel)
        {
            HttpResponseModel result = new HttpResponseModel();
            result.code = HttpResponseCode.Fail;
            UserSession session = new UserSession();
            try
            {
                if (!CommonFunctionHelper.ValidSession(batchWaybillVolumeModel.Token, out session))
                {
                    result.msg = string.Format("身份识别错误，请重新登录！");
                    return Json<HttpResponseModel>(result);
                }

                // The freight return also reuses BatchWaybillVolumeModel. Its outcome depends only
                // on the helper's boolean.
                var flag = WayBillDALHelper.BatchBackSetFreight(batchWaybillVolumeModel, session);
                if (flag)
                {
                    result.code = HttpResponseCode.Success;
                    result.msg = "批量返回设置运费成功";
                }
            }
            catch (Exception ex)
            {
                result.msg = string.Format("批量返回设置运费失败：{0}！", ex.Message);
                CommonController.WriteErroLog(session, ErrorLogType.ModifyWayBill, "", false, CommonFunctionHelper.GetExceptionMessage(ex));
            }

            return Json<HttpResponseModel>(result);
        }
        #endregion

        #region 发票信息

        /// <summary>
        /// 根据条件查询待导出的批次发票信息
        /// </summary>
        [HttpPost]
        public IHttpActionResult QueryCustomerInvoiceInfo(CustomerInvoiceInfo customerInvoice)
        {
            HttpResponseModel result = new HttpResponseModel();
            result.code = HttpResponseCode.Fail;
            UserSession session = new UserSession();
            try
            {
                // Invoice queries accept external sessions but do not set LoginCompany before
                // calling the helper.
                if (!CommonFunctionHelper.ValidSession(customerInvoice.Token, out session) && !CommonFunctionHelper.ExternalValidSession(customerInvoice.Token, out session))
                {
                    result.msg = string.Format("身份识别错误，请重新登录！");
                    return Json<HttpResponseModel>(result);
                }

                // The customerInvoice model serves as both the filter sent to the DAL and the
                // paging input read afterwards.
                List<CustomerInvoiceInfo> resultModel = WayBillDALHelper.QueryCustomerInvoiceInfo(customerInvoice, session);
                // Same in-memory paging rule as the receivable query: both values must be
                // positive. For example, page 1 with limit 50 returns the first 50 rows, and count
                // holds the full total.
                if (customerInvoice.page > 0 && customerInvoice.limit > 0)
                {
                    result.count = resultModel.Count;
                    resultModel = resultModel.Skip((customerInvoice.page - 1) * customerInvoice.limit).Take(customerInvoice.limit).ToList();
                }
                result.code = HttpResponseCode.Success;
                result.data = resultModel;
            }
            catch (Exception ex)
            {
                result.msg = string.Format("查询客户待导出的批次信息失败：{0}！", ex.Message);
                CommonController.WriteErroLog(session, ErrorLogType.QueryWayBill, "", false, CommonFunctionHelper.GetExceptionMessage(ex));
            }

            return Json<HttpResponseModel>(result);
        }
        #endregion

        #region 修改对账单银行账户
        /// <summary>
        /// 修改对账单银行账户
        /// </summary>
        [HttpPost]
        public IHttpActionResult ModifyStatementAccount(StatementAccount statementAccount)
        {
            HttpResponseModel result = new HttpResponseModel();
            result.code = HttpResponseCode.Fail;
            UserSession session = new UserSession();
            try
            {
                // Changing a statement's bank account requires an internal session and accepts no
                // external fallback.
                if (!CommonFunctionHelper.ValidSession(statementAccount.Token, out session))
                {
                    result.msg = string.Format("身份识别错误，请重新登录！");
                    return Json<HttpResponseModel>(result);
                }

                // The whole StatementAccount model goes to the helper. A false return leaves Fail
                // with no message.
                var flag = WayBillDALHelper.ModifyStatementAccount(statementAccount, session);
                if (flag)
                {
                    result.code = HttpResponseCode.Success;
                    result.msg = "修改对账单银行账户成功";
                }
            }
            catch (Exception ex)
            {
                result.msg = string.Format("修改对账单银行账户失败：{0}！", ex.Message);
                // Unlike the other handlers, this one passes the request's StatementNumber to the
                // error log, so a failure can be tied to a specific statement.
                CommonController.WriteErroLog(session, "修改对账单银行账户", statementAccount.StatementNumber, false, CommonFunctionHelper.GetExceptionMessage(ex));
            }
            return Json<HttpResponseModel>(result);
        }
        #endregion

        #region 按票重置箱号
        /// <summary>
        /// 批量重置收货单明细箱号
        /// </summary>
        [HttpPost]
        public IHttpActionResult BatchResetBoxNo(BatchWaybillVolumeModel batchWaybillVolumeModel)
        {
            HttpResponseModel result = new HttpResponseModel();
            result.code = HttpResponseCode.Fail;
            UserSession session = new UserSession();
            try
            {
                // Box-number resets accept only the internal session check.
                if (!CommonFunctionHelper.ValidSession(batchWaybillVolumeModel.Token, out session))
                {
                    result.msg = string.Format("身份识别错误，请重新登录！");
                    return Json<HttpResponseModel>(result);
                }

                // This helper takes the session first, like the classification confirm call.
                // Success depends only on its boolean.
                var flag = WayBillDALHelper.BatchResetBoxNo(session, batchWaybillVolumeModel);
                if (flag)
                {
                    result.code = HttpResponseCode.Success;
                    result.msg = "批量重置收货单明细箱号成功";
                }
            }
            catch (Exception ex)
            {
                // Reset failures share the ModifyWayBill log type with the other waybill write
                // actions in this controller.
                result.msg = string.Format("批量重置收货单明细箱号失败：{0}！", ex.Message);
                CommonController.WriteErroLog(session, ErrorLogType.ModifyWayBill, "", false, CommonFunctionHelper.GetExceptionMessage(ex));
            }

            return Json<HttpResponseModel>(result);
        }
        #endregion
    }

}
