/*
 * Provides Dapper data-access helpers that each open their own SQL Server connection from
 * ConfigHelper; the exception is the log writer, which can use a caller's connection and
 * transaction. They cover dynamic queries, duplicate checks on names and numbers, operation-log
 * inserts, per-salesperson customer codes generated inside a transaction, support-info id lookup
 * by code or name, and filtered reads of peers, exchange rates and support info. Duplicate checks
 * and the id lookup go through QueryData; the peers and support-info reads take filter text from
 * CommonFunctionHelper.GetSearchFormate and bind the model itself as parameters. Errors are
 * rethrown to the caller.
 */
using Dapper;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Data.SqlClient;
using MIROVIA.Services.YN.Model;
using MIROVIA.Services.YN.Library;

namespace MIROVIA.Services.YN.DAL
{
    /// <summary>
    /// 公共数据访问（禁用、关键字条件等继承自 CommonFunctionDALHelper）
    /// </summary>
    public class CommonDALHelper : CommonFunctionDALHelper
    {
        /// <summary>
        /// 查询数据
        /// </summary>
        /// <param name="StrSql"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        public static IEnumerable<dynamic> QueryData(string StrSql, object param = null)
        {
            using (SqlConnection sqlConnection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
            {
                // ToList reads every row while the connection is still open; each row is a dynamic
                // object keyed by column name.
                return sqlConnection.Query(StrSql, param).ToList();
            }
        }

        /// <summary>
        /// 判断配载渠道名称是否重复
        /// </summary>
        /// <param name="Name"></param>
        /// <param name="Id"></param>
        /// <returns></returns>
        public static bool JudgeLoadingChannelsRepeat(string Name, long? Id)
        {
            // Id excludes the record being edited; a null Id becomes 0, so a new record is
            // compared against every row whose FID is not 0.
            string StrSql = @"select FID from T_BD_LOADINGCHANNELS where FNAME=@Name and FID<>@Id;";
            List<dynamic> results = QueryData(StrSql, new { Name = Name, Id = Id ?? 0 }).ToList();
            return results.Count > 0;
        }

        /// <summary>
        /// 写操作日志
        /// </summary>
        /// <param name="operationLogModel">日志</param>
        /// <param name="conn">已有连接（为空时新开连接）</param>
        /// <param name="trans">事务（为空时不在事务中）</param>
        /// <returns></returns>
        public static bool WriteOperateLog(OperationLogModel operationLogModel, IDbConnection conn = null, IDbTransaction trans = null)
        {
            // Wraps the single log in a list and defers to WriteOperateLog_E, so a null log is
            // filtered out the same way as in a batch.
            return WriteOperateLog_E(new List<OperationLogModel>() { operationLogModel }, conn, trans);
        }

        /// <summary>
        /// 批量写操作日志
        /// </summary>
        /// <param name="operationLogModels">日志集合</param>
        /// <param name="conn">已有连接（为空时新开连接）</param>
        /// <param name="trans">事务（为空时不在事务中）</param>
        /// <returns></returns>
        public static bool WriteOperateLog(IEnumerable<OperationLogModel> operationLogModels, IDbConnection conn = null, IDbTransaction trans = null)
        {
            return WriteOperateLog_E(operationLogModels, conn, trans);
        }

        /// <summary>
        /// 批量写操作日志到 T_SYS_OPERATIONLOG：传入连接和事务时随调用方一起提交或回滚，
        /// 写入失败时抛出异常
        /// </summary>
        /// <param name="operationLogModels">日志集合</param>
        /// <param name="conn">已有连接（为空时新开连接）</param>
        /// <param name="trans">事务（为空时新开连接写入：调用方的连接上可能另有事务）</param>
        /// <returns></returns>
        public static bool WriteOperateLog_E(IEnumerable<OperationLogModel> operationLogModels, IDbConnection conn, IDbTransaction trans)
        {
            bool Result = false;
            try
            {
                // A null collection and null entries are dropped; with nothing left the method
                // returns false without touching the database.
                List<OperationLogModel> logs = operationLogModels == null ? new List<OperationLogModel>() : operationLogModels.Where(a => a != null).ToList();
                if (logs.Count == 0) return Result;
                string StrSql = @"insert T_SYS_OPERATIONLOG(FUSERID,FBILLID,FTABLENAME,FOPERATEDATE,FOPERATETYPE,FCONTENTS,FJSONDATA,FREMARKS)
                                                values(@UserId,@BillId,@TableName,@OperateDate,@OperateType,@Contents,@JsonData,@Remarks);";
                // OperateDate 由调用方以 DateTime.Now.ToString() 传入（当前区域格式），按同一区域解析后以日期写入；解析不了时取当前时间
                var param = logs.Select(a => new
                {
                    UserId = a.UserId,
                    BillId = a.BillId,
                    TableName = a.TableName,
                    OperateDate = DateTime.TryParse(a.OperateDate, out DateTime operateDate) ? operateDate : DateTime.Now,
                    OperateType = a.OperateType,
                    Contents = a.Contents,
                    JsonData = a.JsonData,
                    Remarks = a.Remarks
                }).ToList();
                int count = 0;
                // The caller's connection is used only when both connection and transaction are
                // given; if either is missing, a fresh connection is opened and these logs commit
                // on their own even if the caller later rolls back.
                if (conn == null || trans == null)
                {
                    using (SqlConnection sqlConnection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                    {
                        // Dapper runs the insert once per list item; Result is true when at least
                        // one row is reported.
                        count = sqlConnection.Execute(StrSql, param);
                    }
                }
                else
                {
                    count = conn.Execute(StrSql, param, trans);
                }
                Result = count > 0;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return Result;
        }

        /// <summary>
        /// 生成客户代码：业务员编码 + 该业务员的客户流水号（至少4位）；
        /// 每次调用流水号加1，跳过已被客户占用的代码
        /// </summary>
        /// <param name="SaleerId">业务员Id（0 表示无业务员）</param>
        /// <returns></returns>
        public static string GetCustomerNumber(long SaleerId)
        {
            string Number = string.Empty;
            try
            {
                using (SqlConnection sqlConnection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // Opened explicitly because BeginTransaction needs an open connection; the
                    // serial read, code checks and serial update all run in this one transaction.
                    if (sqlConnection.State == ConnectionState.Closed) sqlConnection.Open();
                    using (IDbTransaction trans = sqlConnection.BeginTransaction())
                    {
                        string Prefix = string.Empty;
                        if (SaleerId > 0)
                        {
                            // No salesperson, or a salesperson without a staff number, gives an
                            // empty prefix, so the code is the bare padded serial.
                            Prefix = sqlConnection.QueryFirstOrDefault<string>(@"select FNUMBER from T_BD_STAFF where FID=@SaleerId;", new { SaleerId = SaleerId }, trans);
                        }
                        Prefix = (Prefix ?? string.Empty).Trim();

                        // -1 marks a salesperson with no serial row yet; the row is created at 0
                        // so the update below has a row to change.
                        long SerialNo = sqlConnection.QueryFirstOrDefault<long?>(@"select FSERIALNO from T_BD_CUSTOMER_SERIAL where FSALEERID=@SaleerId;", new { SaleerId = SaleerId }, trans) ?? -1;
                        if (SerialNo < 0)
                        {
                            SerialNo = 0;
                            sqlConnection.Execute(@"insert T_BD_CUSTOMER_SERIAL(FSALEERID,FSERIALNO) values(@SaleerId,0);", new { SaleerId = SaleerId }, trans);
                        }
                        // 流水号递增，直到得到一个未被客户使用的代码
                        do
                        {
                            // With prefix "S01" and stored serial 7 the first try is "S010008"; if
                            // a customer already has it, "S010009" follows and 9 is saved. PadLeft
                            // only widens, so serial 12345 gives "S0112345".
                            SerialNo++;
                            Number = Prefix + SerialNo.ToString().PadLeft(4, '0');
                        }
                        while (sqlConnection.QueryFirstOrDefault<long?>(@"select top 1 FID from T_BD_CUSTOMER where FNUMBER=@Number;", new { Number = Number }, trans) != null);

                        // The last serial tried is saved, so skipped codes are not offered again;
                        // the commit makes the number and serial change visible together.
                        sqlConnection.Execute(@"update T_BD_CUSTOMER_SERIAL set FSERIALNO=@SerialNo where FSALEERID=@SaleerId;", new { SerialNo = SerialNo, SaleerId = SaleerId }, trans);
                        trans.Commit();
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return Number;
        }

        /// <summary>
        /// 按辅助资料类别编码和编码或名称取辅助资料Id，找不到时报错
        /// </summary>
        /// <param name="TypeNumber">辅助资料类别编码，如 GX（柜型）</param>
        /// <param name="Value">辅助资料的编码或名称</param>
        /// <param name="TypeName">类别名称，用于提示</param>
        /// <returns></returns>
        public static long GetSupporInfoId(string TypeNumber, string Value, string TypeName)
        {
            long Result = 0;
            try
            {
                // Matches either code or name within the type; ordering by ForbidStatus then Id
                // puts rows with ForbidStatus 0, the value the cache treats as not disabled, ahead
                // of disabled rows with the same code or name.
                string StrSql = @"select top 1 Id from V_BD_SupportInfo
                                        where SupporInfoTypeNumber=@TypeNumber and (Number=@Value or Name=@Value)
                                        order by ForbidStatus,Id;";
                List<dynamic> results = QueryData(StrSql, new { TypeNumber = TypeNumber, Value = (Value ?? string.Empty).Trim() }).ToList();
                // The message shows Value as passed, before trimming, labelled with TypeName.
                if (results.Count == 0) throw new Exception(string.Format("{0}:{1}不存在，请核查！", TypeName, Value));
                // Id arrives as a dynamic column value, so Convert.ToInt64 turns whatever numeric
                // type the view returns into long.
                Result = Convert.ToInt64(results[0].Id);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return Result;
        }

        /// <summary>
        /// 判断仓库编码是否重复
        /// </summary>
        /// <param name="Number"></param>
        /// <param name="Id"></param>
        /// <returns></returns>
        public static bool JudgeStockRepeat(string Number, long? Id)
        {
            // Same rule as the loading-channel check: Id excludes the edited row, and null
            // compares against every row whose FID is not 0.
            string StrSql = @"select FID from T_BD_STOCK where FNUMBER=@Number and FID<>@Id;";
            List<dynamic> results = QueryData(StrSql, new { Number = Number, Id = Id ?? 0 }).ToList();
            return results.Count > 0;
        }

        /// <summary>
        /// 查询同行（发货公司）信息，按实体中有值的属性过滤
        /// </summary>
        /// <param name="peersInfoModel"></param>
        /// <returns></returns>
        public static List<PeersInfoModel> QueryPeersInfo(PeersInfoModel peersInfoModel)
        {
            List<PeersInfoModel> Result = new List<PeersInfoModel>();
            try
            {
                // A null model is replaced by an empty one so the filter builder and parameter
                // binding still have an object.
                if (peersInfoModel == null) peersInfoModel = new PeersInfoModel();
                SearchFormateModel searchFormateModel = CommonFunctionHelper.GetSearchFormate(peersInfoModel);
                string sqlWhere = " 1=1 ";
                // When the filter builder reports a key field, the model's Id binds to @Id;
                // QueryField text is appended as is, and its @names bind to same-named model
                // properties because the model is the parameter object.
                if (!string.IsNullOrWhiteSpace(searchFormateModel.PKField)) sqlWhere += " and Id=@Id";
                if (!string.IsNullOrWhiteSpace(searchFormateModel.QueryField)) sqlWhere += " and " + searchFormateModel.QueryField;
                using (SqlConnection sqlConnection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    string StrSql = string.Format(@"select Id,CustomerId,CompanyId,CompanyName,CompanyLogo,ShipToAddr,ShipToTel,IsShow,Remarks
                                                from V_BD_PeersInfo where {0} order by Id;", sqlWhere);
                    Result = sqlConnection.Query<PeersInfoModel>(StrSql, peersInfoModel).ToList();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return Result;
        }

        /// <summary>
        /// 查询汇率：按币别Id和目标币别编码取有效汇率，最新的在前
        /// </summary>
        /// <param name="rateModel"></param>
        /// <param name="userSession"></param>
        /// <returns></returns>
        public static List<RateModel> QueryRate(RateModel rateModel, UserSession userSession)
        {
            List<RateModel> Result = new List<RateModel>();
            try
            {
                if (rateModel == null) rateModel = new RateModel();
                // Disabled rates are always excluded; currency Id filters only when above 0, and
                // the target currency code only when non-blank.
                string sqlWhere = " a.FFORBIDSTATUS=0 ";
                if (rateModel.CurrencyId != null && rateModel.CurrencyId > 0) sqlWhere += " and a.FCURRENCYID=@CurrencyId";
                if (!string.IsNullOrWhiteSpace(rateModel.ExchangeCurrencyNumber)) sqlWhere += " and c.FNUMBER=@ExchangeCurrencyNumber";
                using (SqlConnection sqlConnection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // Left joins keep rates whose currency rows are missing, with null codes and
                    // names; ordering by newest creation date, then highest FID, puts the current
                    // rate first.
                    string StrSql = string.Format(@"select a.FID as Id,a.FCURRENCYID as CurrencyId,b.FNUMBER as CurrencyNumber,b.FNAME as CurrencyName
                                                    ,a.FEXCHANGECURRENCYID as ExchangeCurrencyId,c.FNUMBER as ExchangeCurrencyNumber,c.FNAME as ExchangeCurrencyName
                                                    ,a.FEXCHANGERATE as ExchangeRate,a.FCREATEDATE as CreateDate
                                                from T_BD_EXCHANGERATE a
                                                left join T_BD_CURRENCY b on a.FCURRENCYID=b.FID
                                                left join T_BD_CURRENCY c on a.FEXCHANGECURRENCYID=c.FID
                                                where {0} order by a.FCREATEDATE desc,a.FID desc;", sqlWhere);
                    Result = sqlConnection.Query<RateModel>(StrSql, new { CurrencyId = rateModel.CurrencyId, ExchangeCurrencyNumber = rateModel.ExchangeCurrencyNumber }).ToList();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return Result;
        }

        /// <summary>
        /// 查询辅助资料，按实体中有值的属性过滤
        /// </summary>
        /// <param name="supportInfoModel"></param>
        /// <param name="userSession"></param>
        /// <returns></returns>
        public static List<SupportInfoModel> QuerySupportInfo(SupportInfoModel supportInfoModel, UserSession userSession)
        {
            List<SupportInfoModel> Result = new List<SupportInfoModel>();
            try
            {
                if (supportInfoModel == null) supportInfoModel = new SupportInfoModel();
                // Same filter building as QueryPeersInfo, against V_BD_SupportInfo; unlike
                // CommonCache, this reads the view on every call and returns disabled entries
                // unless the filter excludes them.
                SearchFormateModel searchFormateModel = CommonFunctionHelper.GetSearchFormate(supportInfoModel);
                string sqlWhere = " 1=1 ";
                if (!string.IsNullOrWhiteSpace(searchFormateModel.PKField)) sqlWhere += " and Id=@Id";
                if (!string.IsNullOrWhiteSpace(searchFormateModel.QueryField)) sqlWhere += " and " + searchFormateModel.QueryField;
                using (SqlConnection sqlConnection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    string StrSql = string.Format(@"select Id,Number,Name,EName,Code,IsDefault,Remarks,Seq,SupportInfoTypeId,SupporInfoTypeNumber,SupportInfoTypeName,ForbidStatus
                                                from V_BD_SupportInfo where {0} order by Seq,Id;", sqlWhere);
                    Result = sqlConnection.Query<SupportInfoModel>(StrSql, supportInfoModel).ToList();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return Result;
        }
    }
}
