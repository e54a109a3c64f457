/*
 * Imports container (batch) loading data from an uploaded Excel file into T_SAL_CONTAINER_W, the
 * table that links a container to its waybills. ImportContainerInfo finds the batch by the
 * InsideNO read from the file, updates the batch header and links waybills by receipt number.
 * ImportLoadingContainerInfo takes the container Id from the request and links waybills row by row
 * with box number and loading position. Each import runs every statement on one SqlConnection
 * inside one transaction, so any exception thrown before Commit leaves nothing committed. After
 * linking, both imports recompute the container's FQTY as the sum of its link rows.
 */
using Dapper;
using log4net;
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
    /// 货柜数据库帮助类
    /// </summary>
    public partial class ContainerDALHelper
    {
        /// <summary>
        /// Static log4net logger named after ContainerDALHelper; here it only records the batch
        /// values read from Excel after the batch header update changes at least one row.
        /// </summary>
        private static readonly ILog logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);


        /// <summary>
        /// 导入装柜信息
        /// </summary>
        /// <param name="importFilePath"></param>
        /// <param name="userSession"></param>
        /// <returns></returns>
        public static bool ImportContainerInfo(ImportFilePath importFilePath, UserSession userSession)
        {
            // result only becomes true after Commit, and every failure leaves by an exception, so
            // callers get either true or an exception.
            bool result = false;
            try
            {
                if (string.IsNullOrWhiteSpace(importFilePath.FilePath))
                {
                    throw new Exception("文件路径不能为空!");
                }

                // A null path from GetImportFileFullPath and a file that is not on disk both end
                // in the same "file not found" error.
                var sFilePath = GetImportFileFullPath(importFilePath.FilePath);
                if (sFilePath == null || !System.IO.File.Exists(sFilePath))
                {
                    throw new Exception("找不到上传文件!");
                }
                var dt = new System.Data.DataTable();
                ContainerModel containerModel = new ContainerModel();
                // Passed by ref so the reader fills the batch header into containerModel and the
                // detail rows into dt; the literal 8 is passed through unchanged.
                ExcelHeper.ReadContainerExcelFile(sFilePath, ref containerModel, ref dt, 8);
                if (dt == null || dt.Rows.Count == 0) throw new Exception("文件内容为空!");

                IDbTransaction oDbTransaction = null;
                string sSql = "";

                using (SqlConnection oDapper = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (oDapper.State == ConnectionState.Closed)
                        oDapper.Open();
                    // Every query and update below passes oDbTransaction, so the batch update, the
                    // link inserts and the totals commit or fail together.
                    oDbTransaction = oDapper.BeginTransaction();
                    sSql = "";
                    // The InsideNO read from the file is the only key used to find the existing
                    // batch; the batch is never created here.
                    string sInsideNO = containerModel.InsideNO;
                    //文件里的批次号在数据库不存在则报错并排除
                    sSql = @"select FId Id,FSTATUS Status,FInsideNO InsideNO,FCargoModeId CargoModeId,FCARGOSTOWAGEMODEID CargoStowageModeId,
                                             FSTOCKID StockId from T_SAL_CONTAINER where FInsideNO=@InsideNO";
                    // Column aliases match ContainerModel property names so Dapper can map the
                    // row; no match gives null and is rejected below.
                    var searchModel = oDapper.QueryFirstOrDefault<ContainerModel>(sSql, new { InsideNO = sInsideNO }, oDbTransaction);
                    if (searchModel == null || searchModel.Id == null || searchModel.Id <= 0)
                    {
                        throw new Exception(string.Format("自编名称{0}的批次未创建不可导入，请先创建。", sInsideNO));
                    }
                    if (searchModel.Status != ContainerStatus.Containing)
                    {
                        throw new Exception(string.Format("批次{0}的不是装柜中，不能导入数据。", sInsideNO));
                    }
                    if (searchModel.StockId == null || searchModel.StockId <= 0)
                    {
                        throw new Exception(string.Format("批次{0}的未选择仓库，不能导入数据。", sInsideNO));
                    }
                    // The batch needs a carrier mode from the database or from the file. The
                    // file's value wins: DB 5 with file 0 gives 5, DB 5 with file 3 gives 3.
                    if ((searchModel.CargoModeId == null || searchModel.CargoModeId <= 0) && (containerModel.CargoModeId == null || containerModel.CargoModeId <= 0))
                    {
                        throw new Exception(string.Format("批次{0}的未选择承运方式，不能导入数据。", sInsideNO));
                    }
                    // Id and StockId always come from the database row, overriding anything the
                    // reader put into containerModel.
                    containerModel.Id = searchModel.Id;
                    containerModel.StockId = searchModel.StockId;
                    if (containerModel.CargoModeId == null || containerModel.CargoModeId <= 0)
                    {
                        containerModel.CargoModeId = searchModel.CargoModeId;
                    }
                    // GetSearchFormate supplies the text placed after SET and WHERE; parameters
                    // bind from containerModel, so the Id copied above is what the key condition
                    // can match.
                    var searchForModel = CommonFunctionHelper.GetSearchFormate<ContainerModel>(containerModel);
                    sSql = string.Format(@"Update T_SAL_CONTAINER set {0}
                                                                where  {1};", searchForModel.UpdateField, searchForModel.PKField);
                    var iCount = oDapper.Execute(sSql, containerModel, oDbTransaction);
                    if (iCount > 0)
                    logger.Info("导入修改批次信息,Excel读取到的参数:" + StringUtils.JsonToString(containerModel));
                    // Link rows use the Id from the database lookup, which already passed the
                    // positive check.
                    var iContainerId = Convert.ToInt32(searchModel.Id);
                    // Id was copied from searchModel after the positive check, so this branch runs
                    // whenever execution reaches it.
                    if (Convert.ToInt32(containerModel.Id) > 0)
                    {
                        #region 导入的数据是否有收货单重复
                        // Blank receipt numbers are dropped before the duplicate check. Grouping
                        // compares exact strings and only the reported key is trimmed, so
                        // "A1","A1","B2" reports A1, while "A1" and "A1 " are not treated as
                        // duplicates.
                        var numbers = dt.AsEnumerable().Select(row => row.Field<string>("收货单号")).ToList();
                        numbers = numbers.Where(w => !string.IsNullOrWhiteSpace(w)).ToList();
                        var repeats = numbers.GroupBy(g => g).Where(w => w.Count() > 1).Select(s => s.Key.Trim()).ToList();
                        if (repeats != null && repeats.Count > 0)
                        {
                            throw new Exception(string.Format("收货单号{0}重复！", string.Join(",", repeats.ToArray())));
                        }
                        #endregion
                        // Dapper expands "in @Numbers" into one parameter per number. The left
                        // join gives ContainerId 0 for waybills not yet linked; numbers with no
                        // waybill return no row.
                        sSql = @"select sw.FID WayBillId,sw.FNUMBER Number,sw.FSTOCKID StockId,FShippingChannelId ShippingChannelId,isnull(scw.FContainerId,0) ContainerId, 
                                        FCARGOSTOWAGEMODEID CargoStowageModeId from T_SAL_WAYBILL sw 
                                                left join T_SAL_CONTAINER_W scw on scw.FWAYBILLID=sw.FId 
                                                    Where sw.FNUMBER in @Numbers  ";
                        var lstWayBillInfos = oDapper.Query<ContainerWaybillModel>(sSql, new { Numbers = numbers }, oDbTransaction);
                        #region 根据批次的信息判断收货单中的运输信息一致
                        // Convert.ToInt64 on a null value gives 0, so a batch field the file and
                        // database left empty is compared as 0.
                        long StockId = Convert.ToInt64(containerModel.StockId);
                        long ShippingChannelId = Convert.ToInt64(containerModel.CargoModeId);
                        long CargoLoadingMethodId = Convert.ToInt64(containerModel.CargoLoadingMethodId);
                        // Each waybill found must have the batch's shipping channel and warehouse.
                        // The offending numbers are joined into the message, for example "W1,W3".
                        if (lstWayBillInfos.ToList().Count > 0)
                        {
                            List<string> lstShippingChannelNumbers = lstWayBillInfos.Where(w => w.ShippingChannelId != ShippingChannelId).Select(i => i.Number).ToList();
                            if (lstShippingChannelNumbers != null && lstShippingChannelNumbers.Count > 0) throw new Exception(string.Format("传入收货单{0}的运输方式和批次{1}承运方式不同，不可预装柜！", string.Join(",", lstShippingChannelNumbers), sInsideNO));
                            List<string> lstStockNumbers = lstWayBillInfos.Where(w => w.StockId != StockId).Select(i => i.Number).ToList();
                            if (lstStockNumbers != null && lstStockNumbers.Count > 0) throw new Exception(string.Format("传入收货单{0}的仓库和批次{1}的仓库不同，不可预装柜！", string.Join(",", lstStockNumbers), sInsideNO));
                            List<string> lstCargoStowageModeNumbers = lstWayBillInfos.Where(w => w.CargoStowageModeId != CargoLoadingMethodId).Select(i => i.Number).ToList();
                            if (lstShippingChannelNumbers != null && lstShippingChannelNumbers.Count > 0) throw new Exception(string.Format("传入收货单{0}的配载渠道和批次{1}配载渠道不同，不可预装柜！", string.Join(",", lstCargoStowageModeNumbers), sInsideNO));

                        }
                        #endregion
                        // Rows whose number matches no waybill, or whose waybill already has a
                        // container, are skipped silently rather than rejected.
                        foreach (DataRow item in dt.Rows)
                        {
                            var waybill = lstWayBillInfos.Where(w => w.Number == item["收货单号"].ToString()).FirstOrDefault();
                            if (waybill != null && (waybill.ContainerId == null || waybill.ContainerId <= 0))
                            {
                                waybill.ContainerId = iContainerId;
                                // Count, volume and weight from the row are written into the link
                                // row. The update after the loop then overwrites them from
                                // T_SAL_WAYBILL, so of these file values only the loading order is
                                // kept.
                                waybill.QTY = (long?)WayBillDALHelper.stringToLong(item["总件数"]?.ToString());
                                waybill.Volume = WayBillDALHelper.stringToDecimal(item["总立方"]?.ToString(), 6);
                                waybill.Weight = WayBillDALHelper.stringToDecimal(item["总重量"]?.ToString(), 3);
                                waybill.LoadingPosition = item["装柜顺序"]?.ToString();
                                //导入的时候将这些字段设置为空，防止自动创建的时候出错
                                waybill.Number = null;
                                waybill.StockId = null;
                                waybill.ShippingChannelId = null;
                                waybill.CargoStowageModeId = null;


                                // InsertField and InsertValue become the column list and VALUES
                                // clause, with parameters bound from waybill.
                                searchForModel = CommonFunctionHelper.GetSearchFormate<ContainerWaybillModel>(waybill);
                                sSql = string.Format(@"insert T_SAL_CONTAINER_W {0}
                                                                values {1};", searchForModel.InsertField, searchForModel.InsertValue);
                                oDapper.Execute(sSql, waybill, oDbTransaction);
                            }
                        }

                        // Refreshes quantity, volume and weight on every link row of this
                        // container from its waybill, including rows linked before this import.
                        sSql = @"Update w set w.FQTY=sw.FQTY,w.FVOLUME=sw.FVOLUME,w.FWEIGHT=sw.FWEIGHT from T_SAL_CONTAINER_W w 
                                                left join T_SAL_WAYBILL sw on sw.FID=w.FWAYBILLID  where w.FCONTAINERID=@Id";
                        oDapper.Execute(sSql, new { Id = iContainerId }, oDbTransaction);


                        // Container FQTY becomes the sum of its link rows, with nulls counted as 0
                        // and 0 when there are none. For example, rows of 3, null and 5 give 8.
                        sSql = @"Update t1 set FQTY=ISNULL((select sum(isnull(FQTY,0)) from T_SAL_CONTAINER_W w where w.FCONTAINERID=t1.FID),0)
                                                  from T_SAL_CONTAINER t1 where t1.FID=@Id";
                        oDapper.Execute(sSql, new { Id = iContainerId }, oDbTransaction);

                    }

                    // Only here do the batch update, inserts and totals become permanent.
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
        /// 批量装柜
        /// </summary>
        /// <param name="importFilePath"></param>
        /// <param name="userSession"></param>
        /// <returns></returns>
        public static bool ImportLoadingContainerInfo(ImportFilePath importFilePath, UserSession userSession)
        {
            // result is set true only after Commit; callers get either true or an exception.
            bool result = false;
            try
            {
                if (string.IsNullOrWhiteSpace(importFilePath.FilePath))
                {
                    throw new Exception("文件路径不能为空!");
                }
                // The target container must be chosen up front because this file carries no batch
                // header; a non-numeric Id throws when converted below.
                if (string.IsNullOrWhiteSpace(importFilePath.Id))
                {
                    throw new Exception("请选择导入的柜子!");
                }

                var sFilePath = GetImportFileFullPath(importFilePath.FilePath);
                if (sFilePath == null || !System.IO.File.Exists(sFilePath))
                {
                    throw new Exception("找不到上传文件!");
                }
                var dt = new System.Data.DataTable();
                ContainerModel containerModel = new ContainerModel();
                containerModel.Id = Convert.ToInt32(importFilePath.Id);

                // Only the row table is filled; the null and 2 arguments are passed through
                // unchanged.
                ExcelHeper.ReadExcelFile(sFilePath, ref dt, null, 2);
                if (dt == null || dt.Rows.Count == 0) throw new Exception("文件内容为空!");

                IDbTransaction oDbTransaction = null;

                if (containerModel == null)
                {
                    throw new Exception("文件内未读取到柜子信息!");
                }

                using (SqlConnection oDapper = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (oDapper.State == ConnectionState.Closed)
                        oDapper.Open();
                    oDbTransaction = oDapper.BeginTransaction();
                    string sSql = "";
                    //文件里的批次号在数据库不存在则报错并排除
                    sSql = @"select sc.FId Id,FInsideNO InsideNO,isnull(count_c,0) Qty,FCARGOSTOWAGEMODEID CargoStowageModeId from T_SAL_CONTAINER sc left join
                                (select FContainerId,count(1) count_c  from T_SAL_CONTAINER_W group by FContainerId) scw on sc.FId=scw.FContainerId
                                    where sc.FId =@Id";

                    var searchModel = oDapper.QueryFirstOrDefault<ContainerModel>(sSql, new { Id = containerModel.Id }, oDbTransaction);
                    // Any existing link row blocks the import, so a container is loaded by this
                    // method at most once.
                    if (searchModel != null && searchModel.Qty > 0)//已导入装柜信息的批次不可再次导入
                    {
                        throw new Exception(string.Format("批次{0}已导入装柜信息，不可重复导入。", searchModel.InsideNO));
                    }
                    if (dt != null && dt.Rows.Count > 0)
                    {
                        // Rows are checked and inserted one at a time; the first failing row
                        // throws and nothing inserted before it is committed.
                        for (int i = 0; i < dt.Rows.Count; i++)
                        {
                            if (string.IsNullOrWhiteSpace(dt.Rows[i]["单号"].ToString()))
                            {
                                throw new Exception(string.Format("装车信息的单号不可以为空 ，请检查导入的数据。"));
                            }
                            if (string.IsNullOrWhiteSpace(dt.Rows[i]["箱号"].ToString()))
                            {
                                throw new Exception(string.Format("装车信息的箱号不可以为空 ，请检查导入的数据。"));
                            }
                            if (string.IsNullOrWhiteSpace(dt.Rows[i]["装柜位置"].ToString()))
                            {
                                throw new Exception(string.Format("装车信息的装柜位置不可以为空 ，请检查导入的数据。"));
                            }

                            string Number = dt.Rows[i]["单号"].ToString();
                            // The left join makes ContainerId non-null when the waybill is already
                            // linked to some container.
                            sSql = string.Format(@"select sw.FId Id,sw.FCARGOSTOWAGEMODEID CargoStowageModeId,scw.FCONTAINERID ContainerId from T_SAL_WAYBILL sw left join T_SAL_CONTAINER_W scw
                                                    on scw.FWAYBILLID=sw.FId where FNUMber=@Number
                                                      --and scw.FId is null;");
                            var searchModelW = oDapper.QueryFirstOrDefault<ContainerWaybillModel>(sSql, new { Number = Number }, oDbTransaction);
                            if (searchModelW == null)
                            {
                                throw new Exception(string.Format("装车信息的单号{0}未找到", Number));
                            }
                            if (searchModelW != null && searchModelW.ContainerId != null && searchModelW.ContainerId > 0)
                            {
                                throw new Exception(string.Format("装车信息的单号{0}已装柜", Number));
                            }
                            // The waybill's stowage mode must equal the batch's; both being null
                            // also counts as equal.
                            if (searchModelW != null && searchModelW.CargoStowageModeId != searchModel.CargoStowageModeId)
                            {
                                throw new Exception(string.Format("装车信息的单号{0}和批次的配载渠道不一致，不可装车", Number));
                            }
                            long WaybillId = Convert.ToInt64(searchModelW.Id);
                            var BoxNo = dt.Rows[i]["箱号"].ToString();
                            // QTY is passed as text and left to SQL Server to convert into FQTY.
                            var QTY = dt.Rows[i]["件数"].ToString();
                            var LoadingPosition = dt.Rows[i]["装柜位置"].ToString();

                            // SELECT SCOPE_IDENTITY() returns the identity of the link row just
                            // inserted, read into res.
                            sSql = @"insert T_SAL_CONTAINER_W (FCONTAINERID,FWAYBILLID,FBOXNO,FLOADINGPOSITION,FQTY)
                                                                values (@ContainerId,@WaybillId,@BoxNo,@LoadingPosition,@QTY);SELECT SCOPE_IDENTITY();";
                            var res = oDapper.QueryFirstOrDefault<int>(sSql, new { ContainerId = containerModel.Id, WaybillId = WaybillId, BoxNo = BoxNo, LoadingPosition = LoadingPosition, QTY = QTY }, oDbTransaction);
                        }
                        // Same totals recompute as in ImportContainerInfo, run once after all rows
                        // are inserted.
                        oDapper.Execute(@"Update t1 set FQTY=ISNULL((select sum(isnull(FQTY,0)) from T_SAL_CONTAINER_W w where w.FCONTAINERID=t1.FID),0)
                                                  from T_SAL_CONTAINER t1 where t1.FID=@Id", new { Id = containerModel.Id }, oDbTransaction);

                        // The WHERE on scw.FCONTAINERID makes the left join match only linked
                        // waybills, so every waybill of this container, not just the imported
                        // ones, is set to the OutWarehouse status name.
                        oDapper.Execute(@"Update sw set sw.FSTATUS=@Status from T_SAL_WAYBILL sw 
                                                    left join T_SAL_CONTAINER_W scw on scw.FWAYBILLID=sw.FID where scw.FCONTAINERID=@Id;", new { Status = WayBillStatus.OutWarehouse.ToString(), Id = containerModel.Id }, oDbTransaction);
                    }

                    // Inserts, totals and status changes become permanent together here.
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


        #region 处理导入的数据,装柜信息

        /// <summary>
        /// 根据运单号检查配载信息是否正确
        /// </summary>
        /// <param name="lstWaybillNumber"></param>
        /// <param name="oDapper"></param>
        /// <param name="oDbTransaction"></param>
        /// <param name="containerModel"></param>
        /// <returns></returns>
        private static bool CheckLoadingContainerWaybillInfo(List<string> lstWaybillNumber, SqlConnection oDapper, IDbTransaction oDbTransaction, ContainerModel containerModel)
        {
            // result is never changed, so the method either throws on a failed check or returns
            // false.
            bool result = false;
            string sInsideNO = containerModel.InsideNO;

            // Same lookup as in ImportContainerInfo; numbers with no waybill return no row and are
            // not checked.
            string sSql = @"select sw.FID WayBillId,sw.FNUMBER Number,sw.FSTOCKID StockId,FShippingChannelId ShippingChannelId,isnull(scw.FContainerId,0) ContainerId,
                                            FCARGOSTOWAGEMODEID CargoStowageModeId from T_SAL_WAYBILL sw 
                                                left join T_SAL_CONTAINER_W scw on scw.FWAYBILLID=sw.FId 
                                                    Where sw.FNUMBER in @Numbers  ";
            var lstWayBilInfo = oDapper.Query<ContainerWaybillModel>(sSql, new { Numbers = lstWaybillNumber }, oDbTransaction).ToList();
            // Null batch values convert to 0, so waybills with any real warehouse or channel fail
            // against an empty batch field.
            long StockId = Convert.ToInt64(containerModel.StockId);
            long ShippingChannelId = Convert.ToInt64(containerModel.CargoModeId);
            long CargoLoadingMethodId = Convert.ToInt64(containerModel.CargoLoadingMethodId);
            if (lstWayBilInfo.Count > 0)
            {
                // Channel is checked before warehouse; the first mismatch found throws with all
                // offending numbers joined by commas.
                List<string> lstShippingChannelNumbers = lstWayBilInfo.Where(w => w.ShippingChannelId != ShippingChannelId).Select(i => i.Number).ToList();
                if (lstShippingChannelNumbers != null && lstShippingChannelNumbers.Count > 0) throw new Exception(string.Format("传入收货单{0}的运输方式和批次{1}承运方式不同，不可预装柜！", string.Join(",", lstShippingChannelNumbers), sInsideNO));
                List<string> lstStockNumbers = lstWayBilInfo.Where(w => w.StockId != StockId).Select(i => i.Number).ToList();
                if (lstStockNumbers != null && lstStockNumbers.Count > 0) throw new Exception(string.Format("传入收货单{0}的仓库和批次{1}的仓库不同，不可预装柜！", string.Join(",", lstStockNumbers), sInsideNO));
                List<string> lstCargoStowageModeNumbers = lstWayBilInfo.Where(w => w.CargoStowageModeId != CargoLoadingMethodId).Select(i => i.Number).ToList();
                if (lstShippingChannelNumbers != null && lstShippingChannelNumbers.Count > 0) throw new Exception(string.Format("传入收货单{0}的配载渠道和批次{1}配载渠道不同，不可预装柜！", string.Join(",", lstShippingChannelNumbers), sInsideNO));
            }

            return result;
        }
        #endregion
    }
}
