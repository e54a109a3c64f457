-- 020_base_data.sql: base data written by WarehouseDALHelper, NoticeDALHelper, MemberCardInfoDALHelper,
-- OfflinePushMessageDALHelper, MarkAreaDALHelper, MerchandiseCatDALHelper, AppletMessageDALHelper,
-- SigForDALHelpr and UserDALHelper. Plainest form: identity key FID, columns F + the model property
-- names that CommonFunctionHelper.GetSearchFormate writes, forbid/creater/modifier columns where the
-- code uses them.
--
-- T_BD_WAREHOUSE, T_BD_COMPANY and T_BD_SUPPORTINFO are created in 001_loading_channels.sql
-- (T_BD_WAREHOUSE with FID, FNUMBER, FNAME only); T_BD_COMPANY.FSHORTNAME is added in 010_common.sql.
--
-- Read or written here but created elsewhere (by the customer, waybill and receipt jobs), with the
-- columns this file's helpers use:
--   T_BD_CUSTOMER(FID, FNUMBER, FNAME, FCOMPANY, FCURRENCYID, FOPENID, FFORBIDSTATUS)
--   T_SAL_WAYBILL(FID, FNUMBER, FTRACKNO, FSTATUS, FMARKS, FCOMPANYID, FCUSTOMERID, FSIGNFORDATE)
--   T_SAL_WAYBILL_FEE(FID, FWAYBILLID, FTOTALAMOUNT, FACTUALPAYMENT, FCOUPON, FPAYMENTSTATUS, FPAYMENTDATE,
--                     FWRITEOFFAMOUNT, FWRITEOFFSTATUS, FWRITEOFFDATE)
--   T_SAL_WAYBILL_R(FWAYBILLID, FRECEIPTID, FAMOUNT), T_SAL_WAYBILL_T(FWAYBILLID, FTRACKID, FCREATERID, FCREATEDATE)
--   T_BD_FILE(FTABLEDATAID, FFORTABLE, FFILEURL, FTYPE)
--   T_AR_RECEIPT(FID, FNUMBER, FCUSTOMERID, FCURRENCYID, FAMOUNT, FRECHARGEAMOUNT, FAUDITSTATUS, FCANCELSTATUS,
--                FACCOUNTID, FCOMPANYID, FPAYTYPE, FREMARKS)
--   T_AR_WRITEOFFRECORDS(FWRITEOFFSEQ, FCUSTOMERID, FCURRENCYID, FSRCTYPE, FSRCID, FWRITEOFFAMOUNT, FWRITEOFFTYPE,
--                        FCREATERID, FDISABLESTATUS)
--   T_AR_ACCOUNTSTATEMENT(FACCOUNTID, FSTATEMENTID, FAMOUNT, FTRANSACTIONTYPE, FCOMPANYID, FBALANCE, FREMARKS,
--                         FISDELETE, FRECEIPTID), T_BD_BANKACCOUNT(FID, FBALANCE)
--   T_BD_COUPONINFO(FID, FCOUPONAMOUNT, FLIMITAMOUNT), T_BD_CUSTOMER_COUPON(FID, FCUSTOMERID, FCOUPONID, FWAYBILLID,
--                         FISDISABLE, FENDDATE)

-- Warehouse (WarehouseDALHelper): owner company in FCOMPANYID, further companies in T_BD_WAREHOUSECOMPANY
alter table T_BD_WAREHOUSE add FADDRESS nvarchar(500);
alter table T_BD_WAREHOUSE add FCONTACT nvarchar(100);
alter table T_BD_WAREHOUSE add FTEL nvarchar(100);
alter table T_BD_WAREHOUSE add FREMARKS nvarchar(500);
alter table T_BD_WAREHOUSE add FCOMPANYID bigint;
alter table T_BD_WAREHOUSE add FFORBIDSTATUS int default 0;
alter table T_BD_WAREHOUSE add FFORBIDDERID bigint;
alter table T_BD_WAREHOUSE add FFORBIDDATE datetime;
alter table T_BD_WAREHOUSE add FCREATERID bigint;
alter table T_BD_WAREHOUSE add FCREATEDATE datetime default getdate();
alter table T_BD_WAREHOUSE add FMODIFIERID bigint;
alter table T_BD_WAREHOUSE add FMODIFYDATE datetime;

create table T_BD_WAREHOUSECOMPANY (
    FID bigint identity(1,1) primary key,
    FWAREHOUSEID bigint,
    FCOMPANYID bigint
);

-- Notices (NoticeDALHelper)
create table T_BD_NOTICE (
    FID bigint identity(1,1) primary key,
    FTITLE nvarchar(200),
    FCONTENT nvarchar(max),
    FCOMPANYID bigint,
    FFORBIDSTATUS int default 0,
    FFORBIDDERID bigint,
    FFORBIDDATE datetime,
    FCREATERID bigint,
    FCREATEDATE datetime default getdate(),
    FMODIFIERID bigint,
    FMODIFYDATE datetime
);

