/*
 * Provides static data-access operations over SQL Server through Dapper for master data: stocks
 * and their company links, channel tracking numbers, channel suppliers, client menus with post and
 * shortcut assignments, shelves, companies and their codes, and warehouse areas with their used
 * volume. There is also an OSS token fetch. Most methods open their own SqlConnection from
 * ConfigHelper and build SQL from the SearchFormateModel that
 * CommonFunctionHelper.GetSearchFormate derives from the model, which then also serves as Dapper's
 * parameter source. Multi-step writes open the connection and run on one transaction; if an
 * exception is thrown before Commit, disposing the connection rolls that transaction back. Company
 * writes clear CommonCache.CompanyInfoCache. Several methods recompute an area's used storage
 * through RefreshWarehouseCapacity and write it back by area name.
 */
using Dapper;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using MIROVIA.Services.YN.DAL.ToolClass;
using MIROVIA.Services.YN.Library;
using MIROVIA.Services.YN.Model;

namespace MIROVIA.Services.YN.DAL
{
    /// <summary>
    /// 基础资料的数据操作
    /// </summary>
    public class BaseDataDALHelper
    {
        /// <summary>
        /// 仓库管理
        /// </summary>
        #region 仓库

        /// <summary>
        /// 新增仓库
        /// </summary>
        /// <param name="stockModel"></param>
        /// <returns></returns>
        public static bool AddStock(StockModel stockModel)
        {
            // Inserts one stock row, then links it to each company id listed in NCompany. Success
            // means SCOPE_IDENTITY yielded an id above zero, and the links are written only in
            // that case. The stock insert and the link inserts run without a transaction, so each
            // statement takes effect on its own.
            bool bResult = false;
            try
            {
                // NCompany arrives as comma-separated company ids: "3,5" gives ["3","5"]. It is
                // copied here and set to null before the model is handed to GetSearchFormate and
                // used as the insert's parameter source. The ids are written only to
                // T_BD_STOCKCOMPANY.
                List<string> ncompayns = new List<string>();
                if (!string.IsNullOrWhiteSpace(stockModel.NCompany))
                {
                    ncompayns = stockModel.NCompany.Split(',').ToList();
                    stockModel.NCompany = null;
                }
                SearchFormateModel searchFormateModel = CommonFunctionHelper.GetSearchFormate(stockModel);
                // A null format is treated as empty insert content and aborts before any
                // connection is opened.
                if (searchFormateModel == null) throw new Exception("插入内容不能为空！");

                //验证是否重复
                if (CommonDALHelper.JudgeStockRepeat(stockModel.Number, stockModel.Id)) throw new Exception(string.Format("仓库编码:{0}不允许重复，请核查！", stockModel.Number));

                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // The INSERT and SELECT SCOPE_IDENTITY() run as one batch, so the scalar read
                    // by QueryFirstOrDefault<int> is the identity generated by this insert. That
                    // id is both the success test and the FSTOCKID of the link rows.
                    string sql = string.Format(@"insert T_BD_Stock {0}
                                                                values {1};SELECT SCOPE_IDENTITY();", searchFormateModel.InsertField, searchFormateModel.InsertValue);
                    int iResult = conn.QueryFirstOrDefault<int>(sql, stockModel);
                    bResult = iResult > 0;

                    if (bResult)
                    {
                        sql = @"insert T_BD_STOCKCOMPANY(FSTOCKID,FCOMPANYID) values (@StockId,@CompanyId)";
                        if (ncompayns != null && ncompayns.Count > 0)
                        {
                            List<object> lstParam = new List<object>();
                            foreach (var nc in ncompayns)
                            {
                                // Dapper runs the link insert once per list element: new stock 42
                                // with "3,5" gives rows (42,3) and (42,5). Company ids are sent as
                                // the strings produced by Split, and an id repeated in NCompany is
                                // sent twice.
                                lstParam.Add(new { StockId = iResult, CompanyId = nc });
                            }
                            conn.Execute(sql, lstParam);
                        }   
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
        /// 修改仓库
        /// </summary>
        /// <param name="stockModel"></param>
        /// <returns></returns>
        public static bool ModifyStock(StockModel stockModel)
        {
            // Updates a stock row and brings its company links in line with NCompany, all on one
            // transaction. The UPDATE comes from GetSearchFormate and is keyed by its PKField.
            // When NCompany is empty the links are left as they are. The method returns true
            // whenever Commit is reached, even when the UPDATE matched no row. Failures surface as
            // exceptions, and the uncommitted transaction is rolled back when the connection is
            // disposed.
            IDbTransaction trans = null;
            bool bResult = false;
            try
            {
                List<string> ncompayns = new List<string>();
                if (!string.IsNullOrWhiteSpace(stockModel.NCompany))
                {
                    ncompayns = stockModel.NCompany.Split(',').ToList();
                    stockModel.NCompany = null;
                }
                SearchFormateModel searchFormateModel = CommonFunctionHelper.GetSearchFormate(stockModel);
                // These checks run before any connection is opened. A missing format or missing
                // primary-key clause stops the edit. JudgeStockRepeat is given both the number and
                // this stock's Id, and a true answer also stops the edit.
                if (searchFormateModel == null) throw new Exception("更新内容不能为空！");
                //主键字段是否为空
                if (string.IsNullOrWhiteSpace(searchFormateModel.PKField)) throw new Exception("更新时不能没有主键！");
                //判断是否重复
                if (CommonDALHelper.JudgeStockRepeat(stockModel.Number, stockModel.Id)) throw new Exception(string.Format("仓库编码:{0}不允许重复，请核查！", stockModel.Number));

                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // The transaction needs an open connection, so the connection is opened here
                    // explicitly rather than left for Dapper to open per call.
                    if (conn.State == System.Data.ConnectionState.Closed)
                        conn.Open();
                    trans = conn.BeginTransaction();


                    string sql = string.Format(@"Update T_BD_Stock set {0}
                                                                where  {1};", searchFormateModel.UpdateField, searchFormateModel.PKField);
                    int iResult = conn.Execute(sql, stockModel, trans);
                    bResult = iResult > 0;


                    if (bResult)
                    {
                        bResult = false;
                        if (ncompayns != null && ncompayns.Count > 0)
                        {
                            // Links are synchronised in three steps on the same transaction:
                            // delete the links whose company is not in the posted list, read what
                            // remains, then insert the posted ids still missing. Example: stored
                            // {1,2,3} and posted "2,4" delete 1 and 3, leave {2}, and Except
                            // yields [4], so (Id,4) is inserted. Dapper expands @PostId into one
                            // parameter per list element.
                            sql = @"delete T_BD_STOCKCOMPANY where FSTOCKID=@StockId and FCOMPANYID not in @PostId;";
                            conn.Execute(sql, new { StockId = stockModel.Id, PostId = ncompayns }, trans);

                            sql = @"select FCOMPANYID from T_BD_STOCKCOMPANY where FSTOCKID=@StockId;";
                            var nBCompany = conn.Query<string>(sql, new { StockId = stockModel.Id }, trans).ToList();
                            // Except also drops duplicates from the posted list, so a repeated id
                            // is inserted at most once here.
                            var lstNewId = ncompayns.Except(nBCompany).ToList();
                            sql = @"insert T_BD_STOCKCOMPANY(FSTOCKID,FCOMPANYID) values (@StockId,@CompanyId)";
                            if (lstNewId != null && lstNewId.Count > 0)
                            {
                                List<object> lstParam = new List<object>();
                                foreach (var nc in lstNewId)
                                {
                                    lstParam.Add(new { StockId = stockModel.Id, CompanyId = nc });
                                }
                                conn.Execute(sql, lstParam, trans);
                            }
                        }
                    }

                    // Every path that gets here commits, whether or not the UPDATE matched a row,
                    // and bResult is forced to true afterwards.
                    trans.Commit();
                    bResult = true;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return bResult;
        }

        /// <summary>
        /// 禁用仓库
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="forbiddenModel"></param>
        /// <returns></returns>
        public static bool ForbiddenStock(UserSession userSession, ForbiddenModel forbiddenModel)
        {
            // Passes the stock table name, the session and forbiddenModel unchanged to
            // CommonDALHelper.Forbidden, and returns its answer.
            bool bResult = false;
            try
            {
                bResult = CommonDALHelper.Forbidden(userSession, DBTableName.Stock, forbiddenModel);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return bResult;
        }

        /// <summary>
        /// 查询仓库
        /// </summary>
        /// <param name="stockModel"></param>
        /// <returns></returns>
        public static List<StockModel> QueryStock(StockModel stockModel, UserSession userSession)
        {
            // Builds a WHERE clause from the filter model and returns rows of V_BD_Stock. Each row
            // is joined with its comma-joined company ids and names and with the phone of a
            // customer's sales staff. SaleerId, CompanyId and ForbidStatus are copied into locals
            // and set to null on the model before GetSearchFormate reads it; the locals then drive
            // the clauses added below. The caller's model is changed in place: those fields end up
            // null and Keywords gains % signs.
            List<StockModel> lstResult = new List<StockModel>();
            try
            {
                string salerId = "";
                long CompanyId = 0;
                if (!string.IsNullOrWhiteSpace(stockModel.SaleerId))
                {
                    // long.Parse both checks and normalises the saler id, so "007" becomes "7". A
                    // non-numeric value throws FormatException before any query runs. The
                    // normalised text is what later goes into the SQL.
                    salerId = long.Parse(stockModel.SaleerId).ToString();
                    stockModel.SaleerId = null;
                }

                // CompanyIdNew keeps the raw company id, with null read as 0, before the model
                // field is cleared below. The 99999 branch further down tests this value.
                long CompanyIdNew = stockModel.CompanyId == null ? 0 : Convert.ToInt64(stockModel.CompanyId);

                // Any value of 1 or more, 99999 included, is moved into CompanyId and cleared from
                // the model. Zero or negative values stay on the model.
                if (stockModel.CompanyId != null && stockModel.CompanyId >= 1)
                {
                    CompanyId = System.Convert.ToInt64(stockModel.CompanyId);
                    stockModel.CompanyId = null;
                }

                string sForbid = "";
                if (!string.IsNullOrWhiteSpace(stockModel.ForbidStatus))
                {
                    sForbid = stockModel.ForbidStatus;
                    stockModel.ForbidStatus = null;
                }

                SearchFormateModel searchFormateModel = CommonFunctionHelper.GetSearchFormate(stockModel);

                // sqlWhere starts as " 1=1 " so every later fragment can begin with " and ".
                string sqlWhere = " 1=1 ";
                if (!string.IsNullOrWhiteSpace(searchFormateModel.QueryField))
                    sqlWhere += " and " + searchFormateModel.QueryField;
                // When the model carries a primary key, only its presence is used. The condition
                // is written against the view alias as a.Id=@Id and bound from the model's Id.
                if (!string.IsNullOrWhiteSpace(searchFormateModel.PKField))
                {
                    sqlWhere += string.Format(" and a.Id=@Id");
                }
                // An empty ForbidStatus keeps only rows with ForbidStatus 0. "0" or "1" filters on
                // that value. Any other non-empty value adds no status filter, so both states are
                // returned.
                if (!string.IsNullOrWhiteSpace(sForbid))
                {
                    if (sForbid == "0" || sForbid == "1")
                    {
                        sqlWhere += string.Format(" and a.ForbidStatus = {0} ", sForbid);
                    }
                }
                else
                {
                    sqlWhere += string.Format(" and a.ForbidStatus = 0 ");
                }

                //关联公司进行匹配
                if (CompanyId > 0 && CompanyId!= 99999)
                {
                    // A positive company id other than 99999 keeps only stocks that have a link to
                    // that company in T_BD_STOCKCOMPANY.
                    sqlWhere += string.Format(" and a.Id in (select FSTOCKID from T_BD_STOCKCOMPANY where FCOMPANYID={0})", CompanyId);
                }
                else if (CompanyIdNew == 99999)
                {
                    // For 99999 the company list comes from the session user's staff row instead.
                    // FNCOMPANY "3,5" becomes 3','5 after each comma is replaced with ',' and is
                    // then wrapped as ('3','5') inside IN. Rows[0] throws when no staff row exists
                    // for userSession.UserId.
                    string sql = "select * from T_BD_STAFF where fid=" + userSession.UserId;
                    DataTable staffTable = SqlHelper.Query(sql).Tables[0];
                    string ncompany = staffTable.Rows[0]["FNCOMPANY"].ToString().Replace(",", "','");
                    sqlWhere += " and id in (select FSTOCKID from T_BD_STOCKCOMPANY where FCOMPANYID in('" + ncompany + "'))";
                }

                if (!string.IsNullOrWhiteSpace(stockModel.Keywords))
                {
                    // Keywords is wrapped in % for a contains match and left on the model, which
                    // is the parameter source of the final query. GetKeywordsSearchCondition
                    // extends sqlWhere through its ref argument.
                    stockModel.Keywords = string.Format("%{0}%", stockModel.Keywords);
                    string sKeywordsFieldPlus = CommonFunctionDALHelper.GetKeywordsSearchCondition(stockModel.FormNO, ref sqlWhere);
                }
                // salerIdNew always fills the customer id in the staff join of the final SELECT,
                // and is "0" when no saler was given. Phone is the stock's own number when
                // IsSaleTel is 0 and the joined staff FTEL otherwise. Tel falls back to '' when no
                // staff row joins.
                string salerIdNew = "0";
                //获取KA客户的仓库
                if (!string.IsNullOrWhiteSpace(salerId))
                {
                    salerIdNew = salerId;
                    // With a saler id, only stocks linked to that customer's FCompany are kept.
                    sqlWhere += string.Format(" and a.Id in (select FSTOCKID from T_BD_STOCKCOMPANY where FCOMPANYID=( select FCompany from T_BD_CUSTOMER where FId={0})) ", salerId);
                }
                
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // The derived table c builds NCompany and NCompanyName per FSTOCKID by FOR XML
                    // PATH('') concatenation. Each row contributes ','+value, and
                    // STUFF(...,1,1,'') removes the leading comma: ids 3 and 5 give ",3,5", then
                    // "3,5". Stocks with no links get NULL in both columns. DISTINCT collapses any
                    // rows repeated by the joins.
                    string sql = string.Format(@"select distinct Id,Number,Name,CountryId,CountryNumber,CountryName,State,City,Address,Remarks
                                                ,Contact,case when isnull(IsSaleTel,0)='0' then Phone else b.FTEL end as Phone,WorkHours,ForbidStatus
                                                ,PostCode,isnull(b.FTEL,'') as Tel ,isnull(IsSaleTel,0) IsSaleTel,CreateDate,NCompany,NCompanyName
                                                from V_BD_Stock a left join (select FSTOCKID
                                                ,NCompany = STUFF((select ','+CONVERT(varchar,FCOMPANYID) from dbo.T_BD_STOCKCOMPANY b where a.FSTOCKID = b.FSTOCKID  for xml path('')),1,1,'')
                                                ,NCompanyName = STUFF((select ','+c.FCOMPANYNAME from dbo.T_BD_STOCKCOMPANY b left join T_BD_COMPANY c on c.FID=b.FCOMPANYID where a.FSTOCKID = b.FSTOCKID  for xml path('')),1,1,'')
                                                from dbo.T_BD_STOCKCOMPANY a  group by FSTOCKID ) c on c.FSTOCKID=a.Id
                                                
                                                left join T_BD_STAFF b on b.FID =(select FSaleerid from T_BD_CUSTOMER where FId={1}) 
                                                
                                                               where  {0};", sqlWhere, salerIdNew);
                    // Dapper binds @Id, the keyword parameter and any other names in sqlWhere from
                    // the modified stockModel.
                    lstResult = conn.Query<StockModel>(sql, stockModel).ToList();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return lstResult;
        }

        #endregion




        /// <summary>
        /// 渠道单号管理
        /// </summary>
        #region 渠道单号

        /// <summary>
        /// 新增渠道单号
        /// </summary>
        /// <returns></returns>
        public static bool AddChannelNo(ChannelNo channelNo)
        {
            // Inserts one T_BD_CHANNELNO row per line of BatchNo for one shipping channel, in a
            // single transaction. The result is true when the total row count from Dapper's
            // per-item execution is above zero.
            bool bResult = false;
            try
            {
                // BatchNo must be non-empty and the channel id at least 1. Both are checked before
                // the connection opens.
                if (string.IsNullOrEmpty(channelNo.BatchNo) || channelNo.ShippingChannelId < 1)
                {
                    throw new Exception("单号和渠道不能为空！");
                }
                IDbTransaction trans = null;
                // Lines are split on "\n" only, and empty entries are kept here and skipped in the
                // loop. Every space inside a line is removed, so "AB 12\n\nCD34" inserts AB12 and
                // CD34.
                List<string> lstExpressNo = channelNo.BatchNo.Split(new String[] { "\n" }, StringSplitOptions.None).ToList();
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (conn.State == System.Data.ConnectionState.Closed)
                        conn.Open();
                    trans = conn.BeginTransaction();
                    string sql = @"insert T_BD_CHANNELNO (FEXPRESSNO,FSHIPPINGCHANNELID,FCREATERID)
                                                                    values (@ExpressNo,@ShippingChannelId,@CreaterId);";
                    List<object> lstParam = new List<object>();
                    foreach (string expressNo in lstExpressNo)
                    {
                        string expressNoClear = expressNo.Replace(" ", "");//去除空格
                        if (string.IsNullOrWhiteSpace(expressNoClear))
                            continue;
                        // Channel and creator ids are sent as strings. If every line is blank the
                        // list is empty: Execute runs nothing and returns 0, so the method returns
                        // false.
                        lstParam.Add(new { ExpressNo = expressNoClear, ShippingChannelId = channelNo.ShippingChannelId.ToString(), CreaterId = channelNo.CreaterId.ToString() });
                    }
                    int iResult = conn.Execute(sql, lstParam, trans);
                    trans.Commit();
                    bResult = iResult > 0;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return bResult;
        }

        /// <summary>
        /// 导入渠道单号
        /// </summary>
        /// <returns></returns>
        public static bool ImportChannelNo(ChannelNo channelNo)
        {
            // Does the same insert as AddChannelNo, but the numbers come from an uploaded
            // spreadsheet. The relative FilePath is appended to the configured import folder,
            // confined to that folder by IsUnderFolder, checked for existence, and read into a
            // DataTable by ExcelHeper.ReadExcelFile. All rows are then inserted in one
            // transaction.
            bool bResult = false;
            try
            {
                if (channelNo.ShippingChannelId < 1)
                {
                    throw new Exception("渠道不能为空！");
                }
                if (string.IsNullOrWhiteSpace(channelNo.FilePath))
                {
                    throw new Exception("文件路径不能为空!");
                }

                string importFolder = ConfigHelper.GetConfigValue(ConfigKey.ImportFilePath);
                // The path is built by plain concatenation, so FilePath is expected to be relative
                // to the import folder: folder "D:\imp\" and "a.xlsx" give "D:\imp\a.xlsx".
                // IsUnderFolder resolves both to full paths, so a value such as "..\x.xlsx" that
                // leaves the folder is refused.
                string filePath = importFolder + channelNo.FilePath;
                if (!IsUnderFolder(importFolder, filePath))
                {
                    throw new Exception("文件路径不正确!");
                }
                if (!System.IO.File.Exists(filePath))
                {
                    throw new Exception("找不到上传文件!");
                }

                //读取数据源
                DataTable dtbl = new DataTable();
                ExcelHeper.ReadExcelFile(filePath, ref dtbl, null, 0);
                // An empty sheet, or a reader that leaves the table null, stops the import before
                // a connection is opened.
                if (dtbl == null || dtbl.Rows.Count == 0) throw new Exception("文件内容为空!");

                IDbTransaction trans = null;
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (conn.State == System.Data.ConnectionState.Closed)
                        conn.Open();
                    trans = conn.BeginTransaction();
                    string sql = @"insert T_BD_CHANNELNO (FEXPRESSNO,FSHIPPINGCHANNELID,FCREATERID)
                                                                    values (@ExpressNo,@ShippingChannelId,@CreaterId);";
                    // The header check runs after the transaction has begun. Throwing here
                    // disposes the connection, and the open transaction with it, with nothing
                    // written.
                    if (!dtbl.Columns.Contains("单号"))
                    {
                        throw new Exception("文件中必须要有【单号】列!");
                    }
                    List<object> lstParam = new List<object>();
                    for (int i = 0; i < dtbl.Rows.Count; i++)
                    {
                        // Each value is read from column index 0 and trimmed at both ends, and
                        // blank cells are skipped. Unlike AddChannelNo, inner spaces are kept.
                        string expressNo = dtbl.Rows[i][0].ToString().Trim();
                        if (string.IsNullOrWhiteSpace(expressNo))
                            continue;
                        lstParam.Add(new { ExpressNo = expressNo, ShippingChannelId = channelNo.ShippingChannelId.ToString(), CreaterId = channelNo.CreaterId.ToString() });
                    }
                    int iResult = conn.Execute(sql, lstParam, trans);
                    trans.Commit();
                    bResult = iResult > 0;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return bResult;
        }



        /// <summary>
        /// 删除渠道单号
        /// </summary>
        /// <param name="channelNo"></param>
        /// <returns></returns>
        public static bool DeleteChannelNo(ChannelNo channelNo)
        {
            // BatchNo carries comma-separated FID values here, so "7,9" deletes FID 7 and 9. The
            // method returns true after the commit even when no row matched.
            bool bResult = false;
            IDbTransaction trans = null;
            try
            {
                if (channelNo == null || string.IsNullOrEmpty(channelNo.BatchNo))
                {
                    throw new Exception("Id不能为空！");
                }

                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (conn.State == System.Data.ConnectionState.Closed)
                        conn.Open();
                    trans = conn.BeginTransaction();
                    string sql = @"delete T_BD_CHANNELNO  where FID in @Ids;";
                    // Dapper expands the string array from Split into an IN list with one
                    // parameter per element.
                    conn.Execute(sql, new { Ids = channelNo.BatchNo.Split(',') }, trans);
                    trans.Commit();
                    bResult = true;
                }
            }

            catch (Exception ex)
            {
                throw ex;
            }
            return bResult;
        }

        /// <summary>
        /// 渠道单号查询
        /// </summary>
        /// <param name="channelNo"></param>
        /// <returns></returns>
        public static List<V_ChannelNo> QueryChannelNo(V_ChannelNo channelNo)
        {
            // Lists channel numbers with creator and channel names, highest Id first. A
            // ChannelSupplierId above zero filters FSHIPPINGCHANNELID, ExpressNo is a contains
            // match, and Used is an exact match. Filters left empty add nothing.
            List<V_ChannelNo> lstResult = new List<V_ChannelNo>();
            try
            {
                string sqlWhere = " 1=1 ";

                if (channelNo.ChannelSupplierId > 0)
                {
                    sqlWhere += string.Format(" and  FSHIPPINGCHANNELID={0}", channelNo.ChannelSupplierId);
                }
                if (!string.IsNullOrWhiteSpace(channelNo.ExpressNo))
                {
                    sqlWhere += " and a.FEXPRESSNO like @ExpressNo";
                }

                if (!string.IsNullOrWhiteSpace(channelNo.Used))
                {
                    sqlWhere += " and a.FUSED = @Used";
                }

                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    string sql = string.Format(@"select a.FID as Id,a.FSHIPPINGCHANNELID as ChannelSupplierId,a.FEXPRESSNO as ExpressNo, 
                                                    b.FNAME as CreaterName,c.FCHANNELNAME as ChannelSupplierName ,FUSED as Used ,
                                                    a.FCREATEDATE,a.FCREATERID from T_BD_CHANNELNO  a  
                                                    left join T_BD_STAFF b on a.FCREATERID=b.FID  
                                                    left join T_BD_CHANNEL_SUPPLIER c on a.FSHIPPINGCHANNELID=c.FId  
                                                    where  {0} order by Id Desc ;", sqlWhere);
                    // Both parameters are always sent. When ExpressNo is empty the pattern is
                    // "%%", and it binds to nothing because its clause was not added.
                    lstResult = conn.Query<V_ChannelNo>(sql, new { ExpressNo = "%" + channelNo.ExpressNo + "%", Used = channelNo.Used }).ToList();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return lstResult;
        }

        #endregion




        /// <summary>
        /// 渠道供应商管理
        /// </summary>
        #region 渠道供应商

        /// <summary>
        /// 新增供应商
        /// </summary>
        /// <returns></returns>
        public static bool AddChannelSupplier(ChannelSupplier channelSupplier)
        {
            // Inserts a channel supplier from the fields GetSearchFormate produces. Success means
            // SCOPE_IDENTITY returned an id above zero. No log entry is written here.
            bool bResult = false;
            try
            {
                SearchFormateModel searchFormateModel = CommonFunctionHelper.GetSearchFormate(channelSupplier);
                if (searchFormateModel == null) throw new Exception("插入内容不能为空！");
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    string sql = string.Format(@"insert T_BD_CHANNEL_SUPPLIER {0}
                                                                values {1};SELECT SCOPE_IDENTITY();", searchFormateModel.InsertField, searchFormateModel.InsertValue);
                    int iResult = conn.QueryFirstOrDefault<int>(sql, channelSupplier);
                    bResult = iResult > 0;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return bResult;
        }

        /// <summary>
        /// 修改渠道供应商
        /// </summary>
        /// <returns></returns>
        public static bool ModifyChannelSupplier(ChannelSupplier channelSupplier)
        {
            // Updates a supplier using the generated primary-key clause. A format and a PK clause
            // are both required before a connection is opened.
            bool bResult = false;
            try
            {
                SearchFormateModel searchFormateModel = CommonFunctionHelper.GetSearchFormate(channelSupplier);
                if (searchFormateModel == null) throw new Exception("更新内容不能为空！");
                if (string.IsNullOrWhiteSpace(searchFormateModel.PKField)) throw new Exception("更新时不能没有主键！");


                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    string sql = string.Format(@"Update T_BD_CHANNEL_SUPPLIER set {0}
                                                                where  {1};", searchFormateModel.UpdateField, searchFormateModel.PKField);
                    int iResult = conn.Execute(sql, channelSupplier);
                    bResult = iResult > 0;


                    // The log entry is written after the UPDATE whether or not a row matched, with
                    // the model's ModifierId as user and Id as bill.
                    CommonDALHelper.WriteOperateLog(new OperationLogModel
                    {
                        UserId = channelSupplier.ModifierId,
                        BillId = channelSupplier.Id,
                        TableName = DBTableName.ChannelSupplier,
                        OperateDate = DateTime.Now.ToString(),
                        OperateType = "修改成本",
                        Contents = string.Format("修改成本渠道")
                    });
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
            return bResult;
        }

        /// <summary>
        /// 查询渠道供应商
        /// </summary>
        /// <param name="stockModel"></param>
        /// <returns></returns>
        public static List<ChannelSupplier> QueryChannelSupplier(ChannelSupplier channelSupplier, UserSession userSession)
        {
            // Filters V_BD_Channel_supplier with the generated QueryField plus Id, keyword and
            // company conditions. The PK condition uses the bare Id because this view has no
            // alias.
            List<ChannelSupplier> lstResult = new List<ChannelSupplier>();
            try
            {
                SearchFormateModel searchFormateModel = CommonFunctionHelper.GetSearchFormate(channelSupplier);
                string sqlWhere = " 1=1 ";
                if (!string.IsNullOrWhiteSpace(searchFormateModel.QueryField))
                    sqlWhere += " and " + searchFormateModel.QueryField;
                if (!string.IsNullOrWhiteSpace(searchFormateModel.PKField))
                {
                    sqlWhere += string.Format(" and Id=@Id");
                }
                if (!string.IsNullOrWhiteSpace(channelSupplier.Keywords))
                {
                    channelSupplier.Keywords = string.Format("%{0}%", channelSupplier.Keywords);
                    string sKeywordsFieldPlus = CommonFunctionDALHelper.GetKeywordsSearchCondition(channelSupplier.FormNO, ref sqlWhere);
                }
                if (userSession!= null && !string.IsNullOrWhiteSpace(userSession.AllCompany))
                {
                    // AllCompany is placed into the SQL as-is inside IN (...), so it must be a
                    // comma-separated list of numeric ids: "3,5" gives CompanyId in (3,5). A null
                    // session or empty AllCompany adds no company filter.
                    sqlWhere += string.Format(" and CompanyId in ({0}) ", userSession.AllCompany);
                }
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    string sql = string.Format(@"select Id,Number,ChannelName,Account,Remark,SupplierId,PrintFormatId,ForbidderId,ForbidStatus,ForbidDate,
                                                 CreateId,CreateDate,ModifierId,ModifyDate,CreaterName,ModiferName,ForbidderName,SupplierName,PrintFormatName,  
                                                    CountryId,CountryName,GoodsNatureName,GoodsNatureId,CompanyId,CompanyName from V_BD_Channel_supplier 
                                                                where  {0};", sqlWhere);
                    lstResult = conn.Query<ChannelSupplier>(sql, channelSupplier).ToList();
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
            return lstResult;
        }

        /// <summary>
        /// 查询渠道供应商
        /// </summary>
        /// <param name="stockModel"></param>
        /// <returns></returns>
        public static List<ChannelSupplierDropDown> QueryChannelSupplierNew(ChannelSupplier channelSupplier, UserSession userSession)
        {
            // Returns the id and name of enabled suppliers (FFORBIDSTATUS=0) whose company is
            // linked to the session user in T_BD_STAFFCOMPANY.
            List<ChannelSupplierDropDown> lstResult = new List<ChannelSupplierDropDown>();
            try
            {

                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // The user id is formatted into the SQL text. Without DISTINCT, a supplier
                    // appears once per matching staff-company link row.
                    string sql = string.Format(@"select a.FID as Id,a.FCHANNELNAME as ChannelName from T_BD_CHANNEL_SUPPLIER a inner join T_BD_STAFFCOMPANY b on a.FCOMPANYID =b.FCOMPANYID where a.FFORBIDSTATUS=0 and b.FSTAFFID={0};", userSession.UserId);
                    lstResult = conn.Query<ChannelSupplierDropDown>(sql, channelSupplier).ToList();
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
            return lstResult;
        }

        /// <summary>
        /// 查询渠道供应商conditionName
        /// </summary>
        /// <param name="stockModel"></param>
        /// <returns></returns>
        public static List<ChannelSupplier> QueryChannelSupplier_Condition(ChannelSupplier channelSupplier, UserSession userSession)
        {
            // Applies the same generated filter and Id test as QueryChannelSupplier, without
            // keywords or company limits, and returns only Id, Number and ChannelName.
            List<ChannelSupplier> lstResult = new List<ChannelSupplier>();
            try
            {
                SearchFormateModel searchFormateModel = CommonFunctionHelper.GetSearchFormate(channelSupplier);
                string sqlWhere = " 1=1 ";
                if (!string.IsNullOrWhiteSpace(searchFormateModel.QueryField))
                    sqlWhere += " and " + searchFormateModel.QueryField;
                if (!string.IsNullOrWhiteSpace(searchFormateModel.PKField))
                {
                    sqlWhere += string.Format(" and Id=@Id");
                }
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    string sql = string.Format(@"select Id,Number,ChannelName from V_BD_Channel_supplier 
                                                                where  {0};", sqlWhere);
                    lstResult = conn.Query<ChannelSupplier>(sql, channelSupplier).ToList();
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
            return lstResult;
        }


        /// <summary>
        /// 禁用渠道供应商
        /// </summary>
        /// <param name="forbiddenModel"></param>
        /// <returns></returns>
        public static bool ForbiddenChannelSupplier(UserSession userSession, ForbiddenModel forbiddenModel)
        {
            // Sets the status on every supplier in IdCollection with one UPDATE, and returns true
            // when at least one row changed. A null model or an empty id list is refused first.
            bool bResult = false;
            try
            {
                if (forbiddenModel == null || forbiddenModel.IdCollection.Count == 0) throw new Exception("Id不允许为空！");
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    string sql = string.Format(@"Update T_BD_CHANNEL_SUPPLIER set FFORBIDSTATUS=@ForbidStatus
                                                                ,FFORBIDDERID=@ForbidderId,FFORBIDDATE=getdate()
                                                                ,FMODIFIERID=@ForbidderId,FMODIFYDATE=getdate()
                                                                where  FID in @Ids;");
                    // The session user becomes both forbidder and modifier. Both dates come from
                    // the server's getdate(), and Dapper expands @Ids into an IN list.
                    var tmpresult = conn.Execute(sql, new { ForbidderId = userSession.UserId, ForbidStatus = forbiddenModel.Status, Ids = forbiddenModel.IdCollection });

                    bResult = tmpresult > 0;
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
            return bResult;
        }


        #endregion




        /// <summary>
        /// 客户端菜单
        /// </summary>
        #region 客户端菜单

        /// <summary>
        /// 查询菜单
        /// </summary>
        /// <param name="stockModel"></param>
        /// <returns></returns>
        public static List<MenuModel> QueryMenu(MenuModel menuModel)
        {
            // Reads menus with their group names from T_BD_SUPPORTINFO, ordered by FSORTORDER. A
            // positive Id selects that one menu and MENUTYPE is then ignored. Otherwise a
            // non-empty MENUTYPE filters by type, and with neither set every menu is returned.
            List<MenuModel> lstResult = new List<MenuModel>();
            try
            {

                string sqlWhere = "";
                if (menuModel.Id != null && menuModel.Id > 0)
                {
                    // The Id is formatted into the text in quotes, while the type uses the
                    // @MenuType parameter.
                    sqlWhere += string.Format(" and a.FID='{0}' ", menuModel.Id);
                }
                else if (menuModel.MENUTYPE != null && menuModel.MENUTYPE.Length > 0)
                {
                    sqlWhere += " and a.FMENUTYPE=@MenuType ";
                }
                // ORDER BY is appended to the filter string, so it must stay the last fragment
                // added.
                sqlWhere += " order by a.FSORTORDER asc ";
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    string sql = string.Format(@"					select 
                    a.FID as Id, FMENUNAME as MENUNAME,
                    FICON as ICON,FURL as URL,FSORTORDER as SORTORDER,FMENUTYPE as MENUTYPE,FAUTHORITY as AUTHORITY,FMENUENNAME as MenuEnName,
                    FPARENTID as PARENTID,a.FFORBIDSTATUS as FORBIDSTATUS,a.FFORBIDDERID as FORBIDDERID,a.FFORBIDDATE as FORBIDDATE,
                    a.FMODIFIERID as MODIFIERID,a.FMODIFYDATE as MODIFYDATE,a.FCREATERID as CREATERID,a.FCREATEDATE as CREATEDATE
					,a.FMENUGROUPID as MenuGroupId,b.FNAME as MenuGroupName,b.FENAME as MenuGroupEnName
					from  T_BD_MENU a
					left join T_BD_SUPPORTINFO b on a.FMENUGROUPID=b.FID
                    where 1=1 ");
                    sql += sqlWhere;

                    // MenuType is always bound. When the type clause was not added, the parameter
                    // is not referenced.
                    lstResult = conn.Query<MenuModel>(sql, new { MenuType = menuModel.MENUTYPE }).ToList();
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
            return lstResult;
        }

        /// <summary>
        /// 新增菜单
        /// </summary>
        /// <returns></returns>
        public static bool AddMenu(MenuModel menuModel)
        {
            // Inserts a menu from the generated fields. The result is true when the returned
            // identity is above zero.
            bool bResult = false;
            try
            {
                SearchFormateModel searchFormateModel = CommonFunctionHelper.GetSearchFormate(menuModel);
                if (searchFormateModel == null) throw new Exception("插入内容不能为空！");
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    string sql = string.Format(@"insert T_BD_MENU {0}
                                                                values {1};SELECT SCOPE_IDENTITY();", searchFormateModel.InsertField, searchFormateModel.InsertValue);
                    int iResult = conn.QueryFirstOrDefault<int>(sql, menuModel);
                    bResult = iResult > 0;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return bResult;
        }

        /// <summary>
        /// 修改菜单
        /// </summary>
        /// <returns></returns>
        public static bool ModifyMenu(MenuModel menuModel)
        {
            // Requires a format and a primary-key clause. The result is true when the UPDATE
            // matched a row.
            bool bResult = false;
            try
            {
                SearchFormateModel searchFormateModel = CommonFunctionHelper.GetSearchFormate(menuModel);
                if (searchFormateModel == null) throw new Exception("更新内容不能为空！");
                if (string.IsNullOrWhiteSpace(searchFormateModel.PKField)) throw new Exception("更新时不能没有主键！");


                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    string sql = string.Format(@"Update T_BD_MENU set {0}
                                                                where  {1};", searchFormateModel.UpdateField, searchFormateModel.PKField);
                    int iResult = conn.Execute(sql, menuModel);
                    bResult = iResult > 0;
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
            return bResult;
        }

        /// <summary>
        /// 删除菜单
        /// </summary>
        /// <param name="menuModel"></param>
        /// <returns></returns>
        public static bool DeleteMenu(MenuModel menuModel)
        {
            // A null or zero Id is refused. Only the T_BD_MENU row is deleted; rows in
            // T_BD_POSTMENU and T_BD_SHORTCUTMENU that reference it are not touched here.
            bool bResult = false;
            try
            {
                if (!menuModel.Id.HasValue || menuModel.Id.Value == 0) throw new Exception("删除不能没有主键！");
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    string sql = string.Format(@"delete T_BD_MENU where  FID=@Id;");
                    int iResult = conn.Execute(sql, menuModel);
                    bResult = iResult > 0;
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
            return bResult;
        }


        /// <summary>
        /// 查询员工菜单
        /// </summary>
        /// <param name="stockModel"></param>
        /// <returns></returns>
        public static List<MenuModel> QueryUserMenu(UserSession oUserSession)
        {
            // Collects the menus granted to one staff member through staff, T_BD_STAFFPOST,
            // T_BD_POSTMENU and T_BD_MENU, skipping menus with FFORBIDSTATUS '1'. DISTINCT merges
            // a menu reached through several posts. Results are ordered by FSORTORDER, then FID.
            List<MenuModel> lstResult = new List<MenuModel>();
            try
            {
                if (oUserSession.UserId < 1) throw new Exception("必须传入员工ID！");

                string sSalerId = " ";
                if (oUserSession.PostName == "销售员")
                {
                    sSalerId += $"and (SalerId={oUserSession.UserId}  or isnull(SalerId,0)=0)";
                }
                // fromtable is the SQL used as derived table e in the left join. It yields
                // FormNumber '' and CountStatus 0 for each T_BD_MENU row, and isnull gives 0 when
                // nothing joins, so a listed menu named X shows as "X(0)".
                String fromtable = "select '' Formnumber,0 CountStatus from T_BD_MENU ";
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // For a fixed list of FAUTHORITY codes, both the Chinese and English names get
                    // a bracketed count suffix; other menus keep their plain names. The same code
                    // list is repeated in both CASE expressions here and in QueryAdminMenu.
                    // Changing one copy without the others makes a menu get a suffix in one name
                    // or query but not another.
                    string sql = string.Format(@"select distinct d.FID as Id,case when d.FAUTHORITY in ('db-wdq','db-ydq','db-clz','db-dch','xb-wdq','xb-ydq','xb-clz',
                       'xb-dch','xb-dzdb','xb-yzdb','ky-wdq','ky-ydq','ky-clz','ky-dch','yzg','ky-yzg','dgxyf','dfk','skjl','txb-wdq','txb-ydq','txb-clz','txb-dch',
                        'ly-wdq','ly-ydq','ly-clz','ly-dch','ty-wdq','ty-ydq','ty-clz','ty-dch','ty-dcl') 
                    then FMENUNAME+'('+convert(varchar(20),isnull( e.CountStatus,0))+')' else d.FMENUNAME end as MENUNAME,
                    case when d.FAUTHORITY in ('db-wdq','db-ydq','db-clz','db-dch','xb-wdq','xb-ydq','xb-clz',
                       'xb-dch','xb-dzdb','xb-yzdb','ky-wdq','ky-ydq','ky-clz','ky-dch','yzg','ky-yzg','dgxyf','dfk','skjl','txb-wdq','txb-ydq','txb-clz','txb-dch',
                        'ly-wdq','ly-ydq','ly-clz','ly-dch','ty-wdq','ty-ydq','ty-clz','ty-dch','ty-dcl') 
                    then FMENUENNAME+'('+convert(varchar(20),isnull( e.CountStatus,0))+')' else d.FMENUENNAME end as MenuEnName,
                    d.FICON as ICON,d.FURL as URL,d.FSORTORDER as SORTORDER,d.FMENUTYPE as MENUTYPE
					,d.FAUTHORITY as AUTHORITY,d.FPARENTID as PARENTID ,d.FMENUGROUPID as MenuGroupId,f.FNAME as MenuGroupName,f.FENAME as MenuGroupEnName
					from T_BD_STAFF a 
                    inner join T_BD_STAFFPOST b on a.FID=b.FSTAFFID 
                    inner join T_BD_POSTMENU c on b.FPOSTID=c.FPOSTID
                    inner join T_BD_MENU d on c.FMENUID=d.FID 
					left join T_BD_SUPPORTINFO f on d.FMENUGROUPID=f.FID
                    left join ({1}) e on e.FormNumber=d.FAUTHORITY 
                        where d.FFORBIDSTATUS<>'1' and a.FID={0}  order by d.FSORTORDER,d.FID  ", oUserSession.UserId, fromtable);

                    lstResult = conn.Query<MenuModel>(sql, new { UserId = oUserSession.UserId }).ToList();
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
            return lstResult;
        }

        /// <summary>
        /// 查询管理员菜单
        /// </summary>
        /// <param name="stockModel"></param>
        /// <returns></returns>
        public static List<MenuModel> QueryAdminMenu(UserSession oUserSession)
        {
            // Applies the same naming and count-suffix rules as QueryUserMenu, but over every
            // enabled menu, with no staff or post join. The session only has to carry a user id of
            // at least 1.
            List<MenuModel> lstResult = new List<MenuModel>();
            try
            {
                if (oUserSession.UserId < 1) throw new Exception("必须传入员工ID！");
                string fromtableAdmin = " select '' Formnumber,0 CountStatus from T_BD_MENU ";
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    string sql = string.Format(@"select distinct d.FID as Id,case when d.FAUTHORITY in ('db-wdq','db-ydq','db-clz','db-dch','xb-wdq','xb-ydq','xb-clz','xb-dch','xb-dzdb','xb-yzdb',
                    'ky-wdq','ky-ydq','ky-clz','ky-dch','yzg','dgxyf','dfk','skjl','ky-yzg','txb-wdq','txb-ydq','txb-clz','txb-dch','ly-wdq','ly-ydq','ly-clz','ly-dch','ty-wdq','ty-ydq','ty-clz','ty-dch','ty-dcl') 
                    then FMENUNAME+'('+convert(varchar(20), isnull(e.CountStatus,0))+')' else d.FMENUNAME end as MENUNAME,
                     case when d.FAUTHORITY in ('db-wdq','db-ydq','db-clz','db-dch','xb-wdq','xb-ydq','xb-clz',
                       'xb-dch','xb-dzdb','xb-yzdb','ky-wdq','ky-ydq','ky-clz','ky-dch','yzg','ky-yzg','dgxyf','dfk','skjl','txb-wdq','txb-ydq','txb-clz','txb-dch',
                        'ly-wdq','ly-ydq','ly-clz','ly-dch','ty-wdq','ty-ydq','ty-clz','ty-dch','ty-dcl') 
                    then FMENUENNAME+'('+convert(varchar(20),isnull( e.CountStatus,0))+')' else d.FMENUENNAME end as MenuEnName,   d.FICON as ICON,d.FURL as URL,f.FENAME as MenuGroupEnName,
                    d.FSORTORDER as SORTORDER,d.FMENUTYPE as MENUTYPE,d.FAUTHORITY as AUTHORITY,d.FPARENTID as PARENTID ,d.FMENUGROUPID as MenuGroupId,f.FNAME as MenuGroupName from 
                    T_BD_MENU d left join T_BD_SUPPORTINFO f on d.FMENUGROUPID=f.FID
                    left join ({0}) e on e.FormNumber=d.FAUTHORITY where d.FFORBIDSTATUS<>'1'   
                    order by d.FSORTORDER ,d.FID", fromtableAdmin);

                    lstResult = conn.Query<MenuModel>(sql).ToList();
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
            return lstResult;
        }

        /// <summary>
        /// Builds one UNION query from SQL text produced by other DAL helpers. Each helper is
        /// called in "count" mode with a FormNO code, and the platform property of its first
        /// returned item is used as a SQL fragment. Waybill fragments get sCondition appended. The
        /// container (yzg) fragment is added without it, dgxyf and dfk with it, and the receipt
        /// fragment (skjl) last. Each helper must return at least one item, or indexing [0] throws.
        /// </summary>
        public static string GetCountSql(UserSession oUserSession, string sCondition)
        {
            string sql = "";
            List<String> lstPicking = new List<string> { "db-wdq", "db-ydq", "db-clz", "db-dch", "xb-wdq", "xb-ydq", "xb-clz", "xb-dch", "xb-dzdb", "xb-yzdb", "ky-wdq", "ky-ydq", "ky-clz", "ky-dch", "txb-wdq", "txb-ydq", "txb-clz", "txb-dch", "ly-wdq", "ly-ydq", "ly-clz", "ly-dch", "ty-wdq", "ty-ydq", "ty-clz", "ty-dch", "ty-dcl" };
            foreach (string sPickingNO in lstPicking)
            {
                V_WayBillModel v_WayBillModel = new V_WayBillModel();
                v_WayBillModel.FormNO = sPickingNO;
                v_WayBillModel.platform = "count";
                int iCount = 0;
                List<V_WayBillModel> lstV_WayBillModel = WayBillDALHelper.QueryWayBillSpeed(oUserSession, v_WayBillModel, ref iCount);

                if (sPickingNO == "db-wdq")
                {
                    // Only the first code, db-wdq, starts the text; every later fragment is joined
                    // with " union ", giving F1+c union F2+c and so on. If the list order changes,
                    // this test must follow the new first element.
                    sql += lstV_WayBillModel[0].platform + sCondition;
                }
                else
                {
                    sql += " union " + lstV_WayBillModel[0].platform + sCondition;
                }
            }
            // The rename runs after the waybill loop and before the other fragments are added, so
            // it affects only the waybill fragments.
            sql = sql.Replace("V_SAL_WayBill", "V_SAL_WayBill_MENU");
            //上架
            V_WayBillModel v_WayBillModelYzg = new V_WayBillModel();
            v_WayBillModelYzg.FormNO = "yzg";
            v_WayBillModelYzg.platform = "count";
            var lstV_WayBillModelYzg = ContainerDALHelper.QueryWaitShipWayBill(v_WayBillModelYzg, oUserSession);
            sql += " union " + (lstV_WayBillModelYzg[0].platform);


            List<String> lstSpteed = new List<string> { "dgxyf", "dfk" };
            foreach (string sSpeed in lstSpteed)
            {
                V_WayBillModel wayBillSpeedModel = new V_WayBillModel();
                wayBillSpeedModel.FormNO = sSpeed;
                wayBillSpeedModel.platform = "count";
                var iSpeedCount = WayBillDALHelper.QueryWayBillUpdateFreight(oUserSession, wayBillSpeedModel);
                sql += " union " + (iSpeedCount[0].platform + sCondition);
            }


            //收款记录单
            ReceiptModel receiptModel = new ReceiptModel();
            receiptModel.FormNO = "skjl";
            // A non-empty sCondition narrows the receipt count to receipts whose SaleerId is the
            // session user. AuditStatus and CancelStatus are both "0". sCondition itself is not
            // appended to this fragment.
            if (!string.IsNullOrWhiteSpace(sCondition))
            {
                receiptModel.SaleerId = oUserSession.UserId;
            }
            receiptModel.platform = "count";
            receiptModel.AuditStatus = "0";
            receiptModel.CancelStatus = "0";
            var iReceiptCount = ReceiptDALHelper.QueryReceipt(oUserSession, receiptModel);
            sql += " union " + iReceiptCount[0].platform;

            return sql;
        }
        #endregion

        /// <summary>
        /// 岗位菜单
        /// </summary>
        #region 岗位菜单

        /// <summary>
        /// 查询菜单
        /// </summary>
        /// <param name="stockModel"></param>
        /// <returns></returns>
        public static List<MenuModel> QueryPostMenu(SupportInfoModel post, UserSession oUserSession)
        {
            // Lists every menu with a Checked flag that shows whether the given post holds it. The
            // left join keeps all menus, and Checked is 1 when a T_BD_POSTMENU row for that post
            // exists. The post Id must be at least 1.
            List<MenuModel> lstResult = new List<MenuModel>();
            try
            {
                if (post.Id == null || post.Id < 1) throw new Exception("必须传入岗位！");
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    string sql = string.Format(@"select distinct t.Fid, a.FID as Id,a.FPARENTID as PARENTID,a.FSORTORDER,FMENUNAME as MENUNAME,
                                                case when  isnull(t.FID,0)<1 then convert(bit,0)  else convert(bit,1) end as Checked,FURL as Url
                                                from T_BD_MENU a 
                                                left join  (select * from T_BD_POSTMENU    where FPOSTID={0}) as t on a.FID=t.FMENUID 
                                               order by a.FSORTORDER  ", post.Id, oUserSession.UserId);

                    lstResult = conn.Query<MenuModel>(sql).ToList();
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
            return lstResult;
        }

        /// <summary>
        /// 保存查询岗位菜单
        /// </summary>
        /// <param name="postMenu"></param>
        /// <returns></returns>
        public static bool SavePostMenu(PostMenu postMenu)
        {
            // Replaces the whole menu set of a post in one transaction. All of its T_BD_POSTMENU
            // rows are deleted, then one row per menu id is inserted with the given creator and
            // date, each in its own statement. An empty MenuIdCollection is refused, so this
            // method cannot leave a post with no menus. A repeated id is inserted once per
            // occurrence. A failure rolls back the delete together with the inserts.
            bool bResult = false;
            IDbTransaction trans = null;
            try
            {
                if (postMenu == null || postMenu.MenuIdCollection == null || postMenu.MenuIdCollection.Count == 0) throw new Exception("传入的参数不允许为空！");
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (conn.State == System.Data.ConnectionState.Closed)
                        conn.Open();
                    trans = conn.BeginTransaction();

                    //删除岗位菜单
                    conn.Execute("delete T_BD_POSTMENU where FPOSTID=@FPOSTID;", new { FPOSTID = postMenu.PostId }, trans);
                    //插入岗位菜单
                    foreach (int menuId in postMenu.MenuIdCollection)
                    {
                        var iResult = conn.QueryFirstOrDefault<int>(@"insert T_BD_POSTMENU(FPOSTID,FMENUID,FCREATERID,FCREATEDATE)                                                                       values(@FPOSTID,@FMENUID,@FCREATERID,@FCREATEDATE);SELECT SCOPE_IDENTITY();",
                            new { FPOSTID = postMenu.PostId, FMENUID = menuId, FCREATERID = postMenu.CreaterId, FCREATEDATE = postMenu.CreateDate }, trans);
                    }
                    trans.Commit();
                    bResult = true;
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
            return bResult;
        }

        #endregion


        /// <summary>
        /// 快捷菜单
        /// </summary>
        #region 快捷菜单

        /// <summary>
        /// 查询岗位菜单
        /// </summary>
        /// <param name="post"></param>
        /// <returns></returns>
        public static List<MenuModel> QueryShortcutMenu(SupportInfoModel post)
        {
            // post.Id is used as a staff id here. Checked is 1 when any post of that staff grants
            // the menu, and IsShortcut is 1 when the staff has the menu in T_BD_SHORTCUTMENU.
            // Grouping T_BD_POSTMENU by FMENUID with min(FID) gives one row per menu even when
            // several posts grant it.
            List<MenuModel> lstResult = new List<MenuModel>();
            try
            {
                if (post.Id == null || post.Id < 1) throw new Exception("必须传入员工！");
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    string sql = string.Format(@"select distinct t.Fid, a.FID as Id,a.FPARENTID as PARENTID,a.FSORTORDER,FMENUNAME as MENUNAME,FMENUENNAME as MenuEnName,FMENUTYPE as MENUTYPE,
                                                case when  isnull(t.FID,0)<1 and isnull(t.FID,0)<>35 then convert(bit,0)  else convert(bit,1) end as Checked,FURL as Url
                                                ,case when  isnull(t1.FID,0)<1 then convert(bit,0)  else convert(bit,1) end as IsShortcut
                                                from T_BD_MENU a 
                                                left join (select FMENUID, min(FID) as FID from T_BD_POSTMENU where FPOSTID in (select FPOSTID from T_BD_Staffpost where FSTAFFID={0}) group by FMENUID) as t on a.FID=t.FMENUID 
                                                left join (select * from T_BD_SHORTCUTMENU where FSTAFFID={0}) as t1 on a.FID=t1.FMENUID
                                                  order by a.FSORTORDER  ", post.Id);

                    lstResult = conn.Query<MenuModel>(sql).ToList();
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
            return lstResult;
        }

        /// <summary>
        /// 保存查询快捷菜单
        /// </summary>
        /// <param name="postMenu"></param>
        /// <returns></returns>
        public static bool SaveShortcutMenu(PostMenu postMenu)
        {
            // Follows the same delete-then-insert pattern as SavePostMenu on one transaction,
            // keyed on StaffId in T_BD_SHORTCUTMENU instead of PostId.
            bool bResult = false;
            IDbTransaction trans = null;
            try
            {
                if (postMenu == null || postMenu.MenuIdCollection == null || postMenu.MenuIdCollection.Count == 0) throw new Exception("传入的参数不允许为空！");
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (conn.State == System.Data.ConnectionState.Closed)
                        conn.Open();
                    trans = conn.BeginTransaction();

                    //删除岗位菜单
                    conn.Execute("delete T_BD_SHORTCUTMENU where FSTAFFID=@FSTAFFID;", new { FSTAFFID = postMenu.StaffId }, trans);
                    //插入岗位菜单
                    foreach (int menuId in postMenu.MenuIdCollection)
                    {
                        var iResult = conn.QueryFirstOrDefault<int>(@"insert T_BD_SHORTCUTMENU(FSTAFFID,FMENUID,FCREATERID,FCREATEDATE)                                                                       values(@FSTAFFID,@FMENUID,@FCREATERID,@FCREATEDATE);SELECT SCOPE_IDENTITY();",
                            new { FSTAFFID = postMenu.StaffId, FMENUID = menuId, FCREATERID = postMenu.CreaterId, FCREATEDATE = postMenu.CreateDate }, trans);
                    }
                    trans.Commit();
                    bResult = true;
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
            return bResult;
        }

        #endregion



        #region 货架批量添加

        /// <summary>
        ///批量添加货架
        /// </summary>
        /// <returns></returns>
        public static bool BatchAddShelf(BatchShelfModel batchShelfModel)
        {

            // Inserts one shelf row per comma-separated entry in Location, in one transaction.
            // Every row gets area and shelf '.', level 1 and an empty remark.
            bool bResult = false;
            try
            {
                string sql = @"insert T_BD_SHELF(FAREA,FSHELF,FLEVEL,FLOCATION,FREMARK,FCREATERID) values ('.','.',1,@Location,'',@CreaterId);";
                List<object> lstParam = new List<object>();
                // Entries are stored without trimming, so "A1, B2" yields "A1" and " B2". An empty
                // Location still yields one row with an empty location, because Split returns one
                // empty element.
                string[] shelf = batchShelfModel.Location.Split(',');
                for (int i = 0; i < shelf.Length; i++)
                {
                    lstParam.Add(new { Location = shelf[i], CreaterId = batchShelfModel.CreaterId.ToString() });
                }
                IDbTransaction trans = null;
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (conn.State == System.Data.ConnectionState.Closed)
                        conn.Open();
                    trans = conn.BeginTransaction();

                    var iResult = conn.Execute(sql, lstParam, trans);
                    trans.Commit();
                    bResult = iResult > 0;
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
            return bResult;
        }

        #endregion


        #region 货架修改添加

        /// <summary>
        ///批量添加货架
        /// </summary>
        /// <returns></returns>
        public static bool AddShelf(BatchShelfModel batchShelfModel)
        {

            // Generates a grid of positions: every level from LevelFrom to LevelTo, times every
            // location from LocationFrom to LocationTo, inserted in one transaction. All bounds
            // must be at least 1. If a From value exceeds its To value, the loop adds nothing,
            // Execute returns 0, and the method returns false.
            bool bResult = false;
            try
            {
                if (batchShelfModel == null) throw new Exception("插入内容不能为空！");

                if (batchShelfModel.LevelFrom < 1 || batchShelfModel.LevelTo < 1)
                {
                    throw new Exception("层号必须是大于0的数字！");
                }

                if (batchShelfModel.LocationFrom < 1 || batchShelfModel.LocationTo < 1)
                {
                    throw new Exception(" 位置编码必须是大于0的数字！");
                }


                string sql = @"insert T_BD_SHELF(FAREA,FSHELF,FLEVEL,FLOCATION,FREMARK,FCREATERID) values (@Area,@Shelf,@Level,@Location,@Remark,@CreaterId);";
                List<object> lstParam = new List<object>();
                for (int lev = batchShelfModel.LevelFrom; lev <= batchShelfModel.LevelTo; lev++)
                {
                    for (int loca = batchShelfModel.LocationFrom; loca <= batchShelfModel.LocationTo; loca++)
                    {
                        // The location code is Area + Shelf + "." + level + "." + location, with
                        // numbers left-padded to two digits and the whole code uppercased. Area
                        // "a", Shelf "3", levels 1 to 2 and locations 1 to 2 give A3.01.01,
                        // A3.01.02, A3.02.01 and A3.02.02. Numbers of 100 or more keep all their
                        // digits, so 105 stays "105".
                        string temText = batchShelfModel.Area + batchShelfModel.Shelf + "." + lev.ToString().PadLeft(2, '0') + "." + loca.ToString().PadLeft(2, '0');
                        lstParam.Add(new { Area = batchShelfModel.Area ?? "", Shelf = batchShelfModel.Shelf ?? "", Level = lev, Location = temText.ToUpper(), Remark = batchShelfModel.Remark ?? "", CreaterId = batchShelfModel.CreaterId.ToString() });
                    }
                }

                IDbTransaction trans = null;
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (conn.State == System.Data.ConnectionState.Closed)
                        conn.Open();
                    trans = conn.BeginTransaction();

                    var iResult = conn.Execute(sql, lstParam, trans);
                    trans.Commit();
                    bResult = iResult > 0;
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
            return bResult;
        }

        #endregion


        #region 修改货架

        /// <summary>
        /// 修改货架
        /// </summary>
        /// <returns></returns>
        public static bool ModifyShelf(ShelfModel shelfModel)
        {
            // Refuses the update when any T_SAL_DELIVERYEXPRESS row has FSHELFNO equal to the
            // model's Location. Otherwise it applies the generated UPDATE. Only when a row changed
            // does it log the change, with the model serialised as JSON.
            bool bResult = false;
            try
            {
                SearchFormateModel searchFormateModel = CommonFunctionHelper.GetSearchFormate(shelfModel);
                if (searchFormateModel == null) throw new Exception("更新内容不能为空！");
                if (string.IsNullOrWhiteSpace(searchFormateModel.PKField)) throw new Exception("更新时不能没有主键！");
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {

                    string sql = string.Format("select 1 from T_SAL_DELIVERYEXPRESS where FSHELFNO=@Location   ");

                    // "select 1" returns 1 when a row exists, and QueryFirstOrDefault<int> gives 0
                    // when none does, so the > 0 test is an existence check.
                    int sql1Result = conn.QueryFirstOrDefault<int>(sql, new { Location = shelfModel.Location });
                    if (sql1Result > 0)
                    {
                        throw new Exception("已经有快递或者订单使用该货架，不能修改！");
                    }
                    else
                    {
                        sql = string.Format(@"Update T_BD_SHELF set {0}
                                                                where  {1};", searchFormateModel.UpdateField, searchFormateModel.PKField);
                        int iResult = conn.Execute(sql, shelfModel);
                        bResult = iResult > 0;

                        if (bResult)
                        {
                            CommonDALHelper.WriteOperateLog(new OperationLogModel
                            {
                                UserId = shelfModel.ModifierId,
                                BillId = shelfModel.Id,
                                TableName = DBTableName.Shelf,
                                OperateDate = DateTime.Now.ToString(),
                                OperateType = OperationLogType.Modify,
                                Contents = "修改货架",
                                JsonData = Newtonsoft.Json.JsonConvert.SerializeObject(shelfModel)
                            });
                        }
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




        #region 删除货架

        /// <summary>
        /// 删除货架
        /// </summary>
        /// <param name="batchShelfDelete"></param>
        /// <returns></returns>
        public static bool DeleteShelf(BatchShelfDelete batchShelfDelete)
        {
            // Deletes shelves by location code inside one transaction, after checking that none is
            // referenced by T_SAL_DELIVERYEXPRESS. A null model or empty list is refused first.
            bool bResult = false;
            try
            {
                if (batchShelfDelete == null || batchShelfDelete.LocationCollection == null || batchShelfDelete.LocationCollection.Count < 1)
                    throw new Exception("删除的数据不能为空！");

                IDbTransaction trans = null;
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (conn.State == System.Data.ConnectionState.Closed)
                        conn.Open();
                    trans = conn.BeginTransaction();

                    string sql = string.Format("select FSHELFNO from T_SAL_DELIVERYEXPRESS  where FSHELFNO  in @Location group by FSHELFNO  ");


                    // If any code is referenced, the exception names each one, for example
                    // "A3.01.01,A3.01.02". Nothing is deleted, because the transaction is never
                    // committed.
                    List<String> lstLocation = conn.Query<String>(sql, new { Location = batchShelfDelete.LocationCollection }, trans).ToList();

                    if (lstLocation.Count > 0)
                    {
                        throw new Exception($"已经有快递或者订单使用货架{String.Join(",", lstLocation)}，不能删除！");
                    }
                    sql = string.Format(@"delete from T_BD_SHELF where FLOCATION in @Location;");
                    int iResult = conn.Execute(sql, new { Location = batchShelfDelete.LocationCollection }, trans);
                    trans.Commit();
                    bResult = iResult > 0;
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
            return bResult;
        }



        #endregion


        #region 查询货架
        /// <summary>
        /// 查询货架
        /// </summary>
        /// <param name="v_ShelfModel"></param>
        /// <returns></returns>
        public static List<V_ShelfModel> QueryShelf(V_ShelfModel v_ShelfModel)
        {
            // Lists shelves with creator and modifier names, newest first. Each filter is added
            // only when its field is set: a created-date range, area and location as contains
            // matches, and level as an exact value.
            string sqlWhere = "";
            List<V_ShelfModel> lstResult = new List<V_ShelfModel>();
            try
            {
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    sqlWhere = string.Format(@"select  a.FID as Id,a.FAREA as Area,a.FSHELF as Shelf,a.FLEVEL as Level,a.FLOCATION as Location,
                     a.FREMARK as Remark, a.FCREATEDATE as CreateDate,a.FMODIFYDATE as ModifyDate,b.FNAME as CreateUser, c.FNAME as ModifyUser from T_BD_SHELF a 
                    left join T_BD_STAFF b on a.FCREATERID=b.FID 
                    left join T_BD_STAFF c on a.FMODIFIERID=c.FID   where 1=1 ");

                    string dateFrom = null;
                    string dateTo = null;
                    if (v_ShelfModel.CreateDateFrom != null && v_ShelfModel.CreateDateFrom != "")
                    {
                        // CreateDateFrom carries the whole range as "from - to" and is split on "
                        // - ". Both halves are required; a value without the separator makes
                        // time[1] throw. The DATEDIFF tests compare by day and include both ends:
                        // <=0 against @DateFrom keeps rows created on or after that day, and >=0
                        // against @DateTo keeps rows created on or before it.
                        var time = v_ShelfModel.CreateDateFrom.Split(new string[] { " - " }, StringSplitOptions.None);
                        dateFrom = time[0];
                        dateTo = time[1];
                        sqlWhere += @" and DATEDIFF(dd,a.FCREATEDATE,@DateFrom)<=0 and DATEDIFF(dd,a.FCREATEDATE,@DateTo)>=0 ";
                    }

                    if (v_ShelfModel.Area != null && v_ShelfModel.Area != "")
                    {
                        sqlWhere += @" and a.FAREA like @Area";
                    }

                    if (v_ShelfModel.Level != null && v_ShelfModel.Level != 0)
                    {
                        // A non-zero Level is formatted into the text as a number, not bound as a
                        // parameter.
                        sqlWhere += string.Format(@" and a.FLEVEL = {0}", v_ShelfModel.Level);
                    }

                    if (v_ShelfModel.Location != null && v_ShelfModel.Location.Length > 0)
                    {
                        sqlWhere += @" and a.FLOCATION like @Location";
                    }

                    sqlWhere += string.Format("order by  a.FCREATEDATE desc  ");
                    // The Area and Location patterns are always sent wrapped in %, and they bind
                    // only when their clause was added.
                    lstResult = conn.Query<V_ShelfModel>(sqlWhere, new { DateFrom = dateFrom, DateTo = dateTo, Area = "%" + v_ShelfModel.Area + "%", Location = "%" + v_ShelfModel.Location + "%" }).ToList();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return lstResult;
        }
        #endregion



        /// <summary>
        /// 公司信息管理
        /// </summary>
        #region 公司信息



        /// <summary>
        /// 新增公司信息
        /// </summary>
        /// <param name="companyInfoModel"></param>
        /// <returns></returns>
        public static bool AddCompany(UserSession userSession, CompanyInfoModel companyInfoModel)
        {
            // Creates a company in one transaction. Only one company may have type "总公司", and any
            // other type needs that company to exist first. Codes in CompanyCode must not already
            // be stored for another company. After the insert, the saler's staff row gets the new
            // company appended. Type "代理" also requires that no customer already uses ShortName as
            // its number. Company codes are stored after the commit by UpdateCompanyCode.
            bool bResult = false;
            IDbTransaction trans = null;
            try
            {
                string Id = "";
                // The lookup goes through QueryCompany with only CompanyType set, before this
                // method opens its connection. Id is null when no such company exists.
                var CompanyGeneral = QueryCompany(new V_CompanyInfoModel() { CompanyType = "总公司" }).FirstOrDefault();
                Id = CompanyGeneral?.Id.ToString();
                if (!string.IsNullOrWhiteSpace(companyInfoModel.CompanyType) && companyInfoModel.CompanyType == "总公司")
                {
                    if (CompanyGeneral != null)
                    {
                        throw new Exception($"总公司只可设置一个");
                    }
                }
                else
                {
                    if (string.IsNullOrWhiteSpace(Id))
                    {
                        throw new Exception($"请先设定总公司");
                    }
                }
                SearchFormateModel searchFormateModel = CommonFunctionHelper.GetSearchFormate(companyInfoModel);
                if (searchFormateModel == null) throw new Exception("插入内容不能为空！");
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (conn.State == System.Data.ConnectionState.Closed)
                        conn.Open();
                    trans = conn.BeginTransaction();

                    //挑选编码重复
                    string sql = @"select FCODE from T_BD_COMPANYCODE where FCODE in @Codes and FCOMPANYID<>@CompanyId";
                    // With CompanyId 0, the <> test passes for every stored code whose FCOMPANYID
                    // is not 0. Each entry of the comma-split CompanyCode is bound through
                    // Dapper's list expansion.
                    List<string> lstResult = conn.Query<string>(sql, new { Codes = companyInfoModel.CompanyCode.Split(','), CompanyId = 0 }, trans).ToList();
                    if(lstResult!= null && lstResult.Count>0)
                    {
                        throw new Exception($"编码{string.Join(",", lstResult.ToArray())}已在其他公司存在！");
                    }
                    sql = string.Format(@"insert T_BD_COMPANY {0}
                                                                values {1};SELECT SCOPE_IDENTITY();", searchFormateModel.InsertField, searchFormateModel.InsertValue);
                    int iResult = conn.QueryFirstOrDefault<int>(sql, companyInfoModel, trans);
                    //业务员和公司的转换
                    if (companyInfoModel.SalerId > 0)
                    {
                        sql = string.Format(@"select FNCOMPANY as NCompany,FCompanyName as CompanyName from T_BD_STAFF where FId=@SalerId");

                        var staffMolder = conn.QueryFirstOrDefault<StaffModel>(sql, new { SalerId = companyInfoModel.SalerId }, trans);

                        // NCompany and CompanyName start as the new id and name. When the staff
                        // row already has values, the new ones are appended after a comma, unless
                        // Contains finds them already present; in that case the field becomes
                        // null. Staff "3,5" with new id 8 gives "3,5,8". The staff row is updated
                        // only when NCompany is not empty, and CompanyName is written as computed,
                        // null included.
                        string NCompany = iResult.ToString();
                        string CompanyName = companyInfoModel.CompanyName;
                        if(staffMolder!= null)
                        {
                            if(!string.IsNullOrWhiteSpace(staffMolder.NCompany))
                            {
                                if(!staffMolder.NCompany.Contains(NCompany))
                                {
                                    NCompany = staffMolder.NCompany + "," + NCompany;
                                }
                                else
                                {
                                    NCompany = null;
                                }
                            }
                            if (!string.IsNullOrWhiteSpace(staffMolder.CompanyName))
                            {
                                if (!staffMolder.CompanyName.Contains(CompanyName))
                                {
                                    CompanyName = staffMolder.CompanyName + "," + CompanyName;
                                }
                                else
                                {
                                    CompanyName = null;
                                }
                            }
                        }
                        if (!string.IsNullOrWhiteSpace(NCompany))
                        {
                            sql = string.Format(@"update T_BD_STAFF set FNCOMPANY=@NCompany, FCompanyName=@CompanyName where FId=@SalerId");
                            conn.Execute(sql, new { NCompany = NCompany , CompanyName = CompanyName , SalerId = companyInfoModel.SalerId}, trans);
                        }
                    }
                    // This check runs after the company insert and staff update on the same
                    // transaction. Throwing here disposes the connection before Commit, so both of
                    // those are rolled back.
                    if (companyInfoModel.CompanyType == "代理")
                    {
                        //判断客户是否建了相应的客户代码
                        sql = string.Format(@"select FId from T_BD_Customer where FNUMBER=@Number");
                        long customerId = conn.QueryFirstOrDefault<long>(sql, new { Number = companyInfoModel.ShortName }, trans);
                        if (customerId > 0)
                        {
                            throw new Exception($"请修改公司简称！已有客户代码使用了{companyInfoModel.ShortName},所有不能用公司简称创建相应客户用于结算");
                        }
                    }
                    

                    bResult = iResult > 0;
                    if (bResult)
                    {
                        // The company cache is cleared right after a successful insert. The log
                        // entry uses the same connection and transaction, so it is rolled back
                        // along with the insert if anything later fails.
                        CommonCache.CompanyInfoCache.Clear();
                        CommonDALHelper.WriteOperateLog(new OperationLogModel
                        {
                            UserId = userSession.UserId,
                            BillId = iResult,
                            TableName = DBTableName.Company,
                            OperateDate = DateTime.Now.ToString(),
                            OperateType = OperationLogType.Create,
                            Contents = "新增公司信息",
                            JsonData = Newtonsoft.Json.JsonConvert.SerializeObject(companyInfoModel)
                        }, conn, trans);
                    }
                    trans.Commit();
                }
                // UpdateCompanyCode runs on its own connection after the commit. Its errors are
                // logged and swallowed, so they do not change this method's result.
                if (bResult)
                {
                    UpdateCompanyCode(companyInfoModel);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return bResult;
        }


        /// <summary>
        /// 修改公司信息
        /// </summary>
        /// <param name="companyInfoModel"></param>
        /// <returns></returns>
        public static bool ModifyCompany(UserSession userSession, CompanyInfoModel companyInfoModel)
        {
            // Updates a company through the generated UPDATE keyed by its primary key. Setting
            // type "总公司" is refused when another company already has it, though the same company
            // may keep it. When a row changed, the cache is cleared, a log is written, and the
            // codes are rewritten afterwards by UpdateCompanyCode. No transaction is started here,
            // so each statement takes effect on its own.
            bool bResult = false;
            IDbTransaction trans = null;
            try
            {
                if (!string.IsNullOrWhiteSpace(companyInfoModel.CompanyType) && companyInfoModel.CompanyType == "总公司")
                {
                    var CompanyGeneral = QueryCompany(new V_CompanyInfoModel() { CompanyType = "总公司" }).FirstOrDefault();
                    if (CompanyGeneral != null && CompanyGeneral.Id != companyInfoModel.Id)
                    {
                        throw new Exception($"总公司只可设置一个");
                    }
                }
                SearchFormateModel searchFormateModel = CommonFunctionHelper.GetSearchFormate(companyInfoModel);
                if (searchFormateModel == null) throw new Exception("更新内容不能为空！");
                if (string.IsNullOrWhiteSpace(searchFormateModel.PKField)) throw new Exception("更新时不能没有主键！");


                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    //挑选编码重复
                    string sql = @"select FCODE from T_BD_COMPANYCODE where FCODE in @Codes and FCOMPANYID<>@CompanyId";
                    // Passing this company's own Id limits the clash check to codes held by other
                    // companies, so re-saving the same codes passes.
                    List<string> lstResult = conn.Query<string>(sql, new { Codes = companyInfoModel.CompanyCode.Split(','), CompanyId = companyInfoModel.Id }, trans).ToList();
                    if (lstResult !=null && lstResult.Count > 0)
                    {
                        throw new Exception($"编码{string.Join(",", lstResult.ToArray())}已在其他公司存在！");
                    }

                    sql = string.Format(@"Update T_BD_COMPANY set {0}
                                                                where  {1};", searchFormateModel.UpdateField, searchFormateModel.PKField);
                    // The saler and staff step below is attempted whether or not this UPDATE
                    // matched a row.
                    int iResult = conn.Execute(sql, companyInfoModel);
                    //业务员和公司的转换
                    if (companyInfoModel.SalerId > 0)
                    {
                        sql = string.Format(@"select FNCOMPANY as NCompany,FCompanyName as CompanyName from T_BD_STAFF where FId=@SalerId");

                        var staffMolder = conn.QueryFirstOrDefault<StaffModel>(sql, new { SalerId = companyInfoModel.SalerId }, trans);

                        string NCompany = companyInfoModel.Id.ToString();
                        string CompanyName = companyInfoModel.CompanyName;
                        if (staffMolder != null)
                        {
                            if (!string.IsNullOrWhiteSpace(staffMolder.NCompany))
                            {
                                if (!staffMolder.NCompany.Contains(NCompany))
                                {
                                    NCompany = staffMolder.NCompany + "," + NCompany;
                                }
                                else
                                {
                                    NCompany = null;
                                }
                            }
                            if (!string.IsNullOrWhiteSpace(staffMolder.CompanyName))
                            {
                                if (!staffMolder.CompanyName.Contains(CompanyName))
                                {
                                    CompanyName = staffMolder.CompanyName + "," + CompanyName;
                                }
                                else
                                {
                                    CompanyName = null;
                                }
                            }
                        }
                        // Unlike AddCompany, the staff row is updated only when both NCompany and
                        // CompanyName are non-empty. If either is already present in the staff
                        // row, neither field is changed.
                        if (!string.IsNullOrWhiteSpace(NCompany) && !string.IsNullOrWhiteSpace(CompanyName))
                        {
                            sql = string.Format(@"update T_BD_STAFF set FNCOMPANY=@NCompany, FCompanyName=@CompanyName where FId=@SalerId");
                            conn.Execute(sql, new { NCompany = NCompany , CompanyName = CompanyName , SalerId = companyInfoModel.SalerId}, trans);
                        }
                    }
                    

                    bResult = iResult > 0;
                    if (bResult)
                    {
                        CommonCache.CompanyInfoCache.Clear();
                        CommonDALHelper.WriteOperateLog(new OperationLogModel
                        {
                            UserId = userSession.UserId,
                            BillId = companyInfoModel.Id,
                            TableName = DBTableName.Company,
                            OperateDate = DateTime.Now.ToString(),
                            OperateType = "修改公司信息",
                            Contents = Newtonsoft.Json.JsonConvert.SerializeObject(companyInfoModel)
                        });
                    }
                }
                if (bResult)
                {
                    UpdateCompanyCode(companyInfoModel);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return bResult;
        }


        /// <summary>
        /// 保存公司前缀
        /// </summary>
        /// <param name="companyInfoModel"></param>
        /// <returns></returns>
        public static bool UpdateCompanyCode(CompanyInfoModel companyInfoModel)
        {
            // Rewrites a company's codes: it deletes its T_BD_COMPANYCODE rows, then inserts one
            // row per comma-separated entry of CompanyCode, so "SZ,GZ" gives two rows. The two
            // statements run without a transaction. Errors are not rethrown; they are logged at
            // Info level with the company id and codes, and the method returns false.
            bool bResult = false;
            try
            {
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    string sql = "";
                    sql = string.Format(@"delete T_BD_COMPANYCODE where FCOMPANYID=@Id");
                    conn.Execute(sql, new { Id = companyInfoModel.Id });

                    // Split always returns at least one element, so the count test always passes
                    // and an empty CompanyCode stores one empty code.
                    List<string> lstCompanyCode = companyInfoModel.CompanyCode.Split(',').ToList();
                    if (lstCompanyCode != null && lstCompanyCode.Count > 0)
                    {
                        sql = @"insert T_BD_COMPANYCODE(FCODE,FCOMPANYID) values(@Code,@CompanyId)";
                        List<object> lstParam = new List<object>();
                        foreach (string companyCode in lstCompanyCode)
                        {
                            lstParam.Add(new { Code = companyCode, CompanyId = companyInfoModel.Id });
                        }
                        conn.Execute(sql, lstParam);
                    }
                    bResult = true;
                }
            }
            catch (Exception ex)
            {
                logger.Info(DateTime.Now.ToString() + "更新公司前缀失败，公司Id：" + companyInfoModel.Id + "，编码：" + companyInfoModel.CompanyCode + "，错误：" + ex.Message);
                bResult = false;
            }
            return bResult;
        }


        /// <summary>
        /// 禁用公司信息
        /// </summary>
        /// <param name="companyInfoModel"></param>
        /// <returns></returns>
        public static bool ForbiddenCompany(UserSession userSession, ForbiddenModel forbiddenModel)
        {
            // Delegates to CommonFunctionDALHelper.Forbidden with the company table name. The
            // company cache is cleared only when that call reports success.
            bool bResult = false;
            try
            {
                bResult = CommonFunctionDALHelper.Forbidden(userSession, DBTableName.Company, forbiddenModel);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            if (bResult)
            {
                CommonCache.CompanyInfoCache.Clear();
            }
            return bResult;
        }

        /// <summary>
        /// 查询公司信息
        /// </summary>
        /// <param name="stockModel"></param>
        /// <returns></returns>
        public static List<V_CompanyInfoModel> QueryCompany(V_CompanyInfoModel v_CompanyInfoModel, UserSession userSession = null)
        {
            // A primary key on the filter model wins: only Id=@Id is applied and QueryField is
            // skipped; otherwise QueryField is used. Called with no session, as AddCompany and
            // ModifyCompany do, the result has no company restriction.
            List<V_CompanyInfoModel> lstResult = new List<V_CompanyInfoModel>();
            try
            {
                SearchFormateModel searchFormateModel = CommonFunctionHelper.GetSearchFormate(v_CompanyInfoModel);
                string sqlWhere = " 1=1 ";
                if (!string.IsNullOrWhiteSpace(searchFormateModel.PKField))
                {
                    sqlWhere += string.Format(" and Id=@Id");
                }
                else if (!string.IsNullOrWhiteSpace(searchFormateModel.QueryField))
                    sqlWhere += " and " + searchFormateModel.QueryField;

                if (!string.IsNullOrWhiteSpace(v_CompanyInfoModel.Keywords))
                {
                    v_CompanyInfoModel.Keywords = string.Format("%{0}%", v_CompanyInfoModel.Keywords);
                    string sKeywordsFieldPlus = CommonDALHelper.GetKeywordsSearchCondition(v_CompanyInfoModel.FormNO, ref sqlWhere);
                }
                if(v_CompanyInfoModel.FormNO== "All")
                {
                    // FormNO "All" keeps companies of type "总公司" or "分公司".
                    sqlWhere += string.Format(" and CompanyType in ('总公司','分公司')" );
                }
                // With AllCompany set, the ids in it restrict the result when LoginCompany equals
                // the fixed name below or when PostName is not "管理员". If both tests hold, the same
                // clause is added twice, which selects the same rows.
                if (userSession != null && !string.IsNullOrWhiteSpace(userSession.AllCompany))
                {
                    if(userSession.LoginCompany == "示例公司")
                    {
                        sqlWhere += string.Format(" and Id in ({0}) ", userSession.AllCompany);
                    }
                    if (userSession.PostName != "管理员")
                    {
                        sqlWhere += string.Format(" and Id in ({0}) ", userSession.AllCompany);
                    }
                }
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    string sql = string.Format(@"select Id,CompanyName,CompanyEnName,ShortName,CountryId,CountryName,State,City,Street,PostCode,ContactName,Phone,QQNumber,WechatNumber,CountryNumber
                                                        ,DomainName,Website,CompanyTypeId,CompanyType,CompanyCode 
                                                ,Remarks,LocaleId,LocaleName,ForbidStatus,ForbidderName,ForbidDate,ModiferName,ModifyDate,CreaterName,CreateDate,GzhAppid,SalerId,SalerName,GzhAppKey,SchemeId,CurrencyId,ISSHOWVLOUNM
                                                from V_BD_Company where  {0} order by Id ;", sqlWhere);
                    lstResult = conn.Query<V_CompanyInfoModel>(sql, v_CompanyInfoModel).ToList();
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
            return lstResult;
        }

        /// <summary>
        /// 查询公司信息 根据登陆的用户的归属公司，显示的下拉框，绿色版用到
        /// </summary>
        /// <param name="stockModel"></param>
        /// <returns></returns>
        public static List<V_CompanyDropDownInfoModel> QueryCompanyByLoginUser(UserSession userSession)
        {
            // Returns enabled companies linked to the session user through T_BD_STAFFCOMPANY,
            // leaving out type "派送分公司". When the session is null or AllCompany is empty, nothing
            // is queried and an empty list is returned. AllCompany only gates the call; the links
            // come from T_BD_STAFFCOMPANY.
            List<V_CompanyDropDownInfoModel> lstResult = new List<V_CompanyDropDownInfoModel>();
            try
            {
                if (userSession != null && !string.IsNullOrWhiteSpace(userSession.AllCompany))
                {
                    using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                    {
                        string sql = string.Format(@"select a.FId as Id,FCompanyName as CompanyName,FCompanyEnName as CompanyEnName,a.FISSHOWVLOUNM  from T_BD_Company a 
                        inner join T_BD_STAFFCOMPANY b on a.FID=b.FCOMPANYID 
                        where b.FSTAFFID= {0} and FForbidStatus=0 and FCompanyType<>'派送分公司' order by Id;", userSession.UserId, userSession.UserId);
                        lstResult = conn.Query<V_CompanyDropDownInfoModel>(sql).ToList();
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return lstResult;
        }

        /// <summary>
        /// 根据登陆的用户的归属国家，显示国家的下拉框
        /// </summary>
        /// <param name="stockModel"></param>
        /// <returns></returns>
        public static List<SupportInfoDropDownModel> QueryCountryByLoginUser(UserSession userSession)
        {
            // Splits AllCountry into ids, so "12,15" gives ["12","15"], and returns those enabled
            // rows of T_BD_SupportInfo ordered by FSeq. A null session or empty AllCountry returns
            // an empty list without a query.
            List<SupportInfoDropDownModel> lstResult = new List<SupportInfoDropDownModel>();
            try
            {
                if (userSession != null && !string.IsNullOrWhiteSpace(userSession.AllCountry))
                {
                    using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                    {
                        string sql = string.Format(@"select FiD as Id,FNAME as Name,  FENAME as EName from T_BD_SupportInfo 
                                                                where  FId in @Ids and FForbidStatus=0 order by FSeq ;");
                        lstResult = conn.Query<SupportInfoDropDownModel>(sql, new { Ids = userSession.AllCountry.Split(',') }).ToList();
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return lstResult;
        }



        #endregion



        #region 库区管理

        /// <summary>
        /// 查询库区
        /// </summary>
        /// <param name="warehouseCapacityModel"></param>
        /// <returns></returns>
        public static List<V_WarehouseCapacityModel> QueryWarehouseCapacity(WarehouseCapacityModel warehouseCapacityModel, UserSession userSession = null)
        {
            // A primary key takes precedence and applies only Id=@Id; otherwise the generated
            // QueryField is used. Results are ordered by ID.
            List<V_WarehouseCapacityModel> lstResult = new List<V_WarehouseCapacityModel>();
            try
            {
                SearchFormateModel searchFormateModel = CommonFunctionHelper.GetSearchFormate(warehouseCapacityModel);
                string sqlWhere = " 1=1 ";
                if (!string.IsNullOrWhiteSpace(searchFormateModel.PKField))
                {
                    sqlWhere += string.Format(" and Id=@Id");
                }
                else
                {
                    if (!string.IsNullOrWhiteSpace(searchFormateModel.QueryField))
                    {
                        sqlWhere += " and " + searchFormateModel.QueryField;
                    }
                }
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    string sql = string.Format(@"Select ID ,Name ,TotalStorage,UsedStorage,MaxStorage,SequenceNO   
                                                 ,Remark ,CreaterId, CreaterName ,CreateDate ,ModifierID, ModifierName, ModifyDate 
                                                    From V_BD_WarehouseCapacity
                                                   Where  {0} order by ID;", sqlWhere);
                    lstResult = conn.Query<V_WarehouseCapacityModel>(sql, warehouseCapacityModel).ToList();
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
            return lstResult;
        }

        /// <summary>
        /// 新增库区
        /// </summary>
        /// <returns></returns>
        public static bool AddWarehouseCapacity(UserSession oUserSession, WarehouseCapacityModel warehouseCapacityModel)
        {
            IDbTransaction trans = null;
            bool bResult = false;
            try
            {
                #region 查询库区

                // Name uniqueness is checked through QueryWarehouseCapacity with a filter model
                // that carries only Name, and any returned row aborts the insert. The check runs
                // on its own connection before the transaction. The insert is then committed
                // alone, and success means the new identity is above zero.
                WarehouseCapacityModel warehouseCapacityModel1 = new WarehouseCapacityModel();
                warehouseCapacityModel1.Name = warehouseCapacityModel.Name;
                V_WarehouseCapacityModel v_exit = QueryWarehouseCapacity(warehouseCapacityModel1, oUserSession).FirstOrDefault();
                if (v_exit != null)
                {
                    throw new Exception($"库区名称：[" + v_exit.Name + "]已存在，请检查");
                }
                #endregion
                SearchFormateModel searchFormateModel = CommonFunctionHelper.GetSearchFormate(warehouseCapacityModel);
                if (searchFormateModel == null)
                {
                    throw new Exception("插入内容不能为空！");
                }

                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (conn.State == System.Data.ConnectionState.Closed)
                        conn.Open();
                    trans = conn.BeginTransaction();

                    string sql = string.Format(@"insert T_BD_WarehouseCapacity {0}
                                                  values {1};SELECT SCOPE_IDENTITY();", searchFormateModel.InsertField, searchFormateModel.InsertValue);
                    int iResult = conn.QueryFirstOrDefault<int>(sql, warehouseCapacityModel, trans);
                    trans.Commit();
                    bResult = iResult > 0;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return bResult;
        }

        /// <summary>
        /// 修改库区
        /// </summary>
        /// <returns></returns>
        public static bool ModifyWarehouseCapacity(UserSession oUserSession, WarehouseCapacityModel warehouseCapacityModel)
        {
            bool bResult = false;

            try
            {
                // Reads every area the name filter returns. The update is refused only when one of
                // them has a different Id and the same name, compared ignoring case under the
                // invariant culture, so saving an area under its own name passes.
                SearchFormateModel searchFormateModel = CommonFunctionHelper.GetSearchFormate(warehouseCapacityModel);
                if (searchFormateModel == null) throw new Exception("更新内容不能为空！");
                if (string.IsNullOrWhiteSpace(searchFormateModel.PKField)) throw new Exception("更新时不能没有主键！");

                #region 查询库区

                WarehouseCapacityModel warehouseCapacityModel1 = new WarehouseCapacityModel();
                warehouseCapacityModel1.Name = warehouseCapacityModel.Name;
                List<V_WarehouseCapacityModel> v_exit = QueryWarehouseCapacity(warehouseCapacityModel1, oUserSession);
                if (v_exit.Count() > 0)
                {
                    foreach (V_WarehouseCapacityModel vwarehousecapacity in v_exit)
                    {
                        if (vwarehousecapacity.Id != warehouseCapacityModel.Id && vwarehousecapacity.Name.Equals(warehouseCapacityModel.Name, StringComparison.InvariantCultureIgnoreCase))
                        {
                            throw new Exception($"库区名称：[" + warehouseCapacityModel.Name + "]已存在");
                        }
                    }
                }
                #endregion
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    string sql = string.Format(@"Update T_BD_WarehouseCapacity set {0}
                                                                where  {1};", searchFormateModel.UpdateField, searchFormateModel.PKField);
                    int iResult = conn.Execute(sql, warehouseCapacityModel);
                    bResult = iResult > 0;
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
            return bResult;
        }

        /// <summary>
        /// 删除库区
        /// </summary>
        /// <returns></returns>
        public static bool DeleteWarehouseCapacity(WarehouseCapacityModel warehouseCapacityModel)
        {
            bool bResult = false;
            try
            {
                // Requires an Id. It deletes the single T_BD_WarehouseCapacity row with that FID
                // in a transaction and returns true when a row was removed. Shelves whose FAREA
                // names that area are not touched.
                if (warehouseCapacityModel == null || warehouseCapacityModel.Id == null) throw new Exception("删除的数据不能为空！");
                long? warehouseId = warehouseCapacityModel.Id;
                IDbTransaction trans = null;
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (conn.State == System.Data.ConnectionState.Closed)
                        conn.Open();
                    trans = conn.BeginTransaction();

                    string sql = string.Format(@"delete from T_BD_WarehouseCapacity where FID = {0};", warehouseId);
                    int iResult = conn.Execute(sql, null, trans);
                    trans.Commit();
                    bResult = iResult > 0;
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
            return bResult;
        }
        #endregion

        /// <summary>
        /// 库位管理
        /// </summary>
        #region 查询货架
        /// <summary>
        /// 查询货架
        /// </summary>
        /// <param name="v_ShelfModel"></param>
        /// <returns></returns>
        public static List<String> QueryAreaCodeInShelf(BaseModel baseModel)
        {
            // Returns each distinct FAREA value of T_BD_SHELF in ascending order, with no filter.
            string sqlWhere = "";
            List<String> lstResult = new List<String>();
            try
            {
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    //Excute Query
                    sqlWhere = string.Format(@"select Distinct fArea as AreaCode from T_BD_SHELF Order by fArea asc  ");

                    lstResult = conn.Query<String>(sqlWhere).ToList();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return lstResult;
        }

        /// <summary>
        /// Maps a batch of tracking numbers to the distinct shelf areas they currently sit in.
        /// Express rows are matched by FEXPRESSNO and joined on FShelfNO = FLOCATION, and rows with
        /// a blank shelf are skipped. Duplicate numbers are removed before binding, and Dapper
        /// expands the list into an IN clause.
        /// </summary>
        public static List<String> QueryAreaCodeIBatchExpress(OnShelfModel onShelfModel)
        {
            List<String> lstResult;
            try
            {
                List<String> expressList = onShelfModel.ExpressCollection.Select(i => i.ExpressNO).Distinct().ToList();
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    //Excute Query
                    String sql = string.Format(@"select Distinct b.fArea as AreaCode 
                                                   from T_SAL_DeliveryExpress a,T_BD_SHELF b
                                                  where a.FShelfNO = b.FLOCATION and FEXPRESSNO in @ExpressNO and isnull(FShelfNO,'')<>'';");
                    lstResult = conn.Query<String>(sql, new { ExpressNO = expressList }).ToList();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return lstResult;
        }
        #endregion

        /// <summary>
        /// Recomputes used storage per area from live data, and returns Name and UsedStorage only.
        /// A Name restricts the result to that area; without one, express whose shelf code has no
        /// T_BD_SHELF row fall into a group with a null Name.
        /// </summary>
        public static List<V_WarehouseCapacityModel> RefreshWarehouseCapacity(WarehouseCapacityModel warehouseCapacityModel, UserSession userSession = null)
        {
            List<V_WarehouseCapacityModel> lstResult = new List<V_WarehouseCapacityModel>();
            try
            {
                string sqlWhere = "";
                if (!string.IsNullOrWhiteSpace(warehouseCapacityModel.Name))
                {
                    sqlWhere = " and c.FAREA = @Name ";
                }
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // Sums FVOLUME over T_SAL_DELIVERYEXPRESS_V rows with positive volume whose
                    // express is not in status '已拣货', grouped by the FAREA of the shelf in
                    // FSHELFNO. Two such rows of 0.5 and 1.2 on shelves of area A give one row: A,
                    // 1.7.
                    string sql = string.Format(@"Select c.FAREA as Name,
                                                        sum(isnull(a.FVOLUME,0)) as UsedStorage
                                                  from T_SAL_DELIVERYEXPRESS_V a ,  
                                                       T_SAL_DELIVERYEXPRESS b  left outer join
	                                                   T_BD_SHELF c on b.FSHELFNO = c.FLOCATION
                                                 Where a.FEXPRESSID = b.FID 
                                                   and isnull(a.FVOLUME,0)>0 
                                                   and FStatus != '已拣货' {0}  
                                                 group by c.FAREA;",sqlWhere);
                    lstResult = conn.Query<V_WarehouseCapacityModel>(sql, warehouseCapacityModel).ToList();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return lstResult;
        }



        /// <summary>
        /// Sets a customer's default area from the shelf an express sits on, but only when the
        /// customer has no area yet. The path runs from ShelfNO to that shelf's FArea to the
        /// customer's FAreaCode. It returns true only when the UPDATE changed a row. A blank
        /// ShelfNO, unknown shelf, unknown customer or existing area leaves the data unchanged and
        /// returns false.
        /// </summary>
        public static bool updateCustomerDefaultArea(UserSession oUserSession, ExpressModel expressModel)
        {
            bool bResult = false;
            try
            {
                var shelfNO = expressModel.ShelfNO;

                if (!string.IsNullOrWhiteSpace(shelfNO))
                {
                    using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                    {
                        int iResult = 0;

                        String sql = @"select Distinct fArea as AreaCode from T_BD_SHELF Where FLocation = @ShelfNO";
                        List<String> lstResult = conn.Query<String>(sql, new { ShelfNO = shelfNO }).ToList();
                        if (lstResult != null && lstResult.Count > 0)
                        {
                            var areaCode = lstResult[0];
                            //1 如果客户信息没有默认库位，则更新；
                            sql = @"select Isnull(FAreaCode, '') as AreaCode  from T_BD_Customer where FID = @CustomerId";
                            // Isnull turns a NULL area into '', so one blank test covers both NULL
                            // and empty.
                            lstResult = conn.Query<String>(sql, new { CustomerId = expressModel.CustomerId.ToString() }).ToList();
                            if (lstResult != null && lstResult.Count > 0)
                            {
                                if (string.IsNullOrWhiteSpace(lstResult[0]))
                                {
                                    sql = @"Update T_BD_Customer set FAreaCode = @AreaCode where FID = @CustomerId;";
                                    iResult = conn.Execute(sql, new { AreaCode = areaCode, CustomerId = expressModel.CustomerId.ToString() });
                                    bResult = iResult > 0;
                                }
                            }
                        }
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
        /// Takes the area codes seen before a batch put-away. Only when both lstOldAreaCode and
        /// lstAreaCode are non-empty, each old code not in lstAreaCode has its used storage
        /// recomputed and stored through statisticsUsedStorageAndUpdate. It returns true unless an
        /// exception escapes.
        /// </summary>
        public static bool addWarehouseCapacityFromPutOnShelf(UserSession oUserSession, OnShelfModel onShelfModel, List<String> lstOldAreaCode)
        {
            try
            {
                //统计已上架的库区 批量上架
                List<string> legExpress = onShelfModel.ExpressCollection.Select(i => i.ExpressNO).Distinct().ToList();
                List<string> lstAreaCode = new List<string>();
                foreach (var leg in legExpress)
                {
                    ExpressModel expressModel = new ExpressModel();
                    expressModel.ExpressNO = leg;
                }

                if (lstOldAreaCode != null && lstOldAreaCode.Count > 0)
                {
                    if (lstAreaCode.Count > 0)
                    {
                        for (int j = 0; j < lstOldAreaCode.Count; j++)
                        {
                            if (lstAreaCode.Contains(lstOldAreaCode[j]))
                            {
                                continue;
                            }
                            else
                            {
                                statisticsUsedStorageAndUpdate(lstOldAreaCode[j]);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return true;
        }

        /// <summary>
        /// 单个上架 快递自动移出到在库异常
        /// </summary>
        /// <param name="oUserSession"></param>
        /// <param name="expressModel"></param>
        /// <returns></returns>
        public static string addWarehouseCapacity(UserSession oUserSession, ExpressModel pureExpressModel, Boolean needReQueryExpressModel)
        {
            // Refreshes the used storage of the area holding one express. The area comes from the
            // shelf in ShelfNO. Only an express with a positive Volume triggers
            // RefreshWarehouseCapacity for that area and the write-back to T_BD_WarehouseCapacity
            // by name. The method returns that area code, or null when no write was attempted.
            string returnAreaCode = null;
            try
            {
                ExpressModel expressModel = null;

                if (needReQueryExpressModel)
                {
                    ExpressModel queryExpressModel = new ExpressModel();
                    if (pureExpressModel.Id != null)
                    {
                        queryExpressModel.Id = pureExpressModel.Id;
                    }
                    else if (pureExpressModel.ExpressNO != null)
                    {
                        queryExpressModel.ExpressNO = pureExpressModel.ExpressNO;
                    }
                    // With needReQueryExpressModel, the express is re-read by Id, or by ExpressNO
                    // when Id is null. When nothing is found, a new empty ExpressModel is used, so
                    // ShelfNO is null and nothing is updated.
                    expressModel = ExpressDALHelper.QueryExpress(queryExpressModel).FirstOrDefault() ?? new ExpressModel();
                }
                else
                {
                    expressModel = pureExpressModel;
                }

                var shelfNO = expressModel.ShelfNO;

                if (!string.IsNullOrWhiteSpace(shelfNO))
                {
                    List<String> lstResult = null;
                    using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                    {
                        int iResult = 0;

                        String sql = @"select Distinct fArea as AreaCode from T_BD_SHELF Where FLocation = @ShelfNO";
                        lstResult = conn.Query<String>(sql, new { ShelfNO = shelfNO }).ToList();
                        String areaCode = "";
                        if (lstResult != null && lstResult.Count > 0)
                        {
                            areaCode = lstResult[0];

                            if (expressModel.Volume != null && expressModel.Volume > 0)
                            {
                                WarehouseCapacityModel warehouseCapacityModel = new WarehouseCapacityModel();
                                warehouseCapacityModel.Name = areaCode;
                                List<V_WarehouseCapacityModel> lstWarehouseCapacityModel = RefreshWarehouseCapacity(warehouseCapacityModel);
                                if (lstWarehouseCapacityModel != null && lstWarehouseCapacityModel.Count > 0)
                                {
                                    // The stored value is the full recomputed total, not an
                                    // increment, so calling again for the same area writes the
                                    // same figure: a recomputed 3.5 for area B sets B's
                                    // FUsedStorage to 3.5. returnAreaCode is set even when no row
                                    // has that FName and the UPDATE changes nothing.
                                    decimal UsedStorage = lstWarehouseCapacityModel[0].UsedStorage;
                                    sql = @"Update T_BD_WarehouseCapacity set FUsedStorage =  @UsedStorage  where FName = @AreaCode;";
                                    iResult = conn.Execute(sql, new { UsedStorage = UsedStorage, AreaCode = areaCode });
                                    returnAreaCode = areaCode;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return returnAreaCode;
        }



        /// <summary>
        /// 作废快递/撤回快递提单时的快递库区统计修改
        /// </summary>
        /// <param name="oUserSession"></param>
        /// <param name="expressModel"></param>
        /// <returns></returns>
        public static bool reduceWarehouseCapacity(UserSession oUserSession, string bizId, String eventType)
        {
            // Recomputes area usage after express records leave their shelves. eventType decides
            // how bizId is read. "ExpressPicking" treats it as one tracking number.
            // "WayBillPicking" treats it as comma-separated waybill ids, whose express ids are
            // found through T_SAL_WAYBILL_E. Any other value gives no work and returns false. The
            // result reflects only the last area update attempted.
            bool bResult = false;
            try
            {
                List<ExpressModel> tempList = new List<ExpressModel>();
                if (eventType.Equals("ExpressPicking"))
                {
                    ExpressModel tempModel = new ExpressModel();
                    tempModel.ExpressNO = bizId;
                    tempList.Add(tempModel);
                }
                else if (eventType.Equals("WayBillPicking"))
                {
                    //小标工作台-快递异常-待上架界面中运单提货
                    using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                    {
                        // DISTINCT returns each express id once, even when several of the given
                        // waybills share it.
                        var sql = @" Select distinct a.FID as Id 
                                                 from T_SAL_DELIVERYEXPRESS a, 
                                                      T_SAL_WAYBILL_E b
                                                where a.FID = b.FEXPRESSID
                                                  and b.FWAYBILLID in @Ids";
                        var lstExpress = conn.Query<ExpressModel>(sql, new { Ids = bizId.Split(',') }).ToList();
                        if (lstExpress != null && lstExpress.Count > 0)
                        {
                            foreach (var itemExpress in lstExpress)
                            {
                                ExpressModel tempModel = new ExpressModel();
                                tempModel.Id = itemExpress.Id;
                                tempList.Add(tempModel);
                            }
                        }
                    }
                }

                foreach (ExpressModel mContainerWaitShip in tempList)
                {
                    //快递状态：
                    ExpressModel expressModel = new ExpressModel();
                    List<ExpressModel> lstResult = new List<ExpressModel>();
                    if (lstResult != null && lstResult.Count > 0)
                    {
                        expressModel = lstResult[0];
                    }
                    else
                    {
                        continue;
                    }

                    String shelfNO = expressModel.ShelfNO;

                    if (string.IsNullOrWhiteSpace(shelfNO))
                    {
                        continue;
                    }
                    else
                    {
                        List<String> lstResult1 = null;
                        using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                        {
                            int iResult = 0;

                            // Express with a blank shelf, or a shelf code missing from T_BD_SHELF,
                            // are skipped. Only a positive Volume leads to recomputing and storing
                            // the area's total.
                            String sql = @"select Distinct fArea as AreaCode from T_BD_SHELF Where FLocation = @ShelfNO";
                            lstResult1 = conn.Query<String>(sql, new { ShelfNO = shelfNO }).ToList();
                            String areaCode = "";
                            if (lstResult1 != null && lstResult1.Count > 0)
                            {
                                areaCode = lstResult1[0];
                            }
                            else
                            {
                                continue;
                            }

                            if (expressModel.Volume != null && expressModel.Volume > 0)
                            {

                                WarehouseCapacityModel warehouseCapacityModel = new WarehouseCapacityModel();
                                warehouseCapacityModel.Name = areaCode;
                                List<V_WarehouseCapacityModel> lstWarehouseCapacityModel = RefreshWarehouseCapacity(warehouseCapacityModel);
                                if (lstWarehouseCapacityModel != null && lstWarehouseCapacityModel.Count > 0)
                                {
                                    decimal UsedStorage = lstWarehouseCapacityModel[0].UsedStorage;
                                    sql = @"Update T_BD_WarehouseCapacity set FUsedStorage =  @UsedStorage  where FName = @AreaCode;";
                                    iResult = conn.Execute(sql, new { UsedStorage = UsedStorage, AreaCode = areaCode });
                                    bResult = iResult > 0;
                                }
                            }
                        }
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
        /// 根据快递的物流属性修改库区数据
        /// </summary>
        /// <param name="oUserSession"></param>
        /// <param name="expressModel"></param>
        /// <returns></returns>
        private static bool statisticsUsedStorageAndUpdate(string areaCode)
        {
            // Writes the recomputed total of one area into FUsedStorage, matched by FName. When
            // the area has no qualifying volume rows, RefreshWarehouseCapacity returns nothing and
            // the stored value stays as it was. The result is false in that case, and also when no
            // area row has that name.
            bool bResult = false;
            WarehouseCapacityModel warehouseCapacityModel = new WarehouseCapacityModel();
            warehouseCapacityModel.Name = areaCode;
            List<V_WarehouseCapacityModel> lstWarehouseCapacityModel = RefreshWarehouseCapacity(warehouseCapacityModel);
            if (lstWarehouseCapacityModel != null && lstWarehouseCapacityModel.Count > 0)
            {
                decimal UsedStorage = lstWarehouseCapacityModel[0].UsedStorage;
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    string sql = @"Update T_BD_WarehouseCapacity set FUsedStorage =  @UsedStorage  where FName = @AreaCode;";
                    var iResult = conn.Execute(sql, new { UsedStorage = UsedStorage, AreaCode = areaCode });
                    bResult = iResult > 0;
                }
            }
            return bResult;
        }


        #region 阿里云OSS操作

        /// <summary>
        /// 获取阿里云OSS访问令牌
        /// </summary>
        /// <returns></returns>
        public static AliyunTokenModel GetAliyunToken()
        {
            // Deserialises the JSON text from OSSHelper.GetAliyunToken into AliyunTokenModel and
            // returns it when Token is set. Otherwise the ErrMsg from that same response becomes
            // the exception message.
            string sResult = OSSHelper.GetAliyunToken();
            AliyunTokenModel aliyunTokenModel = Newtonsoft.Json.JsonConvert.DeserializeObject<AliyunTokenModel>(sResult);
            if (aliyunTokenModel != null && aliyunTokenModel.Token != null)
            {
                return aliyunTokenModel;
            }
            else
            {
                throw new Exception(aliyunTokenModel.ErrMsg);
            }
        }
        #endregion

        /// <summary>
        /// Tells whether path resolves to a location strictly inside folder. Both are expanded with
        /// Path.GetFullPath, so ".." segments are resolved before comparing, and an empty folder
        /// means the current directory. The match is a case-insensitive prefix test, and the path
        /// must be longer than the base, so the folder itself does not count. "D:\imp\" with
        /// "D:\imp\a.xlsx" gives true; "D:\imp\..\b.xlsx" resolves to "D:\b.xlsx" and gives false.
        /// </summary>
        private static bool IsUnderFolder(string folder, string path)
        {
            string baseFull = System.IO.Path.GetFullPath(string.IsNullOrEmpty(folder) ? "." : folder);
            string fullPath = System.IO.Path.GetFullPath(path);
            // A separator is appended to the resolved base only when it lacks one and the folder
            // was empty or was given with a trailing separator. The prefix then ends at a
            // directory boundary, so "D:\imp\" does not match "D:\import\x".
            if (!baseFull.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()) && !baseFull.EndsWith(System.IO.Path.AltDirectorySeparatorChar.ToString())
                && (string.IsNullOrEmpty(folder) || folder.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()) || folder.EndsWith(System.IO.Path.AltDirectorySeparatorChar.ToString())))
            {
                baseFull += System.IO.Path.DirectorySeparatorChar;
            }
            return fullPath.StartsWith(baseFull, StringComparison.OrdinalIgnoreCase) && fullPath.Length > baseFull.Length;
        }

        /// <summary>
        /// Shared log4net logger named "logger". UpdateCompanyCode records its swallowed errors
        /// through it at Info level.
        /// </summary>
        private static readonly log4net.ILog logger = log4net.LogManager.GetLogger("logger");
    }
}
