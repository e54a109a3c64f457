/*
 * Reads and writes customer statement rows in T_BD_CUSTOMERSTATEMENT and keeps the running
 * FBalance on T_BD_Customer in step with them, using Dapper over SqlConnection. Adding and
 * deleting each come in two forms. The public form opens a connection, starts a transaction and
 * commits only on success. The overload takes the caller's connection and transaction so the work
 * can join a larger unit. The support info that CommonCache returns for StatementId sets the
 * direction: IsDefault "1" subtracts the amount and anything else adds it. Deleting flags the row
 * and inserts an opposite row, while modify, batch delete and reconciliation change only statement
 * rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dapper;
using System.Data;
using System.Data.SqlClient;
using MIROVIA.Services.YN.Library;
using MIROVIA.Services.YN.Model;
using System.Data.OleDb;

namespace MIROVIA.Services.YN.DAL
{
    /// <summary>
    /// All members are static and hold no state; each call either creates its own connection or
    /// works on the one passed in.
    /// </summary>
    public class CustomerStatementDALHelper
    {
        #region 添加客户流水记录
        /// <summary>
        /// 添加客户流水记录
        /// </summary>
        /// <param name="customerStatementModel"></param>
        /// <returns></returns>
        public static bool AddCustomerStatement(CustomerStatementModel customerStatementModel,SqlConnection oDapper,IDbTransaction odbTransaction)
        {
            bool bResult = false;
            try
            {
                if (customerStatementModel == null) { throw new Exception("插入内容不能为空！"); }
                if (customerStatementModel.CustomerId == null || customerStatementModel.CustomerId <= 0) { throw new Exception("请选择客户！"); }
                if (customerStatementModel.StatementId == null || customerStatementModel.StatementId <= 0) { throw new Exception("请选择流水类型！"); }
                // Amount must be strictly positive; the sign of the balance change comes from the
                // statement type, not from the amount.
                if (customerStatementModel.Amount == null || customerStatementModel.Amount <= 0) { throw new Exception("请输入金额！"); }

                // The updlock and rowlock hints hold an update lock on this customer row until the
                // transaction ends, so two adds for the same customer cannot both read the same
                // balance before either writes it back.
                string strSQL = string.Format("select FBalance Balance from T_BD_Customer with (updlock, rowlock) where FID=@CustomerId");
                decimal? CustomerBalance = oDapper.QueryFirstOrDefault<decimal?>(strSQL, new { CustomerId = customerStatementModel.CustomerId }, odbTransaction);
                SupportInfoModel oSupportInfoModel = CommonCache.GetSupportInfoById(Convert.ToInt64(customerStatementModel.StatementId));
                // A customer with a NULL FBalance, or no matching row, is treated as having 0;
                // with a subtracting type any positive amount then fails the check below.
                if (!CustomerBalance.HasValue) { CustomerBalance = 0; }

                // Example: balance 100 and amount 30 give 70 when IsDefault is "1" and 130
                // otherwise; balance 20 with amount 30 and IsDefault "1" throws.
                if (oSupportInfoModel.IsDefault == "1")
                {
                    if (CustomerBalance < customerStatementModel.Amount)
                    {
                        throw new Exception(string.Format("当前账客户余额为{0}，不够支出{1}", CustomerBalance, customerStatementModel.Amount));
                    }
                    customerStatementModel.Balance = CustomerBalance - Convert.ToDecimal(customerStatementModel.Amount);
                }
                else
                {
                    customerStatementModel.Balance = CustomerBalance + Convert.ToDecimal(customerStatementModel.Amount); ;
                }


                // Balance is set before the insert is built, so the new statement row records the
                // customer's balance after this entry.
                SearchFormateModel searchFormateModel = CommonFunctionHelper.GetSearchFormate<CustomerStatementModel>(customerStatementModel);
                if (searchFormateModel == null) throw new Exception("插入内容不能为空！");

                strSQL = string.Format(@"insert T_BD_CUSTOMERSTATEMENT {0}
                                                                values {1};", searchFormateModel.InsertField, searchFormateModel.InsertValue);

                // The model is the parameter object, so every @name in the generated value list is
                // bound from its properties.
                int shangji = oDapper.Execute(strSQL, customerStatementModel, odbTransaction);
                bResult = shangji > 0 ? true : false;

                // The customer balance is written only when the insert affected a row; both
                // statements run on the caller's transaction, so the caller decides whether they
                // persist together.
                if (bResult)
                {
                    strSQL = string.Format("update T_BD_Customer set FBalance=@Balance where FID=@CustomerId");
                    int Customer = oDapper.Execute(strSQL, new { Balance = customerStatementModel.Balance, CustomerId = customerStatementModel.CustomerId }, odbTransaction);

                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
            return bResult;
        }
        /// <summary>
        /// 添加客户流水记录
        /// </summary>
        /// <param name="accountStatementModel"></param>
        /// <returns></returns>
        public static bool AddCustomerStatement(CustomerStatementModel accountStatementModel)
        {
            // Wraps the transactional overload in its own connection and transaction.
            bool bResult = false;
            IDbTransaction odbTransaction = null;
            try
            {
                using (SqlConnection oDapper = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (oDapper.State == ConnectionState.Closed) oDapper.Open();
                    odbTransaction = oDapper.BeginTransaction();
                    // Validation failures inside throw before Commit is reached, and a false
                    // result also skips Commit, so in neither case is the transaction committed
                    // here.
                    bResult = AddCustomerStatement(accountStatementModel, oDapper, odbTransaction);
                    if (bResult) 
                    {
                        odbTransaction.Commit();
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return bResult;
        }
        #endregion

        #region 更新客户流水
        /// <summary>
        /// 更新客户流水
        /// </summary>
        /// <param name="accountStatementModel"></param>
        /// <returns></returns>
        public static bool ModifyCustomerStatement(CustomerStatementModel accountStatementModel)
        {
            // Updates a statement row in place, with no transaction, and does not touch the
            // customer's FBalance.
            bool bResult = false;
            try
            {
                if (accountStatementModel == null)
                {
                    throw new Exception("插入内容不能为空！");
                }
                if (accountStatementModel.CustomerId == null || accountStatementModel.CustomerId <= 0) { throw new Exception("请选择客户！"); }
                if (accountStatementModel.StatementId == null || accountStatementModel.StatementId <= 0) { throw new Exception("请选择流水类型！"); }
                // Unlike the add path, only zero is rejected; a negative amount passes this check.
                if (accountStatementModel.Amount == null || accountStatementModel.Amount == 0) { throw new Exception("请输入金额！"); }
                SearchFormateModel searchFormateModel = CommonFunctionHelper.GetSearchFormate<CustomerStatementModel>(accountStatementModel);
                if (searchFormateModel == null) throw new Exception("更新内容不能为空！");
                // PKField becomes the WHERE clause of the update below, so it must be present.
                if (string.IsNullOrWhiteSpace(searchFormateModel.PKField)) throw new Exception("更新时不能没有主键！");

                using (SqlConnection oDapper = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    string strSQL = string.Format(@"select Id,CustomerName,CustomerId,CreateDate,StatementId,AssociatedNumber,PayDate,Amount,StatementName
                                                   ,CurrencyName,CurrencyId,CompanyName,CompanyId,isnull(ReceiptId,'0') ReceiptId,Remarks,Balance from V_BD_CUSTOMERSTATEMENT
                                                    where Id=@Id  and isnull(ReceiptId,0)>0");
                     CustomerStatementModel accountStatement = oDapper.QueryFirstOrDefault<CustomerStatementModel>(strSQL, new { Id = accountStatementModel.Id });
                    // A row found here is linked to a receipt (ReceiptId above 0) and is refused;
                    // rows without a receipt go on to the update.
                    if (accountStatement != null)
                    {
                        throw new Exception("客户充值流水记录不可修改。");
                    }
                    strSQL = string.Format(@"Update T_BD_CUSTOMERSTATEMENT set {0}
                                                                where  {1};", searchFormateModel.UpdateField, searchFormateModel.PKField);
                    // Dapper binds the SET and WHERE parameters from the model's properties; the
                    // result is true when at least one row changed.
                    int zhishang = oDapper.Execute(strSQL, accountStatementModel);

                    bResult = zhishang > 0 ? true : false;
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
            return bResult;
        }
        #endregion

        #region 取消对账状态
        /// <summary>
        /// 取消对账状态
        /// </summary>
        /// <param name="batchOperateById"></param>
        /// <returns></returns>
        public static bool CancelReconciliation(UserSession userSession, BatchOperateById batchOperateById)
        {
            // Sets FISRECONCILE on every listed id to batchOperateById.Status and stamps the
            // modifier id and the current time.
            bool bResult = false;
            try
            {
                using (SqlConnection oDapper = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    //检查当前内容是否存在
                    string strSQL = string.Format(@"select FID as Id,FISRECONCILE Status from T_BD_CUSTOMERSTATEMENT where FId in @Ids;");
                    List<CustomerStatementModel> customerStatement = oDapper.Query<CustomerStatementModel>(strSQL, new { Ids = batchOperateById.IdCollection }).ToList();
                    if (customerStatement == null || customerStatement.Count < 0)
                    {
                        throw new Exception("选择的客户流水记录不存在");
                    }

                    //更新
                    strSQL = string.Format(@"Update T_BD_CUSTOMERSTATEMENT set FISRECONCILE=@Status
                                                                ,FMODIFIERID={0},FMODIFYDATE=getdate()
                                                                where  FID in @IdCollection;", userSession.UserId);
                    // batchOperateById is the parameter object, so @Status and @IdCollection come
                    // from its properties and Dapper expands the collection into an IN list;
                    // UserId is written into the SQL text as a number.
                    int shangji = oDapper.Execute(strSQL, batchOperateById);

                    bResult = shangji > 0 ? true : false;
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
            return bResult;
        }
        #endregion

        #region 批量删除
        /// <summary>
        /// 批量删除客户流水记录
        /// </summary>
        /// <param name="batchOperateById"></param>
        /// <returns></returns>
        public static bool BatchDeleteCustomerStatement(BatchOperateById batchOperateById)
        {
            // Removes rows physically, unlike DeleteCustomerStatement, and makes no balance
            // adjustment.
            bool bResult = false;
            try
            {
                // A null or empty id list is rejected before Dapper would have to expand it into
                // an IN list.
                if (batchOperateById == null || batchOperateById.IdCollection == null || batchOperateById.IdCollection.Count == 0)
                {
                    throw new Exception("传入参数不对！");
                }
                using (SqlConnection oDapper = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // Only rows without a receipt (FRECEIPTID null, 0 or below) are deleted;
                    // listed ids linked to a receipt are left in place without an error.
                    string strSQL = string.Format(@"delete T_BD_CUSTOMERSTATEMENT where FID in @Ids and isnull(FRECEIPTID,0)<=0 ;");
                    int zhishang = oDapper.Execute(strSQL, new { Ids = batchOperateById.IdCollection });
                    // True when at least one listed row was removed, even if others were skipped.
                    bResult = zhishang > 0 ? true : false;
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
            return bResult;
        }
        #endregion

        #region 删除
        /// <summary>
        /// 批量删除客户流水记录
        /// </summary>
        /// <param name="batchOperateById"></param>
        /// <returns></returns>
        public static bool DeleteCustomerStatement(BatchOperateById batchOperateById)
        {
            bool bResult = false;
            IDbTransaction odbTransaction = null;
            try
            {
                using (SqlConnection oDapper = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (oDapper.State == ConnectionState.Closed) oDapper.Open();
                    odbTransaction = oDapper.BeginTransaction();

                    // Commit happens only when the reversal insert reports a row; an exception
                    // thrown inside means Commit is never reached.
                    bResult = DeleteCustomerStatement(batchOperateById, oDapper, odbTransaction);

                    if (bResult) 
                    {
                        odbTransaction.Commit();
                    }
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
            return bResult;
        }
        /// <summary>
        /// 批量删除客户流水记录
        /// </summary>
        /// <param name="batchOperateById"></param>
        /// <returns></returns>
        public static bool DeleteCustomerStatement(BatchOperateById batchOperateById, SqlConnection oDapper, IDbTransaction odbTransaction)
        {
            // Reverses one statement on the caller's transaction: it restores the customer
            // balance, flags the original row deleted and inserts an opposite row.
            bool bResult = false;
            try
            {
                if (batchOperateById == null || batchOperateById.IdCollection == null || batchOperateById.IdCollection.Count == 0)
                {
                    throw new Exception("传入参数不对！");
                }
                // Only a single id is accepted, because the balance reversal below is computed
                // from IdCollection[0] alone.
                if (batchOperateById != null && batchOperateById.IdCollection != null && batchOperateById.IdCollection.Count > 1) 
                {
                    throw new Exception("传入参数不对,暂不支持多条删除！");
                }
                   
                    string strSQL = string.Format(@"select Id,CustomerName,CustomerId,CreateDate,StatementId,AssociatedNumber,PayDate,Amount,StatementName,isnull(WaybillNumber,'') WaybillNumber
                                                   ,CurrencyName,CurrencyId,CompanyName,CompanyId,isnull(ReceiptId,'0') ReceiptId,Remarks,Balance from V_BD_CUSTOMERSTATEMENT
                                                    where Id=@Id and isnull(IsDelete,0)=0 ");
                    // A row whose IsDelete is not 0 is treated as missing, so deleting the same
                    // statement twice throws instead of reversing the balance again.
                    CustomerStatementModel accountStatement = oDapper.QueryFirstOrDefault<CustomerStatementModel>(strSQL, new { Id = batchOperateById.IdCollection[0] },odbTransaction);
                    if (accountStatement==null)
                    {
                        throw new Exception("客户流水记录已删除。");
                    }

                
                    strSQL = string.Format("select FBalance Balance from T_BD_Customer where FID=@CustomerId");
                    decimal? CustomerBalance = oDapper.QueryFirstOrDefault<decimal?>(strSQL, new { CustomerId = accountStatement.CustomerId }, odbTransaction);
                    // The type of the original row, not that of the reversal, decides which way
                    // the balance moves.
                    SupportInfoModel oSupportInfoModel = CommonCache.GetSupportInfoById(Convert.ToInt64(accountStatement.StatementId));
                    if (!CustomerBalance.HasValue) { CustomerBalance = 0; }
                    // These hold the reversal row's remark, type id, transaction type and IsDelete
                    // value; status ends as "2" on both branches, a value the IsDelete = 0 filter
                    // above also excludes.
                    string SupportType = "";
                    long SupportInfoId = 0;
                    string CustomerType = "0";
                    string status = "0";
                    // Undoing a subtracting entry gives the amount back: balance 70 and amount 30
                    // become 100, and the reversal uses the QRSK type with transaction type "0".
                    if (oSupportInfoModel.IsDefault == "1")
                    {
                        SupportType = "删除支出流水增加一笔收入流水";
                        oSupportInfoModel = CommonCache.GetSupportInfoBySupportInfoNumber("QRSK");
                        SupportInfoId = Convert.ToInt64(oSupportInfoModel.Id);
                        status = "2";
                        accountStatement.Balance = CustomerBalance + Convert.ToDecimal(accountStatement.Amount);
                    }
                    else
                    {
                        // Undoing an adding entry takes the amount away and is refused if the
                        // balance has already fallen below it: balance 40 with amount 50 throws,
                        // while balance 80 becomes 30 with the QTZC type and transaction type "1".
                        if (CustomerBalance < accountStatement.Amount)
                        {
                            throw new Exception(string.Format("当前账户余额为{0},已有支出项使用所选充值。", CustomerBalance, accountStatement.Amount));
                        }
                        SupportType = "删除收入流水增加一笔支出流水";
                        oSupportInfoModel = CommonCache.GetSupportInfoBySupportInfoNumber("QTZC");
                        status = "2";
                        SupportInfoId = Convert.ToInt64(oSupportInfoModel.Id);
                        CustomerType = "1";
                        accountStatement.Balance = CustomerBalance - Convert.ToDecimal(accountStatement.Amount);
                    }

                    // The balance is written before the rows are flagged; all steps share the
                    // transaction, so nothing here is committed on its own.
                    strSQL = string.Format("update T_BD_Customer set FBalance=@Balance where FID=@CustomerId");
                    int Customer = oDapper.Execute(strSQL, new { Balance = accountStatement.Balance, CustomerId = accountStatement.CustomerId }, odbTransaction);

                    strSQL=string.Format(@"update T_BD_CUSTOMERSTATEMENT set FISDELETE='1' where FID in @Ids ;");
                    // IsPrintExpress 1 or Status "反核销" replaces the reversal's type, remark and
                    // transaction type, but the balance change above was already fixed by the
                    // original row's type.
                    if (batchOperateById.IsPrintExpress == 1)
                    {
                        SupportType = "反审核充值记录增加一笔支出流水";
                        oSupportInfoModel = CommonCache.GetSupportInfoBySupportInfoNumber("NCZ");
                        SupportInfoId = Convert.ToInt64(oSupportInfoModel.Id);
                        CustomerType = "1";
                    }
                    else if (batchOperateById.Status == "反核销")
                    {
                        SupportType = "反核销运单费用增加一笔收入流水";
                        oSupportInfoModel = CommonCache.GetSupportInfoBySupportInfoNumber("NYFHX");
                        SupportInfoId = Convert.ToInt64(oSupportInfoModel.Id);
                        CustomerType = "0";
                    }

                    // Flags the original rows with '1'; with the single-id rule this affects only
                    // IdCollection[0].
                    int zhishang = oDapper.Execute(strSQL, new { Ids = batchOperateById.IdCollection }, odbTransaction);

                    strSQL = @" insert T_BD_CUSTOMERSTATEMENT(FCUSTOMERID,FSTATEMENTID,FAMOUNT,FTRANSACTIONTYPE,FBALANCE,FREMARKS,FISDELETE,FReceiptId,FWAYBILLNUMBER) 
                                            values(@CustomerId,@StatementId,@Amount,@TransactionType,@Balance,@Remarks,@IsDelete,@ReceiptId,@WaybillNumber)";
                    
                    // The reversal copies the original amount, receipt id and waybill number and
                    // records the new balance; its insert count alone becomes the result.
                    zhishang= oDapper.Execute(strSQL, new { CustomerId = accountStatement.CustomerId, StatementId = SupportInfoId, Amount = accountStatement.Amount, TransactionType = CustomerType, Balance = accountStatement.Balance, Remarks = SupportType, IsDelete = status, ReceiptId = accountStatement.ReceiptId, WaybillNumber = accountStatement.WaybillNumber }, odbTransaction);
                    bResult = zhishang > 0 ? true : false;
               

            }
            catch (Exception ex)
            {
                throw ex;
            }
            return bResult;
        }
        #endregion

        #region 查询客户流水
        /// <summary>
        /// 查询客户流水记录
        /// </summary>
        /// <param name="accountStatementModel"></param>
        /// <param name="oUserSession"></param>
        /// <returns></returns>
        public static List<CustomerStatementModel> QueryCustomerStatement(CustomerStatementModel accountStatementModel,UserSession oUserSession)
        {
            // Builds a WHERE clause from the filled-in filter fields of the model and returns
            // matching view rows ordered by PayDate; with no filters it returns every row the user
            // may see.
            List<CustomerStatementModel> bResult = new List<CustomerStatementModel>();
            try
            {
                string strWhereSQL = " 1=1 ";
                if (!string.IsNullOrWhiteSpace(accountStatementModel.BegEndDate))
                {
                    // The value must contain " - " between two dates, otherwise arr has one
                    // element and arr[1] throws; the day-based DATEDIFF keeps rows whose PayDate
                    // falls on or after the first date and on or before the second, ignoring time
                    // of day.
                    string[] arr = accountStatementModel.BegEndDate.Split(new string[] { " - " }, StringSplitOptions.None);
                    strWhereSQL += string.Format(" and DATEDIFF(dd,PayDate,'{0}')<=0 and DATEDIFF(dd,PayDate,'{1}')>=0 ", arr[0].Replace("'", "''"), arr[1].Replace("'", "''"));
                }
                if (!string.IsNullOrWhiteSpace(accountStatementModel.Keywords))
                {
                    // The keyword is wrapped in % on the model itself, so Dapper binds the
                    // wildcard form as @Keywords; it matches AssociatedNumber or any receipt that
                    // has a waybill whose id, as text, contains it.
                    accountStatementModel.Keywords = string.Format("%{0}%",accountStatementModel.Keywords);
                    strWhereSQL += @" and (AssociatedNumber like @Keywords
                    or ReceiptId in (select FReceiptId from T_SAL_WAYBILL_R where Convert(varchar,FWAYBILLID) like @Keywords))";
                }

                if (!string.IsNullOrWhiteSpace(accountStatementModel.Company))
                {
                    // A comma-separated list such as a,b becomes in ('a','b'), with single quotes
                    // doubled first so each value stays inside its literal; Company is then
                    // cleared so GetSearchFormate, which reads the model next, sees it as null.
                    strWhereSQL += string.Format(" and CompanyId in ('{0}')", accountStatementModel.Company.Replace("'", "''").Replace(",", "','"));
                    accountStatementModel.Company = null;
                }
                SearchFormateModel searchFormateModel = CommonFunctionHelper.GetSearchFormate<CustomerStatementModel>(accountStatementModel);
                //限制查询范围
                if (oUserSession != null && oUserSession.UserId > 0)
                {
                    // A logged-in user sees only companies linked to that staff id through
                    // T_BD_STAFFCOMPANY; a null session or a UserId of 0 skips this limit.
                    strWhereSQL += string.Format("and CompanyId in (select b.FCOMPANYID from T_BD_STAFF a left join T_BD_STAFFCOMPANY b on a.FID = b.FSTAFFID where FSTAFFID = {0}) ", oUserSession.UserId);
                }
                if (accountStatementModel.Id > 0) strWhereSQL += string.Format(" and Id='{0}'", accountStatementModel.Id);
                // Appends the conditions GetSearchFormate returned for the remaining model
                // properties.
                if (!string.IsNullOrWhiteSpace(searchFormateModel.QueryField)) strWhereSQL += " and " + searchFormateModel.QueryField;
                using (SqlConnection oDapper = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {

                    string strSQL = string.Format(@"select Id,CustomerName,CustomerId,CustomerNumber,CreateDate,StatementId,AssociatedNumber,PayDate,Amount,StatementName,TransactionType
                                                   ,CurrencyName,CurrencyId,CompanyName,CompanyId,isnull(ReceiptId,'0') ReceiptId,Remarks,Balance ,WaybillNumber
                                                    ,IsDelete  --,IsReconcile
                                                from V_BD_CUSTOMERSTATEMENT
                                                                where  {0} order by PayDate ", strWhereSQL);
                    // The model is the parameter object, binding @Keywords and any parameters
                    // named in QueryField.
                    bResult = oDapper.Query<CustomerStatementModel>(strSQL, accountStatementModel).ToList();

                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
            return bResult;
        }
        #endregion
    }
}
