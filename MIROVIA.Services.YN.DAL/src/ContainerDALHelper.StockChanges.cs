/*
 * Database routines for container batches, each opening its own SqlConnection and running
 * parameterised Dapper queries. CancelUnLoadingContainer moves one batch from Unloaded back to
 * Arrived. BatchModifyContainerStock moves a set of Finish batches to Arrived with a destination
 * stock and an entry date. Both check the batch's company against the comma-separated AllCompany
 * list of the UserSession, then update rows and write an operation log inside one transaction.
 * After that commit, BatchModifyContainerStock calls ModifyContainerNewTrack, which adds a track
 * row per batch and refreshes the latest-track text on the batch and its waybills, with no
 * transaction. ExportInventoryList reloads one batch's detail, checks it has waybills and hands
 * its rows to an Excel writer, returning the file name.
 */
using Dapper;
using log4net;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using MIROVIA.Services.YN.Library;
using MIROVIA.Services.YN.Model;

namespace MIROVIA.Services.YN.DAL
{
    public partial class ContainerDALHelper
    {

        /// <summary>
        /// 取消完成卸车
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="ContainerId"></param>
        /// <param name="Token"></param>
        /// <returns></returns>
        public static bool CancelUnLoadingContainer(UserSession userSession, string ContainerId, string Token)
        {
            // Stays false unless the status update reports at least one affected row.
            bool result = false;
            IDbTransaction tran = null;
            // Starts as an empty model so the catch block has something to serialise when the
            // failure comes before the query.
            var Container = new ContainerModel();
            try
            {
                if (string.IsNullOrWhiteSpace(ContainerId))
                {
                    // Thrown inside the try, so it also passes through the catch, which logs and
                    // rethrows.
                    throw new Exception("Id不允许为空！");
                }
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (conn.State == ConnectionState.Closed)
                        conn.Open();
                    // The read, the status update and the operation log share this transaction, so
                    // they commit together; if anything throws before Commit, disposing the
                    // connection discards the uncommitted work.
                    tran = conn.BeginTransaction();
                    string strSql = "";

                    #region  查询批次详情
                    // The WHERE clause filters on both Id and Status, so a batch in any status
                    // other than Unloaded returns no row at all.
                    strSql = $@"select a.FId as Id,FINSIDENO AS InsideNO,FLOADINGDATE as  LoadingDate,  
                                                            FEXTERNALNO	ExternalNO,FTITLENO	TitleNO,FESTIMATEDARRIVALDATE EstimatedArrivalDate,	a.FREMARKS Remarks,	
                                                            FETDDATE ETDDate,FSTATUS Status,FENDPORTID EndPortId ,b.FNumber EndPortNumber,a.FCOMPANYID CompanyId
                                                                from T_SAL_CONTAINER a left join T_BD_SUPPORTINFO b on b.FId=a.FENDPORTID
                                                            where a.FID=@Id and FSTATUS=@Status";
                    Container = conn.Query<ContainerModel>(strSql, new { Id = ContainerId, Status = ContainerStatus.Unloaded }, tran).FirstOrDefault();

                    // Null covers both an unknown Id and a batch that is not Unloaded; both report
                    // the same not-found message.
                    if (Container == null)
                    {
                        throw new Exception("批次未找到");
                    }
                    if (Container.Status != ContainerStatus.Unloaded)
                    {
                        // The message builds the required status name by formatting
                        // ContainerStatus.Unloaded into the text.
                        throw new Exception(string.Format("{0}的批次才可以取消完成卸车", ContainerStatus.Unloaded));
                    }

                    //加一个验证,公司的权限不对不允许操作,只有管理员和管理员的权限,可以操作
                    if (string.IsNullOrWhiteSpace(userSession.AllCompany) || (!string.IsNullOrWhiteSpace(userSession.AllCompany) && !userSession.AllCompany.Split(',').ToList().Contains(Container.CompanyId.ToString())))
                    {
                        // Refused when AllCompany is blank or its comma-split entries lack the
                        // batch's CompanyId as text; for AllCompany "3,7", CompanyId 5 throws and
                        // CompanyId 7 passes. Matching is an exact string compare, so "3, 7" would
                        // not match 7.
                        throw new Exception($"当前操作的员工没有批次{Container.InsideNO}取消完成卸车操作的权限");
                    }
                    //加一个验证,公司的权限不对不允许操作,只有管理员和管理员的权限,可以操作
                    if (string.IsNullOrWhiteSpace(userSession.AllCompany) || (!string.IsNullOrWhiteSpace(userSession.AllCompany) && !userSession.AllCompany.Split(',').ToList().Contains(Container.CompanyId.ToString())))
                    {
                        throw new Exception($"当前操作的员工没有批次{ Container.InsideNO}取消完成卸车操作的权限");
                    }
                    #endregion
                    // Keyed on Id alone; res holds the affected row count and later decides the
                    // return value.
                    int res = conn.Execute("Update sc set sc.FSTATUS=@Status from T_SAL_CONTAINER sc  where sc.FID=@Id", new { Id = ContainerId, Status = ContainerStatus.Arrived, ModifierId = userSession.UserId }, tran);
                    logger.Info("更新柜子轨迹成功");
                    // A non-numeric ContainerId throws a FormatException here; the update has
                    // already run but is uncommitted, so it is discarded.
                    var keyid = Convert.ToInt64(ContainerId);
                    #region 添加操作日志
                    // Written through the same connection and transaction, so the log row commits
                    // or is discarded together with the status change.
                    CommonDALHelper.WriteOperateLog(new OperationLogModel()
                    {
                        UserId = userSession.UserId,
                        BillId = keyid,
                        TableName = DBTableName.Container,
                        OperateDate = System.DateTime.Now.ToString(),
                        OperateType = "取消完成卸车",
                        Contents = $"批次{Container.InsideNO}取消完成卸车",
                        JsonData = ""
                    }, conn, tran);
                    #endregion
                    logger.Info("取消完成卸车添加日志完成" + JsonConvert.SerializeObject(Container));
                    tran.Commit();
                    // Commit has already happened, so false here means the update touched no rows,
                    // not that the change was rolled back.
                    result = res > 0 ? true : false;
                }
            }
            catch (Exception ex)
            {
                // Logs whatever batch state was reached (the empty model, or null when the batch
                // was not found) before passing the exception on.
                logger.Info("取消完成卸车失败添加日志完成" + JsonConvert.SerializeObject(Container));
                throw ex;
            }
            return result;
        }

