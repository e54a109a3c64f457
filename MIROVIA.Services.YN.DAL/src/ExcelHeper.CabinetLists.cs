/*
 * Builds Excel exports of packing and container (cabinet) lists by opening a template workbook
 * with Aspose.Cells, filling header cells from the model, copying one row per waybill or goods
 * item into a DataTable, and importing that table into the first worksheet at a fixed anchor cell.
 * Each method accumulates quantity, volume, weight or amount while it fills rows, and writes those
 * totals into the row after the imported block (except PrintCabinetList_XH). The DataTable column
 * order decides the spreadsheet column order, so total-cell column indexes depend on that order.
 * Each method saves the workbook as .xlsx next to ExportPath and returns that path;
 * PrintPacklingList also converts the saved file to PDF.
 */
using Aspose.Cells;
using Aspose.Cells.Drawing;
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Drawing;
using System.Data;
using MIROVIA.Services.YN.Model;
using MIROVIA.Services.YN.Library;
using ThoughtWorks.QRCode.Codec;
using ThoughtWorks.QRCode.Codec.Data;
using System.Web;
using System.Data.SqlClient;
using LitJson;
using Dapper;
using System.Drawing.Imaging;

namespace MIROVIA.Services.YN.DAL
{
    public partial class ExcelHeper
    {
        /// <summary>
        /// Fills the packing-list template from a list of waybills, each with goods items in
        /// printPacklingWaybill_V. Header data comes only from the first waybill. Rows are imported
        /// at A11, followed by a grand-total row. The workbook is saved as .xlsx and handed to
        /// TranferExcelToPDF. An empty list still yields a saved file with an empty table and zero
        /// totals at row index 11.
        /// </summary>
        public static string PrintPacklingList(UserSession userSession, string TemplatePath, string ExportPath, List<PrintPacklingWaybill> printPacklingWaybillList, bool IsPrintExpress)
        {
            string ReturnPath = "";
            try
            {
                // Only the first worksheet of the template is filled; any other sheets are saved
                // unchanged.
                Workbook sheet = new Workbook(TemplatePath);
                Worksheet worksheet = sheet.Worksheets[0];
                DataTable dt = new DataTable();
                // The columns map to spreadsheet columns A onward in the order added. Number is
                // column 0, QTY is 8, Amount is 11, Volume is 16 and Weight is 18. The total cells
                // below use these indexes, so adding or reordering a column means changing them
                // too.
                dt.Columns.Add("Number", typeof(string)); //与系统一致
                dt.Columns.Add("Marks", typeof(string));  //客户唛头
                dt.Columns.Add("GoodsName", typeof(string)); //中文名称
                dt.Columns.Add("GoodsEnName", typeof(string));//英文名称
                dt.Columns.Add("Picture", typeof(string)); //图片
                dt.Columns.Add("BoxNo", typeof(string)); //箱号
                dt.Columns.Add("GoodsModel", typeof(string)); //型号
                dt.Columns.Add("PCS", typeof(string)); //PCS
                dt.Columns.Add("QTY", typeof(string)); //数量
                dt.Columns.Add("TotalQTY", typeof(string));//总数量 一个快递多个货物
                dt.Columns.Add("Price", typeof(decimal)); //单价
                dt.Columns.Add("Amount", typeof(decimal)); //金额
                dt.Columns.Add("Length", typeof(decimal)); //长
                dt.Columns.Add("Width", typeof(decimal)); //宽
                dt.Columns.Add("Height", typeof(decimal)); //高
                dt.Columns.Add("UnitVolume", typeof(string)); //体积系数
                dt.Columns.Add("Volume", typeof(decimal)); //体积
                dt.Columns.Add("UnitWeight", typeof(decimal)); //单重
                dt.Columns.Add("Weight", typeof(decimal)); //计费重
                dt.Columns.Add("StorageDate", typeof(string)); //入库日期
                dt.Columns.Add("Supplier", typeof(string)); //供应商
                dt.Columns.Add("ExpressNo", typeof(string)); //快递单号
                dt.Columns.Add("PackagingType", typeof(string)); //包装类型
                dt.Columns.Add("Remarks", typeof(string)); //备注
                // Colcount counts detail rows only, not the subtotal rows added per waybill, and
                // it positions the grand-total row.
                int Colcount = 0;
                int totalQTY = 0;
                decimal totalAmount = 0;
                decimal totalVolume = 0;
                decimal totalWeight = 0;

               
                if (printPacklingWaybillList.Count > 0)
                {
                    // Header row index 6 (sheet row 7) gets the first waybill's inside number,
                    // loading date, estimated arrival date and invoice number in columns A to D.
                    worksheet.Cells[6, 0].PutValue(printPacklingWaybillList[0].InsideNO);
                    // A null date gives an empty cell. Any other text must be parseable by
                    // DateTime.Parse and is shown as month/day, e.g. the third of April becomes
                    // 04/03.
                    worksheet.Cells[6, 1].PutValue(printPacklingWaybillList[0].LoadingDate != null ? DateTime.Parse(printPacklingWaybillList[0].LoadingDate).ToString("MM/dd") : "");
                    worksheet.Cells[6, 2].PutValue(printPacklingWaybillList[0].EstimatedArrivalDate != null ? DateTime.Parse(printPacklingWaybillList[0].EstimatedArrivalDate).ToString("MM/dd") :"");
                    worksheet.Cells[6, 3].PutValue(printPacklingWaybillList[0].InvoiceNo);
                   
                    string rootPath = ConfigHelper.GetConfigValue(ConfigKey.ImportFilePath);
                    // The logo folder is the configured import root joined with
                    // ExportFilePath.PeersPath by a backslash. The logo file name is appended
                    // below.
                    string companyLogoPath = string.Format("{0}\\{1}", rootPath, ExportFilePath.PeersPath);
                    // The check is on CompanyName, but both the English and the Chinese name are
                    // written once it passes, into B2 and B3.
                    if (printPacklingWaybillList[0].CompanyName != null)
                    {
                        worksheet.Cells[1, 1].PutValue(printPacklingWaybillList[0].CompanyEnName);
                        worksheet.Cells[2, 1].PutValue(printPacklingWaybillList[0].CompanyName);
                    }

                    if (printPacklingWaybillList[0].CompanyLogo!=null)
                    {
                        string pictureVmPath = string.Format("{0}\\{1}", companyLogoPath, printPacklingWaybillList[0].CompanyLogo);

                        // Pictures.Add anchors the image at cell A1 and returns its index in the
                        // sheet's picture collection. The properties below then move it to 3 cm
                        // from the left and 1 cm from the top and size it 60 by 60.
                        int j = worksheet.Pictures.Add(0, 0, pictureVmPath);
                        Picture pic = worksheet.Pictures[j];
                        // MoveAndSize makes the logo follow the cells it sits on when rows or
                        // columns are resized.
                        pic.Placement = Aspose.Cells.Drawing.PlacementType.MoveAndSize;
                        pic.BorderLineColor = System.Drawing.Color.White;
                        pic.BorderWeight = 1.0;
                        pic.LeftCM = 3.0D;
                        pic.TopCM = 1.0D;
                        pic.Height = 60;
                        pic.Width = 60;
                    }
                   
                    // Each waybill contributes its item rows, then an optional subtotal row.
                    // Waybills with no items are skipped entirely.
                    for (int k = 0; k < printPacklingWaybillList.Count; k++)
                    {
                        var printPacklingWaybill = printPacklingWaybillList[k];
                        if (printPacklingWaybill.printPacklingWaybill_V.Count > 0)
                        {
                            // Per-waybill subtotals, reset for each waybill. The total* variables
                            // declared above keep running across all waybills.
                            int colQTY= 0;
                            decimal colAmount = 0;
                            decimal colVolume = 0;
                            decimal colWeight = 0;
                            for (int i = 0; i < printPacklingWaybill.printPacklingWaybill_V.Count; i++)
                            {
                                DataRow dr = dt.NewRow();
                                dr["Number"] = printPacklingWaybill.printPacklingWaybill_V[i].Number;
                                dr["Marks"] = printPacklingWaybill.printPacklingWaybill_V[i].Marks;
                                dr["GoodsName"] = printPacklingWaybill.printPacklingWaybill_V[i].GoodsName;
                                dr["GoodsEnName"] = printPacklingWaybill.printPacklingWaybill_V[i].GoodsEnName;
                                // Picture is copied as a text value; no image is inserted for
                                // goods items.
                                dr["Picture"] = printPacklingWaybill.printPacklingWaybill_V[i].Picture;
                                dr["BoxNo"] = printPacklingWaybill.printPacklingWaybill_V[i].BoxNo;
                                dr["GoodsModel"] = printPacklingWaybill.printPacklingWaybill_V[i].GoodsModel;
                                dr["PCS"] = printPacklingWaybill.printPacklingWaybill_V[i].PCS;
                                dr["QTY"] = printPacklingWaybill.printPacklingWaybill_V[i].QTY;
                                dr["TotalQTY"] = printPacklingWaybill.printPacklingWaybill_V[i].TotalQTY;
                                dr["Price"] = printPacklingWaybill.printPacklingWaybill_V[i].Price;
                                dr["Amount"] = printPacklingWaybill.printPacklingWaybill_V[i].Amount;
                                dr["Length"] = printPacklingWaybill.printPacklingWaybill_V[i].Length;
                                dr["Width"] = printPacklingWaybill.printPacklingWaybill_V[i].Width;
                                dr["Height"] = printPacklingWaybill.printPacklingWaybill_V[i].Height;
                                decimal length = printPacklingWaybill.printPacklingWaybill_V[i].Length;
                                decimal width = printPacklingWaybill.printPacklingWaybill_V[i].Width;
                                decimal height = printPacklingWaybill.printPacklingWaybill_V[i].Height;
                                // UnitVolume is the product of the three dimensions divided by
                                // 1,000,000 and rounded to six decimals, e.g. 50 × 40 × 30 = 60000
                                // gives 0.06. Volume itself is copied from the item rather than
                                // derived from these dimensions.
                                dr["UnitVolume"] = System.Math.Round(length * width * height / 1000000, 6);
                                dr["Volume"] = printPacklingWaybill.printPacklingWaybill_V[i].Volume;
                                dr["UnitWeight"] = printPacklingWaybill.printPacklingWaybill_V[i].UnitWeight;
                                dr["Weight"] = printPacklingWaybill.printPacklingWaybill_V[i].Weight;
                                // A non-null StorageDate is parsed and shown as month 月 day 日.
                                // Null gives an empty string.
                                dr["StorageDate"] = printPacklingWaybill.printPacklingWaybill_V[i].StorageDate != null ? DateTime.Parse(printPacklingWaybill.printPacklingWaybill_V[i].StorageDate).ToString("MM月dd日") : "";
                                dr["Supplier"] = printPacklingWaybill.printPacklingWaybill_V[i].Supplier;
                                dr["ExpressNo"] = printPacklingWaybill.printPacklingWaybill_V[i].ExpressNo;
                                dr["PackagingType"] = printPacklingWaybill.printPacklingWaybill_V[i].PackagingType;
                                dr["Remarks"] = printPacklingWaybill.printPacklingWaybill_V[i].Remarks;

                                Colcount++;
                                // Convert treats a null value as zero. Non-numeric text makes
                                // Convert throw, which ends the whole export.
                                colQTY += Convert.ToInt32(printPacklingWaybill.printPacklingWaybill_V[i].QTY);
                                colAmount += Convert.ToDecimal(printPacklingWaybill.printPacklingWaybill_V[i].Amount);
                                colVolume += Convert.ToDecimal(printPacklingWaybill.printPacklingWaybill_V[i].Volume);
                                colWeight += Convert.ToDecimal(printPacklingWaybill.printPacklingWaybill_V[i].Weight);

                                totalQTY += Convert.ToInt32(printPacklingWaybill.printPacklingWaybill_V[i].QTY);
                                totalAmount += Convert.ToDecimal(printPacklingWaybill.printPacklingWaybill_V[i].Amount);
                                totalVolume += Convert.ToDecimal(printPacklingWaybill.printPacklingWaybill_V[i].Volume);
                                totalWeight += Convert.ToDecimal(printPacklingWaybill.printPacklingWaybill_V[i].Weight);
                                dt.Rows.Add(dr);
                            }

                            // A subtotal row is added only when the waybill's items carry more
                            // than one distinct Number. For example, items numbered A, A, B give
                            // two distinct values, so a subtotal follows; items all numbered A get
                            // none.
                            List<string> numberList = printPacklingWaybill.printPacklingWaybill_V.Select(s => s.Number).Distinct().ToList();
                            if(numberList!=null && numberList.Count > 1)
                            {
                                // The subtotal row fills only QTY, Volume, Weight and Amount. Its
                                // other columns stay DBNull and import as empty cells.
                                DataRow drt = dt.NewRow();
                                drt["QTY"] = colQTY;
                                drt["Volume"] = colVolume;
                                drt["Weight"] = colWeight;
                                drt["Amount"] = colAmount;
                                dt.Rows.Add(drt);
                            }
                        }
                    }
                }
                // The false argument skips the header row, so the first data row lands on A11, row
                // index 10, directly under the template's own header.
                worksheet.Cells.ImportDataTable(dt, false, "A11");
                // Grand totals go to row index 11 + Colcount. For example, three detail rows
                // imported at index 10 fill indexes 10–12, and the totals go to index 14. Columns
                // 8, 11, 16 and 18 match QTY, Amount, Volume and Weight in the table.
                worksheet.Cells[11 + Colcount, 8].PutValue(totalQTY);
                worksheet.Cells[11 + Colcount, 11].PutValue(totalAmount);
                worksheet.Cells[11 + Colcount, 16].PutValue(totalVolume);
                worksheet.Cells[11 + Colcount, 18].PutValue(totalWeight);
                string FileName = Path.GetFileName(ExportPath);
                string FileExtension = Path.GetExtension(ExportPath);


                // The saved name is ExportPath with its extension replaced by .xlsx, e.g. list.xls
                // becomes list.xlsx. ExportPath needs an extension, since string.Replace rejects
                // an empty search string.
                ReturnPath = ExportPath.Replace(FileExtension, ".xlsx");
                sheet.Save(ReturnPath);
                // The PDF conversion runs on the file just saved, so Save must come first.
                TranferExcelToPDF(ReturnPath);

            }
            catch (Exception ex)
            {
                throw ex;
            }
            return ReturnPath;
        }


