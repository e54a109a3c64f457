/*
 * Builds payment orders for three gateway product codes (WXPAYOA, WXPAYSCAN, ALIPAYSCAN), posts
 * them to a configured gateway, and records the outcome. Each public entry method fills an
 * HLBRequestBaseDto and passes it to ProcessRequestDto, which AES-encrypts the JSON and signs the
 * flattened fields with CreateSign. The reply's content field is decrypted with DecryptByAES. On
 * errorCode "0000", processPayRequestEvent adds a receipt through ReceiptDALHelper, and both
 * outcomes write an operation log. The WXPAYOA path may first write off a coupon, then resolves
 * the payer's openId through WxPayPostData and QueryCustomerById. Lower helpers handle hex,
 * sorting, query-string and JSON string building.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Security.Cryptography;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Web;
using System.Reflection;
using MIROVIA.Services.YN.Model;
using MIROVIA.Services.YN.Library;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Data;
using System.Data.SqlClient;
using Dapper;
using System.Configuration;

namespace MIROVIA.Services.YN.DAL
{
    /// <summary>
    /// Every member is static and the class holds no instance state, so calls share only the config
    /// values read once at type load.
    /// </summary>
    public class HLBwxpayDALHelper
    {
        /// <summary>
        /// Key removed from the dictionary before signing, so a property named "sign" is never part
        /// of the string it signs.
        /// </summary>
        public const string SignFiled = "sign";

        /// <summary>
        /// Static initializers run on first use of the class; a missing app setting makes ToString
        /// throw, which surfaces as a TypeInitializationException from every member of this class.
        /// </summary>
        private static string WxAppID = ConfigurationManager.AppSettings["WxAppID"].ToString();
        private static string WxSecret = ConfigurationManager.AppSettings["WxSecret"].ToString();

        /// <summary>
        /// 设置超时时间为100秒
        /// </summary>
        private const int Timeout = 100000;

        #region 抽离数据封装
        /// <summary>
        /// Resolves the payer's openId and appId for a customer, then fills the common order
        /// fields; WxPayAppPayPublic later overwrites most of the order fields, so what survives
        /// from here is openId, appId, subscribeAppId, serverCallbackUrl and deviceInfo.
        /// </summary>
        private static HLBRequestBaseDto WxPayPostData(WxPayModel wxPayModel)
        {
            HLBRequestBaseDto hlbBaseDto = new HLBRequestBaseDto();
            // CustomerId is nullable here, so a null, zero or negative id fails the lifted
            // comparison and reaches the throw below; for example, null > 0 is false.
            if (wxPayModel.CustomerId > 0 && wxPayModel.CustomerId != null)
            {
                // 微信支付封装数据
                // 首先查询会员信息
                HLBRequestBaseDto memberDto = QueryCustomerById(Convert.ToInt64(wxPayModel.CustomerId));

                // When an authorization code is present, the openId comes from WeiXinAuthorize
                // built with that code, the customer's company appId and an access token from the
                // configured WxAppID and WxSecret.
                if (!string.IsNullOrWhiteSpace(wxPayModel.code))
                {
                    // 调用拿到授权获取openId
                    WeiXinAuthorize wxAuth = new WeiXinAuthorize(wxPayModel.code, "", memberDto.appId, 
                        WxPayConfig.GetConfig().GetAppSecret(), WxCode.GetAccessToken(WxAppID, WxSecret));
                    // Three cases are handled. If auth yields an openId and the caller sent none,
                    // the auth value is used. If neither has one, the method throws. If the caller
                    // sent an openId, that value wins, even when auth also returned one.
                    if (!string.IsNullOrWhiteSpace(wxAuth.openId) && string.IsNullOrWhiteSpace(wxPayModel.openId))
                    {
                        hlbBaseDto.openId = wxAuth.openId;
                        hlbBaseDto.appId = memberDto.appId;
                        hlbBaseDto.subscribeAppId = memberDto.appId;
                        // Writing appId back onto the caller's model lets later steps see it; the
                        // no-code branch below does not do this.
                        wxPayModel.appId = memberDto.appId;
                    }
                    else if (string.IsNullOrWhiteSpace(wxPayModel.openId))
                    {
                        throw new Exception("获取用户openId失败！");
                    }
                    else
                    {
                        hlbBaseDto.openId = wxPayModel.openId;
                        hlbBaseDto.appId = memberDto.appId;
                        hlbBaseDto.subscribeAppId = memberDto.appId;
                        wxPayModel.appId = memberDto.appId;
                    }
                }
                else
                {
                    // Without a code, the openId must already be stored on the customer row,
                    // otherwise the request is refused before any gateway call.
                    if (string.IsNullOrWhiteSpace(memberDto.openId))
                    {
                        throw new Exception("用户未关注公众号！");
                    }
                    hlbBaseDto.openId = memberDto.openId;
                    hlbBaseDto.appId = memberDto.appId;
                    hlbBaseDto.subscribeAppId = memberDto.appId;
                }
            }
            else
            {
                throw new Exception("请输入会员Id");
            }

            // A missing callback URL becomes an empty string below rather than null, so it is
            // still serialized into the request.
            string serverCallbackUrl = ConfigHelper.GetConfigValue(ConfigKey.ServerCallbackUrl);
            hlbBaseDto.productCode = wxPayModel.productCode;
            // The order number is product_id, an underscore, then 14 digits of local time to the
            // second, so two calls for the same product_id within one second produce the same
            // orderNo.
            hlbBaseDto.orderNo = wxPayModel.product_id + "_" + DateTime.Now.ToString("yyyyMMddHHmmss");
            hlbBaseDto.merchantNo = wxPayModel.merchantNo;
            var amount = Convert.ToDecimal(wxPayModel.total_fee);

            // Rounds to two decimals through a format-and-parse round trip in the current culture,
            // for example 12.3456 becomes "12.35" and then 12.35, and 7 becomes 7.00.
            string m = amount.ToString("#0.00");
            amount = decimal.Parse(m);

            hlbBaseDto.orderAmount = amount;
            hlbBaseDto.serverCallbackUrl = serverCallbackUrl ?? "";
            hlbBaseDto.goodsName = "运费";
            hlbBaseDto.orderIp = wxPayModel.orderIp;
            hlbBaseDto.bizType = wxPayModel.bizType;
            hlbBaseDto.appType = "WXPAY";
            hlbBaseDto.payType = "PUBLIC";
            hlbBaseDto.deviceInfo = "WEB";

            return hlbBaseDto;
        }

        public static HLBRequestBaseDto QueryCustomerById(long CustomerId)
        {
            HLBRequestBaseDto hlbBaseDto = new HLBRequestBaseDto();
            try
            {
                // The connection is created per call and disposed by using; Dapper opens a closed
                // connection for the duration of the query.
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    var cmdText = string.Format(@"select FOPENID as openId, b.FGZHAPPID as appId   from T_BD_Customer a  left join T_BD_COMPANY b on a.FCOMPANY=b.FId
                                                                where a.FId=  @CustomerId ;");
                    hlbBaseDto = conn.Query<HLBRequestBaseDto>(cmdText, new { CustomerId = CustomerId }).FirstOrDefault();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return hlbBaseDto;
        }
        #endregion

        #region AppPayPublic  微信公众号二维码支付
        /// <summary>
        /// 微信公众号二维码支付
        /// </summary>
        /// <param name="wxPayModel"></param>
        /// <returns></returns>
        public static WxPayModel WxPayAppPayPublic(WxPayModel wxPayModel)
        {
            // Uses the Public key pair and hlbPublicUrl. It returns serialNumber, qrCode,
            // SourceAmount, appId and the five payInfo fields on success. On failure it throws the
            // gateway's errorMessage after logging.
            WxPayModel wxPayResult = new WxPayModel();
            string aesKey = ConfigHelper.GetConfigValue(ConfigKey.aesKeyPublic);
            string signKey = ConfigHelper.GetConfigValue(ConfigKey.signKeyPublic);
            string serviceApiUrl = ConfigHelper.GetConfigValue(ConfigKey.hlbPublicUrl);
            string merchantNo = ConfigHelper.GetConfigValue(ConfigKey.hlbNumber);

            // The coupon write-off runs before the gateway request, and nothing in this method
            // reverses it if a later step throws.
            if (wxPayModel.CouponId > 0 && wxPayModel.CouponId != null)
            {
                try
                {
                    // The write-off is for one waybill whose id is product_id parsed as Int32, so
                    // this path needs a numeric product_id; "CZ" would throw a FormatException
                    // here.
                    WriteOffByManualModel writeOffModel = new WriteOffByManualModel();
                    writeOffModel.CustomerId = wxPayModel.CustomerId;
                    writeOffModel.WayBillCollection = new List<WriteOffByManualWayBillModel>();
                    writeOffModel.WayBillCollection.Add(new WriteOffByManualWayBillModel
                    {
                        WayBillId = Convert.ToInt32(wxPayModel.product_id),
                        Coupon = wxPayModel.Coupon,
                        CouponId = wxPayModel.CouponId,
                        WriteOffAmount = wxPayModel.SourceAmount
                    });
                    WriteOffDALHelper.WaybillUsedCoupon(writeOffModel);
                }
                catch (Exception ex)
                {
                    // Rethrowing with throw keeps the original stack trace of the write-off
                    // failure.
                    throw;
                }

            }

            // Fields set inside WxPayPostData, such as productCode, merchantNo, bizType, orderNo,
            // goodsName and orderAmount, are overwritten in the lines that follow.
            HLBRequestBaseDto hlbBaseDto = WxPayPostData(wxPayModel);
            hlbBaseDto.productCode = "WXPAYOA";
            hlbBaseDto.merchantNo = merchantNo;
            hlbBaseDto.bizType = "AppPayPublic";
            hlbBaseDto.appType = "WXPAY";
            hlbBaseDto.payType = "PUBLIC";
            hlbBaseDto.orderIp = "203.0.113.10";
            // The orderNo is recomputed, so if the clock crossed a second since WxPayPostData ran,
            // this value, not the earlier one, is the one sent and signed.
            hlbBaseDto.orderNo = wxPayModel.product_id + "_" + DateTime.Now.ToString("yyyyMMddHHmmss");
            hlbBaseDto.goodsName = "运费";

            var amount = Convert.ToDecimal(wxPayModel.total_fee);

            string m = amount.ToString("#0.00");
            amount = decimal.Parse(m);

            hlbBaseDto.orderAmount = amount;
            // The envelope carries the encrypted JSON plus a signature over the plain field
            // values; merchantNo, orderNo and productCode travel unencrypted beside them.
            HLBDto contentDto = ProcessRequestDto(merchantNo, aesKey, signKey, hlbBaseDto);
            string jsonContent = JsonConvert.SerializeObject(contentDto);
            string contentType = "application/json";
            // The response body is a JSON envelope whose productCode is read directly and whose
            // content is the AES ciphertext of the real result.
            string s = CommonFun.HttpPostData(serviceApiUrl, jsonContent, Encoding.UTF8, contentType, null);
            JObject model = JsonConvert.DeserializeObject<JObject>(s);

            string productCode = model.Value<string>("productCode");
            string content = model.Value<string>("content").ToString().Trim();
            // Base64 never contains spaces but does use '+', so each space is turned back into
            // '+'. Convert.FromBase64String would otherwise skip the spaces and fail on the
            // shortened input.
            content = content.Replace(" ", "+");
            //然后再解密得到原来的明文字符串信息
            string decrypt = DecryptByAES(content, aesKey);
            // The decrypted text is JSON carrying errorCode, orderNo, current, serialNumber,
            // qrCode, payInfo and errorMessage.
            JObject returnModel = JsonConvert.DeserializeObject<JObject>(decrypt);
            string errorCode = returnModel.Value<string>("errorCode");
            string msgContent = "";
            string orderNo = "";
            // recordId becomes the BillId of the log entry, so it must parse as Int64. The top-up
            // marker "CZ" is mapped to "1" below; for example, "1024" logs as BillId 1024 and "CZ"
            // as BillId 1.
            string recordId = wxPayModel.product_id;

            // 组装回调对象
            HLBResponseContent hlbContent = new HLBResponseContent();
            // hlbContent carries the gateway's order number and creation time into
            // processPayRequestEvent, where they go into the receipt remark and PaidDate.
            hlbContent.orderNo = returnModel.Value<string>("orderNo");
            hlbContent.createDate = returnModel.Value<string>("current");

            // 余额充值特殊处理业务Id
            if (recordId == "CZ")
            {
                recordId = "1";
            }

            msgContent += orderNo;
            // "0000" is the only errorCode treated as success. Any other value, or a missing one,
            // takes the failure branch.
            if (returnModel.Value<string>("errorCode") == "0000")
            {
                wxPayResult.serialNumber = returnModel.Value<string>("serialNumber");
                wxPayResult.qrCode = returnModel.Value<string>("qrCode");
                wxPayResult.SourceAmount = wxPayModel.SourceAmount;

                // The gateway's productCode is copied onto the model because
                // processPayRequestEvent picks the remark label and receipt PayType from it.
                wxPayModel.productCode = productCode;
                
                // The receipt is added before the success log. If it throws, no log is written and
                // no payment parameters reach the caller.
                processPayRequestEvent(wxPayResult.serialNumber, wxPayModel, hlbContent);
                wxPayResult.appId = hlbBaseDto.appId;

                // payInfo is a JSON string nested inside the decrypted JSON, so it is parsed a
                // second time to pull out the five fields returned to the caller.
                string payInfo = returnModel.Value<string>("payInfo");
                JObject objPayInfo = JsonConvert.DeserializeObject<JObject>(payInfo);
                wxPayResult.package = objPayInfo.Value<string>("package");
                wxPayResult.timeStamp = objPayInfo.Value<string>("timeStamp");
                wxPayResult.nonceStr = objPayInfo.Value<string>("nonceStr");
                wxPayResult.signType = objPayInfo.Value<string>("signType");
                wxPayResult.paySign = objPayInfo.Value<string>("paySign");

                // The success log stores the full decrypted reply as JsonData, against the waybill
                // table and BillId from recordId.
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    CommonDALHelper.WriteOperateLog(new OperationLogModel()
                    {
                        UserId = 8,
                        BillId = Convert.ToInt64(recordId),
                        TableName = DBTableName.WAYBILL,
                        OperateDate = DateTime.Now.ToString(),
                        OperateType = OperationLogType.paymentOrder,
                        Contents = "生成微信支付二维码成功！订单号为：" + msgContent,
                        JsonData = JsonConvert.SerializeObject(returnModel)
                    }, conn, null);
                }
            }
            else
            {
                // On failure no receipt is added, the reply is logged, and then the gateway's
                // errorMessage is thrown to the caller.
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    CommonDALHelper.WriteOperateLog(new OperationLogModel()
                    {
                        UserId = 8,
                        BillId = Convert.ToInt64(recordId),
                        TableName = DBTableName.WAYBILL,
                        OperateDate = DateTime.Now.ToString(),
                        OperateType = OperationLogType.paymentOrder,
                        Contents = "生成微信支付二维码失败！订单号为：" + msgContent,
                        JsonData = JsonConvert.SerializeObject(returnModel)
                    }, conn, null);
                }
                throw new Exception(returnModel.Value<string>("errorMessage"));
            }



            return wxPayResult;
        }
        #endregion


        #region WxPayScan  微信二维码扫码支付
        /// <summary>
        ///微信二维码扫码支付
        /// </summary>
        /// <param name="wxPayModel"></param>
        /// <returns></returns>
        public static WxPayModel WxPayScan(WxPayModel wxPayModel)
        {
            // The scan flow uses the Scan key pair and hlbScanUrl. It skips WxPayPostData and the
            // coupon write-off, so it needs no customer openId.
            WxPayModel wxPayResult = new WxPayModel();
            string aesKey = ConfigHelper.GetConfigValue(ConfigKey.aesKeyScan);
            string signKey = ConfigHelper.GetConfigValue(ConfigKey.signKeyScan);

            string serviceApiUrl = ConfigHelper.GetConfigValue(ConfigKey.hlbScanUrl);
            string merchantNo = ConfigHelper.GetConfigValue(ConfigKey.hlbNumber);
            string serverCallbackUrl = ConfigHelper.GetConfigValue(ConfigKey.ServerCallbackUrl);

            HLBRequestBaseDto hlbBaseDto = new HLBRequestBaseDto();
            // WXPAYSCAN drives the receipt label and PayType in processPayRequestEvent once the
            // gateway echoes it back in the envelope.
            hlbBaseDto.productCode = "WXPAYSCAN";
            hlbBaseDto.merchantNo = merchantNo;
            hlbBaseDto.orderNo = wxPayModel.product_id + "_" + DateTime.Now.ToString("yyyyMMddHHmmss"); ;
            hlbBaseDto.goodsName = "运费";
            hlbBaseDto.serverCallbackUrl = ConfigHelper.GetConfigValue(ConfigKey.ServerCallbackUrl);
            var amount = Convert.ToDecimal(wxPayModel.total_fee);

            string m = amount.ToString("#0.00");
            amount = decimal.Parse(m);

            hlbBaseDto.orderAmount = amount;
            HLBDto contentDto = ProcessRequestDto(merchantNo, aesKey, signKey, hlbBaseDto);
            string jsonContent = JsonConvert.SerializeObject(contentDto);
            string contentType = "application/json";
            string s = CommonFun.HttpPostData(serviceApiUrl, jsonContent, Encoding.UTF8, contentType, null);
            JObject model = JsonConvert.DeserializeObject<JObject>(s);

            string productCode = model.Value<string>("productCode");
            // The same envelope handling as the public-account flow: read content, restore '+'
            // from spaces, then decrypt with the Scan AES key.
            string content = model.Value<string>("content").ToString().Trim();
            content = content.Replace(" ", "+");
            //然后再解密得到原来的明文字符串信息
            string decrypt = DecryptByAES(content, aesKey);
            JObject returnModel = JsonConvert.DeserializeObject<JObject>(decrypt);
            string errorCode = returnModel.Value<string>("errorCode");
            string msgContent = "";
            string orderNo = "";
            string strOrderId = "";
            // 组装回调对象
            HLBResponseContent hlbContent = new HLBResponseContent();
            hlbContent.orderNo = returnModel.Value<string>("orderNo");
            hlbContent.createDate = returnModel.Value<string>("current");

            // The log BillId comes from the gateway's orderNo, the part before the first
            // underscore. For example, "1024_…" gives "1024" and a "CZ" prefix gives "1". A blank
            // orderNo leaves "" and Convert.ToInt64 throws a FormatException when the log is
            // written.
            if (!string.IsNullOrWhiteSpace(returnModel.Value<string>("orderNo")))
            {
                msgContent = returnModel.Value<string>("orderNo");
                strOrderId = msgContent.Split('_')[0];
                // 余额充值特殊处理业务Id
                if (strOrderId == "CZ")
                {
                    strOrderId = "1";
                }
            }

            msgContent += orderNo;
            if (returnModel.Value<string>("errorCode") == "0000")
            {
                wxPayResult.serialNumber = returnModel.Value<string>("serialNumber");
                wxPayResult.qrCode = returnModel.Value<string>("qrCode");
                wxPayResult.SourceAmount = wxPayModel.SourceAmount;
                wxPayModel.productCode = productCode;
                // The receipt is recorded before logging, exactly as in the public-account flow,
                // using the Scan reply's serialNumber.
                processPayRequestEvent(wxPayResult.serialNumber, wxPayModel, hlbContent);


                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    CommonDALHelper.WriteOperateLog(new OperationLogModel()
                    {
                        UserId = 8,
                        BillId = Convert.ToInt64(strOrderId),
                        TableName = DBTableName.WAYBILL,
                        OperateDate = DateTime.Now.ToString(),
                        OperateType = OperationLogType.paymentOrder,
                        Contents = "生成微信支付二维码成功！订单号为：" + msgContent,
                        JsonData = JsonConvert.SerializeObject(returnModel)
                    }, conn, null);
                }
            }
            else
            {
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    CommonDALHelper.WriteOperateLog(new OperationLogModel()
                    {
                        UserId = 8,
                        BillId = Convert.ToInt64(strOrderId),
                        TableName = DBTableName.WAYBILL,
                        OperateDate = DateTime.Now.ToString(),
                        OperateType = OperationLogType.paymentOrder,
                        Contents = "生成微信支付二维码失败！订单号为：" + msgContent,
                        JsonData = JsonConvert.SerializeObject(returnModel)
                    }, conn, null);
                }
                throw new Exception(returnModel.Value<string>("errorMessage"));
            }
            return wxPayResult;
        }
        #endregion


        #region AliPayScan  支付宝二维码扫码支付
        /// <summary>
        /// 支付宝二维码扫码支付
        /// </summary>
        /// <param name="wxPayModel"></param>
        /// <returns></returns>
        public static WxPayModel AliPayScan(WxPayModel wxPayModel)
        {
            // Uses the separate AliPay Scan key pair but the same hlbScanUrl and merchant number
            // as WxPayScan; the request differs mainly in productCode ALIPAYSCAN.
            WxPayModel wxPayResult = new WxPayModel();
            string aesKey = ConfigHelper.GetConfigValue(ConfigKey.aesKeyScanAliPay);
            string signKey = ConfigHelper.GetConfigValue(ConfigKey.signKeyScanAliPay);
            string serviceApiUrl = ConfigHelper.GetConfigValue(ConfigKey.hlbScanUrl);
            string merchantNo = ConfigHelper.GetConfigValue(ConfigKey.hlbNumber);
            string serverCallbackUrl = ConfigHelper.GetConfigValue(ConfigKey.ServerCallbackUrl);

            HLBRequestBaseDto hlbBaseDto = new HLBRequestBaseDto();
            // A null callback URL is left out of the encrypted JSON by NullValueHandling.Ignore
            // and out of the signed fields by ToDic, so both stay consistent.
            hlbBaseDto.serverCallbackUrl = serverCallbackUrl;
            hlbBaseDto.productCode = "ALIPAYSCAN";
            hlbBaseDto.merchantNo = merchantNo;
            hlbBaseDto.orderNo = wxPayModel.product_id + "_" + DateTime.Now.ToString("yyyyMMddHHmmss");
            hlbBaseDto.goodsName = "运费";

            var amount = Convert.ToDecimal(wxPayModel.total_fee);

            string m = amount.ToString("#0.00");
            amount = decimal.Parse(m);

            hlbBaseDto.orderAmount = amount;
            HLBDto contentDto = ProcessRequestDto(merchantNo, aesKey, signKey, hlbBaseDto);
            string jsonContent = JsonConvert.SerializeObject(contentDto);
            string contentType = "application/json";
            string s = CommonFun.HttpPostData(serviceApiUrl, jsonContent, Encoding.UTF8, contentType, null);
            JObject model = JsonConvert.DeserializeObject<JObject>(s);

            string productCode = model.Value<string>("productCode");
            string content = model.Value<string>("content").ToString().Trim();
            content = content.Replace(" ", "+");
            //然后再解密得到原来的明文字符串信息
            string decrypt = DecryptByAES(content, aesKey);
            JObject returnModel = JsonConvert.DeserializeObject<JObject>(decrypt);
            string errorCode = returnModel.Value<string>("errorCode");

            string msgContent = "";
            string orderNo = "";
            string strOrderId = "";
            // 组装回调对象
            HLBResponseContent hlbContent = new HLBResponseContent();
            hlbContent.orderNo = returnModel.Value<string>("orderNo");
            hlbContent.createDate = returnModel.Value<string>("current");
            if (!string.IsNullOrWhiteSpace(returnModel.Value<string>("orderNo")))
            {
                msgContent = returnModel.Value<string>("orderNo");
                // Here an orderNo starting with "CZ" maps to "000000", which Convert.ToInt64 turns
                // into BillId 0, whereas the two other flows map "CZ" to 1.
                if (msgContent.StartsWith("CZ"))
                {
                    strOrderId = "000000";
                }
                else
                {
                    strOrderId = msgContent.Split('_')[0];
                }
            }

            msgContent += orderNo;
            if (returnModel.Value<string>("errorCode") == "0000")
            {
                wxPayResult.serialNumber = returnModel.Value<string>("serialNumber");
                wxPayResult.qrCode = returnModel.Value<string>("qrCode");
                wxPayResult.SourceAmount = wxPayModel.SourceAmount;
                wxPayModel.productCode = productCode;
                // The receipt is recorded with the ALIPAYSCAN code, so it gets the ALIPAYSCAN
                // remark label.
                processPayRequestEvent(wxPayResult.serialNumber, wxPayModel, hlbContent);

                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    CommonDALHelper.WriteOperateLog(new OperationLogModel()
                    {
                        UserId = 8,
                        BillId = Convert.ToInt64(strOrderId),
                        TableName = DBTableName.WAYBILL,
                        OperateDate = DateTime.Now.ToString(),
                        OperateType = OperationLogType.paymentOrder,
                        Contents = "生成AliPay支付二维码成功！订单号为：" + msgContent,
                        JsonData = JsonConvert.SerializeObject(returnModel)
                    }, conn, null);
                }
            }
            else
            {
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    CommonDALHelper.WriteOperateLog(new OperationLogModel()
                    {
                        UserId = 8,
                        BillId = Convert.ToInt64(strOrderId),
                        TableName = DBTableName.WAYBILL,
                        OperateDate = DateTime.Now.ToString(),
                        OperateType = OperationLogType.paymentOrder,
                        Contents = "生成AliPay支付二维码失败！订单号为：" + msgContent,
                        JsonData = JsonConvert.SerializeObject(returnModel)
                    }, conn, null);
                }

                throw new Exception(returnModel.Value<string>("errorMessage"));
            }
            return wxPayResult;
        }
        #endregion

        #region 处理微信支付充值事件
        private static bool processPayRequestEvent(string serialNumber, WxPayModel wxPayModel, HLBResponseContent hlbContent)
        {
            // Turns a successful order into a receipt row; callers ignore the returned bool from
            // ReceiptDALHelper.AddReceipt, so only an exception stops their flow.
            if (string.IsNullOrWhiteSpace(serialNumber))
            {
                throw new Exception("流水号serialNumber为空");
            }
            // All four nullable values must be present, otherwise the whole model is serialized
            // into the exception message.
            if (wxPayModel.CompanyId.HasValue && wxPayModel.CustomerId.HasValue && wxPayModel.CurrencyId.HasValue && wxPayModel.SourceAmount.HasValue)
            {
                //生成备注
                string payType = "";
                // productCode must be non-null, and on the WXPAYOA branch so must PayType, because
                // Equals is called on them directly.
                if (wxPayModel.productCode.Equals("ALIPAYSCAN"))
                {
                    payType = "支付宝";
                }
                else if (wxPayModel.productCode.Equals("WXPAYOA"))
                {
                    if (wxPayModel.PayType.Equals("TopUpMemberCard"))
                    {
                        payType = "微信会员卡充值";
                        // Rewriting productCode changes the receipt's PayType to "TopUpMemberCard"
                        // and also alters the caller's model, since the same instance is passed
                        // in.
                        wxPayModel.productCode = "TopUpMemberCard";

                    }
                    else
                    {
                        payType = "微信公众号";
                    }

                }
                else if (wxPayModel.productCode.Equals("WXPAYSCAN"))
                {
                    payType = "微信扫码";
                }
                else
                {
                    payType = "未知方式";
                }

                // Null parts such as a missing CurrencyNumber or ExchangeRate concatenate as empty
                // text, so the remark is still built.
                string Remarks = payType + "充值自动备注，充值金额：" + wxPayModel.SourceAmount.ToString() + "，充值币种:" + wxPayModel.CurrencyNumber +
                    "，充值当前汇率 1:" + wxPayModel.ExchangeRate.ToString() + ",支付金额:" + wxPayModel.total_fee.ToString() +
                    "人民币,生成支付订单:" + hlbContent.createDate + ",商户订单号:" + hlbContent.orderNo + ",交易流水号:" + serialNumber;

                ReceiptModel receiptModel = new ReceiptModel
                {
                    CompanyId = wxPayModel.CompanyId,
                    CustomerId = wxPayModel.CustomerId,
                    CurrencyId = wxPayModel.CurrencyId,
                    Remarks = Remarks,
                    Amount = wxPayModel.SourceAmount,
                    SerialNumber = serialNumber,
                    PaidDate = hlbContent.createDate,
                    PayType = wxPayModel.productCode,
                    Status = wxPayModel.Status
                };
                // The new receipt id is discarded; only the success flag is returned.
                var newId = 0L;
                return ReceiptDALHelper.AddReceipt(receiptModel, out newId);
            }
            else
            {
                throw new Exception("插入充值记录时检测到参数异常:" + JsonConvert.SerializeObject(wxPayModel));
            }
        }
        #endregion

        #region ProcessRequestDto
        /// <summary>
        /// 支付请求入参数处理
        /// </summary>
        /// <param name="merchantNo"></param>
        /// <param name="aesKey"></param>
        /// <param name="signKey"></param>
        /// <param name="model"></param>
        /// <returns></returns>
        public static HLBDto ProcessRequestDto<T>(string merchantNo, string aesKey, string signKey, T model) where T : HLBRequestBaseDto
        {
            //把参数序列化为字符串，忽略空值
            string contentJson = JsonConvert.SerializeObject(model,
                new JsonSerializerSettings()
                {
                    NullValueHandling = NullValueHandling.Ignore
                });
            //根据aes密钥进行加密AES
            string encryptContent = EncryptByAES(contentJson, aesKey);
            //把参数转化为dictionary
            Dictionary<string, string> dictionary = ToDic(model);
            //把数据进行排序，然后生成字符串拼接key，然后进行SHA256加密，转换为16进制
            string sign = CreateSign(dictionary, signKey);
            // The sign is computed over the plain property values, not the ciphertext, so the
            // receiver must decrypt and re-sign to verify it.
            HLBDto dto = new HLBDto();
            dto.content = encryptContent;
            dto.sign = sign;
            dto.merchantNo = merchantNo;
            dto.orderNo = model.orderNo;
            dto.productCode = model.productCode;
            return dto;
        }

        /// <summary>
        /// 响应参数处理
        /// </summary>
        /// <param name="merchantNo"></param>
        /// <param name="aesKey"></param>
        /// <param name="signKey"></param>
        /// <param name="model"></param>
        /// <returns></returns>
        public static HLBDto ProcessContent<T>(string merchantNo, string aesKey, string signKey, T model) where T : HLBResponseContent
        {
            //把参数序列化为字符串，忽略空值
            string contentJson = JsonConvert.SerializeObject(model,
                new JsonSerializerSettings()
                {
                    NullValueHandling = NullValueHandling.Ignore
                });
            //根据aes密钥进行加密AES
            string encryptContent = EncryptByAES(contentJson, aesKey);
            //把参数转化为dictionary
            Dictionary<string, string> dictionary = ToDic(model);
            //把数据进行排序，然后生成字符串拼接key，然后进行SHA256加密，转换为16进制
            string sign = CreateSign(dictionary, signKey);
            // The same packaging as ProcessRequestDto, applied to an HLBResponseContent, so a
            // response body is encrypted and signed the same way as a request.
            HLBDto dto = new HLBDto();
            dto.content = encryptContent;
            dto.sign = sign;
            dto.merchantNo = merchantNo;
            dto.orderNo = model.orderNo;
            dto.productCode = model.productCode;
            return dto;
        }
        #endregion

        #region CreateSign
        /// <summary>
        /// 对传入的参数进行加密处理
        /// </summary>
        /// <param name="dictionary"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        public static string CreateSign(Dictionary<string, string> dictionary, string key)
        {
            // Worked example: with {orderNo:"A", amount:"1.00"} and key "k", the signed text is
            // "k,amount=1.00,orderNo=A,k". Its UTF-8 bytes are hashed with SHA-256 and returned as
            // 64 lowercase hex characters.
            string content = CreateSignString(dictionary, key);
            byte[] sha256Array = Encoding.UTF8.GetBytes(content);
            SHA256Managed sha256Managed = new SHA256Managed();
            byte[] hash = sha256Managed.ComputeHash(sha256Array);
            return ByteArrayToHexString(hash);
        }

        /// <summary>
        /// 对byte数组进行转化16进制
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static string ByteArrayToHexString(byte[] data)
        {
            // Each byte becomes exactly two lowercase hex digits, for example 0x0A becomes "0a"
            // after PadLeft, so the output length is twice the input length.
            StringBuilder sb = new StringBuilder(data.Length * 3);
            foreach (byte b in data)
            {
                sb.Append(Convert.ToString(b, 16).PadLeft(2, '0'));
            }
            return sb.ToString();
        }


        /// <summary>
        /// 把数据放入key值内进行拼接，生成字符串
        /// </summary>
        /// <param name="dictionary"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        public static string CreateSignString(Dictionary<string, string> dictionary, string key)
        {
            //首先把sign的参数值予以删除
            if (dictionary.ContainsKey(SignFiled))
            {
                // The removal acts on the caller's dictionary itself, not on a copy.
                dictionary.Remove(SignFiled);
            }
            //参数排序
            dictionary = SortDictionary(dictionary);
            //在以Key开始，以Key结束，拼接字符串
            string preStr = key + "," + DictionaryToString(dictionary, ',', false) + "," + key;
            return preStr;
        }
        #endregion

        #region AES加密解密
        public static string EncryptByAES(string input, string key)
        {
            // The key is Base64-decoded and must be 16, 24 or 32 bytes, otherwise assigning Key
            // throws a CryptographicException.
            byte[] keyArray = Convert.FromBase64String(key);

            byte[] toEncryptArray = Encoding.UTF8.GetBytes(input);
            // ECB with PKCS7 padding needs no IV, so the ciphertext depends only on key and input;
            // a 5-byte input pads to one 16-byte block, which is 24 Base64 characters.
            RijndaelManaged rm = new RijndaelManaged
            {
                Key = keyArray,
                Mode = CipherMode.ECB,
                Padding = PaddingMode.PKCS7
            };
            ICryptoTransform cTransform = rm.CreateEncryptor();
            byte[] resultArray = cTransform.TransformFinalBlock(toEncryptArray, 0, toEncryptArray.Length);
            return Convert.ToBase64String(resultArray, 0, resultArray.Length);
        }
        #endregion

        #region DecryptByAES decrypt通道解密
        /// <summary>
        /// AES解密
        /// </summary>
        /// <param name="input"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        public static string DecryptByAES(string input, string key)
        {
            // This is the inverse of EncryptByAES with the same mode, padding and Base64 key.
            // Invalid Base64 throws a FormatException, and a wrong key usually fails the padding
            // check with a CryptographicException.
            byte[] toEncryptArray = Convert.FromBase64String(input);
            byte[] keyArray = Convert.FromBase64String(key);
            //实例化密码生成类
            RijndaelManaged rm = new RijndaelManaged
            {
                Key = keyArray,
                Mode = CipherMode.ECB,
                Padding = PaddingMode.PKCS7
            };
            //然后生成解密器
            ICryptoTransform cTransform = rm.CreateDecryptor();
            //最后解密数组 和填充数组
            byte[] resultArray = cTransform.TransformFinalBlock(toEncryptArray, 0, toEncryptArray.Length);
            return Encoding.UTF8.GetString(resultArray);

        }
        #endregion


        #region DoPost
        //验证服务器证书回调
        private static bool ValidateServerCertificate(object sender, System.Security.Cryptography.X509Certificates.X509Certificate certificate, System.Security.Cryptography.X509Certificates.X509Chain chain, System.Net.Security.SslPolicyErrors sslPolicyErrors)
        {
            // Accepts a server certificate only when the TLS checks reported no errors at all.
            return sslPolicyErrors == System.Net.Security.SslPolicyErrors.None;
        }

        public static string DoPost(string url, string paramUrl)
        {
            HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
            // Turning off Expect: 100-continue sends the body straight away instead of waiting for
            // the server's interim response.
            req.ServicePoint.Expect100Continue = false;
            req.Method = "POST";
            //适当的keepalive可以减少tcp连接次数
            req.KeepAlive = true;
            //超时时间设置为100秒
            req.Timeout = Timeout;
            req.ContentType = "application/json;charset=utf-8";
            byte[] postData = Encoding.UTF8.GetBytes(paramUrl);
            // The body is written and closed before GetResponse, which is when the request
            // actually completes.
            Stream reqStream = req.GetRequestStream();
            reqStream.Write(postData, 0, postData.Length);
            reqStream.Close();

            // The callback is assigned on the static ServicePointManager, so it applies to every
            // later HTTPS request in the process, not only this one.
            ServicePointManager.ServerCertificateValidationCallback = ValidateServerCertificate;
            HttpWebResponse rsp = (HttpWebResponse)req.GetResponse();
            // The response is decoded with the charset the server reports, and GetResponseAsString
            // closes the response when done.
            Encoding encoding = Encoding.GetEncoding(rsp.CharacterSet);
            return GetResponseAsString(rsp, encoding);
        }

        static string GetResponseAsString(HttpWebResponse rsp, Encoding encoding)
        {
            // The finally block closes reader, stream and response in that order even when
            // ReadToEnd throws, so the connection is released either way.
            Stream stream = null;
            StreamReader reader = null;

            try
            {
                // 以字符流的方式读取HTTP响应  
                stream = rsp.GetResponseStream();
                reader = new StreamReader(stream, encoding);
                return reader.ReadToEnd();
            }
            finally
            {
                // 释放资源  
                if (reader != null) reader.Close();
                if (stream != null) stream.Close();
                if (rsp != null) rsp.Close();
            }
        }
        #endregion

        #region BuildForm 生成html文件
        /// <summary>
        /// 生成html文件
        /// </summary>
        /// <param name="serviceApiUrlForPay">网站服务端获取交易session服务接口地址</param>
        /// <param name="dictionary">交易请求参数</param>
        /// <param name="isPost">响应请求isPost中，true：POST请求响应；false ：GET请求响应</param>
        /// <param name="isSubmit">响应请求 isSubmit中 ，true：有确认按钮响应；false ：无确认按钮响应</param>
        /// <returns></returns>
        public static string BuildForm(string serviceApiUrlForPay, Dictionary<string, string> dictionary, bool isPost, bool isSubmit)
        {
            //在html中输出定义为UTF8编码
            StringBuilder formInfo = new StringBuilder();
            formInfo.Append("<html> <head><meta charset=\"UTF-8\"></head>");
            return formInfo.ToString();
        }
        #endregion

        #region
        /// <summary>
        /// 针对get请求的方式进行处理
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public static Dictionary<string, string> GetDictionaryRequestGet(HttpRequest request)
        {
            // Copies every query-string pair into a dictionary. A key repeated in the URL appears
            // once in AllKeys with its values comma-joined, for example "?a=1&a=2" gives a →
            // "1,2".
            int i = 0;
            Dictionary<string, string> sArray = new Dictionary<string, string>();
            NameValueCollection coll = request.QueryString;
            String[] requestItem = coll.AllKeys;

            for (i = 0; i < requestItem.Length; i++)
            {
                sArray.Add(requestItem[i], request.QueryString[requestItem[i]]);
            }
            return sArray;
        }
        #endregion

        public static Dictionary<string, string> ToDic(object input, List<string> ignores = null)
        {
            // Returns null, not an empty dictionary, for null input, a value type, or a type with
            // no public instance properties; CreateSignString would then throw on ContainsKey.
            Dictionary<string, string> sArray = null;
            
            if (input == null) return sArray;

            Type type = input.GetType();

            if (type.IsValueType) return sArray;


            PropertyInfo[] propertys = input.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public);

            if (propertys == null || propertys.Length == 0) return sArray;

            sArray = new Dictionary<string, string>();

            foreach (PropertyInfo pi in propertys)
            {
                string value = "";

                if (pi != null)
                {
                    // The ignore list matches exact C# property names, not JSON names.
                    if (ignores == null) ignores = new List<string>();
                    if (!ignores.Contains(pi.Name))
                    {
                        var val = pi.GetValue(input, null);
                        // Null-valued properties are left out, which matches the
                        // NullValueHandling.Ignore used for the encrypted JSON in
                        // ProcessRequestDto.
                        if (val != null)
                        {
                            // Booleans become "true" or "false" in lowercase; other values use
                            // ToString. For example {orderNo="A", flag=true, note=null} gives
                            // {orderNo:"A", flag:"true"}.
                            value = (val.GetType() == typeof(Boolean) ? val.ToString().ToLower() : val.ToString());

                            sArray.Add(pi.Name, value);
                        }
                    }
                }
            }
            return sArray;
        }
        #region
        /// <summary>
        /// 把字典拼接为字符串
        /// </summary>
        /// <param name="dictionary"></param>
        /// <param name="separator"></param>
        /// <param name="isUrlEncode"></param>
        /// <returns></returns>
        public static string DictionaryToString(Dictionary<string, string> dictionary, char separator, bool isUrlEncode)
        {
            StringBuilder stringBuilder = new StringBuilder();
            //通过计算多少条数据，最后一条数据是不加分隔符的
            int i = 0;
            // The separator is chosen by position against the total count, not against the last
            // entry actually written.
            int count = dictionary.Keys.Count;
            //这里采用遍历dictionary进行拼接，dictionary带排序
            foreach (string dickey in dictionary.Keys)
            {
                i++;
                string value = dictionary[dickey];
                // Entries with an empty key or value are skipped, so {a=1, b=2, c=""} yields
                // "a=1,b=2," with a trailing separator because the skipped entry was the last one.
                if (!string.IsNullOrEmpty(dickey) && !string.IsNullOrEmpty(value))
                {
                    if (isUrlEncode)
                        value = HttpUtility.UrlEncode(value);
                    if (i != count)
                    {
                        stringBuilder.AppendFormat("{0}={1}{2}", dickey, value, separator);
                    }
                    else
                    {
                        stringBuilder.AppendFormat("{0}={1}", dickey, value);
                    }
                }
            }
            return stringBuilder.ToString();
        }
        /// <summary>
        ///  把字典进行排序，是按照字母的方法进行排序。
        /// </summary>
        /// <param name="dictionary"></param>
        /// <returns></returns>
        public static Dictionary<string, string> SortDictionary(Dictionary<string, string> dictionary)
        {
            //把字典的值，按照字母进行升序的排序。
            Dictionary<string, string> dics = dictionary.OrderBy(o => o.Key, StringComparer.Ordinal).ToDictionary(o => o.Key, p => p.Value);
            // The returned dictionary is a new instance built in sorted order; the input is left
            // unchanged.
            return dics;

        }
        #endregion

        #region DictionaryToJson 批量付款参数处理
        /// <summary>
        /// 批量付款参数处理
        /// </summary>
        /// <param name="listPaymentBillArray"></param>
        /// <returns></returns>
        public static string DictionaryToJson(List<Dictionary<string, string>> listPaymentBillArray)
        {
            // A null or empty list gives "[]"; each dictionary becomes one object whose values are
            // all written as quoted strings.
            if (listPaymentBillArray == null || listPaymentBillArray.Count < 1)
                return "[]";

            StringBuilder strItemsBuilder = new StringBuilder();
            foreach (Dictionary<string, string> item in listPaymentBillArray)
            {
                string itemString = "";

                foreach (string key in item.Keys)
                {
                    itemString += string.Format("\"{0}\":\"{1}\",", key, item[key]);
                }

                // A dictionary with no keys adds nothing, so [{a:1}, {}] produces [{"a":"1"}].
                if (itemString.Length > 0)
                {
                    itemString = itemString.TrimEnd(',');
                    strItemsBuilder.Append("{" + itemString + "},");
                }
            }
            if (strItemsBuilder.Length > 0)
            {
                // Only the final trailing comma between objects is trimmed before the array
                // brackets are added.
                return "[" + strItemsBuilder.ToString().TrimEnd(',') + "]";
            }
            else
            {
                return "[]";
            }
        }
        #endregion
    }
}
