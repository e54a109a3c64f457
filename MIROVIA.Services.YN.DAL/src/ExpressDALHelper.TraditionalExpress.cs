/*
 * Data-access routines for express parcels and their links to waybills, written with Dapper over
 * SQL Server; each database method opens its own connection from the configured connection string.
 * The query methods build a WHERE clause from the search-format helper and add keyword, status,
 * saleer and date pieces, binding their values from the model. AddTraditionalExpress,
 * DelTraditionalExpress and ExpressOffShelf run their writes in one transaction, commit it, and
 * only then refresh waybill or volume statistics outside that transaction. Every method except
 * ExpressOffShelf rethrows errors to its caller; ExpressOffShelf reports the outcome through a
 * response object with code 0 or 1.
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
    public partial class ExpressDALHelper
    {
        /// <summary>
        /// 导出子母单
        /// </summary>
        public static string ExportDeliveryList(UserSession userSession, BatchExpressModel batchExpressModel)
        {
            string resultMsg = "";
            try
            {
                // An empty or missing collection fails here, before any path is built or any file
                // is touched.
                if (batchExpressModel == null || batchExpressModel.ExpressCollection == null || batchExpressModel.ExpressCollection.Count == 0)
                {
                    throw new Exception("传入的参数不对，快单号必传！");
                }
                string kExportFilePath = ConfigHelper.GetConfigValue(ConfigKey.ExportFilePath);
                // The export folder and the template both sit under the configured root, so the
                // ExportFilePath setting alone decides where files go.
                string exportPath = $"{kExportFilePath}\\{ExportFilePath.ExportPath}";
                string templatePath = $"{kExportFilePath}\\{ExportFilePath.DeliveryListTemplate}";//模本地址
                // Clears older content from the export folder before each new export, so that
                // folder does not keep growing between calls.
                FileHelper.DeleteSpecialDirectoryData(exportPath, 5);
                // The file name is a second-resolution timestamp such as yyyyMMddHHmmss.pdf, which
                // is why resultMsg is only a name and not a full path.
                resultMsg = $"{DateTime.Now.ToString("yyyyMMddHHmmss")}.pdf";
                bool result = ExcelHeper.ExportDeliveryList(userSession, templatePath, $"{exportPath}\\{resultMsg}", batchExpressModel.ExpressCollection);
            }
            catch (Exception ex)
            {
                throw ex;
            }


            // Returns just the generated file name; callers must join it with the export folder
            // themselves to locate the file.
            return resultMsg;
        }

        /// <summary>
        /// 卡板设置分组
        /// </summary>
        public static bool SetGroup(UserSession userSession, BatchExpressModel batchExpressModel)
        {
            bool result = false;
            IDbTransaction dbTransaction = null;
            try
            {

                // Both the express id list and a non-blank group name are required; a
                // whitespace-only group name counts as missing.
                if (batchExpressModel == null || batchExpressModel.ExpressCollection == null || batchExpressModel.ExpressCollection.Count == 0 || string.IsNullOrWhiteSpace(batchExpressModel.GroupName))
                {
                    throw new Exception($"传入的参数不对，快递单号和分组号必填! ");
                }
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (conn.State == System.Data.ConnectionState.Closed)
                        conn.Open();
                    // Dapper expands "in @Ids" into one parameter per element of
                    // ExpressCollection, so the update touches only the rows whose FID is in that
                    // list.
                    string sql = $"update T_SAL_DELIVERYEXPRESS set FGROUPNAME=@GROUPNAME where FID in @Ids;";
                    int count = conn.Execute(sql, new { GROUPNAME = batchExpressModel.GroupName, Ids = batchExpressModel.ExpressCollection, UserId = userSession.UserId }, dbTransaction);
                    // Reports true once the update has run, whatever number of rows it changed.
                    result = true;
                }
            }
            catch (Exception e)
            {
                throw e;
            }
            return result;
        }

        /// <summary>
        /// 批量输入查询
        /// </summary>
        public static List<ExpressModel> QueryExpressBatch(BatchExpressModel batchExpressModel)
        {
            List<ExpressModel> result = new List<ExpressModel>();
            try
            {
                if (batchExpressModel == null || batchExpressModel.ExpressCollection == null || batchExpressModel.ExpressCollection.Count == 0)
                {
                    throw new Exception("请批量输入快递单号查询！");
                }
                // The query is built in three parts: this head, a union of one-row selects (one
                // per input number), and a tail that left-joins the view. OperateResult is '1'
                // only for parcels with no order number whose status is Instock or Waitstock;
                // every other case gives 0.
                string cmdText = $"select distinct ta.ExpressNO,ta.sortno,tb.Id,tb.CustomerId,tb.CustomerNumber,tb.CustomerName,tb.Marks,tb.GroupName,tb.Goodsvalue" +
                    $"\r\n                                        ,case when isnull(tb.OrderNumber,'')<>'' then '0' when isnull(tb.Status,'') not  in ('{ExpressStatus.Instock}','{ExpressStatus.Waitstock}') then 0  else  '1'  end as OperateResult" +
                    $"\r\n                                        ,tb.ShelfNO,tb.Status,tb.ImageUri,tb.BatchNumber,tb.ExpressType,tb.PCS  as QTY,tb.Volume,tb.Weight,tb.CompanyName,tb.CompanyId" +
                    $"\r\n                                        , tb.GoodsName, tb.GoodsNatureId, tb.GoodsNatureName,  tb.StorageDate, tb.PutawayDate,tb.OrderNumber,tb.STOCKNAME,tb.StockId" +
                    $"\r\n                                        , tb.DeliveryDate, tb.RejectStatus, tb.RejectDate, tb.Remarks, tb.CreateDate, tb.ModifyDate,  tb.PaidAmount" +
                    $"\r\n                                            from (select * from (";
                DynamicParameters parameters = new DynamicParameters();
                // Tracks the numbers already added after spaces are stripped, so a repeated number
                // becomes only one union branch and keeps the sortno of its first position.
                HashSet<string> addedExpressNos = new HashSet<string>();
                for (int i = 0; i < batchExpressModel.ExpressCollection.Count; i++)
                {
                    if (batchExpressModel.ExpressCollection[i] == null || batchExpressModel.ExpressCollection[i].Trim() == "")
                    {
                        continue;
                    }
                    string expressNo = batchExpressModel.ExpressCollection[i];
                    // Spaces are removed from inside the number as well as from its ends, so "SF
                    // 123" and "SF123" are treated as the same number.
                    expressNo = expressNo.Replace(" ", "").Replace(" ", "").Trim();
                    if (!addedExpressNos.Add(expressNo))
                        continue;
                    // "union" is placed only between branches. The head text contains "ExpressNO"
                    // but not "ExpressNo" (Contains is case-sensitive), so the check turns true
                    // only after a select branch has been appended. Example: input ["A", "", "A",
                    // "B"] gives "select @ExpressNo0 … ,0 union select @ExpressNo3 … ,3"; the
                    // blank entry and the repeated "A" are skipped.
                    if (i > 0)
                    {
                        if (cmdText.Contains("ExpressNo") && !string.IsNullOrWhiteSpace(expressNo))
                        {
                            cmdText += " union ";
                        }
                    }
                    if (!string.IsNullOrWhiteSpace(expressNo))
                    {
                        // The loop index i is used for both the parameter name and sortno, so the
                        // results come back in input order even when some entries were skipped.
                        cmdText += $"select @ExpressNo{i} as ExpressNo ,{i} as sortno";
                        parameters.Add($"ExpressNo{i}", expressNo);
                    }

                }
                // If every entry was blank, no branch was added; the method then fails instead of
                // sending a query with an empty union.
                if (!cmdText.Contains("ExpressNo"))
                {
                    throw new Exception("请批量输入快递单号查询！");
                }
                // A left join keeps a row for each input number that is not found, with null view
                // columns, so callers can see which numbers did not match.
                cmdText += $") as ta) as ta  left join V_SAL_DeliveryExpress tb on ta.ExpressNO=tb.ExpressNO  order by sortno asc ";
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {

                    // Dapper opens and closes the connection by itself when given a closed one, so
                    // this query needs no explicit Open.
                    result = conn.Query<ExpressModel>(cmdText, parameters).ToList();
                }
            }
            catch (Exception e)
            {
                throw e;
            }
            return result;
        }

        /// <summary>
        /// 查询快递操作记录
        /// </summary>
        public static List<V_OperationLogModel> QueryExpressOperateLog(V_OperationLogModel v_OperationLogModel)
        {
            List<V_OperationLogModel> result = new List<V_OperationLogModel>();
            try
            {
                // Only Id is used in the filter; Id 0 is rejected so the query is never run
                // without a real express id.
                if (v_OperationLogModel.Id == 0)
                {
                    throw new Exception("传入的参数不对，Id不需要为空！");
                }
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    string cmdText = $"select Id,OperaterName,OperateType,Contents,OperateDate" +
                        $"\r\n                                                                    from V_BD_ExpressOperationLog" +
                        $"\r\n                                                                    where Id=@Id" +
                        $"\r\n                                                                    order by OperateDate desc;";
                    // The whole model is passed as the parameter object, but only its Id property
                    // is bound to @Id.
                    result = conn.Query<V_OperationLogModel>(cmdText, v_OperationLogModel).ToList();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return result;
        }

        /// <summary>
        /// 获取已经全量打包的快递
        /// </summary>
        public static List<ExpressModel> QueryExpressPacked(ExpressModel expressModel)
        {
            List<ExpressModel> result = new List<ExpressModel>();
            try
            {
                string status = "";
                // Status is taken out of the model and set to null before the model reaches
                // GetSearchFormate; the status filter is added separately below as an IN list.
                if (expressModel != null && !string.IsNullOrWhiteSpace(expressModel.Status))
                {
                    status = expressModel.Status;
                    expressModel.Status = null;
                }
                
                string auditor = "";
                // SaleerId is handled the same way: taken out and cleared, then turned into a
                // customer-side condition further down.
                if (expressModel != null && expressModel.SaleerId != null && expressModel.SaleerId > 0)
                {
                    auditor = expressModel.SaleerId.ToString();
                    expressModel.SaleerId = null;
                }
                SearchFormateModel modelSearch = CommonFunctionHelper.GetSearchFormate<ExpressModel>(expressModel);
                string condition = " 1=1 ";
                // When the search format reports a key field, the lookup uses the Id alone and
                // ignores the other query fields.
                if (!string.IsNullOrWhiteSpace(modelSearch.PKField))
                {
                    condition += $" and Id=@Id";
                }
                else if (!string.IsNullOrWhiteSpace(modelSearch.QueryField))
                    condition += " and " + modelSearch.QueryField;
                // The keyword is wrapped in % before the DynamicParameters object is built from
                // the model, so LIKE conditions added through the ref condition receive the
                // wrapped value.
                if (!string.IsNullOrWhiteSpace(expressModel.Keywords))
                {
                    expressModel.Keywords = $"%{expressModel.Keywords}%";
                    string orderKey = CommonFunctionDALHelper.GetKeywordsSearchCondition(FormNumber.QueryExpress, ref condition);
                }
                DynamicParameters parameters = new DynamicParameters(expressModel);
                if (!string.IsNullOrWhiteSpace(status))
                {
                    condition += " and Status in @StatusList ";
                    // Status may be a comma-separated list; for example "已入库,已上架" becomes two
                    // values in the IN clause.
                    parameters.Add("StatusList", status.Split(','));
                }

                if (!string.IsNullOrWhiteSpace(auditor))
                {
                    // This matches parcels whose customer has the given saleer and also parcels
                    // whose customer has no saleer at all.
                    condition += $" and (t1.SaleerId ='{auditor}' or isnull(t1.SaleerId,0)=0)";
                }

                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // The display status folds 待入库 and 已入库 into 待入库 and shows 已上架 as 已入库. Weight,
                    // volume and quantity are summed per express from T_SAL_DELIVERYEXPRESS_V, and
                    // quantity defaults to 1 when there are no rows. CustomerVolume applies the
                    // customer's percentage coefficient: volume 2 with coefficient 10 gives 2 ×
                    // 1.1 = 2.2.
                    string cmdText = $"select Id,CustomerId,CustomerName,CustomerNumber,Marks,ExpressNO,ShelfNO,ImageUri,Remarks" +
                        $"\r\n                                                ,case when Status in ('待入库','已入库') then '待入库'  when Status='已上架' then '已入库' else Status end as Status" +
                        $"\r\n                                                ,GoodsName,GoodsNatureId,GoodsNatureName,BatchNumber,RejectStatus,isnull(b.Weight,0) as Weight,isnull(b.Volume,0) as Volume,isnull(b.QTY,1) as QTY,IsForecast" +
                        $"\r\n                                                ,RelMarksUserId,RelMarkDate,PackingUserId,PackingDate,StuffUserId,StuffDate,CreaterId,CreateDate,PrintCount" +
                        $"\r\n                                                ,ModifierId,ModifyDate,ExpressType,PaidAmount,StorageDate,PutawayDate,DeliveryDate,OrderNumber,OrderStatus" +
                        $"\r\n                                                ,b.Volume*(1+isnull(t1.AdditionCoefficient,0)*0.01) as CustomerVolume,a.ModifyName" +
                        $"\r\n                                                from V_SAL_DeliveryExpress a left join " +
                        $"\r\n                                                (select FEXPRESSID,sum(isnull(FWEIGHT,0)) as Weight, sum(isnull(FVOLUME,0)) as Volume,sum(isnull(FQTY,0)) as QTY from T_SAL_DELIVERYEXPRESS_V group by FEXPRESSID) b" +
                        $"\r\n                                                    on b.FEXPRESSID =a.Id left join (select FAdditionCoefficient as AdditionCoefficient,FId,FSALEERID as SaleerId from T_BD_CUSTOMER) as t1 on a.CustomerId=t1.FID" +
                        $"\r\n                                                where  {condition} order by Id Desc ;";
                    result = conn.Query<ExpressModel>(cmdText, parameters).ToList();
                }
            }
            catch (Exception e)
            {
                throw e;
            }
            return result;

        }

        /// <summary>
        /// 查询未知运单快递单号
        /// </summary>
        public static List<UnknowExpressNOModel> QueryUnknownExpress(ExpressModel expressModel)
        {
            List<UnknowExpressNOModel> result = new List<UnknowExpressNOModel>();
            try
            {
                SearchFormateModel modelSearch = CommonFunctionHelper.GetSearchFormate<ExpressModel>(expressModel);
                string condition = " 1=1 ";
                // The condition is built the same way as in QueryExpressPacked: either an Id
                // match, or the generic query fields produced by the search-format helper.
                if (!string.IsNullOrWhiteSpace(modelSearch.PKField))
                {
                    condition += $" and Id=@Id";
                }
                else if (!string.IsNullOrWhiteSpace(modelSearch.QueryField))
                    condition += " and " + modelSearch.QueryField;
                DynamicParameters parameters = new DynamicParameters(expressModel);
                if (!string.IsNullOrWhiteSpace(expressModel.BegEndDate))
                {
                    // BegEndDate is expected in the form "start - end", split on " - "; the first
                    // part is the start day and the second is the end day.
                    string[] StorageDate = expressModel.BegEndDate.Split(new string[] { " - " }, StringSplitOptions.None);
                    // The two DATEDIFF tests keep rows whose CreateDate day falls between the
                    // start and end days, with both ends included.
                    condition += " and DATEDIFF(dd,CreateDate,@StorageBegDate)<=0 and DATEDIFF(dd,CreateDate,@StorageEndDate)>=0 ";
                    parameters.Add("StorageBegDate", StorageDate[0]);
                    parameters.Add("StorageEndDate", StorageDate[1]);
                }
                if (!string.IsNullOrWhiteSpace(expressModel.Keywords))
                {
                    expressModel.Keywords = $"%{expressModel.Keywords}%";
                    string orderKey = CommonFunctionDALHelper.GetKeywordsSearchCondition(FormNumber.QueryExpress, ref condition);
                }
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // Only parcels with neither an order number nor a customer count as unknown.
                    // Style 23 formats StorageDate as a yyyy-mm-dd string.
                    string cmdText = $"select Id, ExpressNO,CONVERT(nvarchar,StorageDate,23) as StorageDate from V_SAL_DeliveryExpress a " +
                        $"\r\n                        where isnull(OrderNumber,'')='' and isnull(CUSTOMERID,0)=0 and {condition} order by StorageDate Desc";
                    result = conn.Query<UnknowExpressNOModel>(cmdText, parameters).ToList();
                }
            }
            catch (Exception e)
            {
                throw e;
            }
            return result;
        }

        /// <summary>
        /// 传统快递追加播到运单
        /// </summary>
        public static bool AddTraditionalExpress(ExpressModel expressModel, UserSession userSession)
        {
            bool result = false;
            // The incoming Id holds the target waybill, not the express. It is saved in waybillId
            // and then cleared, so the express insert or update never writes it. The status fields
            // are set so the parcel is stored as already packed and ordered.
            expressModel.Status = ExpressStatus.FinishPacking;
            expressModel.IsOrder = ExpressStatus.ApplyforShipment;
            long? waybillId = expressModel.Id;
            expressModel.StorageDate = DateTime.Now.ToString();
            expressModel.Id = null;
            if (waybillId == null || waybillId <= 0)
            {
                throw new Exception("请传入要追加的运单号。");
            }
            try
            {
                string cmdText = "";
                // The express number goes through UpdateExpressNO first, and that result is the
                // one used for the lookup and for the saved row.
                expressModel.ExpressNO = ExpressDALHelper.UpdateExpressNO(expressModel.ExpressNO, userSession);
                ExpressModel expressModelTemp = ExpressDALHelper.QueryExpress(new ExpressModel() { ExpressNO = expressModel.ExpressNO }, null).FirstOrDefault();
                SearchFormateModel modelSearch = CommonFunctionHelper.GetSearchFormate<ExpressModel>(expressModel);
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (conn.State == System.Data.ConnectionState.Closed)
                        conn.Open();
                    // The lookup above runs outside this transaction; the insert or update, the
                    // waybill check and the link row all run inside it.
                    IDbTransaction trans = conn.BeginTransaction();

                    int expressId;
                    // A number not seen before is inserted, and SCOPE_IDENTITY returns the new FID
                    // within the same statement batch.
                    if (expressModelTemp == null || expressModelTemp.Id <= 0)
                    {
                        cmdText = $"insert T_SAL_DELIVERYEXPRESS {modelSearch.InsertField}" +
                      $"\r\n                                                                values {modelSearch.InsertValue};SELECT SCOPE_IDENTITY();";
                        expressId = conn.QueryFirstOrDefault<int>(cmdText, expressModel, trans);
                    }
                    else
                    {
                        // Existing parcels still waiting to be stocked, or already packed or
                        // ordered, are rejected; the uncommitted transaction is discarded when the
                        // connection is disposed.
                        if (expressModelTemp.Status == ExpressStatus.Waitstock)
                        {
                            throw new Exception($"快递单{expressModel.ExpressNO}未入库不可添加到运单");
                        }
                        if (expressModelTemp.Status == ExpressStatus.FinishPacking || expressModelTemp.IsOrder == ExpressStatus.ApplyforShipment)
                        {
                            throw new Exception($"快递单{expressModel.ExpressNO}已下单，不可重复添加到运单");
                        }
                        expressId = Convert.ToInt32(expressModelTemp.Id);
                        cmdText = $"Update T_SAL_DELIVERYEXPRESS set {modelSearch.UpdateField}" +
                       $"\r\n                                                                where FID={expressModelTemp.Id};";
                        conn.Execute(cmdText, expressModel, trans);
                    }
                    if (expressId > 0)
                    {
                        // The waybill must exist before the link row is written; if it is missing,
                        // this throws and none of the writes above are committed.
                        cmdText = $"select FID Id,FSTATUS Status from T_SAL_WAYBILL where  FID={waybillId}";
                        WayBillModel waybillModel = conn.QueryFirstOrDefault<WayBillModel>(cmdText, null, trans);
                        if (waybillModel == null)
                        {
                            throw new Exception($"请传入运单号{waybillId}未找到，请核查。");
                        }
                        conn.Execute($@"insert T_SAL_WAYBILL_E(FWAYBILLID,FEXPRESSID)
                                                            values(@WayBillId,@ExpressId)", new { WayBillId = waybillId, ExpressId = expressId }, trans);
                    }
                    logger.Info(JsonConvert.SerializeObject(expressModel) + "传统快递入库");
                    trans.Commit();
                    // Waybill statistics are recomputed only after the commit, on a separate call,
                    // so they already see the new link.
                    if (waybillId != null && waybillId > 0)
                    {
                        WayBillDALHelper.UpdateWayBillStatistics(Convert.ToInt64(waybillId));
                    }
                    result = true;
                }
            }
            catch (Exception e)
            {
                throw e;
            }
            return result;
        }
        /// <summary>
        /// 删除传统快递
        /// </summary>
        public static bool DelTraditionalExpress(UserSession userSession, ExpressModel expressModel)
        {
            bool result = false;
            IDbTransaction dbTransaction = null;
            try
            {
                if (expressModel == null)
                    throw new Exception("传入的参数不允许为空！");
                // A null Id or an Id below 1 is rejected before any connection is opened.
                if (expressModel.Id == null || expressModel.Id < 1)
                {
                    throw new Exception("传入的参数必须包含Id！");
                }
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (conn.State == System.Data.ConnectionState.Closed)
                        conn.Open();
                    dbTransaction = conn.BeginTransaction();
                    //校验是否可以删除该传统快递单
                    string cmdText = $@"select  t1.FID Id,t3.FId StockId, t1.FExpressNO ExpressNO,isnull(t3.FOrderType,'') OrderType from T_SAL_DELIVERYEXPRESS t1 
                                                left join T_SAL_WAYBILL_E t2 on t2.FEXPRESSID=t1.FId left join  T_SAL_WAYBILL t3 on t3.FId=t2.FWAYBILLID where t1.FId=@Id ;";
                    List<ExpressModel> expressList = conn.Query<ExpressModel>(cmdText, new { Id = expressModel.Id }, dbTransaction, true).ToList();
                    if (expressList != null && expressList.Count > 0)
                    {
                        // Deletion is allowed only when the linked waybill's order type is exactly
                        // "传统运单"; a parcel with no waybill has a blank order type and is refused
                        // as well.
                        if (!string.IsNullOrWhiteSpace(expressList[0].OrderType) && expressList[0].OrderType != "传统运单")
                        {
                            throw new Exception($"快递单{(expressModel.ExpressNO + expressList[0].OrderType)}属于非传统运单的快递，不能在此删除！");
                        }
                        if (string.IsNullOrWhiteSpace(expressList[0].OrderType))
                        {
                            throw new Exception($"快递单{expressModel.ExpressNO}属于非传统运单的快递，不能在此删除！");
                        }
                    }
                    else
                    {
                        throw new Exception($"找不到该快递单号：{expressModel.ExpressNO}，请核查是否已经被删除！");
                    }
                    // The express row, its P and V detail rows and its waybill links are deleted
                    // together in the same transaction as the operation log below.
                    conn.Execute(@"delete T_SAL_DELIVERYEXPRESS  where FID=@Id;delete T_SAL_DELIVERYEXPRESS_P where FEXPRESSID=@Id;
                        delete T_SAL_DELIVERYEXPRESS_V where FEXPRESSID=@Id;delete T_SAL_WAYBILL_E where FEXPRESSID=@Id;", new { Id = expressModel.Id }, dbTransaction);
                    //记录操作日志
                    CommonDALHelper.WriteOperateLog(new OperationLogModel()
                    {
                        UserId = userSession.UserId,
                        BillId = expressModel.Id,
                        TableName = DBTableName.DeliveryExpress,
                        OperateDate = DateTime.Now.ToString(),
                        OperateType = OperationLogType.DelExpress,
                        Contents = $"删除传统到货快递{expressModel.ExpressNO}",
                        JsonData = JsonConvert.SerializeObject(expressModel)
                    }, conn, dbTransaction);
                    dbTransaction.Commit();
                    // After the commit, the statistics of the linked waybill (held in StockId) are
                    // refreshed, followed by the volume statistics for the deleted express id.
                    if (expressList[0].StockId != null && expressList[0].StockId > 0)
                    {
                        WayBillDALHelper.UpdateWayBillStatistics(Convert.ToInt64(expressList[0].StockId));
                    }
                    UpdateExpressVolumeStatistics(Convert.ToInt64(expressModel.Id));
                    result = true;
                }
            }
            catch (Exception e)
            {
                throw e;
            }
            return result;
        }

        /// <summary>
        /// 传统快递单下架
        /// </summary>
        public static HttpResponseModel ExpressOffShelf(BatchExpressModel batchExpressModel, UserSession userSession)
        {
            HttpResponseModel result = new HttpResponseModel();
            // code starts at 1, meaning failure; it is set to 0 only after a successful commit.
            // Validation problems return a message here instead of throwing.
            result.code = 1;
            try
            {
                if ((batchExpressModel.ExpressCollection.Count <= 0) || (string.IsNullOrEmpty(batchExpressModel.Remarks)))
                {
                    result.msg = "快递号或者备注信息为空";
                    return result;
                }
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    string cmd = $"select  Id, ExpressNO, Status,OrderNumber,ShelfNO from V_SAL_DELIVERYEXPRESS where ExpressNO IN @ExpressCollection";
                    // The whole batch is loaded by express number. Numbers not found are simply
                    // absent; the batch stops only when none of them match.
                    var exprList = conn.Query<ExpressModel>(cmd, batchExpressModel).ToList();
                    if (exprList.Count <= 0)
                    {
                        result.msg = "未搜索到快递单号，请联系管理员";
                        return result;
                    }
                    // A single parcel with an empty shelf number or an existing order number
                    // blocks the whole batch, so nothing is taken off the shelf in that case.
                    var existList = exprList.FindAll(x => (x.ShelfNO == "") || !string.IsNullOrEmpty(x.OrderNumber));
                    if (existList.Count > 0)
                    {
                        result.msg = "快递关联了运单,或者非上架的快递是不能下架哦。";
                        return result;
                    }
                    // The reads above could run on a closed connection, but BeginTransaction needs
                    // an open one.
                    if (conn.State == System.Data.ConnectionState.Closed)
                    {
                        conn.Open();
                    }
                    var trans = conn.BeginTransaction();
                    List<OperationLogModel> operationLogList = new List<OperationLogModel>();
                    // One log entry is built per parcel, recording its old shelf number, and all
                    // entries are written in the same transaction as the update.
                    for (int i = 0; i < exprList.Count; i++)
                    {
                        OperationLogModel log = new OperationLogModel();
                        log.UserId = userSession.UserId;
                        log.BillId = exprList[i].Id;
                        log.TableName = DBTableName.DeliveryExpress;
                        log.OperateDate = DateTime.Now.ToString();
                        log.OperateType = OperationLogType.ExpressOffShelf;
                        log.Contents = $"快递‘{exprList[i].ExpressNO}’从货架号‘{exprList[i].ShelfNO}’下架";
                        log.JsonData = JsonConvert.SerializeObject(exprList[i]);
                        log.Remarks = "";
                        operationLogList.Add(log);
                    }
                    CommonDALHelper.WriteOperateLog_E(operationLogList, conn, trans);

                    // Taking a parcel off the shelf sets it back to 已入库, clears its shelf number
                    // and stores the batch remarks, matched by express number.
                    string cmdText = $"update T_SAL_DELIVERYEXPRESS set FSTATUS='已入库',FSHELFNO='',FREMARKS=@Remarks where FEXPRESSNO IN @ExpressCollection";
                    int count = conn.Execute(cmdText, batchExpressModel, trans);
                    trans.Commit();
                    result.msg = "下架成功";
                    result.code = 0;
                    return result;
                }
            }
            catch (Exception ex)
            {
                // Any exception, from the database or elsewhere, is reduced to this generic
                // message with code still 1, so callers never see the exception itself.
                result.msg = "数据库出现错误";
                return result;
            }
        }
    }
}
