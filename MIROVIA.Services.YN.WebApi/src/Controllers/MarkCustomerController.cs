/*
 * Exposes POST actions that add, modify, delete, query, batch-add and batch-delete mark-customer
 * links through MarkCustomerDALHelper. Every action follows one shape: it builds an
 * HttpResponseModel preset to Fail, checks the request's Token with
 * CommonFunctionHelper.ValidSession, calls the matching DAL method and turns its result into the
 * response. QueryMarkCustomer also accepts a token that passes ExternalValidSession, and only it
 * writes failures to the log. Any exception, including one thrown by the action's own input
 * checks, is caught and its message returned inside the JSON body. Validation failures and errors
 * therefore come back as a normal response whose code is Fail.
 */
using log4net;
using System;
using System.Web.Http;
using MIROVIA.Services.YN.DAL;
using MIROVIA.Services.YN.Library;
using MIROVIA.Services.YN.Model;

namespace MIROVIA.Services.YN.WebApi.Controllers
{
    /// <summary>
    /// 唛头客户关联管理
    /// </summary>
    public class MarkCustomerController : ApiController
    {
        /// <summary>
        /// Only QueryMarkCustomer's catch block writes to this logger; the other actions report
        /// errors solely in the response body.
        /// </summary>
        private readonly ILog logger = LogManager.GetLogger("logger");

        /// <summary>
        /// 新增唛头客户关联
        /// </summary>
        /// <param name="MarkCustomerModel"></param>
        /// <returns></returns>
        [HttpPost]
        public IHttpActionResult AddMarkCustomer(MarkCustomerModel MarkCustomerModel)
        {
            // The response starts as Fail, so the early return on a bad token and every exception
            // path report failure without setting the code again; only a successful DAL call
            // switches it to Success.
            HttpResponseModel HttpResponseModel = new HttpResponseModel();
            HttpResponseModel.code = HttpResponseCode.Fail;
            // ValidSession assigns this variable through its out parameter, so the instance
            // created here is replaced by whatever the helper produces.
            UserSession UserSession = new UserSession();
            try
            {
                #region 验证用户
                // The Token is read inside the try block, so a null request body raises an
                // exception that the catch below turns into an "添加失败：..." message rather than an
                // unhandled error.
                if (!CommonFunctionHelper.ValidSession(MarkCustomerModel.Token, out UserSession))
                {
                    HttpResponseModel.msg = string.Format("身份识别错误，请重新登录！");
                    return Json(HttpResponseModel);
                }
                #endregion

                #region 新增唛头客户关联
                // The DAL returns a bool; unlike Modify and Delete, this action gives an explicit
                // failure message when it returns false.
                var result = MarkCustomerDALHelper.AddMarkCustomer(MarkCustomerModel);

                if (result)
                {
                    HttpResponseModel.code = HttpResponseCode.Success;
                    HttpResponseModel.msg = "添加成功！";
                }
                else
                {
                    HttpResponseModel.msg = "添加失败！";
                }
                #endregion
            }
            catch (Exception ex)
            {
                // ex.Message is placed between the prefix and a trailing "！", so a message that
                // already ends in "！" shows it twice.
                HttpResponseModel.msg = string.Format("添加失败：{0}！", ex.Message);
            }
            return Json(HttpResponseModel);
        }

        /// <summary>
        /// 修改唛头客户关联
        /// </summary>
        /// <param name="MarkCustomerModel"></param>
        /// <returns></returns>
        [HttpPost]
        public IHttpActionResult ModifyMarkCustomer(MarkCustomerModel MarkCustomerModel)
        {
            HttpResponseModel HttpResponseModel = new HttpResponseModel();
            HttpResponseModel.code = HttpResponseCode.Fail;
            UserSession UserSession = new UserSession();
            try
            {
                #region 验证用户
                if (!CommonFunctionHelper.ValidSession(MarkCustomerModel.Token, out UserSession))
                {
                    HttpResponseModel.msg = string.Format("身份识别错误，请重新登录！");
                    return Json(HttpResponseModel);
                }
                #endregion

                #region 修改唛头客户关联
                // There is no else branch, so a false result returns code Fail with msg left
                // empty.
                var result = MarkCustomerDALHelper.ModifyMarkCustomer(MarkCustomerModel);

                if (result)
                {
                    HttpResponseModel.code = HttpResponseCode.Success;
                    HttpResponseModel.msg = "修改成功！";
                }
                #endregion
            }
            catch (Exception ex)
            {
                HttpResponseModel.msg = string.Format("修改失败：{0}！", ex.Message);
            }
            return Json(HttpResponseModel);
        }

        /// <summary>
        /// 删除唛头客户关联
        /// </summary>
        /// <param name="MarkCustomerModel"></param>
        /// <returns></returns>
        [HttpPost]
        public IHttpActionResult DeleteMarkCustomer(MarkCustomerModel MarkCustomerModel)
        {
            HttpResponseModel HttpResponseModel = new HttpResponseModel();
            HttpResponseModel.code = HttpResponseCode.Fail;
            UserSession UserSession = new UserSession();
            try
            {
                #region 验证用户
                if (!CommonFunctionHelper.ValidSession(MarkCustomerModel.Token, out UserSession))
                {
                    HttpResponseModel.msg = string.Format("身份识别错误，请重新登录！");
                    return Json(HttpResponseModel);
                }
                #endregion

                #region 删除唛头客户关联
                // Id is checked for null before the range test, and zero or negative Ids are
                // rejected. For example, Id = 0 throws here, and the catch returns
                // "删除失败：需要指定删除记录的ID！！" without calling the DAL.
                if (MarkCustomerModel.Id == null || MarkCustomerModel.Id <= 0)
                {
                    throw new Exception("需要指定删除记录的ID！");
                }

                // As in ModifyMarkCustomer, a false result leaves code Fail with no message.
                var result = MarkCustomerDALHelper.DeleteMarkCustomer(MarkCustomerModel);

                if (result)
                {
                    HttpResponseModel.code = HttpResponseCode.Success;
                    HttpResponseModel.msg = "删除成功！";
                }
                #endregion
            }
            catch (Exception ex)
            {
                HttpResponseModel.msg = string.Format("删除失败：{0}！", ex.Message);
            }
            return Json(HttpResponseModel);
        }

