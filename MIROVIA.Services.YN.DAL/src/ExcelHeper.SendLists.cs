/*
 * Fills an Excel template with one worksheet per container send record, saves the result as an
 * .xlsx file and returns the saved path. Each of the five export methods follows the same steps:
 * load the template, copy sheet 0 once for every record after the first, write each record's
 * fields into fixed cells of its own sheet, then make sheet 0 active and save. The methods differ
 * in which template cells they fill, whether they draw a company header, logo or QR code, and
 * whether totals are summed from the record's waybills or taken from the record itself. When the
 * five header rows are deleted, an offset of minus five moves every later row index up to match.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using MIROVIA.Services.YN.Model;
using Aspose.Cells;
using System.IO;
using System.Web;
using MIROVIA.Services.YN.Library;
using System.Drawing.Imaging;
using Aspose.Cells.Drawing;

namespace MIROVIA.Services.YN.DAL
{
    public partial class ExcelHeper
    {
        #region 生成发货单EXCEL
        /// <summary>
        /// Builds the default send list: an optional company header with logo, the consignee and
        /// shipment fields, a waybill list, and carton, volume and weight totals summed from the
        /// waybills. For most sessions it also adds a QR code of the waybill numbers. The returned
        /// path is ExportPath with its extension replaced by .xlsx.
        /// </summary>
        public static string ExportSendList(UserSession userSession, string TemplatePath, string ExportPath, List<ContainerSendWayBillModel> containerSendWayBills)
        {
            // Set only just before saving; the return below is reached only after Save succeeds.
            string ExportPathNew = "";
            try
            {
                Workbook workbook = new Workbook(TemplatePath);
                // Sheet 0 is the template, and one copy per extra record makes sheet i match
                // containerSendWayBills[i]. With three records two copies are added, giving sheets
                // 0, 1 and 2. An empty list adds nothing and leaves the unfilled template as the
                // only sheet.
                for (int i = 1; i < containerSendWayBills.Count; i++)
                {
                    int num = workbook.Worksheets.AddCopy(0);
                }
                // Logo files are looked up under the configured import folder plus the peers
                // subfolder, joined with backslashes.
                string ImportBasePath = ConfigHelper.GetConfigValue(ConfigKey.ImportFilePath);
                string PeersPath = string.Format("{0}\\{1}", ImportBasePath, ExportFilePath.PeersPath);

                #region 循环 set 单元格
                for (int i = 0; i < containerSendWayBills.Count; i++)
                {
                    var worksheetCount = workbook.Worksheets[i];
                    // The one-based suffix separates records with the same marks. For example,
                    // marks "ABC" at index 2 give the sheet name "ABC-3" once special characters
                    // are removed.
                    worksheetCount.Name = RemoveSpecialCharacter(containerSendWayBills[i].Marks) + "-" + (i + 1);
                    // Offset added to every later cell and picture row. It is 0 while the five
                    // header rows remain and -5 once they are deleted, so a field written at 7 +
                    // height lands on row 7 or on row 2.
                    int height = 0;
                    #region 移动公司有无.start
                    // This one customer, matched on both id and name, always gets the sheet
                    // without a company header.
                    if (containerSendWayBills[i].CustomerId == 11809 && containerSendWayBills[i].CustomerName == "YDM")
                    {
                        //不显示公司信息
                        //删除前5行
                        worksheetCount.Cells.DeleteRows(0, 5);
                        height = -5;
                    }
                    else
                    {

                        //单元格合并
                        worksheetCount.Cells.Merge(0, 0, 5, 9);
                        //LOGO 需要指定的LOGO
                        if (containerSendWayBills[i].CompanyName != null && containerSendWayBills[i].IsShow != "1")
                        {
                            // The header is filled only when a company name exists and IsShow is
                            // not "1"; otherwise the else branch deletes the header rows. This
                            // value is the logo's left offset in centimetres, and CompanyId 1
                            // moves it the other way, to -1.5.
                            double LeftCM = 1.5;//logo
                            if (containerSendWayBills[i].CompanyId == 1)
                            {
                                LeftCM = -1.5;
                            }
                            // The logo is optional. Without a file name, only the text block is
                            // written into the header.
                            if (!string.IsNullOrWhiteSpace(containerSendWayBills[i].CompanyLogo))
                            {
                                var PeersFile = string.Format("{0}\\{1}", PeersPath, containerSendWayBills[i].CompanyLogo);

                                // The logo is anchored at the top-left cell with a fixed size, so
                                // it lands in the same place on every copied sheet.
                                int num1 = worksheetCount.Pictures.Add(0, 0, PeersFile);//logo在第？行第一列
                                Picture picture = worksheetCount.Pictures[num1];
                                picture.Placement = PlacementType.MoveAndSize;//和单元格一起动  
                                picture.BorderLineColor = Color.White;
                                picture.BorderWeight = 5;
                                picture.LeftCM = LeftCM;
                                picture.Height = 107;
                                picture.Width = 110;
                            }
                            // Name, telephone and address go on three lines of the single A1 cell,
                            // which was merged above to span five rows and nine columns.
                            worksheetCount.Cells[0, 0].PutValue(containerSendWayBills[i].CompanyName + "\n"
                                + containerSendWayBills[i].CompanyTel + "\n"
                                + containerSendWayBills[i].CompanyAddr);
                        }
                        else
                        {
                            // With no company name, or with IsShow "1", the header rows are
                            // removed just as for the special customer.
                            worksheetCount.Cells.DeleteRows(0, 5);
                            height = -5;
                        }
                    }
                    #endregion.end

                    // Totals are reset for each record, so they cover only that record's waybills.
                    int QTYTotal = 0;
                    double VolumeTotal = 0;
                    double WeightTotal = 0;
                    string wbList = "";

                    // The waybill text, totals and QR code are produced only when the record has
                    // waybills. Otherwise the list cell gets an empty string and the totals show
                    // 0.
                    if (containerSendWayBills[i].WayBillCollection.Count > 0)
                    {
                        string wbs = "";

                        for (int j = 0; j < containerSendWayBills[i].WayBillCollection.Count; j++)
                        {
                            // Each entry is "number*quantity," and a line break follows every
                            // fourth entry. Five waybills A to E, each with quantity 1, give
                            // "A*1,B*1,C*1,D*1,\nE*1" once the last character is trimmed.
                            wbList += (containerSendWayBills[i].WayBillCollection[j].Number + "*" + containerSendWayBills[i].WayBillCollection[j].QTY.ToString() + ",");
                            // Plain comma-separated waybill numbers, collected separately as the
                            // QR code content.
                            wbs += (containerSendWayBills[i].WayBillCollection[j].Number + ",");
                            if ((j + 1) % 4 == 0)
                            {
                                wbList += "\n";
                            }

                            // QTY is converted to int, and volume and weight to double, before
                            // they are added. For example, volumes 0.5 and 1.25 give 1.75.
                            QTYTotal += Convert.ToInt32(containerSendWayBills[i].WayBillCollection[j].QTY);
                            VolumeTotal += Convert.ToDouble(containerSendWayBills[i].WayBillCollection[j].Volume);
                            WeightTotal += Convert.ToDouble(containerSendWayBills[i].WayBillCollection[j].Weight);
                        }
                        // Drops the last character the loop appended.
                        wbList = wbList.Substring(0, wbList.Length - 1);

                        // No QR code is drawn when there is no session, or when the login company
                        // equals this one value. That same company gets GoodsName instead of
                        // PsRemarks further down.
                        if (userSession != null && userSession.LoginCompany != "示例公司甲")
                        {
                            // The content drops the trailing comma, so waybills A, B and C encode
                            // "A,B,C".
                            Bitmap bitmap = QRCodeHelper.CreateQRCode(wbs.Substring(0, wbs.Length - 1), 200, 5);
                            MemoryStream ms = new MemoryStream();
                            bitmap.Save(ms, ImageFormat.Bmp);
                            // The image is written to a memory stream as BMP and placed at column
                            // 6, row 48, or row 43 when the header was removed. The template is
                            // expected to leave room for it there.
                            int num = worksheetCount.Pictures.Add(48 + height, 6, ms);
                            Picture picture = worksheetCount.Pictures[num];
                            picture.Placement = PlacementType.MoveAndSize;//和单元格一起动  
                            picture.BorderLineColor = Color.White;
                            picture.BorderWeight = 5;
                            picture.LeftCM = 1;
                            picture.TopCM = -0.2;
                        }

                    }

                    // Consignee address, contact and phone go in column 1. Each row index follows
                    // the template layout and moves with height.
                    worksheetCount.Cells[7 + height, 1].PutValue(containerSendWayBills[i].ShipAddress);
                    worksheetCount.Cells[11 + height, 1].PutValue(containerSendWayBills[i].ShipToContact);
                    worksheetCount.Cells[12 + height, 1].PutValue(containerSendWayBills[i].ShipToTel);

                    worksheetCount.Cells[15 + height, 0].PutValue(containerSendWayBills[i].PsRemarks);
                    // For that login company, the remarks cell written just above is overwritten
                    // with the goods name.
                    if (userSession != null && userSession.LoginCompany == "示例公司甲")
                    {
                        worksheetCount.Cells[15 + height, 0].PutValue(containerSendWayBills[i].GoodsName);
                    }
                    // The internal number carries the same one-based suffix as the sheet name.
                    worksheetCount.Cells[7 + height, 7].PutValue(containerSendWayBills[i].InsideNO + "-" + (i + 1));
                    worksheetCount.Cells[9 + height, 7].PutValue(containerSendWayBills[i].LoadingDate);
                    worksheetCount.Cells[10 + height, 7].PutValue(containerSendWayBills[i].Marks);
                    // The multi-line waybill list goes to row 12, column 6.
                    worksheetCount.Cells[12 + height, 6].PutValue(wbList);

                    worksheetCount.Cells[16 + height, 7].PutValue(QTYTotal + " CTN");

                    // Two listed login companies get blank volume and weight cells. Every other
                    // case, including a null session, shows the summed values with their units.
                    if (userSession != null && (userSession.LoginCompany == "示例公司乙" || userSession.LoginCompany == "示例公司丙"))
                    {
                        worksheetCount.Cells[17 + height, 7].PutValue("");
                        worksheetCount.Cells[18 + height, 7].PutValue("");
                    }
                    else
                    {
                        // The doubles are joined as text with default formatting, so 1.75 becomes
                        // "1.75 M³".
                        worksheetCount.Cells[17 + height, 7].PutValue(VolumeTotal + " M³");
                        worksheetCount.Cells[18 + height, 7].PutValue(WeightTotal + " KG");
                    }

                    worksheetCount.Cells[19 + height, 7].PutValue(containerSendWayBills[i].JobNo);
                }
                #endregion






                string fileName = Path.GetFileName(ExportPath);
                string fileExt = Path.GetExtension(ExportPath);
                // The extension is swapped by text replacement, so "D:\out\list.xls" becomes
                // "D:\out\list.xlsx". Saving to that name picks the xlsx format from the
                // extension.
                ExportPathNew = ExportPath.Replace(fileExt, ".xlsx");

                // Makes the saved file open on the first record's sheet.
                workbook.Worksheets.ActiveSheetIndex = 0;
                workbook.Worksheets[0].IsSelected = true;

                workbook.Save(ExportPathNew);
            }
            catch (Exception ex)
            {
                // Passes any failure on to the caller. A failure before Save means no output file
                // is written.
                throw ex;
            }
            return ExportPathNew;


        }
        //公共模板
        public static string ExportSendList_ZX(UserSession userSession, string TemplatePath, string ExportPath, List<ContainerSendWayBillModel> containerSendWayBills)
        {
            // Variant for a shared template. The logo and company name are drawn whenever
            // CompanyName is set, and no branch depends on the session. Freight, tax and extra
            // charges are summed from the waybills and given a grand total. A placeholder arrival
            // date is also blanked on the caller's record.
            string ExportPathNew = "";
            try
            {
                Workbook workbook = new Workbook(TemplatePath);
                // Copies sheet 0 once per extra record, so sheet i holds record i.
                for (int i = 1; i < containerSendWayBills.Count; i++)
                {
                    int num = workbook.Worksheets.AddCopy(0);
                }
                string ImportBasePath = ConfigHelper.GetConfigValue(ConfigKey.ImportFilePath);
                string PeersPath = string.Format("{0}\\{1}", ImportBasePath, ExportFilePath.PeersPath);

                #region 循环 set 单元格
                for (int i = 0; i < containerSendWayBills.Count; i++)
                {
                    var worksheetCount = workbook.Worksheets[i];
                    // Sheet names use marks plus a one-based suffix, as in the default export.
                    worksheetCount.Name = RemoveSpecialCharacter(containerSendWayBills[i].Marks) + "-" + (i + 1);
                    int height = 0;
                    //LOGO 需要指定的LOGO
                    if (containerSendWayBills[i].CompanyName != null)
                    {
                        // Unlike the default export, the logo is added whenever CompanyName is
                        // non-null. CompanyLogo must then name a readable image in the peers
                        // folder.
                        var PeersFile = string.Format("{0}\\{1}", PeersPath, containerSendWayBills[i].CompanyLogo);

                        int num1 = worksheetCount.Pictures.Add(0, 0, PeersFile);//logo在第？行第一列
                        Picture picture = worksheetCount.Pictures[num1];
                        picture.Placement = PlacementType.MoveAndSize;//和单元格一起动  
                        picture.BorderLineColor = Color.White;
                        picture.BorderWeight = 5;
                        // Fixed offsets and size fitted to this template's wider logo area.
                        picture.LeftCM = 0.25;
                        picture.TopCM = 0.25;
                        picture.Height = 100;
                        picture.Width = 220;
                        // A two-line name is split between rows 0 and 2 of column 4. Only the
                        // first two lines are used, so "Name\nSub\nMore" drops "More".
                        if (containerSendWayBills[i].CompanyName.Contains("\n"))
                        {
                            worksheetCount.Cells[0, 4].PutValue(containerSendWayBills[i].CompanyName.Split('\n')[0]);
                            worksheetCount.Cells[2, 4].PutValue(containerSendWayBills[i].CompanyName.Split('\n')[1]);
                        }
                        else
                        {
                            worksheetCount.Cells[0, 4].PutValue(containerSendWayBills[i].CompanyName);
                        }
                        // The company address goes to row 4, column 0.
                        worksheetCount.Cells[4, 0].PutValue(containerSendWayBills[i].CompanyAddr);
                    }
                    else
                    {
                        // Without a company name, the five header rows are deleted and later rows
                        // move up by five.
                        worksheetCount.Cells.DeleteRows(0, 5);
                        height = -5;
                    }

                    int QTYTotal = 0;
                    double VolumeTotal = 0;
                    double WeightTotal = 0;
                    string wbList = "";

                    //Tax
                    double FreightTotal = 0;
                    // Charge totals for this record, added up in the same loop as quantity, volume
                    // and weight.
                    double TaxTotal = 0;
                    double ExtrasTotal = 0;

                    if (containerSendWayBills[i].WayBillCollection.Count > 0)
                    {
                        string wbs = "";

                        for (int j = 0; j < containerSendWayBills[i].WayBillCollection.Count; j++)
                        {
                            wbList += (containerSendWayBills[i].WayBillCollection[j].Number + "*" + containerSendWayBills[i].WayBillCollection[j].QTY.ToString() + ",");
                            wbs += (containerSendWayBills[i].WayBillCollection[j].Number + ",");
                            if ((j + 1) % 4 == 0)
                            {
                                wbList += "\n";
                            }

                            QTYTotal += Convert.ToInt32(containerSendWayBills[i].WayBillCollection[j].QTY);
                            VolumeTotal += Convert.ToDouble(containerSendWayBills[i].WayBillCollection[j].Volume);
                            WeightTotal += Convert.ToDouble(containerSendWayBills[i].WayBillCollection[j].Weight);
                            // Each waybill's freight, tax and extra amount are converted to double
                            // and added to the totals.
                            FreightTotal += Convert.ToDouble(containerSendWayBills[i].WayBillCollection[j].Freight);
                            TaxTotal += Convert.ToDouble(containerSendWayBills[i].WayBillCollection[j].Tax);
                            ExtrasTotal += Convert.ToDouble(containerSendWayBills[i].WayBillCollection[j].ExtrasAmount);
                        }
                        wbList = wbList.Substring(0, wbList.Length - 1);

                        // The QR content is built as in the default export, but with a different
                        // size argument. The code goes at column 8, row 40 plus the offset.
                        Bitmap bitmap = QRCodeHelper.CreateQRCode(wbs.Substring(0, wbs.Length - 1), 100, 5);
                        MemoryStream ms = new MemoryStream();
                        bitmap.Save(ms, ImageFormat.Bmp);
                        int num = worksheetCount.Pictures.Add(40 + height, 8, ms);
                        Picture picture = worksheetCount.Pictures[num];
                        picture.Placement = PlacementType.MoveAndSize;//和单元格一起动
                        picture.BorderLineColor = Color.White;
                        picture.BorderWeight = 5;
                        picture.LeftCM = 1;
                        picture.TopCM = 0;
                    }

                    // A null date or "1900-01-01" counts as no date. The property on the caller's
                    // own record object is set to an empty string, so the change remains visible
                    // after this method returns.
                    if (containerSendWayBills[i].EstimatedArrivalDate == null || containerSendWayBills[i].EstimatedArrivalDate == "1900-01-01")
                    {
                        containerSendWayBills[i].EstimatedArrivalDate = "";
                    }

                    // Contact, phone and address fill column 0 at rows 7, 8 and 9, in the reverse
                    // order of the default layout.
                    worksheetCount.Cells[9 + height, 0].PutValue(containerSendWayBills[i].ShipAddress);
                    worksheetCount.Cells[7 + height, 0].PutValue(containerSendWayBills[i].ShipToContact);
                    worksheetCount.Cells[8 + height, 0].PutValue(containerSendWayBills[i].ShipToTel);

                    
                    worksheetCount.Cells[6 + height, 7].PutValue(containerSendWayBills[i].InsideNO + "-" + (i + 1));
                    worksheetCount.Cells[9 + height, 7].PutValue(containerSendWayBills[i].LoadingDate);
                    worksheetCount.Cells[12 + height, 7].PutValue(containerSendWayBills[i].Marks);
                    worksheetCount.Cells[13 + height, 7].PutValue(containerSendWayBills[i].PsRemarks);
                    worksheetCount.Cells[11 + height, 7].PutValue(containerSendWayBills[i].EstimatedArrivalDate);
                    // The route cell reads "CHINA / " followed by the record's port number.
                    worksheetCount.Cells[10 + height, 7].PutValue("CHINA / " + containerSendWayBills[i].PortNumber);

                    // Carton count, volume and weight share row 16, in columns 6, 3 and 0.
                    worksheetCount.Cells[16 + height, 6].PutValue(QTYTotal + " CTN");
                    worksheetCount.Cells[16 + height, 3].PutValue(VolumeTotal + " M³");
                    worksheetCount.Cells[16 + height, 0].PutValue(WeightTotal + " KG");
                    // Charges are written as numbers rather than text, so the template's number
                    // formats apply to them.
                    worksheetCount.Cells[18 + height, 6].PutValue(FreightTotal);
                    worksheetCount.Cells[19 + height, 6].PutValue(TaxTotal);
                    worksheetCount.Cells[20 + height, 6].PutValue(ExtrasTotal);
                    // The grand total is the sum of the three charges. For example, freight 100,
                    // extras 20 and tax 5 give 125.
                    worksheetCount.Cells[21 + height, 6].PutValue(FreightTotal+ExtrasTotal+TaxTotal);
                }
                #endregion


                string fileName = Path.GetFileName(ExportPath);
                string fileExt = Path.GetExtension(ExportPath);
                // The output path is the export path with its extension replaced by .xlsx.
                ExportPathNew = ExportPath.Replace(fileExt, ".xlsx");

                workbook.Worksheets.ActiveSheetIndex = 0;
                workbook.Worksheets[0].IsSelected = true;

                workbook.Save(ExportPathNew);
            }
            catch (Exception ex)
            {
                // Passes any failure on to the caller.
                throw ex;
            }
            return ExportPathNew;
        }

        /// <summary>
        /// 导出发单
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="TemplatePath"></param>
        /// <param name="ExportPath"></param>
        /// <param name="containerSendWayBills"></param>
        /// <returns></returns>
        public static string ExportSendList_XC(UserSession userSession, string TemplatePath, string ExportPath, List<ContainerSendWayBillModel> containerSendWayBills)
        {
            // Variant that writes the record's own weight, quantity, volume and charge fields at
            // fixed rows, with no header deletion and no offset. It swaps the template's second
            // picture for a logo only for one login company. Charges are filled only while the
            // record's write-off is not complete.
            string ExportPathNew = "";
            try
            {
                Workbook workbook = new Workbook(TemplatePath);

                // One template copy per extra record, so sheet i matches record i.
                for (int i = 1; i < containerSendWayBills.Count; i++)
                {
                    var worksheetCopy = workbook.Worksheets.AddCopy(0);
                }

                #region 循环 set 单元格
                for (int i = 0; i < containerSendWayBills.Count; i++)
                {
                    var worksheetCount = workbook.Worksheets[i];
                    // Sheet names come from SheetName with a one-based suffix in parentheses, so
                    // the first record uses "(1)".
                    worksheetCount.Name = SheetName(RemoveSpecialCharacter(containerSendWayBills[i].Marks), "(" + (i + 1) + ")");

                    // The header is customised only for one login company, and only when the
                    // record has a company name. userSession is read directly here, so it must be
                    // non-null whenever CompanyName is set. All other sheets keep the template
                    // header.
                    if (containerSendWayBills[i].CompanyName != null && userSession.LoginCompany == "示例公司丁")
                    {
                        string ImportBasePath = ConfigHelper.GetConfigValue(ConfigKey.ImportFilePath);
                        string PeersPath = string.Format("{0}\\{1}", ImportBasePath, ExportFilePath.PeersPath);
                        string PeersFile = string.Format("{0}\\{1}", PeersPath, containerSendWayBills[i].CompanyLogo);


                        // The logo file is read fully into memory. A missing file throws, and the
                        // error reaches the caller.
                        byte[] Picture1 = null;
                        using (FileStream fsImage1 = new FileStream(PeersFile, FileMode.Open, FileAccess.Read))
                        {
                            using (BinaryReader reader = new BinaryReader(fsImage1))
                            {
                                Picture1 = reader.ReadBytes((int)fsImage1.Length);
                            }
                        }

                        // Replaces the image data of the template's second picture in place rather
                        // than adding a new picture. If a template has fewer than two pictures,
                        // the bytes read above are not used.
                        if (worksheetCount.Pictures.Count >= 2)
                        {
                            worksheetCount.Pictures[1].Data = Picture1;
                            Picture picture = worksheetCount.Pictures[1];
                            picture.Placement = PlacementType.MoveAndSize;//和单元格一起动  
                            picture.BorderLineColor = Color.White;
                            picture.BorderWeight = 3;                                    
                            picture.Height = 80;
                            picture.Width = 80;
                        }

                        // A second line of the company name, if present, goes to row 1.
                        var CompanyNames = containerSendWayBills[i].CompanyName.Split('\n');
                        if (CompanyNames.Length >= 2)
                        {
                            worksheetCount.Cells[1, 0].PutValue(containerSendWayBills[i].CompanyName.Split('\n')[1]);
                        }

                        var CompanyName = containerSendWayBills[i].CompanyName.Split('\n')[0];
                        // A first line of 28 to 34 characters is left-padded to 35 characters, so
                        // a 30-character name gains 5 leading spaces. Shorter or longer names are
                        // written unchanged.
                        if (CompanyName.Length < 35 && CompanyName.Length > 27)
                        {
                            CompanyName = CompanyName.PadLeft(35);
                        }
                        worksheetCount.Cells[0, 0].PutValue(CompanyName);
                        // The company address goes to row 2.
                        worksheetCount.Cells[2, 0].PutValue(containerSendWayBills[i].CompanyAddr);
                    }

                    // Blanks a null or "1900-01-01" arrival date on the caller's record, as the
                    // shared-template export does.
                    if (containerSendWayBills[i].EstimatedArrivalDate == null || containerSendWayBills[i].EstimatedArrivalDate == "1900-01-01")
                    {
                        containerSendWayBills[i].EstimatedArrivalDate = "";
                    }
                    // Address and remarks share one cell, joined by a comma. A null remark leaves
                    // the text ending in a comma.
                    worksheetCount.Cells[8, 0].PutValue(containerSendWayBills[i].ShipAddress + "," + containerSendWayBills[i].PsRemarks);
                    worksheetCount.Cells[6, 0].PutValue(containerSendWayBills[i].ShipToContact);
                    worksheetCount.Cells[7, 0].PutValue(containerSendWayBills[i].ShipToTel);

                    worksheetCount.Cells[8, 7].PutValue(containerSendWayBills[i].LoadingDate);
                    worksheetCount.Cells[5, 7].PutValue(containerSendWayBills[i].InsideNO);
                    worksheetCount.Cells[10, 7].PutValue(containerSendWayBills[i].EstimatedArrivalDate);
                    worksheetCount.Cells[9, 7].PutValue("CHINA / " + containerSendWayBills[i].PortNumber);
                    worksheetCount.Cells[11, 7].PutValue(containerSendWayBills[i].Marks);

                    // Totals come from the record's own fields, not from summing its waybills.
                    worksheetCount.Cells[15, 0].PutValue(containerSendWayBills[i].Weight);
                    worksheetCount.Cells[15, 6].PutValue(containerSendWayBills[i].QTY);
                    worksheetCount.Cells[15, 3].PutValue(containerSendWayBills[i].Volume);
                    // Once write-off is Complete, the charge cells are left as the template has
                    // them.
                    if (containerSendWayBills[i].WriteOffStatus != WriteOffStatus.Complete)
                    {
                        worksheetCount.Cells[18, 6].PutValue(containerSendWayBills[i].Freight);
                        worksheetCount.Cells[19, 6].PutValue(containerSendWayBills[i].CustomsClearanceFee);

                        // Tax and other costs are shown together in one row, while the customs fee
                        // has its own row.
                        worksheetCount.Cells[20, 6].PutValue(containerSendWayBills[i].Tax + containerSendWayBills[i].OtherTotalCost);
                        var PriceTotal = (containerSendWayBills[i].Freight + containerSendWayBills[i].Tax + containerSendWayBills[i].CustomsClearanceFee + containerSendWayBills[i].OtherTotalCost);
                        // The sum is converted to decimal and rounded to two places. Math.Round on
                        // a decimal uses banker's rounding by default, so 10.005 becomes 10.00 and
                        // 10.015 becomes 10.02.
                        worksheetCount.Cells[21, 6].PutValue(Math.Round(Convert.ToDecimal(PriceTotal), 2));
                    }

                }
                #endregion





                string fileName = Path.GetFileName(ExportPath);
                string fileExt = Path.GetExtension(ExportPath);
                // The output path is the export path with its extension replaced by .xlsx.
                ExportPathNew = ExportPath.Replace(fileExt, ".xlsx");

                workbook.Worksheets.ActiveSheetIndex = 0;
                workbook.Worksheets[0].IsSelected = true;

                workbook.Save(ExportPathNew);
            }
            catch (Exception ex)
            {
                // Passes any failure on to the caller.
                throw ex;
            }
            return ExportPathNew;

        }

        /// <summary>
        /// Variant with no logo and no QR code. It builds the waybill list text, then writes the
        /// record's own QTY, Volume and Weight with units, plus the job number, express number and
        /// internal number.
        /// </summary>
        public static string ExportSendList_ETA(UserSession userSession, string TemplatePath, string ExportPath, List<ContainerSendWayBillModel> containerSendWayBills)
        {
            string ExportPathNew = "";
            try
            {
                Workbook workbook = new Workbook(TemplatePath);

                for (int i = 1; i < containerSendWayBills.Count; i++)
                {
                    var worksheetCopy = workbook.Worksheets.AddCopy(0);
                }

                string ImportBasePath = ConfigHelper.GetConfigValue(ConfigKey.ImportFilePath);
                string PeersPath = string.Format("{0}\\{1}", ImportBasePath, ExportFilePath.PeersPath);

                #region 循环 set 单元格
                for (int i = 0; i < containerSendWayBills.Count; i++)
                {
                    var worksheetCount = workbook.Worksheets[i];
                    worksheetCount.Name = SheetName(RemoveSpecialCharacter(containerSendWayBills[i].Marks), "(" + (i + 1) + ")");
                    // Counters are reset for each record.
                    int num = 0;
                    double Volume = 0;
                    double Weight = 0;
                    string wbList = "";
                    // The loop does not run for an record with no waybills, which is why the trim
                    // below checks the length first.
                    for (int j = 0; j < containerSendWayBills[i].WayBillCollection.Count; j++)
                    {
                        wbList += (containerSendWayBills[i].WayBillCollection[j].Number + "*" + containerSendWayBills[i].WayBillCollection[j].QTY.ToString() + ",");
                        if ((j + 1) % 4 == 0)
                        {
                            wbList += "\n";
                        }
                        num += Convert.ToInt32(containerSendWayBills[i].WayBillCollection[j].QTY);
                        Volume += Convert.ToDouble(containerSendWayBills[i].WayBillCollection[j].Volume);
                        Weight += Convert.ToDouble(containerSendWayBills[i].WayBillCollection[j].Weight);
                    }
                    // Keeps Substring from being called with length -1 when there are no waybills.
                    if (wbList.Length > 0)
                    {
                        wbList = wbList.Substring(0, wbList.Length - 1);
                    }

                    // PsRemarks appears twice: joined to the address here, and on its own at row
                    // 27.
                    worksheetCount.Cells[8, 2].PutValue(containerSendWayBills[i].ShipAddress + "," + containerSendWayBills[i].PsRemarks);
                    worksheetCount.Cells[11, 2].PutValue(containerSendWayBills[i].ShipToContact);

                    worksheetCount.Cells[7, 9].PutValue(containerSendWayBills[i].JobNo);
                    // The internal number carries the one-based sheet position, as in the default
                    // export.
                    worksheetCount.Cells[8, 9].PutValue(containerSendWayBills[i].InsideNO + "-" + (i + 1));
                    worksheetCount.Cells[14, 2].PutValue(wbList);
                    worksheetCount.Cells[12, 2].PutValue(containerSendWayBills[i].ShipToTel);

                    worksheetCount.Cells[27, 0].PutValue(containerSendWayBills[i].PsRemarks);
                    worksheetCount.Cells[9, 9].PutValue(containerSendWayBills[i].LoadingDate);
                    worksheetCount.Cells[7, 2].PutValue(containerSendWayBills[i].Marks);
                    worksheetCount.Cells[19, 2].PutValue(containerSendWayBills[i].ExpressNo);
                    // Weight, quantity and volume are taken from the record's fields and given
                    // unit suffixes, for example "12.5 KG".
                    worksheetCount.Cells[12, 9].PutValue(containerSendWayBills[i].Weight + " KG");

                    worksheetCount.Cells[10, 9].PutValue(containerSendWayBills[i].QTY + " CTN");
                    worksheetCount.Cells[11, 9].PutValue(containerSendWayBills[i].Volume + " M³");
                }
                #endregion





                string fileName = Path.GetFileName(ExportPath);
                string fileExt = Path.GetExtension(ExportPath);
                // The output path is the export path with its extension replaced by .xlsx.
                ExportPathNew = ExportPath.Replace(fileExt, ".xlsx");

                workbook.Worksheets.ActiveSheetIndex = 0;
                workbook.Worksheets[0].IsSelected = true;

                workbook.Save(ExportPathNew);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return ExportPathNew;
        }

        /// <summary>
        /// Variant driven by IsShow. The value "1" deletes the header rows and hides the template's
        /// first picture. Otherwise the company name and address are split across fixed header
        /// rows, and the template picture is either replaced by the record's logo or hidden.
        /// Delivery-order, consignee and goods fields then go to rows moved by the offset.
        /// </summary>
        public static string ExportSendList_XH(UserSession userSession, string TemplatePath, string ExportPath, List<ContainerSendWayBillModel> containerSendWayBills)
        {
            string ExportPathNew = "";
            try
            {
                Workbook workbook = new Workbook(TemplatePath);

                for (int i = 1; i < containerSendWayBills.Count; i++)
                {
                    var worksheetCopy = workbook.Worksheets.AddCopy(0);
                }

                // Only the base folder is read up front. The logo path is built only when a logo
                // name is present.
                string ImportBasePath = ConfigHelper.GetConfigValue(ConfigKey.ImportFilePath);


                #region 循环 set 单元格
                for (int i = 0; i < containerSendWayBills.Count; i++)
                {
                    var worksheetCount = workbook.Worksheets[i];
                    int height = 0;

                    // After the five header rows are deleted, template picture 0 is hidden rather
                    // than removed, so every sheet must have at least one picture.
                    if (containerSendWayBills[i].IsShow == "1")
                    {
                        worksheetCount.Cells.DeleteRows(0, 5);
                        height = -5;
                        worksheetCount.Pictures[0].IsHidden=true;
                    }
                    else
                    {
                        // Fixed left offset, in centimetres, for the added logo.
                        double LeftCM = 0.1;
                        if (!string.IsNullOrWhiteSpace(containerSendWayBills[i].CompanyName))
                        {
                            string CompanyName = containerSendWayBills[i].CompanyName;
                            // Name lines go to rows 0 and 1. A single-line name clears row 1, and
                            // a third line or more is ignored.
                            if (CompanyName.Contains("\n"))
                            {
                                worksheetCount.Cells[0, 0].PutValue(CompanyName.Split('\n')[0]);
                                worksheetCount.Cells[1, 0].PutValue(CompanyName.Split('\n')[1]);
                            }
                            else
                            {
                                worksheetCount.Cells[0, 0].PutValue(CompanyName);
                                worksheetCount.Cells[1, 0].PutValue("");
                            }
                            
                        }

                        if (!string.IsNullOrWhiteSpace(containerSendWayBills[i].CompanyAddr))
                        {
                            string CompanyAddr = containerSendWayBills[i].CompanyAddr;
                            // Address lines go to rows 2 and 3 in the same way. A blank address
                            // leaves both rows as the template has them.
                            if (CompanyAddr.Contains("\n"))
                            {
                                worksheetCount.Cells[2, 0].PutValue(CompanyAddr.Split('\n')[0]);
                                worksheetCount.Cells[3, 0].PutValue(CompanyAddr.Split('\n')[1]);
                            }
                            else
                            {
                                worksheetCount.Cells[2, 0].PutValue(CompanyAddr);
                                worksheetCount.Cells[3, 0].PutValue("");
                            }
                        }

                        if (!string.IsNullOrWhiteSpace(containerSendWayBills[i].CompanyTel))
                        {
                            worksheetCount.Cells[4, 0].PutValue(containerSendWayBills[i].CompanyTel);
                        }
                        // With a logo, the template picture is hidden and the logo is added at the
                        // top-left. With only a name, the template picture is hidden too. With
                        // neither, it stays visible.
                        if (!string.IsNullOrWhiteSpace(containerSendWayBills[i].CompanyLogo))
                        {                            
                            string PeersPath = string.Format("{0}\\{1}", ImportBasePath, ExportFilePath.PeersPath);
                            string PeersFile = string.Format("{0}\\{1}", PeersPath, containerSendWayBills[i].CompanyLogo);

                            worksheetCount.Pictures[0].IsHidden = true;

                            int num1 = worksheetCount.Pictures.Add(0, 0, PeersFile);//logo在第？行第一列
                            Picture picture = worksheetCount.Pictures[num1];
                            picture.Placement = PlacementType.MoveAndSize;//和单元格一起动  
                            picture.BorderLineColor = Color.White;
                            picture.BorderWeight = 5;
                            picture.LeftCM = LeftCM;
                            picture.Height = 107;
                            picture.Width = 110;
                        }
                        else if (!string.IsNullOrWhiteSpace(containerSendWayBills[i].CompanyName))
                        {
                            worksheetCount.Pictures[0].IsHidden = true;
                        }



                    }



                    // Unlike the other variants, this suffix is zero-based, so the first sheet's
                    // name ends in "(0)".
                    worksheetCount.Name = SheetName(RemoveSpecialCharacter(containerSendWayBills[i].Marks), "(" + i + ")");
                    // The heading combines the internal number and the marks. For example,
                    // InsideNO "N1" and marks "M1" give "Delivery order：N1(M1)".
                    worksheetCount.Cells[6 + height, 0].PutValue("Delivery order：" + containerSendWayBills[i].InsideNO + "(" + containerSendWayBills[i].Marks + ")");
                    worksheetCount.Cells[12 + height, 1].PutValue(containerSendWayBills[i].ShipAddress);
                    worksheetCount.Cells[15 + height, 1].PutValue(containerSendWayBills[i].ShipToTel);
                    worksheetCount.Cells[10 + height, 2].PutValue(containerSendWayBills[i].ShipToContact);

                    // Marks, goods name, quantity and remarks fill columns 0, 2, 5 and 6 of row
                    // 20, or row 15 when the header was removed.
                    worksheetCount.Cells[20 + height, 0].PutValue(containerSendWayBills[i].Marks);
                    worksheetCount.Cells[20 + height, 2].PutValue(containerSendWayBills[i].GoodsName);
                    worksheetCount.Cells[20 + height, 5].PutValue(containerSendWayBills[i].QTY);
                    worksheetCount.Cells[20 + height, 6].PutValue(containerSendWayBills[i].PsRemarks);
                }
                #endregion





                string fileName = Path.GetFileName(ExportPath);
                string fileExt = Path.GetExtension(ExportPath);
                // The output path is the export path with its extension replaced by .xlsx.
                ExportPathNew = ExportPath.Replace(fileExt, ".xlsx");

                workbook.Worksheets.ActiveSheetIndex = 0;
                // Makes the saved file open on the first record's sheet.
                workbook.Worksheets[0].IsSelected = true;

                workbook.Save(ExportPathNew);
            }
            catch (Exception ex)
            {
                // Passes any failure on to the caller.
                throw ex;
            }
            return ExportPathNew;

        }


        #endregion
    }
}
