/*
 * Web API actions over waybills: batch reclassification, reprint counts, returns to warehouse,
 * voiding, sign-for photos, abnormal-item handling, freight and count queries, customs exports,
 * and branch receivables. Each action builds an HttpResponseModel that starts as Fail and
 * validates the Token carried in the posted model into a UserSession. Some actions then check the
 * user's post or narrow the query filters, and all of them call one static WayBillDALHelper
 * method. A true result or a returned list or string flips the response to Success. Exceptions are
 * turned into a failure message plus an error log entry, and every outcome is returned through
 * Json with the result carried in the code field.
 */
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Web.Http;
using MIROVIA.Services.YN.DAL;
using MIROVIA.Services.YN.Library;
using MIROVIA.Services.YN.Model;

namespace MIROVIA.Services.YN.WebApi.Controllers
{
    /// <summary>
    /// 运单
    /// </summary>
    public partial class WayBillController : ApiController
    {
        /// <summary>
        /// 批量修改中国分类
        /// </summary>
        /// <param name="batchWaybillVolumeModel"></param>
        /// <returns></returns>
        [HttpPost]
        public IHttpActionResult BatchModifyCNGoodsNature(BatchWaybillVolumeModel batchWaybillVolumeModel)
        {
            // The response starts as Fail, so an invalid token, a false DAL result and a caught
            // exception all report failure without setting the code again.
            HttpResponseModel httpResponse = new HttpResponseModel();
            httpResponse.code = HttpResponseCode.Fail;
            // Assigned up front because C# definite assignment will not count the out argument
            // inside the try for the catch block; if ValidSession throws, the catch logs against
            // this empty session.
            UserSession userSession = new UserSession();
            try
            {
                // Only internal sessions are accepted here; on success the out argument replaces
                // userSession with the validated session that the DAL call then receives.
                if (!CommonFunctionHelper.ValidSession(batchWaybillVolumeModel.Token, out userSession))
                {
                    httpResponse.msg = "身份识别错误，请重新登录！".FormatWith();
                    return Json(httpResponse);
                }

                // The whole batch model and the caller's session go to the DAL in one call; the
                // controller does no per-item work and sees only the overall true or false.
                bool flag = WayBillDALHelper.BatchModifyCNGoodsNature(userSession, batchWaybillVolumeModel);

                // A false result leaves the code at Fail and no message is set here, so the client
                // gets a failure with an empty msg.
                if (flag)
                {
                    httpResponse.code = HttpResponseCode.Success;
                    httpResponse.msg = "操作成功！批量修改中国分类";
                }
            }
            catch (Exception ex)
            {
                // The user sees only ex.Message, while the log gets the fuller text from
                // GetExceptionMessage, filed under ModifyWayBill with an empty third argument.
                httpResponse.msg = "操作失败：{0}！".FormatWith(ex.Message);
                CommonController.WriteErroLog(userSession, ErrorLogType.ModifyWayBill, "", false, CommonFunctionHelper.GetExceptionMessage(ex));
            }

            // Success and every failure leave through this single Json call, so the outcome is
            // read from httpResponse.code rather than from the HTTP status.
            return Json(httpResponse);
        }

        /// <summary>
        /// 补打发票
        /// </summary>
        /// <param name="wayBillModel"></param>
        /// <returns></returns>
        [HttpPost]
        public IHttpActionResult UpdateWaybillPrintCount(WayBillModel wayBillModel)
        {
            // The same response skeleton as the batch action: Fail by default and Success only
            // when the DAL call reports true.
            HttpResponseModel httpResponse = new HttpResponseModel();
            httpResponse.code = HttpResponseCode.Fail;
            UserSession userSession = new UserSession();
            try
            {
                // The token is validated before any DAL work, so an unauthenticated request never
                // reaches the print-count update.
                if (!CommonFunctionHelper.ValidSession(wayBillModel.Token, out userSession))
                {
                    httpResponse.msg = "身份识别错误，请重新登录！".FormatWith();
                    return Json(httpResponse);
                }



                // The session travels with the model, so the DAL sees which user asked for the
                // print-count change.
                bool flag = WayBillDALHelper.UpdateWaybillPrintCount(userSession, wayBillModel);

                if (flag)
                {
                    httpResponse.code = HttpResponseCode.Success;
                    httpResponse.msg = "修改成功！";
                }
            }
            catch (Exception ex)
            {
                // Same failure path as the other modify actions: the raw exception message goes
                // into msg and the details are logged as ModifyWayBill.
                httpResponse.msg = "修改失败：{0}！".FormatWith(ex.Message);
                CommonController.WriteErroLog(userSession, ErrorLogType.ModifyWayBill, "", false, CommonFunctionHelper.GetExceptionMessage(ex));

            }

            return Json(httpResponse);
        }

