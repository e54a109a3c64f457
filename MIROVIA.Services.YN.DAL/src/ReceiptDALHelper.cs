/*
 * Stores and queries customer receipts, bank accounts and bank-account ledger entries in SQL
 * Server through Dapper. Most SQL is built by splicing fragments from
 * CommonFunctionHelper.GetSearchFormate into statement text. Receipt writes run in one
 * connection-scoped transaction: they insert or update the receipt, rebuild its links to waybills
 * or receivables, and push status and amount changes onto fees, receivables and statements. Ledger
 * writes recompute the account balance from the entry direction before saving. Overloads taking a
 * SqlConnection and IDbTransaction need an open connection with a started transaction and leave
 * the commit to their caller.
 */
using Dapper;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;
using MIROVIA.Services.YN.Library;
using MIROVIA.Services.YN.Model;

namespace MIROVIA.Services.YN.DAL
{
    /// <summary>
    /// Static helper with no instance state. Each public method either opens its own SqlConnection
    /// or works inside a connection and transaction passed in, so calls share nothing but the
    /// logger below.
    /// </summary>
    public class ReceiptDALHelper
    {
        /// <summary>
        /// Shared log4net logger. Receipt writes log the serialized model at Info level just before
        /// throwing on a currency mismatch or an audited receipt. The de-audit path logs both
        /// success and failure.
        /// </summary>
        private static readonly log4net.ILog logger = log4net.LogManager.GetLogger("logger");

