/*
 * Database operations for scanning waybills into and out of containers, and for recording unloaded
 * containers as storage rows in T_SAL_CABINETWAYBILL. CheckContainerLoadingInfo checks a scanned
 * container and waybill. It returns IsLoading "0" when T_SAL_CONTAINER_W has no row linking them,
 * or "1" when the link row is not yet scanned. ContainerLoadingScan then inserts a link row for
 * "0", or writes any other IsLoading value into FISSCAN, where "2" also marks the waybill Arrived.
 * ContainerOneClickUnloading applies the "2" update to a whole arrived container, limited by the
 * session's companies. QueryContainerStorage lists finished containers next to grouped storage
 * rows, and ContainerStorage either copies a container's link rows into the storage table or moves
 * its storage rows from ForCast to Arrived.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Data;
using MIROVIA.Services.YN.Library;
using MIROVIA.Services.YN.Model;
using Dapper;


namespace MIROVIA.Services.YN.DAL
{
    public partial class ContainerDALHelper
    {

        /// <summary>
        /// 装柜扫描前检查
        /// </summary>
        /// <param name="containerLoadingModel"></param>
        /// <returns></returns>
        public static ContainerLoadingModel CheckContainerLoadingInfo(ContainerLoadingModel containerLoadingModel)
        {
            bool flag = false;

            ContainerLoadingModel result = new ContainerLoadingModel();
            IDbTransaction transaction = null;
            try
            {
                // Both the container Id and the scanned waybill number are required; a null model
                // already fails on the first check.
                if (containerLoadingModel == null || (containerLoadingModel.Id==null|| containerLoadingModel.Id <= 0)) throw new Exception("自编名称不能为空！");
                if (containerLoadingModel == null || string.IsNullOrWhiteSpace(containerLoadingModel.WayBillNumber)) throw new Exception("收货单号不能为空！");
                using (SqlConnection sqlConnection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (sqlConnection.State == System.Data.ConnectionState.Closed) sqlConnection.Open();
                    // The three reads below share one transaction, which is committed before the
                    // result is interpreted; nothing is written in this method.
                    transaction = sqlConnection.BeginTransaction();
                    string sql = string.Format("select t1.FId from T_SAL_CONTAINER t1 where t1.FID = @Id and FSTATUS=@Status ");
                    // Only a container in Containing status passes; CId holds its FId as text and
                    // is reused as the Id parameter of the link-row lookup.
                    string CId = sqlConnection.QueryFirstOrDefault<string>(sql, new { Id = containerLoadingModel.Id, Status= ContainerStatus.Containing }, transaction: transaction);
                    if (string.IsNullOrWhiteSpace(CId))
                    {
                        throw new Exception(string.Format("未找到自编名称或者自编名称已完成装车"));
                    }

                    // The scanned text may be either the waybill number or its numeric FId:
                    // scanning "12345" also matches a waybill whose FId is 12345 when its FNUMBER
                    // differs. Waybills with no positive FQTY count as not found.
                    sql = string.Format("select FID from T_SAL_WAYBILL where isnull(FQTY,0)>0 and (FNUMBER=@Number or Convert(varchar,FId)=@Number)");

                    // QueryFirstOrDefault<long> returns 0 when no row matches, which the <= 0 test
                    // turns into the not-found error.
                    long WayBillId = sqlConnection.QueryFirstOrDefault<long>(sql, new { Number = containerLoadingModel.WayBillNumber }, transaction: transaction);
                    if (WayBillId <= 0)
                    {
                        throw new Exception(string.Format("未找到收货单{0}或者收货单没有明细信息", containerLoadingModel.WayBillNumber));
                    }

                    // A link row means the waybill is already assigned to this container; its
                    // FISSCAN tells whether it has been scanned.
                    sql = string.Format(@"select FWAYBILLID WayBillId,FCONTAINERID Id,FISSCAN IsScan from T_SAL_CONTAINER_W where FCONTAINERID = @Id and FWayBillId=@WaybillId ");
                    result = sqlConnection.QueryFirstOrDefault<ContainerLoadingModel>(sql, new { Id = CId, WaybillId = WayBillId }, transaction: transaction);
                    transaction.Commit();
                    // No link row: return IsLoading "0" with container and waybill ids filled in,
                    // which sends ContainerLoadingScan down its insert path.
                    if (result == null)
                    {
                        result = new ContainerLoadingModel();
                        result.IsLoading = "0";
                        result.Id = Convert.ToInt64(CId);
                        result.WayBillId = WayBillId;
                        result.WayBillNumber = containerLoadingModel.WayBillNumber;
                        return result;
                    }
                    else
                    {
                        // FISSCAN "1" means already scanned, so a second scan is rejected. Any
                        // other value returns the row with IsLoading "1", and ContainerLoadingScan
                        // then writes "1" into FISSCAN of that existing row. This row has no
                        // WayBillNumber, so the later lookup uses WayBillId alone.
                        if (result.IsScan == "1")
                        {
                            throw new Exception(string.Format("收货单{0}已扫描装车，请勿重复扫描", containerLoadingModel.WayBillNumber));
                        }
                        else
                        {
                            result.IsLoading = "1";
                            return result;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// 柜子扫描(装柜或者卸柜)
        /// </summary>
        /// <param name="containerLoadingModel"></param>
        /// <returns></returns>
        public static bool ContainerLoadingScan(ContainerLoadingModel containerLoadingModel)
        {
            bool flag = false;
            if (containerLoadingModel == null || (containerLoadingModel.Id == null || containerLoadingModel.Id <= 0)) throw new Exception("自编名称不能为空！");
            // Either a positive WayBillId or a waybill number is enough. IsLoading selects the
            // action: empty or "0" loads, "2" unloads, and any other value only rewrites FISSCAN.
            if ((containerLoadingModel.WayBillId==null|| containerLoadingModel.WayBillId <= 0) && string.IsNullOrWhiteSpace(containerLoadingModel.WayBillNumber)) throw new Exception("收货单号不能为空！");
            try
            {
                using (SqlConnection sqlConnection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    string sql = string.Empty;
                    string whereBill = " 1=1 ";
                    // When both WayBillId and WayBillNumber are given, both conditions apply, so
                    // they must name the same waybill; Dapper fills @WayBillId and @WayBillNumber
                    // from the model's properties.
                    if (containerLoadingModel.WayBillId > 0)
                    {
                        whereBill += " and FID=@WayBillId";
                    }
                    if (!string.IsNullOrWhiteSpace(containerLoadingModel.WayBillNumber))
                    {
                        whereBill += " and FNUMBER=@WayBillNumber";
                    }
                    // QTY, Weight and Volume are what is still unloaded: the waybill totals minus
                    // the sums over its link rows in every container. Example: FQTY 10 with link
                    // rows of 6 gives QTY 4; with 10 already loaded it gives 0.
                    sql = string.Format(@"select FID Id,isnull(FQTY,0)-isnull(t2.QTY,0) QTY,isnull(FWeight,0)-isnull(t2.Weight,0) Weight,t1.FStatus Status
                                        ,isnull(FVolume,0)-isnull(t2.Volume,0) Volume,FShippingChannelID ShippingChannelId,FPORTID PortId from T_SAL_WAYBILL t1 
                    left join (select FWAYBILLID,sum(FQTY) QTY,sum(FWEight) Weight,sum(FVOLUME) Volume from  T_SAL_CONTAINER_W group by FWAYBILLID) t2 on t1.FId=t2.FWAYBILLID
                                            where {0} ", whereBill);
                    WayBillModel wayBillModel = sqlConnection.QueryFirstOrDefault<WayBillModel>(sql, containerLoadingModel);//获取运单信息
                    if (wayBillModel == null)
                    {
                        throw new Exception(string.Format("未找到收货单{0}", containerLoadingModel.WayBillNumber));
                    }

                    // Unloading ("2") requires the waybill to be in OutWarehouse status.
                    if (wayBillModel!=null&& containerLoadingModel.IsLoading=="2"&& wayBillModel.Status != WayBillStatus.OutWarehouse)
                    {
                        throw new Exception(string.Format("收货单{0}不是已出运状态不可卸车扫描", containerLoadingModel.WayBillNumber));
                    }
                    // Storing the resolved id lets @WaybillId in the update below work when only a
                    // number was scanned.
                    containerLoadingModel.WayBillId = wayBillModel.Id;
                    sql = string.Format("select FID Id, FCargoModeId CargoModeId,FENDPORTID EndPortId,FSTATUS Status,FInsideNO InsideNO From  T_SAL_CONTAINER where FId=@Id");
                    ContainerModel containerModel = sqlConnection.QueryFirstOrDefault<ContainerModel>(sql, containerLoadingModel);//获取柜子
                    if (containerModel == null)
                    {
                        throw new Exception(string.Format("未找到自编名称"));
                    }
                    // Loading path: the waybill needs a destination port, a positive remaining
                    // quantity and a ShippingChannelId equal to the container's CargoModeId. Any
                    // failed check throws before anything is written.
                    if (string.IsNullOrWhiteSpace(containerLoadingModel.IsLoading) || containerLoadingModel.IsLoading == "0")
                    {
                        if (wayBillModel == null || (wayBillModel.PortId == null || wayBillModel.PortId <= 0))
                        {
                            throw new Exception(string.Format("收货单{0}的目的地未选择", containerLoadingModel.WayBillNumber));
                        }
                        if (wayBillModel == null || (wayBillModel.QTY == null || wayBillModel.QTY <= 0))
                        {
                            throw new Exception(string.Format("收货单{0}已全部装车，请检查！", containerLoadingModel.WayBillNumber));
                        }
                        if (wayBillModel.ShippingChannelId != containerModel.CargoModeId)
                        {
                            throw new Exception(string.Format("运单{0}的运输方式与柜子的承运方式不同，不可装柜", containerLoadingModel.WayBillNumber));
                        }
                        //装柜扫描
                        ContainerWaybillModel containerWaybillModel = new ContainerWaybillModel()
                        {
                            ContainerId = containerLoadingModel.Id,
                            WayBillId = wayBillModel.Id,
                            QTY = wayBillModel.QTY == null || wayBillModel.QTY <= 0 ? null : (long?)wayBillModel.QTY,
                            Weight = wayBillModel.Weight,
                            Volume = wayBillModel.Volume,
                            IsScan = "1",
                            IsAppend = "加装",
                            ScanDate = DateTime.Now.ToString()
                        };
                        // The new link row takes the whole remaining QTY, Weight and Volume
                        // computed above, so one scan loads everything still unloaded. ScanDate is
                        // local time in the culture's default text format. The insert's column and
                        // value lists come from GetSearchFormate over this model, whose properties
                        // are bound as parameters.
                        SearchFormateModel searchFormate = CommonFunctionHelper.GetSearchFormate<ContainerWaybillModel>(containerWaybillModel);
                        sql = string.Format(@"insert T_SAL_CONTAINER_W {0}
                                                                values {1};", searchFormate.InsertField, searchFormate.InsertValue);
                        int i = sqlConnection.Execute(sql, param: containerWaybillModel);//装柜表插入收货单信息
                        flag = i > 0;
                    }
                    else if (!string.IsNullOrWhiteSpace(containerLoadingModel.IsLoading) && containerLoadingModel.IsLoading != "0")
                    {
                        //卸柜扫描
                        if (containerLoadingModel.IsLoading == "2" && containerModel.Status != ContainerStatus.Arrived)
                        {
                            // Unloading ("2") is only allowed for a container in Arrived status;
                            // the message shows its InsideNO and its status, or a placeholder when
                            // the status is empty.
                            throw new Exception(string.Format("已入海外仓的批次才可以做卸车扫描的操作,批次{0}为{1}", containerModel.InsideNO, string.IsNullOrWhiteSpace(containerModel.Status) ? "空" : containerModel.Status));
                        }
                        // Sets FISSCAN of this container's row for the waybill to IsLoading, with
                        // the server time. When no such row exists, nothing changes and the method
                        // returns false.
                        sql = string.Format("update  T_SAL_CONTAINER_W set FISSCAN=@IsLoading,FSCANDATE=getdate() where FCONTAINERID = @Id and FWayBillId=@WaybillId ");
                        int i = sqlConnection.Execute(sql, param: containerLoadingModel);//修改装柜表的卸车状态
                        flag = i > 0;
                        // Only after a successful "2" update is the waybill moved to Arrived with
                        // an arrival date. This second statement runs on its own, outside any
                        // transaction, and its count does not affect the returned flag.
                        if (flag && containerLoadingModel.IsLoading == "2")
                        {
                            sql = string.Format("update  T_SAL_WAYBILL set FSTATUS=@Status,FARRIVALENDSTOCKDATE=getdate() where FId=@WaybillId ");
                            i = sqlConnection.Execute(sql, param: new { Status = WayBillStatus.Arrived, Id = containerLoadingModel.Id, WaybillId = containerLoadingModel.WayBillId });//修改运单的状态为已入库
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return flag;
        }

        /// <summary>
        /// 柜子一键卸车
        /// </summary>
        /// <param name="containerLoadingModel"></param>
        /// <returns></returns>
        public static bool ContainerOneClickUnloading(ContainerLoadingModel containerLoadingModel, UserSession userSession)
        {
            bool flag = false;
            if (containerLoadingModel == null || (containerLoadingModel.Id == null || containerLoadingModel.Id <= 0)) throw new Exception("自编名称不能为空！");
            // A session with an empty company list is refused before any database work.
            if (string.IsNullOrWhiteSpace(userSession.AllCompany))
            {
                throw new Exception(string.Format("当前操作的员工没有批次一键卸车操作的权限"));
            }
            try
            {
                // Without an explicit IsLoading the bulk action writes "2", the unloaded marker.
                if (string.IsNullOrWhiteSpace(containerLoadingModel.IsLoading))
                {
                    containerLoadingModel.IsLoading = "2";
                }
                using (SqlConnection sqlConnection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    string sql = string.Empty;
                    string whereBill = " 1=1 ";
                    sql = string.Format("select FID Id, FCargoModeId CargoModeId,FENDPORTID EndPortId,FSTATUS Status,FInsideNO InsideNO,FCOMPANYID CompanyId From T_SAL_CONTAINER where FId=@Id");
                    ContainerModel containerModel = sqlConnection.QueryFirstOrDefault<ContainerModel>(sql, containerLoadingModel);//获取柜子
                    if (containerModel == null)
                    {
                        throw new Exception(string.Format("未找到自编名称"));
                    }
                    // Bulk unloading requires the container to be in Arrived status.
                    if (containerModel.Status != ContainerStatus.Arrived)
                    {
                        throw new Exception(string.Format("已入海外仓的批次才可以做一键卸车的操作,批次{0}状态为{1}", containerModel.InsideNO, string.IsNullOrWhiteSpace(containerModel.Status) ? "空" : containerModel.Status));
                    }
                    //判断操作的用户能不能操作该公司，如果都能操作，则省去公司判断
                    if (!string.IsNullOrWhiteSpace(userSession.AllCompany) && userSession.AllCompany.Split(',').ToList().Contains(containerModel.CompanyId.ToString()))
                    {
                        // The container's company is in the user's list, compared as exact text
                        // per comma-separated entry: "3,7" with CompanyId 7 lands here. Every link
                        // row of the container not yet "2" is updated, and every waybill on it
                        // still in OutWarehouse becomes Arrived.
                        sql = string.Format("update  T_SAL_CONTAINER_W set FISSCAN=@IsLoading,FSCANDATE=getdate() where FCONTAINERID = @Id and FISSCAN<>'2' ");
                        int i = sqlConnection.Execute(sql, param: containerLoadingModel);//修改装柜表的卸车状态
                        flag = i > 0;
                        sql = string.Format("update  T_SAL_WAYBILL set FSTATUS=@Status,FARRIVALENDSTOCKDATE=getdate() where FId in (select FWAYBILLID from T_SAL_CONTAINER_W where FCONTAINERID=@Id) and FSTATUS=@OutWarehouse ");
                        i = sqlConnection.Execute(sql, param: new { Status = WayBillStatus.Arrived, OutWarehouse = WayBillStatus.OutWarehouse, Id = containerLoadingModel.Id });//修改运单的状态为已入库
                    }
                    else
                    {
                        // Otherwise only waybills whose FCOMPANYID is in the list are touched;
                        // Dapper expands the array into an IN list. Example: "3,7" with container
                        // company 9 updates only rows of waybills from companies 3 and 7. The
                        // filter on sw.FCOMPANYID also drops link rows without a matching waybill,
                        // despite the left join.
                        string[] companies = userSession.AllCompany.Split(',');
                        sql = string.Format(@"update  scw set scw.FISSCAN=@IsLoading,scw.FSCANDATE=getdate() from T_SAL_CONTAINER_W scw
                                                left join T_SAL_WAYBILL sw on scw.FWAYBILLID=sw.FID
                                                where scw.FCONTAINERID = @Id and scw.FISSCAN<>'2' and sw.FCOMPANYID in @Companies ");
                        int i = sqlConnection.Execute(sql, param: new { IsLoading = containerLoadingModel.IsLoading, Id = containerLoadingModel.Id, Companies = companies });//修改装柜表的卸车状态
                        // The returned flag only tells whether any link row changed; the count
                        // from the waybill update is not used.
                        flag = i > 0;
                        sql = string.Format(@"update  sw set sw.FSTATUS=@Status,sw.FARRIVALENDSTOCKDATE=getdate() from T_SAL_WAYBILL sw where 
                                    sw.FId in (select FWAYBILLID from T_SAL_CONTAINER_W where FCONTAINERID=@Id) and sw.FSTATUS=@OutWarehouse and sw.FCOMPANYID in @Companies ");
                        i = sqlConnection.Execute(sql, param: new { Status=WayBillStatus.Arrived, OutWarehouse= WayBillStatus.OutWarehouse, Id=containerLoadingModel.Id, Companies = companies });//修改运单的状态为已入库
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return flag;
        }

        /// <summary>
        /// 查询海外仓柜子堆存数据
        /// </summary>
        /// <param name="containerStorage"></param>
        /// <param name="userSession"></param>
        /// <returns></returns>
        public static List<ContainerStorageModel> QueryContainerStorage(ContainerStorageModel containerStorage, UserSession userSession = null)
        {
            List<ContainerStorageModel> list = new List<ContainerStorageModel>();
            try
            {
                // Any QueryField from GetSearchFormate goes into the outer WHERE, which sees only
                // the aliased columns of the union.
                string where = " 1=1 ";
                SearchFormateModel searchFormate = CommonFunctionHelper.GetSearchFormate<ContainerStorageModel>(containerStorage);
                if (!string.IsNullOrWhiteSpace(searchFormate.QueryField))
                    where += " and " + searchFormate.QueryField;
                if (!string.IsNullOrWhiteSpace(containerStorage.Keywords))
                {
                    // Keywords is trimmed and wrapped in % on the caller's model itself: "ABC "
                    // becomes "%ABC%" and matches any JobNo, ExternalNO or InsideNO containing
                    // ABC.
                    containerStorage.Keywords = string.Format("%{0}%", containerStorage.Keywords.Trim());
                    where += " and (JobNo like @Keywords or  ExternalNO like @Keywords or InsideNO like @Keywords)";
                }
                using (SqlConnection sqlConnection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // The first part lists containers in Finish status whose InsideNO has no
                    // storage row yet, with their real FId and zero counts. The second groups
                    // storage rows in Arrived or ForCast status by container and job number, with
                    // Id 0, summed cartons, and the highest status and latest date. A container
                    // copied by ContainerStorage therefore moves from the first part to the
                    // second. Style 20 gives yyyy-mm-dd hh:mi:ss, so ordering by this text is
                    // chronological.
                    string sql = string.Format(@"select * from (
                        select FId Id, FInsideNO InsideNO, a.FStatus Status,FExternalNO ExternalNO,FTitleNO TitleNO,FJOBNO JobNo
                            ,Convert(nvarchar, FCREATEDATE,20) as CreateDate
                        ,0 CTN,0 UnLoadingCTN from T_SAL_Container a 
                        where (a.FSTATUS='{1}' and a.FInsideNO not in (select FCONTAINERNO from T_SAL_CABINETWAYBILL) ) 
                        union 
                        (select 0, FCONTAINERNO InsideNO,max(FSTATUS) Status,'' ExternalNO,'' TitleNO,FJOBNO JobNo,
                        Convert(nvarchar,max(FCREATEDATE),20) as CreateDate,sum(isnull(FCTN,0)) CTN,sum(isnull(FUNLOADINGCTN,0)) UnLoadingCTN 
                        from T_SAL_CABINETWAYBILL where isnull(FStatus,'') in ('{2}','{3}')
                            group by FCONTAINERNO,FJOBNO)
                            ) as t1   where {0}  order by CreateDate ;", where, ContainerStatus.Finish, ContainerStatus.Arrived, ContainerStatus.ForCast);
                    // The model supplies @Keywords and any parameters named in QueryField.
                    list = sqlConnection.Query<ContainerStorageModel>(sql, param: containerStorage).ToList();
                }
            }
            catch (Exception ex)
            {

                throw ex;
            }
            return list;
        }
        /// <summary>
        ///  查询海外仓柜子堆存运单数据
        /// </summary>
        /// <param name="Id"></param>
        /// <returns></returns>
        public static List<CabinetWaybillModel> QueryContainerStorageDetail(string Id)
        {
            List<CabinetWaybillModel> list = new List<CabinetWaybillModel>();
            try
            {
                // Id is a container FId as text, such as the Id of a first-part row from
                // QueryContainerStorage.
                if (string.IsNullOrWhiteSpace(Id))
                {
                    throw new Exception("查询内容不能为空！");
                }
                using (SqlConnection sqlConnection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // Returns one row per link row of the container, with quantity, weight and
                    // volume from the link row and consignee details from the waybill. Because of
                    // the left joins, a container with no link rows still yields one row with
                    // those fields null, and an unknown Id yields an empty list.
                    string sql = string.Format(@"select t1.FID ContainerId,t1.FInsideNO InsideNO,t1.FJobNo JobNo
                                                ,t2.FQTY CTN,t2.FWeight WeightA,t2.FVolume CBM,t3.FMarks MarkNo,t3.FNUMBER DONO
                                                ,t3.FConsignee Consignee,t3.FTel Phone,t3.FAddress Address,t3.FPostCode PostCode
                                                ,t3.FState State,t3.FCity City, t3.FGoodsName GoodsName,t3.FFACTUALDECLAREDVALUE COD
                                                
                                                from T_SAL_Container t1 left join T_SAL_Container_W t2 on t2.FContainerId=t1.FID
                                                left join T_SAL_WAYBILL t3 on t3.FId=t2.FWAYBILLID
                                                                where  t1.FID=@ContainerId;");
                    list = sqlConnection.Query<CabinetWaybillModel>(sql, param: new { ContainerId = Id }).ToList();
                }
            }
            catch (Exception ex)
            {

                throw ex;
            }
            return list;
        }

        /// <summary>
        /// 柜子堆存
        /// </summary>
        /// <param name="containerModel"></param>
        /// <returns></returns>
        public static bool ContainerStorage(ContainerModel containerModel)
        {
            bool flag = false;
            // A positive Id or an InsideNO is required.
            if ((containerModel == null || (containerModel.Id == null || containerModel.Id <= 0)) && string.IsNullOrWhiteSpace(containerModel.InsideNO)) throw new Exception("柜子不能为空！");
            try
            {
                using (SqlConnection sqlConnection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    string sql = string.Empty;
                    // No positive Id (null, zero or negative) matches a grouped row from
                    // QueryContainerStorage: its storage rows for InsideNO move from ForCast to
                    // Arrived.
                    if (!(containerModel?.Id > 0))
                    {
                        sql = string.Format(@"update T_SAL_CABINETWAYBILL set FSTATUS='{0}' where FCONTAINERNO=@InsideNO and FSTATUS='{1}'", ContainerStatus.Arrived, ContainerStatus.ForCast);
                        int i = sqlConnection.Execute(sql, param: new { InsideNO = containerModel.InsideNO });//已入库修改状态
                        flag = i > 0;
                    }
                    else
                    {
                        // With a positive Id, one storage row is inserted per link row of the
                        // container, copying container number, job number, marks, waybill number
                        // and FQTY, with status Arrived and type 'ENT'. Running it again for the
                        // same container inserts the rows again, and a container without link rows
                        // still gets one row with null waybill fields.
                        sql = string.Format(@"insert T_SAL_CABINETWAYBILL (FCONTAINERNO,FJOBNO,FMARKNO,FDONO,FCREATERID,FSTATUS,FDONOTYPE,FCTN)
                                        select t1.FInsideNO ContainerNo,t1.FJobNo JobNo,t3.FMarks MarkNo,t3.FNUMBER DONO,@CreaterId,'{0}','ENT',t2.FQTY
                                        from T_SAL_Container t1 left join T_SAL_Container_W t2 on t2.FContainerId=t1.FID
                                        left join T_SAL_WAYBILL t3 on t3.FId=t2.FWAYBILLID
                                        where  t1.FId=@Id;", ContainerStatus.Arrived);
                        // CreaterId is passed as text; a null CreaterId becomes an empty string
                        // through string.Format.
                        int i = sqlConnection.Execute(sql, param: new { CreaterId = string.Format("{0}", containerModel.CreaterId), Id = containerModel.Id });
                        flag = i > 0;
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return flag;
        }
        /// <summary>
        /// 查询柜子卸货的情况
        /// </summary>
        /// <param name="cabinetWaybillModel"></param>
        /// <returns></returns>
        public static List<CabinetWaybillModel> QueryContainerUnLoadingInfo(CabinetWaybillModel cabinetWaybillModel, UserSession userSession = null)
        {
            List<CabinetWaybillModel> list = new List<CabinetWaybillModel>();
            try
            {
                string where = " 1=1 ";
                SearchFormateModel searchFormate = CommonFunctionHelper.GetSearchFormate<CabinetWaybillModel>(cabinetWaybillModel);
                if (!string.IsNullOrWhiteSpace(searchFormate.QueryField))
                {
                    // Conditions are rewritten to this table's F-prefixed columns: the first gets
                    // an F in front, and every "and " becomes "and F". A QueryField of
                    // "ContainerNo=@ContainerNo and Status=@Status" would become
                    // "FContainerNo=@ContainerNo and FStatus=@Status".
                    string queryField = searchFormate.QueryField.Replace("and ", "and F");
                    where += " and F" + queryField;
                }
                    
                using (SqlConnection sqlConnection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // Rows come ordered by status, then most unloaded cartons first, then newest
                    // row first; FUNLOADINGCTN is read into UpLoadingCTN.
                    string sql = string.Format(@"select FID Id, FCONTAINERNO ContainerNo,FMARKNO MarkNo,FJOBNO JobNo,FDONO DONO,FCTN CTN,FDONOTYPE DONOType,
                                                    FUNLOADINGCTN UpLoadingCTN,FCBM CBM,FWEIGHTA WeightA,FSTATUS Status from  T_SAL_CABINETWAYBILL 
                                                                where  {0} order by FSTATUS,FUNLOADINGCTN desc,  FId desc ;", where);
                    list = sqlConnection.Query<CabinetWaybillModel>(sql, param: cabinetWaybillModel).ToList();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return list;
        }
    }
}
