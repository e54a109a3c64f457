/*
 * Loads one page of waybill packaging lines, where each T_SAL_WAYBILL_V row is joined to its
 * waybill, goods natures, shipping channel, stowage mode, container, company, customer and
 * receivable volume, and returns the total number of matching rows through iCount. Filter fields
 * that need their own SQL are copied out of the model and cleared. The rest of the model goes
 * through CommonFunctionHelper.GetSearchFormate and Dapper parameters, and clauses for each filter
 * and for the session's company, country and stock scope are appended to one WHERE string. The
 * caller's model is changed in place: cleared properties stay null and Keywords is wrapped in
 * wildcards. FormNO ("FLQR", "CYPZ") changes the date column, the company scope, an extra status
 * filter and the sort order.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using Dapper;
using MIROVIA.Services.YN.Library;
using MIROVIA.Services.YN.Model;

namespace MIROVIA.Services.YN.DAL
{
    public partial class WayBillDALHelper
    {
        /// <summary>
        /// 加载运单明细
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="v_WayBillModel"></param>
        /// <param name="iCount"></param>
        /// <returns></returns>
        public static List<V_WayBillModel> QueryWayBillDetailsList(UserSession userSession, V_WayBillModel v_WayBillModel, ref int iCount)
        {
            // Stays empty if either query returns no rows, so callers get an empty list rather
            // than null.
            List<V_WayBillModel> goodsPackagingList = new List<V_WayBillModel>();
            try
            {
                // One parameter set is shared by the count query and the page query, so both see
                // the same filter values.
                DynamicParameters parameters = new DynamicParameters();
                string sStatus = "";
                if (v_WayBillModel != null && !string.IsNullOrWhiteSpace(v_WayBillModel.Status))
                {
                    sStatus = v_WayBillModel.Status;
                    // Each special filter below is copied to a local and then nulled on the model,
                    // so the model later passed to GetSearchFormate and AddDynamicParams no longer
                    // carries it and only this method's own clause applies.
                    v_WayBillModel.Status = null;
                }
                string sNumber = "";
                if (!string.IsNullOrWhiteSpace(v_WayBillModel.Number))
                {
                    sNumber = v_WayBillModel.Number;
                    v_WayBillModel.Number = null;
                }
                string sShippingChannelNumber = "";
                // A blank value or "ALL" in any case or padding, such as " all ", means no channel
                // filter; the model property is cleared either way.
                if (!string.IsNullOrWhiteSpace(v_WayBillModel.ShippingChannelNumber) && v_WayBillModel.ShippingChannelNumber.Trim().ToUpper() != "ALL")
                {
                    sShippingChannelNumber = v_WayBillModel.ShippingChannelNumber;
                }
                v_WayBillModel.ShippingChannelNumber = null;
                string ContainerId = "";//柜
                if (v_WayBillModel != null && v_WayBillModel.ContainerId != null && v_WayBillModel.ContainerId > 0)
                {
                    ContainerId = v_WayBillModel.ContainerId.ToString();
                    v_WayBillModel.ContainerId = null;
                }
                string InsideNO = "";//货柜内部编号
                if (v_WayBillModel != null && !string.IsNullOrWhiteSpace(v_WayBillModel.InsideNO))
                {
                    InsideNO = v_WayBillModel.InsideNO;
                    v_WayBillModel.InsideNO = null;
                }
                string SalerId = "";//业务员
                if (v_WayBillModel != null && v_WayBillModel.SalerId != null && v_WayBillModel.SalerId > 0)
                {
                    SalerId = v_WayBillModel.SalerId.ToString();
                    v_WayBillModel.SalerId = null;
                }
                string CNGoodsNatureIds = "";//中国货物性质
                if (v_WayBillModel != null && !string.IsNullOrWhiteSpace(v_WayBillModel.CNGoodsNatureIds))
                {
                    CNGoodsNatureIds = v_WayBillModel.CNGoodsNatureIds;
                    v_WayBillModel.CNGoodsNatureIds = null;
                }
                string Company = "";
                // Company is copied even when null or blank; the later IsNullOrWhiteSpace check
                // then skips the company clause.
                if (v_WayBillModel != null)
                {
                    Company = v_WayBillModel.Company;
                    v_WayBillModel.Company = null;
                }
                string WaybillId = "";
                if (v_WayBillModel != null && !string.IsNullOrWhiteSpace(v_WayBillModel.WaybillId))
                {
                    WaybillId = v_WayBillModel.WaybillId;
                    v_WayBillModel.WaybillId = null;
                }
                SearchFormateModel searchFormate = CommonFunctionHelper.GetSearchFormate<V_WayBillModel>(v_WayBillModel);
                string condition = " 1=1  ";
                // When the helper reports a primary-key field, only a.Id=@Id is added and any
                // other generic query fields are not used.
                if (!string.IsNullOrWhiteSpace(searchFormate.PKField))
                {
                    condition += string.Format(" and a.Id=@Id");
                }
                else if (!string.IsNullOrWhiteSpace(searchFormate.QueryField))
                    condition += " and a." + searchFormate.QueryField.Replace("and ", "and a.");

                if (!string.IsNullOrWhiteSpace(v_WayBillModel.BegEndDate))
                {
                    // The range text is split on " - " into two parts, so "X - Y" gives QBegDate X
                    // and QEndDate Y.
                    string[] DateArray = v_WayBillModel.BegEndDate.Split(new string[] { " - " }, StringSplitOptions.None);
                    parameters.Add("QBegDate", DateArray[0]);
                    parameters.Add("QEndDate", DateArray[1]);
                    if (!string.IsNullOrWhiteSpace(v_WayBillModel.FormNO) && v_WayBillModel.FormNO == "FLQR")
                    {
                        // DATEDIFF(dd,col,@QBegDate)<=0 keeps days on or after the begin date and
                        // DATEDIFF(dd,col,@QEndDate)>=0 keeps days on or before the end date, an
                        // inclusive day range; FLQR measures it on the container loading date
                        // instead of the waybill creation date.
                        condition += " and DATEDIFF(dd,sc.FLOADINGDATE,@QBegDate)<=0 and DATEDIFF(dd,sc.FLOADINGDATE,@QEndDate)>=0 ";
                    }
                    else
                    {
                        condition += " and DATEDIFF(dd,a.CreateDate,@QBegDate)<=0 and DATEDIFF(dd,a.CreateDate,@QEndDate)>=0 ";
                    }

                }
                if (!string.IsNullOrWhiteSpace(v_WayBillModel.Keywords))
                {
                    // keywords搜索改成模糊搜索
                    v_WayBillModel.Keywords = string.Format("%{0}%", v_WayBillModel.Keywords);
                    condition += string.Format("and (a.Marks like @Keywords or a.Number like @Keywords or a.EXPRESSNO like @Keywords)");
                }

                if (!string.IsNullOrWhiteSpace(sNumber))
                {
                    if (sNumber.Contains("\n"))
                    {
                        // Newline-separated numbers become a list, with any trailing \r removed,
                        // so "A1\r\nB2" gives ["A1","B2"]; Dapper expands the array for "in
                        // @QNumbers".
                        parameters.Add("QNumbers", sNumber.Split('\n').Select(s => s.TrimEnd('\r')).ToArray());
                        condition += " and a.Number in @QNumbers";
                    }
                    else
                    {
                        parameters.Add("QNumber", sNumber);
                        condition += " and a.Number=@QNumber";
                    }

                }
                if (!string.IsNullOrWhiteSpace(sStatus))
                {
                    // The named status values map to fixed checks: no customer, no Chinese or
                    // Indonesian goods nature, no stowage mode, never printed while in stock, or
                    // in a container that is not in the Containing status and has no receivable
                    // volume row.
                    if (sStatus == "无会员")
                    {
                        condition += string.Format(" and isnull(a.CustomerId,0)=0");
                    }
                    else if (sStatus == "无中国分类")
                    {
                        condition += string.Format(" and isnull(swv.FCNGOODSNATUREID,0)=0");
                    }
                    else if (sStatus == "无印尼分类")
                    {
                        condition += string.Format(" and isnull(swv.FIDNGoodsNatureId,0)=0");
                    }
                    else if (sStatus == "无配载渠道")
                    {
                        condition += string.Format(" and isnull(sw.FCARGOSTOWAGEMODEID,0)=0");
                    }
                    else if (sStatus == "未打印")
                    {
                        condition += string.Format(" and isnull(sw.FPRINTCOUNT,0)=0 and sw.FSTATUS='{0}' ", WayBillStatus.Instock);
                    }
                    else if (sStatus == "待确认")
                    {
                        condition += string.Format(" and isnull(arv.FID,0)=0 and isnull(scw.FID,0)>0 and sc.FSTATUS<>'{0}'", ContainerStatus.Containing);
                    }
                    else
                    {
                        // Any other status text is taken as a comma-separated list of status
                        // codes, for example "A,B" gives a.Status in ('A','B').
                        parameters.Add("QStatuses", sStatus.Split(','));
                        condition += " and a.Status in @QStatuses ";
                    }
                }
                if (!string.IsNullOrWhiteSpace(InsideNO))
                {
                    parameters.Add("QInsideNO", InsideNO);
                    // Partial match: the inside number may appear anywhere in the container's
                    // FInsideNO.
                    condition += " and sc.FInsideNO like '%' + @QInsideNO + '%'";
                }
                if (!string.IsNullOrWhiteSpace(SalerId))
                {
                    condition += string.Format(" and (a.SalerId ='{0}' )", SalerId);
                }
                if (!string.IsNullOrWhiteSpace(ContainerId))
                {
                    condition += string.Format(" and sc.FID = '{0}'", ContainerId);
                }
                if (!string.IsNullOrWhiteSpace(CNGoodsNatureIds))
                {
                    parameters.Add("QCNGoodsNatureIds", CNGoodsNatureIds.Split(','));
                    condition += " and isnull(swv.FCNGOODSNATUREID,0) in @QCNGoodsNatureIds";
                }

                // The session's company scope applies only when no customer is given; under CYPZ a
                // waybill also passes if its stowage mode belongs to a loading channel of one of
                // those companies.
                if (userSession != null && !string.IsNullOrWhiteSpace(userSession.AllCompany) && string.IsNullOrWhiteSpace(v_WayBillModel.CustomerId))
                {
                    if (!string.IsNullOrWhiteSpace(v_WayBillModel.FormNO) && v_WayBillModel.FormNO.Trim().ToUpper() == "CYPZ")
                        condition += string.Format(" and ( sw.FCARGOSTOWAGEMODEID in(select FId from T_BD_LOADINGCHANNELS bl where bl.FCOMPANYID in ({0})) or  a.CompanyId in ({0})  ) ", userSession.AllCompany);
                    else
                        condition += string.Format(" and a.CompanyId in ({0}) ", userSession.AllCompany);
                }

                // The company filter from the request uses the same CYPZ rule, but with the list
                // passed as a Dapper parameter; it is also skipped when a customer is given.
                if (!string.IsNullOrWhiteSpace(Company) && string.IsNullOrWhiteSpace(v_WayBillModel.CustomerId))
                {
                    parameters.Add("QCompanyIds", Company.Split(','));
                    if (!string.IsNullOrWhiteSpace(v_WayBillModel.FormNO) && v_WayBillModel.FormNO.Trim().ToUpper() == "CYPZ")
                        condition += " and ( sw.FCARGOSTOWAGEMODEID in(select FId from T_BD_LOADINGCHANNELS bl where bl.FCOMPANYID in @QCompanyIds) or  a.CompanyId in @QCompanyIds  ) ";
                    else
                        condition += " and a.CompanyId in @QCompanyIds ";
                }

                if (userSession != null && !string.IsNullOrWhiteSpace(userSession.AllCountry))
                {
                    condition += string.Format(" and a.PortId in ({0}) ", userSession.AllCountry);
                }

                if (!string.IsNullOrWhiteSpace(sShippingChannelNumber))
                {
                    parameters.Add("QShippingChannelNumber", sShippingChannelNumber);
                    condition += " and bscy.FNUMBER = @QShippingChannelNumber ";
                }
                if (!string.IsNullOrWhiteSpace(WaybillId))
                {
                    parameters.Add("QWaybillIds", WaybillId.Split(','));
                    // WaybillId is a comma-separated list of waybill ids matched against sw.FID.
                    condition += " and sw.FID in @QWaybillIds";
                }

                if (userSession != null && !string.IsNullOrWhiteSpace(userSession.Stock))
                {
                    condition += string.Format(" and a.StockId in ({0}) ", userSession.Stock);
                }
                // For FLQR, only waybills with no receivable linked on the packaging line and in
                // one of four listed statuses are kept.
                if (v_WayBillModel != null && !string.IsNullOrWhiteSpace(v_WayBillModel.FormNO) && v_WayBillModel.FormNO.ToUpper() == "FLQR")
                {
                    condition += string.Format(" and isnull(swv.FRECEIVABLEID,0)=0 and sw.FSTATUS in ('{0}','{1}','{2}','{3}')", WayBillStatus.Abnormal, WayBillStatus.Arrived, WayBillStatus.SignFor, WayBillStatus.OutWarehouse);
                }

                // Adds every property still set on the model, including Id, Keywords and the
                // fields behind the generic condition, as parameters alongside the ones added
                // above.
                parameters.AddDynamicParams(v_WayBillModel);

                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // This must run before the general replace; otherwise a.IDNGoodsNatureId would
                    // become sw.FIDNGoodsNatureId on the waybill table instead of the
                    // packaging-line column.
                    condition = condition.Replace("a.IDNGoodsNatureId", "swv.FIDNGoodsNatureId");
                    // Maps every generic a.Column to the waybill table's F-prefixed column, so
                    // a.Number=@QNumber becomes sw.FNumber=@QNumber.
                    condition = condition.Replace("a.", "sw.F");
                    // The default order is newest storage date first, then waybill number; CYPZ
                    // groups by company and Indonesian goods nature, and any other FormNO sorts by
                    // number descending.
                    string orderby = " order by sw.FStorageDate desc,sw.FNUMBER ";
                    if (!string.IsNullOrWhiteSpace(v_WayBillModel.FormNO))
                    {
                        if (v_WayBillModel.FormNO.ToUpper() == "CYPZ")
                        {
                            orderby = " order by sw.FCOMPANYId,sws.FIDNGOODSNATURE ";
                        }
                        else
                        {
                            orderby = " order by sw.FNUMBER desc,swv.FID,sw.FCOMPANYId,sws.FIDNGOODSNATURE ";
                        }
                    }
                    string sql = string.Format(@"select swv.FID PackagingId,sw.FNUMBER Number,swv.FWaybillId WaybillId,sw.FMARKS Marks,swv.FGOODSNAME GoodsName
                                                ,swv.FGOODSENNAME GoodsEnName,swv.FBOXNO BoxNo,swv.FGOODSMODEL GoodsModel,swv.FPCS PCS,swv.FQTY QTY,swv.FTOTALQTY TotalQTY
                                                ,swv.FPRICE Price,swv.FAMOUNT Amount,sw.FSupplier Supplier,swv.FLENGTH Length,swv.FWIDTH Width,swv.FHEIGHT Height
												,sw.FSHIPPINGCHANNELID ShippingChannelId,bscy.FNAME ShippingChannelName,bscy.FNUMBER ShippingChannelNumber,bscy.FENAME ShippingChannelEName
                                         ,convert(varchar,cast(FLENGTH as float))+'*'+convert(varchar, cast(FWIDTH as float))+'*'+convert(varchar,cast(FHEIGHT as float)) CartonSize
                                                ,convert(decimal(18,3),swv.FLENGTH*swv.FWIDTH*FHEIGHT/1000000) UnitVolume,swv.FVolume Volume,swv.FUnitWeight UnitWeight
                                                ,swv.FWEIGHT Weight,Convert(nvarchar,sw.FStorageDate,20) StorageDate,sw.FSupplier Supplier,swv.FREMARKS Remarks
                                               ,swv.FPicture Picture,sw.FCompanyId CompanyId,sw.FPORTID PortId,sw.FSTOCKID StockId,swv.FPACKAGINGTYPE PackagingType
                                               ,swv.FCNGOODSNATUREID CNGoodsNatureId,bsc.FNAME CNGoodsNatureName,bsc.FENAME CNGoodsNatureEName,bsc.FNUMBER CNGoodsNatureNumber
                                                ,swv.FIDNGOODSNATUREID IDNGoodsNatureId,bsi.FNAME IDNGoodsNatureName,bsi.FENAME IDNGoodsNatureEName,bsi.FNUMBER IDNGoodsNatureNumber
                                                ,sw.FADDRESS Address,sw.FCONTACTS Contacts,sw.FTEL Tel,sw.FPOSTCODE PostCode,sw.FSTORAGELOCATION StorageLocation
											   ,sw.FEXPRESSNO ExpressNO,sw.FLINEID LineId,sw.FCARGOSTOWAGEMODEID CargoStowageModeId,hwpz.FName as CargoStowageModeName
                                                ,sc.FInsideNO InsideNO,sw.FINVOICENO as InvoiceNo --isnull(sw.FMARKS,'')+'-'+isnull(sc.FInsideNO,'')+'-'+FORMAT(sw.FStorageDate,'MMMyyyy','en-Us')+'-'+isnull(bc.FCOMPANYNAME,'') InvoiceNo
                                                ,swv.FBRANDS Brands,FMATERIAL Material,bct.FNAME CustomerName,bct.FNUMBER CustomerNumber,sw.FCUSTOMERID CustomerId
                                                from T_SAL_WAYBILL_V swv left join T_SAL_WAYBILL sw on sw.FId=swv.FWAYBILLID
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
                                               where  {0} ", condition);

                    //分页总数sql
                    string sqlCount = "select count(1) as Id " + sql.Substring(sql.IndexOf("from"));
                    // The count reuses the same FROM, joins and WHERE text, taken from the first
                    // "from" onward, and runs before ORDER BY and OFFSET are appended, so iCount
                    // is the total across all pages.
                    iCount = conn.QueryFirstOrDefault<int>(sqlCount, parameters);

                    // page is 1-based, so with limit 20 and page 3 this skips 40 rows and returns
                    // the next 20.
                    sql += string.Format(orderby + @"  OFFSET {0} ROWS FETCH NEXT {1} ROWS ONLY "
                                                     , v_WayBillModel.limit * (v_WayBillModel.page - 1), v_WayBillModel.limit);
                    goodsPackagingList = conn.Query<V_WayBillModel>(sql, parameters).ToList();
                }

            }
            catch (Exception ex)
            {
                // Any failure in building or running either query reaches the caller; no partial
                // list is returned.
                throw ex;
            }
            return goodsPackagingList;
        }
    }
}
