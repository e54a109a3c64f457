// Stand-in for the ThoughtWorks.QRCode package, not the real package: only what the back end calls.
// ZXing.Net builds the QR symbol; it is drawn black on white, QRCodeScale pixels per module, with no
// quiet zone (the callers add their own margin).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using ZXing;
using ZXing.QrCode;
using ZXing.QrCode.Internal;

namespace ThoughtWorks.QRCode.Codec
{
    public class QRCodeEncoder
    {
        public enum ENCODE_MODE { BYTE }
        public enum ERROR_CORRECTION { L, M, Q, H }

        public ENCODE_MODE QRCodeEncodeMode { get; set; } = ENCODE_MODE.BYTE;
        public ERROR_CORRECTION QRCodeErrorCorrect { get; set; } = ERROR_CORRECTION.M;
        public int QRCodeScale { get; set; } = 4;
        /// <summary>0 lets the encoder pick the smallest version that holds the content.</summary>
        public int QRCodeVersion { get; set; } = 0;

        public Bitmap Encode(string content) => Encode(content, Encoding.UTF8);

        public Bitmap Encode(string content, Encoding encoding)
        {
            if (content == null) throw new ArgumentNullException(nameof(content));
            var hints = new Dictionary<EncodeHintType, object>
            {
                [EncodeHintType.CHARACTER_SET] = encoding.WebName,
                [EncodeHintType.ERROR_CORRECTION] = new[] { ErrorCorrectionLevel.L, ErrorCorrectionLevel.M, ErrorCorrectionLevel.Q, ErrorCorrectionLevel.H }[(int)QRCodeErrorCorrect],
                [EncodeHintType.MARGIN] = 0,
            };
            if (QRCodeVersion > 0) hints[EncodeHintType.QR_VERSION] = QRCodeVersion;
            var matrix = new QRCodeWriter().encode(content, BarcodeFormat.QR_CODE, 0, 0, hints);
            int scale = Math.Max(1, QRCodeScale);
            var bmp = new Bitmap(matrix.Width * scale, matrix.Height * scale);
            using (var g = Graphics.FromImage(bmp))
            {
                g.Clear(Color.White);
                for (int y = 0; y < matrix.Height; y++)
                    for (int x = 0; x < matrix.Width; x++)
                        if (matrix[x, y]) g.FillRectangle(Brushes.Black, x * scale, y * scale, scale, scale);
            }
            return bmp;
        }
    }
}

namespace ThoughtWorks.QRCode.Codec.Data { internal static class Placeholder { } } // only imported by the back end
namespace ThoughtWorks.QRCode.Codec.Util { internal static class Placeholder { } } // only imported by the back end
