// Stand-in for the BarcodeLib package, not the real package: only what the back end calls.
// ZXing.Net encodes the symbol; the bars are stretched to Width x Height with System.Drawing
// (libgdiplus on Mono) and, with IncludeLabel, the encoded text is written under them.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using ZXing;
using ZXing.Common;

namespace BarcodeLib
{
    public enum TYPE { CODE128 }
    public enum SaveTypes { PNG }
    public enum LabelPositions { BOTTOMCENTER }
    public enum AlignmentPositions { CENTER }

    public class Barcode
    {
        private Image encoded;

        public Color BackColor { get; set; } = Color.White;
        public Color ForeColor { get; set; } = Color.Black;
        public bool IncludeLabel { get; set; }
        public AlignmentPositions Alignment { get; set; }
        public LabelPositions LabelPosition { get; set; }
        public ImageFormat ImageFormat { get; set; } = ImageFormat.Jpeg;
        public Font LabelFont { get; set; } = new Font("Arial", 10);
        public int Width { get; set; } = 300;
        public int Height { get; set; } = 150;

        public Image Encode(TYPE type, string value)
        {
            if (string.IsNullOrEmpty(value)) throw new ArgumentException("nothing to encode", nameof(value));
            BitMatrix bars = new MultiFormatWriter().encode(value, BarcodeFormat.CODE_128, 0, 1, new EncodingOptions { PureBarcode = true, Margin = 0 }.Hints);
            var bmp = new Bitmap(Width, Height);
            using (var g = Graphics.FromImage(bmp))
            using (var fore = new SolidBrush(ForeColor))
            {
                g.Clear(BackColor);
                int labelHeight = IncludeLabel ? (int)Math.Ceiling(LabelFont.GetHeight(g)) : 0;
                int barHeight = Math.Max(1, Height - labelHeight);
                // Whole pixels per module when they fit, the symbol centred; otherwise stretched to the width.
                int module = Math.Max(1, Width / bars.Width);
                float step = bars.Width * module <= Width ? module : (float)Width / bars.Width;
                float left = (Width - bars.Width * step) / 2f;
                for (int x = 0; x < bars.Width; x++)
                    if (bars[x, 0]) g.FillRectangle(fore, left + x * step, 0, step, barHeight);
                if (IncludeLabel)
                    using (var fmt = new StringFormat { Alignment = StringAlignment.Center })
                        g.DrawString(value, LabelFont, fore, new RectangleF(0, barHeight, Width, labelHeight), fmt);
            }
            encoded?.Dispose();
            encoded = bmp;
            return bmp;
        }

        public byte[] GetImageData(SaveTypes saveType)
        {
            if (encoded == null) throw new InvalidOperationException("Encode must be called before GetImageData");
            using (var ms = new MemoryStream()) { encoded.Save(ms, ImageFormat.Png); return ms.ToArray(); }
        }
    }
}
