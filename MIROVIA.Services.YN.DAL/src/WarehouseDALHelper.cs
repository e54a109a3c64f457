/*
 * Adds, edits, disables and lists warehouses. Each warehouse row lives in T_BD_WAREHOUSE, and its
 * shared-company links live in T_BD_WAREHOUSECOMPANY. Add and modify both trim and check the name,
 * split the company list with SplitIds before ClearNonColumnFields wipes it, and build the column
 * text with CommonFunctionHelper.GetSearchFormate. Each then checks the name against other rows
 * and writes the row and its links in one transaction. QueryWarehouse appends parameterized
 * conditions for the filters, the status and the caller's company scope, and returns the links
 * folded back into comma strings. Every public method rethrows its errors, and all except
 * ForbiddenWarehouse log them first.
 */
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
    /// 仓库（T_BD_WAREHOUSE，收货单、配载渠道的 FSTOCKID 指向它）。
    /// 仓库可供多个公司使用：所属公司写在 FCOMPANYID，共用的公司写在 T_BD_WAREHOUSECOMPANY，
    /// 查询时以逗号串 NCompany / NCompanyName 返回。
    /// </summary>
    public class WarehouseDALHelper
    {
        /// <summary>
        /// A static logger shared by the catch blocks of the add, modify and query methods.
        /// </summary>
        private static readonly log4net.ILog logger = log4net.LogManager.GetLogger("logger");

        /// <summary>
        /// 仓库表
        /// </summary>
        private const string WarehouseTable = "T_BD_WAREHOUSE";

        /// <summary>
        /// 新增仓库
        /// </summary>
        /// <param name="warehouseModel"></param>
        /// <returns></returns>
        public static bool AddWarehouse(WarehouseModel warehouseModel)
        {
            IDbTransaction trans = null;
            bool result = false;
            try
            {
                // Validation throws before any database work, so a rejected call writes nothing.
                if (warehouseModel == null) throw new Exception("插入内容不能为空！");
                if (string.IsNullOrWhiteSpace(warehouseModel.Name)) throw new Exception("仓库名称不能为空！");
                // The name is trimmed before the duplicate check, so the stored name and the name
                // being compared are the same text.
                warehouseModel.Name = warehouseModel.Name.Trim();

                // The comma list of companies goes only to T_BD_WAREHOUSECOMPANY; it is taken off
                // the model so that GetSearchFormate does not build a column from it.
                List<string> nCompanyList = SplitIds(warehouseModel.NCompany);
                // This must run after SplitIds, because it sets NCompany to null; clearing first
                // would lose the company list.
                ClearNonColumnFields(warehouseModel);
                // A new warehouse is always enabled; the status column has its default.
                warehouseModel.ForbidStatus = null;
                // The identity column assigns the key, and the new value is read back through
                // SCOPE_IDENTITY below.
                warehouseModel.Id = null;

                SearchFormateModel searchFormate = CommonFunctionHelper.GetSearchFormate(warehouseModel);
                // An empty InsertField means there is nothing to insert, and the call throws
                // before any connection is opened.
                if (searchFormate == null || string.IsNullOrWhiteSpace(searchFormate.InsertField))
                    throw new Exception("插入内容不能为空！");

                // A null id is compared as FID<>0, so the new name is checked against every
                // existing warehouse.
                if (JudgeWarehouseRepeat(warehouseModel.Name, null))
                    throw new Exception(string.Format("仓库名称:{0}不允许重复，请核查！", warehouseModel.Name));

                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // The connection has to be open before BeginTransaction can be called.
                    if (conn.State == ConnectionState.Closed) conn.Open();
                    // The warehouse row and its company links are written together.
                    trans = conn.BeginTransaction();

                    string insertSQL = $@"insert T_BD_WAREHOUSE {searchFormate.InsertField}
                                                values {searchFormate.InsertValue};SELECT SCOPE_IDENTITY();";
                    // SCOPE_IDENTITY returns the id generated by this batch. If no row comes back,
                    // QueryFirstOrDefault gives 0 and result stays false.
                    long warehouseId = conn.QueryFirstOrDefault<long>(insertSQL, warehouseModel, trans);
                    result = warehouseId > 0;
                    if (result && nCompanyList.Count > 0)
                    {
                        // SplitIds has already confirmed that each item parses as a long, so
                        // Convert.ToInt64 succeeds. Dapper runs the insert once for each item in
                        // the list.
                        List<object> links = nCompanyList.Select(c => (object)new { WarehouseId = warehouseId, CompanyId = Convert.ToInt64(c) }).ToList();
                        conn.Execute(@"insert T_BD_WAREHOUSECOMPANY(FWAREHOUSEID,FCOMPANYID) values (@WarehouseId,@CompanyId);", links, trans);
                    }
                    // The transaction is committed only when a new id came back, so the warehouse
                    // row and its links are saved together or not at all.
                    if (result)
                        trans.Commit();
                    else
                        trans.Rollback();
                }
            }
            catch (Exception ex)
            {
                logger.Error("AddWarehouse error", ex);
                // After an exception the transaction is never committed, and it ends uncommitted
                // when the using block disposes the connection.
                throw ex;
            }
            return result;
        }

        /// <summary>
        /// 修改仓库
        /// </summary>
        /// <param name="warehouseModel"></param>
        /// <returns></returns>
        public static bool ModifyWarehouse(WarehouseModel warehouseModel)
        {
            IDbTransaction trans = null;
            bool result = false;
            try
            {
                if (warehouseModel == null) throw new Exception("更新内容不能为空！");
                // Only positive keys are accepted, and the update below targets that FID.
                if (warehouseModel.Id == null || warehouseModel.Id <= 0) throw new Exception("更新时不能没有主键！");
                // A null Name means the name is left unchanged. A name that is present but blank
                // is rejected.
                if (warehouseModel.Name != null)
                {
                    if (string.IsNullOrWhiteSpace(warehouseModel.Name)) throw new Exception("仓库名称不能为空！");
                    warehouseModel.Name = warehouseModel.Name.Trim();
                }

                // NCompany null means "links unchanged"; an empty string clears all links.
                bool syncCompanies = warehouseModel.NCompany != null;
                // The list is read before ClearNonColumnFields sets NCompany to null. For example,
                // "3, 5,3" gives ["3","5"].
                List<string> nCompanyList = SplitIds(warehouseModel.NCompany);
                ClearNonColumnFields(warehouseModel);
                // Enabling and disabling go through ForbiddenWarehouse only.
                warehouseModel.ForbidStatus = null;

                // The key is taken off while the update fields are built and put back for the
                // @Id parameter, so the update works whether or not Id carries the PK attribute.
                long? id = warehouseModel.Id;
                warehouseModel.Id = null;
                SearchFormateModel searchFormate = CommonFunctionHelper.GetSearchFormate(warehouseModel);
                // The key is restored before the duplicate check and the update, so @Id binds the
                // real key.
                warehouseModel.Id = id;
                // The call throws when no update fields were built, before any connection is
                // opened.
                if (searchFormate == null || string.IsNullOrWhiteSpace(searchFormate.UpdateField))
                    throw new Exception("更新内容不能为空！");

                // The check runs only when a name is sent, and FID<>@Id leaves the warehouse's own
                // row out of the comparison.
                if (!string.IsNullOrWhiteSpace(warehouseModel.Name) && JudgeWarehouseRepeat(warehouseModel.Name, warehouseModel.Id))
                    throw new Exception(string.Format("仓库名称:{0}不允许重复，请核查！", warehouseModel.Name));

                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (conn.State == ConnectionState.Closed) conn.Open();
                    trans = conn.BeginTransaction();

                    string updateSQL = $@"Update T_BD_WAREHOUSE set {searchFormate.UpdateField}
                                                where FID=@Id;";
                    // Execute binds the model's properties as parameters, so @Id and each field
                    // named in UpdateField come from the model.
                    int count = conn.Execute(updateSQL, warehouseModel, trans);
                    // A count of 0 means no row has that FID. Throwing here skips the commit, so
                    // neither the update nor any link change is kept.
                    if (count <= 0)
                        throw new Exception("仓库不存在或已删除！");

                    if (syncCompanies)
                    {
                        if (nCompanyList.Count > 0)
                        {
                            // Links of companies no longer listed are removed; only new ones are
                            // inserted, so kept links stay untouched.
                            conn.Execute(@"delete T_BD_WAREHOUSECOMPANY where FWAREHOUSEID=@WarehouseId and FCOMPANYID not in @CompanyIds;",
                                new { WarehouseId = warehouseModel.Id, CompanyIds = nCompanyList.Select(c => Convert.ToInt64(c)).ToList() }, trans);
                            // Links are re-read after the delete, so only the remaining links are
                            // compared. For example, with stored links 3 and 4 and a new list of
                            // "3,5", the delete removes 4 and this read returns ["3"].
                            List<string> stored = conn.Query<long>(@"select FCOMPANYID from T_BD_WAREHOUSECOMPANY where FWAREHOUSEID=@WarehouseId;",
                                new { WarehouseId = warehouseModel.Id }, trans).Select(c => c.ToString()).ToList();
                            // Continuing that example, Except compares the text of each id and
                            // leaves ["5"] as the only link to insert.
                            List<string> newIds = nCompanyList.Except(stored).ToList();
                            if (newIds.Count > 0)
                            {
                                List<object> links = newIds.Select(c => (object)new { WarehouseId = warehouseModel.Id, CompanyId = Convert.ToInt64(c) }).ToList();
                                conn.Execute(@"insert T_BD_WAREHOUSECOMPANY(FWAREHOUSEID,FCOMPANYID) values (@WarehouseId,@CompanyId);", links, trans);
                            }
                        }
                        else
                        {
                            // A company list that is present but holds no ids, such as "" or " ,
                            // ", removes every link of the warehouse.
                            conn.Execute(@"delete T_BD_WAREHOUSECOMPANY where FWAREHOUSEID=@WarehouseId;", new { WarehouseId = warehouseModel.Id }, trans);
                        }
                    }
                    // The commit comes after both the row update and the link changes, and result
                    // becomes true only after the commit succeeds.
                    trans.Commit();
                    result = true;
                }
            }
            catch (Exception ex)
            {
                logger.Error("ModifyWarehouse error", ex);
                throw ex;
            }
            return result;
        }

        /// <summary>
        /// 禁用/反禁用仓库
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="forbiddenModel"></param>
        /// <returns></returns>
        public static bool ForbiddenWarehouse(UserSession userSession, ForbiddenModel forbiddenModel)
        {
            bool result = false;
            try
            {
                // All the work is done in the shared helper. Its exceptions are rethrown here
                // without logging.
                result = CommonDALHelper.Forbidden(userSession, WarehouseTable, forbiddenModel);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return result;
        }

        /// <summary>
        /// 查询仓库
        /// </summary>
        /// <param name="warehouseModel">条件：Id、Name、CompanyId（所属或共用的公司）、NCompany、ForbidStatus（空为只查启用）、
        /// Keywords（编码或名称模糊）、CustomerId（客户登录：只查客户所属公司的仓库）、StaffId（员工登录：只查会话公司的仓库）</param>
        /// <param name="userSession"></param>
        /// <returns></returns>
        public static List<WarehouseModel> QueryWarehouse(WarehouseModel warehouseModel, UserSession userSession)
        {
            List<WarehouseModel> result = new List<WarehouseModel>();
            try
            {
                // A null model applies no filters other than the default of returning only enabled
                // warehouses.
                if (warehouseModel == null) warehouseModel = new WarehouseModel();
                DynamicParameters parameters = new DynamicParameters();
                string wheresql = " 1=1 ";

                if (warehouseModel.Id != null && warehouseModel.Id > 0)
                {
                    wheresql += " and a.FID=@Id";
                    parameters.Add("Id", warehouseModel.Id);
                }
                if (!string.IsNullOrWhiteSpace(warehouseModel.Name))
                {
                    wheresql += " and a.FNAME=@Name";
                    parameters.Add("Name", warehouseModel.Name.Trim());
                }
                if (!string.IsNullOrWhiteSpace(warehouseModel.Number))
                {
                    wheresql += " and a.FNUMBER=@Number";
                    parameters.Add("Number", warehouseModel.Number.Trim());
                }

                // Only "0" and "1" filter by status; with no status only enabled warehouses come
                // back, any other value returns both.
                string forbidStatus = warehouseModel.ForbidStatus;
                // The status value is written straight into the SQL text, and this happens only
                // after it equals "0" or "1" exactly. For example, an empty status returns enabled
                // warehouses, "1" returns disabled ones, and "2" adds no status condition.
                if (string.IsNullOrWhiteSpace(forbidStatus))
                    wheresql += " and isnull(a.FFORBIDSTATUS,0)=0 ";
                else if (forbidStatus == "0" || forbidStatus == "1")
                    wheresql += $" and isnull(a.FFORBIDSTATUS,0)={forbidStatus} ";

                //所属公司或共用公司
                if (warehouseModel.CompanyId != null && warehouseModel.CompanyId > 0)
                {
                    // A warehouse matches when the company owns it or when the company is one of
                    // its linked sharing companies.
                    wheresql += @" and (a.FCOMPANYID=@CompanyId or a.FID in (select FWAREHOUSEID from T_BD_WAREHOUSECOMPANY where FCOMPANYID=@CompanyId)) ";
                    parameters.Add("CompanyId", warehouseModel.CompanyId);
                }
                // SplitIds throws on any non-numeric item, so a malformed NCompany makes the whole
                // query fail instead of ignoring that item.
                List<long> nCompanyIds = SplitIds(warehouseModel.NCompany).Select(c => Convert.ToInt64(c)).ToList();
                if (nCompanyIds.Count > 0)
                {
                    wheresql += @" and (a.FCOMPANYID in @NCompanyIds or a.FID in (select FWAREHOUSEID from T_BD_WAREHOUSECOMPANY where FCOMPANYID in @NCompanyIds)) ";
                    parameters.Add("NCompanyIds", nCompanyIds);
                }

                // A customer id takes priority over session scoping. If the customer has no
                // company, both subqueries return null, the comparisons are never true, and no
                // warehouses come back.
                if (warehouseModel.CustomerId != null && warehouseModel.CustomerId > 0)
                {
                    // A signed-in customer sees the warehouses of the company the customer belongs to.
                    wheresql += @" and (a.FCOMPANYID=(select FCOMPANY from T_BD_CUSTOMER where FID=@CustomerId)
                                    or a.FID in (select FWAREHOUSEID from T_BD_WAREHOUSECOMPANY where FCOMPANYID=(select FCOMPANY from T_BD_CUSTOMER where FID=@CustomerId))) ";
                    parameters.Add("CustomerId", warehouseModel.CustomerId);
                }
                else if (userSession != null && !string.IsNullOrWhiteSpace(userSession.AllCompany) && nCompanyIds.Count == 0
                    && (warehouseModel.CompanyId == null || warehouseModel.CompanyId <= 0))
                {
                    // Staff see the warehouses of the companies in their session; an explicit
                    // company filter replaces this.
                    List<long> sessionCompanies = SplitIds(userSession.AllCompany).Select(c => Convert.ToInt64(c)).ToList();
                    // This list is empty when AllCompany holds only commas or blanks, and then no
                    // company condition is added.
                    if (sessionCompanies.Count > 0)
                    {
                        // Warehouses with no owning company, where FCOMPANYID is null or 0, are
                        // visible to every staff session.
                        wheresql += @" and (a.FCOMPANYID in @SessionCompanyIds or isnull(a.FCOMPANYID,0)=0
                                        or a.FID in (select FWAREHOUSEID from T_BD_WAREHOUSECOMPANY where FCOMPANYID in @SessionCompanyIds)) ";
                        parameters.Add("SessionCompanyIds", sessionCompanies);
                    }
                }

                // Keywords is a contains match on either the number or the name.
                if (!string.IsNullOrWhiteSpace(warehouseModel.Keywords))
                {
                    wheresql += " and (a.FNUMBER like @Keywords or a.FNAME like @Keywords) ";
                    parameters.Add("Keywords", string.Format("%{0}%", warehouseModel.Keywords.Trim()));
                }

                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // The derived table c folds each warehouse's link rows into text with FOR XML
                    // PATH, and STUFF removes the leading comma, so links 3 and 5 give NCompany
                    // "3,5". Warehouses without links get '' through isnull. Style 20 formats
                    // CreateDate as "yyyy-mm-dd hh:mi:ss".
                    string selectSQL = $@"select a.FID Id,a.FNUMBER Number,a.FNAME Name,a.FADDRESS Address,a.FCONTACT Contact,a.FTEL Tel,a.FREMARKS Remarks
                                        ,a.FCOMPANYID CompanyId,bc.FCOMPANYNAME CompanyName,Convert(nvarchar,isnull(a.FFORBIDSTATUS,0)) ForbidStatus
                                        ,Convert(nvarchar,a.FCREATEDATE,20) CreateDate,isnull(c.NCompany,'') NCompany,isnull(c.NCompanyName,'') NCompanyName
                                        from T_BD_WAREHOUSE a
                                        left join T_BD_COMPANY bc on bc.FID=a.FCOMPANYID
                                        left join (select x.FWAREHOUSEID
                                            ,NCompany = STUFF((select ','+CONVERT(varchar,b.FCOMPANYID) from T_BD_WAREHOUSECOMPANY b where x.FWAREHOUSEID = b.FWAREHOUSEID for xml path('')),1,1,'')
                                            ,NCompanyName = STUFF((select ','+bcc.FCOMPANYNAME from T_BD_WAREHOUSECOMPANY b left join T_BD_COMPANY bcc on bcc.FID=b.FCOMPANYID where x.FWAREHOUSEID = b.FWAREHOUSEID for xml path('')),1,1,'')
                                            from T_BD_WAREHOUSECOMPANY x group by x.FWAREHOUSEID) c on c.FWAREHOUSEID=a.FID
                                        where {wheresql} order by a.FID;";
                    result = conn.Query<WarehouseModel>(selectSQL, parameters).ToList();
                }
            }
            catch (Exception ex)
            {
                logger.Error("QueryWarehouse error", ex);
                throw ex;
            }
            return result;
        }

        /// <summary>
        /// 仓库名称是否重复
        /// </summary>
        private static bool JudgeWarehouseRepeat(string name, long? id)
        {
            // A null id becomes 0, so when adding a warehouse every row counts. When modifying,
            // FID<>@Id leaves the edited row out.
            List<dynamic> rows = CommonDALHelper.QueryData(@"select FID from T_BD_WAREHOUSE where FNAME=@Name and FID<>@Id;",
                new { Name = name, Id = id ?? 0 }).ToList();
            return rows.Count > 0;
        }

        /// <summary>
        /// 逗号串拆成编号列表（去空白、去重）；非数字的项报错
        /// </summary>
        private static List<string> SplitIds(string ids)
        {
            List<string> list = new List<string>();
            // Null or blank text gives an empty list, and callers treat that as "no companies".
            if (string.IsNullOrWhiteSpace(ids)) return list;
            foreach (string item in ids.Split(','))
            {
                string id = item.Trim();
                // Empty items, such as those from ",," or a trailing comma, are skipped.
                if (id.Length == 0) continue;
                // One bad item rejects the whole list, so no partial list is ever returned.
                if (!long.TryParse(id, out long _))
                    throw new Exception(string.Format("公司编号{0}不正确！", id));
                // Repeated ids are kept once, in the order they first appear. Duplicates are found
                // by comparing the trimmed text.
                if (!list.Contains(id)) list.Add(id);
            }
            return list;
        }

        /// <summary>
        /// 去掉查询用、关联表用的字段，免得 GetSearchFormate 把它们当成列
        /// </summary>
        private static void ClearNonColumnFields(WarehouseModel warehouseModel)
        {
            // None of these fields is a column of T_BD_WAREHOUSE. Callers that need NCompany must
            // read it before this runs, because it is set to null here.
            warehouseModel.NCompany = null;
            warehouseModel.NCompanyName = null;
            warehouseModel.CompanyName = null;
            warehouseModel.CustomerId = null;
            warehouseModel.StaffId = null;
            warehouseModel.CreateDate = null;
        }
    }
}
