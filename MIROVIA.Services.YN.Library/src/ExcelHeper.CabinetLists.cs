/*
 * Both methods fill an Aspose.Cells template workbook for one container and save it as .xlsx. Each
 * one writes container details into the top of the first worksheet. It then builds a DataTable
 * with one row per entry in SendWayBillCollection, tracking quantity, weight and volume totals as
 * it goes. The table is imported at a fixed row with no header row, and the totals go in the cells
 * under their columns. userSession is not read by either method.
 */
using Aspose.Cells;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using MIROVIA.Services.YN.Model;
namespace MIROVIA.Services.YN.Library
{
    public partial class ExcelHeper
    {
        /// <summary>
        /// 打印整框清单 Model3模板
        /// </summary>
        public static string PrintCabinetList_QS(UserSession userSession, string TemplatePath, string ExportPath, ContainerSendModel containerSendModels)
        {
            // Stays empty if anything throws, but an exception always propagates, so callers only
            // ever get the saved file's path.
            string path = "";
            try
            {
                Workbook excelBook = new Workbook(TemplatePath);//打开模板文件
                Worksheet sheet = excelBook.Worksheets[0];
                // Row 0 holds the header: the ExternalNO/TitleNO pair goes in column C,
                // LoadingDate in G and InsideNO in J.
                sheet.Cells[0, 2].PutValue(containerSendModels.ExternalNO + "/" + containerSendModels.TitleNO);
                sheet.Cells[0, 6].PutValue(containerSendModels.LoadingDate);
                sheet.Cells[0, 9].PutValue(containerSendModels.InsideNO);
                System.Data.DataTable dt = new System.Data.DataTable();
                // Column order is what places each value in the sheet, because ImportDataTable
                // writes columns left to right from column A. QTY, Weight and Volume land in
                // columns C, D and E, which matches the total cells set below.
                dt.Columns.Add("No");
                dt.Columns.Add("ShippingMarksNumber");
                dt.Columns.Add("QTY");
                dt.Columns.Add("Weight");
                dt.Columns.Add("Volume");
                dt.Columns.Add("Freight");
                dt.Columns.Add("Tax");
                dt.Columns.Add("CustomsClearanceFee");
                dt.Columns.Add("CustomerName");
                dt.Columns.Add("Address");
                dt.Columns.Add("Tel");
                dt.Columns.Add("Postcode");
                dt.Columns.Add("UEN");
                int n = 1;
                int AllQty = 0;
                decimal AllVolume = 0;
                decimal AllWeight = 0;
                if (containerSendModels.SendWayBillCollection.Count > 0)
                {
                    for (int i = 0; i < containerSendModels.SendWayBillCollection.Count; i++)
                    {
                        DataRow dr = dt.NewRow();
                        // "NO" resolves to the "No" column because DataTable column lookup ignores
                        // case when no other column name differs only by case.
                        dr["NO"] = i + n;
                        dr["CustomerName"] = containerSendModels.SendWayBillCollection[i].CustomerName;
                        dr["ShippingMarksNumber"] = containerSendModels.SendWayBillCollection[i].ShippingMarksNumber;
                        // Zero or negative amounts print as blank cells. The totals below still
                        // add the raw values, including those amounts.
                        dr["QTY"] = containerSendModels.SendWayBillCollection[i].QTY > 0 ? containerSendModels.SendWayBillCollection[i].QTY.ToString() : "";
                        dr["Weight"] = containerSendModels.SendWayBillCollection[i].Weight > 0 ? containerSendModels.SendWayBillCollection[i].Weight.ToString() : "";
                        dr["Volume"] = containerSendModels.SendWayBillCollection[i].Volume > 0 ? containerSendModels.SendWayBillCollection[i].Volume.ToString() : "";
                        dr["Freight"] = containerSendModels.SendWayBillCollection[i].Freight > 0 ? containerSendModels.SendWayBillCollection[i].Freight.ToString() : "";
                        dr["Tax"] = containerSendModels.SendWayBillCollection[i].Tax > 0 ? containerSendModels.SendWayBillCollection[i].Tax.ToString() : "";
                        dr["CustomsClearanceFee"] = containerSendModels.SendWayBillCollection[i].CustomsClearanceFee > 0 ? containerSendModels.SendWayBillCollection[i].CustomsClearanceFee.ToString() : "";
                        dr["Address"] = containerSendModels.SendWayBillCollection[i].Address;
                        dr["Postcode"] = containerSendModels.SendWayBillCollection[i].Postcode;
                        dr["Tel"] = containerSendModels.SendWayBillCollection[i].Tel;
                        // Drops any fractional part from the text form and pads to two digits. For
                        // example, 3 becomes "03" and the UEN becomes InsideNO + "-03", while 12
                        // stays "12".
                        string SerialNumber = containerSendModels.SendWayBillCollection[i].SerialNumber.ToString().Split('.')[0];
                        SerialNumber = SerialNumber.Length < 2 ? "0" + SerialNumber : SerialNumber;
                        dr["UEN"] = containerSendModels.SendWayBillCollection[i].InsideNO + "-" + SerialNumber;
                        AllQty += Convert.ToInt32(containerSendModels.SendWayBillCollection[i].QTY);
                        AllVolume += Convert.ToDecimal(containerSendModels.SendWayBillCollection[i].Volume);
                        AllWeight += Convert.ToDecimal(containerSendModels.SendWayBillCollection[i].Weight);
                        dt.Rows.Add(dr);
                    }
                }
                // n is reused here as the waybill count to find the totals row. With an empty
                // collection, n is 0 and the totals land at row index 3.
                n = containerSendModels.SendWayBillCollection.Count;
                // No header row is written and data starts at A4 (row index 3). With 5 waybills,
                // rows 3–7 hold data and the totals at 3 + n fill row 8, directly below.
                sheet.Cells.ImportDataTable(dt, false, "A" + (4).ToString());
                sheet.Cells[3 + n, 2].PutValue(AllQty);
                sheet.Cells[3 + n, 3].PutValue(AllWeight);
                sheet.Cells[3 + n, 4].PutValue(AllVolume);

                string name = Path.GetFileName(ExportPath);
                string ext = Path.GetExtension(ExportPath);
                // Every occurrence of the extension text in the path is swapped, so "out\list.xls"
                // becomes "out\list.xlsx". ExportPath needs an extension, because String.Replace
                // throws on an empty search string.
                path = ExportPath.Replace(ext, ".xlsx");
                excelBook.Save(path);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return path;
        }
        /// <summary>
        /// 打印点柜清单 Model3
        /// </summary>
        public static string PrintCountingCabinetList_QS(UserSession userSession, string TemplatePath, string ExportPath, ContainerSendModel containerSendModels)
        {
            string path = "";
            try
            {
                Workbook excelBook = new Workbook(TemplatePath);//打开模板文件
                Worksheet sheet = excelBook.Worksheets[0];
                // One combined title string goes into cell A1. LoadingDate appears in whatever
                // form its ToString gives.
                string title = $@"No:{containerSendModels.InsideNO}    {containerSendModels.LoadingDate}装柜   柜号:{containerSendModels.ExternalNO}    封号:{containerSendModels.TitleNO}";
                sheet.Cells[0, 0].PutValue(title);
                System.Data.DataTable dt = new System.Data.DataTable();
                // The order gives Volume column D (index 3), QTY column E (index 4) and Weight
                // column H (index 7), matching the total cells written after the import.
                dt.Columns.Add("No");
                dt.Columns.Add("Number");
                dt.Columns.Add("ShippingMarksNumber");
                dt.Columns.Add("Volume");
                dt.Columns.Add("QTY");
                dt.Columns.Add("RealityQTY");
                dt.Columns.Add("GoodsName");
                dt.Columns.Add("Weight");
                dt.Columns.Add("Remarks");
                dt.Columns.Add("SalerName");
                int n = 1;
                int allQty = 0;
                decimal allVolume = 0;
                decimal allWeight = 0;
                if (containerSendModels.SendWayBillCollection.Count > 0)
                {
                    for (int i = 0; i < containerSendModels.SendWayBillCollection.Count; i++)
                    {
                        DataRow dr = dt.NewRow();
                        dr["NO"] = i + n;
                        dr["Number"] = containerSendModels.SendWayBillCollection[i].Number;
                        dr["ShippingMarksNumber"] = containerSendModels.SendWayBillCollection[i].ShippingMarksNumber;
                        dr["GoodsName"] = containerSendModels.SendWayBillCollection[i].GoodsName;
                        // The test is inverted compared with the other columns, but it has the
                        // same effect: quantities of zero or below print blank.
                        dr["QTY"] = containerSendModels.SendWayBillCollection[i].QTY <= 0 ? "" : containerSendModels.SendWayBillCollection[i].QTY.ToString();
                        // Always blank, so the sheet has an empty cell in this column for every
                        // row.
                        dr["RealityQTY"] = "";
                        dr["Volume"] = containerSendModels.SendWayBillCollection[i].Volume > 0 ? containerSendModels.SendWayBillCollection[i].Volume.ToString() : "";
                        dr["Weight"] = containerSendModels.SendWayBillCollection[i].Weight > 0 ? containerSendModels.SendWayBillCollection[i].Weight.ToString() : "";
                        dr["Remarks"] = containerSendModels.SendWayBillCollection[i].Remarks;
                        dr["SalerName"] = containerSendModels.SendWayBillCollection[i].SalerName;
                        allQty += Convert.ToInt32(containerSendModels.SendWayBillCollection[i].QTY);
                        allVolume += Convert.ToDecimal(containerSendModels.SendWayBillCollection[i].Volume);
                        allWeight += Convert.ToDecimal(containerSendModels.SendWayBillCollection[i].Weight);
                        dt.Rows.Add(dr);
                    }
                }
                n = containerSendModels.SendWayBillCollection.Count;
                // Import starts at A3 (row index 2), while totals still go at row index 3 + n.
                // With 5 waybills, data fills rows 2–6, row 7 stays untouched and the totals go in
                // row 8.
                sheet.Cells.ImportDataTable(dt, false, "A" + (3).ToString());
                sheet.Cells[3 + n, 4].PutValue(allQty);
                sheet.Cells[3 + n, 3].PutValue(allVolume);
                sheet.Cells[3 + n, 7].PutValue(allWeight);
                string name = Path.GetFileName(ExportPath);
                string ext = Path.GetExtension(ExportPath);
                // Same extension swap as the whole-container list: the saved file always ends in
                // .xlsx next to ExportPath.
                path = ExportPath.Replace(ext, ".xlsx");
                excelBook.Save(path);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return path;
        }
    }
}
