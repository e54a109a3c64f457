/*
 * Reads Excel workbooks into DataTables and fills template workbooks with Aspose.Cells to produce
 * picking labels, a per-cabinet waybill report and a monthly revenue report. Each export follows
 * the same path: load the template, write fixed header cells, build an all-string DataTable whose
 * column order matches the template's columns, import it at a fixed anchor cell, write totals at a
 * row offset from the imported row count, then save under the export path with its extension
 * replaced by ".xlsx". The picking label export also passes that saved path to TranferExcelToPDF,
 * so the save must come first. Cell indexes are zero-based throughout, so Cells[1, 4] is E2.
 */
using Aspose.Cells;
using Aspose.Cells.Drawing;
using log4net;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using MIROVIA.Services.YN.Model;

namespace MIROVIA.Services.YN.Library
{
    public partial class ExcelHeper
    {
        static readonly ILog logger = LogManager.GetLogger("logger");

        /// <summary>
        /// 读取Excel文件为DataTable
        /// </summary>
        /// <param name="FilePath">读取文件路径</param>
        /// <param name="Table">返回DataTable</param>
        /// <param name="SheetName">工作表名称</param>
        public static void ReadExcelFile(string FilePath, ref DataTable Table, string SheetName = null)
        {
            try
            {
                // Zero-based start of the export; row 0 is used unless a named sheet is matched
                // below.
                int firstRow = 0;
                int firstColumn = 0;
                Workbook book = new Workbook(FilePath);
                Worksheet ws = book.Worksheets[0];
                // When SheetName is blank or matches no sheet, the first worksheet is read from
                // row 0; only a matched sheet switches to row index 4, skipping four rows above
                // its header.
                if (!string.IsNullOrWhiteSpace(SheetName))
                {
                    foreach (Worksheet item in book.Worksheets)
                    {
                        if (item.Name == SheetName)
                        {
                            ws = item;
                            firstRow = 4;
                            break;
                        }
                    }
                }
                Aspose.Cells.Cells cells = ws.Cells;

                //Setting for exporting data table
                ExportTableOptions opts = new ExportTableOptions();
                // With ExportColumnName set, the first exported row supplies the column names and
                // is not returned as data; with a matched sheet that is row index 4 (Excel row 5),
                // and data starts at row 6.
                opts.ExportColumnName = true;
                // Every value comes back as its string form, so callers parse numbers and dates
                // themselves.
                opts.ExportAsString = true;

                Table = cells.ExportDataTable(firstRow, firstColumn, cells.MaxDataRow + 1, cells.MaxColumn + 1, opts);//检索所有的值 
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// 读取Excel文件为DataTable从某行某列开始
        /// </summary>
        /// <param name="FilePath">读取文件路径</param>
        /// <param name="Table">返回DataTable</param>
        /// <param name="FirstRow">起始行号</param>
        /// <param name="FirstColumn">起始列号</param>
        public static void ReadExcelFileFromRow(string FilePath, ref DataTable Table, int FirstRow, int FirstColumn)
        {
            try
            {
                Workbook book = new Workbook(FilePath);
                // Always reads the first worksheet; FirstRow and FirstColumn are zero-based, and
                // the row at FirstRow becomes the column names.
                Worksheet ws = book.Worksheets[0];
                Aspose.Cells.Cells cells = ws.Cells;

                //Setting for exporting data table
                ExportTableOptions opts = new ExportTableOptions();
                opts.ExportColumnName = true;
                opts.ExportAsString = true;

                Table = cells.ExportDataTable(FirstRow, FirstColumn, cells.MaxDataRow + 1, cells.MaxColumn + 1, opts);//检索所有的值 
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// 导出包裹捡货标签
        /// </summary>
        /// <param name="userSession">登录用户信息</param>
        /// <param name="TemplatePath">模板路径</param>
        /// <param name="ExportPath">导出路径</param>
        /// <param name="waybillPickingModels">运单拣货标签，行</param>
        public static void ExportPickingLabel_HM(UserSession userSession, string TemplatePath, string ExportPath, List<WaybillPickingModel> waybillPickingModels)
        {
            try
            {
                Workbook book = new Workbook(TemplatePath);
                // The template already has one sheet, so Count − 1 copies of sheet 0 give one
                // sheet per model; an empty list adds none, fills nothing, and the untouched
                // template is still saved.
                for (int i = 1; i < waybillPickingModels.Count; i++)
                {
                    book.Worksheets.AddCopy(0);
                }
                for (int k = 0; k < waybillPickingModels.Count; k++)
                {
                    // Sheet k belongs to model k, because every copy was appended after the
                    // template.
                    Worksheet sheet = book.Worksheets[k];
                    sheet.Cells[0, 0].PutValue(waybillPickingModels[k].CompanyName + "快递拣货单");
                    sheet.Cells[1, 0].PutValue("订单号: " + waybillPickingModels[k].Number);
                    sheet.Cells[2, 0].PutValue("出货渠道: " + waybillPickingModels[k].ShippingChannelName);
                    sheet.Cells[4, 0].PutValue("邮编: " + waybillPickingModels[k].Postcode);
                    sheet.Cells[5, 0].PutValue("打包备注: " + waybillPickingModels[k].Remarks);

                    sheet.Cells[1, 4].PutValue("会员号: " + waybillPickingModels[k].CustomerNumber);
                    sheet.Cells[2, 4].PutValue("国家: " + waybillPickingModels[k].PortName);
                    sheet.Cells[4, 4].PutValue("下单时间: " + waybillPickingModels[k].CreateDate);

                    //用于填充Excel的DataTable
                    DataTable pickingTable = new DataTable();
                    // Column order here is the order written into columns A to G from row 8, so it
                    // must follow the template layout.
                    pickingTable.Columns.Add("Id", typeof(string));
                    pickingTable.Columns.Add("ExpressNO", typeof(string));
                    pickingTable.Columns.Add("ShelfNO", typeof(string));
                    pickingTable.Columns.Add("Weight", typeof(string));
                    pickingTable.Columns.Add("QTY", typeof(string));
                    pickingTable.Columns.Add("GoodsName", typeof(string));
                    pickingTable.Columns.Add("Remarks", typeof(string));

                    decimal totalWeight = 0;
                    int totalPickingQty = 0;
                    if (waybillPickingModels[k].ExpressCollection.Count > 0)
                    {
                        // Row numbers shown on the label start at 1.
                        int baseid = 1;
                        for (int p = 0; p < waybillPickingModels[k].ExpressCollection.Count; p++)
                        {
                            DataRow pickRow = pickingTable.NewRow();
                            pickRow["Id"] = p + baseid;
                            pickRow["ExpressNO"] = waybillPickingModels[k].ExpressCollection[p].ExpressNO;
                            pickRow["Weight"] = waybillPickingModels[k].ExpressCollection[p].Weight;
                            pickRow["QTY"] = waybillPickingModels[k].ExpressCollection[p].PCS;
                            pickRow["ShelfNO"] = waybillPickingModels[k].ExpressCollection[p].ShelfNO;
                            pickRow["Remarks"] = waybillPickingModels[k].ExpressCollection[p].Remarks;
                            pickRow["GoodsName"] = waybillPickingModels[k].ExpressCollection[p].GoodsName;

                            decimal pickingWeight = 0M;
                            // A null or non-positive weight adds 0 to the total, although the row
                            // itself still shows the raw value.
                            if (waybillPickingModels[k].ExpressCollection[p].Weight != null && waybillPickingModels[k].ExpressCollection[p].Weight > 0)
                                pickingWeight = waybillPickingModels[k].ExpressCollection[p].Weight.Value;
                            totalWeight += pickingWeight;
                            // A missing piece count adds 0 to the package total.
                            int pickingPCS = waybillPickingModels[k].ExpressCollection[p].PCS.HasValue ? Convert.ToInt32(waybillPickingModels[k].ExpressCollection[p].PCS) : 0;
                            totalPickingQty += pickingPCS;
                            pickingTable.Rows.Add(pickRow);
                        }
                    }

                    // The total weight is turned into a double and rounded to two places for
                    // display, for example parcels of 1.234 and 2.5 give "总重量: 3.73".
                    sheet.Cells[3, 4].PutValue("总重量: " + Math.Round(double.Parse(totalWeight.ToString()), 2).ToString());
                    sheet.Cells[3, 0].PutValue("总包裹数: " + totalPickingQty.ToString());

                    // false leaves the column names out, so the first parcel row lands directly in
                    // row 8 under the template's own headings.
                    sheet.Cells.ImportDataTable(pickingTable, false, "A8");
                }
                string FileName = Path.GetFileName(ExportPath);
                string FileExtend = Path.GetExtension(ExportPath);
                // For example "out/label.xls" becomes "out/label.xlsx"; the returned workbook is
                // always saved in xlsx form.
                string NewFilePath = ExportPath.Replace(FileExtend, ".xlsx");
                book.Save(NewFilePath);
                TranferExcelToPDF(NewFilePath);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// 导出柜子报表
        /// </summary>
        /// <param name="userSession">用户登录信息</param>
        /// <param name="TemplatePath">模板路径</param>
        /// <param name="ExportPath">导出路径</param>
        /// <param name="v_ContainerModel">柜子结算模型</param>
        public static string ExportCabinetReport(UserSession userSession, string TemplatePath, string ExportPath, MIROVIA.Services.YN.Model.Container.V_ContainerModel v_ContainerModel, bool isIncludeExpressNo)
        {
            string FilePath = "";
            try
            {
                Workbook book = new Workbook(TemplatePath);
                //创建工作表并添加列名
                Worksheet sheet = book.Worksheets[0];
                // Header values fill B2, E2, H2, B3, E3, H3, B4, E4 and H4; B2 and E3 are set to
                // empty strings, clearing whatever the template held there.
                sheet.Cells[1, 1].PutValue("");
                sheet.Cells[1, 4].PutValue(v_ContainerModel.LoadingDate);
                sheet.Cells[1, 7].PutValue(v_ContainerModel.StartDate);
                sheet.Cells[2, 1].PutValue(v_ContainerModel.ExternalNO);
                sheet.Cells[2, 4].PutValue("");
                sheet.Cells[2, 7].PutValue(v_ContainerModel.FromPortName);
                sheet.Cells[3, 1].PutValue(v_ContainerModel.CMHC);
                sheet.Cells[3, 4].PutValue(v_ContainerModel.CabinetTypeName);
                sheet.Cells[3, 7].PutValue(v_ContainerModel.EndPortName);

                //用于填充Excel的DataTable
                decimal ExchangeRate = !v_ContainerModel.ExchangeRate.HasValue ? 1 : v_ContainerModel.ExchangeRate.Value;
                decimal e = 0;
                decimal rmb = 0;
                List<V_WayBillModel> WayBillList = v_ContainerModel.WayBillCollection;
                // With no waybills, no rows, sheet rename or totals are written and the
                // header-only workbook is saved.
                if (WayBillList.Count > 0)
                {
                    DataTable pickingTable = new DataTable();
                    pickingTable.Columns.Add("Number", typeof(string));
                    pickingTable.Columns.Add("Marks", typeof(string));
                    pickingTable.Columns.Add("QTY", typeof(string));
                    pickingTable.Columns.Add("Volume", typeof(string));
                    pickingTable.Columns.Add("Weight", typeof(string));
                    pickingTable.Columns.Add("UnitPrice", typeof(string));
                    pickingTable.Columns.Add("ActualPayment_r", typeof(string));
                    pickingTable.Columns.Add("ActualPayment", typeof(string));
                    //创建工作表并添加列名
                    sheet.Name = WayBillList[0].InsideNO == null ? "柜子" : WayBillList[0].InsideNO;
                    for (int i = 0; i < WayBillList.Count; i++)
                    {
                        DataRow newRow = pickingTable.NewRow();
                        newRow["Marks"] = WayBillList[i].Marks;
                        newRow["Number"] = WayBillList[i].Number;
                        newRow["Weight"] = WayBillList[i].Weight;
                        newRow["UnitPrice"] = WayBillList[i].UnitPrice;
                        newRow["QTY"] = WayBillList[i].QTY;
                        newRow["Volume"] = WayBillList[i].Volume;
                        // A null Weight or Volume counts as 0, so such a waybill no longer stops
                        // the report.
                        decimal af = CalculateFreight(new ContainerWayBillVolumeModel()
                        {
                            UnitPrice = Convert.ToDecimal(WayBillList[i].UnitPrice),
                            Weight = WayBillList[i].Weight.GetValueOrDefault(),
                            Volume = WayBillList[i].Volume.GetValueOrDefault(),
                            ChargeVolume = Convert.ToDecimal(WayBillList[i].ChargeVolume)
                        });
                        // Only a currency of exactly "RMB" goes to column G and the RMB total; any
                        // other value, including null or blank, goes to column H and the other
                        // total, so each row fills just one of the two payment columns.
                        if (!string.IsNullOrWhiteSpace(WayBillList[i].CurrencyNumber) && WayBillList[i].CurrencyNumber == "RMB")
                        {
                            newRow["ActualPayment_r"] = af;
                            rmb += af;
                        }
                        else
                        {
                            newRow["ActualPayment"] = af;
                            e += af;
                        }
                        pickingTable.Rows.Add(newRow);
                    }
                    sheet.Cells.ImportDataTable(pickingTable, false, "A7");
                    // Rows are imported from index 6 (A7), so n waybills fill indexes 6 to n + 5
                    // and the totals go on index n + 6; with 3 waybills the sums land in G10 and
                    // H10.
                    sheet.Cells[WayBillList.Count + 6, 6].PutValue(rmb);
                    sheet.Cells[WayBillList.Count + 6, 7].PutValue(e);
                }
                decimal ff = 0;
                string FileName = Path.GetFileName(ExportPath);
                string FileExtend = Path.GetExtension(ExportPath);
                // The returned path is the .xlsx file actually saved; an exception is rethrown
                // before the return, so callers never receive a path for a failed save.
                FilePath = ExportPath.Replace(FileExtend, ".xlsx");
                book.Save(FilePath);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return FilePath;
        }

        public static void ExportCabinetMonthlyReport(UserSession userSession, string TemplatePath, string ExportPath, List<ContainerTotalExpenseModel> v_WayBillModels, string mouth)
        {
            try
            {
                Workbook book = new Workbook(TemplatePath);
                //创建工作表并添加列名
                Worksheet sheet = book.Worksheets[0];
                // The month text is used both as the sheet name and as the title in A1.
                string sheetName = string.Format("示例物流{0}月份营业报表", mouth);
                sheet.Name = sheetName;
                sheet.Cells[0, 0].PutValue(sheetName);
                DataTable MonthlyTable = new DataTable();
                MonthlyTable.Columns.Add("No", typeof(string));
                MonthlyTable.Columns.Add("LoadingDate", typeof(string));
                MonthlyTable.Columns.Add("InsideNO", typeof(string));
                MonthlyTable.Columns.Add("ActualPayment_r", typeof(string));
                MonthlyTable.Columns.Add("ActualPayment", typeof(string));
                MonthlyTable.Columns.Add("TotalCost_r", typeof(string));
                MonthlyTable.Columns.Add("TotalCost", typeof(string));
                decimal r1 = 0;
                decimal r2 = 0;
                decimal r3 = 0;
                decimal r4 = 0;
                decimal ex = 1;
                decimal TotalProfitR = 0;
                if (v_WayBillModels.Count > 0)
                {
                    for (int i = 0; i < v_WayBillModels.Count; i++)
                    {
                        DataRow newRow = MonthlyTable.NewRow();
                        // A missing exchange rate counts as 1, so non-RMB amounts are then added
                        // to the profit unchanged.
                        ex = !v_WayBillModels[i].ExchangeRate.HasValue ? 1 : v_WayBillModels[i].ExchangeRate.Value;
                        newRow["No"] = i + 1;
                        // Keeps only the text before the first space of LoadingDate, dropping any
                        // time part; a null date gives an empty cell.
                        newRow["LoadingDate"] = v_WayBillModels[i].LoadingDate != null ? v_WayBillModels[i].LoadingDate.Split(' ')[0] : "";
                        newRow["InsideNO"] = v_WayBillModels[i].InsideNO;
                        // Missing amounts count as 0 in both the row and the totals.
                        decimal a1_r = !v_WayBillModels[i].ActualPayment_r.HasValue ? 0 : v_WayBillModels[i].ActualPayment_r.Value;
                        decimal a2_r = !v_WayBillModels[i].TotalCost_r.HasValue ? 0 : v_WayBillModels[i].TotalCost_r.Value;
                        decimal a2 = !v_WayBillModels[i].TotalCost.HasValue ? 0 : v_WayBillModels[i].TotalCost.Value;
                        decimal a1 = !v_WayBillModels[i].ActualPayment.HasValue ? 0 : v_WayBillModels[i].ActualPayment.Value;
                        newRow["ActualPayment_r"] = Math.Round(a1_r, 2);
                        newRow["ActualPayment"] = Math.Round(a1, 2);
                        newRow["TotalCost_r"] = Math.Round(a2_r, 2);
                        newRow["TotalCost"] = Math.Round(a2, 2);
                        // Totals add the rounded values, so each total matches the sum of the
                        // two-decimal cells shown above it.
                        r1 += Math.Round(a1_r, 2);
                        r2 += Math.Round(a1, 2);
                        r3 += Math.Round(a2_r, 2);
                        r4 += Math.Round(a2, 2);
                        // Per-row profit is the RMB income minus RMB cost, plus the non-RMB income
                        // minus cost divided by the exchange rate and rounded; for example 100 −
                        // 60 + round((50 − 20) / 6.5, 2) = 40 + 4.62 = 44.62. An exchange rate of
                        // 0 makes the decimal division throw DivideByZeroException, which is
                        // rethrown.
                        TotalProfitR += Math.Round(a1_r, 2) - Math.Round(a2_r, 2) + Math.Round((Math.Round(a1, 2) - Math.Round(a2, 2)) / ex, 2);
                        MonthlyTable.Rows.Add(newRow);
                    }
                }
                // Rows start at A3, so n rows fill indexes 2 to n + 1.
                sheet.Cells.ImportDataTable(MonthlyTable, false, "A3");
                // Totals go into columns D to G on index n + 3, leaving index n + 2 between them
                // and the last data row; with 2 rows, data sits in Excel rows 3 and 4 and totals
                // in row 6.
                sheet.Cells[3 + v_WayBillModels.Count, 3].PutValue(r1);
                sheet.Cells[3 + v_WayBillModels.Count, 4].PutValue(r2);
                sheet.Cells[3 + v_WayBillModels.Count, 5].PutValue(r3);
                sheet.Cells[3 + v_WayBillModels.Count, 6].PutValue(r4);
                // The converted profit goes to column C two rows below the totals, in row 8 for 2
                // rows; with an empty list the totals land in row 4 and the profit in C6, all
                // zero.
                sheet.Cells[5 + v_WayBillModels.Count, 2].PutValue(TotalProfitR);
                string FileName = Path.GetFileName(ExportPath);
                string FileExtend = Path.GetExtension(ExportPath);
                string NewFilePath = ExportPath.Replace(FileExtend, ".xlsx");
                book.Save(NewFilePath);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
