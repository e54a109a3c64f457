/*
 * Fills Aspose.Cells Excel templates with waybill and account statement data and saves each result
 * as an .xlsx file. Each method opens the template at TemplatePath and takes its first worksheet.
 * It builds a DataTable whose column order matches the template's columns and imports it at a
 * fixed start cell. It then writes any header, total or highlight cells and saves beside
 * ExportPath with the extension swapped for .xlsx. The methods share no state, and any exception
 * is caught and thrown again to the caller.
 */
using Aspose.Cells;
using MIROVIA.Services.YN.Model;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using log4net.Repository.Hierarchy;
using ICSharpCode.SharpZipLib.GZip;

namespace MIROVIA.Services.YN.Library
{
    /// <summary>
    /// Excel等文件帮助类
    /// </summary>
    public partial class ExcelHeper
    {
        /// <summary>
        /// 导出路单详情
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="TemplatePath"></param>
        /// <param name="ExportPath"></param>
        /// <param name="xbWayBillDetails"></param>
        public static void ExportWaybillDetails(UserSession userSession, string TemplatePath, string ExportPath, List<xbWayBillDetailModel> xbWayBillDetails)
        {
            // Loading the template, converting values and saving can all throw; the catch block
            // below rethrows whatever is raised.
            try
            {
                Workbook workbook = new Workbook(TemplatePath);
                Worksheet sheet = workbook.Worksheets[0];

                // ImportDataTable is called without field names, so values land by position. The
                // order of these Add calls decides which template column, A through N, each value
                // fills, and the 14 columns match the 14-column highlight range used below.
                DataTable dt = new DataTable();
                dt.Columns.Add("NO", typeof(string));
                dt.Columns.Add("Number", typeof(string));
                dt.Columns.Add("ShipAddress", typeof(string));
                dt.Columns.Add("ShipToPostCode", typeof(string));
                dt.Columns.Add("COMPANYNAME", typeof(string));
                dt.Columns.Add("ShipToContact", typeof(string));
                dt.Columns.Add("QTY", typeof(string));
                dt.Columns.Add("Weight", typeof(string));
                dt.Columns.Add("BAGNO", typeof(string));
                dt.Columns.Add("DESCRIPTION", typeof(string));
                dt.Columns.Add("DETAILPCS", typeof(string));
                dt.Columns.Add("ShipToTel", typeof(string));
                dt.Columns.Add("VALUEMYR", typeof(string));
                dt.Columns.Add("Remarks", typeof(string));
                // Holds zero-based worksheet row indexes of waybills to be painted red after the
                // import.
                List<long> FillColorRowNo = new List<long>();
                if (xbWayBillDetails.Count > 0)
                {
                    // With n = 1 the NO column counts from 1, so i = 0 writes 1.
                    int n = 1;
                    for (int i = 0; i < xbWayBillDetails.Count; i++)
                    {
                        DataRow dataRow = dt.NewRow();
                        // A null value converts to 0, and the value is written with two decimals,
                        // so 2.5 becomes "2.50".
                        decimal Weight = Convert.ToDecimal(xbWayBillDetails[i].Weight);
                        dataRow["NO"] = i + n;
                        dataRow["Number"] = xbWayBillDetails[i].TrackNo;
                        dataRow["ShipAddress"] = xbWayBillDetails[i].ShipAddress;
                        dataRow["ShipToPostCode"] = xbWayBillDetails[i].ShipToPostCode;
                        dataRow["COMPANYNAME"] = "";
                        dataRow["ShipToContact"] = xbWayBillDetails[i].ShipToContact;
                        dataRow["QTY"] = xbWayBillDetails[i].QTY;
                        dataRow["Weight"] = Weight.ToString("0.00");
                        dataRow["BAGNO"] = xbWayBillDetails[i].Account;
                        dataRow["DESCRIPTION"] = "配件";
                        dataRow["DETAILPCS"] = "";
                        dataRow["ShipToTel"] = xbWayBillDetails[i].ShipToTel;
                        dataRow["VALUEMYR"] = "";
                        dataRow["Remarks"] = "";
                        // A row is highlighted only when the waybill is not Paid and IsCabinet is
                        // non-blank and not "0".
                        if (xbWayBillDetails[i].PaymentStatus != PaymentStatus.Paid
                            && !string.IsNullOrWhiteSpace(xbWayBillDetails[i].IsCabinet)
                            && xbWayBillDetails[i].IsCabinet != "0")
                        {
                            // Data starts at A6, which is zero-based row 5, so waybill i sits at
                            // row i + 1 + 4. For i = 0 that gives 5, Excel row 6.
                            FillColorRowNo.Add(i + n + 4);
                        }
                        dt.Rows.Add(dataRow);
                    }

                }
                // The false argument suppresses a header row, so the first waybill goes straight
                // into A6.
                sheet.Cells.ImportDataTable(dt, false, "A6");

                Aspose.Cells.Style style = null;
                int index = workbook.Styles.Add(); // 返回新增style在styles 集合中的索引
                style = workbook.Styles[index];
                // Aspose shows ForegroundColor as a cell fill only with a solid pattern, which is
                // why Pattern is set next.
                style.ForegroundColor = System.Drawing.Color.Red; //设置前景色
                style.Pattern = BackgroundType.Solid;

                Aspose.Cells.Cells cells = sheet.Cells;
                style.HorizontalAlignment = Aspose.Cells.TextAlignmentType.Center; // 水平居中
                style.VerticalAlignment = Aspose.Cells.TextAlignmentType.Center; // 垂直居中
                style.Borders[Aspose.Cells.BorderType.TopBorder].LineStyle = Aspose.Cells.CellBorderType.Thin; // 细线
                style.Borders[Aspose.Cells.BorderType.BottomBorder].LineStyle = Aspose.Cells.CellBorderType.Thin;
                style.Borders[Aspose.Cells.BorderType.LeftBorder].LineStyle = Aspose.Cells.CellBorderType.Thin;
                style.Borders[Aspose.Cells.BorderType.RightBorder].LineStyle = Aspose.Cells.CellBorderType.Thin;
                if (FillColorRowNo != null)
                {
                    if (FillColorRowNo.Count > 0)
                    {
                        foreach (long RowNo in FillColorRowNo)
                        {
                            // CreateRange takes int row indexes, and the stored values are small
                            // enough for the cast.
                            int rowNo = (int)RowNo;
                            // Covers columns A through N, 14 in all, of one row. StyleFlag All =
                            // true applies every property of the style, so borders and centering
                            // are set along with the red fill.
                            Aspose.Cells.Range range1 = cells.CreateRange(rowNo, 0, 1, 14);
                            range1.ApplyStyle(style, new StyleFlag { All = true });
                        }
                    }
                }
                string filename = Path.GetFileName(ExportPath);
                string FileExtension = Path.GetExtension(ExportPath);
                // Swaps the extension for .xlsx, so "report.xls" becomes "report.xlsx". If
                // ExportPath has no extension, GetExtension returns an empty string and
                // String.Replace throws ArgumentException.
                string outPutFilePath = ExportPath.Replace(FileExtension, ".xlsx");
                workbook.Save(outPutFilePath);
            }
            catch (Exception ex)
            {

                // Any failure is passed to the caller, and no file is saved.
                throw ex;
            }
        }

