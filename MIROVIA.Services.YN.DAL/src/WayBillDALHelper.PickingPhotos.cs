/*
 * Data-access routines for waybills: restoring a split waybill's volume rows from their backup
 * table, reading a bill's operation log, assigning a customer or salesperson to a batch of
 * waybills with one log entry per waybill, building picking data and exporting a picking-label PDF
 * from it, and storing and reading waybill photo links. RestoreSplitWaybill runs on a connection
 * and transaction supplied by the caller, so it joins the caller's unit of work and commits
 * nothing itself. Every other method opens its own SqlConnection from ConfigHelper.
 * ExportPickingLabel takes its rows from QueryWaybillPicking. The write methods RelateCustomer,
 * RelateSaler and WaybillInspection call Commit only after all their statements have run, so an
 * exception thrown earlier leaves their changes uncommitted.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Dapper;
using MIROVIA.Services.YN.Library;
using MIROVIA.Services.YN.Model;

namespace MIROVIA.Services.YN.DAL
{
    /// <summary>
    /// PDA业务单据处理数据层
    /// </summary>
    public partial class WayBillDALHelper
    {
     
        /// <summary>
        /// Moves the volume rows backed up in T_SAL_WAYBILL_VB, for the waybill whose
        /// FSPLITWAYBILLID equals WaybillId, back into T_SAL_WAYBILL_V. It then recomputes that
        /// waybill's totals and clears its split marker. It returns that waybill's id, or 0 when no
        /// backup rows exist.
        /// </summary>
        public static long RestoreSplitWaybill(long WaybillId, SqlConnection oDapper, IDbTransaction oDbTransaction)
        {
            // Stays 0 unless backup rows are found, which lets the caller tell that nothing was
            // restored.
            long NoWagbillId = 0;
            try
            {
                // The subquery is compared with "=", so SQL Server raises an error if more than
                // one waybill carries this FSPLITWAYBILLID. The column aliases map the columns
                // onto WayBillVolumeModel properties.
                string strSql = $@"select  FPACKAGINGID PackagingId,FWAYBILLID WayBillId,FLENGTH Length,FWIDTH Width,FHEIGHT Height
                                            ,FVOLUME Volume,FWEIGHT Weight,FQTY QTY,FGOODSNAME GoodsName,FGOODSENNAME GoodsEnName
                                            ,FPCS PCS,FPICTURE Picture,FUNITWEIGHT UnitWeight,FREMARKS Remarks,FPRICE Price,FAMOUNT Amount
                                            ,FCNGOODSNATUREID CNGoodsNatureId,FIDNGOODSNATUREID IDNGoodsNatureId
                                            ,FTOTALQTY TotalQTY,FGOODSMODEL GoodsModel,FBOXNO BoxNo from T_SAL_WAYBILL_VB
                                                where FWAYBILLID=(select FID from T_SAL_WAYBILL where FSPLITWAYBILLID=@WaybillId)"; 
                var WayBillVolumeModels = oDapper.Query<WayBillVolumeModel>(strSql, new { WaybillId }, oDbTransaction, true).ToList();
                if (WayBillVolumeModels != null && WayBillVolumeModels.Count > 0)
                {
                    // Every row comes from the same subquery FID, so the first row's WayBillId
                    // identifies the waybill being restored for all of them.
                    NoWagbillId = Convert.ToInt64(WayBillVolumeModels[0].WayBillId);
                    for (int i = 0; i < WayBillVolumeModels.Count; i++)
                    {
                        var oV = WayBillVolumeModels[i];
                        // A backup row's PackagingId is the FID of the original T_SAL_WAYBILL_V
                        // row. This lookup decides between updating that row, if it still exists,
                        // and inserting it again.
                        strSql = $@"select FId Id from T_SAL_WAYBILL_V where FID={oV.PackagingId}";
                        long VId = oDapper.QueryFirstOrDefault<long>(strSql, null, oDbTransaction);
                        if (VId > 0)
                        {
                            // Id is set to the existing row's key and PackagingId is cleared
                            // before GetSearchFormate builds the SET and key clauses from the
                            // model, so the key clause targets the surviving row.
                            oV.PackagingId = null;
                            oV.Id = VId;
                            var oSearchFormateModel = CommonFunctionHelper.GetSearchFormate<WayBillVolumeModel>(oV);
                            strSql = $@"Update T_SAL_WAYBILL_V set {oSearchFormateModel.UpdateField}
                                                                        where  {oSearchFormateModel.PKField};";
                            // Dapper binds the generated clause parameters by name from oV's
                            // properties.
                            oDapper.Execute(strSql, oV, oDbTransaction);
                        }
                        else
                        {
                            // The old packaging id is captured before being cleared, because
                            // T_SAL_WAYBILL_PACKAGINGTYPE rows still point at it and must be
                            // repointed after the insert.
                            long packagingId = Convert.ToInt64(oV.PackagingId);
                            oV.PackagingId = null;
                            var oSearchFormateModel = CommonFunctionHelper.GetSearchFormate<WayBillVolumeModel>(oV);
                            strSql = $@"insert T_SAL_WAYBILL_V {oSearchFormateModel.InsertField}
                                                                        values {oSearchFormateModel.InsertValue};
                                                                        select CAST(SCOPE_IDENTITY() as bigint);";
                            // The insert is followed by a query for the generated key, so the next
                            // update writes the new row's id into FPACKAGINGID.
                            long newPVId = oDapper.ExecuteScalar<long>(strSql, oV, oDbTransaction);
                            // Example: the backup row has PackagingId 501 and no T_SAL_WAYBILL_V
                            // row 501 exists. The insert returns new id 812, and the
                            // packaging-type rows with FPACKAGINGID 501 are moved to 812. If no
                            // positive id comes back, they are left untouched.
                            if (newPVId > 0)
                            {
                                //修改柜柜体的包裹类型
                                strSql = $@"update T_SAL_WAYBILL_PACKAGINGTYPE set FPACKAGINGID={newPVId} where FPACKAGINGID={packagingId} ";
                                oDapper.Execute(strSql,null, oDbTransaction);
                            }
                        }

                    }
                    // Runs once, after all rows are restored. FQTY, FWEIGHT, FVOLUME and FAMOUNT
                    // are recomputed as sums over the waybill's T_SAL_WAYBILL_V rows, with NULLs
                    // counted as 0 and a total of 0 when there are no rows. For example, weights
                    // 2.5, 3 and NULL give 5.5. The backup rows are then deleted, so a repeated
                    // call finds nothing and returns 0.
                    strSql = $@"update t1 set FSPLITWAYBILLID=''
                                        ,FQTY=ISNULL((select sum(isnull(FQTY,0)) from T_SAL_WAYBILL_V e where e.FWAYBILLID=t1.FID),0)
                                        ,FWEIGHT=ISNULL((select SUM(isnull(e.FWEIGHT,0)) from T_SAL_WAYBILL_V e where e.FWAYBILLID=t1.FID),0)
                                        ,FVOLUME=ISNULL((select SUM(isnull(e.FVOLUME,0)) from T_SAL_WAYBILL_V e where e.FWAYBILLID=t1.FID),0)
                            ,FAMOUNT=ISNULL((select SUM(isnull(e.FAMOUNT,0)) from T_SAL_WAYBILL_V e where e.FWAYBILLID=t1.FID),0)
                                    from T_SAL_WAYBILL t1 where t1.FID=@SplitWaybillId;
                                delete T_SAL_WAYBILL_VB where FWAYBILLID=@SplitWaybillId; ";
                    oDapper.Execute(strSql, new { SplitWaybillId = NoWagbillId }, oDbTransaction);
                }
            } 
            catch(Exception ex)
            {
                throw ex;
            }
            return NoWagbillId;
        }
        /// <summary>
        /// 查询一个单据的操作日志
        /// </summary>
        /// <param name="v_OperationLogModel"></param>
        /// <returns></returns>
        public static List<V_OperationLogModel> QueryOrderOperateLog(V_OperationLogModel v_OperationLogModel)
        {
            List<V_OperationLogModel> listOperationLogModel = new List<V_OperationLogModel>();
            try
            {
                // An Id of 0 is rejected before any connection is opened. A null model fails on
                // this line with a NullReferenceException, which the catch rethrows.
                if (v_OperationLogModel.Id == 0)
                {
                    throw new Exception("传入的参数不对，Id不需要为空！");
                }
                using (SqlConnection oDapper = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // Reads the view newest first. Dapper binds @Id from the model's Id property,
                    // and the buffered query loads every row before the connection is disposed.
                    string strSql = $@"select Id,OperaterName,OperateType,Contents,OperateDate
                                                                    from V_BD_OrderOperationLog
                                                                    where Id=@Id
                                                                    order by OperateDate desc;";
                    listOperationLogModel = oDapper.Query<V_OperationLogModel>(strSql, v_OperationLogModel, null, true).ToList();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return listOperationLogModel;
        }
        /// <summary>
        /// 收货单关联客户
        /// </summary>
        /// <param name="wayBillModels"></param>
        /// <returns></returns>
        public static bool RelateCustomer(UserSession userSession, WayBillModels wayBillModels)
        {
            bool result = false;
            IDbTransaction oDbTransaction = null;
            try
            {
                // Requires a model, a CustomerId and at least one waybill. A null wayBills list
                // throws a NullReferenceException here instead of the message below.
                if (wayBillModels == null || !wayBillModels.CustomerId.HasValue || wayBillModels.wayBills.Count == 0)
                {
                    throw new Exception($"传入的参数不对，收货单号和客户编码必填! "); 
                }

                using (SqlConnection oDapper = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                { 
                    // A newly created SqlConnection is closed, so this always opens it.
                    // BeginTransaction needs an open connection.
                    if (oDapper.State == ConnectionState.Closed) oDapper.Open();
                    oDbTransaction = oDapper.BeginTransaction();
                    //查询客户是否存在
                    string strSql = $@"select FID as Id,FSALEERID as SaleerId,FNAME as Name,FNUMBER Number,FCOMPANY Company from T_BD_CUSTOMER where FID=@CustomerId and FFORBIDSTATUS=0;";
                    var customerModel = oDapper.QueryFirstOrDefault<CustomerModel>(strSql, new { wayBillModels.CustomerId }, oDbTransaction);
                    if (customerModel == null)
                    {
                        throw new Exception($"客户：{wayBillModels.CustomerName}不存在，请检查！");
                    }
                    // Dapper expands "in @Ids" into one parameter per list element. Ids that match
                    // no waybill are simply not updated.
                    List<long?> Ids = wayBillModels.wayBills.Select(i => i.Id).ToList(); 
                    //更新数据库
                    int result1 = 0;
                    strSql = $@"update T_SAL_WAYBILL set FCUSTOMERID=@CustomerId,FCOMPANYID=@Company, FSALERID=@SalerID,
                                            FMODIFIERID=@ModifierId,FMODIFYDATE=GETDATE()
                                                    where FID in @Ids; ";
                    // result1 counts the waybill rows actually updated, not the ids requested.
                    result1 = oDapper.Execute(strSql, new { CustomerId = customerModel.Id, Ids, ModifierId = userSession.UserId, SalerID = customerModel.SaleerId, Company = customerModel.Company }, oDbTransaction);
                    // Logging happens only if at least one row changed. It then writes one entry
                    // for every requested waybill, including those whose id matched no row.
                    if (result1 > 0)
                    {
                        //保存日志
                        foreach (WayBillModel item in wayBillModels.wayBills)
                        {
                            // A fresh single-item list is built for each waybill, so
                            // WriteOperateLog runs once per waybill inside the same transaction.
                            // JsonData repeats the whole request each time.
                            List<OperationLogModel> listOperationLogModel = new List<OperationLogModel>();
                            listOperationLogModel.Add(new OperationLogModel()
                            {
                                UserId = userSession.UserId,
                                BillId = item.Id,
                                TableName = DBTableName.WAYBILL,
                                OperateDate = DateTime.Now.ToString(),
                                OperateType = OperationLogType.RelateCustomer,
                                Contents = $"收货单{item.Number}关联客户，客户名称是{wayBillModels.CustomerName}",
                                JsonData = Newtonsoft.Json.JsonConvert.SerializeObject(wayBillModels),
                                Remarks = ""
                            });
                            CommonDALHelper.WriteOperateLog(listOperationLogModel, oDapper, oDbTransaction);
                        }
                    }
                    // Commits even when result1 is 0, so the method returns true whenever no
                    // exception occurred.
                    oDbTransaction.Commit();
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
        /// 收货单关联业务员
        /// </summary>
        /// <param name="wayBillModels"></param>
        /// <returns></returns>
        public static bool RelateSaler(UserSession userSession, WayBillModels wayBillModels)
        {
            bool result = false;
            IDbTransaction oDbTransaction = null;
            try
            {
                // Same checks as RelateCustomer, but SalerId is required instead of CustomerId.
                if (wayBillModels == null || !wayBillModels.SalerId.HasValue || wayBillModels.wayBills.Count == 0)
                {
                    throw new Exception($"传入的参数不对，收货单号和客户编码必填! ");
                }

                using (SqlConnection oDapper = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (oDapper.State == ConnectionState.Closed) oDapper.Open();
                    oDbTransaction = oDapper.BeginTransaction();
                    //查询业务员是否存在
                    string strSql = $@"select * from T_BD_STAFF a left join T_BD_STAFFPOST b on a.FID=b.FSTAFFID where b.FPOSTID=13 and a.FID=@SalerId and FFORBIDSTATUS=0;";
                    long SaleerId = oDapper.QueryFirstOrDefault<long>(strSql, new { wayBillModels.SalerId }, oDbTransaction);
                    if (SaleerId == 0)
                    {
                        throw new Exception($"业务员：{wayBillModels.SalerName}不存在，请检查！");
                    }
                    List<long?> Ids = wayBillModels.wayBills.Select(i => i.Id).ToList();
                    //更新数据库
                    int result1 = 0;
                    // Only waybills with no customer (FCUSTOMERID NULL or 0) get the salesperson.
                    // Waybills already linked to a customer keep the salesperson that
                    // RelateCustomer copied from that customer.
                    strSql = $@"update T_SAL_WAYBILL set FSALERID=@SalerId,FMODIFIERID=@ModifierId,FMODIFYDATE=GETDATE()
                                                        where FID in @Ids and isnull(FCUSTOMERID,0)=0;";
                    result1 = oDapper.Execute(strSql, new { SalerId = SaleerId, Ids, ModifierId = userSession.UserId }, oDbTransaction);

                    // The log loop covers every requested waybill, including those skipped by the
                    // update because they already have a customer.
                    if (result1 > 0)
                    {
                        //保存日志
                        foreach (WayBillModel item in wayBillModels.wayBills)
                        {
                            List<OperationLogModel> listOperationLogModel = new List<OperationLogModel>();
                            listOperationLogModel.Add(new OperationLogModel()
                            {
                                UserId = userSession.UserId,
                                BillId = item.Id,
                                TableName = DBTableName.WAYBILL,
                                OperateDate = DateTime.Now.ToString(),
                                OperateType = "关联业务员",
                                Contents = $"收货单{item.Number}关联业务员，业务员名称是{wayBillModels.SalerName}",
                                JsonData = Newtonsoft.Json.JsonConvert.SerializeObject(wayBillModels),
                                Remarks = ""
                            });
                            CommonDALHelper.WriteOperateLog(listOperationLogModel, oDapper, oDbTransaction);
                        }
                    }
                    oDbTransaction.Commit();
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
        /// 查询收货单拣货数据
        /// </summary>
        /// <param name="batchWaybillModel"></param>
        /// <returns></returns>
        public static List<WaybillPickingModel> QueryWaybillPicking(BatchWaybillModel batchWaybillModel)
        {
            string strSql = "";
            List<WaybillPickingModel> listWaybillPicking;
            using (SqlConnection oDapper = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
            {
                // Header query, one row per waybill. GroupNumber joins the numbers of all waybills
                // sharing the GroupId, and STUFF removes the leading comma, so ",A1,A2" becomes
                // "A1,A2". Subquery f returns one row per distinct express group name. A waybill
                // whose express items span several group names therefore appears once per name.
                // Under SQL Server's default NULL handling, Remarks is NULL if either remark is
                // NULL; WaybillRemarks always carries the waybill remark alone.
                strSql = $@"select a.Id, a.Number,a.CustomerName,a.PortId,c.Name as PortName,'客户备注:'+a.CUSTREMARKS +' 收货单备注: '+a.Remarks as Remarks,a.ShippingChannelName,a.GroupId,GroupNumber
                                        ,a.Weight,a.CreateDate,a.SalerName,f.GroupName,a.Marks,g.FShortName as CompanyName,a.Postcode,a.CustomerId,a.Remarks as WaybillRemarks,a.CustomerNumber
                                       from V_SAL_WAYBILL a left join V_BD_SupportInfo c on a.PortId=c.Id 
                                        left join T_BD_Company g on g.FId=a.CompanyId
                                        left join (select t3.GroupId,  STUFF((select ',' + t1.Number from V_SAL_WAYBILL t1
                                         where t1.GroupId = t3.GroupId for xml path('')),1,1,'') as GroupNumber
                                        from V_SAL_WAYBILL t3 group by t3.GroupId ) e on a.GroupId = e.GroupId 
                                        left join (select distinct t3.FGROUPNAME as GroupName,t1.FID as Id  from T_SAL_WAYBILL t1 inner join T_SAL_WAYBILL_E t2 on t1.FID=t2.FWAYBILLID 
                                            inner join T_SAL_DELIVERYEXPRESS t3 on t2.FEXPRESSID=t3.FID) f on f.Id=a.Id
                                        where a.Id in @ids ;";
              
                // No parameter check is made here, and no transaction is used. ExportPickingLabel
                // validates WaybillIds before calling this.
                listWaybillPicking = oDapper.Query<WaybillPickingModel>(strSql, new { ids = batchWaybillModel.WaybillIds }, null, true).ToList();
                //添加明细数据
                for (int i = 0; i < listWaybillPicking.Count; i ++)
                {
                    // A failure while loading one waybill's items is swallowed. That waybill's
                    // ExpressCollection stays unassigned and the loop moves on to the next one.
                    try
                    {
                        //查询表体数据
                        string wherestr = "";
                        // With no group name, every express item of the waybill is listed.
                        // Otherwise only items in that header row's group are listed, matching the
                        // per-group header rows.
                        if (!string.IsNullOrWhiteSpace(listWaybillPicking[i].GroupName))
                        {
                            wherestr = "and t3.FGROUPNAME=@GroupName";
                        }
                         
                        // One row per express item. ShelfNO gets a prefix when FEXPRESSTYPE is the
                        // large-goods type. Subquery t5 totals the item's volume rows and counts
                        // them in VolumeCount; Length, Width and Height are sums across those
                        // rows. Items with no volume rows get NULL measures from the left join.
                        // Results are ordered by shelf number.
                        strSql = $@"select t1.FID as WayBillId,t3.FEXPRESSNO as ExpressNO,Convert(varchar,t3.FCREATEDATE,120) as CreateDate,t3.FGoodsName as GoodsName,
                                            case t3.FEXPRESSTYPE when '大件货' then '大' else '' end +t3.FSHELFNO as ShelfNO ,t3.FStatus as Status,t3.FID as ExpressId ,t3.FRemarks Remarks
                                            ,t4.FNUMBER as ShippingMarksNumber ,t5.Weight,t5.Volume,t5.QTY, t3.FPCS PCS,t5.Length,t5.Width,t5.Height,t5.VolumeCount,t3.FStorageDate as  StorageDate
                                            from T_SAL_WAYBILL t1 inner join T_SAL_WAYBILL_E t2 on t1.FID=t2.FWAYBILLID
                                            inner join T_SAL_DELIVERYEXPRESS t3 on t2.FEXPRESSID=t3.FID
                                            left join T_BD_SHIPPINGMARKS t4 on t3.FSHIPPINGMARKSID=t4.Fid 
                                            left join(select  FEXPRESSID,sum(isnull(FWEIGHT,0)) as Weight, sum(isnull(FVOLUME,0)) as Volume,sum(isnull(FQTY,0)) as QTY 
                                            ,sum(isnull(FLENGTH,0))as Length,sum(isnull(FWIDTH,0))as Width,sum(isnull(FHEIGHT,0))as Height,count(*) as VolumeCount
                                            from T_SAL_DELIVERYEXPRESS_V group by FEXPRESSID)t5 on t5.FEXPRESSID=t3.FID
                                            where t1.FID=@Id {wherestr} order by t3.FSHELFNO;";
                        // The anonymous object's Id and GroupName members bind @Id and @GroupName.
                        // GroupName is passed even when the query does not reference it.
                        var listExpressData = oDapper.Query<WayBillExpressModel>(strSql, new { listWaybillPicking[i].Id, listWaybillPicking[i].GroupName }, null, true).ToList();
                        listWaybillPicking[i].ExpressCollection =listExpressData; 
                    }
                    catch
                    {
                         
                    }
                }

            }
            return listWaybillPicking;
        }
        /// <summary>
        /// 导出收货单拣货标签PDF
        /// </summary>
        /// <param name="batchWaybillModel"></param>
        /// <returns></returns>
        public static string ExportPickingLabel(UserSession userSession,BatchWaybillModel batchWaybillModel)
        {
            string path = "";
            try
            {
                // Validation happens here and not in QueryWaybillPicking, so the query is never
                // run with a missing or empty id list.
                if (batchWaybillModel == null || batchWaybillModel.WaybillIds == null || batchWaybillModel.WaybillIds.Count == 0)
                {
                    throw new Exception("传入的参数不对，订单号必传！");
                }
                var listWaybillPicking = QueryWaybillPicking(batchWaybillModel);
                // Ids that match no waybill are silently absent from the list, so this fails only
                // when none of the requested ids were found.
                if (listWaybillPicking.Count < 1)
                {
                    throw new Exception("找不到传入的订单号！");
                }
                //导出pickingLabel
                string templateFile = ConfigHelper.GetConfigValue(ConfigKey.ExportFilePath);
                // Paths are joined with a backslash, which assumes a Windows file system.
                string tempPath = string.Format("{0}\\{1}", templateFile, ExportFilePath.ExportPath);
                FileHelper.DeleteSpecialDirectoryData(tempPath, 5);
                //PickingLabel导出路径
                string PickingLabelPath = string.Format("{0}\\{1}", templateFile, ExportFilePath.PickingLabelTemplate);
                
                // The name is "PL" plus the current time to the second, so two exports in the same
                // second get the same name. Only the file name is returned, not the folder, so
                // callers must combine it with the export folder themselves.
                path = "PL"+ string.Format("{0}.pdf", DateTime.Now.ToString("yyyyMMddHHmmss"));
                // A fixed LoginCompany value selects the _HM label layout; every other company
                // uses the default export. Both write into tempPath under the same name.
                if (userSession.LoginCompany == "大猫")
                {
                    ExcelHeper.ExportPickingLabel_HM(userSession, PickingLabelPath, string.Format("{0}\\{1}", tempPath, path), listWaybillPicking);
                }
                else
                {
                    ExcelHeper.ExportPickingLabel(userSession, PickingLabelPath, string.Format("{0}\\{1}", tempPath, path), listWaybillPicking);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return path;
        }
        /// <summary>
        /// 保存收货单图片
        /// </summary>
        /// <param name="waybillPhotoModel"></param>
        /// <returns></returns>
        public static bool WaybillInspection(WaybillPhotoModel waybillPhotoModel)
        {
            bool result = false;
            try
            {
                // The number and the link string are both required. A null model throws a
                // NullReferenceException before either check.
                if (string.IsNullOrWhiteSpace(waybillPhotoModel.WaybillNumber))
                {
                    throw new Exception("收货单号不允许为空！");
                }
                if (string.IsNullOrWhiteSpace(waybillPhotoModel.ImageUri))
                {
                    throw new Exception("图片链接地址不允许为空！");
                }
                using (SqlConnection oDapper = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (oDapper.State == ConnectionState.Closed) oDapper.Open();
                    IDbTransaction oDbTransaction = oDapper.BeginTransaction();
                    //检查单号是否存在
                    string strSql = $@"select FID as Id from T_SAL_WAYBILL where FNUMBER=@Number ;";
                    // The lookup goes through CommonDALHelper.QueryData, which is given neither
                    // this connection nor the transaction. It matches by FNUMBER only; if several
                    // rows match, the first is used.
                    var idData = CommonDALHelper.QueryData(strSql, new { Number  = waybillPhotoModel.WaybillNumber}).ToList();
                    if (idData == null || !(idData.Count > 0) )
                    {
                        string str = $"收货单号为{waybillPhotoModel.WaybillNumber}的收货单不存在！";
                        throw new Exception(str);
                    }
                    long id = idData[0].Id;
                    //组装图片链接数据
                    List<string> ImageUris = waybillPhotoModel.ImageUri.Split(new string[] { "@@#" }, StringSplitOptions.None).ToList();
                    List<object> listimage = new List<object>();
                    for (int i = 0; i < ImageUris.Count; i++)
                    {
                        string uri = ImageUris[i];
                        var data = new { WaybillId = id, ImageUri = uri };
                        listimage.Add(data);
                    } 
                    // All existing links are deleted first, so each call replaces the waybill's
                    // full photo set. The parameter is named @Number but carries the waybill id.
                    strSql = $@"delete T_SAL_WAYBILL_I where FWAYBILLID=@Number;";
                    oDapper.Execute(strSql, new { Number = id }, oDbTransaction);
                    strSql = $@"insert T_SAL_WAYBILL_I(FWAYBILLID,FIMAGEURI) values(@WaybillId,@ImageUri);";
                    // Given a list, Dapper runs the insert once per element and returns the total
                    // number of affected rows.
                    int result1 =oDapper.Execute(strSql, listimage, oDbTransaction);
                    result = result1 > 0 ? true : false;
                    oDbTransaction.Commit();
                    // result ends as true whenever Commit succeeds, whatever result1 was.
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
        /// 查询收货单图片
        /// </summary>
        /// <param name="waybillPhotoModel"></param>
        /// <returns></returns>
        public static List<WaybillPhotoModel> QueryWaybillPhoto(WaybillPhotoModel waybillPhotoModel)
        {
            string strSql = "";
            List<WaybillPhotoModel> listData;
            if (string.IsNullOrWhiteSpace(waybillPhotoModel.WaybillNumber))
            {
                throw new Exception("收货单号不允许为空！");
            }
            // An empty Type defaults to WAYBILL, and this default is written back into the
            // caller's model.
            if (string.IsNullOrWhiteSpace(waybillPhotoModel.Type))
            {
                waybillPhotoModel.Type = "WAYBILL";
            }
            using (SqlConnection oDapper = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
            {
                if (oDapper.State == ConnectionState.Closed) oDapper.Open();
                // Accepts either the waybill number or its id as text. For example, "1024" matches
                // FNUMBER "1024" or FID 1024. When both match different rows, the first returned
                // row is used.
                strSql = $@"select FID as Id from T_SAL_WAYBILL where FNUMBER=@Number or convert(varchar,FID)=@Number ;";
                var idData = CommonDALHelper.QueryData(strSql, new { Number = waybillPhotoModel.WaybillNumber }).ToList();
                if (idData == null || !(idData.Count > 0))
                {
                    string str = $"收货单号为{waybillPhotoModel.WaybillNumber}的收货单不存在！";
                    throw new Exception(str);
                }
                // Links are read from T_BD_FILE rows tied to T_SAL_WAYBILL by id and filtered by
                // Type. This is a different table from T_SAL_WAYBILL_I, which WaybillInspection
                // writes.
                strSql = $@"select FTABLEDATAID as WaybillId,FFILEURL as ImageUri 
                                    from T_BD_FILE where FTABLEDATAID=@Id and FFORTABLE='T_SAL_WAYBILL'and FTYPE=@Type  ;";
                listData = oDapper.Query<WaybillPhotoModel>(strSql, new { Id = idData[0].Id, Type= waybillPhotoModel.Type }, null, true).ToList();
                

            }
            return listData;
        }
         
    }
}
