/*
 * Fills Excel templates with Aspose.Cells to produce four printable lists (a container list with
 * pictures, a handover list, an unloading list and per-waybill commercial invoices) and saves each
 * as an .xlsx beside ExportPath. Each method opens the template at TemplatePath and builds a
 * DataTable whose column order mirrors the template's columns, because ImportDataTable writes
 * columns by position. It imports the table at a fixed anchor cell, writes totals at offsets
 * computed from the row count, then saves under ExportPath with its extension swapped for ".xlsx"
 * and returns that path. The methods share no state, and any exception reaches the caller.
 */
using Aspose.Cells;
using Newtonsoft.Json;
using MIROVIA.Services.YN.Library;
using MIROVIA.Services.YN.Model;
using Models = MIROVIA.Services.YN.Model;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;

namespace MIROVIA.Services.YN.DAL
{
    public partial class ExcelHeper
    {
        /// <summary>
        /// 打印到柜清单
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="TemplatePath"></param>
        /// <param name="ExportPath"></param>
        /// <param name="wayBillVolumeModels"></param>
        /// <returns></returns>
        public static string PrintCustomsDeclarationList(UserSession userSession, string TemplatePath, string ExportPath, List<Models.WayBillVolumeModel> wayBillVolumeModels)
        {
            // On success this holds the saved .xlsx path, but inside the picture loop it is reused
            // for the temporary .png path.
            string NewExportPath = "";
            try
            {
                // Only the first worksheet of the template is filled.
                Workbook workbook = new Workbook(TemplatePath);
                Worksheet worksheet = workbook.Worksheets[0];

                // Columns land in A to N in this order, so the indexes used below depend on it:
                // Picture is column 2 (C), QTY 5 (F), TotalWeight 7 (H) and TotalVolume 12 (M).
                DataTable table = new DataTable();
                table.Columns.Add("CustomerName", typeof(string));
                table.Columns.Add("GoodsName", typeof(string));  
                table.Columns.Add("Picture", typeof(string)); 
                table.Columns.Add("PCS", typeof(string)); 
                table.Columns.Add("TotalPcs", typeof(string)); 
                table.Columns.Add("QTY", typeof(string)); 
                table.Columns.Add("Weight", typeof(string)); 
                table.Columns.Add("TotalWeight", typeof(string));
                table.Columns.Add("Length", typeof(string));
                table.Columns.Add("Width", typeof(string));
                table.Columns.Add("Height", typeof(string));
                table.Columns.Add("Volume", typeof(string));  
                table.Columns.Add("TotalVolume", typeof(string));
                table.Columns.Add("Remarks", typeof(string)); 
                // The starting value is unused because it is overwritten with the row count before
                // the totals are placed.
                int rowsmergeBegin = 1;
                //总件数
                int TotalQTY = 0;
                //总体积
                decimal TotalVolume = 0;
                //总重量
                decimal TotalWeight = 0;
                string filename, extension;
                // Rows are built only for a non-empty list, and each model becomes exactly one row
                // in input order.
                if (wayBillVolumeModels != null && wayBillVolumeModels.Count > 0)
                {
                    for (int ci = 0; ci < wayBillVolumeModels.Count; ci++)
                    {
                        DataRow dr = table.NewRow();
                        // CustomerName is always written blank, which keeps column A empty.
                        dr["CustomerName"] = "";
                        dr["GoodsName"] = wayBillVolumeModels[ci].GoodsName;
                        dr["Picture"] = wayBillVolumeModels[ci].Picture;
                        dr["PCS"] = wayBillVolumeModels[ci].PCS;
                        dr["QTY"] = wayBillVolumeModels[ci].QTY;
                        // Formats such as "0.##" drop trailing zeros and round, so 12.50 becomes
                        // "12.5" and 3.456 becomes "3.46", while a null value becomes an empty
                        // cell.
                        dr["Weight"] = wayBillVolumeModels[ci].Weight == null ? "" : string.Format("{0:0.##}", wayBillVolumeModels[ci].Weight);
                        // Volume keeps three decimals, so 0.1234 becomes "0.123".
                        dr["Volume"] = wayBillVolumeModels[ci].Volume == null ? "" : string.Format("{0:0.###}", wayBillVolumeModels[ci].Volume);
                        dr["Length"] = wayBillVolumeModels[ci].Length == null ? "" : string.Format("{0:0.##}", wayBillVolumeModels[ci].Length);
                        dr["Width"] = wayBillVolumeModels[ci].Width == null ? "" : string.Format("{0:0.##}", wayBillVolumeModels[ci].Width);
                        dr["Height"] = wayBillVolumeModels[ci].Height == null ? "" : string.Format("{0:0.##}", wayBillVolumeModels[ci].Height);
                        // When IsFullVolume is "1", the per-row figures already count as totals
                        // and are copied unchanged. Otherwise they are multiplied by QTY: PCS 10
                        // and QTY 4 give TotalPcs 40, and Weight 2.5 with QTY 4 gives TotalWeight
                        // "10".
                        if (wayBillVolumeModels[ci].IsFullVolume == "1")
                        {
                            dr["TotalPcs"] = wayBillVolumeModels[ci].PCS;
                            // This copies the already formatted Weight string, so the total shows
                            // the same rounding.
                            dr["TotalWeight"] = dr["Weight"];
                            dr["TotalVolume"] = dr["Volume"]; ;
                        }
                        else
                        {
                            dr["TotalPcs"] = wayBillVolumeModels[ci].PCS * wayBillVolumeModels[ci].QTY;
                            dr["TotalWeight"] =Convert.ToDecimal((wayBillVolumeModels[ci].Weight * wayBillVolumeModels[ci].QTY)).ToString("0.##");
                            dr["TotalVolume"] = Convert.ToDecimal((wayBillVolumeModels[ci].Volume * wayBillVolumeModels[ci].QTY)).ToString("0.###"); ;
                        }
                        // QTY is summed for every row, whichever branch was taken. Weight and
                        // volume totals are parsed back from the formatted strings, so they add
                        // rounded values, for example "0.333" + "0.5" = 0.833, and empty strings
                        // count as zero.
                        TotalQTY += Convert.ToInt32(wayBillVolumeModels[ci].QTY);
                        TotalVolume += string.IsNullOrEmpty(dr["TotalVolume"].ToString()) ? 0 : Convert.ToDecimal(dr["TotalVolume"]);
                        TotalWeight += string.IsNullOrEmpty(dr["TotalWeight"].ToString()) ? 0 : Convert.ToDecimal(dr["TotalWeight"]);
                        table.Rows.Add(dr);
                    }
                }
                // With this count, the totals go directly below the data. With three models, data
                // fills row indexes 2 to 4 and the totals go in index 5.
                rowsmergeBegin = wayBillVolumeModels.Count;
                // Passing false imports no header row, so the first model lands in row index 2,
                // the template's third row.
                worksheet.Cells.ImportDataTable(table, false, "A3");
                // Sum of QTY goes under the QTY column (F). The volume and weight sums go under
                // TotalVolume (M) and TotalWeight (H).
                worksheet.Cells[2 + rowsmergeBegin, 5].PutValue(TotalQTY);
                worksheet.Cells[2 + rowsmergeBegin, 12].PutValue(TotalVolume.ToString("0.###"));
                worksheet.Cells[2 + rowsmergeBegin, 7].PutValue(TotalWeight.ToString("0.##"));
                // Loop over the worksheet rows just imported. Column 2 holds each model's Picture
                // value.
                for (int ci = 2; ci < wayBillVolumeModels.Count + 2; ci++)
                {
                    if (worksheet.Cells[ci, 2].Value != null && !string.IsNullOrWhiteSpace(worksheet.Cells[ci, 2].Value.ToString()))
                    {
                        // Only the text after the last '/' is used, as the object key for both the
                        // link and the image fetch.
                        string[] objKeys = worksheet.Cells[ci, 2].Value.ToString().Split('/');
                        string url = "http://oss.files.example/" + objKeys[objKeys.Length - 1];

                        // Adds a one-cell hyperlink on the picture cell. The returned index is
                        // used to look the link up and set its tip and text.
                        int count = worksheet.Hyperlinks.Add(ci, 2, 1, 1, url);
                        var hyperlink = worksheet.Hyperlinks[count];
                        // The tip is given ci, the zero-based row index, so the first data row,
                        // shown as sheet row 3, reads 2.
                        hyperlink.ScreenTip = string.Format("提示：这是第{0}行，第3列", ci);
                        hyperlink.TextToDisplay = "";

                        // The temporary image path is ExportPath with its extension replaced. For
                        // example, "out\list.xls" becomes "out\list.png". Every row reuses this
                        // same path.
                        filename = Path.GetFileName(ExportPath);
                        extension = Path.GetExtension(ExportPath);
                        NewExportPath = ExportPath.Replace(extension, ".png");
                        // The boolean result of OSSHelper.GetObject decides whether a picture is
                        // embedded from the file at NewExportPath.
                        var isresult = OSSHelper.GetObject(objKeys[objKeys.Length - 1], NewExportPath);
                        // The link text is set to the URL whether or not the image fetch
                        // succeeded.
                        hyperlink.TextToDisplay = url;
                        if (isresult)
                        {
                            // Any failure while embedding is swallowed. The row then keeps its
                            // text and hyperlink, and the temporary file is not deleted here.
                            try
                            {
                                // The picture is anchored at the same cell as the hyperlink.
                                // MoveAndSize makes it follow that cell when rows or columns are
                                // resized.
                                int PictureIndex = worksheet.Pictures.Add(ci, 2, NewExportPath);
                                Aspose.Cells.Drawing.Picture picture = worksheet.Pictures[PictureIndex];
                                //图片大小跟随单元格调整
                                picture.Placement = Aspose.Cells.Drawing.PlacementType.MoveAndSize;
                                //设置图片边框颜色
                                picture.BorderLineColor = Color.White;
                                //设置图片边框线的宽度
                                picture.BorderWeight = 3;
                                //图片的左上角的位置在所在单元格的偏移量
                                picture.LeftCM = 0.2;
                                // The 0.2 cm offsets and the 60 by 60 size are fixed for every
                                // picture.
                                picture.TopCM = 0.2;
                                picture.Height = 60;
                                picture.Width = 60;
                                // The temporary .png is removed after it has been added, so the
                                // next row can fetch into the same path.
                                if (File.Exists(NewExportPath))
                                {
                                    File.Delete(NewExportPath);
                                }
                                // Blanking the cell removes the key text so that only the embedded
                                // image shows there.
                                worksheet.Cells[ci, 2].PutValue("");
                            }
                            catch
                            {

                            }
                        }
                    }
                }
                // The final path replaces ExportPath's extension with ".xlsx". For example,
                // "out\list.xls" becomes "out\list.xlsx". This overwrites the temporary .png path.
                filename = Path.GetFileName(ExportPath);
                extension = Path.GetExtension(ExportPath);
                NewExportPath = ExportPath.Replace(extension, ".xlsx");
                workbook.Save(NewExportPath);
            }
            catch (Exception ex)
            {
                // Any failure, including a missing template or a failed save, is passed to the
                // caller, and no path is returned.
                throw ex;
            }
            return NewExportPath;
        }


