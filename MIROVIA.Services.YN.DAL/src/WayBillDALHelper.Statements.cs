/*
 * Creates, changes, reads, withdraws and exports customer reconciliation statements in SQL Server
 * through Dapper, and each public method opens its own connection from ConfigHelper. Generating a
 * statement checks the selected receivables, numbers one statement per customer entry, and links
 * receivables and bank accounts through T_AR_STATEMENTRECEIVABLE and T_AR_STATEMENT_BANK.
 * Verifying moves statements between the to-be-verified and verified states, and withdrawing
 * deletes a statement together with its links. Querying and exporting read the same link tables
 * back. Writes run in one transaction that is committed at the end, and every catch rethrows, so
 * the caller sees failures as exceptions rather than a false result.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Linq.Expressions;
using System.Web;
using Dapper;
using MIROVIA.Services.YN.Model;
using MIROVIA.Services.YN.Library;

namespace MIROVIA.Services.YN.DAL
{
    /// <summary>
    /// 对账单
    /// </summary>
    public partial class WayBillDALHelper
    {
        /// <summary>
        /// 对账管理-生成对账单
        /// </summary>
        /// <param name="batchReceivable"></param>
        /// <param name="userSession"></param>
        /// <returns></returns>
        public static bool GenerateStatementInfo(BatchReceivable batchReceivable, UserSession userSession)
        {
            // The catch below rethrows, so this method either returns true or throws; it never
            // returns false, even when there is no customer entry to write.
            bool flag = false;
            try
            {
                // All three inputs are comma-separated strings; blank ones are refused before any
                // database work, while malformed ids surface later as conversion or SQL errors.
                if (string.IsNullOrWhiteSpace(batchReceivable.ReceivableIds))
                {
                    throw new Exception(string.Format("请选择应收单"));
                }
                if (string.IsNullOrWhiteSpace(batchReceivable.AccountPeriod))
                {
                    throw new Exception(string.Format("请选择对账单的账期"));
                }
                if (string.IsNullOrWhiteSpace(batchReceivable.BankAccount))
                {
                    throw new Exception(string.Format("请选择对账单的银行账户"));
                }
                // Ids stay strings here; Dapper expands each list into an IN (...) parameter list,
                // and the same string list is used below for Contains checks against receivable
                // ids.
                List<string> lstReceivableIds = batchReceivable.ReceivableIds.Split(',').ToList();
                List<string> lstBankIds = batchReceivable.BankAccount.Split(',').ToList();
                IDbTransaction dbTransaction = null;
                logger.Info(DateTime.Now.ToString() + " 生成对账单,参数：" + StringUtils.JsonToString(batchReceivable));
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    string sql = "";
                    if (conn.State == System.Data.ConnectionState.Closed)
                        conn.Open();
                    // A receivable counts as already on a statement when a link row exists with a
                    // positive receivable id; any hit aborts the whole request and lists those
                    // receivable numbers.
                    sql = @"select a.FNumber Number  from  T_AR_RECEIVABLE a left join T_AR_STATEMENTRECEIVABLE b on a.FId=b.FRECEIVABLEID 
                                          where a.FID in @ReceivableIds and isnull(b.FRECEIVABLEID,0)>0 ";
                    var listStatement = conn.Query<string>(sql, new { ReceivableIds = lstReceivableIds }, null, true).ToList();
                    if (listStatement !=null && listStatement.Count >0)
                    {
                        throw new Exception(string.Format("应收单{0}已生成对账单", string.Join(",", listStatement.ToArray())));
                    }
                    // Returns every receivable that shares a waybill with any selected receivable,
                    // because the subquery b is matched on the waybill and then filtered to the
                    // selected ids. Receivables without a waybill drop out, since sw.FID is null
                    // for them.
                    sql = @"select ar.FID ReceivableId, sc.FInsideNO InsideNO,sc.FLOADINGDATE LoadingDate,sw.FINVOICENO InvoiceNo,sw.FNUMBER Number
                    ,bct.FId CustomerId,bct.FNUMBER CustomerNumber,ar.FWAYBILLID
                    from  T_AR_RECEIVABLE ar left join T_SAL_WAYBILL sw on sw.FID=ar.FWAYBILLID
                    left join T_BD_CUSTOMER bct on ar.FCUSTOMERID=bct.FID left join T_SAL_CONTAINER sc on ar.FCONTAINERID=sc.FID
					left join  (  
                    SELECT DISTINCT CONVERT(VARCHAR(10), FCONTAINERID) + '-' + CONVERT(VARCHAR(10), FCUSTOMERID) as combined,FWAYBILLID,FID
                    FROM T_AR_RECEIVABLE  
                      ) b on sw.FID=b.FWAYBILLID where b.FID in @ReceivableIds ";
                    var listWaybillReceivable = conn.Query<WaybillReceivableModel>(sql, new { ReceivableIds = lstReceivableIds }, null, true).ToList();
                    if (listWaybillReceivable != null && listWaybillReceivable.Count > 0)
                    {
                        // Enforces that a waybill is billed completely: if waybill W has
                        // receivables 10, 11 and 12 and only "10,11" were selected, row 12 fails
                        // the Contains check and the error names its batch inside number, customer
                        // number and waybill number.
                        var waybillReceivable = listWaybillReceivable.Where(w => !lstReceivableIds.Contains(w.ReceivableId.GetValueOrDefault().ToString())).FirstOrDefault();
                        if (waybillReceivable != null)
                            throw new Exception(string.Format("批次{0}里主唛为{1}的收货单{2}还有应收未勾选"
                            , waybillReceivable.InsideNO, waybillReceivable.CustomerNumber, waybillReceivable.Number));
                    }
                    // The statement rows are written in one transaction. If a later insert
                    // fails, the uncommitted transaction is rolled back when the connection is
                    // disposed, so no statement from this loop stays in the database.
                    if (batchReceivable.CustomerStatementInfo != null && batchReceivable.CustomerStatementInfo.Count > 0)
                    {
                        // The checks above read outside the transaction; only the statement
                        // inserts and their link inserts are enlisted, so every query in the loop
                        // must pass dbTransaction.
                        dbTransaction = conn.BeginTransaction();
                        
                        foreach (var item in batchReceivable.CustomerStatementInfo)
                        {
                            if (string.IsNullOrWhiteSpace(item.CustomerNumber) || item.CustomerId <= 0)
                            {
                                throw new Exception(string.Format("应收单必须有客户才可以生成账单", string.Join(",", listStatement.ToArray())));
                            }
                            // The earliest loading date is taken across all fetched waybill rows,
                            // not only this customer's, and it is compared as a string. On an
                            // empty list Min returns null, so the current time is used. A
                            // non-blank value must parse in the current culture, or DateTime.Parse
                            // throws.
                            string minDate = listWaybillReceivable.Select(s => s.LoadingDate).Min();
                            DateTime receivableDate = DateTime.Now;
                            if (!string.IsNullOrWhiteSpace(minDate))
                            {
                                receivableDate = DateTime.Parse(minDate);
                            }
                            // The base number is "MS-", the customer number, and the month
                            // abbreviation plus four-digit year in en-GB, all upper-cased; for
                            // customer C1 it reads MS-C1-<MON><YYYY>.
                            string number = "MS-" + item.CustomerNumber + "-" + receivableDate.ToString("MMMyyyy", System.Globalization.CultureInfo.CreateSpecificCulture("en-GB"));
                            number = number.ToUpper();
                            // Finds the highest existing number that starts with the base. Because
                            // the date part follows a dash, a customer C12 does not match C1's
                            // prefix.
                            sql = "select Max(FNUMBER) from T_AR_STATEMENT where FNUMBER like @Number + '%'";
                            string maxNumber = conn.QueryFirstOrDefault<string>(sql, new { Number = number }, dbTransaction);
                            if (!string.IsNullOrWhiteSpace(maxNumber))
                            {
                                // Suffix rule: if only the bare base exists, the next number is
                                // base + "-A"; otherwise the last dash-separated segment, taken as
                                // one character, is advanced by one, so MS-C1-X-A becomes
                                // MS-C1-X-B.
                                if (maxNumber == number)
                                {
                                    number = maxNumber + "-A";
                                }
                                else
                                {
                                    // Convert.ToChar needs the last segment to be exactly one
                                    // character, or it throws and the request fails. The rebuild
                                    // drops the last two characters (dash and letter) and appends
                                    // the next letter.
                                    string[] numbers = maxNumber.Split('-');
                                    if (numbers.Length > 1)
                                    {
                                        // The character arithmetic is on UTF-16 code units, so 'A'
                                        // (65) plus one gives 'B' (66).
                                        char NNumber = Convert.ToChar(Convert.ToChar(numbers[numbers.Length - 1]) + 1); 
                                        number = maxNumber.Substring(0,maxNumber.Length-2)+"-"+ NNumber.ToString();
                                    }
                                    
                                }

                            }
                            // The insert and SELECT SCOPE_IDENTITY() run as one batch, so the new
                            // identity of this statement is read back in the same call. It is
                            // stored as a to-be-verified statement.
                            sql = @"insert T_AR_STATEMENT (FACCOUNTPERIOD,FCREATERID,FAMOUNT,FCUSTOMERID,FCURRENCYID,FSTATUS,FNumber) 
                                            values (@AccountPeriod,@CreaterId,@Amount,@CustomerId,@CurrencyId,@Status,@Number);SELECT SCOPE_IDENTITY();";
                            // QueryFirstOrDefault<int> yields 0 if no value comes back, and the
                            // guard below then skips the receivable links.
                            int statementId = conn.QueryFirstOrDefault<int>(sql, new
                            {
                                AccountPeriod = batchReceivable.AccountPeriod,
                                CreaterId = userSession.UserId,
                                Amount = item.Amount,
                                CustomerId = item.CustomerId,
                                CurrencyId = item.CurrencyId,
                                Status = WriteOffStatus.ToBeVerified,
                                Number = number
                            }, dbTransaction);
                            // These are the ids for this customer entry, not the top-level list
                            // checked earlier; each must parse with Convert.ToInt32, or a
                            // FormatException aborts the transaction.
                            List<string> lstReceivable = item.ReceivableIds.Split(',').ToList();
                            if (lstReceivable != null && lstReceivable.Count > 0 && statementId > 0)
                            {
                                sql = string.Format(@"insert T_AR_STATEMENTRECEIVABLE(FSTATEMENTID,FRECEIVABLEID) values ");
                                foreach (string receivableId in lstReceivable)
                                {
                                    // Negative ids are left out of the VALUES list. Ids go into
                                    // the SQL text as formatted integers, so only values that
                                    // parse as Int32 reach it.
                                    if (receivableId != null && Convert.ToInt32(receivableId) >= 0)
                                    {
                                        sql += string.Format("({0},{1}),", statementId, Convert.ToInt32(receivableId));
                                    }
                                }
                                // Removes the trailing comma after the last
                                // "(statement,receivable)" tuple, so for ids 5,6 and statement 9
                                // the text ends "values (9,5),(9,6)".
                                sql = sql.Substring(0, sql.Length - 1);
                                int count = conn.Execute(sql, null, dbTransaction);
                            }
                            // The same bank accounts chosen for the batch are linked to every
                            // customer statement created in this loop, built with the same
                            // tuple-and-trim pattern.
                            if (lstBankIds != null && lstBankIds.Count > 0)
                            {
                                sql = string.Format(@"insert T_AR_STATEMENT_BANK(FSTATEMENTID,FACCOUNTID) values ");
                                foreach (string bankId in lstBankIds)
                                {
                                    if (bankId != null && Convert.ToInt32(bankId) >= 0)
                                    {
                                        sql += string.Format("({0},{1}),", statementId, Convert.ToInt32(bankId));
                                    }
                                }
                                sql = sql.Substring(0, sql.Length - 1);
                                int count = conn.Execute(sql, null, dbTransaction);
                            }
                        }
                        // The commit happens only after every customer entry has been written, so
                        // the whole batch lands together or not at all.
                        dbTransaction.Commit();
                    }
                    flag = true;
                }
            }

            catch (Exception exc)
            {
                throw exc;
            }
            return flag;
        }

        /// <summary>
        /// 对账管理-确认/退回待确认
        /// </summary>
        /// <param name="waybillReceivable"></param>
        /// <param name="userSession"></param>
        /// <returns></returns>
        public static bool VerifyStatement(WaybillReceivableModel waybillReceivable, UserSession userSession)
        {
            // The result is true only when the update touched at least one row; validation
            // failures are thrown instead of returned.
            bool flag = false;
            try
            {
                if (waybillReceivable == null)
                {
                    throw new Exception("请传入需要处理的数据");
                }
                if (string.IsNullOrWhiteSpace(waybillReceivable.StatementIds))
                {
                    throw new Exception("请传入需要处理的对账单Id");
                }
                string des = "";
                // Only Verified and ToBeVerified set des. Any other non-blank status leaves des
                // empty, skips the state check below and is still written to the selected
                // statements.
                if (string.IsNullOrWhiteSpace(waybillReceivable.Status))
                {
                    throw new Exception("请传入需要做的操作");
                }
                else if (waybillReceivable.Status == WriteOffStatus.Verified)
                {
                    des = "确认";
                }
                else if (waybillReceivable.Status == WriteOffStatus.ToBeVerified)
                {
                    des = "退回待确认";
                }
                IDbTransaction dbTransaction = null;
                // The log line is written before any database access, so it also records requests
                // that later fail.
                logger.Info(DateTime.Now.ToString() + string.Format(" 对账单{0}", des)+ "参数：" + StringUtils.JsonToString(waybillReceivable));
                List<string> lstStatementIds = waybillReceivable.StatementIds.Split(',').ToList();
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    string sql = "";
                    if (conn.State == System.Data.ConnectionState.Closed)
                        conn.Open();
                    // The transaction starts before the status read, so the check and the update
                    // use the same connection and transaction.
                    dbTransaction = conn.BeginTransaction();
                    // Collects the distinct statuses of the selected statements that have at least
                    // one linked receivable; statements without receivables are absent from this
                    // list but are still updated below.
                    sql = @"select distinct a.FSTATUS Status  from  T_AR_STATEMENT a left join T_AR_STATEMENTRECEIVABLE b on a.FId=b.FSTATEMENTID
                                          where a.FID in @StatementIds and isnull(b.FRECEIVABLEID,0)>0 ";
                    var listStatement = conn.Query<string>(sql, new { StatementIds = lstStatementIds }, dbTransaction, true).ToList();
                    // Confirming requires exactly one distinct status, and it must be
                    // to-be-verified. Mixed statuses (count 2) or an empty list (Contains is
                    // false) are refused.
                    if (des == "确认")
                    {
                        if (listStatement != null && (listStatement.Count > 1 || !listStatement.Contains(WriteOffStatus.ToBeVerified)))
                        {
                            throw new Exception("待确认的对账单才能确认账单");
                        }
                    }
                    else if (des == "退回待确认")
                    {
                        // Returning to to-be-verified mirrors the rule: every linked statement
                        // must already be verified. ToList never yields null, so in practice the
                        // count and Contains tests decide.
                        if (listStatement == null || (listStatement != null && (listStatement.Count > 1 || !listStatement.Contains(WriteOffStatus.Verified))))
                        {
                            throw new Exception("已确认的对账单才能退回待确认");
                        }
                    }
                    // The new status is written as given, together with the modifying user and the
                    // server time, for every requested id at once.
                    sql = @"Update T_AR_STATEMENT set FSTATUS=@Verified,FMODIFIERID=@UserId,FMODIFYDATE=getDate() where FID in @StatementIds";
                    int resultCount = conn.Execute(sql, new
                    {
                        Verified = waybillReceivable.Status,
                        UserId=userSession.UserId,
                        StatementIds = lstStatementIds
                    }, dbTransaction);
                    dbTransaction.Commit();
                    // Execute reports affected rows, so ids that match no statement do not make
                    // the method fail; it fails only if none matched.
                    flag = resultCount > 0 ? true : false;
                }
                //添加操作日志
                CommonDALHelper.WriteOperateLog(new OperationLogModel()
                {
                    UserId = userSession.UserId,
                    BillId = userSession.UserId,
                    TableName = "T_AR_STATEMENT",
                    OperateDate = DateTime.Now.ToString(),
                    OperateType = "对账单"+des,
                    Contents = string.Format("对账单{0}"+ des, waybillReceivable.StatementNumber),
                    JsonData = flag ? "成功" : "失败",
                    Remarks = ""
                });
            }

            catch (Exception exc)
            {
                throw exc;
            }
            return flag;
        }

        /// <summary>
        /// 对账管理 - 根据Id获取对账单
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="Id"></param>
        public static WaybillReceivableDetails QueryWayBillStatementById(UserSession userSession, string Id)
        {
            // The Id check sits outside the try, but the catch would only rethrow it anyway.
            WaybillReceivableDetails dt = new WaybillReceivableDetails();
            if (string.IsNullOrWhiteSpace(Id))
            {
                throw new Exception("请传入对账单Id");
            }
            try
            {
                // The connection is never opened here; Dapper opens a closed connection for each
                // call and closes it afterwards.
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    string sql = "";
 
                    // The unverified amount treats a null amount or write-off as 0, so an amount
                    // of 100 with no write-off gives 100. EnglishDate formats the account period
                    // as day, month abbreviation and year in en-US.
                    sql = @"select t1.FID StatementId,t1.FAccountPeriod AccountPeriod,t1.FCUSTOMERID CustomerId,t4.FNUMBER as CustomerNumber
                                              ,t4.FNAME as CustomerName,t1.FAMOUNT Amount,CONVERT(nvarchar,t1.FCREATEDATE,23) as StorageDate,t1.FStatus Status
                                            ,t1.FCURRENCYID CurrencyId,t5.FNAME CurrencyName,t5.FNUMBER CurrencyNumber,t5.FSysmBOL SysmBOL
                                            ,t1.FNUMBER StatementNumber,t1.FWriteoffAmount WriteoffAmount,isnull(t1.FAMOUNT,0)-isnull(t1.FWriteoffAmount,0) UnverifiedAmount
                                            ,FORMAT(CAST(t1.FAccountPeriod AS DATE),'ddMMMyyyy','en-Us') AS EnglishDate,bsa.FCODE CustomerAccountPeriod
                                            from T_AR_STATEMENT t1  left join T_BD_CUSTOMER t4 on t1.FCUSTOMERID=t4.FID
                                            left join T_BD_CURRENCY t5 on t1.FCURRENCYID = t5.FID
                                            left join T_BD_SUPPORTINFO bsa on t4.FAccountPeriodId=bsa.FID
                                        
                                        where  t1.FId=@Id
                                        order by t1.FCREATEDATE;";
                    // When no statement has this id, QueryFirstOrDefault returns null and the
                    // method returns null rather than the empty object built above.
                    dt = conn.QueryFirstOrDefault<WaybillReceivableDetails>(sql, new { Id = Id });
                    if (dt != null)
                    {
                        // The container is the receivable's own one when set, otherwise the
                        // highest container id linked to its waybill. The statement id is
                        // formatted straight into the SQL, and it comes from the row just read.
                        dt.ReceivableList = new List<ReceivableInfoModel>();
                        // Charges are ordered by expense type. A waybill that is linked to several
                        // containers shows one of them, without repeating its charge rows.
                        sql = string.Format(@"select t1.FNUMBER Number,t1.FID Id,t1.FWriteoffStatus WriteoffStatus,t1.FAMOUNT Amount,t1.FUnitPrice UnitPrice
                            ,t1.FAUDITSTATUS AuditStatus,t1.FREMARKS Remarks,t1.FCURRENCYID CurrencyId,t1.FCHARGEQUANTITY ChargeQuantity
                            ,t2.FNAME CurrencyName,t2.FNUMBER CurrencyNumber,t2.FSysmBOL SysmBOL,t1.FWriteoffAmount WriteoffAmount
                            ,t1.FExpenseTypeId ExpenseTypeId,t3.FNAME ExpenseTypeName,t10.FNUMBER StatementNumber,t8.FINVOICENO InvoiceNo
                            ,t4.FCURRENCYID CustomerCurrencyId,t5.FNAME CustomerCurrencyName,t5.FNUMBER CustomerCurrencyNumber,t5.FSysmBOL CustomerSysmBOL 
                            ,t1.FCHARGEUNIT ChargeUnit,t6.FName ChargeUnitName,CONVERT(nvarchar,t8.FStorageDate,23) StorageDate
                            ,t1.FExchangeRate ExchangeRate,t1.FBaseCurrencyAmount BaseCurrencyAmount
                            ,CONVERT(nvarchar,t1.FCreateDate,23) as CreateDate,CONVERT(nvarchar,t8.FDeliveryDate,23) DeliveryDate
                            ,t8.FSTATUS WayBillStatus,t8.FNUMBER WayBillNumber,sc.FInsideNO InsideNO--,t11.ReceiptIds
                            ,t8.FMARKS Marks,arv.FGoodsName GoodsName,arv.FGOODSENNAME GoodsEnName,arv.FQTY QTY,arv.FAMOUNT GoodsAmount
							,arv.FVOLUME Volume,arv.FWEIGHT Weight,arv.FIDNGOODSNATUREID IDNGoodsNatureId,bsi.FNAME IDNGoodsNatureName
							,bsi.FNUMBER IDNGoodsNatureNumber,bss.FNAME ShippingChannelName,bss.FNUMBER ShippingChannelNumbe,t8.FSHIPPINGCHANNELID ShippingChannelId
                            from T_AR_RECEIVABLE t1 left join T_BD_CURRENCY t2 on t1.FCURRENCYID = t2.FID
                            left join T_BD_SUPPORTINFO t3 on t1.FExpenseTypeId=t3.FID
                            left join T_BD_CUSTOMER t4 on t1.FCUSTOMERID=t4.FID 
                            left join T_BD_CURRENCY t5 on t4.FCURRENCYID = t5.FID
                            left join T_BD_SUPPORTINFO t6 on t1.FCHARGEUNIT=t6.FID
                            left join T_AR_STATEMENTRECEIVABLE t7 on t7.FRECEIVABLEID=t1.FId
                            left join T_AR_STATEMENT t10 on t10.FId=t7.FSTATEMENTID
                            left join T_SAL_WAYBILL t8 on t8.FId=t1.FWAYBILLID
                            left join (select FWAYBILLID,max(FCONTAINERID) FCONTAINERID from T_SAL_CONTAINER_W group by FWAYBILLID) scw on scw.FWAYBILLID=t8.FID
							left join T_SAL_CONTAINER sc on sc.FId=isnull(t1.FCONTAINERID,scw.FCONTAINERID)
                            --left join T_SAL_WAYBILL_STATISTICS t9 on t8.FID=t9.FWAYBILLID
                            left join T_AR_RECEIVABLE_VOLUME arv on t1.FVOLUMEID=arv.FID
							left join T_BD_SUPPORTINFO bss on bss.FID=t8.FSHIPPINGCHANNELID
							left join T_BD_SUPPORTINFO bsi on bsi.FID=arv.FIDNGOODSNATUREID
                          
							--left join (select FRECEIVABLEID, STUFF((select ','+CONVERT(varchar,FID) from dbo.T_AR_RECEIVABLE_R b where a.FRECEIVABLEID = b.FRECEIVABLEID  for xml path('')),1,1,'') as ReceiptIds
				            --from  T_AR_RECEIVABLE_R a group by a.FRECEIVABLEID) t11 on t1.Fid=t11.FRECEIVABLEID 
                                                where t7.FStatementId={0} order by t1.FExpenseTypeId "
                                                , dt.StatementId);
                        // The positional null is the transaction argument and true turns on
                        // buffering, so rows are loaded into memory before the connection closes.
                        dt.ReceivableList = conn.Query<ReceivableInfoModel>(sql, param: null, null, true).ToList();
                        dt.BankAccountList = new List<BankAccountModel>();
                        // The left join is narrowed by the WHERE on asb, so only bank accounts
                        // linked to this statement are returned.
                        sql = string.Format(@"select Id,BankName,CreateDate,BankDescribe,BankImage,Seq,CustomerShow
                                                   ,CurrencyName,CurrencyId,Balance from V_BD_BankAccount a
                                                   left join T_AR_STATEMENT_BANK asb on asb.FACCOUNTID=a.Id where asb.FStatementId={0} ", dt.StatementId);
                        dt.BankAccountList = conn.Query<BankAccountModel>(sql, param: null, null, true).ToList();
                    }
                    
                }
                
            }

            catch (Exception e)
            {
                throw e;
            }

            return dt;

        }

        /// <summary>
        /// 对账管理 - 撤回对账单
        /// </summary>
        /// <param name="waybillReceivableDetails"></param>
        /// <param name="userSession"></param>
        public static bool WithdrawStatement(WaybillReceivableDetails waybillReceivableDetails, UserSession userSession)
        {
            // The result is true when the batched delete removed any row; precondition failures
            // are thrown.
            bool flag = false;
            try
            {
                IDbTransaction dbTransaction = null;
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    string sql = "";
                    if (conn.State == System.Data.ConnectionState.Closed)
                        conn.Open();
                    dbTransaction = conn.BeginTransaction();
                    // Reads the status and write-off of the statement, keeping only rows that have
                    // a linked receivable and whose receipt, if any, is not cancelled (a null
                    // cancel status counts as 0).
                    sql = @"select a.FSTATUS Status,isnull(a.FWRITEOFFAMOUNT,0) WriteoffAmount from  T_AR_STATEMENT a left join T_AR_STATEMENTRECEIVABLE b on a.FId=b.FSTATEMENTID
                                           left join T_AR_RECEIVABLE_R c on c.FRECEIVABLEID=b.FRECEIVABLEID
										  left join T_AR_Receipt d on d.FID=c.FRECEIPTID
                                          where a.FID = @Id and isnull(b.FRECEIVABLEID,0)>0 and isnull(d.FCANCELSTATUS,0)=0 ";
                    // The join can repeat the statement once per receivable and receipt, but the
                    // status and write-off come from the statement itself, so the first row is
                    // enough.
                    var statement = conn.Query<WaybillReceivableDetails>(sql, new { Id = waybillReceivableDetails.StatementId }, dbTransaction, true).FirstOrDefault();
                    // A statement with no linked receivables returns no row, so it skips both
                    // checks and is deleted directly.
                    if (statement!=null)
                    {
                        var status = statement.Status;
                        var writeoffAmount = statement.WriteoffAmount;
                        // Any write-off above zero blocks withdrawal, whatever the status.
                        if (writeoffAmount > 0)
                        {
                            throw new Exception("对账单已核销了部分金额不可以撤回");
                        }
                        // The WaterBill, Complete and Portion statuses all block withdrawal;
                        // to-be-verified and verified statements can be withdrawn.
                        if (!string.IsNullOrWhiteSpace(status) && (status == WriteOffStatus.WaterBill || status == WriteOffStatus.Complete || status == WriteOffStatus.Portion))
                        {
                            throw new Exception("未关联收款单的对账单才可以");
                        }
                    }
                    // The statement row, its receivable links and its bank links are removed in
                    // one batch inside the transaction; freed receivables can then be put on a new
                    // statement.
                    sql = string.Format(@"delete T_AR_STATEMENT where FID=@Id;delete T_AR_STATEMENTRECEIVABLE where FSTATEMENTID=@Id;
                            delete T_AR_STATEMENT_BANK where FSTATEMENTID=@Id;");
                    int resultCount = conn.Execute(sql, new
                    {
                        Id = waybillReceivableDetails.StatementId
                    }, dbTransaction);
                    dbTransaction.Commit();
                    // The affected count is the total over all three deletes in the batch, so link
                    // rows alone would also make this true.
                    flag = resultCount > 0 ? true : false;
                }
                //添加操作日志
                CommonDALHelper.WriteOperateLog(new OperationLogModel()
                {
                    UserId = userSession.UserId,
                    BillId = waybillReceivableDetails.StatementId,
                    TableName = "T_AR_STATEMENT",
                    OperateDate = DateTime.Now.ToString(),
                    OperateType = "撤回对账单",
                    Contents = string.Format("撤回对账单{0}", waybillReceivableDetails.StatementNumber),
                    JsonData = flag ? "成功" : "失败",
                    Remarks = ""
                });
            }

            catch (Exception e)
            {
                throw e;
            }

            return flag;
        }

        /// <summary>
        /// 导出往来对账单：对账单（StatementId，或对账单号 StatementNumber）的应收明细和对账单所选的银行账户，
        /// 写入对账单模板并另存PDF，返回导出目录下的文件名
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="waybillReceivableModel"></param>
        /// <returns></returns>
        public static string ExportAccountStatement_ZY(UserSession userSession, WaybillReceivableModel waybillReceivableModel)
        {
            string fileName = "";
            try
            {
                // Either a positive StatementId or a non-blank StatementNumber is enough. A null
                // or non-positive id with a blank number is refused.
                if (waybillReceivableModel == null || ((waybillReceivableModel.StatementId == null || waybillReceivableModel.StatementId <= 0) && string.IsNullOrWhiteSpace(waybillReceivableModel.StatementNumber)))
                {
                    throw new Exception("请选择需要导出的对账单");
                }
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // A null StatementId compares false with > 0, so lookup by number is used
                    // whenever the id is missing or not positive.
                    string sql = waybillReceivableModel.StatementId > 0
                        ? "select top 1 FID from T_AR_STATEMENT where FID=@StatementId"
                        : "select top 1 FID from T_AR_STATEMENT where FNUMBER=@StatementNumber";
                    // Both parameters are always sent, but only the one named in the chosen SQL is
                    // used; top 1 picks a single row if several statements share a number.
                    long? statementId = conn.QueryFirstOrDefault<long?>(sql, new { StatementId = waybillReceivableModel.StatementId, StatementNumber = waybillReceivableModel.StatementNumber });
                    if (statementId == null || statementId <= 0)
                    {
                        throw new Exception("对账单未找到");
                    }
                    // One row per receivable on the statement. Freight rows carry their volume
                    // line (goods, pieces, volume, weight); other charges only the charge itself.
                    sql = @"select sc.FID ContainerId,bc.FID CustomerId,bc.FNAME CustomerName,ast.FNUMBER StatementNumber,ar.FNUMBER Number_r,ar.FWAYBILLID WayBillId
                            ,arv.FPACKAGINGID PackagingId_r,ar.FUNITPRICE UnitPrice,ar.FCHARGEQUANTITY ChargeQuantity,t20.FNAME ExpenseTypeName
                            ,ar.FEXCHANGERATE ExchangeRate,ar.FBASECURRENCYAMOUNT BaseCurrencyAmount,FORMAT(ar.FAUDITDATE,'ddMMMyyyy','en-Us') AuditDate
                            ,sw.FNUMBER Number_w,sw.FMARKS Marks,ar.FAMOUNT Freight,ar.FREMARKS Remarks
                            ,Convert(nvarchar,ast.FCREATEDATE,20) CreateDate,isnull(bsa.FCODE,'0') AccountPeriod,Convert(nvarchar,ast.FACCOUNTPERIOD,23) AccountPeriodDate
                            ,sw.FINVOICENO InvoiceNo,FORMAT(ast.FCREATEDATE,'ddMMMyyyy','en-Us') EnglishDate,bc.FCOMPANY CompanyId,bc.FPAYMENTMETHOD PaymentMethod
                            ,bc.FStarLabel StarLabel,bp.CompanyName,bp.CompanyEnName,bp.CompanyLogo
                            ,Convert(nvarchar,isnull(sw.FDELIVERYDATE,isnull(sw.FSTORAGEDATE,ast.FCREATEDATE)),23) DeliveryDate
                            ,arv.FQTY PackagingIdCount,arv.FAMOUNT Amount,arv.FGOODSNAME GoodsNames,arv.FGOODSENNAME GoodsEnNames,t7.FNUMBER IdnGoodsNatureName
                            ,arv.FVOLUME TotalVolume,arv.FWEIGHT TotalWeight,sc.FINSIDENO InsideNo,t6.FNAME ShippingChannelName
                            ,ar.FCURRENCYID CurrencyId,bcr.FNUMBER CurrencyNumber,bc.FCURRENCYID CustomerCurrencyId,bcc.FNUMBER CustomerCurrencyNumber
                        from T_AR_STATEMENT ast
                        inner join T_AR_STATEMENTRECEIVABLE astr on astr.FSTATEMENTID=ast.FID
                        inner join T_AR_RECEIVABLE ar on ar.FID=astr.FRECEIVABLEID
                        left join T_SAL_WAYBILL sw on sw.FID=ar.FWAYBILLID
                        left join T_AR_RECEIVABLE_VOLUME arv on arv.FID=ar.FVOLUMEID
                        left join (select FWAYBILLID,max(FCONTAINERID) FCONTAINERID from T_SAL_CONTAINER_W group by FWAYBILLID) scw on scw.FWAYBILLID=sw.FID
                        left join T_SAL_CONTAINER sc on sc.FID=isnull(ar.FCONTAINERID,scw.FCONTAINERID)
                        left join T_BD_SUPPORTINFO t6 on sw.FSHIPPINGCHANNELID=t6.FID
                        left join T_BD_SUPPORTINFO t7 on arv.FIDNGOODSNATUREID=t7.FID
                        left join T_BD_SUPPORTINFO t20 on t20.FID=ar.FExpenseTypeId
                        left join T_BD_CUSTOMER bc on bc.FID=ast.FCUSTOMERID
                        left join T_BD_SUPPORTINFO bsa on bc.FAccountPeriodId=bsa.FID
                        left join V_BD_PeersInfo bp on bc.FCOMPANY=bp.CompanyId
                        left join T_BD_CURRENCY bcr on ar.FCURRENCYID=bcr.FID
                        left join T_BD_CURRENCY bcc on bc.FCURRENCYID=bcc.FID
                        where ast.FID=@StatementId
                        order by sc.FINSIDENO,sw.FNUMBER,ar.FExpenseTypeId";
                    // An empty item list is refused, because later steps read the statement number
                    // from the first row.
                    ExportStatementModel exportStatement = new ExportStatementModel();
                    exportStatement.statementItemItemModel = conn.Query<ExportStatementItemModel>(sql, new { StatementId = statementId }).ToList();
                    if (exportStatement.statementItemItemModel.Count < 1)
                    {
                        throw new Exception("对账单没有应收明细");
                    }
                    // Unlike the by-id query, this uses an inner join and sorts by Seq then Id, so
                    // banks appear in a fixed order.
                    sql = @"select Id,BankName,CreateDate,BankDescribe,BankImage,Seq,CustomerShow,CurrencyName,CurrencyId,Balance from V_BD_BankAccount a
                            inner join T_AR_STATEMENT_BANK asb on asb.FACCOUNTID=a.Id where asb.FSTATEMENTID=@StatementId order by a.Seq,a.Id";
                    List<BankAccountModel> bankAccounts = conn.Query<BankAccountModel>(sql, new { StatementId = statementId }).ToList();

                    string exportFilePath = ConfigHelper.GetConfigValue(ConfigKey.ExportFilePath);
                    // The export folder and the template are both resolved under the same
                    // configured root, joined with backslashes.
                    string exportFolder = string.Format(@"{0}\{1}", exportFilePath, ExportFilePath.ExportPath);
                    string templateFilePath = string.Format(@"{0}\{1}", exportFilePath, ExportFilePath.AccountStatementTemplate_ZY);
                    FileHelper.DeleteSpecialDirectoryData(exportFolder, 5);
                    // The file is named after the statement number with special characters
                    // removed, or after the numeric id when that number is null; an export of the
                    // same statement replaces the same name.
                    fileName = string.Format("{0}.xlsx", ExcelHeper.RemoveSpecialCharacter(exportStatement.statementItemItemModel[0].StatementNumber ?? statementId.ToString()));
                    // Only the bare file name is returned, so the caller must know the export
                    // folder to find the file.
                    ExcelHeper.ExportAccountStatement_ZY(userSession, templateFilePath, string.Format(@"{0}\{1}", exportFolder, fileName), exportStatement, bankAccounts);
                    logger.Info(DateTime.Now.ToString() + " 导出对账单" + fileName + "，参数：" + StringUtils.JsonToString(waybillReceivableModel));
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return fileName;
        }

    }
}
