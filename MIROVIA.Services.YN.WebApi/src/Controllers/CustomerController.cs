/*
 * Exposes HTTP POST endpoints over customer records, customer addresses, balances, salesperson and
 * company links, pasted-address parsing and image upload. Most actions run the same sequence:
 * start a response marked Fail, resolve a UserSession from the request token through
 * CommonFunctionHelper's internal or external validator, optionally narrow the request model with
 * session data, call a CustomerDALHelper method, and flip the code to Success only when that call
 * returns true or a result. Query actions page in memory after the data layer returns the full
 * list. Exceptions are caught per action, and many actions also record them through
 * CommonController.WriteErroLog with the session resolved so far.
 */
using System;
using System.Data;
using System.Linq;
using System.Net.Http;
using System.Web.Http;
using MIROVIA.Services.YN.DAL;
using MIROVIA.Services.YN.DAL.JYWMS;
using MIROVIA.Services.YN.DAL.ToolClass;
using MIROVIA.Services.YN.Library;
using MIROVIA.Services.YN.Model;
using Newtonsoft.Json;

namespace MIROVIA.Services.YN.WebApi.Controllers
{
    /// <summary>
    /// 客户端
    /// </summary>
    public class CustomerController : ApiController
    {
        /// <summary>
        /// log4net logger named "logger"; only AutoCompleteAddress writes to it, logging the raw
        /// request, each parsed line and the final model.
        /// </summary>
        private log4net.ILog logger = log4net.LogManager.GetLogger("logger");

        /// <summary>
        /// Rebuilds running balances for every customer statement row: it copies audited receipts
        /// and active write-offs into T_BD_CUSTOMERSTATEMENT, reads all statement rows back in
        /// customer and date order, and writes a cumulative FBALANCE onto each row. Returns 0
        /// without touching the database when the token fails internal validation; otherwise it
        /// returns whatever SqlHelper.ExecuteSQL returns for the update batch.
        /// </summary>
        [HttpPost]
        public int UpdateHistoryData(CustomerModel customerModel)
        {
            var session = new UserSession();
            // The null-conditional access means a missing request body reaches the validator with
            // a null token and is handled as an invalid session rather than throwing.
            if (!CommonFunctionHelper.ValidSession(customerModel?.Token, out session))
            {
                return 0;
            }
            // 把所有数据一次性取出来
            string strSql = @"insert  [T_BD_CUSTOMERSTATEMENT](FCUSTOMERID,FSTATEMENTID,FRECEIPTID,FAMOUNT,FTRANSACTIONTYPE,FPAYDATE,FCREATEDATE,FREMARKS) 
select FCUSTOMERID,11537,FID,FAMOUNT,0,FCREATEDATE,FCREATEDATE,'充值审核添加' from T_AR_RECEIPT t1 where FAUDITSTATUS=1 order by t1.FCREATEDATE ;
insert  [T_BD_CUSTOMERSTATEMENT](FCUSTOMERID,FSTATEMENTID,FAMOUNT,FTRANSACTIONTYPE,FPAYDATE,FCREATEDATE,FREMARKS)
select FCUSTOMERID,11538,FWRITEOFFAMOUNT,1,FCREATEDATE,FCREATEDATE,'运费核销添加' from T_AR_WRITEOFFRECORDS  t1 where isnull(FDISABLESTATUS,0)=0 order by t1.FCREATEDATE ; 
select FID,FCREATEDATE,FAMOUNT,FBALANCE,FTRANSACTIONTYPE,FCUSTOMERID,(SELECT top 1 FCREATEDATE FROM T_BD_CUSTOMERSTATEMENT WHERE FCREATEDATE < t1.FCREATEDATE and FCUSTOMERID=t1.FCUSTOMERID  ORDER BY FCREATEDATE desc) lastDate from T_BD_CUSTOMERSTATEMENT t1   order by FCUSTOMERID,FCREATEDATE;

";
            DataSet dsResult = SqlHelper.Query(strSql);
            // Only the inserts precede the select and they produce no rows, so the first table is
            // read as the result of the trailing select.
            DataTable dt = dsResult.Tables[0];
            var str = "";
            string customerId = "";
            var amount = 0.00M;
            var customerAmout = "";
            // Walks the rows in the select's FCUSTOMERID, FCREATEDATE order, so all rows of one
            // customer are adjacent and chronological. For example, customer A rows (type 0, 100),
            // (type 1, 30), (type 0, 50) get balances 100, 70 and 120. A following customer B row
            // (type 1, 20) starts again and gets -20.
            for (var i = 0; i < dt.Rows.Count; i++)
            {
                var query = dt.Rows[i];
                // A change of FCUSTOMERID restarts the running total from this row alone: a
                // positive amount for type 0, a negative amount for any other type. customerAmout
                // holds the id of the customer being summed.
                if (customerAmout != query["FCUSTOMERID"].ToString())
                {
                    amount = Transformation.ToInt(query["FTRANSACTIONTYPE"]) == 0 ? Transformation.ToDecimal(query["FAMOUNT"]) : -Transformation.ToDecimal(query["FAMOUNT"]);
                    customerAmout = query["FCUSTOMERID"].ToString();
                }
                else
                {
                    // Within the same customer, only type 0 adds. Every other transaction type
                    // value subtracts, matching the sign rule used when a customer's first row
                    // restarts the total.
                    var type = Transformation.ToInt(query["FTRANSACTIONTYPE"]);
                    if (type == 0)
                    {
                        amount += Transformation.ToDecimal(query["FAMOUNT"]);
                    }
                    else
                    {
                        amount -= Transformation.ToDecimal(query["FAMOUNT"]);
                    }
                }
                // Each row adds one UPDATE keyed by its FID, carrying the running total as of that
                // row. The statements accumulate into one string, so nothing is written until the
                // loop ends.
                str += " update T_BD_CUSTOMERSTATEMENT set FBALANCE=" + amount + " where fid=" + query["FID"]?.ToString() + ";";

            }
            // All balance updates are sent in a single ExecuteSQL call, after every row has been
            // visited.
            return SqlHelper.ExecuteSQL(str);
        }
        /// <summary>
        /// 新增客户
        /// </summary>
        /// <param name="customerModel"></param>
        /// <returns></returns>
        [HttpPost]
        public IHttpActionResult AddCustomer(CustomerModel customerModel)
        {
            var response = new HttpResponseModel();
            // The response starts as Fail, and the DAL result is the only thing that changes it. A
            // false return from the data layer therefore yields Fail with no message, while an
            // exception yields Fail with the exception text.
            response.code = HttpResponseCode.Fail;
            var session = new UserSession();
            try
            {
                // Only internal sessions may create customers; an external token fails here even
                // if the external validator would accept it.
                if (!CommonFunctionHelper.ValidSession(customerModel.Token, out session))
                {
                    response.msg = $"身份识别错误，请重新登录！";
                    return Json(response);
                }
                // The creator is always taken from the session, overriding any CreaterId sent by
                // the client.
                customerModel.CreaterId = session.UserId;
                // The session's company fills Company only when the session has a positive company
                // id and the caller left Company blank. A company supplied in the request is kept
                // as sent.
                if (session.Company > 0 &&string.IsNullOrWhiteSpace(customerModel.Company))
                {
                    customerModel.Company = session.Company.ToString();
                }
                var isSuccess = CustomerDALHelper.AddCustomer(customerModel);
                if (isSuccess)
                {
                    response.code = HttpResponseCode.Success;
                    response.msg = $"新增客户成功！";
                }
            }
            catch (Exception ex)
            {
                // The exception message goes back to the caller, while the full text from
                // GetExceptionMessage is logged under the AddCustomer error type together with the
                // session resolved so far.
                response.msg = $"新增客户失败：{ex.Message}！";
                //写日志
                CommonController.WriteErroLog(session, ErrorLogType.AddCustomer, "", false, CommonFunctionHelper.GetExceptionMessage(ex));
            }
            return Json(response);
        }



