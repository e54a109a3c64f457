/*
 * Manages the receivable charges (T_AR_RECEIVABLE rows) attached to waybills. It reads a waybill
 * with its receivables, creates, updates and deletes single receivables, saves a batch of them in
 * one transaction, prices and inserts freight receivables for volume lines that have none, and
 * audits receivables in bulk. Each method opens its own SqlConnection from ConfigHelper and runs
 * its SQL through Dapper. Most validation failures are raised as exceptions with Chinese messages;
 * BatchModifyReceivableInfo instead returns a failed HttpResponseModel when its input is missing.
 * Generated receivables are inserted with audit status '0', and BatchAuditReceivable moves
 * requested rows to '1' only after its completeness checks pass.
 */
using Dapper;
using MIROVIA.Services.YN.Library;
using MIROVIA.Services.YN.Model;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using Newtonsoft.Json;
using log4net;
using Newtonsoft.Json.Linq;

namespace MIROVIA.Services.YN.DAL
{
    public partial class WayBillDALHelper
    {
        /// <summary>
        /// Sets the requested receivables to audited after three checks, each of which throws on
        /// failure: the ids exist, no waybill in the same container/customer pairs lacks an invoice
        /// number or a receivable, and no unaudited receivable of the same waybills is left out of
        /// the request. Returns true when the final update changes at least one row.
        /// </summary>
        public static bool BatchAuditReceivable(BatchWaybillModel batchWaybillModel, UserSession userSession)
        {
            bool result = false;
            // The ids are strings; they are compared as text against receivable ids further down.
            // A null or empty list is rejected before any connection is opened.
            if (batchWaybillModel.WaybillIds == null || batchWaybillModel.WaybillIds.Count < 1)
            {
                throw new Exception(string.Format("请传入应收单的Id"));
            }
            using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
            {

                string sql = "";
                if (conn.State == System.Data.ConnectionState.Closed)
                    conn.Open();
                // Dapper expands the Ids list into an IN (@Ids1, @Ids2, ...) parameter list
                // wherever @Ids appears, so the same object serves all three queries and the
                // update.
                var idsParam = new { Ids = batchWaybillModel.WaybillIds };
                // Null audit status is read as '0'. The list is only checked for being non-empty,
                // so the method goes on when at least one requested id exists, even if others do
                // not.
                sql = @"select FID Id,isnull(FAUDITSTATUS,'0') AuditStatus from T_AR_RECEIVABLE where FID in @Ids";
                var receivableList = conn.Query<ReceivableInfoModel>(sql, idsParam).ToList();
                if (receivableList == null || receivableList.Count <= 0)
                {
                    throw new Exception("所传应收单未找到");
                }
                //是否有明细未设置运费
                sql = @"select top 1 sc.FInsideNO InsideNO,sc.FLOADINGDATE LoadingDate,sw.FINVOICENO InvoiceNo,sw.FNUMBER Number,bct.FId CustomerId,bct.FNUMBER CustomerNumber
                        from T_SAL_CONTAINER sc left join T_SAL_CONTAINER_W scw on scw.FCONTAINERID =sc.FID
                    left join T_SAL_WAYBILL sw on sw.FID=scw.FWAYBILLID left join T_BD_CUSTOMER bct on sw.FCUSTOMERID=bct.FID
                    left join T_AR_RECEIVABLE_VOLUME arv on arv.FWAYBILLID=sw.FID
                    left join T_AR_RECEIVABLE ar on ar.FVOLUMEID=arv.FID 
                   left join (select distinct convert(varchar(10),FCONTAINERID)+'-'+convert(varchar(10),FCUSTOMERID) combined,FID from T_AR_RECEIVABLE) as b
					on  CAST(sc.FId AS VARCHAR(10)) +'-'+CAST(bct.FId AS VARCHAR(10))=b.combined
                    where  (COALESCE(FINVOICENO, '') = '' or COALESCE(ar.FID, 0) = 0 )
                    and   b.FID in @Ids ";
                // Finds the container/customer pairs of the requested receivables by matching a
                // text key built as "container-customer". For example, container 12 and customer
                // 34 give "12-34". Over every waybill loaded in those containers, it looks for one
                // without an invoice number or whose volume line has no receivable. Only the first
                // hit is reported.
                var waybillReceivableModel = conn.Query<WaybillReceivableModel>(sql, idsParam).FirstOrDefault();
                // A matching row with a blank waybill number is not treated as a failure.
                if (waybillReceivableModel != null && !string.IsNullOrWhiteSpace(waybillReceivableModel.Number))
                {
                    // Logs the request and the offending row before the exception, so the rejected
                    // input can be traced.
                    logger.Info(DateTime.Now.ToString() + " 审核应收失败，传入参数：" + StringUtils.JsonToString(batchWaybillModel) + "，错误数据：" + StringUtils.JsonToString(waybillReceivableModel));
                    throw new Exception(string.Format("批次{0}里主唛为{1}的收货单{2}还有明细未设置运费", waybillReceivableModel.InsideNO, waybillReceivableModel.CustomerNumber, waybillReceivableModel.Number));
                }
                //应收是否都勾选
                sql = @"select ar.FID ReceivableId,sw.FNUMBER Number,bct.FNUMBER CustomerNumber,sc.FInsideNO InsideNO  from T_AR_RECEIVABLE ar 
                    left join T_SAL_WAYBILL sw on ar.FWAYBILLID=sw.FID left join T_BD_CUSTOMER bct on sw.FCUSTOMERID=bct.FID
                    left join T_SAL_CONTAINER_W scw on scw.FWAYBILLID=sw.FID left join T_SAL_CONTAINER sc on scw.FCONTAINERID =sc.FID
                    left join (select FWAYBILLID,FID from T_AR_RECEIVABLE) b on b.FWAYBILLID=sw.FID
                    where b.FID in @Ids and COALESCE(ar.FAUDITSTATUS, '0') = '0' ";
                // Lists every receivable with status '0' or null on the waybills that the
                // requested receivables belong to, together with the waybill number, customer and
                // container numbers for the message.
                var waybillList2 = conn.Query<WaybillReceivableModel>(sql, idsParam).ToList();
                if (waybillList2 != null && waybillList2.Count > 0)
                {
                    // A requested receivable must be listed here by its id text; a null
                    // ReceivableId becomes "0". For example, if the request holds ["5"] and the
                    // waybill has unaudited receivables 5 and 6, then 6 is reported. Ids sent with
                    // another format, such as "05", do not match.
                    var uncheckedReceivable = waybillList2.Where(w => !batchWaybillModel.WaybillIds.Contains(w.ReceivableId.GetValueOrDefault().ToString())).FirstOrDefault();
                    if (uncheckedReceivable != null)
                        throw new Exception(string.Format("批次{0}里主唛为{1}的收货单{2}还有应收未勾选", uncheckedReceivable.InsideNO, uncheckedReceivable.CustomerNumber, uncheckedReceivable.Number));
                }
                // 审核
                sql = string.Format(@"Update T_AR_RECEIVABLE set FAUDITSTATUS='1',FAUDITID='{0}',FAUDITDATE=getdate() where FId in @Ids", userSession.UserId);

                // Writes status '1', the user id and the server time on every requested id,
                // including rows that were already audited.
                var auditNum = conn.Execute(sql, idsParam);
                result = auditNum > 0 ? true : false;
            }
            return result;
        }

