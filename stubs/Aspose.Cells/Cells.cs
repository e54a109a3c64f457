// Stand-in for the Aspose.Cells package, not the real package: the cell grid of a sheet (Cells, Cell,
// Range, ExportTableOptions) over an NPOI ISheet. Rows and columns are zero-based as in the caller.
using System;
using System.Data;
using System.Globalization;
using System.Linq;
using NPOI.SS.UserModel;
using NPOI.SS.Util;

namespace Aspose.Cells
{
    public class Cells
    {
        internal readonly Worksheet Owner;
        internal Cells(Worksheet owner) { Owner = owner; }
        internal ISheet Sheet => Owner.Sheet;

        public Cell this[int row, int column] => new Cell(this, row, column);

        /// <summary>Index of the last row that holds a value (-1 when the sheet is empty).</summary>
        public int MaxDataRow
        {
            get
            {
                for (int r = Sheet.LastRowNum; r >= 0; r--)
                {
                    IRow row = Sheet.GetRow(r);
                    if (row != null && row.Cells.Any(HasData)) return r;
                }
                return -1;
            }
        }

        /// <summary>Index of the last column of any row that has cells (-1 when the sheet is empty).</summary>
        public int MaxColumn
        {
            get
            {
                int max = -1;
                for (int r = Sheet.FirstRowNum; r <= Sheet.LastRowNum; r++) max = Math.Max(max, (Sheet.GetRow(r)?.LastCellNum ?? 0) - 1);
                return max;
            }
        }

        private static bool HasData(ICell c) => c.CellType != CellType.Blank && !(c.CellType == CellType.String && string.IsNullOrEmpty(c.StringCellValue));

        internal ICell Get(int row, int column, bool create)
        {
            IRow r = Sheet.GetRow(row) ?? (create ? Sheet.CreateRow(row) : null);
            return r == null ? null : r.GetCell(column) ?? (create ? r.CreateCell(column) : null);
        }

        /// <summary>Merges the block; merged areas that overlap it are dropped first, so the last merge wins.</summary>
        public void Merge(int firstRow, int firstColumn, int totalRows, int totalColumns)
        {
            if (totalRows < 1 || totalColumns < 1 || totalRows * totalColumns == 1) return;
            var area = new CellRangeAddress(firstRow, firstRow + totalRows - 1, firstColumn, firstColumn + totalColumns - 1);
            for (int i = Sheet.NumMergedRegions - 1; i >= 0; i--)
                if (Sheet.GetMergedRegion(i).Intersects(area)) Sheet.RemoveMergedRegion(i);
            Sheet.AddMergedRegion(area);
        }

        public void SetRowHeightPixel(int row, int pixels)
        {
            (Sheet.GetRow(row) ?? Sheet.CreateRow(row)).HeightInPoints = pixels * 72f / 96f;
        }

        /// <summary>Inserts empty rows at <paramref name="rowIndex"/>, moving the rows below down; a count below 1 does nothing.</summary>
        public void InsertRows(int rowIndex, int totalRows)
        {
            if (totalRows < 1 || rowIndex > Sheet.LastRowNum) return;
            Sheet.ShiftRows(rowIndex, Sheet.LastRowNum, totalRows, true, false);
        }

        /// <summary>Removes the rows and moves the rows below up.</summary>
        public void DeleteRows(int rowIndex, int totalRows)
        {
            if (totalRows < 1) return;
            int last = rowIndex + totalRows - 1;
            for (int i = Sheet.NumMergedRegions - 1; i >= 0; i--)
            {
                var m = Sheet.GetMergedRegion(i);
                if (m.FirstRow <= last && m.LastRow >= rowIndex) Sheet.RemoveMergedRegion(i);
            }
            for (int r = rowIndex; r <= last; r++) { IRow row = Sheet.GetRow(r); if (row != null) Sheet.RemoveRow(row); }
            if (last < Sheet.LastRowNum) Sheet.ShiftRows(last + 1, Sheet.LastRowNum, -totalRows, true, false);
        }

        /// <summary>Writes the table from the named cell (e.g. "A2") on, over what is there, keeping the cells' styles.</summary>
        public void ImportDataTable(DataTable table, bool isFieldNameShown, string startCell)
        {
            var start = new CellReference(startCell);
            ImportDataTable(table, isFieldNameShown, start.Row, start.Col);
        }

        private void ImportDataTable(DataTable table, bool isFieldNameShown, int firstRow, int firstColumn)
        {
            int row = firstRow;
            if (isFieldNameShown)
            {
                for (int c = 0; c < table.Columns.Count; c++) this[row, firstColumn + c].PutValue(table.Columns[c].ColumnName);
                row++;
            }
            foreach (DataRow dr in table.Rows)
            {
                for (int c = 0; c < table.Columns.Count; c++) this[row, firstColumn + c].PutValue(dr.IsNull(c) ? null : dr[c]);
                row++;
            }
        }

        /// <summary>
        /// Reads a block into a DataTable. With ExportColumnName the block's first row names the columns
        /// (blank names become "ColumnN", repeats get a number). With ExportAsString every value is the
        /// cell's displayed text and empty cells are "", otherwise values keep their type and empty cells are DBNull.
        /// </summary>
        public DataTable ExportDataTable(int firstRow, int firstColumn, int totalRows, int totalColumns, ExportTableOptions options)
        {
            var table = new DataTable();
            var fmt = new DataFormatter();
            int row = firstRow;
            for (int c = 0; c < totalColumns; c++)
            {
                string name = options.ExportColumnName ? Text(Get(firstRow, firstColumn + c, false), fmt).Trim() : "";
                if (name.Length == 0) name = "Column" + (c + 1);
                string unique = name;
                for (int n = 1; table.Columns.Contains(unique); n++) unique = name + n;
                table.Columns.Add(unique, options.ExportAsString ? typeof(string) : typeof(object));
            }
            if (options.ExportColumnName) row++;
            for (; row < firstRow + totalRows; row++)
            {
                DataRow dr = table.NewRow();
                for (int c = 0; c < totalColumns; c++)
                {
                    ICell cell = Get(row, firstColumn + c, false);
                    dr[c] = options.ExportAsString ? Text(cell, fmt) : (this[row, firstColumn + c].Value ?? DBNull.Value);
                }
                table.Rows.Add(dr);
            }
            return table;
        }

