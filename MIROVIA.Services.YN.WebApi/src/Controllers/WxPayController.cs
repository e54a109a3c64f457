/*
 * Exposes Web API actions for WeChat mini-program, official-account and PC-scan login, QR-code
 * generation, WeChat Pay order creation and lookup, JS-SDK signing, and payment orders and
 * callbacks for a third-party gateway. Most actions start an HttpResponseModel with code set to
 * Fail. They switch it to Success only once a DAL helper returns a usable value, then return it as
 * JSON. Guarded actions first check a Token with CommonFunctionHelper.ValidSession or
 * ExternalValidSession. The gateway callback picks an AES key by productCode and decrypts the
 * content. processPayCompletedEvent then audits or annotates the matching receipt, the waybill fee
 * is updated, and the gateway gets a plain-text reply. Login models pass through ToLogJson, which
 * hides Pwd, Secret and access_token before they are logged.
 */
using log4net;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Configuration;
using System.Data;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Web;
using System.Web.Http;
using System.Web.Security;
using MIROVIA.Services.YN.DAL;
using MIROVIA.Services.YN.DAL.ToolClass;
using MIROVIA.Services.YN.Library;
using MIROVIA.Services.YN.Model;

namespace MIROVIA.Services.YN.WebApi.Controllers
{
    /// <summary>
    /// 微信支付
    /// </summary>
    public class WxPayController : ApiController
    {
        /// <summary>
        /// General log for login, payment and receipt processing; loggerWeChat below gets a second
        /// copy of gateway callback results and of the encrypted request envelopes.
        /// </summary>
        private ILog logger = log4net.LogManager.GetLogger("logger");
        private ILog loggerWeChat = log4net.LogManager.GetLogger("loggerWeChat");
        /// <summary>
        /// Static fields are read once, when the type is initialized. If either appSettings key is
        /// missing, ToString on the null value throws during initialization, and then no action of
        /// this controller can run.
        /// </summary>
        private static string WxAppID = ConfigurationManager.AppSettings["WxAppID"].ToString();
        private static string WxSecret = ConfigurationManager.AppSettings["WxSecret"].ToString();

        #region 链接

        /// <summary>
        /// 小程序授权登录
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public IHttpActionResult WxXiaoChengXvLogin()
        {
            // Mini-program login. The result stays Fail unless every step below succeeds, because
            // any exception is caught and its message is returned instead.
            HttpResponseModel httpResponse = new HttpResponseModel();
            httpResponse.code = HttpResponseCode.Fail;
            // 操作的客户端SessionId
            UserSession LoginSession = new UserSession();
            try
            {
                // The raw body is read synchronously via .Result, URL-decoded, and then
                // deserialized into Conditions, rather than using model binding.
                string path = System.Web.HttpContext.Current.Server.UrlDecode(Request.Content.ReadAsStringAsync().Result);
                Conditions str1 = Transformation.ToObject<Conditions>(path);
                WeiXinAccessTokenModel weiXinAccessTokenModel = new WeiXinAccessTokenModel();
                // The submitted array goes through JSON into a DataTable and only its first row is
                // read. An empty array makes Rows[0] throw, which ends in the catch block with a
                // Fail response.
                DataTable tablein = Transformation.ToTable(Transformation.ToJson(str1.tjdsz提交的数组));
                DataRow Infoin = tablein.Rows[0];
                logger.Info("接收参数" + StringUtils.JsonToString(Infoin));
                weiXinAccessTokenModel.Appid = WxAppID;
                weiXinAccessTokenModel.Secret = WxSecret;
                // A fresh access token is requested with the configured app credentials on every
                // call; nothing here caches it.
                weiXinAccessTokenModel.access_token = MIROVIA.Services.YN.DAL.WxCode.GetAccessToken(WxAppID, WxSecret);
                // The client's Code and the app credentials are handed to WeiXinAuthorize, and its
                // openId becomes APPOPENID, the identity used for the login.
                WeiXinAuthorize wx = new WeiXinAuthorize(Infoin["Code"].ToString(), "", weiXinAccessTokenModel.Appid, weiXinAccessTokenModel.Secret, weiXinAccessTokenModel.access_token);
                weiXinAccessTokenModel.type = "小程序";
                weiXinAccessTokenModel.APPOPENID = wx.openId;
                weiXinAccessTokenModel.Company = Infoin["Company"].ToString();
                // Only when the row's type is "0" are the avatar and user name copied into the
                // model; any other value leaves both unset for the login helper.
                if (Infoin["type"].ToString() == "0")
                {
                    weiXinAccessTokenModel.avatarUrl = Infoin["avatarUrl"].ToString();
                    weiXinAccessTokenModel.nickName= Infoin["userName"].ToString();
                }

                // The same helper as the official-account login handles this. Here type carries
                // the mini-program label, whereas the WxGzhLogin action sets type to null.
                CustomerModel customerModel = WxLoginDALHelper.WxGzhLogin(weiXinAccessTokenModel, LoginSession);
                httpResponse.data = customerModel;
                httpResponse.code = HttpResponseCode.Success;
                httpResponse.msg = "操作成功！";
            }
            catch (Exception ex)
            {
                httpResponse.msg = string.Format("操作失败：{0}！", ex.Message);
                CommonController.WriteErroLog(LoginSession, ErrorLogType.AddShoppingCart, "", false, CommonFunctionHelper.GetExceptionMessage(ex));
            }
            return Json(httpResponse);
        }

        /// <summary>
        /// 测试生成公众号二维码
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        public IHttpActionResult test()
        {
            // Creates an official-account QR code for the fixed company "21" and customer "15277".
            // It returns the helper's model directly, without the HttpResponseModel wrapper the
            // other actions use.
            WxCodeModel wxCodeModel = new WxCodeModel();
            wxCodeModel.CompanyId = "21";
            wxCodeModel.CustomerId ="15277";
            return Json(WxCode.CreateWxCode_GZH(wxCodeModel));
        }