        /// <summary>
        /// 退仓
        /// </summary>
        /// <param name="wayBillModel"></param>
        /// <returns></returns>
        [HttpPost]
        public IHttpActionResult ReturnedWayBill(WayBillModel wayBillModel)
        {
            HttpResponseModel httpResponse = new HttpResponseModel();
            httpResponse.code = HttpResponseCode.Fail;
            UserSession userSession = new UserSession();
            try
            {
                // Validation has to run before the post check below, because PostName is read from
                // the session this call fills in.
                if (!CommonFunctionHelper.ValidSession(wayBillModel.Token, out userSession))
                {
                    httpResponse.msg = "身份识别错误，请重新登录！".FormatWith();
                    return Json(httpResponse);
                }

                // Allowed posts: exactly "管理员", or any post name containing "单证" or "客服". Everyone
                // else gets a failure message and the DAL is not called. If PostName were null and
                // not equal to the first value, Contains would throw inside the try and the
                // request would end in the catch.
                if (userSession.PostName != "管理员" && !userSession.PostName.Contains("单证") && !userSession.PostName.Contains("客服"))
                {
                    httpResponse.msg = "登录人没有权限退仓！".FormatWith();
                    return Json(httpResponse);
                }


                // Only the model is passed; the session is used here just for the permission check
                // and for error logging.
                bool flag = WayBillDALHelper.ReturnedWayBill(wayBillModel);

                if (flag)
                {
                    httpResponse.code = HttpResponseCode.Success;
                    // The success message is set only together with the Success code, so msg alone
                    // does not show success; clients must read code.
                    httpResponse.msg = "退仓成功！";
                }
            }
            catch (Exception ex)
            {
                httpResponse.msg = "退仓失败：{0}！".FormatWith(ex.Message);
                CommonController.WriteErroLog(userSession, ErrorLogType.ModifyWayBill, "", false, CommonFunctionHelper.GetExceptionMessage(ex));

            }

            return Json(httpResponse);
        }

        /// <summary>
        /// 作废收货单
        /// </summary>
        /// <param name="wayBillModel"></param>
        /// <returns></returns>
        [HttpPost]
        public IHttpActionResult WayBillVoided(WayBillModel wayBillModel)
        {
            HttpResponseModel httpResponse = new HttpResponseModel();
            httpResponse.code = HttpResponseCode.Fail;
            UserSession userSession = new UserSession();
            try
            {
                // Same gate as the return action: a valid internal session first, then the post
                // check.
                if (!CommonFunctionHelper.ValidSession(wayBillModel.Token, out userSession))
                {
                    httpResponse.msg = "身份识别错误，请重新登录！".FormatWith();
                    return Json(httpResponse);
                }

                // The same post rule as returns to warehouse, with its own refusal message.
                if (userSession.PostName != "管理员" && !userSession.PostName.Contains("单证") && !userSession.PostName.Contains("客服"))
                {
                    httpResponse.msg = "登录人没有权限作废收货单！".FormatWith();
                    return Json(httpResponse);
                }


                // As with returns, the DAL receives the model alone and the session is not passed
                // on.
                bool flag = WayBillDALHelper.WayBillVoided(wayBillModel);

                if (flag)
                {
                    httpResponse.code = HttpResponseCode.Success;
                    httpResponse.msg = "作废成功！";
                }
            }
            catch (Exception ex)
            {
                // Voiding failures are logged under ModifyWayBill, like the other write actions in
                // this controller.
                httpResponse.msg = "作废失败：{0}！".FormatWith(ex.Message);
                CommonController.WriteErroLog(userSession, ErrorLogType.ModifyWayBill, "", false, CommonFunctionHelper.GetExceptionMessage(ex));

            }

            return Json(httpResponse);
        }
        /// <summary>
        ///根据运单的ID查询运单回单的图片
        /// </summary>
        /// <param name="v_WayBillModel"></param>
        /// <returns></returns>

