/*
 * Converts loosely typed values from data rows and request text into decimals, ints, JSON text,
 * typed objects and DataTables. Empty input gives 0, an empty string, the type's default or an
 * empty table, so callers do not have to check for missing values first. ToInt falls back to
 * ToDecimal for text with a fraction. ToTable loads the JSON as tokens and builds an all-string
 * table from the object properties it finds.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MIROVIA.Services.YN.DAL.ToolClass
{
    /// <summary>
    /// 类型转换帮助类（ToDecimal、ToInt 也可作扩展方法使用，如 dr["FQTY"].ToDecimal()）
    /// </summary>
    public static class Transformation
    {
        /// <summary>
        /// 转成 decimal，空值或不是数字时返回 0
        /// </summary>
        /// <param name="Value"></param>
        /// <returns></returns>
        public static decimal ToDecimal(this object Value)
        {
            // Null and DBNull give 0 before any parsing. Any other value is parsed through its
            // string form, so a boxed number and the same number as text give the same result.
            if (Value == null || Value == DBNull.Value) return 0;
            // The TryParse success flag is ignored: on failure Result keeps 0, so "abc" gives 0.
            // NumberStyles.Any with the invariant culture accepts signs, exponents and group
            // separators, for example " 1,234.50 " gives 1234.50. A comma is always read as a
            // group separator, never as a decimal point.
            decimal.TryParse(Convert.ToString(Value).Trim(), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out decimal Result);
            return Result;
        }

        /// <summary>
        /// 转成 int，空值或不是数字时返回 0（带小数时舍去小数）
        /// </summary>
        /// <param name="Value"></param>
        /// <returns></returns>
        public static int ToInt(this object Value)
        {
            if (Value == null || Value == DBNull.Value) return 0;
            // Plain integer text is taken directly. Text such as "12.9" fails here and goes on to
            // the next line.
            if (int.TryParse(Convert.ToString(Value).Trim(), out int Result)) return Result;
            // Math.Truncate drops the fraction toward zero: "12.9" gives 12 and "-12.9" gives -12.
            // Non-numeric text gives 0. A decimal outside the int range makes the cast throw
            // OverflowException.
            return (int)Math.Truncate(ToDecimal(Value));
        }

        /// <summary>
        /// 对象转 JSON 字符串（日期格式 yyyy-MM-dd HH:mm:ss；DataTable 转成行对象数组）；空对象返回空字符串
        /// </summary>
        /// <param name="Value"></param>
        /// <returns></returns>
        public static string ToJson(object Value)
        {
            // DBNull counts as empty here as well, so it produces an empty string and not the JSON
            // text null.
            if (Value == null || Value == DBNull.Value) return string.Empty;
            // A new settings object is created on each call, so no shared serializer settings are
            // changed.
            return JsonConvert.SerializeObject(Value, new JsonSerializerSettings() { DateFormatString = "yyyy-MM-dd HH:mm:ss" });
        }

        /// <summary>
        /// JSON 字符串转对象，空字符串返回默认值
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="Json"></param>
        /// <returns></returns>
        public static T ToObject<T>(string Json)
        {
            // Whitespace-only text also returns default, which is null for reference types and 0
            // for int.
            if (string.IsNullOrWhiteSpace(Json)) return default(T);
            // Malformed JSON throws from Json.NET, and nothing catches it here.
            return JsonConvert.DeserializeObject<T>(Json);
        }

        /// <summary>
        /// JSON 字符串（对象数组或单个对象）转 DataTable：列为各对象属性的并集，值一律按字符串保存，null 为 DBNull
        /// </summary>
        /// <param name="Json"></param>
        /// <returns></returns>
        public static DataTable ToTable(string Json)
        {
            // For empty input this table is returned with no columns and no rows.
            DataTable Result = new DataTable();
            if (string.IsNullOrWhiteSpace(Json)) return Result;
            JToken token;
            // 日期按原文保留，不转成 DateTime
            using (JsonTextReader reader = new JsonTextReader(new StringReader(Json)) { DateParseHandling = DateParseHandling.None })
            {
                // JToken.Load reads a single JSON value, and malformed text throws at this point.
                token = JToken.Load(reader);
            }
            List<JObject> rows = new List<JObject>();
            // Array items that are not objects, such as numbers or nested arrays, are skipped. A
            // top-level scalar matches neither branch, so the table stays empty.
            if (token is JArray) rows = token.Children().OfType<JObject>().ToList();
            else if (token is JObject) rows.Add((JObject)token);

            // The first pass collects every property name, so all rows share one column set. For
            // [{"a":1},{"b":2}] the columns are a and b, and each row holds DBNull in the column
            // it lacks.
            foreach (JObject row in rows)
            {
                foreach (JProperty property in row.Properties())
                {
                    if (!Result.Columns.Contains(property.Name)) Result.Columns.Add(property.Name, typeof(string));
                }
            }
            foreach (JObject row in rows)
            {
                DataRow dr = Result.NewRow();
                foreach (JProperty property in row.Properties())
                {
                    JToken value = property.Value;
                    // JSON null becomes DBNull, not the text "null". Scalars are stored as
                    // invariant-culture text, and nested objects or arrays are stored as compact
                    // JSON text.
                    if (value == null || value.Type == JTokenType.Null || value.Type == JTokenType.Undefined)
                        dr[property.Name] = DBNull.Value;
                    else if (value is JValue)
                        dr[property.Name] = Convert.ToString(((JValue)value).Value, System.Globalization.CultureInfo.InvariantCulture);
                    else
                        dr[property.Name] = value.ToString(Formatting.None);
                }
                Result.Rows.Add(dr);
            }
            return Result;
        }

        /// <summary>
        /// URL 解码
        /// </summary>
        /// <param name="Value"></param>
        /// <returns></returns>
        public static string ToUrlDecode(string Value)
        {
            // Null and "" are returned unchanged. HttpUtility.UrlDecode turns '+' into a space and
            // %XX sequences into characters.
            if (string.IsNullOrEmpty(Value)) return Value;
            return HttpUtility.UrlDecode(Value);
        }
    }
}