        /// <summary>
        /// 修改客户
        /// </summary>
        /// <param name="customerModel"></param>
        /// <returns></returns>
        [HttpPost]
        public IHttpActionResult ModifyCustomer(CustomerModel customerModel)
        {
            var response = new HttpResponseModel();
            response.code = HttpResponseCode.Fail;
            var session = new UserSession();
            try
            {
                // Whether the token is internal is stored because it decides, below, whether the
                // target id may be overridden. When the internal check fails, ExternalValidSession
                // writes session through its out parameter, so session then holds the external
                // result.
                bool isInternalSession = CommonFunctionHelper.ValidSession(customerModel.Token, out session);
                if (!isInternalSession && !CommonFunctionHelper.ExternalValidSession(customerModel.Token, out session))
                {
                    response.msg = $"身份识别错误，请重新登录！";
                    return Json(response);
                }
                // External callers always have Id replaced by their own session user id, so the
                // DAL only ever gets their own record. Internal callers keep the Id they sent
                // unless FormNO is "SELF" in any letter case; ToUpper makes "self" and "Self"
                // match.
                if (!isInternalSession || (customerModel.FormNO != null && customerModel.FormNO.ToUpper()== "SELF"))
                {
                    customerModel.Id = session.UserId;
                }
                // ModifyDate is set as DateTime.Now formatted with the server's current culture,
                // not as a DateTime value.
                customerModel.ModifyDate = DateTime.Now.ToString();
                var isSuccess = CustomerDALHelper.ModifyCustomer(customerModel);
                if (isSuccess)
                {
                    response.code = HttpResponseCode.Success;
                    response.msg = $"修改客户成功！";
                }
            }
            catch (Exception ex)
            {
                response.msg = $"修改客户失败：{ex.Message}！";
                //写日志
                CommonController.WriteErroLog(session, ErrorLogType.ModifyCustomer, "", false, CommonFunctionHelper.GetExceptionMessage(ex));
            }
            return Json(response);
        }


        /// <summary>
        /// 修改客户价格
        /// </summary>
        /// <param name="customerModel"></param>
        /// <returns></returns>
        [HttpPost]
        public IHttpActionResult ModifyCustomerPrice(CustomerModel customerModel)
        {
            var response = new HttpResponseModel();
            response.code = HttpResponseCode.Fail;
            var session = new UserSession();
            try
            {
                // With && short-circuiting, the external validator runs only when the internal one
                // rejects the token. Because each call assigns session through out, session ends
                // up holding whichever validator ran last.
                if (!CommonFunctionHelper.ValidSession(customerModel.Token, out session) && !CommonFunctionHelper.ExternalValidSession(customerModel.Token, out session))
                {
                    response.msg = $"身份识别错误，请重新登录！";
                    return Json(response);
                }
                // Unlike ModifyCustomer, the Id is replaced only for FormNO "SELF". An external
                // session that sends another Id keeps it here, and the session is passed to the
                // DAL instead.
                if (customerModel.FormNO != null && customerModel.FormNO.ToUpper() == "SELF")
                {
                    customerModel.Id = session.UserId;
                }
                customerModel.ModifyDate = DateTime.Now.ToString();
                // The session is passed along with the model, so the DAL receives both the
                // caller's identity and the target record.
                var isSuccess = CustomerDALHelper.ModifyCustomerPrice(customerModel,session);
                if (isSuccess)
                {
                    response.code = HttpResponseCode.Success;
                    response.msg = $"修改客户成功！";
                }
            }
            catch (Exception ex)
            {
                response.msg = $"修改客户失败：{ex.Message}！";
                //写日志
                CommonController.WriteErroLog(session, ErrorLogType.ModifyCustomer, "", false, CommonFunctionHelper.GetExceptionMessage(ex));
            }
            return Json(response);
        }
        /// <summary>
        /// 修改客户返利方案
        /// </summary>
        /// <param name="customerModel"></param>
        /// <returns></returns>
        [HttpPost]
        public IHttpActionResult ModifyCustomerReturn(CustomerModel customerModel)
        {
            var response = new HttpResponseModel();
            response.code = HttpResponseCode.Fail;
            var session = new UserSession();
            try
            {
                // Rebate-scheme changes accept internal sessions only; there is no external
                // fallback.
                if (!CommonFunctionHelper.ValidSession(customerModel.Token, out session))
                {
                    response.msg = $"身份识别错误，请重新登录！";
                    return Json(response);
                }
                var isSuccess = CustomerDALHelper.ModifyCustomerReturn(customerModel, session);
                if (isSuccess)
                {
                    response.code = HttpResponseCode.Success;
                    response.msg = $"修改客户返利方案成功！";
                }
            }
            catch (Exception ex)
            {
                response.msg = $"修改客户返利方案失败：{ex.Message}！";
                //写日志
                CommonController.WriteErroLog(session, ErrorLogType.ModifyCustomer, "", false, CommonFunctionHelper.GetExceptionMessage(ex));
            }
            return Json(response);
        }

        /// <summary>
        /// 外部接口-老客户接入
        /// </summary>
        /// <param name="customerModel"></param>
        /// <returns></returns>
        [HttpPost]
        public IHttpActionResult UpdateOldCustomer(CustomerModel customerModel)
        {
            var response = new HttpResponseModel();
            response.code = HttpResponseCode.Fail;
            var session = new UserSession();
            try
            {
                if (!CommonFunctionHelper.ValidSession(customerModel.Token, out session)&& !CommonFunctionHelper.ExternalValidSession(customerModel.Token, out session))
                {
                    response.msg = $"身份识别错误，请重新登录！";
                    return Json(response);
                }
                // The modifier and modification time always come from the server and the resolved
                // session, never from the request.
                customerModel.ModifierId = session.UserId;
                customerModel.ModifyDate = DateTime.Now.ToString();
                var isSuccess = CustomerDALHelper.UpdateOldCustomer(customerModel);
                if (isSuccess)
                {
                    response.code = HttpResponseCode.Success;
                    response.msg = $"修改客户成功！";
                }
            }
            catch (Exception ex)
            {
                response.msg = $"修改客户失败：{ex.Message}！";
                //写日志
                CommonController.WriteErroLog(session, ErrorLogType.ModifyCustomer, "", false, CommonFunctionHelper.GetExceptionMessage(ex));
            }
            return Json(response);
        }

        /// <summary>
        /// 查询客户
        /// </summary>
        /// <param name="customerModel"></param>
        /// <returns></returns>
        [HttpPost]
        public IHttpActionResult QueryCustomer(CustomerModel customerModel)
        {
            var response = new HttpResponseModel();
            response.code = HttpResponseCode.Fail;
            UserSession session = new UserSession();
            // Keywords are trimmed before validation and outside the try block, so a keyword of "
            // abc " is searched as "abc".
            if (!string.IsNullOrWhiteSpace(customerModel.Keywords))
            {
                customerModel.Keywords = customerModel.Keywords.Trim();
            }
            try
            {
                if (!CommonFunctionHelper.ValidSession(customerModel.Token, out session)&& !CommonFunctionHelper.ExternalValidSession(customerModel.Token, out session))
                {
                    response.msg = $"身份识别错误，请重新登录！";
                    return Json(response);
                }
                // A session whose PostName equals the salesperson literal is restricted to
                // customers whose SaleerId is that user, overriding any SaleerId the caller sent.
                if(session.PostName=="销售员")
                {
                    customerModel.SaleerId  = session.UserId;
                }
                // The company name is looked up from the full request URI in lower case, so the
                // host or path the client called decides which company the query runs under.
                session.LoginCompany = CommonCache.GetCompanyName(ControllerContext.Request.RequestUri.ToString().ToLower());
                // GetAllCompanyId receives the session by ref and may fill or replace it before
                // the query uses it, so it must run after LoginCompany is set.
                UserDALHelper.GetAllCompanyId(ref session);
                var result = CustomerDALHelper.QueryCustomer(customerModel, session);
                // Paging happens in memory, and only when page and limit are both positive. count
                // keeps the total before paging; for example, 95 rows with page 3 and limit 20
                // give count 95 and rows 41 to 60. Otherwise the full list is returned and count
                // is left unset.
                if (customerModel.page > 0 && customerModel.limit > 0)
                {
                    response.count = result.Count;
                    result = result.Skip((customerModel.page - 1) * customerModel.limit).Take(customerModel.limit).ToList();
                }
                response.code = HttpResponseCode.Success;
                response.data = result;

            }
            catch (Exception ex)
            {
                response.msg = $"查询客户信息失败：{ex.Message}！";
                //写日志
                CommonController.WriteErroLog(session, ErrorLogType.QueryCustomer, "", false, CommonFunctionHelper.GetExceptionMessage(ex));
            }
            return Json(response);
        }


