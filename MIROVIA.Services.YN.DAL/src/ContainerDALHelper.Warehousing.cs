/*
 * Runs the warehouse stages of a container waybill: scanning cartons off a container, shelving
 * unloaded waybills, scanning cartons out, recording sign-for photos, and returning routed
 * waybills to the entered-warehouse status. Each method opens its own SqlConnection and uses
 * Dapper against T_SAL_CABINETWAYBILL, the waybill row within a container, and
 * T_SAL_UNLOADINGCABINET, which holds one row per scanned number with its carton counters. Each
 * method rejects rows that are not in the status it expects, so the steps must be called in order.
 * Unloading and sign-for run inside a transaction; the other methods write without one. Failures
 * surface as exceptions with a message rather than as a false result.
 */
using Dapper;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using MIROVIA.Services.YN.Model;
using MIROVIA.Services.YN.Library;
using System.Data.SqlClient;
using System.Data;

namespace MIROVIA.Services.YN.DAL
{
    public partial class ContainerDALHelper
    {
        /// <summary>
        /// 柜子卸柜
        /// </summary>
        /// <param name="cabinetWaybillModel"></param>
        /// <param name="userSession"></param>
        /// <returns></returns>
        public static bool ContainerUnLoading(CabinetWaybillModel cabinetWaybillModel, UserSession userSession)
        {
            // Unloading only sets this to true after the commit; every failure path throws instead
            // of returning false.
            bool isSuccess = false;
            ContainerLoadingModel containerLoadingModel = new ContainerLoadingModel();
            IDbTransaction dbContextTransaction = null;

            try
            {
                if (cabinetWaybillModel == null || string.IsNullOrWhiteSpace(cabinetWaybillModel.ContainerNo))
                    throw new Exception("柜子不能为空！");
                // waybillStr keeps the number as scanned and is what unloading rows are keyed on,
                // realWaybillStr is the number matched against T_SAL_CABINETWAYBILL, and isSplit
                // marks a per-carton label.
                string waybillStr = "";
                string realWaybillStr = "";
                bool isSplit = true;
                if (cabinetWaybillModel == null || string.IsNullOrWhiteSpace(cabinetWaybillModel.DONO))
                    throw new Exception("运单号不能为空！");
                // Example: "ABC123-2" splits into "ABC123" and "2"; the suffix is at most four
                // digits, so it is a split label for waybill "ABC123". "ABC-12345" (five-digit
                // suffix) and "A-B-1" (three parts) are treated as whole waybill numbers.
                if (cabinetWaybillModel.DONO.Contains('-'))
                {
                    waybillStr = cabinetWaybillModel.DONO;
                    String[] waybillStrSplit = cabinetWaybillModel.DONO.Split('-');
                    // 如果有两位那么就有可能是拆分的
                    if (waybillStrSplit.Length == 2)
                    {
                        string suffix = cabinetWaybillModel.DONO.Split('-')[1].ToString();
                        if (suffix.Length <= 4 && Regex.IsMatch(suffix, @"^\d+$"))//后面的字符长度小于等于四且都是数字
                        {
                            realWaybillStr = cabinetWaybillModel.DONO.Split('-')[0].ToString();
                        }
                        else
                        {
                            isSplit = false;
                            realWaybillStr = cabinetWaybillModel.DONO.Trim();
                        }
                    }
                    else
                    {
                        isSplit = false;
                        realWaybillStr = cabinetWaybillModel.DONO.Trim();
                    }
                }
                else
                {
                    waybillStr = cabinetWaybillModel.DONO;
                    isSplit = false;
                    realWaybillStr = cabinetWaybillModel.DONO.Trim();
                }

                // The connection is opened explicitly because BeginTransaction needs an open
                // connection.
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (conn.State == ConnectionState.Closed)
                        conn.Open();
                    dbContextTransaction = conn.BeginTransaction();

                    // 运单存在且已到仓
                    var sql_where = $@"select t2.FId Id,t2.FCTN CTN from  T_SAL_CABINETWAYBILL t2 
                                                where isnull(t2.FStatus,'')=@Status and FDONO=@DONO and FCONTAINERNO=@ContainerNo ";
                    // Only a waybill still in Arrived status for this container qualifies. Once
                    // its last carton flips it to Unloaded, any further scan fails here with the
                    // "does not exist or already unloaded" message. The row's FId becomes
                    // containerId, which unloading rows store as FCONTAINERID.
                    var cabinetWaybillModelWhere = conn.QueryFirstOrDefault<CabinetWaybillModel>(sql_where, new   { ContainerNo = cabinetWaybillModel.ContainerNo,DONO = realWaybillStr, Status = ContainerStatus.Arrived},transaction: dbContextTransaction);
                    var containerId = "";
                    if (cabinetWaybillModelWhere != null)
                    {
                        containerId= cabinetWaybillModelWhere.Id.ToString();
                    }
                    if (string.IsNullOrWhiteSpace(containerId))
                    {
                        throw new Exception($"运单{realWaybillStr}不存在或已卸柜");
                    }
                    // For a split label the new unloading row stands for one carton, so CTN stays
                    // 1. Each scan unloads exactly one carton, so UnloadCTN is always 1.
                    long CTN = 1;
                    long UnloadCTN = 1;

                    // Finds a row for the exact scanned number. For a split label, such a row
                    // means the label was already scanned; for a whole waybill it is the row to bump.
                    sql_where = @"select FId from T_SAL_UNLOADINGCABINET where FCONTAINERID=@ContainerId and FWAYBILLNUMBER=@WaybillNumber
                                            and isnull(FCTN,0)>0";
                    var qd = conn.Query<string>(sql_where, new { ContainerId = containerId, WaybillNumber = waybillStr }, dbContextTransaction, true, null, null).FirstOrDefault();
                    int updatedRows = 0;
                    // A repeated split label is rejected. A whole waybill, by contrast, is scanned
                    // once per carton and takes its carton total from the waybill row.
                    if (!isSplit)
                    {
                        CTN = Convert.ToInt64(cabinetWaybillModelWhere.CTN);
                    }
                    else
                    {
                        if (!string.IsNullOrWhiteSpace(qd))
                        {
                            throw new Exception($"单号{waybillStr}已扫描卸柜");
                        }
                    }
                    // A whole waybill scanned while no row exists gets a new row
                    // carrying the waybill's carton total and one unloaded carton.
                    if (isSplit || (!isSplit && string.IsNullOrWhiteSpace(qd)))
                    {
                        sql_where = @"insert T_SAL_UNLOADINGCABINET(FWAYBILLNUMBER,FCONTAINERID,FCREATERID,FCTN,FUNLOADINGCTN) values
                                                (@DONO,@ContainerId,@CreaterId,@CTN,@UnloadCTN)";
                        updatedRows = conn.Execute(sql_where, new { DONO = cabinetWaybillModel.DONO, ContainerId = containerId, CreaterId = userSession.UserId, CTN = CTN, UnloadCTN = UnloadCTN }, transaction: dbContextTransaction);
                    }
                    else if (!isSplit && !string.IsNullOrWhiteSpace(qd))
                    {
                        // Each repeat scan of a whole waybill adds one to the unloaded count of
                        // its existing row, matched on the scanned number.
                        sql_where = @"update T_SAL_UNLOADINGCABINET set FUNLOADINGCTN=FUNLOADINGCTN+1 where FWAYBILLNUMBER=@DONO
                                                ";
                        updatedRows = conn.Execute(sql_where, new { DONO = cabinetWaybillModel.DONO }, transaction: dbContextTransaction);
                    }
                    // The waybill counters move only when an unloading row was inserted or
                    // updated.
                    if (updatedRows > 0)
                    {
                        // SQL Server evaluates the SET expressions on the values from before the
                        // update, which is why the CASE compares FCTN with FUNLOADINGCTN+1.
                        // Example: FCTN 3 and FUNLOADINGCTN 1 give a new count of 2; 3≠2, so the
                        // status stays Arrived. The next scan makes 3=3, and the status becomes
                        // Unloaded.
                        sql_where = @"update T_SAL_CABINETWAYBILL set FUNLOADINGCTN=isnull(FUNLOADINGCTN,0)+1,
                                    FSTATUS=(case when isnull(FCTN,0)=isnull(FUNLOADINGCTN,0)+1 then @Unloaded else @Arrived end) where FDONO=@DONO and FCONTAINERNO=@ContainerNo ";
                        conn.Execute(sql_where, new { Unloaded = ContainerStatus.Unloaded, Arrived = ContainerStatus.Arrived, DONO = realWaybillStr, ContainerNo = cabinetWaybillModel.ContainerNo }, transaction: dbContextTransaction);
                    }

                    // The commit comes only after both writes. An exception before this point
                    // leaves the transaction uncommitted.
                    dbContextTransaction.Commit();
                    isSuccess = true;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return isSuccess;
        }

        /// <summary>
        /// 柜子运单进仓
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="onShelfModel"></param>
        /// <returns></returns>
        public static bool ContainerWaybillWarehousing( UserSession userSession,OnShelfModel onShelfModel)
        {
            bool isSuccess = false;

            try
            {
                // An empty or missing list is refused before any connection is opened.
                if (onShelfModel.lstDONO == null || onShelfModel.lstDONO.Count == 0)
                {
                    throw new Exception("请输入需要进仓的运单号");
                }

                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
 
                    // Waybill rows are found through any unloading row whose scanned number is in
                    // the list, so split labels and whole numbers can be mixed. Dapper expands the
                    // list into an IN parameter list. Several labels of one waybill resolve to
                    // that waybill's row only once, because the outer filter is on FId.
                    string sql = $@"select FID as Id ,FSHELFNO as ShelfNO ,FSTATUS as Status,FMarkNO as MarkNo,FDONO as DONO,FContainerNo ContainerNo from T_SAL_CABINETWAYBILL 
                        where FId in (select FCONTAINERID from T_SAL_UNLOADINGCABINET where FWAYBILLNUMBER in @DONO) ;";
                    var dt = conn.Query<CabinetWaybillModel>(sql, new { DONO = onShelfModel.lstDONO }).ToList();

                    // Every matched waybill must be Unloaded; a single exception blocks the whole
                    // batch, and the message lists each offending number. Numbers that match
                    // nothing raise no error as long as at least one number matches.
                    if (dt != null && dt.Count > 0)
                    {
                        var DONoList = new List<string>();
                        foreach (var model in dt)
                        {
                            if (model.Status != ContainerStatus.Unloaded)
                            {
                                DONoList.Add(model.DONO);
                            }
                        } 
                        if (DONoList != null && DONoList.Count > 0)
                        {
                            throw new Exception($"已卸柜的运单才可以进仓，运单{string.Join(",", DONoList)}不是已卸柜状态");
                        }
                    }
                    else
                    {
                        throw new Exception($"运单{string.Join(",", onShelfModel.lstDONO)}未找到");
                    }
                    // Id is nullable here; GetValueOrDefault turns a null into 0.
                    var idList = dt.Select(i=>i.Id.GetValueOrDefault()).ToList();
                    sql = $@"update T_SAL_CABINETWAYBILL set FMODIFYDATE=getdate(),FMODIFIERID=@ModifierId
                                                        ,FSHELFNO=@ShelfNO,FSTATUS=@Status,FCHECKINDATE=getdate(),FCHECKINOPERAERID=@ModifierId
                                                        where FID in @Ids;";

                    // All matched rows get the same shelf, the EnteredWarehouse status and the
                    // check-in operator. This runs without a transaction, so the update stands on
                    // its own.
                    int result = conn.Execute(sql, new { ModifierId = userSession.UserId, ShelfNO = onShelfModel.ShelfNO, Status = ContainerStatus.EnteredWarehouse, Ids = idList });
                    isSuccess = result > 0 ? true : false;

                    List<OperationLogModel> operationList = new List<OperationLogModel>();
                    // One log entry is written per waybill row, and each entry carries the whole
                    // request serialized as JSON.
                    foreach (CabinetWaybillModel c in dt)
                    {
                        operationList.Add(new OperationLogModel()
                        {
                            UserId = userSession.UserId,
                            BillId = c.Id,
                            TableName = DBTableName.DeliveryNotice,
                            OperateDate = DateTime.Now.ToString(),
                            OperateType = OperationLogType.EnteredWarehouse,
                            Contents = $"柜子{c.ContainerNo.Trim()}的运单{c.DONO}进仓成功",
                            JsonData = JsonConvert.SerializeObject(onShelfModel),
                            Remarks = "",
                        });
                    }
                    // The log is written after the update with no transaction, so the status
                    // change is already saved if logging throws.
                    CommonDALHelper.WriteOperateLog_E(operationList, conn, null);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return isSuccess;
        }

        /// <summary>
        /// 柜子运单出仓
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="cabinetWaybillModel"></param>
        /// <returns></returns>
        public static bool ContainerWaybillOutOfWarehouse(UserSession userSession, CabinetWaybillModel cabinetWaybillModel)
        {
            bool isSuccess = false;

            try
            {
                if (string.IsNullOrWhiteSpace(cabinetWaybillModel.DONO))
                {
                    throw new Exception("请输入需要出仓的运单号");
                }

                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {

                    // The row is found through the unloading row for exactly this scanned number
                    // that still has fewer cartons out (FOUTCTN) than in (FCTN). Once FOUTCTN
                    // reaches FCTN, the number no longer matches and a rescan reports "not found".
                    string sql = $@"select FID as Id ,FSHELFNO as ShelfNO ,FSTATUS as Status,FMarkNO as MarkNo,FDONO as DONO,FContainerNo ContainerNo from T_SAL_CABINETWAYBILL 
                        where FId in (select FCONTAINERID from T_SAL_UNLOADINGCABINET where FWAYBILLNUMBER = @DONO and isnull(FCTN,0)>isnull(FOUTCTN,0)) ;";
                    var model = conn.Query<CabinetWaybillModel>(sql, new { DONO = cabinetWaybillModel.DONO}).FirstOrDefault();

                    if (model != null)
                    {
                        // The waybill must be Routed. It stays Routed while cartons are still
                        // leaving, so every carton scan after the first passes this check.
                        if (model.Status != ContainerStatus.Routed)
                        {
                            throw new Exception($"已安排线路的运单才可以出仓，运单{cabinetWaybillModel.DONO}不是已安排线路状态");
                        }
                    }
                    else
                    {
                        throw new Exception($"运单{cabinetWaybillModel.DONO}未找到");
                    }

                    // The batch runs two statements. The first adds one to the out count of the
                    // unloading row with this number, and the second adds one to the waybill's out
                    // count and picks the status from the pre-update value. Example: FCTN 4 and
                    // FOUTCTN 3 give 4=3+1, so the waybill becomes OutOfWarehouse; with FOUTCTN 2
                    // it stays Routed.
                    sql = $@" update T_SAL_UNLOADINGCABINET set FOUTCTN=isnull(FOUTCTN,0)+1 where FWAYBILLNUMBER=@DONO;
                                            update T_SAL_CABINETWAYBILL set FMODIFYDATE=getdate(),FMODIFIERID=@ModifierId,FOUTCTN=isnull(FOUTCTN,0)+1
                                                        ,FSTATUS=(case when isnull(FCTN,0)=isnull(FOUTCTN,0)+1 then @OutOfWarehouse else @Routed end)
                                                        ,FCHECKOUTDATE=getdate(),FCHECKOUTOPERAERID=@ModifierId where FID = @Id;";

                    int result = conn.Execute(sql, new { ModifierId = userSession.UserId, Routed = ContainerStatus.Routed, OutOfWarehouse = ContainerStatus.OutOfWarehouse, DONO = cabinetWaybillModel.DONO, model.Id });
                    // Execute returns the rows reported for the whole batch, so success means at
                    // least one of the two statements changed a row.
                    isSuccess = result > 0 ? true : false;

                    List<OperationLogModel> operationList = new List<OperationLogModel>();
                    operationList.Add(new OperationLogModel()
                    {
                        UserId = userSession.UserId,
                        BillId = model.Id,
                        TableName = DBTableName.CabinetWaybill,
                        OperateDate = DateTime.Now.ToString(),
                        OperateType = OperationLogType.OutOfWarehouse,
                        Contents = $"柜子{model.ContainerNo.Trim()}的运单{model.DONO}出仓成功",
                        JsonData = JsonConvert.SerializeObject(cabinetWaybillModel),
                        Remarks = "",
                    });
                    CommonDALHelper.WriteOperateLog_E(operationList, conn, null);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return isSuccess;
        }

        /// <summary>
        /// 柜子运单签收
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="waybillPhotoModel"></param>
        /// <returns></returns>
        public static bool ContainerWaybillSignFor(UserSession userSession, WaybillPhotoModel waybillPhotoModel)
        {
            bool isSuccess = false;

            try
            {
                if (string.IsNullOrWhiteSpace(waybillPhotoModel.WaybillNumber))
                {
                    throw new Exception("请输入需要签收的单号");
                }
                if (waybillPhotoModel.ImageList == null || waybillPhotoModel.ImageList.Count < 0)
                {
                    throw new Exception("请传入签收图片");
                }

                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (conn.State == ConnectionState.Closed)
                        conn.Open();
                    IDbTransaction dbContextTransaction = conn.BeginTransaction();

                    // Unlike the out-of-warehouse lookup, this has no carton condition. The
                    // waybill is accepted only once its status is OutOfWarehouse, which happens
                    // after its last carton is scanned out.
                    string sql = $@"select FID as Id ,FSHELFNO as ShelfNO ,FSTATUS as Status,FMarkNO as MarkNo,FDONO as DONO,FContainerNo ContainerNo from T_SAL_CABINETWAYBILL 
                        where FId in (select FCONTAINERID from T_SAL_UNLOADINGCABINET where FWAYBILLNUMBER = @DONO) ;";
                    var model = conn.Query<CabinetWaybillModel>(sql, new { DONO = waybillPhotoModel.WaybillNumber }, dbContextTransaction).FirstOrDefault();

                    if (model != null)
                    {
                        if (model.Status != ContainerStatus.OutOfWarehouse)
                        {
                            throw new Exception($"已出仓的运单才可以签收，运单{model.DONO}不是签收");
                        }
                    }
                    else
                    {
                        throw new Exception($"运单{waybillPhotoModel.WaybillNumber}未找到");
                    }

                    var img = waybillPhotoModel.ImageList;
                    var imageModel = new List<object>();
                    // At least two image URLs are required. This is checked after the lookup, so
                    // an unknown number reports "not found" first.
                    if (img.Count < 2)
                    {
                        throw new Exception($"签收必须有两张图片才可以操作");
                    }
                    for (int i = 0; i < img.Count; i++)
                    {
                        string imgUri = img[i];
                        // Each image becomes an anonymous object whose property names match the
                        // insert parameters. Passing the list to Execute runs the insert once per
                        // element.
                        dynamic entity = new
                        {
                            TableDataId = model.Id,
                            ImageUri = imgUri,
                            ForTable = "T_SAL_CABINETWAYBILL",
                            Type = "SignFor"
                        };
                        imageModel.Add(entity);
                    }

                    // Every file row attached to this waybill row is cleared before the new images
                    // are inserted, whatever its type.
                    sql = $"delete T_BD_FILE where FTABLEDATAID=@TableDataId and FFORTABLE='T_SAL_CABINETWAYBILL';";
                    conn.Execute(sql, new { TableDataId = model.Id }, transaction: dbContextTransaction);

                    sql = $"insert T_BD_FILE(FTABLEDATAID,FFORTABLE,FFILEURL,FTYPE) values(@TableDataId,@ForTable,@ImageUri,@Type);";
                    var imgResult = conn.Execute(sql, imageModel, transaction: dbContextTransaction);

                    sql = $@"update T_SAL_CABINETWAYBILL set FMODIFYDATE=getdate(),FMODIFIERID=@ModifierId
                                                        ,FSTATUS=@Status,FCHECKOUTDATE=getdate(),FCHECKOUTOPERAERID=@ModifierId
                                                        where FId = @Id;";
                    // Besides setting the SignFor status, this update overwrites the check-out
                    // date and operator with the signing user.
                    int result = conn.Execute(sql, new { ModifierId = userSession.UserId, Status = ContainerStatus.SignFor, model.Id }, transaction: dbContextTransaction);
                    isSuccess = result > 0 ? true : false;


                    List<OperationLogModel> operationList = new List<OperationLogModel>();
                    operationList.Add(new OperationLogModel()
                    {
                        UserId = userSession.UserId,
                        BillId = model.Id,
                        TableName = DBTableName.CabinetWaybill,
                        OperateDate = DateTime.Now.ToString(),
                        OperateType = OperationLogType.ContainerWaybillSignFor,
                        Contents = $"柜子{model.ContainerNo.Trim()}的运单{model.DONO}签收成功",
                        JsonData = JsonConvert.SerializeObject(waybillPhotoModel),
                        Remarks = "",
                    });
                    // The log goes into the same transaction, so the images, status and log entry
                    // are committed together or not at all.
                    CommonDALHelper.WriteOperateLog_E(operationList, conn, dbContextTransaction);

                    // isSuccess was set before the commit. If the commit throws, the exception
                    // propagates and the flag is never returned.
                    dbContextTransaction.Commit();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return isSuccess;
        }

        /// <summary>
        /// 退回到已进仓
        /// </summary>
        /// <param name="batchOperateById"></param>
        /// <param name="userSession"></param>
        /// <returns></returns>
        public static bool ReturnInStock(BatchOperateById batchOperateById, UserSession userSession)
        {
            bool isSuccess = false;

            try
            {
                // An empty or missing id list is refused before any query runs.
                if (batchOperateById.IdCollection == null || !(batchOperateById.IdCollection.Count > 0))
                {
                    throw new Exception("Please select the waybill that needs to be returned to InStock");
                }

                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // Rows are loaded by id; ids with no matching row are left out of the checks.
                    string sql = $@"select FID as Id,FSTATUS as Status,FDONO DONO,FCONTAINERNO ContainerNo,FCABINETLINEID CabinetLineId from T_SAL_CABINETWAYBILL 
                        where FId in @Ids;";
                    var data = conn.Query<CabinetWaybillModel>(sql, new { Ids = batchOperateById.IdCollection }).ToList();
                    List<long> fCabinetLineIdList = new List<long>();
                    if (data == null || !(data.Count > 0))
                    {
                        throw new Exception("Only waybills with a Planned status can be returned");
                    }
                    else
                    {
                        string waybill = "";
                        // Each loaded row must be Routed. Non-Routed rows have their DONO
                        // collected for the error, and Routed rows have their line id kept for the
                        // cleanup below. Convert.ToInt64 turns a null line id into 0.
                        foreach (var item in data)
                        {
                            if (item.Status != ContainerStatus.Routed)
                            {
                                waybill += item.DONO + ",";
                            }
                            else
                            {
                                fCabinetLineIdList.Add(Convert.ToInt64(item.CabinetLineId));
                            }
                        }
                        if (!string.IsNullOrWhiteSpace(waybill))
                        {
                            // The Substring drops the trailing comma, turning "A1,B2," into
                            // "A1,B2".
                            throw new Exception($"The status of waybill [{waybill.Substring(0, waybill.Length - 1)}] is not 'Planned'");
                        }
                    }

                    sql = $@"Update T_SAL_CABINETWAYBILL set FSTATUS='{ContainerStatus.EnteredWarehouse}',FCABINETLINEID='' where FId in @Ids;
                                            delete T_SAL_CABINETLINE where FId in ({string.Join(",", fCabinetLineIdList.ToArray())}) 
                                             and FID not in (select FCABINETLINEID from T_SAL_CABINETWAYBILL where FCABINETLINEID in ({string.Join(",", fCabinetLineIdList.ToArray())}));
                                            ";
                    int result = conn.Execute(sql, new { Ids = batchOperateById.IdCollection });
                    // The success log records the loaded rows and the user, both serialized to
                    // JSON.
                    logger.Info($"退回到已进仓成功，修改的运单：{StringUtils.JsonToString(data)}" +
                       $"操作人信息：{StringUtils.JsonToString(userSession)}");
                    isSuccess = result > 0 ? true : false;
                }
            }
            catch (Exception ex)
            {
                // The failure log records the request and the user before the exception is
                // rethrown.
                logger.Info($"退回到已进仓失败，传入参数：{StringUtils.JsonToString(batchOperateById)}" +
                       $"操作人信息：{StringUtils.JsonToString(userSession)}");
                throw ex;
            }

            return isSuccess;
        }
    }
}
