using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using Aspose.Cells.Drawing;
using MIROVIA.Services.YN.Model;

namespace MIROVIA.Services.YN.Library
{
    public partial class ExcelHeper
    {
        /// <summary>
        /// 国际物流派送单
        /// </summary>
        public static string ExportSendList(UserSession userSession, string TemplatePath, string ExportPath, List<ContainerSendWayBillModel> containerSendWayBills)
        {
            string _filePath = "";
            try
            {
                var oldWorkbook = new Aspose.Cells.Workbook(TemplatePath);
                // The template holds one sheet; copy it once per consignment beyond the first so
                // sheet i matches containerSendWayBills[i]. An empty list leaves the template
                // sheet unfilled but still saved.
                for (int i = 1; i < containerSendWayBills.Count; i++)
                {
                    int t = oldWorkbook.Worksheets.AddCopy(0);
                }
                string serverPath = "";
                string filepath = "";
                serverPath = ConfigHelper.GetConfigValue(ConfigKey.ImportFilePath);
                filepath = string.Format(@"{0}\{1}", serverPath, ExportFilePath.PeersPath);
                for (int i = 0; i < containerSendWayBills.Count; i++)
                {
                    var oldSheet = oldWorkbook.Worksheets[i];
                    // Sheet names must be unique within a workbook; the 1-based suffix keeps two
                    // consignments with the same Marks apart.
                    oldSheet.Name = containerSendWayBills[i].Marks + "-" + (i + 1);
                    int index = 0;
                    if (containerSendWayBills[i].CustomerId == 11809 && containerSendWayBills[i].CustomerName == "YDM")
                    {
                        // Dropping the five header rows shifts every later row up by five, so
                        // every row written below for this sheet uses index to follow the shift.
                        oldSheet.Cells.DeleteRows(0, 5);
                        index = -5;//移除了行，插入到表格里面的值要向上移动
                    }
                    else
                    {
                        // Rows 0-4, columns 0-8 become one merged header cell holding the company
                        // name, phone and address written below.
                        oldSheet.Cells.Merge(0, 0, 5, 9);
                        if (containerSendWayBills[i].CompanyName != null && containerSendWayBills[i].IsShow != "1")
                        {
                            var leftValue = 1.5;
                            // This company's logo is shifted left instead of right.
                            if (containerSendWayBills[i].CompanyId == 1)
                            {
                                leftValue = -1.5;
                            }
                            if (!string.IsNullOrWhiteSpace(containerSendWayBills[i].CompanyLogo))
                            {
                                var OldPic = string.Format(@"{0}\{1}", filepath, containerSendWayBills[i].CompanyLogo);
                                // Pictures.Add returns the index of the new picture in the
                                // collection; that index is used to fetch it for sizing.
                                int cFeet = oldSheet.Pictures.Add(0, 0, OldPic);
                                Picture pic = oldSheet.Pictures[cFeet];
                                pic.Placement = PlacementType.MoveAndSize;
                                pic.BorderLineColor = System.Drawing.Color.White;
                                pic.BorderWeight = 5;
                                pic.LeftCM = leftValue;
                                pic.Height = 107;
                                pic.Width = 110;
                            }
                            oldSheet.Cells[0, 0].PutValue(containerSendWayBills[i].CompanyName + "\n" + containerSendWayBills[i].CompanyTel + "\n" + containerSendWayBills[i].CompanyAddr);
                        }
                        else
                        {
                            // Without company details to show, the header block is removed the
                            // same way as for the special customer, and index follows the shift.
                            oldSheet.Cells.DeleteRows(0, 5);
                            index = -5;//移除了行，插入到表格里面的值要向上移动
                        }
                    }
                    int cnt = 0;
                    double vol = 0;
                    double weight = 0;
                    string ClgNo = "";
                    if (containerSendWayBills[i].WayBillCollection.Count > 0)
                    {
                        string ExpressNo = "";
                        for (int j = 0; j < containerSendWayBills[i].WayBillCollection.Count; j++)
                        {
                            ClgNo += containerSendWayBills[i].WayBillCollection[j].Number + "*" + containerSendWayBills[i].WayBillCollection[j].QTY.ToString() + ",";
                            ExpressNo += containerSendWayBills[i].WayBillCollection[j].Number + ",";
                            // Every fourth waybill entry ends a line so the list wraps inside the
                            // cell.
                            if ((j + 1) % 4 == 0)
                            {
                                ClgNo += "\n";
                            }
                            cnt += Convert.ToInt32(containerSendWayBills[i].WayBillCollection[j].QTY);
                            vol += Convert.ToDouble(containerSendWayBills[i].WayBillCollection[j].Volume);
                            weight += Convert.ToDouble(containerSendWayBills[i].WayBillCollection[j].Weight);
                        }
                        // Drops the trailing separator. After a line break this removes the
                        // newline instead, leaving the last comma in place.
                        ClgNo = ClgNo.Substring(0, ClgNo.Length - 1);
                        // The QR code holds only the waybill numbers, comma-separated, with no
                        // quantities. It is skipped when there is no session.
                        if (userSession != null && userSession.LoginCompany != "闽菲")
                        {
                            //生成二维码
                            Bitmap bitmap = QRCodeHelper.CreateQRCode(ExpressNo.Substring(0, ExpressNo.Length - 1), 200, 5);
                            using (MemoryStream mStream = new MemoryStream())
                            {
                                bitmap.Save(mStream, System.Drawing.Imaging.ImageFormat.Bmp);
                                // The QR code is anchored at row 42, column 6 of the template;
                                // this does not follow the index shift used for the text cells.
                                int FootBRImage = oldSheet.Pictures.Add(42, 6, mStream);
                                Picture picQR = oldSheet.Pictures[FootBRImage];
                                picQR.Placement = PlacementType.MoveAndSize;
                                picQR.BorderLineColor = System.Drawing.Color.White;
                                picQR.BorderWeight = 5;
                                picQR.LeftCM = 1;
                                picQR.TopCM = -0.2;
                            }
                        }
                    }

                    oldSheet.Cells[7 + index, 1].PutValue(containerSendWayBills[i].ShipAddress);
                    oldSheet.Cells[11 + index, 1].PutValue(containerSendWayBills[i].ShipToContact);
                    oldSheet.Cells[12 + index, 1].PutValue(containerSendWayBills[i].ShipToTel);
                    oldSheet.Cells[15 + index, 0].PutValue(containerSendWayBills[i].PsRemarks);
                    if (userSession != null && userSession.LoginCompany == "闽菲")
                    {
                        // Overwrites the remarks just written in the same cell, so for this
                        // company the goods name is shown instead.
                        oldSheet.Cells[15 + index, 0].PutValue(containerSendWayBills[i].GoodsName);
                    }
                    oldSheet.Cells[7 + index, 7].PutValue(containerSendWayBills[i].InsideNO + "-" + (i + 1));
                    oldSheet.Cells[9 + index, 7].PutValue(containerSendWayBills[i].LoadingDate);
                    oldSheet.Cells[10 + index, 7].PutValue(containerSendWayBills[i].Marks);
                    oldSheet.Cells[12 + index, 6].PutValue(ClgNo);
                    oldSheet.Cells[16 + index, 7].PutValue(cnt + " CTN");

                    // These companies get blank volume and weight lines instead of the totals.
                    if (userSession != null && (userSession.LoginCompany == "银合" || userSession.LoginCompany == "蓝翼"))
                    {
                        oldSheet.Cells[17 + index, 7].PutValue("");
                        oldSheet.Cells[18 + index, 7].PutValue("");
                    }
                    else
                    {
                        oldSheet.Cells[17 + index, 7].PutValue(vol + " M³");
                        oldSheet.Cells[18 + index, 7].PutValue(weight + " KG");
                    }
                    oldSheet.Cells[19 + index, 7].PutValue(containerSendWayBills[i].JobNo);
                }
                var FileName = Path.GetFileName(ExportPath);
                var Ext = Path.GetExtension(ExportPath);
                // Replace swaps every occurrence of the extension text in the path, not just the
                // final one, so a folder name containing it is changed too. With no extension, Ext
                // is empty and Replace throws.
                _filePath = ExportPath.Replace(Ext, ".xlsx");
                // Makes the first consignment's sheet the one shown on open; copied sheets could
                // otherwise also be selected.
                oldWorkbook.Worksheets.ActiveSheetIndex = 0;
                oldWorkbook.Worksheets[0].IsSelected = true;
                oldWorkbook.Save(_filePath);
            }
            catch (Exception err)
            {
                // Rethrowing with "throw err" resets the stack trace to this line.
                throw err;
            }
            return _filePath;
        }