        /// <summary>
        /// 查询客户详情
        /// </summary>
        /// <param name="customerModel"></param>
        /// <returns></returns>
        [HttpPost]
        public IHttpActionResult QueryCustomerDetail(CustomerModel customerModel)
        {
            var response = new HttpResponseModel();
            response.code = HttpResponseCode.Fail;
            UserSession session = new UserSession();
            if (!string.IsNullOrWhiteSpace(customerModel.Keywords))
            {
                customerModel.Keywords = customerModel.Keywords.Trim();
            }
            try
            {
                if (!CommonFunctionHelper.ValidSession(customerModel.Token, out session) && !CommonFunctionHelper.ExternalValidSession(customerModel.Token, out session))
                {
                    response.msg = $"身份识别错误，请重新登录！";
                    return Json(response);
                }
                if (session.PostName == "销售员")
                {
                    customerModel.SaleerId = session.UserId;
                }
                session.LoginCompany = CommonCache.GetCompanyName(ControllerContext.Request.RequestUri.ToString().ToLower());
                UserDALHelper.GetAllCompanyId(ref session);
                // Uses the same salesperson restriction and company setup as QueryCustomer, but
                // the DAL result is returned as is, without paging or a count.
                var result = CustomerDALHelper.QueryCustomerDetail(customerModel, session);
                response.code = HttpResponseCode.Success;
                response.data = result;

            }
            catch (Exception ex)
            {
                response.msg = $"查询客户信息失败：{ex.Message}！";
                //写日志
                CommonController.WriteErroLog(session, ErrorLogType.QueryCustomer, "", false, CommonFunctionHelper.GetExceptionMessage(ex));
            }
            return Json(response);
        }

        /// <summary>
        /// 获取客户使用的货币汇率信息
        /// </summary>
        /// <param name="exchangeRateModel"></param>
        /// <returns></returns>
        [HttpPost]
        public IHttpActionResult QueryMyCurrencyRate(RateModel exchangeRateModel)
        {
            var response = new HttpResponseModel();
            response.code = HttpResponseCode.Fail;
            UserSession session = new UserSession();
            try
            {
                // The target currency is checked before authentication. A blank value throws into
                // the catch below, which reports it as a failed query and logs it.
                if (string.IsNullOrWhiteSpace(exchangeRateModel.ExchangeCurrencyNumber))
                {
                    throw new Exception("目标货币参数不能为空");
                }
                var cusModel = new CustomerModel();
                if (!CommonFunctionHelper.ValidSession(exchangeRateModel.Token, out session) && !CommonFunctionHelper.ExternalValidSession(exchangeRateModel.Token, out session))
                {
                    response.msg = $"身份识别错误，请重新登录！";
                    return Json(response);
                }
                
                // An external session asks for its own rate, so the customer id comes from the
                // session user.
                if(CommonFunctionHelper.ExternalValidSession(exchangeRateModel.Token, out session))
                {
                    cusModel.Id = session.UserId;
                }
                RateModel resultRate = null;

                // The internal validator runs again here. If it accepts the token, the caller must
                // name a positive CustomerId, which replaces any id set by the external branch.
                // Since session is assigned through out on each call, this last call determines
                // the session passed to the queries below.
                if (CommonFunctionHelper.ValidSession(exchangeRateModel.Token, out session))
                {
                    if (exchangeRateModel.CustomerId == null|| exchangeRateModel.CustomerId <= 0)
                    {
                        throw new Exception("目标客户参数不能为空");
                    }
                    cusModel.Id = exchangeRateModel.CustomerId;

                }

                // Only the first customer the query returns is used to find the currency.
                var custModel = CustomerDALHelper.QueryCustomer(cusModel, session).FirstOrDefault();
                // When the customer has no currency, resultRate stays null and the call still
                // succeeds with empty data.
                if (custModel.CurrencyId != null)
                {
                    // The rate lookup pairs the customer's currency with the requested target
                    // currency, and only the first matching rate is returned.
                    var query = new RateModel() { CurrencyId = custModel.CurrencyId, ExchangeCurrencyNumber = exchangeRateModel.ExchangeCurrencyNumber };
                    resultRate = CommonDALHelper.QueryRate(query, session).FirstOrDefault();
                }
                

                response.code = HttpResponseCode.Success;
                response.data = resultRate;

            }
            catch (Exception ex)
            {
                response.msg = $"查询客户信息失败：{ex.Message}！";
                //写日志
                CommonController.WriteErroLog(session, ErrorLogType.QueryCustomer, "", false, CommonFunctionHelper.GetExceptionMessage(ex));
            }
            return Json(response);
        }

        /// <summary>
        /// 查询客户余额
        /// </summary>
        /// <param name="v_CustomerBalanceModel"></param>
        /// <returns></returns>
        [HttpPost]
        public IHttpActionResult QueryCustomerBalance_ALL(V_CustomerBalanceModel v_CustomerBalanceModel)
        {
            var response = new HttpResponseModel();
            response.code = HttpResponseCode.Fail;
            UserSession session = new UserSession();
            try
            {
                // Either validator may authenticate; session holds the output of whichever ran
                // last.
                if (!CommonFunctionHelper.ValidSession(v_CustomerBalanceModel.Token, out session) && !CommonFunctionHelper.ExternalValidSession(v_CustomerBalanceModel.Token, out session))
                {
                    response.msg = $"身份识别错误，请重新登录！";
                    return Json(response);
                }
                // Salespeople see only the balances of their own customers. The session itself is
                // not passed to the DAL, so SaleerId is the only scoping applied.
                if(session.PostName== "销售员")
                {
                    v_CustomerBalanceModel.SaleerId = session.UserId;
                }
                var result = CustomerDALHelper.QueryCustomerBalance_ALL(v_CustomerBalanceModel);
                // Same in-memory paging rule as QueryCustomer: count is the total before
                // Skip/Take, and any non-positive page or limit returns everything.
                if(v_CustomerBalanceModel.page>0 && v_CustomerBalanceModel.limit > 0)
                {
                    response.count = result.Count;
                    result = result.Skip((v_CustomerBalanceModel.page - 1) * v_CustomerBalanceModel.limit).Take(v_CustomerBalanceModel.limit).ToList();
                }
                response.code = HttpResponseCode.Success;
                response.data = result;
            }
            catch (Exception ex)
            {
                response.msg = $"查询客户余额失败：{ex.Message}！";
                //写日志
                CommonController.WriteErroLog(session, ErrorLogType.QueryCustomer, "", false, CommonFunctionHelper.GetExceptionMessage(ex));
            }
            return Json(response);
        }


        /// <summary>
        /// 查询客户余额
        /// </summary>
        /// <param name="v_CustomerBalanceModel"></param>
        /// <returns></returns>
        [HttpPost]
        public IHttpActionResult QueryCustomerBalance(V_CustomerBalanceModel v_CustomerBalanceModel)
        {
            var response = new HttpResponseModel();
            response.code = HttpResponseCode.Fail;
            UserSession session = new UserSession();
            try
            {
                if (!CommonFunctionHelper.ValidSession(v_CustomerBalanceModel.Token, out session) && !CommonFunctionHelper.ExternalValidSession(v_CustomerBalanceModel.Token, out session))
                {
                    response.msg = $"身份识别错误，请重新登录！";
                    return Json(response);
                }
                // A null token reaches this branch only if one of the validators accepted it; such
                // a caller must name the customer explicitly through Id.
                if(v_CustomerBalanceModel.Token==null)
                {
                    if (string.IsNullOrEmpty(v_CustomerBalanceModel.Id))
                    {
                        response.msg = $"小程序必须传入客户才可以查询！";
                        return Json(response);
                    }
                }
                else
                {
                    // Calling ValidSession again reassigns session. When it fails, the token is
                    // treated as external: Id must still be non-empty, and is then replaced by the
                    // external session's user id.
                    if (!CommonFunctionHelper.ValidSession(v_CustomerBalanceModel.Token, out session))
                    {
                        if (string.IsNullOrEmpty(v_CustomerBalanceModel.Id))
                        {
                            response.msg = $"小程序必须传入客户才可以查询！";
                            return Json(response);
                        }
                        if (CommonFunctionHelper.ExternalValidSession(v_CustomerBalanceModel.Token, out session))
                        {
                            // The caller-supplied Id only has to be non-empty to pass the check
                            // above; an accepted external session always queries its own balance.
                            v_CustomerBalanceModel.Id = session.UserId.ToString();
                        }
                    }
                }
                // Internal sessions keep whatever Id they sent, including an empty one, and no
                // salesperson restriction is applied in this action.
                var result = CustomerDALHelper.QueryCustomerBalance(v_CustomerBalanceModel);

                response.code = HttpResponseCode.Success;
                response.data = result;
            }
            catch (Exception ex)
            {
                // Failures here are reported to the caller but not written to the error log.
                response.msg = $"查询客户地址信息失败：{ex.Message}！";
            }
            return Json(response);
        }


