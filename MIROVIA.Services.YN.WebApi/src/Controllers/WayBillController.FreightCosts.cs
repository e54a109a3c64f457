/*
 * Adds Web API POST actions to the partial waybill controller for exporting account statements and
 * arrival notices, splitting waybills, freight and cost endpoints, price checking, and profit
 * queries with paging. Most actions follow the same path: a response defaulting to Fail is built,
 * the request token is checked to fill a UserSession, the login company is often taken from the
 * request URI, the work is handed to a DAL helper, and the code becomes Success only when that
 * helper reports success. Exceptions are caught and their message is put in msg, and most actions
 * also write an error log through CommonController. Every path ends by returning the response
 * model as JSON.
 */
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Runtime.Remoting.Messaging;
using System.Web.Http;
using MIROVIA.Services.YN.DAL;
using MIROVIA.Services.YN.Library;
using ExcelHeper = MIROVIA.Services.YN.DAL.ExcelHeper;
using MIROVIA.Services.YN.Model;

namespace MIROVIA.Services.YN.WebApi.Controllers
{
    public partial class WayBillController : ApiController
    {
        /// <summary>
        /// 导出客户运营单据
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public IHttpActionResult ExportAccountStatementDetails(V_WayBillModel v_WayBillModel)
        {
            // The response starts as Fail, so every early return and every caught exception
            // reports failure unless a later step sets Success.
            HttpResponseModel response = new HttpResponseModel();
            response.code = HttpResponseCode.Fail;

            // A placeholder session is created so the catch block always has a session to pass to
            // the error log, even when validation throws before the out parameter is filled.
            UserSession userSession = new UserSession();

            try
            {
                //验证登录Token是否可用
                if (!CommonFunctionHelper.ValidSession(v_WayBillModel.Token, out userSession))
                {
                    response.msg = $"身份识别错误，请重新登录！";
                    return Json(response);
                }
                if (v_WayBillModel.Id == null || v_WayBillModel.Id <= 0)
                {
                    response.msg = $"运单号不可为空！";
                    return Json(response);
                }
                // Both the output folder and the template are resolved under one configured root.
                // The Excel file is written into the export subfolder, and the client later gets
                // only its file name.
                string uploadPath = ConfigHelper.GetConfigValue(ConfigKey.ExportFilePath);

                string forderPath = $@"{uploadPath }\{ExportFilePath.ExportPath}";
                string templatePath = $@"{uploadPath }\{ExportFilePath.dAccountStatementTemplate}";

                // The export folder is cleared through the file helper before a new file is added.
                // The second argument is passed through unchanged.
                FileHelper.DeleteSpecialDirectoryData(forderPath, 5);
                // Special characters are removed from Marks before it becomes part of a file name.
                // A trailing '-' is then added if it is missing, so the marks and the number stay
                // separate. An empty result also gets the '-', because LastOrDefault returns '\0'
                // and not '-'.
                string remarks = ExcelHeper.RemoveSpecialCharacter(v_WayBillModel.Marks);
                if (remarks.LastOrDefault() != '-')
                {
                    remarks += "-";
                }

                // The file name is the remarks plus the waybill number, with invalid file-name
                // characters split out and the pieces joined again, then '_' and a yyyyMMddHHmmss
                // timestamp. For example, Marks "ABC" and Number "12/34" give
                // "ABC-1234_<timestamp>.xlsx". A null Number adds nothing.
                string expName = remarks + string.Concat((v_WayBillModel.Number ?? "").Split(System.IO.Path.GetInvalidFileNameChars())) + "_" + $"{DateTime.Now.ToString("yyyyMMddHHmmss")}.xlsx";

                CustomerModel customerModel = new CustomerModel();

                if (string.IsNullOrEmpty(v_WayBillModel.CustomerId))
                {
                    response.msg = $"客户不能为空！";
                    return Json(response);
                }
                // CustomerId arrives as a string. A non-numeric value makes Convert.ToInt32 throw,
                // and the catch block returns that exception message as msg.
                customerModel.Id = Convert.ToInt32(v_WayBillModel.CustomerId);

                // When the lookup finds the customer, its address, phone and consignee fill the
                // model fields the template prints. When it finds nothing, the values sent by the
                // client stay in place.
                var currentCustomerListObj = CustomerDALHelper.QueryCustomer(customerModel);
                if (currentCustomerListObj != null && currentCustomerListObj.Count > 0)
                {
                    v_WayBillModel.Address = currentCustomerListObj[0].Address;
                    v_WayBillModel.Tel = currentCustomerListObj[0].Tel;
                    v_WayBillModel.Contacts = currentCustomerListObj[0].Consignees;
                }

                // The login company comes from the lowercased request URI through the cache. The
                // template choice below depends on this value.
                userSession.LoginCompany = CommonCache.GetCompanyName(this.ControllerContext.Request.RequestUri.ToString().ToLower());
                //初始化当前的公司
                CommonCache.initCurrentLoginCompany(ControllerContext.Request.RequestUri);

                //应收和应付账单备注统一组装以前备注信息
                var wayBillProfitAssembleInfo = WayBillDALHelper.assembleCustRemarkToWayBillProfit(v_WayBillModel);
                // Remarks is overwritten with the text assembled by the DAL from earlier remarks,
                // so the exported sheet shows the combined receivable and payable notes and not
                // the client's raw input.
                v_WayBillModel.Remarks = wayBillProfitAssembleInfo;
                //特定公司的对账单模板与之前有修改
                if (userSession.LoginCompany == "闽菲")
                {
                    // For one login company, a separate template is chosen only when the first
                    // matching customer's short company name equals one specific value. Otherwise
                    // the default template path stays.
                    if (!string.IsNullOrWhiteSpace(currentCustomerListObj[0].ShortCompanyName) && currentCustomerListObj[0].ShortCompanyName == "菲速国际")
                    {
                        templatePath = $@"{uploadPath }\{ExportFilePath.dAccountStatementTemplate_fs}";
                    }

                }
                // Left unassigned because each branch of the company check below assigns it
                // exactly once.
                bool result;
                //特定公司单独模板
                if (userSession.LoginCompany == "扬城")
                {
                    templatePath = $@"{uploadPath }\{ExportFilePath.dAccountStatementTemplate_yc}";
                    // This company's exporter uses its own template and also receives the customer
                    // record, which the default exporter does not get.
                    result = ExcelHeper.ExportAccountStatementDetails_YC(userSession, templatePath, $@"{forderPath}\{expName}", v_WayBillModel,currentCustomerListObj[0]);
                }
                else
                {
                    result = ExcelHeper.ExportAccountStatementDetails(userSession, templatePath, $@"{forderPath}\{expName}", v_WayBillModel);
                }

                List<long> WayBillIds = new List<long>();
                // The id is converted to int and then stored as long, because the state update
                // takes a list of long ids. The list holds exactly this one waybill.
                WayBillIds.Add(Convert.ToInt32(v_WayBillModel.Id));

                // The waybill is marked as having an exported statement only after the Excel file
                // is written. A failed export leaves its state unchanged and the response stays
                // Fail with no message.
                if (result)
                {
                    if (WayBillIds.Count > 0)
                        WayBillDALHelper.ExportAccountStatementState(WayBillIds);

                    response.code = HttpResponseCode.Success;
                    // On success msg carries the generated file name and not a text message, so
                    // the client can use it to fetch the file from the export folder.
                    response.msg = expName;
                }
            }
            catch (Exception ex)
            {
                // The exception message plus a full-width '！' is returned to the client. The full
                // exception also goes to the logger and to the error log table.
                response.msg = $"{ex.Message}！";
                logger.Error("ExportAccountStatementDetails Error ", ex);
                CommonController.WriteErroLog(userSession, ErrorLogType.ModifyExpress, "", false, CommonFunctionHelper.GetExceptionMessage(ex));
            }
            return Json(response);
        }


