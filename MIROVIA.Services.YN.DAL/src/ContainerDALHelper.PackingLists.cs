/*
 * Builds container and packing-list export files from waybill data in SQL Server, and records
 * per-customer container exports. Each public export method checks its selection, then runs one
 * header query through Dapper. It then runs one detail query per header row on the same connection
 * and attaches those rows to the header model. The filled models and a template path go to
 * ExcelHeper, which writes the file into a folder under the configured export directory. After a
 * file path comes back, the customer packing list calls UpdateContainerExportCount, which updates
 * or inserts the T_BD_CONTAINER_EXPORT row for that customer and container.
 */
using Aspose.Cells;
using Dapper;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using MIROVIA.Services.YN.Library;
using MIROVIA.Services.YN.Model;

namespace MIROVIA.Services.YN.DAL
{
    public partial class ContainerDALHelper
    {


        /// <summary>
        /// 导出SendList柜汇总
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="insideNOCollectionModel"></param>
        /// <returns></returns>
        public static string ExportSendListSummary(UserSession userSession, InsideNOCollectionModel insideNOCollectionModel)
        {
           
            // Holds the name of the last workbook written and stays empty when no container
            // matches, so an empty result means nothing was exported. The where text starts at 1=1
            // so the container filter can be appended with a leading and.
            string resultFileName = "";
            string where = " 1=1 ";
            try
            {
                // Rejects a null model or an empty InsideNOCollection before any connection opens.
                // Count is read directly, so the collection itself must be non-null.
                if(insideNOCollectionModel == null || !(insideNOCollectionModel.InsideNOCollection.Count > 0))
                {
                    throw new Exception("请至少选择一个柜子！");
                }

                where += "and d.InsideNO in @InsideNOCollection";

                

                List<ContainerSendModel> containerSendModelCollection = new List<ContainerSendModel>();

                // One connection serves the container query and every per-container waybill query.
                // It is never opened here, so Dapper opens and closes it around each call.
                using (var dBConn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // Returns one row per distinct container among the selected inside numbers.
                    // The group by collapses the repeated rows that the waybill joins produce, and
                    // listing d.InsideNO twice does not change the grouping.
                    string strSql = string.Format(
                        @"select d.InsideNO,d.ExternalNO,d.TitleNO,d.EstimatedArrivalDate, d.ExpectedDeliveryDate,
                                       d.InsideNO ,d.CreateDate 
                                         from V_SAL_WayBill a  
                                         left join V_SAL_ContrainerEntry c on a.Id =c.BillId  
                                         left join V_SAL_Container d on c.ContainerId=d.Id 
                                         where {0}  group by d.InsideNO,d.ExternalNO,d.TitleNO,d.EstimatedArrivalDate, d.ExpectedDeliveryDate
                                        ,d.InsideNO ,d.CreateDate ;",
                        where);

                    // Dapper expands the list bound to @InsideNOCollection into one parameter per
                    // element, so the in clause receives every selected inside number.
                    containerSendModelCollection= dBConn.Query<ContainerSendModel>(strSql, new { InsideNOCollection = insideNOCollectionModel.InsideNOCollection }).ToList();
                    // Paths are built and files written only when at least one container matched;
                    // otherwise the method returns the empty name.
                    if (containerSendModelCollection != null && containerSendModelCollection.Count > 0)
                    {
                        // The output folder and the summary template are both fixed subpaths of
                        // the configured export directory, joined with a backslash.
                        string _FileCompleteDiectoryPath = ConfigHelper.GetConfigValue(ConfigKey.ExportFilePath);
                        string exportPath = string.Format("{0}\\{1}", _FileCompleteDiectoryPath, ExportFilePath.ExportPath);
                        string templatePath = string.Format("{0}\\{1}", _FileCompleteDiectoryPath, ExportFilePath.SendListSummaryTemplate);

                        // Runs on the export directory, with the argument 5, before this call
                        // writes its workbooks into it.
                        FileHelper.DeleteSpecialDirectoryData(exportPath, 5);

                        // Each container gets its own workbook, and the loop reuses strSql and the
                        // same connection.
                        for(int j = 0; j<containerSendModelCollection.Count; j++)
                        {
                            containerSendModelCollection[j].SendWayBillCollection = new List<SendWaybillModel>();

                            // The derived table b totals quantity, weight and volume from
                            // T_SAL_CONTAINER_W per waybill and container. Joining it on both a.Id
                            // and d.Id keeps only the share loaded into this container. Rows are
                            // ordered by entry serial number, then by waybill number.
                            // string.Format with an empty argument leaves the text unchanged
                            // because it has no placeholder.
                            strSql = string.Format(
                                @"select 
                                        d.InsideNO  ,a.Marks as ShippingMarksNumber,a.Address+','+a.Tel+'('+a.Consignees+')' as ShipAddress,a.Tel as ShipToTel,a.Postcode,a.Consignees as ShipToContact,a.CustomerName,
                                        a.GoodsName,a.Remarks,b.Weight,b.QTY,b.Volume,a.Number
                                         from V_SAL_WayBill a  
                                         left join V_SAL_ContrainerEntry c on a.Id =c.BillId  
                                         left join V_SAL_Container d on c.ContainerId=d.Id 
                                         left join (select FWAYBILLID,sum(FQTY) as QTY,sum(FWeight)as Weight,sum(FVOLUME) AS Volume,FCONTAINERID
                            from T_SAL_CONTAINER_W  group by FWAYBILLID,FCONTAINERID) as b on b.FWAYBILLID=a.Id and b.FCONTAINERID=d.Id
                                         where d.InsideNO=@InsideNO group by a.GoodsName,a.Remarks,b.Weight,b.QTY,b.Volume,a.Number,
										 d.InsideNO  ,a.Marks ,a.Address,a.Tel,a.Postcode,a.Consignees ,a.CustomerName ,c.SerialNumber order by c.SerialNumber,a.Number "
                               ,"");

                            // The container's inside number is bound to @InsideNO, so each query
                            // returns only that container's waybill lines.
                            containerSendModelCollection[j].SendWayBillCollection = dBConn.Query<SendWaybillModel>(strSql, new {  InsideNO = containerSendModelCollection[j].InsideNO }).ToList();

                            // The name is InsideNO_ExternalNO.xlsx after RemoveSpecialCharacter
                            // cleans both parts. For example, inside number C01 and external
                            // number E9 give C01_E9.xlsx if the cleaner leaves them unchanged.
                            // Each pass overwrites resultFileName, so only the last container's
                            // name is returned.
                            resultFileName = ExcelHeper.RemoveSpecialCharacter(containerSendModelCollection[j].InsideNO) +
                            "_" + string.Format("{0}.xlsx", ExcelHeper.RemoveSpecialCharacter(containerSendModelCollection[j].ExternalNO));
                            // ExcelHeper fills the template with the container and its waybill
                            // lines and writes the workbook under the export folder. The path it
                            // returns is not used further.
                            string fileExportPath = ExcelHeper.ExportSendListSummary(userSession, templatePath,
                                string.Format("{0}\\{1}", exportPath, resultFileName), 
                                containerSendModelCollection[j]);

                        }
                    }
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }



            // Returns the file name only, not the full path.
            return resultFileName;

        }



        /// <summary>
        /// 打印Packng List柜汇总
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="insideNOCollectionModel"></param>
        /// <returns></returns>
        public static string PrintPacklingList(UserSession userSession, InsideNOCollectionModel insideNOCollectionModel)
        {

            // As in the summary export, only the file name is returned, and the where text starts
            // at 1=1 so the waybill filter can be appended.
            string resultFileName = "";
            string where = " 1=1 ";
            try
            {
                // Requires a non-null model with at least one waybill number, because this method
                // filters by waybill numbers only.
                if (insideNOCollectionModel == null || !(insideNOCollectionModel.WayBillNumberCollection.Count > 0))
                {
                    throw new Exception("请至少选择一个运单！");
                }

                where += "and sw.FNUMBER in @WayBillNumberCollection";



                List<PrintPacklingWaybill> printPacklingWaybillCollection = new List<PrintPacklingWaybill>();

                using (var dBConn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // Returns one header row per waybill and container link, since the left join
                    // to T_SAL_CONTAINER_W can match several rows for one waybill. A waybill with
                    // no link still returns a row, with null container fields. RulesName joins PL,
                    // the customer number, the inside number, the storage month and year in
                    // English MMMyyyy form, and the company short name with hyphens. isnull turns
                    // a missing customer number, inside number or short name into an empty part.
                    string strSql = string.Format(
                            @"select sw.FNUMBER as Number, sw.FMARKS as Marks, sw.FSTORAGEDATE as  StorageDate			
                                    , sw.FSUPPLIER as Supplier , sw.FEXPRESSNO as ExpressNo ,sw.FINVOICENO as InvoiceNo
                                    --,'INV-' + isnull(sw.FMARKS,'')+'-'+isnull(sc.FInsideNO,'')+'-'+FORMAT(sw.FStorageDate,'MMMyyyy','en-Us')+'-'+isnull(bcp.FSHORTNAME,'') InvoiceNo
		                            , sc.FINSIDENO as InsideNo, sc.FLOADINGDATE as LoadingDate
		                            , sc.FESTIMATEDARRIVALDATE as EstimatedArrivalDate
									, bp.CompanyName,bp.CompanyEnName,  bp.CompanyLogo
                                    , 'PL-' + isnull(bc.FNumber,'')+'-'+isnull(sc.FInsideNO,'')+'-'+FORMAT(sw.FStorageDate,'MMMyyyy','en-Us')+'-'+isnull(bcp.FSHORTNAME,'') RulesName
		                            from T_SAL_WAYBILL sw 
		                            LEFT JOIN T_SAL_CONTAINER_W scw on scw.FWAYBILLID = sw.FID
		                            LEFT JOIN T_SAL_CONTAINER sc on sc.FID=scw.FCONTAINERID
									LEFT JOIN V_BD_PeersInfo bp on sw.FCOMPANYID = bp.CompanyId
                                    LEFT JOIN T_BD_COMPANY bcp on bcp.FID = sw.FCOMPANYID
                                    left join T_BD_CUSTOMER bc on bc.FID=sw.FCUSTOMERID
		                            where {0}", where);
                    // The waybill numbers are bound to @WayBillNumberCollection, which Dapper
                    // expands into one parameter per number.
                    printPacklingWaybillCollection = Dapper.SqlMapper.Query<PrintPacklingWaybill>(dBConn, strSql, new { WayBillNumberCollection = insideNOCollectionModel.WayBillNumberCollection }).ToList();

                    // With no matching rows the else branch throws, so an empty result never
                    // produces a file.
                    if (printPacklingWaybillCollection != null && printPacklingWaybillCollection.Count > 0)
                    {
                        
                        // Packing lists use their own template but share the export folder with
                        // the summary export.
                        string _FileCompleteDiectoryPath = ConfigHelper.GetConfigValue(ConfigKey.ExportFilePath);
                        string exportPath = string.Format("{0}\\{1}", _FileCompleteDiectoryPath, ExportFilePath.ExportPath);
                        string templatePath = string.Format("{0}\\{1}", _FileCompleteDiectoryPath, ExportFilePath.PrintPacklingListTemplate);

                        FileHelper.DeleteSpecialDirectoryData(exportPath, 5);

                        // Each header row receives its own item list from a second query.
                        for (int j = 0; j < printPacklingWaybillCollection.Count; j++)
                        {
                            printPacklingWaybillCollection[j].printPacklingWaybill_V = new List<PrintPacklingWaybill_V>();

                            // Loads the item lines of one waybill from T_SAL_WAYBILL_V, together
                            // with the container's inside number. The join to T_SAL_CONTAINER_W
                            // has no container filter, so each item repeats once per link row of
                            // the waybill. The Number given to string.Format has no placeholder to
                            // fill; the value reaches SQL only through @Number.
                            strSql = string.Format(@"select sc.FINSIDENO as InsideNO, sw.FNUMBER as Number, sw.FMARKS as Marks, swv.FGOODSNAME as GoodsName 
                            ,swv.FGOODSENNAME as GoodsEnName
		                    , swv.FPICTURE as Picture, swv.FGOODSMODEL as GoodsModel ,swv.FPCS as PCS ,swv.FQTY as QTY ,swv.FTOTALQTY as TotalQTY
		                    , swv.FPRICE as Price , swv.FAMOUNT as Amount, swv.FLENGTH as Length ,swv.FWIDTH as Width, swv.FHEIGHT as Height
		                    , swv.FVOLUME as Volume, swv.FUNITWEIGHT as UnitWeight, swv.FWEIGHT as Weight, swv.FBOXNO as BoxNo
		                    , sw.FSTORAGEDATE as  StorageDate, sw.FSUPPLIER as Supplier	, sw.FEXPRESSNO as ExpressNo			
                            , swv.FPACKAGINGTYPE as PackagingType, swv.FCNGOODSNATUREID as CNGoodsNatureName	
                            , swv.FIDNGOODSNATUREID as IDNGoodsNatureName , swv.FREMARKS as Remarks			
		                    from T_SAL_WAYBILL sw 
		                    LEFT JOIN T_SAL_CONTAINER_W scw on scw.FWAYBILLID = sw.FID
		                    LEFT JOIN T_SAL_CONTAINER sc on sc.FID=scw.FCONTAINERID
		                    LEFT JOIN T_SAL_WAYBILL_V swv on swv.FWAYBILLID = sw.FID
		                    where sw.FNUMBER = @Number"
                                , printPacklingWaybillCollection[j].Number);

                            // Header rows that share a waybill number, one per container link,
                            // each run this query and get the same item list.
                            printPacklingWaybillCollection[j].printPacklingWaybill_V = Dapper.SqlMapper.Query<PrintPacklingWaybill_V>(dBConn, strSql, new { Number = printPacklingWaybillCollection[j].Number }).ToList();
                        }
                        




                        if (printPacklingWaybillCollection.Count > 0)
                        {
                            // The file name comes from the first header row only. Backslashes and
                            // forward slashes become hyphens so the name holds no path separators;
                            // for example, PL-C1/A-N5 becomes PL-C1-A-N5.
                            string str = printPacklingWaybillCollection[0].RulesName.Replace(@"\", "-").Replace("/", "-");
                            // A null Suffix gives .pdf, and any other value is appended as given,
                            // so PL-C1-A-N5 with suffix .xlsx becomes PL-C1-A-N5.xlsx.
                            resultFileName = str + (insideNOCollectionModel.Suffix == null ? ".pdf" : insideNOCollectionModel.Suffix);

                            bool exportFlag = false;
                            string fileExportPath = "";
                            // The full path goes through GetExportFilePath, which throws if the
                            // name would resolve outside the export folder. exportFlag is passed
                            // as false, and the returned path is kept only in a local.
                            fileExportPath = ExcelHeper.PrintPacklingList(userSession, templatePath, GetExportFilePath(exportPath, resultFileName), printPacklingWaybillCollection, exportFlag);
                        }
                        else
                        {
                            throw new Exception(string.Format("{0}未选择任何运单，不能打印清单！！", insideNOCollectionModel.InsideNO != null ? insideNOCollectionModel.InsideNO : ""));
                        }
                       
                    }
                    else
                    {
                        // Reached when the header query returns no rows. The message starts with
                        // the model's InsideNO, or with nothing when it is null.
                        throw new Exception(string.Format("{0}等柜未选择任何运单，不能打印清单！！", insideNOCollectionModel.InsideNO != null ? insideNOCollectionModel.InsideNO : ""));
                    }

                }

            }
            catch (Exception ex)
            {
                throw ex;
            }



            // Returns the file name, not the full path.
            return resultFileName;

        }


        

        /// <summary>
        /// 按客户打印Packng List柜汇总
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="insideNOCollectionModel"></param>
        /// <returns></returns>
        public static string PrintPacklingListByCustomer(UserSession userSession, InsideNOCollectionModel insideNOCollectionModel)
        {
            string resultFileName = "";
            string where = " 1=1 ";

            try
            {
                // Both CustomerId and ContainerId must be positive. Unlike the other exports, the
                // selection here is one customer in one container rather than a list.
                if (insideNOCollectionModel == null || !(insideNOCollectionModel.CustomerId > 0) || !(insideNOCollectionModel.ContainerId > 0))
                {
                    throw new Exception("请选择一条数据导出！");
                }

                where += string.Format("and sw.FCUSTOMERID = {0} and sc.FID={1}"
                    , insideNOCollectionModel.CustomerId
                    ,insideNOCollectionModel.ContainerId);

                List<PrintPacklingWaybill> printPacklingWaybillCollection = new List<PrintPacklingWaybill>();

                using (var dBConn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // The header query is the same as in PrintPacklingList but filtered on the
                    // customer and container ids. Those ids are formatted into the where text as
                    // numbers, so the query returns that customer's waybills in that container.
                    string strSql = string.Format(@"select sw.FNUMBER as Number, sw.FMARKS as Marks, sw.FSTORAGEDATE as  StorageDate			
                                    , sw.FSUPPLIER as Supplier , sw.FEXPRESSNO as ExpressNo ,sw.FINVOICENO as InvoiceNo
                                    --,'INV-' + isnull(sw.FMARKS,'')+'-'+isnull(sc.FInsideNO,'')+'-'+FORMAT(sw.FStorageDate,'MMMyyyy','en-Us')+'-'+isnull(bcp.FSHORTNAME,'') InvoiceNo
		                            , sc.FINSIDENO as InsideNo, sc.FLOADINGDATE as LoadingDate
		                            , sc.FESTIMATEDARRIVALDATE as EstimatedArrivalDate
									, bp.CompanyName,bp.CompanyEnName,  bp.CompanyLogo
                                    , 'PL-' + isnull(bc.FNumber,'')+'-'+isnull(sc.FInsideNO,'')+'-'+FORMAT(sw.FStorageDate,'MMMyyyy','en-Us')+'-'+isnull(bcp.FSHORTNAME,'') RulesName
		                            from T_SAL_WAYBILL sw 
		                            LEFT JOIN T_SAL_CONTAINER_W scw on scw.FWAYBILLID = sw.FID
		                            LEFT JOIN T_SAL_CONTAINER sc on sc.FID=scw.FCONTAINERID
									LEFT JOIN V_BD_PeersInfo bp on sw.FCOMPANYID = bp.CompanyId
                                    LEFT JOIN T_BD_COMPANY bcp on bcp.FID = sw.FCOMPANYID
                                    left join T_BD_CUSTOMER bc on bc.FID=sw.FCUSTOMERID
		                            where {0}", where);
                    // No parameter object is passed, because the filter values are already in the
                    // SQL text.
                    printPacklingWaybillCollection = Dapper.SqlMapper.Query<PrintPacklingWaybill>(dBConn, strSql).ToList();

                    if (printPacklingWaybillCollection != null && printPacklingWaybillCollection.Count > 0)
                    {
                        string _FileCompleteDiectoryPath = ConfigHelper.GetConfigValue(ConfigKey.ExportFilePath);
                        string exportPath = string.Format("{0}\\{1}", _FileCompleteDiectoryPath, ExportFilePath.ExportPath);
                        string templatePath = string.Format("{0}\\{1}", _FileCompleteDiectoryPath, ExportFilePath.PrintPacklingListTemplate);

                        FileHelper.DeleteSpecialDirectoryData(exportPath, 5);

                        for (int j = 0; j < printPacklingWaybillCollection.Count; j++)
                        {
                            printPacklingWaybillCollection[j].printPacklingWaybill_V = new List<PrintPacklingWaybill_V>();

                            // Differs from PrintPacklingList's item query in the container join. A
                            // distinct derived table collapses repeated waybill and container
                            // pairs, and the join also requires the selected container. As a
                            // result, items are not repeated per link, and InsideNO comes only
                            // from that container. Because it is a left join, a waybill with no
                            // link to that container still returns its items, with a null
                            // InsideNO.
                            strSql = string.Format(@"select sc.FINSIDENO as InsideNO, sw.FNUMBER as Number, sw.FMARKS as Marks, swv.FGOODSNAME as GoodsName ,swv.FGOODSENNAME as GoodsEnName
		                    , swv.FPICTURE as Picture, swv.FGOODSMODEL as GoodsModel ,swv.FPCS as PCS ,swv.FQTY as QTY ,swv.FTOTALQTY as TotalQTY
		                    , swv.FPRICE as Price , swv.FAMOUNT as Amount, swv.FLENGTH as Length ,swv.FWIDTH as Width, swv.FHEIGHT as Height
		                    , swv.FVOLUME as Volume, swv.FUNITWEIGHT as UnitWeight, swv.FWEIGHT as Weight, swv.FBOXNO as BoxNo
		                    , sw.FSTORAGEDATE as  StorageDate, sw.FSUPPLIER as Supplier	, sw.FEXPRESSNO as ExpressNo			
                            , swv.FPACKAGINGTYPE as PackagingType, swv.FCNGOODSNATUREID as CNGoodsNatureName	
                            , swv.FIDNGOODSNATUREID as IDNGoodsNatureName , swv.FREMARKS as Remarks			
		                    from T_SAL_WAYBILL sw 
		                    LEFT JOIN (select distinct FWAYBILLID, FCONTAINERID from T_SAL_CONTAINER_W) scw on scw.FWAYBILLID = sw.FID and scw.FCONTAINERID = @ContainerId
		                    LEFT JOIN T_SAL_CONTAINER sc on sc.FID=scw.FCONTAINERID
		                    LEFT JOIN T_SAL_WAYBILL_V swv on swv.FWAYBILLID = sw.FID
		                    where sw.FNUMBER = @Number"
                                , printPacklingWaybillCollection[j].Number);

                            // Binds both the waybill number and the selected container id; the
                            // string.Format argument again has no placeholder to fill.
                            printPacklingWaybillCollection[j].printPacklingWaybill_V = Dapper.SqlMapper.Query<PrintPacklingWaybill_V>(dBConn, strSql, new { Number = printPacklingWaybillCollection[j].Number, ContainerId = insideNOCollectionModel.ContainerId }).ToList();

                            
                        }

                        if (printPacklingWaybillCollection.Count > 0)
                        {
                            // Follows the same naming rule as PrintPacklingList: the first row's
                            // RulesName with slashes turned into hyphens, plus Suffix or .pdf.
                            string str = printPacklingWaybillCollection[0].RulesName.Replace(@"\", "-").Replace("/", "-");
                            resultFileName = str + (insideNOCollectionModel.Suffix == null ? ".pdf" : insideNOCollectionModel.Suffix);

                            bool exportFlag = false;
                            string fileExportPath = "";
                            fileExportPath = ExcelHeper.PrintPacklingList(userSession, templatePath, GetExportFilePath(exportPath, resultFileName), printPacklingWaybillCollection, exportFlag);
                            // The export is recorded only when ExcelHeper returns a non-empty
                            // path.
                            if (!string.IsNullOrEmpty(fileExportPath))
                            {
                                var customerInvoice = new CustomerInvoiceInfo();
                                customerInvoice.ContainerId = insideNOCollectionModel.ContainerId;
                                customerInvoice.CustomerId = insideNOCollectionModel.CustomerId;
                                // The record for this customer and container is written with
                                // IsExportContainer set to 1, and UpdateContainerExportCount
                                // either updates the existing row or inserts one.
                                customerInvoice.IsExportContainer = "1";
                                UpdateContainerExportCount(customerInvoice);
                            }
                        }
                        else
                        {
                            throw new Exception(string.Format("{0}未选择任何运单，不能打印清单！！", insideNOCollectionModel.InsideNO != null ? insideNOCollectionModel.InsideNO : ""));
                        }
                        
                    }
                    else
                    {
                        // As in PrintPacklingList, finding no waybills for the customer and
                        // container throws instead of writing a file.
                        throw new Exception(string.Format("{0}等柜未选择任何运单，不能打印清单！！", insideNOCollectionModel.InsideNO != null ? insideNOCollectionModel.InsideNO : ""));
                    }

                }

            }
            catch (Exception ex)
            {
                throw ex;
            }

            return resultFileName;

        }

        /// <summary>
        /// 拼接导出文件路径，并确保其位于导出目录之内
        /// </summary>
        private static string GetExportFilePath(string exportPath, string fileName)
        {
            // Builds the path the same way the callers do, with a backslash between folder and
            // name.
            string filePath = string.Format("{0}\\{1}", exportPath, fileName);
            // The base is normalized and given exactly one trailing separator. Without it, a
            // sibling folder whose name merely starts with the export folder's name would pass the
            // prefix test; for example, base D:\out\exp\ does not prefix D:\out\exp2\a.pdf.
            string baseFullPath = System.IO.Path.GetFullPath(exportPath).TrimEnd('\\', '/') + "\\";
            // GetFullPath resolves . and .. segments. For example, the name ..\x.pdf under
            // D:\out\exp resolves to D:\out\x.pdf, which the check below rejects.
            string fileFullPath = System.IO.Path.GetFullPath(filePath);
            // The comparison ignores case, in line with Windows path matching.
            if (!fileFullPath.StartsWith(baseFullPath, StringComparison.OrdinalIgnoreCase))
            {
                throw new Exception("导出文件名无效！");
            }
            // Returns the combined path as built, not the normalized one.
            return filePath;
        }

        /// <summary>
        /// 导出/打印柜导出记录
        /// </summary>
        /// <param name="customerInvoice"></param>
        /// <returns></returns>
        public static bool UpdateContainerExportCount(CustomerInvoiceInfo customerInvoice)
        {
            // Becomes true only when an insert affects at least one row; the update branch leaves
            // it false.
            bool resultFlag = false;
            try
            {
                // Both ids must be positive because together they locate the single export row for
                // a customer and container.
                if (customerInvoice == null || !(customerInvoice.CustomerId > 0) || !(customerInvoice.ContainerId > 0))
                {
                    throw new Exception("请传入导出数据的客户和柜子！");
                }
                using (var dBConn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    string strSql = "";
                    // Opened explicitly so the lookup and the following update or insert run on
                    // the same open connection.
                    if (dBConn.State == System.Data.ConnectionState.Closed) dBConn.Open();
                    //先查询主键
                    strSql = string.Format(
                        @"select FID Id from  T_BD_CONTAINER_EXPORT where FCUSTOMERID=@CustomerId and FCONTAINERID=@ContainerId"
                        );
                    // Dapper binds @CustomerId and @ContainerId from the properties of
                    // customerInvoice. FirstOrDefault yields 0 when no row exists, which selects
                    // the insert branch; if several rows match, the first one returned is used.
                    long billId = Dapper.SqlMapper.Query<long>(dBConn, strSql, customerInvoice).FirstOrDefault();
                    // The found key, or 0, is stored on the object before GetSearchFormate builds
                    // its field lists from it and before the object is passed as the parameters of
                    // the write.
                    customerInvoice.Id = billId;
                    SearchFormateModel searchFormateModel = CommonFunctionHelper.GetSearchFormate(customerInvoice);
                    // A null result from GetSearchFormate stops the write before any SQL runs.
                    if (searchFormateModel == null)
                        throw new Exception("更新内容不能为空！");
                    if (billId > 0)//更新
                    {
                        // An update without a key clause is refused, because the where text comes
                        // only from PKField.
                        if (string.IsNullOrWhiteSpace(searchFormateModel.PKField))
                            throw new Exception("更新时不能没有主键！");
                        // The set and where clauses are spliced in from searchFormateModel, and
                        // Dapper binds any parameters they name from customerInvoice's properties,
                        // including the Id set above.
                        strSql = string.Format(
                           @"Update T_BD_CONTAINER_EXPORT set {0}  where  {1};",
                           searchFormateModel.UpdateField,
                           searchFormateModel.PKField);
                        Dapper.SqlMapper.Execute(dBConn, strSql, customerInvoice);
                    }
                    else//插入
                    {
                        // INTO is optional in T-SQL, so this insert form is valid, with the column
                        // and value lists taken from InsertField and InsertValue.
                        strSql = string.Format(
                         @"insert T_BD_CONTAINER_EXPORT {0} values {1};",
                         searchFormateModel.InsertField,
                         searchFormateModel.InsertValue);
                        int executeRowCount = Dapper.SqlMapper.Execute(dBConn, strSql, customerInvoice);
                        resultFlag = executeRowCount > 0 ? true : false;
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return resultFlag;
        }


    }
}
