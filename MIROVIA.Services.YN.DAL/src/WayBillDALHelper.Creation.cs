/*
 * Creates waybill rows in SQL Server through Dapper: a single-parcel receipt waybill and a
 * consolidated waybill that bundles several express parcels, plus the helpers both use. Each
 * creation path first normalises and validates the model. It builds the column and value lists
 * with CommonFunctionHelper.GetSearchFormate, inserts into T_SAL_WAYBILL inside one transaction,
 * reads back the new identity and writes an operation log in that same transaction. After commit,
 * each path adds a statistics row and, for in-stock bills, a "received" track entry on separate
 * connections, so those writes are not undone if they fail. The consolidated path also takes a
 * per-company serial number under lock inside its transaction, links the chosen parcels, copies
 * their volume rows and photos, and rolls the totals up onto the waybill.
 */
using Dapper;
using MIROVIA.Services.YN.Library;
using MIROVIA.Services.YN.Model;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Transactions;
using log4net;
using Newtonsoft.Json;

namespace MIROVIA.Services.YN.DAL
{
    public partial class WayBillDALHelper
    {
        #region 新增收货单（单包裹）
        /// <summary>
        /// 新增收货单（单包裹）
        /// </summary>
        /// <param name="userSession">用户基本信息</param>
        /// <param name="wayBillModel">收货单信息</param> 
        /// <returns>创建成功返回true、否则报错</returns>
        public static bool AddWayBill(UserSession userSession, WayBillModel wayBillModel)
        {
            // Stays false unless the insert returns a positive identity; validation problems
            // surface as exceptions rather than as false.
            bool result = false;
            IDbTransaction oDbTransaction = null;
            try
            {
                #region  公共字段
                // The session company is used only when the model has none and the session value
                // is positive; an explicit CompanyId on the model is kept.
                if (wayBillModel.CompanyId == null && userSession.Company > 0)
                    wayBillModel.CompanyId = userSession.Company;
                if (!string.IsNullOrWhiteSpace(wayBillModel.Marks))
                {
                    // Marks are trimmed and upper-cased before the lookup so the in-memory match
                    // below is exact; for example " ab12 " becomes "AB12".
                    wayBillModel.Marks = wayBillModel.Marks.Trim().ToUpper();

                    #region 嘜头
                    ShippingMarksModel shippingMarks = new ShippingMarksModel()
                    {
                        Number = wayBillModel.Marks,
                        IsSave = "1"//新增嘜头
                    };
                    // The mark is registered with IsSave "1" through AddMarks before the customer
                    // lookup, on its own and outside the transaction opened later.
                    AddMarks(shippingMarks, userSession);

                    using (SqlConnection oDapper = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                    {
                        // Loads every shipping mark with its customer in one query; the matching
                        // is done in memory afterwards.
                        string sql = string.Format(
                            @"select bc.FId as CustomerId,FSALEERID as SaleerId,FCOMPANY Company,bs.FNUMBER as SNumber, bc.FNUMBER as CSNumber 
                                    from T_BD_SHIPPINGMARKS bs left join  T_BD_CUSTOMER bc on bc.FID=bs.FCUSTOMERID;");
                        var models = oDapper.Query<MarkAddressCustomer>(sql).ToList();
                        if (models.Count > 0)
                        {
                            //获取客户信息
                            models = models.Where(p => p.SNumber.Split(',').Any(pi => pi == wayBillModel.Marks)).ToList();
                            if (models != null && models.Count > 0)
                            {
                                // Customer and saler come from the first matching row only;
                                // because of the left join they can be empty when a mark has no
                                // customer.
                                wayBillModel.CustomerId = models[0].CustomerId;

                                wayBillModel.SalerId = models[0].SaleerId;
                            }
                        }
                    }
                    #endregion
                }
                if (!string.IsNullOrWhiteSpace(wayBillModel.ExpressNO))
                {
                    // The express number gets the same trim and upper-case treatment as the marks.
                    wayBillModel.ExpressNO = wayBillModel.ExpressNO.Trim().ToUpper();
                }
                // Only the exact text status is mapped to the WayBillStatus.Instock constant;
                // every other value passes through unchanged.
                if (!string.IsNullOrWhiteSpace(wayBillModel.Status) && wayBillModel.Status == "已入库")
                    wayBillModel.Status = WayBillStatus.Instock;
                // A missing or non-positive destination is replaced by 4, so the destination check
                // in CheckedWaybill can never fail on this path.
                if (wayBillModel.PortId == null || wayBillModel.PortId <= 0)
                    wayBillModel.PortId = 4;//默认韶关目的地
                #endregion
                // This first call only guards against an empty model; the lists are rebuilt after
                // CheckedWaybill has changed the model.
                SearchFormateModel searchFormateModel = Library.CommonFunctionHelper.GetSearchFormate(wayBillModel);
                if (searchFormateModel == null)
                    throw new Exception("插入内容不能为空！");

                using (SqlConnection oDapper = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // A new SqlConnection starts closed and must be open before BeginTransaction.
                    if (oDapper.State == ConnectionState.Closed)
                        oDapper.Open();
                    oDbTransaction = oDapper.BeginTransaction();

                    // A zero creator is replaced by 1 so the operation log below always carries a
                    // user id.
                    if (wayBillModel.CreaterId == 0)
                    {
                        wayBillModel.CreaterId = 1;
                    }
                    string sql = string.Empty;
                    // The storage date is the local clock formatted as a string in the current
                    // culture.
                    wayBillModel.StorageDate = DateTime.Now.ToString();
                    wayBillModel.type = null;
                    //检查创建收货单基本信息
                    wayBillModel = CheckedWaybill(wayBillModel, userSession);
                    // Rebuilt so the insert includes StockId and the trimmed Number set by
                    // CheckedWaybill.
                    searchFormateModel = Library.CommonFunctionHelper.GetSearchFormate(wayBillModel);
                    // The insert and SCOPE_IDENTITY run in one batch, and the model is the
                    // parameter object, so any @Name placeholders in the value list bind to its
                    // properties.
                    sql = string.Format(
                        @"insert T_SAL_WAYBILL {0}
                                                                values {1};SELECT SCOPE_IDENTITY();", searchFormateModel.InsertField, searchFormateModel.InsertValue);
                    // SCOPE_IDENTITY is read as an int; if no row comes back the result is 0 and
                    // result stays false.
                    int entityID = oDapper.QueryFirstOrDefault<int>(sql, wayBillModel, oDbTransaction);
                    result = entityID > 0;
                    // The log is written in the same transaction, so it commits or disappears
                    // together with the waybill row.
                    CommonDALHelper.WriteOperateLog(new OperationLogModel()
                    {
                        UserId = wayBillModel.CreaterId,
                        BillId = entityID,
                        TableName = DBTableName.WAYBILL,
                        OperateDate = DateTime.Now.ToString(),
                        OperateType = OperationLogType.Create,
                        Contents = string.Format("新增收货单{0}", wayBillModel.Id),
                        JsonData = ""
                    }, oDapper, oDbTransaction);
                    logger.Info("AddWayBill新增收货单3" + JsonConvert.SerializeObject(wayBillModel));
                    if (result)
                    {
                        logger.Info(JsonConvert.SerializeObject(wayBillModel));
                        // Copies the customer's saler onto the new waybill only when the waybill
                        // has no saler (null or below 1) and has a customer. It needs the new FID,
                        // so it runs after the insert.
                        oDapper.Execute(@"update t1 set FSALERID=(select isnull(FSALEERID,0) as FSALERID from T_BD_CUSTOMER t2 where FID= t1.FCUSTOMERID and isnull(FSALEERID,0)>0 )
                                            from T_SAL_WAYBILL t1 
                                            where isnull(FSALERID,0)<1 and isnull(FCUSTOMERID,0)>0 and t1.FID=@Id
                                                         ", new { Id = entityID }, oDbTransaction);
                        // The identity is stored on the model before AddWaybillFee so the fee step
                        // can refer to the new waybill; it runs in the same transaction.
                        wayBillModel.Id = entityID;
                        AddWaybillFee(wayBillModel, oDbTransaction, oDapper, userSession);

                        #region 批量保存访问记录
                        // The commit comes before the statistics calls because those open their
                        // own connections. If they throw, the exception still propagates even
                        // though the waybill is already saved.
                        oDbTransaction.Commit();
                        // InsertWayBillStatistics makes sure the statistics row exists before
                        // UpdateWayBillStatistics is called for the same id.
                        InsertWayBillStatistics(entityID);
                        UpdateWayBillStatistics(entityID);
                        #endregion
                        // Only in-stock bills get a track entry; the "YSH" support info comes from
                        // CommonCache and its Id becomes the track id.
                        if (wayBillModel.Status == WayBillStatus.Instock)
                        {
                            SupportInfoModel info = new SupportInfoModel();
                            info = CommonCache.GetSupportInfoBySupportInfoNumber("YSH");//已收货
                            SupportTrackModel track = new SupportTrackModel()
                            {
                                Token = wayBillModel.Token,
                                WayBillId = entityID,
                                TrackId = info.Id,//签收状态
                                CreateDate = DateTime.Now.ToString()
                            };
                            // Added after commit and outside the transaction, so a failure here
                            // does not remove the waybill.
                            TrackDALHelper.AddWayBillTrack(track);
                        }
                    }


                }

            }
            catch (Exception ex)
            {
                logger.Info(ex);
                throw ex;
            }
            return result;
        }
        #endregion

        #region 新增集运单/转运单
        /// <summary>
        /// 新增集运单/转运单
        /// </summary>
        /// <param name="userSession">用户基本信息</param>
        /// <param name="wayBillModel">集运单信息</param> 
        /// <returns>创建成功返回true、否则报错</returns>
        public static bool AddJiYunWayBill(UserSession userSession, WayBillModel wayBillModel)
        {
            bool result = false;
            IDbTransaction oDbTransaction = null;
            try
            {
                // Type and status are forced whatever the caller sent, so the in-stock track at
                // the end of this method always runs.
                wayBillModel.WaybillType = WaybillType.Express;
                wayBillModel.Status = WayBillStatus.Instock;//已入库

                #region 验证基本信息
                string expressIds = "";
                if (wayBillModel.ExpressCollection != null && wayBillModel.ExpressCollection.Count > 0)
                {
                    //下单快递单号
                    wayBillModel.ExpressNO = string.Join(",", wayBillModel.ExpressCollection.Select(s => s.ExpressNO).Distinct().ToList().ToArray());
                    // The ids are not de-duplicated and a null id becomes 0; for example 5, null,
                    // 7 give "5,0,7". This string goes into the IN lists below and is split again
                    // for the link rows.
                    expressIds = string.Join(",", wayBillModel.ExpressCollection.Select(s => s.Id ?? 0).ToList().ToArray());
                }
                else
                {
                    // A null or empty parcel list is rejected before any database work.
                    throw new Exception("请选择需要集运的包裹！");
                }
                // The destination, company and shipping channel must each be positive; any missing
                // one throws before a connection is opened.
                if (wayBillModel.PortId == null || wayBillModel.PortId <= 0)
                {
                    throw new Exception("请选择目的地！");
                }
                if (wayBillModel.CompanyId == null || wayBillModel.CompanyId <= 0)
                {
                    throw new Exception("请选择所属公司！");
                }
                if (wayBillModel.ShippingChannelId == null || wayBillModel.ShippingChannelId <= 0)
                {
                    throw new Exception("请选择运输方式！");
                }
                #endregion
                SearchFormateModel searchFormateModel = Library.CommonFunctionHelper.GetSearchFormate(wayBillModel);
                if (searchFormateModel == null)
                    throw new Exception("插入内容不能为空！");

                using (SqlConnection oDapper = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (oDapper.State == ConnectionState.Closed)
                        oDapper.Open();
                    oDbTransaction = oDapper.BeginTransaction();

                    if (wayBillModel.CreaterId == 0)
                    {
                        wayBillModel.CreaterId = 1;
                    }
                    string sql = string.Empty;
                    wayBillModel.StorageDate = DateTime.Now.ToString();
                    // The number is taken inside the transaction, so the serial increment and the
                    // waybill insert commit or fail together. CompanyId is known to be positive at
                    // this point.
                    wayBillModel.Number = GenerateWaybillNumber(Convert.ToInt64(wayBillModel.CompanyId), oDapper, oDbTransaction);
                    wayBillModel.type = null;
                    //根据快递ID查询快递体积信息
                    sql = string.Format(@"select a.FID as Id,a.FEXPRESSID as ExpressId,a.FLENGTH as Length,a.FWIDTH as Width,a.FHEIGHT as Height
											,a.FVOLUME as Volume,a.FWEIGHT as Weight,a.FQTY as QTY,a.FISFULLVOLUME as IsFullVolume ,b.FGOODSNAME GoodsName
                                            ,Convert(nvarchar,b.FStorageDate,20) StorageDate,b.FGOODSVALUE GoodsValue,b.FSUPPLIER Supplier,b.FExpressNO ExpressNO
											from T_SAL_DELIVERYEXPRESS_V a
                                            left join T_SAL_DELIVERYEXPRESS b on b.FID=a.FEXPRESSID
											where FEXPRESSID in ({0});", expressIds);
                    List<ExpressVModel> expressVollection = new List<ExpressVModel>();
                    expressVollection = oDapper.Query<ExpressVModel>(sql, null, oDbTransaction).ToList();
                    //供应商
                    wayBillModel.Supplier = string.Join(",", expressVollection.Select(s => s.Supplier).ToArray().Distinct().ToArray());
                    //商品名称
                    wayBillModel.GoodsName = string.Join(",", expressVollection.Select(s => s.GoodsName).ToArray().Distinct().ToArray());

                    //根据快递ID查询快递照片信息
                    sql = string.Format(@"select a.FID as Id,FIMAGEURI as ImageUri from T_SAL_DELIVERYEXPRESS_I a  
                                        where FEXPRESSID in ({0});", expressIds);
                    var expressPhotoCollection = oDapper.Query<ExpressPhotoModel>(sql, null, oDbTransaction).ToList();

                    // Rebuilt so the insert includes the generated Number, Supplier and GoodsName.
                    searchFormateModel = Library.CommonFunctionHelper.GetSearchFormate(wayBillModel);
                    sql = string.Format(
                        @"insert T_SAL_WAYBILL {0}
                                                                values {1};SELECT SCOPE_IDENTITY();", searchFormateModel.InsertField, searchFormateModel.InsertValue);
                    int entityID = oDapper.QueryFirstOrDefault<int>(sql, wayBillModel, oDbTransaction);
                    result = entityID > 0;
                    CommonDALHelper.WriteOperateLog(new OperationLogModel()
                    {
                        UserId = wayBillModel.CreaterId,
                        BillId = entityID,
                        TableName = DBTableName.WAYBILL,
                        OperateDate = DateTime.Now.ToString(),
                        OperateType = OperationLogType.Create,
                        Contents = string.Format("新增收货单{0}", wayBillModel.Number),
                        JsonData = ""
                    }, oDapper, oDbTransaction);
                    logger.Info(DateTime.Now.ToString() + "AddJiYunWayBill新增收货单" + JsonConvert.SerializeObject(wayBillModel));
                    if (result)
                    {
                        #region 同步客户代理商
                        // Fills the saler from the customer, with the same rule as on the
                        // single-parcel path.
                        oDapper.Execute(@"update t1 set FSALERID=(select isnull(FSALEERID,0) as FSALERID from T_BD_CUSTOMER t2 where FID= t1.FCUSTOMERID and isnull(FSALEERID,0)>0 )
                                        from T_SAL_WAYBILL t1 
                                        where isnull(FSALERID,0)<1 and isnull(FCUSTOMERID,0)>0 and t1.FID=@Id
                                                        ", new { Id = entityID }, oDbTransaction);
                        #endregion
                    }

                    #region 修改订单状态 & 集运单关联快递单
                    // Never empty here, because an empty parcel list was rejected earlier.
                    if (!string.IsNullOrWhiteSpace(expressIds))
                    {
                        var waybillEParams = new List<object>();
                        // One link row is made per id, so repeated ids and the 0 for a null id
                        // each produce their own row.
                        List<string> expressIdsArr = expressIds.Split(',').ToList();
                        foreach (string item in expressIdsArr)
                        {
                            var waybillE = new
                            {
                                WayBillId = entityID,
                                ExpressId = item
                            };
                            waybillEParams.Add(waybillE);
                        }
                        if (waybillEParams != null && waybillEParams.Count > 0)
                        {
                            sql = @"insert T_SAL_WAYBILL_E(FWAYBILLID,FEXPRESSID)
                                                    values(@WayBillId,@ExpressId);";
                            // Dapper runs the insert once for each element of the list.
                            var total = oDapper.Execute(sql, waybillEParams, oDbTransaction);
                            //快递单修改为已下单
                            sql = string.Format("update T_SAL_DELIVERYEXPRESS set FISORDER='已下单' where FID in ({0})", expressIds);
                            total = oDapper.Execute(sql, null, oDbTransaction);
                        }
                    }
                    #endregion
                    #region 插入集运单体积列表
                    if (expressVollection != null && expressVollection.Count > 0)
                    {
                        var waybillVParams = new List<object>();
                        foreach (ExpressVModel item in expressVollection)
                        {
                            // Each parcel volume row is copied onto the waybill, with the parcel's
                            // storage date as the entry date and its goods value as the amount.
                            var waybillV = new
                            {
                                WayBillId = entityID,
                                Length = item.Length,
                                Width = item.Width,
                                Height = item.Height,
                                Volume = item.Volume,
                                Weight = item.Weight,
                                QTY = item.QTY,
                                IsFullVolume = item.IsFullVolume,
                                EntryDate = item.StorageDate,
                                ExpressNo = item.ExpressNO,
                                Supplier = item.Supplier,
                                Amount = item.GoodsValue,
                                GoodsName = item.GoodsName
                            };
                            waybillVParams.Add(waybillV);
                        }
                        if (waybillVParams != null && waybillVParams.Count > 0)
                        {
                            sql = @"insert T_SAL_WAYBILL_V(FWAYBILLID,FLENGTH,FWIDTH,FHEIGHT,FVOLUME,FWEIGHT,FQTY,FISFULLVOLUME
                                                            ,FAmount,FENTRYDATE,FSUPPLIER,FEXPRESSNO,FGoodsName)
                                                    values(@WayBillId,@Length,@Width,@Height,@Volume,@Weight,@QTY,@IsFullVolume,@Amount,@EntryDate,@Supplier,@ExpressNo,@GoodsName);";
                            var total = oDapper.Execute(sql, waybillVParams, oDbTransaction);
                        }
                        //修改集运单体积、重量、件数、费用
                        oDapper.Execute(string.Format(@"update t1 set FQTY=ISNULL((select sum(isnull(FQTY,0)) from T_SAL_WAYBILL_V e where e.FWAYBILLID=t1.FID),0)
                                                        ,FWEIGHT=ISNULL((select SUM(isnull(e.FWEIGHT,0)) from T_SAL_WAYBILL_V e where e.FWAYBILLID=t1.FID),0)
                                                        ,FVOLUME=ISNULL((select SUM(isnull(e.FVOLUME,0)) from T_SAL_WAYBILL_V e where e.FWAYBILLID=t1.FID),0)
                                                        ,FAMOUNT=ISNULL((select SUM(isnull(e.FAMOUNT,0)) from T_SAL_WAYBILL_V e where e.FWAYBILLID=t1.FID),0)
                                                        from T_SAL_WAYBILL t1
                                                        where t1.FID=@Id"), new { Id = entityID }, oDbTransaction);
                    }
                    #endregion

                    #region 批量插入照片
                    List<object> filePhotoParams = new List<object>();
                    if (expressPhotoCollection != null && expressPhotoCollection.Count > 0)
                    {
                        //最多保存50个
                        if (expressPhotoCollection.Count > 50)
                        {
                            // At most the first 50 photos, in query order, are kept; 73 photos
                            // become 50.
                            expressPhotoCollection = expressPhotoCollection.GetRange(0, 50);
                        }
                        for (int i = 0; i < expressPhotoCollection.Count; i++)
                        {
                            // Each photo becomes a T_BD_FILE row tied to the new waybill under the
                            // table name "T_SAL_WAYBILL".
                            var filePhoto = new
                            {
                                TableDataId = entityID,
                                ImageUri = expressPhotoCollection[i].ImageUri,
                                ForTable = "T_SAL_WAYBILL",
                                Type = "快递"
                            };
                            filePhotoParams.Add(filePhoto);
                        }
                    }
                    if (filePhotoParams != null && filePhotoParams.Count > 0)
                    {
                        sql = String.Format("insert T_BD_FILE(FTABLEDATAID,FFORTABLE,FFILEURL,FTYPE) values(@TableDataId,@ForTable,@ImageUri,@Type);");
                        int fileResult = oDapper.Execute(sql, filePhotoParams, oDbTransaction);
                    }
                    #endregion

                    #region 批量保存访问记录
                    // Commit happens before the statistics row, which uses its own connection.
                    // Unlike AddWayBill, UpdateWayBillStatistics is not called here.
                    oDbTransaction.Commit();
                    InsertWayBillStatistics(entityID);
                    #endregion
                    // Always true, because the status was forced to Instock at the start.
                    if (wayBillModel.Status == WayBillStatus.Instock)
                    {
                        SupportInfoModel info = new SupportInfoModel();
                        info = CommonCache.GetSupportInfoBySupportInfoNumber("YSH");//已收货
                        SupportTrackModel track = new SupportTrackModel()
                        {
                            Token = wayBillModel.Token,
                            WayBillId = entityID,
                            TrackId = info.Id,//签收状态
                            CreateDate = DateTime.Now.ToString()
                        };
                        TrackDALHelper.AddWayBillTrack(track);
                    }


                }

            }
            catch (Exception ex)
            {
                logger.Info(ex);
                throw ex;
            }
            return result;
        }
        #endregion

        #region 生成运单编号
        /// <summary>
        /// 生成运单编号
        /// </summary>
        /// <param name="CompanyId">公司Id</param>
        /// <param name="oDapper">数据库连接</param>
        /// <returns></returns>
        private static string GenerateWaybillNumber(long CompanyId, SqlConnection oDapper, IDbTransaction oDbTransaction)
        {
            // Builds the company code prefix, then a serial padded to six digits, then "K".
            string waybillNumber = "";
            try
            {
                string sql = "";
                // The company code may be comma-separated; only the first part is used as the
                // prefix.
                sql = string.Format("select FCOMPANYCODE from T_BD_COMPANY where FId='{0}' ", CompanyId);
                string companyCode = oDapper.QueryFirstOrDefault<string>(sql, null, oDbTransaction);
                waybillNumber = companyCode.Split(',')[0].ToString();

                // UPDLOCK with HOLDLOCK inside the caller's transaction keeps the serial row (or
                // its key range when no row exists) locked until commit. Concurrent creations for
                // the same company therefore wait here instead of reading the same serial.
                sql = string.Format("select isnull( FSERIALNO,0) FSERIALNO from T_BD_COMPANY_SERIAL with (updlock, holdlock) where FCOMPANYID='{0}'", CompanyId);
                long serialNo = oDapper.QueryFirstOrDefault<long>(sql, null, oDbTransaction);
                string serialNoValue = "";
                // For a stored serial of 41, the new value is "42" and the table is incremented to
                // 42.
                if (serialNo > 0)
                {
                    serialNoValue = (serialNo + 1).ToString();
                    sql = string.Format("update T_BD_COMPANY_SERIAL set FSERIALNO=FSERIALNO+1 where FCOMPANYID='{0}'", CompanyId);
                    oDapper.Execute(sql, null, oDbTransaction);
                }
                else
                {
                    // With no row, or a stored 0, the serial starts at "1" and a row holding 1 is
                    // inserted.
                    serialNoValue = "1";
                    //不存在则插入一条
                    sql = string.Format("insert T_BD_COMPANY_SERIAL (FCOMPANYID,FSERIALNO) values ('{0}','{1}') ", CompanyId, 1);
                    oDapper.Execute(sql, null, oDbTransaction);
                }
                // Padding only adds zeros: "42" becomes "000042", and values longer than six
                // digits are not cut. For example, code "AB,CD" with serial 41 gives "AB000042K".
                serialNoValue = serialNoValue.PadLeft(6, '0');
                waybillNumber += serialNoValue + "K";

                return waybillNumber;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        #endregion

        #region 统计查询
        /// <summary>
        /// 统计查询
        /// </summary>
        /// <param name="FID">收货单id</param>
        public static void InsertWayBillStatistics(long FID)
        {
            try
            {
                // Uses its own connection without a transaction, so callers can call it after
                // committing.
                using (SqlConnection oDapper = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (oDapper.State == ConnectionState.Closed)
                        oDapper.Open();
                    // Inserts only when no row exists for the id, so calling it twice for the same
                    // waybill leaves one row.
                    oDapper.Execute(string.Format(@"insert T_SAL_WAYBILL_STATISTICS(FWAYBILLID) select" + " @ID where not exists(select FWAYBILLID from T_SAL_WAYBILL_STATISTICS where FWAYBILLID=@ID)"), new { ID = FID }, null);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
		/// 统计查询
		/// </summary>
		/// <param name="WaybillIds">收货单id</param>
		public static void BatchInsertWayBillStatistics(List<long> WaybillIds)
        {
            try
            {
                using (SqlConnection oDapper = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (oDapper.State == ConnectionState.Closed)
                        oDapper.Open();
                    string sql = "";
                    // Builds one batch holding an insert-if-missing statement for each id. A
                    // duplicate id in the list is skipped because its earlier statement has
                    // already added the row.
                    foreach (long item in WaybillIds)
                    {
                        sql += string.Format(@"insert T_SAL_WAYBILL_STATISTICS(FWAYBILLID) select {0} 
                                    where not exists(select FWAYBILLID from T_SAL_WAYBILL_STATISTICS where FWAYBILLID = {0});", item);
                    }
                    // An empty list leaves the batch empty, and then no database call is made.
                    if (!string.IsNullOrWhiteSpace(sql))
                        oDapper.Execute(sql, null, null);
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }
        #endregion

        #region 检查收货单基本信息重复值
        /// <summary>
        /// 检查收货单基本信息重复值
        /// </summary>
        /// <param name="wayBillModel">收货单信息</param>
        /// <param name="userSession">UserSession</param>
        /// <returns></returns>
        private static WayBillModel CheckedWaybill(WayBillModel wayBillModel, UserSession userSession)
        {
            // Number is trimmed before the repeat check, so surrounding spaces do not count as a
            // different number.
            wayBillModel.Number = wayBillModel.Number.Trim();
            // The quantity must be present and positive.
            if (wayBillModel.QTY == null || wayBillModel.QTY <= 0)
            {
                throw new Exception("请输入件数");
            }
            if (wayBillModel.PortId == null || wayBillModel.PortId <= 0)
            {
                throw new Exception("请选择目的地");
            }
            // The session must carry exactly one positive numeric warehouse id: "3,5" is rejected
            // as multi-warehouse, "3" sets StockId to 3, and "0", non-numeric text, an empty value
            // or a null session are rejected as unassigned.
            if (userSession != null && !string.IsNullOrWhiteSpace(userSession.Stock))
            {
                List<string> stock = userSession.Stock.Split(',').ToList();
                if (stock != null && stock.Count > 1)
                {
                    throw new Exception("有多仓库权限的员工不可创建收货单！");
                }
                else
                {
                    int value = 0;
                    if (!int.TryParse(userSession.Stock, out value) || Convert.ToInt32(userSession.Stock) <= 0)
                    {
                        throw new Exception("登录的员工未分配仓库权限！");
                    }
                    else
                        wayBillModel.StockId = Convert.ToInt32(stock[0]);
                }
            }
            else
            {
                throw new Exception("登录的员工未分配仓库权限！");
            }
            // The repeat check runs last, after StockId is set, and any exception it throws
            // reaches the caller unchanged.
            CheckedWaybillRepeatValue(wayBillModel, userSession);
            return wayBillModel;
        }
        #endregion
    }
}