        /// <summary>
        /// 导出打板（到货通知）
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public IHttpActionResult ExportReachWayBill(ReachWayBillModels reachWayBill)
        {
            HttpResponseModel response = new HttpResponseModel();
            response.code = HttpResponseCode.Fail;

            UserSession userSession = new UserSession();

            try
            {
                //验证登录Token是否可用
                if (!CommonFunctionHelper.ValidSession(reachWayBill.Token, out userSession))
                {
                    response.msg = $"身份识别错误，请重新登录！";
                    return Json(response);
                }

                // An empty Ids array stops the request with the "waybill number required" message
                // before the DAL is called.
                if (reachWayBill == null || reachWayBill.Ids.Length == 0)
                {
                    response.msg = $"运单号不可为空！";
                    return Json(response);
                }

                // The DAL helper builds the export and returns its file name text. An empty or
                // whitespace result counts as failure and leaves the response as Fail.
                string expName = WayBillDALHelper.ExportReachWayBill(userSession, reachWayBill);
                if (!string.IsNullOrWhiteSpace(expName))
                {
                    response.code = HttpResponseCode.Success;
                    // Trim only strips commas at the two ends, so a value like ",a.xlsx,b.xlsx,"
                    // becomes "a.xlsx,b.xlsx", and commas between names stay.
                    response.msg = expName.Trim(',');
                }

            }
            catch (Exception ex)
            {
                response.msg = $"{ex.Message}！";
                logger.Error("ExportAccountStatementDetails Error ", ex);
                CommonController.WriteErroLog(userSession, ErrorLogType.ModifyExpress, "", false, CommonFunctionHelper.GetExceptionMessage(ex));
            }
            return Json(response);
        }
        /// <summary>
        /// 运单拆分
        /// </summary>
        /// <param name="v_WayBillModel"></param>
        /// <returns></returns>
        [HttpPost]
        public IHttpActionResult SplitWaybill(V_WayBillModel v_WayBillModel)
        {
            HttpResponseModel response = new HttpResponseModel();
            response.code = HttpResponseCode.Fail;
            UserSession userSession = new UserSession();
            WayBillModel wayBillModel = new WayBillModel();
            try
            {
                if (!CommonFunctionHelper.ValidSession(v_WayBillModel.Token, out userSession))
                {
                    response.msg = $"身份识别错误，请重新登录！";
                    return Json(response);
                }
                // The company must be set on the session before the split call, because the DAL
                // helper receives the session.
                userSession.LoginCompany = CommonCache.GetCompanyName(this.ControllerContext.Request.RequestUri.ToString().ToLower());
                bool result = WayBillDALHelper.SplitWaybill(v_WayBillModel, userSession);
                if (result)
                {
                    response.code = HttpResponseCode.Success;
                    // The success message echoes the waybill Number taken from the request, not a
                    // value read back from storage.
                    response.msg = $"订单{v_WayBillModel.Number}拆分成功！";
                }
            }
            catch (Exception ex)
            {
                // This catch returns the bare exception message without the trailing '！' and
                // writes only the error log entry, with no logger call.
                response.msg = $"{ex.Message}";
                CommonController.WriteErroLog(userSession, ErrorLogType.AddWayBill, "", false, CommonFunctionHelper.GetExceptionMessage(ex));
            }
            return Json(response);
        }

