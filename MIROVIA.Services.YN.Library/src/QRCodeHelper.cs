/*
 * Builds QR code images from text with the ThoughtWorks QRCode encoder. The first two methods
 * encode the string as UTF-8 and return either BMP bytes in a stream or the encoder's bitmap
 * directly. The sized overload applies fixed encoder settings and draws the code onto a white
 * canvas with a black frame.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text;
using ThoughtWorks.QRCode.Codec;

namespace MIROVIA.Services.YN.Library
{
    /// <summary>
    /// 二维码
    /// </summary>
    public class QRCodeHelper
    {
        public static MemoryStream CreateQRCode(string Values)
        {
            MemoryStream ms = new MemoryStream();
            try
            {
                QRCodeEncoder qrCodeEncoder = new QRCodeEncoder();
                Bitmap image = qrCodeEncoder.Encode(Values, Encoding.UTF8);
                // After Save the stream position is at the end, so a caller must reset Position to
                // 0 before reading the image bytes.
                image.Save(ms, System.Drawing.Imaging.ImageFormat.Bmp);
            }
            catch (Exception e)
            {
                throw e;
            }

            return ms;
        }
        /// <summary>
        /// 生成二位码
        /// </summary>
        /// <param name="Values"></param>
        /// <returns></returns>
        public static System.Drawing.Bitmap CreateQRCodeToBitmap(string Values)
        {
            try
            {
                QRCodeEncoder qrCodeEncoder = new QRCodeEncoder();
                Bitmap image = qrCodeEncoder.Encode(Values, Encoding.UTF8);

                return image;
            }
            catch (Exception e)
            {
                throw e;
            }
        }
        /// <summary>
        /// 生成二维码
        /// </summary>
        /// <param name="Content"></param>
        /// <param name="size"></param>
        /// <param name="margin"></param>
        /// <returns></returns>
        public static System.Drawing.Bitmap CreateQRCode(string Content, int size, int margin = 5)
        {
            QRCodeEncoder qrcodeEncoder = new QRCodeEncoder();
            // Byte mode with medium error correction and five pixels per module; the bitmap is
            // later redrawn at the requested size anyway.
            qrcodeEncoder.QRCodeEncodeMode = QRCodeEncoder.ENCODE_MODE.BYTE;
            qrcodeEncoder.QRCodeErrorCorrect = QRCodeEncoder.ERROR_CORRECTION.M;
            qrcodeEncoder.QRCodeScale = 5;
            qrcodeEncoder.QRCodeVersion = 0;

            try
            {
                Image Image = qrcodeEncoder.Encode(Content);
                // The canvas adds the margin on both sides of the code. For example, size 200 and
                // margin 5 give a 210×210 bitmap.
                int tmpSize = size + margin * 2;
                int tmpSize2 = size + margin * 2;
                Bitmap tmpBitmap = new Bitmap(tmpSize, tmpSize2, PixelFormat.Format32bppRgb);

                Graphics Graphics = Graphics.FromImage(tmpBitmap);

                // Every pixel is first set to white so the margin around the code is blank.
                for (int y = 0; y < tmpSize; y++)//处理图片最外围的空白
                {
                    for (int x = 0; x < tmpSize2; x++)
                    {
                        tmpBitmap.SetPixel(x, y, Color.White);
                    }
                }
                // Overwrites the outermost row and column on each side with black, giving a
                // one-pixel frame inside the margin.
                for (int x = 0; x < tmpSize; x++)//画黑色边框
                {
                    tmpBitmap.SetPixel(x, 0, Color.Black);
                    tmpBitmap.SetPixel(x, tmpSize - 1, Color.Black);
                }
                for (int y = 0; y < tmpSize2; y++)//画黑色边框
                {
                    tmpBitmap.SetPixel(0, y, Color.Black);
                    tmpBitmap.SetPixel(tmpSize2 - 1, y, Color.Black);
                }

                // The code is stretched to size×size and placed at (margin, margin); for size 200
                // and margin 5 it covers pixels 5 to 204.
                Graphics.DrawImage(Image, margin, margin, size, size);//画二维码图
                return tmpBitmap;
            }
            catch (Exception)
            {
                // Any failure, including an invalid size, returns null instead of throwing, so
                // callers must check the result for null.
                return null;
            }
        }
    }
}