        [HttpPost]
        public IHttpActionResult QueryWaybillReturnedPhoto(V_WayBillModel v_WayBillModel)
        {
            HttpResponseModel httpResponse = new HttpResponseModel();
            httpResponse.code = HttpResponseCode.Fail;
            UserSession userSession = new UserSession();

            try
            {



                // Short-circuit order: the internal check runs first and the external check only
                // if it fails. Each call writes userSession through its out argument, so the
                // session in use is the one from the last call that ran.
                if (!CommonFunctionHelper.ValidSession(v_WayBillModel.Token, out userSession) && !CommonFunctionHelper.ExternalValidSession(v_WayBillModel.Token, out userSession))
                {
                    httpResponse.msg = "身份识别错误，请重新登录！".FormatWith();
                    return Json(httpResponse);
                }

                // Set after validation, because validation replaces userSession through the out
                // argument and would discard a value set earlier. The company is derived from the
                // lower-cased full request URI.
                userSession.LoginCompany = CommonCache.GetCompanyName(ControllerContext.Request.RequestUri.ToString().ToLower());


                // The waybill Id is passed as a string; the whole result goes into data with no
                // paging, and an empty list still counts as Success.
                var list = WayBillDALHelper.QueryWaybillReturnedPhoto(v_WayBillModel.Id.ToString(), userSession);


                httpResponse.code = HttpResponseCode.Success;

                httpResponse.data = list;
            }
            catch (Exception ex)
            {
                httpResponse.msg = "查询运单信息失败：{0}！".FormatWith(ex.Message);
                // Query failures are logged under QueryWayBill with string.Empty, unlike the write
                // actions, which use "" and ModifyWayBill.
                CommonController.WriteErroLog(userSession, ErrorLogType.QueryWayBill, string.Empty, false, CommonFunctionHelper.GetExceptionMessage(ex));
            }


            return Json(httpResponse);
        }

        /// <summary>
        /// 运单签收拍照
        /// </summary>
        /// <param name="waybillPhotoModel"></param>
        /// <returns></returns>
        [HttpPost]
        public IHttpActionResult WaybillSignForPhotograph(WaybillPhotoModel waybillPhotoModel)
        {
            HttpResponseModel httpResponse = new HttpResponseModel();
            httpResponse.code = HttpResponseCode.Fail;
            UserSession userSession = new UserSession();

            try
            {
                // Photo actions accept internal sessions only; external tokens fail here.
                if (!CommonFunctionHelper.ValidSession(waybillPhotoModel.Token, out userSession))
                {
                    httpResponse.msg = "身份识别错误，请重新登录！".FormatWith();
                    return Json(httpResponse);
                }


                // A single photo model goes with the session to the DAL; the DAL decides what
                // counts as a successful sign-for.
                bool flag = WayBillDALHelper.WaybillSignForPhotograph(userSession, waybillPhotoModel);

                if (flag)
                {
                    httpResponse.code = HttpResponseCode.Success;
                    httpResponse.msg = "签收拍照成功！";
                }
            }
            catch (Exception ex)
            {
                httpResponse.msg = "签收拍照失败：{0}！".FormatWith(ex.Message);
                CommonController.WriteErroLog(userSession, ErrorLogType.ModifyWayBill, "", false, CommonFunctionHelper.GetExceptionMessage(ex));

            }

            return Json(httpResponse);
        }

        /// <summary>
        /// 批量运单补签
        /// </summary>
        /// <param name="batchWaybillPhoto"></param>
        /// <returns></returns>
        [HttpPost]
        public IHttpActionResult BatchWaybillSignForPhotograph(BatchWaybillPhoto batchWaybillPhoto)
        {
            HttpResponseModel httpResponse = new HttpResponseModel();
            httpResponse.code = HttpResponseCode.Fail;
            UserSession userSession = new UserSession();

            try
            {
                // The batch variant uses the same internal-only validation as the single-photo
                // action.
                if (!CommonFunctionHelper.ValidSession(batchWaybillPhoto.Token, out userSession))
                {
                    httpResponse.msg = "身份识别错误，请重新登录！".FormatWith();
                    return Json(httpResponse);
                }


                // The batch call returns one boolean for the whole batch, so a partial outcome
                // cannot be seen at this level.
                bool flag = WayBillDALHelper.BatchWaybillSignForPhotograph(userSession, batchWaybillPhoto);

                if (flag)
                {
                    httpResponse.code = HttpResponseCode.Success;
                    // The success and failure messages match the single-photo action, so a client
                    // cannot tell the two apart from the message.
                    httpResponse.msg = "签收拍照成功！";
                }
            }
            catch (Exception ex)
            {
                httpResponse.msg = "签收拍照失败：{0}！".FormatWith(ex.Message);
                CommonController.WriteErroLog(userSession, ErrorLogType.ModifyWayBill, "", false, CommonFunctionHelper.GetExceptionMessage(ex));

            }

            return Json(httpResponse);
        }