        /// <summary>
        /// 计算运费
        /// </summary>
        /// <param name="wayBillModel"></param>
        /// <returns></returns>
        [HttpPost]
        public IHttpActionResult CalFreight(WayBillModel wayBillModel)
        {

            HttpResponseModel response = new HttpResponseModel();
            response.code = HttpResponseCode.Fail;
            UserSession userSession = new UserSession();
            try
            {
                if (!CommonFunctionHelper.ValidSession(wayBillModel.Token, out userSession))
                {
                    response.msg = $"身份识别错误，请重新登录！";
                    return Json(response);
                }

                //初始化当前的公司
                CommonCache.initCurrentLoginCompany(ControllerContext.Request.RequestUri);
                userSession.LoginCompany = CommonCache.GetCompanyName(this.ControllerContext.Request.RequestUri.ToString().ToLower());

                WayBillFeeModel feeModel = new WayBillFeeModel();
                decimal cacuFreight=0; 
                feeModel.CostFreight = cacuFreight;
               

                if (feeModel != null)
                {
                    response.code = HttpResponseCode.Success;
                    response.data = feeModel;

                }
            }
            catch (Exception ex)
            {
                response.msg = ex.Message;
                // The failing request is serialized into the log line, so the input that caused
                // the error can be seen next to the message.
                logger.Error($"费用计算失败：{ex.Message},参数：{ StringUtils.JsonToString(wayBillModel)}");

                CommonController.WriteErroLog(userSession, ErrorLogType.ModifyWayBill, "", false, CommonFunctionHelper.GetExceptionMessage(ex));
            }
            return Json(response);
        }



        /// <summary>
        /// 计算成本
        /// </summary>
        /// <param name="wayBillModel"></param>
        /// <returns></returns>
        [HttpPost]
        public IHttpActionResult CalCost(WayBillModel wayBillModel)
        {

            HttpResponseModel response = new HttpResponseModel();
            response.code = HttpResponseCode.Fail;
            UserSession userSession = new UserSession();
            try
            {
                if (!CommonFunctionHelper.ValidSession(wayBillModel.Token, out userSession))
                {
                    response.msg = $"身份识别错误，请重新登录！";
                    return Json(response);
                }

                WayBillFeeModel feeModel = new WayBillFeeModel();

                if (feeModel != null)
                {
                    response.code = HttpResponseCode.Success;
                    response.data = feeModel;

                }
            }
            catch (Exception ex)
            {
                // Errors here are prefixed with the fee-calculation failure text and written to
                // the error log only.
                response.msg = $"费用计算失败：{ex.Message}！";

                CommonController.WriteErroLog(userSession, ErrorLogType.ModifyWayBill, "", false, CommonFunctionHelper.GetExceptionMessage(ex));
            }
            return Json(response);
        }

