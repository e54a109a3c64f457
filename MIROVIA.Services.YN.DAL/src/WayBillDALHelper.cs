/*
 * Maintains shipping-mark data in SQL Server through Dapper: a plain mark list in T_BD_MARKS and
 * fuller address records in T_BD_SHIPPINGMARKS, which are added singly, imported from an Excel
 * sheet, modified, forbidden and queried. Each method opens its own SqlConnection from the
 * configured connection string and rethrows any failure to its caller. The T_BD_SHIPPINGMARKS
 * methods use CommonFunctionHelper.GetSearchFormate to turn a ShippingMarksModel into insert,
 * update, key and filter SQL fragments, and then bind that same model as the Dapper parameter
 * object, so the @names in those fragments must match model property names. Mark numbers are
 * upper-cased before lookups and writes, so stored values and comparisons share one case.
 */
using Dapper;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using MIROVIA.Services.YN.Library;
using MIROVIA.Services.YN.Model;

namespace MIROVIA.Services.YN.DAL
{
    public partial class WayBillDALHelper
    {
        /// <summary>
        /// 新增唛头
        /// </summary>
        /// <param name="shippingMarksModel"></param>
        /// <returns></returns>
        public static bool AddMarks(ShippingMarksModel shippingMarksModel, UserSession userSession)
        {
            // Adds a mark to T_BD_MARKS after trimming and upper-casing it, so " ab12 " is stored
            // as "AB12". A blank mark throws. A duplicate returns false when IsSave is "1" and
            // throws otherwise. An operation log entry is written only when the insert touched a
            // row.
            bool result = false;
            try
            {
                //客户库的查询拼接条件
                string queryWhere = " 1=1 ";
                if (!string.IsNullOrWhiteSpace(shippingMarksModel.Number))
                {
                    // Normalising before the duplicate lookup makes "ab12" and "AB12 " count as
                    // the same mark.
                    shippingMarksModel.Number = shippingMarksModel.Number.Trim().ToUpper();
                }
                else
                {
                    throw new Exception(string.Format("唛头不允许为空,请检查！"));
                }
                using (SqlConnection connection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // Exact match on the normalised mark; any returned row counts as a duplicate.
                    string sql = string.Format("select FID from  T_BD_MARKS where FMARKS=@Number  ;");
                    List<object> marksList = CommonDALHelper.QueryData(sql, new
                    {
                        Number = shippingMarksModel.Number
                    }).ToList();
                    if (marksList != null && marksList.Count > 0)
                    {
                        // With IsSave "1", a duplicate is reported by returning false instead of
                        // throwing, which leaves the caller to decide how to tell the user.
                        if (shippingMarksModel.IsSave == "1")//唛头重复不允许保存,保存失败会提示相关字段
                        {
                            return result;
                        }
                        else
                        {
                            throw new Exception(string.Format("唛头：{0}不允许重复,请检查！", shippingMarksModel.Number));
                        }
                    }
                    sql = string.Format(@"insert T_BD_MARKS(FMARKS)
                                                            values (@Number);");
                    // Dapper binds @Number from the model's Number property, which now holds the
                    // normalised value. The connection was not opened explicitly, so Dapper opens
                    // it for this call and closes it again afterwards.
                    int excuteRowsCount = connection.Execute(sql, shippingMarksModel);

                    result = excuteRowsCount > 0 ? true : false;

                    // The log entry reuses this connection and is skipped when no row was
                    // inserted.
                    if (result)//写日志
                    {
                        CommonDALHelper.WriteOperateLog(new OperationLogModel
                        {
                            UserId = userSession.UserId,
                            BillId = userSession.UserId,
                            TableName = "T_BD_MARKS",
                            OperateDate = DateTime.Now.ToString(),
                            OperateType = OperationLogType.Create,
                            Contents = string.Format("新增唛头{0}", shippingMarksModel.Number),
                            JsonData = ""
                        }, connection);
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return result;
        }
        /// <summary>
        /// 查询唛头
        /// </summary>
        /// <param name="marksModel">Keywords</param>
        /// <returns></returns>
        public static MarksModel QueryMarks(UserSession userSession, MarksModel marksModel)
        {
            // Prefix search over T_BD_MARKS. A null model or a blank keyword returns an empty
            // MarksModel without touching the database.
            MarksModel result = new MarksModel();
            try
            {
                if (marksModel == null || string.IsNullOrWhiteSpace(marksModel.Keywords))
                {
                    return result;
                }
                using (SqlConnection connection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    string sql = @"Select FMARKS from T_BD_MARKS where FMARKS like @Keywords order by FID desc;";
                    // The keyword is used as a prefix: "AB" becomes "AB%", which matches "AB12"
                    // but not "XAB". Results are ordered highest FID first.
                    result.Marks = connection.Query<string>(sql, new { Keywords = $"{marksModel.Keywords}%" }).ToList();
                    if (result.Marks != null && result.Marks.Count > 0)
                    {
                        return result;
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return result;
        }
        /// <summary>
        /// 新增唛头
        /// </summary>
        /// <param name="shippingMarksModel"></param>
        /// <returns></returns>
        public static bool AddShippingMarks(ShippingMarksModel shippingMarksModel)
        {
            // Inserts a customer's shipping-mark record unless a row matching the model already
            // exists. True means either that a match was found or that the insert affected a row.
            // A missing or non-positive CustomerId throws before any SQL runs.
            bool result = false;
            try
            {
                //客户库的查询拼接条件
                string queryWhere = " 1=1 ";
                if (!string.IsNullOrWhiteSpace(shippingMarksModel.Number))
                {
                    shippingMarksModel.Number = shippingMarksModel.Number.ToUpper();
                }
                if ((shippingMarksModel.CustomerId == null || shippingMarksModel.CustomerId <= 0))
                {
                    throw new Exception("请选择地址所属客户");
                }
                // Two descriptions of the same model are built. This one is taken while CreaterId
                // still holds the creator, and the next one after CreaterId is cleared. As a
                // result the creator can take part in the insert but not in the existence filter.
                SearchFormateModel searchFormateModel = CommonFunctionHelper.GetSearchFormate(shippingMarksModel);
                long? creatorId = shippingMarksModel.CreaterId;
                shippingMarksModel.CreaterId = default(long?);
                //生成查询语句
                SearchFormateModel whereSearchFormate = CommonFunctionHelper.GetSearchFormate(shippingMarksModel);
                //检验
                if (searchFormateModel == null) throw new Exception("插入内容不能为空！");
                // Only the ticket value 闽菲 enforces a uniqueness check on the mark number; other
                // tickets skip this check.
                if (!string.IsNullOrWhiteSpace(shippingMarksModel.Ticket) && shippingMarksModel.Ticket == "闽菲")
                {
                    if (CommonFunctionDALHelper.JudgeShippingMakrsRepeat(shippingMarksModel.Number))
                    {
                        throw new Exception($"唛头编码：{shippingMarksModel.Number}不允许重复,请检查！");
                    }
                }
                // A key on the model narrows the existence check to that single row. Otherwise the
                // filter conditions are moved onto the bsm alias, so QueryField "Number=@Number
                // and CustomerId=@CustomerId" becomes " and bsm.FNumber=@Number and
                // bsm.FCustomerId=@CustomerId".
                if (!string.IsNullOrWhiteSpace(whereSearchFormate.PKField))
                {
                    queryWhere += $" and bsm.FId=@Id";
                }
                else if (!string.IsNullOrWhiteSpace(whereSearchFormate.QueryField))
                    queryWhere += " and bsm.F" + whereSearchFormate.QueryField.Replace("and ", "and bsm.F");

                using (SqlConnection connection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    string sql = "";
                    //组装查询语句
                    sql = string.Format(@"select bsm.FID as Id,bsm.FNUMBER as Number,bsm.FCUSTOMERID as CustomerId,bc.FNAME as CustomerName,bc.FNUMBER as CustomerNumber
                                                    ,bsm.FSHIPTOCOUNTRY as ShipToCountry,bsp.FNAME as ShipToCountryName,bs.FNAME as SalesMan,bsm.FREMARKS as Remarks
                                                    ,bsm.FSHIPTOSTATE as ShipToState,bsm.FSHIPTOCITY as ShipToCity,bsm.FSHIPTOADDR as ShipToAddr,bc.FSALEERID as SaleerId 
                                                    ,bsm.FSHIPTOCONTACT as ShipToContact,bsm.FSHIPTOEMAIL as ShipToEmail,bsm.FSHIPTOTEL as ShipToTel
                                                    ,bsm.FFORBIDSTATUS as ForbidStatus
                                                    --,bsm.FShipToArea as ShipToArea,bsm.FMNEMONICCODE as MnemonicCode,bsm.FRECEVECOMPANY ReceveCompany,bsm.FTAG as Tag,t3.FKOL as KOL
                                                    ,bsm.FSHIPTOPOSTCODE as ShipToPostCode,bc.FCOMPANY as CompanyId
                                                    ,bsm.FISDEFAULT As IsDefault
                                                    from T_BD_SHIPPINGMARKS bsm 
                                                    left join T_BD_SUPPORTINFO bsp on bsm.FSHIPTOCOUNTRY=bsp.FID
                                                    left join T_BD_CUSTOMER bc on bsm.FCUSTOMERID=bc.FID
                                                    left join T_BD_STAFF bs on bc.FSALEERID=bs.FID
                                                                where  {0} order by bsm.fId desc;"
                                                    , queryWhere);

                    // The whole model is passed as parameters, so every @name in queryWhere
                    // resolves to a model property. Any row found means the mark already exists,
                    // and nothing is inserted.
                    var result1 = connection.Query<ShippingMarksModel>(sql, shippingMarksModel).ToList();
                    if (result1.Count > 0)
                    {
                        result = true;
                    }
                    else
                    {
                        // The creator is restored before the insert because Dapper reads
                        // @CreaterId from the model when the statement executes. On the
                        // found-match path it stays cleared on the caller's model.
                        shippingMarksModel.CreaterId = creatorId;
                        sql = string.Format(@"insert T_BD_SHIPPINGMARKS {0}
                                                                values {1};", searchFormateModel.InsertField, searchFormateModel.InsertValue);
                        int excuteRowsCount = connection.Execute(sql, shippingMarksModel);

                        result = excuteRowsCount > 0 ? true : false;
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return result;
        }
        /// <summary>
        /// 新增唛头
        /// </summary>
        /// <param name="shippingMarksModel"></param>
        /// <returns></returns>
        public static bool AddShippingMarks(ShippingMarksModel shippingMarksModel, IDbTransaction oDbTransaction)
        {
            // Follows the same existence-then-insert flow as the overload above, with two
            // differences: there is no CustomerId check, and the 闽菲 uniqueness test also receives
            // the customer and the row Id.
            bool result = false;
            try
            {
                if (!string.IsNullOrWhiteSpace(shippingMarksModel.Number))
                {
                    shippingMarksModel.Number = shippingMarksModel.Number.ToUpper();
                }
                //客户库的查询拼接条件
                string queryWhere = " 1=1 ";
                SearchFormateModel searchFormateModel = CommonFunctionHelper.GetSearchFormate(shippingMarksModel);
                long? creatorId = shippingMarksModel.CreaterId;
                shippingMarksModel.CreaterId = default(long?);
                SearchFormateModel whereSearchFormate = CommonFunctionHelper.GetSearchFormate(shippingMarksModel);
                //检验
                if (searchFormateModel == null) throw new Exception("插入内容不能为空！");
                if (!string.IsNullOrWhiteSpace(shippingMarksModel.Ticket) && shippingMarksModel.Ticket == "闽菲")
                {
                    // CustomerId and Id are passed as strings; a null value converts to an empty
                    // string.
                    if (CommonFunctionDALHelper.JudgeShippingMakrsRepeat(shippingMarksModel.Number, shippingMarksModel.CustomerId.ToString(), shippingMarksModel.Id.ToString()))
                    {
                        throw new Exception($"唛头编码：{shippingMarksModel.Number}不允许重复使用,请检查！");
                    }
                }
                // Here only the start of QueryField gains the bsm.F prefix; any later conditions
                // are appended exactly as GetSearchFormate produced them.
                if (!string.IsNullOrWhiteSpace(whereSearchFormate.PKField))
                {
                    queryWhere += $" and bsm.FId=@Id";
                }
                else if (!string.IsNullOrWhiteSpace(whereSearchFormate.QueryField))
                    queryWhere += " and bsm.F" + whereSearchFormate.QueryField;

                using (SqlConnection connection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    string sql = "";
                    //组装查询语句
                    sql = string.Format(@"select  bsm.FID as Id,bsm.FNUMBER as Number,bsm.FCUSTOMERID as CustomerId,bc.FNAME as CustomerName,bc.FNUMBER as CustomerNumber
                                                    ,bsm.FSHIPTOCOUNTRY as ShipToCountry,bsp.FNAME as ShipToCountryName,bs.FNAME as SalesMan,bsm.FREMARKS as Remarks
                                                    ,bsm.FSHIPTOSTATE as ShipToState,bsm.FSHIPTOCITY as ShipToCity,bsm.FSHIPTOADDR as ShipToAddr,bc.FSALEERID as SaleerId 
                                                    ,bsm.FSHIPTOCONTACT as ShipToContact,bsm.FSHIPTOEMAIL as ShipToEmail,bsm.FSHIPTOTEL as ShipToTel
                                                    ,bsm.FFORBIDSTATUS as ForbidStatus
                                                    --,bsm.FShipToArea as ShipToArea,bsm.FMNEMONICCODE as MnemonicCode,bsm.FRECEVECOMPANY ReceveCompany,bsm.FTAG as Tag,t3.FKOL as KOL
                                                    ,bsm.FSHIPTOPOSTCODE as ShipToPostCode,bc.FCOMPANY as CompanyId
                                                    ,bsm.FISDEFAULT As IsDefault
                                                    from T_BD_SHIPPINGMARKS bsm 
                                                    left join T_BD_SUPPORTINFO bsp on bsm.FSHIPTOCOUNTRY=bsp.FID
                                                    left join T_BD_CUSTOMER bc on bsm.FCUSTOMERID=bc.FID
                                                    left join T_BD_STAFF bs on bc.FSALEERID=bs.FID
                                                                where  {0} order by bsm.fId desc;"
                                                    , queryWhere);

                    var result1 = connection.Query<ShippingMarksModel>(sql, shippingMarksModel).ToList();
                    if (result1.Count > 0)
                    {
                        result = true;
                    }
                    else
                    {
                        // As in the overload above, CreaterId is put back only on the insert path.
                        shippingMarksModel.CreaterId = creatorId;
                        sql = string.Format(@"insert T_BD_SHIPPINGMARKS {0}
                                                                values {1};", searchFormateModel.InsertField, searchFormateModel.InsertValue);
                        int excuteRowsCount = connection.Execute(sql, shippingMarksModel);

                        result = excuteRowsCount > 0 ? true : false;
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return result;
        }
        /// <summary>
        /// 导入唛头
        /// </summary>
        /// <returns></returns>
        public static bool ImportShippingMarks(ChannelNo channelNo)
        {
            // Reads an Excel sheet from the configured import folder and inserts one
            // T_BD_SHIPPINGMARKS row per sheet row, all inside a single transaction. Either every
            // row is inserted, or none are committed when any row fails.
            bool result = false;
            try
            {
                if (string.IsNullOrWhiteSpace(channelNo.FilePath))
                {
                    throw new Exception("文件路径不能为空!");
                }
                string importFolder = ConfigHelper.GetConfigValue(ConfigKey.ImportFilePath);
                // The two strings are joined with no separator, so the configured folder must end
                // with one. For example, folder "D:\import\" and FilePath "a.xlsx" give
                // "D:\import\a.xlsx".
                string FullPath = $"{importFolder}{channelNo.FilePath}";
                // Rejects any path that resolves outside the import folder, such as a FilePath
                // containing "..\" segments that climb above it.
                if (!IsPathUnderFolder(importFolder, FullPath))
                {
                    throw new Exception("文件路径无效!");
                }
                //判断文件是否存在 
                if (!System.IO.File.Exists(FullPath))
                {
                    throw new Exception("找不到上传文件!");
                }
                DataTable dt = new DataTable();
                ExcelHeper.ReadExcelFile(FullPath, ref dt);
                // An empty sheet is rejected before header validation, so a file that has only a
                // header row still fails here.
                if (dt == null || dt.Rows.Count == 0) throw new Exception("文件内容为空!");
                List<string> headers = new List<string>();
                headers.Add("唛头");
                headers.Add("标签");
                headers.Add("客户");
                headers.Add("国家");
                headers.Add("联系人");
                headers.Add("邮编");
                headers.Add("电话");
                headers.Add("详细地址");
                headers.Add("邮箱");
                headers.Add("州/省");
                headers.Add("城市");
                headers.Add("备注");
                // Headers are compared case-insensitively. Every missing header is collected, so
                // the error names all of them at once rather than only the first.
                List<string> disHeaders = new List<string>();
                //验证表头
                foreach (string header in headers)
                {
                    bool haveColumn = false;
                    foreach (DataColumn column in dt.Columns)
                    {
                        if (string.Compare(column.ColumnName, header, true) == 0)
                        {
                            haveColumn = true;
                            break;
                        }
                    }
                    if (!haveColumn)
                    {
                        disHeaders.Add(header);
                    }
                }
                if (disHeaders.Count > 0)
                {
                    throw new Exception($"列{string.Join(";", disHeaders)} 没有找到! ");
                }
                #region 数据处理需要处理错误
                IDbTransaction transaction = null;
                using (SqlConnection connection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // The connection is opened explicitly because BeginTransaction needs an open
                    // connection, unlike the single Dapper calls in the other methods.
                    if (connection.State == ConnectionState.Closed)
                        connection.Open();
                    // If any row throws, Commit is never reached. Disposing the connection at the
                    // end of the using block then rolls the uncommitted transaction back, so a
                    // partly processed sheet leaves no rows behind.
                    transaction = connection.BeginTransaction();
                    string sql = "";
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        DataRow dr1 = dt.Rows[i];

                        // Only the customer and country cells are trimmed, because they are
                        // matched exactly against stored names; the other cells are stored as
                        // read. Convert.ToString turns a DBNull cell into an empty string.
                        string CustomerName = Convert.ToString(dr1["客户"]).Trim();
                        string Number = Convert.ToString(dr1["唛头"]);
                        string Tag = Convert.ToString(dr1["标签"]);
                        string Country = Convert.ToString(dr1["国家"]).Trim();
                        string Contact = Convert.ToString(dr1["联系人"]);
                        string Tel = Convert.ToString(dr1["电话"]);
                        string PostCode = Convert.ToString(dr1["邮编"]);
                        string Addr = Convert.ToString(dr1["详细地址"]);
                        string Email = Convert.ToString(dr1["邮箱"]);
                        string State = Convert.ToString(dr1["州/省"]);
                        string City = Convert.ToString(dr1["城市"]);
                        string Remarks = Convert.ToString(dr1["备注"]);

                        ShippingMarksModel importShippingMarksModel = new ShippingMarksModel();
                        importShippingMarksModel.Number = Number;
                        // Each imported row carries the creator taken from the import request.
                        importShippingMarksModel.CreaterId = channelNo.CreaterId;
                        if (!string.IsNullOrWhiteSpace(importShippingMarksModel.Number))
                        {
                            importShippingMarksModel.Number = importShippingMarksModel.Number.ToUpper();
                        }
                        #region 客户                                            
                        sql = string.Format(@"SELECT FID from T_BD_CUSTOMER where FNAME=@Name");
                        // The customer is looked up by exact name within the transaction. If
                        // several customers share a name, the first FID returned is used. An
                        // unknown or blank name aborts the whole import.
                        long? CustomerId = connection.QueryFirstOrDefault<long?>(sql, new { Name = CustomerName }, transaction);
                        if (CustomerId != null && CustomerId > 0)
                        {
                            importShippingMarksModel.CustomerId = CustomerId;
                        }
                        else
                        {
                            throw new Exception($"没有找到客户名称为{CustomerName}的客户，请检查！！！");
                        }
                        #endregion
                        #region 标签
                        importShippingMarksModel.Tag = Tag;
                        #endregion

                        #region 国家
                        // The country is resolved by exact name among T_BD_SUPPORTINFO rows whose
                        // type id is 3; an unmatched name aborts the whole import.
                        sql = string.Format(@"select FID from T_BD_SUPPORTINFO where FSUPPORTINFOTYPEID=3 and FNAME=@Name");
                        long? ShipToCountry = connection.QueryFirstOrDefault<long?>(sql, new { Name = Country }, transaction);
                        if (ShipToCountry != null && ShipToCountry > 0)
                        {
                            importShippingMarksModel.ShipToCountry = ShipToCountry;
                        }
                        else
                        {
                            throw new Exception($"没有找到国家名称为{Country}的国家，请检查！！！");
                        }
                        #endregion
                        #region 联系人
                        importShippingMarksModel.ShipToContact = Contact;
                        #endregion
                        #region 电话
                        importShippingMarksModel.ShipToTel = Tel;
                        #endregion
                        #region 邮编
                        importShippingMarksModel.ShipToPostCode = PostCode;
                        #endregion
                        #region 邮箱
                        importShippingMarksModel.ShipToEmail = Email;
                        #endregion
                        #region 详细地址
                        importShippingMarksModel.ShipToAddr = Addr;
                        #endregion
                        #region 城市
                        importShippingMarksModel.ShipToCity = City;
                        #endregion
                        #region 州/省
                        importShippingMarksModel.ShipToState = State;
                        #endregion
                        importShippingMarksModel.Remarks = Remarks;

                        // The insert fragment is rebuilt for each row from that row's model and
                        // bound to it inside the shared transaction. Unlike AddShippingMarks, no
                        // duplicate check is made before inserting.
                        SearchFormateModel searchFormateModel = CommonFunctionHelper.GetSearchFormate(importShippingMarksModel);
                        if (searchFormateModel == null) throw new Exception("插入内容不能为空！");
                        #region 组装数据
                        sql = string.Format(@"insert T_BD_SHIPPINGMARKS {0}
                                                            values {1};", searchFormateModel.InsertField, searchFormateModel.InsertValue);
                        int excuteRowsCount = connection.Execute(sql, importShippingMarksModel, transaction);
                        #endregion
                    }
                    transaction.Commit();
                    // This line is reached only after the commit, so true means every sheet row
                    // was inserted.
                    result = true;
                }
                #endregion
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return result;
        }
        /// <summary>
        /// Returns true when path lies inside folder, comparing case-insensitively.
        /// </summary>
        private static bool IsPathUnderFolder(string folder, string path)
        {
            // Both paths are resolved to absolute form, which collapses ".." segments. The base is
            // forced to end in exactly one separator so that a sibling folder does not pass: with
            // base "D:\import", the path "D:\import2\a.xlsx" fails and "D:\import\a.xlsx" passes.
            // An empty folder stands for the current directory.
            string baseFull = System.IO.Path.GetFullPath(string.IsNullOrEmpty(folder) ? "." : folder)
                .TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar)
                + System.IO.Path.DirectorySeparatorChar;
            string full = System.IO.Path.GetFullPath(path);
            return full.StartsWith(baseFull, StringComparison.OrdinalIgnoreCase);
        }
        /// <summary>
        /// 修改唛头
        /// </summary>
        /// <param name="shippingMarksModel"></param>
        /// <returns></returns>
        public static bool ModifyShippingMarks(ShippingMarksModel shippingMarksModel)
        {
            // Updates one T_BD_SHIPPINGMARKS row identified by the model's key, after optional
            // postcode validation for two ticket values. Returns true when a row was changed.
            bool result = false;
            try
            {
                if (!string.IsNullOrWhiteSpace(shippingMarksModel.Number))
                {
                    shippingMarksModel.Number = shippingMarksModel.Number.ToUpper();
                }
                SearchFormateModel searchFormateModel = CommonFunctionHelper.GetSearchFormate(shippingMarksModel);

                if (searchFormateModel == null) throw new Exception("更新内容不能为空！");
                // An update with no key fragment would have no WHERE target, so it is refused
                // before any SQL runs.
                if (string.IsNullOrWhiteSpace(searchFormateModel.PKField)) throw new Exception("更新时不能没有主键！");

                using (SqlConnection connection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    string sql = "";
                    // For ticket 伦凯 with a postcode supplied, the postcode is checked against the
                    // city. A postcode that is absent from T_BD_POSTCODE passes without any city
                    // comparison.
                    if (!string.IsNullOrWhiteSpace(shippingMarksModel.ShipToPostCode) && !string.IsNullOrWhiteSpace(shippingMarksModel.Ticket) && shippingMarksModel.Ticket == "伦凯")
                    {
                        //校验邮编并且更新邮编对应的城市名称信息
                        sql = string.Format(@"select FCityName as  CityName,FCityThName CityThName,FCityEnName CityEnName from T_BD_POSTCODE where FPOSTCODE=@PostCode ");
                        PostCodeModel postCodeModel = connection.QueryFirstOrDefault<PostCodeModel>(sql, new { PostCode = shippingMarksModel.ShipToPostCode });

                        string city = "";
                        // When the request omits the city, the city already stored on the row is
                        // compared instead, so a change to the postcode alone is still validated.
                        if (!string.IsNullOrWhiteSpace(shippingMarksModel.ShipToCity))
                        {
                            city = shippingMarksModel.ShipToCity;
                        }
                        else
                        {
                            sql = string.Format(@"select FSHIPTOCITY from T_BD_SHIPPINGMARKS where FId=@Id ");
                            city = connection.QueryFirstOrDefault<string>(sql, new { shippingMarksModel.Id });
                        }
                        // The city passes if it equals any one of the three city-name columns
                        // stored for the postcode. For example, stored names A, B and C with city
                        // "B" pass, while city "X" throws.
                        if (postCodeModel != null && (postCodeModel.CityName != city && postCodeModel.CityThName != city && postCodeModel.CityEnName != city))//传入的邮编与城市不匹配(数据格式问题)，
                        {
                            throw new Exception("传入的邮编和城市不匹配，请检查");
                        }
                    }
                    else if (!string.IsNullOrWhiteSpace(shippingMarksModel.ShipToPostCode) && !string.IsNullOrWhiteSpace(shippingMarksModel.Ticket) && shippingMarksModel.Ticket == "KEC")
                    {
                        //校验邮编并且更新邮编对应的城市名称信息
                        sql = string.Format(@"select FPOSTCODE PostCode from T_BD_POSTCODE where FPOSTCODE=@PostCode ");
                        // For ticket KEC only the postcode's existence in T_BD_POSTCODE is
                        // checked; the city is not compared.
                        PostCodeModel postCodeModel = connection.QueryFirstOrDefault<PostCodeModel>(sql, new { PostCode = shippingMarksModel.ShipToPostCode });
                        if (postCodeModel == null || string.IsNullOrWhiteSpace(postCodeModel.PostCode))
                        {
                            throw new Exception("传入的邮编不匹配，请检查");
                        }
                    }
                    // The SET list and the WHERE key both come from GetSearchFormate and are bound
                    // from the same model.
                    sql = string.Format(@"Update T_BD_SHIPPINGMARKS set {0}
                                                                where  {1};", searchFormateModel.UpdateField, searchFormateModel.PKField);

                    int excuteRowsCount = connection.Execute(sql, shippingMarksModel);
                    result = excuteRowsCount > 0 ? true : false;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return result;
        }
        /// <summary>
        /// 禁用唛头
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="forbiddenModel"></param>
        /// <returns></returns>
        public static bool ForbiddenShippingMarks(UserSession userSession, ForbiddenModel forbiddenModel)
        {
            // Sets the forbid status on every listed row in one statement. Any status value passed
            // in forbiddenModel.Status is written as given. Returns true when at least one row was
            // updated.
            bool result = false;
            try
            {
                if (forbiddenModel == null || forbiddenModel.IdCollection.Count == 0) throw new Exception("Id不允许为空！");
                using (SqlConnection connection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    string sql = string.Format(@"Update T_BD_SHIPPINGMARKS set FFORBIDSTATUS=@ForbidStatus
                                                                ,FFORBIDDERID=@ForbidderId,FFORBIDDATE=getdate()
                                                                ,FMODIFIERID=@ForbidderId,FMODIFYDATE=getdate()
                                                                where  FID in @Ids;");

                    // Dapper expands "in @Ids" into one parameter per Id, so Ids [5, 7] become two
                    // bound values. The acting user is recorded as both forbidder and last
                    // modifier, and both dates use the database server's clock.
                    int excuteRowsCount = connection.Execute(sql, new
                    {
                        ForbidderId = userSession.UserId,
                        ForbidStatus = forbiddenModel.Status,
                        Ids = forbiddenModel.IdCollection
                    });
                    result = excuteRowsCount > 0 ? true : false;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return result;
        }
        /// <summary>
        /// 查询唛头
        /// </summary>
        /// <param name="shippingMarksModel">Id-List值</param>
        /// <param name="shippingMarksModel">Keywords-值</param>
        /// <param name="userSession">用户-值</param>
        /// <returns></returns>
        public static List<ShippingMarksModel> QueryShippingMarks(ShippingMarksModel shippingMarksModel, UserSession userSession = null)
        {
            // Lists shipping marks with FForbidStatus 0, joined with customer, country and
            // salesman names and ordered highest FId first. A key on the model selects one row;
            // otherwise the model's query fields apply. Keyword and company filters are added on
            // top, and a forbidden row is excluded even when it is requested by its Id.
            List<ShippingMarksModel> result = new List<ShippingMarksModel>();
            try
            {
                SearchFormateModel searchFormateModel = CommonFunctionHelper.GetSearchFormate(shippingMarksModel);
                string queryWhere = " 1=1 ";
                if (!string.IsNullOrWhiteSpace(searchFormateModel.PKField))
                {
                    queryWhere += $" and bsm.FId=@Id";
                }
                else if (!string.IsNullOrWhiteSpace(searchFormateModel.QueryField))
                    queryWhere += " and bsm.F" + searchFormateModel.QueryField.Replace("and", "and bsm.F");
                if (!string.IsNullOrWhiteSpace(shippingMarksModel.Keywords))
                {
                    // The keyword is wrapped for a contains-match and written back to the caller's
                    // model, because Dapper reads @Keywords from that model.
                    // GetKeywordsSearchCondition appends the matching condition to queryWhere
                    // through the ref argument.
                    shippingMarksModel.Keywords = $"%{shippingMarksModel.Keywords}%";
                    string suffix = CommonFunctionDALHelper.GetKeywordsSearchCondition(FormNumber.QueryShippingMarks, ref queryWhere);
                }
                // When the session lists companies, only marks whose customer belongs to one of
                // them are returned. A null session or an empty list applies no company limit.
                if (userSession != null && !string.IsNullOrWhiteSpace(userSession.AllCompany))
                {
                    queryWhere += string.Format(@" and bc.FCOMPANY in ({0}) ", userSession.AllCompany);
                }
                using (SqlConnection connection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    string sql = string.Format(@"select  bsm.FID as Id,bsm.FNUMBER as Number,bsm.FCUSTOMERID as CustomerId,bc.FNAME as CustomerName,bc.FNUMBER as CustomerNumber
                                                    ,bsm.FSHIPTOCOUNTRY as ShipToCountry,bsp.FNAME as ShipToCountryName,bs.FNAME as SalesMan,bsm.FREMARKS as Remarks
                                                    ,bsm.FSHIPTOSTATE as ShipToState,bsm.FSHIPTOCITY as ShipToCity,bsm.FSHIPTOADDR as ShipToAddr,bc.FSALEERID as SaleerId 
                                                    ,bsm.FSHIPTOCONTACT as ShipToContact,bsm.FSHIPTOEMAIL as ShipToEmail,bsm.FSHIPTOTEL as ShipToTel
                                                    ,bsm.FFORBIDSTATUS as ForbidStatus
                                                    --,bsm.FShipToArea as ShipToArea,bsm.FMNEMONICCODE as MnemonicCode,bsm.FRECEVECOMPANY ReceveCompany,bsm.FTAG as Tag,t3.FKOL as KOL
                                                    ,bsm.FSHIPTOPOSTCODE as ShipToPostCode,bc.FCOMPANY as CompanyId
                                                    ,bsm.FISDEFAULT As IsDefault

                                                    from T_BD_SHIPPINGMARKS bsm 
                                                    left join T_BD_SUPPORTINFO bsp on bsm.FSHIPTOCOUNTRY=bsp.FID
                                                    left join T_BD_CUSTOMER bc on bsm.FCUSTOMERID=bc.FID
                                                    left join T_BD_STAFF bs on bc.FSALEERID=bs.FID
                                                                where  bsm.FForbidStatus=0 and {0} order by bsm.FId desc;"
                                                    , queryWhere);

                    // The left joins keep a mark even when its customer, country or salesman row
                    // is missing; those name columns then come back null. A company filter on
                    // bc.FCOMPANY, however, drops marks that have no customer.
                    result = connection.Query<ShippingMarksModel>(sql, shippingMarksModel).ToList();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return result;
        }
    }
}
