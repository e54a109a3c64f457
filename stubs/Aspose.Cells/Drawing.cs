// Stand-in for the Aspose.Cells package, not the real package: pictures (Aspose.Cells.Drawing) and
// hyperlinks of a sheet over NPOI drawings. A picture keeps its top-left cell, an offset from that cell
// and its size in pixels; every change re-places the NPOI anchor from the sheet's column widths and row
// heights. Pictures already in an opened file are listed in the order the file holds them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using SD = System.Drawing;

namespace Aspose.Cells.Drawing
{
    public enum PlacementType { MoveAndSize, Move, FreeFloating }

    public class PictureCollection : IEnumerable<Picture>
    {
        private readonly Worksheet ws;
        private readonly List<Picture> items = new List<Picture>();

        internal PictureCollection(Worksheet ws)
        {
            this.ws = ws;
            IEnumerable<IPicture> found = ws.Sheet.DrawingPatriarch is XSSFDrawing xd ? xd.GetShapes().OfType<XSSFPicture>()
                : ws.Sheet.DrawingPatriarch is HSSFPatriarch hp ? hp.Children.OfType<HSSFPicture>() : Enumerable.Empty<IPicture>();
            foreach (IPicture p in found) items.Add(new Picture(ws, p));
        }

        public int Count => items.Count;
        public Picture this[int index] => items[index];

        /// <summary>Adds an image (PNG, JPEG; other formats are stored as PNG) at its own size with its top-left corner in the cell.</summary>
        public int Add(int upperLeftRow, int upperLeftColumn, Stream stream)
        {
            if (stream.CanSeek) stream.Position = 0;
            var ms = new MemoryStream();
            stream.CopyTo(ms);
            items.Add(new Picture(ws, upperLeftRow, upperLeftColumn, ms.ToArray()));
            return items.Count - 1;
        }

        public int Add(int upperLeftRow, int upperLeftColumn, string fileName) => Add(upperLeftRow, upperLeftColumn, new MemoryStream(File.ReadAllBytes(fileName)));

