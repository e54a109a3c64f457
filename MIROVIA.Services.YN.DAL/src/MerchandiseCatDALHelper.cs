/*
 * Reads and maintains customs merchandise rows and their links to customers. QueryList builds an
 * optional WHERE clause from whichever filters are set and returns rows with a count of linked
 * customers per row, while MerchandiseCatGetCustomerList lists the links of one product. Push and
 * Delete open a connection, start a transaction and run their checks and writes inside it, so a
 * failure part way leaves no partial links. Add checks for a duplicate name before inserting.
 * Every method logs its exception under the shared logger and rethrows it to the caller.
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
    /// 通关商品（T_BD_MERCHANDISECAT）与可使用它的客户（T_BD_MERCHANDISECAT_CUSTOMER）。
    /// 「推送」把商品关联给客户。
    /// </summary>
    public class MerchandiseCatDALHelper
    {
        /// <summary>
        /// Named logger shared by every method here; each catch block logs the failure and then
        /// rethrows, so callers still see the exception.
        /// </summary>
        private static readonly ILog logger = LogManager.GetLogger("logger");

        /// <summary>
        /// 查询通关商品
        /// </summary>
        /// <param name="merchandiseCatModel">条件：Id、Name、EName、HSCode、CustomerId（已推送给该客户的）、Keywords（中英文名、海关编码模糊）</param>
        /// <returns></returns>
        public static List<MerchandiseCatModel> QueryList(MerchandiseCatModel merchandiseCatModel)
        {
            List<MerchandiseCatModel> result = new List<MerchandiseCatModel>();
            try
            {
                // A null filter is treated as an empty one, so the query then returns every
                // product.
                if (merchandiseCatModel == null) merchandiseCatModel = new MerchandiseCatModel();
                DynamicParameters parameters = new DynamicParameters();
                // Starts with an always-true condition so each filter below can append its own "
                // and ..." clause; parameters are added only for the filters that are set.
                string wheresql = " 1=1 ";
                // Id and CustomerId filters apply only to positive values; null, zero or negative
                // values are ignored rather than matching nothing.
                if (merchandiseCatModel.Id != null && merchandiseCatModel.Id > 0)
                {
                    wheresql += " and a.FID=@Id ";
                    parameters.Add("Id", merchandiseCatModel.Id);
                }
                if (!string.IsNullOrWhiteSpace(merchandiseCatModel.Name))
                {
                    wheresql += " and a.FNAME like @Name ";
                    // Name and EName are substring matches: Name "bag" becomes "%bag%" and matches
                    // any name containing it, while HSCode below is an exact match on the trimmed
                    // value.
                    parameters.Add("Name", string.Format("%{0}%", merchandiseCatModel.Name.Trim()));
                }
                if (!string.IsNullOrWhiteSpace(merchandiseCatModel.EName))
                {
                    wheresql += " and a.FENAME like @EName ";
                    parameters.Add("EName", string.Format("%{0}%", merchandiseCatModel.EName.Trim()));
                }
                if (!string.IsNullOrWhiteSpace(merchandiseCatModel.HSCode))
                {
                    wheresql += " and a.FHSCODE=@HSCode ";
                    parameters.Add("HSCode", merchandiseCatModel.HSCode.Trim());
                }
                if (merchandiseCatModel.CustomerId != null && merchandiseCatModel.CustomerId > 0)
                {
                    // Keeps only products that have a link row for this customer, that is, those
                    // already pushed to it.
                    wheresql += " and a.FID in (select FMERCHANDISECATID from T_BD_MERCHANDISECAT_CUSTOMER where FCUSTOMERID=@CustomerId) ";
                    parameters.Add("CustomerId", merchandiseCatModel.CustomerId);
                }
                if (!string.IsNullOrWhiteSpace(merchandiseCatModel.Keywords))
                {
                    wheresql += " and (a.FNAME like @Keywords or a.FENAME like @Keywords or a.FHSCODE like @Keywords) ";
                    // One keyword is searched in the Chinese name, the English name and the HS
                    // code at once, so "8471" finds a product whose HS code contains it even if
                    // neither name does.
                    parameters.Add("Keywords", string.Format("%{0}%", merchandiseCatModel.Keywords.Trim()));
                }

                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // CustomerCount is a correlated count of link rows per product; dates use
                    // style 20, giving text like yyyy-mm-dd hh:mi:ss, and the highest FID comes
                    // first.
                    string selectSQL = $@"select a.FID Id,a.FNAME Name,a.FENAME EName,a.FHSCODE HSCode,a.FUNIT Unit,a.FPRICE Price,a.FREMARKS Remarks
                                        ,(select count(1) from T_BD_MERCHANDISECAT_CUSTOMER c where c.FMERCHANDISECATID=a.FID) CustomerCount
                                        ,a.FCREATERID CreaterId,Convert(nvarchar,a.FCREATEDATE,20) CreateDate
                                        from T_BD_MERCHANDISECAT a
                                        where {wheresql} order by a.FID desc;";
                    result = conn.Query<MerchandiseCatModel>(selectSQL, parameters).ToList();
                }
            }
            catch (Exception ex)
            {
                logger.Error("MerchandiseCat QueryList error", ex);
                throw ex;
            }
            return result;
        }

        /// <summary>
        /// 查询商品已推送的客户（Id 必填）
        /// </summary>
        /// <param name="merchandiseCatModel"></param>
        /// <returns>每行一个客户：CustomerId、CustomerNumber、CustomerName</returns>
        public static List<MerchandiseCatModel> MerchandiseCatGetCustomerList(MerchandiseCatModel merchandiseCatModel)
        {
            List<MerchandiseCatModel> result = new List<MerchandiseCatModel>();
            try
            {
                // The product Id is required; a missing or non-positive Id throws before any
                // connection is opened.
                if (merchandiseCatModel == null || merchandiseCatModel.Id == null || merchandiseCatModel.Id <= 0)
                    throw new Exception("请选择通关商品！");

                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // Returns one row per link row, so a product with no links gives an empty
                    // list. The customer join is a left join, so a link whose customer row is gone
                    // still comes back with a null number and name. CreateDate here is the time
                    // the link was created, not the product.
                    string selectSQL = @"select a.FID Id,a.FNAME Name,a.FENAME EName,b.FCUSTOMERID CustomerId,c.FNUMBER CustomerNumber,c.FNAME CustomerName
                                        ,Convert(nvarchar,b.FCREATEDATE,20) CreateDate
                                        from T_BD_MERCHANDISECAT_CUSTOMER b
                                        inner join T_BD_MERCHANDISECAT a on a.FID=b.FMERCHANDISECATID
                                        left join T_BD_CUSTOMER c on c.FID=b.FCUSTOMERID
                                        where b.FMERCHANDISECATID=@Id order by c.FNUMBER;";
                    result = conn.Query<MerchandiseCatModel>(selectSQL, new { Id = merchandiseCatModel.Id }).ToList();
                }
            }
            catch (Exception ex)
            {
                logger.Error("MerchandiseCatGetCustomerList error", ex);
                throw ex;
            }
            return result;
        }

        /// <summary>
        /// 推送：把商品（Id）关联给客户（CustomerIds 逗号串，或 CustomerId）；已关联的跳过
        /// </summary>
        /// <param name="merchandiseCatModel"></param>
        /// <param name="userSession"></param>
        /// <returns>成功为 "true"</returns>
        public static string Push(MerchandiseCatModel merchandiseCatModel, UserSession userSession)
        {
            IDbTransaction trans = null;
            try
            {
                if (merchandiseCatModel == null || merchandiseCatModel.Id == null || merchandiseCatModel.Id <= 0)
                    throw new Exception("请选择通关商品！");

                // Builds a de-duplicated id list from CustomerIds plus CustomerId. For example,
                // CustomerIds "12, 7,,12" with CustomerId 5 gives [12, 7, 5]: blanks are skipped,
                // the repeated 12 is dropped, and a non-numeric entry throws with its text.
                List<long> customerIds = new List<long>();
                if (!string.IsNullOrWhiteSpace(merchandiseCatModel.CustomerIds))
                {
                    foreach (string item in merchandiseCatModel.CustomerIds.Split(','))
                    {
                        if (string.IsNullOrWhiteSpace(item)) continue;
                        if (!long.TryParse(item.Trim(), out long id)) throw new Exception(string.Format("客户编号{0}不正确！", item));
                        if (!customerIds.Contains(id)) customerIds.Add(id);
                    }
                }
                if (merchandiseCatModel.CustomerId != null && merchandiseCatModel.CustomerId > 0 && !customerIds.Contains(merchandiseCatModel.CustomerId.Value))
                    customerIds.Add(merchandiseCatModel.CustomerId.Value);
                // After merging, an empty list means neither field named a customer, which is
                // rejected.
                if (customerIds.Count == 0) throw new Exception("请选择要推送的客户！");

                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (conn.State == ConnectionState.Closed) conn.Open();
                    // All reads and writes below pass this transaction; if any check throws,
                    // Commit is never reached and the connection is disposed, so none of the
                    // inserts are kept.
                    trans = conn.BeginTransaction();

                    long exists = conn.QueryFirstOrDefault<long>("select count(1) from T_BD_MERCHANDISECAT where FID=@Id;", new { Id = merchandiseCatModel.Id }, trans);
                    if (exists <= 0) throw new Exception("通关商品不存在！");

                    // Dapper expands the list into an IN list. Every requested id must exist as a
                    // customer; with [12, 7, 5] requested and only 12 and 5 found, the message
                    // lists 7.
                    List<long> foundCustomers = conn.Query<long>("select FID from T_BD_CUSTOMER where FID in @Ids;", new { Ids = customerIds }, trans).ToList();
                    List<long> missing = customerIds.Except(foundCustomers).ToList();
                    if (missing.Count > 0) throw new Exception(string.Format("客户{0}不存在！", string.Join(",", missing)));

                    List<long> linked = conn.Query<long>("select FCUSTOMERID from T_BD_MERCHANDISECAT_CUSTOMER where FMERCHANDISECATID=@Id and FCUSTOMERID in @Ids;",
                        new { Id = merchandiseCatModel.Id, Ids = customerIds }, trans).ToList();
                    // Customers that are already linked are skipped: requesting [12, 7, 5] when 7
                    // is linked inserts only 12 and 5, so pushing twice adds no duplicate rows.
                    List<long> newIds = customerIds.Except(linked).ToList();
                    if (newIds.Count > 0)
                    {
                        long createrId = userSession != null ? userSession.UserId : 0;
                        // Dapper runs this insert once per element of the list, all inside the
                        // transaction; the creator is 0 when there is no session.
                        conn.Execute(@"insert T_BD_MERCHANDISECAT_CUSTOMER(FMERCHANDISECATID,FCUSTOMERID,FCREATERID) values (@Id,@CustomerId,@CreaterId);",
                            newIds.Select(c => new { Id = merchandiseCatModel.Id, CustomerId = c, CreaterId = createrId }).ToList(), trans);
                    }
                    trans.Commit();
                }
                // Returns the text "true" rather than a bool; any failure reaches the caller as an
                // exception instead.
                return "true";
            }
            catch (Exception ex)
            {
                logger.Error("MerchandiseCat Push error", ex);
                throw ex;
            }
        }

        /// <summary>
        /// 删除：只给 Id 时删除商品及其全部推送；同时给 CustomerId 时只取消对该客户的推送
        /// </summary>
        /// <param name="merchandiseCatModel"></param>
        /// <returns></returns>
        public static bool Delete(MerchandiseCatModel merchandiseCatModel)
        {
            IDbTransaction trans = null;
            bool result = false;
            try
            {
                if (merchandiseCatModel == null || merchandiseCatModel.Id == null || merchandiseCatModel.Id <= 0)
                    throw new Exception("请选择要删除的通关商品！");

                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (conn.State == ConnectionState.Closed) conn.Open();
                    trans = conn.BeginTransaction();
                    int count;
                    // A positive CustomerId narrows the delete to that single link; otherwise the
                    // product and all of its links are removed.
                    if (merchandiseCatModel.CustomerId != null && merchandiseCatModel.CustomerId > 0)
                    {
                        count = conn.Execute("delete T_BD_MERCHANDISECAT_CUSTOMER where FMERCHANDISECATID=@Id and FCUSTOMERID=@CustomerId;",
                            new { Id = merchandiseCatModel.Id, CustomerId = merchandiseCatModel.CustomerId }, trans);
                    }
                    else
                    {
                        // Links are deleted before the product so no link row is left pointing at
                        // a removed product id.
                        conn.Execute("delete T_BD_MERCHANDISECAT_CUSTOMER where FMERCHANDISECATID=@Id;", new { Id = merchandiseCatModel.Id }, trans);
                        count = conn.Execute("delete T_BD_MERCHANDISECAT where FID=@Id;", new { Id = merchandiseCatModel.Id }, trans);
                    }
                    // count reflects only the last delete: the link row in the first branch or the
                    // product row in the second. When it is 0 the transaction is rolled back, so
                    // deleting a product that does not exist also undoes its link deletes and
                    // returns false instead of throwing.
                    result = count > 0;
                    if (result)
                        trans.Commit();
                    else
                        trans.Rollback();
                }
            }
            catch (Exception ex)
            {
                logger.Error("MerchandiseCat Delete error", ex);
                throw ex;
            }
            return result;
        }

        /// <summary>
        /// 添加通关商品（Name 必填，不允许重名）
        /// </summary>
        /// <param name="merchandiseCatModel"></param>
        /// <returns></returns>
        public static bool Add(MerchandiseCatModel merchandiseCatModel)
        {
            bool result = false;
            try
            {
                if (merchandiseCatModel == null) throw new Exception("插入内容不能为空！");
                if (string.IsNullOrWhiteSpace(merchandiseCatModel.Name)) throw new Exception("商品名称不能为空！");
                // Trimmed before the duplicate check and the insert, so " Bag " and "Bag" count as
                // the same name.
                merchandiseCatModel.Name = merchandiseCatModel.Name.Trim();

                // Only the columns of T_BD_MERCHANDISECAT are kept for the insert.
                merchandiseCatModel.Id = null;
                merchandiseCatModel.CustomerId = null;
                merchandiseCatModel.CustomerIds = null;
                merchandiseCatModel.CustomerNumber = null;
                merchandiseCatModel.CustomerName = null;
                merchandiseCatModel.CustomerCount = null;
                merchandiseCatModel.CreateDate = null;

                // Builds the insert column and value lists from the model after the fields above
                // are cleared; an empty column list means there is nothing to insert.
                SearchFormateModel searchFormate = CommonFunctionHelper.GetSearchFormate(merchandiseCatModel);
                if (searchFormate == null || string.IsNullOrWhiteSpace(searchFormate.InsertField))
                    throw new Exception("插入内容不能为空！");

                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // Exact-name lookup; any existing row with this name rejects the insert.
                    long repeat = conn.QueryFirstOrDefault<long>("select count(1) from T_BD_MERCHANDISECAT where FNAME=@Name;", new { Name = merchandiseCatModel.Name });
                    if (repeat > 0) throw new Exception(string.Format("商品名称:{0}不允许重复，请核查！", merchandiseCatModel.Name));

                    // The column and value lists are spliced into the SQL text, while the values
                    // themselves are bound from the model's properties; SCOPE_IDENTITY returns the
                    // new FID, and a positive value makes the result true.
                    string insertSQL = $@"insert T_BD_MERCHANDISECAT {searchFormate.InsertField}
                                                values {searchFormate.InsertValue};SELECT SCOPE_IDENTITY();";
                    long id = conn.QueryFirstOrDefault<long>(insertSQL, merchandiseCatModel);
                    result = id > 0;
                }
            }
            catch (Exception ex)
            {
                logger.Error("MerchandiseCat Add error", ex);
                throw ex;
            }
            return result;
        }
    }
}
