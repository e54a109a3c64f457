-- 010_common.sql: tables and views read and written by the common DAL helpers
-- (CommonDALHelper, CommonCache).
--
-- T_BD_SUPPORTINFO(FID, FNUMBER, FNAME) and T_BD_COMPANY(FID, FCOMPANYNAME) are created in
-- 001_loading_channels.sql; the ALTER lines below add the other columns the common helpers and
-- the views read.
-- The views also read T_BD_STAFF(FID, FNUMBER, FNAME), and QueryRate reads
-- T_BD_CURRENCY(FID, FNUMBER, FNAME); those tables are not created here.

-- Operation log (CommonDALHelper.WriteOperateLog / WriteOperateLog_E); columns F + OperationLogModel
create table T_SYS_OPERATIONLOG (
    FID bigint identity(1,1) primary key,
    FUSERID bigint,
    FBILLID bigint,
    FTABLENAME nvarchar(100),
    FOPERATEDATE datetime,
    FOPERATETYPE nvarchar(100),
    FCONTENTS nvarchar(max),
    FJSONDATA nvarchar(max),
    FREMARKS nvarchar(500)
);

-- Customer operation log (CustomerDALHelper.QueryCustomerOperateLog): Id is the customer id
create view V_BD_CustomerOperationLog as
select a.FBILLID as Id, b.FNAME as OperaterName, a.FOPERATETYPE as OperateType, a.FCONTENTS as Contents, a.FOPERATEDATE as OperateDate
from T_SYS_OPERATIONLOG a
left join T_BD_STAFF b on b.FID = a.FUSERID
where a.FTABLENAME = 'T_BD_CUSTOMER';

-- Waybill operation log (WayBillDALHelper.QueryOrderOperateLog): Id is the waybill id
create view V_BD_OrderOperationLog as
select a.FBILLID as Id, b.FNAME as OperaterName, a.FOPERATETYPE as OperateType, a.FCONTENTS as Contents, a.FOPERATEDATE as OperateDate
from T_SYS_OPERATIONLOG a
left join T_BD_STAFF b on b.FID = a.FUSERID
where a.FTABLENAME = 'T_SAL_WAYBILL';

-- Customer number serial per salesperson (CommonDALHelper.GetCustomerNumber); FSALEERID 0 = no salesperson
create table T_BD_CUSTOMER_SERIAL (
    FID bigint identity(1,1) primary key,
    FSALEERID bigint,
    FSERIALNO bigint
);

-- Support info types (the type number, e.g. ZCGJ, GX, CYFS, is what the code asks for)
create table T_BD_SUPPORTINFOTYPE (
    FID bigint identity(1,1) primary key,
    FNUMBER nvarchar(50),
    FNAME nvarchar(100)
);

alter table T_BD_SUPPORTINFO add FENAME nvarchar(200);
alter table T_BD_SUPPORTINFO add FCODE nvarchar(100);
alter table T_BD_SUPPORTINFO add FSUPPORTINFOTYPEID bigint;
alter table T_BD_SUPPORTINFO add FSEQ int;
-- FREMARKS '': a track's location, joined into track names with + (TrackDALHelper.QueryWayBillTrack)
alter table T_BD_SUPPORTINFO add FREMARKS nvarchar(500) default '';
alter table T_BD_SUPPORTINFO add FISDEFAULT int;
alter table T_BD_SUPPORTINFO add FCOMPANYID bigint;
alter table T_BD_SUPPORTINFO add FFORBIDSTATUS int default 0;
alter table T_BD_SUPPORTINFO add FFORBIDDERID bigint;
alter table T_BD_SUPPORTINFO add FFORBIDDATE datetime;
alter table T_BD_SUPPORTINFO add FCREATERID bigint;
alter table T_BD_SUPPORTINFO add FCREATEDATE datetime;
alter table T_BD_SUPPORTINFO add FMODIFIERID bigint;
alter table T_BD_SUPPORTINFO add FMODIFYDATE datetime;

