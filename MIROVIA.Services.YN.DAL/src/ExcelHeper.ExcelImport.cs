/*
 * Fills Aspose.Cells workbook templates with waybill data and saves them as .xlsx files, and reads
 * uploaded sheets back into DataTables. Each export method opens the template at TemplatePath,
 * writes values into fixed cells or imports a DataTable at a fixed anchor cell, then builds the
 * save path from ExportPath by swapping its extension for .xlsx. The import methods export a block
 * of cells as strings, using the header row as column names, and drop all-blank rows through
 * RemoveEmpty. ReadExcelAndImg also checks each row, fills grouped columns downward and links
 * embedded pictures to rows through ChangeToImage. The picking-label export builds one sheet per
 * waybill with QR and barcode images and passes the saved file to TranferExcelToPDF.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text.RegularExpressions;
using Aspose.Cells;
using Aspose.Cells.Drawing;
using Aspose.Cells.Rendering;
using Aspose.Words;
using Aspose.Words.Tables;
using BarcodeLib;
using Newtonsoft.Json;
using MIROVIA.Services.YN.Library;
using MIROVIA.Services.YN.Model;
using ImageFormat = System.Drawing.Imaging.ImageFormat;

namespace MIROVIA.Services.YN.DAL
{
    /// <summary>
    /// 导出运单EXCEL
    /// </summary>
    public partial class ExcelHeper
    {
        /// <summary>
        /// 导出单出账单明细
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="TemplatePath"></param>
        /// <param name="ExportPath"></param>
        /// <param name="v_WayBillModel"></param>
        /// <returns></returns>
        public static bool ExportAccountStatementDetails(UserSession userSession, string TemplatePath, string ExportPath, V_WayBillModel v_WayBillModel)
        {
            // Result only turns true after the save succeeds; any exception is rethrown, so
            // callers see either true or an exception, never false.
            bool Result = false;
            try
            {
                // Only the first worksheet of the template is filled; the template must already
                // hold the labels and layout around these zero-based cell positions.
                Workbook book = new Workbook(TemplatePath);
                Worksheet ws = book.Worksheets[0];
                string InsideNO = v_WayBillModel.Number != null ? v_WayBillModel.Number.ToString() : "";

                // Cells are zero-based (row, column), so [7, 1] is Excel cell B8; customer details
                // go down column B and shipment details down column F.
                ws.Cells[7, 1].PutValue(v_WayBillModel.CustomerName);
                ws.Cells[8, 1].PutValue(v_WayBillModel.Contacts);
                ws.Cells[9, 1].PutValue(v_WayBillModel.Tel);
                ws.Cells[10, 1].PutValue(v_WayBillModel.Address);

                ws.Cells[7, 5].PutValue(v_WayBillModel.InsideNO);
                ws.Cells[8, 5].PutValue(v_WayBillModel.EstimatedArrivalDate);
                ws.Cells[9, 5].PutValue(v_WayBillModel.Marks);
                ws.Cells[10, 5].PutValue(v_WayBillModel.Weight);
                ws.Cells[11, 5].PutValue(v_WayBillModel.Volume);
                ws.Cells[12, 5].PutValue(v_WayBillModel.LoadingDate);
                ws.Cells[13, 5].PutValue(v_WayBillModel.PortName);

                // Row 16 (Excel row 17) carries the freight line: unit price, quantity, charged
                // volume and freight amount in columns C to F.
                ws.Cells[16, 2].PutValue(v_WayBillModel.UnitPrice);
                ws.Cells[16, 3].PutValue(v_WayBillModel.QTY);
                ws.Cells[16, 4].PutValue(v_WayBillModel.ChargeVolume);
                ws.Cells[16, 5].PutValue(v_WayBillModel.Freight);
                ws.Cells[17, 5].PutValue(v_WayBillModel.Tax);
                ws.Cells[18, 5].PutValue(v_WayBillModel.PayCharge);
                ws.Cells[19, 5].PutValue(v_WayBillModel.OtherTotalCost);
                // Freight, Tax and PayCharge are nullable decimals, and an explicit cast of a null
                // nullable throws, so these fees must be set before export.
                decimal freight = (decimal)v_WayBillModel.Freight;//运费
                decimal tax = (decimal)v_WayBillModel.Tax;//特殊服务费
                decimal payCharge = (decimal)v_WayBillModel.PayCharge;//费用合计
                decimal otherTotalCost = (decimal)v_WayBillModel.OtherTotalCost;//杂费
                // Example: freight 100, tax 20, payCharge 30 and otherTotalCost 5 give 155,
                // written to F23.
                decimal totalAmount = freight + tax + payCharge + otherTotalCost;//费用总计
                ws.Cells[22, 5].PutValue(totalAmount);

                ws.Cells[20, 1].PutValue(v_WayBillModel.Remarks);


                string excelName = Path.GetFileName(ExportPath);
                string exType = Path.GetExtension(ExportPath);
                // Replace swaps the extension text for .xlsx, so "report.xls" becomes
                // "report.xlsx" and "report.xlsx" stays unchanged; the workbook format follows
                // that extension.
                string path1 = ExportPath.Replace(exType, ".xlsx");//导出的路径
                book.Save(path1);
                Result = true;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return Result;
        }

        /// <summary>
        /// 导出单出账单明细_YC
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="TemplatePath"></param>
        /// <param name="ExportPath"></param>
        /// <param name="v_WayBillModel"></param>
        /// <returns></returns>
        public static bool ExportAccountStatementDetails_YC(UserSession userSession, string TemplatePath, string ExportPath, V_WayBillModel v_WayBillModel, CustomerModel customerModel)
        {
            // Same flow as ExportAccountStatementDetails, but with one priced row per fee, each
            // tagged with the customer's currency name and rate.
            bool Result = false;
            try
            {
                Workbook book = new Workbook(TemplatePath);
                Worksheet ws = book.Worksheets[0];
                // Number is written as text, or as an empty string when null; here it fills B10
                // where the other statement puts the phone number.
                string InsideNO = v_WayBillModel.Number != null ? v_WayBillModel.Number.ToString() : "";

                ws.Cells[7, 1].PutValue(v_WayBillModel.CustomerName);
                ws.Cells[8, 1].PutValue(v_WayBillModel.Contacts);
                ws.Cells[9, 1].PutValue(InsideNO);
                ws.Cells[10, 1].PutValue(v_WayBillModel.Address);

                ws.Cells[7, 5].PutValue(v_WayBillModel.InsideNO);
                ws.Cells[8, 5].PutValue(v_WayBillModel.EstimatedArrivalDate);
                ws.Cells[9, 5].PutValue(v_WayBillModel.Marks);
                ws.Cells[10, 5].PutValue(v_WayBillModel.Weight);
                ws.Cells[11, 5].PutValue(v_WayBillModel.Volume);
                ws.Cells[12, 5].PutValue(v_WayBillModel.LoadingDate);
                ws.Cells[13, 5].PutValue(v_WayBillModel.PortName);

                // Each fee row from 16 to 25 follows one pattern: currency name in B, amount in C,
                // rate in E, and in F the currency symbol joined to the amount as text.
                ws.Cells[16, 1].PutValue(customerModel.CurrencyName);//币种
                ws.Cells[16, 2].PutValue(v_WayBillModel.UnitPrice);
                // Only the freight row fills column D, with the charged volume; the other fee rows
                // leave D empty.
                ws.Cells[16, 3].PutValue(v_WayBillModel.ChargeVolume);
                ws.Cells[16, 4].PutValue(customerModel.OtherExchangeRMBRate);
                // Column F is a string, not a number: with SysMBOL "¥" and Freight 100.50 the cell
                // holds the text "¥100.50", and a null fee leaves only the symbol.
                ws.Cells[16, 5].PutValue(customerModel.SysMBOL + v_WayBillModel.Freight.ToString());

                ws.Cells[17, 1].PutValue(customerModel.CurrencyName);//币种
                ws.Cells[17, 2].PutValue(v_WayBillModel.SpecialOperationFee);
                ws.Cells[17, 4].PutValue(customerModel.OtherExchangeRMBRate);
                ws.Cells[17, 5].PutValue(customerModel.SysMBOL + v_WayBillModel.SpecialOperationFee.ToString());

                ws.Cells[18, 1].PutValue(customerModel.CurrencyName);//币种
                ws.Cells[18, 2].PutValue(v_WayBillModel.DeliveryCharge);
                ws.Cells[18, 4].PutValue(customerModel.OtherExchangeRMBRate);
                ws.Cells[18, 5].PutValue(customerModel.SysMBOL + v_WayBillModel.DeliveryCharge.ToString());

                ws.Cells[19, 1].PutValue(customerModel.CurrencyName);//币种
                ws.Cells[19, 2].PutValue(v_WayBillModel.InsuranceCost);
                ws.Cells[19, 4].PutValue(customerModel.OtherExchangeRMBRate);
                ws.Cells[19, 5].PutValue(customerModel.SysMBOL + v_WayBillModel.InsuranceCost.ToString());

                ws.Cells[20, 1].PutValue(customerModel.CurrencyName);//币种
                ws.Cells[20, 2].PutValue(v_WayBillModel.FumigationCost);
                ws.Cells[20, 4].PutValue(customerModel.OtherExchangeRMBRate);
                ws.Cells[20, 5].PutValue(customerModel.SysMBOL + v_WayBillModel.FumigationCost.ToString());

                ws.Cells[21, 1].PutValue(customerModel.CurrencyName);//币种
                ws.Cells[21, 2].PutValue(v_WayBillModel.CustomsClearanceFee);
                ws.Cells[21, 4].PutValue(customerModel.OtherExchangeRMBRate);
                ws.Cells[21, 5].PutValue(customerModel.SysMBOL + v_WayBillModel.CustomsClearanceFee.ToString());

                ws.Cells[22, 1].PutValue(customerModel.CurrencyName);//币种
                ws.Cells[22, 2].PutValue(v_WayBillModel.PayCharge);
                ws.Cells[22, 4].PutValue(customerModel.OtherExchangeRMBRate);
                ws.Cells[22, 5].PutValue(customerModel.SysMBOL + v_WayBillModel.PayCharge.ToString());

                ws.Cells[23, 1].PutValue(customerModel.CurrencyName);//币种
                ws.Cells[23, 2].PutValue(v_WayBillModel.PackingCharge);
                ws.Cells[23, 4].PutValue(customerModel.OtherExchangeRMBRate);
                ws.Cells[23, 5].PutValue(customerModel.SysMBOL + v_WayBillModel.PackingCharge.ToString());

                ws.Cells[24, 1].PutValue(customerModel.CurrencyName);//币种
                ws.Cells[24, 2].PutValue(v_WayBillModel.Tax);
                ws.Cells[24, 4].PutValue(customerModel.OtherExchangeRMBRate);
                ws.Cells[24, 5].PutValue(customerModel.SysMBOL + v_WayBillModel.Tax.ToString());

                ws.Cells[25, 1].PutValue(customerModel.CurrencyName);//币种
                ws.Cells[25, 2].PutValue(v_WayBillModel.ExtrasAmount);
                ws.Cells[25, 4].PutValue(customerModel.OtherExchangeRMBRate);
                ws.Cells[25, 5].PutValue(customerModel.SysMBOL + v_WayBillModel.ExtrasAmount.ToString());

                // Each .Value throws InvalidOperationException when its fee is null, so all ten
                // fees must be set. The sum is the raw amount, with no exchange rate applied.
                decimal totalAmount = v_WayBillModel.Freight.Value + 
                    v_WayBillModel.SpecialOperationFee.Value +
                    v_WayBillModel.DeliveryCharge.Value +
                    v_WayBillModel.InsuranceCost.Value +
                    v_WayBillModel.FumigationCost.Value +
                    v_WayBillModel.CustomsClearanceFee.Value +
                    v_WayBillModel.PayCharge.Value +
                    v_WayBillModel.PackingCharge.Value +
                    v_WayBillModel.Tax.Value + 
                    v_WayBillModel.ExtrasAmount.Value;//行小计转换成人民币
                    
                // The total goes to F29, below the fee rows, and again as symbol-plus-text.
                ws.Cells[28, 5].PutValue(customerModel.SysMBOL + totalAmount.ToString());

                // Remarks go to B27, between the last fee row (Excel row 26) and the total.
                ws.Cells[26, 1].PutValue(v_WayBillModel.Remarks);


                string excelName = Path.GetFileName(ExportPath);
                string exType = Path.GetExtension(ExportPath);
                string path1 = ExportPath.Replace(exType, ".xlsx");//导出的路径
                book.Save(path1);
                Result = true;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return Result;
        }

        /// <summary>
        /// 导出出库运单标签
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="TemplatePath"></param>
        /// <param name="ExportPath"></param>
        /// <param name="v_WayBillModel"></param>
        /// <returns></returns>
        public static bool ExportReachWayBill(UserSession userSession, string TemplatePath, string ExportPath, V_WayBillModel v_WayBillModel)
        {
            // Result becomes true only when a waybill was given; with null the empty table is
            // still imported and the workbook saved, and the method returns false.
            bool Result = false;
            try
            {
                Workbook book = new Workbook(TemplatePath);
                Worksheet ws = book.Worksheets[0];

                #region 导出到execl

                // Column order sets the output layout: Number lands in column A, Marks in B and so
                // on to PackagingType in F.
                System.Data.DataTable applylist = new DataTable();
                applylist.Columns.Add("Number", typeof(string));
                applylist.Columns.Add("Marks", typeof(string));
                applylist.Columns.Add("QTY", typeof(string));
                applylist.Columns.Add("Volume", typeof(string));
                applylist.Columns.Add("Weight", typeof(string));
                applylist.Columns.Add("PackagingType", typeof(string));
                List<long> rowIds = new List<long>();


                string orderId = string.Empty;

                if (v_WayBillModel != null)
                {
                    DataRow dr = applylist.NewRow();
                    dr["Number"] = v_WayBillModel.Number;
                    dr["Marks"] = v_WayBillModel.Marks;
                    dr["QTY"] = v_WayBillModel.QTY;
                    dr["Volume"] = v_WayBillModel.Volume;
                    dr["Weight"] = v_WayBillModel.Weight;
                    dr["PackagingType"] = v_WayBillModel.PackagingType;

                    // The inside number goes to B1 as the label heading.
                    ws.Cells[0, 1].PutValue(v_WayBillModel.InsideNO);
                    applylist.Rows.Add(dr);
                    Result = true;
                }
                // ImportDataTable with isFieldNameShown false writes only data rows, so the single
                // waybill row starts at A4 under the template's own headers.
                ws.Cells.ImportDataTable(applylist, false, "A4");
             
                string excelName = Path.GetFileName(ExportPath);
                string exType = Path.GetExtension(ExportPath);
                string path1 = ExportPath.Replace(exType, ".xlsx");//导出的路径
                book.Save(path1);
                #endregion
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return Result;
        }

        /// <summary>
        /// 批量导入
        /// </summary>
        /// <param name="FilePath"></param>
        /// <param name="Table"></param>
        /// <param name="SheetName"></param>
        /// <param name="RowInex"></param>
        public static void ReadExcelFile(string FilePath, ref DataTable Table, string SheetName = null, int RowInex = 0)
        {
            try
            {
                // The caller's RowInex names the header row, and ExportColumnName turns that row
                // into the table's column names.
                int ColumnInex = 0;
                Workbook book = new Workbook(FilePath);
                // The first sheet is the default; a matching SheetName replaces it and also forces
                // the header row to index 4, overriding the caller's RowInex.
                Worksheet ws = book.Worksheets[0];
                if (!string.IsNullOrWhiteSpace(SheetName))
                {
                    foreach (Worksheet ea in book.Worksheets)
                    {
                        if (ea.Name == SheetName)
                        {
                            ws = ea;
                            RowInex = 4;
                            break;
                        }
                    }
                }

                Cells cells = ws.Cells;
                ExportTableOptions op = new ExportTableOptions();
                op.ExportColumnName = true;
                op.ExportAsString = true;
                // 31 columns (A to AE) are read. The row count is MaxDataRow + 1 whatever the
                // start row, so it is counted from the top of the sheet. ExportAsString makes
                // every value a string.
                Table = cells.ExportDataTable(RowInex, ColumnInex, cells.MaxDataRow + 1, 31, op);
                // RemoveEmpty changes the same table in place, so Table keeps only rows with at
                // least one non-blank cell.
                Table = RemoveEmpty(Table);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// 批量导入(另加图片和第几行有图片
        /// </summary>
        /// <param name="FilePath"></param>
        /// <param name="Table"></param>
        /// <param name="ts"></param>
        /// <param name="RowInex"></param>
        public static void ReadExcelAndImg(string FilePath, ref DataTable Table, ref List<BatchWaybillImage> ts, int RowInex = 3)
        {
            // The caller must pass a non-null list ts, which receives one entry per picture that
            // maps to a data row.
            try
            {
                int ColumnInex = 0;
                Workbook book = new Workbook(FilePath);
                Worksheet ws = book.Worksheets[0];
              
                Cells cells = ws.Cells;
                ExportTableOptions op = new ExportTableOptions();
                op.ExportColumnName = true;
                op.ExportAsString = true;
                // Rows are read from the header at RowInex through the last data row, 30 columns
                // wide. Each column looked up below by its Chinese header must exist, or the row
                // indexer throws.
                Table = cells.ExportDataTable(RowInex, ColumnInex, cells.MaxDataRow - RowInex + 1, 30, op);
                Table = RemoveEmpty(Table);
                // The first data row seeds the fill-down values below; an empty table makes
                // Rows[0] throw.
                string number = Table.Rows[0]["收货单号"].ToString().Trim();
                string marks = Table.Rows[0]["唛头"].ToString().Trim();
                string change = Table.Rows[0]["包装情况"].ToString().Trim();
                string z = Table.Rows[0]["中国分类"].ToString().Trim();
                string y = Table.Rows[0]["印尼分类"].ToString().Trim();
                string z1 = Table.Rows[0]["箱号/序号"].ToString().Trim();
                List<DataRow> removeRow = new List<DataRow>();
                // rowId keeps each row's position before blank-name rows are removed, so the rest
                // of the import can still refer to it.
                Table.Columns.Add(new DataColumn("rowId", typeof(string)));
                for (int i = 0; i < Table.Rows.Count; i++)
                {
                    Table.Rows[i]["rowId"] = i.ToString();
                    // The range U+4E00 to U+9FA5 covers common CJK ideographs; one such character
                    // anywhere in the receipt number or mark stops the whole import.
                    if (Regex.IsMatch(Table.Rows[i]["收货单号"].ToString().Trim(), @"[\u4e00-\u9fa5]"))
                    {
                        // The row reported in the message is the table index plus 7.
                        throw new Exception(string.Format("第{0}行附近的收货单号【{1}】包含中文，请检查数据", i + 7, Table.Rows[i]["收货单号"].ToString().Trim()));
                    }
                    if (Regex.IsMatch(Table.Rows[i]["唛头"].ToString().Trim(), @"[\u4e00-\u9fa5]"))
                    {
                        throw new Exception(string.Format("第{0}行附近的唛头【{1}】包含中文，请检查数据", i + 7, Table.Rows[i]["唛头"].ToString().Trim()));
                    }

                    
                    // A row with outer box dimensions must also give a piece count.
                    if (!string.IsNullOrWhiteSpace(Table.Rows[i]["外箱尺寸（厘米）"].ToString().Trim()))
                    {
                        if (string.IsNullOrWhiteSpace(Table.Rows[i]["件数"].ToString().Trim()))
                        {
                            throw new Exception(string.Format("第{0}行附近的数据有外箱尺寸但是没有件数不能导入，请调整后再导入", i + 7));
                        }
                    }
                 
                    // Rows with neither a Chinese nor an English product name are only marked
                    // here. They stay in the table until the pictures are mapped, so picture row
                    // indexes still match.
                    if (string.IsNullOrWhiteSpace(Table.Rows[i]["中文品名"].ToString())
                        && string.IsNullOrWhiteSpace(Table.Rows[i]["英文品名"].ToString()))
                    {
                        removeRow.Add(Table.Rows[i]);
                    }
                    else
                    {

                        // Fill-down: a non-blank cell becomes the current value and a blank one
                        // inherits it. Receipt numbers "A1", "", "B2", "" become "A1", "A1", "B2",
                        // "B2". Marks, packing state and box number follow the same rule.
                        if (!string.IsNullOrWhiteSpace(Table.Rows[i]["收货单号"].ToString().Trim()) && Table.Rows[i]["收货单号"].ToString().Trim() != number)
                        {
                            number = Table.Rows[i]["收货单号"].ToString().Trim();
                        }
                        else if (string.IsNullOrWhiteSpace(Table.Rows[i]["收货单号"].ToString()))
                        {
                            Table.Rows[i]["收货单号"] = number;
                        }

                        if (!string.IsNullOrWhiteSpace(Table.Rows[i]["唛头"].ToString().Trim()) && Table.Rows[i]["唛头"].ToString().Trim() != marks)
                        {
                            marks = Table.Rows[i]["唛头"].ToString().Trim();
                        }
                        else if (string.IsNullOrWhiteSpace(Table.Rows[i]["唛头"].ToString()))
                        {
                            Table.Rows[i]["唛头"] = marks;
                        }


                        if (!string.IsNullOrWhiteSpace(Table.Rows[i]["包装情况"].ToString().Trim()) && Table.Rows[i]["包装情况"].ToString().Trim() != change)
                        {
                            change = Table.Rows[i]["包装情况"].ToString().Trim();
                        }
                        else if (string.IsNullOrWhiteSpace(Table.Rows[i]["包装情况"].ToString()))
                        {
                            Table.Rows[i]["包装情况"] = change;
                        }
                        if (!string.IsNullOrWhiteSpace(Table.Rows[i]["箱号/序号"].ToString().Trim()) && Table.Rows[i]["箱号/序号"].ToString().Trim() != z1)
                        {
                            z1 = Table.Rows[i]["箱号/序号"].ToString().Trim();
                        }
                        else if (string.IsNullOrWhiteSpace(Table.Rows[i]["箱号/序号"].ToString()))
                        {
                            Table.Rows[i]["箱号/序号"] = z1;
                        }
                    }

                }
                // Each picture is tied to the data row where its lower-right corner sits.
                PictureCollection pc = ws.Pictures;
                foreach (Picture aa in pc)
                {
                    BatchWaybillImage js = new BatchWaybillImage();
                    int endR = aa.LowerRightRow;
                    int endC = aa.LowerRightColumn;
                 
                    // Subtracting the header row and one more turns a sheet row into a table
                    // index: with RowInex 3, a picture ending on sheet row 5 maps to table row 1.
                    js.row = aa.LowerRightRow - RowInex - 1;
                    // A picture that ends in or above the header row, such as a logo, belongs to
                    // no data row and is skipped.
                    if (js.row < 0)
                    {
                        continue;
                    }
                    // Pictures whose lower-right corner lies below the last table row are assigned
                    // to the last row.
                    if (!(Convert.ToInt32(js.row) < Table.Rows.Count))
                    {
                        js.row = Table.Rows.Count - 1;
                    }
                    js.Number = Table.Rows[Convert.ToInt32(js.row)]["收货单号"].ToString();
                    // The picture is resized to 400 by 400 before rendering, so the stored image
                    // has that size and not the one shown in the sheet.
                    aa.Height = 400;
                    aa.Width = 400;
                    js.WaybillImage = ChangeToImage(aa);
                    ts.Add(js);
                }

                // Removal happens only now, after every picture's row index was resolved against
                // the full table.
                if (removeRow != null && removeRow.Count > 0)
                {
                    for (int i = 0; i < removeRow.Count; i++)
                    {
                        Table.Rows.Remove(removeRow[i]);
                    }
                }
              
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Rows are gathered first and removed afterwards, because removing inside the index loop
        /// would shift later rows and skip some. A table with no columns counts every row as empty.
        /// </summary>
        protected static DataTable RemoveEmpty(DataTable dt)
        {
            // The same DataTable instance is returned, so callers may ignore the return value or
            // reassign it.
            List<DataRow> removeRow = new List<DataRow>();
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                bool isEmpty = true;
                for (int j = 0; j < dt.Columns.Count; j++)
                {
                    if (!string.IsNullOrEmpty(dt.Rows[i][j].ToString().Trim()))
                    {
                        isEmpty = false;
                    }
                }
                if (isEmpty)
                {
                    removeRow.Add(dt.Rows[i]);
                }
            }
            for (int i = 0; i < removeRow.Count; i++)
            {
                dt.Rows.Remove(removeRow[i]);
            }
            return dt;
        }
        /// <summary>
        /// Renders an Aspose picture into a System.Drawing bitmap in the picture's own image
        /// format.
        /// </summary>
        static System.Drawing.Image ChangeToImage(Picture pic)
        {
            ImageOrPrintOptions iop = new ImageOrPrintOptions();
            iop.ImageFormat = pic.ImageFormat;
            // The stream stays open because a GDI+ Bitmap built from a stream needs that stream
            // for the bitmap's whole lifetime.
            MemoryStream ms = new MemoryStream();
            pic.ToImage(ms, iop);
            System.Drawing.Bitmap bmp = new System.Drawing.Bitmap(ms);
            return bmp;
        }

        /// <summary>
        /// 导出出库拣货面单
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="TemplatePath"></param>
        /// <param name="ExportPath"></param>
        /// <param name="waybillPickingModels"></param>
        public static void ExportPickingLabel(UserSession userSession, string TemplatePath, string ExportPath, List<WaybillPickingModel> waybillPickingModels)
        {
            try
            {
                // The template's first sheet is the label layout, and every waybill gets its own
                // copy of it.
                Workbook book = new Workbook(TemplatePath);

                // The loop starts at 1 because the template sheet serves the first waybill; three
                // models add two copies. An empty list adds none, skips the fill loop and saves
                // the untouched template.
                for (int i = 1; i < waybillPickingModels.Count; i++)
                {
                    int sheetIndex = book.Worksheets.AddCopy(0);
                }

                for (int i = 0; i < waybillPickingModels.Count; i++)
                {
                    Worksheet ws = book.Worksheets[i];
                    // A waybill without a company name stops the whole export before anything is
                    // saved.
                    if (string.IsNullOrWhiteSpace(waybillPickingModels[i].CompanyName))
                    {
                        throw new Exception(string.Format("运单{0}没有找到所属公司", waybillPickingModels[i].Number));
                    }
                    ws.Cells[0, 0].PutValue(waybillPickingModels[i].CompanyName);
                    ws.Cells[2, 0].PutValue("订单ID:" + waybillPickingModels[i].Number + "   唛头：" +waybillPickingModels[i].Marks);
                    ws.Cells[3, 0].PutValue("包裹数量:" + waybillPickingModels[i].ExpressCollection.Count.ToString());
                    ws.Cells[4, 0].PutValue("渠道:" + waybillPickingModels[i].ShippingChannelName);
                    if (!string.IsNullOrEmpty(waybillPickingModels[i].GroupName))
                    {
                        ws.Cells[5, 0].PutValue("分组:" + waybillPickingModels[i].GroupName);
                    }
                    ThoughtWorks.QRCode.Codec.QRCodeEncoder qrCodeEncoder = new ThoughtWorks.QRCode.Codec.QRCodeEncoder();
                    // The QR code encodes the waybill number as UTF-8 and is saved as BMP into a
                    // stream for Aspose.
                    var qrCodeImage = qrCodeEncoder.Encode(waybillPickingModels[i].Number.ToString(), System.Text.Encoding.UTF8);//要生成二维码的字符串
                    MemoryStream ms = new MemoryStream();
                    qrCodeImage.Save(ms, ImageFormat.Bmp);
                    int offsetX = -1;
                    // The two listed login companies move the QR code two centimetres left instead
                    // of one.
                    if (userSession.LoginCompany == "lanrerio" || userSession.LoginCompany=="branetix")
                    {
                        offsetX = -2;
                    }
                    //添加二维码
                    int pictureIndex = ws.Pictures.Add(2, 5, ms);
                    Picture pic = ws.Pictures[pictureIndex];
                    pic.Placement = PlacementType.MoveAndSize;
                    pic.LeftCM = offsetX;
                    // The Code 128 bytes from GetBarcode for the waybill number are placed as a
                    // picture at A7.
                    byte[] bb = GetBarcode(65, 260, BarcodeLib.TYPE.CODE128, waybillPickingModels[i].Number.ToString());
                    MemoryStream ms1 = new MemoryStream(bb);
                    ws.Pictures.Add(6, 0, ms1);
                    ws.Cells[8, 0].PutValue("备注：" + waybillPickingModels[i].Remarks);
                    // Group details appear only when GroupId is non-blank and not "0".
                    if (!string.IsNullOrWhiteSpace(waybillPickingModels[i].GroupId)&&waybillPickingModels[i].GroupId != "0")
                    {
                        ws.Cells[9, 0].PutValue("拼团号码：" + waybillPickingModels[i].GroupId);
                        ws.Cells[10, 0].PutValue("拼团的运单：" + waybillPickingModels[i].GroupNumber);
                    }
                    ws.Cells[6, 3].PutValue("会员号：" + waybillPickingModels[i].CustomerId);
                    ws.Cells[10, 4].PutValue("邮编："+waybillPickingModels[i].Postcode);
                    // Pictures are indexed in the order they were added, so index 0 is the
                    // template's first picture when it has one, otherwise the QR code added above.
                    ws.Pictures[0].IsHidden = true;
                    #region 表头
                    System.Data.DataTable dt = new System.Data.DataTable();
                    dt.Columns.Add("Id", typeof(string));
                    dt.Columns.Add("ExpressNO", typeof(string));
                    dt.Columns.Add("ShelfNO", typeof(string));
                    dt.Columns.Add("Weight", typeof(string));
                    // The two listed login companies get no Size column, so StorageDate moves one
                    // column left, from F to E, in the imported block.
                    if (userSession.LoginCompany == "lanrerio" || userSession.LoginCompany == "branetix")
                    {
                       
                    }
                    else
                    {
                        dt.Columns.Add("Size", typeof(string));
                    }
                    dt.Columns.Add("StorageDate", typeof(string));

                    #endregion
                    decimal weight = 0;
                    if (waybillPickingModels[i].ExpressCollection.Count > 0)
                    {
                        int startrowId = 1;
                        for (int j = 0; j < waybillPickingModels[i].ExpressCollection.Count; j++)
                        {
                            DataRow dr = dt.NewRow();
                            // Id numbers the packages from 1 in list order.
                            dr["Id"] = j + startrowId;
                            dr["ExpressNO"] = waybillPickingModels[i].ExpressCollection[j].ExpressNO;
                            dr["Weight"] = waybillPickingModels[i].ExpressCollection[j].Weight;
                            // The shelf number is followed by the login company name in the same
                            // cell.
                            dr["ShelfNO"] = waybillPickingModels[i].ExpressCollection[j].ShelfNO + userSession.LoginCompany;
                            if (userSession.LoginCompany != "lanrerio")
                            {
                                // Missing dimensions count as 0. Only positive weights add to the
                                // total, and the total is summed only outside the lanrerio branch.
                                decimal length = waybillPickingModels[i].ExpressCollection[j].Length ?? 0;
                                decimal width = waybillPickingModels[i].ExpressCollection[j].Width ?? 0;
                                decimal height = waybillPickingModels[i].ExpressCollection[j].Height ?? 0;
                                decimal weightd = 0;
                                if (waybillPickingModels[i].ExpressCollection[j].Weight > 0)
                                {
                                    weightd = waybillPickingModels[i].ExpressCollection[j].Weight.Value;
                                }
                                weight = weight + weightd;
                                // Dimensions are printed without decimals, so 30.6, 20 and 10.4
                                // become "31*20*10"; when all three are zero or less the cell is
                                // blank.
                                if (dt.Columns.Contains("Size")) dr["Size"] = string.Format("{0:0}", length) + "*" + string.Format("{0:0}", width) + "*" + string.Format("{0:0}", height);
                                if (dt.Columns.Contains("Size") && length <= 0 && width <= 0 && height <= 0)
                                {
                                    dr["Size"] = "";
                                }
                            }
                            // Only the first ten characters of StorageDate are kept; a non-blank
                            // value shorter than ten characters makes Substring throw.
                            if (!string.IsNullOrWhiteSpace(waybillPickingModels[i].ExpressCollection[j].StorageDate))
                                dr["StorageDate"] = waybillPickingModels[i].ExpressCollection[j].StorageDate.Substring(0, 10);
                            else
                                dr["StorageDate"] = "";
                            dt.Rows.Add(dr);
                        }
                    }
                    // The weight total goes through double and is rounded to two decimals, so
                    // 3.456 prints as 3.46.
                    string shopInfo = "国家：" + waybillPickingModels[i].PortName + "      客服：" + waybillPickingModels[i].SalerName + "      总重量：" + Math.Round(double.Parse(weight.ToString()), 2) + "      下单时间：" + waybillPickingModels[i].CreateDate;
                    ws.Cells[7, 0].PutValue(shopInfo);
                    // Package rows start at A14 without a header row, under the template's own
                    // column titles.
                    ws.Cells.ImportDataTable(dt, false, "A14");
                }

                string excelName = Path.GetFileName(ExportPath);
                string exType = Path.GetExtension(ExportPath);
                string path1 = ExportPath.Replace(exType, ".xlsx");//导出的路径
                book.Save(path1);
                // The path passed on is the .xlsx just saved, so the PDF step reads the finished
                // workbook.
                TranferExcelToPDF(path1);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
