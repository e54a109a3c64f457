/*
 * Builds printable shipping documents from spreadsheet templates, using Aspose.Cells and CODE128
 * barcode images from GetBarcode. One method fills a single-label template, renders its sheet to a
 * JPEG, wraps that image in a PDF and returns a web URL to the PDF. The other places many tracking
 * numbers two per row on a delivery-list template, saves it as .xlsx and passes that file to
 * TranferExcelToPDF. Both methods rethrow any failure to the caller.
 */
using Aspose.Cells;
using Aspose.Cells.Rendering;
using Aspose.Words;
using Aspose.Words.Saving;
using BarcodeLib;
using ICSharpCode.SharpZipLib.Zip;
using System;
using System.Collections.Generic;
using System.IO;
using MIROVIA.Services.YN.Model;

namespace MIROVIA.Services.YN.Library
{
    public partial class ExcelHeper
    {
        /// <summary>
        /// Data is read dynamically, so a missing member fails only at run time. The returned URL
        /// is WebUri followed by the export folder name and the PDF file name.
        /// </summary>
        public static string ExportExpressLabel(dynamic Data)
        {
            string path = string.Empty;
            try
            {
                string ExportPath = ConfigHelper.GetConfigValue(ConfigKey.ExportFilePath);
                string strExportPath = string.Format("{0}\\{1}", ExportPath, ExportFilePath.ExportPath);
                string strTemplatePath = string.Format("{0}\\{1}", ExportPath, ExportFilePath.ExpressLabel);

                Workbook wb = new Workbook(strTemplatePath);
                Worksheet ws = wb.Worksheets[0];
                // The five values fill column A, rows 2 to 6, of the template's first sheet.
                ws.Cells[1, 0].PutValue(Data.DisExpress);
                ws.Cells[2, 0].PutValue(Data.CustomerNumber);
                ws.Cells[3, 0].PutValue(Data.ShippingMarksNumber);
                ws.Cells[4, 0].PutValue(Data.BOXInfo);
                ws.Cells[5, 0].PutValue(Data.VolumeInfo);
                byte[] buffer = GetBarcode(65, 260, BarcodeLib.TYPE.CODE128, Data.ExpressNO);
                MemoryStream stream = new MemoryStream(buffer);
                // The barcode for ExpressNO is anchored at row 8, column B.
                ws.Pictures.Add(7, 1, stream);
                ImageOrPrintOptions imgOption = new ImageOrPrintOptions();
                imgOption.ImageFormat = System.Drawing.Imaging.ImageFormat.Jpeg;  // 设置生成图片格式
                imgOption.IsCellAutoFit = true;// 设置是否自动调整行高和列宽，让生成的图片能完整显示所有内容；
                imgOption.OnePagePerSheet = true;//是否所有列打印在一页
                imgOption.HorizontalResolution = 800;
                imgOption.VerticalResolution = 800;
                SheetRender render = new SheetRender(ws, imgOption);
                string Img = string.Format("EX{0}_{1}.jpg", Data.ExpressNO, DateTime.Now.ToString("yyyyMMddHHmmss"));
                string Path = string.Format("{0}\\{1}", strExportPath, Img);
                render.ToImage(0, Path);
                string FileExtension = System.IO.Path.GetExtension(Path);
                string ImagePDFPath = Path.Replace(FileExtension, ".pdf");
                // The helper is driven in this order: page setup, open the target file, add the
                // JPEG, then close to finish the file. The image is given the same 283 by 283 size
                // as the page.
                itextPDFHelper.InitDocument(283, 283, 1, 1, 1, 1);
                itextPDFHelper.Open(ImagePDFPath);
                itextPDFHelper.AddImage(Path, 1, 283, 283);
                itextPDFHelper.Close();
                path = string.Format("{0}{1}/{2}", ConfigHelper.GetConfigValue(ConfigKey.WebUri), ExportFilePath.ExportPath, System.IO.Path.GetFileName(ImagePDFPath));
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return path;
        }

        public static bool ExportDeliveryList(UserSession userSession, string TemplatePath, string ExportPath, List<string> ExpressCollection)
        {
            bool result = false;
            try
            {
                Workbook wb = new Workbook(TemplatePath);
                Worksheet ws = wb.Worksheets[0];
                ws.Cells[3, 1].PutValue(userSession.UserName);
                ws.Cells[3, 6].PutValue(DateTime.Now.ToString("yyyy-MM-dd HH:mm"));
                int rowIndex = 5;
                // Each row holds two barcodes, so the row count rounds up; for example, 5 numbers
                // give 3 rows.
                int count = Convert.ToInt32(Math.Ceiling(ExpressCollection.Count / 2d));
                // Template row 6 (index 5) holds the first pair, and the remaining count-1 rows
                // are inserted directly below it.
                ws.Cells.InsertRows(6, count - 1);
                for (int i = 0; i < count; i++)
                {
                    // Each inserted row is merged across columns A to D and F to I. The first row
                    // keeps the template's own layout.
                    if (rowIndex > 5)
                    {
                        ws.Cells.Merge(rowIndex, 0, 1, 4);
                        ws.Cells.Merge(rowIndex, 5, 1, 4);
                    }
                    // Row i holds items 2i and 2i+1. With 5 numbers, row index 2 draws item 4 on
                    // the left and leaves the right cell empty, because 6 exceeds the count.
                    if (!((i * 2 + 1) > ExpressCollection.Count))
                    {
                        byte[] buffer1 = GetBarcode(65, 260, BarcodeLib.TYPE.CODE128, ExpressCollection[i * 2]);
                        MemoryStream stream1 = new MemoryStream(buffer1);
                        ws.Pictures.Add(rowIndex, 0, stream1);
                    }
                    if (!((i * 2 + 2) > ExpressCollection.Count))
                    {
                        byte[] buffer2 = GetBarcode(65, 260, BarcodeLib.TYPE.CODE128, ExpressCollection[i * 2 + 1]);
                        MemoryStream stream2 = new MemoryStream(buffer2);
                        ws.Pictures.Add(rowIndex, 5, stream2);
                    }
                    rowIndex++;
                }
                string FileName = System.IO.Path.GetFileName(ExportPath);
                string FileExtension = System.IO.Path.GetExtension(ExportPath);
                // ExportPath's extension is swapped for .xlsx, and the PDF conversion then reads
                // that saved workbook.
                string XlsPath = ExportPath.Replace(FileExtension, ".xlsx");
                wb.Save(XlsPath);
                TranferExcelToPDF(XlsPath);
                // True is returned only after both the save and the conversion have completed.
                result = true;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return result;
        }
    }
}
