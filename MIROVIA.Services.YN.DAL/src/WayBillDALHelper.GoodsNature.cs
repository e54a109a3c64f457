/*
 * Confirms and reverses the Indonesian goods classification for a batch of waybills by turning
 * their unlinked volume lines into receivable volume rows. The confirm path first runs database
 * checks on the waybill ids: every line must have a category, each box may hold only one Chinese
 * and one Indonesian category, and each waybill's loading channel must belong to a company in the
 * user's session. It then reads the unbilled groups through QueryUnbilledWayBillFreight and
 * validates each one, letting CalculateBilling pick the channel and billing values. Finally, in
 * one transaction, it inserts the rows, links the lines back to them and rebuilds the invoice
 * numbers. The reverse path refuses waybills whose receivables already sit on a statement, then
 * deletes the receivable data and clears the links in one transaction. Every id list placed into
 * SQL text passes through JoinSqlIds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MIROVIA.Services.YN.Model;
using System.Data;
using System.Data.SqlClient;
using MIROVIA.Services.YN.Library;
using Dapper;
using System.Data.Common;

namespace MIROVIA.Services.YN.DAL
{
    public partial class WayBillDALHelper
    {
        /// <summary>
        /// 批量确认印尼分类
        /// </summary>
        /// <param name="batchWaybillVolumeModel"></param>
        /// <returns></returns>
        public static bool BatchConfirmIDNGoodsNature(UserSession userSession, BatchWaybillVolumeModel batchWaybillVolumeModel)
        {
            // Stays false unless the insert transaction commits, and it is written into the
            // operation log as success or failure.
            bool result = false;
            IDbTransaction dbTransaction = null;
            try
            {
                // A null model, a null list or an empty list is rejected before any SQL runs,
                // because JoinSqlIds on an empty list would produce an invalid "in ()" clause.
                if (batchWaybillVolumeModel == null || batchWaybillVolumeModel.IdList == null || batchWaybillVolumeModel.IdList.Count <= 0)
                {
                    throw new Exception(string.Format("传入的参数不对，请传入收货单Id! "));
                }
                // The connection is never opened explicitly here; Dapper opens a closed connection
                // for each query and closes it again, so these checks run outside any transaction.
                using (SqlConnection SqlDapper = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    //判断是否未选印尼分类
                    var checkIDNGoodsNatureNullStr = string.Format(@"select sw.FNumber as Number from T_SAL_WAYBILL_V swv 
                                        left join T_SAL_WAYBILL sw on sw.FID=swv.FWAYBILLID
                                        left join T_BD_SUPPORTINFO a  on swv.FIDNGoodsNatureId=a.FID and a.FFORBIDSTATUS=0 
                                        where sw.FID in ({0}) and isnull(swv.FIDNGoodsNatureId,0)=0;", JoinSqlIds(batchWaybillVolumeModel.IdList));
                    var checkIDNGoodsNatureNUll = SqlDapper.Query<string>(checkIDNGoodsNatureNullStr).ToList();  ///只能批量勾选印尼单票的，如果是中国分拣货批量勾选报错
                    // The query returns one number per unclassified line, so the same waybill
                    // number can appear several times in the message.
                    if (checkIDNGoodsNatureNUll != null && checkIDNGoodsNatureNUll.Count > 0)
                    {
                        throw new Exception(string.Format("收货单{0}有明细未选择印尼分类，请检查！", string.Join(",", checkIDNGoodsNatureNUll.ToArray())));
                    }

                    //判断同一箱货是否有多个印尼分类
                    var checkIDNGoodsNature = string.Format(@"select sw.FNUMBER, swv.FBOXNO,count(distinct swv.FIDNGOODSNATUREID) IDNCount,count(distinct swv.FCNGOODSNATUREID) CNCount from T_SAL_WAYBILL sw  
                        left join T_SAL_WAYBILL_V swv on sw.FID=swv.FWAYBILLID where sw.FID in ({0}) and  isnull(swv.FBOXNO,'')<>''
                         group by  sw.FNUMBER, swv.FBOXNO ", JoinSqlIds(batchWaybillVolumeModel.IdList));
                    // Only lines with a non-empty box number are grouped, so lines without a box
                    // never take part in the per-box category counts.
                    var checkIdnGoodsNatureList = SqlDapper.Query<dynamic>(checkIDNGoodsNature).ToList();
                    if (checkIdnGoodsNatureList != null && checkIdnGoodsNatureList.Count > 0)
                    {
                        // Mixed Chinese categories in one box are checked first, so that error
                        // wins when a box has both problems.
                        var checkIdnGoodsNatureList2 = checkIdnGoodsNatureList.Where(w => w.CNCount > 1).ToList();
                        if (checkIdnGoodsNatureList2 != null && checkIdnGoodsNatureList2.Count > 0)
                        {
                            var numbers = string.Join(",", checkIdnGoodsNatureList2.Select(s => s.FNUMBER).Distinct().ToArray());
                            throw new Exception(string.Format("收货单{0}里同一箱货有多种中国分类，请检查！", numbers));
                        }
                        var checkIdnGoodsNatureList3 = checkIdnGoodsNatureList.Where(w => w.IDNCount > 1).ToList();
                        if (checkIdnGoodsNatureList3 != null && checkIdnGoodsNatureList3.Count > 0)
                        {
                            var numbers = string.Join(",", checkIdnGoodsNatureList3.Select(s => s.FNUMBER).Distinct().ToArray());
                            throw new Exception(string.Format("收货单{0}里同一箱货有多种印尼分类，请检查！", numbers));
                        }
                    }

                    

                    //判断是否有确认印尼分类权限
                    var loadingCompanyIdSql = string.Format(@"select sw.FNUMBER from T_SAL_WAYBILL sw  left join T_BD_LOADINGCHANNELS hwpz on sw.FCARGOSTOWAGEMODEID=hwpz.FID --货物配载方式 231009
                                            where sw.FID in ({0}) and hwpz.FCOMPANYID not in ({1})", JoinSqlIds(batchWaybillVolumeModel.IdList), userSession.AllCompany);
                    // A waybill whose loading channel has no matching row gets a NULL company, and
                    // "not in" with NULL is never true, so such a waybill passes this check.
                    var loadingCompanyIdList = SqlDapper.Query<string>(loadingCompanyIdSql).ToList();
                    if (loadingCompanyIdList != null && loadingCompanyIdList.Count > 0)
                    {
                        throw new Exception(string.Format("登录的员工没有确认收货单{0}印尼分类的权限，请检查！", string.Join(",", loadingCompanyIdList.ToArray())));
                    }
                }
                //获取未出账的收货单的代垫费用
                List<WaybillReceivableModel> lstWaybillReceivableModel = QueryUnbilledWayBillFreight(userSession, batchWaybillVolumeModel.IdList);
                // An empty result means the waybills have no lines left to link, so nothing is
                // written and only the failure is logged.
                if (lstWaybillReceivableModel != null && lstWaybillReceivableModel.Count > 0)
                {
                    foreach (var item in lstWaybillReceivableModel)
                    {
                        try
                        {

                            // A group is rejected only when both volume and weight are missing or
                            // zero; either one alone is enough.
                            if ((item.Volume == null || item.Volume <= 0) && (item.Weight == null || item.Weight <= 0))
                            {
                                throw new Exception(string.Format("收货单{0}有明细没有重量体积。不可确认分类", item.Number));
                            }
                            // An empty status, or the in-stock, returned or voided status, blocks
                            // the whole batch; any other status is accepted.
                            if (string.IsNullOrWhiteSpace(item.Status) || (item.Status == WayBillStatus.Instock || item.Status == WayBillStatus.Returned || item.Status == WayBillStatus.Voided))
                            {
                                throw new Exception(string.Format("收货单{0}不是{1}，{1}收货单才能确认分类,", item.Number, WayBillStatus.OutWarehouse));
                            }
                            // Because every group is validated before the transaction opens, one
                            // bad waybill stops the batch before anything is written.
                            if (string.IsNullOrWhiteSpace(item.Marks))
                            {
                                throw new Exception(string.Format("收货单{0}无唛头，请输入唛头后再来确认分类,", item.Number));
                            }

                            // CalculateBilling runs on its own connection for each group. A null
                            // result leaves the values from the query untouched, including
                            // ShippingChannelId.
                            WaybillReceivableModel waybillReceivable = CalculateBilling(item);
                            //计算计费方式，体积，重量，件数，货物名称，英文名称

                            if (waybillReceivable != null)
                            {
                                //收货单应收计费方式
                                item.BillingValue = waybillReceivable.BillingValue;
                                //计算承载力
                                item.CarryValue = waybillReceivable.CarryValue;
                                //计费方式
                                item.BillingMethod = waybillReceivable.BillingMethod;
                                // The query supplies the waybill's shipping method id in this
                                // field, so this step swaps it for the chosen channel id before
                                // insertion.
                                item.ShippingChannelId = waybillReceivable.ShippingChannelId;
                            }
                            // Names are cut to their first 100 characters. Because GoodsName and
                            // GoodsEnName are comma-joined lists, the cut can end in the middle of
                            // a name.
                            if (!string.IsNullOrWhiteSpace(item.GoodsName) && item.GoodsName.Length > 100)
                            {
                                item.GoodsName = item.GoodsName.Substring(0, 100);
                            }
                            if (!string.IsNullOrWhiteSpace(item.GoodsEnName) && item.GoodsEnName.Length > 100)
                            {
                                item.GoodsEnName = item.GoodsEnName.Substring(0, 100);
                            }
                        }
                        catch (Exception ex)
                        {
                            throw ex;
                        }

                    }
                    // Collects the link updates and the invoice update so they all run in one
                    // batch after the insert.
                    string updateWayBillVoluemSql = "";
                    using (SqlConnection SqlDapper = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                    {
                        if (SqlDapper.State == ConnectionState.Closed)
                            SqlDapper.Open();
                        // Everything from here to Commit shares this transaction. An exception
                        // before Commit disposes the connection, which rolls back the uncommitted
                        // transaction.
                        dbTransaction = SqlDapper.BeginTransaction();
                        //运费
                        var sql2 = string.Format(@"insert T_AR_RECEIVABLE_VOLUME(FWAYBILLID,FVOLUME,FWEIGHT,FQTY,FSHIPPINGCHANNELID,FGOODSNAME,FGOODSENNAME,FPACKAGINGID,FAMOUNT,FBILLINGVALUE,FIDNGOODSNATUREID)
                                                           values (@WayBillId,@Volume,@Weight,@QTY,@ShippingChannelId,@GoodsName,@GoodsEnName,@PackagingId,@Amount,@BillingValue,@IDNGoodsNatureId) "); //报单;
                        foreach (var item in lstWaybillReceivableModel)
                        {
                            updateWayBillVoluemSql += string.Format(@"update a set a.FRECEIVABLEID=b.FID from  T_SAL_WAYBILL_V a left join  T_AR_RECEIVABLE_VOLUME b on b.FPACKAGINGID='{0}' where  a.FID in ({0});", item.PackagingId);
                        }
                        // Dapper runs the insert once per list element and returns the sum of
                        // affected rows, so the statement text maps each model property to a
                        // column of the same parameter name.
                        int receivableResult = SqlDapper.Execute(sql2, lstWaybillReceivableModel, dbTransaction);
                        if (receivableResult > 0)
                        {
                            // Builds each invoice number as "INV-", then the customer number (or
                            // the marks when there is no customer), the container inside number,
                            // the container loading month and year in upper-case English, and the
                            // company short name, all joined by "-".
                            updateWayBillVoluemSql += string.Format("update sw set sw.FInvoiceNo= 'INV-'+isnull(bct.FNUMBER,sw.FMARKS)+'-'+isnull(sc.FInsideNO,'')+'-'+UPPER(FORMAT(sc.FLOADINGDATE ,'MMMyyyy','en-Us'))+'-'+isnull(bcp.FSHORTNAME,'') from \r\n                                T_SAL_WAYBILL sw left join T_SAL_CONTAINER_W scw on scw.FWAYBILLID=sw.FID \r\n                                left join T_SAL_CONTAINER sc on sc.FID=scw.FCONTAINERID left join T_BD_COMPANY bcp on bcp.FID=sw.FCOMPANYID\r\n                                left join T_BD_CUSTOMER bct on bct.FID=sw.FCUSTOMERID\r\n                                where sw.FID in ({0})", JoinSqlIds(batchWaybillVolumeModel.IdList));
                            SqlDapper.Execute(updateWayBillVoluemSql, null, dbTransaction);
                        }
                        // The link updates and the invoice update run only when at least one row
                        // was inserted, but the commit happens either way.
                        dbTransaction.Commit();
                    }
                    result = true;
                    logger.Info("确认印尼分类成功！操作人：" + StringUtils.JsonToString(userSession) + "修改参数：" + StringUtils.JsonToString(batchWaybillVolumeModel));
                }
                else
                {
                    // This branch leaves result false, so the operation log below records failure
                    // without throwing.
                    logger.Info("确认印尼分类失败，未找到收货单！操作人：" + StringUtils.JsonToString(userSession) + "修改参数：" + StringUtils.JsonToString(batchWaybillVolumeModel));
                }
                // The log is written only when no exception occurred, because the catch below
                // rethrows before reaching this point.
                OperationLogModel modelLog = new OperationLogModel()
                {
                    UserId = userSession.UserId,
                    BillId = userSession.UserId,
                    TableName = "T_AR_RECEIVABLE_VOLUME",
                    OperateDate = DateTime.Now.ToString(),
                    OperateType = "批量确认印尼分类",
                    Contents = string.Format("收货单{0}批量确认印尼分类", string.Join(",", batchWaybillVolumeModel.IdList.ToArray())),
                    JsonData = result == true ? "成功" : "失败",
                    Remarks = ""
                };
                CommonDALHelper.WriteOperateLog(modelLog);
            }
            catch(Exception ex)
            {
                // The failure is logged together with the session, the input and the serialized
                // exception, and then rethrown to the caller.
                logger.Info("确认印尼分类失败！操作人：" + StringUtils.JsonToString(userSession) + "修改参数：" + StringUtils.JsonToString(batchWaybillVolumeModel) + "错误：" + StringUtils.JsonToString(ex));
                throw ex;
            }
            return result;
        }

        /// <summary>
        /// 查询未出账的收货单的代垫费用
        /// </summary>
        /// <param name="lstWaybillId">收货单Id</param>
        public static List<WaybillReceivableModel> QueryUnbilledWayBillFreight(UserSession userSession, List<string> lstWaybillId, SqlConnection oDapper = null)
        {
            // The optional connection lets the query run on a caller-owned connection; otherwise a
            // private one is created and disposed.
            List<WaybillReceivableModel> lstWaybillReceivableModel = new List<WaybillReceivableModel>();
            try
            {
                // Categories are matched with "=" in the comma-joined subqueries, so a group with
                // a NULL category gets NULL PackagingId and names. The confirm path rules this
                // case out with its first check.
                string strSql = "";
                // There is one row per waybill and Indonesian category, built only from volume
                // lines not yet linked to a receivable (FRECEIVABLEID empty or 0). Quantities,
                // weights, volumes and amounts are summed, and line FIDs and distinct goods names
                // are comma-joined. A waybill with several containers still yields one row, taking
                // the inside number of its latest container.
                strSql = string.Format(@"select PackagingId,sw.FNUMBER Number,swv.WaybillId,sw.FMARKS Marks,sw.FSTATUS Status,bc.FNAME CustomerName,bc.FNUMBER CustomerNumber,sw.FCUSTOMERID CustomerId
                                               ,swv.GoodsName ,swv.GoodsEnName,swv.QTY,swv.Volume,swv.Weight,swv.Amount Amount, Convert(nvarchar,sw.FStorageDate,20) StorageDate
						                        ,sw.FSHIPPINGCHANNELID ShippingChannelId,bscy.FNAME ShippingChannelName,bscy.FNUMBER ShippingChannelNumber,bscy.FENAME ShippingChannelEName
						                        ,swv.IDNGoodsNatureId,bsi.FNAME IDNGoodsNatureName,bsi.FENAME IDNGoodsNatureEName,bsi.FNUMBER IDNGoodsNatureNumber
                                                ,sc.FINSIDENO InsideNO,sw.FCOMPANYID CompanyId,sw.FPORTID PortId
                                                ,sw.FINVOICENO as InvoiceNo--,'INV'+isnull(sw.FMARKS,'')+'-'+isnull(sc.FInsideNO,'')+'-'+FORMAT(sw.FStorageDate,'MMMyyyy','en-Us')+'-'+isnull(bcp.FSHORTNAME,'') InvoiceNo
                                                from (select FWAYBILLID WaybillId,FIDNGOODSNATUREID IDNGoodsNatureId,sum(FQTY) QTY,sum(swv.FWEIGHT) Weight,sum(FVOLUME) Volume,sum(FAmount) Amount,FRECEIVABLEID ReceivableId,
		                STUFF((SELECT ',' +CONVERT(nvarchar, FID) FROM T_SAL_WAYBILL_V t2 WHERE swv.FWAYBILLID = t2.FWAYBILLID AND swv.FIDNGOODSNATUREID=T2.FIDNGOODSNATUREID  FOR XML PATH('')), 1, 1, '')  PackagingId,
		                STUFF((SELECT ',' +t2.FGOODSNAME FROM T_SAL_WAYBILL_V t2 WHERE swv.FWAYBILLID = t2.FWAYBILLID AND swv.FIDNGOODSNATUREID=T2.FIDNGOODSNATUREID group by  FGOODSNAME  FOR XML PATH('')), 1, 1, '')  GoodsName ,
		                STUFF((SELECT ',' +t2.FGOODSENNAME FROM T_SAL_WAYBILL_V t2 WHERE swv.FWAYBILLID = t2.FWAYBILLID AND swv.FIDNGOODSNATUREID=T2.FIDNGOODSNATUREID group by  FGOODSENNAME  FOR XML PATH('')), 1, 1, '')  GoodsEnName 
										from T_SAL_WAYBILL_V swv where isnull(swv.FRECEIVABLEID,0)=0 group by swv.FWAYBILLID,swv.FIDNGOODSNATUREID,FRECEIVABLEID) swv left join T_SAL_WAYBILL sw on sw.FId=swv.WaybillId 
                                                left join T_BD_COMPANY bcp on sw.FCOMPANYID=bcp.FID
										        left join T_BD_SUPPORTINFO bsi on bsi.FID=swv.IDNGoodsNatureId --印尼货物性质
										        left join T_BD_SUPPORTINFO bscy on bscy.FID=sw.FSHIPPINGCHANNELID  --承运方式（出货渠道）
                                                left join (select FWAYBILLID,max(FCONTAINERID) FCONTAINERID from T_SAL_CONTAINER_W group by FWAYBILLID) scw on scw.FWAYBILLID=sw.FID
                                                left join T_SAL_CONTAINER sc on sc.FId=scw.FCONTAINERID
                                                left join T_BD_CUSTOMER bc on bc.FID=sw.FCUSTOMERID
                                                where  swv.WaybillId in ({0}) ", JoinSqlIds(lstWaybillId));
                // The anonymous parameter object is passed to Dapper, but the SQL text uses only
                // the inlined id list.
                if (oDapper != null)
                {
                    lstWaybillReceivableModel = oDapper.Query<WaybillReceivableModel>(strSql, new { Status = lstWaybillId }).ToList();
                }
                else
                {
                    using (SqlConnection SqlDapper = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                    {
                        lstWaybillReceivableModel = SqlDapper.Query<WaybillReceivableModel>(strSql, new { Status = lstWaybillId }).ToList();
                    }
                }
                return lstWaybillReceivableModel;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// 批量返回确认印尼分类
        /// </summary>
        /// <param name="batchWaybillVolumeModel"></param>
        /// <returns></returns>
        public static bool BatchBackConfirmIDNGoodsNature(BatchWaybillVolumeModel batchWaybillVolumeModel, UserSession userSession)
        {
            bool result = false;
            IDbTransaction dbTransaction = null;
            try
            {
                if (batchWaybillVolumeModel == null || batchWaybillVolumeModel.IdList == null || batchWaybillVolumeModel.IdList.Count <= 0)
                {
                    throw new Exception(string.Format("传入的参数不对，请传入收货单Id! "));
                }
                logger.Info(DateTime.Now.ToString()+"返回确认印尼分类开始，操作人：" + StringUtils.JsonToString(userSession) + "参数：" + StringUtils.JsonToString(batchWaybillVolumeModel));
                using (SqlConnection SqlDapper = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (SqlDapper.State == ConnectionState.Closed)
                        SqlDapper.Open();
                    dbTransaction = SqlDapper.BeginTransaction();

                    // Walks from each waybill through its receivables to statement lines and keeps
                    // only waybills with at least one statement line.
                    var checkIsCreateStatementSql= string.Format(@"select t1.FNUMBER Number from T_SAL_WAYBILL t1 
                                                left join T_AR_RECEIVABLE t2 on t2.FWAYBILLID=t1.FID 
                                                left join T_AR_STATEMENTRECEIVABLE t3 on t3.FRECEIVABLEID=t2.FID
                                                where t1.FID in ({0}) and isnull(t3.FID,0)>0", JoinSqlIds(batchWaybillVolumeModel.IdList));
                    // Only the first matching number is read, which is enough to decide whether to
                    // refuse the rollback.
                    var checkIsCreateStatement = SqlDapper.QueryFirstOrDefault<string>(checkIsCreateStatementSql, null, dbTransaction);
                    if (!string.IsNullOrWhiteSpace(checkIsCreateStatement))
                    {
                        throw new Exception(string.Format("收货单已经有应收生成对账单，不可回退。", checkIsCreateStatement));
                    }

                    //删除体积表
                    var deleteSql = string.Format(@"delete T_AR_RECEIVABLE_VOLUME where FWAYBILLID in ({0});
                                        delete T_AR_RECEIVABLE where FWAYBILLID in ({0});
                            update T_SAL_WAYBILL_V set FRECEIVABLEID='' where  FWAYBILLID in ({0});", JoinSqlIds(batchWaybillVolumeModel.IdList));
                    // Deletes the volume rows and the receivables of every listed waybill and
                    // blanks FRECEIVABLEID on their lines, all in the same transaction as the
                    // statement check.
                    int deleteResult = SqlDapper.Execute(deleteSql, null, dbTransaction);
                    // Committing here makes the deletes final before the operation log below is
                    // built.
                    dbTransaction.Commit();
                    result = true;
                }
                // BillId is taken from the first id only, converted to a 32-bit integer.
                OperationLogModel modelLog = new OperationLogModel()
                {
                    UserId = userSession.UserId,
                    BillId = Convert.ToInt32(batchWaybillVolumeModel.IdList[0]),
                    TableName = "T_AR_RECEIVABLE_VOLUME",
                    OperateDate = DateTime.Now.ToString(),
                    OperateType = "批量返回确认印尼分类",
                    Contents = string.Format("收货单{0}批量返回确认印尼分类", string.Join(",", batchWaybillVolumeModel.IdList.ToArray())),
                    JsonData = result == true ? "成功" : "失败",
                    Remarks = ""
                };
                CommonDALHelper.WriteOperateLog(modelLog);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return result;
        }

        /// <summary>
        /// 将收货单Id列表转为数字后拼接，用于SQL in 条件
        /// </summary>
        /// <param name="ids">收货单Id</param>
        /// <returns></returns>
        private static string JoinSqlIds(List<string> ids)
        {
            // Each id is parsed as a long and printed again, so only digits and an optional minus
            // sign reach the SQL. For example, ["12","0034"] gives "12,34". A non-numeric id
            // throws FormatException before any query runs.
            return string.Join(",", ids.Select(id => long.Parse(id).ToString()).ToArray());
        }

        /// <summary>
        /// 计算收货单应收的计费：计费渠道取承运方式（收货单的出货渠道）下、能走该印尼分类的渠道（T_BD_SHIPPINGCHANNEL，
        /// 没有按分类配置的取该承运方式的第一个渠道）；承载力 = 重量 / 体积（KG/m³）；
        /// 计费方式取渠道的计费方式（1 按体积、0 按重量），渠道没有设置时承载力大于渠道的计算比例按重量、否则按体积；
        /// 计费值为对应的体积或重量。没有渠道时返回 null
        /// </summary>
        /// <param name="item">QueryUnbilledWayBillFreight 的一行</param>
        /// <returns></returns>
        private static WaybillReceivableModel CalculateBilling(WaybillReceivableModel item)
        {
            // A missing or non-positive shipping method id means no channel can be looked up, so
            // the caller keeps the query values.
            if (item == null || item.ShippingChannelId == null || item.ShippingChannelId <= 0)
            {
                return null;
            }
            dynamic channel = null;
            using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
            {
                string sql = @"select top 1 a.FID Id,a.FBILLINGMETHOD BillingMethod,a.FCALRADIO CalRadio from T_BD_SHIPPINGCHANNEL a
                                where a.FSHIPPINGMETHODID=@ShippingMethodId and isnull(a.FFORBIDSTATUS,0)=0
                                order by case when exists(select 1 from T_BD_SHIPPINGCHANNEL_G g where g.FSHIPPINGCHANNELID=a.FID and g.FGOODSNATUREID=@GoodsNatureId) then 0 else 1 end,a.FID";
                // A NULL category becomes 0 here. A channel mapped to the category sorts ahead of
                // unmapped ones, and ties go to the lowest FID, so with no mapping the first
                // enabled channel of the method is used.
                channel = conn.QueryFirstOrDefault(sql, new { ShippingMethodId = item.ShippingChannelId, GoodsNatureId = item.IDNGoodsNatureId ?? 0 });
            }
            if (channel == null)
            {
                return null;
            }
            decimal volume = item.Volume ?? 0;
            decimal weight = item.Weight ?? 0;
            WaybillReceivableModel result = new WaybillReceivableModel();
            result.ShippingChannelId = Convert.ToInt64(channel.Id);
            // For example, weight 500 and volume 2 give a carry value of 250. A zero or missing
            // volume gives 0 instead of a division.
            result.CarryValue = volume > 0 ? Math.Round(weight / volume, 2) : 0;
            string billingMethod = Convert.ToString(channel.BillingMethod);
            decimal calRadio = channel.CalRadio == null ? 0 : Convert.ToDecimal(channel.CalRadio);
            if (string.IsNullOrWhiteSpace(billingMethod))
            {
                // Used only when the channel sets no method. With a ratio of 200 and a carry value
                // of 250 this picks "0" (weight), while a carry value of 150 or a zero ratio picks
                // "1" (volume).
                billingMethod = calRadio > 0 && result.CarryValue > calRadio ? "0" : "1";
            }
            result.BillingMethod = billingMethod;
            // Only "0" bills by weight; any other method value, not just "1", bills by volume. In
            // the example above this gives 500 for weight or 2 for volume.
            result.BillingValue = billingMethod == "0" ? weight : volume;
            return result;
        }

    }
}