        /// <summary>
        /// Fills the generic cabinet-list template for one container. Header values go in row 1;
        /// one row per waybill goes from A4; a totals and remarks row follows the data. The
        /// ExpressNo column is present only for a non-null session whose LoginCompany is none of
        /// the three names tested below.
        /// </summary>
        public static string PrintCabinetList(UserSession userSession, string TemplatePath, string ExportPath, ContainerSendModel containerSendModels, bool IsPrintExpress)
        {
            string ReturnPath = "";
            try
            {
                Workbook sheet = new Workbook(TemplatePath);
                Worksheet worksheet = sheet.Worksheets[0];
                // C1 gets external number and title number joined by a slash, E1 the loading date
                // and H1 the inside number.
                worksheet.Cells[0, 2].PutValue(containerSendModels.ExternalNO + "/" + containerSendModels.TitleNO);
                worksheet.Cells[0, 4].PutValue(containerSendModels.LoadingDate);
                worksheet.Cells[0, 7].PutValue(containerSendModels.InsideNO);
                DataTable dt = new DataTable();
                dt.Columns.Add("No", typeof(string));
                dt.Columns.Add("id", typeof(string));
                dt.Columns.Add("ShippingMarksNumber", typeof(string));
                dt.Columns.Add("GoodsName", typeof(string));
                dt.Columns.Add("QTY", typeof(Int32));
                dt.Columns.Add("Volume", typeof(decimal));
                dt.Columns.Add("Weight", typeof(decimal));
                // Leaving out ExpressNo shifts Remarks and StorageDate one column left. A null
                // userSession also leaves the column out.
                if (userSession != null&&(userSession.LoginCompany != "蓝翼" && userSession.LoginCompany != "银合" && userSession.LoginCompany != "TT"))
                    dt.Columns.Add("ExpressNo", typeof(string));
                dt.Columns.Add("Remarks", typeof(string));
                // StorageDate is added last, so it is the rightmost imported column even though it
                // is filled earlier in each row.
                dt.Columns.Add("StorageDate", typeof(DateTime));
                // Colcount starts at 1 so that the row number shown in column No begins at 1. It
                // is reassigned to the waybill count before the totals are placed.
                int Colcount = 1;

                int total= 0;
                decimal totalVolume = 0;
                decimal totalWeight = 0;



                if (containerSendModels.SendWayBillCollection.Count > 0)
                {
                    for (int i = 0; i < containerSendModels.SendWayBillCollection.Count; i++)
                    {
                       
                        DataRow dr = dt.NewRow();
                        // DataRow lookup by name falls back to a case-insensitive match, so "NO"
                        // finds the column added as "No".
                        dr["NO"] = i + Colcount;
                        dr["id"] = containerSendModels.SendWayBillCollection[i].Number;
                        dr["ShippingMarksNumber"] = containerSendModels.SendWayBillCollection[i].ShippingMarksNumber;
                        // Only the first ten characters of StorageDate are kept, and the DateTime
                        // column converts that text. A null or shorter value makes Substring
                        // throw.
                        dr["StorageDate"] = containerSendModels.SendWayBillCollection[i].StorageDate.Substring(0,10);
                        dr["GoodsName"] = containerSendModels.SendWayBillCollection[i].GoodsName;
                        // Null QTY, Volume or Weight becomes 0 in the row. The totals below also
                        // count null as 0 because Convert.ToInt32 and Convert.ToDecimal return
                        // zero for null.
                        dr["QTY"] = containerSendModels.SendWayBillCollection[i].QTY != null ? Convert.ToInt32(containerSendModels.SendWayBillCollection[i].QTY) : 0;
                        dr["Volume"] = containerSendModels.SendWayBillCollection[i].Volume != null ? Convert.ToDecimal(containerSendModels.SendWayBillCollection[i].Volume) : 0;
                        dr["Weight"] = containerSendModels.SendWayBillCollection[i].Weight != null ? Convert.ToDecimal(containerSendModels.SendWayBillCollection[i].Weight) : 0;
                        // Same company test as for the column, so the cell is written only when
                        // the column exists.
                        if (userSession != null && (userSession.LoginCompany != "蓝翼" && userSession.LoginCompany != "银合" && userSession.LoginCompany != "TT"))
                            dr["ExpressNo"] = containerSendModels.SendWayBillCollection[i].ExpressNo;
                        dr["Remarks"] = containerSendModels.SendWayBillCollection[i].Remarks;

                        total += Convert.ToInt32(containerSendModels.SendWayBillCollection[i].QTY);
                        totalVolume += Convert.ToDecimal(containerSendModels.SendWayBillCollection[i].Volume);
                        totalWeight += Convert.ToDecimal(containerSendModels.SendWayBillCollection[i].Weight);
                        dt.Rows.Add(dr);
                    }
                }
                // The filled table is written to the log as JSON before import.
                logger.Info(StringUtils.JsonToString(dt));
                Colcount = containerSendModels.SendWayBillCollection.Count;
                // Rows import from A4 (row index 3) without a header. With five waybills the data
                // fills indexes 3–7, and the totals land on index 8, i.e. 3 + Colcount.
                worksheet.Cells.ImportDataTable(dt, false, "A4");
                // Columns 4, 5 and 6 are QTY, Volume and Weight in the table above. They do not
                // depend on the optional ExpressNo column because it sits after them.
                worksheet.Cells[3 + Colcount, 4].PutValue(total);
                worksheet.Cells[3 + Colcount, 5].PutValue(totalVolume);
                worksheet.Cells[3 + Colcount, 6].PutValue(totalWeight);
                // The first four cells of the totals row are merged to hold the container remarks
                // prefixed with 备注：.
                worksheet.Cells.Merge(3 + Colcount, 0, 1, 4);
                worksheet.Cells[3 + Colcount, 0].PutValue("备注：" + containerSendModels.Remarks);


                string FileName = Path.GetFileName(ExportPath);
                string FileExtension = Path.GetExtension(ExportPath);

                ReturnPath = ExportPath.Replace(FileExtension, ".xlsx");
                sheet.Save(ReturnPath);

            }
            catch (Exception ex)
            {
                throw ex;
            }
            return ReturnPath;
        }

