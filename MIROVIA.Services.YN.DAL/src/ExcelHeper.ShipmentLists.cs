/*
 * Builds shipment-list Excel workbooks with Aspose.Cells from a template file, one static export
 * per layout, each taking a list of bills and returning the path of the saved .xlsx. Every export
 * opens the template and copies one template sheet so each bill gets its own sheet. It then fills
 * header cells from the bill, loads the bill's volume lines into a DataTable, imports that table
 * at a fixed anchor cell and writes totals in the row directly below the imported rows.
 * ExportSendList_LK also gathers every line of every bill into a summary table on the first sheet.
 * All three save beside ExportPath with the extension changed to .xlsx, make the first sheet
 * active, and pass exceptions on to the caller.
 */
using Aspose.Cells;
using Aspose.Cells.Drawing;
using log4net;
using Newtonsoft.Json;
using MIROVIA.Services.YN.Library;
using MIROVIA.Services.YN.Model;
using NPOI.SS.UserModel;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;

namespace MIROVIA.Services.YN.DAL
{
    public partial class ExcelHeper
    {
        /// <summary>
        /// 散货装运清单
        /// </summary>
        /// <param name="TemplatePath"></param>
        /// <param name="ExportPath"></param>
        /// <returns></returns>
        public static string ExportSendList_MF(UserSession userSession, string TemplatePath, string ExportPath, List<ContainerSendWayBillModel> containerSendWayBills)
        {
            string newFileName = "";
            try
            {
                // The template's first sheet is the layout for one bill; it is copied Count - 1
                // times so sheet j belongs to bill j. With one bill no copy is made, and with an
                // empty list nothing is filled and the template is saved unchanged.
                Workbook workbook = new Workbook(TemplatePath);
                //复制sheet
                for (int i = 1; i < containerSendWayBills.Count; i++)
                {
                    int num = workbook.Worksheets.AddCopy(0);
                }
                #region  导出文件
                // Logo files are looked up under the configured import root plus the PeersPath
                // folder, so CompanyLogo is a file name relative to that folder.
                string rootPath = ConfigHelper.GetConfigValue(ConfigKey.ImportFilePath);
                string filepath = $"{rootPath}\\{ExportFilePath.PeersPath}";
                for (int j = 0; j < containerSendWayBills.Count; j++)
                {
                    Worksheet workSheet = workbook.Worksheets[j];
                    // Sheet name is the cleaned Marks plus the 1-based position, e.g. marks AB12
                    // on the second bill gives AB12-2; the index suffix keeps names apart when
                    // several bills share the same marks.
                    workSheet.Name = RemoveSpecialCharacter(containerSendWayBills[j].Marks) + "-" + (j + 1);
                    //第一行  
                    int line = 1;
                    // The company block (logo, name, phone and address) is written only when
                    // CompanyName is set; otherwise the template's top rows stay as they are.
                    if (containerSendWayBills[j].CompanyName != null)
                    {
                        // The left offset is 0.1 cm for every company, including CompanyId 1.
                        double PicTopCM = 0.1;
                        if (containerSendWayBills[j].CompanyId == 1)
                        {
                            PicTopCM = 0.1;
                        }
                        if (!string.IsNullOrWhiteSpace(containerSendWayBills[j].CompanyLogo))
                        {
                            string imgpath = $"{filepath}\\{containerSendWayBills[j].CompanyLogo}";
                            // Pictures.Add anchors the image at cell A1 and returns its index,
                            // which is used to fetch the Picture and set its layout.
                            int left = workSheet.Pictures.Add(
                                  0
                                 , 0
                                 , imgpath);
                            Picture xx = workSheet.Pictures[left];
                            // FreeFloating keeps the logo at its own size and position instead of
                            // moving or resizing with the cells; it is then sized to 110 by 107
                            // with a white border of weight 5.
                            xx.Placement = PlacementType.FreeFloating;
                            xx.BorderLineColor = System.Drawing.Color.White;
                            xx.BorderWeight = 5;
                            xx.LeftCM = PicTopCM;
                            xx.TopCM = 0.1;
                            xx.Height = 107;
                            xx.Width = 110;
                        }
                        workSheet.Cells[0, 0].PutValue(containerSendWayBills[j].CompanyName);
                        // Phone and address share cell A2, separated by a newline.
                        workSheet.Cells[1, 0].PutValue(containerSendWayBills[j].CompanyTel + "\n" + containerSendWayBills[j].CompanyAddr);
                    }
                    // Logs the whole bill as JSON at Info level, once per sheet.
                    logger.Info(StringUtils.JsonToString(containerSendWayBills[j])+"测试一下");
                    // line is 1, so address, contact and phone go to zero-based rows 4, 5 and 6 of
                    // column B and Marks to row 3; changing line shifts the whole header block.
                    workSheet.Cells[3 + line, 1].PutValue(containerSendWayBills[j].ShipAddress);
                    workSheet.Cells[4 + line, 1].PutValue(containerSendWayBills[j].ShipToContact);
                    workSheet.Cells[5 + line, 1].PutValue(containerSendWayBills[j].ShipToTel);
                    // The inside number gets the same 1-based sheet position as a suffix, e.g.
                    // IN100-3 on the third sheet.
                    workSheet.Cells[3 + line, 8].PutValue(containerSendWayBills[j].InsideNO+"-"+ (j + 1));
                    workSheet.Cells[4 + line, 8].PutValue(containerSendWayBills[j].LoadingDate);
                    workSheet.Cells[5 + line, 8].PutValue(containerSendWayBills[j].ExternalNO);
                    workSheet.Cells[2 + line, 1].PutValue(containerSendWayBills[j].Marks);


                    // One table per bill; ImportDataTable writes columns by position, so this
                    // column order is the sheet's order from A to J, and inserting or reordering a
                    // column moves every value out from under the totals written below.
                    DataTable excelTb = new DataTable();
                    excelTb.Columns.Add("GoodsName", typeof(string));
                    excelTb.Columns.Add("Length", typeof(int));//长
                    excelTb.Columns.Add("Width", typeof(int));//宽
                    excelTb.Columns.Add("Height", typeof(int));//高
                    excelTb.Columns.Add("QTY", typeof(int));//件数
                    excelTb.Columns.Add("Volume", typeof(decimal));//体积
                    excelTb.Columns.Add("Weight", typeof(decimal));//重量
                    excelTb.Columns.Add("UnitPrice", typeof(decimal));//单价
                    excelTb.Columns.Add("Amount", typeof(decimal));//金额
                    excelTb.Columns.Add("Remarks", typeof(string));//备注
                    // Bills with no lines get only the header; no table and no totals row are
                    // written.
                    if (containerSendWayBills[j].WayBillVolumeCollection != null && containerSendWayBills[j].WayBillVolumeCollection.Count > 0)
                    {
                        int QTY= 0;
                        decimal Volume = 0.0M, Weight = 0.0M, Total = 0.0M;
                        List<ContainerWayBillVolumeModel> containerWayBillVolumes = containerSendWayBills[j].WayBillVolumeCollection;
                        for (int i = 0; i < containerWayBillVolumes.Count; i++)
                        {
                            decimal Amount;
                            DataRow dataRow = excelTb.NewRow();
                            dataRow["GoodsName"] = containerWayBillVolumes[i].GoodsName;
                            dataRow["QTY"] = containerWayBillVolumes[i].QTY;
                            // Missing dimensions, volume, weight and unit price are written as 0,
                            // while QTY and Remarks are passed through as they are.
                            dataRow["Length"] = containerWayBillVolumes[i].Length ?? 0.0M;
                            dataRow["Width"] = containerWayBillVolumes[i].Width ?? 0.0M;
                            dataRow["Height"] = containerWayBillVolumes[i].Height ?? 0.0M;
                            dataRow["Volume"] = containerWayBillVolumes[i].Volume ?? 0.0M;
                            dataRow["Weight"] = containerWayBillVolumes[i].Weight ?? 0.0M;
                            dataRow["UnitPrice"] = containerWayBillVolumes[i].UnitPrice ?? 0.0M;
                            // The line amount comes from CalculateFreight and is both written to
                            // the row and added to the sheet total.
                            Amount = CalculateFreight(containerWayBillVolumes[i]);
                            dataRow["Amount"] = Amount;
                            dataRow["Remarks"] = containerWayBillVolumes[i].Remarks;
                            // Running totals count a missing QTY, Volume or Weight as zero, e.g.
                            // lines with volumes 1.2, null and 0.8 give a volume total of 2.0.
                            QTY = QTY + (containerWayBillVolumes[i].QTY.HasValue ? Convert.ToInt32(containerWayBillVolumes[i].QTY) : 0);
                            Volume += containerWayBillVolumes[i].Volume.HasValue ? Convert.ToDecimal(containerWayBillVolumes[i].Volume) : 0.0M;
                            Weight += containerWayBillVolumes[i].Weight.HasValue ? Convert.ToDecimal(containerWayBillVolumes[i].Weight) : 0.0M;
                            Total += Amount;
                            excelTb.Rows.Add(dataRow);
                        }
                        int rowCount = containerWayBillVolumes.Count;
                        // Importing at A9 without column names puts the first line at zero-based
                        // row 8, so the totals row 8 + rowCount sits directly under the last line,
                        // e.g. 3 lines fill rows 8 to 10 and totals land on row 11 (Excel row 12).
                        workSheet.Cells.ImportDataTable(excelTb, false, "A9");
                        workSheet.Cells[8 + rowCount, 4].PutValue(QTY);
                        workSheet.Cells[8 + rowCount, 5].PutValue(Volume);
                        workSheet.Cells[8 + rowCount, 6].PutValue(Weight);
                        workSheet.Cells[8 + rowCount, 8].PutValue(Total);

                    }
                }
                #endregion
                // The saved file is ExportPath with its extension replaced by .xlsx, e.g. ship.xls
                // becomes ship.xlsx, and Save picks the workbook format from that extension.
                string fileName = Path.GetFileName(ExportPath);
                string extension = Path.GetExtension(ExportPath);
                newFileName = ExportPath.Replace(extension, ".xlsx");
                // Making sheet 0 active and selected makes the workbook open on the first bill.
                workbook.Worksheets.ActiveSheetIndex = 0;
                workbook.Worksheets[0].IsSelected = true;
                workbook.Save(newFileName);

            }
            catch (Exception ex)
            {
                // Any failure while loading, filling or saving reaches the caller; the file name
                // is only returned after a successful save.
                throw ex;
            }
            return newFileName;
        }


