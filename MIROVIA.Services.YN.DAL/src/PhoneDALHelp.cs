/*
 * Registers customers, logs them in, changes their passwords and issues login tokens against the
 * T_BD_CUSTOMER table and the V_BD_Customer view. Every method returns an HttpResponseModel whose
 * code starts as a failure value and becomes Success only on the success path. Registration and
 * the open-id logins look up and insert customers through CustomerDALHelper. Password login,
 * password change, token building and SSO app lookup open their own SqlConnection and run Dapper
 * queries directly. Each login path ends the same way: it reloads the full row by numeric Id,
 * builds a UserSession, serializes it to JSON and DES-encrypts it with
 * LoginContextEncryKey.ExternalKey into CustomerModel.Token. All methods are static and share no
 * state between calls.
 */
using Dapper;
using System;
using System.Collections.Generic;
using System.Linq;
using MIROVIA.Services.YN.Library;
using MIROVIA.Services.YN.Model;
using MIROVIA.Services.YN.Model.BD;

namespace MIROVIA.Services.YN.DAL
{
    public class PhoneDALHelp
    {
        /// <summary>
        /// Registers an email account in order: it rejects an email already present in FEMAIL,
        /// checks the verification result for H5 clients, resolves an optional referrer, then
        /// inserts through CustomerDALHelper.AddCustomer. Each early exit returns with code still
        /// Fail.
        /// </summary>
        public static HttpResponseModel PhoneRegister(CustomerModel Customer)
        {
            HttpResponseModel hrm = new HttpResponseModel();
            // Failure is the default, so every early return below reports failure without setting
            // the code again.
            hrm.code = HttpResponseCode.Fail;
            try
            {
                // Uniqueness is checked only against the FEMAIL column. A clash on name or
                // customer number is not detected at this step.
                List<CustomerModel> CustomerRegister = CustomerDALHelper.QueryCustomerForEmailPwd("FEMAIL", Customer.Email).ToList();

                if (CustomerRegister.Count > 0)
                {
                    hrm.msg = "该账号已存在";
                    return hrm;
                }
                else
                {
                    // Only the exact platform value "H5" is verified. Any other value, including
                    // null, skips this check and goes straight to the referrer step.
                    if (Customer.platform == "H5")
                    {
                        TencentVerifyModel tvm = TencentVerifyModel.GetTencentVerifyResult(Customer.aid, "YOUR_TENCENT_CAPTCHA_SECRET_KEY", Customer.Ticket, Customer.Randstr, "127.0.0.1");
                        // Any response value other than 1 stops registration before any database
                        // write.
                        if (tvm.response != 1)
                        {
                            hrm.msg = "非法请求！！";
                            return hrm;
                        }
                    }
                    // On entry CustomerId carries the referrer's customer number as entered. A
                    // blank value means there is no referrer, and the account is added without
                    // one.
                    if (!string.IsNullOrWhiteSpace(Customer.CustomerId))
                    {
                        // ForbidStatus "0" limits the lookup to enabled customers, so a disabled
                        // referrer gets the same "does not exist" reply as an unknown code.
                        var CustomerJson = new CustomerModel { Number = Customer.CustomerId, ForbidStatus = "0" };
                        var CustomerInfo = CustomerDALHelper.QueryCustomer(CustomerJson).FirstOrDefault();
                        if (CustomerInfo != null && CustomerInfo.Id > 0)
                        {
                            // The entered number is replaced by the referrer's internal numeric
                            // Id, and the referrer's discount setting is copied onto the new
                            // account. Both changes are made on the caller's object before it is
                            // inserted.
                            Customer.CustomerId = CustomerInfo.Id.ToString();
                            Customer.REFERENCEPROGRAMME = CustomerInfo.FORREFERRERDISCOUNT;
                        }
                        else
                        {
                            hrm.msg = "输入的推荐人代码不存在！The entered recommender code does not exist！";
                            return hrm;
                        }
                    }


                    // AddCustomer returns a bool. False leaves the code at Fail with the
                    // registration-failed message.
                    if (CustomerDALHelper.AddCustomer(Customer))
                    {
                        hrm.code = HttpResponseCode.Success;
                        hrm.msg = "注册成功";


                    }
                    else
                    {
                        hrm.msg = "注册失败";

                    }
                }

            }
            catch (Exception ex)
            {
                // This method appends the exception message to the error text, so the client sees
                // the cause. The login methods below do not.
                hrm.msg = "服务器信息异常请联系管理员" + ex.Message;
            }

            return hrm;
        }


