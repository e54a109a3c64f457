/*
 * Holds WeChat Pay request or answer fields in ordinal key order. It turns them into request XML,
 * reads answer XML, and computes MD5 signatures over the sorted non-empty fields. WxPayApi fills
 * an instance, signs it with MakeSign, sends ToXml, then loads the answer with FromXml and checks
 * it with CheckSign.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;
using Newtonsoft.Json;

namespace MIROVIA.Services.YN.DAL
{
    /// <summary>
    /// 微信支付接口的参数与应答：按参数名ASCII顺序排列的键值对（序列化为JSON时即为各参数）
    /// </summary>
    public class WxPayData
    {
        /// <summary>
        /// JsonExtensionData makes each entry a top-level JSON property. The ordinal comparer gives
        /// the byte-order key sorting that the signature string needs.
        /// </summary>
        [JsonExtensionData]
        private SortedDictionary<string, object> m_values = new SortedDictionary<string, object>(StringComparer.Ordinal);

        /// <summary>
        /// 设置参数值
        /// </summary>
        public void SetValue(string key, object value)
        {
            m_values[key] = value;
        }

        /// <summary>
        /// 取参数值，未设置时为null
        /// </summary>
        public object GetValue(string key)
        {
            object value;
            m_values.TryGetValue(key, out value);
            return value;
        }

        /// <summary>
        /// 参数是否已设置（非空）
        /// </summary>
        public bool IsSet(string key)
        {
            object value = GetValue(key);
            // A value whose ToString() is empty counts as not set, the same as null.
            return value != null && value.ToString() != "";
        }

        /// <summary>
        /// 全部参数
        /// </summary>
        public SortedDictionary<string, object> GetValues()
        {
            // Returns the live dictionary, so changes to it change this object.
            return m_values;
        }

        /// <summary>
        /// 转为微信支付接口的XML（空值不发送）
        /// </summary>
        public string ToXml()
        {
            // Values go inside CDATA, so markup characters need no escaping; unset and empty
            // entries are left out.
            return new XElement("xml", m_values.Where(p => IsSet(p.Key)).Select(p => new XElement(p.Key, new XCData(p.Value.ToString())))).ToString(SaveOptions.DisableFormatting);
        }

        /// <summary>
        /// 读入微信支付接口应答的XML
        /// </summary>
        public void FromXml(string xml)
        {
            if (string.IsNullOrWhiteSpace(xml)) throw new Exception("微信支付应答为空！");
            // Clearing first means a reused object holds only the answer's fields.
            m_values.Clear();
            foreach (XElement element in XDocument.Parse(xml).Root.Elements())
            {
                // Every field is stored as a string, including numeric ones.
                m_values[element.Name.LocalName] = element.Value;
            }
        }

        /// <summary>
        /// 签名用的参数串：key1=value1&amp;key2=value2（按参数名排序，不含sign与空值）
        /// </summary>
        public string ToUrl()
        {
            // Example: appid "a", body "x" and sign "s" give "appid=a&body=x". Values are not
            // URL-encoded.
            return string.Join("&", m_values.Where(p => p.Key != "sign" && IsSet(p.Key)).Select(p => p.Key + "=" + p.Value));
        }

        /// <summary>
        /// 生成MD5签名（参数串 + &amp;key=商户密钥，大写）
        /// </summary>
        public string MakeSign()
        {
            using (MD5 md5 = MD5.Create())
            {
                byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(ToUrl() + "&key=" + WxPayConfig.GetConfig().GetKey()));
                // Uppercase hex, 32 characters for the 16-byte MD5 hash.
                return string.Concat(hash.Select(b => b.ToString("X2")));
            }
        }

        /// <summary>
        /// 校验应答的签名
        /// </summary>
        public bool CheckSign()
        {
            // Recomputes the signature over the received fields except sign and compares them with
            // case-sensitive equality.
            return IsSet("sign") && GetValue("sign").ToString() == MakeSign();
        }
    }
}
