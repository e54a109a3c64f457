/*
 * Stores and reads site notices. AddNotice and ModifyNotice clear the joined and generated fields
 * before CommonFunctionHelper.GetSearchFormate builds the column lists, then splice those lists
 * into an insert or an update. QueryNotice and QueryAllNotice share the SelectFields text, which
 * already holds the FROM clause and joins, and both append CompanyCondition to limit notices to
 * the session's companies. Enabling and disabling is handed to CommonDALHelper.Forbidden along
 * with the notice table name.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Data.SqlClient;
using Dapper;
using MIROVIA.Services.YN.Library;
using MIROVIA.Services.YN.Model;
using MIROVIA.Services.YN.Model.BD;

namespace MIROVIA.Services.YN.DAL
{
    /// <summary>
    /// 通知公告（T_BD_NOTICE）
    /// </summary>
    public class NoticeDALHelper
    {
        private static readonly log4net.ILog logger = log4net.LogManager.GetLogger("logger");

        /// <summary>
        /// 公告表
        /// </summary>
        private const string NoticeTable = "T_BD_NOTICE";

        /// <summary>
        /// 查询的列（别名即 Notice 的属性名）
        /// </summary>
        private const string SelectFields = @"a.FID Id,a.FTITLE Title,a.FCONTENT Content,a.FCOMPANYID CompanyId,bc.FCOMPANYNAME CompanyName
                                        ,Convert(nvarchar,isnull(a.FFORBIDSTATUS,0)) ForbidStatus,a.FCREATERID CreaterId,cj.FNAME CreaterName
                                        ,Convert(nvarchar,a.FCREATEDATE,20) CreateDate,a.FMODIFIERID ModifierId,Convert(nvarchar,a.FMODIFYDATE,20) ModifyDate
                                        from T_BD_NOTICE a
                                        left join T_BD_COMPANY bc on bc.FID=a.FCOMPANYID
                                        left join T_BD_STAFF cj on cj.FID=a.FCREATERID";

        /// <summary>
        /// 添加公告
        /// </summary>
        /// <param name="notice"></param>
        /// <returns></returns>
        public static bool AddNotice(Notice notice)
        {
            bool result = false;
            try
            {
                if (notice == null) throw new Exception("插入内容不能为空！");
                // Title and Content are both required on insert; blank or whitespace-only text is
                // rejected.
                if (string.IsNullOrWhiteSpace(notice.Title)) throw new Exception("公告标题不能为空！");
                if (string.IsNullOrWhiteSpace(notice.Content)) throw new Exception("公告内容不能为空！");

                // A new notice is enabled; joined and generated fields are not columns.
                notice.Id = null;
                notice.ForbidStatus = null;
                notice.CompanyName = null;
                notice.CreaterName = null;
                notice.CreateDate = null;
                notice.ModifierId = null;
                notice.ModifyDate = null;

                SearchFormateModel searchFormate = CommonFunctionHelper.GetSearchFormate(notice);
                if (searchFormate == null || string.IsNullOrWhiteSpace(searchFormate.InsertField))
                    throw new Exception("插入内容不能为空！");

                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    string insertSQL = $@"insert T_BD_NOTICE {searchFormate.InsertField}
                                                values {searchFormate.InsertValue};SELECT SCOPE_IDENTITY();";
                    // SCOPE_IDENTITY returns the new FID; a positive value means the row was
                    // added.
                    long id = conn.QueryFirstOrDefault<long>(insertSQL, notice);
                    result = id > 0;
                }
            }
            catch (Exception ex)
            {
                logger.Error("AddNotice error", ex);
                throw ex;
            }
            return result;
        }

        /// <summary>
        /// 修改公告
        /// </summary>
        /// <param name="notice"></param>
        /// <returns></returns>
        public static bool ModifyNotice(Notice notice)
        {
            bool result = false;
            try
            {
                if (notice == null) throw new Exception("更新内容不能为空！");
                if (notice.Id == null || notice.Id <= 0) throw new Exception("更新时不能没有主键！");
                // A null Title leaves the title out of the update; only a Title that is set but
                // blank is rejected. Content has no such check.
                if (notice.Title != null && string.IsNullOrWhiteSpace(notice.Title)) throw new Exception("公告标题不能为空！");

                // Status changes go through ForbiddenNotice; the creator is kept.
                notice.ForbidStatus = null;
                notice.CompanyName = null;
                notice.CreaterId = null;
                notice.CreaterName = null;
                notice.CreateDate = null;

                // The key is taken off while the update fields are built and put back for the
                // @Id parameter, so the update works whether or not Id carries the PK attribute.
                long? id = notice.Id;
                notice.Id = null;
                SearchFormateModel searchFormate = CommonFunctionHelper.GetSearchFormate(notice);
                notice.Id = id;
                if (searchFormate == null || string.IsNullOrWhiteSpace(searchFormate.UpdateField))
                    throw new Exception("更新内容不能为空！");

                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    string updateSQL = $@"Update T_BD_NOTICE set {searchFormate.UpdateField}
                                                where FID=@Id;";
                    // The whole model is passed so Dapper binds @Id and the update values from the
                    // same object.
                    int count = conn.Execute(updateSQL, notice);
                    // Zero affected rows means no notice has this Id; that case throws, so the
                    // method never returns false.
                    if (count <= 0) throw new Exception("公告不存在或已删除！");
                    result = true;
                }
            }
            catch (Exception ex)
            {
                logger.Error("ModifyNotice error", ex);
                throw ex;
            }
            return result;
        }

        /// <summary>
        /// 查询最新的一条启用公告（登录前的页面也调用，会话可以为空）
        /// </summary>
        /// <param name="userSession"></param>
        /// <returns>没有公告时为 null</returns>
        public static Notice QueryNotice(UserSession userSession)
        {
            Notice result = null;
            try
            {
                DynamicParameters parameters = new DynamicParameters();
                // Only enabled notices pass, with a null status counted as 0. With no session, or
                // no company list that parses, the company clause is empty and notices of every
                // company qualify.
                string wheresql = " isnull(a.FFORBIDSTATUS,0)=0 " + CompanyCondition(userSession, parameters);
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // top 1 with the newest create date first and FID breaking ties returns the
                    // single latest enabled notice, or null when none matches.
                    string selectSQL = $@"select top 1 {SelectFields}
                                        where {wheresql} order by a.FCREATEDATE desc,a.FID desc;";
                    result = conn.QueryFirstOrDefault<Notice>(selectSQL, parameters);
                }
            }
            catch (Exception ex)
            {
                logger.Error("QueryNotice error", ex);
                throw ex;
            }
            return result;
        }

        /// <summary>
        /// 查询全部公告（总览页面）：启用和禁用的，带禁用状态
        /// </summary>
        /// <param name="userSession"></param>
        /// <returns></returns>
        public static List<Notice> QueryAllNotice(UserSession userSession)
        {
            List<Notice> result = new List<Notice>();
            try
            {
                DynamicParameters parameters = new DynamicParameters();
                // Unlike QueryNotice there is no status filter, so disabled notices are listed
                // too, newest first.
                string wheresql = " 1=1 " + CompanyCondition(userSession, parameters);
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    string selectSQL = $@"select {SelectFields}
                                        where {wheresql} order by a.FCREATEDATE desc,a.FID desc;";
                    result = conn.Query<Notice>(selectSQL, parameters).ToList();
                }
            }
            catch (Exception ex)
            {
                logger.Error("QueryAllNotice error", ex);
                throw ex;
            }
            return result;
        }

        /// <summary>
        /// 禁用/反禁用公告
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="forbiddenModel"></param>
        /// <returns></returns>
        public static bool ForbiddenNotice(UserSession userSession, ForbiddenModel forbiddenModel)
        {
            bool result = false;
            try
            {
                // The table name tells the shared helper which table's status to change;
                // exceptions pass straight through without being logged here.
                result = CommonDALHelper.Forbidden(userSession, NoticeTable, forbiddenModel);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return result;
        }

        /// <summary>
        /// 公司条件：会话有公司列表时只看这些公司的公告和不分公司（FCOMPANYID 为空或 0）的公告
        /// </summary>
        private static string CompanyCondition(UserSession userSession, DynamicParameters parameters)
        {
            // Parses AllCompany as comma-separated ids: "3, 5,x" gives [3, 5], and entries that
            // are not numbers are skipped. The clause then admits notices of those companies plus
            // notices whose FCOMPANYID is null or 0, which everyone sees; Dapper expands the list
            // into the IN clause.
            if (userSession == null || string.IsNullOrWhiteSpace(userSession.AllCompany)) return "";
            List<long> companyIds = new List<long>();
            foreach (string item in userSession.AllCompany.Split(','))
            {
                if (long.TryParse(item.Trim(), out long id)) companyIds.Add(id);
            }
            // If nothing parsed, no company clause is added, so the query is not limited by
            // company.
            if (companyIds.Count == 0) return "";
            parameters.Add("NoticeCompanyIds", companyIds);
            return " and (isnull(a.FCOMPANYID,0)=0 or a.FCOMPANYID in @NoticeCompanyIds) ";
        }
    }
}
