/*
 * Manages coupon definitions and the per-customer coupon grant records in SQL Server through
 * Dapper. AddCoupon and ModifyCoupon check and normalize a CouponInfoModel, then write the coupon
 * row and, for customer-specified coupons, one grant row per listed customer in the same
 * transaction. AuditCoupon sets the audit status that ModifyCoupon, DeleteCoupon and ReceiveCoupon
 * check, and ReceiveCoupon adds one grant while lowering the coupon's remaining Number. The query
 * methods start from " 1=1 " and append conditions, binding the model's properties as parameters.
 * Every method opens its own connection, and most rethrow errors as a new Exception carrying only
 * the message with a prefix.
 */
using Dapper;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;
using Dapper;
using MIROVIA.Services.YN.Model;
using MIROVIA.Services.YN.Library;

namespace MIROVIA.Services.YN.DAL
{
    /// <summary>
    /// Static helper with no per-instance state; the only shared member is the lock used by
    /// ReceiveCoupon.
    /// </summary>
    public class CouponInfoDALHelper
    {       
        /// <summary>
        /// A static lock object, so it orders ReceiveCoupon calls only among threads of one
        /// process; calls from other processes or servers are not ordered by it.
        /// </summary>
        private static readonly object receiveCouponLock = new object();

        /// <summary>
        ///  添加优惠券管理
        /// </summary>
        public static bool AddCoupon(CouponInfoModel CouponInfo)
        {
            // Every exception in the body, including the validation messages thrown below, is
            // caught at the end and rethrown as a new Exception holding only the original message,
            // so callers lose the original exception type.
            try
            {
                System.Data.IDbTransaction tran = null;

                // Blank begin date and customer list are turned into null, so the later
                // IsNullOrWhiteSpace checks and the model passed to the insert see null instead of
                // whitespace.
                if (string.IsNullOrWhiteSpace(CouponInfo.BegDate))
                {
                    CouponInfo.BegDate = null;
                }
                if (string.IsNullOrWhiteSpace(CouponInfo.CustomerIds))
                {
                    CouponInfo.CustomerIds = null;
                }
                if (string.IsNullOrWhiteSpace(CouponInfo.EndDate))
                {
                    CouponInfo.EndDate = null;
                }
                else
                {
                    // The end date is compared with today's midnight, so an end date of today
                    // gives 0 and passes, while yesterday fails. Text that Convert.ToDateTime
                    // cannot parse throws FormatException, which the outer catch wraps.
                    if (DateTime.Compare(Convert.ToDateTime(CouponInfo.EndDate), DateTime.Now.Date) < 0)
                    {
                        throw new Exception("结束日期不可小于当前日期时间！");
                    }
                }

                // A missing CustomerId defaults to 0, and a missing or non-positive LimitAmount is
                // stored as 0.
                if (!CouponInfo.CustomerId.HasValue)
                {
                    CouponInfo.CustomerId = 0;
                }
                if (CouponInfo.LimitAmount == null || CouponInfo.LimitAmount <= 0)
                {
                    CouponInfo.LimitAmount = 0;
                }

                // Checked only when both dates are present; an equal begin and end date is
                // allowed.
                if (!string.IsNullOrWhiteSpace(CouponInfo.BegDate) && !string.IsNullOrWhiteSpace(CouponInfo.EndDate))
                {
                    if (Convert.ToDateTime(CouponInfo.BegDate) > Convert.ToDateTime(CouponInfo.EndDate))
                    {
                        throw new Exception("结束日期不可小于开始时间！");
                    }
                }

                // The face value must be present and greater than zero.
                if (CouponInfo.CouponAmount == null || CouponInfo.CouponAmount <= 0)
                {
                    throw new Exception("优惠券的面值不可小于等于零！");
                }

                // Number is text. It must parse as Int32 and be positive, so "abc" throws
                // FormatException and "0" is rejected. InitialNumber then records the issued
                // count.
                if (string.IsNullOrWhiteSpace(CouponInfo.Number) || !(Convert.ToInt32(CouponInfo.Number) > 0))
                {
                    throw new Exception("优惠券的发放数量不可小于等于零！");
                }
                CouponInfo.InitialNumber = CouponInfo.Number;

                // A claimant limit is required. It decides below whether grant rows are created up
                // front.
                if (string.IsNullOrWhiteSpace(CouponInfo.ClaimantLimit))
                {
                    throw new Exception("请选择领取限制！");
                }
                // The customer list is kept in cls and cleared on the model before the model is
                // turned into insert SQL. Split keeps empty entries, so "5,,9" yields an empty
                // item that later fails Convert.ToInt64.
                List<string> cls = new List<string>();
                if (!string.IsNullOrWhiteSpace(CouponInfo.CustomerIds))
                {
                    cls = CouponInfo.CustomerIds.Split(',').ToList();
                    CouponInfo.CustomerIds = null;
                }

                // A customer-specified coupon with a list has no stock left to claim freely:
                // Number becomes "0" and InitialNumber becomes the list size, replacing the value
                // set above. For example, "5,9,12" gives Number "0" and InitialNumber "3". Because
                // Number is "0", ReceiveCoupon later refuses claims on such a coupon.
                if (!string.IsNullOrWhiteSpace(CouponInfo.ClaimantLimit) && CouponInfo.ClaimantLimit == ClaimantLimit.CustomerSpecified)
                {
                    if (cls != null && cls.Count > 0)
                    {
                        CouponInfo.Number = "0";
                        CouponInfo.InitialNumber = cls.Count.ToString();

                    }
                }

                // All writes share one transaction. If an exception occurs before Commit, the
                // transaction is never committed and is rolled back when the connection is
                // disposed.
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (conn.State == System.Data.ConnectionState.Closed) conn.Open();
                    tran = conn.BeginTransaction();

                    // GetSearchFormate supplies the column and value fragments that are spliced
                    // into the insert; a null result is rejected.
                    var strSql = new SearchFormateModel();
                    strSql = CommonFunctionHelper.GetSearchFormate<CouponInfoModel>(CouponInfo);
                    if (strSql == null)
                    {
                        throw new Exception("数据不能为空");
                    }
                    // The insert and SELECT SCOPE_IDENTITY() run in one batch, so the query
                    // returns the new coupon's identity. QueryFirstOrDefault<int> gives 0 if no
                    // value comes back.
                    var insert = $@"insert T_BD_CouponINFO {strSql.InsertField} values {strSql.InsertValue};SELECT SCOPE_IDENTITY()";
                    int FId = conn.QueryFirstOrDefault<int>(insert, CouponInfo, tran);

                    // Grants are written and the transaction committed only when a positive new id
                    // was returned.
                    if (FId > 0)
                    {
                        if (!string.IsNullOrWhiteSpace(CouponInfo.ClaimantLimit) && CouponInfo.ClaimantLimit == ClaimantLimit.CustomerSpecified)
                        {
                            if (cls != null && cls.Count > 0)
                            {
                                // One grant model is reused for every customer. Only CustomerId
                                // changes in each pass, so the coupon id, creator and validity
                                // window are the same on every row.
                                CustomerCouponModel customerCoupon = new CustomerCouponModel();
                                customerCoupon.CouponId = FId;
                                customerCoupon.CreaterId = CouponInfo.CreaterId;
                                // For ActivitiesCoupon, the grant copies the coupon's dates. For
                                // UsefulLife, the grant starts now and ends now plus UsefulLife
                                // days; for example, 30 days from 10:00 ends at 10:00 thirty days
                                // later. Both values are stored as DateTime.ToString() text in the
                                // current culture. Any other UseTimeLimit value leaves the grant
                                // dates unset.
                                if (CouponInfo.UseTimeLimit == UseTimeLimit.ActivitiesCoupon)
                                {
                                    customerCoupon.BegDate = CouponInfo.BegDate;
                                    customerCoupon.EndDate = CouponInfo.EndDate;
                                }else if (CouponInfo.UseTimeLimit == UseTimeLimit.UsefulLife)
                                {
                                    var usefulLife = Convert.ToInt64(CouponInfo.UsefulLife);
                                    customerCoupon.BegDate = DateTime.Now.ToString();
                                    customerCoupon.EndDate = DateTime.Now.AddDays(usefulLife).ToString();

                                }

                                // Each entry must convert to Int64. One bad entry throws, skips
                                // the commit and so discards the coupon row as well. The returned
                                // grant id is not used.
                                foreach (var item in cls)
                                {

                                    customerCoupon.CustomerId = Convert.ToInt64(item);

                                    SearchFormateModel strCustomerCouponModel = CommonFunctionHelper.GetSearchFormate<CustomerCouponModel>(customerCoupon);
                                    insert = $@"insert T_BD_CUSTOMER_COUPON {strCustomerCouponModel.InsertField} values {strCustomerCouponModel.InsertValue};SELECT SCOPE_IDENTITY()";
                                    int CustomerCouponFId = conn.QueryFirstOrDefault<int>(insert, customerCoupon, tran);

                                }
                            }

                        }
                        // The commit comes only after the coupon and all grant rows are written,
                        // so they are saved together or not at all.
                        tran.Commit();
                        return true;
                    }
                    else
                    {
                        // The transaction is disposed without a commit, so the insert does not
                        // persist and false is returned.
                        tran.Dispose();
                        return false;

                    }

                }
            }
            catch (Exception err)
            {
                // Validation and database errors both reach the caller as this wrapped message.
                throw new Exception("错误信息：" + err.Message);
            }


        }