        /// <summary>
        /// 客户模糊检索
        /// </summary>
        /// <param name="customerModel"></param>
        /// <returns></returns>
        [HttpPost]
        public IHttpActionResult QueryCustomer_CheckIn(CustomerModel customerModel)
        {
            var response = new HttpResponseModel();
            response.code = HttpResponseCode.Fail;
            UserSession session = new UserSession();
            try
            {
                if (!CommonFunctionHelper.ValidSession(customerModel.Token, out session)&& !CommonFunctionHelper.ExternalValidSession(customerModel.Token, out session))
                {
                    response.msg = $"身份识别错误，请重新登录！";
                    return Json(response);
                }
                // The fuzzy check-in search shares the salesperson restriction but, unlike
                // QueryCustomer, sets no LoginCompany and has no paging.
                if (session.PostName == "销售员")
                {
                    customerModel.SaleerId = session.UserId;
                }
                var result = CustomerDALHelper.QueryCustomer_CheckIn(customerModel, session);

                response.code = HttpResponseCode.Success;
                response.data = result;

            }
            catch (Exception ex)
            {
                response.msg = $"查询客户信息失败：{ex.Message}！";
                //写日志
                CommonController.WriteErroLog(session, ErrorLogType.QueryCustomer, "", false, CommonFunctionHelper.GetExceptionMessage(ex));
            }
            return Json(response);
        }



        /// <summary>
        /// 删除客户
        /// </summary>
        /// <param name="customerModel"></param>
        /// <returns></returns>
        [HttpPost]
        public IHttpActionResult DeleteCustomer(CustomerModel customerModel)
        {
            var response = new HttpResponseModel();
            response.code = HttpResponseCode.Fail;
            UserSession session = new UserSession();
            try
            {
                // Deleting a customer requires an internal session; the DAL receives that session
                // together with the target model.
                if (!CommonFunctionHelper.ValidSession(customerModel.Token, out session))
                {
                    response.msg = $"身份识别错误，请重新登录！";
                    return Json(response);
                }
                var isSucess = CustomerDALHelper.DeleteCustomer(session, customerModel);
                if (isSucess)
                {
                    response.code = HttpResponseCode.Success;
                    response.msg = $"操作成功！";
                }
                else
                {
                    // A false result from the DAL is reported with a generic failure message,
                    // distinct from the exception path below.
                    response.msg = $"删除客户失败，请联系管理员！";
                }
            }
            catch (Exception ex)
            {
                response.msg = $"删除客户：{ex.Message}！";
                CommonController.WriteErroLog(session, ErrorLogType.DeleteCustomer, "", false, CommonFunctionHelper.GetExceptionMessage(ex));
            }
            return Json(response);
        }



        /// <summary>
        /// 注销客户
        /// </summary>
        /// <param name="customerModel"></param>
        /// <returns></returns>
        [HttpPost]
        public IHttpActionResult LogoutCustomer(CustomerModel customerModel)
        {
            var response = new HttpResponseModel();
            response.code = HttpResponseCode.Fail;
            UserSession session = new UserSession();
            try
            {
                // Account cancellation accepts external sessions only, so an internal staff token
                // is refused here.
                if (!CommonFunctionHelper.ExternalValidSession(customerModel.Token, out session))
                {
                    response.msg = $"身份识别错误，请重新登录！";
                    return Json(response);
                }
                // The DAL receives the external session together with the model to record the
                // cancellation request.
                var isSucess = CustomerDALHelper.LogoutCustomer(session, customerModel);
                if (isSucess)
                {
                    response.code = HttpResponseCode.Success;
                    response.msg = $"操作成功！";
                }
                else
                {
                    response.msg = $"申请注销失败，请联系管理员！";
                }
            }
            catch (Exception ex)
            {
                response.msg = $"申请注销失败：{ex.Message}！";
                CommonController.WriteErroLog(session, ErrorLogType.DeleteCustomer, "", false, CommonFunctionHelper.GetExceptionMessage(ex));
            }
            return Json(response);
        }



        /// <summary>
        /// 禁用客户 或反禁用
        /// </summary>
        /// <param name="forbiddenModel"></param>
        /// <returns></returns>
        [HttpPost]
        public IHttpActionResult ForbiddenCustomer(ForbiddenModel forbiddenModel)
        {
            var response = new HttpResponseModel();
            response.code = HttpResponseCode.Fail;
            UserSession session = new UserSession();
            try
            {
                // Enabling or disabling a customer is limited to internal sessions, and the
                // ForbiddenModel is passed unchanged to the DAL.
                if (!CommonFunctionHelper.ValidSession(forbiddenModel.Token, out session))
                {
                    response.msg = $"身份识别错误，请重新登录！";
                    return Json(response);
                }
                var isSucess = CustomerDALHelper.ForbiddenCustomer(session, forbiddenModel);
                if (isSucess)
                {
                    response.code = HttpResponseCode.Success;
                    response.msg = $"操作成功！";
                }
                else
                {
                    response.msg = $"禁用/反禁用失败，请联系管理员！";
                }
            }
            catch (Exception ex)
            {
                response.msg = $"禁用反禁用客户：{ex.Message}！";
                CommonController.WriteErroLog(session, ErrorLogType.ModifyCustomer, "", false, CommonFunctionHelper.GetExceptionMessage(ex));
            }
            return Json(response);
        }
        /// <summary>
        /// 新增客户地址
        /// </summary>
        /// <param name="customerAddressModel"></param>
        /// <returns></returns>
        [HttpPost]
        public IHttpActionResult AddCustomerAddress(CustomerAddressModel customerAddressModel)
        {
            var response = new HttpResponseModel();
            response.code = HttpResponseCode.Fail;
            var session = new UserSession();
            try
            {
                if (!CommonFunctionHelper.ValidSession(customerAddressModel.Token, out session) && !CommonFunctionHelper.ExternalValidSession(customerAddressModel.Token, out session))
                {
                    response.msg = $"身份识别错误，请重新登录！";
                    return Json(response);
                }
                // Contact, phone, postcode and address must all be non-blank. Any blank one stops
                // the action before anything is written, with the code still Fail.
                if (string.IsNullOrWhiteSpace(customerAddressModel.Contact) || string.IsNullOrWhiteSpace(customerAddressModel.Phone) || string.IsNullOrWhiteSpace(customerAddressModel.PostCode) || string.IsNullOrWhiteSpace(customerAddressModel.Address))
                {
                    response.msg = $"地址信息不完整！";
                    return Json(response);
                }
                // The creator is always the session user, overriding any CreaterId the client
                // sent.
                customerAddressModel.CreaterId = session.UserId;
                // Ticket carries the company name derived from the request URI, the same lookup
                // the query actions use for LoginCompany.
                customerAddressModel.Ticket = CommonCache.GetCompanyName(ControllerContext.Request.RequestUri.ToString().ToLower());
                var isSuccess = CustomerDALHelper.AddCustomerAddress(customerAddressModel);
                if (isSuccess)
                {
                    response.code = HttpResponseCode.Success;
                    response.msg = $"新增客户地址成功！";
                }
            }
            catch (Exception ex)
            {
                response.msg = $"新增客户地址失败：{ex.Message}！";
            }
            return Json(response);
        }



