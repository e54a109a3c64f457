/*
 * Stores, edits, imports, queries and copies sea and air price lists through Dapper; each list is
 * a header row plus entry rows keyed by the header's FID. Add and modify methods open their own
 * connection and transaction, build column and value text with
 * CommonFunctionHelper.GetSearchFormate, write the header first, link entries by its new identity
 * or Id, and commit last. Import methods read an Excel sheet from a path confined by
 * GetImportFilePath, resolve names to ids, and create or reuse one header per scheme and channel.
 * Query methods grow a WHERE text from " 1=1 " and bind the model as parameters.
 * CopyQuotationScheme clones a scheme with its company links and sales lists.
 */
using Dapper;
using Newtonsoft.Json;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using MIROVIA.Services.YN.Library;
using MIROVIA.Services.YN.Model;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;

namespace MIROVIA.Services.YN.DAL
{
    /// <summary>
    /// 价目表
    /// </summary>
    public class PriceListDALHelper
    {
        /// <summary>
        /// 获取导入文件路径（必须位于导入目录内）
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        private static string GetImportFilePath(string fileName)
        {
            // The configured base path is joined to the file name with no separator added, so the
            // base is expected to end with one. For example, "D:\imp\" and "a.xlsx" give
            // "D:\imp\a.xlsx".
            string basePath = ConfigHelper.GetConfigValue(ConfigKey.ImportFilePath) ?? string.Empty;
            string path = $"{basePath}{fileName}";
            // An empty base path resolves to the current working directory, so relative file names
            // are checked against that directory.
            string baseFullPath = Path.GetFullPath(string.IsNullOrEmpty(basePath) ? "." + Path.DirectorySeparatorChar : basePath);
            // Path.GetFullPath collapses "." and ".." segments and makes a relative name absolute.
            // For a base of "D:\imp\", the name "sub\..\a.xlsx" resolves to "D:\imp\a.xlsx" and
            // passes the check below.
            string fullPath = Path.GetFullPath(path);
            // Both sides are resolved to full paths before the prefix test. A name such as
            // "..\x.xlsx" therefore resolves outside the base and is rejected. The comparison
            // ignores case, as Windows paths do.
            if (!fullPath.StartsWith(baseFullPath, StringComparison.OrdinalIgnoreCase))
            {
                // Both import methods call this before File.Exists. A name that leaves the base
                // directory is refused with this message, and no file is opened.
                throw new Exception("文件路径不正确!");
            }
            // The caller gets the joined path, not its resolved form; the resolved form is used
            // only for the check above.
            return path;
        }

