-- 900_views.sql: the views the code selects from. Each view is its base table with the column names the code
-- spells (Id, Number, CustomerName, ...): F-columns of the base row, display names joined through the keys,
-- and, for the views the code filters with GetSearchFormate(model).QueryField, the model properties that have
-- such a source. A column the code names that has no source of its own is a column of the base table.

-- V_SAL_WayBill: one row per T_SAL_WAYBILL row; names through the keys (customer, staff, company, support info, ...)
-- left join T_SAL_WAYBILL_FEE f on f.FWAYBILLID = a.FID; left join T_SAL_WAYBILL_STATISTICS st on st.FWAYBILLID = a.FID
create view V_SAL_WayBill as
select
    a.FID as Id,
    a.FMARKS as Marks,
    a.FADDRESS as Address,
    a.FTEL as Tel,
    a.FPOSTCODE as Postcode,
    a.FCONSIGNEES as Consignees,
    j1.FNAME as CustomerName,
    a.FGOODSNAME as GoodsName,
    a.FREMARKS as Remarks,
    a.FNUMBER as Number,
    a.FSTORAGEDATE as StorageDate,
    j2.FNAME as SalerName,
    j3.FNAME as GoodsNatureName,
    a.FCREATEDATE as CreateDate,
    a.FISSEPARATECUSTOMSCLEARANCE as IsSeparateCustomsClearance,
    a.FQTY as QTY,
    a.FPSREMARKS as PsRemarks,
    a.FPORTID as PortId,
    a.FCOMPANYID as CompanyId,
    a.FSHIPPINGMETHODID as ShippingMethodId,
    a.FGOODSNATUREID as GoodsNatureId,
    a.FTRACKNO as TrackNo,
    a.FORDERTYPE as OrderType,
    a.FSALERID as SalerId,
    f.FID as FeeId,
    a.FCHANNELSUPPLIERID as ChannelSupplierId,
    a.FCUSTOMERID as CustomerId,
    f.FUNITPRICE as UnitPrice,
    a.FVOLUME as Volume,
    a.FWEIGHT as Weight,
    f.FCHARGEVOLUME as ChargeVolume,
    a.FSHIPPINGCHANNELID as ShippingChannelId,
    j4.FNAME as ShippingMethodName,
    a.FSTATE as State,
    f.FFREIGHT as Freight,
    f.FTAX as Tax,
    f.FCUSTOMSCLEARANCEFEE as CustomsClearanceFee,
    f.FEXTRASAMOUNT as ExtrasAmount,
    f.FWRITEOFFSTATUS as WriteOffStatus,
    f.FTOTALAMOUNT as TotalAmount,
    a.FCONFIRMVOLUME as ConfirmVolume,
    f.FPAYCHARGE as PayCharge,
    j1.FNUMBER as CustomerNumber,
    j1.FISSHOWVLOUNM as ISSHOWVLOUNM,
    a.FSTATUS as Status,
    a.FSHIPMENTID as ShipmentId,
    j5.FNAME as PortName,
    f.FPREFERENTIALAMOUNT as PreferentialAmount,
    f.FCOSTFREIGHT as CostFreight,
    a.FISCOPY as IsCopy,
    a.FISCOMPLETE as IsComplete,
    a.FCONFIRMWEIGHT as ConfirmWeight,
    a.FACTUALDECLAREDVALUE as ActualDeclaredValue,
    j6.FCOMPANYCODE as UEN,
    j6.FCOMPANYNAME as UCompanyName,
    a.FPAYMENTMETHOD as PaymentMethod,
    a.FVALUEADDEDSERVICES as ValueAddedServices,
    a.FEXPRESSBAG as ExpressBag,
    a.FWOVENBAGS as WovenBags,
    a.FCARTONS as Cartons,
    a.FCITY as City,
    a.FAREA as Area,
    a.FCUSTREMARKS as CUSTREMARKS,
    j7.FNAME as PostStationName,
    j1.FKOL as KOLName,
    j8.FNAME as LineFeature,
    j8.FCODE as TimeLiness,
    j9.FNAME as EndDeliveryName,
    a.FGROUPID as GroupId,
    f.FPAYMENTSTATUS as PaymentStatus,
    a.FPACKEDDATE as PackedDate,
    a.FDELIVERYDATE as DeliveryDate,
    j10.FNAME as DestinationPortName,
    j11.FNAME as ShipmentName,
    j12.FNAME as ShipmentPortName,
    j4.FNUMBER as ShippingMethodNumber,
    a.FISCOMBINE as IsCombine,
    a.FCOMBINENO as CombineNO,
    a.FID as OrderId,
    j13.FNAME as ShippingChannelName,
    a.FPORTID as FPortId,
    j6.FCOMPANYNAME as CompanyName,
    a.FBILLREMARKS as BillRemarks,
    f.FDELIVERYCHARGE as DeliveryCharge,
    f.FPACKINGCHARGE as PackingCharge,
    f.FSPECIALOPERATIONFEE as SpecialOperationFee,
    j13.FNUMBER as ShippingChannelNumber,
    f.FWRITEOFFAMOUNT as WriteOffAmount,
    j14.FREMARK as ChannelRemark,
    j14.FREMARK as ChannelSupplierRemark,
    a.FCUSTOMERVOLUME as CustomerVolume,
    j15.FNAME as STOCKNAME,
    a.FSTOCKID as STOCKID,
    a.FGOODSNAME as Name,
    f.FINSURANCECOST as InsuranceCost,
    f.FFUMIGATIONCOST as FumigationCost,
    a.FCUSTNUMER as CustNumer,
    a.FSHIPMENTPORTID as ShipmentPortId,
    a.FCLEARANCEWAY as ClearanceWay,
    a.FCABINETTYPE as CabinetType,
    a.FISUNPACK as IsUnpack,
    a.FISFUMIGATION as IsFumigation,
    a.FISINSURANCE as IsInsurance,
    a.FDESTINATIONPORTID as DestinationPortId,
    f.FPAYMENTDATE as PaymentDate,
    f.FACTUALPAYMENT as ActualPayment,
    f.FCOUPON as Coupon,
    j9.FENAME as EndDeliveryEnName,
    j13.FENAME as ShippingChannelEName,
    a.FSTATUS as PickStatus
from T_SAL_WAYBILL a
    left join T_SAL_WAYBILL_FEE f on f.FWAYBILLID = a.FID
    left join T_SAL_WAYBILL_STATISTICS st on st.FWAYBILLID = a.FID
    left join T_BD_CUSTOMER j1 on j1.FID = a.FCUSTOMERID
    left join T_BD_STAFF j2 on j2.FID = a.FSALERID
    left join T_BD_SUPPORTINFO j3 on j3.FID = a.FGOODSNATUREID
    left join T_BD_SUPPORTINFO j4 on j4.FID = a.FSHIPPINGMETHODID
    left join T_BD_SUPPORTINFO j5 on j5.FID = a.FPORTID
    left join T_BD_COMPANY j6 on j6.FID = a.FCOMPANYID
    left join T_SAL_GROUP j7 on j7.FID = a.FGROUPID
    left join T_BD_SUPPORTINFO j8 on j8.FID = a.FLINEID
    left join T_BD_SUPPORTINFO j9 on j9.FID = a.FDELIVERYCOMPANYID
    left join T_BD_SUPPORTINFO j10 on j10.FID = a.FDESTINATIONPORTID
    left join T_BD_SUPPORTINFO j11 on j11.FID = a.FSHIPMENTID
    left join T_BD_SUPPORTINFO j12 on j12.FID = a.FSHIPMENTPORTID
    left join T_BD_SUPPORTINFO j13 on j13.FID = a.FSHIPPINGCHANNELID
    left join T_BD_CHANNEL_SUPPLIER j14 on j14.FID = a.FCHANNELSUPPLIERID
    left join T_BD_WAREHOUSE j15 on j15.FID = a.FSTOCKID;