        /// <summary>
        /// 发货清单
        /// </summary>
        /// <param name="TemplatePath"></param>
        /// <param name="ExportPath"></param>
        /// <returns></returns>
        public static string ExportSendList_LK(UserSession userSession, string TemplatePath, string ExportPath, List<ContainerSendWayBillModel> containerSendWayBills)
        {
            // Factor that turns a line's volume into its charge volume, e.g. a volume of 0.35
            // gives 70; the same factor is applied to the volume total on the summary sheet.
            decimal TinFee = 200;
            string newFileName = "";
            try
            {
                // Here sheet 0 is the summary for all bills and sheet 1 the per-bill layout, which
                // is copied Count - 1 times so bill i fills sheet i + 1.
                Workbook workbook = new Workbook(TemplatePath);
                //复制sheet
                for (int i = 1; i < containerSendWayBills.Count; i++)
                {
                    int num = workbook.Worksheets.AddCopy(1);
                }
                #region  导出文件

                string rootPath = ConfigHelper.GetConfigValue(ConfigKey.ImportFilePath);
                string filepath = $"{rootPath}\\{ExportFilePath.PeersPath}";

                // Summary table shared by all bills: every line of every bill adds one row that
                // repeats the bill's own fields, and the column order is the sheet's order A to P;
                // DistributionMethod and DistributionRemarks are never filled.
                DataTable excelTb = new DataTable();
                excelTb.Columns.Add("Number", typeof(string));//柜编号
                excelTb.Columns.Add("Marks", typeof(string));//标识
                excelTb.Columns.Add("LoadingDate", typeof(string));//装柜日期
                excelTb.Columns.Add("GoodsNatureName", typeof(string));//类型
                excelTb.Columns.Add("ShippingMethodName", typeof(string));//运输方式
                excelTb.Columns.Add("GoodsName", typeof(string));//货物名称
                excelTb.Columns.Add("QTY", typeof(int));//数量
                excelTb.Columns.Add("Weight", typeof(decimal));//重量
                excelTb.Columns.Add("Volume", typeof(decimal));//体积
                excelTb.Columns.Add("ChargeVolume", typeof(decimal));//体积
                excelTb.Columns.Add("DistributionMethod", typeof(string));//配送方式
                excelTb.Columns.Add("DistributionRemarks", typeof(string));//放货备注
                excelTb.Columns.Add("ShipToContact", typeof(string));//联系人
                excelTb.Columns.Add("ShipToTel", typeof(string));//联系方式
                excelTb.Columns.Add("ShipAddress", typeof(string));//详细地址
                excelTb.Columns.Add("ShipToState", typeof(string));//州
                // Grand totals for the summary sheet, added up over all bills rather than per
                // sheet.
                int Number = 0;
                decimal Volume = 0, Weight = 0;

                for (int i = 0; i < containerSendWayBills.Count; i++)
                {
                    int start = 1;
                    Worksheet simpleItemWorkSheet = workbook.Worksheets[i + 1];
                    // Per-bill sheet name is the cleaned Marks followed directly by the bill Id,
                    // with no separator.
                    simpleItemWorkSheet.Name = RemoveSpecialCharacter(containerSendWayBills[i].Marks) + containerSendWayBills[i].Id.ToString();
                    // A bill without lines keeps the template content on its sheet apart from the
                    // new name; its header cells are not written and it adds nothing to the
                    // summary.
                    if (containerSendWayBills[i].WayBillVolumeCollection != null && containerSendWayBills[i].WayBillVolumeCollection.Count > 0)
                    {

                        List<ContainerWayBillVolumeModel> containerWayBillVolumes = containerSendWayBills[i].WayBillVolumeCollection;
                        // Per-bill item table imported at A9; Number_k, QTY_k, Weight_k0 and
                        // Weight_k1 are never set here, so those columns stay empty in every row
                        // while still taking their positions in the sheet.
                        DataTable itemTb = new DataTable();
                        itemTb.Columns.Add("Number_k", typeof(string));//柜编号
                        itemTb.Columns.Add("Number", typeof(string));//送货单号
                        itemTb.Columns.Add("GoodsNatureName", typeof(string));//类型
                        itemTb.Columns.Add("GoodsName", typeof(string));//品名
                        itemTb.Columns.Add("QTY", typeof(int));//件数
                        itemTb.Columns.Add("QTY_k", typeof(string));//第?件
                        itemTb.Columns.Add("Weight", typeof(decimal));//件重
                        itemTb.Columns.Add("Weight_k0", typeof(decimal));//14 KG/箱  1箱
                        itemTb.Columns.Add("Weight_k1", typeof(decimal));//14 KG  14KG
                        itemTb.Columns.Add("Volume", typeof(decimal));//单件体积
                        for (int j = 0; j < containerWayBillVolumes.Count; j++)
                        {
                            DataRow dataRow = excelTb.NewRow();
                            // Number carries the bill Id, not a line number.
                            dataRow["Number"] = containerSendWayBills[i].Id;
                            dataRow["Marks"] = containerSendWayBills[i].Marks;
                            dataRow["LoadingDate"] = containerSendWayBills[i].LoadingDate;
                            dataRow["GoodsNatureName"] = containerSendWayBills[i].GoodsNatureName;
                            dataRow["ShipToContact"] = containerSendWayBills[i].ShipToContact;
                            dataRow["ShipToTel"] = containerSendWayBills[i].ShipToTel;
                            dataRow["ShippingMethodName"] = containerSendWayBills[i].ShippingMethodName;
                            dataRow["ShipAddress"] = containerSendWayBills[i].ShipAddress;
                            dataRow["ShipToState"] = containerSendWayBills[i].ShipToState;
                            dataRow["GoodsName"] = containerWayBillVolumes[j].GoodsName;
                            dataRow["QTY"] = containerWayBillVolumes[j].QTY;
                            dataRow["Volume"] = containerWayBillVolumes[j].Volume;
                            // A missing Volume leaves ChargeVolume null for that row, while the
                            // running total below counts it as 0.
                            dataRow["ChargeVolume"] = containerWayBillVolumes[j].Volume * TinFee; //计费体积
                            dataRow["Weight"] = containerWayBillVolumes[j].Weight;
                            Number = Number + (containerWayBillVolumes[j].QTY.HasValue ? Convert.ToInt32(containerWayBillVolumes[j].QTY) : 0);
                            Volume += containerWayBillVolumes[j].Volume.HasValue ? Convert.ToDecimal(containerWayBillVolumes[j].Volume) : 0;
                            Weight += containerWayBillVolumes[j].Weight.HasValue ? Convert.ToDecimal(containerWayBillVolumes[j].Weight) : 0;

                            excelTb.Rows.Add(dataRow);

                            DataRow itemRow = itemTb.NewRow();
                            // The same line also goes to the per-bill table, with the bill Id in
                            // column B and values copied as they are, nulls included.
                            itemRow["Number"] = containerSendWayBills[i].Id;
                            itemRow["GoodsNatureName"] = containerSendWayBills[i].GoodsNatureName;
                            itemRow["GoodsName"] = containerWayBillVolumes[j].GoodsName;
                            itemRow["QTY"] = containerWayBillVolumes[j].QTY;
                            itemRow["Volume"] = containerWayBillVolumes[j].Volume;
                            itemRow["Weight"] = containerWayBillVolumes[j].Weight;
                            itemTb.Rows.Add(itemRow);
                        }
                        // Header cells of the per-bill sheet; H2 and I5 are set to empty strings
                        // and H6 to the text 0, replacing whatever the template held there.
                        simpleItemWorkSheet.Cells[1, 2].PutValue(containerSendWayBills[i].Marks);
                        simpleItemWorkSheet.Cells[1, 7].PutValue("");       //有毒
                        simpleItemWorkSheet.Cells[3, 2].PutValue(containerSendWayBills[i].ShipToContact);
                        simpleItemWorkSheet.Cells[3, 8].PutValue(containerSendWayBills[i].ShippingMethodName);
                        simpleItemWorkSheet.Cells[4, 2].PutValue(containerSendWayBills[i].ShipToTel);
                        simpleItemWorkSheet.Cells[4, 8].PutValue("");
                        simpleItemWorkSheet.Cells[5, 1].PutValue(containerSendWayBills[i].ShipAddress);
                        simpleItemWorkSheet.Cells[5, 7].PutValue("0");       //甩货柜
                        
                        int rowCount = containerWayBillVolumes.Count;
                        // Imported without column names, so the first line lands on zero-based row
                        // 8 (Excel row 9); these sheets get no totals row.
                        simpleItemWorkSheet.Cells.ImportDataTable(itemTb, false, "A9");
                    }
                }
                Worksheet mainTableWorkSheet = workbook.Worksheets[0];
                // The summary sheet is named after the first bill's InsideNO; reading element 0
                // makes an empty list throw here, before anything is saved.
                mainTableWorkSheet.Name = RemoveSpecialCharacter(containerSendWayBills[0].InsideNO);
                int billCount = containerSendWayBills.Count;
                // Summary rows start at zero-based row 1, leaving row 0 of the template untouched,
                // and the totals go in row 1 + row count, right after the last line, e.g. 5 lines
                // fill rows 1 to 5 and totals land on row 6.
                mainTableWorkSheet.Cells.ImportDataTable(excelTb, false, "A2");
                mainTableWorkSheet.Cells[1 + excelTb.Rows.Count, 6].PutValue(Number);
                mainTableWorkSheet.Cells[1 + excelTb.Rows.Count, 8].PutValue(Volume);
                mainTableWorkSheet.Cells[1 + excelTb.Rows.Count, 9].PutValue(Volume * TinFee);
                mainTableWorkSheet.Cells[1 + excelTb.Rows.Count, 7].PutValue(Weight);



                #endregion
                string fileName = Path.GetFileName(ExportPath);
                string extension = Path.GetExtension(ExportPath);
                newFileName = ExportPath.Replace(extension, ".xlsx");
                workbook.Worksheets.ActiveSheetIndex = 0;
                workbook.Worksheets[0].IsSelected = true;
                // Save picks the format from the .xlsx extension, and the first sheet, the
                // summary, is the one shown on opening.
                workbook.Save(newFileName);

            }
            catch (Exception ex)
            {
                // Failures reach the caller unchanged; the new file name is only returned after
                // the save succeeds.
                throw ex;
            }
            return newFileName;
        }
        /// <summary>
        /// 出货清单
        /// </summary>
        /// <param name="TemplatePath"></param>
        /// <param name="ExportPath"></param>
        /// <returns></returns>
        public static string ExportSendList_HS(UserSession userSession, string TemplatePath, string ExportPath, List<ContainerSendWayBillModel> containerSendWayBills)
        {
            string newFileName = "";
            try
            {
                // Sheet 0 is the per-bill layout and is copied Count - 1 times so bill j fills
                // sheet j.
                Workbook workbook = new Workbook(TemplatePath);
                //复制sheet
                for (int i = 1; i < containerSendWayBills.Count; i++)
                {
                    int num = workbook.Worksheets.AddCopy(0);
                }
                #region  导出文件
                string rootPath = ConfigHelper.GetConfigValue(ConfigKey.ImportFilePath);
                string filepath = $"{rootPath}\\{ExportFilePath.PeersPath}";
                for (int j = 0; j < containerSendWayBills.Count; j++)
                {
                    Worksheet workSheet = workbook.Worksheets[j];
                    // Sheet name is the cleaned Marks followed directly by the bill Id.
                    workSheet.Name = RemoveSpecialCharacter(containerSendWayBills[j].Marks) + containerSendWayBills[j].Id.ToString();
                    // Row 2 holds one text line with customer code (Marks), loading date and
                    // container number (ExternalNO); row 3 holds address, contact and phone on
                    // separate lines of one cell.
                    workSheet.Cells[2, 0].PutValue("客户代码："+ containerSendWayBills[j].Marks+ "    装柜日期：" + containerSendWayBills[j].LoadingDate + "  柜号：" + containerSendWayBills[j].ExternalNO);
                    workSheet.Cells[3, 0].PutValue("ADDRESS：" + containerSendWayBills[j].ShipAddress + "\nATTN：" + containerSendWayBills[j].ShipToContact + "\nTel：" + containerSendWayBills[j].ShipToTel);

                    // Columns A to H in this order; there is no weight column, yet the weight
                    // total is written to column J below.
                    DataTable excelTb = new DataTable();
                    excelTb.Columns.Add("SEQ", typeof(string));//序号
                    excelTb.Columns.Add("Number", typeof(string));//单号
                    excelTb.Columns.Add("GoodsName", typeof(string));//品名
                    excelTb.Columns.Add("QTY", typeof(int));//件数
                    excelTb.Columns.Add("Length", typeof(decimal));//长
                    excelTb.Columns.Add("Width", typeof(decimal));//宽
                    excelTb.Columns.Add("Height", typeof(decimal));//高
                    excelTb.Columns.Add("Volume", typeof(decimal));//体积
                    // Totals start from zero for each bill's sheet.
                    int QTY = 0;
                    decimal Volume = 0, Weight = 0;
                    for (int i = 0; i < containerSendWayBills[j].WayBillVolumeCollection.Count; i++)
                    {
                        if (containerSendWayBills[j].WayBillVolumeCollection != null && containerSendWayBills[j].WayBillVolumeCollection.Count > 0)
                        {
                            DataRow dataRow = excelTb.NewRow();
                            dataRow["GoodsName"] = containerSendWayBills[j].WayBillVolumeCollection[i].GoodsName;
                            dataRow["SEQ"] = i + 1;
                            dataRow["Number"] = containerSendWayBills[j].WayBillVolumeCollection[i].WayBillId;
                            // A missing QTY counts as 1 piece and missing dimensions as 0, so a
                            // line with any missing dimension gets volume 0.
                            dataRow["QTY"] = containerSendWayBills[j].WayBillVolumeCollection[i].QTY ?? 1;
                            dataRow["Length"] = containerSendWayBills[j].WayBillVolumeCollection[i].Length ?? 0;
                            dataRow["Width"] = containerSendWayBills[j].WayBillVolumeCollection[i].Width ?? 0;
                            dataRow["Height"] = containerSendWayBills[j].WayBillVolumeCollection[i].Height ?? 0;
                            decimal value = 0;
                            decimal l = 0;
                            decimal w = 0;
                            decimal h = 0;
                            int qty = 1;
                            // Each dimension is divided by 100 and rounded to two places, e.g. 125
                            // becomes 1.25; the result is kept in l, w or h for the volume and
                            // written back as text, which the decimal column converts again.
                            if (decimal.TryParse(dataRow["Length"].ToString(), out value))
                            {
                                l = Math.Round(value / 100, 2);
                                dataRow["Length"] = l.ToString();
                            }
                            if (decimal.TryParse(dataRow["Width"].ToString(), out value))
                            {
                                w = Math.Round(value / 100, 2);
                                dataRow["Width"] = w.ToString();
                            }
                            if (decimal.TryParse(dataRow["Height"].ToString(), out value))
                            {
                                h = Math.Round(value / 100, 2);
                                dataRow["Height"] = h.ToString();
                            }
                            // QTY is always set above, so qty ends up as the piece count, or 1
                            // when QTY was missing.
                            int.TryParse(dataRow["QTY"].ToString(), out qty);

                            // Line volume is the product of the converted dimensions and the piece
                            // count, e.g. 120 × 80 × 50 with 2 pieces gives 1.2 × 0.8 × 0.5 × 2 =
                            // 0.96; rounding to 20 places leaves such values as they are.
                            dataRow["Volume"] = Math.Round(l * w * h * qty, 20);
                            QTY += qty;
                            // The volume total adds the computed line volumes, not the Volume
                            // stored on the line, while Weight uses the stored value with a
                            // missing weight counted as 0.
                            Volume += Convert.ToDecimal(dataRow["Volume"]);
                            Weight += containerSendWayBills[j].WayBillVolumeCollection[i].Weight ?? 0;
                            excelTb.Rows.Add(dataRow);

                        }
                    }
                    // The table starts at A7 (zero-based row 6), so the totals row 6 + line count
                    // sits directly below it, e.g. 4 lines fill rows 6 to 9 and totals land on row
                    // 10; columns D, H and J take pieces, volume and weight.
                    int rowCount = containerSendWayBills[j].WayBillVolumeCollection.Count;
                    workSheet.Cells.ImportDataTable(excelTb, false, "A7");
                    workSheet.Cells[6 + rowCount, 3].PutValue(QTY);
                    workSheet.Cells[6 + rowCount, 7].PutValue(Volume);
                    workSheet.Cells[6 + rowCount, 9].PutValue(Weight);



                }
                #endregion
                string fileName = Path.GetFileName(ExportPath);
                string extension = Path.GetExtension(ExportPath);
                // As in the other exports, ExportPath's extension is swapped for .xlsx and Save
                // takes its format from it.
                newFileName = ExportPath.Replace(extension, ".xlsx");
                workbook.Worksheets.ActiveSheetIndex = 0;
                workbook.Worksheets[0].IsSelected = true;
                workbook.Save(newFileName);

            }
            catch (Exception ex)
            {
                // Failures reach the caller unchanged; the new file name is only returned after
                // the save succeeds.
                throw ex;
            }
            return newFileName;
        }
    }
}
