/*
 * Fills Aspose.Cells workbook templates with shipping data and saves them as .xlsx files. Each
 * method loads the template from TemplatePath and writes header values into fixed cells. It then
 * builds a DataTable whose column order must match the template's columns, and imports it without
 * a header row at a fixed anchor cell. Subtotal or total cells go at row offsets worked out from
 * the number of imported rows. The output path is ExportPath with its extension swapped for
 * ".xlsx". Exceptions are caught and thrown again to the caller.
 */
using Aspose.Cells;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using MIROVIA.Services.YN.Model;

namespace MIROVIA.Services.YN.DAL
{
    public partial class ExcelHeper
    {
        /// <summary>
        /// Builds one workbook where sheet 0 lists every item in sendWaybillModels_i, with a
        /// highlighted subtotal row after each run of equal ShippingMarksNumber. Each entry of
        /// sendWaybillModels gets its own later sheet, listing its DeclareCollection and ending in
        /// a summary row. Returns the path the workbook was saved to.
        /// </summary>
        public static string PrintCommercialInvoiceList_XC(UserSession userSession, string TemplatePath, string ExportPath, List<SendWaybillModel> sendWaybillModels, List<SendWaybillModel> sendWaybillModels_i)
        {
            string filePath = "";
            try
            {
                //初始化对象
                Workbook wb = new Workbook(TemplatePath);

                //一次性复制所有sheet表单
                if (sendWaybillModels.Count > 0)
                {
                    // Starts at 1 because the template already holds one customer sheet at index
                    // 1. Each AddCopy(1) appends one more copy of it, so 3 models give 2 copies
                    // and sheets 1 to 3. Sheet 1 must exist in the template.
                    for (int i = 1; i < sendWaybillModels.Count; i++)
                    {
                        var j = wb.Worksheets.AddCopy(1);
                    }
                }
                else
                {
                    // With no per-customer models, the template customer sheet is dropped, leaving
                    // only the summary sheet.
                    wb.Worksheets.RemoveAt(1);
                }


                // Shared highlight style for subtotal and summary rows, registered in the
                // workbook's style collection: bold 18pt black text on solid yellow, centred, thin
                // border on all four sides.
                Aspose.Cells.Style style_h = null;
                style_h = wb.Styles[wb.Styles.Add()];
                style_h.Font.Color = System.Drawing.Color.Black;
                style_h.Font.Size = 18;
                style_h.ForegroundColor = System.Drawing.Color.Yellow;
                style_h.Pattern = Aspose.Cells.BackgroundType.Solid;
                style_h.Font.IsBold = true;
                style_h.HorizontalAlignment = TextAlignmentType.Center;
                style_h.Borders[BorderType.LeftBorder].LineStyle = CellBorderType.Thin;  //应用左边界线  
                style_h.Borders[BorderType.RightBorder].LineStyle = CellBorderType.Thin;  //应用右边界线  
                style_h.Borders[BorderType.TopBorder].LineStyle = CellBorderType.Thin;  //应用上边界线  
                style_h.Borders[BorderType.BottomBorder].LineStyle = CellBorderType.Thin;  //应用下边界线 


                if (sendWaybillModels_i.Count > 0)
                {
                    Worksheet sheet = wb.Worksheets[0];
                    // The sheet name comes from the first item's InsideNO after
                    // RemoveSpecialCharacter, with a fixed default when InsideNO is null.
                    sheet.Name = sendWaybillModels_i[0].InsideNO == null ? "柜子" : RemoveSpecialCharacter(sendWaybillModels_i[0].InsideNO);
                    sheet.Cells[1, 1].PutValue(sendWaybillModels_i[0].InsideNO);
                    sheet.Cells[1, 7].PutValue(sendWaybillModels_i[0].LoadingDate);

                    // The price and amount headers show the first item's CurrencyNumber, so the
                    // whole sheet is labelled with one currency.
                    sheet.Cells[2, 5].PutValue($"单价  \r\n UNIT PRICE({sendWaybillModels_i[0].CurrencyNumber})");
                    sheet.Cells[2, 6].PutValue($"金额 \r\nTOTAL({sendWaybillModels_i[0].CurrencyNumber})");

                    // Eight columns land in A to H from worksheet row index 3. Column names are
                    // not written because the import skips headers, so only the order matters.
                    DataTable dt = new DataTable();
                    dt.Columns.Add("ShippingMarksNumber", typeof(string));
                    dt.Columns.Add("GoodsName", typeof(string));
                    dt.Columns.Add("OuterPackages", typeof(string));
                    dt.Columns.Add("QTY", typeof(string));
                    dt.Columns.Add("Price", typeof(string));
                    dt.Columns.Add("Amount", typeof(decimal));
                    dt.Columns.Add("Weight", typeof(string));
                    dt.Columns.Add("Remarks", typeof(string));

                    int NO = 1;
                    int OutQTYTotal = 0;
                    decimal AmountTotal = 0;

                    int OutQTYTotal_row = 0;
                    decimal AmountTotal_row = 0;
                    string ShippingMarksNumberTotal = "";

                    List<int> IndexStyle = new List<int>();

                    // haIndex starts at -1 and grows by one per subtotal row. Each stored style
                    // index is then the subtotal's DataTable row index minus one, which the
                    // styling loop turns back into a worksheet row by adding 4.
                    int haIndex = 0-1;
                    for (int i = 0; i < sendWaybillModels_i.Count; i++)
                    {
                        if (i >= 1)
                        {
                            // A subtotal is emitted whenever the mark changes from the previous
                            // item. Input must be grouped by ShippingMarksNumber: a mark that
                            // appears in two separate runs gets two subtotals.
                            if (sendWaybillModels_i[i].ShippingMarksNumber!= ShippingMarksNumberTotal)
                            {
                                DataRow dr_1 = dt.NewRow();
                                // The subtotal row takes its mark, QTY and CurrencyNumber from the
                                // previous item, the last of the closing run. The currency code
                                // goes into the Price column and the QTY value into the
                                // OuterPackages column.
                                dr_1["ShippingMarksNumber"] = sendWaybillModels_i[i-1].ShippingMarksNumber;
                                dr_1["OuterPackages"] = sendWaybillModels_i[i - 1].QTY;
                                dr_1["QTY"] = OutQTYTotal_row;
                                dr_1["Price"] = sendWaybillModels_i[i - 1].CurrencyNumber;
                                dr_1["Amount"] = AmountTotal_row;
                                // Remarks is the text of the run's amount sum followed directly by
                                // the item's Remarks, with no separator.
                                dr_1["Remarks"] = $"{AmountTotal_row}{sendWaybillModels_i[i-1].Remarks}";
                                // Trace for marks A, A, B: at i=2 the subtotal becomes DataTable
                                // row 2 and is stored as 2 + (-1) = 1, and 4 + 1 = 5 is worksheet
                                // row 3 + 2.
                                IndexStyle.Add(i + haIndex);
                                haIndex++;
                                // The run totals are reset before the current item is added, so it
                                // counts toward the new run.
                                AmountTotal_row = 0;
                                OutQTYTotal_row = 0;
                                dt.Rows.Add(dr_1);
                            }

                        }
                        // Updated after the comparison so the next item is checked against this
                        // one. At i=0 no check happens, so the starting empty value never triggers
                        // a subtotal.
                        ShippingMarksNumberTotal = sendWaybillModels_i[i].ShippingMarksNumber;


                        DataRow dr = dt.NewRow();
                        dr["ShippingMarksNumber"] = sendWaybillModels_i[i].ShippingMarksNumber;
                        dr["GoodsName"] = sendWaybillModels_i[i].DeclareName;
                        dr["OuterPackages"] = sendWaybillModels_i[i].OutQTY;
                        dr["Price"] = sendWaybillModels_i[i].Price;
                        dr["QTY"] = sendWaybillModels_i[i].DeclareQTY;
                        // Each item row shows its amount rounded to 2 decimals.
                        dr["Amount"] = Math.Round(Convert.ToDecimal(sendWaybillModels_i[i].Amount), 2);
                        dr["Weight"] = "";
                        dr["Remarks"] = "";

                        // DeclareQTY must be convertible by Convert.ToInt32; a conversion
                        // exception leaves the method through the catch.
                        OutQTYTotal += Convert.ToInt32(sendWaybillModels_i[i].DeclareQTY);
                        AmountTotal += Convert.ToDecimal(sendWaybillModels_i[i].Amount);

                        OutQTYTotal_row += Convert.ToInt32(sendWaybillModels_i[i].DeclareQTY);
                        // The run sum adds the rounded amounts, so a subtotal equals the sum of
                        // the displayed rows: 10.004 and 5.006 show as 10.00 and 5.01 and total
                        // 15.01.
                        AmountTotal_row += Math.Round(Convert.ToDecimal(sendWaybillModels_i[i].Amount), 2);
                        dt.Rows.Add(dr);

                        // The last item closes the final run, since no later mark change will do
                        // it.
                        if (i == sendWaybillModels_i.Count-1)
                        {
                            DataRow dr_1 = dt.NewRow();
                            dr_1["ShippingMarksNumber"] = sendWaybillModels_i[i].ShippingMarksNumber;
                            dr_1["OuterPackages"] = sendWaybillModels_i[i].QTY;
                            dr_1["QTY"] = OutQTYTotal_row;
                            dr_1["Price"] = sendWaybillModels_i[i].CurrencyNumber;
                            dr_1["Amount"] = AmountTotal_row;
                            dr_1["Remarks"] = $"{AmountTotal_row}{sendWaybillModels_i[i].Remarks}";
                            // The +1 accounts for the item row just added. With marks A, A, B the
                            // final subtotal is DataTable row 4, stored as 2 + 0 + 1 = 3, which is
                            // worksheet row 7.
                            IndexStyle.Add(i + haIndex+1);
                            dt.Rows.Add(dr_1);
                        }
                    }
                    NO = sendWaybillModels_i.Count;


                    // "A4" is worksheet row index 3, so DataTable row r lands at worksheet row 3 +
                    // r.
                    sheet.Cells.ImportDataTable(dt, false, "A4");

                    for (int i = 0; i < IndexStyle.Count; i++)
                    {
                        // Only columns A to G (0 to 6) of each subtotal row are styled; the
                        // Remarks column H keeps the template's formatting.
                        sheet.Cells[4 + IndexStyle[i], 0].SetStyle(style_h);
                        sheet.Cells[4 + IndexStyle[i], 1].SetStyle(style_h);
                        sheet.Cells[4 + IndexStyle[i], 2].SetStyle(style_h);
                        sheet.Cells[4 + IndexStyle[i], 3].SetStyle(style_h);
                        sheet.Cells[4 + IndexStyle[i], 4].SetStyle(style_h);
                        sheet.Cells[4 + IndexStyle[i], 5].SetStyle(style_h);
                        sheet.Cells[4 + IndexStyle[i], 6].SetStyle(style_h);
                    }
                }


                if (sendWaybillModels.Count > 0)
                {
                    for (int i = 0; i < sendWaybillModels.Count; i++)
                    {
                        // Sheet i + 1 exists because of the copies made at the start; sheet 0 is
                        // the summary.
                        Worksheet sheet = wb.Worksheets[i + 1];
                        // The sheet name uses the customer's ShippingMarksNumber after
                        // RemoveSpecialCharacter, with a fixed default when it is null.
                        sheet.Name = sendWaybillModels[i].ShippingMarksNumber == null ? "客户" : RemoveSpecialCharacter(sendWaybillModels[i].ShippingMarksNumber);
                        sheet.Cells[1, 1].PutValue(sendWaybillModels[i].InsideNO);
                        sheet.Cells[1, 6].PutValue(sendWaybillModels[i].LoadingDate);
                        sheet.Cells[2, 1].PutValue(sendWaybillModels[i].ShippingMarksNumber);
                        // The customer template puts its price and amount headers on row index 6,
                        // directly above the data anchor A8.
                        sheet.Cells[6, 3].PutValue($"单价  \r\n UNIT PRICE({sendWaybillModels[i].CurrencyNumber})");
                        sheet.Cells[6, 4].PutValue($"金额 \r\nTOTAL({sendWaybillModels[i].CurrencyNumber})");
                        sheet.Cells[3, 1].PutValue(sendWaybillModels[i].ShipAddress);
                        sheet.Cells[3, 6].PutValue($"{sendWaybillModels[i].UEN}  {sendWaybillModels[i].CompanyName}");
                        sheet.Cells[4, 6].PutValue(sendWaybillModels[i].QTY);
                        sheet.Cells[5, 1].PutValue(sendWaybillModels[i].Remarks);

                        // Seven columns fill A to G from worksheet row index 7.
                        DataTable dt = new DataTable();
                        dt.Columns.Add("No", typeof(string));
                        dt.Columns.Add("GoodsName", typeof(string));
                        dt.Columns.Add("QTY", typeof(string));
                        dt.Columns.Add("Price", typeof(string));
                        dt.Columns.Add("Amount", typeof(string));
                        dt.Columns.Add("Weight", typeof(string));
                        dt.Columns.Add("Remarks", typeof(string));

                        int NO = 1;

                        int OutQTYTotal = 0;
                        decimal AmountTotal = 0;

                        int OutQTYTotal_row = 0;
                        decimal AmountTotal_row = 0;

                        List<int> IndexStyle = new List<int>();

                        if (sendWaybillModels[i].DeclareCollection.Count > 0)
                        {
                            for (int j = 0; j < sendWaybillModels[i].DeclareCollection.Count; j++)
                            {
                                DataRow dr = dt.NewRow();
                                // The numbering runs 1, 2, 3 because NO is still 1 here. The "NO"
                                // key finds the "No" column because DataTable column lookup falls
                                // back to a case-insensitive match.
                                dr["NO"] = j + NO;
                                dr["GoodsName"] = sendWaybillModels[i].DeclareCollection[j].DeclareName;
                                dr["Price"] = sendWaybillModels[i].DeclareCollection[j].Price;
                                dr["QTY"] = sendWaybillModels[i].DeclareCollection[j].QTY;
                                dr["Amount"] = Math.Round((decimal)sendWaybillModels[i].DeclareCollection[j].Amount,2);
                                dr["Weight"] = "";
                                dr["Remarks"] = "";

                                OutQTYTotal += Convert.ToInt32(sendWaybillModels[i].DeclareCollection[j].QTY);
                                AmountTotal += Convert.ToDecimal(sendWaybillModels[i].DeclareCollection[j].Amount);


                                OutQTYTotal_row += Convert.ToInt32(sendWaybillModels[i].DeclareCollection[j].QTY);
                                AmountTotal_row += Math.Round(Convert.ToDecimal(sendWaybillModels[i].DeclareCollection[j].Amount),2);


                                dt.Rows.Add(dr);

                                // After the last declaration a summary row is added that holds
                                // only a fixed label, the quantity sum and the rounded amount sum.
                                if (j == sendWaybillModels[i].DeclareCollection.Count-1)
                                {
                                    DataRow dr_1 = dt.NewRow();
                                    dr_1["GoodsName"] = "汇总";
                                    dr_1["QTY"] = OutQTYTotal_row;
                                    dr_1["Amount"] = AmountTotal_row;
                                    dt.Rows.Add(dr_1);
                                }
                            }
                        }
                        // NO is set to the declaration count so the summary row, at DataTable
                        // index NO, can be found. With 3 declarations it sits at worksheet row 7 +
                        // 3 = 10, which equals 8 + (3 - 1).
                        NO = sendWaybillModels[i].DeclareCollection.Count;


                        sheet.Cells.ImportDataTable(dt, false, "A8");
                        // Styles columns B to E (GoodsName, QTY, Price, Amount) of the summary
                        // row. With an empty DeclareCollection the table has no rows, and row
                        // index 7 is styled anyway.
                        sheet.Cells[8 + Convert.ToInt32(NO-1), 1].SetStyle(style_h);
                        sheet.Cells[8 + Convert.ToInt32(NO -1), 2].SetStyle(style_h);
                        sheet.Cells[8 + Convert.ToInt32(NO -1), 3].SetStyle(style_h);
                        sheet.Cells[8 + Convert.ToInt32(NO -1), 4].SetStyle(style_h);
                    }
                }
                string fileName = Path.GetFileName(ExportPath);
                string typeName = Path.GetExtension(ExportPath);
                // Replace swaps every occurrence of the extension text in the path, so "out\a.xls"
                // becomes "out\a.xlsx". ExportPath must have an extension, because string.Replace
                // throws on an empty old value.
                filePath = ExportPath.Replace(typeName, ".xlsx");
                wb.Save(filePath);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            // On success this is the path that was saved; on failure the exception leaves the
            // method before this line.
            return filePath;
        }

        /// <summary>
        /// Fills one sheet per waybill starting at sheet index 1 and leaves sheet 0 as it is. No
        /// sheets are copied, so the template must already hold at least Count + 1 sheets. Each
        /// sheet lists the waybill's declarations, with quantity and amount totals below them.
        /// </summary>
        public static string PrintCommercialInvoiceList_ZX(UserSession userSession, string TemplatePath, string ExportPath, List<SendWaybillModel> sendWaybillModels)
        {
            string filePath = "";
            try
            {
                //初始化对象
                Workbook wb = new Workbook(TemplatePath);

                if (sendWaybillModels.Count > 0)
                {
                    for (int i = 0; i < sendWaybillModels.Count; i++)
                    {
                        Worksheet sheet = wb.Worksheets[i + 1];
                        // The sheet name gets a one-based ordinal suffix, "(2)" for the second
                        // model, passed to SheetName. The mark itself goes through
                        // RemoveSpecialCharacter, with a fixed default when it is null.
                        sheet.Name = SheetName(sendWaybillModels[i].ShippingMarksNumber == null ? "唛头" : RemoveSpecialCharacter(sendWaybillModels[i].ShippingMarksNumber), "(" + (i + 1).ToString() + ")");
                        sheet.Cells[1, 1].PutValue(sendWaybillModels[i].InsideNO);
                        sheet.Cells[1, 8].PutValue(sendWaybillModels[i].LoadingDate);
                        sheet.Cells[2, 1].PutValue(sendWaybillModels[i].ShippingMarksNumber);
                        // SerialNumber is cut at the first '.' and padded to at least two
                        // characters: 3.0 gives "3", then "03". The cell then shows InsideNO, an
                        // underscore and that number, such as "C1_03"; three or more digits are
                        // kept unchanged.
                        string x = sendWaybillModels[i].SerialNumber.ToString().Split('.')[0];
                        x = x.Length < 2 ? "0" + x : x;
                        sheet.Cells[2, 8].PutValue(sendWaybillModels[i].InsideNO + "_" + x);
                        sheet.Cells[3, 1].PutValue(sendWaybillModels[i].ShipAddress);
                        sheet.Cells[3, 8].PutValue($"{sendWaybillModels[i].UEN}  {sendWaybillModels[i].CompanyName}");

                        DataTable dt = new DataTable();
                        dt.Columns.Add("ShippingMarksNumber", typeof(string));
                        dt.Columns.Add("GoodsName", typeof(string));
                        dt.Columns.Add("GoodsEnName", typeof(string));
                        dt.Columns.Add("OuterPackages", typeof(string));
                        dt.Columns.Add("Price", typeof(string));
                        dt.Columns.Add("QTY", typeof(string));
                        dt.Columns.Add("Amount", typeof(string));
                        dt.Columns.Add("Weight", typeof(string));
                        dt.Columns.Add("Remarks", typeof(string));

                        int NO = 1;

                        int OutQTYTotal = 0;
                        decimal AmountTotal = 0;
                        if (sendWaybillModels[i].DeclareCollection.Count > 0)
                        {
                            for (int j = 0; j < sendWaybillModels[i].DeclareCollection.Count; j++)
                            {
                                DataRow dr = dt.NewRow();
                                dr["ShippingMarksNumber"] = sendWaybillModels[i].ShippingMarksNumber;
                                dr["GoodsName"] = sendWaybillModels[i].DeclareCollection[j].DeclareName;
                                dr["GoodsEnName"] = sendWaybillModels[i].DeclareCollection[j].DeclareEnName;
                                dr["OuterPackages"] = sendWaybillModels[i].DeclareCollection[j].OutQTY;
                                dr["Price"] = sendWaybillModels[i].DeclareCollection[j].Price; 
                                dr["QTY"] = sendWaybillModels[i].DeclareCollection[j].QTY;
                                // Unlike the XC sheets, item amounts here are written without
                                // rounding.
                                dr["Amount"] = sendWaybillModels[i].DeclareCollection[j].Amount;
                                dr["Weight"] = "";
                                dr["Remarks"] = "";

                                // These totals are written once per sheet, below the items.
                                OutQTYTotal += Convert.ToInt32(sendWaybillModels[i].DeclareCollection[j].QTY);
                                AmountTotal += Convert.ToDecimal(sendWaybillModels[i].DeclareCollection[j].Amount);

                                dt.Rows.Add(dr);
                            }
                        }
                        NO = sendWaybillModels[i].DeclareCollection.Count;


                        sheet.Cells.ImportDataTable(dt, false, "A7");
                        // The totals go in the QTY (5) and Amount (6) columns at row 7 + NO, one
                        // row below the row right after the data. With 2 declarations on rows 6
                        // and 7, row 8 stays as the template has it and the totals land on row 9.
                        sheet.Cells[7 + NO, 5].PutValue(OutQTYTotal);
                        sheet.Cells[7 + NO, 6].PutValue(AmountTotal);
                    }
                }
                string fileName = Path.GetFileName(ExportPath);
                string typeName = Path.GetExtension(ExportPath);
                filePath = ExportPath.Replace(typeName, ".xlsx");
                wb.Save(filePath);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return filePath;
        }

        /// <summary>
        /// Writes one statement sheet listing every waybill, with per-row charge totals and a
        /// footer sum. Columns are added or replaced depending on LoginCompany, and href shifts the
        /// date and footer cells to match. Saves to ExportPath with a ".xlsx" extension and returns
        /// nothing, so callers must work out that path the same way.
        /// </summary>
        public static void ExportAccountStatement(UserSession userSession, string TemplatePath, string ExportPath, AccountStatementModel accountStatementModel)
        {
            try
            {
                Workbook wb = new Workbook(TemplatePath);//初始化对象
                Worksheet sheet = wb.Worksheets[0];

                // When CompanyName is blank the first waybill's CustomerName is used. This and the
                // footer both read element 0, so at least one waybill is required.
                if (string.IsNullOrWhiteSpace(accountStatementModel.CompanyName))
                {
                    accountStatementModel.CompanyName = accountStatementModel.v_WayBillModels[0].CustomerName;
                }

                //客户、日期
                int href = 0;
                if (userSession.LoginCompany == "闽菲")
                {
                    // Two extra columns (ExternalNO and GoodsName) come before the charge columns
                    // for this company, so the date and footer cells move right by 2.
                    href = 2;
                }
                sheet.Cells[4, 1].PutValue(accountStatementModel.CompanyName);
                // The date goes in the Remarks column position, 13 + href. It is written before
                // the later href++, so for the company that gets the extra QTY column the date
                // stays at 13.
                sheet.Cells[4, href + 13].PutValue(accountStatementModel.BegEndDate);

                DataTable dt = new DataTable();
                dt.Columns.Add("CreateDate", typeof(string));
                dt.Columns.Add("InsideNO", typeof(string));
                if (userSession.LoginCompany == "闽菲")
                {
                    dt.Columns.Add("ExternalNO", typeof(string));
                }
                dt.Columns.Add("Marks", typeof(string));
                if (userSession.LoginCompany == "闽菲")
                {
                    dt.Columns.Add("GoodsName", typeof(string));
                }
                // This company gets QTY in place of PortName, keeping the column count; every
                // other company gets PortName.
                if (userSession.LoginCompany == "鑫宏")
                {
                    dt.Columns.Add("QTY", typeof(string));
                }
                else
                {
                    dt.Columns.Add("PortName", typeof(string));
                }

                if (userSession.LoginCompany == "蓝翼")
                {
                    // The extra QTY column after PortName shifts the footer cells one column
                    // right, but not the date cell already written.
                    href++;
                    dt.Columns.Add("QTY", typeof(string));
                }
                // Base layout from A: CreateDate 0, InsideNO 1, Marks 2, PortName or QTY 3, Weight
                // 4 through Remarks 13, with TotalAmount at 12. The footer at href + 11 and href +
                // 12 therefore fills the OtherTotalCost and TotalAmount positions.
                dt.Columns.Add("Weight", typeof(decimal));
                dt.Columns.Add("Volume", typeof(decimal));
                dt.Columns.Add("CurrencyName", typeof(string));
                dt.Columns.Add("UnitPrice", typeof(decimal));
                dt.Columns.Add("Freight", typeof(decimal));
                dt.Columns.Add("Tax", typeof(decimal));
                dt.Columns.Add("PayCharge", typeof(decimal)); 
                dt.Columns.Add("OtherTotalCost", typeof(decimal));
                dt.Columns.Add("TotalAmount", typeof(decimal));
                dt.Columns.Add("Remarks", typeof(string));
                if (userSession.LoginCompany == "银合")
                {
                    dt.Columns.Add("EstimatedArrivalDate", typeof(string));
                }

                //汇总
                decimal TotalAmountSum = 0;

                if (accountStatementModel.v_WayBillModels.Count > 0)
                {
                    for (int i = 0; i < accountStatementModel.v_WayBillModels.Count; i++)
                    {
                        DataRow dr = dt.NewRow();
                        // Sums seven extra charges and subtracts PreferentialAmount: extras 10
                        // plus delivery 5 with a preference of 3 and the rest zero gives 12.
                        var OtherTotalCost = Convert.ToDecimal(accountStatementModel.v_WayBillModels[i].ExtrasAmount) + Convert.ToDecimal(accountStatementModel.v_WayBillModels[i].DeliveryCharge) +
                        Convert.ToDecimal(accountStatementModel.v_WayBillModels[i].PackingCharge) + Convert.ToDecimal(accountStatementModel.v_WayBillModels[i].SpecialOperationFee) +
                        Convert.ToDecimal(accountStatementModel.v_WayBillModels[i].CustomsClearanceFee) + Convert.ToDecimal(accountStatementModel.v_WayBillModels[i].InsuranceCost) +
                        Convert.ToDecimal(accountStatementModel.v_WayBillModels[i].FumigationCost) - Convert.ToDecimal(accountStatementModel.v_WayBillModels[i].PreferentialAmount);

                        // Keeps only the text before the first space, dropping any time part of
                        // CreateDate.
                        dr["CreateDate"] = accountStatementModel.v_WayBillModels[i].CreateDate.Split(' ')[0];
                        string InsideNO = "";
                        // Joins InsideNO and Number as "A1/7" when both are set, uses whichever
                        // one is present otherwise, and leaves the cell empty when both are blank.
                        if (!string.IsNullOrWhiteSpace(accountStatementModel.v_WayBillModels[i].InsideNO))
                        {
                            InsideNO = accountStatementModel.v_WayBillModels[i].InsideNO;
                            if (!string.IsNullOrWhiteSpace(accountStatementModel.v_WayBillModels[i].Number))
                            {
                                InsideNO = InsideNO + "/" + accountStatementModel.v_WayBillModels[i].Number;
                            }
                        }
                        else
                        {
                            if (!string.IsNullOrWhiteSpace(accountStatementModel.v_WayBillModels[i].Number))
                            {
                                InsideNO = accountStatementModel.v_WayBillModels[i].Number;
                            }
                        }

                        dr["InsideNO"] = InsideNO;
                        dr["Marks"] = accountStatementModel.v_WayBillModels[i].Marks;

                        if (userSession.LoginCompany != "鑫宏")
                        {
                            dr["PortName"] = accountStatementModel.v_WayBillModels[i].PortName;
                        }

                        if (userSession.LoginCompany == "蓝翼" || userSession.LoginCompany == "鑫宏")
                        {
                            dr["QTY"] = accountStatementModel.v_WayBillModels[i].QTY;
                        }

                        if (userSession.LoginCompany == "闽菲")
                        {
                            // For this company the PortName column holds the waybill's QTY.
                            dr["PortName"] = accountStatementModel.v_WayBillModels[i].QTY;
                            dr["GoodsName"] = accountStatementModel.v_WayBillModels[i].GoodsName;
                        }

                        dr["Weight"] = accountStatementModel.v_WayBillModels[i].Weight;
                        dr["Volume"] = accountStatementModel.v_WayBillModels[i].ChargeVolume;
                        dr["CurrencyName"] = accountStatementModel.v_WayBillModels[i].CurrencyName;
                        dr["UnitPrice"] = accountStatementModel.v_WayBillModels[i].UnitPrice;
                        dr["Freight"] = accountStatementModel.v_WayBillModels[i].Freight;
                        dr["Tax"] = accountStatementModel.v_WayBillModels[i].Tax;
                        dr["PayCharge"] = accountStatementModel.v_WayBillModels[i].PayCharge;
                        dr["OtherTotalCost"] = OtherTotalCost;
                        // Freight, Tax and PayCharge are read through Value, so each must be set;
                        // a null one throws InvalidOperationException, which leaves through the
                        // catch.
                        var Freight = accountStatementModel.v_WayBillModels[i].Freight.Value;
                        var Tax = accountStatementModel.v_WayBillModels[i].Tax.Value;
                        var PayCharge = accountStatementModel.v_WayBillModels[i].PayCharge.Value;
                        // The row's TotalAmount is computed here as freight + tax + pay charge +
                        // other costs.
                        var TotalAmountOther = Freight + Tax + PayCharge + OtherTotalCost;
                        dr["TotalAmount"] = TotalAmountOther;
                        dr["Remarks"] = accountStatementModel.v_WayBillModels[i].Remarks;
                        if (userSession.LoginCompany == "银合")
                        {
                            dr["EstimatedArrivalDate"] = accountStatementModel.v_WayBillModels[i].EstimatedArrivalDate;
                        }
                        // The footer sum adds each model's own TotalAmount field, not the row
                        // totals computed above.
                        TotalAmountSum += Convert.ToDecimal(accountStatementModel.v_WayBillModels[i].TotalAmount);
                        dt.Rows.Add(dr);
                    }
                }


                // Data rows start at worksheet row index 6, so n waybills fill rows 6 to 5 + n.
                sheet.Cells.ImportDataTable(dt, false, "A7");

                //合计总计
                int index = 0;
                if (userSession.LoginCompany == "旭晨"|| userSession.LoginCompany == "铭盛")
                {
                    // For these two companies the footer drops one row, leaving a gap under the
                    // data.
                    index = 1;
                }
                // With 3 waybills the footer is at row 9, right below the data, or at row 10 when
                // index is 1. It shows the first waybill's CurrencyNumber next to the sum.
                sheet.Cells[6+ index + (accountStatementModel.v_WayBillModels.Count), href +11].PutValue(accountStatementModel.v_WayBillModels[0].CurrencyNumber);
                sheet.Cells[6+ index + (accountStatementModel.v_WayBillModels.Count), href +12].PutValue(TotalAmountSum);

                string fileName = Path.GetFileName(ExportPath);
                string typeName = Path.GetExtension(ExportPath);
                // The extension is swapped the same way as in the invoice methods, so ExportPath
                // must have an extension.
                string filePath = ExportPath.Replace(typeName, ".xlsx");
                wb.Save(filePath);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }



}
