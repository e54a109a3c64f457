/*
 * Builds and runs SQL Server count and statistics queries that feed home-page dashboards: package
 * and waybill counts for one customer, warehouse backlog counts scoped by login, today's
 * new-record counts, a seven-day trend, a per-day report over a date range, and sales totals for
 * two date periods. Each query method opens its own SqlConnection from ConfigHelper's connection
 * string, assembles the query text, and lets Dapper's Query map the rows into a model list.
 * Filters come from UserSession (company list, login type, user id, language) and from the passed
 * models. QueryStatisticsSaleData gets one union block per period from DatePeriodSql. No state is
 * kept between calls, and exceptions are caught and rethrown to the caller.
 */
using Dapper;
using System;
using System.Collections.Generic;
using System.Linq;
using MIROVIA.Services.YN.Library;
using MIROVIA.Services.YN.Model;

namespace MIROVIA.Services.YN.DAL
{
    /// <summary>
    /// Static query helpers with no instance state; each method runs one batch on its own
    /// connection and returns the mapped rows.
    /// </summary>
    public class HomePageDALHelper
    {
        /// <summary>
        /// Builds one coupon count query out of SQL fragments returned by
        /// CouponInfoDALHelper.QueryCouponbyCustomer. It asks for one fragment per coupon status,
        /// joins them with union inside a derived table, and returns rows with Status and Count.
        /// </summary>
        public static List<HomePageModel> QueryConponCount(CustomerModel customerModel, UserSession userSession)
        {
            List<HomePageModel> iList = new List<HomePageModel>();
            try
            {
                using (var conn = new System.Data.SqlClient.SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    string _sql = "";
                    // The statuses are visited in this order. The branch below adds the fragment
                    // without a leading union only for CanReceive, and it keys on the status value
                    // rather than on the position in the array.
                    string[] arr = {
                        CouponStatus.CanReceive,
                        CouponStatus.Usable,
                        CouponStatus.Used,
                        CouponStatus.Expired
                    };

                    // The outer select reads Status and CouponCount from derived table a, so every
                    // fragment must expose those two columns. Renaming CouponCount to Count lets
                    // Dapper fill HomePageModel.Count.
                    _sql = @" select Status,CouponCount Count from  ( ";

                    foreach (string status in arr)
                    {
                        CustomerCouponDetailsModel _model = new CustomerCouponDetailsModel();
                        _model.Status = status;
                        // The request's platform is set to "count", and the returned item's
                        // platform field is then used as SQL text rather than as data.
                        _model.platform = "count";
                        _model.CustomerId = customerModel.Id;
                        var _clist = CouponInfoDALHelper.QueryCouponbyCustomer(_model, userSession);
                        // A status whose call returns null, no items or more than one item adds
                        // nothing to the query.
                        if (_clist != null && _clist.Count == 1)
                        {
                            if (status == CouponStatus.CanReceive)
                            {
                                _sql += _clist[0].platform;
                            }
                            else
                            {
                                // A plain union drops duplicate rows across the fragments, so two
                                // statuses returning identical Status and count rows would
                                // collapse into one.
                                _sql += @" union " + _clist[0].platform;
                            }
                        }
                    }
                    // SQL Server requires an alias on a derived table, which is why the closing
                    // parenthesis is followed by a.
                    _sql += @" ) a ";
                    // The anonymous object binds @CustomerId for any fragment that refers to it.
                    iList = conn.Query<HomePageModel>(_sql, new { CustomerId = customerModel.Id }).ToList();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return iList;
        }
        /// <summary>
        /// Counts one customer's express items and waybills in several states with a single UNION
        /// ALL query. Each row carries a number code, a status label and a count.
        /// </summary>
        public static List<HomePageModel> QueryHomepageCount(CustomerModel customerModel)
        {
            List<HomePageModel> iList = new List<HomePageModel>();
            try
            {
                using (var conn = new System.Data.SqlClient.SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (customerModel.Id == null && customerModel.Id < 0)
                    {
                        throw new Exception("请传入客户ID");
                    }
                    // Only this first SELECT names the result columns. Later branches alias their
                    // count as cnt, but UNION takes its column names from the first branch, so
                    // every row still maps to HomePageModel's count. This row counts express items
                    // that are in either Waitstock or Instock.
                    string _sql = string.Format(@"SELECT    '1' AS number, '所有包裹' AS status, count(1) AS count
                    FROM      T_SAL_DELIVERYEXPRESS
                    WHERE   FCUSTOMERID={0}   and FStatus in('{1}','{2}') ", customerModel.Id, ExpressStatus.Waitstock, ExpressStatus.Instock);
                    // The trailing -- in this text comments out the rest of its own line in SQL.
                    // Each following fragment starts with a line break before UNION ALL, which
                    // keeps the next branch from being swallowed by that comment.
                    _sql += string.Format(@"
                    UNION ALL
                    SELECT   '2' AS number, '{1}' AS status, count(1) AS count
                    FROM      T_SAL_DELIVERYEXPRESS
                    WHERE FCUSTOMERID={0} and  FSTATUS = '{1}' --and ISNULL(FISORDER,'')='' ", customerModel.Id, ExpressStatus.Waitstock);
                    _sql += string.Format(@"
                    UNION ALL
                    SELECT    '3' AS number, '{1}' AS status, count(1) AS count
                    FROM      T_SAL_DELIVERYEXPRESS
                    WHERE  FCUSTOMERID={0} and FSTATUS = '{1}' --and ISNULL(FISORDER,'')='' ", customerModel.Id, ExpressStatus.Instock);
                    // Row 4 counts express items that have a non-empty FISORDER, whatever their
                    // status.
                    _sql += string.Format(@"
                    UNION ALL
                    SELECT    '4' AS number, '已下单' AS status, count(1) AS count
                    FROM      T_SAL_DELIVERYEXPRESS
                    WHERE  FCUSTOMERID={0}  and ISNULL(FISORDER,'')<>'' ", customerModel.Id);

                    // This waybill row also uses number '1', so the result holds two rows numbered
                    // '1'. Callers have to tell rows apart by status as well as number.
                    _sql += string.Format(@"
                    UNION ALL
                    SELECT   '1' AS number, '{1}' AS status, count(1) AS cnt
                    FROM      T_SAL_WAYBILL c
                    WHERE  FCUSTOMERID={0} and   c.FSTATUS ='{1}' ", customerModel.Id, WayBillStatus.Instock);

                    _sql += string.Format(@"
                    UNION ALL
                    SELECT  '5' AS number, '{1}' AS status, count(1) AS cnt
                    FROM      T_SAL_WAYBILL c
                    WHERE   FCUSTOMERID={0} and   c.FSTATUS ='{1}' ", customerModel.Id, WayBillStatus.OutWarehouse);
                    // Row 6 folds three waybill statuses into a single count.
                    _sql += string.Format(@"
                    UNION ALL
                    SELECT   '6' AS number, '待处理' AS status, count(1) AS cnt
                    FROM      T_SAL_WAYBILL c
                    WHERE  FCUSTOMERID={0} and   c.FSTATUS in ( '已到齐','处理中','待更新运费') 
                 ", customerModel.Id);
                    // This row's number is '10' and it counts a single status.
                    _sql += string.Format(@"
                     UNION ALL
                    SELECT   '10' AS number, '待测量' AS status, count(1) AS cnt
                    FROM      T_SAL_WAYBILL c
                    WHERE  FCUSTOMERID={0} and   c.FSTATUS ='待测量' ", customerModel.Id);
                    // Row 8 adds up waybills in any of five shipment-related statuses.
                    _sql += string.Format(@"
                    UNION ALL
                    SELECT    '8' AS number, '待出货' AS status, count(1) AS cnt
                    FROM      T_SAL_WAYBILL
                    WHERE   FCUSTOMERID={0} and  FSTATUS in ('待出货','已扣货','部分出货','待转大包','已转大包') 
                    ", customerModel.Id);
                    // No parameters are passed, because the customer id and status values are
                    // already formatted into the text.
                    iList = conn.Query<HomePageModel>(_sql).ToList();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return iList;
        }
        /// <summary>
        /// Counts waybill backlog categories for the warehouse home page, with the scope chosen by
        /// login type. Each row has a number code, a label and a Count. The customerModel argument
        /// is not read.
        /// </summary>
        public static List<HomePageModel> QueryHomepageToBePackCount(CustomerModel customerModel, UserSession userSession)
        {
            List<HomePageModel> iList = new List<HomePageModel>();
            try
            {
                // The filter stays empty when the session is null, LoginType is blank or
                // unrecognized, or an employee has no AllCompany value. In those cases the counts
                // cover all waybills.
                string where = "";
                if (userSession != null && !string.IsNullOrWhiteSpace(userSession.LoginType))
                {
                    // For employees, AllCompany is placed unquoted inside IN (...), so it must
                    // already be a comma-separated list of company ids. For customers, the user's
                    // own id limits the counts to that customer's waybills.
                    if (userSession.LoginType == "员工登录")
                    {
                        if (!string.IsNullOrWhiteSpace(userSession.AllCompany))
                            where = string.Format(" and c.FCOMPANYID in ({0})", userSession.AllCompany);
                    }
                    else if (userSession.LoginType == "客户登录")
                    {
                        where = string.Format(" and c.FCUSTOMERID in ({0})", userSession.UserId);
                    }
                }
                using (var conn = new System.Data.SqlClient.SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // Counts Instock waybills that have never been printed; a NULL print count is
                    // treated as 0.
                    string _sql = string.Format(@" SELECT   '1' AS number, '未打印' AS status, count(1) AS Count
                    FROM      T_SAL_WAYBILL c
                    WHERE  c.FSTATUS ='{0}'  and isnull(c.FPRINTCOUNT,0)=0 {1}
                ", WayBillStatus.Instock, where);
                    // Counts Instock waybills that have no WAYBILL file. For each FTABLEDATAID the
                    // subquery joins the file URLs with FOR XML PATH, and STUFF strips the leading
                    // comma. An id that has only other file types, or no file row at all, gives a
                    // NULL Picture, and isnull turns that into the empty string that gets counted.
                    _sql += string.Format(@" union
                    SELECT   '3' AS number, '未做单' AS status, count(1) AS Count
                    FROM      T_SAL_WAYBILL c
                    left join (select t3.FTABLEDATAID,  STUFF((select ',' + f.FFILEURL from  T_BD_FILE f 
                        where f.FTABLEDATAID=t3.FTABLEDATAID and FFORTABLE='T_SAL_WAYBILL' and FTYPE='WAYBILL' for xml path('')),1,1,'') as Picture
                                                from T_BD_FILE t3 group by t3.FTABLEDATAID) f on f.FTABLEDATAID=c.FID
                    WHERE  c.FSTATUS ='{0}' and isnull(f.Picture,'')='' {1}", WayBillStatus.Instock, where);
                    // Counts Instock waybills with no detail row in T_SAL_WAYBiLL_V that has a
                    // positive FVOLUME; a missing join row gives a NULL VolumeCount, which is read
                    // as 0.
                    _sql += string.Format(@" union
                    SELECT   '3' AS number, '未录单' AS status, count(1) AS Count
                    FROM      T_SAL_WAYBILL c  left join (select FWAYBILLID, Count(1) VolumeCount,max(FCNGOODSNATUREID) IsCNGOODSNATUREID  
                    from T_SAL_WAYBiLL_V where isnull(FVOLUME,0)>0 group by FWAYBILLID ) svs on svs.FWAYBILLID=c.FID
                    WHERE  c.FSTATUS ='{0}' and isnull(svs.VolumeCount,0)=0 {1}", WayBillStatus.Instock, where);
                    // This branch uses Arrived rather than Instock and counts waybills with no end
                    // stock location.
                    _sql += string.Format(@" union
                    SELECT   '3' AS number, '无位置' AS status, count(1) AS Count
                    FROM      T_SAL_WAYBILL c
                    WHERE  c.FSTATUS ='{0}' and isnull(c.FEndStockLocation,'')='' {1} ", WayBillStatus.Arrived, where);
                    // These branches are joined with union, which removes duplicate rows. All five
                    // labels differ, so five rows come back even though several share number '3'.
                    _sql += string.Format(@" union
                    SELECT   '3' AS number, '异常件' AS status, count(1) AS Count
                    FROM      T_SAL_WAYBILL c
                    WHERE  c.FSTATUS ='{0}' {1}", WayBillStatus.Abnormal, where);
                    iList = conn.Query<HomePageModel>(_sql).ToList();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return iList;
        }
        /// <summary>
        /// Reads precomputed counts from the V_HomePage_GROUPCount view. It filters by customer
        /// only when the id is positive; a null or zero id returns every row in the view.
        /// </summary>
        public static List<HomePageModel> QueryHomepageGroupCount(CustomerModel customerModel)
        {
            List<HomePageModel> iList = new List<HomePageModel>();
            try
            {
                using (var conn = new System.Data.SqlClient.SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    string _sql = string.Format(@"select number,status,count from V_HomePage_GROUPCount");
                    if (customerModel.Id != null && customerModel.Id > 0)
                    {
                        _sql += string.Format(" where customerid={0} ", customerModel.Id);
                    }
                    iList = conn.Query<HomePageModel>(_sql).ToList();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return iList;
        }
        /// <summary>
        /// Counts records created today, meaning the same calendar day as the database server's
        /// getdate(). The counts can be limited to the session's companies and to one salesperson;
        /// SalerId 0 means no salesperson filter.
        /// </summary>
        public static List<HomePageModel> QueryStatisticsToday(UserSession userSession, long SalerId = 0L)
        {
            List<HomePageModel> iList = new List<HomePageModel>();
            try
            {
                // Each filter starts with "and 1=1", so later clauses can always be appended with
                // "and". There are three separate filters because customers, express items and
                // waybills are filtered on differently named columns: FCompanyId in two tables and
                // FCompany on waybills.
                string wayBillWhere = "and 1=1 ";
                string deliveryWhere = "and 1=1 ";
                string constituencyWhere = "and 1=1 ";
                // userSession is read without a null check, so it must not be null.
                if (!string.IsNullOrWhiteSpace(userSession.AllCompany))
                {
                    wayBillWhere += string.Format(" and FCompany in ({0}) ", userSession.AllCompany);
                    deliveryWhere += string.Format(" and FCompanyId in ({0}) ", userSession.AllCompany);
                    constituencyWhere += string.Format(" and FCompanyId in ({0}) ", userSession.AllCompany);
                }
                // Waybills match the salesperson directly. Express items match when their customer
                // belongs to that salesperson or when they have no customer (null or 0). Customers
                // match when assigned to that salesperson or unassigned.
                if (SalerId > 0)
                {
                    wayBillWhere += string.Format(" and FSALEERID={0} ", SalerId);
                    deliveryWhere += string.Format(" and (FCUSTOMERID in (select FId from T_BD_CUSTOMER where FSALEERID={0}) or Isnull(FCUSTOMERID,0)=0) ", SalerId);
                    constituencyWhere += string.Format(" and (FSalerId ='{0}' or isnull(FSalerId,0)=0)", SalerId);
                }
                using (var conn = new System.Data.SqlClient.SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // Placeholder {0} filters T_BD_CUSTOMER, {1} filters T_SAL_DELIVERYEXPRESS and
                    // {2} filters T_SAL_WAYBILL. datediff(d, FCREATEDATE, getdate())=0 counts
                    // midnight boundaries, so it matches any time earlier today. Row 6 is tied to
                    // one fixed shipping method id. Row 7 adds up today's FVOLUME and converts the
                    // total to int, dropping any fraction; with no rows, isnull returns 0.
                    string _sql = string.Format(@" SELECT  '3' AS number, '新客户' AS status,'New customers' AS enStatus, count(1) AS count FROM  T_BD_CUSTOMER 
                                                where   datediff(d,FCREATEDATE,getdate())=0 {0} UNION ALL
                                                SELECT    '1' AS number, '新预报' AS status,'New forecast' AS enStatus, count(1) AS count FROM T_SAL_DELIVERYEXPRESS
                                                WHERE FISFORECAST='1' and datediff(d,FCREATEDATE,getdate())=0 {1} UNION ALL
                                                SELECT '2' AS number, '新入库快递' AS status,'New inbound express delivery' AS enStatus, count(1) AS count FROM  T_SAL_DELIVERYEXPRESS
                                                WHERE   FSTATUS <> '待入库'  and datediff(d,FCREATEDATE,getdate())=0 {1} UNION ALL                                                
                                                SELECT   '4' AS number, '新集运运单' AS status,'New consolidation waybill' AS enStatus, count(1) AS count FROM T_SAL_WAYBILL
                                                WHERE  FORDERTYPE='集运运单'  and datediff(d,FCREATEDATE,getdate())=0 {2} UNION ALL
                                                SELECT    '5' AS number, '新传统运单' AS status,'New Traditional Waybill' AS enStatus, count(1) AS count FROM  T_SAL_WAYBILL
                                                WHERE  FORDERTYPE='传统运单'  and datediff(d,FCREATEDATE,getdate())=0 {2} UNION ALL
                                                SELECT   '6' AS number, '大包待出货' AS status,'Large package to be shipped' AS enStatus, count(1) AS count  FROM  T_SAL_WAYBILL
                                                WHERE   FSTATUS in ('待出货','部分出货') and FSHIPPINGMETHODID=14  and datediff(d,FCREATEDATE,getdate())=0 {2}
                                                UNION ALL
                                                SELECT   '7' AS number, '新海运单方数' AS status,'Number of new sea waybills' AS enStatus, isnull(convert(int,sum(isnull(FVOLUME,0))),0) AS count  FROM  T_SAL_WAYBILL
                                                WHERE    datediff(d,FCREATEDATE,getdate())=0 {2}", constituencyWhere, deliveryWhere, wayBillWhere);
                    // Rows map by column name, including the English label column enStatus.
                    iList = conn.Query<HomePageModel>(_sql).ToList();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return iList;
        }
        /// <summary>
        /// Returns a seven-day trend, today and the six days before it, with the number of express
        /// items and waybills created on each day and the weekday name. The rows are ordered by
        /// date.
        /// </summary>
        public static List<DataStatisticsModel> QueryDataStatistics(UserSession userSession)
        {
            List<DataStatisticsModel> iList = new List<DataStatisticsModel>();
            try
            {
                using (var conn = new System.Data.SqlClient.SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // When AllCompany is blank the condition stays empty and every company is
                    // counted; otherwise the ids are inlined into IN (...).
                    string companycondition = "";
                    if (!string.IsNullOrWhiteSpace(userSession.AllCompany))
                    {
                        companycondition += string.Format(" and FCOMPANYID in ({0}) ", userSession.AllCompany);
                    }
                    // A count(1) with no GROUP BY always returns one row, so t1 holds exactly
                    // seven day rows even when some days have no records. The left join on the
                    // yyyy-mm-dd string (style 120, first 10 characters) then adds the waybill
                    // count for the same day. Some branches compare against the date-only string
                    // and some against getdate(); both give the same result, because datediff(d)
                    // counts only day boundaries. For example, a record created late yesterday
                    // falls in the branch with difference 1.
                    string _sql = string.Format(@"select datename(weekday,t1.fd) as weeknum, t1.fd as daynum,t1.fcnt as ExpressCreateNumber,t2.fcnt as WaybillCreateNumber from 
                        (
                        select CONVERT(varchar(10), getdate(), 120) as fd, count(1) as fcnt from T_SAL_DELIVERYEXPRESS where datediff(d, FCREATEDATE, getdate()) = 0 {0} 
                        union all
                        select CONVERT(varchar(10), dateadd(dd, -1, getdate()), 120), count(1) from T_SAL_DELIVERYEXPRESS where datediff(d, FCREATEDATE, getdate()) = 1 {0} 
                        union all
                        select CONVERT(varchar(10), dateadd(dd, -2, getdate()), 120), count(1) from T_SAL_DELIVERYEXPRESS where datediff(d, FCREATEDATE, getdate()) = 2 {0} 
                        union all
                        select CONVERT(varchar(10), dateadd(dd, -3, getdate()), 120), count(1) from T_SAL_DELIVERYEXPRESS where datediff(d, FCREATEDATE, getdate()) = 3 {0} 
                        union all
                        select CONVERT(varchar(10), dateadd(dd, -4, getdate()), 120), count(1) from T_SAL_DELIVERYEXPRESS where datediff(d, FCREATEDATE, getdate()) = 4 {0} 
                        union all
                        select CONVERT(varchar(10), dateadd(dd, -5, getdate()), 120), count(1) from T_SAL_DELIVERYEXPRESS where datediff(d, FCREATEDATE, CONVERT(varchar(10), getdate(), 120)) = 5 {0} 
                        union all
                        select CONVERT(varchar(10), dateadd(dd, -6, getdate()), 120), count(1) from T_SAL_DELIVERYEXPRESS where datediff(d, FCREATEDATE, CONVERT(varchar(10), getdate(), 120)) = 6 {0} 
                        ) as t1
                        left join
                        (
                        select CONVERT(varchar(10), getdate(), 120) as fd, count(1) as fcnt from T_SAL_WAYBILL where datediff(d, FCREATEDATE, CONVERT(varchar(10), getdate(), 120)) = 0 {0} 
                        union all
                        select CONVERT(varchar(10), dateadd(dd, -1, getdate()), 120), count(1) from T_SAL_WAYBILL where datediff(d, FCREATEDATE, CONVERT(varchar(10), getdate(), 120)) = 1 {0} 
                        union all
                        select CONVERT(varchar(10), dateadd(dd, -2, getdate()), 120), count(1) from T_SAL_WAYBILL where datediff(d, FCREATEDATE, CONVERT(varchar(10), getdate(), 120)) = 2 {0} 
                        union all
                        select CONVERT(varchar(10), dateadd(dd, -3, getdate()), 120), count(1) from T_SAL_WAYBILL where datediff(d, FCREATEDATE, CONVERT(varchar(10), getdate(), 120)) = 3 {0} 
                        union all
                        select CONVERT(varchar(10), dateadd(dd, -4, getdate()), 120), count(1) from T_SAL_WAYBILL where datediff(d, FCREATEDATE, CONVERT(varchar(10), getdate(), 120)) = 4 {0} 
                        union all
                        select CONVERT(varchar(10), dateadd(dd, -5, getdate()), 120), count(1) from T_SAL_WAYBILL where datediff(d, FCREATEDATE, CONVERT(varchar(10), getdate(), 120)) = 5 {0} 
                        union all
                        select CONVERT(varchar(10), dateadd(dd, -6, getdate()), 120), count(1) from T_SAL_WAYBILL where datediff(d, FCREATEDATE, CONVERT(varchar(10), getdate(), 120)) = 6 {0} 
                        ) as t2
                        on t1.fd = t2.fd order by t1.fd  ", companycondition);
                    // SET LANGUAGE changes the output of datename(weekday), so weeknum is in
                    // English when LanguageNumber is exactly "en" and in Simplified Chinese
                    // otherwise. It is put at the front of the same batch so it applies to this
                    // connection's session before the select runs.
                    if (!string.IsNullOrWhiteSpace(userSession.LanguageNumber) && userSession.LanguageNumber== "en")
                    {
                        _sql = @"set language N'English';" + _sql;
                    }
                    else
                    {
                        _sql = @"set language N'简体中文';" + _sql;
                    }
                   // The rows map to weeknum, daynum, ExpressCreateNumber and WaybillCreateNumber.
                   iList = conn.Query<DataStatisticsModel>(_sql).ToList();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return iList;
        }
        /// <summary>
        /// Builds a per-day report over the range in BegEndDate. For each day it gives new
        /// customers, forecasts, warehoused express items, new waybills and delivered waybills.
        /// </summary>
        public static List<StatisticalReportModel> QueryStatisticalReport(UserSession userSession, BaseModel baseModel)
        {
            List<StatisticalReportModel> iList = new List<StatisticalReportModel>();
            try
            {
                string[] dates = null;
                if (!string.IsNullOrWhiteSpace(baseModel.BegEndDate))
                {
                    // The range has to contain the exact separator " - ". Without it, dates has a
                    // single element, and dates[1] below throws IndexOutOfRangeException, which is
                    // rethrown.
                    dates = baseModel.BegEndDate.Split(new string[] { " - " }, StringSplitOptions.None);
                }
                else
                {
                    // A blank range returns an empty list without opening a connection.
                    return iList;
                }
                using (var conn = new System.Data.SqlClient.SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // t1 generates one row per day by adding spt_values numbers of type 'p' (0 to
                    // 2047) to @BeginDate, so the range is capped at 2048 days. For example, a
                    // begin day B and an end day B+2 give the three rows B, B+1 and B+2. Each
                    // grouped count is left-joined by its yyyy-mm-dd string (style 23), and isnull
                    // turns days with no records into 0. The upper bound "< dateadd(d,1,@EndDate)"
                    // includes the whole end day. Warehousing is keyed on FSTORAGEDATE and
                    // deliveries on FDeliveryDate.
                    string _sql = @"select Convert(varchar,DT,23) CreateDate,isnull( NewCustomer,0) NewCustomer,isnull( NewForecast,0) NewForecast
                        ,isnull( NewWaybill,0) NewWaybill,isnull(DeliveryWaybill,0) DeliveryWaybill,isnull( NewWarehousingExpress,0) NewWarehousingExpress from 
                        (select DAteadd(d,NUMBER,@BeginDate)DT from master..spt_values where type='p' and DAteadd(d,NUMBER,@BeginDate)<=@EndDate) t1
                        left join 
                        (SELECT count(1) AS NewCustomer,Convert(varchar,FCreateDate,23) as CreateDate FROM T_BD_CUSTOMER 
                        where FCreateDate < dateadd(d,1,@EndDate) and FCreateDate >=@BeginDate group by Convert(varchar, FCreateDate,23)) t2 on t2.CreateDate=t1.DT 
                        left join 
                        (SELECT count(1) AS NewForecast,Convert(varchar,FCreateDate,23) as CreateDate FROM T_SAL_DELIVERYEXPRESS
                        WHERE FISFORECAST='1'and FCreateDate < dateadd(d,1,@EndDate) and FCreateDate >=@BeginDate group by Convert(varchar,FCreateDate,23) )t3 on t3.CreateDate=t1.DT 
                        left join 
                        (SELECT count(1) AS NewWarehousingExpress ,Convert(varchar, FSTORAGEDATE,23) StorageDate FROM T_SAL_DELIVERYEXPRESS
                        WHERE FSTATUS <> '待入库'and FSTORAGEDATE < dateadd(d,1,@EndDate) and FSTORAGEDATE >=@BeginDate group by Convert(varchar,FSTORAGEDATE,23) ) t4 on t4.StorageDate=t1.DT 
                        left join                                                
                        (SELECT count(1) AS NewWaybill,Convert(varchar, FCreateDate,23) as CreateDate FROM T_SAL_WAYBILL
                        WHERE FCreateDate < dateadd(d,1,@EndDate) and FCreateDate >=@BeginDate group by Convert(varchar,FCreateDate,23)) t5 on t5.CreateDate=t1.DT 
                        left join 
                        (SELECT count(1) AS DeliveryWaybill,Convert(varchar, FDeliveryDate,23) CreateDate FROM  T_SAL_WAYBILL
                        WHERE FDeliveryDate < dateadd(d,1,@EndDate) and FDeliveryDate >=@BeginDate group by Convert(varchar,FDeliveryDate,23)) t6 on t6.CreateDate=t1.DT  ";
                    // Both bounds are passed as strings, so SQL Server must be able to convert
                    // their text to dates.
                    iList = conn.Query<StatisticalReportModel>(_sql, new { BeginDate = dates[0], EndDate = dates[1] }).ToList();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return iList;
        }
        /// <summary>
        /// Compares sales totals across two date periods, one union block per period. Each block
        /// holds air weight, full-container volume, consolidated-container volume and new
        /// customers. The period label column shows which period a row belongs to.
        /// </summary>
        public static List<StatisticsSaleDataModel> QueryStatisticsSaleData(UserSession userSession, StatisticsSaleDataModel statisticsSaleDataModel)
        {
            List<StatisticsSaleDataModel> iList = new List<StatisticsSaleDataModel>();
            try
            {
                string sCustomerCondition = "  ";
                string sContainerCondition = " ";
                string sWaybillCondition = " ";
                String sDatePeriod = "";
                // Both periods are required, so the rest of the method can rely on two "begin -
                // end" strings.
                if (string.IsNullOrWhiteSpace(statisticsSaleDataModel.DatePeriod1)
                    || string.IsNullOrWhiteSpace(statisticsSaleDataModel.DatePeriod2))
                {
                    throw new Exception("请选择日期段");
                }
                using (var conn = new System.Data.SqlClient.SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    string _sql = "";
                    // DynamicParameters collects the bounds and labels of both periods, so a
                    // single command binds every @ name used by the two blocks.
                    var parameters = new DynamicParameters();
                    if (!string.IsNullOrWhiteSpace(statisticsSaleDataModel.DatePeriod1))
                    {
                        sCustomerCondition = "  ";
                        sContainerCondition = " ";
                        sWaybillCondition = " ";
                        // Each period is split on " - " into begin and end, and a string without
                        // that separator fails on index [1]. The full text is also bound so it can
                        // come back in the DatePeriod1 column.
                        string[] datePeriod1 = statisticsSaleDataModel.DatePeriod1.Split(new string[] { " - " }, StringSplitOptions.None);
                        parameters.Add("Period1Begin", datePeriod1[0]);
                        parameters.Add("Period1End", datePeriod1[1]);
                        parameters.Add("DatePeriod1", statisticsSaleDataModel.DatePeriod1);
                        // DATEDIFF(dd, x, begin) <= 0 keeps dates on or after the begin day, and
                        // DATEDIFF(dd, x, end) >= 0 keeps dates on or before the end day, so both
                        // ends are included. Customers and waybills are filtered on FCreateDate,
                        // containers on FLOADINGDATE.
                        sCustomerCondition = " and DATEDIFF(dd, a.FCreateDate, @Period1Begin) <= 0 and DATEDIFF(dd, a.FCreateDate, @Period1End) >= 0 ";
                        sContainerCondition = " and DATEDIFF(dd, a.FLOADINGDATE, @Period1Begin) <= 0 and DATEDIFF(dd, a.FLOADINGDATE, @Period1End) >= 0 ";
                        sWaybillCondition = " and DATEDIFF(dd, a.FCreateDate, @Period1Begin) <= 0 and DATEDIFF(dd, a.FCreateDate, @Period1End) >= 0 ";
                        // Period 1 rows carry its label in DatePeriod1 and an empty DatePeriod2,
                        // which keeps the two periods' rows apart.
                        sDatePeriod = "@DatePeriod1 DatePeriod1, '' DatePeriod2";
                        _sql += DatePeriodSql(statisticsSaleDataModel.SaleId, sCustomerCondition, sContainerCondition, sWaybillCondition, sDatePeriod);
                    }
                    if (!string.IsNullOrWhiteSpace(statisticsSaleDataModel.DatePeriod2))
                    {
                        // The conditions are reset before += below, so period 1's date clauses do
                        // not carry over into period 2's filter.
                        sCustomerCondition = "  ";
                        sContainerCondition = " ";
                        sWaybillCondition = " ";
                        string[] datePeriod2 = statisticsSaleDataModel.DatePeriod2.Split(new string[] { " - " }, StringSplitOptions.None);
                        parameters.Add("Period2Begin", datePeriod2[0]);
                        parameters.Add("Period2End", datePeriod2[1]);
                        parameters.Add("DatePeriod2", statisticsSaleDataModel.DatePeriod2);
                        sCustomerCondition += " and DATEDIFF(dd, a.FCreateDate, @Period2Begin) <= 0 and DATEDIFF(dd, a.FCreateDate, @Period2End) >= 0 ";
                        sContainerCondition += " and DATEDIFF(dd, a.FLOADINGDATE, @Period2Begin) <= 0 and DATEDIFF(dd, a.FLOADINGDATE, @Period2End) >= 0 ";
                        sWaybillCondition += " and DATEDIFF(dd, a.FCreateDate, @Period2Begin) <= 0 and DATEDIFF(dd, a.FCreateDate, @Period2End) >= 0 ";
                        // Period 2 rows put the empty string in DatePeriod1 and the label in
                        // DatePeriod2.
                        sDatePeriod = "'' DatePeriod1,  @DatePeriod2 DatePeriod2 ";
                        string sql1 = DatePeriodSql(statisticsSaleDataModel.SaleId, sCustomerCondition, sContainerCondition, sWaybillCondition, sDatePeriod);
                        if (!string.IsNullOrWhiteSpace(_sql) && !string.IsNullOrWhiteSpace(sql1))
                        {
                            // Rows from the two periods differ in their DatePeriod columns, so
                            // this union drops none of them. The result has eight rows: four
                            // statistics for each period.
                            _sql += @" union " + sql1;
                        }
                    }

                    iList = conn.Query<StatisticsSaleDataModel>(_sql, parameters).ToList();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return iList;
        }
        /// <summary>
        /// Returns a four-branch union query for one period. The branches are air-freight waybill
        /// weight (shipping method number 'KY'), container volume for cabinet types with FISDEFAULT
        /// '1' and '0', and a new-customer count. Placeholders {0}, {1} and {2} take the waybill,
        /// container and customer conditions, which must begin with "and". {3} adds the period
        /// label columns.
        /// </summary>
        public static string DatePeriodSql(long? SaleId, string sCustomerCondition, string sContainerCondition, string sWaybillCondition, string sDatePeriod)
        {
            string sSql = "";
            // Strings are immutable and passed by value, so these += only change local copies; the
            // caller's conditions are left as they were. Containers are matched to the salesperson
            // through the joined waybill d, not the container row.
            if (SaleId != null && SaleId > 0)
            {
                sCustomerCondition += string.Format(" and a.FSALEERID={0} ", SaleId);
                sContainerCondition += string.Format(" and d.FSALERID={0} ", SaleId);
                sWaybillCondition += string.Format(" and a.FSALERID={0} ", SaleId);
            }
            // Each branch aggregates without GROUP BY, so it always yields one row. ISNULL turns
            // the sum of an empty set into 0, and Convert(FLOAT, ...) gives all four
            // StatisticValue entries the same type.
            sSql = string.Format(@"select '空运' StatisticName,ISNULL( Convert(FLOAT, sum(isnull(FWEIGHT,0))),0) StatisticValue,{3}  From T_SAL_WAYBILL a 
                                                left join T_BD_SUPPORTINFO b on b.FID=a.FSHIPPINGMETHODID where b.FNUMBER='KY' {0}
                                                union 
                                                select '整柜' StatisticName,ISNULL( Convert(FLOAT,sum(isnull(c.FVOLUME,0))),0) StatisticValue,{3}  from T_SAL_CONTAINER a 
                                                left join T_BD_SUPPORTINFO b on b.FID=a.FCABINETTYPE
                                                left join T_SAL_CONTAINER_W c on c.FCONTAINERID=a.FID left join T_SAL_WAYBILL d on d.FID=c.FWAYBILLID
                                                where b.FISDEFAULT='1' {1} 
                                                union 
                                                select '散柜' StatisticName, ISNULL(Convert(FLOAT,sum(isnull(c.FVOLUME,0))),0) StatisticValue ,{3} from T_SAL_CONTAINER a 
                                                left join T_BD_SUPPORTINFO b on b.FID=a.FCABINETTYPE
                                                left join T_SAL_CONTAINER_W c on c.FCONTAINERID=a.FID left join T_SAL_WAYBILL d on d.FID=c.FWAYBILLID
                                                where b.FISDEFAULT='0' {1}
                                                union 
                                                select '新顾客' StatisticName,ISNULL( Convert(FLOAT,count(FID)),0) StatisticValue,{3} from T_BD_CUSTOMER a
                                                where 1=1 {2}", sWaybillCondition, sContainerCondition, sCustomerCondition, sDatePeriod);
            return sSql;
        }
    }
}
