/*
 * Builds Excel files with Aspose.Cells from a template workbook for three container shipment
 * outputs: one sheet per waybill for a clearance send list, an unloading list with quantity and
 * volume totals, and a shipping summary with a merged header block. Each method opens the template
 * at TemplatePath, writes values into fixed cell positions or imports a DataTable at a fixed
 * anchor, and saves next to ExportPath with the extension swapped for ".xlsx". The saved path is
 * returned to the caller. Any exception is rethrown to the caller, and no state is shared between
 * the methods.
 */
using Aspose.Cells;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Web.UI;
using MIROVIA.Services.YN.Model;

namespace MIROVIA.Services.YN.DAL
{
    public partial class ExcelHeper
    {
        /// <summary>
        /// 导出清关发送列表(AIF-SGP)
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="TemplatePath"></param>
        /// <param name="ExportPath"></param>
        /// <param name="containerSendWayBills"></param>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        public static string ExportSendList_QS(UserSession userSession, string TemplatePath, string ExportPath, List<ContainerSendWayBillModel> containerSendWayBills)
        {
            string message = "";
            try
            {
                //------拷贝模板Worksheet

                Workbook workbook = new Workbook(TemplatePath);
                // Starting at 1 means sheet 0 is reused for the first waybill, and each further
                // waybill gets a copy of sheet 0 appended after it. An empty list adds no sheets
                // and saves the template unfilled.
                for (int i = 1; i < containerSendWayBills.Count; i++)
                {
                    int index = workbook.Worksheets.AddCopy(0);
                }
                
                for (int i = 0; i < containerSendWayBills.Count; i++)
                {
                    // Index i lines up with waybill i, which assumes the copies appended above
                    // follow sheet 0 in order.
                    Worksheet worksheet = workbook.Worksheets[i];

                    //------重命名Sheet，格式【唛头(序号)】 
                    worksheet.Name = SheetName(RemoveSpecialCharacter(containerSendWayBills[i].Marks), "("+ (i+1).ToString()+")");


                    // Marks must have at least two characters, or Substring throws and the whole
                    // export fails. The prefix chooses which of the two template pictures stays
                    // visible on the sheet.
                    if (containerSendWayBills[i].Marks.Substring(0, 2) == "QS")
                    {
                        worksheet.Pictures[2].IsHidden = true;
                        worksheet.Pictures[1].IsHidden = false;
                    }
                    else
                    {
                        worksheet.Pictures[2].IsHidden = false;
                        worksheet.Pictures[1].IsHidden = true;
                    }
                    // The "1900-01-01" value is treated the same as a missing date and blanked.
                    // This also changes the caller's model object, not only the cell.
                    if(containerSendWayBills[i].EstimatedArrivalDate == null || containerSendWayBills[i].EstimatedArrivalDate=="1900-01-01")
                    {
                        containerSendWayBills[i].EstimatedArrivalDate = "";
                    }
                    // The rows and columns below are fixed positions in the template layout, so
                    // moving a field in the template means changing these indexes.
                    worksheet.Cells[8, 0].PutValue(containerSendWayBills[i].ShipAddress);
                    worksheet.Cells[6, 0].PutValue(containerSendWayBills[i].ShipToContact);
                    worksheet.Cells[7, 0].PutValue(containerSendWayBills[i].ShipToTel);

                    worksheet.Cells[6, 7].PutValue(containerSendWayBills[i].LoadingDate);
                    // Keeps only the text before the first dot and pads it to two digits. For
                    // example, 7 becomes "07" and 12.0 becomes "12", giving an InsideNO suffix
                    // such as "_07".
                    string Number = containerSendWayBills[i].SerialNumber.ToString().Split('.')[0];
                    Number = Number.Length < 2 ? "0" + Number : Number;
                    worksheet.Cells[5, 7].PutValue(containerSendWayBills[i].InsideNO + "_" + Number);
                    worksheet.Cells[8, 7].PutValue(containerSendWayBills[i].EstimatedArrivalDate);
                    worksheet.Cells[7, 7].PutValue("CHINA / " + containerSendWayBills[i].PortNumber);
                    worksheet.Cells[9, 7].PutValue(containerSendWayBills[i].Marks);
                    worksheet.Cells[10, 7].PutValue(containerSendWayBills[i].GoodsName);
                    // Zero or negative amounts are written as empty strings rather than 0, so
                    // those cells look blank.
                    worksheet.Cells[11, 7].PutValue(containerSendWayBills[i].QTY > 0 ? containerSendWayBills[i].QTY.ToString() : "");
                    worksheet.Cells[16, 6].PutValue(containerSendWayBills[i].TotalAmount > 0 ? containerSendWayBills[i].TotalAmount.ToString() : "");
                    worksheet.Cells[17, 6].PutValue(containerSendWayBills[i].Tax > 0 ? containerSendWayBills[i].Tax.ToString() : "");
                    worksheet.Cells[18, 6].PutValue(containerSendWayBills[i].CustomsClearanceFee > 0 ? containerSendWayBills[i].CustomsClearanceFee.ToString() : "");
                    // If any part of the sum has no value, _Total has no value. The "<= 0" test is
                    // then false, and ToString on the empty nullable writes "".
                    decimal? _Total = (containerSendWayBills[i].TotalAmount + containerSendWayBills[i].Tax) + containerSendWayBills[i].CustomsClearanceFee;
                    
                    worksheet.Cells[19, 6].PutValue(_Total <= 0 ? "" : _Total.ToString());
                }

                string _FileName = Path.GetFileName(ExportPath);
                string _Extension = Path.GetExtension(ExportPath);
                // Only the extension text is replaced, so "out.xls" becomes "out.xlsx". ExportPath
                // needs an extension, because String.Replace throws on an empty search string.
                message = ExportPath.Replace(_Extension, ".xlsx");

                // Makes the saved file open on the first waybill's sheet, even though every sheet
                // was filled.
                workbook.Worksheets.ActiveSheetIndex = 0;
                workbook.Worksheets[0].IsSelected = true;
                workbook.Save(message);

            }
            catch (Exception ex)
            {
                throw ex;
            }

            return message;
        }