-- Support info view (CommonCache support-info cache, CommonDALHelper.QuerySupportInfo / GetSupporInfoId,
-- and the code's own queries on V_BD_SupportInfo)
create view V_BD_SupportInfo as
select a.FID as Id, a.FNUMBER as Number, a.FNAME as Name, a.FENAME as EName, a.FREMARKS as Remarks, a.FSEQ as Seq,
    a.FSUPPORTINFOTYPEID as SupportInfoTypeId, b.FNUMBER as SupporInfoTypeNumber, b.FNAME as SupportInfoTypeName,
    a.FFORBIDSTATUS as ForbidStatus, c.FNAME as ForbidderName, a.FFORBIDDATE as Forbiddate,
    d.FNAME as ModiferName, a.FMODIFYDATE as ModifyDate, e.FNAME as CreaterName, a.FCREATEDATE as CreateDate,
    a.FCOMPANYID as CompanyId, f.FCOMPANYNAME as CompanyName, a.FISDEFAULT as IsDefault, a.FCODE as Code
from T_BD_SUPPORTINFO a
left join T_BD_SUPPORTINFOTYPE b on b.FID = a.FSUPPORTINFOTYPEID
left join T_BD_STAFF c on c.FID = a.FFORBIDDERID
left join T_BD_STAFF d on d.FID = a.FMODIFIERID
left join T_BD_STAFF e on e.FID = a.FCREATERID
left join T_BD_COMPANY f on f.FID = a.FCOMPANYID;

-- Company columns read by the company cache (CommonCache.GetCompanyInfo, GetHeadCompanyId, GetCompanyName);
-- FCOMPANYTYPE '总公司' marks the head company, FDOMAINNAME holds the company's domains (comma separated)
alter table T_BD_COMPANY add FSHORTNAME nvarchar(100);
alter table T_BD_COMPANY add FCOMPANYTYPE nvarchar(50);
alter table T_BD_COMPANY add FDOMAINNAME nvarchar(500);
alter table T_BD_COMPANY add FGZHAPPID nvarchar(100);
alter table T_BD_COMPANY add FGZHAPPKEY nvarchar(200);
alter table T_BD_COMPANY add FSALERID bigint;
alter table T_BD_COMPANY add FSCHEMEID bigint;
alter table T_BD_COMPANY add FCURRENCYID bigint;
alter table T_BD_COMPANY add FISSHOWVLOUNM nvarchar(10);

-- Stock (CommonDALHelper.JudgeStockRepeat; BaseDataDALHelper writes it through StockModel)
create table T_BD_STOCK (
    FID bigint identity(1,1) primary key,
    FNUMBER nvarchar(100),
    FNAME nvarchar(200),
    FCOUNTRYID bigint,
    FSTATE nvarchar(100),
    FCITY nvarchar(100),
    FADDRESS nvarchar(500),
    FPOSTCODE nvarchar(50),
    FCONTACT nvarchar(100),
    FPHONE nvarchar(100),
    FWORKHOURS nvarchar(200),
    FISSALETEL nvarchar(10),
    FREMARKS nvarchar(500),
    FCOMPANYID bigint,
    FSALEERID bigint,
    FFORBIDSTATUS int default 0,
    FFORBIDDERID bigint,
    FFORBIDDATE datetime,
    FCREATERID bigint,
    FCREATEDATE datetime,
    FMODIFIERID bigint,
    FMODIFYDATE datetime
);

-- Peers (sender company) info (CommonDALHelper.QueryPeersInfo, CommonFunctionDALHelper.JudgePeersInfoRepeat)
create table T_BD_PEERSINFO (
    FID bigint identity(1,1) primary key,
    FCUSTOMERID bigint,
    FCOMPANYID bigint,
    FCOMPANYNAME nvarchar(200),
    FCOMPANYLOGO nvarchar(500),
    FSHIPTOADDR nvarchar(500),
    FSHIPTOTEL nvarchar(100),
    FISSHOW int,
    FREMARKS nvarchar(500),
    FFORBIDSTATUS int default 0,
    FCREATERID bigint,
    FCREATEDATE datetime,
    FMODIFIERID bigint,
    FMODIFYDATE datetime
);

create view V_BD_PeersInfo as
select a.FID as Id, a.FCUSTOMERID as CustomerId, a.FCOMPANYID as CompanyId, a.FCOMPANYNAME as CompanyName,
    a.FCOMPANYLOGO as CompanyLogo, a.FSHIPTOADDR as ShipToAddr, a.FSHIPTOTEL as ShipToTel, a.FISSHOW as IsShow,
    a.FREMARKS as Remarks, a.FFORBIDSTATUS as ForbidStatus
from T_BD_PEERSINFO a;

-- Exchange rates (CommonDALHelper.QueryRate): 1 unit of FCURRENCYID = FEXCHANGERATE units of FEXCHANGECURRENCYID
create table T_BD_EXCHANGERATE (
    FID bigint identity(1,1) primary key,
    FCURRENCYID bigint,
    FEXCHANGECURRENCYID bigint,
    FEXCHANGERATE decimal(18,8),
    FFORBIDSTATUS int default 0,
    FCREATERID bigint,
    FCREATEDATE datetime
);
