/*
 * Handles delivery sign-for work. It uploads a sign-for image to OSS storage or deletes one, and
 * it reads, inserts and scans waybill sign-for records through SigForDALHelpr. An upload first
 * saves the posted file under ~/Image/, sends it to OSS under a generated name, and then removes
 * the local copy. The record actions check the Token with ValidSession and return the DAL's
 * HttpResponseModel unchanged.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Web;
using System.Web.Http;
using MIROVIA.Services.YN.DAL;
using MIROVIA.Services.YN.DAL.DRANEVIK;
using MIROVIA.Services.YN.Library;
using ExcelHeper = MIROVIA.Services.YN.DAL.ExcelHeper;
using MIROVIA.Services.YN.Model;
using MIROVIA.Services.YN.Model.BD;
using MIROVIA.Services.YN.Model.DRANEVIK;
using System.IO;

namespace MIROVIA.Services.YN.WebApi
{
    public class SignForController : ApiController
    {
        //1---------------图片上传-----------------
        [HttpPost]
        public IHttpActionResult UpLoadSignForImage()
        {
            // Only the first posted file is used. With no file at all, the response is code 0 with
            // a failure text.
            if (HttpContext.Current.Request.Files.Count > 0)
            {
                try
                {
                    //文件
                    HttpPostedFile file = HttpContext.Current.Request.Files[0];//签收图片
                    //添加参数接收页面传过来的参数 判断是否存在file的参数
                    string filename = "SIG";
                    // A FileName form field, trimmed, replaces the default SIG prefix, and the
                    // prefix is then passed through ExcelHeper.RemoveSpecialCharacter.
                    if (!string.IsNullOrWhiteSpace(HttpContext.Current.Request.Form.Get("FileName")))
                        filename = HttpContext.Current.Request.Form.Get("FileName").Trim();
                    string fileNameAll = "";
                    string pathAll = HttpContext.Current.Server.MapPath("~/Image/");
                    if (!Directory.Exists(pathAll))//如果不存在就创建file文件夹
                    {
                        Directory.CreateDirectory(pathAll);
                    }
                    filename = ExcelHeper.RemoveSpecialCharacter(filename);
                    // The local copy keeps the client's file name, with Path.GetFileName dropping
                    // any directory part the browser sent.
                    pathAll = pathAll + Path.GetFileName(file.FileName);
                    file.SaveAs(pathAll);
                    // fileNameAll is still empty at this point, so the OSS name is always the
                    // prefix, then a 16-digit local timestamp down to hundredths of a second, then
                    // .png, whatever the uploaded type.
                    if (string.IsNullOrEmpty(fileNameAll))
                        fileNameAll = filename + DateTime.Now.ToString("yyyyMMddHHmmssff") + ".png";
                    //上传文件到oss
                    bool ok = Library.OSSHelper.PutObject(fileNameAll, pathAll);
                    //删除本地图片
                    fileoperate.DeleteFile(pathAll);
                    // The public URL is the configured OSS visit base followed by the object name,
                    // and both are returned on success.
                    string url = ConfigHelper.GetConfigValue(ConfigKey.OSSSrvFileVisitUrl);
                    string cover = url + fileNameAll;
                    if (ok)
                        return Json(new ResultModel<int, string, string, string>(0, "上传成功", fileNameAll, cover));
                    else
                        return Json(new ResultModel<int, string>(1, "上传失败"));
                }
                catch (Exception e)
                {
                    // Exceptions, including those from saving or uploading, return code 1 with the
                    // exception message.
                    return Json(new ResultModel<int, string>(1, e.Message));
                }
            }
            else
            {
                return Json(new ResultModel<int, string>(0, "上传图片失败"));
            }
        }

        //2-------------------删除图片------------------
        [HttpPost]
        public IHttpActionResult DeleteSignForImage(V_WayBillModel_SignFor _WayBillModel_SignFor)
        {
            // The fileName field is used as the OSS object key; here the result code is 1 for
            // deleted and 0 for not deleted.
            bool isAdd = OSSHelper.DeleteObject(_WayBillModel_SignFor.fileName);
            if (isAdd)
            {
                return Json(new ResultModel<int, string>(1, "删除成功"));
            }
            else
            {
                return Json(new ResultModel<int, string>(0, "删除失败"));
            }
        }

        /// <summary>
        /// 查询运单签收的信息
        /// </summary>
        /// <param name="_WayBillModel"></param>
        /// <returns></returns>
        [HttpPost]
        public IHttpActionResult SelectSignForMsg(V_WayBillModel_SignFor _WayBillModel)
        {
            HttpResponseModel result = new HttpResponseModel();
            // code 1 stands until replaced: on a bad token only msg is set, and otherwise the
            // whole result comes from the DAL.
            result.code = 1;
            UserSession session = new UserSession();
            if (!CommonFunctionHelper.ValidSession(_WayBillModel.Token, out session))
            {
                result.msg = "登录信息错误";
            }
            else
            {
                result = SigForDALHelpr.SelectSignForMsg(_WayBillModel, session);
            }
            return Json(result);
        }
        /// <summary>
        /// 添加客户手机端提交过来的签收信息
        /// </summary>
        /// <param name="_WayBillModel"></param>
        /// <returns></returns>
        [HttpPost]
        public IHttpActionResult InsertSignForMsg(V_WayBillModel_SignFor _WayBillModel)
        {
            HttpResponseModel result = new HttpResponseModel();
            result.code = 1;
            UserSession session = new UserSession();
            if (!CommonFunctionHelper.ValidSession(_WayBillModel.Token, out session))
            {
                result.msg = "登录信息错误";
            }
            else
            {
                _WayBillModel.IsPush = 0;
                // IsPush is 1 only when the lower-cased request URL contains the host fragment in
                // this check, and 0 otherwise; the flag travels to the DAL with the rest of the
                // model.
                if (ControllerContext.Request.RequestUri.ToString().ToLower().Contains("signfor-host.example"))
                {
                    _WayBillModel.IsPush = 1;
                }
                result = SigForDALHelpr.InsertSignForMsg(_WayBillModel, session);
            }
            return Json(result);
        }

        /// <summary>
        /// 发件扫描
        /// </summary>
        /// <param name="_WayBillModel"></param>
        /// <returns></returns>
        [HttpPost]
        public IHttpActionResult DeliveryScan(V_WayBillModel_SignFor _WayBillModel)
        {
            HttpResponseModel result = new HttpResponseModel();
            result.code = 1;
            UserSession session = new UserSession();
            if (!CommonFunctionHelper.ValidSession(_WayBillModel.Token, out session))
            {
                result.msg = "登录信息错误";
            }
            else
            {
                _WayBillModel.IsPush = 0;
                // Same host rule for IsPush as in InsertSignForMsg.
                if (ControllerContext.Request.RequestUri.ToString().ToLower().Contains("signfor-host.example"))
                {
                    _WayBillModel.IsPush = 1;
                }
                result = SigForDALHelpr.DeliveryScan(_WayBillModel, session);
            }
            return Json(result);
        }

    }
}
