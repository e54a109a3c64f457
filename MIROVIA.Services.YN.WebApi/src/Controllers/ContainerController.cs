/*
 * Exposes the container (cabinet) and delivery-route endpoints of the Web API as POST actions that
 * wrap the data layer in one response shape. Most actions preset an HttpResponseModel to Fail and
 * check the token with CommonFunctionHelper.ValidSession, some also accepting
 * ExternalValidSession. Many then stamp us.LoginCompany from the request URL before calling a
 * ContainerDALHelper method, mapping its bool or file path to Success. Exceptions are caught,
 * copied into hrm.msg and usually written through CommonController.WriteErroLog. List queries
 * count the full result and then page it in memory. ExportPlanningList and ResetFlowingWater build
 * SQL directly, using the SafeIdList and EscapeSql helpers at the end of the class.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net.Http;
using System.Web;
using System.Web.Http;
using MIROVIA.Services.YN.DAL;
using MIROVIA.Services.YN.DAL.DRANEVIK;
using MIROVIA.Services.YN.DAL.ToolClass;
using MIROVIA.Services.YN.Library;
using ExcelHeper = MIROVIA.Services.YN.DAL.ExcelHeper;
using MIROVIA.Services.YN.Model;
using MIROVIA.Services.YN.Model.Container;


namespace MIROVIA.Services.YN.WebApi.Controllers
{
    /// <summary>
    /// Besides the logger field, the controller keeps no state between calls. Each action builds
    /// its own HttpResponseModel and UserSession, so the actions do not depend on one another's
    /// call order; any ordering comes from the record statuses the data layer checks.
    /// </summary>
    public class ContainerController : ApiController
    {
        /// <summary>
        /// log4net logger fetched by the name "logger". In this class only
        /// ExportCommercialInvoiceList writes to it; the other actions report errors through
        /// CommonController.WriteErroLog or only through hrm.msg.
        /// </summary>
        private readonly log4net.ILog logger = log4net.LogManager.GetLogger("logger");

        #region 柜子管理
        /// <summary>
        /// Plans, saves, prints or lists a delivery route. It reads the raw request body rather
        /// than a bound model, and condition.type picks the work. "Save" inserts the route and
        /// moves in-stock waybills onto it. "Print" writes a route sheet. "SaveAndPrint" does both.
        /// "Query" only returns the matching waybill rows. Any other type skips all of these and
        /// just returns the waybill id list.
        /// </summary>
        [HttpPost]
        public IHttpActionResult ExportPlanningList()
        {
            // The response starts as Fail, so every early return and the catch block report
            // failure unless a later step sets Success.
            HttpResponseModel hrm = new HttpResponseModel();
            hrm.code = HttpResponseCode.Fail;
            // A blank session object that ValidSession replaces through its out parameter. It is
            // declared before the try so that the catch block can pass it to WriteErroLog even
            // when the failure happens before validation.
            UserSession us = new UserSession();
            try
            {
                // The whole body is URL-decoded before it is parsed as JSON. Decoding also turns
                // any '+' into a space, which is why the token is rewritten on the next lines.
                string postBody = System.Web.HttpContext.Current.Server.UrlDecode(this.Request.Content.ReadAsStringAsync().Result);
                Conditions condition = Transformation.ToObject<Conditions>(postBody);
                // Both '+' and a space become "%2B", so a token whose '+' the decode above turned
                // into a space gets back the encoded form. For example, "ab+c" decodes to "ab c"
                // and is rewritten to "ab%2Bc".
                condition.Token = condition.Token.Replace("+", "%2B").Replace(" ", "%2B");
                // The internal session check runs first. Only if it fails is the token tried as an
                // external session, and whichever succeeds fills us.
                if (!CommonFunctionHelper.ValidSession(condition.Token, out us))
                {
                    if (!CommonFunctionHelper.ExternalValidSession(condition.Token, out us))
                    {
                        hrm.msg = string.Format("Identity recognition error, please log in again!");
                        return Json(hrm);
                    }

                }

                // The submitted array is serialized to JSON and then loaded into a DataTable. Only
                // the first row is read below; its columns carry the route header and the selected
                // waybill ids.
                DataTable dt = Transformation.ToTable(Transformation.ToJson(condition.tjdsz提交的数组));
                // Each value is read from row 0 only when its column exists, and falls back to ""
                // otherwise. An empty array has no row 0, so this throws and the request ends in
                // the catch block with Fail.
                string CABINETWAYBILLFID = dt.Columns.Contains("CABINETWAYBILLFID") ? dt.Rows[0]["CABINETWAYBILLFID"].ToString() : "";
                string FID = dt.Columns.Contains("FID") ? dt.Rows[0]["FID"].ToString() : "";
                string number = dt.Columns.Contains("FNUMBER") ? dt.Rows[0]["FNUMBER"].ToString() : "";
                string strSql = "";
                string wherestr = "";
                // Both "" and "0" mean no waybill filter. SafeIdList keeps only the numeric items,
                // so " 12, 7,x" becomes "12,7" inside the IN list.
                if (!string.IsNullOrWhiteSpace(CABINETWAYBILLFID) && CABINETWAYBILLFID != "0")
                {
                    wherestr += " and a.fid in(" + SafeIdList(CABINETWAYBILLFID) + ")";
                }

                // A non-zero FID names an existing route. Filtering on b.fid then limits the rows
                // to waybills already placed on that route.
                if (!string.IsNullOrWhiteSpace(FID) && FID != "0")
                {
                    wherestr += " and b.fid in(" + SafeIdList(FID) + ")";
                }
                // The first result set lists the cabinet waybills with their route, line record
                // and driver record. For rows whose FDONOTYPE is 'ENT', the count, volume, weight,
                // address, state, postcode and phone come from the joined T_SAL_WAYBILL row
                // matched by FDONO. Other rows use the cabinet waybill's own columns. Only the
                // four listed statuses are included, and rows are ordered by status.
                strSql += $@" select a.*,b.FNUMBER XLLS,b.FAREA  ,c.FNUMBER XL,d.FNUMBER SJBM,d.FNAME SJMC,d.FCODE SJDH
,case when a.FDONOTYPE='ENT' then e.FQTY else a.FCTN end [CTN]
,case when a.FDONOTYPE='ENT' then e.FVolume else a.FCBM end [CBM]
,case when a.FDONOTYPE='ENT' then e.FWeight else a.FWEIGHTA end [WEIGHTA]
,case when a.FDONOTYPE='ENT' then e.FAddress else a.FADDRESS end [ADDRESS]
,case when a.FDONOTYPE='ENT' then e.FSTATE else a.FSTATE end [STATE]
,case when a.FDONOTYPE='ENT' then e.FPOSTCODE else a.FPOSTCODE end [POSTCODE]
  ,case when a.FDONOTYPE='ENT' then e.FTel else a.FPHONE end [PHONE]
from T_SAL_CABINETWAYBILL a left join T_SAL_CABINETLINE b on a.FCABINETLINEID=b.fid left join T_BD_SUPPORTINFO c on b.FLINEID=c.FID 
left join T_BD_SUPPORTINFO d on b.FDRIVERID=d.FID left join T_SAL_WAYBILL e  on a.FDONO=e.FNUMBER where   a.FSTATUS in('已进仓','已安排线路','已出仓','已签收') {wherestr} order by a.FSTATUS;";


                // The second result set finds other routes that already use the submitted route
                // number. Excluding the current FID lets an existing route keep its own number
                // when it is saved again. For a new route, FID is "" and the exclusion does not
                // match any real id.
                strSql += $@" select * from T_SAL_CABINETLINE where FNUMBER='{EscapeSql(number)}' and fid<>'{EscapeSql(FID)}'";
                // Both statements go in one batch, so ds.Tables[0] is the waybill list and
                // ds.Tables[1] is the duplicate-number check, in that order.
                DataSet ds = SqlHelper.Query(strSql);


                //线路清单
                DataTable dtList = ds.Tables[0];
                //已使用的线路单号
                DataTable numberList = ds.Tables[1];


                // The save path runs for both "Save" and "SaveAndPrint". Both of its checks return
                // before anything is written.
                if (condition.type == "Save" || condition.type == "SaveAndPrint")
                {
                    // No waybill matched the filter and the status list, so nothing can be placed
                    // on the route.
                    if (dtList.Rows.Count == 0)
                    {
                        hrm.msg = string.Format("Only data from 'InStock' can be arranged for routing");
                        return Json(hrm);
                    }
                    // Any other route with the same FNUMBER blocks the save, which keeps route
                    // numbers unique.
                    if (numberList.Rows.Count > 0)
                    {
                        hrm.msg = string.Format("The route name has already been used!");
                        return Json(hrm);
                    }
                    string sqlbatch = "";
                    // TurnBatchInserOrUpdateSql reads the target table from the DataTable's
                    // TableName, so this must be set before the call.
                    dt.TableName = "T_SAL_CABINETLINE";
                    // Builds the write statement for the submitted route row and also fills
                    // sqlbatch by reference.
                    string addsql = SqlHelper.TurnBatchInserOrUpdateSql(dt, ref sqlbatch, "N");
                    // SELECT SCOPE_IDENTITY() is appended to the same batch so that it returns the
                    // identity created by that insert. The value is then stored in sqlbatch as the
                    // new route id used by the waybill update below.
                    sqlbatch = SqlHelper.Query(addsql + "SELECT SCOPE_IDENTITY();").Tables[0].Rows[0][0].ToString();
                    //把已经进仓的运单的修改为已安排线路
                    string sql = $"update T_SAL_CABINETWAYBILL set FSTATUS='已安排线路',FMODIFYDATE=getdate(),FCABINETLINEID='{EscapeSql(sqlbatch)}' where fid in({SafeIdList(CABINETWAYBILLFID)}) and FSTATUS='已进仓';";
                    // The update built above only changes rows still in status '已进仓'. Waybills
                    // that are already routed, out or signed keep their status and route, even
                    // when their ids are in the list.
                    int a = SqlHelper.ExecuteSQL(sql);
                }
                // The print step uses dtList as it was read before any save. For "SaveAndPrint" on
                // a new route, the route and driver columns from the joins are therefore still
                // empty, and the block below fills them in.
                if (condition.type == "SaveAndPrint" || condition.type == "Print")
                {
                    if (dtList == null )
                    {
                        hrm.msg = string.Format("No printable data found!");
                        return Json(hrm);
                    }
                    // A blank FID means the route did not exist when the rows were queried. The
                    // driver is looked up by FDRIVERID through CommonCache, and the driver, route
                    // number and area are copied onto every printed row. A blank or non-numeric
                    // FDRIVERID makes Convert.ToInt64 throw, which lands in the catch block.
                    if (string.IsNullOrWhiteSpace(dt.Rows[0]["FID"].ToString()))
                    {
                        SupportInfoModel sm = CommonCache.GetSupportInfoById(Convert.ToInt64(dt.Rows[0]["FDRIVERID"].ToString()));
                        for (int i = 0; i < dtList.Rows.Count; i++)
                        {
                            dtList.Rows[i]["SJBM"] = sm.Number;
                            dtList.Rows[i]["SJMC"] = sm.Name;
                            dtList.Rows[i]["SJDH"] = sm.Code;
                            dtList.Rows[i]["XL"] = dt.Rows[0]["FNUMBER"];
                            dtList.Rows[i]["FAREA"] = dt.Rows[0]["FAREA"];
                        }
                    }
                    // The route sheet is written by ExcelHeper.ExportRoadMapENT. Its file path is
                    // returned in msg, which is where the other export actions of this class also
                    // return paths.
                    var filePath = ExcelHeper.ExportRoadMapENT(dtList);
                    hrm.msg = filePath;
                }

                // "Query" returns the waybill rows as data and never reaches the save or print
                // blocks, because neither block matches that type.
                if (condition.type == "Query")
                {
                    hrm.code = HttpResponseCode.Success;
                    hrm.data = dtList;
                    return Json(hrm);
                }

                // Save and print calls finish here with the submitted waybill id string as data.
                // When printing ran, msg still holds the file path.
                hrm.code = HttpResponseCode.Success;
                hrm.data = CABINETWAYBILLFID;


            }
            catch (Exception ex)
            {
                // The exception message is shown to the caller and the full exception is logged
                // under the "Export roadmap failed" label.
                hrm.msg = string.Format("ExportError：{0}！", ex.Message);
                CommonController.WriteErroLog(us, "Export roadmap failed", "", false, CommonFunctionHelper.GetExceptionMessage(ex));
            }

            return Json(hrm);

        }

        /// <summary>
        /// 重置装车计划
        /// </summary>
        [HttpPost]
        public IHttpActionResult ResetFlowingWater()
        {
            // Rolls a route back: the waybills on it return to '已进仓' and the route row is deleted.
            // It reads the raw body and checks the token in the same way as ExportPlanningList.
            HttpResponseModel hrm = new HttpResponseModel();
            hrm.code = HttpResponseCode.Fail;
            UserSession us = new UserSession();
            try
            {
                string postBody = System.Web.HttpContext.Current.Server.UrlDecode(this.Request.Content.ReadAsStringAsync().Result);
                Conditions condition = Transformation.ToObject<Conditions>(postBody);
                // Same token rewrite as in ExportPlanningList: a '+' that the URL decode turned
                // into a space is rewritten as "%2B".
                condition.Token = condition.Token.Replace("+", "%2B").Replace(" ", "%2B");
                if (!CommonFunctionHelper.ValidSession(condition.Token, out us))
                {
                    if (!CommonFunctionHelper.ExternalValidSession(condition.Token, out us))
                    {
                        hrm.msg = string.Format("Identity recognition error, please log in again!");
                        return Json(hrm);
                    }

                }

                DataTable dt = Transformation.ToTable(Transformation.ToJson(condition.tjdsz提交的数组));
                // FID is required here. Without a first row or an FID column, the lookup throws
                // and the reset fails through the catch block.
                string FID = dt.Rows[0]["FID"].ToString();
                // Any waybill on the route already in status '已卸柜' blocks the rollback, so
                // unloaded goods are never moved back to stock by this call.
                DataTable listdt = SqlHelper.Query(" select fid from T_SAL_CABINETWAYBILL where FCABINETLINEID ='" + EscapeSql(FID) + "' and FSTATUS='已卸柜'").Tables[0];
                if (listdt.Rows.Count > 0)
                {
                    hrm.code = HttpResponseCode.Fail;
                    hrm.msg = "Unloaded cabinet, rollback failed";
                    return Json(hrm);
                }
                string sql = "";
                // The waybills are detached first and the route row is deleted second, and both
                // statements run in a single ExecuteSQL call. Every waybill on the route is reset
                // whatever its current status, because the earlier check only rejects '已卸柜'.
                sql += " update T_SAL_CABINETWAYBILL set FSTATUS='已进仓',FMODIFYDATE=getdate(),FCABINETLINEID=null where FCABINETLINEID ='" + EscapeSql(FID) + "';";
                sql += $"delete from T_SAL_CABINETLINE where FID='{EscapeSql(FID)}';";
                int a = SqlHelper.ExecuteSQL(sql);
                // Success does not depend on how many rows the statements changed, so resetting a
                // route id with no rows still reports success.
                hrm.code = HttpResponseCode.Success;

            }
            catch (Exception ex)
            {
                hrm.msg = string.Format("重置失败：{0}！", ex.Message);
                CommonController.WriteErroLog(us, "重置失败", "", false, CommonFunctionHelper.GetExceptionMessage(ex));
            }

            return Json(hrm);
        }
        /// <summary>
        /// 新增柜子
        /// </summary>
        /// <param name="containerModel"></param>
        /// <returns></returns>
        [HttpPost]

        public IHttpActionResult AddContainer(ContainerModel containerModel)
        {
            // Creates a container. Only the internal session is accepted here, unlike
            // ExportPlanningList.
            HttpResponseModel hrm = new HttpResponseModel();
            hrm.code = HttpResponseCode.Fail;
            UserSession us = new UserSession();
            try
            {
                if (!CommonFunctionHelper.ValidSession(containerModel.Token, out us))
                {
                    hrm.msg = string.Format("身份识别错误，请重新登录！");
                    return Json(hrm);
                }
                // The creator id always comes from the session, replacing any CreaterId sent by
                // the client.
                containerModel.CreaterId = us.UserId;
                bool result = ContainerDALHelper.AddContainer(containerModel, us);
                // When the data layer returns false without throwing, the response stays Fail with
                // an empty message.
                if (result)
                {
                    hrm.code = HttpResponseCode.Success;
                    hrm.msg = "新增柜子信息成功！";
                }


            }
            catch (Exception ex)
            {
                hrm.msg = string.Format("新增柜子信息失败：{0}！", ex.Message);
                // The container's InsideNO is used as the log key for the failure.
                CommonController.WriteErroLog(us, ErrorLogType.AddContainer, containerModel.InsideNO.ToString(), false, CommonFunctionHelper.GetExceptionMessage(ex));
            }
            return Json(hrm);
        }

        /// <summary>
        /// 修改柜子
        /// </summary>
        /// <param name="containerModel"></param>
        /// <returns></returns>
        [HttpPost]

        public IHttpActionResult ModifyContainer(ContainerModel containerModel)
        {
            HttpResponseModel hrm = new HttpResponseModel();
            hrm.code = HttpResponseCode.Fail;
            UserSession us = new UserSession();
            try
            {
                if (!CommonFunctionHelper.ValidSession(containerModel.Token, out us))
                {
                    hrm.msg = string.Format("身份识别错误，请重新登录！");
                    return Json(hrm);
                }
                // The company name is resolved from the lower-cased request URL and stored on the
                // session, so the data layer gets the caller's company together with the user.
                us.LoginCompany = CommonCache.GetCompanyName(this.ControllerContext.Request.RequestUri.ToString().ToLower());
                bool result = ContainerDALHelper.ModifyContainer(containerModel, us);
                if (result)
                {
                    hrm.code = HttpResponseCode.Success;
                    hrm.msg = "修改柜子信息成功！";
                }


            }
            catch (Exception ex)
            {
                hrm.msg = string.Format("修改柜子信息失败：{0}！", ex.Message);
                // A blank InsideNO is logged as "", so the log text is just the fixed prefix.
                string ContainerNO = !string.IsNullOrWhiteSpace(containerModel.InsideNO) ? containerModel.InsideNO : "";
                CommonController.WriteErroLog(us, ErrorLogType.ModifyContainer, "修改柜子" + ContainerNO, false, CommonFunctionHelper.GetExceptionMessage(ex));
            }
            return Json(hrm);


        }

        /// <summary>
        /// 删除柜子
        /// </summary>
        /// <param name="containerModel"></param>
        /// <returns></returns>
        [HttpPost]
        public IHttpActionResult DeleteContainer(ContainerModel containerModel)
        {
            HttpResponseModel hrm = new HttpResponseModel();
            hrm.code = HttpResponseCode.Fail;
            UserSession us = new UserSession();

            try
            {
                if (!CommonFunctionHelper.ValidSession(containerModel.Token, out us))
                {
                    hrm.msg = string.Format("身份识别错误，请重新登录！");
                    return Json(hrm);
                }
                // The modifier and time are stamped on the model before the delete call.
                // DateTime.Now.ToString() uses the server's culture format for the date text.
                containerModel.ModifierId = us.UserId;
                containerModel.ModifyDate = DateTime.Now.ToString();
                bool result = ContainerDALHelper.DeleteContainer(containerModel);
                if (result)
                {
                    hrm.code = HttpResponseCode.Success;
                    hrm.msg = "删除柜子信息成功！";
                }
            }
            catch (Exception ex)
            {
                hrm.msg = string.Format("删除柜子信息失败：{0}！", ex.Message);
                // Delete failures are logged under the ModifyContainer type, keyed by the
                // container Id.
                CommonController.WriteErroLog(us, ErrorLogType.ModifyContainer, containerModel.Id.ToString(), false, CommonFunctionHelper.GetExceptionMessage(ex));
            }

            return Json(hrm);

        }
        /// <summary>
        /// 柜子查询
        /// </summary>
        /// <param name="containerModel"></param>
        /// <returns></returns>
        [HttpPost]
        public IHttpActionResult QueryContainer(ContainerModel containerModel)
        {
            HttpResponseModel hrm = new HttpResponseModel();
            hrm.code = HttpResponseCode.Fail;
            UserSession us = new UserSession();
            try
            {
                if (!CommonFunctionHelper.ValidSession(containerModel.Token, out us))
                {
                    hrm.msg = string.Format("身份识别错误，请重新登录！");
                    return Json(hrm);
                }
                // initCurrentLoginCompany receives the request Uri before the company name is
                // looked up from the same URL on the next line.
                CommonCache.initCurrentLoginCompany(ControllerContext.Request.RequestUri);
                us.LoginCompany = CommonCache.GetCompanyName(this.ControllerContext.Request.RequestUri.ToString().ToLower());
                var containerList = ContainerDALHelper.QueryContainer(containerModel, us);
                // Paging happens after the full list is loaded. count holds the total before
                // slicing, and page is 1-based. For example, page 3 with limit 20 skips 40 rows
                // and takes up to 20. If page or limit is 0 or less, the whole list is returned
                // and count is left unset.
                if (containerModel.page > 0 && containerModel.limit > 0)
                {
                    hrm.count = containerList.Count;
                    containerList = containerList.Skip((containerModel.page - 1) * containerModel.limit).Take(containerModel.limit).ToList();
                }
                hrm.code = HttpResponseCode.Success;
                hrm.data = containerList;
            }
            catch (Exception ex)
            {
                hrm.msg = string.Format("查询柜子信息：{0}！", ex.Message);
                CommonController.WriteErroLog(us, ErrorLogType.QueryContainer, "", false, CommonFunctionHelper.GetExceptionMessage(ex));
            }
            return Json(hrm);

        }

        /// <summary>
        /// 柜子查询
        /// </summary>
        /// <param name="containerModel"></param>
        /// <returns></returns>
        [HttpPost]
        public IHttpActionResult QueryContainerInsideNO(ContainerModel containerModel)
        {
            HttpResponseModel hrm = new HttpResponseModel();
            hrm.code = HttpResponseCode.Fail;
            UserSession us = new UserSession();
            try
            {
                if (!CommonFunctionHelper.ValidSession(containerModel.Token, out us))
                {
                    hrm.msg = string.Format("身份识别错误，请重新登录！");
                    return Json(hrm);
                }
                CommonCache.initCurrentLoginCompany(ControllerContext.Request.RequestUri);
                us.LoginCompany = CommonCache.GetCompanyName(this.ControllerContext.Request.RequestUri.ToString().ToLower());
                // Same flow as QueryContainer, but through the InsideNO query, with the same
                // in-memory paging below.
                var containerList = ContainerDALHelper.QueryContainerInsideNO(containerModel, us);
                if (containerModel.page > 0 && containerModel.limit > 0)
                {
                    // The total is taken before Skip/Take, so the client can compute the page
                    // count from count and limit.
                    hrm.count = containerList.Count;
                    containerList = containerList.Skip((containerModel.page - 1) * containerModel.limit).Take(containerModel.limit).ToList();
                }
                hrm.code = HttpResponseCode.Success;
                hrm.data = containerList;
            }
            catch (Exception ex)
            {
                hrm.msg = string.Format("查询柜子信息：{0}！", ex.Message);
                CommonController.WriteErroLog(us, ErrorLogType.QueryContainer, "", false, CommonFunctionHelper.GetExceptionMessage(ex));
            }
            return Json(hrm);

        }

        /// <summary>
        /// 柜子详情查询
        /// </summary>
        /// <param name="batchSearchById"></param>
        /// <returns></returns>
        [HttpPost]
        public IHttpActionResult QueryContainerDetail(BatchSearchById batchSearchById)
        {
            HttpResponseModel hrm = new HttpResponseModel();
            hrm.code = HttpResponseCode.Fail;
            UserSession us = new UserSession();
            try
            {
                if (!CommonFunctionHelper.ValidSession(batchSearchById.Token, out us))
                {
                    hrm.msg = string.Format("身份识别错误，请重新登录！");
                    return Json(hrm);
                }
                // The Id string is passed to the data layer unchanged, together with the session.
                var detail = ContainerDALHelper.QueryContainerDetail(batchSearchById.Id, us);
                hrm.code = HttpResponseCode.Success;
                hrm.data = detail;
            }
            catch (Exception ex)
            {
                hrm.msg = string.Format("查询柜子详情信息：{0}！", ex.Message);
                CommonController.WriteErroLog(us, ErrorLogType.QueryContainer, "", false, CommonFunctionHelper.GetExceptionMessage(ex));
            }
            return Json(hrm);

        }

        /// <summary>
        /// 禁用柜子
        /// </summary>
        /// <param name="forbiddenModel"></param>
        /// <returns></returns>
        [HttpPost]

        public IHttpActionResult ForbiddenContainer(ForbiddenModel forbiddenModel)
        {
            HttpResponseModel hrm = new HttpResponseModel();
            hrm.code = HttpResponseCode.Fail;
            UserSession us = new UserSession();
            try
            {
                if (!CommonFunctionHelper.ValidSession(forbiddenModel.Token, out us))
                {
                    hrm.msg = string.Format("身份识别错误，请重新登录！");
                    return Json(hrm);
                }

                // A false result, as opposed to an exception, gets its own message. That message
                // says the call serves both forbidding a container and reversing it.
                bool result = ContainerDALHelper.ForbiddenContainer(us, forbiddenModel);
                if (result)
                {
                    hrm.code = HttpResponseCode.Success;
                    hrm.msg = "操作成功！";
                }

                else
                {
                    hrm.msg = "禁用/反禁用失败，请联系管理员！";
                }
            }
            catch (Exception ex)
            {
                hrm.msg = string.Format("禁用反禁用柜子信息：{0}！", ex.Message);
                CommonController.WriteErroLog(us, ErrorLogType.ModifyContainer, "", false, CommonFunctionHelper.GetExceptionMessage(ex));
            }
            return Json(hrm);


        }
        /// <summary>
        /// 柜子查询待装运单
        /// </summary>
        /// <param name="v_WayBillModel"></param>
        /// <returns></returns>
        [HttpPost]
        public IHttpActionResult QueryWaitShipWayBill(V_WayBillModel v_WayBillModel)
        {
            HttpResponseModel hrm = new HttpResponseModel();
            hrm.code = HttpResponseCode.Fail;
            UserSession us = new UserSession();
            try
            {
                if (!CommonFunctionHelper.ValidSession(v_WayBillModel.Token, out us))
                {
                    hrm.msg = string.Format("身份识别错误，请重新登录！");
                    return Json(hrm);
                }

                // The token is validated again, which refills us, and then the user's posts are
                // looked up to decide whether to narrow the query.
                if (CommonFunctionHelper.ValidSession(v_WayBillModel.Token, out us))
                {
                    StaffModel model = new StaffModel();
                    model.Id = us.UserId;
                    var staffs= UserDALHelper.QueryStaffInfo(model);
                    bool isSalePost = false;
                    if (staffs != null && staffs.Count > 0)
                    {
                        // Only the first staff record returned is checked. Its post list is
                        // scanned until a post named "销售员" is found.
                        for (int i = 0; i < staffs[0].Post.Count; i++)
                        {
                            if (staffs[0].Post[i].PostName == "销售员")
                            {
                                isSalePost = true;
                                break;
                            }
                        }
                    }
                    // For users holding that post, SalerId is forced to their own id, so the query
                    // returns only their waybills whatever SalerId the client sent.
                    if (isSalePost)
                    {
                        v_WayBillModel.SalerId = us.UserId;
                    }    
                }



                us.LoginCompany = CommonCache.GetCompanyName(this.ControllerContext.Request.RequestUri.ToString().ToLower());
                // The data layer receives the possibly narrowed filter and the session with the
                // company name set above.
                var waitShipWayBill = ContainerDALHelper.QueryWaitShipWayBill(v_WayBillModel, us);
                if (v_WayBillModel.page > 0 && v_WayBillModel.limit > 0)
                {
                    hrm.count = waitShipWayBill.Count;
                    // In-memory paging. For example, page 2 with limit 50 returns items 51 to 100,
                    // and count carries the full total.
                    waitShipWayBill = waitShipWayBill.Skip((v_WayBillModel.page - 1) * v_WayBillModel.limit).Take(v_WayBillModel.limit).ToList();
                }
                hrm.code = HttpResponseCode.Success;
                hrm.data = waitShipWayBill;

            }
            catch (Exception ex)
            {
                hrm.msg = string.Format("查询运单信息失败：{0}！", ex.Message);
                CommonController.WriteErroLog(us, ErrorLogType.QueryWayBill, "", false, CommonFunctionHelper.GetExceptionMessage(ex));
            }
            return Json(hrm);

        }


        /// <summary>
        /// 待装柜 查询-新
        /// </summary>
        /// <param name="batchSearchById"></param>
        /// <returns></returns>
        [HttpPost]
        public IHttpActionResult QueryWaitLoadingWayBill(BatchSearchById batchSearchById)
        {
            HttpResponseModel hrm = new HttpResponseModel();
            hrm.code = HttpResponseCode.Fail;
            UserSession us = new UserSession();
            try
            {
                if (!CommonFunctionHelper.ValidSession(batchSearchById.Token, out us))
                {
                    hrm.msg = string.Format("身份识别错误，请重新登录！");
                    return Json(hrm);
                }
                // Id is a comma-separated list split as-is. A trailing comma, as in "4,9,", adds
                // an empty item. A null Id throws and is reported through the catch block.
                List<V_WayBillModel> wayBillModels = ContainerDALHelper.QueryWaitLoadingWayBill(batchSearchById.Id.Split(',').ToList());

                hrm.code = HttpResponseCode.Success;
                hrm.data = wayBillModels;
            }
            catch (Exception ex)
            {
                hrm.msg = string.Format("查询预装柜运单信息失败：{0}！", ex.Message);
                CommonController.WriteErroLog(us, ErrorLogType.QueryWayBill, "", false, CommonFunctionHelper.GetExceptionMessage(ex));
            }
            return Json(hrm);

        }

        /// <summary>
        /// 预装柜
        /// </summary>
        /// <param name="containerModel"></param>
        /// <returns></returns>
        [HttpPost]
        public IHttpActionResult EstimatedContainer(ContainerModel containerModel)
        {
            HttpResponseModel hrm = new HttpResponseModel();
            hrm.code = HttpResponseCode.Fail;
            UserSession us = new UserSession();
            try
            {
                if (!CommonFunctionHelper.ValidSession(containerModel.Token, out us))
                {
                    hrm.msg = string.Format("身份识别错误，请重新登录！");
                    return Json(hrm);
                }
                // Pre-loading a container records the session user as creator and passes the
                // company name along.
                containerModel.CreaterId = us.UserId;
                us.LoginCompany = CommonCache.GetCompanyName(this.ControllerContext.Request.RequestUri.ToString().ToLower());
                bool result = ContainerDALHelper.EstimatedContainer(containerModel, us);
                if (result)
                {
                    hrm.code = HttpResponseCode.Success;
                    hrm.msg = "预装柜成功！";
                }


            }
            catch (Exception ex)
            {
                hrm.msg = string.Format("预装柜：{0}！", ex.Message);
                CommonController.WriteErroLog(us, ErrorLogType.ModifyContainer, "", false, CommonFunctionHelper.GetExceptionMessage(ex));
            }
            return Json(hrm);


        }
        /// <summary>
        /// Marks a container as finished loading. The outcome comes only from the data layer's
        /// bool, and false gets its own failure message.
        /// </summary>
        [HttpPost]

        public IHttpActionResult FinishContainer(BatchSearchById batchSearchById)
        {
            HttpResponseModel hrm = new HttpResponseModel();
            hrm.code = HttpResponseCode.Fail;
            UserSession us = new UserSession();
            try
            {
                if (!CommonFunctionHelper.ValidSession(batchSearchById.Token, out us))
                {
                    hrm.msg = string.Format("身份识别错误，请重新登录！");
                    return Json(hrm);
                }
                us.LoginCompany = CommonCache.GetCompanyName(this.ControllerContext.Request.RequestUri.ToString().ToLower());
                // The form number is carried to the data layer in the session's LoginType field,
                // and the raw token is passed as well.
                us.LoginType = batchSearchById.FormNO;
                bool result = ContainerDALHelper.FinishContainer(us, batchSearchById.Id, batchSearchById.Token);
                if (result)
                {
                    hrm.code = HttpResponseCode.Success;
                    hrm.msg = "完成装车成功！";
                }
                else
                {
                    hrm.msg = "完成装车失败！";
                }

            }
            catch (Exception ex)
            {
                hrm.msg = string.Format("完成装车失败：{0}！", ex.Message);
                CommonController.WriteErroLog(us, ErrorLogType.ModifyContainer, "", false, CommonFunctionHelper.GetExceptionMessage(ex));
            }
            return Json(hrm);


        }



        /// <summary>
        /// 导出派送单标签
        /// </summary>
        /// <param name="containerModel"></param>
        /// <returns></returns>
        [HttpPost]
        //这个是导出派送单中所有内部单号的标签
        public IHttpActionResult ExportSendList(ContainerModel containerModel)
        {
            HttpResponseModel hrm = new HttpResponseModel();
            hrm.code = HttpResponseCode.Fail;
            UserSession us = new UserSession();
            try
            {
                if (!CommonFunctionHelper.ValidSession(containerModel.Token, out us))
                {
                    hrm.msg = string.Format("身份识别错误，请重新登录！");
                    return Json(hrm);
                }
                us.LoginCompany = CommonCache.GetCompanyName(this.ControllerContext.Request.RequestUri.ToString().ToLower());
                string filePath = "";
                // The label exporter is chosen by exact comparison of the login company name. The
                // first matching branch wins, and the company-specific branches are checked before
                // the InsideNO and WayBillCollection test.
                if (us.LoginCompany == "正欣")
                {
                    filePath = ContainerDALHelper.ExportSendListToMarks_ZX(us, containerModel);
                }
                else if (us.LoginCompany == "旭晨" || us.LoginCompany == "铭盛")
                {
                    filePath = ContainerDALHelper.ExportSendListToMarks_XC(us, containerModel);
                }
                else if (us.LoginCompany == "闽菲")
                {
                    filePath = ContainerDALHelper.ExportSendListToMarks_MF(us, containerModel);
                }
                else if (us.LoginCompany == "伦凯")
                {
                    filePath = ContainerDALHelper.ExportSendListToMarks_LK(us, containerModel);
                }
                else if (us.LoginCompany == "华顺国际" || us.LoginCompany == "正奇")
                {
                    filePath = ContainerDALHelper.ExportSendListToMarks_HS(us, containerModel);

                }
                else if (us.LoginCompany == "骐盛" || us.LoginCompany == "迦德利")
                {
                    filePath = ContainerDALHelper.ExportSendListToMarks_QS(us, containerModel);

                }
                else if (us.LoginCompany == "ETA")
                {
                    filePath = ContainerDALHelper.ExportSendListToMarks_ETA(us, containerModel);
                }
                else if (us.LoginCompany == "鑫宏")
                {
                    filePath = ContainerDALHelper.ExportSendListToMarks_XH(us, containerModel);
                }
                //子单汇总
                else if (string.IsNullOrEmpty(containerModel.InsideNO) && containerModel.WayBillCollection != null && containerModel.WayBillCollection.Count > 0)
                {
                    // With no InsideNO but a non-empty WayBillCollection, labels are exported for
                    // the selected orders.
                    filePath = ContainerDALHelper.ExportSendListToOrders(us, containerModel);
                }
                //父单汇总
                else
                {
                    // Every other case, including a request that sets InsideNO, goes to the
                    // default label export.
                    filePath = ContainerDALHelper.ExportSendListToMarks(us, containerModel);
                }

                // An empty path without an exception leaves the response as Fail with no message.
                if (!string.IsNullOrWhiteSpace(filePath))
                {
                    hrm.code = HttpResponseCode.Success;
                    hrm.msg = filePath;

                }

            }
            catch (Exception ex)
            {
                hrm.msg = string.Format("{0}！", ex.Message);
                CommonController.WriteErroLog(us, ErrorLogType.ModifyExpress, "", false, CommonFunctionHelper.GetExceptionMessage(ex));
            }
            return Json(hrm);
        }




        /// <summary>
        /// 导出派送单标签汇总
        /// </summary>
        /// <param name="insideNOCollectionModel"></param>
        /// <returns></returns>
        [HttpPost]
        public IHttpActionResult ExportSendListSummary(InsideNOCollectionModel insideNOCollectionModel)
        {
            HttpResponseModel hrm = new HttpResponseModel();
            hrm.code = HttpResponseCode.Fail;
            UserSession us = new UserSession();
            try
            {
                if (!CommonFunctionHelper.ValidSession(insideNOCollectionModel.Token, out us))
                {
                    hrm.msg = string.Format("身份识别错误，请重新登录！");
                    return Json(hrm);
                }
                //指定站点只有管理员才可以导出派送单汇总
                if (this.ControllerContext.Request.RequestUri.ToString().ToLower().Contains("yh-wl") && us.PostName!="管理员")
                {
                    // Throwing sends the permission message through the catch block, so the caller
                    // gets it as msg with code Fail. The check applies only when the request URL
                    // contains the listed site fragment and the user's PostName is not "管理员".
                    throw new Exception("对不起，您没有导出派送单汇总权限！");
                }


                // The summary exporter receives the session as returned by validation.
                // LoginCompany is not set on it in this action.
                string filePath = ContainerDALHelper.ExportSendListSummary(us,insideNOCollectionModel);

                if (!string.IsNullOrWhiteSpace(filePath))
                {
                    hrm.code = HttpResponseCode.Success;
                    hrm.msg = filePath;

                }

            }
            catch (Exception ex)
            {
                hrm.msg = string.Format("{0}！", ex.Message);
                CommonController.WriteErroLog(us, ErrorLogType.ModifyExpress, "", false, CommonFunctionHelper.GetExceptionMessage(ex));
            }
            return Json(hrm);
        }





        /// <summary>
        /// 导出派送单标签
        /// </summary>
        /// <param name="insideNOCollectionModel"></param>
        /// <returns></returns>
        [HttpPost]
        public IHttpActionResult PrintPacklingList(InsideNOCollectionModel insideNOCollectionModel)
        {
            HttpResponseModel hrm = new HttpResponseModel();
            hrm.code = HttpResponseCode.Fail;
            UserSession us = new UserSession();
            try
            {

                // Either session type is accepted: the external check runs only when the internal
                // one fails.
                if (!CommonFunctionHelper.ValidSession(insideNOCollectionModel.Token, out us) && !CommonFunctionHelper.ExternalValidSession(insideNOCollectionModel.Token, out us))
                {
                    hrm.msg = string.Format("身份识别错误，请重新登录！");
                    return Json(hrm);
                }
                string filePath = "";
                us.LoginCompany = CommonCache.GetCompanyName(this.ControllerContext.Request.RequestUri.ToString().ToLower());
                // The packing list is built for the collection of inside numbers in the request,
                // and the file path is returned in msg on success.
                filePath = ContainerDALHelper.PrintPacklingList(us, insideNOCollectionModel);


                if (!string.IsNullOrWhiteSpace(filePath))
                {
                    hrm.code = HttpResponseCode.Success;
                    hrm.msg = filePath;

                }

            }
            catch (Exception ex)
            {
                hrm.msg = string.Format("{0}！", ex.Message);
                CommonController.WriteErroLog(us, ErrorLogType.ModifyExpress, "", false, CommonFunctionHelper.GetExceptionMessage(ex));
            }
            return Json(hrm);
        }


        /// <summary>
        /// 按客户标识导出派送单标签
        /// </summary>
        /// <param name="insideNOCollectionModel"></param>
        /// <returns></returns>
        [HttpPost]
        public IHttpActionResult PrintPacklingListByCustomer(InsideNOCollectionModel insideNOCollectionModel)
        {
            HttpResponseModel hrm = new HttpResponseModel();
            hrm.code = HttpResponseCode.Fail;
            UserSession us = new UserSession();
            try
            {

                // Same combined session check as PrintPacklingList. The customer-based grouping is
                // done inside the data layer call.
                if (!CommonFunctionHelper.ValidSession(insideNOCollectionModel.Token, out us) && !CommonFunctionHelper.ExternalValidSession(insideNOCollectionModel.Token, out us))
                {
                    hrm.msg = string.Format("身份识别错误，请重新登录！");
                    return Json(hrm);
                }
                string filePath = "";
                us.LoginCompany = CommonCache.GetCompanyName(this.ControllerContext.Request.RequestUri.ToString().ToLower());
                filePath = ContainerDALHelper.PrintPacklingListByCustomer(us, insideNOCollectionModel);


                if (!string.IsNullOrWhiteSpace(filePath))
                {
                    hrm.code = HttpResponseCode.Success;
                    hrm.msg = filePath;

                }

            }
            catch (Exception ex)
            {
                hrm.msg = string.Format("{0}！", ex.Message);
                CommonController.WriteErroLog(us, ErrorLogType.ModifyExpress, "", false, CommonFunctionHelper.GetExceptionMessage(ex));
            }
            return Json(hrm);
        }




        /// <summary>
        /// 派送单中按运单导出商业发票汇总
        /// </summary>
        /// <param name="waybillReceivableModel"></param>
        /// <returns></returns>
        [HttpPost]
        public IHttpActionResult ExportCommercialInvoiceList(WaybillReceivableModel waybillReceivableModel)
        {
            HttpResponseModel hrm = new HttpResponseModel();
            hrm.code = HttpResponseCode.Fail;
            UserSession us = new UserSession();
            try
            {
                // Both session types are accepted before the commercial invoice list is exported.
                if(!CommonFunctionHelper.ValidSession(waybillReceivableModel.Token, out us) && !CommonFunctionHelper.ExternalValidSession(waybillReceivableModel.Token, out us))
                {
                    hrm.msg = string.Format("身份识别错误，请重新登录！");
                    return Json(hrm);
                }

                us.LoginCompany = CommonCache.GetCompanyName(this.ControllerContext.Request.RequestUri.ToString().ToLower());
                string filePath = "";
                filePath = ContainerDALHelper.ExportCommercialInvoiceList(us, waybillReceivableModel);
                if (!string.IsNullOrWhiteSpace(filePath))
                {
                    hrm.code = HttpResponseCode.Success;
                    hrm.msg = filePath;
                }

            }
            catch (Exception ex)
            {
                hrm.msg = string.Format("{0}！", ex.Message);
                // This is the only action that also writes the exception to the log4net logger, in
                // addition to the shared error log.
                logger.Error("ExportCommercialInvoiceList Error ", ex);
                CommonController.WriteErroLog(us, ErrorLogType.ModifyExpress, "", false, CommonFunctionHelper.GetExceptionMessage(ex));
            }
            return Json(hrm);
        }





        /// <summary>
        /// 导出装柜清单（柜子中内部单号清单）
        /// </summary>
        /// <param name="insideNOCollectionModel"></param>
        /// <returns></returns>
        [HttpPost]

        public IHttpActionResult PrintCabinetList(InsideNOCollectionModel insideNOCollectionModel)
        {
            HttpResponseModel hrm = new HttpResponseModel();
            hrm.code = HttpResponseCode.Fail;
            UserSession us = new UserSession();
            try
            {
                if (!CommonFunctionHelper.ValidSession(insideNOCollectionModel.Token, out us))
                {
                    hrm.msg = string.Format("身份识别错误，请重新登录！");
                    return Json(hrm);
                }
                string filePath = "";
                us.LoginCompany = CommonCache.GetCompanyName(this.ControllerContext.Request.RequestUri.ToString().ToLower());
                // Cabinet list exporters are chosen by exact company name, and any name not listed
                // gets the default PrintCabinetList.
                if (us.LoginCompany == "正欣")
                {
                    filePath = ContainerDALHelper.PrintCabinetList_ZX(us, insideNOCollectionModel);
                }
                else if (us.LoginCompany == "旭晨" || us.LoginCompany == "铭盛")
                {
                    filePath = ContainerDALHelper.PrintCabinetList_XC(us, insideNOCollectionModel);
                }
                else if (us.LoginCompany == "华顺国际")
                {
                    filePath = ContainerDALHelper.PrintCabinetList_HS(us, insideNOCollectionModel);
                }
                else if (us.LoginCompany == "鑫宏")
                {
                    filePath = ContainerDALHelper.PrintCabinetList_XH(us, insideNOCollectionModel);
                }
                else if (us.LoginCompany == "扬城")
                {
                    filePath = ContainerDALHelper.PrintCabinetList_YC(us, insideNOCollectionModel);
                }
                else
                {
                    filePath = ContainerDALHelper.PrintCabinetList(us, insideNOCollectionModel);
                }

                if (!string.IsNullOrWhiteSpace(filePath))
                {
                    hrm.code = HttpResponseCode.Success;
                    hrm.msg = filePath;

                }

            }
            catch (Exception ex)
            {
                hrm.msg = string.Format("{0}！", ex.Message);
                CommonController.WriteErroLog(us, ErrorLogType.ModifyExpress, "", false, CommonFunctionHelper.GetExceptionMessage(ex));
            }
            return Json(hrm);
        }

        /// <summary>
        /// 入库单打印
        /// </summary>
        /// <param name="batchOperateById"></param>
        /// <returns></returns>
        [HttpPost]

        public IHttpActionResult PrintStockList(BatchOperateById batchOperateById)
        {
            HttpResponseModel hrm = new HttpResponseModel();
            hrm.code = HttpResponseCode.Fail;
            UserSession us = new UserSession();
            try
            {
                if (!CommonFunctionHelper.ValidSession(batchOperateById.Token, out us))
                {
                    hrm.msg = string.Format("身份识别错误，请重新登录！");
                    return Json(hrm);
                }
                string filePath = "";
                us.LoginCompany = CommonCache.GetCompanyName(this.ControllerContext.Request.RequestUri.ToString().ToLower());
                // One company name gets its own stock list layout, and all others use the default.
                if (us.LoginCompany == "华顺国际")
                {
                    filePath = ContainerDALHelper.PrintStockList_HS(us, batchOperateById);
                }
                else
                {
                    filePath = ContainerDALHelper.PrintStockList(us, batchOperateById);
                }

                if (!string.IsNullOrWhiteSpace(filePath))
                {
                    hrm.code = HttpResponseCode.Success;
                    hrm.msg = filePath;

                }

            }
            catch (Exception ex)
            {
                // Failures here only set msg and are not written to the error log.
                hrm.msg = string.Format("{0}！", ex.Message);
            }
            return Json(hrm);
        }



        /// <summary>
        /// 导出装柜清单（柜子中审核清单）
        /// </summary>
        /// <param name="insideNOCollectionModel"></param>
        /// <returns></returns>
        [HttpPost]
        public IHttpActionResult PrintCountingCabinetList(InsideNOCollectionModel insideNOCollectionModel)
        {
            HttpResponseModel hrm = new HttpResponseModel();
            hrm.code = HttpResponseCode.Fail;
            UserSession us = new UserSession();
            try
            {
                if (!CommonFunctionHelper.ValidSession(insideNOCollectionModel.Token, out us))
                {
                    hrm.msg = string.Format("身份识别错误，请重新登录！");
                    return Json(hrm);
                }
                us.LoginCompany = CommonCache.GetCompanyName(this.ControllerContext.Request.RequestUri.ToString().ToLower());

                // The counting list export depends on LoginCompany, which is set just above.
                string filePath = ContainerDALHelper.PrintCountingCabinetList(us, insideNOCollectionModel);
                if (!string.IsNullOrWhiteSpace(filePath))
                {
                    hrm.code = HttpResponseCode.Success;
                    hrm.msg = filePath;

                }

            }
            catch (Exception ex)
            {
                hrm.msg = string.Format("{0}！", ex.Message);
                CommonController.WriteErroLog(us, ErrorLogType.ModifyExpress, "", false, CommonFunctionHelper.GetExceptionMessage(ex));
            }
            return Json(hrm);
        }

        /// <summary>
        /// 导出装柜清单（柜子中报关凭条）
        /// </summary>
        /// <param name="insideNOCollectionModel"></param>
        /// <returns></returns>
        [HttpPost]
        public IHttpActionResult PrintCustomsDeclarationList(InsideNOCollectionModel insideNOCollectionModel)
        {
            HttpResponseModel hrm = new HttpResponseModel();
            hrm.code = HttpResponseCode.Fail;
            UserSession us = new UserSession();
            try
            {
                if (!CommonFunctionHelper.ValidSession(insideNOCollectionModel.Token, out us))
                {
                    hrm.msg = string.Format("身份识别错误，请重新登录！");
                    return Json(hrm);
                }
                us.LoginCompany = CommonCache.GetCompanyName(this.ControllerContext.Request.RequestUri.ToString().ToLower());


                // The customs declaration list is exported for the given inside numbers, and its
                // path is returned in msg.
                string filePath = ContainerDALHelper.PrintCustomsDeclarationList(us, insideNOCollectionModel);
                if (!string.IsNullOrWhiteSpace(filePath))
                {
                    hrm.code = HttpResponseCode.Success;
                    hrm.msg = filePath;

                }

            }
            catch (Exception ex)
            {
                hrm.msg = string.Format("{0}！", ex.Message);
                CommonController.WriteErroLog(us, ErrorLogType.ModifyExpress, "", false, CommonFunctionHelper.GetExceptionMessage(ex));
            }
            return Json(hrm);
        }
        /// <summary>
        /// 导出装柜清单-交接单
        /// </summary>
        /// <param name="insideNOCollectionModel"></param>
        /// <returns></returns>
        [HttpPost]

        public IHttpActionResult PrintHandoverList(InsideNOCollectionModel insideNOCollectionModel)
        {
            HttpResponseModel hrm = new HttpResponseModel();
            hrm.code = HttpResponseCode.Fail;
            UserSession us = new UserSession();
            try
            {
                if (!CommonFunctionHelper.ValidSession(insideNOCollectionModel.Token, out us))
                {
                    hrm.msg = string.Format("身份识别错误，请重新登录！");
                    return Json(hrm);
                }
                us.LoginCompany = CommonCache.GetCompanyName(this.ControllerContext.Request.RequestUri.ToString().ToLower());

                // The handover list export follows the same path-or-Fail pattern.
                string filePath = ContainerDALHelper.PrintHandoverList(us, insideNOCollectionModel);
                if (!string.IsNullOrWhiteSpace(filePath))
                {
                    hrm.code = HttpResponseCode.Success;
                    hrm.msg = filePath;

                }

            }
            catch (Exception ex)
            {
                hrm.msg = string.Format("{0}！", ex.Message);
                CommonController.WriteErroLog(us, ErrorLogType.ModifyExpress, "", false, CommonFunctionHelper.GetExceptionMessage(ex));
            }
            return Json(hrm);
        }

        /// <summary>
        /// 导出装柜清单--派送卸车单
        /// </summary>
        /// <param name="insideNOCollectionModel"></param>
        /// <returns></returns>
        [HttpPost]
        public IHttpActionResult PrintUnloadingList(InsideNOCollectionModel insideNOCollectionModel)
        {
            HttpResponseModel hrm = new HttpResponseModel();
            hrm.code = HttpResponseCode.Fail;
            UserSession us = new UserSession();
            try
            {
                if (!CommonFunctionHelper.ValidSession(insideNOCollectionModel.Token, out us))
                {
                    hrm.msg = string.Format("身份识别错误，请重新登录！");
                    return Json(hrm);
                }
                us.LoginCompany = CommonCache.GetCompanyName(this.ControllerContext.Request.RequestUri.ToString().ToLower());

                // The unloading list export follows the same path-or-Fail pattern.
                string filePath = ContainerDALHelper.PrintUnloadingList(us, insideNOCollectionModel);
                if (!string.IsNullOrWhiteSpace(filePath))
                {
                    hrm.code = HttpResponseCode.Success;
                    hrm.msg = filePath;

                }

            }
            catch (Exception ex)
            {
                hrm.msg = string.Format("{0}！", ex.Message);
                CommonController.WriteErroLog(us, ErrorLogType.ModifyExpress, "", false, CommonFunctionHelper.GetExceptionMessage(ex));
            }
            return Json(hrm);
        }





        /// <summary>
        /// 导出商业发票
        /// </summary>
        /// <param name="containerModel"></param>
        /// <returns></returns>
        [HttpPost]
        public IHttpActionResult PrintCommercialInvoiceList(ContainerModel containerModel)
        {
            HttpResponseModel hrm = new HttpResponseModel();
            hrm.code = HttpResponseCode.Fail;
            UserSession us = new UserSession();
            try
            {
                if (!CommonFunctionHelper.ValidSession(containerModel.Token, out us))
                {
                    hrm.msg = string.Format("身份识别错误，请重新登录！");
                    return Json(hrm);
                }
                us.LoginCompany = CommonCache.GetCompanyName(this.ControllerContext.Request.RequestUri.ToString().ToLower());
                string filePath = "";
                // For these company names, the single InsideNO is wrapped in a new one-item
                // collection model, because that exporter takes a collection. Only
                // InsideNOCollection is set on the new model.
                if (us.LoginCompany == "旭晨" || us.LoginCompany == "铭盛")
                {
                    InsideNOCollectionModel insideNOCollection = new InsideNOCollectionModel();
                    insideNOCollection.InsideNOCollection = new List<string>();
                    insideNOCollection.InsideNOCollection.Add(containerModel.InsideNO); 
                    filePath = ContainerDALHelper.PrintCommercialInvoiceList_XC(us, insideNOCollection);
                }
                else
                {
                    // All other companies pass the container model itself to the default invoice
                    // export.
                    filePath = ContainerDALHelper.PrintCommercialInvoiceList(us, containerModel);
                }
                
                if (!string.IsNullOrWhiteSpace(filePath))
                {
                    hrm.code = HttpResponseCode.Success;
                    hrm.msg = filePath;

                }

            }
            catch (Exception ex)
            {
                hrm.msg = string.Format("{0}！", ex.Message);
                CommonController.WriteErroLog(us, ErrorLogType.ModifyExpress, "", false, CommonFunctionHelper.GetExceptionMessage(ex));
            }
            return Json(hrm);
        }



        /// <summary>
        /// 完成装柜返回到待完成
        /// </summary>
        /// <param name="batchSearchById"></param>
        /// <returns></returns>
        [HttpPost]

        public IHttpActionResult CancelLoading(BatchSearchById batchSearchById)
        {
            HttpResponseModel hrm = new HttpResponseModel();
            hrm.code = HttpResponseCode.Fail;
            UserSession us = new UserSession();
            try
            {
                if (!CommonFunctionHelper.ValidSession(batchSearchById.Token, out us))
                {
                    hrm.msg = string.Format("身份识别错误，请重新登录！");
                    return Json(hrm);
                }

                // The session is checked again to refill us, and then the user's posts are scanned
                // in the same way as in QueryWaitShipWayBill.
                if (CommonFunctionHelper.ValidSession(batchSearchById.Token, out us))
                {
                    StaffModel model = new StaffModel();
                    model.Id = us.UserId;
                    var staffs = UserDALHelper.QueryStaffInfo(model);
                    bool isSalePost = false;
                    if (staffs != null && staffs.Count > 0)
                    {
                        for (int i = 0; i < staffs[0].Post.Count; i++)
                        {
                            if (staffs[0].Post[i].PostName == "销售员")
                            {
                                isSalePost = true;
                                break;
                            }
                        }
                    }
                    if (isSalePost)
                    {
                        // A user with the "销售员" post is refused. The throw lands in the catch
                        // block, so the caller sees this text after the cancel-loading prefix and
                        // the refusal is logged.
                        throw new Exception("销售员不可以取消完成装柜！");
                    }
                }


                us.LoginCompany = CommonCache.GetCompanyName(this.ControllerContext.Request.RequestUri.ToString().ToLower());
                // As in FinishContainer, the form number travels to the data layer in LoginType
                // and the token is passed through.
                us.LoginType = batchSearchById.FormNO;
                bool result = ContainerDALHelper.CancelLoading(us, batchSearchById.Id, batchSearchById.Token);
                if (result)
                {
                    hrm.code = HttpResponseCode.Success;
                    hrm.msg = "取消完成装柜成功！";
                }
                else
                {
                    hrm.msg = "取消完成装柜失败！";
                }

            }
            catch (Exception ex)
            {
                hrm.msg = string.Format("取消完成装柜：{0}！", ex.Message);
                CommonController.WriteErroLog(us, ErrorLogType.ModifyContainer, "", false, CommonFunctionHelper.GetExceptionMessage(ex));
            }
            return Json(hrm);


        }


        /// <summary>
        /// 导入报关实付费用
        /// </summary>
        /// <param name="importFilePath"></param>
        /// <returns></returns>
        [HttpPost]

        public IHttpActionResult ImportActualDeclarAmount(ImportFilePath importFilePath)
        {
            HttpResponseModel hrm = new HttpResponseModel();
            hrm.code = HttpResponseCode.Fail;
            UserSession us = new UserSession();
            try
            {
                if (!CommonFunctionHelper.ValidSession(importFilePath.Token, out us))
                {
                    hrm.msg = string.Format("身份识别错误，请重新登录！");
                    return Json(hrm);
                }
                // Only the import request is passed to the data layer, not the session. A false
                // result leaves Fail with no message, and failures here are not written to the
                // error log.
                bool result = ContainerDALHelper.ImportActualDeclarAmount(importFilePath);
                if (result)
                {
                    hrm.code = HttpResponseCode.Success;
                    hrm.msg = "导入报关实付费用成功！";
                }

            }
            catch (Exception ex)
            {
                hrm.msg = string.Format("导入报关实付费用失败：{0}！", ex.Message);
            }
            return Json(hrm);
        }
        /// <summary>
        /// 导入清关实付费用
        /// </summary>
        /// <param name="importFilePath"></param>
        /// <returns></returns>
        [HttpPost]
        public IHttpActionResult ImportActualClearanceAmount(ImportFilePath importFilePath)
        {
            HttpResponseModel hrm = new HttpResponseModel();
            hrm.code = HttpResponseCode.Fail;
            UserSession us = new UserSession();
            try
            {
                if (!CommonFunctionHelper.ValidSession(importFilePath.Token, out us))
                {
                    hrm.msg = string.Format("身份识别错误，请重新登录！");
                    return Json(hrm);
                }
                // Same pattern as the declaration fee import, for clearance fees.
                bool result = ContainerDALHelper.ImportActualClearanceAmount(importFilePath);
                if (result)
                {
                    hrm.code = HttpResponseCode.Success;
                    hrm.msg = "导入清关实付费用成功！";
                }

            }
            catch (Exception ex)
            {
                hrm.msg = string.Format("导入清关实付费用失败：{0}！", ex.Message);
            }
            return Json(hrm);
        }
        /// <summary>
        /// 导入派送实付费用
        /// </summary>
        /// <param name="importFilePath"></param>
        /// <returns></returns>
        [HttpPost]
        public IHttpActionResult ImportActualDeliveryAmount(ImportFilePath importFilePath)
        {
            HttpResponseModel hrm = new HttpResponseModel();
            hrm.code = HttpResponseCode.Fail;
            UserSession us = new UserSession();
            try
            {
                if (!CommonFunctionHelper.ValidSession(importFilePath.Token, out us))
                {
                    hrm.msg = string.Format("身份识别错误，请重新登录！");
                    return Json(hrm);
                }
                // Same pattern as the declaration fee import, for delivery fees.
                bool result = ContainerDALHelper.ImportActualDeliveryAmount(importFilePath);
                if (result)
                {
                    hrm.code = HttpResponseCode.Success;
                    hrm.msg = "导入派送实付费用成功！";
                }

            }
            catch (Exception ex)
            {
                hrm.msg = string.Format("导入派送实付费用失败：{0}！", ex.Message);
            }
            return Json(hrm);
        }



        /// <summary>
        /// 报关通过
        /// </summary>
        /// <param name="passedModel"></param>
        /// <returns></returns>
        [HttpPost]

        public IHttpActionResult CustomsDeclarationPassed(PassedModel passedModel)
        {
            HttpResponseModel hrm = new HttpResponseModel();
            hrm.code = HttpResponseCode.Fail;
            UserSession us = new UserSession();
            try
            {
                if (!CommonFunctionHelper.ValidSession(passedModel.Token, out us))
                {
                    hrm.msg = string.Format("身份识别错误，请重新登录！");
                    return Json(hrm);
                }
                // The three pass endpoints share PassedContainer and differ only in PassedType and
                // their messages. This one always sets "FISDECLARANT", whatever the client sent.
                passedModel.PassedType = "FISDECLARANT";
                bool result = ContainerDALHelper.PassedContainer(us, passedModel);
                if (result)
                {
                    hrm.code = HttpResponseCode.Success;
                    hrm.msg = "操作成功！";
                }

                else
                {
                    hrm.msg = "报关通过/反通过失败，请联系管理员！";
                }
            }
            catch (Exception ex)
            {
                hrm.msg = string.Format("报关通过/反通过失败：{0}！", ex.Message);
                CommonController.WriteErroLog(us, ErrorLogType.ModifyContainer, "", false, CommonFunctionHelper.GetExceptionMessage(ex));
            }
            return Json(hrm);


        }
        /// <summary>
        /// 清关通过
        /// </summary>
        /// <param name="passedModel"></param>
        /// <returns></returns>
        [HttpPost]

        public IHttpActionResult CustomsClearancePassed(PassedModel passedModel)
        {
            HttpResponseModel hrm = new HttpResponseModel();
            hrm.code = HttpResponseCode.Fail;
            UserSession us = new UserSession();
            try
            {
                if (!CommonFunctionHelper.ValidSession(passedModel.Token, out us))
                {
                    hrm.msg = string.Format("身份识别错误，请重新登录！");
                    return Json(hrm);
                }
                // Forces PassedType to "FISCLEARANCEPERSON" before the shared pass call.
                passedModel.PassedType = "FISCLEARANCEPERSON";
                bool result = ContainerDALHelper.PassedContainer(us, passedModel);
                if (result)
                {
                    hrm.code = HttpResponseCode.Success;
                    hrm.msg = "操作成功！";
                }

                else
                {
                    hrm.msg = "清关通过/反通过失败，请联系管理员！";
                }
            }
            catch (Exception ex)
            {
                hrm.msg = string.Format("清关通过/反通过失败：{0}！", ex.Message);
                CommonController.WriteErroLog(us, ErrorLogType.ModifyContainer, "", false, CommonFunctionHelper.GetExceptionMessage(ex));
            }
            return Json(hrm);


        }
        /// <summary>
        /// 派送通过
        /// </summary>
        /// <param name="passedModel"></param>
        /// <returns></returns>
        [HttpPost]

        public IHttpActionResult DeliveryThrough(PassedModel passedModel)
        {
            HttpResponseModel hrm = new HttpResponseModel();
            hrm.code = HttpResponseCode.Fail;
            UserSession us = new UserSession();
            try
            {
                if (!CommonFunctionHelper.ValidSession(passedModel.Token, out us))
                {
                    hrm.msg = string.Format("身份识别错误，请重新登录！");
                    return Json(hrm);
                }
                passedModel.PassedType = "FISDELIVER";
                // Forces PassedType to "FISDELIVER", so the same data-layer call acts on the
                // delivery pass.
                bool result = ContainerDALHelper.PassedContainer(us, passedModel);
                if (result)
                {
                    hrm.code = HttpResponseCode.Success;
                    hrm.msg = "操作成功！";
                }

                else
                {
                    hrm.msg = "派送通过/反通过失败，请联系管理员！";
                }
            }
            catch (Exception ex)
            {
                hrm.msg = string.Format("派送通过/反通过失败：{0}！", ex.Message);
                CommonController.WriteErroLog(us, ErrorLogType.ModifyContainer, "", false, CommonFunctionHelper.GetExceptionMessage(ex));
            }
            return Json(hrm);


        }


        /// <summary>
        /// 修改柜子费用信息
        /// </summary>
        /// <param name="containerCostCollection"></param>
        /// <returns></returns>
        [HttpPost]
        public IHttpActionResult UpdateContainerCost(ContainerCostCollectionModel containerCostCollection)
        {
            HttpResponseModel hrm = new HttpResponseModel();
            hrm.code = HttpResponseCode.Fail;
            UserSession us = new UserSession();
            try
            {
                if (!CommonFunctionHelper.ValidSession(containerCostCollection.Token, out us))
                {
                    hrm.msg = string.Format("身份识别错误，请重新登录！");
                    return Json(hrm);
                }
                // The whole cost collection is updated in one data-layer call. Failures are logged
                // under a fixed batch-cost label.
                bool result = ContainerDALHelper.UpdateContainerCost(us, containerCostCollection);
                if (result)
                {
                    hrm.code = HttpResponseCode.Success;
                    hrm.msg = "批量修改柜子费用信息成功！";
                }

            }
            catch (Exception ex)
            {
                hrm.msg = string.Format("批量修改柜子费用信息失败：{0}！", ex.Message);
                CommonController.WriteErroLog(us, ErrorLogType.ModifyContainer, "批量修改柜子费用", false, CommonFunctionHelper.GetExceptionMessage(ex));
            }
            return Json(hrm);
        }




        /// <summary>
        /// 运单装柜
        /// </summary>
        /// <param name="containerModel"></param>
        /// <returns></returns>
        [HttpPost]
        public IHttpActionResult RelationContainerWaybill(ContainerModel containerModel)
        {
            HttpResponseModel hrm = new HttpResponseModel();
            hrm.code = HttpResponseCode.Fail;
            UserSession us = new UserSession();
            try
            {
                if (!CommonFunctionHelper.ValidSession(containerModel.Token, out us))
                {
                    hrm.msg = string.Format("身份识别错误，请重新登录！");
                    return Json(hrm);
                }
                // The creator id and company are stamped before the waybills are linked to the
                // container. Failures here are not written to the error log.
                containerModel.CreaterId = us.UserId;
                us.LoginCompany = CommonCache.GetCompanyName(this.ControllerContext.Request.RequestUri.ToString().ToLower());
                bool result = ContainerDALHelper.RelationContainerWaybill(containerModel, us);
                if (result)
                {
                    hrm.code = HttpResponseCode.Success;
                    hrm.msg = "运单装柜成功！";
                }


            }
            catch (Exception ex)
            {
                hrm.msg = string.Format("运单装柜失败：{0}！", ex.Message);
            }
            return Json(hrm);


        }


        /// <summary>
        /// 复制运单体积信息到确认体积
        /// </summary>
        /// <param name="containerModel"></param>
        /// <returns></returns>
        [HttpPost]
        public IHttpActionResult CopyWayBillVolumeToContainer(ContainerModel containerModel)
        {
            HttpResponseModel hrm = new HttpResponseModel();
            hrm.code = HttpResponseCode.Fail;
            UserSession us = new UserSession();
            try
            {
                if (!CommonFunctionHelper.ValidSession(containerModel.Token, out us))
                {
                    hrm.msg = string.Format("身份识别错误，请重新登录！");
                    return Json(hrm);
                }


                // Copies the waybills' volume into the container's confirmed volume through the
                // data layer, using the session user.
                bool result = ContainerDALHelper.CopyWayBillVolumeToContainer(us, containerModel);
                if (result)
                {
                    hrm.code = HttpResponseCode.Success;
                    hrm.msg = "复制运单体积信息到确认体积成功";
                }


            }
            catch (Exception ex)
            {
                hrm.msg = string.Format("复制运单体积信息到确认体积失败：{0}！", ex.Message);
                CommonController.WriteErroLog(us, ErrorLogType.ModifyWayBill, "", false, CommonFunctionHelper.GetExceptionMessage(ex));
            }
            return Json(hrm);
        }



        /// <summary>
        /// 复制运单体积信息到柜子体积
        /// </summary>
        /// <param name="containerModel"></param>
        /// <returns></returns>
        [HttpPost]
        public IHttpActionResult CopyWayBillVolumeToContainerVolume(ContainerModel containerModel)
        {
            HttpResponseModel hrm = new HttpResponseModel();
            hrm.code = HttpResponseCode.Fail;
            UserSession us = new UserSession();
            try
            {
                if (!CommonFunctionHelper.ValidSession(containerModel.Token, out us))
                {
                    hrm.msg = string.Format("身份识别错误，请重新登录！");
                    return Json(hrm);
                }


                // A separate data-layer method from CopyWayBillVolumeToContainer, although both
                // report the same success and failure texts.
                bool result = ContainerDALHelper.CopyWayBillVolumeToContainerVolume(us, containerModel);
                if (result)
                {
                    hrm.code = HttpResponseCode.Success;
                    hrm.msg = "复制运单体积信息到确认体积成功";
                }


            }
            catch (Exception ex)
            {
                hrm.msg = string.Format("复制运单体积信息到确认体积失败：{0}！", ex.Message);
                CommonController.WriteErroLog(us, ErrorLogType.ModifyWayBill, "", false, CommonFunctionHelper.GetExceptionMessage(ex));
            }
            return Json(hrm);
        }
        /// <summary>
        /// 导出运单信息
        /// </summary>
        /// <param name="containerModel"></param>
        /// <returns></returns>
        [HttpPost]
        public IHttpActionResult ExportWaybillData(ContainerModel containerModel)
        {
            HttpResponseModel hrm = new HttpResponseModel();
            hrm.code = HttpResponseCode.Fail;
            UserSession us = new UserSession();
            try
            {
                if (!CommonFunctionHelper.ValidSession(containerModel.Token, out us))
                {
                    hrm.msg = string.Format("身份识别错误，请重新登录！");
                    return Json(hrm);
                }
                // This export primes the company with initCurrentLoginCompany but does not set
                // us.LoginCompany, unlike the query actions.
                CommonCache.initCurrentLoginCompany(ControllerContext.Request.RequestUri);

                string fileName = ContainerDALHelper.ExportWaybillData(us, containerModel);
                if (!string.IsNullOrWhiteSpace(fileName))
                {
                    hrm.code = HttpResponseCode.Success;
                    hrm.msg = fileName;

                }
            }
            catch (Exception ex)
            {
                hrm.msg = string.Format("{0}！", ex.Message);
                CommonController.WriteErroLog(us, ErrorLogType.ModifyContainer, "", false, CommonFunctionHelper.GetExceptionMessage(ex));
            }
            return Json(hrm);
        }
        #endregion

        #region 柜子费用管理
        /// <summary>
        /// 添加柜子费用明细
        /// </summary>
        /// <param name="containerExpense"></param>
        /// <returns></returns>
        [HttpPost]
        public IHttpActionResult AddContainerExpense(ContainerExpenseModel containerExpense)
        {
            HttpResponseModel hrm = new HttpResponseModel();
            hrm.code = HttpResponseCode.Fail;
            UserSession us = new UserSession();
            try
            {
                // Either session type may add an expense line. The data layer receives only the
                // expense model, not the session.
                if (!CommonFunctionHelper.ValidSession(containerExpense.Token, out us)&& !CommonFunctionHelper.ExternalValidSession(containerExpense.Token, out us))
                {
                    hrm.msg = string.Format("身份识别错误，请重新登录！");
                    return Json(hrm);
                }
                bool result = ContainerDALHelper.AddContainerExpense(containerExpense);
                if (result)
                {
                    hrm.code = HttpResponseCode.Success;
                    hrm.msg = "柜子费用明细添加成功";
                }

            }
            catch (Exception ex)
            {
                hrm.msg = string.Format("柜子费用明细添加失败：{0}！", ex.Message);
                CommonController.WriteErroLog(us, ErrorLogType.AddContainer, "", false, CommonFunctionHelper.GetExceptionMessage(ex));
            }
            return Json(hrm);
        }



        /// <summary>
        /// 修改柜子费用明细
        /// </summary>
        /// <param name="containerExpense"></param>
        /// <returns></returns>
        [HttpPost]
        public IHttpActionResult ModifyContainerExpense(ContainerExpenseModel containerExpense)
        {
            HttpResponseModel hrm = new HttpResponseModel();
            hrm.code = HttpResponseCode.Fail;
            UserSession us = new UserSession();
            try
            {
                if (!CommonFunctionHelper.ValidSession(containerExpense.Token, out us) && !CommonFunctionHelper.ExternalValidSession(containerExpense.Token, out us))
                {
                    hrm.msg = string.Format("身份识别错误，请重新登录！");
                    return Json(hrm);
                }
                // Same dual session check as the add action. The expense model alone goes to the
                // data layer.
                bool result = ContainerDALHelper.ModifyContainerExpense(containerExpense);
                if (result)
                {
                    hrm.code = HttpResponseCode.Success;
                    hrm.msg = "修改柜子费用明细成功";
                }

            }
            catch (Exception ex)
            {
                hrm.msg = string.Format("修改柜子费用明细失败：{0}！", ex.Message);
                CommonController.WriteErroLog(us, ErrorLogType.ModifyContainer, "", false, CommonFunctionHelper.GetExceptionMessage(ex));
            }
            return Json(hrm);
        }


        /// <summary>
        /// 删除柜子费用
        /// </summary>
        /// <param name="containerExpense"></param>
        /// <returns></returns>
        [HttpPost]
        public IHttpActionResult DeleteContainerExpense(ContainerExpenseModel containerExpense)
        {
            HttpResponseModel hrm = new HttpResponseModel();
            hrm.code = HttpResponseCode.Fail;
            UserSession us = new UserSession();

            try
            {
                // Deleting an expense accepts only the internal session, and the session is passed
                // to the data layer.
                if (!CommonFunctionHelper.ValidSession(containerExpense.Token, out us))
                {
                    hrm.msg = string.Format("身份识别错误，请重新登录！");
                    return Json(hrm);
                }

                bool result = ContainerDALHelper.DeleteContainerExpense(us, containerExpense);
                if (result)
                {
                    hrm.code = HttpResponseCode.Success;
                    hrm.msg = "删除柜子费用成功！";
                }
            }
            catch (Exception ex)
            {
                hrm.msg = string.Format("删除柜子费用失败：{0}！", ex.Message);
                CommonController.WriteErroLog(us, ErrorLogType.ModifyContainer, "", false, CommonFunctionHelper.GetExceptionMessage(ex));
            }

            return Json(hrm);
        }
        #endregion

        #region 装柜扫描相关接口
        /// <summary>
        /// 导出装柜地址点清单
        /// </summary>
        /// <param name="containerModel"></param>
        /// <returns></returns>
        [HttpPost]
        public IHttpActionResult ExportLoadingPosition(ContainerModel containerModel)
        {
            HttpResponseModel hrm = new HttpResponseModel();
            hrm.code = HttpResponseCode.Fail;
            UserSession us = new UserSession();
            try
            {
                if (!CommonFunctionHelper.ValidSession(containerModel.Token, out us))
                {
                    hrm.msg = string.Format("身份识别错误，请重新登录！");
                    return Json(hrm);
                }
                CommonCache.initCurrentLoginCompany(ControllerContext.Request.RequestUri);

                // The loading position list is exported for the container, and its path is
                // returned in msg.
                string fileName = ContainerDALHelper.ExportLoadingPosition(us, containerModel);
                if (!string.IsNullOrWhiteSpace(fileName))
                {
                    hrm.code = HttpResponseCode.Success;
                    hrm.msg = fileName;

                }
            }
            catch (Exception ex)
            {
                hrm.msg = string.Format("{0}！", ex.Message);
                CommonController.WriteErroLog(us, ErrorLogType.ModifyContainer, "", false, CommonFunctionHelper.GetExceptionMessage(ex));
            }
            return Json(hrm);
        }

        /// <summary>
        /// 导出派送交接单
        /// </summary>
        /// <param name="containerModel"></param>
        /// <returns></returns>
        [HttpPost]
        public IHttpActionResult ExportDeliveryForm(ContainerModel containerModel)
        {
            HttpResponseModel hrm = new HttpResponseModel();
            hrm.code = HttpResponseCode.Fail;
            UserSession us = new UserSession();
            try
            {
                if (!CommonFunctionHelper.ValidSession(containerModel.Token, out us))
                {
                    hrm.msg = string.Format("身份识别错误，请重新登录！");
                    return Json(hrm);
                }
                CommonCache.initCurrentLoginCompany(ControllerContext.Request.RequestUri);

                // The delivery form is exported through the same path-in-msg pattern.
                string fileName = ContainerDALHelper.ExportDeliveryForm(us, containerModel);
                if (!string.IsNullOrWhiteSpace(fileName))
                {
                    hrm.code = HttpResponseCode.Success;
                    hrm.msg = fileName;

                }
            }
            catch (Exception ex)
            {
                hrm.msg = string.Format("{0}！", ex.Message);
                CommonController.WriteErroLog(us, ErrorLogType.ModifyContainer, "", false, CommonFunctionHelper.GetExceptionMessage(ex));
            }
            return Json(hrm);
        }

        /// <summary>
        /// 导出派送卸车单
        /// </summary>
        /// <param name="containerModel"></param>
        /// <returns></returns>
        [HttpPost]
        public IHttpActionResult ExportReceiptForm(ContainerModel containerModel)
        {
            HttpResponseModel hrm = new HttpResponseModel();
            hrm.code = HttpResponseCode.Fail;
            UserSession us = new UserSession();
            try
            {
                if (!CommonFunctionHelper.ValidSession(containerModel.Token, out us))
                {
                    hrm.msg = string.Format("身份识别错误，请重新登录！");
                    return Json(hrm);
                }
                CommonCache.initCurrentLoginCompany(ControllerContext.Request.RequestUri);

                // The receipt form is exported through the same path-in-msg pattern.
                string fileName = ContainerDALHelper.ExportReceiptForm(us, containerModel);
                if (!string.IsNullOrWhiteSpace(fileName))
                {
                    hrm.code = HttpResponseCode.Success;
                    hrm.msg = fileName;

                }
            }
            catch (Exception ex)
            {
                hrm.msg = string.Format("{0}！", ex.Message);
                CommonController.WriteErroLog(us, ErrorLogType.ModifyContainer, "", false, CommonFunctionHelper.GetExceptionMessage(ex));
            }
            return Json(hrm);
        }



        /// <summary>
        /// 待装柜 查询待装运单（标签维度）
        /// </summary>
        /// <param name="v_WayBillModel"></param>
        /// <returns></returns>
        [HttpPost]
        public IHttpActionResult QueryWaitShipWayBillVolume(V_WayBillModel v_WayBillModel)
        {
            HttpResponseModel hrm = new HttpResponseModel();
            hrm.code = HttpResponseCode.Fail;
            UserSession us = new UserSession();
            try
            {
                if (!CommonFunctionHelper.ValidSession(v_WayBillModel.Token, out us))
                {
                    hrm.msg = string.Format("身份识别错误，请重新登录！");
                    return Json(hrm);
                }
               

                // Unlike QueryWaitShipWayBill, the sales check here reads PostName from the
                // session directly instead of loading the staff record.
                if (CommonFunctionHelper.ValidSession(v_WayBillModel.Token, out us))
                {
                    if (us.PostName == "销售员")
                    {
                        v_WayBillModel.SalerId = us.UserId;
                    }
                }

                us.LoginCompany = CommonCache.GetCompanyName(this.ControllerContext.Request.RequestUri.ToString().ToLower());
                // The volume-level query receives the possibly narrowed filter. It is then paged
                // the same way as the other lists.
                var waitShipWayBill = ContainerDALHelper.QueryWaitShipWayBillVolume(v_WayBillModel,us);
                //分页查询
                if (v_WayBillModel.page > 0 && v_WayBillModel.limit > 0)
                {
                    hrm.count = waitShipWayBill.Count;
                    waitShipWayBill = waitShipWayBill.Skip((v_WayBillModel.page - 1) * v_WayBillModel.limit).Take(v_WayBillModel.limit).ToList();
                }
                hrm.code = HttpResponseCode.Success;
                hrm.data = waitShipWayBill;
            }
            catch (Exception ex)
            {
                hrm.msg = string.Format("查询运单信息失败：{0}！", ex.Message);
                CommonController.WriteErroLog(us, ErrorLogType.QueryWayBill, "", false, CommonFunctionHelper.GetExceptionMessage(ex));
            }
            return Json(hrm);

        }

        /// <summary>
        /// 待装柜 查询-新（标签维度）
        /// </summary>
        /// <param name="batchSearchById"></param>
        /// <returns></returns>
        [HttpPost]
        public IHttpActionResult QueryWaitLoadingWayBillVolume(BatchSearchById batchSearchById)
        {
            HttpResponseModel hrm = new HttpResponseModel();
            hrm.code = HttpResponseCode.Fail;
            UserSession us = new UserSession();
            try
            {
                if (!CommonFunctionHelper.ValidSession(batchSearchById.Token, out us))
                {
                    hrm.msg = string.Format("身份识别错误，请重新登录！");
                    return Json(hrm);
                }
                // Id and VolumeId are each split on commas and passed as two lists. A null in
                // either one throws before the query runs.
                List<V_WayBillModel> wayBillModels = ContainerDALHelper.QueryWaitLoadingWayBillVolume(batchSearchById.Id.Split(',').ToList(),batchSearchById.VolumeId.Split(',').ToList());

                hrm.code = HttpResponseCode.Success;
                hrm.data = wayBillModels;
            }
            catch (Exception ex)
            {
                hrm.msg = string.Format("查询预装柜运单信息失败：{0}！", ex.Message);
                CommonController.WriteErroLog(us, ErrorLogType.QueryWayBill, "", false, CommonFunctionHelper.GetExceptionMessage(ex));
            }
            return Json(hrm);

        }

        /// <summary>
        /// 检查装柜信息
        /// </summary>
        /// <param name="containerLoadingModel"></param>
        /// <returns></returns>
        [HttpPost]
        public IHttpActionResult CheckContainerLoadingInfo(ContainerLoadingModel containerLoadingModel)
        {
            HttpResponseModel hrm = new HttpResponseModel();
            hrm.code = HttpResponseCode.Fail;
            UserSession us = new UserSession();
            try
            {
                if (!CommonFunctionHelper.ValidSession(containerLoadingModel.Token, out us))
                {
                    hrm.msg = string.Format("身份识别错误，请重新登录！");
                    return Json(hrm);
                }
                // The check result is returned as data with Success. The data layer decides what
                // counts as a problem.
                var result = ContainerDALHelper.CheckContainerLoadingInfo(containerLoadingModel);
                hrm.code = HttpResponseCode.Success;
                hrm.data = result;
            }
            catch (Exception ex)
            {
                hrm.msg = string.Format("检查装柜信息结果：{0}！", ex.Message);
                CommonController.WriteErroLog(us, ErrorLogType.QueryWayBill, "", false, CommonFunctionHelper.GetExceptionMessage(ex));
            }
            return Json(hrm);

        }


        /// <summary>
        /// 装柜扫描逻辑
        /// </summary>
        /// <param name="containerLoadingModel"></param>
        /// <returns></returns>
        [HttpPost]
        public IHttpActionResult ContainerLoadingScan(ContainerLoadingModel containerLoadingModel)
        {
            HttpResponseModel hrm = new HttpResponseModel();
            hrm.code = HttpResponseCode.Fail;
            UserSession us = new UserSession();
            // The operation label is computed before the try so that both the success and failure
            // messages can use it. Only IsLoading "2" is labelled as unloading, and any other
            // value reads as loading.
            string op = containerLoadingModel.IsLoading == "2" ? "柜子卸车" : "柜子装车";
            try
            {
                if (!CommonFunctionHelper.ValidSession(containerLoadingModel.Token, out us))
                {
                    hrm.msg = string.Format("身份识别错误，请重新登录！");
                    return Json(hrm);
                }

                us.LoginCompany = CommonCache.GetCompanyName(this.ControllerContext.Request.RequestUri.ToString().ToLower());

                // The scan goes to the data layer with the loading model only.
                bool result = ContainerDALHelper.ContainerLoadingScan(containerLoadingModel);
                if (result)
                {
                    hrm.code = HttpResponseCode.Success;
                    hrm.msg = op + "扫描成功！";
                }

            }
            catch (Exception ex)
            {
                hrm.msg = string.Format(op + "扫描失败：{0}！", ex.Message);
                CommonController.WriteErroLog(us, ErrorLogType.ModifyWayBill, "", false, CommonFunctionHelper.GetExceptionMessage(ex));
            }
            return Json(hrm);


        }

        /// <summary>
        /// 柜子一键卸车
        /// </summary>
        /// <param name="containerLoadingModel"></param>
        /// <returns></returns>
        [HttpPost]
        public IHttpActionResult ContainerOneClickUnloading(ContainerLoadingModel containerLoadingModel)
        {
            HttpResponseModel hrm = new HttpResponseModel();
            hrm.code = HttpResponseCode.Fail;
            UserSession us = new UserSession();
            try
            {
                if (!CommonFunctionHelper.ValidSession(containerLoadingModel.Token, out us))
                {
                    hrm.msg = string.Format("身份识别错误，请重新登录！");
                    return Json(hrm);
                }

                us.LoginCompany = CommonCache.GetCompanyName(this.ControllerContext.Request.RequestUri.ToString().ToLower());

                // One-click unloading passes the session, including the company name set above.
                bool result = ContainerDALHelper.ContainerOneClickUnloading(containerLoadingModel,us);
                if (result)
                {
                    hrm.code = HttpResponseCode.Success;
                    hrm.msg = "柜子一键卸车成功！";
                }

            }
            catch (Exception ex)
            {
                hrm.msg = string.Format("柜子一键卸车失败：{0}！", ex.Message);
                CommonController.WriteErroLog(us, ErrorLogType.ModifyWayBill, "", false, CommonFunctionHelper.GetExceptionMessage(ex));
            }
            return Json(hrm);


        }
        #endregion

        #region 柜子入库和出库管理

        /// <summary>
        /// 待入库柜子查询
        /// </summary>
        /// <param name="containerStorage"></param>
        /// <returns></returns>
        [HttpPost]
        public IHttpActionResult QueryContainerStorage(ContainerStorageModel containerStorage)
        {
            HttpResponseModel hrm = new HttpResponseModel();
            hrm.code = HttpResponseCode.Fail;
            UserSession us = new UserSession();
            try
            {
                if (!CommonFunctionHelper.ValidSession(containerStorage.Token, out us))
                {
                    hrm.msg = string.Format("身份识别错误，请重新登录！");
                    return Json(hrm);
                }
                CommonCache.initCurrentLoginCompany(ControllerContext.Request.RequestUri);
                us.LoginCompany = CommonCache.GetCompanyName(this.ControllerContext.Request.RequestUri.ToString().ToLower());
                var detail = ContainerDALHelper.QueryContainerStorage(containerStorage, us);
                // Storage queries are paged in memory in the same way as the container list.
                if (containerStorage.page > 0 && containerStorage.limit > 0)
                {
                    hrm.count = detail.Count;
                    detail = detail.Skip((containerStorage.page - 1) * containerStorage.limit).Take(containerStorage.limit).ToList();
                }

                hrm.code = HttpResponseCode.Success;
                hrm.data = detail;
            }
            catch (Exception ex)
            {
                hrm.msg = string.Format("查询待入库柜子信息：{0}！", ex.Message);
                CommonController.WriteErroLog(us, ErrorLogType.QueryContainer, "", false, CommonFunctionHelper.GetExceptionMessage(ex));
            }
            return Json(hrm);

        }


        /// <summary>
        /// 柜子入库
        /// </summary>
        /// <param name="containerModel"></param>
        /// <returns></returns>
        [HttpPost]
        public IHttpActionResult ContainerStorage(ContainerModel containerModel)
        {
            HttpResponseModel hrm = new HttpResponseModel();
            hrm.code = HttpResponseCode.Fail;
            UserSession us = new UserSession();

            try
            {
                if (!CommonFunctionHelper.ValidSession(containerModel.Token, out us))
                {
                    hrm.msg = string.Format("身份识别错误，请重新登录！");
                    return Json(hrm);
                }
                // The creator id is stamped on the model, and the model alone is passed to the
                // storage call.
                containerModel.CreaterId = us.UserId;
                us.LoginCompany = CommonCache.GetCompanyName(this.ControllerContext.Request.RequestUri.ToString().ToLower());
                bool result = ContainerDALHelper.ContainerStorage(containerModel);
                if (result)
                {
                    hrm.code = HttpResponseCode.Success;
                    hrm.msg = "柜子入库成功！";
                }
            }
            catch (Exception ex)
            {
                hrm.msg = string.Format("柜子入库失败：{0}！", ex.Message);
                CommonController.WriteErroLog(us, ErrorLogType.ModifyWayBill, "", false, CommonFunctionHelper.GetExceptionMessage(ex));
            }

            return Json(hrm);

        }

        /// <summary>
        /// 柜子卸柜-卸柜查询
        /// </summary>
        /// <param name="cabinetWaybillModel"></param>
        /// <returns></returns>
        [HttpPost]
        public IHttpActionResult QueryContainerUnLoadingInfo(CabinetWaybillModel cabinetWaybillModel)
        {
            HttpResponseModel hrm = new HttpResponseModel();
            hrm.code = HttpResponseCode.Fail;
            UserSession us = new UserSession();
            try
            {
                if (!CommonFunctionHelper.ValidSession(cabinetWaybillModel.Token, out us))
                {
                    hrm.msg = string.Format("身份识别错误，请重新登录！");
                    return Json(hrm);
                }
                CommonCache.initCurrentLoginCompany(ControllerContext.Request.RequestUri);
                us.LoginCompany = CommonCache.GetCompanyName(this.ControllerContext.Request.RequestUri.ToString().ToLower());
                var containerList = ContainerDALHelper.QueryContainerUnLoadingInfo(cabinetWaybillModel,us);
                // The unloading query results are paged after loading, with count holding the
                // unpaged total.
                if (cabinetWaybillModel.page > 0 && cabinetWaybillModel.limit > 0)
                {
                    hrm.count = containerList.Count;
                    containerList = containerList.Skip((cabinetWaybillModel.page - 1) * cabinetWaybillModel.limit).Take(cabinetWaybillModel.limit).ToList();
                }
                hrm.code = HttpResponseCode.Success;
                hrm.data = containerList;
            }
            catch (Exception ex)
            {
                hrm.msg = string.Format("查询待卸柜运单信息：{0}！", ex.Message);
                CommonController.WriteErroLog(us, ErrorLogType.QueryContainer, "", false, CommonFunctionHelper.GetExceptionMessage(ex));
            }
            return Json(hrm);

        }

        /// <summary>
        /// 柜子卸柜-卸柜
        /// </summary>
        /// <param name="cabinetWaybillModel"></param>
        /// <returns></returns>
        [HttpPost]
        public IHttpActionResult ContainerUnLoading(CabinetWaybillModel cabinetWaybillModel)
        {
            HttpResponseModel hrm = new HttpResponseModel();
            hrm.code = HttpResponseCode.Fail;
            UserSession us = new UserSession();

            try
            {
                if (!CommonFunctionHelper.ValidSession(cabinetWaybillModel.Token, out us))
                {
                    hrm.msg = string.Format("身份识别错误，请重新登录！");
                    return Json(hrm);
                }

                bool result = ContainerDALHelper.ContainerUnLoading(cabinetWaybillModel, us);
                if (result)
                {
                    hrm.code = HttpResponseCode.Success;
                    // On success this action puts its text in data rather than msg, unlike the
                    // other actions.
                    hrm.data = "卸柜成功";
                }
            }
            catch (Exception ex)
            {
                hrm.msg = string.Format("卸柜失败：{0}！", ex.Message);
                CommonController.WriteErroLog(us, ErrorLogType.QueryWayBill, "", false, CommonFunctionHelper.GetExceptionMessage(ex));
            }

            return Json(hrm);
        }

        /// <summary>
        /// 柜子运单进仓
        /// </summary>
        /// <param name="onShelfModel"></param>
        /// <returns></returns>
        [HttpPost]
        public IHttpActionResult ContainerWaybillWarehousing(OnShelfModel onShelfModel)
        {
            HttpResponseModel hrm = new HttpResponseModel();
            hrm.code = HttpResponseCode.Fail;
            UserSession us = new UserSession();

            try
            {
                if (!CommonFunctionHelper.ValidSession(onShelfModel.Token, out us))
                {
                    hrm.msg = string.Format("身份识别错误，请重新登录！");
                    return Json(hrm);
                }
                // Warehousing the container's waybills depends on the bool from the data layer.
                // False leaves Fail with an empty message.
                var result = ContainerDALHelper.ContainerWaybillWarehousing(us, onShelfModel);

                if (result)
                {
                    hrm.code = HttpResponseCode.Success;
                    hrm.msg = "进仓成功";
                }



            }
            catch (Exception ex)
            {
                hrm.msg = string.Format("进仓失败,错误：{0}", ex.Message);
                CommonController.WriteErroLog(us, ErrorLogType.ModifyExpress, "", false, CommonFunctionHelper.GetExceptionMessage(ex));
            }
            return Json(hrm);
        }
        /// <summary>
        /// 柜子运单出仓
        /// </summary>
        /// <param name="cabinetWaybillModel"></param>
        /// <returns></returns>
        [HttpPost]
        public IHttpActionResult ContainerWaybillOutOfWarehouse(CabinetWaybillModel cabinetWaybillModel)
        {
            HttpResponseModel hrm = new HttpResponseModel();
            hrm.code = HttpResponseCode.Fail;
            UserSession us = new UserSession();

            try
            {
                if (!CommonFunctionHelper.ValidSession(cabinetWaybillModel.Token, out us))
                {
                    hrm.msg = string.Format("身份识别错误，请重新登录！");
                    return Json(hrm);
                }
                // The out-of-warehouse step follows the same bool-to-Success pattern.
                var result = ContainerDALHelper.ContainerWaybillOutOfWarehouse(us, cabinetWaybillModel);

                if (result)
                {
                    hrm.code = HttpResponseCode.Success;
                    hrm.msg = "出仓成功";
                }



            }
            catch (Exception ex)
            {
                hrm.msg = string.Format("出仓失败,错误：{0}", ex.Message);
                CommonController.WriteErroLog(us, ErrorLogType.ModifyExpress, "", false, CommonFunctionHelper.GetExceptionMessage(ex));
            }
            return Json(hrm);
        }

        /// <summary>
        /// 柜子运单签收
        /// </summary>
        /// <param name="waybillPhotoModel"></param>
        /// <returns></returns>
        [HttpPost]
        public IHttpActionResult ContainerWaybillSignFor(WaybillPhotoModel waybillPhotoModel)
        {
            HttpResponseModel hrm = new HttpResponseModel();
            hrm.code = HttpResponseCode.Fail;
            UserSession us = new UserSession();

            try
            {
                if (!CommonFunctionHelper.ValidSession(waybillPhotoModel.Token, out us))
                {
                    hrm.msg = string.Format("身份识别错误，请重新登录！");
                    return Json(hrm);
                }
                // Sign-off takes the photo model and the session, and reports success only on
                // true.
                var result = ContainerDALHelper.ContainerWaybillSignFor(us, waybillPhotoModel);

                if (result)
                {
                    hrm.code = HttpResponseCode.Success;
                    hrm.msg = "签收成功";
                }



            }
            catch (Exception ex)
            {
                hrm.msg = string.Format("签收失败,错误：{0}", ex.Message);
                CommonController.WriteErroLog(us, ErrorLogType.ModifyExpress, "", false, CommonFunctionHelper.GetExceptionMessage(ex));
            }
            return Json(hrm);
        }



        /// <summary>
        /// 出仓返回到已进仓
        /// </summary>
        /// <param name="batchOperateById"></param>
        /// <returns></returns>
        [HttpPost]

        public IHttpActionResult ReturnInStock(BatchOperateById batchOperateById)
        {
            HttpResponseModel hrm = new HttpResponseModel();
            hrm.code = HttpResponseCode.Fail;
            UserSession us = new UserSession();
            try
            {
                if (!CommonFunctionHelper.ValidSession(batchOperateById.Token, out us))
                {
                    hrm.msg = string.Format("身份识别错误，请重新登录！");
                    return Json(hrm);
                }

                us.LoginCompany = CommonCache.GetCompanyName(this.ControllerContext.Request.RequestUri.ToString().ToLower());

                // The data layer decides which out-of-warehouse records go back to in-stock.
                // Failures here are only reported in msg and are not logged.
                bool result = ContainerDALHelper.ReturnInStock(batchOperateById, us);
                if (result)
                {
                    hrm.code = HttpResponseCode.Success;
                    hrm.msg = "返回到已进仓成功！";
                }

            }
            catch (Exception ex)
            {
                hrm.msg = string.Format("返回到已进仓失败：{0}！", ex.Message);
            }
            return Json(hrm);
        }
        #endregion



        /// <summary>
        /// 柜子信息导入
        /// </summary>
        /// <param name="importFilePath"></param>
        /// <returns></returns>
        [HttpPost]

        public IHttpActionResult ImportContainerInfo(ImportFilePath importFilePath)
        {
            HttpResponseModel hrm = new HttpResponseModel();
            hrm.code = HttpResponseCode.Fail;
            UserSession us = new UserSession();
            try
            {
                if (!CommonFunctionHelper.ValidSession(importFilePath.Token, out us))
                {
                    hrm.msg = string.Format("身份识别错误，请重新登录！");
                    return Json(hrm);
                }

                // Importing containers passes the session with the file path. A false result
                // leaves the response Fail.
                bool result = ContainerDALHelper.ImportContainerInfo(importFilePath, us);
                if (result)
                {
                    hrm.code = HttpResponseCode.Success;
                    hrm.msg = "导入柜子成功！";
                }

            }
            catch (Exception ex)
            {
                hrm.msg = string.Format("导入柜子失败：{0}！", ex.Message);
            }
            return Json(hrm);
        }


        /// <summary>
        /// 柜子装柜信息导入
        /// </summary>
        /// <param name="importFilePath"></param>
        /// <returns></returns>
        [HttpPost]
        public IHttpActionResult ImportLoadingContainerInfo(ImportFilePath importFilePath)
        {
            HttpResponseModel hrm = new HttpResponseModel();
            hrm.code = HttpResponseCode.Fail;
            UserSession us = new UserSession();
            try
            {
                if (!CommonFunctionHelper.ValidSession(importFilePath.Token, out us))
                {
                    hrm.msg = string.Format("身份识别错误，请重新登录！");
                    return Json(hrm);
                }

                // The loading-info import follows the same pattern as ImportContainerInfo.
                bool result = ContainerDALHelper.ImportLoadingContainerInfo(importFilePath, us);
                if (result)
                {
                    hrm.code = HttpResponseCode.Success;
                    hrm.msg = "导入柜子装柜信息成功！";
                }

            }
            catch (Exception ex)
            {
                hrm.msg = string.Format("导入柜子装柜信息失败：{0}！", ex.Message);
            }
            return Json(hrm);
        }

        /// <summary>
        /// 柜子拍照
        /// </summary>
        /// <param name="cabinetPhotoModel"></param>
        /// <returns></returns>
        [HttpPost]
        public IHttpActionResult CabinetPhotograph(CabinetPhotoModel cabinetPhotoModel)
        {
            HttpResponseModel hrm = new HttpResponseModel();
            hrm.code = HttpResponseCode.Fail;
            UserSession us = new UserSession();
            try
            {
                if (!CommonFunctionHelper.ValidSession(cabinetPhotoModel.Token, out us))
                {
                    hrm.msg = string.Format("身份识别错误，请重新登录！");
                    return Json(hrm);
                }
                // The photo record is saved through the data layer with the session user.
                bool result = ContainerDALHelper.CabinetPhotograph(us, cabinetPhotoModel);
                if (result)
                {
                    hrm.code = HttpResponseCode.Success;
                    hrm.msg = "拍照成功！";
                }

            }
            catch (Exception ex)
            {
                hrm.msg = string.Format("拍照失败：{0}！", ex.Message);
                CommonController.WriteErroLog(us, ErrorLogType.ModifyWayBill, "", false, CommonFunctionHelper.GetExceptionMessage(ex));
            }
            return Json(hrm);
        }

        /// <summary>
        /// 查询柜子照片
        /// </summary>
        /// <param name="cabinetPhotoModel"></param>
        /// <returns></returns>
        [HttpPost]
        public IHttpActionResult QueryCabinetPhoto(CabinetPhotoModel cabinetPhotoModel)
        {
            HttpResponseModel hrm = new HttpResponseModel();
            hrm.code = HttpResponseCode.Fail;
            UserSession us = new UserSession();
            try
            {
                // Photos can be read with either session type, and the list is returned as data.
                if (!CommonFunctionHelper.ValidSession(cabinetPhotoModel.Token, out us) && !CommonFunctionHelper.ExternalValidSession(cabinetPhotoModel.Token, out us))
                {
                    hrm.msg = string.Format("身份识别错误，请重新登录！");
                    return Json(hrm);
                }
                List<CabinetPhotoModel> cabinetPhotoModels = ContainerDALHelper.QueryCabinetPhoto(cabinetPhotoModel);
                hrm.code = HttpResponseCode.Success;
                hrm.data = cabinetPhotoModels;
            }
            catch (Exception ex)
            {
                hrm.msg = string.Format("{0}！", ex.Message);
            }
            return Json(hrm);
        }






        /// <summary>
        /// Uploads the first posted file to object storage and returns its object name and public
        /// URL. The file is saved locally first, uploaded through OSSHelper, and then removed from
        /// disk. This action returns anonymous objects instead of HttpResponseModel.
        /// </summary>
        [HttpPost]
        public IHttpActionResult UpLoadContainerFile()
        {
            if (HttpContext.Current.Request.Files.Count > 0)
            {
                try
                {
                    // Only the first file is handled, and any further files in the request are
                    // ignored.
                    HttpPostedFile postedFile = HttpContext.Current.Request.Files[0];
                    string FileName = "";

                    // The optional FileName form field becomes a trimmed prefix for the stored
                    // object name.
                    if (!string.IsNullOrWhiteSpace(HttpContext.Current.Request.Form.Get("FileName"))) FileName = HttpContext.Current.Request.Form.Get("FileName").Trim();

                    string FileNewName = "";


                    // The local staging folder ~/Image/ is created on first use.
                    string savePath = HttpContext.Current.Server.MapPath("~/Image/");
                    if (!System.IO.Directory.Exists(savePath))
                    {
                        System.IO.Directory.CreateDirectory(savePath);
                    }
                    // Special characters are stripped from the prefix only. The local save path
                    // and the suffix still use the client's file name.
                    FileName = ExcelHeper.RemoveSpecialCharacter(FileName);
                    // Path.GetFileName drops any directory part of the client name, so
                    // "C:\\docs\\a.jpg" is saved as "a.jpg" in the staging folder.
                    savePath += System.IO.Path.GetFileName(postedFile.FileName);
                    postedFile.SaveAs(savePath);

                    // FileNewName is still empty here, so the object name is always the prefix,
                    // then a 15-digit yyMMddHHmmssfff timestamp, then "-" and the client's file
                    // name. For example, prefix "box" and "a.jpg" give "box", the timestamp
                    // digits, and "-a.jpg".
                    if (string.IsNullOrEmpty(FileNewName)) FileNewName = FileName + DateTime.Now.ToString("yyMMddHHmmssfff") + "-" + postedFile.FileName;

                    // The upload reads the staged file from savePath, so the local copy must be
                    // saved before this call.
                    bool IsSucess = OSSHelper.PutObject(FileNewName, savePath);

                    // The staged copy is deleted whether or not the upload succeeded. If PutObject
                    // throws, this line is skipped and the copy stays on disk.
                    fileoperate.DeleteFile(savePath);

                    string visitUrl = ConfigHelper.GetConfigValue(ConfigKey.OSSSrvFileVisitUrl);
                    // The public URL is the configured base URL joined directly to the object
                    // name, with no separator added.
                    string FileUrl = visitUrl + FileNewName;

                    if (IsSucess) return Json(new { code = HttpResponseCode.Success, msg = "上传成功", filename = FileNewName, url = FileUrl });
                    return Json(new { code = HttpResponseCode.Fail, msg = "上传失败" });
                }
                catch (Exception ex)
                {

                    return Json(new { code = HttpResponseCode.Fail, msg = ex.Message });
                }
            }
            else
            {
                // With no file in the request, the response uses the literal code 0.
                return Json(new { code = 0, msg = "上传图片失败" });
            }
        }



        /// <summary>
        /// 柜子上传图片
        /// </summary>
        /// <param name="cabinetPhotoModel"></param>
        /// <returns></returns>
        [HttpPost]
        public IHttpActionResult CabinetUploadFile(CabinetPhotoModel cabinetPhotoModel)
        {
            HttpResponseModel hrm = new HttpResponseModel();
            hrm.code = HttpResponseCode.Fail;
            UserSession us = new UserSession();
            try
            {
                if (!CommonFunctionHelper.ValidSession(cabinetPhotoModel.Token, out us))
                {
                    hrm.msg = string.Format("身份识别错误，请重新登录！");
                    return Json(hrm);
                }
                // The upload record is saved through the data layer with the session user.
                bool result = ContainerDALHelper.CabinetUploadFile(us, cabinetPhotoModel);
                if (result)
                {
                    hrm.code = HttpResponseCode.Success;
                    hrm.msg = "上传成功！";
                }

            }
            catch (Exception ex)
            {
                hrm.msg = string.Format("上传失败：{0}！", ex.Message);
                CommonController.WriteErroLog(us, ErrorLogType.ModifyWayBill, "", false, CommonFunctionHelper.GetExceptionMessage(ex));
            }
            return Json(hrm);
        }



        /// <summary>
        /// 导出派送单清单
        /// </summary>
        /// <param name="containerModel"></param>
        /// <returns></returns>
        [HttpPost]
        public IHttpActionResult ExportPackingList(ContainerModel containerModel)
        {
            HttpResponseModel hrm = new HttpResponseModel();
            hrm.code = HttpResponseCode.Fail;
            UserSession us = new UserSession();
            try
            {
                if (!CommonFunctionHelper.ValidSession(containerModel.Token, out us))
                {
                    hrm.msg = string.Format("身份识别错误，请重新登录！");
                    return Json(hrm);
                }
                CommonCache.initCurrentLoginCompany(ControllerContext.Request.RequestUri);

                // The packing list export returns its file name in msg on success.
                string fileName = ContainerDALHelper.ExportPackingList(us, containerModel);
                if (!string.IsNullOrWhiteSpace(fileName))
                {
                    hrm.code = HttpResponseCode.Success;
                    hrm.msg = fileName;

                }
            }
            catch (Exception ex)
            {
                hrm.msg = string.Format("{0}！", ex.Message);
                CommonController.WriteErroLog(us, ErrorLogType.ModifyContainer, "", false, CommonFunctionHelper.GetExceptionMessage(ex));
            }
            return Json(hrm);
        }




        /// <summary>
        /// 导出柜子中所有附件
        /// </summary>
        /// <param name="containerModel"></param>
        /// <returns></returns>
        [HttpPost]
        public IHttpActionResult DownloadCabinetAllFile(ContainerModel containerModel)
        {
            HttpResponseModel hrm = new HttpResponseModel();
            hrm.code = HttpResponseCode.Fail;
            UserSession us = new UserSession();
            try
            {
                if (!CommonFunctionHelper.ValidSession(containerModel.Token, out us))
                {
                    hrm.msg = string.Format("身份识别错误，请重新登录！");
                    return Json(hrm);
                }
                CommonCache.initCurrentLoginCompany(ControllerContext.Request.RequestUri);

                // All attachments of the container are gathered by the data layer, and the
                // returned file name goes in msg.
                string fileName = ContainerDALHelper.DownloadCabinetAllFile(us, containerModel);
                if (!string.IsNullOrWhiteSpace(fileName))
                {
                    hrm.code = HttpResponseCode.Success;
                    hrm.msg = fileName;

                }
            }
            catch (Exception ex)
            {
                hrm.msg = string.Format("{0}！", ex.Message);
                CommonController.WriteErroLog(us, ErrorLogType.ModifyContainer, "", false, CommonFunctionHelper.GetExceptionMessage(ex));
            }
            return Json(hrm);
        }


        #region 卸柜相关
        /// <summary>
        /// 完成卸柜
        /// </summary>
        /// <param name="batchSearchById"></param>
        /// <returns></returns>
        [HttpPost]

        public IHttpActionResult FinishUnLoadingContainer(BatchSearchById batchSearchById)
        {
            HttpResponseModel hrm = new HttpResponseModel();
            hrm.code = HttpResponseCode.Fail;
            UserSession us = new UserSession();
            try
            {
                if (!CommonFunctionHelper.ValidSession(batchSearchById.Token, out us))
                {
                    hrm.msg = string.Format("身份识别错误，请重新登录！");
                    return Json(hrm);
                }
                us.LoginCompany = CommonCache.GetCompanyName(this.ControllerContext.Request.RequestUri.ToString().ToLower());
                // As in FinishContainer, the form number rides in LoginType and the token is
                // passed along.
                us.LoginType = batchSearchById.FormNO;
                bool result = ContainerDALHelper.FinishUnLoadingContainer(us, batchSearchById.Id, batchSearchById.Token);
                if (result)
                {
                    hrm.code = HttpResponseCode.Success;
                    hrm.msg = "完成卸柜成功！";
                }
                else
                {
                    hrm.msg = "完成卸柜失败！";
                }

            }
            catch (Exception ex)
            {
                hrm.msg = string.Format("完成卸柜失败：{0}！", ex.Message);
                CommonController.WriteErroLog(us, ErrorLogType.ModifyContainer, "", false, CommonFunctionHelper.GetExceptionMessage(ex));
            }
            return Json(hrm);


        }

        /// <summary>
        /// 完成卸柜返回到装车状态
        /// </summary>
        /// <param name="batchSearchById"></param>
        /// <returns></returns>
        [HttpPost]

        public IHttpActionResult CancelUnLoadingContainer(BatchSearchById batchSearchById)
        {
            HttpResponseModel hrm = new HttpResponseModel();
            hrm.code = HttpResponseCode.Fail;
            UserSession us = new UserSession();
            try
            {
                if (!CommonFunctionHelper.ValidSession(batchSearchById.Token, out us))
                {
                    hrm.msg = string.Format("身份识别错误，请重新登录！");
                    return Json(hrm);
                }
                us.LoginCompany = CommonCache.GetCompanyName(this.ControllerContext.Request.RequestUri.ToString().ToLower());
                // Reverses a finished unloading with the same inputs as FinishUnLoadingContainer.
                us.LoginType = batchSearchById.FormNO;
                bool result = ContainerDALHelper.CancelUnLoadingContainer(us, batchSearchById.Id, batchSearchById.Token);
                if (result)
                {
                    hrm.code = HttpResponseCode.Success;
                    hrm.msg = "取消完成卸柜成功！";
                }
                else
                {
                    hrm.msg = "取消完成卸柜失败！";
                }

            }
            catch (Exception ex)
            {
                hrm.msg = string.Format("取消完成卸柜失败：{0}！", ex.Message);
                CommonController.WriteErroLog(us, ErrorLogType.ModifyContainer, "", false, CommonFunctionHelper.GetExceptionMessage(ex));
            }
            return Json(hrm);


        }



        #endregion

        #region 柜子批量修改
        /// <summary>
        /// 柜子批量修改
        /// </summary>
        /// <param name="batchContainer"></param>
        /// <returns></returns>
        [HttpPost]
        public IHttpActionResult BatchModifyContainerStock(BatchContainerModels batchContainer)
        {
            HttpResponseModel hrm = new HttpResponseModel();
            hrm.code = HttpResponseCode.Fail;
            UserSession us = new UserSession();
            try
            {
                if (!CommonFunctionHelper.ValidSession(batchContainer.Token, out us))
                {
                    hrm.msg = string.Format("身份识别错误，请重新登录！");
                    return Json(hrm);
                }
                // The batch edit returns a fixed success text that mentions changing the transport
                // mode.
                bool result = ContainerDALHelper.BatchModifyContainerStock(us, batchContainer);
                if (result)
                {
                    hrm.code = HttpResponseCode.Success;
                    hrm.msg = "操作成功！批量修改运输方式";
                }

            }
            catch (Exception ex)
            {
                hrm.msg = string.Format("操作失败：{0}！", ex.Message);
                CommonController.WriteErroLog(us, ErrorLogType.ModifyWayBill, "", false, CommonFunctionHelper.GetExceptionMessage(ex));
            }
            return Json(hrm);

        }

        #endregion

        #region 下载数据
        /// <summary>
        /// 下载库存清单
        /// </summary>
        /// <param name="wayBillModels"></param>
        /// <returns></returns>
        [HttpPost]
        public IHttpActionResult ExportInventoryList(WayBillModels wayBillModels)
        {
            HttpResponseModel hrm = new HttpResponseModel();
            hrm.code = HttpResponseCode.Fail;
            UserSession us = new UserSession();
            try
            {
                if (!CommonFunctionHelper.ValidSession(wayBillModels.Token, out us))
                {
                    hrm.msg = string.Format("身份识别错误，请重新登录！");
                    return Json(hrm);
                }
                CommonCache.initCurrentLoginCompany(ControllerContext.Request.RequestUri);

                // The inventory list export primes the company from the URL and returns the file
                // name in msg.
                string fileName = ContainerDALHelper.ExportInventoryList(us, wayBillModels);
                if (!string.IsNullOrWhiteSpace(fileName))
                {
                    hrm.code = HttpResponseCode.Success;
                    hrm.msg = fileName;

                }
            }
            catch (Exception ex)
            {
                hrm.msg = string.Format("{0}！", ex.Message);
                CommonController.WriteErroLog(us, ErrorLogType.ModifyContainer, "", false, CommonFunctionHelper.GetExceptionMessage(ex));
            }
            return Json(hrm);
        }

        #endregion

        /// <summary>
        /// 只保留逗号分隔的数字编号
        /// </summary>
        private static string SafeIdList(string ids)
        {
            // Null or blank input gives "".
            if (string.IsNullOrWhiteSpace(ids)) return "";
            // Each comma-separated item is trimmed and kept only if it parses as a long, while the
            // original trimmed text is kept. For example, " 5, a ,07,-3" becomes "5,07,-3". If no
            // item parses, the result is "".
            return string.Join(",", ids.Split(',').Select(p => p.Trim()).Where(p => long.TryParse(p, out long id)));
        }

        /// <summary>
        /// 转义SQL字符串中的单引号
        /// </summary>
        private static string EscapeSql(string value)
        {
            // Every single quote is doubled so the value can sit inside a quoted SQL literal, so
            // "O'Neil" becomes "O''Neil". Null becomes "".
            return value == null ? "" : value.Replace("'", "''");
        }
    }
}
