/*
 * Stores and looks up links between a mark and a customer in the T_BD_MARKS_CUSTOMER table, using
 * Dapper over SqlConnection. Each public static method checks its input, opens its own connection
 * from ConfigHelper, runs parameterized SQL, and logs any failure before rethrowing it; every
 * method except the query wraps the message in a new Exception. The single add, update and query
 * methods pass the model to CommonFunctionHelper.GetSearchFormate and splice the UpdateField,
 * PKField or QueryField text it returns into their SQL. Update, delete and both batch methods run
 * inside a transaction that is committed before the affected-row count is checked. The only shared
 * state is the static logger.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;

using MIROVIA.Services.YN.Library;
using MIROVIA.Services.YN.Model;
using Dapper;
using System.Data.SqlClient;
using System.Data;

namespace MIROVIA.Services.YN.DAL
{
    public class MarkCustomerDALHelper
    {

        #region 私有变量
        /// <summary>
        /// Static log4net logger used by every method to record failures before they are rethrown.
        /// </summary>
        private static readonly ILog logger = LogManager.GetLogger("logger");

        #endregion 私有变量

        #region 公共方法

        #region 添加

        /// <summary>
        /// 标记客户=单条记录
        /// </summary>
        /// <param name="markCustomerModel"></param>
        /// <returns></returns>
        public static bool AddMarkCustomer(MarkCustomerModel markCustomerModel)
        {
            // Validation throws inside this try are also caught below, so callers always receive
            // one exception whose message starts with "添加失败".
            try
            {
                // The helper reads the model to build field lists, and a null result is rejected
                // as having no data.
                SearchFormateModel tmpFormate = CommonFunctionHelper.GetSearchFormate(markCustomerModel);
                if (tmpFormate == null)
                {
                    throw new Exception("数据不能为空");
                }

                if (!markCustomerModel.Mark.HasText())
                {
                    throw new Exception("唛头不能为空");
                }

                // CustomerId is nullable, and both null and values of zero or less are rejected;
                // for example 0 fails with "客户不能为空".
                if (markCustomerModel.CustomerId == null || markCustomerModel.CustomerId <= 0)
                {
                    throw new Exception("客户不能为空");
                }

                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // This matches any stored mark that contains the new mark. For example, adding
                    // "AB" is refused when "XABY" is stored, but adding "ABC" is not refused by a
                    // stored "AB". Dapper opens the closed connection for each call by itself.
                    string sql_check = string.Format(@"Select 1 From T_BD_MARKS_CUSTOMER
                                                  Where FMARK like '%'+@Mark+'%';");
                    // Only the row count matters here, because the query selects the constant 1
                    // and no columns.
                    List<MarkCustomerModel> existModels = conn.Query<MarkCustomerModel>(sql_check, markCustomerModel).ToList();
                    if (existModels != null && existModels.Count > 0)
                    {
                        throw new Exception("唛头" + markCustomerModel.Mark + "已关联客户，新增失败!");
                    }

                    // SCOPE_IDENTITY returns the identity of the row just inserted in this scope,
                    // so the insert and the read must stay in one batch.
                    string sql = string.Format(@"insert T_BD_MARKS_CUSTOMER(FMARK,FCUSTOMERID) values(@Mark,@CustomerId);SELECT SCOPE_IDENTITY()");

                    // QueryFirstOrDefault yields 0 when no value comes back, and that 0 is treated
                    // as a failed insert.
                    int id = conn.QueryFirstOrDefault<int>(sql, markCustomerModel);
                    if (id == 0)
                    {
                        logger.Error("Insert MarkCustomer result 0 , SQL: " + sql);
                        throw new Exception("Insert MarkCustomer not succes, result 0");
                    }

                    return true;
                }
            }
            catch (Exception ex)
            {
                logger.Error("Catch error: ", ex);
                // Only the inner message is kept in the new exception; the full exception with its
                // stack was logged just above.
                throw new Exception("添加失败,Error:" + ex.Message);
            }

        }

        #endregion 添加（单条，多条）

        #region 更新

        /// <summary>
        /// 更新MarkCustomer=根据条件
        /// </summary>
        /// <param name="markCustomerModel">要更新的内容，主键必需有，其他根据需要有是需要</param>
        /// <returns></returns>
        public static bool ModifyMarkCustomer(MarkCustomerModel markCustomerModel)
        {
            IDbTransaction transaction = null;
            try
            {
                // Non-blank customer name and number are cleared on the caller's own model before
                // GetSearchFormate reads it, so these columns, which come from T_BD_CUSTOMER in
                // QueryMarkCustomer, are not passed to the helper.
                if (!string.IsNullOrWhiteSpace(markCustomerModel.CustomerName))
                {
                    markCustomerModel.CustomerName = null;
                }
                if (!string.IsNullOrWhiteSpace(markCustomerModel.CustomerNumber))
                {
                    markCustomerModel.CustomerNumber = null;
                }
                SearchFormateModel tmpFormate = CommonFunctionHelper.GetSearchFormate(markCustomerModel);
                if (tmpFormate == null)
                {
                    throw new Exception("数据不能为空");
                }

                // PKField becomes the WHERE clause of the update, so it must not be blank.
                if (string.IsNullOrWhiteSpace(tmpFormate.PKField)) throw new Exception("更新时不能没有主键！");
                if (!markCustomerModel.Mark.HasText())
                {
                    throw new Exception("唛头不能为空");
                }

                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // BeginTransaction needs an open connection, so the connection is opened
                    // explicitly here.
                    if (conn.State == System.Data.ConnectionState.Closed) conn.Open();
                    transaction = conn.BeginTransaction();
                    // FID<>@Id leaves out the row being edited, so saving a row again with its own
                    // mark passes; another row whose mark contains the new mark still blocks the
                    // change.
                    string sql_check = string.Format(@"Select 1 From T_BD_MARKS_CUSTOMER
                                                  Where FMARK like '%'+@Mark+'%' and FID<> @Id;");
                    List<MarkCustomerModel> existModels = conn.Query<MarkCustomerModel>(sql_check, markCustomerModel, transaction).ToList();
                    if (existModels != null && existModels.Count > 0)
                    {
                        throw new Exception("唛头" + markCustomerModel.Mark + "已关联客户，修改失败!");
                    }

                    // The SET and WHERE bodies are inserted from tmpFormate as text. The model is
                    // the parameter object, so any @names in those fragments bind to its
                    // properties.
                    string sql_update = string.Format(@"Update T_BD_MARKS_CUSTOMER set {0}
                                                            where  {1};", tmpFormate.UpdateField, tmpFormate.PKField);

                    int result = conn.Execute(sql_update, markCustomerModel, transaction);
                    // Commit runs before the count check, so an update that matches no row is
                    // committed and then reported as a failure. A throw before this point leaves
                    // the transaction uncommitted, and disposing the connection rolls it back.
                    transaction.Commit();
                    if (result > 0)
                    {
                        return true;
                    }
                    else
                    {
                        logger.Error("Update record error,SQL: " + sql_update);
                        throw new Exception("更新失败,SQL:" + sql_update);
                    }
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
        /// 删除MarkCustomer=根据条件
        /// </summary>
        /// <param name="markCustomerModel">要删除的内容，主键必需有</param>
        /// <returns></returns>
        public static bool DeleteMarkCustomer(MarkCustomerModel markCustomerModel)
        {
            IDbTransaction transaction = null;
            try
            {
                if (markCustomerModel == null)
                {
                    throw new Exception("数据不能为空");
                }
                // A null or negative Id is rejected. An Id of 0 passes and matches only a row
                // whose FID is 0; otherwise it ends in "删除失败".
                if (!markCustomerModel.Id.HasValue || markCustomerModel.Id < 0)
                {
                    throw new Exception("删除时不能没有主键！");
                }


                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (conn.State == System.Data.ConnectionState.Closed) conn.Open();
                    transaction = conn.BeginTransaction();
                    string sql = string.Format("Delete T_BD_MARKS_CUSTOMER where FID = @Id;");

                    // The result is 0 when no row has this FID, and that leads to the exception
                    // below.
                    int result = conn.Execute(sql, markCustomerModel, transaction);
                    transaction.Commit();
                    if (result > 0)
                    {
                        return true;
                    }
                    else
                    {
                        logger.Error("Delete record error,SQL: " + sql);
                        throw new Exception("删除失败,SQL:" + sql);
                    }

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
        /// 查询MarkCustomer=根据条件
        /// </summary>
        /// <param name="markCustomerModel"></param>
        /// <returns></returns>
        public static List<MarkCustomerModel> QueryMarkCustomer(MarkCustomerModel markCustomerModel)
        {
            // Starts as an empty list. A failure rethrows, so an empty list is only returned when
            // no rows match.
            List<MarkCustomerModel> models = new List<MarkCustomerModel>();
            try
            {

                // The "1=1" seed lets every later clause begin with "and".
                string subValue = " 1=1 ";
                string waybillMark = null;
                string mark = null;
                if (!string.IsNullOrWhiteSpace(markCustomerModel.WaybillMark))
                {
                    // This is the reverse direction: it finds stored marks that appear inside the
                    // waybill mark. For example, WaybillMark "XYZ-AB-01" matches a stored "AB".
                    subValue += " and @WaybillMark like '%'+bmc.FMARK+'%'";
                    waybillMark = markCustomerModel.WaybillMark;
                    // WaybillMark and Mark are nulled so that GetSearchFormate adds no conditions
                    // of its own for them. They are restored after the call so that @WaybillMark
                    // and @Mark still bind when the query runs.
                    markCustomerModel.WaybillMark = null;
                }
                if (!string.IsNullOrWhiteSpace(markCustomerModel.Mark))
                {
                    subValue += " and bmc.FMARK like '%'+@Mark+'%'";
                    mark = markCustomerModel.Mark;
                    markCustomerModel.Mark = null;
                }
                SearchFormateModel tmpFormate = CommonFunctionHelper.GetSearchFormate(markCustomerModel);
                if (waybillMark != null)
                {
                    markCustomerModel.WaybillMark = waybillMark;
                }
                if (mark != null)
                {
                    markCustomerModel.Mark = mark;
                }
                // When a primary key is present, the query filters by Id only and ignores
                // QueryField.
                if (!string.IsNullOrWhiteSpace(tmpFormate.PKField))
                {
                    subValue += string.Format(" and bmc.FId=@Id");
                }
                else
                {
                    if (!string.IsNullOrWhiteSpace(tmpFormate.QueryField))
                    {
                        // Each "and " is rewritten to "and bmc.F" to add the table alias and F
                        // prefix to every column. For example, "CustomerId=@CustomerId" becomes "
                        // and bmc.FCustomerId=@CustomerId".
                        subValue += " and bmc.F" + tmpFormate.QueryField.Replace("and ", "and bmc.F");
                    }
                }

                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // The left join keeps marks whose customer row is missing, with null name,
                    // number and SaleerId. Rows come back newest first by FId.
                    string sql = string.Format(@"Select 
                                                     bmc.FMARK as Mark,bmc.FCUSTOMERID as CustomerId,bmc.FID as Id,bc.FNAME CustomerName,bc.FNUMBER CustomerNumber,
                                                  bc.FSALEERID SaleerId
                                                   From T_BD_MARKS_CUSTOMER bmc left join T_BD_CUSTOMER bc on bmc.FCUSTOMERID=bc.FID
                                                  Where {0} order by bmc.FId desc;", subValue);

                    models = conn.Query<MarkCustomerModel>(sql, markCustomerModel).ToList();

                }
            }
            catch (Exception ex)
            {
                logger.Error("Catch error: ", ex);
                // The caught exception is rethrown after logging without being wrapped, unlike in
                // the other methods.
                throw ex;
            }

            return models;
        }

        #endregion 查询

        #region 批量添加

        /// <summary>
        /// 批量新增标记客户信息
        /// </summary>
        /// <param name="markCustomerModel"></param>
        /// <returns></returns>
        public static bool BatchAddMarkCustomer(MarkCustomerModel markCustomerModel)
        {
            IDbTransaction transaction = null;

            List<string> markGroup = new List<string>();
            try
            {
                markGroup = new List<string>();
                if (markCustomerModel == null)
                {
                    throw new Exception("数据不能为空");
                }

                if (!markCustomerModel.Marks.HasText())
                {
                    throw new Exception("唛头不能为空");
                }

                // Marks holds one mark per line, and CRLF is changed to LF first. For example,
                // "A\r\nB\nC" gives ["A","B","C"]. A trailing or doubled newline adds an empty
                // item, which the HasText loop below checks.
                markGroup = markCustomerModel.Marks.Replace("\r\n", "\n").Split('\n').ToList();
                if (markGroup == null || !(markGroup.Count > 0))
                {
                    throw new Exception("至少传入一个唛头！");
                }
                foreach (var item in markGroup)
                {
                    if (!item.HasText())
                    {
                        throw new Exception("唛头不能为空");
                    }
                }

                if (markCustomerModel.CustomerId == null || markCustomerModel.CustomerId <= 0)
                {
                    throw new Exception("客户不能为空");
                }

                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (conn.State == System.Data.ConnectionState.Closed) conn.Open();
                    transaction = conn.BeginTransaction();

                    // Unlike the single add, this check uses an exact match. Dapper expands the
                    // list parameter @Marks into one parameter per item. Duplicates within the
                    // input itself are not compared with each other here.
                    string sql_check = string.Format(@"Select FMARK as Mark From T_BD_MARKS_CUSTOMER
                                                  Where FMARK in  @Marks;", markCustomerModel.Mark);
                    List<MarkCustomerModel> existModels = conn.Query<MarkCustomerModel>(sql_check, new { Marks = markGroup }, transaction).ToList();
                    if (existModels != null && existModels.Count > 0)
                    {
                        var existMarks = existModels.Select(i => i.Mark).ToList();

                        // The message lists every stored mark that collided, not only the first
                        // one.
                        throw new Exception("唛头" + string.Join(",", existMarks.ToArray()) + "已关联客户，新增失败!");
                    }
                    List<MarkCustomerModel> models = new List<MarkCustomerModel>();
                    foreach (var item in markGroup)
                    {
                        models.Add(new MarkCustomerModel()
                        {
                            CustomerId = markCustomerModel.CustomerId,
                            Mark = item
                        });
                    }

                    string sql = string.Format(@"insert T_BD_MARKS_CUSTOMER(FMARK,FCUSTOMERID) values(@Mark,@CustomerId);");

                    // Given a list, Dapper's Execute runs the insert once per element and returns
                    // the total rows affected; for example, three marks give 3.
                    var result = conn.Execute(sql, models, transaction);
                    // As with update and delete, the commit happens before the zero-count check.
                    transaction.Commit();

                    if (result == 0)
                    {
                        logger.Error("Batch Insert MarkCustomer result 0 , SQL: " + sql);
                        throw new Exception("Batch Insert MarkCustomer not succes, result 0");
                    }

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
        /// 删除MarkCustomer=根据条件
        /// </summary>
        /// <param name="markCustomerQueryCondition">条件</param>
        /// <returns></returns>
        public static bool BatchDeleteMarkCustomer(MarkCustomerQueryCondition markCustomerQueryCondition)
        {
            IDbTransaction transaction = null;
            try
            {
                if (markCustomerQueryCondition == null)
                {
                    throw new Exception("数据不能为空");
                }
                if (markCustomerQueryCondition.Ids == null || markCustomerQueryCondition.Ids.Count <= 0)
                {
                    throw new Exception("删除时不能没有主键！");
                }


                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (conn.State == System.Data.ConnectionState.Closed) conn.Open();
                    transaction = conn.BeginTransaction();
                    // Dapper expands @Ids, bound from the Ids property of the condition object,
                    // into an IN list.
                    string sql = string.Format("Delete T_BD_MARKS_CUSTOMER where FID in @Ids;");

                    int result = conn.Execute(sql, markCustomerQueryCondition, transaction);
                    transaction.Commit();
                    // Any count above zero counts as success. For example, Ids [5,6] where only 5
                    // exists gives 1 and returns true.
                    if (result > 0)
                    {
                        return true;
                    }
                    else
                    {
                        logger.Error("Delete record error,SQL: " + sql);
                        throw new Exception("删除失败,SQL:" + sql);
                    }

                }
            }
            catch (Exception ex)
            {
                logger.Error("Catch an error ", ex);
                throw new Exception("删除失败,error:" + ex.Message);
            }
        }

        #endregion 批量删除

        #endregion
    }
}