        /// <summary>
        /// Fills a cabinet-list template with consignee details per waybill: customer, mark,
        /// number, address, postcode, consignee, phone, weight, carton count and volume. Container
        /// numbers and the arrival date go into one text line in A4, and rows import from A7.
        /// Quantity, volume and weight totals are summed but no total row is written to the sheet.
        /// </summary>
        public static string PrintCabinetList_XH(UserSession userSession, string TemplatePath, string ExportPath, ContainerSendModel containerSendModels, bool IsPrintExpress)
        {
            string ReturnPath = "";
            try
            {
                Workbook sheet = new Workbook(TemplatePath);
                Worksheet worksheet = sheet.Worksheets[0];
                // The header line combines the inside number, external number and estimated
                // arrival date, which is inserted in whatever string form the model gives it.
                string dateinfo = string.Format("柜号:{0}   船公司柜号:{1}   预计到港日期:{2}  ",
                   containerSendModels.InsideNO,containerSendModels.ExternalNO,containerSendModels.EstimatedArrivalDate);
                worksheet.Cells[3, 0].PutValue(dateinfo);
                DataTable dt = new DataTable();
                // Spreadsheet order follows this list, so Weight comes before CTN and CBM even
                // though the rows fill them in another order.
                dt.Columns.Add("Customer", typeof(string));
                dt.Columns.Add("MarkNo", typeof(string));
                dt.Columns.Add("DONO", typeof(string));
                dt.Columns.Add("Address", typeof(string));
                dt.Columns.Add("Postcode", typeof(string));
                dt.Columns.Add("Consignee", typeof(string));
                dt.Columns.Add("Tel", typeof(string));
                dt.Columns.Add("COD", typeof(string));
                dt.Columns.Add("Weight", typeof(decimal));
                dt.Columns.Add("CTN", typeof(Int32));
                dt.Columns.Add("CBM", typeof(decimal));
                
                dt.Columns.Add("Remarks", typeof(string));
                int Colcount = 1;

                int total = 0;
                decimal totalVolume = 0;
                decimal totalWeight = 0;
                if (containerSendModels.SendWayBillCollection.Count > 0)
                {
                    for (int i = 0; i < containerSendModels.SendWayBillCollection.Count; i++)
                    {
                       
                        

                        DataRow dr = dt.NewRow();
                        dr["Customer"] = containerSendModels.SendWayBillCollection[i].CustomerName;
                        dr["MarkNo"] = containerSendModels.SendWayBillCollection[i].ShippingMarksNumber;
                        dr["DONO"] = containerSendModels.SendWayBillCollection[i].Number;
                        dr["Address"] = containerSendModels.SendWayBillCollection[i].Address;
                        dr["Postcode"] = containerSendModels.SendWayBillCollection[i].Postcode;
                        dr["Consignee"] = containerSendModels.SendWayBillCollection[i].Consignees;
                        dr["Tel"] = containerSendModels.SendWayBillCollection[i].Tel;                       
                        // CTN takes the waybill QTY, and CBM takes its Volume. Null values become
                        // 0.
                        dr["CTN"] = containerSendModels.SendWayBillCollection[i].QTY != null ? Convert.ToInt32(containerSendModels.SendWayBillCollection[i].QTY) : 0;
                        dr["CBM"] = containerSendModels.SendWayBillCollection[i].Volume != null ? Convert.ToDecimal(containerSendModels.SendWayBillCollection[i].Volume) : 0;
                        dr["Weight"] = containerSendModels.SendWayBillCollection[i].Weight != null ? Convert.ToDecimal(containerSendModels.SendWayBillCollection[i].Weight) : 0;
                        dr["Remarks"] = containerSendModels.SendWayBillCollection[i].Remarks;
                        total += Convert.ToInt32(containerSendModels.SendWayBillCollection[i].QTY);
                        totalVolume += Convert.ToDecimal(containerSendModels.SendWayBillCollection[i].Volume);
                        totalWeight += Convert.ToDecimal(containerSendModels.SendWayBillCollection[i].Weight);
                        dt.Rows.Add(dr);
                    }
                }
                logger.Info(StringUtils.JsonToString(dt));
                Colcount = containerSendModels.SendWayBillCollection.Count;
                // Rows start at A7, row index 6, with no header row from the table.
                worksheet.Cells.ImportDataTable(dt, false, "A7");
                
                string FileName = Path.GetFileName(ExportPath);
                string FileExtension = Path.GetExtension(ExportPath);

                ReturnPath = ExportPath.Replace(FileExtension, ".xlsx");
                sheet.Save(ReturnPath);

             

            }
            catch (Exception ex)
            {
                throw ex;
            }
            return ReturnPath;
        }



