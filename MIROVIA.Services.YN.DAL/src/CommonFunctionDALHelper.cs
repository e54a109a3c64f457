/*
 * Static helpers that run SQL Server statements through Dapper for several business tables: a
 * customer lookup by shipping-mark id, status switches (forbid, cancel, audit, write-off) on a
 * table named by the caller, duplicate checks that return a bool, assembly of search-condition
 * strings, a number generator and base64 image decoding. Each status method runs the same steps:
 * it checks the model and the table name, formats the table name into an UPDATE, sends the id list
 * as one Dapper parameter and reports whether any row changed. Other methods either open their own
 * connection from ConfigHelper.GetDBConnectionValue or go through CommonDALHelper.QueryData. The
 * lookups and duplicate checks swallow errors and return a default, while the status methods and
 * the mnemonic and sequence methods rethrow.
 */
using Dapper;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Data.SqlClient;
using Newtonsoft.Json;
using System.Data;
using System.IO;
using MIROVIA.Services.YN.Model;
using MIROVIA.Services.YN.Library;

namespace MIROVIA.Services.YN.DAL
{
    /// <summary>
    /// Has only static members and holds no state, so each call opens and disposes its own
    /// connection, goes through CommonDALHelper, or uses the connection the caller passes in.
    /// </summary>
    public class CommonFunctionDALHelper
    {
        /// <summary>
        /// 获取客户ID
        /// </summary>
        /// <param name="ShippingMarksId"></param>
        /// <returns></returns>
        public static long GetCustomerIdByShippingMarksId(long ShippingMarksId)
        {
            // Zero is returned for an id of zero, for no matching row and for any error, so
            // callers cannot tell these cases apart.
            long customerId = 0;
            try
            {
                // Id zero returns at once without running a query.
                if (ShippingMarksId == 0) return customerId;

                string StrSql = string.Format(
                    @"select FCUSTOMERID as CustomerId from T_BD_SHIPPINGMARKS where FID=@Id");
                List<dynamic> results = CommonDALHelper.QueryData(StrSql, new { Id = ShippingMarksId }).ToList();
                if (results != null && results.Count > 0)
                {
                    // Only the first row is used, and the value is read through the CustomerId
                    // alias in the SELECT. If FCUSTOMERID is NULL, assigning the null dynamic to a
                    // long throws, and the catch below turns that into 0.
                    customerId = results[0].CustomerId;
                }
                return customerId;

            }
            catch (Exception ex)
            {
                return customerId;
            }
        }