        /// <summary>
        /// 小程序授权登录操作
        /// </summary>
        /// <param name="weiXinAccessTokenModel">小程序-登录传输信息</param>
        /// <returns></returns>
        [SwaggerConfig.HiddenApi]
        [Route("HideApi")]
        [HttpPost]
        public IHttpActionResult WxLogin(WeiXinAccessTokenModel weiXinAccessTokenModel)
        {
            // The request counts as genuine only when the incoming access_token equals the MD5 of
            // Code + nickName + a fixed suffix. The client's access_token field therefore carries
            // a signature, not a token.
            CustomerModel customerModel = new CustomerModel();
            HttpResponseModel httpResponse = new HttpResponseModel();
            httpResponse.code = HttpResponseCode.Fail;
            string str = weiXinAccessTokenModel.Code + weiXinAccessTokenModel.nickName + "<sign-salt>";
            string md5 = EncryDecryHelper.GetMd5FromString(str);
            // On a mismatch the response stays Fail with "非法请求", and neither the token fetch nor
            // the login helper runs.
            if (md5 != weiXinAccessTokenModel.access_token)
            {
                httpResponse.msg = "非法请求！";
                logger.Error(JsonConvert.SerializeObject(httpResponse));
            }
            else
            {
                // Only after the signature has passed is access_token replaced with a real access
                // token for the helper's use.
                weiXinAccessTokenModel.access_token = MIROVIA.Services.YN.DAL.WxCode.GetAccessToken(WxAppID, WxSecret);
                customerModel = WxLoginDALHelper.WxLogin(weiXinAccessTokenModel);
                // Success requires a non-blank OpenId from the helper. Otherwise code stays Fail
                // and msg stays unset.
                if (!string.IsNullOrWhiteSpace(customerModel.OpenId)
                    )
                {
                    httpResponse.code = HttpResponseCode.Success;
                    httpResponse.msg = "登录授权成功！";
                    httpResponse.data = customerModel;
                    logger.Error(ToLogJson(weiXinAccessTokenModel)+ JsonConvert.SerializeObject(httpResponse));
                }
            }
            // Runs on every path. ToLogJson blanks access_token, so neither the signature nor the
            // real token reaches the log.
            logger.Error(ToLogJson(weiXinAccessTokenModel));
            return Json(httpResponse);
        }

        /// <summary>
        /// 创建微信小程序二维码url
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public IHttpActionResult CreateWxCode(WxCodeModel wxCodeModel)
        {
            HttpResponseModel httpResponse = new HttpResponseModel();
            httpResponse.code = HttpResponseCode.Fail;
            try
            {
                // A null result from CreateWxCode yields Fail with a generation-failed message,
                // and an exception yields Fail with the exception text.
                WxCodeModel wxCode = WxCode.CreateWxCode(wxCodeModel);
                var UserId = wxCodeModel.UserId;
                if (wxCode != null)
                {
                    httpResponse.code = HttpResponseCode.Success;
                    httpResponse.msg = "小程序链接生成成功！";
                    httpResponse.data = wxCode;
                }
                else {
                    httpResponse.msg = "小程序链接生成失败！";
                }
            }
            catch (Exception ex)
            {
                httpResponse.msg = string.Format("生成小程序推广码失败：{0}！", ex.Message);
            }
            return Json(httpResponse);
        }

        /// <summary>
        /// 创建微信公众号二维码url
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public IHttpActionResult CreateWxCode_GZH(WxCodeModel wxCodeModel)
        {
            HttpResponseModel httpResponse = new HttpResponseModel();
            httpResponse.code = HttpResponseCode.Fail;
            try
            {
                // Same pattern as CreateWxCode, but it calls the official-account QR-code helper
                // and uses its own failure messages.
                WxCodeModel wxCode = WxCode.CreateWxCode_GZH(wxCodeModel);
                var UserId = wxCodeModel.UserId;
                if (wxCode != null)
                {
                    httpResponse.code = HttpResponseCode.Success;
                    httpResponse.msg = "公众号链接生成成功！";
                    httpResponse.data = wxCode;
                }
                else {
                    httpResponse.msg = "公众号链接生成失败！";
                }
            }
            catch (Exception ex)
            {
                httpResponse.msg = string.Format("生成公众号二维码失败：{0}！", ex.Message);
            }
            return Json(httpResponse);
        }
        #endregion

        [HttpPost]
        public IHttpActionResult WxPayment(WxPayModel wxPayModel)
        {
            // Converts the amount from yuan to fen. For example, 12.34 * 100 gives 1234.
            // Convert.ToInt32 rounds to the nearest integer (halves to even) rather than
            // truncating, and the result overwrites total_fee.
            int r = 100;//金额转换成分为单位 ，比例

            object productId = "";
            HttpResponseModel httpResponse = new HttpResponseModel();
            httpResponse.code = HttpResponseCode.Fail;
            // trade_type is forced to JSAPI whatever the client sent, so GetPayUrl always takes
            // its JSAPI branch from here.
            wxPayModel.trade_type = "JSAPI";
            wxPayModel.total_fee = Convert.ToInt32(wxPayModel.total_fee * r);
            // GetPayUrl throws when the order call does not return SUCCESS. There is no try block
            // in this action, so that exception propagates out of the action.
            WxPayModel result = GetPayUrl(wxPayModel);
            if (result != null)
            {
                httpResponse.code = HttpResponseCode.Success;
                httpResponse.msg = "付款链接生成成功！";
                httpResponse.data=result;
            }
            else {
                httpResponse.msg = "付款链接生成失败！";
            }
            return Json(httpResponse);
        }

        /// <summary>
        /// 生成扫描支付模式一URL
        /// </summary>
        /// <param name="productId">商品ID</param>
        /// <returns>模式一URL</returns>
        public string GetPrePayUrl(string productId)
        {
            // Builds a scan-pay mode-one URL. Every field that takes part in the signature must be
            // set before MakeSign is called, which is why sign is set last.
            WxPayData data = new WxPayData();
            data.SetValue("appid", WxPayConfig.GetConfig().GetAppID());//公众账号ID
            data.SetValue("mch_id", DAL.WxPayConfig.GetConfig().GetMchID());//商户号
            data.SetValue("time_stamp", DAL.WxPayApi.GenerateTimeStamp());//时间戳
            data.SetValue("nonce_str", DAL.WxPayApi.GenerateNonceStr());//随机字符串
            data.SetValue("product_id", productId);//商品ID
            data.SetValue("sign", data.MakeSign());//签名
            string str = ToUrlParams(data.GetValues());//转换为URL串
            string url = "weixin://wxpay/bizpayurl?" + str;
            return url;
        }

        /// <summary>
        /// Joins entries as key=value pairs in the SortedDictionary's key order, so {appid=a,
        /// mch_id=b} becomes "appid=a&amp;mch_id=b". Values are not URL-encoded.
        /// </summary>
        private string ToUrlParams(SortedDictionary<string, object> map)
        {
            string buff = "";
            foreach (KeyValuePair<string, object> pair in map)
            {
                buff += pair.Key + "=" + pair.Value + "&";
            }
            // Only the trailing '&' needs removing here, since keys and values are concatenated
            // as-is; an empty map yields an empty string.
            buff = buff.Trim('&');
            return buff;
        }

