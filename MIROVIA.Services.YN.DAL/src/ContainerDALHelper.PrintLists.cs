/*
 * Builds Excel print lists for shipping containers from SQL Server data read with Dapper: a
 * counting-cabinet list, a customs declaration list, a handover list, an unloading list and a
 * commercial invoice list. Each public method first checks the selected container numbers and then
 * opens one connection. It queries container, waybill or volume rows, resolves the template and
 * output paths under the configured export root, and calls FileHelper.DeleteSpecialDirectoryData
 * on the output folder. It then hands the rows to an ExcelHeper writer chosen by
 * userSession.LoginCompany. The per-container methods run a second query for each container on the
 * same connection and write one workbook per container, while the others write one workbook for
 * the whole selection.
 */
using Dapper;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using MIROVIA.Services.YN.Library;
using MIROVIA.Services.YN.Model;

namespace MIROVIA.Services.YN.DAL
{
    /// <summary>
    /// 柜子打印辅助类
    /// </summary>
    public partial class ContainerDALHelper
    {
        /// <summary>
        /// 打印分柜清单
        /// </summary>
        /// <param name="userSession"></param>
        /// <returns></returns>
        public static string  PrintCountingCabinetList(UserSession userSession,InsideNOCollectionModel insideNOCollectionModel)
        {
            // Stays empty until a workbook name is built; when no rows are found the method throws
            // instead of returning it.
            string excelFileName = "";
            // The always-true predicate lets the container filter be appended with a leading
            // "and", giving " 1=1 and d.InsideNO in @InsideNOs".
            string sqlWhere = " 1=1 ";
            try
            {
                // A null model or an empty number collection is rejected before any database work.
                if (insideNOCollectionModel == null || insideNOCollectionModel.InsideNOCollection.Count <= 0)
                {
                    throw new Exception("请至少选择一个柜子！");
                }

                // The comma-joined text is used only in error messages and never in SQL; for
                // example, numbers A1 and B2 become "A1,B2".
                string insideNOs = string.Join(",", insideNOCollectionModel.InsideNOCollection.ToArray());
                sqlWhere = sqlWhere + "and d.InsideNO in @InsideNOs";
                //获取柜子数据
                List<ContainerSendModel> containerSendCollection = new List<ContainerSendModel>();
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    //获取柜子数据
                    string sql = string.Format(@"select d.InsideNO,d.ExternalNO,d.TitleNO,d.EstimatedArrivalDate, d.ExpectedDeliveryDate,
                                       d.InsideNO ,d.CreateDate ,d.LoadingDate
                                         from V_SAL_WayBill a  
                                         left join V_SAL_ContrainerEntry c on a.Id =c.BillId  
                                         left join V_SAL_Container d on c.ContainerId=d.Id 
                                         where {0}  group by d.InsideNO,d.ExternalNO,d.TitleNO,d.EstimatedArrivalDate, d.ExpectedDeliveryDate
                                        ,d.InsideNO ,d.CreateDate,d.LoadingDate ;", sqlWhere);
                    // Dapper expands the array bound to @InsideNOs into one parameter per element,
                    // so the IN list stays parameterized. Grouping by every selected column
                    // collapses the one-row-per-waybill join into one row per distinct container.
                    // The filter on d columns discards rows where no container was joined.
                    containerSendCollection = conn.Query<ContainerSendModel>(sql, new { InsideNOs = insideNOCollectionModel.InsideNOCollection.ToArray() }).ToList();
                    // An empty result means none of the selected containers is linked to a
                    // waybill, and the else branch then throws.
                    if (containerSendCollection != null && containerSendCollection.Count > 0)
                    {
                        // The template and the output folder both sit under the configured export
                        // root, each joined with a backslash: {root}\{ExportPath} for output and
                        // {root}\{template} for the template.
                        string exportPath = ConfigHelper.GetConfigValue(ConfigKey.ExportFilePath);
                        string exportTemplPath = string.Format(@"{0}\{1}", exportPath, ExportFilePath.ExportPath);
                        string templatePath = string.Format(@"{0}\{1}", exportPath, ExportFilePath.CountingCabinetListTemplate);                       
                        // This runs once per call, before any workbook of this call is written, so
                        // the files produced in the loop below are not affected by it.
                        FileHelper.DeleteSpecialDirectoryData(exportTemplPath,5);
                        // Each container is filled and printed in turn on the still-open
                        // connection. An exception for one container stops the loop, and workbooks
                        // already written for earlier containers remain in the folder.
                        for (int i = 0; i < containerSendCollection.Count; i++)
                        {
                            containerSendCollection[i].SendWayBillCollection = new List<SendWaybillModel>();
                            
                                // Per-waybill totals come from T_SAL_CONTAINER_W, summed per
                                // waybill and container. The join matches on both keys, so only
                                // quantities loaded into this container count. Weight is converted
                                // to int and volume to three decimals. Rows are ordered by entry
                                // serial number and then by waybill number, which sets the row
                                // order of the printed list.
                                sql = string.Format(@"select 
                            d.InsideNO,a.Marks as ShippingMarksNumber,a.Address as ShipAddress,a.Tel as ShipToTel,a.Postcode,a.Consignees as ShipToContact,a.CustomerName,
                            a.GoodsName,a.Remarks,convert(int,b.Weight) as Weight,b.QTY,convert(decimal(18,3),b.Volume) as Volume,a.Number,a.StorageDate,c.SerialNumber,a.SalerName,
                            a.GoodsNatureName
                            from V_SAL_WayBill a  
                            left join V_SAL_ContrainerEntry c on a.Id =c.BillId  
                            left join V_SAL_Container d on c.ContainerId=d.Id 
                            left join (select FWAYBILLID,sum(FQTY) as QTY,sum(FWeight)as Weight,sum(FVOLUME) AS Volume,FCONTAINERID
                            from T_SAL_CONTAINER_W  group by FWAYBILLID,FCONTAINERID) as b on b.FWAYBILLID=a.Id and b.FCONTAINERID=d.Id
                             where d.InsideNO=@InsideNO group by a.GoodsName,a.Remarks,b.Weight,b.QTY,b.Volume,a.Number,a.SalerName,a.GoodsNatureName,
						 d.InsideNO  ,a.Marks ,a.Address,a.Tel,a.Postcode,a.Consignees,a.CustomerName,a.StorageDate,c.SerialNumber order by c.SerialNumber,a.Number");
                            containerSendCollection[i].SendWayBillCollection = conn.Query<SendWaybillModel>(sql, new { InsideNO = containerSendCollection[i].InsideNO }).ToList();


                            if (containerSendCollection[i].SendWayBillCollection.Count > 0)
                            {
                                // The name is rebuilt for every container, so the value returned
                                // at the end belongs to the last container processed. The
                                // timestamp has second precision (year through second, 14 digits),
                                // so names within one call differ by their InsideNO part.
                                excelFileName = ExcelHeper.RemoveSpecialCharacter(containerSendCollection[i].InsideNO) + "_DSD_" + string.Format("{0}.xlsx", DateTime.Now.ToString("yyyyMMddHHmmss"));
                                // For this one login company the external number is inserted
                                // between the inside number and the _DSD_ marker. Both numbers are
                                // passed through RemoveSpecialCharacter.
                                if (userSession.LoginCompany == "银合")
                                {
                                    excelFileName = ExcelHeper.RemoveSpecialCharacter(containerSendCollection[i].InsideNO) + "_" + ExcelHeper.RemoveSpecialCharacter(containerSendCollection[i].ExternalNO) + "_DSD_" + string.Format("{0}.xlsx", DateTime.Now.ToString("yyyyMMddHHmmss"));
                                }
                               
                                string result = "";
                                // The writer is chosen by exact LoginCompany match: one company
                                // gets the _LK writer, two others share the _QS writer, and every
                                // other company uses the default writer. The returned string is
                                // not examined afterwards.
                                if (userSession.LoginCompany == "伦凯")
                                {
                                    result = ExcelHeper.PrintCountingCabinetList_LK(userSession, templatePath, string.Format(@"{0}\{1}", exportTemplPath, excelFileName), containerSendCollection[i]);
                                }
                                else if (userSession.LoginCompany == "骐盛" || userSession.LoginCompany == "迦德利")
                                {
                                    result = ExcelHeper.PrintCountingCabinetList_QS(userSession, templatePath, string.Format(@"{0}\{1}", exportTemplPath, excelFileName), containerSendCollection[i]);
                                }
                                else
                                {
                                    result = ExcelHeper.PrintCountingCabinetList(userSession, templatePath, string.Format(@"{0}\{1}", exportTemplPath, excelFileName), containerSendCollection[i]);
                                }
                            }
                            else
                            {
                                // Raised when a container from the first query has no detail rows
                                // under the per-container query. The message names that single
                                // container.
                                throw new Exception(string.Format("{0}柜未选择任何运单，不能打印清单！！", containerSendCollection[i].InsideNO));
                            }
                        }
                    }
                    else
                    {
                        // The message lists every selected number, because the grouped query
                        // cannot tell which of them lacked waybills.
                        throw new Exception(string.Format("{0}等柜未选择任何运单，不能打印清单！！", insideNOs));
                    }

                }

            }
            catch (Exception ex)
            {
                // Every failure, including the validation messages above, reaches the caller as an
                // exception, and no file name is returned in that case.
                throw ex;
            }
            // On success this holds the name of the last workbook written, without its folder
            // path.
            return excelFileName;
        }

        /// <summary>
        /// 打印报关清单
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="insideNOCollectionModel"></param>
        /// <returns></returns>
        public static string PrintCustomsDeclarationList(UserSession userSession, InsideNOCollectionModel insideNOCollectionModel)
        {
            string excelFileName = "";
            string sqlWhere = " 1=1 ";
            try
            {
                if (insideNOCollectionModel == null || insideNOCollectionModel.InsideNOCollection.Count <= 0)
                {
                    throw new Exception("请至少选择一个柜子！");
                }

                // As in the counting-cabinet list, this joined text only feeds the file name and
                // the error message.
                string insideNOs = string.Join(",", insideNOCollectionModel.InsideNOCollection.ToArray());
                sqlWhere = sqlWhere + "and d.InsideNO in @InsideNOs";
                List<WayBillVolumeModel> waybillVolumeCollection = new List<WayBillVolumeModel>();
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {

                    string sql = "";

                       
                        // Reads per-piece volume rows from T_SAL_WAYBILL_V for all waybills linked
                        // to any selected container, in a single query instead of one per
                        // container. CreateDate uses conversion style 20, which gives yyyy-mm-dd
                        // hh:mi:ss text. Ordering by waybill id keeps the pieces of each waybill
                        // together.
                        sql = string.Format(@"select a.FID as Id,a.FLENGTH as Length,a.FWIDTH as Width,a.FHEIGHT as Height,a.FVOLUME as Volume, Convert(nvarchar,a.FCREATEDATE,20) as CreateDate
                                        ,a.FWEIGHT as Weight,a.FQTY as QTY,a.FISFULLVOLUME as IsFullVolume,b.CustomerName
                                       ,a.FGOODSNAME as GoodsName,a.FGoodsEnName as GoodsEnName,a.FPCS as PCS,a.FRemarks as Remarks,FPICTURE as Picture 
                                        from T_SAL_WAYBILL_V a left join V_SAL_WAYBILL b on b.Id=a.FWAYBILLID
                                        left join V_SAL_ContrainerEntry c on a.FWAYBILLID =c.BillId  
                                        left join V_SAL_Container d on c.ContainerId=d.Id   where {0}  ORDER BY a.FWAYBILLID;",sqlWhere);
                        waybillVolumeCollection = conn.Query<WayBillVolumeModel>(sql, new { InsideNOs = insideNOCollectionModel.InsideNOCollection.ToArray() }).ToList();
                    
                    
                    // With no volume rows the method throws before touching the export folder.
                    if (waybillVolumeCollection != null && waybillVolumeCollection.Count > 0)
                    {
                        string exportPath = ConfigHelper.GetConfigValue(ConfigKey.ExportFilePath);
                        string exportTemplPath = string.Format(@"{0}\{1}", exportPath, ExportFilePath.ExportPath);
                        string templatePath = string.Format(@"{0}\{1}", exportPath, ExportFilePath.CustomsDeclarationListTemplate);                       
                        FileHelper.DeleteSpecialDirectoryData(exportTemplPath, 5);

                        // One workbook covers all selected containers, so the name is built from
                        // the comma-joined number list passed through RemoveSpecialCharacter. For
                        // example, A1 and B2 give a name built from "A1,B2", then _报关清单_, then the
                        // timestamp.
                        excelFileName = ExcelHeper.RemoveSpecialCharacter(insideNOs) + "_报关清单_" + string.Format("{0}.xlsx", DateTime.Now.ToString("yyyyMMddHHmmss"));

                        string result = "";
                        //这两家公司用相同模板
                        if (userSession.LoginCompany == "伦凯" || userSession.LoginCompany == "正奇")
                        {
                            // Only these two LoginCompany values reach the writer. For any other
                            // company the name is still returned, but no writer is called.
                            result = ExcelHeper.PrintCustomsDeclarationList(userSession, templatePath, string.Format(@"{0}\{1}", exportTemplPath, excelFileName), waybillVolumeCollection);
                        }
                       
                    }
                    else
                    {
                        // Raised when none of the selected containers has any volume rows through
                        // its waybills.
                        throw new Exception(string.Format("{0}等柜未选择任何运单，不能打印清单！！", insideNOs));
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
        /// 打印交接清单
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="insideNOCollectionModel"></param>
        /// <returns></returns>
        public static string PrintHandoverList(UserSession userSession, InsideNOCollectionModel insideNOCollectionModel)
        {
            string excelFileName = "";
            string sqlWhere = " 1=1 ";
            try
            {
                if (insideNOCollectionModel == null || insideNOCollectionModel.InsideNOCollection.Count <= 0)
                {
                    throw new Exception("请至少选择一个柜子！");
                }

                string insideNOs = string.Join(",", insideNOCollectionModel.InsideNOCollection.ToArray());
                // The same parameterized IN filter as above. Here d is reached through
                // T_SAL_CONTAINER_W instead of the container entry view.
                sqlWhere = sqlWhere + "and d.InsideNO in @InsideNOs";
                List<ContainerHandoverListModel> waybillVolumeCollection = new List<ContainerHandoverListModel>();
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {

                    string sql = "";


                    // The container link goes through T_SAL_CONTAINER_W, joined on waybill id,
                    // instead of V_SAL_ContrainerEntry. Seq numbers the pieces within a waybill
                    // using subquery e, which finds each waybill's lowest FID. For example, FIDs
                    // 40, 41 and 42 with Vid 40 give Seq 1, 2 and 3. The result counts 1, 2, 3…
                    // only when a waybill's FIDs are consecutive.
                    sql = string.Format(@"select b.Id as WaybillId,b.Marks, a.FID as Id,(a.FId+1-e.Vid) as Seq, a.FLENGTH as Length,a.FWIDTH as Width,a.FHEIGHT as Height,a.FVOLUME as Volume, Convert(nvarchar,a.FCREATEDATE,20) as CreateDate
                                        ,a.FWEIGHT as Weight,a.FQTY as QTY,a.FISFULLVOLUME as IsFullVolume,b.CustomerName
                                       ,a.FGOODSNAME as GoodsName,a.FGoodsEnName as GoodsEnName,a.FPCS as PCS,a.FRemarks as Remarks,FPICTURE as Picture 
                                        from T_SAL_WAYBILL_V a left join V_SAL_WAYBILL b on b.Id=a.FWAYBILLID 
                                        left join T_SAL_CONTAINER_W c on c.FWAYBILLID=b.Id 
                                        left join V_SAL_Container d on c.FContainerId=d.Id 
										left join (select Min(FID) Vid,FWAYBILLID from T_SAL_WAYBILL_V group by FWAYBILLID ) e on e.FWAYBILLID=b.Id  where {0}  ORDER BY a.FWAYBILLID;", sqlWhere);
                    // The rows are bound to ContainerHandoverListModel, so the Seq, WaybillId and
                    // Marks aliases must match its property names.
                    waybillVolumeCollection = conn.Query<ContainerHandoverListModel>(sql, new { InsideNOs = insideNOCollectionModel.InsideNOCollection.ToArray() }).ToList();


                    if (waybillVolumeCollection != null && waybillVolumeCollection.Count > 0)
                    {
                        string exportPath = ConfigHelper.GetConfigValue(ConfigKey.ExportFilePath);
                        string exportTemplPath = string.Format(@"{0}\{1}", exportPath, ExportFilePath.ExportPath);
                        string templatePath = string.Format(@"{0}\{1}", exportPath, ExportFilePath.HandoverListTemplate);
                        FileHelper.DeleteSpecialDirectoryData(exportTemplPath, 5);

                        // One workbook covers the whole selection, so the name carries the joined
                        // number list and the _交接清单_ marker.
                        excelFileName = ExcelHeper.RemoveSpecialCharacter(insideNOs) + "_交接清单_" + string.Format("{0}.xlsx", DateTime.Now.ToString("yyyyMMddHHmmss"));

                        string result = "";
                        //这两家公司用相同模板
                        if (userSession.LoginCompany == "伦凯" || userSession.LoginCompany == "正奇")
                        {
                            // As with the customs list, only these two LoginCompany values produce
                            // a workbook.
                            result = ExcelHeper.PrintHandoverList(userSession, templatePath, string.Format(@"{0}\{1}", exportTemplPath, excelFileName), waybillVolumeCollection);
                        }

                    }
                    else
                    {
                        // Raised when no selected container is linked to any volume row.
                        throw new Exception(string.Format("{0}等柜未选择任何运单，不能打印清单！！", insideNOs));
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
        /// 打印卸柜单
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="insideNOCollectionModel"></param>
        /// <returns></returns>
        public static string PrintUnloadingList(UserSession userSession, InsideNOCollectionModel insideNOCollectionModel)
        {
            string excelFileName = "";
            string sqlWhere = " 1=1 ";
            try
            {
                if (insideNOCollectionModel == null || insideNOCollectionModel.InsideNOCollection.Count <= 0)
                {
                    throw new Exception("请至少选择一个柜子！");
                }

                string insideNOs = string.Join(",", insideNOCollectionModel.InsideNOCollection.ToArray());
                // The same parameterized IN filter as in the counting-cabinet list. This method's
                // first query and loop follow that list's structure.
                sqlWhere = sqlWhere + "and d.InsideNO in @InsideNOs";
                //获取柜子数据
                List<ContainerSendModel> containerSendCollection = new List<ContainerSendModel>();
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    //获取柜子数据
                    string sql = string.Format(@"select d.InsideNO,d.ExternalNO,d.TitleNO,d.EstimatedArrivalDate, d.ExpectedDeliveryDate,
                                       d.InsideNO ,d.CreateDate ,d.LoadingDate
                                         from V_SAL_WayBill a  
                                         left join V_SAL_ContrainerEntry c on a.Id =c.BillId  
                                         left join V_SAL_Container d on c.ContainerId=d.Id 
                                         where {0}  group by d.InsideNO,d.ExternalNO,d.TitleNO,d.EstimatedArrivalDate, d.ExpectedDeliveryDate
                                        ,d.InsideNO ,d.CreateDate,d.LoadingDate ;", sqlWhere);
                    containerSendCollection = conn.Query<ContainerSendModel>(sql, new { InsideNOs = insideNOCollectionModel.InsideNOCollection.ToArray() }).ToList();
                    if (containerSendCollection != null && containerSendCollection.Count > 0)
                    {
                        string exportPath = ConfigHelper.GetConfigValue(ConfigKey.ExportFilePath);
                        string exportTemplPath = string.Format(@"{0}\{1}", exportPath, ExportFilePath.ExportPath);
                        // Only the template differs from the counting-cabinet list. Output goes to
                        // the same export folder.
                        string templatePath = string.Format(@"{0}\{1}", exportPath, ExportFilePath.UnloadingListTemplate);
                        FileHelper.DeleteSpecialDirectoryData(exportTemplPath, 5);
                        for (int i = 0; i < containerSendCollection.Count; i++)
                        {
                            containerSendCollection[i].SendWayBillCollection = new List<SendWaybillModel>();

                            // This has the same structure as the counting-cabinet detail query,
                            // with totals per waybill and container and the same ordering. It
                            // selects Address, Tel and Consignees under their own names, adds
                            // CreateDate, and leaves out SalerName and GoodsNatureName.
                            sql = string.Format(@"select 
                            d.InsideNO,a.Marks as ShippingMarksNumber,a.Address,a.Tel ,a.Postcode,a.Consignees ,a.CustomerName,a.StorageDate,
                            a.GoodsName,a.Remarks,convert(int,b.Weight) as Weight,b.QTY,convert(decimal(18,3),b.Volume) as Volume,a.Number,a.CreateDate,c.SerialNumber
                            from V_SAL_WayBill a  
                            left join V_SAL_ContrainerEntry c on a.Id =c.BillId  
                            left join V_SAL_Container d on c.ContainerId=d.Id 
                            left join (select FWAYBILLID,sum(FQTY) as QTY,sum(FWeight)as Weight,sum(FVOLUME) AS Volume,FCONTAINERID
                            from T_SAL_CONTAINER_W  group by FWAYBILLID,FCONTAINERID) as b on b.FWAYBILLID=a.Id and b.FCONTAINERID=d.Id
                             where d.InsideNO=@InsideNO group by a.GoodsName,a.Remarks,b.Weight,b.QTY,b.Volume,a.Number,a.StorageDate,
						 d.InsideNO  ,a.Marks ,a.Address,a.Tel,a.Postcode,a.Consignees,a.CustomerName,a.CreateDate,c.SerialNumber order by c.SerialNumber,a.Number");
                            containerSendCollection[i].SendWayBillCollection = conn.Query<SendWaybillModel>(sql, new { InsideNO = containerSendCollection[i].InsideNO }).ToList();


                            if (containerSendCollection[i].SendWayBillCollection.Count > 0)
                            {
                                // Unlike the counting-cabinet name, the external number is never
                                // added here, whatever the company.
                                excelFileName =ExcelHeper.RemoveSpecialCharacter(containerSendCollection[i].InsideNO)+"_卸柜单_"+ string.Format("{0}.xlsx", DateTime.Now.ToString("yyyyMMddHHmmss"));

                                string result = "";

                                // An exact LoginCompany match picks the _MF writer for one company
                                // and the _QS writer for two others. All other companies get the
                                // default writer.
                                if(userSession.LoginCompany=="闽菲")
                                {
                                    result = ExcelHeper.PrintUnloadingList_MF(userSession, templatePath, string.Format(@"{0}\{1}", exportTemplPath, excelFileName), containerSendCollection[i]);
                                }
                                else if(userSession.LoginCompany == "骐盛" || userSession.LoginCompany == "迦德利")
                                {
                                    result = ExcelHeper.PrintUnloadingList_QS(userSession, templatePath, string.Format(@"{0}\{1}", exportTemplPath, excelFileName), containerSendCollection[i]);
                                }
                                else
                                {                              
                                        result = ExcelHeper.PrintUnloadingList(userSession, templatePath, string.Format(@"{0}\{1}", exportTemplPath, excelFileName), containerSendCollection[i]);                               
                                }
                            }
                            else
                            {
                                // Raised for the first container whose detail query returns
                                // nothing. Workbooks written for earlier containers remain.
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
            catch (Exception ex)
            {
                throw ex;
            }
            return excelFileName;
        }
        /// <summary>
        /// 打印装箱/装柜发票清单
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="containerModel"></param>
        /// <returns></returns>
        public static string PrintCommercialInvoiceList(UserSession userSession, ContainerModel containerModel)
        {
            string excelFileName = "";
            // Starts blank because the fixed container filter, e.InsideNO=@InsideNO, is written
            // into the query itself. This string holds only the optional marks clause.
            string sqlWhere = "  ";
            try
            {
                // Only a null model is rejected. A blank InsideNO passes this check and is bound
                // into the query as it is.
                if (containerModel == null )
                {
                    throw new Exception("请至少选择一个柜子！");
                }

                // A non-blank Marks narrows the list to waybills whose marks or number equal it.
                // For example, M01 keeps rows with Marks M01 and also rows with Number M01. Marks
                // is always bound below and is simply unused when the clause is absent.
                if(!string.IsNullOrWhiteSpace(containerModel.Marks))
                {
                    sqlWhere = sqlWhere + " and (a.Marks=@Marks or a.Number=@Marks)";
                }
                //获取柜子数据
                List<ContainerSendModel> containerSendCollection = new List<ContainerSendModel>();
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    //获取柜子数据
                    string exportPath = ConfigHelper.GetConfigValue(ConfigKey.ExportFilePath);
                    // Unlike the other methods, the paths are resolved and
                    // FileHelper.DeleteSpecialDirectoryData is called before any query. That step
                    // therefore runs even when the container turns out to have no invoice data.
                    string exportTemplPath = string.Format(@"{0}\{1}", exportPath, ExportFilePath.ExportPath);
                    string templatePath = string.Format(@"{0}\{1}", exportPath, ExportFilePath.CommercialInvoiceListTemplate);
                    //删除下载文件
                    FileHelper.DeleteSpecialDirectoryData(exportTemplPath, 5);
                    List<SendWaybillModel> waybillCollection = new List<SendWaybillModel>();
                    // The inner join to V_SAL_Container keeps only waybills loaded into a
                    // container. Subqueries f, g and h each take expenses with FPAYMENTMETHOD '到付'
                    // for one fee code, together with the currency symbol. Subquery i sums the
                    // amounts of all other codes per waybill, so OtherFee is one value per waybill
                    // with no symbol. Consignee, phone and address are joined with commas into one
                    // Address column.
                    string sql = string.Format(@"select a.Id,a.Number, a.CustomerName,a.Marks as ShippingMarksNumber, 
                        e.LoadingDate,e.InsideNO,
                        a.Consignees+','+a.Tel+','+a.Address as Address,
                        c.FUEN as UEN,a.IsSeparateCustomsClearance ,c.FCOMPANYNAME as UENCOMPANY,
                        a.QTY,
                        f.FAMOUNT as Freight,f.FSYSMBOL as YFSysbol,
                        g.FAMOUNT as Tax,g.FSYSMBOL as XFSYFSysbol,
                        h.FAMOUNT as CustomsClearanceFee,h.FSYSMBOL as QGFSysbol,
                        i.FAMOUNT as OtherFee  ,a.PsRemarks  

                        from V_SAL_WayBill a 
                        left join  V_SAL_WayBill_fee b on a.Id=b.Id
                        left join T_SAL_WAYBILL_Q c on a.Id=c.FWAYBILLID 
                        left join V_SAL_ContrainerEntry d on a.Id =d.BillId 
                        inner join V_SAL_Container e on d.ContainerId=e.Id 
                        left join (select t1.FWAYBILLID,t3.FSYSMBOL,FAMOUNT from T_BD_EXPENSE t1 left join T_BD_SUPPORTINFO t2 on t1.FFEETYPEID=t2.FID 
                        left join T_BD_CURRENCY t3 on t1.FCURRENCYID=t3.FID  where t2.FNUMBER='YF' and FPAYMENTMETHOD='到付') as  f on a.Id=f.FWAYBILLID

                        left join (select t1.FWAYBILLID,t3.FSYSMBOL,FAMOUNT from T_BD_EXPENSE t1 left join T_BD_SUPPORTINFO t2 on t1.FFEETYPEID=t2.FID
                        left join T_BD_CURRENCY t3 on t1.FCURRENCYID=t3.FID   where t2.FNUMBER='SF' and FPAYMENTMETHOD='到付') g on a.Id=g.FWAYBILLID

                        left join (select t1.FWAYBILLID,t3.FSYSMBOL,FAMOUNT from T_BD_EXPENSE t1 left join T_BD_SUPPORTINFO t2 on t1.FFEETYPEID=t2.FID 
                        left join T_BD_CURRENCY t3 on t1.FCURRENCYID=t3.FID   where t2.FNUMBER='QGF' and FPAYMENTMETHOD='到付') h on a.Id=h.FWAYBILLID

                        left join (select t1.FWAYBILLID,sum(FAMOUNT) as FAMOUNT from T_BD_EXPENSE t1 left join T_BD_SUPPORTINFO t2 on t1.FFEETYPEID=t2.FID 
                        left join T_BD_CURRENCY t3 on t1.FCURRENCYID=t3.FID   where t2.FNUMBER not in('YF','SF','QGF') and FPAYMENTMETHOD='到付' group by FWAYBILLID) i on a.Id=i.FWAYBILLID where e.InsideNO=@InsideNO {0} order by d.SerialNumber,a.Number",sqlWhere);
                    // Both parameters are always supplied. Dapper binds Marks even when the marks
                    // clause is absent.
                    waybillCollection = conn.Query<SendWaybillModel>(sql, new { InsideNO = containerModel.InsideNO, Marks = containerModel.Marks }).ToList();

                    bool IsExistsData = false;
                    // One query per waybill loads its declaration lines with their currency name.
                    // The flag becomes true as soon as any waybill has at least one line and never
                    // turns back.
                    for (int i = 0; i < waybillCollection.Count; i++)
                    {
                         sql = string.Format(@"select a.FID as Id,FDECLARENAME as DeclareName,FQTY as QTY,FPRICE as Price,FAMOUNT as Amount,FDECLAREENNAME as DeclareEnName,
                                    FOUTQTY as OutQTY,b.fname as CurrencyName from T_SAL_WAYBILL_D a left join T_BD_CURRENCY b on a.FCURRENCYID=b.fid  where FWAYBILLID=@Id;");

                        // DeclareCollection is set for every waybill, even to an empty list,
                        // before the workbook is written.
                        waybillCollection[i].DeclareCollection= conn.Query<WayBillDeclareModel>(sql,new { Id = waybillCollection[i].Id }).ToList();
                        if (waybillCollection[i].DeclareCollection.Count > 0)
                        {
                            IsExistsData = true;
                        }

                    }
                    //是否存在发票
                    if (!IsExistsData)
                    {
                        // Thrown when no waybill has declaration lines. This includes the case
                        // where the container query returned no waybills at all, because the loop
                        // then never runs.
                        throw new Exception(string.Format("您选择的柜子{0}没有发票信息！", containerModel.InsideNO));

                    }
                    // The name uses only the inside number and _FP_ plus the timestamp. A marks
                    // filter does not change it.
                    excelFileName = ExcelHeper.RemoveSpecialCharacter(containerModel.InsideNO) + "_FP_" + string.Format("{0}.xlsx", DateTime.Now.ToString("yyyyMMddHHmmss"));

                    // All waybills are passed to the writer, including those whose
                    // DeclareCollection is empty. The writer's return value is not checked.
                    string result = ExcelHeper.PrintCommercialInvoiceList(userSession, templatePath, string.Format(@"{0}\{1}", exportTemplPath, excelFileName), waybillCollection);
                   
                }
            }
            catch (Exception ex)
            {
                // Validation, query and writer failures all reach the caller, and no file name is
                // returned.
                throw ex;
            }
            // Returns the name only. Callers must combine it with the export folder to locate the
            // file.
            return excelFileName;
        }
    }
}