-- V_SAL_WayBill_MENU
create view V_SAL_WayBill_MENU as
select * from V_SAL_WayBill;

-- V_SAL_WayBill_FEE: one row per T_SAL_WAYBILL row; names through the keys (customer, staff, company, support info, ...)
-- inner join T_SAL_WAYBILL_FEE f on f.FWAYBILLID = a.FID
create view V_SAL_WayBill_FEE as
select
    a.FID as Id,
    a.FNUMBER as Number,
    j1.FNAME as CustomerName,
    a.FQTY as QTY,
    a.FVOLUME as Volume,
    a.FWEIGHT as Weight,
    j2.FNAME as GoodsNatureName,
    a.FSTATUS as Status,
    a.FREMARKS as Remarks,
    a.FCUSTREMARKS as CustRemarks,
    a.FGOODSNAME as GoodsName,
    a.FSHIPPINGMETHODID as ShippingMethodId,
    a.FGOODSNATUREID as GoodsNatureId,
    a.FCREATEDATE as CreateDate,
    a.FCUSTOMERVOLUME as CustomerVolume,
    f.FUNITPRICE as UnitPrice,
    a.FTRACKNO as TrackNo,
    f.FCOSTFREIGHT as CostFreight,
    f.FCHARGEVOLUME as ChargeVolume,
    f.FTOTALAMOUNT as TotalAmount,
    f.FFREIGHT as Freight,
    a.FMARKS as Marks,
    a.FPORTID as PortId,
    j3.FNAME as SalerName,
    a.FSALERID as SalerId,
    a.FDELIVERYDATE as DeliveryDate,
    a.FBILLREMARKS as BillRemarks,
    f.FPAYMENTSTATUS as PaymentStatus,
    f.FPREFERENTIALAMOUNT as PreferentialAmount,
    j4.FCOMPANYNAME as CompanyName,
    f.FID as FeeId,
    a.FSTORAGEDATE as StorageDate,
    a.FPSREMARKS as PsRemarks,
    a.FCHANNELSUPPLIERID as ChannelSupplierId,
    a.FSHIPPINGCHANNELID as ShippingChannelId,
    a.FCUSTOMERID as CustomerId,
    a.FCOMPANYID as CompanyId,
    j1.FNUMBER as CustomerNumber,
    f.FACTUALPAYMENT as ActualPayment,
    f.FWRITEOFFSTATUS as WriteOffStatus,
    f.FCUSTOMERTYPE as CustomerType,
    j1.FISAGENT as IsAgent,
    a.FPOSTCODE as Postcode,
    a.FADDRESS as Address,
    a.FTEL as Tel,
    a.FCONSIGNEES as Consignees,
    f.FCUSTOMERID as feeCustomerId,
    a.FCOMBINENO as CombineNO,
    j5.FNUMBER as ShippingMethodNumber,
    j5.FNAME as ShippingMethodName,
    a.FISCOMBINE as IsCombine,
    j6.FNUMBER as ShippingChannelNumber,
    j6.FNAME as ShippingChannelName,
    f.FWRITEOFFAMOUNT as WriteOffAmount,
    f.FTAX as Tax,
    f.FEXTRASAMOUNT as ExtrasAmount,
    f.FDELIVERYCHARGE as DeliveryCharge,
    f.FPACKINGCHARGE as PackingCharge,
    f.FSPECIALOPERATIONFEE as SpecialOperationFee,
    f.FPAYCHARGE as PayCharge,
    j7.FREMARK as ChannelRemark,
    j7.FREMARK as ChannelSupplierRemark,
    f.FCOUPON as Coupon,
    f.FCUSTOMSCLEARANCEFEE as CustomsClearanceFee,
    f.FFUMIGATIONCOST as FumigationCost,
    a.FPACKEDDATE as PackedDate,
    f.FINSURANCECOST as InsuranceCost,
    j8.FNUMBER as FeeCustomerNumber,
    j8.FNAME as FeeCustomerName,
    a.FCUSTNUMER as CustNumer,
    (select c.FCOMPANYNAME from T_BD_CUSTOMER u join T_BD_COMPANY c on c.FID = u.FCOMPANY where u.FID = f.FCUSTOMERID) as feeCompanyName,
    a.FQTY as TQTY,
    a.FVOLUME as TVolume,
    a.FWEIGHT as TWeight,
    j9.FNAME as PortName,
    a.FGROUPID as GroupId,
    a.FACTUALDECLAREDVALUE as ActualDeclaredValue,
    a.FDELIVERYCOMPANYID as DeliveryCompanyId,
    a.FISPAYMENT_D as IsPayment_D,
    j10.FBILLINGMETHOD as BillingMethod,
    a.FORDERTYPE as OrderType,
    a.FSHIPMENTID as ShipmentId,
    a.FISCOMPLETE as IsComplete,
    j11.FNAME as PickerName,
    j12.FNAME as DestinationPortName,
    j13.FNAME as ShipmentName,
    j14.FNAME as ShipmentPortName,
    a.FCONFIRMWEIGHT as ConfirmWeight,
    a.FCONFIRMVOLUME as ConfirmVolume,
    a.FISUNPACK as IsUnpack,
    a.FPAYMENTMETHOD as PaymentMethod,
    a.FVALUEADDEDSERVICES as ValueAddedServices,
    a.FEXPRESSBAG as ExpressBag,
    a.FWOVENBAGS as WovenBags,
    a.FCARTONS as Cartons,
    a.FISINSURANCE as IsInsurance,
    j15.FNAME as PostStationName,
    f.FCREATEDATE as FeeCreateDate
from T_SAL_WAYBILL a
    inner join T_SAL_WAYBILL_FEE f on f.FWAYBILLID = a.FID
    left join T_BD_CUSTOMER j1 on j1.FID = a.FCUSTOMERID
    left join T_BD_SUPPORTINFO j2 on j2.FID = a.FGOODSNATUREID
    left join T_BD_STAFF j3 on j3.FID = a.FSALERID
    left join T_BD_COMPANY j4 on j4.FID = a.FCOMPANYID
    left join T_BD_SUPPORTINFO j5 on j5.FID = a.FSHIPPINGMETHODID
    left join T_BD_SUPPORTINFO j6 on j6.FID = a.FSHIPPINGCHANNELID
    left join T_BD_CHANNEL_SUPPLIER j7 on j7.FID = a.FCHANNELSUPPLIERID
    left join T_BD_CUSTOMER j8 on j8.FID = f.FCUSTOMERID
    left join T_BD_SUPPORTINFO j9 on j9.FID = a.FPORTID
    left join T_BD_SHIPPINGCHANNEL j10 on j10.FID = a.FSHIPPINGCHANNELID
    left join T_BD_STAFF j11 on j11.FID = a.FPICKERID
    left join T_BD_PORTINFO j12 on j12.FID = a.FDESTINATIONPORTID
    left join T_BD_SUPPORTINFO j13 on j13.FID = a.FSHIPMENTID
    left join T_BD_PORTINFO j14 on j14.FID = a.FSHIPMENTPORTID
    left join T_SAL_GROUP j15 on j15.FID = a.FGROUPID;