        /// <summary>
        /// 打印交接清单
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="TemplatePath"></param>
        /// <param name="ExportPath"></param>
        /// <param name="wayBillVolumeModels"></param>
        /// <returns></returns>
        public static string PrintHandoverList(UserSession userSession, string TemplatePath, string ExportPath, List<ContainerHandoverListModel> wayBillVolumeModels)
        {
            // Holds the saved .xlsx path once the workbook is written.
            string NewExportPath = "";
            try
            {
                // Only the first worksheet is filled. Unlike the other lists, no totals row is
                // written here.
                Workbook workbook = new Workbook(TemplatePath);
                Worksheet worksheet = workbook.Worksheets[0];

                // Columns A to N follow this order: the marks come first, and the product of
                // pieces and boxes comes last in column N.
                DataTable table = new DataTable();
                table.Columns.Add("Marks", typeof(string)); //唛头
                table.Columns.Add("WayBillId", typeof(string)); //总单号
                table.Columns.Add("GoodsName", typeof(string)); //货物名称
                table.Columns.Add("Seq", typeof(string)); //分柜件数
                table.Columns.Add("Weight", typeof(string)); //单件重量
                table.Columns.Add("Length", typeof(string)); //长
                table.Columns.Add("Width", typeof(string)); //宽
                table.Columns.Add("Height", typeof(string)); //高
                table.Columns.Add("QTY", typeof(string)); //箱数
                table.Columns.Add("Volume", typeof(string)); //体积
                table.Columns.Add("TotalWeight", typeof(string)); //总重量
                table.Columns.Add("CreateDate", typeof(string)); //创建日期
                table.Columns.Add("PCS", typeof(string)); //支数
                table.Columns.Add("TotalPcs", typeof(string)); //支数*箱数
                // The counters and totals declared here are not written to the sheet by this
                // method.
                int rowsmergeBegin = 1;
                //总件数
                int TotalQTY = 0;
                //总体积
                decimal TotalVolume = 0;
                //总重量
                decimal TotalWeight = 0;
                string filename, extension;
                // An empty list imports no rows, and the template is saved unchanged apart from
                // the rename.
                if (wayBillVolumeModels != null && wayBillVolumeModels.Count > 0)
                {
                    for (int ci = 0; ci < wayBillVolumeModels.Count; ci++)
                    {
                        DataRow dr = table.NewRow();
                        dr["Marks"] = wayBillVolumeModels[ci].Marks;
                        dr["GoodsName"] = wayBillVolumeModels[ci].GoodsName;
                        dr["WayBillId"] = wayBillVolumeModels[ci].WayBillId;
                        dr["Seq"] = wayBillVolumeModels[ci].Seq;
                        // CreateDate is copied as given, with no date formatting applied.
                        dr["CreateDate"] = wayBillVolumeModels[ci].CreateDate;
                        dr["PCS"] = wayBillVolumeModels[ci].PCS;
                        dr["QTY"] = wayBillVolumeModels[ci].QTY;
                        // Same formatting as the container list: "0.##" for weight and dimensions,
                        // "0.###" for volume, and an empty cell when the value is null.
                        dr["Weight"] = wayBillVolumeModels[ci].Weight == null ? "" : string.Format("{0:0.##}", wayBillVolumeModels[ci].Weight);
                        dr["Volume"] = wayBillVolumeModels[ci].Volume == null ? "" : string.Format("{0:0.###}", wayBillVolumeModels[ci].Volume);
                        dr["Length"] = wayBillVolumeModels[ci].Length == null ? "" : string.Format("{0:0.##}", wayBillVolumeModels[ci].Length);
                        dr["Width"] = wayBillVolumeModels[ci].Width == null ? "" : string.Format("{0:0.##}", wayBillVolumeModels[ci].Width);
                        dr["Height"] = wayBillVolumeModels[ci].Height == null ? "" : string.Format("{0:0.##}", wayBillVolumeModels[ci].Height);
                        
                        // When IsFullVolume is "1", PCS and Weight already count as totals.
                        // Otherwise they are multiplied by QTY, so PCS 6 and QTY 5 give TotalPcs
                        // 30. Volume is never multiplied in this list.
                        if(wayBillVolumeModels[ci].IsFullVolume == "1")
                        {
                            dr["TotalPcs"] = wayBillVolumeModels[ci].PCS ;
                            dr["TotalWeight"] = dr["Weight"];
                        }
                        else
                        {
                            dr["TotalPcs"] =wayBillVolumeModels[ci].PCS *  wayBillVolumeModels[ci].QTY ;
                            dr["TotalWeight"] = Convert.ToDecimal((wayBillVolumeModels[ci].Weight * wayBillVolumeModels[ci].QTY)).ToString("0.##"); ;
                        }
                        table.Rows.Add(dr);
                    }
                }
                rowsmergeBegin = wayBillVolumeModels.Count;

                // Without a header row, data starts at row index 1, directly under the template's
                // first row.
                worksheet.Cells.ImportDataTable(table, false, "A2");

                filename = Path.GetFileName(ExportPath);
                extension = Path.GetExtension(ExportPath);
                // The saved file name is ExportPath with its extension swapped for ".xlsx".
                NewExportPath = ExportPath.Replace(extension, ".xlsx");
                workbook.Save(NewExportPath);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return NewExportPath;
        }


        /// <summary>
        /// 打印卸货清单
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="TemplatePath"></param>
        /// <param name="ExportPath"></param>
        /// <param name="containerSendModels"></param>
        /// <returns></returns>
        public static string PrintUnloadingList(UserSession userSession, string TemplatePath, string ExportPath, ContainerSendModel containerSendModels)
        {
            // Holds the saved .xlsx path once the workbook is written.
            string NewExportPath = "";
            try
            {
                Workbook workbook = new Workbook(TemplatePath);
                Worksheet worksheet = workbook.Worksheets[0];
                // By default the title is just InsideNO.
                string ids = containerSendModels.InsideNO;
                // For one LoginCompany value, the title also carries the loading date, the
                // container number (ExternalNO) and the seal number (TitleNO). A null session
                // keeps the plain title.
                if (userSession != null && userSession.LoginCompany == "闽菲")
                {
                    ids = "No:" + containerSendModels.InsideNO + "    " + containerSendModels.LoadingDate + "装柜    柜号：" + containerSendModels.ExternalNO + "    封号：" + containerSendModels.TitleNO;
                }
                // Merges columns B to E of the first row, then writes the title into B1, the
                // merged cell's top-left.
                worksheet.Cells.Merge(0, 1, 1, 4);
                worksheet.Cells[0, 1].PutValue(ids);

                // nameindex moves the totals one column right whenever the extra Number column is
                // inserted after No.
                int nameindex = 0;
                DataTable table = new DataTable();
                table.Columns.Add("No", typeof(string));
                // Which optional columns exist depends on LoginCompany, so the columns shift
                // position per company. Without Number, QTY is column 2 and Volume is column 3.
                if (userSession != null && (userSession.LoginCompany == "扬城" || userSession.LoginCompany == "正欣"))
                {
                    table.Columns.Add("Number", typeof(string));
                    nameindex = 1;
                }
                table.Columns.Add("ShippingMarksNumber", typeof(string));
                table.Columns.Add("QTY", typeof(string));
                table.Columns.Add("Volume", typeof(string));
                if (userSession != null && userSession.LoginCompany == "蓝翼")
                {
                    // RealityQTY and IsDamaged are never assigned below, so their cells import
                    // empty.
                    table.Columns.Add("RealityQTY", typeof(string));
                }
                table.Columns.Add("IsDamaged", typeof(string));
                table.Columns.Add("Remarks", typeof(string));
                if (userSession != null && userSession.LoginCompany == "闽菲")
                {
                    // These three contact columns are added only for the same company that gets
                    // the extended title, and they are filled under the same condition.
                    table.Columns.Add("Consignees", typeof(string));
                    table.Columns.Add("Tel", typeof(string));
                    table.Columns.Add("Address", typeof(string));
                }
                int dataBeginIndex = 1;
                //总件数
                int TotalQTY = 0;
                //总体积
                decimal TotalVolume = 0;
                string filename, extension;
                // SendWayBillCollection is read without a null check. An empty collection still
                // writes zero totals.
                if (containerSendModels.SendWayBillCollection.Count > 0)
                {
                    for (int ci = 0; ci < containerSendModels.SendWayBillCollection.Count; ci++)
                    {
                        DataRow dr = table.NewRow();
                        // The column was added as "No". DataRow lookup falls back to a
                        // case-insensitive match, so "NO" resolves to it. Numbering starts at 1
                        // because dataBeginIndex is 1 here.
                        dr["NO"] = ci + dataBeginIndex;
                        if (userSession != null && (userSession.LoginCompany == "扬城" || userSession.LoginCompany == "正欣"))
                        {
                            dr["Number"] = containerSendModels.SendWayBillCollection[ci].Number;
                        }
                        dr["ShippingMarksNumber"] = containerSendModels.SendWayBillCollection[ci].ShippingMarksNumber;
                        dr["QTY"] = containerSendModels.SendWayBillCollection[ci].QTY;
                        dr["Volume"] = containerSendModels.SendWayBillCollection[ci].Volume;
                        // One company's remarks are always left blank.
                        if (userSession != null && userSession.LoginCompany == "正欣")
                        {
                            dr["Remarks"] = "";
                        }
                        else
                            dr["Remarks"] = containerSendModels.SendWayBillCollection[ci].Remarks;

                        if (userSession != null && userSession.LoginCompany == "闽菲")
                        {
                            dr["Consignees"] = containerSendModels.SendWayBillCollection[ci].Consignees;
                            dr["Tel"] = containerSendModels.SendWayBillCollection[ci].Tel;
                            dr["Address"] = containerSendModels.SendWayBillCollection[ci].Address;
                        }
                        // Totals use the raw model values, not formatted strings.
                        TotalQTY += Convert.ToInt32(containerSendModels.SendWayBillCollection[ci].QTY);
                        TotalVolume += Convert.ToDecimal(containerSendModels.SendWayBillCollection[ci].Volume);
                        table.Rows.Add(dr);
                    }
                }
                // dataBeginIndex is reused as the row count to position the totals.
                dataBeginIndex = containerSendModels.SendWayBillCollection.Count;
                // Data starts at row index 2. With 5 rows, data fills indexes 2 to 6, totals go in
                // index 8, and index 7 is left as the template has it.
                worksheet.Cells.ImportDataTable(table, false, "A3");
                // The totals follow the company-dependent layout: QTY goes in column C, or D when
                // Number is present, and Volume one column to the right.
                worksheet.Cells[3 + dataBeginIndex, 2 + nameindex].PutValue(TotalQTY);
                worksheet.Cells[3 + dataBeginIndex, 3 + nameindex].PutValue(TotalVolume);

                filename = Path.GetFileName(ExportPath);
                extension = Path.GetExtension(ExportPath);
                // The saved file name is ExportPath with its extension swapped for ".xlsx".
                NewExportPath = ExportPath.Replace(extension, ".xlsx");

                workbook.Save(NewExportPath);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return NewExportPath;
        }


        /// <summary>
        /// 打印商业发票
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="TemplatePath"></param>
        /// <param name="ExportPath"></param>
        /// <param name="sendWaybillModels"></param>
        /// <returns></returns>
        public static string PrintCommercialInvoiceList(UserSession userSession, string TemplatePath, string ExportPath, List<SendWaybillModel> sendWaybillModels)
        {
            // Holds the saved .xlsx path once the workbook is written.
            string NewExportPath = "";
            try
            {
                // The template's second sheet (index 1) is the invoice page. The first sheet is
                // removed before saving.
                Workbook workbook = new Workbook(TemplatePath);
                // For n waybills, n-1 copies of sheet 1 are appended, so sheet 1 and its copies
                // serve as pages 1 to n. Three waybills give sheets 0 to 3, and sheets 1 to 3 are
                // filled.
                if (sendWaybillModels.Count > 0)
                {
                    for (int i = 1; i < sendWaybillModels.Count; i++)
                    {
                        int NewSheetIndex = workbook.Worksheets.AddCopy(1);
                    }
                }
                else
                {
                    //删除第二个sheet
                    workbook.Worksheets.RemoveAt(1);
                }
                // Waybill i fills sheet i + 1, the template sheet or one of its copies.
                if (sendWaybillModels.Count > 0)
                {
                    for (int i = 0; i < sendWaybillModels.Count; i++)
                    {
                        Worksheet worksheet = workbook.Worksheets[i + 1];
                        // Marks are cut to 28 characters, and the cut is written back to the
                        // caller's model, so the cell below also shows the shortened text.
                        if (sendWaybillModels[i].ShippingMarksNumber != null && sendWaybillModels[i].ShippingMarksNumber.Length > 28)
                        {
                            sendWaybillModels[i].ShippingMarksNumber = sendWaybillModels[i].ShippingMarksNumber.Substring(0, 28);
                        }
                        // The sheet name comes from the marks passed through
                        // RemoveSpecialCharacter, or from a fixed placeholder when the marks are
                        // null, and SheetName is given the one-based index in parentheses.
                        worksheet.Name = SheetName(sendWaybillModels[i].ShippingMarksNumber == null ? "唛头" : RemoveSpecialCharacter(sendWaybillModels[i].ShippingMarksNumber), "(" + (i + 1).ToString() + ")");
                        //唛头
                        string ShippingMarksNumber = sendWaybillModels[i].ShippingMarksNumber;
                        // The raw LoadingDate goes to G2. A copy with '-' and '/' removed and
                        // InsideNO appended goes to G3, so "yyyy-MM-dd" becomes "yyyyMMdd"
                        // followed by InsideNO. An empty date stays empty.
                        string LoadingDate = sendWaybillModels[i].LoadingDate;
                        if (!string.IsNullOrEmpty(LoadingDate))
                        {
                            LoadingDate = LoadingDate.Replace("-", "").Replace("/", "");
                            LoadingDate = LoadingDate + sendWaybillModels[i].InsideNO;
                        }
                        //地址
                        string Address = sendWaybillModels[i].Address;
                        //收货人
                        string CompanyName = sendWaybillModels[i].UEN+sendWaybillModels[i].CompanyName;
                        int QTY = Convert.ToInt32(sendWaybillModels[i].QTY);
                        decimal Freight = Convert.ToDecimal(sendWaybillModels[i].Freight);
                        decimal CustomsClearanceFee = Convert.ToDecimal(sendWaybillModels[i].CustomsClearanceFee);
                        decimal Tax = Convert.ToDecimal(sendWaybillModels[i].Tax);
                        decimal OtherFee = Convert.ToDecimal(sendWaybillModels[i].OtherFee);
                        // The total fee is the plain sum of the four charges. For example, 100 +
                        // 20 + 7 + 3 gives 130.
                        decimal TotalFee = Freight + CustomsClearanceFee + Tax + OtherFee;
                        // Header cells are fixed: B2 and G2, B3 and G3, B4 and G4, and G5 for the
                        // quantity.
                        worksheet.Cells[1, 1].PutValue(sendWaybillModels[i].InsideNO);
                        worksheet.Cells[1, 6].PutValue(sendWaybillModels[i].LoadingDate);
                        worksheet.Cells[2, 1].PutValue(ShippingMarksNumber);
                        worksheet.Cells[2, 6].PutValue(LoadingDate);
                        worksheet.Cells[3, 1].PutValue(Address);
                        worksheet.Cells[3, 6].PutValue(CompanyName);
                        worksheet.Cells[4, 6].PutValue(QTY);
                        string IsSeparateCustomsClearanceString = "";
                        // "0" means no separate clearance, and "2" means to check with the
                        // customer. Any other value leaves B5 as an empty string.
                        if (sendWaybillModels[i].IsSeparateCustomsClearance == "0")
                        {
                            IsSeparateCustomsClearanceString = "不需要单独清关";
                        }
                        else if (sendWaybillModels[i].IsSeparateCustomsClearance == "1")
                        {
                            // For "1", the text names the UEN and company, B5 turns red and the
                            // sheet tab turns red.
                            IsSeparateCustomsClearanceString = "单独清关(UEN:"+ sendWaybillModels[i].UEN + ",公司:"+ sendWaybillModels[i].UENCOMPANY+ ")";

                            Aspose.Cells.Style style2 = worksheet.Cells[4, 1].GetStyle();
                            style2.Font.Color = Color.Red;
                            worksheet.Cells[4, 1].SetStyle(style2);
                            worksheet.TabColor = Color.Red;
                        }
                        else if (sendWaybillModels[i].IsSeparateCustomsClearance == "2")
                        {
                            IsSeparateCustomsClearanceString = "请跟客户确认是否单独清关";
                        }
                        worksheet.Cells[4, 1].PutValue(IsSeparateCustomsClearanceString);
                        // Each currency symbol is wrapped in parentheses, or blanked when empty,
                        // and the result is written back to the model. A second call with the same
                        // models would wrap the symbols again.
                        if (string.IsNullOrEmpty(sendWaybillModels[i].XFSYFSysbol))
                            sendWaybillModels[i].XFSYFSysbol = "";
                        else
                            sendWaybillModels[i].XFSYFSysbol = "(" + sendWaybillModels[i].XFSYFSysbol + ")";
                        if (string.IsNullOrEmpty(sendWaybillModels[i].YFSysbol))
                            sendWaybillModels[i].YFSysbol = "";
                        else
                            sendWaybillModels[i].YFSysbol = "(" + sendWaybillModels[i].YFSysbol + ")";
                        if (string.IsNullOrEmpty(sendWaybillModels[i].QGFSysbol))
                            sendWaybillModels[i].QGFSysbol = "";
                        else
                            sendWaybillModels[i].QGFSysbol = "(" + sendWaybillModels[i].QGFSysbol + ")";
                        // The "\n" breaks each fee cell into a label line and an amount line.
                        worksheet.Cells[5, 0].PutValue("费用 \n " + sendWaybillModels[i].XFSYFSysbol);

                        // The red style is copied from C6 before that cell is written. Each
                        // positive fee cell then gets C6's whole style with red font, and a zero
                        // amount keeps the cell's own style.
                        Aspose.Cells.Style style = worksheet.Cells[5, 2].GetStyle();
                        style.Font.Color = Color.Red;
                        worksheet.Cells[5, 1].PutValue("GST:" + sendWaybillModels[i].XFSYFSysbol + " \n " + Tax.ToString("0.00"));
                        if (Tax > 0)
                        {
                            worksheet.Cells[5, 1].SetStyle(style);
                        }
                        worksheet.Cells[5, 2].PutValue("Carriage:" + sendWaybillModels[i].YFSysbol + " \n " + Freight.ToString("0.00"));
                        if (Freight > 0)
                        {
                            worksheet.Cells[5, 2].SetStyle(style);
                        }
                        worksheet.Cells[5, 3].PutValue("Permit:" + sendWaybillModels[i].QGFSysbol + " \n " + CustomsClearanceFee.ToString("0.00"));
                        if (CustomsClearanceFee > 0)
                        {
                            worksheet.Cells[5, 3].SetStyle(style);
                        }
                        // Other Fee reuses the carriage symbol.
                        worksheet.Cells[5, 4].PutValue("Other Fee:" + sendWaybillModels[i].YFSysbol + " \n " + OtherFee.ToString("0.00"));
                        if (OtherFee > 0)
                        {
                            worksheet.Cells[5, 4].SetStyle(style);
                        }
                        worksheet.Cells[5, 5].PutValue("总金额 \n " + sendWaybillModels[i].XFSYFSysbol);
                        worksheet.Cells[5, 6].PutValue(TotalFee.ToString("0.00"));
                        if (TotalFee > 0)
                        {
                            worksheet.Cells[5, 6].SetStyle(style);
                        }

                        // Line-item columns A to G. QTY is column 2 (C) and Amount is column 4
                        // (E), which is where the totals are written.
                        DataTable table = new DataTable();
                        table.Columns.Add("seq", typeof(string));
                        table.Columns.Add("DeclareName", typeof(string));
                        table.Columns.Add("QTY", typeof(string));
                        table.Columns.Add("Price", typeof(string));
                        table.Columns.Add("Amount", typeof(string));
                        table.Columns.Add("Weight", typeof(string));
                        table.Columns.Add("Remarks", typeof(string));
                        //总件数
                        int TotalQTY = 0;
                        //总金额
                        decimal TotalAmount = 0;
                        // The first item whose CurrencyName is not the empty string, including
                        // null, fixes the currency for the whole sheet.
                        string CurrencyName = "";
                        if (sendWaybillModels[i].DeclareCollection.Count > 0)
                        {
                            for (int ci = 0; ci < sendWaybillModels[i].DeclareCollection.Count; ci++)
                            {
                                DataRow dr = table.NewRow();
                                dr["seq"] = ci + 1;
                                dr["DeclareName"] = sendWaybillModels[i].DeclareCollection[ci].DeclareName;
                                dr["QTY"] = sendWaybillModels[i].DeclareCollection[ci].QTY;
                                // Price and Amount are shown with two decimals. The amount sum
                                // uses the unrounded values.
                                dr["Price"] = Convert.ToDecimal(sendWaybillModels[i].DeclareCollection[ci].Price).ToString("0.00");
                                dr["Amount"] =Convert.ToDecimal(sendWaybillModels[i].DeclareCollection[ci].Amount).ToString("0.00");
                                // Weight and Remarks are always blank on invoice lines.
                                dr["Weight"] = "";
                                dr["Remarks"] = "";
  
                                TotalQTY += Convert.ToInt32(sendWaybillModels[i].DeclareCollection[ci].QTY);
                                TotalAmount += Convert.ToDecimal(sendWaybillModels[i].DeclareCollection[ci].Amount);
                                if(CurrencyName=="")
                                {
                                    CurrencyName = sendWaybillModels[i].DeclareCollection[ci].CurrencyName;
                                }
                                table.Rows.Add(dr);
                            }
                        }

                        // The column headers in D7 and E7 are rewritten to show the currency, for
                        // example "TOTAL(USD)".
                        worksheet.Cells[6, 3].PutValue("单价 \n UNIT PRICE("+ CurrencyName + ")");
                        worksheet.Cells[6, 4].PutValue("金额 \n TOTAL(" + CurrencyName + ")");

                        int dataBeginIndex = sendWaybillModels[i].DeclareCollection.Count;
                        // Line items start at row index 7. With 4 items, they fill indexes 7 to
                        // 10, totals go in index 12, and index 11 is left as the template has it.
                        worksheet.Cells.ImportDataTable(table, false, "A8");
                        worksheet.Cells[8 + dataBeginIndex, 2].PutValue(TotalQTY);
                        worksheet.Cells[8 + dataBeginIndex, 4].PutValue(TotalAmount.ToString("0.00"));
                    }
                }
                string filename = Path.GetFileName(ExportPath);
                string extension = Path.GetExtension(ExportPath);
                NewExportPath = ExportPath.Replace(extension, ".xlsx");
                // Removing the first sheet after filling shifts the invoice sheets down to indexes
                // 0 to n-1 in the saved file.
                workbook.Worksheets.RemoveAt(0);
                workbook.Save(NewExportPath);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return NewExportPath;
        }

    }
}