        /// <summary>
        /// 根据Id查询收费详情
        /// </summary>
        /// <param name="Id">undefined</param>
        /// <returns></returns>
        public static WaybillReceivableDetails QueryWayBillReceivableById(UserSession userSession, string Id)
        {
            // This instance is replaced by the query result below, so the method returns null when
            // no waybill has this Id.
            WaybillReceivableDetails waybillReceivableDetails = new WaybillReceivableDetails();
            // A blank Id throws before any database work.
            if (string.IsNullOrWhiteSpace(Id))
            {
                throw new Exception("请传入收货单号");
            }

            try
            {
                // The connection is not opened here; Dapper opens a closed connection for each
                // query and closes it again.
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    string sql = "";
                    sql = @"select t1.FId as Id, t1.FNUMBER as Number, t4.FNUMBER as CustomerNumber, t4.FNAME as CustomerName
                                        ,t1.FQTY as QTY,t1.FWEIGHT as Weight,t1.FCustomerId as CustomerId,t1.FSHIPPINGCHANNELID as ShippingChannelId
                                        ,t1.FVolume as Volume ,t1.FRemarks as Remarks,t6.FNUMBER as ShippingChannelNumber,t6.FNAME as ShippingChannelName
                                        ,CONVERT(nvarchar,t1.FDELIVERYDATE,20) as DeliveryDate,CONVERT(nvarchar,t1.FSTORAGEDATE,20) as StorageDate
                                        ,t1.FCOMPANYID as CompanyId,t7.FCOMPANYNAME as CompanyName
                                        ,t1.FMARKS as Marks,t1.FCreateDate as CreateDate,t1.FStatus as Status
                                        ,t1.FSALERID as SalerId,t8.FName as SalerName ,sc.FINSIDENO InsideNO --,t6.FBillingMethod BillingMethod
                                        ,t12.FName PortName,t1.FSTOCKID STOCKID,t9.FNAME STOCKNAME
                                        from T_SAL_WAYBILL t1 
                                        left join T_SAL_CONTAINER_W scw on scw.FWAYBILLID=t1.FID
                                        left join T_SAL_CONTAINER sc on sc.FId=scw.FCONTAINERID
                                        left join T_BD_CUSTOMER t4 on t1.FCUSTOMERID=t4.FID 
                                        --left join V_BD_CustomerBalance ct on t1.FCUSTOMERID=ct.Id
                                        left join T_BD_SUPPORTINFO t6 on t1.FSHIPPINGCHANNELID=t6.FID
                                        left join T_BD_COMPANY t7 on t1.FCOMPANYID=t7.FID
                                        left join T_BD_STAFF t8 on t1.FSALERID=t8.FID
                                        left join T_BD_WAREHOUSE t9 on t1.FSTOCKID=t9.FID
                                        left join T_BD_SUPPORTINFO t12 on t1.FPortId=t12.FID
                                        left join T_SAL_WAYBILL_STATISTICS t13 on t1.FID=t13.FWAYBILLID
                                        where  t1.FId=@Id
                                        order by t1.FSTORAGEDATE desc, t1.FId desc;";
                    // The container join can give one row per container the waybill is in, and
                    // only the first row is used, so InsideNO comes from just one of them.
                    waybillReceivableDetails = conn.QueryFirstOrDefault<WaybillReceivableDetails>(sql, new { Id = Id });
                    // Receivable lines are loaded only when the waybill header was found;
                    // otherwise null is returned with no list.
                    if (waybillReceivableDetails != null)
                    {
                        waybillReceivableDetails.ReceivableList = new List<ReceivableInfoModel>();
                        // Loads every receivable of the waybill, ordered by expense type. Each
                        // line is joined to its volume line (quantities, goods, billing value),
                        // its own currency, the customer's currency, the charge unit and the goods
                        // nature. The waybill Id comes from the header row, so it is numeric when
                        // it is put into the text.
                        sql = string.Format(@"select t1.FNUMBER Number,t1.FID Id,t1.FWriteoffStatus WriteoffStatus,t1.FAMOUNT Amount,t1.FUnitPrice UnitPrice
                            ,t1.FAUDITSTATUS AuditStatus,t1.FREMARKS Remarks,t1.FCURRENCYID CurrencyId,t1.FCHARGEQUANTITY ChargeQuantity
                            ,t2.FNAME CurrencyName,t2.FNUMBER CurrencyNumber,t2.FSysmBOL SysmBOL,arv.FBILLINGVALUE BillingValue,t1.FCUSTOMERID CustomerId
                            ,t1.FExpenseTypeId ExpenseTypeId,t3.FNAME ExpenseTypeName ,t3.FNUMBER ExpenseTypeNumber,CONVERT(varchar,arv.FID) VolumeId,arv.FWAYBILLID WaybillId
                            ,t4.FCURRENCYID CustomerCurrencyId,t5.FNAME CustomerCurrencyName,t5.FNUMBER CustomerCurrencyNumber,t5.FSysmBOL CustomerSysmBOL 
                            ,t1.FCHARGEUNIT ChargeUnit,t6.FName ChargeUnitName,CONVERT(nvarchar,t1.FCreateDate,23) as CreateDate,t1.FBaseCurrencyAmount BaseCurrencyAmount
                            ,arv.FQTY QTY,arv.FVolume Volume,arv.FWeight Weight,arv.FGoodsName GoodsName,arv.FGoodsEnName GoodsEnName,t7.FNUMBER IDNGoodsNatureNumber
                            ,arv.FBillingValue BillingValue,t1.FEXCHANGERATE ExchangeRate
                            from T_AR_RECEIVABLE t1 left join T_BD_CURRENCY t2 on t1.FCURRENCYID = t2.FID
							left join T_AR_RECEIVABLE_VOLUME
                                arv on arv.FID=t1.FVOLUMEID left join T_SAL_WAYBILL sw on sw.FID=arv.FWaybillId
							left join T_BD_SUPPORTINFO t7 on t7.FID=arv.FIDNGoodsNatureId
                            left join T_BD_SUPPORTINFO t3 on t1.FExpenseTypeId=t3.FID
                            left join T_BD_CUSTOMER t4 on t1.FCUSTOMERID=t4.FID 
                            left join T_BD_CURRENCY t5 on t4.FCURRENCYID = t5.FID
                            left join T_BD_SUPPORTINFO t6 on t1.FCHARGEUNIT=t6.FID
                            where t1.FWAYBILLID={0} order by t1.FExpenseTypeId ", waybillReceivableDetails.Id);
                        // Overwrites the empty list assigned above; a waybill with no receivables
                        // ends up with an empty list, not null.
                        waybillReceivableDetails.ReceivableList = conn.Query<ReceivableInfoModel>(sql).ToList();
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return waybillReceivableDetails;
        }

        /// <summary>
        /// 保存收货单应收
        /// </summary>
        /// <param name="receivableInfoModel"></param>
        /// <param name="userSession"></param>
        /// <returns></returns>
        public static bool SaveReceivableInfo(ReceivableInfoModel receivableInfoModel, UserSession userSession)
        {
            // Saves one receivable: it updates the row when Id is positive and inserts a new one
            // otherwise, after rejecting a second receivable of the same expense type on the same
            // packaging.
            bool result = false;
            // Both the waybill id and the expense type id must be positive; null or zero throws
            // before the connection opens.
            if (receivableInfoModel.WayBillId == null || receivableInfoModel.WayBillId <= 0)
            {
                throw new Exception("请传入需要修改应收的收货单Id");
            }
            if (receivableInfoModel.ExpenseTypeId == null || receivableInfoModel.ExpenseTypeId <= 0)
            {
                throw new Exception("请传入应收的费用类型");
            }
            string ExpenseTypeNumber = CommonCache.GetSupportInfoById(Convert.ToInt64(receivableInfoModel.ExpenseTypeId)).Number;
            using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
            {
                string sql = "";
                if (conn.State == System.Data.ConnectionState.Closed)
                    conn.Open();
                // The duplicate check goes from T_SAL_WAYBILL_V to the receivable it points at,
                // and matches on expense type and packaging id.
                sql = string.Format(@"select a.FId Id,b.FNAME ExpenseTypeName from T_SAL_WAYBILL_V v left join T_AR_RECEIVABLE a on a.FId=v.FRECEIVABLEID 
                                            left join T_BD_SUPPORTINFO b on a.FExpenseTypeId=b.FID where a.FExpenseTypeId='{0}' and a.FPACKAGINGID=@PackagingId", receivableInfoModel.ExpenseTypeId);
                // When editing, the row being saved is excluded so that it does not count as its
                // own duplicate.
                if (receivableInfoModel.Id != null && receivableInfoModel.Id > 0)
                {
                    sql += string.Format(@" and a.FID <> {0}", receivableInfoModel.Id);
                }
                // The packaging id is passed as text; a null PackagingId becomes an empty string.
                ReceivableInfoModel waybillReceivableDetails = conn.QueryFirstOrDefault<ReceivableInfoModel>(sql, new { PackagingId = string.Format("{0}", receivableInfoModel.PackagingId) });
                if (waybillReceivableDetails != null)
                {
                    throw new Exception(string.Format("收货单已经添加了一笔费用类型为{0}的费用", waybillReceivableDetails.ExpenseTypeName));
                }
                // A positive Id selects update; a null or non-positive Id selects insert.
                if (receivableInfoModel.Id != null && receivableInfoModel.Id > 0)
                {
                    // Modifier and modify time are set on the model before GetSearchFormate builds
                    // the statement from it, so they are among the values the update can write.
                    receivableInfoModel.ModifierId = userSession.UserId;
                    receivableInfoModel.ModifyDate = DateTime.Now.ToString();
                    var searchFormateModel = CommonFunctionHelper.GetSearchFormate(receivableInfoModel);
                    string modifySql = string.Format(@"Update T_AR_RECEIVABLE set {0}
                                                                where  {1};", searchFormateModel.UpdateField, searchFormateModel.PKField);
                    // Dapper binds the model's properties to the parameters named in the generated
                    // SET and key clauses.
                    var modifyNum = conn.Execute(modifySql, receivableInfoModel);
                    result = modifyNum > 0 ? true : false;
                    if (result)
                        logger.Info(string.Format("收货单{0}修改应收成功。参数：{1}", receivableInfoModel.WayBillId, StringUtils.JsonToString(receivableInfoModel)));
                }
                else
                {
                    // The creator is stamped on the model before the insert statement is generated
                    // from it.
                    receivableInfoModel.CreaterId = userSession.UserId;
                    var searchFormateModel = CommonFunctionHelper.GetSearchFormate(receivableInfoModel);
                    string insertSql = string.Format(@"insert T_AR_RECEIVABLE {0}
                                                                values {1};SELECT SCOPE_IDENTITY();", searchFormateModel.InsertField, searchFormateModel.InsertValue);
                    // SCOPE_IDENTITY() returns the identity created by this insert in the same
                    // batch, and it is read back as the new id.
                    var insertNum = conn.QueryFirstOrDefault<int>(insertSql, receivableInfoModel);

                    insertSql = string.Format(@"update T_SAL_WAYBILL_V set FRECEIVABLEID={0} where  FID in ({1});", insertNum, receivableInfoModel.PackagingId);

                    // A positive new id counts as success.
                    result = insertNum > 0 ? true : false;
                    if (result)
                        logger.Info(string.Format("收货单{0}添加应收成功。参数：{1}", receivableInfoModel.WayBillId, StringUtils.JsonToString(receivableInfoModel)));
                }
                // One log line covers a failed update or a failed insert.
                if (!result)
                    logger.Info(string.Format("收货单{0}修改应收失败。参数：{1}", receivableInfoModel.WayBillId, StringUtils.JsonToString(receivableInfoModel)));
            }
            return result;
        }

        /// <summary>
        /// 批量管理信息
        /// </summary>
        /// <param name="batchReceivables"></param>
        /// <param name="userSession"></param>
        /// <returns></returns>
        public static HttpResponseModel BatchModifyReceivableInfo(BatchReceivables batchReceivables, UserSession userSession)
        {
            // The response starts as Fail, so each early return carries a failure code with its
            // message.
            HttpResponseModel httpResponse = new HttpResponseModel();
            httpResponse.code = HttpResponseCode.Fail;
            bool result = false;
            // Missing input is reported in the response instead of being thrown; any error later
            // in the method is thrown.
            if (batchReceivables == null)
            {
                httpResponse.msg = "请传入参数";
                return httpResponse;
            }
            List<ReceivableInfoModel> receivables = new List<ReceivableInfoModel>();
            if (batchReceivables.Receivables == null || batchReceivables.Receivables.Count <= 0)
            {
                httpResponse.msg = "请传入要添加的费用信息";
                return httpResponse;
            }

            // The receipt is logged with the first item's waybill id; the items are not required
            // to share one waybill.
            logger.Info(string.Format("收货单{0}管理应收成功。接受参数：{1}", batchReceivables.Receivables[0].WayBillId, StringUtils.JsonToString(batchReceivables)));
            // A blank batch audit status becomes null, and that value is copied onto every item
            // before it is saved.
            batchReceivables.AuditStatus = string.IsNullOrWhiteSpace(batchReceivables.AuditStatus) ? null : batchReceivables.AuditStatus;
            // All items run on one connection in one transaction. If any item throws, no item of
            // the batch stays saved.
            using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
            {
            conn.Open();
            // Every query and write in the loop passes this transaction, so later checks see rows
            // inserted earlier in the same batch.
            SqlTransaction tran = conn.BeginTransaction();
            foreach (var item in batchReceivables.Receivables)
            {
                // The cache lookup takes a null ExpenseTypeId as 0 through Convert.ToInt64.
                string ExpenseTypeNumber = CommonCache.GetSupportInfoById(Convert.ToInt64(item.ExpenseTypeId)).Number;
                {
                    string sql = "";
                    string contionWhere = "";
                    // The duplicate check is narrowed to the item's volume line when one is given.
                    // For example, for waybill 100, expense type 7 and volume "55", only another
                    // type-7 receivable on volume 55 conflicts; without a VolumeId, any type-7
                    // receivable on waybill 100 conflicts.
                    if (!string.IsNullOrWhiteSpace(item.VolumeId))
                    {
                        contionWhere += " and a.FVOLUMEId=@VolumeId";
                    }
                    // When editing, the item's own row is excluded from the duplicate check.
                    if (item.Id != null && item.Id > 0)
                    {
                        contionWhere += string.Format(" and a.FID<>{0}", item.Id);
                    }
                    sql = string.Format(@"select a.FId Id,b.FNAME ExpenseTypeName from  T_AR_RECEIVABLE a left join T_AR_RECEIVABLE_VOLUME v on a.FVOLUMEId=v.FID 
                                            left join T_BD_SUPPORTINFO b on a.FExpenseTypeId=b.FID where a.FExpenseTypeId='{0}' and a.FWAYBILLID={1} {2}", item.ExpenseTypeId, item.WayBillId, contionWhere);
                    // Because this runs inside the transaction, two new items in one request with
                    // the same expense type and scope collide with each other.
                    ReceivableInfoModel waybillReceivableDetails = conn.QueryFirstOrDefault<ReceivableInfoModel>(sql, new { VolumeId = item.VolumeId }, tran);
                    if (waybillReceivableDetails != null)
                    {
                        throw new Exception(string.Format("收货单已经添加了一笔费用类型为{0}的费用", waybillReceivableDetails.ExpenseTypeName));
                    }
                    item.AuditStatus = batchReceivables.AuditStatus;
                    // Items with a positive Id are updated; all others are inserted.
                    if (item.Id != null && item.Id > 0)
                    {
                        item.ModifierId = userSession.UserId;
                        item.ModifyDate = DateTime.Now.ToString();
                        //是否应收已生成对账单
                        sql = sql = string.Format(@"select b.FNUMBER Number ,c.FSTATEMENTID StatementId from T_AR_RECEIVABLE a 
                                                            left join T_SAL_WAYBILL b on b.FID=a.FWAYBILLID 
                                                            left join T_AR_STATEMENTRECEIVABLE c on c.FRECEIVABLEID=a.FId  where a.FId=@Id");
                        // A receivable linked to a statement in T_AR_STATEMENTRECEIVABLE cannot be
                        // edited, and the whole batch fails; the statement has to be withdrawn
                        // first.
                        var sqlWaybillStatement = conn.QueryFirstOrDefault<ReceivableInfoModel>(sql, new { Id = item.Id }, tran);
                        if (sqlWaybillStatement != null && sqlWaybillStatement.StatementId != null && sqlWaybillStatement.StatementId > 0)
                        {
                            throw new Exception(string.Format("收货单{0}有已生成对账单的应收，请先撤回对账单再修改", sqlWaybillStatement.Number));
                        }
                        // The UPDATE is generated from the item, including its modifier, modify
                        // date and the batch audit status.
                        var searchFormateModel = CommonFunctionHelper.GetSearchFormate(item);
                        sql = string.Format(@"Update T_AR_RECEIVABLE set {0}
                                                                where  {1};", searchFormateModel.UpdateField, searchFormateModel.PKField);
                        var modifyNum = conn.Execute(sql, item, tran);
                        // The row count is used only for logging; an item that updates no row does
                        // not stop the batch.
                        result = modifyNum > 0 ? true : false;
                        if (result)
                        {
                            logger.Info(string.Format("收货单{0}修改应收成功。参数：{1}", item.WayBillId, StringUtils.JsonToString(item)));
                        }
                    }
                    else
                    {
                        // New items get the current user as creator before the insert statement is
                        // generated.
                        item.CreaterId = userSession.UserId;
                        var searchFormateModel = CommonFunctionHelper.GetSearchFormate(item);
                        string insertSql = string.Format(@"insert T_AR_RECEIVABLE {0}
                                                                values {1};SELECT SCOPE_IDENTITY();", searchFormateModel.InsertField, searchFormateModel.InsertValue);
                        // The INSERT and SCOPE_IDENTITY() run in one batch inside the transaction
                        // and return the new id.
                        var insertNum = conn.QueryFirstOrDefault<int>(insertSql, item, tran);
                        result = insertNum > 0 ? true : false;
                        // The new id is written back onto the item, so the caller's object carries
                        // it after the call.
                        item.Id = Convert.ToInt64(insertNum);
                        if (result)
                        {
                            logger.Info(string.Format("收货单{0}添加应收成功。参数：{1}", item.WayBillId, StringUtils.JsonToString(item)));
                        }
                    }
                }
            }
                tran.Commit();
            }
            // The operation log is written after the commit and outside the connection, against
            // the first item's waybill; an exception earlier in the method means no log entry.
            CommonDALHelper.WriteOperateLog(new OperationLogModel()
            {
                UserId = userSession.UserId,
                BillId = batchReceivables.Receivables[0].WayBillId,
                TableName = DBTableName.WAYBILL,
                OperateDate = System.DateTime.Now.ToString(),
                OperateType = "管理应收",
                Contents = string.Format("收货单{0}管理应收", batchReceivables.Receivables[0].WayBillId),
                JsonData = "",
                Remarks = ""
            });
            // Success is returned whenever no exception occurred, whatever the per-item row counts
            // were.
            httpResponse.code = HttpResponseCode.Success;
            return httpResponse;

        }

        /// <summary>
        /// 删除收货单应收
        /// </summary>
        /// <param name="receivableInfoModel"></param>
        /// <param name="userSession"></param>
        /// <returns></returns>
        public static bool DeleteReceivableInfo(ReceivableInfoModel receivableInfoModel, UserSession userSession)
        {
            // Deletes one receivable by Id, unless it is missing or already tied to a statement,
            // and writes an operation log entry when a row was removed.
            bool result = false;
            // A null or non-positive Id throws before any database work.
            if (receivableInfoModel.Id == null || receivableInfoModel.Id <= 0)
            {
                throw new Exception("请传入需要删除应收的Id");
            }
            using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
            {
                string sql = "";
                if (conn.State == System.Data.ConnectionState.Closed)
                    conn.Open();
                //是否已生成对账单
                sql = string.Format(@"select a.FId Id,FWAYBILLID WayBillId,b.FNAME ExpenseTypeName,c.FSTATEMENTID StatementId from T_AR_RECEIVABLE a 
                        left join T_BD_SUPPORTINFO b on a.FExpenseTypeId=b.FID 
                        left join T_AR_STATEMENTRECEIVABLE c on c.FRECEIVABLEID=a.FId
                            where  a.FID='{0}'  ", receivableInfoModel.Id);

                // Loads the receivable with its waybill, expense type name and any statement link;
                // the values are reused for the log entry.
                var sqlWaybillStatement = conn.QueryFirstOrDefault<ReceivableInfoModel>(sql);
                // An unknown or already deleted Id is reported as an error instead of returning
                // false.
                if (sqlWaybillStatement == null)
                {
                    throw new Exception(string.Format("所传入的应收未找到或已删除"));
                }
                // A receivable that is already on a statement must have that statement withdrawn
                // before it can be deleted.
                if (sqlWaybillStatement != null && sqlWaybillStatement.StatementId != null && sqlWaybillStatement.StatementId > 0)
                {
                    throw new Exception(string.Format("所传入的应收已生成对账单，请先撤回对账单"));
                }
                if (receivableInfoModel.Id != null && receivableInfoModel.Id > 0)
                {
                    sql = string.Format(@"delete T_AR_RECEIVABLE  where  Fid={0};", receivableInfoModel.Id);
                    // Only the numeric id in the statement text selects the row; result is true
                    // when a row was removed.
                    var modifyNum = conn.Execute(sql, receivableInfoModel);
                    result = modifyNum > 0 ? true : false;
                    if (result)
                    {
                        // The log entry is written on the same open connection, with the
                        // receivable as the bill and the full request model as JSON.
                        CommonDALHelper.WriteOperateLog(new OperationLogModel()
                        {
                            UserId = userSession.UserId,
                            BillId = sqlWaybillStatement.Id,
                            TableName = DBTableName.RECEIVABLE,
                            OperateDate = System.DateTime.Now.ToString(),
                            OperateType = "删除收货单应收",
                            Contents = string.Format("删除收货单{0}应收{1}", sqlWaybillStatement.WayBillId, sqlWaybillStatement.ExpenseTypeName),
                            JsonData = JsonConvert.SerializeObject(receivableInfoModel),
                        }, conn);
                        logger.Info(string.Format("收货单{0}添加应收成功。参数：{1}", receivableInfoModel.WayBillId, StringUtils.JsonToString(receivableInfoModel)));
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// 批量保存应收单，同 BatchModifyReceivableInfo
        /// </summary>
        public static HttpResponseModel BatchSaveReceivableInfo(BatchReceivables batchReceivables, UserSession userSession) => BatchModifyReceivableInfo(batchReceivables, userSession);

        /// <summary>
        /// 生成分仓应收：所选收货单已确认分类（T_AR_RECEIVABLE_VOLUME）而还没有应收的每一行生成一笔运费应收，待审核。
        /// 单价取客户报价方案里该计费渠道的海运价目表、收货单目的地、计费值所在区间的价格（不足起步量按起步量计），
        /// 金额 = 单价 × 计费数量，本位币金额按价目表币别到客户币别的汇率换算
        /// </summary>
        /// <param name="batchWaybillModel">WaybillIds：收货单Id</param>
        /// <param name="userSession"></param>
        /// <returns></returns>
        public static bool GenerateReceivableInfo(BatchWaybillModel batchWaybillModel, UserSession userSession)
        {
            // Creates one unaudited freight receivable for each volume line of the given waybills
            // that has no receivable yet. Every line is priced first, and all rows are then
            // inserted in one transaction; any line that cannot be priced or converted aborts the
            // call before anything is written.
            bool result = false;
            if (batchWaybillModel == null || batchWaybillModel.WaybillIds == null || batchWaybillModel.WaybillIds.Count < 1)
            {
                throw new Exception("请传入收货单Id");
            }
            // The string ids are converted to long; a non-numeric id throws here.
            List<long> waybillIds = batchWaybillModel.WaybillIds.Select(id => Convert.ToInt64(id)).ToList();
            using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
            {
                if (conn.State == System.Data.ConnectionState.Closed)
                    conn.Open();
                // Finds the expense type named 运费. Rows with a lower FFORBIDSTATUS (null counts as
                // 0) come first, and ties go to the lowest FID.
                string sql = @"select top 1 FID from T_BD_SUPPORTINFO where FNAME=@Name order by isnull(FFORBIDSTATUS,0),FID";
                long? expenseTypeId = conn.QueryFirstOrDefault<long?>(sql, new { Name = "运费" });
                if (expenseTypeId == null || expenseTypeId <= 0)
                {
                    throw new Exception("费用类型运费不存在，请核查！");
                }
                // One row per confirmed volume line that has no receivable yet. The container is
                // the waybill's (last) loading container.
                sql = @"select arv.FID VolumeId,arv.FPACKAGINGID PackagingId,arv.FWAYBILLID WaybillId,arv.FBILLINGVALUE BillingValue,arv.FSHIPPINGCHANNELID SalesChannelId
                            ,sw.FNUMBER Number,sw.FCUSTOMERID CustomerId,bc.FNUMBER CustomerNumber,bc.FSCHEMEID SchemeId,bc.FCURRENCYID CustomerCurrencyId,sw.FPORTID PortId
                            ,scw.FCONTAINERID ContainerId
                        from T_AR_RECEIVABLE_VOLUME arv
                        left join T_AR_RECEIVABLE ar on ar.FVOLUMEID=arv.FID
                        left join T_SAL_WAYBILL sw on sw.FID=arv.FWAYBILLID
                        left join T_BD_CUSTOMER bc on bc.FID=sw.FCUSTOMERID
                        left join (select FWAYBILLID,max(FCONTAINERID) FCONTAINERID from T_SAL_CONTAINER_W group by FWAYBILLID) scw on scw.FWAYBILLID=sw.FID
                        where arv.FWAYBILLID in @Ids and ar.FID is null order by arv.FWAYBILLID,arv.FID";
                // Volume lines with no receivable; each carries the customer's pricing scheme and
                // currency, the waybill port and one container id (the highest FCONTAINERID linked
                // to the waybill).
                List<WaybillReceivableModel> volumes = conn.Query<WaybillReceivableModel>(sql, new { Ids = waybillIds }).ToList();
                if (volumes.Count < 1)
                {
                    throw new Exception("所选收货单没有待生成运费的明细，请先确认分类");
                }
                // Rows are only collected here; nothing is inserted until every line has been
                // priced.
                var receivables = new List<object>();
                foreach (var item in volumes)
                {
                    // A waybill without a customer stops the whole run.
                    if (item.CustomerId == null || item.CustomerId <= 0)
                    {
                        throw new Exception(string.Format("收货单{0}没有客户，不能生成应收", item.Number));
                    }
                    // A null billing value is priced as 0, so it falls back to the tier's start
                    // volume.
                    decimal billingValue = item.BillingValue ?? 0;
                    sql = @"select top 1 e.FPRICE Price,isnull(e.FSTARTVOLUME,0) StartVolume,p.FCURRENCYID CurrencyId
                            from T_SAL_MARINEPRICELIST p inner join T_SAL_MARINEPRICELISTENTRY e on e.FMARINEPRICELISTID=p.FID
                            where p.FSCHEMEID=@SchemeId and p.FSHIPPINGCHANNELID=@ShippingChannelId and e.FCOUNTRYID=@CountryId
                            and isnull(e.FFROMVOLUME,0)<=@Value and (isnull(e.FENDVOLUME,0)=0 or e.FENDVOLUME>=@Value)
                            order by e.FFROMVOLUME desc";
                    // Chooses the tier of the customer's scheme and channel whose range holds the
                    // value. A null or 0 end volume means the tier has no upper bound, the port id
                    // is matched against the entry's country, and the tier with the highest start
                    // of range wins. For example, with tiers 0–10 and 10–open, a value of 10
                    // matches both and the 10–open tier is used.
                    var price = conn.QueryFirstOrDefault(sql, new { SchemeId = item.SchemeId, ShippingChannelId = item.SalesChannelId, CountryId = item.PortId, Value = billingValue });
                    // The result is dynamic; a missing row or a null price both stop generation.
                    if (price == null || price.Price == null)
                    {
                        throw new Exception(string.Format("收货单{0}的客户报价方案没有该计费渠道和目的地的价格，不能生成运费", item.Number));
                    }
                    decimal unitPrice = Convert.ToDecimal(price.Price);
                    decimal startVolume = Convert.ToDecimal(price.StartVolume);
                    // The tier's start volume is the minimum billed quantity. For example, billing
                    // value 0.8, start volume 1 and unit price 120 give quantity 1 and amount
                    // 120.00.
                    decimal chargeQuantity = Math.Max(billingValue, startVolume);
                    // Math.Round with two places uses banker's rounding, so 0.125 becomes 0.12.
                    decimal amount = Math.Round(unitPrice * chargeQuantity, 2);
                    // The receivable takes the price list's currency when it has one, and the
                    // customer's currency otherwise.
                    long? currencyId = item.CustomerCurrencyId;
                    if (price.CurrencyId != null)
                    {
                        currencyId = Convert.ToInt64(price.CurrencyId);
                    }
                    // The rate stays 1 when both currencies are the same or when either is
                    // unknown.
                    decimal exchangeRate = 1;
                    if (currencyId != null && item.CustomerCurrencyId != null && currencyId != item.CustomerCurrencyId)
                    {
                        sql = @"select top 1 FEXCHANGERATE from T_BD_EXCHANGERATE where FCURRENCYID=@CurrencyId and FEXCHANGECURRENCYID=@ExchangeCurrencyId
                                and isnull(FFORBIDSTATUS,0)=0 order by FCREATEDATE desc,FID desc";
                        // Uses the most recently created enabled rate from the price-list currency
                        // to the customer currency. For example, amount 120.00 with rate 7.1 gives
                        // a base amount of 852.00.
                        decimal? rate = conn.QueryFirstOrDefault<decimal?>(sql, new { CurrencyId = currencyId, ExchangeCurrencyId = item.CustomerCurrencyId });
                        if (rate == null || rate <= 0)
                        {
                            throw new Exception(string.Format("收货单{0}的价目表币别没有到客户币别的汇率，不能生成运费", item.Number));
                        }
                        exchangeRate = rate.Value;
                    }
                    // Each receivable number is the waybill number and the volume line id joined
                    // by a hyphen, such as "WB001-55".
                    receivables.Add(new
                    {
                        Number = string.Format("{0}-{1}", item.Number, item.VolumeId),
                        WaybillId = item.WaybillId,
                        VolumeId = item.VolumeId,
                        PackagingId = item.PackagingId,
                        ContainerId = item.ContainerId,
                        CustomerId = item.CustomerId,
                        ExpenseTypeId = expenseTypeId,
                        CurrencyId = currencyId,
                        UnitPrice = unitPrice,
                        ChargeQuantity = chargeQuantity,
                        Amount = amount,
                        ExchangeRate = exchangeRate,
                        BaseCurrencyAmount = Math.Round(amount * exchangeRate, 2),
                        CreaterId = userSession.UserId
                    });
                }
                // The transaction covers only the inserts; every lookup and check has already run.
                System.Data.IDbTransaction tran = conn.BeginTransaction();
                sql = @"insert T_AR_RECEIVABLE(FNUMBER,FWAYBILLID,FVOLUMEID,FPACKAGINGID,FCONTAINERID,FCUSTOMERID,FEXPENSETYPEID,FCURRENCYID,FUNITPRICE,FCHARGEQUANTITY
                            ,FAMOUNT,FEXCHANGERATE,FBASECURRENCYAMOUNT,FAUDITSTATUS,FCREATERID,FCREATEDATE)
                        values (@Number,@WaybillId,@VolumeId,@PackagingId,@ContainerId,@CustomerId,@ExpenseTypeId,@CurrencyId,@UnitPrice,@ChargeQuantity
                            ,@Amount,@ExchangeRate,@BaseCurrencyAmount,'0',@CreaterId,getdate())";
                // Dapper runs the INSERT once for each element of the list and returns the total
                // row count.
                int count = conn.Execute(sql, receivables, tran);
                tran.Commit();
                result = count > 0;
                logger.Info(string.Format("生成应收{0}笔。操作人：{1}，参数：{2}", count, userSession.UserId, StringUtils.JsonToString(batchWaybillModel)));
            }
            // The log entry is filed against the first waybill id, lists all requested ids, and
            // records the outcome as 成功 or 失败.
            CommonDALHelper.WriteOperateLog(new OperationLogModel()
            {
                UserId = userSession.UserId,
                BillId = waybillIds[0],
                TableName = DBTableName.RECEIVABLE,
                OperateDate = DateTime.Now.ToString(),
                OperateType = "生成应收",
                Contents = string.Format("收货单{0}生成应收", string.Join(",", waybillIds)),
                JsonData = result ? "成功" : "失败",
                Remarks = ""
            });
            return result;
        }
    }
}
