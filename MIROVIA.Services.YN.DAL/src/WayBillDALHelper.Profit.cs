/*
 * Runs the SQL Server queries that list waybills with their revenue, cost and profit figures, and
 * maps the rows into V_WayBillModel through Dapper. QueryWayBillProfit takes a filter model and
 * moves several filter fields out of it. The shared search helpers turn the remaining fields into
 * a WHERE clause, then the method appends its own parameterised conditions and wraps the select so
 * it can be ordered by output column names. QueryWayBillProfitByIds fetches a fixed list of
 * waybill ids instead. Both accept a caller's sort text only when it passes IsWayBillOrderBy, and
 * both read the _A fee view when FormNO contains DL_.
 */
using Dapper;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text.RegularExpressions;
using MIROVIA.Services.YN.Library;
using MIROVIA.Services.YN.Model;

namespace MIROVIA.Services.YN.DAL
{
    public partial class WayBillDALHelper
    {
        /// <summary>
        /// Accepts a comma-separated list of column names, each with an optional bracketed or plain
        /// prefix ending in a dot and an optional asc or desc. For example, "a.[Number] desc, Id"
        /// matches, while "len(Id)" does not, because parentheses, quotes and other operators fall
        /// outside the pattern.
        /// </summary>
        private static readonly Regex WayBillOrderByPattern = new Regex(
            @"^\s*(\[?\w+\]?\.)?\[?\w+\]?(\s+(asc|desc))?\s*(,\s*(\[?\w+\]?\.)?\[?\w+\]?(\s+(asc|desc))?\s*)*$",
            RegexOptions.IgnoreCase);

        /// <summary>
        /// Decides whether caller-supplied sort text may be formatted directly into an ORDER BY
        /// clause; both query methods fall back to a fixed default when this returns false.
        /// </summary>
        private static bool IsWayBillOrderBy(string sort)
        {
            // Blank text is rejected before the regex runs, so the callers need no separate empty
            // check to choose the default order.
            return !string.IsNullOrWhiteSpace(sort) && WayBillOrderByPattern.IsMatch(sort);
        }

