/*
 * Small string and JSON helpers. They include a digits-only check, null and empty tests, and a
 * formatting extension. The JSON conversions log through the shared log4net logger named "logger"
 * and return an empty string or default(T) instead of throwing. Serialisation goes through
 * Newtonsoft.Json and parsing through JavaScriptSerializer, which are separate libraries with
 * their own formats.
 */
using log4net;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web.Script.Serialization;

namespace MIROVIA.Services.YN.Library
{
    /// <summary>
    /// 字符帮助类（HasText、FormatWith 也可作字符串的扩展方法使用）
    /// </summary>
    public static class StringUtils
    {
        private static readonly ILog logger = LogManager.GetLogger("logger");

        /// <summary>
        /// 判断字符串是否为数字
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        public static bool IsNumber(String s)
        {
            // Null, empty and whitespace-only input returns false before the regex runs. The
            // pattern then accepts only the ASCII digits 0-9, so "123" is true while "-1" and
            // "1.5" are false.
            if (string.IsNullOrWhiteSpace(s))
                return false;
            Regex regex = new Regex("^[0-9]*$");
            return regex.IsMatch(s);
        }

        /// <summary>
        /// 判断字符串是否有值
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        public static bool HasText(this String s)
        {
            // Unlike IsNumber, whitespace counts as text here, so " " returns true.
            if (s != null && s.Length > 0)
                return true;
            else
                return false;
        }

        /// <summary>
        /// 按参数格式化字符串，等同 string.Format(format, args)
        /// </summary>
        /// <param name="format"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        public static string FormatWith(this string format, params object[] args)
        {
            return string.Format(format, args);
        }

        /// <summary>
        /// 解析对象为json字符串，如对象为null，返回字符串""
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static string JsonToString(object obj)
        {
            String str;
            if (obj != null)
            {
                try
                {
                    // A serialisation error is logged as a warning and also gives an empty string,
                    // so callers cannot tell it apart from a null input.
                    str = JsonConvert.SerializeObject(obj);
                }
                catch (Exception ex)
                {
                    logger.Warn("Convent JSON Object To String catch an error ,ignore it", ex);
                    str = "";
                }
            }
            else
            {
                str = "";
            }
            return str;
        }

        /// <summary>
        /// 将字符串转成对象
        /// </summary>
        /// <param name="Value"></param>
        /// <returns></returns>
        public static T ToObj<T>(string Value)
        {
            try
            {
                JavaScriptSerializer jsonSerializer = new JavaScriptSerializer();
                // Raising MaxJsonLength to Int32.MaxValue keeps large inputs from being rejected
                // by the serializer's default length limit.
                jsonSerializer.MaxJsonLength = Int32.MaxValue;
                return jsonSerializer.Deserialize<T>(Value);
            }
            catch (Exception ex)
            {
                // Failures log the whole input text and return default(T), which is null for
                // reference types and zero values for value types.
                logger.Warn("ToObj from [" + Value + "] to T catch an error: " + ex.Message);
                return default(T);
            }
        }

        /// <summary>
        /// 将null字符串转为空字符串
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        public static string RemoveNull(string s)
        {
            if (s != null)
            {
                return s;
            }
            return "";
        }
    }
}
