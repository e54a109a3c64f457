-- 060_containers.sql: containers (柜子, T_SAL_CONTAINER; status strings of ContainerStatus), their waybill
-- lines (T_SAL_CONTAINER_W), tracks, fees, overseas-warehouse cabinet waybills, lines and unloading, export marks.

-- used by ContainerDALHelper, WayBillDALHelper
create table T_BD_CONTAINER_EXPORT (
    FID bigint identity(1,1) primary key,
    FAUDITSTATUS int,
    FCOMPANY bigint,
    FCONTAINERID bigint,
    FCUSTOMERID bigint,
    FCUSTOMERNUMBER nvarchar(200),
    FINSIDENO nvarchar(200),
    FINVOICENO nvarchar(200),
    FISEXPORTCONTAINER int,
    FISEXPORTINVOICE int,
    FLOADINGDATE datetime,
    FSALERID bigint
);

-- used by ContainerController, ContainerDALHelper
create table T_SAL_CABINETLINE (
    FID bigint identity(1,1) primary key,
    FAREA nvarchar(200),
    FDRIVERID bigint,
    FLINEID bigint,
    FNUMBER nvarchar(200)
);

-- used by ContainerController, ContainerDALHelper
create table T_SAL_CABINETWAYBILL (
    FID bigint identity(1,1) primary key,
    FADDRESS nvarchar(max),
    FCABINETLINEID bigint,
    FCBM decimal(18,4),
    FCHECKINDATE datetime,
    FCHECKINOPERAERID bigint,
    FCHECKOUTDATE datetime,
    FCHECKOUTOPERAERID bigint,
    FCONSIGNEE nvarchar(200),
    FCONTAINERNO nvarchar(200),
    FCREATEDATE datetime default getdate(),
    FCREATERID bigint,
    FCTN int,
    FDELIVERYDATE datetime,
    FDONO nvarchar(200),
    FDONOTYPE nvarchar(200),
    FGOODSNAME nvarchar(200),
    FJOBNO nvarchar(200),
    FMARKNO nvarchar(200),
    FMODIFIERID bigint,
    FMODIFYDATE datetime,
    FOUTCTN int,
    FPHONE nvarchar(200),
    FPOSTCODE nvarchar(200),
    FSHELFNO nvarchar(200),
    FSIGNINDATE datetime,
    FSTATE nvarchar(200),
    FSTATUS nvarchar(50),
    FUNLOADINGCTN int,
    FWEIGHTA decimal(18,4)
);