        /// <summary>
        /// 批量修改目的地仓库（主要用于分期异常后期处理，逻辑跟批量修改入仓通用，只是此时的批次状态不是已入仓状态，所以需要特殊处理）
        /// </summary>
        /// <returns></returns>
        public static bool BatchModifyContainerStock(UserSession userSession, BatchContainerModels batchContainer)
        {
            bool result = false;
            IDbTransaction tran = null;
            try
            {
                // Checks run in this order: Ids, then EndStockId, then ArrivalEndStockDate; the
                // first failure throws before any connection is opened.
                if (batchContainer == null || batchContainer.Ids == null || batchContainer.Ids.Count == 0)
                {
                    throw new Exception($"传入的参数不对，柜子Id必须传入");
                }
                // An EndStockId of 0 counts as missing, the same as null.
                if (batchContainer == null || batchContainer.EndStockId == null || batchContainer.EndStockId == 0)
                {
                    throw new Exception($"传入的参数不对，目的地仓库Id必须传入");
                }
                // The date stays a string and is passed as a SQL parameter; it is not parsed here.
                if (string.IsNullOrWhiteSpace(batchContainer.ArrivalEndStockDate))
                {
                    throw new Exception($"传入的参数不对，入仓时间必须传入");
                }
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (conn.State == ConnectionState.Closed)
                        conn.Open();
                    // This transaction covers the read, the update and the log; track writing
                    // happens only after Commit.
                    tran = conn.BeginTransaction();

                    string strSql = "";
                    #region  查询批次 只读取已完成装车状态的
                    strSql = $@"select a.FId as Id,FINSIDENO AS InsideNO,FLOADINGDATE as  LoadingDate,  
                                                            FEXTERNALNO	ExternalNO,FTITLENO	TitleNO,FESTIMATEDARRIVALDATE EstimatedArrivalDate,	a.FREMARKS Remarks,	
                                                            FETDDATE ETDDate,FSTATUS Status,FENDPORTID EndPortId ,b.FNumber EndPortNumber,a.FCOMPANYID CompanyId
                                                                from T_SAL_CONTAINER a left join T_BD_SUPPORTINFO b on b.FId=a.FENDPORTID
                                                            where a.FID in @Ids and FSTATUS=@Status";
                    // Dapper expands "in @Ids" into one parameter per list item. Only Finish rows
                    // come back, so other ids drop out silently; for Ids 1, 2 and 3 where only 2
                    // is not Finish, Containers holds 1 and 3.
                    var Containers = conn.Query<ContainerModel>(strSql, new { Ids = batchContainer.Ids, Status = ContainerStatus.Finish }, tran).ToList();

                    // Throws only when none of the requested batches are in Finish status.
                    if (Containers == null || Containers.Count < 1)
                    {
                        throw new Exception("已完成装车的才可入仓");
                    }

                    //加一个验证,公司的权限不对不允许操作,只有管理员和管理员的权限,可以操作
                    if (string.IsNullOrWhiteSpace(userSession.AllCompany) || (!string.IsNullOrWhiteSpace(userSession.AllCompany)))
                    {
                        // Collects the InsideNO of every batch outside the user's companies, so
                        // one message names all refused batches instead of stopping at the first.
                        var noOPCompanys = new List<string>();
                        foreach (var Container in Containers)
                        {
                            if (!userSession.AllCompany.Split(',').ToList().Contains(Container.CompanyId.ToString()))
                            {
                                noOPCompanys.Add(Container.InsideNO);
                            }
                        }
                        if (noOPCompanys != null && noOPCompanys.Count > 0)
                        {
                            throw new Exception($"当前操作的员工没有批次{string.Join(",", noOPCompanys.ToArray())}入仓的权限");
                        }
                    }
                    #endregion
                    // Replaces the caller's Ids with the filtered list, so the caller's object
                    // reflects only the processed batches after return.
                    batchContainer.Ids = Containers.Select(s => s.Id.Value).ToList();
                    // The UPDATE and the track use only the Ids of the Finish batches read and checked above.
                    // Both statements run in one Execute call, so
                    // result1 is the total row count of the two updates.
                    string SqlStr = $@"update T_SAL_CONTAINER set FSTATUS=@Status, FENDSTOCKID=@EndStockId,FMODIFIERID=@ModifierId,FMODIFYDATE=GETDATE(),FARRIVALENDSTOCKDATE=@ArrivalEndStockDate where FID in @Ids; 
                                           update sw set sw.FENDSTOCKID=@EndStockId from T_SAL_WAYBILL sw left join T_SAL_CONTAINER_W  scw on scw.FWAYBILLID=sw.FID where scw.FCONTAINERID in @Ids;
                                                    ";
                    int result1 = conn.Execute(SqlStr, new { EndStockId = batchContainer.EndStockId, Ids = batchContainer.Ids, ModifierId = userSession.UserId, ArrivalEndStockDate = batchContainer.ArrivalEndStockDate, Status = ContainerStatus.Arrived }, tran);
                    // The log is written only when at least one row changed.
                    if (result1 > 0)
                    {
                        #region 添加操作日志
                        // BillId holds the user id rather than a batch id; Contents lists the
                        // InsideNO of every batch, joined by commas.
                        CommonDALHelper.WriteOperateLog(new OperationLogModel()
                        {
                            UserId = userSession.UserId,
                            BillId = userSession.UserId,
                            TableName = DBTableName.Container,
                            OperateDate = System.DateTime.Now.ToString(),
                            OperateType = "批次入仓",
                            Contents = $"批次{string.Join(",", Containers.Select<ContainerModel, string>(s => s.InsideNO).ToArray())}入仓",
                            JsonData = ""
                        }, conn, tran);
                        logger.Info("批次入仓添加日志完成" + JsonConvert.SerializeObject(batchContainer));
                        #endregion
                    }
                    // ModifyContainerNewTrack runs after this commit, so a failure there throws to
                    // the caller while the stock change stays saved.
                    tran.Commit();
                    ModifyContainerNewTrack("YDK", batchContainer, userSession);
                    // True whenever nothing threw, even if result1 was 0.
                    result = true;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return result;
        }

        /// <summary>
        /// 存储柜子轨迹信息，modify by 2018.4.9,根据修改的内容存储新轨迹
        /// </summary>
        /// <param name="TrackNumber"></param>
        /// <param name="batchContainer"></param>
        /// <param name="userSession"></param>
        private static void ModifyContainerNewTrack(string TrackNumber, BatchContainerModels batchContainer, UserSession userSession)
        {
            try
            {
                // Looks up the support entry by number ("YDK" from the caller); when it is missing
                // or its id is not positive, nothing is written and no error is raised.
                var supportModel = CommonCache.GetSupportInfoBySupportInfoNumber(TrackNumber);
                long inStockRegionId = 0;
                if (supportModel != null)
                {
                    inStockRegionId = Convert.ToInt64(supportModel.Id);
                }
                if (inStockRegionId > 0)
                {
                    using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                    {
                        string strSql = "";
                        // Builds one SQL batch holding three statements per Id. The Id is placed
                        // in the text, while the track id, user and date are shared parameters.
                        foreach (var Id in batchContainer.Ids)
                        {
                            // FCREATEDATE takes ArrivalEndStockDate, not the current time.
                            strSql += $@"insert T_SAL_CONTAINER_T(FCONTAINERID,FTRACKID,FCREATERID,FCREATEDATE)
                                    values({Id},@TrackId,@UserID,@CreateDate);";
                            // Sets FNEWTRACK to the track name, a comma, then the date in style
                            // 120 (yyyy-mm-dd hh:mi:ss), taken from this batch's row with the
                            // latest FCREATEDATE. If an existing row is dated later than the new
                            // one, FNEWTRACK keeps showing that older entry.
                            strSql += $@"update t1 set t1.FNEWTRACK = t2.track from T_SAL_CONTAINER t1
                                inner join (
                                select a.FCONTAINERID,c.FNAME + ',' + Convert(varchar(50), a.FCREATEDATE, 120) as track from T_SAL_CONTAINER_T a inner join
                                (
                                select FCONTAINERID,max(FCREATEDATE) as FCREATEDATE from T_SAL_CONTAINER_T group by FCONTAINERID
                                )  as b on a.FCONTAINERID = b.FCONTAINERID and a.FCREATEDATE = b.FCREATEDATE
                                inner join T_BD_SUPPORTINFO c on a.FTRACKID = c.FID
                                where a.FCREATEDATE is not null and a.FCONTAINERID={Id}
                                ) as t2 on t1.FID = t2.FCONTAINERID where t1.FID ={Id};";

                            // Copies the same latest-track text to FWAYBILLNEWTRACK of each
                            // waybill linked through T_SAL_CONTAINER_W, leaving waybills in
                            // SignFor status unchanged.
                            strSql += $@"update t1 set t1.FWAYBILLNEWTRACK = t2.track from T_SAL_WAYBILL t1 
                                    inner join T_SAL_CONTAINER_W t3 on t1.FID=t3.FWAYBILLID
                                    inner join (
                                    select a.FCONTAINERID,c.FNAME + ',' + Convert(varchar(50), a.FCREATEDATE, 120) as track from T_SAL_CONTAINER_T a inner join
                                    (
                                    select FCONTAINERID,max(FCREATEDATE) as FCREATEDATE from T_SAL_CONTAINER_T group by FCONTAINERID
                                    )  as b on a.FCONTAINERID = b.FCONTAINERID and a.FCREATEDATE = b.FCREATEDATE
                                    inner join T_BD_SUPPORTINFO c on a.FTRACKID = c.FID
                                    where a.FCREATEDATE is not null
                                    ) as t2 on t3.FCONTAINERID = t2.FCONTAINERID where t3.FCONTAINERID ={Id} and t1.FSTATUS<>'{WayBillStatus.SignFor}';";
                        }


                        // Runs without a transaction; Dapper opens the closed connection for this
                        // call.
                        int result = conn.Execute(strSql, new { TrackId = inStockRegionId, UserID = userSession.UserId, CreateDate = batchContainer.ArrivalEndStockDate });
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }



        /// <summary>
        /// 导出清单
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="wayBillModels"></param>
        /// <returns></returns>
        public static string ExportInventoryList(UserSession userSession, WayBillModels wayBillModels)
        {
            string FileName = "";
            try
            {
                // When a batch is given, the waybill list is rebuilt from the database, and any
                // caller-supplied wayBills are replaced.
                if (wayBillModels != null && wayBillModels.container != null)
                {
                    wayBillModels.wayBills = new List<WayBillModel>();
                    // Reloads the full batch detail by Id, replacing the caller's batch object.
                    wayBillModels.container = ContainerDALHelper.QueryContainerDetail(wayBillModels.container.Id.ToString(), userSession);
                    if (wayBillModels.container != null && wayBillModels.container.WayBillDetailsCollection != null && wayBillModels.container.WayBillDetailsCollection.Count > 0)
                    {
                        foreach (var wayBill in wayBillModels.container.WayBillDetailsCollection)
                        {
                            if (!string.IsNullOrWhiteSpace(wayBill.WaybillId))
                            {
                                // Entries with a blank WaybillId are skipped; each remaining id is
                                // converted with Convert.ToInt32.
                                wayBillModels.wayBills.Add(new WayBillModel() { Id = Convert.ToInt32(wayBill.WaybillId) });
                            }
                        }
                    }
                    else
                    {
                        throw new Exception($"批次{wayBillModels.container.InsideNO}还没有收货单！");
                    }
                }
                // Also reached when no batch was passed; in that case the caller's wayBills must
                // be non-empty.
                if (wayBillModels == null || wayBillModels.wayBills == null || !(wayBillModels.wayBills.Count > 0))
                {
                    throw new Exception("请至少选择一个收货单！");
                }
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    List<ContainerSendModel> VWList = new List<ContainerSendModel>();

                    //获取配置文件的导出路径
                    string exportPath = ConfigHelper.GetConfigValue(ConfigKey.ExportFilePath);
                    // Exports go into a subfolder of the configured export path, joined with a
                    // backslash; the next call clears older exports from it.
                    var FilePath = $@"{exportPath}\{ExportFilePath.ExportPath}";
                    string savePath = "";
                    //清除旧的导出记录
                    FileHelper.DeleteSpecialDirectoryData(FilePath, 5);

                    string exportTemplateFileName = "";
                    List<V_WayBillModel> VWs = new List<V_WayBillModel>();

                    // For example, InsideNO A01, QTY 12 and a LoadingDate with its dashes removed
                    // give "A01-(12)-<date digits>-Inventory list.xlsx".
                    FileName = wayBillModels.container.InsideNO + "-(" + wayBillModels.container.QTY.ToString() + ")-" + wayBillModels.container.LoadingDate.Replace("-", "") + $"{"-Inventory list"}.xlsx";
                    // The rows written come from the batch's WayBillCollection; the id list
                    // gathered above only serves the non-empty check.
                    VWs = wayBillModels.container.WayBillCollection;
                    savePath = $@"{exportPath}\{ExportFilePath.ExportInventoryListTemplate}";
                    // Fills the template from the export folder and writes to FilePath\FileName;
                    // outPath is not returned, so callers get only the file name.
                    var outPath = ExcelHeper.ExportInventoryList(userSession, savePath, $@"{FilePath}\{FileName}", VWs, wayBillModels.container);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return FileName;
        }
    }
}