        /// <summary>
        /// 修改客户地址
        /// </summary>
        /// <param name="customerAddressModel"></param>
        /// <returns></returns>
        [HttpPost]
        public IHttpActionResult ModifyCustomerAddress(CustomerAddressModel customerAddressModel)
        {
            var response = new HttpResponseModel();
            response.code = HttpResponseCode.Fail;
            var session = new UserSession();
            try
            {
                if (!CommonFunctionHelper.ValidSession(customerAddressModel.Token, out session) && !CommonFunctionHelper.ExternalValidSession(customerAddressModel.Token, out session))
                {
                    response.msg = $"身份识别错误，请重新登录！";
                    return Json(response);
                }
                // Uses the same four required fields as AddCustomerAddress, checked after
                // authentication and before any field is changed.
                if (string.IsNullOrWhiteSpace(customerAddressModel.Contact) || string.IsNullOrWhiteSpace(customerAddressModel.Phone) || string.IsNullOrWhiteSpace(customerAddressModel.PostCode) || string.IsNullOrWhiteSpace(customerAddressModel.Address))
                {
                    response.msg = $"地址信息不完整！";
                    return Json(response);
                }
                customerAddressModel.ModifierId = session.UserId;
                // ModifierId and a culture-formatted ModifyDate come from the session and the
                // server clock, then Ticket is resolved from the request URI.
                customerAddressModel.ModifyDate = DateTime.Now.ToString();
                customerAddressModel.Ticket = CommonCache.GetCompanyName(ControllerContext.Request.RequestUri.ToString().ToLower());
                var isSuccess = CustomerDALHelper.ModifyCustomerAddress(customerAddressModel);
                if (isSuccess)
                {
                    response.code = HttpResponseCode.Success;
                    response.msg = $"修改客户地址成功！";
                }
            }
            catch (Exception ex)
            {
                response.msg = $"修改客户地址失败：{ex.Message}！";
            }
            return Json(response);
        }



        /// <summary>
        /// 查询客户地址
        /// </summary>
        /// <param name="customerAddressModel"></param>
        /// <returns></returns>
        [HttpPost]
        public IHttpActionResult QueryCustomerAddress(V_CustomerAddressModel customerAddressModel)
        {
            var response = new HttpResponseModel();
            response.code = HttpResponseCode.Fail;
            UserSession session = new UserSession();
            try
            {
                // Before authenticating, a request with no token, or one the internal validator
                // rejects, must name a CustomerId. Only internal sessions may list addresses
                // without naming a customer.
                if (customerAddressModel.Token==null || !CommonFunctionHelper.ValidSession(customerAddressModel.Token, out session))
                {
                    if (string.IsNullOrEmpty(customerAddressModel.CustomerId))
                    {
                        response.msg = $"小程序必须传入客户才可以查询！";
                        return Json(response);
                    }
                    
                }
                // The usual either-validator check runs after the CustomerId rule. Its out calls
                // overwrite the session left by the ValidSession call just above.
                if (!CommonFunctionHelper.ValidSession(customerAddressModel.Token, out session)&& !CommonFunctionHelper.ExternalValidSession(customerAddressModel.Token, out session))
                {
                    response.msg = $"身份识别错误，请重新登录！";
                    return Json(response);
                }
                // LoginCompany is set from the request URI, but GetAllCompanyId is not called
                // here, unlike QueryCustomer.
                session.LoginCompany = CommonCache.GetCompanyName(ControllerContext.Request.RequestUri.ToString().ToLower());
                var result = CustomerDALHelper.QueryCustomerAddress(customerAddressModel, session);
                // Same in-memory paging rule: count is the pre-paging total, and it is set only
                // when page and limit are both positive.
                if(customerAddressModel.page>0 && customerAddressModel.limit > 0)
                {
                    response.count = result.Count;
                    result = result.Skip((customerAddressModel.page - 1) * customerAddressModel.limit).Take(customerAddressModel.limit).ToList();
                }
                response.code = HttpResponseCode.Success;
                response.data = result;
            }
            catch (Exception ex)
            {
                response.msg = $"查询客户地址信息失败：{ex.Message}！";
            }
            return Json(response);
        }
        /// <summary>
        /// 查询客户地址
        /// </summary>
        /// <param name="_WayBillModelGroup"></param>
        /// <returns></returns>
        [HttpPost]
        public IHttpActionResult QueryKOLAddress(V_WayBillModelGroup _WayBillModelGroup)
        {
            var response = new HttpResponseModel();
            response.code = HttpResponseCode.Fail;
            UserSession session = new UserSession();
            try
            {
                if (!CommonFunctionHelper.ValidSession(_WayBillModelGroup.Token, out session) && !CommonFunctionHelper.ExternalValidSession(_WayBillModelGroup.Token, out session))
                {
                    response.msg = $"身份识别错误，请重新登录！";
                    return Json(response);
                }
                // The model is passed without the session, so only the fields the caller sent
                // shape this query; the results are paged in memory.
                var result = CustomerDALHelper.QueryKOLAddress(_WayBillModelGroup);
                if (_WayBillModelGroup.page > 0 && _WayBillModelGroup.limit > 0)
                {
                    response.count = result.Count;
                    result = result.Skip((_WayBillModelGroup.page - 1) * _WayBillModelGroup.limit).Take(_WayBillModelGroup.limit).ToList();
                }
                response.code = HttpResponseCode.Success;
                response.data = result;
            }
            catch (Exception ex)
            {
                response.msg = $"查询客户地址信息失败：{ex.Message}！";
            }
            return Json(response);
        }
        /// <summary>
        /// 查询客户地址
        /// </summary>
        /// <param name="_WayBillModelGroup"></param>
        /// <returns></returns>
        [HttpPost]
        public IHttpActionResult QueryGroupCity(V_WayBillModelGroup _WayBillModelGroup)
        {
            var response = new HttpResponseModel();
            response.code = HttpResponseCode.Fail;
            UserSession session = new UserSession();
            try
            {
                if (!CommonFunctionHelper.ValidSession(_WayBillModelGroup.Token, out session) && !CommonFunctionHelper.ExternalValidSession(_WayBillModelGroup.Token, out session))
                {
                    response.msg = $"身份识别错误，请重新登录！";
                    return Json(response);
                }
                // Returns the DAL result as is, with no paging and no count.
                var result = CustomerDALHelper.QueryGroupCity(_WayBillModelGroup);
                response.code = HttpResponseCode.Success;
                response.data = result;
            }
            catch (Exception ex)
            {
                response.msg = $"查询客户地址信息失败：{ex.Message}！";
            }
            return Json(response);
        }
        /// <summary>
        /// 查询客户地址
        /// </summary>
        /// <param name="_WayBillModelGroup"></param>
        /// <returns></returns>
        [HttpPost]
        public IHttpActionResult QueryKOLCity(V_WayBillModelGroup _WayBillModelGroup)
        {
            var response = new HttpResponseModel();
            response.code = HttpResponseCode.Fail;
            UserSession session = new UserSession();
            try
            {
                if (!CommonFunctionHelper.ValidSession(_WayBillModelGroup.Token, out session) && !CommonFunctionHelper.ExternalValidSession(_WayBillModelGroup.Token, out session))
                {
                    response.msg = $"身份识别错误，请重新登录！";
                    return Json(response);
                }
                // Like QueryGroupCity, this returns the DAL result unpaged and ignores page and
                // limit.
                var result = CustomerDALHelper.QueryKOLCity(_WayBillModelGroup);
                response.code = HttpResponseCode.Success;
                response.data = result;
            }
            catch (Exception ex)
            {
                response.msg = $"查询客户地址信息失败：{ex.Message}！";
            }
            return Json(response);
        }


