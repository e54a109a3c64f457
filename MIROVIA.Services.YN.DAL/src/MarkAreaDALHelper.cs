/*
 * Maintains T_BD_MARKS_AREA rows that tie a mark to a storage area within a warehouse, allowing a
 * mark at most once per warehouse id, with a null warehouse treated as 0. Single add, modify and
 * delete, a filtered read joined to T_BD_WAREHOUSE for the warehouse name, and batch add and
 * delete each open their own connection; modify and both batch methods run their checks and writes
 * in one transaction. Every failure is logged; the query rethrows it, and the other methods wrap
 * it in a new exception whose message is a Chinese operation prefix plus the original message.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Data.SqlClient;
using Dapper;
using MIROVIA.Services.YN.Library;
using MIROVIA.Services.YN.Model;

namespace MIROVIA.Services.YN.DAL
{
    /// <summary>
    /// 唛头与库区的关联（T_BD_MARKS_AREA）：一个仓库里，一个唛头的货放在一个库区。
    /// 同一仓库内唛头不允许重复关联。
    /// </summary>
    public class MarkAreaDALHelper
    {
        private static readonly ILog logger = LogManager.GetLogger("logger");

        #region 添加

        /// <summary>
        /// 添加一条唛头与库区的关联
        /// </summary>
        /// <param name="markAreaModel">StockId（仓库，可空）、Mark、Area 必填</param>
        /// <returns></returns>
        public static bool AddMarkArea(MarkAreaModel markAreaModel)
        {
            try
            {
                if (markAreaModel == null) throw new Exception("数据不能为空");
                if (string.IsNullOrWhiteSpace(markAreaModel.Mark)) throw new Exception("唛头不能为空");
                if (string.IsNullOrWhiteSpace(markAreaModel.Area)) throw new Exception("库区不能为空");
                // Trimmed in place, so the caller's model holds the trimmed values afterwards.
                markAreaModel.Mark = markAreaModel.Mark.Trim();
                markAreaModel.Area = markAreaModel.Area.Trim();

                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // isnull maps stored nulls to 0, and a null StockId is sent as 0, so "no
                    // warehouse" is one bucket for both the duplicate check and the insert.
                    string sql_check = @"select FID from T_BD_MARKS_AREA where FMARK=@Mark and isnull(FSTOCKID,0)=@StockId;";
                    List<long> exist = conn.Query<long>(sql_check, new { Mark = markAreaModel.Mark, StockId = markAreaModel.StockId ?? 0 }).ToList();
                    if (exist.Count > 0)
                        throw new Exception("唛头" + markAreaModel.Mark + "在该仓库已关联库区，新增失败!");

                    // SCOPE_IDENTITY returns the id generated by this insert in the same batch; 0
                    // or less is treated as a failed insert.
                    string sql = @"insert T_BD_MARKS_AREA(FSTOCKID,FMARK,FAREA) values(@StockId,@Mark,@Area);SELECT SCOPE_IDENTITY();";
                    long id = conn.QueryFirstOrDefault<long>(sql, new { StockId = markAreaModel.StockId ?? 0, Mark = markAreaModel.Mark, Area = markAreaModel.Area });
                    if (id <= 0)
                    {
                        logger.Error("Insert MarkArea result 0 , SQL: " + sql);
                        throw new Exception("Insert MarkArea not succes, result 0");
                    }
                    return true;
                }
            }
            catch (Exception ex)
            {
                logger.Error("Catch error: ", ex);
                // Validation and database messages come back under the same prefix, so the caller
                // sees, for example, the duplicate-mark text after it.
                throw new Exception("添加失败,Error:" + ex.Message);
            }
        }

        #endregion 添加

        #region 更新

        /// <summary>
        /// 修改唛头与库区的关联（Id 必填；Mark、Area、StockId 有值的才改）
        /// </summary>
        /// <param name="markAreaModel"></param>
        /// <returns></returns>
        public static bool ModifyMarkArea(MarkAreaModel markAreaModel)
        {
            IDbTransaction transaction = null;
            try
            {
                if (markAreaModel == null) throw new Exception("数据不能为空");
                if (markAreaModel.Id == null || markAreaModel.Id <= 0) throw new Exception("更新时不能没有主键！");
                // A null Mark or Area keeps the stored value; a present but blank value is refused
                // instead of clearing the field.
                if (markAreaModel.Mark != null && string.IsNullOrWhiteSpace(markAreaModel.Mark)) throw new Exception("唛头不能为空");
                if (markAreaModel.Area != null && string.IsNullOrWhiteSpace(markAreaModel.Area)) throw new Exception("库区不能为空");

                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (conn.State == ConnectionState.Closed) conn.Open();
                    transaction = conn.BeginTransaction();

                    // The stored row, read inside the transaction, supplies every field the
                    // request leaves null.
                    MarkAreaModel stored = conn.QueryFirstOrDefault<MarkAreaModel>(
                        @"select FID Id,FSTOCKID StockId,FMARK Mark,FAREA Area from T_BD_MARKS_AREA where FID=@Id;",
                        new { Id = markAreaModel.Id }, transaction);
                    if (stored == null) throw new Exception("要修改的关联不存在！");

                    string mark = markAreaModel.Mark != null ? markAreaModel.Mark.Trim() : stored.Mark;
                    string area = markAreaModel.Area != null ? markAreaModel.Area.Trim() : stored.Area;
                    // Request StockId wins, then the stored one, then 0; with stored Mark A, Area
                    // 1, StockId 5 and a request with only Area 2, the row becomes Mark A, Area 2,
                    // StockId 5.
                    long stockId = markAreaModel.StockId ?? stored.StockId ?? 0;

                    // Checks the merged values while excluding this row, so moving a link to
                    // another warehouse fails if that warehouse already links the same mark.
                    List<long> exist = conn.Query<long>(@"select FID from T_BD_MARKS_AREA where FMARK=@Mark and isnull(FSTOCKID,0)=@StockId and FID<>@Id;",
                        new { Mark = mark, StockId = stockId, Id = markAreaModel.Id }, transaction).ToList();
                    if (exist.Count > 0)
                        throw new Exception("唛头" + mark + "在该仓库已关联库区，修改失败!");

                    string sql_update = @"update T_BD_MARKS_AREA set FSTOCKID=@StockId,FMARK=@Mark,FAREA=@Area where FID=@Id;";
                    int result = conn.Execute(sql_update, new { StockId = stockId, Mark = mark, Area = area, Id = markAreaModel.Id }, transaction);
                    transaction.Commit();
                    if (result > 0) return true;
                    logger.Error("Update record error,SQL: " + sql_update);
                    throw new Exception("更新失败,SQL:" + sql_update);
                }
            }
            catch (Exception ex)
            {
                logger.Error("Catch an error ", ex);
                throw new Exception("更新失败,error:" + ex.Message);
            }
        }

        #endregion 更新

        #region 删除

        /// <summary>
        /// 删除一条关联
        /// </summary>
        /// <param name="markAreaModel">Id 必填</param>
        /// <returns></returns>
        public static bool DeleteMarkArea(MarkAreaModel markAreaModel)
        {
            try
            {
                if (markAreaModel == null || markAreaModel.Id == null || markAreaModel.Id <= 0)
                    throw new Exception("删除时不能没有主键！");

                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    string sql = "delete T_BD_MARKS_AREA where FID=@Id;";
                    // An id with no matching row deletes 0 rows and is reported as a failure.
                    int result = conn.Execute(sql, new { Id = markAreaModel.Id });
                    if (result > 0) return true;
                    logger.Error("Delete record error,SQL: " + sql);
                    throw new Exception("删除失败,SQL:" + sql);
                }
            }
            catch (Exception ex)
            {
                logger.Error("Catch an error ", ex);
                throw new Exception("删除失败,error:" + ex.Message);
            }
        }

        #endregion 删除

        #region 查询

        /// <summary>
        /// 查询唛头与库区的关联
        /// </summary>
        /// <param name="markAreaModel">条件：Id、StockId、Area、Mark（模糊）、WaybillMark（找出唛头包含在这段文字里的关联）、Keywords</param>
        /// <returns></returns>
        public static List<MarkAreaModel> QueryMarkArea(MarkAreaModel markAreaModel)
        {
            List<MarkAreaModel> models = new List<MarkAreaModel>();
            try
            {
                if (markAreaModel == null) markAreaModel = new MarkAreaModel();
                DynamicParameters parameters = new DynamicParameters();
                // Each supplied condition appends one clause and binds its own parameter; Id and
                // StockId filter only when above 0, so rows without a warehouse cannot be singled
                // out here.
                string subValue = " 1=1 ";
                if (markAreaModel.Id != null && markAreaModel.Id > 0)
                {
                    subValue += " and bma.FID=@Id";
                    parameters.Add("Id", markAreaModel.Id);
                }
                if (markAreaModel.StockId != null && markAreaModel.StockId > 0)
                {
                    subValue += " and bma.FSTOCKID=@StockId";
                    parameters.Add("StockId", markAreaModel.StockId);
                }
                if (!string.IsNullOrWhiteSpace(markAreaModel.Area))
                {
                    subValue += " and bma.FAREA=@Area";
                    parameters.Add("Area", markAreaModel.Area.Trim());
                }
                if (!string.IsNullOrWhiteSpace(markAreaModel.Mark))
                {
                    // Substring match: Mark "AB" finds stored marks "AB", "XAB1" and so on.
                    subValue += " and bma.FMARK like '%'+@Mark+'%'";
                    parameters.Add("Mark", markAreaModel.Mark.Trim());
                }
                // Example: the waybill text "AB-12 CARTON" finds stored mark "AB-12" but not
                // "AB-13".
                if (!string.IsNullOrWhiteSpace(markAreaModel.WaybillMark))
                {
                    // Reversed direction: stored marks found inside the given waybill mark text.
                    subValue += " and @WaybillMark like '%'+bma.FMARK+'%'";
                    parameters.Add("WaybillMark", markAreaModel.WaybillMark.Trim());
                }
                if (!string.IsNullOrWhiteSpace(markAreaModel.Keywords))
                {
                    // Keywords are wrapped in % on both sides and tried on mark, area and
                    // warehouse name; rows with no joined warehouse have a null name and can match
                    // only on mark or area.
                    subValue += " and (bma.FMARK like @Keywords or bma.FAREA like @Keywords or bw.FNAME like @Keywords)";
                    parameters.Add("Keywords", string.Format("%{0}%", markAreaModel.Keywords.Trim()));
                }

                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // The left join keeps links whose warehouse id has no T_BD_WAREHOUSE row, with
                    // a null StockName; newest links come first.
                    string sql = string.Format(@"select bma.FID as Id,bma.FSTOCKID as StockId,bw.FNAME as StockName,bma.FMARK as Mark,bma.FAREA as Area
                                                 from T_BD_MARKS_AREA bma left join T_BD_WAREHOUSE bw on bma.FSTOCKID=bw.FID
                                                 where {0} order by bma.FID desc;", subValue);
                    models = conn.Query<MarkAreaModel>(sql, parameters).ToList();
                }
            }
            catch (Exception ex)
            {
                logger.Error("Catch error: ", ex);
                throw ex;
            }
            return models;
        }

        #endregion 查询

        #region 批量添加

        /// <summary>
        /// 批量添加：一个仓库（StockId）与多个唛头及库区的关联。
        /// Marks 每行一条：「唛头」用 Area 作库区，「唛头 库区」（空格、Tab、逗号分隔）用本行的库区。
        /// 任何一个唛头在该仓库已有关联或本批重复时，整批都不添加。
        /// </summary>
        /// <param name="markAreaModel"></param>
        /// <returns></returns>
        public static bool BatchAddMarkArea(MarkAreaModel markAreaModel)
        {
            IDbTransaction transaction = null;
            try
            {
                if (markAreaModel == null) throw new Exception("数据不能为空");
                if (string.IsNullOrWhiteSpace(markAreaModel.Marks)) throw new Exception("唛头不能为空");

                // Every line shares this one warehouse; null becomes 0, as in AddMarkArea.
                long stockId = markAreaModel.StockId ?? 0;
                List<MarkAreaModel> models = new List<MarkAreaModel>();
                // Removing \r before splitting on \n handles both Windows and Unix line ends;
                // blank lines are skipped.
                foreach (string rawLine in markAreaModel.Marks.Replace("\r", "").Split('\n'))
                {
                    string line = rawLine.Trim();
                    if (line.Length == 0) continue;
                    // Separators are tab, ASCII comma, full-width comma and space, and only the
                    // first two parts are used: with Area "Z1", the lines "A1" and "B2, Z3 extra"
                    // give A1 in Z1 and B2 in Z3.
                    string[] parts = line.Split(new[] { '\t', ',', '，', ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    string mark = parts[0].Trim();
                    string area = parts.Length > 1 ? parts[1].Trim() : (markAreaModel.Area ?? "").Trim();
                    // A line without its own area, when the request Area is also blank, stops the
                    // whole batch before any database work.
                    if (string.IsNullOrWhiteSpace(area)) throw new Exception(string.Format("唛头{0}没有库区", mark));
                    models.Add(new MarkAreaModel { StockId = stockId, Mark = mark, Area = area });
                }
                if (models.Count == 0) throw new Exception("至少传入一个唛头！");

                // Repeats within the batch are caught in memory with the default ordinal,
                // case-sensitive string comparison, before the database check.
                List<string> duplicated = models.GroupBy(m => m.Mark).Where(g => g.Count() > 1).Select(g => g.Key).ToList();
                if (duplicated.Count > 0)
                    throw new Exception("唛头" + string.Join(",", duplicated) + "重复，新增失败!");

                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (conn.State == ConnectionState.Closed) conn.Open();
                    transaction = conn.BeginTransaction();

                    List<string> marks = models.Select(m => m.Mark).ToList();
                    // Dapper expands @Marks into one parameter per mark for the IN list; any match
                    // aborts the batch before anything is inserted.
                    List<string> existMarks = conn.Query<string>(@"select FMARK from T_BD_MARKS_AREA where FMARK in @Marks and isnull(FSTOCKID,0)=@StockId;",
                        new { Marks = marks, StockId = stockId }, transaction).ToList();
                    if (existMarks.Count > 0)
                        throw new Exception("唛头" + string.Join(",", existMarks) + "在该仓库已关联库区，新增失败!");

                    string sql = @"insert T_BD_MARKS_AREA(FSTOCKID,FMARK,FAREA) values(@StockId,@Mark,@Area);";
                    // One insert per model inside the transaction, with Dapper summing the
                    // affected rows; the commit comes only after a non-zero count, so an error
                    // partway through leaves none of the batch in place.
                    int result = conn.Execute(sql, models.Select(m => new { StockId = stockId, Mark = m.Mark, Area = m.Area }).ToList(), transaction);
                    if (result == 0)
                    {
                        logger.Error("Batch Insert MarkArea result 0 , SQL: " + sql);
                        throw new Exception("Batch Insert MarkArea not succes, result 0");
                    }
                    transaction.Commit();
                    return true;
                }
            }
            catch (Exception ex)
            {
                logger.Error("Catch error: ", ex);
                throw new Exception("批量添加失败,Error:" + ex.Message);
            }
        }

        #endregion 批量添加

        #region 批量删除

        /// <summary>
        /// 批量删除关联
        /// </summary>
        /// <param name="markAreaQueryCondition">Ids 必填</param>
        /// <returns></returns>
        public static bool BatchDeleteMarkArea(MarkAreaQueryCondition markAreaQueryCondition)
        {
            IDbTransaction transaction = null;
            try
            {
                if (markAreaQueryCondition == null) throw new Exception("数据不能为空");
                if (markAreaQueryCondition.Ids == null || markAreaQueryCondition.Ids.Count <= 0)
                    throw new Exception("删除时不能没有主键！");

                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (conn.State == ConnectionState.Closed) conn.Open();
                    transaction = conn.BeginTransaction();
                    string sql = "delete T_BD_MARKS_AREA where FID in @Ids;";
                    // @Ids expands to an IN list; ids that do not exist are ignored as long as at
                    // least one row is deleted, and only a total of 0 is reported as a failure.
                    int result = conn.Execute(sql, new { Ids = markAreaQueryCondition.Ids }, transaction);
                    transaction.Commit();
                    if (result > 0) return true;
                    logger.Error("Delete record error,SQL: " + sql);
                    throw new Exception("删除失败,SQL:" + sql);
                }
            }
            catch (Exception ex)
            {
                logger.Error("Catch an error ", ex);
                throw new Exception("删除失败,error:" + ex.Message);
            }
        }

        #endregion 批量删除
    }
}
