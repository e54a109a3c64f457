/*
 * Runs batch maintenance on waybill data, each method opening its own SqlConnection from
 * ConfigHelper with Dapper. One method deletes the receivables of the waybills found by invoice
 * number, and another replaces the bank accounts of a statement. A third queries container and
 * customer invoice export information, and a fourth renumbers box numbers on waybill detail lines.
 * The write methods record an operation log through CommonDALHelper.WriteOperateLog only after
 * their database work finishes. Every exception is rethrown to the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using MIROVIA.Services.YN.Model;
using log4net;
using Dapper;
using MIROVIA.Services.YN.Library;
using System.Data.SqlClient;
using System.Data;
using Microsoft.CSharp.RuntimeBinder;
using System.Runtime.CompilerServices;
using System.Data.Common;

namespace MIROVIA.Services.YN.DAL
{
    public partial class WayBillDALHelper
    {
        /// <summary>
        /// Deletes the receivables of the waybills whose FINVOICENO is in IdList, inside one
        /// transaction. It refuses if any of those waybills already has a receivable on a
        /// statement.
        /// </summary>
        public static bool BatchBackSetFreight(BatchWaybillVolumeModel batchWaybillVolumeModel, UserSession userSession)
        {
            bool result = false;
            IDbTransaction tran = null;
            try
            {
                if (batchWaybillVolumeModel == null || batchWaybillVolumeModel.IdList == null || batchWaybillVolumeModel.IdList.Count <= 0)
                {
                    throw new Exception(string.Format("传入的参数不对，请传入收货单Id! "));

                }
                logger.Info(DateTime.Now.ToString() + " 返回设置运费开始，操作人：" + StringUtils.JsonToString(userSession) + "参数：" + StringUtils.JsonToString(batchWaybillVolumeModel));

                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (conn.State == ConnectionState.Closed) conn.Open();
                    tran = conn.BeginTransaction();
                    string strSql = @"select t1.FNUMBER WayBillNumber,t1.FId WayBillId,t3.FSTATEMENTID StatementId from T_SAL_WAYBILL t1 
                                                left join T_AR_RECEIVABLE t2 on t2.FWAYBILLID=t1.FID 
                                                left join T_AR_STATEMENTRECEIVABLE t3 on t3.FRECEIVABLEID=t2.FID
                                                where t1.FINVOICENO in @InvoiceNos";
                    // Dapper expands the IdList collection into an IN list of parameters. Because
                    // of the two left joins, a waybill can appear once per receivable and
                    // statement row.
                    List<ReceivableInfoModel> list = conn.Query<ReceivableInfoModel>(strSql, new { InvoiceNos = batchWaybillVolumeModel.IdList }, tran).ToList();
                    // Waybills whose joined StatementId passes the >= 0 test are collected by
                    // number. A single hit aborts the whole batch before anything is deleted.
                    List<string> statements = list.Where(w => w.StatementId >= 0).Select(s => s.WayBillNumber).Distinct().ToList();
                    if (statements != null && statements.Count > 0)
                    {
                        throw new Exception(string.Format("收货单{0}已经有应收生成对账单，不可回退。", string.Join(",", statements.ToArray())));
                    }
                    // Distinct removes the duplicates produced by the joins. A null WayBillId
                    // becomes 0 through GetValueOrDefault.
                    List<long> waybillids = list.Select(s => s.WayBillId.GetValueOrDefault()).Distinct().ToList();
                    strSql = @"delete T_AR_RECEIVABLE where FWAYBILLID in @WaybillIds;";
                    int count = conn.Execute(strSql, new { WaybillIds = waybillids }, tran);
                    // The commit comes only after the delete succeeds, so a failed delete leaves
                    // no receivable removed.
                    tran.Commit();
                    result = true;
                }
                // A batch has no single bill id, so the current tick count is used as BillId. This
                // log is written only when no exception was thrown above.
                CommonDALHelper.WriteOperateLog(new OperationLogModel
                {
                    UserId = userSession.UserId,
                    BillId = DateTime.Now.Ticks,
                    TableName = "T_AR_RECEIVABLE",
                    OperateDate = DateTime.Now.ToString(),
                    OperateType = "批量返回设置运费",
                    Contents = string.Format("发票{0}批量返回设置运费", string.Join(",", batchWaybillVolumeModel.IdList.ToArray())),
                    JsonData = result ? "成功" : "失败",
                    Remarks = ""
                });

            }
            catch (Exception ex)
            {
                throw ex;
            }
            return result;
        }





        /// <summary>
        /// Builds a WHERE clause from the filled fields of customerInvoice. It returns one row per
        /// container, customer and invoice combination, together with the export flags and the
        /// lowest audit status.
        /// </summary>
        public static List<CustomerInvoiceInfo> QueryCustomerInvoiceInfo(CustomerInvoiceInfo customerInvoice, UserSession userSession)
        {
            List<CustomerInvoiceInfo> list = new List<CustomerInvoiceInfo>();
            try
            {
                string whereSql = " 1=1 ";
                DynamicParameters parameters = new DynamicParameters();
                if (!string.IsNullOrWhiteSpace(customerInvoice.InsideNO))
                {
                    whereSql += " and sc.FINSIDENO like @InsideNOLike";
                    parameters.Add("InsideNOLike", "%" + customerInvoice.InsideNO + "%");
                    // Clearing the property after it becomes a condition keeps its value out of
                    // GetSearchFormate and the parameters added at the end.
                    customerInvoice.InsideNO = null;
                }
                if (!string.IsNullOrWhiteSpace(customerInvoice.BegEndDate))
                {
                    // The value is expected as "A - B", which gives BegDate A and EndDate B.
                    // Without the " - " separator dates has one element, and dates[1] throws.
                    var dates = customerInvoice.BegEndDate.Split(new string[] { " - " }, StringSplitOptions.None);
                    // The first DATEDIFF test keeps loading days on or after BegDate, and the
                    // second keeps those on or before EndDate. Both ends are inclusive and the
                    // time of day is ignored.
                    whereSql += " and DATEDIFF(dd,sc.FLoadingDate,@BegDate)<=0 and DATEDIFF(dd,sc.FLoadingDate,@EndDate)>=0 ";
                    parameters.Add("BegDate", dates[0]);
                    parameters.Add("EndDate", dates[1]);
                }
                if (customerInvoice.ContainerId > 0)
                {
                    whereSql += string.Format(" and sc.FID={0}", customerInvoice.ContainerId);
                    customerInvoice.ContainerId = null;
                }
                if (customerInvoice.CustomerId > 0)
                {
                    whereSql += string.Format(" and bc.FID={0}", customerInvoice.CustomerId);
                    customerInvoice.CustomerId = null;
                }
                if (userSession != null && !string.IsNullOrWhiteSpace(userSession.AllCompany))
                {
                    // The session's company list is inserted directly into both IN lists. It is
                    // ANDed with any Company filter below, so a row must match both.
                    whereSql += string.Format(" and bc.FCOMPANY in ({0}) and sw.FCOMPANYID in ({0}) ", userSession.AllCompany);
                }
                if (!string.IsNullOrWhiteSpace(customerInvoice.Company))
                {
                    whereSql += " and bc.FCOMPANY in @Companies and sw.FCOMPANYID in @Companies  ";
                    // For example, "1, 2" becomes the list ["1","2"], which Dapper expands for
                    // both IN clauses.
                    parameters.Add("Companies", customerInvoice.Company.Split(',').Select(s => s.Trim()).ToList());
                    customerInvoice.Company = null;
                }
                if (customerInvoice.SalerId > 0)
                {
                    whereSql += string.Format(" and bc.FSaleerId={0}", customerInvoice.SalerId);
                    customerInvoice.SalerId = null;
                }
                SearchFormateModel searchForamte = CommonFunctionHelper.GetSearchFormate(customerInvoice);
                if (!string.IsNullOrWhiteSpace(searchForamte.PKField))
                {
                    // @Id is not added here; it has to come from the model's properties added at
                    // the end.
                    whereSql += string.Format(" and sc.FId=@Id");
                }
                else if (!string.IsNullOrWhiteSpace(searchForamte.QueryField)) whereSql += " and sc.F" + searchForamte.QueryField.Replace("and", "and sc.F");
                // The remaining model properties become parameters, which supplies the names used
                // by the search fragments above.
                parameters.AddDynamicParams(customerInvoice);

                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {

                    string sql = "";
                    // The ar subquery keeps the minimum FAUDITSTATUS per waybill, so one waybill's
                    // receivables give a single status. isnull turns missing export and audit data
                    // into 0, and GROUP BY collapses the duplicates from the container-waybill
                    // join. Containers in ContainerStatus.Containing are excluded.
                    sql = string.Format(@"select sc.FID ContainerId,sc.FINSIDENO InsideNO,Convert(nvarchar,sc.FLoadingDate,20) LoadingDate,sw.FCustomerId CustomerId,bc.FNUMBER CustomerNumber
                                    ,sw.FInvoiceNo InvoiceNo,isnull(bce.FISEXPORTCONTAINER,0) IsExportContainer,isnull(bce.FISEXPORTINVOICE,0) IsExportInvoice,isnull(ar.FAUDITSTATUS,0) AuditStatus
                                     from T_SAL_CONTAINER sc 
                                    left join  T_SAL_CONTAINER_W scw on scw.FCONTAINERID=sc.FID 
                                    left join T_SAL_WAYBILL sw on sw.FID=scw.FWAYBILLID
                                    left join (select FWAYBILLID ,Min( FAUDITSTATUS) FAUDITSTATUS  from T_AR_RECEIVABLE group by FWAYBILLID) ar on ar.FWAYBILLID=sw.FID
                                    left join T_BD_CUSTOMER bc on bc.FID=sw.FCUSTOMERID
                                    left join T_BD_CONTAINER_EXPORT bce on bce.FCONTAINERId=sc.FID and bce.FCustomerId=sw.FCustomerId
                                    where {0} and sc.FSTATUS<>'{1}' 
                                    group by sc.FID,sc.FINSIDENO,sc.FLoadingDate ,sw.FCustomerId,bc.FNUMBER,sw.FInvoiceNo,bce.FISEXPORTCONTAINER,bce.FISEXPORTINVOICE,ar.FAUDITSTATUS
                                    order by sw.FCustomerId desc,sc.FLoadingDate desc;", whereSql, ContainerStatus.Containing);
                    list = conn.Query<CustomerInvoiceInfo>(sql, parameters).ToList();

                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return list;
        }
        /// <summary>
        /// Replaces all bank accounts linked to a statement with the comma-separated AccountIds,
        /// inside one transaction. The statement must exist first.
        /// </summary>
        public static bool ModifyStatementAccount(StatementAccount statementAccount, UserSession userSession)
        {
            bool result = false;
            IDbTransaction tran = null;
            try
            {
                if (statementAccount == null)
                {
                    throw new Exception(string.Format("传入的参数不可为空"));
                }
                if (statementAccount.StatementId <= 0)
                {
                    throw new Exception(string.Format("传入的参数对账单Id"));
                }
                if (string.IsNullOrWhiteSpace(statementAccount.AccountIds))
                {
                    throw new Exception(string.Format("请选择需要修改的银行账户"));
                }
                // For example, "3,-1,7" gives ["3","-1","7"]. A part that is not numeric makes
                // Convert.ToInt32 throw inside the loop below.
                List<string> accountids = statementAccount.AccountIds.Split(new char[] { ',' }).ToList();
                logger.Info(DateTime.Now.ToString() + " 修改对账单银行账户开始，操作人：" + StringUtils.JsonToString(userSession) + "参数：" + StringUtils.JsonToString(statementAccount));
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (conn.State == ConnectionState.Closed) conn.Open();
                    tran = conn.BeginTransaction();
                    // This lookup only checks that the statement exists. The error message shows
                    // the StatementNumber passed in, not one read from the database.
                    string strSql = string.Format(@"select t1.FNUMBER StatementNumber,t1.FID StatementId from T_AR_STATEMENT t1 
                                                  where t1.FID = {0}", statementAccount.StatementId);
                    List<ReceivableInfoModel> list = conn.Query<ReceivableInfoModel>(strSql, null, tran).ToList();
                    if (list == null || list.Count <= 0)
                    {
                        throw new Exception(string.Format("对账单{0}未找到。", statementAccount.StatementNumber));
                    }
                    if (accountids != null && accountids.Count > 0)
                    {
                        // All existing links are deleted before the insert, so the final set is
                        // exactly the accounts inserted below.
                        strSql = string.Format(@"delete T_AR_STATEMENT_BANK where FSTATEMENTID=@StatementId");
                        conn.Execute(strSql, new { StatementId = statementAccount.StatementId }, tran);
                        strSql = string.Format(@"insert T_AR_STATEMENT_BANK(FSTATEMENTID,FACCOUNTID) values ");
                        foreach (var item in accountids)
                        {
                            // Negative ids are skipped. With StatementId 10 and "3,-1,7", the
                            // statement becomes "insert ... values (10,3),(10,7),".
                            if (item == null || Convert.ToInt32(item) < 0) continue;
                            strSql += string.Format("({0},{1}),", statementAccount.StatementId, item);
                        }
                        // This removes the trailing comma left by the loop.
                        strSql = strSql.Substring(0, strSql.Length - 1);
                        int addcount = conn.Execute(strSql, null, tran);
                    }
                    // The commit happens only after both the delete and the insert succeed, so on
                    // failure the old links stay.
                    tran.Commit();
                    result = true;
                }
                CommonDALHelper.WriteOperateLog(new OperationLogModel
                {
                    UserId = userSession.UserId,
                    BillId = statementAccount.StatementId,
                    TableName = "T_AR_STATEMENT_BANK",
                    OperateDate = DateTime.Now.ToString(),
                    OperateType = "修改对账单银行账户",
                    Contents = string.Format("对账单{0}修改银行账户" , statementAccount.StatementNumber),
                    JsonData = result ? "成功" : "失败",
                    Remarks = ""
                });
            }
            catch (Exception ex)
            {

                throw ex;
            }
            return result;
        }
        /// <summary>
        /// Reloads the detail lines of the given waybills through QueryWayBillDetailsList. It then
        /// rewrites each line's FBOXNO as "waybillId-serial" in a single batched update.
        /// </summary>
        public static bool BatchResetBoxNo(UserSession userSession, BatchWaybillVolumeModel batchWaybillVolumeModel)
        {
            bool result = false;
            IDbTransaction tran = null;
            try
            {
                if (batchWaybillVolumeModel == null || batchWaybillVolumeModel.IdList == null || batchWaybillVolumeModel.IdList.Count <= 0)
                {
                    throw new Exception(string.Format("传入的参数不对，请传入收货单Id! "));

                }
                // The ids are passed as one comma-joined string in WaybillId, and only page 1 with
                // a limit of 1000 is requested.
                string waybillids = string.Join(",", batchWaybillVolumeModel.IdList.ToArray());
                V_WayBillModel vwaybill = new V_WayBillModel();
                vwaybill.page = 1;
                vwaybill.limit = 1000;
                vwaybill.WaybillId = waybillids;
                vwaybill.FormNO = "CZXH";
                //先重置箱号
                int count = 0;
                List<V_WayBillModel> list = QueryWayBillDetailsList(userSession, vwaybill, ref count);
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    string strSql = "";
                    if (list != null && list.Count > 0)
                    {
                        // The serial restarts each time WaybillId changes between consecutive
                        // rows, so each waybill's lines are expected to be adjacent. For example,
                        // waybill 7 with lengths 5, 0, 3 followed by waybill 8 with lengths 2, 4
                        // gives 7-1, 7-1, 7-2, 8-1, 8-2.
                        string tempWaybillId = list[0].WaybillId;
                        int serial = 0;
                        foreach (var vw in list)
                        {
                            if (vw.WaybillId == tempWaybillId)
                            {
                                // A line with zero length reuses the previous serial. At the very
                                // start serial is 0, so a zero-length first line gets "-0".
                                if (vw.Length > 0m) 
                                {
                                    serial++;
                                }
                                vw.BoxNo = tempWaybillId.ToString() + "-" + serial.ToString();
                                strSql += string.Format("update T_SAL_WAYBILL_V set FBOXNO='{0}' where FID={1};", vw.BoxNo, vw.PackagingId);
                            }
                            else if (vw.WaybillId != tempWaybillId)
                            {
                                // The first line of a new waybill always gets serial 1, whatever
                                // its length.
                                serial = 1;
                                tempWaybillId = vw.WaybillId;
                                vw.BoxNo = tempWaybillId.ToString() + "-" + serial.ToString();
                                strSql += string.Format("update T_SAL_WAYBILL_V set FBOXNO='{0}' where FID={1};", vw.BoxNo, vw.PackagingId);
                            }
                        }
                        // Dapper opens the closed connection for this call. All the updates run as
                        // one batch with no transaction, and the result is true when at least one
                        // row changed.
                        int upboxcount = conn.Execute(strSql);
                        result = upboxcount > 0;
                    }
                }
                CommonDALHelper.WriteOperateLog(new OperationLogModel
                {
                    UserId = userSession.UserId,
                    BillId = userSession.UserId,
                    TableName = "T_SAL_WAYBILL_V",
                    OperateDate = DateTime.Now.ToString(),
                    OperateType = "批量重置收货单明细箱号",
                    Contents = string.Format("收货单{0}批量重置收货单明细箱号", string.Join(",", batchWaybillVolumeModel.IdList.ToArray())),
                    JsonData = result ? "成功" : "失败",
                    Remarks = ""
                });

            }
            catch (Exception ex)
            {
                // The failure is logged with the session, the parameters and the exception before
                // being rethrown.
                logger.Info("批量重置收货单明细箱号！操作人：" + StringUtils.JsonToString(userSession) + "修改参数：" + StringUtils.JsonToString(batchWaybillVolumeModel) + "错误：" + StringUtils.JsonToString(ex));
                throw ex;
            }
            return result;
        }
    }

}