        public WxPayModel GetPayUrl(WxPayModel wxPayModel)
        {
            // Calls the unified order API and shapes the reply for the client. It throws with
            // return_msg when return_code is not SUCCESS.
            WxPayModel result = new WxPayModel();
            // The merchant order number is product_id followed by the 14-digit yyyyMMddHHmmss
            // clock reading. For example, product_id 123 gives "123" plus those 14 digits, so two
            // calls for the same product in the same second produce the same number.
            result.product_id = wxPayModel.product_id.ToString() +  DateTime.Now.ToString("yyyyMMddHHmmss");
            WxPayData data = new WxPayData();
            data.SetValue("body", "示例物流");//商品描述
            data.SetValue("attach", "示例物流");//附加数据
            data.SetValue("out_trade_no", result.product_id); //商户订单号
            data.SetValue("total_fee", wxPayModel.total_fee.ToString());//总金额
            data.SetValue("time_start", DateTime.Now.ToString("yyyyMMddHHmmss"));//交易起始时间
            // The order window is ten minutes, from time_start to time_expire, both taken from the
            // local clock at call time.
            data.SetValue("time_expire", DateTime.Now.AddMinutes(10).ToString("yyyyMMddHHmmss"));//交易结束时间
            data.SetValue("goods_tag", "示例物流");//商品标记
            data.SetValue("trade_type", wxPayModel.trade_type);//交易类型
            // A missing openId is sent as an empty string instead of being left out.
            data.SetValue("openid", wxPayModel.openId!=null? wxPayModel.openId:"");//用户标识
            data.SetValue("product_id", result.product_id);//商品ID

            WxPayData unifiedOrderResult = DAL.WxPayApi.UnifiedOrder(data, 6);
            if (unifiedOrderResult.GetValue("return_code").ToString() == "SUCCESS")
            {
                // NATIVE orders return code_url and out_trade_no. JSAPI orders get the fields that
                // the client pay call needs. Any other trade_type returns a result carrying only
                // product_id.
                if (data.GetValue("trade_type").ToString() == "NATIVE")
                {
                    result.code_url = unifiedOrderResult.GetValue("code_url").ToString();
                    result.out_trade_no = data.GetValue("out_trade_no").ToString();
                }
                if (data.GetValue("trade_type").ToString() == "JSAPI")
                {
                    // The package value must be the literal "prepay_id=" followed by the prepay id
                    // from the unified order reply.
                    result.package = "prepay_id=" + unifiedOrderResult.GetValue("prepay_id").ToString();
                    result.signType = "MD5";
                    // A new timestamp and nonce are generated for the client call; they are not
                    // the values used in the unified order request.
                    result.timeStamp = DAL.WxPayApi.GenerateTimeStamp();
                    result.nonceStr = DAL.WxPayApi.GenerateNonceStr();
                    //二次签名
                    WxPayData twicedata = new WxPayData();
                    // The second signature covers exactly appId, nonceStr, package, signType and
                    // timeStamp. The appId comes from GetAppID_X, not from the GetAppID getter
                    // used in GetPrePayUrl. The signed values and paySign are returned together,
                    // so the client must send them unchanged.
                    twicedata.SetValue("appId", WxPayConfig.GetConfig().GetAppID_X());
                    twicedata.SetValue("nonceStr", result.nonceStr);
                    twicedata.SetValue("package", result.package);
                    twicedata.SetValue("signType", result.signType);
                    twicedata.SetValue("timeStamp", result.timeStamp);
                    result.paySign = twicedata.MakeSign();
                }
            }
            else
            {
                throw new Exception(unifiedOrderResult.GetValue("return_msg").ToString());
            }
            return result;
        }

        #region

        [HttpPost]
        public IHttpActionResult GetWXInfo()
        {
            HttpResponseModel httpResponse = new HttpResponseModel();
            httpResponse.code = HttpResponseCode.Fail;
            // The body is parsed the same way as the mini-program login: raw string, URL-decoded,
            // then deserialized into Conditions.
            string path = System.Web.HttpContext.Current.Server.UrlDecode(Request.Content.ReadAsStringAsync().Result);
            Conditions str1 = Transformation.ToObject<Conditions>(path);
            // 操作的客户端SessionId

            UserSession LoginSession = new UserSession();
            // UrlDecode turns '+' into a space and "%2B" into '+'. Both are mapped back to "%2B",
            // so the validators receive the token in its encoded form.
            str1.Token = str1.Token.Replace("+", "%2B").Replace(" ", "%2B");
            // Either an internal or an external session is accepted. Only when both checks fail
            // does the caller get the re-login message.
            if (!CommonFunctionHelper.ValidSession(str1.Token, out LoginSession) && !CommonFunctionHelper.ExternalValidSession(str1.Token, out LoginSession))
            {
                httpResponse.msg = string.Format("身份识别错误，请重新登录！");
                return Json(httpResponse);
            }
            else {
                DataTable tablein = Transformation.ToTable(Transformation.ToJson(str1.tjdsz提交的数组));
                DataRow Infoin = tablein.Rows[0];

                WxPayModel result = new WxPayModel();
                result.timeStamp = DAL.WxPayApi.GenerateTimeStamp();
                result.nonceStr = DAL.WxPayApi.GenerateNonceStr();
                // The official-account appid and key come from the cached info of the company
                // named in the request row.
                var cinfo = CommonCache.GetCompanyInfo(Infoin["Company"].ToString());
                result.appId = cinfo.GzhAppid;

                result.url = Infoin["url"].ToString();
                result.FGROUPNUMBER = Infoin["FGROUPNUMBER"].ToString();
                result.TZ = Infoin["TZ"].ToString();
                result.imgUrl = Infoin["imgUrl"].ToString();
                
                // A token and a jsapi ticket are fetched on every call, using the company's
                // credentials rather than the static app settings.
                AccessToken accessToken = WxCode.GetGzhAccessToken(result.appId, cinfo.GzhAppKey);
                Ticket ticket = WxCode.GetTicket(accessToken.Access_token, "jsapi");

                // This is the JS-SDK signature string: keys in the fixed order jsapi_ticket,
                // noncestr, timestamp, url, with the page url taken raw. Its SHA1 goes back in
                // paySign together with the same nonce and timestamp, and the page must configure
                // the SDK with exactly these values.
                var sha1Str = "jsapi_ticket=" + ticket.ticket + "&noncestr=" + result.nonceStr + "&timestamp=" + result.timeStamp + "&url=" + Infoin["url"].ToString();
                String sha1 = WxCode.Sha1(sha1Str);
                result.paySign = sha1;
                logger.Info(JsonConvert.SerializeObject(accessToken)+"||ticket:"+ JsonConvert.SerializeObject(ticket) + "||sha1Str:"+ sha1Str+ "||wxpay:" + JsonConvert.SerializeObject(result));
                httpResponse.code = HttpResponseCode.Success;
                httpResponse.data = result;
                return Json(httpResponse);
            }
        }

