// Stand-in for the Aspose.Cells package, not the real package: cell styles. A Style starts from an NPOI
// cell style (a cell's own, or the workbook default) and records only what the caller changes; SetStyle
// turns base + changes into an NPOI style, cached so that equal styles share one NPOI style.
using System;
using System.Collections.Generic;
using System.Linq;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using Color = System.Drawing.Color;

namespace Aspose.Cells
{
    /// <summary>
    /// Only four line styles exist here, where Aspose.Cells also has dashed, dotted, double and
    /// other borders; a border that NPOI reads as any of those comes back as Thin from
    /// Border.LineStyle.
    /// </summary>
    public enum BorderType { TopBorder, BottomBorder, LeftBorder, RightBorder }
    public enum CellBorderType { None, Thin, Medium, Thick }
    /// <summary>
    /// Only General and Center exist here, where Aspose.Cells also has Left, Right, Top, Bottom and
    /// more; any other NPOI alignment reads back as General, and a vertical General is written to
    /// NPOI as Bottom.
    /// </summary>
    public enum TextAlignmentType { General, Center }
    /// <summary>
    /// Only no fill and a solid fill exist here, unlike the many Aspose.Cells patterns; any other
    /// NPOI fill pattern reads back as None.
    /// </summary>
    public enum BackgroundType { None, Solid }

    public class StyleFlag
    {
        /// <summary>
        /// The only flag in this stub; Aspose.Cells has one flag per style property.
        /// </summary>
        public bool All { get; set; }
    }

    public class StyleCollection
    {
        private readonly Workbook owner;
        private readonly List<Style> styles = new List<Style>();
        internal StyleCollection(Workbook owner) { this.owner = owner; }

        /// <summary>Adds a style based on the workbook's default style; returns its index.</summary>
        public int Add() { styles.Add(new Style(owner, owner.Book.GetCellStyleAt(0))); return styles.Count - 1; }
        public Style this[int index] => styles[index];
    }

    public class Style
    {
        internal readonly Workbook Owner;
        internal readonly ICellStyle Base;
        internal readonly SortedDictionary<string, object> Changes = new SortedDictionary<string, object>(StringComparer.Ordinal);

        internal Style(Workbook owner, ICellStyle baseStyle)
        {
            Owner = owner;
            Base = baseStyle;
            Font = new StyleFont(this);
            Borders = new BorderCollection(this);
        }

        internal T Get<T>(string key, Func<T> read) => Changes.TryGetValue(key, out object v) ? (T)v : read();
        internal void Set(string key, object value) => Changes[key] = value;

        public StyleFont Font { get; }
        public BorderCollection Borders { get; }

        public TextAlignmentType HorizontalAlignment
        {
            get => Get("HAlign", () => Base.Alignment == NPOI.SS.UserModel.HorizontalAlignment.Center ? TextAlignmentType.Center : TextAlignmentType.General);
            set => Set("HAlign", value);
        }

        public TextAlignmentType VerticalAlignment
        {
            get => Get("VAlign", () => Base.VerticalAlignment == NPOI.SS.UserModel.VerticalAlignment.Center ? TextAlignmentType.Center : TextAlignmentType.General);
            set => Set("VAlign", value);
        }

        public BackgroundType Pattern
        {
            get => Get("Pattern", () => Base.FillPattern == FillPattern.SolidForeground ? BackgroundType.Solid : BackgroundType.None);
            set => Set("Pattern", value);
        }

        public Color ForegroundColor
        {
            get => Get("Fill", () => StyleMapper.ReadColor(Owner, Base is XSSFCellStyle x ? x.FillForegroundXSSFColor : null, Base.FillForegroundColor));
            set => Set("Fill", value);
        }

        /// <summary>Built-in number format index (as in Excel: 0 General, 1 "0", 2 "0.00", 14 date ...).</summary>
        public int Number { get => Get("Number", () => (int)Base.DataFormat); set => Set("Number", value); }