-- V_SAL_WayBill_FEE_A: one row per T_SAL_WAYBILL row; names through the keys (customer, staff, company, support info, ...)
-- inner join T_SAL_WAYBILL_FEE_A f on f.FWAYBILLID = a.FID
create view V_SAL_WayBill_FEE_A as
select
    a.FID as Id,
    a.FNUMBER as Number,
    j1.FNAME as FeeCustomerName,
    a.FQTY as QTY,
    a.FWEIGHT as Weight,
    a.FVOLUME as Volume,
    f.FCUSTOMERID as FeeCustomerId,
    j2.FNAME as GoodsNatureName,
    a.FSTATUS as Status,
    a.FREMARKS as Remarks,
    a.FCUSTREMARKS as CustRemarks,
    a.FGOODSNAME as GoodsName,
    a.FGOODSNATUREID as GoodsNatureId,
    a.FCREATEDATE as CreateDate,
    j3.FNAME as PortName,
    a.FTRACKNO as TrackNo,
    f.FCOSTFREIGHT as CostFreight,
    f.FACTUALPAYMENT as ActualPayment,
    a.FMARKS as Marks,
    a.FPORTID as PortId,
    j4.FNAME as SalerName,
    a.FSALERID as SalerId,
    a.FDELIVERYDATE as DeliveryDate,
    a.FBILLREMARKS as BillRemarks,
    f.FPREFERENTIALAMOUNT as PreferentialAmount,
    j5.FCOMPANYNAME as CompanyName,
    f.FID as FeeId,
    a.FSTORAGEDATE as StorageDate,
    a.FPSREMARKS as PsRemarks,
    a.FCHANNELSUPPLIERID as ChannelSupplierId,
    a.FCUSTOMERID as CustomerId,
    a.FCOMPANYID as CompanyId,
    j6.FNAME as CustomerName,
    f.FWRITEOFFSTATUS as WriteOffStatus,
    f.FCUSTOMERTYPE as CustomerType,
    j6.FISAGENT as IsAgent,
    j1.FNUMBER as FeeCustomerNumber,
    a.FCOMBINENO as CombineNO,
    j7.FNUMBER as ShippingMethodNumber,
    j7.FNAME as ShippingMethodName,
    a.FSHIPPINGMETHODID as ShippingMethodId,
    a.FISCOMBINE as IsCombine,
    a.FSHIPPINGCHANNELID as ShippingChannelId,
    j8.FNUMBER as ShippingChannelNumber,
    j8.FNAME as ShippingChannelName,
    f.FWRITEOFFAMOUNT as WriteOffAmount,
    f.FFREIGHT as Freight,
    f.FTAX as Tax,
    f.FEXTRASAMOUNT as ExtrasAmount,
    f.FDELIVERYCHARGE as DeliveryCharge,
    f.FPACKINGCHARGE as PackingCharge,
    f.FSPECIALOPERATIONFEE as SpecialOperationFee,
    f.FPAYCHARGE as PayCharge,
    f.FTOTALAMOUNT as TotalAmount,
    j9.FREMARK as ChannelRemark,
    j9.FREMARK as ChannelSupplierRemark,
    a.FCUSTOMERVOLUME as CustomerVolume,
    f.FUNITPRICE as UnitPrice,
    f.FCHARGEVOLUME as ChargeVolume,
    a.FPOSTCODE as Postcode,
    a.FADDRESS as Address,
    a.FTEL as Tel,
    a.FCONSIGNEES as Consignees,
    f.FCUSTOMSCLEARANCEFEE as CustomsClearanceFee,
    f.FFUMIGATIONCOST as FumigationCost,
    f.FPAYMENTSTATUS as PaymentStatus,
    a.FPACKEDDATE as PackedDate,
    f.FINSURANCECOST as InsuranceCost,
    a.FCUSTNUMER as CustNumer,
    j6.FNUMBER as CustomerNumber
from T_SAL_WAYBILL a
    inner join T_SAL_WAYBILL_FEE_A f on f.FWAYBILLID = a.FID
    left join T_BD_CUSTOMER j1 on j1.FID = f.FCUSTOMERID
    left join T_BD_SUPPORTINFO j2 on j2.FID = a.FGOODSNATUREID
    left join T_BD_SUPPORTINFO j3 on j3.FID = a.FPORTID
    left join T_BD_STAFF j4 on j4.FID = a.FSALERID
    left join T_BD_COMPANY j5 on j5.FID = a.FCOMPANYID
    left join T_BD_CUSTOMER j6 on j6.FID = a.FCUSTOMERID
    left join T_BD_SUPPORTINFO j7 on j7.FID = a.FSHIPPINGMETHODID
    left join T_BD_SUPPORTINFO j8 on j8.FID = a.FSHIPPINGCHANNELID
    left join T_BD_CHANNEL_SUPPLIER j9 on j9.FID = a.FCHANNELSUPPLIERID;

-- V_SAL_WayBillPackageLabelData: one row per T_SAL_WAYBILL row; names through the keys (customer, staff, company, support info, ...)
create view V_SAL_WayBillPackageLabelData as
select
    a.FID as Id,
    a.FNUMBER as WayBillNumber,
    a.FMARKS as ShippingMarks,
    j1.FNAME as ShippingMethodName,
    a.FSTATUS as Status,
    a.FCONSIGNEES as ShipToContact,
    a.FADDRESS as ShipToAddress,
    a.FTEL as ShipToTel,
    1 as IsDefault,
    a.FVOLUME as Volume,
    a.FGOODSNAME as GoodsName,
    a.FQTY as Qty,
    a.FMARKS as Mark,
    j2.FCODE as CountryCode,
    a.FNUMBER as ShortNumber
from T_SAL_WAYBILL a
    left join T_BD_SUPPORTINFO j1 on j1.FID = a.FSHIPPINGMETHODID
    left join T_BD_SUPPORTINFO j2 on j2.FID = a.FPORTID;

-- V_SAL_Container: one row per T_SAL_CONTAINER row; names through the keys (customer, staff, company, support info, ...)
create view V_SAL_Container as
select
    a.FID as Id,
    a.FLOADINGDATE as LoadingDate,
    a.FSTARTDATE as STARTDATE,
    a.FESTIMATEDARRIVALDATE as EstimatedArrivalDate,
    a.FINSIDENO as InsideNO,
    a.FEXTERNALNO as ExternalNO,
    a.FTITLENO as TitleNO,
    a.FEXPECTEDDELIVERYDATE as ExpectedDeliveryDate,
    a.FCREATEDATE as CreateDate,
    a.FJOBNO as JobNo,
    a.FREMARKS as Remarks