        /// <summary>
        /// 运单异常件处理
        /// </summary>
        /// <param name="waybillAbnormal"></param>
        /// <returns></returns>
        [HttpPost]
        public IHttpActionResult WayBillAbnormal(WaybillAbnormal waybillAbnormal)
        {
            HttpResponseModel httpResponse = new HttpResponseModel();
            httpResponse.code = HttpResponseCode.Fail;
            UserSession userSession = new UserSession();

            try
            {
                if (!CommonFunctionHelper.ValidSession(waybillAbnormal.Token, out userSession))
                {
                    httpResponse.msg = "身份识别错误，请重新登录！".FormatWith();
                    return Json(httpResponse);
                }


                // The argument order is model first and session second, the reverse of the photo
                // actions.
                bool flag = WayBillDALHelper.WayBillAbnormal(waybillAbnormal, userSession);

                if (flag)
                {
                    httpResponse.code = HttpResponseCode.Success;
                    httpResponse.msg = "异常件处理成功！";
                }
            }
            catch (Exception ex)
            {
                httpResponse.msg = "异常件处理失败：{0}！".FormatWith(ex.Message);
                CommonController.WriteErroLog(userSession, ErrorLogType.ModifyWayBill, "", false, CommonFunctionHelper.GetExceptionMessage(ex));

            }

            return Json(httpResponse);
        }

        /// <summary>
        /// 查询异常件处理
        /// </summary>
        [HttpPost]
        public IHttpActionResult QueryWaybillAbnormal(WaybillAbnormal waybillAbnormal)
        {
            HttpResponseModel httpResponse = new HttpResponseModel();
            httpResponse.code = HttpResponseCode.Fail;
            UserSession userSession = new UserSession();
            try
            {



                // Internal and external tokens are both accepted, using the same short-circuit
                // order as the returned-photo query.
                if (!CommonFunctionHelper.ValidSession(waybillAbnormal.Token, out userSession) && !CommonFunctionHelper.ExternalValidSession(waybillAbnormal.Token, out userSession))
                {
                    httpResponse.msg = "身份识别错误，请重新登录！".FormatWith();
                    return Json(httpResponse);
                }

                // The login company from the request URI is stored on the session after
                // validation, so the DAL query can use it.
                userSession.LoginCompany = CommonCache.GetCompanyName(ControllerContext.Request.RequestUri.ToString().ToLower());

                // The list is returned whole without paging or a count.
                var list = WayBillDALHelper.QueryWaybillAbnormal(waybillAbnormal, userSession);


                httpResponse.code = HttpResponseCode.Success;

                httpResponse.data = list;
            }
            catch (Exception ex)
            {
                httpResponse.msg = "查询运单信息失败：{0}！".FormatWith(ex.Message);
                CommonController.WriteErroLog(userSession, ErrorLogType.QueryWayBill, string.Empty, false, CommonFunctionHelper.GetExceptionMessage(ex));
            }


            return Json(httpResponse);
        }


