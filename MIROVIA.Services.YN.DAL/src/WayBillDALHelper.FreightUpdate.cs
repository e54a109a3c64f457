/*
 * Keeps a waybill's confirmed volume and weight in step with its per-piece volume rows, and builds
 * the freight-editing list query. The two write methods each open a connection and a transaction,
 * change rows in T_SAL_WAYBILL_CV, then recompute FCONFIRMVOLUME and FCONFIRMWEIGHT on
 * T_SAL_WAYBILL from those rows before committing. The query method takes filter values out of the
 * model, turns them into a single SQL condition string, and then either returns that condition
 * wrapped in a count statement or runs one of two list queries. Which query it runs depends on
 * whether FormNO contains "DFK" or "DL_".
 */
using Dapper;
using MIROVIA.Services.YN.Library;
using MIROVIA.Services.YN.Model;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;

namespace MIROVIA.Services.YN.DAL
{
    /// <summary>
    ///收货单操作。
    /// </summary>
    public partial class WayBillDALHelper
    {


        /// <summary>
        /// 更新收货单单个体积
        /// </summary>
        public static bool ModifyWayBillCVolume(WayBillVolumeModel wayBillVolumeModel)
        {
            // Stays false until the commit succeeds; every failure before that throws, so callers
            // get true or an exception.
            bool result = false;
            System.Data.IDbTransaction transaction = null;
            try
            {
                // Id selects the single volume row to change, so it must be a positive value.
                if (wayBillVolumeModel == null || wayBillVolumeModel.Id == null || wayBillVolumeModel.Id <= 0)
                {
                    throw new Exception(string.Format("传入的参数不可为空 "));
                }
                // WayBillId picks the parent waybill whose totals are recomputed after the row
                // update.
                if (wayBillVolumeModel.WayBillId == null || wayBillVolumeModel.WayBillId <= 0)
                {
                    throw new Exception(string.Format("收货单号不可为空 "));
                }
                // The UpdateField and PKField fragments built from the model are spliced into the
                // update below, and Dapper binds their parameters from the same model.
                SearchFormateModel searchFormateModel = CommonFunctionHelper.GetSearchFormate<WayBillVolumeModel>(wayBillVolumeModel);
                using (SqlConnection connection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // The connection is opened before BeginTransaction because a transaction needs
                    // an open connection.
                    if (connection.State == System.Data.ConnectionState.Closed) connection.Open();
                    transaction = connection.BeginTransaction();
                    // The SET list comes from UpdateField and the WHERE from PKField, so only the
                    // row matching the model's key is changed.
                    string sql = string.Format(@"update T_SAL_WAYBILL_CV set {0}
                                                                where {1};", searchFormateModel.UpdateField, searchFormateModel.PKField);
                    // Runs inside the transaction so the row change and the totals refresh are
                    // saved together.
                    @Convert.ToInt32(connection.Execute(sql, wayBillVolumeModel, transaction));

                    // Re-sums every volume row of the waybill after the edit. For example, rows of
                    // 0.1234 and 0.2 give 0.3234, which the decimal(23,3) cast rounds to 0.323.
                    // With no rows, SUM is NULL and ISNULL stores 0.
                    connection.Execute(@"update t1 set FCONFIRMVOLUME=ISNULL((select Convert(decimal(23,3),SUM(e.FVOLUME)) from T_SAL_WAYBILL_CV e where e.FWAYBILLID=t1.FID),0),
                                        FCONFIRMWEIGHT=ISNULL((select Convert(decimal(23,3),SUM(e.FWEIGHT)) from T_SAL_WAYBILL_CV e where e.FWAYBILLID=t1.FID),0)
                                                     from T_SAL_WAYBILL t1
                                                        where t1.FID=@Id", new { Id = wayBillVolumeModel.WayBillId }, transaction);

                    // Commit is reached only after both statements succeed, so the edited row and
                    // the new totals are saved together.
                    transaction.Commit();


                    result = true;
                }

            }
            catch (Exception ex)
            {
                // Validation errors and database errors alike reach the caller from here.
                throw ex;
            }
            return result;
        }
        /// <summary>
        /// 复制收货单体积
        /// </summary>
        public static bool CopyWayBillVolume(UserSession userSession, WayBillVolumeModel wayBillVolumeModel)
        {
            // Like the single-row update, this returns true after a commit or throws.
            bool result = false;
            System.Data.IDbTransaction transaction = null;
            try
            {
                // The waybill id must be present and at least 1 before any database work starts.
                if (wayBillVolumeModel.WayBillId == null || wayBillVolumeModel.WayBillId < 1)
                {
                    throw new Exception("传入的参数不对，收货单Id不允许为空！");
                }
                string sql = "";
                using (SqlConnection connection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (connection.State == System.Data.ConnectionState.Closed) connection.Open();
                    transaction = connection.BeginTransaction();

                    // Confirms the waybill exists before its volume rows are replaced.
                    sql = string.Format(@"select t1.FID from T_SAL_WAYBILL t1 
                                                where t1.FID = @Id  ");
                    // QueryFirstOrDefault yields null when no row matches, which the blank check
                    // below treats as a missing waybill.
                    string wayBillId = connection.QueryFirstOrDefault<string>(sql, new { Id = wayBillVolumeModel.WayBillId }, transaction);
                    if (string.IsNullOrWhiteSpace(wayBillId))
                    {
                        throw new Exception("收货单不存在。");
                    }

                    //批量删除收货单的体积单
                    sql = string.Format(@"delete T_SAL_WAYBILL_CV  where FWAYBILLID = @Id;");
                    // Every existing confirmed-volume row for the waybill is removed first, so the
                    // copy below replaces them instead of adding to them.
                    int num = connection.Execute(sql, new { Id = wayBillVolumeModel.WayBillId }, transaction);

                    //复制收货单明细到收货单体积中。
                    sql = string.Format(@"insert T_SAL_WAYBILL_CV (FWAYBILLID,FLENGTH,FWIDTH,FHEIGHT,FVOLUME,FWEIGHT,FQTY,FISFULLVOLUME,FEXPRESSNUMBER,FWAYBILLNUMBER) 
                            select FWAYBILLID,FLENGTH,FWIDTH,FHEIGHT,FVOLUME,FWEIGHT,FQTY,FISFULLVOLUME,FEXPRESSNUMBER,FWAYBILLNUMBER from T_SAL_WAYBILL_V  where FWAYBILLID = @Id;");
                    // Copies each row of T_SAL_WAYBILL_V into T_SAL_WAYBILL_CV. If V has 3 rows
                    // and CV had 5, CV ends with the same 3 rows.
                    int insertNum = connection.Execute(sql, new { Id = wayBillVolumeModel.WayBillId }, transaction);



                    // The totals are recomputed from the freshly copied rows with the same
                    // rounding and zero default as the single-row update.
                    connection.Execute(@"update t1 set FCONFIRMVOLUME=ISNULL((select Convert(decimal(23,3),SUM(e.FVOLUME)) from T_SAL_WAYBILL_CV e where e.FWAYBILLID=t1.FID),0),
                                        FCONFIRMWEIGHT=ISNULL((select Convert(decimal(23,3),SUM(e.FWEIGHT)) from T_SAL_WAYBILL_CV e where e.FWAYBILLID=t1.FID),0)
                                                     from T_SAL_WAYBILL t1
                                                        where t1.FID=@Id", new { Id = wayBillVolumeModel.WayBillId }, transaction);

                    // The delete, the copy and the totals refresh are committed as one unit.
                    transaction.Commit();


                    result = true;
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
            return result;
        }
        /// <summary>
        /// 查询收货单修改运费
        /// </summary>
        public static List<V_WayBillModel> QueryWayBillUpdateFreight(UserSession userSession, V_WayBillModel v_WayBillModel)
        {
            // Starts empty so a query that matches nothing returns an empty list.
            List<V_WayBillModel> result = new List<V_WayBillModel>();
            try
            {
                //审核状态
                string vstatus = "";
                // The status filter is taken out of the model and nulled, so GetSearchFormate does
                // not build its own condition from it. It is added below as an IN list instead.
                if (v_WayBillModel != null && !string.IsNullOrWhiteSpace(v_WayBillModel.Status))
                {
                    vstatus = v_WayBillModel.Status;
                    v_WayBillModel.Status = null;
                }
                //核销状态
                string vWStatus = "";
                // The write-off status is handled the same way: it is removed from the model now
                // and applied later as an IN list.
                if (v_WayBillModel != null && !string.IsNullOrWhiteSpace(v_WayBillModel.WriteOffStatus))
                {
                    vWStatus = v_WayBillModel.WriteOffStatus;
                    v_WayBillModel.WriteOffStatus = null;
                }
                // The internal number is removed from the model because it filters on a joined
                // table (alias e, or a container subquery in the DFK branch) rather than on the
                // main row.
                string vInsideNO = "";
                if (v_WayBillModel != null && !string.IsNullOrWhiteSpace(v_WayBillModel.InsideNO))
                {
                    vInsideNO = v_WayBillModel.InsideNO;
                    v_WayBillModel.InsideNO = null;
                }

                // Company is always taken out and nulled, even when blank, and is later applied as
                // a parsed id list.
                string company = "";
                if (v_WayBillModel != null)
                {
                    company = v_WayBillModel.Company;
                    v_WayBillModel.Company = null;
                }

                //获取查询条件
                SearchFormateModel searchFormateModel = CommonFunctionHelper.GetSearchFormate<V_WayBillModel>(v_WayBillModel);
                // The condition starts with "1=1" so that every later clause can simply be
                // appended with " and ...".
                string searchCondition = " 1=1 ";
                // A primary-key value restricts the search to a single waybill by a.Id, and any
                // other generic query field is ignored.
                if (!string.IsNullOrWhiteSpace(searchFormateModel.PKField))
                {
                    searchCondition += string.Format(" and a.Id=@Id");
                }
                else if (!string.IsNullOrWhiteSpace(searchFormateModel.QueryField))
                    searchCondition += $" and a.{searchFormateModel.QueryField}";

                //查询开始结束时间   关键字不为空则不查询时间段
                if (!string.IsNullOrWhiteSpace(v_WayBillModel.BegEndDate))
                {
                    // BegEndDate must contain " - "; "A - B" splits into "A" and "B", and both
                    // parts are read.
                    string[] arrDate = v_WayBillModel.BegEndDate.Split(new string[] { " - " }, StringSplitOptions.None);
                    // The date range only applies when no keyword is given, so a keyword search
                    // covers all dates.
                    if (string.IsNullOrWhiteSpace(v_WayBillModel.Keywords))
                    {
                        // DATEDIFF in days makes both ends inclusive: StorageDate must fall on or
                        // after the first day and on or before the second. Single quotes are
                        // doubled so each date stays inside its SQL literal.
                        searchCondition += $" and DATEDIFF(dd,a.StorageDate,'{arrDate[0].Replace("'", "''")}')<=0 and DATEDIFF(dd,a.StorageDate,'{arrDate[1].Replace("'", "''")}')>=0 ";
                    }
                }

                //关键字查询字段不同
                if (v_WayBillModel.FormNO != null && v_WayBillModel.FormNO.ToUpper().Contains("DFK") && !string.IsNullOrWhiteSpace(v_WayBillModel.Keywords))
                {
                    // The keyword is wrapped in % for a contains-style LIKE. Dapper binds it from
                    // the model when the query runs.
                    v_WayBillModel.Keywords = $"%{v_WayBillModel.Keywords}%";
                    // DFK forms take their keyword clause from the QueryDFK definition, which is
                    // appended to searchCondition through the ref parameter.
                    string sql = CommonFunctionDALHelper.GetKeywordsSearchCondition(FormNumber.QueryDFK, ref searchCondition);
                }
                else if (!string.IsNullOrWhiteSpace(v_WayBillModel.Keywords))
                {
                    // All other forms use the QueryWayBill keyword clause, appended the same way.
                    v_WayBillModel.Keywords = $"%{v_WayBillModel.Keywords}%";
                    string procedureName = CommonFunctionDALHelper.GetKeywordsSearchCondition(FormNumber.QueryWayBill, ref searchCondition);
                }
                if (!string.IsNullOrWhiteSpace(vstatus))
                {
                    // A comma list becomes a quoted IN list: "X,Y" gives a.Status in ('X','Y').
                    // Quotes are doubled before the commas are expanded.
                    searchCondition += $" and a.Status in ('{vstatus.Replace("'", "''").Replace(",", "','")}') ";//审核状态
                }
                //内部单号
                if (!string.IsNullOrWhiteSpace(vInsideNO) && !(v_WayBillModel.FormNO != null && v_WayBillModel.FormNO.ToUpper().Contains("DFK")))
                {
                    // For non-DFK forms the internal number is a partial match on alias e. DFK
                    // forms use the container subquery further down instead.
                    searchCondition += $" and e.InsideNO like '%{vInsideNO.Replace("'", "''")}%'";
                }
                if (!string.IsNullOrWhiteSpace(vWStatus))
                {
                    // Comma-separated write-off statuses are expanded into a quoted IN list in the
                    // same way as the status filter.
                    searchCondition += $" and a.WriteOffStatus in ('{vWStatus.Replace("'", "''").Replace(",", "','")}') ";//核销状态
                }
                //判断数据权限 是否是客户
                if (userSession != null && !string.IsNullOrWhiteSpace(userSession.AllCompany))
                {
                    // Applies the session's company scope. When the session company is the head
                    // company, only customer-type rows are kept, and a NULL type counts as
                    // customer.
                    if (userSession.Company == CommonCache.GetHeadCompanyId())//客户
                    {
                        searchCondition += $" and isnull(a.CustomerType,'{CustomerType.customer}')= '{CustomerType.customer}'  and a.CompanyId in ({userSession.AllCompany}) ";
                    }
                    else
                    {
                        // Other sessions are limited to their own company list alone.
                        searchCondition += $" and a.CompanyId in ({userSession.AllCompany}) ";
                    }
                }
                if (userSession != null && !string.IsNullOrWhiteSpace(userSession.AllCountry))
                {
                    // Restricts rows to the ports listed in the session's country scope.
                    searchCondition += $" and a.PortId in ({userSession.AllCountry}) ";//国家权限
                }

                if (!string.IsNullOrWhiteSpace(company))
                {
                    // Each comma-separated entry is trimmed and parsed. Entries that are not
                    // numbers become -1, so "3, x,5" turns into "3,-1,5".
                    string companyIds = string.Join(",", company.Split(',').Select(s => long.TryParse(s.Trim(), out long id) ? id.ToString() : "-1"));
                    searchCondition += $" and a.CompanyId in ({companyIds}) ";//数据权限
                }
                // Lets the helper add the default status conditions for this form number to the
                // same condition string.
                CommonFunctionDALHelper.GetDefaultProcessStatus(v_WayBillModel.FormNO, ref searchCondition);
                // In count mode no query is run; the caller receives one model whose platform
                // field holds the count SQL.
                if (v_WayBillModel.platform == "count")
                {
                    V_WayBillModel selectWayBill = new V_WayBillModel();
                    string isAgent = $" ";
                    // Agent (DL_) forms count only agent customers that already have a fee row.
                    if (!string.IsNullOrWhiteSpace(v_WayBillModel.FormNO) && v_WayBillModel.FormNO.ToUpper().Contains("DL_"))
                    {
                        isAgent += $" and IsAgent = '是' and Isnull(FeeId,0)>0";
                    }
                    // FormNO is echoed back as FormNumber so the caller can match each count to
                    // its form. The same shipping-status list as the list queries applies.
                    selectWayBill.platform = $@"select '{v_WayBillModel.FormNO?.Replace("'", "''")}' as FormNumber, count(1) as CountStatus from (select * from  V_SAL_WayBill_Fee where  
                                        Status in ('待出货','部分出货','已出货', '待转大包', '已转大包') 
                                                 ) a  where  
                                                      {searchCondition} {isAgent}";
                    if (!string.IsNullOrWhiteSpace(v_WayBillModel.FormNO) && v_WayBillModel.FormNO.ToUpper().Contains("DL_"))
                    {
                        // For agent forms the count reads the agent fee view instead of the
                        // regular one.
                        selectWayBill.platform = selectWayBill.platform.Replace("V_SAL_WayBill_Fee", "V_SAL_WayBill_Fee_A");
                    }
                    result.Add(selectWayBill);
                    // Returns early so count mode never opens a connection.
                    return result;
                }
                using (SqlConnection connection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    string sql = "";
                    // DFK forms query the base tables, so the condition written for the view's
                    // "a." columns is rewritten below.
                    if (v_WayBillModel.FormNO != null && v_WayBillModel.FormNO.ToUpper().Contains("DFK"))
                    {

                        //查询列表
                        searchCondition = searchCondition.Replace("a.CustomerType", "t2.FCustomerType");
                        // These columns are rewritten before the general "a." rewrite; otherwise
                        // they would be turned into t1.F... names that do not exist on the waybill
                        // table.
                        searchCondition = searchCondition.Replace("PaymentStatus", "t2.FPaymentStatus");
                        // Post station names come from the group table t11.
                        searchCondition = searchCondition.Replace("PostStationName", "t11.FNAME");
                        // The general rewrite maps view columns onto waybill table columns: for
                        // example, a.Status becomes t1.FStatus.
                        searchCondition = searchCondition.Replace("a.", "t1.F");
                        // Customer names live on the customer table t4, so the t1 name produced by
                        // the general rewrite is redirected there.
                        searchCondition = searchCondition.Replace("t1.FCustomerName", "t4.FNAME");
                        //内部单号
                        if (!string.IsNullOrWhiteSpace(vInsideNO))
                        {
                            // The subquery is appended after the rewrites, so its own a and b
                            // aliases are not altered. Here the internal number must match
                            // exactly.
                            searchCondition += $@"and t1.FID in(select FWAYBILLID from T_SAL_CONTAINER_W a left join  T_SAL_CONTAINER b on a.FCONTAINERID=b.FID  where b.FINSIDENO='{vInsideNO.Replace("'", "''")}')";
                        }
                        if (!string.IsNullOrWhiteSpace(v_WayBillModel.FormNO) && v_WayBillModel.FormNO.ToUpper().Contains("DL_"))
                        {
                            // The agent restriction uses table aliases here because this branch
                            // does not read the view's IsAgent and FeeId columns.
                            searchCondition += $@" and t4.FISAGENT = '是' and isnull(t2.FId,0)>0";
                        }
                        // Left joins keep waybills that have no fee, customer or statistics row.
                        // Grouped waybills and any status outside the shipping list are excluded,
                        // and the newest fee entries come first.
                        sql = $@"select t1.FId as Id, t1.FNUMBER as Number, t4.FNUMBER as CustomerNumber, t4.FNAME as CustomerName,t1.fActualDeclaredValue ActualDeclaredValue,
                        t1.FQTY as QTY,t1.FWEIGHT as Weight,t2.FCustomerId as CustomerId,t4.FCurrencyId as CurrencyId,t1.FSHIPPINGCHANNELID as ShippingChannelId,
                        t1.FGoodsNatureId,t1.FVolume as Volume,t1.FGoodsName as GoodsName,FDELIVERYCOMPANYID as DeliveryCompanyId,FISPAYMENT_D as IsPayment_D,
                        t3.FNUMBER  as ShippingMethodNumber,t3.FNAME as ShippingMethodName,t1.FSHIPPINGMETHODID as ShippingMethodId,t1.FBillRemarks BillRemarks,
                        t1.FRemarks as Remarks,t6.FNUMBER as ShippingChannelNumber,t6.FNAME as ShippingChannelName,t2.FFumigationCost as FumigationCost,
                        t2.FWriteOffStatus as WriteOffStatus,t2.FWriteOffAmount as WriteOffAmount,t2.FFreight as Freight,t2.FTax as Tax,t2.FExtrasAmount as ExtrasAmount,t2.FID as FeeId,t2.FChargeVolume as ChargeVolume,
                        t2.FDELIVERYCHARGE as DeliveryCharge,t2.FPACKINGCHARGE as PackingCharge,t2.FSPECIALOPERATIONFEE as SpecialOperationFee,t2.FPAYCHARGE as PayCharge,t2.FTOTALAMOUNT as TotalAmount,
                         t1.FCUSTOMERVOLUME as CustomerVolume,t2.FUNITPRICE as UnitPrice,t2.FPREFERENTIALAMOUNT as  PreferentialAmount,t1.FTRACKNO as TrackNo,t2.FCOSTFREIGHT as CostFreight,
                        t2.FCustomsClearanceFee as CustomsClearanceFee,CONVERT(nvarchar,t1.FDELIVERYDATE,20) as DeliveryDate,t1.FSHIPMENTID as ShipmentId,t2.FINSURANCECOST as InsuranceCost,
                        t1.FCUSTNUMER as CustNumer,t1.FCOMPANYID as CompanyId,t7.FCOMPANYNAME as CompanyName,t1.FCONFIRMWEIGHT AS ConfirmWeight,t1.FCONFIRMVOLUME AS ConfirmVolume ,
                        t2.FPAYMENTSTATUS AS PaymentStatus,isnull(ct.SysmBOL,'RM') as SysmBOL,isnull(ct.BalanceAmount,0) as BalanceAmount ,t1.FMARKS as Marks,t1.FCreateDate as CreateDate,t1.FORDERTYPE AS OrderType,
                        t1.FStatus as Status,case when isnull(t1.FGROUPID,0)=0 then '否' else '是' end as IsGroup,t1.FGROUPID as GroupId,t11.FNAME as PostStationName,
                        t1.FSALERID as SalerId,t8.FName as SalerName ,t1.FPAYMENTMETHOD PaymentMethod,t1.FVALUEADDEDSERVICES ValueAddedServices,t1.FEXPRESSBAG ExpressBag,
                        t1.FWOVENBAGS WovenBags,t1.FCARTONS Cartons,t1.FIsInsurance IsInsurance,t13.FINSIDENO InsideNO,t6.FBillingMethod BillingMethod,
                        t2.FACTUALPAYMENT ActualPayment,t2.FCOUPON as Coupon,t12.FName as PortName,t1.FStorageDate StorageDate,CONVERT(nvarchar,t2.FCREATEDATE,20) FeeCreateDate
                        from T_SAL_WAYBILL t1 left join T_SAL_WAYBILL_FEE t2 on t1.FID=t2.FWAYBILLID 
                        left join T_BD_SUPPORTINFO t3 on t1.FSHIPPINGMETHODID=t3.FID
                        left join T_BD_CUSTOMER t4 on t2.FCUSTOMERID=t4.FID 
                        left join V_BD_CustomerBalance ct on t2.FCUSTOMERID=ct.Id
                        left join T_BD_SHIPPINGCHANNEL t6 on t1.FSHIPPINGCHANNELID=t6.FID
                        left join T_BD_COMPANY t7 on t1.FCOMPANYID=t7.FID
                        left join T_BD_STAFF t8 on t1.FSALERID=t8.FID
                        left join T_SAL_GROUP t11 on t11.FID=t1.FGROUPID
                        left join T_BD_SUPPORTINFO t12 on t1.FPortId=t12.FID
                        left join T_SAL_WAYBILL_STATISTICS t13 on t1.FID=t13.FWAYBILLID
                        where  {searchCondition}  and t1.FStatus in ('待出货','部分出货','已出货','待转大包','已转大包')   --and (t1.FCOMBINENO is null or t1.FCOMBINENO='')
                        and isnull(t1.FGROUPID,0)=0
                        order by t2.FCREATEDATE desc, t1.FId desc;";
                    }
                    else
                    {
                        // In the view branch the agent restriction can use the view's own column
                        // names.
                        if (!string.IsNullOrWhiteSpace(v_WayBillModel.FormNO) && v_WayBillModel.FormNO.ToUpper().Contains("DL_"))
                        {
                            // Keeps only agent customers whose waybill already has a fee record.
                            searchCondition += $@" and IsAgent = '是' and Isnull(FeeId,0)>0";
                        }
                        //查询列表
                        sql = $@"select a.Id,a.Number,a.FeeCustomerNumber as CustomerNumber,a.FeeCustomerName as CustomerName,a.QTY,a.Weight,CombineNO,a.FeeCustomerId as CustomerId,a.GroupId,ActualDeclaredValue
                                                ,a.Volume,a.GoodsName,DeliveryCompanyId, IsPayment_D,a.StorageDate,a.PortName,a.BillingMethod
                                                ,ShippingMethodNumber,ShippingMethodName,ShippingMethodId,a.GoodsNatureName,a.Status,a.Remarks,a.BillRemarks
                                                ,a.GoodsNatureId,IsCombine,a.CreateDate,ShippingChannelId,ShippingChannelNumber,ShippingChannelName
                                                ,WriteOffStatus,WriteOffAmount,Freight,Tax,ExtrasAmount,PrintFormatId,PrintFormatName,a.FeeId
                                                ,DeliveryCharge,PackingCharge,SpecialOperationFee,PayCharge,TotalAmount,ChannelRemark,ChannelSupplierRemark                                                            
                                                ,CustomerVolume,UnitPrice,PreferentialAmount,ChargeVolume,a.TrackNo,a.CostFreight,ChannelSupplierId 
                                                ,Postcode,Address,Tel,a.Marks,Consignees,a.PortId ,a.SalerName,a.SalerId,OrderType,e.InsideNO,a.CustomsClearanceFee
                                                ,isnull(f.ExpressBill,0) as ExpressBill,a.PackedDate,a.DeliveryDate,e.EstimatedArrivalDate,CustNumer,ExpressQTY
                                                ,a.ShipmentId ,InsuranceCost,FumigationCost,a.IsComplete,PickerName,a.CompanyName
                                                ,a.PortName,a.DestinationPortName,a.ShipmentName,a.ShipmentPortName,ConfirmWeight,ConfirmVolume,IsUnpack,PaymentStatus
                                                ,a.PaymentMethod  ,a.ValueAddedServices,a.ExpressBag,a.WovenBags,a.Cartons,a.IsInsurance
                                                ,case when isnull(a.GROUPID,0)=0 then '否' else '是' end as IsGroup,GroupId, PostStationName
                                                ,Coupon,ActualPayment,f.PaidAmount,FeeCreateDate
                                                from V_SAL_WayBill_Fee  a 
                                                left join V_BD_Channel_supplier b on a.ChannelSupplierId=b.Id
                                                left join (select FWAYBILLID,FEstimatedArrivalDate EstimatedArrivalDate,FInsideNO InsideNO from  T_SAL_WAYBILL_STATISTICS) e on a.Id=e.FWAYBILLID
                                                left join (select count(FEXPRESSID) as ExpressBill,FWAYBILLID as BillId,sum(b.FPCS) as ExpressQTY,sum(isnull(FPaidAmount,0)) as PaidAmount from T_SAL_WayBill_E a 
                                                left join T_SAL_DeliveryExpress b  on a.FEXPRESSID=b.FId group by FWAYBILLID) f on f.BillId=a.Id  
                                                where  {searchCondition}  and Status in ('待出货','部分出货','已出货','待转大包','已转大包')
                                                 and isnull(GroupId,0)=0  -- and (a.COMBINENO is null or a.COMBINENO='')
                                                order by a.FeeCreateDate desc,a.Id desc,e.InsideNO;"
                                                ;//和前面的页面关联为A表
                    }
                    // Agent forms swap the fee source after the SQL is built. Only the first
                    // matching name is targeted in each branch.
                    if (!string.IsNullOrWhiteSpace(v_WayBillModel.FormNO) && v_WayBillModel.FormNO.ToUpper().Contains("DL_"))
                    {
                        if (v_WayBillModel.FormNO.ToUpper().Contains("DFK"))
                        {
                            // The DFK query joins the fee table directly, so that table name is
                            // swapped.
                            sql = sql.Replace("T_SAL_WAYBILL_FEE", "T_SAL_WayBill_Fee_A");
                        }
                        else
                        {
                            // The view query reads the fee view, so that view name is swapped.
                            sql = sql.Replace("V_SAL_WayBill_Fee", "V_SAL_WayBill_Fee_A");
                        }
                    }
                    // Dapper binds @Id, @Keywords and any parameters added by the helpers from the
                    // model's properties.
                    result = connection.Query<V_WayBillModel>(sql, v_WayBillModel).ToList();
                }

            }
            catch (Exception ex)
            {
                // Errors from building or running the query reach the caller from here.
                throw ex;
            }
            return result;
        }
    }
}