from T_SAL_CONTAINER a;

-- V_SAL_ContrainerEntry: one row per T_SAL_CONTAINER_W row; names through the keys (customer, staff, company, support info, ...)
-- left join T_SAL_WAYBILL w on w.FID = a.FWAYBILLID; left join T_BD_SHIPPINGCHANNEL sc on sc.FID = w.FSHIPPINGCHANNELID
create view V_SAL_ContrainerEntry as
select
    a.FWAYBILLID as BillId,
    a.FCONTAINERID as ContainerId,
    a.FSERIALNUMBER as SerialNumber,
    a.FQTY as QTY,
    a.FWEIGHT as Weight,
    a.FVOLUME as Volume,
    sc.FBILLINGMETHOD as BillingMethod,
    w.FNUMBER as Number
from T_SAL_CONTAINER_W a
    left join T_SAL_WAYBILL w on w.FID = a.FWAYBILLID
    left join T_BD_SHIPPINGCHANNEL sc on sc.FID = w.FSHIPPINGCHANNELID;

-- V_SAL_DeliveryExpress: one row per T_SAL_DELIVERYEXPRESS row; names through the keys (customer, staff, company, support info, ...)
create view V_SAL_DeliveryExpress as
select
    a.FSHELFNO as ShelfNO,
    j1.FNUMBER as CustomerNumber,
    a.FCREATEDATE as CreateDate,
    a.FCUSTOMERID as CustomerId,
    a.FCOMPANYID as CompanyId,
    j1.FNAME as CustomerName,
    a.FSTATUS as Status,
    a.FMARKS as Marks,
    a.FID as Id,
    '' as ChannelNumber,
    a.FEXPRESSCOMPANY as ExpressCompany,
    a.FISDELAY as IsDelay,
    a.FISORDER as IsOrder,
    a.FSTORAGEDATE as StorageDate,
    a.FEXPRESSNO as ExpressNO,
    a.FORDERTYPE as OrderType,
    a.FORDERSTATUS as OrderStatus,
    a.FSTOCKID as STOCKID,
    j2.FNAME as STOCKNAME,
    a.FREMARKS as Remarks,
    a.FGOODSNAME as GoodsName,
    a.FGOODSNATUREID as GoodsNatureId,
    j3.FNAME as GoodsNatureName,
    a.FBATCHNUMBER as BatchNumber,
    a.FREJECTSTATUS as RejectStatus,
    a.FISFORECAST as IsForecast,
    a.FRELMARKSUSERID as RelMarksUserId,
    a.FRELMARKDATE as RelMarkDate,
    a.FPACKINGUSERID as PackingUserId,
    a.FPACKINGDATE as PackingDate,
    a.FSTUFFUSERID as StuffUserId,
    a.FSTUFFDATE as StuffDate,
    a.FCREATERID as CreaterId,
    a.FPRINTCOUNT as PrintCount,
    a.FMODIFIERID as ModifierId,
    a.FMODIFYDATE as ModifyDate,
    a.FEXPRESSTYPE as ExpressType,
    a.FPAIDAMOUNT as PaidAmount,
    a.FPUTAWAYDATE as PutawayDate,
    a.FDELIVERYDATE as DeliveryDate,
    a.FORDERNUMBER as OrderNumber,
    a.FPCS as PCS,
    a.FGOODSVALUE as GoodsValue,
    j4.FNAME as ModifyName,
    j5.FCOMPANYNAME as CompanyName,
    a.FGROUPID as GroupId,
    j6.FNAME as PostStationName,
    a.FISGROUP as IsGroup,
    a.FIMAGEURI as ImageUri,
    j6.FNAME as GroupName,
    a.FVOLUME as Volume,
    a.FWEIGHT as Weight,
    a.FREJECTDATE as RejectDate,
    0 as sortno,
    j6.FNUMBER as PostStationNumber
from T_SAL_DELIVERYEXPRESS a
    left join T_BD_CUSTOMER j1 on j1.FID = a.FCUSTOMERID
    left join T_BD_WAREHOUSE j2 on j2.FID = a.FSTOCKID
    left join T_BD_SUPPORTINFO j3 on j3.FID = a.FGOODSNATUREID
    left join T_BD_STAFF j4 on j4.FID = a.FMODIFIERID
    left join T_BD_COMPANY j5 on j5.FID = a.FCOMPANYID
    left join T_SAL_GROUP j6 on j6.FID = a.FGROUPID;

-- V_SAL_ExpressLabelData: one row per T_SAL_DELIVERYEXPRESS row; names through the keys (customer, staff, company, support info, ...)
create view V_SAL_ExpressLabelData as
select
    a.FID as Id,
    a.FEXPRESSNO as ExpressNO,
    a.FEXPRESSNO as DisExpress,
    j1.FNUMBER as CustomerNumber,
    a.FMARKS as ShippingMarksNumber,
    '' as BOXInfo,
    '' as VolumeInfo,
    a.FQTY as Qty,
    j2.FNAME as PostStationName,
    j3.FNAME as GoodsNatureName,
    a.FREMARKS as Remarks
from T_SAL_DELIVERYEXPRESS a
    left join T_BD_CUSTOMER j1 on j1.FID = a.FCUSTOMERID
    left join T_SAL_GROUP j2 on j2.FID = a.FGROUPID
    left join T_BD_SUPPORTINFO j3 on j3.FID = a.FGOODSNATUREID;

-- V_SAL_LargeExpressRecords: one row per T_SAL_DELIVERYEXPRESS row; names through the keys (customer, staff, company, support info, ...)
create view V_SAL_LargeExpressRecords as
select
    a.FID as Id,
    a.FMARKS as ShippingMarksNO,
    a.FID as EntryId,
    a.FEXPRESSNO as ExpressNO
from T_SAL_DELIVERYEXPRESS a

where a.FEXPRESSTYPE = N'大件货';

-- V_SAL_GROUP: one row per T_SAL_GROUP row; names through the keys (customer, staff, company, support info, ...)
create view V_SAL_GROUP as
select
    a.FID as Id,
    a.FPORTID as PortId,
    j1.FNAME as CountryName,
    j1.FNUMBER as CountryNumber,
    a.FENDDATE as EndDate,
    a.FCUSTOMERID as CustomerId,
    j2.FNAME as KOLName,
    a.FSHIPPINGCHANNELID as ShippingChannelId,
    j3.FNAME as ShippingChannelName,
    a.FNAME as Name,
    '' as LineFeature,
    '' as TimeLiness,
    a.FSTATE as State,
    a.FCITY as City,
    a.FAREA as Area,
    a.FPOSTCODE as PostCode,
    a.FTEL as Tel,
    a.FCONTACT as Contact,
    a.FADDR as Addr,
    a.FCREATEDATE as CreateDate,
    j1.FENAME as CountryNameEn,
    a.FADDR as Address,
    a.FTEL as Phone,
    a.FCOUNTRYID as CountryId,
    a.FSTATUS as Status,
    a.FCREATEDATE as BegDate