        /// <summary>
        /// Writes one row per waybill with date, numbers, goods, weight, volume and price. Tax, pay
        /// charge and other costs are scaled by GetPercentage and freight comes from
        /// CalculateFreight, with a grand total written under the data.
        /// </summary>
        public static void ExportAccountStatement_MF(UserSession userSession, string TemplatePath, string ExportPath, AccountStatementModel accountStatementModel)
        {
            try
            {
                Workbook workbook = new Workbook(TemplatePath);
                Worksheet sheet = workbook.Worksheets[0];
                // If CompanyName is blank, the first waybill's CustomerName is used, which needs
                // at least one waybill; an empty list throws ArgumentOutOfRangeException here.
                if (string.IsNullOrWhiteSpace(accountStatementModel.CompanyName))
                {
                    accountStatementModel.CompanyName = accountStatementModel.v_WayBillModels[0].CustomerName;
                }
                int numOffset = 2;
                // Cell indexes are zero-based: [4, 1] is B5, and [4, numOffset + 13] is column 15,
                // cell P5.
                sheet.Cells[4, 1].PutValue(accountStatementModel.CompanyName);
                sheet.Cells[4, numOffset + 13].PutValue(accountStatementModel.BegEndDate);

                DataTable dt = new DataTable();
                dt.Columns.Add("CreateDate", typeof(string));
                dt.Columns.Add("InsideNO", typeof(string));
                dt.Columns.Add("ExternalNO", typeof(string));
                dt.Columns.Add("Marks", typeof(string));
                dt.Columns.Add("GoodsName", typeof(string));
                dt.Columns.Add("PortName", typeof(string));
                dt.Columns.Add("Weight", typeof(string));
                dt.Columns.Add("Volume", typeof(string));
                dt.Columns.Add("CurrencyName", typeof(string));
                dt.Columns.Add("UnitPrice", typeof(string));
                dt.Columns.Add("Freight", typeof(string));
                dt.Columns.Add("Tax", typeof(string));
                dt.Columns.Add("PayCharge", typeof(string));
                dt.Columns.Add("OtherTotalCost", typeof(string));
                dt.Columns.Add("TotalAmount", typeof(string));
                dt.Columns.Add("Remarks", typeof(string));
                // Accumulates each row's TotalAmount for the total cell written after the import.
                decimal total = 0;//合计行
                if (accountStatementModel.v_WayBillModels.Count > 0)
                {
                    for (int i = 0; i < accountStatementModel.v_WayBillModels.Count; i++)
                    {
                        DataRow dataRow = dt.NewRow();

                        // Tax, pay charge and other costs are scaled by this percentage. A null Weight
                        // or Volume counts as 0.
                        decimal percentage = GetPercentage(new ContainerWayBillVolumeModel
                        {
                            UnitPrice = Convert.ToDecimal(accountStatementModel.v_WayBillModels[i].UnitPrice),
                            Weight = accountStatementModel.v_WayBillModels[i].Weight.GetValueOrDefault(),
                            Volume = accountStatementModel.v_WayBillModels[i].Volume.GetValueOrDefault(),
                            ChargeVolume = Convert.ToDecimal(accountStatementModel.v_WayBillModels[i].ChargeVolume)
                        });
                        // Adds seven fee fields and subtracts PreferentialAmount before scaling.
                        // Null fields convert to 0, so fees of 10 and 5 with a preferential amount
                        // of 3 give 12.
                        decimal OtherTotalCost = Convert.ToDecimal(accountStatementModel.v_WayBillModels[i].ExtrasAmount)
                                               + Convert.ToDecimal(accountStatementModel.v_WayBillModels[i].DeliveryCharge)
                                               + Convert.ToDecimal(accountStatementModel.v_WayBillModels[i].PackingCharge)
                                               + Convert.ToDecimal(accountStatementModel.v_WayBillModels[i].SpecialOperationFee)
                                               + Convert.ToDecimal(accountStatementModel.v_WayBillModels[i].CustomsClearanceFee)
                                               + Convert.ToDecimal(accountStatementModel.v_WayBillModels[i].InsuranceCost)
                                               + Convert.ToDecimal(accountStatementModel.v_WayBillModels[i].FumigationCost)
                                               - Convert.ToDecimal(accountStatementModel.v_WayBillModels[i].PreferentialAmount);
                        // Keeps only the text before the first space, dropping a time part; a null
                        // CreateDate throws.
                        dataRow["CreateDate"] = accountStatementModel.v_WayBillModels[i].CreateDate.Split(' ')[0];
                        dataRow["InsideNO"] = accountStatementModel.v_WayBillModels[i].InsideNO;
                        dataRow["Marks"] = accountStatementModel.v_WayBillModels[i].Marks;
                        dataRow["PortName"] = accountStatementModel.v_WayBillModels[i].PortName;
                        dataRow["PortName"] = accountStatementModel.v_WayBillModels[i].QTY;
                        dataRow["GoodsName"] = accountStatementModel.v_WayBillModels[i].GoodsName;
                        dataRow["Weight"] = accountStatementModel.v_WayBillModels[i].Weight;
                        dataRow["Volume"] = accountStatementModel.v_WayBillModels[i].Volume;
                        dataRow["CurrencyName"] = accountStatementModel.v_WayBillModels[i].CurrencyName;
                        dataRow["UnitPrice"] = accountStatementModel.v_WayBillModels[i].UnitPrice;
                        // Scales and rounds to two decimals with Math.Round's default banker's
                        // rounding. A tax of 10 at a percentage of 0.5 gives 5.00, and a midpoint
                        // such as 2.345 rounds to 2.34.
                        decimal Tax = Math.Round((accountStatementModel.v_WayBillModels[i].Tax.GetValueOrDefault() * percentage), 2);
                        decimal PayCharge = Math.Round((accountStatementModel.v_WayBillModels[i].PayCharge.GetValueOrDefault() * percentage), 2);
                        OtherTotalCost = Math.Round((OtherTotalCost * percentage), 2);
                        dataRow["Tax"] = Tax;
                        dataRow["PayCharge"] = PayCharge;
                        dataRow["OtherTotalCost"] = OtherTotalCost;
                        // Gets freight from the same four inputs passed to GetPercentage, and it
                        // is not rounded here.
                        decimal Freight = CalculateFreight(new ContainerWayBillVolumeModel
                        {
                            UnitPrice = Convert.ToDecimal(accountStatementModel.v_WayBillModels[i].UnitPrice),
                            Weight = accountStatementModel.v_WayBillModels[i].Weight.GetValueOrDefault(),
                            Volume = accountStatementModel.v_WayBillModels[i].Volume.GetValueOrDefault(),
                            ChargeVolume = Convert.ToDecimal(accountStatementModel.v_WayBillModels[i].ChargeVolume)
                        });
                        // Sums the scaled, rounded charges with freight, so freight 100, tax 5,
                        // pay charge 2 and other costs 3 give 110.
                        decimal TotalAmount = Freight + Tax + PayCharge + OtherTotalCost;
                        dataRow["Freight"] = Freight;
                        dataRow["TotalAmount"] = TotalAmount;
                        dataRow["Remarks"] = accountStatementModel.v_WayBillModels[i].Remarks;
                        total += Convert.ToDecimal(TotalAmount);
                        dt.Rows.Add(dataRow);
                    }

                }
                // Data starts at zero-based row 6, Excel row 7, across 16 columns A to P, with
                // TotalAmount in column O.
                sheet.Cells.ImportDataTable(dt, false, "A7");
                // Places the total on the first row after the data in column index 14, O, under
                // the TotalAmount column. With 3 waybills in rows 6 to 8, the total lands in row
                // 9, Excel row 10.
                sheet.Cells[6 + accountStatementModel.v_WayBillModels.Count, numOffset + 12].PutValue(total);
                string filename = Path.GetFileName(ExportPath);
                string FileExtension = Path.GetExtension(ExportPath);
                // Same extension swap as the waybill export, with the same exception when
                // ExportPath has no extension.
                string outPutFilePath = ExportPath.Replace(FileExtension, ".xlsx");
                workbook.Save(outPutFilePath);
            }
            catch (Exception ex)
            {

                throw ex;
            }
        }

