using System;
using System.Collections.Generic;
using System.IO;
using Aspose.Cells;
using Aspose.Words;
using Aspose.Words.Saving;
using log4net;
using System.Drawing.Imaging;
using MIROVIA.Services.YN.Model;
using MIROVIA.Services.YN.Library;
using Aspose.Cells.Rendering;
using BarcodeLib;
using System.Drawing.Printing;
using ThoughtWorks.QRCode.Codec;

namespace MIROVIA.Services.YN.DAL
{
    public partial class ExcelHeper
    {
        #region 快递面单打印导出
        /// <summary>
        /// 快递面单打印导出
        /// </summary>
        /// <param name="Data"></param>
        /// <returns></returns>
        public static string ExportExpressLabel(dynamic Data)
        {
            string result = string.Empty;
            try
            {
                string localExportPath = ConfigHelper.GetConfigValue(ConfigKey.ExportFilePath);
                string fullPath = string.Format("{0}\\{1}", localExportPath, ExportFilePath.ExportPath);
                //模板地址
                string TemplatePath = string.Format("{0}\\{1}", localExportPath, ExportFilePath.ExpressLabel);
                //打开模板
                Workbook workbook = new Workbook(TemplatePath);
                //定位到第一张表
                Worksheet sheet = workbook.Worksheets[0];
                // Data is dynamic, so a missing member fails only at run time, when it is read.
                sheet.Cells[1, 0].PutValue(Data.DisExpress);
                sheet.Cells[2, 0].PutValue(Data.CustomerNumber);
                sheet.Cells[3, 0].PutValue(Data.ShippingMarksNumber);
                sheet.Cells[4, 0].PutValue(Data.BOXInfo);
                sheet.Cells[5, 0].PutValue(Data.VolumeInfo);
                //生成条码
                byte[] Bytes = GetBarcode(65, 260, BarcodeLib.TYPE.CODE128, Data.ExpressNO);
                //把字节数组转为流对象
                MemoryStream stream = new MemoryStream(Bytes);
                //往第8行，第2列插入条形码
                sheet.Pictures.Add(7, 1, stream);
                //把第一张表转为图片
                ImageOrPrintOptions options = new ImageOrPrintOptions();
                options.ImageFormat = ImageFormat.Jpeg;
                options.IsCellAutoFit = true;
                //把整个表打印在一张纸
                options.OnePagePerSheet = true;
                //设置图片精度
                options.HorizontalResolution = 800;
                options.VerticalResolution = 800;
                //定义SheetRender 类来承载图片 精度为800 超清 
                SheetRender sr = new SheetRender(sheet, options);
                // The name carries the tracking number and a timestamp to the second, so two
                // exports of one number in the same second write the same file.
                string FileName = string.Format("EX{0}_{1}.jpg", Data.ExpressNO, DateTime.Now.ToString("yyyyMMddHHmmss"));
                string path = string.Format("{0}\\{1}", fullPath, FileName);
                // OnePagePerSheet makes page 0 the whole sheet.
                sr.ToImage(0, path);

                //把图片转为PDF
                string extension = Path.GetExtension(path);
                string target = path.Replace(extension, ".pdf");
                itextPDFHelper.InitDocument(283f, 283f, 1f, 1f, 1f, 1f);
                itextPDFHelper.Open(target);
                // The image is added at the same 283 by 283 size passed to InitDocument, so it
                // fills the page.
                itextPDFHelper.AddImage(path, 1, 283f, 283f);
                itextPDFHelper.Close();

                // WebUri is joined directly to the folder name, so it must end with a slash.
                result = string.Format("{0}{1}/{2}", ConfigHelper.GetConfigValue(ConfigKey.WebUri), ExportFilePath.ExportPath, Path.GetFileName(target));
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return result;
        }
        #endregion

        #region 导出快递物流交接表
        /// <summary>
        /// 导出快递物流交接表
        /// </summary>
        /// <param name="TemplatePath">模板路径（e.g：D:\Export\快递交接扫描表.xlsx）</param>
        /// <param name="ExportPath">导出路径（e.g：D:\Export\ExportFiles\快递交接扫描表.pdf）</param>
        public static bool ExportDeliveryList(UserSession userSession, string TemplatePath, string ExportPath, List<string> ExpressCollection)
        {
            bool result = false;
            try
            {
                //打开模板
                Workbook workbook = new Workbook(TemplatePath);
                //定位到第一张表
                Worksheet sheet = workbook.Worksheets[0];
                sheet.Cells[3, 1].PutValue(userSession.UserName);
                sheet.Cells[3, 6].PutValue(DateTime.Now.ToString("yyyy-MM-dd HH:mm"));
                int RowIndex = 5;//插入起始行
                // Each row holds two numbers, so the row count rounds up: 5 numbers give 3 rows
                // and 4 give 2.
                int Cnt = Convert.ToInt32(Math.Ceiling(ExpressCollection.Count / 2.0));
                // The template already has row 5 for the first pair, so only Cnt - 1 rows are
                // inserted below it.
                sheet.Cells.InsertRows(6, Cnt - 1);
                for (int i = 0; i < Cnt; i++)
                {
                    // Only inserted rows are merged here; row 5 keeps the template's layout. Each
                    // barcode spans four columns, 0-3 and 5-8.
                    if (RowIndex > 5)
                    {
                        sheet.Cells.Merge(RowIndex, 0, 1, 4);
                        sheet.Cells.Merge(RowIndex, 5, 1, 4);
                    }
                    //若两个单号全为空时，就不插入条码啰
                    if (i * 2 + 1 <= ExpressCollection.Count)//因为通过了Math..Ceil 进位后结果(必然)大于两个单号的基数，所以用过滤条件①
                    {
                        //生成条码
                        byte[] Bytes = GetBarcode(65, 260, BarcodeLib.TYPE.CODE128, ExpressCollection[i * 2]);
                        //把字节数组转为流对象
                        MemoryStream stream = new MemoryStream(Bytes);
                        //往当前行，第1列插入条形码
                        sheet.Pictures.Add(RowIndex, 0, stream);
                    }
                    // The right barcode appears only when a second number exists for this row;
                    // with 5 numbers, the third row gets only the left barcode.
                    if (i * 2 + 2 <= ExpressCollection.Count)//因为通过了Math..Ceil 进位后结果(必然)大于两个单号的基数，所以用过滤条件②
                    {
                        //生成条码
                        byte[] Bytes = GetBarcode(65, 260, BarcodeLib.TYPE.CODE128, ExpressCollection[i * 2 + 1]);
                        //把字节数组转为流对象
                        MemoryStream stream = new MemoryStream(Bytes);
                        //往当前行，第6列插入条形码
                        sheet.Pictures.Add(RowIndex, 5, stream);
                    }
                    RowIndex++;
                }
                //获取文件名扩展名
                string filename = Path.GetFileName(ExportPath);
                string extension = Path.GetExtension(ExportPath);
                // The spreadsheet is saved beside the export path with an .xlsx extension, and the
                // PDF is made from that file.
                String target = ExportPath.Replace(extension, ".xlsx");
                //设置xlsx（excel 2007以上版本以后缀名是xlsx，2003版以前的是xls）为默认类型，这样再保存就不用指定文件格式类型，直接保存就和透传的一致啰
                workbook.Save(target);
                TranferExcelToPDF(target);
                result = true;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return result;
        }
        #endregion
    }
}
