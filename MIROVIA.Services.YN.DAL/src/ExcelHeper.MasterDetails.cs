/*
 * Fills Aspose.Cells workbooks loaded from templates with shipment data and saves each as .xlsx
 * next to the requested export path: a packing list with a summary sheet and a per-line detail
 * sheet, and an inventory list on a single sheet. The detail sheet is built in two passes. First
 * the items are loaded into a DataTable, with a subtotal row after each run of equal Number values
 * and a grand total at the end, and the table is imported at row 7. Then the sheet cells are
 * rewritten: the Number and Marks cells of each run are merged, SUM formulas replace the stored
 * subtotals, per-row formulas are added, and picture paths become hyperlinks with thumbnails
 * fetched from object storage. For JYPC logins an extra InvoiceNo column moves every later column
 * one place right, so every column index and letter carries that offset. The row positions
 * recorded while building the table drive all the later steps, so the table layout and those
 * positions must change together.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Aspose.Cells;
using MIROVIA.Services.YN.Model;
using System.Drawing;
using MIROVIA.Services.YN.Library;
using System.IO;
using MIROVIA.Services.YN.Model.Container;
using MIROVIA.Services.YN.DAL.JYWMS;

namespace MIROVIA.Services.YN.DAL
{
    public partial class ExcelHeper
    {
        /// <summary>
        /// 生成箱单明细信息
        /// </summary>
        /// <param name="v_WayBillModels"></param>
        /// <param name="oWorkbook"></param>
        /// <param name="SheetIndex"></param>
        private static void ExportMasterDetailsList(UserSession userSession, List<V_WayBillModel> v_WayBillModels, Workbook oWorkbook, int SheetIndex, string ExportPath, string SheetName)
        {
            Worksheet oWorksheet = oWorkbook.Worksheets[SheetIndex];
            #region  添加数据table
            // The order in which columns are added here is the order of columns on the sheet.
            // Every hard-coded index further down depends on it, for example 8 for QTY in column
            // I, 16 for Volume in Q and 18 for Weight in S, so inserting a column means shifting
            // all of them.
            DataTable oDataTable = new DataTable();
            #region 构建dataTable
            oDataTable.Columns.Add("Number", typeof(string));
            oDataTable.Columns.Add("Marks", typeof(string));
            // JYPC puts InvoiceNo in column C, which moves GoodsName and every column after it one
            // place right; MergeindexId applies the same shift later.
            if (userSession.LoginType == "JYPC")
            {
                oDataTable.Columns.Add("InvoiceNo", typeof(string));
            }
            oDataTable.Columns.Add("GoodsName", typeof(string));
            oDataTable.Columns.Add("GoodsEnName", typeof(string));
            oDataTable.Columns.Add("Picture", typeof(string));
            oDataTable.Columns.Add("BoxNo", typeof(string));
            oDataTable.Columns.Add("GoodsModel", typeof(string));
            oDataTable.Columns.Add("PCS", typeof(Int64));
            oDataTable.Columns.Add("QTY", typeof(Int64));
            oDataTable.Columns.Add("TotalQTY", typeof(Int64));
            oDataTable.Columns.Add("Price", typeof(decimal));
            oDataTable.Columns.Add("Amount", typeof(decimal));
            oDataTable.Columns.Add("Length", typeof(decimal));
            oDataTable.Columns.Add("Width", typeof(decimal));
            oDataTable.Columns.Add("Height", typeof(decimal));
            oDataTable.Columns.Add("UnitVolume", typeof(decimal));
            oDataTable.Columns.Add("Volume", typeof(decimal));
            oDataTable.Columns.Add("UnitWeight", typeof(decimal));
            oDataTable.Columns.Add("Weight", typeof(decimal));
            oDataTable.Columns.Add("StorageDate", typeof(string));
            oDataTable.Columns.Add("Supplier", typeof(string));
            oDataTable.Columns.Add("ExpressNO", typeof(string));
            oDataTable.Columns.Add("PackagingType", typeof(string));
            oDataTable.Columns.Add("CNGoodsNatureNumber", typeof(string));
            oDataTable.Columns.Add("IDNGoodsNatureNumber", typeof(string));
            oDataTable.Columns.Add("CargoStowageModeName", typeof(string));
            oDataTable.Columns.Add("Brands", typeof(string));
            oDataTable.Columns.Add("Material", typeof(string));
            oDataTable.Columns.Add("Remarks", typeof(string));
            #endregion
            // With an empty list only the DataTable is built, and the sheet keeps the name and
            // contents it had in the template.
            if (v_WayBillModels.Count > 0)
            {
                // The sheet name gets a "-index-" suffix and is cut to 31 characters, the Excel
                // limit for sheet names. A name of exactly 31 characters is left as it is.
                string convertSheetName = SheetName + "-" + SheetIndex.ToString() + "-";
                if (convertSheetName.Length >= 31)
                {
                    convertSheetName = convertSheetName.Substring(0, 31);
                }
                oWorksheet.Name = convertSheetName;
                // Cells are 0-based, so [2,18] is S3. The project label is taken from the first
                // item only.
                oWorksheet.Cells[2, 18].PutValue("项目名称：" + v_WayBillModels[0].InsideNO);
                string FromNumber = v_WayBillModels[0].Number;
                // The table is imported at A7, so table row k lands on sheet row 6 + k. rowOffset
                // grows by one for each subtotal inserted, so item i always sits on sheet row i +
                // rowOffset.
                int rowOffset = 6;
                // TotalLocations holds the 0-based sheet row of the first data line of each run of
                // equal Number, starting with 6. After the loop, one last entry marks the final
                // subtotal row.
                List<int> TotalLocations = new List<int>();
                TotalLocations.Add(rowOffset);
                Int64 subTotalQTY = 0;//Total QTY
                decimal subTotalAmount = 0;//Total Amount
                decimal subTotalVolume = 0;//Total Volume
                decimal subTotalWeight = 0;//Total Weight
                decimal totalQTY = 0;
                decimal totalAmount = 0;
                decimal totalVolume = 0;
                decimal totalWeight = 0;
                // A run is a block of consecutive items with the same Number. The input must be
                // ordered by Number; otherwise one Number yields several runs, each with its own
                // subtotal.
                for (int i = 0; i < v_WayBillModels.Count; i++)
                {
                    // A change of Number closes the previous run. Example with Numbers A, A, B: at
                    // i = 2 the subtotal takes table row 2, which is sheet row 8, rowOffset
                    // becomes 7, and 9 is recorded as the sheet row of B.
                    if (v_WayBillModels[i].Number != FromNumber)
                    {
                        rowOffset++;
                        TotalLocations.Add(i + rowOffset);
                        DataRow drSubToatl = oDataTable.NewRow();
                        drSubToatl["QTY"] = subTotalQTY;
                        drSubToatl["Amount"] = subTotalAmount;
                        drSubToatl["Volume"] = subTotalVolume;
                        drSubToatl["Weight"] = subTotalWeight;
                        oDataTable.Rows.Add(drSubToatl);
                        subTotalQTY = 0;
                        subTotalAmount = 0;
                        subTotalVolume = 0;
                        subTotalWeight = 0;
                    }
                    FromNumber = v_WayBillModels[i].Number;
                    DataRow dataRow = oDataTable.NewRow();
                    dataRow["Marks"] = v_WayBillModels[i].Marks;
                    if (userSession.LoginType == "JYPC")
                    {
                        dataRow["InvoiceNo"] = v_WayBillModels[i].InvoiceNo;
                    }
                    dataRow["GoodsEnName"] = v_WayBillModels[i].GoodsEnName;
                    dataRow["Number"] = v_WayBillModels[i].Number;
                    dataRow["Picture"] = v_WayBillModels[i].Picture;
                    dataRow["BoxNo"] = v_WayBillModels[i].BoxNo;
                    dataRow["GoodsModel"] = v_WayBillModels[i].GoodsModel;
                    // Null numbers become 0 so that every numeric cell holds a value for the
                    // formula pass below to read back. A 0 in Weight, TotalQTY or Amount lets a
                    // formula replace it.
                    dataRow["PCS"] = v_WayBillModels[i].PCS == null ? 0 : v_WayBillModels[i].PCS;
                    dataRow["TotalQTY"] = v_WayBillModels[i].TotalQTY == null ? 0 : v_WayBillModels[i].TotalQTY;
                    dataRow["Price"] = v_WayBillModels[i].Price == null ? 0 : v_WayBillModels[i].Price;
                    dataRow["Length"] = v_WayBillModels[i].Length == null ? 0 : v_WayBillModels[i].Length;
                    dataRow["Width"] = v_WayBillModels[i].Width == null ? 0 : v_WayBillModels[i].Width;
                    dataRow["Height"] = v_WayBillModels[i].Height == null ? 0 : v_WayBillModels[i].Height;
                    dataRow["UnitVolume"] = v_WayBillModels[i].UnitVolume == null ? 0 : v_WayBillModels[i].UnitVolume;
                    dataRow["UnitWeight"] = v_WayBillModels[i].UnitWeight == null ? 0 : v_WayBillModels[i].UnitWeight;
                    dataRow["GoodsName"] = v_WayBillModels[i].GoodsName;
                    dataRow["Amount"] = v_WayBillModels[i].Amount == null ? 0 : v_WayBillModels[i].Amount;
                    dataRow["Weight"] = v_WayBillModels[i].Weight == null ? 0 : v_WayBillModels[i].Weight;
                    dataRow["QTY"] = v_WayBillModels[i].QTY == null ? 0 : v_WayBillModels[i].QTY;
                    dataRow["Volume"] = v_WayBillModels[i].Volume == null ? 0 : v_WayBillModels[i].Volume;
                    dataRow["StorageDate"] = !string.IsNullOrWhiteSpace(v_WayBillModels[i].StorageDate) ? v_WayBillModels[i].StorageDate : "";
                    dataRow["Supplier"] = v_WayBillModels[i].Supplier;
                    dataRow["ExpressNO"] = v_WayBillModels[i].ExpressNo;
                    dataRow["PackagingType"] = v_WayBillModels[i].PackagingType;
                    dataRow["CNGoodsNatureNumber"] = v_WayBillModels[i].CNGoodsNatureNumber;
                    dataRow["IDNGoodsNatureNumber"] = v_WayBillModels[i].IDNGoodsNatureNumber;
                    dataRow["CargoStowageModeName"] = v_WayBillModels[i].CargoStowageModeName;
                    dataRow["Brands"] = v_WayBillModels[i].Brands;
                    dataRow["Material"] = v_WayBillModels[i].Material;
                    dataRow["Remarks"] = v_WayBillModels[i].Remarks;
                    oDataTable.Rows.Add(dataRow);
                    // The run sums and the grand totals use the same null-as-zero rule. The run
                    // sums are reset at each subtotal; the grand totals are not.
                    subTotalQTY = subTotalQTY + (v_WayBillModels[i].QTY == null ? 0 : Convert.ToInt64(v_WayBillModels[i].QTY));
                    subTotalAmount = subTotalAmount + (v_WayBillModels[i].Amount == null ? 0 : Convert.ToDecimal(v_WayBillModels[i].Amount));
                    subTotalVolume = subTotalVolume + (v_WayBillModels[i].Volume == null ? 0 : Convert.ToDecimal(v_WayBillModels[i].Volume));
                    subTotalWeight = subTotalWeight + (v_WayBillModels[i].Weight == null ? 0 : Convert.ToDecimal(v_WayBillModels[i].Weight));

                    totalQTY = totalQTY + (v_WayBillModels[i].QTY == null ? 0 : Convert.ToInt64(v_WayBillModels[i].QTY));
                    totalAmount = totalAmount + (v_WayBillModels[i].Amount == null ? 0 : Convert.ToDecimal(v_WayBillModels[i].Amount));
                    totalVolume = totalVolume + (v_WayBillModels[i].Volume == null ? 0 : Convert.ToDecimal(v_WayBillModels[i].Volume));
                    totalWeight = totalWeight + (v_WayBillModels[i].Weight == null ? 0 : Convert.ToDecimal(v_WayBillModels[i].Weight));
                }
                // No change of Number follows the last run, so its subtotal is added here,
                // followed by the grand total row.
                DataRow dr1 = oDataTable.NewRow();
                dr1["QTY"] = subTotalQTY;
                dr1["Amount"] = subTotalAmount;
                dr1["Volume"] = subTotalVolume;
                dr1["Weight"] = subTotalWeight;
                oDataTable.Rows.Add(dr1);
                DataRow dr = oDataTable.NewRow();
                dr["QTY"] = totalQTY;
                dr["Amount"] = totalAmount;
                dr["Volume"] = totalVolume;
                dr["Weight"] = totalWeight;
                oDataTable.Rows.Add(dr);
                // Passing false imports no header row, so the template's rows 1 to 6 are kept and
                // data starts directly at row 7.
                oWorksheet.Cells.ImportDataTable(oDataTable, false, "A7");
                // Count + rowOffset is the sheet row of the last subtotal. In the A, A, B example
                // this is 3 + 7 = 10, giving TotalLocations [6, 9, 10], with the grand total on
                // row 11.
                TotalLocations.Add(v_WayBillModels.Count + rowOffset);
                #endregion
                //合计单元格需要合并
                int MergeindexId = 0;
                // MergeindexId is the one-column shift caused by the JYPC InvoiceNo column,
                // applied to every column index and letter below.
                if (userSession.LoginType == "JYPC")
                    MergeindexId = 1;
                // Collects the subtotal rows that received SUM formulas, so the per-row formula
                // pass can skip them.
                List<long> TotalFunctionRows = new List<long>();
                if (TotalLocations != null && TotalLocations.Count > 0)
                {
                    // The three total styles share a bold aqua centred font, a thin left border
                    // and a thick black bottom border. They differ only in number format: built-in
                    // index 7, built-in index 1, and the custom "0.000". BodyBoldBroderStyle
                    // carries only the borders.
                    Style RJustifyStyle = (Style)oWorkbook.Styles[oWorkbook.Styles.Add()];
                    RJustifyStyle.Font.Color = Color.Aqua;
                    RJustifyStyle.Font.IsBold = true;
                    RJustifyStyle.HorizontalAlignment = TextAlignmentType.Center;//设置居中 
                    RJustifyStyle.Number = 7;
                    RJustifyStyle.Borders[BorderType.BottomBorder].Color = Color.Black;
                    RJustifyStyle.Borders[BorderType.LeftBorder].LineStyle = CellBorderType.Thin;//设置细边框  
                    RJustifyStyle.Borders[BorderType.BottomBorder].LineStyle = CellBorderType.Thick;//设置粗边框  

                    Style RJustifyStyle1 = (Style)oWorkbook.Styles[oWorkbook.Styles.Add()];
                    RJustifyStyle1.Font.Color = Color.Aqua;
                    RJustifyStyle1.Font.IsBold = true;
                    RJustifyStyle1.HorizontalAlignment = TextAlignmentType.Center;//设置居中 
                    RJustifyStyle1.Number = 1;
                    RJustifyStyle1.Borders[BorderType.BottomBorder].Color = Color.Black;
                    RJustifyStyle1.Borders[BorderType.LeftBorder].LineStyle = CellBorderType.Thin;//设置细边框  
                    RJustifyStyle1.Borders[BorderType.BottomBorder].LineStyle = CellBorderType.Thick;//设置粗边框  

                    Style RJustifyStyle2 = (Style)oWorkbook.Styles[oWorkbook.Styles.Add()];
                    RJustifyStyle2.Font.Color = Color.Aqua;
                    RJustifyStyle2.Font.IsBold = true;
                    RJustifyStyle2.HorizontalAlignment = TextAlignmentType.Center;//设置居中 
                    RJustifyStyle2.Borders[BorderType.BottomBorder].Color = Color.Black;
                    RJustifyStyle2.Borders[BorderType.LeftBorder].LineStyle = CellBorderType.Thin;//设置细边框  
                    RJustifyStyle2.Borders[BorderType.BottomBorder].LineStyle = CellBorderType.Thick;//设置粗边框  
                    RJustifyStyle2.Custom = "0.000";
                    Style BodyBoldBroderStyle = (Style)oWorkbook.Styles[oWorkbook.Styles.Add()];
                    BodyBoldBroderStyle.Borders[BorderType.BottomBorder].Color = Color.Black;
                    BodyBoldBroderStyle.Borders[BorderType.LeftBorder].LineStyle = CellBorderType.Thin;//设置细边框  
                    BodyBoldBroderStyle.Borders[BorderType.BottomBorder].LineStyle = CellBorderType.Thick;//设置粗边框 
                    // Visits each pair of adjacent entries. For j > 0, the row TotalLocations[j] -
                    // 1 is the subtotal that closes run j - 1.
                    for (int j = 0; j < TotalLocations.Count - 1; j++)
                    {
                        if (j > 0)
                        {
                            // The bold border is applied to columns A to Z first, and then the
                            // four sum cells get their own styles. SetStyle replaces a cell's
                            // style, so reversing this order would drop their number formats.
                            UpdateBoldBorder(oWorksheet, 26, TotalLocations[j] - 1, BodyBoldBroderStyle);
                            // The start is the run's first data row, 0-based, plus one; the end is
                            // the 0-based subtotal row, which as a 1-based Excel row is the run's
                            // last data line. For run A in the example this writes SUM(I7:I8) into
                            // sheet row 8.
                            InsertTotalFunction(oWorksheet, TotalLocations[j - 1] + 1, TotalLocations[j] - 1, MergeindexId);
                            oWorksheet.Cells[TotalLocations[j] - 1, 8 + MergeindexId].SetStyle(RJustifyStyle1);//sum(I)
                            oWorksheet.Cells[TotalLocations[j] - 1, 11 + MergeindexId].SetStyle(RJustifyStyle);//sum(L)
                            oWorksheet.Cells[TotalLocations[j] - 1, 16 + MergeindexId].SetStyle(RJustifyStyle2);//sum(Q)
                            oWorksheet.Cells[TotalLocations[j] - 1, 18 + MergeindexId].SetStyle(RJustifyStyle2);//sum(S)
                            TotalFunctionRows.Add(TotalLocations[j] - 1);

                        }
                        // Merges column A and column B (and C for JYPC) from the start of a run
                        // down to the next entry. For every run but the last, the merge also
                        // covers its subtotal row. With [6, 9, 10], rows 6 to 8 form one merge and
                        // row 9 forms another of one row.
                        oWorksheet.Cells.Merge(TotalLocations[j], 0, TotalLocations[j + 1] - TotalLocations[j], 1);
                        oWorksheet.Cells.Merge(TotalLocations[j], 1, TotalLocations[j + 1] - TotalLocations[j], 1);

                        if (userSession.LoginType == "JYPC")
                            oWorksheet.Cells.Merge(TotalLocations[j], 2, TotalLocations[j + 1] - TotalLocations[j], 1);
                    }
                    // The last run's subtotal is written here: Count + rowOffset is both the end
                    // of the range and the target row. In the example this gives SUM(I10:I10) on
                    // row 10. That row is not added to TotalFunctionRows, but the per-row loop
                    // stops before it. The grand total row keeps the constants from the table.
                    InsertTotalFunction(oWorksheet, TotalLocations[TotalLocations.Count - 2] + 1, v_WayBillModels.Count + rowOffset, MergeindexId);
                    UpdateBoldBorder(oWorksheet, 26, v_WayBillModels.Count + rowOffset, BodyBoldBroderStyle);
                    oWorksheet.Cells[v_WayBillModels.Count + rowOffset, 8 + MergeindexId].SetStyle(RJustifyStyle1);//sum(I)
                    oWorksheet.Cells[v_WayBillModels.Count + rowOffset, 11 + MergeindexId].SetStyle(RJustifyStyle);//sum(L)
                    oWorksheet.Cells[v_WayBillModels.Count + rowOffset, 16 + MergeindexId].SetStyle(RJustifyStyle2);//sum(Q)
                    oWorksheet.Cells[v_WayBillModels.Count + rowOffset, 18 + MergeindexId].SetStyle(RJustifyStyle2);//sum(S)
                }
                Cells oWorksheetCells = oWorksheet.Cells;
                // Picture paths sit in column E, or in column F for JYPC.
                int imageIndex = 4 + MergeindexId;
                #region 箱单添加图片超链接
                // c runs from the first data row up to the row just before the last subtotal, so
                // the middle subtotal rows are visited but the last subtotal and the grand total
                // are not.
                for (int c = 6; c < v_WayBillModels.Count + rowOffset; c++)
                {
                    // Subtotal rows have no Picture value, so only item rows with a path reach
                    // this block.
                    if (oWorksheet.Cells[c, imageIndex].Value != null && !string.IsNullOrWhiteSpace(oWorksheet.Cells[c, imageIndex].Value.ToString()))
                    {
                        #region 添加超链接
                        // Only the part after the last '/' is used, as both the storage object key
                        // and the end of the link. For example, "a/b/x.png" gives the key "x.png".
                        string[] ImageName = oWorksheet.Cells[c, imageIndex].Value.ToString().Split('/');
                        string Url = "http://oss.storage.example/" + ImageName[ImageName.Length - 1];
                        int index = oWorksheet.Hyperlinks.Add(c, imageIndex, 1, 1, Url);//房子链接超链接
                        Hyperlink link = oWorksheet.Hyperlinks[index];
                        // The tip shows the 0-based row index c.
                        link.ScreenTip = string.Format("提示：这是第{0}行，第3列", c);
                        link.TextToDisplay = "";//超链接文字说明
                        #endregion
                        #region 填充缩略图
                        // Both temporary files are named by replacing ExportPath's extension:
                        // "out/list.xls" gives "out/list_s.jpg" for the download and
                        // "out/list.jpg" for the compressed image. ExportPath must have an
                        // extension, because String.Replace throws on an empty old value. Every
                        // row reuses these same two paths.
                        string fileEx = Path.GetExtension(ExportPath);
                        //重设缩略图地址

                        string thumbname = ExportPath.Replace(fileEx, "_s.jpg");
                        string Thumbnail = ExportPath.Replace(fileEx, ".jpg");
                        bool getFlag = OSSHelper.GetObject(ImageName[ImageName.Length - 1], thumbname);
                        // The link text is set whether or not the download works. On a failed
                        // download the cell keeps its path text along with the link.
                        link.TextToDisplay = Url;//超链接文字说明
                        if (getFlag)
                        {
                            try
                            {
                                //生成零时缩略图
                                CompressImage(thumbname, Thumbnail, 90, 300, true);
                                //添加缩略图到sheet
                                int index1 = oWorksheet.Pictures.Add(c, imageIndex, Thumbnail);
                                Aspose.Cells.Drawing.Picture pic = oWorksheet.Pictures[index1];

                                // MoveAndSize keeps the picture attached to its cell when rows or
                                // columns are resized. The 60 by 60 pixel image, inset by 0.2 cm,
                                // fits inside the 80 pixel row height set below.
                                pic.Placement = Aspose.Cells.Drawing.PlacementType.MoveAndSize;
                                pic.BorderLineColor = Color.White;//边框颜色
                                pic.BorderWeight = 3;//边框
                                pic.LeftCM = 0.2;
                                pic.TopCM = 0.2;
                                pic.Height = 60;
                                pic.Width = 60;
                                if (File.Exists(Thumbnail))
                                {
                                    fileoperate.DeleteFile(Thumbnail);
                                }
                                // The path text is cleared only after the picture is placed, so
                                // the cell ends up showing just the thumbnail, with the link still
                                // attached.
                                oWorksheet.Cells[c, imageIndex].PutValue("");
                                oWorksheetCells.SetRowHeightPixel(c, 80);
                            }
                            catch (Exception ex)
                            {
                                logger.Info("完成导出图片" + StringUtils.JsonToString(ex));
                            }
                        }
                        #endregion
                    }

                    // Subtotal rows are skipped so that their SUM formulas are not overwritten by
                    // the per-row formulas.
                    if (!TotalFunctionRows.Contains(c))
                    {
                        // Unit volume is M*N*O/1000000. For 100, 50 and 40 this gives 0.2. Volume
                        // is unit volume times QTY in column I. The formula letters and the
                        // target columns shift with MergeindexId.
                        oWorksheet.Cells[c, 15 + MergeindexId].Formula = "=" + (char)('M' + MergeindexId) + (c + 1).ToString() + "*" + (char)('N' + MergeindexId) + (c + 1).ToString() + "*" + (char)('O' + MergeindexId) + (c + 1).ToString() + "/1000000";
                        // Both formulas are set on every item row, so the imported UnitVolume and
                        // Volume values are always replaced.
                        oWorksheet.Cells[c, 16 + MergeindexId].Formula = "=" + (char)('P' + MergeindexId) + (c + 1).ToString() + "*" + (char)('I' + MergeindexId) + (c + 1).ToString();
                        decimal Price = 0;
                        decimal Amount = 0;
                        // The values read back are the ones imported from the table, because these
                        // cells have no formulas yet. Despite the variable names, column 17 +
                        // offset is R (UnitWeight) and 18 + offset is S (Weight). S becomes R
                        // times QTY only when the stored weight is not positive; for example, R =
                        // 1.5 and I = 4 give 6.
                        if (oWorksheet.Cells[c, 17 + MergeindexId].Value != null && !string.IsNullOrWhiteSpace(oWorksheet.Cells[c, 17 + MergeindexId].Value.ToString()))
                        {
                            Price = WayBillDALHelper.stringToDecimal(oWorksheet.Cells[c, 17 + MergeindexId].Value.ToString(), 3);
                        }
                        if (oWorksheet.Cells[c, 18 + MergeindexId].Value != null && !string.IsNullOrWhiteSpace(oWorksheet.Cells[c, 18 + MergeindexId].Value.ToString()))
                        {
                            Amount = WayBillDALHelper.stringToDecimal(oWorksheet.Cells[c, 18 + MergeindexId].Value.ToString(), 3);
                        }
                        if (Amount <= 0)
                        {
                            oWorksheet.Cells[c, 18 + MergeindexId].Formula = "=" + (char)('R' + MergeindexId) + (c + 1).ToString() + "*" + (char)('I' + MergeindexId) + (c + 1).ToString();
                        }
                        Int64 QTY = 0;
                        Int64 TotalQTY = 0;
                        // The variable TotalQTY reads column H (PCS), and the variable QTY reads
                        // column J (TotalQTY). J is rewritten as PCS times QTY unless PCS is not
                        // positive and J already holds a positive value. For example, PCS 10 and
                        // QTY 3 give 30, while PCS 0 with a stored 12 keeps 12.
                        if (oWorksheet.Cells[c, 7 + MergeindexId].Value != null && !string.IsNullOrWhiteSpace(oWorksheet.Cells[c, 7 + MergeindexId].Value.ToString()))
                        {
                            TotalQTY = WayBillDALHelper.stringToLong(oWorksheet.Cells[c, 7 + MergeindexId].Value.ToString());
                        }
                        if (oWorksheet.Cells[c, 9 + MergeindexId].Value != null && !string.IsNullOrWhiteSpace(oWorksheet.Cells[c, 9 + MergeindexId].Value.ToString()))
                        {
                            QTY = WayBillDALHelper.stringToLong(oWorksheet.Cells[c, 9 + MergeindexId].Value.ToString());
                        }

                        if (TotalQTY > 0 || QTY <= 0)
                        {
                            oWorksheet.Cells[c, 9 + MergeindexId].Formula = "=" + (char)('H' + MergeindexId) + (c + 1).ToString() + "*" + (char)('I' + MergeindexId) + (c + 1).ToString();
                        }
                        decimal _Amount = 0;
                        decimal _Price = 0;
                        // Column L (Amount) and column K (Price) are read with stringToLong. L
                        // becomes K times J only when the stored amount is not positive; for
                        // example, K = 2.5 and J = 30 give 75. J may by now hold the formula set
                        // just above, and Excel evaluates the two together.
                        if (oWorksheet.Cells[c, 11 + MergeindexId].Value != null && !string.IsNullOrWhiteSpace(oWorksheet.Cells[c, 11 + MergeindexId].Value.ToString()))
                        {
                            _Amount = WayBillDALHelper.stringToLong(oWorksheet.Cells[c, 11 + MergeindexId].Value.ToString());
                        }
                        if (oWorksheet.Cells[c, 10 + MergeindexId].Value != null && !string.IsNullOrWhiteSpace(oWorksheet.Cells[c, 10 + MergeindexId].Value.ToString()))
                        {
                            _Price = WayBillDALHelper.stringToLong(oWorksheet.Cells[c, 10 + MergeindexId].Value.ToString());
                        }
                        if (_Amount <= 0)
                        {
                            oWorksheet.Cells[c, 11 + MergeindexId].Formula = "=" + (char)('K' + MergeindexId) + (c + 1).ToString() + "*" + (char)('J' + MergeindexId) + (c + 1).ToString();
                        }
                    }
                }
                #endregion
            }
        }

        /// <summary>
        /// 更新表底边框颜色
        /// </summary>
        /// <param name="oWorksheet"></param>
        /// <param name="ColumnCount"></param>
        /// <param name="RowCount"></param>
        /// <param name="style"></param>
        public static void UpdateBoldBorder(Worksheet oWorksheet, int ColumnCount, int RowCount, Style style)
        {
            // Applies the style to columns 0 through ColumnCount - 1 of one 0-based row; the
            // callers in this file pass 26, which covers A to Z.
            for (int j = 0; j < ColumnCount; j++)
            {
                oWorksheet.Cells[RowCount, j].SetStyle(style);
            }
        }
        /// <summary>
        /// 插入合计求和公式
        /// </summary>
        /// <param name="oWorksheet"></param>
        /// <param name="StartRow"></param>
        /// <param name="EndRow"></param>
        public static void InsertTotalFunction(Worksheet oWorksheet, int StartRow, int EndRow)
        {
            // Offset 0 means the layout without the InvoiceNo column, with sums in columns I, L, Q
            // and S.
            InsertTotalFunction(oWorksheet, StartRow, EndRow, 0);
        }

        private static void InsertTotalFunction(Worksheet oWorksheet, int StartRow, int EndRow, int ColumnOffset)
        {
            // EndRow is a 0-based subtotal row. Used as a 1-based Excel row it names the data line
            // just above, so the same number marks both the sum's last row and the cell that
            // receives it. The columns are I, L, Q and S, moved right by ColumnOffset.
            string QTYFormula = "=SUM(" + (char)('I' + ColumnOffset) + StartRow.ToString() + ":" + (char)('I' + ColumnOffset) + EndRow.ToString() + ")";
            string UnitPriceFormula = "=SUM(" + (char)('L' + ColumnOffset) + StartRow.ToString() + ":" + (char)('L' + ColumnOffset) + EndRow.ToString() + ")";
            string VolumeFormula = "=SUM(" + (char)('Q' + ColumnOffset) + StartRow.ToString() + ":" + (char)('Q' + ColumnOffset) + EndRow.ToString() + ")";
            string WeightFormula = "=SUM(" + (char)('S' + ColumnOffset) + StartRow.ToString() + ":" + (char)('S' + ColumnOffset) + EndRow.ToString() + ")";
            // Each formula goes into row EndRow, 0-based, which is the row directly below the
            // summed range.
            oWorksheet.Cells[EndRow, 8 + ColumnOffset].Formula = QTYFormula;
            oWorksheet.Cells[EndRow, 11 + ColumnOffset].Formula = UnitPriceFormula;
            oWorksheet.Cells[EndRow, 16 + ColumnOffset].Formula = VolumeFormula;
            oWorksheet.Cells[EndRow, 18 + ColumnOffset].Formula = WeightFormula;
        }

        /// <summary>
        /// 导出装箱单
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="TemplatePath"></param>
        /// <param name="ExportPath"></param>
        /// <param name="v_Container"></param>
        /// <returns></returns>
        public static string ExportPackingList(UserSession userSession, string TemplatePath, string ExportPath, V_ContainerModel v_Container)
        {
            // Errors are passed on to the caller, so a path is returned only after the workbook
            // has been saved.
            string backPath = "";
            try
            {
                // The template must have at least two sheets: the summary at index 0 and the
                // detail sheet at index 1.
                Workbook oWorkbook = new Workbook(TemplatePath);
                Worksheet oWorksheet = oWorkbook.Worksheets[0];
                //将设置值写到MasterSheet表
                oWorksheet.Name = RemoveSpecialCharacter(v_Container.InsideNO) + "-装箱单-PL";
                // The summary sheet is filled from WayBillCollection and the detail sheet from
                // WayBillDetailsCollection. Only the summary name goes through
                // RemoveSpecialCharacter; the detail name uses InsideNO as it is, with "-1-"
                // appended and a 31-character cut.
                ExportMasterList(userSession, v_Container.WayBillCollection, v_Container, oWorksheet);
                //将设置值写到DetailsSheet表
                ExportMasterDetailsList(userSession, v_Container.WayBillDetailsCollection, oWorkbook, 1, ExportPath, v_Container.InsideNO + "装箱单-DL");
                // The file is saved under ExportPath with its extension replaced by .xlsx, for
                // example "out/P01.xls" becomes "out/P01.xlsx". Aspose picks the file format from
                // that extension, and the same path is returned.
                string fileEx = Path.GetExtension(ExportPath);
                //重设Excel地址
                backPath = ExportPath.Replace(fileEx, ".xlsx");
                oWorkbook.Save(backPath);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return backPath;
        }

        /// <summary>
        /// 导出备品单
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="TemplatePath"></param>
        /// <param name="ExportPath"></param>
        /// <param name="v_WayBillModels"></param>
        /// <param name="v_Container"></param>
        /// <returns></returns>
        public static string ExportInventoryList(UserSession userSession, string TemplatePath, string ExportPath, List<V_WayBillModel> v_WayBillModels, V_ContainerModel v_Container)
        {
            // backPath stays empty when the list is empty, because the workbook is saved only
            // inside the non-empty branch. The caller then gets an empty string and no file is
            // written.
            string backPath = "";
            try
            {
                Workbook oWorkbook = new Workbook(TemplatePath);
                Worksheet oWorksheet = oWorkbook.Worksheets[0];
                #region  添加数据至table
                DataTable oDataTable = new DataTable();
                //构建dataTable
                oDataTable.Columns.Add("Number", typeof(string));
                oDataTable.Columns.Add("Marks", typeof(string));
                oDataTable.Columns.Add("QTY", typeof(Int64));
                oDataTable.Columns.Add("Volume", typeof(decimal));
                oDataTable.Columns.Add("Weight", typeof(decimal));
                oDataTable.Columns.Add("PackagingType", typeof(string));
                oDataTable.Columns.Add("LoadingPosition", typeof(string));
                if (v_WayBillModels.Count > 0)
                {
                    #region 基本信息
                    // The header and the sheet name are filled only when the container has an
                    // InsideNO; otherwise both keep their template contents.
                    if (v_Container != null && !string.IsNullOrWhiteSpace(v_Container.InsideNO))
                    {
                        string Name = "";
                        if (!string.IsNullOrWhiteSpace(v_Container.InsideNO))
                        {
                            Name = Name + v_Container.InsideNO;
                        }
                        // The count placed in the name is the first waybill's QTY, and it is added
                        // only when the container's QTY is positive.
                        if (v_Container.QTY > 0)
                        {
                            Name = Name + "-(" + v_WayBillModels[0].QTY + ")-";
                        }
                        if (!string.IsNullOrWhiteSpace(v_Container.LoadingDate))
                        {
                            // Dashes are removed from the loading date before it is added to the
                            // name.
                            Name = Name + v_Container.LoadingDate.Replace("-", "");
                        }
                        Name = Name + "-Inventory list";
                        // The name is cut to 31 characters, the Excel limit for sheet names.
                        oWorksheet.Name = Name.Length >= 31 ? Name.Substring(0, 31) : Name;
                        oWorksheet.Cells[2, 5].PutValue("项目名称：" + v_Container.InsideNO);
                        // Row 7 (index 6) holds the container fields in columns A to G, and the
                        // line items start at row 10.
                        oWorksheet.Cells[6, 0].PutValue(v_Container.InsideNO);
                        oWorksheet.Cells[6, 1].PutValue(v_Container.LoadingDate);
                        oWorksheet.Cells[6, 2].PutValue(v_Container.QTY);
                        oWorksheet.Cells[6, 3].PutValue(v_Container.CargoModeNumber);
                        oWorksheet.Cells[6, 4].PutValue(v_Container.CabinetTypeName);
                        oWorksheet.Cells[6, 5].PutValue(v_Container.ExternalNO);
                        oWorksheet.Cells[6, 6].PutValue(v_Container.TitleNO);
                    }
                    #endregion
                    // The totals are kept as decimals; the QTY total is converted into the Int64
                    // column when the total row is filled.
                    decimal subTotalQTY = 0;//QTY总计
                    decimal subTotalVolume = 0;//体积总计
                    decimal subTotalWeight = 0;//重量总计
                    for (int i = 0; i < v_WayBillModels.Count; i++)
                    {
                        DataRow dataRow = oDataTable.NewRow();
                        dataRow["Marks"] = v_WayBillModels[i].Marks;
                        dataRow["Number"] = v_WayBillModels[i].Number;
                        // Values are assigned here without the null-to-zero replacement used on
                        // the detail sheet, while the totals still count null as 0.
                        dataRow["Weight"] = v_WayBillModels[i].Weight;
                        dataRow["QTY"] = v_WayBillModels[i].QTY;
                        dataRow["Volume"] = v_WayBillModels[i].Volume;
                        dataRow["PackagingType"] = v_WayBillModels[i].PackagingType;
                        dataRow["LoadingPosition"] = v_WayBillModels[i].LoadingPosition;
                        oDataTable.Rows.Add(dataRow);
                        subTotalQTY = subTotalQTY + (v_WayBillModels[i].QTY == null ? 0 : Convert.ToInt64(v_WayBillModels[i].QTY));
                        subTotalVolume = subTotalVolume + (v_WayBillModels[i].Volume == null ? 0 : Convert.ToDecimal(v_WayBillModels[i].Volume));
                        subTotalWeight = subTotalWeight + (v_WayBillModels[i].Weight == null ? 0 : Convert.ToDecimal(v_WayBillModels[i].Weight));
                    }
                    DataRow dr1 = oDataTable.NewRow();
                    dr1["QTY"] = subTotalQTY;
                    dr1["Volume"] = subTotalVolume;
                    dr1["Weight"] = subTotalWeight;
                    oDataTable.Rows.Add(dr1);
                    // The table is imported at A10 with no header row, so the single total row
                    // lands directly under the last item. No formulas are added on this sheet.
                    oWorksheet.Cells.ImportDataTable(oDataTable, false, "A10");
                    string fileEx = Path.GetExtension(ExportPath);
                    //重设Excel地址
                    backPath = ExportPath.Replace(fileEx, ".xlsx");
                    oWorkbook.Save(backPath);
                }
                #endregion
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return backPath;
        }
    }
}
