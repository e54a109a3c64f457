/*
 * Builds a package label image and PDF for one waybill and returns a web link to the PDF. It fills
 * the first sheet of an Excel template with the mark, the waybill number, a QR code of that
 * number, and the package count and country. It renders that sheet to a JPEG, then places the JPEG
 * on a one-page PDF. The steps must run in this order because each one reads the file the previous
 * step wrote.
 */
using Aspose.Cells;
using MIROVIA.Services.YN.Model;
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Newtonsoft.Json;
using MIROVIA.Services.YN.Library;

namespace MIROVIA.Services.YN.Library
{
    public partial class ExcelHeper
    {       

        /// <summary>
        /// Data is dynamic, so Mark, WayBillNumber, Qty and CountryCode are resolved only at run
        /// time, and a missing member throws when its line runs.
        /// </summary>
        public static string ExportHYPackageLabel(dynamic Data)
        {
            string ResultPath = string.Empty;
            try
            {
                string Folder = ConfigHelper.GetConfigValue(ConfigKey.ExportFilePath);
                string newPath = string.Format("{0}\\{1}", Folder, ExportFilePath.ExportPath);
                string PathTem = string.Format("{0}\\{1}", Folder, ExportFilePath.WayHYBillPackageLabel);
                Workbook excelServer = new Aspose.Cells.Workbook(PathTem);
                Worksheet sheet = excelServer.Worksheets[0];
                sheet.Cells[1, 0].PutValue(Data.Mark);
                sheet.Cells[2, 0].PutValue("NO:" + Data.WayBillNumber);
                Bitmap imgPath = QRCodeHelper.CreateQRCode(Data.WayBillNumber, 50);
                MemoryStream memo = new MemoryStream();
                // The QR bitmap goes into a memory stream so Pictures.Add can anchor it at row 2,
                // column 1, next to the waybill number cell.
                imgPath.Save(memo, ImageFormat.Bmp);

                sheet.Pictures.Add(2, 1, memo);

                string NameNew = string.Format("PKG:{0}          POD:{1}", Data.Qty, Data.CountryCode);
                sheet.Cells[3, 0].PutValue(NameNew);

                Aspose.Cells.Rendering.ImageOrPrintOptions options = new Aspose.Cells.Rendering.ImageOrPrintOptions();
                options.ImageFormat = ImageFormat.Jpeg;
                options.IsCellAutoFit = true;
                // With one page per sheet, the whole label renders as page 0, which is the only
                // page ToImage writes below.
                options.OnePagePerSheet = true;
                options.HorizontalResolution = 800;
                options.VerticalResolution = 800;
                Aspose.Cells.Rendering.SheetRender sr = new Aspose.Cells.Rendering.SheetRender(sheet, options);
                // The second-level timestamp keeps repeated exports of one waybill from sharing a
                // file name.
                string NewFileName = string.Format("PL{0}_{1}.jpg", Data.WayBillNumber, DateTime.Now.ToString("yyyyMMddHHmmss"));
                String FilePath = string.Format("{0}\\{1}", newPath, NewFileName);
                sr.ToImage(0, FilePath);


                string ext = Path.GetExtension(FilePath);
                var pdfpath = FilePath.Replace(ext, ".pdf");
                // The image is added at the same 227 by 170 size as the page.
                itextPDFHelper.InitDocument(227, 170, 1, 1, 1, 1);
                itextPDFHelper.Open(pdfpath);
                itextPDFHelper.AddImage(FilePath, 1, 227, 170);
                itextPDFHelper.Close();

                // The returned link joins the configured web root, the export subfolder and the
                // PDF name; the JPEG also stays in the export folder.
                ResultPath = string.Format("{0}{1}/{2}", ConfigHelper.GetConfigValue(ConfigKey.WebUri), ExportFilePath.ExportPath, Path.GetFileName(pdfpath));
            }
            catch (Exception e)
            {
                throw e;
            }

            return ResultPath;
        }

    }

}
