/*
 * Builds a PDF with iTextSharp through one static document, page rectangle, base font and current
 * font that every method shares, so only one PDF can be in progress at a time. Callers run
 * InitDocument, then SetBaseFont and Open, then any AddParagraph or AddImage calls, and finally
 * Close. DownloadPDF stands apart: it decodes a Base64 PDF and writes it under the configured
 * export folder.
 */
using System;
using System.Data.SqlClient;
using System.Linq;
using iTextSharp.text;
using iTextSharp.text.pdf;
using System.IO;
using System.Web;
using MIROVIA.Services.YN.Model;

namespace MIROVIA.Services.YN.Library
{
    public  class itextPDFHelper

    {
        /// <summary>
        /// InitDocument replaces both _Document and _Rectangle, dropping the reference to any
        /// earlier document without closing it.
        /// </summary>
        private static iTextSharp.text.Document _Document;///创建pdf文件，并定义大小
        private static iTextSharp.text.Rectangle _Rectangle;///文档标准大小 矩形框大小

        /// <summary>
        /// _BaseFont is set by SetBaseFont; _Font is rebuilt from it for every paragraph.
        /// </summary>
        private static iTextSharp.text.pdf.BaseFont _BaseFont;
        private static iTextSharp.text.Font _Font;///字体创建

