/*
 * Four static methods fill the first sheet of an Excel template with one row per waybill from an
 * AccountStatementModel, and a fifth fills bookmarks in a Word template from a single waybill.
 * Each Excel method builds an all-string DataTable whose column order must match the template's
 * column layout, computes per-row charges and running totals in the same loop, imports the table
 * at a fixed start cell, and writes any total row directly below the imported rows. Each method
 * reads the template, writes the result beside ExportPath with the extension swapped, and rethrows
 * any failure to the caller.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Aspose.Cells;
using MIROVIA.Services.YN.Model;
using Aspose.Words;

namespace MIROVIA.Services.YN.Library
{
    public partial class ExcelHeper
    {



        /// <summary>
        /// 导出云仓敏感品对账单(有些客户不需要这个模板)
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="TemplatePath"></param>
        /// <param name="ExportPath"></param>
        /// <param name="accountStatementModel"></param>
        public static void ExportAccountStatement_YC(UserSession userSession, string TemplatePath, string ExportPath, AccountStatementModel accountStatementModel)
        {
            try
            {
                // Only the first worksheet of the template is filled; the template supplies all
                // headers, styles and fixed text.
                Workbook wk = new Workbook(TemplatePath);
                Worksheet ws = wk.Worksheets[0];


                // Cell [4,0] is zero-based, so the title goes into Excel cell A5: the company name
                // followed by a fixed suffix. Only this variant writes a title.
                ws.Cells[4, 0].PutValue(accountStatementModel.CompanyName + "发货清单明细");

                // [4,13] is cell N5, on the same header row as the title, and takes the period
                // text exactly as the model holds it.
                ws.Cells[4, 13].PutValue(accountStatementModel.BegEndDate);

                // ImportDataTable places columns by their order in this table, not by name, so
                // column 0 lands in A, column 6 (GoodsName) in G, column 13 (TotalAmount) in N.
                // TrackNo is never assigned, so it imports as an empty cell. It still keeps
                // Postcode and Remarks in their template columns.
                DataTable data = new DataTable();
                data.Columns.Add("CustomerName", typeof(string));
                data.Columns.Add("DeliveryDate", typeof(string));
                data.Columns.Add("InsideNO", typeof(string));
                data.Columns.Add("Marks", typeof(string));
                data.Columns.Add("Number", typeof(string));
                data.Columns.Add("ShippingChannelName", typeof(string));
                data.Columns.Add("GoodsName", typeof(string));
                data.Columns.Add("Weight", typeof(string));
                data.Columns.Add("Volume", typeof(string));
                data.Columns.Add("ChargeVolume", typeof(string));
                data.Columns.Add("UnitPrice", typeof(string));
                data.Columns.Add("Freight", typeof(string));
                data.Columns.Add("OtherTotalCost", typeof(string));
                data.Columns.Add("TotalAmount", typeof(string));
                data.Columns.Add("Postcode", typeof(string));
                data.Columns.Add("TrackNo", typeof(string));
                data.Columns.Add("Remarks", typeof(string));
                // Running sums for the total row. Weight, volume and charge volume are summed
                // unrounded, while freight, other charges and amount are re-rounded after every
                // addition.
                decimal totalWeight = 0, totalVolume = 0, totalxVolume = 0, totalFreight = 0, totalOtherCharges = 0, totalAmount = 0;


                // With an empty list no rows are added, and the total row lands at index 6 (Excel
                // row 7), directly under the template's header rows.
                if (accountStatementModel.v_WayBillModels.Count > 0)
                {
                    for (int i = 0; i < accountStatementModel.v_WayBillModels.Count; i++)
                    {
                        DataRow row = data.NewRow();
                        row["CustomerName"] = accountStatementModel.v_WayBillModels[i].CustomerName;
                        // Per-row surcharge: eight fee fields, plus PayCharge, minus the discount.
                        // Convert.ToDecimal turns a null into 0. Example: extras 5, delivery 10,
                        // tax 3, pay charge 2, discount 4, all others null, gives 5+10+3+2-4 = 16.
                        decimal OtherTotalCost = Convert.ToDecimal(accountStatementModel.v_WayBillModels[i].ExtrasAmount) +
                       Convert.ToDecimal(accountStatementModel.v_WayBillModels[i].DeliveryCharge) +
                       Convert.ToDecimal(accountStatementModel.v_WayBillModels[i].PackingCharge) +
                       Convert.ToDecimal(accountStatementModel.v_WayBillModels[i].SpecialOperationFee) +
                       Convert.ToDecimal(accountStatementModel.v_WayBillModels[i].CustomsClearanceFee) +
                       Convert.ToDecimal(accountStatementModel.v_WayBillModels[i].InsuranceCost) +
                       Convert.ToDecimal(accountStatementModel.v_WayBillModels[i].FumigationCost) +
                       Convert.ToDecimal(accountStatementModel.v_WayBillModels[i].Tax) +
                       Convert.ToDecimal(accountStatementModel.v_WayBillModels[i].PayCharge)
                       - Convert.ToDecimal(accountStatementModel.v_WayBillModels[i].PreferentialAmount);

                        // Keeps the text before the first space, so a date-and-time string keeps
                        // only its date part. A string with no space is kept whole, and a null
                        // CreateDate throws.
                        row["DeliveryDate"] = accountStatementModel.v_WayBillModels[i].CreateDate.Split(' ')[0];
                        row["InsideNO"] = accountStatementModel.v_WayBillModels[i].InsideNO;
                        row["Marks"] = accountStatementModel.v_WayBillModels[i].Marks;
                        row["Number"] = accountStatementModel.v_WayBillModels[i].Number;
                        row["ShippingChannelName"] = accountStatementModel.v_WayBillModels[i].ShippingChannelName;
                        row["GoodsName"] = accountStatementModel.v_WayBillModels[i].GoodsName;
                        // A null Weight is shown as 0, as the total below also treats a null
                        // weight as 0.
                        row["Weight"] = Math.Round(accountStatementModel.v_WayBillModels[i].Weight.GetValueOrDefault(), 1);
                        row["Volume"] = accountStatementModel.v_WayBillModels[i].Volume;
                        row["ChargeVolume"] = accountStatementModel.v_WayBillModels[i].ChargeVolume;
                        row["UnitPrice"] = accountStatementModel.v_WayBillModels[i].UnitPrice;
                        row["Freight"] = accountStatementModel.v_WayBillModels[i].Freight;
                        row["OtherTotalCost"] = OtherTotalCost;
                        row["TotalAmount"] = accountStatementModel.v_WayBillModels[i].TotalAmount;
                        row["Postcode"] = accountStatementModel.v_WayBillModels[i].Postcode;
                        row["Remarks"] = accountStatementModel.v_WayBillModels[i].Remarks;
                        // The total uses the raw weight, not the one-decimal value shown in the
                        // row. Two rows of 1.24 display 1.2 each but total 2.48.
                        totalWeight += Convert.ToDecimal(accountStatementModel.v_WayBillModels[i].Weight);
                        totalVolume += Convert.ToDecimal(accountStatementModel.v_WayBillModels[i].Volume);
                        totalxVolume += Convert.ToDecimal(accountStatementModel.v_WayBillModels[i].ChargeVolume);
                        totalFreight += Convert.ToDecimal(accountStatementModel.v_WayBillModels[i].Freight);
                        // The sum is rounded to a whole number after each row, so rounding
                        // compounds. Math.Round defaults to round-half-to-even: freights 10.4 and
                        // 10.4 give 10 after the first row and then 20.4 → 20; a running 2.5
                        // becomes 2, not 3.
                        totalFreight = Math.Round(totalFreight, 0);
                        // This sums the model's own OtherTotalCost value, not the OtherTotalCost
                        // local computed for the row above. The two figures come from different
                        // sources.
                        totalOtherCharges += Convert.ToDecimal(accountStatementModel.v_WayBillModels[i].OtherTotalCost);
                        totalOtherCharges = Math.Round(totalOtherCharges, 0);
                        totalAmount += Convert.ToDecimal(accountStatementModel.v_WayBillModels[i].TotalAmount);
                        totalAmount = Math.Round(totalAmount, 0);
                        // Values assigned to these string-typed columns are stored as their text
                        // form. The imported cells therefore hold text, while the totals written
                        // later with PutValue are numeric.
                        data.Rows.Add(row);
                    }
                }
                // "A7" starts the import at row index 6 (Excel row 7). false means the DataTable's
                // column names are not written as a header row, so the template's own headers stay
                // above.
                ws.Cells.ImportDataTable(data, false, "A7");
                // Data occupies indices 6 to 6+n-1, so 6+n is the first row below it. With 3
                // waybills, rows 7–9 hold data and row 10 holds the totals. The label goes in
                // column G (under GoodsName), and each total sits under its matching column;
                // UnitPrice (column K) is left empty.
                ws.Cells[6 + accountStatementModel.v_WayBillModels.Count, 6].PutValue("合计：");
                ws.Cells[6 + accountStatementModel.v_WayBillModels.Count, 7].PutValue(totalWeight);
                ws.Cells[6 + accountStatementModel.v_WayBillModels.Count, 8].PutValue(totalVolume);
                ws.Cells[6 + accountStatementModel.v_WayBillModels.Count, 9].PutValue(totalxVolume);
                ws.Cells[6 + accountStatementModel.v_WayBillModels.Count, 11].PutValue(totalFreight);
                ws.Cells[6 + accountStatementModel.v_WayBillModels.Count, 12].PutValue(totalOtherCharges);
                ws.Cells[6 + accountStatementModel.v_WayBillModels.Count, 13].PutValue(totalAmount);


                var filename = Path.GetFileName(ExportPath);
                var exten = Path.GetExtension(ExportPath);
                // Swaps the extension for .xlsx, so "statement.xls" becomes "statement.xlsx".
                // String.Replace changes every occurrence of the extension text in the whole path,
                // not only the ending.
                var path = ExportPath.Replace(exten, ".xlsx");

                // The output format follows the .xlsx extension, and an existing file at that path
                // is overwritten.
                wk.Save(path);

            }
            catch (Exception ex)
            {

                throw ex;
            }


        }

        /// <summary>
        /// 客户下载普通对账单接口
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="TemplatePath"></param>
        /// <param name="ExportPath"></param>
        /// <param name="accountStatementModel"></param>
        public static void ExportAccountStatement_JB(UserSession userSession, string TemplatePath, string ExportPath, AccountStatementModel accountStatementModel)
        {
            try
            {
                Workbook wk = new Workbook(TemplatePath);
                Worksheet ws = wk.Worksheets[0];


                // This variant writes only the period into N5. Unlike the YC variant it leaves the
                // title cell A5 as the template has it.
                ws.Cells[4, 13].PutValue(accountStatementModel.BegEndDate);

                // Same column order as the YC variant, so the same template layout applies:
                // GoodsName in G, totals under H, I, J, L, M and N.
                DataTable data = new DataTable();
                data.Columns.Add("CustomerName", typeof(string));
                data.Columns.Add("DeliveryDate", typeof(string));
                data.Columns.Add("InsideNO", typeof(string));
                data.Columns.Add("Marks", typeof(string));
                data.Columns.Add("Number", typeof(string));
                data.Columns.Add("ShippingChannelName", typeof(string));
                data.Columns.Add("GoodsName", typeof(string));
                data.Columns.Add("Weight", typeof(string));
                data.Columns.Add("Volume", typeof(string));
                data.Columns.Add("ChargeVolume", typeof(string));
                data.Columns.Add("UnitPrice", typeof(string));
                data.Columns.Add("Freight", typeof(string));
                data.Columns.Add("OtherTotalCost", typeof(string));
                data.Columns.Add("TotalAmount", typeof(string));
                data.Columns.Add("Postcode", typeof(string));
                data.Columns.Add("TrackNo", typeof(string));
                data.Columns.Add("Remarks", typeof(string));
                decimal totalWeight = 0, totalVolume = 0, totalxVolume = 0, totalFreight = 0, totalOtherCharges = 0, totalAmount = 0;


                if (accountStatementModel.v_WayBillModels.Count > 0)
                {
                    for (int i = 0; i < accountStatementModel.v_WayBillModels.Count; i++)
                    {
                        DataRow row = data.NewRow();
                        row["CustomerName"] = accountStatementModel.v_WayBillModels[i].CustomerName;
                        // Tax and PayCharge are part of the surcharge here, because this layout
                        // has no separate columns for them.
                        decimal OtherTotalCost = Convert.ToDecimal(accountStatementModel.v_WayBillModels[i].ExtrasAmount) +
                       Convert.ToDecimal(accountStatementModel.v_WayBillModels[i].DeliveryCharge) +
                       Convert.ToDecimal(accountStatementModel.v_WayBillModels[i].PackingCharge) +
                       Convert.ToDecimal(accountStatementModel.v_WayBillModels[i].SpecialOperationFee) +
                       Convert.ToDecimal(accountStatementModel.v_WayBillModels[i].CustomsClearanceFee) +
                       Convert.ToDecimal(accountStatementModel.v_WayBillModels[i].InsuranceCost) +
                       Convert.ToDecimal(accountStatementModel.v_WayBillModels[i].FumigationCost) +
                       Convert.ToDecimal(accountStatementModel.v_WayBillModels[i].Tax) +
                       Convert.ToDecimal(accountStatementModel.v_WayBillModels[i].PayCharge)
                       - Convert.ToDecimal(accountStatementModel.v_WayBillModels[i].PreferentialAmount);

                        row["DeliveryDate"] = accountStatementModel.v_WayBillModels[i].CreateDate.Split(' ')[0];
                        row["InsideNO"] = accountStatementModel.v_WayBillModels[i].InsideNO;
                        row["Marks"] = accountStatementModel.v_WayBillModels[i].Marks;
                        row["Number"] = accountStatementModel.v_WayBillModels[i].Number;
                        row["ShippingChannelName"] = accountStatementModel.v_WayBillModels[i].ShippingChannelName;
                        row["GoodsName"] = accountStatementModel.v_WayBillModels[i].GoodsName;
                        // GetValueOrDefault turns a missing weight into 0 before rounding to one
                        // decimal, e.g. 12.36 shows as 12.4.
                        row["Weight"] = Math.Round(accountStatementModel.v_WayBillModels[i].Weight.GetValueOrDefault(), 1);
                        row["Volume"] = accountStatementModel.v_WayBillModels[i].Volume;
                        row["ChargeVolume"] = accountStatementModel.v_WayBillModels[i].ChargeVolume;
                        row["UnitPrice"] = accountStatementModel.v_WayBillModels[i].UnitPrice;
                        row["Freight"] = accountStatementModel.v_WayBillModels[i].Freight;
                        row["OtherTotalCost"] = OtherTotalCost;
                        row["TotalAmount"] = accountStatementModel.v_WayBillModels[i].TotalAmount;
                        row["Postcode"] = accountStatementModel.v_WayBillModels[i].Postcode;
                        row["Remarks"] = accountStatementModel.v_WayBillModels[i].Remarks;
                        totalWeight += Convert.ToDecimal(accountStatementModel.v_WayBillModels[i].Weight);
                        totalVolume += Convert.ToDecimal(accountStatementModel.v_WayBillModels[i].Volume);
                        totalxVolume += Convert.ToDecimal(accountStatementModel.v_WayBillModels[i].ChargeVolume);
                        // Re-rounding after each addition means the result can differ from
                        // rounding the final sum once. For example, 0.4 three times stays 0 each
                        // step, whereas a single rounding of 1.2 gives 1.
                        totalFreight += Convert.ToDecimal(accountStatementModel.v_WayBillModels[i].Freight);
                        totalFreight = Math.Round(totalFreight, 0);
                        totalOtherCharges += Convert.ToDecimal(accountStatementModel.v_WayBillModels[i].OtherTotalCost);
                        totalOtherCharges = Math.Round(totalOtherCharges, 0);
                        totalAmount += Convert.ToDecimal(accountStatementModel.v_WayBillModels[i].TotalAmount);
                        totalAmount = Math.Round(totalAmount, 0);
                        data.Rows.Add(row);
                    }
                }
                // Rows start at A7 and the total row at index 6+n. This matches the YC layout, so
                // both can share one template structure.
                ws.Cells.ImportDataTable(data, false, "A7");
                ws.Cells[6 + accountStatementModel.v_WayBillModels.Count, 6].PutValue("合计：");
                ws.Cells[6 + accountStatementModel.v_WayBillModels.Count, 7].PutValue(totalWeight);
                ws.Cells[6 + accountStatementModel.v_WayBillModels.Count, 8].PutValue(totalVolume);
                ws.Cells[6 + accountStatementModel.v_WayBillModels.Count, 9].PutValue(totalxVolume);
                ws.Cells[6 + accountStatementModel.v_WayBillModels.Count, 11].PutValue(totalFreight);
                ws.Cells[6 + accountStatementModel.v_WayBillModels.Count, 12].PutValue(totalOtherCharges);
                ws.Cells[6 + accountStatementModel.v_WayBillModels.Count, 13].PutValue(totalAmount);


                var filename = Path.GetFileName(ExportPath);
                var exten = Path.GetExtension(ExportPath);
                // Same output naming as the other exports: the extension becomes .xlsx and the
                // workbook is saved there.
                var path = ExportPath.Replace(exten, ".xlsx");

                wk.Save(path);

            }
            catch (Exception ex)
            {

                throw ex;
            }


        }

        /// <summary>
        /// 客户下载对账单
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="TemplatePath"></param>
        /// <param name="ExportPath"></param>
        /// <param name="accountStatementModel"></param>
        public static void ExportAccountStatement_YH(UserSession userSession, string TemplatePath, string ExportPath, AccountStatementModel accountStatementModel)
        {
            try
            {
                Workbook wk = new Workbook(TemplatePath);
                Worksheet ws = wk.Worksheets[0];
                // With no company name, the first waybill's customer name is used and written back
                // into the caller's model. An empty waybill list at this point throws, and the
                // exception is rethrown to the caller.
                if (string.IsNullOrWhiteSpace(accountStatementModel.CompanyName))
                {
                    accountStatementModel.CompanyName = accountStatementModel.v_WayBillModels[0].CustomerName;
                }
                // The name goes in B5 and the period in T5; this template has a different header
                // layout from the YC/JB one.
                ws.Cells[4, 1].PutValue(accountStatementModel.CompanyName);

                ws.Cells[4, 19].PutValue(accountStatementModel.BegEndDate);

                DataTable data = new DataTable();
                // Twenty-one columns, A to U. OtherTotalCost is column 17 (R) and TotalAmount
                // column 18 (S), which is where the currency code and grand total are written
                // below the rows.
                data.Columns.Add("LoadingDate", typeof(string));
                data.Columns.Add("CreateDate", typeof(string));
                data.Columns.Add("InsideNO", typeof(string));
                data.Columns.Add("Number", typeof(string));
                data.Columns.Add("TrackNo", typeof(string));
                data.Columns.Add("CustNumer", typeof(string));
                data.Columns.Add("Marks", typeof(string));
                data.Columns.Add("PortName", typeof(string));
                data.Columns.Add("GoodsName", typeof(string));
                data.Columns.Add("QTY", typeof(string));
                data.Columns.Add("Weight", typeof(string));
                data.Columns.Add("Volume", typeof(string));
                data.Columns.Add("CurrencyName", typeof(string));
                data.Columns.Add("UnitPrice", typeof(string));

                data.Columns.Add("Freight", typeof(string));
                data.Columns.Add("Tax", typeof(string));
                data.Columns.Add("PayCharge", typeof(string));
                data.Columns.Add("OtherTotalCost", typeof(string));
                data.Columns.Add("TotalAmount", typeof(string));
                data.Columns.Add("Remarks", typeof(string));
                data.Columns.Add("EstimatedArrivalDate", typeof(string));
                // Despite its name, this accumulates each row's full computed amount and becomes
                // the grand total under TotalAmount.
                decimal totalOtherCharges = 0;
                // Fallback currency code shown when there are no rows. Otherwise the last row's
                // CurrencyNumber replaces it.
                string CurrencyNumber = "RMB";

                if (accountStatementModel.v_WayBillModels.Count > 0)
                {
                    for (int i = 0; i < accountStatementModel.v_WayBillModels.Count; i++)
                    {
                        DataRow row = data.NewRow();
                        // Unlike the YC/JB surcharge, Tax and PayCharge are left out here because
                        // they have their own columns and are added separately into the row total.
                        decimal OtherTotalCost = Convert.ToDecimal(accountStatementModel.v_WayBillModels[i].ExtrasAmount) +
                       Convert.ToDecimal(accountStatementModel.v_WayBillModels[i].DeliveryCharge) +
                       Convert.ToDecimal(accountStatementModel.v_WayBillModels[i].PackingCharge) +
                       Convert.ToDecimal(accountStatementModel.v_WayBillModels[i].SpecialOperationFee) +
                       Convert.ToDecimal(accountStatementModel.v_WayBillModels[i].CustomsClearanceFee) +
                       Convert.ToDecimal(accountStatementModel.v_WayBillModels[i].InsuranceCost) +
                       Convert.ToDecimal(accountStatementModel.v_WayBillModels[i].FumigationCost)
                       - Convert.ToDecimal(accountStatementModel.v_WayBillModels[i].PreferentialAmount);
                        // Loading date is preferred, then delivery date, then an empty cell.
                        // Either date keeps only the part before its first space.
                        if (accountStatementModel.v_WayBillModels[i].LoadingDate != null)
                            row["LoadingDate"] = accountStatementModel.v_WayBillModels[i].LoadingDate.Split(' ')[0];
                        else if (accountStatementModel.v_WayBillModels[i].DeliveryDate != null)
                        {
                            row["LoadingDate"] = accountStatementModel.v_WayBillModels[i].DeliveryDate.Split(' ')[0];
                        }
                        else
                            row["LoadingDate"] = "";
                        // CreateDate has no null check, so a waybill without it makes the whole
                        // export throw.
                        row["CreateDate"] = accountStatementModel.v_WayBillModels[i].CreateDate.Split(' ')[0];
                        row["InsideNO"] = accountStatementModel.v_WayBillModels[i].InsideNO;
                        row["Number"] = accountStatementModel.v_WayBillModels[i].Number;
                        row["CustNumer"] = accountStatementModel.v_WayBillModels[i].CustNumer;
                        row["Marks"] = accountStatementModel.v_WayBillModels[i].Marks;
                        row["PortName"] = accountStatementModel.v_WayBillModels[i].PortName;
                        row["GoodsName"] = accountStatementModel.v_WayBillModels[i].GoodsName;
                        row["QTY"] = accountStatementModel.v_WayBillModels[i].QTY;
                        row["Weight"] = accountStatementModel.v_WayBillModels[i].Weight;
                        // The Volume column of this template shows the chargeable volume, not the
                        // measured Volume field.
                        row["Volume"] = accountStatementModel.v_WayBillModels[i].ChargeVolume;
                        row["CurrencyName"] = accountStatementModel.v_WayBillModels[i].CurrencyName;
                        row["UnitPrice"] = accountStatementModel.v_WayBillModels[i].UnitPrice;

                        row["Freight"] = accountStatementModel.v_WayBillModels[i].Freight;
                        row["Tax"] = accountStatementModel.v_WayBillModels[i].Tax;
                        row["PayCharge"] = accountStatementModel.v_WayBillModels[i].PayCharge;
                        row["OtherTotalCost"] = OtherTotalCost;
                        // Nullable charges count as 0 here, matching how Convert.ToDecimal treats
                        // nulls in the surcharge above.
                        decimal f = accountStatementModel.v_WayBillModels[i].Freight.GetValueOrDefault();
                        decimal t = accountStatementModel.v_WayBillModels[i].Tax.GetValueOrDefault();
                        decimal p = accountStatementModel.v_WayBillModels[i].PayCharge.GetValueOrDefault();
                        // The row total is freight + tax + pay charge + other costs and ignores
                        // the model's TotalAmount. Example: 100 + 6 + 4 + 15 = 125. Any of the
                        // three fields that is null counts as 0.
                        decimal amount = f + t + p + OtherTotalCost;
                        row["TotalAmount"] = amount;
                        row["Remarks"] = accountStatementModel.v_WayBillModels[i].Remarks;
                        row["EstimatedArrivalDate"] = accountStatementModel.v_WayBillModels[i].EstimatedArrivalDate;
                        // The grand total is the plain sum of row amounts with no rounding. Rows
                        // of 125 and 80.5 give 205.5.
                        totalOtherCharges += amount;
                        // Each row overwrites the code, so the footer shows the last waybill's
                        // currency. Mixed currencies in one list are not split into separate
                        // totals.
                        CurrencyNumber = accountStatementModel.v_WayBillModels[i].CurrencyNumber;
                        data.Rows.Add(row);
                    }
                }
                ws.Cells.ImportDataTable(data, false, "A7");
                // Placed one row below the data (index 6+n) in column R, beside the grand total in
                // column S.
                ws.Cells[6 + accountStatementModel.v_WayBillModels.Count, 17].PutValue(CurrencyNumber);
                ws.Cells[6 + accountStatementModel.v_WayBillModels.Count, 18].PutValue(totalOtherCharges);


                var filename = Path.GetFileName(ExportPath);
                var exten = Path.GetExtension(ExportPath);
                // The path and save step are the same as in the other exports: extension replaced
                // by .xlsx.
                var path = ExportPath.Replace(exten, ".xlsx");

                wk.Save(path);

            }
            catch (Exception ex)
            {

                throw ex;
            }


        }

        /// <summary>
        /// 客户货量统计导出
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="TemplatePath"></param>
        /// <param name="ExportPath"></param>
        /// <param name="accountStatementModel"></param>
        public static void ExportCustomerVolumeStatistics(UserSession userSession, string TemplatePath, string ExportPath, AccountStatementModel accountStatementModel)
        {
            try
            {
                // This export writes only rows, with no header cells and no total row.
                Workbook wk = new Workbook(TemplatePath);
                Worksheet ws = wk.Worksheets[0];
                // Renames the first sheet, overriding whatever name the template gave it.
                ws.Name = "货量";

                // Cell position follows this column order, not the order of the assignments below.
                // For example, StorageDate is column A and LoadingDate column B even though
                // LoadingDate is assigned first. Inserting a column here shifts every later column
                // in the sheet.
                DataTable data = new DataTable();
                data.Columns.Add("StorageDate", typeof(string));
                data.Columns.Add("LoadingDate", typeof(string));
                data.Columns.Add("InsideNO", typeof(string));
                data.Columns.Add("Marks", typeof(string));
                data.Columns.Add("Number", typeof(string));
                data.Columns.Add("GoodsName", typeof(string));
                data.Columns.Add("QTY", typeof(string));
                data.Columns.Add("Weight", typeof(string));
                data.Columns.Add("Volume", typeof(string));
                data.Columns.Add("ChargeVolume", typeof(string));

                data.Columns.Add("CurrencyName", typeof(string));
                data.Columns.Add("UnitPrice", typeof(string));
                data.Columns.Add("TotalAmount", typeof(string));

                data.Columns.Add("OtherTotalCost", typeof(string));
                data.Columns.Add("PayCharge", typeof(string));
                data.Columns.Add("Tax", typeof(string));
                data.Columns.Add("Remarks", typeof(string));
                data.Columns.Add("PsRemarks", typeof(string));
                data.Columns.Add("BillRemarks", typeof(string));

                data.Columns.Add("PortName", typeof(string));
                data.Columns.Add("StartDate", typeof(string));
                data.Columns.Add("EstimatedArrivalDate", typeof(string));

                decimal totalOtherCharges = 0;

                string CurrencyNumber = "RMB";

                if (accountStatementModel.v_WayBillModels.Count > 0)
                {
                    for (int i = 0; i < accountStatementModel.v_WayBillModels.Count; i++)
                    {
                        DataRow row = data.NewRow();
                        decimal OtherTotalCost = Convert.ToDecimal(accountStatementModel.v_WayBillModels[i].ExtrasAmount) +
                       Convert.ToDecimal(accountStatementModel.v_WayBillModels[i].DeliveryCharge) +
                       Convert.ToDecimal(accountStatementModel.v_WayBillModels[i].PackingCharge) +
                       Convert.ToDecimal(accountStatementModel.v_WayBillModels[i].SpecialOperationFee) +
                       Convert.ToDecimal(accountStatementModel.v_WayBillModels[i].CustomsClearanceFee) +
                       Convert.ToDecimal(accountStatementModel.v_WayBillModels[i].InsuranceCost) +
                       Convert.ToDecimal(accountStatementModel.v_WayBillModels[i].FumigationCost)
                       - Convert.ToDecimal(accountStatementModel.v_WayBillModels[i].PreferentialAmount);

                        // Same fallback as the YH export: loading date, then delivery date, then
                        // empty, keeping only the date part.
                        if (accountStatementModel.v_WayBillModels[i].LoadingDate != null)
                            row["LoadingDate"] = accountStatementModel.v_WayBillModels[i].LoadingDate.Split(' ')[0];
                        else if (accountStatementModel.v_WayBillModels[i].DeliveryDate != null)
                        {
                            row["LoadingDate"] = accountStatementModel.v_WayBillModels[i].DeliveryDate.Split(' ')[0];
                        }
                        else
                            row["LoadingDate"] = "";
                        // StorageDate has no null check, so a waybill without a storage date makes
                        // the export throw.
                        row["StorageDate"] = accountStatementModel.v_WayBillModels[i].StorageDate.Split(' ')[0];
                        row["InsideNO"] = accountStatementModel.v_WayBillModels[i].InsideNO;
                        row["Number"] = accountStatementModel.v_WayBillModels[i].Number;
                        row["Marks"] = accountStatementModel.v_WayBillModels[i].Marks;
                        row["PortName"] = accountStatementModel.v_WayBillModels[i].PortName;
                        row["GoodsName"] = accountStatementModel.v_WayBillModels[i].GoodsName;
                        row["QTY"] = accountStatementModel.v_WayBillModels[i].QTY;
                        row["Weight"] = accountStatementModel.v_WayBillModels[i].Weight;
                        row["ChargeVolume"] = accountStatementModel.v_WayBillModels[i].ChargeVolume;
                        // Unlike the YH export, both measured and chargeable volume get their own
                        // columns here.
                        row["Volume"] = accountStatementModel.v_WayBillModels[i].Volume;
                        row["CurrencyName"] = accountStatementModel.v_WayBillModels[i].CurrencyName;
                        row["UnitPrice"] = accountStatementModel.v_WayBillModels[i].UnitPrice;

                        row["Tax"] = accountStatementModel.v_WayBillModels[i].Tax;
                        row["PayCharge"] = accountStatementModel.v_WayBillModels[i].PayCharge;
                        row["OtherTotalCost"] = OtherTotalCost;
                        decimal f = accountStatementModel.v_WayBillModels[i].Freight.GetValueOrDefault();
                        decimal t = accountStatementModel.v_WayBillModels[i].Tax.GetValueOrDefault();
                        decimal p = accountStatementModel.v_WayBillModels[i].PayCharge.GetValueOrDefault();
                        // Freight has no column of its own in this layout. It appears only inside
                        // this total, e.g. freight 100, tax 6, pay charge 4, other 15 gives
                        // TotalAmount 125.
                        decimal amount = f + t + p + OtherTotalCost;
                        row["TotalAmount"] = amount;
                        row["Remarks"] = accountStatementModel.v_WayBillModels[i].Remarks;
                        // All three remark columns receive the same Remarks value.
                        row["PsRemarks"] = accountStatementModel.v_WayBillModels[i].Remarks;
                        row["BillRemarks"] = accountStatementModel.v_WayBillModels[i].Remarks;
                        row["StartDate"] = accountStatementModel.v_WayBillModels[i].StartDate;
                        row["EstimatedArrivalDate"] = accountStatementModel.v_WayBillModels[i].EstimatedArrivalDate;
                        totalOtherCharges += amount;
                        CurrencyNumber = accountStatementModel.v_WayBillModels[i].CurrencyNumber;
                        data.Rows.Add(row);
                    }
                }
                ws.Cells.ImportDataTable(data, false, "A2");//参数A2是从第二行A列开始插入数据

                var filename = Path.GetFileName(ExportPath);
                var exten = Path.GetExtension(ExportPath);
                // Output naming matches the other exports: the extension is replaced and the
                // workbook is saved as .xlsx.
                var path = ExportPath.Replace(exten, ".xlsx");

                wk.Save(path);

            }
            catch (Exception ex)
            {

                throw ex;
            }


        }
        /// <summary>
        /// 客户下载单票明细doc
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="TemplatePath"></param>
        /// <param name="ExportPath"></param>
        /// <param name="v_WayBillModel"></param>
        public static bool ExportAccountStatementDetailsDoc(UserSession userSession, string TemplatePath, string ExportPath, V_WayBillModel v_WayBillModel)
        {
            // Set only after a successful save. Any failure is rethrown, so a caller sees either
            // true or an exception.
            bool isexcelFlag = false;
            try
            {
                // Loads the Word template whose named bookmarks mark where each value is written.
                Document doc = new Document(TemplatePath);

                // DocumentBuilder holds a cursor into doc; each MoveToBookmark below repositions
                // it before writing.
                DocumentBuilder builder = new DocumentBuilder(doc);
                string Number = v_WayBillModel.Number != null ? v_WayBillModel.Number.ToString() : "";
                if (!string.IsNullOrWhiteSpace(v_WayBillModel.CustNumer))
                {
                    Number += $"({v_WayBillModel.CustNumer})";
                }
                // Keys must match bookmark names in the template exactly. A duplicate key would
                // make Add throw.
                Dictionary<string, string> bookMarkDic = new Dictionary<string, string>();
                bookMarkDic.Add("CustomerName", v_WayBillModel.CustomerName != null ? v_WayBillModel.CustomerName : "");
                bookMarkDic.Add("Address", v_WayBillModel.Address != null ? v_WayBillModel.Address : "");
                bookMarkDic.Add("InsideNO", v_WayBillModel.InsideNO != null ? v_WayBillModel.InsideNO : "");
                bookMarkDic.Add("Tel", v_WayBillModel.Tel != null ? v_WayBillModel.Tel : "");
                bookMarkDic.Add("PortName", v_WayBillModel.PortName != null ? v_WayBillModel.PortName : "");
                bookMarkDic.Add("Marks", v_WayBillModel.Marks != null ? v_WayBillModel.Marks : "");
                // Loading date takes priority over delivery date, and only the text before the
                // first space is kept.
                bookMarkDic.Add("DeliveryDate", v_WayBillModel.LoadingDate != null ? v_WayBillModel.LoadingDate.Split(' ')[0] : (v_WayBillModel.DeliveryDate != null ? v_WayBillModel.DeliveryDate.Split(' ')[0] : ""));
                bookMarkDic.Add("Volume", v_WayBillModel.ChargeVolume.ToString() != null ? v_WayBillModel.ChargeVolume.ToString() : "0.00");
                bookMarkDic.Add("Weight", v_WayBillModel.Weight.ToString() != null ? v_WayBillModel.Weight.ToString() : "0.00");

                // Missing charges print as "0.00". Present values use decimal's default text,
                // which keeps the stored scale, so 12.50 prints "12.50" and 12.5 prints "12.5".
                bookMarkDic.Add("PayCharge", v_WayBillModel.PayCharge.HasValue ? v_WayBillModel.PayCharge.ToString() : "0.00");
                bookMarkDic.Add("Freight", v_WayBillModel.Freight.HasValue ? v_WayBillModel.Freight.ToString() : "0.00");
                bookMarkDic.Add("UnitPrice", v_WayBillModel.UnitPrice != null ? v_WayBillModel.UnitPrice.ToString() : "0.00");
                bookMarkDic.Add("Tax", v_WayBillModel.Tax.HasValue ? v_WayBillModel.Tax.ToString() : "0.00");
                bookMarkDic.Add("OtherTotalCost", v_WayBillModel.OtherTotalCost.HasValue ? v_WayBillModel.OtherTotalCost.ToString() : "0.00");
                bookMarkDic.Add("TotalAmount", v_WayBillModel.TotalAmount.HasValue ? v_WayBillModel.TotalAmount.ToString() : "0.00");
                // Each value is written at its own bookmark independently, so the dictionary's
                // enumeration order does not affect the result.
                foreach (var key in bookMarkDic.Keys)
                {
                    builder.MoveToBookmark(key);
                    builder.Write(bookMarkDic[key]);
                }

                var filename = Path.GetFileName(ExportPath);
                var exten = Path.GetExtension(ExportPath);
                // Swaps the extension for .doc, so "detail.docx" becomes "detail.doc". As with the
                // Excel exports, every occurrence of that extension text in the path is replaced.
                var path = ExportPath.Replace(exten, ".doc");

               

                // Aspose.Words chooses the save format from the .doc extension; an existing file
                // at that path is overwritten.
                doc.Save(path);
                

                isexcelFlag = true;

            }
            catch (Exception ex)
            {
                throw ex;
            }

            // Reached only when the save succeeded, so the returned value is true.
            return isexcelFlag;
        }
    }
}
