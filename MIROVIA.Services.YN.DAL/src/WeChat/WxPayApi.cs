/*
 * Calls the WeChat Pay order APIs. UnifiedOrder and OrderQuery check the caller's parameters, fill
 * merchant fields from WxPayConfig, then hand the same WxPayData to Request. Request adds a nonce,
 * signs, posts XML to the WxPayUrl service, and checks the signature on successful answers.
 * Because the fields are added to the caller's object, inputObj holds the sent parameters
 * afterward.
 */
using System;
using System.Web;

namespace MIROVIA.Services.YN.DAL
{
    /// <summary>
    /// 微信支付接口（统一下单、查询订单），服务地址取自Web.config的WxPayUrl
    /// </summary>
    public class WxPayApi
    {
        /// <summary>
        /// 统一下单：必填 out_trade_no、body、total_fee、trade_type（JSAPI另需openid，NATIVE另需product_id）
        /// </summary>
        /// <param name="inputObj">下单参数</param>
        /// <param name="timeOut">超时时间（秒）</param>
        /// <returns>微信支付的应答（prepay_id、code_url等）</returns>
        public static WxPayData UnifiedOrder(WxPayData inputObj, int timeOut = 6)
        {
            foreach (string key in new[] { "out_trade_no", "body", "total_fee", "trade_type" })
            {
                // IsSet treats an empty string as missing, so "" fails these checks too.
                if (!inputObj.IsSet(key)) throw new Exception("统一下单缺少必填参数" + key + "！");
            }
            // Only the exact values "JSAPI" and "NATIVE" trigger the extra checks; other trade
            // types pass with the four base keys.
            string tradeType = inputObj.GetValue("trade_type").ToString();
            if (tradeType == "JSAPI" && !inputObj.IsSet("openid")) throw new Exception("统一下单缺少必填参数openid（trade_type为JSAPI时必填）！");
            if (tradeType == "NATIVE" && !inputObj.IsSet("product_id")) throw new Exception("统一下单缺少必填参数product_id（trade_type为NATIVE时必填）！");

            WxPayConfig config = WxPayConfig.GetConfig();
            //小程序支付（JSAPI）用小程序AppID，扫码支付用公众号AppID
            if (!inputObj.IsSet("appid")) inputObj.SetValue("appid", tradeType == "JSAPI" ? config.GetAppID_X() : config.GetAppID());
            if (!inputObj.IsSet("notify_url")) inputObj.SetValue("notify_url", config.GetNotifyUrl());
            // mch_id is always overwritten, so callers cannot send a different merchant.
            inputObj.SetValue("mch_id", config.GetMchID());
            // Outside a web request there is no client address, so the loopback address is sent
            // instead.
            inputObj.SetValue("spbill_create_ip", HttpContext.Current != null ? HttpContext.Current.Request.UserHostAddress : "127.0.0.1");
            return Request("/pay/unifiedorder", inputObj, timeOut);
        }

        /// <summary>
        /// 查询订单：transaction_id 或 out_trade_no 二选一
        /// </summary>
        /// <param name="inputObj">查询参数</param>
        /// <param name="timeOut">超时时间（秒）</param>
        /// <returns>微信支付的应答（trade_state等）</returns>
        public static WxPayData OrderQuery(WxPayData inputObj, int timeOut = 6)
        {
            if (!inputObj.IsSet("out_trade_no") && !inputObj.IsSet("transaction_id")) throw new Exception("订单查询中，out_trade_no、transaction_id至少填一个！");
            WxPayConfig config = WxPayConfig.GetConfig();
            //查询小程序支付（WxPayment）下的订单
            if (!inputObj.IsSet("appid")) inputObj.SetValue("appid", config.GetAppID_X());
            inputObj.SetValue("mch_id", config.GetMchID());
            return Request("/pay/orderquery", inputObj, timeOut);
        }

        /// <summary>
        /// 签名后发送，读入应答并校验其签名
        /// </summary>
        private static WxPayData Request(string path, WxPayData inputObj, int timeOut)
        {
            // nonce_str and sign_type are set before MakeSign because the signature covers every
            // set parameter except sign. Adding a field after signing would make the signature
            // wrong.
            inputObj.SetValue("nonce_str", GenerateNonceStr());
            inputObj.SetValue("sign_type", "MD5");
            inputObj.SetValue("sign", inputObj.MakeSign());
            WxPayData result = new WxPayData();
            result.FromXml(WxHttp.Post(WxHttp.Url("WxPayUrl", path), inputObj.ToXml(), "text/xml; charset=utf-8", timeOut));
            // The signature is only checked when return_code is SUCCESS. A failed answer is
            // returned unchecked, so callers must read return_code themselves.
            if (result.IsSet("return_code") && result.GetValue("return_code").ToString() == "SUCCESS" && !result.CheckSign())
            {
                throw new Exception("微信支付应答的签名验证失败！");
            }
            return result;
        }

        /// <summary>
        /// 时间戳（自1970-01-01 UTC起的秒数）
        /// </summary>
        public static string GenerateTimeStamp()
        {
            return DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString();
        }

        /// <summary>
        /// 随机字符串（32位）
        /// </summary>
        public static string GenerateNonceStr()
        {
            // The "N" format gives 32 hex characters with no hyphens.
            return Guid.NewGuid().ToString("N");
        }
    }
}
