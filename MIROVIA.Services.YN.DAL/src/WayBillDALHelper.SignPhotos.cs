/*
 * Waybill data-access operations on SQL Server through Dapper: batch-setting a category on waybill
 * detail rows, counting prints, voiding, storing and reading returned-warehouse photos, and single
 * or batch sign-for. Each method opens its own SqlConnection from ConfigHelper, checks its input
 * and the waybill's current status, runs its SQL, then writes an operation log through
 * CommonDALHelper. Photos for both return and sign-for share T_BD_FILE, keyed by FTABLEDATAID plus
 * FFORTABLE 'T_SAL_WAYBILL', and are told apart by FTYPE, which holds a WayBillStatus value. The
 * two sign-for methods run their checks and writes in one transaction, commit, and only then add a
 * tracking entry through TrackDALHelper. Caught exceptions are rethrown to the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MIROVIA.Services.YN.Library;
using MIROVIA.Services.YN.Model;
using Dapper;
using System.Data.SqlClient;
using System.Data;
using System.Drawing.Imaging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using static Dapper.SqlMapper;

namespace MIROVIA.Services.YN.DAL
{
    /// <summary>
    /// 收货列表
    /// </summary>
    public partial class WayBillDALHelper
    {
        /// <summary>
        /// 批量修改中国分类
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="batchWaybillVolumeModel"></param>
        /// <returns></returns>
        public static bool BatchModifyCNGoodsNature(UserSession userSession, BatchWaybillVolumeModel batchWaybillVolumeModel)
        {
            bool result = false;
            IDbTransaction trans = null;
            try
            {
                // The model's Id is the category row to apply and IdList holds the waybill detail
                // ids to change; a missing, non-positive Id or an empty list stops the call before
                // any database work.
                if (batchWaybillVolumeModel == null || batchWaybillVolumeModel.Id == null || batchWaybillVolumeModel.Id <= 0 || batchWaybillVolumeModel.IdList.Count == 0)
                {
                    throw new Exception(string.Format("传入的参数不对，明细Id和印尼分类Id必填! "));
                }
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // The category must exist in T_BD_SUPPORTINFO with FFORBIDSTATUS 0, so a
                    // missing or forbidden category rejects the whole batch before any detail row
                    // is touched.
                    string sql = string.Format($@"select a.FID as Id from T_BD_SUPPORTINFO a  where a.FID=@Id and a.FFORBIDSTATUS=0 ;");
                    var sppId = conn.QueryFirstOrDefault<object>(sql, new { Id = batchWaybillVolumeModel.Id });
                    if (sppId == null)
                    {
                        throw new Exception(string.Format($@"中国分类不存在，请检查！"));
                    }
                    // Dapper expands the @Ids list into an IN list, so every listed detail row
                    // gets the same category, modifier and modification time in one statement.
                    sql = string.Format($@"update T_SAL_WAYBILL_V set FCNGoodsNatureId=@Id ,FMODIFIERID=@ModifierId,FMODIFYDATE=GETDATE()
                                                        where FID in @Ids; ");
                    int num = conn.Execute(sql, new { Id = batchWaybillVolumeModel.Id, Ids = batchWaybillVolumeModel.IdList, ModifierId = userSession.UserId });
                    logger.Info("修改中国分类成功！" + "操作人：" + StringUtils.JsonToString(userSession) + "修改参数：" + StringUtils.JsonToString(batchWaybillVolumeModel));

                    // Result becomes true once the update statement runs, whatever number of rows
                    // it touched; the operation log that follows runs after the connection is
                    // disposed, with null connection and transaction, and records the category id
                    // as BillId and the joined detail ids in its contents.
                    result = true;
                }
                // 修改操作日志记录
                CommonDALHelper.WriteOperateLog(new OperationLogModel()
                {
                    UserId = userSession.UserId,
                    BillId = batchWaybillVolumeModel.Id,
                    TableName = "T_SAL_WAYBILL_V",
                    OperateDate = DateTime.Now.ToString(),
                    OperateType = "批量修改中国分类",
                    Contents = string.Format("收货单明细ID{0}修改中国分类成功", string.Join(",", batchWaybillVolumeModel.IdList.ToArray())),
                    JsonData = result == true ? "成功" : "失败",
                    Remarks = ""

                }, null, null);

            }
            catch (Exception ex)
            {
                // Logs the session, the input model and the serialized exception before passing
                // the exception on, so the failed batch can be traced from the log.
                logger.Info("修改中国分类成功！" + "操作人：" + StringUtils.JsonToString(userSession) + "修改参数：" + StringUtils.JsonToString(batchWaybillVolumeModel) + "错误：" + StringUtils.JsonToString(ex));
                throw ex;
            }
            return result;
        }

        /// <summary>
        /// 打印收货单后，修改收货单打印状态
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="wayBillModel"></param>
        /// <returns></returns>
        public static bool UpdateWaybillPrintCount(UserSession userSession, WayBillModel wayBillModel)
        {
            bool result = false;
            try
            {
                // Id must be present and at least 1; anything else throws before a connection is
                // opened.
                if (wayBillModel.Id == null || wayBillModel.Id < 1)
                {
                    throw new Exception(string.Format($@"请传入Id"));
                }
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // The increment happens inside the UPDATE itself, so no prior read of
                    // FPRINTCOUNT is needed and each successful call adds exactly one.
                    int num = conn.Execute("update T_SAL_WAYBILL set FPRINTCOUNT=FPRINTCOUNT+1,FMODIFIERID=@ModifierId,FMODIFYDATE=GETDATE() where FID=@Id;", new { Id = wayBillModel.Id, ModifierId = userSession.UserId });
                    // When no waybill has that FID the row count is 0, and the method returns
                    // false and logs an error instead of throwing.
                    result = num > 0 ? true : false;
                    if (result)
                    {
                        logger.Info("修改收货单打印次数成功，参数：" + StringUtils.JsonToString(wayBillModel) + "修改人：" + StringUtils.JsonToString(userSession));
                    }
                    else
                    {
                        logger.Error("修改收货单打印次数失败，参数：" + StringUtils.JsonToString(wayBillModel) + "修改人：" + StringUtils.JsonToString(userSession));
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return result;
        }

        /// <summary>
        /// 收货单作废
        /// </summary>
        /// <param name="wayBillModel"></param>
        /// <returns></returns>
        public static bool WayBillVoided(WayBillModel wayBillModel)
        {
            bool result = false;
            try
            {
                if (wayBillModel.Id == null || wayBillModel.Id < 1)
                {
                    throw new Exception(string.Format($@"请传入收货单的Id"));
                }
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // Only the status is read here; it is all the void check needs.
                    string sql = string.Format($@"select FStatus Status from T_SAL_WAYBILL where FID=@Id;");
                    WayBillModel model = conn.QueryFirstOrDefault<WayBillModel>(sql, new { Id = wayBillModel.Id });
                    if (model == null)
                    {
                        throw new Exception(string.Format("收货单未找到", WayBillStatus.Instock));
                    }
                    // Only waybills still in the Instock status can be voided; any other status
                    // throws with a message naming that status.
                    if (model.Status != Model.WayBillStatus.Instock)
                    {
                        throw new Exception(string.Format("{0}的收货单才可以作废", WayBillStatus.Instock));
                    }

                    string remarks = "";
                    if (!string.IsNullOrWhiteSpace(wayBillModel.Remarks))
                    {
                        // Appended with FREMARKS+@Remarks to the stored remark, which is '' by default.
                        remarks = string.Format("作废原因:{0}", wayBillModel.Remarks);
                    }
                    // Three statements run as one batch: mark the waybill Voided and append the
                    // reason, clear FISORDER on the delivery express rows linked through
                    // T_SAL_WAYBILL_E, then delete those link rows; the delete must come last
                    // because the express update finds its rows through the link table.
                    sql = string.Format($@"update T_SAL_WAYBILL set FStatus=@Status,FREMARKS=FREMARKS+@Remarks where FID=@Id;
                          update T_SAL_DELIVERYEXPRESS set  FISORDER='' where FID in (select FEXPRESSID from T_SAL_WAYBILL_E where FWAYBILLID=@Id);
                          delete T_SAL_WAYBILL_E where FWAYBILLID=@Id;");
                    // An empty reason is passed as '' so the appended remark leaves FREMARKS
                    // unchanged.
                    int num = conn.Execute(sql, new { Status = WayBillStatus.Voided, Id = wayBillModel.Id, Remarks = remarks });
                    // The row count covers the batch, so the waybill update alone makes the result
                    // true.
                    result = num > 0 ? true : false;
                    //添加系统日志
                    CommonDALHelper.WriteOperateLog(new OperationLogModel
                    {
                        UserId = wayBillModel.CreaterId,
                        BillId = wayBillModel.Id,
                        TableName = DBTableName.WAYBILL,
                        OperateDate = DateTime.Now.ToString(),
                        OperateType = "作废",
                        Contents = string.Format("收货单{0}作废成功", wayBillModel.Id),
                        JsonData = JsonConvert.SerializeObject(wayBillModel),
                    }, conn, null);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return result;
        }

        /// <summary>
        /// 退仓图片
        /// </summary>
        /// <param name="wayBillModel"></param>
        /// <returns></returns>
        public static bool ReturnedWayBill(WayBillModel wayBillModel)
        {
            bool result = false;
            try
            {
                if (wayBillModel.Id == null || wayBillModel.Id < 1)
                {
                    throw new Exception(string.Format($@"请传入收货单Id"));
                }
                // At least one photo is required, since the photos are the point of a return.
                if (wayBillModel.ReturnedPhotoCollection == null || wayBillModel.ReturnedPhotoCollection.Count <= 0)
                {
                    throw new Exception(string.Format("请上传退仓图片"));
                }
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // The number is read along with the status because the log contents later name
                    // the waybill by number.
                    string sql = string.Format($@"select FSTATUS Status,FNUMBER Number from T_SAL_WAYBILL where FID=@Id;");
                    WayBillModel model = conn.QueryFirstOrDefault<WayBillModel>(sql, new { Id = wayBillModel.Id });
                    string status = "";
                    if (model != null)
                    {
                        status = model.Status;
                    }
                    else
                    {
                        throw new Exception(string.Format("请传入正确的收货单Id"));
                    }
                    // Instock waybills are being returned for the first time; waybills already
                    // Returned are allowed again so their photos can be replaced.
                    if (status != Model.WayBillStatus.Instock && status != Model.WayBillStatus.Returned)
                    {
                        throw new Exception(string.Format("{0}的收货单才可以退仓", WayBillStatus.Instock));
                    }
                    // This text becomes the log's OperateType and, for a first return, includes
                    // the Status value sent by the caller.
                    string JsonData = "收货单更改状态为" + wayBillModel.Status;
                    // An already returned waybill keeps its status and only its photos change.
                    if (status == WayBillStatus.Returned )
                    {
                        JsonData = "修改退仓图片";
                    }
                    else
                    {
                        // First return: the status moves from Instock to Returned before the
                        // photos are written.
                        sql = string.Format($@"update  T_SAL_WAYBILL set FSTATUS=@Status where FID=@Id;");
                        int num = conn.Execute(sql, new { Id = wayBillModel.Id, Status = WayBillStatus.Returned });
                    }
                    if (wayBillModel.ReturnedPhotoCollection != null && wayBillModel.ReturnedPhotoCollection.Count > 0)
                    {
                        List<object> list = new List<object>();
                        // One insert parameter object per photo, all tagged with the waybill id
                        // and FTYPE Returned so they can be found again by
                        // QueryWaybillReturnedPhoto.
                        for (int i = 0; i < wayBillModel.ReturnedPhotoCollection.Count; i++)
                        {
                            var tobject = new
                            {
                                TableDataId = wayBillModel.Id,
                                ImageUri = wayBillModel.ReturnedPhotoCollection[i].ImageUri,
                                ForTable = "T_SAL_WAYBILL",
                                Type = WayBillStatus.Returned
                            };
                            list.Add(tobject);
                        }
                        if (list != null && list.Count > 0)
                        {
                            // Existing returned photos for this waybill are deleted first, so the
                            // uploaded collection replaces the old set rather than adding to it;
                            // sign-for photos with another FTYPE stay untouched.
                            sql = string.Format($@"delete T_BD_FILE where FTABLEDATAID=@Id and FFORTABLE='T_SAL_WAYBILL' and FTYPE='{WayBillStatus.Returned}'");
                            conn.Execute(sql, new { Id = wayBillModel.Id });
                            sql = string.Format($@"insert T_BD_FILE(FTABLEDATAID,FFORTABLE,FFILEURL,FTYPE) values(@TableDataId,@ForTable,@ImageUri,@Type);");
                            // Given a list, Dapper runs the insert once per element and adds up
                            // the row counts, so three photos give num 3 and result true.
                            int num = conn.Execute(sql, list);
                            result = num > 0 ? true : false;
                        }
                    }
                    //添加系统日志
                    CommonDALHelper.WriteOperateLog(new OperationLogModel
                    {
                        UserId = wayBillModel.CreaterId,
                        BillId = wayBillModel.Id,
                        TableName = DBTableName.WAYBILL,
                        OperateDate = DateTime.Now.ToString(),
                        OperateType = JsonData,
                        Contents = string.Format("收货单{0}修改成功", model.Number),
                        JsonData = JsonConvert.SerializeObject(wayBillModel),
                    }, conn, null);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return result;
        }

        /// <summary>
        /// 查询收货单退仓图片
        /// </summary>
        /// <param name="Id"></param>
        /// <param name="userSession"></param>
        /// <returns></returns>
        public static List<WaybillPhotoModel> QueryWaybillReturnedPhoto(string Id, UserSession userSession)
        {
            List<WaybillPhotoModel> photoModels = new List<WaybillPhotoModel>();
            try
            {
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // Returns one row per returned photo with the waybill id and file URL,
                    // filtered by the same FFORTABLE and FTYPE used when they were saved; a
                    // waybill with no photos yields an empty list.
                    string sql = string.Format($@"select FTABLEDATAID as Id,FFILEURL as ImageUri from T_BD_FILE  
                                             where FTABLEDATAID=@Id and FFORTABLE='T_SAL_WAYBILL' and FTYPE='{WayBillStatus.Returned}';");
                    photoModels = conn.Query<WaybillPhotoModel>(sql, new { Id = Id }).ToList();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return photoModels;
        }
        /// <summary>
        /// 签收拍照
        /// </summary>
        /// <returns></returns>
        public static bool WaybillSignForPhotograph(UserSession userSession, WaybillPhotoModel waybillPhotoModel)
        {
            bool result = false;
            try
            {
                // The waybill is looked up by its number, not its Id, so a blank number is
                // rejected first.
                if (string.IsNullOrWhiteSpace(waybillPhotoModel.WaybillNumber))
                {
                    throw new Exception("请输入签收拍照的收货单");
                }
                if (waybillPhotoModel.ImageList == null || waybillPhotoModel.ImageList.Count < 0)
                {
                    throw new Exception("请传入图片");
                }
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // BeginTransaction needs an open connection, so the connection is opened here
                    // when still closed.
                    if (conn.State == ConnectionState.Closed) conn.Open();
                    IDbTransaction trans = conn.BeginTransaction();
                    string sql = string.Format($@"select FID as Id ,FNUMBER as Number ,FSTATUS as Status,FMarks as Marks,FREMARKS Remarks,FCOMPANYID CompanyId from T_SAL_WAYBILL 
                                                where FNUMBER = @Number ;");
                    // The read runs inside the transaction, and every later statement uses the
                    // same transaction object.
                    WayBillModel wayBillModel = conn.Query<WayBillModel>(sql, new { Number = waybillPhotoModel.WaybillNumber }, trans).FirstOrDefault();
                    string status = "";
                    if (wayBillModel != null)
                    {
                        status = wayBillModel.Status;
                        // The company check runs only when the session lists companies; the
                        // comma-split ids are compared as whole strings, so AllCompany "3,7"
                        // allows CompanyId 7 but not 17.
                        if (!string.IsNullOrWhiteSpace(userSession.AllCompany))//公司校验
                        {
                            List<string> CompanyIds = userSession.AllCompany.Split(',').ToList();
                            if (!CompanyIds.Contains(wayBillModel.CompanyId.ToString()))
                            {
                                throw new Exception(string.Format("登录员工没有签收收货单{0}的权限", waybillPhotoModel.WaybillNumber));
                            }
                        }
                        // Only waybills whose status is Arrived can be signed for.
                        if (status != WayBillStatus.Arrived)
                        {
                            throw new Exception(string.Format("收货单{0}的状态不是已到库不可签收", waybillPhotoModel.WaybillNumber));
                        }
                    }
                    else
                    {
                        throw new Exception(string.Format("收货单{0}未找到", waybillPhotoModel.WaybillNumber));
                    }
                    //插入图片
                    List<string> list = waybillPhotoModel.ImageList;
                    List<object> imageList = new List<object>();
                    // An empty image list is rejected here, before any photo is deleted.
                    if (list.Count < 1)
                    {
                        throw new Exception(string.Format("签收拍照必须有图片才可以操作"));
                    }
                    for (int i = 0; i < list.Count; i++)
                    {
                        string url = list[i];
                        var tobject = new
                        {
                            TableDataId = wayBillModel.Id,
                            ImageUri = url,
                            ForTable = "T_SAL_WAYBILL",
                            Type = WayBillStatus.SignFor
                        };
                        imageList.Add(tobject);
                    }
                    //删除之前的图片
                    sql = string.Format($@"delete T_BD_FILE where FTABLEDATAID=@TableDataId and FFORTABLE='T_SAL_WAYBILL' and FTYPE='{WayBillStatus.SignFor}';");
                    conn.Execute(sql, new { TableDataId = wayBillModel.Id }, trans);
                    sql = string.Format($@"insert T_BD_FILE(FTABLEDATAID,FFORTABLE,FFILEURL,FTYPE) values(@TableDataId,@ForTable,@ImageUri,@Type);");
                    int num = conn.Execute(sql, imageList, trans);
                    //收货单改变状态
                    if (num > 0)
                    {
                        // The status moves to SignFor and the caller's remark is appended as is,
                        // only when at least one photo row was inserted.
                        sql = string.Format($@"update T_SAL_WAYBILL set FSTATUS=@Status, FREMARKS=FREMARKS+@Remarks where FId=@Id");
                        conn.Execute(sql, new
                        {
                            Remarks = !string.IsNullOrWhiteSpace(waybillPhotoModel.Remarks) ? waybillPhotoModel.Remarks : "",
                            Id = wayBillModel.Id,
                            Status = WayBillStatus.SignFor
                        }, trans);
                    }
                    result = num > 0 ? true : false;
                    //添加日志
                    var opList = new List<OperationLogModel>();
                    opList.Add(new OperationLogModel()
                    {
                        UserId = userSession.UserId,
                        BillId = wayBillModel.Id,
                        TableName = DBTableName.WAYBILL,
                        OperateDate = DateTime.Now.ToString(),
                        OperateType = OperationLogType.ReceiptPhotograph,
                        Contents = string.Format("收货单{0}签收拍照成功", wayBillModel.Number.Trim()),
                        JsonData = JsonConvert.SerializeObject(waybillPhotoModel),
                        Remarks = ""

                    });
                    // The log is written with the same connection and transaction, so the photos,
                    // status change and log commit together; an exception before Commit leaves the
                    // transaction uncommitted and it is rolled back when the connection is
                    // disposed.
                    CommonDALHelper.WriteOperateLog_E(opList, conn, trans);
                    trans.Commit();

                    // wayBillModel still holds the status read before the update, which the check
                    // above forced to be Arrived, so this branch runs whenever photos were saved.
                    if (result && wayBillModel.Status == Model.WayBillStatus.Arrived)
                    {
                        SupportInfoModel info = new SupportInfoModel();
                        // The tracking entry uses the support info numbered "YQS", taken from
                        // CommonCache.
                        info = CommonCache.GetSupportInfoBySupportInfoNumber("YQS");
                        SupportTrackModel model = new SupportTrackModel
                        {
                            WayBillId = wayBillModel.Id,
                            TrackId = info.Id
                        };
                        model.Token = wayBillModel.Token;
                        model.CreateDate = DateTime.Now.ToString();
                        // The track is added after Commit and outside the transaction, so a
                        // failure here reaches the caller even though the sign-for is already
                        // saved.
                        TrackDALHelper.AddWayBillTrack(model, null);
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return result;
        }
        /// <summary>
        /// 批量签名拍照
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="batchWaybillPhoto"></param>
        /// <returns></returns>
        public static bool BatchWaybillSignForPhotograph(UserSession userSession, BatchWaybillPhoto batchWaybillPhoto)
        {
            bool result = false;
            try
            {
                // A batch needs at least one waybill id and a sign-for date; the date is later
                // used as the tracking entry's creation time.
                if (batchWaybillPhoto.WaybillIds == null || batchWaybillPhoto.WaybillIds.Count <= 0)
                {
                    throw new Exception("请输入签收的收货单");
                }
                if (string.IsNullOrWhiteSpace(batchWaybillPhoto.SignForDate))
                {
                    throw new Exception("请输入签收的时间");
                }

                List<WayBillModel> list = new List<WayBillModel>();
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (conn.State == ConnectionState.Closed) conn.Open();
                    IDbTransaction trans = conn.BeginTransaction();
                    string sql = string.Format($@"select FID as Id ,FNUMBER as Number ,FSTATUS as Status,FMarks as Marks,FREMARKS Remarks,FCOMPANYID CompanyId from T_SAL_WAYBILL 
                                                where FID in @Ids ;");
                    // Ids with no matching waybill simply drop out of the result; the call fails
                    // only when none of the ids match.
                    list = conn.Query<WayBillModel>(sql, new { Ids = batchWaybillPhoto.WaybillIds }, trans).ToList();
                    string status = "";
                    if (list != null && list.Count > 0)
                    {
                        string NotArrived = "";
                        string NotCompany = "";
                        // Every waybill is checked before anything is thrown, so the message lists
                        // all offenders, such as "A1,A2," for two waybills not yet Arrived; a
                        // status failure is reported ahead of a company failure.
                        foreach (WayBillModel model in list)
                        {
                            if (model.Status != WayBillStatus.Arrived)
                            {
                                NotArrived += model.Number + ",";
                            }
                            if (!string.IsNullOrWhiteSpace(userSession.AllCompany))//公司校验
                            {
                                // Same whole-string company match as the single sign-for, rebuilt
                                // for each waybill.
                                List<string> CompanyIds = userSession.AllCompany.Split(',').ToList();
                                if (!CompanyIds.Contains(model.CompanyId.ToString()))
                                {
                                    NotCompany += model.Number + ",";
                                }
                            }
                        }
                        if (!string.IsNullOrWhiteSpace(NotArrived))
                        {
                            throw new Exception(string.Format("{1}的收货单才可以做签收操作，收货单{0}不是{1}", NotArrived, WayBillStatus.Arrived));
                        }
                        if (!string.IsNullOrWhiteSpace(NotCompany))
                        {
                            throw new Exception(string.Format("登录员工没有签收收货单{0}的权限", NotCompany));
                        }
                    }
                    else
                    {
                        throw new Exception(string.Format("收货单未找到"));
                    }
                    // The update targets the requested ids in one statement, moving each to
                    // SignFor and appending the same remark to each.
                    sql = string.Format($@"update T_SAL_WAYBILL set FSTATUS=@Status, FREMARKS=FREMARKS+@Remarks where FId in @Ids");
                    int num = conn.Execute(sql, new
                    {
                        Remarks = !string.IsNullOrWhiteSpace(batchWaybillPhoto.Remarks) ? batchWaybillPhoto.Remarks : "",
                        Ids = batchWaybillPhoto.WaybillIds,
                        Status = WayBillStatus.SignFor
                    }, trans);
                    // Result is true when the update touched at least one row.
                    result = num > 0 ? true : false;
                    //添加日志
                    var opList = new List<OperationLogModel>();
                    // A single log entry covers the whole batch; BillId takes the first requested
                    // id and the contents join all found waybill numbers.
                    opList.Add(new OperationLogModel()
                    {
                        UserId = userSession.UserId,
                        BillId = Convert.ToInt32(batchWaybillPhoto.WaybillIds[0]),
                        TableName = DBTableName.WAYBILL,
                        OperateDate = DateTime.Now.ToString(),
                        OperateType = OperationLogType.ReceiptPhotograph,
                        Contents = string.Format("收货单{0}批量签收成功", string.Join(",", list.Select(w => w.Number).ToArray())),
                        JsonData = "",
                        Remarks = ""

                    });
                    // The log is written inside the transaction before Commit, so the status
                    // change and its log commit together.
                    CommonDALHelper.WriteOperateLog_E(opList, conn, trans);
                    trans.Commit();
                    logger.Info("批量签收成功，参数：" + JsonConvert.SerializeObject(batchWaybillPhoto) + ",查询到的收货单" + JsonConvert.SerializeObject(list));
                    if (result)
                    {
                        //插入物流轨迹
                        SupportInfoModel info = new SupportInfoModel();
                        info = CommonCache.GetSupportInfoBySupportInfoNumber("YQS");
                        // The list still holds statuses read before the update, all Arrived after
                        // the check above, so every found waybill gets a track; GetValueOrDefault
                        // turns a null Id into 0.
                        var arrivedWayBill = list.Where(w => w.Status == WayBillStatus.Arrived).Select(s => s.Id.GetValueOrDefault()).ToList();

                        // All ids go to one track model as a comma-joined string, dated with the
                        // caller's SignForDate rather than the current time.
                        SupportTrackModel model = new SupportTrackModel
                        {
                            ids = string.Join(",", arrivedWayBill.ToArray()),
                            TrackId = info.Id,
                            CreateDate = batchWaybillPhoto.SignForDate,
                        };

                        // The batch track is added after Commit and outside the transaction, so
                        // its failure does not undo the committed sign-for.
                        TrackDALHelper.BatchAddWayBillTrack(model, null);
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return result;
        }
    }
}
