/*
 * Builds Excel workbooks from container and waybill data with Aspose.Cells, and reads a container
 * header and its waybill rows back from a workbook. Each export opens a template workbook and
 * writes fixed cells on its first sheet. It then fills a DataTable whose column order must match
 * the template's columns, and imports that table without a header row at a fixed anchor cell.
 * Totals are summed in the same loop that builds the rows and are written below the imported
 * block. The workbook is saved under the export path with its extension changed to ".xlsx".
 * ReadContainerExcelFile reads the container fields from row 7, columns A to O, the same cells the
 * private ExportMasterList fills.
 */
using Aspose.Cells;
using MIROVIA.Services.YN.Model;
using MIROVIA.Services.YN.Model.Container;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace MIROVIA.Services.YN.DAL
{
    public partial class ExcelHeper
    {


        /// <summary>
        /// 导出运单出货清单
        /// </summary>
        /// <param name="TemplatePath"></param>
        /// <param name="ExportPath"></param>
        public static string ExportWaybillData(UserSession userSession, string TemplatePath, string ExportPath, List<ExportWaybillModel> exportWaybillModels, bool isIncludeExpressNo)
        {
            string otherExportPath = "";
            try
            {
                // The template supplies the styling and the header row, and only the first sheet
                // is written.
                Workbook oWorkbook = new Workbook(TemplatePath);
                // Every column is a string, and the column order is the sheet order:
                // ImportDataTable writes the first column to A, the next to B, and so on.
                DataTable table = new DataTable();
                table.Columns.Add("Marks", typeof(string));
                table.Columns.Add("TrackNo", typeof(string));
                table.Columns.Add("Number", typeof(string));
                // ExpressNos goes in fourth place only when requested. Without it every later
                // column moves one place left, so the template has to match the flag the caller
                // passes.
                if (isIncludeExpressNo)
                {
                    table.Columns.Add("ExpressNos", typeof(string));
                }
                table.Columns.Add("GoodsName", typeof(string));
                table.Columns.Add("BoxNo", typeof(string));
                table.Columns.Add("Weight", typeof(string));
                table.Columns.Add("Length", typeof(string));
                table.Columns.Add("Width", typeof(string));
                table.Columns.Add("Height", typeof(string));
                table.Columns.Add("QTY", typeof(string));
                table.Columns.Add("Volume", typeof(string));
                table.Columns.Add("TotleWeight", typeof(string));
                table.Columns.Add("LoadingDate", typeof(string));
                table.Columns.Add("PCS", typeof(string));
                table.Columns.Add("QTY_T", typeof(string));
                table.Columns.Add("Remarks", typeof(string));
                Worksheet oWorksheet = oWorkbook.Worksheets[0];
                // With an empty list the sheet keeps its template name and gets no rows, but the
                // workbook is still saved.
                if (exportWaybillModels.Count > 0)
                {
                    // The sheet name is the first model's InsideNO, passed through
                    // RemoveSpecialCharacter, with the row count appended, so 3 models give a name
                    // ending in "(3)". A null InsideNO gives "柜子" with no count.
                    oWorksheet.Name = exportWaybillModels[0].InsideNO == null ? "柜子" : RemoveSpecialCharacter(exportWaybillModels[0].InsideNO) + "(" + exportWaybillModels.Count.ToString() + ")";
                    for (int i = 0; i < exportWaybillModels.Count; i++)
                    {
                        DataRow dr = table.NewRow();
                        dr["Marks"] = exportWaybillModels[i].Marks;
                        dr["TrackNo"] = exportWaybillModels[i].TrackNo;
                        dr["Number"] = exportWaybillModels[i].Number;
                        if (isIncludeExpressNo)
                        {
                            dr["ExpressNos"] = exportWaybillModels[i].ExpressNos;
                        }
                        dr["GoodsName"] = exportWaybillModels[i].GoodsName;
                        // BoxNo is always blank and PCS is always 1. QTY_T repeats the QTY value
                        // in a second column.
                        dr["BoxNo"] = "";
                        dr["Weight"] = exportWaybillModels[i].Weight;
                        dr["Length"] = exportWaybillModels[i].Length;
                        dr["Width"] = exportWaybillModels[i].Width;
                        dr["Height"] = exportWaybillModels[i].Height;
                        dr["QTY"] = exportWaybillModels[i].QTY;
                        dr["Volume"] = exportWaybillModels[i].Volume;
                        dr["TotleWeight"] = exportWaybillModels[i].TotleWeight;
                        dr["LoadingDate"] = exportWaybillModels[i].LoadingDate;
                        dr["PCS"] = 1;
                        dr["QTY_T"] = exportWaybillModels[i].QTY;
                        dr["Remarks"] = exportWaybillModels[i].Remarks;

                        table.Rows.Add(dr);
                    }

                    // Passing false means the column names are not written, so the first model
                    // lands in row 2 under the template's own header.
                    oWorksheet.Cells.ImportDataTable(table, false, "A2");
                }

                // The saved path is ExportPath with its extension text replaced by ".xlsx", so
                // "out/list.xls" becomes "out/list.xlsx". That path is what the method returns.
                string aFileName = System.IO.Path.GetFileName(ExportPath);
                string hz = System.IO.Path.GetExtension(aFileName);
                //验证文件后缀
                otherExportPath = ExportPath.Replace(hz, ".xlsx");
                oWorkbook.Save(otherExportPath);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return otherExportPath;
        }

        /// <summary>
        /// 导出柜子货位图
        /// </summary>
        /// <param name="TemplatePath"></param>
        /// <param name="ExportPath"></param>
        public static string ExportLoadingPosition(UserSession userSession, string TemplatePath, string ExportPath, V_ContainerModel v_ContainerModel, bool isIncludeExpressNo)
        {
            string otherExportPath = "";
            try
            {
                Workbook oWorkbook = new Workbook(TemplatePath);
                Worksheet oWorksheet = oWorkbook.Worksheets[0];
                // A1 gets the title. String concatenation treats a null InsideNO as empty, which
                // leaves just "装柜位置".
                oWorksheet.Cells[0, 0].PutValue(v_ContainerModel.InsideNO + "装柜位置");
                // This name survives only when there are no waybills; otherwise the first
                // waybill's InsideNO replaces it below.
                oWorksheet.Name = v_ContainerModel.InsideNO == null ? "柜子" : RemoveSpecialCharacter(v_ContainerModel.InsideNO);
                // Running totals for the footer row, kept as long and decimal so the sums stay
                // exact.
                long qty = 0;
                decimal volumeSum = 0;
                decimal weightSum = 0;
                List<V_WayBillModel> v_WayBillModels = v_ContainerModel.WayBillCollection;
                // WayBillCollection must not be null because its Count is read. An empty list
                // leaves everything below the title as the template has it.
                if (v_WayBillModels.Count > 0)
                {
                    DataTable table = new DataTable();
                    // Columns map to A through I, so QTY, Volume and Weight land in G, H and I,
                    // the same columns the totals are written to.
                    table.Columns.Add("StorageDate", typeof(string));
                    table.Columns.Add("LoadingPosition", typeof(string));
                    table.Columns.Add("Marks", typeof(string));
                    table.Columns.Add("Number", typeof(string));
                    table.Columns.Add("BoxNo", typeof(string));
                    table.Columns.Add("GoodsName", typeof(string));
                    table.Columns.Add("QTY", typeof(string));
                    table.Columns.Add("Volume", typeof(string));
                    table.Columns.Add("Weight", typeof(string));                   
                    
                    oWorksheet.Name = v_WayBillModels[0].InsideNO == null ? "柜子" : RemoveSpecialCharacter(v_WayBillModels[0].InsideNO);
                    for (int i = 0; i < v_WayBillModels.Count; i++)
                    {
                        DataRow dr = table.NewRow();
                        dr["Marks"] = v_WayBillModels[i].Marks;
                        dr["StorageDate"] = v_WayBillModels[i].StorageDate;
                        dr["LoadingPosition"] = v_WayBillModels[i].LoadingPosition;
                        dr["Number"] = v_WayBillModels[i].Number;
                        dr["GoodsName"] = v_WayBillModels[i].GoodsName;
                        dr["BoxNo"] = "";
                        // A null Weight or Volume is shown as 0, matching the totals below.
                        // "0.###" drops trailing zeros, so 1.2004 becomes "1.2".
                        dr["Weight"] = Math.Round(v_WayBillModels[i].Weight ?? 0, 3).ToString("0.###");
                        dr["QTY"] = v_WayBillModels[i].QTY;
                        dr["Volume"] = Math.Round(v_WayBillModels[i].Volume ?? 0, 3).ToString("0.###");
                        
                        // Totals add the unrounded values, and Convert turns a null into 0. A
                        // total can therefore differ from the sum of the displayed rows: three
                        // volumes of 0.0004 each show as "0", but their total of 0.0012 is written
                        // as 0.001.
                        qty += Convert.ToInt64(v_WayBillModels[i].QTY);
                        volumeSum += Convert.ToDecimal(v_WayBillModels[i].Volume);
                        weightSum += Convert.ToDecimal(v_WayBillModels[i].Weight);

                        table.Rows.Add(dr);
                    }

                    // Rows start at A6 (row index 5), so n waybills fill row indexes 5 through n +
                    // 4.
                    oWorksheet.Cells.ImportDataTable(table, false, "A6");
                    // Totals go at row index n + 6, which leaves one blank row after the data.
                    // With 3 waybills the data fills Excel rows 6 to 8 and the totals land in row
                    // 10, in column indexes 6, 7 and 8 (G, H, I).
                    oWorksheet.Cells[v_WayBillModels.Count + 6, 6].PutValue(qty);
                    // Math.Round uses banker's rounding here, so a midpoint such as 1.2345 becomes
                    // 1.234.
                    oWorksheet.Cells[v_WayBillModels.Count + 6, 7].PutValue(Math.Round(volumeSum, 3));
                    oWorksheet.Cells[v_WayBillModels.Count + 6, 8].PutValue(Math.Round(weightSum, 3));
                }
                string aFileName = System.IO.Path.GetFileName(ExportPath);
                string hz = System.IO.Path.GetExtension(aFileName);
                //验证文件后缀
                otherExportPath = ExportPath.Replace(hz, ".xlsx");
                oWorkbook.Save(otherExportPath);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return otherExportPath;
        }

        /// <summary>
        /// 导出发运单
        /// </summary>
        /// <param name="TemplatePath"></param>
        /// <param name="ExportPath"></param>
        public static void ExportDeliveryForm(UserSession userSession, string TemplatePath, string ExportPath, V_ContainerModel containerModel)
        {
            // Unlike the other exports this returns nothing. The saved path is ExportPath with its
            // extension replaced by ".xlsx", so a caller has to derive it the same way.
            try
            {
                Workbook oWorkbook = new Workbook(TemplatePath);
                Worksheet oWorksheet = oWorkbook.Worksheets[0];
                string insideNo = containerModel.InsideNO == null ? "柜子" : RemoveSpecialCharacter(containerModel.InsideNO);
                oWorksheet.Name = insideNo;
                // Header cells are F1 for the loading date, L1 for ETA, E2 for ETD, L2 for the
                // container number and M2 for the seal number. Every cell except F1 joins a label
                // to its value, so a null value leaves just the label.
                oWorksheet.Cells[0, 5].PutValue(containerModel.LoadingDate);
                oWorksheet.Cells[0, 11].PutValue("ETA :" + containerModel.EstimatedArrivalDate);

                oWorksheet.Cells[1, 4].PutValue("ETD :" + containerModel.ETDDate);
                oWorksheet.Cells[1, 11].PutValue("柜号 :" + containerModel.ExternalNO);
                oWorksheet.Cells[1, 12].PutValue("封号 :" + containerModel.TitleNO);

                DataTable table = new DataTable();
                // Columns map to A through J, so QTY, Volume and Weight sit in E, F and G, where
                // the totals are written.
                table.Columns.Add("No", typeof(string));
                table.Columns.Add("Number", typeof(string));
                table.Columns.Add("CustomerNumber", typeof(string));
                table.Columns.Add("GoodsName", typeof(string));
                table.Columns.Add("QTY", typeof(string));
                table.Columns.Add("Volume", typeof(string));
                table.Columns.Add("Weight", typeof(string));
                table.Columns.Add("Address", typeof(string));
                table.Columns.Add("Tel", typeof(string));
                table.Columns.Add("Remarks", typeof(string));

                long sumQty = 0;
                decimal sumVolume = 0;
                decimal sumWeight = 0;
                // When there are no waybills the empty table is still imported, and zero totals
                // are written at row index 4.
                if (containerModel.WayBillCollection.Count > 0)
                {
                    List<V_WayBillModel> wayBillList = containerModel.WayBillCollection;
                    for (int i = 0; i < wayBillList.Count; i++)
                    {
                        DataRow dataRow = table.NewRow();
                        // No is a 1-based running number, stored as text because the column is a
                        // string column.
                        dataRow["No"] = i + 1;
                        // A null Number or CustomerNumber is written as an empty string.
                        dataRow["Number"] = wayBillList[i].Number != null ? wayBillList[i].Number : "";
                        dataRow["CustomerNumber"] = wayBillList[i].CustomerNumber != null ? wayBillList[i].CustomerNumber : "";
                        dataRow["GoodsName"] = wayBillList[i].GoodsName;
                        // A null quantity, volume or weight counts as 0, both in its row and in
                        // the totals.
                        long qty = wayBillList[i].QTY == null ? 0 : Convert.ToInt32(wayBillList[i].QTY);
                        decimal volume = wayBillList[i].Volume == null ? 0 : (decimal)wayBillList[i].Volume;
                        decimal weight = wayBillList[i].Weight == null ? 0 : (decimal)wayBillList[i].Weight;
                        sumQty += qty;
                        sumVolume += volume;
                        sumWeight += weight;
                        dataRow["QTY"] = qty;
                        // Rows show values rounded to 3 decimals, while the sums keep full
                        // precision and are written unrounded.
                        dataRow["Volume"] = Math.Round(volume, 3);
                        dataRow["Weight"] = Math.Round(weight, 3);

                        dataRow["Address"] = wayBillList[i].Address;
                        dataRow["Tel"] = wayBillList[i].Tel;
                        dataRow["Remarks"] = wayBillList[i].Remarks;
                        table.Rows.Add(dataRow);
                    }
                }

                // Data starts at A4 (row index 3). With n rows the last one sits at index n + 2
                // and the totals go to index n + 4. For example, 2 waybills fill Excel rows 4 and
                // 5, and their totals land in row 7, columns E to G.
                oWorksheet.Cells.ImportDataTable(table, false, "A4");
                oWorksheet.Cells[4 + containerModel.WayBillCollection.Count, 4].PutValue(sumQty);
                oWorksheet.Cells[4 + containerModel.WayBillCollection.Count, 5].PutValue(sumVolume);
                oWorksheet.Cells[4 + containerModel.WayBillCollection.Count, 6].PutValue(sumWeight);
                string aFileName = System.IO.Path.GetFileName(ExportPath);
                string hz = System.IO.Path.GetExtension(aFileName);
                //验证文件后缀
                string otherExportPath = ExportPath.Replace(hz, ".xlsx");
                oWorkbook.Save(otherExportPath);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }


        /// <summary>
        /// Fills containerModel in place from fixed cells of the first sheet and replaces Table
        /// with the sheet's data rows. RowInex is the row where the table export starts, and the
        /// cells in that row become the column names.
        /// </summary>
        public static void ReadContainerExcelFile(string FilePath, ref ContainerModel containerModel, ref DataTable Table, int RowInex = 0)
        {
            try
            {
                // The table export always starts at column A.
                int Collndex = 0;
                Workbook oWorkbook = new Workbook(FilePath);
                Worksheet oWorksheet = oWorkbook.Worksheets[0];
                //1柜批号	2装柜时间	3承运方式	4柜型	5外部柜号	6封条号	7起运港	目的港	船公司	8ETD	9ETA	10装柜方式	11报关行	12提单号
                containerModel.InsideNO = oWorksheet.Cells[6, 0].Value == null ? null : oWorksheet.Cells[6, 0].Value.ToString();
                // InsideNO is the only required field. A blank value stops the import with a
                // message before anything else is read.
                if (string.IsNullOrWhiteSpace(containerModel.InsideNO)) {
                    throw new Exception("请在导入的数据输入要导入批次的自编名称");
                }
                containerModel.LoadingDate = oWorksheet.Cells[6, 1].Value == null ? null : oWorksheet.Cells[6, 1].Value.ToString();

                //承运方式
                string cargoMode = oWorksheet.Cells[6, 3].Value == null ? null : oWorksheet.Cells[6, 3].Value.ToString();
                // Lookup fields are turned into ids by CommonDALHelper.GetSupporInfoId, given a
                // category code and a label. A blank cell leaves the model's existing id
                // unchanged.
                if (!string.IsNullOrWhiteSpace(cargoMode))
                    containerModel.CargoModeId = CommonDALHelper.GetSupporInfoId("CYFS", cargoMode, "承运方式");

                //柜型
                string cabinetType = oWorksheet.Cells[6, 4].Value == null ? null : oWorksheet.Cells[6, 4].Value.ToString();
                if (!string.IsNullOrWhiteSpace(cabinetType))
                    containerModel.CabinetTypeId = CommonDALHelper.GetSupporInfoId("GX", cabinetType, "柜型");

                // Plain text fields are always overwritten, and become null when the cell is
                // empty.
                containerModel.ExternalNO = oWorksheet.Cells[6, 5].Value == null ? null : oWorksheet.Cells[6, 5].Value.ToString();
                containerModel.TitleNO = oWorksheet.Cells[6, 6].Value == null ? null : oWorksheet.Cells[6, 6].Value.ToString();

                //起运港
                string fromPort = oWorksheet.Cells[6, 7].Value == null ? null : oWorksheet.Cells[6, 7].Value.ToString();
                if (!string.IsNullOrWhiteSpace(fromPort))
                    containerModel.FromPortId = CommonDALHelper.GetSupporInfoId("QYG", fromPort, "起运港");

                //目的港
                string endPort = oWorksheet.Cells[6, 8].Value == null ? null : oWorksheet.Cells[6, 8].Value.ToString();
                if (!string.IsNullOrWhiteSpace(endPort))
                    containerModel.EndPortId = CommonDALHelper.GetSupporInfoId("MDG", endPort, "目的港");

                //船公司
                string shippingCompany = oWorksheet.Cells[6, 9].Value == null ? null : oWorksheet.Cells[6, 9].Value.ToString();
                if (!string.IsNullOrWhiteSpace(shippingCompany))
                    containerModel.ShippingCompanyId = CommonDALHelper.GetSupporInfoId("CGS", shippingCompany, "船公司");

                containerModel.ETDDate = oWorksheet.Cells[6, 10].Value == null ? null : oWorksheet.Cells[6, 10].Value.ToString();
                containerModel.EstimatedArrivalDate = oWorksheet.Cells[6, 11].Value == null ? null : oWorksheet.Cells[6, 11].Value.ToString();
                string LoadingMethod = oWorksheet.Cells[6, 12].Value == null ? null : oWorksheet.Cells[6, 12].Value.ToString();
                // LoadingMethod is set only when the cell is not blank, the same as the lookup
                // fields.
                if (!string.IsNullOrWhiteSpace(LoadingMethod))
                    containerModel.CorgoLoadingMethod = LoadingMethod;

                //清关公司
                string handleCompany = oWorksheet.Cells[6, 13].Value == null ? null : oWorksheet.Cells[6, 13].Value.ToString();
                if (!string.IsNullOrWhiteSpace(handleCompany))
                    containerModel.HandleCompanyId = CommonDALHelper.GetSupporInfoId("QGGS", handleCompany, "清关公司代码");

                containerModel.BLNO = oWorksheet.Cells[6, 14].Value == null ? null : oWorksheet.Cells[6, 14].Value.ToString();

                Cells oCell = oWorksheet.Cells;
                ExportTableOptions exportTableOptions = new ExportTableOptions();
                exportTableOptions.ExportColumnName = true;
                exportTableOptions.ExportAsString = true;
                // Exports MaxDataRow + 1 rows and 30 columns (A to AD) starting at RowInex.
                // ExportColumnName turns the first of those rows into column names, and
                // ExportAsString returns every value as text.
                Table = oCell.ExportDataTable(RowInex, Collndex, oCell.MaxDataRow + 1, 30, exportTableOptions);
                //移除空行
                List<DataRow> noDataList = new List<DataRow>();
                // Rows with a blank "收货单号" are dropped. The header row must contain a column with
                // that name, or the lookup by name throws.
                for (int j = 0; j < Table.Rows.Count; j++)
                {
                    if (string.IsNullOrWhiteSpace(Table.Rows[j]["收货单号"].ToString()))
                    {
                        noDataList.Add(Table.Rows[j]);
                    }
                }
                // Removal happens in a second pass, because removing rows inside the indexed loop
                // would shift the following rows and skip one after each removal.
                for (int k = 0; k < noDataList.Count; k++)
                {
                    Table.Rows.Remove(noDataList[k]);
                }
            }
            catch (Exception e)
            {
                throw e;
            }

        }



        /// <summary>
        /// 导出总清单(单一柜子,可多个运单)17
        /// </summary>
        /// <param name="TemplatePath"></param>
        /// <param name="ExportPath"></param>
        public static string ExportMasterList(UserSession userSession, string TemplatePath, string ExportPath, List<V_WayBillModel> v_WayBillModels, V_ContainerModel v_Container)
        {
            string otherExportPath = "";
            try
            {
                Workbook oWorkbook = new Workbook(TemplatePath);                
                Worksheet oWorksheet = oWorkbook.Worksheets[0];
                string cName = System.IO.Path.GetFileName(ExportPath);
                // Excel limits sheet names to 31 characters, so the file name, extension included,
                // is cut to its first 31. The overload below may rename the sheet again when no
                // container is given.
                oWorksheet.Name = cName.Length >= 31 ? cName.Substring(0, 31) : cName;
                ExportMasterList(userSession, v_WayBillModels, v_Container, oWorksheet);

                string aFileName = System.IO.Path.GetFileName(ExportPath);
                string hz = System.IO.Path.GetExtension(aFileName);
                //验证文件后缀
                otherExportPath = ExportPath.Replace(hz, ".xlsx");
                oWorkbook.Save(otherExportPath);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return otherExportPath;
        }
       

        /// <summary>
        /// Writes the container header, the waybill rows and a totals row into oWorksheet, then
        /// merges the Number and Marks cells of consecutive rows that share a Number. Nothing at
        /// all is written when v_WayBillModels is empty.
        /// </summary>
        private static void ExportMasterList(UserSession userSession, List<V_WayBillModel> v_WayBillModels, V_ContainerModel v_Container, Worksheet oWorksheet)
        {
            DataTable table = new DataTable();
            table.Columns.Add("Number", typeof(string));
            table.Columns.Add("Marks", typeof(string));
            // The column set varies: InsideNO is added when there is no container, and InvoiceNo
            // when LoginType is "JYPC". Each added column shifts the later ones one place right,
            // so the template has to match.
            if (v_Container == null)
            {
                table.Columns.Add("InsideNO", typeof(string));
            }
            if (userSession.LoginType == "JYPC")
            {
                table.Columns.Add("InvoiceNo", typeof(string));
            }
            table.Columns.Add("GoodsName", typeof(string));
            table.Columns.Add("GoodsEnName", typeof(string));
            // The numeric columns are typed as long and decimal so the sheet receives numbers
            // rather than text.
            table.Columns.Add("QTY", typeof(long));
            table.Columns.Add("Amount", typeof(decimal));            
            table.Columns.Add("Volume", typeof(decimal));
            table.Columns.Add("Weight", typeof(decimal));
            table.Columns.Add("StorageDate", typeof(string));
            table.Columns.Add("Supplier", typeof(string));
            table.Columns.Add("ExpressNO", typeof(string));
            table.Columns.Add("PackagingType", typeof(string));
            table.Columns.Add("CNGoodsNatureNumber", typeof(string));
            table.Columns.Add("IDNGoodsNatureNumber", typeof(string));
            table.Columns.Add("Brands", typeof(string));
            table.Columns.Add("LoadingPosition", typeof(string));

            if (v_WayBillModels.Count > 0)
            {
                // For a named container, its name goes to K3 and its fields to row 7, columns A to
                // O, the cells ReadContainerExcelFile reads back. Without one the sheet is renamed
                // with a 14-digit timestamp.
                if (v_Container != null && !string.IsNullOrWhiteSpace(v_Container.InsideNO))
                {
                    oWorksheet.Cells[2, 10].PutValue("项目名称：" + v_Container.InsideNO);
                    #region 导出柜子信息
                    oWorksheet.Cells[6, 0].PutValue(v_Container.InsideNO);
                    oWorksheet.Cells[6, 1].PutValue(v_Container.LoadingDate);
                    oWorksheet.Cells[6, 2].PutValue(v_Container.QTY);
                    oWorksheet.Cells[6, 3].PutValue(v_Container.CargoModeNumber);
                    oWorksheet.Cells[6, 4].PutValue(v_Container.CabinetTypeName);
                    oWorksheet.Cells[6, 5].PutValue(v_Container.ExternalNO);
                    oWorksheet.Cells[6, 6].PutValue(v_Container.TitleNO);
                    oWorksheet.Cells[6, 7].PutValue(v_Container.FromPortName);
                    oWorksheet.Cells[6, 8].PutValue(v_Container.EndPortName);
                    oWorksheet.Cells[6, 9].PutValue(v_Container.ShippingCompanyName);
                    oWorksheet.Cells[6, 10].PutValue(v_Container.ETDDate);
                    oWorksheet.Cells[6, 11].PutValue(v_Container.EstimatedArrivalDate);
                    oWorksheet.Cells[6, 12].PutValue(v_Container.CorgoLoadingMethod);
                    oWorksheet.Cells[6, 13].PutValue(v_Container.HandleCompanyName);
                    oWorksheet.Cells[6, 14].PutValue(v_Container.BLNO);
                    #endregion
                }
                else
                {
                    oWorksheet.Name = "收货单总清单_" + DateTime.Now.ToString("yyyyMMddHHmmss");
                }
                //合并规则
                string Number = v_WayBillModels[0].Number;
                int index1 = 9;
                List<int> mergeList = new List<int>();
                mergeList.Add(index1);

                #region 总计
                decimal sumqty = 0;
                decimal sumamount = 0;
                decimal sumvolume = 0;
                decimal sumweight = 0;
                decimal sumCNGoodsNatureNumber = 0;
                #endregion

                #region 导出运单数据

                for (int i = 0; i < v_WayBillModels.Count; i++)
                {
                    // Only adjacent rows with the same Number share a block. The input has to be
                    // grouped by Number to get one block per waybill.
                    if (v_WayBillModels[i].Number != Number)
                    {
                        mergeList.Add(i + index1);
                    }
                    Number = v_WayBillModels[i].Number;            
                    DataRow dr = table.NewRow();
                    dr["Marks"] = v_WayBillModels[i].Marks;
                    dr["GoodsEnName"] = v_WayBillModels[i].GoodsEnName;
                    //合并运单(显示)
                    dr["Number"] = v_WayBillModels[i].Number;

                    if (v_Container == null)
                    {
                        dr["InsideNO"] = v_WayBillModels[i].InsideNO;
                    }
                    if (userSession.LoginType == "JYPC")
                    {
                        dr["InvoiceNo"] = v_WayBillModels[i].InvoiceNo;
                    }
                    dr["GoodsName"] = v_WayBillModels[i].GoodsName;
                    dr["Amount"] = v_WayBillModels[i].Amount;
                    dr["Weight"] = v_WayBillModels[i].Weight;
                    dr["QTY"] = v_WayBillModels[i].QTY;
                    dr["Volume"] = v_WayBillModels[i].Volume;
                    // A non-blank StorageDate is cut to its first 10 characters, so a date-time
                    // string keeps only its date part.
                    dr["StorageDate"] = !string.IsNullOrWhiteSpace(v_WayBillModels[i].StorageDate) ? v_WayBillModels[i].StorageDate.Substring(0, 10) : "";
                    dr["Supplier"] = v_WayBillModels[i].Supplier;
                    dr["ExpressNO"] = v_WayBillModels[i].ExpressNo;
                    dr["PackagingType"] = v_WayBillModels[i].PackagingType;
                    dr["CNGoodsNatureNumber"] = v_WayBillModels[i].CNGoodsNatureNumber;
                    dr["IDNGoodsNatureNumber"] = v_WayBillModels[i].IDNGoodsNatureNumber;
                    dr["Brands"] = v_WayBillModels[i].Brands;
                    dr["LoadingPosition"] = v_WayBillModels[i].LoadingPosition;

                    table.Rows.Add(dr);

                    //总计
                    sumqty = sumqty + (v_WayBillModels[i].QTY == null ? 0 : Convert.ToInt64(v_WayBillModels[i].QTY));
                    sumamount = sumamount + (v_WayBillModels[i].Amount == null ? 0 : Convert.ToDecimal(v_WayBillModels[i].Amount));
                    sumvolume = sumvolume + (v_WayBillModels[i].Volume == null ? 0 : Convert.ToDecimal(v_WayBillModels[i].Volume));
                    sumweight = sumweight + (v_WayBillModels[i].Weight == null ? 0 : Convert.ToDecimal(v_WayBillModels[i].Weight));
                    sumCNGoodsNatureNumber = sumCNGoodsNatureNumber + WayBillDALHelper.stringToDecimal(v_WayBillModels[i].CNGoodsNatureNumber, 3);
                }

                //总计行
                DataRow drSun = table.NewRow();
                drSun["QTY"] = sumqty;
                drSun["Amount"] = sumamount;
                drSun["Volume"] = sumvolume;
                drSun["Weight"] = sumweight;
                drSun["CNGoodsNatureNumber"] = sumCNGoodsNatureNumber;
                table.Rows.Add(drSun);
                #endregion                

                oWorksheet.Cells.ImportDataTable(table, false, "A10");
                // The end marker equals the totals row's index, so the last block ends just above
                // it.
                mergeList.Add(v_WayBillModels.Count + 9);

                #region 合并动作                
                if (mergeList != null && mergeList.Count > 0)
                {
                    // Each pair of neighbouring entries bounds one block, merged separately in
                    // columns A and B. For example, Numbers X, X, Y give mergeList 9, 11, 12,
                    // which merges rows 9–10 and then row 11 on its own.
                    for (int i = 0; i < mergeList.Count - 1; i++)
                    {
                        oWorksheet.Cells.Merge(mergeList[i], 0, mergeList[i + 1] - mergeList[i], 1);
                        oWorksheet.Cells.Merge(mergeList[i], 1, mergeList[i + 1] - mergeList[i], 1);
                    }
                }
                #endregion
            }
        }

        /// <summary>
        /// Opens the template and hands the workbook, the export path and its file name to the
        /// other ExportMasterDetailsList overload, which fills the workbook. The workbook is then
        /// saved with a ".xlsx" extension, and that path is returned.
        /// </summary>
        public static string ExportMasterDetailsList(UserSession userSession, string TemplatePath, string ExportPath, List<V_WayBillModel> v_WayBillModels)
        {
            string otherExportPath = "";
            try
            {
                Workbook oWorkbook = new Workbook(TemplatePath);
                string aFileName = System.IO.Path.GetFileName(ExportPath);
                ExportMasterDetailsList(userSession, v_WayBillModels, oWorkbook, 0, ExportPath, aFileName);

                string hz = System.IO.Path.GetExtension(aFileName);
                //验证文件后缀
                otherExportPath = ExportPath.Replace(hz, ".xlsx");
                oWorkbook.Save(otherExportPath);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return otherExportPath;
        }
    }
}
