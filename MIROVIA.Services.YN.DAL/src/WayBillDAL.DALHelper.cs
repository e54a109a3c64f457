/*
 * Runs waybill data-access operations, each on its own SqlConnection built from the configured
 * connection string, using Dapper. The operations are: returning zero-amount paid fee rows to the
 * freight-update status, replacing a goods picture, storing waybill photos, exporting master and
 * detail Excel lists, and batch-setting the IDN classification on detail rows. Each method checks
 * its input first and throws an Exception carrying a user-facing message for any rule it rejects.
 * Its catch then rethrows, so callers see validation failures and database failures the same way.
 * Only the photo method opens a transaction. The two export methods share one flow: collect ids,
 * pick the data and template, build the file name, confine the path with
 * BuildExportFilePathInFolder, then hand off to ExcelHeper.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.SqlClient;
using MIROVIA.Services.YN.Library;
using Dapper;
using MIROVIA.Services.YN.Model;
using Newtonsoft.Json;
using log4net;

namespace MIROVIA.Services.YN.DAL
{
    public partial class WayBillDALHelper
    {
        #region 退回到待更新运费
        /// <summary>
        /// 批量退回到待更新运费
        /// </summary>
        /// <param name="batchWaybillModel"></param>
        /// <param name="userSession"></param>
        public static bool ReturnWayBillPaymentStatus(BatchWaybillModel batchWaybillModel, UserSession userSession)
        {
            // Stays false unless the final update changes at least one row.
            bool result = false;
            try
            {
                // A null or empty id list is rejected before any connection is opened.
                if (batchWaybillModel.WaybillIds == null || batchWaybillModel.WaybillIds.Count < 1)
                {
                    throw new Exception(string.Format("请传入收货单的Id"));
                }
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {

                    // Only fee rows that are Paid and have both ActualPayment and TOTALAMOUNT
                    // equal to zero are selected. Dapper expands "in @Ids" into one parameter per
                    // list element.
                    string sql = string.Format(@"select  PaymentStatus,Number,CustomerNumber,Id from V_SAL_WAYBILL_FEE 
                                                    where Id in @Ids and ActualPayment=0 and TOTALAMOUNT=0 and PaymentStatus=@Status ;");
                    List<V_WayBillModel> WayBillModelCollection = conn.Query<V_WayBillModel>(sql, new
                    {
                        Ids = batchWaybillModel.WaybillIds,
                        @Status = PaymentStatus.Paid
                    }).ToList() as List<V_WayBillModel>;
                    // No qualifying row at all gives the broader message below.
                    if (WayBillModelCollection == null || WayBillModelCollection.Count < 1)
                    {
                        throw new Exception(string.Format("传入的收货单都不支持此操作，已付款并且付款金额为0的收货单才支持此操作"));
                    }
                    // This makes the operation all-or-nothing. If 3 ids are passed and only 2
                    // qualify, the counts differ and it throws before anything is updated.
                    if (batchWaybillModel.WaybillIds.Count != WayBillModelCollection.Count)
                    {
                        throw new Exception(string.Format("已付款并且付款金额为0的收货单才支持此操作"));
                    }

                    // The update matches on FWaybillID with the same id list, sets updatedFreight,
                    // and stamps the modifier and the server time.
                    sql = string.Format(@"update  T_SAL_WAYBILL_FEE set FPaymentStatus=@Status,
                                            FMODIFIERID=@ModifierId,FMODIFYDATE=getdate() where FWaybillID in @Ids;");
                    var retinfo = conn.Execute(sql, new
                    {
                        Status = PaymentStatus.updatedFreight,
                        Ids = batchWaybillModel.WaybillIds,
                        ModifierId = userSession.UserId
                    });
                    // Any positive row count counts as success. It is not compared with the number
                    // of ids.
                    result = retinfo > 0;

                    if (result)
                    {
                        // The request is logged as JSON on both outcomes so the affected ids can
                        // be traced.
                        logger.Info("退回到待更新运费成功，参数："+StringUtils.JsonToString(batchWaybillModel));
                    }
                    else
                    {
                        logger.Error("退回到待更新运费失败，参数："+StringUtils.JsonToString(batchWaybillModel));
                    }
                }
            }
            catch (Exception ex)
            { 
                throw ex;
            }
            return result;
        }

        #endregion

        #region 修改货物图片
        /// <summary>
        /// 修改货物图片
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="wayBillVolume"></param>
        public static bool UpdateWaybillGoodsImage(UserSession userSession, WayBillVolumeModel wayBillVolume)
        {
            bool result = false;
            try
            {
                // A null Id or one below 1 is rejected. Picture is not checked and is written
                // exactly as given.
                if (wayBillVolume.Id == null || wayBillVolume.Id<1)
                {
                    throw new Exception(string.Format("请传入Id"));
                }
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    
                    string sql = string.Format(@"update  T_SAL_WAYBILL_V set FPicture=@Picture where FID = @Id;");
                    var retinfo = conn.Execute(sql, new
                    {
                        Id = wayBillVolume.Id,
                        Picture = wayBillVolume.Picture
                    });
                    // If no T_SAL_WAYBILL_V row has this FID, the result is false with only an
                    // error log and no exception.
                    result = retinfo > 0;

                    if (result)
                    {
                        // Both the request and the whole session are serialized into the log line.
                        logger.Info("修改货物图片成功，参数：" + StringUtils.JsonToString(wayBillVolume) + "修改人：" + StringUtils.JsonToString(userSession));
                    }
                    else
                    {
                        logger.Error("修改货物图片失败，参数：" + StringUtils.JsonToString(wayBillVolume) + "修改人："+ StringUtils.JsonToString(userSession));
                    }
                }
            }
            catch (Exception ex)
            { 
                throw ex;
            }
            return result;
        }
        #endregion

        #region 收货单打印拍照
        /// <summary>
        /// 收货单拍照
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="waybillPhotoModel"></param>
        public static bool WaybillPhotograph(UserSession userSession, WaybillPhotoModel waybillPhotoModel)
        {
            bool result = false;
            try
            {
                // A blank waybill number is rejected before anything touches the database.
                if (string.IsNullOrWhiteSpace(waybillPhotoModel.WaybillNumber))
                {
                    throw new Exception("请输入需要拍照的收货单");
                }
                if (waybillPhotoModel.ImageList == null || waybillPhotoModel.ImageList.Count<0)
                {
                    throw new Exception("请传入图片");
                }
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // The connection must be open before BeginTransaction can be called.
                    if (conn.State == ConnectionState.Closed) conn.Open();
                    // Every later command runs in this transaction. The photo delete and insert,
                    // the remark append and the operation log become visible together at Commit,
                    // and an exception before Commit leaves none of them committed.
                    IDbTransaction iDbTransaction = conn.BeginTransaction();
                    //检查收货单状态
                    string sql = string.Format(@"select FID as Id ,FNUMBER as Number ,FSTATUS as Status,FMarks as Marks,FREMARKS Remarks from T_SAL_WAYBILL 
                                                where FNUMBER = @Number ;");
                    // FirstOrDefault takes the first row if several share the number, and gives
                    // null when none match, which leads to the not-found message.
                    WayBillModel wayBillModel = conn.Query<WayBillModel>(sql, new
                    {
                        Number=waybillPhotoModel.WaybillNumber
                    }, transaction: iDbTransaction).FirstOrDefault();
                    if (wayBillModel != null)
                    {
                        // Only the OutWarehouse status is refused here. Every other status is
                        // allowed to take photos.
                        if (wayBillModel.Status == WayBillStatus.OutWarehouse)
                        {
                            throw new Exception(string.Format("已入库的收货单才可以拍照，收货单{0}未入库或{1}", waybillPhotoModel.WaybillNumber, WayBillStatus.OutWarehouse));
                        }
                    }
                    else
                    {
                        throw new Exception(string.Format("收货单{0}未找到", waybillPhotoModel.WaybillNumber));
                    }
                    List<string> ImageList = waybillPhotoModel.ImageList;
                    List<object> fileList = new List<object>();
                    // The empty image list is rejected here, after the lookup, so a missing
                    // waybill is reported before a missing picture.
                    if (ImageList.Count < 1)
                    {
                        throw new Exception(string.Format("拍照必须有图片才可以操作"));
                    }
                    // Builds one parameter object per image URI, each tied to the waybill's FID
                    // with a fixed table name and type.
                    for (var x = 0; x < ImageList.Count; x++)
                    {
                        var arItem = ImageList[x];
                        var itemFile = new
                        {
                            TableDataId = wayBillModel.Id,
                            ImageUri = arItem,
                            ForTable = "T_SAL_WAYBILL",
                            Type = "WAYBILL",
                        };
                        fileList.Add(itemFile);
                    }
                    // Existing WAYBILL photos for this waybill are deleted first, so the new list
                    // replaces them rather than adding to them. For example, 3 stored photos and 2
                    // sent images leave 2 rows.
                    sql = string.Format(@"delete T_BD_FILE where FTABLEDATAID=@TableDataId and FFORTABLE='T_SAL_WAYBILL' and FTYPE='WAYBILL';");
                    conn.Execute(sql, new { TableDataId = wayBillModel.Id },transaction:iDbTransaction);
                    sql = string.Format(@"insert T_BD_FILE(FTABLEDATAID,FFORTABLE,FFILEURL,FTYPE) values(@TableDataId,@ForTable,@ImageUri,@Type);");
                    // When Dapper gets a list as its parameter, it runs the insert once per
                    // element and sums the affected rows. So retinfo equals the number of images
                    // inserted.
                    int retinfo = conn.Execute(sql, transaction: iDbTransaction, param: fileList);
                    // Remarks are appended to the existing FREMARKS text only when images were
                    // inserted and the request carries non-blank remarks.
                    if (retinfo > 0 && !string.IsNullOrWhiteSpace(waybillPhotoModel.Remarks))
                    {
                        sql = string.Format(@"update T_SAL_WAYBILL set FREMARKS=FREMARKS+@Remarks where FId=@Id");
                        conn.Execute(sql, new
                        {
                            Id = wayBillModel.Id,
                            Remarks = waybillPhotoModel.Remarks
                        }, transaction: iDbTransaction);
                    }
                    result = retinfo > 0;
                    // A single operation log entry records the whole request as JSON. It uses the
                    // same connection and transaction, so a log failure stops the commit.
                    List<OperationLogModel> logList = new List<OperationLogModel>();
                    logList.Add(new OperationLogModel()
                    {
                        UserId = userSession.UserId,
                        BillId = wayBillModel.Id,
                        TableName = DBTableName.WAYBILL,
                        OperateDate = DateTime.Now.ToString(),
                        OperateType = OperationLogType.ReceiptPhotograph,
                        Contents = string.Format("收货单{0}拍照成功", wayBillModel.Number.Trim()),
                        JsonData = JsonConvert.SerializeObject(waybillPhotoModel),
                        Remarks = ""
                    });
                    CommonDALHelper.WriteOperateLog_E(logList, conn, iDbTransaction);
                    // Commit comes last, after the log write, so all of the steps land together.
                    iDbTransaction.Commit();
                }
            }
            catch (Exception ex)
            {
                    throw ex;
            }
            return result;
        }
        #endregion

        #region 导出主单
        /// <summary>
        /// 导出主单
        /// </summary>
        /// <param name="wayBillModels"></param>
        /// <param name="userSession"></param>
        /// <returns></returns>
        public static string ExportMasterList(UserSession userSession, WayBillModels wayBillModels)
        {
            var fileName = "";
            try
            {
                // When a batch container is given, the ids from its detail rows replace any
                // wayBills the caller sent. Blank WaybillId values are skipped, and
                // Convert.ToInt32 throws on non-numeric ones.
                if (wayBillModels != null && wayBillModels.container != null)
                {
                    wayBillModels.wayBills = new List<WayBillModel>();
                    if (wayBillModels.container.WayBillDetailsCollection != null && wayBillModels.container.WayBillDetailsCollection.Count > 0)
                    {
                        foreach (var waybill in wayBillModels.container.WayBillDetailsCollection)
                        {
                            if (!string.IsNullOrWhiteSpace(waybill.WaybillId))
                            {
                                wayBillModels.wayBills.Add(new WayBillModel()
                                {
                                    Id = Convert.ToInt32(waybill.WaybillId),
                                });
                            }
                        }
                    }
                    else
                    {
                       
                        // A batch with no detail rows is rejected and named by its InsideNO.
                        throw new Exception(string.Format("批次{0}还没有收货单！", wayBillModels.container.InsideNO));
                    }

                }
                // Covers three cases: no input, no container and no waybills, and a container
                // whose detail ids were all blank.
                if (wayBillModels == null || wayBillModels.wayBills == null || wayBillModels.wayBills.Count < 1)
                {

                    throw new Exception("请至少选择一个收货单！");
                }

                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    List<ContainerSendModel> tracList = new List<ContainerSendModel>();
                    // The base folder comes from configuration. The export folder and the template
                    // paths are joined under it with a backslash.
                    string ImportFilePath = ConfigHelper.GetConfigValue(ConfigKey.ExportFilePath);
                    string exportPath = string.Format("{0}\\{1}", ImportFilePath, ExportFilePath.ExportPath);
                    string templatePath = string.Format("{0}\\{1}", ImportFilePath, ExportFilePath.MasterListExportTemplate);
                    // Runs before every export, on the export folder, with the argument 5 as
                    // given.
                    FileHelper.DeleteSpecialDirectoryData(exportPath, 5);

                    string result = "";
                    List<V_WayBillModel> wayBillDetailsList = new List<V_WayBillModel>();
                    if (wayBillModels.container != null)
                    {
                        // Builds the container file name from InsideNO, QTY in parentheses,
                        // LoadingDate with its dashes removed, and the suffix. For example,
                        // InsideNO "B7", QTY 12 and LoadingDate "ab-cd" give "B7-(12)-abcd-general
                        // list.xlsx".
                        fileName = wayBillModels.container.InsideNO+"-"+"("+ wayBillModels.container.QTY + ")"+"-"+wayBillModels.container.LoadingDate.Replace("-","") + string.Format("{0}.xlsx", "-general list");
                        // The master export for a container uses WayBillCollection, not the detail
                        // collection, together with the container template.
                        wayBillDetailsList = wayBillModels.container.WayBillCollection;
                        templatePath = string.Format("{0}\\{1}", ImportFilePath, ExportFilePath.ContainerMasterListExportTemplate);
                    }
                    else
                    {
                        V_WayBillModel v_WayBillModel = new V_WayBillModel();
                        // Ids are joined with commas, and a null Id becomes 0. For example, 12,
                        // null and 7 give "12,0,7".
                        v_WayBillModel.WaybillId = string.Join(",", wayBillModels.wayBills.Select(s => s.Id.GetValueOrDefault()).ToArray());
                        v_WayBillModel.FormNO = wayBillModels.FormNO;
                        // Asks QueryWayBill for the first page with a limit of 9999 rows, so the
                        // selection is fetched as one page.
                        v_WayBillModel.limit = 9999;
                        v_WayBillModel.page = 1;
                        int totalCount = 0;
                        wayBillDetailsList = QueryWayBill(userSession, v_WayBillModel, ref totalCount);
                        if (wayBillDetailsList == null)
                        {
                            throw new Exception(string.Format("未找到所选择收货单的信息！"));
                        }
                        if (string.IsNullOrWhiteSpace(wayBillModels.ExportFileName))
                        {
                            // When the caller gives no name prefix, this default prefix is used.
                            wayBillModels.ExportFileName = "DL-ALL-ALL-ALL-(ALL)-";
                        }

                        // The name is the prefix followed by a 14-digit yyyyMMddHHmmss stamp and
                        // ".xlsx". Its resolution is one second.
                        fileName =wayBillModels.ExportFileName+ string.Format("{0}.xlsx", DateTime.Now.ToString("yyyyMMddHHmmss"));


                        if (wayBillDetailsList == null)
                        {
                            throw new Exception(string.Format("未找到所选择收货单的详细信息！"));
                        }
                    }
                    // For the JYPC login type, the customer template overrides whichever template
                    // was chosen, in the container case as well.
                    if (userSession.LoginType == "JYPC") templatePath = string.Format("{0}\\{1}", ImportFilePath, ExportFilePath.CustomerMasterListExportTemplate);
                    // The written path is BuildExportFilePathInFolder's checked path. The
                    // container is passed through and is null outside the batch case.
                    result = ExcelHeper.ExportMasterList(userSession, templatePath, BuildExportFilePathInFolder(exportPath, fileName), wayBillDetailsList, wayBillModels.container);
                }


            }
            catch (Exception ex)
            {
                throw ex;
            }
            // Returns only the file name, not the folder that holds the written file.
            return fileName;
        }
        #endregion

        #region 导出详细
        /// <summary>
        /// 导出明细
        /// </summary>
        /// <param name="wayBillModels"></param>
        /// <param name="userSession"></param>
        /// <returns></returns>
        public static string ExportMasterDetailsList(UserSession userSession, WayBillModels wayBillModels)
        {
            var fileName = "";
            try
            {
                // Same id collection as the master export: the container's detail rows replace the
                // caller's wayBills, and blank ids are skipped.
                if (wayBillModels != null && wayBillModels.container != null)
                {
                    wayBillModels.wayBills = new List<WayBillModel>();
                    if (wayBillModels.container.WayBillDetailsCollection != null && wayBillModels.container.WayBillDetailsCollection.Count > 0)
                    {
                        foreach (var waybill in wayBillModels.container.WayBillDetailsCollection)
                        {
                            if (!string.IsNullOrWhiteSpace(waybill.WaybillId))
                            {
                                wayBillModels.wayBills.Add(new WayBillModel()
                                {
                                    Id = Convert.ToInt32(waybill.WaybillId),
                                });
                            }
                        }
                    }
                    else
                    {
                        // A batch with no detail rows is rejected and named by its InsideNO.
                        throw new Exception(string.Format("批次{0}还没有收货单！", wayBillModels.container.InsideNO));
                    }
                }

                // Rejects the request when no waybill id remains after the container step.
                if (wayBillModels == null || wayBillModels.wayBills == null || wayBillModels.wayBills.Count < 1)
                {

                    throw new Exception("请至少选择一个收货单！");
                }
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    List<ContainerSendModel> tracList = new List<ContainerSendModel>();
                    string ImportFilePath = ConfigHelper.GetConfigValue(ConfigKey.ExportFilePath);
                    string exportPath = string.Format("{0}\\{1}", ImportFilePath, ExportFilePath.ExportPath);
                    string templatePath = string.Format("{0}\\{1}", ImportFilePath, ExportFilePath.MasterDetailsListExportTemplate);
                    // The same export-folder cleanup call as the master export, made before
                    // writing.
                    FileHelper.DeleteSpecialDirectoryData(exportPath, 5);

                    string result = "";
                    List<V_WayBillModel> wayBillDetailsList = new List<V_WayBillModel>();
                    if (wayBillModels.container != null)
                    {
                        // Same naming pattern as the master export, with the suffix "-Detailed
                        // list.xlsx".
                        fileName = wayBillModels.container.InsideNO + "-" + "("+ wayBillModels.container.QTY + ")" +"-"+ wayBillModels.container.LoadingDate.Replace("-","") + string.Format("{0}.xlsx", "-Detailed list");
                        // The container case here uses WayBillDetailsCollection and keeps the
                        // default details template. There is no container-specific template.
                        wayBillDetailsList = wayBillModels.container.WayBillDetailsCollection;
                    }
                    else
                    {

                        V_WayBillModel v_WayBillModel = new V_WayBillModel();
                        v_WayBillModel.WaybillId = string.Join(",", wayBillModels.wayBills.Select(s => s.Id.GetValueOrDefault()).ToArray());
                        // FormNO is fixed to "DCCX" instead of the caller's FormNO, and the rows
                        // come from QueryExportMasterDetailsList.
                        v_WayBillModel.FormNO = "DCCX";
                        v_WayBillModel.limit = 9999;
                        v_WayBillModel.page = 1;
                        int totalCount = 0;
                        wayBillDetailsList = QueryExportMasterDetailsList(userSession, v_WayBillModel, ref totalCount);
                        if (string.IsNullOrWhiteSpace(wayBillModels.ExportFileName))
                        {
                            wayBillModels.ExportFileName = "DL-ALL-ALL-ALL-(ALL)-";
                        }

                        fileName =wayBillModels.ExportFileName+ string.Format("{0}.xlsx", DateTime.Now.ToString("yyyyMMddHHmmss"));

                        // Only null is refused. An empty result still goes on to the Excel export.
                        if (wayBillDetailsList == null)
                        {
                            throw new Exception(string.Format("未找到所选择收货单的详细信息！"));
                        }
                    }
                    // For the JYPC login type, the customer details template replaces the default
                    // one.
                    if (userSession.LoginType == "JYPC") templatePath = string.Format("{0}\\{1}", ImportFilePath, ExportFilePath.CustomerDetailsListExportTemplate);
                    result = ExcelHeper.ExportMasterDetailsList(userSession, templatePath, BuildExportFilePathInFolder(exportPath, fileName), wayBillDetailsList);
                }


            }
            catch (Exception ex)
            {
                throw ex;
            }
            return fileName;
        }
        #endregion

        /// <summary>
        /// 拼接导出文件路径，文件必须位于导出目录内
        /// </summary>
        private static string BuildExportFilePathInFolder(string exportPath, string fileName)
        {
            // This raw backslash join is the value returned when the check passes.
            string filePath = string.Format("{0}\\{1}", exportPath, fileName);
            // The trailing separator makes the prefix test match whole folder names. Without it,
            // "C:\out2\f.xlsx" would pass for the folder "C:\out".
            string folderFullPath = System.IO.Path.GetFullPath(exportPath).TrimEnd('\\', '/') + "\\";
            string fileFullPath = System.IO.Path.GetFullPath(filePath);
            // The comparison is ordinal and ignores case. A name such as "..\x.xlsx" resolves
            // outside the folder, fails this test and throws.
            if (!fileFullPath.StartsWith(folderFullPath, StringComparison.OrdinalIgnoreCase))
            {
                throw new Exception("导出文件名不正确！");
            }
            return filePath;
        }

        #region 批量修改印尼分类
        public static bool BatchModifyIDNGoodsNature(UserSession userSession, BatchWaybillVolumeModel batchWaybillVolumeModel)
        {
            // Becomes true once the update statement runs, whatever row count it returns.
            bool result = false;
            IDbTransaction iDbTransaction = null;
            try
            {
                // Requires a classification Id of at least 1 and a non-empty IdList of detail-row
                // FIDs.
                if (batchWaybillVolumeModel == null || batchWaybillVolumeModel.Id == null || batchWaybillVolumeModel.Id < 1 || batchWaybillVolumeModel.IdList.Count == 0)
                {
                    throw new Exception(string.Format("传入的参数不对，明细Id和印尼分类Id必填! "));
                }
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    //检查印尼分类是否存在
                    string sql = string.Format(@"select a.FID as Id from T_BD_SUPPORTINFO a  where a.FID=@Id and a.FFORBIDSTATUS=0 ;");
                    // The classification must exist in T_BD_SUPPORTINFO with FFORBIDSTATUS equal
                    // to 0.
                    dynamic idnClass = conn.QueryFirstOrDefault(sql, new
                    {
                        Id = batchWaybillVolumeModel.Id
                    });
                    if (idnClass == null)
                    {
                        throw new Exception(string.Format("印尼分类不存在，请检查！"));
                    }

                    //检查更改的数据是否已经设置了印尼分类
                    sql = string.Format(@"select distinct t3.FNUMBER from  T_SAL_WAYBILL_V  t1 left join T_AR_RECEIVABLE_VOLUME t2 on t2.FWAYBILLID=t1.FWAYBILLID
                                    left join T_SAL_WAYBILL t3 on t3.FID=t2.FWAYBILLID  where isnull(FNUMBER,'')<>'' and t1.FID in @Ids ");
                    // The left joins go from detail row to receivable volume to waybill. FNUMBER
                    // is filled only when a receivable volume row exists for the detail's waybill,
                    // so one such row blocks the whole batch, and the message lists the distinct
                    // waybill numbers.
                    List<string> WaybillList = conn.Query<string>(sql, new
                    {
                        Ids = batchWaybillVolumeModel.IdList
                    }).ToList();
                    if (WaybillList != null && WaybillList.Count > 0)
                    {
                        throw new Exception(string.Format("收货单{0}已确认印尼分类，不能修改印尼分类", string.Join(",", WaybillList.ToArray())));
                    }
                    sql = string.Format(@"update T_SAL_WAYBILL_V set FIDNGoodsNatureId=@Id,FMODIFIERID=@ModifierId,FMODIFYDATE=GETDATE()
                                                        where FID in @Ids; ");
                    // Every listed detail row gets the classification and the modifier stamp in
                    // one statement. The row count is not checked.
                    int retinfo = conn.Execute(sql, new
                    {
                        Id = batchWaybillVolumeModel.Id,
                        Ids = batchWaybillVolumeModel.IdList,
                        ModifierId = userSession.UserId,
                    });
                    logger.Info("修改印尼分类成功！操作人：" + StringUtils.JsonToString(userSession) + "修改参数：" + StringUtils.JsonToString(batchWaybillVolumeModel));
                    result = true;
                    // BillId holds the classification id, not a detail id. iDbTransaction is never
                    // assigned, so the log write runs with a null transaction after the update has
                    // already been applied.
                    CommonDALHelper.WriteOperateLog(new OperationLogModel()
                    {
                        UserId = userSession.UserId,
                        BillId = batchWaybillVolumeModel.Id,
                        TableName = "T_SAL_WAYBILL_V",
                        OperateDate = DateTime.Now.ToString(),
                        OperateType = "批量修改印尼分类",
                        Contents = string.Format("收货单明细ID{0}修改印尼分类成功", string.Join(",", batchWaybillVolumeModel.IdList.ToArray())),
                        JsonData = "",
                        Remarks = "",
                    }, conn, iDbTransaction);

                }
            }
            catch (Exception ex)
            { 
                // The failure is logged at Info level with the exception serialized as JSON, then
                // rethrown.
                logger.Info("修改印尼分类失败！操作人：" + StringUtils.JsonToString(userSession) +  "修改参数：" + StringUtils.JsonToString(batchWaybillVolumeModel) +"错误："+ StringUtils.JsonToString(ex));
                throw ex;
            }
            return result;
        }

        #endregion
    }
}
