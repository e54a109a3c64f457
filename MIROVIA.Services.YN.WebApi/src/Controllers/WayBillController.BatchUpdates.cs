/*
 * Exposes HTTP POST actions for waybill operations: report queries, batch edits to channel,
 * shipping method, goods nature and cost, shelving, payment status changes, photos, shipping
 * marks, label data and Excel or manifest exports. Every action follows one pattern. It validates
 * the token carried in the posted model into a UserSession, optionally enriches the session or
 * model from the request URI, delegates the real work to a WayBillDALHelper method, and wraps the
 * outcome in an HttpResponseModel returned as JSON. Failure is reported through the code and msg
 * fields rather than the HTTP status. Exceptions are caught per action and, in most actions,
 * written to the error log.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Web;
using System.Web.Http;
using MIROVIA.Services.YN.WebApi;
using MIROVIA.Services.YN.Model;
using MIROVIA.Services.YN.DAL;
using MIROVIA.Services.YN.Library;


namespace MIROVIA.Services.YN.WebApi.Controllers
{
    public partial class WayBillController : ApiController
    {
        /// <summary>
        /// Accepts a token that passes either the internal or the external session check. Internal
        /// sessions belonging to salespeople are narrowed to their own waybills. Returns the
        /// matching rows in data and the total reported by the DAL in count.
        /// </summary>
        [HttpPost]
        public IHttpActionResult QueryWayBillReportForm(WayBillReportForm v_WayBillModel)
        {
            // The code starts as Fail, so every early return, every exception and every DAL call
            // that returns false without throwing leaves the response marked as failed. Only the
            // explicit success branch flips it. The same holds for every action in this
            // controller.
            HttpResponseModel httpResponse = new HttpResponseModel();
            httpResponse.code = HttpResponseCode.Fail;
            UserSession userSession = new UserSession();

            // The session checks sit inside the try, so an exception thrown while validating the
            // token is also caught and reported in msg instead of escaping the action.
            try
            {
                //验证登录的session 两种方式
                if (!CommonFunctionHelper.ValidSession(v_WayBillModel.Token, out userSession) && !CommonFunctionHelper.ExternalValidSession(v_WayBillModel.Token, out userSession))
                {
                    httpResponse.msg = string.Format("身份识别错误，请重新登录！");
                    return Json(httpResponse);
                }

                // Validation runs again with the internal check only. A token that passed solely
                // through the external check never receives salesperson scoping, so its SalerId
                // filter stays whatever the client posted.
                if (CommonFunctionHelper.ValidSession(v_WayBillModel.Token, out userSession))
                {
                    // Scoping depends on an exact match of PostName against the salesperson post
                    // title; any other post, including a null PostName, keeps the posted filter.
                    if (userSession.PostName == "销售员")
                    {
                        // This overwrites any SalerId sent by the client. A salesperson therefore
                        // only ever queries with their own user id as the filter, whatever value
                        // the request carried.
                        v_WayBillModel.SalerId = userSession.UserId;
                    }
                }
                int totalCount = 0;
                // totalCount is passed by ref and filled by the DAL. The count field comes from
                // that value, not from WayBills.Count, so the two can differ when the DAL returns
                // a subset of the matching rows.
                List<WayBillReportForm> WayBills = WayBillDALHelper.QueryWayBillReportForm(v_WayBillModel, ref totalCount);
                httpResponse.count = totalCount;
                httpResponse.code = HttpResponseCode.Success;
                httpResponse.data = WayBills;
            }
            catch (Exception ex)
            {
                httpResponse.msg = string.Format("查询运单信息失败：{0}！", ex.Message);
                // The log entry uses whatever userSession holds at the moment of the exception. If
                // the failure happened before validation assigned it, that is the empty instance
                // created at the top of the method.
                CommonController.WriteErroLog(userSession, ErrorLogType.QueryWayBill, "", false, CommonFunctionHelper.GetExceptionMessage(ex));
            }

            return Json(httpResponse);
        }


        /// <summary>
        /// 批量修改配载渠道
        /// </summary>
        /// <param name="wayBillModels"></param>
        /// <returns></returns>
        [HttpPost]
        public IHttpActionResult BatchModifyCargoStowageMode(WayBillModels wayBillModels)
        {
            HttpResponseModel httpResponse = new HttpResponseModel();
            httpResponse.code = HttpResponseCode.Fail;
            UserSession userSession = new UserSession();
            // Only the internal session check is accepted here; an externally issued token is
            // rejected with the re-login message.
            try
            {
                //验证登录的session
                if (!CommonFunctionHelper.ValidSession(wayBillModels.Token, out userSession))
                {
                    httpResponse.msg = string.Format("身份识别错误，请重新登录！");
                    return Json(httpResponse);
                }

                // The whole batch goes to the DAL in one call, which also receives the session. If
                // the DAL returns false without throwing, msg is never set, so the client sees
                // Fail with an empty message.
                bool bSucc = WayBillDALHelper.BatchModifyCargoStowageMode(userSession, wayBillModels);
                if (bSucc)
                {
                    httpResponse.code = HttpResponseCode.Success;
                    httpResponse.msg = "操作成功！批量修改配载渠道";
                }
            }
            catch (Exception ex)
            {
                httpResponse.msg = string.Format("操作失败：{0}！", ex.Message);
                // The error is logged under ModifyWayBill, the same log type used by most of the
                // write actions in this controller.
                CommonController.WriteErroLog(userSession, ErrorLogType.ModifyWayBill, "", false, CommonFunctionHelper.GetExceptionMessage(ex));
            }


            return Json(httpResponse);
        }

        /// <summary>
        /// 批量修改运输方式
        /// </summary>
        /// <param name="wayBillModels"></param>
        /// <returns></returns>
        [HttpPost]
        public IHttpActionResult BatchModifyShippingChannel(WayBillModels wayBillModels)
        {
            HttpResponseModel httpResponse = new HttpResponseModel();
            httpResponse.code = HttpResponseCode.Fail;
            UserSession userSession = new UserSession();
            try
            {
                //验证登录的session
                if (!CommonFunctionHelper.ValidSession(wayBillModels.Token, out userSession))
                {
                    httpResponse.msg = string.Format("身份识别错误，请重新登录！");
                    return Json(httpResponse);
                }

                // Same shape as the stowage-mode batch: one DAL call for the whole batch, and a
                // false result leaves code Fail with no message text.
                bool bSucc = WayBillDALHelper.BatchModifyShippingChannel(userSession, wayBillModels);
                if (bSucc)
                {
                    httpResponse.code = HttpResponseCode.Success;
                    httpResponse.msg = "操作成功！批量修改运输方式";
                }
            }
            catch (Exception ex)
            {
                httpResponse.msg = string.Format("操作失败：{0}！", ex.Message);
                CommonController.WriteErroLog(userSession, ErrorLogType.ModifyWayBill, "", false, CommonFunctionHelper.GetExceptionMessage(ex));
            }


            return Json(httpResponse);
        }


        /// <summary>
        /// 客户体积统计导出excel
        /// </summary>
        /// <param name="v_WayBillModel"></param>
        /// <returns></returns>
        [HttpPost]
        public IHttpActionResult ExportCustomerVolumeStatistics(V_WayBillModel v_WayBillModel)
        {
            HttpResponseModel httpResponse = new HttpResponseModel();
            httpResponse.code = HttpResponseCode.Fail;
            UserSession userSession = new UserSession();
            try
            {
                //验证登录的session
                if (!CommonFunctionHelper.ValidSession(v_WayBillModel.Token, out userSession))
                {
                    httpResponse.msg = string.Format("身份识别错误，请重新登录！");
                    return Json(httpResponse);
                }

                string fileName = "";
                // The DAL returns the name of the generated export file. A null, empty or
                // whitespace result counts as failure and leaves msg unset.
                fileName = WayBillDALHelper.ExportCustomerVolumeStatistics(userSession, v_WayBillModel);
                if (!string.IsNullOrWhiteSpace(fileName))
                {
                    httpResponse.code = HttpResponseCode.Success;
                    // On success the file name is returned in msg, not in data, so the client has
                    // to read msg to locate the export.
                    httpResponse.msg = fileName;
                }
                

            }
            catch (Exception ex)
            {
                // The message here is just the exception text followed by an exclamation mark,
                // with no operation-specific prefix.
                httpResponse.msg = string.Format("{0}！", ex.Message);
                // This export is logged under the ModifyExpress log type.
                CommonController.WriteErroLog(userSession, ErrorLogType.ModifyExpress, "", false, CommonFunctionHelper.GetExceptionMessage(ex));
            }


            return Json(httpResponse);
        }

        /// <summary>
        /// 批量设置费用
        /// </summary>
        /// <param name="wayBillModels"></param>
        /// <returns></returns>
        [HttpPost]
        public IHttpActionResult BatchSetWayBillCost(WayBillModels wayBillModels)
        {
            HttpResponseModel httpResponse = new HttpResponseModel();
            httpResponse.code = HttpResponseCode.Fail;
            UserSession userSession = new UserSession();
            // These accumulators collect waybill ids as comma-terminated text. Ids are appended in
            // the order of wayBillModels.wayBills.
            string successOrderNum = "";
            string failOrderNum = "";
            try
            {
                //验证登录的session
                if (!CommonFunctionHelper.ValidSession(wayBillModels.Token, out userSession))
                {
                    httpResponse.msg = string.Format("身份识别错误，请重新登录！");
                    return Json(httpResponse);
                }

                // Each waybill is handled independently with its own DAL call, not as a single
                // batch. A null wayBills collection throws here, and the catch below reports that
                // exception.
                foreach (WayBillModel wbm in wayBillModels.wayBills)
                {
                    // A fresh cost model is built for every waybill. Only WayBillId and, in one
                    // case, SubmitStatus are set on it; every other field keeps its default.
                    WayBillCostModel wayBillCostModel = new WayBillCostModel();
                    // SubmitStatus is copied onto the cost model only when the batch value is
                    // exactly "1". For "0", null or any other value the cost model keeps its
                    // default SubmitStatus.
                    if (wayBillModels.SubmitStatus == "0")
                    {
                    }
                    else if (wayBillModels.SubmitStatus == "1")
                    {
                        wayBillCostModel.SubmitStatus = wayBillModels.SubmitStatus;
                    }
                    wayBillCostModel.WayBillId = wbm.Id;
                    // Successful calls are not rolled back when a later waybill fails or throws,
                    // so the waybills processed earlier keep their saved cost.
                    bool bRes = WayBillDALHelper.SetWayBillCost(userSession, wayBillCostModel);
                    if (bRes)
                    {
                        // Example: ids 5 then 7 both succeed, which yields successOrderNum "5,7,"
                        // with a trailing comma that ends up in the message.
                        successOrderNum = successOrderNum + wbm.Id.ToString() + ",";
                    }
                    else
                    {
                        failOrderNum = failOrderNum + wbm.Id.ToString() + ",";
                    }
                }

                // Any single failure makes the whole response Fail, and only the failed ids are
                // reported. Example: 5 succeeds and 7 fails, so the code is Fail, the message
                // names "7,", and waybill 5 stays saved. An empty wayBills list takes the success
                // branch with an empty id list.
                if (!string.IsNullOrWhiteSpace(failOrderNum))
                {
                    httpResponse.code = HttpResponseCode.Fail;
                    httpResponse.msg = string.Format("运单{0}设置成本失败", failOrderNum);
                }
                else
                {
                    httpResponse.code = HttpResponseCode.Success;
                    httpResponse.msg = string.Format("运单{0}设置成本成功", successOrderNum);
                }
                
            }
            catch (Exception ex)
            {
                // If an exception interrupts the loop, the partial success and fail lists are
                // discarded and only the exception text is returned. This catch writes no error
                // log entry.
                httpResponse.msg = string.Format("批量设置成本失败：{0}！", ex.Message);
            }


            return Json(httpResponse);
        }

        /// <summary>
        /// 获取运单的外箱标签
        /// </summary>
        /// <param name="batchWaybillModel"></param>
        /// <returns></returns>
        [HttpPost]
        public IHttpActionResult BatchGetGroupPrintDataCOMONE(BatchWaybillModel batchWaybillModel)
        {
            HttpResponseModel httpResponse = new HttpResponseModel();
            httpResponse.code = HttpResponseCode.Fail;
            UserSession userSession = new UserSession();

            // Like the report query, this action accepts either internal or external session
            // validation. There is no post-based scoping here.
            try
            {
                //验证登录的session 两种方式
                if (!CommonFunctionHelper.ValidSession(batchWaybillModel.Token, out userSession) && !CommonFunctionHelper.ExternalValidSession(batchWaybillModel.Token, out userSession))
                {
                    httpResponse.msg = string.Format("身份识别错误，请重新登录！");
                    return Json(httpResponse);
                }

                // Success is reported whenever the DAL returns without throwing, even when the
                // list is empty or null. The label rows are returned in data.
                List<HySmallLABELModel> retList = WayBillDALHelper.BatchGetGroupPrintDataCOMONE(userSession, batchWaybillModel);
                httpResponse.code = HttpResponseCode.Success;
                httpResponse.data = retList;
            }
            catch (Exception ex)
            {
                httpResponse.msg = string.Format("下载拼团标签失败：{0}！", ex.Message);
                CommonController.WriteErroLog(userSession, ErrorLogType.ModifyWayBill, "", false, CommonFunctionHelper.GetExceptionMessage(ex));
            }
            return Json(httpResponse);
        }

        /// <summary>
        /// 运单上架
        /// </summary>
        /// <param name="batchWaybillDeclare"></param>
        /// <returns></returns>
        [HttpPost]
        public IHttpActionResult WayBillPutShelf(BatchWaybillDeclare batchWaybillDeclare)
        {
            HttpResponseModel httpResponse = new HttpResponseModel();
            httpResponse.code = HttpResponseCode.Fail;
            UserSession userSession = new UserSession();
            try
            {
                //验证登录的session
                if (!CommonFunctionHelper.ValidSession(batchWaybillDeclare.Token, out userSession))
                {
                    httpResponse.msg = string.Format("身份识别错误，请重新登录！");
                    return Json(httpResponse);
                }

                // This DAL method takes the model first and the session second, the reverse of
                // most other calls in this controller.
                bool bSucc = WayBillDALHelper.WayBillPutShelf(batchWaybillDeclare, userSession);
                if (bSucc)
                {
                    httpResponse.code = HttpResponseCode.Success;
                    // A false result from the DAL leaves code Fail with an empty msg.
                    httpResponse.msg = "上架成功";
                }
            }
            catch (Exception ex)
            {
                httpResponse.msg = string.Format("上架失败：{0}！", ex.Message);
                CommonController.WriteErroLog(userSession, ErrorLogType.ModifyWayBill, "", false, CommonFunctionHelper.GetExceptionMessage(ex));
            }


            return Json(httpResponse);
        }

        /// <summary>
        /// 批量添加运单
        /// </summary>
        /// <param name="accountStatementModel"></param>
        /// <returns></returns>
        [HttpPost]
        public IHttpActionResult BatchAddWayBill(AccountStatementModel accountStatementModel)
        {
            HttpResponseModel httpResponse = new HttpResponseModel();
            httpResponse.code = HttpResponseCode.Fail;
            UserSession userSession = new UserSession();
            try
            {
                //验证登录的session
                if (!CommonFunctionHelper.ValidSession(accountStatementModel.Token, out userSession))
                {
                    httpResponse.msg = string.Format("身份识别错误，请重新登录！");
                    return Json(httpResponse);
                }
               
                bool bSucc = false ;
                if (bSucc)
                {
                    httpResponse.code = HttpResponseCode.Success;
                    httpResponse.msg = "添加成功";
                }
            }
            catch (Exception ex)
            {
                httpResponse.msg = string.Format("添加失败：{0}！", ex.Message);
                CommonController.WriteErroLog(userSession, ErrorLogType.ModifyWayBill, "", false, CommonFunctionHelper.GetExceptionMessage(ex));
            }


            return Json(httpResponse);
        }

        /// <summary>
        /// 修改运单的运费
        /// </summary>
        /// <param name="v_WayBillModel"></param>
        /// <returns></returns>
        [HttpPost]
        public IHttpActionResult ModifyWaybillFee(V_WayBillModel v_WayBillModel)
        {
            HttpResponseModel httpResponse = new HttpResponseModel();
            httpResponse.code = HttpResponseCode.Fail;
            UserSession userSession = new UserSession();
            try
            {
                //验证登录的session
                if (!CommonFunctionHelper.ValidSession(v_WayBillModel.Token, out userSession))
                {
                    httpResponse.msg = string.Format("身份识别错误，请重新登录！");
                    return Json(httpResponse);
                }

                // The modifier id and the timestamp are stamped from the server side before the
                // DAL call, overwriting any values the client posted in these fields.
                v_WayBillModel.ModifierId = userSession.UserId;
                // DateTime.Now gives the server's local time, and ToString() formats it using the
                // current thread culture, so the stored text follows the server's culture
                // settings.
                v_WayBillModel.ModifyDate = System.DateTime.Now.ToString();

                // The DAL receives only the model, not the session. The session's contribution is
                // the ModifierId set just above.
                bool bSucc = WayBillDALHelper.ModifyWaybillFee(v_WayBillModel);
                if (bSucc)
                {
                    httpResponse.code = HttpResponseCode.Success;
                    httpResponse.msg = "运费修改成功";
                }
            }
            catch (Exception ex)
            {
                httpResponse.msg = string.Format("运费修改失败：{0}！", ex.Message);
                CommonController.WriteErroLog(userSession, ErrorLogType.ModifyWayBill, "", false, CommonFunctionHelper.GetExceptionMessage(ex));
            }


            return Json(httpResponse);
        }

        /// <summary>
        /// 修改运单明细图片
        /// </summary>
        /// <param name="wayBillVolume"></param>
        /// <returns></returns>
        [HttpPost]
        public IHttpActionResult UpdateWaybillGoodsImage(WayBillVolumeModel wayBillVolume)
        {
            HttpResponseModel httpResponse = new HttpResponseModel();

            httpResponse.code = HttpResponseCode.Fail;
            UserSession userSession = new UserSession();
            try
            {
                //验证登录的session
                if (!CommonFunctionHelper.ValidSession(wayBillVolume.Token, out userSession))
                {
                    httpResponse.msg = string.Format("身份识别错误，请重新登录！");
                    return Json(httpResponse);
                }


                // The session and the image model go to the DAL together; a false result leaves
                // the response as Fail with no message.
                bool bSucc = WayBillDALHelper.UpdateWaybillGoodsImage(userSession, wayBillVolume);
                if (bSucc)
                {
                    httpResponse.code = HttpResponseCode.Success;
                    httpResponse.msg = "修改成功！";
                }
            }
            catch (Exception ex)
            {
                httpResponse.msg = string.Format("修改失败：{0}！", ex.Message);
                CommonController.WriteErroLog(userSession, ErrorLogType.ModifyWayBill, "", false, CommonFunctionHelper.GetExceptionMessage(ex));
            }

            return Json(httpResponse);
        }

        /// <summary>
        /// 直接转已付款
        /// </summary>
        /// <param name="batchWaybillModel"></param>
        /// <returns></returns>
        [HttpPost]
        public IHttpActionResult WayBillPaid(BatchWaybillModel batchWaybillModel)
        {
            HttpResponseModel httpResponse = new HttpResponseModel();
            httpResponse.code = HttpResponseCode.Fail;
            UserSession userSession = new UserSession();
            try
            {
                //验证登录的session
                if (!CommonFunctionHelper.ValidSession(batchWaybillModel.Token, out userSession))
                {
                    httpResponse.msg = string.Format("身份识别错误，请重新登录！");
                    return Json(httpResponse);
                }
                // LoginCompany is overwritten with a company name looked up from the lowercased
                // full request URI. This happens after validation and before the DAL call, so the
                // DAL sees the URL-derived value, not whatever validation put there.
                userSession.LoginCompany = CommonCache.GetCompanyName(ControllerContext.Request.RequestUri.ToString().ToLower());

                // The DAL takes the model first and the session second.
                bool bSucc = WayBillDALHelper.WayBillPaid(batchWaybillModel,userSession);
                if (bSucc)
                {
                    httpResponse.code = HttpResponseCode.Success;
                    httpResponse.msg = "直接转已付款成功！";
                }
            }
            catch (Exception ex)
            {
                httpResponse.msg = string.Format("直接转已付款失败：{0}！", ex.Message);
                CommonController.WriteErroLog(userSession, ErrorLogType.ModifyWayBill, "", false, CommonFunctionHelper.GetExceptionMessage(ex));
            }

            return Json(httpResponse);
        }

        /// <summary>
        /// 退回到运单的待更新运费
        /// </summary>
        /// <param name="batchWaybillModel"></param>
        /// <returns></returns>
        [HttpPost]
        public IHttpActionResult ReturnWayBillPaymentStatus(BatchWaybillModel batchWaybillModel)
        {
            HttpResponseModel httpResponse = new HttpResponseModel();
            httpResponse.code = HttpResponseCode.Fail;
            UserSession userSession = new UserSession();
            try
            {
                //验证登录的session
                if (!CommonFunctionHelper.ValidSession(batchWaybillModel.Token, out userSession))
                {
                    httpResponse.msg = string.Format("身份识别错误，请重新登录！");
                    return Json(httpResponse);
                }
                // As in WayBillPaid, the company name is derived from the lowercased request URI
                // and written into the session before the status is returned.
                userSession.LoginCompany = CommonCache.GetCompanyName(ControllerContext.Request.RequestUri.ToString().ToLower());

                bool bSucc = WayBillDALHelper.ReturnWayBillPaymentStatus(batchWaybillModel, userSession);
                if (bSucc)
                {
                    httpResponse.code = HttpResponseCode.Success;
                    httpResponse.msg = "退回到待更新运费成功！";
                }
            }
            catch (Exception ex)
            {
                httpResponse.msg = string.Format("退回到待更新运费失败：{0}！", ex.Message);
                CommonController.WriteErroLog(userSession, ErrorLogType.ModifyWayBill, "", false, CommonFunctionHelper.GetExceptionMessage(ex));
            }

            return Json(httpResponse);
        }


        /// <summary>
        /// 运单拍照
        /// </summary>
        /// <param name="waybillPhotoModel"></param>
        /// <returns></returns>
        [HttpPost]
        public IHttpActionResult WaybillPhotograph(WaybillPhotoModel waybillPhotoModel)
        {
            HttpResponseModel httpResponse = new HttpResponseModel();

            httpResponse.code = HttpResponseCode.Fail;
            UserSession userSession = new UserSession();
            try
            {
                //验证登录的session
                if (!CommonFunctionHelper.ValidSession(waybillPhotoModel.Token, out userSession))
                {
                    httpResponse.msg = string.Format("身份识别错误，请重新登录！");
                    return Json(httpResponse);
                }


                // The photo model and the session are handed to the DAL; only a true result
                // produces the success message.
                bool bSucc = WayBillDALHelper.WaybillPhotograph(userSession, waybillPhotoModel);
                if (bSucc)
                {
                    httpResponse.code = HttpResponseCode.Success;
                    httpResponse.msg = "拍照成功！";
                }
            }
            catch (Exception ex)
            {
                httpResponse.msg = string.Format("拍照失败：{0}！", ex.Message);
                CommonController.WriteErroLog(userSession, ErrorLogType.ModifyWayBill, "", false, CommonFunctionHelper.GetExceptionMessage(ex));
            }

            return Json(httpResponse);
        }

        /// <summary>
        /// 导出舱单
        /// </summary>
        /// <param name="wayBillModels"></param>
        /// <returns></returns>
        [HttpPost]
        public IHttpActionResult ExportMasterList(WayBillModels wayBillModels)
        {
            HttpResponseModel httpResponse = new HttpResponseModel();
            httpResponse.code = HttpResponseCode.Fail;
            UserSession userSession = new UserSession();
            try
            {
                //验证登录的session
                if (!CommonFunctionHelper.ValidSession(wayBillModels.Token, out userSession))
                {
                    httpResponse.msg = string.Format("身份识别错误，请重新登录！");
                    return Json(httpResponse);
                }
                // The current login company is initialised from the request URI before the export
                // runs, so any company state this call sets is already in place when the DAL
                // builds the manifest file.
                CommonCache.initCurrentLoginCompany(ControllerContext.Request.RequestUri);

                // As with the other exports, a non-blank file name means success and is returned
                // in msg.
                string fileName = WayBillDALHelper.ExportMasterList(userSession, wayBillModels);
                if (!string.IsNullOrWhiteSpace(fileName))
                {
                    httpResponse.code = HttpResponseCode.Success;
                    httpResponse.msg = fileName;
                }

            }
            catch (Exception ex)
            {
                httpResponse.msg = string.Format("{0}！", ex.Message);
                // Manifest export failures are logged under the ModifyContainer log type.
                CommonController.WriteErroLog(userSession, ErrorLogType.ModifyContainer, "", false, CommonFunctionHelper.GetExceptionMessage(ex));
            }


            return Json(httpResponse);
        }


        /// <summary>
        /// 导出舱单明细
        /// </summary>
        /// <param name="wayBillModels"></param>
        /// <returns></returns>
        [HttpPost]
        public IHttpActionResult ExportMasterDetailsList(WayBillModels wayBillModels)
        {
            HttpResponseModel httpResponse = new HttpResponseModel();
            httpResponse.code = HttpResponseCode.Fail;
            UserSession userSession = new UserSession();
            try
            {
                //验证登录的session
                if (!CommonFunctionHelper.ValidSession(wayBillModels.Token, out userSession))
                {
                    httpResponse.msg = string.Format("身份识别错误，请重新登录！");
                    return Json(httpResponse);
                }
                // This follows the same order as ExportMasterList: the company is initialised from
                // the URI first, then the detail export runs.
                CommonCache.initCurrentLoginCompany(ControllerContext.Request.RequestUri);

                string fileName = WayBillDALHelper.ExportMasterDetailsList(userSession, wayBillModels);
                if (!string.IsNullOrWhiteSpace(fileName))
                {
                    httpResponse.code = HttpResponseCode.Success;
                    httpResponse.msg = fileName;
                }

            }
            catch (Exception ex)
            {
                httpResponse.msg = string.Format("{0}！", ex.Message);
                CommonController.WriteErroLog(userSession, ErrorLogType.ModifyContainer, "", false, CommonFunctionHelper.GetExceptionMessage(ex));
            }


            return Json(httpResponse);
        }

        /// <summary>
        /// Creates a shipping mark. The creator comes from the validated session, and Ticket holds
        /// the company name resolved from the request URL. Both are set on the posted model before
        /// it is handed to the DAL.
        /// </summary>
        [HttpPost]
        public IHttpActionResult AddMarks(ShippingMarksModel shippingMarksModel)
        {
            HttpResponseModel httpResponse = new HttpResponseModel();
            httpResponse.code = HttpResponseCode.Fail;
            UserSession userSession = new UserSession();

            try
            {
                // The if branch always returns, so the else is reached only with a valid session.
                // CreaterId is then taken from that session and replaces any posted value.
                if (!CommonFunctionHelper.ValidSession(shippingMarksModel.Token, out userSession))
                {
                    httpResponse.msg = string.Format("身份识别错误，请重新登录！");
                    return Json(httpResponse);
                } else
                {
                    shippingMarksModel.CreaterId = userSession.UserId;
                }
                // Ticket is filled with the company name derived from the lowercased request URI,
                // replacing any posted value.
                shippingMarksModel.Ticket = CommonCache.GetCompanyName(ControllerContext.Request.RequestUri.ToString().ToLower());
                bool bSucc = WayBillDALHelper.AddMarks(shippingMarksModel,userSession);


                if (bSucc)
                {
                    httpResponse.code = HttpResponseCode.Success;
                    httpResponse.msg = "新增唛头成功！";

                }
            }
            catch (Exception ex)
            {
                httpResponse.msg = string.Format("新增唛头失败：{0}！", ex.Message);
                // Failures here are logged under AddShippingMarks rather than the general waybill
                // log type.
                CommonController.WriteErroLog(userSession, ErrorLogType.AddShippingMarks, "", false, CommonFunctionHelper.GetExceptionMessage(ex));
            }
            return Json(httpResponse);
        }


        /// <summary>
        /// 查询 唛头
        /// </summary>
        /// <param name="marksModel"></param>
        /// <returns></returns>
        [HttpPost]
        public IHttpActionResult QueryMarks(MarksModel marksModel)
        {
            HttpResponseModel httpResponse = new HttpResponseModel();
            httpResponse.code = HttpResponseCode.Fail;
            UserSession userSession = new UserSession();
            try
            {
                //验证登录的session
                if (!CommonFunctionHelper.ValidSession(marksModel.Token, out userSession))
                {
                    httpResponse.msg = string.Format("身份识别错误，请重新登录！");
                    return Json(httpResponse);
                }
                // The session's LoginCompany is replaced with the URL-derived company name before
                // the query runs, as in the payment actions.
                userSession.LoginCompany = CommonCache.GetCompanyName(ControllerContext.Request.RequestUri.ToString().ToLower());

                MarksModel marksInfo = WayBillDALHelper.QueryMarks(userSession, marksModel);
                // Success is set as soon as the DAL returns, whether or not a matching mark was
                // found; marksInfo may be null in data.
                httpResponse.code = HttpResponseCode.Success;
                httpResponse.data = marksInfo;
            }
            catch (Exception ex)
            {
                httpResponse.msg = string.Format("查询唛头信息失败：{0}！", ex.Message);
                CommonController.WriteErroLog(userSession, ErrorLogType.QueryShippingMarks, "", false, CommonFunctionHelper.GetExceptionMessage(ex));
            }

            return Json(httpResponse);
        }


        /// <summary>
        /// 批量修改印尼商品性质
        /// </summary>
        /// <param name="batchWaybillVolumeModel"></param>
        /// <returns></returns>
        [HttpPost]
        public IHttpActionResult BatchModifyIDNGoodsNature(BatchWaybillVolumeModel batchWaybillVolumeModel)
        {
            HttpResponseModel httpResponse = new HttpResponseModel();
            httpResponse.code = HttpResponseCode.Fail;
            UserSession userSession = new UserSession();
            try
            {
                //验证登录的session
                if (!CommonFunctionHelper.ValidSession(batchWaybillVolumeModel.Token, out userSession))
                {
                    httpResponse.msg = string.Format("身份识别错误，请重新登录！");
                    return Json(httpResponse);
                }

                // The whole batch of volume rows is passed to the DAL in one call together with
                // the session.
                bool bSucc = WayBillDALHelper.BatchModifyIDNGoodsNature(userSession, batchWaybillVolumeModel);
                if (bSucc)
                {
                    httpResponse.code = HttpResponseCode.Success;
                    httpResponse.msg = "操作成功！批量修改印尼分类";
                }
            }
            catch (Exception ex)
            {
                httpResponse.msg = string.Format("操作失败：{0}！", ex.Message);
                // Errors are logged under ModifyWayBill, and msg carries the exception message
                // after the failure prefix.
                CommonController.WriteErroLog(userSession, ErrorLogType.ModifyWayBill, "", false, CommonFunctionHelper.GetExceptionMessage(ex));
            }


            return Json(httpResponse);
        }
    }
}