        /// <summary>
        /// 获取微信支付结果（查询订单接口）
        /// </summary>
        /// <param name="wxpaymodel"></param>
        /// <returns></returns>
        [HttpPost]
        public IHttpActionResult getPayResult(WxPayModel wxpaymodel)
        {

            HttpResponseModel httpResponse = new HttpResponseModel();
            httpResponse.code = HttpResponseCode.Fail;

            WxPayData data = new WxPayData();
            // A WeChat transaction id takes priority; the merchant order number is sent only when
            // transaction_id is empty.
            if (!string.IsNullOrEmpty(wxpaymodel.transaction_id))
            {
                data.SetValue("transaction_id", wxpaymodel.transaction_id);//微信订单号
            }
            else {
                data.SetValue("out_trade_no", wxpaymodel.out_trade_no);//商户系统内部的订单号,
            }

            WxPayData result = DAL.WxPayApi.OrderQuery(data, 6);
            string result_code = result.GetValue("result_code").ToString();
            // Success only reflects result_code being SUCCESS, and the whole query reply is
            // returned as data. The caller must read the trade state fields from that reply
            // itself.
            if (result_code == "SUCCESS")
            {
                httpResponse.code = HttpResponseCode.Success;
                httpResponse.data = result;
            }
            return Json(httpResponse);
        }
        #endregion

        #region 合利宝
        [HttpPost]
        public IHttpActionResult WxPayAppPayPublic(WxPayModel wxPayModel)
        {
            HttpResponseModel httpResponse = new HttpResponseModel();
            httpResponse.code = HttpResponseCode.Fail;
            // 操作的客户端SessionId
            UserSession LoginSession = new UserSession();
    
            try
            {
                // Only an external session is accepted here. CustomerId is then taken from that
                // session, overwriting any value the client sent.
                if (!CommonFunctionHelper.ExternalValidSession(wxPayModel.Token, out LoginSession))
                {
                    httpResponse.msg = string.Format("身份识别错误，请重新登录！");
                    return Json(httpResponse);
                }
                wxPayModel.CustomerId = LoginSession.UserId;
                WxPayModel retvalue = HLBwxpayDALHelper.WxPayAppPayPublic(wxPayModel);
                if (retvalue != null)
                {
                    httpResponse.code = HttpResponseCode.Success;
                    httpResponse.data = retvalue;
                    httpResponse.msg = "合利宝公众号支付订单生成成功！";
                }
                else
                {
                    httpResponse.msg = "合利宝公众号支付订单生成失败！";
                }
            }
            catch (Exception ex)
            {
                // Failures are written to the error log with the session resolved so far, and the
                // raw exception message is returned to the client.
                CommonController.WriteErroLog(LoginSession, ErrorLogType.WxPayAPPLET, "", false, CommonFunctionHelper.GetExceptionMessage(ex));
                httpResponse.msg = ex.Message;
            }

            return Json(httpResponse);
        }

        [HttpPost]
        public IHttpActionResult WxPayScan(WxPayModel wxPayModel)
        {
            HttpResponseModel httpResponse = new HttpResponseModel();
            httpResponse.code = HttpResponseCode.Fail;
            // 操作的客户端SessionId
            UserSession LoginSession = new UserSession();

            try
            {
                // Accepts either session type. The out parameter ends up holding whichever session
                // the last executed check wrote.
                if (!CommonFunctionHelper.ExternalValidSession(wxPayModel.Token, out LoginSession) && !CommonFunctionHelper.ValidSession(wxPayModel.Token, out LoginSession))
                {
                    httpResponse.msg = string.Format("身份识别错误，请重新登录！");
                    return Json(httpResponse);
                }
                // The external check runs again so that CustomerId is set only for external
                // sessions and LoginSession holds the external session. Callers with only an
                // internal session keep the CustomerId they sent.
                if (CommonFunctionHelper.ExternalValidSession(wxPayModel.Token, out LoginSession))
                {
                    wxPayModel.CustomerId = LoginSession.UserId;
                }
                WxPayModel retvalue = HLBwxpayDALHelper.WxPayScan(wxPayModel);
                if (retvalue != null)
                {
                    httpResponse.code = HttpResponseCode.Success;
                    httpResponse.data = retvalue;
                    httpResponse.msg = "合利宝微信扫码支付订单生成成功！";
                }
                else
                {
                    httpResponse.msg = "合利宝微信扫码支付订单生成失败！";
                }
            }
            catch (Exception ex)
            {
                CommonController.WriteErroLog(LoginSession, ErrorLogType.WxPayAPPLET, "", false, CommonFunctionHelper.GetExceptionMessage(ex));
                httpResponse.msg = ex.Message;
            }
            return Json(httpResponse);
        }

