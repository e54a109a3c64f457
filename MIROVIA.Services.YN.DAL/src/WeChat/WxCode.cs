/*
 * Wraps WeChat API calls: access tokens, user info, JS-SDK tickets and customer QR codes.
 * GetAccessToken keeps one token per AppID in a shared thread-safe cache, and the other calls take
 * that token as input. Both QR-code builders check the Ids first, get a token, call WeChat, and
 * pass the image bytes to SaveImage. SaveImage writes a temp file, uploads it to OSS and returns
 * the public address. GET calls go through GetJson, and every request goes through WxHttp.
 */
using System;
using System.Collections.Concurrent;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using log4net;
using MIROVIA.Services.YN.Library;
using MIROVIA.Services.YN.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MIROVIA.Services.YN.DAL
{
    /// <summary>
    /// 微信接口：access_token、用户信息、JS-SDK票据、小程序码与公众号二维码（服务地址取自Web.config的WxApiUrl）
    /// </summary>
    public class WxCode
    {
        private static readonly ILog logger = LogManager.GetLogger("logger");

        /// <summary>
        /// 按AppID缓存的 access_token 及其失效时间
        /// </summary>
        private static readonly ConcurrentDictionary<string, Tuple<string, DateTime>> tokens = new ConcurrentDictionary<string, Tuple<string, DateTime>>();

        /// <summary>
        /// 小程序/公众号的接口调用凭据 access_token（缓存至过期前5分钟），失败时为null
        /// </summary>
        /// <param name="appid"></param>
        /// <param name="secret"></param>
        /// <returns></returns>
        public static string GetAccessToken(string appid, string secret)
        {
            Tuple<string, DateTime> cached;
            // The null check turns a null AppID into a lookup key, because ConcurrentDictionary
            // throws on a null key. The expiry is compared with local time, which is also the
            // clock used to store it.
            if (tokens.TryGetValue(appid ?? "", out cached) && cached.Item2 > DateTime.Now) return cached.Item1;
            JObject answer = GetJson("/cgi-bin/token", "grant_type", "client_credential", "appid", appid, "secret", secret);
            string token = answer.Value<string>("access_token");
            if (string.IsNullOrEmpty(token))
            {
                // errcode is read as a string, so the numeric code goes into the log message as
                // text.
                logger.Error("获取微信access_token失败：" + answer.Value<string>("errcode") + " " + answer.Value<string>("errmsg"));
                return null;
            }
            // Example: expires_in 7200 is cached for 6900 seconds, which is 115 minutes. If
            // expires_in is missing, 0 - 300 stores a time that has already passed, so the next
            // call fetches a new token.
            tokens[appid] = Tuple.Create(token, DateTime.Now.AddSeconds((answer.Value<int?>("expires_in") ?? 0) - 300));
            return token;
        }

        /// <summary>
        /// 公众号 access_token；传入code时为网页授权的 access_token（含用户的openid、unionid）
        /// </summary>
        /// <param name="appid"></param>
        /// <param name="secret"></param>
        /// <param name="code">网页授权code</param>
        /// <returns></returns>
        public static AccessToken GetGzhAccessToken(string appid, string secret, string code = null)
        {
            // Without a code, this wraps the cached or newly fetched token; Access_token is null
            // if that fetch failed.
            if (string.IsNullOrEmpty(code)) return new AccessToken { Access_token = GetAccessToken(appid, secret) };
            // With a code, the web-authorization answer is mapped straight onto AccessToken.
            return GetJson("/sns/oauth2/access_token", "appid", appid, "secret", secret, "code", code, "grant_type", "authorization_code").ToObject<AccessToken>();
        }

        /// <summary>
        /// 网页授权后取用户信息（昵称、头像、unionid）
        /// </summary>
        /// <param name="access_token">网页授权的 access_token</param>
        /// <param name="openid"></param>
        /// <returns></returns>
        public static WeiXinAccessTokenModel GetUserInfo(string access_token, string openid)
        {
            // Needs the web-authorization token from GetGzhAccessToken with a code, not the cached
            // token.
            return GetJson("/sns/userinfo", "access_token", access_token, "openid", openid, "lang", "zh_CN").ToObject<WeiXinAccessTokenModel>();
        }

        /// <summary>
        /// 公众号用户基本信息（含是否关注 subscribe）
        /// </summary>
        /// <param name="access_token">公众号的 access_token</param>
        /// <param name="openid"></param>
        /// <returns></returns>
        public static WeiXinAccessTokenModel GetUserInfo_F(string access_token, string openid)
        {
            // Needs the public account's normal token, such as the one from GetAccessToken.
            return GetJson("/cgi-bin/user/info", "access_token", access_token, "openid", openid, "lang", "zh_CN").ToObject<WeiXinAccessTokenModel>();
        }

        /// <summary>
        /// 公众号 JS-SDK 票据
        /// </summary>
        /// <param name="access_token">公众号的 access_token</param>
        /// <param name="type">票据类型，如 jsapi</param>
        /// <returns></returns>
        public static Ticket GetTicket(string access_token, string type)
        {
            return GetJson("/cgi-bin/ticket/getticket", "access_token", access_token, "type", type).ToObject<Ticket>();
        }

        /// <summary>
        /// SHA1（小写十六进制），用于 JS-SDK 签名
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static string Sha1(string str)
        {
            using (SHA1 sha1 = SHA1.Create())
            {
                // Example: the 20-byte hash becomes 40 lowercase hex characters, two per byte.
                return string.Concat(sha1.ComputeHash(Encoding.UTF8.GetBytes(str)).Select(b => b.ToString("x2")));
            }
        }

        /// <summary>
        /// 生成客户的小程序码（scene 为客户Id），存入OSS，地址写入 Url
        /// </summary>
        /// <param name="wxCodeModel"></param>
        /// <returns></returns>
        public static WxCodeModel CreateWxCode(WxCodeModel wxCodeModel)
        {
            // The Id is checked before any network call, and the same value serves as both the
            // scene and the file name.
            long customerId = ToId(wxCodeModel.CustomerId, "客户Id");
            string token = GetAccessToken(ConfigHelper.GetConfigValue("WxAppID"), ConfigHelper.GetConfigValue("WxSecret"));
            string body = JsonConvert.SerializeObject(new { scene = customerId.ToString() });
            string contentType;
            // Send is used instead of Post because a successful answer is binary image data. The
            // Content-Type tells it apart from a JSON error body.
            byte[] image = WxHttp.Send("POST", WxHttp.Url("WxApiUrl", "/wxa/getwxacodeunlimit", "access_token", token), Encoding.UTF8.GetBytes(body), "application/json", 10, out contentType);
            if (!contentType.StartsWith("image/"))
            {
                // A non-image answer is read as JSON and its errmsg is raised, so nothing is
                // uploaded.
                throw new Exception("微信返回：" + JObject.Parse(Encoding.UTF8.GetString(image)).Value<string>("errmsg"));
            }
            // The name depends only on the customer Id, so every run for one customer uses the
            // same object name.
            wxCodeModel.Url = SaveImage(string.Format("WxCode_{0}.png", customerId), image);
            return wxCodeModel;
        }

        /// <summary>
        /// 生成客户的公众号永久二维码（scene_str 为客户Id），存入OSS，地址写入 Url
        /// </summary>
        /// <param name="wxCodeModel"></param>
        /// <returns></returns>
        public static WxCodeModel CreateWxCode_GZH(WxCodeModel wxCodeModel)
        {
            long customerId = ToId(wxCodeModel.CustomerId, "客户Id");
            long companyId = ToId(wxCodeModel.CompanyId, "公司Id");
            // The token here uses the company's own public-account credentials, not the
            // mini-program settings used by CreateWxCode.
            V_CompanyInfoModel company = CommonCache.GetCompanyInfo(companyId.ToString());
            string token = GetAccessToken(company.GzhAppid, company.GzhAppKey);
            // Requests a permanent QR code whose string scene is the customer Id.
            string body = JsonConvert.SerializeObject(new { action_name = "QR_LIMIT_STR_SCENE", action_info = new { scene = new { scene_str = customerId.ToString() } } });
            JObject answer = JObject.Parse(WxHttp.Post(WxHttp.Url("WxApiUrl", "/cgi-bin/qrcode/create", "access_token", token), body, "application/json"));
            // WeChat returns the content to encode, not an image, so the code is drawn locally
            // below.
            string url = answer.Value<string>("url");
            if (string.IsNullOrEmpty(url)) throw new Exception("微信返回：" + answer.Value<string>("errmsg"));
            using (Bitmap bitmap = QRCodeHelper.CreateQRCodeToBitmap(url))
            using (MemoryStream ms = new MemoryStream())
            {
                bitmap.Save(ms, ImageFormat.Png);
                // The file name holds both Ids, so customers of different companies get separate
                // objects.
                wxCodeModel.Url = SaveImage(string.Format("WxCode_GZH_{0}_{1}.png", companyId, customerId), ms.ToArray());
            }
            return wxCodeModel;
        }

        /// <summary>
        /// GET微信接口，返回JSON应答
        /// </summary>
        private static JObject GetJson(string path, params string[] query)
        {
            // query holds name and value in turn, as WxHttp.Url expects.
            return JObject.Parse(WxHttp.Get(WxHttp.Url("WxApiUrl", path, query)));
        }

        /// <summary>
        /// 校验并转换Id（只允许数字，用于文件名）
        /// </summary>
        private static long ToId(string value, string name)
        {
            long id;
            // Example: "42" gives 42, while "12a", "0" and "-5" throw. Only positive whole numbers
            // can reach the file names.
            if (!long.TryParse(value, out id) || id <= 0) throw new Exception(name + "不正确！");
            return id;
        }

        /// <summary>
        /// 图片存入OSS，返回访问地址
        /// </summary>
        private static string SaveImage(string fileName, byte[] image)
        {
            // A GUID name lets calls running at the same time use separate temp files; the upload
            // helper takes a file path.
            string filePath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".png");
            try
            {
                File.WriteAllBytes(filePath, image);
                OSSHelper.PutObject(fileName, filePath);
            }
            finally
            {
                // The temp file is deleted even if the write or the upload throws.
                File.Delete(filePath);
            }
            // The file name is appended directly, so the configured address must end with its own
            // separator.
            return ConfigHelper.GetConfigValue(ConfigKey.OSSSrvFileVisitUrl) + fileName;
        }
    }
}
