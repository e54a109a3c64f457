/*
 * Offers POST endpoints to add, modify, delete, query, batch add and batch delete associations
 * between marks and storage areas, each delegating to MarkAreaDALHelper. Each action begins with a
 * Fail HttpResponseModel, validates the Token, runs any local argument checks, calls the DAL and
 * sets Success only on a true result. Argument checks throw into the action's own catch, so
 * invalid input comes back as a Fail message rather than through a separate error path. The
 * session is used only for the token check; it is never copied onto the model or passed to the
 * DAL. Only the query action logs exceptions, through the class's log4net logger.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Web.Http;
using System.Web.Http.Controllers;
using System.Web.Http.Filters;
using log4net;
using MIROVIA.Services.YN.Library;
using MIROVIA.Services.YN.Model;
using MIROVIA.Services.YN.DAL;

namespace MIROVIA.Services.YN.WebApi.Controllers
{
    /// <summary>
    /// 唛头与库区关联对外服务接口
    /// </summary>
    public class MarkAreaController : ApiController
    {
        /// <summary>
        /// logger
        /// </summary>
        private readonly ILog logger = LogManager.GetLogger("logger");

        /// <summary>
        /// 添加唛头与库区的关联
        /// </summary>
        /// <param name="MarkAreaModel"></param>
        /// <returns></returns>
        [HttpPost]
        public IHttpActionResult AddMarkArea(MarkAreaModel MarkAreaModel)
        {
            HttpResponseModel responseMsg = new HttpResponseModel();
            responseMsg.code = HttpResponseCode.Fail;

            var session = new UserSession();
            try
            {
                // Write actions accept only tokens that ValidSession recognises; tokens accepted
                // by ExternalValidSession are let through only by the query action.
                if (!CommonFunctionHelper.ValidSession(MarkAreaModel.Token, out session))
                {
                    responseMsg.msg = string.Format("身份识别错误，请重新登录！");
                    return Json<HttpResponseModel>(responseMsg);
                }

                // The model is passed to the DAL exactly as received; no creator or timestamp
                // fields are filled in from the session here.
                bool result = MarkAreaDALHelper.AddMarkArea(MarkAreaModel);

                // Add sets an explicit failure message when the DAL returns false, whereas modify,
                // delete and batch delete leave msg unset in that case.
                if (result)
                {
                    responseMsg.code = HttpResponseCode.Success;
                    responseMsg.msg = "添加成功！";
                }
                else
                {
                    responseMsg.msg = "添加失败！";
                }
            }
            catch (Exception ex)
            {
                responseMsg.msg = string.Format("添加失败：{0}！", ex.Message);
            }
            return Json<HttpResponseModel>(responseMsg);
        }

        /// <summary>
        /// 修改唛头与库区的关联
        /// </summary>
        /// <param name="MarkAreaModel"></param>
        /// <returns></returns>
        [HttpPost]
        public IHttpActionResult ModifyMarkArea(MarkAreaModel MarkAreaModel)
        {
            HttpResponseModel responseMsg = new HttpResponseModel();
            responseMsg.code = HttpResponseCode.Fail;

            var session = new UserSession();
            try
            {
                if (!CommonFunctionHelper.ValidSession(MarkAreaModel.Token, out session))
                {
                    responseMsg.msg = string.Format("身份识别错误，请重新登录！");
                    return Json<HttpResponseModel>(responseMsg);
                }

                bool result = MarkAreaDALHelper.ModifyMarkArea(MarkAreaModel);

                // A false result leaves the code at Fail with no msg.
                if (result)
                {
                    responseMsg.code = HttpResponseCode.Success;
                    responseMsg.msg = "修改成功！";
                }
            }
            catch (Exception ex)
            {
                responseMsg.msg = string.Format("修改失败：{0}！", ex.Message);
            }
            return Json<HttpResponseModel>(responseMsg);
        }

        /// <summary>
        /// 删除唛头与库区的关联
        /// </summary>
        /// <param name="MarkAreaModel"></param>
        /// <returns></returns>
        [HttpPost]
        public IHttpActionResult DeleteMarkArea(MarkAreaModel MarkAreaModel)
        {
            HttpResponseModel responseMsg = new HttpResponseModel();
            responseMsg.code = HttpResponseCode.Fail;

            var session = new UserSession();
            try
            { 
                if (!CommonFunctionHelper.ValidSession(MarkAreaModel.Token, out session))
                {
                    responseMsg.msg = string.Format("身份识别错误，请重新登录！");
                    return Json<HttpResponseModel>(responseMsg);
                }


                // Id is nullable, and both a missing value and any non-positive number are
                // rejected before the DAL is called. For example, Id = 0 throws, and the catch
                // below returns Fail with msg 删除失败：需要指定删除记录的ID！！, because the format string
                // appends its own mark after the exception text.
                if (MarkAreaModel.Id == null || MarkAreaModel.Id <= 0)
                {
                    throw new Exception("需要指定删除记录的ID！");
                }

               bool result = MarkAreaDALHelper.DeleteMarkArea(MarkAreaModel);

                if (result)
                {
                    responseMsg.code = HttpResponseCode.Success;
                    responseMsg.msg = "删除成功！";
                }
            }
            catch (Exception ex)
            {
                responseMsg.msg = string.Format("删除失败：{0}！", ex.Message);
            }
            return Json<HttpResponseModel>(responseMsg);
        }

        /// <summary>
        /// 查询唛头与库区的关联
        /// </summary>
        /// <param name="MarkAreaModel"></param>
        /// <returns></returns>
        [HttpPost]
        public IHttpActionResult QueryMarkArea(MarkAreaModel MarkAreaModel)
        {
            HttpResponseModel responseMsg = new HttpResponseModel();
            responseMsg.code = HttpResponseCode.Fail;

            var session = new UserSession();
            try
            {
                // The order is reversed from the other query endpoints: ValidSession runs first,
                // and ExternalValidSession runs only when it fails, then overwrites session
                // through its out parameter. QueryMarkArea receives only the model, so the session
                // affects nothing beyond this check.
                if (!CommonFunctionHelper.ValidSession(MarkAreaModel.Token, out session) &&  !CommonFunctionHelper.ExternalValidSession(MarkAreaModel.Token, out session))
                {
                    responseMsg.msg = string.Format("身份识别错误，请重新登录！");
                    return Json<HttpResponseModel>(responseMsg);
                }

                
                List<MarkAreaModel> result = MarkAreaDALHelper.QueryMarkArea(MarkAreaModel);

                // Any returned list, including an empty one, is reported as Success.
                responseMsg.code = HttpResponseCode.Success;
                responseMsg.data = result;
            }
            catch (Exception ex)
            {
                responseMsg.msg = string.Format("查询唛头库区关联失败：{0}！", ex.Message);
                // Only the composed message is logged, not the exception's stack trace; the other
                // actions in this controller do not log at all.
                logger.Error(responseMsg.msg);
            }
            return Json<HttpResponseModel>(responseMsg);
        }
         
      
        /// <summary>
        /// 批量添加一个仓库与多个唛头及库区的多个关联
        /// </summary>
        /// <param name="MarkAreaModel"></param>
        /// <returns></returns>
        [HttpPost]
        public IHttpActionResult BatchAddMarkArea(MarkAreaModel MarkAreaModel)
        {
            HttpResponseModel responseMsg = new HttpResponseModel();
            responseMsg.code = HttpResponseCode.Fail;

            var session = new UserSession();
            try
            {
                if (!CommonFunctionHelper.ValidSession(MarkAreaModel.Token, out session))
                {
                    responseMsg.msg = string.Format("身份识别错误，请重新登录！");
                    return Json<HttpResponseModel>(responseMsg);
                }

                // A single model carries the whole batch of warehouse, mark and area links, and
                // the DAL call decides the result for all of them together.
                bool result = MarkAreaDALHelper.BatchAddMarkArea(MarkAreaModel);

                if (result)
                {
                    responseMsg.code = HttpResponseCode.Success;
                    responseMsg.msg = "批量添加成功！";
                }
                else
                {
                    responseMsg.msg = "批量添加失败！";
                }
            }
            catch (Exception ex)
            {
                responseMsg.msg = string.Format("批量添加失败：{0}！", ex.Message);
            }
            return Json<HttpResponseModel>(responseMsg);
        }


        /// <summary>
        /// 批量删除唛头与库区的关联
        /// </summary>
        /// <param name="markAreaQueryCondition"></param>
        /// <returns></returns>
        [HttpPost]
        public IHttpActionResult BatchDeleteMarkArea(MarkAreaQueryCondition markAreaQueryCondition)
        {
            HttpResponseModel responseMsg = new HttpResponseModel();
            responseMsg.code = HttpResponseCode.Fail;

            var session = new UserSession();
            try
            {
                if (!CommonFunctionHelper.ValidSession(markAreaQueryCondition.Token, out session))
                {
                    responseMsg.msg = string.Format("身份识别错误，请重新登录！");
                    return Json<HttpResponseModel>(responseMsg);
                }


                // A missing or empty Ids list is rejected before the DAL runs, so this endpoint
                // never issues a batch delete without explicit target ids. This action takes a
                // MarkAreaQueryCondition rather than the model because it needs the Ids
                // collection.
                if (markAreaQueryCondition.Ids == null || markAreaQueryCondition.Ids.Count <= 0)
                {
                    throw new Exception("需要指定删除记录的ID！");
                }

                bool result = MarkAreaDALHelper.BatchDeleteMarkArea(markAreaQueryCondition);

                // A false result leaves the code at Fail with msg unset.
                if (result)
                {
                    responseMsg.code = HttpResponseCode.Success;
                    responseMsg.msg = "批量删除成功！";
                }
            }
            catch (Exception ex)
            {
                responseMsg.msg = string.Format("批量删除失败：{0}！", ex.Message);
            }
            return Json<HttpResponseModel>(responseMsg);
        }

    }
}
