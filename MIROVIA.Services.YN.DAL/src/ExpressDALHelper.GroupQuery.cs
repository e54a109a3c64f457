/*
 * Reads and writes parcel records in SQL Server through Dapper, opening a new SqlConnection in
 * each method. The group query turns the filter fields of an ExpressModel into a WHERE fragment
 * plus bound parameters, clearing each field it handles before the shared search-format helper
 * sees the model. The by-id query reuses QueryExpressSpeed and then loads that parcel's volume
 * rows. AddLargeExpress inserts or updates one row per entry number inside a single transaction,
 * and QueryLargeExpress fills in a port and salesperson only when the shipping mark leads to
 * exactly one of each. DownloadExpressLabel reads label data and then raises print counters.
 */
using Dapper;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;
using MIROVIA.Services.YN.Model;
using System.Data;
using System.Data.Common;
using MIROVIA.Services.YN.Library;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MIROVIA.Services.YN.DAL
{
    public partial class ExpressDALHelper
    {
        /// <summary>
        /// 查询当前账号可查到的所有小货快递单
        /// 如果CustomerNumber不为空那么就按客户账号筛选
        ///如果companyId不为空，就按公司ID筛选
        /// </summary>
        /// <param name="expressModel"></param>
        /// <returns></returns>
        public static List<ExpressModel> QueryGroupExpress(ExpressModel expressModel,UserSession userSession = null)
        {
            List<ExpressModel> expressModelsResult = new List<ExpressModel>();
            try
            {
                // Holds the parameters for the conditions built by hand below; the model's own
                // properties are merged into it just before the query runs.
                DynamicParameters queryParams = new DynamicParameters();

                //先把质检状态拿出来，如果有就要用in
                string statusParam = "";
                // Status is moved out of the model so it can be matched as a list with IN rather
                // than as one value. The caller's object is changed, because its Status is set to
                // null here.
                if (expressModel != null && !string.IsNullOrWhiteSpace(expressModel.Status))
                {
                    statusParam = expressModel.Status;
                    expressModel.Status = null;
                }
                //请求有公司选项，那么参数放公司ID
                string companyParam = "";
                if(expressModel != null)
                {
                    // Company is taken whenever the model is non-null, even if blank, and then
                    // cleared; a blank value later adds no condition.
                    companyParam = expressModel.Company;
                    expressModel.Company = null;
                }
                //请求有业务员，那么参数放业务员ID
                string salerParam = "";
                // SaleerId is nullable, and a null does not compare as greater than zero, so no
                // salesperson filter is taken for it.
                if (expressModel != null && expressModel.SaleerId > 0)
                {
                    salerParam = expressModel.SaleerId.ToString();
                    expressModel.SaleerId = null;
                }
                //请求有订单类型，那么参数放订单类型
                string orderTypeParam = "";
                if (expressModel != null && !string.IsNullOrWhiteSpace(expressModel.OrderType))
                {
                    orderTypeParam = expressModel.OrderType;
                    expressModel.OrderType = null;
                }

                //请求有入库日期
                string storageDateParam = "";
                // From here on expressModel is read without a null check, so callers must pass a
                // non-null model.
                if (!string.IsNullOrWhiteSpace(expressModel.StorageDate))
                {
                    storageDateParam = expressModel.StorageDate;
                    expressModel.StorageDate = null;
                }

                // " 1=1 " lets every later condition be appended with a leading " and ", whichever
                // of them apply.
                string sqlStr = " 1=1 ";


                // ShelfStatus "0" keeps rows with no shelf number (null or empty) and "1" keeps
                // rows that have one. Any other value adds nothing, and the field is cleared in
                // every case.
                if (!string.IsNullOrEmpty(expressModel.ShelfStatus))
                {
                    if (expressModel.ShelfStatus == "0")
                    {
                        sqlStr = sqlStr + string.Format(" and isnull(a.ShelfNO,'')='' ");
                    }
                    else if (expressModel.ShelfStatus == "1")
                    {
                        sqlStr = sqlStr + string.Format(" and isnull(a.ShelfNO,'')<>'' ");
                    }
                    expressModel.ShelfStatus = null;
                }
                //根据查询实体构建
                SearchFormateModel searchFormateModel = CommonFunctionHelper.GetSearchFormate(expressModel);
                //是否需要明细查询
                if (!string.IsNullOrWhiteSpace(searchFormateModel.PKField))
                {
                    //按主键查询
                    sqlStr = sqlStr + string.Format(" and Id=@Id");
                }
                else if (!string.IsNullOrWhiteSpace(searchFormateModel.QueryField))
                    //普通查询
                    sqlStr = sqlStr + " and " + searchFormateModel.QueryField;

                //如果进行了关键字搜索,那么其他查询条件就不能再用了
                if (!string.IsNullOrWhiteSpace(expressModel.Keywords))
                {
                    // A keyword search drops both the creation-date and storage-date ranges;
                    // status, salesperson, order type and company filters still apply.
                    expressModel.BegEndDate = null;
                    storageDateParam = null;
                }
                //这里面是日期筛选
                if (!string.IsNullOrWhiteSpace(expressModel.BegEndDate))
                {
                    // BegEndDate must read "start - end". Splitting on " - " turns "A - B" into
                    // ["A","B"]; a value without the separator leaves one element, so reading
                    // index 1 throws.
                    string[] tempStr = expressModel.BegEndDate.Split(new string[] { " - " }, StringSplitOptions.None);
                    // DATEDIFF(dd,CreateDate,@BegDateParam)<=0 means the creation day is on or
                    // after the start day, and the second test means it is on or before the end
                    // day. Both bounds are inclusive whole days, and the time of day is ignored.
                    sqlStr = sqlStr + string.Format(" and DATEDIFF(dd,CreateDate,@BegDateParam)<=0 and DATEDIFF(dd,CreateDate,@EndDateParam)>=0 ");
                    queryParams.Add("BegDateParam", tempStr[0]);
                    queryParams.Add("EndDateParam", tempStr[1]);
                }
                //这里面是入库日期筛选
                if (!string.IsNullOrWhiteSpace(storageDateParam))
                {
                    string[] tempStr = storageDateParam.Split(new string[] { " - " }, StringSplitOptions.None);
                    // Same inclusive day-range test, applied to StorageDate, with its own
                    // parameter names so it can be combined with the creation-date range.
                    sqlStr = sqlStr + string.Format(" and DATEDIFF(dd,StorageDate,@StorageBegDateParam)<=0 and DATEDIFF(dd,StorageDate,@StorageEndDateParam)>=0 ");
                    queryParams.Add("StorageBegDateParam", tempStr[0]);
                    queryParams.Add("StorageEndDateParam", tempStr[1]);
                }

                //这里进行关键字搜索
                if (!string.IsNullOrWhiteSpace(expressModel.Keywords))
                {
                    // The keyword is wrapped as %keyword% for a contains-style LIKE. It stays on
                    // the model, so it reaches the SQL through the model properties merged at the
                    // end.
                    expressModel.Keywords = string.Format("%{0}%", expressModel.Keywords);
                    // sqlStr is passed by reference so the helper can extend the condition text
                    // for this form number.
                    string keywordCondition2 = CommonFunctionDALHelper.GetKeywordsSearchCondition(FormNumber.QueryExpress, ref sqlStr);
                }



                //如果有状态值传过来，那么就使用状态值 独立作为筛选条件
                if (!string.IsNullOrWhiteSpace(statusParam))
                {

                    // Dapper expands an enumerable parameter used with IN into one parameter per
                    // element. For example, "1,3" becomes Status in (@p1,@p2) with the values "1"
                    // and "3".
                    sqlStr = sqlStr + string.Format(" and Status in @StatusParamList ");
                    queryParams.Add("StatusParamList", statusParam.Split(','));
                }

                //业务员筛选
                if (!string.IsNullOrWhiteSpace(salerParam))
                {

                    // Rows whose customer has no salesperson (null or 0) are kept alongside the
                    // rows of the requested salesperson.
                    sqlStr = sqlStr + string.Format(" and (t1.SaleerId =@SalerParam or isnull(t1.SaleerId,0)=0)");
                    queryParams.Add("SalerParam", salerParam);
                }
                //订单类型筛选
                if (!string.IsNullOrWhiteSpace(orderTypeParam))
                {
                    // The literal "集运运单" acts as a group: it matches every row whose OrderType is
                    // not "传统运单", including rows with no order type. Any other value must match
                    // exactly.
                    if (orderTypeParam == "集运运单")
                    {
                        sqlStr = sqlStr + string.Format(" and isnull(OrderType,'') <>'传统运单'");

                    }
                    else
                    {
                        sqlStr = sqlStr + string.Format(" and OrderType =@OrderTypeParam");
                        queryParams.Add("OrderTypeParam", orderTypeParam);
                    }

                }

                //公司查询
                if (!string.IsNullOrWhiteSpace(companyParam) && (!expressModel.CustomerId.HasValue || expressModel.CustomerId <= 0))
                {
                    // Applies only when no positive CustomerId is given. companyParam is a
                    // comma-separated id list, so "2,5" yields CompanyId in (2,5).
                    sqlStr = sqlStr + string.Format(" and CompanyId in @CompanyParamList ");
                    queryParams.Add("CompanyParamList", companyParam.Split(','));

                }

                // With a session and no specific customer, rows are limited to the session's
                // AllCompany list, but rows with no company (null or 0) still pass. This stacks
                // with the company filter above, so both conditions must hold.
                if (userSession != null && (!expressModel.CustomerId.HasValue || expressModel.CustomerId <= 0))
                {
                    sqlStr = sqlStr + string.Format(" and (CompanyId in @AllCompanyParamList or isnull(CompanyId,0)=0) ");
                    queryParams.Add("AllCompanyParamList", userSession.AllCompany.Split(','));
                }

                //是否需要追加当前状态条件和时间排序条件
                CommonFunctionDALHelper.GetDefaultProcessStatus(expressModel.FormNO, ref sqlStr);

                //连接数据库
                using (SqlConnection db = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    //Sql语句（末尾记得加;,或者在代码末尾加-1）
                    string sql = string.Format(@"select isnull(ImageId,'0') as ImageId,Id,CustomerId,CustomerName,CustomerNumber,Marks,ExpressNO,ShelfNO,Status,ImageUri,Remarks,OrderType,ExpressCompany
                                                ,GoodsName,GoodsNatureId,GoodsNatureName,BatchNumber,RejectStatus,isnull(b.Weight,0) as Weight,isnull(b.Volume,0) as Volume,isnull(b.QTY,1) as QTY,IsForecast
                                                ,RelMarksUserId,RelMarkDate,PackingUserId,PackingDate,StuffUserId,StuffDate,CreaterId,CreateDate,PrintCount
                                                ,ModifierId,ModifyDate,ExpressType,PaidAmount,StorageDate,PutawayDate,DeliveryDate,OrderNumber,OrderStatus,PCS,GoodsValue
                                                ,b.Volume*(1+isnull(t1.AdditionCoefficient,0)*0.01) as CustomerVolume,a.ModifyName,t1.SaleerId,CompanyName,IsOrder,PostStationName,GroupId
                                                from V_SAL_DeliveryExpress a left join 
                                                (select FEXPRESSID,sum(isnull(FWEIGHT,0)) as Weight, sum(isnull(FVOLUME,0)) as Volume,sum(isnull(FQTY,0)) as QTY from T_SAL_DELIVERYEXPRESS_V group by FEXPRESSID) b
                                                    on b.FEXPRESSID =a.Id left join (select FAdditionCoefficient as AdditionCoefficient,FId,FSALEERID as SaleerId from T_BD_CUSTOMER) as t1 on a.CustomerId=t1.FID 
                                                    left join (select FEXPRESSID, max(FID) as ImageId from T_SAL_DELIVERYEXPRESS_I group by FEXPRESSID) as c on a.Id=c.FEXPRESSID 
                                                where ISNULL(ExpressCompany,'')<>'自送' and  {0} order by Id Desc ;", sqlStr);

                    // Merging the model adds its remaining properties as parameters. This is how
                    // @Id, the keyword pattern and anything named in the generic query condition
                    // get their values; the fields moved out above are null by now.
                    queryParams.AddDynamicParams(expressModel);
                    // The query drops rows whose ExpressCompany is "自送" (null counts as empty and
                    // is kept). It sums weight, volume and quantity over each parcel's volume
                    // rows, with QTY defaulting to 1 when there are none, and takes the highest
                    // image row id, or "0", as ImageId. The customer coefficient scales volume as
                    // a percentage: volume 2 with coefficient 10 gives 2 × 1.1 = 2.2.
                    expressModelsResult = db.Query<ExpressModel>(sql, queryParams).ToList();
                }
            }
            catch (Exception ex)
            {
                // Every failure goes back to the caller; nothing is logged or swallowed here.
                throw ex;
            }
            return expressModelsResult;
        }



        /// <summary>
        /// 按快递Id查询快递单的具体信息
        /// </summary>
        /// <param name="ExpressId"></param>
        /// <returns></returns>
        public static ExpressModel QueryExpressById(long? ExpressId)
        {
            ExpressModel result = new ExpressModel();
            try
            {
                // A null id is rejected with an exception before any database work.
                if (!ExpressId.HasValue)
                {
                    throw new Exception("传入参数不对，快递Id必传！");
                }
                int totalRowsCount = 0;
                ExpressModel expressModel = new ExpressModel() { Id = ExpressId.Value };
                //只查询一个
                expressModel.page = 1;
                expressModel.limit = 1;
                // The paged QueryExpressSpeed is reused with page 1 and limit 1, so only the row
                // matching Id comes back. totalRowsCount is required by that signature and is not
                // read afterwards.
                result = QueryExpressSpeed(expressModel, ref totalRowsCount).FirstOrDefault();


                // When no row matches, null is returned and the volume rows are not loaded.
                if (result != null)
                {
                    //连接数据库
                    using (SqlConnection db = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                    {
                        //分单
                        //Sql语句（末尾记得加;,或者在代码末尾加-1）
                        string sql2 = string.Format(@"select FID as Id,FEXPRESSID as ExpressId,FLENGTH as Length,FWIDTH as Width,FHEIGHT as Height
								,FVOLUME as Volume,FWEIGHT as Weight,FQTY as QTY,FISFULLVOLUME as IsFullVolume 

									from T_SAL_DELIVERYEXPRESS_V
									where FEXPRESSID=@ExpressId ;");

                        result.VolumeCollection = new List<ExpressVModel>();

                        // Loads every dimension row stored for this parcel, so VolumeCollection
                        // may be empty.
                        result.VolumeCollection = db.Query<ExpressVModel>(sql2, new { ExpressId = ExpressId }).ToList();

                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return result;
        }

        /// <summary>
        /// 按主键集合，查询快递单的具体信息(用于发货申请)
        /// </summary>
        /// <param name="IdCollection"></param>
        /// <returns></returns>
        public static List<ExpressModel> QueryApplyforShipmentDetail(List<string> IdCollection)
        {
            List<ExpressModel> expressModelsResult = new List<ExpressModel>();
            try
            {
                //连接数据库
                using (SqlConnection db = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    //Sql语句（末尾记得加;,或者在代码末尾加-1）
                    string sql = string.Format(@"select b.Length,b.Width,b.Height,a.FID Id,a.FCustomerId CustomerId,bc.FNAME CustomerName,bc.FNUMBER CustomerNumber,a.FMARKS Marks
                        ,a.FEXPRESSNO ExpressNO,a.FSTATUS Status,a.FREMARKS Remarks,a.FGOODSNAME GoodsName,a.FQTY QTY,a.FPCS PCS,a.FVolume Volume,a.FWEIGHT Weight
                        --,GoodsNatureId,GoodsNatureName,b.FQTY as Qty,CompanyName,CompanyId,GoodsValue
                        --,RelMarksUserId,RelMarkDate,PackingUserId,PackingDate,StuffUserId,StuffDate
                        ,a.FCreaterId CreaterId,Convert(nvarchar,a.FCreateDate,20) CreateDate
                        ,a.FModifierId ModifierId,Convert(nvarchar,a.FMODIFYDATE,20) ModifyDate--,ExpressType,PaidAmount
                        ,Convert(nvarchar,a.FStorageDate,20) StorageDate --,PutawayDate,DeliveryDate
                        ,a.FISFORECAST IsForecast,a.FGOODSVALUE GoodsValue,a.FSUPPLIER Supplier
                        from T_SAL_DeliveryExpress a 
                left join (select FEXPRESSID,sum(FQTY) as FQTY ,max(FLENGTH) Length,max(FWIDTH) Width,max(FHEIGHT) Height from T_SAL_DELIVERYEXPRESS_V group by FEXPRESSID) b on a.FId=b.FEXPRESSID 
                        left join T_BD_CUSTOMER bc on bc.FID=a.FCustomerId
                        where  a.FId in @Id;");

                    // IdCollection is bound as a list, so Dapper expands "a.FId in @Id" into one
                    // parameter per id. The query reads the base table rather than the view and
                    // converts dates with style 20 into "yyyy-mm-dd hh:mi:ss" text. Quantity,
                    // volume and weight come from the parcel row itself, while length, width and
                    // height are the largest found among its volume rows.
                    expressModelsResult = db.Query<ExpressModel>(sql, new { Id = IdCollection }).ToList();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return expressModelsResult;
        }

        /// <summary>
        /// 插入或更新一条快递记录
        /// </summary>
        /// <param name="largeExpressModel"></param>
        /// <returns></returns>
        public static bool AddLargeExpress(LargeExpressModel largeExpressModel, UserSession userSession)
        {
            bool result = false;
            try
            {
                //连接数据库
                using (SqlConnection db = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // The connection is opened explicitly because a transaction can only be
                    // started on an open connection.
                    if (db.State == ConnectionState.Closed) db.Open();
                    //开启事务
                    IDbTransaction tran = db.BeginTransaction();

                    // All entries share one transaction, so the batch is saved together or not at
                    // all.
                    foreach (LargeExpressEntryModel item in largeExpressModel.ExpressCollection)
                    {
                        ExpressModel expressModel = new ExpressModel();
                        // Entries with a blank number are skipped without error.
                        if(string.IsNullOrWhiteSpace(item.ExpressNO))
                        {
                            //快递单为空直接跳过
                            continue;
                        }
                        //根据快递单规则纠正快递单号
                        item.ExpressNO = UpdateExpressNO(item.ExpressNO, userSession);

                        ///先检查是否已经入库了
                        //连接数据库
                        string sql1 = string.Format(@"select FID as Id from T_SAL_DELIVERYEXPRESS where FEXPRESSNO=@ExpressNO and FSTATUS<>@Status;");
                        // Any existing row with this number in a status other than Waitstock
                        // aborts the whole batch. Commit is then never reached, and disposing the
                        // connection rolls back the rows already written for earlier entries.
                        // These reads go through CommonDALHelper, not through tran.
                        List<object> resultObj = CommonDALHelper.QueryData(sql1, new { ExpressNO = item.ExpressNO, Status = ExpressStatus.Waitstock }).ToList();
                        if (resultObj != null && resultObj.Count > 0)
                        {
                            //存在说明已经入库了
                            string strResult = string.Format("快递单{0}已入库！", item.ExpressNO);
                            throw new Exception(strResult);
                        }

                        expressModel.ExpressNO = item.ExpressNO;
                        // Every saved entry gets Instock status and the literal type "小件货".
                        expressModel.Status = ExpressStatus.Instock;
                        expressModel.ExpressType = "小件货";
                        //检查这个未入库订单是否存在
                        //连接数据库
                        string sql2 = string.Format(@"select FID as Id from T_SAL_DELIVERYEXPRESS where FEXPRESSNO=@ExpressNO  and FSTATUS=@Status ;");
                        List<dynamic> resultObj2 = CommonDALHelper.QueryData(sql2, new { ExpressNO = item.ExpressNO, Status = ExpressStatus.Waitstock }).ToList();
                        // An update happens only when exactly one Waitstock row exists; zero or
                        // several such rows lead to inserting a new row.
                        if (resultObj2 != null && resultObj2.Count == 1)
                        {
                            //如果存在那么就更新
                            expressModel.Id = resultObj2[0].Id;
                            // The found Id is now on the model and is bound as a parameter of the
                            // update, whose WHERE text comes from PKField.
                            SearchFormateModel searchFormateModel = CommonFunctionHelper.GetSearchFormate(expressModel);
                            if (searchFormateModel == null) throw new Exception("插入内容不能为空！");
                            sql1 = string.Format(@"Update T_SAL_DELIVERYEXPRESS set {0}
                                                            where  {1};", searchFormateModel.UpdateField, searchFormateModel.PKField);

                            // Dapper binds the model's properties and runs the update inside the
                            // transaction.
                            int resultEffects = db.Execute(sql1, expressModel, tran);
                            result = resultEffects > 0;
                        }
                        else
                        {
                            SearchFormateModel searchFormateModel = CommonFunctionHelper.GetSearchFormate(expressModel);
                            if (searchFormateModel == null) throw new Exception("插入内容不能为空！");
                            sql1 = string.Format(@"insert T_SAL_DELIVERYEXPRESS {0}
                                                            values {1};SELECT SCOPE_IDENTITY();",
                                                           searchFormateModel.InsertField, searchFormateModel.InsertValue);
                            // SCOPE_IDENTITY() returns the identity generated by this insert, read
                            // back as an int; a positive id counts as success.
                            int resultEffects = db.QueryFirstOrDefault<int>(sql1, expressModel, tran);
                            result = resultEffects > 0;
                        }
                    }
                    // Commit runs once, after all entries. Result then becomes true even if the
                    // collection was empty or a single statement affected no rows.
                    tran.Commit();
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
        /// 查询大货快递单
        /// </summary>
        /// <param name="largeExpressModel"></param>
        /// <returns></returns>
        public static List<V_LargeExpressModel> QueryLargeExpress(LargeExpressModel largeExpressModel)
        {
            List<V_LargeExpressModel> result = new List<V_LargeExpressModel>();
            try
            {
                //根据查询实体构建
                SearchFormateModel searchFormateModel = CommonFunctionHelper.GetSearchFormate(largeExpressModel);

                string sqlStr = " 1=1 ";
                //是否需要明细查询
                if (!string.IsNullOrWhiteSpace(searchFormateModel.PKField))
                {
                    //按主键查询
                    sqlStr = sqlStr + string.Format(" and Id=@Id");
                }
                else if (!string.IsNullOrWhiteSpace(searchFormateModel.QueryField))
                    //普通查询
                    sqlStr = sqlStr + " and " + searchFormateModel.QueryField;

                //连接数据库
                using (SqlConnection db = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    //连接数据库
                    string sql = string.Format(@"select Id,ShippingMarksNO,EntryId,ExpressNO from V_SAL_LargeExpressRecords
                                                                where  {0};", sqlStr);
                    // largeExpressModel itself supplies the parameters, including @Id and any
                    // named in the generic condition.
                    result = db.Query<V_LargeExpressModel>(sql, largeExpressModel).ToList();

                    // The port and salesperson lookup runs only when at least one record came
                    // back. It uses the request's ShippingMarksNO, not the numbers in the returned
                    // rows.
                    if (result != null && result.Count > 0)
                    {
                        //取唛头对应的默认口岸及业务员
                        sql = string.Format(@"select t1.FNUMBER as ShippingMarksNO,t1.FSHIPTOCOUNTRY as Country,t2.FSALEERID as SaleerId 
                                                        from T_BD_SHIPPINGMARKS t1
                                                        inner join T_BD_CUSTOMER t2 on t1.FCUSTOMERID=t2.FID
                                                        where t1.FFORBIDSTATUS=0 and t2.FFORBIDSTATUS=0 and t1.FNUMBER=@ShippingMarksNO;");
                        // Only shipping marks and customers whose FFORBIDSTATUS is 0 take part,
                        // and there may be several mark rows for one number.
                        List<dynamic> tempResult = CommonDALHelper.QueryData(sql, new { ShippingMarksNO = largeExpressModel.ShippingMarksNO }).ToList();
                        if (tempResult != null && tempResult.Count > 0)
                        {
                            //取指定唛头的默认口岸
                            List<dynamic> tempResult3 = tempResult.Select(item => Convert.ToString(item.Country)).Distinct().ToList();
                            // PortId is filled in only when all matching mark rows agree. Two rows
                            // with the same country give one distinct value, which is copied to
                            // every record; two different countries give two values, and PortId is
                            // left unset.
                            if (tempResult3 != null && tempResult3.Count == 1)
                            {
                                //取唯一的口岸
                                foreach (V_LargeExpressModel item in result)
                                {
                                    item.PortId = tempResult3[0];
                                }
                            }

                            //取指定唛头的业务员
                            List<dynamic> tempResult2 = tempResult.Select(item => Convert.ToString(item.SaleerId)).Distinct().ToList();
                            // Same rule for the salesperson, taken from the customer of each
                            // matching mark row.
                            if (tempResult2 != null && tempResult2.Count == 1)
                            {
                                //取唯一的业务员
                                foreach (V_LargeExpressModel item in result)
                                {
                                    item.SalerId = tempResult2[0];
                                }
                            }

                        }
                    }

                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return result;
        }

        /// <summary>
        /// 下载快递标签，并处理打印次数
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="ExpressId"></param>
        /// <returns></returns>
        public static List<Express_LABELModel> DownloadExpressLabel(UserSession userSession, List<long> ExpressId)
        {
            List<Express_LABELModel> result;

            try
            {
                // Reads label rows for the given ids from the label view; Dapper expands the id
                // list for IN.
                string sqlStr = string.Format(" select Id,ExpressNO,DisExpress,CustomerNumber,ShippingMarksNumber,BOXInfo,VolumeInfo,Qty " +
                    " ,PostStationName ,GoodsNatureName,Remarks\r\n                                                                " +
                    "from V_SAL_ExpressLabelData where Id in @ExpressId;");

                //连接数据库
                using (SqlConnection db = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    //打开数据库连接
                    if (db.State == ConnectionState.Closed) db.Open();

                    // Labels are read first, and the counter update runs only after this read
                    // succeeds. The two statements share one connection but no transaction.
                    result = db.Query<Express_LABELModel>(sqlStr, new
                    {
                        ExpressId = ExpressId
                    }).ToList();

                    // Each listed parcel's FPRINTCOUNT rises by one, with null treated as 0. An id
                    // listed twice is matched once by IN, so it still rises by only one.
                    sqlStr = string.Format(@"update T_SAL_DELIVERYEXPRESS set FPRINTCOUNT=isnull(FPRINTCOUNT,0)+1  where FID in @ExpressId");
                    int resultEfect = db.Execute(sqlStr, new
                    {
                        ExpressId = ExpressId
                    });
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return result;
        }
    }
}
