// Stand-in for the Aspose.Cells package, not the real package. Aspose.Cells.Rendering turns a sheet
// into an image, and Workbook.Save(.., Pdf) into a PDF; neither is a real renderer here. SheetRender
// draws a plain picture of the sheet with System.Drawing (cell texts, merged areas, thin lines where
// cells have borders, and the sheet's pictures, at the sizes the columns and rows give), and the PDF
// (iTextSharp.LGPLv2.Core) lists each sheet's cell texts as a table. Page setup, fonts, colours and
// number formats beyond the displayed text are not reproduced.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using NPOI.SS.UserModel;
using NPOI.SS.Util;
using SD = System.Drawing;
using Pdf = iTextSharp.text;

namespace Aspose.Cells.Rendering
{
    public class ImageOrPrintOptions
    {
        public SD.Imaging.ImageFormat ImageFormat { get; set; } = SD.Imaging.ImageFormat.Png;
        public bool IsCellAutoFit { get; set; }
        /// <summary>
        /// SheetRender in this stub never reads IsCellAutoFit or OnePagePerSheet; in Aspose.Cells
        /// they fit cells to their content and put a whole sheet on one page.
        /// </summary>
        public bool OnePagePerSheet { get; set; }
        public int HorizontalResolution { get; set; } = 96;
        public int VerticalResolution { get; set; } = 96;
    }

    public class SheetRender
    {
        private const int MaxSide = 4000;
        private readonly Worksheet sheet;
        private readonly ImageOrPrintOptions options;

        public SheetRender(Worksheet worksheet, ImageOrPrintOptions options) { sheet = worksheet; this.options = options ?? new ImageOrPrintOptions(); }

        /// <summary>The whole used area is one page, whatever the page index.</summary>
        public void ToImage(int pageIndex, string fileName)
        {
            ISheet s = sheet.Sheet;
            var pics = sheet.Pictures.Where(p => !p.IsHidden).ToList();
            int lastRow = Math.Max(sheet.Cells.MaxDataRow, pics.Count == 0 ? -1 : pics.Max(p => p.LowerRightRow));
            int lastCol = Math.Max(sheet.Cells.MaxColumn, pics.Count == 0 ? -1 : pics.Max(p => p.LowerRightColumn));
            var x = new float[lastCol + 2]; var y = new float[lastRow + 2];
            for (int c = 0; c <= lastCol; c++) x[c + 1] = x[c] + (float)s.GetColumnWidthInPixels(c);
            for (int r = 0; r <= lastRow; r++) y[r + 1] = y[r] + (s.GetRow(r)?.HeightInPoints ?? s.DefaultRowHeightInPoints) * 96f / 72f;
            // Only HorizontalResolution sets the drawing scale here, for both directions;
            // VerticalResolution only tags the saved bitmap, unlike Aspose.Cells, where each
            // resolution sizes its own direction. For example, 192 dpi gives a scale of 2, but a
            // 3000-pixel-wide sheet is then cut back to 4000/3000 so that its longer side stays
            // within 4000 pixels.
            float scale = Math.Max(options.HorizontalResolution, 1) / 96f;
            scale = Math.Min(scale, MaxSide / Math.Max(1f, Math.Max(x[lastCol + 1], y[lastRow + 1])));

            using (var bmp = new SD.Bitmap(Math.Max(1, (int)(x[lastCol + 1] * scale)), Math.Max(1, (int)(y[lastRow + 1] * scale))))
            {
                bmp.SetResolution(options.HorizontalResolution, options.VerticalResolution);
                using (var g = SD.Graphics.FromImage(bmp))
                {
                    g.Clear(SD.Color.White);
                    g.ScaleTransform(scale, scale);
                    g.TextRenderingHint = SD.Text.TextRenderingHint.AntiAlias;
                    var merged = s.MergedRegions;
                    var fmt = new NPOI.SS.UserModel.DataFormatter();
                    for (int r = 0; r <= lastRow; r++)
                    {
                        IRow row = s.GetRow(r);
                        if (row == null) continue;
                        foreach (ICell cell in row.Cells)
                        {
                            int c = cell.ColumnIndex;
                            if (c > lastCol) continue;
                            CellRangeAddress m = merged.FirstOrDefault(a => a.IsInRange(r, c));
                            if (m != null && (m.FirstRow != r || m.FirstColumn != c)) continue;
                            int r2 = Math.Min(m?.LastRow ?? r, lastRow), c2 = Math.Min(m?.LastColumn ?? c, lastCol);
                            var box = new SD.RectangleF(x[c], y[r], x[c2 + 1] - x[c], y[r2 + 1] - y[r]);
                            DrawCell(g, sheet.Workbook.Book, cell, box, Cells.Text(cell, fmt));
                        }
                    }
                    foreach (var p in pics)
                        using (var img = SD.Image.FromStream(new MemoryStream(p.Data)))
                            g.DrawImage(img, x[p.UpperLeftColumn] + (float)(p.LeftCM * 96 / 2.54), y[p.UpperLeftRow] + (float)(p.TopCM * 96 / 2.54), p.Width, p.Height);
                }
                bmp.Save(fileName, options.ImageFormat ?? SD.Imaging.ImageFormat.Png);
            }
        }

