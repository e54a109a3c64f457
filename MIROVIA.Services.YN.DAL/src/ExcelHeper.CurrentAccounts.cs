/*
 * Fills Aspose.Cells Excel templates with customer account statements, commercial invoices and
 * per-customer receivable lists, and saves the two exports as .xlsx before passing them to
 * TranferExcelToPDF. Both exports open the first worksheet and fill header cells from the first
 * statement item. They then flatten every item into a string DataTable whose column order must
 * match the template's columns, append a total row and import the table at A11. Cell merges and
 * the TOTAL label are placed using row indexes taken from that same table, so changing the columns
 * or the start cell means changing those coordinates too. InitExcelSheet splits receivables into
 * up to three tables by currency and stacks them, deleting template rows so each total sits
 * directly under its data. FormatWithThousandSeparatorAndTrimTrailingZeros produces the amount
 * text for both exports.
 */
using Aspose.Cells;
using Aspose.Cells.Drawing;
using Newtonsoft.Json;
using NPOI.HSSF.Util;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.IO;
using MIROVIA.Services.YN.Library;
using MIROVIA.Services.YN.Model;
using Color = System.Drawing.Color;

namespace MIROVIA.Services.YN.DAL
{
    public partial class ExcelHeper
    {
        /// <summary>
        /// Shared log4net logger for the partial class; in this file only the invoice export writes
        /// to it, at Info level.
        /// </summary>
        private static readonly log4net.ILog logger = log4net.LogManager.GetLogger("logger");
        /// <summary>
        /// 导出往来对账单
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="TemplatePath"></param>
        /// <param name="accountStatementModel"></param>
        public static void ExportAccountStatement_ZY(UserSession userSession, string TemplatePath, string ExportPath, ExportStatementModel accountStatementModel, List<BankAccountModel> bankAccounts)
        {
            string savePdfPath = "";
            try
            {
                // Only the template's first worksheet is filled; any other sheets in the template
                // are saved unchanged.
                Aspose.Cells.Workbook workbook = new Aspose.Cells.Workbook(TemplatePath);
                Worksheet worksheet = workbook.Worksheets[0];
                // Each column becomes one sheet column in the order added, A through P, because
                // the import writes columns by position. GoodsName lands in column index 4, QTY in
                // 6, UnitPrice in 11 and BaseCurrencyAmount in 14, and the merges and header edits
                // below rely on these positions.
                DataTable dataTable = new DataTable();
                dataTable.Columns.Add("InsideNo", typeof(string));
                dataTable.Columns.Add("ShippingChannelName", typeof(string));
                dataTable.Columns.Add("Number", typeof(string));
                dataTable.Columns.Add("Marks", typeof(string));
                dataTable.Columns.Add("GoodsName", typeof(string));
                dataTable.Columns.Add("GoodsEnName", typeof(string));
                dataTable.Columns.Add("QTY", typeof(string));
                dataTable.Columns.Add("Amount", typeof(string));
                dataTable.Columns.Add("Volume", typeof(string));
                dataTable.Columns.Add("Weight", typeof(string));
                dataTable.Columns.Add("IdnGoodsNatureName", typeof(string));
                dataTable.Columns.Add("UnitPrice", typeof(string));
                dataTable.Columns.Add("Freight", typeof(string));
                dataTable.Columns.Add("ExchangeRate", typeof(string));//兑换率
                dataTable.Columns.Add("BaseCurrencyAmount", typeof(string));//本位币金额
                dataTable.Columns.Add("InvoiceNo", typeof(string));
                // With no items nothing is written or saved, and the method returns without error.
                if (accountStatementModel.statementItemItemModel.Count > 0)
                {
                    // Stores the loop index i. Every item adds exactly one row in this method, so
                    // i is also the row's index in the table and in the sheet below row 10.
                    List<int> childShippingTypeRow = new List<int>();//子船票运费费用行下标，要合并单元格
                    decimal BaseCurrencyAmountSum = 0;
                    // Overwritten on each item, so the total row shows the currency code of the
                    // last item.
                    string customCurrencyNumber = "";
                    string logo = ConfigHelper.GetConfigValue(ConfigKey.ImportFilePath);
                    // Folder holding company logo images: the configured import path plus
                    // PeersPath, joined with a backslash.
                    string physicalPath = string.Format("{0}\\{1}", logo, ExportFilePath.PeersPath);
                    //加上时间范围
                    string maxDate = accountStatementModel.statementItemItemModel[0].DeliveryDate;//运单日期最大值
                    string minDate = accountStatementModel.statementItemItemModel[0].DeliveryDate;//运单日期最小值
                    for (int i = 0; i < accountStatementModel.statementItemItemModel.Count; i++)
                    {
                        #region 填表格数据
                        ExportStatementItemModel statementItem = accountStatementModel.statementItemItemModel[i];
                        customCurrencyNumber = statementItem.CustomerCurrencyNumber;
                        // Each comparison parses the date strings with Convert.ToDateTime under
                        // the current culture, and an unparsable date throws.
                        if (DateTime.Compare(Convert.ToDateTime(statementItem.DeliveryDate), Convert.ToDateTime(maxDate)) > 0)
                        {
                            maxDate = statementItem.DeliveryDate;
                        }
                        if (DateTime.Compare(Convert.ToDateTime(statementItem.DeliveryDate), Convert.ToDateTime(minDate)) < 0)
                        {
                            minDate = statementItem.DeliveryDate;
                        }
                        // Header cells are taken only from the first item. This assumes every item
                        // in the list belongs to the same customer and statement.
                        if (i == 0)
                        {
                            worksheet.Cells[1, 5].PutValue(statementItem.CustomerName);//客户名称
                            worksheet.Cells[3, 9].PutValue(statementItem.EnglishDate.ToUpper());//日期
                            worksheet.Cells[4, 9].PutValue(statementItem.StatementNumber);//编号

                            // The due date defaults to EnglishDate. When AccountPeriod holds a
                            // non-zero day count, the due date becomes AccountPeriodDate plus that
                            // many days; for example, "30" gives the date 30 days after
                            // AccountPeriodDate. It is formatted as two-digit day, abbreviated
                            // English month and four-digit year, then upper-cased at J7.
                            string lastDate = statementItem.EnglishDate;//截至日期
                            if (!string.IsNullOrWhiteSpace(statementItem.AccountPeriod) && statementItem.AccountPeriod != "0")
                            {
                                long addday = Convert.ToInt64(statementItem.AccountPeriod);
                                lastDate = Convert.ToDateTime(statementItem.AccountPeriodDate).AddDays(addday).ToString("ddMMMyyyy", System.Globalization.CultureInfo.CreateSpecificCulture("en-GB"));
                            }
                            // The logo is anchored at cell A1, shifted 2 cm right and 1 cm down,
                            // and sized to 80 by 80 with a white 1-point border.
                            if (statementItem.CompanyLogo != null)
                            {
                                string imgPath = string.Format("{0}\\{1}", physicalPath, statementItem.CompanyLogo);
                                int picIdx = worksheet.Pictures.Add(0, 0, imgPath);
                                Picture picture = worksheet.Pictures[picIdx];
                                picture.Placement = PlacementType.FreeFloating;//成员属性
                                picture.BorderLineColor = System.Drawing.Color.White;//设置边框颜色
                                picture.BorderWeight = 1;//设置边框宽度
                                picture.LeftCM = 2;//设置偏移 cm
                                picture.TopCM = 1;
                                picture.Height = 80;//图片高度 px 80
                                picture.Width = 80;
                            }
                            worksheet.Cells[6, 9].PutValue(lastDate.ToUpper());//日期
                            // Appends "(currency code)" to the template's existing header text
                            // over column O, which holds the base-currency amounts. This runs only
                            // inside the first-item branch, so the suffix is added once.
                            worksheet.Cells[8, 14].PutValue(worksheet.Cells[8, 14].Value.ToString() + "(" + statementItem.CustomerCurrencyNumber + ")");
                            worksheet.Cells[9, 14].PutValue(worksheet.Cells[9, 14].Value.ToString() + "(" + statementItem.CustomerCurrencyNumber + ")");
                        }
                        DataRow row = dataTable.NewRow();
                        // Blank freight and blank base amount count as 0, and a blank exchange
                        // rate counts as 1. Non-blank text that is not a number makes
                        // Convert.ToDecimal throw a FormatException.
                        decimal currFreight = string.IsNullOrWhiteSpace(statementItem.Freight) ? 0 : Convert.ToDecimal(statementItem.Freight);
                        decimal currrency = string.IsNullOrWhiteSpace(statementItem.ExchangeRate) ? 1 : Convert.ToDecimal(statementItem.ExchangeRate);
                        decimal baseamount = string.IsNullOrWhiteSpace(statementItem.BaseCurrencyAmount) ? 0 : Convert.ToDecimal(statementItem.BaseCurrencyAmount);
                        // Only items whose expense type is exactly "运费" fill the goods, quantity
                        // and measurement columns. Any other expense type becomes a shorter child
                        // row that is merged later.
                        if (statementItem.ExpenseTypeName == "运费")
                        {
                            row["InsideNo"] = statementItem.InsideNo;
                            row["ShippingChannelName"] = statementItem.ShippingChannelName;
                            row["Number"] = statementItem.Number_w;//订单号，运单号
                            row["Marks"] = statementItem.Marks;//唛头
                            row["GoodsName"] = statementItem.GoodsNames;//商品名
                            row["GoodsEnName"] = statementItem.GoodsEnNames;//商品英文名
                            row["QTY"] = statementItem.PackagingIdCount;//商品数量
                            row["Amount"] = string.IsNullOrWhiteSpace(statementItem.Amount) ? "0" : FormatWithThousandSeparatorAndTrimTrailingZeros(Convert.ToDecimal(statementItem.Amount));//商品总价
                            row["Volume"] = statementItem.TotalVolume;//CBM  
                            row["Weight"] = statementItem.TotalWeight;//KG
                            row["Weight"] = statementItem.TotalWeight;//KG
                            row["UnitPrice"] = string.IsNullOrWhiteSpace(statementItem.UnitPrice) ? "0" : FormatWithThousandSeparatorAndTrimTrailingZeros(Convert.ToDecimal(statementItem.UnitPrice));//单价
                            row["IdnGoodsNatureName"] = statementItem.IdnGoodsNatureName;
                            row["Freight"] = statementItem.CurrencyNumber + " " + FormatWithThousandSeparatorAndTrimTrailingZeros(currFreight);//人民币
                            // Freight rows pass the rate through the thousands-separator
                            // formatter; for example, 1234.5 shows as "1,234.5".
                            row["ExchangeRate"] = FormatWithThousandSeparatorAndTrimTrailingZeros(currrency);//放大值 
                            row["BaseCurrencyAmount"] = statementItem.CustomerCurrencyNumber + " " + FormatWithThousandSeparatorAndTrimTrailingZeros(baseamount);//泰铢
                            row["InvoiceNo"] = statementItem.InvoiceNo;
                        }
                        else
                        {
                            // Remembered so that this row's goods-name and quantity cells can be
                            // merged after the import.
                            childShippingTypeRow.Add(i);
                            row["InsideNo"] = statementItem.InsideNo;
                            row["ShippingChannelName"] = statementItem.ShippingChannelName;
                            row["Number"] = statementItem.Number_w;//订单号，运单号
                            row["Marks"] = statementItem.Marks;//唛头
                            // In child rows the goods-name column carries the expense type name
                            // and the QTY column carries the remarks, because these are the cells
                            // the later merges widen.
                            row["GoodsName"] = statementItem.ExpenseTypeName;//商品名
                            row["QTY"] = statementItem.Remarks;//商品数量
                            row["Freight"] = statementItem.CurrencyNumber + " " + FormatWithThousandSeparatorAndTrimTrailingZeros(currFreight);//人民币
                            // Child rows format the rate with "0.##": it is rounded to two
                            // decimals with no thousands separator, so 1234.567 shows as "1234.57"
                            // here and as "1,234.57" on freight rows.
                            row["ExchangeRate"] = currrency.ToString("0.##");//放大值
                            row["BaseCurrencyAmount"] = (statementItem.CustomerCurrencyNumber + " " + FormatWithThousandSeparatorAndTrimTrailingZeros(baseamount));//泰铢
                        }
                        dataTable.Rows.Add(row);
                        // Adds every item, freight or child, into the statement total. A null
                        // amount counts as 0.
                        BaseCurrencyAmountSum = BaseCurrencyAmountSum + (statementItem.BaseCurrencyAmount == null ? 0 : Convert.ToDecimal(statementItem.BaseCurrencyAmount));//合计发票总金额（泰铢）
                        #endregion 
                    }
                    // Writes the delivery-date range as "MIN-MAX" into J6, both ends in the same
                    // upper-cased day-month-year format as the due date.
                    DateTime dt1 = Convert.ToDateTime(minDate);
                    minDate = dt1.ToString("ddMMMyyyy", System.Globalization.CultureInfo.CreateSpecificCulture("en-GB"));
                    DateTime dt2 = Convert.ToDateTime(maxDate);
                    maxDate = dt2.ToString("ddMMMyyyy", System.Globalization.CultureInfo.CreateSpecificCulture("en-GB"));
                    worksheet.Cells[5, 9].PutValue(minDate.ToUpper() + "-" + maxDate.ToUpper());
                    // The sum row fills only the BaseCurrencyAmount column. It is the last table
                    // row, so it lands at sheet row index 10 plus the item count.
                    DataRow Sumrow = dataTable.NewRow();
                    Sumrow["BaseCurrencyAmount"] = customCurrencyNumber + " " + FormatWithThousandSeparatorAndTrimTrailingZeros(BaseCurrencyAmountSum);
                    dataTable.Rows.Add(Sumrow);
                    // Passing false leaves out column names, so A11 receives the first item
                    // itself, not a header.
                    worksheet.Cells.ImportDataTable(dataTable, false, "A11");//A11开始将数据复制到Excel表
                    //合并唛头和商品名列
                    foreach (int row in childShippingTypeRow)
                    {
                        // For a child item at i = 2 the sheet row index is 12 (Excel row 13). E:F
                        // joins the expense name with the empty English-name cell, and G:L spreads
                        // the remarks from QTY across to UnitPrice.
                        worksheet.Cells.Merge(10 + row, 4, 1, 2);
                        worksheet.Cells.Merge(10 + row, 6, 1, 6);
                    }
                    // Merges A:L of the sum row and writes TOTAL into it, while the sum stays in
                    // column O. For example, with 5 items the sum row is at index 15.
                    worksheet.Cells.Merge(10 + accountStatementModel.statementItemItemModel.Count, 0, 1, 12);
                    worksheet.Cells[10 + accountStatementModel.statementItemItemModel.Count, 0].PutValue("TOTAL");
                    if (bankAccounts != null && bankAccounts.Count > 0)
                    {
                        // Parallel arrays give each bank account's base row offset and column,
                        // indexed by the account's position in the list: the first two sit side by
                        // side, and the next two sit five rows lower. Adding the item count moves
                        // the blocks down as the table grows; with 5 items, account 1 starts at
                        // row index 20 in column J.
                        int[] rownum = new int[] { 15, 15, 20, 20 };
                        int[] columnnum = new int[] { 4, 9, 4, 9 };
                        for (int item = 0; item < bankAccounts.Count; item++)
                        {
                            string bankname = bankAccounts[item].BankName;
                            worksheet.Cells[rownum[item] + accountStatementModel.statementItemItemModel.Count, columnnum[item]].PutValue(bankname);
                            // Borders four cells to the right, starting with the bank-name cell.
                            ExcelSetStyle(worksheet, rownum[item] + accountStatementModel.statementItemItemModel.Count, columnnum[item], 4);
                            string bankDescribe = bankAccounts[item].BankDescribe;//银行描述，换行需要有\n
                            string[] bankDescribes = null;
                            if (!string.IsNullOrWhiteSpace(bankDescribe))
                            {
                                // Each newline-separated part of the description goes into its own
                                // row below the bank name, with the same four-cell border. A blank
                                // description writes nothing.
                                bankDescribes = bankDescribe.Split('\n');
                            }
                            if (bankDescribes != null && bankDescribes.Length > 0)
                            {
                                for (int d = 0; d < bankDescribes.Length; d++)
                                {
                                    string band = bankDescribes[d];
                                    worksheet.Cells[rownum[item] + d + 1 + accountStatementModel.statementItemItemModel.Count, columnnum[item]].PutValue(band);
                                    ExcelSetStyle(worksheet, rownum[item] + d + 1 + accountStatementModel.statementItemItemModel.Count, columnnum[item], 4);
                                }
                            }
                        }
                    }
                    // The workbook is saved under ExportPath with its extension replaced by
                    // ".xlsx", and that file is then handed to TranferExcelToPDF.
                    string extension = System.IO.Path.GetExtension(ExportPath);
                    savePdfPath = ExportPath.Replace(extension, ".xlsx");
                    workbook.Save(savePdfPath);
                    //保存PDF
                    savePdfPath = TranferExcelToPDF(savePdfPath);

                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// excel添加边框
        /// </summary>
        /// <param name="oWorksheet"></param>
        /// <param name="rowIndex"></param>
        /// <param name="ColumnIndex"></param>
        /// <param name="ColumnCount"></param>
        public static void ExcelSetStyle(Worksheet oWorksheet, int rowIndex, int ColumnIndex, int ColumnCount)
        {
            // The style is read from the first cell only, so that cell's font and number format
            // are copied to the other cells along with the borders.
            Aspose.Cells.Style styleBorder = oWorksheet.Cells[rowIndex, ColumnIndex].GetStyle();

            //给各边框线设置为细线
            styleBorder.Borders[Aspose.Cells.BorderType.TopBorder].LineStyle = Aspose.Cells.CellBorderType.Thin;
            styleBorder.Borders[Aspose.Cells.BorderType.BottomBorder].LineStyle = Aspose.Cells.CellBorderType.Thin;
            styleBorder.Borders[Aspose.Cells.BorderType.LeftBorder].LineStyle = Aspose.Cells.CellBorderType.Thin;
            styleBorder.Borders[Aspose.Cells.BorderType.RightBorder].LineStyle = Aspose.Cells.CellBorderType.Thin;
            // Applies the style to ColumnCount cells from ColumnIndex to the right; a count of
            // zero or less changes nothing.
            for (int c = 0; c < ColumnCount; c++)
            {
                oWorksheet.Cells[rowIndex, ColumnIndex + c].SetStyle(styleBorder);
            }
        }

        /// <summary>
        /// 保存往来账excel（）
        /// </summary>
        /// <param name="waybillReceivables"></param>
        /// <param name="oWorksheet"></param>
        /// <returns></returns>
        private static bool InitExcelSheet(List<WaybillReceivableModel> waybillReceivables, long CustomerId, Worksheet oWorksheet, string CustomerCurrencyNumber)
        {
            // Stays 0, so the totals always go to columns K (label) and L (amount).
            int oCol = 0;
            // Holds items in the customer's own currency and has no header row. The other two
            // tables start with a header row, so for them any count above 1 means real data.
            DataTable dtPacking = new DataTable();
            dtPacking.Columns.Add("Marks", typeof(string));
            dtPacking.Columns.Add("LoadingDate", typeof(string));
            dtPacking.Columns.Add("ShippingChannelName", typeof(string));
            dtPacking.Columns.Add("GoodsName", typeof(string));
            dtPacking.Columns.Add("QTY", typeof(string));
            dtPacking.Columns.Add("Weight", typeof(string));
            dtPacking.Columns.Add("Volume", typeof(string));
            dtPacking.Columns.Add("CustomerVolume", typeof(string));
            dtPacking.Columns.Add("ChargeQuantity", typeof(string));
            dtPacking.Columns.Add("UnitPrice", typeof(string));
            dtPacking.Columns.Add("RemarksFreight", typeof(string));
            dtPacking.Columns.Add("Freight", typeof(string));
            dtPacking.Columns.Add("Remarks", typeof(string));
            DataTable dtPackingRMB = new DataTable();
            dtPackingRMB.Columns.Add("Marks", typeof(string));
            dtPackingRMB.Columns.Add("LoadingDate", typeof(string));
            dtPackingRMB.Columns.Add("ShippingChannelName", typeof(string));
            dtPackingRMB.Columns.Add("GoodsName", typeof(string));
            dtPackingRMB.Columns.Add("QTY", typeof(string));
            dtPackingRMB.Columns.Add("Weight", typeof(string));
            dtPackingRMB.Columns.Add("Volume", typeof(string));
            dtPackingRMB.Columns.Add("CustomerVolume", typeof(string));
            dtPackingRMB.Columns.Add("ChargeQuantity", typeof(string));
            dtPackingRMB.Columns.Add("UnitPrice", typeof(string));
            dtPackingRMB.Columns.Add("RemarksFreight", typeof(string));
            dtPackingRMB.Columns.Add("Freight", typeof(string));
            dtPackingRMB.Columns.Add("Remarks", typeof(string));
            DataRow dataRowRMB = dtPackingRMB.NewRow();
            // Bilingual Chinese and Thai header, used when the customer is billed in RMB but an
            // item is in another currency, with amounts labelled THB.
            dataRowRMB["LoadingDate"] = "装柜日期\r\nวันที่ใส่ตู้";
            dataRowRMB["Marks"] = "唛头\r\nรหัส";
            dataRowRMB["ShippingChannelName"] = "运输方式\r\nส่งทางรถ/เรือ";
            dataRowRMB["GoodsName"] = "品名\r\nรายการสินค้า";
            dataRowRMB["QTY"] = "件数\r\nจำนวน";
            dataRowRMB["Weight"] = "重量\r\nน้ำหนักKG";
            dataRowRMB["Volume"] = "体积\r\nขนาดCBM";
            dataRowRMB["CustomerVolume"] = "体积重KG\r\nการคำนวณตามขนาด";
            dataRowRMB["ChargeQuantity"] = "收费值\r\nCBM KG\r\nเลขที่คำนวณ";
            dataRowRMB["UnitPrice"] = "ราคา\r\n价格";
            dataRowRMB["Freight"] = "金额（THB）\n จำนวนเงิน";
            dataRowRMB["Remarks"] = "费用说明\r\nคำอธิบายของค่าขนส";
            dataRowRMB["RemarksFreight"] = "备注费用\r\nTHB\r\nค่าใช้จ่ายเพิ่มเติม";
            dtPackingRMB.Rows.Add(dataRowRMB);
            DataTable dtPackingTHB = new DataTable();
            dtPackingTHB.Columns.Add("Marks", typeof(string));
            dtPackingTHB.Columns.Add("LoadingDate", typeof(string));
            dtPackingTHB.Columns.Add("ShippingChannelName", typeof(string));
            dtPackingTHB.Columns.Add("GoodsName", typeof(string));
            dtPackingTHB.Columns.Add("QTY", typeof(string));
            dtPackingTHB.Columns.Add("Weight", typeof(string));
            dtPackingTHB.Columns.Add("Volume", typeof(string));
            dtPackingTHB.Columns.Add("CustomerVolume", typeof(string));
            dtPackingTHB.Columns.Add("ChargeQuantity", typeof(string));
            dtPackingTHB.Columns.Add("UnitPrice", typeof(string));
            dtPackingTHB.Columns.Add("RemarksFreight", typeof(string));
            dtPackingTHB.Columns.Add("Freight", typeof(string));
            dtPackingTHB.Columns.Add("Remarks", typeof(string));
            // Chinese-only header with amounts labelled RMB, used when the customer's currency is
            // not RMB and an item is in some other currency.
            DataRow dataRowTHB = dtPackingTHB.NewRow();
            dataRowTHB["LoadingDate"] = "装柜日期";
            dataRowTHB["Marks"] = "唛头";
            dataRowTHB["ShippingChannelName"] = "运输方式";
            dataRowTHB["GoodsName"] = "品名";
            dataRowTHB["QTY"] = "件数";
            dataRowTHB["Weight"] = "重量\r\nKG";
            dataRowTHB["Volume"] = "体积\r\nCBM";
            dataRowTHB["CustomerVolume"] = "体积重\r\nKG";
            dataRowTHB["ChargeQuantity"] = "收费值\r\nCBM/KG";
            dataRowTHB["UnitPrice"] = "价格\r\nRMB";
            dataRowTHB["Freight"] = "金额\nRMB";
            dataRowTHB["Remarks"] = "费用说明";
            dataRowTHB["RemarksFreight"] = "备注费用\r\nRMB";
            dtPackingTHB.Rows.Add(dataRowTHB);
            // custRowRMB counts rows added to whichever table is totalled in totalAmountRMB, and
            // custRowLine counts rows of the table totalled in totalAmountTHB. These counts drive
            // every row position below.
            decimal totalAmountRMB = 0;
            //row数
            int custRowRMB = 0;
            decimal totalAmountTHB = 0;
            //线路 行数
            int custRowLine = 0;
            if (waybillReceivables.Count > 0)
            {
                // Moves the first "YDYF" item to the front of the caller's list, changing that
                // list in place, so the freight line is imported before the other charges. Only
                // the first match is moved.
                WaybillReceivableModel freightReceivable = waybillReceivables.Find(f => f.ExpenseTypeNumber == "YDYF");
                if (freightReceivable != null)
                {
                    waybillReceivables.Remove(freightReceivable);
                    waybillReceivables.Insert(0, freightReceivable);
                }
                for (int i = 0; i < waybillReceivables.Count; i++)
                {
                    WaybillReceivableModel waybillReceivable = waybillReceivables[i];
                    // Items for any other customer are skipped.
                    if (waybillReceivable.CustomerId == CustomerId)
                    {
                        // An RMB customer's RMB items go to dtPacking and its other-currency items
                        // to the THB-labelled table. Any other customer's own-currency items go to
                        // dtPacking and its other items to the RMB-labelled table.
                        if (CustomerCurrencyNumber == "RMB")
                        {
                            if (waybillReceivable.CurrencyNumber == CustomerCurrencyNumber)
                            {
                                GetExcelTableData(waybillReceivable, ref dtPacking);
                                totalAmountRMB += Convert.ToDecimal(waybillReceivable.Amount);
                                custRowRMB++;
                            }
                            else
                            {
                                GetExcelTableData(waybillReceivable, ref dtPackingRMB);
                                totalAmountTHB += Convert.ToDecimal(waybillReceivable.Amount);
                                custRowLine++;
                            }
                        }
                        else
                        {
                            if (waybillReceivable.CurrencyNumber == CustomerCurrencyNumber)
                            {
                                GetExcelTableData(waybillReceivable, ref dtPacking);
                                totalAmountTHB += Convert.ToDecimal(waybillReceivable.Amount);
                                custRowLine++;
                            }
                            else
                            {
                                GetExcelTableData(waybillReceivable, ref dtPackingTHB);
                                totalAmountRMB += Convert.ToDecimal(waybillReceivable.Amount);
                                custRowRMB++;
                            }

                        }
                    }
                }
                if (dtPacking != null && dtPacking.Rows.Count > 0)
                {
                    // Writes the customer-currency rows from A8 (row index 7) without a header,
                    // under the template's own header rows.
                    oWorksheet.Cells.ImportDataTable(dtPacking, false, "A8");
                }
                if (CustomerCurrencyNumber == "RMB")
                {
                    // When there are no customer-currency rows, three template rows starting at
                    // index 6 are deleted. The offset is set to -3 so every later position moves
                    // up by those three rows.
                    if (dtPacking == null || dtPacking.Rows.Count <= 0)
                    {
                        custRowRMB = -3;
                        oWorksheet.Cells.DeleteRows(6, 3);
                    }
                    else
                    {
                        // The total is written one row below the spot right after the data, and
                        // then the row right after the data is deleted, pulling the total up
                        // beneath it. With 2 rows (indexes 7 and 8), the total goes to row 10, row
                        // 9 is deleted, and the total ends at row 9.
                        oWorksheet.Cells[8 + custRowRMB, oCol + 10].PutValue("合计(RMB)");
                        oWorksheet.Cells[8 + custRowRMB, oCol + 11].PutValue(totalAmountRMB);
                        oWorksheet.Cells.DeleteRows(7 + custRowRMB, 1);
                    }
                    // Greater than 1 because row 0 of this table is its header.
                    if (dtPackingRMB.Rows.Count > 1)
                    {
                        // The second table starts one row below the first total. Continuing the
                        // example with 1 extra item, its header goes to index 10, the item to 11,
                        // and the THB total to 12.
                        oWorksheet.Cells.ImportDataTable(dtPackingRMB, false, "A" + (9 + custRowRMB).ToString());
                        oWorksheet.Cells[9 + custRowLine + custRowRMB, oCol + 10].PutValue("合计ค่าขนสงรวม（THB）");
                        oWorksheet.Cells[9 + custRowLine + custRowRMB, oCol + 11].PutValue(totalAmountTHB);
                    }
                }
                else
                {
                    if (dtPacking == null || dtPacking.Rows.Count <= 0)
                    {
                        custRowLine = -3;
                        oWorksheet.Cells.DeleteRows(6, 3);
                    }
                    else
                    {
                        oWorksheet.Cells[8 + custRowLine, oCol + 10].PutValue("合计ค่าขนสงรวม（THB）");
                        oWorksheet.Cells[8 + custRowLine, oCol + 11].PutValue(totalAmountTHB);

                        oWorksheet.Cells.DeleteRows(7 + custRowLine, 1);
                    }
                    // Same layout as the RMB branch, with custRowLine as the first block's row
                    // count and custRowRMB as the second table's row count.
                    if (dtPackingTHB.Rows.Count > 1)
                    {

                        oWorksheet.Cells.ImportDataTable(dtPackingTHB, false, "A" + (9 + custRowLine).ToString());
                        oWorksheet.Cells[9 + custRowLine + custRowRMB, oCol + 10].PutValue("合计(RMB)");
                        oWorksheet.Cells[9 + custRowLine + custRowRMB, oCol + 11].PutValue(totalAmountRMB);

                    }
                }
            }
            return (dtPacking.Rows.Count > 0) || (dtPackingRMB.Rows.Count > 0) || (dtPackingTHB.Rows.Count > 0);
        }

        /// <summary>
        /// 添加一行费用数据
        /// </summary>
        /// <param name="waybillReceivable"></param>
        /// <param name="dtPacking"></param>
        private static void GetExcelTableData(WaybillReceivableModel waybillReceivable, ref DataTable dtPacking)
        {
            DataRow dr = dtPacking.NewRow();
            // Uses the loading date, falls back to the delivery date when that is blank, and
            // leaves the cell empty when both are blank.
            dr["LoadingDate"] = !string.IsNullOrWhiteSpace(waybillReceivable.LoadingDate) ? waybillReceivable.LoadingDate : (!string.IsNullOrWhiteSpace(waybillReceivable.DeliveryDate) ? waybillReceivable.DeliveryDate : "");
            dr["Marks"] = waybillReceivable.Marks;
            dr["ShippingChannelName"] = waybillReceivable.ShippingChannelName;
            dr["GoodsName"] = waybillReceivable.GoodsName;
            // Only "YDYF" freight rows show quantity, weight, volume, chargeable quantity and unit
            // price; other charges leave those cells empty.
            if (waybillReceivable.ExpenseTypeNumber != "YDYF")
            {
                dr["QTY"] = "";
                dr["Weight"] = "";
                dr["Volume"] = "";
                dr["CustomerVolume"] = "";
                dr["ChargeQuantity"] = "";
                dr["UnitPrice"] = "";

            }
            else
            {
                dr["QTY"] = waybillReceivable.QTY.ToString();
                dr["Weight"] = waybillReceivable.Weight.ToString();
                dr["Volume"] = waybillReceivable.Volume.ToString();
                // The volumetric-weight cell is always 0 on freight rows and is stored in the
                // string column as "0".
                dr["CustomerVolume"] = 0;
                dr["ChargeQuantity"] = waybillReceivable.ChargeQuantity.ToString();
                dr["UnitPrice"] = waybillReceivable.UnitPrice.ToString();

            }

            // The expense type name fills the "备注费用" column, the amount the money column and the
            // free text the description column.
            dr["RemarksFreight"] = waybillReceivable.ExpenseTypeName;
            dr["Freight"] = waybillReceivable.Amount;
            dr["Remarks"] = waybillReceivable.Remarks;
            dtPacking.Rows.Add(dr);
        }


        #region 导出发票 

        /// <summary>
        /// 导出发票
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="TemplatePath"></param>
        /// <param name="accountStatementModel"></param>
        public static string ExportCommercialInvoiceList(UserSession userSession, string TemplatePath, string ExportPath, ExportStatementModel accountStatementModel)
        {
            string savePdfPath = "";
            try
            {
                // Same flow as the statement export, but it returns the path and places its header
                // cells and merges for the invoice template.
                Workbook workbook = new Workbook(TemplatePath);
                Worksheet worksheet = workbook.Worksheets[0];
                // Thirteen columns land in A through M by position. QTY is column index 4,
                // UnitPrice 9, and BaseCurrencyAmount 12, which matches the header cells edited
                // below.
                DataTable dataTable = new DataTable();
                dataTable.Columns.Add("Number", typeof(string));
                dataTable.Columns.Add("Marks", typeof(string));
                dataTable.Columns.Add("GoodsName", typeof(string));
                dataTable.Columns.Add("GoodsEnName", typeof(string));
                dataTable.Columns.Add("QTY", typeof(string));
                dataTable.Columns.Add("Amount", typeof(string));
                dataTable.Columns.Add("Volume", typeof(string));
                dataTable.Columns.Add("Weight", typeof(string));
                dataTable.Columns.Add("IdnGoodsNatureName", typeof(string));
                dataTable.Columns.Add("UnitPrice", typeof(string));
                dataTable.Columns.Add("Freight", typeof(string));
                dataTable.Columns.Add("ExchangeRate", typeof(string));//兑换率
                dataTable.Columns.Add("BaseCurrencyAmount", typeof(string));

                // With no items nothing is written or saved, and the method returns an empty
                // string.
                if (accountStatementModel.statementItemItemModel.Count > 0)
                {
                    List<int> childShippingTypeRow = new List<int>();//子船票运费费用行下标，要合并单元格

                    decimal BaseCurrencyAmountSum = 0;
                    string customCurrencyNumber = "";
                    string logo = ConfigHelper.GetConfigValue(ConfigKey.ImportFilePath);
                    string physicalPath = string.Format("{0}\\{1}", logo, ExportFilePath.PeersPath);

                    for (int i = 0; i < accountStatementModel.statementItemItemModel.Count; i++)
                    {
                        #region 填表格数据
                        ExportStatementItemModel statementItem = accountStatementModel.statementItemItemModel[i];
                        customCurrencyNumber = statementItem.CustomerCurrencyNumber;


                        // Header values come only from the first item. A blank AuditDate leaves
                        // the date cell empty, and a non-blank one is upper-cased.
                        if (i == 0)
                        {
                            string auditDate = string.IsNullOrWhiteSpace(statementItem.AuditDate) ? "" : statementItem.AuditDate.ToUpper();
                            worksheet.Cells[1, 3].PutValue(statementItem.CustomerName);//客户名称
                            worksheet.Cells[3, 7].PutValue(auditDate);//日期
                            worksheet.Cells[4, 3].PutValue(statementItem.InsideNo);
                            worksheet.Cells[4, 7].PutValue(statementItem.InvoiceNo);
                            worksheet.Cells[5, 7].PutValue(statementItem.PaymentMethod);
                            // Appends "(currency code)" to the template header over column M once,
                            // inside the first-item branch.
                            worksheet.Cells[8, 12].PutValue(worksheet.Cells[8, 12].Value.ToString() + "(" + statementItem.CustomerCurrencyNumber + ")");
                            worksheet.Cells[9, 12].PutValue(worksheet.Cells[9, 12].Value.ToString() + "(" + statementItem.CustomerCurrencyNumber + ")");
                        }

                        DataRow row = dataTable.NewRow();
                        decimal currFreight = string.IsNullOrWhiteSpace(statementItem.Freight) ? 0 : Convert.ToDecimal(statementItem.Freight);
                        decimal currrency = string.IsNullOrWhiteSpace(statementItem.ExchangeRate) ? 1 : Convert.ToDecimal(statementItem.ExchangeRate);
                        decimal baseamount = string.IsNullOrWhiteSpace(statementItem.BaseCurrencyAmount) ? 0 : Convert.ToDecimal(statementItem.BaseCurrencyAmount);
                        // Freight rows fill every goods column. Non-freight items with a non-blank
                        // expense name become child rows, and items with a blank expense name add
                        // no row at all.
                        if (statementItem.ExpenseTypeName == "运费")
                        {
                            row["Number"] = statementItem.Number_w;//订单号，运单号
                            row["Marks"] = statementItem.Marks;//唛头
                            row["GoodsName"] = statementItem.GoodsNames;//商品名
                            row["GoodsEnName"] = statementItem.GoodsEnNames;//商品英文名
                            row["QTY"] = statementItem.PackagingIdCount;//商品数量
                            row["Amount"] = string.IsNullOrWhiteSpace(statementItem.Amount) ? "0" : FormatWithThousandSeparatorAndTrimTrailingZeros(Convert.ToDecimal(statementItem.Amount)); //商品总价
                            row["Volume"] = statementItem.TotalVolume;//CBM  
                            row["Weight"] = statementItem.TotalWeight;//KG
                            row["Weight"] = statementItem.TotalWeight;//KG               
                            row["UnitPrice"] = string.IsNullOrWhiteSpace(statementItem.UnitPrice) ? "0" : FormatWithThousandSeparatorAndTrimTrailingZeros(Convert.ToDecimal(statementItem.UnitPrice));//单价
                            row["IdnGoodsNatureName"] = statementItem.IdnGoodsNatureName;
                            row["Freight"] = statementItem.CurrencyNumber + " " + FormatWithThousandSeparatorAndTrimTrailingZeros(currFreight);//人民币
                            row["ExchangeRate"] = FormatWithThousandSeparatorAndTrimTrailingZeros(currrency); //放大值 
                            row["BaseCurrencyAmount"] = statementItem.CustomerCurrencyNumber + " " + FormatWithThousandSeparatorAndTrimTrailingZeros(baseamount); //泰铢
                            dataTable.Rows.Add(row);
                        }
                        else if (!string.IsNullOrWhiteSpace(statementItem.ExpenseTypeName))
                        {
                            // 子船票运费不为空，并且运单item 里面有那些费用 
                            childShippingTypeRow.Add(dataTable.Rows.Count);
                            row["Number"] = statementItem.Number_w;//订单号，运单号
                            row["Marks"] = statementItem.Marks;//唛头
                            row["GoodsName"] = statementItem.ExpenseTypeName;//商品名
                            row["QTY"] = statementItem.Remarks;//商品数量
                            row["Freight"] = statementItem.CurrencyNumber + " " + FormatWithThousandSeparatorAndTrimTrailingZeros(currFreight); //人民币
                            row["ExchangeRate"] = FormatWithThousandSeparatorAndTrimTrailingZeros(currrency); //放大值
                            row["BaseCurrencyAmount"] = (statementItem.CustomerCurrencyNumber + " " + FormatWithThousandSeparatorAndTrimTrailingZeros(baseamount));//泰铢
                            dataTable.Rows.Add(row);
                        }

                        // Every item is summed, including ones that added no row, so a skipped
                        // item's base amount still counts in the total.
                        BaseCurrencyAmountSum = BaseCurrencyAmountSum + (statementItem.BaseCurrencyAmount == null ? 0 : Convert.ToDecimal(statementItem.BaseCurrencyAmount));//合计发票总金额（泰铢）
                        #endregion 
                    }

                    // The sum row fills only the BaseCurrencyAmount column and becomes the last
                    // row of the table.
                    DataRow Sumrow = dataTable.NewRow();
                    Sumrow["BaseCurrencyAmount"] = customCurrencyNumber + " " + FormatWithThousandSeparatorAndTrimTrailingZeros(BaseCurrencyAmountSum);
                    dataTable.Rows.Add(Sumrow);
                    // Sets a green foreground on B12 before the import writes the table's values
                    // over that range.
                    Style style = worksheet.Cells[11, 1].GetStyle();
                    style.ForegroundColor = System.Drawing.Color.Green;
                    worksheet.Cells[11, 1].SetStyle(style);
                    // Column names are left out, so A11 receives the first data row.
                    worksheet.Cells.ImportDataTable(dataTable, false, "A11");//A11开始将数据复制到Excel表
                    // Logs the table row indexes whose cells will be merged, before merging.
                    logger.Info(DateTime.Now.ToString() + " 导出发票循环结束，row值：" + StringUtils.JsonToString(childShippingTypeRow));
                    //合并唛头和商品名列
                    if (childShippingTypeRow != null && childShippingTypeRow.Count > 0)
                    {
                        logger.Info(DateTime.Now.ToString() + " 导出合并的列，row值：" + StringUtils.JsonToString(childShippingTypeRow));
                        foreach (int row in childShippingTypeRow)
                        {
                            // Merges are placed by imported row index, so they line up with the
                            // rows even when an earlier item was skipped.
                            worksheet.Cells.Merge(10 + row, 4, 1, 2);
                            // For a child row at table index 1 (sheet row 11), E:F and G:J are
                            // merged, so the remarks in QTY span into Amount and Volume through
                            // UnitPrice are joined.
                            worksheet.Cells.Merge(10 + row, 6, 1, 4);
                        }
                    }

                    // Rows.Count includes the sum row, so 9 + Rows.Count is the sum row's sheet
                    // index. For example, 3 rows plus the sum row gives index 13, merged across
                    // A:J with TOTAL.
                    worksheet.Cells.Merge(9 + dataTable.Rows.Count, 0, 1, 10);
                    worksheet.Cells[9 + dataTable.Rows.Count, 0].PutValue("TOTAL");
                    // The row after the total gets "Terbilang :" in column A, and B:K is merged
                    // beside it for the value.
                    worksheet.Cells.Merge(10 + dataTable.Rows.Count, 1, 1, 10);
                    worksheet.Cells[10 + dataTable.Rows.Count, 0].PutValue("Terbilang :");

                    logger.Info(DateTime.Now.ToString() + " 导出发票开始，值：" + StringUtils.JsonToString(ExportPath));
                    //保存excel
                    string extension = System.IO.Path.GetExtension(ExportPath);
                    // Saves as .xlsx under ExportPath's name, and the result of TranferExcelToPDF
                    // becomes the returned path.
                    savePdfPath = ExportPath.Replace(extension, ".xlsx");
                    workbook.Save(savePdfPath);
                    //保存PDF
                    savePdfPath = TranferExcelToPDF(savePdfPath);

                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            // Returns "" when there were no items; otherwise it returns the path given back by
            // TranferExcelToPDF.
            return savePdfPath;
        }


        /// <summary>
        /// 格式化数字返回字符串
        /// </summary>
        /// <param name="number"></param>
        /// <returns></returns>
        public static string FormatWithThousandSeparatorAndTrimTrailingZeros(decimal number)
        {
            // The value is rounded to two decimals with invariant thousands commas, and then
            // trailing zeros and a bare point are removed. For example, 1234.5 becomes "1,234.50"
            // and then "1,234.5", 1000 becomes "1,000.00" and then "1,000", and 0 becomes "0".
            string numberStr = number.ToString("#,##0.00", CultureInfo.InvariantCulture); // 千分位，保留两位小数
            // The fixed ".00" in the format guarantees a decimal point, so the zero trim stops at
            // that point and never strips zeros from the integer part.
            numberStr = numberStr.TrimEnd('0').TrimEnd('.'); // 去除小数点后的冗余0
            return numberStr;
        }

        #endregion
    }
}