        /// <summary>
        /// 打印卸柜清单(AIF-SGP)
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="TemplatePath"></param>
        /// <param name="ExportPath"></param>
        /// <param name="containerSendModels"></param>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        public static string PrintUnloadingList_QS(UserSession userSession, string TemplatePath, string ExportPath, ContainerSendModel containerSendModels)
        {
            string message = "";
            try
            {
                Workbook workbook = new Workbook(TemplatePath);

                Worksheet worksheet = workbook.Worksheets[0];

                // The container's InsideNO goes into cell B1 of the template's first sheet. The
                // table below starts underneath it.
                worksheet.Cells[0, 1].PutValue(containerSendModels.InsideNO);

                DataTable dt = new DataTable();

                dt.Columns.Add("No", typeof(string));
                dt.Columns.Add("ShippingMarksNumber", typeof(string));
                dt.Columns.Add("QTY", typeof(string));
                dt.Columns.Add("Volume", typeof(string));
                // IsDamaged is never given a value, so that column imports as empty cells.
                dt.Columns.Add("IsDamaged", typeof(string));
                dt.Columns.Add("Remarks", typeof(string));

                int No = 1;
                int Total_QTY = 0;
                decimal Volume = 0;

                if (containerSendModels.SendWayBillCollection.Count > 0)
                {
                    for (int i = 0; i < containerSendModels.SendWayBillCollection.Count; i++)
                    {
                        DataRow dr = dt.NewRow();
                        // DataTable column lookup ignores case when no two column names differ
                        // only by case, so "NO" fills the "No" column. Because No is 1, the rows
                        // are numbered 1, 2, 3 and so on.
                        dr["NO"] = i + No;
                        dr["ShippingMarksNumber"] = containerSendModels.SendWayBillCollection[i].ShippingMarksNumber;
                        dr["QTY"] = containerSendModels.SendWayBillCollection[i].QTY > 0 ? containerSendModels.SendWayBillCollection[i].QTY.ToString() : "";
                        dr["Volume"] = containerSendModels.SendWayBillCollection[i].Volume > 0 ? containerSendModels.SendWayBillCollection[i].Volume.ToString() : "";
                        dr["Remarks"] = containerSendModels.SendWayBillCollection[i].Remarks;

                        // The totals add up every row, including rows whose cell was left blank
                        // because its value was not positive.
                        Total_QTY += Convert.ToInt32(containerSendModels.SendWayBillCollection[i].QTY);
                        Volume += Convert.ToDecimal(containerSendModels.SendWayBillCollection[i].Volume);

                        dt.Rows.Add(dr);
                    }
                }

                // No is reused here as the row count, which positions the totals row.
                No = containerSendModels.SendWayBillCollection.Count;
                // Anchor "A3" puts the first data row at row index 2, and the header row is not
                // written.
                worksheet.Cells.ImportDataTable(dt, false, "A3");
                // With 4 waybills, the data fills row indexes 2 to 5 (Excel rows 3 to 6) and the
                // totals land at index 7 (Excel row 8). This leaves Excel row 7 untouched between
                // them. With no waybills, the totals go to index 3.
                worksheet.Cells[3 + No, 2].PutValue(Total_QTY);
                worksheet.Cells[3 + No, 3].PutValue(Volume);

                string _FileName = Path.GetFileName(ExportPath);
                string _Extension = Path.GetExtension(ExportPath);
                message = ExportPath.Replace(_Extension, ".xlsx");
                workbook.Save(message);

            }
            catch (Exception ex)
            {
                throw ex;
            }

            return message;
        }

