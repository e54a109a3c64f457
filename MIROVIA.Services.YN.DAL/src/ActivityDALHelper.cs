/*
 * Reads and writes activity records in T_BD_ACTIVITY through Dapper, opening a new SqlConnection
 * per call from ConfigHelper's connection string. Inserts and updates are built from the column,
 * value, key and filter fragments that CommonFunctionHelper.GetSearchFormate derives from the
 * model. Reads go through the V_BD_ACTIVITY view with a WHERE clause assembled as text. Every
 * method logs an exception through the shared static logger and then throws: the write methods
 * wrap it in a new Exception, and the query methods rethrow it. Besides that logger, no state is
 * shared between calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dapper;
using System.Data.SqlClient;
using System.Data;
using System.Data.OleDb;
using log4net;
using MIROVIA.Services.YN.Library;
using MIROVIA.Services.YN.Model;
using Newtonsoft.Json;

namespace MIROVIA.Services.YN.DAL
{
    public class ActivityDALHelper
    {
        /// <summary>
        /// Static log4net logger named "logger", shared by every method for error reporting before
        /// an exception leaves the method.
        /// </summary>
        static readonly ILog logger = LogManager.GetLogger("logger");

        /// <summary>
        /// Inserts one activity only if no row already has the same BizType for the same company.
        /// Returns true on success and otherwise throws, so false is never returned. userSession is
        /// not read.
        /// </summary>
        public static bool AddActivity(ActivityModel activityModel, UserSession userSession)
        {
            try
            {
                // GetSearchFormate supplies the insert column list and value list used below; a
                // null result means there is nothing to insert.
                var searchformate = CommonFunctionHelper.GetSearchFormate(activityModel);
                if (searchformate == null)
                {
                    throw new Exception("数据不能为空");
                }
                if (!activityModel.BizType.HasText())
                {
                    throw new Exception("业务类型不能为空");
                }
                using (SqlConnection sqlConnection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    //至有一条有效的
                    string checkIfCanBeAdded = @"Select 1 From T_BD_ACTIVITY
                                                  Where FBizType = @BizType and FCOMPANYID=@CompanyId ;";
                    // Binds @BizType and @CompanyId from the model's properties. Any returned row
                    // blocks the insert, whatever it contains. This check and the insert run as
                    // separate statements, without a transaction.
                    var existActivitys = SqlMapper.Query<ActivityModel>(sqlConnection, checkIfCanBeAdded
                       , activityModel, null, true, null, null).ToList();
                    if (existActivitys != null && existActivitys.Count > 0)
                    {
                        throw new Exception("只能存在一条业务类型为" + activityModel.BizType+"的记录，新增失败!");
                    }

                    // SCOPE_IDENTITY in the same batch returns the identity generated by this
                    // insert, which is what the zero check below relies on.
                    string strSQL = string.Format(@"insert T_BD_ACTIVITY {0} values {1};SELECT SCOPE_IDENTITY()", searchformate.InsertField, searchformate.InsertValue);
                    // QueryFirstOrDefault<int> yields 0 when no value comes back, and the next
                    // check treats that as a failed insert.
                    var id = SqlMapper.QueryFirstOrDefault<int>(sqlConnection, strSQL, activityModel, null, null, null);
                    if (id == 0)
                    {
                        logger.Error("Insert Activity result 0 , SQL: " + strSQL);
                        throw new Exception("Insert Activity not succes, result 0");
                    }
                    return true;
                }
            }
            catch (Exception ex)
            {
                logger.Error("Catch error: ", ex);             
                // Appending ex rather than ex.Message puts the inner exception's full text,
                // including its stack trace, into the message. The validation exceptions thrown
                // above are wrapped the same way.
                throw new Exception("插入Activity发生异常,Error:" + ex);
            }
        }

        /// <summary>
        /// Updates the row matched by the key condition from GetSearchFormate, inside a transaction
        /// on an explicitly opened connection. Returns true when at least one row changed and
        /// throws otherwise.
        /// </summary>
        public static bool ModifyActivity(ActivityModel activityModel)
        {
            IDbTransaction tran = null;
            try
            {
                var searchformate = CommonFunctionHelper.GetSearchFormate(activityModel);
                if (searchformate == null)
                {
                    throw new Exception("数据不能为空");
                }
                // Without a key condition the UPDATE would carry no WHERE filter, so the call is
                // rejected before any connection is opened.
                if (string.IsNullOrWhiteSpace(searchformate.PKField))
                    throw new Exception("更新时不能没有主键！");
                using (SqlConnection sqlConnection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // BeginTransaction requires an open connection, so the connection is opened
                    // here rather than left to Dapper.
                    if (sqlConnection.State == ConnectionState.Closed)
                        sqlConnection.Open();

                    tran = sqlConnection.BeginTransaction();

                    string strSQL = string.Format(@"Update T_BD_Activity set {0}
                                                            where  {1};", searchformate.UpdateField, searchformate.PKField);
                    var t = SqlMapper.Execute(sqlConnection, strSQL, activityModel, tran, null, null);

                    // The transaction is committed before the affected-row count t is inspected,
                    // so a zero-row result is committed and then reported as an exception.
                    tran.Commit();
                    if (t > 0)
                    {
                        return true;
                    }
                    else
                    {
                        logger.Error("Update record error,SQL: " + strSQL);
                        throw new Exception("更新失败,SQL:" + strSQL);
                    }

                }
            }
            catch (Exception ex)
            {
                logger.Error("Catch an error ", ex);
                throw new Exception("更新失败,error:" + ex.Message);
            }
        }
        /// <summary>
        /// Deletes the activity with the model's Id inside a transaction. Returns true when a row
        /// was removed, and throws for a null model, a null or negative Id, or when no row matched.
        /// </summary>
        public static bool DeleteActivity(ActivityModel activityModel)
        {
            IDbTransaction tran = null;
            try
            {         
                if (activityModel == null)
                {
                    throw new Exception("数据不能为空");
                }
                // Only null or negative Ids are rejected here. For example, Id = -1 throws, while
                // Id = 0 proceeds to the DELETE.
                if (activityModel.Id==null||activityModel.Id<0)
                    throw new Exception("删除时不能没有主键！");
                using (SqlConnection sqlConnection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (sqlConnection.State == ConnectionState.Closed)
                        sqlConnection.Open();

                    tran = sqlConnection.BeginTransaction();

                    // The Id is formatted straight into the SQL text, so the model passed as the
                    // parameter object supplies nothing this statement uses.
                    string strSQL = string.Format(@"Delete T_BD_Activity where FID = {0};", activityModel.Id);
                    var t = SqlMapper.Execute(sqlConnection, strSQL, activityModel, tran, null, null);
                    tran.Commit();
                    if (t > 0)
                    {
                        return true;
                    }
                    else
                    {
                        logger.Error("Delete record error,SQL: " + strSQL);
                        throw new Exception("删除失败,SQL:" + strSQL);
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error("Catch an error ", ex);
                throw new Exception("删除失败,error:" + ex.Message);
            }
        }
        /// <summary>
        /// Returns activities from V_BD_ACTIVITY with the highest Id first. Rows are filtered
        /// either by Id or by the model's query fields, and optionally restricted to the session's
        /// company list.
        /// </summary>
        public static List<ActivityModel> QueryActivity(ActivityModel activityModel, UserSession userSession)
        {
            List<ActivityModel> list = new List<ActivityModel>();

            try
            {
                var searchformate = CommonFunctionHelper.GetSearchFormate(activityModel);
                string strWhereCause = " 1=1 ";
                // When the model yields a key condition, only Id is filtered and QueryField is
                // ignored. With neither, the base " 1=1 " returns every row the company filter
                // allows.
                if (!string.IsNullOrWhiteSpace(searchformate.PKField))
                {
                    strWhereCause += string.Format(" and Id=@Id");
                }
                else
                {
                    if (!string.IsNullOrWhiteSpace(searchformate.QueryField))
                    {
                        strWhereCause = strWhereCause + " and " + searchformate.QueryField;
                    }
                }

                //用CompanyId 查询

                if (userSession != null && !string.IsNullOrWhiteSpace(userSession.AllCompany))
                {
                    // AllCompany is inserted verbatim as an IN list, so it must be a
                    // comma-separated id list. For example, "3,7" gives "CompanyId in (3,7)".
                    if (userSession.LoginCompany == "teltevio")
                    {
                        strWhereCause = strWhereCause + string.Format(" and CompanyId in ({0}) "
                        , userSession.AllCompany);
                    }
                    // If both conditions hold, the same IN clause is appended twice, which leaves
                    // the result unchanged. A session whose PostName equals the checked post and
                    // whose LoginCompany differs from the checked value gets no company filter.
                    if (userSession.PostName != "管理员")
                    {
                        strWhereCause = strWhereCause + string.Format(" and CompanyId in ({0}) "
                                                                        , userSession.AllCompany);
                    }
                }

                using (SqlConnection sqlConnection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    string strSQL = string.Format(@"Select 
                                                     Id, Title,	Summary, Content,PicUrl, PicThumb,BizType,Remarks
                                                    ,ModifierId, ModifyDate,CreaterId ,CreateDate, OriginalLink,
                                                    CompanyId,CompanyName
                                                   From V_BD_ACTIVITY
                                                  Where {0} order by ID desc;", strWhereCause);

                    // @Id and any parameters in QueryField are bound from the model's properties.
                    // buffered is true, so all rows are read before the connection is disposed.
                    list = SqlMapper.Query<ActivityModel>(sqlConnection, strSQL, activityModel, null, true, null, null).ToList();
                };
            }
            catch (Exception ex)
            {
                logger.Error("Catch error: ", ex);
                // The same exception object is rethrown after logging, so callers receive the
                // original exception type rather than a wrapper.
                throw ex;
            }
            return list;
        }

        /// <summary>
        /// 首页查询业务类型为type的数据
        /// </summary>
        /// <param name="queryCondition"></param>
        /// <param name="userSession"></param>
        /// <returns></returns>
        public static List<ActivityModel> QueryServiceLinksByType(ServiceLinkQueryCondition queryCondition, UserSession userSession)
        {
            List<ActivityModel> list = new List<ActivityModel>();

            try
            {
                // A null or empty list is rejected because it would produce an empty IN () list,
                // which is invalid SQL.
                if (queryCondition.BizTypes == null || queryCondition.BizTypes.Count == 0)
                {
                    throw new Exception("没有检测到查询条件：业务类型 BizTypes");
                }
                string strBizTypes = "";
                var parameters = new DynamicParameters();
                // Each requested type gets its own parameter. For example, BizTypes ["A","B"]
                // yields "@BizType0,@BizType1,", and the trim below drops the trailing comma to
                // give "BizType in (@BizType0,@BizType1)".
                for (int i = 0; i < queryCondition.BizTypes.Count; i++)
                {
                    string BizType = queryCondition.BizTypes[i];
                    parameters.Add("BizType" + i, BizType);
                    strBizTypes = strBizTypes + "@BizType" + i + ",";
                }
                if (strBizTypes.EndsWith(","))
                {
                    strBizTypes = strBizTypes.Substring(0, strBizTypes.Length - 1);
                }
                var strWhr = "BizType in (" + strBizTypes + ")";

                // With no session, or a Company of zero or less, results are not filtered by
                // company. Otherwise the integer is formatted into the clause; for example,
                // Company 5 adds " and CompanyId =5".
                if (userSession != null && userSession.Company > 0)//用用户的公司过滤
                {
                    strWhr = strWhr + string.Format(" and CompanyId ={0}", userSession.Company);
                }
                using (SqlConnection sqlConnection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    string strSQL = string.Format(@"Select 
                                                     Id, Title,	Summary, Content,PicUrl, PicThumb,BizType,Remarks
                                                    ,ModifierId, ModifyDate,CreaterId ,CreateDate, OriginalLink
                                                    ,CompanyId,CompanyName
                                                   From V_BD_ACTIVITY
                                                  Where {0} order by ID desc;", strWhr);

                    // Only the DynamicParameters built above are bound here, unlike QueryActivity,
                    // which binds the model itself.
                    list = SqlMapper.Query<ActivityModel>(sqlConnection, strSQL, parameters, null, true, null, null).ToList();
                }
            }
            catch (Exception ex)
            {
                logger.Error("QueryServiceLinks catch an error ", ex);
                throw ex;
            }
            return list;
        }
    }
}
