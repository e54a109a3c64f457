/*
 * Exposes POST actions that list merchandise records, list customers, push, delete and add records
 * through MerchandiseCatDALHelper. Each action presets an HttpResponseModel to Fail and validates
 * the request Token with CommonFunctionHelper.ValidSession before doing any work. It then maps the
 * DAL result to Success or Fail. QueryList pages the full result in memory when page and limit are
 * both positive. Push alone passes the validated UserSession on to the DAL. Every catch block
 * returns ex.Message to the client and writes the full exception text through
 * CommonController.WriteErroLog, always under ErrorLogType.QueryWayBill.
 */
using log4net;
using System;
using System.Linq;
using System.Web.Http;
using MIROVIA.Services.YN.DAL;
using MIROVIA.Services.YN.Library;
using MIROVIA.Services.YN.Model;

namespace MIROVIA.Services.YN.WebApi.Controllers
{
    /// <summary>
    /// 通关商品和客户表
    /// </summary>
    public class MerchandiseCatController : ApiController
    {
        private readonly ILog logger = LogManager.GetLogger("logger");

        /// <summary>
        /// 查询列表
        /// </summary>
        /// <param name="MerchandiseCatModel"></param>
        /// <returns></returns>
        [HttpPost]
        public IHttpActionResult QueryList(MerchandiseCatModel MerchandiseCatModel)
        {
            // The response stays Fail unless the DAL call completes, so a bad token or any
            // exception reports failure without setting the code again.
            HttpResponseModel HttpResponseModel = new HttpResponseModel();
            HttpResponseModel.code = HttpResponseCode.Fail;
            UserSession UserSession = new UserSession();
            try
            {
                #region 验证用户
                if (!CommonFunctionHelper.ValidSession(MerchandiseCatModel.Token, out UserSession))
                {
                    HttpResponseModel.msg = string.Format("身份识别错误，请重新登录！");
                    return Json(HttpResponseModel);
                }
                #endregion

                #region 查询列表
                // The DAL returns every matching row; paging happens afterwards in memory, so the
                // database work does not shrink with the page size.
                var list = MerchandiseCatDALHelper.QueryList(MerchandiseCatModel);
                // Paging applies only when both values are positive. For example, with page 3,
                // limit 20 and 45 rows, count becomes 45 and Skip(40).Take(20) returns the last 5
                // rows. With page or limit at 0, the whole list is returned.
                if (MerchandiseCatModel.page > 0 && MerchandiseCatModel.limit > 0)
                {
                    // count holds the total before trimming so the client can compute page
                    // numbers. When paging is skipped, count is not set here.
                    HttpResponseModel.count = list.Count;
                    list = list.Skip((MerchandiseCatModel.page - 1) * MerchandiseCatModel.limit).Take(MerchandiseCatModel.limit).ToList();
                }
                HttpResponseModel.code = HttpResponseCode.Success;
                HttpResponseModel.data = list;
                #endregion
            }
            catch (Exception ex)
            {
                HttpResponseModel.msg = string.Format("查询运单信息失败：{0}！", ex.Message);
                // The client sees only ex.Message, while the log receives the text built by
                // CommonFunctionHelper.GetExceptionMessage together with the session.
                CommonController.WriteErroLog(UserSession, ErrorLogType.QueryWayBill, "", false, CommonFunctionHelper.GetExceptionMessage(ex));
            }
            return Json(HttpResponseModel);
        }
        /// <summary>
        /// 查询客户
        /// </summary>
        /// <param name="MerchandiseCatModel"></param>
        /// <returns></returns>
        [HttpPost]
        public IHttpActionResult MerchandiseCatGetCustomerList(MerchandiseCatModel MerchandiseCatModel)
        {
            HttpResponseModel HttpResponseModel = new HttpResponseModel();
            HttpResponseModel.code = HttpResponseCode.Fail;
            UserSession UserSession = new UserSession();
            try
            {
                #region 验证用户
                if (!CommonFunctionHelper.ValidSession(MerchandiseCatModel.Token, out UserSession))
                {
                    HttpResponseModel.msg = string.Format("身份识别错误，请重新登录！");
                    return Json(HttpResponseModel);
                }
                #endregion

                #region 查询客户
                var list = MerchandiseCatDALHelper.MerchandiseCatGetCustomerList(MerchandiseCatModel);
                // count is always set here and equals the number of returned rows, since this list
                // is never paged.
                HttpResponseModel.count = list.Count;
                HttpResponseModel.code = HttpResponseCode.Success;
                HttpResponseModel.data = list;
                #endregion
            }
            catch (Exception ex)
            {
                HttpResponseModel.msg = string.Format("查询客户失败：{0}！", ex.Message);
                CommonController.WriteErroLog(UserSession, ErrorLogType.QueryWayBill, "", false, CommonFunctionHelper.GetExceptionMessage(ex));
            }
            return Json(HttpResponseModel);
        }
        /// <summary>
        /// 推送
        /// </summary>
        /// <param name="MerchandiseCatModel"></param>
        /// <returns></returns>
        [HttpPost]
        public IHttpActionResult Push(MerchandiseCatModel MerchandiseCatModel)
        {
            HttpResponseModel HttpResponseModel = new HttpResponseModel();
            HttpResponseModel.code = HttpResponseCode.Fail;
            UserSession UserSession = new UserSession();
            try
            {
                #region 验证用户
                if (!CommonFunctionHelper.ValidSession(MerchandiseCatModel.Token, out UserSession))
                {
                    HttpResponseModel.msg = string.Format("身份识别错误，请重新登录！");
                    return Json(HttpResponseModel);
                }
                #endregion

                #region 推送

                // The DAL reports its outcome as a string, and only the exact, case-sensitive
                // value "true" counts as success; "True", null or any other text goes to the
                // failure branch.
                var res = MerchandiseCatDALHelper.Push(MerchandiseCatModel, UserSession);
                if (res == "true")
                {
                    HttpResponseModel.code = HttpResponseCode.Success;
                }
                else
                {
                    HttpResponseModel.code = HttpResponseCode.Fail;
                    // A failed push gets the fixed message "推送失败"; the DAL's returned string is
                    // not passed back to the client.
                    HttpResponseModel.msg = "推送失败";
                }

                #endregion
            }
            catch (Exception ex)
            {
                HttpResponseModel.msg = string.Format("推送失败失败：{0}！", ex.Message);
                CommonController.WriteErroLog(UserSession, ErrorLogType.QueryWayBill, "", false, CommonFunctionHelper.GetExceptionMessage(ex));
            }
            return Json(HttpResponseModel);
        }
        /// <summary>
        /// 删除
        /// </summary>
        /// <param name="MerchandiseCatModel"></param>
        /// <returns></returns>
        [HttpPost]
        public IHttpActionResult Delete(MerchandiseCatModel MerchandiseCatModel)
        {
            HttpResponseModel HttpResponseModel = new HttpResponseModel();
            HttpResponseModel.code = HttpResponseCode.Fail;
            UserSession UserSession = new UserSession();
            try
            {
                #region 验证用户
                if (!CommonFunctionHelper.ValidSession(MerchandiseCatModel.Token, out UserSession))
                {
                    HttpResponseModel.msg = string.Format("身份识别错误，请重新登录！");
                    return Json(HttpResponseModel);
                }
                #endregion

                #region 删除

                // A false result from the DAL, with no exception, gives code Fail and the fixed
                // message "删除失败".
                bool res = MerchandiseCatDALHelper.Delete(MerchandiseCatModel);
                if (res)
                {
                    HttpResponseModel.code = HttpResponseCode.Success;
                }
                else
                {
                    HttpResponseModel.code = HttpResponseCode.Fail;
                    HttpResponseModel.msg = "删除失败";
                }

                #endregion
            }
            catch (Exception ex)
            {
                HttpResponseModel.msg = string.Format("删除失败：{0}！", ex.Message);
                CommonController.WriteErroLog(UserSession, ErrorLogType.QueryWayBill, "", false, CommonFunctionHelper.GetExceptionMessage(ex));
            }
            return Json(HttpResponseModel);
        }
        /// <summary>
        /// 添加
        /// </summary>
        /// <param name="MerchandiseCatModel"></param>
        /// <returns></returns>
        [HttpPost]
        public IHttpActionResult Add(MerchandiseCatModel MerchandiseCatModel)
        {
            HttpResponseModel HttpResponseModel = new HttpResponseModel();
            HttpResponseModel.code = HttpResponseCode.Fail;
            UserSession UserSession = new UserSession();
            try
            {
                #region 验证用户
                if (!CommonFunctionHelper.ValidSession(MerchandiseCatModel.Token, out UserSession))
                {
                    HttpResponseModel.msg = string.Format("身份识别错误，请重新登录！");
                    return Json(HttpResponseModel);
                }
                #endregion

                #region 添加

                // As with Delete, only a false result without an exception reaches the "添加失败"
                // branch, and thrown errors are reported through the catch below.
                var res = MerchandiseCatDALHelper.Add(MerchandiseCatModel);
                if (res)
                {
                    HttpResponseModel.code = HttpResponseCode.Success;
                }
                else
                {
                    HttpResponseModel.code = HttpResponseCode.Fail;
                    HttpResponseModel.msg = "添加失败";
                }

                #endregion
            }
            catch (Exception ex)
            {
                HttpResponseModel.msg = string.Format("添加失败：{0}！", ex.Message);
                CommonController.WriteErroLog(UserSession, ErrorLogType.QueryWayBill, "", false, CommonFunctionHelper.GetExceptionMessage(ex));
            }
            return Json(HttpResponseModel);
        }


    }
}
