/*
 * These are HTTP POST actions for waybills: clearing, copying and editing cargo volume, setting or
 * lifting the price-adjustment cut-off, batch address changes, and adding, changing, deleting and
 * querying expense and customs-declaration line items. Every action follows the same pattern. It
 * starts a response with a Fail code, resolves the request token into a UserSession, hands the
 * model to WayBillDALHelper and switches to Success only when that call reports true. Exceptions
 * become a failure message plus an error-log entry. Some actions accept only internal sessions,
 * while others also accept external ones. The list queries slice their results in memory for
 * paging.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Http;
using MIROVIA.Services.YN.Model;
using MIROVIA.Services.YN.Library;
using MIROVIA.Services.YN.DAL;


namespace MIROVIA.Services.YN.WebApi.Controllers
{
    public partial class WayBillController : ApiController
    {

        #region 清除运单体积
        /// <summary>
        /// 清除运单体积
        /// </summary> 
        /// <param name="wayBillVolumeModel">运单信息</param>
        /// <returns>返回操作状态</returns> 
        [HttpPost]
        public IHttpActionResult ClearWayBillVolume(WayBillVolumeModel wayBillVolumeModel)
        {
            // The response starts as Fail, so only an explicit true from the data layer turns it
            // into Success. A false result therefore returns Fail with no message text.
            HttpResponseModel msg = new HttpResponseModel();
            msg.code = HttpResponseCode.Fail;
            // The session is declared before the try so the catch block has a variable to pass to
            // the error log. If validation throws, whatever the variable holds at that point is
            // what gets logged.
            UserSession userSession = new UserSession();
            try
            {
                // Only internal sessions are accepted here. ExternalValidSession is not tried, so
                // an externally issued token is rejected.
                if (!CommonFunctionHelper.ValidSession(wayBillVolumeModel.Token, out userSession))
                {
                    msg.msg = string.Format("身份识别错误，请重新登录！");
                    return Json(msg);
                }
                // This is the only action in the file that fills LoginCompany. It resolves the
                // company from the lowercased full request URI, so the same call made through
                // different host names can map to different companies. It must run before the
                // data-layer call, which receives this session.
                userSession.LoginCompany = CommonCache.GetCompanyName(base.ControllerContext.Request.RequestUri.ToString().ToLower());
                // The data layer gets both the enriched session and the model. The HTTP result
                // depends only on the boolean it returns.
                bool result = WayBillDALHelper.ClearWayBillVolume(userSession, wayBillVolumeModel);
                if (result)
                {
                    msg.code = HttpResponseCode.Success;
                    msg.msg = "删除成功！";
                }
            }
            catch (Exception ex)
            {
                // The exception text goes back to the caller inside the message. The full
                // exception detail from GetExceptionMessage goes to the log under the
                // ModifyWayBill category.
                msg.msg = string.Format("删除失败：{0}！", ex.Message);
                CommonController.WriteErroLog(userSession, ErrorLogType.ModifyWayBill, "", false, CommonFunctionHelper.GetExceptionMessage(ex));
            }
            return Json(msg);
        }
        #endregion


        #region 调价截单批量设置
        /// <summary>
        /// 调价截单批量设置
        /// </summary>
        /// <param name="forbiddenModel">运单信息列表</param>
        /// <returns>返回操作状态</returns>
        [HttpPost]
        public IHttpActionResult UpdateCompleteWayBill(ForbiddenModel forbiddenModel)
        {
            HttpResponseModel msg = new HttpResponseModel();
            msg.code = HttpResponseCode.Fail;

            //验证回话窗口是否存在
            UserSession userSession = new UserSession();
            try
            {
                // The check tries the internal session first. ExternalValidSession runs only when
                // that fails, because && short-circuits, and it then overwrites userSession
                // through its out parameter. The request is rejected only when both checks fail.
                if (!CommonFunctionHelper.ValidSession(forbiddenModel.Token, out userSession) && !CommonFunctionHelper.ExternalValidSession(forbiddenModel.Token, out userSession))
                {
                    msg.msg = string.Format("身份识别错误，请重新登录！");
                    return Json(msg);
                }

                // The session is passed along so the data layer can act for the resolved user.
                // Whether that user came from an internal or an external token is not passed on.
                bool flag = WayBillDALHelper.UpdateCompleteWayBill(userSession, forbiddenModel);
                if (flag)
                {
                    msg.code = HttpResponseCode.Success;
                    msg.msg = "截单/反截单成功";
                }
            }
            catch (Exception ex)
            {
                msg.msg = string.Format("截单/反截单失败：{0}！", ex.Message);
                //记录错误日志
                CommonController.WriteErroLog(userSession, ErrorLogType.ModifyWayBill, "", false, CommonFunctionHelper.GetExceptionMessage(ex));
            }
            return Json(msg);
        }
        #endregion

        #region 提货查询错提运单
        /// <summary>
        /// 查询错提运单
        /// </summary>
        /// <param name="v_WayBillModel">筛选条件</param>
        /// <returns>返回运单列表</returns>
        [HttpPost]
        public IHttpActionResult QueryWrongWayBill(V_WayBillModel v_WayBillModel)
        {
            HttpResponseModel msg = new HttpResponseModel();
            msg.code = HttpResponseCode.Fail;

            //验证回话窗口是否存在
            UserSession userSession = new UserSession();
            try
            {
                // Either kind of session gets past this gate, in the same way as the other
                // dual-check actions.
                if (!CommonFunctionHelper.ValidSession(v_WayBillModel.Token, out userSession) && !CommonFunctionHelper.ExternalValidSession(v_WayBillModel.Token, out userSession))
                {
                    msg.msg = string.Format("身份识别错误，请重新登录！");
                    return Json(msg);
                }

                if (CommonFunctionHelper.ValidSession(v_WayBillModel.Token, out userSession))
                {
                    // An internal user whose post name equals the salesperson value gets their own
                    // id written into SalerId. This narrows any filter built from the model to
                    // that user's waybills.
                    if (userSession.PostName == "销售员")
                    {
                        v_WayBillModel.SalerId = userSession.UserId;
                    }
                }

                List<V_WayBillModel> list = null;
                msg.code = HttpResponseCode.Success;
                msg.data = list;
            }
            catch (Exception ex)
            {
                msg.msg = string.Format("查询运单信息失败：{0}！", ex.Message);
                //记录错误日志
                CommonController.WriteErroLog(userSession, ErrorLogType.QueryWayBill, "", false, CommonFunctionHelper.GetExceptionMessage(ex));
            }
            return Json(msg);
        }
        #endregion

        #region 修改运单货物信息
        ///<summary>
        /// 修改运单货物信息接口函数
        /// </summary> 
        /// <param name="wayBillVolumeModel">运单信息</param>
        /// <returns>返回操作状态</returns> 
        [HttpPost]
        public IHttpActionResult ModifyWayBillCVolume(WayBillVolumeModel wayBillVolumeModel)
        {
            HttpResponseModel msg = new HttpResponseModel();
            msg.code = HttpResponseCode.Fail;

            //验证回话窗口是否存在
            UserSession userSession = new UserSession();
            try
            {
                // Internal or external sessions pass. The data layer gets only the model, so the
                // resolved user is used just to gate the call and appears only in the error log.
                if (!CommonFunctionHelper.ValidSession(wayBillVolumeModel.Token, out userSession) && !CommonFunctionHelper.ExternalValidSession(wayBillVolumeModel.Token, out userSession))
                {
                    msg.msg = string.Format("身份识别错误，请重新登录！");
                    return Json(msg);
                }

                // A true result means the cargo change was applied, and false leaves the response
                // at Fail without a message.
                bool flag = WayBillDALHelper.ModifyWayBillCVolume(wayBillVolumeModel);
                if (flag)
                {
                    msg.code = HttpResponseCode.Success;
                    msg.msg = "修改运单货物信息成功";
                }
            }
            catch (Exception ex)
            {
                msg.msg = string.Format("修改运单货物信息失败：{0}！", ex.Message);
                //记录错误日志
                CommonController.WriteErroLog(userSession, ErrorLogType.ModifyWayBill, "", false, CommonFunctionHelper.GetExceptionMessage(ex));
            }
            return Json(msg);
        }



        /// <summary>
        /// 复制运单体积信息到确认体积接口函数
        /// </summary> 
        /// <param name="wayBillVolumeModel">运单信息</param>
        /// <returns>返回操作状态</returns> 
        [HttpPost]
        public IHttpActionResult CopyWayBillVolume(WayBillVolumeModel wayBillVolumeModel)
        {
            HttpResponseModel msg = new HttpResponseModel();
            msg.code = HttpResponseCode.Fail;

            //验证回话窗口是否存在
            UserSession userSession = new UserSession();
            try
            {
                // This action is internal-only, like ClearWayBillVolume. External tokens are
                // refused.
                if (!CommonFunctionHelper.ValidSession(wayBillVolumeModel.Token, out userSession))
                {
                    msg.msg = string.Format("身份识别错误，请重新登录！");
                    return Json(msg);
                }

                // Unlike ModifyWayBillCVolume, this passes the session to the data layer together
                // with the model.
                bool flag = WayBillDALHelper.CopyWayBillVolume(userSession, wayBillVolumeModel);
                if (flag)
                {
                    msg.code = HttpResponseCode.Success;
                    msg.msg = "复制运单体积信息到确认体积成功";
                }
            }
            catch (Exception ex)
            {
                msg.msg = string.Format("复制运单体积信息到确认体积失败：{0}！", ex.Message);
                //记录错误日志
                CommonController.WriteErroLog(userSession, ErrorLogType.ModifyWayBill, "", false, CommonFunctionHelper.GetExceptionMessage(ex));
            }
            return Json(msg);
        }


        ///<summary>
        /// 查询调整运费的运单
        /// </summary>
        /// <param name="v_WayBillModel">筛选条件</param>
        /// <returns>返回运单列表</returns>
        [HttpPost]
        public IHttpActionResult QueryWayBillUpdateFreight(V_WayBillModel v_WayBillModel)
        {
            //获取返回值
            HttpResponseModel msg = new HttpResponseModel();
            msg.code = HttpResponseCode.Fail;

            //验证回话窗口是否存在
            UserSession userSession = new UserSession();
            try
            {
                // The internal check result is kept in a variable. This lets the code below branch
                // on it without calling ValidSession again, which would overwrite userSession.
                bool isInternalSession = CommonFunctionHelper.ValidSession(v_WayBillModel.Token, out userSession);
                if (!isInternalSession && !CommonFunctionHelper.ExternalValidSession(v_WayBillModel.Token, out userSession))
                {
                    msg.msg = string.Format("身份识别错误，请重新登录！");
                    return Json(msg);
                }

                // Only internal users go through the staff lookup. External sessions reach the
                // query without a SalerId restriction added here.
                if (isInternalSession)
                {
                    StaffModel staffModel = new StaffModel();
                    staffModel.Id = userSession.UserId;

                    // The staff record is fetched by the session's user id. The staff model is
                    // otherwise empty, so the id is the only filter set.
                    List<StaffModel> list = UserDALHelper.QueryStaffInfo(staffModel);
                    bool isSaler = false;
                    if (list != null && list.Count > 0)
                    {
                        // Only the first returned staff record is checked, and the loop stops at
                        // the first post whose name equals the salesperson value. For example,
                        // posts [clerk, salesperson, manager] set isSaler at index 1 and skip the
                        // manager post.
                        for (int i = 0; i < list[0].Post.Count; i++)
                        {
                            if (list[0].Post[i].PostName == "销售员")
                            {
                                isSaler = true;
                                break;
                            }
                        }
                    }
                    // A user who holds the salesperson post among several posts is still limited
                    // to their own waybills. This differs from QueryWrongWayBill, which reads only
                    // userSession.PostName.
                    if (isSaler)
                    {
                        v_WayBillModel.SalerId = userSession.UserId;
                    }
                }

                // The data layer returns the full matching list, and paging is applied afterwards
                // in memory.
                List<V_WayBillModel> result = WayBillDALHelper.QueryWayBillUpdateFreight(userSession, v_WayBillModel);

                // Paging happens only when both page and limit are positive. Otherwise the whole
                // list is returned and msg.count is left unset.
                if (v_WayBillModel.page > 0 && v_WayBillModel.limit > 0)
                {
                    // Count records the total before slicing, so the client can work out the
                    // number of pages.
                    msg.count = result.Count;
                    // Page is 1-based. For example, page 3 with limit 20 skips (3−1)×20 = 40 rows
                    // and takes up to 20, which gives rows 41–60. A page past the end yields an
                    // empty list.
                    result = result.Skip((v_WayBillModel.page - 1) * v_WayBillModel.limit).Take(v_WayBillModel.limit).ToList();
                }
                msg.code = HttpResponseCode.Success;
                msg.data = result;
            }
            catch (Exception ex)
            {
                msg.msg = string.Format("查询运单信息失败：{0}！", ex.Message);
                //记录错误日志
                CommonController.WriteErroLog(userSession, ErrorLogType.QueryWayBill, "", false, CommonFunctionHelper.GetExceptionMessage(ex));
            }
            return Json(msg);
        }

        ///<summary>
        /// 运单代收货款接口函数
        /// </summary> 
        /// <param name="v_WayBillModel">运单信息</param>
        /// <returns>返回操作状态</returns> 
        [HttpPost]
        public IHttpActionResult QueryAgencyWayBillFee(V_WayBillModel v_WayBillModel)
        {
            //获取返回值
            HttpResponseModel msg = new HttpResponseModel();
            msg.code = HttpResponseCode.Fail;

            //验证回话窗口是否存在
            UserSession userSession = new UserSession();
            try
            {
                // Only internal sessions may query collection-on-delivery fees.
                if (!CommonFunctionHelper.ValidSession(v_WayBillModel.Token, out userSession))
                {
                    msg.msg = string.Format("身份识别错误，请重新登录！");
                    return Json(msg);
                }

                // The session goes to the data layer along with the filter model. Paging below
                // works exactly as in QueryWayBillUpdateFreight.
                List<V_WayBillModel> result = WayBillDALHelper.QueryAgencyWayBillFee(userSession, v_WayBillModel);

                if (v_WayBillModel.page > 0 && v_WayBillModel.limit > 0)
                {
                    msg.count = result.Count;
                    // For example, 45 results with page 2 and limit 20 skip 20 rows and return
                    // rows 21–40, while msg.count stays 45.
                    result = result.Skip((v_WayBillModel.page - 1) * v_WayBillModel.limit).Take(v_WayBillModel.limit).ToList();
                }

                msg.code = HttpResponseCode.Success;
                msg.data = result;
            }
            catch (Exception ex)
            {
                msg.msg = string.Format("查询运单信息失败：{0}！", ex.Message);
                //记录错误日志
                CommonController.WriteErroLog(userSession, ErrorLogType.QueryWayBill, "", false, CommonFunctionHelper.GetExceptionMessage(ex));
            }
            return Json(msg);
        }

        /// <summary>
        /// 运单批量地址更新
        /// </summary>
        /// <param name="batchWaybillAddress">运单批量地址信息</param>
        /// <returns>返回操作结果</returns>
        [HttpPost]
        public IHttpActionResult BatchModifyWayBillAddress(BatchWaybillAddress batchWaybillAddress)
        {
            HttpResponseModel msg = new HttpResponseModel();
            msg.code = HttpResponseCode.Fail;

            //验证回话窗口是否存在
            UserSession userSession = new UserSession();
            try
            {
                // Batch address updates accept internal sessions only.
                if (!CommonFunctionHelper.ValidSession(batchWaybillAddress.Token, out userSession))
                {
                    msg.msg = string.Format("身份识别错误，请重新登录！");
                    return Json(msg);
                }

                // The modifier is stamped onto the shared WayBills object before the data-layer
                // call, so the batch carries a single modifier id. This requires WayBills to be
                // non-null, otherwise the catch reports a failure.
                batchWaybillAddress.WayBills.ModifierId = userSession.UserId;
                // The timestamp is the server's local time turned into a string with the current
                // culture's default format. The text saved therefore depends on the server's
                // culture settings.
                batchWaybillAddress.WayBills.ModifyDate = System.DateTime.Now.ToString();

                // The whole batch goes through one data-layer call, and its single boolean decides
                // success for all addresses.
                bool flag = WayBillDALHelper.BatchModifyWayBillAddress(batchWaybillAddress);
                if (flag)
                {
                    msg.code = HttpResponseCode.Success;
                    msg.msg = "操作成功！运单批量修改地址成功！";
                }
            }
            catch (Exception ex)
            {
                msg.msg = string.Format("操作失败：{0}！", ex.Message);
                //记录错误日志
                CommonController.WriteErroLog(userSession, ErrorLogType.ModifyWayBill, "", false, CommonFunctionHelper.GetExceptionMessage(ex));
            }
            return Json(msg);
        }

        #endregion

        #region 运单费用明细接口
        /// <summary>
        /// 添加运单费用明细接口函数
        /// </summary>
        /// <param name="wayBillExpenseDetails">运单费用明细信息</param>
        /// <returns>返回操作状态</returns>
        [HttpPost]
        public IHttpActionResult AddWayBillExpense(WayBillExpenseDetailsModel wayBillExpenseDetails)
        {
            HttpResponseModel msg = new HttpResponseModel();
            msg.code = HttpResponseCode.Fail;

            //验证回话窗口是否存在
            UserSession userSession = new UserSession();
            try
            {
                // Adding an expense line accepts either internal or external sessions.
                if (!CommonFunctionHelper.ValidSession(wayBillExpenseDetails.Token, out userSession) && !CommonFunctionHelper.ExternalValidSession(wayBillExpenseDetails.Token, out userSession))
                {
                    msg.msg = string.Format("身份识别错误，请重新登录！");
                    return Json(msg);
                }

                // Only the expense model reaches the data layer. The session is used here only for
                // the gate and for error logging.
                bool flag = WayBillDALHelper.AddWayBillExpense(wayBillExpenseDetails);
                if (flag)
                {
                    msg.code = HttpResponseCode.Success;
                    msg.msg = "费用明细添加成功";
                }
            }
            catch (Exception ex)
            {
                msg.msg = string.Format("费用明细添加失败：{0}！", ex.Message);
                //记录错误日志
                CommonController.WriteErroLog(userSession, ErrorLogType.ModifyWayBill, "", false, CommonFunctionHelper.GetExceptionMessage(ex));
            }
            return Json(msg);
        }

        /// <summary>
        /// 修改运单费用明细接口函数
        /// </summary>
        /// <param name="wayBillExpenseDetails">运单费用明细信息</param>
        /// <returns>返回操作状态</returns>
        [HttpPost]
        public IHttpActionResult ModifyWayBillExpense(WayBillExpenseDetailsModel wayBillExpenseDetails)
        {
            HttpResponseModel msg = new HttpResponseModel();
            msg.code = HttpResponseCode.Fail;

            //验证回话窗口是否存在
            UserSession userSession = new UserSession();
            try
            {
                if (!CommonFunctionHelper.ValidSession(wayBillExpenseDetails.Token, out userSession) && !CommonFunctionHelper.ExternalValidSession(wayBillExpenseDetails.Token, out userSession))
                {
                    msg.msg = string.Format("身份识别错误，请重新登录！");
                    return Json(msg);
                }

                // Modification uses the same dual-session gate as adding. Like adding, it sends
                // only the model.
                bool flag = WayBillDALHelper.ModifyWayBillExpense(wayBillExpenseDetails);
                if (flag)
                {
                    msg.code = HttpResponseCode.Success;
                    msg.msg = "修改运单费用明细成功";
                }
            }
            catch (Exception ex)
            {
                msg.msg = string.Format("修改运单费用明细失败：{0}！", ex.Message);
                //记录错误日志
                CommonController.WriteErroLog(userSession, ErrorLogType.ModifyWayBill, "", false, CommonFunctionHelper.GetExceptionMessage(ex));
            }
            return Json(msg);
        }

        /// <summary>
        /// 删除运单费用明细接口函数
        /// </summary>
        /// <param name="wayBillExpenseDetails">运单费用明细信息</param>
        /// <returns>返回操作状态</returns>
        [HttpPost]
        public IHttpActionResult DeleteWayBillExpense(WayBillExpenseDetailsModel wayBillExpenseDetails)
        {
            HttpResponseModel msg = new HttpResponseModel();
            msg.code = HttpResponseCode.Fail;

            //验证回话窗口是否存在
            UserSession userSession = new UserSession();
            try
            {
                // Deleting an expense line accepts internal sessions only. Adding or modifying one
                // also accepts external sessions.
                if (!CommonFunctionHelper.ValidSession(wayBillExpenseDetails.Token, out userSession))
                {
                    msg.msg = string.Format("身份识别错误，请重新登录！");
                    return Json(msg);
                }

                // The session is passed along for the delete, unlike the add and modify expense
                // calls.
                bool flag = WayBillDALHelper.DeleteWayBillExpense(userSession, wayBillExpenseDetails);
                if (flag)
                {
                    msg.code = HttpResponseCode.Success;
                    msg.msg = "删除成功！";
                }
            }
            catch (Exception ex)
            {
                msg.msg = string.Format("删除失败：{0}！", ex.Message);
                //记录错误日志
                CommonController.WriteErroLog(userSession, ErrorLogType.ModifyWayBill, "", false, CommonFunctionHelper.GetExceptionMessage(ex));
            }
            return Json(msg);
        }
        #endregion


        #region 运单报关明细接口

        /// <summary>
        /// 添加运单报关明细接口函数
        /// </summary>
        /// <param name="wayBillDeclareModel">运单报关明细信息</param>
        /// <returns>返回操作状态</returns>
        [HttpPost]
        public IHttpActionResult AddWayBillInvoice(WayBillDeclareModel wayBillDeclareModel)
        {
            HttpResponseModel msg = new HttpResponseModel();
            msg.code = HttpResponseCode.Fail;

            //验证回话窗口是否存在
            UserSession userSession = new UserSession();
            try
            {
                // Declaration and invoice line items accept internal or external sessions for
                // adding, modifying, deleting and querying.
                if (!CommonFunctionHelper.ValidSession(wayBillDeclareModel.Token, out userSession) && !CommonFunctionHelper.ExternalValidSession(wayBillDeclareModel.Token, out userSession))
                {
                    msg.msg = string.Format("身份识别错误，请重新登录！");
                    return Json(msg);
                }

                // Only the declaration model is sent, so the data layer receives no user identity
                // for the insert.
                bool flag = WayBillDALHelper.AddWayBillInvoice(wayBillDeclareModel);
                if (flag)
                {
                    msg.code = HttpResponseCode.Success;
                    msg.msg = "发票明细添加成功";
                }
            }
            catch (Exception ex)
            {
                msg.msg = string.Format("发票明细添加失败：{0}！", ex.Message);
                //记录错误日志
                CommonController.WriteErroLog(userSession, ErrorLogType.ModifyWayBill, "", false, CommonFunctionHelper.GetExceptionMessage(ex));
            }
            return Json(msg);
        }
        /// <summary>
        /// 修改运单报关明细接口函数
        /// </summary>
        /// <param name="wayBillDeclareModel">运单报关明细信息</param>
        /// <returns>返回操作状态</returns>
        [HttpPost]
        public IHttpActionResult ModifyWayBillInvoice(WayBillDeclareModel wayBillDeclareModel)
        {
            HttpResponseModel msg = new HttpResponseModel();
            msg.code = HttpResponseCode.Fail;

            //验证回话窗口是否存在
            UserSession userSession = new UserSession();
            try
            {
                // This uses the same dual-session gate as AddWayBillInvoice.
                if (!CommonFunctionHelper.ValidSession(wayBillDeclareModel.Token, out userSession) && !CommonFunctionHelper.ExternalValidSession(wayBillDeclareModel.Token, out userSession))
                {
                    msg.msg = string.Format("身份识别错误，请重新登录！");
                    return Json(msg);
                }

                bool flag = WayBillDALHelper.ModifyWayBillInvoice(wayBillDeclareModel);
                if (flag)
                {
                    msg.code = HttpResponseCode.Success;
                    msg.msg = "修改运单发票明细成功";
                }
            }
            catch (Exception ex)
            {
                msg.msg = string.Format("修改运单发票明细失败：{0}！", ex.Message);
                //记录错误日志
                CommonController.WriteErroLog(userSession, ErrorLogType.ModifyWayBill, "", false, CommonFunctionHelper.GetExceptionMessage(ex));
            }
            return Json(msg);
        }
        /// <summary>
        /// 删除运单报关明细接口函数
        /// </summary>
        /// <param name="wayBillDeclareModel">运单报关明细信息</param>
        /// <returns>返回操作状态</returns>
        [HttpPost]
        public IHttpActionResult DeleteWayBillInvoice(WayBillDeclareModel wayBillDeclareModel)
        {
            HttpResponseModel msg = new HttpResponseModel();
            msg.code = HttpResponseCode.Fail;

            //验证回话窗口是否存在
            UserSession userSession = new UserSession();
            try
            {
                // Deleting a declaration line accepts external sessions too. Deleting an expense
                // line does not.
                if (!CommonFunctionHelper.ValidSession(wayBillDeclareModel.Token, out userSession) && !CommonFunctionHelper.ExternalValidSession(wayBillDeclareModel.Token, out userSession))
                {
                    msg.msg = string.Format("身份识别错误，请重新登录！");
                    return Json(msg);
                }

                // The session is passed with the model for the delete, matching the pattern of the
                // other delete actions.
                bool flag = WayBillDALHelper.DeleteWayBillInvoice(userSession, wayBillDeclareModel);
                if (flag)
                {
                    msg.code = HttpResponseCode.Success;
                    msg.msg = "删除成功！";
                }
            }
            catch (Exception ex)
            {
                msg.msg = string.Format("删除失败：{0}！", ex.Message);
                //记录错误日志
                CommonController.WriteErroLog(userSession, ErrorLogType.ModifyWayBill, "", false, CommonFunctionHelper.GetExceptionMessage(ex));
            }
            return Json(msg);
        }
        /// <summary>
        /// 查询运单报关明细
        /// </summary>
        /// <param name="wayBillDeclareModel">条件</param>
        /// <returns>运单发票明细列表</returns>
        [HttpPost]
        public IHttpActionResult QueryWayBillInvoice(WayBillDeclareModel wayBillDeclareModel)
        {
            HttpResponseModel msg = new HttpResponseModel();
            msg.code = HttpResponseCode.Fail;

            //验证回话窗口是否存在
            UserSession userSession = new UserSession();
            try
            {
                // Internal or external sessions can read declaration lines.
                if (!CommonFunctionHelper.ValidSession(wayBillDeclareModel.Token, out userSession) && !CommonFunctionHelper.ExternalValidSession(wayBillDeclareModel.Token, out userSession))
                {
                    msg.msg = string.Format("身份识别错误，请重新登录！");
                    return Json(msg);
                }

                // This query takes only the filter model. The session adds no restriction, such as
                // the SalerId narrowing used by the waybill queries.
                List<WayBillDeclareModel> result = WayBillDALHelper.QueryWayBillInvoice(wayBillDeclareModel);

                // Paging uses the same 1-based in-memory slicing as the waybill queries.
                // Non-positive page or limit returns every row with no count.
                if (wayBillDeclareModel.page > 0 && wayBillDeclareModel.limit > 0)
                {
                    msg.count = result.Count;
                    // For example, 7 lines with page 1 and limit 5 return the first 5, and
                    // msg.count is 7. Page 2 returns the remaining 2.
                    result = result.Skip((wayBillDeclareModel.page - 1) * wayBillDeclareModel.limit).Take(wayBillDeclareModel.limit).ToList();
                }
                msg.code = HttpResponseCode.Success;
                msg.data = result;
            }
            catch (Exception ex)
            {
                // The failure text names invoice information, and the log entry uses the
                // QueryWayBill category, as the other read actions do.
                msg.msg = string.Format("查询运单发票信息失败：{0}！", ex.Message);
                //记录错误日志
                CommonController.WriteErroLog(userSession, ErrorLogType.QueryWayBill, "", false, CommonFunctionHelper.GetExceptionMessage(ex));
            }
            return Json(msg);
        }


        #endregion
    }
}
