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
    public class ExcelHeper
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
            dHeight = originalImage.Height;
            dWidth = originalImage.Width;
            // Both the target size and tem_size come from the source image, so both branches give
            // the source dimensions. For example, 800x600 gives newWidth 800 and newHeight 600.
            // The result is a full-size copy, not a smaller one.
            if (tem_size.Width > dHeight || tem_size.Width > dWidth)
            {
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
            g.Clear(System.Drawing.Color.WhiteSmoke);
            g.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
            g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;

            // The offsets centre the drawn image on the canvas. With equal sizes they are (0,0).
            g.DrawImage(originalImage, new System.Drawing.Rectangle((dWidth - newWidth) / 2, (dHeight - newHeight) / 2, newWidth, newHeight), 0, 0, originalImage.Width, originalImage.Height, System.Drawing.GraphicsUnit.Pixel);
            g.Dispose();
            ////以下代码为保存图片时，设置压缩质量
            System.Drawing.Imaging.EncoderParameters encoderParams = new System.Drawing.Imaging.EncoderParameters();
            // The JPEG quality parameter takes an array of longs. 100 is the top of the 0–100
            // scale, so this trades file size for fidelity.
            long[] quality = new long[1];
            quality[0] = flag;
            System.Drawing.Imaging.EncoderParameter encoderParam = new System.Drawing.Imaging.EncoderParameter(System.Drawing.Imaging.Encoder.Quality, quality);
            encoderParams.Param[0] = encoderParam;
            try
            {
                //获得包含有关内置图像编码解码器的信息的ImageCodecInfo 对象。
                System.Drawing.Imaging.ImageCodecInfo[] arrayICI = System.Drawing.Imaging.ImageCodecInfo.GetImageEncoders();
                System.Drawing.Imaging.ImageCodecInfo jpegICI = null;
                for (int x = 0; x < arrayICI.Length; x++)
                {
                    // The match is on the encoder's FormatDescription text. If no encoder reports
                    // "JPEG", the image is saved in the source's own format instead of being
                    // re-encoded.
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
                    newImage.Save(dFile, thisFormat);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                // The source file stays locked by Image.FromFile until this dispose runs, so it
                // must run even when saving fails.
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
                        // StorageDate must hold at least 10 characters. Only the leading date part
                        // is kept, and a shorter value throws.
                        dr["StorageDate"] = containerSendModels.SendWayBillCollection[i].StorageDate.Substring(0, 10);
                        dr["GoodsNatureName"] = containerSendModels.SendWayBillCollection[i].GoodsNatureName;
                        dr["GoodsName"] = containerSendModels.SendWayBillCollection[i].GoodsName;
                        dr["QTY"] = containerSendModels.SendWayBillCollection[i].QTY;
                        // A null or non-positive weight is shown as a blank cell. Line 154 still
                        // adds it to the total, with null counting as 0.
                        dr["Weight"] = (containerSendModels.SendWayBillCollection[i].Weight ?? 0) > 0 ? containerSendModels.SendWayBillCollection[i].Weight.ToString() : "";
                        dr["Volume"] = containerSendModels.SendWayBillCollection[i].Volume;

                        // QTY, Volume and Weight must be null or numeric. Convert turns null into
                        // 0 and throws on other text.
                        QTYAll += Convert.ToInt32(containerSendModels.SendWayBillCollection[i].QTY);
                        VolumeAll += Convert.ToDecimal(containerSendModels.SendWayBillCollection[i].Volume);
                        WeightAll += Convert.ToDecimal(containerSendModels.SendWayBillCollection[i].Weight);
                        dt.Rows.Add(dr);

                    }
                }

                NONumAll = containerSendModels.SendWayBillCollection.Count;

                // "A2" is zero-based row 1, so N waybills fill rows 1..N. Totals go at row N+2,
                // which leaves one template row between them. For example, with 3 waybills, data
                // is in rows 1–3 and totals in row 5.
                ws.Cells.ImportDataTable(dt, false, "A2");
                // Columns 5, 6 and 7 are QTY, Weight and Volume in the DataTable column order
                // (Number=0 … Volume=7). Reordering the columns means changing these indexes too.
                ws.Cells[2 + NONumAll, 5].PutValue(QTYAll);
                ws.Cells[2 + NONumAll, 7].PutValue(VolumeAll);
                ws.Cells[2 + NONumAll, 6].PutValue(WeightAll);

                string TempId = System.IO.Path.GetFileName(ExportPath);

                string FileExtension = System.IO.Path.GetExtension(ExportPath);
                // This swaps every occurrence of the extension text in the path, not just the
                // suffix. ExportPath needs an extension, because Replace with an empty oldValue
                // throws.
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
                // The header row spans the first 11 columns, and the text is written into the
                // top-left cell of the merge.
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

                // NONumAll starts at 1, so the sequence number in the No column is one-based. It
                // is then reused as the row count for placing totals.
                int NONumAll = 1;
                int QTYAll = 0;
                decimal VolumeAll = 0.00M;
                decimal WeightAll = 0.00M;
                if (containerSendModels.SendWayBillCollection.Count > 0)
                {
                    for (int i = 0; i < containerSendModels.SendWayBillCollection.Count; i++)
                    {
                        DataRow dr = dt.NewRow();
                        // DataTable column lookup ignores case when the name is unique, so "NO"
                        // resolves to the "No" column.
                        dr["NO"] = i + NONumAll;
                        dr["Number"] = containerSendModels.SendWayBillCollection[i].Number;
                        dr["ShippingMarksNumber"] = containerSendModels.SendWayBillCollection[i].ShippingMarksNumber;
                        dr["QTY"] = containerSendModels.SendWayBillCollection[i].QTY;
                        dr["GoodsName"] = containerSendModels.SendWayBillCollection[i].GoodsName;
                        dr["Volume"] = containerSendModels.SendWayBillCollection[i].Volume;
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

                // Data starts at zero-based row 2 ("A3"), and totals go at row N+3. Columns 3, 4
                // and 6 are Volume, QTY and Weight in this table's column order.
                ws.Cells.ImportDataTable(dt, false, "A3");
                ws.Cells[3 + NONumAll, 4].PutValue(QTYAll);
                // "0.###" drops trailing zeros and keeps up to three decimals. For example, 12.500
                // is written as "12.5".
                ws.Cells[3 + NONumAll, 3].PutValue(VolumeAll.ToString("0.###"));
                ws.Cells[3 + NONumAll, 6].PutValue(WeightAll.ToString("0.###"));

                string TempId = System.IO.Path.GetFileName(ExportPath);

                string FileExtension = System.IO.Path.GetExtension(ExportPath);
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
        /// <param name="sendWaybillModels">清单导出</param>
        /// <returns></returns>
        public static string PrintCommercialInvoiceList(UserSession userSession, string TemplatePath, string ExportPath, List<SendWaybillModel> sendWaybillModels)
        {
            string exportFileName = "";
            try
            {
                Workbook wb = new Workbook(TemplatePath);

                //复制模板工作表，每个运单一张
                if (sendWaybillModels.Count > 0)
                {
                    // Sheet 1 is the per-waybill template. It already serves the first waybill, so
                    // N waybills need N-1 copies, and AddCopy appends them so waybill j lands on
                    // sheet j+1. With no waybills, the template sheet is removed instead.
                    for (int i = 1; i < sendWaybillModels.Count; i++)
                    {
                        int IndexWorkSheet = wb.Worksheets.AddCopy(1);
                    }
                }
                else
                {
                    wb.Worksheets.RemoveAt(1);
                }

                if (sendWaybillModels.Count > 0)
                {
                    for (int j = 0; j < sendWaybillModels.Count; j++)
                    {
                        //这个是要操作的工作表
                        Worksheet ws = wb.Worksheets[j + 1];

                        // This truncates the caller's model in place, not a local copy.
                        if (sendWaybillModels[j].ShippingMarksNumber != null && sendWaybillModels[j].ShippingMarksNumber.Length > 28)
                        {
                            sendWaybillModels[j].ShippingMarksNumber = sendWaybillModels[j].ShippingMarksNumber.Substring(0, 28);
                        }

                        // Truncating to 28 leaves room for the "(n)" suffix within the
                        // 31-character sheet-name limit for single-digit n. The suffix keeps names
                        // distinct when shipping marks repeat.
                        ws.Name = (sendWaybillModels[j].ShippingMarksNumber == null ? "唛头" : sendWaybillModels[j].ShippingMarksNumber) + '(' + (j + 1) + ')';

                        string ShippingMarksNumber = sendWaybillModels[j].ShippingMarksNumber;

                        string LoadingDate = sendWaybillModels[j].LoadingDate;
                        if (!string.IsNullOrEmpty(LoadingDate))
                        {
                            // Dash and slash separators are removed so the date becomes digits
                            // only. InsideNO is then appended, and the result goes into the header
                            // cell at (2,6).
                            LoadingDate = LoadingDate.Replace("-", "").Replace("/", "");
                            LoadingDate += sendWaybillModels[j].InsideNO;
                        }

                        string Address = sendWaybillModels[j].Address;
                        string UEN = sendWaybillModels[j].UEN + sendWaybillModels[j].CompanyName;
                        // QTY must be null or numeric. Null gives 0. The same rule applies to the
                        // four fee fields, which are summed into TotalMoney.
                        int QTY = Convert.ToInt32(sendWaybillModels[j].QTY);

                        decimal De = Convert.ToDecimal(sendWaybillModels[j].Freight);//运费
                        decimal Cu = Convert.ToDecimal(sendWaybillModels[j].CustomsClearanceFee);//清关费
                        decimal Tax = Convert.ToDecimal(sendWaybillModels[j].Tax);//税金
                        decimal Other = Convert.ToDecimal(sendWaybillModels[j].OtherFee);//其他意外的费用
                        decimal TotalMoney = De + Cu + Tax + Other;

                        ws.Cells[1, 1].PutValue(sendWaybillModels[j].InsideNO);
                        ws.Cells[1, 6].PutValue(sendWaybillModels[j].LoadingDate);
                        ws.Cells[2, 1].PutValue(ShippingMarksNumber);
                        ws.Cells[2, 6].PutValue(LoadingDate);
                        ws.Cells[3, 1].PutValue(Address);
                        ws.Cells[3, 6].PutValue(UEN);
                        ws.Cells[4, 6].PutValue(QTY);

                        string IsSeparateCustomsClearance = "";
                        // Only the codes "0", "1" and "2" produce text. Any other value leaves the
                        // cell empty. Code "1" also turns the cell font and the sheet tab red.
                        if (sendWaybillModels[j].IsSeparateCustomsClearance == "0")
                        {
                            IsSeparateCustomsClearance = "不需要单独清关";
                        }
                        else if (sendWaybillModels[j].IsSeparateCustomsClearance == "1")
                        {
                            Aspose.Cells.Style styRed;
                            IsSeparateCustomsClearance = "单独清关" + "(UEN:" + sendWaybillModels[j].UEN + ",公司:" + sendWaybillModels[j].UENCOMPANY + ")";
                            styRed = ws.Cells[4, 1].GetStyle();
                            styRed.Font.Color = Color.Red;
                            ws.Cells[4, 1].SetStyle(styRed);
                            ws.TabColor = Color.Red;
                        }
                        else if (sendWaybillModels[j].IsSeparateCustomsClearance == "2")
                        {
                            IsSeparateCustomsClearance = "请跟客户确认是否单独清关";
                        }

                        ws.Cells[4, 1].PutValue(IsSeparateCustomsClearance);

                        // The symbols are wrapped in parentheses on the caller's models. Running
                        // this twice on the same list would wrap them twice.
                        if (string.IsNullOrEmpty(sendWaybillModels[j].XFSYFSysbol))
                            sendWaybillModels[j].XFSYFSysbol = "";
                        else
                            sendWaybillModels[j].XFSYFSysbol = "(" + sendWaybillModels[j].XFSYFSysbol + ")";

                        if (string.IsNullOrEmpty(sendWaybillModels[j].YFSysbol))
                            sendWaybillModels[j].YFSysbol = "";
                        else
                            sendWaybillModels[j].YFSysbol = "(" + sendWaybillModels[j].YFSysbol + ")";

                        if (string.IsNullOrEmpty(sendWaybillModels[j].QGFSysbol))
                            sendWaybillModels[j].QGFSysbol = "";
                        else
                            sendWaybillModels[j].QGFSysbol = "(" + sendWaybillModels[j].QGFSysbol + ")";


                        ws.Cells[5, 0].PutValue("费用 \n " + sendWaybillModels[j].XFSYFSysbol);
                        // The red style is copied from cell (5,2) before that cell is written. It
                        // is then applied only to amounts greater than zero, so zero fees keep the
                        // template's look.
                        Aspose.Cells.Style styRedRed = ws.Cells[5, 2].GetStyle();
                        styRedRed.Font.Color = Color.Red;
                        // Each fee cell holds a label, a line break and the amount with two
                        // decimals. The cell needs wrap text in the template to show on two lines.
                        ws.Cells[5, 1].PutValue("GST:" + sendWaybillModels[j].XFSYFSysbol + " \n " + Tax.ToString("0.00"));
                        if (Tax > 0)
                        {
                            ws.Cells[5, 1].SetStyle(styRedRed);
                        }

                        ws.Cells[5, 2].PutValue("Carriage:" + sendWaybillModels[j].YFSysbol + " \n " + De.ToString("0.00"));
                        if (De > 0)
                        {
                            ws.Cells[5, 2].SetStyle(styRedRed);
                        }

                        ws.Cells[5, 3].PutValue("Permit:" + sendWaybillModels[j].QGFSysbol + " \n " + Cu.ToString("0.00"));
                        if (Cu > 0)
                        {
                            ws.Cells[5, 3].SetStyle(styRedRed);
                        }

                        ws.Cells[5, 4].PutValue("Other Fee:" + sendWaybillModels[j].YFSysbol + " \n " + Other.ToString("0.00"));
                        if (Other > 0)
                        {
                            ws.Cells[5, 4].SetStyle(styRedRed);
                        }

                        ws.Cells[5, 5].PutValue("总金额 \n " + sendWaybillModels[j].XFSYFSysbol);
                        ws.Cells[5, 6].PutValue(TotalMoney.ToString("0.00"));
                        if (TotalMoney > 0)
                        {
                            ws.Cells[5, 6].SetStyle(styRedRed);
                        }

                        DataTable dt = new DataTable();
                        dt.Columns.Add("seq", typeof(string));
                        dt.Columns.Add("DeclareName", typeof(string));
                        dt.Columns.Add("QTY", typeof(string));
                        dt.Columns.Add("Price", typeof(string));
                        dt.Columns.Add("Amount", typeof(string));
                        dt.Columns.Add("Weight", typeof(string));
                        dt.Columns.Add("Remarks", typeof(string));

                        int QTYAll = 0;
                        decimal declareExAmountAll = 0.00M;
                        string Categery = "";
                        // An empty DeclareCollection still imports an empty table, and totals of 0
                        // are written at row 8.
                        if (sendWaybillModels[j].DeclareCollection.Count > 0)
                        {
                            for (int i = 0; i < sendWaybillModels[j].DeclareCollection.Count; i++)
                            {
                                DataRow dr = dt.NewRow();
                                dr["seq"] = i + 1;
                                dr["DeclareName"] = sendWaybillModels[j].DeclareCollection[i].DeclareName;
                                dr["QTY"] = sendWaybillModels[j].DeclareCollection[i].QTY;
                                // Price and Amount must be null or numeric. Null is shown as
                                // "0.00".
                                dr["Price"] = Convert.ToDecimal(sendWaybillModels[j].DeclareCollection[i].Price).ToString("0.00");
                                dr["Amount"] = Convert.ToDecimal(sendWaybillModels[j].DeclareCollection[i].Amount).ToString("0.00");
                                dr["Weight"] = "";
                                dr["Remarks"] = "";


                                QTYAll += Convert.ToInt32(sendWaybillModels[j].DeclareCollection[i].QTY);
                                declareExAmountAll += Convert.ToDecimal(sendWaybillModels[j].DeclareCollection[i].Amount);

                                // The currency label is taken from the first declared item, and
                                // later items are not checked. A null first value is never
                                // replaced, and it prints as an empty label.
                                if (Categery == "") { Categery = sendWaybillModels[j].DeclareCollection[i].CurrencyName; }

                                dt.Rows.Add(dr);
                            }
                        }

                        ws.Cells[6, 3].PutValue("单价 \n UNIT PRICE(" + Categery + ")");
                        ws.Cells[6, 4].PutValue("金额 \n TOTAL(" + Categery + ")");

                        int NONumAll = sendWaybillModels[j].DeclareCollection.Count;

                        // Items fill zero-based rows 7..N+6 from "A8". Totals go at row N+8, one
                        // row below the last item.
                        ws.Cells.ImportDataTable(dt, false, "A8");
                        ws.Cells[8 + NONumAll, 2].PutValue(QTYAll);
                        ws.Cells[8 + NONumAll, 4].PutValue(declareExAmountAll.ToString("0.00"));
                    }
                }

                string TempId = System.IO.Path.GetFileName(ExportPath);

                string FileExtension = System.IO.Path.GetExtension(ExportPath);
                exportFileName = ExportPath.Replace(FileExtension, ".xlsx");
                //删掉原来的模板
                wb.Worksheets.RemoveAt(0);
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
        /// <param name="sendWaybillModels">清单导出</param>
        /// <returns></returns>
        public static string PrintCommercialInvoiceList_XC(UserSession userSession, string TemplatePath, string ExportPath, List<SendWaybillModel> sendWaybillModels, List<SendWaybillModel> sendWaybillModels_i)
        {
            string exportFileName = "";
            try
            {
                Workbook wb = new Workbook(TemplatePath);

                if (sendWaybillModels.Count > 0)
                {
                    for (int i = 1; i < sendWaybillModels.Count; i++)
                    {
                        int IndexWorkSheet = wb.Worksheets.AddCopy(1);
                    }
                }
                else
                {
                    wb.Worksheets.RemoveAt(1);
                }

                Aspose.Cells.Style style_2 = null;
                // The style is registered in the workbook once and shared by every subtotal and
                // summary row below.
                int index = wb.Styles.Add();
                style_2 = wb.Styles[index];
                style_2.Font.Color = Color.Black;//文字颜色
                style_2.Font.Size = 18;//文字大小
                style_2.ForegroundColor = System.Drawing.Color.Yellow; //背景颜色
                style_2.Pattern = BackgroundType.Solid;
                style_2.Font.IsBold = true;//字体加粗
                style_2.HorizontalAlignment = TextAlignmentType.Center;//文字居中
                style_2.Borders[BorderType.LeftBorder].LineStyle = CellBorderType.Thin; //在边界添加实线
                style_2.Borders[BorderType.RightBorder].LineStyle = CellBorderType.Thin; //在边界添加实线
                style_2.Borders[BorderType.TopBorder].LineStyle = CellBorderType.Thin;//在边界添加实线
                style_2.Borders[BorderType.BottomBorder].LineStyle = CellBorderType.Thin; //在边界添加实线

                //INSIDE
                if (sendWaybillModels_i.Count > 0)
                {
                    Worksheet ws = wb.Worksheets[0];
                    // The sheet name and the header values come from the first row. All rows are
                    // expected to share InsideNO, LoadingDate and CurrencyNumber.
                    ws.Name = sendWaybillModels_i[0].InsideNO;
                    ws.Cells[1, 1].PutValue(sendWaybillModels_i[0].InsideNO);
                    ws.Cells[1, 7].PutValue(sendWaybillModels_i[0].LoadingDate);
                    ws.Cells[2, 5].PutValue(string.Format("单价  \r\n UNIT PRICE({0})", sendWaybillModels_i[0].CurrencyNumber));
                    ws.Cells[2, 6].PutValue(string.Format("金额 \r\nTOTAL({0})", sendWaybillModels_i[0].CurrencyNumber));


                    System.Data.DataTable dt = new System.Data.DataTable();
                    dt.Columns.Add("ShippingMarksNumber", typeof(string));
                    dt.Columns.Add("GoodsName", typeof(string));
                    dt.Columns.Add("OuterPackages", typeof(string));
                    dt.Columns.Add("QTY", typeof(string));
                    dt.Columns.Add("Price", typeof(string));
                    dt.Columns.Add("Amount", typeof(string));
                    dt.Columns.Add("Weight", typeof(string));
                    dt.Columns.Add("Remarks", typeof(string));

                    int NONumAll = 1;
                    int QTYAll = 0;
                    decimal AmountAll = 0.00M;

                    int QTYAll1 = 0;
                    decimal AmountAll1 = 0.00M;
                    string str = "";

                    List<int> ShowCol = new List<int>();

                    int CollNum = -1;
                    if (sendWaybillModels_i.Count > 0)
                    {
                        // Rows must arrive ordered by ShippingMarksNumber. A subtotal row is
                        // inserted whenever the mark changes, so an unsorted list splits one mark
                        // into several groups.
                        for (int i = 0; i < sendWaybillModels_i.Count; i++)
                        {
                            // At a mark change, the subtotal describes the previous group. That is
                            // why it reads row i-1 before str moves to the new mark.
                            if (i >= 1 && sendWaybillModels_i[i].ShippingMarksNumber != str)
                            {
                                DataRow drr = dt.NewRow();
                                drr["ShippingMarksNumber"] = sendWaybillModels_i[i - 1].ShippingMarksNumber;
                                drr["OuterPackages"] = sendWaybillModels_i[i - 1].QTY;
                                drr["QTY"] = QTYAll1;
                                // The subtotal cell joins the amount and the currency text. For
                                // example, 120.50 and USD give "120.50USD".
                                drr["Amount"] = AmountAll1 + sendWaybillModels_i[i - 1].CurrencyNumber;
                                drr["Remarks"] = AmountAll1 + sendWaybillModels_i[i - 1].Remarks;

                                // ShowCol holds each subtotal's zero-based row index in the table.
                                // CollNum starts at -1 so that i+CollNum is one less than that
                                // index, and the +4 at line 604 makes up for it. For example, 3
                                // items of one mark put their subtotal at table index 3, stored as
                                // 2, and styled at sheet row 6, which is "A4" (row 3) plus 3.
                                ShowCol.Add(i + CollNum);
                                CollNum += 1;

                                AmountAll1 = 0.00M;
                                QTYAll1 = 0;
                                dt.Rows.Add(drr);
                            }
                            str = sendWaybillModels_i[i].ShippingMarksNumber;

                            DataRow dr = dt.NewRow();
                            dr["ShippingMarksNumber"] = sendWaybillModels_i[i].ShippingMarksNumber;
                            dr["GoodsName"] = sendWaybillModels_i[i].DeclareName;
                            dr["OuterPackages"] = sendWaybillModels_i[i].OutQTY;
                            dr["Price"] = sendWaybillModels_i[i].Price;
                            dr["QTY"] = sendWaybillModels_i[i].DeclareQTY;
                            dr["Amount"] = Math.Round(Convert.ToDecimal(sendWaybillModels_i[i].Amount), 2);
                            dr["Weight"] = "";
                            dr["Remarks"] = "";

                            QTYAll += Convert.ToInt32(sendWaybillModels_i[i].DeclareQTY);
                            AmountAll += Convert.ToDecimal(sendWaybillModels_i[i].Amount);

                            QTYAll1 += Convert.ToInt32(sendWaybillModels_i[i].DeclareQTY);
                            // Each amount is rounded to 2 places before it is added to the group
                            // subtotal. AmountAll sums the unrounded values.
                            AmountAll1 += Math.Round(Convert.ToDecimal(sendWaybillModels_i[i].Amount), 2);


                            dt.Rows.Add(dr);

                            // The last group has no following mark change, so its subtotal is
                            // added here after its final item. CollNum+1 matches the index rule at
                            // line 556.
                            if (i == (sendWaybillModels_i.Count - 1))
                            {
                                DataRow dr1 = dt.NewRow();
                                dr1["ShippingMarksNumber"] = sendWaybillModels_i[i].ShippingMarksNumber;
                                dr1["OuterPackages"] = sendWaybillModels_i[i].QTY;
                                dr1["QTY"] = QTYAll1;
                                dr1["Amount"] = AmountAll1 + sendWaybillModels_i[i].CurrencyNumber;
                                dr1["Remarks"] = AmountAll1 + sendWaybillModels_i[i].Remarks;


                                ShowCol.Add(i + CollNum + 1);
                                dt.Rows.Add(dr1);
                            }
                        }
                    }

                    NONumAll = sendWaybillModels_i.Count;
                    ws.Cells.ImportDataTable(dt, false, "A4");
                    for (int i = 0; i < ShowCol.Count; i++)
                    {
                        // Only columns 0–6 take the highlight. Column 7 (Remarks) keeps the
                        // template style.
                        ws.Cells[4 + ShowCol[i], 0].SetStyle(style_2);
                        ws.Cells[4 + ShowCol[i], 1].SetStyle(style_2);
                        ws.Cells[4 + ShowCol[i], 2].SetStyle(style_2);
                        ws.Cells[4 + ShowCol[i], 3].SetStyle(style_2);
                        ws.Cells[4 + ShowCol[i], 4].SetStyle(style_2);
                        ws.Cells[4 + ShowCol[i], 5].SetStyle(style_2);
                        ws.Cells[4 + ShowCol[i], 6].SetStyle(style_2);
                    }
                }

                if (sendWaybillModels.Count > 0)
                {
                    for (int j = 0; j < sendWaybillModels.Count; j++)
                    {
                        Worksheet ws = wb.Worksheets[j + 1];
                        // Sheet names here have no index suffix or length cap. A null mark uses a
                        // fixed placeholder name.
                        ws.Name = sendWaybillModels[j].ShippingMarksNumber == null ? "客户" : sendWaybillModels[j].ShippingMarksNumber;

                        ws.Cells[1, 1].PutValue(sendWaybillModels[j].InsideNO);
                        ws.Cells[1, 6].PutValue(sendWaybillModels[j].LoadingDate);
                        ws.Cells[2, 1].PutValue(sendWaybillModels[j].ShippingMarksNumber);
                        ws.Cells[6, 3].PutValue(string.Format("单价  \r\n UNIT PRICE({0})", sendWaybillModels[j].CurrencyNumber));
                        ws.Cells[6, 4].PutValue(string.Format("金额 \r\nTOTAL({0})", sendWaybillModels[j].CurrencyNumber));

                        ws.Cells[3, 1].PutValue(sendWaybillModels[j].ShipAddress);
                        ws.Cells[3, 6].PutValue(sendWaybillModels[j].UEN + "  " + sendWaybillModels[j].CompanyName);
                        ws.Cells[4, 6].PutValue(sendWaybillModels[j].QTY);
                        ws.Cells[5, 1].PutValue(sendWaybillModels[j].Remarks);

                        DataTable dt = new DataTable();
                        dt.Columns.Add("No", typeof(string));
                        dt.Columns.Add("GoodsName", typeof(string));
                        dt.Columns.Add("QTY", typeof(string));
                        dt.Columns.Add("Price", typeof(string));
                        dt.Columns.Add("Amount", typeof(string));
                        dt.Columns.Add("Weight", typeof(string));
                        dt.Columns.Add("Remarks", typeof(string));

                        int NONumAll = 1;
                        int QTYAll = 0;
                        decimal PriceAll = 0.00M;

                        int QTYAll1 = 0;
                        decimal PriceAll1 = 0.00M;

                        List<int> ShowCol = new List<int>();

                        if (sendWaybillModels[j].DeclareCollection.Count > 0)
                        {
                            for (int i = 0; i < sendWaybillModels[j].DeclareCollection.Count; i++)
                            {
                                DataRow dr = dt.NewRow();
                                dr["NO"] = i + NONumAll;
                                dr["GoodsName"] = sendWaybillModels[j].DeclareCollection[i].DeclareName;
                                dr["Price"] = sendWaybillModels[j].DeclareCollection[i].Price;
                                dr["QTY"] = sendWaybillModels[j].DeclareCollection[i].QTY;
                                // Amount.Value requires a non-null Amount on every declared item.
                                // A null Amount throws here.
                                dr["Amount"] = Math.Round(sendWaybillModels[j].DeclareCollection[i].Amount.Value, 2);
                                dr["Weight"] = "";
                                dr["Remarks"] = "";

                                QTYAll += Convert.ToInt32(sendWaybillModels[j].DeclareCollection[i].QTY);
                                PriceAll += Convert.ToDecimal(sendWaybillModels[j].DeclareCollection[i].Amount);

                                QTYAll1 += Convert.ToInt32(sendWaybillModels[j].DeclareCollection[i].QTY);
                                PriceAll1 += Math.Round(Convert.ToDecimal(sendWaybillModels[j].DeclareCollection[i].Amount), 2);

                                dt.Rows.Add(dr);

                                // The summary row is added after the last item, so an empty
                                // collection gets no summary row.
                                if (i == (sendWaybillModels[j].DeclareCollection.Count - 1))
                                {
                                    DataRow dr1 = dt.NewRow();

                                    dr1["GoodsName"] = "汇总";
                                    dr1["QTY"] = QTYAll1;
                                    dr1["Amount"] = PriceAll1;

                                    dt.Rows.Add(dr1);
                                }
                            }
                        }

                        NONumAll = sendWaybillModels[j].DeclareCollection.Count;

                        ws.Cells.ImportDataTable(dt, false, "A8");
                        // Items fill zero-based rows 7..N+6 from "A8", and the summary is at row
                        // N+7, which is 8+N-1. With no items, this styles row 7 even though it has
                        // no summary.
                        ws.Cells[8 + NONumAll - 1, 1].SetStyle(style_2);
                        ws.Cells[8 + NONumAll - 1, 2].SetStyle(style_2);
                        ws.Cells[8 + NONumAll - 1, 3].SetStyle(style_2);
                        ws.Cells[8 + NONumAll - 1, 4].SetStyle(style_2);
                    }
                }

                string TempId = System.IO.Path.GetFileName(ExportPath);

                string FileExtension = System.IO.Path.GetExtension(ExportPath);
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