        /// <summary>
        /// 查询唛头客户关联
        /// </summary>
        /// <param name="MarkCustomerModel"></param>
        /// <returns></returns>
        [HttpPost]
        public IHttpActionResult QueryMarkCustomer(MarkCustomerModel MarkCustomerModel)
        {
            HttpResponseModel HttpResponseModel = new HttpResponseModel();
            HttpResponseModel.code = HttpResponseCode.Fail;
            UserSession UserSession = new UserSession();
            try
            {
                #region 验证用户
                // A token is accepted if either validator passes; ExternalValidSession runs only
                // when ValidSession fails, and its out value is the session kept afterwards.
                if (!CommonFunctionHelper.ValidSession(MarkCustomerModel.Token, out UserSession)
                    && !CommonFunctionHelper.ExternalValidSession(MarkCustomerModel.Token, out UserSession))
                {
                    HttpResponseModel.msg = string.Format("身份识别错误，请重新登录！");
                    return Json(HttpResponseModel);
                }
                #endregion

                #region 查询唛头客户关联
                // Success is set for any list the DAL returns, including an empty one; only an
                // exception leaves the code at Fail.
                var result = MarkCustomerDALHelper.QueryMarkCustomer(MarkCustomerModel);

                HttpResponseModel.code = HttpResponseCode.Success;
                HttpResponseModel.data = result;
                #endregion
            }
            catch (Exception ex)
            {
                HttpResponseModel.msg = string.Format("查询唛头客户关联失败：{0}！", ex.Message);
                // The same text sent to the client is logged, so the log carries only ex.Message,
                // not the stack trace.
                logger.Error(HttpResponseModel.msg);
            }
            return Json(HttpResponseModel);
        }


        /// <summary>
        /// 批量新增唛头客户关联
        /// </summary>
        /// <param name="MarkCustomerModel"></param>
        /// <returns></returns>
        [HttpPost]
        public IHttpActionResult BatchAddMarkCustomer(MarkCustomerModel MarkCustomerModel)
        {
            HttpResponseModel HttpResponseModel = new HttpResponseModel();
            HttpResponseModel.code = HttpResponseCode.Fail;
            UserSession UserSession = new UserSession();
            try
            {
                #region 验证用户
                // The batch is validated with ValidSession only; external tokens accepted by
                // QueryMarkCustomer are rejected here.
                if (!CommonFunctionHelper.ValidSession(MarkCustomerModel.Token, out UserSession))
                {
                    HttpResponseModel.msg = string.Format("身份识别错误，请重新登录！");
                    return Json(HttpResponseModel);
                }
                #endregion

                #region 新增唛头客户关联
                // The whole model is handed to the DAL in one call; this action does no per-item
                // checks before it.
                var result = MarkCustomerDALHelper.BatchAddMarkCustomer(MarkCustomerModel);

                if (result)
                {
                    HttpResponseModel.code = HttpResponseCode.Success;
                    HttpResponseModel.msg = "批量添加成功！";
                }
                else
                {
                    HttpResponseModel.msg = "批量添加失败！";
                }
                #endregion
            }
            catch (Exception ex)
            {
                HttpResponseModel.msg = string.Format("批量添加失败：{0}！", ex.Message);
            }
            return Json(HttpResponseModel);
        }

        /// <summary>
        /// 批量删除唛头客户关联
        /// </summary>
        /// <param name="markCustomerQueryCondition"></param>
        /// <returns></returns>
        [HttpPost]
        public IHttpActionResult BatchDeleteMarkCustomer(MarkCustomerQueryCondition markCustomerQueryCondition)
        {
            HttpResponseModel HttpResponseModel = new HttpResponseModel();
            HttpResponseModel.code = HttpResponseCode.Fail;
            UserSession UserSession = new UserSession();
            try
            {
                #region 验证用户
                if (!CommonFunctionHelper.ValidSession(markCustomerQueryCondition.Token, out UserSession))
                {
                    HttpResponseModel.msg = string.Format("身份识别错误，请重新登录！");
                    return Json(HttpResponseModel);
                }
                #endregion

                #region 批量删除唛头客户关联
                // A null or empty Ids list is rejected before the DAL is reached, and the catch
                // turns it into "批量删除失败：需要指定删除记录的ID！！".
                if (markCustomerQueryCondition.Ids == null || markCustomerQueryCondition.Ids.Count <= 0)
                {
                    throw new Exception("需要指定删除记录的ID！");
                }

                // A false result leaves code Fail with msg unset, as in the single delete.
                var result = MarkCustomerDALHelper.BatchDeleteMarkCustomer(markCustomerQueryCondition);

                if (result)
                {
                    HttpResponseModel.code = HttpResponseCode.Success;
                    HttpResponseModel.msg = "批量删除成功！";
                }
                #endregion
            }
            catch (Exception ex)
            {
                HttpResponseModel.msg = string.Format("批量删除失败：{0}！", ex.Message);
            }
            return Json(HttpResponseModel);
        }
    }
}