        [HttpPost]
        public IHttpActionResult AliPayScan(WxPayModel wxPayModel)
        {
            HttpResponseModel httpResponse = new HttpResponseModel();
            httpResponse.code = HttpResponseCode.Fail;
            // 操作的客户端SessionId
            UserSession LoginSession = new UserSession();

            try
            {
                if (!CommonFunctionHelper.ExternalValidSession(wxPayModel.Token, out LoginSession) && !CommonFunctionHelper.ValidSession(wxPayModel.Token, out LoginSession))
                {
                    httpResponse.msg = string.Format("身份识别错误，请重新登录！");
                    return Json(httpResponse);
                }
                // Same session handling as WxPayScan. Only external sessions have CustomerId
                // replaced from the session.
                if (CommonFunctionHelper.ExternalValidSession(wxPayModel.Token, out LoginSession))
                {
                    wxPayModel.CustomerId = LoginSession.UserId;
                }
             
                WxPayModel retvalue = HLBwxpayDALHelper.AliPayScan(wxPayModel);
                if (retvalue != null)
                {
                    httpResponse.code = HttpResponseCode.Success;
                    httpResponse.data = retvalue;
                    httpResponse.msg = "合利宝-AliPay支付订单生成成功！";
                }
                else
                {
                    httpResponse.msg = "合利宝-AliPay支付订单生成失败！";
                }
            }
            catch (Exception ex)
            {
                CommonController.WriteErroLog(LoginSession, ErrorLogType.AliPayScan, "", false, CommonFunctionHelper.GetExceptionMessage(ex));
                httpResponse.code = HttpResponseCode.Fail;
                httpResponse.msg = ex.Message;
            }
            return Json(httpResponse);
        }
        /// <summary>
        /// 合利宝回调结果
        /// </summary>
        /// <param name="hLBDto"></param>
        /// <returns></returns>
        [HttpPost]
        public HttpResponseMessage WxPayCallback(HLBDto hLBDto)
        {
           // The reply body: "SUCCESS" when the decrypted orderStatus is SUCCESS, "Fail" for any
           // other status.
           string str3 = "";
            logger.Info("合利宝回调,传入参数：" + StringUtils.JsonToString(hLBDto));
            string r = hLBDto.content;
           
            // Restores the '+' characters of the encrypted content, which arrive as spaces after
            // form decoding. Without this step the decryption input would be altered.
            r = r.Replace(" ", "+");
            string jsonstring = "";
            // productCode selects the AES key. These three codes match the key choice in
            // requestEncryptByAES, and any other code throws, which this action does not catch.
            if (hLBDto.productCode.Equals("ALIPAYSCAN"))
            {
                jsonstring = MIROVIA.Services.YN.DAL.HLBwxpayDALHelper.DecryptByAES(r, ConfigHelper.GetConfigValue(ConfigKey.aesKeyScanAliPay));

            }
            else if (hLBDto.productCode.Equals("WXPAYOA"))
            {
                jsonstring = MIROVIA.Services.YN.DAL.HLBwxpayDALHelper.DecryptByAES(r, ConfigHelper.GetConfigValue(ConfigKey.aesKeyPublic));
            }
            else if (hLBDto.productCode.Equals("WXPAYSCAN"))
            {
                jsonstring = MIROVIA.Services.YN.DAL.HLBwxpayDALHelper.DecryptByAES(r, ConfigHelper.GetConfigValue(ConfigKey.aesKeyScan));
            }
            else
            {
                throw new Exception("未定义的支付类型：" + hLBDto.productCode);
            }
            Newtonsoft.Json.Linq.JObject json = (Newtonsoft.Json.Linq.JObject)Newtonsoft.Json.JsonConvert.DeserializeObject(jsonstring);
            string r1 = json.Value<string>("orderStatus");
            logger.Info("合利宝回调,传入参数：" + StringUtils.JsonToString(hLBDto) + "解析后：" + jsonstring);
            HLBResponseContent hlbContent = new HLBResponseContent();
            hlbContent.orderNo = json.Value<string>("orderNo");//是 商户订单号 直接返回平台的订单号
            hlbContent.finishDate = json.Value<string>("finishDate");//否 完成时间 格式为 yyyyMMddHHmmss
            hlbContent.orderStatus = json.Value<string>("orderStatus");//是 平台状态码
            // orderAmount stays 0 when conversion throws, and that exception is swallowed. The
            // SUCCESS branch below reads orderAmount again with Convert.ToDecimal, without such
            // protection.
            decimal orderAmount = 0;
            try
            {
                orderAmount = json.Value<Decimal>("orderAmount");
            }
            catch (Exception)
            {
            }
            hlbContent.orderAmount = orderAmount;//是 订单金额 单位为元 如果成功则原样返回 如果失败则返回0.00（小数点后面两位）
            // Orders starting with "CZ" are recharges and map to "000000", which skips the waybill
            // update. Any other order uses the text before the first '_' as the waybill id, so
            // "1024_3" gives "1024". A blank orderNo stays "".
            string orderNo = "";
            if (!string.IsNullOrWhiteSpace(json.Value<string>("orderNo")))
            {
                string NO = json.Value<string>("orderNo");
                if (NO.StartsWith("CZ"))
                {
                    orderNo = "000000";
                }
                else
                {
                    orderNo = NO.Split('_')[0];
                }
            }
            // serialNumber must be present in the decrypted content, because GetValue returns null
            // for a missing key and ToString then throws.
            string ret = json.GetValue("serialNumber").ToString();
            // Receipt processing runs before the waybill update and for any status. Its boolean
            // result is ignored, but an exception it rethrows ends the callback.
            processPayCompletedEvent(ret, hlbContent);
            logger.Info("充值结果：4" + StringUtils.JsonToString(ret));
            if (r1 == "SUCCESS")
            {
                //成功
                WayBillFeeDetailsModel wayBillFeeDetailModel = new WayBillFeeDetailsModel();
                // For a recharge, Convert.ToInt32("000000") gives 0. The model is still built, but
                // the orderNo check below keeps it from being saved.
                wayBillFeeDetailModel.WayBillId = Convert.ToInt32(orderNo);
                wayBillFeeDetailModel.WriteOffAmount = Convert.ToDecimal(json.GetValue("orderAmount").ToString());
                wayBillFeeDetailModel.PaymentSerialNO = json.GetValue("serialNumber").ToString();
                wayBillFeeDetailModel.OutTradeNo = json.GetValue("orderNo").ToString();
                wayBillFeeDetailModel.PaymentStatus = PaymentStatus.Paid;
                wayBillFeeDetailModel.WriteOffStatus = WriteOffStatus.Complete;
                // finishDate must be exactly 14 digits in yyyyMMddHHmmss format, or ParseExact
                // throws. It is stored reformatted as "yyyy-MM-dd HH:mm:ss".
                wayBillFeeDetailModel.PaymentDate = DateTime.ParseExact(json.GetValue("finishDate").ToString(), "yyyyMMddHHmmss", System.Globalization.CultureInfo.InvariantCulture).ToString("yyyy-MM-dd HH:mm:ss");
                wayBillFeeDetailModel.Remarks = string.Format("订单{0}支付成功,支付订单为{1}", orderNo, json.GetValue("orderNo").ToString());
                if (orderNo != "000000")
                {
                    bool result = WayBillDALHelper.ModifyWayBillFee(wayBillFeeDetailModel);
                   
                }
                logger.Info("合利宝回调,传入参数：" + StringUtils.JsonToString(hLBDto) + "解析后：" + StringUtils.JsonToString(hlbContent));
                loggerWeChat.Info("合利宝回调,传入参数：" + StringUtils.JsonToString(hLBDto) + "解析后：" + StringUtils.JsonToString(wayBillFeeDetailModel));
                str3 = "SUCCESS";
            }
            else
            {
                // A non-success status puts the waybill fee back to TobePaid and clears
                // WriteOffStatus, with a remark naming both order numbers.
                WayBillFeeDetailsModel wayBillFeeDetailModel = new WayBillFeeDetailsModel();
                wayBillFeeDetailModel.WayBillId = Convert.ToInt32(orderNo);
                wayBillFeeDetailModel.PaymentStatus = PaymentStatus.TobePaid;
                wayBillFeeDetailModel.WriteOffStatus = "";
                wayBillFeeDetailModel.Remarks = string.Format("订单{0}支付失败,支付订单为{1}", orderNo, json.GetValue("orderNo").ToString());
                if (orderNo != "000000")
                {
                    bool result = WayBillDALHelper.ModifyWayBillFee(wayBillFeeDetailModel);
                    
                }
                logger.Info("合利宝回调,传入参数：" + StringUtils.JsonToString(hLBDto) + "解析后：" + StringUtils.JsonToString(hlbContent));
                loggerWeChat.Info("合利宝回调,传入参数：" + StringUtils.JsonToString(hLBDto) + "解析后：" + StringUtils.JsonToString(wayBillFeeDetailModel));
                str3 = "Fail";
            }
            // The reply is plain UTF-8 text rather than JSON, so the status word is the whole
            // response body.
            HttpResponseMessage result2 = new HttpResponseMessage { Content = new StringContent(str3, Encoding.UTF8, "text/plain") };

            return result2;
        }

