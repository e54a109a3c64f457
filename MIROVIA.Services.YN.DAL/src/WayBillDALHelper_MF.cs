/*
 * Builds and runs SQL Server queries and commands through Dapper for four jobs: waybill profit
 * reporting, freight cost accounting, undoing a shipment and deleting a waybill. The two query
 * methods follow one pattern. Filter values that need custom SQL are copied off the search model
 * and nulled. The remaining model goes through GetSearchFormate for key or exact-match conditions.
 * Hand-built conditions with named parameters are appended to a ' 1=1 ' seed, and finally the
 * whole model is added as parameters, with unused ones dropped. The cancel and delete methods
 * check the waybill's status and container links before changing rows, then write an operation log
 * on the same connection; only the delete runs inside a transaction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MIROVIA.Services.YN.Model;
using System.Data.SqlClient;
using Dapper;
using System.Data;
using MIROVIA.Services.YN.Library;
using Newtonsoft.Json;
using Aspose.Words;
using Aspose.Words.Drawing;
using Aspose.Words.Tables;
using Aspose.Words.Rendering;
using Aspose.Words.Fonts;
namespace MIROVIA.Services.YN.DAL
{
    public partial class WayBillDALHelper
    {
        #region 收货单利润表
        /// <summary>
        /// 查询收货单利润信息
        /// </summary>
        /// <param name="v_WayBillModel">查询实体类</param>
        /// <param name="userSession">用户信息</param>
        /// <returns></returns>
        public static List<V_WayBillModel> QueryWayBillProfitByContainer_MF(UserSession userSession, V_WayBillModel v_WayBillModel)
        {
            // Starts empty, but every exception is rethrown, so callers get either the query
            // result or an exception.
            List<V_WayBillModel> billList = new List<V_WayBillModel>();
            try
            {
                // CurrencyId, InsideNO, Marks, Company, StorageDate and UnpackingDate are copied
                // out and set to null before GetSearchFormate reads the model, so there they are
                // seen as null and are applied only by the hand-written conditions below.
                string currencyId = "";
                if (v_WayBillModel.CurrencyId != null && !string.IsNullOrWhiteSpace(v_WayBillModel.CurrencyId))
                {
                    currencyId = v_WayBillModel.CurrencyId;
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

                //过滤过公司条件
                string company = "";
                // Company is moved out even when blank; a blank value is then skipped by the
                // IsNullOrWhiteSpace check before the company filter.
                if (v_WayBillModel != null)
                {
                    company = v_WayBillModel.Company;
                    v_WayBillModel.Company = null;
                }
                string stockDate = "";
                if (v_WayBillModel != null && !string.IsNullOrWhiteSpace(v_WayBillModel.StorageDate))
                {
                    stockDate = v_WayBillModel.StorageDate;
                    v_WayBillModel.StorageDate = null;

                }

                string unpackingDate = "";
                if (v_WayBillModel != null && !string.IsNullOrWhiteSpace(v_WayBillModel.UnpackingDate))
                {
                    unpackingDate = v_WayBillModel.UnpackingDate;
                    v_WayBillModel.UnpackingDate = null;
                }
                else
                {
                    // A whitespace-only UnpackingDate is cleared too, so it is not passed on as
                    // whitespace to GetSearchFormate or the parameter list.
                    v_WayBillModel.UnpackingDate = null;
                }
                // GetSearchFormate inspects the trimmed model; its PKField and QueryField decide
                // the first condition below.
                SearchFormateModel searchFormateModel = CommonFunctionHelper.GetSearchFormate<V_WayBillModel>(v_WayBillModel);

                // The ' 1=1 ' seed lets every later condition be appended with a leading 'and',
                // whichever filters are present.
                string queryFilter = @" 1=1 ";
                DynamicParameters filterParameters = new DynamicParameters();

                // A primary-key search takes precedence over exact-match fields: only a.Id=@Id is
                // added, and @Id is bound later from the model's Id through AddDynamicParams.
                if (!string.IsNullOrWhiteSpace(searchFormateModel.PKField)) //主键查询
                {
                    queryFilter += string.Format(@" and a.Id=@Id", new object[] { });
                }
                else if (!string.IsNullOrWhiteSpace(searchFormateModel.QueryField))  //精确查询
                {
                    // QueryField is appended as returned, without an alias, so its column names
                    // must resolve within the joined views; ShippingMethodId is rewritten to alias
                    // a just before the query.
                    queryFilter += " and " + searchFormateModel.QueryField;
                }

                if (!string.IsNullOrWhiteSpace(stockDate))
                {
                    // Ranges arrive as 'from - to' and are split on the spaced hyphen, so hyphens
                    // inside each date are left alone. A value without ' - ' yields one element,
                    // and reading temp[1] throws, which reaches the caller.
                    string[] temp = stockDate.Split(new string[] { " - " }, StringSplitOptions.None);
                    // DATEDIFF(dd, column, from) <= 0 means the column's day is on or after from,
                    // and DATEDIFF(dd, column, to) >= 0 means it is on or before to. Both ends are
                    // therefore inclusive at day granularity, and time of day is ignored.
                    queryFilter += @" and (DATEDIFF(dd,a.StorageDate,@FilterStorageDateFrom)<=0 and DATEDIFF(dd,a.StorageDate,@FilterStorageDateTo)>=0 )
                                                ";
                    filterParameters.Add("FilterStorageDateFrom", temp[0]);
                    filterParameters.Add("FilterStorageDateTo", temp[1]);
                }

                // Unlike the fields above, BegEndDate is read in place and left on the model.
                if (!string.IsNullOrWhiteSpace(v_WayBillModel.BegEndDate))
                {
                    string[] temp = v_WayBillModel.BegEndDate.Split(new string[] { " - " }, StringSplitOptions.None);
                    // Because 'and' binds tighter than 'or', this reads as (loading date in range)
                    // or (delivery date in range and no loading date). That matches the
                    // LoadingDate column in the select, which falls back to DeliveryDate when the
                    // container has no loading date.
                    queryFilter += @" and (DATEDIFF(dd,d.LoadingDate,@FilterLoadingDateFrom)<=0 and DATEDIFF(dd,d.LoadingDate,@FilterLoadingDateTo)>=0 
                                                  or (DATEDIFF(dd,a.DeliveryDate,@FilterLoadingDateFrom)<=0 and DATEDIFF(dd,a.DeliveryDate,@FilterLoadingDateTo)>=0 
                                                   and isnull(d.LoadingDate,'')='' ))
                                                ";
                    filterParameters.Add("FilterLoadingDateFrom", temp[0]);
                    filterParameters.Add("FilterLoadingDateTo", temp[1]);
                }

                if (!string.IsNullOrWhiteSpace(unpackingDate))
                {
                    string[] temp = unpackingDate.Split(new string[] { " - " }, StringSplitOptions.None);
                    // The unpacking date is the creation date of the container track row joined as
                    // l, so this filter keeps only rows whose container has that track entry.
                    queryFilter += @" and (DATEDIFF(dd,l.FCREATEDATE,@FilterUnpackingDateFrom)<=0 and DATEDIFF(dd,l.FCREATEDATE,@FilterUnpackingDateTo)>=0 )";
                    filterParameters.Add("FilterUnpackingDateFrom", temp[0]);
                    filterParameters.Add("FilterUnpackingDateTo", temp[1]);
                }

                if (!string.IsNullOrWhiteSpace(v_WayBillModel.Keywords))//关键字查询
                {
                    // The keyword is wrapped in % for a LIKE match and written back onto the
                    // model. GetKeywordsSearchCondition extends queryFilter through its ref
                    // parameter for the form number, and the model carrying the wrapped keyword is
                    // added as parameters before the query runs.
                    v_WayBillModel.Keywords = string.Format("%{0}%", v_WayBillModel.Keywords);
                    var keyFilter = CommonFunctionDALHelper.GetKeywordsSearchCondition(v_WayBillModel.FormNO, ref queryFilter);
                }
                if (!string.IsNullOrWhiteSpace(currencyId))
                {
                    // FCurrencyId has no alias; in the select it comes from the customer table f.
                    queryFilter += " and FCurrencyId=@FilterCurrencyId";
                    filterParameters.Add("FilterCurrencyId", currencyId);
                }

                if (!string.IsNullOrWhiteSpace(insideNO))
                {
                    // Substring match: the % wildcards are concatenated in SQL around the bound
                    // value, so 'AB' matches 'XAB1'.
                    queryFilter += " and d.InsideNO like '%' + @FilterInsideNO + '%'";
                    filterParameters.Add("FilterInsideNO", insideNO);
                }

                if (!string.IsNullOrWhiteSpace(marks))
                {
                    // Marks matches either the waybill's marks or its number, with the same
                    // substring rule.
                    queryFilter += " and (a.Marks like '%' + @FilterMarks + '%' or a.Number like '%' + @FilterMarks + '%')";
                    filterParameters.Add("FilterMarks", marks);
                }

                if (userSession != null)
                {
                    // AllCompany is placed into the IN list as text, not as a parameter, so it has
                    // to be a comma-separated id list such as '1,2,3'. With a null session, no
                    // session company restriction applies.
                    queryFilter += string.Format(" and a.CompanyId in ({0}) ", userSession.AllCompany);
                }

                if (!string.IsNullOrWhiteSpace(company))
                {
                    queryFilter += " and a.CompanyId in @FilterCompanyIds ";
                    // The explicit company filter narrows the session filter further. For example,
                    // '3, 5,,7' becomes the strings 3, 5 and 7, which Dapper expands into one
                    // parameter per item for the IN clause.
                    filterParameters.Add("FilterCompanyIds", company.Split(',').Select(x => x.Trim()).Where(x => x.Length > 0).ToList());
                }

                //默认状态
                CommonFunctionDALHelper.GetDefaultProcessStatus(v_WayBillModel.FormNO,ref queryFilter);
                // The default process-status condition for the form number has just been appended
                // after all other filters. The connection is created per call and disposed by
                // using, and Dapper opens it for the query.
                using (SqlConnection con = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // Pins the ShippingMethodId condition produced from QueryField to the waybill
                    // view alias a.
                    queryFilter = queryFilter.Replace("and ShippingMethodId", " and a.ShippingMethodId");
                    // One row per container entry: e is joined on waybill Number, so a waybill in
                    // several entries appears several times, each with that entry's QTY, Weight
                    // and Volume. Profit is TotalAmount minus the cost total in j, so 100 with
                    // cost 70 gives 30; a missing j row makes Profit null. Arrears is TotalAmount
                    // minus WriteOffAmount. OtherTotalCost sums the side charges less the
                    // preferential amount.
                    string sql = string.Format(@"select a.Id,a.Number,CustomerNumber,a.CustomerName,e.QTY,e.Weight,TQTY,TVolume,TWeight
                                                ,CombineNO,CustomerId,f.FCURRENCYID,g.FNAME as CurrencyName,a.GoodsNatureName,a.Status,a.Remarks,a.CustRemarks
                                                ,e. Volume,a.GoodsName,ShippingMethodNumber,ShippingMethodName,a.ShippingMethodId
                                                ,a.GoodsNatureId,IsCombine,a.CreateDate,ShippingChannelId,ShippingChannelNumber,ShippingChannelName
                                                ,WriteOffStatus,WriteOffAmount,Freight,Tax,ExtrasAmount,PrintFormatId,PrintFormatName,c.Name as PortName
                                                ,DeliveryCharge,PackingCharge,SpecialOperationFee,PayCharge,TotalAmount,ChannelRemark,ChannelSupplierRemark                                                             
                                                ,a.CustomerVolume,a.UnitPrice,PreferentialAmount,a.ChargeVolume,a.TrackNo,a.CostFreight,ChannelSupplierId,a.ActualPayment
                                                ,Postcode,Address,Tel,a.Marks,Consignees,a.PortId ,a.SalerName,a.SalerId,(TotalAmount-j.FTOTALAMOUNT) as Profit,CustomsClearanceFee,FumigationCost
                                                ,(TotalAmount-WriteOffAmount) as Arrears,case when d.LoadingDate is null then a.DeliveryDate else d.LoadingDate end as LoadingDate,d.ExternalNO
                                                ,d.InsideNO,PackedDate,a.DeliveryDate,a.BillRemarks,a.PaymentStatus,InsuranceCost
                                                ,(SpecialOperationFee+DeliveryCharge+ExtrasAmount+PackingCharge+InsuranceCost+FumigationCost+CustomsClearanceFee-a.PreferentialAmount) as OtherTotalCost
                                                ,j.FTOTALAMOUNT as TotalCost,a.CompanyName,a.FeeId,g.FNumber as CurrencyNumber,a.StorageDate,a.PsRemarks,d.STARTDATE,d.ESTIMATEDARRIVALDATE
                                                ,l.FCREATEDATE UnpackingDate,e.BillingMethod
                                                from V_SAL_WayBill_FEE a left join V_BD_Channel_supplier b on a.ChannelSupplierId=b.Id
                                                left join V_BD_SupportInfo c on a.PortId=c.Id 
                                                 left join V_SAL_ContrainerEntry  e on a.Number=e.Number
                                                left join(select Id,LoadingDate,STARTDATE,ESTIMATEDARRIVALDATE,ExternalNO,InsideNO from  V_SAL_Container) d on d.Id=e.ContainerId 
                                                left join T_BD_CUSTOMER f on f.FID=a.CustomerId
                                                left Join T_BD_CURRENCY g on f.FCURRENCYID=g.FID left join T_SAL_WayBill_C j on j.FWAYBILLID=a.Id
                                                left join T_SAL_Container_T l on l.FContainerId=e.ContainerId and FTRACKID=50
                                                    where  {0}  order by d.LoadingDate desc,a.DeliveryDate desc,Id desc;", queryFilter);

                    // Every model property is added as a parameter so @Id and model-based
                    // conditions resolve; RemoveUnused then drops any the final SQL never
                    // mentions, letting the Filter* parameters and the model's own coexist.
                    filterParameters.AddDynamicParams(v_WayBillModel);
                    filterParameters.RemoveUnused = true;
                    // Dapper's default buffered Query returns a List<T>, which is what makes this
                    // cast work.
                    billList = (List<V_WayBillModel>)con.Query<V_WayBillModel>(sql, filterParameters);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return billList;
        }

        #endregion

        #region 费用核算相关

        /// <summary>
        /// 获取费用核算
        /// </summary>
        /// <param name="v_WayBillModelCost">查询实体类</param>
        /// <param name="userSession">用户信息</param>
        /// <returns>费用核算列表</returns>
        public static List<V_WayBillModelCost> QueryWayBillCost(V_WayBillModelCost v_WayBillModelCost, UserSession userSession)
        {
            // Same build-then-query flow as the profit query, but cost figures come from
            // T_SAL_WayBill_C under the main column names, sale figures keep a Sale prefix, and
            // each waybill yields one row.
            List<V_WayBillModelCost> itemList = new List<V_WayBillModelCost>();
            try
            {
                string queryFilter = @" 1=1 ";
                DynamicParameters filterParameters = new DynamicParameters();

                // IsSetFreight and AuditStatus are flag strings pulled off the model and nulled so
                // GetSearchFormate sees them as null; below, they become conditions on the cost
                // table j.
                string isSetFreight = "";
                if (!string.IsNullOrWhiteSpace(v_WayBillModelCost.IsSetFreight))
                {
                    isSetFreight = v_WayBillModelCost.IsSetFreight;
                    v_WayBillModelCost.IsSetFreight = null;
                }
                string auditStatus = "";
                if (!string.IsNullOrWhiteSpace(v_WayBillModelCost.AuditStatus))
                {
                    auditStatus = v_WayBillModelCost.AuditStatus;
                    v_WayBillModelCost.AuditStatus = null;
                }

                //过滤过公司条件
                string company = "";
                // Company is handled as in the profit query: moved out, then used as a
                // parameterised list filter.
                if (v_WayBillModelCost != null)
                {
                    company = v_WayBillModelCost.Company;
                    v_WayBillModelCost.Company = null;

                }

                SearchFormateModel searchFormateModel = CommonFunctionHelper.GetSearchFormate<V_WayBillModelCost>(v_WayBillModelCost);

                if (!string.IsNullOrWhiteSpace(searchFormateModel.PKField)) //主键查询
                {
                    // A key search adds only a.Id=@Id, bound later from the model's Id.
                    queryFilter += string.Format(@" and a.Id=@Id", new object[] { });
                }
                else if (!string.IsNullOrWhiteSpace(searchFormateModel.QueryField))  //精确查询
                {
                    // Each exact-match column is prefixed with alias a. For example,
                    // 'Status=@Status and Number=@Number' becomes 'a.Status=@Status and
                    // a.Number=@Number', which relies on QueryField starting with a column name.
                    queryFilter += " and a." + searchFormateModel.QueryField.Replace("and ", "and a.");
                }
                if (!string.IsNullOrWhiteSpace(v_WayBillModelCost.BegEndDate))
                {
                    string[] temp = v_WayBillModelCost.BegEndDate.Split(new string[] { " - " }, StringSplitOptions.None);
                    // Here the range applies to the waybill's CreateDate, with the same inclusive
                    // day rule as the profit query.
                    queryFilter += @" and DATEDIFF(dd,a.CreateDate,@FilterCreateDateFrom)<=0 and DATEDIFF(dd,a.CreateDate,@FilterCreateDateTo)>=0 ";
                    filterParameters.Add("FilterCreateDateFrom", temp[0]);
                    filterParameters.Add("FilterCreateDateTo", temp[1]);
                }
                if (!string.IsNullOrWhiteSpace(v_WayBillModelCost.Keywords))//关键字查询
                {
                    v_WayBillModelCost.Keywords = string.Format("%{0}%", v_WayBillModelCost.Keywords);
                    var keyFilter = CommonFunctionDALHelper.GetKeywordsSearchCondition(v_WayBillModelCost.FormNO, ref queryFilter);
                }

                // '1' keeps waybills whose cost total is positive; '0' keeps those with no cost
                // row or a total of zero or less; any other value adds no condition.
                if (!string.IsNullOrWhiteSpace(isSetFreight))
                {
                    if (isSetFreight == "1")
                    {
                        queryFilter += " and j.FTOTALAMOUNT>0";
                    }
                    else if (isSetFreight == "0")
                    {
                        queryFilter += " and isnull(j.FTOTALAMOUNT,0)<=0 ";
                    }
                }
                if (!string.IsNullOrWhiteSpace(auditStatus))
                {
                    // '1' keeps audited cost rows; '0' treats a missing cost row as unaudited
                    // through isnull; other values are ignored.
                    if (auditStatus == "1")
                    {
                        queryFilter += " and j.FAUDITSTATUS=1";
                    }
                    else if (auditStatus == "0")
                    {
                        queryFilter += " and isnull(j.FAUDITSTATUS,0)=0 ";
                    }
                }
                // A blank AllCompany skips the session company filter here; otherwise it is
                // inlined as text, as in the profit query.
                if (userSession != null && !string.IsNullOrWhiteSpace(userSession.AllCompany))
                {
                    queryFilter += string.Format(" and a.CompanyId in ({0}) ", userSession.AllCompany);

                }

                if (!string.IsNullOrWhiteSpace(company))
                {
                    queryFilter += " and a.CompanyId in @FilterCompanyIds ";
                    filterParameters.Add("FilterCompanyIds", company.Split(',').Select(x => x.Trim()).Where(x => x.Length > 0).ToList());
                }

                //默认状态
                CommonFunctionDALHelper.GetDefaultProcessStatus(v_WayBillModelCost.FormNO, ref queryFilter);
                using (SqlConnection con = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // Subquery e groups container entries per bill: it keeps the highest
                    // ContainerId to fetch a loading date, and it joins all InsideNO values with
                    // FOR XML PATH. STUFF then removes the leading comma, so ',X,Y' becomes 'X,Y'.
                    // CostFreight is the cost unit price times chargeable volume rounded to two
                    // places, so 12.345 times 2 gives 24.69.
                    string sql = string.Format(@" select a.Id,a.Number,CustomerNumber,a.CustomerName,a.QTY as QTY,a.Weight as Weight
                                                ,CombineNO,CustomerId,f.FCURRENCYID,g.FNAME as CurrencyName,a.GoodsNatureName,a.Status
                                                ,a.Volume as Volume,a.GoodsName,ShippingMethodNumber,ShippingMethodName,ShippingMethodId
                                                ,a.GoodsNatureId,IsCombine,a.CreateDate,ShippingChannelId,ShippingChannelNumber,ShippingChannelName
                                                ,WriteOffStatus,WriteOffAmount,Freight,PrintFormatId,PrintFormatName,c.Name as PortName,ChannelName AS ChannelSupplierName
                                                ,ChannelRemark,ChannelSupplierRemark,a.CompanyName,a.FeeId 
                                                ,CustomerVolume,PreferentialAmount,a.TrackNo,ChannelSupplierId
                                                ,Postcode,Address,Tel,a.Marks,Consignees,a.PortId ,a.SalerName,a.SalerId,d.LoadingDate,e.InsideNO,PackedDate,a.DeliveryDate,a.BillRemarks
                                                ,(SpecialOperationFee+DeliveryCharge+ExtrasAmount+PackingCharge-a.PreferentialAmount) as OtherTotalCost,CustNumer
                                                ,j.FAUDITSTATUS as AuditStatus,j.FTOTALAMOUNT as TotalAmount,j.FTAX as Tax,j.FEXTRASAMOUNT as ExtrasAmount,j.FDELIVERYCHARGE as DeliveryCharge
                                                ,j.FPACKINGCHARGE as PackingCharge,j.FSPECIALOPERATIONFEE as SpecialOperationFee,j.FPAYCHARGE as PayCharge,j.FRemarks as Remarks,a.Remarks as OrderRemarks
                                                ,j.FSUBMITSTATUS as SubmitStatus ,j.FUNITPRICE AS UnitPrice,j.FCHARGEVOLUME as ChargeVolume,Round((FUNITPRICE*FCHARGEVOLUME),2) as CostFreight
                                                ,a.TotalAmount as TotalSaleAmount,a.Tax as SaleTax,a.ExtrasAmount as SaleExtrasAmount,a.DeliveryCharge as SaleDeliveryCharge
                                                ,a.PackingCharge as SalePackingCharge,a.SpecialOperationFee as SaleSpecialOperationFee,a.PayCharge as SalePayCharge
                                                ,a.UnitPrice AS SaleUnitPrice,a.ChargeVolume as SaleChargeVolume
                                                from V_SAL_WayBill a left join V_BD_Channel_supplier b on a.ChannelSupplierId=b.Id left join V_BD_SupportInfo c on a.PortId=c.Id 
                                                left join (select t3.BillId,max(ContainerId) as ContainerId, STUFF((select ',' + t2.InsideNO from  V_SAL_ContrainerEntry t1 
                                                left join V_SAL_Container  t2 on t1.ContainerId=t2.Id where t1.BillId=t3.BillId for xml path('')),1,1,'') as InsideNO
                                                from  V_SAL_ContrainerEntry t3 group by t3.BillId ) e on a.Id=e.BillId  left join(select Id,LoadingDate from  V_SAL_Container) d on d.Id=e.ContainerId 
                                                left join T_BD_CUSTOMER f on f.FID=a.CustomerId left Join T_BD_CURRENCY g on f.FCURRENCYID=g.FID

                                                left join T_SAL_WayBill_C j on j.FWAYBILLID=a.Id
                                                    where  {0}  order by LoadingDate desc,DeliveryDate desc,Id desc;", queryFilter);

                    // Model properties become parameters, and ones the SQL does not use are
                    // dropped.
                    filterParameters.AddDynamicParams(v_WayBillModelCost);
                    filterParameters.RemoveUnused = true;
                    itemList = (List<V_WayBillModelCost>)con.Query<V_WayBillModelCost>(sql, filterParameters);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return itemList;
        }

        /// <summary>
        /// 审核运费信息
        /// </summary>
        /// <param name="userSession">用户信息</param>
        /// <param name="forbiddenModel">审核的单据信息</param>
        /// <returns>审核结果</returns>
        public static bool AuditWaybillCost(UserSession userSession, ForbiddenModel forbiddenModel)
        {
            // Delegates to the shared Audit routine with the waybill-cost table name, so that
            // routine decides which rows and statuses change; exceptions pass through.
            var result = false;
            try
            {
                result = CommonFunctionDALHelper.Audit(userSession, DBTableName.WaybillCost, forbiddenModel);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return result;
        }
        /// <summary>
        /// 撤销出货
        /// </summary>
        /// <param name="wayBillModel">撤销出货的单据</param>
        /// <param name="userSession">用户信息</param>
        /// <returns>撤销结果</returns>
        public static bool CancelShipmentWayBill(WayBillModel wayBillModel, UserSession userSession)

        {
            // Moves a shipped waybill back to the in-stock status, removes its shipped track row
            // and logs the change. The statements run on one connection without a transaction, so
            // a failure after the update leaves the status already changed.
            var isOk = false;
            try
            {
                // Id must be set and positive; userSession is read only for the log, after the
                // update succeeds.
                if (wayBillModel.Id == null || wayBillModel.Id < 1)
                {
                    throw new Exception($"请传入收货单的Id");
                }
                using (SqlConnection con = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // The not-in subquery returns no row when the waybill sits in any container,
                    // so a missing waybill and an already loaded one both arrive here as a null
                    // status.
                    string sql = $@"select FStatus from T_SAL_WAYBILL where FID=@Id 
                                                and FID not in (select FWaybillId from T_SAL_CONTAINER_W where FWaybillId=@Id);";

                    var billStatus = con.QueryFirstOrDefault<string>(sql, new { Id = wayBillModel.Id });
                    if (string.IsNullOrWhiteSpace(billStatus))
                    {
                        throw new Exception($"收货单已装柜或者不存在，请核查");
                    }

                    // Only the OutWarehouse status can be reversed; any other status is rejected
                    // before anything is written.
                    if (!string.IsNullOrWhiteSpace(billStatus) && billStatus != WayBillStatus.OutWarehouse)
                    {
                        throw new Exception($"{WayBillStatus.OutWarehouse}且未装柜的收货单才可以撤销出货");
                    }
                    sql = $@"update  T_SAL_WAYBILL set FStatus=@Status where FID=@Id;
                                             ";
                    // The status is set to Instock. If no row is updated, isOk stays false and
                    // neither the track cleanup nor the log runs.
                    var result = con.Execute(sql, new { Status = WayBillStatus.Instock, Id = wayBillModel.Id });
                    if (result > 0)
                    {
                        //执行删除仓库的办理出仓时间
                        var shippedTrack = CommonCache.GetSupportInfoBySupportInfoNumber("YFH");
                        if (shippedTrack != null && shippedTrack.Id != null && shippedTrack.Id > 0)
                        {
                            con.Execute($"delete T_SAL_WAYBILL_T where FWAYBILLID=@Id and FTRACKID=@TrackId;", new { Id = wayBillModel.Id, TrackId = shippedTrack.Id });
                        }
                        // isOk is set before logging, and the log reuses the same open connection.
                        isOk = result > 0;
                        //写操作日志
                        CommonDALHelper.WriteOperateLog(new OperationLogModel
                        {
                            UserId = userSession.UserId,
                            BillId = wayBillModel.Id,
                            TableName = DBTableName.WAYBILL,
                            OperateDate = DateTime.Now.ToString(),
                            OperateType = "撤销出货",
                            Contents = $"收货单{wayBillModel.Id}撤销出货成功",
                            JsonData = Newtonsoft.Json.JsonConvert.SerializeObject(wayBillModel)
                        }, con);
                    }
                }
            }
            catch (Exception e)
            {

                throw e;

            }
            return isOk;
        }


        #endregion

        /// <summary>
        /// Deletes a waybill and its packaging, track and file rows in one transaction, after
        /// checking that it is not in a container, not written off, not shipped and not split.
        /// RestoreSplitWaybill runs first inside the transaction, and a positive id it returns is
        /// refreshed through UpdateWayBillGoodsName after commit.
        /// </summary>
        public static bool DeleteWayBill(UserSession userSession, WayBillModel wayBillModel)
        {
            var isOk = false;
            IDbTransaction dbTransaction = null;
            long splitWaybillId = 0;
            try
            {
                if (wayBillModel == null || wayBillModel.Id == null || wayBillModel.Id < 1)
                {
                    throw new Exception("传入的参数不对，订单Id不允许为空！");
                }
                using (SqlConnection con = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // Opened explicitly because BeginTransaction needs an open connection; every
                    // later call passes dbTransaction, so all statements share it.
                    if (con.State == ConnectionState.Closed)
                        con.Open();
                    dbTransaction =   con.BeginTransaction();
                    #region 删除前的判断
                    //查询订单状态和是否已经释放了柜子，以及是否已经核销
                    string sql = $@"select t1.FId Id,t1.FStatus Status,FSPLITWAYBILLID SplitWaybillId from T_SAL_WAYBILL t1 
                                                left join T_SAL_CONTAINER_W t3 on t3.FWAYBILLID = t1.FID
                                            
                                                left join (select * from  T_AR_WRITEOFFRECORDS where isnull(FDISABLESTATUS,0)=0) t5 on  t5.FSRCID = t1.FID
                                                where  ISNULL(t3.FWAYBILLID, '') = ''
                                                 and ISNULL(t5.FSRCID, '') = ''  and t1.FID = @Id ";
                    var waybillModel = con.QueryFirstOrDefault<WayBillModel>(sql, new { Id = wayBillModel.Id },dbTransaction );
                    // A null result covers the missing, loaded and written-off cases together, so
                    // one message names all the prerequisites.
                    if (waybillModel == null || string.IsNullOrWhiteSpace(waybillModel.Status))
                    {
                        throw new Exception("删除收货单前请先反审核运费，取消预装车和装车");
                    }
                    // A shipped waybill must first go through CancelShipmentWayBill, which returns
                    // it to Instock.
                    if (waybillModel != null && !string.IsNullOrWhiteSpace(waybillModel.Status) && waybillModel.Status == WayBillStatus.OutWarehouse)
                    {
                        throw new Exception("删除收货单前请先撤销出货");
                    }
                    // A positive SplitWaybillId marks a waybill that has been split, and such a
                    // waybill cannot be deleted.
                    if (waybillModel.SplitWaybillId != null && waybillModel.SplitWaybillId > 0)
                    {
                        throw new Exception("这个收货单已经拆分过了，不能删除。");
                    }
                    #endregion
                    #region 删除拆分单据

                    //如果打算删除的单据是拆分单据,需要还原单据
                    splitWaybillId = WayBillDALHelper.RestoreSplitWaybill(Convert.ToInt64(wayBillModel.Id), con, dbTransaction);
                    #endregion

                    // Packaging-type rows go first because they are found through the
                    // T_SAL_WAYBILL_V rows deleted in the next statement; the waybill row itself
                    // goes last, after its detail, track and file rows.
                    sql = $@"delete T_SAL_WAYBILL_PACKAGINGTYPE where FPACKAGINGID in (select FId from  T_SAL_WAYBILL_V where FWAYBILLID = @Id)
                                        delete T_SAL_WAYBILL_V  where FWAYBILLID = @Id;delete T_SAL_WAYBILL_T where FWAYBILLID = @Id;
                                        delete T_BD_FILE where FTABLEDATAID=@Id and FFORTABLE='T_SAL_WAYBILL'; --删除收货单图片
                                            delete T_SAL_WAYBILL  where FID = @Id;";
                    var result = con.Execute(sql, new { Id = wayBillModel.Id, Status = WayBillStatus.Instock },dbTransaction );

                    //写操作日志
                    CommonDALHelper.WriteOperateLog(new OperationLogModel
                    {
                        UserId = userSession.UserId,
                        BillId = wayBillModel.Id,
                        TableName = DBTableName.WAYBILL,
                        OperateDate = DateTime.Now.ToString(),
                        OperateType = "删除收货单",
                        Contents = $"收货单{wayBillModel.Id}已删除",
                        JsonData = Newtonsoft.Json.JsonConvert.SerializeObject(wayBillModel)
                    }, con, dbTransaction);
                     // Committing after the log write makes the log entry part of the same unit.
                     // If anything throws before this, disposing the connection drops the
                     // uncommitted transaction and nothing is deleted.
                     dbTransaction.Commit();
                    // The goods-name refresh that follows runs outside the transaction, so if it
                    // throws, the deletion is already committed while the caller still receives
                    // the exception.
                    isOk = true;
                    //如果有拆分的单据还原了
                    if (splitWaybillId > 0)
                    {
                        //更新商品和费用资料
                        WayBillDALHelper.UpdateWayBillGoodsName(splitWaybillId);
                    }
                }
            }
            catch (Exception e)
            {
                throw e;
            }
            return isOk;
        }
    }
}
