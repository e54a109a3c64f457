/*
 * Creates, edits, deletes and disables container (batch) rows in T_SAL_CONTAINER through Dapper,
 * and each public method opens its own SqlConnection from the configured connection string. Adding
 * and editing both turn blank date strings into null and fill in missing ids: the warehouse comes
 * from the session when adding, or the stored ids from the current row when editing. Both then
 * check the stowage channel against the shipping mode and warehouse before building SQL from
 * CommonFunctionHelper.GetSearchFormate. Editing runs the row update, the waybill link changes and
 * the photo file rows in one transaction, and only after the commit refreshes waybill statistics
 * and writes an operation log. Deleting refuses a container that still has linked waybills or a
 * status other than Containing.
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
    /// <summary>
    /// 柜序列表辅助类
    /// </summary>
    public partial class ContainerDALHelper
    {
        /// <summary>
        /// 新增柜子
        /// </summary>
        /// <param name="containerModel"></param>
        /// <returns></returns>
        public static bool AddContainer(ContainerModel containerModel, UserSession userSession)
        {
            // Stays false unless the insert reports at least one affected row.
            bool isSuccess = false;
            try
            {
                // Blank or whitespace date strings become null, so the value bound for the date
                // column is null rather than empty text.
                if (string.IsNullOrWhiteSpace(containerModel.EstimatedArrivalDate))
                {
                    containerModel.EstimatedArrivalDate = null;
                }
                if (string.IsNullOrWhiteSpace(containerModel.ETDDate))
                {
                    containerModel.ETDDate = null;
                }
                if (string.IsNullOrWhiteSpace(containerModel.LoadingDate))
                {
                    containerModel.LoadingDate = null;
                }
                // A new container always starts as Containing, which is the only status
                // DeleteContainer accepts.
                containerModel.Status = ContainerStatus.Containing;
                // Runs before the warehouse default below, so the channel's warehouse is compared
                // only with a StockId the caller supplied, not with one taken from the session.
                CheckedContainerRepeatValue(containerModel, userSession);
                // A missing or non-positive warehouse is taken from the session's comma-separated
                // Stock list.
                if (containerModel.StockId==null ||containerModel.StockId<=0)
                {
                    if (userSession!=null && !string.IsNullOrWhiteSpace(userSession.Stock))
                    {
                        // For example "3,7" gives two entries and the user must pick a warehouse,
                        // while "5" gives one.
                        List<string> stockIds = userSession.Stock.Split(',').ToList();
                        if (stockIds!=null && stockIds.Count>1)
                        {
                            throw new Exception("请选择新添加批次的所属仓库！");
                        }
                        int val = 0;
                        // With a single entry, the whole Stock string must parse as a positive
                        // integer: "5" sets StockId to 5, while "0" or non-numeric text ends in
                        // the no-permission error.
                        if (int.TryParse(userSession.Stock, out val) && Convert.ToInt32(userSession.Stock)>0)
                        {
                            containerModel.StockId = Convert.ToInt32(stockIds[0]);
                        }
                        else
                        {
                            throw new Exception("登录的员工未分配仓库权限！");
                        }

                    }
                    else
                    {
                        throw new Exception("登录的员工未分配仓库权限！");
                    }
                    
                }
                // Builds the column list and value clause from the model; a null result means
                // there is nothing to insert.
                SearchFormateModel searchModel = CommonFunctionHelper.GetSearchFormate(containerModel);
                if (searchModel == null) throw new Exception("插入内容不能为空！");
                string strSql = "";
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // The generated field and value lists are spliced into the SQL text, and the
                    // model is passed as the parameter object, so any @-names in the value list
                    // are bound from its properties.
                    strSql = string.Format(@"insert T_SAL_CONTAINER {0}
                                                                values {1};"
                                                                , searchModel.InsertField, searchModel.InsertValue);
                    int index = conn.Execute(strSql, containerModel);
                    isSuccess = index > 0 ? true : false;
                }

            }
            catch (Exception sqlEx)
            {
                // Validation messages and SQL errors both reach the caller as exceptions.
                throw sqlEx;
            }
            return isSuccess;
        }
        /// <summary>
        /// 修改柜子
        /// </summary>
        /// <param name="containerModel"></param>
        /// <param name="userSession"></param>
        /// <returns></returns>
        public static bool ModifyContainer(ContainerModel containerModel,UserSession userSession)
        {
            bool isSuccess = false;
            IDbTransaction tran = null;
            try
            {
                // userSession must be non-null, because its UserId is read here before any null
                // check.
                containerModel.ModifierId = userSession.UserId;
                // The ModifyDate sent by the client is kept as the version it loaded, and the
                // model gets the current time for the update. The check further down compares it
                // as text with the stored date in "yyyy-MM-dd HH:mm:ss" form, so the client must
                // send back exactly that text.
                string modifyDate = containerModel.ModifyDate;
                containerModel.ModifyDate = DateTime.Now.ToString();
                if (string.IsNullOrWhiteSpace(containerModel.EstimatedArrivalDate))
                {
                    containerModel.EstimatedArrivalDate = null;
                }
                if (string.IsNullOrWhiteSpace(containerModel.ETDDate))
                {
                    containerModel.ETDDate = null;
                }
                if (string.IsNullOrWhiteSpace(containerModel.LoadingDate))
                {
                    containerModel.LoadingDate = null;
                }
                using (SqlConnection conn=new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // Reads the current row, and converts FMODIFYDATE with style 20 so it can be
                    // compared as a string, to the second, with the client's copy.
                    var containerModels = conn.Query<ContainerModel>(@"select FId as Id,FINSIDENO AS InsideNO,FCargoModeId CargoModeId,FCARGOSTOWAGEMODEID CargoStowageModeId,FCOMPANYID CompanyId,FSTOCKID StockId
                                                                        ,FSTATUS Status,Convert(nvarchar, FMODIFYDATE,20) as ModifyDate from T_SAL_CONTAINER where FID=@Id "
                                                                        , new { Id = containerModel.Id ,Status= ContainerStatus.Finish}).ToList();
                    if (containerModels != null && containerModels.Count > 0)
                    {
                        // Once a container is Finish, its number, company, warehouse, stowage
                        // channel, shipping mode and loading date are cleared on the model, and no
                        // channel check runs.
                        if (containerModels[0].Status==ContainerStatus.Finish)
                        {
                            containerModel.InsideNO = null;
                            containerModel.CompanyId =null;
                            containerModel.StockId = null;
                            containerModel.CargoStowageModeId = null;
                            containerModel.CargoModeId = null;
                            containerModel.LoadingDate = null;
                        }
                        else
                        {
                            // Otherwise missing or non-positive ids are filled from the stored
                            // row, so the channel check compares complete values.
                            if (containerModel.StockId==null || containerModel.StockId<=0)
                            {
                                containerModel.StockId = containerModels[0].StockId;
                            }
                            if (containerModel.CargoModeId == null || containerModel.CargoModeId <= 0)
                            {
                                containerModel.CargoModeId = containerModels[0].CargoModeId;
                            }
                            if (containerModel.CargoStowageModeId == null || containerModel.CargoStowageModeId <= 0)
                            {
                                containerModel.CargoStowageModeId = containerModels[0].CargoStowageModeId;
                            }
                            CheckedContainerRepeatValue(containerModel, userSession);
                        }

                        // The stored company id must be a whole entry of the session's AllCompany
                        // list: company 12 passes with "3,12" but fails with "3,120".
                        if (containerModels[0].CompanyId > 0 && userSession != null && !userSession.AllCompany.Split(',').Contains(containerModels[0].CompanyId.ToString()))
                        {
                            throw new Exception(string.Format("登录的用户没有修改批次{0}的权限",containerModels[0].InsideNO));
                        }
                        // Optimistic concurrency: if the row changed since the client loaded it,
                        // the save is refused; a null ModifyDate from the client skips this check.
                        if (modifyDate != null && modifyDate != containerModels[0].ModifyDate)
                        {
                            throw new Exception("当前数据已经被其他用户修改，请重新打开页面再修改保存!");
                        }
                    }
                    else
                    {
                        throw new Exception("柜子不存在!不可修改");
                    }
                    SearchFormateModel searchModel = CommonFunctionHelper.GetSearchFormate(containerModel);
                    if (searchModel == null) throw new Exception("更新内容不能为空！");
                    // PKField becomes the WHERE condition of the update, so it must not be empty.
                    if (string.IsNullOrWhiteSpace(searchModel.PKField)) throw new Exception("更新时不能没有主键！");

                    // BeginTransaction needs an open connection, and every later statement runs on
                    // this transaction until the commit.
                    if (conn.State == ConnectionState.Closed) conn.Open();
                    tran = conn.BeginTransaction();
                    string strSql = string.Format(@"Update T_SAL_CONTAINER set {0}
                                                                where  {1};"
                                                                , searchModel.UpdateField, searchModel.PKField);
                    conn.Execute(strSql, containerModel, tran);

                    // Stays null unless waybills are passed, so the statistics refresh after the
                    // commit only runs in that case.
                    List<long> lstStatisticsIds = null;
                    if (containerModel.WayBillCollection != null && containerModel.WayBillCollection.Count>0)
                    {
                        // Captures the waybill ids linked before the link rows are deleted below,
                        // so waybills dropped by this save are refreshed too.
                        lstStatisticsIds = conn.Query<long>(@"select FWAYBILLID as Id  from T_SAL_CONTAINER_W where FCONTAINERID=@ContainerId "
                                                                , new { ContainerId = containerModel.Id ,Waybill_n = containerModel.WayBillCollection.Select(i => i.Id) }, tran).ToList();
                        // Each waybill's shipping channel must equal the stored container's
                        // shipping mode, not the edited one. Any mismatch throws with the waybill
                        // numbers, and the transaction is never committed.
                        var lstNotCargo = containerModel.WayBillCollection.Where(i => i.ShippingChannelId != containerModels[0].CargoModeId).ToList();
                        if (lstNotCargo.Count > 0)
                        {
                            List<string> lstWaybillNumber = lstNotCargo.Select(i => i.Number).ToList();
                            throw new Exception(string.Format("传入运单{0}的运输方式和批次运输方式不同，不可预装柜！", string.Join(",", lstWaybillNumber)));
                        }
                        var lstCargoStowage = containerModel.WayBillCollection.Where(i => i.CargoStowageModeId != containerModels[0].CargoStowageModeId).ToList();
                        if (lstCargoStowage.Count > 0)
                        {
                            List<string> lstWaybillNumber = lstCargoStowage.Select(i => i.Number).ToList();
                            throw new Exception(string.Format("传入运单{0}的配载渠道和批次配载渠道不同，不可预装柜！", string.Join(",", lstWaybillNumber)));
                        }
                        // Here the Id of each collection item is a link-row FID, so link rows of
                        // this container whose id was not sent back are deleted.
                        conn.Execute(@"delete T_SAL_CONTAINER_W where FCONTAINERID=@ContainerId and FID not in @Ids "
                                                    , new { ContainerId = containerModel.Id , Ids = containerModel.WayBillCollection.Select(i => i.Id).ToList() }, tran);
                        foreach (var wayBill in containerModel.WayBillCollection)
                        {
                            // Each remaining link row takes its quantity, volume and weight from
                            // the matching item.
                            conn.Execute(@"Update T_SAL_CONTAINER_W set FQTY=@QTY,FVOLUME=@Volume,FWEIGHT=@Weight where FID=@Id;", wayBill,tran);
                        }
                    }
                    else if (containerModel.FormNO != null && containerModel.FormNO.ToUpper() == "CONTAINERADD")
                    {
                        // The container-add form with no waybills removes every link row of the
                        // container.
                        conn.Execute(@"delete T_SAL_CONTAINER_W where FCONTAINERID=@ContainerId "
                                                    , new { ContainerId = containerModel.Id }, tran);
                    }
                    // Loading photos are replaced: existing CONTAINER file rows are deleted here
                    // and rebuilt from PhotoCollection below; FormNO must match exactly here.
                    if (containerModel.FormNO== "CONTAINERADD")
                    {
                        strSql = string.Format(@"delete T_BD_FILE where FTABLEDATAID=@Id and FFORTABLE='T_SAL_CONTAINER' and FTYPE='CONTAINER'"
                                                               , "");
                        conn.Execute(strSql, new { Id=containerModel.Id }, tran);
                    }
                    // Unloading photos are replaced the same way, using the CONTAINER-Unloading
                    // type.
                    if (containerModel.FormNO == "UNLOADINGCONTAINERADD")
                    {
                        strSql = string.Format(@"delete T_BD_FILE where FTABLEDATAID=@Id and FFORTABLE='T_SAL_CONTAINER' and FTYPE='CONTAINER-Unloading'"
                                                               , "");
                        conn.Execute(strSql, new { Id = containerModel.Id }, tran);
                    }
                    // One parameter object per URL from both photo collections, so a single
                    // Execute can insert them all.
                    List<Object> lstImage = new List<object>();
                    if (containerModel.PhotoCollection !=null && containerModel.PhotoCollection.Count>0)
                    {
                        // The limit of 20 counts photo entries, not the URLs inside each entry.
                        if (containerModel.PhotoCollection.Count > 20) { throw new Exception("图片不可超过20张！"); }
                        for (int i = 0; i < containerModel.PhotoCollection.Count; i++)
                        {
                            var lstUrl = containerModel.PhotoCollection[i].ImageList;
                            if (lstUrl != null && lstUrl.Count > 0)
                            {
                                foreach (var url in lstUrl)
                                {
                                    var obj = new { TableDataId = containerModel.Id, ImageUri = url ,ForTable= "T_SAL_CONTAINER",Type= "CONTAINER"};
                                    lstImage.Add(obj);
                                }
                            }
                        }
                    }
                    if (containerModel.UnloadingPhotoCollection != null && containerModel.UnloadingPhotoCollection.Count > 0)
                    {
                        if (containerModel.UnloadingPhotoCollection.Count > 20) { throw new Exception("图片不可超过20张！"); }
                        for (int i = 0; i < containerModel.UnloadingPhotoCollection.Count; i++)
                        {
                            var lstUrl = containerModel.UnloadingPhotoCollection[i].ImageList;
                            if (lstUrl != null && lstUrl.Count > 0)
                            {
                                foreach (var url in lstUrl)
                                {
                                    var obj = new { TableDataId = containerModel.Id, ImageUri = url, ForTable = "T_SAL_CONTAINER", Type = "CONTAINER-Unloading" };
                                    lstImage.Add(obj);
                                }
                            }
                        }
                    }
                    if (lstImage != null && lstImage.Count > 0)
                    {
                        // Given a list, Dapper runs this insert once per element within the
                        // transaction.
                        strSql = string.Format(@"insert T_BD_FILE(FTABLEDATAID,FFORTABLE,FFILEURL,FTYPE) values(@TableDataId,@ForTable,@ImageUri,@Type);"
                                                               , "");
                        var index = conn.Execute(strSql, lstImage, tran);
                    }

                    // Everything above becomes visible together. The statistics refresh, logging
                    // and operation log run afterwards outside the transaction, so an error there
                    // is thrown after the data is already saved.
                    tran.Commit();
                    // The container figures of the waybills linked before the save are refreshed
                    // after the commit.
                    if (lstStatisticsIds != null && lstStatisticsIds.Count > 0)
                    {
                        UpdateContainerStatistics(lstStatisticsIds);
                    }
                    logger.Info("修改柜子成功 ，参数：" + StringUtils.JsonToString(containerModel));

                    isSuccess = true;
                    if (isSuccess)
                    {
                        // The operation log is written on the same connection but outside the
                        // committed transaction.
                        CommonDALHelper.WriteOperateLog(new OperationLogModel() { UserId = userSession.UserId, BillId = containerModel.Id, TableName = DBTableName.Container, OperateDate = DateTime.Now.ToString(), OperateType = "修改批次",Contents = string.Format(@"批次{0}修改成功",containerModel.InsideNO),JsonData="" }, conn);
                    }
                }
            }
            catch (Exception sqlEx)
            {
                throw sqlEx;
            }
            return isSuccess;
        }

        /// <summary>
        /// Looks up the stowage channel by CargoStowageModeId and requires that a positive shipping
        /// mode and a positive warehouse each equal the channel's values; null or zero values skip
        /// that comparison. It reads the channel as the first entry of the query result.
        /// </summary>
        private static void CheckedContainerRepeatValue(ContainerModel containerModel, UserSession userSession)
        {
            try
            {
                // The check also runs for a channel id of 0.
                if (containerModel.CargoStowageModeId != null && containerModel.CargoStowageModeId >= 0)
                {
                    var lstloadingChannels = LoadingChannelsDALHelper.QueryLoadingChannels(new LoadingChannelsModel() { Id = containerModel.CargoStowageModeId }, userSession);
                    if (containerModel.CargoModeId>0 && containerModel.CargoModeId != lstloadingChannels[0].ShippingChannelId)
                    {
                        throw new Exception("所选的运输方式和配置渠道不匹配");
                    }
                    if (containerModel.StockId>0 && containerModel.StockId != lstloadingChannels[0].StockId)
                    {
                        throw new Exception("所选的仓库和配置渠道不匹配");
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// 统计计算
        /// </summary>
        /// <param name="lstWaybill_n"></param>
        public static void UpdateContainerStatistics(List<long> lstWaybill_n)
        {
            try
            {
                // A separate connection outside any caller transaction, so it only sees link rows
                // that are already committed.
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (conn.State == ConnectionState.Closed) conn.Open();
                    // For each given waybill id, FCONTAINERID_MAX takes the highest linked
                    // container id and FINSIDENO the comma-joined numbers of all linked
                    // containers; STUFF removes the leading comma that FOR XML PATH leaves.
                    // FEstimatedArrivalDate comes from the highest-id container. For example, a
                    // waybill in containers 4 (A) and 9 (B) gets 9, "A,B" in no fixed order, and
                    // 9's arrival date. The left join gives nulls to waybills with no links, and
                    // Dapper expands the list into the IN clause.
                    conn.Execute(@"update a set a.FCONTAINERID_MAX=b.ContainerId,a.FINSIDENO=b.InsideNO,a.FEstimatedArrivalDate=c.EstimatedArrivalDate  from T_SAL_WAYBILL_STATISTICS  a left join 
                        (select t3.BillId, max(ContainerId) as ContainerId, STUFF((select ',' + t2.InsideNO from V_SAL_ContrainerEntry t1
                        left join V_SAL_Container t2 on t1.ContainerId = t2.Id where t1.BillId = t3.BillId for xml path('')),1,1,'') as InsideNO
                        from V_SAL_ContrainerEntry t3 group by t3.BillId )   b on a.FWAYBILLID =b. BillId 
                        left join(select Id,EstimatedArrivalDate from  V_SAL_Container) c on b.ContainerId=c.Id  
                        where a.FWAYBILLID in @Waybill_n ;"
                        , new { Waybill_n = lstWaybill_n });
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// 删除柜子
        /// </summary>
        /// <param name="containerModel"></param>
        /// <returns></returns>
        public static bool DeleteContainer(ContainerModel containerModel)
        {
            bool isSuccess = false;
            IDbTransaction tran =null;
            try
            {
                // Needs a model with an Id of at least 1.
                if (containerModel == null || containerModel.Id == null || containerModel.Id < 1) throw new Exception("删除内容不能为空！");
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (conn.State == ConnectionState.Closed) conn.Open();
                    tran = conn.BeginTransaction();
                    // Returns the id when any link row points at the container or its status is
                    // not Containing; isnull treats a null status as Containing.
                    string strSql = string.Format(@"select t1.FId from T_SAL_CONTAINER t1 where  t1.FID = @Id  and
                                                  (FID in  (select FCONTAINERID from  T_SAL_CONTAINER_W ) or isnull(t1.FSTATUS,@Status)<>@Status) "
                                                        , "");
                    // Null when no row matches, which means the container may be deleted.
                    var containerId = conn.QueryFirstOrDefault<string>(strSql, new { Id = containerModel.Id , Status = ContainerStatus.Containing }, tran);
                    if (!string.IsNullOrWhiteSpace(containerId))
                    {
                        throw new Exception("删除柜子前请先取消预装柜和已装柜的运单");
                    }
                    strSql = string.Format(@"delete T_SAL_CONTAINER  where FID = @Id;"
                                                , "");
                    var index = conn.Execute(strSql, new { Id = containerModel.Id},tran);
                    tran.Commit();
                    // Reported as success whenever no exception occurred, whatever row count the
                    // delete returned.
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
        /// 禁用
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="forbiddenModel"></param>
        /// <returns></returns>
        public static bool ForbiddenContainer(UserSession userSession, ForbiddenModel forbiddenModel)
        {
            bool isSuccess = false;
            try
            {
                // Needs a non-empty IdCollection; a null collection inside a non-null model fails
                // on Count.
                if (forbiddenModel == null || forbiddenModel.IdCollection.Count == 0) throw new Exception("Id不允许为空！");
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {

                    // Sets the forbid status and records the session user as both forbidder and
                    // modifier, with server time from getdate() for both dates; Dapper expands Ids
                    // into the IN list.
                    string strSql = string.Format(@"Update T_SAL_CONTAINER set FFORBIDSTATUS=@ForbidStatus
                                                                ,FFORBIDDERID=@ForbidderId,FFORBIDDATE=getdate()
                                                                ,FMODIFIERID=@ForbidderId,FMODIFYDATE=getdate()
                                                                where  FID in @Ids;"
                                                                 , "");
                    int index = conn.Execute(strSql, new { ForbidderId = userSession.UserId, Ids = forbiddenModel.IdCollection, ForbidStatus = forbiddenModel.Status });
                    // True when at least one of the given ids matched a row.
                    isSuccess = index > 0 ? true : false;
                }
            }
            catch (Exception sqlEx)
            {
                throw sqlEx;
            }
            return isSuccess;
        }
    }
}