        /// <summary>
        /// 初始化Document
        /// </summary>
        /// <param name="Width"></param>
        /// <param name="Height"></param>
        /// <param name="MarginLeft"></param>
        /// <param name="MarginRight"></param>
        /// <param name="MarginTop"></param>
        /// <param name="MarginBottom"></param>
        public static void InitDocument(float Width, float Height, float MarginLeft, float MarginRight, float MarginTop, float MarginBottom)
        {
            try
            {
                // Width and height are in PDF points, and the margins are passed to the Document
                // in left, right, top, bottom order.
                _Rectangle = new iTextSharp.text.Rectangle(Width, Height);
                _Document = new iTextSharp.text.Document(_Rectangle, MarginLeft, MarginRight, MarginTop, MarginBottom);
            }
            catch(Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// 打开文档
        /// </summary>
        /// <param name="FilePath"></param>
        public static void Open(string FilePath)
        {
            try
            {
                // FileMode.Create overwrites any existing file at FilePath.
                iTextSharp.text.pdf.PdfWriter.GetInstance(_Document, new FileStream(FilePath, FileMode.Create));
                _Document.Open();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// 关闭文件
        /// </summary>
        public static void Close()
        {
            if (_Document != null)
                _Document.Close();
        }

        /// <summary>
        /// 设置基本字体文件
        /// </summary>
        /// <param name="FontPath"></param>
        public static void SetBaseFont(string FontPath)
        {
            // Identity-H writes text as horizontal Unicode, which lets the font's full glyph set,
            // such as Chinese characters, be used.
            _BaseFont = BaseFont.CreateFont(FontPath, "Identity-H", false);
        }

        /// <summary>
        /// 轮换字体
        /// </summary>
        /// <param name="Size"></param>
        public static void SetFont(float Size) {
            _Font = new iTextSharp.text.Font(_BaseFont, Size);///创建字体
        }

        /// <summary>
        /// 写入文本内容
        /// </summary>
        /// <param name="Content"></param>
        /// <param name="FontSize"></param>
        /// <param name="Alignment"></param>
        /// <param name="SpacingAfter"></param>
        /// <param name="SpacingBefore"></param>
        /// <param name="MultipliedLeading"></param>
        public static void AddParagraph(string Content, float FontSize, int Alignment, float SpacingAfter, float SpacingBefore, float MultipliedLeading)
        {
            try
            {
                // Each call rebuilds the shared _Font at this size from _BaseFont, so SetBaseFont
                // must have run first.
                SetFont(FontSize);
                iTextSharp.text.Paragraph content = new iTextSharp.text.Paragraph(Content, _Font);

                content.Alignment = Alignment;
                // A zero value means keep the iTextSharp default, so spacing or leading cannot be
                // set to exactly zero here.
                if (SpacingAfter != 0)
                {
                    content.SpacingAfter = SpacingAfter;
                }
                if (SpacingBefore != 0)
                {
                    content.SpacingBefore = SpacingBefore;
                }
                if (MultipliedLeading != 0)
                {
                    content.MultipliedLeading = MultipliedLeading;//行间距离
                }
                _Document.Add(content);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// 写入文本内容
        /// </summary>
        /// <param name="Content"></param>
        /// <param name="FontSize"></param>
        public static void AddParagraph(string Content, float FontSize)
        {
            SetFont(FontSize);
            iTextSharp.text.Paragraph content = new iTextSharp.text.Paragraph(Content, _Font);
            _Document.Add(content);
        }

        /*
         *
         *<summary>
         * 写入图片内容
         *</summary>
         * 
         */
        public static void AddImage(iTextSharp.text.Image image, int Alignment, float newWidth, float newHeight)
        {
            try
            {
                iTextSharp.text.Image img = image;

                img.Alignment = Alignment;
                if (newWidth != 0)
                {
                    // A non-zero width scales the image to exactly newWidth by newHeight, ignoring
                    // its aspect ratio.
                    img.ScaleAbsolute(newWidth, newHeight);//设置图片大小
                }
                else
                {
                    // With no width given, only images wider than an A4 page (595 points) are
                    // shrunk, to the document's own width with the aspect ratio kept: a 1190 x 800
                    // image on a 595-wide rectangle becomes 595 x 400.
                    if (img.Width > iTextSharp.text.PageSize.A4.Width)
                        img.ScaleAbsolute(_Rectangle.Width, img.Height * _Rectangle.Width / img.Width);
                }
                _Document.Add(img);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public static void AddImage(string path, int Alignment, float newWidth, float newHeight)
        {
            try
            {
                // Same sizing rules as the Image overload, but here iTextSharp loads the image
                // from the given path.
                iTextSharp.text.Image jpg = iTextSharp.text.Image.GetInstance(path);
                jpg.Alignment = Alignment;
                if (newWidth != 0)
                {
                    jpg.ScaleAbsolute(newWidth, newHeight);//设置图片大小
                }
                else
                {
                    if (jpg.Width > iTextSharp.text.PageSize.A4.Width)
                        jpg.ScaleAbsolute(_Rectangle.Width, jpg.Height * _Rectangle.Width / jpg.Width);
                }
                _Document.Add(jpg);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }


        public static string DownloadPDF(string pdfstream, string pdfFilePath)
        {
            string fpath = ConfigHelper.GetConfigValue(ConfigKey.ExportFilePath);
            // The target folder is the configured export root plus the shipping-label subfolder,
            // joined with a backslash and created if missing.
            string path = string.Format("{0}\\{1}", fpath, ExportFilePath.ShippingLabelPath);

            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }

            string filename = pdfFilePath;
            //合并储存文件加绝对路径和文件名
            string fullname = "";
            //6.判断储存路径是否已“/”结尾
            if (path.EndsWith("/"))
            {
                // Removing one trailing slash keeps the join below from doubling it; a trailing
                // backslash is left as is.
                path = path.Substring(0, path.Length - 1);
            }
            // The result is folder/name.pdf, so pdfFilePath is expected to be a bare file name
            // without extension.
            fullname = path + "/" + filename + ".pdf";

            //最后写入文件
            //将字符串转换成二进制数据
            string base64 = pdfstream.ToString();
            // Turns spaces back into '+', which restores Base64 text whose '+' signs became
            // spaces, for example after form URL decoding. Text that is still not valid Base64
            // makes FromBase64String throw FormatException.
            base64 = base64.Replace(' ', '+');
            MemoryStream ms = new MemoryStream(Convert.FromBase64String(base64));

            //创建FileStream对象，并初始化它的外部名称，创建模式和保存权限
            FileStream fs = new FileStream(fullname, FileMode.Create, FileAccess.Write);
            //创建byte类型的数组
            byte[] buffer = ms.ToArray();
            //将MemoryStream对象写入文件
            fs.Write(buffer, 0, buffer.Length);
            //关闭FileStream对象
            fs.Close();

            // Returns only the file name with .pdf, not the full path written above; an existing
            // file with that name is overwritten.
            return pdfFilePath + ".pdf";
        }
    }
}