        /// <summary>
        /// Same layout as PrintCabinetList, but every header cell moves one column right and
        /// StorageDate sits right after the marks column, taken whole without trimming. The
        /// ExpressNo test checks two company names instead of three. The totals row uses columns
        /// 5–7, and the remarks merge spans five cells.
        /// </summary>
        public static string PrintCabinetList_ENT(UserSession userSession, string TemplatePath, string ExportPath, ContainerSendModel containerSendModels, bool IsPrintExpress)
        {
            string ReturnPath = "";
            try
            {
                Workbook sheet = new Workbook(TemplatePath);
                Worksheet worksheet = sheet.Worksheets[0];
                // D1 holds external number and title number joined by a slash, F1 the loading date
                // and I1 the inside number.
                worksheet.Cells[0, 3].PutValue(containerSendModels.ExternalNO + "/" + containerSendModels.TitleNO);
                worksheet.Cells[0, 5].PutValue(containerSendModels.LoadingDate);
                worksheet.Cells[0, 8].PutValue(containerSendModels.InsideNO);
                DataTable dt = new DataTable();
                dt.Columns.Add("No", typeof(string));
                dt.Columns.Add("id", typeof(string));
                dt.Columns.Add("ShippingMarksNumber", typeof(string));
                // Here StorageDate is the fourth column, so QTY, Volume and Weight fall on indexes
                // 5, 6 and 7, which the total cells below rely on.
                dt.Columns.Add("StorageDate", typeof(DateTime));
                dt.Columns.Add("GoodsName", typeof(string));
                dt.Columns.Add("QTY", typeof(Int32));
                dt.Columns.Add("Volume", typeof(decimal));
                dt.Columns.Add("Weight", typeof(decimal));
                // Only two login companies are tested here. A null userSession also omits the
                // ExpressNo column.
                if (userSession != null && (userSession.LoginCompany != "蓝翼" && userSession.LoginCompany != "银合"))
                    dt.Columns.Add("ExpressNo", typeof(string));
                dt.Columns.Add("Remarks", typeof(string));
                int Colcount = 1;

                int total = 0;
                decimal totalVolume = 0;
                decimal totalWeight = 0;



                if (containerSendModels.SendWayBillCollection.Count > 0)
                {
                    for (int i = 0; i < containerSendModels.SendWayBillCollection.Count; i++)
                    {

                        DataRow dr = dt.NewRow();
                        dr["NO"] = i + Colcount;
                        dr["id"] = containerSendModels.SendWayBillCollection[i].Number;
                        dr["ShippingMarksNumber"] = containerSendModels.SendWayBillCollection[i].ShippingMarksNumber;
                        // The whole StorageDate text is assigned, and the DateTime column must be
                        // able to convert it, or the assignment throws.
                        dr["StorageDate"] = containerSendModels.SendWayBillCollection[i].StorageDate;
                        dr["GoodsName"] = containerSendModels.SendWayBillCollection[i].GoodsName;
                        dr["QTY"] = containerSendModels.SendWayBillCollection[i].QTY != null ? Convert.ToInt32(containerSendModels.SendWayBillCollection[i].QTY) : 0;
                        dr["Volume"] = containerSendModels.SendWayBillCollection[i].Volume != null ? Convert.ToDecimal(containerSendModels.SendWayBillCollection[i].Volume) : 0;
                        dr["Weight"] = containerSendModels.SendWayBillCollection[i].Weight != null ? Convert.ToDecimal(containerSendModels.SendWayBillCollection[i].Weight) : 0;
                        if (userSession != null && (userSession.LoginCompany != "蓝翼" && userSession.LoginCompany != "银合"))
                            dr["ExpressNo"] = containerSendModels.SendWayBillCollection[i].ExpressNo;
                        dr["Remarks"] = containerSendModels.SendWayBillCollection[i].Remarks;

                        total += Convert.ToInt32(containerSendModels.SendWayBillCollection[i].QTY);
                        totalVolume += Convert.ToDecimal(containerSendModels.SendWayBillCollection[i].Volume);
                        totalWeight += Convert.ToDecimal(containerSendModels.SendWayBillCollection[i].Weight);
                        dt.Rows.Add(dr);
                    }
                }
                Colcount = containerSendModels.SendWayBillCollection.Count;
                worksheet.Cells.ImportDataTable(dt, false, "A4");
                // With N waybills imported from A4, the totals row is index 3 + N, directly below
                // the last data row.
                worksheet.Cells[3 + Colcount, 5].PutValue(total);
                worksheet.Cells[3 + Colcount, 6].PutValue(totalVolume);
                worksheet.Cells[3 + Colcount, 7].PutValue(totalWeight);
                // Columns A–E of the totals row are merged to carry the container remarks.
                worksheet.Cells.Merge(3 + Colcount, 0, 1, 5);
                worksheet.Cells[3 + Colcount, 0].PutValue("备注：" + containerSendModels.Remarks);


                string FileName = Path.GetFileName(ExportPath);
                string FileExtension = Path.GetExtension(ExportPath);

                ReturnPath = ExportPath.Replace(FileExtension, ".xlsx");
                sheet.Save(ReturnPath);

            }
            catch (Exception ex)
            {
                throw ex;
            }
            return ReturnPath;
        }