        /// <summary>
        /// 导出和外报关主表
        /// </summary>
        /// <param name="wayBillModels"></param>
        /// <returns></returns>
        [HttpPost]
        public IHttpActionResult CustomerExportMasterList(WayBillModels wayBillModels)
        {
            HttpResponseModel httpResponse = new HttpResponseModel();
            httpResponse.code = HttpResponseCode.Fail;
            UserSession userSession = new UserSession();
            try
            {


                // Only external tokens are accepted for the export; an internal-only token fails
                // here.
                if (!CommonFunctionHelper.ExternalValidSession(wayBillModels.Token, out userSession))
                {
                    httpResponse.msg = "身份识别错误，请重新登录！".FormatWith();
                    return Json(httpResponse);
                }

                // Unlike the query actions, the company is set through CommonCache from the
                // request URI rather than written onto the session.
                CommonCache.initCurrentLoginCompany(ControllerContext.Request.RequestUri);

                // LoginType is fixed to this value on the session just before the export call,
                // whatever the validated session held.
                userSession.LoginType = "JYPC";
                // The export yields a string rather than a list or boolean.
                string result = WayBillDALHelper.ExportMasterList(userSession, wayBillModels);
                // A null, empty or whitespace result leaves the code at Fail with no message. Any
                // other string is returned in msg, not data, so clients read the export result
                // from msg.
                if (!string.IsNullOrWhiteSpace(result))
                {
                    httpResponse.code = HttpResponseCode.Success;
                    httpResponse.msg = result;
                }
            }
            catch (Exception ex)
            {
                // Only the exception message is returned, with no prefix, and the error is logged
                // as ModifyContainer rather than ModifyWayBill.
                httpResponse.msg = "{0}！".FormatWith(ex.Message);
                CommonController.WriteErroLog(userSession, ErrorLogType.ModifyContainer, "", false, CommonFunctionHelper.GetExceptionMessage(ex));
            }

            return Json(httpResponse);
        }
        /// <summary>
        /// 导出和外报关子表
        /// </summary>
        /// <param name="wayBillModels"></param>
        /// <returns></returns>
        [HttpPost]
        public IHttpActionResult CustomerExportMasterDetailsList(WayBillModels wayBillModels)
        {
            HttpResponseModel httpResponse = new HttpResponseModel();
            httpResponse.code = HttpResponseCode.Fail;
            UserSession userSession = new UserSession();
            try
            {


                // Same external-only gate as the master export.
                if (!CommonFunctionHelper.ExternalValidSession(wayBillModels.Token, out userSession))
                {
                    httpResponse.msg = "身份识别错误，请重新登录！".FormatWith();
                    return Json(httpResponse);
                }

                // The company is set from the request URI before the DAL call, as in the master
                // export.
                CommonCache.initCurrentLoginCompany(ControllerContext.Request.RequestUri);

                userSession.LoginType = "JYPC";
                // The detail export follows the same contract as the master one: a non-blank
                // string means Success and travels in msg.
                string result = WayBillDALHelper.ExportMasterDetailsList(userSession, wayBillModels);


                if (!string.IsNullOrWhiteSpace(result))
                {
                    httpResponse.code = HttpResponseCode.Success;
                    httpResponse.msg = result;
                }
            }
            catch (Exception ex)
            {
                httpResponse.msg = "{0}！".FormatWith(ex.Message);
                // Logged as ModifyContainer, the same as the master export.
                CommonController.WriteErroLog(userSession, ErrorLogType.ModifyContainer, "", false, CommonFunctionHelper.GetExceptionMessage(ex));
            }

            return Json(httpResponse);
        }

        /// <summary>
        /// 分页带客户条件的运单管理
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public IHttpActionResult QueryWayBillFreight(WaybillReceivableModel waybillReceivable)
        {
            HttpResponseModel httpResponse = new HttpResponseModel();
            httpResponse.code = HttpResponseCode.Fail;
            UserSession userSession = new UserSession();
            try
            {



                // Fails only when both checks reject the token; otherwise the branches below
                // decide which filter is forced onto the query.
                if (!CommonFunctionHelper.ValidSession(waybillReceivable.Token, out userSession) && !CommonFunctionHelper.ExternalValidSession(waybillReceivable.Token, out userSession))
                {
                    httpResponse.msg = "身份识别错误，请重新登录！".FormatWith();
                    return Json(httpResponse);
                }
                else if (!CommonFunctionHelper.ValidSession(waybillReceivable.Token, out userSession) && CommonFunctionHelper.ExternalValidSession(waybillReceivable.Token, out userSession))
                {

                    // Reached when the internal check fails and the external one succeeds.
                    // Whatever CustomerId the client sent is overwritten with the logged-in user's
                    // id, so an external user sees only their own waybills.
                    waybillReceivable.CustomerId = userSession.UserId;//如果是外部登录，则限制只能查询该用户的

                }
                else if (!CommonFunctionHelper.ExternalValidSession(waybillReceivable.Token, out userSession) && CommonFunctionHelper.ValidSession(waybillReceivable.Token, out userSession))
                {
                    // Reached when the external check fails and the internal one succeeds; a
                    // salesperson is limited to waybills whose SalerId is their own id, and other
                    // posts keep the filters they sent.
                    if (userSession.PostName == "销售员")
                    {
                        waybillReceivable.SalerId = userSession.UserId;
                    }

                }


                // The DAL returns the full filtered list; paging is done in memory below.
                var list = WayBillDALHelper.QueryWayBillFreight(userSession, waybillReceivable);

                // Paging applies only when page and limit are both positive; otherwise the full
                // list is returned and count is left unset.
                if (waybillReceivable.page > 0 && waybillReceivable.limit > 0)
                {
                    //返回总记录数
                    httpResponse.count = list.Count;

                    // One-based pages: page 3 with limit 20 skips 40 rows and takes up to 20. A
                    // page past the end gives an empty list while count still holds the total.
                    list = list.Skip((waybillReceivable.page - 1) * waybillReceivable.limit).Take(waybillReceivable.limit).ToList();
                }



                httpResponse.code = HttpResponseCode.Success;

                httpResponse.data = list;
            }
            catch (Exception ex)
            {
                httpResponse.msg = "查询运单信息失败：{0}！".FormatWith(ex.Message);
                CommonController.WriteErroLog(userSession, ErrorLogType.QueryWayBill, string.Empty, false, CommonFunctionHelper.GetExceptionMessage(ex));
            }


            return Json(httpResponse);
        }


