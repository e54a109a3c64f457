/*
 * Reads container and waybill data from SQL Server through Dapper for container loading.
 * QueryContainerDetail loads one container header and then, on the same connection, its loaded
 * waybill lines, their packaging detail lines and its attached files; when the container belongs
 * to a company outside the caller's list, the waybill rows are narrowed to the caller's companies.
 * QueryWaitShipWayBill builds a WHERE clause from a filter model and the user session and returns
 * waybills that still have quantity or volume not placed in any container. QueryWaitLoadingWayBill
 * returns the remaining quantity, volume and weight for a given list of waybill ids. Each method
 * opens its own connection and rethrows whatever it catches.
 */
using Aspose.Cells;
using Dapper;
using MIROVIA.Services.YN.Library;
using MIROVIA.Services.YN.Model;
using MIROVIA.Services.YN.Model.Container;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using Aspose.Words.Tables;
using System.Data;
using System.Web;
using Microsoft.Win32.SafeHandles;
using System.Security.Permissions;

namespace MIROVIA.Services.YN.DAL
{
    public partial class ContainerDALHelper
    {
        #region 柜管理
        #region 柜子管理
        #region 查询柜详情
        /// <summary>
        /// 查询柜详情
        /// </summary>
        /// <param name="Id">柜Id</param>
        /// <returns></returns>
        public static V_ContainerModel QueryContainerDetail(string Id, UserSession userSession=null)
        {
            // The empty model is replaced by the FirstOrDefault result below, so the method
            // returns null when no container row matches Id.
            V_ContainerModel v_ContainerModel_Data = new V_ContainerModel();
            try
            {
                // A blank or whitespace Id fails before any connection is opened; the catch below
                // rethrows this exception to the caller.
                if (string.IsNullOrWhiteSpace(Id)) {
                    throw new Exception("查询内容不能为空！");
                }

                // strWhere stays empty and companyIds stays null unless the permission check below
                // applies; both then feed the two waybill queries, strWhere as SQL text and
                // companyIds as @CompanyIds.
                string strWhere = "";
                string[] companyIds = null;
                using (SqlConnection sqlConnection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // Header query for a single container; every lookup is a left join, so a
                    // missing staff, port, warehouse or channel row gives a null name instead of
                    // dropping the container. Convert style 23 gives yyyy-mm-dd and style 20 gives
                    // yyyy-mm-dd hh:mi:ss.
                    string strSql = string.Format(@"select t1.FSTOCKID StockId,w.FNAME StockName ,t1.FCMHC CMHC
                                                ,t1.FID as Id,t1.FEXTERNALNO as ExternalNO,t1.FTITLENO as TitleNO,t1.FINSIDENO as InsideNO
                                                ,Convert(nvarchar,t1.FESTIMATEDARRIVALDATE,23) as EstimatedArrivalDate
                                                ,CONVERT(nvarchar,t1.FETDDATE,23) as ETDDate,t1.FQTY QTY
                                                ,CONVERT(nvarchar,t1.FLOADINGDATE,23) as LoadingDate,t1.FREMARKS as Remarks,t1.FSTATUS as Status
                                                ,t1.FFORBIDSTATUS as ForbidStatus,jy.FNAME as ForbidderName,Convert(nvarchar,t1.FFORBIDDATE,20) as Forbiddate
                                                ,xg.FNAME as ModiferName,Convert(nvarchar, t1.FMODIFYDATE,20) as ModifyDate
                                                ,cj.FNAME as CreaterName,Convert(nvarchar, t1.FCREATEDATE,20) as CreateDate
                                                ,t1.FFROMPORTID as FromPortId,qyg.FNAME as FromPortName,t1.FBLNO BLNO
                                                ,t1.FENDPORTID as EndPortId,mdg.FNAME as EndPortName,t1.FCOMPANYID as CompanyId --,t7.Qty,t7.Volume,t7.Weight
                                                ,t1.FCABINETTYPEID as CabinetTypeId,gx.FNAME as CabinetTypeName ,t1.FENDSTOCKID EndStockId,we.FName EndStockName
                                                ,t1.FCARGOMODEID as CargoModeId,cy.FNAME as CargoModeName,cy.FNumber as CargoModeNumber,FNEWTRACK as NewTrack 
                                                ,t1.FCARGOSTOWAGEMODEID CargoStowageModeId,hwpz.FName as CargoStowageModeName,FCORGOLOADINGMETHOD CorgoLoadingMethod
                                                ,hwpz.FCOMPANYID CargoStowageModeCompanyId
                                                --,t1.FCORGOLOADINGMETHODID CargoLoadingMethodId,pzfs.FName as CargoLoadingMethodName
                                                ,t1.FSHIPPINGCOMPANYID ShippingCompanyId,cgs.FName as ShippingCompanyName
                                                ,t1.FHANDLECOMPANYID HandleCompanyId,qggs.FName as HandleCompanyName
                                                from T_SAL_CONTAINER t1
                                                left join T_BD_STAFF cj on t1.FCREATERID=cj.FID --创建人
                                                left join T_BD_STAFF xg on t1.FMODIFIERID=xg.FID --修改人
                                                left join T_BD_STAFF jy on t1.FFORBIDDERID=jy.FID --禁用人
                                                left join T_BD_SUPPORTINFO qyg on t1.FFROMPORTID=qyg.FID--起运港
                                                left join T_BD_SUPPORTINFO mdg on t1.FENDPORTID=mdg.FID --目的港
                                                left join T_BD_SUPPORTINFO gx on t1.FCABINETTYPEID=gx.FID --柜型
                                                left join T_BD_SUPPORTINFO cy on t1.FCARGOMODEID=cy.FID --承运方式
                                                --left join (select ContainerId,sum(Weight) as Weight,sum(QTY) as Qty,sum(Volume) as Volume from V_SAL_ContrainerEntry group by ContainerId) 
                                                --as t7 on t1.FID=t7.ContainerId 
                                                left join T_BD_LOADINGCHANNELS hwpz on t1.FCARGOSTOWAGEMODEID=hwpz.FID --配载渠道 
                                                --left join T_BD_SUPPORTINFO pzfs on t1.FCORGOLOADINGMETHODID=pzfs.FID --货物配载方式 
                                                left join T_BD_SUPPORTINFO cgs on t1.FSHIPPINGCOMPANYID=cgs.FID --船公司
                                                left join T_BD_SUPPORTINFO qggs on t1.FHANDLECOMPANYID=qggs.FID --清关公司
                                                left join T_BD_WAREHOUSE w on w.fid=t1.FSTOCKID
                                                left join T_BD_WAREHOUSE we on we.fid=t1.FENDSTOCKID
                                                                where  t1.FId=@ContainerId;");
                    // Id is sent as the @ContainerId parameter; the waybill and file queries below
                    // run only when a header row was found.
                    v_ContainerModel_Data = sqlConnection.Query<V_ContainerModel>(strSql, new { ContainerId = Id }).FirstOrDefault();
                    if (v_ContainerModel_Data != null)
                    {
                        v_ContainerModel_Data.WayBillCollection = new List<V_WayBillModel>();
                        #region 权限处理
                        if (userSession!=null && !string.IsNullOrWhiteSpace(userSession.AllCompany))
                        {
                            // AllCompany is a comma-separated list of company ids, compared below
                            // as exact strings.
                            string[] aCompany = userSession.AllCompany.Split(',');
                           // The channel's company id is kept only when it is positive and in the
                           // caller's list, otherwise it becomes 0; for example, with AllCompany
                           // "3,5" a channel company of 7 is reported as 0.
                           v_ContainerModel_Data.CargoStowageModeCompanyId= v_ContainerModel_Data.CargoStowageModeCompanyId > 0 && aCompany.Contains(v_ContainerModel_Data.CargoStowageModeCompanyId.ToString()) ? v_ContainerModel_Data.CargoStowageModeCompanyId : 0 ;
                            // When the container's own company is outside the caller's list, only
                            // waybills whose own company, or whose stowage channel's company, is
                            // in the list are returned. For example, with container company 9 and
                            // AllCompany "3,5", a waybill of company 3 stays and one of company 9
                            // with a channel of company 9 is dropped.
                            if (!aCompany.Contains(v_ContainerModel_Data.CompanyId.ToString()))
                            {
                               strWhere += @" and ( sw.FCARGOSTOWAGEMODEID in(select FId from T_BD_LOADINGCHANNELS bl where bl.FCOMPANYID in @CompanyIds) or  sw.FCompanyId in @CompanyIds) ";
                               // Dapper expands this string array into the IN list for @CompanyIds
                               // in both waybill queries.
                               companyIds = aCompany;
                            }
                        }
                        #endregion

                        // One row per container-waybill link row in scw, so a waybill split across
                        // several boxes or positions in this container appears once per link.
                        // Quantity, volume and weight come from the link row, not the waybill
                        // total; IsScan defaults to 0 and IsAppend to an empty string. Rows sort
                        // by loading position, then company, then Indonesian goods nature.
                        strSql = string.Format(@"select scw.FId Id,sw.FID WaybillId ,sw.FNUMBER Number,sw.FMARKS Marks,sw.FGOODSNAME GoodsName,sw.FGOODSENNAME GoodsEnName
                                            , scw.FQTY QTY,convert(decimal(18,3), scw.FVOLUME) Volume,convert(decimal(18,3),scw.FWEIGHT) Weight,convert(decimal(18,2), sw.FAMOUNT) Amount
                                            ,sw.FREMARKS Remarks,isnull(scw.FISSCAN,0) IsScan,isnull(scw.FISAPPEND,'') IsAppend,sw.FSTATUS Status
                                            ,Convert(nvarchar,sw.FStorageDate,20) as StorageDate ,sw.FSUPPLIER Supplier,sw.FEXPRESSNO ExpressNo
                                           ,scw.FBOXNO BoxNo,scw.FLOADINGPOSITION LoadingPosition,scw.FSEQ Seq,sw.FShippingChannelId ShippingChannelId
                                            ,sws.FCNGOODSNATURE CNGoodsNatureNumber,sws.FPackagingType PackagingType,sws.FIDNGOODSNATURE IDNGoodsNatureNumber
                                          ,sw.FSTORAGELOCATION StorageLocation,sw.FCargoStowageModeId CargoStowageModeId,bc.FNUMBER as CustomerNumber,bc.FNAME as CustomerName
                                            from T_SAL_Container_W scw left join T_SAL_WAYBILL sw on sw.FId=scw.FWAYBILLID
                                            left join T_SAL_WAYBILL_STATISTICS sws on sws.FWAYBILLID=sw.FID
                                            left join T_BD_CUSTOMER bc on bc.FID=sw.FCUSTOMERID
                                            where  scw.FContainerId =@ContainerId {0} order by scw.FLOADINGPOSITION, sw.FCOMPANYID,sws.FIDNGOODSNATURE", strWhere);


                        // With no permission filter strWhere is empty, so the null companyIds is
                        // never referenced by the SQL.
                        v_ContainerModel_Data.WayBillCollection = sqlConnection.Query<V_WayBillModel>(strSql, new { ContainerId = Id, CompanyIds = companyIds }).ToList();
                        // Packaging detail lines of the waybills in this container, reached back
                        // through the link table; a detail line repeats once for each link row its
                        // waybill has in this container. CartonSize joins length, width and height
                        // cast to float, so 50.00, 40.00 and 30.00 give "50*40*30"; UnitVolume
                        // divides their product by 1,000,000, so 60000 gives 0.060.
                        strSql = string.Format(@"select swv.FID PackagingId,sw.FNUMBER Number,swv.FWaybillId WaybillId,sw.FMARKS Marks,swv.FGOODSNAME GoodsName
                                                ,swv.FGOODSENNAME GoodsEnName,swv.FBOXNO BoxNo,swv.FGOODSMODEL GoodsModel,swv.FPCS PCS,swv.FQTY QTY,swv.FTOTALQTY TotalQTY
                                                ,swv.FPRICE Price,swv.FAMOUNT Amount,sw.FSupplier Supplier,swv.FLENGTH Length,swv.FWIDTH Width,swv.FHEIGHT Height
								,sw.FSHIPPINGCHANNELID ShippingChannelId,bscy.FNAME ShippingChannelName,bscy.FNUMBER ShippingChannelNumber,bscy.FENAME ShippingChannelEName
                                         ,convert(varchar,cast(FLENGTH as float))+'*'+convert(varchar, cast(FWIDTH as float))+'*'+convert(varchar,cast(FHEIGHT as float)) CartonSize
                                                ,convert(decimal(18,3),swv.FLENGTH*swv.FWIDTH*FHEIGHT/1000000) UnitVolume,swv.FVolume Volume,swv.FUnitWeight UnitWeight
                                                ,swv.FWEIGHT Weight,Convert(nvarchar,sw.FStorageDate,20) StorageDate,sw.FSupplier Supplier,swv.FREMARKS Remarks,sw.FSTATUS Status
                                               ,swv.FPicture Picture,sw.FCompanyId CompanyId,sw.FPORTID PortId,sw.FSTOCKID StockId,swv.FPACKAGINGTYPE PackagingType
                                               ,swv.FCNGOODSNATUREID CNGoodsNatureId,bsc.FNAME CNGoodsNatureName,bsc.FENAME CNGoodsNatureEName,bsc.FNUMBER CNGoodsNatureNumber
                                                ,swv.FIDNGOODSNATUREID IDNGoodsNatureId,bsi.FNAME IDNGoodsNatureName,bsi.FENAME IDNGoodsNatureEName,bsi.FNUMBER IDNGoodsNatureNumber
                                                ,sw.FADDRESS Address,sw.FCONTACTS Contacts,sw.FTEL Tel,sw.FPOSTCODE PostCode,sw.FSTORAGELOCATION StorageLocation
							   ,sw.FEXPRESSNO ExpressNO,sw.FLINEID LineId,sw.FCARGOSTOWAGEMODEID CargoStowageModeId,hwpz.FName as CargoStowageModeName
                                                ,sc.FInsideNO InsideNO  ,CONVERT(nvarchar,sc.FLOADINGDATE,23) as LoadingDate
                                                from T_SAL_WAYBILL_V swv left join T_SAL_WAYBILL sw on sw.FId=swv.FWAYBILLID
                                                left join T_BD_SUPPORTINFO bsc on bsc.FID=swv.FCNGOODSNATUREID  --中国货物性质
						left join T_BD_SUPPORTINFO bsi on bsi.FID=swv.FIDNGOODSNATUREID --印尼货物性质
						left join T_BD_SUPPORTINFO bscy on bscy.FID=sw.FSHIPPINGCHANNELID  --承运方式（出货渠道）
						left join T_BD_LOADINGCHANNELS hwpz on sw.FCARGOSTOWAGEMODEID=hwpz.FID --货物配载方式 
                                                left join T_SAL_WAYBILL_STATISTICS sws on sws.FWAYBILLID=sw.FID
                                                left join T_SAL_CONTAINER_W scw on scw.FWAYBILLID=sw.FID
                                                left join T_SAL_CONTAINER sc on sc.FId=scw.FCONTAINERID
                                               where  scw.FContainerId =@ContainerId {0} order by sw.FCOMPANYID,sws.FIDNGOODSNATURE", strWhere);
                        // Uses the same permission text and company list as the waybill-line
                        // query, so both collections are narrowed alike.
                        v_ContainerModel_Data.WayBillDetailsCollection = sqlConnection.Query<V_WayBillModel>(strSql, new { ContainerId = Id, CompanyIds = companyIds }).ToList();

                        // Attachments are matched by record id and the table name T_SAL_CONTAINER
                        // in the shared file table.
                        strSql = string.Format(@"select FTABLEDATAID as Id,FFILEURL as ImageUri,FTYPE AnnexTypeNumber from T_BD_FILE  
                                             where FTABLEDATAID=@Id and FFORTABLE='T_SAL_CONTAINER' ;");
                        var baseModelCollection = sqlConnection.Query<CabinetPhotoModel>(strSql, new { Id = Id }).ToList();
                        // File rows are split by type: "CONTAINER" goes to photos and
                        // "CONTAINER-Unloading" to unloading photos.
                        v_ContainerModel_Data.PhotoCollection = baseModelCollection.Where(w => w.AnnexTypeNumber == "CONTAINER").ToList();
                        v_ContainerModel_Data.UnloadingPhotoCollection = baseModelCollection.Where(w => w.AnnexTypeNumber == "CONTAINER-Unloading").ToList();
                        // Every other type, including a null type, lands in FileCollection, so the
                        // three lists never overlap.
                        v_ContainerModel_Data.FileCollection = baseModelCollection.Where(w => w.AnnexTypeNumber != "CONTAINER" && w.AnnexTypeNumber != "CONTAINER-Unloading").ToList(); 
                    }

                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
            return v_ContainerModel_Data;
        }
        #endregion


        /// <summary>
        /// Returns waybills that still have something left to load, filtered by the model's fields
        /// and the user's port and company rights. The caller's model is changed in place:
        /// BatchMarks and Status are cleared and Keywords is wrapped in percent signs.
        /// </summary>
        public static List<V_WayBillModel> QueryWaitShipWayBill(V_WayBillModel v_WayBillModel, UserSession userSession=null)
        {
            List<Model.V_WayBillModel> v_WayBillModel_Data = new List<V_WayBillModel>();
            try
            {             
                string BatchMarks = "";
                if (!string.IsNullOrWhiteSpace(v_WayBillModel.BatchMarks)) {
                    // Marks entered one per line become a comma list, so "A01\nA02" later yields
                    // the list ["A01","A02"]. The property is cleared before the model is turned
                    // into parameters and search text below, so marks are matched only through the
                    // IN condition.
                    BatchMarks = v_WayBillModel.BatchMarks.Replace('\n', ',');
                    v_WayBillModel.BatchMarks = null;
                }
                string Status = "";
                if (v_WayBillModel != null && !string.IsNullOrWhiteSpace(v_WayBillModel.Status))
                {
                    // Status is lifted out the same way and cleared on the model, so a comma list
                    // of statuses becomes the IN condition below rather than a single-value
                    // filter.
                    Status = v_WayBillModel.Status;
                    v_WayBillModel.Status = null;
                }
                // Parameters start from the model's properties; RemoveUnused tells Dapper to drop
                // those the final SQL does not reference, and the Add calls below put in the lists
                // and dates.
                DynamicParameters parameters = new DynamicParameters(v_WayBillModel) { RemoveUnused = true };

                #region 模糊查询,时间
                // The helper's result decides between a primary-key filter and a field filter; the
                // key filter wins when both are present.
                SearchFormateModel searchFormateModel = CommonFunctionHelper.GetSearchFormate(v_WayBillModel);
                string strWhere = "1=1 ";
                //主键查询
                if (!string.IsNullOrWhiteSpace(searchFormateModel.PKField))
                {
                    // The key value comes from the model's Id property through the parameters
                    // built above.
                    strWhere += $@" and sw.FId=@Id";
                }
                //模糊查询
                else if (!string.IsNullOrWhiteSpace(searchFormateModel.QueryField))
                {
                    // Each column in the helper's text gets the sw.F prefix: if QueryField were
                    // "Number=@Number and Marks=@Marks", the clause becomes " and
                    // sw.FNumber=@Number and sw.FMarks=@Marks".
                    searchFormateModel.QueryField = searchFormateModel.QueryField.Replace("and ", "and sw.F");
                    strWhere += " and sw.F" + searchFormateModel.QueryField;
                }

                //时间
                if (!string.IsNullOrWhiteSpace(v_WayBillModel.BegEndDate))
                {
                    // BegEndDate is expected as "start - end"; a value without " - " leaves one
                    // element and reading index 1 throws.
                    string[] aBeginEndDate = v_WayBillModel.BegEndDate.Split(new string[] { " - " }, StringSplitOptions.None);
                    // Day-level DATEDIFF keeps both end days whole, whatever the time of day in
                    // FStorageDate.
                    strWhere += " and DATEDIFF(dd,sw.FStorageDate,@StorageBeginDate)<=0 and DATEDIFF(dd,sw.FStorageDate,@StorageEndDate)>=0 ";
                    parameters.Add("StorageBeginDate", aBeginEndDate[0]);
                    parameters.Add("StorageEndDate", aBeginEndDate[1]);
                }
                //关键字搜索
                if (!string.IsNullOrWhiteSpace(v_WayBillModel.Keywords))
                {
                  // The trimmed keyword is wrapped in % for a LIKE match before the shared helper
                  // appends its condition to strWhere by reference, keyed by FormNO.
                  v_WayBillModel. Keywords = string.Format("%{0}%", v_WayBillModel.Keywords.Trim()); 
                   string strKeywordsSql= CommonFunctionDALHelper.GetKeywordsSearchCondition(v_WayBillModel.FormNO, ref strWhere);
                }
                //多选状态
                if (!string.IsNullOrWhiteSpace(Status))
                {
                    // For example, Status "A,B" becomes sw.FStatus in ('A','B').
                    strWhere += " and sw.FStatus in @StatusList ";
                    parameters.Add("StatusList", Status.Split(','));
                }

                //批量唛头
                if (!string.IsNullOrWhiteSpace(BatchMarks))
                {
                    // Each entry may match either a waybill's marks or its number.
                    strWhere += " and (sw.FMarks in @BatchMarksList or sw.FNumber in @BatchMarksList)";
                    parameters.Add("BatchMarksList", BatchMarks.Split(','));
                }
                //目的港权限处理
                if (userSession!=null && !string.IsNullOrWhiteSpace(userSession.AllCountry))
                {
                    // AllCountry holds the ids of the destination ports the user may see.
                    strWhere += " and sw.FPortId in @PortIdList ";
                    parameters.Add("PortIdList", userSession.AllCountry.Split(','));
                }
                if (userSession != null && !string.IsNullOrWhiteSpace(userSession.AllCompany))
                {
                    // The company restriction is added alongside the port restriction, so a
                    // waybill must pass both.
                    strWhere += " and (sw.FCompanyId in @CompanyIdList)";
                    parameters.Add("CompanyIdList", userSession.AllCompany.Split(','));
                }
                #endregion

                using (SqlConnection sqlConnection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // Subquery d sums quantity, weight and volume already placed in containers per
                    // waybill, across all containers, and QTY, Weight and Volume are the totals
                    // minus those sums. A waybill is listed when its remaining quantity or volume
                    // is above zero; for example, FQTY 10 with 6 placed gives QTY 4. Waybills with
                    // link rows get the marker text in IsEstimated, while those with none get null
                    // from the left join, so the second branch also lists waybills never placed in
                    // any container even when their quantity or volume is zero or below. Rows sort
                    // by id descending, then marks descending.
                    string strSql = $@"	select Convert(nvarchar,sw.FStorageDate,23) StorageDate,sw.FID Id,sw.FNUMBER Number,
                        bc.FNUMBER CustomerNumber,bc.FName CustomerName,sw.FVOLUME as TotalVolume,sw.FQTY as TotalQty,
                        (sw.FQTY-(isnull(d.cQty,0))) as QTY,Convert(decimal(23,3),(sw.FWeight-(isnull(d.cWeight,0)))) as Weight,Convert(decimal(23,3),(sw.FVOLUME-(isnull(d.cVolume,0)))) as Volume
                        ,sw.FCUSTOMERID CustomerId,sw.FGOODSNAME GoodsName,sw.FSTATUS Status,sw.FREMARKS Remarks
                        ,sw.FCNGOODSNATUREID,sw.FPORTID PortId,bsp.FName as PortName
                        ,sw.FPostcode Postcode,sw.FADDRESS Address,sw.FTEL Tel,sw.FMARKS Marks,sw.FCONTACTS Contacts
						 ,bs.FNAME SalerName,sw.FSALERID SalerId,d.IsEstimated,isnull(sw.FSTOCKID,0) StockId,bw.FNAME StockName
                        from T_SAL_WayBill sw 
						left join T_BD_CUSTOMER bc on bc.FID=sw.FCUSTOMERID
						left join T_BD_SupportInfo bsp on sw.FPortId=bsp.FId  
						left join T_BD_WAREHOUSE bw on bw.FID=sw.FSTOCKID
						left join T_BD_STAFF bs on bs.FID=sw.FSALERID
                        left join (select FWAYBILLID,sum(FQTY) as cQty,sum(FWeight)as cWeight,sum(FVOLUME) AS cVolume,
                        case FWAYBILLID when null then '' else '已预装柜' end as IsEstimated from T_SAL_CONTAINER_W  group by FWAYBILLID) as d
                        on sw.FId=d.FWAYBILLID  where  ((sw.FQTY - (isnull(d.cQty, 0)) > 0 or sw.FVolume - (isnull(d.cVolume, 0)) > 0) or 
                        (isnull(IsEstimated,'')='' and (sw.FQTY - (isnull(d.cQty, 0)) <= 0 or sw.FVolume - (isnull(d.cVolume, 0)) <= 0) )) 
                        and {strWhere} order by sw.FID desc ,FMarks desc;";
          v_WayBillModel_Data= sqlConnection.Query<V_WayBillModel>(strSql, parameters).ToList();
            // Only the SQL text is logged, not the parameter values, and only after the query has
            // returned.
            logger.Info( strSql);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return v_WayBillModel_Data;
        }
        #endregion

        #region 装柜的待装箱运单查询
        /// <summary>
        /// Returns the listed waybills with what is left to load after subtracting amounts already
        /// placed in containers; unlike QueryWaitShipWayBill, fully loaded waybills are not
        /// filtered out.
        /// </summary>
        public static List<V_WayBillModel> QueryWaitLoadingWayBill(List<string> IdCollection)
        {
            List<Model.V_WayBillModel> v_WayBillModel_Data = new List<V_WayBillModel>();
            try
            {
                using (SqlConnection sqlConnection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // isnull inside each sum makes null link amounts count as zero, and the outer
                    // isnull covers waybills with no link rows, so such a waybill shows its full
                    // quantity, volume and weight. Rows sort by company, then Indonesian goods
                    // nature, the same order as the container's waybill lines.
                    string strSql = string.Format(@"select sw.FID WaybillId,sw.FNUMBER Number,sw.FMARKS Marks,sw.FGOODSNAME GoodsName,sw.FGOODSENNAME GoodsEnName
            ,(sw.FQTY- isnull(scw.cQty,0)) QTY,(sw.FVOlume- isnull(scw.cVolume,0)) Volume,(sw.FWEIGHT- isnull(scw.cWeight,0)) Weight,sw.FAMOUNT Amount ,sw.FREMARKS Remarks
            ,Convert(nvarchar,sw.FStorageDate,20) as StorageDate ,sw.FSUPPLIER Supplier,sw.FEXPRESSNO ExpressNo,sw.FShippingChannelID ShippingChannelId
            ,sws.FCNGOODSNATURE CNGoodsNatureNumber,sws.FPackagingType PackagingType,sws.FIDNGOODSNATURE IDNGoodsNatureNumber,sw.FCARGOSTOWAGEMODEID CargoStowageModeId
            ,hwpz.FName CargoStowageModeName
             from  T_SAL_WAYBILL sw  left join (select  FWAYBILLID,sum(isnull(FQTY,0)) as cQty,sum(isnull(FWeight,0))as cWeight,sum(isnull(FVOLUME,0)) AS cVolume,
                        case FWAYBILLID when null then '' else '已预装柜' end as IsEstimated from T_SAL_CONTAINER_W  group by FWAYBILLID)scw on sw.FId=scw.FWAYBILLID
                         left join T_SAL_WAYBILL_STATISTICS sws on sws.FWAYBILLID=sw.FID
                        left join T_BD_LOADINGCHANNELS hwpz on sw.FCARGOSTOWAGEMODEID=hwpz.FID --货物配载方式 
                                where  sw.FID  in @Ids order by sw.FCOMPANYID,sws.FIDNGOODSNATURE
                        ;");
                // Dapper expands IdCollection into the IN list; an empty collection gives an IN
                // clause that matches nothing, so an empty list comes back.
                v_WayBillModel_Data = sqlConnection.Query<V_WayBillModel>(strSql, new { Ids = IdCollection, Status=CustomerType.customer }).ToList();
                }

              
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return v_WayBillModel_Data;
        }
        #endregion
        #endregion
    }
}