        /// <summary>
        /// Fills a cabinet-list template with customer, quantity, volume, amount, contact data, a
        /// customs-clearance flag and confirmed volume per waybill. Rows import from A4, and a 合计：
        /// row follows with quantity, volume and amount totals. QTY and Volume are stored as text
        /// here, so they appear as the model supplies them.
        /// </summary>
        public static string PrintCabinetList_ZX(UserSession userSession, string TemplatePath, string ExportPath, ContainerSendModel containerSendModels)
        {
            string ReturnPath = "";
            try
            {
                Workbook sheet = new Workbook(TemplatePath);
                Worksheet worksheet = sheet.Worksheets[0];
                // C1 gets external number and title number joined by a slash, G1 the loading date
                // and I1 the inside number.
                worksheet.Cells[0, 2].PutValue(containerSendModels.ExternalNO + "/" + containerSendModels.TitleNO);
                worksheet.Cells[0, 6].PutValue(containerSendModels.LoadingDate);
                worksheet.Cells[0, 8].PutValue(containerSendModels.InsideNO);
                DataTable dt = new DataTable();
                dt.Columns.Add("No", typeof(string));
                dt.Columns.Add("CustomerName", typeof(string));
                dt.Columns.Add("ShippingMarksNumber", typeof(string));
                dt.Columns.Add("QTY", typeof(string));
                dt.Columns.Add("Volume", typeof(string));
                dt.Columns.Add("Amount", typeof(decimal));
                dt.Columns.Add("Address", typeof(string));
                dt.Columns.Add("Tel", typeof(string));
                dt.Columns.Add("Postcode", typeof(string));
                dt.Columns.Add("Remarks", typeof(string));
                dt.Columns.Add("IsSeparateCustomsClearance", typeof(string));
                dt.Columns.Add("ConfirmVolume", typeof(decimal));
                int Colcount = 1;
                int total = 0;
                decimal totalVolume = 0;
                decimal totalAmount = 0;
                if (containerSendModels.SendWayBillCollection.Count > 0)
                {
                    for (int i = 0; i < containerSendModels.SendWayBillCollection.Count; i++)
                    {
                      
                        DataRow dr = dt.NewRow();
                        dr["NO"] = i + Colcount;
                        dr["CustomerName"] = containerSendModels.SendWayBillCollection[i].CustomerName;
                        dr["ShippingMarksNumber"] = containerSendModels.SendWayBillCollection[i].ShippingMarksNumber;
                        dr["QTY"] = containerSendModels.SendWayBillCollection[i].QTY;
                        dr["Volume"] = containerSendModels.SendWayBillCollection[i].Volume;
                        // A null Amount is stored as zero. The total further down treats null the
                        // same way through Convert.ToDecimal.
                        dr["Amount"] = containerSendModels.SendWayBillCollection[i].Amount ?? decimal.Zero;
                        dr["Address"] = containerSendModels.SendWayBillCollection[i].Address;
                        dr["Tel"] = containerSendModels.SendWayBillCollection[i].Tel;
                        dr["Postcode"] = containerSendModels.SendWayBillCollection[i].Postcode;
                        dr["Remarks"] = containerSendModels.SendWayBillCollection[i].Remarks;

                        string isSeparateCustomsClearance = "";
                        // The flag codes map to text: "0" gives 不, "1" gives 是 and "2" gives 问.
                        // Any other value, including null, leaves the cell empty.
                        if (containerSendModels.SendWayBillCollection[i].IsSeparateCustomsClearance == "0")
                        {
                            isSeparateCustomsClearance = "不";
                        }
                        else if (containerSendModels.SendWayBillCollection[i].IsSeparateCustomsClearance == "1")
                        {
                            isSeparateCustomsClearance = "是";
                        }
                        else if (containerSendModels.SendWayBillCollection[i].IsSeparateCustomsClearance == "2")
                        {
                            isSeparateCustomsClearance = "问";
                        }

                        dr["IsSeparateCustomsClearance"] = isSeparateCustomsClearance;
                        dr["ConfirmVolume"] = containerSendModels.SendWayBillCollection[i].ConfirmVolume;
                        // QTY and Volume are text, so non-numeric content makes Convert throw and
                        // stops the export. A null value counts as zero.
                        total += Convert.ToInt32(containerSendModels.SendWayBillCollection[i].QTY);
                        totalVolume += Convert.ToDecimal(containerSendModels.SendWayBillCollection[i].Volume);
                        totalAmount += Convert.ToDecimal(containerSendModels.SendWayBillCollection[i].Amount);
                        dt.Rows.Add(dr);
                    }
                }
                Colcount = containerSendModels.SendWayBillCollection.Count;
                worksheet.Cells.ImportDataTable(dt, false, "A4");
                // Columns 3, 4 and 5 are QTY, Volume and Amount in the table. The label goes in
                // column 1, so the row number column stays blank.
                worksheet.Cells[3 + Colcount, 3].PutValue(total);
                worksheet.Cells[3 + Colcount, 4].PutValue(totalVolume);
                worksheet.Cells[3 + Colcount, 5].PutValue(totalAmount);
                worksheet.Cells[3 + Colcount, 1].PutValue("合计：");

                string FileName = Path.GetFileName(ExportPath);
                string FileExtension = Path.GetExtension(ExportPath);

                ReturnPath = ExportPath.Replace(FileExtension, ".xlsx");
                sheet.Save(ReturnPath);

            }
            catch (Exception ex)
            {
                throw ex;
            }
            return ReturnPath;
        }