        /// <summary>
        /// 新增海运价目表
        /// </summary>
        /// <param name="marinePriceListModel"></param>
        /// <returns></returns>
        public static int AddMarinePriceList(MarinePriceListModel marinePriceListModel)
        {
            // id stays 0 unless the header insert returns a positive identity, so a caller that
            // receives 0 knows nothing was committed. success only decides whether the entries are
            // written.
            bool success = false;
            int id = 0;
            IDbTransaction trans = null;
            try
            {
                #region 报价方案海运价目表
                // The insert text below is built from InsertField and InsertValue of this result,
                // and the model itself is passed to Dapper. Each parameter named in InsertValue is
                // therefore read from a property of the same model.
                SearchFormateModel searchFormateModel = CommonFunctionHelper.GetSearchFormate(marinePriceListModel);
                // A null result means there is nothing to insert. This check runs before any
                // connection is opened.
                if (searchFormateModel == null) throw new Exception("插入内容不能为空！");
                // The entry list must be non-empty: a header with no entries is refused before any
                // database work starts.
                if (marinePriceListModel == null || marinePriceListModel.EntityCollection == null || marinePriceListModel.EntityCollection.Count == 0)
                {
                    throw new Exception("价目表明细不能为空！");
                } 
                using (SqlConnection sqlConnection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // A freshly created SqlConnection is closed, so Open runs here.
                    // BeginTransaction needs an open connection, and every later command passes
                    // trans, so all of them belong to one transaction.
                    if (sqlConnection.State == ConnectionState.Closed) sqlConnection.Open();
                    trans = sqlConnection.BeginTransaction();
                     
                    string sql = "";
 
                    // A scheme may hold only one sea price list per sales channel, so the pair
                    // (SchemeId, ShippingChannelId) is checked before inserting.
                    sql = string.Format(@"select COUNT(FID) as RowIndex from T_SAL_MARINEPRICELIST where FSCHEMEID=@SchemeId and FSHIPPINGCHANNELID=@ShippingChannelId " );

                    // COUNT always yields one row, so QueryFirstOrDefault returns the count
                    // itself, with SchemeId and ShippingChannelId read from the model. For
                    // example, a scheme that already has a list for channel 12 gives 1, and the
                    // add stops with the duplicate message.
                    int RowIndex = sqlConnection.QueryFirstOrDefault<int>(sql, marinePriceListModel, trans);
                    if (RowIndex > 0)
                    {
                        // This error is thrown before anything has been written in the open
                        // transaction, so there is nothing to undo.
                        throw new Exception("当前报价方案已经有所选销售渠道的价目表，请勿重复添加！");
                    } 
                    //插入海运价目表
                    sql = string.Format(@"insert T_SAL_MARINEPRICELIST {0}
                                                                values {1};SELECT SCOPE_IDENTITY();", searchFormateModel.InsertField, searchFormateModel.InsertValue);

                    // The insert and SCOPE_IDENTITY are sent as one batch. The value read back is
                    // therefore the identity created by this insert in this scope, and it becomes
                    // the header id for the entries.
                    int result = sqlConnection.QueryFirstOrDefault<int>(sql, marinePriceListModel, trans);

                    // A result of 0 or less skips the entries and the commit, and the method
                    // returns 0. The uncommitted transaction is discarded when the connection is
                    // disposed.
                    success = result > 0;

                    if (success)
                    {
                        id = result;
                        //插入海运价目表明细
                        foreach (MarinePriceListEntryModel item in marinePriceListModel.EntityCollection)
                        {
                            // The header id and creator are set on each entry before
                            // GetSearchFormate runs for it, so the entry's insert text can include
                            // them.
                            item.MarinePriceListId = result;
                            item.CreaterId = marinePriceListModel.CreaterId;
                            searchFormateModel = CommonFunctionHelper.GetSearchFormate(item);

                            sql = string.Format(@"insert T_SAL_MARINEPRICELISTENTRY {0}
                                                                values {1};", searchFormateModel.InsertField, searchFormateModel.InsertValue);

                            // Entries are inserted one statement at a time, in the order of
                            // EntityCollection. An insert that fails throws out of the loop before
                            // the commit.
                            sqlConnection.Execute(sql, item, trans);
                        } 
                        // The commit comes after every entry insert. If any entry insert throws,
                        // the header is not kept either.
                        trans.Commit();
                    }
 
                }
                #endregion
            }
            catch (Exception ex)
            {
                // Validation messages and database errors both reach the caller as exceptions, and
                // no path commits after an exception.
                throw ex;
            }
            return id;
        }

        /// <summary>
        /// 导入海运价目表
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="importMarinePriceList"></param>
        /// <returns></returns>
        public static bool ImportMarinePriceList(UserSession userSession, ImportMarinePriceListModel importMarinePriceList)
        {
            bool success = false;
            try
            {
                // Only a blank name is refused here. Whether the name stays inside the import
                // directory is decided by GetImportFilePath on the next line.
                if (string.IsNullOrWhiteSpace(importMarinePriceList.FilePath))
                {
                    throw new Exception("文件名必须传入!");
                }
                string path = GetImportFilePath(importMarinePriceList.FilePath);

                if (!File.Exists(path))
                {
                    // The message includes the joined path, so the caller sees which location was
                    // tried.
                    throw new Exception($"{path}没有找到文件!");
                }
                DataTable dtSource = new DataTable();

                // The sheet is loaded into dtSource through the ref argument. Its column names are
                // what the required-header check below compares.
                ExcelHeper.ReadExcelFile(path, ref dtSource, null, 0);

                // A file whose sheet has no data rows is refused outright.
                if (dtSource == null || dtSource.Rows.Count == 0) throw new Exception("文件内没有内容!");

                //必须包含的列信息
                List<string> columnNames = new List<string>();
                // These eight headers are required. Any other columns in the sheet are loaded but
                // never read.
                columnNames.Add("币别");
                columnNames.Add("销售渠道");
                columnNames.Add("国家");
                columnNames.Add("起运体积");
                columnNames.Add("开始体积");
                columnNames.Add("截止体积");
                columnNames.Add("体积比重");
                columnNames.Add("单价");
                List<string> missingColumnNames = new List<string>();
                // Header names are matched without regard to case. Every missing column is
                // collected, so one error message lists all of them.
                foreach (string columnName in columnNames)
                {
                    bool found = false;
                    foreach (DataColumn column in dtSource.Columns)
                    {
                        if (string.Compare(column.ColumnName, columnName, true) == 0)
                        {
                            found = true;
                            break;
                        }
                    }
                    if (!found)
                    {
                        missingColumnNames.Add(columnName);
                    }
                }
                if (missingColumnNames.Count > 0)
                {
                    // A sheet that lacks 单价 and 国家 fails with a message listing "国家;单价". The names
                    // follow the order of the required list, not the order of the sheet.
                    throw new Exception(string.Format("The columns field：{0} not found! ", string.Join(";", missingColumnNames)));
                }
                // resultId holds the header id of the row being processed. Each row sets it again,
                // either from an existing list or from a new insert.
                int resultId = 0;

                // Each row runs in its own connection and transaction. Rows before a failing row
                // stay committed, and the rows after it are not processed.
                for (int i = 0; i < dtSource.Rows.Count; i++)
                {
                    DataRow dr = dtSource.Rows[i];
                    MarinePriceListModel marinePriceListModel = new MarinePriceListModel();
                    MarinePriceListEntryModel entry = new MarinePriceListEntryModel();

                    //把每一行的数据给到具体的值
                    string Currency = Convert.ToString(dr["币别"]);
                    // Convert.ToString turns a DBNull cell into an empty string, so an empty cell
                    // later counts as blank. Unlike in the air import, these values are not
                    // trimmed, so a trailing space in a name prevents a match.
                    string ShippingChannelName = Convert.ToString(dr["销售渠道"]);
                    string Country = Convert.ToString(dr["国家"]);
                    string FromVolume = Convert.ToString(dr["起运体积"]);
                    string StartVolume = Convert.ToString(dr["开始体积"]);
                    string EndVolume = Convert.ToString(dr["截止体积"]);
                    string VolumeWeight = Convert.ToString(dr["体积比重"]);
                    string Price = Convert.ToString(dr["单价"]);


                    // If any check in this row throws, the using block disposes the connection
                    // while the row's transaction is still open. That row leaves nothing behind,
                    // and earlier rows stay saved.
                    using (SqlConnection sqlConnection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                    {
                        if (sqlConnection.State == ConnectionState.Closed) sqlConnection.Open();
                        // Every lookup and insert for this row passes sqlTransaction, so the row's
                        // header and entry commit together or not at all.
                        IDbTransaction sqlTransaction = sqlConnection.BeginTransaction();

                        #region 获取各个栏位的Id
                        //判断栏位是否存在 获取各个栏位的Id
                        string str = string.Empty;
                        // The name comparison follows the database collation, so whether case
                        // matters depends on that collation.
                        str = string.Format("SELECT FID from T_BD_CURRENCY where FNAME=@Name ");
                        // The currency is looked up by exact name. A missing name gives null,
                        // which fails the "> 0" test and raises the error.
                        long? currencyId = sqlConnection.QueryFirstOrDefault<long?>(str, new { Name = Currency }, sqlTransaction);
                        if (currencyId > 0)
                        {
                            // The sea header stores the currency id as text, converted from the
                            // long found above.
                            marinePriceListModel.CurrencyId = currencyId.ToString();
                        }
                        else
                        {
                            throw new Exception($"没有找到币别名称为{Currency}的币种，请检查.");
                        }
                        // This one lookup supplies both the channel id and the channel's shipping
                        // method id for the new header.
                        str = string.Format("SELECT FID as Id,FSHIPPINGMETHODID as ShippingMethodId from T_BD_SHIPPINGCHANNEL where FNAME=@Name ");
                        // The channel row also supplies the shipping method, and both are copied
                        // onto the new header.
                        dynamic shippingchannel = sqlConnection.QueryFirstOrDefault<dynamic>(str, new
                        {
                            Name = ShippingChannelName
                        }, sqlTransaction);
                        if (shippingchannel != null)
                        {
                            // Interpolating a dynamic null gives an empty string. A channel row
                            // with a null method id therefore skips the method assignment below
                            // instead of failing.
                            var shippingChannelId = $"{shippingchannel.Id}";
                            var shippingMethodId = $"{shippingchannel.ShippingMethodId}";
                            // Convert.ToInt32 throws on text that is not a whole number within
                            // Int32 range, and that aborts this row.
                            if (!string.IsNullOrWhiteSpace(shippingChannelId) && Convert.ToInt32(shippingChannelId) > 0)
                            {
                                marinePriceListModel.ShippingChannelId = Convert.ToInt32(shippingChannelId);
                            }

                            if (!string.IsNullOrWhiteSpace(shippingMethodId) && Convert.ToInt32(shippingMethodId) > 0)
                            {
                                marinePriceListModel.ShippingMethodId = Convert.ToInt32(shippingMethodId);
                            }
                        }
                        else
                        {
                            // A channel name with no match ends the import at this row, and rows
                            // already processed remain committed.
                            throw new Exception($"没有找到销售渠道名称为{ShippingChannelName}的销售渠道，请检查.");
                        }

                        #endregion

                        #region "根据渠道Id和方案Id判断是否已有数据"
                        string marinePriceId = $"Select FID as Id from T_SAL_MARINEPRICELIST \r\n                                                        where FSchemeId=@SchemeId and FSHIPPINGCHANNELID=@ShippingChannelId ;";
                        // Looking up an existing list for the same scheme and channel lets several
                        // rows with one channel share a single header. Only the first such row
                        // creates it.
                        long priceListId = sqlConnection.QueryFirstOrDefault<long>(marinePriceId, new { SchemeId = importMarinePriceList.SchemeId, ShippingChannelId = marinePriceListModel.ShippingChannelId }, sqlTransaction);

                        // QueryFirstOrDefault<long> gives 0 when no list matches, which leads to
                        // the insert branch. Any positive id means the existing list is reused.
                        if (priceListId > 0)
                        {
                            // Convert.ToInt32 narrows the stored long id and throws when the id
                            // exceeds Int32 range.
                            resultId = Convert.ToInt32(priceListId);
                        }
                        else
                        {

                            #region 新-插入(海运价目表/海运体积段标准)
                            //创建人Id 
                            marinePriceListModel.CreaterId = userSession.UserId;
                            // A new header is named with the channel text from the sheet and tied
                            // to the scheme of the import request. The session user is its
                            // creator.
                            marinePriceListModel.Name = ShippingChannelName;
                            marinePriceListModel.SchemeId = importMarinePriceList.SchemeId;

                            //插入海运价目表
                            SearchFormateModel sqlInsertFormate = CommonFunctionHelper.GetSearchFormate(marinePriceListModel);
                            str = string.Format(@"insert T_SAL_MARINEPRICELIST {0}
                                                                values {1};SELECT SCOPE_IDENTITY();", sqlInsertFormate.InsertField, sqlInsertFormate.InsertValue);

                            // The new header id comes back through SCOPE_IDENTITY, in the same
                            // transaction as the entry insert below.
                            int marinePriceListResultID = sqlConnection.QueryFirstOrDefault<int>(str, marinePriceListModel, sqlTransaction);

                            // When the insert returns 0, resultId is 0 and the entry block is
                            // skipped. The row's transaction is still committed below, with no
                            // entry added.
                            resultId = marinePriceListResultID;
                            #endregion
                        }

                        #endregion

                        // The entry block runs only with a positive resultId, so a row whose
                        // header could not be obtained adds no entry.
                        if (resultId > 0)
                        {
                            // When a list is reused, the currency and method found for this row
                            // only helped locate it. The stored header is not updated from them.
                            entry.MarinePriceListId = resultId;
                            #region "价目表明细中的东西"
                            
                            //判断国家栏位是否存在
                            if (!string.IsNullOrWhiteSpace(Country))
                            {
                                // Countries come from the cached support info list under the
                                // number "ZCGJ". Names must match exactly, including case and
                                // spaces. If several match, the last one wins.
                                List<SupportInfoModel> countryList = CommonCache.GetSupportInfoByNumber("ZCGJ");
                                foreach (var item in countryList)
                                {
                                    if (item.Name == Country)
                                    {
                                        entry.CountryId = item.Id;
                                    }
                                }

                                // CountryId is unset on the new entry until a name matches, so
                                // null here means the country was not found.
                                if (entry.CountryId == null || entry.CountryId <= 0)
                                {
                                    throw new Exception($"没有找到国家名称为{Country}的国家，请检查");
                                }
                                // The duplicate check runs before the numeric fields are copied
                                // onto the entry. A blank volume falls back to the entry's current
                                // value, and the required-value checks below then reject that row
                                // anyway.
                                str = $"select FID from T_SAL_MARINEPRICELISTENTRY where FCountryId=@CountryId and FMARINEPRICELISTID=@MarinePriceListId and FFROMVOLUME=@FromVolume and FENDVOLUME=@EndVolume";
                                // Rows with the same country, list, from-volume and end-volume are
                                // treated as duplicates and the whole row is refused.
                                var entryId = sqlConnection.QueryFirstOrDefault<long>(str, new { CountryId = entry.CountryId, MarinePriceListId = resultId, FromVolume = string.IsNullOrWhiteSpace(FromVolume) ? entry.FromVolume : Convert.ToDecimal(FromVolume), EndVolume = string.IsNullOrWhiteSpace(EndVolume) ? entry.EndVolume : Convert.ToDecimal(EndVolume) }, sqlTransaction);

                                // Only rows already in the table count. They include rows
                                // committed earlier in this same import, so a repeated row in the
                                // file is refused when it is reached.
                                if (entryId > 0)
                                {
                                    throw new Exception($"当前报价方案已有国家为{Country}的价目表，请检查");
                                }
                            }
                            else
                            {
                                // A blank country stops the import at this row, because every
                                // entry needs a country.
                                throw new Exception($"国家没有值,请检查");
                            }

                            // Each numeric field is required. Decimal fields are parsed with the
                            // current culture, and the volume weight must be a whole number. A
                            // value that does not parse throws, and the row's transaction is not
                            // committed.
                            if (!string.IsNullOrWhiteSpace(FromVolume))
                            {
                                entry.FromVolume = Convert.ToDecimal(FromVolume);
                            }
                            else
                            {
                                throw new Exception($"起运体积没有值！！请检查");
                            }
                            if (!string.IsNullOrWhiteSpace(StartVolume))
                            {
                                // StartVolume is required but is not part of the duplicate key.
                                // Two rows that differ only in start volume therefore still
                                // collide.
                                entry.StartVolume = Convert.ToDecimal(StartVolume);
                            }
                            else
                            {
                                throw new Exception($"开始体积没有值！！请检查");
                            }

                            if (!string.IsNullOrWhiteSpace(EndVolume))
                            {
                                entry.EndVolume = Convert.ToDecimal(EndVolume);
                            }
                            else
                            {
                                throw new Exception($"截止体积没有值！！请检查");
                            }


                            if (!string.IsNullOrWhiteSpace(VolumeWeight))
                            {
                                // "1000" is stored as 1000, while "1.5" or "1.0" throws a
                                // FormatException and stops the import at this row.
                                entry.VolumeWeight = Convert.ToInt32(VolumeWeight);
                            }
                            else
                            {
                                throw new Exception($"体积比重没有值！！请检查");
                            }

                            if (!string.IsNullOrWhiteSpace(Price))
                            {
                                // Price is the last required value. An entry is inserted only
                                // after all five numeric cells are present and parse.
                                entry.Price = Convert.ToDecimal(Price);
                            }
                            else
                            {
                                throw new Exception($"单价没有值！！请检查");
                            }

                            //插入海运价目表明细
                            SearchFormateModel searchFormateModel = CommonFunctionHelper.GetSearchFormate(entry);
                            str = string.Format(@"insert T_SAL_MARINEPRICELISTENTRY {0}
                                                    values {1};SELECT SCOPE_IDENTITY();", searchFormateModel.InsertField, searchFormateModel.InsertValue);

                            // The entry insert also selects SCOPE_IDENTITY. The returned id is
                            // read but not used here.
                            int entryResultId = sqlConnection.QueryFirstOrDefault<int>(str, entry, sqlTransaction);

                            #endregion

                        }

                        // Committing per row means a later failure cannot undo earlier rows in the
                        // file.
                        sqlTransaction.Commit();
                    }

                }
                // success becomes true only after every row has committed. A failure leaves
                // earlier rows saved and reaches the caller as an exception rather than as false.
                success = true;

            }
            catch (Exception ex)
            {
                throw ex;
            }
            return success;
        }

        /// <summary>
        /// 修改海运价目表
        /// </summary>
        /// <param name="marinePriceListModel"></param>
        /// <returns></returns>
        public static bool ModifyMarinePriceList(MarinePriceListModel marinePriceListModel)
        {
            bool success = false;
            IDbTransaction trans = null;
            try
            {
                #region 海运价目表
                SearchFormateModel searchFormateModel = CommonFunctionHelper.GetSearchFormate(marinePriceListModel);
                // A null formatting result stops the method before any connection opens.
                if (searchFormateModel == null) throw new Exception("修改内容不能为空！");
                if (marinePriceListModel == null || marinePriceListModel.EntityCollection == null || marinePriceListModel.EntityCollection.Count == 0)
                {
                    throw new Exception("价目表明细不能为空！");
                }
               
                using (SqlConnection sqlConnection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (sqlConnection.State == ConnectionState.Closed) sqlConnection.Open();
                    trans = sqlConnection.BeginTransaction();
                     

                    //修改海运价目表
                    string sql = string.Format(@"update T_SAL_MARINEPRICELIST set {0}
                                                                where FID=@Id;", searchFormateModel.UpdateField, searchFormateModel.PKField);

                    // The WHERE clause binds @Id from the model, so the header's Id must be set.
                    // Execute returns the number of rows changed, which is 0 when no list has that
                    // Id.
                    int result = sqlConnection.Execute(sql, marinePriceListModel, trans);

                    // When 0 rows are changed, no entry work runs and nothing is committed, so the
                    // method returns false.
                    success = result > 0;

                    if (success)
                    {
                        //处理要在数据库中删除的价目表明细
                        List<long?> ids = marinePriceListModel.EntityCollection.Select(i => i.Id).Distinct().ToList();
                        for (int i = 0; i < ids.Count; i++)
                        {
                            if (ids[i] == null || ids[i] < 1)
                            {
                                ids.RemoveAt(i);
                            }
                        }
                        // The delete runs only when some submitted entry carries a stored id. When
                        // every submitted entry is new, the stored entries are kept and the new
                        // ones are added beside them.
                        if (ids != null && ids.Count > 0)
                        {
                            // Entries of this list whose ids are not in the submitted list are
                            // deleted. This runs only when at least one submitted entry has an id.
                            sql = string.Format(@"delete from T_SAL_MARINEPRICELISTENTRY 
                                                                where FMARINEPRICELISTID=@MarinePriceListId and  FID not in @Ids;");
                            // Dapper expands Ids into one parameter per value. For ids 5 and 9 the
                            // test becomes FID not in (5, 9), and every other stored entry of this
                            // list is removed.
                            sqlConnection.Execute(sql, new { Ids = ids, MarinePriceListId = marinePriceListModel.Id }, trans);
                        }
                        //先处理要修改的价目表明细
                        foreach (MarinePriceListEntryModel item in marinePriceListModel.EntityCollection)
                        {
                            // An id greater than 0 marks an existing entry. Null or 0 means a new
                            // entry, which is attached to this header.
                            if (item.Id > 0)
                            {
                                // Existing entries take the header's modifier and modify date
                                // before their update text is built, so the caller does not need
                                // to set these on each entry.
                                item.ModifierId = marinePriceListModel.ModifierId;
                                item.ModifyDate = marinePriceListModel.ModifyDate;
                                searchFormateModel = CommonFunctionHelper.GetSearchFormate(item);
                                sql = string.Format(@"Update T_SAL_MARINEPRICELISTENTRY set {0} where FID=@Id;", searchFormateModel.UpdateField, searchFormateModel.PKField);
                                sqlConnection.Execute(sql, item, trans);
                            }
                            else
                            {
                                //插入海运价目表明细
                                item.CreaterId = marinePriceListModel.CreaterId;
                                // New entries take the header's creator, and the header's Id as
                                // their list id, before their insert text is built.
                                item.MarinePriceListId = marinePriceListModel.Id;
                                searchFormateModel = CommonFunctionHelper.GetSearchFormate(item);

                                sql = string.Format(@"insert T_SAL_MARINEPRICELISTENTRY {0}
                                                                values {1};", searchFormateModel.InsertField, searchFormateModel.InsertValue);

                                sqlConnection.Execute(sql, item, trans);
                            }
                        }
                        // The header update, the delete, the updates and the inserts commit
                        // together. An exception in any of them leaves all of them uncommitted.
                        trans.Commit();
                    }
 
                }
                #endregion
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return success;
        }

        /// <summary>
        /// 查询海运价目表
        /// </summary>
        /// <param name="v_MarinePriceList"></param>
        /// <returns></returns>
        public static List<V_MarinePriceListModel> QueryMarinePriceList(V_MarinePriceListModel v_MarinePriceList)
        {
            List<V_MarinePriceListModel> models = new List<V_MarinePriceListModel>();
            try
            {
                // The same model feeds GetSearchFormate and later serves as the parameter object,
                // so the parameter names in QueryField are read from its properties.
                SearchFormateModel searchFormateModel = CommonFunctionHelper.GetSearchFormate(v_MarinePriceList);

                // Starting from " 1=1 " lets every clause below be appended with a leading " and
                // ", even when none of them applies.
                string condition = " 1=1 ";

                #region 条件
                // When a primary key is set, the query filters on Id alone and skips the other
                // field conditions. The keyword condition can still be added.
                if (!string.IsNullOrWhiteSpace(searchFormateModel.PKField))
                {
                    condition += string.Format(" and Id=@Id");
                }
                else if (!string.IsNullOrWhiteSpace(searchFormateModel.QueryField)) condition += " and " + searchFormateModel.QueryField;

                // Keywords become a LIKE pattern only when they are not blank. For example, "abc"
                // turns into "%abc%".
                if (!string.IsNullOrWhiteSpace(v_MarinePriceList.Keywords))
                {
                    // The keywords are wrapped in % so the keyword condition can use them as a
                    // LIKE pattern. This changes the caller's model in place.
                    v_MarinePriceList.Keywords = $"%{v_MarinePriceList.Keywords}%";
                    // The keyword condition is appended to condition through the ref parameter;
                    // the return value is not used.
                    string keywordsCondition = CommonFunctionDALHelper.GetKeywordsSearchCondition(FormNumber.QueryPriceList, ref condition);
                }
                #endregion

                using (SqlConnection sqlConnection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {

                    // The WHERE text built above is spliced into the SQL, while the values come
                    // from the model as parameters.
                    string sql = string.Format(@"select Id,ShippingMethodId,ShippingMethodName,Remarks,ForbidStatus,CreateDate,ModifyDate,ShippingChannelName,Name
                                                                ,CurrencyId,CurrencyName,Sysmbol
                                                                from V_SAL_MarinePriceList 
                                                                where  {0};", condition);

                    // No transaction is passed and the connection is still closed, so Dapper opens
                    // and closes it around the query. The true argument buffers all rows before
                    // ToList copies them.
                    models = sqlConnection.Query<V_MarinePriceListModel>(sql, v_MarinePriceList, null, true).ToList();

                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
            return models;
        }

        /// <summary>
        /// 查询海运价目表明细
        /// </summary>
        /// <param name="Id"></param>
        /// <returns></returns>
        public static MarinePriceListModel QueryMarinePriceListDetail(string Id)
        {
            MarinePriceListModel model = new MarinePriceListModel();
            try
            {
                // A blank Id is refused before any query runs. The Id string is bound as a
                // parameter in both queries.
                if (string.IsNullOrWhiteSpace(Id))
                {
                    throw new Exception("传入参数不对，请核查！");
                }
                using (SqlConnection sqlConnection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {

                    string sql = string.Format(@"select Id,ShippingMethodId,ShippingMethodName,Remarks,ForbidStatus,
                                                    CreateDate,ModifyDate,ShippingChannelId,ShippingChannelName ,Name
                                                            ,CurrencyId,CurrencyName,Sysmbol
                                                                from V_SAL_MarinePriceList
                                                                where  Id=@Id;");

                    // The header comes from the view V_SAL_MarinePriceList, which also supplies
                    // the channel, method and currency names. The entries come from the base entry
                    // table.
                    model = sqlConnection.QueryFirstOrDefault<MarinePriceListModel>(sql, new { Id = Id });
                    //价目表明细 
                    sql = string.Format(@"select t1.FID as Id,t1.FMARINEPRICELISTID as MarinePriceListId,t1.FCOUNTRYID CountryId,t2.FName CountryName,
                                                        t1.FFROMVOLUME as FromVolume,t1.FVOLUMEWEIGHT as VolumeWeight,FFEEMODELID FeemodelId,t4.FNAME FeeModelName,
                                                        t1.FADDRATE as AddRate,t1.FPRICE as Price,t1.FSTARTVOLUME as StartVolume,t1.FENDVOLUME as EndVolume 
                                                        from T_SAL_MARINEPRICELISTENTRY t1
                                                        inner join T_BD_SUPPORTINFO t2 on t1.FCOUNTRYID=t2.FID
                                                        left join T_BD_SUPPORTINFO t4 on t1.FFEEMODELID=t4.FID
                                                        where t1.FMARINEPRICELISTID=@Id ;");

                    // The inner join means an entry is returned only if T_BD_SUPPORTINFO has a row
                    // for its country. The fee model join is a left join, so entries without a fee
                    // model still come back, with a null name.
                    List<MarinePriceListEntryModel> entrys = sqlConnection.Query<MarinePriceListEntryModel>(sql, new { Id = Id }).ToList();
                    model.EntityCollection = new List<MarinePriceListEntryModel>();
                    model.EntityCollection = entrys;

                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
            return model;
        }

        /// <summary>
        /// 删除海运价目表
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="MarinePriceList"></param>
        /// <returns></returns>
        public static bool DelMarinePriceList(UserSession userSession, MarinePriceListModel MarinePriceList)
        {
            bool success = false;
            IDbTransaction trans = null;
            try
            {
                // A null model, a null Id or an Id below 1 is refused before a connection opens.
                if (MarinePriceList == null || MarinePriceList.Id == null || MarinePriceList.Id < 1)
                {
                    throw new Exception("传入的参数不对，价目表Id不允许为空！");
                }
                using (SqlConnection sqlConnection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (sqlConnection.State == ConnectionState.Closed) sqlConnection.Open();
                    trans = sqlConnection.BeginTransaction();

                    // Both deletes run in one command inside the transaction. The count returned
                    // is the total number of rows removed from both tables.
                    string sql = string.Format(@"delete T_SAL_MarinePRICELIST  where FID = @Id;delete T_SAL_MarinePRICELISTENTRY  where FMarinePRICELISTID = @Id;");
                    // Execute binds the single Id to both statements. The log row that follows
                    // records the session user, the list id, the local time as text in the current
                    // culture's format, and the whole model as JSON.
                    int result = sqlConnection.Execute(sql, new { Id = MarinePriceList.Id }, trans);

                    #region 操作日志
                    //操作日志记录 
                    CommonDALHelper.WriteOperateLog(new OperationLogModel()
                    {
                        UserId = userSession.UserId,
                        BillId = MarinePriceList.Id,
                        TableName = DBTableName.MarinePriceList,
                        OperateDate = DateTime.Now.ToString(),
                        OperateType = "删除海运价目表",
                        Contents = $"海运价目表{MarinePriceList.Id}已删除",
                        JsonData = JsonConvert.SerializeObject(MarinePriceList)
                    }, sqlConnection, null);

                    #endregion

                    // success is set only after the commit, so a failure in the delete or the log
                    // throws rather than returning false.
                    trans.Commit();
                    // true is returned only after the commit has run.
                    success = true;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return success;
        }

        /// <summary>
        /// 禁用海运价目表
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="forbiddenModel"></param>
        /// <returns></returns>
        public static bool ForbiddenMarinePriceList(UserSession userSession, ForbiddenModel forbiddenModel)
        {
            bool success = false;
            try
            {
                // All the work happens in CommonFunctionDALHelper.Forbidden, which is given the
                // sea price list table. This method forwards the session and model and passes any
                // exception on.
                success = CommonFunctionDALHelper.Forbidden(userSession, DBTableName.MarinePriceList, forbiddenModel);

            }
            catch (Exception ex)
            {
                throw ex;
            }
            return success;
        }

        /// <summary>
        /// 新增空运价目表
        /// </summary>
        /// <param name="airPriceListModel"></param>
        /// <returns></returns>
        public static int AddAirPriceList(AirPriceListModel airPriceListModel)
        {
            bool success = false;
            int id = 0;
            IDbTransaction trans = null;
            try
            {
                SearchFormateModel searchFormateModel = CommonFunctionHelper.GetSearchFormate(airPriceListModel);
                if (searchFormateModel == null) throw new Exception("插入内容不能为空！");
                // As for sea lists, an air list must come with at least one entry.
                if (airPriceListModel == null || airPriceListModel.EntityCollection == null || airPriceListModel.EntityCollection.Count == 0)
                {
                    throw new Exception("价目表明细不能为空！");
                }
                using (SqlConnection sqlConnection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (sqlConnection.State == ConnectionState.Closed) sqlConnection.Open();
                    trans = sqlConnection.BeginTransaction();
                     

                    string sql = "";
                    //判断之前数据有无重复 

                    sql = string.Format(@"select COUNT(FID) as RowIndex from T_SAL_AIRPRICELIST where FSCHEMEID=@SchemeId and FSHIPPINGCHANNELID=@ShippingChannelId " );
  
                    // The same one-list-per-scheme-and-channel rule as for sea lists applies,
                    // checked against the air table inside the transaction.
                    int RowIndex = sqlConnection.QueryFirstOrDefault<int>(sql, airPriceListModel, trans);
                    if (RowIndex > 0)
                    {
                        throw new Exception("当前报价方案已经有所选销售渠道的价目表，请勿重复添加！");
                    }
                    


                    //插入空运价目表
                    sql = string.Format(@"insert T_SAL_AIRPRICELIST {0}
                                                                values {1};SELECT SCOPE_IDENTITY();", searchFormateModel.InsertField, searchFormateModel.InsertValue);

                    // The identity of the new air header is read in the same batch as the insert.
                    // It becomes both the return value and the AirPriceListId of each entry.
                    int result = sqlConnection.QueryFirstOrDefault<int>(sql, airPriceListModel, trans);

                    success = result > 0;

                    if (success)
                    {
                        id = result;
                        //插入空运价目表明细
                        foreach (AirPriceListEntryModel item in airPriceListModel.EntityCollection)
                        {
                            item.AirPriceListId = result;
                            // The creator id is converted to int for the entry model.
                            item.CreaterId = Convert.ToInt32(airPriceListModel.CreaterId);
                            searchFormateModel = CommonFunctionHelper.GetSearchFormate(item);

                            sql = string.Format(@"insert T_SAL_AIRPRICELISTENTRY {0}
                                                                values {1};", searchFormateModel.InsertField, searchFormateModel.InsertValue);

                            // Entry inserts share the transaction, so if one throws, the header
                            // insert is not committed either.
                            sqlConnection.Execute(sql, item, trans);
                        }
                        trans.Commit();
                    }

                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
            // 0 is returned when no identity came back; otherwise the result is the new header id.
            return id;
        }

        /// <summary>
        /// 导入空运价目表
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="importAirPriceList"></param>
        /// <returns></returns>
        public static bool ImportAirPriceList(UserSession userSession, ImportAirPriceListModel importAirPriceList)
        {
            bool success = false;
            try
            {
                // As in the sea import, only a blank name is refused here, and GetImportFilePath
                // confines the path.
                if (string.IsNullOrWhiteSpace(importAirPriceList.FilePath))
                {
                    throw new Exception("文件名必须传入!");
                }
                string path = GetImportFilePath(importAirPriceList.FilePath);

                if (!File.Exists(path))
                {
                    throw new Exception($"{path}没有找到文件!");
                }
                DataTable dtSource = new DataTable();
                // The sheet is loaded through the ref argument, with the same extra arguments as
                // in the sea import.
                ExcelHeper.ReadExcelFile(path, ref dtSource, null, 0);

                if (dtSource == null || dtSource.Rows.Count == 0) throw new Exception("文件内容是空的!");

                //必须包含的列信息
                List<string> columnNames = new List<string>();
                // Twelve headers are required. 单重 must exist as a column but may be blank in a
                // row, and 计算首重 accepts any text.
                columnNames.Add("销售渠道");
                columnNames.Add("币别");
                columnNames.Add("收费模式");
                columnNames.Add("免抛重量");
                columnNames.Add("计算系数");
                columnNames.Add("国家");
                columnNames.Add("开始重量");
                columnNames.Add("截止重量");
                columnNames.Add("计费模式");
                columnNames.Add("费用");
                columnNames.Add("单重");
                columnNames.Add("计算首重");
                List<string> missingColumnNames = new List<string>();
                foreach (string columnName in columnNames)
                {
                    bool found = false;
                    foreach (DataColumn column in dtSource.Columns)
                    {
                        if (string.Compare(column.ColumnName, columnName, true) == 0)
                        {
                            found = true;
                            break;
                        }
                    }
                    if (!found)
                    {
                        missingColumnNames.Add(columnName);
                    }
                }
                if (missingColumnNames.Count > 0)
                {
                    // The missing names are listed in the order of the required list, separated by
                    // semicolons.
                    throw new Exception(string.Format("列{0} 没有找到! ", string.Join(";", missingColumnNames)));
                }

                #region "空运价目表导入"

                IDbTransaction trans = null;
                // Rows inserted earlier in this transaction are visible to the duplicate check for
                // later rows. A row repeated within the file is therefore refused and the whole
                // import is undone.
                using (SqlConnection sqlConnection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (sqlConnection.State == ConnectionState.Closed) sqlConnection.Open();
                    // Unlike in the sea import, one connection and one transaction cover every
                    // row, so all rows share the same lookups and inserts context.
                    trans = sqlConnection.BeginTransaction();

                    // resultId is declared once for the whole file and keeps its value from one
                    // row to the next until a row sets it.
                    int resultId = 0;
                   
                    for (int i = 0; i < dtSource.Rows.Count; i++)
                    {
                        DataRow dr = dtSource.Rows[i];
                        AirPriceListModel models = new AirPriceListModel();
                        AirPriceListEntryModel entry = new AirPriceListEntryModel();

                        //把每一行的数据给到具体的东西
                        string Currency = Convert.ToString(dr["币别"]).Trim();
                        // Name-like cells are trimmed and numeric cells are not. Convert.ToDecimal
                        // and Convert.ToInt32 accept surrounding spaces anyway.
                        string ShippingChannelName = Convert.ToString(dr["销售渠道"]).Trim();
                        string ChargingMode = Convert.ToString(dr["收费模式"]).Trim();
                        string FreeWeight = Convert.ToString(dr["免抛重量"]);
                        string CalRadio = Convert.ToString(dr["计算系数"]);
                        string Country = Convert.ToString(dr["国家"]).Trim();
                        string FromWeight = Convert.ToString(dr["开始重量"]);
                        string EndWeight = Convert.ToString(dr["截止重量"]);
                        string Price = Convert.ToString(dr["费用"]);
                        string FeemodelId = Convert.ToString(dr["计费模式"]).Trim();
                        string UnitWeight = Convert.ToString(dr["单重"]);
                        string IsFirstWeightName = Convert.ToString(dr["计算首重"]).Trim();



                        #region 判断栏位是否存在 获取各个栏位的Id
                        string str = "";
                        str = string.Format("SELECT FID from T_BD_CURRENCY where FNAME=@Name ");

                        //判断币别是否存在
                        long? currencyId = sqlConnection.QueryFirstOrDefault<long?>(str, new { Name = Currency }, trans);
                        if (currencyId > 0)
                        {
                            // The air header keeps the currency id as a nullable long, not as
                            // text.
                            models.CurrencyId = currencyId;
                        }
                        else
                        {
                            throw new Exception($"没有找到币别名称为{Currency}的币种，请检查.");
                        }

                        //判断销售渠道是否存在
                        str = string.Format("SELECT FID from T_BD_SHIPPINGCHANNEL where FNAME=@Name ");
                        // Only the channel id is read here. For air lists, no shipping method is
                        // taken from the channel.
                        long? shippingChannelId = sqlConnection.QueryFirstOrDefault<long?>(str, new { Name = ShippingChannelName }, trans);
                        if (shippingChannelId > 0)
                        {
                            models.ShippingChannelId = shippingChannelId;
                        }
                        else
                        {
                            throw new Exception($"没有找到销售渠道名称为{ShippingChannelName}的销售渠道，请检查.");
                        }
                        #endregion

                        #region "根据渠道Id和方案Id判断是否已有数据"

                        // Rows with a channel already in the scheme, whether stored before or
                        // created by an earlier row, reuse that list. Header-level columns on
                        // those later rows are ignored.
                        string airPriceId = $"Select FID as Id from T_SAL_AIRPRICELIST \r\n                                                        where FSchemeId=@SchemeId and FSHIPPINGCHANNELID=@ShippingChannelId ;";
                        // Lists created by earlier rows are found here because they were inserted
                        // in this same transaction.
                        long priceListId = sqlConnection.QueryFirstOrDefault<long>(airPriceId, new { SchemeId = importAirPriceList.SchemeId, ShippingChannelId = models.ShippingChannelId }, trans);

                        if (priceListId > 0)
                        {
                            // Convert.ToInt32 narrows the stored long id and throws if the id
                            // exceeds Int32 range.
                            resultId = Convert.ToInt32(priceListId);
                        }
                        else
                        {

                            #region 新-插入(空运价目表)

                            // The calculation ratio and free weight come only from the row that
                            // creates the header. Blank values become 0, and non-integer text
                            // throws.
                            if (!string.IsNullOrWhiteSpace(CalRadio))
                            {
                                models.CalRadio = Convert.ToInt32(CalRadio);
                            }
                            else
                            {
                                models.CalRadio = 0;
                            }

                            //收费模式
                            models.ChargingMode = ChargingMode;

                            if (!string.IsNullOrWhiteSpace(FreeWeight))
                            {
                                // "2" gives a free weight of 2, while "2.5" throws a
                                // FormatException and undoes the whole import.
                                models.FreeWeight = Convert.ToInt32(FreeWeight);
                            }
                            else
                            {
                                models.FreeWeight = 0;
                            }
                            //价目表名称
                            models.Name = ShippingChannelName;
                            // The new header takes the session user as creator, the channel text
                            // as its name and the scheme of the import request.
                            models.CreaterId = userSession.UserId;
                            models.SchemeId = importAirPriceList.SchemeId;

                            SearchFormateModel searchFormateModel = CommonFunctionHelper.GetSearchFormate(models);

                            int airResultId = 0;
                            str = string.Format(@"insert T_SAL_AIRPRICELIST {0}
                                                            values {1};SELECT SCOPE_IDENTITY();", searchFormateModel.InsertField, searchFormateModel.InsertValue);

                            // The insert and SCOPE_IDENTITY run as one batch inside the file-wide
                            // transaction.
                            airResultId = sqlConnection.QueryFirstOrDefault<int>(str, models, trans);
                            if (airResultId > 0)
                            {
                                resultId = airResultId;
                            }

                            #endregion

                        }

                        #endregion


                        if (resultId > 0)
                        {
                            // The entry for this row is attached to resultId, which is the header
                            // just found or created.
                            entry.AirPriceListId = resultId;

                            #region "判断开始重量 价目表明细 (模式-国家-开始体积-截止体积-价格) 是否重复，不允许重复"
                            // The weight band is parsed before the duplicate check, because that
                            // check compares on from-weight and end-weight.
                            if (!string.IsNullOrWhiteSpace(FromWeight))
                            {
                                entry.FromWeight = Convert.ToDecimal(FromWeight);
                            }
                            else
                            {
                                throw new Exception("开始重量没有值,请检查");
                            }
                            if (!string.IsNullOrWhiteSpace(EndWeight))
                            {
                                entry.EndWeight = Convert.ToDecimal(EndWeight);
                            }
                            else
                            {
                                throw new Exception("截止重量没有值,请检查");
                            }
                            //判断国家栏位是否存在
                            if (!string.IsNullOrWhiteSpace(Country))
                            {
                                

                                // Unlike in the sea import, the country cell was trimmed before
                                // this exact comparison with the cached names.
                                List<SupportInfoModel> countryList = CommonCache.GetSupportInfoByNumber("ZCGJ");
                                foreach (var item in countryList)
                                {
                                    if (item.Name == Country)
                                    {
                                        entry.CountryId = item.Id;
                                    }
                                }
                                if (entry.CountryId == null || entry.CountryId <= 0)
                                {
                                    throw new Exception($"没有找到国家名称为{Country}的国家，请检查");
                                }

                                // A country with the same from-weight and end-weight in the same
                                // list counts as a duplicate.
                                str = $"select FID from T_SAL_AIRPRICELISTENTRY where FCountryId=@CountryId and FAIRPRICELISTID=@AirPriceListId and FFROMWEIGHT=@FromWeight and FENDWEIGHT=@EndWeight";
                                // The band is compared as parsed decimals, so "1" and "1.0" in the
                                // sheet name the same band. Two rows for one country with bands
                                // 0–10 and 0–10.0 collide, and the import is undone.
                                var entryId = sqlConnection.QueryFirstOrDefault<long>(str, new { CountryId = entry.CountryId, AirPriceListId = resultId, FromWeight = entry.FromWeight, EndWeight = entry.EndWeight }, trans);

                                if (entryId > 0)
                                {
                                    throw new Exception($"当前报价方案已有国家为{Country}的价目表，请检查");
                                }
                            }
                            else
                            {
                                throw new Exception("国家没有值,请检查");
                            }
                            //判断计费模式栏位是否存在
                            if (!string.IsNullOrWhiteSpace(FeemodelId))
                            {
                                // The fee model is looked up by exact name in the cached support
                                // info list under the number "JFMS". Its id is stored as a string,
                                // and the last match wins.
                                List<SupportInfoModel> FeemodelList = CommonCache.GetSupportInfoByNumber("JFMS");
                                foreach (var item in FeemodelList)
                                {
                                    if (FeemodelId == item.Name)
                                    {
                                        entry.FeemodelId = Convert.ToString(item.Id);
                                    }
                                }

                                // FeemodelId starts empty on the new entry, so a blank value after
                                // the loop means no cached name matched the cell.
                                if (string.IsNullOrWhiteSpace(entry.FeemodelId))
                                {
                                    throw new Exception($"计费模式的值有误，请检查" );
                                }
                            }
                            else
                            {
                                throw new Exception($"计费模式没有值，请检查" );
                            }
                            if (!string.IsNullOrWhiteSpace(Price))
                            {
                                entry.Price = Convert.ToDecimal(Price);
                            }
                            else
                            {
                                throw new Exception($"费用没有值，请检查" );
                            }
                            // Unit weight is optional: a blank cell leaves it unset instead of
                            // raising an error.
                            if (!string.IsNullOrWhiteSpace(UnitWeight))
                            {
                                entry.UnitWeight = Convert.ToDecimal(UnitWeight);
                            }
                            // Only the exact trimmed text 是 sets the first-weight flag to 1. A
                            // blank cell or any other text gives 0.
                            entry.IsFirstWeight = IsFirstWeightName == "是" ? 1 : 0;

                            //插入空运价目表明细
                            SearchFormateModel searchFormateModel = CommonFunctionHelper.GetSearchFormate(entry);

                            str = string.Format(@"insert T_SAL_AIRPRICELISTENTRY {0}
                                                        values {1};SELECT SCOPE_IDENTITY();", searchFormateModel.InsertField, searchFormateModel.InsertValue);

                            int entryResultId = sqlConnection.QueryFirstOrDefault<int>(str, entry, trans);

                            #endregion
                        }


                    }
                    // There is a single commit for all rows. Any exception before this line leaves
                    // the whole file unapplied.
                    trans.Commit();
                    // success is set after the single commit. An exception on any row means
                    // nothing is returned and all rows are undone.
                    success = true;
                }
                #endregion


            }
            catch (Exception ex)
            {
                throw ex;
            }
            return success;
        }

        /// <summary>
        /// 修改空运价目表
        /// </summary>
        /// <param name="airPriceListModel"></param>
        /// <returns></returns>
        public static bool ModifyAirPriceList(AirPriceListModel airPriceListModel)
        {
            bool success = false;
            IDbTransaction trans = null;
            try
            {
                #region 空运价目表
                SearchFormateModel searchFormateModel = CommonFunctionHelper.GetSearchFormate(airPriceListModel);
                if (searchFormateModel == null) throw new Exception("修改内容不能为空！");
                if (airPriceListModel == null || airPriceListModel.EntityCollection == null || airPriceListModel.EntityCollection.Count == 0)
                {
                    throw new Exception("价目表明细不能为空！");
                }
                using (SqlConnection sqlConnection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (sqlConnection.State == ConnectionState.Closed) sqlConnection.Open();
                    trans = sqlConnection.BeginTransaction();

                    //修改空运价目表
                    string sql = string.Format(@"update T_SAL_AIRPRICELIST set {0}
                                                                where FID=@Id;", searchFormateModel.UpdateField, searchFormateModel.PKField);

                    // The number of rows changed by the header update decides the rest. 0 means no
                    // entries are touched and nothing is committed.
                    int result = sqlConnection.Execute(sql, airPriceListModel, trans);

                    success = result > 0;

                    if (success)
                    {
                        //处理要在数据库中删除的价目表明细
                        List<long?> ids = airPriceListModel.EntityCollection.Select(i => i.Id).Distinct().ToList();
                        for (int i = 0; i < ids.Count; i++)
                        {
                            if (ids[i] == null || ids[i] < 1)
                            {
                                ids.RemoveAt(i);
                            }
                        }
                        if (ids != null && ids.Count > 0)
                        {
                            // Entries of this list whose ids were not submitted are deleted. This
                            // runs only when at least one submitted entry has an id.
                            sql = string.Format(@"delete from T_SAL_AIRPRICELISTENTRY 
                                                                    where FAIRPRICELISTID=@AirPriceListId and  FID not in @Ids;");
                            // Dapper expands Ids into one parameter per id, so stored entries of
                            // this list whose FID is not listed are deleted.
                            sqlConnection.Execute(sql, new { Ids = ids, AirPriceListId = airPriceListModel.Id }, trans);
                        }
                        //先处理要修改的价目表明细
                        foreach (AirPriceListEntryModel item in airPriceListModel.EntityCollection)
                        {
                            if (item.Id > 0)
                            {
                                // For air entries, the header's ModifierId and CreaterId are
                                // converted to int before they are copied onto the entry.
                                item.ModifierId = Convert.ToInt32(airPriceListModel.ModifierId);
                                item.ModifyDate = airPriceListModel.ModifyDate;
                                searchFormateModel = CommonFunctionHelper.GetSearchFormate(item);
                                sql = string.Format(@"Update T_SAL_AIRPRICELISTENTRY set {0} where FID=@Id;", searchFormateModel.UpdateField, searchFormateModel.PKField);
                                sqlConnection.Execute(sql, item, trans);
                            }
                            else
                            {
                                //插入空运价目表明细
                                item.CreaterId = Convert.ToInt32(airPriceListModel.CreaterId);
                                // New entries take the header's Id as their list id.
                                item.AirPriceListId = airPriceListModel.Id;
                                searchFormateModel = CommonFunctionHelper.GetSearchFormate(item);

                                sql = string.Format(@"insert T_SAL_AIRPRICELISTENTRY {0}
                                                                values {1};", searchFormateModel.InsertField, searchFormateModel.InsertValue);

                                sqlConnection.Execute(sql, item, trans);
                            }
                        }
                        // All header and entry changes commit together here.
                        trans.Commit();
                    }

                }
                #endregion
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return success;
        }

        /// <summary>
        /// 查询空运价目表
        /// </summary>
        /// <param name="airPriceListModel"></param>
        /// <returns></returns>
        public static List<V_AirPriceListModel> QueryAirPriceList(V_AirPriceListModel airPriceListModel)
        {
            List<V_AirPriceListModel> models = new List<V_AirPriceListModel>();
            try
            {
                // The customer and salesperson ids are cleared so the condition builder does not
                // turn them into filters. This changes the caller's model.
                if (airPriceListModel.CustomerId > 0)
                {
                    //客户Id不作为查询条件
                    airPriceListModel.CustomerId = null;
                }
                if (airPriceListModel.SalerId > 0)
                {
                    //销售Id不作为查询条件
                    airPriceListModel.SalerId = null;
                }
                // The cleared model feeds both the condition builder and the parameter binding
                // below.
                SearchFormateModel searchFormateModel = CommonFunctionHelper.GetSearchFormate(airPriceListModel);

                string condition = " 1=1 ";

                #region 条件
                // When a primary key is set, Id is the only field filter, though keywords can
                // still be added.
                if (!string.IsNullOrWhiteSpace(searchFormateModel.PKField))
                {
                    condition += string.Format(" and Id=@Id");
                }
                else if (!string.IsNullOrWhiteSpace(searchFormateModel.QueryField)) condition += " and " + searchFormateModel.QueryField;

                if (!string.IsNullOrWhiteSpace(airPriceListModel.Keywords))
                {
                    // Keywords "abc" become "%abc%" on the caller's model before the keyword
                    // condition is appended.
                    airPriceListModel.Keywords = $"%{airPriceListModel.Keywords}%";
                    string keywordsCondition = CommonFunctionDALHelper.GetKeywordsSearchCondition(FormNumber.QueryPriceList, ref condition);
                }
                #endregion

                using (SqlConnection sqlConnection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {

                    string sql = string.Format(@"select Id,ShippingChannelId,shippingChannelName,ShippingMethodName
                                                                ,ChargingMode,FreeWeight,CalRadio,Name,Remarks,ForbidStatus,CreateDate,ModifyDate
                                                                ,CurrencyId,CurrencyName,Sysmbol
                                                                from V_SAL_AirPriceList 
                                                                where {0};", condition);

                    // The query reads the view V_SAL_AirPriceList, with the model bound as
                    // parameters and the results buffered.
                    models = sqlConnection.Query<V_AirPriceListModel>(sql, airPriceListModel, null, true).ToList();

                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
            return models;
        }

        /// <summary>
        /// 查询空运价目表明细
        /// </summary>
        /// <param name="Id"></param>
        /// <returns></returns>
        public static AirPriceListModel QueryAirPriceListDetail(string Id)
        {
            AirPriceListModel model = new AirPriceListModel();
            try
            {
                if (string.IsNullOrWhiteSpace(Id))
                {
                    throw new Exception("传入参数不对，请核查！");
                }
                using (SqlConnection sqlConnection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {

                    // The header is read from the base table. Dates are turned into text by
                    // CONVERT style 20, which gives "yyyy-mm-dd hh:mi:ss", and the scheme name is
                    // joined from support info.
                    string sql = string.Format(@"SELECT   t1.FID AS Id, t1.FNAME AS Name,
                                                t1.FSHIPPINGCHANNELID as ShippingChannelId, 
                                                t1.FCHARGINGMODE AS ChargingMode,
                                                t1.FFREEWEIGHT AS FreeWeight, t1.FCALRADIO AS CalRadio, t1.FREMARKS AS Remarks, 
                                                t1.FFORBIDSTATUS AS ForbidStatus, CONVERT(nvarchar, t1.FCREATEDATE, 20) AS CreateDate, CONVERT(nvarchar, 
                                                t1.FMODIFYDATE, 20) AS ModifyDate, t1.FSCHEMEID AS SchemeId, t6.FNAME AS SchemeName
				                                FROM  dbo.T_SAL_AIRPRICELIST AS t1 
				                                LEFT OUTER JOIN  dbo.T_BD_SUPPORTINFO AS t6 ON t1.FSCHEMEID = t6.FID
                                                                where  t1.FId=@Id;");

                    model = sqlConnection.QueryFirstOrDefault<AirPriceListModel>(sql, new { Id = Id });
                    //获取运价表明细 
                    sql = string.Format(@"select t1.FID as Id,t1.FAIRPRICELISTID as AirPriceListId,t1.FCOUNTRYID as CountryId,t2.FNAME as CountryName
                                                        ,t1.FFROMWEIGHT as FromWeight,t1.FENDWEIGHT as EndWeight ,t1.FPRICE as Price,t1.FTAXRATE as TaxRate,
														t1.FFEEMODELID as FeemodelId,t3.FNAME as FeeModelName,t1.FISFIRSTWEIGHT as IsFirstWeight,
                                                        (CASE WHEN t1.FISFIRSTWEIGHT=1 THEN '是' ELSE '否' END) as IsFirstWeightName
                                                         from T_SAL_AIRPRICELISTENTRY t1
                                                        inner join T_BD_SUPPORTINFO t2 on t1.FCOUNTRYID=t2.FID
                                                        inner join T_BD_SUPPORTINFO t3 on t1.FFEEMODELID=t3.FID
                                                        where t1.FAIRPRICELISTID=@Id ;");

                    // Both joins are inner joins, so an entry without a matching country or fee
                    // model row is left out. IsFirstWeightName is 是 for flag 1 and 否 for any other
                    // value, including null.
                    List<AirPriceListEntryModel> entrys = sqlConnection.Query<AirPriceListEntryModel>(sql, new { Id = Id }).ToList();
                    model.EntityCollection = new List<AirPriceListEntryModel>();
                    model.EntityCollection = entrys;

                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
            return model;
        }

        /// <summary>
        /// 删除空运价目表
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="v_AirPriceListModel"></param>
        /// <returns></returns>
        public static bool DelAirPriceList(UserSession userSession, V_AirPriceListModel v_AirPriceListModel)
        {
            bool success = false;
            IDbTransaction trans = null;
            try
            {
                // The same id rule applies as for sea deletion: a null model or an Id below 1 is
                // refused first.
                if (v_AirPriceListModel == null || v_AirPriceListModel.Id == null || v_AirPriceListModel.Id < 1)
                {
                    throw new Exception("传入的参数不对，价目表Id不允许为空！");
                }
                using (SqlConnection sqlConnection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (sqlConnection.State == ConnectionState.Closed) sqlConnection.Open();
                    trans = sqlConnection.BeginTransaction();

                    // This is the same two-statement delete as for sea lists, run against the air
                    // tables.
                    string sql = string.Format(@"delete T_SAL_AIRPRICELIST  where FID = @Id;delete T_SAL_AIRPRICELISTENTRY  where FAIRPRICELISTID = @Id;");
                    // Both deletes are bound to the one Id. The log that follows records the user,
                    // the time and the model as JSON.
                    int result = sqlConnection.Execute(sql, new { Id = v_AirPriceListModel.Id }, trans);

                    #region 操作日志
                    //操作日志记录 
                    CommonDALHelper.WriteOperateLog(new OperationLogModel()
                    {
                        UserId = userSession.UserId,
                        BillId = v_AirPriceListModel.Id,
                        TableName = DBTableName.AirPriceList,
                        OperateDate = DateTime.Now.ToString(),
                        OperateType = "删除空运价目表",
                        Contents = $"空运价目表{v_AirPriceListModel.Id}已删除",
                        JsonData = JsonConvert.SerializeObject(v_AirPriceListModel)
                    }, sqlConnection, null);

                    #endregion

                    trans.Commit();
                    // true is returned only after the commit.
                    success = true;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return success;
        }

        /// <summary>
        /// 禁用空运价目表
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="forbiddenModel"></param>
        /// <returns></returns>
        public static bool ForbiddenAirPriceList(UserSession userSession, ForbiddenModel forbiddenModel)
        {
            bool success = false;
            try
            {
                // This method forwards to CommonFunctionDALHelper.Forbidden with the air price
                // list table name.
                success = CommonFunctionDALHelper.Forbidden(userSession, DBTableName.AirPriceList, forbiddenModel);

            }
            catch (Exception ex)
            {
                throw ex;
            }
            return success;
        }

        /// <summary>
        /// 新增海运成本价目表
        /// </summary>
        /// <param name="marineShippingPriceListModel"></param>
        /// <returns></returns>
        public static bool AddMarineShippingPriceList(MarineCostPriceListModel marineShippingPriceListModel)
        {
            bool success = false;
            IDbTransaction trans = null;
            try
            {
                SearchFormateModel searchFormateModel = CommonFunctionHelper.GetSearchFormate(marineShippingPriceListModel);
                if (searchFormateModel == null) throw new Exception("插入内容不能为空！");
                // The repeat check runs in CommonFunctionDALHelper with the model's Id and channel
                // id. It happens before, and outside, the transaction opened below.
                if (CommonFunctionDALHelper.JudgeMarineShippingPriceListRepeat(marineShippingPriceListModel.Id, marineShippingPriceListModel.ChannelId))
                {
                    throw new Exception($"该渠道成本价目表已经添加，不允许重复添加！");
                }
                if (marineShippingPriceListModel == null || marineShippingPriceListModel.EntityCollection == null || marineShippingPriceListModel.EntityCollection.Count == 0)
                {
                    throw new Exception("价目表明细不能为空！");
                }
                using (SqlConnection sqlConnection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (sqlConnection.State == ConnectionState.Closed) sqlConnection.Open();
                    trans = sqlConnection.BeginTransaction();

                    //插入海运成本价目表
                    string sql = string.Format(@"insert T_BD_MARINECOSTPRICELIST {0}
                                                                values {1};SELECT SCOPE_IDENTITY();", searchFormateModel.InsertField, searchFormateModel.InsertValue);

                    // Here the header insert returns its identity, which is used to link the cost
                    // entries.
                    int result = sqlConnection.QueryFirstOrDefault<int>(sql, marineShippingPriceListModel, trans);



                    // success is true once the header identity is positive. It is returned as the
                    // result after the entries commit.
                    success = result > 0;

                    if (success)
                    {
                        #region "操作日志"
                        // The log entry is written inside the same transaction, so it is kept only
                        // if the entries are committed too.
                        CommonDALHelper.WriteOperateLog(new OperationLogModel()
                        {
                            UserId = marineShippingPriceListModel.CreaterId,
                            BillId = marineShippingPriceListModel.Id,
                            TableName = DBTableName.WAYBILL,
                            OperateDate = DateTime.Now.ToString(),
                            OperateType = "新增海运成本价目表",
                            Contents = $"新增海运成本价目表{marineShippingPriceListModel.ChannelName}",
                            JsonData = JsonConvert.SerializeObject(marineShippingPriceListModel)
                        }, sqlConnection, trans);
                        #endregion

                        //插入海运成本价目表明细
                        foreach (MarineCostPriceListEntryModel item in marineShippingPriceListModel.EntityCollection)
                        {
                            // Each cost entry is linked to the new cost header through
                            // MarinePriceListId and takes the header's creator.
                            item.MarinePriceListId = result;
                            item.CreaterId = marineShippingPriceListModel.CreaterId;
                            searchFormateModel = CommonFunctionHelper.GetSearchFormate(item);

                            sql = string.Format(@"insert T_BD_MARINECOSTPRICELISTENTRY {0}
                                                                values {1};", searchFormateModel.InsertField, searchFormateModel.InsertValue);

                            sqlConnection.Execute(sql, item, trans);
                        }
                        // The header, the log row and all entries become visible together at this
                        // commit.
                        trans.Commit();
                    }

                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
            return success;

        }

        /// <summary>
        /// 修改海运成本价目表
        /// </summary>
        /// <param name="marineShippingPriceListModel"></param>
        /// <returns></returns>
        public static bool ModifyMarineShippingPriceList(MarineCostPriceListModel marineShippingPriceListModel)
        {
            bool success = false;
            IDbTransaction trans = null;
            try
            {
                SearchFormateModel searchFormateModel = CommonFunctionHelper.GetSearchFormate(marineShippingPriceListModel);
                if (searchFormateModel == null) throw new Exception("修改内容不能为空！");
                // The same repeat check as on add is made here, with the list's own Id passed in.
                if (CommonFunctionDALHelper.JudgeMarineShippingPriceListRepeat(marineShippingPriceListModel.Id, marineShippingPriceListModel.ChannelId))
                {
                    throw new Exception($"该渠道成本价目表已经添加，不允许重复添加！");
                }
                if (marineShippingPriceListModel == null || marineShippingPriceListModel.EntityCollection == null || marineShippingPriceListModel.EntityCollection.Count == 0)
                {
                    throw new Exception("价目表明细不能为空！");
                }
                using (SqlConnection sqlConnection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (sqlConnection.State == ConnectionState.Closed) sqlConnection.Open();
                    trans = sqlConnection.BeginTransaction();

                    //修改海运成本价目表
                    string sql = string.Format(@"update T_BD_MARINECOSTPRICELIST set {0}
                                                                where FID=@Id;", searchFormateModel.UpdateField, searchFormateModel.PKField);

                    // The WHERE clause binds @Id from the model. When 0 rows change, the log, the
                    // entries and the commit are all skipped.
                    int result = sqlConnection.Execute(sql, marineShippingPriceListModel, trans);

                    success = result > 0;

                    if (success)
                    {
                        #region "操作日志"
                        // The log row uses the modifier as its user and is written in the same
                        // transaction as the changes.
                        CommonDALHelper.WriteOperateLog(new OperationLogModel()
                        {
                            UserId = marineShippingPriceListModel.ModifierId,
                            BillId = marineShippingPriceListModel.Id,
                            TableName = DBTableName.WAYBILL,
                            OperateDate = DateTime.Now.ToString(),
                            OperateType = "修改海运成本价目表",
                            Contents = $"修改海运成本价目表{marineShippingPriceListModel.ChannelName}",
                            JsonData = JsonConvert.SerializeObject(marineShippingPriceListModel)
                        }, sqlConnection, trans);
                        #endregion

                        //处理要在数据库中删除的海运成本价目表明细
                        List<long?> ids = marineShippingPriceListModel.EntityCollection.Where(i => i.Id > 0).Select(i => i.Id).Distinct().ToList();

                        // The ids were filtered with Id > 0 before Distinct, so only stored entry
                        // ids reach the delete. When no stored ids are submitted, no entry is
                        // removed.
                        if (ids != null && ids.Count > 0)
                        {
                            // Stored entries not in the submitted list are deleted before the
                            // updates and inserts run, so new entries survive.
                            sql = string.Format(@"delete from  T_BD_MARINECOSTPRICELISTENTRY 
                                                                where FMARINEPRICELISTID=@MarinePriceListId and  FID not in @Ids;");
                            sqlConnection.Execute(sql, new { Ids = ids, MarinePriceListId = marineShippingPriceListModel.Id }, trans);
                        }
                        //先处理要修改的价目表明细
                        foreach (MarineCostPriceListEntryModel item in marineShippingPriceListModel.EntityCollection)
                        {
                            // Stored entries are updated by FID, and new ones are inserted under
                            // this header.
                            if (item.Id > 0)
                            {
                                item.ModifierId = marineShippingPriceListModel.ModifierId;
                                item.ModifyDate = marineShippingPriceListModel.ModifyDate;
                                searchFormateModel = CommonFunctionHelper.GetSearchFormate(item);
                                sql = string.Format(@"Update T_BD_MARINECOSTPRICELISTENTRY set {0} where FID=@Id;", searchFormateModel.UpdateField, searchFormateModel.PKField);
                                sqlConnection.Execute(sql, item, trans);
                            }
                            else
                            {
                                //插入海运成本价目表明细
                                item.CreaterId = marineShippingPriceListModel.CreaterId;
                                item.MarinePriceListId = marineShippingPriceListModel.Id;
                                searchFormateModel = CommonFunctionHelper.GetSearchFormate(item);

                                sql = string.Format(@"insert T_BD_MARINECOSTPRICELISTENTRY {0}
                                                                values {1};", searchFormateModel.InsertField, searchFormateModel.InsertValue);

                                sqlConnection.Execute(sql, item, trans);
                            }
                        }
                        // The header update, the log, the delete and all entry changes commit
                        // together.
                        trans.Commit();
                    }

                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
            return success;

        }

        /// <summary>
        /// 查询海运成本价目表
        /// </summary>
        /// <param name="marineShippingPriceListModel"></param>
        /// <param name="userSession"></param>
        /// <returns></returns>
        public static List<V_MarineCostPriceListModel> QueryMarineShippingPriceList(V_MarineCostPriceListModel marineShippingPriceListModel, UserSession userSession)
        {
            List<V_MarineCostPriceListModel> models = new List<V_MarineCostPriceListModel>();
            try
            {
                SearchFormateModel searchFormateModel = CommonFunctionHelper.GetSearchFormate(marineShippingPriceListModel);

                string condition = " 1=1 ";

                #region 条件
                // A set primary key limits the filter to Id; otherwise the field conditions from
                // QueryField are used.
                if (!string.IsNullOrWhiteSpace(searchFormateModel.PKField))
                {
                    condition += string.Format(" and Id=@Id");
                }
                else if (!string.IsNullOrWhiteSpace(searchFormateModel.QueryField)) condition += " and " + searchFormateModel.QueryField;
                if (userSession != null && !string.IsNullOrWhiteSpace(userSession.AllCompany))
                {
                    // AllCompany is written straight into the SQL text as an IN list, so it must
                    // be a comma-separated list of ids.
                    condition += $" and CompanyId in ({userSession.AllCompany}) ";
                }

                #endregion

                using (SqlConnection sqlConnection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {

                    // The results come from the view V_BD_MarineCostPriceList. That view must
                    // expose CompanyId for the company filter above to run.
                    string sql = string.Format(@"select Id,ChannelId,ChannelNumber,ChannelName,Remarks
                                                                ,ForbidStatus,CreateDate,SupplierName,SupplierNumber,ModifyDate
                                                                from V_BD_MarineCostPriceList
                                                                where  {0};", condition);

                    // Without a session, or with a blank AllCompany, no company filter is added.
                    models = sqlConnection.Query<V_MarineCostPriceListModel>(sql, marineShippingPriceListModel, null, true).ToList();

                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
            return models;
        }

        /// <summary>
        /// 禁用海运成本价目表
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="forbiddenModel"></param>
        /// <returns></returns>
        public static bool ForbiddenMarineShippingPriceList(UserSession userSession, ForbiddenModel forbiddenModel)
        {
            bool success = false;
            try
            {
                // This method forwards to CommonFunctionDALHelper.Forbidden with the sea cost
                // price list table name.
                success = CommonFunctionDALHelper.Forbidden(userSession, DBTableName.MarineShippingPriceList, forbiddenModel);

            }
            catch (Exception ex)
            {
                throw ex;
            }
            return success;
        }


        /// <summary>
        /// 查询海运成本价目表明细
        /// </summary>
        /// <param name="Id"></param>
        /// <returns></returns>
        public static MarineCostPriceListModel QueryMarineShippingPriceListDetail(string Id)
        {
            MarineCostPriceListModel model = new MarineCostPriceListModel();
            try
            {
                if (string.IsNullOrWhiteSpace(Id))
                {
                    throw new Exception("传入参数不对，请核查！");
                }
                using (SqlConnection sqlConnection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {

                    string sql = string.Format(@"select Id,ChannelId,ChannelNumber,ChannelName,Remarks
                                                                ,ForbidStatus,CreateDate,SupplierName,SupplierNumber,ModifyDate
                                                                from V_BD_MarineCostPriceList
                                                                where  Id=@Id;");

                    // The header comes from the same view as the list query, bound by the string
                    // Id.
                    model = sqlConnection.QueryFirstOrDefault<MarineCostPriceListModel>(sql, new { Id = Id });
                    //价目表明细 
                    sql = string.Format(@"select t1.FID as Id,t1.FMARINEPRICELISTID as MarinePriceListId
                                                        ,t1.FFROMVOLUME as FromVolume,t1.FVOLUMEWEIGHT as VolumeWeight
                                                        ,t1.FPRICE as Price,t1.FENDVOLUME as EndVolume ,t1.FStartVOLUME as StartVolume 
                                                        from T_BD_MARINECOSTPRICELISTENTRY t1
                                                        where t1.FMARINEPRICELISTID=@Id;");

                    // Cost entries come from a single table with no joins, so no country or fee
                    // model names are returned with them.
                    List<MarineCostPriceListEntryModel> entrys = sqlConnection.Query<MarineCostPriceListEntryModel>(sql, new { Id = Id }).ToList();
                    model.EntityCollection = new List<MarineCostPriceListEntryModel>();
                    model.EntityCollection = entrys;

                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
            return model;
        }


        /// <summary>
        /// 新增空运成本价目表
        /// </summary>
        /// <param name="airShippingPriceListModel"></param>
        /// <returns></returns>
        public static bool AddAirShippingPriceList(AirCostPriceListModel airShippingPriceListModel)
        {
            bool success = false;
            IDbTransaction trans = null;
            try
            {
                SearchFormateModel searchFormateModel = CommonFunctionHelper.GetSearchFormate(airShippingPriceListModel);
                if (searchFormateModel == null) throw new Exception("插入内容不能为空！");
                // As with sea cost lists, the repeat check runs through CommonFunctionDALHelper
                // before any connection opens.
                if (CommonFunctionDALHelper.JudgeAirShippingPriceListRepeat(airShippingPriceListModel.Id, airShippingPriceListModel.ChannelId))
                {
                    throw new Exception($"该渠道成本价目表已经添加，不允许重复添加！");
                }

                if (airShippingPriceListModel == null || airShippingPriceListModel.EntityCollection == null || airShippingPriceListModel.EntityCollection.Count == 0)
                {
                    throw new Exception("价目表明细不能为空！");
                }
                using (SqlConnection sqlConnection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (sqlConnection.State == ConnectionState.Closed) sqlConnection.Open();
                    trans = sqlConnection.BeginTransaction();


                    //插入空运成本价目表
                    string sql = string.Format(@"insert T_BD_AIRCOSTPRICELIST {0}
                                                                values {1};SELECT SCOPE_IDENTITY();", searchFormateModel.InsertField, searchFormateModel.InsertValue);

                    // The identity returned here links each entry to the header through
                    // AirPriceListId.
                    int result = sqlConnection.QueryFirstOrDefault<int>(sql, airShippingPriceListModel, trans);

                    success = result > 0;

                    if (success)
                    {
                        #region "操作日志"
                        // The log row is written with trans, so it is committed or discarded
                        // together with the header and the entries.
                        CommonDALHelper.WriteOperateLog(new OperationLogModel()
                        {
                            UserId = airShippingPriceListModel.CreaterId,
                            BillId = airShippingPriceListModel.Id,
                            TableName = DBTableName.WAYBILL,
                            OperateDate = DateTime.Now.ToString(),
                            OperateType = "新增空运成本价目表",
                            Contents = $"新增空运成本价目表{airShippingPriceListModel.ChannelName}",
                            JsonData = JsonConvert.SerializeObject(airShippingPriceListModel)
                        }, sqlConnection, trans);
                        #endregion

                        //插入空运成本价目表明细
                        foreach (AirCostPriceListEntryModel item in airShippingPriceListModel.EntityCollection)
                        {
                            item.AirPriceListId = result;
                            item.CreaterId = Convert.ToInt32(airShippingPriceListModel.CreaterId);
                            searchFormateModel = CommonFunctionHelper.GetSearchFormate(item);

                            // Air cost entries are stored in T_BD_AIRCOSTPRICELISTENTITY, the same
                            // table the modify and detail methods use.
                            sql = string.Format(@"insert T_BD_AIRCOSTPRICELISTENTITY {0}
                                                                values {1};", searchFormateModel.InsertField, searchFormateModel.InsertValue);

                            sqlConnection.Execute(sql, item, trans);
                        }
                        // The commit follows all entry inserts, so an error in any of them leaves
                        // the header uncommitted too.
                        trans.Commit();
                    }

                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
            return success;

        }

        /// <summary>
        /// 修改空运成本价目表
        /// </summary>
        /// <param name="airShippingPriceListModel"></param>
        /// <returns></returns>
        public static bool ModifyAirShippingPriceList(AirCostPriceListModel airShippingPriceListModel)
        {
            bool success = false;
            IDbTransaction trans = null;
            try
            {
                SearchFormateModel searchFormateModel = CommonFunctionHelper.GetSearchFormate(airShippingPriceListModel);
                if (searchFormateModel == null) throw new Exception("修改内容不能为空！");
                // The same repeat check as on add runs again, with the list's own Id and channel
                // id.
                if (CommonFunctionDALHelper.JudgeAirShippingPriceListRepeat(airShippingPriceListModel.Id, airShippingPriceListModel.ChannelId))
                {
                    throw new Exception($"该渠道成本价目表已经添加，不允许重复添加！");
                }
                if (airShippingPriceListModel == null || airShippingPriceListModel.EntityCollection == null || airShippingPriceListModel.EntityCollection.Count == 0)
                {
                    throw new Exception("价目表明细不能为空！");
                }
                using (SqlConnection sqlConnection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (sqlConnection.State == ConnectionState.Closed) sqlConnection.Open();
                    trans = sqlConnection.BeginTransaction();


                    //修改空运成本价目表
                    string sql = string.Format(@"update T_BD_AIRCOSTPRICELIST set {0}
                                                                where FID=@Id;", searchFormateModel.UpdateField, searchFormateModel.PKField);

                    // The header update binds @Id from the model, and 0 rows changed skips
                    // everything after it.
                    int result = sqlConnection.Execute(sql, airShippingPriceListModel, trans);

                    success = result > 0;

                    if (success)
                    {

                        #region "操作日志"
                        // The log uses the modifier as its user and joins the transaction.
                        CommonDALHelper.WriteOperateLog(new OperationLogModel()
                        {
                            UserId = airShippingPriceListModel.ModifierId,
                            BillId = airShippingPriceListModel.Id,
                            TableName = DBTableName.WAYBILL,
                            OperateDate = DateTime.Now.ToString(),
                            OperateType = "修改空运成本价目表",
                            Contents = $"修改空运成本价目表{airShippingPriceListModel.ChannelName}",
                            JsonData = JsonConvert.SerializeObject(airShippingPriceListModel)
                        }, sqlConnection, trans);
                        #endregion

                        //处理要在数据库中删除的空运成本价目表明细
                        List<long?> ids = new List<long?>();
                        // Only entries that already have an id are collected, so the delete below
                        // keeps exactly the submitted stored entries.
                        foreach (AirCostPriceListEntryModel item in airShippingPriceListModel.EntityCollection)
                        {
                            if (item.Id > 0)
                            {
                                ids.Add(item.Id);
                            }
                        }

                        // As in the other modify methods, no delete happens when every submitted
                        // entry is new.
                        if (ids != null && ids.Count > 0)
                        {
                            // Dapper expands Ids into one parameter per id, so every stored entry
                            // of this list whose FID was not submitted is deleted.
                            sql = string.Format(@"delete from T_BD_AIRCOSTPRICELISTENTITY where FAIRPRICELISTID=@AirPriceListId and  FID not in @Ids;");
                            sqlConnection.Execute(sql, new { Ids = ids, AirPriceListId = airShippingPriceListModel.Id }, trans);
                        }
                        //先处理要修改的价目表明细
                        foreach (AirCostPriceListEntryModel item in airShippingPriceListModel.EntityCollection)
                        {
                            if (item.Id > 0)
                            {
                                // For stored entries, the modifier id is converted to int and the
                                // header's modify date is copied before the update text is built.
                                item.ModifierId = Convert.ToInt32(airShippingPriceListModel.ModifierId);
                                item.ModifyDate = airShippingPriceListModel.ModifyDate;
                                searchFormateModel = CommonFunctionHelper.GetSearchFormate(item);
                                sql = string.Format(@"Update T_BD_AIRCOSTPRICELISTENTITY set {0} where FID=@Id;", searchFormateModel.UpdateField, searchFormateModel.PKField);
                                sqlConnection.Execute(sql, item, trans);
                            }
                            else
                            {
                                //插入空运成本价目表明细
                                item.CreaterId = Convert.ToInt32(airShippingPriceListModel.CreaterId);
                                // New entries take the header's Id as AirPriceListId, and the
                                // header's creator converted to int.
                                item.AirPriceListId = airShippingPriceListModel.Id;
                                searchFormateModel = CommonFunctionHelper.GetSearchFormate(item);

                                sql = string.Format(@"insert T_BD_AIRCOSTPRICELISTENTITY {0}
                                                                values {1};", searchFormateModel.InsertField, searchFormateModel.InsertValue);

                                sqlConnection.Execute(sql, item, trans);
                            }
                        }
                        // All header and entry changes, together with the log, commit here.
                        trans.Commit();
                    }

                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
            return success;

        }

        /// <summary>
        /// 查询空运成本价目表
        /// </summary>
        /// <param name="v_AirShippingPriceList"></param>
        /// <param name="userSession"></param>
        /// <returns></returns>
        public static List<V_AirCostPriceListModel> QueryAirShippingPriceList(V_AirCostPriceListModel v_AirShippingPriceList, UserSession userSession)
        {
            List<V_AirCostPriceListModel> models = new List<V_AirCostPriceListModel>();
            try
            {
                SearchFormateModel searchFormateModel = CommonFunctionHelper.GetSearchFormate(v_AirShippingPriceList);

                string condition = " 1=1 ";

                #region 条件
                if (!string.IsNullOrWhiteSpace(searchFormateModel.PKField))
                {
                    condition += string.Format(" and Id=@Id");
                }
                else if (!string.IsNullOrWhiteSpace(searchFormateModel.QueryField)) condition += " and " + searchFormateModel.QueryField;

                if (userSession != null && !string.IsNullOrWhiteSpace(userSession.AllCompany))
                {
                    // The company list is added as SQL text, so AllCompany must be a
                    // comma-separated list of ids.
                    condition += $" and CompanyId in ({userSession.AllCompany}) ";
                }

                #endregion

                using (SqlConnection sqlConnection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {

                    string sql = string.Format(@"select Id,ChannelId,ChannelNumber,ChannelName,Remarks
                                                                ,ChargingMode,CalRadio,FreeWeight
                                                                ,ForbidStatus,CreateDate,SupplierName,SupplierNumber,ModifyDate
                                                                from V_BD_AirCostPriceList
                                                                where  {0};", condition);

                    // The results come from the view V_BD_AirCostPriceList, with the model bound
                    // as parameters.
                    models = sqlConnection.Query<V_AirCostPriceListModel>(sql, v_AirShippingPriceList, null, true).ToList();

                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
            return models;
        }

        /// <summary>
        /// 查询空运成本价目表明细
        /// </summary>
        /// <param name="Id"></param>
        /// <returns></returns>
        public static AirCostPriceListModel QueryAirShippingPriceListDetail(string Id)
        {
            AirCostPriceListModel model = new AirCostPriceListModel();
            try
            {
                if (string.IsNullOrWhiteSpace(Id))
                {
                    throw new Exception("传入参数不对，请核查！");
                }
                using (SqlConnection sqlConnection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {

                    string sql = string.Format(@"select Id,ChannelId,ChannelNumber,ChannelName,Remarks
                                                                ,ChargingMode,CalRadio,FreeWeight
                                                                ,ForbidStatus,CreateDate,SupplierName,SupplierNumber,ModifyDate
                                                                from V_BD_AirCostPriceList
                                                                where  Id=@Id;");

                    // The header comes from V_BD_AirCostPriceList, including the charging mode,
                    // the CalRadio ratio and the free weight.
                    model = sqlConnection.QueryFirstOrDefault<AirCostPriceListModel>(sql, new { Id = Id });
                    //价目表明细 
                    sql = string.Format(@"select t1.FID as Id,t1.FAIRPRICELISTID as AirPriceListId
                                                        ,t1.FFROMWEIGHT as FromWeight,t1.FENDWEIGHT as EndWeight
                                                        ,t1.FPRICE as Price,t1.FFEEMODELID as FeemodelId,t1.FUNITWEIGHT as UnitWeight,t4.FNAME as FeeModelName,
                                                        t1.FISFIRSTWEIGHT as IsFirstWeight,case when isnull(t1.FISFIRSTWEIGHT,0)=1 then  '是' else '否' end as IsFirstWeightName 
                                                        from T_BD_AIRCOSTPRICELISTENTITY t1
                                                        inner join T_BD_SUPPORTINFO t4 on t1.FFEEMODELID=t4.FID
                                                        where t1.FAIRPRICELISTID=@Id ");

                    // The fee model join is an inner join, so entries without a fee model support
                    // row are not returned. isnull makes a null flag read as 否.
                    List<AirCostPriceListEntryModel> entrys = sqlConnection.Query<AirCostPriceListEntryModel>(sql, new { Id = Id }).ToList();
                    model.EntityCollection = new List<AirCostPriceListEntryModel>();
                    model.EntityCollection = entrys;

                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
            return model;
        }


        /// <summary>
        /// 禁用空运成本价目表
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="forbiddenModel"></param>
        /// <returns></returns>
        public static bool ForbiddenAirShippingPriceList(UserSession userSession, ForbiddenModel forbiddenModel)
        {
            bool success = false;
            try
            {
                // This method forwards to CommonFunctionDALHelper.Forbidden with the air cost
                // price list table name.
                success = CommonFunctionDALHelper.Forbidden(userSession, DBTableName.AirShippingPriceList, forbiddenModel);

            }
            catch (Exception ex)
            {
                throw ex;
            }
            return success;
        }
        /// <summary>
        /// 查询报价方案价目表
        /// </summary>
        /// <param name="airPriceListModel"></param>
        /// <returns></returns>
        public static List<V_AirPriceListModel> QuerySchemePriceList(V_AirPriceListModel airPriceListModel)
        {
            List<V_AirPriceListModel> models = new List<V_AirPriceListModel>();
            try
            {
                long? schemeId = 0;
                // The scheme id is taken out of the model so the condition builder does not add
                // it. It is then added below as a number, from the long value. The caller's model
                // loses its SchemeId.
                if (airPriceListModel.SchemeId > 0)
                {
                    //报价方案Id单独作为查询条件
                    schemeId = airPriceListModel.SchemeId;
                    airPriceListModel.SchemeId = null;
                }
               
                // With SchemeId cleared, GetSearchFormate builds conditions only from the
                // remaining filled properties.
                SearchFormateModel searchFormateModel = CommonFunctionHelper.GetSearchFormate(airPriceListModel);

                string condition = " 1=1 ";

                #region 条件
                if (!string.IsNullOrWhiteSpace(searchFormateModel.PKField))
                {
                    condition += string.Format(" and Id=@Id");
                }
                else if (!string.IsNullOrWhiteSpace(searchFormateModel.QueryField)) condition += " and " + searchFormateModel.QueryField;

                if (schemeId > 0)
                {
                    // schemeId is a long?, so the text added contains digits only. For example,
                    // scheme 1024 adds " and FSchemeId=1024".
                    condition += $" and FSchemeId={schemeId}";
                }

                if (!string.IsNullOrWhiteSpace(airPriceListModel.Keywords))
                {
                    // As in the other queries, the keywords become a "%...%" pattern on the
                    // caller's model.
                    airPriceListModel.Keywords = $"%{airPriceListModel.Keywords}%";
                    string keywordsCondition = CommonFunctionDALHelper.GetKeywordsSearchCondition(FormNumber.QueryPriceList, ref condition);
                }
                #endregion

                using (SqlConnection sqlConnection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {

                    // Unlike QueryAirPriceList, this query reads the base tables directly. Left
                    // joins keep lists whose channel or shipping method row is missing, and
                    // ShippingMethodName comes from the channel's method.
                    string sql = $@"select  t1.FId as Id,FSchemeId as SchemeId,t2.FChargingMode as ChargingMode,t2.FFreeWeight as FreeWeight, t2.FCalRadio as CalRadio,
                                                t1.FName as Name,t1.FRemarks as Remarks,t1.FForbidStatus as ForbidStatus,t1.FCreateDate as CreateDate,t1.FModifyDate as ModifyDate,
										t1.FSHIPPINGMETHODID ,t3.FNAME as ShippingMethodName,t2.FID as ShippingChannelId,  t2.FNAME as ShippingChannelName
                                                from T_SAL_AIRPRICELIST t1
										Left join T_BD_SHIPPINGCHANNEL t2 on t1.FSHIPPINGCHANNELID = t2.FID
										Left join T_BD_SUPPORTINFO t3 ON t2.FSHIPPINGMETHODID = t3.FID 
                                                where {condition};";

                    // Parameters from the model fill both the field conditions and the keyword
                    // condition.
                    models = sqlConnection.Query<V_AirPriceListModel>(sql, airPriceListModel, null, true).ToList();

                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
            return models;
        }

        #region 报价方案复制
        /// <summary>
        /// 报价方案复制
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="SchemeId"></param> 
        /// <returns></returns>
        public static bool CopyQuotationScheme(UserSession userSession,long? SchemeId)
        {
            bool success = false;
            IDbTransaction trans = null;
            try
            {
                // A null or non-positive scheme id is refused before the cache or the database is
                // touched.
                if (SchemeId == null || SchemeId <= 0)
                {
                    throw new Exception("请选择需要复制的报价方案！");
                }

                #region 报价方案数据，复制时运用
                // The company list comes from the cache, not from the database inside the
                // transaction.
                SupportInfoModel supportInfo = CommonCache.GetSupportInfoById(Convert.ToInt64(SchemeId));
                #endregion

                #region 复制
                // The reads, the new scheme row, its company links and every copied list all share
                // this one transaction.
                using (SqlConnection sqlConnection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (sqlConnection.State == ConnectionState.Closed) sqlConnection.Open();
                    trans = sqlConnection.BeginTransaction();
                    #region 空运价目表相关数据查询
                    string sql = "";
                    // Only ids are read here. The copy statements later take every other column
                    // straight from the source rows with INSERT ... SELECT.
                    sql = string.Format(@"select FId as Id from T_SAL_AIRPRICELIST where FSCHEMEID=@SchemeId");
                    // The source list ids are read before the new scheme exists, so only the lists
                    // of the source scheme are copied.
                    List<AirPriceListModel> airPriceList = sqlConnection.Query<AirPriceListModel>(sql, new { SchemeId = SchemeId }, trans, true).ToList();

                    #endregion

                    #region 海运价目表相关的数据查询
                    sql = string.Format(@"select FId as Id from T_SAL_MarinePRICELIST where FSCHEMEID=@SchemeId");
                    List<MarinePriceListModel> marinePriceList = sqlConnection.Query<MarinePriceListModel>(sql, new { SchemeId = SchemeId }, trans, true).ToList();
                    #endregion

                    #region "保存报价方案主表"
                    // The number and name of the copy get '复制' appended. The creator and create
                    // date are set anew, and all other columns are copied as they are.
                    sql = string.Format(@"insert T_BD_SUPPORTINFO (FNUMBER,FNAME,FSUPPORTINFOTYPEID,FSEQ,FREMARKS,FFORBIDDERID,FFORBIDSTATUS,FFORBIDDATE,FCREATERID,FCREATEDATE,FENAME,FCOMPANYID,FISDEFAULT)
                                             select FNUMBER+'复制',FNAME+'复制',FSUPPORTINFOTYPEID,FSEQ,FREMARKS,FFORBIDDERID,FFORBIDSTATUS,FFORBIDDATE,@CreaterId,getdate(),FENAME,FCOMPANYID,FISDEFAULT from  T_BD_SUPPORTINFO   where FId=@Id ;SELECT SCOPE_IDENTITY();");

                    // SCOPE_IDENTITY returns the id of the new scheme row. That id becomes the
                    // SchemeId of each copied list and the suffix of their names.
                    long id = sqlConnection.QueryFirstOrDefault<long>(sql, new { CreaterId = userSession.UserId,Id= SchemeId }, trans);
                    bool success2 = id > 0;
                    if (success2)
                    {
                        // When the cached scheme has no company ids, no link rows are written, and
                        // the lists are still copied.
                        if (!string.IsNullOrEmpty(supportInfo.CompanyId) && supportInfo.CompanyId.Length > 0)
                        {
                            // CompanyId is a comma-separated list. Passing a list of parameter
                            // objects makes Dapper run the insert once per company. For example,
                            // "3,7" gives two link rows to the new scheme.
                            string[] arr = supportInfo.CompanyId.Split(',');
                            sql = @"insert T_BD_COMPANY_SCHEMA(FCOMPANYID,FSCHEMAID) 
                                            values (@CompanyId,@SchemaId); ";

                            int result = sqlConnection.Execute(sql, arr.Select(companyId => new { CompanyId = companyId, SchemaId = id }).ToList(), trans);
                        }
                        #endregion

                        #region "保存空运价目表"
                        if (airPriceList!=null&&airPriceList.Count > 0)
                        {
                            // Each air list is copied with its own header insert, followed by one
                            // INSERT ... SELECT for all of its entries.
                            for (int i = 0; i < airPriceList.Count; i++)
                            {
                                // Each copied list takes the new scheme id, and its name gets '复制'
                                // plus that id. For example, list "A" copied into scheme 1024 is
                                // named "A复制1024".
                                sql = $@"insert T_SAL_AIRPRICELIST (FCUSTOMERID,FSHIPPINGCHANNELID,FCHARGINGMODE,FFREEWEIGHT,FCALRADIO,FREMARKS,FFORBIDDERID,FFORBIDSTATUS,FFORBIDDATE,FCREATERID,FCREATEDATE,FNAME,FSCHEMEID)
                                                    select FCUSTOMERID,FSHIPPINGCHANNELID,FCHARGINGMODE,FFREEWEIGHT,FCALRADIO,FREMARKS,FFORBIDDERID,FFORBIDSTATUS,FFORBIDDATE,@CreaterId,getdate(),FNAME+'复制'+@Name ,@SchemeId from T_SAL_AIRPRICELIST where Fid=@Id;SELECT SCOPE_IDENTITY();";

                                 long airPriceListId = sqlConnection.QueryFirstOrDefault<long>(sql, new { CreaterId = userSession.UserId, Id = airPriceList[i].Id, SchemeId = id,Name=id.ToString() }, trans);

                                #region 空运价目表明细
                                // Entries are copied row for row from the source list, with the
                                // new list id, creator and create date.
                                sql = $@"insert T_SAL_AIRPRICELISTENTRY (FAIRPRICELISTID,FFROMWEIGHT,FENDWEIGHT,FPRICE,FTAXRATE,FFORBIDDERID,
                                                        FFORBIDSTATUS,FFORBIDDATE,FCREATERID,FCREATEDATE,FFEEMODELID,FUNITWEIGHT,FISFIRSTWEIGHT,FNAME,FCOUNTRYID)
                                                        select @AirPricelistId,FFROMWEIGHT,FENDWEIGHT,FPRICE,FTAXRATE,FFORBIDDERID,FFORBIDSTATUS,FFORBIDDATE,@CreaterId,
                                    getdate(),FFEEMODELID,FUNITWEIGHT,FISFIRSTWEIGHT,FNAME+'复制',FCOUNTRYID from T_SAL_AIRPRICELISTENTRY where FAIRPRICELISTID=@Id;";
                                // Entries are copied with one statement per list, and FNAME gets
                                // 复制 appended. Under SQL Server's default null handling, a null
                                // FNAME stays null.
                                sqlConnection.Execute(sql, new { CreaterId = userSession.UserId, Id = airPriceList[i].Id, AirPricelistId = airPriceListId }, trans);
                                #endregion
                            }
                        }
                        #endregion

                        #region "保存海运价目表"
                        if (marinePriceList!=null&&marinePriceList.Count > 0)
                        {
                            for (int j = 0; j < marinePriceList.Count; j++)
                            {
                                // Sea lists follow the same pattern as air lists: first the header
                                // row, with the new scheme id and the name suffix, then all of its
                                // entries in one statement.
                                sql = $@"insert T_SAL_MarinePRICELIST (FCUSTOMERID,FSHIPPINGMETHODID,FREMARKS,FFORBIDDERID,FFORBIDSTATUS,FFORBIDDATE,FCREATERID,FCREATEDATE,FSHIPPINGCHANNELID,FNAME,FSCHEMEID)
                                                        select FCUSTOMERID,FSHIPPINGMETHODID,FREMARKS,FFORBIDDERID,FFORBIDSTATUS,FFORBIDDATE,@CreaterId,getdate(),FSHIPPINGCHANNELID,FNAME+'复制'+@Name,@SchemeId from T_SAL_MarinePRICELIST where Fid=@Id;SELECT SCOPE_IDENTITY();";

                                long marineListId = sqlConnection.QueryFirstOrDefault<long>(sql, new { CreaterId = userSession.UserId, Id = marinePriceList[j].Id, SchemeId = id, Name = id.ToString() }, trans);

                                #region "海运价目表明细"
                                sql = $@"insert T_SAL_MARINEPRICELISTENTRY (FMARINEPRICELISTID,FCOUNTRYID,FGOODSNATUREID,FFROMVOLUME,FVOLUMEWEIGHT,FADDRATE,FPRICE,FFORBIDDERID,FFORBIDSTATUS,FFORBIDDATE,FCREATERID,FCREATEDATE,FSTARTVOLUME,FENDVOLUME,FNAME)
                                                            select @listId,FCOUNTRYID,FGOODSNATUREID,FFROMVOLUME,FVOLUMEWEIGHT,FADDRATE,FPRICE,FFORBIDDERID,FFORBIDSTATUS,FFORBIDDATE,@CreaterId,getdate(),FSTARTVOLUME,FENDVOLUME,FNAME+'复制' from T_SAL_MARINEPRICELISTENTRY where FMARINEPRICELISTID=@Id;";
                                // The entry copy carries the goods nature, volumes, add rate and
                                // price over unchanged, with the new list id, creator and create
                                // date.
                                sqlConnection.Execute(sql, new { CreaterId = userSession.UserId, Id = marinePriceList[j].Id, listId = marineListId }, trans);
                                #endregion

                            }
                        }
                        #endregion
                        // The commit is reached only when the new scheme row was created.
                        // Otherwise nothing from this call is kept.
                        trans.Commit();
                        // Without a positive new scheme id, neither the commit nor this assignment
                        // runs, so false is returned and nothing is kept.
                        success = true;
                    }

                }
                #endregion

            }
            catch (Exception ex)
            {
                throw ex;
            }
            return success;
        }
        #endregion
    }
}