        /// <summary>
        /// 国际物流派送单
        /// </summary>
        public static string ExportSendList_XC(UserSession userSession, string TemplatePath, string ExportPath, List<ContainerSendWayBillModel> containerSendWayBills)
        {
            string _filePath = "";
            try
            {
                var oldWorkbook = new Aspose.Cells.Workbook(TemplatePath);
                // Same one-sheet-per-consignment copy as in ExportSendList.
                for (int i = 1; i < containerSendWayBills.Count; i++)
                {
                    int t = oldWorkbook.Worksheets.AddCopy(0);
                }
                for (int i = 0; i < containerSendWayBills.Count; i++)
                {
                    var oldSheet = oldWorkbook.Worksheets[i];
                    oldSheet.Name = containerSendWayBills[i].Marks + "(" + (i + 1) + ")";
                    // CompanyLogo is read from disk whenever CompanyName is set; a missing file
                    // throws FileNotFoundException and aborts the whole export.
                    if (containerSendWayBills[i].CompanyName != null)
                    {
                        string serverPath = ConfigHelper.GetConfigValue(ConfigKey.ImportFilePath);
                        string filepath = string.Format(@"{0}\{1}", serverPath, ExportFilePath.PeersPath);
                        var OldPic = string.Format(@"{0}\{1}", filepath, containerSendWayBills[i].CompanyLogo);
                        byte[] bytes = null;
                        using (FileStream fs = new FileStream(OldPic, FileMode.Open, FileAccess.Read))
                        {
                            using (BinaryReader br = new BinaryReader(fs))
                            {
                                bytes = br.ReadBytes((int)fs.Length);
                            }
                        }
                        // The template's second picture is the logo placeholder; its image data is
                        // replaced so the template's position is kept. Templates with fewer than
                        // two pictures keep their own image.
                        if (oldSheet.Pictures.Count >= 2)
                        {
                            oldSheet.Pictures[1].Data = bytes;
                            Picture pic = oldSheet.Pictures[1];
                            pic.Placement = PlacementType.MoveAndSize;
                            pic.BorderLineColor = System.Drawing.Color.White;
                            pic.BorderWeight = 3;
                            pic.Height = 80;
                            pic.Width = 80;
                        }
                        // CompanyName may carry a second line; that line goes to row 1 and the
                        // first line to row 0.
                        string[] strname = containerSendWayBills[i].CompanyName.Split('\n');
                        if (strname.Length >= 2)
                        {
                            oldSheet.Cells[1, 0].PutValue(containerSendWayBills[i].CompanyName.Split('\n')[1]);
                        }
                        string NameStr = containerSendWayBills[i].CompanyName.Split('\n')[0];
                        // First lines of 28 to 34 characters are padded on the left to 35, which
                        // shifts them right in the cell. Shorter or longer names are written as
                        // they are.
                        if (NameStr.Length < 35 && NameStr.Length > 27)
                        {
                            NameStr = NameStr.PadLeft(35);
                        }
                        oldSheet.Cells[0, 0].PutValue(NameStr);
                        oldSheet.Cells[2, 0].PutValue(containerSendWayBills[i].CompanyAddr);
                    }
                    // "1900-01-01" is treated as no date and shown blank. This also changes the
                    // model passed in.
                    if (containerSendWayBills[i].EstimatedArrivalDate == null || containerSendWayBills[i].EstimatedArrivalDate == "1900-01-01")
                    {
                        containerSendWayBills[i].EstimatedArrivalDate = "";
                    }
                    oldSheet.Cells[8, 0].PutValue(containerSendWayBills[i].ShipAddress + "," + containerSendWayBills[i].PsRemarks);
                    oldSheet.Cells[6, 0].PutValue(containerSendWayBills[i].ShipToContact);
                    oldSheet.Cells[7, 0].PutValue(containerSendWayBills[i].ShipToTel);
                    oldSheet.Cells[8, 7].PutValue(containerSendWayBills[i].LoadingDate);
                    oldSheet.Cells[5, 7].PutValue(containerSendWayBills[i].InsideNO);
                    oldSheet.Cells[10, 7].PutValue(containerSendWayBills[i].EstimatedArrivalDate);
                    oldSheet.Cells[9, 7].PutValue("CHINA / " + containerSendWayBills[i].PortNumber);
                    oldSheet.Cells[11, 7].PutValue(containerSendWayBills[i].Marks);

                    oldSheet.Cells[15, 0].PutValue(containerSendWayBills[i].Weight);
                    oldSheet.Cells[15, 6].PutValue(containerSendWayBills[i].QTY);
                    oldSheet.Cells[15, 3].PutValue(containerSendWayBills[i].Volume);
                    // Charges are written only when WriteOffStatus is not "完全". Cell 21,6 adds Tax
                    // and CustomsClearanceFee to TotalAmount, while the other-cost line adds Tax
                    // and OtherTotalCost.
                    if (containerSendWayBills[i].WriteOffStatus != "完全")
                    {
                        oldSheet.Cells[18, 6].PutValue(containerSendWayBills[i].Freight);
                        oldSheet.Cells[19, 6].PutValue(containerSendWayBills[i].CustomsClearanceFee);
                        oldSheet.Cells[20, 6].PutValue(containerSendWayBills[i].Tax + containerSendWayBills[i].OtherTotalCost);
                        oldSheet.Cells[21, 6].PutValue(containerSendWayBills[i].TotalAmount + containerSendWayBills[i].Tax + containerSendWayBills[i].CustomsClearanceFee);
                    }
                }
                var FileName = Path.GetFileName(ExportPath);
                var Ext = Path.GetExtension(ExportPath);
                _filePath = ExportPath.Replace(Ext, ".xlsx");
                oldWorkbook.Worksheets.ActiveSheetIndex = 0;
                oldWorkbook.Worksheets[0].IsSelected = true;
                oldWorkbook.Save(_filePath);
            }
            catch (Exception err)
            {
                throw err;
            }
            return _filePath;
        }