        /// <summary>
        /// 禁用单据
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="forbiddenModel"></param>
        /// <returns></returns>
        public static bool Forbidden(UserSession userSession, string TableName, ForbiddenModel forbiddenModel)
        {
            bool Result = false;
            try
            {
                // A null model or an empty id list throws before any database work. A model whose
                // IdCollection is null fails here with a NullReferenceException.
                if (forbiddenModel == null || forbiddenModel.IdCollection.Count == 0) throw new Exception("Id不允许为空！");
                // A table name cannot be passed as a SQL parameter, so it is checked against
                // CheckTableName's pattern before string.Format puts it into the statement.
                CheckTableName(TableName);

                using (SqlConnection sqlConnection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    string StrSql = string.Empty;
                    // Only Status 1 records the user as forbidder. Any other value takes the undo
                    // branch, which sets the forbidder to 0 but still stamps FFORBIDDATE with the
                    // current time. In both branches the Status value itself is written to
                    // FFORBIDSTATUS.
                    if (forbiddenModel.Status == 1)
                    {
                        //禁用
                        StrSql = string.Format(@"Update {0} set FFORBIDSTATUS=@ForbidStatus
                                                                ,FFORBIDDERID=@ForbidderId,FFORBIDDATE=getdate()
                                                                ,FMODIFIERID=@ForbidderId,FMODIFYDATE=getdate()
                                                                where  FID in @Ids;", TableName);
                    }
                    else
                    {
                        //取消禁用
                        StrSql = string.Format(@"Update {0} set FFORBIDSTATUS=@ForbidStatus
                                                                ,FFORBIDDERID=0,FFORBIDDATE=getdate()
                                                                ,FMODIFIERID=@ForbidderId,FMODIFYDATE=getdate()
                                                                where  FID in @Ids;", TableName);
                    }
                    // Dapper expands the Ids list for the IN clause, so ids [5, 9] become "FID in
                    // (@Ids1,@Ids2)". The user id serves as both the forbidder and the modifier.
                    int count = sqlConnection.Execute(StrSql, new { ForbidderId = userSession.UserId, ForbidStatus = forbiddenModel.Status, Ids = forbiddenModel.IdCollection });
                    // True when at least one row was updated. If none of the ids exist, the method
                    // returns false and does not throw.
                    if (count > 0) Result = true;
                }
            }
            catch (Exception ex)
            {
                // Validation errors and database errors both reach the caller.
                throw ex;
            }
            return Result;
        }

        /// <summary>
        /// 作废
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="TableName"></param>
        /// <param name="forbiddenModel"></param>
        /// <returns></returns>
        public static bool Cancel(UserSession userSession, string TableName, ForbiddenModel forbiddenModel)
        {
            bool Result = false;
            try
            {
                if (forbiddenModel == null || forbiddenModel.IdCollection.Count == 0) throw new Exception("Id不允许为空！");
                CheckTableName(TableName);

                using (SqlConnection sqlConnection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    string StrSql = string.Empty;
                    // Same layout as Forbidden on the FCANCEL columns, except that the undo branch
                    // sets FCANCELDATE to NULL instead of stamping a time.
                    if (forbiddenModel.Status == 1)
                    {
                        //作废
                        StrSql = string.Format(@"Update {0} set FCANCELSTATUS=@ForbidStatus
                                                                ,FCANCELLERID=@ForbidderId,FCANCELDATE=getdate()
                                                                ,FMODIFIERID=@ForbidderId,FMODIFYDATE=getdate()
                                                                where  FID in @Ids;", TableName);
                    }
                    else
                    {
                        //取消作废
                        StrSql = string.Format(@"Update {0} set FCANCELSTATUS=@ForbidStatus
                                                                ,FCANCELLERID=0,FCANCELDATE=null
                                                                ,FMODIFIERID=@ForbidderId,FMODIFYDATE=getdate()
                                                                where  FID in @Ids;", TableName);
                    }
                    // The returned bool only says whether some row changed; it does not say
                    // whether every id was found.
                    int count = sqlConnection.Execute(StrSql, new { ForbidderId = userSession.UserId, ForbidStatus = forbiddenModel.Status, Ids = forbiddenModel.IdCollection });
                    if (count > 0) Result = true;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return Result;
        }

        /// <summary>
        /// 审核
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="TableName"></param>
        /// <param name="forbiddenModel"></param>
        /// <returns></returns>
        public static bool Audit(UserSession userSession, string TableName, ForbiddenModel forbiddenModel)
        {
            bool Result = false;
            try
            {
                if (forbiddenModel == null || forbiddenModel.IdCollection.Count == 0) throw new Exception("Id不允许为空！");
                CheckTableName(TableName);

                using (SqlConnection sqlConnection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    string StrSql = string.Empty;
                    // Rows are matched on FWAYBILLID, not FID, so the ids are compared with
                    // waybill ids. The two branches build the same statement, and Status alone
                    // decides the value written to FAUDITSTATUS.
                    if (forbiddenModel.Status == 1)
                    {
                        //审核
                        StrSql = string.Format(@"Update {0} set FAUDITSTATUS=@ForbidStatus
                                                               
                                                                ,FMODIFIERID=@ForbidderId,FMODIFYDATE=getdate()
                                                                where  FWAYBILLID in @Ids;", TableName);
                    }
                    else
                    {
                        //取消审核
                        StrSql = string.Format(@"Update {0} set FAUDITSTATUS=@ForbidStatus
                                                              
                                                                ,FMODIFIERID=@ForbidderId,FMODIFYDATE=getdate()
                                                                where  FWAYBILLID in @Ids;", TableName);
                    }
                    // Execute counts rows, not ids, so count can differ from the number of ids
                    // passed when several rows share one FWAYBILLID.
                    int count = sqlConnection.Execute(StrSql, new { ForbidderId = userSession.UserId, ForbidStatus = forbiddenModel.Status, Ids = forbiddenModel.IdCollection });
                    if (count > 0) Result = true;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return Result;
        }

        /// <summary>
        /// 核销
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="TableName"></param>
        /// <param name="forbiddenModel"></param>
        /// <returns></returns>
        public static bool WriteOff(UserSession userSession, string TableName, ForbiddenModel forbiddenModel)
        {
            bool Result = false;
            try
            {
                if (forbiddenModel == null || forbiddenModel.IdCollection.Count == 0) throw new Exception("Id不允许为空！");
                CheckTableName(TableName);

                using (SqlConnection sqlConnection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    string StrSql = string.Empty;
                    // Both branches produce the same statement. Only FWriteOffSTATUS and the
                    // modifier columns change, and rows are matched on FID.
                    if (forbiddenModel.Status == 1)
                    {
                        //核销
                        StrSql = string.Format(@"Update {0} set FWriteOffSTATUS=@ForbidStatus
                                                                ,FMODIFIERID=@ForbidderId,FMODIFYDATE=getdate()
                                                                where  FID in @Ids;", TableName);
                    }
                    else
                    {
                        //取消核销
                        StrSql = string.Format(@"Update {0} set FWriteOffSTATUS=@ForbidStatus
                                                                ,FMODIFIERID=@ForbidderId,FMODIFYDATE=getdate()
                                                                where  FID in @Ids;", TableName);
                    }
                    int count = sqlConnection.Execute(StrSql, new { ForbidderId = userSession.UserId, ForbidStatus = forbiddenModel.Status, Ids = forbiddenModel.IdCollection });
                    if (count > 0) Result = true;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return Result;
        }

        /// <summary>
        /// 查询条件加上默认处理状态
        /// </summary>
        /// <param name="FormNumber"></param>
        /// <param name="OriginalSearchCondition"></param>
        /// <returns></returns>
        public static string GetDefaultProcessStatus(string FormNumber, ref string OriginalSearchCondition)
        {
            // An empty string is returned if the cache lookup throws; in that case the ref
            // argument is left as it was.
            string Result = string.Empty;
            try
            {
                // The per-form defaults come from CommonCache, keyed by form number; this method
                // does not query the database.
                SearchConditionModel searchConditionModel = CommonCache.GetSearchConditions(FormNumber);
                if (searchConditionModel != null && !string.IsNullOrWhiteSpace(searchConditionModel.ProcessStatus))
                {
                    // The fragment is joined with " and ", so the caller's condition must be a
                    // valid boolean SQL expression. For example "A=1" with ProcessStatus "B=0"
                    // becomes "A=1 and B=0", and the ref argument is changed as well as returned.
                    OriginalSearchCondition = OriginalSearchCondition + " and " + searchConditionModel.ProcessStatus;
                }
                Result = OriginalSearchCondition;
            }
            catch (Exception ex)
            {

            }
            return Result;
        }

        /// <summary>
        /// 查询条件加上默认关键字
        /// </summary>
        /// <param name="FormNumber"></param>
        /// <param name="OriginalSearchCondition"></param>
        /// <returns></returns>
        public static string GetKeywordsSearchCondition(string FormNumber, ref string OriginalSearchCondition)
        {
            string Result = string.Empty;
            try
            {

                // "top 1" without ORDER BY takes any one matching row if a form number has
                // several.
                string StrSql = string.Format(@"select top 1 FVALUES as Value from T_BD_SEARCHCONDITION where FFORMNUMBER =@Number;");
                List<dynamic> results = CommonDALHelper.QueryData(StrSql, new { Number = FormNumber }).ToList();
                if (results != null && results.Count > 0)
                {
                    // A NULL FVALUES casts to a null string, and the blank check then skips it.
                    string storedValue = (string)results[0].Value;
                    if (!string.IsNullOrWhiteSpace(storedValue)) OriginalSearchCondition += " and " + storedValue;
                }

                // The stored table value is appended first, then the cached KeywordsValue, each
                // behind its own " and ".
                SearchConditionModel searchConditionModel = CommonCache.GetSearchConditions(FormNumber);
                if (searchConditionModel != null && !string.IsNullOrWhiteSpace(searchConditionModel.KeywordsValue))
                {
                    OriginalSearchCondition = OriginalSearchCondition + " and " + searchConditionModel.KeywordsValue;
                }
                Result = OriginalSearchCondition;
            }
            catch (Exception ex)
            {

            }
            // On an error the result is empty, but the ref argument may already hold a fragment
            // appended before the failure.
            return Result;
        }


        /// <summary>
        /// 获取所有查询条件
        /// </summary>
        public static List<SearchConditionModel> GetAllSearchCondition()
        {
             
            string StrSql = string.Empty;
            List<SearchConditionModel> Result = new List<SearchConditionModel>();
            try
            {

                // Loads every row without a filter; this can be used to fill a cache.
                using (SqlConnection sqlConnection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    StrSql = string.Format(
                    @"select FFORMNUMBER  as FormNumber,  FVALUES as KeywordsValue,FPROCESSSTATUS as ProcessStatus  from T_BD_SEARCHCONDITION;");
                    // The column aliases match SearchConditionModel property names, which Dapper
                    // uses to map each row.
                    Result = sqlConnection.Query<SearchConditionModel>(StrSql).ToList();
                }
            }
            catch (Exception ex)
            {

            }
            // An error gives an empty list, not null, so callers can loop over the result without
            // a null check.
            return Result;
        }

        /// <summary>
        /// 获取唛头助记码
        /// </summary>
        /// <returns></returns>
        public static string GetShippingMarksMnemonicCode()
        {
            string MnemonicCode = "";
            try
            {
                using (SqlConnection sqlConnection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // Calls the stored procedure with no parameters and buffered reading, then
                    // takes the first row, if any.
                    dynamic results = sqlConnection.Query<dynamic>("P_BD_GetRandMnemonicCode", null, null, true, null, CommandType.StoredProcedure).FirstOrDefault();
                    if (results != null)
                    {
                        // The procedure's result must have a column named MnemonicCode. If it
                        // returns no rows, the result stays "".
                        MnemonicCode = results.MnemonicCode;
                    }
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
            return MnemonicCode;
        }

        /// <summary>
        /// 判断唛头是否重复
        /// </summary>
        /// <param name="Number"></param>
        /// <returns></returns>
        public static bool JudgeShippingMakrsRepeat(string Number)
        {
            bool Result = false;
            try
            {
                // Any row with the same FNUMBER counts, including the record being edited. This
                // suits new marks, while the overload below handles edits.
                string StrSql = string.Format(
                    @"select FID from  T_BD_SHIPPINGMARKS where FNUMBER=@Number  ;");
                List<dynamic> results = CommonDALHelper.QueryData(StrSql, new { Number = Number }).ToList();
                if (results != null && results.Count > 0)
                {
                    Result = true;
                }

            }
            catch (Exception ex)
            {

            }
            // An error returns false, so a failed query reads as "no duplicate".
            return Result;
        }


        /// <summary>
        /// 判断唛头是否重复
        /// </summary>
        /// <param name="Number"></param>
        /// <param name="customerId"></param>
        /// <param name="MarkId"></param>
        /// <returns></returns>
        public static bool JudgeShippingMakrsRepeat(string Number,string customerId,string MarkId)
        {
            bool Result = false;
            try
            {
                // A match counts only if it belongs to another customer and is another record.
                // With Number "A1", customerId "7" and MarkId "12", row 12 and rows of customer 7
                // are ignored, but row 30 of customer 8 returns true. The ids are strings, and SQL
                // Server converts them for the comparison.
                string StrSql = string.Format(
                    @"select FID from  T_BD_SHIPPINGMARKS where FNUMBER=@Number and FCUSTOMERID<>@customerId  and FID <>@MarkId  ;");
                List<dynamic> results = CommonDALHelper.QueryData(StrSql, new {Number= Number, customerId= customerId,MarkId= MarkId }).ToList();
                if (results != null && results.Count > 0)
                {
                    Result = true;
                }

            }
            catch (Exception ex)
            {

            }
            return Result;
        }

        /// <summary>
        /// 判断工厂是否重复
        /// </summary>
        /// <returns></returns>
        public static bool JudgePeersInfoRepeat(string CompanyName,long? PeersInfoId)
        {
            bool Result = false;
            try
            {
                string StrSql = string.Format(
                    @"select FID from  T_BD_PEERSINFO where FCOMPANYNAME=@CompanyName and FID<>@PeersInfoId;");
                // A null id becomes 0, so "FID<>0" checks every row with that company name, which
                // covers a record not yet saved.
                List<dynamic> results = CommonDALHelper.QueryData(StrSql, new { CompanyName = CompanyName, PeersInfoId = PeersInfoId??0 }).ToList();
                if (results != null && results.Count > 0)
                {
                    Result = true;
                }

            }
            catch (Exception ex)
            {

            }
            return Result;
        }


        /// <summary>
        /// 判断银行账号是否重复
        /// </summary>
        /// <param name="BankName"></param>
        /// <param name="BankAccountId"></param>
        /// <param name="CompanyId"></param>
        /// <returns></returns>
        public static bool JudgeBankAccountRepeat(string BankName, long? BankAccountId,string CompanyId)
        {
            bool Result = false;
            try
            {
                // The bank name is checked as unique only within one company. A null account id
                // becomes 0, as in the method above.
                string StrSql = string.Format(
                    @"select FID from  T_BD_BANKACCOUNT where FBANKNAME=@BankName  and FCOMPANYID=@CompanyId  and FID<>@BankAccountId;");
                List<dynamic> results = CommonDALHelper.QueryData(StrSql, new { BankName = BankName, BankAccountId = BankAccountId??0 , CompanyId=CompanyId}).ToList();
                if (results != null && results.Count > 0)
                {
                    Result = true;
                }

            }
            catch (Exception ex)
            {

            }
            return Result;
        }
        /// <summary>
        /// 判断客户信控是否重复
        /// </summary>
        /// <param name="CustomerId"></param>
        /// <param name="CustomerCreditId"></param>
        /// <returns></returns>
        public static bool JudgeCustomerCreditRepeat(long? CustomerId, long? CustomerCreditId)
        {
            bool Result = false;
            try
            {
                string StrSql = string.Format(
                    @"select FID from  T_BD_CUSTOMERCREDIT where FCUSTOMERID=@CustomerId and FID<>@CustomerCreditId;");
                // A null CustomerId becomes 0, so the check then looks for rows whose FCUSTOMERID
                // is 0.
                List<dynamic> results = CommonDALHelper.QueryData(StrSql, new { CustomerId = CustomerId??0, CustomerCreditId = CustomerCreditId ?? 0 }).ToList();
                if (results != null && results.Count > 0)
                {
                    Result = true;
                }

            }
            catch (Exception ex)
            {

            }
            return Result;
        }


        /// <summary>
        /// 获取核销单流水
        /// </summary>
        /// <param name="sqlConnection"></param>
        /// <param name="dbTransaction"></param>
        /// <returns></returns>

        public static long GetWriteOffSeq(SqlConnection sqlConnection, IDbTransaction dbTransaction)
        {
            long Result = 0;
            try
            {
                // The identity column of Z_AR_WRITEOFFRECORDS serves as a counter. Each call
                // inserts a row, reads SCOPE_IDENTITY and then deletes all rows, so the table
                // stays empty while the identity keeps growing. SQL Server does not roll back
                // identity values, so a rolled-back transaction leaves a gap in the numbers.
                string StrSql = string.Format(
                    @"insert Z_AR_WRITEOFFRECORDS(FVALUE) values('Values');SELECT SCOPE_IDENTITY() as Id;delete Z_AR_WRITEOFFRECORDS;");
                // With a transaction, the statements run inside the caller's unit of work. The
                // connection belongs to the caller and is not disposed here.
                if (dbTransaction == null) Result = sqlConnection.QueryFirst<long>(StrSql);
                else Result = sqlConnection.QueryFirst<long>(StrSql, null, dbTransaction);

            }
            catch (Exception ex)
            {
                throw ex;
            }
            return Result;
        }


        /// <summary>
        /// 判断海运价格表是否重复
        /// </summary>
        /// <param name="Id"></param>
        /// <param name="ChannelId"></param>
        /// <returns></returns>
        public static bool JudgeMarineShippingPriceListRepeat(long? Id, long? ChannelId)
        {
            bool Result = false;
            try
            {
                // Only lists with FFORBIDSTATUS=0 count, so a forbidden list on the same channel
                // does not block a new one. A null Id becomes 0, so every active list on the
                // channel is checked.
                string StrSql = string.Format(
                    @"select FID from  T_BD_MARINEPSHIPPINGPRICELIST where FCHANNELID=@ChannelId and FID<>@Id and FFORBIDSTATUS=0;");
                List<dynamic> results = CommonDALHelper.QueryData(StrSql, new { ChannelId = ChannelId ?? 0, Id = Id ?? 0 }).ToList();
                if (results != null && results.Count > 0)
                {
                    Result = true;
                }

            }
            catch (Exception ex)
            {

            }
            return Result;
        }

        /// <summary>
        /// 判断空运价格表是否重复
        /// </summary>
        /// <param name="Id"></param>
        /// <param name="ChannelId"></param>
        /// <returns></returns>
        public static bool JudgeAirShippingPriceListRepeat(long? Id, long? ChannelId)
        {
            bool Result = false;
            try
            {
                // Same rule as the sea-freight check, applied to T_BD_AIRCOSTPRICELIST.
                string StrSql = string.Format(
                    @"select FID from  T_BD_AIRCOSTPRICELIST where FCHANNELID=@ChannelId and FID<>@Id and FFORBIDSTATUS=0;");
                List<dynamic> results = CommonDALHelper.QueryData(StrSql, new { ChannelId = ChannelId ?? 0, Id = Id ?? 0 }).ToList();
                if (results != null && results.Count > 0)
                {
                    Result = true;
                }

            }
            catch (Exception ex)
            {

            }
            return Result;
        }
        /// <summary>
        /// base64转换成图片
        /// </summary>
        /// <param name="imageBase"></param>
        /// <returns></returns>
        public static System.Drawing.Bitmap ImageBase64ConvertBitMap(string imageBase)
        {
            // Convert.FromBase64String throws FormatException on invalid input, and the exception
            // goes to the caller.
            byte[] bt = Convert.FromBase64String(imageBase);//转换为字节数组  
            // The stream is not disposed here: GDI+ needs the source stream to stay open for the
            // whole life of the Bitmap.
            MemoryStream ms = new MemoryStream(bt);
            // The caller owns the returned Bitmap and should dispose it when done.
            System.Drawing.Bitmap bmpReturn = new System.Drawing.Bitmap(ms); //转换为图片  
            return bmpReturn;
        }

        /// <summary>
        /// 校验表名
        /// </summary>
        /// <param name="TableName"></param>
        private static void CheckTableName(string TableName)
        {
            // Only word characters, dots and square brackets are allowed, so "dbo.[T_BD_X]"
            // passes, while names with spaces, quotes, semicolons or dashes throw. In .NET, \w
            // also matches Unicode letters and digits.
            if (string.IsNullOrWhiteSpace(TableName) || !Regex.IsMatch(TableName, @"^[\w\.\[\]]+$"))
                throw new Exception("表名不合法！");
        }


    }
}
