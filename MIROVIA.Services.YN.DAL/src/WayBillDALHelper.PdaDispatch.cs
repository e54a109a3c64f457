/*
 * Builds a SQL filter for the PDA dispatch waybill search from a filter model and the user's
 * session. It then either hands back the text of a count query or runs a count and a paged select
 * through Dapper. Fields that need custom SQL are first copied into locals and cleared on the
 * model, so the generic formatter only sees the rest. The remaining clauses are appended one by
 * one, and the view alias `a.` is then rewritten to table alias `t1.` before the query runs. The
 * caller's model is changed in place: those fields are cleared and Keywords may come back wrapped
 * in `%`.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using MIROVIA.Services.YN.Model;
using System.Data.SqlClient;
using Dapper;
using MIROVIA.Services.YN.Library;

namespace MIROVIA.Services.YN.DAL
{
    public partial class WayBillDALHelper
    {
        /// <summary>
        /// PDA调度（派件）
        /// </summary>
        public static List<V_WayBillModel> QueryWayBillSpeed(UserSession userSession, V_WayBillModel v_WayBillModel, ref int iCount)
        {
            List<V_WayBillModel> listV_WayBillModel = new List<V_WayBillModel>();
            try
            {
                //状态搜索
                string statuStrs = "";
                // Status is used only when FormNO contains "SY" in any letter case, but it is
                // cleared in every case so the formatter never adds its own Status clause.
                // Example: FormNO "sy01" with Status "1,2" gives statuStrs "1,2"; FormNO "X1"
                // drops the status filter entirely.
                if (v_WayBillModel != null && !string.IsNullOrWhiteSpace(v_WayBillModel.Status))
                {
                    if (v_WayBillModel.FormNO != null && v_WayBillModel.FormNO.ToUpper().Contains("SY"))
                    {
                        statuStrs = v_WayBillModel.Status;
                    }
                    v_WayBillModel.Status = null;
                }
                //核销状态搜索
                string writeOffStatusStrs = "";
                // The raw comma-separated write-off list is kept so it can become an IN list
                // below.
                if (v_WayBillModel != null && !string.IsNullOrWhiteSpace(v_WayBillModel.WriteOffStatus))
                {
                    writeOffStatusStrs = v_WayBillModel.WriteOffStatus;
                    v_WayBillModel.WriteOffStatus = null;
                }
                //根据内部单号搜索
                string strInsideNO = "";
                // The trimmed inside number is later matched with LIKE, and it also turns off the
                // date-range filter.
                if (v_WayBillModel != null && !string.IsNullOrWhiteSpace(v_WayBillModel.InsideNO))
                {
                    strInsideNO = v_WayBillModel.InsideNO.Trim();
                    v_WayBillModel.InsideNO = null;
                }

                //根据销售员搜索
                string strSalerId = "";
                // Only positive saler ids are taken out; a zero or negative value stays on the
                // model and goes to the generic formatter.
                if (v_WayBillModel != null && v_WayBillModel.SalerId != null && v_WayBillModel.SalerId > 0)
                {
                    strSalerId = v_WayBillModel.SalerId.ToString();
                    v_WayBillModel.SalerId = null;
                }


                //根据公司名称搜索
                string strCompanyName = "";
                if (v_WayBillModel != null && !string.IsNullOrWhiteSpace(v_WayBillModel.Company))
                {
                    strCompanyName = v_WayBillModel.Company;
                    v_WayBillModel.Company = null;
                }
                string strExpressNo = "";
                // A given express number also turns off the date-range filter and is matched
                // through the express tables.
                if (v_WayBillModel != null && !string.IsNullOrWhiteSpace(v_WayBillModel.ExpressNo))
                {
                    strExpressNo = v_WayBillModel.ExpressNo.Trim();
                    v_WayBillModel.ExpressNo = null;
                }
                string strTrackNo = "";
                // Number holds one or more tracking numbers; a value containing line breaks is
                // treated as a list.
                if (v_WayBillModel != null && !string.IsNullOrWhiteSpace(v_WayBillModel.Number))
                {
                    strTrackNo = v_WayBillModel.Number.Trim();
                    v_WayBillModel.Number = null;
                }
                string Marks = "";
                // Marks, Remarks, GoodsName and CustomerName only add a clause when Keywords is
                // the exact or fuzzy search marker; otherwise they are cleared and ignored.
                if (v_WayBillModel != null && !string.IsNullOrWhiteSpace(v_WayBillModel.Marks))
                {
                    Marks = v_WayBillModel.Marks.Trim();
                    v_WayBillModel.Marks = null;
                }
                string Remarks = "";
                if (v_WayBillModel != null && !string.IsNullOrWhiteSpace(v_WayBillModel.Remarks))
                {
                    Remarks = v_WayBillModel.Remarks.Trim();
                    v_WayBillModel.Remarks = null;
                }

                string GoodsName = "";
                if (v_WayBillModel != null && !string.IsNullOrWhiteSpace(v_WayBillModel.GoodsName))
                {
                    GoodsName = v_WayBillModel.GoodsName.Trim();
                    v_WayBillModel.GoodsName = null;
                }
                string CustomerName = "";
                if (v_WayBillModel != null && !string.IsNullOrWhiteSpace(v_WayBillModel.CustomerName))
                {
                    CustomerName = v_WayBillModel.CustomerName.Trim();
                    v_WayBillModel.CustomerName = null;
                }
                long? lngStockId = null;
                // The stock id is appended as a bare number rather than through the formatter.
                if (v_WayBillModel != null && v_WayBillModel.StockId != null)
                {
                    lngStockId = v_WayBillModel.StockId;
                    v_WayBillModel.StockId = null;
                }
                // The formatter builds its clause only from the fields still set on the model
                // after the clearing above.
                SearchFormateModel model = CommonFunctionHelper.GetSearchFormateF<V_WayBillModel>(v_WayBillModel);

                // Starting with a clause that is always true lets every later filter begin with
                // "and".
                string condition = " 1=1 ";
                if (!string.IsNullOrWhiteSpace(model.PKField))
                {
                    // When a key field is present, only `@Id` is used and QueryField is ignored;
                    // Dapper binds `@Id` from the model at execution time.
                    condition += string.Format(" and a.Id=@Id");
                }
                else if (!string.IsNullOrWhiteSpace(model.QueryField))
                    condition += " and " + model.QueryField;
                #region 出仓日期
                // BegEndDate must hold two dates separated by " - "; without that separator, the
                // second array element does not exist.
                if (!string.IsNullOrWhiteSpace(v_WayBillModel.BegEndDate))
                {
                    string[] arrayDate = v_WayBillModel.BegEndDate.Split(new string[] { " - " }, StringSplitOptions.None);
                    // DATEDIFF(dd, CreateDate, start) <= 0 keeps rows on or after the start day,
                    // and DATEDIFF(dd, CreateDate, end) >= 0 keeps rows on or before the end day,
                    // so both ends are inclusive by whole day.
                    if (string.IsNullOrWhiteSpace(strInsideNO) && string.IsNullOrWhiteSpace(strExpressNo))
                    {
                        condition += string.Format(" and DATEDIFF(dd,a.CreateDate,'{0}')<=0 and DATEDIFF(dd,a.CreateDate,'{1}')>=0 ",
                          EscapeSqlLiteral(arrayDate[0]), EscapeSqlLiteral(arrayDate[1]));
                    }
                }
                #endregion
                #region
                if (lngStockId != null)
                {
                    condition += " and t1.FSTOCKID=" + lngStockId.ToString();
                }
                #endregion
                if (!string.IsNullOrWhiteSpace(statuStrs))
                {
                    // Quotes are doubled before commas are expanded, so "1,2" becomes `in
                    // ('1','2')`. The unqualified Status is later rewritten to t1.FStatus.
                    condition += string.Format(" and Status in ('{0}') ", EscapeSqlLiteral(statuStrs).Replace(",", "','"));
                }
                if (!string.IsNullOrWhiteSpace(strInsideNO))
                {
                    condition += string.Format(" and e.FInsideNO like '%{0}%'", EscapeSqlLiteral(strInsideNO));
                }
                #region
                // For the "pdaTradition" form, keywords match number or marks with LIKE, and only
                // the last six months are searched. Keywords is already wrapped, so "ABC" becomes
                // `like '%%ABC%%'`, which matches the same rows as `'%ABC%'`.
                if (v_WayBillModel.FormNO != null && v_WayBillModel.FormNO == "pdaTradition" && !string.IsNullOrWhiteSpace(v_WayBillModel.Keywords))
                {
                    v_WayBillModel.Keywords = string.Format("%{0}%", v_WayBillModel.Keywords);
                    condition += string.Format(" and (t1.FNUMBER like '%{0}%' or t1.FMarks like '%{0}%')", EscapeSqlLiteral(v_WayBillModel.Keywords));
                    DateTime defaultDateTime = DateTime.Now.AddMonths(-6); ;
                    condition += string.Format(" and DATEDIFF(dd,a.CreateDate,'{0}')<=0 and DATEDIFF(dd,a.CreateDate,'{1}')>=0 "
                                  , defaultDateTime.ToString(), DateTime.Now.ToString());
                }
                //非查询到所有记录，需要输入关键字做模糊查询
                else if (!string.IsNullOrWhiteSpace(v_WayBillModel.Keywords) && v_WayBillModel.Keywords != "精确搜索" && v_WayBillModel.Keywords != "模糊搜索")
                {
                    v_WayBillModel.Keywords = string.Format("%{0}%", v_WayBillModel.Keywords);
                    #region
                    // The helper appends its clause to condition through the ref parameter.
                    string fromSQL = CommonFunctionDALHelper.GetKeywordsSearchCondition(v_WayBillModel.FormNO, ref condition);
                    #endregion
                }
                #endregion
                if (!string.IsNullOrWhiteSpace(strTrackNo))
                {
                    // Quotes are doubled first, then each line break becomes a list separator.
                    // Example: "A1\r\nB2" gives `in ('A1','B2')`. A single number with no marker
                    // adds no clause.
                    if (strTrackNo.Contains("\n"))
                    {
                        strTrackNo = EscapeSqlLiteral(strTrackNo).Replace("\r", "").Replace("\n", "','");
                        condition += string.Format(" and (t1.FNumber in ('{0}') )  ", strTrackNo);
                    }
                    else if (!string.IsNullOrWhiteSpace(v_WayBillModel.Keywords) && v_WayBillModel.Keywords == "精确搜索")
                    {
                        // a.Number is turned into t1.FNumber by the alias rewrite before
                        // execution.
                        condition += string.Format(" and a.Number = '{0}'", EscapeSqlLiteral(strTrackNo));
                    }
                    else if (!string.IsNullOrWhiteSpace(v_WayBillModel.Keywords) && v_WayBillModel.Keywords == "模糊搜索")
                    {
                        condition += string.Format(" and a.Number like '%{0}%'", EscapeSqlLiteral(strTrackNo));
                    }
                }
                if (!string.IsNullOrWhiteSpace(Marks))
                {
                    if (!string.IsNullOrWhiteSpace(v_WayBillModel.Keywords) && v_WayBillModel.Keywords == "精确搜索")
                    {
                        // Exact mode compares with `=`, while fuzzy mode uses LIKE with `%` on
                        // both sides; the same pattern repeats for Remarks, GoodsName and
                        // CustomerName.
                        condition += string.Format(" and a.Marks = '{0}'", EscapeSqlLiteral(Marks));
                    }
                    else if (!string.IsNullOrWhiteSpace(v_WayBillModel.Keywords) && v_WayBillModel.Keywords == "模糊搜索")
                    {
                        condition += string.Format(" and a.Marks like '%{0}%'", EscapeSqlLiteral(Marks));
                    }
                }
                if (!string.IsNullOrWhiteSpace(Remarks))
                {
                    if (!string.IsNullOrWhiteSpace(v_WayBillModel.Keywords) && v_WayBillModel.Keywords == "精确搜索")
                    {
                        condition += string.Format(" and a.Remarks = '{0}'", EscapeSqlLiteral(Remarks));
                    }
                    else if (!string.IsNullOrWhiteSpace(v_WayBillModel.Keywords) && v_WayBillModel.Keywords == "模糊搜索")
                    {
                        condition += string.Format(" and a.Remarks like '%{0}%'", EscapeSqlLiteral(Remarks));
                    }
                }
                if (!string.IsNullOrWhiteSpace(GoodsName))
                {
                    if (!string.IsNullOrWhiteSpace(v_WayBillModel.Keywords) && v_WayBillModel.Keywords == "精确搜索")
                    {
                        condition += string.Format(" and a.GoodsName = '{0}'", EscapeSqlLiteral(GoodsName));
                    }
                    else if (!string.IsNullOrWhiteSpace(v_WayBillModel.Keywords) && v_WayBillModel.Keywords == "模糊搜索")
                    {
                        condition += string.Format(" and a.GoodsName like '%{0}%'", EscapeSqlLiteral(GoodsName));
                    }
                }
                if (!string.IsNullOrWhiteSpace(CustomerName))
                {
                    if (!string.IsNullOrWhiteSpace(v_WayBillModel.Keywords) && v_WayBillModel.Keywords == "精确搜索")
                    {
                        // Customer names are matched against the customer table alias t2 directly,
                        // since the alias rewrite would map `a.` to a column on t1.
                        condition += string.Format(" and t2.FName = '{0}'", EscapeSqlLiteral(CustomerName));
                    }
                    else if (!string.IsNullOrWhiteSpace(v_WayBillModel.Keywords) && v_WayBillModel.Keywords == "模糊搜索")
                    {
                        condition += string.Format(" and t2.FName like '%{0}%'", EscapeSqlLiteral(CustomerName));
                    }
                }
                if (!string.IsNullOrWhiteSpace(strSalerId))
                {
                    // Waybills with no saler (NULL or 0) are also included alongside the chosen
                    // saler's.
                    condition += string.Format(" and (a.SalerId ='{0}' or isnull(a.SalerId,0)=0)", strSalerId);
                }
                if (!string.IsNullOrWhiteSpace(writeOffStatusStrs))
                {
                    // This follows the same comma-to-IN expansion as the status list.
                    condition += string.Format(" and a.WriteOffStatus in ('{0}') ", EscapeSqlLiteral(writeOffStatusStrs).Replace(",", "','"));
                }
                if (!string.IsNullOrWhiteSpace(strExpressNo))
                {
                    // A waybill matches when any of its express records carries exactly this
                    // express number.
                    condition += string.Format(" and t1.FId in (SELECT a1.FWAYBILLID FROM T_SAL_WAYBILL_E a1 left join T_SAL_DELIVERYEXPRESS b1 on a1.FEXPRESSID=b1.FID\r\n" +
                                " where b1.FEXPRESSNO = '{0}') ", EscapeSqlLiteral(strExpressNo));
                }
                //获取扫描条码查询到正确的运单号搜索
                if (!string.IsNullOrWhiteSpace(v_WayBillModel.ExpressNoFindWillWay))
                {
                    // Scanned barcodes match either part of the waybill number or the waybill
                    // linked to that express number. The `=` subquery expects at most one linked
                    // waybill.
                    condition += string.Format("and ( a.Number like '%{0}%' or a.Id = (SELECT a2.FWAYBILLID FROM T_SAL_WAYBILL_E a2 left join T_SAL_DELIVERYEXPRESS b2 on a2.FEXPRESSID=b2.FID\r\n" +
                                " where FEXPRESSNO ='{0}'))", EscapeSqlLiteral(v_WayBillModel.ExpressNoFindWillWay));
                }

                // AllCompany is inserted as given, so it must already be a comma-separated SQL
                // list. The company limit applies only when no CustomerId filter is set.
                if (userSession != null && !string.IsNullOrWhiteSpace(userSession.AllCompany) && string.IsNullOrWhiteSpace(v_WayBillModel.CustomerId))
                {
                    condition += string.Format(" and a.CompanyId in ({0}) ", userSession.AllCompany);
                }
                if (!string.IsNullOrWhiteSpace(strCompanyName) && string.IsNullOrWhiteSpace(v_WayBillModel.CustomerId))
                {
                    // Company names are split on commas, and each is trimmed, has its quotes
                    // doubled and is quoted. Example: "1, 2" gives `in ('1','2')`.
                    condition += string.Format(" and t1.FCompanyId in ('{0}') ",
                        string.Join("','", strCompanyName.Split(',').Select(p => EscapeSqlLiteral(p.Trim()))));
                }
                //增加根据国际区域控制权限
                if (userSession != null && !string.IsNullOrWhiteSpace(userSession.AllCountry))
                {
                    // The port restriction uses an unqualified FPortId, which is rewritten to
                    // t1.FPortId below.
                    condition += string.Format(" and FPortId in ({0}) ", userSession.AllCountry);
                }
                string strCondition = "";
                //结果状态过滤
                CommonFunctionDALHelper.GetDefaultProcessStatus(v_WayBillModel.FormNO, ref strCondition);
                if (!string.IsNullOrEmpty(strCondition))
                {
                    condition += strCondition;
                }
                // In "count" mode nothing is executed: the count SQL against view V_SAL_WayBill is
                // returned in the platform field of a single model. Without a default status
                // filter, "1=0" makes the count zero. No alias rewriting happens on this path.
                if (v_WayBillModel.platform == "count")
                {
                    if (string.IsNullOrEmpty(strCondition))
                    {
                        condition += " and 1=0  ";
                    }
                    V_WayBillModel model1 = new V_WayBillModel();
                    model1.platform = string.Format("select '{1}' as FormNumber, count(1) as CountStatus from V_SAL_WayBill a where {0} ", condition, EscapeSqlLiteral(v_WayBillModel.FormNO));
                    listV_WayBillModel.Add(model1);
                    return listV_WayBillModel;
                }

                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // These specific rewrites must run before the generic `a.`→`t1.F` rewrite. For
                    // example, a.CustomerName has to become t2.FName before it could turn into
                    // t1.FCustomerName, and "and Status" must become t1.FStatus.
                    condition = condition.Replace("ShippingMethodName", "t4.FNAME");
                    condition = condition.Replace("ShippingMethodNumber", "t4.FNUMBER");
                    condition = condition.Replace("FShippingChannelId", "t1.FShippingChannelId");
                    condition = condition.Replace("a.CustomerName", "t2.FName");
                    condition = condition.Replace("and Status", "and t1.FStatus");
                    condition = condition.Replace("and (Status", "and (t1.FStatus");
                    condition = condition.Replace("FPortId", "t1.FPortId");
                    condition = condition.Replace("FCustomerId", "t1.FCUSTOMERID");
                    condition = condition.Replace("isnull(GroupId,0)", "isnull(a.GroupId,0)");
                    condition = condition.Replace("PostStationName", "t23.FNAME");
                    condition = condition.Replace("a.PaymentStatus", "t16.FPaymentStatus");
                    // Column references outside quoted literals are rewritten, so a.Number becomes
                    // t1.FNumber and a.Id becomes t1.FId, while search text such as 'a.b' is left
                    // alone.
                    condition = ReplaceOutsideLiterals(condition, "a.", "t1.F");//其他字段增加别名t1
                    // Only ungrouped waybills (FGROUPID = 0) are returned. t24 sums quantities per
                    // waybill, counting each full-volume row as 1 instead of its quantity.
                    string strSql = string.Format(@"select t6.FBillingMethod BillingMethod,t1.FID as Id,t1.FNUMBER as Number,isnull(t2.FNumber,'') as CustomerNumber,t2.FName as CustomerName,t1.FCUSTOMERID as CustomerId
                    ,t1.FQTY as QTY,t1.FWEIGHT as Weight,t1.FVOLUME as Volume,  t1.FGOODSNAME as GoodsName
                    ,CONVERT(nvarchar,t1.FSTORAGEDATE,20)as StorageDate,t1.FDEDUCTIONSTATUS DeductionStatus
                    ,t4.FNUMBER as ShippingMethodNumber,t4.FNAME as ShippingMethodName,t1.FSHIPPINGMETHODID as ShippingMethodId,t5.FNAME as GoodsNatureName,t1.FSTATUS as Status,t1.FREMARKS as Remarks
                    ,t1.FGOODSNATUREID as GoodsNatureId,t1.FISCOMBINE as IsCombine,t16.FCOSTFREIGHT as CostFreight
                    ,CONVERT(nvarchar,t1.FCREATEDATE,20) as CreateDate,t16.FChargeVolume as ChargeVolume,t1.FSALERID as SalerId,t8.FName as SalerName
                    ,t1.FSHIPPINGCHANNELID as ShippingChannelId,t6.FNUMBER as ShippingChannelNumber,t6.FNAME as ShippingChannelName
                    ,t16.FWRITEOFFSTATUS as WriteOffStatus,t16.FWRITEOFFAMOUNT as WriteOffAmount,t1.FORDERTYPE AS OrderType
                    ,t16.FFREIGHT as Freight,t16.FTAX as Tax,t16.FEXTRASAMOUNT as ExtrasAmount,t16.FDELIVERYCHARGE as DeliveryCharge
                    ,t16.FPACKINGCHARGE as PackingCharge,t16.FSPECIALOPERATIONFEE as SpecialOperationFee,t16.FPAYCHARGE as PayCharge
                    ,t16.FTOTALAMOUNT as TotalAmount, t1.FCOMBINENO AS CombineNO,t7.FREMARK as ChannelSupplierRemark,t7.FREMARK  as ChannelRemark
                    ,t1.FCHANNELSUPPLIERID as ChannelSupplierId ,CONVERT(nvarchar,t1.FPACKEDDATE,20) as PackedDate,CONVERT(nvarchar,t1.FDELIVERYDATE,20) as DeliveryDate
                    ,t1.FCUSTOMERVOLUME as CustomerVolume,t16.FUNITPRICE as UnitPrice,t16.FPREFERENTIALAMOUNT as  PreferentialAmount,t1.FTRACKNO as TrackNo
                    ,t1.FPostcode as Postcode, t1.FAddress as Address,t1.FTEL as Tel,t1.FMARKS as Marks,t1.FConsignees as Consignees,t1.FPORTID as PortId 
                    ,t1.FPSREMARKS as PsRemarks,t1.FBILLREMARKS as BillRemarks,t1.FIsExport as IsExport ,t1.FCUSTNUMER as CustNumer
                    ,t1.FISSEPARATECUSTOMSCLEARANCE as IsSeparateCustomsClearance,t1.FGroupId as GroupId,t16.FCUSTOMSCLEARANCEFEE as CustomsClearanceFee
                    ,t1.FSHIPMENTID as ShipmentId,t16.FINSURANCECOST as InsuranceCost,t16.FActualPayment ActualPayment
                    ,t16.FFUMIGATIONCOST as FumigationCost,t1.FSHIPMENTPORTID as ShipmentPortId,FCLEARANCEWAY as ClearanceWay,FCABINETTYPE as CabinetType
                    ,FISFUMIGATION as IsFumigation,FISINSURANCE as IsInsurance,FDESTINATIONPORTID as DestinationPortId
                    ,t10.FNAME AS PortName,t11.FNAME AS DestinationPortName,t12.FNAME AS ShipmentName,t13.FNAME AS ShipmentPortName,FISCOMPLETE as IsComplete
                    ,t1.FCONFIRMVOLUME AS ConfirmVolume ,t1.FCONFIRMWEIGHT AS ConfirmWeight,FISUNPACK as IsUnpack,FPICKERID as PickerId,t15.FNAME as PickerName
                    ,t16.FCOMPANYID as CompanyId,t14.FCOMPANYNAME as CompanyName,t16.FPAYMENTSTATUS AS PaymentStatus,t1.FISCOPY as IsCopy
                    ,isnull(t16.FCUSTOMERTYPE,'customer') AS CustomerType,t16.FID as FeeId,t16.FCOMPANYID as FeeCompanyId,t18.FCOMPANYNAME as FeeCompanyName
                    ,t17.Number as FeeCustomerNumber,t17.Name as FeeCustomerName,t16.FCUSTOMERID as FeeCustomerId
                    ,t1.FACTUALDECLAREDVALUE as ActualDeclaredValue,FTOTALDECLAREDVALUE as TotalDeclaredValue,t19.FUEN as UEN,T19.FCOMPANYNAME as UCompanyName
                    ,t20.FNAME as ModifyName, t1.FMODIFIERID as ModifierId, CONVERT(nvarchar,t1.FMODIFYDATE,20) as ModifyDate
                    ,t1.FPAYMENTMETHOD PaymentMethod,t1.FVALUEADDEDSERVICES ValueAddedServices,t1.FEXPRESSBAG ExpressBag,t1.FWOVENBAGS WovenBags,t1.FCARTONS Cartons
                    ,t16.FWRITEOFFDATE as WriteOffDate , CONVERT(nvarchar,t16.FPAYMENTDATE,20) PaymentDate, t1.FState as State, t1.FCity as City, t1.FArea as Area, t1.FCUSTREMARKS as CUSTREMARKS
					 ,t21.FPrintFormatId as PrintFormatId,t22.FNAME as PrintFormatName,e.FInsideNO as InsideNO,isnull(e.FExpressBill,0) as ExpressBill, e.FExpressQTY as ExpressQTY,
                     e.FEstimatedArrivalDate as EstimatedArrivalDate ,case when isnull(t1.FGROUPID,0)=0 then '否' else '是' end as IsGroup,t23.FName PostStationName,isnull(t24.QTY_Z,0) QTY_Z
                    ,t1.FRECEVECOMPANY ReceveCompany,t1.FSTOCKID STOCKID ,t25.FNAME STOCKNAME
                    from T_SAL_WAYBILL t1
                    left join T_BD_SUPPORTINFO t4 on t1.FSHIPPINGMETHODID=t4.FID
                    left join T_BD_SHIPPINGCHANNEL t6 on t1.FSHIPPINGCHANNELID=t6.FID
                    left join T_BD_SUPPORTINFO t5 on t1.FGOODSNATUREID=t5.FID
                    left join T_BD_CHANNEL_SUPPLIER t7 on t1.FCHANNELSUPPLIERID=t7.FID  
                    left join T_BD_STAFF t8 on t1.FSALERID=t8.FID
                    left join T_BD_SUPPORTINFO t10 on t1.FPORTID=t10.FID
                    left join T_BD_PORTINFO t11 on t1.FDESTINATIONPORTID=t11.FID
                    left join T_BD_SUPPORTINFO t12 on t1.FSHIPMENTID=t12.FID
                    left join T_BD_PORTINFO t13 on t1.FSHIPMENTPORTID=t13.FID
                    left join T_BD_CUSTOMER t2 on t1.FCUSTOMERID=t2.FId
                    left join T_BD_COMPANY t14 on t1.FCOMPANYID=t14.FID
                    left join T_BD_STAFF t15 on t1.FPICKERID=t15.FID
                    left join T_SAL_WAYBILL_FEE t16 on t1.FID=t16.FWAYBILLID
                    left join V_BD_CUSTOMER t17 on t16.FCUSTOMERID=t17.Id
                    left join T_BD_COMPANY t18 on t16.FCOMPANYID=t18.FID
                    left join T_SAL_WAYBILL_Q t19 on t1.FID=t19.FWAYBILLID
                    left join T_BD_STAFF t20 on t1.FMODIFIERID=t20.FID 
                    left join T_BD_Channel_supplier t21 on t1.FCHANNELSUPPLIERID=t21.FId
					left join T_BD_SUPPORTINFO t22 on t21.FPRINTFORMATID=t22.FID 
                    left join T_SAL_WAYBILL_STATISTICS e on t1.FId=e.FWAYBILLID 
	                left join T_SAL_GROUP t23 on t23.FID=t1.FGROUPID

                    left join (select SUM(case when isnull(FISFULLVOLUME,0)=0 then isnull(FQTY,0) else 1 end) QTY_Z,FWAYBILLID from T_SAL_WAYBILL_V  group by FWAYBILLID ) t24 on  t24.FWAYBILLID=t1.FID
                    left join  T_BD_WAREHOUSE t25 on t25.fid=t1.fSTOCKID
                    where   {0}  and t1.FGROUPID=0 ", condition);

                    // The count query reuses everything from the first lowercase "from" onward,
                    // which is the main FROM, so joins and filters match the paged query exactly.
                    string strCountSql = string.Format(@"select count(1) as Id " + strSql.Substring(strSql.IndexOf("from")), "");
                    // The model is the parameter object, which supplies `@Id` when the key-field
                    // branch was taken.
                    iCount = conn.QueryFirstOrDefault<int>(strCountSql, v_WayBillModel);
                    // The offset is limit × (page − 1): limit 20 and page 3 gives OFFSET 40 ROWS
                    // FETCH NEXT 20, and page must be at least 1. Results are ordered newest id
                    // first.
                    strSql += string.Format(@"order by t1.FID desc  OFFSET {0} ROWS FETCH NEXT {1} ROWS ONLY ", v_WayBillModel.limit * (v_WayBillModel.page - 1), v_WayBillModel.limit);
                    listV_WayBillModel = conn.Query<V_WayBillModel>(strSql, v_WayBillModel).ToList();
                }
            }
            catch (Exception ex)
            {
                // Exceptions propagate to the caller; nothing is swallowed here.
                throw ex;
            }
            return listV_WayBillModel;
        }

        /// <summary>
        /// Doubles every single quote so a value can sit inside a SQL string literal: O'Neil
        /// becomes O''Neil. Null passes through as null.
        /// </summary>
        private static string EscapeSqlLiteral(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Replaces text only in the parts of the SQL that lie outside single-quoted literals.
        /// Splitting on quotes puts outside text at even indexes and literal text at odd indexes. A
        /// doubled quote keeps that parity: 'O''Neil' splits into "", "O", "", "Neil", "" and only
        /// the empty even parts are touched.
        /// </summary>
        private static string ReplaceOutsideLiterals(string sql, string oldValue, string newValue)
        {
            string[] parts = sql.Split('\'');
            // The loop steps by two, so only even indexes (outside literals) are rewritten.
            for (int i = 0; i < parts.Length; i += 2)
            {
                parts[i] = parts[i].Replace(oldValue, newValue);
            }
            // Joining on the quote character restores exactly the quotes removed by the split.
            return string.Join("'", parts);
        }
    }
}