        #region 公众号登录相关

        /// <summary>
        /// 公众号授权登录
        /// </summary>
        /// <param name="weiXinAccessTokenModel">公众号-登录传输信息</param>
        /// <returns></returns>
        [HttpPost]
        public IHttpActionResult WxGzhLogin(WeiXinAccessTokenModel weiXinAccessTokenModel)
        {
            CustomerModel customerModel = new CustomerModel();
            HttpResponseModel httpResponse = new HttpResponseModel();
            httpResponse.code = HttpResponseCode.Fail;
            // A blank Company is rejected before anything else runs.
            if (string.IsNullOrWhiteSpace(weiXinAccessTokenModel.Company))
            {
                httpResponse.code = HttpResponseCode.Fail;
                httpResponse.msg = "请传入登录的公司！";
                return Json(httpResponse);
            }
            try
            {
                UserSession LoginSession = new UserSession();
                // LoginCompany is resolved from the lower-cased request URI through the cache, not
                // from the request body.
                LoginSession.LoginCompany = CommonCache.GetCompanyName(ControllerContext.Request.RequestUri.ToString().ToLower());
                // type is cleared so the helper sees an official-account login. The mini-program
                // action sends its own type label instead.
                weiXinAccessTokenModel.type = null;
                customerModel = WxLoginDALHelper.WxGzhLogin(weiXinAccessTokenModel, LoginSession);
                // A null model from the helper means the login failed, and the result is logged at
                // both info and error level.
                if (customerModel != null)
                {
                    httpResponse.code = HttpResponseCode.Success;
                    httpResponse.msg = "登录授权成功！";
                    httpResponse.data = customerModel;
                    logger.Info( JsonConvert.SerializeObject(httpResponse)+ "登录参数：" + ToLogJson(weiXinAccessTokenModel));
                }
                else
                {
                    httpResponse.code = HttpResponseCode.Fail;
                    httpResponse.msg = "登录授权失败！";
                    httpResponse.data = customerModel;

                    logger.Info(JsonConvert.SerializeObject(httpResponse));

                    logger.Error(JsonConvert.SerializeObject(httpResponse) + "登录参数：" + ToLogJson(weiXinAccessTokenModel));
                }
            }
            catch (Exception ex)
            {
                logger.Error(JsonConvert.SerializeObject(ex) + "登录参数：" + ToLogJson(weiXinAccessTokenModel));
                httpResponse.msg = string.Format("登录失败：{0}！", ex.Message);
            }
            return Json(httpResponse);
        }

        /// <summary>
        /// 公众号绑定登录
        /// </summary>
        /// <param name="weiXinAccessTokenModel">公众号-登录传输信息</param>
        /// <returns></returns>
        [HttpPost]
        public IHttpActionResult BindWxGzhLogin(WeiXinAccessTokenModel weiXinAccessTokenModel)
        {
            CustomerModel customerModel = new CustomerModel();
            HttpResponseModel httpResponse = new HttpResponseModel();
            httpResponse.code = HttpResponseCode.Fail;
            try
            {
                UserSession LoginSession = new UserSession();
                LoginSession.LoginCompany = CommonCache.GetCompanyName(ControllerContext.Request.RequestUri.ToString().ToLower());
                // The bind helper runs only when both Email and Pwd are non-blank. Otherwise
                // customerModel keeps the instance created at the top of the method.
                if (!string.IsNullOrWhiteSpace(weiXinAccessTokenModel.Email) && !string.IsNullOrWhiteSpace(weiXinAccessTokenModel.Pwd))
                {
                     customerModel = WxLoginDALHelper.BindWxGzhLogin(weiXinAccessTokenModel, LoginSession);
                }
                if (customerModel != null)
                {
                    httpResponse.code = HttpResponseCode.Success;
                    httpResponse.msg = "登录授权成功！";
                    httpResponse.data = customerModel;
                    logger.Info(JsonConvert.SerializeObject(httpResponse) + "登录参数：" + ToLogJson(weiXinAccessTokenModel));
                }
                else
                {
                    httpResponse.code = HttpResponseCode.Fail;
                    httpResponse.msg = "登录授权失败！";
                    httpResponse.data = customerModel;
                    logger.Error(JsonConvert.SerializeObject(httpResponse) + "登录参数：" + ToLogJson(weiXinAccessTokenModel));
                }
            }
            catch (Exception ex)
            {
                logger.Error(JsonConvert.SerializeObject(ex) + "登录参数：" + ToLogJson(weiXinAccessTokenModel));
                httpResponse.msg = string.Format("登录失败：{0}！", ex.Message);
            }
            return Json(httpResponse);
        }

