/*
 * Reads, exports and labels waybill records in SQL Server through Dapper; each method opens its
 * own SqlConnection from ConfigHelper's connection string, runs text queries with bound parameters
 * and maps the columns to model properties by alias name. The list query builds a WHERE clause
 * from the search model plus status and keyword filters. The detail query fills one model from
 * three separate result sets. Label downloads fetch label rows and then write an operation log on
 * the same open connection. Exports load rows, purge old files from the export folder, fill an
 * Excel template through ExcelHeper and return only the new file name, and each method rethrows
 * any exception it catches.
 */
using Dapper;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using MIROVIA.Services.YN.Library;
using MIROVIA.Services.YN.Model;

namespace MIROVIA.Services.YN.DAL
{
    public partial class WayBillDALHelper
    {

        /// <summary>
        /// h5端收货单列表查询
        /// </summary>
        /// <param name="v_WayBillModel"></param>
        /// <returns></returns>
        public static List<V_WayBillModel> QueryGroupWayBillbyH5(V_WayBillModel v_WayBillModel)
        {
            List<V_WayBillModel> wayBillModelsCollection = new List<V_WayBillModel>();
            try
            {
                // Holds a comma-separated status list that is turned into an IN filter, but only
                // when FormNO contains "SY" in any letter case; otherwise any Status the caller
                // sent is discarded.
                string Statusstr = "";
                if (v_WayBillModel != null && !string.IsNullOrWhiteSpace(v_WayBillModel.Status))
                {
                    if (v_WayBillModel.FormNO != null && v_WayBillModel.FormNO.ToUpper().Contains("SY"))
                    {
                        Statusstr = v_WayBillModel.Status;
                    }
                    // Clears Status on the caller's own object so GetSearchFormate does not turn
                    // the raw comma list into an equality condition. Example: Status "1,2" with
                    // FormNO "sy01" keeps "1,2" here and leaves Status null on the model.
                    v_WayBillModel.Status = null;
                }

                // The returned PKField and QueryField decide the base filter below: a non-empty
                // PKField limits the query to a single waybill by Id, otherwise any QueryField
                // text is appended after the "a." alias.
                SearchFormateModel searchFormate = CommonFunctionHelper.GetSearchFormate<V_WayBillModel>(v_WayBillModel);
                // Starting from " 1=1 " lets every later condition be appended with a leading
                // "and" whether or not an earlier one was added.
                string strWhere = " 1=1 ";
                if (!string.IsNullOrWhiteSpace(searchFormate.PKField))
                {
                    strWhere += string.Format(" and a.Id=@Id");
                }
                else if (!string.IsNullOrWhiteSpace(searchFormate.QueryField))
                    strWhere += (" and a." + searchFormate.QueryField);
                // Binds the model's properties by name, so @Id and @Keywords in the WHERE text
                // take their values from the same object that was searched; because Status was
                // cleared above, it is not bound as a value.
                DynamicParameters parameters = new DynamicParameters(v_WayBillModel);
                if (!string.IsNullOrWhiteSpace(Statusstr))
                {
                    strWhere += " and a.Status in @StatusList ";
                    // Dapper expands the string array into one parameter per element, so "1,2"
                    // becomes a.Status in ("1","2"); the parts are not trimmed, so "1, 2" would
                    // compare against " 2".
                    parameters.Add("StatusList", Statusstr.Split(','));
                }
                if (!string.IsNullOrWhiteSpace(v_WayBillModel.Keywords))
                {
                    // A keyword matches a waybill in three ways: an exact express number linked
                    // through T_SAL_WAYBILL_E, an Id containing the keyword, or a Consignees value
                    // ending with it.
                    strWhere += @"and (a.Id in (SELECT a.FWAYBILLID FROM T_SAL_WAYBILL_E a left join T_SAL_DELIVERYEXPRESS b on a.FEXPRESSID=b.FID
                                where FEXPRESSNO = @Keywords) or (a.Id like '%'+@Keywords+'%' or a.Consignees like '%'+@Keywords)) ";
                }
                // Receives strWhere by reference, so any condition it derives from FormNO is added
                // to the same WHERE text before it is placed in the query.
                CommonFunctionDALHelper.GetDefaultProcessStatus(v_WayBillModel.FormNO, ref strWhere);
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // Subquery e joins every container InsideNO of a waybill into a comma list
                    // with STUFF and FOR XML PATH (for example "A1,B2") and keeps the highest
                    // ContainerId, which d uses for EstimatedArrivalDate. Subquery f counts linked
                    // express records and sums their pieces, and i counts images. Only rows whose
                    // GroupId is greater than zero, with null treated as 0, are returned, newest
                    // Id first.
                    string sql = string.Format(@"select a.Id,a.Number,CustomerNumber,a.CustomerName,a.QTY,a.Weight,CombineNO,CustomerId,a.GroupId
                                                ,a.Volume,a.GoodsName,ShippingMethodNumber,ShippingMethodName,ShippingMethodId,a.GoodsNatureName,a.Status,a.Remarks
                                                ,a.GoodsNatureId,IsCombine,a.CreateDate,ShippingChannelId,ShippingChannelNumber,ShippingChannelName
                                                ,WriteOffStatus,WriteOffAmount,Freight,Tax,ExtrasAmount,PrintFormatId,PrintFormatName,a.PaymentStatus,TotalAmount
                                                ,DeliveryCharge,PackingCharge,SpecialOperationFee,PayCharge,TotalAmount,ChannelRemark,ChannelSupplierRemark                                                            
                                                ,CustomerVolume,UnitPrice,PreferentialAmount,ChargeVolume,a.TrackNo,a.CostFreight,ChannelSupplierId 
                                                ,Postcode,Address,Tel,a.Marks,Consignees,a.PortId ,a.SalerName,a.SalerId,OrderType,e.InsideNO,a.CustomsClearanceFee
                                                ,isnull(f.ExpressBill,0) as ExpressBill,a.PackedDate,a.DeliveryDate,d.EstimatedArrivalDate,CustNumer,ExpressQTY
                                               ,a.ShipmentId ,InsuranceCost,FumigationCost,a.IsComplete,a.FeeId,a.PaymentMethod
                                                ,a.PortName,a.DestinationPortName,a.ShipmentName,a.ShipmentPortName,ConfirmWeight,ConfirmVolume,IsUnpack,a.Area
                                                ,a.CUSTREMARKS,a.PostStationName,PickStatus,i.ImageCount
                                                from V_SAL_WayBill a left join V_BD_Channel_supplier b on a.ChannelSupplierId=b.Id
                                                left join (select t3.BillId,max(ContainerId) as ContainerId, STUFF((select ',' + t2.InsideNO from V_SAL_ContrainerEntry t1 
                                                left join V_SAL_Container  t2 on t1.ContainerId=t2.Id where t1.BillId=t3.BillId for xml path('')),1,1,'') as InsideNO
						                         from  V_SAL_ContrainerEntry t3 group by t3.BillId ) e on a.Id=e.BillId
						                         left join(select Id,EstimatedArrivalDate from  V_SAL_Container) d on d.id=e.ContainerId  
                                                left join (select count(FEXPRESSID) as ExpressBill,FWAYBILLID as BillId,sum(b.FPCS) as ExpressQTY from T_SAL_WayBill_E a 
                                                left join T_SAL_DeliveryExpress b  on a.FEXPRESSID=b.FId group by FWAYBILLID) f on f.BillId=a.Id
                                                left join  (select FWAYBILLID, count (*) as ImageCount from  T_SAL_WAYBILL_I group by FWAYBILLID) i on i.FWAYBILLID=a.Id
                                                where  {0} and isnull(a.GroupId,0)>0  order by a.Id desc,e.InsideNO;", strWhere);
                    wayBillModelsCollection = conn.Query<V_WayBillModel>(sql, parameters, commandType: CommandType.Text).ToList();
                }
            }
            catch (Exception ex)
            {                
                throw ex;
            }
            return wayBillModelsCollection;
        }

        /// <summary>
        /// 查询商业发票的收货单信息
        /// </summary>
        /// <param name="Id"></param>
        /// <returns></returns>
        public static V_WayBillDetailModel QueryWayBillDetail(string Id, UserSession userSession)
        {
            // Filled from three queries on one connection: volume lines, linked express parcels
            // and per-container totals, all for the same waybill Id.
            V_WayBillDetailModel wayBillDetailModel = new V_WayBillDetailModel();
            try
            {
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    //收货单货物体积
                    string sql = string.Format(@"select FID as Id,FLENGTH as Length,FWIDTH as Width,FHEIGHT as Height,FVOLUME as Volume
                                                                ,FWEIGHT as Weight,FQTY as QTY,FISFULLVOLUME as IsFullVolume,
                                                                FEXPRESSNUMBER as ExpressNumber,FWAYBILLNUMBER as WayBillNumber,FGoodsName as GoodsName
                                                        ,FGoodsEnName as GoodsEnName,FPCS as PCS,FRemarks as Remarks,FPICTURE as Picture,FUNITWEIGHT UnitWeight
                                                                from T_SAL_WAYBILL_V where FWAYBILLID=@Id;");
                    // Volume lines come straight from T_SAL_WAYBILL_V, with columns aliased to
                    // WayBillVolumeModel property names.
                    List<WayBillVolumeModel> waybillvolumecollection = conn.Query<WayBillVolumeModel>(sql, new { Id }, commandType: CommandType.Text).ToList();
                    // f is the prefix placed before the shelf number of express rows whose type is
                    // the large-item literal in the next query; for one specific LoginCompany it
                    // is emptied, so shelf "A3" stays "A3" instead of gaining the prefix.
                    string f = "大";
                    if (userSession.LoginCompany == "示例甲") { f = ""; }
                    // f is formatted into the SQL text as a quoted literal rather than bound as a
                    // parameter. The inner joins drop waybills that have no express records, style
                    // 120 returns dates as yyyy-mm-dd hh:mi:ss text, and rows are ordered by
                    // status descending, then shelf, then express id.
                    sql = string.Format(@"select t1.FID as WayBillId,t3.FEXPRESSNO as ExpressNO,Convert(varchar,t1.FCREATEDATE,120) as CreateDate,
                                            Convert(varchar,t3.FStorageDate,120) as StorageDate,t3.FRemarks as Remarks,
                                            case t3.FEXPRESSTYPE when '大件货' then '{0}' else '' end +t3.FSHELFNO as ShelfNO ,t3.FStatus as Status,t3.FID as ExpressId 
                                            ,t4.FNUMBER as ShippingMarksNumber ,t3.FBatchNumber as BatchNumber,t3.FExpressCompany as ExpressCompany,FPCS as PCS
                                                        from T_SAL_WAYBILL t1 
                                                        inner join T_SAL_WAYBILL_E t2 on t1.FID=t2.FWAYBILLID
                                                        inner join T_SAL_DELIVERYEXPRESS t3 on t2.FEXPRESSID=t3.FID
                                                        left join T_BD_SHIPPINGMARKS t4 on t3.FSHIPPINGMARKSID=t4.Fid 
                                                        where t1.FID=@Id order by t3.FStatus desc, t3.FSHELFNO ,t3.FId;", f);

                    List<WayBillExpressModel> waybillexpresscollection= conn.Query<WayBillExpressModel>(sql, new { Id }, commandType: CommandType.Text).ToList();
                    // The inner query sums quantity, volume and weight per container and waybill,
                    // with null counted as 0, and then joins the container header for its numbers
                    // and dates; a waybill split across two containers yields two rows.
                    sql = string.Format(@"select FWAYBILLID as WayBillId,ExternalNO,TitleNO,InsideNO,EstimatedArrivalDate,ExpectedDeliveryDate,LoadingDate,
                                            a.QTY,a.Volume,a.Weight from 
                                            (select FWAYBILLID,FCONTAINERID,sum(isnull(FQTY,0)) as QTY,sum(isnull(FVOLUME,0)) as Volume,sum(isnull(FWEIGHT,0)) as Weight
                                            from  T_SAL_CONTAINER_W group by FCONTAINERID,FWAYBILLID) a left join V_SAL_Container b on a.FCONTAINERID=b.Id
                                            where FWAYBILLID=@Id;");

                    List<WayBillContainerModel> WaybillsContainerCollection = conn.Query<WayBillContainerModel>(sql, new { Id }, commandType: CommandType.Text).ToList();
                    wayBillDetailModel.VolumeCollection = new List<WayBillVolumeModel>();
                    wayBillDetailModel.ExpressCollection = new List<WayBillExpressModel>();
                    // Query results from ToList are assigned directly, so each collection is at
                    // worst empty when nothing matches.
                    wayBillDetailModel.VolumeCollection = waybillvolumecollection;
                    wayBillDetailModel.ExpressCollection = waybillexpresscollection;
                    wayBillDetailModel.ContainerCollection = WaybillsContainerCollection;
                }
            }
            catch (Exception ex)
            {                
                throw ex;
            }
            return wayBillDetailModel;
        }

        /// <summary>
        /// 查询大件转海运
        /// </summary>
        /// <param name="IdCollection"></param>
        /// <returns></returns>
        public static List<V_WayBillModel> QueryTransferToSeaBigParcelDetail(List<string> IdCollection)
        {
            List<V_WayBillModel> wayBillModelsCollection = new List<V_WayBillModel>();
            try
            {
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // Dapper expands @Ids from IdCollection into an IN list; ids with no matching
                    // row are left out, and no order is imposed on the result.
                    string sql = string.Format(@"select Id,Number,CustomerNumber,CustomerName,QTY,Weight,PackedDate,FeeId
                                                                ,Volume,GoodsName,ShippingMethodNumber,ShippingMethodName,ShippingMethodId,GoodsNatureName,Status,Remarks
                                                                ,GoodsNatureId,IsCombine,Postcode,Address,Tel,Marks,Consignees,PackedDate
                                                                from V_SAL_WayBill
                                                                where Id in @Ids;");
                    wayBillModelsCollection = conn.Query<V_WayBillModel>(sql, new { Ids = IdCollection }, commandType: CommandType.Text).ToList();
                }

            }
            catch (Exception ex)
            {                
                throw ex;
            }
            return wayBillModelsCollection;

        }

        /// <summary>
        /// Returns the ship-to address and telephone of the waybill's customer as "address\ntel",
        /// falling back to the peers info of the customer numbered DEFAULT.
        /// </summary>
        public static string GetSendToAddress(string WayBillId)
        {
            string strReturn = "";
            try
            {
                string CustomersId = "";
                PeersInfoModel peersInfoModel = new PeersInfoModel();
                string sql = String.Format(@"select FCustomerId from T_SAL_WAYBILL where FID=@Id;");
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // Only the customer id column is read; an unknown waybill id produces an empty
                    // list and the exception below.
                    var collection = conn.Query<string>(sql, new { Id = WayBillId }, commandType: CommandType.Text).ToList();
                    if (collection == null || collection.Count == 0)
                    {
                        throw new Exception(string.Format("对应的收货单不存在，请核查！传入的Id:{0}", WayBillId));
                    }

                    CustomersId = collection[0].ToString();
                    peersInfoModel.CustomerId = CustomersId;
                    List<PeersInfoModel> PeersInfoModelCollection = CommonDALHelper.QueryPeersInfo(peersInfoModel);
                    // The fallback runs both when no peers record exists and when more than one
                    // does, because exactly one row is required to treat the customer's own record
                    // as the answer.
                    if (PeersInfoModelCollection == null || PeersInfoModelCollection.Count != 1)
                    {
                        // Upper on FNUmber makes the DEFAULT match ignore letter case;
                        // FirstOrDefault yields null when no such customer exists.
                        string sql1 = "select FID from T_BD_CUstomer where Upper(FNUmber)='DEFAULT'";
                        string customeridstr = conn.Query<string>(sql1, commandType: CommandType.Text).FirstOrDefault();
                        peersInfoModel.CustomerId = customeridstr;
                        PeersInfoModelCollection = CommonDALHelper.QueryPeersInfo(peersInfoModel);
                    }
                    // Takes the first row even when the fallback returns several; when nothing is
                    // found the method returns an empty string. Example: ShipToAddr "Room 1" and
                    // ShipToTel "123" give "Room 1\n123".
                    if (PeersInfoModelCollection != null && PeersInfoModelCollection.Count > 0)
                        strReturn = PeersInfoModelCollection[0].ShipToAddr + "\n" + PeersInfoModelCollection[0].ShipToTel;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return strReturn;
        }

        /// <summary>
        /// 下载海运大包裹标签
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="wayBillModel"></param>
        /// <returns></returns>
        public static HY_LABELModel DownloadHYPackageLabel(UserSession userSession, WayBillModel wayBillModel)
        {
            HY_LABELModel hY_LABELModel;
            try
            {
                string strWhere = "";
                string keyvalue = "";
                // Id takes priority over Number when both are set; keyvalue only feeds the
                // not-found message.
                if (wayBillModel.Id != null && wayBillModel.Id > 0)
                {
                    strWhere = "sw.FId=@Id";
                    keyvalue = wayBillModel.Id.ToString();
                }
                else if (!string.IsNullOrWhiteSpace(wayBillModel.Number))
                {
                    strWhere = "sw.FNUMBER=@Number";
                    keyvalue = wayBillModel.Number;
                }
                // Style 23 formats StorageDate as yyyy-mm-dd, and port and shipping channel names
                // come from two separate joins to T_BD_SUPPORTINFO.
                string strSql = string.Format(@"select sw.FID Id,sw.FNUMBER WayBillNumber,sw.FMARKS Marks,sw.FSTATUS Status,sw.FQTY Qty
									   ,bsp.FNAME PortName,bsp.FNUMBER PortNumber,bss.FNUMBER ShippingChannelNumber,bss.FNAME ShippingChannelName
                                       ,Convert(varchar,sw.FStorageDate,23) StorageDate --,CountryCode,ShortNumber
                                                                    from T_SAL_WAYBILL sw
                                                                   left join T_BD_SUPPORTINFO bsp on bsp.FID=sw.FPORTID  
                                                                   left join T_BD_SUPPORTINFO bss on bss.FID=sw.FSHIPPINGCHANNELID  
                                                                    where  {0};", strWhere);
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // The connection is opened here so that both the query and WriteOperateLog run
                    // on one already-open connection.
                    if (conn.State == ConnectionState.Closed)
                        conn.Open();

                    // The whole wayBillModel is passed as the parameter object, so @Id or @Number
                    // binds from its matching property.
                    hY_LABELModel = conn.Query<HY_LABELModel>(strSql, wayBillModel, commandType: CommandType.Text).FirstOrDefault();
                    if (hY_LABELModel == null)
                    {
                        throw new Exception(string.Format("收货单{0}未找到，请确认单号是否正确", keyvalue));
                    }
                    //写操作日志
                    OperationLogModel operationLogModel = new OperationLogModel
                    {
                        UserId = userSession.UserId,
                        BillId = Convert.ToInt32(hY_LABELModel.Id),
                        TableName = DBTableName.WAYBILL,
                        OperateDate = DateTime.Now.ToString(),
                        OperateType = "打印标签",
                        Contents = string.Format("收货单{0}打印标签", hY_LABELModel.WayBillNumber),
                        JsonData = JsonConvert.SerializeObject(hY_LABELModel),
                    };
                    CommonDALHelper.WriteOperateLog(operationLogModel, conn);

                }
            }
            catch (Exception ex)
            {                
                throw ex;
            }
            return hY_LABELModel;
        }

        /// <summary>
        /// 批量下载海运大包裹标签
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="batchWaybillModel"></param>
        /// <returns></returns>
        public static List<HY_LABELModel> BatchDownloadHYPackageLabel(UserSession userSession, BatchWaybillModel batchWaybillModel)
        {
            List<HY_LABELModel> hY_LABELModelCollection;
            try
            {
                // An empty or missing id list is rejected before any query runs.
                if (batchWaybillModel.WaybillIds == null || batchWaybillModel.WaybillIds.Count <= 0)
                {
                    throw new Exception("请传入需要打印的收货单号");
                }

                // Label rows come from the V_SAL_WayBillPackageLabelData view; ids without a row
                // are silently absent, and no order is applied.
                string strSql = string.Format(@"select Id,WayBillNumber,ShippingMarks,ShippingMethodName,Status
                                                                ,ShipToContact,ShipToAddress,ShipToTel,IsDefault
                                                                ,Volume,GoodsName,Qty,Mark,CountryCode ,ShortNumber
                                                                from V_SAL_WayBillPackageLabelData where Id in @WayBillId;");
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (conn.State == ConnectionState.Closed)
                        conn.Open();

                    hY_LABELModelCollection = conn.Query<HY_LABELModel>(strSql, new { WayBillId = batchWaybillModel.WaybillIds }, commandType: CommandType.Text).ToList();
                    //写操作日志
                    OperationLogModel operationLogModel = new OperationLogModel
                    {
                        UserId = userSession.UserId,
                        BillId = userSession.UserId,
                        TableName = DBTableName.WAYBILL,
                        OperateDate = DateTime.Now.ToString(),
                        OperateType = "批量大包打印标签",
                        Contents = string.Format("收货单{0}打印标签", string.Join(",", batchWaybillModel.WaybillIds)),
                        JsonData = JsonConvert.SerializeObject(hY_LABELModelCollection),
                    };
                    CommonDALHelper.WriteOperateLog(operationLogModel, conn);

                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return hY_LABELModelCollection;
        }

        /// <summary>
        /// 导出收货单详情
        /// </summary>
        /// <param name="v_WayBillModel"></param>
        /// <returns></returns>
        public static string ExportWaybillDetails(UserSession userSession, V_WayBillModel v_WayBillModel)
        {
            string strReutrn = "";
            try
            {
                // Id must be non-zero, but the query below selects by the model's Number, which is
                // matched against CombineNO.
                if (v_WayBillModel == null || v_WayBillModel.Id == 0)
                {
                    throw new Exception("请至少选择一个收货单！");
                }
                List<xbWayBillDetailModel> xbWayBillDetailModelCollection = new List<xbWayBillDetailModel>();
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    string sql =string.Format(@"select Address as ShipAddress,TrackNo,IsCabinet,a.PaymentStatus,
                                         b.Account as Account ,a.GoodsName,a.Remarks,a.Weight,a.QTY,a.Volume,a.Number,a.PostCode as ShipToPostCode,
                                         a.Consignees as ShipToContact,a.Tel as ShipToTel
                                         from V_SAL_WayBill a left join V_BD_Channel_supplier b on a.ChannelSupplierId=b.Id
                                          left join (select isnull(t1.FID,0) as IsCabinet,FWAYBILLID from T_SAL_CONTAINER_W t1 left join T_SAL_CONTAINER t2 on t2.FId=t1.FCONTAINERID where FSTATUS=@Status ) c on c.FWAYBILLID=a.CombineNO
                                         where a.CombineNO=@CombineNO ;");
                    // Returns the waybills combined under the given Number. Subquery c keeps only
                    // container links whose container status equals ContainerStatus.Finish, so
                    // IsCabinet holds the link id when the combined bill sits in a finished
                    // container and is null otherwise.
                    xbWayBillDetailModelCollection = conn.Query<xbWayBillDetailModel>(sql, new { CombineNO = v_WayBillModel.Number ,Status=ContainerStatus.Finish }, commandType: CommandType.Text).ToList();
                    // An empty result means no waybill is combined under that Number, and the
                    // export stops before any file work.
                    if (!(xbWayBillDetailModelCollection.Count > 0))
                    {
                        throw new Exception("选择的收货单不包含海运小包收货单！");
                    }

                    // The output folder and the template file both sit under the configured export
                    // root.
                    string exportpath = ConfigHelper.GetConfigValue(ConfigKey.ExportFilePath);
                    string strfilepath = string.Format(@"{0}\{1}", exportpath, ExportFilePath.ExportPath);
                    string strfilepathTemplate = string.Format(@"{0}\{1}", exportpath, ExportFilePath.WaybillDetailsTemplate);
                    //删除文件夹下的存留大于五天的文件，不然占用内存太大
                    FileHelper.DeleteSpecialDirectoryData(strfilepath, 5);

                    // GetFileName keeps only the part of Number after the last path separator, and
                    // a yyyyMMddHHmmss timestamp is appended to it, so "HY001" becomes HY001
                    // followed by 14 digits and ".xlsx".
                    strReutrn = System.IO.Path.GetFileName(v_WayBillModel.Number) +
                                                            string.Format("{0}.xlsx", DateTime.Now.ToString("yyyyMMddHHmmss"));
                    // The template is filled and written to the export folder, and the caller
                    // receives only the file name, not the full path.
                    ExcelHeper.ExportWaybillDetails(userSession, strfilepathTemplate, string.Format(@"{0}\{1}", strfilepath, strReutrn),
                        xbWayBillDetailModelCollection);
                }
            }
            catch (Exception ex)
            {                
                throw ex;
            }
            return strReutrn;
        }

        /// <summary>
        /// 导出对账单
        /// </summary>
        /// <param name="v_WayBillModel"></param>
        /// <returns></returns>
        public static string ExportAccountStatement(UserSession userSession, V_WayBillModel v_WayBillModel)
        {
            string strReutrn = "";
            try
            {
                // Both a customer and a date range are required here, unlike
                // ExportAccountStatement_JB, which checks neither.
                if (v_WayBillModel == null || string.IsNullOrWhiteSpace(v_WayBillModel.CustomerId))
                {
                    throw new Exception("导出对账单必须选择一个客户！");
                }
                if (string.IsNullOrWhiteSpace(v_WayBillModel.BegEndDate))
                {
                    throw new Exception("请选择时间范围！");
                }
                AccountStatementModel accountStatement = new AccountStatementModel();
                List<V_WayBillModel> wayBillModelsCollection = new List<V_WayBillModel>();
                string date = "";
                if (!string.IsNullOrWhiteSpace(v_WayBillModel.BegEndDate))
                {
                    // BegEndDate must contain " - " and so split into at least two parts; "a - b"
                    // becomes "a至b ", and input without the separator fails on datePicker[1].
                    string[] datePicker = v_WayBillModel.BegEndDate.Split(new string[] { " - " }, StringSplitOptions.None);
                    date += string.Format("{0}至{1} ", datePicker[0], datePicker[1]);
                }
                accountStatement.BegEndDate = date;
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // Rows come from QueryWayBillProfit with the same session and filter model;
                    // the company name lookup below only adds a header value and may return null.
                    wayBillModelsCollection = QueryWayBillProfit(userSession, v_WayBillModel);
                    string sql = string.Format(@"select CompanyName from V_BD_PeersInfo where CustomerId=@CustomerId");
                    string strName = conn.QueryFirstOrDefault<string>(sql, new { CustomerId = v_WayBillModel.CustomerId }, commandType: CommandType.Text);
                    accountStatement.CompanyName = strName;
                    // The empty check follows the company lookup, so a customer with no matching
                    // rows still costs one lookup before the exception.
                    if (!(wayBillModelsCollection.Count > 0))
                    {
                        throw new Exception("没有查相关对账单！");
                    }

                    string exportpath = ConfigHelper.GetConfigValue(ConfigKey.ExportFilePath);
                    string strfilepath = string.Format(@"{0}\{1}", exportpath, ExportFilePath.ExportPath);
                    string strfilepathTemplate = string.Format(@"{0}\{1}", exportpath, ExportFilePath.AccountStatementTemplate);
                    // For one specific LoginCompany, a customer whose short name equals one
                    // specific value is exported with the AccountStatementTemplate_fs template
                    // instead of the default template.
                    if (userSession.LoginCompany == "示例乙")
                    {
                        sql = string.Format(@"select ShortCompanyName from V_BD_Customer where Id=@CustomerId");
                        string ShortCompanyName = conn.QueryFirstOrDefault<string>(sql, new { CustomerId = v_WayBillModel.CustomerId }, commandType: CommandType.Text);
                        if (!string.IsNullOrWhiteSpace(ShortCompanyName) && ShortCompanyName == "示例丙")
                        {
                            strfilepathTemplate = string.Format(@"{0}\{1}", exportpath, ExportFilePath.AccountStatementTemplate_fs);
                        }
                    }
                    //删除文件夹下的存留大于五天的文件，不然占用内存太大
                    FileHelper.DeleteSpecialDirectoryData(strfilepath, 5);
                    // The file name comes from the first row's customer name with special
                    // characters removed, and it always ends in '-': "Acme" becomes "Acme-" and
                    // "Acme-" stays as is. An empty name gives LastOrDefault '\0', so it becomes
                    // "-".
                    string filename = ExcelHeper.RemoveSpecialCharacter(wayBillModelsCollection[0].CustomerName);
                    if ((filename.LastOrDefault() != '-'))
                    {
                        filename += "-";
                    }
                    strReutrn = filename + string.Format("{0}.xlsx", DateTime.Now.ToString("yyyyMMddHHmmss"));

                    accountStatement.v_WayBillModels = wayBillModelsCollection;
                    // Each row's Remarks is overwritten with the value from
                    // assembleCustRemarkToWayBillProfit before export, which changes the list
                    // objects themselves.
                    foreach (var item in accountStatement.v_WayBillModels)
                    {
                        item.Remarks = assembleCustRemarkToWayBillProfit(item);
                    }
                    ExcelHeper.ExportAccountStatement(userSession, strfilepathTemplate, string.Format(@"{0}\{1}", strfilepath, strReutrn), accountStatement);

                    // Ids are collected after the Excel file is written, with a null Id mapped to
                    // 0, so the state update runs only if the export succeeded.
                    var datawaybillids = wayBillModelsCollection.Select(i => i.Id.GetValueOrDefault()).ToList();
                    ExportAccountStatementState(datawaybillids);
                }
            }
            catch (Exception ex)
            {                
                throw ex;
            }
            return strReutrn;

        }

        /// <summary>
        /// 导出对账单
        /// </summary>
        /// <param name="v_WayBillModel"></param>
        /// <returns></returns>
        public static string ExportAccountStatement_JB(UserSession userSession, V_WayBillModel v_WayBillModel)
        {
            // Unlike ExportAccountStatement, this variant needs neither a customer nor a date
            // range; a missing range leaves BegEndDate empty in the statement.
            string strReutrn = "";
            try
            {
                AccountStatementModel accountStatement = new AccountStatementModel();
                List<V_WayBillModel> wayBillModelsCollection = new List<V_WayBillModel>();
                string date = "";
                if (!string.IsNullOrWhiteSpace(v_WayBillModel.BegEndDate))
                {
                    string[] datePicker = v_WayBillModel.BegEndDate.Split(new string[] { " - " }, StringSplitOptions.None);
                    date += string.Format("{0}至{1} ", datePicker[0], datePicker[1]);
                }
                accountStatement.BegEndDate = date;
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // Uses the same QueryWayBillProfit source as ExportAccountStatement, but with
                    // no company lookup or template switch.
                    wayBillModelsCollection = QueryWayBillProfit(userSession, v_WayBillModel);

                    if (!(wayBillModelsCollection.Count > 0))
                    {
                        throw new Exception("没有查相关对账单！");
                    }

                    string exportpath = ConfigHelper.GetConfigValue(ConfigKey.ExportFilePath);
                    string strfilepath = string.Format(@"{0}\{1}", exportpath, ExportFilePath.ExportPath);
                    string strfilepathTemplate = string.Format(@"{0}\{1}", exportpath, ExportFilePath.AccountStatementTemplate);

                    //删除文件夹下的存留大于五天的文件，不然占用内存太大
                    FileHelper.DeleteSpecialDirectoryData(strfilepath, 5);
                    // The file name is only a yyyyMMddHHmmss timestamp followed by ".xlsx", with
                    // no customer part.
                    strReutrn = string.Format("{0}.xlsx", DateTime.Now.ToString("yyyyMMddHHmmss"));
                    accountStatement.v_WayBillModels = wayBillModelsCollection;

                    foreach (var item in accountStatement.v_WayBillModels)
                    {
                        item.Remarks = assembleCustRemarkToWayBillProfit(item);
                    }
                    // Writes through ExcelHeper.ExportAccountStatement_JB, using the same default
                    // template path as ExportAccountStatement.
                    ExcelHeper.ExportAccountStatement_JB(userSession, strfilepathTemplate, string.Format(@"{0}\{1}", strfilepath, strReutrn), accountStatement);
                    // As in ExportAccountStatement, ExportAccountStatementState receives the
                    // exported ids only after the file has been written, with a null Id becoming
                    // 0.
                    var datawaybillids = wayBillModelsCollection.Select(i => i.Id.GetValueOrDefault()).ToList();
                    ExportAccountStatementState(datawaybillids);
                }
            }
            catch (Exception ex)
            {                
                throw ex;
            }
            return strReutrn;

        }
    }

}
