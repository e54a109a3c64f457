using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MIROVIA.Services.YN.DAL.ToolClass
{
    /// <summary>
    /// 通用导入用的 Excel 读取（CurrencyController.Import）。
    /// 读表由 ExcelHeper 完成（ReadExcelFileFromRow：指定行作表头、指定列起读，单元格按文本导出），
    /// 这里只加上通用导入要的列数截取、固定值和复制列。
    /// 放在 DAL.ToolClass 命名空间：控制器只引用了这个命名空间。
    /// </summary>
    public class ExcelHelper : ExcelHeper
    {
        /// <summary>
        /// 读 .xls：第 headerRowIndex 行（从 0 起）为表头，从第 firstColumnIndex 列起读 columnCount 列，去掉全空行
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="headerRowIndex"></param>
        /// <param name="firstColumnIndex"></param>
        /// <param name="columnCount">导入表头的个数；小于等于 0 时不截取</param>
        /// <returns></returns>
        public static DataTable ImportDataTableFromExcel(string filePath, int headerRowIndex, int firstColumnIndex, int columnCount)
        {
            DataTable table = new DataTable();
            try
            {
                ReadExcelFileFromRow(filePath, ref table, headerRowIndex, firstColumnIndex);
                if (table == null) table = new DataTable();
                if (columnCount > 0)
                {
                    while (table.Columns.Count > columnCount)
                        table.Columns.RemoveAt(table.Columns.Count - 1);
                }
                table = RemoveEmpty(table);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return table;
        }

        /// <summary>
        /// 读 .xlsx 的全部数据：第 rowIndex 行（从 0 起）为表头，从第 columIndex 列起读，去掉全空行；
        /// 再给每行写固定值（setFixedValue：列名到值，JSON 对象、字典或 "列=值,列=值"），
        /// 并复制列（copyField：新列名到来源列名，格式同上）。
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="rowIndex"></param>
        /// <param name="columIndex"></param>
        /// <param name="setFixedValue"></param>
        /// <param name="copyField"></param>
        /// <returns></returns>
        public static DataTable ReadExcelFileAll(string filePath, int rowIndex, int columIndex, string setFixedValue, string copyField)
        {
            DataTable table = new DataTable();
            try
            {
                ReadExcelFileFromRow(filePath, ref table, rowIndex < 0 ? 0 : rowIndex, columIndex < 0 ? 0 : columIndex);
                if (table == null) table = new DataTable();
                table = RemoveEmpty(table);

                foreach (KeyValuePair<string, string> pair in ToPairs(setFixedValue))
                {
                    if (!table.Columns.Contains(pair.Key)) table.Columns.Add(pair.Key, typeof(string));
                    foreach (DataRow row in table.Rows) row[pair.Key] = pair.Value;
                }
                foreach (KeyValuePair<string, string> pair in ToPairs(copyField))
                {
                    if (!table.Columns.Contains(pair.Value))
                        throw new Exception(string.Format("Excel中没有列：{0}", pair.Value));
                    if (!table.Columns.Contains(pair.Key)) table.Columns.Add(pair.Key, typeof(string));
                    foreach (DataRow row in table.Rows) row[pair.Key] = row[pair.Value];
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return table;
        }

        /// <summary>
        /// 把 "列到值" 的描述转成键值对：null、空串为空；字典、JSON 对象（含 JSON 文本）按键值；
        /// 其它文本按 "键=值" 或 "键:值" 逗号分隔
        /// </summary>
        private static List<KeyValuePair<string, string>> ToPairs(object value)
        {
            List<KeyValuePair<string, string>> pairs = new List<KeyValuePair<string, string>>();
            if (value == null) return pairs;

            if (value is IDictionary dictionary)
            {
                foreach (DictionaryEntry entry in dictionary)
                {
                    string key = Convert.ToString(entry.Key);
                    if (!string.IsNullOrWhiteSpace(key)) pairs.Add(new KeyValuePair<string, string>(key.Trim(), Convert.ToString(entry.Value)));
                }
                return pairs;
            }

            JToken token = value as JToken;
            string text = value as string;
            if (token == null && text == null)
                token = JToken.FromObject(value);
            if (token == null)
            {
                if (string.IsNullOrWhiteSpace(text)) return pairs;
                text = text.Trim();
                if (text.StartsWith("{") || text.StartsWith("["))
                {
                    token = JToken.Parse(text);
                }
                else
                {
                    foreach (string item in text.Split(','))
                    {
                        int split = item.IndexOfAny(new[] { '=', ':' });
                        if (split <= 0) continue;
                        pairs.Add(new KeyValuePair<string, string>(item.Substring(0, split).Trim(), item.Substring(split + 1).Trim()));
                    }
                    return pairs;
                }
            }

            if (token is JObject obj)
            {
                foreach (JProperty property in obj.Properties())
                    pairs.Add(new KeyValuePair<string, string>(property.Name, property.Value.Type == JTokenType.Null ? null : property.Value.ToString()));
            }
            else if (token is JArray array)
            {
                // [{"key":"值"}, ...], [["key","值"], ...] or ["key=值", ...]
                foreach (JToken item in array)
                {
                    if (item is JObject itemObj)
                    {
                        foreach (JProperty property in itemObj.Properties())
                            pairs.Add(new KeyValuePair<string, string>(property.Name, property.Value.ToString()));
                    }
                    else if (item is JArray itemArr && itemArr.Count >= 2)
                    {
                        pairs.Add(new KeyValuePair<string, string>(itemArr[0].ToString(), itemArr[1].ToString()));
                    }
                    else if (item is JValue itemValue && itemValue.Type == JTokenType.String)
                    {
                        pairs.AddRange(ToPairs(itemValue.ToString()));
                    }
                }
            }
            return pairs;
        }
    }
}
