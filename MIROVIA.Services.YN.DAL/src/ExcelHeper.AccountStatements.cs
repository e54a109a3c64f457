/*
 * Fills Aspose Excel and Word templates with waybill data and saves the result beside the
 * requested export path. Each method loads its template fresh from TemplatePath and writes values
 * into fixed cell positions or named bookmarks. It then saves under ExportPath with the extension
 * swapped for .xlsx or .doc. The methods share no state, so each call stands alone. Statement rows
 * and their grand total come from a list of waybills, detail sheets from one waybill, and the
 * delivery-note document repeats its template once per container entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MIROVIA.Services.YN.Model;
using Aspose.Cells;
using System.Data;
using System.IO;

namespace MIROVIA.Services.YN.DAL
{
    /// <summary>
    /// Excel导出
    /// </summary>
    public partial class ExcelHeper
    {
        #region 对账单导出
        /// <summary>
        /// 导出对账单
        /// 模板导出   分站（客户端）使用
        /// </summary>
        /// <param name="userSession">用户Session</param>
        /// <param name="ExportPath">导出路径</param>
        public static void ExportAccountStatement_XC(UserSession userSession, string TemplatePath, string ExportPath, AccountStatementModel accountStatementModel)
        {
            try
            {
                // Only the first worksheet of the template is written. Template content outside
                // the cells written below is kept as is.
                Workbook workbook = new Workbook(TemplatePath);
                Worksheet sheet = workbook.Worksheets[0];

                //如果未结算单位却空  则以第一票 CustomerName 为主
                if (string.IsNullOrWhiteSpace(accountStatementModel.CompanyName))
                {
                    // With a blank CompanyName this reads the first waybill, so v_WayBillModels
                    // needs at least one entry here.
                    accountStatementModel.CompanyName = accountStatementModel.v_WayBillModels[0].CustomerName;
                }
                //不结算公司信息
                if (userSession.LoginCompany == "gallaro")
                {
                    // For the login company "gallaro" the first waybill's customer name replaces
                    // CompanyName even when one was supplied.
                    accountStatementModel.CompanyName = accountStatementModel.v_WayBillModels[0].CustomerName;
                }
                // Aspose cell indexes are zero-based, so [4, 1] is Excel cell B5 and [4, 13] is
                // N5.
                sheet.Cells[4, 1].PutValue(accountStatementModel.CompanyName);

                //日期
                sheet.Cells[4, 13].PutValue(accountStatementModel.BegEndDate);
                //导出行数据
                DataTable dt = new DataTable();
                // Column order here fixes the sheet layout. ImportDataTable writes these 14
                // columns left to right from A, so LoadingDate lands in A, TotalAmount in M and
                // Remarks in N.
                dt.Columns.Add("LoadingDate", typeof(string));
                dt.Columns.Add("InsideNO", typeof(string));

                dt.Columns.Add("Marks", typeof(string));
                dt.Columns.Add("PortName", typeof(string));

                dt.Columns.Add("Weight", typeof(string));  //件数
                dt.Columns.Add("Volume", typeof(string));  //体积

                dt.Columns.Add("CurrencyName", typeof(string));
                dt.Columns.Add("UnitPrice", typeof(string));
                dt.Columns.Add("Freight", typeof(string));
                dt.Columns.Add("Tax", typeof(string));
                dt.Columns.Add("PayCharge", typeof(string));
                dt.Columns.Add("OtherTotalCost", typeof(string));
                dt.Columns.Add("TotalAmount", typeof(string));

                dt.Columns.Add("Remarks", typeof(string));
                // Running sum of each waybill's TotalAmount, written below the data rows once the
                // loop ends.
                decimal allTotalAmount = 0;
                if (accountStatementModel.v_WayBillModels.Count > 0)
                {
                    for (int i = 0; i < accountStatementModel.v_WayBillModels.Count; i++)
                    {
                        DataRow row = dt.NewRow();
                        // Other charges are extras + delivery + packing + special operation fee
                        // minus the preferential amount. For example, 10 + 20 + 5 + 0 − 3 gives
                        // 32. Convert.ToDecimal turns a null into 0.
                        decimal decTotalPackingCharge = Convert.ToDecimal(accountStatementModel.v_WayBillModels[i].ExtrasAmount) +
                            Convert.ToDecimal(accountStatementModel.v_WayBillModels[i].DeliveryCharge) +
                            Convert.ToDecimal(accountStatementModel.v_WayBillModels[i].PackingCharge) +
                            Convert.ToDecimal(accountStatementModel.v_WayBillModels[i].SpecialOperationFee) - Convert.ToDecimal(accountStatementModel.v_WayBillModels[i].PreferentialAmount);

                        // Keeps only the text before the first space, dropping a time part.
                        // LoadingDate is used first, then DeliveryDate, then an empty string.
                        row["LoadingDate"] = accountStatementModel.v_WayBillModels[i].LoadingDate != null ? accountStatementModel.v_WayBillModels[i].LoadingDate.Split(' ')[0] : accountStatementModel.v_WayBillModels[i].DeliveryDate != null ? accountStatementModel.v_WayBillModels[i].DeliveryDate.Split(' ')[0] : "";
                        // Joins the inside number and the waybill number with a slash, e.g. "A1"
                        // and "3" give "A1/3".
                        row["InsideNO"] = accountStatementModel.v_WayBillModels[i].InsideNO + "/" + accountStatementModel.v_WayBillModels[i].Number;
                        row["Marks"] = accountStatementModel.v_WayBillModels[i].Marks;

                        row["PortName"] = accountStatementModel.v_WayBillModels[i].PortName;
                        row["Weight"] = accountStatementModel.v_WayBillModels[i].Weight;
                        // The Volume column takes ChargeVolume, the chargeable volume, rather than
                        // Volume.
                        row["Volume"] = accountStatementModel.v_WayBillModels[i].ChargeVolume;
                        row["CurrencyName"] = accountStatementModel.v_WayBillModels[i].CurrencyName;
                        row["UnitPrice"] = accountStatementModel.v_WayBillModels[i].UnitPrice;
                        row["Freight"] = accountStatementModel.v_WayBillModels[i].Freight;
                        row["Tax"] = accountStatementModel.v_WayBillModels[i].Tax;
                        row["PayCharge"] = accountStatementModel.v_WayBillModels[i].PayCharge;
                        // The decimal is stored into a string column, so the sheet receives its
                        // text form.
                        row["OtherTotalCost"] = decTotalPackingCharge;
                        row["TotalAmount"] = accountStatementModel.v_WayBillModels[i].TotalAmount;
                        row["Remarks"] = accountStatementModel.v_WayBillModels[i].Remarks;
                        allTotalAmount += Convert.ToDecimal(accountStatementModel.v_WayBillModels[i].TotalAmount);
                        dt.Rows.Add(row);
                    }
                }

                // The false argument skips writing column names, so the first waybill fills row 7
                // (index 6) directly.
                sheet.Cells.ImportDataTable(dt, false, "A7");//第7行开始填充数据

                // The first data row is index 6, so 7 + count is one row below the last data row,
                // in column M beside the TotalAmount values. With 3 waybills, data fills Excel
                // rows 7–9 and the total goes to row 11.
                sheet.Cells[7 + accountStatementModel.v_WayBillModels.Count, 12].PutValue(allTotalAmount);

                string exportFileName = Path.GetFileName(ExportPath);
                string exportFileNameExtension = Path.GetExtension(ExportPath);
                // ExportPath needs an extension, because Path.GetExtension returns an empty string
                // otherwise and string.Replace rejects an empty search value. Replace swaps every
                // occurrence of that text in the path, e.g. "out.xls" becomes "out.xlsx".
                string exportFile = ExportPath.Replace(exportFileNameExtension, ".xlsx");
                workbook.Save(exportFile);

            }
            catch (Exception ex)
            {

                // Any failure while loading, filling or saving reaches the caller.
                throw ex;
            }
        }


        /// <summary>
        /// 导出对账单详情
        /// 模板导出 分站（客户端）使用
        /// </summary>
        /// <param name="userSession">用户Session</param>
        /// <param name="ExportPath">导出路径</param>
        public static bool ExportAccountStatementDetails_XC(UserSession userSession, string TemplatePath, string ExportPath, V_WayBillModel v_WayBillModel)
        {
            // The catch rethrows, so the method either returns true after a successful save or
            // throws.
            bool flag = false;
            try
            {
                Workbook workbook = new Workbook(TemplatePath);
                Worksheet sheet = workbook.Worksheets[0];
                string number = v_WayBillModel.Number != null ? v_WayBillModel.Number.ToString() : "";
                // Fixed cell map. Customer details go in column B, rows 8–11. Shipment fields go
                // in column F, rows 8–14. Price, quantity, chargeable volume and freight go on row
                // 17, columns C–F. The remaining charges and the total go in column F, rows 18–23.
                sheet.Cells[7, 1].PutValue(v_WayBillModel.CustomerName);
                sheet.Cells[8, 1].PutValue(v_WayBillModel.Contacts);
                sheet.Cells[9, 1].PutValue(v_WayBillModel.Tel);
                sheet.Cells[10, 1].PutValue(v_WayBillModel.Address);
                sheet.Cells[7, 5].PutValue(v_WayBillModel.InsideNO);
                sheet.Cells[8, 5].PutValue(v_WayBillModel.EstimatedArrivalDate);
                sheet.Cells[9, 5].PutValue(v_WayBillModel.Marks);
                sheet.Cells[10, 5].PutValue(v_WayBillModel.Weight);
                sheet.Cells[11, 5].PutValue(v_WayBillModel.Volume);
                sheet.Cells[12, 5].PutValue(v_WayBillModel.LoadingDate);
                sheet.Cells[13, 5].PutValue(v_WayBillModel.PortName);
                sheet.Cells[16, 2].PutValue(v_WayBillModel.UnitPrice);
                sheet.Cells[16, 3].PutValue(v_WayBillModel.QTY);
                sheet.Cells[16, 4].PutValue(v_WayBillModel.ChargeVolume);
                sheet.Cells[16, 5].PutValue(v_WayBillModel.Freight);
                sheet.Cells[17, 5].PutValue(v_WayBillModel.Tax);
                sheet.Cells[18, 5].PutValue(v_WayBillModel.PayCharge);
                sheet.Cells[19, 5].PutValue(v_WayBillModel.OtherTotalCost);
                sheet.Cells[22, 5].PutValue(v_WayBillModel.TotalAmount);
                string exportFileName = Path.GetFileName(ExportPath);
                string exportFileNameExtension = Path.GetExtension(ExportPath);
                string exportFile = ExportPath.Replace(exportFileNameExtension, ".xlsx");
                // Saved as .xlsx next to ExportPath, using the same extension swap as the
                // statement export.
                workbook.Save(exportFile);

                flag = true;
            }
            catch (Exception ex)
            {

                throw ex;
            }
            return flag;
        }
        #endregion

        #region 对账单导出（含合计）

        #endregion

        #region 对账单导出（含币种）

        #endregion

        #region 客户货量统计

        #endregion

        #region 送货单打印
        /// <summary>
        /// 导出送货单
        /// 模板导出   分站（客户端）使用
        /// </summary>
        /// <param name="userSession">用户Session</param>
        /// <param name="ExportPath">导出路径</param>
        public static string ExportSendListDoc(UserSession userSession, string TemplatePath, string ExportPath, List<ContainerSendWayBillModel> containerSendWayBills)
        {
            // The flag is set after saving, but the caller receives the saved path instead.
            bool flag = false;
            string exportFile = "";
            try
            {
                #region doc导出方式
                // A new document starts with a default section. Removing it leaves the output
                // holding only the appended template copies.
                Aspose.Words.Document doc = new Aspose.Words.Document();

                doc.RemoveAllChildren();
                #region 多票数添加
                // Each container entry produces its own filled copy of the template, so N entries
                // give N appended copies in one file.
                for (int i = 0; i < containerSendWayBills.Count; i++)
                {
                    ContainerSendWayBillModel containerSendWayBillModel = containerSendWayBills[i];

                    //1、准备接收的模板
                    Aspose.Words.Document docTemplate = new Aspose.Words.Document(TemplatePath);


                    //2、创建DocumentBuilder类对象
                    Aspose.Words.DocumentBuilder builder = new Aspose.Words.DocumentBuilder(docTemplate);
                    //3、书签对应的属性设定
                    int QTY = 0;
                    // Totals restart at zero for every container entry.
                    double Volume = 0;
                    double Weight = 0;
                    string ReeNo = "";
                    if (containerSendWayBills[i].WayBillCollection.Count > 0)
                    {
                        for (int j = 0; j < containerSendWayBills[i].WayBillCollection.Count; j++)
                        {
                            // Builds "Number*QTY," pairs, e.g. number R1 with 5 pieces gives
                            // "R1*5,".
                            ReeNo += containerSendWayBills[i].WayBillCollection[j].Number + "*" + containerSendWayBills[i].WayBillCollection[j].QTY.ToString() + ",";
                            // Breaks the line after every fourth pair, so five waybills give
                            // "a*1,b*2,c*3,d*4,\ne*5,".
                            if ((j + 1) % 4 == 0)
                            {
                                ReeNo += "\n";
                            }
                            // Convert.ToInt32 turns a null quantity into 0.
                            QTY += Convert.ToInt32(containerSendWayBills[i].WayBillCollection[j].QTY);
                            Volume += Convert.ToDouble(containerSendWayBills[i].WayBillCollection[j].Volume);
                            Weight += Convert.ToDouble(containerSendWayBills[i].WayBillCollection[j].Weight);
                        }
                        // Drops the final character. For one to three waybills that is the
                        // trailing comma, so "a*1,b*2," becomes "a*1,b*2".
                        ReeNo = ReeNo.Substring(0, ReeNo.Length - 1);

                    }
                    // Keys must match the bookmark names in the template, because each key is used
                    // to locate its bookmark.
                    Dictionary<string, string> dicts = new Dictionary<string, string>();
                    dicts.Add("CustomerName", containerSendWayBillModel.ShipToContact != null ? containerSendWayBillModel.ShipToContact : "");
                    dicts.Add("Address", containerSendWayBillModel.ShipAddress != null ? containerSendWayBillModel.ShipAddress : "");
                    dicts.Add("CustomerRemarks", containerSendWayBillModel.PsRemarks != null ? containerSendWayBillModel.PsRemarks : "");
                    dicts.Add("Tel", containerSendWayBillModel.ShipToTel != null ? containerSendWayBillModel.ShipToTel : "");
                    // ReeNo starts as an empty string, so the "REE NO" label is written even when
                    // the collection is empty.
                    dicts.Add("ReeNo", ReeNo != null ? "REE NO    : " + ReeNo : "REE NO    : ");

                    dicts.Add("COMMODITY", !string.IsNullOrWhiteSpace(containerSendWayBillModel.GoodsName) ? "COMMODITY : " + containerSendWayBillModel.GoodsName : "COMMODITY : ");

                    dicts.Add("Marks", containerSendWayBillModel.Marks != null ? containerSendWayBillModel.Marks : "");
                    // Keeps only the date part before the first space.
                    dicts.Add("Date", containerSendWayBillModel.LoadingDate != null ? containerSendWayBillModel.LoadingDate.Split(' ')[0] : "");
                    // Delivery number is the inside number plus the entry's 1-based position, e.g.
                    // the third entry of job 500 gives "500-3".
                    dicts.Add("DONO", containerSendWayBillModel.InsideNO.ToString() != null ? containerSendWayBillModel.InsideNO + "-" + (i + 1).ToString() : "");

                    dicts.Add("JobNo", containerSendWayBillModel.InsideNO.ToString() != null ? containerSendWayBillModel.InsideNO.ToString() : "");
                    // A total of zero, from an empty collection or zero quantities, prints "1CTN".
                    dicts.Add("QTY", QTY > 0 ? QTY.ToString() + "CTN" : "1CTN");

                    //4、数据填充并移动指针
                    foreach (string key in dicts.Keys)
                    {
                        //每填充一个书签进行一次查找移动操作
                        builder.MoveToBookmark(key);
                        // Writes at the bookmark's position in this entry's template copy only,
                        // leaving the other copies untouched.
                        builder.Write(dicts[key]);
                    }
                    //添加模板(一页)
                    doc.AppendDocument(docTemplate, Aspose.Words.ImportFormatMode.UseDestinationStyles);
                }

                #endregion

                string exportFileName = Path.GetFileName(ExportPath);
                string exportFileNameExtension = Path.GetExtension(ExportPath);
                // The output is saved in Word .doc format, whatever extension ExportPath had.
                exportFile = ExportPath.Replace(exportFileNameExtension, ".doc");
                doc.Save(exportFile);
                flag = true;

                #endregion
            }
            catch (Exception ex)
            {
                throw ex;
            }
            // Returns the path actually saved, which differs from ExportPath whenever its
            // extension was not .doc.
            return exportFile;
        }
        #endregion
    }
}
