/*
 * Provides static SQL Server data access for customers through Dapper. It covers creating,
 * editing, disabling, deleting and deregistering customers, managing their shipping addresses, and
 * moving a customer onto an imported legacy record. It also serves lookups for customers,
 * balances, logs, destinations and commission waybills. Each method opens its own SqlConnection
 * from ConfigHelper.GetDBConnectionValue, and the logger is the only shared state. Many methods
 * hand their model to CommonFunctionHelper.GetSearchFormate to build insert, update or filter
 * fragments, after taking out fields that need LIKE or date matching. The relinking and
 * reassignment methods run their changes and their operation log in one transaction, and every
 * failure reaches the caller as an exception.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using MIROVIA.Services.YN.Model;
using System.Linq;
using Newtonsoft.Json;
using MIROVIA.Services.YN.Library;
using Dapper;

namespace MIROVIA.Services.YN.DAL
{
    /// <summary>
    /// 客户相关数据访问层
    /// </summary>
    public class CustomerDALHelper
    {
        /// <summary>
        /// Shared log4net logger. In the shown code only ModifyCustomer writes to it: once with the
        /// incoming model serialized, and again with any exception before it is rethrown.
        /// </summary>
        private static readonly ILog logger = LogManager.GetLogger("logger");

        #region 增加客户 AddCustomer
        /// <summary>
        /// 增加客户
        /// </summary>
        /// <param name="customerModel"></param>
        /// <returns></returns>
        public static bool AddCustomer(CustomerModel customerModel)
        {
            // Fills in the defaults a new customer needs, checks that the number and email are
            // unused, then inserts the row. It returns true with customerModel.Id set to the new
            // identity, so callers read the new Id from the model they passed in. It returns false
            // only when the identity read back is not positive; every validation failure throws
            // instead.
            bool result = false;
            try
            {
                //设置默认密码
                if (string.IsNullOrWhiteSpace(customerModel.Pwd))
                {
                    // A blank or whitespace password is replaced by a fixed default value passed
                    // through EncryDecryHelper.MD5ToString, so new customers created here never
                    // get an empty password column.
                    customerModel.Pwd = EncryDecryHelper.MD5ToString("888888");
                }
                // Without a positive salesperson, the customer inherits salesperson, currency,
                // price scheme and the ISSHOWVLOUNM flag from its company. A customer that arrives
                // with its own positive SaleerId skips this whole block and keeps its own
                // currency, scheme and flag.
                if (customerModel.SaleerId == null || customerModel.SaleerId <= 0)
                {
                    // Starts as an empty model rather than null. When Company is blank, this empty
                    // model is what the following null and SalerId check inspects.
                    V_CompanyInfoModel oCompany = new V_CompanyInfoModel();
                    if (!string.IsNullOrWhiteSpace(customerModel.Company))
                    {
                        oCompany = CommonCache.GetCompanyInfo(customerModel.Company);//获取公司
                    }
                    // Falls back to the head company when the named company is unknown or has no
                    // salesperson. Company is overwritten with the head company's id as text, so
                    // the inserted row belongs to that company. Example: Company "37" with a null
                    // SalerId ends up as the head company's id, and the head company's defaults
                    // are copied.
                    if (oCompany == null || oCompany.SalerId == null)
                    {
                        long CompanyId = CommonCache.GetHeadCompanyId();
                        customerModel.Company = CompanyId.ToString();
                        oCompany = CommonCache.GetCompanyInfo(CompanyId.ToString());
                    }
                    // Null here is only possible after the head-company fallback also found
                    // nothing. That case throws, and no customer is inserted.
                    if (oCompany != null)
                    {
                        //默认公司的业务员为客户的业务员
                        customerModel.SaleerId = oCompany.SalerId;
                        customerModel.CurrencyId = oCompany.CurrencyId;
                        // A null or 0 scheme counts as unset and takes the company's scheme; any
                        // other SchemeId supplied by the caller is kept.
                        if (customerModel.SchemeId == null || customerModel.SchemeId == 0)
                        {
                            //默认公司的所属业务员的价格方案为客户的价格方案
                            customerModel.SchemeId = oCompany.SchemeId;
                        }
                        customerModel.ISSHOWVLOUNM = oCompany.ISSHOWVLOUNM;
                    }
                    else
                    {
                        throw new Exception("请设置公司的默认业务员");
                    }
                }
                //生成客户代码
                if (string.IsNullOrWhiteSpace(customerModel.Number))
                {
                    // Only generated when no number was supplied. CheckCustomerNumber draws
                    // numbers for the salesperson resolved above, so this step must come after the
                    // company defaults are applied.
                    customerModel = CheckCustomerNumber(customerModel);
                }
                // Name falls back to the number, which by now is either supplied or generated, so
                // the name is never blank at insert time.
                if (string.IsNullOrWhiteSpace(customerModel.Name))
                {
                    customerModel.Name = customerModel.Number;
                }
                // GetSearchFormate reads the model after all defaults above have been written into
                // it, and supplies the insert column and value fragments. A null result aborts
                // before any database work.
                SearchFormateModel oSearchFormate = CommonFunctionHelper.GetSearchFormate(customerModel);
                if (oSearchFormate == null) throw new Exception("插入内容不能为空！！");
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    //校验
                    string strSql = "";
                    // The duplicate checks run on the same connection before the insert. A row
                    // with the same FNUMBER throws with the number in the message.
                    if (!string.IsNullOrWhiteSpace(customerModel.Number))
                    {
                        strSql = string.Format($"select * from T_BD_CUSTOMER where FNUMBER=@Number ");
                        CustomerModel oCustomer = conn.QueryFirstOrDefault<CustomerModel>(strSql, new { Number = customerModel.Number });
                        if (oCustomer != null)
                        {
                            throw new Exception($"客户编码【{customerModel.Number}】重复");
                        }
                    }
                    // Email is only checked when one is supplied, so several customers may have no
                    // email at all. A matching FEMAIL throws.
                    if (!string.IsNullOrWhiteSpace(customerModel.Email))
                    {
                        strSql = string.Format($"select * from T_BD_CUSTOMER where FEMAIL=@Email ");
                        CustomerModel oCustomer = conn.QueryFirstOrDefault<CustomerModel>(strSql, new { Email = customerModel.Email });
                        if (oCustomer != null)
                        {
                            throw new Exception($"邮箱【{customerModel.Email}】重复");
                        }
                    }
                    // The insert and SCOPE_IDENTITY run as one batch on one command, so the value
                    // read back is the identity produced by this insert. Dapper binds the
                    // @-parameters in InsertValue from customerModel's properties.
                    strSql = string.Format($@"insert T_BD_CUSTOMER {oSearchFormate.InsertField}
                                                                values {oSearchFormate.InsertValue};SELECT SCOPE_IDENTITY();");
                    // The identity is read as an int. A positive value marks success and is copied
                    // into customerModel.Id for the caller.
                    int iResult = conn.QueryFirstOrDefault<int>(strSql, customerModel);
                    result = iResult > 0 ? true : false;
                    if (result)
                    {
                        customerModel.Id = iResult;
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
        /// 保存图片编辑
        /// </summary>
        /// <param name="customerModel"></param>
        /// <param name="isAdd"></param>
        /// <returns></returns>
        private static bool ModifyCustomerDocumentImageFile(CustomerModel customerModel, bool isAdd = true)
        {
            // Rewrites the image rows in T_BD_FILE that belong to a saved customer, allowing at
            // most 10 photos. With isAdd false it first deletes the existing files of each type
            // present in the new list, so types not sent keep their old images. It then inserts
            // one row per photo.
            bool result = false;
            // Validation sits outside the try block: a null model, a null Id or an Id of 0 or less
            // throws at once.
            if (customerModel == null || customerModel.Id == null || customerModel.Id <= 0)
            {
                throw new Exception("请确认要修改图片的客户。");
            }

            try
            {
                List<dynamic> oImages = new List<dynamic>();
                // Holds the distinct photo types in first-seen order and later serves as the IN
                // list for deleting old images. Example: photos of types A, B, A give [A, B].
                List<string> oUsedType = new List<string>();
                string strSql = "";
                if (customerModel.customerPhotoModels != null && customerModel.customerPhotoModels.Count > 0)
                {
                    // More than 10 photos throws before any connection is opened, so nothing is
                    // deleted or inserted.
                    if (customerModel.customerPhotoModels.Count > 10)
                    {
                        throw new Exception("图片不可超过10张！");
                    }
                    foreach (CustomerPhotoModel oCustomerPhotoModel in customerModel.customerPhotoModels)
                    {
                        // Each anonymous object carries exactly the parameter names the insert
                        // statement binds, tying the file row to this customer Id and to the
                        // T_BD_CUSTOMER table name.
                        var oImage = new { TableDataId = customerModel.Id, ImageUri = oCustomerPhotoModel.ImageUri, ForTable = "T_BD_CUSTOMER", Type = oCustomerPhotoModel.Type };
                        if (!oUsedType.Contains(oCustomerPhotoModel.Type))
                        {
                            oUsedType.Add(oCustomerPhotoModel.Type);
                        }
                        oImages.Add(oImage);
                    }
                }
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {//清除修改类型的数据
                    // The delete only happens in edit mode. With no photos, oUsedType is empty,
                    // and Dapper expands an empty list into an IN clause that matches nothing, so
                    // no rows are removed.
                    if (!isAdd)
                    {
                        strSql = string.Format($"delete T_BD_FILE where FTABLEDATAID=@Id and FFORTABLE='T_BD_CUSTOMER' and FTYPE in @Types");
                        conn.Execute(strSql, new { Id = customerModel.Id, Types = oUsedType });
                    }
                    if (oImages != null && oImages.Count > 0)
                    {
                        strSql = string.Format($@"insert T_BD_FILE(FTABLEDATAID,FFORTABLE,FFILEURL,FTYPE) values(@TableDataId,@ForTable,@ImageUri,@Type);");
                        // Passing a list as the parameter makes Dapper execute the insert once per
                        // element on the same connection.
                        var iResult = conn.Execute(strSql, oImages);//批量插入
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
        /// Draws a number from CommonDALHelper.GetCustomerNumber for the customer's salesperson (0
        /// when SaleerId is null). It draws again while QueryOldCustomer finds a legacy record with
        /// that number that is not yet marked as modified. The recursive call writes Number on the
        /// same object, so the returned model carries the last number drawn. Clashes with current
        /// customers are caught separately by AddCustomer's duplicate query.
        /// </summary>
        private static CustomerModel CheckCustomerNumber(CustomerModel customerModel)
        {
            customerModel.Number = CommonDALHelper.GetCustomerNumber(customerModel.SaleerId.GetValueOrDefault());
            List<OldCustomerModel> customerModels = CustomerDALHelper.QueryOldCustomer(new OldCustomerModel() { Number = customerModel.Number });
            if (customerModels.Count > 0)
            {
                CheckCustomerNumber(customerModel);
            }
            return customerModel;
        }
        #endregion

        #region 修改客户 ModifyCustomer
        /// <summary>
        /// 修改客户
        /// </summary>
        /// <param name="customerModel"></param>
        /// <returns></returns>
        public static bool ModifyCustomer(CustomerModel customerModel)
        {
            // Updates the columns that GetSearchFormate finds in the model, keyed by its
            // primary-key fragment, then writes an operation log on the same connection. It
            // returns true when at least one row changed. The log is written whether or not a row
            // matched.
            bool result = false;
            try
            {
                logger.Info("登录授权，查询修改客户开始" + StringUtils.JsonToString(customerModel));
                // A request whose Number is "default" in any letter case is refused before
                // anything is read or written.
                if (customerModel.Number != null && customerModel.Number.ToLower() == "default")
                {
                    throw new Exception("你没有修改该客户的权限！请联系管理员修改！");
                }
                // A blank number becomes null, which also skips the uniqueness query below.
                if (string.IsNullOrWhiteSpace(customerModel.Number))
                {
                    customerModel.Number = null;
                }
                //修改业务员需要单独
                if (customerModel.SaleerId != null && customerModel.SaleerId <= 0)
                {
                    customerModel.SaleerId = null;
                }

                string CustomerNumber = "";
                SearchFormateModel oSearchFormate = CommonFunctionHelper.GetSearchFormate(customerModel);
                // Without a SET fragment there is nothing to change, and without the key fragment
                // the WHERE clause below would be empty, so both cases throw first.
                if (oSearchFormate == null) throw new Exception("更新内容不能为空！");
                if (string.IsNullOrWhiteSpace(oSearchFormate.PKField)) throw new Exception("更新时不能没有主键！");
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    //校验
                    string strSql = string.Empty;
                    // Uniqueness is only checked when a number is being set. The FID<>@Id clause
                    // lets a customer keep its own current number.
                    if (!string.IsNullOrWhiteSpace(customerModel.Number))
                    {
                        //已存在其他该编码的客户。
                        strSql = string.Format($"select * from T_BD_CUSTOMER where FNUMBER=@Number AND FID<>@Id");
                        CustomerModel oCustomer = conn.QueryFirstOrDefault<CustomerModel>(strSql, new { Number = customerModel.Number, Id = customerModel.Id });
                        if (oCustomer != null)
                        {
                            throw new Exception($"客户编码【{customerModel.Number}】重复");
                        }
                        strSql = string.Format($"select FNUMBER from T_BD_CUSTOMER where  FID=@Id");
                        CustomerNumber = conn.QueryFirstOrDefault<string>(strSql, new { Id = customerModel.Id });
                    }
                    // Dapper fills the parameters named in UpdateField and PKField from
                    // customerModel's properties.
                    strSql = string.Format($@"Update T_BD_CUSTOMER set {oSearchFormate.UpdateField}
                                                                where  {oSearchFormate.PKField};");
                    int iResult = conn.Execute(strSql, customerModel);
                    string memberNuber = "";
                    result = iResult > 0 ? true : false;
                    // The log records ModifierId as the acting user, the customer Id as the bill,
                    // and the full model as JSON. It is passed the open connection and no
                    // transaction.
                    CommonDALHelper.WriteOperateLog(new OperationLogModel()
                    {
                        UserId = customerModel.ModifierId,
                        BillId = customerModel.Id,
                        TableName = DBTableName.Customer,
                        OperateDate = System.DateTime.Now.ToString(),
                        OperateType = "修改客户",
                        Contents = string.Format("修改客户{0}", customerModel.Name + memberNuber),
                        JsonData = Newtonsoft.Json.JsonConvert.SerializeObject(customerModel),
                    }, conn, null);
                }               
            }
            catch (Exception ex)
            {
                // The exception is serialized into the log before being rethrown, pairing with the
                // entry written at the start.
                logger.Info("登录授权，查询修改客户报错" + StringUtils.JsonToString(ex));
                throw ex;
            }
            return result;
        }
        /// <summary>
        /// 修改客户价目表
        /// </summary>
        /// <param name="customerModel"></param>
        /// <returns></returns>
        public static bool ModifyCustomerPrice(CustomerModel customerModel, UserSession oUserSession)
        {
            // Assigns one price scheme to several customers at once. Here Number holds
            // comma-separated customer FIDs, not customer codes. Example: Number "101,102" with
            // SchemeId 7 updates both rows, logs BillId 101, and puts the whole list into the log
            // text. Returns true when any row changed.
            bool result = false;
            try
            {
                // Only an empty-string Number is refused, and SchemeId must be 1 or more.
                if (customerModel == null || customerModel.Number == "" || customerModel.SchemeId == null || customerModel.SchemeId < 1)
                    throw new Exception("更新参数不对，请检查！");
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // The connection is opened explicitly here, and the update and the log both
                    // run on it.
                    if (conn.State == System.Data.ConnectionState.Closed) conn.Open();
                    // SchemeId is formatted into the SQL text as a number, while the id list is
                    // bound through Dapper's IN expansion of the split string.
                    string strSql = string.Format($@"Update T_BD_CUSTOMER set FSchemeId={customerModel.SchemeId} where FID in @Ids; ");
                    int iResult = conn.Execute(strSql, new { Ids = customerModel.Number.Split(',') });
                    result = iResult > 0 ? true : false;
                    #region 记录操作日志
                    List<string> oNumbers = customerModel.Number.Split(',').ToList();
                    // The first id, converted with Convert.ToInt64, becomes the log's BillId. A
                    // non-numeric first element throws here, after the update has already
                    // executed.
                    string FNumber = oNumbers[0];
                    CommonDALHelper.WriteOperateLog(new OperationLogModel()
                    {
                        UserId = oUserSession.UserId,
                        BillId = Convert.ToInt64(FNumber),
                        TableName = DBTableName.Customer,
                        OperateDate = System.DateTime.Now.ToString(),
                        OperateType = "修改客户价目表",
                        Contents = $"修改客户ID{customerModel.Number} {"价目表ID" + customerModel.SchemeId}",
                        JsonData = Newtonsoft.Json.JsonConvert.SerializeObject(customerModel),
                    }, conn, null);
                    #endregion
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return result;
        }
        /// <summary>
        /// 修改客户返利方案
        /// </summary>
        /// <param name="customerModel"></param>
        /// <param name="oUserSession"></param>
        /// <returns></returns>
        public static bool ModifyCustomerReturn(CustomerModel customerModel, UserSession oUserSession)
        {
            // Follows the same batch pattern as ModifyCustomerPrice but for the rebate scheme.
            // Number is a comma-separated FID list, ReturnId must be 1 or more, and the weight and
            // volume rebates are written alongside it in the same statement.
            bool result = false;
            try
            {
                if (customerModel == null || customerModel.Number == "" || customerModel.ReturnId == null || customerModel.ReturnId < 1)
                    throw new Exception("更新参数不对，请检查！");
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (conn.State == System.Data.ConnectionState.Closed) conn.Open();
                    // Missing or negative rebates are clamped to 0 before formatting, so this
                    // statement always writes numeric rebates. Example: WeightRebate -2 and
                    // VolumeRebate null both become 0.
                    if (customerModel.VolumeRebate == null || customerModel.VolumeRebate < 0)
                    {
                        customerModel.VolumeRebate = 0;
                    }
                    if (customerModel.WeightRebate == null || customerModel.WeightRebate < 0)
                    {
                        customerModel.WeightRebate = 0;
                    }
                    string strSql = string.Format($@"Update T_BD_CUSTOMER set FRETURNID={customerModel.ReturnId},FWeightRebate={customerModel.WeightRebate},FVolumeRebate={customerModel.VolumeRebate} where FID in @Ids; ");
                    int iResult = conn.Execute(strSql, new { Ids = customerModel.Number.Split(',') });
                    result = iResult > 0 ? true : false;
                    #region 记录操作日志
                    // As in the price method, only the first FID becomes BillId, while the log
                    // text lists every id together with the ReturnId.
                    string[] arrNumbers = customerModel.Number.Split(',');
                    string FNumber = arrNumbers[0];
                    CommonDALHelper.WriteOperateLog(new OperationLogModel()
                    {
                        UserId = oUserSession.UserId,
                        BillId = Convert.ToInt64(FNumber),
                        TableName = DBTableName.Customer,
                        OperateDate = System.DateTime.Now.ToString(),
                        OperateType = "修改客户返利方案",
                        Contents = $"修改客户ID{customerModel.Number} {"返利方案ID" + customerModel.ReturnId}",
                        JsonData = Newtonsoft.Json.JsonConvert.SerializeObject(customerModel),
                    }, conn, null);
                    #endregion
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return result;
        }
        /// <summary>
        /// 同步导入老的客户
        /// </summary>
        /// <param name="customerModel"></param>
        /// <param name="userSession"></param>
        /// <returns></returns>
        public static bool UpdateOldCustomer(CustomerModel customerModel, UserSession userSession = null)
        {
            // Relinks an existing customer to an imported legacy record. The current row is
            // re-inserted under the legacy record's FID and FNUMBER and the old row is deleted.
            // The legacy record is then marked '已修改', and matching waybills and delivery-express
            // rows move to the new id and number. All steps and the operation log share one
            // transaction and commit together.
            bool result = false;
            IDbTransaction tran = null;
            try
            {
                string oldNumber = "";
                // The legacy number is required, and QueryOldCustomer, which skips records already
                // marked '已修改', must find at least one match; otherwise the method throws before
                // opening its own connection.
                if (string.IsNullOrWhiteSpace(customerModel.Number))
                {
                    throw new Exception("请输入老客户编码");
                }
                List<OldCustomerModel> oldCustomers = QueryOldCustomer(new OldCustomerModel() { Number = customerModel.Number });
                if (!(oldCustomers.Count > 0))
                {
                    throw new Exception("老客户编码不存在");
                }
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    string strSql = "", CustomMessage = "";
                    if (conn.State == System.Data.ConnectionState.Closed) conn.Open();
                    // The transaction starts before the current number is read, so every later
                    // read and write, including the log, happens inside it.
                    tran = conn.BeginTransaction();
                    // The relinking only runs when exactly one legacy record matches. With several
                    // matches no customer data changes, but the log is still written, the
                    // transaction commits, and the method returns true.
                    if (oldCustomers.Count == 1)
                    {
                        // With IDENTITY_INSERT on, the insert can set FID explicitly to the legacy
                        // Id. It copies the current row's columns but takes FID, FNUMBER, FEMAIL
                        // and FCREATEDATE from the legacy row, appends FUSERTYPE to FREMARKS and
                        // sets FISUPDATE to 1. It then deletes the current row and marks the
                        // legacy record. Example: customer 500 "A1" with legacy 12 "B7" becomes
                        // customer 12 "B7".
                        strSql = $@"SET IDENTITY_INSERT T_BD_CUSTOMER ON  
                        Insert T_BD_CUSTOMER (FID,FNUMBER,FNAME,FPWD,FREMARKS,FERRORCOUNT,FTEL,FADDRESS,FCURRENCYID,FSALEERID,FISLOCK,FWEIXINNO,FLASTLOGINDATE,FLOGINTYPE,FFORBIDDERID,
                        FFORBIDSTATUS,FFORBIDDATE,FCREATERID,FCREATEDATE,FMODIFIERID,FMODIFYDATE,FOPENID,FSESSIONKEY,FADDITIONCOEFFICIENT,FCONSIGNEES,FCUSTOMERID,FIMAGEURL,FEMAIL,
                        FCOUNTRY,FCOMPANY,FCUSTOMERTOKEN,FSCHEMEID,FWEIGHTREBATE,FVOLUMEREBATE,FUNIONID,FPCOPENID,FCLIENTID,FISUPDATE)
                        select b.FID,b.FNUMBER,FNAME,FPWD,FREMARKS+FUSERTYPE as FREMARKS,FERRORCOUNT,FTEL,FADDRESS,FCURRENCYID,FSALEERID,FISLOCK,FWEIXINNO,FLASTLOGINDATE,FLOGINTYPE,FFORBIDDERID,
                        FFORBIDSTATUS,FFORBIDDATE,FCREATERID,b.FCREATEDATE,FMODIFIERID,FMODIFYDATE,FOPENID,FSESSIONKEY,FADDITIONCOEFFICIENT,FCONSIGNEES,FCUSTOMERID,FIMAGEURL,
                        b.FEMAIL,FCOUNTRY,FCOMPANY,FCUSTOMERTOKEN,FSCHEMEID,FWEIGHTREBATE,FVOLUMEREBATE,FUNIONID,FPCOPENID,FCLIENTID,1 from T_BD_CUSTOMER a
                        left join T_BD_OLDCUSTOMER b on b.FNUMBER=@Number  where a.FID=@CustomerId and isnull(b.FSTATUS,'')<>'已修改' and b.FNumber=@Number;
                        delete T_BD_CUSTOMER  where FID=@CustomerId;
                        Update T_BD_OLDCUSTOMER set FSTATUS='已修改' where FId=@Id;SET IDENTITY_INSERT T_BD_CUSTOMER  OFF ;";
                        // The current number must be read before the batch deletes the row,
                        // because it selects the waybills to move and appears in the log text.
                        oldNumber = conn.QueryFirstOrDefault<string>("select FNUMBER from T_BD_CUSTOMER where FID=@CustomerId;", new { CustomerId = customerModel.Id }, tran);
                        int iResult = conn.Execute(strSql, new { Id = oldCustomers[0].Id, Number = oldCustomers[0].Number, Email = oldCustomers[0].Email, CustomerId = customerModel.Id }, tran);
                        // Only waybills and delivery-express rows that carry both the old customer
                        // id and the old number in FMARKS are moved to the legacy id and number;
                        // rows with any other FMARKS are left unchanged.
                        conn.Execute($@"update T_SAL_WAYBILL set FCUSTOMERID=@Id,FMARKS=@Number where FMARKS=@OldNumber and FCUSTOMERID=@CustomerId;
                                                        update T_SAL_DELIVERYEXPRESS set FCUSTOMERID=@Id,FMARKS=@Number where FMARKS=@OldNumber and FCUSTOMERID=@CustomerId;", new { Id = oldCustomers[0].Id, Number = oldCustomers[0].Number, OldNumber = oldNumber, CustomerId = customerModel.Id }, tran);
                        // Example log suffix: number changed from A1 to B7 and Id from 500 to 12,
                        // appended to the customer name in the log contents.
                        CustomMessage = $",导入老系统客户资料将编码由{oldNumber}改为了{oldCustomers[0].Number}，Id由{customerModel.Id}改为了{oldCustomers[0].Id}";
                    }

                    // The log is written inside the transaction before Commit. If anything throws
                    // first, Commit is never reached and the using block disposes the connection
                    // with the transaction uncommitted.
                    CommonDALHelper.WriteOperateLog(new OperationLogModel()
                    {
                        UserId = customerModel.ModifierId,
                        BillId = customerModel.Id,
                        TableName = DBTableName.Customer,
                        OperateDate = System.DateTime.Now.ToString(),
                        OperateType = "修改客户",
                        Contents = string.Format("修改客户{0}", customerModel.Name + CustomMessage),
                        JsonData = Newtonsoft.Json.JsonConvert.SerializeObject(customerModel),
                    }, conn, tran);
                    tran.Commit();
                    result = true;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return result;
        }

        /// <summary>
        /// 查询客户列表 QueryCustomer 任务扫描导入运单调用
        /// </summary>
        /// <param name="customerModel"></param>
        /// <param name="userSession">可空</param>
        /// <returns></returns>
        public static List<CustomerModel> QueryCustomer_CheckIn(CustomerModel customerModel, UserSession userSession = null)//添占运单专用
        {
            // Searches enabled customers by customer number, shipping-mark number or Id for the
            // waybill check-in path. The union adds one row per shipping mark under its owning
            // customer, showing the mark's FNUMBER as Number, so one customer can appear several
            // times. Results are ordered by Id, newest first.
            List<CustomerModel> customers = new List<CustomerModel>();
            try
            {
                string strMarkNames = "";
                if (!string.IsNullOrWhiteSpace(customerModel.Name))
                {
                    strMarkNames = customerModel.Name;
                    customerModel.Name = null;
                }
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // Keywords are embedded directly in the LIKE text, so single quotes are
                    // doubled first; example: O'B becomes O''B. A null keyword leaves the pattern
                    // as %%, which matches every non-null Number or ID.
                    string keywords = customerModel.Keywords == null ? null : customerModel.Keywords.Replace("'", "''");
                    string strSql = string.Format($@"select ID,Number,Name from 
                        (
                        select ID,Number,Name,SaleerId  from V_BD_Customer where isnull(ForbidStatus,0)=0 
                        union 
                        select distinct b.ID,a.FNUMBER as MARK,b.Name,b.SaleerId from T_BD_SHIPPINGMARKS a inner join V_BD_Customer b on a.FCUSTOMERID=b.ID  where isnull(ForbidStatus,0)=0  
                        ) as tb  where (Number like '%{keywords}%'  or ID like '%{keywords}%') ");//客户与 店铺代码 一起搜索
                    // A positive SaleerId narrows the results to that salesperson's customers; the
                    // numeric value is formatted straight into the SQL.
                    if (customerModel.SaleerId != null && customerModel.SaleerId > 0)
                    {
                        strSql += $" and SaleerId={customerModel.SaleerId} ";
                    }
                    strSql += " order by Id desc; ";
                    // The model is passed as the parameter object even though the keyword and
                    // salesperson are already inside the SQL text.
                    customers = conn.Query<CustomerModel>(strSql, customerModel, null, true).ToList();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return customers;
        }
        /// <summary>
        /// Lists customers from V_BD_Customer with filters drawn from the model: just the Id when
        /// the primary key is set, otherwise GetSearchFormate's conditions. Keyword, same-day
        /// creation date and partial-name filters are added on top, and so is the user's company
        /// list when a session is given. Results are ordered by Number, descending.
        /// </summary>
        public static List<CustomerModel> QueryCustomer(CustomerModel customerModel, UserSession userSession = null)
        {
            List<CustomerModel> customers = new List<CustomerModel>();
            try
            {
                string strName = "";
                // Name and CreateDate are taken out of the model so GetSearchFormate does not see
                // them; they are matched below by LIKE and by calendar day instead.
                if (!string.IsNullOrWhiteSpace(customerModel.Name))
                {
                    strName = customerModel.Name;
                    customerModel.Name = null;
                }
                string strCreateDate = "";
                if (!string.IsNullOrWhiteSpace(customerModel.CreateDate))
                {
                    strCreateDate = customerModel.CreateDate;
                    customerModel.CreateDate = null;
                }
                SearchFormateModel oSearchFormate = CommonFunctionHelper.GetSearchFormate(customerModel);
                string strQueryField = " 1=1 ";
                // When the model has a primary key, only Id=@Id is used and every other field
                // condition from GetSearchFormate is dropped. The keyword, date, name and company
                // filters below still apply.
                if (!string.IsNullOrWhiteSpace(oSearchFormate.PKField))
                {
                    strQueryField += $" and Id=@Id";
                }
                else if (!string.IsNullOrWhiteSpace(oSearchFormate.QueryField)) strQueryField += " and " + oSearchFormate.QueryField;
                // Keywords is wrapped in % inside the model, which is also the parameter source,
                // so any keyword condition appended through the ref argument by
                // GetKeywordsSearchCondition receives the pattern form. Example: abc becomes
                // %abc%.
                if (!string.IsNullOrWhiteSpace(customerModel.Keywords))
                {
                    customerModel.Keywords = string.Format($"%{customerModel.Keywords}%");
                    string keywordssql = CommonFunctionDALHelper.GetKeywordsSearchCondition(FormNumber.QueryCustomer, ref strQueryField);
                }
                if (!string.IsNullOrWhiteSpace(strCreateDate))
                {
                    // Both DATEDIFF tests together demand a difference of exactly zero days,
                    // meaning the customer was created on the given calendar day at any time. The
                    // date text has its quotes doubled because it is embedded.
                    strQueryField += $" and DATEDIFF(dd,CreateDate,'{strCreateDate.Replace("'", "''")}')<=0 and DATEDIFF(dd,CreateDate,'{strCreateDate.Replace("'", "''")}')>=0 ";
                }
                if (!string.IsNullOrWhiteSpace(strName))
                {
                    // A partial name match with quotes doubled. Example: the name Li matches every
                    // customer whose Name contains Li.
                    strQueryField += $" and Name like '%{strName.Replace("'", "''")}%'";
                }
                // DynamicParameters starts from the model's properties so that @Id, @Keywords and
                // the GetSearchFormate parameters resolve, and the company list is added as one
                // more parameter.
                DynamicParameters oParameters = new DynamicParameters(customerModel);
                if (userSession != null)
                {
                    // A session limits results to the companies in its comma-separated AllCompany,
                    // which Dapper expands into an IN list. Example: "3,8" gives Company in
                    // ('3','8').
                    strQueryField += " and Company in @AllCompanyIds ";
                    oParameters.Add("AllCompanyIds", userSession.AllCompany.Split(','));
                }
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    string strSql = string.Format($@"select Id,Number,Name,Tel,Address,WeiXinNO,ImageUrl,CurrencyId,CurrencyName,SysMBOL,SaleerId,SaleerName,Remarks,Email
                                                   ,CompanyName,ForbidStatus,ForbidderName,Forbiddate,ModiferName,ModifyDate,CreaterName,CreateDate,IsLock,Consignees,Company 
                                                     ,ShortCompanyName,BusinessLicense,IDNumber,Tel,Address,StarLabel,Approval,PaymentMethod
                                                    from V_BD_Customer
                                                                where  {strQueryField}  order by Number desc;");
                    customers = conn.Query<CustomerModel>(strSql, oParameters, null, true).ToList();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return customers;
        }

        /// <summary>
        /// 客户明细
        /// </summary>
        /// <param name="customerModel"></param>
        /// <param name="userSession"></param>
        /// <returns></returns>
        public static CustomerModel QueryCustomerDetail(CustomerModel customerModel, UserSession userSession = null)
        {
            // Returns one customer with its photos, or null when no row matches both the Id and
            // the ForbidStatus. The initial empty model is replaced by whatever
            // QueryFirstOrDefault returns.
            CustomerModel customer = new CustomerModel();
            try
            {
                // Without a status, the detail asks for a customer that is not disabled ("0").
                if (string.IsNullOrWhiteSpace(customerModel.ForbidStatus))
                {
                    customerModel.ForbidStatus = "0";
                }
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    string strSql = string.Format($@"select Id,Number,Name,Tel,Address,WeiXinNO,ImageUrl,CurrencyId,CurrencyName,SysMBOL,SaleerId,SaleerName,Remarks,Email
                        ,CompanyName,ForbidStatus,ForbidderName,Forbiddate,ModiferName,ModifyDate,CreaterName,CreateDate,IsLock,Consignees,Company 
                        ,ShortCompanyName,BusinessLicense,IDNumber,Tel,Address,SchemeId,SchemeName, AccountPeriodId,StarLabel,Approval,PaymentMethod
                        from V_BD_Customer
                        where Id=@Id and ForbidStatus=@ForbidStatus order by Number desc;");
                    // The model itself is the parameter source, so @Id and @ForbidStatus come from
                    // customerModel, including the default status set above.
                    customer = conn.QueryFirstOrDefault<CustomerModel>(strSql, customerModel);
                    // Photos come from the T_BD_FILE rows tied to the customer table, the same
                    // rows ModifyCustomerDocumentImageFile writes. They are loaded only when the
                    // customer was found, using the requested Id.
                    strSql = string.Format($@"select FTABLEDATAID as Id,FFILEURL as ImageUri,FTYPE Type from T_BD_FILE  
                                             where FTABLEDATAID=@Id and FFORTABLE='T_BD_CUSTOMER' ;");
                    if (customer != null) customer.customerPhotoModels = conn.Query<CustomerPhotoModel>(strSql, new { Id = customerModel.Id }, null, true).ToList<CustomerPhotoModel>();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return customer;
        }

        #endregion

        #region 客户禁用 ForbiddenCustomer
        /// <summary>
        /// 客户禁用
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="forbiddenModel"></param>
        /// <returns></returns>
        public static bool ForbiddenCustomer(UserSession userSession, ForbiddenModel forbiddenModel)
        {
            bool result = false;
            try
            {
                // Writes the given Status into both the forbid status and FISLOCK of every listed
                // customer. It also stamps the session user as forbidder and modifier, with the
                // server time. A null model or an empty IdCollection throws. Returns true when any
                // row changed.
                if (forbiddenModel == null || forbiddenModel.IdCollection.Count == 0) throw new Exception("Id不允许为空！");
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    string strSql = string.Format($@"Update T_BD_CUSTOMER set FFORBIDSTATUS=@ForbidStatus ,FISLOCK=@ForbidStatus
                                                                ,FFORBIDDERID=@ForbidderId,FFORBIDDATE=getdate()
                                                                ,FMODIFIERID=@ForbidderId,FMODIFYDATE=getdate()
                                                                where  FID in @Ids;");
                    // The Ids list is expanded by Dapper into the IN clause, so a single statement
                    // updates all the listed customers.
                    int iResult = conn.Execute(strSql, new { ForbidStatus = forbiddenModel.Status, ForbidderId = userSession.UserId, Ids = forbiddenModel.IdCollection });
                    result = iResult > 0 ? true : false;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return result;
        }
        #endregion

        #region 客户地址管理增删改 

        #region 增加客户地址 AddCustomerAddress
        /// <summary>
        /// 增加客户地址
        /// </summary>
        /// <param name="customerAddressModel"></param>
        /// <returns></returns>
        public static bool AddCustomerAddress(CustomerAddressModel customerAddressModel)
        {
            // Stores a customer address as a shipping-mark record. The address fields are copied
            // onto a ShippingMarksModel, with the customer number going into Number and the
            // country id into ShipToCountry. WayBillDALHelper.AddShippingMarks then performs the
            // insert and supplies the result. GetSearchFormate is used here only to refuse an
            // empty model.
            bool result = false;
            try
            {
                SearchFormateModel oSearchFormate = CommonFunctionHelper.GetSearchFormate(customerAddressModel);
                if (oSearchFormate == null) throw new Exception("插入内容不能为空！");
                ShippingMarksModel shippingMarksModel = new ShippingMarksModel();
                shippingMarksModel.Number = customerAddressModel.CustomerNumber;
                shippingMarksModel.CustomerId = customerAddressModel.CustomerId;
                shippingMarksModel.ShipToAddr = customerAddressModel.Address;
                shippingMarksModel.ShipToState = customerAddressModel.State;
                shippingMarksModel.ShipToCity = customerAddressModel.City;
                shippingMarksModel.ShipToArea = customerAddressModel.Area;
                shippingMarksModel.ShipToContact = customerAddressModel.Contact;
                shippingMarksModel.ShipToCountry = customerAddressModel.CountryId;
                shippingMarksModel.ShipToEmail = customerAddressModel.Email;
                shippingMarksModel.ShipToPostCode = customerAddressModel.PostCode;
                shippingMarksModel.ShipToTel = customerAddressModel.Phone;
                shippingMarksModel.IsDefault = customerAddressModel.IsDefault;
                shippingMarksModel.Ticket = customerAddressModel.Ticket;
                shippingMarksModel.ReceveCompany = customerAddressModel.ReceveCompany;
                shippingMarksModel.type = customerAddressModel.type;
                shippingMarksModel.Street =customerAddressModel.Street;
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // The result is whatever AddShippingMarks returns; the connection opened
                    // around the call is not passed to it.
                    result = WayBillDALHelper.AddShippingMarks(shippingMarksModel);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return result;
        }
        #endregion

        #region 修改客户地址 ModifyCustomerAddress
        /// <summary>
        /// 修改客户地址
        /// </summary>
        /// <param name="customerAddressModel"></param>
        /// <returns></returns>
        public static bool ModifyCustomerAddress(CustomerAddressModel customerAddressModel)
        {
            // Uses the same mapping as AddCustomerAddress plus the Id, and hands the record to
            // WayBillDALHelper.ModifyShippingMarks. An address without a primary key is refused
            // before mapping. CustomerId is not copied onto the shipping mark in this path.
            bool result = false;
            try
            {
                SearchFormateModel oSearchFormate = CommonFunctionHelper.GetSearchFormate(customerAddressModel);
                if (oSearchFormate == null) throw new Exception("更新内容不能为空！");
                if (string.IsNullOrWhiteSpace(oSearchFormate.PKField)) throw new Exception("更新时不能没有主键！");

                ShippingMarksModel shippingMarksModel = new ShippingMarksModel();
                shippingMarksModel.Id = customerAddressModel.Id;
                shippingMarksModel.Number = customerAddressModel.CustomerNumber;
                shippingMarksModel.ShipToAddr = customerAddressModel.Address;
                shippingMarksModel.ShipToState = customerAddressModel.State;
                shippingMarksModel.ShipToCity = customerAddressModel.City;
                shippingMarksModel.ShipToArea = customerAddressModel.Area;
                shippingMarksModel.ShipToContact = customerAddressModel.Contact;
                shippingMarksModel.ShipToCountry = customerAddressModel.CountryId;
                shippingMarksModel.ShipToEmail = customerAddressModel.Email;
                shippingMarksModel.ShipToPostCode = customerAddressModel.PostCode;
                shippingMarksModel.ShipToTel = customerAddressModel.Phone;
                shippingMarksModel.IsDefault = customerAddressModel.IsDefault;
                shippingMarksModel.Ticket = customerAddressModel.Ticket;
                shippingMarksModel.ReceveCompany = customerAddressModel.ReceveCompany;
                shippingMarksModel.type = customerAddressModel.type;
                shippingMarksModel.Street = customerAddressModel.Street;
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    result = WayBillDALHelper.ModifyShippingMarks(shippingMarksModel);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return result;
        }
        #endregion

        #region 删除客户地址 DeleteCustomerAddress

        /// <summary>
        /// 删除客户地址
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="customerAddressModel"></param>
        /// <returns></returns>
        public static bool DeleteCustomerAddress(UserSession userSession, CustomerAddressModel customerAddressModel)
        {
            bool result = false;
            try
            {
                // Deletes the shipping-mark row only when both FID and FCUSTOMERID match, so an Id
                // that belongs to another customer removes nothing and returns false. A null or
                // zero Id throws before connecting.
                if (customerAddressModel.Id == null || customerAddressModel.Id == 0) throw new Exception("删除不能没有主键！");
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    string strSql = string.Format($@"delete T_BD_SHIPPINGMARKS 
                                                                where  FID=@Id and FCUSTOMERID=@CustomerId;");
                    int iResult = conn.Execute(strSql, customerAddressModel);
                    result = iResult > 0 ? true : false;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return result;
        }
        #endregion

        #endregion

        #region  删除客户DeleteCustomer
        /// <summary>
        /// 删除客户
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="customerModel"></param>
        /// <returns></returns>
        public static bool DeleteCustomer(UserSession userSession, CustomerModel customerModel)
        {
            bool result = false;
            try
            {
                // Hard-deletes a customer that has no waybills and no uncancelled receipts, then
                // logs the deletion. A null or zero Id throws. Returns true when the row was
                // deleted.
                if (customerModel.Id == null || customerModel.Id == 0) throw new Exception("删除不能没有主键！");
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // Each branch of the union labels its rows, and the first row's label is used
                    // in the error message. Example: a customer with one waybill and no receipts
                    // fails with the waybill label.
                    string strSql = string.Format($@" select FCUSTOMERID,'运单' as Name from T_SAL_WAYBILL where  FCUSTOMERID = @Id
                                            union  select FCUSTOMERID,'充值' as Name from T_AR_RECEIPT where  FCUSTOMERID = @Id and FCANCELSTATUS=0  ;");
                    List<CustomerModel> customers = conn.Query<CustomerModel>(strSql, customerModel, null, true).ToList();//无需再事物里执行
                    if (customers.Count > 0)
                    {
                        throw new Exception($"该客户已经有{customers[0].Name}数据，不能删除");
                    }
                    // The delete runs outside any transaction, and the operation log that follows
                    // is written only after it has executed.
                    strSql = string.Format($@"delete T_BD_CUSTOMER  where  FID=@Id ;");
                    int iResult = conn.Execute(strSql, customerModel);
                    result = iResult > 0 ? true : false;
                    #region 记录操作日志

                    // The log text is the Id followed by the number and name when present.
                    // Example: Id 42, number C001 and name Test give "42,C001,Test".
                    string Message = customerModel.Id.ToString() + ",";
                    if (!string.IsNullOrWhiteSpace(customerModel.Number))
                    {
                        Message += customerModel.Number + ",";
                    }
                    if (!string.IsNullOrWhiteSpace(customerModel.Name))
                    {
                        Message += customerModel.Name;
                    }
                    // When the session carries no user (UserId 0 or less), the customer's own Id
                    // is written into the session and used as the acting user. With no session at
                    // all, the log uses the customer Id directly.
                    if (userSession != null && userSession.UserId <= 0)
                    {
                        userSession.UserId = Convert.ToInt64(customerModel.Id);
                    }
                    // WriteOperateLog receives neither the open connection nor a transaction here.
                    CommonDALHelper.WriteOperateLog(new OperationLogModel()
                    {
                        UserId = userSession != null ? userSession.UserId : Convert.ToInt64(customerModel.Id),
                        BillId = customerModel.Id,
                        TableName = DBTableName.Customer,
                        OperateDate = System.DateTime.Now.ToString(),
                        OperateType = OperationLogType.DelCustomer,
                        Contents = string.Format("删除客户{0}", Message),
                        JsonData = Newtonsoft.Json.JsonConvert.SerializeObject(customerModel),
                        Remarks = "",
                    }, null, null);
                    #endregion
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return result;
        }
        #endregion

        #region  客户注销LogoutCustomer
        /// <summary>
        /// 客户注销
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="customerModel"></param>
        /// <returns></returns>
        public static bool LogoutCustomer(UserSession userSession, CustomerModel customerModel)
        {
            // Deregisters a customer by moving its row into T_BD_CUSTOMER_LOGOUT: copy, delete,
            // then stamp FMODIFYDATE on the copy. It is refused while any of the customer's
            // waybills has a status other than WayBillStatus.Instock.
            bool result = false;
            try
            {
                if (customerModel.Id == null || customerModel.Id == 0) throw new Exception("删除不能没有主键！");
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // count() always yields one row, so QTY is 0 when no such waybills exist.
                    // Example: three waybills not in Instock produce a message that names 3.
                    string strSql = string.Format($@"select count(FId) QTY from T_SAL_WAYBILL where  FCUSTOMERID = @Id and FSTATUS<>@Status ;");
                    WayBillModel oWayBill = conn.QueryFirstOrDefault<WayBillModel>(strSql, new { Id = customerModel.Id, Status = WayBillStatus.Instock });//无需再事物里执行
                    if (oWayBill != null && oWayBill.QTY > 0)
                    {
                        throw new Exception($"您还有{oWayBill.QTY}个收货单没有完结,请联系客服处理");
                    }
                    // Copies the row with select *, so this relies on T_BD_CUSTOMER_LOGOUT having
                    // the same column layout as T_BD_CUSTOMER. The three statements run as one
                    // batch.
                    strSql = string.Format($@"insert T_BD_CUSTOMER_LOGOUT select * from T_BD_CUSTOMER where  FID = @Id;delete T_BD_CUSTOMER  where  FID=@Id;
                                                  update T_BD_CUSTOMER_LOGOUT set FMODIFYDATE=getdate() where FID = @Id;");
                    int iResult = conn.Execute(strSql, customerModel);
                    // Execute returns the rows affected across the whole batch, so the result is
                    // true if any statement touched a row.
                    result = iResult > 0 ? true : false;
                    #region 记录操作日志

                    string Message = customerModel.Id.ToString() + ",";
                    if (!string.IsNullOrWhiteSpace(customerModel.Number))
                    {
                        Message += customerModel.Number + ",";
                    }
                    if (!string.IsNullOrWhiteSpace(customerModel.Name))
                    {
                        Message += customerModel.Name;
                    }
                    // Same user fallback as DeleteCustomer: a session without a positive user id
                    // is given the customer Id.
                    if (userSession != null && userSession.UserId <= 0)
                    {
                        userSession.UserId = Convert.ToInt64(customerModel.Id);
                    }
                    CommonDALHelper.WriteOperateLog(new OperationLogModel()
                    {
                        UserId = userSession != null ? userSession.UserId : Convert.ToInt64(customerModel.Id),
                        BillId = customerModel.Id,
                        TableName = DBTableName.Customer,
                        OperateDate = System.DateTime.Now.ToString(),
                        OperateType = OperationLogType.DelCustomer,
                        Contents = string.Format("注销客户{0}", Message),
                        JsonData = Newtonsoft.Json.JsonConvert.SerializeObject(customerModel),
                        Remarks = "",
                    }, null, null);
                    #endregion
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return result;
        }
        #endregion

        #region 客户地址查询 QueryCustomerAddress
        /// <summary>
        /// 客户地址查询
        /// </summary>
        /// <param name="customerAddressModel"></param>
        /// <param name="userSession">可空</param>
        /// <returns></returns>
        public static List<V_CustomerAddressModel> QueryCustomerAddress(V_CustomerAddressModel customerAddressModel, UserSession userSession)
        {
            // Lists addresses from V_BD_CustomerAddress, ordered by Id and then by the default
            // flag. When Tag is '自提', a second query runs with the customer condition stripped,
            // and its rows are appended after the first result set.
            List<V_CustomerAddressModel> customers = new List<V_CustomerAddressModel>();
            try
            {
                string Contact = "";
                // Contact is taken out of the model before GetSearchFormate and matched below by
                // LIKE, with its quotes doubled.
                if (!string.IsNullOrWhiteSpace(customerAddressModel.Contact))
                {
                    Contact = customerAddressModel.Contact;
                    customerAddressModel.Contact = null;
                }
                SearchFormateModel oSearchFormate = CommonFunctionHelper.GetSearchFormate(customerAddressModel);
                string strQueryField = " 1=1 ";
                if (!string.IsNullOrWhiteSpace(oSearchFormate.PKField))
                {
                    strQueryField += $" and Id=@Id";
                }
                else if (!string.IsNullOrWhiteSpace(oSearchFormate.QueryField)) strQueryField += " and " + oSearchFormate.QueryField;
                if (!string.IsNullOrWhiteSpace(customerAddressModel.Keywords))
                {
                    // As in QueryCustomer, Keywords becomes a %pattern% inside the model. The
                    // keyword condition for the model's FormNO is appended through
                    // CommonDALHelper.GetKeywordsSearchCondition.
                    customerAddressModel.Keywords = string.Format($"%{customerAddressModel.Keywords}%");
                    string keywordssql = CommonDALHelper.GetKeywordsSearchCondition(customerAddressModel.FormNO, ref strQueryField);
                }
                if (!string.IsNullOrWhiteSpace(Contact))
                {
                    strQueryField = strQueryField + " and Contact like '%" + Contact.Replace("'", "''") + "%' ";
                }
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    //实现客户地址-->店铺地址 分表 获取客户地址
                    string strSql = string.Format($@"select ShipToArea,STREET,TYPE,Id,CustomerId,CustomerName,CustomerNumber,CountryId,CountryName,CountryNumber,Email,IsDefault
                                                                    ,State,City,Area, PostCode,Phone,Contact,Address,CreateDate,CountryNameEn,ReceveCompany
                                                                    from V_BD_CustomerAddress
                                                                where  {strQueryField} order by Id desc,IsDefault desc;");
                    // The first query always runs with the full condition, so with a Tag set the
                    // customer's own matching addresses come first in the list.
                    customers = conn.Query<V_CustomerAddressModel>(strSql, customerAddressModel, null, true).ToList();
                    //自提查询需要重新加载
                    if (!string.IsNullOrWhiteSpace(customerAddressModel.Tag) && customerAddressModel.Tag == "自提")
                    {
                        // The customer filter can only be removed when it appears in exactly this
                        // text. Any other spacing leaves it in place, and the second query returns
                        // rows still bound to the customer.
                        if (strQueryField.Contains("and CustomerId=@CustomerId"))
                        {
                            strQueryField = strQueryField.Replace("and CustomerId=@CustomerId", " ");
                        }
                        // The second select also returns Tag, which the first one does not.
                        strSql = string.Format($@"select ShipToArea,STREET,TYPE,Id,CustomerId,CustomerName,CustomerNumber,CountryId,CountryName,CountryNumber,Email,IsDefault
                                                                    ,State,City,Area, PostCode,Phone,Contact,Address,CreateDate,CountryNameEn,Tag,ReceveCompany
                                                                    from V_BD_CustomerAddress
                                                                where {strQueryField} order by Id desc,IsDefault desc;");
                        List<V_CustomerAddressModel> results = conn.Query<V_CustomerAddressModel>(strSql, customerAddressModel, null, true).ToList();
                        if (results != null) customers.AddRange(results);
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return customers;
        }
        #endregion

        #region 获取目的地市区 QueryKOLCity
        /// <summary>
        /// 获取目的地市
        /// </summary>
        /// <param name="_WayBillModelGroup"></param>
        /// <returns></returns>
        public static List<V_WayBillModelGroup> QueryKOLAddress(V_WayBillModelGroup _WayBillModelGroup)
        {
            // Lists groups from V_SAL_GROUP in GroupStatus.Untruncated status, newest Id first.
            // They are filtered by the model's fields, a partial city, an earliest end date, goods
            // natures and keywords.
            List<V_WayBillModelGroup> _WayBillModelGroups = new List<V_WayBillModelGroup>();
            try
            {
                string keyWord = "";
                // City, EndDate and GoodsNatureIds are moved out of the model so GetSearchFormate
                // does not see them. GoodsNatureIds is set to null even when it was already blank.
                if (!string.IsNullOrWhiteSpace(_WayBillModelGroup.City))
                {
                    keyWord = _WayBillModelGroup.City;
                    _WayBillModelGroup.City = null;
                }

                string endDate = "";
                if (!string.IsNullOrWhiteSpace(_WayBillModelGroup.EndDate))
                {
                    endDate = _WayBillModelGroup.EndDate;
                    _WayBillModelGroup.EndDate = null;
                }
                string goodsNatureIds = "";//要运输的商品
                if (!string.IsNullOrWhiteSpace(_WayBillModelGroup.GoodsNatureIds))
                {
                    goodsNatureIds = _WayBillModelGroup.GoodsNatureIds;
                }
                _WayBillModelGroup.GoodsNatureIds = null;

                SearchFormateModel oSearchFormate = CommonFunctionHelper.GetSearchFormate(_WayBillModelGroup);
                string strQueryField = " 1=1 ";
                // The status value comes from a constant, not from input, and this filter applies
                // to every call.
                strQueryField += $" and Status='{GroupStatus.Untruncated}' ";//未截关群才需要显示
                if (!string.IsNullOrWhiteSpace(oSearchFormate.PKField))
                {
                    strQueryField += $" and Id=@Id";
                }
                else if (!string.IsNullOrWhiteSpace(oSearchFormate.QueryField)) strQueryField += " and " + oSearchFormate.QueryField;
                if (!string.IsNullOrWhiteSpace(keyWord))
                {
                    // The city is matched by LIKE with quotes doubled, because it is embedded in
                    // the SQL text.
                    strQueryField += $" and City like '%{keyWord.Replace("'", "''")}%' ";
                }
                if (!string.IsNullOrWhiteSpace(endDate))
                {
                    // DATEDIFF(dd,EndDate,x)<=0 keeps groups whose EndDate falls on or after the
                    // given day. Example: a group ending two days after the given day passes,
                    // while one ending a day before does not.
                    strQueryField += $" and DATEDIFF(dd,EndDate,'{endDate.Replace("'", "''")}')<=0 ";
                }
                if (!string.IsNullOrWhiteSpace(goodsNatureIds))//客户选择商品对应用
                {
                    // Each goods nature adds its own IN condition joined by AND, so a group's
                    // channel must be linked to every listed nature. Example: "3,5" requires
                    // T_BD_SHIPPINGCHANNEL_G rows for both 3 and 5.
                    string[] goodsNatures = goodsNatureIds.Split(',');
                    foreach (string goodsNature in goodsNatures)
                    {
                        strQueryField += $" and ShippingChannelId in (select FSHIPPINGCHANNELID  from T_BD_SHIPPINGCHANNEL_G where FGOODSNATUREID='{goodsNature.Replace("'", "''")}') ";
                    }
                }
                if (!string.IsNullOrWhiteSpace(_WayBillModelGroup.Keywords))
                {
                    _WayBillModelGroup.Keywords = string.Format($"%{_WayBillModelGroup.Keywords}%");
                    string keywordssql = CommonDALHelper.GetKeywordsSearchCondition(_WayBillModelGroup.FormNO, ref strQueryField);
                }
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    string strSql = string.Format($@"select Id,PortId,CountryName,CountryNumber,EndDate,CustomerId,KOLName,ShippingChannelId,
                                                  ShippingChannelName,Name,LineFeature,TimeLiness
                                                ,State,City,Area, PostCode,Tel,Contact,Addr,CreateDate,CountryNameEn,Address,Phone,CountryId
                                                                    from V_SAL_GROUP
                                                                where  {strQueryField} order by Id desc;");
                    _WayBillModelGroups = conn.Query<V_WayBillModelGroup>(strSql, _WayBillModelGroup, null, true).ToList();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return _WayBillModelGroups;
        }
        //根据客户设置的价格方案获取目的城市
        public static List<V_WayBillModelGroup> QueryKOLCity(V_WayBillModelGroup _WayBillModelGroup)
        {
            // Returns the distinct non-empty cities of groups active today whose CustomerId equals
            // the FCustomerId stored on this customer's T_BD_Customer row. A null model or a
            // missing or non-positive CustomerId returns an empty list without querying.
            List<V_WayBillModelGroup> _WayBillModelGroups = new List<V_WayBillModelGroup>();
            try
            {
                if (_WayBillModelGroup == null || _WayBillModelGroup.CustomerId == null || _WayBillModelGroup.CustomerId <= 0)
                {
                    return _WayBillModelGroups;
                }
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // A null BegDate counts as today, so groups without a start date qualify, and
                    // EndDate must be today or later.
                    string strSql = string.Format(@"select distinct City from V_SAL_GROUP
                                                where DATEDIFF(dd,isnull(BegDate,getdate()),getdate())>=0 and DATEDIFF(dd,EndDate,getdate())<=0 and isnull(City,'')<>''
                                                and CustomerId =(select FCustomerId from T_BD_CUstomer where FId=@CustomerId);");
                    _WayBillModelGroups = conn.Query<V_WayBillModelGroup>(strSql, _WayBillModelGroup, null, true).ToList();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return _WayBillModelGroups;
        }
        //获取全部目的地
        public static List<V_WayBillModelGroup> QueryGroupCity(V_WayBillModelGroup _WayBillModelGroup)
        {
            // Returns the same active-today city list as QueryKOLCity but across all groups. The
            // model is handed to Dapper although the SQL binds no parameters.
            List<V_WayBillModelGroup> _WayBillModelGroups = new List<V_WayBillModelGroup>();
            try
            {
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    string strSql = string.Format(@"select distinct City from V_SAL_GROUP
                                                where DATEDIFF(dd,isnull(BegDate,getdate()),getdate())>=0 and DATEDIFF(dd,EndDate,getdate())<=0 and isnull(City,'')<>'';");
                    _WayBillModelGroups = conn.Query<V_WayBillModelGroup>(strSql, _WayBillModelGroup, null, true).ToList();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return _WayBillModelGroups;
        }
        #endregion

        #region 获取客户余额 QueryCustomerBalance

        /// <summary>
        /// 获取客户余额 不带客户名称与账期
        /// </summary>
        /// <param name="v_CustomerBalanceModel"></param>
        /// <returns></returns>
        public static List<V_CustomerBalanceModel> QueryCustomerBalance_ALL(V_CustomerBalanceModel v_CustomerBalanceModel)
        {
            // Builds a per-customer balance summary. Each customer is joined to its balance in its
            // own currency and to its waybill fees, then grouped. NotPayment sums ActualPayment
            // minus WriteOffAmount over the fee rows. Example: fee rows of 100 paid and 60 written
            // off, and 50 and 50, give NotPayment 40 and WriteOffAmount 110. Customers with the
            // largest NotPayment come first.
            List<V_CustomerBalanceModel> customerBalances = new List<V_CustomerBalanceModel>();
            try
            {
                string strWhere = " 1=1 ";
                // SaleerId is used only when positive and is formatted into the SQL as a number,
                // while kws and Company are embedded with their quotes doubled.
                if (v_CustomerBalanceModel.SaleerId > 0)
                {
                    strWhere += $" and a.SaleerId={v_CustomerBalanceModel.SaleerId} ";
                }
                // kws matches either the name or the number. IsNullOrEmpty lets a whitespace-only
                // keyword through, and it is then matched literally.
                if (!string.IsNullOrEmpty(v_CustomerBalanceModel.kws))
                {
                    strWhere += $" and (a.Name like '%{v_CustomerBalanceModel.kws.Replace("'", "''")}%' or a.Number like '%{v_CustomerBalanceModel.kws.Replace("'", "''")}%') ";
                }
                if (!string.IsNullOrEmpty(v_CustomerBalanceModel.Company))
                {
                    strWhere += $" and a.Company= '{v_CustomerBalanceModel.Company.Replace("'", "''")}' ";
                }
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    string strSql = string.Format($@"select a.Id,a.Name,a.SaleerId,a.SaleerName,BalanceAmount,a.CurrencyName,
                                                sum(isnull(ActualPayment,0)-isnull(WriteOffAmount,0)) as  NotPayment, sum(isnull(WriteOffAmount,0)) as  WriteOffAmount 
                                                from V_BD_CUSTOMER a left join  V_BD_CustomerBalance b on a.id=b.Id and a.CurrencyId=b.CurrencyId
                                                left join V_SAL_WayBill_Fee c on a.id=c.CustomerId 
                                                where {strWhere} group by a.Id,a.Name,a.SaleerId,a.SaleerName,BalanceAmount,a.CurrencyName order by sum(isnull(ActualPayment,0)-isnull(WriteOffAmount,0)) desc ;");
                    customerBalances = conn.Query<V_CustomerBalanceModel>(strSql, v_CustomerBalanceModel, null, true).ToList();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return customerBalances;
        }

        /// <summary>
        /// 获取客户余额 不带客户名称与账期
        /// </summary>
        /// <param name="v_CustomerBalanceModel"></param>
        /// <returns></returns>
        public static List<V_CustomerBalanceModel> QueryCustomerBalance(V_CustomerBalanceModel v_CustomerBalanceModel)
        {
            // Computes the live balance per customer in the customer's own currency: audited,
            // uncancelled receipts minus write-offs that are not disabled, each sum defaulting to
            // 0. Example: receipts of 100 and 50 with one write-off of 30 give 120. Without an Id,
            // every customer is returned.
            List<V_CustomerBalanceModel> customerBalances = new List<V_CustomerBalanceModel>();
            try
            {
                // Only a null model throws; an empty Id is allowed and simply drops the filter.
                if (v_CustomerBalanceModel == null)
                {
                    throw new Exception("查询余额必须传入客户Id");
                }
                string strQueryField = " 1=1 ";
                // Id is a string on this model, so a blank or whitespace Id means all customers.
                if (!string.IsNullOrWhiteSpace(v_CustomerBalanceModel.Id))
                {
                    strQueryField += $" and t2.ID=@Id";
                }

                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    /*查询实时余额*/
                    string strSql = string.Format($@"select t2.ID as Id, t2.NAME as CustomerName,t2.NUMBER as CustomerNumber
                                    ,t2.CURRENCYID as CurrencyId,t3.FNAME as CurrencyName,t3.FNUMBER as CurrencyNumber,t3.FSYSMBOL as SysmBOL
                                    ,ISNULL((select SUM(re.FAMOUNT) from T_AR_RECEIPT re where re.FCUSTOMERID=t2.ID and re.FCURRENCYID=t2.CURRENCYID and re.FCANCELSTATUS=0 and re.FAUDITSTATUS=1),0)
                                    -ISNULL((select SUM(wc.FWRITEOFFAMOUNT) from T_AR_WRITEOFFRECORDS wc where wc.FCUSTOMERID=t2.ID and wc.FCURRENCYID=t2.CURRENCYID and isnull(wc.FDISABLESTATUS,0)=0),0) as BalanceAmount
                                    from  V_BD_CUSTOMER t2 inner join T_BD_CURRENCY t3 on t2.CURRENCYID=t3.FID
                                    where  {strQueryField} order by Id desc;");
                    // The inner join on T_BD_CURRENCY drops customers whose currency id has no
                    // currency row.
                    customerBalances = conn.Query<V_CustomerBalanceModel>(strSql, v_CustomerBalanceModel, null, true).ToList();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return customerBalances;
        }

        #endregion
        #region 客户操作日志
        public static List<V_OperationLogModel> QueryCustomerOperateLog(V_OperationLogModel v_OperationLogModel)
        {
            List<V_OperationLogModel> v_OperationLogModels = new List<V_OperationLogModel>();
            try
            {
                // Reads a customer's operation log, newest first. An Id of 0 throws rather than
                // returning every customer's entries.
                if (v_OperationLogModel.Id == 0) throw new Exception("传入的参数不对，Id不需要为空！");
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    string strSql = string.Format($@"select Id,OperaterName,OperateType,Contents,OperateDate
                                                                    from V_BD_CustomerOperationLog
                                                                    where Id=@Id
                                                                    order by OperateDate desc;");
                    v_OperationLogModels = conn.Query<V_OperationLogModel>(strSql, v_OperationLogModel, null, true).ToList();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return v_OperationLogModels;
        }

        #endregion

        #region 获取邀请的客户列表
        public static List<V_InvitedCustomersModel> QueryInvitedCustomers(V_InvitedCustomersModel v_InvitedCustomersModel)
        {
            List<V_InvitedCustomersModel> v_InvitedCustomersModels = new List<V_InvitedCustomersModel>();
            try
            {
                // With a primary key, returns the T_BD_Customer rows whose FCUSTOMERID equals that
                // Id, joined to V_BD_Customer for name, number and creation date. Otherwise
                // GetSearchFormate's conditions apply. Results are ordered by creation date,
                // newest first.
                SearchFormateModel oSearchFormate = CommonFunctionHelper.GetSearchFormate(v_InvitedCustomersModel);
                string strQueryField = " 1=1 ";
                if (!string.IsNullOrWhiteSpace(oSearchFormate.PKField))
                {
                    strQueryField += $" and a.FCUSTOMERID=@Id";
                }
                else if (!string.IsNullOrWhiteSpace(oSearchFormate.QueryField)) strQueryField += " and " + oSearchFormate.QueryField;
                if (!string.IsNullOrWhiteSpace(v_InvitedCustomersModel.Keywords))
                {
                    v_InvitedCustomersModel.Keywords = string.Format($"%{v_InvitedCustomersModel.Keywords}%");
                    // Here the keyword is bound as the @Keywords parameter rather than embedded,
                    // so no quote doubling is needed.
                    strQueryField += " and Name like @Keywords";
                }
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    string strSql = string.Format($@"select a.FId as Id,b.Id as CustomerId,b.Name as CustomerName,b.Number as CustomerNumber
                                                        ,b.CreateDate, a.FImageUrl
                                                from T_BD_Customer a left join V_BD_Customer b on a.FID=b.Id
                                                        where  {strQueryField} order by CreateDate desc;");
                    v_InvitedCustomersModels = conn.Query<V_InvitedCustomersModel>(strSql, v_InvitedCustomersModel, null, true).ToList();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return v_InvitedCustomersModels;
        }
        #endregion

        #region 获取返佣运单详情
        public static List<ReturnCommissionWaybillModel> QueryReturnCommissionWaybillInfo(ReturnCommissionWaybillModel returnCommissionWaybillModel)
        {
            // Lists receipts that are tied to an existing waybill, together with amount, rebate
            // price, currency symbol and all the waybill's columns. The status text in each row is
            // derived from FAUDITSTATUS.
            List<ReturnCommissionWaybillModel> returnCommissionWaybillModels = new List<ReturnCommissionWaybillModel>();
            try
            {
                string ReturnCommissionStatus = "";
                // The status filter is taken out of the model and mapped to FAUDITSTATUS: '已返佣' to
                // 1 and '待返佣' to 0. Any other text adds no status filter.
                if (!string.IsNullOrWhiteSpace(returnCommissionWaybillModel.ReturnCommissionStatus))
                {
                    ReturnCommissionStatus = returnCommissionWaybillModel.ReturnCommissionStatus;
                    returnCommissionWaybillModel.ReturnCommissionStatus = null;
                }
                SearchFormateModel oSearchFormate = CommonFunctionHelper.GetSearchFormate(returnCommissionWaybillModel);
                string strQueryField = " 1=1 ";
                if (!string.IsNullOrWhiteSpace(oSearchFormate.PKField))
                {
                    // A primary key filters by the receipt's FCUSTOMERID, not by the receipt's own
                    // id.
                    strQueryField += $" and a.FCUSTOMERID=@Id";
                }
                else if (!string.IsNullOrWhiteSpace(oSearchFormate.QueryField)) strQueryField += " and " + oSearchFormate.QueryField;
                if (!string.IsNullOrWhiteSpace(returnCommissionWaybillModel.Keywords))
                {
                    returnCommissionWaybillModel.Keywords = string.Format($"%{returnCommissionWaybillModel.Keywords}%");
                    strQueryField += " and Name like @Keywords";
                }
                if (!string.IsNullOrWhiteSpace(ReturnCommissionStatus))
                {
                    if (ReturnCommissionStatus=="已返佣")
                    {
                        strQueryField += " and a.FAUDITSTATUS=1 ";
                    }
                    else if (ReturnCommissionStatus == "待返佣")
                    {
                        strQueryField += " and a.FAUDITSTATUS=0 ";
                    }
                }
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    string strSql = string.Format($@"select FAMOUNT as ReturnCommissionAmount,case when FAUDITSTATUS=1 then '已返佣' else '待返佣' end as ReturnCommissionStatus,a.FREBATEPRICE as RebatePrice,
                                                   a.FCREATEDATE as CreateDate, c.FSysMBOL as SysMBOL, b.*
                                                  from T_AR_RECEIPT a   left join V_SAL_WayBill b on a.FWAYBILLID=b.Id 
                                                  left join T_BD_CURRENCY c on a.FCURRENCYID=c.FID 
                                                 where isnull(b.Id,0)>0 and {strQueryField} ");
                    returnCommissionWaybillModels = conn.Query<ReturnCommissionWaybillModel>(strSql, returnCommissionWaybillModel, null, true).ToList();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return returnCommissionWaybillModels;
        }
        #endregion

        #region 通过email查客户 QueryCustomerForEmail
        public static List<CustomerModel> QueryCustomerForEmailPwd(string key, string value)
        {
            // Finds customers whose column named by key equals value, returning only Id and
            // ForbidStatus. An empty list means no match.
            List<CustomerModel> customers = new List<CustomerModel>();
            try
            {
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    string column;
                    using (SqlCommandBuilder builder = new SqlCommandBuilder())
                    {
                        // QuoteIdentifier wraps the column name in brackets and doubles any
                        // closing bracket inside it. Example: key FEMAIL becomes [FEMAIL].
                        column = builder.QuoteIdentifier(key);
                    }
                    // The value is bound as @Value, so only the column name is placed in the SQL
                    // text.
                    string strSql = $"select FID as Id,FFORBIDSTATUS ForbidStatus from T_BD_Customer where   {column}=@Value";
                    customers = conn.Query<CustomerModel>(strSql, new { Value = value }, null, true).ToList();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return customers;
        }
        #endregion

        #region 获取老客户资料 QueryOldCustomer
        /// <summary>
        /// 获取老客户资料
        /// </summary>
        /// <param name="oldCustomerModel"></param>
        /// <returns></returns>
        public static List<OldCustomerModel> QueryOldCustomer(OldCustomerModel oldCustomerModel)
        {
            // Returns legacy customer records not yet marked '已修改', filtered by Id or by
            // GetSearchFormate's conditions, newest Id first. CheckCustomerNumber and
            // UpdateOldCustomer both depend on that status exclusion.
            List<OldCustomerModel> oldCustomers = new List<OldCustomerModel>();
            try
            {
                SearchFormateModel oSearchFormate = CommonFunctionHelper.GetSearchFormate(oldCustomerModel);
                string strQueryField = "  1=1 ";
                if (!string.IsNullOrWhiteSpace(oSearchFormate.PKField))
                {
                    strQueryField += $" and Id=@Id";
                }
                else if (!string.IsNullOrWhiteSpace(oSearchFormate.QueryField)) strQueryField += " and " + oSearchFormate.QueryField;
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // The inner query renames the F-prefixed columns, so the outer WHERE works on
                    // the aliased names such as Id, Number and Email.
                    string strSql = string.Format($@"select * from  (select Fid as  Id,FNumber as Number,FBalance as Balance,FUserType UserType,FReferences Reference,FCREATEDATE CreatDate,FEmail Email
                                                                    ,FStatus Status
                                                                    from T_BD_OldCustomer
                                                                where isnull(FStatus,'')<>'已修改') a where {strQueryField} order by Id desc;");
                    oldCustomers = conn.Query<OldCustomerModel>(strSql, oldCustomerModel, null, true).ToList();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return oldCustomers;
        }
        #endregion

        #region 用于开通账号自提地址选择 QueryDestination
        public static List<DestinationModel> QueryDestination(DestinationModel destinationModel)
        {
            // Builds a flat country, state and city tree of self-pickup destinations, with each
            // row carrying value, name and parent. Countries come from V_BD_SUPPORTINFO entries of
            // type 'ZCGJ' that have enabled-or-not self-pickup marks, with a null parent. States
            // are keyed by the smallest FId among their marks, with the country as parent. Cities
            // take their state's smallest FId as parent.
            List<DestinationModel> customers = new List<DestinationModel>();
            try
            {
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    string strSql = string.Format($@"select Id as value,Name as name,null as parent from V_BD_SUPPORTINFO where SupporInfoTypeNumber='ZCGJ' and ForbidStatus=0
                                                    and Id in (select distinct FSHIPTOCOUNTRY from T_BD_SHIPPINGMARKS  where FTAG='自提')
                                                union 
                                                select min(FId) as value,FSHIPTOSTATE name ,FSHIPTOCOUNTRY as parent  from T_BD_SHIPPINGMARKS 
                                                where FTAG='自提' and isnull(FSHIPTOSTATE,'')<>'' and FForbidStatus=0 group by FSHIPTOSTATE,FSHIPTOCOUNTRY
                                                union 
                                                select min(FId) as value,FSHIPTOCITY name ,b.value as parent  from T_BD_SHIPPINGMARKS a
                                                left join (select min(FId) as value,FSHIPTOSTATE name   from T_BD_SHIPPINGMARKS 
                                                where FTAG='自提' and isnull(FSHIPTOSTATE,'')<>'' and FForbidStatus=0 group by FSHIPTOSTATE) b
                                                on a.FSHIPTOSTATE=b.name where FTAG='自提' and isnull(FSHIPTOSTATE,'')<>'' and isnull(FSHIPTOCITY,'')<>'' 
                                                and FForbidStatus=0 group by FSHIPTOCITY,b.value;");
                    // No parameters are needed, so param is passed explicitly as null.
                    customers = conn.Query<DestinationModel>(strSql, param: null, null, true).ToList();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return customers;
        }
        #endregion

        #region 用于 修改销售员 CustomerRelateSaler
        public static bool CustomerRelateSaler(UserSession userSession, CustomerModel customerModel)
        {
            // Changes a customer's salesperson inside a transaction. The staff member must exist,
            // be enabled and hold a post numbered 'SALES'. The update stamps the session user as
            // modifier, and a log entry is written when a row changed. The commit runs whether or
            // not a row matched.
            bool result = false;
            IDbTransaction tran = null;
            try
            {
                // A null model, a null SaleerId or an Id of 0 throws before any connection is
                // opened.
                if (customerModel == null || customerModel.SaleerId == null || customerModel.Id == 0)
                {
                    throw new Exception(string.Format($"传入的参数不对，客户Id号和销售员Id必填! "));
                }
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (conn.State == System.Data.ConnectionState.Closed) conn.Open();
                    tran = conn.BeginTransaction();
                    string strSql = string.Format($@"select * from T_BD_STAFF a left join T_BD_STAFFPOST b on a.FID=b.FSTAFFID  
                                                    left join T_BD_SUPPORTINFO bs on bs.FID=b.FPOSTID
                                                    where bs.FNUMBER='SALES' and a.FID=@SaleerId and a.FFORBIDSTATUS=0;");
                    // QueryFirstOrDefault<long> reads the first column of the first matching row.
                    // No matching staff row yields 0 and throws with the salesperson name.
                    long Count = conn.QueryFirstOrDefault<long>(strSql, new { SaleerId = customerModel.SaleerId }, tran);
                    if (Count == 0)
                    {
                        throw new Exception($"销售员：{customerModel.SaleerName}不存在，请检查！");
                    }
                    strSql = string.Format($@"update T_BD_Customer set FSALEERID=@SaleerId,FMODIFIERID=@ModifierId,FMODIFYDATE=GETDATE() where FID = @Id ;");
                    int iResult = conn.Execute(strSql, new { SaleerId = Count, Id = customerModel.Id, ModifierId = userSession.UserId }, tran);
                    if (iResult > 0)
                    {
                        #region 记录操作日志
                        List<OperationLogModel> operationLogModels = new List<OperationLogModel>();
                        operationLogModels.Add(new OperationLogModel()
                        {
                            UserId = userSession.UserId,
                            BillId = customerModel.Id,
                            TableName = DBTableName.Customer,
                            OperateDate = System.DateTime.Now.ToString(),
                            OperateType = "修改销售员",
                            Contents = string.Format($"客户{customerModel.Id}修改销售员，销售员名称是{customerModel.SaleerName}"),
                            JsonData = Newtonsoft.Json.JsonConvert.SerializeObject(customerModel),
                            Remarks = "",
                        });
                        // The log is written on the same connection and transaction, so it commits
                        // or disappears together with the update.
                        CommonDALHelper.WriteOperateLog(operationLogModels, conn, tran);
                        #endregion

                    }
                    tran.Commit();
                    result = true;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return result;
        }
        /// <summary>
        /// 修改客户销售员 并更改运单销售员
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="customerModel"></param>
        /// <returns></returns>
        public static bool CustomerRelateSalerLog(UserSession userSession, CustomerModel customerModel)
        {
            // Applies the same checks and logging as CustomerRelateSaler, but the batch also
            // reassigns FSALERID on every waybill of the customer. Both updates share the
            // transaction, and iResult counts rows from both.
            bool result = false;
            IDbTransaction tran = null;
            try
            {
                if (customerModel == null || customerModel.SaleerId == null || customerModel.Id == 0)
                {
                    throw new Exception(string.Format($"传入的参数不对，客户Id号和销售员Id必填! "));
                }
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (conn.State == System.Data.ConnectionState.Closed) conn.Open();
                    tran = conn.BeginTransaction();
                    string strSql = string.Format($@"select * from T_BD_STAFF a left join T_BD_STAFFPOST b on a.FID=b.FSTAFFID  
                                                    left join T_BD_SUPPORTINFO bs on bs.FID=b.FPOSTID
                                                    where bs.FNUMBER='SALES' and a.FID=@SaleerId and a.FFORBIDSTATUS=0;");
                    long Count = conn.QueryFirstOrDefault<long>(strSql, new { SaleerId = customerModel.SaleerId }, tran);
                    if (Count == 0)
                    {
                        throw new Exception($"销售员：{customerModel.SaleerName}不存在，请检查！");
                    }
                    // The customer and waybill updates run as one batch in the same transaction,
                    // so either both are committed or neither is.
                    strSql = string.Format($@"update T_BD_Customer set FSALEERID=@SaleerId,FMODIFIERID=@ModifierId,FMODIFYDATE=GETDATE() where FID = @Id ;
                                           update T_SAL_WAYBILL set FSALERID=@SaleerId,FMODIFIERID=@ModifierId,FMODIFYDATE=GETDATE() where FCUSTOMERID = @Id ;");
                    int iResult = conn.Execute(strSql, new { SaleerId = Count, Id = customerModel.Id, ModifierId = userSession.UserId }, tran);
                    if (iResult > 0)
                    {
                        #region 记录操作日志
                        List<OperationLogModel> operationLogModels = new List<OperationLogModel>();
                        operationLogModels.Add(new OperationLogModel()
                        {
                            UserId = userSession.UserId,
                            BillId = customerModel.Id,
                            TableName = DBTableName.Customer,
                            OperateDate = System.DateTime.Now.ToString(),
                            OperateType = "修改销售员",
                            Contents = string.Format($"客户{customerModel.Id}修改销售员，销售员名称是{customerModel.SaleerName}"),
                            JsonData = Newtonsoft.Json.JsonConvert.SerializeObject(customerModel),
                            Remarks = "",
                        });
                        CommonDALHelper.WriteOperateLog(operationLogModels, conn, tran);
                        #endregion

                    }
                    tran.Commit();
                    result = true;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return result;
        }
        #endregion


        #region 修改客户 CustomerRelateCompany
        /// <summary>
        /// 修改客户
        /// </summary>
        /// <param name="customerModel"></param>
        /// <returns></returns>
        public static bool CustomerRelateCompany(UserSession userSession, CustomerModel customerModel)
        {
            // Moves a customer to another company inside a transaction. The company must exist
            // with FFORBIDSTATUS 0; the customer row then gets the new FCompany and a modifier
            // stamp. A log entry is written when a row changed, and the commit follows either way.
            bool result = false;
            IDbTransaction tran = null;
            try
            {
                if (customerModel == null || customerModel.Company == null || customerModel.Id == 0)
                {
                    throw new Exception(string.Format($"传入的参数不对，客户Id号和公司Id必填! "));
                }
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (conn.State == System.Data.ConnectionState.Closed) conn.Open();
                    tran = conn.BeginTransaction();
                    string strSql = string.Format($@"select * from T_BD_COMPANY a  where a.FID=@Company and FFORBIDSTATUS=0;");
                    // When no enabled company row exists, the read returns 0 and the method throws
                    // with CompanyName.
                    long Count = conn.QueryFirstOrDefault<long>(strSql, new { Company = customerModel.Company }, tran);
                    if (Count == 0)
                    {
                        throw new Exception($"公司：{customerModel.CompanyName}不存在，请检查！");
                    }
                    strSql = string.Format($@"update T_BD_Customer set FCompany=@Company,FMODIFIERID=@ModifierId,FMODIFYDATE=GETDATE()
                                                        where FID = @Id ;");
                    int iResult = conn.Execute(strSql, new { Company = Count, Id = customerModel.Id, ModifierId = userSession.UserId }, tran);
                    if (iResult > 0)
                    {
                        #region 记录操作日志
                        List<OperationLogModel> operationLogModels = new List<OperationLogModel>();
                        operationLogModels.Add(new OperationLogModel()
                        {
                            UserId = userSession.UserId,
                            BillId = customerModel.Id,
                            TableName = DBTableName.Customer,
                            OperateDate = System.DateTime.Now.ToString(),
                            OperateType = "修改所属公司",
                            Contents = string.Format($"客户{customerModel.Id}修改所属公司，所属公司名称是{customerModel.CompanyName}"),
                            JsonData = Newtonsoft.Json.JsonConvert.SerializeObject(customerModel),
                            Remarks = "",
                        });
                        CommonDALHelper.WriteOperateLog(operationLogModels, conn, tran);
                        #endregion
                    }
                    tran.Commit();
                    result = true;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return result;
        }
        /// <summary>
        /// 客户相关运单 所属公司更改
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="customerModel"></param>
        /// <returns></returns>
        public static bool CustomerRelateCompanyLog(UserSession userSession, CustomerModel customerModel)
        {
            // Works like CustomerRelateCompany, and also rewrites the company on the customer's
            // waybills, waybill fees, delivery-express rows and receipts. All five updates share
            // one batch and one transaction.
            bool result = false;
            IDbTransaction tran = null;
            try
            {
                if (customerModel == null || customerModel.Company == null || customerModel.Id == 0)
                {
                    throw new Exception(string.Format($"传入的参数不对，客户Id号和公司Id必填! "));
                }
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (conn.State == System.Data.ConnectionState.Closed) conn.Open();
                    tran = conn.BeginTransaction();
                    string strSql = string.Format($@"select * from T_BD_COMPANY a  where a.FID=@Company and FFORBIDSTATUS=0;");
                    long Count = conn.QueryFirstOrDefault<long>(strSql, new { Company = customerModel.Company }, tran);
                    if (Count == 0)
                    {
                        throw new Exception($"公司：{customerModel.CompanyName}不存在，请检查！");
                    }
                    strSql = string.Format($@"update T_BD_Customer set FCompany=@Company,FMODIFIERID=@ModifierId,FMODIFYDATE=GETDATE() where FID = @Id ;
                                           update T_SAL_WAYBILL set FCOMpanyId=@Company,FMODIFIERID=@ModifierId,FMODIFYDATE=GETDATE() where FCUSTOMERID = @Id ;
                                           update T_SAL_WAYBILL_fee set FCOMpanyId=@Company,FMODIFIERID=@ModifierId,FMODIFYDATE=GETDATE() where FCUSTOMERID = @Id ;
                                           update T_SAL_DELIVERYEXPRESS set FCOMpanyId=@Company,FMODIFIERID=@ModifierId,FMODIFYDATE=GETDATE() where FCUSTOMERID = @Id ;
                                           update T_AR_RECEIPT set FCOMpanyId=@Company,FMODIFIERID=@ModifierId,FMODIFYDATE=GETDATE() where FCUSTOMERID = @Id ;");
                    // iResult sums the rows changed across all five tables, so a change in any of
                    // them triggers the log entry.
                    int iResult = conn.Execute(strSql, new { Company = Count, Id = customerModel.Id, ModifierId = userSession.UserId }, tran);
                    if (iResult > 0)
                    {
                        #region 记录操作日志
                        List<OperationLogModel> operationLogModels = new List<OperationLogModel>();
                        operationLogModels.Add(new OperationLogModel()
                        {
                            UserId = userSession.UserId,
                            BillId = customerModel.Id,
                            TableName = DBTableName.Customer,
                            OperateDate = System.DateTime.Now.ToString(),
                            OperateType = "修改客户所属公司",
                            Contents = string.Format($"客户{customerModel.Id}修改所属公司及相关历史数据所属公司，所属公司名称是{customerModel.CompanyName}"),
                            JsonData = Newtonsoft.Json.JsonConvert.SerializeObject(customerModel),
                            Remarks = "",
                        });
                        CommonDALHelper.WriteOperateLog(operationLogModels, conn, tran);
                        #endregion
                    }
                    tran.Commit();
                    result = true;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return result;
        }
        #endregion

        #region 查询客户ID和客户代码查询 QueryCustomerNumber
        public static List<CustomerModel> QueryCustomerNumber(CustomerModel customerModel,UserSession userSession)
        {
            List<CustomerModel> customers = new List<CustomerModel>();
            try
            {
                // Looks a customer up by id or code interchangeably: each supplied value is
                // compared with Id as text and with Number, and all comparisons are ORed. Example:
                // Number " 1024 " gives CONVERT(varchar, Id)='1024' or Number='1024'. With neither
                // value set, the method throws.
                string strWhere = "";
                if (customerModel.Id > 0)
                {
                    // Id is numeric, so it is formatted as is. Number is trimmed and has its
                    // quotes doubled because it is embedded in the SQL.
                    strWhere += $" CONVERT(varchar, Id) = '{customerModel.Id}' or Number = '{customerModel.Id}'";
                }
                if (!string.IsNullOrWhiteSpace(customerModel.Number))
                {
                    // The " or" joiner is added only when the Id condition already exists, so a
                    // lone Number condition starts cleanly.
                    strWhere += (strWhere.Length > 0 ? " or" : "") + $" CONVERT(varchar, Id) = '{ customerModel.Number.Trim().Replace("'", "''")}' or Number = '{customerModel.Number.Trim().Replace("'", "''")}'";
                }
                if (string.IsNullOrWhiteSpace(strWhere))
                {
                    throw new Exception("请客户Id或客户代码后，再查询");
                }

                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // Unlike the other customer selects, this one also returns rebates, token,
                    // third-party ids, exchange rates and several columns with non-ASCII names.
                    string strSql = string.Format($@"select Id,Number,Name,Tel,Address,WeiXinNO,ImageUrl,CurrencyId,CurrencyName,SysMBOL,SaleerId,SaleerName,Remarks,AdditionCoefficient,Email,SchemeId,SchemeName
                                                   ,CompanyName,ForbidStatus,ForbidderName,Forbiddate,ModiferName,ModifyDate,CreaterName,CreateDate,IsLock,Consignees,Company,WeightRebate,VolumeRebate,Token 
                                                   ,OnlineCustomer ,Referrer,ReturnId ,ReturnName,AREACODE ,LineOpenId,TikTokOpenId,ThirdpartySsoType,MemberNumber,KOL,ShortCompanyName,身份证号,公司营业执照,账期
                                                    ,IsAgent ,OtherExchangeRMBRate,RMBExchangeOtherRate,ISSHOWVLOUNM           
                                                            from V_BD_Customer  where  {strWhere}  order by Id desc;");
                    customers = conn.Query<CustomerModel>(strSql, customerModel, null, true).ToList();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return customers;
        }
        #endregion
    }
}
