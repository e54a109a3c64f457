using Aspose.Cells;
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using MIROVIA.Services.YN.Library;
using MIROVIA.Services.YN.Model;
using Aspose.Cells.Rendering;

namespace MIROVIA.Services.YN.DAL
{
    public partial class ExcelHeper
    {
        /// <summary>
        /// Fills the label template, renders its first sheet to a JPEG, wraps that JPEG in a PDF
        /// and returns the PDF's web address. Data is dynamic, so a missing member fails only at
        /// runtime.
        /// </summary>
        public static string ExportHYPackageLabel(dynamic Data)
        {
            string strPath = string.Empty;

            try
            {
                string FilePath = ConfigHelper.GetConfigValue(ConfigKey.ExportFilePath);

                string filePath = string.Format("{0}\\{1}", FilePath, ExportFilePath.ExportPath);
                string fileName = string.Format("{0}\\{1}", FilePath, ExportFilePath.WayHYBillPackageLabel);
                Workbook workbook = new Workbook(fileName);
                Worksheet sheet = workbook.Worksheets[0];
                sheet.Cells[1, 0].PutValue(Data.Mark);
                sheet.Cells[2, 0].PutValue("NO:" + Data.WayBillNumber);
                Bitmap qrCode = QRCodeHelper.CreateQRCode(Data.WayBillNumber, 50);
                MemoryStream memorystream = new MemoryStream();
                qrCode.Save(memorystream, ImageFormat.Bmp);
                sheet.Pictures.Add(2, 1, memorystream);
                string ss = string.Format("PKG:{0}          POD:{1}", Data.Qty, Data.CountryCode);
                sheet.Cells[3, 0].PutValue(ss);
                ImageOrPrintOptions imgOptions = new ImageOrPrintOptions();
                imgOptions.ImageFormat = ImageFormat.Jpeg;
                imgOptions.IsCellAutoFit = true;
                // One page per sheet makes the whole label a single image, so rendering page 0
                // captures all of it.
                imgOptions.OnePagePerSheet = true;
                imgOptions.HorizontalResolution = 800;
                imgOptions.VerticalResolution = 800;
                SheetRender sr = new SheetRender(sheet, imgOptions);
                // The timestamp has one-second resolution, so repeated exports of one waybill get
                // distinct names unless they fall in the same second.
                string fileNamejpg = string.Format("PL{0}_{1}.jpg", Data.WayBillNumber, DateTime.Now.ToString("yyyyMMddHHmmss"));
                string saveFileJpg = string.Format("{0}\\{1}", filePath, fileNamejpg);
                sr.ToImage(0, saveFileJpg);
                string extendName = Path.GetExtension(saveFileJpg);
                string pdfPath = saveFileJpg.Replace(extendName, ".pdf");
                itextPDFHelper.InitDocument(227f, 170f, 1f, 1f, 1f, 1f);
                itextPDFHelper.Open(pdfPath);
                itextPDFHelper.AddImage(saveFileJpg, 1, 227f, 170f);
                itextPDFHelper.Close();

                // The PDF sits beside the JPEG under ExportPath, which is the folder this address
                // points into.
                strPath = string.Format("{0}{1}/{2}", ConfigHelper.GetConfigValue(ConfigKey.WebUri), ExportFilePath.ExportPath, Path.GetFileName(pdfPath));
            }
            catch (Exception ex)
            {

                throw ex;
            }

            return strPath;
        }
    }
}
