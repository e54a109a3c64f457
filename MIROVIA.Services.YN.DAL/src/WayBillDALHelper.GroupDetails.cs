/*
 * Data-access helpers for waybills that read SQL Server through Dapper and a shared SqlHelper. One
 * copies volume rows from every waybill sharing a combine number into new receiving records. One
 * loads a single waybill header together with its child collections. Two build filtered lists: one
 * of waybills still awaiting payment, and one paged list for a mobile view. The list methods build
 * a WHERE clause from search helpers and then pass the same model to Dapper as the parameter
 * object, so any @Name in the clause binds to a model property.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Dapper;
using MIROVIA.Services.YN.DAL.ToolClass;
using MIROVIA.Services.YN.Library;
using MIROVIA.Services.YN.Model;

namespace MIROVIA.Services.YN.DAL
{
    public partial class WayBillDALHelper
    {


        /// <summary>
        /// Copies the volume rows of every waybill whose combine number equals Id, passing each row
        /// to WayBillReceiving together with userSession. A blank Id throws. If no waybill in the
        /// group has volume rows, the method returns without doing anything.
        /// </summary>
        public static void AddWayBillVolumeByMainId(string Id, UserSession userSession =null)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(Id))
                {
                    throw new Exception("请传入收货单号");
                }
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // The combine number is placed straight into the SQL text, with single quotes
                    // doubled. The inner select finds each waybill carrying that combine number.
                    // The outer select returns all of their volume rows.
                    string sql = string.Format(@"select * from T_SAL_WAYBILL_V where FWayBillId in (
                                                            select fid from T_SAL_WAYBILL where fCOMBINENO ='"+Id.Replace("'", "''")+"');");

                    // This query runs through SqlHelper and not through the local conn.
                    DataTable dt = SqlHelper.Query(sql).Tables[0];
                    if (dt == null || dt.Rows.Count==0)
                    {
                        return ;
                    }

                    foreach (DataRow dr in dt.Rows)
                    {
                       // Each row is forwarded under WayBillId = Id converted to a long, so the
                       // combine number itself becomes the target id. Dimensions, weight and
                       // quantity come from the row. CreaterId is the row's original creator when
                       // no session is supplied, otherwise the session user.
                       WayBillReceiving(new WayBillVolumeModel() {
                            WayBillId = StringHelper.ToLong(Id),
                            IsFullVolume = StringHelper.ToStr(dr["FIsFullVolume"], ""),
                            Length = dr["FLength"].ToDecimal(),
                            Width = dr["FWidth"].ToDecimal(),
                            Height = dr["FHeight"].ToDecimal(),
                            Volume=dr["FVolume"].ToDecimal(),
                            Weight=dr["FWeight"].ToDecimal(),
                            UnitWeight=dr["FUnitWeight"].ToDecimal(),
                            QTY=StringHelper.ToInt32(dr["FQTY"]),
                            CreaterId=userSession==null? StringHelper.ToLong(dr["FCreaterId"]):userSession.UserId
                        }, userSession);
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }


        public static V_WayBillModel QueryGroupWayBillDetailById(string Id)
        {
            V_WayBillModel v_WayBillModel = new V_WayBillModel();
            try
            {
                if (string.IsNullOrWhiteSpace(Id))
                {
                    throw new Exception("请传入收货单号");
                }
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // The header select joins several derived tables. Container inside numbers are
                    // joined into one comma list per bill: STUFF strips the leading comma from the
                    // FOR XML PATH output, so containers C1 and C2 give "C1,C2". Loading and
                    // arrival dates come from the highest container id. ExpressQTY sums parcel
                    // pieces, and ImageCount counts image rows. OtherTotalCost is special
                    // operation + delivery + insurance + fumigation minus the preferential amount.
                    // WriteOffStatus is mapped to a display label, with any other value falling to
                    // the last label.
                    string sql = string.Format(@"select a.ISSHOWVLOUNM,a.Id,a.Number,CustomerNumber,a.CustomerName,a.QTY,a.Weight,CombineNO,CustomerId,IsSeparateCustomsClearance
                                                ,a.Volume,a.GoodsName,ShippingMethodNumber,ShippingMethodName,ShippingMethodId,a.GoodsNatureName,a.Status,a.Remarks
                                                ,a.GoodsNatureId,IsCombine,a.CreateDate,ShippingChannelId,ShippingChannelNumber,ShippingChannelName
                                                ,case WriteOffStatus when '部分' then '部分付款' when '完全' then '已结清' else '未付款'  end as WriteOffStatus
                                                ,WriteOffAmount,Freight,Tax,ExtrasAmount,PrintFormatId,PrintFormatName,a.ShipmentId ,LoadingDate ,a.PortName,BillRemarks
                                                ,DeliveryCharge,PackingCharge,SpecialOperationFee,PayCharge,TotalAmount,ChannelRemark,ChannelSupplierRemark,StorageDate 
                                                ,(SpecialOperationFee+DeliveryCharge+InsuranceCost+FumigationCost-a.PreferentialAmount) as OtherTotalCost,a.FeeId
                                                ,CustomerVolume,UnitPrice,PreferentialAmount,ChargeVolume,a.TrackNo,a.CostFreight,ChannelSupplierId ,CustNumer
                                                ,Postcode,Address,Tel,a.Marks,Consignees,a.PortId ,a.SalerName,a.SalerId,OrderType,a.PsRemarks ,InsideNO,EstimatedArrivalDate
                                                ,InsuranceCost,FumigationCost, ShipmentPortId, ClearanceWay, CabinetType,ExpressQTY,IsUnpack,i.ImageCount,a.IsCopy,a.FeeId
                                                , IsFumigation, IsInsurance, DestinationPortId,a.IsComplete,a.ConfirmWeight,a.ConfirmVolume,a.ActualDeclaredValue,a.UEN,a.UCompanyName 
                                                ,a.PaymentMethod  ,a.ValueAddedServices,a.ExpressBag,a.WovenBags,a.Cartons,PaymentDate,a.State as State, a.City as City,a.Area, a.CUSTREMARKS
                                                ,a.PostStationName,a.KOLName,a.LineFeature,a.TimeLiness,GroupId,ActualPayment,Coupon,t6.FBillingMethod BillingMethod,a.EndDeliveryName
                                                ,EndDeliveryEnName,ShippingChannelEName
                                                from V_SAL_WayBill a left join V_BD_Channel_supplier b on a.ChannelSupplierId=b.Id  
                                                left join (select t3.BillId, max(ContainerId) as ContainerId, STUFF((select ',' + t2.InsideNO from V_SAL_ContrainerEntry t1
                                                left join V_SAL_Container t2 on t1.ContainerId = t2.Id where t1.BillId = t3.BillId for xml path('')),1,1,'') as InsideNO
                                                from V_SAL_ContrainerEntry t3 group by t3.BillId ) e on a.Id = e.BillId
                                                left join(select Id, EstimatedArrivalDate,LoadingDate from  V_SAL_Container) d on d.id = e.ContainerId
                                                left join (select count(FEXPRESSID) as ExpressBill,FWAYBILLID as BillId,sum(b.FPCS) as ExpressQTY from T_SAL_WayBill_E a 
                                                left join T_SAL_DeliveryExpress b  on a.FEXPRESSID=b.FId group by FWAYBILLID) f on f.BillId=a.Id
                                                left join  (select FWAYBILLID, count (*) as ImageCount from  T_SAL_WAYBILL_I group by FWAYBILLID) i on i.FWAYBILLID=a.Id
                                                left join T_BD_SHIPPINGCHANNEL t6 on a.SHIPPINGCHANNELID=t6.FID
                                                where  a.Id=@Id  order by a.Id desc;");

                   // `?? new V_WayBillModel()` keeps the model non-null, so the collection
                   // assignments at the end cannot throw when no header row matches.
                   v_WayBillModel = conn.QueryFirstOrDefault<V_WayBillModel>(sql, new { Id = Id }) ?? new V_WayBillModel();

                   // The volume rows are left-joined to T_SAL_WAYBILL on FWAYBILLNUMBER compared
                   // with the waybill id converted to text. This pulls in the marks and creation
                   // date of the waybill that each volume row refers to. Rows with no match keep
                   // null for those two fields.
                   sql = string.Format(@"select a.FID as Id,a.FLENGTH as Length,a.FWIDTH as Width,a.FHEIGHT as Height,a.FVOLUME as Volume, Convert(nvarchar,a.FCREATEDATE,20) as CreateDate
                                        ,a.FWEIGHT as Weight,a.FQTY as QTY,a.FISFULLVOLUME as IsFullVolume,a.FBATCHNO as BatchNo,a.FEXPRESSNUMBER as ExpressNumber,a.FWAYBILLNUMBER as WayBillNumber
                                        ,a.FEXPRESSCOMPANY as ExpressCompany,b.FMARKS AS Marks,Convert(nvarchar,b.FCREATEDATE,20) as WaybillCreateDate ,FUNITWEIGHT UnitWeight
                                        from T_SAL_WAYBILL_V a left join T_SAL_WAYBILL b on  a.FWAYBILLNUMBER=CONVERT(varchar(20), b.FId) where FWAYBILLID=@Id;");

                    List<WayBillVolumeModel> list = conn.Query<WayBillVolumeModel>(sql, new { Id = Id }).ToList();

                    // Declaration lines of the waybill, each with its currency name looked up from
                    // T_BD_CURRENCY.
                    sql = string.Format(@"select a.FID as Id,FDECLARENAME as DeclareName,FQTY as QTY,FPRICE as Price,FAMOUNT as Amount, FCURRENCYID as CurrencyId,
                                            b.FNAME as CurrencyName,FEXCHANGERATE as ExchangeRate,FDECLAREENNAME as DeclareEnName,FOUTQTY as OutQTY
                                            from T_SAL_WAYBILL_D a left join T_BD_CURRENCY b on a.FCURRENCYID=b.FID
                                            where FWAYBILLID=@Id;");

                    List<WayBillDeclareModel> declareList = conn.Query<WayBillDeclareModel>(sql, new { Id = Id }).ToList();

                    // Express parcels are linked through T_SAL_WAYBILL_E by inner joins, so a link
                    // row without a parcel is dropped. ShelfNO gets a prefix when the express type
                    // equals one specific value. Volume and weight are summed per parcel from
                    // T_SAL_DELIVERYEXPRESS_V. ImageId is the highest image id of the parcel.
                    sql = string.Format(@"select t1.FID as WayBillId,t3.FEXPRESSNO as ExpressNO,Convert(varchar,t1.FCREATEDATE,120) as CreateDate,
                                             Convert(varchar,t3.FStorageDate,120) as StorageDate,t3.FRemarks as Remarks,t3.FGOODSNAME GoodsName,
                                            case t3.FEXPRESSTYPE when '大件货' then '大' else '' end +t3.FSHELFNO as ShelfNO ,t3.FStatus as Status,t3.FID as ExpressId ,
                                            t3.FMarks as ShippingMarksNumber ,t3.FBatchNumber as BatchNumber,t3.FExpressCompany as ExpressCompany,FPCS as PCS
                                             ,t4.Volume,t4.Weight,  t5.ImageId  from T_SAL_WAYBILL t1 
                                                        inner join T_SAL_WAYBILL_E t2 on t1.FID=t2.FWAYBILLID
                                                        inner join T_SAL_DELIVERYEXPRESS t3 on t2.FEXPRESSID=t3.FID
                        left join (select FEXPRESSID,sum(FVolume) as Volume,sum(FWeight) as Weight from T_SAL_DELIVERYEXPRESS_V group BY FEXPRESSID) t4 on t4.FEXPRESSID=t3.FId
                        left join (select FEXPRESSID, max(FID) as ImageId from T_SAL_DELIVERYEXPRESS_I group by FEXPRESSID) as t5 on t3.FId=t5.FEXPRESSID                                 
                                                        where t1.FID=@Id order by t3.FID desc;");

                    List<WayBillExpressModel> expressList = conn.Query<WayBillExpressModel>(sql, new { Id = Id }).ToList();

                    // Container load rows are first grouped by container and waybill, with null
                    // quantities, volumes and weights counted as 0 in the sums. They are then
                    // joined to the container view for its numbers and dates.
                    sql = string.Format(@"select FWAYBILLID as WayBillId,ExternalNO,TitleNO,InsideNO,EstimatedArrivalDate,ExpectedDeliveryDate,LoadingDate,
                                            a.QTY,a.Volume,a.Weight from 
                                            (select FWAYBILLID,FCONTAINERID,sum(isnull(FQTY,0)) as QTY,sum(isnull(FVOLUME,0)) as Volume,sum(isnull(FWEIGHT,0)) as Weight
                                            from  T_SAL_CONTAINER_W group by FCONTAINERID,FWAYBILLID) a left join V_SAL_Container b on a.FCONTAINERID=b.Id
                                            
                                            where FWAYBILLID=@Id;");
                    List<WayBillContainerModel> containerList = conn.Query<WayBillContainerModel>(sql, new { Id = Id }).ToList();


                    // A second volume list, read from T_SAL_WAYBILL_CV, kept apart from the
                    // regular volume rows and returned as CVolumeCollection.
                    sql = string.Format(@"select FID as Id,FLENGTH as Length,FWIDTH as Width,FHEIGHT as Height,FVOLUME as Volume, Convert(nvarchar,FCREATEDATE,20) as CreateDate
                                                                ,FWEIGHT as Weight,FQTY as QTY,FISFULLVOLUME as IsFullVolume,
                                                                FEXPRESSNUMBER as ExpressNumber,FWAYBILLNUMBER as WayBillNumber
                                                                from T_SAL_WAYBILL_CV where FWAYBILLID=@Id;");
                    List<WayBillVolumeModel> Cvolumelist = conn.Query<WayBillVolumeModel>(sql, new { Id = Id }).ToList();

                    // Expense lines with their fee type name from T_BD_SUPPORTINFO and their
                    // currency name from T_BD_CURRENCY.
                    sql= string.Format(@"select t1.FID as Id,FFEETYPEID as FeeTypeId,t2.FNAME as FeeTypeName, t1.FCURRENCYID as CurrencyId,t1.FWAYBILLID as WayBillId
                                                                ,FPAYMENTMETHOD as PaymentMethod,FAMOUNT as Amount,FEXCHANGERATE as ExchangeRate,t3.FNAME as CurrencyName
                                                                from T_BD_EXPENSE t1 left join T_BD_SUPPORTINFO t2 on t1.FFEETYPEID=t2.FID
                                                                left join T_BD_CURRENCY t3 on t1.FCURRENCYID=t3.FID where FWAYBILLID=@Id;");
                    List<WayBillExpenseDetailsModel> FeeCollection = conn.Query<WayBillExpenseDetailsModel>(sql, new { Id = Id }).ToList();

                    // The child lists are attached only after every query has succeeded. Any
                    // failure on the way propagates, and no partly filled model is returned.
                    v_WayBillModel.DeclareCollection = declareList;
                    v_WayBillModel.VolumeCollection = list;
                    v_WayBillModel.CVolumeCollection = Cvolumelist;
                    v_WayBillModel.ExpressCollection = expressList;
                    v_WayBillModel.ContainerCollection = containerList;
                    v_WayBillModel.FeeCollection = FeeCollection;

                }
            }catch (Exception ex)
            {
                throw ex;
            }
            return v_WayBillModel;
        }


        /// <summary>
        /// Returns waybills that still have money outstanding, filtered by the search model. The
        /// base query keeps rows whose WriteOffAmount is below TotalAmount and whose WriteOffStatus
        /// is empty, null, or equal to the partial value.
        /// </summary>
        public static List<V_WayBillModel> QueryWayBillPayment(V_WayBillModel v_WayBillModel)
        {
            List<V_WayBillModel> lst = new List<V_WayBillModel>();
            try
            {
                // GetSearchFormate turns the model into either a primary key marker (PKField) or a
                // ready-made condition fragment (QueryField). A primary key takes precedence, and
                // the fragment is ignored in that case.
                var queryFormat = CommonFunctionHelper.GetSearchFormate(v_WayBillModel);
                string sqlWhere = " 1=1 ";

                if (!string.IsNullOrWhiteSpace(queryFormat.PKField))
                {
                    // @Id binds to the model's Id property, because the whole model is passed as
                    // the Dapper parameter object below.
                    sqlWhere += string.Format(" and a.Id=@Id");
                }
                else if (!string.IsNullOrWhiteSpace(queryFormat.QueryField))
                    sqlWhere += " and a." + queryFormat.QueryField;

                // The helper receives sqlWhere by ref and may extend it with conditions derived
                // from FormNO, so it must run before the clause is formatted into the SQL.
                CommonFunctionDALHelper.GetDefaultProcessStatus(v_WayBillModel.FormNO, ref sqlWhere);

                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // The built clause fills {0} after the fixed outstanding-payment conditions. A
                    // bill linked to several containers can appear once per container, because the
                    // container entry subquery groups by both BillId and ContainerId.
                    string sql = string.Format(@" select a.Id,a.Number,CustomerNumber,CustomerName,QTY,Weight,CombineNO,CustomerId
                                                    ,Volume,GoodsName,ShippingMethodNumber,ShippingMethodName,ShippingMethodId,a.GoodsNatureName,Status,a.Remarks
                                                    ,a.GoodsNatureId,IsCombine,a.CreateDate,ShippingChannelId,ShippingChannelNumber,ShippingChannelName
                                                    ,WriteOffStatus,WriteOffAmount,Freight,Tax,ExtrasAmount,PrintFormatId,PrintFormatName,c.Name as PortName
                                                    ,DeliveryCharge,PackingCharge,SpecialOperationFee,PayCharge,TotalAmount,ChannelRemark,ChannelSupplierRemark,ChannelSupplierId                                                             
                                                    ,CustomerVolume,UnitPrice,PreferentialAmount,ChargeVolume,a.TrackNo,a.CostFreight,a.FeeId
                                                    ,Postcode,Address,Tel,Marks,Consignees,a.PortId ,a.SalerName,a.SalerId,InsideNO,PackedDate
                                                    from V_SAL_WayBill a left join V_BD_Channel_supplier b on a.ChannelSupplierId=b.Id  
                                                    left join V_BD_SupportInfo c on a.PortId=c.Id 
                                                    left join (select BillId,ContainerId from V_SAL_ContrainerEntry group by BillId,ContainerId) d on d.BillId=a.Id 
	                                                left join (select Id,InsideNO,LoadingDate from  V_SAL_Container) e on d.ContainerId=e.Id
                                                    where  WriteOffAmount<TOTALAMOUNT  and (isnull(WRITEOFFSTATUS,'')='' or isnull(WRITEOFFSTATUS,'部分')='部分')
                                                    and {0}  order by Id desc;", sqlWhere);

                    lst = conn.Query<V_WayBillModel>(sql, v_WayBillModel).ToList();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return lst;
        }


        /// <summary>
        /// Returns one page of waybills for the mobile view and writes the total number of matching
        /// joined rows into iCount. Filters are assembled in order: date ranges, search-model
        /// fields, the status list, keywords, then process status. Column names are then rewritten
        /// from view style to base-table style before the count and page queries run.
        /// </summary>
        public static List<V_WayBillModel> QueryWayBillbyH5New(V_WayBillModel v_WayBillModel, ref int iCount)
        {
            List<V_WayBillModel> lst = new List<V_WayBillModel>();
            try
            {
                string status = "";
                // A non-empty Status is kept as a list filter only when FormNO contains "SY"
                // (compared case-insensitively). In every case Status is cleared on the model, so
                // it does not travel on into GetSearchFormate or the query parameters.
                // v_WayBillModel is used without a null check from the next condition on, so it
                // must not be null.
                if (v_WayBillModel != null && !string.IsNullOrWhiteSpace(v_WayBillModel.Status))
                {
                    if (v_WayBillModel.FormNO != null && v_WayBillModel.FormNO.ToUpper().Contains("SY"))
                    {
                        status = v_WayBillModel.Status;
                    }
                    v_WayBillModel.Status = null;
                }
                string sWhere = " 1=1 ";
                if (!string.IsNullOrWhiteSpace(v_WayBillModel.ShBegEndDate))
                {
                    // Range strings must have the form "start - end". Without the " - " separator,
                    // arrDate[1] throws. DATEDIFF(dd, column, start) <= 0 keeps rows on or after
                    // the start day, and DATEDIFF(dd, column, end) >= 0 keeps rows on or before
                    // the end day. The range field is then cleared on the model.
                    var arrDate = v_WayBillModel.ShBegEndDate.Split(new string[] { " - " }, StringSplitOptions.None);
                    sWhere += string.Format(" and DATEDIFF(dd,t1.FStorageDate,'{0}')<=0 and DATEDIFF(dd,t1.FStorageDate,'{1}')>=0 ", arrDate[0].Replace("'", "''"), arrDate[1].Replace("'", "''"));
                    v_WayBillModel.ShBegEndDate = null;
                }
                if (!string.IsNullOrWhiteSpace(v_WayBillModel.CyBegEndDate))
                {
                    // Same range rule applied to the container loading date.
                    var arrDate = v_WayBillModel.CyBegEndDate.Split(new string[] { " - " }, StringSplitOptions.None);
                    sWhere += string.Format(" and DATEDIFF(dd,sc.FLOADINGDATE,'{0}')<=0 and DATEDIFF(dd,sc.FLOADINGDATE,'{1}')>=0 ", arrDate[0].Replace("'", "''"), arrDate[1].Replace("'", "''"));
                    v_WayBillModel.CyBegEndDate = null;
                }
                if (!string.IsNullOrWhiteSpace(v_WayBillModel.QsBegEndDate))
                {
                    // Same range rule applied to the sign-for date.
                    var arrDate = v_WayBillModel.QsBegEndDate.Split(new string[] { " - " }, StringSplitOptions.None);
                    sWhere += string.Format(" and DATEDIFF(dd,t1.FSIGNFORDATE,'{0}')<=0 and DATEDIFF(dd,t1.FSIGNFORDATE,'{1}')>=0 ", arrDate[0].Replace("'", "''"), arrDate[1].Replace("'", "''"));
                    v_WayBillModel.QsBegEndDate = null;
                }
                var queryFormat = CommonFunctionHelper.GetSearchFormate(v_WayBillModel);

                if (!string.IsNullOrWhiteSpace(queryFormat.PKField))
                {
                    sWhere += string.Format(" and t1.FID=@Id");
                }
                else if (!string.IsNullOrWhiteSpace(queryFormat.QueryField))
                    sWhere += " and a." + queryFormat.QueryField.Replace("and ", " and a.");

                if (!string.IsNullOrWhiteSpace(status))
                {
                    // A comma list becomes a quoted IN list, so "A,B" turns into ('A','B'), after
                    // single quotes are doubled.
                    sWhere += string.Format(" and a.Status in ('{0}') ", status.Replace("'", "''").Replace(",", "','"));
                }
                if (!string.IsNullOrWhiteSpace(v_WayBillModel.Keywords))
                {
                    // Keyword matching has two parts. An exact express number match on a parcel
                    // linked to the waybill. Or a contains match on the waybill number, or an
                    // ends-with match on contacts or marks, since only a leading % is added for
                    // those two. The keyword binds as @Keywords from the model.
                    sWhere += @"and (t1.FId in (SELECT FWAYBILLID FROM T_SAL_WAYBILL_E a1 left join T_SAL_DELIVERYEXPRESS a2 on a1.FEXPRESSID=a2.FID
                                where FEXPRESSNO = @Keywords) or (t1.FNumber like '%' + @Keywords + '%' or t1.FCONTACTS like '%' + @Keywords or t1.FMarks like '%' + @Keywords )) ";
                }
                CommonFunctionDALHelper.GetDefaultProcessStatus(v_WayBillModel.FormNO, ref sWhere);
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // Order matters here. The specific mappings must run before the general "a."
                    // to "t1.F" replacement. Otherwise a.ShippingChannelName would become
                    // t1.FShippingChannelName and not t6.FNAME. The general rewrite maps, for
                    // example, a.Number to t1.FNumber.
                    sWhere= sWhere.Replace("a.ShippingChannelName","t6.FNAME");
                    sWhere = sWhere.Replace("a.ShippingChannelNumber", "t6.FNUMBER");
                    sWhere = sWhere.Replace("a.CustomerName", "t2.FName"); 
                    sWhere = sWhere.Replace("and Status", "and t1.FStatus");
                    sWhere = sWhere.Replace("and (Status", "and (t1.FStatus");
                    sWhere = sWhere.Replace("FPortId", "t1.FPortId");
                    sWhere = sWhere.Replace("a.", "t1.F");
                    string sql = string.Format(@"select t2.FISSHOWVLOUNM ISSHOWVLOUNM,t1.FID as Id,t1.FNUMBER as Number,t2.FNumber as CustomerNumber,t1.FMARKS Marks,t1.FEXPRESSNO ExpressNo
                    ,t2.FName as CustomerName,t1.FVOLUME as Volume,t1.FGOODSNAME as GoodsName,t1.FQTY as QTY,t1.FWEIGHT as Weight,t1.FCUSTOMERID as CustomerId
					,t1.FSTATUS as Status ,t1.FREMARKS as Remarks,CONVERT(nvarchar,t1.FCREATEDATE,20) as CreateDate,t1.FCustomerId CustomerId
                    ,t1.FSHIPPINGCHANNELID as ShippingChannelId,t6.FNUMBER as ShippingChannelNumber,CONVERT(nvarchar,sc.FLOADINGDATE,23) as LoadingDate
                    ,t6.FNAME as ShippingChannelName,t6.FENAME as ShippingChannelEName,CONVERT(nvarchar,t1.FStorageDate,20) as StorageDate
					,t1.FPostcode as Postcode, t1.FAddress as Address,t1.FTEL as Tel,t1.FMARKS as Marks,t1.FCONTACTS as Contacts,t1.FPORTID as PortId 
					,t1.FSALERID as SalerId,t8.FName as SalerName,sc.FInsideNO as InsideNO,CONVERT(nvarchar,t1.FDELIVERYDATE,20) as DeliveryDate
					,sc.FEstimatedArrivalDate as EstimatedArrivalDate,t10.FNAME AS PortName,CONVERT(nvarchar,t1.FSIGNFORDATE,20) SignForDate
					,bw.FNAME StockName,bw.FENAME StockEnName,Convert(nvarchar,t1.FARRIVALENDSTOCKDATE,20) ArrivalEndStockDate,f.Picture
                    ,t1.FINVOICENO InvoiceNo
                    from T_SAL_WAYBILL t1
                    left join T_BD_SUPPORTINFO t6 on t1.FSHIPPINGCHANNELID=t6.FID
                    left join T_BD_STAFF t8 on t1.FSALERID=t8.FID
                    left join T_BD_SUPPORTINFO t10 on t1.FPORTID=t10.FID
                    left join T_BD_CUSTOMER t2 on t1.FCUSTOMERID=t2.FId
                    left join T_BD_COMPANY t14 on t1.FCOMPANYID=t14.FID
                    left join T_SAL_WAYBILL_STATISTICS e on t1.FId=e.FWAYBILLID 
					left join T_SAL_CONTAINER_W scw on scw.FWAYBILLID=t1.FID
					left join T_SAL_CONTAINER sc on sc.FId=scw.FCONTAINERID
					left join T_BD_WAREHOUSE bw on t1.FSTOCKID=bw.FID
                    left join (select t3.FTABLEDATAID,  
                        STUFF((select ',' + f.FFILEURL from  T_BD_FILE f where f.FTABLEDATAID=t3.FTABLEDATAID  for xml path('')),1,1,'') as Picture
                                                from T_BD_FILE t3 where FFORTABLE='T_SAL_WAYBILL' and FTYPE='WAYBILL' group by t3.FTABLEDATAID) f on f.FTABLEDATAID=t1.FID
                    where   {0} ", sWhere);
                    // The count query reuses everything from the first lowercase "from" onward. It
                    // therefore counts the same joined rows as the page query, including one row
                    // per container link. It is built before ORDER BY and OFFSET are appended, so
                    // it counts every match and not just one page.
                    string getTotalSql = string.Format(@"select count(1) as Id " + sql.Substring(sql.IndexOf("from")));

                    iCount = conn.QueryFirstOrDefault<int>(getTotalSql, v_WayBillModel);

                    // OFFSET is limit × (page − 1): with limit 20 and page 3, rows 41 to 60 are
                    // returned. The trailing space after the WHERE clause keeps "order by"
                    // separated from the last condition.
                    sql += string.Format(@"order by t1.FID desc  OFFSET {0} ROWS FETCH NEXT {1} ROWS ONLY "
                        , v_WayBillModel.limit * (v_WayBillModel.page - 1), v_WayBillModel.limit);

                    // The model is passed again as the parameter object, so @Id and @Keywords bind
                    // from its properties.
                    lst = conn.Query<V_WayBillModel>(sql, v_WayBillModel).ToList();

                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return lst;
        }
    }
}
