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
        /// 导出整打派送单    Model1模板
        /// </summary>
        public static string ExportSendList_LK(UserSession userSession, string TemplatePath, string ExportPath, List<ContainerSendWayBillModel> containerSendWayBills)
        {
            int ExchangeRate = 200;
            string path = ""; ;
            try
            {
                Workbook excelBook = new Workbook(TemplatePath);//打开模板文件
                // The template's second sheet is copied once for each waybill after the first, so
                // waybill k fills sheet k+1 and sheet 0 stays free for the summary. With an empty
                // list no copy is made, and the summary step then fails on the first waybill.
                for (int i = 1; i < containerSendWayBills.Count; i++)
                {
                    int h = excelBook.Worksheets.AddCopy(1);//复制第二个工作表内容
                }
                string IFldPath = ConfigHelper.GetConfigValue(ConfigKey.ImportFilePath);
                string F = $@"{IFldPath}\{ExportFilePath.PeersPath}";
                System.Data.DataTable dt = new System.Data.DataTable();
                dt.Columns.Add("Number");
                dt.Columns.Add("Marks");
                dt.Columns.Add("LoadingDate");
                dt.Columns.Add("GoodsNatureName");
                dt.Columns.Add("ShippingMethodName");
                dt.Columns.Add("GoodsName");
                dt.Columns.Add("QTY", typeof(int));
                dt.Columns.Add("Weight", typeof(decimal));
                dt.Columns.Add("Volume", typeof(decimal));
                dt.Columns.Add("ChargeVolume", typeof(decimal));
                dt.Columns.Add("DistributionMethod");
                dt.Columns.Add("DistributionRemarks");
                dt.Columns.Add("ShipToContact");
                dt.Columns.Add("ShipToTel");
                dt.Columns.Add("ShipAddress");
                dt.Columns.Add("ShipToState");
                int allQTY = 0;
                decimal allVolume = 0;
                decimal allWeight = 0;
                for (int k = 0; k < containerSendWayBills.Count; k++)
                {
                    int nu = 1;
                    // Waybills whose goods collection is null or empty keep their copied sheet but
                    // get no header values or rows.
                    Worksheet sheet1_k = excelBook.Worksheets[k + 1];
                    // The sheet name is the waybill's marks followed by its id, so two waybills
                    // with the same marks and id would produce the same sheet name.
                    sheet1_k.Name = containerSendWayBills[k].Marks + containerSendWayBills[k].Id.ToString();
                    if (containerSendWayBills[k].WayBillVolumeCollection != null && containerSendWayBills[k].WayBillVolumeCollection.Count > 0)
                    {
                        List<ContainerWayBillVolumeModel> wayBillVolumes = containerSendWayBills[k].WayBillVolumeCollection;
                        DataTable dt1 = new DataTable();
                        dt1.Columns.Add("Number_k");
                        dt1.Columns.Add("Number");
                        dt1.Columns.Add("GoodsNatureName");
                        dt1.Columns.Add("GoodsName");
                        dt1.Columns.Add("QTY", typeof(int));
                        dt1.Columns.Add("QTY_k");
                        dt1.Columns.Add("Weight", typeof(decimal));
                        dt1.Columns.Add("Weight_k0", typeof(decimal));
                        dt1.Columns.Add("Weight_k1", typeof(decimal));
                        dt1.Columns.Add("Volume", typeof(decimal));
                        for (int v = 0; v < wayBillVolumes.Count; v++)
                        {
                            DataRow dr = dt.NewRow();
                            dr["Number"] = containerSendWayBills[k].Id;
                            dr["Marks"] = containerSendWayBills[k].Marks;
                            dr["LoadingDate"] = containerSendWayBills[k].LoadingDate;
                            dr["GoodsNatureName"] = containerSendWayBills[k].GoodsNatureName;
                            dr["ShipToContact"] = containerSendWayBills[k].ShipToContact;
                            dr["ShipToTel"] = containerSendWayBills[k].ShipToTel;
                            dr["ShippingMethodName"] = containerSendWayBills[k].ShippingMethodName;
                            dr["ShipAddress"] = containerSendWayBills[k].ShipAddress;
                            dr["ShipToState"] = containerSendWayBills[k].ShipToState;
                            dr["GoodsName"] = wayBillVolumes[v].GoodsName;
                            dr["QTY"] = wayBillVolumes[v].QTY;
                            dr["Volume"] = wayBillVolumes[v].Volume;
                            // ChargeVolume is the volume times ExchangeRate (200); for example, a
                            // volume of 0.35 gives 70. A null volume stays null in the row.
                            dr["ChargeVolume"] = wayBillVolumes[v].Volume * ExchangeRate;
                            dr["Weight"] = wayBillVolumes[v].Weight;
                            // Null quantities, volumes and weights add nothing to the totals, so a
                            // waybill whose goods lines have no values still adds rows but leaves
                            // the totals unchanged.
                            allQTY += wayBillVolumes[v].QTY.HasValue ? Convert.ToInt32(wayBillVolumes[v].QTY) : 0;
                            allVolume += (wayBillVolumes[v].Volume.HasValue ? Convert.ToDecimal(wayBillVolumes[v].Volume) : 0);
                            allWeight += (wayBillVolumes[v].Weight.HasValue ? Convert.ToDecimal(wayBillVolumes[v].Weight) : 0);
                            dt.Rows.Add(dr);
                            //派送单sheet 数据封装
                            DataRow dr1 = dt1.NewRow();
                            dr1["Number"] = containerSendWayBills[k].Id;
                            dr1["GoodsNatureName"] = containerSendWayBills[k].GoodsNatureName;
                            dr1["GoodsName"] = wayBillVolumes[v].GoodsName;
                            dr1["QTY"] = wayBillVolumes[v].QTY;
                            dr1["Volume"] = wayBillVolumes[v].Volume;
                            dr1["Weight"] = wayBillVolumes[v].Weight;
                            dt1.Rows.Add(dr1);
                        }
                        sheet1_k.Cells[1, 2].PutValue(containerSendWayBills[k].Marks);
                        sheet1_k.Cells[1, 7].PutValue("");
                        sheet1_k.Cells[3, 2].PutValue(containerSendWayBills[k].ShipToContact);
                        sheet1_k.Cells[3, 8].PutValue(containerSendWayBills[k].ShippingMethodName);
                        sheet1_k.Cells[4, 2].PutValue(containerSendWayBills[k].ShipToTel);
                        sheet1_k.Cells[4, 8].PutValue("");
                        sheet1_k.Cells[5, 1].PutValue(containerSendWayBills[k].ShipAddress);
                        sheet1_k.Cells[5, 7].PutValue("0");
                        int n = wayBillVolumes.Count;
                        // Rows for this waybill's sheet start at cell A9, the first data row under
                        // the template's header block; column names are ignored because the import
                        // passes false for field names.
                        sheet1_k.Cells.ImportDataTable(dt1, false, "A" + (9).ToString());
                    }
                }
                //汇总sheet 数据封装
                Worksheet sheet2 = excelBook.Worksheets[0];
                // The summary sheet takes its name from the first waybill's InsideNO, which
                // presumes every waybill in the list belongs to the same container.
                sheet2.Name = containerSendWayBills[0].InsideNO;
                int rowCount = containerSendWayBills.Count;
                // The summary rows for every waybill start at A2, so each goods line of every
                // waybill becomes one row on the first sheet, in waybill order.
                sheet2.Cells.ImportDataTable(dt, false, "A" + (2).ToString());//导入汇总sheet数据，
                // The totals row is placed at row index 8 plus the number of waybills, not the
                // number of goods lines, so it sits below the imported data only while the line
                // count stays below that position.
                sheet2.Cells[8 + rowCount, 6].PutValue(allQTY);
                sheet2.Cells[8 + rowCount, 8].PutValue(allVolume);
                // The charge volume total is the volume total times 200, the same factor used for
                // each row's ChargeVolume; for example, 1.25 in volume gives 250.
                sheet2.Cells[8 + rowCount, 9].PutValue(allVolume * 200);
                sheet2.Cells[8 + rowCount, 7].PutValue(allWeight);

                string name = Path.GetFileName(ExportPath);
                string ext = Path.GetExtension(ExportPath);
                // Every occurrence of the old extension in the path is replaced, not only the
                // final one, and the result is always saved as .xlsx.
                path = ExportPath.Replace(ext, ".xlsx");
                // The summary sheet is made active and selected, so the workbook opens on it.
                excelBook.Worksheets.ActiveSheetIndex = 0;
                excelBook.Worksheets[0].IsSelected = true;
                excelBook.Save(path);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return path;
        }
        /// <summary>
        /// 导出整打派送单  Model2模板
        /// </summary>
        public static string ExportSendList_HS(UserSession userSession, string TemplatePath, string ExportPath, List<ContainerSendWayBillModel> containerSendWayBills)
        {
            string path = "";
            try
            {
                Workbook excelBook = new Workbook(TemplatePath);//打开模板文件
                // Here the first sheet is the per-waybill template, so waybill k fills sheet k and
                // there is no summary sheet.
                for (int i = 1; i < containerSendWayBills.Count; i++)
                {
                    int h = excelBook.Worksheets.AddCopy(0);//复制第一个工作表内容
                }
                string IFldPath = ConfigHelper.GetConfigValue(ConfigKey.ImportFilePath);
                string F = $@"{IFldPath}\{ExportFilePath.PeersPath}";
                for (int k = 0; k < containerSendWayBills.Count; k++)
                {
                    Worksheet sheet1_k = excelBook.Worksheets[k];
                    sheet1_k.Name = containerSendWayBills[k].Marks + containerSendWayBills[k].Id.ToString();
                    sheet1_k.Cells[2, 0].PutValue("客户代码：" + containerSendWayBills[k].Marks
                       + "    装柜日期：" + containerSendWayBills[k].LoadingDate
                       + "  柜号：" + containerSendWayBills[k].ExternalNO);
                    sheet1_k.Cells[3, 0].PutValue("ADDRESS：" + containerSendWayBills[k].ShipAddress
                        + "\nATTN：" + containerSendWayBills[k].ShipToContact
                        + "\nTel：" + containerSendWayBills[k].ShipToTel);
                    //填充第1个sheet的表格数据： 
                    System.Data.DataTable dt = new System.Data.DataTable();
                    dt.Columns.Add("SEQ");
                    dt.Columns.Add("Number");
                    dt.Columns.Add("GoodsName");
                    dt.Columns.Add("QTY", typeof(int));
                    dt.Columns.Add("Length", typeof(decimal));
                    dt.Columns.Add("Width", typeof(decimal));
                    dt.Columns.Add("Height", typeof(decimal));
                    dt.Columns.Add("Volume", typeof(decimal));
                    int QTY = 0;
                    decimal Volume = 0;
                    decimal Weight = 0;
                    // A null goods collection gives an empty table, and the totals row then goes
                    // straight under the header.
                    for (int v = 0; containerSendWayBills[k].WayBillVolumeCollection != null && v < containerSendWayBills[k].WayBillVolumeCollection.Count; v++)
                    {
                        if (containerSendWayBills[k].WayBillVolumeCollection != null && containerSendWayBills[k].WayBillVolumeCollection.Count > 0)
                        {
                            DataRow dr = dt.NewRow();
                            dr["GoodsName"] = containerSendWayBills[k].WayBillVolumeCollection[v].GoodsName;
                            dr["SEQ"] = v + 1;
                            dr["Number"] = containerSendWayBills[k].WayBillVolumeCollection[v].WayBillId;
                            // A missing quantity counts as 1 and missing dimensions count as 0, so
                            // a line with no dimensions gets a volume of 0.
                            dr["QTY"] = containerSendWayBills[k].WayBillVolumeCollection[v].QTY.HasValue ? containerSendWayBills[k].WayBillVolumeCollection[v].QTY : 1;
                            dr["Length"] = containerSendWayBills[k].WayBillVolumeCollection[v].Length.HasValue ? containerSendWayBills[k].WayBillVolumeCollection[v].Length : 0;
                            dr["Width"] = containerSendWayBills[k].WayBillVolumeCollection[v].Width.HasValue ? containerSendWayBills[k].WayBillVolumeCollection[v].Width : 0;
                            dr["Height"] = containerSendWayBills[k].WayBillVolumeCollection[v].Height.HasValue ? containerSendWayBills[k].WayBillVolumeCollection[v].Height : 0;
                            decimal length = 0, width = 0, height = 0, volume = 0;
                            int qty = 1;
                            if (decimal.TryParse(dr["Length"].ToString(), out length))
                            {
                                // The dimensions are divided by 100 and rounded to two places, for
                                // example 125 becomes 1.25. The length is kept in the variable
                                // volume, which the product below uses as the length factor.
                                volume = Math.Round((length / 100), 2); dr["Length"] = volume.ToString();
                            }
                            if (decimal.TryParse(dr["Width"].ToString(), out length))
                            {
                                width = Math.Round((length / 100), 2); dr["Width"] = width.ToString();
                            }
                            if (decimal.TryParse(dr["Height"].ToString(), out length))
                            {
                                height = Math.Round((length / 100), 2); dr["Height"] = height.ToString();
                            }
                            int.TryParse(dr["QTY"].ToString(), out qty);
                            // The volume is the length times the width times the height times the
                            // quantity; for example, 1.2 × 0.8 × 0.5 × 3 gives 1.44.
                            dr["Volume"] = Math.Round((volume * width * height * qty), 20).ToString();
                            dt.Rows.Add(dr);
                        }
                    }
                    int n = containerSendWayBills[k].WayBillVolumeCollection == null ? 0 : containerSendWayBills[k].WayBillVolumeCollection.Count;
                    sheet1_k.Cells.ImportDataTable(dt, false, "A" + (7).ToString());
                    // The totals row sits right after the n imported rows starting at row index 6.
                    // QTY, Volume and Weight are never added to in the loop, so these cells always
                    // get 0.
                    sheet1_k.Cells[6 + n, 3].PutValue(QTY);
                    sheet1_k.Cells[6 + n, 7].PutValue(Volume);
                    sheet1_k.Cells[6 + n, 9].PutValue(Weight);

                }
                string name = Path.GetFileName(ExportPath);
                string ext = Path.GetExtension(ExportPath);
                path = ExportPath.Replace(ext, ".xlsx");
                excelBook.Worksheets.ActiveSheetIndex = 0;
                excelBook.Worksheets[0].IsSelected = true;
                excelBook.Save(path);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return path;
        }
        /// <summary>
        /// 导出整打派送单 Modle3模板
        /// </summary>
        public static string ExportSendList_QS(UserSession userSession, string TemplatePath, string ExportPath, List<ContainerSendWayBillModel> containerSendWayBills)
        {
            string path = "";
            try
            {
                Workbook excelBook = new Workbook(TemplatePath);//打开模板文件
                for (int i = 1; i < containerSendWayBills.Count; i++)
                {
                    // Each waybill gets its own copy of the first sheet, numbered by its position
                    // in the sheet name, for example "ABC(2)".
                    int h = excelBook.Worksheets.AddCopy(0);//复制第一个工作表内容
                }
                for (int k = 0; k < containerSendWayBills.Count; k++)
                {
                    Worksheet sheet1_k = excelBook.Worksheets[k];
                    sheet1_k.Name = containerSendWayBills[k].Marks + "(" + (k + 1).ToString() + ")";
                    // Marks shorter than two characters make Substring throw. Marks starting with
                    // "QS" show picture 1 and hide picture 2, and all other marks do the reverse,
                    // so the template must hold at least three pictures.
                    if (containerSendWayBills[k].Marks.Substring(0, 2) == "QS")
                    {
                        sheet1_k.Pictures[2].IsHidden = true; sheet1_k.Pictures[1].IsHidden = false;
                    }
                    else
                    {
                        sheet1_k.Pictures[2].IsHidden = false; sheet1_k.Pictures[1].IsHidden = true;
                    }
                    // A null date or the date 1900-01-01 is cleared so the cell stays blank. This
                    // also changes the caller's model.
                    if (containerSendWayBills[k].EstimatedArrivalDate == null || containerSendWayBills[k].EstimatedArrivalDate == "1900-01-01")
                    {
                        containerSendWayBills[k].EstimatedArrivalDate = "";
                    }
                    //ship to
                    sheet1_k.Cells[8, 0].PutValue(containerSendWayBills[k].ShipAddress);
                    sheet1_k.Cells[6, 0].PutValue(containerSendWayBills[k].ShipToContact);
                    sheet1_k.Cells[7, 0].PutValue(containerSendWayBills[k].ShipToTel);
                    //billto
                    sheet1_k.Cells[6, 7].PutValue(containerSendWayBills[k].LoadingDate);
                    // Any decimal part of the serial number is dropped and single digits get a
                    // leading zero, for example 3.0 becomes "03", so the reference reads like
                    // "INSIDE_03".
                    string SerialNumber = containerSendWayBills[k].SerialNumber.ToString().Split('.')[0];
                    SerialNumber = SerialNumber.Length < 2 ? "0" + SerialNumber : SerialNumber;
                    sheet1_k.Cells[5, 7].PutValue(containerSendWayBills[k].InsideNO + "_" + SerialNumber);
                    sheet1_k.Cells[8, 7].PutValue(containerSendWayBills[k].EstimatedArrivalDate);
                    sheet1_k.Cells[7, 7].PutValue("CHINA / " + containerSendWayBills[k].PortNumber);
                    sheet1_k.Cells[9, 7].PutValue(containerSendWayBills[k].Marks);
                    sheet1_k.Cells[10, 7].PutValue(containerSendWayBills[k].GoodsName);
                    // Values of zero or less, and null values, are written as blank cells rather
                    // than 0.
                    sheet1_k.Cells[11, 7].PutValue(containerSendWayBills[k].QTY <= 0 ? "" : containerSendWayBills[k].QTY.ToString());
                    sheet1_k.Cells[16, 6].PutValue(containerSendWayBills[k].TotalAmount <= 0 ? "" : containerSendWayBills[k].TotalAmount.ToString());
                    sheet1_k.Cells[17, 6].PutValue(containerSendWayBills[k].Tax <= 0 ? "" : containerSendWayBills[k].Tax.ToString());
                    sheet1_k.Cells[18, 6].PutValue(containerSendWayBills[k].CustomsClearanceFee <= 0 ? "" : containerSendWayBills[k].CustomsClearanceFee.ToString());
                    // If any of the tax, amount or fee is null, the sum is null and the deposit
                    // cell is left blank, because a null fails the <= 0 test and null.ToString()
                    // on a nullable gives an empty string.
                    decimal? TAmount = containerSendWayBills[k].TotalAmount + containerSendWayBills[k].Tax;
                    decimal? tDeposit = TAmount + containerSendWayBills[k].CustomsClearanceFee;
                    sheet1_k.Cells[19, 6].PutValue(tDeposit <= 0 ? "" : tDeposit.ToString());
                }
                string name = Path.GetFileName(ExportPath);
                string ext = Path.GetExtension(ExportPath);
                path = ExportPath.Replace(ext, ".xlsx");
                excelBook.Worksheets.ActiveSheetIndex = 0;
                excelBook.Worksheets[0].IsSelected = true;
                excelBook.Save(path);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return path;
        }
        /// <summary>
        /// 打印整框清单 Model3模板
        /// </summary>
        public static string PrintCabinetList_QS(UserSession userSession, string TemplatePath, string ExportPath, ContainerSendModel containerSendModels)
        {
            string path = "";
            try
            {
                Workbook excelBook = new Workbook(TemplatePath);//打开模板文件
                Worksheet sheet = excelBook.Worksheets[0];
                sheet.Cells[0, 2].PutValue(containerSendModels.ExternalNO + "/" + containerSendModels.TitleNO);
                sheet.Cells[0, 6].PutValue(containerSendModels.LoadingDate);
                sheet.Cells[0, 9].PutValue(containerSendModels.InsideNO);
                System.Data.DataTable dt = new System.Data.DataTable();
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
                // The collection must not be null, because Count is read both here and after the
                // loop.
                if (containerSendModels.SendWayBillCollection.Count > 0)
                {
                    for (int i = 0; i < containerSendModels.SendWayBillCollection.Count; i++)
                    {
                        DataRow dr = dt.NewRow();
                        dr["NO"] = i + n;
                        dr["CustomerName"] = containerSendModels.SendWayBillCollection[i].CustomerName;
                        dr["ShippingMarksNumber"] = containerSendModels.SendWayBillCollection[i].ShippingMarksNumber;
                        dr["QTY"] = containerSendModels.SendWayBillCollection[i].QTY > 0 ? containerSendModels.SendWayBillCollection[i].QTY.ToString() : "";
                        dr["Weight"] = containerSendModels.SendWayBillCollection[i].Weight > 0 ? containerSendModels.SendWayBillCollection[i].Weight.ToString() : "";
                        dr["Volume"] = containerSendModels.SendWayBillCollection[i].Volume > 0 ? containerSendModels.SendWayBillCollection[i].Volume.ToString() : "";
                        dr["Freight"] = containerSendModels.SendWayBillCollection[i].Freight > 0 ? containerSendModels.SendWayBillCollection[i].Freight.ToString() : "";
                        dr["Tax"] = containerSendModels.SendWayBillCollection[i].Tax > 0 ? containerSendModels.SendWayBillCollection[i].Tax.ToString() : "";
                        dr["CustomsClearanceFee"] = containerSendModels.SendWayBillCollection[i].CustomsClearanceFee > 0 ? containerSendModels.SendWayBillCollection[i].CustomsClearanceFee.ToString() : "";
                        dr["Address"] = containerSendModels.SendWayBillCollection[i].Address;
                        dr["Postcode"] = containerSendModels.SendWayBillCollection[i].Postcode;
                        dr["Tel"] = containerSendModels.SendWayBillCollection[i].Tel;
                        string SerialNumber = containerSendModels.SendWayBillCollection[i].SerialNumber.ToString().Split('.')[0];
                        SerialNumber = SerialNumber.Length < 2 ? "0" + SerialNumber : SerialNumber;
                        // The UEN joins InsideNO and the padded serial with a hyphen, for example
                        // "INSIDE-03", unlike the underscore used on the customer note.
                        dr["UEN"] = containerSendModels.SendWayBillCollection[i].InsideNO + "-" + SerialNumber;
                        // Convert treats a null quantity, volume or weight as 0 in the totals,
                        // while the row shows a blank cell.
                        AllQty += Convert.ToInt32(containerSendModels.SendWayBillCollection[i].QTY);
                        AllVolume += Convert.ToDecimal(containerSendModels.SendWayBillCollection[i].Volume);
                        AllWeight += Convert.ToDecimal(containerSendModels.SendWayBillCollection[i].Weight);
                        dt.Rows.Add(dr);
                    }
                }
                n = containerSendModels.SendWayBillCollection.Count;
                // Rows start at A4, so the totals go on row index 3 plus n, the first row under
                // the data.
                sheet.Cells.ImportDataTable(dt, false, "A" + (4).ToString());
                // The total columns (2, 3, 4) match the QTY, Weight and Volume positions in the
                // table above.
                sheet.Cells[3 + n, 2].PutValue(AllQty);
                sheet.Cells[3 + n, 3].PutValue(AllWeight);
                sheet.Cells[3 + n, 4].PutValue(AllVolume);

                string name = Path.GetFileName(ExportPath);
                string ext = Path.GetExtension(ExportPath);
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
                // The title line joins InsideNO, the loading date, the container number and the
                // seal number (TitleNO).
                string title = $@"No:{containerSendModels.InsideNO}    {containerSendModels.LoadingDate}装柜   柜号:{containerSendModels.ExternalNO}    封号:{containerSendModels.TitleNO}";
                sheet.Cells[0, 0].PutValue(title);
                System.Data.DataTable dt = new System.Data.DataTable();
                dt.Columns.Add("No");
                dt.Columns.Add("Number");
                dt.Columns.Add("ShippingMarksNumber");
                dt.Columns.Add("Volume");
                dt.Columns.Add("QTY");
                // RealityQTY is left blank so the actual count can be written in by hand on the
                // printed sheet.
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
                        dr["QTY"] = containerSendModels.SendWayBillCollection[i].QTY <= 0 ? "" : containerSendModels.SendWayBillCollection[i].QTY.ToString();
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
                // Rows start at A3, which is row index 2, while the totals go on row index 3 plus
                // n. This leaves one row between the last data row and the totals.
                sheet.Cells.ImportDataTable(dt, false, "A" + (3).ToString());
                // The total columns follow the table order: Volume is in column 3, QTY in column 4
                // and Weight in column 7.
                sheet.Cells[3 + n, 4].PutValue(allQty);
                sheet.Cells[3 + n, 3].PutValue(allVolume);
                sheet.Cells[3 + n, 7].PutValue(allWeight);
                string name = Path.GetFileName(ExportPath);
                string ext = Path.GetExtension(ExportPath);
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
