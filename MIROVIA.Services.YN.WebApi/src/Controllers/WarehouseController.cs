/*
 * Provides POST endpoints to add, modify, enable/disable and query warehouses through
 * WarehouseDALHelper, using the same Fail-first response envelope as the loading channel
 * controller. Write actions require a token accepted by ValidSession and, for add and modify, copy
 * the acting user's id onto the model before the DAL call. Modify also records the current time.
 * Queries accept either an external or an internal token and narrow the search by setting
 * CustomerId for external callers or StaffId otherwise. Exceptions become Fail messages and are
 * logged via CommonController.WriteErroLog.
 */
using System;
using System.Web.Http;
using System.Collections.Generic;
using MIROVIA.Services.YN.Model;
using MIROVIA.Services.YN.DAL;
using MIROVIA.Services.YN.Library;

namespace MIROVIA.Services.YN.WebApi.Controllers
{
    /// <summary>
    /// 仓库提货库区
    /// </summary>
    public class WarehouseController : ApiController
    {

        /// <summary>
        /// 添加仓库
        /// </summary>
        /// <param name="warehouseModel"></param>
        /// <returns></returns>
        [HttpPost]
        public IHttpActionResult AddWarehouse(WarehouseModel warehouseModel)
        {
            HttpResponseModel responseMsg = new HttpResponseModel();
            responseMsg.code = HttpResponseCode.Fail;

            // The session is assigned up front so WriteErroLog in the catch receives a session
            // object even if ValidSession throws before assigning its out parameter.
            var session = new UserSession();
            try
            {
                if (!CommonFunctionHelper.ValidSession(warehouseModel.Token, out session))
                {
                    responseMsg.msg = string.Format("身份识别错误，请重新登录！");
                    return Json<HttpResponseModel>(responseMsg);
                }
                // CreaterId comes from the validated session and overrides any value sent by the
                // client.
                warehouseModel.CreaterId = session.UserId;
                Boolean result = WarehouseDALHelper.AddWarehouse(warehouseModel);
                // A false return from the DAL leaves the code at Fail with no message.
                if (result)
                {
                    responseMsg.code = HttpResponseCode.Success;
                    responseMsg.msg = "新增仓库成功！";
                }
            }
            catch (Exception ex)
            {
                responseMsg.msg = string.Format("新增仓库失败：{0}！", ex.Message);

                //添加日志记录
                CommonController.WriteErroLog(session, ErrorLogType.AddWarehouse, warehouseModel.Name, false, ex.GetExceptionMessage());
            }
            return Json<HttpResponseModel>(responseMsg);
        }

        /// <summary>
        /// 修改仓库
        /// </summary>
        /// <param name="warehouseModel"></param>
        /// <returns></returns>
        [HttpPost]
        public IHttpActionResult ModifyWarehouse(WarehouseModel warehouseModel)
        {
            HttpResponseModel responseMsg = new HttpResponseModel();
            responseMsg.code = HttpResponseCode.Fail;
            var session = new UserSession();
            try
            {
                if (!CommonFunctionHelper.ValidSession(warehouseModel.Token, out session))
                {
                    responseMsg.msg = string.Format("身份识别错误，请重新登录！");
                    return Json<HttpResponseModel>(responseMsg);
                }
                warehouseModel.ModifierId = session.UserId;
                // The modification time is the server's local time, converted to a string with the
                // current culture's format.
                warehouseModel.ModifyDate = System.DateTime.Now.ToString();
                Boolean result = WarehouseDALHelper.ModifyWarehouse(warehouseModel);
                if (result)
                {
                    responseMsg.code = HttpResponseCode.Success;
                    responseMsg.msg = "修改仓库成功！";
                }
            }
            catch (Exception ex)
            {
                responseMsg.msg = string.Format("修改仓库失败：{0}！", ex.Message);

                //添加日志记录
                CommonController.WriteErroLog(session, ErrorLogType.ModifyWarehouse, warehouseModel.Name, false, ex.GetExceptionMessage());
            }
            return Json<HttpResponseModel>(responseMsg);
        }


        /// <summary>
        /// 禁用反禁用仓库
        /// </summary>
        /// <param name="forbiddenModel"></param>
        /// <returns></returns>
        [HttpPost]
        public IHttpActionResult ForbiddenWarehouse(ForbiddenModel forbiddenModel)
        {
            HttpResponseModel responseMsg = new HttpResponseModel();
            responseMsg.code = HttpResponseCode.Fail;
            var session = new UserSession();
            try
            {
                if (!CommonFunctionHelper.ValidSession(forbiddenModel.Token, out session))
                {
                    responseMsg.msg = string.Format("身份识别错误，请重新登录！");
                    return Json<HttpResponseModel>(responseMsg);
                }

                // The session is handed to the DAL as a separate argument. A false result gets an
                // explicit message asking the user to contact an administrator.
                Boolean result = WarehouseDALHelper.ForbiddenWarehouse(session, forbiddenModel);
                if (result)
                {
                    responseMsg.code = HttpResponseCode.Success;
                    responseMsg.msg = "操作成功！";
                }
                else
                {
                    responseMsg.msg = "禁用/反禁用失败，请联系管理员！";
                }

            }
            catch (Exception ex)
            {
                responseMsg.msg = string.Format("禁用反禁用仓库：{0}！", ex.Message);

                //添加日志记录
                CommonController.WriteErroLog(session, ErrorLogType.ModifyWarehouse, "", false, ex.GetExceptionMessage());
            }
            return Json<HttpResponseModel>(responseMsg);
        }

        /// <summary>
        /// 查询仓库
        /// </summary>
        /// <param name="warehouseModel"></param>
        /// <returns></returns>
        [HttpPost]
        public IHttpActionResult QueryWarehouse(WarehouseModel warehouseModel)
        {
            HttpResponseModel responseMsg = new HttpResponseModel();
            responseMsg.code = HttpResponseCode.Fail;
            var session = new UserSession();
            try
            {
                // This first check lets either token kind through; if neither validates, the
                // request ends here with a Fail response.
                if (!CommonFunctionHelper.ExternalValidSession(warehouseModel.Token, out session) && !CommonFunctionHelper.ValidSession(warehouseModel.Token, out session))
                {
                    responseMsg.msg = string.Format("身份识别错误，请重新登录！");
                    return Json<HttpResponseModel>(responseMsg);
                }

                //添加客户ID或员工ID查询条件
                if (CommonFunctionHelper.ExternalValidSession(warehouseModel.Token, out session))
                {
                    // For example, an external token whose session has UserId 42 yields CustomerId
                    // = 42 with StaffId unchanged, while an internal token with the same id yields
                    // StaffId = 42 instead.
                    warehouseModel.CustomerId = session.UserId;
                }
                else if (CommonFunctionHelper.ValidSession(warehouseModel.Token, out session))
                {
                    warehouseModel.StaffId = session.UserId;
                }


                List<WarehouseModel> result = WarehouseDALHelper.QueryWarehouse(warehouseModel, session);
                // Any list the DAL returns, including an empty one, is reported as Success.
                responseMsg.code = HttpResponseCode.Success;
                responseMsg.data = result;
            }
            catch (Exception ex)
            {
                // ex.Message goes to the client, while the text from GetExceptionMessage goes to
                // the error log with an empty name, since a query has no single record to name.
                responseMsg.msg = string.Format("查询仓库异常：{0}！", ex.Message);

                //添加日志记录
                CommonController.WriteErroLog(session, ErrorLogType.QueryWarehouse, "", false, ex.GetExceptionMessage());
            }
            return Json<HttpResponseModel>(responseMsg);
        }


    }
}
