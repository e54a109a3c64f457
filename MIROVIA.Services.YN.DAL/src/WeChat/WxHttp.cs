/*
 * Makes the HTTP calls used by the WeChat, WeChat Pay and Tencent captcha code. Url builds the
 * address from a configured base plus a path and query pairs. Get and Post are text wrappers over
 * Send, which does the single blocking request and returns the raw bytes with the Content-Type.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using MIROVIA.Services.YN.Library;

namespace MIROVIA.Services.YN.DAL
{
    /// <summary>
    /// 外部服务（微信接口、微信支付、腾讯验证码）的HTTP调用，服务地址取自Web.config
    /// </summary>
    internal static class WxHttp
    {
        /// <summary>
        /// 拼出完整地址：Web.config中的服务地址 + 服务路径 + 查询参数（名、值交替）
        /// </summary>
        /// <param name="configKey">服务地址的配置键，如 WxApiUrl</param>
        /// <param name="path">服务路径，如 /cgi-bin/token</param>
        /// <param name="query">查询参数，名、值交替</param>
        /// <returns></returns>
        public static string Url(string configKey, string path, params string[] query)
        {
            string baseUrl = ConfigHelper.GetConfigValue(configKey);
            if (string.IsNullOrWhiteSpace(baseUrl)) throw new Exception("Web.config 未配置服务地址：" + configKey);
            // Trailing slashes on the base are trimmed so that the path's leading slash is not
            // doubled.
            string url = baseUrl.Trim().TrimEnd('/') + path;
            // Takes name/value pairs; an unpaired last name is dropped. Example: ("appid", "a b")
            // gives "?appid=a%20b". Values are escaped but names are not.
            for (int i = 0; i + 1 < query.Length; i += 2)
            {
                url += (i == 0 ? "?" : "&") + query[i] + "=" + Uri.EscapeDataString(query[i + 1] ?? "");
            }
            return url;
        }

        /// <summary>
        /// GET请求，返回应答文本
        /// </summary>
        public static string Get(string url, int timeoutSeconds = 10)
        {
            string contentType;
            // Both text wrappers decode as UTF-8 whatever charset the server states.
            return Encoding.UTF8.GetString(Send("GET", url, null, null, timeoutSeconds, out contentType));
        }

        /// <summary>
        /// POST请求，返回应答文本
        /// </summary>
        public static string Post(string url, string body, string contentType, int timeoutSeconds = 10)
        {
            string responseType;
            return Encoding.UTF8.GetString(Send("POST", url, Encoding.UTF8.GetBytes(body), contentType, timeoutSeconds, out responseType));
        }

        /// <summary>
        /// 发送请求，返回应答内容及其类型（Content-Type）
        /// </summary>
        public static byte[] Send(string method, string url, byte[] body, string contentType, int timeoutSeconds, out string responseType)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = method;
            // Converts the timeout from seconds to the milliseconds that HttpWebRequest expects.
            request.Timeout = timeoutSeconds * 1000;
            // A GET passes a null body, so no content headers or request stream are set.
            if (body != null)
            {
                request.ContentType = contentType;
                request.ContentLength = body.Length;
                using (Stream stream = request.GetRequestStream()) stream.Write(body, 0, body.Length);
            }
            // GetResponse throws a WebException for error statuses, so callers see an exception
            // and no body.
            using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
            using (Stream stream = response.GetResponseStream())
            using (MemoryStream ms = new MemoryStream())
            {
                stream.CopyTo(ms);
                // A missing Content-Type becomes empty, so checks such as StartsWith in
                // CreateWxCode do not hit null.
                responseType = response.ContentType ?? "";
                return ms.ToArray();
            }
        }
    }
}
