/*
 * Holds the HTTP POST endpoints that query and change waybills and their costs, logs, photos,
 * invoices and cargo volumes, plus two endpoints that upload a file or video to object storage.
 * Each endpoint starts with a Fail response and resolves the caller's token to a UserSession with
 * CommonFunctionHelper. On an invalid token it returns at once; otherwise it hands the request
 * model, and often the session, to WayBillDALHelper. It maps the DAL result or any exception onto
 * the JSON reply. Most catch blocks also pass the session and exception text to
 * CommonController.WriteErroLog.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Http;
using MIROVIA.Services.YN.Library;
using MIROVIA.Services.YN.Model;
using MIROVIA.Services.YN.DAL;
 
namespace MIROVIA.Services.YN.WebApi.Controllers
{
    public partial class WayBillController : ApiController
    {
       /// <summary>
       /// 查询运单成本信息
       /// </summary>
        [HttpPost]
        public IHttpActionResult QueryWayBillCost(V_WayBillModelCost v_WayBillModelCost)
        {
            // Starting as Fail means any early return, and any path that never reaches the success
            // assignment, reports failure to the client.
            HttpResponseModel responseModel = new HttpResponseModel();//定义返回模型
            responseModel.code = HttpResponseCode.Fail;

            // Created up front so the catch block has a session object to log with if an exception
            // occurs before the session check replaces it.
            UserSession userSession = new UserSession();//定义操作用户信息

            try
            {
                //验证Session
                if (!CommonFunctionHelper.ValidSession(v_WayBillModelCost.Token, out userSession))
                {
                    // Returning here skips the DAL call entirely, so an unrecognised token never
                    // reaches the query.
                    responseModel.msg = string.Format("身份识别错误，请重新登录！");
                    return Json(responseModel);
                }
                if (CommonFunctionHelper.ValidSession(v_WayBillModelCost.Token, out userSession))
                {
                    // Looks up the logged-in staff record by user id to see whether that user
                    // holds the 销售员 post.
                    StaffModel model = new StaffModel();
                    model.Id = userSession.UserId;
                    List<StaffModel> modelList = UserDALHelper.QueryStaffInfo(model);
                    bool isSaler = false;
                    if (modelList != null && modelList.Count>0)
                    {
                        // Only the first record returned is inspected; the loop stops at the first
                        // post whose name matches exactly.
                        for (int i = 0; i < modelList[0].Post.Count; i++)
                        {
                            if (modelList[0].Post[i].PostName == "销售员")
                            {
                                isSaler = true;
                                break;
                            }
                        }
                    }
                    if (isSaler)
                    {
                        // For a matching user, the filter model sent to the query carries that
                        // user's own id as SalerId; any other user's SalerId is left as the client
                        // sent it.
                        v_WayBillModelCost.SalerId = userSession.UserId;
                    }
                   
                }
            

                // The session is passed along with the filter, so the DAL receives both the
                // request criteria and the caller's identity.
                List<V_WayBillModelCost> lstV_WayBillModel = WayBillDALHelper.QueryWayBillCost(v_WayBillModelCost, userSession);


                //分页数据
                if (v_WayBillModelCost.page > 0 && v_WayBillModelCost.limit > 0)
                {
                    // The total is taken before slicing so the client can compute the page count;
                    // when page or limit is zero or negative, count is not set and the whole list
                    // is returned.
                    responseModel.count = lstV_WayBillModel.Count();
                    // Pages are 1-based: page 3 with limit 20 skips 40 rows and takes up to 20, so
                    // rows 41 to 60 are returned; a page past the end yields an empty list.
                    lstV_WayBillModel = lstV_WayBillModel.Skip((v_WayBillModelCost.page - 1) * v_WayBillModelCost.limit).Take((v_WayBillModelCost.limit)).ToList();
                }

                responseModel.code = HttpResponseCode.Success;
                responseModel.data = lstV_WayBillModel;
            }
            catch (Exception ex)
            {
                // The exception text goes back to the client, while the log entry below records
                // the fuller message from GetExceptionMessage.
                responseModel.msg = string.Format("查询运单成本信息失败：{0}！", ex.Message);

                CommonController.WriteErroLog(userSession, ErrorLogType.QueryWayBill, "",false, CommonFunctionHelper.GetExceptionMessage(ex));
            }

            return Json(responseModel);
        }

        /// <summary>
        /// 撤销出货
        /// </summary>
        [HttpPost]
        public IHttpActionResult CancelShipmentWayBill(WayBillModel wayBillModel)
        {
            // Same Fail-first pattern: success is reported only when the DAL call returns true.
            HttpResponseModel responseModel = new HttpResponseModel();//定义返回模型
            responseModel.code = HttpResponseCode.Fail;

            UserSession userSession = new UserSession();//定义操作用户信息

            try
            {
                //验证Session
                if (!CommonFunctionHelper.ValidSession(wayBillModel.Token, out userSession))
                {
                    responseModel.msg = string.Format("身份识别错误，请重新登录！");
                    return Json(responseModel);
                }


                // The DAL receives the waybill and the session; a false result leaves the reply as
                // Fail with no message set.
                bool result = WayBillDALHelper.CancelShipmentWayBill(wayBillModel, userSession);
                if (result)
                {
                    responseModel.code = HttpResponseCode.Success;
                    responseModel.msg = "撤销出货成功！";
                }
            }
            catch (Exception ex)
            {
                // Unlike the other endpoints, the raw exception message is returned with no prefix
                // text.
                responseModel.msg = string.Format("{0}", ex.Message);

                CommonController.WriteErroLog(userSession, ErrorLogType.ModifyWayBill, "",false, CommonFunctionHelper.GetExceptionMessage(ex));
            }

            return Json(responseModel);
        }


         /// <summary>
        /// 删除收货单信息
        /// </summary>
        [HttpPost]
        public IHttpActionResult DeleteWayBill(WayBillModel wayBillModel)
        {
            // Fail-first response, as in the other endpoints.
            HttpResponseModel responseModel = new HttpResponseModel();//定义返回模型
            responseModel.code = HttpResponseCode.Fail;

            UserSession userSession = new UserSession();//定义操作用户信息

            try
            {
                //验证Session
                if (!CommonFunctionHelper.ValidSession(wayBillModel.Token, out userSession))
                {
                    responseModel.msg = string.Format("身份识别错误，请重新登录！");
                    return Json(responseModel);
                }

                // After the token is accepted, only a session whose PostName equals 管理员 exactly
                // may continue; everyone else gets a permission message and the DAL is not called.
                if (userSession.PostName != "管理员")
                {
                    responseModel.msg = string.Format("管理员才有权限删除收货单！");
                    return Json(responseModel);
                }
                // A false result leaves the reply as Fail with no message set.
                bool result = WayBillDALHelper.DeleteWayBill(userSession, wayBillModel);
                if (result)
                {
                    responseModel.code = HttpResponseCode.Success;
                    responseModel.msg = "删除成功！";
                }
            }
            catch (Exception ex)
            {
                responseModel.msg = string.Format("删除失败：{0}！", ex.Message);

                CommonController.WriteErroLog(userSession, ErrorLogType.ModifyWayBill, "",false, CommonFunctionHelper.GetExceptionMessage(ex));
            }

            return Json(responseModel);
        }

            /// <summary>
        /// 查询订单操作日志信息
        /// </summary>
        [HttpPost]
        public IHttpActionResult QueryOrderOperateLog(V_OperationLogModel v_OperationLogModel)
        {
            // Fail-first response; the log query runs only after the token is validated.
            HttpResponseModel responseModel = new HttpResponseModel();//定义返回模型
            responseModel.code = HttpResponseCode.Fail;

            UserSession userSession = new UserSession();//定义操作用户信息

            try
            {
                //验证Session
                if (!CommonFunctionHelper.ValidSession(v_OperationLogModel.Token, out userSession))
                {
                    responseModel.msg = string.Format("身份识别错误，请重新登录！");
                    return Json(responseModel);
                }
                // The request model is the only input to the query; the session is used just for
                // the token check and for error logging.
                List<V_OperationLogModel> lstV_OperationLogModel = WayBillDALHelper.QueryOrderOperateLog(v_OperationLogModel);

                responseModel.code = HttpResponseCode.Success;
                // The list is returned unpaged.
                responseModel.data = lstV_OperationLogModel;
            }
            catch (Exception ex)
            {
                responseModel.msg = string.Format("查询订单操作日志信息失败：{0}！", ex.Message);

                CommonController.WriteErroLog(userSession, ErrorLogType.QueryWayBill, "",false, CommonFunctionHelper.GetExceptionMessage(ex));
            }

            return Json(responseModel);
        }


        /// <summary>
        /// 修改单号
        /// </summary>
        [HttpPost]
        public IHttpActionResult ChangeTrackNO(WayBillModel wayBillModel)
        {
            // Fail-first response, as in the other endpoints.
            HttpResponseModel responseModel = new HttpResponseModel();//定义返回模型
            responseModel.code = HttpResponseCode.Fail;
            
            UserSession userSession = new UserSession();//定义操作用户信息

            try
            {
                //验证Session
                if (!CommonFunctionHelper.ValidSession(wayBillModel.Token, out userSession))
                {
                    // When the token does not validate and no session came back, a session is
                    // built whose UserId is the request's CustomerId; Convert.ToInt32 throws on a
                    // non-numeric value, which lands in the catch below.
                    if (userSession == null)
                    {
                        userSession = new UserSession();
                         userSession.UserId = Convert.ToInt32(wayBillModel.CustomerId);
                    }
                }

                bool result = false;

                if (result)
                {
                    responseModel.code = HttpResponseCode.Success;
                    responseModel.msg = "修改成功！";
                }
            }
            catch (Exception ex)
            {
                responseModel.msg = string.Format("修改失败：{0}！", ex.Message);

                CommonController.WriteErroLog(userSession, ErrorLogType.ModifyWayBill, "",false, CommonFunctionHelper.GetExceptionMessage(ex));
            }

            return Json(responseModel);
        }
         /// <summary>
        /// 关联客户
        /// </summary>
        [HttpPost]
        public IHttpActionResult RelateCustomer(WayBillModels wayBillModels)
        {
            // Fail-first response; success depends on the DAL call below.
            HttpResponseModel responseModel = new HttpResponseModel();//定义返回模型
            responseModel.code = HttpResponseCode.Fail;
            
            UserSession userSession = new UserSession();//定义操作用户信息

            try
            {
                //验证Session
                if (!CommonFunctionHelper.ValidSession(wayBillModels.Token, out userSession))
                {
                    responseModel.msg = string.Format("身份识别错误，请重新登录！");
                    return Json(responseModel);
                }
             
                // LoginCompany is derived from the lower-cased request URL via CommonCache, so the
                // same token can map to a different company depending on which address the call
                // arrived at; it must be set before the session is handed to the DAL.
                userSession.LoginCompany = CommonCache.GetCompanyName(this.ControllerContext.Request.RequestUri.ToString().ToLower());

                 // A false result leaves the reply as Fail with no message set.
                 bool result = WayBillDALHelper.RelateCustomer(userSession,wayBillModels);


                if (result)
                {
                    responseModel.code = HttpResponseCode.Success;
                    responseModel.msg = "关联客户成功";
                }
            }
            catch (Exception ex)
            {
                responseModel.msg = string.Format("关联客户失败：{0}！", ex.Message);

                CommonController.WriteErroLog(userSession, ErrorLogType.ModifyWayBill, "",false, CommonFunctionHelper.GetExceptionMessage(ex));
            }

            return Json(responseModel);
        }

        /// <summary>
        /// 审核/反审核成本费用
        /// </summary>
        [HttpPost]
        public IHttpActionResult AuditWaybillCost(ForbiddenModel forbiddenModel)
        {
            // Fail-first response for both audit and un-audit, which share this endpoint.
            HttpResponseModel responseModel = new HttpResponseModel();//定义返回模型
            responseModel.code = HttpResponseCode.Fail;
            UserSession userSession = new UserSession();//定义操作用户信息

            try
            {
                //验证Session
                if (!CommonFunctionHelper.ValidSession(forbiddenModel.Token, out userSession))
                {
                    responseModel.msg = string.Format("身份识别错误，请重新登录！");
                    return Json(responseModel);
                }

                // Which action to perform is decided by the DAL from the ForbiddenModel.
                bool result = WayBillDALHelper.AuditWaybillCost(userSession,forbiddenModel);

                if (result)
                {
                    responseModel.code = HttpResponseCode.Success;
                    responseModel.msg = "操作成功！";
                }
                else
                {
                    // The only endpoint here that returns a message when the DAL reports false
                    // rather than throwing.
                    responseModel.msg = "审核/反审核成本费用，请联系管理员！";
                }
            }
            catch (Exception ex)
            {
                responseModel.msg = string.Format("审核/反审核成本费用：{0}！", ex.Message);

                CommonController.WriteErroLog(userSession, ErrorLogType.ModifyShippingMarks, "",false, CommonFunctionHelper.GetExceptionMessage(ex));
            }

            return Json(responseModel);
        }

         /// <summary>
        /// 关联业务员
        /// </summary>
        [HttpPost]
        public IHttpActionResult RelateSaler(WayBillModels wayBillModels)
        {
            // Fail-first response; this endpoint does not set LoginCompany before calling the DAL.
            HttpResponseModel responseModel = new HttpResponseModel();//定义返回模型
            responseModel.code = HttpResponseCode.Fail;
            UserSession userSession = new UserSession();//定义操作用户信息

            try
            {
                //验证Session
                if (!CommonFunctionHelper.ValidSession(wayBillModels.Token, out userSession))
                {
                    responseModel.msg = string.Format("身份识别错误，请重新登录！");
                    return Json(responseModel);
                }

                 // A false result leaves the reply as Fail with no message set.
                 bool result = WayBillDALHelper.RelateSaler(userSession,wayBillModels);


                if (result)
                {
                    responseModel.code = HttpResponseCode.Success;
                    responseModel.msg = "关联业务员成功";
                }
            }
            catch (Exception ex)
            {
                responseModel.msg = string.Format("关联业务员失败：{0}！", ex.Message);

                CommonController.WriteErroLog(userSession, ErrorLogType.ModifyWayBill, "",false, CommonFunctionHelper.GetExceptionMessage(ex));
            }

            return Json(responseModel);
        }

        /// <summary>
        /// 打印拣货标签
        /// </summary>
        [HttpPost]
        public IHttpActionResult PrintPickingLabel(BatchWaybillModel batchWaybillModel)
        {
            // Fail-first response; a successful reply carries the DAL's string in msg rather than
            // in data.
            HttpResponseModel responseModel = new HttpResponseModel();//定义返回模型
            responseModel.code = HttpResponseCode.Fail;
            UserSession userSession = new UserSession();//定义操作用户信息

            try
            {
                //验证Session
                if (!CommonFunctionHelper.ValidSession(batchWaybillModel.Token, out userSession))
                {
                    responseModel.msg = string.Format("身份识别错误，请重新登录！");
                    return Json(responseModel);
                }

                // LoginCompany comes from the request URL and must be set before the session
                // reaches the export call.
                userSession.LoginCompany = CommonCache.GetCompanyName(this.ControllerContext.Request.RequestUri.ToString().ToLower());

                // Success is decided by the returned string: any non-blank value is passed to the
                // client in msg, and a null, empty or whitespace-only value leaves the reply as
                // Fail with no message.
                string result = WayBillDALHelper.ExportPickingLabel(userSession,batchWaybillModel);

                if (!string.IsNullOrWhiteSpace(result))
                {
                    responseModel.code = HttpResponseCode.Success;
                    responseModel.msg = result;
                }
            }
            catch (Exception ex)
            {
                responseModel.msg = string.Format("打印失败：{0}！", ex.Message);

                CommonController.WriteErroLog(userSession, ErrorLogType.ModifyExpress, "",false, CommonFunctionHelper.GetExceptionMessage(ex));
            }

            return Json(responseModel);
        }

        /// <summary>
        /// 文件上传
        /// </summary>
        [HttpPost]
       public IHttpActionResult uploadfile()
        {
            // Only the first posted file is handled; with none, a reply with code 0 is returned
            // without touching disk or storage.
            if (HttpContext.Current.Request.Files.Count > 0)
            {
                try
                {
                    // Reads the multipart upload straight from HttpContext.Current rather than
                    // binding it to a parameter.
                    var mfile = HttpContext.Current.Request.Files[0];
                    string fileName = mfile.FileName ?? "";
                    // The local temp path is built from the client's file name but confined to
                    // ~/Image/; an invalid name throws ArgumentException, which the catch below
                    // returns as msg.
                    string filepath = GetImageFolderPath(HttpContext.Current.Server.MapPath("~/Image/"), mfile.FileName);
                    // The limit is 10,000,000 bytes, checked before anything is written to disk; a
                    // file of exactly that size is accepted.
                    if (mfile.ContentLength > 10000000)
                    {
                        return Json(new { code = HttpResponseCode.Fail, msg = "图片文件太大,上传的图片文件不可大于10M" });
                    }
                    // The file is first saved locally because OSSHelper.PutObject is given a file
                    // path, not a stream.
                    mfile.SaveAs(filepath);
                    Random rd = new Random();
                    // An empty client name falls back to .png; a name with no extension yields an
                    // empty extension, not .png.
                    string ext = string.IsNullOrEmpty(fileName) ? ".png" : Path.GetExtension(fileName);
                    // The storage key joins a random int, the byte size and a 20-digit timestamp
                    // (date, time and six fractional digits); for random 734, size 2048 and a.jpg
                    // it is WayBill7342048 followed by the timestamp and .jpg.
                    fileName = "WayBill"+ rd.Next().ToString()+mfile.ContentLength.ToString()+DateTime.Now.ToString("yyyyMMddHHmmssffffff") + ext;
                   // The upload uses the generated key, so the client's file name is not kept in
                   // storage.
                   bool isPut = OSSHelper.PutObject(fileName, filepath);
                    // The local copy is removed right after the upload attempt, whether or not the
                    // upload succeeded.
                    DAL.DRANEVIK.fileoperate.DeleteFile(filepath);
                    string host = ConfigHelper.GetConfigValue(ConfigKey.OSSSrvFileVisitUrl);
                    // The public address is plain concatenation with no separator inserted, so the
                    // configured OSSSrvFileVisitUrl value supplies any trailing slash.
                    string filetype = host + fileName;
                    // On success the client gets the storage key in data, the full address in
                    // fileType, and the byte size appended to msg.
                    if(isPut  )
                    return Json(new { code = HttpResponseCode.Success, msg = "上传成功" + mfile.ContentLength.ToString(),data = fileName ,fileType=filetype });
                    else
                    return Json(new { code = HttpResponseCode.Fail, msg =  "上传失败" });

                }
                catch (Exception ex)
                {
                    // Exceptions are returned as msg without writing to the error log.
                    return Json(new { code = HttpResponseCode.Fail, msg = ex.Message });
                }

            }
            else
            {
                return Json(new { code = 0, msg = "上传图片失败" });
            }

        }

        /// <summary>
        /// 视频上传
        /// </summary>
        [HttpPost]
        public IHttpActionResult uploadVideofile()
        {
            // Only the first posted file is handled; with none, a reply with code 0 is returned.
            if (HttpContext.Current.Request.Files.Count > 0)
            {
                try
                {
                    var mfile = HttpContext.Current.Request.Files[0];
                    string fileName = mfile.FileName ?? "";
                    // The temp path is confined to ~/Image/ by GetImageFolderPath, which throws on
                    // a name that resolves elsewhere.
                    string filepath = GetImageFolderPath(HttpContext.Current.Server.MapPath("~/Image/"), mfile.FileName);
                    // Same 10,000,000-byte ceiling as image uploads, checked before the file is
                    // saved.
                    if (mfile.ContentLength > 10000000)
                    {
                        return Json(new { code = HttpResponseCode.Fail, msg = "视频文件太大,上传的视频文件不可大于10M" });
                    }
                    mfile.SaveAs(filepath);
                    // An empty client name falls back to .mp4; otherwise the client's own
                    // extension is kept as given.
                    string ext = string.IsNullOrEmpty(fileName) ? ".mp4" : Path.GetExtension(fileName);
                    // The key is WayBill plus the 20-digit timestamp and the extension, with no
                    // random or size part.
                    fileName = "WayBill" + DateTime.Now.ToString("yyyyMMddHHmmssffffff") + ext;
                   bool isPut= OSSHelper.PutObject(fileName, filepath);
                    string host = ConfigHelper.GetConfigValue(ConfigKey.OSSSrvFileVisitUrl);
                    string filetype = host + fileName;
                    // The local copy is deleted after the upload and the address lookup, whatever
                    // the upload result.
                    DAL.DRANEVIK.fileoperate.DeleteFile(filepath);
                      if (isPut)
                          return Json(new { code = HttpResponseCode.Success, msg = "上传成功" + mfile.ContentLength.ToString(), data = fileName, fileType = filetype });
                      else
                          return Json(new { code = HttpResponseCode.Fail, msg = "上传失败" });


                }
                catch (Exception ex)
                {
                    // Exceptions are returned as msg with code 1 and are not logged.
                    return Json(new { code = 1, msg = ex.Message });

                }

            }
            else
            {
                return Json(new { code = 0, msg = "上传图片失败" });
            }

        }

        /// <summary>
        /// Turns a client file name into an absolute path inside baseFolder; Path.GetFileName
        /// strips any directory parts, so ..\..\web.config becomes web.config under the folder, and
        /// the prefix check rejects anything that still resolves outside it.
        /// </summary>
        private static string GetImageFolderPath(string baseFolder, string fileName)
        {
            string fullBase = Path.GetFullPath(baseFolder);
            // The trailing separator keeps the prefix test exact: without it, a base of
            // C:\site\Image would also match C:\site\ImageOld\x.png.
            if (!fullBase.EndsWith(Path.DirectorySeparatorChar.ToString()))
                fullBase += Path.DirectorySeparatorChar;
            string fullPath = Path.GetFullPath(Path.Combine(fullBase, Path.GetFileName(fileName ?? "")));
            if (!fullPath.StartsWith(fullBase, StringComparison.OrdinalIgnoreCase))
                throw new ArgumentException("文件名无效");
            return fullPath;
        }

        /// <summary>
        /// 验货
        /// </summary>
        /// <param name="waybillPhotoModel">运单model</param>
        [HttpPost]
        public IHttpActionResult WaybillInspection(WaybillPhotoModel waybillPhotoModel)
        {

            // Fail-first response; the inspection runs only after the token is validated.
            HttpResponseModel responseModel = new HttpResponseModel();//定义返回模型
            responseModel.code = HttpResponseCode.Fail;
            UserSession userSession = new UserSession();//定义操作用户信息

            try
            {
                //验证Session
                if (!CommonFunctionHelper.ValidSession(waybillPhotoModel.Token, out userSession))
                {
                    responseModel.msg = string.Format("身份识别错误，请重新登录！");
                    return Json(responseModel);
                }

                // Only the photo model is passed to the DAL; the session is used just for the
                // token check and for error logging.
                bool result = WayBillDALHelper.WaybillInspection(waybillPhotoModel);
                if (result == true)
                {
                    responseModel.code = HttpResponseCode.Success;
                    responseModel.msg = "验货成功";
                }
            }
            catch (Exception ex)
            {
                responseModel.msg = string.Format("验货失败：{0}！", ex.Message);

                CommonController.WriteErroLog(userSession, ErrorLogType.ModifyWayBill, "",false, CommonFunctionHelper.GetExceptionMessage(ex));
            }

            return Json(responseModel);
        }

        /// <summary>
        /// 查询验货照片
        /// </summary>
        /// <param name="waybillPhotoModel">运单model</param>
        [HttpPost]
        public IHttpActionResult QueryWaybillPhoto(WaybillPhotoModel waybillPhotoModel)
        {

            // Fail-first response, as in the other endpoints.
            HttpResponseModel responseModel = new HttpResponseModel();//定义返回模型
            responseModel.code = HttpResponseCode.Fail;
            UserSession userSession = new UserSession();//定义操作用户信息

            try
            {
                 // Accepts either an internal or an external token: ExternalValidSession is tried
                 // only when ValidSession fails, and its out value then replaces userSession.
                 if (!CommonFunctionHelper.ValidSession(waybillPhotoModel.Token, out userSession)&&!CommonFunctionHelper.ExternalValidSession(waybillPhotoModel.Token, out userSession))
                {
                    responseModel.msg = string.Format("身份识别错误，请重新登录！");
                    return Json(responseModel) ;
                }
                 List<WaybillPhotoModel> photomodel = WayBillDALHelper.QueryWaybillPhoto(waybillPhotoModel);
                 // Success is reported whenever the query does not throw, including when it
                 // returns an empty list.
                 responseModel.code = HttpResponseCode.Success;
                 responseModel.data = photomodel;
                
            }
            catch (Exception ex)
            {
                // Errors here are returned to the client but not written to the error log.
                responseModel.msg = string.Format("{0}！", ex.Message);
            }

            return Json(responseModel);
        }

        /// <summary>
        /// 导入发票信息
        /// </summary>
        /// <param name="importWayBill">运单model</param>
        [HttpPost]
        public IHttpActionResult ImportWayBillInvoice(ImportWayBillModel importWayBill)
        {
            // Fail-first response; success is set whenever the import does not throw.
            HttpResponseModel responseModel = new HttpResponseModel();//定义返回模型
            responseModel.code = HttpResponseCode.Fail;
            UserSession userSession = new UserSession();

            try
            {
                //验证Session
                if (!CommonFunctionHelper.ValidSession(importWayBill.Token, out userSession))
                {
                    responseModel.msg = string.Format("身份识别错误，请重新登录！");
                    return Json(responseModel);
                }
                // The creator id always comes from the session, overriding any value the client
                // sent.
                importWayBill.CreaterId = userSession.UserId;
                BatchWaybillDeclare td = WayBillDALHelper.ImportWayBillInvoice(importWayBill);
                // Success does not depend on the returned BatchWaybillDeclare; it is sent back in
                // data as returned.
                responseModel.code = HttpResponseCode.Success;

                responseModel.msg = "导入发票信息成功！";
                responseModel.data = td;

            }
            catch (Exception ex)
            {
                // Errors here are returned to the client but not written to the error log.
                responseModel.msg = "导入发票信息失败：" + ex.Message + "！";
            }

            return Json(responseModel);
        }

        /// <summary>
        /// 批量添加/修改发票运单绑定信息
        /// </summary>
        /// <param name="batchWaybillDeclare">运单model</param>
        [HttpPost]
        public IHttpActionResult BatchAddWaybillInvoice(BatchWaybillDeclare batchWaybillDeclare)
        {
            // Fail-first response; success requires the DAL to return true.
            HttpResponseModel responseModel = new HttpResponseModel();//定义返回模型
            responseModel.code = HttpResponseCode.Fail;
            UserSession userSession = new UserSession();

            try
            {
                //验证Session
                if (!CommonFunctionHelper.ValidSession(batchWaybillDeclare.Token, out userSession))
                {
                    responseModel.msg = string.Format("身份识别错误，请重新登录！");
                    return Json(responseModel);
                }
                // Only the declare model is passed to the DAL; the session is used for the token
                // check and error logging.
                bool result =WayBillDALHelper.BatchAddWaybillInvoice(batchWaybillDeclare);
                if (result == true)
                {
                    responseModel.code = HttpResponseCode.Success;
                    responseModel.msg = "导入成功";
                }
            }
            catch (Exception ex)
            {
                responseModel.msg = string.Format("导入失败：{0}！", ex.Message);

                CommonController.WriteErroLog(userSession, ErrorLogType.ModifyWayBill, "",false, CommonFunctionHelper.GetExceptionMessage(ex));
            }

            return Json(responseModel);
        }

        /// <summary>
        /// 收货
        /// </summary>
        /// <param name="wayBillVolumeModel">运单model</param>
        [HttpPost]
        public IHttpActionResult WayBillReceiving(WayBillVolumeModel wayBillVolumeModel)
        {
            // Fail-first response, as in the other endpoints.
            HttpResponseModel responseModel = new HttpResponseModel();//定义返回模型
            responseModel.code = HttpResponseCode.Fail;
            UserSession userSession = new UserSession();

            try
            {
                //验证Session
                if (!CommonFunctionHelper.ValidSession(wayBillVolumeModel.Token, out userSession)&& !CommonFunctionHelper.ExternalValidSession(wayBillVolumeModel.Token, out userSession))
                {
                    responseModel.msg = string.Format("身份识别错误，请重新登录！");
                    return Json(responseModel);
                }
                   // LoginCompany is taken from the request URL after the session is chosen, so it
                   // applies to internal and external callers alike.
                   userSession.LoginCompany = CommonCache.GetCompanyName(this.ControllerContext.Request.RequestUri.ToString().ToLower());
                // A false result leaves the reply as Fail with no message set.
                bool result = WayBillDALHelper.WayBillReceiving(wayBillVolumeModel,userSession);
                if (result == true)
                {
                    responseModel.code = HttpResponseCode.Success;
                    responseModel.msg = "收货成功";
                }
            }
            catch (Exception ex)
            {
                responseModel.msg = string.Format("收货失败：{0}！", ex.Message);

                CommonController.WriteErroLog(userSession, ErrorLogType.ModifyWayBill, "",false, CommonFunctionHelper.GetExceptionMessage(ex));
            }

            return Json(responseModel);
        }

         /// <summary>
        /// 修改运单货物信息
        /// </summary>
        /// <param name="wayBillVolumeModel">运单model</param>
        [HttpPost]
        public IHttpActionResult ModifyWayBillVolume(WayBillVolumeModel wayBillVolumeModel)
        {
            // Fail-first response, as in the other endpoints.
            HttpResponseModel responseModel = new HttpResponseModel();//定义返回模型
            responseModel.code = HttpResponseCode.Fail;
            UserSession userSession = new UserSession();

            try
            {
                //验证Session
                if (!CommonFunctionHelper.ValidSession(wayBillVolumeModel.Token, out userSession)&& !CommonFunctionHelper.ExternalValidSession(wayBillVolumeModel.Token, out userSession))
                {
                    responseModel.msg = string.Format("身份识别错误，请重新登录！");
                    return Json(responseModel);
                }
                
                // LoginCompany must be set before the session is handed to the DAL.
                userSession.LoginCompany = CommonCache.GetCompanyName(this.ControllerContext.Request.RequestUri.ToString().ToLower());

                // A false result leaves the reply as Fail with no message set.
                bool result = WayBillDALHelper.ModifyWayBillVolume(wayBillVolumeModel, userSession);
                if (result == true)
                {
                    responseModel.code = HttpResponseCode.Success;
                    responseModel.msg = "修改运单货物信息成功";
                }
            }
            catch (Exception ex)
            {
                responseModel.msg = string.Format("修改运单货物信息失败：{0}！", ex.Message);

                CommonController.WriteErroLog(userSession, ErrorLogType.ModifyWayBill, "",false, CommonFunctionHelper.GetExceptionMessage(ex));
            }

            return Json(responseModel);
        }

        /// <summary>
        /// 删除运单运单货物信息
        /// </summary>
        [HttpPost]
        public IHttpActionResult DeleteWayBillVolume(WayBillVolumeModel wayBillVolumeModel)
        {
            // Fail-first response; unlike the receiving and modify endpoints, only an internal
            // token is accepted here.
            HttpResponseModel responseModel = new HttpResponseModel();//定义返回模型
            responseModel.code = HttpResponseCode.Fail;

            UserSession userSession = new UserSession();//定义操作用户信息

            try
            {
                //验证Session
                if (!CommonFunctionHelper.ValidSession(wayBillVolumeModel.Token, out userSession))
                {
                    responseModel.msg = string.Format("身份识别错误，请重新登录！");
                    return Json(responseModel);
                }
                   // LoginCompany comes from the request URL and is set before the DAL call.
                   userSession.LoginCompany = CommonCache.GetCompanyName(this.ControllerContext.Request.RequestUri.ToString().ToLower());

                 // A false result leaves the reply as Fail with no message set.
                 bool result = WayBillDALHelper.DeleteWayBillVolume(userSession, wayBillVolumeModel);
                if (result)
                {
                    responseModel.code = HttpResponseCode.Success;
                    responseModel.msg = "删除成功！";
                }
            }
            catch (Exception ex)
            {
                responseModel.msg = string.Format("删除失败：{0}！", ex.Message);

                // Errors are logged under the same ModifyWayBill type used by the other waybill
                // change endpoints.
                CommonController.WriteErroLog(userSession, ErrorLogType.ModifyWayBill, "",false, CommonFunctionHelper.GetExceptionMessage(ex));
            }

            return Json(responseModel);
        }

    }
}