        public IEnumerator<Picture> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class Picture
    {
        private const double EmuPerPixel = 9525, PixelsPerCm = 96 / 2.54;
        private readonly Worksheet ws;
        private IPicture pic;
        private int row, col;                       // the cell the picture belongs to
        private double offX, offY, width, height;   // pixels
        private bool hidden;

        internal Picture(Worksheet ws, int row, int col, byte[] data)
        {
            this.ws = ws; this.row = row; this.col = col;
            pic = Create(data, out width, out height);
            Place();
        }

        internal Picture(Worksheet ws, IPicture existing)
        {
            this.ws = ws; pic = existing;
            IClientAnchor a = pic.ClientAnchor;
            row = a.Row1; col = a.Col1;
            offX = DxToPx(a.Dx1, a.Col1); offY = DyToPx(a.Dy1, a.Row1);
            width = Span(a.Col1, a.Col2, ColPx) - offX + DxToPx(a.Dx2, a.Col2);
            height = Span(a.Row1, a.Row2, RowPx) - offY + DyToPx(a.Dy2, a.Row2);
            hidden = pic is XSSFPicture xp && xp.GetCTPicture().nvPicPr.cNvPr.hidden;
        }

        private bool Xlsx => ws.Workbook.IsXlsx;
        private double ColPx(int c) => ws.Sheet.GetColumnWidthInPixels(c);
        private double RowPx(int r) => (ws.Sheet.GetRow(r)?.HeightInPoints ?? ws.Sheet.DefaultRowHeightInPoints) * 96 / 72;
        private static double Span(int from, int to, Func<int, double> size) { double s = 0; for (int i = from; i < to; i++) s += size(i); return s; }
        private double DxToPx(int dx, int c) => Xlsx ? dx / EmuPerPixel : dx / 1024.0 * ColPx(c);
        private double DyToPx(int dy, int r) => Xlsx ? dy / EmuPerPixel : dy / 256.0 * RowPx(r);

        private IPicture Create(byte[] data, out double w, out double h)
        {
            PictureType type;
            using (var img = SD.Image.FromStream(new MemoryStream(data)))
            {
                w = img.Width; h = img.Height;
                bool png = data.Length > 4 && data[0] == 0x89 && data[1] == 0x50, jpeg = data.Length > 2 && data[0] == 0xFF && data[1] == 0xD8;
                type = jpeg ? PictureType.JPEG : PictureType.PNG;
                if (!png && !jpeg) { var ms = new MemoryStream(); img.Save(ms, SD.Imaging.ImageFormat.Png); data = ms.ToArray(); }
            }
            int index = ws.Workbook.Book.AddPicture(data, type);
            IDrawing drawing = ws.Sheet.DrawingPatriarch ?? ws.Sheet.CreateDrawingPatriarch();
            return drawing.CreatePicture(ws.Workbook.Book.GetCreationHelper().CreateClientAnchor(), index);
        }

        // Walks from a cell by a pixel offset (negative goes back) to the cell and the offset within it.
        private static void Walk(int start, double px, Func<int, double> size, out int index, out double rest)
        {
            index = start; rest = px;
            while (rest < 0 && index > 0) rest += size(--index);
            if (rest < 0) rest = 0;
            while (size(index) > 0 && rest >= size(index)) rest -= size(index++);
        }

        private void Place()
        {
            IClientAnchor a = pic.ClientAnchor;
            Walk(col, offX, ColPx, out int c1, out double x1);
            Walk(c1, x1 + width, ColPx, out int c2, out double x2);
            Walk(row, offY, RowPx, out int r1, out double y1);
            Walk(r1, y1 + height, RowPx, out int r2, out double y2);
            a.Col1 = c1; a.Col2 = c2; a.Row1 = r1; a.Row2 = r2;
            a.Dx1 = Dx(x1, c1); a.Dx2 = Dx(x2, c2); a.Dy1 = Dy(y1, r1); a.Dy2 = Dy(y2, r2);
        }

        private int Dx(double px, int c) => Xlsx ? (int)(px * EmuPerPixel) : (int)Math.Min(1023, px / ColPx(c) * 1024);
        private int Dy(double px, int r) => Xlsx ? (int)(px * EmuPerPixel) : (int)Math.Min(255, px / RowPx(r) * 256);

        /// <summary>
        /// These are internal and read-only here, while Aspose's UpperLeftRow and UpperLeftColumn
        /// are public, and setting them moves the shape.
        /// </summary>
        internal int UpperLeftRow => pic.ClientAnchor.Row1;
        internal int UpperLeftColumn => pic.ClientAnchor.Col1;
        public int LowerRightRow => pic.ClientAnchor.Row2;
        public int LowerRightColumn => pic.ClientAnchor.Col2;

        /// <summary>Offset of the picture's left edge from its cell, in centimetres (negative moves it left).</summary>
        public double LeftCM { get => offX / PixelsPerCm; set { offX = value * PixelsPerCm; Place(); } }
        public double TopCM { get => offY / PixelsPerCm; set { offY = value * PixelsPerCm; Place(); } }
        public int Width { get => (int)Math.Round(width); set { width = value; Place(); } }
        public int Height { get => (int)Math.Round(height); set { height = value; Place(); } }

        public PlacementType Placement
        {
            get => pic.ClientAnchor.AnchorType == AnchorType.MoveAndResize ? PlacementType.MoveAndSize
                : pic.ClientAnchor.AnchorType == AnchorType.MoveDontResize ? PlacementType.Move : PlacementType.FreeFloating;
            set => pic.ClientAnchor.AnchorType = value == PlacementType.MoveAndSize ? AnchorType.MoveAndResize
                : value == PlacementType.Move ? AnchorType.MoveDontResize : AnchorType.DontMoveAndResize;
        }

        public SD.Color BorderLineColor
        {
            get => SD.Color.FromArgb(LineColor);
            set { if (pic is XSSFShape x) x.SetLineStyleColor(value.R, value.G, value.B); else if (pic is HSSFShape h) h.SetLineStyleColor(value.R, value.G, value.B); }
        }
        private int LineColor => pic is XSSFShape x ? x.LineStyleColor : pic is HSSFShape h ? h.LineStyleColor : 0;

        /// <summary>Border width in points.</summary>
        public double BorderWeight
        {
            get => pic is XSSFShape x ? x.LineWidth : pic is HSSFShape h ? h.LineWidth / 12700.0 : 0;
            set { if (pic is XSSFShape x) x.LineWidth = value; else if (pic is HSSFShape h) h.LineWidth = (int)(value * 12700); }
        }

        /// <summary>Hides or shows the picture (.xlsx: the drawing's hidden flag; .xls: the shape is taken out and put back).</summary>
        public bool IsHidden
        {
            get => hidden;
            set
            {
                if (value == hidden) return;
                hidden = value;
                if (pic is XSSFPicture xp) xp.GetCTPicture().nvPicPr.cNvPr.hidden = value;
                else if (pic is HSSFPicture hp)
                {
                    if (value) ((HSSFPatriarch)ws.Sheet.DrawingPatriarch).RemoveShape(hp);
                    else { pic = ws.Sheet.DrawingPatriarch.CreatePicture(ws.Workbook.Book.GetCreationHelper().CreateClientAnchor(), hp.PictureIndex); Place(); }
                }
            }
        }

        /// <summary>The image bytes; setting them puts a new image in the same place and size, the old one is dropped.</summary>
        public byte[] Data
        {
            get => pic.PictureData.Data;
            set
            {
                AnchorType type = pic.ClientAnchor.AnchorType;
                // In .xlsx the replaced picture is only hidden and stays in the drawing, so a
                // PictureCollection built from a saved file lists it too; Aspose changes the data
                // of the one shape.
                if (pic is XSSFPicture xp) xp.GetCTPicture().nvPicPr.cNvPr.hidden = true;
                else if (pic is HSSFPicture hp && !hidden) ((HSSFPatriarch)ws.Sheet.DrawingPatriarch).RemoveShape(hp);
                pic = Create(value, out _, out _);
                pic.ClientAnchor.AnchorType = type;
                if (pic is XSSFPicture np) np.GetCTPicture().nvPicPr.cNvPr.hidden = hidden;
                Place();
            }
        }

        public SD.Imaging.ImageFormat ImageFormat
        {
            get
            {
                switch (pic.PictureData.PictureType)
                {
                    case PictureType.JPEG: return SD.Imaging.ImageFormat.Jpeg;
                    case PictureType.BMP: case PictureType.DIB: return SD.Imaging.ImageFormat.Bmp;
                    case PictureType.GIF: return SD.Imaging.ImageFormat.Gif;
                    // EMF, WMF and any other type fall through to Png here even though their bytes
                    // are not PNG; Aspose reports the image's own format.
                    default: return SD.Imaging.ImageFormat.Png;
                }
            }
        }

        /// <summary>Writes the image at the picture's current size in the options' format (PNG when none is given).</summary>
        public void ToImage(Stream stream, Rendering.ImageOrPrintOptions options)
        {
            using (var src = SD.Image.FromStream(new MemoryStream(Data)))
            using (var bmp = new SD.Bitmap(Math.Max(1, Width), Math.Max(1, Height)))
            {
                using (var g = SD.Graphics.FromImage(bmp)) { g.Clear(SD.Color.White); g.DrawImage(src, 0, 0, bmp.Width, bmp.Height); }
                bmp.Save(stream, options?.ImageFormat ?? SD.Imaging.ImageFormat.Png);
            }
        }
    }
}

namespace Aspose.Cells
{
    public class HyperlinkCollection
    {
        private readonly Worksheet ws;
        private readonly List<Hyperlink> items = new List<Hyperlink>();
        /// <summary>
        /// The list starts empty, so hyperlinks already in an opened file are not in it, unlike
        /// Aspose, whose collection lists them; this stub also offers no Count.
        /// </summary>
        internal HyperlinkCollection(Worksheet ws) { this.ws = ws; }

