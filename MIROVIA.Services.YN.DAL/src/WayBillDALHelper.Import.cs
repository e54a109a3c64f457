/*
 * Imports receiving-note rows from an uploaded spreadsheet into the waybill header table
 * T_SAL_WAYBILL and its volume-line table T_SAL_WAYBILL_V. ImportWayBill_ML resolves and checks
 * the file path, reads the sheet, and lets AdjustDatatable validate it, drop rows and fill in
 * blank marks. It then walks the rows in one SQL transaction. For each run of rows with the same
 * mark, it inserts or updates a header, replaces that header's volume lines, and recomputes its
 * totals. stringToDecimal and stringToLong turn loose cell text into numbers, and UploadImage is a
 * separate helper that pushes an image to object storage and returns its file name.
 */
using Dapper;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Web;
using MIROVIA.Services.YN.Library;
using MIROVIA.Services.YN.Model;


namespace MIROVIA.Services.YN.DAL
{
    public partial class WayBillDALHelper
    {
        /// <summary>
        /// [导入收货单]
        /// </summary>
        /// <param name="importWayBill"></param>
        /// <returns></returns>
        public static bool ImportWayBill_ML(UserSession userSession, ImportWayBillModel importWayBill)
        {
            // Returns true only once the transaction has committed; any failure comes out as an
            // exception instead of false.
            bool isSuccess = false;
            try
            {
                if (string.IsNullOrWhiteSpace(importWayBill.FilePath))
                {
                    throw new Exception("文件路径不能为空!");
                }
                string importFolder = ConfigHelper.GetConfigValue(ConfigKey.ImportFilePath);
                string filePath = string.Format("{0}{1}", importFolder, importWayBill.FilePath);
                // The relative path from the request is joined to the configured import folder,
                // and the result must still resolve inside that folder before the file is checked
                // for existence.
                if (!IsPathInImportFolder(importFolder, filePath) || !File.Exists(filePath))
                {
                    throw new Exception("找不到上传文件!");
                }

                DataTable result = new DataTable();
                ExcelHeper.ReadExcelFile(filePath, ref result, null, 4);
                if (result == null || result.Rows.Count == 0) throw new Exception("文件内容为空!");
                // Not referenced below; the columns actually read are looked up by name on each
                // row, and a missing one throws when it is first accessed.
                List<string> checkColumns = new List<string> { "收货日期", "位置", "仓库位置", "客户代码", "物流单号", "物流公司", "箱号", "品名", "包装", "材质", "件数", "尺寸CM", "总立方数m3", "总重量KG" };
                // Loaded once, before the loop, so every group matches marks against the same
                // in-memory list.
                List<MarkCustomerModel> markList = MarkCustomerDALHelper.QueryMarkCustomer(new MarkCustomerModel());
                
                IDbTransaction tran = null;
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (conn.State == ConnectionState.Closed)
                        conn.Open();
                    tran = conn.BeginTransaction();
                    string sql = "";
                    int rowIndex = 0;
                    // AdjustDatatable can remove every row; the Rows[0] read on the next line then
                    // throws and nothing is written.
                    AdjustDatatable(ref result);
                    // Seeds the comparison value, although row 0 always starts a group because of
                    // the rowIndex == 0 test.
                    string sMarks = result.Rows[0]["客户代码"].ToString().Trim();

                    for (rowIndex = 0; rowIndex < result.Rows.Count; rowIndex++)
                    {
                        sql = "";
                        DataRow row = result.Rows[rowIndex];
                        // A new waybill group starts on the first row and whenever the mark
                        // differs from the previous row's. A mark that reappears after a different
                        // one starts another group, and that group picks up only its own run of
                        // consecutive rows.
                        if (rowIndex == 0 || row["客户代码"].ToString().Trim() != sMarks)
                        {
                            string Number = "";
                            // Number keeps the sheet's tracking number for the duplicate lookup
                            // below; wayBill.Number is set separately.
                            if (!string.IsNullOrWhiteSpace(row["物流单号"].ToString().Trim()))
                            {
                                Number = row["物流单号"].ToString().Trim();
                            }
                            sMarks = row["客户代码"].ToString().Trim();
                            // Company, stock and port are fixed for every imported header; only
                            // the fields filled from the group's first row vary.
                            WayBillModel wayBill = new WayBillModel()
                            {
                                CompanyId = 4,
                                PortId = CommonDALHelper.GetSupporInfoId("ZCGJ", "MY", "目的地"),//马来西亚
                                StockId = 1,
                                Marks = sMarks,
                                CreaterId = importWayBill.CreaterId,
                                Status = WayBillStatus.Instock
                            };
                            if (!string.IsNullOrWhiteSpace(row["物流单号"].ToString().Trim()))
                            {
                                wayBill.Number = row["物流单号"].ToString().Trim();
                            }
                            if (!string.IsNullOrWhiteSpace(row["仓库位置"].ToString().Trim()))
                            {
                                wayBill.StorageLocation = row["仓库位置"].ToString().Trim();
                            }
                            if (!string.IsNullOrWhiteSpace(row["收货日期"].ToString().Trim()))
                            {
                                wayBill.StorageDate = row["收货日期"].ToString().Trim();
                            }
                            if (!string.IsNullOrWhiteSpace(row["位置"].ToString().Trim()))
                            {
                                wayBill.Remarks = row["位置"].ToString().Trim();
                            }
                            if (!string.IsNullOrWhiteSpace(row["品名"].ToString().Trim()))
                            {
                                // The goods name is stored untrimmed and cut to its first 300
                                // characters.
                                wayBill.GoodsName = row["品名"].ToString();
                                if (wayBill.GoodsName.Length > 300)
                                {
                                    wayBill.GoodsName = wayBill.GoodsName.Substring(0, 300);
                                }
                            }
                            if (!string.IsNullOrWhiteSpace(row["总重量KG"].ToString().Trim()))
                            {
                                // Header weight comes from the first row of the group only; the
                                // totals update further down does not overwrite FWEIGHT.
                                wayBill.Weight = stringToDecimal(row["总重量KG"].ToString().Trim(), 2);
                            }
                            if (!string.IsNullOrWhiteSpace(row["物流公司"].ToString().Trim()))
                            {
                                wayBill.Supplier = row["物流公司"].ToString().Trim();
                            }
                            // Zero means "no existing header"; the insert branch replaces it with
                            // the new identity.
                            int? HadImportID = 0;
                            if (!string.IsNullOrWhiteSpace(wayBill.Marks))
                            {
                                // Substring match: a sheet mark "AB" also matches a stored mark
                                // such as "XAB1". When several stored marks match, the first in
                                // list order supplies customer and salesperson.
                                List<MarkCustomerModel> matchedMarks = markList.Where(p => p.Mark.Contains(wayBill.Marks)).ToList();
                                if (matchedMarks != null && matchedMarks.Count > 0)
                                {
                                    wayBill.CustomerId = matchedMarks[0].CustomerId;
                                    wayBill.SalerId = matchedMarks[0].SaleerId;
                                }
                            }

                            if (!string.IsNullOrWhiteSpace(Number))
                            {
                                sql = "select FID Id,FSTATUS Status from T_SAL_WAYBILL where FNUMBER=@Number";
                                // The lookup runs inside the open transaction, so it also sees
                                // headers inserted earlier in this same import.
                                WayBillModel HadImport = conn.QueryFirstOrDefault<WayBillModel>(sql, new { Number = Number }, tran);
                                if (HadImport != null && HadImport.Status == WayBillStatus.OutWarehouse)
                                {
                                    // Throwing here abandons the whole import, because the
                                    // transaction is disposed with the connection before Commit
                                    // and its earlier writes are rolled back.
                                    throw new Exception(string.Format("收货单{0}{1}，不可再导入数据", Number, WayBillStatus.OutWarehouse));
                                }
                                HadImportID = HadImport?.Id == null ? 0 : Convert.ToInt32(HadImport.Id);
                            }

                            if (!HadImportID.HasValue || HadImportID <= 0)//新增
                            {
                                var searchFormate = CommonFunctionHelper.GetSearchFormate<WayBillModel>(wayBill);
                                sql = string.Format(@"insert T_SAL_WAYBILL {0}
                                                                values {1};SELECT SCOPE_IDENTITY();", searchFormate.InsertField, searchFormate.InsertValue);
                                // SCOPE_IDENTITY returns the FID just generated in this scope, and
                                // it becomes the key for the log entry and the volume lines.
                                HadImportID = conn.QueryFirstOrDefault<int>(sql, wayBill, tran);

                                // The log entry uses the same connection and transaction, so it
                                // disappears along with the header if a later group fails.
                                CommonDALHelper.WriteOperateLog(new OperationLogModel()
                                {
                                    UserId = importWayBill.CreaterId,
                                    BillId = HadImportID,
                                    TableName = DBTableName.WAYBILL,
                                    OperateDate = DateTime.Now.ToString(),
                                    OperateType = OperationLogType.Create,
                                    Contents = string.Format("导入新增收货单{0}", HadImportID),
                                    JsonData = JsonConvert.SerializeObject(wayBill)
                                }, conn, tran);

                                logger.Info("导入收货单新增" + JsonConvert.SerializeObject(wayBill));
                            }
                            else//修改
                            {
                                // Setting Id lets the primary-key clause from GetSearchFormate
                                // bind to the existing row; the modifier comes from the session
                                // user, not from the import request.
                                wayBill.Id = HadImportID;
                                wayBill.ModifierId = userSession.UserId;
                                wayBill.ModifyDate = DateTime.Now.ToString();

                                var searchFormate = CommonFunctionHelper.GetSearchFormate<WayBillModel>(wayBill);
                                if (searchFormate == null) throw new Exception("修改内容不能为空！");
                                sql = string.Format(@"Update T_SAL_WAYBILL set {0}
                                                                where  {1};", searchFormate.UpdateField, searchFormate.PKField);
                                int success = conn.Execute(sql, wayBill, tran);
                            }
                            if (HadImportID > 0)
                            {
                                // Skip puts the enumeration at the group's first row, and
                                // TakeWhile stops at the first row with a different mark. For
                                // marks A, A, B, A this gives two rows for the first group and one
                                // for each later group. Column13 and Column14 are the cells beside
                                // 尺寸CM and are read as width and height.
                                var lstDetail =
                                    result.AsEnumerable().Skip(rowIndex).TakeWhile(p => p["客户代码"].ToString().Trim() == sMarks)
                                    .Select(p => new
                                    {
                                        QTY = string.IsNullOrEmpty(p.Field<string>("件数")) ? "" : p.Field<string>("件数"),
                                        Length = string.IsNullOrEmpty(p.Field<string>("尺寸CM")) ? "" : p.Field<string>("尺寸CM"),
                                        Width = string.IsNullOrEmpty(p.Field<string>("Column13")) ? "" : p.Field<string>("Column13"),
                                        Height = string.IsNullOrEmpty(p.Field<string>("Column14")) ? "" : p.Field<string>("Column14"),
                                        Volume = string.IsNullOrEmpty(p.Field<string>("总立方数m3")) ? "" : p.Field<string>("总立方数m3"),
                                        Weight = string.IsNullOrEmpty(p.Field<string>("总重量KG")) ? "" : p.Field<string>("总重量KG")
                                    }).ToList();
                                if (lstDetail != null && lstDetail.Count > 0)
                                {
                                    // Existing volume lines are deleted before inserting, so
                                    // importing the same header again replaces its lines rather
                                    // than appending to them.
                                    sql = $@"delete T_SAL_WAYBILL_V where FWAYBILLID=@Id";
                                    conn.Execute(sql, new { Id = HadImportID }, tran);
                                    for (int j = 0; j < lstDetail.Count; j++)
                                    {
                                        // Blank dimension, volume and weight cells are stored as
                                        // 0.
                                        decimal volumeDigits = 0;
                                        var WayBillVolumeModel = new WayBillVolumeModel()
                                        {
                                            WayBillId = HadImportID,
                                            Length = string.IsNullOrWhiteSpace(lstDetail[j].Length) ? volumeDigits : stringToDecimal(lstDetail[j].Length, 3),
                                            Width = string.IsNullOrWhiteSpace(lstDetail[j].Width) ? volumeDigits : stringToDecimal(lstDetail[j].Width, 3),
                                            Height = string.IsNullOrWhiteSpace(lstDetail[j].Height) ? volumeDigits : stringToDecimal(lstDetail[j].Height, 3),
                                            Volume = string.IsNullOrWhiteSpace(lstDetail[j].Volume) ? volumeDigits : stringToDecimal(lstDetail[j].Volume, 3),
                                            Weight = string.IsNullOrWhiteSpace(lstDetail[j].Weight) ? volumeDigits : stringToDecimal(lstDetail[j].Weight, 2),
                                            QTY = string.IsNullOrWhiteSpace(lstDetail[j].QTY) ? 0 : stringToLong(lstDetail[j].QTY),
                                            IsFullVolume = "0"
                                        };
                                        string sql2 = @"insert T_SAL_WAYBILL_V(FWAYBILLID,FLENGTH,FWIDTH,FHEIGHT,FVOLUME,FWEIGHT,FQTY,FISFULLVOLUME)
                                                    values(@WayBillId,@Length,@Width,@Height,@Volume,@Weight,@QTY,@IsFullVolume);SELECT SCOPE_IDENTITY();";
                                        int success = conn.QueryFirstOrDefault<int>(sql2, WayBillVolumeModel, tran);
                                    }
                                }

                                wayBill.Id = HadImportID;
                                // Header quantity and volume are recomputed from the volume lines
                                // just written, and FNumber is overwritten with 'Z' followed by
                                // the identity, e.g. FID 1523 becomes Z1523.
                                sql = string.Format(@"update t1 set FQTY=ISNULL((select sum(isnull(FQTY,0)) from T_SAL_WAYBILL_V e where e.FWAYBILLID=t1.FID),0)
                                                        --,FWEIGHT=ISNULL((select SUM(isnull(e.FWEIGHT,0)) from T_SAL_WAYBILL_V e where e.FWAYBILLID=t1.FID),0)
                                                        ,FVOLUME=ISNULL((select SUM(isnull(e.FVOLUME,0)) from T_SAL_WAYBILL_V e where e.FWAYBILLID=t1.FID),0)
                                                        ,FNumber='Z'+convert(varchar,t1.FId)
                                                        from T_SAL_WAYBILL t1
                                                        where t1.FID=@Id");
                                conn.Execute(sql, new { Id = HadImportID }, tran);
                            }
                        }

                    }
                    // Commit happens once, after every group, so a file is either fully imported
                    // or not at all.
                    tran.Commit();
                    isSuccess = true;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return isSuccess;
        }


        /// <summary>
        /// Checks that filePath resolves inside importFolder after relative segments such as ".."
        /// are resolved; an empty folder setting means the process's current directory.
        /// </summary>
        private static bool IsPathInImportFolder(string importFolder, string filePath)
        {
            // A trailing separator is forced onto the root so that a folder "C:\imp" does not
            // accept "C:\import2\x.xlsx"; the comparison ignores case.
            string root = Path.GetFullPath(string.IsNullOrEmpty(importFolder) ? "." : importFolder)
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string fullPath = Path.GetFullPath(filePath);
            return fullPath.StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Parses loose cell text and rounds the result to the given number of decimals, returning
        /// 0 for blank or unparsable input.
        /// </summary>
        public static decimal stringToDecimal(string str, int digits)
        {
            decimal dVolume = 0;
            if (string.IsNullOrWhiteSpace(str))
                return dVolume;
            // Keeps only digits and dots, so "12.5 kg" becomes "12.5" and "-3" becomes "3". Text
            // with two dots, such as "1.2.3", then fails to parse and yields 0.
            str = System.Text.RegularExpressions.Regex.Replace(str, @"[^\d.\d]", "");
            if (string.IsNullOrWhiteSpace(str))
                return dVolume;
            double dVolume1;
            var isSuccess1 = double.TryParse(str, out dVolume1);
            if (isSuccess1)
            {
                // The value is parsed as a double and then converted to decimal before rounding,
                // e.g. "0.12345" with three digits gives 0.123.
                dVolume = Convert.ToDecimal(dVolume1);
            }
            else
            {
                return dVolume;
            }

            dVolume = Math.Round(dVolume, digits);
            return dVolume;
        }

        /// <summary>
        /// Parses a count from cell text by keeping only its digits, e.g. "1,200 pcs" becomes 1200;
        /// blank or digit-free text gives 0.
        /// </summary>
        public static long stringToLong(string str)
        {
            if (string.IsNullOrWhiteSpace(str))
                return 0;
            str = System.Text.RegularExpressions.Regex.Replace(str, @"[^0-9]+", "");
            if (string.IsNullOrWhiteSpace(str))
                return 0;
            int nResult;
            // Parsing as int means a digit string beyond Int32 range returns 0 even though the
            // method returns long.
            var isSuccess1 = int.TryParse(str, out nResult);
            if (isSuccess1)
            {
                return Convert.ToInt32(str);
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Saves the image to ~/Image/ as "{Number}_{Marks}_{timestamp}.png", uploads it through
        /// OSSHelper under that name, then deletes the local copy. It needs HttpContext.Current to
        /// resolve the folder.
        /// </summary>
        public static string UploadImage(System.Drawing.Image image, string Marks, string Number)
        {
            HttpResponseModel response = new HttpResponseModel();
            response.code = 1;
            string filename = "";
            try
            {
                Number = ExcelHeper.RemoveSpecialCharacter(Number);
                Marks = ExcelHeper.RemoveSpecialCharacter(Marks);
                var path = HttpContext.Current.Server.MapPath("~/Image/");
                // The timestamp runs down to fractions of a second, which separates repeated
                // uploads that share the same number and mark.
                filename = string.Format("{0}_{1}.png", Number, Marks + "_" + DateTime.Now.ToString("yyyyMMddHHmmssffffff"));
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }
                image.Save(path + filename);
                OSSHelper.PutObject(filename, path + filename);
                File.Delete(path + filename);
                return filename;
            }
            catch (Exception e)
            {
                // Errors are swallowed: the caller gets an empty string if the name was never
                // built, otherwise the name even when saving or uploading failed.
                return filename;
            }
        }

        /// <summary>
        /// Prepares the imported table in place, and expects at least one row because it reads
        /// Rows[0] first. It adds a rowId column holding each row's original index, rejects CJK
        /// characters in the tracking-number and mark columns, drops rows with no size cells, and
        /// fills blank marks from the nearest earlier row that has one.
        /// </summary>
        public static void AdjustDatatable(ref DataTable Table)
        {
            Table.Columns.Add(new DataColumn("rowId", typeof(string)));

            List<DataRow> listRemoveItem = new List<DataRow>();
            string Mark = Table.Rows[0]["客户代码"].ToString().Trim();
            for (int rowIndex = 0; rowIndex < Table.Rows.Count; rowIndex++)
            {
                Table.Rows[rowIndex]["rowId"] = rowIndex.ToString();
                if (System.Text.RegularExpressions.Regex.IsMatch(Table.Rows[rowIndex]["物流单号"].ToString().Trim(), @"[\u4e00-\u9fa5]"))
                {
                    //发现包含中文
                    throw new Exception(string.Format("第{0}行附近的物流单号【{1}】包含中文，请检查数据", rowIndex + 6, Table.Rows[rowIndex]["物流单号"].ToString().Trim()));
                }

                if (System.Text.RegularExpressions.Regex.IsMatch(Table.Rows[rowIndex]["客户代码"].ToString().Trim(), @"[\u4e00-\u9fa5]"))
                {
                    //发现包含中文
                    throw new Exception(string.Format("第{0}行附近的客户代码【{1}】包含中文，请检查数据", rowIndex + 6, Table.Rows[rowIndex]["客户代码"].ToString().Trim()));
                }

                // A row is dropped only when 尺寸CM, Column13 and Column14 are all blank; such rows
                // also never update the carried-forward mark.
                if (string.IsNullOrWhiteSpace(Table.Rows[rowIndex]["尺寸CM"].ToString())
                    && string.IsNullOrWhiteSpace(Table.Rows[rowIndex]["Column14"].ToString())
                    && string.IsNullOrWhiteSpace(Table.Rows[rowIndex]["Column13"].ToString()))
                {
                    listRemoveItem.Add(Table.Rows[rowIndex]);
                }
                else
                {
                    // A non-blank mark becomes the carried value for the rows that follow it. A
                    // blank mark is replaced by that value, e.g. marks A, blank, blank, B, blank
                    // become A, A, A, B, B.
                    if (!string.IsNullOrWhiteSpace(Table.Rows[rowIndex]["客户代码"].ToString().Trim())
                        && Table.Rows[rowIndex]["客户代码"].ToString().Trim() != Mark)
                    {
                        Mark = Table.Rows[rowIndex]["客户代码"].ToString().Trim();
                    }
                    else if (string.IsNullOrWhiteSpace(Table.Rows[rowIndex]["客户代码"].ToString()))
                    {
                        Table.Rows[rowIndex]["客户代码"] = Mark;
                    }
                }
            }

            // Removal happens after the loop so that deleting rows does not shift the indexes
            // still being walked.
            if (listRemoveItem != null && listRemoveItem.Count > 0)
            {
                for (int k = 0; k < listRemoveItem.Count; k++)
                {
                    Table.Rows.Remove(listRemoveItem[k]);
                }
            }

        }

        /// <summary>
        /// [导入收货单]，同 ImportWayBill_ML
        /// </summary>
        public static bool ImportWayBill(UserSession userSession, ImportWayBillModel importWayBill) => ImportWayBill_ML(userSession, importWayBill);
    }
}