        /// <summary>
        /// Password login. The account identifier falls back from Number to Email to Name, and the
        /// password is matched case-insensitively. Matching can be limited to one company. On
        /// success the row is reloaded in full, an optional client id is stored, and a token is
        /// attached.
        /// </summary>
        public static HttpResponseModel PhoneLogin(CustomerModel Customer)
        {
            HttpResponseModel hrm = new HttpResponseModel();

            hrm.code = HttpResponseCode.Fail;
            try
            {
                // Extra SQL condition text. It stays empty unless a company is supplied, and it is
                // appended after the password test.
                string filterStr = "";
                string number = Customer.Number;
                if (string.IsNullOrWhiteSpace(number))
                {
                    if (!string.IsNullOrWhiteSpace(Customer.Email))
                    {
                        number = Customer.Email;
                    }
                    else if (!string.IsNullOrWhiteSpace(Customer.Name))
                    {
                        number = Customer.Name;
                    }
                    else
                    {
                        hrm.msg = "账号未输入";
                        return hrm;
                    }
                }
                // Upper-casing here, together with UPPER(FPWD) in the SQL, makes the comparison
                // ignore case. A null Pwd throws here and ends in the generic server-error
                // message.
                var Pwd = Customer.Pwd.ToUpper();
                using (var connection = new System.Data.SqlClient.SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // With no company, the query matches accounts across all companies.
                    if (!string.IsNullOrWhiteSpace(Customer.Company))
                    {
                        filterStr += "and FCOMPANY=@Company";
                    }
                    string CustomerSql = "";
                    // Both branches select the same rows. They differ only in the order of the OR
                    // terms.
                    if (Customer.LoginType == "银合" || Customer.LoginType == "骐盛")
                    {
                        // FFORBIDSTATUS=0 excludes disabled accounts, so a disabled account gets
                        // the same wrong-credentials reply as a bad password.
                        CustomerSql = string.Format("select FID AS Id from T_BD_CUSTOMER where FFORBIDSTATUS=0 and (FEMAIL=@Number or FNUMBER=@Number or FNAME=@Number ) and UPPER(FPWD)=@Pwd {0} ", filterStr);
                    }
                    else
                    {
                        CustomerSql = string.Format("select FID AS Id from T_BD_CUSTOMER where FFORBIDSTATUS=0 and (FEMAIL=@Number or FNAME=@Number or FNUMBER=@Number ) and UPPER(FPWD)=@Pwd {0} ", filterStr);
                    }
                    List<CustomerModel> CustomerList = connection.Query<CustomerModel>(CustomerSql, new { Number = number, Pwd = Pwd, Company = Customer.Company }).ToList();
                    // If several rows match, the first one returned is used. The query has no
                    // ORDER BY.
                    if (CustomerList.Count > 0)
                    {
                        // The client identifier is written to the matched account only when one is
                        // supplied. Otherwise the stored FCLIENTID is left unchanged.
                        if (!string.IsNullOrWhiteSpace(Customer.ClientId))
                        {
                            CustomerSql = string.Format("update T_BD_Customer set FCLIENTID=@ClientId where FId = @Id");
                            connection.Execute(CustomerSql, new { ClientId = Customer.ClientId, Id = CustomerList[0].Id });
                        }

                        // The Id formatted into the SQL is the integer read back from the
                        // database, not request text. The left join adds the company's domain name
                        // and website.
                        CustomerSql = string.Format(@"select Id,Number,Name,Tel,Address,WeiXinNO,CurrencyId,CurrencyName,SaleerId,SaleerName,Remarks,Company,a.IDNumber
                                                                    ,ForbidStatus,ForbidderName,Forbiddate,ModiferName,ModifyDate,CreaterName,CreateDate,IsLock,Consignees
                                                                    ,ImageUrl,b.FDOMAINNAME as DomainName,FWEBSITE as Website,a.BusinessLicense
                                                                    from V_BD_Customer a left join T_BD_Company b on a.Company=b.FId
                                                                    where Id={0} order by Id desc;", CustomerList[0].Id);

                        // Customer is replaced by the reloaded row, so the fields returned to the
                        // client come from the view, not from the request.
                        Customer = connection.Query<CustomerModel>(CustomerSql, Customer).ToList()[0];
                        UserSession current_session = new UserSession();
                        current_session.UserId = Convert.ToInt32(Customer.Id);
                        current_session.UserName = Customer.Name;
                        current_session.LoginDate = Convert.ToDateTime(DateTime.Now);
                        string currstr = Customer.Company;

                        // Company holds a comma-separated list of company Ids. The session keeps
                        // the first as its current company and the whole list as AllCompany.
                        // Example: "12,15" gives Company 12 and AllCompany "12,15"; a blank value
                        // gives 0 and "-1". A non-numeric first entry makes Convert.ToInt64 throw,
                        // which ends in the generic error.
                        long? FIRSTCOMPANY = 0;
                        if (!string.IsNullOrWhiteSpace(currstr))
                        {
                            FIRSTCOMPANY = Convert.ToInt64(currstr.Split(',').ToList().FirstOrDefault());

                        }
                        current_session.Company = FIRSTCOMPANY;
                        current_session.AllCompany = string.IsNullOrWhiteSpace(currstr) == true ? "-1" : currstr;
                        // The token is the session's JSON, DES-encrypted with the external key.
                        // Any code that reads the token must decrypt it with the same key.
                        Customer.Token = EncryDecryHelper.DESEncrypt(Newtonsoft.Json.JsonConvert.SerializeObject(current_session), LoginContextEncryKey.ExternalKey);
                        hrm.data = Customer;
                        hrm.code = HttpResponseCode.Success;

                        

                        hrm.msg = "登录成功";
                    }
                    else
                    {
                        if (Customer.Email == "游客")
                        {
                            hrm.msg = "暂未开放无客户查询报价,请联系管理员开放";
                        }
                        hrm.msg = "账号密码不正确";
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception detail is not returned on this path; only the generic message is.
                hrm.msg = "服务器信息异常请联系管理员";
            }

            return hrm;
        }

        /// <summary>
        /// Issues a token for the customer whose Id is supplied. There is no password or open-id
        /// check inside this method. Reloading the row, splitting the company list and encrypting
        /// the session work exactly as in PhoneLogin.
        /// </summary>
        public static HttpResponseModel PasswordFreeLogin(CustomerModel Customer)
        {
            HttpResponseModel hrm = new HttpResponseModel();

            hrm.code = HttpResponseCode.Fail;
            try
            {

                using (var connection = new System.Data.SqlClient.SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // Same view and company join as PhoneLogin, but without the IDNumber and
                    // BusinessLicense columns.
                    string CustomerSql = String.Format(@"select Id,Number,Name,Tel,Address,WeiXinNO,CurrencyId,CurrencyName,SaleerId,SaleerName,Remarks,Company
                                                                ,ForbidStatus,ForbidderName,Forbiddate,ModiferName,ModifyDate,CreaterName,CreateDate,IsLock,Consignees
                                                                ,ImageUrl,b.FDOMAINNAME as DomainName,FWEBSITE as Website
                                                                from V_BD_Customer a left join T_BD_Company b on a.Company=b.FId
                                                                where Id={0} order by Id desc;", Customer.Id);
                    // If no row in the view has this Id, the list is empty, indexing [0] throws,
                    // and the caller gets the generic server-error message with code Fail.
                    Customer = connection.Query<CustomerModel>(CustomerSql, Customer).ToList()[0];
                    UserSession current_session = new UserSession();
                    current_session.UserId = Convert.ToInt32(Customer.Id);
                    current_session.UserName = Customer.Name;
                    current_session.LoginDate = Convert.ToDateTime(DateTime.Now);
                    string currstr = Customer.Company;
                    long? FIRSTCOMPANY = 0;
                    if (!string.IsNullOrWhiteSpace(currstr))
                    {
                        FIRSTCOMPANY = Convert.ToInt64(currstr.Split(',').ToList().FirstOrDefault());

                    }
                    current_session.Company = FIRSTCOMPANY;
                    current_session.AllCompany = string.IsNullOrWhiteSpace(currstr) == true ? "-1" : currstr;
                    Customer.Token = EncryDecryHelper.DESEncrypt(Newtonsoft.Json.JsonConvert.SerializeObject(current_session), LoginContextEncryKey.ExternalKey);
                    hrm.data = Customer;
                    hrm.code = HttpResponseCode.Success;
                    hrm.msg = "登录成功";
                }
            }
            catch (Exception ex)
            {
                hrm.msg = "服务器信息异常请联系管理员";
            }

            return hrm;
        }


        /// <summary>
        /// Changes a password. The current password must match FPWD exactly for the given customer
        /// number, and the new one is then stored as the MD5 string produced by EncryDecryHelper.
        /// </summary>
        public static HttpResponseModel PhoneUpDate(CustomerModel Customer)
        {
            HttpResponseModel hrm = new HttpResponseModel();

            hrm.code = HttpResponseCode.Fail;
            // A missing Number returns a re-login prompt without touching the database.
            if (String.IsNullOrEmpty(Customer.Number))
            {
                hrm.msg = "请重新登录";
            }
            else
            {

                //修改密码功能
                try
                {
                    var Number = Customer.Number ;
                    var Pwd = Customer.Pwd ;
                    using (var connection = new System.Data.SqlClient.SqlConnection(ConfigHelper.GetDBConnectionValue()))
                    {
                        // Unlike PhoneLogin, this compares FPWD exactly as stored, with no
                        // upper-casing and no hashing of Pwd. Pwd must therefore arrive in the
                        // stored form.
                        string strSql = @"select FID AS Id from T_BD_CUSTOMER where FNUMBER=@Number and FPWD=@Pwd";
                        List<CustomerModel> Customers = connection.Query<CustomerModel>(strSql, new { Number = Number, Pwd = Pwd }).ToList();
                        if (Customers.Count > 0)
                        {
                            // Only the new password is hashed before it is saved.
                            string newpwd = EncryDecryHelper.MD5ToString(Customer.NewPwd);
                            //存入新密码
                            strSql = @"update T_BD_CUSTOMER set FPWD=@NewPwd where FID=@Id  ";
                            // data carries the number of affected rows. That is 1 when the Id
                            // found above still exists.
                            int result = connection.Execute(strSql, new { NewPwd = newpwd, Id = Customers[0].Id });
                            hrm.data = result;
                            hrm.code = HttpResponseCode.Success;
                            hrm.msg = "修改成功";

                        }
                        else
                        {
                            hrm.msg = "原密码不正确";
                        }
                    }


                }
                catch (Exception ex)
                {
                    hrm.msg = "服务器信息异常请联系管理员";
                }
            }

            return hrm;
        }


        /// <summary>
        /// Login keyed on FOPENID. It creates an account on first sight, refuses an account marked
        /// disabled, and then builds a token the same way as the other logins.
        /// </summary>
        public static HttpResponseModel PhoneFaceBookLogin(CustomerModel Customer)
        {
            HttpResponseModel hrm = new HttpResponseModel();
            hrm.code = HttpResponseCode.Fail;
            try
            {
                List<CustomerModel> CustomerRegister = CustomerDALHelper.QueryCustomerForEmailPwd("FOPENID", Customer.OpenId).ToList();

                if (CustomerRegister.Count <= 0)
                {

                    // The result of AddCustomer is not checked; the re-query decides. If it still
                    // finds nothing, CustomerRegister[0] below throws and the generic error is
                    // returned.
                    CustomerDALHelper.AddCustomer(Customer);
                    CustomerRegister = CustomerDALHelper.QueryCustomerForEmailPwd("FOPENID", Customer.OpenId).ToList();
                }
                else
                {
                    // The disabled check runs only when exactly one account matches. With several
                    // matches, the first is used without this check.
                    if (CustomerRegister != null && CustomerRegister.Count == 1 && CustomerRegister[0].ForbidStatus == "1")
                    {
                        hrm.code = HttpResponseCode.Fail;
                        hrm.msg = "你登录的账号已禁用";
                        return hrm;
                    }
                }

                //生成token
                using (var connection = new System.Data.SqlClient.SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // This column list has no company join but includes AdditionCoefficient and
                    // IsUpdate, so DomainName and Website are not filled on this path.
                    string CustomerSql = String.Format(@"select Id,Number,Name,Tel,Address,WeiXinNO,CurrencyId,CurrencyName,SaleerId,SaleerName,Remarks,AdditionCoefficient,Company
                                                                    ,ForbidStatus,ForbidderName,Forbiddate,ModiferName,ModifyDate,CreaterName,CreateDate,IsLock,Consignees
                                                                    ,ImageUrl,IsUpdate
                                                                    from V_BD_Customer
                                                                    where Id={0} order by Id desc;", CustomerRegister[0].Id);

                    Customer = connection.Query<CustomerModel>(CustomerSql, Customer).ToList()[0];
                    UserSession current_session = new UserSession();
                    current_session.UserId = Convert.ToInt32(Customer.Id);
                    current_session.UserName = Customer.Name;
                    current_session.LoginDate = Convert.ToDateTime(DateTime.Now);
                    string currstr = Customer.Company;
                    long? FIRSTCOMPANY = 0;
                    if (!string.IsNullOrWhiteSpace(currstr))
                    {
                        FIRSTCOMPANY = Convert.ToInt64(currstr.Split(',').ToList().FirstOrDefault());

                    }
                    current_session.Company = FIRSTCOMPANY;
                    current_session.AllCompany = string.IsNullOrWhiteSpace(currstr) == true ? "-1" : currstr;
                    Customer.Token = EncryDecryHelper.DESEncrypt(Newtonsoft.Json.JsonConvert.SerializeObject(current_session), LoginContextEncryKey.ExternalKey);
                    hrm.data = Customer;
                    hrm.code = HttpResponseCode.Success;
                    hrm.msg = "登录成功";
                }
                // These lines run after the token block, so a successful call returns Success with
                // the registration message, whether the account was new or already existed.
                hrm.code = HttpResponseCode.Success;
                hrm.msg = "注册成功";
            }
            catch (Exception ex)
            {
                hrm.msg = "服务器信息异常请联系管理员";
            }

            return hrm;
        }

        /// <summary>
        /// Login keyed on FLineOpenId. It registers a customer from the Line profile on first
        /// login, allows at most one matching account, refuses a disabled one, and returns the
        /// reloaded customer with a token.
        /// </summary>
        public static HttpResponseModel PhoneLineLogin(LineModel lineModel)
        {
            HttpResponseModel hrm = new HttpResponseModel();
            // Set only when an account is created here. It chooses between the registration and
            // login messages at the end.
            bool isNewCustomer = false;
            hrm.code = HttpResponseCode.Fail;
            try
            {
                List<CustomerModel> CustomerRegister = CustomerDALHelper.QueryCustomerForEmailPwd("FLineOpenId", lineModel.openid).ToList();

               

                if (CustomerRegister.Count == 0)
                {
                    isNewCustomer = true;
                    // New accounts get ThirdpartySsoType "Line", CreaterId 1, the profile name and
                    // image, and the company from the request. No password or email is set.
                    CustomerModel customer = new CustomerModel
                    {
                        LineOpenId = lineModel.openid,
                        ThirdpartySsoType = "Line",
                        Name = lineModel.nickName,
                        CreaterId=1,
                        ImageUrl=lineModel.headimgurl,
                        Company=lineModel.Company

                    };
                    CustomerDALHelper.AddCustomer(customer);
                    // The insert result is ignored. The re-query by open id confirms that the row
                    // now exists.
                    CustomerRegister  = CustomerDALHelper.QueryCustomerForEmailPwd("FLineOpenId", lineModel.openid).ToList();

                    // Errors on this path are thrown rather than returned. The catch turns them
                    // into a Fail response whose message is the exception text.
                    if (CustomerRegister == null  || CustomerRegister.Count==0)
                    {
                        throw new Exception("注册Line单点登录用户后查询不到记录");                        
                    }
                }
                else
                {
                    // More than one account sharing this open id is treated as an error, and the
                    // thrown message includes the open id.
                    if(CustomerRegister.Count >1)
                    {
                        throw new Exception("查询存在多条LineOpenId为[" + lineModel.openid + "]的用户");
                    }

                    if (CustomerRegister != null && CustomerRegister.Count == 1 && CustomerRegister[0].ForbidStatus == "1")
                    {
                        hrm.code = HttpResponseCode.Fail;
                        hrm.msg = "你登录的账号已禁用";
                        return hrm;
                    }
                }

                // Kept apart from the input model and filled only from the view row.
                CustomerModel customerInfo = null;

                //生成token
                using (var connection = new System.Data.SqlClient.SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    string CustomerSql = String.Format(@"select Id,Number,Name,Tel,Address,WeiXinNO,CurrencyId,CurrencyName,SaleerId,SaleerName,Remarks,AdditionCoefficient,Company
                                                                    ,ForbidStatus,ForbidderName,Forbiddate,ModiferName,ModifyDate,CreaterName,CreateDate,IsLock,Consignees
                                                                    ,ImageUrl,IsUpdate,AREACODE ,LineOpenId,TikTokOpenId,ThirdpartySsoType
                                                                    from V_BD_Customer
                                                                    where Id={0} order by Id desc;", CustomerRegister[0].Id);

                    // customerInfo is still null when it is passed as the parameter object. That
                    // works because the Id is already formatted into the SQL, so the query needs
                    // no parameters.
                    customerInfo = connection.Query<CustomerModel>(CustomerSql, customerInfo).ToList()[0];
                    
                }

                UserSession current_session = new UserSession();
                current_session.UserId = Convert.ToInt32(customerInfo.Id);
                current_session.UserName = customerInfo.Name;
                current_session.LoginDate = Convert.ToDateTime(DateTime.Now);
                // The comma-separated company list is split as in PhoneLogin: the first Id becomes
                // Company, and blank gives 0 and "-1".
                string currstr = customerInfo.Company;
                long? FIRSTCOMPANY = 0;
                if (!string.IsNullOrWhiteSpace(currstr))
                {
                    FIRSTCOMPANY = Convert.ToInt64(currstr.Split(',').ToList().FirstOrDefault());

                }
                current_session.Company = FIRSTCOMPANY;
                current_session.AllCompany = string.IsNullOrWhiteSpace(currstr) == true ? "-1" : currstr;

                customerInfo.Token = EncryDecryHelper.DESEncrypt(Newtonsoft.Json.JsonConvert.SerializeObject(current_session), LoginContextEncryKey.ExternalKey);
                hrm.data = customerInfo;
                hrm.code = HttpResponseCode.Success;
                if (isNewCustomer)
                {
                    hrm.msg = "注册成功";
                }
                else
                {
                    hrm.msg = "登录成功";
                }
                hrm.code = HttpResponseCode.Success;
            }
            catch (Exception ex)
            {
                hrm.code = HttpResponseCode.Fail;
                // Every failure on this path, including database and conversion errors, returns
                // its raw exception message to the client.
                hrm.msg = ex.Message;
            }

            return hrm;
        }



        /// <summary>
        /// TikTok login. The flow is the same as PhoneLineLogin, but it is keyed on FTikTokOpenId
        /// and new accounts are tagged with ThirdpartySsoType "TikTok".
        /// </summary>
        public static HttpResponseModel PhoneTikTokLogin(TikTokModel tikTokModel)
        {
            HttpResponseModel hrm = new HttpResponseModel();
            bool isNewCustomer = false;
            hrm.code = HttpResponseCode.Fail;
            try
            {
                List<CustomerModel> CustomerRegister = CustomerDALHelper.QueryCustomerForEmailPwd("FTikTokOpenId", tikTokModel.openid).ToList();



                // An empty result means first login. The account is created from the profile's
                // open id, nickname, image and company.
                if (CustomerRegister.Count == 0)
                {
                    isNewCustomer = true;
                    CustomerModel customer = new CustomerModel
                    {
                        TikTokOpenId = tikTokModel.openid,
                        ThirdpartySsoType ="TikTok",
                        Name = tikTokModel.nickName,
                        CreaterId = 1,
                        ImageUrl = tikTokModel.headimgurl,
                        Company = tikTokModel.Company

                    };
                    CustomerDALHelper.AddCustomer(customer);
                    // The re-query confirms the insert. If it finds nothing, an exception is
                    // thrown, and its text becomes the response message.
                    CustomerRegister = CustomerDALHelper.QueryCustomerForEmailPwd("FTikTokOpenId", tikTokModel.openid).ToList();

                    if (CustomerRegister == null || CustomerRegister.Count == 0)
                    {
                        throw new Exception("注册TikTokl用户后查询不到记录");
                    }
                }
                else
                {
                    // Duplicate open ids throw rather than picking one account.
                    if (CustomerRegister.Count > 1)
                    {
                        throw new Exception("查询存在多条TikTokOpenId为[" + tikTokModel.openid + "]的用户");
                    }

                    if (CustomerRegister != null && CustomerRegister.Count == 1 && CustomerRegister[0].ForbidStatus == "1")
                    {
                        hrm.code = HttpResponseCode.Fail;
                        hrm.msg = "你登录的账号已禁用";
                        return hrm;
                    }
                }

                CustomerModel customerInfo = null;

                //生成token
                using (var connection = new System.Data.SqlClient.SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // The reload includes LineOpenId, TikTokOpenId and ThirdpartySsoType, so the
                    // client can see which provider the account is linked to.
                    string CustomerSql = String.Format(@"select Id,Number,Name,Tel,Address,WeiXinNO,CurrencyId,CurrencyName,SaleerId,SaleerName,Remarks,AdditionCoefficient,Company
                                                                    ,ForbidStatus,ForbidderName,Forbiddate,ModiferName,ModifyDate,CreaterName,CreateDate,IsLock,Consignees
                                                                    ,ImageUrl,IsUpdate,AREACODE ,LineOpenId,TikTokOpenId,ThirdpartySsoType
                                                                    from V_BD_Customer
                                                                    where Id={0} order by Id desc;", CustomerRegister[0].Id);

                    customerInfo = connection.Query<CustomerModel>(CustomerSql, customerInfo).ToList()[0];

                }

                UserSession current_session = new UserSession();
                current_session.UserId = Convert.ToInt32(customerInfo.Id);
                current_session.UserName = customerInfo.Name;
                current_session.LoginDate = Convert.ToDateTime(DateTime.Now);
                string currstr = customerInfo.Company;
                long? FIRSTCOMPANY = 0;
                if (!string.IsNullOrWhiteSpace(currstr))
                {
                    // Same first-company rule: "7,9" gives Company 7, and a non-numeric entry
                    // throws into the catch.
                    FIRSTCOMPANY = Convert.ToInt64(currstr.Split(',').ToList().FirstOrDefault());

                }
                current_session.Company = FIRSTCOMPANY;
                current_session.AllCompany = string.IsNullOrWhiteSpace(currstr) == true ? "-1" : currstr;

                customerInfo.Token = EncryDecryHelper.DESEncrypt(Newtonsoft.Json.JsonConvert.SerializeObject(current_session), LoginContextEncryKey.ExternalKey);
                hrm.data = customerInfo;
                hrm.code = HttpResponseCode.Success;
                // The message reflects whether the account was created during this call.
                if (isNewCustomer)
                {
                    hrm.msg = "注册成功";
                }
                else
                {
                    hrm.msg = "登录成功";
                }
                hrm.code = HttpResponseCode.Success;
            }
            catch (Exception ex)
            {
                hrm.code = HttpResponseCode.Fail;
                hrm.msg = ex.Message;
            }

            return hrm;
        }

        /// <summary>
        /// Looks up the SSO app configuration row for the requested provider type and returns it as
        /// data.
        /// </summary>
        public static HttpResponseModel QuerySsoAppInfo(ThridPartySsoAppInfo ssoAppInfo )
        {
            HttpResponseModel hrm = new HttpResponseModel();

            // The code starts at -1 rather than Fail. Both paths below overwrite it.
            hrm.code = -1;
            // A null request or a null Type returns Fail before any database access. An empty Type
            // is still sent to the query.
            if (ssoAppInfo==null ||ssoAppInfo.Type ==null)
            {
                hrm.code =HttpResponseCode.Fail ;
                hrm.msg = "未指定SSO登录类型";
                return hrm;
            }
          
            // There is no try/catch here, so database exceptions reach the caller instead of
            // becoming a Fail response.
            using (var connection = new System.Data.SqlClient.SqlConnection(ConfigHelper.GetDBConnectionValue()))
            {
                string CustomerSql = 
                @"Select FID as ID, FDomainName as DomainName, FType as Type, FAppId as AppId,
                                                   FAppSecret as AppSecret ,FCallbackUriH5 as CallbackUriH5, FCallbackUriWeb as CallbackUriWeb,
	                                               FAuthorizeUri as AuthorizeUri ,FTokenUri as TokenUri ,FVerifyUri as VerifyUri, FState as State 
                                              From T_BD_ThridPartySsoAppInfo
                                             Where FType =@Type ;";
                // ssoAppInfo itself supplies @Type. If several rows share the type, the first one
                // returned is used. If none match, data is null but the code is still Success, so
                // callers must check data.
                ThridPartySsoAppInfo thridPartySsoAppInfo = connection.Query<ThridPartySsoAppInfo>(CustomerSql, ssoAppInfo).FirstOrDefault();
                hrm.data = thridPartySsoAppInfo;
                hrm.code = HttpResponseCode.Success;
                hrm.msg = "查询成功";
            }
            return hrm;
        }
    }

}
