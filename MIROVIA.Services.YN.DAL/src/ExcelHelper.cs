/*
 * Reads a spreadsheet into a DataTable with the inherited ReadExcelFileFromRow, then reshapes it
 * for the generic import. ImportDataTableFromExcel only trims surplus columns on the right.
 * ReadExcelFileAll keeps every column, then adds columns: first fixed values read from sheet
 * cells, then copies of existing columns. Both strip empty rows through RemoveEmpty before
 * returning.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Aspose.Cells;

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
                // The table is passed by ref, so a null left there is replaced with an empty table
                // before the column and row steps use it.
                if (table == null) table = new DataTable();
                if (columnCount > 0)
                {
                    // Columns are dropped from the end. For example, 8 columns read with
                    // columnCount 5 loses the last three.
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
        /// 再按 setFixedValue（"新列,行,列&..."：每行写表中第 行、列 格（从 0 起）的值）加列，
        /// 按 copyField（"来源列,新列&..."）复制列；新列依次加在末尾。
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
                // Negative row or column indexes are clamped to 0 before reading.
                ReadExcelFileFromRow(filePath, ref table, rowIndex < 0 ? 0 : rowIndex, columIndex < 0 ? 0 : columIndex);
                if (table == null) table = new DataTable();
                table = RemoveEmpty(table);

                // The workbook is opened a second time, so fixed-value positions address cells of
                // the first worksheet directly, not rows of the table.
                Cells cells = new Workbook(filePath).Worksheets[0].Cells;
                // Groups with fewer than three parts are skipped. A non-numeric position makes
                // int.Parse throw. For example, "Batch,0,1" writes cell (0,1) into column Batch on
                // every row.
                foreach (string[] item in Items(setFixedValue).Where(a => a.Length >= 3))
                {
                    string value = Convert.ToString(cells[int.Parse(item[1]), int.Parse(item[2])].Value);
                    // An existing column with that name is overwritten, not duplicated.
                    if (!table.Columns.Contains(item[0])) table.Columns.Add(item[0], typeof(string));
                    foreach (DataRow row in table.Rows) row[item[0]] = value;
                }
                // Copies run after the fixed values, so a fixed-value column can also serve as a
                // copy source.
                foreach (string[] item in Items(copyField).Where(a => a.Length >= 2))
                {
                    if (!table.Columns.Contains(item[0]))
                        throw new Exception(string.Format("Excel中没有列：{0}", item[0]));
                    if (!table.Columns.Contains(item[1])) table.Columns.Add(item[1], typeof(string));
                    foreach (DataRow row in table.Rows) row[item[1]] = row[item[0]];
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return table;
        }

        /// <summary>
        /// "a,b,c&d,e&" 拆成 [a,b,c]、[d,e]
        /// </summary>
        private static IEnumerable<string[]> Items(string value)
        {
            // Null input yields no groups. Empty groups are dropped, but empty parts inside a
            // group stay, so "a,,b" gives three parts.
            return (value ?? "").Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(a => a.Split(',').Select(b => b.Trim()).ToArray());
        }
    }
}
