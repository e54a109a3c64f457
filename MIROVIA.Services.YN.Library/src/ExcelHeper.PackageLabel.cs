/*
 * Fills a package-label workbook template with shipment fields from a dynamic object and places a
 * Code128 barcode and a QR code of the waybill number on it. It renders the sheet to a JPEG, wraps
 * that JPEG in a PDF beside it and returns a web URL for the PDF.
 */
using Aliyun.OSS;
using Aliyun.OSS.Util;
using Aspose.Cells;
using Aspose.Cells.Drawing;
using Aspose.Cells.Rendering;
using BarcodeLib;
using ICSharpCode.SharpZipLib.Zip;
using log4net;
using Newtonsoft.Json;
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Web;
using System.Web.UI;
using MIROVIA.Services.YN.Model;

namespace MIROVIA.Services.YN.Library
{
    public partial class ExcelHeper
    {
        /// <summary>
        /// 导出包装标签
        /// </summary>
        public static string ExportPackageLabel(dynamic Data)
        {
            string wayBillPackageLabelFileURL = string.Empty;
            try
            {
                string exportFilePath = ConfigHelper.GetConfigValue(ConfigKey.ExportFilePath);
                // exportFile is the output folder for the JPEG and PDF, while fileUrl is the
                // template workbook that is loaded and filled.
                string exportFile = $"{exportFilePath}\\{ExportFilePath.ExportPath}";
                string fileUrl = $"{exportFilePath}\\{ExportFilePath.WayBillPackageLabel}";
                Workbook xlsBook = new Workbook(fileUrl);
                Worksheet sheet = xlsBook.Worksheets[0];
                // Cell indexes are zero-based row then column, so this writes the second row of
                // column A.
                sheet.Cells[1, 0].PutValue(Data.ShippingMarks);
                sheet.Cells[2, 0].PutValue(Data.ShippingMethodName);
                // The barcode encodes the waybill number, and its upper-left corner is anchored at
                // row 4, column 1.
                byte[] shippingMarksBarcode = GetBarcode(65, 260, TYPE.CODE128, Data.WayBillNumber);
                MemoryStream ms = new MemoryStream(shippingMarksBarcode);
                sheet.Pictures.Add(4, 1, ms);
                sheet.Cells[6, 0].PutValue(Data.ShipToContact);
                sheet.Cells[7, 0].PutValue(Data.ShipToAddress);
                sheet.Cells[8, 0].PutValue(Data.ShipToTel);
                sheet.Cells[9, 0].PutValue(Data.Volume);
                sheet.Cells[11, 0].PutValue(Data.GoodsName);
                Bitmap design = QRCodeHelper.CreateQRCode(Data.WayBillNumber, 80);
                MemoryStream ms2 = new MemoryStream();
                design.Save(ms2, ImageFormat.Bmp);
                sheet.Pictures.Add(10, 2, ms2);
                ImageOrPrintOptions option = new ImageOrPrintOptions();
                option.ImageFormat = ImageFormat.Jpeg;
                option.IsCellAutoFit = true;
                // One page per sheet makes page index 0 in ToImage hold the whole label.
                option.OnePagePerSheet = true;
                option.HorizontalResolution = 800;
                option.VerticalResolution = 800;
                SheetRender sr = new SheetRender(sheet, option);
                // The name is "PL", the waybill number and a per-second timestamp, so repeated
                // exports of one waybill get different files.
                string imagePath = string.Format("PL{0}_{1}.jpg", Data.WayBillNumber, DateTime.Now.ToString("yyyyMMddHHmmss"));
                string exportFilePackageLabel = $"{exportFile}\\{imagePath}";
                sr.ToImage(0, exportFilePackageLabel);
                string extension = Path.GetExtension(exportFilePackageLabel);
                // The PDF keeps the JPEG's name and folder, with only the extension changed.
                string pdfExportFilePath = exportFilePackageLabel.Replace(extension,".pdf");
                itextPDFHelper.InitDocument(283f, 283f, 1f, 1f, 1f, 1f);
                itextPDFHelper.Open(pdfExportFilePath);
                itextPDFHelper.AddImage(exportFilePackageLabel, 1, 283f, 283f);
                itextPDFHelper.Close();
                // The URL joins the web root, the export path and the PDF's file name with forward
                // slashes, and it points to the PDF, not the JPEG.
                wayBillPackageLabelFileURL = $"{ConfigHelper.GetConfigValue(ConfigKey.WebUri)}{ExportFilePath.ExportPath}/{Path.GetFileName(pdfExportFilePath)}";
            }
            catch (Exception ex)
            {

                // Failures are rethrown, so the empty initial value is never returned.
                throw ex;
            }
            return wayBillPackageLabelFileURL;
        }

    }
}
