/*
 * Exports Excel workbooks for container shipments and for warehouse stock. Each method checks the
 * selection, queries SQL Server through Dapper and maps the rows onto model lists. It then hands
 * the rows to an ExcelHeper routine with a template path and an output path. Both paths are built
 * from the ExportFilePath config value. Every method returns only the bare file name of the
 * workbook it produced. Every failure, including an empty result, surfaces to the caller as an
 * exception carrying a user-facing message.
 */
using Dapper;
using log4net;
using Newtonsoft.Json;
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
        /// Writes one cabinet-list workbook per selected container. A first query fetches one
        /// header row per container, and then each container's waybills are queried and written
        /// separately. The return value is the name of the last workbook written, so when several
        /// containers are selected only the final name reaches the caller.
        /// </summary>
        public static string PrintCabinetList_XC(UserSession userSession, InsideNOCollectionModel insideNOCollectionModel)
        {
            string excelFileName = "";
            // The where clause starts as " 1=1 " so the condition appended next can begin with
            // "and"; the leading and trailing spaces keep the concatenated SQL tokens separated.
            string sqlwhere = $" 1=1 ";
            try
            {
                if (insideNOCollectionModel == null || insideNOCollectionModel.InsideNOCollection.Count <= 0)
                {
                    throw new Exception("请至少选择一个柜子！");
                }
                // The comma-joined numbers are used only in the error message raised when no
                // container rows come back, for example "C001,C002".
                string chooseInsideNo = string.Join(",", insideNOCollectionModel.InsideNOCollection.ToArray());
                // Dapper expands the list parameter @InsideNOs into one SQL parameter per element,
                // so "in @InsideNOs" becomes "in (@InsideNOs1,@InsideNOs2,...)" and the container
                // numbers never enter the SQL text.
                sqlwhere += "and d.InsideNO in @InsideNOs";
                List<ContainerSendModel> containerSendModels = new List<ContainerSendModel>();
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // The waybill-to-container joins yield one row per waybill entry, and the
                    // group by collapses them to one row per distinct container header. Because
                    // the where clause filters on d, waybills with no container entry drop out
                    // even though the joins are left joins.
                    string containerSql = string.Format(@"select d.InsideNO,d.ExternalNO,d.TitleNO,d.EstimatedArrivalDate, d.ExpectedDeliveryDate,
                                       d.CreateDate ,d.LoadingDate
                                         from V_SAL_WayBill a  
                                         left join V_SAL_ContrainerEntry c on a.Id =c.BillId  
                                         left join V_SAL_Container d on c.ContainerId=d.Id 
                                         where {0}  group by d.InsideNO,d.ExternalNO,d.TitleNO,d.EstimatedArrivalDate, d.ExpectedDeliveryDate
                                        ,d.InsideNO ,d.CreateDate,d.LoadingDate ;", sqlwhere);
                    containerSendModels = conn.Query<ContainerSendModel>(containerSql, new { InsideNOs = insideNOCollectionModel.InsideNOCollection }).ToList();
                    if (containerSendModels != null && containerSendModels.Count > 0)
                    {
                        // The template is read from the configured export folder, and output goes
                        // to its ExportPath subfolder; both use backslash separators, so the
                        // layout assumes Windows paths.
                        string templatePath = ConfigHelper.GetConfigValue(ConfigKey.ExportFilePath);
                        string path = string.Format(@"{0}\{1}", templatePath, ExportFilePath.ExportPath);
                        string file = string.Format(@"{0}\{1}", templatePath, ExportFilePath.CabinetListTemplate);
                        // The export folder is cleaned through the file helper before any new
                        // workbook is written.
                        FileHelper.DeleteSpecialDirectoryData(path, 5);
                        // Containers are processed in the order the header query returned them;
                        // each iteration runs its own waybill query on the same open connection.
                        for (int i = 0; i < containerSendModels.Count; i++)
                        {
                            containerSendModels[i].SendWayBillCollection = new List<SendWaybillModel>();
                            // The inner subquery b totals quantity, weight and volume per waybill
                            // and container from the container-line table, so a waybill split
                            // across several lines shows one summed row. The Address column
                            // appends PsRemarks after a comma only when it is present: Address
                            // "Road 1" with PsRemarks "Gate B" gives "Road 1,Gate B", and with
                            // PsRemarks null the ','+null part is null and isnull leaves "Road 1".
                            // Rows come back ordered by entry serial number, then waybill number.
                            containerSql = string.Format(@"select d.InsideNO  ,a.Marks as ShippingMarksNumber,a.Address+isnull(','+a.PsRemarks,'') as Address,a.Tel as Tel,a.Postcode,a.Consignees as ShipToContact,a.CustomerName,
                                        a.GoodsName,a.Remarks,b.Weight,b.QTY,b.Volume,a.Number,a.CreateDate,c.SerialNumber,a.PayCharge,a.Freight,a.CustomsClearanceFee,a.Tax
                                        from V_SAL_WayBill a  
                                         left join V_SAL_ContrainerEntry c on a.Id =c.BillId  
                                         left join V_SAL_Container d on c.ContainerId=d.Id 
                                        left join (select FWAYBILLID,sum(FQTY) as QTY,sum(FWeight)as Weight,sum(FVOLUME) AS Volume,FCONTAINERID
                                        from T_SAL_CONTAINER_W  group by FWAYBILLID,FCONTAINERID) as b on b.FWAYBILLID=a.Id and b.FCONTAINERID=d.Id
                                         where d.InsideNO=@InsideNO group by a.GoodsName,a.Remarks,b.Weight,b.QTY,b.Volume,a.Number,a.Freight,a.CustomsClearanceFee,a.Tax,a.PsRemarks,
						 d.InsideNO,a.PayCharge,a.Marks ,a.Address,a.Tel,a.Postcode,a.Consignees,a.CustomerName,a.CreateDate,c.SerialNumber order by c.SerialNumber,a.Number");
                            // @InsideNO binds the current container's number, so the query returns
                            // only that container's waybills.
                            containerSendModels[i].SendWayBillCollection = conn.Query<SendWaybillModel>(containerSql, new { InsideNO = containerSendModels[i].InsideNO }).ToList();
                            if (containerSendModels[i].SendWayBillCollection.Count > 0)
                            {
                                // The name is the cleaned container number plus a fixed suffix and
                                // ".xlsx". It carries no timestamp, so exporting the same
                                // container again produces the same file name.
                                excelFileName = string.Format(@"{0}.xlsx", ExcelHeper.RemoveSpecialCharacter(containerSendModels[i].InsideNO) + "_总清单");
                                string downloadFileName = ExcelHeper.PrintCabinetList_XC(userSession, file, string.Format(@"{0}\{1}", path, excelFileName), containerSendModels[i]);
                            }
                            else
                            {
                                // Throwing here stops the loop, but workbooks already written for
                                // earlier containers in this call stay in the export folder.
                                throw new Exception(string.Format(@"{0}柜未选择任何运单，不能打印清单！！", containerSendModels[i].InsideNO));
                            }
                        }
                    }
                    else
                    {
                        // Reached when none of the selected container numbers matched any
                        // container row.
                        throw new Exception(string.Format(@"{0}等柜未选择任何运单，不能打印清单！！", chooseInsideNo));
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            // Stays "" only if no workbook was written, which the throws above prevent on the
            // normal path.
            return excelFileName;
        }

        /// <summary>
        /// Produces a single workbook covering every selected container. It works from volume-line
        /// detail rows instead of one model per container.
        /// </summary>
        public static string PrintCabinetList_HS(UserSession userSession, InsideNOCollectionModel insideNOCollectionModel)
        {
            string excelFileName = "";
            string sqlwhere = $" 1=1 ";
            try
            {
                if (insideNOCollectionModel == null || insideNOCollectionModel.InsideNOCollection.Count <= 0)
                {
                    throw new Exception("请至少选择一个柜子！");
                }
                string chooseInsideNo = string.Join(",", insideNOCollectionModel.InsideNOCollection.ToArray());
                sqlwhere += "and d.InsideNO in @InsideNOs";
                List<ContainerWaybillVolumeInfo> containerWaybillVolumeInfos = new List<ContainerWaybillVolumeInfo>();
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // Each row is one waybill volume line (b) joined to its container-load line
                    // (c) by both waybill id and volume id. A waybill with two volume lines loaded
                    // into one container therefore gives two rows. PCS and QTY both map to the
                    // loaded quantity c.FQTY. Rows are ordered by load serial number, then waybill
                    // id, across all selected containers together.
                    string containerSql = string.Format(@"select d.InsideNO,d.ExternalNO,d.TitleNO,d.LoadingDate,b.FREMARKS as Remarks, a.CustomerNumber,b.FGOODSNAME GoodsName,b.FGOODSENNAME GoodsEnName,
                                        c.FQTY PCS,b.FLength Length,b.FHeight Height,b.FWIDTH Width,c.FVOLUME Volume,a.UnitPrice,c.FQTY QTY,c.FWEIGHT Weight,a.Marks,
						a.StorageDate,b.FPICTURE Picture,b.FIsFullVolume IsFullVolume,a.Id as WayBillId,a.Number
                                         from V_SAL_WayBill a  left join T_SAL_WAYBILL_V b on b.FWAYBILLId=a.Id
                                          left join T_SAL_CONTAINER_W c on a.Id =c.FWAYBILLID  and b.FID=c.FVOLUMEID
                                         left join V_SAL_Container d on c.FContainerId=d.Id 
                                         where {0}  order by c.FSerialNumber, a.Id ;", sqlwhere);
                    // All selected containers come back in one result set; the per-container
                    // grouping, if any, is left to the Excel writer.
                    containerWaybillVolumeInfos = conn.Query<ContainerWaybillVolumeInfo>(containerSql, new { InsideNOs = insideNOCollectionModel.InsideNOCollection }).ToList();
                    if (containerWaybillVolumeInfos != null && containerWaybillVolumeInfos.Count > 0)
                    {
                        string templatePath = ConfigHelper.GetConfigValue(ConfigKey.ExportFilePath);
                        string path = string.Format(@"{0}\{1}", templatePath, ExportFilePath.ExportPath);
                        string file = string.Format(@"{0}\{1}", templatePath, ExportFilePath.CabinetListTemplate);
                        FileHelper.DeleteSpecialDirectoryData(path, 5);
                        // The workbook is named after the first row's container only, with a
                        // second-resolution timestamp. For example "C001_ZQD_20240101093000.xlsx"
                        // style names mean two exports of the same first container within one
                        // second would collide.
                        excelFileName = ExcelHeper.RemoveSpecialCharacter(containerWaybillVolumeInfos[0].InsideNO) + "_ZQD_" + string.Format(@"{0}.xlsx", DateTime.Now.ToString("yyyyMMddHHmmss"));
                        string downloadFileName = ExcelHeper.PrintCabinetList_HS(userSession, file, string.Format(@"{0}\{1}", path, excelFileName), containerWaybillVolumeInfos);
                    }
                    else
                    {
                        throw new Exception(string.Format(@"{0}等柜未选择任何运单，不能打印清单！！", chooseInsideNo));
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return excelFileName;
        }

        /// <summary>
        /// Writes one workbook per container like the first variant. The waybill rows add express
        /// numbers and package sizes, and an option on the request decides whether express numbers
        /// are printed.
        /// </summary>
        public static string PrintCabinetList_YC(UserSession userSession, InsideNOCollectionModel insideNOCollectionModel)
        {
            string excelFileName = "";
            string sqlwhere = $" 1=1 ";
            try
            {
                if (insideNOCollectionModel == null || insideNOCollectionModel.InsideNOCollection.Count <= 0)
                {
                    throw new Exception("请至少选择一个柜子！");
                }
                string chooseInsideNo = string.Join(",", insideNOCollectionModel.InsideNOCollection.ToArray());
                sqlwhere += "and d.InsideNO in @InsideNOs";
                List<ContainerSendModel> containerSendModels = new List<ContainerSendModel>();
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // Remarks gets a job-number suffix only when JobNo is non-empty. Remarks
                    // "urgent" with JobNo "J1" becomes "urgentJOB NO:J1", and with JobNo null or
                    // '' it stays "urgent". Remarks and JobNo are in the group by so the
                    // concatenation is allowed there.
                    string containerSql = string.Format(@"select d.InsideNO,d.ExternalNO,d.TitleNO,d.EstimatedArrivalDate, d.ExpectedDeliveryDate,
                                       d.CreateDate ,d.LoadingDate,d.Remarks+case when isnull(d.JobNo,'')='' then '' else 'JOB NO:'+d.JobNo end as   Remarks
                                         from V_SAL_WayBill a  
                                         left join V_SAL_ContrainerEntry c on a.Id =c.BillId  
                                         left join V_SAL_Container d on c.ContainerId=d.Id 
                                         where {0}  group by d.InsideNO,d.ExternalNO,d.TitleNO,d.EstimatedArrivalDate, d.ExpectedDeliveryDate,d.Remarks  
                                        ,d.InsideNO ,d.CreateDate,d.LoadingDate,d.JobNo ;", sqlwhere);
                    containerSendModels = conn.Query<ContainerSendModel>(containerSql, new { InsideNOs = insideNOCollectionModel.InsideNOCollection }).ToList();
                    if (containerSendModels != null && containerSendModels.Count > 0)
                    {
                        string templatePath = ConfigHelper.GetConfigValue(ConfigKey.ExportFilePath);
                        string path = string.Format(@"{0}\{1}", templatePath, ExportFilePath.ExportPath);
                        string file = string.Format(@"{0}\{1}", templatePath, ExportFilePath.CabinetListTemplate);
                        FileHelper.DeleteSpecialDirectoryData(path, 5);
                        for (int i = 0; i < containerSendModels.Count; i++)
                        {
                            containerSendModels[i].SendWayBillCollection = new List<SendWaybillModel>();
                            // CustomerName is filled from Consignees, not from the customer
                            // column. The tbexp subquery builds a comma list of express numbers
                            // per waybill: FOR XML PATH('') concatenates ",E1,E2" and
                            // STUFF(...,1,1,'') removes the first comma to give "E1,E2". The outer
                            // select repeats that list once per waybill link row, so grouping by
                            // waybill id and value leaves one row per waybill. Size joins each
                            // volume line as length*width*height*quantity; Convert to float drops
                            // trailing decimal zeros, so 50.00, 40.00, 30.00 and 2 give
                            // "50*40*30*2", and two lines give "50*40*30*2,60*40*30*1".
                            containerSql = string.Format(@"select d.InsideNO  ,a.Marks as ShippingMarksNumber,a.Address as Address,a.Tel as Tel,a.Postcode,a.Consignees as ShipToContact,a.Consignees as CustomerName,
                                        a.GoodsName,a.Remarks,b.Weight,b.QTY,b.Volume,a.Number,a.CreateDate,a.StorageDate,c.SerialNumber,a.PayCharge,a.Freight,a.CustomsClearanceFee,a.Tax,c.SerialNumber,
                                        tbexp.ExpressNo,f.Size
                                        from V_SAL_WayBill a  
                                         left join V_SAL_ContrainerEntry c on a.Id =c.BillId  
                                         left join V_SAL_Container d on c.ContainerId=d.Id 
                                        left join (select FWAYBILLID,sum(FQTY) as QTY,sum(FWeight)as Weight,sum(FVOLUME) AS Volume,FCONTAINERID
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
                                         left join (select t3.FWAYBILLID,  STUFF((select  ',' + Convert(varchar, Convert(float, t2.FLENGTH))+'*'+Convert(varchar, Convert(float, t2.FWidth))+'*'+Convert(varchar, Convert(float, t2.FHEIGHT))+'*'+ Convert(varchar, Convert(float, t2.FQTY))
                                                    from  T_SAL_WAYBILL_V t2  where t2.FWAYBILLID=t3.FWAYBILLID for xml path('')),1,1,'') as Size
                                                            from T_SAL_WAYBILL_V t3 group by t3.FWAYBILLID ) f on a.Id = f.FWAYBILLID 
                                         where d.InsideNO=@InsideNO group by a.GoodsName,a.Remarks,b.Weight,b.QTY,b.Volume,a.Number,a.Freight,a.CustomsClearanceFee,a.Tax,StorageDate,f.Size,
						 d.InsideNO,a.PayCharge,a.Marks ,a.Address,a.Tel,a.Postcode,a.Consignees,a.CustomerName,a.CreateDate,c.SerialNumber,tbexp.ExpressNo order by c.SerialNumber,a.Number");
                            containerSendModels[i].SendWayBillCollection = conn.Query<SendWaybillModel>(containerSql, new { InsideNO = containerSendModels[i].InsideNO }).ToList();
                            if (containerSendModels[i].SendWayBillCollection.Count > 0)
                            {
                                // Each container's file name combines its cleaned number with a
                                // timestamp. Containers exported in the same second still get
                                // distinct names because the number prefix differs.
                                excelFileName = ExcelHeper.RemoveSpecialCharacter(containerSendModels[i].InsideNO) + "_ZQD_" + string.Format(@"{0}.xlsx", DateTime.Now.ToString("yyyyMMddHHmmss"));
                                bool IsPrintExpress = false;
                                // Express numbers are suppressed only when IsPrintExpress is
                                // explicitly 0. A null value, 1 or any other number all print
                                // them, so omitting the option keeps express output on.
                                if (insideNOCollectionModel.IsPrintExpress != null && insideNOCollectionModel.IsPrintExpress == 0)
                                {
                                    IsPrintExpress = false;
                                }
                                else
                                {
                                    IsPrintExpress = true;
                                }
                                string downloadFileName = "";
                                downloadFileName = ExcelHeper.PrintCabinetList_YC(userSession, file, string.Format(@"{0}\{1}", path, excelFileName), containerSendModels[i], IsPrintExpress);
                            }
                            else
                            {
                                // As in the first variant, a container without waybills aborts the
                                // call after earlier containers' workbooks have already been
                                // written.
                                throw new Exception(string.Format(@"{0}柜未选择任何运单，不能打印清单！！", containerSendModels[i].InsideNO));
                            }
                        }
                    }
                    else
                    {
                        throw new Exception(string.Format(@"{0}等柜未选择任何运单，不能打印清单！！", chooseInsideNo));
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return excelFileName;
        }

        /// <summary>
        /// Exports the selected waybills with their remaining unloaded quantities to one stock
        /// workbook. The writer routine is chosen from the session's login company.
        /// </summary>
        public static string PrintStockList(UserSession userSession, BatchOperateById batchOperateById)
        {
            string excelFileName = "";
            try
            {
                // The null and empty checks run before any connection is opened, so an empty
                // selection costs no database round trip.
                if (batchOperateById == null || batchOperateById.IdCollection == null || batchOperateById.IdCollection.Count < 1)
                {
                    throw new System.Exception("没有选择任何库存，请重新选择！");
                }
                // The ids are waybill ids (a.Id) and are expanded by Dapper into a parameter list.
                string sqlwhere = " where a.Id in @Ids ";
                List<V_WayBillModel> wayBillModels = new List<V_WayBillModel>();
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // Subquery d sums what each waybill already has on container lines, and the
                    // selected QTY, Weight and Volume are the waybill totals minus those sums. A
                    // waybill of 10 pieces with 4 already loaded shows QTY 6, and one with no
                    // container lines shows its full 10 because isnull turns the missing sum into
                    // 0. Weight and Volume are cast to decimal(23,3), so 12.34567 becomes 12.346.
                    // TotalQty and TotalVolume keep the unreduced figures. Express numbers and
                    // package sizes use the same STUFF/FOR XML comma-list technique as the
                    // container export. Rows are ordered by creation date, then marks and id
                    // descending.
                    var sql = string.Format(@"select a.StorageDate, a.Id,a.Number,CustomerNumber,CustomerName,a.Volume as TotalVolume,a.Qty as TotalQty,
                                                    (a.QTY-(isnull(d.cQty,0))) as QTY,Convert(decimal(23,3),(a.Weight-(isnull(d.cWeight,0)))) as Weight,Convert(decimal(23,3),(a.Volume-(isnull(d.cVolume,0)))) as Volume
                                                    ,CombineNO,CustomerId,GoodsName,ShippingMethodNumber,ShippingMethodName,ShippingMethodId,a.GoodsNatureName,Status,a.Remarks
                                                    ,a.GoodsNatureId,IsCombine,a.CreateDate,ShippingChannelId,ShippingChannelNumber,ShippingChannelName
                                                    ,WriteOffStatus,WriteOffAmount,Freight,Tax,ExtrasAmount,PrintFormatId,PrintFormatName,c.Name as PortName
                                                    ,DeliveryCharge,PackingCharge,SpecialOperationFee,PayCharge,TotalAmount,ChannelRemark,ChannelSupplierRemark,ChannelSupplierId                                                             
                                                    ,CustomerVolume,UnitPrice,PreferentialAmount,ChargeVolume,a.TrackNo,a.OrderType,PackedDate
                                                    ,Postcode,Address,Tel,Marks,Consignees,a.PortId ,a.SalerName,a.SalerId,d.IsEstimated,e.ExpressNo,f.Size
                                                    from V_SAL_WayBill a left join V_BD_Channel_supplier b on a.ChannelSupplierId=b.Id left join V_BD_SupportInfo c on a.PortId=c.Id  
                                                    left join (select FWAYBILLID,sum(FQTY) as cQty,sum(FWeight)as cWeight,sum(FVOLUME) AS cVolume,
                                                    case FWAYBILLID when null then '' else '已预装柜' end as IsEstimated from T_SAL_CONTAINER_W  group by FWAYBILLID) as d
                                                    on a.Id=d.FWAYBILLID left join (select t3.FWAYBILLID,  STUFF((select ',' + t1.FEXPRESSNO from T_SAL_DELIVERYEXPRESS t1 left join T_SAL_WAYBILL_E t2 
                                                            on t1.FID = t2.FEXPRESSID where t2.FWAYBILLID=t3.FWAYBILLID for xml path('')),1,1,'') as ExpressNo
                                                            from T_SAL_WAYBILL_E t3 group by t3.FWAYBILLID ) e on a.Id = e.FWAYBILLID  
                                                    left join (select t3.FWAYBILLID,  STUFF((select  ',' + Convert(varchar, Convert(float, t2.FLENGTH))+'*'+Convert(varchar, Convert(float, t2.FWidth))+'*'+Convert(varchar, Convert(float, t2.FHEIGHT))+'*'+ Convert(varchar, Convert(float, t2.FQTY))
                                                    from  T_SAL_WAYBILL_V t2  where t2.FWAYBILLID=t3.FWAYBILLID for xml path('')),1,1,'') as Size
                                                            from T_SAL_WAYBILL_V t3 group by t3.FWAYBILLID ) f on a.Id = f.FWAYBILLID 
                                                    {0}  order by CreateDate ,Marks desc, a.Id desc;", sqlwhere);
                    wayBillModels = conn.Query<V_WayBillModel>(sql, new { Ids = batchOperateById.IdCollection }).ToList();
                }
                // Waybills whose ids no longer match anything give an empty list, which is
                // reported here instead of producing an empty workbook.
                if (wayBillModels.Count < 1)
                {
                    throw new Exception("没有库存可以导出！");
                }
                // Both stock exports use "Stock" plus a second-resolution timestamp, so two
                // exports in the same second share a name.
                excelFileName = "Stock" + string.Format(@"{0}.xlsx", DateTime.Now.ToString("yyyyMMddHHmmss"));
                var templatePath = ConfigHelper.GetConfigValue(ConfigKey.ExportFilePath);
                string path = string.Format(@"{0}\{1}", templatePath, ExportFilePath.ExportPath);
                string file = string.Format(@"{0}\{1}", templatePath, ExportFilePath.WaitShipTemplate);
                var result = "";
                // A null session falls through to the general writer; only an exact match on the
                // LoginCompany string selects the alternative layout, using the same template and
                // output path.
                if (userSession != null && userSession.LoginCompany == "鑫宏")
                {
                    result = ExcelHeper.PrintStockList_XH(userSession, file, string.Format(@"{0}\{1}", path, excelFileName), wayBillModels);
                }
                else
                {
                    result = ExcelHeper.PrintStockList(userSession, file, string.Format(@"{0}\{1}", path, excelFileName), wayBillModels);
                }
            }
            catch (System.Exception ex)
            {
                throw ex;
            }
            return excelFileName;
        }

        /// <summary>
        /// Exports stock at volume-line granularity. Each row is one package-dimension line of a
        /// waybill, showing what of that line is not yet on a container.
        /// </summary>
        public static string PrintStockList_HS(UserSession userSession, BatchOperateById batchOperateById)
        {
            string excelFileName = "";
            try
            {
                if (batchOperateById == null || batchOperateById.IdCollection == null || batchOperateById.IdCollection.Count < 1)
                {
                    throw new System.Exception("没有选择任何库存，请重新选择！");
                }
                // Unlike the waybill-level export, these ids are volume-line ids (f.FID), so the
                // caller must pass volume-line identifiers, not waybill ids.
                string sqlwhere = " where f.FID in @Ids ";
                List<V_WayBillModel> wayBillModels = new List<V_WayBillModel>();
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // Subquery d sums container lines per waybill and volume line, and is matched
                    // on both keys, so each volume line is reduced only by its own loaded amounts.
                    // Size here is the single line's dimensions, for example "50*40*30*2", not a
                    // comma list. The trailing condition keeps a line only while quantity or
                    // volume remains: FQTY 5 with 5 loaded and FVolume 1.2 with 1.2 loaded is
                    // excluded, while 5 with 3 loaded stays with QTY 2.
                    var sql = string.Format(@"select a.StorageDate, a.Id,a.Number,CustomerNumber,CustomerName,a.Volume as TotalVolume,a.Qty as TotalQty,
                                                    (f.FQTY-(isnull(d.cQty,0))) as QTY,Convert(decimal(23,3),(f.FWeight-(isnull(d.cWeight,0)))) as Weight,Convert(decimal(23,3),(f.FVOLUME-(isnull(d.cVolume,0)))) as Volume
                                                    ,CombineNO,CustomerId,GoodsName,ShippingMethodNumber,ShippingMethodName,ShippingMethodId,a.GoodsNatureName,Status,a.Remarks
                                                    ,a.GoodsNatureId,IsCombine,a.CreateDate,ShippingChannelId,ShippingChannelNumber,ShippingChannelName
                                                    ,WriteOffStatus,WriteOffAmount,Freight,Tax,ExtrasAmount,PrintFormatId,PrintFormatName,c.Name as PortName
                                                    ,DeliveryCharge,PackingCharge,SpecialOperationFee,PayCharge,TotalAmount,ChannelRemark,ChannelSupplierRemark,ChannelSupplierId                                                             
                                                    ,CustomerVolume,UnitPrice,PreferentialAmount,ChargeVolume,a.TrackNo,a.OrderType,PackedDate
                                                    ,Postcode,Address,Tel,Marks,Consignees,a.PortId ,a.SalerName,a.SalerId,d.IsEstimated,e.ExpressNo, Convert(varchar, Convert(float, f.FLENGTH))+'*'+Convert(varchar, Convert(float, f.FWidth))+'*'+Convert(varchar, Convert(float, f.FHEIGHT))+'*'+ Convert(varchar, Convert(float, f.FQTY)) Size
                                                    from V_SAL_WayBill a left join V_BD_Channel_supplier b on a.ChannelSupplierId=b.Id left join V_BD_SupportInfo c on a.PortId=c.Id  
                                                    left join (select t3.FWAYBILLID,  STUFF((select ',' + t1.FEXPRESSNO from T_SAL_DELIVERYEXPRESS t1 left join T_SAL_WAYBILL_E t2 
                                                            on t1.FID = t2.FEXPRESSID where t2.FWAYBILLID=t3.FWAYBILLID for xml path('')),1,1,'') as ExpressNo
                                                            from T_SAL_WAYBILL_E t3 group by t3.FWAYBILLID ) e on a.Id = e.FWAYBILLID  
                                                    left join T_SAL_WAYBILL_V f on a.Id = f.FWAYBILLID 
													 left join (select FWAYBILLID,FVOLUMEID,sum(FQTY) as cQty,sum(FWeight)as cWeight,sum(FVOLUME) AS cVolume,
                                                    case FWAYBILLID when null then '' else '已预装柜' end as IsEstimated from T_SAL_CONTAINER_W  group by FWAYBILLID,FVOLUMEID) as d
                                                    on a.Id=d.FWAYBILLID and f.FID=d.FVOLUMEID
                                                    {0} and ((f.FQTY - (isnull(d.cQty, 0)) > 0 or f.FVolume - (isnull(d.cVolume, 0)) > 0) ) order by CreateDate ,Marks desc, a.Id desc;", sqlwhere);
                    // Selected lines that are fully loaded are filtered out by the query, so a
                    // selection made only of such lines leads to the exception below.
                    wayBillModels = conn.Query<V_WayBillModel>(sql, new { Ids = batchOperateById.IdCollection }).ToList();
                }
                if (wayBillModels.Count < 1)
                {
                    throw new Exception("没有库存可以导出！");
                }
                excelFileName = "Stock" + string.Format(@"{0}.xlsx", DateTime.Now.ToString("yyyyMMddHHmmss"));
                var templatePath = ConfigHelper.GetConfigValue(ConfigKey.ExportFilePath);
                string path = string.Format(@"{0}\{1}", templatePath, ExportFilePath.ExportPath);
                string file = string.Format(@"{0}\{1}", templatePath, ExportFilePath.WaitShipTemplate);
                var result = "";
                // Always uses the general stock writer, with no branch on login company as in the
                // waybill-level export.
                result = ExcelHeper.PrintStockList(userSession, file, string.Format(@"{0}\{1}", path, excelFileName), wayBillModels);
            }
            catch (System.Exception ex)
            {
                throw ex;
            }
            return excelFileName;
        }
    }
}