        /// <summary>
        /// Same flow as QueryWayBillFreight, except that the first gate accepts external tokens
        /// only and the rows come from QueryWayBillFreightH5.
        /// </summary>
        [HttpPost]
        public IHttpActionResult QueryWayBillFreightH5(WaybillReceivableModel waybillReceivable)
        {
            HttpResponseModel httpResponse = new HttpResponseModel();
            httpResponse.code = HttpResponseCode.Fail;
            UserSession userSession = new UserSession();
            try
            {



                // A token that fails the external check is rejected here even if it would pass the
                // internal check.
                if (!CommonFunctionHelper.ExternalValidSession(waybillReceivable.Token, out userSession))
                {
                    httpResponse.msg = "身份识别错误，请重新登录！".FormatWith();
                    return Json(httpResponse);
                }
                else if (!CommonFunctionHelper.ValidSession(waybillReceivable.Token, out userSession) && CommonFunctionHelper.ExternalValidSession(waybillReceivable.Token, out userSession))
                {

                    // When the internal check fails and the external one succeeds, the customer
                    // filter is forced to the logged-in user's id, overriding any CustomerId from
                    // the client.
                    waybillReceivable.CustomerId = userSession.UserId;//如果是外部登录，则限制只能查询该用户的

                }
                else if (!CommonFunctionHelper.ExternalValidSession(waybillReceivable.Token, out userSession) && CommonFunctionHelper.ValidSession(waybillReceivable.Token, out userSession))
                {
                    if (userSession.PostName == "销售员")
                    {
                        waybillReceivable.SalerId = userSession.UserId;
                    }

                }


                // Filtered rows come back in full and are paged in memory, as in the non-H5
                // action.
                var list = WayBillDALHelper.QueryWayBillFreightH5(userSession, waybillReceivable);

                // Same one-based in-memory paging: count holds the full total and data holds at
                // most limit rows.
                if (waybillReceivable.page > 0 && waybillReceivable.limit > 0)
                {
                    //返回总记录数
                    httpResponse.count = list.Count;

                    list = list.Skip((waybillReceivable.page - 1) * waybillReceivable.limit).Take(waybillReceivable.limit).ToList();
                }



                httpResponse.code = HttpResponseCode.Success;

                httpResponse.data = list;
            }
            catch (Exception ex)
            {
                httpResponse.msg = "查询运单信息失败：{0}！".FormatWith(ex.Message);
                CommonController.WriteErroLog(userSession, ErrorLogType.QueryWayBill, string.Empty, false, CommonFunctionHelper.GetExceptionMessage(ex));
            }


            return Json(httpResponse);
        }