        public Hyperlink this[int index] => items[index];

        /// <summary>Links the block's top-left cell to the address; returns the link's index.</summary>
        public int Add(int firstRow, int firstColumn, int totalRows, int totalColumns, string address)
        {
            IHyperlink link = ws.Workbook.Book.GetCreationHelper().CreateHyperlink(HyperlinkType.Url);
            link.Address = address;
            link.FirstRow = firstRow; link.LastRow = firstRow + Math.Max(1, totalRows) - 1;
            link.FirstColumn = firstColumn; link.LastColumn = firstColumn + Math.Max(1, totalColumns) - 1;
            ws.Cells[firstRow, firstColumn].Npoi.Hyperlink = link;
            items.Add(new Hyperlink(ws.Cells[firstRow, firstColumn], link));
            return items.Count - 1;
        }
    }

    public class Hyperlink
    {
        private readonly Cell cell;
        private readonly IHyperlink link;
        internal Hyperlink(Cell cell, IHyperlink link) { this.cell = cell; this.link = link; }

        public string Address { get => link.Address; set => link.Address = value; }

        /// <summary>The text shown for the link: it is the linked cell's value.</summary>
        public string TextToDisplay
        {
            get => cell.Value?.ToString();
            set { cell.PutValue(value); link.Label = value; }
        }

        /// <summary>Tooltip (kept in .xlsx files only).</summary>
        public string ScreenTip
        {
            get => (link as XSSFHyperlink)?.Tooltip;
            set { if (link is XSSFHyperlink x) x.Tooltip = value; }
        }
    }
}
