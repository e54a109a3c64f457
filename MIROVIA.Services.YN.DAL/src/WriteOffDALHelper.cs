/*
 * Posts customer payments against waybill fees and keeps the customer balance and the bank-account
 * statement in step. AuditReceipt, CheckAndWriteOffWayBillExpenses and WaybillUsedCoupon each open
 * their own connection and transaction. AddReceiptAccountStatement runs inside the caller's
 * transaction instead. Both fee-paying paths send every payment through WriteOffWayBill, which
 * inserts a write-off record and raises the fee's written-off amount. QueryBalance derives the
 * customer balance as audited receipts minus live write-off records, so each record
 * WriteOffWayBill inserts lowers it. WaybillUsedCoupon only lowers the amount payable; it writes
 * no write-off record.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Data.SqlClient;
using Dapper;
using Newtonsoft.Json;
using MIROVIA.Services.YN.Library;
using MIROVIA.Services.YN.Model;

namespace MIROVIA.Services.YN.DAL
{
    /// <summary>
    /// 核销：收款单审核、运单费用用余额核销、运单使用优惠券、收款的银行账户流水。
    /// 客户余额 = 已审核未作废的收款（T_AR_RECEIPT）- 未失效的核销记录（T_AR_WRITEOFFRECORDS），
    /// 与 CustomerDALHelper.QueryCustomerBalance 的算法相同。
    /// 运单的核销记录 FSRCTYPE 为 "运单"、FSRCID 为运单 Id（删除运单时按 FSRCID=运单 Id 判断是否已核销）。
    /// </summary>
    public class WriteOffDALHelper
    {
        /// <summary>
        /// Shared by every method here to log failures together with the serialized input before
        /// rethrowing; AuditReceipt also logs its successes.
        /// </summary>
        private static readonly log4net.ILog logger = log4net.LogManager.GetLogger("logger");

        /// <summary>
        /// 核销来源：运单
        /// </summary>
        private const string SrcTypeWayBill = "运单";

        /// <summary>
        /// 核销类型：用余额核销运单费用
        /// </summary>
        private const string WriteOffTypeBalance = "余额核销";

        /// <summary>
        /// 流水类型（辅助资料编号）：客户充值（收入）
        /// </summary>
        private const string StatementRecharge = "KHCZ";

        /// <summary>
        /// 流水类型（辅助资料编号）：反核销充值（支出）
        /// </summary>
        private const string StatementDeRecharge = "NKHCZ";

        #region 收款单流水

        /// <summary>
        /// 收款单审核（AuditStatus="1"）或反审核（其它）时，在收款账户（AccountId）上记一笔流水并回写账户余额：
        /// 审核为收入（FTRANSACTIONTYPE='0'，类型 KHCZ），反审核为支出（'1'，类型 NKHCZ）。
        /// 金额取 RechargeAmount（充值金额），没有时取 Amount。没有账户或金额时不记，返回 false。
        /// 在调用方的连接和事务里执行。
        /// </summary>
        public static bool AddReceiptAccountStatement(UserSession userSession, ReceiptModel receiptModel, SqlConnection oDapper, IDbTransaction dbTransaction)
        {
            bool result = false;
            try
            {
                // A null receipt throws, while a missing account or amount only returns false;
                // AuditReceipt ignores the return value, so an audit without a bank account still
                // completes.
                if (receiptModel == null) throw new Exception("收款单不能为空！");
                long accountId = Convert.ToInt64(receiptModel.AccountId);
                if (accountId <= 0) return false;
                // RechargeAmount wins when it is positive. For example, RechargeAmount 0 with
                // Amount 200 gives 200, and if both are non-positive the method returns false
                // without writing.
                decimal amount = Convert.ToDecimal(receiptModel.RechargeAmount);
                if (amount <= 0) amount = Convert.ToDecimal(receiptModel.Amount);
                if (amount <= 0) return false;

                // Any status other than "1", null included, is treated as a reversal and takes the
                // expense branch.
                bool isAudit = Convert.ToString(receiptModel.AuditStatus) == "1";
                // If no support-info row has this number, StatementId is inserted as null rather
                // than failing.
                long? statementId = oDapper.QueryFirstOrDefault<long?>("select top 1 FID from T_BD_SUPPORTINFO where FNUMBER=@Number;",
                    new { Number = isAudit ? StatementRecharge : StatementDeRecharge }, dbTransaction);

                // A missing account row reads as balance 0, so any reversal against it fails the
                // check below.
                decimal balance = oDapper.QueryFirstOrDefault<decimal?>("select FBALANCE from T_BD_BANKACCOUNT where FID=@AccountId;",
                    new { AccountId = accountId }, dbTransaction) ?? 0;
                if (isAudit)
                {
                    balance += amount;
                }
                else
                {
                    // A reversal may not overdraw: balance 150 against amount 200 throws, while
                    // balance 1000 becomes 800. An audit of 200 on 1000 gives 1200.
                    if (balance < amount)
                        throw new Exception(string.Format("当前账户余额为{0}，不够支出{1}", balance, amount));
                    balance -= amount;
                }

                string remarks = string.Format("{0}收款单{1}", isAudit ? "审核" : "反审核", receiptModel.Number);
                // The statement row stores the running balance after this entry, so it must be
                // computed before the insert; FISDELETE starts at '0'.
                int count = oDapper.Execute(@"insert T_AR_ACCOUNTSTATEMENT(FACCOUNTID,FSTATEMENTID,FAMOUNT,FTRANSACTIONTYPE,FCOMPANYID,FBALANCE,FREMARKS,FISDELETE,FRECEIPTID)
                                        values (@AccountId,@StatementId,@Amount,@TransactionType,@CompanyId,@Balance,@Remarks,'0',@ReceiptId);",
                    new
                    {
                        AccountId = accountId,
                        StatementId = statementId,
                        Amount = amount,
                        TransactionType = isAudit ? "0" : "1",
                        CompanyId = Convert.ToInt64(receiptModel.CompanyId),
                        Balance = balance,
                        Remarks = remarks,
                        ReceiptId = Convert.ToInt64(receiptModel.Id)
                    }, dbTransaction);
                result = count > 0;
                if (result)
                {
                    // The account balance is written only after the statement row was inserted,
                    // and both run in the caller's transaction, so they commit or fail together.
                    oDapper.Execute("update T_BD_BANKACCOUNT set FBALANCE=@Balance where FID=@AccountId;",
                        new { Balance = balance, AccountId = accountId }, dbTransaction);
                }
            }
            catch (Exception ex)
            {
                logger.Error("AddReceiptAccountStatement error:" + JsonConvert.SerializeObject(receiptModel), ex);
                // Rethrowing keeps the caller from reaching its Commit.
                throw ex;
            }
            return result;
        }

        #endregion

        #region 收款单审核

        /// <summary>
        /// 审核收款单（在线支付成功后系统审核）：收款单改为已审核，按它的水单（T_SAL_WAYBILL_R）核销运单费用，
        /// 记收款账户流水。已审核或已作废的收款单报错。
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="receiptModel">Id 必填；其余有值的字段（AuditStatus、Remarks 等）写回收款单</param>
        /// <returns></returns>
        public static bool AuditReceipt(UserSession userSession, ReceiptModel receiptModel)
        {
            IDbTransaction dbTransaction = null;
            bool result = false;
            try
            {
                // The Id is validated before any database work; without a session the write-off
                // records get creator id 0.
                if (receiptModel == null || Convert.ToInt64(receiptModel.Id) <= 0) throw new Exception("审核收款单必须传入Id！");
                long receiptId = Convert.ToInt64(receiptModel.Id);
                long userId = userSession != null ? userSession.UserId : 0;

                // The status is set before the update text is built, so the generated update
                // carries the audit flag along with the request's other valued fields.
                receiptModel.AuditStatus = "1";
                SearchFormateModel searchFormate = CommonFunctionHelper.GetSearchFormate(receiptModel);
                if (searchFormate == null || string.IsNullOrWhiteSpace(searchFormate.UpdateField)) throw new Exception("审核内容不能为空！");
                if (string.IsNullOrWhiteSpace(searchFormate.PKField)) throw new Exception("审核时不能没有主键！");

                // Everything below runs in one transaction. If any step throws before Commit, the
                // transaction is never committed, and disposing the connection discards the
                // receipt update, the write-offs and the statement together.
                using (SqlConnection oDapper = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (oDapper.State == ConnectionState.Closed) oDapper.Open();
                    dbTransaction = oDapper.BeginTransaction();

                    // The receipt's current state is re-read inside the transaction instead of
                    // being taken from the request; isnull plus the nvarchar cast make a null
                    // status read as "0".
                    ReceiptModel stored = oDapper.QueryFirstOrDefault<ReceiptModel>(@"select FID Id,FNUMBER Number,FCUSTOMERID CustomerId,FCURRENCYID CurrencyId,FAMOUNT Amount
                                                ,Convert(nvarchar,isnull(FAUDITSTATUS,0)) AuditStatus,Convert(nvarchar,isnull(FCANCELSTATUS,0)) CancelStatus
                                                ,FACCOUNTID AccountId,FCOMPANYID CompanyId,FRECHARGEAMOUNT RechargeAmount,FPAYTYPE PayType
                                                from T_AR_RECEIPT where FID=@Id;", new { Id = receiptId }, dbTransaction);
                    if (stored == null) throw new Exception("收款单不存在！");
                    if (Convert.ToString(stored.AuditStatus) == "1") throw new Exception(string.Format("收款单{0}已审核！", stored.Number));
                    if (Convert.ToString(stored.CancelStatus) == "1") throw new Exception(string.Format("收款单{0}已作废，不能审核！", stored.Number));

                    // The SET and WHERE text come from the model's search format, and their values
                    // are bound as parameters from receiptModel; updating zero rows aborts the
                    // audit.
                    int count = oDapper.Execute(string.Format(@"Update T_AR_RECEIPT set {0} where {1};", searchFormate.UpdateField, searchFormate.PKField),
                        receiptModel, dbTransaction);
                    if (count <= 0) throw new Exception("收款单审核失败！");

                    // Customer and currency from the request override the stored ones only when
                    // positive.
                    long customerId = Convert.ToInt64(receiptModel.CustomerId) > 0 ? Convert.ToInt64(receiptModel.CustomerId) : Convert.ToInt64(stored.CustomerId);
                    long currencyId = Convert.ToInt64(receiptModel.CurrencyId) > 0 ? Convert.ToInt64(receiptModel.CurrencyId) : Convert.ToInt64(stored.CurrencyId);
                    string payType = Convert.ToString(stored.PayType);
                    // An empty PayType gives the generic receipt-balance type; otherwise the pay
                    // type string is prefixed to the online-balance type.
                    string writeOffType = string.IsNullOrWhiteSpace(payType) ? WriteOffType.ReceivableReceiptBalance : payType + WriteOffType.OnlineBalance;

                    // The receipt's water list: waybills this payment was made for.
                    var waters = oDapper.Query<dynamic>("select FWAYBILLID WayBillId,isnull(FAMOUNT,0) Amount from T_SAL_WAYBILL_R where FRECEIPTID=@Id;",
                        new { Id = receiptId }, dbTransaction).ToList();
                    // Each water row becomes one write-off record whose sequence is the receipt
                    // id. Rows with a non-positive waybill id or amount are skipped, and no
                    // balance check is made here.
                    foreach (var water in waters)
                    {
                        long wayBillId = Convert.ToInt64(water.WayBillId);
                        decimal amount = Convert.ToDecimal(water.Amount);
                        if (wayBillId <= 0 || amount <= 0) continue;
                        WriteOffWayBill(oDapper, dbTransaction, receiptId, customerId, currencyId, wayBillId, amount, writeOffType, userId);
                    }

                    // The stored row supplies AccountId, Amount, RechargeAmount and CompanyId from
                    // the database. Setting its status to "1" sends AddReceiptAccountStatement
                    // down the income branch.
                    stored.AuditStatus = "1";
                    AddReceiptAccountStatement(userSession, stored, oDapper, dbTransaction);

                    // Commit is reached only after the update, every write-off and the statement
                    // have succeeded.
                    dbTransaction.Commit();
                    result = true;
                    logger.Info("审核收款单成功：" + JsonConvert.SerializeObject(receiptModel));
                }
            }
            catch (Exception ex)
            {
                logger.Error("AuditReceipt error:" + JsonConvert.SerializeObject(receiptModel), ex);
                throw ex;
            }
            return result;
        }

        #endregion

        #region 运单费用核销

        /// <summary>
        /// 核价：用客户余额核销运单未付的费用（实付金额减已核销金额），核销后运单为已付款。
        /// 已付款的直接返回 true；待更新运费、没有费用、余额不足时报错。
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="wayBillModel">Id 或 Number</param>
        /// <returns></returns>
        public static bool CheckAndWriteOffWayBillExpenses(UserSession userSession, WayBillModel wayBillModel)
        {
            IDbTransaction dbTransaction = null;
            bool result = false;
            try
            {
                // Either a positive Id or a non-blank Number is required.
                if (wayBillModel == null || ((wayBillModel.Id == null || wayBillModel.Id <= 0) && string.IsNullOrWhiteSpace(wayBillModel.Number)))
                    throw new Exception("请传入收货单！");
                long userId = userSession != null ? userSession.UserId : 0;

                using (SqlConnection oDapper = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (oDapper.State == ConnectionState.Closed) oDapper.Open();
                    dbTransaction = oDapper.BeginTransaction();

                    // The Id wins when it is positive; otherwise the trimmed Number is matched.
                    string where = (wayBillModel.Id != null && wayBillModel.Id > 0) ? "sw.FID=@Id" : "sw.FNUMBER=@Number";
                    // Left joins keep the waybill row even when it has no fee row or no customer,
                    // and isnull turns those missing values into 0 for the checks below.
                    var row = oDapper.Query<dynamic>($@"select sw.FID WayBillId,sw.FNUMBER Number,isnull(sw.FCUSTOMERID,0) CustomerId,isnull(bc.FCURRENCYID,0) CurrencyId
                                        ,isnull(f.FID,0) FeeId,f.FPAYMENTSTATUS PaymentStatus,isnull(f.FACTUALPAYMENT,0) ActualPayment,isnull(f.FWRITEOFFAMOUNT,0) WriteOffAmount
                                        from T_SAL_WAYBILL sw
                                        left join T_SAL_WAYBILL_FEE f on f.FWAYBILLID=sw.FID
                                        left join T_BD_CUSTOMER bc on bc.FID=sw.FCUSTOMERID
                                        where {where};", new { Id = wayBillModel.Id ?? 0, Number = (wayBillModel.Number ?? "").Trim() }, dbTransaction).FirstOrDefault();
                    if (row == null) throw new Exception("收货单不存在！");

                    long wayBillId = Convert.ToInt64(row.WayBillId);
                    string number = Convert.ToString(row.Number);
                    string paymentStatus = Convert.ToString(row.PaymentStatus);
                    // A FeeId of 0 means the left join found no fee row.
                    if (Convert.ToInt64(row.FeeId) <= 0) throw new Exception(string.Format("收货单{0}还没有费用，不能核价", number));
                    if (paymentStatus == PaymentStatus.updatedFreight) throw new Exception(string.Format("收货单{0}付款状态为{1}，不能核价", number, paymentStatus));
                    // An already paid waybill commits the empty transaction and returns true
                    // without writing anything.
                    if (paymentStatus == PaymentStatus.Paid)
                    {
                        dbTransaction.Commit();
                        return true;
                    }

                    // The outstanding amount is what is still unpaid. For example, ActualPayment
                    // 300 with 100 already written off leaves 200; if 300 or more is already
                    // written off, the else branch just marks the fee paid.
                    decimal outstanding = Convert.ToDecimal(row.ActualPayment) - Convert.ToDecimal(row.WriteOffAmount);
                    if (outstanding > 0)
                    {
                        long customerId = Convert.ToInt64(row.CustomerId);
                        if (customerId <= 0) throw new Exception(string.Format("收货单{0}没有关联客户，不能核价", number));
                        long currencyId = Convert.ToInt64(row.CurrencyId);

                        // The balance is read inside the same transaction, so write-offs already
                        // made in it are counted. For example, a balance of 150 against 200
                        // outstanding throws.
                        decimal balance = QueryBalance(oDapper, dbTransaction, customerId, currencyId);
                        if (balance < outstanding)
                            throw new Exception(string.Format("客户余额{0}不足以支付收货单{1}的费用{2}", balance, number, outstanding));

                        // The waybill id is also passed as the write-off sequence. Writing off
                        // exactly the outstanding amount brings the total up to ActualPayment, so
                        // WriteOffWayBill marks the fee complete and paid.
                        WriteOffWayBill(oDapper, dbTransaction, wayBillId, customerId, currencyId, wayBillId, outstanding, WriteOffTypeBalance, userId);
                    }
                    else
                    {
                        // Nothing left to pay: the fee is simply marked paid.
                        oDapper.Execute(@"update T_SAL_WAYBILL_FEE set FPAYMENTSTATUS=@Paid,FPAYMENTDATE=getdate(),FWRITEOFFSTATUS=@Complete,FWRITEOFFDATE=getdate()
                                        where FWAYBILLID=@WayBillId;",
                            new { Paid = PaymentStatus.Paid, Complete = WriteOffStatus.Complete, WayBillId = wayBillId }, dbTransaction);
                    }
                    dbTransaction.Commit();
                    result = true;
                }
            }
            catch (Exception ex)
            {
                logger.Error("CheckAndWriteOffWayBillExpenses error:" + JsonConvert.SerializeObject(wayBillModel), ex);
                throw ex;
            }
            return result;
        }

        /// <summary>
        /// 运单使用优惠券：客户领取的优惠券绑定到运单（T_BD_CUSTOMER_COUPON.FWAYBILLID），
        /// 运单费用记下优惠金额（FCOUPON），应付（FACTUALPAYMENT）= 总金额 - 优惠金额（不小于 0）。
        /// 运单之前用过的其它优惠券被释放。
        /// </summary>
        /// <param name="writeOffModel"></param>
        /// <returns></returns>
        public static bool WaybillUsedCoupon(WriteOffByManualModel writeOffModel)
        {
            IDbTransaction dbTransaction = null;
            bool result = false;
            try
            {
                // The customer must be given; every coupon lookup below is limited to this
                // customer.
                if (writeOffModel == null || writeOffModel.CustomerId == null || writeOffModel.CustomerId <= 0) throw new Exception("客户不能为空！");
                // An empty list throws instead of committing a transaction that does nothing.
                if (writeOffModel.WayBillCollection == null || writeOffModel.WayBillCollection.Count == 0) throw new Exception("请传入使用优惠券的收货单！");

                using (SqlConnection oDapper = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (oDapper.State == ConnectionState.Closed) oDapper.Open();
                    dbTransaction = oDapper.BeginTransaction();
                    // Counts the fee rows updated; the result is true only if at least one waybill
                    // fee changed.
                    int used = 0;
                    foreach (WriteOffByManualWayBillModel item in writeOffModel.WayBillCollection)
                    {
                        // Incomplete items are skipped silently rather than failing the batch.
                        if (item == null || item.WayBillId == null || item.WayBillId <= 0 || item.CouponId == null || item.CouponId <= 0) continue;

                        // Finds the customer's enabled coupon that is either unbound or already
                        // bound to this waybill and whose end date is today or later. Sorting
                        // FWAYBILLID descending prefers a row already bound to this waybill, then
                        // the lowest FID.
                        long? customerCouponId = oDapper.QueryFirstOrDefault<long?>(@"select top 1 FID from T_BD_CUSTOMER_COUPON
                                        where FCUSTOMERID=@CustomerId and FCOUPONID=@CouponId and isnull(FISDISABLE,0)=0
                                        and (isnull(FWAYBILLID,0)=0 or FWAYBILLID=@WayBillId)
                                        and (FENDDATE is null or datediff(d,FENDDATE,getdate())<=0)
                                        order by isnull(FWAYBILLID,0) desc,FID;",
                            new { CustomerId = writeOffModel.CustomerId, CouponId = item.CouponId, WayBillId = item.WayBillId }, dbTransaction);
                        // One unusable coupon throws before Commit, so no item in the batch is
                        // applied.
                        if (customerCouponId == null || customerCouponId <= 0)
                            throw new Exception(string.Format("优惠券{0}不可用（未领取、已使用、已失效或已过期）", item.CouponId));

                        var coupon = oDapper.Query<dynamic>("select isnull(FCOUPONAMOUNT,0) CouponAmount,isnull(FLIMITAMOUNT,0) LimitAmount from T_BD_COUPONINFO where FID=@CouponId;",
                            new { CouponId = item.CouponId }, dbTransaction).FirstOrDefault();
                        if (coupon == null) throw new Exception(string.Format("优惠券{0}不存在", item.CouponId));
                        decimal limitAmount = Convert.ToDecimal(coupon.LimitAmount);
                        // The minimum-spend rule is checked only when WriteOffAmount is supplied.
                        // For example, limit 100 with WriteOffAmount 80 throws.
                        if (limitAmount > 0 && item.WriteOffAmount != null && item.WriteOffAmount < limitAmount)
                            throw new Exception(string.Format("运费满{0}才可以使用该优惠券", limitAmount));
                        // A positive Coupon on the item overrides the catalogue amount.
                        decimal couponAmount = item.Coupon != null && item.Coupon > 0 ? item.Coupon.Value : Convert.ToDecimal(coupon.CouponAmount);

                        // Other coupons bound to this waybill are released before this one is
                        // bound, so afterwards only this customer coupon points at the waybill.
                        oDapper.Execute(@"update T_BD_CUSTOMER_COUPON set FWAYBILLID=null where FWAYBILLID=@WayBillId and FID<>@Id;",
                            new { WayBillId = item.WayBillId, Id = customerCouponId }, dbTransaction);
                        oDapper.Execute("update T_BD_CUSTOMER_COUPON set FWAYBILLID=@WayBillId where FID=@Id;",
                            new { WayBillId = item.WayBillId, Id = customerCouponId }, dbTransaction);
                        // The amount payable is recomputed from FTOTALAMOUNT, so a second coupon
                        // replaces the first discount rather than stacking. For example, total 300
                        // with coupon 50 gives 250, and total 80 with coupon 100 gives 0.
                        used += oDapper.Execute(@"update T_SAL_WAYBILL_FEE set FCOUPON=@Coupon
                                        ,FACTUALPAYMENT=case when isnull(FTOTALAMOUNT,0)-@Coupon>0 then isnull(FTOTALAMOUNT,0)-@Coupon else 0 end
                                        where FWAYBILLID=@WayBillId;",
                            new { Coupon = couponAmount, WayBillId = item.WayBillId }, dbTransaction);
                    }
                    dbTransaction.Commit();
                    // Commit runs even if every item was skipped; the result then reports false.
                    result = used > 0;
                }
            }
            catch (Exception ex)
            {
                logger.Error("WaybillUsedCoupon error:" + JsonConvert.SerializeObject(writeOffModel), ex);
                throw ex;
            }
            return result;
        }

        #endregion

        #region 私有方法

        /// <summary>
        /// 客户某币别的余额（币别为 0 时不分币别）
        /// </summary>
        private static decimal QueryBalance(SqlConnection oDapper, IDbTransaction dbTransaction, long customerId, long currencyId)
        {
            // A currency id of 0 drops both currency filters, so receipts and write-offs in all
            // currencies are summed.
            string currencyReceipt = currencyId > 0 ? " and re.FCURRENCYID=@CurrencyId" : "";
            string currencyWriteOff = currencyId > 0 ? " and wc.FCURRENCYID=@CurrencyId" : "";
            // Receipts count only when audited and not cancelled, and write-offs only when not
            // disabled. For example, receipts 500 and write-offs 320 give 180, and a customer with
            // neither gives 0.
            string sql = $@"select isnull((select sum(re.FAMOUNT) from T_AR_RECEIPT re where re.FCUSTOMERID=@CustomerId{currencyReceipt}
                                    and isnull(re.FCANCELSTATUS,0)=0 and re.FAUDITSTATUS=1),0)
                             - isnull((select sum(wc.FWRITEOFFAMOUNT) from T_AR_WRITEOFFRECORDS wc where wc.FCUSTOMERID=@CustomerId{currencyWriteOff}
                                    and isnull(wc.FDISABLESTATUS,0)=0),0) as BalanceAmount;";
            // A null result from the query reads as 0.
            return oDapper.QueryFirstOrDefault<decimal?>(sql, new { CustomerId = customerId, CurrencyId = currencyId }, dbTransaction) ?? 0;
        }

        /// <summary>
        /// 核销一笔运单费用：记核销记录，回写运单费用的核销金额和状态；核销足额时运单为已付款
        /// </summary>
        private static void WriteOffWayBill(SqlConnection oDapper, IDbTransaction dbTransaction, long writeOffSeq, long customerId, long currencyId,
            long wayBillId, decimal amount, string writeOffType, long userId)
        {
            // The record points at the waybill through the source type and source id. Its sequence
            // is the receipt id when called from AuditReceipt and the waybill id when called from
            // the pricing check.
            oDapper.Execute(@"insert T_AR_WRITEOFFRECORDS(FWRITEOFFSEQ,FCUSTOMERID,FCURRENCYID,FSRCTYPE,FSRCID,FWRITEOFFAMOUNT,FWRITEOFFTYPE,FCREATERID)
                            values (@WriteOffSeq,@CustomerId,@CurrencyId,@SrcType,@SrcId,@WriteOffAmount,@WriteOffType,@CreaterId);",
                new
                {
                    WriteOffSeq = writeOffSeq,
                    CustomerId = customerId,
                    CurrencyId = currencyId,
                    SrcType = SrcTypeWayBill,
                    SrcId = wayBillId,
                    WriteOffAmount = amount,
                    WriteOffType = writeOffType,
                    CreaterId = userId
                }, dbTransaction);
            // SQL Server evaluates every SET expression against the row's values from before the
            // update, so each CASE sees the old FWRITEOFFAMOUNT plus @Amount. For example, with
            // ActualPayment 300, 100 already written off and amount 50, the total is 150 and the
            // status becomes partial; with amount 200 it reaches 300 and the fee becomes complete
            // and paid, with the payment date set to now.
            oDapper.Execute(@"update T_SAL_WAYBILL_FEE set FWRITEOFFAMOUNT=isnull(FWRITEOFFAMOUNT,0)+@Amount,FWRITEOFFDATE=getdate()
                            ,FWRITEOFFSTATUS=case when isnull(FWRITEOFFAMOUNT,0)+@Amount>=isnull(FACTUALPAYMENT,0) then @Complete else @Portion end
                            ,FPAYMENTSTATUS=case when isnull(FWRITEOFFAMOUNT,0)+@Amount>=isnull(FACTUALPAYMENT,0) then @Paid else FPAYMENTSTATUS end
                            ,FPAYMENTDATE=case when isnull(FWRITEOFFAMOUNT,0)+@Amount>=isnull(FACTUALPAYMENT,0) then getdate() else FPAYMENTDATE end
                            where FWAYBILLID=@WayBillId;",
                new { Amount = amount, Complete = WriteOffStatus.Complete, Portion = WriteOffStatus.Portion, Paid = PaymentStatus.Paid, WayBillId = wayBillId }, dbTransaction);
        }

        #endregion
    }
}
