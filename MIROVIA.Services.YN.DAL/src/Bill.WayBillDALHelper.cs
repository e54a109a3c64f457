/*
 * Builds the waybill profit and arrears report rows from SQL Server and maps them to
 * V_WayBillModel with Dapper. QueryWayBillProfit_MF takes a filter model and moves several fields
 * into locals, clearing them on the model so that GetSearchFormate does not see them. It then
 * turns those locals into hand-built WHERE fragments, picks one of two SQL templates by FormNO,
 * and runs it with the same model as the parameter object. QueryWayBillProfitByIds_MF runs
 * matching templates for an explicit list of waybill ids, limited only by the session's companies.
 * ToQuotedSqlList supplies the quoted IN lists that both methods use for company filtering.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using MIROVIA.Services.YN.Library;
using MIROVIA.Services.YN.Model;
using Dapper;

namespace MIROVIA.Services.YN.DAL
{
    public partial class WayBillDALHelper
    {
        /// <summary>
        /// 查询运单报表
        /// </summary>
        /// <param name="userSession">用户会话</param>
        /// <param name="v_WayBillModel">运单变量</param>
        /// <returns></returns>
        public static List<V_WayBillModel> QueryWayBillProfit_MF(UserSession userSession, V_WayBillModel v_WayBillModel)
        {
            // Stays empty and is returned as-is when the query yields no rows.
            List<V_WayBillModel> wayBillModelList = new List<V_WayBillModel>();
            try
            {
                string sortField = v_WayBillModel.SortField;
                v_WayBillModel.SortField = null;
                string curId = "";
                // The currency id is kept in curId and applied later as an FCurrencyId equality
                // condition.
                if (v_WayBillModel.CurrencyId != null && !string.IsNullOrWhiteSpace(v_WayBillModel.CurrencyId))
                {
                    curId = v_WayBillModel.CurrencyId;
                    v_WayBillModel.CurrencyId = null;
                }
                string insideNO = "";
                if (v_WayBillModel != null && !string.IsNullOrWhiteSpace(v_WayBillModel.InsideNO))
                {
                    insideNO = v_WayBillModel.InsideNO;
                    v_WayBillModel.InsideNO = null;
                }
                string marks = "";
                if (v_WayBillModel != null && !string.IsNullOrWhiteSpace(v_WayBillModel.Marks))
                {
                    marks = v_WayBillModel.Marks;
                    v_WayBillModel.Marks = null;
                }
                string comid = "";
                if (v_WayBillModel != null)
                {
                    comid = v_WayBillModel.Company;
                    v_WayBillModel.Company = null;
                }
                string storageDate = "";

                if (v_WayBillModel != null && !string.IsNullOrWhiteSpace(v_WayBillModel.StorageDate))
                {
                    storageDate = v_WayBillModel.StorageDate;
                    v_WayBillModel.StorageDate = null;
                }
                // UnpackingDate is cleared in both branches, so even a whitespace-only value never
                // reaches GetSearchFormate.
                string unpackingDate = "";
                if (v_WayBillModel != null && !string.IsNullOrWhiteSpace(v_WayBillModel.UnpackingDate))
                {
                    unpackingDate = v_WayBillModel.UnpackingDate;
                    v_WayBillModel.UnpackingDate = null;
                }
                else
                {
                    v_WayBillModel.UnpackingDate = null;
                }
                // The returned PKField and QueryField come only from the model fields still set at
                // this point.
                SearchFormateModel searchFormateModel = CommonFunctionHelper.GetSearchFormate<V_WayBillModel>(v_WayBillModel);
                string innerWhereStr = " 1=1 ";
                if (!string.IsNullOrWhiteSpace(searchFormateModel.PKField))
                {
                    innerWhereStr = innerWhereStr + string.Format(" and a.Id=@Id");
                }
                else if (!string.IsNullOrWhiteSpace(searchFormateModel.QueryField)) innerWhereStr = innerWhereStr + " and " + searchFormateModel.QueryField;

                // The range text is expected to be "start - end" with spaces around the dash. For
                // "A - B", Split gives ["A","B"]. If the separator is missing, index 1 does not
                // exist and the resulting exception reaches the caller.
                if (!string.IsNullOrWhiteSpace(storageDate))
                {
                    var storageDateArr = storageDate.Split(new string[] { " - " }, StringSplitOptions.None);
                    // DATEDIFF(dd,col,start)<=0 keeps rows whose day is on or after start, and
                    // DATEDIFF(dd,col,end)>=0 keeps rows on or before end, so both bounds are
                    // inclusive by calendar day. Single quotes in each bound are doubled before
                    // they are put into the literal.
                    innerWhereStr = innerWhereStr + string.Format(@" and (DATEDIFF(dd,a.StorageDate,'{0}')<=0 and DATEDIFF(dd,a.StorageDate,'{1}')>=0 )
                                                ", storageDateArr[0].Replace("'", "''"), storageDateArr[1].Replace("'", "''"));
                }
                if (!string.IsNullOrWhiteSpace(v_WayBillModel.BegEndDate))
                {
                    var createDateArr = v_WayBillModel.BegEndDate.Split(new string[] { " - " }, StringSplitOptions.None);
                    // A row matches if its container loading date falls in the range, or if it has
                    // no loading date and its delivery date falls in the range. This mirrors the
                    // LoadingDate column in the templates, which falls back to DeliveryDate.
                    innerWhereStr = innerWhereStr + string.Format(@" and (DATEDIFF(dd,d.LoadingDate,'{0}')<=0 and DATEDIFF(dd,d.LoadingDate,'{1}')>=0 
                                                  or (DATEDIFF(dd,a.DeliveryDate,'{0}')<=0 and DATEDIFF(dd,a.DeliveryDate,'{1}')>=0 
                                                   and isnull(d.LoadingDate,'')='' ))
                                                ", createDateArr[0].Replace("'", "''"), createDateArr[1].Replace("'", "''"));
                }
                if (!string.IsNullOrWhiteSpace(unpackingDate))
                {
                    string[] unpackingDateArr = unpackingDate.Split(new string[] { " - " }, StringSplitOptions.None);
                    // Filters on the creation date of the container track row that has
                    // FTRACKID=50, which both templates join as alias l and expose as
                    // UnpackingDate.
                    innerWhereStr = innerWhereStr + string.Format(" and (DATEDIFF(dd,l.FCREATEDATE,'{0}')<=0 and DATEDIFF(dd,l.FCREATEDATE,'{1}')>=0 )", unpackingDateArr[0].Replace("'", "''"), unpackingDateArr[1].Replace("'", "''"));
                }
                if (!string.IsNullOrWhiteSpace(v_WayBillModel.Keywords))
                {
                    v_WayBillModel.Keywords = string.Format("%{0}%", v_WayBillModel.Keywords);
                    // GetKeywordsSearchCondition appends its keyword condition for this FormNO
                    // directly to innerWhereStr through the ref argument.
                    string strwhere = CommonFunctionDALHelper.GetKeywordsSearchCondition(v_WayBillModel.FormNO, ref innerWhereStr);
                }
                //继续添加查询条件
                if (!string.IsNullOrWhiteSpace(curId))
                {
                    // Quotes are doubled before the currency id is placed inside a SQL string
                    // literal.
                    innerWhereStr += string.Format(" and FCurrencyId='{0}'", curId.Replace("'", "''"));
                }
                if (!string.IsNullOrWhiteSpace(insideNO))
                {
                    // This is a contains match against the container's inside number, joined as d.
                    innerWhereStr += string.Format(" and d.INSIDENO like '%{0}%'", insideNO.Replace("'", "''"));
                }
                if (!string.IsNullOrWhiteSpace(marks))
                {
                    // One search term matches either the bill's marks or its number.
                    innerWhereStr += string.Format(" and (a.Marks like '%{0}%' or a.Number like '%{0}%')", marks.Replace("'", "''"));
                }
                if (userSession != null)
                {
                    // Rows are limited to the companies in the session. With no session, this
                    // company restriction is not added.
                    innerWhereStr += $" and a.CompanyId in ({ToQuotedSqlList(userSession.AllCompany)}) ";
                }

                if (!string.IsNullOrWhiteSpace(comid))
                {
                    // This adds a second IN list on the same column. When a session is present, a
                    // row must pass both lists, so the caller's company can only narrow the
                    // session's set.
                    innerWhereStr += $" and a.CompanyId in ({ToQuotedSqlList(comid)}) ";
                }
                // Appends the status condition for this FormNO by ref, after all the other filters
                // are in place.
                CommonFunctionDALHelper.GetDefaultProcessStatus(v_WayBillModel.FormNO, ref innerWhereStr);
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    string sql = "";
                    // FormNO is compared case-insensitively. "dzd" and "dl_dzd" share the
                    // one-row-per-waybill template, and "dzd_gz" uses the per-container template.
                    if (v_WayBillModel.FormNO.ToLower() == "dzd" || v_WayBillModel.FormNO.ToLower() == "dl_dzd")
                    {
                        // Subquery e groups container entries per bill. It takes max(ContainerId)
                        // as the single container used for d and l, and builds ExternalNO as a
                        // comma list with FOR XML PATH. STUFF strips the leading comma, so
                        // ",X1,X2" becomes "X1,X2". Subquery h totals loaded quantity, weight and
                        // volume per waybill, falling back to the bill's own values when nothing
                        // is loaded. Profit is TotalAmount minus the cost total in j, and Arrears
                        // is TotalAmount minus WriteOffAmount.
                        sql = string.Format(@"select a.Id,a.Number,CustomerNumber,a.CustomerName,isnull(h.QTY,a.QTY) as QTY,isnull(h.Weight,a.Weight) as Weight,
                                                    CombineNO,CustomerId,f.FCURRENCYID,g.FNAME as CurrencyName,a.GoodsNatureName,a.Status,a.Remarks,a.CustRemarks
                                                    ,isnull(h.Volume,a.Volume) as Volume,a.GoodsName,ShippingMethodNumber,ShippingMethodName,ShippingMethodId
                                                    ,a.GoodsNatureId,IsCombine,a.CreateDate,ShippingChannelId,ShippingChannelNumber,ShippingChannelName
                                                    ,WriteOffStatus,WriteOffAmount,Freight,Tax,ExtrasAmount,PrintFormatId,PrintFormatName,c.Name as PortName
                                                    ,DeliveryCharge,PackingCharge,SpecialOperationFee,PayCharge,TotalAmount,ChannelRemark,ChannelSupplierRemark                                                             
                                                    ,CustomerVolume,UnitPrice,PreferentialAmount,ChargeVolume,a.TrackNo,a.CostFreight,ChannelSupplierId,a.ActualPayment
                                                    ,Postcode,Address,Tel,a.Marks,Consignees,a.PortId ,a.SalerName,a.SalerId,(TotalAmount-j.FTOTALAMOUNT) as Profit,CustomsClearanceFee,FumigationCost
                                                    ,(TotalAmount-WriteOffAmount) as Arrears,case when d.LoadingDate is null then a.DeliveryDate else d.LoadingDate end as LoadingDate,e.ExternalNO,k.FINSIDENO InsideNO,PackedDate,a.DeliveryDate,a.BillRemarks,PaymentStatus,InsuranceCost
                                                    ,(SpecialOperationFee+DeliveryCharge+ExtrasAmount+PackingCharge+InsuranceCost+FumigationCost+CustomsClearanceFee-a.PreferentialAmount) as OtherTotalCost,CustNumer
                                                    ,j.FTOTALAMOUNT as TotalCost,a.CompanyName,a.FeeId,g.FNumber as CurrencyNumber,a.StorageDate,a.PsRemarks,d.STARTDATE,d.ESTIMATEDARRIVALDATE
                                                    ,l.FCREATEDATE UnpackingDate
                                                    from V_SAL_WayBill_FEE a left join V_BD_Channel_supplier b on a.ChannelSupplierId=b.Id
                                                    left join V_BD_SupportInfo c on a.PortId=c.Id 
                                                     left join (select t3.BillId,max(ContainerId) as ContainerId, STUFF((select ',' + t2.ExternalNO from 
                                                     V_SAL_ContrainerEntry t1 
                                                    left join V_SAL_Container  t2 on t1.ContainerId=t2.Id where t1.BillId=t3.BillId for xml path('')),1,1,'') as ExternalNO
	                                                    from  V_SAL_ContrainerEntry t3 group by t3.BillId ) e on a.Id=e.BillId
	                                                    left join(select Id,LoadingDate,STARTDATE,ESTIMATEDARRIVALDATE,InsideNO from  V_SAL_Container) d on d.Id=e.ContainerId 
                                                    left join T_BD_CUSTOMER f on f.FID=a.CustomerId
                                                    left join (select FWAYBILLID,sum(FQTY) as QTY,sum(FWeight)as Weight,sum(FVOLUME) AS Volume
                                                    from T_SAL_CONTAINER_W  group by FWAYBILLID) as h on h.FWAYBILLID=a.Id 
                                                    left Join T_BD_CURRENCY g on f.FCURRENCYID=g.FID left join T_SAL_WayBill_C j on j.FWAYBILLID=a.Id
                                                     left join T_SAL_WAYBILL_STATISTICS k on a.Id=k.FWAYBILLID 
                                                    left join T_SAL_Container_T l on l.FContainerId=e.ContainerId and FTRACKID=50
                                                    where  {0}  order by d.LoadingDate desc,a.DeliveryDate desc,Id desc;", innerWhereStr
                        );
                    }
                    else if (v_WayBillModel.FormNO.ToLower() == "dzd_gz")
                    {
                        // h is grouped by waybill and container, so a waybill spread over several
                        // containers returns one row per container. ChargeVolume is prorated by
                        // h.Volume/a.Volume to 3 decimals, and TotalAmount and Freight become that
                        // prorated volume times UnitPrice to 2 decimals. For example, a.Volume 10,
                        // h.Volume 4 and ChargeVolume 12 give 4.800, and at UnitPrice 100 that
                        // gives 480.00. ActualPayment subtracts Coupon. Rows with zero or null
                        // volume keep the full-bill figures. Profit and Arrears use the
                        // TotalAmount column rather than the prorated alias.
                        sql = string.Format(@"select a.Id,a.Number,CustomerNumber,a.CustomerName,h.QTY,h.Weight,a.QTY TQTY,a.Volume TVolume,a.Weight TWeight
                                ,CombineNO,CustomerId,f.FCURRENCYID,g.FNAME as CurrencyName,a.GoodsNatureName,a.Status,a.Remarks,a.CustRemarks
                                ,h.Volume,a.GoodsName,ShippingMethodNumber,ShippingMethodName,a.ShippingMethodId
                                ,a.GoodsNatureId,IsCombine,a.CreateDate,ShippingChannelId,ShippingChannelNumber,ShippingChannelName
                                ,WriteOffStatus,WriteOffAmount,Tax,ExtrasAmount,PrintFormatId,PrintFormatName,c.Name as PortName
                                ,DeliveryCharge,PackingCharge,SpecialOperationFee,PayCharge,ChannelRemark,ChannelSupplierRemark                                                             
                                ,a.CustomerVolume,a.UnitPrice,PreferentialAmount,a.TrackNo,a.CostFreight,ChannelSupplierId
                                ,case when (isnull(h.Volume,0)=0 or isnull(a.Volume,0)=0) then a.ChargeVolume else CONVERT(decimal(18,3),(h.Volume/a.Volume)*ChargeVolume,3) end as ChargeVolume
                                ,case when isnull(h.Volume,0)=0 or isnull(a.Volume,0)=0 then a.TotalAmount else CONVERT(decimal(18,2),CONVERT(decimal(18,3),(h.Volume/a.Volume)*ChargeVolume,3)*a.UnitPrice,2) end as TotalAmount
                                ,case when isnull(h.Volume,0)=0 or isnull(a.Volume,0)=0 then a.Freight else CONVERT(decimal(18,2),CONVERT(decimal(18,3),(h.Volume/a.Volume)*ChargeVolume,3)*UnitPrice,2) end as Freight
                                ,case when isnull(h.Volume,0)=0 or isnull(a.Volume,0)=0 then a.TotalAmount-Coupon else CONVERT(decimal(18,2),CONVERT(decimal(18,3),(h.Volume/a.Volume)*ChargeVolume,3)*a.UnitPrice,2)-Coupon end ActualPayment
                                ,(TotalAmount-j.FTOTALAMOUNT) as Profit
                                ,(TotalAmount-WriteOffAmount) as Arrears
                                ,Postcode,Address,Tel,a.Marks,Consignees,a.PortId ,a.SalerName,a.SalerId,CustomsClearanceFee,FumigationCost
                                ,case when d.LoadingDate is null then a.DeliveryDate else d.LoadingDate end as LoadingDate,d.ExternalNO
                                ,d.InsideNO,PackedDate,a.DeliveryDate,a.BillRemarks,a.PaymentStatus,InsuranceCost,e.FBillingMethod BillingMethod
                                ,(SpecialOperationFee+DeliveryCharge+ExtrasAmount+PackingCharge+InsuranceCost+FumigationCost+CustomsClearanceFee-a.PreferentialAmount) as OtherTotalCost
                                ,j.FTOTALAMOUNT as TotalCost,a.CompanyName,a.FeeId,g.FNumber as CurrencyNumber,a.StorageDate,a.PsRemarks,d.STARTDATE,d.ESTIMATEDARRIVALDATE
                                        from V_SAL_WayBill_FEE a left join V_BD_Channel_supplier b on a.ChannelSupplierId=b.Id
                                        left join V_BD_SupportInfo c on a.PortId=c.Id 
                                        left join T_BD_SHIPPINGCHANNEL e on e.FId=a.ShippingChannelId
                                           left join (select FWAYBILLID,FContainerId ContainerId, sum(FQTY) as QTY,sum(FWeight)as Weight,sum(FVOLUME) AS Volume
                                        from T_SAL_CONTAINER_W  group by FWAYBILLID,FContainerId) as h on h.FWAYBILLID=a.Id 
	                                        left join(select Id,LoadingDate,STARTDATE,ESTIMATEDARRIVALDATE,InsideNO,ExternalNO from  V_SAL_Container) d on d.Id=h.ContainerId 
                                        left join T_BD_CUSTOMER f on f.FID=a.CustomerId
                                        left Join T_BD_CURRENCY g on f.FCURRENCYID=g.FID left join T_SAL_WayBill_C j on j.FWAYBILLID=a.Id
                                        left join T_SAL_Container_T l on l.FContainerId=d.Id and FTRACKID=50
                                        where  {0}  order by d.LoadingDate desc,a.DeliveryDate desc,Id desc", innerWhereStr);
                    }
                    // Dapper maps columns to properties by name. Because the model itself is the
                    // parameter object, @Id and any placeholders added by the helper calls bind to
                    // its properties, and the fields cleared above are null here.
                    wayBillModelList = conn.Query<V_WayBillModel>(sql, v_WayBillModel).ToList();
                }

            }
            catch (Exception ex)
            {
                // Any failure, whether in parsing the filters, building the SQL or running the
                // query, is passed on to the caller instead of returning a partial list.
                throw ex;
            }
            return wayBillModelList;
        }

        /// <summary>
        /// 将逗号分隔的Id列表转换为带引号的SQL列表
        /// </summary>
        private static string ToQuotedSqlList(string list)
        {
            // Each comma-separated item is trimmed of spaces and then of surrounding single
            // quotes. Inner quotes are doubled and the item is re-wrapped, so "1, '2'" becomes
            // "'1','2'". A null input is treated like an empty string and still yields one quoted
            // item.
            var items = (list ?? "").Split(',').Select(item => "'" + item.Trim().Trim('\'').Replace("'", "''") + "'");
            return string.Join(",", items);
        }

        /// <summary>
        /// 根据ids查询运单收支表
        /// </summary>
        /// <param name="userSession">用户会话</param>
        /// <param name="batchWaybillModel">批量运单变量</param>
        /// <returns></returns>
        public static List<V_WayBillModel> QueryWayBillProfitByIds_MF(UserSession userSession, BatchWaybillModel batchWaybillModel)
        {
            // Returned empty when no waybill matches both the id list and the company filter.
            List<V_WayBillModel> wayBillModelList = new List<V_WayBillModel>();
            try
            {
                string innerWhereStr = " 1=1 ";
                // A missing model, a null id list or an empty id list raises an exception before
                // any SQL is built.
                if (!(batchWaybillModel != null && batchWaybillModel.WaybillIds != null && batchWaybillModel.WaybillIds.Count > 0))
                {
                    throw new Exception(string.Format("请传入收货单Id"));
                }
                // Every id is converted to Int64 up front. A value that cannot be converted throws
                // before the connection opens.
                var ids = batchWaybillModel.WaybillIds.Select(item => Convert.ToInt64(item)).ToList();
                // Apart from the id list, the session companies are the only restriction here. No
                // search fields, status filter or date ranges are applied.
                if (userSession != null)
                {
                    innerWhereStr += $" and a.CompanyId in ({ToQuotedSqlList(userSession.AllCompany)}) ";
                }
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    string sql = "";
                    // Uses the same FormNO choice as QueryWayBillProfit_MF, again compared
                    // case-insensitively.
                    if (batchWaybillModel.FormNO.ToLower() == "dzd" || batchWaybillModel.FormNO.ToLower() == "dl_dzd")
                    {
                        // Matches the dzd template of QueryWayBillProfit_MF but also returns the
                        // bill's own totals as TQTY, TVolume and TWeight and the channel's billing
                        // method. Here d does not select InsideNO, so InsideNO comes only from the
                        // statistics table k.
                        sql = string.Format(@" select a.Id,a.Number,CustomerNumber,a.CustomerName,isnull(h.QTY,a.QTY) as QTY,isnull(h.Weight,a.Weight) as Weight,
                                                CombineNO,CustomerId,f.FCURRENCYID,g.FNAME as CurrencyName,a.GoodsNatureName,a.Status,a.Remarks,a.CustRemarks
                                                ,isnull(h.Volume,a.Volume) as Volume,a.GoodsName,ShippingMethodNumber,ShippingMethodName,ShippingMethodId
                                                ,a.GoodsNatureId,IsCombine,a.CreateDate,ShippingChannelId,ShippingChannelNumber,ShippingChannelName
                                                ,WriteOffStatus,WriteOffAmount,Freight,Tax,ExtrasAmount,PrintFormatId,PrintFormatName,c.Name as PortName
                                                ,DeliveryCharge,PackingCharge,SpecialOperationFee,PayCharge,TotalAmount,ChannelRemark,ChannelSupplierRemark                                                             
                                                ,CustomerVolume,UnitPrice,PreferentialAmount,ChargeVolume,a.TrackNo,a.CostFreight,ChannelSupplierId,a.ActualPayment
                                                ,Postcode,Address,Tel,a.Marks,Consignees,a.PortId ,a.SalerName,a.SalerId,(TotalAmount-j.FTOTALAMOUNT) as Profit,CustomsClearanceFee,FumigationCost
                                                ,(TotalAmount-WriteOffAmount) as Arrears,case when d.LoadingDate is null then a.DeliveryDate else d.LoadingDate end as LoadingDate,e.ExternalNO,k.FINSIDENO InsideNO,PackedDate,a.DeliveryDate,a.BillRemarks,PaymentStatus,InsuranceCost
                                                ,(SpecialOperationFee+DeliveryCharge+ExtrasAmount+PackingCharge+InsuranceCost+FumigationCost+CustomsClearanceFee-a.PreferentialAmount) as OtherTotalCost,CustNumer
                                                ,j.FTOTALAMOUNT as TotalCost,a.CompanyName,a.FeeId,g.FNumber as CurrencyNumber,a.StorageDate,a.PsRemarks,d.STARTDATE,d.ESTIMATEDARRIVALDATE
                                                ,l.FCREATEDATE UnpackingDate,a.QTY TQTY,a.Volume TVolume,a.Weight TWeight,m.FBillingMethod BillingMethod
                                                from V_SAL_WayBill_FEE a left join V_BD_Channel_supplier b on a.ChannelSupplierId=b.Id
                                                left join V_BD_SupportInfo c on a.PortId=c.Id 
                                                    left join (select t3.BillId,max(ContainerId) as ContainerId, STUFF((select ',' + t2.ExternalNO from 
                                                    V_SAL_ContrainerEntry t1 
                                                left join V_SAL_Container  t2 on t1.ContainerId=t2.Id where t1.BillId=t3.BillId for xml path('')),1,1,'') as ExternalNO
	                                                from  V_SAL_ContrainerEntry t3 group by t3.BillId ) e on a.Id=e.BillId
	                                                left join(select Id,LoadingDate,STARTDATE,ESTIMATEDARRIVALDATE from  V_SAL_Container) d on d.Id=e.ContainerId 
                                                left join T_BD_SHIPPINGCHANNEL m on m.FId=a.ShippingChannelId
                                                left join T_BD_CUSTOMER f on f.FID=a.CustomerId
                                                left join (select FWAYBILLID,sum(FQTY) as QTY,sum(FWeight)as Weight,sum(FVOLUME) AS Volume
                                                from T_SAL_CONTAINER_W  group by FWAYBILLID) as h on h.FWAYBILLID=a.Id 
                                                left Join T_BD_CURRENCY g on f.FCURRENCYID=g.FID left join T_SAL_WayBill_C j on j.FWAYBILLID=a.Id
                                                    left join T_SAL_WAYBILL_STATISTICS k on a.Id=k.FWAYBILLID 
                                                left join T_SAL_Container_T l on l.FContainerId=e.ContainerId and FTRACKID=50
                                                where  a.Id in @Ids and {0}  order by d.LoadingDate desc,a.DeliveryDate desc,Id desc;", innerWhereStr
                        );
                    }
                    else if (batchWaybillModel.FormNO.ToLower() == "dzd_gz")
                    {
                        // Prorates like the dzd_gz template above, one row per waybill and
                        // container. The prorated ChargeVolume is cast to decimal(18,2) here
                        // instead of decimal(18,3), so amounts can differ at the third decimal.
                        // For example, a prorated 4.805 becomes 4.81 before it is multiplied by
                        // UnitPrice.
                        sql = string.Format(@"select a.Id,a.Number,CustomerNumber,a.CustomerName,h.QTY,h.Weight,a.QTY TQTY,a.Volume TVolume,a.Weight TWeight
                                    ,CombineNO,CustomerId,f.FCURRENCYID,g.FNAME as CurrencyName,a.GoodsNatureName,a.Status,a.Remarks,a.CustRemarks
                                    ,h.Volume,a.GoodsName,ShippingMethodNumber,ShippingMethodName,a.ShippingMethodId
                                    ,a.GoodsNatureId,IsCombine,a.CreateDate,ShippingChannelId,ShippingChannelNumber,ShippingChannelName
                                    ,WriteOffStatus,WriteOffAmount,Tax,ExtrasAmount,PrintFormatId,PrintFormatName,c.Name as PortName
                                    ,DeliveryCharge,PackingCharge,SpecialOperationFee,PayCharge,ChannelRemark,ChannelSupplierRemark                                                             
                                    ,a.CustomerVolume,a.UnitPrice,PreferentialAmount,a.TrackNo,a.CostFreight,ChannelSupplierId
                                    ,case when (isnull(h.Volume,0)=0 or isnull(a.Volume,0)=0) then a.ChargeVolume else CONVERT(decimal(18,2),(h.Volume/a.Volume)*ChargeVolume,3) end as ChargeVolume
                                ,case when isnull(h.Volume,0)=0 or isnull(a.Volume,0)=0 then a.TotalAmount else CONVERT(decimal(18,2),CONVERT(decimal(18,2),(h.Volume/a.Volume)*ChargeVolume,3)*a.UnitPrice,2) end as TotalAmount
                                ,case when isnull(h.Volume,0)=0 or isnull(a.Volume,0)=0 then a.Freight else CONVERT(decimal(18,2),CONVERT(decimal(18,2),(h.Volume/a.Volume)*ChargeVolume,3)*UnitPrice,2) end as Freight
                                ,case when isnull(h.Volume,0)=0 or isnull(a.Volume,0)=0 then a.TotalAmount-Coupon else CONVERT(decimal(18,2),CONVERT(decimal(18,2),(h.Volume/a.Volume)*ChargeVolume,3)*a.UnitPrice,2)-Coupon end ActualPayment
                                ,(TotalAmount-j.FTOTALAMOUNT) as Profit
                                    ,(TotalAmount-WriteOffAmount) as Arrears
                                    ,Postcode,Address,Tel,a.Marks,Consignees,a.PortId ,a.SalerName,a.SalerId,CustomsClearanceFee,FumigationCost
                                    ,case when d.LoadingDate is null then a.DeliveryDate else d.LoadingDate end as LoadingDate,d.ExternalNO
                                    ,d.InsideNO,PackedDate,a.DeliveryDate,a.BillRemarks,a.PaymentStatus,InsuranceCost,e.FBillingMethod BillingMethod
                                    ,(SpecialOperationFee+DeliveryCharge+ExtrasAmount+PackingCharge+InsuranceCost+FumigationCost+CustomsClearanceFee-a.PreferentialAmount) as OtherTotalCost
                                    ,j.FTOTALAMOUNT as TotalCost,a.CompanyName,a.FeeId,g.FNumber as CurrencyNumber,a.StorageDate,a.PsRemarks,d.STARTDATE,d.ESTIMATEDARRIVALDATE
                                        from V_SAL_WayBill_FEE a left join V_BD_Channel_supplier b on a.ChannelSupplierId=b.Id
                                        left join T_BD_SHIPPINGCHANNEL e on e.FId=a.ShippingChannelId
                                        left join V_BD_SupportInfo c on a.PortId=c.Id 
                                           left join (select FWAYBILLID,FContainerId ContainerId, sum(FQTY) as QTY,sum(FWeight)as Weight,sum(FVOLUME) AS Volume
                                        from T_SAL_CONTAINER_W  group by FWAYBILLID,FContainerId) as h on h.FWAYBILLID=a.Id 
	                                        left join(select Id,LoadingDate,STARTDATE,ESTIMATEDARRIVALDATE,InsideNO,ExternalNO from  V_SAL_Container) d on d.Id=h.ContainerId 
                                        left join T_BD_CUSTOMER f on f.FID=a.CustomerId
                                        left Join T_BD_CURRENCY g on f.FCURRENCYID=g.FID left join T_SAL_WayBill_C j on j.FWAYBILLID=a.Id
                                        left join T_SAL_Container_T l on l.FContainerId=d.Id and FTRACKID=50
                                                    where a.Id in @Ids and {0}  order by d.LoadingDate desc,a.DeliveryDate desc,Id desc;", innerWhereStr);
                    }
                    // Only Ids is bound. Dapper expands "in @Ids" with a list into one parameter
                    // per element, and innerWhereStr holds no placeholders of its own.
                    wayBillModelList = conn.Query<V_WayBillModel>(sql, new { Ids = ids }).ToList();
                }

            }
            catch (Exception ex)
            {
                // Failures, including the empty-id check and id conversion errors, reach the
                // caller unchanged in type.
                throw ex;
            }
            // Rows come back ordered by loading date, then delivery date, then Id, all descending.
            return wayBillModelList;
        }

    }
}