        /// <summary>
        ///  修改优惠券管理
        /// </summary>
        public static bool ModifyCoupon(CouponInfoModel CouponInfo)
        {
            // Declared outside the try but used only inside the connection block.
            System.Data.IDbTransaction tran = null;
            try
            {
                // Normalizes the input the same way as AddCoupon, and also defaults a null
                // UsefulLife to 0. Unlike AddCoupon, it does not check Number or ClaimantLimit
                // here.
                if (string.IsNullOrWhiteSpace(CouponInfo.BegDate))
                {
                    CouponInfo.BegDate = null;
                }
                if (string.IsNullOrWhiteSpace(CouponInfo.CustomerIds))
                {
                    CouponInfo.CustomerIds = null;
                }
                if (string.IsNullOrWhiteSpace(CouponInfo.EndDate))
                {
                    CouponInfo.EndDate = null;
                }
                else
                {
                    if (DateTime.Compare(Convert.ToDateTime(CouponInfo.EndDate), DateTime.Now.Date) < 0)
                    {
                        throw new Exception("结束日期不可小于当前日期时间！");
                    }
                }
                if (!CouponInfo.CustomerId.HasValue)
                {
                    CouponInfo.CustomerId = 0;
                }
                if (CouponInfo.LimitAmount == null || CouponInfo.LimitAmount <= 0)
                {
                    CouponInfo.LimitAmount = 0;
                }
                // A null UsefulLife becomes 0, so Convert.ToInt64 below yields 0 and a UsefulLife
                // grant would begin and end at the same moment.
                if (CouponInfo.UsefulLife == null )
                {
                    CouponInfo.UsefulLife = 0;
                }
                List<string> cls = new List<string>();
                if (!string.IsNullOrWhiteSpace(CouponInfo.CustomerIds))
                {
                    cls = CouponInfo.CustomerIds.Split(',').ToList();
                    CouponInfo.CustomerIds = null;
                }
                // Runs before the date checks so the model sent to the update already has Number
                // "0" and InitialNumber set to the list size for customer-specified coupons.
                if (!string.IsNullOrWhiteSpace(CouponInfo.ClaimantLimit) && CouponInfo.ClaimantLimit == ClaimantLimit.CustomerSpecified)
                {
                    if (cls != null && cls.Count > 0)
                    {
                        CouponInfo.Number = "0";
                        CouponInfo.InitialNumber =cls.Count.ToString();

                    }
                }

                if (!string.IsNullOrWhiteSpace(CouponInfo.BegDate) && !string.IsNullOrWhiteSpace(CouponInfo.EndDate))
                {
                    if (Convert.ToDateTime(CouponInfo.BegDate) > Convert.ToDateTime(CouponInfo.EndDate))
                    {
                        throw new Exception("结束日期不可小于开始时间！");
                    }
                }

                if (CouponInfo.CouponAmount == null || CouponInfo.CouponAmount <= 0)
                {
                    throw new Exception("优惠券的面值不可小于等于零！");
                }

                // Loads the stored coupon by Id only. An AuditStatus of 1 (issued) blocks any
                // edit; the coupon must be withdrawn through AuditCoupon first.
                var CouponModel = QueryCoupon(new CouponInfoModel { Id = CouponInfo.Id }).FirstOrDefault();
                if (CouponModel.AuditStatus == 1)
                {
                    throw new Exception("已发放优惠券不可修改！");
                }

                var strSql = new SearchFormateModel();
                strSql = CommonFunctionHelper.GetSearchFormate<CouponInfoModel>(CouponInfo);
                if (strSql == null)
                {
                    throw new Exception("数据不能为空");
                }
                // The WHERE clause of the update is built from PKField, so an update without a key
                // is refused instead of running unrestricted.
                if (string.IsNullOrWhiteSpace(strSql.PKField)) throw new Exception("更新时不能没有主键！");
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (conn.State == System.Data.ConnectionState.Closed) conn.Open();
                    tran = conn.BeginTransaction();
                    var udpate = $@"Update T_BD_CouponINFO set {strSql.UpdateField}
                                                            where  {strSql.PKField};";
                    // The number of affected rows from this update decides at the end whether the
                    // whole transaction commits.
                    int AffectedRow = conn.Execute(udpate, CouponInfo, tran);
                    // Every existing grant for this coupon is deleted whatever the claimant limit
                    // is. Grants are then rebuilt only from cls, so an edit with an empty customer
                    // list leaves the coupon with no grants.
                    udpate = $@"delete T_BD_CUSTOMER_COUPON where FCOUPONId = @CouponId; ";
                    var delete = conn.Execute(udpate, new { CouponId =CouponInfo.Id }, tran);

                    // In UsefulLife mode, the coupon-level dates are cleared, because each grant
                    // carries its own window computed from UsefulLife.
                    if (CouponInfo.UseTimeLimit == UseTimeLimit.UsefulLife)
                    {
                        udpate = $@"Update T_BD_CouponINFO set FENDDATE=null,FBEGDATE=null 
                                                            where  {strSql.PKField};";
                        var update = conn.Execute(udpate, CouponInfo, tran);
                    }
                  
                    if (!string.IsNullOrWhiteSpace(CouponInfo.ClaimantLimit) && CouponInfo.ClaimantLimit == ClaimantLimit.CustomerSpecified)
                    {
                        if (cls != null && cls.Count > 0)
                        {
                            CustomerCouponModel customerCoupon = new CustomerCouponModel();
                            customerCoupon.CouponId = CouponInfo.Id;
                            customerCoupon.CreaterId = CouponInfo.CreaterId;
                            // Rebuilt grants are marked as not disabled. AddCoupon leaves this
                            // field unset.
                            customerCoupon.IsDisable = "0";

                            if (CouponInfo.UseTimeLimit == UseTimeLimit.ActivitiesCoupon)
                            {
                                customerCoupon.BegDate = CouponInfo.BegDate;
                                customerCoupon.EndDate = CouponInfo.EndDate;
                            }
                            else if (CouponInfo.UseTimeLimit == UseTimeLimit.UsefulLife)
                            {
                                var usefulLife = Convert.ToInt64(CouponInfo.UsefulLife);
                                customerCoupon.BegDate = DateTime.Now.ToString();
                                customerCoupon.EndDate = DateTime.Now.AddDays(usefulLife).ToString();

                            }

                            // Same per-customer insert as in AddCoupon. A non-numeric entry throws
                            // and prevents the commit.
                            foreach (var item in cls)
                            {

                                customerCoupon.CustomerId = Convert.ToInt64(item);

                                SearchFormateModel strCustomerCouponModel = CommonFunctionHelper.GetSearchFormate<CustomerCouponModel>(customerCoupon);
                                udpate = $@"insert T_BD_CUSTOMER_COUPON {strCustomerCouponModel.InsertField} values {strCustomerCouponModel.InsertValue};SELECT SCOPE_IDENTITY()";
                                int CustomerCouponFId = conn.QueryFirstOrDefault<int>(udpate, customerCoupon, tran);
                            }
                        }
                    }
                    // The commit happens only if the coupon update touched a row. Otherwise, false
                    // is returned, and the delete and inserts are discarded with the uncommitted
                    // transaction.
                    if (AffectedRow > 0)
                    {
                        tran.Commit();
                        return true;
                    }
                    return false;
                }
            }
            catch (Exception err)
            {

                // Wraps the error the same way as AddCoupon, including the "already issued"
                // refusal.
                throw new Exception("错误信息：" + err.Message);
            }

        }
        /// <summary>
        ///  删除优惠券管理
        /// </summary>
        public static bool DeleteCoupon(BatchCouponInfoModel batchCouponInfo)
        {
            // All reads and the delete run in one transaction, so the checks and the delete see
            // the same state.
            System.Data.IDbTransaction tran = null;
            try
            {
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (conn.State == System.Data.ConnectionState.Closed) conn.Open();
                    tran = conn.BeginTransaction();
                    // Loads the requested coupons with their total grant count and their count of
                    // grants that have a waybill. Dapper expands @Ids into an IN list from the
                    // collection.
                    var update = $@"select t1.UseTimeLimit,t1.BegDate,t1.EndDate,t2.ReceivedCount,t2.UsedCount,t1.ClaimantLimit,t1.Number,t1.Id 
                                           ,t1.UsefulLife ,t1.CustomerId,t1.Name,t1.AuditStatus    from V_BD_CouponINFO t1 
                                    left join ( select FCOuponId ,count(FID) as ReceivedCount,count(FWAYBILLID) as UsedCount from  T_BD_CUSTOMER_COUPON group by FCOUPONID)
                                    t2 on t2.FCOUPONID=t1.ID  where t1.Id in @Ids";
                    var CouponInfos = conn.Query<CouponInfoModel>(update, new { Ids = batchCouponInfo.CouponIds }, tran, buffered: true).ToList();
                    // An empty result means none of the requested ids exist.
                    if (CouponInfos == null || CouponInfos.Count == 0)
                    {
                        throw new Exception("所选择的优惠券不存在或已删除");
                    }
                    // Ids of the rows actually found, with a null Id read as 0, are used for the
                    // comparison below.
                    List<long> ids = CouponInfos.Select(i => i.Id.GetValueOrDefault()).ToList();

                    //3、计算出差异
                    var notExistIds = batchCouponInfo.CouponIds.Except(ids).ToList();
                    //4、判断是否有差异
                    if (notExistIds != null && notExistIds.Count > 0)
                    {
                        // Any requested id that was not found rejects the whole batch. For
                        // example, with ids 3, 4 and 7 requested and only 3 and 4 found, nothing
                        // is deleted.
                        throw new Exception("所选择的优惠券部分不存在或已删除");
                    }
                    // Issued coupons (AuditStatus 1) cannot be deleted. The error lists their
                    // names, joined by commas.
                    var EffectiveCouponInfos = CouponInfos.Where(i => i.AuditStatus == 1).ToList();
                    if (EffectiveCouponInfos != null && EffectiveCouponInfos.Count > 0)
                    {
                        var NameList = EffectiveCouponInfos.Select(i => i.Name).ToList();
                        throw new Exception($@"所选择的优惠券{string.Join(",", NameList.ToArray())}已发放不可删除！");
                    }

                    // Only coupon rows are deleted; grant rows in T_BD_CUSTOMER_COUPON are not
                    // touched here. @CouponIds is bound from the batch model's CouponIds property.
                    update = $@"delete T_BD_CouponINFO where FId in @CouponIds; ";
                    // Commits only when at least one row was deleted; otherwise the uncommitted
                    // transaction is discarded and false is returned.
                    int AffectedRow = conn.Execute(update, batchCouponInfo, tran);
                    if (AffectedRow > 0)
                    {
                        tran.Commit();
                        return true;
                    }
                    return false;
                }

            }
            catch (Exception err)
            {

                throw new Exception("错误信息：" + err.Message);
            }


        }

        /// <summary>
        ///  查询优惠券管理
        /// </summary>
        public static List<CouponInfoModel> QueryCoupon(CouponInfoModel CouponInfo, UserSession userSession = null)
        {
            List<CouponInfoModel> lists = new List<CouponInfoModel>();
            try
            {
                // The search fragments come from the model's filled properties. When PKField is
                // present, only the Id filter is used and QueryField is ignored.
                var searchEntity = CommonFunctionHelper.GetSearchFormate<CouponInfoModel>(CouponInfo);
                string strWHere = " 1=1 ";
                if (!string.IsNullOrWhiteSpace(searchEntity.PKField))
                {
                    strWHere += $@" and a.Id=@Id";
                }
                else if (!string.IsNullOrWhiteSpace(searchEntity.QueryField)) strWHere += " and a." + searchEntity.QueryField;

                // BegEndDate must have the form "start - end", since both halves are indexed. A
                // value without " - " throws IndexOutOfRangeException, which is wrapped. Quotes
                // are doubled before the halves are placed in the SQL literal.
                if (!string.IsNullOrWhiteSpace(CouponInfo.BegEndDate))
                {
                    var BegEndDates = CouponInfo.BegEndDate.Split(new string[] { " - " }, StringSplitOptions.None);
                    var begDate = BegEndDates[0].Replace("'", "''");
                    var endDate = BegEndDates[1].Replace("'", "''");
                    // DATEDIFF(dd, CreateDate, begin) <= 0 keeps rows created on or after the
                    // begin day, and DATEDIFF(..., end) >= 0 keeps rows created on or before the
                    // end day. Both ends therefore include whole days, whatever the time of
                    // creation.
                    strWHere += $@" and DATEDIFF(dd,CreateDate,'{begDate}')<=0 and DATEDIFF(dd,CreateDate,'{endDate}')>=0 ";

                }
                if (!string.IsNullOrWhiteSpace(CouponInfo.Keywords))
                {

                    // Wraps the keyword in % for a contains match. This changes the caller's
                    // model, so passing the same model again wraps it twice.
                    CouponInfo.Keywords = $@"%{CouponInfo.Keywords}%";
                    strWHere += $@" and Name like @Keywords";
                }

                if (userSession != null)
                {
                    // AllCompany is a comma list turned into a quoted IN list: "A,B" becomes
                    // "A','B" and then ('A','B') inside the literal.
                    var allCompany = userSession.AllCompany.Replace("'", "''").Replace(",", "','");
                    strWHere += $@" and CompanyId in ('{allCompany}') ";
                }

                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // The newest coupons come first. The model itself is the parameter object, so
                    // @Id and @Keywords bind from its properties.
                    var query = $@"select * from V_BD_CouponINFO a where {strWHere} order by CREATEDATE desc";
                    lists = conn.Query<CouponInfoModel>(query, CouponInfo).ToList();
                    return lists;
                }
            }
            catch (Exception err)
            {
                throw new Exception("错误信息：" + err.Message);
            }

        }

        /// <summary>
        ///  查询领用优惠券管理
        /// </summary>
        public static List<ReceivedCouponModel> QueryReceivedCoupon(ReceivedCouponModel receivedCouponModel, UserSession userSession = null)
        {
            List<ReceivedCouponModel> lists = new List<ReceivedCouponModel>();
            try
            {
                string strWHere = " 1=1 ";
                // Parameters are taken from the model's properties, with extra ones added below.
                var parameters = new DynamicParameters(receivedCouponModel);
                if (!string.IsNullOrWhiteSpace(receivedCouponModel.CreateDate))
                {
                    // CreateDate holds "from - to". The from part is spliced in with doubled
                    // quotes, and the to part is bound as @CreateDateTo. A single date with no
                    // separator sets only the lower bound.
                    var CreateDates = receivedCouponModel.CreateDate.Split(new string[] { " - " }, StringSplitOptions.None);
                    var begDate = CreateDates[0].Replace("'", "''");
                    strWHere += $@" and DATEDIFF(dd,a.FCreateDate,'{begDate}')<=0 ";
                    if (CreateDates.Length > 1)
                    {
                        strWHere += " and DATEDIFF(dd,a.FCreateDate,@CreateDateTo)>=0 ";
                        parameters.Add("CreateDateTo", CreateDates[1]);
                    }
                    // The date text is cleared before the model is turned into search fields
                    // below.
                    receivedCouponModel.CreateDate = null;
                }
                var searchEntity = CommonFunctionHelper.GetSearchFormate<ReceivedCouponModel>(receivedCouponModel);
                // The primary-key case filters on a.FId. Otherwise the query fragment gets the
                // "a.F" prefix, matching the F-prefixed columns of the grant table.
                if (!string.IsNullOrWhiteSpace(searchEntity.PKField))
                {
                    strWHere += $@" and a.FId=@Id";
                }
                else if (!string.IsNullOrWhiteSpace(searchEntity.QueryField)) strWHere += " and a.F" + searchEntity.QueryField;
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // IsUsed is the waybill id, or 0 when none is set. Style 20 formats dates as
                    // yyyy-mm-dd hh:mi:ss and style 23 as yyyy-mm-dd, both as text.
                    var query = $@"select a.FID Id, FCOUPONID CouponId,a.FCUSTOMERID CustomerId ,b.FNUMBER CustomerNumber,
                                                Convert(nvarchar,a.FCREATEDATE,20) CreateDate,isnull(FWAYBILLID,0) IsUsed,Convert(nvarchar,FENDDATE,23) EndDate,
                                                isnull(FISDISABLE,0) IsDisable,Convert(nvarchar,FDISABLEDATE,20) DisableDate from T_BD_CUSTOMER_COUPON a 
                                                left join T_BD_CUSTOMER b on b.FId=a.FCUSTOMERID  where {strWHere} order by CREATEDATE desc";
                    lists = conn.Query<ReceivedCouponModel>(query, parameters).ToList();
                    return lists;
                }
            }
            catch (Exception err)
            {
                throw new Exception("错误信息：" + err.Message);
            }

        }

        /// <summary>
        /// 作废客户优惠券
        /// </summary>
        public static bool CancelCustomerCoupon(UserSession userSession, ForbiddenModel forbiddenModel)
        {
            bool result = false;
            try
            {
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // Finds any selected grant that is used (a nonzero waybill) or whose end day
                    // is before today. A null end date is read as today, so such a grant never
                    // counts as expired.
                    var sql = $@"select FID as Id from T_BD_CUSTOMER_COUPON a where FId in @Ids 
                                                and (isnull(FWAYBILLID,0)<>0 or datediff(d,isnull(a.FENDDATE,getdate()),getdate())>0);";
                    List<string> exists = conn.Query<string>(sql, new { Ids = forbiddenModel.IdCollection }, buffered: true).ToList();
                    // A single used or expired grant in the selection rejects the whole request.
                    if (exists != null && exists.Count > 0)
                    {
                        throw new Exception("选择的领取记录已使用或已过期不可作废！");
                    }
                    // Sets the disabled flag to the requested status and records who changed it
                    // and when.
                    sql = $@"Update T_BD_CUSTOMER_COUPON set FISDISABLE=@ForbidStatus
                                                                ,FDISABLEID=@ForbidderId,FDISABLEDATE=getdate()
                                                                where  FID in @Ids;";

                    // Runs without a transaction: the check and this update are separate
                    // statements. The result is true when at least one grant row changed.
                    int Affected = conn.Execute(sql, new { ForbidderId = userSession.UserId, ForbidStatus = forbiddenModel.Status, Ids = forbiddenModel.IdCollection });
                    result = Affected > 0 ? true : false;
                }
            }
            catch (Exception ex)
            {
                // Rethrows the same exception object, so callers see the original type, unlike the
                // wrapped errors elsewhere in this class.
                throw ex;
            }
            return result;

        }

        /// <summary>
        /// 审核优惠券
        /// </summary>
        public static bool AuditCoupon(UserSession userSession, AuditCouponModel auditCouponModel)
        {
            bool result = false;
            System.Data.IDbTransaction tran = null;
            try
            {
                // A null model or an empty id collection is rejected before any connection is
                // opened.
                if (auditCouponModel == null || auditCouponModel.IdCollection.Count == 0)
                    throw new Exception("Id不允许为空！");
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (conn.State == System.Data.ConnectionState.Closed) conn.Open();
                    tran = conn.BeginTransaction();
                    string sql = "";
                    // The grant counts here include only grants that are used or not disabled, so
                    // disabled unused grants do not block withdrawal. UsedCount counts non-null
                    // waybill ids.
                    sql = $@"select t1.UseTimeLimit,t1.BegDate,t1.EndDate,t2.ReceivedCount,t2.UsedCount,t1.ClaimantLimit,t1.Number,t1.Id 
                                           ,t1.UsefulLife ,t1.CustomerId,t1.Name from V_BD_CouponINFO t1 
                                    left join ( select FCOuponId ,count(FID) as ReceivedCount,count(FWAYBILLID) as UsedCount from  T_BD_CUSTOMER_COUPON where (isnull(FWAYBILLID,0)>0 or isnull(FISDISABLE,0)=0) group by FCOUPONID)
                                    t2 on t2.FCOUPONID=t1.ID  where t1.Id in @Ids";
                    var CouponInfos = conn.Query<CouponInfoModel>(sql, new { Ids = auditCouponModel.IdCollection }, tran, buffered: true).ToList();
                    // Customer-specified coupons are set aside because their grants are created
                    // with the coupon and must be enabled or disabled together with it.
                    var CustomerSpecified = CouponInfos.Where(i => i.ClaimantLimit == ClaimantLimit.CustomerSpecified).ToList();
                    // AuditStatus 0 withdraws an issued coupon. This is refused once any grant has
                    // been used. It is also refused once any grant exists on a coupon that is not
                    // customer-specified, because those grants come from customer claims.
                    if (auditCouponModel.AuditStatus == 0)
                    {
                        //判断优惠券是否使用，否则不可取消发放
                        var UsedInfos = CouponInfos.Where(i => i.UsedCount > 0).ToList();
                        if (UsedInfos != null && UsedInfos.Count > 0)
                        {
                            throw new Exception("优惠券已有客户领取并使用，不可取消发放");

                        }
                        var ReceivedInfos = CouponInfos.Where(i => i.ReceivedCount > 0 && i.ClaimantLimit != ClaimantLimit.CustomerSpecified).ToList();
                        if (ReceivedInfos != null && ReceivedInfos.Count > 0)
                        {
                            throw new Exception("优惠券已有客户领取，不可取消发放");

                        }
                    }
                    // Applies to both issuing and withdrawing. The end date parses to midnight and
                    // is compared with the current time, so a coupon ending today already fails
                    // here later in that day, even though AddCoupon accepted it.
                    foreach (var CouponInfo in CouponInfos)
                    {
                        if (!string.IsNullOrWhiteSpace(CouponInfo.EndDate))
                        {
                            if (Convert.ToDateTime(CouponInfo.EndDate) < DateTime.Now)
                            {
                                throw new Exception($@"优惠券{CouponInfo.Name}到期日期小于当前日期不可发放");

                            }
                        }
                    }

                    // Grant rows follow the coupon's state: issuing (status 1) sets FISDISABLE to
                    // 0, and any other status sets it to 1. ModifierId is passed but not used in
                    // this statement.
                    if (CustomerSpecified != null && CustomerSpecified.Count > 0)
                    {
                        List<long> CustomerSpecifiedIds = CustomerSpecified.Select(i => i.Id.GetValueOrDefault()).ToList();
                        sql = $@"update T_BD_CUSTOMER_COUPON set FISDISABLE=@AuditStatus 
                                                        where FCOUPONID in @Ids";
                        int AffectRows = conn.Execute(sql, new { Ids = CustomerSpecifiedIds, AuditStatus = auditCouponModel.AuditStatus == 1 ? 0 : 1, ModifierId = userSession.UserId }, tran);
                    }
                    // Records the new audit status, the modifier and the time for every requested
                    // id, including ids that the query above did not find.
                    sql = $@"Update T_BD_CouponINFO set FAUDITSTATUS=@AuditStatus
                                                                ,FMODIFIERID=@ModifierId,FMODIFYDATE=getdate()
                                                                where  FID in @Ids;";

                    int Affected = conn.Execute(sql, new { ModifierId = userSession.UserId, AuditStatus = auditCouponModel.AuditStatus, Ids = auditCouponModel.IdCollection }, tran);

                    // Commits regardless of the affected count. The return value reports only
                    // whether any coupon row changed.
                    tran.Commit();

                    result = Affected > 0 ? true : false;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return result;

        }

        /// <summary>
        /// Lets a customer claim one coupon. It creates a grant row with the coupon's validity
        /// window and lowers the coupon's remaining Number by one, all in one transaction.
        /// </summary>
        public static bool ReceiveCoupon(CustomerCouponModel customerCouponModel)
        {
            System.Data.IDbTransaction tran = null;
            try
            {
                if (customerCouponModel == null)
                {
                    throw new Exception("关联内容不能为空！");
                }
                // Both the customer id and the coupon id must be present and positive.
                if (customerCouponModel.CustomerId == null || customerCouponModel.CustomerId <= 0)
                {
                    throw new Exception("客户不能为空！");
                }
                if (customerCouponModel.CouponId == null || customerCouponModel.CouponId <= 0)
                {
                    throw new Exception("优惠券不能为空！");
                }
                
                // Reads the current coupon state outside the transaction. The remaining Number
                // must parse as a positive Int32, so customer-specified coupons saved with Number
                // "0" cannot be claimed here.
                var CouponInfo = QueryCoupon(new Model.CouponInfoModel { Id = customerCouponModel.CouponId }).FirstOrDefault();
                if (string.IsNullOrWhiteSpace(CouponInfo.Number) || !(Convert.ToInt32(CouponInfo.Number) > 0))
                {
                    throw new Exception("优惠券已领取完了！");
                }
                // Only issued coupons (AuditStatus 1) can be claimed.
                if (CouponInfo != null && (CouponInfo.AuditStatus == null || CouponInfo.AuditStatus != 1))
                {
                    throw new Exception("优惠券未发放。");
                }
                // Same validity rule as AddCoupon, but compared against string literals rather
                // than the UseTimeLimit constants.
                if (CouponInfo.UseTimeLimit == "ActivitiesCoupon")
                {
                    customerCouponModel.BegDate = CouponInfo.BegDate;
                    customerCouponModel.EndDate = CouponInfo.EndDate;
                }
                else if (CouponInfo.UseTimeLimit == "UsefulLife")
                {
                    var usefulLife = Convert.ToInt64(CouponInfo.UsefulLife);
                    customerCouponModel.BegDate = DateTime.Now.ToString();
                    customerCouponModel.EndDate = DateTime.Now.AddDays(usefulLife).ToString();

                }

                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (conn.State == System.Data.ConnectionState.Closed) conn.Open();
                    tran = conn.BeginTransaction();
                    string queryStr = string.Empty;
                    var strSql = new SearchFormateModel();
                    // The grant insert is built from the caller's model after its dates have been
                    // filled in above.
                    strSql = CommonFunctionHelper.GetSearchFormate<CustomerCouponModel>(customerCouponModel);
                    if (strSql == null)
                    {
                        throw new Exception("数据不能为空");
                    }
                    // The duplicate check, the insert and the decrement run under the lock, so two
                    // threads of this process cannot both pass the duplicate check for the same
                    // customer.
                    lock (receiveCouponLock)
                    {
                        // The two ids are concatenated into the SQL text rather than bound as
                        // parameters.
                        queryStr = @"Select FID as Id From T_BD_CUSTOMER_COUPON  Where  FCOUPONID = " + customerCouponModel.CouponId + "  And FCUSTOMERID = " + customerCouponModel.CustomerId;

                        var existingCoupon = conn.Query<CouponInfoModel>(queryStr, null, tran, buffered: true).ToList().FirstOrDefault();
                        // A customer may hold at most one grant per coupon.
                        if (existingCoupon != null && existingCoupon.Id > 0)
                        {
                            throw new Exception("不允许重复领取优惠券");
                        }

                        queryStr = $@"insert T_BD_CUSTOMER_COUPON {strSql.InsertField} values {strSql.InsertValue};SELECT SCOPE_IDENTITY()";
                        // SCOPE_IDENTITY() returns the new grant id; 0 means no row was reported.
                        int FId = conn.QueryFirstOrDefault<int>(queryStr, customerCouponModel, tran);
                        if (FId > 0)
                        {
                            // The FNUMBER>0 guard keeps the stock from going below zero. If
                            // another claim took the last unit, no row changes, false is returned,
                            // and the uncommitted grant insert is discarded.
                            queryStr = $@"update T_BD_CouponINFO set FNUMBER=FNUMBER-1 where FID=@CouponId and FNUMBER>0;";
                            int AffectedRow = conn.Execute(queryStr, new { CouponId = customerCouponModel.CouponId }, tran);
                            if (AffectedRow > 0)
                            {
                                tran.Commit();
                                return true;
                            }
                            return false;
                        }
                        return false;
                    }
                }
            }
            catch (Exception err)
            {
                // Wraps errors with an "err:" prefix instead of the prefix used in the other
                // methods.
                throw new Exception("err:" + err.Message);
            }
        }

        /// <summary>
        /// 查询客户优惠券管理
        /// </summary>
        public static List<CustomerCouponDetailsModel> QueryCouponbyCustomer(CustomerCouponDetailsModel customerCouponDetails, UserSession userSession = null)
        {
            List<CustomerCouponDetailsModel> lists = new List<CustomerCouponDetailsModel>();
            // Checked outside the try, so this error reaches the caller unwrapped.
            if (customerCouponDetails.CustomerId == null || customerCouponDetails.CustomerId <= 0)
            {
                throw new Exception("请传入客户");
            }

            try
            {
                // The base condition lets every later filter start with "and".
                string strWHere = $@" 1=1 ";

                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    string query = "";
                    // The CanReceive case combines two kinds of coupon: issued Unlimited coupons
                    // and issued Newcustomer coupons whose end day is not past. A null end date
                    // counts as today and passes.
                    if (customerCouponDetails.Status == Model.CouponStatus.CanReceive)
                    {
                        if (userSession != null)
                        {
                            var allCompany = userSession.AllCompany.Replace("'", "''").Replace(",", "','");
                            strWHere += $@" and CompanyId in ('{allCompany}') ";
                        }

                        // Unlimited rows carry WaybillCount 0. Newcustomer rows carry this
                        // customer's waybill count, so they appear only for customers with no
                        // waybills. Coupons without remaining stock, or already claimed by this
                        // customer, are left out. Customer-specified coupons never appear in this
                        // list.
                        strWHere += $@" and Number >0 and isnull(WaybillCount,0)=0 and CouponId not in (select FCouponId from T_BD_CUSTOMER_COUPON where FCUstomerId=@CustomerId )";
                        // With platform "count", no query runs here. A single model is returned
                        // whose platform property holds the count SQL, with the status embedded as
                        // a quote-doubled literal.
                        if (customerCouponDetails.platform == "count")
                        {
                            var status = $"{customerCouponDetails.Status}".Replace("'", "''");
                            CustomerCouponDetailsModel customerCouponDetailsAll = new CustomerCouponDetailsModel();
                            customerCouponDetailsAll.platform = $@"select '{status}' as Status, count(1) as CouponCount  from (
                                    select a.FCUSTOMERID as  CustomerId,a.FID AS CouponId,Convert(nvarchar,a.FBEGDATE,23) AS BegDate
	                                    ,Convert(nvarchar,a.FENDDATE,23) AS EndDate  ,a.FCURRENCYID as CurrencyId,a.FCompanyId as CompanyId,
                                    a.FNumber as CouponNumber, a.FNAME as CouponName,a.FCouponAmount CouponAmount,a.FUseRestriction UseRestriction,
                                    a.FLimitAmount LimitAmount,a.FClaimantLimit as ClaimantLimit,a.FUseTimeLimit UseTimeLimit,a.FUsefulLife UsefulLife,
                                    a.FNUMBER as Number,0 WaybillCount
                                    from T_BD_CouponINFO  a where a.FAUDITSTATUS=1 
                                    and FCLAIMANTLIMIT='Unlimited' and datediff(d,isnull(a.FENDDATE,getdate()),getdate())<=0
                                    union 
                                    select a.FCUSTOMERID as  CustomerId,a.FID AS CouponId,Convert(nvarchar,a.FBEGDATE,23) AS BegDate
	                                    ,Convert(nvarchar,a.FENDDATE,23) AS EndDate  ,a.FCURRENCYID as CurrencyId,a.FCompanyId as CompanyId,
                                    a.FNumber as CouponNumber, a.FNAME as CouponName,a.FCouponAmount CouponAmount,a.FUseRestriction UseRestriction,
                                    a.FLimitAmount LimitAmount,a.FClaimantLimit as ClaimantLimit,a.FUseTimeLimit UseTimeLimit,a.FUsefulLife UsefulLife,
                                    a.FNUMBER as Number,(select Count(1) from T_SAL_WAYBILL where FCUstomerId=@CustomerId group by FCUSTOMERID ) as WaybillCount
                                    from T_BD_CouponINFO  a 
                                    where a.FAUDITSTATUS=1 and FCLAIMANTLIMIT='Newcustomer' and datediff(d,isnull(a.FENDDATE,getdate()),getdate())<=0 )as t1 
                                    where {strWHere}  ";
                            lists.Add(customerCouponDetailsAll);
                            return lists;
                        }
                        // Returns the claimable coupons ordered by EndDate. EndDate is text in
                        // style 23 (yyyy-mm-dd), so the text order matches date order.
                        query = $@"select CouponId,BegDate,EndDate,CouponNumber , CouponName,CouponAmount,UseRestriction,
                                    LimitAmount,ClaimantLimit, UseTimeLimit,UsefulLife from (
                                    select a.FCUSTOMERID as  CustomerId,a.FID AS CouponId,Convert(nvarchar,a.FBEGDATE,23) AS BegDate
	                                    ,Convert(nvarchar,a.FENDDATE,23) AS EndDate  ,a.FCURRENCYID as CurrencyId,a.FCompanyId as CompanyId,
                                    a.FNumber as CouponNumber, a.FNAME as CouponName,a.FCouponAmount CouponAmount,a.FUseRestriction UseRestriction,
                                    a.FLimitAmount LimitAmount,a.FClaimantLimit as ClaimantLimit,a.FUseTimeLimit UseTimeLimit,a.FUsefulLife UsefulLife,
                                    a.FNUMBER as Number,0 WaybillCount
                                    from T_BD_CouponINFO  a where a.FAUDITSTATUS=1 
                                    and FCLAIMANTLIMIT='Unlimited' and datediff(d,isnull(a.FENDDATE,getdate()),getdate())<=0
                                    union 
                                    select a.FCUSTOMERID as  CustomerId,a.FID AS CouponId,Convert(nvarchar,a.FBEGDATE,23) AS BegDate
	                                    ,Convert(nvarchar,a.FENDDATE,23) AS EndDate  ,a.FCURRENCYID as CurrencyId,a.FCompanyId as CompanyId,
                                    a.FNumber as CouponNumber, a.FNAME as CouponName,a.FCouponAmount CouponAmount,a.FUseRestriction UseRestriction,
                                    a.FLimitAmount LimitAmount,a.FClaimantLimit as ClaimantLimit,a.FUseTimeLimit UseTimeLimit,a.FUsefulLife UsefulLife,
                                    a.FNUMBER as Number,(select Count(1) from T_SAL_WAYBILL where FCUstomerId=@CustomerId group by FCUSTOMERID ) as WaybillCount
                                    from T_BD_CouponINFO  a
                                    where a.FAUDITSTATUS=1 and FCLAIMANTLIMIT='Newcustomer' and datediff(d,isnull(a.FENDDATE,getdate()),getdate())<=0 )as t1 
                                    where {strWHere}  order by t1.EndDate";
                    }

                    else
                    {
                        // Every other status reads this customer's own grants joined to their
                        // coupons, and filters on the F-prefixed company column.
                        if (userSession != null)
                        {
                            var allCompany = userSession.AllCompany.Replace("'", "''").Replace(",", "','");
                            strWHere += $@" and FCompanyId in ('{allCompany}') ";
                        }
                        // The base conditions require a grant for this customer on a coupon whose
                        // audit status is 1. A status value that matches none of the branches
                        // below keeps only these conditions.
                        strWHere += $@"and b.FCUSTOMERID=@CustomerId and isnull(FCouponId,0)>0 and isnull(a.FAUDITSTATUS,0)=1";

                        if (customerCouponDetails.Status == Model.CouponStatus.Usable)
                        {
                            if (customerCouponDetails.WaybillId != null)
                            {
                                // Usable grants end today or later and have no waybill. When a
                                // WaybillId is given, grants already attached to that waybill are
                                // also kept. A null grant end date makes datediff null and
                                // excludes the row.
                                strWHere += $@" and isnull(FCouponId,0)>0  and  datediff(d,b.FENDDATE,getdate())<=0 and (isnull(FWAYBILLID,0)=0 or isnull(FWAYBILLID,0)=@WaybillId)";
                            }
                            else
                            {

                                strWHere += $@" and isnull(FCouponId,0)>0 and  datediff(d,b.FENDDATE,getdate())<=0 and isnull(FWAYBILLID,0)=0";

                            }
                        }
                        else if (customerCouponDetails.Status == Model.CouponStatus.Used)
                        {
                            // Used grants are those attached to any waybill, whatever their dates.
                            strWHere += $@" and isnull(FCouponId,0)>0 and isnull(FWAYBILLID,0)>0 ";
                        }
                        else if (customerCouponDetails.Status == Model.CouponStatus.Expired)
                        {
                            // Expired grants have an end day before today and no waybill attached.
                            strWHere += $@" and isnull(FCouponId,0)>0 and datediff(d,b.FENDDATE,getdate())>0 and isnull(FWAYBILLID,0)=0";
                        }

                        // Same count behavior as in the CanReceive case, built on the grant join
                        // with the same filters.
                        if (customerCouponDetails.platform == "count")
                        {
                            var status = $"{customerCouponDetails.Status}".Replace("'", "''");
                            CustomerCouponDetailsModel customerCouponDetailsAll = new CustomerCouponDetailsModel();
                            customerCouponDetailsAll.platform = $@"select '{status}' as Status, count(1) as CouponCount  from T_BD_CouponINFO a left join T_BD_CUSTOMER_COUPON b on FCouponId=a.FID 
                                where isnull(b.FISDISABLE,0)=0 and  {strWHere}  ";
                            lists.Add(customerCouponDetailsAll);
                            return lists;
                        }
                        // Disabled grants are excluded. The begin and end dates come from the
                        // grant row, not the coupon, and the rows are ordered by the grant's end
                        // date.
                        query = $@"select a.FCUSTOMERID as  CustomerId,a.FID AS CouponId,Convert(nvarchar,b.FBEGDATE,23) AS BegDate
	                                ,Convert(nvarchar,b.FENDDATE,23) AS EndDate  ,a.FCURRENCYID as CurrencyId,a.FCompanyId as CompanyId,
                                a.FNumber as CouponNumber, a.FNAME as CouponName,a.FCouponAmount CouponAmount,a.FUseRestriction UseRestriction,
                                a.FLimitAmount LimitAmount,a.FClaimantLimit as ClaimantLimit,a.FUseTimeLimit UseTimeLimit,a.FUsefulLife UsefulLife,isnull(b.FWAYBILLID,0) WaybillId
                                    from T_BD_CouponINFO a left join T_BD_CUSTOMER_COUPON b on FCouponId=a.FID 
                                where isnull(b.FISDISABLE,0)=0 and {strWHere} order by b.FENDDATE";
                    }

                    // The model is the parameter object, binding @CustomerId and @WaybillId.
                    lists = conn.Query<CustomerCouponDetailsModel>(query, customerCouponDetails).ToList();

                    return lists;

                }
            }
            catch (Exception err)
            {
                throw new Exception("err:" + err.Message);
            }
        }

    }
}