        /// <summary>
        /// 查询是否关注公众号
        /// </summary>
        /// <param name="weiXinAccessTokenModel">登录传输信息</param>
        /// <returns></returns>
        [HttpPost]
        public IHttpActionResult CheckIsFollow(WeiXinAccessTokenModel weiXinAccessTokenModel)
        {
            // The incoming model is logged through ToLogJson, so Pwd, Secret and access_token are
            // blanked in the log while the object itself is left unchanged.
            logger.Info("传入参数：" + ToLogJson(weiXinAccessTokenModel));
            // 操作的客户端SessionId
            HttpResponseModel httpResponse = new HttpResponseModel();
            httpResponse.code = HttpResponseCode.Fail;
            UserSession LoginSession = new UserSession();
            // Either session type is accepted; when both checks fail the caller gets the re-login
            // message and nothing is queried.
            if (!CommonFunctionHelper.ValidSession(weiXinAccessTokenModel.Token, out LoginSession) && !CommonFunctionHelper.ExternalValidSession(weiXinAccessTokenModel.Token, out LoginSession))
            {
                httpResponse.msg = string.Format("身份识别错误，请重新登录！");
                return Json(httpResponse);
            }
            CustomerModel customerModel = WxLoginDALHelper.QueryCustomerbyId(weiXinAccessTokenModel);
            // A follow check needs both a stored OpenId and a Company. Otherwise subscribe is
            // reported as "0".
            if (!string.IsNullOrWhiteSpace(customerModel.OpenId)
                &&!string.IsNullOrWhiteSpace(customerModel.Company))
            {
                V_CompanyInfoModel companyInfomodel = new V_CompanyInfoModel();

                companyInfomodel = CommonCache.GetCompanyInfo(customerModel.Company);
                weiXinAccessTokenModel.Appid = companyInfomodel.GzhAppid;
                weiXinAccessTokenModel.Secret = companyInfomodel.GzhAppKey;
                // The company's official-account credentials replace whatever Appid and Secret the
                // client sent. If either is blank, the check is skipped and subscribe is "0".
                if (!string.IsNullOrWhiteSpace(weiXinAccessTokenModel.Appid) && !string.IsNullOrWhiteSpace(weiXinAccessTokenModel.Secret))
                {
                    AccessToken accessToken = WxCode.GetGzhAccessToken(weiXinAccessTokenModel.Appid, weiXinAccessTokenModel.Secret);

                    logger.Info("查询到token参数：" + JsonConvert.SerializeObject(accessToken));
                    if (!string.IsNullOrWhiteSpace(accessToken.Access_token))
                    {
                        accessToken.openid = customerModel.OpenId;
                        // The user-info call is made with the company token and the stored OpenId,
                        // and only its subscribe flag is copied back to the caller.
                        WeiXinAccessTokenModel weiXinAccessToken = WxCode.GetUserInfo_F(accessToken.Access_token, accessToken.openid);
                        logger.Info("查询到用户信息：" + JsonConvert.SerializeObject(weiXinAccessToken));
                        weiXinAccessTokenModel.subscribe = weiXinAccessToken.subscribe;
                        weiXinAccessTokenModel.publicImg = customerModel.publicImg;
                        weiXinAccessTokenModel.openid = accessToken.openid;
                    }
                    else
                    {
                        logger.Info("异常情况2：" + JsonConvert.SerializeObject("acctok"));
                        weiXinAccessTokenModel.subscribe = "0";
                        weiXinAccessTokenModel.publicImg = customerModel.publicImg;
                    }
                }
                else
                {
                    // The secret appears in this log line only when it is blank; otherwise
                    // asterisks are written in its place.
                    logger.Info("异常情况1：APPID：" + weiXinAccessTokenModel.Appid+"；Secret"+ (string.IsNullOrWhiteSpace(weiXinAccessTokenModel.Secret) ? weiXinAccessTokenModel.Secret : "******"));
                    weiXinAccessTokenModel.subscribe = "0";
                    weiXinAccessTokenModel.publicImg = customerModel.publicImg;

                }
            }
            else
            {
                weiXinAccessTokenModel.subscribe = "0";
                weiXinAccessTokenModel.publicImg = customerModel.publicImg;
            }
            // Once the session check has passed, the response is always Success. subscribe is "0"
            // whenever the lookup could not be completed, and publicImg always comes from the
            // stored customer.
            httpResponse.code = HttpResponseCode.Success;
            httpResponse.msg = "登录授权成功！";
            httpResponse.data = weiXinAccessTokenModel;
            return Json(httpResponse);
        }
        #endregion

        #region Pc扫码登录

        /// <summary>
        /// PC扫码登录
        /// </summary>
        /// <param name="weiXinAccessTokenModel">登录传输信息</param>
        /// <returns></returns>
        [HttpPost]
        public IHttpActionResult WxPcLogin(WeiXinAccessTokenModel weiXinAccessTokenModel)
        {
            CustomerModel customerModel = new CustomerModel();
            HttpResponseModel httpResponse = new HttpResponseModel();
            httpResponse.code = HttpResponseCode.Fail;

            // No session check is made here; a null model from the helper is the only failure
            // signal.
            customerModel = WxLoginDALHelper.WxPcLogin(weiXinAccessTokenModel);
            if (customerModel != null)
            {
                httpResponse.code = HttpResponseCode.Success;
                httpResponse.msg = "登录授权成功！";
                httpResponse.data = customerModel;
            }
            else
            {
                httpResponse.code = HttpResponseCode.Fail;
                httpResponse.msg = "登录授权失败！";
                httpResponse.data = customerModel;
            }
            return Json(httpResponse);
        }
        #endregion