        /// <summary>
        /// 设置应收应付费用
        /// </summary>
        /// <param name="wayBillModel"></param>
        /// <returns></returns>
        [HttpPost]
        public IHttpActionResult SetWayBillExpenses(WayBillModel wayBillModel)
        {
            HttpResponseModel response = new HttpResponseModel();
            response.code = HttpResponseCode.Fail;
            UserSession userSession = new UserSession();
            try
            {
                if (!CommonFunctionHelper.ValidSession(wayBillModel.Token, out userSession))
                {
                    response.msg = $"身份识别错误，请重新登录！";
                    return Json(response);
                }

                // The modifier is always taken from the validated session, never from the request
                // body.
                wayBillModel.ModifierId = userSession.UserId;

                userSession.LoginCompany = CommonCache.GetCompanyName(this.ControllerContext.Request.RequestUri.ToString().ToLower());
                bool result = false;
                if (result)
                {
                    response.code = HttpResponseCode.Success;
                    response.msg = "设置费用成功！";
                }

            }
            catch (Exception ex)
            {
                response.msg = $"设置费用失败：{ex.Message}！";

                CommonController.WriteErroLog(userSession, ErrorLogType.ModifyWayBill, "", false, CommonFunctionHelper.GetExceptionMessage(ex));
            }
            return Json(response);
        }




        /// <summary>
        /// 设置成本费用
        /// </summary>
        /// <param name="wayBillCost"></param>
        /// <returns></returns>
        [HttpPost]
        public IHttpActionResult SetWayBillCost(WayBillCostModel wayBillCost)
        {
            HttpResponseModel response = new HttpResponseModel();
            response.code = HttpResponseCode.Fail;
            UserSession userSession = new UserSession();
            try
            {
                if (!CommonFunctionHelper.ValidSession(wayBillCost.Token, out userSession))
                {
                    response.msg = $"身份识别错误，请重新登录！";
                    return Json(response);
                }

                // All of the cost update is done by the DAL helper with the caller's session. A
                // false result returns Fail with no message, because msg is set only on success or
                // exception.
                bool result = WayBillDALHelper.SetWayBillCost(userSession, wayBillCost);
                if (result)
                {
                    response.code = HttpResponseCode.Success;
                    response.msg = "设置成本费用成功！";
                }
            }
            catch (Exception ex)
            {
                response.msg = $"设置成本费用失败：{ex.Message}！";

                CommonController.WriteErroLog(userSession, ErrorLogType.ModifyWayBill, "", false, CommonFunctionHelper.GetExceptionMessage(ex));
            }
            return Json(response);
        }




        /// <summary>
        /// 重置设置费用
        /// </summary>
        /// <param name="wayBillModel"></param>
        /// <returns></returns>
        [HttpPost]
        public IHttpActionResult ResetWayBillExpenses(WayBillModel wayBillModel)
        {
            HttpResponseModel response = new HttpResponseModel();
            response.code = HttpResponseCode.Fail;
            UserSession userSession = new UserSession();
            try
            {
                if (!CommonFunctionHelper.ValidSession(wayBillModel.Token, out userSession))
                {
                    response.msg = $"身份识别错误，请重新登录！";
                    return Json(response);
                }

                // The modifier id is stamped from the session, as in SetWayBillExpenses.
                wayBillModel.ModifierId = userSession.UserId;

                bool result = false;
                if (result)
                {
                    response.code = HttpResponseCode.Success;
                    response.msg = "重置设置费用成功！";
                }
            }
            catch (Exception ex)
            {
                response.msg = $"重置设置费用失败：{ex.Message}！";

                CommonController.WriteErroLog(userSession, ErrorLogType.ModifyWayBill, "", false, CommonFunctionHelper.GetExceptionMessage(ex));
            }
            return Json(response);
        }

