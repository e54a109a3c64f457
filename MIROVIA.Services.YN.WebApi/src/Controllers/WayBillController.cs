/*
 * Serves HTTP POST actions for shipping marks and waybills: adding, importing, changing, disabling
 * and querying marks, and adding, importing, changing and querying waybills. Each action starts
 * from a Fail response, checks the token with ValidSession, and in several actions falls back to
 * ExternalValidSession. It then fills creator, modifier or company fields from the resulting
 * session and the lower-cased request URL before calling the data-layer helpers. A true result
 * from the helper is the only way a write action reports Success, and exceptions are turned into a
 * message in the JSON response. Shipping-mark lists are paged in memory here, while waybill lists
 * get their total count back from the data layer through a ref argument.
 */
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
    /// <summary>
    /// 物流运单
    /// </summary>
    public partial class WayBillController : ApiController
    {
        /// <summary>
        /// Returns a new response model with no token check and no code or message set, so the
        /// client gets whatever HttpResponseModel holds by default.
        /// </summary>
        [HttpGet]
        public IHttpActionResult test()
        {
            HttpResponseModel model = new HttpResponseModel();
            return this.Json(model);
        }
        /// <summary>
        /// 新增唛头
        /// </summary>
        /// <param name="shippingMarksModel"></param>
        /// <returns></returns>
        [HttpPost]
        public IHttpActionResult AddShippingMarks(ShippingMarksModel shippingMarksModel)
        {
            HttpResponseModel model = new HttpResponseModel();
            // The model stays Fail unless the data layer returns true, so a false result sends
            // Fail with an empty msg, and an exception sends Fail with the exception text.
            model.code = HttpResponseCode.Fail;
            UserSession userSession = new UserSession();
            try
            {
                //身份校验
                if (!CommonFunctionHelper.ValidSession(shippingMarksModel.Token, out userSession))
                {
                    // Runs only when the internal check fails, and it happens before the external
                    // check. A mark added with an external token is therefore recorded under
                    // creator id 1, not under the external user's id.
                    shippingMarksModel.CreaterId = 1;//未登录的话，默认1
                    // Because userSession is an out argument, this second check replaces whatever
                    // the failed internal check left in it.
                    if (!CommonFunctionHelper.ExternalValidSession(shippingMarksModel.Token, out userSession))
                    {
                        model.msg = string.Format("身份识别错误，请重新登录！");
                        return this.Json(model);
                    }
                }
                else
                {
                    // For internal users the creator comes from the session, overriding any
                    // CreaterId in the request body.
                    shippingMarksModel.CreaterId = userSession.UserId;//创建者
                }
                // The company name resolved from the lower-cased request URL is stored in the
                // model's Ticket field, and the data layer receives only the model, not the
                // session.
                shippingMarksModel.Ticket = CommonCache.GetCompanyName(ControllerContext.Request.RequestUri.ToString().ToLower());
                bool isSuccess = WayBillDALHelper.AddShippingMarks(shippingMarksModel);
                if (isSuccess)
                {
                    model.code = HttpResponseCode.Success;
                    model.msg = "新增唛头成功！";
                }
            }
            catch (Exception ex)
            {
                model.msg = string.Format("新增唛头失败：{0}！", ex.Message);
                //写错误日志表
                CommonController.WriteErroLog(userSession, ErrorLogType.AddShippingMarks, "", false, CommonFunctionHelper.GetExceptionMessage(ex));
            }
            return this.Json(model);
        }
        /// <summary>
        /// 导入唛头数据库内部调用
        /// </summary>
        /// <param name="channelNo"></param>
        /// <returns></returns>
        [HttpPost]
        public IHttpActionResult ImportShippingMarks(ChannelNo channelNo)
        {
            HttpResponseModel model = new HttpResponseModel();
            model.code = HttpResponseCode.Fail;
            UserSession userSession = new UserSession();
            try
            {
                //身份校验
                if (!CommonFunctionHelper.ValidSession(channelNo.Token, out userSession))
                {
                    model.msg = string.Format("身份识别错误，请重新登录！");
                    return this.Json(model);
                }
                // The creator is always the internal session user. This action has no
                // external-token fallback.
                channelNo.CreaterId = userSession.UserId;
                bool isSuccess = WayBillDALHelper.ImportShippingMarks(channelNo);
                if (isSuccess)
                {
                    model.code = HttpResponseCode.Success;
                    model.msg = "导入唛头成功！";
                }
            }
            catch (Exception ex)
            {
                // Unlike AddShippingMarks, this catch only sets the message and writes no
                // error-log row.
                model.msg = string.Format("导入唛头失败：{0}！", ex.Message);
            }
            return this.Json(model);
        }
        /// <summary>
        /// 修改唛头
        /// </summary>
        /// <param name="shippingMarksModel"></param>
        /// <returns></returns>
        [HttpPost]
        public IHttpActionResult ModifyShippingMarks(ShippingMarksModel shippingMarksModel)
        {
            HttpResponseModel model = new HttpResponseModel();
            model.code = HttpResponseCode.Fail;
            UserSession userSession = new UserSession();
            try
            {
                //身份校验
                if (!CommonFunctionHelper.ValidSession(shippingMarksModel.Token, out userSession))
                {
                    // Same fallback as AddShippingMarks: the external path sets CreaterId to 1 and
                    // leaves ModifierId as the client sent it. Only internal users get their id
                    // written as modifier.
                    shippingMarksModel.CreaterId = 1;//未登录的话，默认1
                    if (!CommonFunctionHelper.ExternalValidSession(shippingMarksModel.Token, out userSession))
                    {
                        model.msg = string.Format("身份识别错误，请重新登录！");
                        return this.Json(model);
                    }
                }
                else
                {
                    shippingMarksModel.ModifierId = userSession.UserId;//修改者
                }
                // ToString with no format follows the server's current culture, so the stored text
                // depends on how the server is set up.
                shippingMarksModel.ModifyDate = DateTime.Now.ToString();
                // As in AddShippingMarks, the company name travels to the data layer inside the
                // Ticket field.
                shippingMarksModel.Ticket = CommonCache.GetCompanyName(ControllerContext.Request.RequestUri.ToString().ToLower());
                bool isSuccess = WayBillDALHelper.ModifyShippingMarks(shippingMarksModel);
                if (isSuccess)
                {
                    model.code = HttpResponseCode.Success;
                    model.msg = "修改唛头成功！";
                }
            }
            catch (Exception ex)
            {
                model.msg = string.Format("修改唛头失败：{0}！", ex.Message);
                //写错误日志表
                CommonController.WriteErroLog(userSession, ErrorLogType.ModifyShippingMarks, "", false, CommonFunctionHelper.GetExceptionMessage(ex));
            }
            return this.Json(model);
        }
        /// <summary>
        /// 查询唛头信息
        /// </summary>
        /// <param name="shippingMarksModel"></param>
        /// <returns></returns>
        [HttpPost]
        public IHttpActionResult QueryShippingMarks(ShippingMarksModel shippingMarksModel)
        {
            HttpResponseModel model = new HttpResponseModel();
            model.code = HttpResponseCode.Fail;
            UserSession userSession = new UserSession();
            try
            {
                //身份校验
                bool isInternalSession = CommonFunctionHelper.ValidSession(shippingMarksModel.Token, out userSession);
                // ExternalValidSession runs only when the internal check fails, because && stops
                // at the first false. In that case userSession holds the external result.
                if (!isInternalSession && !CommonFunctionHelper.ExternalValidSession(shippingMarksModel.Token, out userSession))
                {
                    model.msg = string.Format("身份识别错误，请重新登录！");
                    return this.Json(model);
                }
                if (isInternalSession)
                {
                    //如果是销售员的话，只能看分配给自己的唛头
                    StaffModel staffModel = new StaffModel();
                    staffModel.Id = userSession.UserId;
                    // Posts come from the staff record looked up by user id, not from the
                    // session's PostName. Only the first returned record is examined.
                    var staffInfos = UserDALHelper.QueryStaffInfo(staffModel);
                    bool isSaler = false;
                    if (staffInfos != null && staffInfos.Count > 0)
                    {
                        // Any matching post is enough. For example, posts [客服, 销售员] set isSaler on
                        // the second item and the loop stops there.
                        for (int i = 0; i < staffInfos[0].Post.Count; i++)
                        {
                            if (staffInfos[0].Post[i].PostName == "销售员")
                            {
                                isSaler = true;
                                break;
                            }
                        }
                    }
                    if (isSaler)
                    {
                        // Setting SaleerId to the user's own id narrows the query to marks
                        // assigned to that salesperson, whatever the request asked for.
                        shippingMarksModel.SaleerId = userSession.UserId;
                    }
                }
                userSession.LoginCompany = CommonCache.GetCompanyName(ControllerContext.Request.RequestUri.ToString().ToLower());
                List<ShippingMarksModel> shippingMarksModels1 = WayBillDALHelper.QueryShippingMarks(shippingMarksModel, userSession);
                // Paging happens in memory after the full query and only when page and limit are
                // both positive. Page is 1-based, so page 2 with limit 10 skips 10 rows and takes
                // 10. count is the total before paging and stays unset when no paging is asked
                // for.
                if (shippingMarksModel.page > 0 && shippingMarksModel.limit > 0)
                {
                    model.count = shippingMarksModels1.Count;
                    shippingMarksModels1 = shippingMarksModels1.Skip((shippingMarksModel.page - 1) * shippingMarksModel.limit).Take(shippingMarksModel.limit).ToList();
                }

                model.code = HttpResponseCode.Success;
                model.data = shippingMarksModels1;
            }
            catch (Exception ex)
            {
                model.msg = string.Format("查询唛头信息失败：{0}！", ex.Message);
                //写错误日志表
                CommonController.WriteErroLog(userSession, ErrorLogType.QueryShippingMarks, "", false, CommonFunctionHelper.GetExceptionMessage(ex));
            }
            return this.Json(model);
        }
        /// <summary>
        /// 查询唛头信息(针对数据库调用)
        /// </summary>
        /// <param name="shippingMarksModel"></param>
        /// <returns></returns>
        [HttpPost]
        public IHttpActionResult QueryShippingMarksByAIO(ShippingMarksModel shippingMarksModel)
        {
            HttpResponseModel model = new HttpResponseModel();
            model.code = HttpResponseCode.Fail;
            UserSession userSession = new UserSession();
            //身份校验
            if (CommonFunctionHelper.ValidSession(shippingMarksModel.Token, out userSession))
            {
                //如果是销售员的话，只能看分配给自己的唛头
                StaffModel staffModel = new StaffModel();
                staffModel.Id = userSession.UserId;
                var staffInfos = UserDALHelper.QueryStaffInfo(staffModel);
                bool isSaler = false;
                if (staffInfos != null && staffInfos.Count > 0)
                {
                    for (int i = 0; i < staffInfos[0].Post.Count; i++)
                    {
                        if (staffInfos[0].Post[i].PostName == "销售员")
                        {
                            isSaler = true;
                            break;
                        }
                    }
                }
                if (isSaler)
                {
                    shippingMarksModel.SaleerId = userSession.UserId;
                }
            }
            try
            {
                // A null session is passed, unlike QueryShippingMarks, which passes a session
                // carrying LoginCompany. The sales filter can reach the data layer only through
                // SaleerId on the model.
                List<ShippingMarksModel> shippingMarksModels = WayBillDALHelper.QueryShippingMarks(shippingMarksModel, null);
                if (shippingMarksModel.page > 0 && shippingMarksModel.limit > 0)
                {
                    model.count = shippingMarksModels.Count;
                    shippingMarksModels = shippingMarksModels.Skip((shippingMarksModel.page - 1) * shippingMarksModel.limit).Take(shippingMarksModel.limit).ToList();
                }

                model.code = HttpResponseCode.Success;
                model.data = shippingMarksModels;
            }
            catch (Exception ex)
            {
                model.msg = string.Format("查询唛头信息失败：{0}！", ex.Message);
                //写错误日志表
                CommonController.WriteErroLog(userSession, ErrorLogType.QueryShippingMarks, "", false, CommonFunctionHelper.GetExceptionMessage(ex));
            }
            return this.Json(model);
        }
        /// <summary>
        /// 禁用，反禁用唛头
        /// </summary>
        /// <param name="forbiddenModel"></param>
        /// <returns></returns>
        [HttpPost]
        public IHttpActionResult ForbiddenShippingMarks(ForbiddenModel forbiddenModel)
        {
            HttpResponseModel model = new HttpResponseModel();
            model.code = HttpResponseCode.Fail;
            UserSession userSession = new UserSession();
            try
            {
                //身份校验
                if (!CommonFunctionHelper.ValidSession(forbiddenModel.Token, out userSession) && !CommonFunctionHelper.ExternalValidSession(forbiddenModel.Token, out userSession))
                {
                    model.msg = string.Format("身份识别错误，请重新登录！");
                    return this.Json(model);
                }
                // The internal check runs again to decide who acts. Internal users keep their own
                // session. External callers get a fresh session with UserId 1, so the data layer
                // sees user 1 for them.
                if (!CommonFunctionHelper.ValidSession(forbiddenModel.Token, out userSession))
                {
                    userSession = new UserSession();
                    userSession.UserId = 1;
                }
                bool isSuccess = WayBillDALHelper.ForbiddenShippingMarks(userSession, forbiddenModel);
                if (isSuccess)
                {
                    model.code = HttpResponseCode.Success;
                    model.msg = "操作成功！";
                }
                else
                {
                    model.msg = "禁用/反禁用失败，请联系管理员！";
                }
            }
            catch (Exception ex)
            {
                model.msg = string.Format("禁用反禁用唛头：{0}！", ex.Message);
                //写错误日志表
                CommonController.WriteErroLog(userSession, ErrorLogType.ModifyShippingMarks, "", false, CommonFunctionHelper.GetExceptionMessage(ex));
            }
            return this.Json(model);
        }



        /// <summary>
        /// 用户新增运单
        /// </summary>
        /// <param name="wayBillModel"></param>
        /// <returns></returns>
        [HttpPost]
        public IHttpActionResult AddWayBill(WayBillModel wayBillModel)
        {
            HttpResponseModel model = new HttpResponseModel();
            model.code = HttpResponseCode.Fail;
            UserSession userSession = new UserSession();
            try
            {
                //身份校验
                if (!CommonFunctionHelper.ValidSession(wayBillModel.Token, out userSession) && !CommonFunctionHelper.ExternalValidSession(wayBillModel.Token, out userSession))
                {
                    model.msg = string.Format("身份识别错误，请重新登录！");
                    return this.Json(model);
                }
                // The creator is the user of whichever session passed, internal or external,
                // overriding the request body.
                wayBillModel.CreaterId = userSession.UserId;
                userSession.LoginCompany = CommonCache.GetCompanyName(ControllerContext.Request.RequestUri.ToString().ToLower());
                // The serialized request model is logged before the insert, so it reaches the log
                // even when the insert fails or throws.
                logger.Info($"AddWayBillAPi新增运单参数1{StringUtils.JsonToString(wayBillModel)}");
                bool isSuccess = WayBillDALHelper.AddWayBill(userSession, wayBillModel);
                if (isSuccess)
                {
                    model.code = HttpResponseCode.Success;
                    model.msg = "新增运单成功！";
                }
            }
            catch (Exception ex)
            {
                model.msg = string.Format("新增运单失败：{0}！", ex.Message);
                //写错误日志表
                CommonController.WriteErroLog(userSession, ErrorLogType.AddWayBill, "", false, CommonFunctionHelper.GetExceptionMessage(ex));
            }
            return this.Json(model);
        }


        /// <summary>
        /// 集运的快递申请出货
        /// </summary>
        /// <param name="wayBillModel"></param>
        /// <returns></returns>
        [HttpPost]
        public IHttpActionResult AddJiYunWayBill(WayBillModel wayBillModel)
        {
            HttpResponseModel model = new HttpResponseModel();
            model.code = HttpResponseCode.Fail;
            UserSession userSession = new UserSession();
            try
            {
                //身份校验
                if (!CommonFunctionHelper.ValidSession(wayBillModel.Token, out userSession) && !CommonFunctionHelper.ExternalValidSession(wayBillModel.Token, out userSession))
                {
                    model.msg = string.Format("身份识别错误，请重新登录！");
                    return this.Json(model);
                }
                wayBillModel.CreaterId = userSession.UserId;
                userSession.LoginCompany = CommonCache.GetCompanyName(ControllerContext.Request.RequestUri.ToString().ToLower());
                // Same pattern as AddWayBill: the model is logged first, then the data layer gets
                // the session with the company name set.
                logger.Info($"AddJiYunWayBillAPi快递申请出货参数1{StringUtils.JsonToString(wayBillModel)}");
                bool isSuccess = WayBillDALHelper.AddJiYunWayBill(userSession, wayBillModel);
                if (isSuccess)
                {
                    model.code = HttpResponseCode.Success;
                    model.msg = "快递申请出货成功！";
                }
            }
            catch (Exception ex)
            {
                model.msg = string.Format("快递申请出货失败：{0}！", ex.Message);
                //写错误日志表
                CommonController.WriteErroLog(userSession, ErrorLogType.AddWayBill, "", false, CommonFunctionHelper.GetExceptionMessage(ex));
            }
            return this.Json(model);
        }


        /// <summary>
        /// 导入运单信息
        /// </summary>
        /// <param name="importWayBill"></param>
        /// <returns></returns>
        [HttpPost]
        public IHttpActionResult ImportWayBill(ImportWayBillModel importWayBill)
        {
            HttpResponseModel model = new HttpResponseModel();
            model.code = HttpResponseCode.Fail;
            UserSession userSession = new UserSession();
            try
            {
                //身份校验
                if (!CommonFunctionHelper.ValidSession(importWayBill.Token, out userSession))
                {
                    model.msg = string.Format("身份识别错误，请重新登录！");
                    return this.Json(model);
                }
                // Import needs an internal session. The creator and company are set from it before
                // the data layer runs.
                importWayBill.CreaterId = userSession.UserId;
                userSession.LoginCompany = CommonCache.GetCompanyName(ControllerContext.Request.RequestUri.ToString().ToLower());
                bool isSuccess = false;
                isSuccess = WayBillDALHelper.ImportWayBill(userSession, importWayBill);
                if (isSuccess)
                {
                    model.code = HttpResponseCode.Success;
                    model.msg = "导入运单成功！";
                }

            }
            catch (Exception ex)
            {
                // This catch returns only the message and writes no error-log row, as in
                // ImportShippingMarks.
                model.msg = string.Format("导入运单失败：{0}！", ex.Message);
            }
            return this.Json(model);
        }
        /// <summary>
        /// 导入运单信息
        /// </summary>
        /// <param name="importWayBill"></param>
        /// <returns></returns>
        [HttpPost]
        public IHttpActionResult ImportWayBill_ML(ImportWayBillModel importWayBill)
        {
            HttpResponseModel model = new HttpResponseModel();
            model.code = HttpResponseCode.Fail;
            UserSession userSession = new UserSession();
            try
            {
                //身份校验
                if (!CommonFunctionHelper.ValidSession(importWayBill.Token, out userSession))
                {
                    model.msg = string.Format("身份识别错误，请重新登录！");
                    return this.Json(model);
                }
                importWayBill.CreaterId = userSession.UserId;
                userSession.LoginCompany = CommonCache.GetCompanyName(ControllerContext.Request.RequestUri.ToString().ToLower());
                bool isSuccess = false;
                // Identical to ImportWayBill apart from calling the data layer's separate
                // ImportWayBill_ML routine.
                isSuccess = WayBillDALHelper.ImportWayBill_ML(userSession, importWayBill);
                if (isSuccess)
                {
                    model.code = HttpResponseCode.Success;
                    model.msg = "导入运单成功！";
                }

            }
            catch (Exception ex)
            {
                model.msg = string.Format("导入运单失败：{0}！", ex.Message);
            }
            return this.Json(model);
        }
        /// <summary>
        /// 用户修改订单信息
        /// </summary>
        /// <param name="wayBillModel"></param>
        /// <returns></returns>
        [HttpPost]
        public IHttpActionResult ModifyWayBill(WayBillModel wayBillModel)
        {
            HttpResponseModel model = new HttpResponseModel();
            model.code = HttpResponseCode.Fail;
            UserSession userSession = new UserSession();
            try
            {
                //身份校验
                if (!CommonFunctionHelper.ValidSession(wayBillModel.Token, out userSession) && !CommonFunctionHelper.ExternalValidSession(wayBillModel.Token, out userSession))
                {
                    model.msg = string.Format("身份识别错误，请重新登录！");
                    return this.Json(model);
                }
                // The modifier is the user of whichever session passed, internal or external.
                wayBillModel.ModifierId = userSession.UserId;
                // The current company is set up from the request URI, and LoginCompany is then set
                // on the session, before the data layer runs.
                CommonCache.initCurrentLoginCompany(ControllerContext.Request.RequestUri);
                userSession.LoginCompany = CommonCache.GetCompanyName(ControllerContext.Request.RequestUri.ToString().ToLower());
                bool isSuccess = WayBillDALHelper.ModifyWayBill(wayBillModel, userSession);
                if (isSuccess)
                {
                    model.code = HttpResponseCode.Success;
                    model.msg = "修改运单成功！";
                }
                else
                {
                    model.code = HttpResponseCode.Fail;
                    model.msg = "其他人已经修改过这个订单，请点击刷新重新修改和保存！";
                }
            }
            catch (Exception ex)
            {
                model.msg = string.Format("修改运单失败：{0}！", ex.Message);
                //写错误日志表
                CommonController.WriteErroLog(userSession, ErrorLogType.ModifyWayBill, "", false, CommonFunctionHelper.GetExceptionMessage(ex));
            }
            return this.Json(model);
        }
        /// <summary>
        /// 批量新增运单地址（附加）
        /// </summary>
        /// <param name="importWayBill"></param>
        /// <returns></returns>
        [HttpPost]
        public IHttpActionResult BatchAdditionalAddress(ImportWayBillModel importWayBill)
        {
            HttpResponseModel model = new HttpResponseModel();
            model.code = HttpResponseCode.Fail;
            UserSession userSession = new UserSession();
            bool isSuccess = false;
            try
            {
                //身份校验
                if (!CommonFunctionHelper.ValidSession(importWayBill.Token, out userSession))
                {
                    model.msg = string.Format("身份识别错误，请重新登录！");
                    return this.Json(model);
                }
                importWayBill.CreaterId = userSession.UserId;
                if (isSuccess)
                {
                    model.code = HttpResponseCode.Success;
                    model.msg = "导入运单地址成功！";
                }
                else
                {
                    model.code = HttpResponseCode.Fail;
                    model.msg = "导入运单地址暂时禁止使用";
                }

            }
            catch (Exception ex)
            {
                model.msg = string.Format("导入运单失败：{0}！", ex.Message);
            }
            return this.Json(model);
        }
        /// <summary>
        /// 查询系响运单
        /// </summary>
        /// <param name="v_WayBillModel"></param>
        /// <returns></returns>
        [HttpPost]
        public IHttpActionResult QueryWayBillSpeed(V_WayBillModel v_WayBillModel)
        {
            HttpResponseModel model = new HttpResponseModel();
            model.code = HttpResponseCode.Fail;
            UserSession userSession = new UserSession();
            try
            {
                //身份校验
                if (!CommonFunctionHelper.ValidSession(v_WayBillModel.Token, out userSession) && !CommonFunctionHelper.ExternalValidSession(v_WayBillModel.Token, out userSession))
                {
                    model.msg = string.Format("身份识别错误，请重新登录！");
                    return this.Json(model);
                }
                userSession.LoginCompany = CommonCache.GetCompanyName(ControllerContext.Request.RequestUri.ToString().ToLower());
                // Unlike the shipping-mark queries, the sales check reads the session's single
                // PostName, so it applies to internal and external sessions alike.
                if (userSession.PostName == "销售员")
                {
                    v_WayBillModel.SalerId = userSession.UserId;
                }
                // Page values below 1 become 1. For example, a request with page 0 asks for the
                // first page.
                if (v_WayBillModel.page < 1)//默认是第一页
                {
                    v_WayBillModel.page = 1;
                }
                // A limit below 1 becomes 99999, so a request with no limit gets the first 99999
                // rows in one page.
                if (v_WayBillModel.limit < 1)//查询全部
                {
                    v_WayBillModel.limit = 99999;
                }

                int count = 0;
                // Paging is left to the data layer, which fills count through the ref argument
                // with the total number of matches, and that total is returned as model.count.
                List<V_WayBillModel> v_WayBillModels = WayBillDALHelper.QueryWayBillSpeed(userSession, v_WayBillModel, ref count);

                model.count = count;
                model.code = HttpResponseCode.Success;
                model.data = v_WayBillModels;
            }
            catch (Exception ex)
            {
                model.msg = string.Format("查询运单信息失败：{0}！", ex.Message);
                //写错误日志表
                CommonController.WriteErroLog(userSession, ErrorLogType.QueryWayBill, "", false, CommonFunctionHelper.GetExceptionMessage(ex));
            }
            return this.Json(model);
        }
        /// <summary>
        /// 查询运单
        /// </summary>
        /// <param name="v_WayBillModel"></param>
        /// <returns></returns>
        [HttpPost]
        public IHttpActionResult QueryWayBill(V_WayBillModel v_WayBillModel)
        {
            HttpResponseModel model = new HttpResponseModel();
            model.code = HttpResponseCode.Fail;
            UserSession userSession = new UserSession();
            try
            {
                //身份校验
                if (!CommonFunctionHelper.ValidSession(v_WayBillModel.Token, out userSession) && !CommonFunctionHelper.ExternalValidSession(v_WayBillModel.Token, out userSession))
                {
                    model.msg = string.Format("身份识别错误，请重新登录！");
                    return this.Json(model);
                }
                userSession.LoginCompany = CommonCache.GetCompanyName(ControllerContext.Request.RequestUri.ToString().ToLower());
                if (userSession.PostName == "销售员")
                {
                    v_WayBillModel.SalerId = userSession.UserId;
                }
                int count = 0;
                // Unlike QueryWayBillSpeed, page and limit go to the data layer unchanged, with no
                // defaults filled in here.
                List<V_WayBillModel> v_WayBillModels = WayBillDALHelper.QueryWayBill(userSession, v_WayBillModel, ref count);

                model.count = count;
                model.code = HttpResponseCode.Success;
                model.data = v_WayBillModels;
            }
            catch (Exception ex)
            {
                model.msg = string.Format("查询运单信息失败：{0}！", ex.Message);
                //写错误日志表
                CommonController.WriteErroLog(userSession, ErrorLogType.QueryWayBill, "", false, CommonFunctionHelper.GetExceptionMessage(ex));
            }
            return this.Json(model);
        }
    }
}