        /// <summary>
        /// 国际物流派送单
        /// </summary>
        public static string ExportSendList_ETA(UserSession userSession, string TemplatePath, string ExportPath, List<ContainerSendWayBillModel> containerSendWayBills)
        {
            string _filePath = "";
            try
            {
                var oldWorkbook = new Aspose.Cells.Workbook(TemplatePath);
                for (int i = 1; i < containerSendWayBills.Count; i++)
                {
                    int t = oldWorkbook.Worksheets.AddCopy(0);
                }
                string serverPath = "";
                string filepath = "";
                serverPath = ConfigHelper.GetConfigValue(ConfigKey.ImportFilePath);
                filepath = string.Format(@"{0}\{1}", serverPath, ExportFilePath.PeersPath);
                for (int i = 0; i < containerSendWayBills.Count; i++)
                {
                    var oldSheet = oldWorkbook.Worksheets[i];
                    oldSheet.Name = containerSendWayBills[i].Marks + "(" + (i + 1) + ")";
                    int cnt = 0;
                    double vol = 0;
                    double weight = 0;
                    string ClgNo = "";
                    // cnt, vol and weight are summed here but the sheet shows the consignment's
                    // own QTY, Volume and Weight below.
                    for (int j = 0; j < containerSendWayBills[i].WayBillCollection.Count; j++)
                    {
                        ClgNo += containerSendWayBills[i].WayBillCollection[j].Number + "*" + containerSendWayBills[i].WayBillCollection[j].QTY.ToString() + ",";
                        if ((j + 1) % 4 == 0)
                        {
                            ClgNo += "\n";
                        }
                        cnt += Convert.ToInt32(containerSendWayBills[i].WayBillCollection[j].QTY);
                        vol += Convert.ToDouble(containerSendWayBills[i].WayBillCollection[j].Volume);
                        weight += Convert.ToDouble(containerSendWayBills[i].WayBillCollection[j].Weight);
                    }
                    // Guards the trim when there are no waybills, unlike ExportSendList, which
                    // only trims inside its own count check.
                    if (ClgNo.Length > 0)
                    {
                        ClgNo = ClgNo.Substring(0, ClgNo.Length - 1);
                    }
                    oldSheet.Cells[8, 2].PutValue(containerSendWayBills[i].ShipAddress + "," + containerSendWayBills[i].PsRemarks);
                    oldSheet.Cells[11, 2].PutValue(containerSendWayBills[i].ShipToContact);

                    oldSheet.Cells[7, 9].PutValue(containerSendWayBills[i].JobNo);
                    oldSheet.Cells[8, 9].PutValue(containerSendWayBills[i].InsideNO + "-" + (i + 1));
                    oldSheet.Cells[14, 2].PutValue(ClgNo);
                    oldSheet.Cells[12, 2].PutValue(containerSendWayBills[i].ShipToTel);
                    oldSheet.Cells[27, 0].PutValue(containerSendWayBills[i].PsRemarks);
                    oldSheet.Cells[9, 9].PutValue(containerSendWayBills[i].LoadingDate);
                    oldSheet.Cells[7, 2].PutValue(containerSendWayBills[i].Marks);
                    oldSheet.Cells[19, 2].PutValue(containerSendWayBills[i].ExpressNo);

                    oldSheet.Cells[12, 9].PutValue(containerSendWayBills[i].Weight + " KG");
                    oldSheet.Cells[10, 9].PutValue(containerSendWayBills[i].QTY + " CTN");
                    oldSheet.Cells[11, 9].PutValue(containerSendWayBills[i].Volume + " M³");
                }
                var FileName = Path.GetFileName(ExportPath);
                var Ext = Path.GetExtension(ExportPath);
                _filePath = ExportPath.Replace(Ext, ".xlsx");
                oldWorkbook.Worksheets.ActiveSheetIndex = 0;
                oldWorkbook.Worksheets[0].IsSelected = true;
                oldWorkbook.Save(_filePath);
            }
            catch (Exception err)
            {
                throw err;
            }
            return _filePath;
        }