        /// <summary>
        /// 删除客户地址
        /// </summary>
        /// <param name="customerAddressModel"></param>
        /// <returns></returns>
        [HttpPost]
        public IHttpActionResult DeleteCustomerAddress(CustomerAddressModel customerAddressModel)
        {
            var response = new HttpResponseModel();
            response.code = HttpResponseCode.Fail;
            UserSession session = new UserSession();
            try
            {
                if (!CommonFunctionHelper.ValidSession(customerAddressModel.Token, out session) && !CommonFunctionHelper.ExternalValidSession(customerAddressModel.Token, out session))
                {
                    response.msg = $"身份识别错误，请重新登录！";
                    return Json(response);
                }
                // The external check runs first, so a token accepted by both validators is treated
                // as external. The address owner and modifier are then forced to that user, which
                // confines deletion to the caller's own addresses.
                if (CommonFunctionHelper.ExternalValidSession(customerAddressModel.Token, out session))
                {
                    customerAddressModel.CustomerId = session.UserId;
                    customerAddressModel.ModifierId = session.UserId;
                }else if (CommonFunctionHelper.ValidSession(customerAddressModel.Token, out session))
                {
                    customerAddressModel.ModifierId = session.UserId;
                }
                // If the last validator call left session null, a new session with a fixed user id
                // is used so the DAL still receives a session object.
                if(session==null)
                {
                    session = new UserSession();
                    session.UserId = 8;
                }
                // The DAL gets the session and the adjusted model; its boolean chooses between the
                // success and generic-failure messages.
                var isSuccess = CustomerDALHelper.DeleteCustomerAddress(session, customerAddressModel);
                if (isSuccess)
                {
                    response.code = HttpResponseCode.Success;
                    response.msg = $"删除成功！";
                }
                else
                {
                    response.msg = $"删除失败，请联系管理员！";
                }
            }
            catch (Exception ex)
            {
                response.msg = $"删除客户地址信息异常：{ex.Message}！";
            }
            return Json(response);
        }
        /// <summary>
        /// 查询客户操作日志信息
        /// </summary>
        /// <param name="v_OperationLogModel"></param>
        /// <returns></returns>
        [HttpPost]
        public IHttpActionResult QueryCustomerOperateLog(V_OperationLogModel v_OperationLogModel)
        {
            var response = new HttpResponseModel();
            response.code = HttpResponseCode.Fail;
            UserSession session = new UserSession();
            try
            {
                // Operation logs can be read only with an internal session; the model alone is
                // passed to the DAL.
                if (!CommonFunctionHelper.ValidSession(v_OperationLogModel.Token, out session))
                {
                    response.msg = $"身份识别错误，请重新登录！";
                    return Json(response);
                }
                var result = CustomerDALHelper.QueryCustomerOperateLog(v_OperationLogModel);
                response.code = HttpResponseCode.Success;
                response.data = result;
            }
            catch (Exception ex)
            {
                response.msg = $"查询客户操作日志信息失败：{ex.Message}！";
                //写日志
                CommonController.WriteErroLog(session, ErrorLogType.QueryExpress, "", false, CommonFunctionHelper.GetExceptionMessage(ex));
            }
            return Json(response);
        }
        /// <summary>
        /// 查询客户方式的所有的新客户
        /// </summary>
        /// <param name="v_InvitedCustomersModel"></param>
        /// <returns></returns>
        [HttpPost]
        public IHttpActionResult QueryInvitedCustomers(V_InvitedCustomersModel v_InvitedCustomersModel)
        {
            var response = new HttpResponseModel();
            response.code = HttpResponseCode.Fail;
            UserSession session = new UserSession();
            try
            {
                if (!CommonFunctionHelper.ValidSession(v_InvitedCustomersModel.Token, out session)&&!CommonFunctionHelper.ExternalValidSession(v_InvitedCustomersModel.Token,out session))
                {
                    response.msg = $"身份识别错误，请重新登录！";
                    return Json(response);
                }
                // Either validator may authenticate, but the session does not reach the query; the
                // request model alone determines which invited customers are returned.
                var result = CustomerDALHelper.QueryInvitedCustomers(v_InvitedCustomersModel);
                response.code = HttpResponseCode.Success;
                response.data = result;
            }
            catch (Exception ex)
            {
                response.msg = $"查询客户邀请的新客户信息失败：{ex.Message}！";
                //写日志
                CommonController.WriteErroLog(session, ErrorLogType.QueryExpress, "", false, CommonFunctionHelper.GetExceptionMessage(ex));
            }
            return Json(response);
        }
        /// <summary>
        /// 查询
        /// </summary>
        /// <param name="returnCommissionWaybillModel"></param>
        /// <returns></returns>
        [HttpPost]
        public IHttpActionResult QueryReturnCommissionWaybillInfo(ReturnCommissionWaybillModel returnCommissionWaybillModel)
        {
            var response = new HttpResponseModel();
            response.code = HttpResponseCode.Fail;
            UserSession session = new UserSession();
            try
            {
                if (!CommonFunctionHelper.ValidSession(returnCommissionWaybillModel.Token, out session) && !CommonFunctionHelper.ExternalValidSession(returnCommissionWaybillModel.Token, out session))
                {
                    response.msg = $"身份识别错误，请重新登录！";
                    return Json(response);
                }
                // As with QueryInvitedCustomers, the session is used only as a gate, and the model
                // is passed unchanged to the DAL.
                var result = CustomerDALHelper.QueryReturnCommissionWaybillInfo(returnCommissionWaybillModel);
                response.code = HttpResponseCode.Success;
                response.data = result;
            }
            catch (Exception ex)
            {
                response.msg = $"查询客户邀请的新客户信息失败：{ex.Message}！";
                //写日志
                CommonController.WriteErroLog(session, ErrorLogType.QueryExpress, "", false, CommonFunctionHelper.GetExceptionMessage(ex));
            }
            return Json(response);
        }

        /// <summary>
        /// 老客户录入
        /// </summary>
        /// <param name="oldCustomerModel"></param>
        /// <returns></returns>
        [HttpPost]
        public IHttpActionResult QueryOldCustomer(OldCustomerModel oldCustomerModel)
        {
            var response = new HttpResponseModel();
            response.code = HttpResponseCode.Fail;
            var session = new UserSession();
            try
            {
                if (!CommonFunctionHelper.ValidSession(oldCustomerModel.Token, out session)&&!CommonFunctionHelper.ExternalValidSession(oldCustomerModel.Token, out session))
                {
                    response.msg = $"身份识别错误，请重新登录！";
                    return Json(response);
                }

                // The old-customer lookup takes only the model. Paging below follows the same rule
                // as the other queries: count is the total before Skip/Take.
                var result = CustomerDALHelper.QueryOldCustomer(oldCustomerModel);
                if (oldCustomerModel.page > 0 && oldCustomerModel.limit > 0)
                {
                    response.count = result.Count;
                    result = result.Skip((oldCustomerModel.page - 1) * oldCustomerModel.limit).Take(oldCustomerModel.limit).ToList();
                }
                
                response.code = HttpResponseCode.Success;
                response.data = result;
            }
            catch (Exception ex)
            {
                response.msg = $"查询老客户信息失败：{ex.Message}！";
                //写日志
                CommonController.WriteErroLog(session, ErrorLogType.QueryCustomer, "", false, CommonFunctionHelper.GetExceptionMessage(ex));
            }
            return Json(response);
        }