        /// <summary>Custom number format text, e.g. "#,##0.00".</summary>
        public string Custom { get => Get("Custom", () => Base.GetDataFormatString()); set => Set("Custom", value); }
    }

    /// <summary>The font part of a Style (the callers reach it only as Style.Font).</summary>
    public class StyleFont
    {
        private readonly Style style;
        internal StyleFont(Style style) { this.style = style; }
        private IFont Base => style.Base.GetFont(style.Owner.Book);

        /// <summary>
        /// Unlike Aspose.Cells, the font name can only be read here, not set, so a font made from
        /// the changes keeps the base font's name.
        /// </summary>
        internal string Name => style.Get("Font.Name", () => Base.FontName);
        public double Size { get => style.Get("Font.Size", () => Base.FontHeightInPoints); set => style.Set("Font.Size", value); }
        public bool IsBold { get => style.Get("Font.Bold", () => Base.IsBold); set => style.Set("Font.Bold", value); }
        public Color Color
        {
            get => style.Get("Font.Color", () => StyleMapper.ReadColor(style.Owner, (Base as XSSFFont)?.GetXSSFColor(), Base.Color));
            set => style.Set("Font.Color", value);
        }
    }

    public class BorderCollection
    {
        private readonly Style style;
        internal BorderCollection(Style style) { this.style = style; }
        public Border this[BorderType type] => new Border(style, type);
    }

    public class Border
    {
        private readonly Style style;
        private readonly BorderType type;
        internal Border(Style style, BorderType type) { this.style = style; this.type = type; }

        public CellBorderType LineStyle
        {
            get => style.Get("Border." + type, () => Enum.TryParse(StyleMapper.BorderOf(style.Base, type).ToString(), out CellBorderType t) ? t : CellBorderType.Thin);
            set => style.Set("Border." + type, value);
        }

        public Color Color
        {
            // Unless it has been set, this gives black whatever colour the base style's border
            // has; Aspose.Cells returns the cell's actual border colour.
            get => style.Get("BorderColor." + type, () => Color.Black);
            set => style.Set("BorderColor." + type, value);
        }
    }

    internal static class StyleMapper
    {
        internal static BorderStyle BorderOf(ICellStyle s, BorderType t) =>
            t == BorderType.TopBorder ? s.BorderTop : t == BorderType.BottomBorder ? s.BorderBottom : t == BorderType.LeftBorder ? s.BorderLeft : s.BorderRight;

        internal static Color ReadColor(Workbook wb, XSSFColor xssf, short indexed)
        {
            byte[] rgb = xssf?.RGB;
            if (rgb == null && wb.Book is HSSFWorkbook h) { var c = h.GetCustomPalette().GetColor(indexed); if (c != null) { var t = c.GetTriplet(); rgb = new[] { (byte)t[0], (byte)t[1], (byte)t[2] }; } }
            return rgb == null || rgb.Length < 3 ? Color.Empty : Color.FromArgb(rgb[rgb.Length - 3], rgb[rgb.Length - 2], rgb[rgb.Length - 1]);
        }

        private static short Indexed(Workbook wb, Color c) =>
            wb.Book is HSSFWorkbook h ? (h.GetCustomPalette().FindSimilarColor(c.R, c.G, c.B)?.Indexed ?? IndexedColors.Black.Index) : IndexedColors.Black.Index;

        internal static XSSFColor Xssf(Color c) => new XSSFColor(new[] { c.R, c.G, c.B });