        /// <summary>
        /// （马来）国际物流派送单
        /// </summary>
        public static string ExportSendList_MF(UserSession userSession, string TemplatePath, string ExportPath, List<ContainerSendWayBillModel> containerSendWayBills)
        {
            string _filePath = "";
            try
            {
                var oldWorkbook = new Aspose.Cells.Workbook(TemplatePath);
                for (int i = 1; i < containerSendWayBills.Count; i++)
                {
                    int t = oldWorkbook.Worksheets.AddCopy(0);
                }
                string serverPath = "";
                string filepath = "";
                serverPath = ConfigHelper.GetConfigValue(ConfigKey.ImportFilePath);
                filepath = string.Format(@"{0}\{1}", serverPath, ExportFilePath.PeersPath);
                for (int i = 0; i < containerSendWayBills.Count; i++)
                {
                    var oldSheet = oldWorkbook.Worksheets[i];
                    oldSheet.Name = containerSendWayBills[i].Marks + "-" + (i + 1);
                    // The data rows in this template start one row lower, hence the offset of 1.
                    int index = 1;
                    if (containerSendWayBills[i].CompanyName != null)
                    {
                        // leftValue is worked out here but never applied to any picture.
                        var leftValue = 1.5;
                        if (containerSendWayBills[i].CompanyId == 1)
                        {
                            leftValue = -1.5;
                        }
                        oldSheet.Cells[0, 0].PutValue(containerSendWayBills[i].CompanyName);
                        oldSheet.Cells[1, 0].PutValue(containerSendWayBills[i].CompanyTel + "\n" + containerSendWayBills[i].CompanyAddr);
                    }

                    oldSheet.Cells[3 + index, 1].PutValue(containerSendWayBills[i].ShipAddress);
                    oldSheet.Cells[4 + index, 1].PutValue(containerSendWayBills[i].ShipToContact);
                    oldSheet.Cells[5 + index, 1].PutValue(containerSendWayBills[i].ShipToTel);
                    oldSheet.Cells[3 + index, 8].PutValue(containerSendWayBills[i].InsideNO + "-" + (i + 1));
                    oldSheet.Cells[4 + index, 8].PutValue(containerSendWayBills[i].LoadingDate);
                    oldSheet.Cells[5 + index, 8].PutValue(containerSendWayBills[i].ExternalNO);
                    oldSheet.Cells[2 + index, 1].PutValue(containerSendWayBills[i].Marks);

                    // Column order must match the template columns from A9, because
                    // ImportDataTable writes by position and false skips the header row.
                    System.Data.DataTable WayBillVolumeDt = new DataTable();
                    WayBillVolumeDt.Columns.Add("GoodsName", typeof(string));
                    WayBillVolumeDt.Columns.Add("Length", typeof(int));
                    WayBillVolumeDt.Columns.Add("Width", typeof(int));
                    WayBillVolumeDt.Columns.Add("Height", typeof(int));
                    WayBillVolumeDt.Columns.Add("QTY", typeof(int));
                    WayBillVolumeDt.Columns.Add("Volume", typeof(decimal));
                    WayBillVolumeDt.Columns.Add("Weight", typeof(decimal));
                    WayBillVolumeDt.Columns.Add("UnitPrice", typeof(decimal));
                    WayBillVolumeDt.Columns.Add("Amount", typeof(decimal));
                    WayBillVolumeDt.Columns.Add("Remarks", typeof(string));
                    if (containerSendWayBills[i].WayBillVolumeCollection != null && containerSendWayBills[i].WayBillVolumeCollection.Count > 0)
                    {
                        int qty1 = 0;
                        decimal volume = 0;
                        decimal weight = 0;
                        decimal Freight1 = 0;
                        var WayBillVolumeCollection = containerSendWayBills[i].WayBillVolumeCollection;
                        for (int j = 0; j < WayBillVolumeCollection.Count; j++)
                        {
                            var row = WayBillVolumeDt.NewRow();
                            row["GoodsName"] = WayBillVolumeCollection[j].GoodsName;
                            row["QTY"] = WayBillVolumeCollection[j].QTY;
                            row["Length"] = WayBillVolumeCollection[j].Length ?? 0;
                            row["Width"] = WayBillVolumeCollection[j].Width ?? 0;
                            row["Height"] = WayBillVolumeCollection[j].Height ?? 0;
                            row["Volume"] = WayBillVolumeCollection[j].Volume ?? 0;
                            row["Weight"] = WayBillVolumeCollection[j].Weight ?? 0;
                            row["UnitPrice"] = WayBillVolumeCollection[j].UnitPrice ?? 0;
                            var Freight = CalculateFreight(WayBillVolumeCollection[j]);
                            row["Amount"] = Freight;
                            row["Remarks"] = WayBillVolumeCollection[j].Remarks;
                            // Null quantities, volumes and weights count as 0 in the totals; nulls
                            // in the row cells are likewise written as 0.
                            qty1 += WayBillVolumeCollection[j].QTY != null ? Convert.ToInt32(WayBillVolumeCollection[j].QTY) : 0;
                            volume += WayBillVolumeCollection[j].Volume != null ? Convert.ToDecimal(WayBillVolumeCollection[j].Volume) : 0;
                            weight += WayBillVolumeCollection[j].Weight != null ? Convert.ToDecimal(WayBillVolumeCollection[j].Weight) : 0;

                            Freight1 += Freight;
                            WayBillVolumeDt.Rows.Add(row);
                        }
                        int num = WayBillVolumeCollection.Count;
                        // Rows fill from A9, which is row 8 in zero-based cells, so the totals row
                        // lands right under the last data row at 8 + count. Example: 3 rows fill
                        // rows 8-10, and totals go to row 11.
                        oldSheet.Cells.ImportDataTable(WayBillVolumeDt, false, "A9");
                        oldSheet.Cells[8 + num, 4].PutValue(qty1);
                        oldSheet.Cells[8 + num, 5].PutValue(volume);
                        oldSheet.Cells[8 + num, 6].PutValue(weight);
                        oldSheet.Cells[8 + num, 8].PutValue(Freight1);
                    }
                }
                var FileName = Path.GetFileName(ExportPath);
                var Ext = Path.GetExtension(ExportPath);
                _filePath = ExportPath.Replace(Ext, ".xlsx");
                oldWorkbook.Worksheets.ActiveSheetIndex = 0;
                oldWorkbook.Worksheets[0].IsSelected = true;
                oldWorkbook.Save(_filePath);
            }
            catch (Exception err)
            {
                throw err;
            }
            return _filePath;
        }