        /// <summary>
        /// 智能识别地址
        /// </summary>
        /// <param name="addressModel"></param>
        /// <returns></returns>
        [HttpPost]
        public IHttpActionResult AutoCompleteAddress(CustomerAddressModel addressModel)
        {
            var response = new HttpResponseModel();
            response.code = HttpResponseCode.Fail;
            var session = new UserSession();
            try
            {
                // Splits a pasted block of text into address, recipient, phone and postcode
                // fields. No token is checked. The same model is returned with any recognised
                // fields overwritten. If no address line is recognised, Address still holds the
                // whole pasted text.
                string strTxt = addressModel.Address;
                // The full incoming model is logged before parsing, so the raw pasted text appears
                // in the log.
                logger.Info("Received POST object = " + JsonConvert.SerializeObject(addressModel));

                //分行解析
                if (strTxt != null && strTxt.Length > 0)
                {
                    // Split takes the characters of Environment.NewLine as separate separators. On
                    // Windows that is '\r' and '\n', so "a\r\nb" yields "a", "", "b".
                    string lineSeparator = System.Environment.NewLine; //  ‘\r\n’  回车换行符
                    string[] strLines = strTxt.Split(lineSeparator.ToCharArray());
                    // Removes the empty pieces produced between '\r' and '\n' and by blank lines,
                    // so each remaining entry is one non-empty line.
                    strLines = strLines.Where(s => !string.IsNullOrEmpty(s)).ToArray(); //去除空行
                    var strAddress = "";
                    var strPhone = "";
                    var strRecipient = "";
                    var strPostCode = "";

                    var strFlagAddress = "地址";
                    var strFlagPhone = "电话";
                    var strFlagRecipient = "收件人";
                    var colonFlagEN = ":";
                    var colonFlagCN = "：";
                    logger.Info("colonFlagCN.Length = " + colonFlagCN.Length + "; colonFlagEN.Length = " + colonFlagEN.Length);
                    for (int i = 0; i < strLines.Length; i++)
                    {
                        string strLineContent = strLines[i];
                        logger.Info("strLineContent = " + strLines[i]);
                        // Each line gets at most one field, tested in order: address label,
                        // recipient label, phone label, then an all-numeric line as postcode. A
                        // later line with the same label overwrites the earlier value.
                        if (strLineContent.IndexOf(strFlagAddress) > -1)
                        {
                            // Split cuts at every occurrence of each label character separately,
                            // not at the whole label word. For example, "地址:X路1号" splits on '地'
                            // and '址' into "", "", ":X路1号". Removing the empty pieces leaves one
                            // value.
                            var strKVs = strLineContent.Split(strFlagAddress.ToCharArray());
                            strKVs = strKVs.Where(s => !string.IsNullOrEmpty(s)).ToArray(); //去除空项
                            // The field is set only when exactly one non-empty piece remains. If
                            // the value itself contains a label character, several pieces remain
                            // and the field keeps its previous value.
                            if (strKVs.Length == 1)
                            {
                                strAddress = strKVs[0];

                                // At most one leading colon is removed, ASCII checked before
                                // full-width. Leading spaces are not trimmed, so " :X" stays
                                // unchanged.
                                if (strAddress.StartsWith(colonFlagEN))
                                {
                                    strAddress = strAddress.Substring(colonFlagEN.Length);
                                }
                                else if (strAddress.StartsWith(colonFlagCN))
                                {
                                    strAddress = strAddress.Substring(colonFlagCN.Length);
                                }
                                addressModel.Address = strAddress;
                            }
                            
                        }
                        else if (strLineContent.IndexOf(strFlagRecipient) > -1)
                        {
                            // The recipient line is parsed the same way, splitting on each
                            // recipient label character. Because the address test runs first, a
                            // line containing an address label character never reaches this
                            // branch.
                            var strKVs = strLineContent.Split(strFlagRecipient.ToCharArray());
                            strKVs = strKVs.Where(s => !string.IsNullOrEmpty(s)).ToArray(); //去除空项
                            if (strKVs.Length == 1)
                            {
                                strRecipient = strKVs[0];

                                if (strRecipient.StartsWith(colonFlagEN))
                                {
                                    strRecipient = strRecipient.Substring(colonFlagEN.Length);
                                }
                                else if (strRecipient.StartsWith(colonFlagCN))
                                {
                                    strRecipient = strRecipient.Substring(colonFlagCN.Length);
                                }
                                addressModel.Contact = strRecipient;
                            }
                            
                        }
                        else if (strLineContent.IndexOf(strFlagPhone) > -1)
                        {
                            // The phone line follows the same split, one-piece and colon rules. It
                            // is tested only after the address and recipient labels have both
                            // failed to match.
                            var strKVs = strLineContent.Split(strFlagPhone.ToCharArray());
                            strKVs = strKVs.Where(s => !string.IsNullOrEmpty(s)).ToArray(); //去除空项
                            if (strKVs.Length == 1)
                            {
                                strPhone = strKVs[0];

                                if (strPhone.StartsWith(colonFlagEN))
                                {
                                    strPhone = strPhone.Substring(colonFlagEN.Length);
                                }
                                else if (strPhone.StartsWith(colonFlagCN))
                                {
                                    strPhone = strPhone.Substring(colonFlagCN.Length);
                                }
                                addressModel.Phone = strPhone;
                            }
                            
                        }
                        else if (StringUtils.IsNumber(strLineContent))
                        {
                            // A line with no label that StringUtils.IsNumber accepts is taken
                            // whole as the postcode, and a later numeric line replaces it.
                            strPostCode = strLineContent;
                            addressModel.PostCode = strPostCode;
                        }

                    }
                }

                // The resulting model is logged, then returned as data with Success even when no
                // line matched.
                logger.Info("Processed reslut = " + JsonConvert.SerializeObject(addressModel));

                response.code = HttpResponseCode.Success;
                response.data = addressModel;
            }
            catch (Exception ex)
            {
                response.msg = $"地址解析失败：{ex.Message}！";
                // Parsing failures are logged with the exception through log4net, not through
                // CommonController.WriteErroLog.
                logger.Error(response.msg, ex);
            }
            return Json(response);
        }

        /// <summary>
        /// 查询Destination
        /// </summary>
        /// <param name="destinationModel"></param>
        /// <returns></returns>
        [HttpPost]
        public IHttpActionResult QueryDestination(DestinationModel destinationModel)
        {
            var response = new HttpResponseModel();
            response.code = HttpResponseCode.Fail;
            UserSession session = new UserSession();
            try
            {
                if (!CommonFunctionHelper.ValidSession(destinationModel.Token, out session) && !CommonFunctionHelper.ExternalValidSession(destinationModel.Token, out session))
                {
                    response.msg = $"身份识别错误，请重新登录！";
                    return Json(response);
                }
                
                // Either validator may authenticate. The destination query takes only the model
                // and returns its result unpaged.
                var result = CustomerDALHelper.QueryDestination(destinationModel);
                response.code = HttpResponseCode.Success;
                response.data = result;
            }
            catch (Exception ex)
            {
                response.msg = $"查询自提地址目的地信息失败：{ex.Message}！";
            }
            return Json(response);
        }