        /// <summary>
        /// Returns waybills with profit and arrears for the filters in v_WayBillModel. The model is
        /// changed in place: the fields moved into local variables are left null and Keywords is
        /// wrapped in percent signs, so a caller reusing the model will see those changes.
        /// </summary>
        public static List<V_WayBillModel> QueryWayBillProfit(UserSession userSession, V_WayBillModel v_WayBillModel)
        {
            List<V_WayBillModel> ret = new List<V_WayBillModel>();
            try
            {
                // The sort and the special filter fields are taken off the model before
                // DynamicParameters and GetSearchFormate read it, so the generic builder never
                // turns them into conditions; the explicit branches below handle them.
                string sort = v_WayBillModel.SortField;
                v_WayBillModel.SortField = null;
                string currentId = "";
                if (v_WayBillModel.CurrencyId != null && !string.IsNullOrWhiteSpace(v_WayBillModel.CurrencyId))
                {
                    currentId = v_WayBillModel.CurrencyId;
                    v_WayBillModel.CurrencyId = null;
                }
                string numstr = "";
                if (v_WayBillModel.lstNumber != null && !string.IsNullOrWhiteSpace(v_WayBillModel.lstNumber))
                {
                    numstr = v_WayBillModel.lstNumber;
                    v_WayBillModel.lstNumber = null;
                }
                string insideNo = "";
                if (v_WayBillModel != null && !string.IsNullOrWhiteSpace(v_WayBillModel.InsideNO))
                {
                    insideNo = v_WayBillModel.InsideNO;
                    v_WayBillModel.InsideNO = null;
                }
                string marks = "";
                if (v_WayBillModel != null && !string.IsNullOrWhiteSpace(v_WayBillModel.Marks))
                {
                    marks = v_WayBillModel.Marks;
                    v_WayBillModel.Marks = null;
                }
                string postCode = "";
                // Unlike the other fields, Company is moved even when blank; a null or blank value
                // then skips the company filter further down.
                if (v_WayBillModel != null)
                {
                    postCode = v_WayBillModel.Company;
                    v_WayBillModel.Company = null;
                }
                string storageDate = "";
                if (v_WayBillModel != null && !string.IsNullOrWhiteSpace(v_WayBillModel.StorageDate))
                {
                    storageDate = v_WayBillModel.StorageDate;
                    v_WayBillModel.StorageDate = null;
                }
                string customerId = "";
                // CustomerId is only moved for forms whose FormNO contains DL_ and when the id is
                // above zero, and it then filters on FeeCustomerId. In every other case it stays
                // on the model for the generic builder. Convert.ToInt64 throws on non-numeric
                // text, and the catch block rethrows it.
                if (!string.IsNullOrWhiteSpace(v_WayBillModel.FormNO) && v_WayBillModel.FormNO.ToUpper().Contains("DL_")
                    && !string.IsNullOrWhiteSpace(v_WayBillModel.CustomerId) && Convert.ToInt64(v_WayBillModel.CustomerId) > 0)
                {
                    customerId = v_WayBillModel.CustomerId;
                    v_WayBillModel.CustomerId = null;
                }
                // Dapper takes the remaining model properties as named parameters, which is what
                // supplies @Id to the primary-key condition below.
                DynamicParameters parameters = new DynamicParameters(v_WayBillModel);
                // 根据模型生成查询条件
                SearchFormateModel search = CommonFunctionHelper.GetSearchFormate(v_WayBillModel);
                // 返回SQL 
                string sqlQuery = " 1=1 ";
                string dataAuthority = " ";
                string ReceiVableCheckAccount = " ";


                // 根据主键查询还是关键字查询生成查询条件 
                if (!string.IsNullOrWhiteSpace(search.PKField))
                {
                    // A primary-key lookup takes priority, and QueryField is ignored whenever
                    // PKField is set.
                    sqlQuery += string.Format(@" and a.Id=@Id");
                }
                else if (!string.IsNullOrWhiteSpace(search.QueryField))
                    sqlQuery += " and " + search.QueryField;

                if (!string.IsNullOrWhiteSpace(storageDate))
                {
                    // The range must be written as "begin - end" with spaces around the hyphen:
                    // the text before the separator is the lower bound and the text after it is
                    // the upper bound.
                    string[] ArrData = storageDate.Split(new string[] { " - " }, StringSplitOptions.None);
                    // DATEDIFF in days compares calendar days only. A result of zero or less
                    // against the begin bound means the storage day is on or after it, and a
                    // result of zero or more against the end bound means it is on or before it, so
                    // both ends are inclusive.
                    sqlQuery += @" and (DATEDIFF(dd,a.StorageDate,@FilterStorageBeg)<=0 and DATEDIFF(dd,a.StorageDate,@FilterStorageEnd)>=0 )
                                                ";
                    parameters.Add("FilterStorageBeg", ArrData[0]);
                    parameters.Add("FilterStorageEnd", ArrData[1]);
                }
                if (!string.IsNullOrWhiteSpace(v_WayBillModel.BegEndDate))
                {
                    string[] ArrData = v_WayBillModel.BegEndDate.Split(new string[] { " - " }, StringSplitOptions.None);
                    // Because AND binds tighter than OR, a row passes when its container loading
                    // day is in range, or when it has no loading date and its delivery day is in
                    // range. The outer parentheses keep this OR from escaping the earlier
                    // conditions.
                    sqlQuery += @" and (DATEDIFF(dd,d.LoadingDate,@FilterBegDate)<=0 and DATEDIFF(dd,d.LoadingDate,@FilterEndDate)>=0 
                                                  or (DATEDIFF(dd,a.DeliveryDate,@FilterBegDate)<=0 and DATEDIFF(dd,a.DeliveryDate,@FilterEndDate)>=0 
                                                   and isnull(d.LoadingDate,'')='' ))
                                                ";
                    parameters.Add("FilterBegDate", ArrData[0]);
                    parameters.Add("FilterEndDate", ArrData[1]);
                }
                if (!string.IsNullOrWhiteSpace(v_WayBillModel.Keywords))
                {
                    // The wrapping gives a contains-style LIKE match; the helper receives FormNO
                    // and extends sqlQuery through the ref parameter.
                    v_WayBillModel.Keywords = string.Format("%{0}%", v_WayBillModel.Keywords);
                    string sqlKeyWords = CommonFunctionDALHelper.GetKeywordsSearchCondition(v_WayBillModel.FormNO, ref sqlQuery);

                }
                if (!string.IsNullOrWhiteSpace(currentId))
                {
                    // The column has no table alias, so it is expected to resolve to exactly one
                    // joined source.
                    sqlQuery += " and FCurrencyId=@FilterCurrencyId";
                    parameters.Add("FilterCurrencyId", currentId);
                }
                if (!string.IsNullOrWhiteSpace(insideNo))
                {
                    sqlQuery += " and k.FINSIDENO like '%'+@FilterInsideNo+'%'";
                    parameters.Add("FilterInsideNo", insideNo);
                }
                if (!string.IsNullOrWhiteSpace(marks))
                {
                    sqlQuery += " and (a.Marks like '%'+@FilterMarks+'%' or a.Number like '%'+@FilterMarks+'%')";
                    parameters.Add("FilterMarks", marks);
                }
                if (userSession != null)
                {
                    // The session's AllCompany text is placed inside the IN list as written, so
                    // rows are limited to those companies before any Company filter narrows them
                    // further.
                    sqlQuery += string.Format(" and a.CompanyId in ({0}) ", userSession.AllCompany);
                }
                if (!string.IsNullOrWhiteSpace(postCode))
                {
                    sqlQuery += " and a.CompanyId in @FilterCompanyIds ";
                    // Dapper expands a list parameter used with "in" into one parameter per item.
                    // For example, Company "3, 7" becomes the items "3" and "7".
                    parameters.Add("FilterCompanyIds", postCode.Split(',').Select(item => item.Trim()).ToList());
                }
                if (!string.IsNullOrWhiteSpace(numstr))
                {
                    // Lines pasted one number per line become comma-separated, so "A1\r\nB2" ends
                    // up as the items "A1" and "B2". Each item must equal a Number, TrackNo or
                    // Marks value exactly, because no LIKE is used here.
                    numstr = numstr.Replace("\r", "").Replace("\n", ",");
                    sqlQuery += " and (a.Number in @FilterNumbers or a.TrackNo in @FilterNumbers or a.Marks in @FilterNumbers )  ";
                    parameters.Add("FilterNumbers", numstr.Split(',').ToList());
                }
                if (!string.IsNullOrWhiteSpace(customerId))
                {
                    sqlQuery += " and a.FeeCustomerId=@FilterCustomerId";
                    parameters.Add("FilterCustomerId", customerId);
                }

                if (string.IsNullOrWhiteSpace(sort) || !IsWayBillOrderBy(sort))
                {
                    // The default names output columns without prefixes because the ORDER BY is
                    // applied to the wrapping select.
                    sort = " LoadingDate desc,DeliveryDate desc,Id desc ";
                }
                // The outer select only exposes output names, so any table prefix is dropped.
                sort = Regex.Replace(sort, @"\[?\w+\]?\.", "");
                // sqlQuery is passed by ref so this helper can extend the WHERE text before it is
                // formatted into the statement.
                CommonFunctionDALHelper.GetDefaultProcessStatus(v_WayBillModel.FormNO, ref sqlQuery);
                using (SqlConnection Conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // 通过最新一条货柜运输信息  T_SAL_WAYBILL_STATISTICS
                    string sql = string.Format(@" select * from (select a.Id,a.Number,FeeCustomerNumber CustomerNumber,a.FeeCustomerName CustomerName
                                                    , h.QTY TQTY, a.QTY as QTY,h.Weight TWeight, a.Weight as Weight ,h.Volume TVolume, a.Volume as Volume
                                                    ,CombineNO,a.FeeCustomerId CustomerId,f.FCURRENCYID,g.FNAME as CurrencyName,a.GoodsNatureName,a.Status,a.Remarks,a.CustRemarks
                                                   ,a.GoodsName,ShippingMethodNumber,ShippingMethodName,ShippingMethodId
                                                    ,a.GoodsNatureId,IsCombine,a.CreateDate,ShippingChannelId,ShippingChannelNumber,ShippingChannelName
                                                    ,WriteOffStatus,WriteOffAmount,Freight,Tax,ExtrasAmount,PrintFormatId,PrintFormatName,a.PortName
                                                    ,DeliveryCharge,PackingCharge,SpecialOperationFee,PayCharge,TotalAmount,ChannelRemark,ChannelSupplierRemark                                                             
                                                    ,CustomerVolume,UnitPrice,PreferentialAmount,ChargeVolume,a.TrackNo,a.CostFreight,ChannelSupplierId,a.ActualPayment
                                                    ,Postcode,Address,Tel,a.Marks,Consignees,a.PortId ,a.SalerName,a.SalerId,(ActualPayment-j.FTOTALAMOUNT) as Profit,CustomsClearanceFee,FumigationCost
                                                    ,case when PaymentStatus='{3}' then 0 else (ActualPayment-WriteOffAmount) end as Arrears,case when d.LoadingDate is null then a.DeliveryDate else d.LoadingDate end as LoadingDate
                                                    ,e.ExternalNO,k.FINSIDENO InsideNO,PackedDate,a.DeliveryDate,a.BillRemarks,PaymentStatus,InsuranceCost
                                                    ,(SpecialOperationFee+DeliveryCharge+ExtrasAmount+PackingCharge+InsuranceCost+FumigationCost+CustomsClearanceFee-a.PreferentialAmount) as OtherTotalCost,CustNumer
                                                    ,j.FTOTALAMOUNT as TotalCost,a.CompanyName,a.FeeId,g.FNumber as CurrencyNumber,a.StorageDate,a.PsRemarks,d.STARTDATE,d.ESTIMATEDARRIVALDATE
                                                    {1}
                                                    from V_SAL_WayBill_FEE a left join V_BD_Channel_supplier b on a.ChannelSupplierId=b.Id
                                                     left join (select t3.FWAYBILLID,max(t3.FCONTAINERID) ContainerId,  STUFF((select ',' + t1.FExternalNO from 
                                                     T_SAL_Container t1 left join T_SAL_Container_W t2 on t2.FCONTAINERID=t1.FID where t2.FWAYBILLID=t3.FWAYBILLID for xml path('')),1,1,'') as ExternalNO
	                                                    from  T_SAL_Container_W t3 group by t3.FWAYBILLID ) e on a.Id=e.FWAYBILLID
	                                                  
                                                    left join T_BD_CUSTOMER f on f.FID=a.CustomerId
                                                    left join (select FWAYBILLID,sum(FQTY) as QTY,sum(FWeight)as Weight,sum(FVOLUME) AS Volume
                                                    from T_SAL_CONTAINER_W  group by FWAYBILLID) as h on h.FWAYBILLID=a.Id 
                                                    left Join T_BD_CURRENCY g on f.FCURRENCYID=g.FID left join T_SAL_WayBill_C j on j.FWAYBILLID=a.Id
                                                     left join T_SAL_WAYBILL_STATISTICS k on a.Id=k.FWAYBILLID 
                                                      left join(select FID Id,FLoadingDate LoadingDate,FSTARTDATE STARTDATE,FESTIMATEDARRIVALDATE ESTIMATEDARRIVALDATE from  T_SAL_Container) d on d.Id=k.FCONTAINERID_MAX 
                                                        {1}
                                                    where  {0} ) lastData order by {4};",
                    sqlQuery,
                    dataAuthority, ReceiVableCheckAccount, PaymentStatus.TransferredAgent, sort);
                    // The replacement turns the view name V_SAL_WayBill_FEE into
                    // V_SAL_WayBill_FEE_A; it matches case-sensitively, so the text in the
                    // template must keep this exact casing.
                    if (!string.IsNullOrWhiteSpace(v_WayBillModel.FormNO) && v_WayBillModel.FormNO.ToUpper().Contains("DL_"))
                    {
                        sql = sql.Replace("_SAL_WayBill_FEE", "_SAL_WayBill_FEE_A");
                    }
                    // Columns are mapped to V_WayBillModel properties by name, so each alias in
                    // the select must match a property name to be filled.
                    ret = Conn.Query<V_WayBillModel>(sql, parameters).ToList();
                }
            }
            catch (Exception ex)
            {
                // Any failure, including bad date ranges or id conversion, reaches the caller
                // through this rethrow.
                throw ex;
            }

