/*
 * Reads waybill data from SQL Server with Dapper in two shapes: a filtered, paged list of waybill
 * detail lines for export and lists, and a single waybill with its detail lines, express parcels
 * and photos. The list query takes the special filter values off the search model first and writes
 * their conditions by hand. The remaining model properties go through
 * CommonFunctionHelper.GetSearchFormate and DynamicParameters. Its WHERE clause is written against
 * a generic alias "a." and rewritten to the real "sw.F" column prefix just before running. The
 * detail query loads the waybill header first and runs the child queries only when that header
 * exists.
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
    public partial class WayBillDALHelper
    {
        /// <summary>
        /// 查询主子表（新）
        /// </summary>
        /// <param name="v_WayBillModel"></param>
        /// <returns></returns>
        public static List<V_WayBillModel> QueryExportMasterDetailsList(UserSession userSession, V_WayBillModel v_WayBillModel, ref int iCount)
        {
            List<V_WayBillModel> vWayBilllist = new List<V_WayBillModel>();
            try
            {
                #region 特殊条件
                // Each special filter value is copied to a local and then cleared on the model, so
                // the model later handed to GetSearchFormate and DynamicParameters no longer
                // carries it. The filter for each value is instead written by hand further down.
                string statues = "";
                if (v_WayBillModel != null && !string.IsNullOrWhiteSpace(v_WayBillModel.Status))
                {
                    statues = v_WayBillModel.Status;
                    v_WayBillModel.Status = null;
                }

                string WayBillNumbers = "";
                if (!string.IsNullOrWhiteSpace(v_WayBillModel.Number))
                {
                    WayBillNumbers = v_WayBillModel.Number;
                    v_WayBillModel.Number = null;
                }

                string ShippingChannelNumber = "";
                // "ALL", ignoring case and surrounding spaces, means no channel filter. The
                // model's channel number is cleared in every case, not only when a filter is kept.
                if (!string.IsNullOrWhiteSpace(v_WayBillModel.ShippingChannelNumber) && v_WayBillModel.ShippingChannelNumber.Trim().ToUpper() != "ALL")
                {
                    ShippingChannelNumber = v_WayBillModel.ShippingChannelNumber;
                }
                v_WayBillModel.ShippingChannelNumber = null;

                string ContainerId = "";
                // A ContainerId is used only when it has a value and that value is above zero;
                // zero or negative ids leave the model untouched and add no filter.
                if (v_WayBillModel is object && v_WayBillModel.ContainerId is long && v_WayBillModel.ContainerId > 0)
                {
                    ContainerId = v_WayBillModel.ContainerId.ToString();
                    v_WayBillModel.ContainerId = null;
                }

                string InsideNO = "";
                if (v_WayBillModel is object && !string.IsNullOrWhiteSpace(v_WayBillModel.InsideNO))
                {
                    InsideNO = v_WayBillModel.InsideNO;
                    v_WayBillModel.InsideNO = null;
                }

                string SalerId = "";
                if (v_WayBillModel is object && v_WayBillModel.SalerId is long && v_WayBillModel.SalerId > 0)
                {
                    SalerId = v_WayBillModel.SalerId.ToString();
                    v_WayBillModel.SalerId = null;
                }

                string goodsNatureIds = "";
                if (v_WayBillModel is object && !string.IsNullOrWhiteSpace(v_WayBillModel.CNGoodsNatureIds))
                {
                    goodsNatureIds = v_WayBillModel.CNGoodsNatureIds;
                    v_WayBillModel.CNGoodsNatureIds = null;
                }

                string company = "";
                // Company is copied and cleared whenever the model exists, even when it is empty.
                // The later company filter then checks the local for blank text.
                if (v_WayBillModel is object)
                {
                    company = v_WayBillModel.Company;
                    v_WayBillModel.Company = null;
                }

                string WaybillId = "";
                if (v_WayBillModel is object && !string.IsNullOrWhiteSpace(v_WayBillModel.WaybillId))
                {
                    WaybillId = v_WayBillModel.WaybillId;
                    v_WayBillModel.WaybillId = null;
                }
                #endregion

                #region SQL拼接
                // The model passed here has already lost the values taken out above. The same
                // object also feeds the parameters, so conditions produced by GetSearchFormate can
                // reference its remaining properties as @names.
                SearchFormateModel sqlFormateModel = CommonFunctionHelper.GetSearchFormate(v_WayBillModel);
                DynamicParameters parameters = new DynamicParameters(v_WayBillModel);

                string sqlwhere = " 1=1  ";
                // A primary key filter wins over the general query fields. Otherwise each "and "
                // in QueryField gets the "a." alias; for instance "X=@X and Y=@Y" becomes " and
                // a.X=@X and a.Y=@Y", which is later turned into sw.FX and sw.FY.
                if (!string.IsNullOrWhiteSpace(sqlFormateModel.PKField))
                {
                    sqlwhere += string.Format(" and a.Id=@Id");
                }
                else if (!string.IsNullOrWhiteSpace(sqlFormateModel.QueryField))
                    sqlwhere += " and a." + sqlFormateModel.QueryField.Replace("and ", "and a.");

                //入库时间
                if (!string.IsNullOrWhiteSpace(v_WayBillModel.BegEndDate))
                {
                    // The range text must contain " - " between its two parts. A value without it
                    // yields a single element, and reading the second element throws an
                    // index-out-of-range exception, which the catch block rethrows.
                    string[] _str = v_WayBillModel.BegEndDate.Split(new string[] { " - " }, StringSplitOptions.None);
                    parameters.Add("QueryBegDate", _str[0]);
                    parameters.Add("QueryEndDate", _str[1]);
                    //入库清单--入库时间，反馈清单--入库时间，提货确认--放行时间
                    if (!string.IsNullOrWhiteSpace(v_WayBillModel.FormNO) && v_WayBillModel.FormNO == "FLQR")
                    {
                        // The DATEDIFF pair is an inclusive whole-day range. DATEDIFF(dd, column,
                        // begin) <= 0 means the column's day is on or after the begin day, and
                        // DATEDIFF(dd, column, end) >= 0 means it is on or before the end day.
                        // Times within the day are ignored. FLQR filters on the container's
                        // loading date instead of the waybill's creation date.
                        sqlwhere += " and DATEDIFF(dd,sc.FLOADINGDATE,@QueryBegDate)<=0 and DATEDIFF(dd,sc.FLOADINGDATE,@QueryEndDate)>=0 ";
                    }
                    else
                    {
                        sqlwhere += " and DATEDIFF(dd,a.CreateDate,@QueryBegDate)<=0 and DATEDIFF(dd,a.CreateDate,@QueryEndDate)>=0 ";
                    }
                }

                //关键词
                if (!string.IsNullOrWhiteSpace(v_WayBillModel.Keywords))
                {
                    // Wrapping the keyword in % makes the LIKE tests a contains-match on marks,
                    // number or express number. @Keywords is bound from the model property of the
                    // same name rather than added here.
                    v_WayBillModel.Keywords = string.Format("%{0}%", v_WayBillModel.Keywords);
                    sqlwhere += "and (a.Marks like @Keywords or a.Number like @Keywords or a.EXPRESSNO like @Keywords)";
                }

                //运单号
                if (!string.IsNullOrWhiteSpace(WayBillNumbers))
                {
                    // Several waybill numbers can be pasted one per line. Each entry is trimmed,
                    // which also drops a trailing carriage return from Windows line breaks. Dapper
                    // expands the array into an IN list, so "A1\r\nB2" matches A1 and B2.
                    if (WayBillNumbers.Contains("\n"))
                    {
                        parameters.Add("QueryNumbers", WayBillNumbers.Split('\n').Select(n => n.Trim()).ToArray());
                        sqlwhere += " and a.Number in @QueryNumbers";
                    }
                    else
                    {
                        parameters.Add("QueryNumber", WayBillNumbers);
                        sqlwhere += " and a.Number=@QueryNumber";
                    }
                }

                if (!string.IsNullOrWhiteSpace(statues))
                {
                    // A few fixed status words select special conditions instead of a status
                    // value. They cover: no customer, no China goods-nature, no Indonesia
                    // goods-nature, no stowage channel, unprinted in-stock waybills, and pending
                    // confirmation. ISNULL(...,0)=0 treats missing and zero ids alike.
                    if (statues == "无会员")
                    {
                        sqlwhere += string.Format(" and isnull(a.CustomerId,0)=0");
                    }
                    else if (statues == "无中国分类")
                    {
                        sqlwhere += string.Format(" and isnull(swv.FCNGOODSNATUREID,0)=0");
                    }
                    else if (statues == "无印尼分类")
                    {
                        sqlwhere += string.Format(" and isnull(swv.FIDNGoodsNatureId,0)=0");
                    }
                    else if (statues == "无配载渠道")
                    {
                        sqlwhere += string.Format(" and isnull(sw.FCARGOSTOWAGEMODEID,0)=0");
                    }
                    else if (statues == "未打印")
                    {
                        sqlwhere += string.Format(" and isnull(sw.FPRINTCOUNT,0)=0 and sw.FSTATUS='{0}' ", WayBillStatus.Instock);
                    }
                    else if (statues == "待确认")
                    {
                        // Pending confirmation means the waybill has no receivable-volume row and
                        // is linked to a container, and that container's status is not
                        // ContainerStatus.Containing.
                        sqlwhere += string.Format(" and isnull(arv.FID,0)=0 and isnull(scw.FID,0)>0 and sc.FSTATUS<>'{0}'", ContainerStatus.Containing);
                    }
                    else
                    {
                        // Any other status text is read as a comma-separated list of exact
                        // statuses, for example "A,B" becomes an IN over two values.
                        parameters.Add("QueryStatuses", statues.Split(','));
                        sqlwhere += " and a.Status in @QueryStatuses ";
                    }
                }

                if (!string.IsNullOrWhiteSpace(InsideNO))
                {
                    parameters.Add("QueryInsideNO", "%" + InsideNO + "%");
                    sqlwhere += " and sc.FInsideNO like @QueryInsideNO";
                }

                if (!string.IsNullOrWhiteSpace(SalerId))
                {
                    // Filtering by saler still includes waybills with no saler, where SalerId is
                    // null or zero, alongside those of the given saler.
                    sqlwhere += string.Format(" and (a.SalerId ='{0}' or isnull(a.SalerId,0)=0)", SalerId);
                }

                if (!string.IsNullOrWhiteSpace(ContainerId))
                {
                    sqlwhere += string.Format(" and sc.FID = '{0}'", ContainerId);
                }

                // A missing China goods-nature id is compared as 0, so putting 0 in the
                // comma-separated list also matches unclassified detail lines.
                if (!string.IsNullOrWhiteSpace(goodsNatureIds))
                {
                    parameters.Add("QueryGoodsNatureIds", goodsNatureIds.Split(','));
                    sqlwhere += " and isnull(swv.FCNGOODSNATUREID,0) in @QueryGoodsNatureIds";
                }

                //按公司查询
                if (userSession is object && !string.IsNullOrWhiteSpace(userSession.AllCompany) && string.IsNullOrWhiteSpace(v_WayBillModel.CustomerId))
                {
                    if (!string.IsNullOrWhiteSpace(v_WayBillModel.FormNO) && v_WayBillModel.FormNO.Trim().ToUpper() == "CYPZ")
                        sqlwhere += string.Format(" and ( sw.FCARGOSTOWAGEMODEID in(select FId from T_BD_LOADINGCHANNELS bl where bl.FCOMPANYID in ({0})) or  a.CompanyId in ({0})  ) ", userSession.AllCompany);
                    else
                        sqlwhere += string.Format(" and a.CompanyId in ({0}) ", userSession.AllCompany);
                }

                //按公司查询
                if (!string.IsNullOrWhiteSpace(company) && string.IsNullOrWhiteSpace(v_WayBillModel.CustomerId))
                {
                    // The comma-separated company text becomes an array parameter, which Dapper
                    // expands into the two IN lists below.
                    parameters.Add("QueryCompanies", company.Split(','));
                    if (!string.IsNullOrWhiteSpace(v_WayBillModel.FormNO) && v_WayBillModel.FormNO.Trim().ToUpper() == "CYPZ")
                        sqlwhere += " and ( sw.FCARGOSTOWAGEMODEID in(select FId from T_BD_LOADINGCHANNELS bl where bl.FCOMPANYID in @QueryCompanies) or  a.CompanyId in @QueryCompanies  ) ";
                    else
                        sqlwhere += " and a.CompanyId in @QueryCompanies ";
                }

                //按国别
                if (userSession is object && !string.IsNullOrWhiteSpace(userSession.AllCountry))
                {
                    // Session country and stock limits are added whenever the session carries
                    // them. They narrow results on top of every filter chosen by the caller.
                    sqlwhere += string.Format(" and a.PortId in ({0}) ", userSession.AllCountry);
                }

                //出货渠道
                if (!string.IsNullOrWhiteSpace(ShippingChannelNumber))
                {
                    parameters.Add("QueryChannelNumber", ShippingChannelNumber);
                    sqlwhere += " and bscy.FNUMBER = @QueryChannelNumber ";
                }

                //运单Id
                if (!string.IsNullOrWhiteSpace(WaybillId))
                {
                    parameters.Add("QueryWaybillIds", WaybillId.Split(','));
                    sqlwhere += " and sw.FID in @QueryWaybillIds";
                }

                if (userSession is object && !string.IsNullOrWhiteSpace(userSession.Stock))
                {
                    sqlwhere += string.Format(" and a.StockId in ({0}) ", userSession.Stock);
                }

                //反馈清单只能选择未应收、非完成，并且未到的运单
                if (v_WayBillModel is object && !string.IsNullOrWhiteSpace(v_WayBillModel.FormNO) && v_WayBillModel.FormNO.ToUpper() == "FLQR")
                {
                    sqlwhere += string.Format(@" and isnull(swv.FRECEIVABLEID,0)=0 and sw.FSTATUS in ('{0}','{1}','{2}','{3}')", WayBillStatus.Abnormal, WayBillStatus.Arrived, WayBillStatus.SignFor, WayBillStatus.OutWarehouse);
                }

                #endregion
                using (var conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // This order matters. The Indonesia goods-nature column lives on the detail
                    // table swv, so it must be rewritten before the general rule runs. The general
                    // rule turns every "a." into "sw.F", which would otherwise send it to the
                    // header table as sw.FIDNGoodsNatureId.
                    sqlwhere = sqlwhere.Replace("a.IDNGoodsNatureId", "swv.FIDNGoodsNatureId");
                    sqlwhere = sqlwhere.Replace("a.", "sw.F");

                    // The default order is newest storage date first, then by number. CYPZ groups
                    // by company and Indonesia goods nature, DCCX keeps each waybill's detail
                    // lines together by line id, and any other form orders by number descending.
                    // OFFSET paging needs one of these ORDER BY clauses.
                    string sqlFields = @" order by sw.FStorageDate desc,sw.FNUMBER ";
                    if (!string.IsNullOrWhiteSpace(v_WayBillModel.FormNO))
                    {
                        if (v_WayBillModel.FormNO.ToUpper() == "CYPZ")
                        {
                            sqlFields = " order by sw.FCOMPANYId,sws.FIDNGOODSNATURE ";
                        }
                        else if (v_WayBillModel.FormNO.ToUpper() == "DCCX")
                        {
                            sqlFields = " order by sw.FNUMBER,swv.FID,sws.FIDNGOODSNATURE ";
                        }
                        else
                        {
                            sqlFields = " order by sw.FNUMBER desc,sw.FCOMPANYId,sws.FIDNGOODSNATURE ";
                        }
                    }

                    // One row is returned per detail line, and waybills without detail lines still
                    // appear. In that case the quantity, volume and weight fall back to the header
                    // values. CartonSize casts through float to drop trailing zeros, giving
                    // "50*40*30". UnitVolume computes 50*40*30/1000000 = 0.060.
                    var sql = string.Format(@"select swv.FID PackagingId,sw.FNUMBER Number,swv.FWaybillId WaybillId,sw.FMARKS Marks,swv.FGOODSNAME GoodsName
                                                ,swv.FGOODSENNAME GoodsEnName,swv.FBOXNO BoxNo,swv.FGOODSMODEL GoodsModel,swv.FPCS PCS,isnull(swv.FQTY,sw.FQTY) QTY,swv.FTOTALQTY TotalQTY
                                                ,swv.FPRICE Price,swv.FAMOUNT Amount,sw.FSupplier Supplier,swv.FLENGTH Length,swv.FWIDTH Width,swv.FHEIGHT Height
												,sw.FSHIPPINGCHANNELID ShippingChannelId,bscy.FNAME ShippingChannelName,bscy.FNUMBER ShippingChannelNumber,bscy.FENAME ShippingChannelEName
                                         ,convert(varchar,cast(FLENGTH as float))+'*'+convert(varchar, cast(FWIDTH as float))+'*'+convert(varchar,cast(FHEIGHT as float)) CartonSize
                                                ,convert(decimal(18,3),swv.FLENGTH*swv.FWIDTH*FHEIGHT/1000000) UnitVolume,isnull(swv.FVolume,sw.FVolume) Volume,swv.FUnitWeight UnitWeight
                                                ,isnull(swv.FWEIGHT,sw.FWEIGHT) Weight,Convert(nvarchar,sw.FStorageDate,20) StorageDate,sw.FSupplier Supplier,swv.FREMARKS Remarks
                                               ,swv.FPicture Picture,sw.FCompanyId CompanyId,sw.FPORTID PortId,sw.FSTOCKID StockId,swv.FPACKAGINGTYPE PackagingType
                                               ,swv.FCNGOODSNATUREID CNGoodsNatureId,bsc.FNAME CNGoodsNatureName,bsc.FENAME CNGoodsNatureEName,bsc.FNUMBER CNGoodsNatureNumber
                                                ,swv.FIDNGOODSNATUREID IDNGoodsNatureId,bsi.FNAME IDNGoodsNatureName,bsi.FENAME IDNGoodsNatureEName,bsi.FNUMBER IDNGoodsNatureNumber
                                                ,sw.FADDRESS Address,sw.FCONTACTS Contacts,sw.FTEL Tel,sw.FPOSTCODE PostCode,sw.FSTORAGELOCATION StorageLocation
											   ,sw.FEXPRESSNO ExpressNO,sw.FLINEID LineId,sw.FCARGOSTOWAGEMODEID CargoStowageModeId,hwpz.FName as CargoStowageModeName
                                                ,sc.FInsideNO InsideNO,sw.FINVOICENO as InvoiceNo --isnull(sw.FMARKS,'')+'-'+isnull(sc.FInsideNO,'')+'-'+FORMAT(sw.FStorageDate,'MMMyyyy','en-Us')+'-'+isnull(bc.FCOMPANYNAME,'') InvoiceNo
                                                ,swv.FBRANDS Brands,FMATERIAL Material,bct.FNAME CustomerName,bct.FNUMBER CustomerNumber,sw.FCUSTOMERID CustomerId
                                                from T_SAL_WAYBILL sw left join T_SAL_WAYBILL_V swv on sw.FId=swv.FWAYBILLID
                                               left join T_BD_SUPPORTINFO bsc on bsc.FID=swv.FCNGOODSNATUREID  --中国货物性质
											   left join T_BD_SUPPORTINFO bsi on bsi.FID=swv.FIDNGOODSNATUREID --印尼货物性质
											   left join T_BD_SUPPORTINFO bscy on bscy.FID=sw.FSHIPPINGCHANNELID  --承运方式（出货渠道）
												left join T_BD_LOADINGCHANNELS hwpz on sw.FCARGOSTOWAGEMODEID=hwpz.FID --货物配载方式 
                                                left join T_SAL_WAYBILL_STATISTICS sws on sws.FWAYBILLID=sw.FID
                                                left join T_SAL_CONTAINER_W scw on scw.FWAYBILLID=sw.FID
                                                left join T_SAL_CONTAINER sc on sc.FId=scw.FCONTAINERID
                                                left join T_BD_COMPANY bc on sw.FCOMPANYID=bc.FID
                                                left join T_BD_CUSTOMER bct on sw.FCUSTOMERID=bct.FID
                                                left join T_AR_RECEIVABLE_VOLUME arv on sw.FId=arv.FWAYBILLID
                                               where  {0} ", sqlwhere);

                    // The count reuses everything from the first "from" onward, so it has the same
                    // joins and WHERE clause but no ORDER BY or paging. It counts joined rows, so
                    // one waybill with several detail lines, containers or receivable rows adds
                    // more than one. It has to be built before the ordering is appended.
                    var sqlCount = string.Format(@"select count(1) as Id " + sql.Substring(sql.IndexOf("from")));
                    iCount = conn.QueryFirstOrDefault<int>(sqlCount, parameters);
                    // Pages are 1-based. With page 3 and limit 20, the query skips 40 rows and
                    // fetches 20; a page of 0 gives a negative offset, which SQL Server rejects.
                    sql += string.Format(sqlFields + "  OFFSET {0} ROWS FETCH NEXT {1} ROWS ONLY ", v_WayBillModel.limit * (v_WayBillModel.page - 1), v_WayBillModel.limit);

                    // The same parameters object serves both the count and the page query. Columns
                    // map to V_WayBillModel properties by the aliases in the select list.
                    vWayBilllist = conn.Query<V_WayBillModel>(sql, parameters).ToList();
                }
            }
            catch (Exception ex)
            {
                // Every exception, including database errors, reaches the caller; the method never
                // returns a partial list.
                throw ex;
            }
            return vWayBilllist;
        }


        /// <summary>
        /// 运单详情（包括明细，体积，照片，快件集合）
        /// </summary>
        /// <param name="Id"></param>
        /// <returns></returns>
        public static V_WayBillModel QueryWayBillDetailById(string Id
            , UserSession userSession = null
            )
        {

            // Returns null when no waybill has this id, because QueryFirstOrDefault gives null for
            // a missing row and the child queries are then skipped.
            V_WayBillModel orderModel = new V_WayBillModel();
            try
            {
                // A blank id is rejected before any connection is opened. The exception passes
                // through the catch below unchanged.
                if (string.IsNullOrWhiteSpace(Id))
                {
                    throw new Exception("请传入收货单号");
                }
                using (var conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // The header query joins customer, saler, shipping channel and stowage mode
                    // names onto the waybill. It matches on the primary key, so at most one row is
                    // expected.
                    string sql = string.Format(@"select sw.FID Id,sw.FNUMBER Number,sw.FMARKS Marks,sw.FGoodsName GoodsName
                                                ,sw.FGOODSENNAME GoodsEnName,sw.FQTY QTY,sw.FAMOUNT Amount,sw.FVolume Volume
                                                ,sw.FWEIGHT Weight,Convert(nvarchar,sw.FStorageDate,20)  StorageDate,sw.FSupplier Supplier
                                                ,sw.FREMARKS Remarks,sw.FCompanyId CompanyId,sw.FPORTID PortId,sw.FSTOCKID StockId
                                                ,sw.FADDRESS Address,sw.FCONTACTS Contacts,sw.FTEL Tel,sw.FPOSTCODE PostCode
											   ,sw.FSTORAGELOCATION StorageLocation,sw.FEXPRESSNO ExpressNO,sw.FLINEID LineId
                                                ,sw.FCustomerId CustomerId ,bc.FNAME CustomerName,bc.FNUMBER CustomerNumber
                                              ,sw.FSALERID SalerId,bs.FNAME SalerName,sw.FSHIPPINGCHANNELID ShippingChannelId
                                               ,bss.FNAME ShippingChannelName,bss.FENAME ShippingChannelEName--,f.Picture Picture
                                             --,sw.FPACKAGINGTYPEID PackagingTypeId,bsp.FNAME PackagingTypeName,bsp.FENAME PackagingTypeEName 
                                            ,sw.FCARGOSTOWAGEMODEID CargoStowageModeId,hwpz.FName as CargoStowageModeName
                                            ,sw.FENDSTOCKLOCATION EndStockLocation,Convert(nvarchar,sw.FARRIVALENDSTOCKDATE,20) ArrivalEndStockDate
                                            ,Convert(nvarchar,sw.FSIGNFORDATE,20) SignForDate,sw.FENDSTOCKID EndStockId
                                            ,sw.FWAYBILLNEWTRACK WaybillNewTrack,sw.FSTATUS Status,sw.FWAYBILLTYPE WaybillType
                                                from T_SAL_WAYBILL sw 
                                              
                                                left join T_BD_CUSTOMER bc on bc.FID=sw.FCustomerId
                                                left join T_BD_STAFF bs on bs.FID=sw.FSalerId
                                                left join T_BD_SUPPORTINFO bss on bss.FId=sw.FSHIPPINGCHANNELID
                                                --left join T_BD_SUPPORTINFO bsp on bsp.FId=sw.FPACKAGINGTYPEID
                                                left join T_BD_LOADINGCHANNELS hwpz on sw.FCARGOSTOWAGEMODEID=hwpz.FID --货物配载方式 

                                                where  sw.FId=@Id  order by sw.FId desc;");

                    orderModel = conn.QueryFirstOrDefault<V_WayBillModel>(sql, new { Id = Id });

                    if (orderModel is object)
                    {
                        //体积
                        sql = string.Format(@"select swv.FID PackagingId,swv.FWaybillId WaybillId,swv.FGOODSNAME GoodsName
                                                ,swv.FGOODSENNAME GoodsEnName,swv.FBOXNO BoxNo,swv.FGOODSMODEL GoodsModel,swv.FPCS PCS,swv.FQTY QTY
                                                ,swv.FTOTALQTY TotalQTY,swv.FPRICE Price,swv.FAMOUNT Amount,swv.FLENGTH Length,swv.FWIDTH Width,swv.FHEIGHT Height
                                               ,convert(varchar,cast(FLENGTH as float))+'*'+convert(varchar, cast(FWIDTH as float))+'*'+convert(varchar,cast(FHEIGHT as float)) CartonSize
                                                ,convert(decimal(18,3),swv.FLENGTH*swv.FWIDTH*FHEIGHT/1000000) UnitVolume,swv.FVolume Volume,swv.FUnitWeight UnitWeight
                                                ,swv.FWEIGHT Weight ,swv.FPicture Picture,p.PackagingType,swv.FBRANDS as Brands,swv.FMATERIAL as Material,swv.FREMARKS Remarks,p.PackagingTypeIds
                                               ,swv.FCNGOODSNATUREID CNGoodsNatureId,sc.FNAME CNGoodsNatureName,sc.FENAME CNGoodsNatureEName
                                                ,swv.FIDNGOODSNATUREID IDNGoodsNatureId,si.FNAME IDNGoodsNatureName,si.FENAME IDNGoodsNatureEName
                                                ,Convert(nvarchar,swv.FENTRYDATE,20) EntryDate,FSUPPLIER Supplier,FEXPRESSNO ExpressNo
                                                from T_SAL_WAYBILL_V swv 
                                                left join T_BD_SUPPORTINFO sc on sc.FID=swv.FCNGOODSNATUREID  --中国货物性质
												left join T_BD_SUPPORTINFO si on si.FID=swv.FIDNGOODSNATUREID --印尼货物性质
                                                left join (select t3.FPACKAGINGID,  STUFF((select ' ' + t1.FNAME from T_BD_SUPPORTINFO t1 
                                                left join T_SAL_WAYBILL_PACKAGINGTYPE t2 on t1.FID = t2.FPACKAGINGTYPEID where t2.FPACKAGINGID=t3.FPACKAGINGID 
                                                for xml path('')),1,1,'') as PackagingType,STUFF((select ',' + CONVERT(varchar,t1.FID) from T_BD_SUPPORTINFO t1 
                                                left join T_SAL_WAYBILL_PACKAGINGTYPE t2 on t1.FID = t2.FPACKAGINGTYPEID where t2.FPACKAGINGID=t3.FPACKAGINGID 
                                                for xml path('')),1,1,'') as PackagingTypeIds from T_SAL_WAYBILL_PACKAGINGTYPE t3 group by t3.FPACKAGINGID) p 
                                                on p.FPACKAGINGID=swv.FID where swv.FWAYBILLID=@Id order by swv.FID;");

                        // Detail lines come back ordered by their own id, so they keep their entry
                        // order.
                        var volumecollection = conn.Query<WayBillVolumeModel>(sql, new { Id = Id }).ToList();

                        //快件
                        sql = string.Format(@"select t3.FGoodsValue GoodsValue,t1.FID as WayBillId,t3.FEXPRESSNO as ExpressNO,Convert(varchar,t1.FCREATEDATE,120) as CreateDate,
                                             Convert(varchar,t3.FStorageDate,120) as StorageDate,t3.FRemarks as Remarks,t3.FGOODSNAME GoodsName,
                                            case t3.FEXPRESSTYPE when '大件货' then '大' else '' end +t3.FSHELFNO as ShelfNO ,t3.FStatus as Status,t3.FID as ExpressId ,
                                            t3.FMarks as ShippingMarksNumber ,t3.FQTY as QTY,isnull(ImageId,0) ImageId
                                             ,t4.Volume,t4.Weight ,t5.ImageId from T_SAL_WAYBILL t1 
                                                        inner join T_SAL_WAYBILL_E t2 on t1.FID=t2.FWAYBILLID
                                                        inner join T_SAL_DELIVERYEXPRESS t3 on t2.FEXPRESSID=t3.FID
                        left join (select FEXPRESSID,sum(FVolume) as Volume,sum(FWeight) as Weight from T_SAL_DELIVERYEXPRESS_V group BY FEXPRESSID) t4 on t4.FEXPRESSID=t3.FId
                          left join (select FEXPRESSID, max(FID) as ImageId from T_SAL_DELIVERYEXPRESS_I group by FEXPRESSID) as t5 on t3.FId=t5.FEXPRESSID 
                          
                                                        where t1.FID=@Id order by t3.FID desc;");
                        // Parcels are listed newest first, by descending parcel id.
                        var expresscollection = conn.Query<WayBillExpressModel>(sql, new { Id = Id }).ToList();

                        //照片
                        sql = string.Format(@"select FTABLEDATAID as Id,FFILEURL as ImageUri,FTYPE Type from T_BD_FILE  
                                             where FTABLEDATAID=@Id and FFORTABLE='T_SAL_WAYBILL' ;");

                        var photoCollection = conn.Query<WaybillPhotoModel>(sql, new { Id = Id }).ToList();
                        // The photos are split by type. Waybill and express photos go to
                        // PhotoCollection, and signed-for photos go to SignForCollection. Files of
                        // any other type are loaded but dropped.
                        var _photoCollection = photoCollection.Where(w => w.Type == "WAYBILL" || w.Type == "快递").ToList();
                        var _signForCollection = photoCollection.Where(w => w.Type == WayBillStatus.SignFor).ToList();
                        if (orderModel.VolumeCollection == null) orderModel.VolumeCollection = new List<WayBillVolumeModel>();
                        if (orderModel.PhotoCollection == null) orderModel.PhotoCollection = new List<WaybillPhotoModel>();
                        // All four collections are assigned fresh lists from the queries, so each
                        // is non-null, though possibly empty, whenever the header was found.
                        orderModel.ExpressCollection = expresscollection;
                        orderModel.VolumeCollection = volumecollection;
                        orderModel.PhotoCollection = _photoCollection;
                        orderModel.SignForCollection = _signForCollection;
                    }
                }
            }
            catch (Exception ex)
            {
                // Rethrows after the connection has been disposed by the using block. Callers see
                // the original exception, including the blank-id one.
                throw ex;
            }

            return orderModel;
        }


    }
}
