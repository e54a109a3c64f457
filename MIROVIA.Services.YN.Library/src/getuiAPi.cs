/*
 * Wraps the Getui push REST API (v2). Each push method first fetches a fresh auth token, sends it
 * as a "token" header, posts a JSON body through Model.CommonFun.HttpPostData, and reports success
 * only when the reply's "code" equals "0". The base URL, app id and keys are static fields set
 * once when the type is first used. Message bodies come from the private builders at the end,
 * which stamp each request with a millisecond Unix timestamp as its request_id.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;

namespace MIROVIA.Services.YN.Library
{
    public class getuiAPi
    {
        /// <summary>
        /// Read from configuration once, when the class is initialised; nothing here reassigns it
        /// afterwards.
        /// </summary>
        private static string Url= ConfigHelper.GetConfigValue("GeTuiUrl") + "/v2/";
        private static string AppId= "YOUR_APP_ID";
        private static string AppKey= "YOUR_APP_KEY";
        private static string AppSecret= "YOUR_APP_SECRET";
        private static string MasterSecret= "YOUR_MASTER_SECRET";



        /// <summary>
        /// 获取个推token
        /// </summary>
        /// <returns></returns>
        public static string GetGeTuiToken()
        {
            string token = "";
            string url = Url + AppId + "/auth";
            string contentType = "application/json;charset=utf-8";
            DateTime now = DateTime.Now;
            now = now.ToUniversalTime();
            // 621355968000000000 is the tick count of the Unix epoch and one tick is 100 ns, so
            // dividing the difference by 10000 gives milliseconds since 1970 UTC. For example,
            // 15000000000 ticks past the epoch become 1500000 ms.
            long timestamp = (now.Ticks - 621355968000000000) / 10000;//当前时间毫秒数
            string shastr = AppKey + timestamp + MasterSecret;
            // The sign is the uppercase SHA-256 of appkey + timestamp + master secret, and the
            // same timestamp is sent in the body.
            string sign = Model.CommonFun.GetSHA256HashFromString(shastr).ToUpper();
            var RequestData = new
            {
                sign = sign,
                timestamp = timestamp,
                appkey = AppKey
            };
            string requestDataJson = Newtonsoft.Json.JsonConvert.SerializeObject(RequestData);

            string getTokenRetJson = Model.CommonFun.HttpPostData(url, requestDataJson, Encoding.UTF8, contentType);
            var getTokenRetMsg = Newtonsoft.Json.JsonConvert.DeserializeObject<Newtonsoft.Json.Linq.JObject>(getTokenRetJson);
            // Returns an empty string when code is missing or non-zero; the push methods still
            // send that empty value as the token header.
            if (!string.IsNullOrWhiteSpace(getTokenRetMsg.Value<string>("code")) && getTokenRetMsg.Value<string>("code") == "0")
            {
                token = getTokenRetMsg["data"]["token"].ToString();
                var expiretime = getTokenRetMsg["data"]["expire_time"].ToString();
            }
            return token;
        }


        /// <summary>
        /// 个推App推送
        /// </summary>
        public static bool GeTuiPushToSingle(Model.AppletMessageModel appletMessageModel)
        {
            bool IsPushsuc = false;
            string url = Url + AppId + "/push/single/cid";
            string contentType = "application/json;charset=utf-8";
            Dictionary<string, string> headers = new Dictionary<string, string>();
            // A new token is requested on every push, which costs one extra HTTP round trip per
            // call.
            headers.Add("token",GetGeTuiToken());//添加请求头
            var data = getTuiMessagedata(appletMessageModel);
            string requestDataJson = Newtonsoft.Json.JsonConvert.SerializeObject(data);
            string getTokenRetJson = Model.CommonFun.HttpPostData(url, requestDataJson, Encoding.UTF8, contentType, headers);
            var getTokenRetMsg = Newtonsoft.Json.JsonConvert.DeserializeObject<Newtonsoft.Json.Linq.JObject>(getTokenRetJson);
            // Only code "0" counts as success; nothing else in the reply is inspected.
            if (!string.IsNullOrWhiteSpace(getTokenRetMsg.Value<string>("code")) && getTokenRetMsg.Value<string>("code") == "0")
            {
                IsPushsuc = true;
            }
            return IsPushsuc;
        }

        /// <summary>
        /// 个推App批量推送
        /// </summary>
        public static bool BatchGeTuiPushToSingle(List<Model.AppletMessageModel> appletMessageModels)
        {
            bool IsPushsuc = false;
            string url = Url + AppId + "/push/single/batch/cid";
            string contentType = "application/json;charset=utf-8";
            Dictionary<string, string> headers = new Dictionary<string, string>();
            headers.Add("token", GetGeTuiToken());//添加请求头
            // All messages go out in one batch request; BatchGeTuiMessagedata keeps their request
            // ids apart.
            var data = BatchGeTuiMessagedata(appletMessageModels);
            string requestDataJson = Newtonsoft.Json.JsonConvert.SerializeObject(data);
            string getTokenRetJson = Model.CommonFun.HttpPostData(url, requestDataJson, Encoding.UTF8, contentType, headers);
            var getTokenRetMsg = Newtonsoft.Json.JsonConvert.DeserializeObject<Newtonsoft.Json.Linq.JObject>(getTokenRetJson);
            if (!string.IsNullOrWhiteSpace(getTokenRetMsg.Value<string>("code")) && getTokenRetMsg.Value<string>("code") == "0")
            {
                IsPushsuc = true;
            }
            return IsPushsuc;
        }


        /// <summary>
        /// 个推App批量推送所有
        /// </summary>
        public static bool GeTuiPushAll()
        {
            bool IsPushsuc = false;
            string url = Url + AppId + "/push/all";
            string contentType = "application/json;charset=utf-8";
            // Here request_id is Unix seconds rather than milliseconds, so two calls within the
            // same second share an id.
            long requestid = DateTimeOffset.Now.ToUnixTimeSeconds();
            Dictionary<string, string> headers = new Dictionary<string, string>();
            headers.Add("token", GetGeTuiToken());//添加请求头
            // Audience "all" targets every device of the app, with a fixed title and body.
            var data = new
            {
                request_id = requestid,
                group_name = "App推送所有手机",
                settings = new { ttl = 3600000 },
                audience = "all",
                push_message = new { notification = new { title = "测试通知", body = "测试通知中，请忽略此条通知", click_type = "url", url = "https//:xxx" } }
            };
            string requestDataJson = Newtonsoft.Json.JsonConvert.SerializeObject(data);
            string getTokenRetJson = Model.CommonFun.HttpPostData(url, requestDataJson, Encoding.UTF8, contentType, headers);
            var getTokenRetMsg = Newtonsoft.Json.JsonConvert.DeserializeObject<Newtonsoft.Json.Linq.JObject>(getTokenRetJson);
            if (!string.IsNullOrWhiteSpace(getTokenRetMsg.Value<string>("code")) && getTokenRetMsg.Value<string>("code") == "0")
            {
                IsPushsuc = true;
            }
            return IsPushsuc;
        }









        /// <summary>
        /// App推送data
        /// </summary>
        /// <param name="appletMessageModel"></param>
        /// <returns></returns>
        private static object getTuiMessagedata(Model.AppletMessageModel appletMessageModel)
        {
            DateTime now = DateTime.Now;
            now = now.ToUniversalTime();
            // Same millisecond timestamp as in GetGeTuiToken, used as the request_id of this
            // single message.
            long timestamp = (now.Ticks - 621355968000000000) / 10000;
            var data = new
            {
                request_id = timestamp,
                settings = new { ttl = 3600000 },
                audience = new { cid = new string[] { appletMessageModel.ClientId } },
                push_message = new { notification = new { title = appletMessageModel.Title, body = appletMessageModel.Boby, click_type = "url", url = "https//:xxx" } }
            };
            return data;
        }

        /// <summary>
        /// App推送批量发送
        /// </summary>
        /// <param name="appletMessageModels"></param>
        /// <returns></returns>
        private static object BatchGeTuiMessagedata(List<Model.AppletMessageModel> appletMessageModels)
        {
        
            DateTime now = DateTime.Now;
            now = now.ToUniversalTime();
            long timestamp = (now.Ticks - 621355968000000000) / 10000;

            List<object> dataArray = new List<object>();
            // Offsets keep request ids distinct within one batch: with timestamp T, three messages
            // get T+10, T+20 and T+30.
            int intime = 10;
            foreach (Model.AppletMessageModel appletMessageModel in appletMessageModels)
            {
                var data = new
                {
                    request_id = timestamp+intime,
                    settings = new { ttl = 3600000 },
                    audience = new { cid = new string[] { appletMessageModel.ClientId } },
                    push_message = new { notification = new { title = appletMessageModel.Title, body = appletMessageModel.Boby, click_type = "url", url = "https//:xxx" } }
                };
                intime = intime + 10;
                dataArray.Add(data);
            }
            Newtonsoft.Json.JsonSerializer serializer = new Newtonsoft.Json.JsonSerializer();
            System.IO.StringWriter sw = new System.IO.StringWriter();
            // The anonymous objects are serialised and then parsed back into a JArray, which
            // becomes the msgs array of the batch body.
            serializer.Serialize(new Newtonsoft.Json.JsonTextWriter(sw), dataArray);
            StringBuilder json = sw.GetStringBuilder();
            //str 即为返回的json字符串
            string str = sw.GetStringBuilder().ToString();
            Newtonsoft.Json.Linq.JArray jsonarr = Newtonsoft.Json.Linq.JArray.Parse(str);

            var s = new
            {
                is_async=true,
                msgs= jsonarr
            };
            return s;
        }
    }
}