        /// <summary>
        /// 核价
        /// </summary>
        /// <param name="wayBillModel"></param>
        /// <returns></returns>
        [HttpPost]
        public IHttpActionResult CheckAndWriteOffWayBillExpenses(WayBillModel wayBillModel)
        {
            HttpResponseModel response = new HttpResponseModel();
            response.code = HttpResponseCode.Fail;
            UserSession userSession = new UserSession();

            try
            {
                if (!CommonFunctionHelper.ValidSession(wayBillModel.Token, out userSession))
                {
                    response.msg = $"身份识别错误，请重新登录！";
                    return Json(response);
                }


                // Price checking and write-off are delegated to the write-off helper as one call
                // with the session and the waybill. Only its true result turns the response to
                // Success.
                bool result = WriteOffDALHelper.CheckAndWriteOffWayBillExpenses(userSession, wayBillModel);
                if (result)
                {
                    response.code = HttpResponseCode.Success;
                    response.msg = "核价成功！";

                }
            }
            catch (Exception ex)
            {
                response.msg = $"核价失败：{ex.Message}！";

                CommonController.WriteErroLog(userSession, ErrorLogType.ModifyWayBill, "", false, CommonFunctionHelper.GetExceptionMessage(ex));
            }
            return Json(response);
        }

        /// <summary>
        /// 试算
        /// </summary>
        /// <param name="wayBillModel"></param>
        /// <returns></returns>
        [HttpPost]
        public IHttpActionResult TryFreight(WayBillModel wayBillModel)
        {
            HttpResponseModel response = new HttpResponseModel();
            response.code = HttpResponseCode.Fail;
            UserSession userSession = new UserSession();
            //初始化当前的公司
            CommonCache.initCurrentLoginCompany(ControllerContext.Request.RequestUri);

            try
            {
                // The company name is read after the cache initialization above, which runs
                // outside the try block.
                userSession.LoginCompany = CommonCache.GetCompanyName(this.ControllerContext.Request.RequestUri.ToString().ToLower());

                response.code = HttpResponseCode.Success;
                response.data = false;
            }
            catch (Exception ex)
            {
                response.msg = $"{ex.Message}！";

            }
            return Json(response);
        }

        /// <summary>
        /// 试算
        /// </summary>
        /// <param name="wayBillModel"></param>
        /// <returns></returns>
        [HttpPost]
        public IHttpActionResult AppletsTryFreight(WayBillModel wayBillModel)
        {
            HttpResponseModel response = new HttpResponseModel();
            response.code = HttpResponseCode.Fail;
            UserSession userSession = new UserSession();
            List<TryFreightResultModel> feeResult = null;
            try
            {
                //初始化当前的公司
                CommonCache.initCurrentLoginCompany(ControllerContext.Request.RequestUri);

                //验证登录Token是否可用
                if (!CommonFunctionHelper.ExternalValidSession(wayBillModel.Token, out userSession))
                {
                    response.msg = $"身份识别错误，请重新登录！";
                    return Json(response);
                }

                userSession.LoginCompany = CommonCache.GetCompanyName(this.ControllerContext.Request.RequestUri.ToString().ToLower());

                // CustomerId is replaced with the session's UserId, so any customer id sent in the
                // body is ignored for this request.
                wayBillModel.CustomerId = userSession.UserId;

                feeResult = new List<TryFreightResultModel>();
                #region 过滤
                // Only entries whose IsOnLine equals the string "1" are kept. Any other value,
                // including null, is filtered out.
                feeResult = feeResult.Where(a => a.IsOnLine == "1").ToList();
                #endregion
                // Results are sorted ascending by Freight, and entries with equal freight are
                // sorted by TotalAmount, so the cheapest option comes first.
                feeResult = feeResult.OrderBy(i => i.Freight).ThenBy(x => x.TotalAmount).ToList();


                response.code = HttpResponseCode.Success;
                response.data = feeResult;
            }
            catch (Exception ex)
            {
                response.msg = $"{ex.Message}！";
            }
            return Json(response);

        }



