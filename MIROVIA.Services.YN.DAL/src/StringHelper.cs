/*
 * Converts loosely typed values, such as DataRow cells, into DateTime, int, long or string, with a
 * fixed fallback for null, DBNull and unparsable input. The fallbacks are not errors: a failed
 * date gives the current time and a failed number gives 0, so callers cannot tell them apart from
 * real values.
 */
using System;
using MIROVIA.Services.YN.DAL.ToolClass;

namespace MIROVIA.Services.YN.DAL
{
    /// <summary>
    /// 字符串（及数据行取值）转换帮助类
    /// </summary>
    public class StringHelper
    {
        /// <summary>
        /// 转成日期，空值或不是日期时返回当前时间
        /// </summary>
        /// <param name="Value"></param>
        /// <returns></returns>
        public static DateTime ToDateTime(object Value)
        {
            // Null and DBNull give the current time, not a minimum date.
            if (Value == null || Value == DBNull.Value) return DateTime.Now;
            if (Value is DateTime) return (DateTime)Value;
            // The text is trimmed before parsing, and anything unparsable also falls back to the
            // current time.
            return DateTime.TryParse(Convert.ToString(Value).Trim(), out DateTime Result) ? Result : DateTime.Now;
        }

        /// <summary>
        /// 转成 int，空值或不是数字时返回 0
        /// </summary>
        /// <param name="Value"></param>
        /// <returns></returns>
        public static int ToInt32(object Value)
        {
            return Transformation.ToInt(Value);
        }

        /// <summary>
        /// 转成 long，空值或不是数字时返回 0（带小数时舍去小数）
        /// </summary>
        /// <param name="Value"></param>
        /// <returns></returns>
        public static long ToLong(object Value)
        {
            if (Value == null || Value == DBNull.Value) return 0;
            // The integer parse is tried first, so a whole number such as "123" is never routed
            // through decimal conversion.
            if (long.TryParse(Convert.ToString(Value).Trim(), out long Result)) return Result;
            // Truncate cuts toward zero: "12.9" gives 12 and "-3.7" gives -3.
            return (long)Math.Truncate(Transformation.ToDecimal(Value));
        }

        /// <summary>
        /// 转成字符串，空值时返回默认值
        /// </summary>
        /// <param name="Value"></param>
        /// <param name="DefaultValue"></param>
        /// <returns></returns>
        public static string ToStr(object Value, string DefaultValue)
        {
            if (Value == null || Value == DBNull.Value) return DefaultValue;
            // An empty string is returned as is, so the default applies only to null and DBNull.
            return Convert.ToString(Value);
        }
    }
}
