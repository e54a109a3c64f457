/*
 * Provides two helpers. The first is a blocking HTTP POST that sends a string body and returns the
 * whole response as text. The second produces a SHA-256 digest written as lowercase hex. The POST
 * uses one encoding both to encode the body and to decode the reply, so callers must pass the
 * encoding the server answers in.
 */
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;

namespace MIROVIA.Services.YN.Model
{
    /// <summary>
    /// 公共方法：HTTP POST、SHA256
    /// </summary>
    public static class CommonFun
    {
        /// <summary>
        /// POST 数据并返回响应文本（headers 为附加请求头，可为空）
        /// </summary>
        public static string HttpPostData(string url, string postData, Encoding encoding, string contentType, Dictionary<string, string> headers = null)
        {
            // WebRequest.Create picks a handler by URL scheme; the cast to HttpWebRequest throws
            // for a non-HTTP URL.
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "POST";
            request.ContentType = contentType;
            if (headers != null)
            {
                foreach (KeyValuePair<string, string> header in headers)
                {
                    // Headers.Add throws for restricted headers such as Content-Type or
                    // Content-Length, which must be set through the request properties instead.
                    request.Headers.Add(header.Key, header.Value);
                }
            }
            // A null body is sent as zero bytes. ContentLength has to be set before the request
            // stream is opened.
            byte[] data = encoding.GetBytes(postData ?? "");
            request.ContentLength = data.Length;
            using (Stream stream = request.GetRequestStream())
            {
                stream.Write(data, 0, data.Length);
            }
            // GetResponse throws WebException for error status codes, so an error body never
            // reaches the return statement.
            using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
            using (StreamReader reader = new StreamReader(response.GetResponseStream(), encoding))
            {
                return reader.ReadToEnd();
            }
        }

        /// <summary>
        /// 字符串（UTF-8）的 SHA256 摘要，小写十六进制
        /// </summary>
        public static string GetSHA256HashFromString(string str)
        {
            using (SHA256 sha256 = SHA256.Create())
            {
                // A null argument throws from GetBytes. The 32 digest bytes become a 64-character
                // string.
                byte[] hash = sha256.ComputeHash(Encoding.UTF8.GetBytes(str));
                StringBuilder builder = new StringBuilder();
                foreach (byte b in hash)
                {
                    // x2 pads to two digits, so byte 10 gives "0a" rather than "a", which keeps
                    // every byte at two characters.
                    builder.Append(b.ToString("x2"));
                }
                return builder.ToString();
            }
        }
    }
}