        /// <summary>
        /// 查询客户运单票数
        /// </summary>
        /// <param name="customerModel"></param>
        /// <returns></returns>
        [HttpPost]
        public IHttpActionResult QueryCustoemrFreightCount(CustomerModel customerModel)
        {
            HttpResponseModel httpResponse = new HttpResponseModel();
            httpResponse.code = HttpResponseCode.Fail;
            UserSession userSession = new UserSession();
            try
            {



                // Either kind of session is accepted; which one passed does not change the filters
                // below.
                if (!CommonFunctionHelper.ValidSession(customerModel.Token, out userSession) && !CommonFunctionHelper.ExternalValidSession(customerModel.Token, out userSession))
                {
                    httpResponse.msg = "身份识别错误，请重新登录！".FormatWith();
                    return Json(httpResponse);
                }

                // A salesperson is restricted to their own customers whichever check succeeded;
                // note the filter property here is SaleerId, not the SalerId used in the freight
                // queries.
                if (userSession.PostName == "销售员")
                {
                    customerModel.SaleerId = userSession.UserId;
                }


                // The counts come back as a list in data, with no paging.
                var list = WayBillDALHelper.QueryCustoemrFreightCount(userSession, customerModel);

                httpResponse.code = HttpResponseCode.Success;

                httpResponse.data = list;
            }
            catch (Exception ex)
            {
                httpResponse.msg = "查询客户运单票数失败：{0}！".FormatWith(ex.Message);
                CommonController.WriteErroLog(userSession, ErrorLogType.QueryWayBill, string.Empty, false, CommonFunctionHelper.GetExceptionMessage(ex));
            }


            return Json(httpResponse);
        }



        /// <summary>
        /// 生成分仓应收
        /// </summary>
        /// <param name="batchWaybillModel"></param>
        /// <returns></returns>
        [HttpPost]
        public IHttpActionResult GenerateReceivableInfo(BatchWaybillModel batchWaybillModel)
        {
            HttpResponseModel httpResponse = new HttpResponseModel();
            httpResponse.code = HttpResponseCode.Fail;
            UserSession userSession = new UserSession();
            try
            {



                // Generating receivables needs an internal session; external tokens are not tried.
                if (!CommonFunctionHelper.ValidSession(batchWaybillModel.Token, out userSession))
                {
                    httpResponse.msg = "身份识别错误，请重新登录！".FormatWith();
                    return Json(httpResponse);
                }

                // The company from the request URI must be on the session before the DAL call,
                // which receives the model and this session.
                userSession.LoginCompany = CommonCache.GetCompanyName(ControllerContext.Request.RequestUri.ToString().ToLower());

                // A true result is the only Success path; a false result gives Fail with no
                // message.
                bool flag = WayBillDALHelper.GenerateReceivableInfo(batchWaybillModel, userSession);

                if (flag)
                {
                    httpResponse.code = HttpResponseCode.Success;
                    httpResponse.msg = "生成成功";
                }

            }
            catch (Exception ex)
            {
                httpResponse.msg = "生成失败：{0}！".FormatWith(ex.Message);
                CommonController.WriteErroLog(userSession, ErrorLogType.ModifyWayBill, string.Empty, false, CommonFunctionHelper.GetExceptionMessage(ex));
            }


            return Json(httpResponse);
        }

        /// <summary>
        /// 批量审核应收
        /// </summary>
        /// <param name="batchWaybillModel"></param>
        /// <returns></returns>
        [HttpPost]
        public IHttpActionResult BatchAuditReceivable(BatchWaybillModel batchWaybillModel)
        {
            HttpResponseModel httpResponse = new HttpResponseModel();
            httpResponse.code = HttpResponseCode.Fail;
            UserSession userSession = new UserSession();
            try
            {



                // Auditing receivables, like generating them, accepts internal sessions only.
                if (!CommonFunctionHelper.ValidSession(batchWaybillModel.Token, out userSession))
                {
                    httpResponse.msg = "身份识别错误，请重新登录！".FormatWith();
                    return Json(httpResponse);
                }

                // Set after validation so that the out argument does not overwrite it; the DAL
                // audit call then sees the login company.
                userSession.LoginCompany = CommonCache.GetCompanyName(ControllerContext.Request.RequestUri.ToString().ToLower());

                // The batch is audited in one DAL call that reports a single true or false.
                bool flag = WayBillDALHelper.BatchAuditReceivable(batchWaybillModel, userSession);

                if (flag)
                {
                    httpResponse.code = HttpResponseCode.Success;
                    httpResponse.msg = "审核成功";
                }

            }
            catch (Exception ex)
            {
                httpResponse.msg = "审核失败：{0}！".FormatWith(ex.Message);
                // Audit failures are logged under ModifyWayBill with string.Empty, the same as
                // receivable generation.
                CommonController.WriteErroLog(userSession, ErrorLogType.ModifyWayBill, string.Empty, false, CommonFunctionHelper.GetExceptionMessage(ex));
            }


            return Json(httpResponse);
        }

    }
}