            return ret;

        }


        /// <summary>
        /// 查询批量收获单毛利
        /// </summary>
        public static List<V_WayBillModel> QueryWayBillProfitByIds(UserSession userSession, BatchWaybillModel batchWaybillModel)
        {
            // Returns profit rows for an explicit list of waybill ids, ignoring every other filter
            // field on the model.
            List<V_WayBillModel> ret = new List<V_WayBillModel>();
            try
            {
                string sqlQuery = " 1=1 ";
                if (string.IsNullOrWhiteSpace(batchWaybillModel.SortField) || !IsWayBillOrderBy(batchWaybillModel.SortField))
                {
                    // There is no wrapping select here, so the default order keeps its d. and a.
                    // prefixes, and a caller's sort is used as given without stripping any prefix.
                    batchWaybillModel.SortField = " d.LoadingDate desc,a.DeliveryDate desc,Id desc";
                }
                // An empty or missing id list raises an exception instead of returning every
                // waybill.
                if (batchWaybillModel == null || batchWaybillModel.WaybillIds == null || batchWaybillModel.WaybillIds.Count <= 0)
                {
                    throw new Exception(string.Format(@"请传入收货单Id"));
                }
                // Each id is converted to a long before the query runs, so one non-numeric entry
                // makes Convert.ToInt64 throw and stops the whole call.
                List<long> Ids = batchWaybillModel.WaybillIds.Select(item => Convert.ToInt64(item)).ToList();

                using (SqlConnection Conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // Compared with the filtered query, quantity, weight and volume fall back to
                    // the waybill's own values when no container rows exist. The container is the
                    // highest ContainerId in V_SAL_ContrainerEntry, arrears are never zeroed for
                    // any status, and the port name comes from V_BD_SupportInfo.
                    string sql = string.Format(@" select a.Id,a.Number,CustomerNumber,a.CustomerName,isnull(h.QTY,a.QTY) as QTY,isnull(h.Weight,a.Weight) as Weight,
                                                    CombineNO,CustomerId,f.FCURRENCYID,g.FNAME as CurrencyName,a.GoodsNatureName,a.Status,a.Remarks,a.CustRemarks
                                                    ,isnull(h.Volume,a.Volume) as Volume,a.GoodsName,ShippingMethodNumber,ShippingMethodName,ShippingMethodId
                                                    ,a.GoodsNatureId,IsCombine,a.CreateDate,ShippingChannelId,ShippingChannelNumber,ShippingChannelName
                                                    ,WriteOffStatus,WriteOffAmount,Freight,Tax,ExtrasAmount,PrintFormatId,PrintFormatName,c.Name as PortName
                                                    ,DeliveryCharge,PackingCharge,SpecialOperationFee,PayCharge,TotalAmount,ChannelRemark,ChannelSupplierRemark                                                             
                                                    ,CustomerVolume,UnitPrice,PreferentialAmount,ChargeVolume,a.TrackNo,a.CostFreight,ChannelSupplierId,a.ActualPayment
                                                    ,Postcode,Address,Tel,a.Marks,Consignees,a.PortId ,a.SalerName,a.SalerId,(ActualPayment-j.FTOTALAMOUNT) as Profit,CustomsClearanceFee,FumigationCost
                                                    ,(ActualPayment-WriteOffAmount) as Arrears,case when d.LoadingDate is null then a.DeliveryDate else d.LoadingDate end as LoadingDate,e.ExternalNO,k.FINSIDENO InsideNO,PackedDate,a.DeliveryDate,a.BillRemarks,PaymentStatus,InsuranceCost
                                                    ,(SpecialOperationFee+DeliveryCharge+ExtrasAmount+PackingCharge+InsuranceCost+FumigationCost+CustomsClearanceFee-a.PreferentialAmount) as OtherTotalCost,CustNumer
                                                    ,j.FTOTALAMOUNT as TotalCost,a.CompanyName,a.FeeId,g.FNumber as CurrencyNumber,a.StorageDate,a.PsRemarks,d.STARTDATE,d.ESTIMATEDARRIVALDATE
                                                    
                                                    from V_SAL_WayBill_FEE a left join V_BD_Channel_supplier b on a.ChannelSupplierId=b.Id
                                                    left join V_BD_SupportInfo c on a.PortId=c.Id 
                                                     left join (select t3.BillId,max(ContainerId) as ContainerId, STUFF((select ',' + t2.ExternalNO from 
                                                     V_SAL_ContrainerEntry t1 
                                                    left join V_SAL_Container  t2 on t1.ContainerId=t2.Id where t1.BillId=t3.BillId for xml path('')),1,1,'') as ExternalNO
	                                                    from  V_SAL_ContrainerEntry t3 group by t3.BillId ) e on a.Id=e.BillId
	                                                    left join(select Id,LoadingDate,STARTDATE,ESTIMATEDARRIVALDATE from  V_SAL_Container) d on d.Id=e.ContainerId 
                                                    left join T_BD_CUSTOMER f on f.FID=a.CustomerId
                                                    left join (select FWAYBILLID,sum(FQTY) as QTY,sum(FWeight)as Weight,sum(FVOLUME) AS Volume
                                                    from T_SAL_CONTAINER_W  group by FWAYBILLID) as h on h.FWAYBILLID=a.Id 
                                                    left Join T_BD_CURRENCY g on f.FCURRENCYID=g.FID left join T_SAL_WayBill_C j on j.FWAYBILLID=a.Id
                                                     left join T_SAL_WAYBILL_STATISTICS k on a.Id=k.FWAYBILLID 
                                                    where a.Id in @Ids  order by {1};",
                    sqlQuery, batchWaybillModel.SortField);
                    // The same DL_ rule switches this query to the _A fee view.
                    if (!string.IsNullOrWhiteSpace(batchWaybillModel.FormNO) && batchWaybillModel.FormNO.ToUpper().Contains("DL_"))
                    {
                        sql = sql.Replace("_SAL_WayBill_FEE", "_SAL_WayBill_FEE_A");
                    }
                    // The anonymous object supplies the @Ids list, which Dapper expands into one
                    // parameter per id for the IN clause.
                    ret = Conn.Query<V_WayBillModel>(sql, new { Ids }).ToList();

                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return ret;

        }

    }
}
