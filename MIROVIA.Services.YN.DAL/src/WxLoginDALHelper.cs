/*
 * Turns a WeChat sign-in into a row of T_BD_CUSTOMER and returns that customer with an encrypted
 * session token. The sign-in can come from a mini-program code, an official-account OAuth code, a
 * PC QR-scan code, or an account/password binding. The login methods first get an openid from the
 * WeChat helpers. They then look the customer up by openid, and some of them also by unionid. When
 * nothing matches they insert a new customer with the shared insert-builder pattern, or they
 * update an existing row. WxGzhLogin, BindWxGzhLogin and WxPcLogin then reload the row from
 * V_BD_Customer, reject forbidden accounts, and DES-encrypt a serialized UserSession into
 * model.Token. WithoutSecrets strips credential fields from the request model before it reaches
 * logs. Each method works on its own SqlConnection, and the only shared state is the static
 * logger.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using MIROVIA.Services.YN.Model;
using MIROVIA.Services.YN.Library;
using Dapper;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ThoughtWorks.QRCode.Codec;
using System.Web.Security;
using NPOI.HPSF;

namespace MIROVIA.Services.YN.DAL
{
    /// <summary>
    /// Holds no instance state, and every member is static. Calls share nothing but the logger, and
    /// each database step inside a method uses that method's own using-scoped connection.
    /// </summary>
    public class WxLoginDALHelper
    {
        /// <summary>
        /// Resolved once by the name "logger", so output goes wherever the log4net configuration
        /// routes that name. Several methods log whole customer lists and models through it.
        /// </summary>
        static ILog logger = LogManager.GetLogger("logger");

        /// <summary>
        /// 去掉密码、密钥等敏感字段后的日志内容
        /// </summary>
        /// <param name="wxAccessTokenModel"></param>
        /// <returns></returns>
        private static string WithoutSecrets(WeiXinAccessTokenModel wxAccessTokenModel)
        {
            // JObject.FromObject builds a separate JSON tree from the model's members. Removing
            // properties below changes only this tree, never the caller's object.
            JObject json = JObject.FromObject(wxAccessTokenModel);
            // Only these four names are dropped, so fields such as Code, openid, Email or nickName
            // stay in the output. The names must match the serialized member names exactly, e.g.
            // "access_token" and not "AccessToken".
            foreach (string name in new[] { "Pwd", "Secret", "access_token", "SessionKey" })
            {
                JProperty property = json.Property(name);
                // Property returns null when the name is absent, so a model that lacks one of
                // these members is handled without error.
                if (property != null)
                {
                    property.Remove();
                }
            }
            // Formatting.None keeps the result on one line, so it fits a single log entry or a
            // JsonData column.
            return json.ToString(Formatting.None);
        }

        /// <summary>
        /// 微信一键授权登录
        /// </summary>
        /// <param name="wxAccessTokenModel"></param>
        /// <returns></returns>
        public static CustomerModel WxLogin(WeiXinAccessTokenModel wxAccessTokenModel)
        {
            // Starts empty. It is either replaced by the single matched row or filled field by
            // field when a new customer is registered.
            CustomerModel model = new CustomerModel();
            //用户code 获取  openid
            WeiXinAuthorize loginInfo = new WeiXinAuthorize(wxAccessTokenModel.Code, "", wxAccessTokenModel.Appid, wxAccessTokenModel.Secret, wxAccessTokenModel.access_token);

            // The code-to-openid exchange happens inside the WeiXinAuthorize constructor, and a
            // blank openId is treated as failure. The failure is written to the operation log with
            // the code and a redacted copy of the request, and then the method aborts with an
            // exception.
            if (string.IsNullOrWhiteSpace(loginInfo.openId))
            {
                OperationLogModel log1 = new OperationLogModel();
                log1.OperateDate = DateTime.Now.ToString();
                log1.OperateType = "微信登录";
                log1.Contents = "微信登陆失败";
                log1.Remarks = "登录Code为:" + wxAccessTokenModel.Code;
                // Redacted, so the secret, access token, password and session key are not stored
                // in the operation log.
                log1.JsonData = WithoutSecrets(wxAccessTokenModel);
                CommonDALHelper.WriteOperateLog(log1, null, null);
                throw new Exception("微信授权登录失败！请重新授权！");
            }
            using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
            {
                List<CustomerModel> accountList = new List<CustomerModel>();

                // The aliases map T_BD_CUSTOMER columns onto CustomerModel properties for Dapper.
                // Only these six fields are loaded, so an existing customer's model has no
                // Company, Tel or other columns.
                string sql = string.Format(@"SELECT FID as Id,FOPENID as OpenId,FNAME as Name,FFORBIDSTATUS ForbidStatus,FNUMBER as Number,FSALEERID as SaleerId from T_BD_CUSTOMER where FOPENID=@OpenId ;");

                // The positional arguments are no transaction, buffered = true, and the default
                // timeout and command type. The openid is sent as a parameter, not spliced into
                // the text.
                accountList = conn.Query<CustomerModel>(sql, new { OpenId = loginInfo.openId }, null, true, null, null).ToList();

                // Exactly one match logs in as that customer, and zero matches register a new one.
                // More than one row with the same openid falls to the final else and is refused.
                if (accountList.Count() == 1)
                {
                    model = accountList[0];
                    // The forbidden flag is the string "1". Any other value, including null, is
                    // let through.
                    if (accountList[0].ForbidStatus == "1")
                    {
                        throw new Exception("系统已经禁用你的微信！");
                    }
                }
                else if (accountList.Count() < 1)
                {
                    // For a new customer the identity comes from WeChat (openid and session key),
                    // while the display name is the nickName sent by the client.
                    model.OpenId = loginInfo.openId;
                    model.Name = wxAccessTokenModel.nickName;
                    model.SessionKey = loginInfo.SessionKey;
                    // Every self-registered customer gets CreaterId 1.
                    model.CreaterId = 1;
                    // Convert.ToInt32 turns a null string into 0, so a missing SaleerId reaches
                    // the fallback below. A non-numeric string throws FormatException instead.
                    model.SaleerId = Convert.ToInt32(wxAccessTokenModel.SaleerId);
                    // SaleerId is nullable. When it is null or not positive, the company's default
                    // salesperson is used, found with QueryCompany by the id in model.Company.
                    if (model.SaleerId == null || model.SaleerId <= 0)
                    {
                        List<V_CompanyInfoModel> vlist = BaseDataDALHelper.QueryCompany(new V_CompanyInfoModel
                        {
                            Id = Convert.ToInt32(model.Company)
                        }, null);
                        if (vlist.Count > 0)
                        {
                            model.SaleerId = vlist[0].SalerId;
                        }
                    }
                    bool istrue = false;
                    // Copied only when non-blank; otherwise the property keeps its default value.
                    if (!string.IsNullOrWhiteSpace(wxAccessTokenModel.CustomerId))
                    {
                        model.CustomerId = wxAccessTokenModel.CustomerId;
                    }
                    try
                    {
                        // New accounts get the MD5 string of a fixed initial password in Pwd.
                        model.Pwd = EncryDecryHelper.MD5ToString("888888");
                        // The customer number is generated from the salesperson id, with 0 passed
                        // when none was found.
                        model.Number = CommonDALHelper.GetCustomerNumber(model.SaleerId ?? 0);
                        // GetSearchFormate builds the column list and matching value list from the
                        // model. A null result means there is nothing to insert and aborts the
                        // registration.
                        var paraFormate = CommonFunctionHelper.GetSearchFormate<CustomerModel>(model);
                        if (paraFormate == null) throw new Exception("插入内容不能为空！");
                        // The INSERT and SCOPE_IDENTITY() run as one batch on the same connection,
                        // so the returned value is the identity created by this insert. Dapper
                        // binds the model's properties to the parameters in InsertValue.
                        sql = string.Format(@"insert T_BD_CUSTOMER {0}
                                                            values {1};SELECT SCOPE_IDENTITY();", paraFormate.InsertField, paraFormate.InsertValue);
                        int id = conn.QueryFirstOrDefault<int>(sql, model);
                        // A result of 0 (no identity returned) leaves model.Id at its default, and
                        // the login still continues to token creation.
                        istrue = id > 0;
                        if (istrue)
                        {
                            model.Id = id;
                        }
                    }
                    catch (Exception ex)
                    {
                        throw ex;
                    }

                    // The session key was needed only for the insert, and it is blanked before the
                    // model is returned.
                    model.SessionKey = "";
                }
                else
                {
                    // Reached only when two or more customers share the openid.
                    throw new Exception("微信授权登录失败！");
                }
            }
            //生成token
            UserSession ses = new UserSession();
            // The token payload is user id, name, login time and the fixed login type. It is
            // serialized to JSON and DES-encrypted with LoginContextEncryKey.ExternalKey, so
            // whatever reads the token must decrypt it with the same key.
            ses.UserId = Convert.ToInt32(model.Id);
            ses.UserName = model.Name;
            // The login time is the server's local clock; the Convert call leaves the value
            // unchanged.
            ses.LoginDate = Convert.ToDateTime(DateTime.Now);
            ses.LoginType = "小程序";
            model.Token = EncryDecryHelper.DESEncrypt(JsonConvert.SerializeObject(ses), LoginContextEncryKey.ExternalKey); ;
            return model;
        }
        /// <summary>
        /// 微信授权登录
        /// </summary>
        /// <param name="wxAccessTokenModel"></param>
        /// <returns></returns>
        public static CustomerModel WxGzhLogin(WeiXinAccessTokenModel wxAccessTokenModel, UserSession userSession)
        {
            CustomerModel model = new CustomerModel();

            V_CompanyInfoModel companyInfo = new V_CompanyInfoModel();
            // The official-account credentials come from the cached settings of the requested
            // company and override any Appid or Secret the client sent. companyInfo is also the
            // fallback source for price scheme and currency later on.
            companyInfo = CommonCache.GetCompanyInfo(wxAccessTokenModel.Company);
            wxAccessTokenModel.Appid = companyInfo.GzhAppid;
            wxAccessTokenModel.Secret = companyInfo.GzhAppKey;

            // Cleared first so that an openid sent by the client is never used. Only the openid
            // returned by the code exchange counts.
            wxAccessTokenModel.openid = null;
            // The exchange runs only when the code and both credentials are present. Otherwise
            // openid stays null.
            if (!string.IsNullOrWhiteSpace(wxAccessTokenModel.Code) && !string.IsNullOrWhiteSpace(wxAccessTokenModel.Appid) && !string.IsNullOrWhiteSpace(wxAccessTokenModel.Secret))
            {

                AccessToken accessToken = WxCode.GetGzhAccessToken(wxAccessTokenModel.Appid, wxAccessTokenModel.Secret, wxAccessTokenModel.Code);
                wxAccessTokenModel.access_token = accessToken.Access_token;
                wxAccessTokenModel.openid = accessToken.openid;
            }
            logger.Info("登录授权，获取Token成功");
            // A missing openid is fatal except for mini-program logins (type "小程序"). Those can
            // still be matched by APPOPENID below.
            if (string.IsNullOrWhiteSpace(wxAccessTokenModel.openid) && wxAccessTokenModel.type != "小程序")
            {
                throw new Exception("微信授权登录失败！请重新授权！");
            }
            using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
            {
                List<CustomerModel> accountList = new List<CustomerModel>();

                string strOpenid = "";
                // Mini-program lookups also match FAPPOPENID. Example: openid null and APPOPENID
                // "x" give FOPENID=NULL or FAPPOPENID='x', and only the second term can match,
                // because = NULL is never true in SQL Server's default null handling.
                if (wxAccessTokenModel.type == "小程序")
                {
                    strOpenid = " or FAPPOPENID=@AppOpenId";
                }
                // Only the id is read here; the full record comes from V_BD_Customer after the
                // branches.
                string sql = string.Format(@"SELECT FID as Id from T_BD_CUSTOMER where FOPENID=@OpenId " + strOpenid + ";");

                // Both parameters are always sent. The query text uses @AppOpenId only when the
                // mini-program clause was appended.
                accountList = conn.Query<CustomerModel>(sql, new { OpenId = wxAccessTokenModel.openid, AppOpenId = wxAccessTokenModel.APPOPENID }, null, true, null, null).ToList();
                // Set to "1" only when a new customer is actually inserted. It ends up in
                // model.IsFirst, so callers can tell a first login apart.
                string firststr = "";
                logger.Info("登录授权，查询客户Id成功" + StringUtils.JsonToString(accountList));
                // No match: the WeChat profile is fetched, and the openid is either attached to an
                // existing customer with the same unionid or a new customer is registered.
                if (accountList.Count() < 1)
                {

                    //获取用户信息
                    WeiXinAccessTokenModel userInfo = WxCode.GetUserInfo(wxAccessTokenModel.access_token, wxAccessTokenModel.openid);

                    // Profile values take priority. The client's nickname and avatar are kept only
                    // where WeChat returns null.
                    wxAccessTokenModel.nickName = userInfo.nickName ?? wxAccessTokenModel.nickName;
                    wxAccessTokenModel.avatarUrl = userInfo.headimgurl ?? wxAccessTokenModel.avatarUrl;

                    // A trailing "132" on the avatar URL is replaced with "0". For example,
                    // ".../abc/132" becomes ".../abc/0", and other URLs are left alone.
                    if (wxAccessTokenModel.avatarUrl != null && wxAccessTokenModel.avatarUrl.EndsWith("132"))
                    {
                        wxAccessTokenModel.avatarUrl = wxAccessTokenModel.avatarUrl.Substring(0, wxAccessTokenModel.avatarUrl.Length - 3) + "0";
                    }

                    // Scheme and currency start from the login company and may be replaced further
                    // down by the company resolved for the salesperson or referrer.
                    model.SchemeId = companyInfo.SchemeId;
                    model.CurrencyId = companyInfo.CurrencyId;
                    model.OpenId = wxAccessTokenModel.openid;
                    model.APPOPENID = wxAccessTokenModel.APPOPENID;
                    model.Name = wxAccessTokenModel.nickName;
                    model.CreaterId = 1;
                    model.ImageUrl = wxAccessTokenModel.avatarUrl;
                    // As in WxLogin, a null SaleerId becomes 0 and a non-numeric one throws.
                    model.SaleerId = Convert.ToInt32(wxAccessTokenModel.SaleerId);
                    model.UnionId = userInfo.unionid;
                    // The unionid lookup runs for official-account logins unless the session's
                    // LoginCompany equals the one name tested here. When it is skipped,
                    // accountList is still the empty openid result, so a new customer is inserted.
                    if (userSession.LoginCompany != "大猫" && wxAccessTokenModel.type != "小程序")
                    {
                        sql = string.Format(@"SELECT FID as Id from T_BD_CUSTOMER where FUNIONID=@UnionId ;");
                        accountList = conn.Query<CustomerModel>(sql, new { UnionId = userInfo.unionid }, null, true, null, null).ToList();
                    }
                    // A unionid match means the person already exists as a customer. Only Id,
                    // OpenId and IsUpdate "1" are sent to ModifyCustomer, and no insert happens.
                    // The reload later uses accountList[0].Id, which is this matched row.
                    if(accountList.Count() > 0 && wxAccessTokenModel.type != "小程序")
                    {
                        CustomerModel model1 = new CustomerModel();
                        model1.Id = accountList[0].Id;
                        model1.OpenId = wxAccessTokenModel.openid;
                        model.Id = accountList[0].Id;
                        model1.IsUpdate = "1";
                        logger.Info("登录授权，查询修改客户信息 " + StringUtils.JsonToString(accountList));
                        bool isTrue = CustomerDALHelper.ModifyCustomer(model1);
                    }
                    else
                    {
                        // New customer. accountList is always empty on entry here: mini-program
                        // logins skip the unionid query, and official-account logins reach this
                        // branch only when it found nothing.
                        bool istrue = false;
                        try
                        {
                            logger.Info("登录授权添加新客户开始，查询客户Id成功" + StringUtils.JsonToString(accountList));
                            model.Pwd = EncryDecryHelper.MD5ToString("888888");
                            model.IsUpdate = "1";
                            // Company starts as the login company. It is replaced below by the
                            // referrer's company, or by the salesperson's first company when a
                            // salesperson id was supplied.
                            model.Company = wxAccessTokenModel.Company;
                            if (wxAccessTokenModel.type == "小程序")
                            {
                                model.APPOPENID = wxAccessTokenModel.APPOPENID;
                                model.Remarks = "微信小程序";
                            }
                            else
                            {
                                model.Remarks = "微信公众号用户";
                            }
                            
                            // valiModel stays an empty model unless a referrer CustomerId is
                            // given. If that id matches no row, FirstOrDefault returns null.
                            CustomerModel valiModel = new CustomerModel();
                            if (!string.IsNullOrWhiteSpace(wxAccessTokenModel.CustomerId))
                            {
                                model.CustomerId = wxAccessTokenModel.CustomerId;
                                // Reads the referrer's salesperson, company and discount settings,
                                // aliased onto CustomerModel properties.
                                valiModel = conn.Query<CustomerModel>("select FSALEERID as SaleerId,FCOMPANY as Company,FREFERENCEPROGRAMME REFERENCEPROGRAMME,FFORREFERRERDISCOUNT FORREFERRERDISCOUNT from T_BD_CUSTOMER where FID=@CustomerId", new { CustomerId = wxAccessTokenModel.CustomerId }).FirstOrDefault();
                            }

                            // With no positive SaleerId, a referrer supplies both salesperson and
                            // company; without a referrer, the company's default salesperson is
                            // used when it is positive. With a positive SaleerId, the company is
                            // taken from that staff member instead.
                            if (model.SaleerId == null || model.SaleerId <= 0)
                            {
                                int salerId = 0;
                                if (!string.IsNullOrWhiteSpace(wxAccessTokenModel.CustomerId))
                                {
                                    model.SaleerId = valiModel.SaleerId;
                                    model.Company = valiModel.Company;
                                }
                                else
                                {
                                    List<V_CompanyInfoModel> vlist = BaseDataDALHelper.QueryCompany(new V_CompanyInfoModel
                                    {
                                        Id = Convert.ToInt32(model.Company)
                                    }, null);
                                    if (vlist.Count > 0)
                                    {
                                        salerId = Convert.ToInt32(vlist[0].SalerId);
                                    }
                                }
                                // salerId is set only on the no-referrer path, so after the
                                // referrer path it stays 0 and the referrer's values are kept.
                                if (salerId > 0)
                                {
                                    model.SaleerId = salerId;
                                }
                            }
                            else
                            {
                                // NCompany can list several company ids separated by commas, and
                                // only the first is kept. For example, "12,15" becomes "12".
                                model.Company = conn.Query<string>(string.Format("select NCompany from V_BD_Staff where Id={0}", model.SaleerId)).FirstOrDefault();
                                model.Company = model.Company.Split(',')[0];
                            }

                            // A resolved company overrides the scheme and currency taken from the
                            // login company and also supplies ISSHOWVLOUNM. A blank company puts
                            // back the login company's scheme and currency.
                            if (!string.IsNullOrWhiteSpace(model.Company))
                            {
                                V_CompanyInfoModel Vm = CommonCache.GetCompanyInfo(model.Company);
                                model.SchemeId = Vm.SchemeId;
                                model.CurrencyId = Vm.CurrencyId;
                                model.ISSHOWVLOUNM = Vm.ISSHOWVLOUNM;
                            }
                            else
                            {
                                model.SchemeId = companyInfo.SchemeId;
                                model.CurrencyId = companyInfo.CurrencyId;
                            }
                            logger.Info(JsonConvert.SerializeObject("打印实体：" + valiModel));
                            // A positive FORREFERRERDISCOUNT on the referrer is copied into the
                            // new customer's REFERENCEPROGRAMME. Zero, null, or no referrer leaves
                            // it unset.
                            if (valiModel != null && valiModel.FORREFERRERDISCOUNT != null && valiModel.FORREFERRERDISCOUNT > 0)
                            {
                                model.REFERENCEPROGRAMME = valiModel.FORREFERRERDISCOUNT;
                            }
                            logger.Info("赋值后方法" + JsonConvert.SerializeObject(model));
                            // The deployment's company name decides numbering. For three names the
                            // number is set after the insert from the new id. All other names get
                            // GetCustomerNumber before the insert.
                            CompanyServerModel companyServerPara = CommonCache.GetSessionCompanyServer();
                            if (!companyServerPara.CompanyName.Contains("大猫") && !companyServerPara.CompanyName.Contains("启跑线") && !companyServerPara.CompanyName.Contains("泰祺"))
                            {
                                model.Number = CommonDALHelper.GetCustomerNumber(model.SaleerId ?? 0);
                            }
                            var paraFormate = CommonFunctionHelper.GetSearchFormate<CustomerModel>(model);
                            if (paraFormate == null) throw new Exception("插入内容不能为空！");
                            sql = string.Format(@"insert T_BD_CUSTOMER {0}
                                                            values {1};SELECT SCOPE_IDENTITY();", paraFormate.InsertField, paraFormate.InsertValue);
                            // Same one-batch insert and SCOPE_IDENTITY() read as in WxLogin; 0
                            // means no identity came back.
                            int id = conn.QueryFirstOrDefault<int>(sql, model);
                            istrue = id > 0;
                            if(istrue)
                            {
                                logger.Info("微信公众号注册，添加参数" + StringUtils.JsonToString(model) +"传入参数："+ WithoutSecrets(wxAccessTokenModel));
                            }
                            // For one deployment name the number is the company's FCOMPANYCODE
                            // followed by the new id. For example, code "AB" and id 1205 give
                            // "AB1205". Because of the LEFT JOIN, a company with no matching row
                            // yields NULL under SQL Server's default concatenation rules.
                            if (istrue && companyServerPara.CompanyName.Contains("大猫"))
                            {
                                sql = string.Format(@"update a set a.FNUMBER = b.FCOMPANYCODE + Convert(nvarchar(20), a.FID) from T_BD_CUSTOMER a left
                                join T_BD_COMPANY b on a.FCOMPANY = b.FID   where a.FID = {0};", id);
                                conn.QueryFirstOrDefault<int>(sql, null);
                            }
                            // For the other two names the number is the id as text. For example,
                            // id 1205 gives "1205".
                            if (companyServerPara.CompanyName.Contains("启跑线") || companyServerPara.CompanyName.Contains("泰祺"))
                            {
                                sql = string.Format(@"update a set a.FNUMBER = Convert(nvarchar(20), a.FID) from T_BD_CUSTOMER a where a.FID = {0};", id);
                                conn.QueryFirstOrDefault<int>(sql, null);
                            }
                            // mcStr1 records the gift-card outcome for the operation log. Any
                            // exception in the gift block is caught here, so card problems never
                            // undo the registration.
                            string mcStr1 = "";
                            try
                            {
                                //赠送客户
                                MemberCardInfoModel mcParaModel = new MemberCardInfoModel()
                                {
                                    Forfree = 1,
                                    ForbidStatus = "0",
                                    CompanyId = Convert.ToInt32(model.Company)
                                };
                                // Looks for active free cards (Forfree 1, ForbidStatus "0") of the
                                // customer's company. Only the first card returned is given, even
                                // when several qualify.
                                List<MemberCardInfoModel> giveMcardList = MemberCardInfoDALHelper.QueryMemberCard(mcParaModel, null);
                                if (giveMcardList != null && giveMcardList.Count > 0)
                                {
                                    //赠送会员卡
                                    MemberCardInfoModel queryModel = giveMcardList[0];
                                    CustomerMemberCardModel csModel = new CustomerMemberCardModel()
                                    {
                                        CustomerId = id,
                                        MemberCardId = queryModel.Id,
                                    };
                                    bool isFreeUpdate = MemberCardInfoDALHelper.GiveMemberCard(csModel);
                                    if (isFreeUpdate == false)
                                    {
                                        mcStr1 = "赠送会员卡:执行赠送免费会员卡失败，返回值false";
                                    }
                                    else
                                    {
                                        mcStr1 = "赠送会员卡：成功，客户ID：" + id + ",可赠送卡类型数量：" + giveMcardList.Count + "，卡片ID：" + queryModel.Id + "，名称：" + queryModel.Name;
                                    }
                                }
                                else
                                {
                                    mcStr1 = "赠送会员卡:未找到符合要求的免费会员卡";
                                }
                            }
                            catch (Exception ex)
                            {
                                mcStr1 = "赠送会员卡失败," + ex.Message;
                            }
                            // Only a successful insert is logged. The log entry is written on the
                            // same open connection and holds the model JSON plus the redacted
                            // request.
                            if (istrue)
                            {
                                CommonDALHelper.WriteOperateLog(new OperationLogModel()
                                {
                                    UserId = model.CreaterId,
                                    BillId = id,
                                    TableName = DBTableName.Customer,
                                    OperateDate = DateTime.Now.ToString(),
                                    OperateType = OperationLogType.membershipCard,
                                    Contents = string.Format("增加客户{0}；赠送会员卡结果：{1}", id, mcStr1),
                                    JsonData = JsonConvert.SerializeObject(model) + WithoutSecrets(wxAccessTokenModel)
                                }, conn, null);
                                // The new model becomes accountList[0], because the list was empty
                                // on entry. The reload below depends on this.
                                model.Id = id;
                                firststr = "1";
                                accountList.Add(model);
                            }
                        }
                        catch (Exception ex)
                        {
                            throw ex;
                        }

                    }
                    // Blanked before the model is replaced by the reload.
                    model.SessionKey = "";
                }
                else
                {
                    // Existing customer: mini-program logins refresh the avatar and name when
                    // values were supplied. Official-account logins change nothing here.
                    if (wxAccessTokenModel.type == "小程序")
                    {
                        string sqlstr = "";
                        if (!string.IsNullOrWhiteSpace(wxAccessTokenModel.avatarUrl))
                        {
                            sqlstr = sqlstr + " fImageUrl=@ImageUrl,";
                        }
                        if (!string.IsNullOrWhiteSpace(wxAccessTokenModel.nickName))
                        {
                            sqlstr = sqlstr + " FNAME=@Name,";
                        }
                        // Trim removes the trailing comma. For example, " fImageUrl=@ImageUrl,
                        // FNAME=@Name," becomes " fImageUrl=@ImageUrl, FNAME=@Name". An empty
                        // result means there is nothing to update.
                        sqlstr = sqlstr.Trim(',');
                        if(sqlstr != "")
                        {
                            // Only the first matched row is updated, even though the OR lookup can
                            // return several.
                            string modifysql = "update T_BD_CUSTOMER set " + sqlstr + " where fid=" + accountList[0].Id.ToString();
                            conn.Execute(modifysql, new { ImageUrl = wxAccessTokenModel.avatarUrl, Name = wxAccessTokenModel.nickName });
                        }
                       
                    }
                }
                logger.Info("登录成功，查询客户信息开始" + StringUtils.JsonToString(accountList));
                // Replaces the working model with the row from V_BD_Customer. Fields set during
                // registration but not selected here, such as Pwd, SessionKey and OpenId, are not
                // returned.
                string sql1 = string.Format(@"select APPOPENID,Id,Number,Name,Tel,Address,WeiXinNO,CurrencyId,CurrencyName,SaleerId,SaleerName,Remarks,AdditionCoefficient,Company
                                                                    ,ForbidStatus,ForbidderName,Forbiddate,ModiferName,ModifyDate,CreaterName,CreateDate,IsLock,Consignees
                                                                    ,ImageUrl,IsUpdate
                                                                    from V_BD_Customer
                                                                    where Id={0} order by Id desc;", accountList[0].Id);
                model = conn.Query<CustomerModel>(sql1).ToList()[0];
                logger.Info("登录成功，查询客户信息成功" + StringUtils.JsonToString(model));
                // The forbidden check runs after any insert or update, so a forbidden customer's
                // row may already have been modified.
                if (model.ForbidStatus == "1")
                {
                    throw new Exception("登录的微信已被系统禁用！");
                }
                model.IsFirst = firststr;

                UserSession ses = new UserSession();
                ses.UserId = Convert.ToInt32(model.Id);
                ses.UserName = model.Name;
                ses.LoginDate = Convert.ToDateTime(DateTime.Now);
                // Company may hold several comma-separated ids. The session gets the first as a
                // long and the whole list as AllCompany. For example, "12,15" gives Company 12 and
                // AllCompany "12,15", while a blank value gives 0 and "-1".
                string company = model.Company;
                long? companyId = 0;
                if (!string.IsNullOrWhiteSpace(company))
                {
                    companyId = Convert.ToInt64(company.Split(',').ToList().FirstOrDefault());
                }
                ses.Company = companyId;
                ses.AllCompany = string.IsNullOrWhiteSpace(company) ? "-1" : company;

                // Same DES-encrypted JSON session as in WxLogin, but it also carries the company
                // ids and has no LoginType.
                model.Token = EncryDecryHelper.DESEncrypt(JsonConvert.SerializeObject(ses), LoginContextEncryKey.ExternalKey); ;
            }

            return model;
        }
        /// <summary>
        /// 绑定公众号登录
        /// </summary>
        /// <param name="wxAccessTokenModel"></param>
        /// <returns></returns>
        public static CustomerModel BindWxGzhLogin(WeiXinAccessTokenModel wxAccessTokenModel,UserSession userSession = null)
        {
            CustomerModel model = new CustomerModel();
            using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
            {
               
                List<CustomerModel> accountList = new List<CustomerModel>();
                string sql = "";
                // For one company name the login value may also match FNAME; otherwise it must
                // match email or number. Email and Pwd are uppercased in C# and compared with
                // UPPER() of the number, name and password columns. FEMAIL has no UPPER(), so its
                // match depends on the column collation.
                if (userSession != null && !string.IsNullOrWhiteSpace(userSession.LoginCompany)&&userSession.LoginCompany == "银合")
                {
                     sql = @"select FID AS Id,FOPENID as OpenId from T_BD_CUSTOMER where (FEMAIL=@Email or UPPER(FNUMBER)=@Email or UPPER(FNAME)=@Email ) and UPPER(FPWD)=@Pwd";
                }
                else
                {
                     sql = @"select FID AS Id,FOPENID as OpenId from T_BD_CUSTOMER where (FEMAIL=@Email or UPPER(FNUMBER)=@Email ) and UPPER(FPWD)=@Pwd ";
                 
                }
                logger.Info("传入进来的信息" + WithoutSecrets(wxAccessTokenModel));
                // The client's Pwd must equal the stored FPWD value apart from letter case. No
                // hashing is applied here.
                accountList = conn.Query<CustomerModel>(sql, new { Email = wxAccessTokenModel.Email.ToUpper(), Pwd = wxAccessTokenModel.Pwd.ToUpper() }).ToList();
                logger.Info("查询出来的信息" + StringUtils.JsonToString(accountList));
                string firststr = "";
                // No match throws a wrong-credentials error. Otherwise the first account found is
                // the one bound and logged in.
                if (accountList.Count > 0)
                {
                    // WeChat binding is tried only when the account has no openid yet and a
                    // company is given. Accounts that are already bound go straight to the reload
                    // and token step.
                    if (string.IsNullOrWhiteSpace(accountList[0].OpenId))
                    {
                        if (!string.IsNullOrWhiteSpace(wxAccessTokenModel.Company))
                        {
                            V_CompanyInfoModel oCompany = new V_CompanyInfoModel();
                            oCompany = CommonCache.GetCompanyInfo(wxAccessTokenModel.Company);
                            wxAccessTokenModel.Appid = oCompany.GzhAppid;
                            wxAccessTokenModel.Secret = oCompany.GzhAppKey;

                            // The code exchange needs a code plus the company's appid and secret,
                            // as in WxGzhLogin. Without it openid keeps whatever value the request
                            // carried.
                            if (!string.IsNullOrWhiteSpace(wxAccessTokenModel.Code) && !string.IsNullOrWhiteSpace(wxAccessTokenModel.Appid) && !string.IsNullOrWhiteSpace(wxAccessTokenModel.Secret))
                            {
                                AccessToken accessToken = WxCode.GetGzhAccessToken(wxAccessTokenModel.Appid, wxAccessTokenModel.Secret, wxAccessTokenModel.Code);
                                wxAccessTokenModel.access_token = accessToken.Access_token;
                                wxAccessTokenModel.openid = accessToken.openid;
                            }
                            if (!string.IsNullOrWhiteSpace(wxAccessTokenModel.openid))
                            {
                                List<CustomerModel> idList = new List<CustomerModel>();
                                // Checks whether the WeChat openid already belongs to some
                                // customer, loading the fields that would move onto the account.
                                sql = string.Format(@"SELECT FID as Id,FOPENID AS OpenId,FPCOPENID AS PcOpenId,FUNIONID as UnionId,FImageUrl ImageUrl,FName as Name,FISUpdate as IsUpdate from T_BD_CUSTOMER where FOPENID=@OpenId;");
                                idList = conn.Query<CustomerModel>(sql, new { OpenId = wxAccessTokenModel.openid }).ToList();
                                // The openid is unused, so the profile is fetched and the method
                                // looks for a customer that shares the unionid.
                                if (idList.Count < 1)
                                {
                                    WeiXinAccessTokenModel userInfo = WxCode.GetUserInfo(wxAccessTokenModel.access_token, wxAccessTokenModel.openid);
                                    wxAccessTokenModel.nickName = userInfo.nickName;
                                    wxAccessTokenModel.avatarUrl = userInfo.headimgurl;
                                    int tempsaler;
                                    // A null or non-numeric SaleerId becomes "0", so the
                                    // Convert.ToInt32 below cannot throw.
                                    wxAccessTokenModel.SaleerId = ((wxAccessTokenModel.SaleerId != null && int.TryParse(wxAccessTokenModel.SaleerId, out tempsaler)) ? wxAccessTokenModel.SaleerId : "0");
                                    model.OpenId = wxAccessTokenModel.openid;
                                    model.Name = wxAccessTokenModel.nickName;
                                    model.CreaterId = 1;
                                    model.ImageUrl = wxAccessTokenModel.avatarUrl;
                                    model.SaleerId = Convert.ToInt32(wxAccessTokenModel.SaleerId);
                                    model.UnionId = userInfo.unionid;
                                    sql = string.Format(@"SELECT FID as Id,FPCOPENID AS PcOpenId,FUNIONID as UnionId,FImageUrl ImageUrl,FName as Name,FISUpdate as IsUpdate from T_BD_CUSTOMER where FUNIONID=@UnionId ;");
                                    List<CustomerModel> idList1 = new List<CustomerModel>(); 
                                    idList1 = conn.Query<CustomerModel>(sql, new { UnionId = userInfo.unionid }).ToList();
                                    if(userSession != null && userSession.LoginCompany=="大猫")//大猫在不同公司下，登录同一个微信号会被视为新建客户，但是登录其他公司下一样的OpenId与Unionid还没绑定公众号客户，0:默认无法查询绑定，那么就会报已有此客户信息
                                    {
                                        idList1 = null;
                                    }
                                    if (accountList[0].Id > 0 && idList1 != null && idList1.Count > 0&&idList1[0].IsUpdate=="1")//如果该Unionid已经有客户信息并且可修改 相互置换
                                    {
                                        // When deletion succeeds, the account row is updated
                                        // through ModifyCustomer with model. Model then carries
                                        // the openid, name, avatar, salesperson and unionid taken
                                        // from the profile.
                                        bool isDeleTrue = false;
                                        CustomerModel customermodel = new CustomerModel();
                                        customermodel.Id = idList1[0].Id;
                                        customermodel.OpenId = wxAccessTokenModel.openid;
                                        customermodel.PcOpenId = idList1[0].PcOpenId;
                                        customermodel.Name = idList1[0].Name;
                                        customermodel.ImageUrl = idList1[0].ImageUrl;
                                        customermodel.UnionId = idList1[0].UnionId;
                                        customermodel.IsUpdate = "0";
                                        customermodel.Remarks = "微信公众号用户";
                                        if (accountList[0].Id != idList1[0].Id)//如果是同一个客户不删除自己
                                        {
                                            try
                                            {
                                                // A failed delete is logged and swallowed.
                                                // isDeleTrue stays false, so the account is left
                                                // without the openid.
                                                isDeleTrue = CustomerDALHelper.DeleteCustomer(userSession,new CustomerModel { Id = idList1[0].Id });
                                            }
                                            catch (Exception ex)
                                            {
                                                model.Id = accountList[0].Id;
                                                logger.Info("微信公众号绑定老客户，删除客户失败" + StringUtils.JsonToString(ex));
                                            }
                                        }                                     
                                        // When the unionid row is the account itself, nothing is
                                        // deleted and isDeleTrue stays false, so no update is
                                        // written either.
                                        if (isDeleTrue)
                                        {
                                            if (isDeleTrue)
                                            {
                                                logger.Info("微信公众号绑定老客户，删除参数" + StringUtils.JsonToString(idList1[0]));
                                            }
                                            model.Id = accountList[0].Id;
                                            bool flag = CustomerDALHelper.ModifyCustomer(model);
                                            if (flag)
                                            {
                                                logger.Info("微信公众号绑定老客户，修改参数" + StringUtils.JsonToString(model) + "传入参数：" + WithoutSecrets(wxAccessTokenModel));
                                            }
                                        }
                                    }
                                    else
                                    {
                                        if (accountList[0].Id > 0 && (idList1 == null || idList1.Count <= 0)) //该客户没有这个unionId的公众号客户，就给他绑
                                        {
                                            model.Id = accountList[0].Id;
                                            // IsUpdate "0" is written together with the WeChat
                                            // fields.
                                            model.IsUpdate = "0";
                                            bool flag = CustomerDALHelper.ModifyCustomer(model);
                                        }
                                    }
                                }
                                else if (idList.Count > 0 && accountList.Count > 0 && idList[0].IsUpdate == "1")
                                {
                                    bool isDele = false;
                                    // When the openid row is already this account, nothing is
                                    // deleted and isDele stays false, so the method goes straight
                                    // on to login.
                                    if (accountList[0].Id > 0 && accountList[0].Id != idList[0].Id)//相同客户不删
                                    {
                                        try
                                        {
                                            isDele = CustomerDALHelper.DeleteCustomer(userSession, new CustomerModel { Id = idList[0].Id });
                                        }
                                        catch (Exception ex)
                                        {
                                            model.Id = accountList[0].Id;
                                            logger.Info("微信公众号绑定老客户，删除客户失败" + StringUtils.JsonToString(ex));
                                        }
                                    }
                                    if (isDele)
                                    {
                                        if (isDele)
                                        {
                                            logger.Info("微信公众号绑定老客户，删除客户参数" + StringUtils.JsonToString(idList[0]));
                                        }
                                        // Values come from the deleted row as read before
                                        // deletion, so they are still available for the update.
                                        model.Id = accountList[0].Id;
                                        model.OpenId = idList[0].OpenId;
                                        model.PcOpenId =idList[0].PcOpenId;
                                        model.Name = idList[0].Name;
                                        model.ImageUrl = idList[0].ImageUrl;
                                        model.UnionId = idList[0].UnionId;
                                        model.IsUpdate = "0";
                                        bool flag = CustomerDALHelper.ModifyCustomer(model);
                                        if (flag)
                                        {
                                            logger.Info("微信公众号绑定老客户，修改参数" + StringUtils.JsonToString(model) + "传入参数：" + WithoutSecrets(wxAccessTokenModel));
                                        }
                                    }                                    
                                }
                            }
                        }
                    }
                    //OpenId，openId为null会影响微信公众号的登录
                    string sql1 = string.Format(@"select Id,Number,Name,Tel,Address,WeiXinNO,CurrencyId,CurrencyName,SaleerId,SaleerName,Remarks,AdditionCoefficient,Company
                                                                        ,ForbidStatus,ForbidderName,Forbiddate,ModiferName,ModifyDate,CreaterName,CreateDate,IsLock,Consignees
                                                                        ,ImageUrl,IsUpdate
                                                                        from V_BD_Customer
                                                                        where Id={0} order by Id desc;", accountList[0].Id);
                    // The view row replaces model. OpenId is not selected, so the returned model
                    // has no openid even after a binding.
                    model = conn.Query<CustomerModel>(sql1).ToList()[0];
                    if (model.ForbidStatus == "1")
                    {
                        throw new Exception("登录的微信已被系统禁用！");
                    }
                    // firststr is never assigned in this method, so IsFirst is always empty here.
                    model.IsFirst = firststr;
                    //生成token
                    UserSession ses = new UserSession();
                    ses.UserId = Convert.ToInt32(model.Id);
                    ses.UserName = model.Name;
                    ses.LoginDate = Convert.ToDateTime(DateTime.Now);
                    // Same company split as WxGzhLogin: "12,15" gives Company 12 and AllCompany
                    // "12,15", and a blank value gives 0 and "-1".
                    string company = model.Company;
                    long? companyId = 0;
                    if (!string.IsNullOrWhiteSpace(company))
                    {
                        companyId = Convert.ToInt64(company.Split(',').ToList().FirstOrDefault());
                    }
                    ses.Company = companyId;
                    ses.AllCompany = string.IsNullOrWhiteSpace(company) ? "-1" : company;

                    model.Token = EncryDecryHelper.DESEncrypt(JsonConvert.SerializeObject(ses), LoginContextEncryKey.ExternalKey); ;
                }
                else
                {
                    // Raised both for unknown accounts and for wrong passwords, with the same
                    // message.
                    throw new Exception("账号密码不正确");
                }
            }
            return model;
        }
        /// <summary>
        /// 微信授权登录扫二维
        /// </summary>
        /// <param name="wxAccessTokenModel"></param>
        /// <returns></returns>
        public static CustomerModel WxPcLogin(WeiXinAccessTokenModel wxAccessTokenModel)
        {
            CustomerModel model = new CustomerModel();

            // PC QR login uses the app id and secret from WxPayConfig rather than a company's
            // official-account settings. The exchange goes through the same GetGzhAccessToken
            // helper.
            wxAccessTokenModel.Appid = WxPayConfig.GetConfig().GetAppID_PC();
            wxAccessTokenModel.Secret = WxPayConfig.GetConfig().GetAppSecret_PC();

            // Cleared so that only the openid from the exchange can be used.
            wxAccessTokenModel.openid = null;
            if (!string.IsNullOrWhiteSpace(wxAccessTokenModel.Code))
            {

                AccessToken accessToken = WxCode.GetGzhAccessToken(wxAccessTokenModel.Appid, wxAccessTokenModel.Secret, wxAccessTokenModel.Code);
                wxAccessTokenModel.access_token = accessToken.Access_token;
                wxAccessTokenModel.openid = accessToken.openid;
                // The unionid from the token response is kept only when it is non-blank. Otherwise
                // whatever unionid the request carried is used in the lookup below.
                if (!string.IsNullOrWhiteSpace(accessToken.unionid))
                {
                    wxAccessTokenModel.unionid = accessToken.unionid;
                }
            }
            if (string.IsNullOrWhiteSpace(wxAccessTokenModel.openid))
            {
                throw new Exception("微信授权登录失败！请重新授权！");
            }
            using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
            {
                List<CustomerModel> accountList = new List<CustomerModel>();

                // PC logins are matched on FPCOPENID, a separate column from the official-account
                // FOPENID.
                string sql = string.Format(@"SELECT FID as Id from T_BD_CUSTOMER where FPCOPENID=@OpenId ;");

                accountList = conn.Query<CustomerModel>(sql, new { OpenId = wxAccessTokenModel.openid }).ToList();

                if (accountList.Count() < 1)
                {
                    //获取用户信息
                    WeiXinAccessTokenModel userInfo = WxCode.GetUserInfo(wxAccessTokenModel.access_token, wxAccessTokenModel.openid);

                    // Unlike WxGzhLogin, profile values overwrite the client's values even when
                    // they are null.
                    wxAccessTokenModel.nickName = userInfo.nickName;
                    wxAccessTokenModel.avatarUrl = userInfo.headimgurl;

                    model.PcOpenId = wxAccessTokenModel.openid;
                    model.Name = wxAccessTokenModel.nickName;
                    model.CreaterId = 1;
                    model.ImageUrl = wxAccessTokenModel.avatarUrl;
                    model.SaleerId = Convert.ToInt32(wxAccessTokenModel.SaleerId);
                    model.UnionId = userInfo.unionid;
                    model.Remarks = "微信公众号用户";
                    // This lookup uses wxAccessTokenModel.unionid, while the value stored on the
                    // new model is userInfo.unionid.
                    sql = string.Format(@"SELECT FID as Id,FOpenId OpenId from T_BD_CUSTOMER where FUNIONID=@UnionId ;");
                    accountList = conn.Query<CustomerModel>(sql, new { UnionId = wxAccessTokenModel.unionid }).ToList();

                    // Existing unionid customer: ModifyCustomer receives model, whose Id is set to
                    // that customer's and which carries the PC openid and profile fields. No
                    // insert follows.
                    if (accountList.Count > 0)
                    {
                        CustomerModel model1 = new CustomerModel();
                        model1.Id = accountList[0].Id;
                        model1.PcOpenId = accountList[0].PcOpenId;
                        model.Id = accountList[0].Id;
                        model1.IsUpdate = "1";
                        bool isTrue = CustomerDALHelper.ModifyCustomer(model);
                        
                    }
                    else
                    {
                        bool istrue = false;

                        if (!string.IsNullOrWhiteSpace(wxAccessTokenModel.CustomerId))
                        {
                            model.CustomerId = wxAccessTokenModel.CustomerId;
                        }
                        try
                        {
                            model.Pwd = EncryDecryHelper.MD5ToString("888888");
                            model.IsUpdate = "1";
                            model.Company = wxAccessTokenModel.Company;
                            model.Remarks = "微信扫码用户";
                            if (!string.IsNullOrWhiteSpace(wxAccessTokenModel.CustomerId)) model.CustomerId = wxAccessTokenModel.CustomerId;
                            // Salesperson fallback: the referrer's salesperson if a CustomerId is
                            // given, otherwise the default staff member whose PostName is "销售员".
                            // Dapper maps the first selected column (Id) to long, and
                            // FirstOrDefault yields 0 when there is no row.
                            if (model.SaleerId == null || model.SaleerId <= 0)
                            {
                                long salerId = 0;
                                if (!string.IsNullOrWhiteSpace(wxAccessTokenModel.CustomerId))
                                {
                                    salerId = conn.Query<long>("select Id as SaleerId, Name as SaleerName,Tel from V_BD_Staff where Id in (select FSALEERID from T_BD_CUSTOMER where FID=@CustomerId )", new { CustomerId = wxAccessTokenModel.CustomerId }).FirstOrDefault();

                                }
                                else
                                {
                                    salerId = conn.Query<long>("select Id as SaleerId, Name as SaleerName,Tel from V_BD_Staff where PostName = '销售员' and IsDefault=1").FirstOrDefault();
                                }

                                if (salerId > 0)
                                {
                                    model.SaleerId = salerId;
                                }
                            }
                            // A non-blank company supplies the scheme and currency from the cache.
                            if (!string.IsNullOrWhiteSpace(model.Company))
                            {
                                V_CompanyInfoModel Vm = CommonCache.GetCompanyInfo(model.Company);
                                model.SchemeId = Vm.SchemeId;
                                model.CurrencyId = Vm.CurrencyId;
                            }
                            // If no positive scheme came from the company, the support-info record
                            // numbered "VIP1" supplies it.
                            if (model.SchemeId == null || model.SchemeId <= 0)
                            {
                                SupportInfoModel support = CommonDALHelper.QuerySupportInfo(new SupportInfoModel { Number = "VIP1" }, null).FirstOrDefault();
                                model.SchemeId = support.Id;
                            }
                            // Same deployment-name rule as WxGzhLogin: three names number after
                            // the insert, and all others get GetCustomerNumber now.
                            CompanyServerModel companyServerPara = CommonCache.GetSessionCompanyServer();
                            if (!companyServerPara.CompanyName.Contains("大猫") && !companyServerPara.CompanyName.Contains("启跑线") && !companyServerPara.CompanyName.Contains("泰祺"))
                            {
                                model.Number = CommonDALHelper.GetCustomerNumber(model.SaleerId ?? 0);
                            }

                            var paraFormate = CommonFunctionHelper.GetSearchFormate<CustomerModel>(model);
                            if (paraFormate == null) throw new Exception("插入内容不能为空！");
                            sql = string.Format(@"insert T_BD_CUSTOMER {0}
                                                            values {1};SELECT SCOPE_IDENTITY();", paraFormate.InsertField, paraFormate.InsertValue);
                            // One-batch insert and identity read; 0 means no identity came back.
                            int id = conn.QueryFirstOrDefault<int>(sql, model);
                            istrue = id > 0;
                            // accountList was empty, because the unionid lookup found nothing, so
                            // the new model becomes accountList[0] for the reload.
                            if (istrue)
                            {
                                model.Id = id;
                                accountList.Add(model);
                            }

                            // The company-code prefix rule, e.g. code "AB" and id 1205 give
                            // "AB1205".
                            if (istrue && companyServerPara.CompanyName.Contains("大猫"))
                            {
                                sql = string.Format(@"update a set a.FNUMBER = b.FCOMPANYCODE + Convert(nvarchar(20), a.FID) from T_BD_CUSTOMER a left
                                join T_BD_COMPANY b on a.FCOMPANY = b.FID   where a.FID = {0};", id);
                                conn.QueryFirstOrDefault<int>(sql, null);
                            }
                            // The plain-id rule, e.g. id 1205 gives "1205".
                            if (companyServerPara.CompanyName.Contains("启跑线") || companyServerPara.CompanyName.Contains("泰祺"))
                            {
                                sql = string.Format(@"update a set a.FNUMBER = Convert(nvarchar(20), a.FID) from T_BD_CUSTOMER a where a.FID = {0};", id);
                                conn.QueryFirstOrDefault<int>(sql, null);
                            }

                            // Gift-card outcome text. Exceptions in this block are caught, so they
                            // never stop the login.
                            string mcStr = "";
                            try
                            {
                                //赠送客户
                                MemberCardInfoModel mcParaModel = new MemberCardInfoModel()
                                {
                                    Forfree = 1,
                                    ForbidStatus = "0",
                                    CompanyId = Convert.ToInt32(model.Company)
                                };
                                // Only the first active free card of the customer's company is
                                // given.
                                List<MemberCardInfoModel> giveMcardList = MemberCardInfoDALHelper.QueryMemberCard(mcParaModel, null);
                                if (giveMcardList != null && giveMcardList.Count > 0)
                                {
                                    //赠送会员卡
                                    MemberCardInfoModel queryModel = giveMcardList[0];
                                    CustomerMemberCardModel csModel = new CustomerMemberCardModel()
                                    {
                                        CustomerId = id,
                                        MemberCardId = queryModel.Id,
                                    };
                                    bool isFreeUpdate = MemberCardInfoDALHelper.GiveMemberCard(csModel);
                                    if (isFreeUpdate == false)
                                    {
                                        mcStr = "赠送会员卡:执行赠送免费会员卡失败，返回值false";
                                    }
                                    else
                                    {
                                        mcStr = "赠送会员卡：成功，客户ID：" + id + ",可赠送卡类型数量：" + giveMcardList.Count + "，卡片ID：" + queryModel.Id + "，名称：" + queryModel.Name;
                                    }
                                }
                                else
                                {
                                    mcStr = "赠送会员卡:未找到符合要求的免费会员卡";
                                }
                            }
                            catch (Exception ex)
                            {
                                mcStr = "赠送会员卡失败," + ex.Message;
                            }
                            // This log entry is written whether or not the insert returned an id.
                            // Contents names the customer rather than the id, and JsonData holds
                            // only the model.
                            CommonDALHelper.WriteOperateLog(new OperationLogModel()
                            {
                                UserId = model.CreaterId,
                                BillId = id,
                                TableName = DBTableName.Customer,
                                OperateDate = DateTime.Now.ToString(),
                                OperateType = "新增客户",
                                Contents = string.Format("增加客户{0}；赠送会员卡结果：{1}", model.Name, mcStr),
                                JsonData = JsonConvert.SerializeObject(model)
                            }, conn, null);
                        }
                        catch (Exception ex)
                        {
                            throw ex;
                        }
                    }
                    model.SessionKey = "";
                }
                // Reload from V_BD_Customer by accountList[0].Id. PcOpenId is not among the
                // selected columns.
                sql = string.Format(@"select Id,Number,Name,Tel,Address,WeiXinNO,CurrencyId,CurrencyName,SaleerId,SaleerName,Remarks,AdditionCoefficient,Company
                                                                    ,ForbidStatus,ForbidderName,Forbiddate,ModiferName,ModifyDate,CreaterName,CreateDate,IsLock,Consignees
                                                                    ,ImageUrl,IsUpdate
                                                                    from V_BD_Customer
                                                                    where Id={0} order by Id desc;", accountList[0].Id);
                model = conn.Query<CustomerModel>(sql).ToList()[0];
                // Checked after any insert or update has already been written.
                if (model.ForbidStatus == "1")
                {
                    throw new Exception("登录的微信已被系统禁用！");
                }
                //生成token
                UserSession ses = new UserSession();
                ses.UserId = Convert.ToInt32(model.Id);
                ses.UserName = model.Name;
                ses.LoginDate = Convert.ToDateTime(DateTime.Now);
                // Same company split as the other logins: "12,15" gives Company 12 and AllCompany
                // "12,15", and a blank value gives 0 and "-1".
                string company = model.Company;
                long? companyId = 0;
                if (!string.IsNullOrWhiteSpace(company))
                {
                    companyId = Convert.ToInt64(company.Split(',').ToList().FirstOrDefault());
                }
                ses.Company = companyId;
                ses.AllCompany = string.IsNullOrWhiteSpace(company) ? "-1" : company;

                // Encrypted the same way as the other login tokens, so it is read with the same
                // key.
                model.Token = EncryDecryHelper.DESEncrypt(JsonConvert.SerializeObject(ses), LoginContextEncryKey.ExternalKey); ;
            }

            return model;
        }

        /// <summary>
        ///查询客户信息
        /// </summary>
        /// <param name="wxAccessTokenModel"></param>
        /// <returns></returns>
        public static CustomerModel QueryCustomerbyId(WeiXinAccessTokenModel wxAccessTokenModel)
        {
            CustomerModel model = new CustomerModel();
            using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
            {
                List<CustomerModel> accountList = new List<CustomerModel>();

                // Loads only the openid, id and company for the given CustomerId. FirstOrDefault
                // returns null when no row matches.
                string sql = string.Format(@"SELECT FOPENID as OpenId, FID as Id,FCOMPANY Company from T_BD_CUSTOMER where FID=@Id ;");
                model = conn.Query<CustomerModel>(sql, new {  Id= wxAccessTokenModel.CustomerId }).FirstOrDefault();


                //获取公众号二维码
                sql = string.Format(@"Select 
                                                     Id, Title,	Summary, Content,PicUrl, PicThumb,BizType,Remarks
                                                    ,ModifierId, ModifyDate,CreaterId ,CreateDate, OriginalLink,
                                                    CompanyId,CompanyName
                                                   From V_BD_ACTIVITY
                                                  Where BizType='首页公众号二维码' order by ID desc;");
                // Takes the newest activity (highest ID) with BizType "首页公众号二维码" and returns its
                // PicUrl in model.publicImg.
                ActivityModel publicImg = conn.QueryFirstOrDefault<ActivityModel>(sql);
                model.publicImg = publicImg.PicUrl;

            }
            // Logs the whole model after the connection is closed.
            logger.Info("查出客户json" + Newtonsoft.Json.JsonConvert.SerializeObject(model));
            return model;
        }

        /// <summary>
        /// 测试查询客户的销售员Id
        /// </summary>
        /// <returns></returns>
        public static long TestSaleerId()
        {
            long id = 0;
            using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
            {
                // Returns FSALEERID for the fixed customer id in the query, or 0 when that row
                // does not exist.
                id = conn.Query<long>("select FSALEERID from T_BD_CUSTOMER where FID=@CustomerId", new { CustomerId = 11755 }).FirstOrDefault();
            }
            return id;
        }
    }
}
