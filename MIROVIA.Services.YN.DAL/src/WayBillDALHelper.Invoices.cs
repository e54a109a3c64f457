/*
 * Static data-access routines for waybill declaration (invoice) lines, waybill fee rows, batch
 * reassignment of stowage and shipping channels, a paged waybill report and a customer
 * account-statement export. Each routine opens its own SqlConnection from ConfigHelper's
 * connection string, and most run their Dapper commands inside a transaction that is committed
 * only after every step succeeds. Generic updates take their SET and key clauses from
 * CommonFunctionHelper.GetSearchFormate and bind the model itself as the parameter object. The
 * export builds on QueryWayBillProfit's rows, writes the workbook through ExcelHeper and then
 * passes the exported waybill ids to ExportAccountStatementState.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;
using System.Text;
using MIROVIA.Services.YN.Model;
using Dapper;
using System.Transactions;
using System.Data;
using MIROVIA.Services.YN.Library;

namespace MIROVIA.Services.YN.DAL
{
    public partial class WayBillDALHelper
    {
        /// <summary>
        /// Updates one T_SAL_WAYBILL_D row. The UpdateField and PKField strings from
        /// GetSearchFormate are spliced into the SQL text, and the whole model is passed as the
        /// Dapper parameter object, so any @-names in those clauses resolve to the model's
        /// properties. The affected-row count is not inspected, so true means the commit completed,
        /// not that a row changed.
        /// </summary>
        public static bool ModifyWayBillInvoice(WayBillDeclareModel wayBillDeclareModel)
        {
            bool Del_Yn = false;
            IDbTransaction scope = null;
            try
            {
                // Id is nullable, so both null and non-positive values are rejected here, before
                // any connection is opened.
                if (wayBillDeclareModel == null || wayBillDeclareModel.Id == null || wayBillDeclareModel.Id <= 0)
                    throw new Exception(string.Format("传入的参数不可为空 "));

                SearchFormateModel vSearchFormateModel = CommonFunctionHelper.GetSearchFormate(wayBillDeclareModel);

                using (SqlConnection dbConnection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (dbConnection.State == ConnectionState.Closed)
                        dbConnection.Open();

                    // If the update throws, the transaction is never committed, and the using
                    // block disposes the connection, so the change is not kept.
                    scope = dbConnection.BeginTransaction();

                    string sql = string.Format(@"update T_SAL_WAYBILL_D set {0}
                                                                where {1};", vSearchFormateModel.UpdateField, vSearchFormateModel.PKField);

                    int iResult = dbConnection.Execute(sql, wayBillDeclareModel, scope);

                    scope.Commit();
                    Del_Yn = true;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return Del_Yn;
        }

        /// <summary>
        /// Confirms the parent waybill exists, deletes the single declaration line identified by
        /// both Id and WayBillId, and writes an operation log. The commit comes last, so the delete
        /// is kept only once the log write has returned.
        /// </summary>
        public static bool DeleteWayBillInvoice(UserSession userSession, WayBillDeclareModel wayBillDeclareModel)
        {
            bool Del_Yn = false;
            IDbTransaction scope = null;
            try
            {
                // Both keys must be present and at least 1. An Id of 0 fails here, as does any
                // missing WayBillId.
                if (wayBillDeclareModel == null || wayBillDeclareModel.Id == null || wayBillDeclareModel.Id < 1|| wayBillDeclareModel.WayBillId == null || wayBillDeclareModel.WayBillId < 1)
                    throw new Exception("传入的参数不对，订单Id不允许为空！");
                string sql = "";
                using (SqlConnection dbConnection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (dbConnection.State == ConnectionState.Closed)
                        dbConnection.Open();

                    scope = dbConnection.BeginTransaction();

                    sql = string.Format(@"select t1.FOrdertype from T_SAL_WAYBILL t1 
                                                where t1.FID = @Id  ");

                    //判断收货单是否存在
                    string ordertype = dbConnection.QueryFirstOrDefault<string>(sql, new { Id = wayBillDeclareModel.WayBillId }, scope);
                    // The existence test reads FOrdertype, so a waybill whose order type is null
                    // or blank is rejected in the same way as one that does not exist.
                    if (string.IsNullOrWhiteSpace(ordertype))
                    {
                        throw new Exception("收货单不存在。");
                    }


                    // Requiring both FID and FWAYBILLID means a line Id that belongs to another
                    // waybill deletes nothing, and the method still returns true.
                    sql = string.Format(@"delete T_SAL_WAYBILL_D  where FID = @Id and FWAYBILLID=@WayBillId;");

                    // userSession is dereferenced for the log entry's UserId, so callers must
                    // supply a session. The log call receives the open connection and null as its
                    // last argument.
                    int iResult = dbConnection.Execute(sql, new { Id = wayBillDeclareModel.Id,WayBillId=wayBillDeclareModel.WayBillId}, scope);

                    //写操作日志

                    CommonDALHelper.WriteOperateLog(new OperationLogModel
                    {
                        UserId = userSession.UserId,
                        BillId = wayBillDeclareModel.WayBillId,
                        TableName = DBTableName.WAYBILL,
                        OperateDate = DateTime.Now.ToString(),
                        OperateType = "删除收货单发票",
                        Contents = $"收货单{wayBillDeclareModel.WayBillId}发票信息{wayBillDeclareModel.Id}已删除",
                        JsonData = Newtonsoft.Json.JsonConvert.SerializeObject(wayBillDeclareModel)
                    }, dbConnection, null);
                    scope.Commit();
                    Del_Yn = true;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return Del_Yn;
        }

        /// <summary>
        /// Returns every declaration line for WayBillId, with the currency name from a left join. A
        /// line whose currency id has no T_BD_CURRENCY row still appears, with a null CurrencyName.
        /// An unknown waybill yields an empty list rather than an error.
        /// </summary>
        public static List<WayBillDeclareModel> QueryWayBillInvoice(WayBillDeclareModel wayBillDeclareModel)
        {
            bool Del_Yn = false;
            IDbTransaction scope = null;

            List<WayBillDeclareModel> result = new List<WayBillDeclareModel>();
            try
            {
                if (wayBillDeclareModel == null)
                    throw new Exception(string.Format("传入的参数不可为空 "));
                if (wayBillDeclareModel.WayBillId == null || wayBillDeclareModel.WayBillId <= 0)
                    throw new Exception(string.Format("收货单号不可为空 "));

                using (SqlConnection dbConnection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (dbConnection.State == ConnectionState.Closed)
                        dbConnection.Open();

                    scope = dbConnection.BeginTransaction();

                    string sql = string.Format(@"select a.FID as Id,FDECLARENAME as DeclareName,FQTY as QTY,FPRICE as Price,FAMOUNT as Amount, FCURRENCYID as CurrencyId,
                                            b.FNAME as CurrencyName,FEXCHANGERATE as ExchangeRate,FDECLAREENNAME as DeclareEnName,FOUTQTY as OutQTY
                                            from T_SAL_WAYBILL_D a left join T_BD_CURRENCY b on a.FCURRENCYID=b.FID
                                            where FWAYBILLID=@Id;");
                    // Dapper's buffered flag is true, so all rows are read into memory before the
                    // read-only transaction is committed.
                    result = dbConnection.Query<WayBillDeclareModel>(sql, new
                    {
                        Id = wayBillDeclareModel.WayBillId
                    }, scope, true).ToList();

                    scope.Commit();
                    Del_Yn = true;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return result;
        }

        /// <summary>
        /// Builds the waybill report page and sets iCount to the total row count for the same
        /// filters. Filter fragments are collected with '&amp;' as a separator, then joined with
        /// "and". For example, with InsideNO and CustomerName set, the builder holds "e.FInsideNO
        /// like ... &amp; t2.FName like ... &amp; ". Splitting gives two fragments plus a trailing
        /// " ", the trailing entry is removed, and the join produces "e.FInsideNO like ... and
        /// t2.FName like ...". The spaces around each '&amp;' supply the spaces around "and".
        /// </summary>
        public static List<WayBillReportForm> QueryWayBillReportForm(WayBillReportForm v_WayBillModel, ref int iCount)
        {
            List<WayBillReportForm> result = new List<WayBillReportForm>();

            // Seeding DynamicParameters with the model exposes each of its properties as an @
            // parameter, so @InsideNO, @CustomerName and @Marks bind without explicit Add calls.
            // Only the derived dates are added by hand.
            DynamicParameters parameters = new DynamicParameters(v_WayBillModel);
            StringBuilder swhere = new StringBuilder();
            if(!string.IsNullOrWhiteSpace(v_WayBillModel.InsideNO))
            {
                swhere.Append("e.FInsideNO like '%'+@InsideNO+'%' & ");
            }
            if (!string.IsNullOrWhiteSpace(v_WayBillModel.CustomerName))
            {
                swhere.Append("t2.FName like '%'+@CustomerName+'%' & ");
            }
            if (!string.IsNullOrWhiteSpace(v_WayBillModel.Marks))
            {
                swhere.Append("(t1.FMARKS like '%'+@Marks+'%' or t1.FNUMBER like '%'+@Marks+'%') & ");
            }

            if (!string.IsNullOrWhiteSpace(v_WayBillModel.BegEndDate))
            {
                // BegEndDate must contain " - ". A value "A - B" yields BeginDate "A 00:00:00" and
                // EndDate "B 23:59:59", so the whole end day is included. Without the separator,
                // dates[1] throws IndexOutOfRangeException.
                string[] dates = v_WayBillModel.BegEndDate.Split(new string[] { " - " }, StringSplitOptions.None);
                swhere.Append(" z.FLoadingDate>=@BeginDate and  z.FLoadingDate<=@EndDate &");
                parameters.Add("BeginDate", dates[0] + " 00:00:00");
                parameters.Add("EndDate", dates[1] + " 23:59:59");
            }

            string sqlwhere = "";
            if (swhere.Length > 0)
            {
                List<string> zEnty = swhere.ToString().Split('&').ToList();
                // Every fragment ends with '&', so the last split element is always empty or blank
                // and is dropped.
                zEnty.RemoveAt(zEnty.Count - 1);
                sqlwhere = string.Format(string.Join("and", zEnty), new object[] { });
            }
            else
            {
                // With no filters, the query ends in "where 1=1 and 1=1".
                sqlwhere = "1=1";
            }
            using (SqlConnection dbConnection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
            {
                string sql = "";

                // Freight comes from expenses of type YF and Tax from type SF. OtherTotalCost sums
                // every other type except QGF, and TotalAmount adds those three. PayCharge sums
                // expenses whose payment method is 到付. SgValue sums the declaration lines' amount
                // times exchange rate, with a missing rate counted as 1. CustomerConsumptionTax is
                // 7% of the actual declared value, for example 1000 gives 70. The j and g joins
                // are not grouped, so a waybill with two YF expenses yields two rows.
                sql = $@"select t1.FId as Id, t1.FNUMBER as Number,t2.FName as CustomerName,e.FInsideNO as InsideNO,t1.FMARKS as Marks,
                z.FLOADINGDATE LoadingDate,t1.FQTY as QTY,t1.FVOLUME as Volume,t1.FBILLREMARKS BillRemarks ,t1.FREMARKS as Remarks,
                isnull(j.FAMOUNT,0 )as  Freight,isnull(g.FAMOUNT,0) as Tax ,isnull(i.FAMOUNT,0) as OtherTotalCost,
                isnull(j.FAMOUNT,0)+isnull(i.FAMOUNT,0)+isnull(g.FAMOUNT,0) as  TotalAmount,isnull(h.FAMOUNT,0 )as  PayCharge
                ,k.SgValue,T1.FActualDeclaredValue ActualDeclaredValue,(t1.FActualDeclaredValue*0.07) as CustomerConsumptionTax
                from T_SAL_WAYBILL t1
                left join T_BD_CUSTOMER t2 on t1.FCUSTOMERID=t2.FId
                left join T_SAL_WAYBILL_STATISTICS e on t1.FId=e.FWAYBILLID 
                left join T_SAL_CONTAINER z on e.FCONTAINERID_MAX=z.FID
                left join T_SAL_GROUP t23 on t23.FID=t1.FGROUPID

                left join (select t1.FWAYBILLID,t3.FSYSMBOL,FAMOUNT from T_BD_EXPENSE t1 left join T_BD_SUPPORTINFO t2 on t1.FFEETYPEID=t2.FID 
                left join T_BD_CURRENCY t3 on t1.FCURRENCYID=t3.FID  where t2.FNUMBER='YF') as  j on t1.FId=j.FWAYBILLID

                left join (select t1.FWAYBILLID,t3.FSYSMBOL,FAMOUNT from T_BD_EXPENSE t1 left join T_BD_SUPPORTINFO t2 on t1.FFEETYPEID=t2.FID
                left join T_BD_CURRENCY t3 on t1.FCURRENCYID=t3.FID   where t2.FNUMBER='SF'  ) g on t1.FID=g.FWAYBILLID

                left join (select t1.FWAYBILLID,Max(t3.FSYSMBOL) as FSYSMBOL,sum(FAMOUNT) as FAMOUNT from T_BD_EXPENSE t1 left join T_BD_SUPPORTINFO t2 on t1.FFEETYPEID=t2.FID 
                left join T_BD_CURRENCY t3 on t1.FCURRENCYID=t3.FID   where   FPAYMENTMETHOD='到付'  group by FWAYBILLID ) h on t1.FId=h.FWAYBILLID

                left join (select t1.FWAYBILLID,sum(FAMOUNT) as FAMOUNT from T_BD_EXPENSE t1 left join T_BD_SUPPORTINFO t2 on t1.FFEETYPEID=t2.FID 
                left join T_BD_CURRENCY t3 on t1.FCURRENCYID=t3.FID   where t2.FNUMBER not in('YF','SF','QGF')  group by FWAYBILLID) i on t1.FId=i.FWAYBILLID

                 left join (select sum(FAMOUNT*ISNULL(FEXCHANGERATE,1)) AS SgValue,FWAYBILLID from T_SAL_WAYBILL_d GROUP BY FWAYBILLID) k on k.FWAYBILLID=t1.FId where 1=1 and {sqlwhere} ";

                // The count query reuses everything from the first "from", which is the one before
                // T_SAL_WAYBILL because no selected column contains that lowercase word. It
                // therefore counts joined rows with the same filters, before ORDER BY and paging
                // are appended.
                string SqlTotolCount = string.Format("select count(1) as Id " + sql.Substring(sql.IndexOf("from"))          );
                iCount = (int)dbConnection.QueryFirstOrDefault<int>(SqlTotolCount, parameters);

                // The offset is limit × (page − 1). For example, limit 20 and page 3 give OFFSET
                // 40 and FETCH NEXT 20. Page must be at least 1, because SQL Server rejects a
                // negative OFFSET.
                sql += string.Format("order by t1.FID desc  OFFSET {0} ROWS FETCH NEXT {1} ROWS ONLY ", v_WayBillModel.limit * (v_WayBillModel.page - 1), v_WayBillModel.limit);
                result = dbConnection.Query<WayBillReportForm>(sql, parameters, null, true, null, null).ToList();


            }

            return result;
        }
        /// <summary>
        /// Applies the GetSearchFormate SET clause to every T_SAL_WAYBILL_FEE row of the waybill.
        /// WayBillId is formatted into the SQL as a number, while the SET values bind from the
        /// model. The call is also written to the logger and to the operation log with a fixed
        /// UserId of 8 and the model's Remarks as content, then committed.
        /// </summary>
        public static bool ModifyWayBillFee(WayBillFeeDetailsModel wayBillFeeDetails)
        {
            bool Del_Yn = false;
            IDbTransaction scope = null;
            try
            {
                // Only WayBillId is required. The fields to update come from whatever
                // GetSearchFormate derives from the model.
                if (wayBillFeeDetails == null || wayBillFeeDetails.WayBillId == null || wayBillFeeDetails.WayBillId <= 0)
                    throw new Exception(string.Format("传入的参数不可为空 ,收货单号必须传入值"));

                SearchFormateModel vSearchFormateModel = CommonFunctionHelper.GetSearchFormate(wayBillFeeDetails);

                using (SqlConnection dbConnection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (dbConnection.State == ConnectionState.Closed)
                        dbConnection.Open();

                    scope = dbConnection.BeginTransaction();

                    string sql = string.Format(@"update T_SAL_WAYBILL_FEE set {0}
                                                                where FWAYBILLID={1};", vSearchFormateModel.UpdateField, wayBillFeeDetails.WayBillId);

                    int iResult = dbConnection.Execute(sql, wayBillFeeDetails, scope);
                    logger.Info("微信支付时修改收货单费用，参数："+Newtonsoft.Json.JsonConvert.SerializeObject(wayBillFeeDetails));
                    // 写操作日志
                    CommonDALHelper.WriteOperateLog(new OperationLogModel
                    {
                        UserId = 8,
                        BillId = wayBillFeeDetails.WayBillId,
                        TableName = DBTableName.WAYBILL,
                        OperateDate = DateTime.Now.ToString(),
                        OperateType = OperationLogType.payment,
                        Contents = wayBillFeeDetails.Remarks,
                        JsonData = Newtonsoft.Json.JsonConvert.SerializeObject(wayBillFeeDetails)
                    }, dbConnection, null);

                    scope.Commit();
                    Del_Yn = true;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return Del_Yn;
        }

        /// <summary>
        /// Assigns one loading channel to a batch of waybills. It first checks the user's company
        /// access for each waybill, then loads the channel, rejecting it if missing or forbidden.
        /// Finally a single UPDATE sets the stowage mode, modifier and modify time, plus the
        /// channel's stock and shipping channel when they are set.
        /// </summary>
        public static bool BatchModifyCargoStowageMode(UserSession userSession, WayBillModels wayBillModels)
        {
            bool Del_Yn = false;

            IDbTransaction scope = null;
            try
            {
                //参数验证
                if (wayBillModels == null || wayBillModels.ChannelId == null || wayBillModels.wayBills.Count == 0 || wayBillModels.ChannelId <= 0)
                    throw new Exception(string.Format("传入的参数不对，收货单号和渠道Id必填! "));


                using (SqlConnection dbConnection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (dbConnection.State == ConnectionState.Closed)
                        dbConnection.Open();

                    scope = dbConnection.BeginTransaction();

                    // Dapper expands "in @Ids" into one parameter per list element. The earlier
                    // Count check guarantees the list is not empty.
                    List<long?> lWayBillIds = wayBillModels.wayBills.Select(i => i.Id).ToList();

                    //判断用户是否可修改收货单
                    List<WayBillModel> wayBillModelList = dbConnection.Query<WayBillModel>(
                        " select FNUMBER Number, Convert(nvarchar,FMODIFYDATE,20) ModifyDate,FCOMPANYID CompanyId from T_SAL_WAYBILL "
                        + " where fid in @Ids;", new { Ids = lWayBillIds }, scope).ToList();
                    foreach (WayBillModel wayBillModel in wayBillModelList)
                    {
                        // AllCompany is treated as a comma-separated list of company ids. Waybills
                        // with no company (CompanyId of 0 or less) are not checked. Ids that match
                        // no waybill return no row, so they are neither checked nor updated.
                        if (wayBillModel.CompanyId > 0 && userSession != null && !userSession.AllCompany.Split(',').Contains(wayBillModel.CompanyId.ToString()))
                        {
                            throw new Exception(string.Format("登录的用户没有修改收货单{0}的权限", wayBillModel.Number));
                        }
                    }

                    string sql = "";
                    string updateField = "";

                    sql = string.Format(@"select a.FID as Id,a.FSTOCKID StockId,a.FSHIPPINGCHANNELID ShippingChannelId from T_BD_LOADINGCHANNELS a  where a.FID=@ChannelId and a.FFORBIDSTATUS=0 ;");
                    //判断运输渠道是否存在
                    LoadingChannelsModel loadingChannelsModel = dbConnection.QueryFirstOrDefault<LoadingChannelsModel>(sql, new { ChannelId = wayBillModels.ChannelId }, scope);
                    if (loadingChannelsModel == null)
                    {
                        throw new Exception(string.Format("配载渠道不存在，请检查！"));
                    }
                    // The channel's ids come from the database as numbers and are spliced into the
                    // SET clause. For example, StockId 5 and ShippingChannelId 0 add only
                    // ",FSTOCKID=5 ", so the waybills keep their current shipping channel.
                    if (loadingChannelsModel.StockId > 0)
                        updateField += $",FSTOCKID={loadingChannelsModel.StockId} ";
                    if (loadingChannelsModel.ShippingChannelId > 0)
                        updateField += $",FSHIPPINGCHANNELID={loadingChannelsModel.ShippingChannelId} ";

                    sql = string.Format(@"update T_SAL_WAYBILL set FCARGOSTOWAGEMODEID=@ChannelId,FMODIFIERID=@ModifierId,FMODIFYDATE=GETDATE() {0}
                                                        where FID in @Ids; ", updateField);

                    int iResult = dbConnection.Execute(sql, new { ChannelId = wayBillModels.ChannelId, Ids = lWayBillIds, ModifierId = userSession.UserId }, scope);

                    scope.Commit();

                    Del_Yn = true;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return Del_Yn;
        }

        /// <summary>
        /// Sets FSHIPPINGCHANNELID on every listed waybill after confirming that ChannelId is a
        /// non-forbidden T_BD_SUPPORTINFO row. Only the row's existence matters, so its contents
        /// are read as dynamic and otherwise ignored.
        /// </summary>
        public static bool BatchModifyShippingChannel(UserSession userSession,WayBillModels wayBillModels)
        {
            bool Del_Yn = false;

            IDbTransaction scope = null;
            try
            {
                //参数验证
                if (wayBillModels == null || wayBillModels.ChannelId == null || wayBillModels.wayBills.Count == 0 || wayBillModels.ChannelId <= 0)
                    throw new Exception(string.Format("传入的参数不对，收货单号和渠道Id必填! "));


                using (SqlConnection dbConnection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (dbConnection.State == ConnectionState.Closed)
                        dbConnection.Open();

                    scope = dbConnection.BeginTransaction();
                    string sql = "";
                    sql = string.Format(@"select a.FID as Id from T_BD_SUPPORTINFO a  where a.FID=@ChannelId and a.FFORBIDSTATUS=0 ;");
                    //判断运输方式是否存在
                    dynamic SU_Model =  dbConnection.QueryFirstOrDefault<dynamic>(sql, new { ChannelId = wayBillModels.ChannelId }, scope);
                    if (SU_Model == null)
                    {
                        throw new Exception(string.Format("运输方式不存在，请检查！"));
                    }

                    List<long?> lWayBillIds = wayBillModels.wayBills.Select(i => i.Id).ToList();

                    sql = string.Format(@"update T_SAL_WAYBILL set FSHIPPINGCHANNELID=@ChannelId,FMODIFIERID=@ModifierId,FMODIFYDATE=GETDATE()
                                                        where FID in @Ids; ");

                    // The modifier id comes from userSession, so a session is required even though
                    // it is not otherwise checked.
                    int iResult = dbConnection.Execute(sql, new { ChannelId = wayBillModels.ChannelId, Ids = lWayBillIds , ModifierId = userSession.UserId }, scope);

                    scope.Commit();

                    Del_Yn = true;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return Del_Yn;
        }

        /// <summary>
        /// Exports a customer's account statement to an Excel file and returns only the generated
        /// file name, not its full path. A customer and a date range are both required.
        /// </summary>
        public static string ExportAccountStatement_YH(UserSession userSession,V_WayBillModel v_WayBillModel)
        {
            string defaultFileName = "";

            string condition_date = " 1=1 ";
            try
            {
                if (v_WayBillModel == null || string.IsNullOrWhiteSpace(v_WayBillModel.CustomerId))
                {
                    throw new Exception("导出对账单必须选择一个客户！");
                }

                if (string.IsNullOrWhiteSpace(v_WayBillModel.BegEndDate))
                {
                    throw new Exception("请选择时间范围！");
                }

                AccountStatementModel accountStatementModel= new AccountStatementModel();

                List<V_WayBillModel> v_WayBillModels = new List<V_WayBillModel>();

                string  beginEndDate = "";

                // Always true at this point because of the check above. It turns "A - B" into the
                // display text "A至B ".
                if (!string.IsNullOrWhiteSpace(v_WayBillModel.BegEndDate))
                {
                    string[] dates = v_WayBillModel.BegEndDate.Split(new string[] { " - " }, StringSplitOptions.None);
                    beginEndDate += $"{dates[0]}至{dates[1]} ";
                }
                accountStatementModel.BegEndDate = beginEndDate;
                using (SqlConnection dbConnection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // QueryWayBillProfit runs its own query with the same filters and does not use
                    // this connection.
                    v_WayBillModels = QueryWayBillProfit(userSession, v_WayBillModel);


                    //获取收货单位
                    string sql = string.Format(@"select CompanyName from V_BD_PeersInfo where CustomerId=@CustomerId");
                    // The company name is looked up before the empty-result check, and a customer
                    // with no V_BD_PeersInfo row leaves CompanyName null.
                    string compayName = dbConnection.QueryFirstOrDefault<string>(sql, new { CustomerId = v_WayBillModel.CustomerId });
                    accountStatementModel.CompanyName = compayName;

                    if (v_WayBillModels.Count <= 0)
                    {
                        throw new Exception("没有查相关对账单！");
                    }

                    var configValuePath = ConfigHelper.GetConfigValue(ConfigKey.ExportFilePath);
                    var serverPath = $"{configValuePath}\\{ExportFilePath.ExportPath}";
                    var templatePath = $"{configValuePath}\\{ExportFilePath.AccountStatementTemplate}";

                    // Clears the export directory through FileHelper before the new file is
                    // written there.
                    FileHelper.DeleteSpecialDirectoryData(serverPath,5);

                    //去除非法字符；收货单商客户带斜杠会导致报错
                    string customerName = ExcelHeper.RemoveSpecialCharacter(v_WayBillModels[0].CustomerName);

                    //修复客户带”-“时截取出错的问题
                    if (customerName.LastOrDefault() != '-')
                    {
                        // Ensures the sanitized name ends with exactly one '-' before the
                        // timestamp. For example, "Foo" becomes "Foo-" followed by yyyyMMddHHmmss
                        // and ".xlsx", and "Foo-" is left unchanged.
                        customerName += "-";
                    }

                    // The name is taken from the first row only, on the basis that every row
                    // belongs to the requested customer.
                    defaultFileName = customerName + $"{DateTime.Now.ToString("yyyyMMddHHmmss")}.xlsx";

                    accountStatementModel.v_WayBillModels = v_WayBillModels;

                    ExcelHeper.ExportAccountStatement_YH(userSession, templatePath, $"{serverPath}\\{defaultFileName}", accountStatementModel);

                    // Runs only after the workbook has been written, so a failed export leaves the
                    // waybills' export state unchanged. A waybill with a null Id is passed as 0.
                    List<long> wayBillids = v_WayBillModels.Select(i => i.Id.GetValueOrDefault()).ToList();

                    //更新客户账单导出状态
                    ExportAccountStatementState(wayBillids);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return defaultFileName;
        }
    }
}