        /// <summary>The text a cell shows; "General" numbers are written in full, without an exponent.</summary>
        internal static string Text(ICell cell, DataFormatter fmt)
        {
            if (cell == null) return "";
            if (cell.CellType == CellType.Formula)
            {
                try   // NPOI keeps no result for formulas it wrote: work it out
                {
                    CellValue v = cell.Sheet.Workbook.GetCreationHelper().CreateFormulaEvaluator().Evaluate(cell);
                    if (v.CellType == CellType.String) return v.StringValue;
                    if (v.CellType == CellType.Boolean) return v.BooleanValue ? "TRUE" : "FALSE";
                    if (v.CellType == CellType.Numeric) return Number(v.NumberValue, cell, fmt);
                }
                catch (Exception) { }
            }
            CellType t = cell.CellType == CellType.Formula ? cell.CachedFormulaResultType : cell.CellType;
            switch (t)
            {
                case CellType.String: return cell.StringCellValue;
                case CellType.Boolean: return cell.BooleanCellValue ? "TRUE" : "FALSE";
                case CellType.Numeric: return Number(cell.NumericCellValue, cell, fmt);
                default: return "";
            }
        }

        private static string Number(double value, ICell cell, DataFormatter fmt)
        {
            string f = cell.CellStyle.GetDataFormatString();
            if (string.IsNullOrEmpty(f) || f == "General") return value.ToString("0.###############", CultureInfo.InvariantCulture);
            return fmt.FormatRawCellContents(value, cell.CellStyle.DataFormat, f);
        }

        public Range CreateRange(int firstRow, int firstColumn, int totalRows, int totalColumns) => new Range(this, firstRow, firstColumn, totalRows, totalColumns);
    }

    public class Cell
    {
        private readonly Cells cells;
        internal Cell(Cells cells, int row, int column) { this.cells = cells; Row = row; Column = column; }

        internal int Row { get; }
        internal int Column { get; }
        internal ICell Existing => cells.Get(Row, Column, false);
        internal ICell Npoi => cells.Get(Row, Column, true);

        /// <summary>The cell's value: null, string, double, bool or DateTime (for date-formatted numbers); a formula gives its cached result.</summary>
        public object Value
        {
            get
            {
                ICell c = Existing;
                if (c == null) return null;
                CellType t = c.CellType == CellType.Formula ? c.CachedFormulaResultType : c.CellType;
                switch (t)
                {
                    case CellType.String: return c.StringCellValue;
                    case CellType.Boolean: return c.BooleanCellValue;
                    case CellType.Numeric: return DateUtil.IsCellDateFormatted(c) ? (object)c.DateCellValue : c.NumericCellValue;
                    default: return null;
                }
            }
        }

        /// <summary>Numbers (and decimal) are stored as numbers, DateTime as a date, null empties the cell, anything else as its text.</summary>
        public void PutValue(object value)
        {
            ICell c = Npoi;
            switch (value)
            {
                case null: c.SetBlank(); break;
                case string s: c.SetCellValue(s); break;
                case bool b: c.SetCellValue(b); break;
                case DateTime d:
                    c.SetCellValue(d);
                    if (!DateUtil.IsCellDateFormatted(c)) StyleMapper.ApplyDateFormat(cells.Owner.Workbook, c);
                    break;
                case byte _: case sbyte _: case short _: case ushort _: case int _: case uint _: case long _: case ulong _:
                case float _: case double _: case decimal _:
                    c.SetCellValue(Convert.ToDouble(value)); break;
                default: c.SetCellValue(value.ToString()); break;
            }
        }

        public string Formula
        {
            get { ICell c = Existing; return c != null && c.CellType == CellType.Formula ? "=" + c.CellFormula : null; }
            set { if (string.IsNullOrEmpty(value)) Npoi.SetBlank(); else Npoi.SetCellFormula(value.TrimStart('=')); }
        }

        public Style GetStyle() => new Style(cells.Owner.Workbook, Existing?.CellStyle ?? cells.Owner.Workbook.Book.GetCellStyleAt(0));
        public void SetStyle(Style style) => Npoi.CellStyle = StyleMapper.ToNpoi(cells.Owner.Workbook, style);
    }

    public class Range
    {
        private readonly Cells cells;
        private readonly int firstRow, firstColumn, rowCount, columnCount;
        internal Range(Cells cells, int firstRow, int firstColumn, int rowCount, int columnCount)
        { this.cells = cells; this.firstRow = firstRow; this.firstColumn = firstColumn; this.rowCount = rowCount; this.columnCount = columnCount; }

        /// <summary>Gives every cell of the range the style (the stand-in always applies the whole style).</summary>
        public void ApplyStyle(Style style, StyleFlag flag)
        {
            ICellStyle s = StyleMapper.ToNpoi(cells.Owner.Workbook, style);
            for (int r = firstRow; r < firstRow + rowCount; r++)
                for (int c = firstColumn; c < firstColumn + columnCount; c++) cells.Get(r, c, true).CellStyle = s;
        }
    }

    public class ExportTableOptions
    {
        public bool ExportColumnName { get; set; }
        public bool ExportAsString { get; set; }
    }
}