from T_SAL_GROUP a
    left join T_BD_SUPPORTINFO j1 on j1.FID = a.FCOUNTRYID
    left join T_BD_CUSTOMER j2 on j2.FID = a.FCUSTOMERID
    left join T_BD_SUPPORTINFO j3 on j3.FID = a.FSHIPPINGCHANNELID;

-- V_HomePage_GROUPCount
create view V_HomePage_GROUPCount as
select 1 as number, FSTATUS as status, count(1) as count, FCUSTOMERID as customerid from T_SAL_GROUP group by FSTATUS, FCUSTOMERID;

-- V_SAL_AirPriceList: one row per T_SAL_AIRPRICELIST row; names through the keys (customer, staff, company, support info, ...)
create view V_SAL_AirPriceList as
select
    a.FID as Id,
    a.FSHIPPINGCHANNELID as ShippingChannelId,
    j1.FNAME as shippingChannelName,
    j2.FNAME as ShippingMethodName,
    a.FCHARGINGMODE as ChargingMode,
    a.FFREEWEIGHT as FreeWeight,
    a.FCALRADIO as CalRadio,
    a.FNAME as Name,
    a.FREMARKS as Remarks,
    a.FFORBIDSTATUS as ForbidStatus,
    a.FCREATEDATE as CreateDate,
    a.FMODIFYDATE as ModifyDate,
    a.FCURRENCYID as CurrencyId,
    j3.FNAME as CurrencyName,
    j3.FSYSMBOL as Sysmbol
from T_SAL_AIRPRICELIST a
    left join T_BD_SHIPPINGCHANNEL j1 on j1.FID = a.FSHIPPINGCHANNELID
    left join T_BD_SUPPORTINFO j2 on j2.FID = a.FSHIPPINGMETHODID
    left join T_BD_CURRENCY j3 on j3.FID = a.FCURRENCYID;

-- V_SAL_MarinePriceList: one row per T_SAL_MARINEPRICELIST row; names through the keys (customer, staff, company, support info, ...)
create view V_SAL_MarinePriceList as
select
    a.FID as Id,
    a.FSHIPPINGMETHODID as ShippingMethodId,
    j1.FNAME as ShippingMethodName,
    a.FREMARKS as Remarks,
    a.FFORBIDSTATUS as ForbidStatus,
    a.FCREATEDATE as CreateDate,
    a.FMODIFYDATE as ModifyDate,
    j2.FNAME as ShippingChannelName,
    a.FNAME as Name,
    a.FCURRENCYID as CurrencyId,
    j3.FNAME as CurrencyName,
    j3.FSYSMBOL as Sysmbol,
    a.FSHIPPINGCHANNELID as ShippingChannelId
from T_SAL_MARINEPRICELIST a
    left join T_BD_SUPPORTINFO j1 on j1.FID = a.FSHIPPINGMETHODID
    left join T_BD_SHIPPINGCHANNEL j2 on j2.FID = a.FSHIPPINGCHANNELID
    left join T_BD_CURRENCY j3 on j3.FID = a.FCURRENCYID;

-- V_BD_AirCostPriceList: one row per T_BD_AIRCOSTPRICELIST row; names through the keys (customer, staff, company, support info, ...)
create view V_BD_AirCostPriceList as
select
    a.FID as Id,
    a.FCHANNELID as ChannelId,
    j1.FNUMBER as ChannelNumber,
    j1.FCHANNELNAME as ChannelName,
    a.FREMARKS as Remarks,
    a.FCHARGINGMODE as ChargingMode,
    a.FCALRADIO as CalRadio,
    a.FFREEWEIGHT as FreeWeight,
    a.FFORBIDSTATUS as ForbidStatus,
    a.FCREATEDATE as CreateDate,
    j1.FSUPPLIERNAME as SupplierName,
    j1.FNUMBER as SupplierNumber,
    a.FMODIFYDATE as ModifyDate,
    j1.FCOMPANYID as CompanyId
from T_BD_AIRCOSTPRICELIST a
    left join T_BD_CHANNEL_SUPPLIER j1 on j1.FID = a.FCHANNELID;

-- V_BD_MarineCostPriceList: one row per T_BD_MARINECOSTPRICELIST row; names through the keys (customer, staff, company, support info, ...)
create view V_BD_MarineCostPriceList as
select
    a.FID as Id,
    a.FCHANNELID as ChannelId,
    j1.FNUMBER as ChannelNumber,
    j1.FCHANNELNAME as ChannelName,
    a.FREMARKS as Remarks,
    a.FFORBIDSTATUS as ForbidStatus,
    a.FCREATEDATE as CreateDate,
    j1.FSUPPLIERNAME as SupplierName,
    j1.FNUMBER as SupplierNumber,
    a.FMODIFYDATE as ModifyDate,
    j1.FCOMPANYID as CompanyId
from T_BD_MARINECOSTPRICELIST a
    left join T_BD_CHANNEL_SUPPLIER j1 on j1.FID = a.FCHANNELID;

-- V_AR_Receipt: one row per T_AR_RECEIPT row; names through the keys (customer, staff, company, support info, ...)
create view V_AR_Receipt as
select
    a.FCUSTOMERID as CustomerId,
    a.FID as Id,
    a.FAMOUNT as Amount,
    a.FPAIDDATE as PaidDate,
    j1.FNUMBER as CurrencyNumber,
    j1.FNAME as CurrencyName,
    a.FAUDITSTATUS as AuditStatus,
    a.FCANCELSTATUS as CancelStatus,
    a.FCOMPANYID as CompanyId,
    j2.FNUMBER as CustomerNumber,
    j2.FNAME as CustomerName,
    a.FCURRENCYID as CurrencyId,
    j1.FSYSMBOL as SysmBOL,
    a.FNUMBER as Number,
    a.FFILENAME as FileName,
    a.FREMARKS as Remarks,
    a.FAUDITSTATUS as Status,
    j3.FCOMPANYNAME as CompanyName,
    a.FRECHARGEMETHODID as RechargeMethodId,
    j4.FNAME as RechargeMethodName,
    j4.FNUMBER as RechargeMethodNumber,
    j5.FBANKNAME as AccountName,
    a.FACCOUNTID as AccountId,
    a.FRECHARGECURRENCYID as RechargeCurrencyId,
    a.FRECHARGEAMOUNT as RechargeAmount,
    a.FEXCHANGERATE as ExchangeRate,
    j6.FNAME as RechargeCurrencyName,
    a.FSERIALNUMBER as SerialNumber,
    a.FPAYTYPE as PayType
from T_AR_RECEIPT a
    left join T_BD_CURRENCY j1 on j1.FID = a.FCURRENCYID
    left join T_BD_CUSTOMER j2 on j2.FID = a.FCUSTOMERID
    left join T_BD_COMPANY j3 on j3.FID = a.FCOMPANYID
    left join T_BD_SUPPORTINFO j4 on j4.FID = a.FRECHARGEMETHODID
    left join T_BD_BANKACCOUNT j5 on j5.FID = a.FACCOUNTID
    left join T_BD_CURRENCY j6 on j6.FID = a.FRECHARGECURRENCYID;

