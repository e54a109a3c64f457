/*
 * Builds and runs the SQL that creates, numbers and modifies receipt waybills and their fee rows,
 * using Dapper over SqlConnection. AddWayBillByOperator loads shipping marks with their customers
 * and matches the waybill's mark to fill in customer and saler. It then inserts the waybill and an
 * operation log in one transaction, and after the commit records statistics and a track entry.
 * ModifyWayBill compares the caller's modify date with the stored one and checks company access.
 * It fills unset ids from the stored row, updates the row, recomputes totals, replaces image rows
 * and commits before refreshing statistics. AddWaybillFee joins a transaction the caller passes
 * in, while AddWaybillFee_T and QueryWaybillInfo open their own connections.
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
    /// 收货单处理方类
    /// </summary>
    public partial class WayBillDALHelper
    {
        /// <summary>
        /// 录单检查客户是否设置线上客户
        /// </summary>
        /// <param name="Marks"></param>
        /// <returns></returns>
        public static long CheckCustomerByMarks(string Marks)
        {
            // 0 is returned both when nothing matches and when the query throws, because the catch
            // block below leaves this value unchanged.
            long OnlineCustomer = 0;
            try
            {
                using (SqlConnection oDapper = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // The inner select matches the argument against either the mark number or the
                    // customer number, and DISTINCT collapses repeated rows of one customer. If
                    // the argument matches marks of two different customers, the scalar subquery
                    // yields several values and SQL Server raises an error, which lands in the
                    // catch and gives 0.
                    string sqlCustomer = string.Format(@"select FONLINECUSTOMER  from T_BD_CUSTOMER where FID=
                                                (select distinct CustomerId from V_BD_ShippingMarks where (Number=@Marks or CustomerNumber=@Marks)) ;");
                    // QueryFirstOrDefault<long> gives the default 0 when no customer row comes
                    // back; the single @Marks parameter fills both places in the SQL.
                    OnlineCustomer = oDapper.QueryFirstOrDefault<long>(sqlCustomer, new { Marks = Marks });
                }
            }
            catch (Exception ex)
            {

            }
            return OnlineCustomer;
            
        }
        /// <summary>
        /// 更新收货单编码语句
        /// </summary>
        /// <param name="userSession"></param>
        /// <returns></returns>
        public static string UpdateWaybillNumberSql(long Id, UserSession userSession)
        {
            string sqlUpdate = "";
            // The number starts as the id's decimal text, e.g. Id 10452 gives '10452'.
            string waybillNumber = Id.ToString();
            // Only these two exact LoginCompany strings get the YC prefix, so id 10452 becomes
            // 'YC10452'; any other company keeps the plain id.
            if (userSession.LoginCompany == "星河" || userSession.LoginCompany == "海川")
            {
                waybillNumber = "YC" + waybillNumber;
            }
            // The statement is only returned as text for the caller to execute, and nothing is
            // sent to the database here. Both values come from the long id, so the literal holds
            // only digits and possibly the prefix.
            sqlUpdate = $"Update T_SAL_WAYBILL set FNUMBER='{waybillNumber}'  where FID={Id} ;";
            return sqlUpdate;
        }

        /// <summary>
        /// 添加收货费用数据
        /// </summary>
        /// <param name="wayBillModel"></param>
        /// <param name="oDbTransaction"></param>
        /// <param name="oDapper"></param>
        /// <param name="userSession"></param>
        /// <returns></returns>
        public static bool AddWaybillFee(WayBillModel wayBillModel, IDbTransaction oDbTransaction, SqlConnection oDapper, UserSession userSession = null)
        {
            // Stays false when the insert affects no rows or when anything throws, since the catch
            // discards the exception.
            bool isSeccess = false;
            try
            {
                // One fee row is prepared for the waybill, and the single-element list is passed
                // to Execute, which runs the insert once per element.
                List<WayBillFeeDetailsModel> wayBillFeeDetailsModels = new List<WayBillFeeDetailsModel>();
                WayBillFeeDetailsModel wayBillFeeDetailsModel = new WayBillFeeDetailsModel();
                wayBillFeeDetailsModel.ActualPayment = decimal.Zero;
                wayBillFeeDetailsModel.TotalAmount = decimal.Zero;
                wayBillFeeDetailsModel.Coupon = decimal.Zero;
                // New fee rows start in the updatedFreight payment status with actual payment,
                // total and coupon all zero.
                wayBillFeeDetailsModel.PaymentStatus = PaymentStatus.updatedFreight;
                wayBillFeeDetailsModel.CreaterId = wayBillModel.CreaterId;
                // CreateDate is stored as DateTime.Now text in the current culture's format.
                wayBillFeeDetailsModel.CreateDate = DateTime.Now.ToString();
                // A waybill without a customer is given customer id 0 rather than null.
                wayBillFeeDetailsModel.CustomerId = (wayBillModel.CustomerId.HasValue ? wayBillModel.CustomerId : 0);
                wayBillFeeDetailsModel.CompanyId = wayBillModel.CompanyId;
                wayBillFeeDetailsModel.WayBillId = wayBillModel.Id;
                var companyInfo = CommonCache.GetCompanyInfo(wayBillModel.CompanyId.ToString());
                wayBillFeeDetailsModel.CustomerType = CustomerType.customer;
                wayBillFeeDetailsModels.Add(wayBillFeeDetailsModel);
                // The trailing SELECT SCOPE_IDENTITY() result is not read, because Execute returns
                // only the affected row count.
                string sql = string.Format(@"insert T_SAL_WAYBILL_FEE (FWAYBILLID,FCUSTOMERID,FCOMPANYID,FPAYMENTSTATUS,FCREATERID,FCREATEDATE,FCUSTOMERTYPE,FActualPayment,FTotalAmount,FCoupon)
                                                                values (@WayBillId,@CustomerId,@CompanyId,@PaymentStatus,@CreaterId,@CreateDate,@CustomerType,@ActualPayment,@TotalAmount,@Coupon);SELECT SCOPE_IDENTITY();");

                // Runs on the caller's connection and transaction, so the fee row is committed or
                // rolled back together with the caller's work. The connection must already be open
                // and the transaction already begun.
                int rows = oDapper.Execute(sql, wayBillFeeDetailsModels, transaction: oDbTransaction);
                isSeccess = rows > 0;
            }
            catch (Exception ex)
            {
            }
            return isSeccess;
        }
        /// <summary>
        /// 旧代码，回退
        /// </summary>
        /// <param name="wayBillModels"></param>
        /// <returns></returns>
        public static bool AddWaybillFee_T(List<V_WayBillModel> wayBillModels)
        {
            bool isSeccess = false;
            try
            {
                // Fee rows are built only for waybills whose company has CompanyType '代理'; other
                // company types add nothing to this list.
                List<WayBillFeeDetailsModel> wayBillFeeDetailsModels = new List<WayBillFeeDetailsModel>();
                foreach (V_WayBillModel wayBillModel in wayBillModels)
                {
                    WayBillFeeDetailsModel wayBillFeeDetailsModel = new WayBillFeeDetailsModel();

                    // Company info is looked up from CommonCache once per waybill.
                    var companyInfo = CommonCache.GetCompanyInfo(wayBillModel.CompanyId.ToString());
                    if (companyInfo.CompanyType == "代理")
                    {
                        WayBillFeeDetailsModel wayBillFeeDetailsModelc = new WayBillFeeDetailsModel();
                        // The payment status is copied as QueryWaybillInfo read it, which is null
                        // for a waybill that has no fee row yet.
                        wayBillFeeDetailsModelc.PaymentStatus = wayBillModel.PaymentStatus;
                        wayBillFeeDetailsModelc.CreaterId = 0;
                        wayBillFeeDetailsModelc.CreateDate = DateTime.Now.ToString(); ;
                        wayBillFeeDetailsModelc.WayBillId = wayBillModel.Id;
                        // The fee is charged to a customer id derived from the company id, e.g.
                        // CompanyId 25 gives customer 1000025, and it is booked under the head
                        // company taken from CommonCache.
                        wayBillFeeDetailsModelc.CustomerId = 1000000 + wayBillModel.CompanyId;
                        wayBillFeeDetailsModelc.CompanyId = CommonCache.GetHeadCompanyId();
                        wayBillFeeDetailsModelc.CustomerType = CustomerType.customer;
                        wayBillFeeDetailsModels.Add(wayBillFeeDetailsModelc);
                    }
                }
                // Uses its own connection and no transaction, so each row is inserted
                // independently, and rows inserted before a failing one stay in the table.
                using (SqlConnection oDapper = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    string sql = string.Format(@"insert T_SAL_WAYBILL_FEE (FWAYBILLID,FCUSTOMERID,FCOMPANYID,FPAYMENTSTATUS,FCREATERID,FCREATEDATE,FCUSTOMERTYPE)
                                                                values (@WayBillId,@CustomerId,@CompanyId,@PaymentStatus,@CreaterId,@CreateDate,@CustomerType);SELECT SCOPE_IDENTITY();");

                    // With an empty list Dapper executes nothing and returns 0, so the result is
                    // false when no waybill belongs to such a company.
                    int rows = oDapper.Execute(sql, wayBillFeeDetailsModels, transaction: null);
                    isSeccess = rows > 0;
                }
            }
            catch (Exception ex)
            {
            }
            return isSeccess;
        }
        /// <summary>
        /// 查询需要生成费用的信息
        /// </summary>
        /// <returns></returns>
        public static List<V_WayBillModel> QueryWaybillInfo()
        {
            List<V_WayBillModel> wayBillInfos = new List<V_WayBillModel>();
            // There is no try block here, so query errors propagate to the caller.
            using (SqlConnection oDapper = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
            {
                // The left join keeps every waybill, giving one row per fee row it has, or one row
                // with a null PaymentStatus when it has none; a waybill with two fee rows
                // therefore appears twice.
                string sql = string.Format(@"select FID Id,FCUSTOMERID CustomerId,FCOMPANYID CompanyId,b.FPAYMENTSTATUS PaymentStatus,
                                                        FCREATERID CreaterId from T_SAL_WAYBILL a left join (select FPAYMENTSTATUS,FWAYBILLID from T_SAL_WAYBILL_FEE) b on b.FWAYBILLID=a.FId;");
                wayBillInfos = oDapper.Query<V_WayBillModel>(sql).ToList();
            }
            return wayBillInfos;
        }
        /// <summary>
        /// 录单新收获单
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="wayBillModel"></param>
        /// <returns></returns>
        public static long AddWayBillByOperator(UserSession userSession, WayBillModel wayBillModel)
        {
            // Every path that reaches the return has assigned this from the insert, because
            // failures are rethrown; 0 comes back when the insert yields no identity.
            int waybillId = -1;
            IDbTransaction oDbTransaction = null;
            List<MarkAddressCustomer> customers = new List<MarkAddressCustomer>();
            try
            {
                using (SqlConnection oDapperGetCustomer = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // All shipping marks with their customers are loaded up front on a separate
                    // connection, outside the transaction. SNumber can hold several mark numbers
                    // separated by commas.
                    string SQLQuery = $@"select bc.FId as CustomerId,FSALEERID as SaleerId,FCOMPANY Company,bs.FNUMBER as SNumber, bc.FNUMBER as CSNumber 
                                    from T_BD_SHIPPINGMARKS bs left join  T_BD_CUSTOMER bc on bc.FID=bs.FCUSTOMERID;";
                    customers = oDapperGetCustomer.Query<MarkAddressCustomer>(SQLQuery).ToList();
                }
                using (SqlConnection oDapper = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // The connection is opened explicitly because BeginTransaction needs an open
                    // connection.
                    if (oDapper.State == ConnectionState.Closed) oDapper.Open();
                    oDbTransaction = oDapper.BeginTransaction();
                    string sqlAdd = "";
                    wayBillModel.StorageDate = DateTime.Now.ToString();
                    wayBillModel.Status = WayBillStatus.Instock; //默认录单即为入库
                    // CheckedWaybill's return value replaces the local reference, so the mark
                    // matching and the insert below use the model it returns.
                    wayBillModel = CheckedWaybill(wayBillModel, userSession);//检查客户编码和唛头是否正确
                    //匹配客户业务员
                    if (customers.Count>0)
                    {
                        // Keeps the marks whose comma-separated SNumber contains the waybill's
                        // Marks exactly, e.g. SNumber 'A1,B2' matches Marks 'B2' but not 'b2' or '
                        // B2'.
                        customers = customers.Where(p =>p.SNumber.Split(',').Any(pi=>pi==wayBillModel.Marks)).ToList();
                        if (customers!=null && customers.Count>0)
                        {
                            // The first match wins when several customers share a mark. When
                            // nothing matches, CustomerId and SalerId keep the values the model
                            // already had.
                            wayBillModel.CustomerId = customers[0].CustomerId;
                            wayBillModel.SalerId = customers[0].SaleerId;
                        }
                    }
                    // GetSearchFormate builds the column list and value list from the model, and a
                    // null result stops the insert by throwing before anything is written.
                    SearchFormateModel searchFormateModel = CommonFunctionHelper.GetSearchFormate<WayBillModel>(wayBillModel);
                    if (searchFormateModel == null) throw new Exception("插入内容不能为空！");
                    sqlAdd = string.Format(@"insert T_SAL_WAYBILL {0}
                                                                 values {1};SELECT SCOPE_IDENTITY();", searchFormateModel.InsertField, searchFormateModel.InsertValue);
                    // SCOPE_IDENTITY returns the new FID inside the same transaction, and the
                    // model itself supplies the parameters named in InsertValue.
                    waybillId = oDapper.QueryFirstOrDefault<int>(sqlAdd, wayBillModel, transaction: oDbTransaction);
                    // The log row uses the same connection and transaction, so it is committed
                    // together with the waybill.
                    CommonDALHelper.WriteOperateLog(
                        new OperationLogModel
                        {
                            UserId = wayBillModel.CreaterId,
                            BillId = waybillId,
                            TableName = DBTableName.WAYBILL,
                            OperateDate = DateTime.Now.ToString(),
                            OperateType = OperationLogType.Create,
                            Contents = $"操作收货新增收货单{ waybillId}",
                            JsonData = ""
                        },
                         oDapper, oDbTransaction);
                    logger.Info($"操作录单新增收货单参数{JsonConvert.SerializeObject(wayBillModel)}");
                    // When the id is not positive, the transaction is not committed, and disposing
                    // the connection at the end of the using block rolls it back.
                    if (waybillId > 0)
                    {
                        oDbTransaction.Commit();
                        // Statistics and the track entry run after Commit and outside the
                        // transaction. An exception from them is rethrown to the caller even
                        // though the waybill is already saved.
                        InsertWayBillStatistics(Convert.ToInt64(waybillId));
                        // Status was set to Instock above, so this branch runs unless
                        // CheckedWaybill changed it.
                        if (wayBillModel.Status== WayBillStatus.Instock)
                        {
                            SupportInfoModel supportMsg=new SupportInfoModel();
                             // The support info numbered 'YSH' comes from CommonCache, and no
                             // track entry is added when it is absent.
                             supportMsg = CommonCache.GetSupportInfoBySupportInfoNumber("YSH");
                            if (supportMsg != null)
                            {
                                SupportTrackModel supportTrackModel = new SupportTrackModel();
                                supportTrackModel.WayBillId = waybillId;
                                supportTrackModel.TrackId = supportMsg.Id;
                                supportTrackModel.Token = wayBillModel.Token;
                                supportTrackModel.CreateDate = DateTime.Now.ToString();
                                TrackDALHelper.AddWayBillTrack(supportTrackModel, null);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Every exception is rethrown to the caller.
                throw ex;
            }
            return waybillId;
        }

        /// <summary>
        /// 修改收货单信息
        /// </summary>
        /// <param name="wayBillModel"></param>
        /// <param name="oUserSession"></param>
        /// <returns></returns>
        public static bool ModifyWayBill(WayBillModel wayBillModel,UserSession oUserSession=null)
        {
            bool isSuccess = false;
            IDbTransaction oDbTransaction = null;
            bool isOperate = false;
            // The caller's ModifyDate is kept as the version it last read, then replaced by the
            // current time, which the update will store.
            string waybillModifyDate = wayBillModel.ModifyDate;
            wayBillModel.ModifyDate = DateTime.Now.ToString();
            try
            {
                if (!string.IsNullOrWhiteSpace(wayBillModel.Marks))
                {
                    // Marks is normalized before saving, e.g. ' ab12 ' becomes 'AB12'.
                    wayBillModel.Marks = wayBillModel.Marks.Trim().ToUpper();
                }
                
               
                string waybillOldStatus = wayBillModel.Status;
                // Status and PaymentStatus are set to null before GetSearchFormate builds the
                // update fields from the model.
                wayBillModel.Status = null;
                wayBillModel.PaymentStatus = null;
                using (SqlConnection oDapper = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // Reads the stored number, company, stock, channel and stowage mode, plus the
                    // modify date converted with style 20 (yyyy-mm-dd hh:mi:ss). This read runs
                    // before the transaction begins.
                    WayBillModel _wayBillModel = oDapper.QueryFirstOrDefault<WayBillModel>(@"	select FNUMBER Number, Convert(nvarchar,FMODIFYDATE,20) ModifyDate,FCOMPANYID CompanyId  ,FSTOCKID StockId,FShippingChannelId ShippingChannelId,FCargoStowageModeId CargoStowageModeId from T_SAL_WAYBILL  where fid="+ wayBillModel.Id);
                    // If the caller sent a modify date and it differs from the stored one, e.g.
                    // because the row was saved again after the caller read it, the method returns
                    // false without writing. A null date skips this check. The comparison is on
                    // text, so the caller's value must use the same style-20 format.
                    if (waybillModifyDate!=null && waybillModifyDate!= _wayBillModel.ModifyDate)
                    {
                        return false;
                    }

                        // Access is refused when the stored company is positive and not among the
                        // comma-separated ids in AllCompany, e.g. company 7 against '3,7,12'
                        // passes; without a session the check is skipped.
                        if (_wayBillModel.CompanyId>0 
                        && oUserSession!=null && !oUserSession.AllCompany.Split(',').Contains(_wayBillModel.CompanyId.ToString()))
                    {
                        throw new Exception(string.Format("登录的用户没有修改收货单{0}的权限", _wayBillModel.Number));
                    }
                   
                    // A missing saler becomes 0, and the saler update after the totals treats 0 as
                    // unset.
                    wayBillModel.SalerId= wayBillModel.SalerId == null ? 0 : wayBillModel.SalerId;
                    wayBillModel.CustomerId = null;
                    // Non-positive ids count as unset. PortId becomes null, while the four ids
                    // below fall back to the stored row's values, e.g. StockId 0 with a stored 14
                    // becomes 14.
                    if (wayBillModel.PortId != null && wayBillModel.PortId <= 0)
                    {
                        wayBillModel.PortId = null;
                    }
                    if (wayBillModel.CompanyId == null || wayBillModel.CompanyId <= 0)
                    {
                        wayBillModel.CompanyId = _wayBillModel.CompanyId;
                    }
                    if (wayBillModel.StockId == null || wayBillModel.StockId <=0)
                    {
                        wayBillModel.StockId = _wayBillModel.StockId;
                    }
                    if (wayBillModel.ShippingChannelId == null || wayBillModel.ShippingChannelId<=0)
                    {
                        wayBillModel.ShippingChannelId = _wayBillModel.ShippingChannelId;
                    }
                    if (wayBillModel.CargoStowageModeId == null || wayBillModel.CargoStowageModeId <= 0)
                    {
                        wayBillModel.CargoStowageModeId = _wayBillModel.CargoStowageModeId;
                    }
                   // Runs after the ids are filled in and before the transaction starts.
                   CheckedWaybillRepeatValue(wayBillModel, oUserSession);
                    if (oDapper.State == ConnectionState.Closed) oDapper.Open();
                    oDbTransaction = oDapper.BeginTransaction();
                    string sql = string.Empty;
                   
                    // A null result throws after BeginTransaction but before any write, so the
                    // uncommitted transaction is rolled back when the connection is disposed.
                    SearchFormateModel searchFormateModel = CommonFunctionHelper.GetSearchFormate<WayBillModel>(wayBillModel);
                    if (searchFormateModel == null) throw new Exception("修改内容不能为空！");
                    sql = string.Format(@"Update T_SAL_WAYBILL set {0}
                                                                where  {1};", searchFormateModel.UpdateField, searchFormateModel.PKField);
                    // The transaction is passed as Execute's third positional argument.
                    int row = oDapper.Execute(sql, wayBillModel, oDbTransaction);
                    // When no row is updated, the method returns false and nothing is committed.
                    isSuccess = row > 0;
                    if (isSuccess)
                    {
                        CommonDALHelper.WriteOperateLog(
                        new OperationLogModel
                        {
                            UserId = wayBillModel.ModifierId,
                            BillId = wayBillModel.Id,
                            TableName = DBTableName.WAYBILL,
                            OperateDate = DateTime.Now.ToString(),
                            OperateType = OperationLogType.Modify,
                            Contents = $"修改收货单{ wayBillModel.Id}",
                            JsonData = JsonConvert.SerializeObject(wayBillModel)
                        },
                        oDapper, oDbTransaction);
                        //更新件数和重量 在所有的V单链接收单的时候更新
                        if (wayBillModel.VolumeCollection != null && wayBillModel.VolumeCollection.Count() > 0)
                        {
                            // Sums quantity, weight, volume and amount over every T_SAL_WAYBILL_V
                            // row of this waybill, with ISNULL turning null values and an empty
                            // set into 0. This runs only when the model carries a volume
                            // collection.
                            oDapper.Execute(@"update t1 set FQTY=ISNULL((select sum(isnull(FQTY,0)) from T_SAL_WAYBILL_V e where e.FWAYBILLID=t1.FID),0)
                                                        ,FWEIGHT=ISNULL((select SUM(isnull(e.FWEIGHT,0)) from T_SAL_WAYBILL_V e where e.FWAYBILLID=t1.FID),0)
                                                        ,FVOLUME=ISNULL((select SUM(isnull(e.FVOLUME,0)) from T_SAL_WAYBILL_V e where e.FWAYBILLID=t1.FID),0)
                                                        ,FAMOUNT=ISNULL((select SUM(isnull(e.FAMOUNT,0)) from T_SAL_WAYBILL_V e where e.FWAYBILLID=t1.FID),0)
                                                        from T_SAL_WAYBILL t1
                                                        where t1.FID=@Id", new { Id = wayBillModel.Id }, transaction: oDbTransaction);
                        }
                        //更新客户业务员
                        oDapper.Execute(@"update t1 set FSALERID=(select isnull(FSALEERID,0) as FSALERID from T_BD_CUSTOMER t2 
                                        where FID= t1.FCUSTOMERID and isnull(FSALEERID,0)>0 )  from T_SAL_WAYBILL t1 
                                            where isnull(FSALERID,0)<1 and isnull(FCUSTOMERID,0)>0 and t1.FID=@Id
                                                         ",new { Id = wayBillModel.Id }, transaction: oDbTransaction);
                        //这里是修改收货单详情的图片，修改备注的图片不在此处理无此客户端请求
                        if (wayBillModel.FormNO == "WAYBILLDETAIL")
                        {
                            // Existing waybill images are deleted only for the detail form, so a
                            // request from any other form appends the new images to the stored
                            // ones.
                            sql = string.Format(@"delete T_BD_FILE where FTABLEDATAID=@Id and FFORTABLE='T_SAL_WAYBILL' and FTYPE='WAYBILL'");
                            oDapper.Execute(sql, new { Id = wayBillModel.Id }, oDbTransaction);
                        }
                        //这里是修改签收详情的图片，修改备注的图片不在此处理无此客户端请求
                        if (wayBillModel.FormNO == "ReachWAYBILLDETAIL")
                        {
                            // For the sign-for detail form, the rows deleted are those whose FTYPE
                            // is WayBillStatus.SignFor; the constant is formatted into the SQL
                            // text.
                            sql = string.Format(@"delete T_BD_FILE where FTABLEDATAID=@Id and FFORTABLE='T_SAL_WAYBILL' and FTYPE='{0}'", WayBillStatus.SignFor);
                            oDapper.Execute(sql, new { Id = wayBillModel.Id }, oDbTransaction);
                        }
                        // Images from both collections go into one list, so every image row is
                        // inserted by a single Execute call.
                        List<object> fileListObj = new List<object>();
                        if (wayBillModel.PhotoCollection != null && wayBillModel.PhotoCollection.Count > 0)
                        {
                            // The limit of 50 counts collection entries, not urls, and each
                            // collection is checked on its own. For example, 2 entries with 30
                            // urls each give 60 images and still pass.
                            if (wayBillModel.PhotoCollection.Count > 50)
                            {
                                throw new Exception("图片不可超过50张！");
                            }
                            for (int i = 0; i < wayBillModel.PhotoCollection.Count; i++)
                            {

                                var temp = wayBillModel.PhotoCollection[i].ImageList;
                                if (temp != null && temp.Count > 0)
                                {
                                    foreach (var url in temp)
                                    {
                                        // Each url becomes an anonymous object whose property
                                        // names match the @ parameters of the insert below.
                                        var o = new { TableDataId = wayBillModel.Id, ImageUri = url, ForTable = "T_SAL_WAYBILL", Type = "WAYBILL" };
                                        fileListObj.Add(o);
                                    }
                                }
                            }
                        }
                        //sign
                        if (wayBillModel.SignForCollection != null && wayBillModel.SignForCollection.Count > 0)
                        {
                            if (wayBillModel.SignForCollection.Count > 50)
                            {
                                throw new Exception("图片不可超过50张！");
                            }
                            for (int i = 0; i < wayBillModel.SignForCollection.Count; i++)
                            {
                                var temp = wayBillModel.SignForCollection[i].ImageList;
                                if (temp != null && temp.Count > 0)
                                {
                                    foreach (var url in temp)
                                    {
                                        // Sign-for images are stored with FTYPE equal to
                                        // WayBillStatus.SignFor, the same type that the
                                        // ReachWAYBILLDETAIL branch deletes.
                                        var o = new
                                        {
                                            TableDataId = wayBillModel.Id,
                                            ImageUri = url,
                                            ForTable = "T_SAL_WAYBILL",
                                            Type = WayBillStatus.SignFor
                                        };
                                        fileListObj.Add(o);
                                    }
                                }
                            }
                        }
                        if (fileListObj != null && fileListObj.Count > 0)
                        {
                            sql = string.Format(@"insert T_BD_FILE(FTABLEDATAID,FFORTABLE,FFILEURL,FTYPE) values(@TableDataId,@ForTable,@ImageUri,@Type);");
                            // Dapper runs the insert once per list element inside the transaction.
                            int ints = oDapper.Execute(sql, fileListObj, transaction: oDbTransaction);
                        }
                        // The update, log, totals, saler, deletes and image inserts are all
                        // committed together here.
                        oDbTransaction.Commit();
                     // Statistics are refreshed after the commit and outside the transaction. The
                     // id passes through Convert.ToInt32, so an id above int.MaxValue throws
                     // OverflowException.
                     var waybillIds=new List<long>() { Convert.ToInt32(wayBillModel.Id) };
                        BatchUpdateWayBillStatistics(waybillIds);
                    }
                }
            }
            catch (Exception ex)
            {
                    // Every exception is rethrown, so false comes only from a stale modify date or
                    // from an update that changed no row.
                    throw ex;   
            }
            return isSuccess;
        }
    }
}