-- Member cards (MemberCardInfoDALHelper); FFORFREE 1 = given free to new customers,
-- FDISCOUNT 0..10 (10 = no discount), FVALIDDAYS 0 = no end date
create table T_BD_MEMBERCARD (
    FID bigint identity(1,1) primary key,
    FNAME nvarchar(200),
    FPRICE decimal(18,2),
    FDISCOUNT decimal(18,2),
    FVALIDDAYS int,
    FFORFREE int default 0,
    FREMARKS nvarchar(500),
    FCOMPANYID bigint,
    FFORBIDSTATUS int default 0,
    FFORBIDDERID bigint,
    FFORBIDDATE datetime,
    FCREATERID bigint,
    FCREATEDATE datetime default getdate(),
    FMODIFIERID bigint,
    FMODIFYDATE datetime
);

-- Member cards held by customers (MemberCardInfoDALHelper.GiveMemberCard / QueryMemberCardbyCustomer)
create table T_BD_CUSTOMER_MEMBERCARD (
    FID bigint identity(1,1) primary key,
    FCUSTOMERID bigint,
    FMEMBERCARDID bigint,
    FBEGDATE datetime,
    FENDDATE datetime,
    FCREATERID bigint,
    FCREATEDATE datetime default getdate()
);

-- Offline push messages (OfflinePushMessageDALHelper); FSTATUS '0' unread, '1' read
create table T_BD_OFFLINEPUSHMESSAGE (
    FID bigint identity(1,1) primary key,
    FOPENID nvarchar(100),
    FNICKNAME nvarchar(200),
    FUSERNAME nvarchar(200),
    FSCENE nvarchar(100),
    FCONTENT nvarchar(max),
    FPUSHDATE datetime,
    FCHANNELPATH nvarchar(500),
    FLONGCHANNELPATH nvarchar(1000),
    FSTATUS nvarchar(20) default '0',
    FCOMPANYNAME nvarchar(200),
    FCREATEDATE datetime default getdate(),
    FMODIFYDATE datetime
);

-- Mark to storage-area links per warehouse (MarkAreaDALHelper); FSTOCKID 0 = any warehouse
create table T_BD_MARKS_AREA (
    FID bigint identity(1,1) primary key,
    FSTOCKID bigint,
    FMARK nvarchar(200),
    FAREA nvarchar(100),
    FCREATEDATE datetime default getdate()
);

-- Customs-clearance merchandise and the customers it is pushed to (MerchandiseCatDALHelper)
create table T_BD_MERCHANDISECAT (
    FID bigint identity(1,1) primary key,
    FNAME nvarchar(200),
    FENAME nvarchar(200),
    FHSCODE nvarchar(50),
    FUNIT nvarchar(50),
    FPRICE decimal(18,2),
    FREMARKS nvarchar(500),
    FCREATERID bigint,
    FCREATEDATE datetime default getdate()
);

create table T_BD_MERCHANDISECAT_CUSTOMER (
    FID bigint identity(1,1) primary key,
    FMERCHANDISECATID bigint,
    FCUSTOMERID bigint,
    FCREATERID bigint,
    FCREATEDATE datetime default getdate()
);

-- Mini-program messages waiting to be sent (AppletMessageDALHelper); FCONTENT is the message JSON with
-- lower-case keys, ISPUSH '未推送' / '已推送' (ExpressDALHelper reads ISPUSH by FCONTENT's "expressno")
create table T_BD_PUSH (
    FID bigint identity(1,1) primary key,
    FOPENID nvarchar(100),
    FTEMPLATEID nvarchar(200),
    FPUSHTYPE nvarchar(50),
    FCONTENT nvarchar(max),
    ISPUSH nvarchar(20) default '未推送',
    FCOMPANYNAME nvarchar(200),
    FCREATERID bigint,
    FCREATEDATE datetime default getdate(),
    FPUSHDATE datetime
);

-- Delivery scans and sign-fors from the mobile client (SigForDALHelpr); FTYPE '发件' or '签收'
create table T_SAL_WAYBILL_SIGNFOR (
    FID bigint identity(1,1) primary key,
    FWAYBILLID bigint,
    FTYPE nvarchar(20),
    FSIGNFORNAME nvarchar(100),
    FSIGNFORTEL nvarchar(100),
    FREMARKS nvarchar(500),
    FISPUSH int default 0,
    FCREATERID bigint,
    FCREATEDATE datetime default getdate()
);

-- Staff, their companies and posts (UserDALHelper; joined for creator names by many queries).
-- A post is a support info row (T_BD_STAFFPOST.FPOSTID -> T_BD_SUPPORTINFO.FID, e.g. 销售员 numbered SALES).
create table T_BD_STAFF (
    FID bigint identity(1,1) primary key,
    FNUMBER nvarchar(100),
    FNAME nvarchar(200),
    FENAME nvarchar(200),
    FTEL nvarchar(100),
    FCOMPANYNAME nvarchar(500),
    FNCOMPANY nvarchar(500),
    FFORBIDSTATUS int default 0,
    FFORBIDDERID bigint,
    FFORBIDDATE datetime,
    FCREATERID bigint,
    FCREATEDATE datetime default getdate(),
    FMODIFIERID bigint,
    FMODIFYDATE datetime
);

create table T_BD_STAFFCOMPANY (
    FID bigint identity(1,1) primary key,
    FSTAFFID bigint,
    FCOMPANYID bigint
);

create table T_BD_STAFFPOST (
    FID bigint identity(1,1) primary key,
    FSTAFFID bigint,
    FPOSTID bigint
);