-- V_AR_WriteOffRecords: one row per T_AR_WRITEOFFRECORDS row; names through the keys (customer, staff, company, support info, ...)
-- left join T_SAL_WAYBILL w on w.FID = a.FSRCID
create view V_AR_WriteOffRecords as
select
    w.FNUMBER as WayBillNumber,
    a.FSRCID as SrcId,
    a.FCUSTOMERID as CustomerId,
    a.FWRITEOFFAMOUNT as WriteOffAmount,
    a.FCREATEDATE as CreateDate,
    j1.FNUMBER as CurrencyNumber,
    j1.FNAME as CurrencyName
from T_AR_WRITEOFFRECORDS a
    left join T_SAL_WAYBILL w on w.FID = a.FSRCID
    left join T_BD_CURRENCY j1 on j1.FID = a.FCURRENCYID;

-- V_BD_AccountStatement: one row per T_AR_ACCOUNTSTATEMENT row; names through the keys (customer, staff, company, support info, ...)
create view V_BD_AccountStatement as
select
    a.FID as Id,
    j1.FBANKNAME as AccountName,
    a.FACCOUNTID as AccountId,
    a.FCREATEDATE as CreateDate,
    a.FSTATEMENTID as StatementId,
    a.FASSOCIATEDNUMBER as AssociatedNumber,
    a.FPAYDATE as PayDate,
    a.FAMOUNT as Amount,
    j2.FNAME as StatementName,
    j3.FNAME as CurrencyName,
    a.FCURRENCYID as CurrencyId,
    j4.FCOMPANYNAME as CompanyName,
    a.FCOMPANYID as CompanyId,
    a.FRECEIPTID as ReceiptId,
    a.FREMARKS as Remarks,
    a.FBALANCE as Balance,
    a.FISRECONCILE as IsReconcile,
    a.FISDELETE as IsDelete,
    a.FTRANSACTIONTYPE as TransactionType
from T_AR_ACCOUNTSTATEMENT a
    left join T_BD_BANKACCOUNT j1 on j1.FID = a.FACCOUNTID
    left join T_BD_SUPPORTINFO j2 on j2.FID = a.FSTATEMENTID
    left join T_BD_CURRENCY j3 on j3.FID = a.FCURRENCYID
    left join T_BD_COMPANY j4 on j4.FID = a.FCOMPANYID;

-- V_BD_CUSTOMERSTATEMENT: one row per T_BD_CUSTOMERSTATEMENT row; names through the keys (customer, staff, company, support info, ...)
create view V_BD_CUSTOMERSTATEMENT as
select
    a.FID as Id,
    j1.FNAME as CustomerName,
    a.FCUSTOMERID as CustomerId,
    a.FCREATEDATE as CreateDate,
    a.FSTATEMENTID as StatementId,
    a.FASSOCIATEDNUMBER as AssociatedNumber,
    a.FPAYDATE as PayDate,
    a.FAMOUNT as Amount,
    j2.FNAME as StatementName,
    j3.FNAME as CurrencyName,
    a.FCURRENCYID as CurrencyId,
    j4.FCOMPANYNAME as CompanyName,
    a.FCOMPANYID as CompanyId,
    a.FRECEIPTID as ReceiptId,
    a.FREMARKS as Remarks,
    a.FBALANCE as Balance,
    a.FWAYBILLNUMBER as WaybillNumber,
    a.FISDELETE as IsDelete,
    j1.FNUMBER as CustomerNumber,
    a.FTRANSACTIONTYPE as TransactionType
from T_BD_CUSTOMERSTATEMENT a
    left join T_BD_CUSTOMER j1 on j1.FID = a.FCUSTOMERID
    left join T_BD_SUPPORTINFO j2 on j2.FID = a.FSTATEMENTID
    left join T_BD_CURRENCY j3 on j3.FID = a.FCURRENCYID
    left join T_BD_COMPANY j4 on j4.FID = a.FCOMPANYID;

-- V_BD_CustomerBalance
create view V_BD_CustomerBalance as
select a.FCUSTOMERID as Id, c.FCURRENCYID as CurrencyId, cy.FSYSMBOL as SysmBOL, sum(case when a.FTRANSACTIONTYPE = 1 then -isnull(a.FAMOUNT, 0) else isnull(a.FAMOUNT, 0) end) as BalanceAmount from T_BD_CUSTOMERSTATEMENT a left join T_BD_CUSTOMER c on c.FID = a.FCUSTOMERID left join T_BD_CURRENCY cy on cy.FID = c.FCURRENCYID where isnull(a.FISDELETE, 0) = 0 group by a.FCUSTOMERID, c.FCURRENCYID, cy.FSYSMBOL;

-- V_BD_ACTIVITY: one row per T_BD_ACTIVITY row; names through the keys (customer, staff, company, support info, ...)
create view V_BD_ACTIVITY as
select
    a.FID as Id,
    a.FTITLE as Title,
    a.FSUMMARY as Summary,
    a.FCONTENT as Content,
    a.FPICURL as PicUrl,
    a.FPICTHUMB as PicThumb,
    a.FBIZTYPE as BizType,
    a.FREMARKS as Remarks,
    a.FMODIFIERID as ModifierId,
    a.FMODIFYDATE as ModifyDate,
    a.FCREATERID as CreaterId,
    a.FCREATEDATE as CreateDate,
    a.FORIGINALLINK as OriginalLink,
    a.FCOMPANYID as CompanyId,
    j1.FCOMPANYNAME as CompanyName
from T_BD_ACTIVITY a
    left join T_BD_COMPANY j1 on j1.FID = a.FCOMPANYID;

-- V_BD_BankAccount: one row per T_BD_BANKACCOUNT row; names through the keys (customer, staff, company, support info, ...)
create view V_BD_BankAccount as
select
    a.FID as Id,
    a.FBANKNAME as BankName,
    a.FCREATEDATE as CreateDate,
    a.FBANKDESCRIBE as BankDescribe,
    a.FBANKIMAGE as BankImage,
    a.FSEQ as Seq,
    a.FCUSTOMERSHOW as CustomerShow,
    j1.FNAME as CurrencyName,
    a.FCURRENCYID as CurrencyId,
    a.FBALANCE as Balance
from T_BD_BANKACCOUNT a
    left join T_BD_CURRENCY j1 on j1.FID = a.FCURRENCYID;

-- V_BD_Channel_supplier: one row per T_BD_CHANNEL_SUPPLIER row; names through the keys (customer, staff, company, support info, ...)
create view V_BD_Channel_supplier as
select
    a.FID as Id,
    a.FNUMBER as Number,
    a.FCHANNELNAME as ChannelName,
    a.FACCOUNT as Account,
    a.FREMARK as Remark,
    a.FSUPPLIERID as SupplierId,
    a.FPRINTFORMATID as PrintFormatId,
    a.FFORBIDDERID as ForbidderId,
    a.FFORBIDSTATUS as ForbidStatus,
    a.FFORBIDDATE as ForbidDate,
    a.FCREATEID as CreateId,
    a.FCREATEDATE as CreateDate,
    a.FMODIFIERID as ModifierId,
    a.FMODIFYDATE as ModifyDate,
    j1.FNAME as CreaterName,
    j2.FNAME as ModiferName,
    j3.FNAME as ForbidderName,
    a.FSUPPLIERNAME as SupplierName,
    j4.FNAME as PrintFormatName,
    a.FCOUNTRYID as CountryId,
    j5.FNAME as CountryName,
    j6.FNAME as GoodsNatureName,
    a.FGOODSNATUREID as GoodsNatureId,
    a.FCOMPANYID as CompanyId,
    j7.FCOMPANYNAME as CompanyName