        /// <summary>
        /// Freight for one volume row: its proportional share of UnitPrice * ChargeVolume. Returns
        /// 0 when UnitPrice is not positive, BillingMethod is blank or not "1"/"0", or the row or
        /// total volume/weight for the chosen method is not positive.
        /// </summary>
        public static decimal CalculateFreight(ContainerWayBillVolumeModel containerWayBillVolumes)
        {
            decimal Freight = 0;
            // Comparisons against nullable values are false when the value is null, so a null
            // UnitPrice, Volume, TVolume, Weight or TWeight falls through to 0 instead of
            // throwing.
            if (containerWayBillVolumes.UnitPrice > 0 && !string.IsNullOrWhiteSpace((containerWayBillVolumes.BillingMethod)))
            {
                decimal Proportion = 0;
                if (containerWayBillVolumes.BillingMethod == "1")
                {
                    if (containerWayBillVolumes.Volume > 0 && containerWayBillVolumes.TVolume > 0)
                    {
                        Proportion = Convert.ToDecimal(containerWayBillVolumes.Volume / containerWayBillVolumes.TVolume);
                        // Share of the charge volume is this row's volume over the total volume,
                        // rounded to 2 places. Example: UnitPrice 100, ChargeVolume 10, Volume 2,
                        // TVolume 8 gives 100 * 10 * 0.25 = 250.00.
                        Freight = Math.Round(containerWayBillVolumes.UnitPrice.Value * containerWayBillVolumes.ChargeVolume.Value * Proportion, 2);
                    }
                }
                else if (containerWayBillVolumes.BillingMethod == "0")
                {
                    if (containerWayBillVolumes.Weight > 0 && containerWayBillVolumes.TWeight > 0)
                    {
                        Proportion = Convert.ToDecimal(containerWayBillVolumes.Weight / containerWayBillVolumes.TWeight);
                        // By weight the share is Weight / TWeight, but it still multiplies by
                        // ChargeVolume, so a weight-billed row needs ChargeVolume set or Value
                        // throws. Example: UnitPrice 50, ChargeVolume 4, Weight 30, TWeight 120
                        // gives 50 * 4 * 0.25 = 50.00.
                        Freight = Math.Round(containerWayBillVolumes.UnitPrice.Value * containerWayBillVolumes.ChargeVolume.Value * Proportion, 2);
                    }
                }
            }
            return Freight;
        }

        /// <summary>
        /// The same share used by CalculateFreight, without the price. Returns 0 under the same
        /// conditions, so both must keep the same rules to stay consistent.
        /// </summary>
        public static decimal GetPercentage(ContainerWayBillVolumeModel containerWayBillVolumes)
        {
            decimal Proportion = 0;
            if (containerWayBillVolumes.UnitPrice > 0 && !string.IsNullOrWhiteSpace(containerWayBillVolumes.BillingMethod))
            {
                if (containerWayBillVolumes.BillingMethod == "1")
                {
                    if (containerWayBillVolumes.Volume > 0 && containerWayBillVolumes.TVolume > 0)
                    {
                        Proportion = Convert.ToDecimal(containerWayBillVolumes.Volume / containerWayBillVolumes.TVolume);
                    }
                }
                else if (containerWayBillVolumes.BillingMethod == "0")
                {
                    if (containerWayBillVolumes.Weight > 0 && containerWayBillVolumes.TWeight > 0)
                    {
                        Proportion = Convert.ToDecimal(containerWayBillVolumes.Weight / containerWayBillVolumes.TWeight);
                    }
                }
            }
            return Proportion;
        }
    }
}
