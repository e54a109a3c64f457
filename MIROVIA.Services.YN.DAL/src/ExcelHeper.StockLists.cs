/*
 * Fills Aspose.Cells workbook templates with shipment data to produce Excel lists: two container
 * loading lists, a plain outbound stock list, a compact stock list with totals, and a counting
 * sheet for outbound checks. Each export method opens the template and builds an in-memory
 * DataTable whose column order decides the sheet column order. It imports that table at a fixed
 * anchor cell, writes totals at positions computed from the row count, and saves beside ExportPath
 * with the extension swapped for .xlsx. Several layouts change with the session's LoginCompany, so
 * the column set and the total cells have to be kept in step. The first cabinet list also
 * downloads each row's picture through OSSHelper, shrinks it with CompressImage and embeds it in
 * the sheet.
 */
using System;
using System.Collections.Generic;
using System.Text;

using Aspose.Cells;
using Aspose.Cells.Drawing;
using System.Data;
using MIROVIA.Services.YN.Model;
using System.Drawing;
using MIROVIA.Services.YN.DAL.JYWMS;
using MIROVIA.Services.YN.Library;

namespace MIROVIA.Services.YN.DAL
{
    public partial class ExcelHeper
    {
        #region 导出装柜清单 Excel
        /// <summary>
        /// 导出装柜清单 Excel
        /// </summary>
        public static string PrintCabinetList_HS(UserSession userSession, string TemplatePath, string ExportPath, List<ContainerWaybillVolumeInfo> containerWaybillVolume)
        {
            // Holds the returned path. Inside the picture loop it is reused as the temporary
            // compressed-image path, and it is finally set to the .xlsx path.
            string fileAddress = "";
            try
            {
                //打开模板路径的文件
                Workbook MyBook = new Workbook(TemplatePath);
                //找到需要打开的sheet1;
                Worksheet MySheet = MyBook.Worksheets[0];
                /*装柜日期/柜号/发货日期/发货人*/
                MySheet.Cells[2, 0].PutValue("DATE装柜日期：" + containerWaybillVolume[0].LoadingDate + "  柜号： " + containerWaybillVolume[0].ExternalNO + "  内部柜号： " + containerWaybillVolume[0].InsideNO);

                // After import, this column order is the sheet column order: A Number through P
                // Picture (index 15) and Q Remarks (index 16). The totals and picture code below
                // rely on these indexes, for example Volume at 12 and Weight at 14.
                DataTable dtTemplate = new DataTable();
                dtTemplate.Columns.Add("Number", typeof(string));
                dtTemplate.Columns.Add("CustomerNumber", typeof(string));
                dtTemplate.Columns.Add("GoodsName", typeof(string));
                dtTemplate.Columns.Add("GoodsEnName", typeof(string));
                dtTemplate.Columns.Add("PCS", typeof(int));
                dtTemplate.Columns.Add("Length", typeof(decimal));
                dtTemplate.Columns.Add("Width", typeof(decimal));
                dtTemplate.Columns.Add("Height", typeof(decimal));
                dtTemplate.Columns.Add("Volume_U", typeof(decimal));
                dtTemplate.Columns.Add("UnitPrice", typeof(decimal));
                dtTemplate.Columns.Add("Amount", typeof(decimal));
                dtTemplate.Columns.Add("QTY", typeof(int));
                dtTemplate.Columns.Add("Volume", typeof(decimal));
                dtTemplate.Columns.Add("StorageDate", typeof(DateTime));
                dtTemplate.Columns.Add("Weight", typeof(decimal));
                dtTemplate.Columns.Add("Picture", typeof(string));
                dtTemplate.Columns.Add("Remarks", typeof(string));

                // Starts at 1 but is only read after being reset to the item count.
                int Length = 1;
                //2016/10/9 edit 总件数
                int AllQty = 0;
                //2016/10/9 edit 总体积
                decimal AllVolume = 0;
                decimal AllWeight = 0;
                if (containerWaybillVolume.Count > 0)
                {
                    for (int count = 0; count < containerWaybillVolume.Count; count++)
                    {
                        DataRow tmpRow = dtTemplate.NewRow();
                        tmpRow["Number"] = containerWaybillVolume[count].WayBillId;
                        tmpRow["CustomerNumber"] = containerWaybillVolume[count].Marks;
                        tmpRow["GoodsName"] = containerWaybillVolume[count].GoodsName;
                        tmpRow["GoodsEnName"] = containerWaybillVolume[count].GoodsEnName;
                        tmpRow["StorageDate"] = containerWaybillVolume[count].StorageDate;
                        // A missing QTY becomes 0 and a missing PCS becomes 1.
                        tmpRow["QTY"] = containerWaybillVolume[count].QTY.HasValue ? Convert.ToInt32(containerWaybillVolume[count].QTY) : 0;
                        tmpRow["PCS"] = containerWaybillVolume[count].PCS.HasValue ? Convert.ToInt32(containerWaybillVolume[count].PCS) : 1;
                        // Each dimension is divided by 100 before use, and a missing one becomes
                        // 0.
                        tmpRow["Length"] = containerWaybillVolume[count].Length.HasValue ? Convert.ToDecimal(containerWaybillVolume[count].Length) / 100 : 0;
                        tmpRow["Width"] = containerWaybillVolume[count].Width.HasValue ? Convert.ToDecimal(containerWaybillVolume[count].Width) / 100 : 0;
                        tmpRow["Height"] = containerWaybillVolume[count].Height.HasValue ? Convert.ToDecimal(containerWaybillVolume[count].Height) / 100 : 0;
                        // Unit volume is the product of the three scaled dimensions, rounded to
                        // three decimals. For example 50, 40 and 30 become 0.5, 0.4 and 0.3,
                        // giving 0.06. If any dimension is missing the result is 0.
                        tmpRow["Volume_U"] =Math.Round( Convert.ToDecimal(tmpRow["Length"])* Convert.ToDecimal(tmpRow["Width"])* Convert.ToDecimal(tmpRow["Height"]),3);
                        tmpRow["UnitPrice"] = containerWaybillVolume[count].UnitPrice.HasValue ? Convert.ToDecimal(containerWaybillVolume[count].UnitPrice) : 0;
                        // Amount is written as 0 for every row.
                        tmpRow["Amount"] = 0;
                        tmpRow["Volume"] = containerWaybillVolume[count].Volume.HasValue ? Convert.ToDecimal(containerWaybillVolume[count].Volume) : 0;
                        tmpRow["Weight"] = containerWaybillVolume[count].Weight.HasValue ? Convert.ToDecimal(containerWaybillVolume[count].Weight) : 0;
                        
                        tmpRow["Picture"] = containerWaybillVolume[count].Picture;
                        tmpRow["Remarks"] = containerWaybillVolume[count].Remarks;
                        // The nullable values reach Convert as boxed objects, and a null object
                        // converts to 0, so missing values add nothing instead of throwing.
                        AllQty += Convert.ToInt32(containerWaybillVolume[count].QTY);
                        AllVolume += Convert.ToDecimal(containerWaybillVolume[count].Volume);
                        AllWeight += Convert.ToDecimal(containerWaybillVolume[count].Weight);
                        dtTemplate.Rows.Add(tmpRow);
                    }
                }

                Length = containerWaybillVolume.Count;
                // A6 is row index 5, so item i lands on row 5+i and the first row after the data
                // is 5+Count. With 3 items the data fills rows 5 to 7 and the totals go on row 8.
                MySheet.Cells.ImportDataTable(dtTemplate, false, "A6");

                // The QTY sum is written under column index 4 (E). The Volume and Weight sums line
                // up with their own columns, M and O.
                MySheet.Cells[5 + Length, 4].PutValue(AllQty);
                //数量合计
                MySheet.Cells[5 + Length, 12].PutValue(AllVolume);//绝对位置
                MySheet.Cells[5 + Length, 14].PutValue(AllWeight);
                //以下是关于图片的操作
                logger.Info("开始导出图片" + DateTime.Now.ToString());
                // Walks the same rows the import filled and reads the Picture value from column
                // index 15 (P).
                for (int count = 5; count < containerWaybillVolume.Count + 5; count++)
                {
                    // Empty or whitespace picture values are skipped, leaving that cell with no
                    // link and no picture.
                    if (MySheet.Cells[count, 15].Value != null && !string.IsNullOrWhiteSpace(MySheet.Cells[count, 15].Value.ToString()))
                    {
                        // Only the text after the last '/' is kept. It serves both as the object
                        // key passed to OSSHelper.GetObject and as the tail of the hyperlink
                        // address.
                        string []temp = MySheet.Cells[count, 15].Value.ToString().Split('/');
                        string url = "http://oss.files.example/" + temp[temp.Length-1];
                        // 为单元格添加一个链接内容 
                       
                        int link = MySheet.Hyperlinks.Add(count, 15, 1, 1, url);
                        // 据链接内容添加链接样式ag
                        Hyperlink hyperlink = MySheet.Hyperlinks[link];
                        // count here is the zero-based sheet row index.
                        hyperlink.ScreenTip = String.Format("提示：这是第{0}行，第3列",count);
                        hyperlink.TextToDisplay = "";
                        string outputFolder = System.IO.Path.GetFileName(ExportPath);
                        string ext = System.IO.Path.GetExtension(ExportPath);
                        // Replace swaps every occurrence of the extension text in the path. For
                        // "list.xls" this gives "list_s.jpg" for the download and "list.jpg" for
                        // the compressed copy. Every row reuses these same two paths.
                        string picname = ExportPath.Replace(ext, "_s.jpg");
                        fileAddress = ExportPath.Replace(ext, ".jpg");
                        // The picture is embedded only when GetObject reports success; otherwise
                        // the cell keeps its text and the link.
                        bool result = OSSHelper.GetObject(temp[temp.Length - 1], picname);
                        // The link text is set to the full address whether or not the download
                        // worked.
                        hyperlink.TextToDisplay = url;
                        if (result)
                        {
                            try
                            {
                            // Copies or shrinks the download into fileAddress, and the picture is
                            // then added from that file. Any exception from these steps is caught
                            // below and logged, and the loop moves on to the next row.
                            CompressImage(picname, fileAddress);
                            int index2 = MySheet.Pictures.Add(count, 15, fileAddress);
                            Picture picture = MySheet.Pictures[index2];
                            // The picture is anchored at the same cell, and MoveAndSize makes it
                            // follow row and column resizing.
                            picture.Placement = PlacementType.MoveAndSize;
                            picture.BorderLineColor = Color.White;
                            picture.BorderWeight =3;
                            picture.LeftCM = 0.2;
                            picture.TopCM = 0.2;
                            // Each picture gets a fixed 60 by 60 size with a small offset from the
                            // cell's top-left corner.
                            picture.Height = 60;
                            picture.Width = 60;

                            // The compressed file is removed once it has been added, so the next
                            // row can create it again at the same path. FileInfo.CopyTo in
                            // CompressImage does not overwrite an existing file.
                            if (System.IO.File.Exists(fileAddress))
                            {
                                fileoperate.DeleteFile(fileAddress);
                            }
                            // Clears the path text so the cell shows only the picture.
                            MySheet.Cells[count, 15].PutValue("");
                            }
                            catch (Exception ex)
                            { logger.Info("完成导出图片" + StringUtils.JsonToString(ex)); }
                        }
                        //参数说明 此时图片的第一个参数是行，不是列
                        
                    }
                }
                logger.Info("完成导出图片" + DateTime.Now.ToString());
                string FileName = System.IO.Path.GetFileName(ExportPath);
                string extention = System.IO.Path.GetExtension(ExportPath);
                // fileAddress changes here from the temporary image path to the workbook path that
                // is returned; for example "list.xls" becomes "list.xlsx".
                fileAddress = ExportPath.Replace(extention, ".xlsx");
                logger.Info("开始开始保存EXcel" + DateTime.Now.ToString());
                MyBook.Save(fileAddress);
                logger.Info("开始开始保存EXcel结束" + DateTime.Now.ToString());
            }
            catch (Exception ex)
            {
                // Rethrows to the caller, so nothing is returned on failure.
                throw ex;
            }
            return fileAddress;
        }