        /// <summary>
        /// Writes one row per waybill with date, number, quantity, charged volume, channel, port,
        /// goods and actual payment, followed by a currency-prefixed total of the actual payments.
        /// </summary>
        public static void ExportAccountStatement_HM(UserSession userSession, string TemplatePath, string ExportPath, AccountStatementModel accountStatementModel)
        {
            try
            {
                Workbook workbook = new Workbook(TemplatePath);
                Worksheet sheet = workbook.Worksheets[0];
                if (string.IsNullOrWhiteSpace(accountStatementModel.CompanyName))
                {
                    // Like the MF export, this fallback needs at least one waybill when
                    // CompanyName is blank.
                    accountStatementModel.CompanyName = accountStatementModel.v_WayBillModels[0].CustomerName;
                }
                int numOffset = 0;
                // [7, 2] is cell C8, and the start and end dates go to G8 and J8.
                sheet.Cells[7, 2].PutValue(accountStatementModel.CompanyName);
                // BegEndDate must be split by "至" into start and end parts. Without that
                // separator, element [1] on the next line throws IndexOutOfRangeException.
                sheet.Cells[7, numOffset + 6].PutValue(accountStatementModel.BegEndDate.Split(new string[] { "至" }, StringSplitOptions.None)[0]);
                sheet.Cells[7, numOffset + 9].PutValue(accountStatementModel.BegEndDate.Split(new string[] { "至" }, StringSplitOptions.None)[1]);

                DataTable dt = new DataTable();
                dt.Columns.Add("Seq", typeof(string));
                dt.Columns.Add("CreateDate", typeof(string));
                dt.Columns.Add("Number", typeof(string));
                dt.Columns.Add("TrackNo", typeof(string));
                dt.Columns.Add("QTY", typeof(string));
                dt.Columns.Add("Volume", typeof(string));
                dt.Columns.Add("ShippingChannelName", typeof(string));
                dt.Columns.Add("PortName", typeof(string));
                dt.Columns.Add("GoodsName", typeof(string));
                dt.Columns.Add("ActualPayment", typeof(string));
                dt.Columns.Add("Remarks", typeof(string));
                decimal total = 0;//合计行
                if (accountStatementModel.v_WayBillModels.Count > 0)
                {
                    for (int i = 0; i < accountStatementModel.v_WayBillModels.Count; i++)
                    {
                        DataRow dataRow = dt.NewRow();
                        // The sequence column is left blank for every row.
                        dataRow["Seq"] = "";
                        dataRow["CreateDate"] = accountStatementModel.v_WayBillModels[i].CreateDate.Split(' ')[0];
                        dataRow["Number"] = accountStatementModel.v_WayBillModels[i].Number;
                        dataRow["ShippingChannelName"] = accountStatementModel.v_WayBillModels[i].ShippingChannelName;
                        dataRow["PortName"] = accountStatementModel.v_WayBillModels[i].PortName;
                        dataRow["GoodsName"] = accountStatementModel.v_WayBillModels[i].GoodsName;
                        dataRow["QTY"] = accountStatementModel.v_WayBillModels[i].QTY;
                        // The Volume column is filled from ChargeVolume, not Volume.
                        dataRow["Volume"] = accountStatementModel.v_WayBillModels[i].ChargeVolume;
                        dataRow["ActualPayment"] = accountStatementModel.v_WayBillModels[i].ActualPayment;
                        dataRow["Remarks"] = accountStatementModel.v_WayBillModels[i].Remarks;
                        // A null ActualPayment converts to 0 and adds nothing to the total.
                        total += Convert.ToDecimal(accountStatementModel.v_WayBillModels[i].ActualPayment);
                        dt.Rows.Add(dataRow);
                    }
                    // Unlike the MF export, the import and the total run only when there are
                    // waybills. An empty list saves the template with just the header cells, or
                    // throws at the fallback when CompanyName is blank.
                    sheet.Cells.ImportDataTable(dt, false, "A10");
                    // Data fills zero-based rows 9 to 8 + count, and the total sits at 12 + count,
                    // leaving three rows in between. With 2 waybills in rows 9 and 10, the total
                    // goes to row 14, Excel C15, as the first waybill's CurrencyName, a colon and
                    // the sum.
                    sheet.Cells[12 + accountStatementModel.v_WayBillModels.Count, numOffset + 2].PutValue(accountStatementModel.v_WayBillModels[0].CurrencyName + ":" + total.ToString());
                }
                string filename = Path.GetFileName(ExportPath);
                string FileExtension = Path.GetExtension(ExportPath);
                string outPutFilePath = ExportPath.Replace(FileExtension, ".xlsx");
                workbook.Save(outPutFilePath);
            }
            catch (Exception ex)
            {

                // Failures reach the caller, and no output file is written.
                throw ex;
            }
        }
    }
}