        /// <summary>
        /// 导出船务汇总
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="TemplatePath"></param>
        /// <param name="ExportPath"></param>
        /// <param name="containerSendModels"></param>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        public static string ExportSendListSummary(UserSession userSession, string TemplatePath, string ExportPath, ContainerSendModel containerSendModels)
        {
            string message = "";
            try
            {
                Workbook workbook = new Workbook(TemplatePath);

                Worksheet worksheet = workbook.Worksheets[0];

                // The merge spans columns A to H, which matches the eight columns of the table
                // imported below.
                worksheet.Cells.Merge(0, 0, 1, 8);
                worksheet.Cells[0, 0].PutValue("船名：" + containerSendModels.InsideNO);

                // Rows 2 and 3 are each split into two merged halves of four columns. Container
                // and seal numbers go on one row, and ETD and ETA on the next.
                worksheet.Cells.Merge(1, 0, 1, 4);
                worksheet.Cells.Merge(1, 4, 1, 4);
                worksheet.Cells[1, 0].PutValue("柜号：" + containerSendModels.ExternalNO);
                worksheet.Cells[1, 4].PutValue("封号：" + containerSendModels.TitleNO);

                worksheet.Cells.Merge(2, 0, 1, 4);
                worksheet.Cells.Merge(2, 4, 1, 4);
                worksheet.Cells[2, 0].PutValue("ETD：" + containerSendModels.ExpectedDeliveryDate);
                worksheet.Cells[2, 4].PutValue("ETA：" + containerSendModels.EstimatedArrivalDate);

                DataTable dt = new DataTable();
                dt.Columns.Add("Number", typeof(string));
                dt.Columns.Add("Marks", typeof(string));
                dt.Columns.Add("GoodsName", typeof(string));
                dt.Columns.Add("QTY", typeof(string));
                dt.Columns.Add("Volume", typeof(string));
                dt.Columns.Add("Weight", typeof(string));
                dt.Columns.Add("ShipAddress", typeof(string));
                dt.Columns.Add("Remarks", typeof(string));

                // Unlike the unloading list, values here are copied as they are, with no blanking
                // of zero amounts and no totals row.
                if (containerSendModels.SendWayBillCollection.Count > 0)
                {
                    for (int i = 0; i < containerSendModels.SendWayBillCollection.Count; i++)
                    {
                        DataRow dr = dt.NewRow();
                        dr["Number"] = containerSendModels.SendWayBillCollection[i].Number;
                        dr["Marks"] = containerSendModels.SendWayBillCollection[i].ShippingMarksNumber;
                        dr["GoodsName"] = containerSendModels.SendWayBillCollection[i].GoodsName;
                        dr["QTY"] = containerSendModels.SendWayBillCollection[i].QTY;
                        dr["Volume"] = containerSendModels.SendWayBillCollection[i].Volume;
                        dr["Weight"] = containerSendModels.SendWayBillCollection[i].Weight;
                        dr["ShipAddress"] = containerSendModels.SendWayBillCollection[i].ShipAddress;
                        dr["Remarks"] = containerSendModels.SendWayBillCollection[i].Remarks;

                        dt.Rows.Add(dr);
                    }
                }

                // Anchor "A5" starts the data at row index 4, below the three header rows and
                // template row 4, which this code does not write.
                worksheet.Cells.ImportDataTable(dt, false, "A5");

                string _FileName = Path.GetFileName(ExportPath);
                string _Extension = Path.GetExtension(ExportPath);
                // ExportPath gets the same extension replacement as the other exports, so it also
                // needs an extension.
                message = ExportPath.Replace(_Extension, ".xlsx");
                workbook.Save(message);

            }
            catch (Exception ex)
            {
                throw ex;
            }

            return message;
        }

    }
}