        /// <summary>
        /// 修改客户关联业务员(修改录单员)
        /// </summary>
        /// <param name="customerModel"></param>
        /// <returns></returns>
        [HttpPost]
        public IHttpActionResult CustomerRelateSaler(CustomerModel customerModel)
        {
            var response = new HttpResponseModel();
            response.code = HttpResponseCode.Fail;
            var session = new UserSession();
            try
            {
                if (!CommonFunctionHelper.ValidSession(customerModel.Token, out session))
                {
                    response.msg = $"身份识别错误，请重新登录！";
                    return Json(response);
                }
                // Changing a customer's salesperson requires an internal session, and the session
                // is passed to the DAL with the model.
                var isSuccess = CustomerDALHelper.CustomerRelateSaler(session, customerModel);
                if (isSuccess)
                {
                    response.code = HttpResponseCode.Success;
                    response.msg = $"修改业务员成功";
                }
            }
            catch (Exception ex)
            {
                response.msg = $"修改业务员失败：{ex.Message}！";
                //写日志
                CommonController.WriteErroLog(session, ErrorLogType.ModifyWayBill, "", false, CommonFunctionHelper.GetExceptionMessage(ex));
            }
            return Json(response);
        }
        /// <summary>
        /// Companion to CustomerRelateSaler that calls CustomerRelateSalerLog instead. It uses the
        /// same internal-only check, the same messages and the same error type.
        /// </summary>
        [HttpPost]
        public IHttpActionResult CustomerRelateSalerLog(CustomerModel customerModel)
        {
            var response = new HttpResponseModel();
            response.code = HttpResponseCode.Fail;
            var session = new UserSession();
            try
            {
                if (!CommonFunctionHelper.ValidSession(customerModel.Token, out session))
                {
                    response.msg = $"身份识别错误，请重新登录！";
                    return Json(response);
                }
                var isSuccess = CustomerDALHelper.CustomerRelateSalerLog(session, customerModel);
                if (isSuccess)
                {
                    response.code = HttpResponseCode.Success;
                    response.msg = $"修改业务员成功";
                }
            }
            catch (Exception ex)
            {
                response.msg = $"修改业务员失败：{ex.Message}！";
                //写日志
                CommonController.WriteErroLog(session, ErrorLogType.ModifyWayBill, "", false, CommonFunctionHelper.GetExceptionMessage(ex));
            }
            return Json(response);
        }
        /// <summary>
        /// 单元修改客户所属公司
        /// </summary>
        /// <param name="customerModel"></param>
        /// <returns></returns>
        [HttpPost]
        public IHttpActionResult CustomerRelateCompany(CustomerModel customerModel)
        {
            var response = new HttpResponseModel();
            response.code = HttpResponseCode.Fail;
            var session = new UserSession();
            try
            {
                if (!CommonFunctionHelper.ValidSession(customerModel.Token, out session))
                {
                    response.msg = $"身份识别错误，请重新登录！";
                    return Json(response);
                }
                // Changing a customer's company requires an internal session; the session and the
                // model both go to the DAL.
                var isSuccess = CustomerDALHelper.CustomerRelateCompany(session, customerModel);
                if (isSuccess)
                {
                    response.code = HttpResponseCode.Success;
                    response.msg = $"修改所属公司成功";
                }
            }
            catch (Exception ex)
            {
                response.msg = $"修改所属公司失败：{ex.Message}！";
                //写日志
                CommonController.WriteErroLog(session, ErrorLogType.ModifyWayBill, "", false, CommonFunctionHelper.GetExceptionMessage(ex));
            }
            return Json(response);
        }
        /// <summary>
        /// Companion to CustomerRelateCompany that calls CustomerRelateCompanyLog, with the same
        /// internal-only check and the same messages.
        /// </summary>
        [HttpPost]
        public IHttpActionResult CustomerRelateCompanyLog(CustomerModel customerModel)
        {
            var response = new HttpResponseModel();
            response.code = HttpResponseCode.Fail;
            var session = new UserSession();
            try
            {
                if (!CommonFunctionHelper.ValidSession(customerModel.Token, out session))
                {
                    response.msg = $"身份识别错误，请重新登录！";
                    return Json(response);
                }
                var isSuccess = CustomerDALHelper.CustomerRelateCompanyLog(session, customerModel);
                if (isSuccess)
                {
                    response.code = HttpResponseCode.Success;
                    response.msg = $"修改所属公司成功";
                }
            }
            catch (Exception ex)
            {
                response.msg = $"修改所属公司失败：{ex.Message}！";
                //写日志
                CommonController.WriteErroLog(session, ErrorLogType.ModifyWayBill, "", false, CommonFunctionHelper.GetExceptionMessage(ex));
            }
            return Json(response);
        }

        /// <summary>
        /// 查询客户按客户编码倒序排列
        /// </summary>
        /// <param name="customerModel"></param>
        /// <returns></returns>
        [HttpPost]
        public IHttpActionResult QueryCustomerNumer(CustomerModel customerModel)
        {
            var response = new HttpResponseModel();
            response.code = HttpResponseCode.Fail;
            UserSession session = new UserSession();
            try
            {
                if (!CommonFunctionHelper.ValidSession(customerModel.Token, out session) && !CommonFunctionHelper.ExternalValidSession(customerModel.Token, out session))
                {
                    response.msg = $"身份识别错误，请重新登录！";
                    return Json(response);
                }
                // A separate variable is used so this second internal check cannot overwrite
                // session. The salesperson restriction applies only when the token is internal;
                // external callers are not narrowed by SaleerId.
                var sessionSystem = new UserSession();
                if (CommonFunctionHelper.ValidSession(customerModel.Token, out sessionSystem))
                {
                    if (session.PostName == "销售员")
                    {
                        customerModel.SaleerId = session.UserId;
                    }
                }
                // As in QueryCustomer, the company comes from the request URI and GetAllCompanyId
                // may adjust the session by ref before the query.
                session.LoginCompany = CommonCache.GetCompanyName(ControllerContext.Request.RequestUri.ToString().ToLower());
                UserDALHelper.GetAllCompanyId(ref session);
                // Results are returned unpaged; ordering by customer number is left to
                // QueryCustomerNumber.
                var result = CustomerDALHelper.QueryCustomerNumber(customerModel, session);
  
                response.code = HttpResponseCode.Success;
                response.data = result;

            }
            catch (Exception ex)
            {
                response.msg = $"查询客户信息失败：{ex.Message}！";
                //写日志
                CommonController.WriteErroLog(session, ErrorLogType.QueryCustomer, "", false, CommonFunctionHelper.GetExceptionMessage(ex));
            }
            return Json(response);
        }
        /// <summary>
        /// Accepts one uploaded image with no token check. It stores the file under ~/Image/,
        /// copies it to OSS under a generated key, removes the local copy and returns the key with
        /// its public URL.
        /// </summary>
        [HttpPost]
        public IHttpActionResult uploadfile() //图片
        {
            // Only the first file in the request is processed; any others are ignored.
            if (System.Web.HttpContext.Current.Request.Files.Count > 0)
            {
                try
                {

                    System.Web.HttpPostedFile postedFile = System.Web.HttpContext.Current.Request.Files[0];
                    Random rad = new Random();
                    // The OSS key is a prefix, a random non-negative int and the client's file
                    // name, so two uploads of the same name usually get different keys.
                    string fileKey = "证件图片" + rad.Next() + postedFile.FileName;
                    string imageFolder = System.IO.Path.GetFullPath(System.Web.HttpContext.Current.Server.MapPath("~/Image/"));
                    // GetFileName keeps only the last path segment of the client's name, and
                    // GetFullPath normalises the result. The StartsWith test against the folder
                    // plus a trailing separator, ignoring case, rejects any name that still
                    // resolves outside the image folder.
                    string fileFullName = System.IO.Path.GetFullPath(System.IO.Path.Combine(imageFolder, System.IO.Path.GetFileName(postedFile.FileName)));
                    if (!fileFullName.StartsWith(imageFolder.TrimEnd(System.IO.Path.DirectorySeparatorChar) + System.IO.Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
                    {
                        return Json(new { code = HttpResponseCode.Fail, Message = "上传失败" });
                    }

                    // The limit is 10,000,000 bytes, slightly under 10 MiB. It is checked after
                    // the path test and before anything is written to disk.
                    if (postedFile.ContentLength > 10000000)
                    {
                        return Json(new { code = HttpResponseCode.Fail, Message = "图片文件太大,上传的图片文件不可大于10M" });
                    }

                    // The local file uses the client's bare file name, so a concurrent upload with
                    // the same name writes to the same path.
                    postedFile.SaveAs(fileFullName); //ImgePath 虚拟路径 图片上传路径

                    if (string.IsNullOrEmpty(fileKey))
                        fileKey = "证件图片" + rad.Next() + postedFile.FileName;

                    // The OSS upload reads from the saved local file, so it must run after SaveAs
                    // and before the delete below.
                    Boolean flag = OSSHelper.PutObject(fileKey, fileFullName);

                    // The local copy is deleted whether or not the OSS upload reported success.
                    fileoperate.DeleteFile(fileFullName);

                    string visitUrl = ConfigHelper.GetConfigValue(ConfigKey.OSSSrvFileVisitUrl);

                    // The public address is the configured OSSSrvFileVisitUrl with the key
                    // appended, joined without any separator.
                    string visiabsoluteaddress = visitUrl + fileKey;

                    // The success message includes the file's byte length, and both the key and
                    // the full URL are returned for the client to store.
                    if (flag)
                        return Json(new { code = HttpResponseCode.Success, Message = "上传成功" + postedFile.ContentLength, imgsrc = fileKey, visiabsoluteaddress = visiabsoluteaddress });
                    else
                        return Json(new { code = HttpResponseCode.Fail, Message = "上传失败" });
                }

                catch (System.Exception ex)
                {
                    // Exceptions are returned to the caller as the message, and this action does
                    // not log them.
                    return Json(new { code = HttpResponseCode.Fail, Message = ex.Message });
                }

            }
            else
            {
                // With no file in the request, the response code is the literal 0 rather than an
                // HttpResponseCode value.
                return Json(new { code = 0, Message = "上传图片失败" });
            }

        }

    }
}
