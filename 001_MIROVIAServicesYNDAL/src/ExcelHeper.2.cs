using Aspose.Cells;
using Aspose.Cells.Drawing;
using Aspose.Cells.Rendering;
using BarcodeLib;
using System.Drawing.Imaging;
using MIROVIA.Services.YN.Library;
using MIROVIA.Services.YN.Model;
using System.Drawing;
using MIROVIA.Services.YN.Model.Dto;
using MIROVIA.Services.YN.Model.Enum;
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Data.SqlClient;
using Dapper;
using System.IO;

namespace MIROVIA.Services.YN.DAL
{
    public partial class ExcelHeper
    {
        /// <summary>
        /// 运单渠道，运单标签打印
        /// </summary>
        public static string ExportPackageLabel(dynamic Data)
        {
            string path = string.Empty;
            try
            {
                // 导出目录
                string rootPath = ConfigHelper.GetConfigValue(ConfigKey.ExportFilePath);
                string newPath = string.Format(@"{0}\{1}", rootPath, ExportFilePath.ExportPath);
                // 模板文件
                string filePath = string.Format(@"{0}\{1}", rootPath, ExportFilePath.WayBillPackageLabel);
                Aspose.Cells.Workbook book = new Workbook(filePath);
                Aspose.Cells.Worksheet sheet = book.Worksheets[0];
                // 条码
                sheet.Cells[1, 0].PutValue(Data.ShippingMarks);
                // 递送方式
                sheet.Cells[2, 0].PutValue(Data.ShippingMethodName);
                byte[] bt = GetBarcode(65, 260, TYPE.CODE128, Data.WayBillNumber);
                MemoryStream ms = new MemoryStream(bt);
                sheet.Pictures.Add(4, 1, ms);
                // 收件人联系方式
                sheet.Cells[6, 0].PutValue(Data.ShipToContact);
                // 收件人地址
                sheet.Cells[7, 0].PutValue(Data.ShipToAddress);
                // 收件人电话
                sheet.Cells[8, 0].PutValue(Data.ShipToTel);
                // 体积重量
                sheet.Cells[9, 0].PutValue(Data.Volume);
                // 物品清单
                sheet.Cells[11, 0].PutValue(Data.GoodsName);

                // 二维码
                Bitmap numCodeImg = QRCodeHelper.CreateQRCode(Data.WayBillNumber, 80);
                MemoryStream numCodeImgStream = new MemoryStream();
                numCodeImg.Save(numCodeImgStream, ImageFormat.Bmp);
                sheet.Pictures.Add(10, 2, numCodeImgStream);

                // 转换成图片
                ImageOrPrintOptions opts = new ImageOrPrintOptions();
                opts.ImageFormat = ImageFormat.Jpeg; // 设置图像的格式
                opts.IsCellAutoFit = true;
                // One page per sheet lets the single page rendered below hold the whole label.
                opts.OnePagePerSheet = true;
                opts.HorizontalResolution = 800;
                opts.VerticalResolution = 800; // 设置图像的分辨率
                SheetRender sr = new SheetRender(sheet, opts); // 创建图片生成工具

                // 制单标签
                string temp = string.Format("PL{0}_{1}.jpg", Data.WayBillNumber, DateTime.Now.ToString("yyyyMMddHHmmss"));
                // 发货信息
                string url = string.Format(@"{0}\{1}", newPath, temp);
                // Only page 0 is rendered; the JPEG is written to disk first because the PDF is
                // built from that file.
                sr.ToImage(0, url);
                // 保存Pdf
                string extension = Path.GetExtension(url);
                // The PDF sits beside the JPEG under the same name, with only the extension
                // changed.
                string newPdfUrl = url.Replace(extension, ".pdf");
                itextPDFHelper.InitDocument(283, 283, 1, 1, 1, 1);
                itextPDFHelper.Open(newPdfUrl);
                // The image is added at the same 283 by 283 size as the page set up above.
                itextPDFHelper.AddImage(url, 1, 283, 283);
                itextPDFHelper.Close();
                // This must use the same ExportPath as newPath, so the web address points at the
                // folder the PDF was written to.
                path = string.Format("{0}{1}/{2}", ConfigHelper.GetConfigValue(ConfigKey.WebUri), ExportFilePath.ExportPath, Path.GetFileName(newPdfUrl));
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return path;
        }
    }
}