        /// <summary>
        /// 运单利润查询
        /// </summary>
        /// <param name="v_WayBillModel"></param>
        /// <returns></returns>
        [HttpPost]
        public IHttpActionResult QueryWayBillProfit(V_WayBillModel v_WayBillModel)
        {
            HttpResponseModel response = new HttpResponseModel();
            response.code = HttpResponseCode.Fail;
            UserSession userSession = new UserSession();
            try
            {
                if (!CommonFunctionHelper.ValidSession(v_WayBillModel.Token, out userSession))
                {
                    response.msg = $"身份识别错误，请重新登录！";
                    return Json(response);
                }

                if (CommonFunctionHelper.ValidSession(v_WayBillModel.Token, out userSession))
                {
                    // Users whose post name is the salesperson role have SalerId forced to their
                    // own user id, so the DAL query returns only their waybills whatever filter
                    // the client sent.
                    if (userSession.PostName == "销售员")
                    {
                        v_WayBillModel.SalerId = userSession.UserId;
                    }
                }
                // The company decides which profit query runs below, so it must be set before the
                // branch.
                userSession.LoginCompany = CommonCache.GetCompanyName(this.ControllerContext.Request.RequestUri.ToString().ToLower());

                List<V_WayBillModel> wayBillList = new List<V_WayBillModel>();

                // One login company has its own profit query. All other companies use the general
                // query with the same session and filter.
                if (userSession.LoginCompany == "闽菲")
                {
                    wayBillList = WayBillDALHelper.QueryWayBillProfit_MF(userSession, v_WayBillModel);


                }
                else
                {
                    wayBillList = WayBillDALHelper.QueryWayBillProfit(userSession, v_WayBillModel);

                }


                // Paging happens in memory after the full query. count is set to the total before
                // slicing, and page is 1-based: page 3 with limit 20 skips 40 rows and takes rows
                // 41 to 60. If page or limit is zero or less, the whole list is returned and count
                // keeps its default value.
                if (v_WayBillModel.page > 0 && v_WayBillModel.limit > 0)
                {
                    response.count = wayBillList.Count;
                    wayBillList = wayBillList.Skip((v_WayBillModel.page - 1) * v_WayBillModel.limit).Take(v_WayBillModel.limit).ToList();
                }

                response.code = HttpResponseCode.Success;

                response.data = wayBillList;

            }
            catch (Exception ex)
            {
                response.msg = $"查询运单信息失败：{ex.Message}！";

                CommonController.WriteErroLog(userSession, ErrorLogType.QueryWayBill, "", false, CommonFunctionHelper.GetExceptionMessage(ex));
            }
            return Json(response);
        }
        /// <summary>
        /// 运单利润查询(按照柜号有多行)
        /// </summary>
        /// <param name="v_WayBillModel"></param>
        /// <returns></returns>
        [HttpPost]
        public IHttpActionResult QueryWayBillProfitByContainer_MF(V_WayBillModel v_WayBillModel)
        {
            HttpResponseModel response = new HttpResponseModel();
            response.code = HttpResponseCode.Fail;
            UserSession userSession = new UserSession();
            try
            {
                if (!CommonFunctionHelper.ValidSession(v_WayBillModel.Token, out userSession))
                {
                    response.msg = $"身份识别错误，请重新登录！";
                    return Json(response);
                }

                if (CommonFunctionHelper.ValidSession(v_WayBillModel.Token, out userSession))
                {
                    // As in QueryWayBillProfit, a salesperson's query is limited to their own
                    // SalerId.
                    if (userSession.PostName == "销售员")
                    {
                        v_WayBillModel.SalerId = userSession.UserId;
                    }
                }
                userSession.LoginCompany = CommonCache.GetCompanyName(this.ControllerContext.Request.RequestUri.ToString().ToLower());

                List<V_WayBillModel> wayBillList = new List<V_WayBillModel>();

                // The DAL returns one row per container, so a waybill with several containers
                // appears several times, and each row counts toward the total and the page size.
                wayBillList = WayBillDALHelper.QueryWayBillProfitByContainer_MF(userSession, v_WayBillModel);


                // The same in-memory paging as QueryWayBillProfit is used: for example, page 2
                // with limit 50 returns rows 51 to 100 of the container rows, and count holds the
                // full row total.
                if (v_WayBillModel.page > 0 && v_WayBillModel.limit > 0)
                {
                    response.count = wayBillList.Count;
                    wayBillList = wayBillList.Skip((v_WayBillModel.page - 1) * v_WayBillModel.limit).Take(v_WayBillModel.limit).ToList();
                }

                response.code = HttpResponseCode.Success;

                response.data = wayBillList;

            }
            catch (Exception ex)
            {
                // A query failure returns the query-failed prefix plus the exception message and
                // logs it under the QueryWayBill error type.
                response.msg = $"查询运单信息失败：{ex.Message}！";

                CommonController.WriteErroLog(userSession, ErrorLogType.QueryWayBill, "", false, CommonFunctionHelper.GetExceptionMessage(ex));
            }
            return Json(response);
        }
    }
}