from T_BD_CHANNEL_SUPPLIER a
    left join T_BD_STAFF j1 on j1.FID = a.FCREATEID
    left join T_BD_STAFF j2 on j2.FID = a.FMODIFIERID
    left join T_BD_STAFF j3 on j3.FID = a.FFORBIDDERID
    left join T_BD_SUPPORTINFO j4 on j4.FID = a.FPRINTFORMATID
    left join T_BD_SUPPORTINFO j5 on j5.FID = a.FCOUNTRYID
    left join T_BD_SUPPORTINFO j6 on j6.FID = a.FGOODSNATUREID
    left join T_BD_COMPANY j7 on j7.FID = a.FCOMPANYID;

-- V_BD_Company: one row per T_BD_COMPANY row; names through the keys (customer, staff, company, support info, ...)
create view V_BD_Company as
select
    a.FID as Id,
    a.FCOMPANYNAME as CompanyName,
    a.FCOMPANYENNAME as CompanyEnName,
    a.FSHORTNAME as ShortName,
    a.FCOUNTRYID as CountryId,
    j1.FNAME as CountryName,
    a.FSTATE as State,
    a.FCITY as City,
    a.FSTREET as Street,
    a.FPOSTCODE as PostCode,
    a.FCONTACTNAME as ContactName,
    a.FPHONE as Phone,
    a.FQQNUMBER as QQNumber,
    a.FWECHATNUMBER as WechatNumber,
    j1.FNUMBER as CountryNumber,
    a.FDOMAINNAME as DomainName,
    a.FWEBSITE as Website,
    (select max(s.FID) from T_BD_SUPPORTINFO s where s.FNAME = a.FCOMPANYTYPE) as CompanyTypeId,
    a.FCOMPANYTYPE as CompanyType,
    a.FCOMPANYCODE as CompanyCode,
    a.FREMARKS as Remarks,
    a.FLOCALEID as LocaleId,
    j2.FNAME as LocaleName,
    a.FFORBIDSTATUS as ForbidStatus,
    j3.FNAME as ForbidderName,
    a.FFORBIDDATE as ForbidDate,
    j4.FNAME as ModiferName,
    a.FMODIFYDATE as ModifyDate,
    a.FCREATERNAME as CreaterName,
    a.FCREATEDATE as CreateDate,
    a.FGZHAPPID as GzhAppid,
    a.FSALERID as SalerId,
    j5.FNAME as SalerName,
    a.FGZHAPPKEY as GzhAppKey,
    a.FSCHEMEID as SchemeId,
    a.FCURRENCYID as CurrencyId,
    a.FISSHOWVLOUNM as ISSHOWVLOUNM
from T_BD_COMPANY a
    left join T_BD_SUPPORTINFO j1 on j1.FID = a.FCOUNTRYID
    left join T_BD_SUPPORTINFO j2 on j2.FID = a.FLOCALEID
    left join T_BD_STAFF j3 on j3.FID = a.FFORBIDDERID
    left join T_BD_STAFF j4 on j4.FID = a.FMODIFIERID
    left join T_BD_STAFF j5 on j5.FID = a.FSALERID;

-- V_BD_CouponINFO: one row per T_BD_COUPONINFO row; names through the keys (customer, staff, company, support info, ...)
create view V_BD_CouponINFO as
select
    a.FUSETIMELIMIT as UseTimeLimit,
    a.FBEGDATE as BegDate,
    a.FENDDATE as EndDate,
    a.FCLAIMANTLIMIT as ClaimantLimit,
    a.FNUMBER as Number,
    a.FID as Id,
    a.FUSEFULLIFE as UsefulLife,
    a.FCUSTOMERID as CustomerId,
    a.FNAME as Name,
    a.FAUDITSTATUS as AuditStatus,
    a.FCREATEDATE as CreateDate,
    a.FCOMPANYID as CompanyId
from T_BD_COUPONINFO a;

-- V_BD_Customer: one row per T_BD_CUSTOMER row; names through the keys (customer, staff, company, support info, ...)
create view V_BD_Customer as
select
    a.FCURRENCYID as FCurrencyId,
    a.FID as Id,
    a.FNUMBER as Number,
    a.FNAME as Name,
    a.FSALEERID as SaleerId,
    a.FFORBIDSTATUS as ForbidStatus,
    a.FTEL as Tel,
    a.FADDRESS as Address,
    a.FWEIXINNO as WeiXinNO,
    a.FIMAGEURL as ImageUrl,
    a.FCURRENCYID as CurrencyId,
    j1.FNAME as CurrencyName,
    j1.FSYSMBOL as SysMBOL,
    j2.FNAME as SaleerName,
    a.FREMARKS as Remarks,
    a.FEMAIL as Email,
    j3.FCOMPANYNAME as CompanyName,
    j4.FNAME as ForbidderName,
    a.FFORBIDDATE as Forbiddate,
    j5.FNAME as ModiferName,
    a.FMODIFYDATE as ModifyDate,
    j6.FNAME as CreaterName,
    a.FCREATEDATE as CreateDate,
    a.FISLOCK as IsLock,
    a.FCONSIGNEES as Consignees,
    a.FCOMPANY as Company,
    j3.FSHORTNAME as ShortCompanyName,
    a.FBUSINESSLICENSE as BusinessLicense,
    a.FIDNUMBER as IDNumber,
    a.FSTARLABEL as StarLabel,
    a.FAPPROVAL as Approval,
    a.FPAYMENTMETHOD as PaymentMethod,
    a.FSCHEMEID as SchemeId,
    j7.FNAME as SchemeName,
    a.FACCOUNTPERIODID as AccountPeriodId,
    a.FADDITIONCOEFFICIENT as AdditionCoefficient,
    a.FWEIGHTREBATE as WeightRebate,
    a.FVOLUMEREBATE as VolumeRebate,
    a.FCUSTOMERTOKEN as Token,
    a.FONLINECUSTOMER as OnlineCustomer,
    a.FREFERRER as Referrer,
    a.FRETURNID as ReturnId,
    j8.FNAME as ReturnName,
    a.FAREACODE as AREACODE,
    a.FLINEOPENID as LineOpenId,
    a.FTIKTOKOPENID as TikTokOpenId,
    a.FTHIRDPARTYSSOTYPE as ThirdpartySsoType,
    a.FMEMBERNUMBER as MemberNumber,
    a.FKOL as KOL,
    a.F身份证号 as 身份证号,
    a.F公司营业执照 as 公司营业执照,
    a.F账期 as 账期,
    a.FISAGENT as IsAgent,
    a.FOTHEREXCHANGERMBRATE as OtherExchangeRMBRate,
    a.FRMBEXCHANGEOTHERRATE as RMBExchangeOtherRate,
    a.FISSHOWVLOUNM as ISSHOWVLOUNM,
    a.FISUPDATE as IsUpdate,
    a.FAPPOPENID as APPOPENID