-- No FMARKS: model properties (GetSearchFormate) that other statements name
-- unqualified next to a table that has them (TrackDALHelper.cs:1209), so one table only.
-- used by ContainerDALHelper, HomePageDALHelper, TrackDALHelper, WayBillDALHelper
create table T_SAL_CONTAINER (
    FID bigint identity(1,1) primary key,
    FACTUALCLEARANCEAMOUNT decimal(18,4),
    FACTUALDECLARAMOUNT decimal(18,4),
    FACTUALDELIVERYAMOUNT decimal(18,4),
    FARRIVALENDSTOCKDATE datetime,
    FBLNO nvarchar(200),
    FCABINETTYPE bigint,
    FCABINETTYPEID bigint,
    FCABINETTYPENAME nvarchar(200),
    FCARGOLOADINGMETHODID bigint,
    FCARGOMODEID bigint,
    FCARGOMODENAME nvarchar(200),
    FCARGOMODENUMBER nvarchar(200),
    FCARGOSTOWAGEMODEID bigint,
    FCARGOSTOWAGEMODENAME nvarchar(200),
    FCMHC nvarchar(200),
    FCOMPANYID bigint,
    FCORGOLOADINGMETHOD nvarchar(200),
    FCREATEDATE datetime default getdate(),
    FCREATERID bigint,
    FCREATERNAME nvarchar(200),
    FCUSTOMSCLEARANCEDAYS int,
    FCUSTOMSDECLARATIONDAYS int,
    FDFDATE datetime,
    FENDPORTID bigint,
    FENDPORTNAME nvarchar(200),
    FENDPORTNUMBER nvarchar(200),
    FENDSTOCKID bigint,
    FENDSTOCKNAME nvarchar(200),
    FESTIMATEDARRIVALDATE datetime,
    FETDDATE datetime,
    FEXPECTEDDELIVERYDATE datetime,
    FEXTERNALNO nvarchar(200),
    FFINISHDATE datetime,
    FFINISHOPERATOR nvarchar(200),
    FFORBIDDATE datetime,
    FFORBIDDERID bigint,
    FFORBIDDERNAME nvarchar(200),
    FFORBIDSTATUS int not null default 0,
    FFROMPORTID bigint,
    FFROMPORTNAME nvarchar(200),
    FFXDATE datetime,
    FHANDLECOMPANYID bigint,
    FHANDLECOMPANYNAME nvarchar(200),
    FINSIDENO nvarchar(200),
    FISCLEARANCEPERSON int,
    FISDECLARANT int,
    FISDELIVER int,
    FJOBNO nvarchar(200),
    FLOADINGDATE datetime,
    FLOGISTICSID bigint,
    FMODIFERNAME nvarchar(200),
    FMODIFIERID bigint,
    FMODIFYDATE datetime,
    FNEWTRACK nvarchar(max),
    FQTY int,
    FREMARKS nvarchar(max),
    FSHIPPINGCOMPANYID bigint,
    FSHIPPINGCOMPANYNAME nvarchar(200),
    FSHIPPINGDAYS int,
    FSTARTDATE datetime,
    FSTATUS nvarchar(50),
    FSTOCKID bigint,
    FSTOCKNAME nvarchar(200),
    FSTORAGEDAYS int,
    FTDCDATE datetime,
    FTITLENO nvarchar(200),
    FYDGDATE datetime,
    FYLGDATE datetime
);

-- used by ContainerDALHelper
create table T_SAL_CONTAINER_FEE (
    FID bigint identity(1,1) primary key,
    FCONTAINERID bigint,
    FFEETYPEID bigint
);

-- used by Bill.WayBillDALHelper, ContainerDALHelper, TrackDALHelper; FREMARKS '' as in T_SAL_WAYBILL_T (QueryWayBillTrack)
create table T_SAL_CONTAINER_T (
    FID bigint identity(1,1) primary key,
    FCONTAINERID bigint,
    FCREATEDATE datetime default getdate(),
    FCREATERID bigint,
    FIDS nvarchar(max),
    FINSIDENO nvarchar(200),
    FLOCATION nvarchar(200),
    FNUMBER nvarchar(200),
    FREMARKS nvarchar(max) default '',
    FSTAGE nvarchar(200),
    FTRACKID bigint,
    FTRACKNAME nvarchar(max),
    FWAYBILLID bigint
);

-- No FCARGOSTOWAGEMODEID, FNUMBER, FSHIPPINGCHANNELID: model properties (GetSearchFormate) that other statements name
-- unqualified next to a table that has them (ContainerDALHelper.WaybillChecks.cs:49, ContainerDALHelper.LoadingImports.cs:122, ContainerDALHelper.LoadingImports.cs:298), so one table only.
-- used by Bill.WayBillDALHelper, ContainerDALHelper, WayBillDALHelper
create table T_SAL_CONTAINER_W (
    FID bigint identity(1,1) primary key,
    FBOXNO nvarchar(200),
    FCONTAINERID bigint,
    FISAPPEND nvarchar(50),
    FISSCAN nvarchar(50) default '0',
    FLOADINGPOSITION nvarchar(200),
    FQTY int,
    FSCANDATE datetime,
    FSEQ int,
    FSERIALNUMBER nvarchar(200),
    FSHIPPINGMETHODID bigint,
    FSTOCKID bigint,
    FVOLUME decimal(18,4),
    FVOLUMEID bigint,
    FWAYBILLID bigint,
    FWEIGHT decimal(18,4)
);

-- used by ContainerDALHelper
create table T_SAL_UNLOADINGCABINET (
    FID bigint identity(1,1) primary key,
    FCONTAINERID bigint,
    FCREATERID bigint,
    FCTN int,
    FOUTCTN int,
    FUNLOADINGCTN int,
    FWAYBILLNUMBER nvarchar(200)
);

