/*
 * Reads and changes the volume records of express bills and parcels in SQL Server through Dapper,
 * and returns the SQL-driven counts for the home page. Each method opens its own SqlConnection
 * from ConfigHelper, and the methods that write run inside one transaction on that connection.
 * Input is checked before the connection opens, and any failure is rethrown to the caller. When an
 * exception leaves the using block before Commit, disposing the connection rolls the transaction
 * back, so the delete, the insert or the update is not kept.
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
    /// 快递相关Dal层
    /// </summary>
    public partial class ExpressDALHelper
    {
        #region ExpressV(快递体积)

        /// <summary>
        ///  单个删除快递体积信息
        /// </summary>
        /// <returns></returns>
        public static bool DeleteExpressVolume(UserSession userSession, ExpressVModel expressVModel)
        {
            bool boo = false;
            IDbTransaction transaction = null;
            try
            {
                // Both Id (the volume row) and ExpressId (the parent express bill) must be
                // positive, because the delete below matches on both columns.
                if (expressVModel == null || expressVModel.Id == null || expressVModel.Id < 1 || expressVModel.ExpressId == null || expressVModel.ExpressId < 1)
                {
                    throw new Exception("传入的参数不对，快递Id不允许为空！");
                }
                if (String.IsNullOrWhiteSpace(expressVModel.ExpressNO))
                {
                    throw new Exception("传入的参数不对，快递单号不允许为空！");
                }

                string sql = "";
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (conn.State == ConnectionState.Closed) conn.Open();
                    transaction = conn.BeginTransaction();
                    sql = string.Format(@"select t1.FID,isnull(FISORDER,'') IsOrder,FExpressNO from T_SAL_DELIVERYEXPRESS t1 
                                                where t1.FID = @ExpressId and FExpressNO =@ExpressNO ");
                    // The parent express bill is read inside the transaction. No row with this FID
                    // and FExpressNO gives a null result, so expressNo is null and the next check
                    // throws.
                    var loginfo = conn.QueryFirstOrDefault(sql, new { ExpressId = expressVModel.ExpressId, ExpressNO = expressVModel.ExpressNO }, transaction);
                    string expressNo = loginfo?.FExpressNO;
                    string IsOrder = loginfo?.IsOrder;
                    if (string.IsNullOrWhiteSpace(expressNo))
                    {
                        throw new Exception("快递单号不存在。");
                    }
                    if (!string.IsNullOrWhiteSpace(IsOrder))
                    {
                        // An express bill marked 已下单 is blocked only when the session's
                        // LoginCompany is KEC. Any other company, or any other FISORDER value,
                        // lets the delete go on.
                        if (string.Equals(IsOrder, "已下单") && userSession.LoginCompany == "KEC")
                        {
                            throw new Exception("已下单快递单号不能直接删除。");
                        }

                    }
                    // Only the one volume row that also belongs to the given ExpressId is removed.
                    // The affected-row count is not checked, so zero deleted rows still returns
                    // true.
                    sql = string.Format(@"delete T_SAL_DELIVERYEXPRESS_V  where FID = @Id and FExpressId=@ExpressId;");
                    int num = conn.Execute(sql, new { Id = expressVModel.Id, ExpressId = expressVModel.ExpressId, ExpressNO = expressVModel.ExpressNO }, transaction);
                    //写入操作日志
                    CommonDALHelper.WriteOperateLog(new OperationLogModel()
                    {
                        UserId = userSession.UserId,
                        BillId = expressVModel.ExpressId,
                        TableName = DBTableName.DeliveryExpress,
                        OperateDate = DateTime.Now.ToString(),
                        OperateType = "删除快递体积",
                        Contents = string.Format("快递{0}已删除", expressVModel.ExpressNO),
                        JsonData = Newtonsoft.Json.JsonConvert.SerializeObject(expressVModel),
                        Remarks = "删除快递体积"
                    }, conn, transaction);
                    // The log row is written before Commit and on the same connection and
                    // transaction, so it is committed together with the delete.
                    transaction.Commit();
                    //更新总和体积与计泡总重
                    UpdateExpressVolumeStatistics(Convert.ToInt64(expressVModel.ExpressId));
                    // The statistics update runs after Commit and outside the transaction. If it
                    // throws, the deletion stays in place, but the caller gets the exception
                    // instead of true.
                    boo = true;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return boo;
        }
        #endregion
        #region 包裹体积

        /// <summary>
        /// 添加包裹体积
        /// </summary>
        public static bool AddParcelVolume(UserSession userSession, ParcelVModel parcelVModel)
        {
            bool boo = false;
            IDbTransaction transaction = null;
            try
            {
                if (parcelVModel == null)
                {
                    throw new Exception($"传入的参数不可为空 ");
                }
                if (userSession == null || userSession.UserId <= 0)
                {
                    throw new Exception($"请先登录 ");
                }
                if (string.IsNullOrWhiteSpace(parcelVModel.ParcelNO))
                {
                    throw new Exception($"请输入包裹单号 ");
                }
                // A null or non-positive length, width or height is rejected here, so the division
                // and multiplication below never work with a missing dimension.
                if (parcelVModel.Length == null || parcelVModel.Width == null || parcelVModel.Height == null
                   || parcelVModel.Length <= 0 || parcelVModel.Width <= 0 || parcelVModel.Height <= 0)
                {
                    throw new Exception($"长宽高不可为空 ");
                }
                var _length = parcelVModel.Length.Value;
                var _width = parcelVModel.Width.Value;
                var _height = parcelVModel.Height.Value;
                // A missing or non-positive quantity is stored as 1, so the volume counts at least
                // one piece.
                if (parcelVModel.QTY == null || parcelVModel.QTY <= 0) parcelVModel.QTY = 1;
                parcelVModel.CreaterId = userSession.UserId;
                parcelVModel.StaffId = userSession.UserId;
                // Each dimension is divided by 100, the results are multiplied, and then
                // multiplied by the quantity. For example, 200, 100 and 300 with QTY 2 give 2 × 1
                // × 3 × 2 = 12. The next line rounds the result to three decimal places.
                parcelVModel.Volume = (_length / 100) * (_width / 100) * (_height / 100) * parcelVModel.QTY;
                parcelVModel.Volume = Math.Round(parcelVModel.Volume.Value, 3);
                // The helper builds InsertField and InsertValue from the model. They are placed
                // into the INSERT text, and Dapper binds parcelVModel's own properties as the
                // parameter values.
                SearchFormateModel searchModel = CommonFunctionHelper.GetSearchFormate(parcelVModel);
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (conn.State == ConnectionState.Closed) conn.Open();
                    transaction = conn.BeginTransaction();
                    string sql = string.Format(@"insert T_SAL_PARCEL_V {0}
                                                                values {1};", searchModel.InsertField, searchModel.InsertValue);
                    int id = conn.Execute(sql, parcelVModel, transaction);
                    transaction.Commit();
                    boo = true;
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
            return boo;
        }
        /// <summary>
        /// 修改包裹
        /// </summary>
        public static bool ModifyParcelVolume(UserSession userSession, ParcelVModel parcelVModel)
        {
            bool boo = false;
            IDbTransaction transaction = null;
            try
            {
                if (parcelVModel == null)
                {
                    throw new Exception($"传入的参数不可为空 ");
                }
                // Each IdCollection entry goes through Convert.ToInt64, and ids of zero or less
                // are dropped. An entry that cannot be converted throws before any database work
                // starts.
                List<long> idList = parcelVModel.IdCollection.Select(i => Convert.ToInt64(i)).Where(x => x > 0).ToList();//待修改的ids
                if (idList.Count <= 0)
                {
                    throw new Exception("传入的参数不对，包裹ID不允许为空！");
                }
                if (userSession == null || userSession.UserId <= 0)
                {
                    throw new Exception($"请先登录 ");
                }

                parcelVModel.ModifierId = userSession.UserId;
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (conn.State == ConnectionState.Closed) conn.Open();
                    transaction = conn.BeginTransaction();
                    string sql = $@"";
                    sql = $"select FID as Id from T_SAL_PARCEL_V  where FId in @Ids ";
                    // Every requested id must still exist. Any id missing from the SELECT result
                    // aborts the whole update, so a partial update is never committed.
                    var dbIdList = conn.Query<long>(sql, new { Ids = idList }, transaction, true).ToList();
                    var notInDbIdList = idList.Except(dbIdList).ToList();
                    if (notInDbIdList != null && notInDbIdList.Count > 0)
                    {
                        throw new Exception($"传入的包裹Id有已经删除的，请检查");
                    }
                    // Only one column is changed per call, and Remarks wins over Tag. If both are
                    // blank, sql still holds the SELECT above, Execute reports no updated rows,
                    // and the method throws 修改失败.
                    if (!string.IsNullOrWhiteSpace(parcelVModel.Remarks))
                    {
                        sql = $"update T_SAL_PARCEL_V set FREMARKS=@Remarks where FID in @Ids";
                    }
                    else if (!string.IsNullOrWhiteSpace(parcelVModel.Tag))
                    {
                        sql = $"update T_SAL_PARCEL_V set FTAG=@Tag where FID in @Ids";
                    }
                    int rows = conn.Execute(sql, new { Ids = idList, Remarks = parcelVModel.Remarks, Tag = parcelVModel.Tag }, transaction);
                    // Commit happens only when at least one row changed. Otherwise the exception
                    // leaves the transaction uncommitted, so it is rolled back when the connection
                    // is disposed.
                    if (rows > 0)
                    {
                        transaction.Commit();
                        boo = true;
                    }
                    else
                    {
                        throw new Exception($"修改失败");
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return boo;
        }
        /// <summary>
        /// 删除包裹
        /// </summary>
        public static bool DeleteParcelVolume(UserSession userSession, ParcelVModel parcelVModel)
        {
            bool boo = false;
            IDbTransaction transaction = null;
            try
            {
                //准备处理数据
                List<int> idList = parcelVModel.IdCollection.Select(i => Convert.ToInt32(i)).Where(x => x > 0).ToList();//待删除的ids
                // Ids are converted to Int32 here, not Int64 as in the modify path, and
                // non-positive ids are dropped. An empty result stops the call before a connection
                // opens.
                if (idList.Count <= 0)
                {
                    throw new Exception("传入的参数不对，包裹ID不允许为空！");
                }

                string sql = "";
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (conn.State == ConnectionState.Closed) conn.Open();
                    transaction = conn.BeginTransaction();
                    // A row is deleted only if its FstaffId equals the current user. Ids owned by
                    // other staff are skipped without error, and num is not checked, so the method
                    // still returns true.
                    sql = string.Format(@"delete T_SAL_PARCEL_V  where FID in  @Ids  and FstaffId=@StaffId ;");
                    int num = conn.Execute(sql, new { Ids = idList, StaffId = userSession.UserId }, transaction);
                    //写入操作日志
                    CommonDALHelper.WriteOperateLog(new OperationLogModel()
                    {
                        UserId = userSession.UserId,
                        BillId = parcelVModel.Id,
                        TableName = DBTableName.DeliveryExpress,
                        OperateDate = DateTime.Now.ToString(),
                        OperateType = "删除包裹体积",
                        Contents = string.Format("包裹{0}已删除", parcelVModel.ParcelNO),
                        JsonData = Newtonsoft.Json.JsonConvert.SerializeObject(parcelVModel),
                        Remarks = "删除包裹体积"
                    }, conn, transaction);
                    transaction.Commit();
                    boo = true;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return boo;
        }
        /// <summary>
        /// 根据包裹单号查询包裹信息
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="parcelVModel"></param>
        /// <returns></returns>
        public static List<ParcelVModel> QueryParcelByParcelNO(UserSession userSession, ParcelVModel parcelVModel)
        {
            List<ParcelVModel> list = new List<ParcelVModel>();
            try
            {
                // The WHERE clause starts as 1=1 so that each optional filter can simply append
                // its own AND condition. With no filters set, every row is returned.
                string sqlWhere = " 1=1 ";
                string begDate = null;
                string endDate = null;
                if (parcelVModel.StaffId != null && parcelVModel.StaffId > 0)
                {
                    sqlWhere += string.Format($" and FStaffId=@StaffId");
                }
                if (!string.IsNullOrWhiteSpace(parcelVModel.ParcelNO))
                {
                    sqlWhere += string.Format($" and FParcelNO=@ParcelNO");
                }
                //开始时间分割字符串//
                if (!string.IsNullOrWhiteSpace(parcelVModel.BegEndDate))
                {
                    // BegEndDate must hold a start and an end separated by " - ". Text without
                    // that separator leaves only one element, and reading strTime[1] throws.
                    string[] strTime = parcelVModel.BegEndDate.Split(new string[] { " - " }, StringSplitOptions.None);
                    begDate = strTime[0];
                    endDate = strTime[1];
                    // The first DATEDIFF keeps rows created on or after the start day, and the
                    // second keeps rows created on or before the end day. Time of day is ignored,
                    // so both end days are included.
                    sqlWhere += $" and DATEDIFF(dd,FCreateDate,@BegDate)<=0 and DATEDIFF(dd,FCreateDate,@EndDate)>=0 ";
                }
                if (!string.IsNullOrWhiteSpace(parcelVModel.Keywords))
                {
                    // Keywords, Remarks and Tag are wrapped in % for LIKE matching by overwriting
                    // the caller's model. The same object then carries the wrapped values
                    // afterwards.
                    parcelVModel.Keywords = string.Format("%{0}%", parcelVModel.Keywords);
                    sqlWhere += string.Format($" and FParcelNO like @Keywords");
                }
                if (!string.IsNullOrWhiteSpace(parcelVModel.Remarks))
                {
                    parcelVModel.Remarks = string.Format("%{0}%", parcelVModel.Remarks);
                    sqlWhere += string.Format($" and FRemarks like @Remarks");
                }
                if (!string.IsNullOrWhiteSpace(parcelVModel.Tag))
                {
                    parcelVModel.Tag = string.Format("%{0}%", parcelVModel.Tag);
                    sqlWhere += string.Format($" and FTag like @Tag");
                }
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    string sqlExpress = $" select FID as Id ,FLENGTH as Length,FWIDTH as Width,FHEIGHT as Height,FParcelNO ParcelNO\r\n\t\t\t\t\t\t\t\t\t\t\t\t\t\t,FVOLUME as Volume,FWEIGHT as Weight,FQTY as QTY,FISFULLVOLUME as IsFullVolume ,FRemarks Remarks,Ftag Tag\r\n                                                        ,Convert(nvarchar,FCREATEDATE,20) as CreateDate,FVOLUMEFACTOR VolumeFactor,FBULKWEIGHT BulkWeight\r\n\t\t\t\t\t\t\t\t\t\t\t\t\t\tfrom T_SAL_PARCEL_V\r\n\t\t\t\t\t\t\t\t\t\t\t\t\t\twhere {sqlWhere} order by FID desc;";
                    // The model's properties supply the @StaffId, @ParcelNO, @Keywords, @Remarks
                    // and @Tag values. BegDate and EndDate are added separately because they come
                    // from the split string, not from a model property.
                    DynamicParameters parameters = new DynamicParameters(parcelVModel);
                    parameters.Add("BegDate", begDate);
                    parameters.Add("EndDate", endDate);
                    // Results are ordered by FID descending, so the newest records come first.
                    list = conn.Query<ParcelVModel>(sqlExpress, parameters).ToList();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return list;
        }
        #endregion
        /// <summary>
        /// Gets SQL text from QueryExpressSpeed and runs that text, with expressModel's properties
        /// as parameters, to fill the home-page count rows.
        /// </summary>
        public static List<HomePageModel> QueryExpressCount(ExpressModel expressModel, UserSession userSession)
        {
            List<HomePageModel> lists = new List<HomePageModel>();
            try
            {
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // Setting platform to "count" comes before the call. The call's first result
                    // then carries, in its platform field, the SQL text that the next line runs.
                    expressModel.platform = "count";
                    int count = 0;
                    // This reads element 0 without a check, so an empty list from
                    // QueryExpressSpeed throws here. The count passed by ref is not used
                    // afterwards.
                    string countsql = QueryExpressSpeed(expressModel, ref count, userSession)[0].platform;
                    lists = conn.Query<HomePageModel>(countsql, expressModel).ToList();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return lists;
        }
    }
}