        private static void DrawCell(SD.Graphics g, IWorkbook book, ICell cell, SD.RectangleF box, string text)
        {
            ICellStyle st = cell.CellStyle;
            using (var pen = new SD.Pen(SD.Color.Black, 1))
            {
                if (st.BorderTop != BorderStyle.None) g.DrawLine(pen, box.Left, box.Top, box.Right, box.Top);
                if (st.BorderBottom != BorderStyle.None) g.DrawLine(pen, box.Left, box.Bottom, box.Right, box.Bottom);
                if (st.BorderLeft != BorderStyle.None) g.DrawLine(pen, box.Left, box.Top, box.Left, box.Bottom);
                if (st.BorderRight != BorderStyle.None) g.DrawLine(pen, box.Right, box.Top, box.Right, box.Bottom);
            }
            if (string.IsNullOrEmpty(text)) return;
            IFont f = st.GetFont(book);
            using (var font = new SD.Font(f.FontName ?? "Arial", (float)Math.Max(1, f.FontHeightInPoints), f.IsBold ? SD.FontStyle.Bold : SD.FontStyle.Regular))
            using (var sf = new SD.StringFormat
            {
                Alignment = st.Alignment == HorizontalAlignment.Center ? SD.StringAlignment.Center : st.Alignment == HorizontalAlignment.Right ? SD.StringAlignment.Far : SD.StringAlignment.Near,
                LineAlignment = st.VerticalAlignment == VerticalAlignment.Center ? SD.StringAlignment.Center : st.VerticalAlignment == VerticalAlignment.Top ? SD.StringAlignment.Near : SD.StringAlignment.Far,
                FormatFlags = st.WrapText ? 0 : SD.StringFormatFlags.NoWrap,
            })
                g.DrawString(text, font, SD.Brushes.Black, box, sf);
        }
    }
}

namespace Aspose.Cells
{
    /// <summary>The PDF stand-in: one table of cell texts per sheet, written with iTextSharp.LGPLv2.Core.</summary>
    internal static class PdfStandIn
    {
        // A font with CJK glyphs, when the machine has one of these; otherwise Helvetica (Latin text only).
        private static readonly string[] CjkFonts =
        {
            "/usr/share/fonts/truetype/wqy/wqy-microhei.ttc,0", "/usr/share/fonts/truetype/wqy/wqy-zenhei.ttc,0",
            "/usr/share/fonts/opentype/noto/NotoSansCJK-Regular.ttc,0", "/usr/share/fonts/truetype/arphic/uming.ttc,0",
            @"C:\Windows\Fonts\simsun.ttc,0", @"C:\Windows\Fonts\msyh.ttc,0",
        };

        internal static void Write(Workbook wb, Stream stream)
        {
            var doc = new Pdf.Document(Pdf.PageSize.A4.Rotate(), 20, 20, 20, 20);
            var writer = Pdf.pdf.PdfWriter.GetInstance(doc, stream);
            writer.CloseStream = false;
            doc.Open();
            string fontFile = CjkFonts.FirstOrDefault(f => File.Exists(f.Substring(0, f.LastIndexOf(','))));
            var baseFont = fontFile != null ? Pdf.pdf.BaseFont.CreateFont(fontFile, Pdf.pdf.BaseFont.IDENTITY_H, Pdf.pdf.BaseFont.EMBEDDED)
                : Pdf.pdf.BaseFont.CreateFont(Pdf.pdf.BaseFont.HELVETICA, Pdf.pdf.BaseFont.WINANSI, Pdf.pdf.BaseFont.NOT_EMBEDDED);
            var font = new Pdf.Font(baseFont, 8);
            var fmt = new DataFormatter();
            bool first = true;
            foreach (Worksheet ws in wb.Worksheets)
            {
                if (!first) doc.NewPage();
                first = false;
                doc.Add(new Pdf.Paragraph(ws.Name, new Pdf.Font(baseFont, 11)));
                int lastRow = ws.Cells.MaxDataRow, lastCol = ws.Cells.MaxColumn;
                if (lastRow < 0 || lastCol < 0) continue;
                // Every used column gets an equal share of the page width, unlike Aspose.Cells,
                // which lays out the sheet's own column widths.
                var table = new Pdf.pdf.PdfPTable(lastCol + 1) { WidthPercentage = 100 };
                for (int r = 0; r <= lastRow; r++)
                    for (int c = 0; c <= lastCol; c++)
                        table.AddCell(new Pdf.Phrase(Cells.Text(ws.Cells.Get(r, c, false), fmt), font));
                doc.Add(table);
            }
            doc.Close();
        }
    }
}
