/*
 * Builds Excel exports from container and waybill data: one commercial invoice for the rows that
 * match a container, customer, waybill or invoice filter, and a cabinet list per container in
 * three variants. Each method queries SQL Server through Dapper on a single connection and builds
 * the export folder and template paths from the configured export root. It passes the export
 * folder to FileHelper.DeleteSpecialDirectoryData, hands the models to an ExcelHeper method, and
 * returns only the generated file name, without its folder. The invoice export also marks a
 * container and customer as exported through UpdateContainerExportCount once a file path comes
 * back. The cabinet list methods first load container headers for the selected inside numbers,
 * then run one detail query per container and write one workbook for each; an empty result at
 * either level throws and ends the run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Data.SqlClient;
using Dapper;
using MIROVIA.Services.YN.Model;
using MIROVIA.Services.YN.Library;
using log4net;

namespace MIROVIA.Services.YN.DAL
{
	public partial class ContainerDALHelper
    {
        /// <summary>
        /// 导出商业发票
        /// </summary>
        public static string ExportCommercialInvoiceList(UserSession userSession, WaybillReceivableModel waybillReceivableModel)
        {
            // Stays empty until rows are found; the caller receives just this name, while the full
            // path is used only to decide whether to update the export status.
            string fileName = "";

            try
            {

                ExportStatementModel exportStatement = new ExportStatementModel();
                List<ExportStatementItemModel> exportStatementItemInfo = new List<ExportStatementItemModel>();

                // The constant true condition lets every optional filter below be appended with a
                // leading "and"; with no filters set, the query covers every container row.
                string whereSql = " 1=1 ";
                // Each id filter applies only when it has a value greater than zero, so null, zero
                // or negative ids leave that column unfiltered; the numeric value is formatted
                // straight into the SQL text.
                if (waybillReceivableModel.ContainerId != null && waybillReceivableModel.ContainerId > 0)
                {
                    whereSql += string.Format(" and sc.FID={0}", waybillReceivableModel.ContainerId);
                }
                if (waybillReceivableModel.CustomerId != null && waybillReceivableModel.CustomerId > 0)
                {
                    whereSql += string.Format(" and bc.FID={0}", waybillReceivableModel.CustomerId);
                }
                if (waybillReceivableModel.WaybillId != null && waybillReceivableModel.WaybillId > 0)
                {
                    whereSql += string.Format(" and sw.FID={0}", waybillReceivableModel.WaybillId);
                }
                // The invoice number is the only filter that goes in as a named parameter: Dapper
                // binds @InvoiceNo from the property of the same name on waybillReceivableModel,
                // which is passed as the parameter object below.
                if (!string.IsNullOrWhiteSpace(waybillReceivableModel.InvoiceNo))
                {
                    whereSql += " and sw.FInvoiceNo=@InvoiceNo";
                }

                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    string sql = "";

                    // Starts from containers and left-joins waybills, receivables, statements,
                    // volume lines, lookup tables, customer, company view and both currencies;
                    // FORMAT with the en-US culture gives day, English month abbreviation and
                    // four-digit year run together, style 20 gives the canonical date-time text,
                    // and a missing account period code becomes '0'. The sort puts the highest
                    // container id first, and within it the highest invoice number.
                    sql = string.Format(@"select sc.FID ContainerId, ast.FCURRENCYID as CurrencyId,bc.FId CustomerId,bc.FNAME as CustomerName,ast.FNumber StatementNumber
					,ar.FNUMBER as Number_r ,ar.FWAYBILLID as WayBillId ,arv.FPACKAGINGID as PackagingId_r
                    ,ar.FUNITPRICE as UnitPrice , ar.FCHARGEQUANTITY as ChargeQuantity,t20.FNAME as ExpenseTypeName
                    ,ar.FExchangeRate ExchangeRate,ar.FBaseCurrencyAmount BaseCurrencyAmount ,FORMAT(ar.FAUDITDATE,'ddMMMyyyy','en-Us') AuditDate                     
					,sw.FNUMBER as Number_w, sw.FMARKS as Marks, ar.FAMOUNT as Freight,  ar.FREMARKS as Remarks
                    ,Convert(nvarchar,ast.FCREATEDATE,20) CreateDate,isnull(bsa.FCODE,'0') AccountPeriod,sw.FINVOICENO as InvoiceNo
                    ,FORMAT(ast.FCREATEDATE,'ddMMMyyyy','en-Us') AS EnglishDate,bc.FCOMPANY CompanyId,bc.FPAYMENTMETHOD PaymentMethod,bc.FStarLabel StarLabel
					--,b.FGOODSNAME as GoodsName,b.FGOODSENNAME as GoodsEnName
					,bp.CompanyName,bp.CompanyEnName,bp.CompanyLogo
                    ,arv.FQTY AS PackagingIdCount,arv.FAMOUNT AS Amount
					,arv.FGOODSNAME GoodsNames
					,arv.FGOODSENNAME AS GoodsEnNames
                    ,t7.FNUMBER AS IdnGoodsNatureName
					,arv.FVOLUME AS TotalVolume,arv.FWEIGHT AS TotalWeight
                    ,sc.FINSIDENO as InsideNo ,t6.FNAME as ShippingChannelName
                    ,bc.FCURRENCYID CustomerCurrencyId,bcc.FNUMBER CustomerCurrencyNumber,bcr.FNUMBER CurrencyNumber
					from  T_SAL_CONTAINER sc
					left join T_SAL_CONTAINER_W scw on scw.FCONTAINERID = sc.FID
					left join T_SAL_WAYBILL sw on  sw.FID = scw.FWAYBILLID
					left join T_AR_RECEIVABLE ar on sw.FID = ar.FWAYBILLID
					left join T_AR_STATEMENTRECEIVABLE astr on astr.FRECEIVABLEID = ar.FID
					left join T_AR_STATEMENT ast on astr.FSTATEMENTID=ast.FID
					left join T_AR_RECEIVABLE_VOLUME arv on arv.FId=ar.FVOLUMEID
                    left join T_BD_SUPPORTINFO t6 on sw.FSHIPPINGCHANNELID=t6.FID
					left join T_BD_SUPPORTINFO t7 on arv.FIDNGOODSNATUREID=t7.FID
                    left join T_BD_SUPPORTINFO t20 on t20.FID = ar.FExpenseTypeId 
                    left join T_BD_CUSTOMER bc on bc.FID = sw.FCUSTOMERID
                    left join T_BD_SUPPORTINFO bsa on bc.FAccountPeriodId=bsa.FID
                    LEFT JOIN V_BD_PeersInfo bp on bc.FCOMPANY = bp.CompanyId
                    left join T_BD_CURRENCY bcr on ar.FCURRENCYID = bcr.FID --应付币别
                    left join T_BD_CURRENCY bcc on bc.FCURRENCYID = bcc.FID --客户币别
					where {0}
										
					order by sc.FID desc ,sw.FINVOICENO desc,ar.FExpenseTypeId  asc", whereSql);
                    // Dapper opens the closed connection for the query and maps each column alias
                    // onto the ExportStatementItemModel property with the same name.
                    exportStatementItemInfo = conn.Query<ExportStatementItemModel>(sql, waybillReceivableModel).ToList(); ;
                    if (exportStatementItemInfo.Count > 0)
                    {
                        // Both paths sit under the configured export root, joined with a
                        // backslash: one is the output folder and one is the commercial invoice
                        // template.
                        string exportFilePath = ConfigHelper.GetConfigValue(ConfigKey.ExportFilePath);

                        string exportFilePathForder = string.Format(@"{0}\{1}", exportFilePath, ExportFilePath.ExportPath);
                        string templateFilePath = string.Format(@"{0}\{1}", exportFilePath, ExportFilePath.CommercialInvoiceListTemplate);
                        // Runs before the workbook is written, so whatever it removes from the
                        // export folder cannot include this call's output.
                        FileHelper.DeleteSpecialDirectoryData(exportFilePathForder, 5);

                        string completeFilePath = "";

                        // Because of the sort order, the first row belongs to the highest
                        // container id; its invoice number names the file, and a blank or
                        // whitespace value falls back to "INV", giving "INV.xlsx".
                        string invoiceNo = string.IsNullOrWhiteSpace(exportStatementItemInfo[0].InvoiceNo) ? "INV" : exportStatementItemInfo[0].InvoiceNo;

                        // The invoice number is passed through RemoveSpecialCharacter before it
                        // becomes part of a file path.
                        invoiceNo = ExcelHeper.RemoveSpecialCharacter(invoiceNo);
                        fileName = string.Format("{0}.xlsx", invoiceNo);
                        // All rows go to the exporter together in one ExportStatementModel, so a
                        // multi-container result still produces a single workbook.
                        exportStatement.statementItemItemModel = exportStatementItemInfo;
                        // Logs the serialized model before the export; the line after the export
                        // adds the returned path, so the pair shows whether the exporter produced
                        // a file.
                        logger.Info(DateTime.Now.ToString() + ",导出发票参数：" + StringUtils.JsonToString(exportStatement));
                        completeFilePath = ExcelHeper.ExportCommercialInvoiceList(userSession, templateFilePath, string.Format(@"{0}\{1}", exportFilePathForder, fileName), exportStatement);
                        logger.Info(DateTime.Now.ToString() + " 路径：" + completeFilePath + ",导出发票参数：" + StringUtils.JsonToString(exportStatement));

                        // The export flag is set only when the exporter returns a non-empty path;
                        // an empty path leaves the status untouched and still returns the file
                        // name.
                        if (!string.IsNullOrEmpty(completeFilePath))
                        {

                            //更新服务费中的导出发票状态
                            CustomerInvoiceInfo customerInvoiceInfo = new CustomerInvoiceInfo();
                            // Only the first row's container and customer are marked, even if the
                            // filter matched rows for several containers or customers.
                            customerInvoiceInfo.ContainerId = exportStatementItemInfo[0].ContainerId;
                            customerInvoiceInfo.CustomerId = Convert.ToInt32(exportStatementItemInfo[0].CustomerId);
                            customerInvoiceInfo.IsExportInvoice = "1";
                            UpdateContainerExportCount(customerInvoiceInfo);
                        }
                    }
                    else
                    {
                        // An empty query result is reported as an exception, not as an empty file
                        // name.
                        throw new Exception("系统为找到发票信息！");
                    }
                }
            }
            catch (Exception e)
            {

                // Every failure, including the empty-result exception above, is rethrown to the
                // caller.
                throw e;
            }

            return fileName;
        }
        /// <summary>
        /// 根据不同的柜子打印清单
        /// </summary>
        public static string PrintCabinetList(UserSession userSession, InsideNOCollectionModel insideNOCollectionModel)
        {
            // Reassigned for every container written, so the value returned is the name of the
            // last workbook produced.
            string fileName = "";
            string whereSql = " 1=1 ";
            try
            {
                // Rejects a null model or an empty selection before any database work.
                if (insideNOCollectionModel == null || insideNOCollectionModel.InsideNOCollection.Count <= 0)
                {
                    throw new Exception("请至少选择一个柜子！");
                }
                // The comma-joined inside numbers are used only in the error message when no
                // container rows come back.
                string insideNOs = String.Join(",", insideNOCollectionModel.InsideNOCollection.ToArray());

                // Dapper expands the array bound to @InsideNOs into one parameter per element,
                // turning the IN list into separate parameters.
                whereSql += "and d.InsideNO in @InsideNOs";

                List<ContainerSendModel> containerSendCollection = new List<ContainerSendModel>();
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {

                    // Returns one header row per container. The job number is appended to the
                    // remarks only when it is not empty: remarks "R" with job number "J1" give
                    // "RJOB NO:J1". Filtering on d.InsideNO drops waybills that have no container,
                    // so the left joins act as inner joins here.
                    string sql = string.Format(@"select d.InsideNO,d.ExternalNO,d.TitleNO,d.EstimatedArrivalDate, d.ExpectedDeliveryDate,
                                       d.CreateDate ,d.LoadingDate,d.Remarks+case when isnull(d.JobNo,'')='' then '' else 'JOB NO:'+d.JobNo end as   Remarks
                                         from V_SAL_WayBill a  
                                         left join V_SAL_ContrainerEntry c on a.Id =c.BillId  
                                         left join V_SAL_Container d on c.ContainerId=d.Id 
                                         where {0}  group by d.InsideNO,d.ExternalNO,d.TitleNO,d.EstimatedArrivalDate, d.ExpectedDeliveryDate,d.Remarks  
                                        ,d.InsideNO ,d.CreateDate,d.LoadingDate,d.JobNo ;", whereSql);
                    containerSendCollection = conn.Query<ContainerSendModel>(sql, new { InsideNOs = insideNOCollectionModel.InsideNOCollection.ToArray() }).ToList();
                    if (containerSendCollection != null && containerSendCollection.Count > 0)
                    {
                        // Paths are built once, before the loop; every container in this method
                        // uses the same cabinet list template and the same output folder.
                        string exportFilePath = ConfigHelper.GetConfigValue(ConfigKey.ExportFilePath);

                        string exportFilePathForder = string.Format(@"{0}\{1}", exportFilePath, ExportFilePath.ExportPath);
                        string templateFilePath = string.Format(@"{0}\{1}", exportFilePath, ExportFilePath.CabinetListTemplate);
                        FileHelper.DeleteSpecialDirectoryData(exportFilePathForder, 5);

                        // One detail query and one workbook for each container header, in the
                        // order the header query returned them.
                        for (int i = 0; i < containerSendCollection.Count; i++)
                        {
                            containerSendCollection[i].SendWayBillCollection = new List<SendWaybillModel>();
                            // Subquery b sums quantity, weight and volume per waybill and
                            // container. Subquery tbexp joins a waybill's express numbers with FOR
                            // XML PATH and uses STUFF to strip the leading comma: numbers E1 and
                            // E2 give ",E1,E2", then "E1,E2". Consignees fills both ShipToContact
                            // and CustomerName; rows are sorted by serial number, then waybill
                            // number.
                            sql = string.Format(@"select d.InsideNO  ,a.Marks as ShippingMarksNumber,a.Address as Address,a.Tel as Tel,a.Postcode,a.Consignees as ShipToContact,a.Consignees as CustomerName,
                                        a.GoodsName,a.Remarks,b.Weight,b.QTY,b.Volume,a.Number,a.CreateDate,a.StorageDate,c.SerialNumber,a.PayCharge,a.Freight,a.CustomsClearanceFee,a.Tax,c.SerialNumber,
                                        tbexp.ExpressNo 
                                        from V_SAL_WayBill a  
                                         left join V_SAL_ContrainerEntry c on a.Id =c.BillId  
                                         left join V_SAL_Container d on c.ContainerId=d.Id 
                                        left join (select FWAYBILLID,sum(FQTY) as QTY,sum(FWeight) as Weight,sum(FVOLUME) AS Volume,FCONTAINERID
                                        from T_SAL_CONTAINER_W  group by FWAYBILLID,FCONTAINERID) as b on b.FWAYBILLID=a.Id and b.FCONTAINERID=d.Id
                                         left join 
                                        (
                                        select FWAYBILLID,val as ExpressNo from (
                                        select a.FWAYBILLID,val=
                                            stuff((select ','+b.FEXPRESSNO from (select a.FWAYBILLID,b.FEXPRESSNO from T_SAL_WAYBILL_E a inner join T_SAL_DELIVERYEXPRESS b on a.FEXPRESSID=b.FID) b where a.FWAYBILLID=b.FWAYBILLID for xml path('')),1,1,'')
                                            from (select a.FWAYBILLID from T_SAL_WAYBILL_E a   ) a
                                        ) t
                                            group by FWAYBILLID ,val

                                        ) as tbexp on a.ID=tbexp.FWAYBILLID 
                                         where d.InsideNO=@InsideNO group by a.GoodsName,a.Remarks,b.Weight,b.QTY,b.Volume,a.Number,a.Freight,a.CustomsClearanceFee,a.Tax,StorageDate,
						                                 d.InsideNO,a.PayCharge,a.Marks ,a.Address,a.Tel,a.Postcode,a.Consignees,a.CustomerName,a.CreateDate,c.SerialNumber,tbexp.ExpressNo order by c.SerialNumber,a.Number");
                            // Replaces the empty list set above with the waybills loaded for this
                            // container's inside number.
                            containerSendCollection[i].SendWayBillCollection = conn.Query<SendWaybillModel>(sql, new { InsideNO = containerSendCollection[i].InsideNO }).ToList();
                            // A container with no waybill rows throws and ends the loop; workbooks
                            // already written for earlier containers stay in the folder.
                            if (containerSendCollection[i].SendWayBillCollection.Count > 0)
                            {
                                // The name is the sanitised inside number, "_ZQD_" and a
                                // second-resolution timestamp, so different containers processed
                                // in the same second still get different names.
                                fileName = ExcelHeper.RemoveSpecialCharacter(containerSendCollection[i].InsideNO) +"_ZQD_"+ string.Format("{0}.xlsx", DateTime.Now.ToString("yyyyMMddHHmmss"));

                                bool IsPrintExp = false;

                                // IsPrintExpress equal to zero turns the express flag off; any
                                // other value turns it on.
                                if (insideNOCollectionModel.IsPrintExpress == 0)
                                {
                                    IsPrintExp = false;
                                } else
                                {
                                    IsPrintExp = true;
                                }

                                string res = "";
                                // The layout is chosen by the session's LoginCompany. One value
                                // uses the ENT writer, two other values use the QS writer, which
                                // takes no express flag, and all other companies use the general
                                // writer; all three share the same template path.
                                if (userSession.LoginCompany == "ENT")
                                {
                                    res = ExcelHeper.PrintCabinetList_ENT(userSession, templateFilePath, string.Format(@"{0}\{1}", exportFilePathForder, fileName), containerSendCollection[i], IsPrintExp);
                                } else if (userSession.LoginCompany == "骐盛" || userSession.LoginCompany == "迦德利")
                                {
                                    res = ExcelHeper.PrintCabinetList_QS(userSession, templateFilePath, string.Format(@"{0}\{1}", exportFilePathForder, fileName), containerSendCollection[i]);

                                } else
                                {
                                    res = ExcelHeper.PrintCabinetList(userSession, templateFilePath, string.Format(@"{0}\{1}", exportFilePathForder, fileName), containerSendCollection[i], IsPrintExp);
                                }
                            }
                            else
                            {
                                throw new Exception(string.Format("{0}柜未选择任何运单，不能打印清单！！", containerSendCollection[i].InsideNO));
                            }

                        }

                    }
                    else
                    {
                        // Reached when none of the selected inside numbers matched a container;
                        // the message lists every number that was requested.
                        throw new Exception(string.Format("{0}等柜未选择任何运单，不能打印清单！！", insideNOs));
                    }
                }
            }
            catch (Exception e)
            {
                // Both validation exceptions and database or export errors reach the caller
                // through this rethrow.
                throw e;
            }

            return fileName;
        }

        /// <summary>
        /// Same flow as PrintCabinetList, but with its own header and detail queries, and every
        /// company uses ExcelHeper.PrintCabinetList_XH.
        /// </summary>
        public static string PrintCabinetList_XH(UserSession userSession, InsideNOCollectionModel insideNOCollectionModel)
        {
            string fileName = "";
            string whereSql = " 1=1 ";
            try
            {
                if (insideNOCollectionModel == null || insideNOCollectionModel.InsideNOCollection.Count <= 0)
                {
                    throw new Exception("请至少选择一个柜子！");
                }
                string insideNOs = String.Join(",", insideNOCollectionModel.InsideNOCollection.ToArray());

                whereSql += "and d.InsideNO in @InsideNOs";

                List<ContainerSendModel> containerSendCollection = new List<ContainerSendModel>();
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {

                    // Unlike PrintCabinetList, the remarks are returned unchanged and the job
                    // number comes back as its own column for the writer to place.
                    string sql = string.Format(@"select d.InsideNO,d.ExternalNO,d.TitleNO,d.EstimatedArrivalDate, d.ExpectedDeliveryDate,
                                       d.CreateDate ,d.LoadingDate,d.Remarks   Remarks ,d.JobNo
                                         from V_SAL_WayBill a  
                                         left join V_SAL_ContrainerEntry c on a.Id =c.BillId  
                                         left join V_SAL_Container d on c.ContainerId=d.Id 
                                         where {0}  group by d.InsideNO,d.ExternalNO,d.TitleNO,d.EstimatedArrivalDate, d.ExpectedDeliveryDate,d.Remarks  
                                        ,d.InsideNO ,d.CreateDate,d.LoadingDate,d.JobNo ;", whereSql);
                    containerSendCollection = conn.Query<ContainerSendModel>(sql, new { InsideNOs = insideNOCollectionModel.InsideNOCollection.ToArray() }).ToList();
                    if (containerSendCollection != null && containerSendCollection.Count > 0)
                    {
                        string exportFilePath = ConfigHelper.GetConfigValue(ConfigKey.ExportFilePath);

                        string exportFilePathForder = string.Format(@"{0}\{1}", exportFilePath, ExportFilePath.ExportPath);
                        string templateFilePath = string.Format(@"{0}\{1}", exportFilePath, ExportFilePath.CabinetListTemplate);
                        FileHelper.DeleteSpecialDirectoryData(exportFilePathForder, 5);

                        for (int i = 0; i < containerSendCollection.Count; i++)
                        {
                            containerSendCollection[i].SendWayBillCollection = new List<SendWaybillModel>();
                            // Differs from the general detail query: Consignees and CustomerName
                            // stay separate columns, the waybill's TrackNo replaces the joined
                            // express numbers, and rows are sorted by serial number, shipping
                            // marks, then waybill number.
                            sql = string.Format(@"select d.InsideNO ,a.Marks as ShippingMarksNumber,a.Address as Address,a.Tel as Tel,a.Postcode,a.Consignees as Consignees,a.CustomerName,
                                        a.GoodsName,a.Remarks,b.Weight,b.QTY,b.Volume,a.Number,a.CreateDate,a.StorageDate,c.SerialNumber,a.PayCharge,a.Freight,a.CustomsClearanceFee,a.Tax,c.SerialNumber,
                                        a.TrackNo
                                        from V_SAL_WayBill a  
                                         left join V_SAL_ContrainerEntry c on a.Id =c.BillId  
                                         left join V_SAL_Container d on c.ContainerId=d.Id 
                                        left join (select FWAYBILLID,sum(FQTY) as QTY,sum(FWeight) as Weight,sum(FVOLUME) AS Volume,FCONTAINERID
                                        from T_SAL_CONTAINER_W  group by FWAYBILLID,FCONTAINERID) as b on b.FWAYBILLID=a.Id and b.FCONTAINERID=d.Id
                                         where d.InsideNO=@InsideNO group by a.GoodsName,a.Remarks,b.Weight,b.QTY,b.Volume,a.Number,a.Freight,a.CustomsClearanceFee,a.Tax,StorageDate,
						                                 d.InsideNO,a.PayCharge,a.Marks ,a.Address,a.Tel,a.Postcode,a.Consignees,a.CustomerName,a.CreateDate,c.SerialNumber,
                                        a.TrackNo order by c.SerialNumber,a.Marks, a.Number");
                            containerSendCollection[i].SendWayBillCollection = conn.Query<SendWaybillModel>(sql, new { InsideNO = containerSendCollection[i].InsideNO }).ToList();
                            if (containerSendCollection[i].SendWayBillCollection.Count > 0)
                            {
                                // The name has the same shape as in PrintCabinetList: sanitised
                                // inside number, "_ZQD_" and a timestamp.
                                fileName = ExcelHeper.RemoveSpecialCharacter(containerSendCollection[i].InsideNO) + "_ZQD_" + string.Format("{0}.xlsx", DateTime.Now.ToString("yyyyMMddHHmmss"));

                                bool IsPrintExp = false;

                                // Zero means the express flag is off, any other value means it is
                                // on; the flag is passed to the XH writer.
                                if (insideNOCollectionModel.IsPrintExpress == 0)
                                {
                                    IsPrintExp = false;
                                }
                                else
                                {
                                    IsPrintExp = true;
                                }
                                string res = "";
                                // There is no branch on the login company here; every session gets
                                // the XH layout.
                                res = ExcelHeper.PrintCabinetList_XH(userSession, templateFilePath, string.Format(@"{0}\{1}", exportFilePathForder, fileName), containerSendCollection[i], IsPrintExp);
                            }
                            else
                            {
                                throw new Exception(string.Format("{0}柜未选择任何运单，不能打印清单！！", containerSendCollection[i].InsideNO));
                            }

                        }

                    }
                    else
                    {
                        // Same empty-header message as in PrintCabinetList, listing all requested
                        // inside numbers.
                        throw new Exception(string.Format("{0}等柜未选择任何运单，不能打印清单！！", insideNOs));
                    }
                }
            }
            catch (Exception e)
            {
                throw e;
            }

            return fileName;
        }


        /// <summary>
        /// Same flow as PrintCabinetList, with extra detail columns, no express flag, and every
        /// company written by ExcelHeper.PrintCabinetList_ZX.
        /// </summary>
        public static string PrintCabinetList_ZX(UserSession userSession, InsideNOCollectionModel insideNOCollectionModel)
        {
            string fileName = "";
            string whereSql = " 1=1 ";
            try
            {
                if (insideNOCollectionModel == null || insideNOCollectionModel.InsideNOCollection.Count <= 0)
                {
                    throw new Exception("请至少选择一个柜子！");
                }
                string insideNOs = String.Join(",", insideNOCollectionModel.InsideNOCollection.ToArray());

                whereSql += "and d.InsideNO in @InsideNOs";

                List<ContainerSendModel> containerSendCollection = new List<ContainerSendModel>();
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {

                    // The header query is the same as PrintCabinetList's, including the job number
                    // appended to the remarks.
                    string sql = string.Format(@"select d.InsideNO,d.ExternalNO,d.TitleNO,d.EstimatedArrivalDate, d.ExpectedDeliveryDate,
                                       d.CreateDate ,d.LoadingDate,d.Remarks+case when isnull(d.JobNo,'')='' then '' else 'JOB NO:'+d.JobNo end as   Remarks
                                         from V_SAL_WayBill a  
                                         left join V_SAL_ContrainerEntry c on a.Id =c.BillId  
                                         left join V_SAL_Container d on c.ContainerId=d.Id 
                                         where {0}  group by d.InsideNO,d.ExternalNO,d.TitleNO,d.EstimatedArrivalDate, d.ExpectedDeliveryDate,d.Remarks  
                                        ,d.InsideNO ,d.CreateDate,d.LoadingDate,d.JobNo ;", whereSql);
                    containerSendCollection = conn.Query<ContainerSendModel>(sql, new { InsideNOs = insideNOCollectionModel.InsideNOCollection.ToArray() }).ToList();
                    if (containerSendCollection != null && containerSendCollection.Count > 0)
                    {
                        string exportFilePath = ConfigHelper.GetConfigValue(ConfigKey.ExportFilePath);

                        string exportFilePathForder = string.Format(@"{0}\{1}", exportFilePath, ExportFilePath.ExportPath);
                        string templateFilePath = string.Format(@"{0}\{1}", exportFilePath, ExportFilePath.CabinetListTemplate);
                        FileHelper.DeleteSpecialDirectoryData(exportFilePathForder, 5);

                        for (int i = 0; i < containerSendCollection.Count; i++)
                        {
                            containerSendCollection[i].SendWayBillCollection = new List<SendWaybillModel>();
                            // Adds subquery e, the sum of expense amounts per waybill, limited to
                            // a single payment-method literal, plus the separate customs clearance
                            // flag and confirmed volume. A waybill with no matching expense rows
                            // gets a null Amount through the left join.
                            sql = string.Format(@"select d.InsideNO  ,a.Marks as ShippingMarksNumber,a.Address as Address,a.Tel as Tel,a.Postcode,a.Consignees as ShipToContact,a.Consignees as CustomerName,
                                        a.GoodsName,a.Remarks,b.Weight,b.QTY,b.Volume,a.Number,a.CreateDate,a.StorageDate,c.SerialNumber,a.PayCharge,a.Freight,a.CustomsClearanceFee,a.Tax,c.SerialNumber,
                                        e.Amount,a.IsSeparateCustomsClearance,a.ConfirmVolume
                                        from V_SAL_WayBill a  
                                         left join V_SAL_ContrainerEntry c on a.Id =c.BillId  
                                         left join V_SAL_Container d on c.ContainerId=d.Id 
                                        left join (select FWAYBILLID,sum(FQTY) as QTY,sum(FWeight) as Weight,sum(FVOLUME) AS Volume,FCONTAINERID
                                        from T_SAL_CONTAINER_W  group by FWAYBILLID,FCONTAINERID) as b on b.FWAYBILLID=a.Id and b.FCONTAINERID=d.Id
                                        left join (select sum(FAMOUNT) as Amount,FWAYBILLID from T_BD_EXPENSE where FPAYMENTMETHOD='到付' group by FWAYBILLID) e on e.FWAYBILLID=a.Id
                                        
                                         where d.InsideNO=@InsideNO group by a.GoodsName,a.Remarks,b.Weight,b.QTY,b.Volume,a.Number,a.Freight,a.CustomsClearanceFee,a.Tax,StorageDate,
						                                 d.InsideNO,a.PayCharge,a.Marks ,a.Address,a.Tel,a.Postcode,a.Consignees,a.CustomerName,a.CreateDate,c.SerialNumber, e.Amount,a.IsSeparateCustomsClearance,a.ConfirmVolume order by c.SerialNumber,a.Number");
                            // Loads this container's detail rows into its SendWayBillCollection
                            // before the emptiness check below.
                            containerSendCollection[i].SendWayBillCollection = conn.Query<SendWaybillModel>(sql, new { InsideNO = containerSendCollection[i].InsideNO }).ToList();
                            if (containerSendCollection[i].SendWayBillCollection.Count > 0)
                            {
                                fileName = ExcelHeper.RemoveSpecialCharacter(containerSendCollection[i].InsideNO) + "_ZQD_" + string.Format("{0}.xlsx", DateTime.Now.ToString("yyyyMMddHHmmss"));
                                // The ZX writer gets no express flag, so IsPrintExpress on the
                                // request has no effect in this method.
                                string res = ExcelHeper.PrintCabinetList_ZX(userSession, templateFilePath, string.Format(@"{0}\{1}", exportFilePathForder, fileName), containerSendCollection[i]);
                            }
                            else
                            {
                                // An empty container stops the run here; earlier containers'
                                // workbooks are already written.
                                throw new Exception(string.Format("{0}柜未选择任何运单，不能打印清单！！", containerSendCollection[i].InsideNO));
                            }

                        }

                    }
                    else
                    {
                        throw new Exception(string.Format("{0}等柜未选择任何运单，不能打印清单！！", insideNOs));
                    }
                }
            }
            catch (Exception e)
            {
                throw e;
            }

            // Returns the name of the last workbook written, or throws before this point if any
            // container had no waybills.
            return fileName;
        }
    }
}
