/*
 * Runs SQL text that callers build, and builds save and delete statements from DataTables. Each
 * call opens its own connection from the configured connection string. TurnBatchInserOrUpdateSql
 * reads the target table's columns with a top 0 query through Query. It keeps the DataTable
 * columns that also exist there, checks their names with CheckName and quotes each value with
 * SqlValue. The text it returns can be run by ExecuteSQL, which wraps all its statements in one
 * transaction, and TurnDeleteData builds a delete by FID in the same way.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using MIROVIA.Services.YN.Library;

namespace MIROVIA.Services.YN.DAL.ToolClass
{
    /// <summary>
    /// 直接执行 SQL 文本的帮助类（SQL 由调用方拼好，值已由调用方转义）
    /// </summary>
    public class SqlHelper
    {
        /// <summary>
        /// 执行一段 SQL（可含多条语句，在一个事务中执行），返回所有语句影响的行数之和；空白 SQL 不执行，返回 0
        /// </summary>
        /// <param name="StrSql"></param>
        /// <returns></returns>
        public static int ExecuteSQL(string StrSql)
        {
            int Result = 0;
            // Blank text returns 0 without opening a connection.
            if (string.IsNullOrWhiteSpace(StrSql)) return Result;
            try
            {
                using (SqlConnection sqlConnection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    sqlConnection.Open();
                    // If any statement fails, Commit is never reached, and disposing the
                    // transaction rolls back every statement in the batch.
                    using (SqlTransaction trans = sqlConnection.BeginTransaction())
                    {
                        using (SqlCommand sqlCommand = new SqlCommand(StrSql, sqlConnection, trans))
                        {
                            Result = sqlCommand.ExecuteNonQuery();
                        }
                        trans.Commit();
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return Result;
        }

        /// <summary>
        /// 执行查询，每个结果集对应返回值中的一个表
        /// </summary>
        /// <param name="StrSql"></param>
        /// <returns></returns>
        public static DataSet Query(string StrSql)
        {
            DataSet Result = new DataSet();
            try
            {
                using (SqlConnection sqlConnection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    using (SqlDataAdapter sqlDataAdapter = new SqlDataAdapter(StrSql, sqlConnection))
                    {
                        // Fill opens and closes the connection itself and adds one table per
                        // result set. SQL that returns no result set leaves the DataSet with no
                        // tables.
                        sqlDataAdapter.Fill(Result);
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return Result;
        }

        /// <summary>
        /// 简单查询：select 字段 from 表 where 1=1 条件 [group by 分组] [order by 排序]
        /// </summary>
        /// <param name="TableName">表名（也可以是带别名的子查询或关联）</param>
        /// <param name="Condition">以 and 开头的条件，可为空</param>
        /// <param name="SelectField">查询字段，为空时取 *</param>
        /// <param name="OrderBy">排序，为空时不排序</param>
        /// <param name="GroupBy">分组，为空时不分组</param>
        /// <returns></returns>
        public static DataTable SimpleSearch(string TableName, string Condition, string SelectField, string OrderBy, string GroupBy)
        {
            StringBuilder StrSql = new StringBuilder();
            // Condition is appended verbatim after "where 1=1", so it must begin with "and".
            // Example: an empty SelectField with " and FSTATUS='1'" gives "select * from T where
            // 1=1  and FSTATUS='1'".
            StrSql.AppendFormat("select {0} from {1} where 1=1 {2}",
                string.IsNullOrWhiteSpace(SelectField) ? "*" : SelectField, TableName, Condition ?? string.Empty);
            if (!string.IsNullOrWhiteSpace(GroupBy)) StrSql.AppendFormat(" group by {0}", GroupBy);
            if (!string.IsNullOrWhiteSpace(OrderBy)) StrSql.AppendFormat(" order by {0}", OrderBy);
            DataSet dataSet = Query(StrSql.ToString());
            // The table count is checked because a statement that returns no rows set leaves the
            // DataSet with no tables.
            return dataSet.Tables.Count > 0 ? dataSet.Tables[0] : new DataTable();
        }

        /// <summary>
        /// 把表中的行转成保存语句（表名取 DataTable.TableName）：FID 有值的行更新；没有值的行先在这里新增（取得 FID），
        /// 再同其它行一样生成更新语句；只处理表中有的列，FID 不写入；Ids 返回各行的 FID（逗号分隔）。字符值以 N'' 写入
        /// </summary>
        /// <param name="dt"></param>
        /// <param name="Ids"></param>
        /// <returns></returns>
        public static string TurnBatchInserOrUpdateSql(DataTable dt, out string Ids)
        {
            Ids = string.Empty;
            // This overload uses the N prefix and inserts new rows at once, so Ids also covers the
            // new rows.
            return TurnBatchInserOrUpdateSql(dt, ref Ids, "N", true);
        }

        /// <summary>
        /// 把表中的行转成保存语句（表名取 DataTable.TableName）：FID 有值的行更新，没有值的行新增；
        /// 只处理表中有的列，FID 不写入；Ids 返回被更新行的 FID（逗号分隔）
        /// </summary>
        /// <param name="dt"></param>
        /// <param name="Ids"></param>
        /// <param name="StrPrefix">字符值的前缀，传 N 时写成 N'...'</param>
        /// <returns></returns>
        public static string TurnBatchInserOrUpdateSql(DataTable dt, ref string Ids, string StrPrefix)
        {
            // New rows only become insert statements in the returned text, so Ids lists only rows
            // that already had an FID.
            return TurnBatchInserOrUpdateSql(dt, ref Ids, StrPrefix, false);
        }

        /// <param name="InsertNow">为 true 时新增的行当即写入并取回 FID，返回的语句里改为按 FID 更新</param>
        private static string TurnBatchInserOrUpdateSql(DataTable dt, ref string Ids, string StrPrefix, bool InsertNow)
        {
            StringBuilder StrSql = new StringBuilder();
            List<string> lstIds = new List<string>();
            try
            {
                if (dt == null) throw new Exception("没有要保存的数据！");
                dt.TableName = (dt.TableName ?? string.Empty).Trim();
                CheckName(dt.TableName);
                // The top 0 query returns the table's column schema with no rows. The table name
                // is validated first because it is spliced into that query.
                DataColumnCollection tableColumns = Query(string.Format("select top 0 * from {0}", dt.TableName)).Tables[0].Columns;
                // DataTable columns missing from the database table are ignored without error, and
                // FID is never written in any letter case.
                List<DataColumn> columns = dt.Columns.Cast<DataColumn>()
                    .Where(c => tableColumns.Contains(c.ColumnName)
                        && !string.Equals(c.ColumnName, "FID", StringComparison.OrdinalIgnoreCase))
                    .ToList();
                columns.ForEach(c => CheckName(c.ColumnName));
                // Without an FID column, every row counts as new.
                DataColumn idColumn = dt.Columns.Cast<DataColumn>().FirstOrDefault(c => string.Equals(c.ColumnName, "FID", StringComparison.OrdinalIgnoreCase));

                foreach (DataRow dr in dt.Rows)
                {
                    if (dr.RowState == DataRowState.Deleted) continue;
                    if (columns.Count == 0) continue;
                    // DBNull converts to an empty string, so a row with a null FID is also treated
                    // as new.
                    string id = idColumn == null ? string.Empty : Convert.ToString(dr[idColumn]).Trim();
                    if (string.IsNullOrWhiteSpace(id) || id == "0")
                    {
                        string insert = string.Format("insert {0}({1}) values({2});", dt.TableName,
                            string.Join(",", columns.Select(c => c.ColumnName)),
                            string.Join(",", columns.Select(c => SqlValue(dr[c], StrPrefix))));
                        if (!InsertNow)
                        {
                            StrSql.Append(insert);
                            continue;
                        }
                        // The insert runs now on its own connection, outside any transaction used
                        // later for the returned text. The row then gets an update that writes the
                        // same values again. If no identity value comes back, the empty id fails
                        // the parse below.
                        id = Convert.ToString(Query(insert + "select SCOPE_IDENTITY();").Tables[0].Rows[0][0]);
                    }
                    // Parsing the id keeps the spliced FID numeric. A bad FID aborts the whole
                    // build.
                    if (!long.TryParse(id, out long lId)) throw new Exception(string.Format("FID:{0}不正确！", id));
                    // Example: columns FNAME and FQTY with FID 7 give "update T set
                    // FNAME=N'a',FQTY=N'3' where FID=7;". Numbers are quoted as well.
                    StrSql.AppendFormat("update {0} set {1} where FID={2};", dt.TableName,
                        string.Join(",", columns.Select(c => string.Format("{0}={1}", c.ColumnName, SqlValue(dr[c], StrPrefix)))), lId);
                    lstIds.Add(lId.ToString());
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            // Ids is set only after every row has been processed.
            Ids = string.Join(",", lstIds.ToArray());
            return StrSql.ToString();
        }

        /// <summary>
        /// 生成按 FID 删除的语句（Ids 逗号分隔，只保留数字）
        /// </summary>
        /// <param name="Ids"></param>
        /// <param name="TableName"></param>
        /// <returns></returns>
        public static string TurnDeleteData(string Ids, string TableName)
        {
            CheckName(TableName);
            // Entries are trimmed, single quotes are stripped, and non-numeric entries are
            // dropped. Example: "1,'2',x" gives "delete from T where FID in (1,2);".
            List<string> lstIds = (Ids ?? string.Empty).Split(',')
                .Select(a => a.Trim().Trim('\''))
                .Where(a => long.TryParse(a, out long lId))
                .ToList();
            if (lstIds.Count == 0) throw new Exception("没有要删除的数据！");
            return string.Format("delete from {0} where FID in ({1});", TableName, string.Join(",", lstIds.ToArray()));
        }

        /// <summary>
        /// 值转成 SQL 文本：空值和空字符串写 null，其余写成带引号的字符串
        /// </summary>
        /// <param name="Value"></param>
        /// <param name="StrPrefix"></param>
        /// <returns></returns>
        private static string SqlValue(object Value, string StrPrefix)
        {
            if (Value == null || Value == DBNull.Value) return "null";
            // Dates use a fixed yyyy-MM-dd HH:mm:ss pattern, so the text does not depend on the
            // current culture's date format.
            string str = Value is DateTime ? ((DateTime)Value).ToString("yyyy-MM-dd HH:mm:ss") : Convert.ToString(Value);
            // An empty string is written as null, so an empty text value cannot be stored.
            if (string.IsNullOrEmpty(str)) return "null";
            // Single quotes are doubled, so O'Neil becomes N'O''Neil' with the N prefix.
            return string.Format("{0}'{1}'", StrPrefix ?? string.Empty, str.Replace("'", "''"));
        }

        /// <summary>
        /// 校验表名或列名（名称拼进 SQL，只允许字母、数字、下划线、点和方括号）
        /// </summary>
        /// <param name="Name"></param>
        public static void CheckName(string Name)
        {
            // \w also matches non-Latin letters. Names such as dbo.[T_X] pass, while spaces,
            // commas and parentheses are rejected.
            if (string.IsNullOrWhiteSpace(Name) || !Regex.IsMatch(Name, @"^[\w\.\[\]]+$"))
                throw new Exception(string.Format("名称{0}不合法！", Name));
        }
    }
}
