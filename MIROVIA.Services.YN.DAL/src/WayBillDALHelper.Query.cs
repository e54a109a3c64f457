/*
 * Builds and runs a filtered, paged waybill list query against SQL Server through Dapper.
 * QueryWayBill copies the special filter values out of the caller's V_WayBillModel and nulls them
 * on that model, so they are absent when the model is passed to
 * CommonFunctionHelper.GetSearchFormate and used as the DynamicParameters template. It then
 * appends a hand-built condition for each copied value to one WHERE string. A count over the
 * shared FROM/WHERE fills the ref count before the ordered page is fetched with OFFSET/FETCH. The
 * caller's model is changed in place: cleared fields stay null and Keywords gains wildcards.
 */
using Aspose.Cells;
using Dapper;
using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Layout;
using log4net.Repository;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using MIROVIA.Services.YN.Library;
using MIROVIA.Services.YN.Model;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;

namespace MIROVIA.Services.YN.DAL
{
   public partial class WayBillDALHelper
    {
        /// <summary>
        /// 获取运单
        /// </summary>
        /// <returns></returns>
        public static List<V_WayBillModel> QueryWayBill(UserSession userSession,V_WayBillModel v_WayBillModel, ref int iCount)
        {
            // Replaced by the page of rows read at the end; an error leaves the method through the
            // catch instead.
            List<V_WayBillModel> rList = new List<V_WayBillModel>();
            try
            {
                // Status is copied out and then cleared unconditionally. Later it is read either
                // as one of the fixed Chinese keywords or as a comma-separated list of raw status
                // values.
                string wayBillStatus = "";
                if (v_WayBillModel != null && !string.IsNullOrWhiteSpace(v_WayBillModel.Status)) {
                    wayBillStatus = v_WayBillModel.Status;
                }
                v_WayBillModel.Status = null;     
                

                // A non-empty Number is copied out for the exact-match or multi-line IN filter
                // built further down.
                string queryNumber = "";
                if (!string.IsNullOrWhiteSpace(v_WayBillModel.Number))
                {
                    queryNumber = v_WayBillModel.Number;
                    v_WayBillModel.Number = null;
                }

                //是否查询 库房
                string cStockId = "";
                // EndStockId and SalerId are nullable numbers, so a null value compares as not
                // greater than zero and leaves the filter off, just like zero or a negative value.
                if (v_WayBillModel != null && v_WayBillModel.EndStockId > 0)
                {
                    cStockId = v_WayBillModel.EndStockId.ToString();
                    v_WayBillModel.EndStockId = null;
                }

                //是否分票号
                string sInsideNo = "";
                // The container inside number is later matched as a substring with LIKE, not as an
                // exact value.
                if (v_WayBillModel != null && !string.IsNullOrWhiteSpace(v_WayBillModel.InsideNO))
                {
                    sInsideNo = v_WayBillModel.InsideNO;
                    v_WayBillModel.InsideNO = null;
                }

                //是否业务员
                string sSalerId = "";
                if (v_WayBillModel != null && v_WayBillModel.SalerId > 0)
                {
                    sSalerId = v_WayBillModel.SalerId.ToString();
                    v_WayBillModel.SalerId = null;
                }
                //是否柜子
                string sContainerId = "";
                // ContainerId is cleared whether or not it was positive, so a zero value never
                // reaches the generic field conditions either.
                if (v_WayBillModel != null && v_WayBillModel.ContainerId > 0) {
                    sContainerId = v_WayBillModel.ContainerId.ToString();
                }
                v_WayBillModel.ContainerId = null;

                //是否查询中国分类
                string chineseIds = "";
                // Kept as the raw comma-separated string; it is split into an IN list only when
                // the condition is added.
                if (v_WayBillModel != null && !string.IsNullOrWhiteSpace(v_WayBillModel.CNGoodsNatureIds))
                {
                    chineseIds = v_WayBillModel.CNGoodsNatureIds;
                    v_WayBillModel.CNGoodsNatureIds = null;
                }
                //是否查询印尼分类
                string pIntonesiaId = "";
                // The Indonesian classification id becomes text here and is later formatted
                // straight into the SQL.
                if (v_WayBillModel != null && v_WayBillModel.IDNGoodsNatureId > 0)
                {
                    pIntonesiaId = v_WayBillModel.IDNGoodsNatureId.ToString();
                    v_WayBillModel.IDNGoodsNatureId = null;
                }

                //是否查询分公司
                string sCompanyId = "";
                // Company is copied whenever the model exists, even when blank. Only a non-blank
                // value adds a condition later, and it is split on commas there.
                if (v_WayBillModel != null)
                {
                    sCompanyId = v_WayBillModel.Company;
                    v_WayBillModel.Company = null;
                }
               
                //是否查询船次
                string sShippingChannel = "";
                // The value "ALL", compared after trimming and upper-casing (so " all " counts
                // too), means no shipping-channel filter. The field is cleared in every case.
                if (!string.IsNullOrWhiteSpace(v_WayBillModel.ShippingChannelNumber) && v_WayBillModel.ShippingChannelNumber.Trim().ToUpper() != "ALL")
                {
                    sShippingChannel = v_WayBillModel.ShippingChannelNumber;
                }
                v_WayBillModel.ShippingChannelNumber = null;

                //根据运单号查询
                string sWaybillId = "";
                // WaybillId may hold several ids separated by commas; they are matched against
                // sw.FID further down.
                if (v_WayBillModel != null && !string.IsNullOrWhiteSpace(v_WayBillModel.WaybillId))
                {
                    sWaybillId = v_WayBillModel.WaybillId;
                    v_WayBillModel.WaybillId = null;
                }

                //根据仓位查询
                string sStorageLocation = "";
                // StorageLocation and EndStockLocation accept the keywords "无位置" (empty) and "有位置"
                // (non-empty) as well as an exact location; both are applied after the alias
                // rewrite.
                if (v_WayBillModel != null && !string.IsNullOrWhiteSpace(v_WayBillModel.StorageLocation))
                {
                    sStorageLocation = v_WayBillModel.StorageLocation;
                    v_WayBillModel.StorageLocation = null;
                }

                //是否根据库房仓位查询
                string sEndStockLocation = "";
                if (v_WayBillModel != null && !string.IsNullOrWhiteSpace(v_WayBillModel.EndStockLocation))
                {
                    sEndStockLocation = v_WayBillModel.EndStockLocation;
                    v_WayBillModel.EndStockLocation = null;
                }

                //是否根据运单类型查询
                string sWayBillType = "";
                // Only the Express and Large waybill types produce a condition further down; any
                // other value is dropped without a filter.
                if (v_WayBillModel != null && !string.IsNullOrWhiteSpace(v_WayBillModel.WaybillType))
                {
                    sWayBillType = v_WayBillModel.WaybillType;
                    v_WayBillModel.WaybillType = null;
                }

                // Holds a range string in the same "begin - end" form as BegEndDate.
                string strArrivalEndStockDate = "";     //根据签收日期查询货物
                if (!string.IsNullOrWhiteSpace(v_WayBillModel.ArrivalEndStockDate))
                {
                    strArrivalEndStockDate = v_WayBillModel.ArrivalEndStockDate;
                    v_WayBillModel.ArrivalEndStockDate = null;
                }
                // Runs on the stripped model, so only the remaining plain fields can show up in
                // PKField or QueryField.
                SearchFormateModel query_Model = CommonFunctionHelper.GetSearchFormate<V_WayBillModel>(v_WayBillModel);
                // The remaining model properties become parameters; with RemoveUnused, Dapper
                // sends only those whose @name appears in the final SQL text.
                DynamicParameters queryParams = new DynamicParameters(v_WayBillModel) { RemoveUnused = true };
                // The constant 1=1 lets every later condition start with "and" whether or not
                // anything came before it.
                string queryFiled = " 1=1  ";
                // A primary key, when present, wins, and the other generic field conditions are
                // dropped. Otherwise each "and " in QueryField gets the a. alias: "Name=@Name and
                // Type=@Type" becomes "a.Name=@Name and a.Type=@Type", which the rewrite before
                // the query turns into sw.FName and sw.FType.
                if (!string.IsNullOrWhiteSpace(query_Model.PKField))
                {
                    queryFiled += string.Format(" and a.Id=@Id");
                }
                else if (!string.IsNullOrWhiteSpace(query_Model.QueryField))
                    queryFiled += " and a." + query_Model.QueryField.Replace("and ", "and a.");
                //入库时间
                if (!string.IsNullOrWhiteSpace(v_WayBillModel.BegEndDate))
                {
                    // "A - B" splits on the spaced dash into A and B. The two DATEDIFF tests keep
                    // rows whose CreateDate falls on a day from A through B, both ends included,
                    // with time of day ignored.
                    string[] dates = v_WayBillModel.BegEndDate.Split(new string[] { " - " }, StringSplitOptions.None);
                    queryFiled += " and DATEDIFF(dd,a.CreateDate,@qCreateBeg)<=0 and DATEDIFF(dd,a.CreateDate,@qCreateEnd)>=0 ";
                    queryParams.Add("qCreateBeg", dates[0]);
                    queryParams.Add("qCreateEnd", dates[1]);
                }

                //预计到库时间
                if (!string.IsNullOrWhiteSpace(strArrivalEndStockDate))
                {
                    // Same inclusive whole-day range as the create date, but written directly
                    // against the sw column because the field has no a.-style name.
                    string[] dates = strArrivalEndStockDate.Split(new string[] { " - " }, StringSplitOptions.None);
                    queryFiled += " and DATEDIFF(dd,sw.FARRIVALENDSTOCKDATE,@qArrivalBeg)<=0 and DATEDIFF(dd,sw.FARRIVALENDSTOCKDATE,@qArrivalEnd)>=0 ";
                    queryParams.Add("qArrivalBeg", dates[0]);
                    queryParams.Add("qArrivalEnd", dates[1]);
                }

                //关键字查询
                if (!string.IsNullOrWhiteSpace(v_WayBillModel.Keywords))
                {
                    // Wraps the keyword in % so it matches anywhere inside Marks, Number or
                    // EXPRESSNO; the wrapped value is also written back onto the caller's model.
                    v_WayBillModel.Keywords = string.Format("%{0}%", v_WayBillModel.Keywords);
                    queryFiled += "and (a.Marks like @qKeywords or a.Number like @qKeywords or a.EXPRESSNO like @qKeywords)";
                    queryParams.Add("qKeywords", v_WayBillModel.Keywords);
                }

                if (!string.IsNullOrWhiteSpace(queryNumber) )
                {
                    // Input pasted one number per line becomes an IN list: "A1\r\nA2" drops the \r
                    // and splits to ["A1","A2"], which Dapper expands into separate parameters. A
                    // single line is matched exactly.
                    if(queryNumber.Contains("\n"))
                    {
                        queryFiled += " and a.Number in @qNumbers ";
                        queryParams.Add("qNumbers", queryNumber.Replace("\r", "").Split('\n'));
                    }
                    else
                    {
                        queryFiled += " and a.Number=@qNumber ";
                        queryParams.Add("qNumber", queryNumber);
                    }                  
               }

                //进行搜索
                if (!string.IsNullOrWhiteSpace(wayBillStatus))
                {
                    // Each fixed keyword maps to a set condition; any other text falls to the last
                    // branch as a comma list of status values.
                    if (wayBillStatus == "无会员")
                    {
                        queryFiled += string.Format("and isnull(a.CustomerId,0)=0");
                    }
                    else if (wayBillStatus == "无中国分类")
                    {
                        // Matches a waybill that has at least one detail row whose Chinese
                        // classification is null or zero, or that has no detail rows at all.
                        queryFiled += string.Format("and (sw.FID in (select FWAYbillId from T_SAL_WAYBILL_V where isnull(FCNGOODSNATUREID,0)=0) or  not exists(select 1 from T_SAL_WAYBILL_V swv where sw.FId=swv.FWAYBILLID))");
                    }
                    else if (wayBillStatus == "无印尼分类")
                    {
                        queryFiled += string.Format(@" and (sw.FID in (select FWAYbillId from T_SAL_WAYBILL_V where isnull(FIDNGOODSNATUREID,0)=0 ) or  
                                            not exists(select 1 from T_SAL_WAYBILL_V swv where sw.FId=swv.FWAYBILLID))");
                    }
                    else if (wayBillStatus == "无配载渠道")
                    {
                        // Matches waybills with no cargo stowage mode, where null is treated as
                        // zero.
                        queryFiled += string.Format(@"and isnull(sw.FCARGOSTOWAGEMODEID,0)=0");
                    }
                    else if (wayBillStatus == "未打印")
                    {
                        // Not yet printed, counting a null print count as zero, and limited to
                        // in-stock waybills.
                        queryFiled += string.Format("and isnull(sw.FPRINTCOUNT,0)=0 and sw.FSTATUS='{0}' ", WayBillStatus.Instock);
                    }
                    else if (wayBillStatus == "未做单")
                    {
                        // The f join concatenates attached picture URLs; an empty or missing
                        // result means no picture has been uploaded for an in-stock waybill.
                        queryFiled += string.Format("and isnull(f.Picture,'')='' and sw.FSTATUS='{0}'", WayBillStatus.Instock);
                    }
                    else if (wayBillStatus == "未录单")
                    {
                        // svs.GoodsName is the largest goods name among detail rows with positive
                        // volume, so an empty value means no such row has a goods name.
                        queryFiled += string.Format("and COALESCE(svs.GoodsName, '') = '' and sw.FSTATUS='{0}'", WayBillStatus.Instock);
                    }
                    else if (wayBillStatus == "已录单")
                    {
                        // The opposite of the previous branch: at least one detail row with volume
                        // carries a goods name.
                        queryFiled += string.Format("and COALESCE(svs.GoodsName, '') <> '' and sw.FSTATUS='{0}'", WayBillStatus.Instock);
                    }
                    else if (wayBillStatus == "所有到库")
                    {
                        // Groups the three statuses that come after arrival at the warehouse under
                        // one keyword.
                        queryFiled += string.Format("and  sw.FSTATUS in('{0}','{1}','{2}')", WayBillStatus.OutWarehouse, WayBillStatus.Arrived, WayBillStatus.SignFor);
                    }
                    else
                    {
                        // Example: "A,B" becomes the list ["A","B"] and filters sw.FStatus to
                        // either value.
                        queryFiled += " and sw.FStatus in @qStatus ";
                        queryParams.Add("qStatus", wayBillStatus.Split(','));
                    }
                }

                //是否查询中国分类
                if (!string.IsNullOrWhiteSpace(chineseIds))
                {
                    // A waybill matches when any of its detail rows has a Chinese classification
                    // in the list; a null id counts as 0.
                    queryFiled += @"and sw.FID in (select FWAYbillId from T_SAL_WAYBILL_V 
                                            where isnull(FCNGOODSNATUREID,0) in @qCNGoodsNatureIds)";
                    queryParams.Add("qCNGoodsNatureIds", chineseIds.Split(','));
                }

                //是否查询印尼分类
                if (!string.IsNullOrWhiteSpace(pIntonesiaId) )
                {
                    // Matches when any detail row has this Indonesian classification id, again
                    // with null read as 0.
                    queryFiled += string.Format(@"and sw.FID in (select FWAYbillId from T_SAL_WAYBILL_V 
                                            where isnull(FIDNGOODSNATUREID,0) = '{0}')", pIntonesiaId);
                }

                
                //填写柜子编号
                if(!string.IsNullOrWhiteSpace(sInsideNo))
                {
                    // Substring match on the inside number of the container the waybill is joined
                    // to through scw.
                    queryFiled += " and sc.FInsideNO like @qInsideNo";
                    queryParams.Add("qInsideNo", string.Format("%{0}%", sInsideNo));
                }

                if (!string.IsNullOrWhiteSpace(sContainerId))
                {
                    // Exact match on the container's own id.
                    queryFiled += string.Format(" and sc.FID = {0}", sContainerId);
                }

                //填写业务员
                if (!string.IsNullOrWhiteSpace(sSalerId))
                {
                    // Uses the a. alias, so the rewrite before the query turns it into
                    // sw.FSalerId.
                    queryFiled += string.Format(" and (a.SalerId ='{0}')", sSalerId);
                }

                //是否查询运单类型
                if (!string.IsNullOrWhiteSpace(sWayBillType))
                {
                    // Express requires an exact type match; Large also accepts a null type,
                    // because isnull turns null into the Large value itself.
                    if (sWayBillType == WaybillType.Express)
                    {
                        queryFiled += string.Format(" and sw.FWAYBILLTYPE ='{0}'", sWayBillType);
                    }
                    else if (sWayBillType == WaybillType.Large)
                    {
                        queryFiled += string.Format(" and isnull(sw.FWAYBILLTYPE,'{0}')='{0}'", sWayBillType);
                    }
                }

                
                //加载请出其他公司
                if (userSession!=null && !string.IsNullOrWhiteSpace(userSession.AllCompany))
                {
                    // Limits rows to the session's companies. For the CYPZ form a waybill also
                    // qualifies when its stowage mode's loading channel belongs to one of those
                    // companies.
                    if(!string.IsNullOrWhiteSpace(v_WayBillModel.FormNO) && v_WayBillModel.FormNO.Trim().ToUpper() == "CYPZ")
                        queryFiled += string.Format(" and (sw.FCARGOSTOWAGEMODEID in(select FId from T_BD_LOADINGCHANNELS bl where bl.FCOMPANYID in ({0}))"
                             + " or  a.CompanyId in ({0})  ) ", userSession.AllCompany);
                    else queryFiled += string.Format(" and a.CompanyId in ({0}) ", userSession.AllCompany);
                }

                //搜索部分责任公司
                if (!string.IsNullOrWhiteSpace(sCompanyId))
                {
                    // Same two shapes as the session check, but using the caller's comma-separated
                    // company ids as a Dapper list parameter.
                    if (!string.IsNullOrWhiteSpace(v_WayBillModel.FormNO) && v_WayBillModel.FormNO.Trim().ToUpper() == "CYPZ")
                        queryFiled += " and (sw.FCARGOSTOWAGEMODEID in(select FId from T_BD_LOADINGCHANNELS bl where bl.FCOMPANYID in @qCompanyIds)"
                            + "  or a.CompanyId in @qCompanyIds )";
                    else queryFiled += " and a.CompanyId in @qCompanyIds ";
                    queryParams.Add("qCompanyIds", sCompanyId.Split(','));
                    
                }

                //搜索国家
                if (userSession != null && !string.IsNullOrWhiteSpace(userSession.AllCountry))
                {
                    // Limits rows to the ports listed in the session's country list.
                    queryFiled += string.Format(" and a.PortId in ({0}) ", userSession.AllCountry);
                }

                //搜索库房
                if (userSession != null && !string.IsNullOrWhiteSpace(userSession.Stock))
                {
                    // The session's stocks match either the origin stock or the destination stock
                    // of the waybill.
                    queryFiled += string.Format(" and ( a.StockId in ({0}) or a.EndStockId in ({0}) ) ", userSession.Stock);
                }

               

                //填写库房
                if (!string.IsNullOrWhiteSpace(cStockId))
                {
                    // A single chosen stock also matches on either the origin or the destination
                    // stock.
                    queryFiled += string.Format(" and (a.StockId={0} or a.EndStockId={0} )", cStockId);
                }
                 

                //填写船次
                if (!string.IsNullOrWhiteSpace(sShippingChannel))
                {
                    // Matches on the shipping channel's number from the bss join, not on the
                    // channel id stored on the waybill.
                    queryFiled += " and bss.FNUMBER = @qShippingChannel ";
                    queryParams.Add("qShippingChannel", sShippingChannel);
                }

                //填写运单号
                if (!string.IsNullOrWhiteSpace(sWaybillId))
                {
                    // Example: "5,9" becomes ["5","9"] and keeps waybills whose FID is 5 or 9.
                    queryFiled += " and sw.FID in @qWaybillIds";
                    queryParams.Add("qWaybillIds", sWaybillId.Split(','));
                }

                //打印装柜单时 去掉已装柜的
                if (!string.IsNullOrWhiteSpace(v_WayBillModel.FormNO) && v_WayBillModel.FormNO.Trim().ToUpper() == "CYPZ")
                {
                    // For the CYPZ form, keeps only waybills that have volume-bearing detail rows
                    // and a positive total volume and that are not yet linked to any container.
                    queryFiled += string.Format(" and isnull(svs.VolumeCount,0)>0 and isnull(sw.FVolume,0)>0 " +
                        "and not exists (select 1 from T_SAL_CONTAINER_W scw where scw.FWAYBILLID=sw.FID )", sWaybillId);
                }
                // The connection is opened by Dapper on first use and disposed when the using
                // block ends.
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // Plain text replace of every "a." in the WHERE string: "a.CompanyId" becomes
                    // "sw.FCompanyId". Conditions added before this line must contain "a." only as
                    // that alias. Conditions added after it must already use sw.F names.
                    queryFiled = queryFiled.Replace("a.", "sw.F");

                    // Default order: newest storage date first, then waybill number.
                    string strSqlOrder = " order by sw.FStorageDate desc ,sw.FNUMBER";
                    //查询有位置或者无位置
                    if (!string.IsNullOrWhiteSpace(sStorageLocation))
                    {
                        // Choosing "有位置" also switches the order to group rows by storage
                        // location.
                        if (sStorageLocation == "无位置")
                        {
                            queryFiled += string.Format(" and isnull(sw.FSTORAGELOCATION,'') = ''");
                        }
                        else if (sStorageLocation == "有位置")
                        {
                            queryFiled += string.Format(" and isnull(sw.FSTORAGELOCATION,'')<> ''");
                            strSqlOrder = " order by sw.FSTORAGELOCATION,sw.FStorageDate desc ";
                        }
                        else
                        {
                            queryFiled += " and sw.FSTORAGELOCATION = @qStorageLocation";
                            queryParams.Add("qStorageLocation", sStorageLocation);
                        }

                        
                    }

                    //查询有位置或者无位置 库房仓位
                    if (!string.IsNullOrWhiteSpace(sEndStockLocation))
                    {
                        // When both location filters ask for "有位置", this later assignment sets the
                        // final order.
                        if (sEndStockLocation == "无位置")
                        {
                            queryFiled += string.Format(" and isnull(sw.FENDSTOCKLOCATION,'') = ''");
                        }
                        else if (sEndStockLocation == "有位置")
                        {
                            queryFiled += string.Format(" and isnull(sw.FENDSTOCKLOCATION,'')<> ''");
                            strSqlOrder = " order by sw.FENDSTOCKLOCATION,sw.FStorageDate desc ";
                        }
                        else
                        {
                            queryFiled += " and sw.FENDSTOCKLOCATION = @qEndStockLocation";
                            queryParams.Add("qEndStockLocation", sEndStockLocation);
                        }


                    }

                    // Any non-empty FormNO overrides the location-based order. Exactly "CYPZ"
                    // sorts by company and Indonesian goods nature; any other value sorts by
                    // number descending first.
                    if (!string.IsNullOrWhiteSpace(v_WayBillModel.FormNO))
                    {
                        if(v_WayBillModel.FormNO=="CYPZ")
                        {
                            strSqlOrder = " order by sw.FCOMPANYId,sws.FIDNGOODSNATURE ";
                        }
                        else
                        {
                            strSqlOrder = " order by sw.FNUMBER desc, sw.FCOMPANYId,sws.FIDNGOODSNATURE ";
                        }

                        
                    }

                    #region 查询语句
                    // Aliases map each column to a V_WayBillModel property. The f subquery joins
                    // picture URLs with commas through FOR XML PATH, and STUFF removes the leading
                    // comma. The svs subquery counts, per waybill, the detail rows with positive
                    // volume. CNGoodsNatureNumber is filled only when one of those rows has a
                    // Chinese classification above zero.
                    string strSql = string.Format(@" select sw.FID Id,sw.FNUMBER Number,sw.FMARKS Marks,sw.FGoodsName GoodsName,sw.FSTATUS Status,sw.FBRANDS Brands
                                                ,sw.FGOODSENNAME GoodsEnName,sw.FQTY QTY,sw.FAMOUNT Amount,sw.FVolume Volume
                                                ,sw.FWEIGHT Weight,Convert(nvarchar,sw.FStorageDate,20)  StorageDate,sw.FSupplier Supplier
                                                ,sw.FREMARKS Remarks,sw.FCompanyId CompanyId,sw.FPORTID PortId,sw.FSTOCKID StockId,f.Picture Picture
                                                ,sw.FADDRESS Address,sw.FCONTACTS Contacts,sw.FTEL Tel,sw.FPOSTCODE PostCode
						                        ,sw.FSTORAGELOCATION StorageLocation,sw.FEXPRESSNO ExpressNO,sw.FLINEID LineId
                                                ,sw.FCustomerId CustomerId ,bc.FNAME CustomerName,bc.FNUMBER CustomerNumber
                                              ,sw.FSALERID SalerId,bs.FNAME SalerName,sw.FSHIPPINGCHANNELID ShippingChannelId
                                               ,bss.FNAME ShippingChannelName,bss.FENAME ShippingChannelEName,sw.FSPLITWAYBILLID SplitWaybillId 
                                            --,sw.FPACKAGINGTYPEID PackagingTypeId,bsp.FNAME PackagingTypeName,bsp.FENAME PackagingTypeEName 
                                            ,sw.FCARGOSTOWAGEMODEID CargoStowageModeId,hwpz.FName as CargoStowageModeName,sws.FPackagingType PackagingType
                                            ,case when svs.IsCNGOODSNATUREID>0 then sws.FCNGOODSNATURE else '' end CNGoodsNatureNumber
                                            ,sws.FIDNGOODSNATURE IDNGoodsNatureNumber,svs.VolumeCount,isnull(sw.FPRINTCOUNT,0) PrintCount
                                            ,scw.FLOADINGPOSITION LoadingPosition,sc.FInsideNO InsideNO,Convert(nvarchar,sw.FSIGNFORDATE,20) SignForDate
                                            ,sw.FENDSTOCKLOCATION EndStockLocation,Convert(nvarchar,sw.FARRIVALENDSTOCKDATE,20) ArrivalEndStockDate, sw.FENDSTOCKID EndStockId, ck.FNAME as EndStockName
                                            ,sw.FWAYBILLNEWTRACK WaybillNewTrack,sw.FINVOICENO as InvoiceNo --'INV-' + isnull(sw.FMARKS,'')+'-'+isnull(sc.FInsideNO,'')+'-'+FORMAT(sw.FStorageDate,'MMMyyyy','en-Us')+'-'+isnull(bcp.FSHORTNAME,'') InvoiceNo
                                                from T_SAL_WAYBILL sw 
                                                left join (select t3.FTABLEDATAID,  
                        STUFF((select ',' + f.FFILEURL from  T_BD_FILE f where f.FTABLEDATAID=t3.FTABLEDATAID  for xml path('')),1,1,'') as Picture
                                                from T_BD_FILE t3 where FFORTABLE='T_SAL_WAYBILL' and FTYPE='WAYBILL' group by t3.FTABLEDATAID) f on f.FTABLEDATAID=sw.FID
                                                 left join T_BD_CUSTOMER bc on bc.FID=sw.FCustomerId
                                                left join T_BD_STAFF bs on bs.FID=sw.FSalerId
                                                left join T_BD_SUPPORTINFO bss on bss.FId=sw.FSHIPPINGCHANNELID
                                                --left join T_BD_SUPPORTINFO bsp on bsp.FId=sw.FPACKAGINGTYPEID
                                                left join T_BD_LOADINGCHANNELS hwpz on sw.FCARGOSTOWAGEMODEID=hwpz.FID --货物配载方式 231009
                                                left join T_SAL_WAYBILL_STATISTICS sws on sws.FWAYBILLID=sw.FID
                                                left join (select FWAYBILLID, Count(1) VolumeCount,max(FCNGOODSNATUREID) IsCNGOODSNATUREID,MAX(FGOODSNAME) GoodsName  from T_SAL_WAYBiLL_V where isnull(FVOLUME,0)>0 
                                             group by FWAYBILLID ) svs on svs.FWAYBILLID=sw.FID
                                                left join T_SAL_CONTAINER_W scw on scw.FWAYBILLID=sw.FID
                                                left join T_SAL_CONTAINER sc on sc.FId=scw.FCONTAINERID left join T_BD_COMPANY bcp on sw.FCOMPANYID=bcp.FID
                                                left join T_BD_WAREHOUSE ck on ck.FID = sw.FENDSTOCKID 
                                                where  {0} ", queryFiled);
                    #endregion
                    //总行数查询
                    string sSqlCount = string.Format(@"select count(1) as Id " + strSql.Substring(strSql.IndexOf("from")));
                    // The count reuses everything from the first lowercase "from", which is the
                    // main FROM because the select list has none. It runs with the same parameters
                    // and no ORDER BY, so iCount is the total across all pages.
                    iCount = conn.QueryFirstOrDefault<int>(sSqlCount, queryParams);
                    // page is 1-based: page 3 with limit 20 skips 40 rows and fetches rows 41 to
                    // 60. SQL Server needs the ORDER BY clause before OFFSET, which is why
                    // strSqlOrder always comes first.
                    strSql += string.Format(strSqlOrder+ "  OFFSET {0} ROWS FETCH NEXT {1} ROWS ONLY ", v_WayBillModel.limit * (v_WayBillModel.page - 1), v_WayBillModel.limit);

                    // Dapper fills each V_WayBillModel by matching the column aliases to property
                    // names.
                    rList = conn.Query<V_WayBillModel>(strSql, queryParams).ToList();
                }
            }
            catch (Exception ex)
            {
                // Any failure in building or running the query goes back to the caller.
                throw ex;
            }
            // Only the requested page is returned; the ref count holds the total number of
            // matching rows.
            return rList;
        }
    }
}