        /// <summary>
        /// Fills a cabinet-list template with quantity, weight, volume, charges, contact data and a
        /// generated line code per waybill. Rows import from A4, and quantity, weight and volume
        /// totals are placed in the row after the data. Numeric fields are stored as text, so the
        /// sheet shows them as the model supplies them.
        /// </summary>
        public static string PrintCabinetList_XC(UserSession userSession, string TemplatePath, string ExportPath, ContainerSendModel containerSendModels)
        {
            string ReturnPath = "";
            try
            {
                Workbook sheet = new Workbook(TemplatePath);
                Worksheet worksheet = sheet.Worksheets[0];
                worksheet.Cells[0, 2].PutValue(containerSendModels.ExternalNO + "/" + containerSendModels.TitleNO);
                worksheet.Cells[0, 6].PutValue(containerSendModels.LoadingDate);
                // C1 gets external number and title number joined by a slash, G1 the loading date
                // and J1 the inside number, one column further right than in PrintCabinetList_ZX.
                worksheet.Cells[0, 9].PutValue(containerSendModels.InsideNO);
                DataTable dt = new DataTable();
                dt.Columns.Add("No", typeof(string));
                dt.Columns.Add("ShippingMarksNumber", typeof(string));
                dt.Columns.Add("QTY", typeof(string));
                dt.Columns.Add("Weight", typeof(string));
                dt.Columns.Add("Volume", typeof(string));
                dt.Columns.Add("Freight", typeof(string));
                dt.Columns.Add("Tax", typeof(string));
                dt.Columns.Add("CustomsClearanceFee", typeof(string));
                // CustomerName is the ninth column (index 8), after the charge columns, even
                // though each row fills it second.
                dt.Columns.Add("CustomerName", typeof(string));
                dt.Columns.Add("Address", typeof(string));
                dt.Columns.Add("Postcode", typeof(string));
                dt.Columns.Add("Tel", typeof(string));
                dt.Columns.Add("UEN", typeof(string));
                dt.Columns.Add("Remarks", typeof(string));
                int Colcount = 1;
                int total = 0;
                decimal totalVolume = 0;
                decimal totalWeight = 0;
                if (containerSendModels.SendWayBillCollection.Count > 0)
                {
                    for (int i = 0; i < containerSendModels.SendWayBillCollection.Count; i++)
                    {
                       
                        DataRow dr = dt.NewRow();
                        dr["NO"] = i + Colcount;
                        dr["CustomerName"] = containerSendModels.SendWayBillCollection[i].CustomerName;
                        dr["ShippingMarksNumber"] = containerSendModels.SendWayBillCollection[i].ShippingMarksNumber;
                        dr["QTY"] = containerSendModels.SendWayBillCollection[i].QTY;
                        dr["Weight"] = containerSendModels.SendWayBillCollection[i].Weight;
                        dr["Volume"] = containerSendModels.SendWayBillCollection[i].Volume;
                        dr["Freight"] = containerSendModels.SendWayBillCollection[i].Freight;
                        dr["Tax"] = containerSendModels.SendWayBillCollection[i].Tax;
                        dr["CustomsClearanceFee"] = containerSendModels.SendWayBillCollection[i].CustomsClearanceFee;
                        dr["Address"] = containerSendModels.SendWayBillCollection[i].Address;
                        dr["Postcode"] = containerSendModels.SendWayBillCollection[i].Postcode;
                        dr["Tel"] = containerSendModels.SendWayBillCollection[i].Tel;
                        // UEN joins the waybill's own InsideNO and its 1-based position with a
                        // dash. For example, the third waybill with InsideNO X gives X-3.
                        dr["UEN"] = containerSendModels.SendWayBillCollection[i].InsideNO + "-" + (i + Colcount);
                        dr["Remarks"] = containerSendModels.SendWayBillCollection[i].Remarks;
                        total += Convert.ToInt32(containerSendModels.SendWayBillCollection[i].QTY);
                        totalVolume += Convert.ToDecimal(containerSendModels.SendWayBillCollection[i].Volume);
                        totalWeight += Convert.ToDecimal(containerSendModels.SendWayBillCollection[i].Weight);
                        dt.Rows.Add(dr);
                    }
                }
                Colcount = containerSendModels.SendWayBillCollection.Count;
                worksheet.Cells.ImportDataTable(dt, false, "A4");
                // Columns 2, 3 and 4 are QTY, Weight and Volume in the table. The totals row is
                // index 3 + waybill count, right below the data.
                worksheet.Cells[3 + Colcount, 2].PutValue(total);
                worksheet.Cells[3 + Colcount, 3].PutValue(totalWeight);
                worksheet.Cells[3 + Colcount, 4].PutValue(totalVolume);

                string FileName = Path.GetFileName(ExportPath);
                string FileExtension = Path.GetExtension(ExportPath);

                ReturnPath = ExportPath.Replace(FileExtension, ".xlsx");
                sheet.Save(ReturnPath);

            }
            catch (Exception ex)
            {
                throw ex;
            }
            return ReturnPath;
        }
    }
}