        /// <summary>The NPOI style for base + changes, made once per workbook and reused.</summary>
        internal static ICellStyle ToNpoi(Workbook wb, Style style)
        {
            if (style.Changes.Count == 0 && style.Owner == wb) return style.Base;
            string key = (style.Owner == wb ? style.Base.Index.ToString() : "ext" + style.Owner.GetHashCode() + ":" + style.Base.Index)
                + "|" + string.Join("|", style.Changes.Select(kv => kv.Key + "=" + kv.Value));
            if (wb.StyleCache.TryGetValue(key, out ICellStyle cached)) return cached;

            ICellStyle s = wb.Book.CreateCellStyle();
            s.CloneStyleFrom(style.Base);
            foreach (var kv in style.Changes)
            {
                string k = kv.Key; object v = kv.Value;
                if (k == "HAlign") s.Alignment = (TextAlignmentType)v == TextAlignmentType.Center ? HorizontalAlignment.Center : HorizontalAlignment.General;
                else if (k == "VAlign") s.VerticalAlignment = (TextAlignmentType)v == TextAlignmentType.Center ? VerticalAlignment.Center : VerticalAlignment.Bottom;
                else if (k == "Pattern") s.FillPattern = (BackgroundType)v == BackgroundType.Solid ? FillPattern.SolidForeground : FillPattern.NoFill;
                else if (k == "Fill")
                {
                    if (s is XSSFCellStyle xs) xs.SetFillForegroundColor(Xssf((Color)v)); else s.FillForegroundColor = Indexed(wb, (Color)v);
                }
                else if (k == "Number") s.DataFormat = (short)(int)v;
                else if (k == "Custom") s.DataFormat = wb.Book.CreateDataFormat().GetFormat((string)v);
                else if (k.StartsWith("Border."))
                {
                    BorderType t = (BorderType)Enum.Parse(typeof(BorderType), k.Substring(7));
                    BorderStyle b = (BorderStyle)Enum.Parse(typeof(BorderStyle), v.ToString());
                    if (t == BorderType.TopBorder) s.BorderTop = b; else if (t == BorderType.BottomBorder) s.BorderBottom = b;
                    else if (t == BorderType.LeftBorder) s.BorderLeft = b; else s.BorderRight = b;
                }
                else if (k.StartsWith("BorderColor."))
                {
                    BorderType t = (BorderType)Enum.Parse(typeof(BorderType), k.Substring(12));
                    Color c = (Color)v;
                    if (s is XSSFCellStyle xs)
                    {
                        if (t == BorderType.TopBorder) xs.SetTopBorderColor(Xssf(c)); else if (t == BorderType.BottomBorder) xs.SetBottomBorderColor(Xssf(c));
                        else if (t == BorderType.LeftBorder) xs.SetLeftBorderColor(Xssf(c)); else xs.SetRightBorderColor(Xssf(c));
                    }
                    else
                    {
                        short i = Indexed(wb, c);
                        if (t == BorderType.TopBorder) s.TopBorderColor = i; else if (t == BorderType.BottomBorder) s.BottomBorderColor = i;
                        else if (t == BorderType.LeftBorder) s.LeftBorderColor = i; else s.RightBorderColor = i;
                    }
                }
            }
            if (style.Changes.Keys.Any(k => k.StartsWith("Font."))) s.SetFont(MakeFont(wb, style));
            return wb.StyleCache[key] = s;
        }

        private static IFont MakeFont(Workbook wb, Style style)
        {
            IFont f = wb.Book.CreateFont();
            f.FontName = style.Font.Name;
            f.FontHeightInPoints = style.Font.Size;
            f.IsBold = style.Font.IsBold;
            Color c = style.Font.Color;
            if (!c.IsEmpty) { if (f is XSSFFont xf) xf.SetColor(Xssf(c)); else f.Color = Indexed(wb, c); }
            return f;
        }

        /// <summary>Gives a cell that now holds a date a copy of its style with a date-time format.</summary>
        internal static void ApplyDateFormat(Workbook wb, ICell cell)
        {
            string key = "date|" + cell.CellStyle.Index;
            if (!wb.StyleCache.TryGetValue(key, out ICellStyle s))
            {
                s = wb.Book.CreateCellStyle();
                s.CloneStyleFrom(cell.CellStyle);
                s.DataFormat = wb.Book.CreateDataFormat().GetFormat("yyyy-mm-dd hh:mm:ss");
                wb.StyleCache[key] = s;
            }
            cell.CellStyle = s;
        }
    }
}