        /// <summary>
        /// Adds a receipt and its waybill links in one transaction and hands the new identity back
        /// through id. Validation failures throw before any connection is opened. If the insert
        /// yields no identity, id stays 0, no links are written, and the method still commits and
        /// returns true.
        /// </summary>
        public static bool AddReceipt(ReceiptModel receiptModel, out long id)
        {
            // xs is the exchange rate given to a receipt that arrives with no conversion data at
            // all; a rate of 1 means the recharge amount equals the receipt amount.
            int xs = 1;
            id = 0;
            bool isSuccess = false;
            IDbTransaction dbTransaction = null;
            // 1收款记录表的添加（字段格式化，数据校验，是否允许添加）
            // 2（调用水单字段更新，调用对账单核销记录及核销字段更新）
            try
            {
                // A customer is required: a null or non-positive CustomerId throws before anything
                // else is checked or written.
                if (receiptModel.CustomerId == null || receiptModel.CustomerId <= 0)
                {
                    throw new Exception("新增收款记录客户必须选择！");
                }
                // Only a null Amount or an Amount of exactly zero is rejected here.
                if (receiptModel.Amount == null || receiptModel.Amount == 0)
                {
                    throw new Exception("新增收款记录金额必须填并且大于零！");
                }

                // The three recharge fields are defaulted only when all three are missing or
                // non-positive; if any one is set, none are touched. Example: Amount 500 and
                // CurrencyId 3 with no recharge data give RechargeCurrencyId 3, ExchangeRate 1 and
                // RechargeAmount 500.
                if ((receiptModel.ExchangeRate == null || receiptModel.ExchangeRate <= 0) &&
                    (receiptModel.RechargeAmount == null || receiptModel.RechargeAmount <= 0) &&
                    (receiptModel.RechargeCurrencyId == null || receiptModel.RechargeCurrencyId <= 0))
                {
                    receiptModel.RechargeCurrencyId = receiptModel.CurrencyId;
                    receiptModel.ExchangeRate = xs;
                    receiptModel.RechargeAmount = receiptModel.Amount;
                }
                // FileName is prefixed with the configured visit URL unless it already contains
                // it, so a full URL sent back by a client is not prefixed twice. With prefix P,
                // "a.png" becomes "Pa.png", while "Pa.png" is left as is.
                if (!string.IsNullOrWhiteSpace(receiptModel.FileName))
                {
                    var url = ConfigHelper.GetConfigValue(ConfigKey.OSSSrvFileVisitUrl);
                    if (!receiptModel.FileName.Contains(url))
                    {
                        receiptModel.FileName = url + receiptModel.FileName;
                    }
                }
                // GetSearchFormate runs after the defaults and the FileName prefix, so it reads
                // the updated model. A null result aborts before a connection is opened.
                SearchFormateModel searchFormateModel = CommonFunctionHelper.GetSearchFormate(receiptModel);
                if (searchFormateModel == null) throw new Exception("插入内容不能为空！");
                // Everything from BeginTransaction to Commit shares dbTransaction. An exception
                // before Commit leaves the transaction uncommitted, and disposing the connection
                // at the end of the using block discards its work.
                using (SqlConnection oDapper = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    var sql = string.Empty;
                    // BeginTransaction needs an open connection, so the connection is opened
                    // explicitly here instead of leaving each Dapper call to open it.
                    if (oDapper.State == ConnectionState.Closed) oDapper.Open();
                    dbTransaction = oDapper.BeginTransaction();

                    // Ordinary receipts must use the customer's own currency. Receipts with
                    // PayType "TopUpMemberCard" skip the currency check and only get a remark
                    // appended.
                    if (string.IsNullOrWhiteSpace(receiptModel.PayType) || receiptModel.PayType != "TopUpMemberCard")
                    {
                        if (receiptModel.CurrencyId != null && receiptModel.CurrencyId > 0
                            && receiptModel.CustomerId != null && receiptModel.CustomerId > 0)
                        {
                            sql = string.Format(@"select CurrencyId from V_BD_CUSTOMER where Id=@CustomerID");
                            // QueryFirstOrDefault<long> returns 0 when the customer row is
                            // missing, and 0 never equals the positive CurrencyId required above,
                            // so a missing customer also fails this check. Example: customer
                            // currency 2 against receipt currency 5 throws.
                            var customerCurrencyId = oDapper.QueryFirstOrDefault<long>(
                                 sql, new { CustomerID = receiptModel.CustomerId }, dbTransaction);
                            if (customerCurrencyId != receiptModel.CurrencyId)
                            {
                                logger.Info("AddReceipt选择币别与客户币别不同请确认！" + StringUtils.JsonToString(receiptModel));
                                throw new Exception("选择币别与客户币别不同请确认！");
                            }
                        }
                    }
                    else if (!string.IsNullOrWhiteSpace(receiptModel.PayType) && receiptModel.PayType == "TopUpMemberCard")
                    {
                        // Appends Status followed by a fixed suffix to Remarks. A null Remarks
                        // simply becomes that text, because C# string concatenation treats null as
                        // empty.
                        receiptModel.Remarks += receiptModel.Status + "会员卡充值";
                    }

                    // 第二步将收款数据加入收款记录
                    sql = string.Format(@"insert T_AR_RECEIPT {0}
                                                                values {1};SELECT SCOPE_IDENTITY();", searchFormateModel.InsertField, searchFormateModel.InsertValue);
                    // The insert and SELECT SCOPE_IDENTITY() run as one batch, and the identity
                    // comes back as the single scalar row, converted by Dapper to int. The model
                    // is the parameter object, so the placeholders in InsertValue bind to its
                    // properties.
                    int count = oDapper.QueryFirstOrDefault<int>(sql, receiptModel, dbTransaction);
                    if (count > 0)
                    {
                        // The link phase below runs only when an identity came back; the new
                        // receipt id doubles as FRECEIPTID for every link row.
                        id = count;
                        // 需要核销回写应收的数据
                        if (receiptModel.WaterList != null && receiptModel.WaterList.Count > 0)
                        {
                            // Each WaterList entry becomes one T_SAL_WAYBILL_R row, including
                            // entries whose Amount is zero or negative; the filter on positive
                            // amounts applies only to the fee update below.
                            foreach (WaterListModel item in receiptModel.WaterList)
                            {
                                sql = string.Format(@"insert T_SAL_WAYBILL_R (FWAYBILLID,FRECEIPTID,FAMOUNT)
                                                                values (@WayBillId,@ReceiptId,@Amount);");

                                oDapper.Execute(sql, new
                                {
                                    WayBillId = item.WayBillId,
                                    ReceiptId = count,
                                    Amount = item.Amount,
                                    CreaterId = receiptModel.CreaterId
                                }, dbTransaction);
                            }
                            // Only entries with a positive Amount have their waybill fees flagged,
                            // and a missing WayBillId becomes 0 through GetValueOrDefault.
                            // Example: entries (A, 100) and (B, 0) give the list [A].
                            var waybillIds = receiptModel.WaterList.Where(w => w.Amount > 0).Select(i => i.WayBillId.GetValueOrDefault()).ToList<long>();
                            // 将运单更新改为水单
                            sql = string.Format(@"update T_SAL_WAYBILL_FEE set FWRITEOFFSTATUS=@WaterBill where FWAYBILLID in @Ids and FWRITEOFFSTATUS<>@Complete and FCUstomerId=@CUstomerId");
                            // Dapper expands @Ids into one parameter per element. Fees already at
                            // Complete keep their status, and only fees of this receipt's customer
                            // are touched, so another customer's fee on the same waybill is left
                            // alone.
                            oDapper.Execute(sql, new { Ids = waybillIds, Complete = WriteOffStatus.Complete, WaterBill = WriteOffStatus.WaterBill, CUstomerId = receiptModel.CustomerId }, dbTransaction);
                        }
                    }
                    // Commit comes only after the receipt, all links and the fee update succeed,
                    // so a failure in any of them leaves none of them saved.
                    dbTransaction.Commit();
                    isSuccess = true;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return isSuccess;
        }

        /// <summary>
        /// Updates a receipt and rebuilds its waybill links in one transaction. Old links are
        /// undone before the new ones from WaterList are written.
        /// </summary>
        public static bool ModifyReceipt(ReceiptModel receiptModel)
        {
            bool isSuccess = false;
            IDbTransaction dbTransaction = null;
            // 1收款记录表的修改（字段格式化，数据校验，是否允许修改）
            // 2（调用水单字段更新，调用对账单核销记录及核销字段更新）
            try
            {
                // An update needs a primary-key condition: without a PKField the method throws
                // before any connection is opened.
                SearchFormateModel searchFormateModel = CommonFunctionHelper.GetSearchFormate(receiptModel);

                if (searchFormateModel == null) throw new Exception("更新内容不能为空！");
                if (string.IsNullOrWhiteSpace(searchFormateModel.PKField)) throw new Exception("更新时不能没有主键！");
                using (SqlConnection oDapper = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (oDapper.State == ConnectionState.Closed) oDapper.Open();
                    dbTransaction = oDapper.BeginTransaction();
                    // Same currency rule as AddReceipt, but here it applies whatever the PayType,
                    // whenever both CurrencyId and CustomerId are set.
                    if (receiptModel.CurrencyId != null && receiptModel.CurrencyId > 0
                            && receiptModel.CustomerId != null && receiptModel.CustomerId > 0)
                    {
                        string s1 = string.Format(@"select CurrencyId from V_BD_CUSTOMER where Id=@CustomerID");
                        var cyId = oDapper.QueryFirstOrDefault<long>(
                             s1, new { CustomerID = receiptModel.CustomerId }, dbTransaction);
                        if (cyId != receiptModel.CurrencyId)
                        {
                            logger.Info("ModifyReceipt选择币别与客户币别不同请确认！" + StringUtils.JsonToString(receiptModel));
                            throw new Exception("选择币别与客户币别不同请确认！");
                        }
                    }
                    string sql = "";
                    // The stored row is checked for audit status only when the incoming
                    // AuditStatus is null. A model carrying any AuditStatus value skips this
                    // check.
                    if (receiptModel.AuditStatus == null)
                    {
                        sql = string.Format(@"select FID as Id from T_AR_RECEIPT where FId=@Id and FAuditStatus='1';");
                        long fid = oDapper.QueryFirstOrDefault<long>(
                             sql, new { Id = receiptModel.Id }, dbTransaction);
                        // fid > 0 means the row exists with FAuditStatus '1'. A missing row yields
                        // 0 and passes, and the update below then matches no row.
                        if (fid > 0)
                        {
                            logger.Info("ModifyReceipt收款记录已审核不可修改，请反审核后再修改！" + StringUtils.JsonToString(receiptModel));
                            throw new Exception("收款记录已审核不可修改，请反审核后再修改！！");
                        }
                    }
                    sql = string.Format(@"Update T_AR_RECEIPT set {0}
                                                                where  {1};", searchFormateModel.UpdateField, searchFormateModel.PKField);
                    // When the update matches no row, countEffect is 0: the links are left as they
                    // were, but the transaction still commits and the method returns true.
                    int countEffect = oDapper.Execute(sql, receiptModel, dbTransaction);
                    if (countEffect > 0)
                    {
                        // 先将之前的收款水单恢复为未核销
                        sql = string.Format(@"update T_SAL_WAYBILL_FEE set FWRITEOFFSTATUS='' where FWAYBILLID in (select FWAYBILLID from  T_SAL_WAYBILL_R where FRECEIPTID=@ReceiptId )and FWRITEOFFSTATUS<>@Complete and FCUstomerId=@CUstomerId");
                        // The reset must run before the delete, because it finds the waybills
                        // through this receipt's current link rows. Fees not at Complete get an
                        // empty FWRITEOFFSTATUS; for example, a fee flagged WaterBill by the old
                        // link list is cleared, while a Complete one stays.
                        oDapper.Execute(sql, new { Complete = WriteOffStatus.Complete, ReceiptId = receiptModel.Id, CUstomerId = receiptModel.CustomerId }, dbTransaction);
                        // 删除之前的关联关系
                        sql = string.Format(@"delete T_SAL_WAYBILL_R where FRECEIPTID=@ReceiptId;");
                        // The old links are removed so that WaterList becomes the full new set. An
                        // empty or null WaterList leaves the receipt with no links, and the fees
                        // reset above stay cleared.
                        oDapper.Execute(sql, new { ReceiptId = receiptModel.Id }, dbTransaction);

                        // 需要核销回写应收的数据
                        if (receiptModel.WaterList != null && receiptModel.WaterList.Count > 0)
                        {
                            foreach (WaterListModel item in receiptModel.WaterList)
                            {
                                sql = string.Format(@"insert T_SAL_WAYBILL_R (FWAYBILLID,FRECEIPTID,FAMOUNT)
                                                                values (@WayBillId,@ReceiptId,@Amount);");
                                oDapper.Execute(sql, new
                                {
                                    WayBillId = item.WayBillId,
                                    ReceiptId = receiptModel.Id,
                                    Amount = item.Amount,
                                    CreaterId = receiptModel.CreaterId
                                }, dbTransaction);
                            }
                            // As in AddReceipt, only entries with a positive Amount are flagged as
                            // WaterBill, and the update is limited to this customer's fees that
                            // are not already Complete.
                            var waybillIds = receiptModel.WaterList.Where(w => w.Amount > 0).Select(i => i.WayBillId.GetValueOrDefault()).ToList<long>();
                            // 将运单更新改为水单
                            sql = string.Format(@"update T_SAL_WAYBILL_FEE set FWRITEOFFSTATUS=@WaterBill where FWAYBILLID in @Ids and FWRITEOFFSTATUS<>@Complete and FCUstomerId=@CUstomerId");
                            oDapper.Execute(sql, new { Ids = waybillIds, Complete = WriteOffStatus.Complete, WaterBill = WriteOffStatus.WaterBill, CUstomerId = receiptModel.CustomerId }, dbTransaction);
                        }
                    }
                    dbTransaction.Commit();
                    isSuccess = true;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return isSuccess;
        }

        /// <summary>
        /// Builds a WHERE string from the model and session. It then either returns count SQL text
        /// without running it, or runs the listing query with per-receipt waybill and statement
        /// numbers. Filter fields handled by hand are nulled on the model before GetSearchFormate
        /// reads it.
        /// </summary>
        public static List<ReceiptModel> QueryReceipt(UserSession userSession, ReceiptModel receiptModel)
        {
            List<ReceiptModel> modeList = new List<ReceiptModel>();
            // 1查看账单sql语句封装（封装字段，解析公共查询条件，解析特殊查询条件）
            // 2是否增加公共视图账单+账单明细+查询账单水单
            try
            {
                // Company is taken out and cleared on the model before GetSearchFormate sees it;
                // the company filter is added by hand near the end.
                string companys = "";
                if (receiptModel != null)
                {
                    companys = receiptModel.Company;
                    receiptModel.Company = null;
                }
                string sqlWhere = " 1=1 ";
                // AmountRange is expected as "min-max" and parsed with the invariant culture, then
                // written back the same way so the SQL always uses '.' as the decimal separator.
                // Example: "100-250.5" adds " and Amount>=100 and Amount<=250.5 ". A value with no
                // '-' gives one part, and reading index 1 throws.
                if (!string.IsNullOrWhiteSpace(receiptModel.AmountRange))
                {
                    var amountRange = receiptModel.AmountRange.Split('-').ToList();
                    decimal minAmount = decimal.Parse(amountRange[0], CultureInfo.InvariantCulture);
                    decimal maxAmount = decimal.Parse(amountRange[1], CultureInfo.InvariantCulture);
                    sqlWhere += string.Format(" and Amount>={0} and Amount<={1} ", minAmount.ToString(CultureInfo.InvariantCulture), maxAmount.ToString(CultureInfo.InvariantCulture));
                    receiptModel.AmountRange = null;
                }
                // An empty Marks is turned into null; any other value is left for
                // GetSearchFormate.
                if (receiptModel.Marks != null && receiptModel.Marks == "")
                {
                    receiptModel.Marks = null;
                }

                // Matches receipts linked, through T_AR_RECEIVABLE_R and the receivable, to a
                // waybill with exactly this trimmed number. The value is quoted with
                // EscapeSqlLiteral, and the field is cleared afterwards.
                if (!string.IsNullOrWhiteSpace(receiptModel.WaybillNumber))
                {
                    receiptModel.WaybillNumber = receiptModel.WaybillNumber.Trim();
                    sqlWhere += string.Format(@"  and  Id in(
                    select t1.FRECEIPTID from T_AR_RECEIVABLE_R t1 
                    left join T_AR_RECEIVABLE arv on t1.FRECEIVABLEID=arv.FId  left join  T_SAL_WAYBILL sw on sw.FID=arv.FWAYBILLID   where sw.FNUMBER = '{0}' 
                    ) ", EscapeSqlLiteral(receiptModel.WaybillNumber));
                    receiptModel.WaybillNumber = null;
                }
                // Same pattern for statements: receipt links lead to receivables, those to
                // T_AR_STATEMENTRECEIVABLE rows, and those to the statement whose number must
                // equal the trimmed value.
                if (!string.IsNullOrWhiteSpace(receiptModel.StatementNumber))
                {
                    receiptModel.StatementNumber = receiptModel.StatementNumber.Trim();
                    sqlWhere += string.Format(@"  and  Id in(
                    select t1.FRECEIPTID from T_AR_RECEIVABLE_R t1 
                    left join  T_AR_STATEMENTRECEIVABLE asr on t1.FRECEIVABLEID=asr.FRECEIVABLEID left join T_AR_STATEMENT asm on asm.FId=asr.FSTATEMENTID   where asm.FNUMBER = '{0}' 
                    ) ", EscapeSqlLiteral(receiptModel.StatementNumber));
                    receiptModel.StatementNumber = null;
                }
                // A primary key takes priority: when PKField is set, only Id=@Id is added and
                // QueryField is ignored.
                SearchFormateModel searchFormateModel = CommonFunctionHelper.GetSearchFormate(receiptModel);
                if (!string.IsNullOrWhiteSpace(searchFormateModel.PKField))
                {
                    sqlWhere += string.Format(" and Id=@Id");
                }
                else if (!string.IsNullOrWhiteSpace(searchFormateModel.QueryField)) sqlWhere += " and " + searchFormateModel.QueryField;
                // Keywords is trimmed and wrapped as %value% for a LIKE match.
                // GetKeywordsSearchCondition gets sqlWhere by ref and may extend it for this
                // FormNO; the wrapped value reaches the query as @Keywords through the model.
                if (!string.IsNullOrWhiteSpace(receiptModel.Keywords))
                {
                    receiptModel.Keywords = receiptModel.Keywords.Trim();
                    receiptModel.Keywords = string.Format("%{0}%", receiptModel.Keywords);
                    //判断是否包含了精确查询
                    string isJQuery = CommonFunctionDALHelper.GetKeywordsSearchCondition(receiptModel.FormNO, ref sqlWhere);
                }
                // 处理时间范围 
                if (!string.IsNullOrWhiteSpace(receiptModel.BegEndDate))
                {
                    // BegEndDate is split on " - " with its spaces, so hyphens inside each date
                    // stay intact. DATEDIFF(dd, PaidDate, start) <= 0 keeps PaidDate on or after
                    // the start day, and the second test keeps it on or before the end day, so
                    // both bounds are inclusive by day. A value without the separator throws on
                    // index 1.
                    string[] BegEndDate = receiptModel.BegEndDate.Split(new string[] { " - " }, StringSplitOptions.None);
                    sqlWhere += string.Format(" and DATEDIFF(dd,PaidDate,'{0}')<=0 and DATEDIFF(dd,PaidDate,'{1}')>=0 ", EscapeSqlLiteral(BegEndDate[0]), EscapeSqlLiteral(BegEndDate[1]));
                }
                // AllCompany is spliced in as a ready-made SQL list, so it must already be valid
                // text for an IN clause.
                if (userSession != null && userSession.AllCompany != null)
                {
                    sqlWhere += string.Format(" and CompanyId in ({0}) ", userSession.AllCompany);
                }
                if (!string.IsNullOrWhiteSpace(companys))
                {
                    // Each comma-separated company is quoted after its single quotes are doubled.
                    // Example: "3,7" becomes " and CompanyId in ('3','7') ".
                    sqlWhere += string.Format(" and CompanyId in ({0}) ", string.Join(",", companys.Split(',').Select(c => "'" + EscapeSqlLiteral(c) + "'")));
                }
                // Appends the default process-status condition for this form to sqlWhere by ref.
                CommonFunctionDALHelper.GetDefaultProcessStatus(receiptModel.FormNO, ref sqlWhere);
                // Count mode runs no query. It returns one model whose platform holds count SQL
                // labelled with FormNO, with @CancelStatus and @AuditStatus replaced by the
                // model's values as text. A null value removes the placeholder, because
                // string.Replace with a null new value deletes each match.
                if (receiptModel.platform == "count")
                {
                    ReceiptModel mx = new ReceiptModel();
                    mx.platform = string.Format(@"select '{1}' as FormNumber, count(1) as CountStatus from V_AR_Receipt a left join T_BD_CUSTOMER b on a.CustomerId=b.FId  where {0} ", sqlWhere, receiptModel.FormNO);
                    mx.platform = mx.platform.Replace("@CancelStatus", receiptModel.CancelStatus);
                    mx.platform = mx.platform.Replace("@AuditStatus", receiptModel.AuditStatus);
                    modeList.Add(mx);
                    return modeList;
                }
                using (SqlConnection oDapper = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // The derived table e groups T_AR_RECEIVABLE_R by receipt and builds comma
                    // lists of waybill and statement numbers with FOR XML PATH(''); STUFF then
                    // drops the leading comma, so ",W1,W2" becomes "W1,W2". Receipts with no links
                    // get nulls through the left join. Results are newest first by Id.
                    string sql = string.Format(@"select Id,CustomerId,CustomerNumber,CustomerName,CurrencyId,CurrencyName,SysmBOL--,BankName,BankId
                                                ,Amount,Number,FileName,Remarks,Status,CancelStatus,PaidDate,AuditStatus,CompanyId,CompanyName
                                                ,RechargeMethodId,RechargeMethodName,RechargeMethodNumber,AccountName,AccountId--, SerialNumber, PayType 
                                                ,RechargeCurrencyId,RechargeAmount,ExchangeRate,RechargeCurrencyName,WaybillNumber,StatementNumber
                                                from V_AR_Receipt a	 left join T_BD_CUSTOMER b on a.CustomerId=b.FId
								                                left join (select t3.FRECEIPTID, STUFF((select ',' + sw.FNUMBER from T_AR_RECEIVABLE_R t1 
                                                left join T_AR_RECEIVABLE arv on t1.FRECEIVABLEID=arv.FId  left join  T_SAL_WAYBILL sw on sw.FID=arv.FWAYBILLID  
								                                where t1.FRECEIPTID=t3.FRECEIPTID group by sw.FNUMBER
                                                for xml path('')),1,1,'') as WaybillNumber,STUFF((select ',' + asm.FNUMBER from T_AR_RECEIVABLE_R t1 
                                                left join  T_AR_STATEMENTRECEIVABLE asr on t1.FRECEIVABLEID=asr.FRECEIVABLEID left join T_AR_STATEMENT asm on asm.FId=asr.FSTATEMENTID 
								                                 where t1.FRECEIPTID=t3.FRECEIPTID group by asm.FNUMBER
                                                for xml path('')),1,1,'') as StatementNumber
								                                from  T_AR_RECEIVABLE_R t3 group by t3.FRECEIPTID) e on a.id=e.FRECEIPTID 
                                                                where  {0}   order by Id desc;", sqlWhere);
                    // receiptModel is the parameter object, so @Id, @Keywords and any placeholders
                    // in QueryField bind to its properties after the edits above.
                    modeList = oDapper.Query<ReceiptModel>(sql, receiptModel).ToList();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return modeList;
        }

        /// <summary>
        /// Doubles each single quote for use inside a quoted SQL literal, so O'Neil becomes
        /// O''Neil; null is returned as null.
        /// </summary>
        private static string EscapeSqlLiteral(string value)
        {
            return value == null ? value : value.Replace("'", "''");
        }

        /// <summary>
        /// Returns the receivable links of one receipt with waybill number and container inside
        /// number. A blank ReceiptId throws before connecting.
        /// </summary>
        public static List<WaterListModel> QueryWaterList(string ReceiptId, string FormNO)
        {
            List<WaterListModel> modeList = new List<WaterListModel>();
            try
            {
                if (string.IsNullOrWhiteSpace(ReceiptId))
                {
                    throw new Exception("查询收款记录水单信息必须传入收款记录Id");
                }
                using (SqlConnection oDapper = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // Amount is the receivable's base-currency amount, not the amount on the link.
                    // Because containers are left-joined, a waybill loaded in two containers gives
                    // two rows with the same receivable data.
                    string sql = string.Format(@"select sw.fnumber as Number,b.FWAYBILLID as WayBillId,a.FRECEIPTID as ReceiptId,b.FBASECURRENCYAMOUNT as Amount,e.FINSIDENO InsideNO
                                                 
                                                from T_AR_RECEIVABLE_R a 
								                                left join T_AR_RECEIVABLE b on a.FRECEIVABLEID=b.FID
                                                left join T_SAL_WAYBILL sw on b.FWAYBILLID=sw.FID
								                                left join T_SAL_CONTAINER_W c on c.FWAYBILLID=sw.FID
								                                left join T_SAL_CONTAINER e on e.FID=c.FCONTAINERID
                                                where  a.FRECEIPTID=@Id;");
                    modeList = oDapper.Query<WaterListModel>(sql, new { Id = ReceiptId }).ToList();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return modeList;
        }

        /// <summary>
        /// Blocks cancellation if any selected receipt is audited, otherwise delegates to the
        /// shared Cancel routine for the receipt table.
        /// </summary>
        public static bool CancelReceipt(UserSession userSession, ForbiddenModel forbiddenModel)
        {
            bool isSuccess = false;
            try
            {
                // 校验所选行状态是否允许作废
                using (SqlConnection oDapper = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // Dapper expands @Ids into a parameter list. A single audited id among them
                    // aborts the whole batch before anything is cancelled.
                    string sql = string.Format(@"select FID as Id from T_AR_RECEIPT where FId in @Ids and FAuditStatus=1;");
                    var feeModels = oDapper.Query<string>(sql, new { Ids = forbiddenModel.IdCollection }).ToList();
                    if (feeModels != null && feeModels.Count > 0)
                    {
                        throw new Exception("选择的收款记录有已审核的不可作废，请反审核后再作废！！");
                    }
                }

                // Cancel runs after the checking connection has been disposed, so the check and
                // the cancellation do not share a transaction.
                isSuccess = CommonFunctionDALHelper.Cancel(userSession, DBTableName.Receipt, forbiddenModel);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return isSuccess;
        }

        /// <summary>
        /// Marks a receipt as cancelled rather than removing the row, records the reason in
        /// FREMARKS, recalculates linked statement status and writes an operation log, all in one
        /// transaction.
        /// </summary>
        public static bool DeleteReceipt(ReceiptModel receiptModel)
        {
            bool isSuccess = false;
            // receiptModelXq starts as an empty model so the remark and log code below still works
            // when the lookup is skipped; Remarks and Number are then null.
            ReceiptModel receiptModelXq = new ReceiptModel();
            IDbTransaction dbTransaction = null;
            try
            {
                if (receiptModel == null || receiptModel.Id == null || receiptModel.Id <= 0)
                {
                    throw new Exception("作废收款记录必须传入Id.");
                }
                using (SqlConnection oDapper = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (oDapper.State == ConnectionState.Closed) oDapper.Open();
                    dbTransaction = oDapper.BeginTransaction();

                    string sql = "";
                    // The stored row is read and checked only when the incoming AuditStatus is
                    // null. It must exist and must not have AuditStatus "1".
                    if (receiptModel.AuditStatus == null)
                    {
                        sql = string.Format(@"select FID as Id,FNUMBER Number,FAuditStatus AuditStatus,FREMARKS Remarks from T_AR_RECEIPT a

                                            where a.FId=@Id;
                                            ");
                        receiptModelXq = oDapper.QueryFirstOrDefault<ReceiptModel>(sql, new { Id = receiptModel.Id }, dbTransaction);
                        if (receiptModelXq == null)
                        {
                            throw new Exception("选择的收款单未找到.");
                        }
                        if (receiptModelXq != null)
                        {
                            if (!string.IsNullOrWhiteSpace(receiptModelXq.AuditStatus) && receiptModelXq.AuditStatus == "1")
                            {
                                throw new Exception(string.Format("选择的收款单{0}已核销不可删除.", receiptModelXq.Number));
                            }
                        }
                    }
                    // The new remark keeps the stored one. Example: stored "abc" and incoming
                    // "dup" give "abc,作废原因：dup". With no stored remark the result is "作废原因：dup".
                    if (!string.IsNullOrWhiteSpace(receiptModelXq.Remarks))
                    {
                        receiptModel.Remarks = receiptModelXq.Remarks + ",作废原因：" + receiptModel.Remarks;
                    }
                    else
                    {
                        receiptModel.Remarks = "作废原因：" + receiptModel.Remarks;
                    }
                    // Sets FCANCELSTATUS to 1 and stamps the canceller from ModifierId and the
                    // server's getdate(); the row itself stays in T_AR_RECEIPT.
                    sql = string.Format(@"update T_AR_RECEIPT set FCANCELSTATUS=1,FREMARKS=@Remarks,FCANCELLERID=@UserId,FCANCELDATE=getdate() where FId=@Id ;");
                    int count = oDapper.Execute(sql, new { Id = receiptModel.Id, Remarks = receiptModel.Remarks, UserId = receiptModel.ModifierId }, dbTransaction);
                    // Statement status is recalculated only when a row was updated. It runs after
                    // the cancel inside the same transaction, so this receipt is already seen as
                    // cancelled.
                    if (count > 0)
                    {

                        // 更新对账单状态
                        UpdateStatementStatus(receiptModel, oDapper, dbTransaction);
                    }
                    // 记录操作日志
                    CommonDALHelper.WriteOperateLog(new OperationLogModel
                    {
                        UserId = receiptModel.ModifierId,
                        BillId = receiptModel.Id,
                        TableName = DBTableName.Receipt,
                        OperateDate = DateTime.Now.ToString(),
                        OperateType = "删除收款单",
                        Contents = string.Format("收款单{0}已删除,金额为：{1}", receiptModelXq.Number, receiptModel.Amount),
                        JsonData = JsonConvert.SerializeObject(receiptModel)
                    }, oDapper, dbTransaction);
                    dbTransaction.Commit();
                    isSuccess = true;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return isSuccess;
        }

        /// <summary>
        /// 更新对账单核销状态（公共方法，反审核，作废，反核销都可调用）
        /// </summary>
        /// <param name="receiptModel"></param>
        /// <param name="oDapper"></param>
        /// <param name="oDbTransaction"></param>
        public static void UpdateStatementStatus(ReceiptModel receiptModel, SqlConnection oDapper, IDbTransaction oDbTransaction)
        {
            // Loads every receipt linked to any statement that shares a receivable with this
            // receipt: one row per statement and linked receipt, with the statement's current
            // status. Because it reads inside the caller's transaction, it sees that transaction's
            // uncommitted changes.
            string sql = string.Format(@"select a.FNUMBER StatementNumber,a.FID StatementId,d.FNUMBER ReceiptNumber,d.FId ReceiptId,d.FAUDITSTATUS AuditStatus,d.FCANCELSTATUS CancelStatus 
                            ,a.Fstatus StatementStatus
                            from T_AR_STATEMENT a  
                            left join T_AR_STATEMENTRECEIVABLE b on b. FSTATEMENTID=a.FID
                            left join T_AR_RECEIVABLE_R c on c.FRECEIVABLEID=b.FRECEIVABLEID
                            left join T_AR_RECEIPT d on c.FReceiptid=d.FID
                            where a.FId In (
                            select FSTATEMENTID from  T_AR_STATEMENTRECEIVABLE b 
                            left join T_AR_RECEIVABLE_R c on c.FRECEIVABLEID=b.FRECEIVABLEID
                            where c.FReceiptid =@Id)   
                            ");
            // Must be called with an open connection and its active transaction. A receipt on no
            // statement returns no rows, and the method then does nothing.
            var statementRecepts = oDapper.Query<StatementReceiptInfo>(sql, new { Id = receiptModel.Id }, oDbTransaction).ToList();
            if (statementRecepts != null && statementRecepts.Count > 0)
            {
                // Only receipts with CancelStatus "0" count: receipts holds the audited ones ("1")
                // and noreceipts the unaudited ones ("0"). Status values are compared as strings.
                var receipts = statementRecepts.Where(w => w.AuditStatus == "1" && w.CancelStatus == "0").ToList();
                var noreceipts = statementRecepts.Where(w => w.AuditStatus == "0" && w.CancelStatus == "0").ToList();
                // isNoReceipt is true when no live unaudited receipt exists; isReceipt is true
                // when no live audited receipt exists.
                bool isNoReceipt = (noreceipts == null || noreceipts.Count <= 0) ? true : false;
                bool isReceipt = (receipts == null || receipts.Count <= 0) ? true : false;
                // The statement id and status come from the first row only, so a single call can
                // change at most that one statement.
                var stStatus = statementRecepts[0].StatementStatus;//关联的对账单状态
                var stId = statementRecepts[0].StatementId.ToString();
                string status = "";
                // Three cases. No live receipts at all gives Verified unless the statement is
                // already Verified or ToBeVerified. Only unaudited live receipts give WaterBill.
                // Any audited live receipt gives Portion unless the statement is already Portion
                // or Complete. Example: cancelling one receipt while another audited one stays
                // live leads to the Portion branch.
                if (isNoReceipt & isReceipt)
                {
                    ////不存在已审核的关联收款单
                    if (stStatus != WriteOffStatus.Verified && stStatus != WriteOffStatus.ToBeVerified)
                    {
                        status = WriteOffStatus.Verified;
                    }

                }
                else if (!isNoReceipt & isReceipt)
                {
                    status = WriteOffStatus.WaterBill;
                }
                else if (!isReceipt)
                {
                    if (stStatus != WriteOffStatus.Portion && stStatus != WriteOffStatus.Complete)
                    {
                        status = WriteOffStatus.Portion;
                    }

                }
                // An empty status means no change is needed. Otherwise status and id are formatted
                // into the statement text, and it runs inside the caller's transaction.
                if (!string.IsNullOrWhiteSpace(status))
                {
                    sql = string.Format(@"update T_AR_STATEMENT set FSTATUS='{0}' where FID={1} ;", status, stId);
                    oDapper.Execute(sql, null, oDbTransaction);

                }

            }
        }

        /// <summary>
        /// Lists a customer's recharges and write-off payments as one timeline, optionally filtered
        /// by key, search fields and a date range.
        /// </summary>
        public static List<TransactionRecordsModel> QueryTransactionRecords(TransactionRecordsModel transactionRecords)
        {
            List<TransactionRecordsModel> modeList = new List<TransactionRecordsModel>();
            try
            {
                SearchFormateModel searchFormateModel = CommonFunctionHelper.GetSearchFormate(transactionRecords);
                // DynamicParameters is seeded from the model so @CustomerId and any placeholders
                // in QueryField bind. The date bounds are added under Filter-prefixed names,
                // separate from the model's own properties.
                var parameters = new DynamicParameters(transactionRecords);
                string sqlWhere = " 1=1 ";
                if (!string.IsNullOrWhiteSpace(searchFormateModel.PKField))
                {
                    sqlWhere += string.Format(" and Id=@Id");
                }
                else if (!string.IsNullOrWhiteSpace(searchFormateModel.QueryField)) sqlWhere += " and " + searchFormateModel.QueryField;
                // 处理时间范围 
                if (!string.IsNullOrWhiteSpace(transactionRecords.BegEndDate))
                {
                    string[] BegEndDate = transactionRecords.BegEndDate.Split(new string[] { " - " }, StringSplitOptions.None);
                    // Same inclusive day-range test as QueryReceipt, but the bounds are bound as
                    // parameters instead of being spliced into the text.
                    sqlWhere += " and DATEDIFF(dd,PaidDate,@FilterBegDate)<=0 and DATEDIFF(dd,PaidDate,@FilterEndDate)>=0 ";
                    parameters.Add("FilterBegDate", BegEndDate[0]);
                    parameters.Add("FilterEndDate", BegEndDate[1]);
                }
                using (SqlConnection oDapper = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // The first branch lists audited, non-cancelled receipts as 'Recharge'. The
                    // second lists write-off records as 'Order' plus the waybill number, or SrcId
                    // when there is none, using CreateDate as PaidDate. UNION drops duplicate
                    // rows, and the outer alias a lets sqlWhere refer to the combined columns.
                    string sql = string.Format(@"select * from (select 'Recharge' as TransactionType,CustomerId,Amount as Amount ,PaidDate,CurrencyNumber,CurrencyName,CONVERT(varchar(50), AuditStatus) as Status
                                                    from V_AR_Receipt where CustomerId=@CustomerId and CancelStatus=0 and AuditStatus=1 union 
                                                    select 'Order'+isnull( WayBillNumber,SrcId) as TransactionType,CustomerId,WriteOffAmount as Amount,CreateDate as PaidDate,CurrencyNumber,CurrencyName,
                                                    '已付款' as Status from V_AR_WriteOffRecords where CustomerId=@CustomerId) a where {0} order by PaidDate desc ;", sqlWhere);
                    modeList = oDapper.Query<TransactionRecordsModel>(sql, parameters).ToList();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return modeList;
        }

        /// <summary>
        /// 客户中心对应代理商查询收款记录列表
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="receiptModel"></param>
        /// <returns></returns>
        public static List<ReceiptModel> QueryAgentReceipt(UserSession userSession, ReceiptModel receiptModel)
        {
            // Finds the customer tied to the session's company and then delegates to QueryReceipt
            // with that CustomerId.
            List<ReceiptModel> modeList = new List<ReceiptModel>();
            try
            {
                long customerId = 0;
                using (SqlConnection oDapper = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    var sql = "select Id from V_BD_CUSTOMER where Id ={0}";
                    long agentCustomerIdBase = 1000000;
                    // The customer id is 1000000 plus userSession.Company, formatted into the SQL.
                    // Example: Company 42 gives Id 1000042.
                    sql = string.Format(sql, agentCustomerIdBase + userSession.Company);
                    // FirstOrDefault on the query result gives 0 when no customer row exists.
                    customerId = oDapper.Query<long>(sql).FirstOrDefault();
                }
                // Any CustomerId sent by the caller is replaced. QueryReceipt gets a null session,
                // so no AllCompany filter is added there.
                receiptModel.CustomerId = customerId;
                modeList = QueryReceipt(null, receiptModel);

            }
            catch (Exception ex)
            {
                throw ex;
            }
            return modeList;

        }

        /// <summary>
        /// Inserts a bank account and one T_BD_ACCOUNTCOMPANY row per company in NCompany. There is
        /// no transaction, so an account inserted before a failing company insert stays saved.
        /// </summary>
        public static bool AddBankAccount(BankAccountModel bankAccountModel)
        {
            bool isSuccess = false;
            try
            {
                List<string> companylist = new List<string>();
                if (!string.IsNullOrWhiteSpace(bankAccountModel.NCompany))
                {
                    // NCompany is split on commas and cleared before GetSearchFormate reads the
                    // model; the company list is written to the link table instead.
                    companylist = bankAccountModel.NCompany.Split(',').ToList();
                    bankAccountModel.NCompany = null;
                }
                SearchFormateModel searchFormateModel = CommonFunctionHelper.GetSearchFormate(bankAccountModel);
                if (searchFormateModel == null) throw new Exception("插入内容不能为空！");
                using (SqlConnection oDapper = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    string sql = string.Format(@"insert T_BD_BANKACCOUNT {0}
                                                                values {1};SELECT SCOPE_IDENTITY();", searchFormateModel.InsertField, searchFormateModel.InsertValue);
                    // SCOPE_IDENTITY in the same batch returns the new account id, which then
                    // becomes FACCOUNTID of each company link.
                    int count = oDapper.QueryFirstOrDefault<int>(sql, bankAccountModel);
                    isSuccess = count > 0 ? true : false;
                    if (isSuccess)
                    {

                        sql = @"insert T_BD_ACCOUNTCOMPANY(FACCOUNTID,FCOMPANYID) values (@AccountId,@CompanyId)";
                        if (companylist != null && companylist.Count > 0)
                        {
                            // Given an enumerable parameter, Dapper runs the insert once per
                            // element. Example: NCompany "2,5" inserts links (id, 2) and (id, 5).
                            oDapper.Execute(sql, companylist.Select(c => new { AccountId = count, CompanyId = c }));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return isSuccess;
        }

        /// <summary>
        /// Updates a bank account and brings its company links in line with NCompany, all in one
        /// transaction.
        /// </summary>
        public static bool ModifyBankAccount(BankAccountModel bankAccountModel)
        {
            bool isSuccess = false;
            try
            {
                IDbTransaction dbTransaction = null;
                List<string> companylist = new List<string>();
                if (!string.IsNullOrWhiteSpace(bankAccountModel.NCompany))
                {
                    companylist = bankAccountModel.NCompany.Split(',').ToList();
                    bankAccountModel.NCompany = null;
                }
                SearchFormateModel searchFormateModel = CommonFunctionHelper.GetSearchFormate(bankAccountModel);

                if (searchFormateModel == null) throw new Exception("更新内容不能为空！");
                if (string.IsNullOrWhiteSpace(searchFormateModel.PKField)) throw new Exception("更新时不能没有主键！");
                using (SqlConnection oDapper = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (oDapper.State == ConnectionState.Closed) oDapper.Open();
                    dbTransaction = oDapper.BeginTransaction();
                    string sql = string.Format(@"Update T_BD_BANKACCOUNT set {0}
                                                                where  {1};", searchFormateModel.UpdateField, searchFormateModel.PKField);
                    int countEffect = oDapper.Execute(sql, bankAccountModel, dbTransaction);
                    isSuccess = countEffect > 0 ? true : false;
                    // The links are synced and the transaction committed only when the update
                    // matched a row. Otherwise nothing is committed and the method returns false.
                    if (isSuccess)
                    {
                        isSuccess = false;
                        // An empty NCompany leaves the existing company links untouched; it does
                        // not remove them.
                        if (companylist != null && companylist.Count > 0)
                        {
                            // First removes links to companies missing from the list, then reads
                            // what remains and inserts only the missing ones. Example: existing
                            // {1,2,3} with list {2,4} deletes 1 and 3, reads {2}, and inserts 4.
                            oDapper.Execute(@"delete T_BD_ACCOUNTCOMPANY where FACCOUNTID=@AccountId and FCOMPANYID not in @CompanyId;", new { AccountId = bankAccountModel.Id, CompanyId = companylist }, dbTransaction);
                            List<string> existc = oDapper.Query<string>(@"select FCOMPANYID from T_BD_ACCOUNTCOMPANY where FACCOUNTID=@AccountId;",
                                new { AccountId = bankAccountModel.Id }, dbTransaction).ToList();
                            List<string> addc = companylist.Except(existc).ToList();
                            sql = @"insert T_BD_ACCOUNTCOMPANY(FACCOUNTID,FCOMPANYID) values (@AccountId,@CompanyId)";
                            if (addc != null && addc.Count > 0)
                            {
                                oDapper.Execute(sql, addc.Select(c => new { AccountId = bankAccountModel.Id, CompanyId = c }), dbTransaction);
                            }
                        }
                        dbTransaction.Commit();
                        isSuccess = true;
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return isSuccess;
        }

        /// <summary>
        /// Deletes bank accounts and their company links, except accounts still used by a
        /// non-cancelled receipt. An empty or null id list throws.
        /// </summary>
        public static bool DeleteBankAccount(BatchOperateById batchOperateById)
        {
            bool isSuccess = false;
            try
            {
                if (batchOperateById == null || batchOperateById.IdCollection == null || batchOperateById.IdCollection.Count == 0)
                {
                    throw new Exception("传入参数不对！");
                }
                using (SqlConnection oDapper = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // 根据传入的Id，将其所有条记录，如果在收款记录表里无记录，则删除，否则提示不可删除
                    string sql = string.Format(@"delete T_BD_BANKACCOUNT where FID in @Ids and FId not in (select FACCOUNTID from T_AR_RECEIPT where FACCOUNTID in @Ids and FCANCELSTATUS=0 );
                                                  delete T_BD_ACCOUNTCOMPANY where FACCOUNTID in @Ids and FACCOUNTID not in (select FACCOUNTID from T_AR_RECEIPT where FACCOUNTID in @Ids and FCANCELSTATUS=0);  ");
                    // Both deletes run as one batch, and Execute returns the total rows affected
                    // across them, so the result is true if any row was removed. Ids held back by
                    // live receipts are kept without any error.
                    int count = oDapper.Execute(sql, new { Ids = batchOperateById.IdCollection });
                    isSuccess = count > 0 ? true : false;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return isSuccess;
        }

        /// <summary>
        /// Lists bank accounts filtered by company type, company, id list, visibility, session
        /// companies, Id, search fields and a bank-name keyword, ordered by Seq.
        /// </summary>
        public static List<BankAccountModel> QueryBankAccount(BankAccountModel bankAccountModel, UserSession oUserSession)
        {
            List<BankAccountModel> modeList = new List<BankAccountModel>();
            try
            {
                var parameters = new DynamicParameters(bankAccountModel);
                string sqlWhere = " 1=1 ";
                // Keeps accounts linked to any company of the given type. The type is bound as
                // @FilterCompanyType and cleared on the model before GetSearchFormate.
                if (!string.IsNullOrWhiteSpace(bankAccountModel.CompanyType))
                {

                    sqlWhere += @"and  a.Id in (select FACCOUNTID from T_BD_ACCOUNTCOMPANY where FCOmpanyId  in (select a.ID from V_BD_COMPANY a  where a.CompanyType = @FilterCompanyType) )";
                    parameters.Add("FilterCompanyType", bankAccountModel.CompanyType);
                    bankAccountModel.CompanyType = null;
                }
                // Keeps accounts linked to the given company id, which is bound as
                // @FilterCompanyId.
                if (!string.IsNullOrWhiteSpace(bankAccountModel.CompanyId))
                {

                    sqlWhere += @"and  a.Id in (select FACCOUNTID from T_BD_ACCOUNTCOMPANY where FCOmpanyId  in (select a.FID from T_BD_COMPANY a  where a.FID = @FilterCompanyId)) ";
                    parameters.Add("FilterCompanyId", bankAccountModel.CompanyId);
                    bankAccountModel.CompanyId = null;
                }
                // A comma list of ids becomes a Dapper list parameter, so "1,4" expands to two
                // values in the IN clause.
                if (!string.IsNullOrWhiteSpace(bankAccountModel.Ids))
                {
                    sqlWhere += @"and  a.Id in  @FilterIds";
                    parameters.Add("FilterIds", bankAccountModel.Ids.Split(',').ToList());
                    bankAccountModel.Ids = null;
                }


                SearchFormateModel searchFormateModel = CommonFunctionHelper.GetSearchFormate(bankAccountModel);
                // Without a session or without a PostName, only accounts whose CustomerShow equals
                // the literal in this condition are returned.
                if (oUserSession == null || string.IsNullOrEmpty(oUserSession.PostName))
                {
                    sqlWhere += string.Format(@" and CustomerShow='是' ");
                }

                // AllCompany is spliced in as a raw list and limits results to accounts linked to
                // those companies.
                if (oUserSession != null && !string.IsNullOrWhiteSpace(oUserSession.AllCompany))
                {
                    sqlWhere += string.Format(" and a.Id in (select FACCOUNTID from T_BD_ACCOUNTCOMPANY a where a.FCompanyId in ({0}) )", oUserSession.AllCompany);
                }
                // A positive Id is added as a quoted literal, alongside any PKField handling
                // inside GetSearchFormate.
                if (bankAccountModel.Id != null && bankAccountModel.Id > 0) sqlWhere += string.Format(" and Id='{0}'", bankAccountModel.Id);
                if (!string.IsNullOrWhiteSpace(searchFormateModel.QueryField)) sqlWhere += " and " + searchFormateModel.QueryField;
                if (!string.IsNullOrWhiteSpace(bankAccountModel.Keywords))
                {
                    // The keyword is matched anywhere in BankName: the wildcards are added in SQL,
                    // and @Keywords binds from the model through the parameters seeded above.
                    sqlWhere += " and BankName like '%' + @Keywords + '%'";
                }
                using (SqlConnection oDapper = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // The derived table c builds, per account, a comma list of company ids
                    // (NCompany) and company names (NCompanyName) with FOR XML PATH and STUFF.
                    string sql = string.Format(@"select Id,BankName,CreateDate,BankDescribe,BankImage,Seq,NCompanyName,NCompany,CustomerShow
                                                   ,CurrencyName,CurrencyId,Balance from V_BD_BankAccount a left join (select FACCOUNTID
                                                ,NCompany = STUFF((select ','+CONVERT(varchar,FCOMPANYID) from dbo.T_BD_ACCOUNTCOMPANY b where a.FACCOUNTID = b.FACCOUNTID  for xml path('')),1,1,'')
                                                ,NCompanyName = STUFF((select ','+c.FCOMPANYNAME from dbo.T_BD_ACCOUNTCOMPANY b left join T_BD_COMPANY c on c.FID=b.FCOMPANYID where a.FACCOUNTID = b.FACCOUNTID  for xml path('')),1,1,'')
                                                from dbo.T_BD_ACCOUNTCOMPANY a  group by FACCOUNTID ) c on c.FACCOUNTID=a.Id
                                                                where  {0} order by Seq", sqlWhere);
                    modeList = oDapper.Query<BankAccountModel>(sql, parameters).ToList();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return modeList;
        }
        // 添加银行账户流水
        public static bool AddBankAccountStatement(BankAccountStatementModel accountStatementModel, SqlConnection oDapper, IDbTransaction odbTransaction)
        {
            // Adds one ledger entry and updates the account balance, inside the caller's open
            // connection and transaction. Debit entries need enough balance.
            bool isSuccess = false;
            try
            {
                if (accountStatementModel == null)
                {
                    throw new Exception("插入内容不能为空！");
                }
                if (accountStatementModel.AccountId == null || accountStatementModel.AccountId <= 0)
                {
                    throw new Exception("请选择银行账户！");
                }
                if (accountStatementModel.StatementId == null || accountStatementModel.StatementId <= 0)
                {
                    throw new Exception("请选择流水类型！");
                }
                if (accountStatementModel.Amount == null || accountStatementModel.Amount <= 0)
                {
                    throw new Exception("请输入金额！");
                }
                // 处理当前账户余额
                string sql = string.Format(@"select FBalance Balance from T_BD_BankAccount where FID=@AccountId");
                // The balance is read inside the transaction, and a missing account or null
                // balance counts as 0.
                decimal? balance = oDapper.QueryFirstOrDefault<decimal?>(sql, new { AccountId = accountStatementModel.AccountId }, odbTransaction);
                // The entry type is looked up in the cache by StatementId: IsDefault "1" is
                // treated as a payment out of the account, and anything else as money in.
                var support = CommonCache.GetSupportInfoById(Convert.ToInt64(accountStatementModel.StatementId));
                if (balance == null) balance = 0;
                // Example: with balance 1000, a 300 payment leaves 700 and a 300 deposit gives
                // 1300. A 1200 payment throws with both figures in the message.
                if (support.IsDefault == "1")
                {
                    //当前账户余额不够扣的
                    if (balance < accountStatementModel.Amount)
                    {
                        throw new Exception(string.Format("当前账户余额为{0}，不够支出{1}", balance, accountStatementModel.Amount));
                    }
                    accountStatementModel.Balance = balance - Convert.ToDecimal(accountStatementModel.Amount);
                }
                else
                {
                    accountStatementModel.Balance = balance + Convert.ToDecimal(accountStatementModel.Amount);
                }
                // GetSearchFormate runs after Balance is set, so it reads the model with the
                // computed balance.
                SearchFormateModel searchFormateModel = CommonFunctionHelper.GetSearchFormate(accountStatementModel);

                if (searchFormateModel == null) throw new Exception("插入内容不能为空！");
                sql = string.Format(@"insert T_AR_ACCOUNTSTATEMENT {0}
                                                                values {1};", searchFormateModel.InsertField, searchFormateModel.InsertValue);
                // The account balance is written back only when the ledger row was inserted. The
                // return value reflects the insert, not the balance update.
                int count = oDapper.Execute(sql, accountStatementModel, odbTransaction);
                isSuccess = count > 0 ? true : false;
                if (isSuccess)
                {
                    //回写账户余额
                    sql = string.Format(@"update T_BD_BankAccount set FBalance=@Balance where FID=@AccountId");
                    int countEffect = oDapper.Execute(sql, new { Balance = accountStatementModel.Balance, AccountId = accountStatementModel.AccountId }, odbTransaction);

                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return isSuccess;
        }
        // 添加银行流水
        public static bool AddBankAccountStatement(BankAccountStatementModel accountStatementModel)
        {
            // Wraps the transactional overload in its own connection and transaction and commits
            // only when it returns true. A false result or an exception leaves the transaction
            // uncommitted, and it is discarded when the connection is disposed.
            bool isSuccess = false;
            IDbTransaction dbTransaction = null;
            try
            {
                using (SqlConnection oDapper = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (oDapper.State == ConnectionState.Closed) oDapper.Open();
                    dbTransaction = oDapper.BeginTransaction();
                    isSuccess = AddBankAccountStatement(accountStatementModel, oDapper, dbTransaction);
                    if (isSuccess)
                    {
                        dbTransaction.Commit();
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return isSuccess;
        }

        /// <summary>
        /// Updates a ledger entry's fields, unless it is both reconciled and linked to a receipt.
        /// Unlike the add path, Amount only has to be non-zero.
        /// </summary>
        public static bool ModifyBankAccountStatement(BankAccountStatementModel accountStatementModel)
        {
            bool isSuccess = false;

            try
            {
                if (accountStatementModel == null)
                {
                    throw new Exception("插入内容不能为空！");
                }
                if (accountStatementModel.AccountId == null || accountStatementModel.AccountId <= 0)
                {
                    throw new Exception("请选择银行账户！");
                }
                if (accountStatementModel.StatementId == null || accountStatementModel.StatementId <= 0)
                {
                    throw new Exception("请选择流水类型！");
                }
                if (accountStatementModel.Amount == null || accountStatementModel.Amount == 0)
                {
                    throw new Exception("请输入金额！");
                }
                SearchFormateModel searchFormateModel = CommonFunctionHelper.GetSearchFormate(accountStatementModel);

                if (searchFormateModel == null) throw new Exception("更新内容不能为空！");
                if (string.IsNullOrWhiteSpace(searchFormateModel.PKField)) throw new Exception("更新时不能没有主键！");
                using (SqlConnection oDapper = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    string s = string.Format(@"select Id,AccountName,AccountId,CreateDate,StatementId,AssociatedNumber,PayDate,Amount,StatementName
                                                   ,CurrencyName,CurrencyId,CompanyName,CompanyId,isnull(ReceiptId,'0') ReceiptId,Remarks,Balance from V_BD_AccountStatement
                                                    where Id=@Id and isnull(IsReconcile,0)>0 and isnull(ReceiptId,0)>0");
                    // The lookup hits only when IsReconcile and ReceiptId are both positive. An
                    // entry that is reconciled but unlinked, or linked but unreconciled, can still
                    // be edited.
                    var modell = oDapper.QueryFirstOrDefault<BankAccountStatementModel>(s, new { Id = accountStatementModel.Id });
                    if (modell != null)
                    {
                        throw new Exception("银行流水记录已对账。");
                    }

                    string sql = string.Format(@"Update T_AR_ACCOUNTSTATEMENT set {0}
                                                                where  {1};", searchFormateModel.UpdateField, searchFormateModel.PKField);
                    // The update runs without a transaction; Dapper opens the closed connection
                    // for this single call.
                    int countEffect = oDapper.Execute(sql, accountStatementModel);
                    isSuccess = countEffect > 0 ? true : false;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return isSuccess;
        }

        /// <summary>
        /// Sets the reconcile flag of the selected ledger entries to the given Status, stamping
        /// modifier and time.
        /// </summary>
        public static bool CancelReconciliation(UserSession userSession, BatchOperateById batchOperateById)
        {
            bool isSuccess = false;
            try
            {
                // 校验所选行状态是否允许反对账
                using (SqlConnection oDapper = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    string sql = string.Format(@"select FID as Id,FISRECONCILE Status from T_AR_ACCOUNTSTATEMENT where FId in @Ids;");
                    var bankmoldel = oDapper.Query<BankAccountStatementModel>(sql, new { Ids = batchOperateById.IdCollection }).ToList();
                    if (bankmoldel == null || bankmoldel.Count < 0)
                    {
                        throw new Exception("选择的银行流水记录不存在");
                    }

                    // @Status and @IdCollection bind from the properties of batchOperateById. The
                    // user id is formatted into the text, and FMODIFYDATE takes the server time.
                    sql = string.Format(@"Update T_AR_ACCOUNTSTATEMENT set FISRECONCILE=@Status
                                                                ,FMODIFIERID={0},FMODIFYDATE=getdate()
                                                                where  FID in @IdCollection;", userSession.UserId);
                    int countEffect = oDapper.Execute(sql, batchOperateById);
                    isSuccess = countEffect > 0 ? true : false;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return isSuccess;

        }

        /// <summary>
        /// Physically deletes ledger entries that are not linked to a receipt. Unlike
        /// DeleteBankAccountStatement, it writes no reversing entry and does not change the
        /// balance.
        /// </summary>
        public static bool BatchDeleteBankAccountStatement(BatchOperateById batchOperateById)
        {
            bool isSuccess = false;
            try
            {
                if (batchOperateById == null || batchOperateById.IdCollection == null || batchOperateById.IdCollection.Count == 0)
                {
                    throw new Exception("传入参数不对！");
                }
                using (SqlConnection oDapper = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    string sql = string.Format(@"delete T_AR_ACCOUNTSTATEMENT where FID in @Ids and isnull(FRECEIPTID,0)<=0 ;");
                    int count = oDapper.Execute(sql, new { Ids = batchOperateById.IdCollection });
                    isSuccess = count > 0 ? true : false;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return isSuccess;

        }

        /// <summary>
        /// Runs the single-entry delete in its own transaction and commits only when it returns
        /// true.
        /// </summary>
        public static bool DeleteBankAccountStatement(BatchOperateById batchOperateById)
        {
            bool isSuccess = false;
            IDbTransaction dbTransaction = null;
            try
            {
                using (SqlConnection oDapper = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (oDapper.State == ConnectionState.Closed) oDapper.Open();
                    dbTransaction = oDapper.BeginTransaction();
                    isSuccess = DeleteBankAccountStatement(batchOperateById, oDapper, dbTransaction);
                    if (isSuccess)
                    {
                        dbTransaction.Commit();

                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return isSuccess;

        }

        /// <summary>
        /// Reverses one ledger entry: it adjusts the account balance, marks the entry deleted, and
        /// inserts an opposite entry carrying the new balance. All of this happens in the caller's
        /// transaction.
        /// </summary>
        public static bool DeleteBankAccountStatement(BatchOperateById batchOperateById, SqlConnection oDapper, IDbTransaction odbTransaction)
        {
            bool isSuccess = false;
            try
            {
                // Exactly one id is accepted: an empty list throws here, and more than one throws
                // on the next check.
                if (batchOperateById == null || batchOperateById.IdCollection == null || batchOperateById.IdCollection.Count == 0)
                {
                    throw new Exception("传入参数不对！");
                }
                if (batchOperateById != null && batchOperateById.IdCollection != null && batchOperateById.IdCollection.Count > 1)
                {
                    throw new Exception("传入参数不对,不支持多条删除！");
                }
                string sql = string.Format(@"select Id,AccountName,AccountId,CreateDate,StatementId,AssociatedNumber,PayDate,Amount,StatementName
                                                   ,CurrencyName,CurrencyId,CompanyName,CompanyId,isnull(ReceiptId,'0') ReceiptId,Remarks,Balance from V_BD_AccountStatement
                                                    where Id=@Id and isnull(IsReconcile,0)=0 and isnull(IsDelete,0)=0 ");
                // The entry is found only if it is unreconciled and not deleted; otherwise the
                // method throws before changing anything.
                var modell = oDapper.QueryFirstOrDefault<BankAccountStatementModel>(sql, new { Id = batchOperateById.IdCollection[0] }, odbTransaction);
                if (modell == null)
                {
                    throw new Exception("银行流水记录已对账或已删除。");
                }
                sql = string.Format(@"select FBalance Balance from T_BD_BankAccount where FID=@AccountId");
                decimal? balance = oDapper.QueryFirstOrDefault<decimal?>(sql, new { AccountId = modell.AccountId }, odbTransaction);
                // The type of the original entry decides the direction of the reversal. IsDefault
                // "1" marks a payment out, so it is reversed by adding the amount back.
                var support = CommonCache.GetSupportInfoById(Convert.ToInt64(modell.StatementId));
                if (balance == null) balance = 0;
                string remark = "";
                long typeId = 0;
                string shouldcheck = "0";
                string type = "0";
                // Reversing a payment adds the amount back, records the reversal under support
                // info "DES" with transaction type "0", and flags it with shouldcheck "2".
                // Example: balance 500 and a 200 payment give 700.
                if (support.IsDefault == "1")
                {
                    // 若处理的流水是支出
                    remark = "删除支出流水增加一笔收入流水";
                    support = CommonCache.GetSupportInfoBySupportInfoNumber("DES");
                    typeId = Convert.ToInt64(support.Id);
                    shouldcheck = "2";
                    modell.Balance = balance + Convert.ToDecimal(modell.Amount);

                }
                else
                {
                    // Reversing a deposit needs the balance to cover it. Example: balance 200
                    // against a 300 deposit throws, while balance 800 gives 500 under "DRJ" with
                    // type "1".
                    if (balance < modell.Amount)
                    {
                        throw new Exception(string.Format("当前账户余额为{0},已有支出项使用所选充值。", balance, modell.Amount));
                    }
                    // 若处理的流水是收入
                    remark = "删除收入流水增加一笔支出流水";
                    support = CommonCache.GetSupportInfoBySupportInfoNumber("DRJ");
                    shouldcheck = "2";
                    typeId = Convert.ToInt64(support.Id);
                    type = "1";
                    modell.Balance = balance - Convert.ToDecimal(modell.Amount);

                }
                // 更新账户余额
                sql = string.Format(@"update T_BD_BankAccount set FBalance=@Balance where FID=@AccountId");
                // The new balance is written before the original entry is flagged; both happen in
                // the same transaction.
                int countEffect = oDapper.Execute(sql, new { Balance = modell.Balance, AccountId = modell.AccountId }, odbTransaction);
                // 更新流水记录为已删除
                sql = string.Format(@"update T_AR_ACCOUNTSTATEMENT set FISDELETE='1' where FID in @Ids and isnull(FRECEIPTID,0)<=0 ;");
                // When IsPrintExpress is 1, the reversal row takes the remark, support info
                // "NKHCZ" and type "1" instead, while the balance already computed above stays as
                // it is.
                if (batchOperateById.IsPrintExpress == 1)
                {
                    remark = "反核销充值记录增加一笔支出流水";
                    support = CommonCache.GetSupportInfoBySupportInfoNumber("NKHCZ");
                    typeId = Convert.ToInt64(support.Id);
                    shouldcheck = "2";
                    type = "1";
                }
                // The original entry is flagged FISDELETE '1' only if it has no receipt. A linked
                // entry keeps its flag, but still gets the balance change and the reversal row.
                int count = oDapper.Execute(sql, new { Ids = batchOperateById.IdCollection }, odbTransaction);
                // 插入一条反向流水
                sql = string.Format(@" insert T_AR_ACCOUNTSTATEMENT(FACCOUNTID,FSTATEMENTID,FAMOUNT,FTRANSACTIONTYPE,FCOMPANYID,FBALANCE,FREMARKS,FISDELETE,FReceiptId) 
                                            values({0},{1},{2},'{3}',{4},{5},'{6}','{7}','{8}')", modell.AccountId, typeId, modell.Amount, type, modell.CompanyId, modell.Balance, remark, shouldcheck, modell.ReceiptId);
                // The reversal row is built by formatting values into the text, with FISDELETE set
                // to "2" and FReceiptId copied from the original. Success depends only on this
                // insert.
                count = oDapper.Execute(sql, null, odbTransaction);
                isSuccess = count > 0 ? true : false;

            }
            catch (Exception ex)
            {
                throw ex;
            }
            return isSuccess;

        }

        /// <summary>
        /// Lists ledger entries filtered by pay-date range, keyword, companies, the user's staff
        /// companies, Id and search fields, newest first.
        /// </summary>
        public static List<BankAccountStatementModel> QueryBankAccountStatement(BankAccountStatementModel accountStatementModel, UserSession oUserSession)
        {
            List<BankAccountStatementModel> modeList = new List<BankAccountStatementModel>();
            try
            {
                var parameters = new DynamicParameters(accountStatementModel);
                string sqlWhere = " 1=1 ";
                if (!string.IsNullOrWhiteSpace(accountStatementModel.BegEndDate))
                {
                    string[] BegEndDate = accountStatementModel.BegEndDate.Split(new string[] { " - " }, StringSplitOptions.None);
                    // Same inclusive day test as the other date filters, applied to PayDate with
                    // bound Filter-prefixed parameters.
                    sqlWhere += " and DATEDIFF(dd,PayDate,@FilterBegDate)<=0 and DATEDIFF(dd,PayDate,@FilterEndDate)>=0 ";
                    parameters.Add("FilterBegDate", BegEndDate[0]);
                    parameters.Add("FilterEndDate", BegEndDate[1]);
                }
                if (!string.IsNullOrWhiteSpace(accountStatementModel.Keywords))
                {
                    // The keyword is wrapped as %value% and matched against AssociatedNumber, or
                    // against the text of waybill ids linked to the entry's receipt through
                    // T_SAL_WAYBILL_R.
                    accountStatementModel.Keywords = string.Format("%{0}%", accountStatementModel.Keywords);
                    sqlWhere += @" and (AssociatedNumber like @Keywords
                    or ReceiptId in (select FReceiptId from T_SAL_WAYBILL_R where Convert(varchar,FWAYBILLID) like @Keywords))";

                }
                if (!string.IsNullOrWhiteSpace(accountStatementModel.Company))
                {
                    // A comma list of companies becomes a Dapper list parameter. Company is
                    // cleared on the model before GetSearchFormate reads it.
                    sqlWhere += @" and CompanyId in @FilterCompanys";
                    parameters.Add("FilterCompanys", accountStatementModel.Company.Split(',').ToList());
                    accountStatementModel.Company = null;
                }

                SearchFormateModel searchFormateModel = CommonFunctionHelper.GetSearchFormate(accountStatementModel);
                // A positive UserId limits results to the companies assigned to that staff member
                // in T_BD_STAFFCOMPANY.
                if (oUserSession != null && oUserSession.UserId > 0)
                {
                    sqlWhere += string.Format(@"and CompanyId in (select b.FCOMPANYID from T_BD_STAFF a left join T_BD_STAFFCOMPANY b on a.FID = b.FSTAFFID where FSTAFFID = {0}) ", oUserSession.UserId);
                }
               
                // A positive Id is added as a quoted literal.
                if (accountStatementModel.Id != null && accountStatementModel.Id > 0) sqlWhere += string.Format(" and Id='{0}'", accountStatementModel.Id);
                if (!string.IsNullOrWhiteSpace(searchFormateModel.QueryField)) sqlWhere += " and " + searchFormateModel.QueryField;

                using (SqlConnection oDapper = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // Reads the view V_BD_AccountStatement with ReceiptId defaulted to '0' when
                    // null, so unlinked entries still map a value.
                    string sql = string.Format(@"select Id,AccountName,AccountId,CreateDate,StatementId,AssociatedNumber,PayDate,Amount,StatementName,TransactionType
                                                   ,CurrencyName,CurrencyId,CompanyName,CompanyId,isnull(ReceiptId,'0') ReceiptId,Remarks,Balance --,WaybillNumber,IsReconcile
                                                    ,IsDelete
                                                from V_BD_AccountStatement
                                                                where  {0} order by Id desc", sqlWhere);
                    modeList = oDapper.Query<BankAccountStatementModel>(sql, parameters).ToList();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return modeList;
        }


        #region 运单核销版 
        /// <summary>
        /// Adds a receipt in the receivable write-off flow. In one transaction it inserts the
        /// receipt, numbers it, and links and writes off receivables from WaterList. The new id is
        /// left in receiptModel.Id.
        /// </summary>
        public static bool AddReceiptReceivable(ReceiptModel receiptModel, UserSession userSession)
        {
            int xs = 1;
            bool isSuccess = false;
            IDbTransaction dbTransaction = null;
            // 1收款记录表的添加（字段格式化，数据校验，是否允许添加）
            // 2（调用水单字段更新，调用对账单核销记录及核销字段更新）
            try
            {
                if (receiptModel.CustomerId == null || receiptModel.CustomerId <= 0)
                {
                    throw new Exception("新增收款记录客户必须选择！");
                }
                if (receiptModel.Amount == null || receiptModel.Amount == 0)
                {
                    throw new Exception("新增收款记录金额必须填并且大于零！");
                }

                // Same all-or-nothing defaulting of the recharge fields as AddReceipt, with
                // exchange rate xs = 1.
                if ((receiptModel.ExchangeRate == null || receiptModel.ExchangeRate <= 0) &&
                    (receiptModel.RechargeAmount == null || receiptModel.RechargeAmount <= 0) &&
                    (receiptModel.RechargeCurrencyId == null || receiptModel.RechargeCurrencyId <= 0))
                {
                    receiptModel.RechargeCurrencyId = receiptModel.CurrencyId;
                    receiptModel.ExchangeRate = xs;
                    receiptModel.RechargeAmount = receiptModel.Amount;
                }
                if (!string.IsNullOrWhiteSpace(receiptModel.FileName))
                {
                    var url = ConfigHelper.GetConfigValue(ConfigKey.OSSSrvFileVisitUrl);
                    if (!receiptModel.FileName.Contains(url))
                    {
                        receiptModel.FileName = url + receiptModel.FileName;
                    }
                }
                SearchFormateModel searchFormateModel = CommonFunctionHelper.GetSearchFormate(receiptModel);
                if (searchFormateModel == null) throw new Exception("插入内容不能为空！");
                using (SqlConnection oDapper = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    var sql = string.Empty;
                    if (oDapper.State == ConnectionState.Closed) oDapper.Open();
                    dbTransaction = oDapper.BeginTransaction();

                    sql = string.Format(@"select CurrencyId,Number from V_BD_CUSTOMER where Id=@CustomerID");
                    // The customer must exist. Its CurrencyId is used for the currency check, and
                    // its Number for the receipt number.
                    CustomerModel cumodel = oDapper.QueryFirstOrDefault<CustomerModel>(
                            sql, new { CustomerID = receiptModel.CustomerId }, dbTransaction);
                    if (cumodel == null)
                    {
                        throw new Exception("选择的客户未在系统里找到");
                    }
                    // The currency must match the customer's whenever CurrencyId is set. A null or
                    // zero CurrencyId skips the check.
                    if (receiptModel.CurrencyId != null && receiptModel.CurrencyId > 0
                            && receiptModel.CustomerId != null && receiptModel.CustomerId > 0)
                    {
                        if (cumodel.CurrencyId != receiptModel.CurrencyId)
                        {
                            logger.Info("AddReceipt选择币别与客户币别不同请确认！" + StringUtils.JsonToString(receiptModel));
                            throw new Exception("选择币别与客户币别不同请确认！");
                        }
                    }

                    // 第二步将收款数据加入收款记录
                    sql = string.Format(@"insert T_AR_RECEIPT {0}
                                                                values {1};SELECT SCOPE_IDENTITY();", searchFormateModel.InsertField, searchFormateModel.InsertValue);
                    // The insert and SCOPE_IDENTITY return the new id; numbering and write-offs
                    // run only when an id came back.
                    int count = oDapper.QueryFirstOrDefault<int>(sql, receiptModel, dbTransaction);
                    if (count > 0)
                    {
                        // CustomerNumber and Id are set on the model before GenerateReceiptNo,
                        // which reads both, and the caller sees the new Id afterwards.
                        receiptModel.CustomerNumber = cumodel.Number;
                        receiptModel.Id = (long)count;
                        // 生成收款单号
                        GenerateReceiptNo(receiptModel, oDapper, dbTransaction);

                        // 进行应收单核销
                        if (receiptModel.WaterList != null && receiptModel.WaterList.Count > 0)
                        {
                            receiptModel.Id = (long)count;
                            try
                            {
                                // The write-offs run in the same transaction, so an over-amount or
                                // a locked statement thrown there discards the receipt and its
                                // number too.
                                SaveAndReviewReceiptModel(receiptModel, userSession, oDapper, dbTransaction);
                            }
                            catch (Exception ex)
                            {

                                throw ex;
                            }
                        }
                    }
                    dbTransaction.Commit();
                    isSuccess = true;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return isSuccess;
        }

        /// <summary>
        /// Assigns FNUMBER as "SK-", then the customer number, "-", the year of PaidDate and a
        /// per-customer yearly serial padded to three digits. The serial counter lives in
        /// T_AR_CUSTOMER_SERIAL.
        /// </summary>
        private static void GenerateReceiptNo(ReceiptModel receiptModel, SqlConnection oDapper, IDbTransaction oDbTransaction)
        {
            try
            {

                string sql = "";
                // The year comes from PaidDate as converted by StringHelper.ToDateTime, so the
                // serial restarts for each customer in each paid year.
                long CurrencyYear = StringHelper.ToDateTime(receiptModel.PaidDate).Year;
                if (receiptModel.CustomerId == null && receiptModel.CustomerId <= 0)
                {
                    throw new Exception("生成收款单号，必须有客户ID");
                }
                long cId = Convert.ToInt64(receiptModel.CustomerId);
                string strSerialNo = "SK-" + receiptModel.CustomerNumber + "-" + CurrencyYear.ToString();

                sql = string.Format(@"select isnull( FSERIALNO,0) FSERIALNO from T_AR_CUSTOMER_SERIAL where FCUSTOMERID='{0}' and FYEAR='{1}'", receiptModel.CustomerId, CurrencyYear);
                // A missing counter row, or one holding 0, yields 0 and takes the insert path
                // below.
                long serialno = oDapper.QueryFirstOrDefault<long>(sql, null, oDbTransaction);
                string nno = "";
                // With a stored serial of 7, the number part is 8 and the counter is raised to 8.
                // With no row, the part is 1 and a row holding 1 is inserted.
                if (serialno > 0)
                {
                    nno = (serialno + 1).ToString();
                    sql = string.Format(@"update T_AR_CUSTOMER_SERIAL set FSERIALNO=FSERIALNO+1 where FCUSTOMERID='{0}' and FYEAR='{1}'", receiptModel.CustomerId, CurrencyYear);
                    oDapper.Execute(sql, null, oDbTransaction);
                }
                else
                {
                    nno = "1";
                    sql = string.Format(@"insert T_AR_CUSTOMER_SERIAL (FCUSTOMERID,FYEAR,FSERIALNO) values ('{0}','{1}','{2}') ", receiptModel.CustomerId, CurrencyYear, 1);
                    oDapper.Execute(sql, null, oDbTransaction);
                }
                // PadLeft only widens short values: 8 becomes "008", while 1234 stays "1234".
                // Example result: "SK-C01-" plus the year plus "008", with no separator between
                // year and serial.
                nno = nno.PadLeft(3, '0');
                strSerialNo += nno;
                sql = @"update T_AR_RECEIPT set FNUMBER=@Number where FId=@Id";
                oDapper.Execute(sql, new { Number = strSerialNo, Id = receiptModel.Id }, oDbTransaction);

            }
            catch (Exception ex)
            {

                throw ex;
            }
        }

        /// <summary>
        /// Updates a receipt in the receivable flow and rebuilds its receivable links and
        /// write-offs in one transaction.
        /// </summary>
        public static bool ModifyReceiptReceivable(ReceiptModel receiptModel, UserSession userSession)
        {
            bool isSuccess = false;
            IDbTransaction dbTransaction = null;
            // 1收款记录表的修改（字段格式化，数据校验，是否允许修改）
            // 2（调用水单字段更新，调用对账单核销记录及核销字段更新）
            try
            {
                SearchFormateModel searchFormateModel = CommonFunctionHelper.GetSearchFormate(receiptModel);

                if (searchFormateModel == null) throw new Exception("更新内容不能为空！");
                if (string.IsNullOrWhiteSpace(searchFormateModel.PKField)) throw new Exception("更新时不能没有主键！");
                using (SqlConnection oDapper = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (oDapper.State == ConnectionState.Closed) oDapper.Open();
                    dbTransaction = oDapper.BeginTransaction();
                    if (receiptModel.CurrencyId != null && receiptModel.CurrencyId > 0
                            && receiptModel.CustomerId != null && receiptModel.CustomerId > 0)
                    {
                        string s1 = string.Format(@"select CurrencyId from V_BD_CUSTOMER where Id=@CustomerID");
                        var cyId = oDapper.QueryFirstOrDefault<long>(
                             s1, new { CustomerID = receiptModel.CustomerId }, dbTransaction);
                        if (cyId != receiptModel.CurrencyId)
                        {
                            logger.Info("ModifyReceipt选择币别与客户币别不同请确认！" + StringUtils.JsonToString(receiptModel));
                            throw new Exception("选择币别与客户币别不同请确认！");
                        }
                    }
                    string sql = "";

                    // Unlike ModifyReceipt, the audited check always runs: an audited row blocks
                    // the update whatever AuditStatus the model carries.
                    sql = string.Format(@"select FID as Id from T_AR_RECEIPT where FId=@Id and FAuditStatus='1';");
                    long fid = oDapper.QueryFirstOrDefault<long>(
                         sql, new { Id = receiptModel.Id }, dbTransaction);
                    if (fid > 0)
                    {
                        logger.Info("ModifyReceipt收款记录已审核不可修改，请反审核后再修改！" + StringUtils.JsonToString(receiptModel));
                        throw new Exception("收款记录已审核不可修改，请反审核后再修改！！");
                    }

                    sql = string.Format(@"Update T_AR_RECEIPT set {0}
                                                                where  {1};", searchFormateModel.UpdateField, searchFormateModel.PKField);
                    int countEffect = oDapper.Execute(sql, receiptModel, dbTransaction);
                    if (countEffect > 0)
                    {
                        // 删除之前的关联关系
                        sql = string.Format(@"delete T_AR_RECEIVABLE_R where FRECEIPTID=@ReceiptId;");
                        // The old T_AR_RECEIVABLE_R rows of this receipt are deleted, and
                        // WaterList is then saved again against the same receipt Id.
                        oDapper.Execute(sql, new { ReceiptId = receiptModel.Id }, dbTransaction);
                        // 核销进行应收单核销
                        if (receiptModel.WaterList != null && receiptModel.WaterList.Count > 0)
                        {
                            try
                            {
                                SaveAndReviewReceiptModel(receiptModel, userSession, oDapper, dbTransaction);
                            }
                            catch (Exception ex)
                            {

                                throw ex;
                            }
                        }
                    }
                    dbTransaction.Commit();
                    isSuccess = true;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return isSuccess;
        }

        /// <summary>
        /// Links a receipt to receivables from WaterList and, for audited receipts, writes off each
        /// amount and updates the receivable and statement totals. It needs a non-null WaterList, a
        /// set receiptModel.Id, and the caller's open transaction.
        /// </summary>
        public static bool SaveAndReviewReceiptModel(ReceiptModel receiptModel, UserSession userSession, SqlConnection oDapper, IDbTransaction oDbTransaction)
        {
            // isSuccess is returned unchanged; callers in this class ignore the result and rely on
            // exceptions to abort.
            bool isSuccess = false;
            // Missing ReceivableIds become 0. The ids are joined as text into the IN list of the
            // query below.
            var receibaleids = receiptModel.WaterList.Select(s => s.ReceivableId.GetValueOrDefault()).ToList<long>();
            //处理查询已核销和未核销的水单
            string sql = string.Format(@"select (a.FBaseCurrencyAmount-isnull(b.Amount,0)-isnull(c.WriteoffAmount,0)) UnverifiedAmount,a.FId ReceivableId ,ast.FSTATUS Status
                                            ,a.FNUMBER ReceivableNo ,sw.FNUMBER Number,ast.FNUMBER StatementNumber from T_AR_RECEIVABLE a 
                                            left join (select FRECEIVABLEID,sum(isnull(FWRITEOFFAMOUNT,0)) Amount from T_AR_RECEIVABLE_R 
                                            where isnull(FWRITEOFFID,0)=0 group by FRECEIVABLEID) b on a.FId=b.FRECEIVABLEID    --查询应收单关联收款单未核销金额
                                            left join (select FSRCID,sum(isnull(FWRITEOFFAMOUNT,0)) WriteoffAmount from  T_AR_WRITEOFFRECORDS 
									                        where  FSRCTYPE='{1}' and FDISABLESTATUS=0 group by FSRCID) c on c.FSRCID=a.FID   --查询应收单已核销金额
                                            left join T_AR_STATEMENTRECEIVABLE astr on astr.FRECEIVABLEID=a.FId 
                                            left join  T_AR_STATEMENT ast on astr.FSTATEMENTID=ast.FID
                                            left join T_SAL_WAYBILL sw on sw.FID=a.FWaybillID
                                                    where a.FID in ({0})", string.Join(",", receibaleids), WriteOffSrcType.Receivable);
            // Unverified amount = base amount − link amounts with no write-off id − active
            // write-offs of source type Receivable. Example: 1000 − 200 − 300 = 500. A receivable
            // on several statements returns one row per statement.
            var feeModels = oDapper.Query<WaybillReceivableModel>(sql, null, oDbTransaction).ToList();

            // Any linked statement that is ToBeVerified or Complete blocks the whole call, and the
            // distinct statement numbers are listed in the message.
            var states = feeModels.Where(w => w.Status == WriteOffStatus.ToBeVerified || w.Status == WriteOffStatus.Complete)
                                .Select(s => s.StatementNumber)
                                .Distinct().ToList<string>();
            if (states != null && states.Count > 0)
            {
                throw new Exception(string.Format("对账单{0}未确认或已核销,不可核销", string.Join(",", states)));
            }


            foreach (WaterListModel item in receiptModel.WaterList)
            {
                // 判断运单填写的金额是否大于应收单中未核销的金额
                var fee = feeModels.Where(w => w.ReceivableId == item.ReceivableId).FirstOrDefault();
                // The first fee row for the item's receivable gives its unverified amount.
                // Example: 500 unverified against an item of 600 throws, naming the receivable
                // number and both amounts.
                if (fee.UnverifiedAmount < item.Amount)
                {
                    throw new Exception(string.Format("应收单{0}未核销金额{1}小于本次核销的金额{2}", fee.ReceivableNo, fee.UnverifiedAmount, item.Amount));
                }
                sql = string.Format(@"insert T_AR_RECEIVABLE_R (FRECEIVABLEID,FRECEIPTID,FWRITEOFFAMOUNT,FWRITEOFFID)
                                                values (@ReceivableId,@ReceiptId,@Amount,@CreaterId);");
                // The link row is inserted with FWRITEOFFID taken from CreaterId. For an audited
                // receipt, it is overwritten below with the new write-off record id.
                oDapper.Execute(sql, new
                {
                    ReceivableId = item.ReceivableId,
                    ReceiptId = receiptModel.Id,
                    Amount = item.Amount,
                    CreaterId = receiptModel.CreaterId
                }, oDbTransaction);
                string logType = OperationLogType.SaveReceivable;
                // 审核的收款单
                if (receiptModel.AuditStatus == "1")
                {
                    // The write-off type defaults to ReceivableReceiptBalance. A non-empty PayType
                    // replaces it with PayType followed by OnlineBalance.
                    string logType1 = WriteOffType.ReceivableReceiptBalance;
                    if (!string.IsNullOrWhiteSpace(receiptModel.PayType))
                    {
                        logType1 = receiptModel.PayType + WriteOffType.OnlineBalance;//支付宝充值或微信充值
                    }
                    // Inserts one write-off record per item, sequenced by the receipt id, and
                    // returns its identity through SCOPE_IDENTITY.
                    int writeOffId = oDapper.QueryFirstOrDefault<int>(
                        string.Format(@"insert T_AR_WRITEOFFRECORDS(FWRITEOFFSEQ,FCUSTOMERID,FCURRENCYID,FSRCTYPE,FSRCID,FWRITEOFFAMOUNT,
                                                FWRITEOFFTYPE,FCREATERID)
                                                values (@WriteOffSeq,@CustomerId,@CurrencyId,@SrcType,@SrcId,@WriteOffAmount,@WriteOffType,@CreaterId);
                                                    SELECT SCOPE_IDENTITY();"),
                        new
                        {
                            WriteOffSeq = receiptModel.Id,
                            CustomerId = receiptModel.CustomerId,
                            CurrencyId = receiptModel.CurrencyId,
                            SrcType = WriteOffSrcType.Receivable,
                            SrcId = item.ReceivableId,
                            WriteOffAmount = item.Amount,
                            WriteOffType = logType1,
                            CreaterId = userSession.UserId
                        }, oDbTransaction);
                    // Storing the write-off id on the link is what lets DeAuditReceiptReceivable
                    // find and disable this record later.
                    oDapper.Execute(@"update T_AR_RECEIVABLE_R set FWRITEOFFId=@WriteOffId  where FRECEIPTID=@Id and FRECEIVABLEID=@ReceivableId;",
                        new { WriteOffId = writeOffId, Id = receiptModel.Id, ReceivableId = item.ReceivableId }, oDbTransaction);
                    //更新应收的核销状态
                    sql = string.Format(@"update t1 set FWRITEOFFAMOUNT=isnull(FWRITEOFFAMOUNT,0)+@Amount,
                                                FWRITEOFFSTATUS=(case when t1.FBASECURRENCYAMOUNT=isnull(FWRITEOFFAMOUNT,0)+@Amount then @Complete else  @Portion end) 
                                                from T_AR_RECEIVABLE t1 where t1.FID=@ReceivableId;
                                                update t1 set FWRITEOFFAMOUNT=isnull(FWRITEOFFAMOUNT,0)+@Amount,
                                                FSTATUS=(case when t1.FAMOUNT=isnull(FWRITEOFFAMOUNT,0)+@Amount then @Complete else @Portion end) 
                                                from T_AR_STATEMENT t1 left join T_AR_STATEMENTRECEIVABLE t2 on t2.FSTATEMENTID=t1.FID
                                                where t2.FRECEIVABLEID=@ReceivableId;");
                    // Adds the amount to both receivable and statement totals and picks the
                    // status. Example: base 1000, already written 400, item 600: total 1000 gives
                    // Complete; an item of 300 gives 700 and Portion. The statement compares
                    // against its FAMOUNT.
                    int effectCount = oDapper.Execute(sql, new { ReceivableId = item.ReceivableId, Complete = WriteOffStatus.Complete, Portion = WriteOffStatus.Portion, Amount = item.Amount }, oDbTransaction);

                    logType = OperationLogType.SaveAndReviewReceivable;
                }
                else
                {
                    // For unaudited receipts, only the status changes: the receivable and its
                    // statements are set to WaterBill, and no amounts are written.
                    oDapper.Execute(string.Format(@"update t1 set FWRITEOFFSTATUS=@WaterBill
                                                 from T_AR_RECEIVABLE t1 where t1.FID=@ReceivableId;
                                                update t1 set FSTATUS=@WaterBill 
                                                from T_AR_STATEMENT t1 left join T_AR_STATEMENTRECEIVABLE t2 on t2.FSTATEMENTID=t1.FID
                                                where t2.FRECEIVABLEID=@ReceivableId;"),
                        new { ReceivableId = item.ReceivableId, WaterBill = WriteOffStatus.WaterBill, Amount = item.Amount }, oDbTransaction);
                }

                // 记录操作日志
                CommonDALHelper.WriteOperateLog(new OperationLogModel
                {
                    UserId = userSession.UserId,
                    BillId = item.ReceivableId,
                    TableName = DBTableName.WAYBILL,
                    OperateDate = DateTime.Now.ToString(),
                    OperateType = logType,
                    Contents = string.Format("{0}及关联应收单{1}", logType, fee.ReceivableNo),
                    JsonData = JsonConvert.SerializeObject(item)
                }, oDapper, oDbTransaction);
            }
            return isSuccess;
        }

        /// <summary>
        /// 核销反审核处理
        /// </summary>
        /// <param name="receiptModel"></param>
        /// <returns></returns>
        public static bool DeAuditReceiptReceivable(UserSession userSession, ReceiptModel receiptModel)
        {
            // De-audits a receipt: it checks the customer's balance can absorb it, disables its
            // write-off records, subtracts their amounts from receivables and statements, adds a
            // ledger entry, then logs.
            bool isSuccess = false;
            IDbTransaction dbTransaction = null;
            try
            {
                // 1.收款记录表的修改（字段格式化，数据校验，是否允许修改）
                SearchFormateModel searchFormateModel = CommonFunctionHelper.GetSearchFormate(receiptModel);

                if (searchFormateModel == null) throw new Exception("反审核内容不能为空！");
                // Without a PKField the update below would have no key condition, so the method
                // throws first.
                if (string.IsNullOrWhiteSpace(searchFormateModel.PKField)) throw new Exception("反审核时不能没有主键！");

                // The current row is read through QueryReceipt with the session's company filter,
                // so a receipt outside the user's companies counts as missing.
                var rModel = QueryReceipt(userSession, new ReceiptModel { Id = receiptModel.Id, FormNO = receiptModel.FormNO }).FirstOrDefault();
                if (rModel == null)
                {
                    throw new Exception("所选充值记录已经不存在！");
                }
                if (!string.IsNullOrWhiteSpace(rModel.PayType) && rModel.PayType.Equals("TopUpMemberCard"))
                {
                    throw new Exception("所选充值记录为会员卡充值，不可反审核！请联系系统管理员反审核");
                }
                if (!string.IsNullOrWhiteSpace(rModel.SerialNumber))
                {
                    throw new Exception("充值类型为[微信]或[支付宝]的充值记录，不允许反审核");
                }
                // 1.3 查询当前客户的客户余额
                var b = new V_CustomerBalanceModel();
                b.Id = Convert.ToString(receiptModel.CustomerId);
                // The customer's balance is fetched before the transaction starts, by a separate
                // helper.
                var balance = CustomerDALHelper.QueryCustomerBalance(b).FirstOrDefault();
                decimal? amount = 0;
                using (SqlConnection oDapper = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (oDapper.State == ConnectionState.Closed) oDapper.Open();
                    dbTransaction = oDapper.BeginTransaction();
                    if (receiptModel.CustomerId == null || receiptModel.CustomerId <= 0)
                    {
                        throw new Exception("反审核的收款记录不能没有关联客户！");
                    }

                    // 3. 修改收款的状态
                    string sql = "";
                    sql = string.Format(@"Update T_AR_RECEIPT set {0}
                                                                where  {1};", searchFormateModel.UpdateField, searchFormateModel.PKField);
                    // The receipt row is updated first; the write-off reversal below runs only
                    // when this update matched a row.
                    int countEffect = oDapper.Execute(sql, receiptModel, dbTransaction);
                    if (countEffect > 0)
                    {
                        // 4 修改定金核销状态
                        // 4.1获取关联的核销记录集合
                        sql = string.Format(@"select FRECEIVABLEID as ReceivableId,FRECEIPTID as ReceiptId,FWRITEOFFAmount as Amount,FWRITEOFFId as WriteOffSeq from 
                                                T_AR_RECEIVABLE_R where  FRECEIPTID=@Id;");
                        // Loads this receipt's links, with FWRITEOFFID mapped to WriteOffSeq; the
                        // links themselves are not deleted.
                        List<WaterListModel> rs = oDapper.Query<WaterListModel>(sql, new { Id = receiptModel.Id }, dbTransaction, true).ToList();
                        // 判断反审核的充值大小 客户账户余额+所有核对的定金总和
                        if (balance != null)
                        {
                            amount = balance.BalanceAmount;
                            amount = amount.GetValueOrDefault();
                        }

                        // 4.2循环核销记录集合，查询应收账款集合
                        if (rs != null && rs.Count > 0)
                        {
                            decimal sum = rs.Sum(i => i.Amount).GetValueOrDefault();
                            amount += sum;
                        }
                        // The receipt amount may not exceed balance plus the amounts written off
                        // through this receipt. Example: balance 200 plus links 300 gives 500, so
                        // a 600 receipt throws.
                        if (receiptModel.Amount > amount)
                        {
                            throw new Exception("反审核的金额不可大于客户的余额，请先反核销！");
                        }
                        foreach (WaterListModel item in rs)
                        {
                            //更新核销记录表核销状态，//更新应收的核销状态
                            sql = string.Format(@"update  T_AR_WRITEOFFRECORDS set FDISABLESTATUS=1 --,FREMARKS='反审核收款单' 
                                            where FId =@WriteOffId and FSRCID=@ReceivableId;");
                            // Disables the write-off record named on the link, but only if it
                            // belongs to the same receivable.
                            oDapper.Execute(sql, new { WriteOffId = item.WriteOffSeq, ReceivableId = item.ReceivableId }, dbTransaction);
                            //更新应收单表未核销金额和核销状态
                            sql = string.Format(@"update t1 set FWRITEOFFAMOUNT=isnull(FWRITEOFFAMOUNT,0)-@Amount,
                                                    FWRITEOFFSTATUS=(case when t1.FBASECURRENCYAMOUNT=isnull(FWRITEOFFAMOUNT,0)-@Amount then @Complete 
                                                                    when isnull(FWRITEOFFAMOUNT,0)-@Amount>0 then @Portion else @WaterBill end )
                                                    from T_AR_RECEIVABLE t1 where t1.FID=@ReceivableId;
                                                    update t1 set FWRITEOFFAMOUNT=isnull(FWRITEOFFAMOUNT,0)-@Amount,
                                                    FSTATUS=(case when t1.FAMOUNT=isnull(FWRITEOFFAMOUNT,0)-@Amount then @Complete 
                                                            when isnull(FWRITEOFFAMOUNT,0)-@Amount>0 then @Portion else @WaterBill end ) 
                                                    from T_AR_STATEMENT t1 left join T_AR_STATEMENTRECEIVABLE t2 on t2.FSTATEMENTID=t1.FID
                                                    where t2.FRECEIVABLEID=@ReceivableId;");
                            // Subtracts the amount and recomputes status. Example: base 1000,
                            // written 1000, amount 400: remaining 600 gives Portion; subtracting
                            // the full 1000 gives 0 and WaterBill.
                            int effectCount = oDapper.Execute(sql, new { ReceivableId = item.ReceivableId, Complete = WriteOffStatus.Complete, Portion = WriteOffStatus.Portion, WaterBill = WriteOffStatus.WaterBill, Amount = item.Amount }, dbTransaction);
                        }
                        logger.Info("关联运单信息：" + JsonConvert.SerializeObject(receiptModel));

                    }

                    // 5.保存日志
                    logger.Info(DateTime.Now.ToString() + "反审核收款单成功!收款单信息：" + JsonConvert.SerializeObject(receiptModel));
                    // The model is then prepared for AddReceiptAccountStatement: AuditStatus "0",
                    // with account, company and recharge amount copied from the stored row.
                    receiptModel.AuditStatus = "0";
                    receiptModel.AccountId = rModel.AccountId;
                    receiptModel.CompanyId = rModel.CompanyId;
                    receiptModel.RechargeAmount = rModel.RechargeAmount;
                    // 6.添加流水
                    WriteOffDALHelper.AddReceiptAccountStatement(userSession, receiptModel, oDapper, dbTransaction);
                    // Commit happens before the operation log. The log is passed a null connection
                    // and transaction, so it is not part of this transaction, and its BillId comes
                    // from StatementId.
                    dbTransaction.Commit();
                    isSuccess = true;
                    // 记录操作日志
                    CommonDALHelper.WriteOperateLog(new OperationLogModel
                    {
                        UserId = userSession.UserId,
                        BillId = receiptModel.StatementId,
                        TableName = "T_AR_Receipt",
                        OperateDate = DateTime.Now.ToString(),
                        OperateType = "反审核收款单",
                        Contents = string.Format("反审核收款单{0}", receiptModel.Number),
                        JsonData = isSuccess ? "成功" : "失败",
                        Remarks = ""
                    }, null, null);
                }
            }
            catch (Exception ex)
            {
                // A failure is logged with the serialized model before being rethrown. Anything
                // not yet committed is discarded when the connection is disposed.
                logger.Error(DateTime.Now.ToString() + "反审核记录失败：" + JsonConvert.SerializeObject(receiptModel));
                throw ex;
            }

            return isSuccess;
        }
        /// <summary>
        /// Lists receipts in the receivable flow with written-off and unverified totals. For each
        /// receipt it also loads its receivable links and rebuilds WaterList from them.
        /// </summary>
        public static List<ReceiptModel> QueryReceiptReceivable(UserSession userSession, ReceiptModel receiptModel)
        {
            List<ReceiptModel> modeList = new List<ReceiptModel>();

            try
            {
                string sqlWhere = " 1=1 ";
                //查看场景需要
                if (receiptModel.StatementId > 0)
                {
                    // A positive StatementId keeps receipts linked to receivables on that
                    // statement. The id is formatted in as a literal, and StatementId is cleared
                    // before GetSearchFormate.
                    sqlWhere += string.Format(@"and a.Id in (select FRECEIPTID from T_AR_RECEIVABLE_R a left join T_AR_STATEMENTRECEIVABLE b 
                                        on a.FRECEIVABLEID=b.FRECEIVABLEID where FSTATEMENTID='{0}')", receiptModel.StatementId);
                    receiptModel.StatementId = null;
                }
                SearchFormateModel searchFormateModel = CommonFunctionHelper.GetSearchFormate(receiptModel);
                // PKField takes priority over QueryField, as in QueryReceipt.
                if (!string.IsNullOrWhiteSpace(searchFormateModel.PKField))
                {
                    sqlWhere += string.Format(" and Id=@Id");
                }
                else if (!string.IsNullOrWhiteSpace(searchFormateModel.QueryField)) sqlWhere += " and " + searchFormateModel.QueryField;
                if (!string.IsNullOrWhiteSpace(receiptModel.Keywords))
                {
                    receiptModel.Keywords = receiptModel.Keywords.Trim();
                    // Keywords is trimmed and wrapped as %value% for LIKE, and
                    // GetKeywordsSearchCondition may extend sqlWhere by ref for this FormNO.
                    receiptModel.Keywords = string.Format("%{0}%", receiptModel.Keywords);
                    //判断是否包含了精确查询
                    string isJQuery = CommonFunctionDALHelper.GetKeywordsSearchCondition(receiptModel.FormNO, ref sqlWhere);

                }
                // 处理时间范围 
                if (!string.IsNullOrWhiteSpace(receiptModel.BegEndDate))
                {
                    string[] BegEndDate = receiptModel.BegEndDate.Split(new string[] { " - " }, StringSplitOptions.None);
                    // Inclusive day range on PaidDate, with both bounds quoted through
                    // EscapeSqlLiteral.
                    sqlWhere += string.Format(" and DATEDIFF(dd,PaidDate,'{0}')<=0 and DATEDIFF(dd,PaidDate,'{1}')>=0 ", EscapeSqlLiteral(BegEndDate[0]), EscapeSqlLiteral(BegEndDate[1]));
                }
                if (userSession != null && userSession.AllCompany != null)
                {
                    sqlWhere += string.Format(" and CompanyId in ({0}) ", userSession.AllCompany);
                }
                CommonFunctionDALHelper.GetDefaultProcessStatus(receiptModel.FormNO, ref sqlWhere);
                // Count mode works as in QueryReceipt: it returns the count SQL text in platform,
                // with the status placeholders replaced by the model's values.
                if (receiptModel.platform == "count")
                {
                    ReceiptModel mx = new ReceiptModel();
                    mx.platform = string.Format(@"select '{1}' as FormNumber, count(1) as CountStatus from V_AR_Receipt a left join T_BD_CUSTOMER b on a.CustomerId=b.FId  where {0} ", sqlWhere, receiptModel.FormNO);
                    mx.platform = mx.platform.Replace("@CancelStatus", receiptModel.CancelStatus);
                    mx.platform = mx.platform.Replace("@AuditStatus", receiptModel.AuditStatus);
                    modeList.Add(mx);
                    return modeList;
                }
                using (SqlConnection oDapper = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // WriteoffAmount sums this receipt's link amounts, and UnverifiedAmount is
                    // Amount minus that sum, with nulls as 0. Example: Amount 1000 with links 300
                    // and 200 gives 500.
                    string sql = string.Format(@"select Id,CustomerId,CustomerNumber,CustomerName,CurrencyId,CurrencyName,SysmBOL--,BankName,BankId
                                                ,Amount,Number,FileName,Remarks,Status,CancelStatus,PaidDate,AuditStatus,CompanyId,CompanyName
                                                ,RechargeMethodId,RechargeMethodName,RechargeMethodNumber,AccountName,AccountId--, SerialNumber, PayType 
                                                ,RechargeCurrencyId,RechargeAmount,ExchangeRate,RechargeCurrencyName,c.WriteoffAmount
                                                ,(isnull(Amount,0)- isnull(c.WriteoffAmount,0)) UnverifiedAmount
                                                from V_AR_Receipt a	 left join T_BD_CUSTOMER b on a.CustomerId=b.FId
                                                left join (select sum(FWRITEOFFAMOUNT) WriteoffAmount,FReceiptId ReceiptId from T_AR_RECEIVABLE_R 
                                                group by fReceiptId) c on c.ReceiptId=a.Id
                                                where  {0}   order by Id desc;", sqlWhere);
                    modeList = oDapper.Query<ReceiptModel>(sql, receiptModel).ToList();
                    // 判断返回的数据集合为非空，查询子项集合
                    if (modeList != null && modeList.Count > 0)
                    {
                        // Each returned receipt costs one more query on the same connection for
                        // its links.
                        foreach (ReceiptModel item in modeList)
                        {
                            // The j subquery sums active write-off records per receivable, and d
                            // and bcc add the statement's number and currency when the receivable
                            // is on a statement.
                            sql = string.Format(@"select a.FRECEIVABLEID as ReceivableId,a.FRECEIPTID as ReceiptId,a.FWRITEOFFAMOUNT as CurrentVerificationAmount 
                                            ,b.FCURRENCYID CurrencyId,f.FNAME CurrencyName,f.FNUMBER CurrencyNumber,f.FSysmBOL SysmBOL 
                                            ,g.FNAME ExpenseTypeName,b.FExpenseTypeId,b.FNUMBER ReceivableNo,d.FNUMBER StatementNumber,d.FId StatementId
                                            ,b.FWriteoffStatus WriteoffStatus,b.FAMOUNT Amount,e.FNUMBER WaybillNumber,sc.FInsideNO InsideNO
                                            ,j.FWRITEOFFAMOUNT WriteoffAmount,bcc.FNUmber StatementCurrencyNumber,d.FCURRENCYID StatementCurrencyId
                                            from T_AR_RECEIVABLE_R a left join T_AR_RECEIVABLE b on b.FID=a.FRECEIVABLEID
                                            left join T_AR_STATEMENTRECEIVABLE c on c.FRECEIVABLEID=a.FRECEIVABLEID 
                                            left join T_AR_STATEMENT d on d.FID=c.FSTATEMENTID left join T_BD_CURRENCY f on b.FCURRENCYID = f.FID
                                            left join T_BD_CURRENCY bcc on d.FCURRENCYID = bcc.FID
                                            left join T_SAL_WAYBILL e on e.FId=b.FWAYBILLId left join T_BD_SUPPORTINFO g on b.FExpenseTypeId=g.FID
                                            left join T_SAL_WAYBILL_STATISTICS h on e.FID=h.FWAYBILLID
                                            left join T_SAL_CONTAINER_W scw on scw.FWAYBILLID=e.FID
								                            left join T_SAL_CONTAINER sc on scw.FCONTAINERID=sc.FID
                                            left join (select FSRCID,sum(isnull(FWRITEOFFAMOUNT,0)) FWRITEOFFAMOUNT from T_AR_WRITEOFFRECORDS 
									                        where  FSRCTYPE='应收单' and FDISABLESTATUS=0 Group by FSRCID ) j on j.FSRCID=b.FId
                                                where  a.FRECEIPTID=@Id;");
                            item.ReceivableWaterList = oDapper.Query<ReceivableWaterListModel>(sql, new { Id = item.Id }).ToList();
                            if (item.ReceivableWaterList != null && item.ReceivableWaterList.Count > 0)
                            {
                                // WaterList mirrors the links in the shape
                                // SaveAndReviewReceiptModel reads: ReceivableId, with Amount taken
                                // from the linked write-off amount.
                                item.WaterList = item.ReceivableWaterList.Select(r => new WaterListModel
                                {
                                    ReceivableId = r.ReceivableId,
                                    ReceiptId = r.ReceiptId,
                                    Amount = r.CurrentVerificationAmount
                                }).ToList();
                            }

                        }
                    }


                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return modeList;
        }

        /// <summary>
        /// Returns a receipt's receivable links with waybill number, expense type, and a comma list
        /// of container inside numbers per waybill built with FOR XML PATH. A blank ReceiptId
        /// throws.
        /// </summary>
        public static List<ReceivableWaterListModel> QueryWaterListbyReceivable(string ReceiptId, string FormNO)
        {
            List<ReceivableWaterListModel> modeList = new List<ReceivableWaterListModel>();
            try
            {
                if (string.IsNullOrWhiteSpace(ReceiptId))
                {
                    throw new Exception("查询收款记录水单信息必须传入收款记录Id");
                }
                using (SqlConnection oDapper = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    string sql = string.Format(@"select arr.FRECEIVABLEID as ReceivableId,FRECEIPTID as ReceiptId,arr.FWRITEOFFAMOUNT as Amount,
                                                e.InsideNO,bs.FNAME ExpenseTypeName,ar.FWAYBILLID WaybillId,sw.FNumber WaybillNumber from T_AR_RECEIVABLE_R arr 
                                                left join  T_AR_RECEIVABLE ar on ar.FID= arr.FRECEIVABLEID
                                                left join T_SAL_WAYBILL sw on sw.FID=ar.FWaybillId
								                                left join  T_BD_SUPPORTINFO bs on bs.FID=ar.FExpenseTypeId
                                                left join (select t3.BillId,max(ContainerId) as ContainerId, STUFF((select ',' + t2.InsideNO from V_SAL_ContrainerEntry t1 
                                                left join V_SAL_Container  t2 on t1.ContainerId=t2.Id where t1.BillId=t3.BillId for xml path('')),1,1,'') as InsideNO
								                                 from  V_SAL_ContrainerEntry t3 group by t3.BillId) e on ar.FWAYBILLID=e.BillId 
								                                 where arr.FRECEIPTID=@Id;");
                    modeList = oDapper.Query<ReceivableWaterListModel>(sql, new { Id = ReceiptId }).ToList();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return modeList;
        }

        /// <summary>
        /// Returns a customer's receivables that still have an amount open. Amount is the remaining
        /// FAmount − FWRITEOFFAMOUNT, and receivables whose write-off status equals the literal in
        /// the condition are excluded. A blank CustomerId throws.
        /// </summary>
        public static List<ReceivableWaterListModel> QueryCustomerReceivableWaterList(string CustomerId, string FormNO)
        {
            List<ReceivableWaterListModel> modeList = new List<ReceivableWaterListModel>();
            try
            {
                if (string.IsNullOrWhiteSpace(CustomerId))
                {
                    throw new Exception("传入客户Id错误！");
                }
                using (SqlConnection oDapper = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    string sql = string.Format(@"select ar.FWaybillId WaybillId, sw.FNUMBER as WaybillNumber
                    ,ar.FCustomerId as CustomerId,t2.FNAME as CustomerName
                    ,t2.FNUMBER as CustomerNumber,e.InsideNO,bs.FNAME  ExpenseTypeName
                    --,t2.FCURRENCYID as CurrencyId,t3.FNAME as CurrencyName,t3.FNUMBER as CurrencyNumber,t3.FSYSMBOL as SysmBOL
                    ,(ar.FAmount-ar.FWRITEOFFAMOUNT) Amount,ar.FWRITEOFFAMOUNT WriteOffAmount,ar.FWriteOffStatus WriteOffStatus
                    from T_AR_RECEIVABLE ar 
                    left join T_BD_CUSTOMER t2 on ar.FCustomerId=t2.FId
                    left join T_SAL_WAYBILL sw on sw.FID=ar.FWaybillId
                    left join  T_BD_SUPPORTINFO bs on bs.FID=ar.FExpenseTypeId
                    --left join T_BD_CURRENCY t3 on t2.FCURRENCYID=t3.FID
                    left join (select t3.BillId,max(ContainerId) as ContainerId, STUFF((select ',' + t2.InsideNO from V_SAL_ContrainerEntry t1 
                    left join V_SAL_Container  t2 on t1.ContainerId=t2.Id where t1.BillId=t3.BillId for xml path('')),1,1,'') as InsideNO
                    from  V_SAL_ContrainerEntry t3 group by t3.BillId ) e on ar.FWaybillId=e.BillId
                    where ar.FWriteOffStatus<>'完全' and isnull(ar.FAmount,0)>0 and (ar.FAMOUNT-ar.FWRITEOFFAMOUNT)>0 
                    and ar.FCustomerId=@CustomerId; ");
                    modeList = oDapper.Query<ReceivableWaterListModel>(sql, new { CustomerId = CustomerId }).ToList();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return modeList;
        }
        #endregion
    }
}