from T_BD_CUSTOMER a
    left join T_BD_CURRENCY j1 on j1.FID = a.FCURRENCYID
    left join T_BD_STAFF j2 on j2.FID = a.FSALEERID
    left join T_BD_COMPANY j3 on j3.FID = a.FCOMPANY
    left join T_BD_STAFF j4 on j4.FID = a.FFORBIDDERID
    left join T_BD_STAFF j5 on j5.FID = a.FMODIFIERID
    left join T_BD_STAFF j6 on j6.FID = a.FCREATERID
    left join T_BD_SUPPORTINFO j7 on j7.FID = a.FSCHEMEID
    left join T_BD_STAFF j8 on j8.FID = a.FRETURNID;

-- V_BD_CustomerAddress: one row per T_BD_SHIPPINGMARKS row (AddCustomerAddress keeps customer addresses there);
-- names through the keys (customer, country)
create view V_BD_CustomerAddress as
select
    a.FSHIPTOAREA as ShipToArea,
    a.FSTREET as STREET,
    a.FTYPE as TYPE,
    a.FID as Id,
    a.FCUSTOMERID as CustomerId,
    j1.FNAME as CustomerName,
    j1.FNUMBER as CustomerNumber,
    a.FSHIPTOCOUNTRY as CountryId,
    j2.FNAME as CountryName,
    j2.FNUMBER as CountryNumber,
    a.FSHIPTOEMAIL as Email,
    a.FISDEFAULT as IsDefault,
    a.FSHIPTOSTATE as State,
    a.FSHIPTOCITY as City,
    a.FSHIPTOAREA as Area,
    a.FSHIPTOPOSTCODE as PostCode,
    a.FSHIPTOTEL as Phone,
    a.FSHIPTOCONTACT as Contact,
    a.FSHIPTOADDR as Address,
    a.FCREATEDATE as CreateDate,
    j2.FENAME as CountryNameEn,
    a.FRECEVECOMPANY as ReceveCompany,
    a.FTAG as Tag
from T_BD_SHIPPINGMARKS a
    left join T_BD_CUSTOMER j1 on j1.FID = a.FCUSTOMERID
    left join T_BD_SUPPORTINFO j2 on j2.FID = a.FSHIPTOCOUNTRY;

-- V_BD_ShippingMarks: one row per T_BD_SHIPPINGMARKS row; names through the keys (customer, staff, company, support info, ...)
create view V_BD_ShippingMarks as
select
    a.FCUSTOMERID as CustomerId,
    a.FNUMBER as Number,
    j1.FNUMBER as CustomerNumber
from T_BD_SHIPPINGMARKS a
    left join T_BD_CUSTOMER j1 on j1.FID = a.FCUSTOMERID;

-- V_BD_PeersInfo is defined in an earlier file without every column the code selects: defined again here
drop view V_BD_PeersInfo;
-- V_BD_PeersInfo: one row per T_BD_PEERSINFO row; names through the keys (customer, staff, company, support info, ...)
create view V_BD_PeersInfo as
select
    a.FID as Id,
    a.FCUSTOMERID as CustomerId,
    a.FCOMPANYID as CompanyId,
    a.FCOMPANYNAME as CompanyName,
    a.FCOMPANYLOGO as CompanyLogo,
    a.FSHIPTOADDR as ShipToAddr,
    a.FSHIPTOTEL as ShipToTel,
    a.FISSHOW as IsShow,
    a.FREMARKS as Remarks,
    a.FFORBIDSTATUS as ForbidStatus,
    a.FCOMPANYENNAME as CompanyEnName
from T_BD_PEERSINFO a;

-- V_BD_Staff
create view V_BD_Staff as
select a.FID as Id, a.FNUMBER as Number, a.FNAME as Name, a.FTEL as Tel, a.FCOMPANYNAME as CompanyName, isnull(a.FISDEFAULT, 0) as IsDefault, p.FNAME as PostName, a.FFORBIDSTATUS as ForbidStatus, stuff((select ',' + convert(nvarchar(20), c.FCOMPANYID) from T_BD_STAFFCOMPANY c where c.FSTAFFID = a.FID for xml path('')), 1, 1, '') as NCompany from T_BD_STAFF a left join T_BD_STAFFPOST sp on sp.FSTAFFID = a.FID left join T_BD_SUPPORTINFO p on p.FID = sp.FPOSTID;

-- V_BD_Stock: one row per T_BD_STOCK row; names through the keys (customer, staff, company, support info, ...)
create view V_BD_Stock as
select
    a.FID as Id,
    a.FFORBIDSTATUS as ForbidStatus,
    a.FNUMBER as Number,
    a.FNAME as Name,
    a.FCOUNTRYID as CountryId,
    j1.FNUMBER as CountryNumber,
    j1.FNAME as CountryName,
    a.FSTATE as State,
    a.FCITY as City,
    a.FADDRESS as Address,
    a.FREMARKS as Remarks,
    a.FCONTACT as Contact,
    a.FISSALETEL as IsSaleTel,
    a.FPHONE as Phone,
    a.FWORKHOURS as WorkHours,
    a.FPOSTCODE as PostCode,
    a.FCREATEDATE as CreateDate
from T_BD_STOCK a
    left join T_BD_SUPPORTINFO j1 on j1.FID = a.FCOUNTRYID;

-- V_BD_WarehouseCapacity: one row per T_BD_WAREHOUSECAPACITY row; names through the keys (customer, staff, company, support info, ...)
create view V_BD_WarehouseCapacity as
select
    a.FID as ID,
    a.FNAME as Name,
    a.FTOTALSTORAGE as TotalStorage,
    a.FUSEDSTORAGE as UsedStorage,
    a.FMAXSTORAGE as MaxStorage,
    a.FSEQUENCENO as SequenceNO,
    a.FREMARK as Remark,
    a.FCREATERID as CreaterId,
    j1.FNAME as CreaterName,
    a.FCREATEDATE as CreateDate,
    a.FMODIFIERID as ModifierID,
    j2.FNAME as ModifierName,
    a.FMODIFYDATE as ModifyDate
from T_BD_WAREHOUSECAPACITY a
    left join T_BD_STAFF j1 on j1.FID = a.FCREATERID
    left join T_BD_STAFF j2 on j2.FID = a.FMODIFIERID;

-- V_BD_ExpressOperationLog
create view V_BD_ExpressOperationLog as
select a.FBILLID as Id, b.FNAME as OperaterName, a.FOPERATETYPE as OperateType, a.FCONTENTS as Contents, a.FOPERATEDATE as OperateDate from T_SYS_OPERATIONLOG a left join T_BD_STAFF b on b.FID = a.FUSERID where a.FTABLENAME = 'T_SAL_DELIVERYEXPRESS';