        /// <summary>
        /// Writes a container loading list for one ContainerSendModel. Header cells go on the first
        /// row, then one numbered row per waybill from row index 3, then a totals row that also
        /// carries the container remarks.
        /// </summary>
        public static string PrintCabinetList_YC(UserSession userSession, string TemplatePath, string ExportPath, ContainerSendModel containerSendModels,bool IsPrintExpress)
        {
            string fileAddress = "";
            try
            {
                //打开模板路径的文件
                Workbook MyBook = new Workbook(TemplatePath);
                //找到需要打开的sheet1;
                Worksheet MySheet = MyBook.Worksheets[0];
                /*装柜日期/柜号/发货日期/发货人*/
              
                MySheet.Cells[0, 2].PutValue(containerSendModels.ExternalNO+"/"+containerSendModels.TitleNO);
                // Header values: the two container numbers joined with '/' go in C1, the loading
                // date in E1 and the inside number in H1.
                MySheet.Cells[0, 4].PutValue(containerSendModels.LoadingDate);
                MySheet.Cells[0, 7].PutValue(containerSendModels.InsideNO);

                // Sheet columns follow this order: A No, B id, C ShippingMarksNumber, D GoodsName,
                // E QTY (index 4), F Volume (5), G Weight (6), H ExpressNo, I Remarks, J
                // StorageDate, K Size.
                DataTable dtTemplate = new DataTable();
                dtTemplate.Columns.Add("No", typeof(string));
                dtTemplate.Columns.Add("id", typeof(string));
                dtTemplate.Columns.Add("ShippingMarksNumber", typeof(string));
                dtTemplate.Columns.Add("GoodsName", typeof(string));
                dtTemplate.Columns.Add("QTY", typeof(int));
                dtTemplate.Columns.Add("Volume", typeof(decimal));
                dtTemplate.Columns.Add("Weight", typeof(decimal));
                dtTemplate.Columns.Add("ExpressNo", typeof(string));
                dtTemplate.Columns.Add("Remarks", typeof(string));
                dtTemplate.Columns.Add("StorageDate", typeof(DateTime));
                dtTemplate.Columns.Add("Size", typeof(string));
                // First used as the offset that makes row numbers start at 1, then reset to the
                // waybill count.
                int Length = 1;
                //2016/10/9 edit 总件数
                int AllQty = 0;
                //2016/10/9 edit 总体积
                decimal AllVolume = 0;
                decimal AllWeight = 0;
                if (containerSendModels.SendWayBillCollection.Count > 0)
                {
                    for (int count = 0; count < containerSendModels.SendWayBillCollection.Count; count++)
                    {
                        DataRow tmpRow = dtTemplate.NewRow();
                        // The key "NO" finds the column added as "No", because DataRow name lookup
                        // falls back to a case-insensitive match.
                        tmpRow["NO"] = count + Length;
                        tmpRow["id"] = containerSendModels.SendWayBillCollection[count].Number;
                        tmpRow["ShippingMarksNumber"] = containerSendModels.SendWayBillCollection[count].ShippingMarksNumber;
                        // Keeps the first ten characters, which is the date part of a longer
                        // date-time string. A StorageDate shorter than ten characters throws.
                        tmpRow["StorageDate"] = containerSendModels.SendWayBillCollection[count].StorageDate.Substring(0, 10); ;
                        tmpRow["GoodsName"] = containerSendModels.SendWayBillCollection[count].GoodsName;
                        // A missing QTY, Volume or Weight becomes 0 in the row.
                        tmpRow["QTY"] = containerSendModels.SendWayBillCollection[count].QTY.HasValue ? Convert.ToInt32(containerSendModels.SendWayBillCollection[count].QTY) : 0;
                        tmpRow["Volume"] = containerSendModels.SendWayBillCollection[count].Volume.HasValue ? Convert.ToDecimal(containerSendModels.SendWayBillCollection[count].Volume) : 0;
                        tmpRow["Weight"] = containerSendModels.SendWayBillCollection[count].Weight.HasValue ? Convert.ToDecimal(containerSendModels.SendWayBillCollection[count].Weight) : 0;
                        tmpRow["ExpressNo"] = containerSendModels.SendWayBillCollection[count].ExpressNo;
                        tmpRow["Remarks"] = containerSendModels.SendWayBillCollection[count].Remarks;
                        tmpRow["Size"]=containerSendModels.SendWayBillCollection[count].Size;
                        string serilNo = containerSendModels.SendWayBillCollection[count].SerialNumber.ToString().Split('.')[0];
                        serilNo = serilNo.Length < 2 ? "0" + serilNo : serilNo;

                        // A missing value adds 0, since the nullable is passed to Convert as a
                        // boxed object and a null object converts to 0.
                        AllQty += Convert.ToInt32(containerSendModels.SendWayBillCollection[count].QTY);
                        AllVolume += Convert.ToDecimal(containerSendModels.SendWayBillCollection[count].Volume);
                        AllWeight += Convert.ToDecimal(containerSendModels.SendWayBillCollection[count].Weight);

                        dtTemplate.Rows.Add(tmpRow);
                    }
                }

                // Logs the whole table as JSON before it is written.
                logger.Info(StringUtils.JsonToString(dtTemplate));

                Length = containerSendModels.SendWayBillCollection.Count;
                // A4 is row index 3, so the row right after the data is 3+Count. With 5 waybills
                // the data fills rows 3 to 7 and the totals land on row 8.
                MySheet.Cells.ImportDataTable(dtTemplate, false, "A4");

                // The totals sit under E, F and G, matching QTY, Volume and Weight.
                MySheet.Cells[3 + Length, 4].PutValue(AllQty);
                //数量合计
                MySheet.Cells[3 + Length, 5].PutValue(AllVolume);//绝对位置
                MySheet.Cells[3 + Length, 6].PutValue(AllWeight);

                // Merges columns A to D of the totals row into one cell that holds the container
                // remarks, to the left of the totals.
                MySheet.Cells.Merge(3 + Length, 0, 1, 4);
                MySheet.Cells[3 + Length, 0].PutValue("备注："+containerSendModels.Remarks);
                string FileName = System.IO.Path.GetFileName(ExportPath);
                string ext = System.IO.Path.GetExtension(ExportPath);
                // Uses the same extension swap as the other exports, so the returned path ends in
                // .xlsx.
                fileAddress = ExportPath.Replace(ext, ".xlsx");
                MyBook.Save(fileAddress);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return fileAddress;
        }
        #endregion
        #region 压缩图片
        /// <summary>
        /// 压缩图片
        /// </summary>
        /// <param name="sFile">原图片</param>
        /// <param name="dFile">压缩后保存位置</param>
        /// <param name="flag">压缩质量（数字越小压缩率越高）1-100</param>
        /// <param name="size">压缩后图片的最大大小</param>
        /// <param name="sfsc">是否是第一次调用</param>
        public static bool CompressImage(string sFile, string dFile, int flag = 90, int size = 300, bool sfsc = true)
        {

            //如果是第一次调用，原始图像大小小于要压缩的大小，则直接复制文件，并且返回true
            System.IO.FileInfo firstFileInfo = new System.IO.FileInfo(sFile);
            // On the first call, a file already below size KB (300 × 1024 = 307,200 bytes by
            // default) is copied unchanged. FileInfo.CopyTo without an overwrite flag throws if
            // dFile already exists, and since this sits outside the try, that error reaches the
            // caller.
            if (sfsc == true && firstFileInfo.Length < size * 1024)
            {
                firstFileInfo.CopyTo(dFile);
                return true;
            }

            // The source file stays open until iSource is disposed in finally.
            System.Drawing.Image iSource = System.Drawing.Image.FromFile(sFile);
            System.Drawing.Imaging.ImageFormat tFormat = iSource.RawFormat;

            // The target canvas is half the source size in each direction; for example 2000 × 1000
            // gives 1000 × 500.
            int dHeight = iSource.Height / 2;
            int dWidth = iSource.Width / 2;
            int sW = 0, sH = 0;

            //按比例缩放
            Size tem_size = new Size(iSource.Width, iSource.Height);

            // Because the canvas is half the source width, this test holds for any image with a
            // positive width, so the scaling branch is the usual path.
            if (tem_size.Width > dHeight || tem_size.Width > dWidth)
            {
                // Both sides share the factor Width, so this really compares dHeight with dWidth
                // and fits the image to the tighter side while keeping its aspect ratio. For 2000
                // × 1000, dHeight 500 is not greater than dWidth 1000, so sH = 500 and sW = 2000 ×
                // 500 / 1000 = 1000.
                if ((tem_size.Width * dHeight) > (tem_size.Width * dWidth))
                {
                    sW = dWidth;
                    sH = (dWidth * tem_size.Height) / tem_size.Width;
                }
                else
                {
                    sH = dHeight;
                    sW = (tem_size.Width * dHeight) / tem_size.Height;
                }
            }
            else
            {
                sW = tem_size.Width;
                sH = tem_size.Height;
            }
            // The canvas is filled with WhiteSmoke, so any margin left around the scaled image
            // shows that colour.
            Bitmap ob = new Bitmap(dWidth, dHeight);
            Graphics oG = Graphics.FromImage(ob);
            oG.Clear(Color.WhiteSmoke);
            oG.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
            oG.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
            oG.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
            // Centres the scaled image: the offsets split the unused width and height equally, and
            // both are 0 when the image fills the canvas.
            oG.DrawImage(iSource, new Rectangle((dWidth - sW) / 2, (dHeight - sH) / 2, sW, sH), 0, 0, iSource.Width, iSource.Height, GraphicsUnit.Pixel);

            oG.Dispose();

            //保存图片,设置压缩质量

            System.Drawing.Imaging.EncoderParameters ep = new System.Drawing.Imaging.EncoderParameters();
            // The quality flag (default 90) goes to the JPEG encoder as a single Quality
            // parameter.
            long[] qy = new long[1];
            qy[0] = flag;
            System.Drawing.Imaging.EncoderParameter eParam = new System.Drawing.Imaging.EncoderParameter(System.Drawing.Imaging.Encoder.Quality, qy);
            ep.Param[0] = eParam;
            try
            {
                System.Drawing.Imaging.ImageCodecInfo[] arrayICI = System.Drawing.Imaging.ImageCodecInfo.GetImageEncoders();
                System.Drawing.Imaging.ImageCodecInfo jpegICIinfo = null;
                for (int x = 0; x < arrayICI.Length; x++)
                {
                    // Searches the installed encoders for the one whose FormatDescription is
                    // "JPEG".
                    if (arrayICI[x].FormatDescription.Equals("JPEG"))
                    {
                        jpegICIinfo = arrayICI[x];
                        break;
                    }
                }
                if (jpegICIinfo != null)
                {
                    ob.Save(dFile, jpegICIinfo, ep);
                    //dFile是压缩后的新路径
                    System.IO.FileInfo fi = new System.IO.FileInfo(dFile);
                    // If the result still exceeds size KB, the method calls itself with quality
                    // lowered by 10 and sfsc set to false. Each call starts again from the
                    // original sFile and overwrites dFile, for example at 90, then 80, then 70,
                    // until the file fits. The inner call's result is not used, and this call
                    // returns true.
                    if (fi.Length > 1024 * size)
                    {
                        flag -= 10;
                        CompressImage(sFile, dFile, flag, size, false);
                    }
                }
                else
                {
                    // Without a JPEG encoder, the canvas is saved in the source's format with no
                    // quality setting and no size check.
                    ob.Save(dFile, tFormat);
                }
                return true;
            }
            catch
            {
                // Any failure while choosing the encoder or saving returns false rather than
                // throwing.
                return false;
            }
            finally
            {
                // Both the source image and the canvas are released on every path through the try,
                // including the recursive one.
                iSource.Dispose();
                ob.Dispose();
            }
        }
        #endregion

        #region 导出EXCEL 出库清单
        /// <summary>
        /// 导出EXCEL 出库清单
        /// </summary>
        public static string PrintStockList(UserSession userSession, string TemplatePath, string ExportPath, List<V_WayBillModel> lstWaybill)
        {
            string fileAddress = "";
            string index = "";
            try
            {
                //打开模板路径的文件
                Workbook MyBook = new Workbook(TemplatePath);
                //找到需要打开的sheet1;
                Worksheet MySheet = MyBook.Worksheets[0];

                DataTable dtTemplate = new DataTable();

                // Column order depends on LoginCompany: for one company Marks comes before the
                // waybill number column "do", otherwise after it. Rows are filled by name, so only
                // the sheet column order changes, and a null session takes the second order.
                dtTemplate.Columns.Add("NO", typeof(string));
                if (userSession!=null&&userSession.LoginCompany == "众易航")
                {
                    dtTemplate.Columns.Add("Marks", typeof(string));
                    dtTemplate.Columns.Add("do", typeof(string));
                }
                else
                {
                    dtTemplate.Columns.Add("do", typeof(string));
                    dtTemplate.Columns.Add("Marks", typeof(string));
                }
                dtTemplate.Columns.Add("StorageDate", typeof(string));
                dtTemplate.Columns.Add("GoodsName", typeof(string));
                dtTemplate.Columns.Add("QTY", typeof(string));
                dtTemplate.Columns.Add("Volume", typeof(string));
                dtTemplate.Columns.Add("Weight", typeof(string));
                // The ExpressNo column exists only for a non-null session whose company differs
                // from one particular value. The row fill below checks the same condition, so it
                // never writes to an absent column.
                if (userSession!=null&&userSession.LoginCompany != "蓝翼")
                {
                    dtTemplate.Columns.Add("ExpressNo", typeof(string));
                }
                dtTemplate.Columns.Add("Remarks", typeof(string));
                dtTemplate.Columns.Add("Size", typeof(string));

                for (int count = 0; count < lstWaybill.Count; count++)
                {
                    V_WayBillModel waybill = lstWaybill[count];
                    DataRow tmpRow = dtTemplate.NewRow();
                    // Row numbers start at 1.
                    tmpRow["NO"] = count + 1;
                    tmpRow["do"] = waybill.Number;
                    tmpRow["Marks"] = waybill.Marks;
                    // Keeps the first ten characters; a shorter value throws.
                    tmpRow["StorageDate"] = waybill.StorageDate.Substring(0,10);
                    tmpRow["GoodsName"] = waybill.GoodsName;
                    tmpRow["QTY"] = waybill.QTY;
                    tmpRow["Volume"] = waybill.Volume;
                    tmpRow["Weight"] = waybill.Weight;
                    tmpRow["Remarks"] = waybill.Remarks;
                    if (userSession!=null&&userSession.LoginCompany != "蓝翼")
                        tmpRow["ExpressNo"] = waybill.ExpressNo;
                    index = count.ToString();
                    dtTemplate.Rows.Add(tmpRow);
                }

                // A2 is row index 1, which leaves the template's first row untouched. This list
                // writes no totals.
                MySheet.Cells.ImportDataTable(dtTemplate, false, "A2");
                //文件路径
                string FileName = System.IO.Path.GetFileName(ExportPath);
                string ext = System.IO.Path.GetExtension(ExportPath);
                fileAddress = ExportPath.Replace(ext, ".xlsx");
                MyBook.Save(fileAddress);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return fileAddress;
        }
        #endregion

        #region 导出EXCEL loxl 

        /// <summary>
        /// Writes a compact stock list with six columns (A Marks, B QTY, C Volume, D Weight, E
        /// GoodsName, F Remarks) followed by a totals row.
        /// </summary>
        public static string PrintStockList_XH(UserSession userSession, string TemplatePath, string ExportPath, List<V_WayBillModel> lstWaybill)
        {
            string fileAddress = "";
            string index = "";
            try
            {
                //打开模板路径的文件
                Workbook MyBook = new Workbook(TemplatePath);
                //找到需要打开的sheet1;
                Worksheet MySheet = MyBook.Worksheets[0];

                DataTable dtTemplate = new DataTable();

                dtTemplate.Columns.Add("Marks", typeof(string));
                dtTemplate.Columns.Add("QTY", typeof(string));
                dtTemplate.Columns.Add("Volume", typeof(string));
                dtTemplate.Columns.Add("Weight", typeof(string));
                dtTemplate.Columns.Add("GoodsName", typeof(string));
                dtTemplate.Columns.Add("Remarks", typeof(string));

                //2016/10/9 edit 总件数
                int AllQty = 0;
                //2016/10/9 edit 总体积
                decimal AllVolume = 0;
                decimal AlllWeight = 0;
                for (int count = 0; count < lstWaybill.Count; count++)
                {
                    V_WayBillModel waybill = lstWaybill[count];
                    DataRow tmpRow = dtTemplate.NewRow();
                    tmpRow["Marks"] = waybill.Marks;
                    tmpRow["GoodsName"] = waybill.GoodsName;
                    tmpRow["QTY"] = waybill.QTY;
                    tmpRow["Volume"] = waybill.Volume;
                    tmpRow["Weight"] = waybill.Weight;
                    tmpRow["Remarks"] = waybill.Remarks;
                    // The totals treat missing numbers explicitly as 0.
                    AllQty += !waybill.QTY.HasValue ? 0 : Convert.ToInt32(waybill.QTY);
                    AllVolume += !waybill.Volume.HasValue ? 0 : Convert.ToDecimal(waybill.Volume);
                    AlllWeight += !waybill.Weight.HasValue ? 0 : Convert.ToDecimal(waybill.Weight);

                    dtTemplate.Rows.Add(tmpRow);
                }

                int Length = lstWaybill.Count;
                // A3 is row index 2, so the totals row 2+Count sits right after the data. With 4
                // waybills the data fills rows 2 to 5 and the totals go on row 6.
                MySheet.Cells.ImportDataTable(dtTemplate, false, "A3");

                // The QTY total goes to B, Volume to C and Weight to D, matching the columns
                // above.
                MySheet.Cells[2 + Length, 1].PutValue(AllQty);
                //数量合计
                MySheet.Cells[2 + Length, 3].PutValue(AlllWeight);
                MySheet.Cells[2 + Length, 2].PutValue(AllVolume);//绝对位置


                string FileName = System.IO.Path.GetFileName(ExportPath);
                string ext = System.IO.Path.GetExtension(ExportPath);
                fileAddress = ExportPath.Replace(ext, ".xlsx");
                MyBook.Save(fileAddress);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return fileAddress;
        }
        #endregion

        #region 导出点货出库清单
        /// <summary>
        /// 导出点货出库清单
        /// </summary>
        public static string PrintCountingCabinetList(UserSession userSession, string TemplatePath, string ExportPath, ContainerSendModel containerSendModels)
        {
            string fileAddress = "";
            try
            {
                //打开模板路径的文件
                Workbook MyBook = new Workbook(TemplatePath);
                //找到需要打开的sheet1;
                Worksheet MySheet = MyBook.Worksheets[0];

                // Builds a one-line title in A1 from the inside number, loading date, container
                // number and seal number.
                string Str = string.Format("No:{0}    {1}装柜   柜号:{2}    封号:{3}", containerSendModels.InsideNO, containerSendModels.LoadingDate, containerSendModels.ExternalNO, containerSendModels.TitleNO);
                MySheet.Cells[0, 0].PutValue(Str);

                DataTable dtTemplate = new DataTable();

                dtTemplate.Columns.Add("No", typeof(string));
                dtTemplate.Columns.Add("Number", typeof(string));
                dtTemplate.Columns.Add("ShippingMarksNumber", typeof(string));
                // For two LoginCompany values, GoodsName follows the marks column and Volume sits
                // at index 6; otherwise Volume is at index 3 and GoodsName at 6. QTY stays at
                // index 4 and Weight at 7 in both layouts, and the totals below follow these
                // indexes.
                if (userSession != null && (userSession.LoginCompany == "旭晨" || userSession.LoginCompany == "铭盛")) {
                    dtTemplate.Columns.Add("GoodsName", typeof(string));
                    dtTemplate.Columns.Add("QTY", typeof(string));
                    dtTemplate.Columns.Add("RealityQTY", typeof(string));
                    dtTemplate.Columns.Add("Volume", typeof(string));
                    dtTemplate.Columns.Add("Weight", typeof(string));
                }
                else {
                    dtTemplate.Columns.Add("Volume", typeof(string));
                    dtTemplate.Columns.Add("QTY", typeof(string));
                    dtTemplate.Columns.Add("RealityQTY", typeof(string));
                    dtTemplate.Columns.Add("GoodsName", typeof(string));
                    dtTemplate.Columns.Add("Weight", typeof(string));
                }
                // Remarks and SalerName are added only for a non-null session. With a null session
                // neither column exists, and the row fill skips them under the same test.
                // StorageDate is always the last column.
                if (userSession != null && userSession.LoginCompany != "正欣")
                {
                    dtTemplate.Columns.Add("Remarks", typeof(string));
                    // This condition is true for every company except the first of the two names
                    // checked above, so SalerName is added in all other cases. The row fill
                    // repeats the identical test.
                    if(userSession.LoginCompany != "旭晨" || userSession.LoginCompany == "铭盛")
                    dtTemplate.Columns.Add("SalerName", typeof(string));
                }
                dtTemplate.Columns.Add("StorageDate", typeof(string));

                int Length = 1;
                //总件数
                int AllQty = 0;
                //总体积
                decimal AllVolume = 0;
                decimal AllWeight = 0;
                if (containerSendModels.SendWayBillCollection.Count > 0)
                {
                    for (int count = 0; count < containerSendModels.SendWayBillCollection.Count; count++)
                    {
                        DataRow tmpRow = dtTemplate.NewRow();
                        // Length is still 1 here, so row numbers start at 1.
                        tmpRow["NO"] = count + Length;
                        tmpRow["Number"] = containerSendModels.SendWayBillCollection[count].Number;
                        tmpRow["ShippingMarksNumber"] = containerSendModels.SendWayBillCollection[count].ShippingMarksNumber;
                        tmpRow["StorageDate"] = containerSendModels.SendWayBillCollection[count].StorageDate.Substring(0, 10); 
                        tmpRow["GoodsName"] = containerSendModels.SendWayBillCollection[count].GoodsName;
                        tmpRow["QTY"] = containerSendModels.SendWayBillCollection[count].QTY;
                        // RealityQTY is left blank in every row.
                        tmpRow["RealityQTY"] = "";
                        tmpRow["Volume"] = containerSendModels.SendWayBillCollection[count].Volume;
                        // Weight is shown only when it is above 0, so a missing or zero weight
                        // leaves the cell empty, while the total below still adds it as 0.
                        tmpRow["Weight"] = containerSendModels.SendWayBillCollection[count].Weight > 0 ? containerSendModels.SendWayBillCollection[count].Weight.ToString() : "";

                        if (userSession != null && userSession.LoginCompany != "正欣")
                        {
                            tmpRow["Remarks"] = containerSendModels.SendWayBillCollection[count].Remarks;
                            if (userSession.LoginCompany != "旭晨" || userSession.LoginCompany == "铭盛")
                           tmpRow["SalerName"] = containerSendModels.SendWayBillCollection[count].SalerName;
                        }

                        // Missing values add 0 through the boxed-null conversion.
                        AllQty += Convert.ToInt32(containerSendModels.SendWayBillCollection[count].QTY);
                        AllVolume += Convert.ToDecimal(containerSendModels.SendWayBillCollection[count].Volume);
                        AllWeight += Convert.ToDecimal(containerSendModels.SendWayBillCollection[count].Weight);
                        dtTemplate.Rows.Add(tmpRow);
                    }
                }

                Length = containerSendModels.SendWayBillCollection.Count;
                // A3 is row index 2, so the data fills rows 2 to 1+Count and the totals go on row
                // 3+Count, leaving row 2+Count between them. With 4 waybills the data is on rows 2
                // to 5 and the totals on row 7.
                MySheet.Cells.ImportDataTable(dtTemplate, false, "A3");
                // The totals columns track the layout chosen above: Volume at 6 or 3, QTY at 4 and
                // Weight at 7.
                if (userSession != null && (userSession.LoginCompany == "旭晨" || userSession.LoginCompany == "铭盛"))
                {
                    MySheet.Cells[3 + Length, 6].PutValue(AllVolume);
                    MySheet.Cells[3 + Length, 4].PutValue(AllQty);
                    MySheet.Cells[3 + Length, 7].PutValue(AllWeight);
                }
                else
                {
                    MySheet.Cells[3 + Length, 3].PutValue(AllVolume);
                    MySheet.Cells[3 + Length, 4].PutValue(AllQty);
                    MySheet.Cells[3 + Length, 7].PutValue(AllWeight);
                }
                string FileName = System.IO.Path.GetFileName(ExportPath);
                string ext = System.IO.Path.GetExtension(ExportPath);
                // The returned path is ExportPath with its extension replaced by .xlsx.
                fileAddress = ExportPath.Replace(ext, ".xlsx");
                MyBook.Save(fileAddress);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return fileAddress;
        }
        #endregion
        #region 导出点货出库清单
        #endregion
    }
}
