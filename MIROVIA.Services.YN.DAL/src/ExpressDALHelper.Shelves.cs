/*
 * Resolves and records warehouse shelf positions for parcels stored in T_SAL_DELIVERYEXPRESS.
 * PutOnShelf checks that every scanned parcel has the in-stock status and, for most login
 * companies, that the shelf exists in T_BD_SHELF. It then stamps the shelf number and put-away
 * time and writes an operation log for each matching parcel row. The query methods suggest a shelf
 * for a parcel, shipping mark or customer: they prefer shelves already used by the same group or
 * customer and fall back to unreferenced shelves from T_BD_SHELF. QueryShelfNO and
 * QueryShelfNOByCustomer delegate the customer step to QueryShelfNOByCustomerId.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dapper;
using MIROVIA.Services.YN.DAL;
using log4net;
using MIROVIA.Services.YN.Library;
using MIROVIA.Services.YN.Model;
using System.Data.SqlClient;
using Newtonsoft.Json;
using System.Data;
using Aliyun.Acs.Core.Http;

namespace MIROVIA.Services.YN.DAL
{
    public partial class ExpressDALHelper
    {
        /// <summary>
        /// 检查货架号是否存在
        /// </summary>
        /// <param name="ShelfNO">货架号</param>
        /// <param name="oDapper">连接对象</param>
        public static void CheckShelfNO(string ShelfNO, SqlConnection oDapper, UserSession userSession)
        {
            //以下公司不需要判断货架是否存在
            if (userSession.LoginCompany != "银合" && userSession.LoginCompany != "ENT" && userSession.LoginCompany != "蓝翼" && userSession.LoginCompany != "鑫宏")
            {

                // A shelf exists when T_BD_SHELF has a row whose FLOCATION equals the given
                // number. The four company names in the condition above skip this check entirely,
                // so for them any shelf number passes.
                var query = string.Format(@"select FLOCATION from T_BD_SHELF where FLOCATION=@ShelfNo");

                var result = "";
                // When the caller supplies a connection, the lookup reuses it. With null, a
                // connection is built from ConfigHelper's connection string and disposed at the
                // end of the using block.
                if (oDapper != null)
                {
                    result = oDapper.Query<string>(query, new { ShelfNo = ShelfNO }).FirstOrDefault();
                }
                else
                {
                    using (SqlConnection sqlConnection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                    {
                        result = sqlConnection.Query<string>(query, new { ShelfNo = ShelfNO }).FirstOrDefault();
                    }
                }

                // FirstOrDefault yields null when no row matches, and a blank FLOCATION is treated
                // the same way. Both cases raise the 'does not exist' exception instead of
                // returning a flag.
                if (string.IsNullOrWhiteSpace(result))
                {
                    throw new Exception(string.Format("货架号：{0}不存在，请核查", ShelfNO));
                }
            }
        }
        /// <summary>
        /// 上架
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="onShelfModel"></param>
        /// <returns></returns>
        public static bool PutOnShelf(UserSession userSession, OnShelfModel onShelfModel)
        {
            // The whole request is logged before validation, so rejected requests also reach the
            // log.
            logger.Info(StringUtils.JsonToString(onShelfModel));
            var blResult = false;

            // Validation failures are thrown as plain Exception messages and rethrown by the
            // catch. Callers therefore get false only when the update touched no rows.
            try
            {
                // A blank shelf number, a null collection and an empty collection are all rejected
                // before any connection is opened.
                if (string.IsNullOrWhiteSpace(onShelfModel.ShelfNO) || onShelfModel.ExpressCollection == null || onShelfModel.ExpressCollection.Count == 0)
                {
                    throw new Exception("上架操作，货架号和快递单号不允许为空，请核查！");
                }
                using (SqlConnection oDapper = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    var query = string.Format(@"select FEXPRESSNO as ExpressNO,FID as Id,FCUSTOMERID as CustomerID 
                                                         ,Fremarks as Remarks   from T_SAL_DELIVERYEXPRESS
                                                                where FEXPRESSNO in @ExpressNO and FSTATUS=@Status");
                    //判断快递单号是否存在，且包裹状态是已入库

                    List<string> expressNOs = onShelfModel.ExpressCollection.Select(i => i.ExpressNO).Distinct().ToList();
                    // Dapper expands the list into an IN clause. Only rows whose FSTATUS equals
                    // ExpressStatus.Instock come back, so a number that exists in another status
                    // counts as missing below.
                    var existsExpressModels = oDapper.Query<ExpressModel>(query, new { ExpressNO = expressNOs, Status = ExpressStatus.Instock }).ToList();

                    List<string> existsExpressNOs = existsExpressModels.Select(i => i.ExpressNO).Distinct().ToList();

                    // Except yields the requested numbers that have no in-stock row. For example,
                    // scanning A, B and C when only A and C are in stock gives [B]. The whole
                    // batch is then refused, so nothing is shelved unless every number is valid.
                    var errorExpressNOs = expressNOs.Except(existsExpressNOs).ToList();

                    if (errorExpressNOs != null && errorExpressNOs.Count > 0)
                    {
                        throw new Exception(string.Format("快递单号：{0}包裹状态不是已入库，请核查！已入库状态的包裹才能上架。", string.Join(";", errorExpressNOs)));
                    }

                    //指定公司不需要验证货架
                    if (userSession.LoginCompany != "银合" && userSession.LoginCompany != "ENT" && userSession.LoginCompany != "蓝翼" && userSession.LoginCompany != "鑫宏")
                    {
                        // This is the same shelf test as CheckShelfNO, run inline on this method's
                        // connection and skipped for the same four companies.
                        query = string.Format(@"select FLOCATION from T_BD_SHELF where FLOCATION=@ShelfNo");
                        var result = oDapper.Query<string>(query, new { ShelfNo = onShelfModel.ShelfNO }).FirstOrDefault();
                        if (string.IsNullOrWhiteSpace(result))
                        {
                            throw new Exception(string.Format("货架号：{0}不存在，请核查", onShelfModel.ShelfNO));
                        }
                    }

                    // Sets the shelf and put-away time on every row whose number is in the
                    // request, with no status filter. The earlier check guarantees each number has
                    // at least one in-stock row.
                    query = string.Format(@"update T_SAL_DELIVERYEXPRESS set FMODIFYDATE=getdate(),FMODIFIERID=@ModifierId
                                                        ,FSHELFNO=@ShelfNO,FPUTAWAYDATE=getdate()
                                                        where FEXPRESSNO in @ExpressNO;");
                    // This list is not de-duplicated, which makes no difference inside IN.
                    var intResult = oDapper.Execute(query, new
                    {
                        ModifierId = userSession.UserId,
                        ShelfNO = onShelfModel.ShelfNO,
                        ExpressNO = onShelfModel.ExpressCollection.Select(i => i.ExpressNO).ToList()
                    });
                    // Execute returns the affected row count. Success means at least one row
                    // changed, and the count can exceed the number of scanned parcels when a
                    // number has several rows.
                    blResult = intResult > 0;

                    //多个，因为可能同时扫码上架多个包裹
                    foreach (var item in existsExpressModels)
                    {
                        #region 操作日志
                        // A fresh single-entry list is built per in-stock row, so
                        // WriteOperateLog_E runs once per row on the same connection. Each entry
                        // points at that row's Id and carries the full request as JSON.
                        var operationLog = new List<OperationLogModel>();
                        operationLog.Add(new OperationLogModel()
                        {
                            UserId = userSession.UserId,
                            BillId = item.Id,
                            TableName = DBTableName.DeliveryExpress,
                            OperateDate = DateTime.Now.ToString(),
                            OperateType = OperationLogType.RelateCustomer,
                            Contents = string.Format("快递{0}上架到{1}", item.ExpressNO, onShelfModel.ShelfNO),
                            JsonData = JsonConvert.SerializeObject(onShelfModel),
                            Remarks = ""
                        });
                        CommonDALHelper.WriteOperateLog_E(operationLog, oDapper, null);
                        #endregion
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return blResult;
        }
        /// <summary>
        /// 根据快递单号获取货架
        /// </summary>
        /// <param name="ExpressNO"></param>
        /// <returns>返回根据会员编号查找的历史货架 </returns>
        public static List<WayBillExpressModel> QueryShelfNO(string ExpressNO)
        {
            var result = new List<WayBillExpressModel>();
            if (string.IsNullOrWhiteSpace(ExpressNO))
            {
                throw new Exception("快递单号不可为空");
            }
            try
            {
                using (SqlConnection oDapper = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // Lists every shelf used by any parcel of the same customer, excluding blank
                    // shelves, as one row per shelf, customer and parcel number, newest
                    // modification first. When the parcel's customer is null, the IN subquery
                    // matches nothing and the list is empty.
                    var query = string.Format(@"select  FSHELFNO as ShelfNo,Max(a.FMODIFYDATE) as ModifyDate,a.FCUSTOMERID CustomerId,FEXPRESSNO ExpressNO,b.FNUMBER as CustomerNumber
                                                    from T_SAL_DELIVERYEXPRESS a 
                                                     left join T_BD_Customer b on a.FCUSTOMERID=b.FID
                                                where  (a.FCUSTOMERID in (
                                                                select FCUSTOMERID from T_SAL_DELIVERYEXPRESS where FEXPRESSNO=@ExpressNO)  
                                                                and FSHELFNO<>''  --and FSHIPPINGMARKSID>0 
                                                                )  group by a.FSHELFNO,a.FCUSTOMERID,FEXPRESSNO,b.FNUMBER
                                                                order by ModifyDate desc;");

                    result = oDapper.Query<WayBillExpressModel>(query, new { ExpressNO = ExpressNO }).ToList();
                    // When there is no history, a placeholder row carrying only the parcel number
                    // is added, so the steps below always have a result[0] to fill.
                    if (result.Count == 0)
                    {
                        result.Add(new WayBillExpressModel() { ExpressNO = ExpressNO });
                    }

                    // The row for this exact parcel that already has a shelf is preferred.
                    // Otherwise the most recently modified row, result[0], is used, and it may
                    // belong to another parcel of the same customer.
                    var currentModel = result.Where(w => w.ExpressNO == ExpressNO && !string.IsNullOrWhiteSpace(w.ShelfNO)).FirstOrDefault();

                    var currentModelResult = currentModel ?? result[0];

                    // Rows from the query always have a non-empty shelf, so this branch mainly
                    // serves the placeholder row.
                    if (string.IsNullOrWhiteSpace(currentModelResult.ShelfNO))
                    {
                        if (currentModelResult.CustomerId == null || currentModelResult.CustomerId <= 0)
                        {
                            // Free shelves are T_BD_SHELF locations that no parcel row references,
                            // plus any shelf in the '无会员' area whether used or not. The first row
                            // is taken with no ORDER BY, so which shelf comes back is not fixed.
                            query = string.Format(@"select bs.FLOCATION as Location,bs.FAREA as Area,sd.FShelfNo Shelf from  T_BD_SHELF bs left join T_SAL_DELIVERYEXPRESS sd on sd.FShelfNo=bs.FLOCATION
                                            where isnull(sd.FShelfNo,'')='' or bs.FAREA='无会员'");

                            var shelfModel = oDapper.Query<V_ShelfModel>(query).FirstOrDefault();
                            currentModelResult.ShelfNO = shelfModel.Location;
                            currentModelResult.CustomerNumber = "";
                            // The row is marked as having no customer, with an empty customer
                            // number and id 0.
                            currentModelResult.CustomerId = 0;
                        }
                        else
                        {
                            // For a known customer, the shelf comes from the first row of
                            // QueryShelfNOByCustomerId. That row can be a bare customer row with
                            // no shelf when the customer has no shelved parcels.
                            var customerModel = QueryShelfNOByCustomerId(currentModelResult.CustomerId.ToString()).FirstOrDefault();
                            currentModelResult.ShelfNO = customerModel.ShelfNO;
                        }
                    }

                    // Writes the chosen row back into the first position, so callers read the
                    // suggestion from result[0]. A row found by the ExpressNO match also stays at
                    // its original index.
                    result[0] = currentModelResult;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return result;
        }

        /// <summary>
        /// 查询会员的历史货架
        /// </summary>
        /// <param name="CustomerId"></param>
        /// <returns></returns>
        public static List<WayBillExpressModel> QueryCustomerHistoricalShelfNo(long CustomerId)
        {
            var result = new List<WayBillExpressModel>();
            // Zero and negative ids are rejected before any query runs.
            if (CustomerId <= 0)
            {
                throw new Exception("客户ID不可为空");
            }
            try
            {
                using (SqlConnection oDapper = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // Returns up to 20 distinct shelves holding this customer's parcels, skipping
                    // statuses 已拣货 and 已出货. Each shelf comes with its parcel count and latest
                    // modification date, newest first.
                    var query = string.Format(@"select top 20 FSHELFNO as ShelfNo,max(a.FMODIFYDATE) as ModifyDate,a.FCUSTOMERID CustomerId,COUNT(FID) ExpressCount
                                                    from T_SAL_DELIVERYEXPRESS a 
                                                where a.FCUSTOMERID= @CustomerId and isnull(a.FSHELFNO,'')<>'' and FSTATUS<>'已拣货' and FSTATUS<>'已出货'
                                                group by FSHELFNO,FCUSTOMERID
                                                order by max(a.FMODIFYDATE) desc;");

                    result = oDapper.Query<WayBillExpressModel>(query, new { CustomerId }).ToList();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return result;
        }

        /// <summary>
        /// 根据唛头号查询货架
        /// </summary>
        /// <param name="Marks"></param>
        /// <returns></returns>
        public static List<WayBillExpressModel> QueryShelfNOByMarks(string Marks)
        {
            var result = new List<WayBillExpressModel>();
            if (string.IsNullOrWhiteSpace(Marks))
            {
                throw new Exception("唛头不可为空");
            }
            try
            {
                using (SqlConnection oDapper = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // Finds the customers owning parcels with this mark, then lists each non-empty
                    // shelf and mark pair across all their parcels, newest creation first. An
                    // unknown mark gives an empty list.
                    var query = string.Format(@"select  FSHELFNO as ShelfNo,a.FMARKS as ShippingMarksNumber,Max(a.FCreateDate) as CreateDate from T_SAL_DELIVERYEXPRESS a 
                                                where  a.FCUSTOMERID in (select FCUSTOMERID from T_SAL_DELIVERYEXPRESS where FMarks=@Marks) 
                                                                and isnull(FSHELFNO,'')<>''   group by a.FSHELFNO,a.FMARKS
                                                                order by CreateDate desc;");

                    result = oDapper.Query<WayBillExpressModel>(query, new { Marks = Marks }).ToList();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return result;
        }

        /// <summary>
        /// 根据客户编号查询货架
        /// </summary>
        /// <param name="Customer"></param>
        /// <returns></returns>
        public static List<WayBillExpressModel> QueryShelfNOByCustomer(string Customer)
        {
            var result = new List<WayBillExpressModel>();
            if (string.IsNullOrWhiteSpace(Customer))
            {
                throw new Exception("唛头不可为空");
            }
            try
            {
                string customerId = "";
                List<V_ShelfModel> shelfModels = new List<V_ShelfModel>();
                using (SqlConnection oDapper = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    //获取客户ID
                    var query = string.Format(@"select FID from T_BD_CUSTOMER where FNUMBER=@Customer or Convert(varchar,FID)=@Customer;");
                    // The input may be either the customer number or the id as text. The first
                    // matching FID is kept as a string, and null means no customer matched.
                    customerId = oDapper.Query<string>(query, new { Customer }).FirstOrDefault();

                    //获取货架
                    //获取无会员货架
                    query = string.Format(@"select bs.FLOCATION as Location,bs.FAREA as Area,sd.FShelfNo Shelf from  T_BD_SHELF bs left join T_SAL_DELIVERYEXPRESS sd on sd.FShelfNo=bs.FLOCATION
                                            where isnull(sd.FShelfNo,'')='' or bs.FAREA='无会员'");

                    // All free shelves are loaded up front, using the same query as in
                    // QueryShelfNO. Both branches below can then pick from them after the
                    // connection is closed.
                    shelfModels = oDapper.Query<V_ShelfModel>(query).ToList();
                }

                //如果是会员唛头
                if (!string.IsNullOrWhiteSpace(customerId))
                {
                    // A matched customer gets the result of QueryShelfNOByCustomerId. Its first
                    // row is either a shelf the customer already uses or a bare customer row with
                    // no shelf.
                    result = QueryShelfNOByCustomerId(customerId);
                }
                //如果是会员唛头
                if (!string.IsNullOrWhiteSpace(customerId) && result != null && string.IsNullOrWhiteSpace(result[0].ShelfNO) && shelfModels != null && shelfModels.Count > 0)
                {
                    // When that first row has no shelf, the customer is given the first shelf
                    // outside the '无会员' area that no parcel references.
                    var w1 = shelfModels.Where(w => w.Area != "无会员" && string.IsNullOrWhiteSpace(w.Shelf) && !string.IsNullOrWhiteSpace(w.Location)).FirstOrDefault();
                    if (w1 != null)
                    {
                        result[0].ShelfNO = w1.Location;
                    }
                }

                if (string.IsNullOrWhiteSpace(customerId) && shelfModels != null && shelfModels.Count > 0)
                {
                    // With no customer match, the first unreferenced '无会员' shelf is preferred.
                    // Failing that, any '无会员' shelf is used even if parcels sit on it.
                    var w2 = shelfModels.Where(w => w.Area == "无会员" && string.IsNullOrWhiteSpace(w.Shelf) && !string.IsNullOrWhiteSpace(w.Location)).FirstOrDefault();
                    if (w2 == null)
                    {
                        w2 = shelfModels.Where(w => w.Area == "无会员" && !string.IsNullOrWhiteSpace(w.Location)).FirstOrDefault();
                    }

                    if (w2 != null)
                    {
                        // The answer is a single row with CustomerId 0. If no '无会员' shelf exists,
                        // the list stays empty.
                        var w3 = new WayBillExpressModel()
                        {
                            CustomerId = 0,
                            ShelfNO = w2.Location
                        };
                        result.Add(w3);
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
        /// 根据会员ID查询货架
        /// </summary>
        /// <param name="CustomerId"></param>
        /// <returns></returns>
        public static List<WayBillExpressModel> QueryShelfNOByCustomerId(string CustomerId)
        {
            var result = new List<WayBillExpressModel>();
            if (string.IsNullOrWhiteSpace(CustomerId))
            {
                throw new Exception("会员Id不可为空");
            }
            try
            {
                // The shelf-history query runs only when the cached support info for "KWTJ" has an
                // entry with IsDefault "1" whose Number is also "KWTJ". Otherwise the method goes
                // straight to the customer lookup.
                var SupportInfo = CommonCache.GetSupportInfoByNumber("KWTJ");
                var kwtjSupport = SupportInfo.Where(i => i.IsDefault == "1").FirstOrDefault();
                using (SqlConnection oDapper = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    var query = "";
                    if (kwtjSupport != null)
                    {
                        if (kwtjSupport.Number == "KWTJ")
                        {
                            // Matches the id as text or the customer number, and ignores parcels
                            // with no shelf or in FinishPacking status. Rows are grouped per mark,
                            // customer and shelf, and the group whose earliest parcel is most
                            // recent comes first.
                            query = string.Format(@"select  a.ShelfNo,a.CustomerNumber as ShippingMarksNumber,min(a.CreateDate) as CreateDate,a.CustomerId,a.CompanyId,a.CustomerName from V_SAL_DELIVERYEXPRESS a 
                                                where (convert(varchar(50),a.CUSTOMERID) =@CustomerId or a.CustomerNumber = @CustomerId) and Isnull(a.ShelfNo,'')<>'' and Status<>@Status  
                                                group by a.MARKS,a.CustomerNumber,a.CustomerId,a.CompanyId, a.ShelfNo,a.CustomerName
                                                                order by CreateDate desc ;");
                            result = oDapper.Query<WayBillExpressModel>(query, new { CustomerId = CustomerId, Status = ExpressStatus.FinishPacking }).ToList();
                        }
                    }


                    // When no shelved parcels are found, or the history query was skipped, the
                    // customer row itself is returned with a blank shelf. An unknown customer
                    // yields an empty list.
                    if (result.Count <= 0)
                    {
                        query = string.Format(@"select a.Number as ShippingMarksNumber,a.Id as CustomerId,a.Company as CompanyId,a.Name CustomerName from V_BD_CUSTOMER a  where  (CONVERT(varchar(50), a.Id) =@CustomerId or a.Number = @CustomerId) 
                                                                order by CreateDate ;");
                        result = oDapper.Query<WayBillExpressModel>(query, new { CustomerId = CustomerId }).ToList();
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
        /// 根据单号所在组获取
        /// </summary>
        /// <param name="ExpressNO"></param>
        /// <returns></returns>
        public static List<WayBillExpressModel> QueryShelfNOByExpressNO(string ExpressNO)
        {
            var result = new List<WayBillExpressModel>();
            try
            {
                using (SqlConnection oDapper = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    var query = "";

                    //只取最早的一个
                    query = string.Format(@"select a.Id as ExpressId,  a.CustomerNumber as ShippingMarksNumber,a.CustomerId as CustomerId,b.FCode CustomerCode,
                                                a.CompanyId as CompanyId,a.Status,GroupId,ChannelNumber, b.FNumber as CustomerNumber,
                                            isnull(PostStationNumber,a.CustomerName) as PostStationNumber,PostStationName 
                                                from V_SAL_DELIVERYEXPRESS a  
                                                left join  T_BD_CUSTOMER b on a.CustomerId  =b.FID                                             
                                                where ExpressNO= @ExpressNO  and Status<>@Status 
                                                                order by CreateDate ;");
                    // Returns every non-FinishPacking row for this parcel number, oldest first, so
                    // result[0] is the earliest record. PostStationNumber falls back to the
                    // customer name when it is null.
                    result = oDapper.Query<WayBillExpressModel>(query, new { ExpressNO = ExpressNO, Status = ExpressStatus.FinishPacking }).ToList();

                    if (result.Count > 0)
                    {
                        // A parcel whose earliest row has no customer is treated as not found. An
                        // empty list is returned, and no photos or shelf are looked up.
                        if (result[0].CustomerId == null || result[0].CustomerId <= 0)
                        {
                            result = new List<WayBillExpressModel>();
                        }
                    }
                    if (result.Count > 0)
                    {
                        query = string.Format(@"select a.FID as Id,FIMAGEURI as ImageUri from T_SAL_DELIVERYEXPRESS_I a  
                                        where FEXPRESSID=@Id;");
                        // Photos are attached to the earliest row only, keyed by its ExpressId.
                        result[0].expressPhotoModels = oDapper.Query<ExpressPhotoModel>(query, new { Id = result[0].ExpressId }).ToList();

                        //根据包裹所在组找货架号
                        if (result[0].GroupId > 0)
                        {
                            // A group match takes precedence: a shelved, non-FinishPacking parcel
                            // in the same GroupId supplies the shelf and post station, and the
                            // method returns at once, skipping the customer step. With no ORDER
                            // BY, which group row comes first is not fixed.
                            query = string.Format(@"select a.ShelfNo,CustomerNumber as ShippingMarksNumber,min(a.CreateDate) as CreateDate,
                                        CustomerId as CustomerId,b.FCode CustomerCode,a.CompanyId,GroupId,b.FNumber as CustomerNumber
                                        ,ChannelNumber,PostStationNumber from V_SAL_DELIVERYEXPRESS a
                                        left join  T_BD_CUSTOMER b on a.CustomerId  =b.FID    
                                        where Isnull(a.ShelfNo,'')<>'' and Status<>@Status and GroupId = @GroupId
                                        group by a.MARKS,a.CustomerNumber,b.FCode,a.CompanyId,a.CustomerId, a.ShelfNo,GroupId,a.ChannelNumber,PostStationNumber,b.FNUMBER");
                            var result2 = oDapper.Query<WayBillExpressModel>(query, new { Status = ExpressStatus.FinishPacking, GroupId = result[0].GroupId }).ToList();
                            if (result2 != null && result2.Count > 0)
                            {
                                result[0].ShelfNO = result2[0].ShelfNO;
                                result[0].PostStationNumber = result2[0].PostStationNumber;
                                return result;
                            }
                        }

                        //会员货架优先 
                        if (result[0].CustomerId > 0)
                        {
                            // Otherwise the first shelved, non-FinishPacking parcel of the same
                            // customer supplies the shelf. Only ShelfNO is copied, so
                            // PostStationNumber keeps the parcel's own value.
                            query = string.Format(@"select a.ShelfNo,CustomerNumber as ShippingMarksNumber,min(a.CreateDate) as CreateDate,
                                        CustomerId as CustomerId,b.FCode CustomerCode,a.CompanyId,GroupId,b.FNumber as CustomerNumber
                                        ,ChannelNumber,PostStationNumber from V_SAL_DELIVERYEXPRESS a
                                        left join  T_BD_CUSTOMER b on a.CustomerId  =b.FID    
                                        where Isnull(a.ShelfNo,'')<>'' and Status<>@Status and CustomerId = @CustomerId
                                        group by a.MARKS,a.CustomerNumber,b.FCode,a.CompanyId,a.CustomerId, a.ShelfNo,GroupId,a.ChannelNumber,PostStationNumber,b.FNUMBER");
                            var result3 = oDapper.Query<WayBillExpressModel>(query, new { Status = ExpressStatus.FinishPacking, CustomerId = result[0].CustomerId }).ToList();

                            if (result3 != null && result3.Count > 0)
                            {
                                // If neither the group step nor the customer step finds a shelf,
                                // result[0].ShelfNO stays unset, because the first query does not
                                // select it.
                                result[0].ShelfNO = result3[0].ShelfNO;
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
    }
}