        /// <summary>
        /// Settles the receipt that matches the gateway serial number. On success it attaches the
        /// waybill to the receipt and audits it; on failure it prepends a failure note to the
        /// receipt's remarks. It returns the DAL result, or false when there is nothing to do.
        /// </summary>
        private bool processPayCompletedEvent(string serialNumber, HLBResponseContent hlbContent)
        {
            try
            {
                // A blank serial number skips all work, and false is returned.
                if (!string.IsNullOrWhiteSpace(serialNumber))
                {
                    var receiptM = ReceiptDALHelper.QueryReceipt(null, new ReceiptModel() { SerialNumber = serialNumber }).FirstOrDefault<ReceiptModel>();
                    if (hlbContent.orderStatus.Equals("SUCCESS"))
                    {
                        // Auditing happens only for an existing receipt whose AuditStatus is set
                        // and is not "1". A repeated success callback for an already audited
                        // receipt does nothing, and false is returned.
                        if (receiptM != null && receiptM.AuditStatus != null && !receiptM.AuditStatus.Equals("1"))
                        {
                            string remarks = "";
                            string outMsg = "";

                            // For waybill payments, the waybill is attached to the receipt before
                            // the audit; recharge orders go straight to the audit.
                            if (!hlbContent.orderNo.StartsWith("CZ"))//非CZ开头的订单为运单支付
                            {
                                V_WayBillModel model = null;
                                // The waybill id is the text before the first '_', so "1024_3"
                                // gives 1024. Non-numeric text leaves bid at -1, and then no
                                // water-list entry is added.
                                string s = hlbContent.orderNo.Split('_')[0];
                                long bid = -1;
                                if (s != null && s.Length > 0)
                                {
                                    try
                                    {
                                        bid = Convert.ToInt64(s);
                                    }
                                    catch (Exception)
                                    { }

                                    model = WayBillDALHelper.QueryWayBillDetailById(s, null);
                                }

                                List<WaterListModel> WaterLists = new List<WaterListModel>();
                                WaterListModel water = new WaterListModel();
                                water.WayBillId = bid;
                                if (model != null)
                                {
                                    water.Amount = model.ActualPayment;

                                    // The receipt amount is compared with the waybill's
                                    // ActualPayment. For example, 100 against 120 records
                                    // "充值金额100小于运单费用" in the remark.
                                    if (receiptM.Amount > model.ActualPayment)
                                    {
                                        outMsg = "充值金额" + receiptM.Amount.ToString() + "大于运单费用";
                                    }
                                    else if (receiptM.Amount < model.ActualPayment)
                                    {
                                        outMsg = "充值金额" + receiptM.Amount.ToString() + "小于运单费用";
                                    }

                                }

                                if (bid > 0)
                                    WaterLists.Add(water);

                                // When an entry was added, the remark records the waybill id, its
                                // freight and any amount mismatch.
                                if (WaterLists.Count() > 0 && !remarks.Contains(s))
                                {
                                    remarks = "(追加水单：" + s + " 运费：" + model.ActualPayment + "," + outMsg + ") ";
                                    logger.Info(remarks);
                                }
                                else if (remarks.Contains("追加水单"))
                                {
                                    remarks = "(追加水单失败，Callback.orderNo:" + hlbContent.orderNo + "," + outMsg + ") ";
                                    logger.Info(remarks);
                                }

                                // The receipt is saved with the remark and water list first, so
                                // the audit below works on a receipt that already has its waybill
                                // attached.
                                ReceiptModel receipts = new ReceiptModel() { Id = receiptM.Id, Remarks = remarks, WaterList = WaterLists };
                                logger.Info("充值结果：1" + StringUtils.JsonToString(receipts));
                                ReceiptDALHelper.ModifyReceipt(receipts);
                            }
                            UserSession us = new UserSession();
                            // The audit sets AuditStatus to "1" and carries the receipt's customer
                            // and currency. Its remark puts the success note and finish time in
                            // front of the waybill note.
                            ReceiptModel receiptToAudit = new ReceiptModel() { Id = receiptM.Id, AuditStatus = "1", CustomerId = receiptM.CustomerId, CurrencyId = receiptM.CurrencyId };
                            string s2 = "(充值结果：成功,完成时间 " + hlbContent.finishDate + ",系统审核) ";
                            receiptToAudit.Remarks = s2 + remarks;
                            logger.Info("充值结果：2" + StringUtils.JsonToString(receiptToAudit));
                            receiptToAudit.FormNO = ""; ;
                            return WriteOffDALHelper.AuditReceipt(us, receiptToAudit);
                        }
                    }

                    // On failure only the remark changes: the failure note, finish time and
                    // platform status are put in front of the existing remarks, and AuditStatus is
                    // not touched.
                    if (receiptM != null)
                    {
                        //支付失败
                        if (!hlbContent.orderStatus.Equals("SUCCESS"))
                        {
                            UserSession us = new UserSession();
                            ReceiptModel receiptToAudit = new ReceiptModel() { Id = receiptM.Id, CustomerId = receiptM.CustomerId };
                            string s2 = "(充值结果：失败,完成时间" + hlbContent.finishDate + ",平台状态码 " + hlbContent.orderStatus + ") ";
                            receiptToAudit.Remarks = s2 + receiptM.Remarks;
                            logger.Info("充值结果：3" + StringUtils.JsonToString(receiptToAudit));
                            return ReceiptDALHelper.ModifyReceipt(receiptToAudit);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and then rethrown, so WxPayCallback ends without writing its
                // reply.
                logger.Info("充值结果：错误5" + StringUtils.JsonToString(ex));
                throw ex;
            }
            return false;
        }

        [HttpPost]
        public IHttpActionResult requestEncryptByAES(HLBResponseContent hlbContent)
        {
            string str3 = "";
            HttpResponseModel httpResponse = new HttpResponseModel();

            string key = "";
            string sign = "";
            UserSession LoginSession = new UserSession();
            // Only an internal session is accepted here, unlike the payment actions that also
            // allow external ones.
            if (!CommonFunctionHelper.ValidSession(hlbContent.Token, out LoginSession))
            {
                httpResponse.code = HttpResponseCode.Fail;
                httpResponse.msg = string.Format("身份识别错误，请重新登录！");
                return Json(httpResponse);
            }
            // The token is cleared after validation, before the model is handed to ProcessContent.
            hlbContent.Token = null;

            // productCode selects both the AES key and the signing key. The AES key choice mirrors
            // the decryption in WxPayCallback, and an unknown code throws.
            if (hlbContent.productCode.Equals("ALIPAYSCAN"))
            {
                key = ConfigHelper.GetConfigValue(ConfigKey.aesKeyScanAliPay);
                sign = ConfigHelper.GetConfigValue(ConfigKey.signKeyScanAliPay);

            }
            else if (hlbContent.productCode.Equals("WXPAYOA"))
            {
                key = ConfigHelper.GetConfigValue(ConfigKey.aesKeyPublic);
                sign = ConfigHelper.GetConfigValue(ConfigKey.signKeyPublic);
            }
            else if (hlbContent.productCode.Equals("WXPAYSCAN"))
            {
                key = ConfigHelper.GetConfigValue(ConfigKey.aesKeyScan);
                sign = ConfigHelper.GetConfigValue(ConfigKey.signKeyScan);
            }
            else
            {
                throw new Exception("未定义的支付类型：" + hlbContent.productCode);
            }
            var number = ConfigHelper.GetConfigValue(ConfigKey.hlbNumber);


            // The merchant number, keys and content produce the HLBDto returned as data. code is
            // not set on this path.
            HLBDto hLBDto = HLBwxpayDALHelper.ProcessContent<HLBResponseContent>(number, key, sign, hlbContent);

            httpResponse.data = hLBDto;

            loggerWeChat.Debug("loggerWeChat:" + StringUtils.JsonToString(httpResponse.data));
            loggerWeChat.Debug("loggerWeChat:Exception Object" + StringUtils.JsonToString(new Exception("未定义的支付类型：" + hlbContent.productCode)));

            return Json(httpResponse);
        }
        #endregion

        /// <summary>
        /// 序列化登录信息用于日志，隐藏密码与密钥
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        private static string ToLogJson(WeiXinAccessTokenModel model)
        {
            // A null model is serialized directly, which gives "null".
            if (model == null)
            {
                return JsonConvert.SerializeObject(model);
            }
            // The three secrets are saved, set to null for serialization and then restored.
            // Callers keep their model unchanged and can go on using it after logging.
            string pwd = model.Pwd;
            string secret = model.Secret;
            string accessToken = model.access_token;
            model.Pwd = null;
            model.Secret = null;
            model.access_token = null;
            string json = JsonConvert.SerializeObject(model);
            model.Pwd = pwd;
            model.Secret = secret;
            model.access_token = accessToken;
            return json;
        }
    }
}
