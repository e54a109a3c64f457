/*
 * Builds two Excel exports for a container load with Aspose.Cells and re-encodes images through
 * System.Drawing. Each export opens a template workbook and copies the load's waybills row by row
 * into a DataTable, summing quantity, volume and weight as it goes. It then imports the table into
 * the first worksheet at a fixed cell, writes the totals below the data and saves the workbook as
 * .xlsx. The image method redraws a picture onto a new bitmap and saves it as JPEG at quality 100
 * when a JPEG encoder is found. The methods share no state.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using MIROVIA.Services.YN.Library;
using MIROVIA.Services.YN.Model;

using Aspose.Cells;
using System.Drawing;
using System.Drawing.Imaging;

using System.IO;
using System.Drawing.Drawing2D;

namespace MIROVIA.Services.YN.Library
{
    public partial class ExcelHeper
    {
        /// <summary>
        /// 制作缩略图方法
        /// </summary>
        /// <param name="sFile">图片地址</param>
        /// <param name="dFile">保存后的地址</param>
        public static void GetPicThumbnail(string sFile, string dFile)
        {
            int dHeight =0; //缩略图高
            int dWidth =0; //缩略图宽
            int flag = 100; //质量
            System.Drawing.Image originalImage = System.Drawing.Image.FromFile(sFile);
            System.Drawing.Imaging.ImageFormat thisFormat = originalImage.RawFormat;
            int newWidth = 0;
            int newHeight = 0;
            System.Drawing.Size tem_size = new System.Drawing.Size(originalImage.Width, originalImage.Height);
            // The target box is set to the source's own size, so the fit below keeps the original
            // dimensions. For 800x600, Width 800 > Height 600 enters the branch, but 800*600 is
            // not greater than 600*800, so newHeight becomes 600 and newWidth becomes 800*600/600
            // = 800.
            dHeight = originalImage.Height;
            dWidth = originalImage.Width;
            if (tem_size.Width > dHeight || tem_size.Width > dWidth)
            {
                // Compares the aspect ratios by cross-multiplying, which avoids integer division
                // before the comparison.
                if ((tem_size.Width * dHeight) > (tem_size.Height * dWidth))
                {
                    newWidth = dWidth;
                    newHeight = (dWidth * tem_size.Height) / tem_size.Width;
                }
                else
                {
                    newHeight = dHeight;
                    newWidth = (tem_size.Width * dHeight) / tem_size.Height;
                }
            }
            else
            {
                newWidth = tem_size.Width;
                newHeight = tem_size.Height;
            }
            ////高质量压缩图片
            System.Drawing.Bitmap newImage = new System.Drawing.Bitmap(dWidth, dHeight);
            System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(newImage);
            // The fill colour shows only where the drawn image does not cover the bitmap.
            g.Clear(System.Drawing.Color.WhiteSmoke);
            g.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
            g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;

            // Centres the scaled image in the bitmap. When newWidth equals dWidth and newHeight
            // equals dHeight, both offsets are 0 and the whole source rectangle is stretched over
            // the full bitmap.
            g.DrawImage(originalImage, new System.Drawing.Rectangle((dWidth - newWidth) / 2, (dHeight - newHeight) / 2, newWidth, newHeight), 0, 0, originalImage.Width, originalImage.Height, System.Drawing.GraphicsUnit.Pixel);
            g.Dispose();
            ////以下代码为保存图片时，设置压缩质量
            System.Drawing.Imaging.EncoderParameters encoderParams = new System.Drawing.Imaging.EncoderParameters();
            long[] quality = new long[1];
            // 100 is the top of the JPEG quality scale, so the encoder applies the least
            // compression.
            quality[0] = flag;
            System.Drawing.Imaging.EncoderParameter encoderParam = new System.Drawing.Imaging.EncoderParameter(System.Drawing.Imaging.Encoder.Quality, quality);
            encoderParams.Param[0] = encoderParam;
            try
            {
                //获得包含有关内置图像编码解码器的信息的ImageCodecInfo 对象。
                System.Drawing.Imaging.ImageCodecInfo[] arrayICI = System.Drawing.Imaging.ImageCodecInfo.GetImageEncoders();
                System.Drawing.Imaging.ImageCodecInfo jpegICI = null;
                // Takes the first encoder whose FormatDescription is exactly "JPEG". The Equals
                // comparison is case-sensitive.
                for (int x = 0; x < arrayICI.Length; x++)
                {
                    if (arrayICI[x].FormatDescription.Equals("JPEG"))
                    {
                        jpegICI = arrayICI[x];
                        break;
                    }
                }
                if (jpegICI != null)
                {
                    newImage.Save(dFile, jpegICI, encoderParams);
                }
                else
                {
                    // Without a JPEG encoder, the bitmap is saved in the source image's format and
                    // the quality parameter is not used.
                    newImage.Save(dFile, thisFormat);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                // Releasing the source also releases the lock that Image.FromFile holds on sFile.
                // Both images are freed here even when Save throws.
                originalImage.Dispose();
                newImage.Dispose();
            }
        }

        /// <summary>
        /// Export Excel
        /// </summary>
        /// <param name="userSession">登录信息</param>
        /// <param name="TemplatePath">模板路径</param>
        /// <param name="ExportPath">导出路径</param>
        /// <param name="containerSendModels">装柜表</param>
        /// <returns></returns>
        public static string PrintCountingCabinetList_LK(UserSession userSession, string TemplatePath, string ExportPath, ContainerSendModel containerSendModels)
        {
            string exportFileName = "";
            try
            {
                // The template supplies layout and headers. Only its first sheet is filled.
                Workbook wb = new Workbook(TemplatePath);

                Worksheet ws = wb.Worksheets[0];

                System.Data.DataTable dt = new System.Data.DataTable();
                dt.Columns.Add("Number", typeof(string));
                dt.Columns.Add("ShippingMarksNumber", typeof(string));
                dt.Columns.Add("StorageDate", typeof(string));
                dt.Columns.Add("GoodsNatureName", typeof(string));
                dt.Columns.Add("GoodsName", typeof(string));
                dt.Columns.Add("QTY", typeof(string));
                dt.Columns.Add("Weight", typeof(string));
                dt.Columns.Add("Volume", typeof(string));

                int NONumAll = 1;
                int QTYAll = 0;
                decimal VolumeAll = 0.00M;
                decimal WeightAll = 0.00M;
                if (containerSendModels.SendWayBillCollection.Count > 0)
                {
                    for (int i = 0; i < containerSendModels.SendWayBillCollection.Count; i++)
                    {
                        DataRow dr = dt.NewRow();
                        dr["Number"] = containerSendModels.SendWayBillCollection[i].Number;
                        dr["ShippingMarksNumber"] = containerSendModels.SendWayBillCollection[i].ShippingMarksNumber;
                        // Keeps the first ten characters of StorageDate. A shorter string makes
                        // Substring throw, and the whole export fails.
                        dr["StorageDate"] = containerSendModels.SendWayBillCollection[i].StorageDate.Substring(0, 10);
                        dr["GoodsNatureName"] = containerSendModels.SendWayBillCollection[i].GoodsNatureName;
                        dr["GoodsName"] = containerSendModels.SendWayBillCollection[i].GoodsName;
                        dr["QTY"] = containerSendModels.SendWayBillCollection[i].QTY;
                        // A null, zero or negative weight leaves the cell blank, but the total
                        // below still adds the value.
                        dr["Weight"] = (containerSendModels.SendWayBillCollection[i].Weight ?? 0) > 0 ? containerSendModels.SendWayBillCollection[i].Weight.ToString() : "";
                        dr["Volume"] = containerSendModels.SendWayBillCollection[i].Volume;

                        // QTY and Volume must convert to numbers, or Convert throws. A null Weight
                        // passes through Convert.ToDecimal(object) as 0.
                        QTYAll += Convert.ToInt32(containerSendModels.SendWayBillCollection[i].QTY);
                        VolumeAll += Convert.ToDecimal(containerSendModels.SendWayBillCollection[i].Volume);
                        WeightAll += Convert.ToDecimal(containerSendModels.SendWayBillCollection[i].Weight);
                        dt.Rows.Add(dr);

                    }
                }

                // The row count fixes where the totals go. An empty collection imports no rows and
                // puts the totals at row index 2.
                NONumAll = containerSendModels.SendWayBillCollection.Count;

                // Imports without a header row, so the first waybill lands in row 2 (index 1),
                // with columns A to H in DataTable column order.
                ws.Cells.ImportDataTable(dt, false, "A2");
                // Zero-based indices 5, 6 and 7 are columns F, G and H, which match QTY, Weight
                // and Volume in the imported table. For example, 3 waybills put the totals at
                // index 5, Excel row 6.
                ws.Cells[2 + NONumAll, 5].PutValue(QTYAll);
                ws.Cells[2 + NONumAll, 7].PutValue(VolumeAll);
                ws.Cells[2 + NONumAll, 6].PutValue(WeightAll);

                string TempId = System.IO.Path.GetFileName(ExportPath);

                string FileExtension = System.IO.Path.GetExtension(ExportPath);
                // Swaps the extension for .xlsx, turning "out.xls" into "out.xlsx". ExportPath
                // needs an extension, because Replace rejects an empty search string. Every
                // occurrence of that text in the path is replaced, not just the last one.
                exportFileName = ExportPath.Replace(FileExtension, ".xlsx");
                wb.Save(exportFileName);
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return exportFileName;
        }

        /// <summary>
        /// Export Excel
        /// </summary>
        /// <param name="userSession">登录信息</param>
        /// <param name="TemplatePath">模板路径</param>
        /// <param name="ExportPath">导出路径</param>
        /// <param name="containerSendModels">装柜表</param>
        /// <returns></returns>
        public static string PrintUnloadingList_MF(UserSession userSession, string TemplatePath, string ExportPath, ContainerSendModel containerSendModels)
        {
            string exportFileName = "";
            try
            {

                Workbook wb = new Workbook(TemplatePath);

                Worksheet ws = wb.Worksheets[0];
                //柜的第一块数据
                string InOutStr = "No:" + containerSendModels.InsideNO + "    " + containerSendModels.LoadingDate + "装柜    柜号：" + containerSendModels.ExternalNO + "    封号：" + containerSendModels.TitleNO;
                // Joins columns A to K of the first row into one cell so the title line spans the
                // sheet.
                ws.Cells.Merge(0, 0, 1, 11);
                ws.Cells[0, 0].PutValue(InOutStr);

                System.Data.DataTable dt = new System.Data.DataTable();
                dt.Columns.Add("No", typeof(string));
                dt.Columns.Add("Number", typeof(string));
                dt.Columns.Add("ShippingMarksNumber", typeof(string));
                dt.Columns.Add("Volume", typeof(string));
                dt.Columns.Add("QTY", typeof(string));
                dt.Columns.Add("GoodsName", typeof(string));
                dt.Columns.Add("Weight", typeof(string));
                dt.Columns.Add("Remarks", typeof(string));
                dt.Columns.Add("StorageDate", typeof(string));
                dt.Columns.Add("Consignees", typeof(string));
                dt.Columns.Add("Tel", typeof(string));
                dt.Columns.Add("Address", typeof(string));

                int NONumAll = 1;
                int QTYAll = 0;
                decimal VolumeAll = 0.00M;
                decimal WeightAll = 0.00M;
                if (containerSendModels.SendWayBillCollection.Count > 0)
                {
                    for (int i = 0; i < containerSendModels.SendWayBillCollection.Count; i++)
                    {
                        DataRow dr = dt.NewRow();
                        // The "NO" key resolves to the "No" column because DataTable column lookup
                        // falls back to a case-insensitive match. NONumAll is still 1 here, so the
                        // rows are numbered from 1.
                        dr["NO"] = i + NONumAll;
                        dr["Number"] = containerSendModels.SendWayBillCollection[i].Number;
                        dr["ShippingMarksNumber"] = containerSendModels.SendWayBillCollection[i].ShippingMarksNumber;
                        dr["QTY"] = containerSendModels.SendWayBillCollection[i].QTY;
                        dr["GoodsName"] = containerSendModels.SendWayBillCollection[i].GoodsName;
                        dr["Volume"] = containerSendModels.SendWayBillCollection[i].Volume;
                        // Unlike the other export, the weight is copied as it stands, so a zero
                        // weight shows as 0 rather than as a blank.
                        dr["Weight"] = containerSendModels.SendWayBillCollection[i].Weight;
                        dr["Remarks"] = containerSendModels.SendWayBillCollection[i].Remarks;
                        dr["StorageDate"] = containerSendModels.SendWayBillCollection[i].StorageDate.Substring(0, 10);
                        dr["Consignees"] = containerSendModels.SendWayBillCollection[i].Consignees;
                        dr["Tel"] = containerSendModels.SendWayBillCollection[i].Tel;
                        dr["Address"] = containerSendModels.SendWayBillCollection[i].Address;

                        QTYAll += Convert.ToInt32(containerSendModels.SendWayBillCollection[i].QTY);
                        VolumeAll += Convert.ToDecimal(containerSendModels.SendWayBillCollection[i].Volume);
                        WeightAll += Convert.ToDecimal(containerSendModels.SendWayBillCollection[i].Weight);
                        dt.Rows.Add(dr);
                    }
                }

                NONumAll = containerSendModels.SendWayBillCollection.Count;

                // Data starts at row 3 (index 2), below the title row and the template's second
                // row.
                ws.Cells.ImportDataTable(dt, false, "A3");
                // Totals go at index 3 + count, so 4 waybills put them at index 7, Excel row 8.
                // Columns E, D and G match QTY, Volume and Weight in this table's order.
                ws.Cells[3 + NONumAll, 4].PutValue(QTYAll);
                // The "0.###" format drops trailing zeros and rounds to three decimals: 12.5000
                // becomes "12.5" and 1.23456 becomes "1.235". The totals are stored as text, not
                // numbers.
                ws.Cells[3 + NONumAll, 3].PutValue(VolumeAll.ToString("0.###"));
                ws.Cells[3 + NONumAll, 6].PutValue(WeightAll.ToString("0.###"));

                string TempId = System.IO.Path.GetFileName(ExportPath);

                string FileExtension = System.IO.Path.GetExtension(ExportPath);
                // Uses the same extension swap as the other export, so ExportPath again needs an
                // extension.
                exportFileName = ExportPath.Replace(FileExtension, ".xlsx");
                wb.Save(exportFileName);
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return exportFileName;
        }


    }
}
