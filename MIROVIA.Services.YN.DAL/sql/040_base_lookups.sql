-- 040_base_lookups.sql: base data and lookups (currencies, shipping channels, channel suppliers, companies,
-- menus, shelves, warehouse capacity, activities, expenses, serials), and the columns the code uses on the
-- base-data tables of 001/010/020 that those files do not create (alter table ... add).

-- used by WayBillDALHelper
create table T_BD_ABNORMAL (
    FID bigint identity(1,1) primary key,
    FABNORMALCAUSE nvarchar(200),
    FCREATEDATE datetime default getdate(),
    FCREATENAME nvarchar(200),
    FCREATERID bigint,
    FWAYBILLID bigint,
    FWAYBILLNUMBER nvarchar(200)
);

-- used by ReceiptDALHelper
create table T_BD_ACCOUNTCOMPANY (
    FID bigint identity(1,1) primary key,
    FACCOUNTID bigint,
    FCOMPANYID bigint
);

-- used by ActivityDALHelper
create table T_BD_ACTIVITY (
    FID bigint identity(1,1) primary key,
    FBIZTYPE nvarchar(200),
    FCOMPANYID bigint,
    FCONTENT nvarchar(max),
    FCREATEDATE datetime default getdate(),
    FCREATERID bigint,
    FMODIFIERID bigint,
    FMODIFYDATE datetime,
    FORIGINALLINK nvarchar(200),
    FPICTHUMB nvarchar(200),
    FPICURL nvarchar(max),
    FREMARKS nvarchar(max),
    FSUMMARY nvarchar(200),
    FTITLE nvarchar(200)
);

-- used by BaseDataDALHelper
create table T_BD_CHANNELNO (
    FID bigint identity(1,1) primary key,
    FCREATEDATE datetime default getdate(),
    FCREATERID bigint,
    FEXPRESSNO nvarchar(200),
    FSHIPPINGCHANNELID bigint,
    FUSED nvarchar(200)
);

-- used by BaseDataDALHelper, WayBillDALHelper
create table T_BD_CHANNEL_SUPPLIER (
    FID bigint identity(1,1) primary key,
    FACCOUNT nvarchar(200),
    FCHANNELNAME nvarchar(200),
    FCOMPANYID bigint,
    FCOMPANYNAME nvarchar(200),
    FCOUNTRYID bigint,
    FCOUNTRYNAME nvarchar(200),
    FCREATEDATE datetime default getdate(),
    FCREATEID bigint,
    FCREATERNAME nvarchar(200),
    FFORBIDDATE datetime,
    FFORBIDDERID bigint,
    FFORBIDDERNAME nvarchar(200),
    FFORBIDSTATUS int not null default 0,
    FGOODSNATUREID bigint,
    FGOODSNATURENAME nvarchar(200),
    FMODIFERNAME nvarchar(200),
    FMODIFIERID bigint,
    FMODIFYDATE datetime,
    FNUMBER nvarchar(200),
    FPRINTFORMATID bigint,
    FPRINTFORMATNAME nvarchar(200),
    FREMARK nvarchar(max),
    FSUPPLIERID bigint,
    FSUPPLIERNAME nvarchar(200)
);

-- T_BD_COMPANY: columns the code uses that the table above lacks
alter table T_BD_COMPANY add FCITY nvarchar(200);
alter table T_BD_COMPANY add FCOMPANYCODE nvarchar(200);
alter table T_BD_COMPANY add FCOMPANYENNAME nvarchar(200);
alter table T_BD_COMPANY add FCONTACTNAME nvarchar(200);
alter table T_BD_COMPANY add FCOUNTRYID bigint;
alter table T_BD_COMPANY add FCREATEDATE datetime default getdate();
alter table T_BD_COMPANY add FCREATERNAME nvarchar(200);
alter table T_BD_COMPANY add FFORBIDDATE datetime;
alter table T_BD_COMPANY add FFORBIDDERID bigint;
alter table T_BD_COMPANY add FFORBIDSTATUS int default 0;
alter table T_BD_COMPANY add FLOCALEID bigint;
alter table T_BD_COMPANY add FMODIFIERID bigint;
alter table T_BD_COMPANY add FMODIFYDATE datetime;
alter table T_BD_COMPANY add FPHONE nvarchar(200);
alter table T_BD_COMPANY add FPOSTCODE nvarchar(200);
alter table T_BD_COMPANY add FQQNUMBER nvarchar(200);
alter table T_BD_COMPANY add FREMARKS nvarchar(max);
alter table T_BD_COMPANY add FSTATE nvarchar(200);
alter table T_BD_COMPANY add FSTREET nvarchar(200);
alter table T_BD_COMPANY add FWEBSITE nvarchar(200);
alter table T_BD_COMPANY add FWECHATNUMBER nvarchar(200);

-- used by BaseDataDALHelper
create table T_BD_COMPANYCODE (
    FID bigint identity(1,1) primary key,
    FCODE nvarchar(200),
    FCOMPANYID bigint
);

-- used by PriceListDALHelper
create table T_BD_COMPANY_SCHEMA (
    FID bigint identity(1,1) primary key,
    FCOMPANYID bigint,
    FSCHEMAID bigint
);

-- used by WayBillDALHelper
create table T_BD_COMPANY_SERIAL (
    FID bigint identity(1,1) primary key,
    FCOMPANYID bigint,
    FSERIALNO bigint
);

-- used by Bill.WayBillDALHelper, CommonDALHelper, ContainerDALHelper, CustomerDALHelper, PriceListDALHelper, ReceiptDALHelper, WayBillDALHelper
create table T_BD_CURRENCY (
    FID bigint identity(1,1) primary key,
    FNAME nvarchar(200),
    FNUMBER nvarchar(200),
    FSYSMBOL nvarchar(200)
);

-- used by ContainerDALHelper, WayBillDALHelper
create table T_BD_EXPENSE (
    FID bigint identity(1,1) primary key,
    FAMOUNT decimal(18,4),
    FCURRENCYID bigint,
    FCURRENCYNAME nvarchar(200),
    FEXCHANGERATE decimal(18,8),
    FFEETYPEID bigint,
    FFEETYPENAME nvarchar(200),
    FPAYMENTMETHOD nvarchar(200),
    FWAYBILLID bigint
);

-- T_BD_LOADINGCHANNELS: columns the code uses that the table above lacks
alter table T_BD_LOADINGCHANNELS add FCOMPANYNAME nvarchar(200);
alter table T_BD_LOADINGCHANNELS add FISVIEWCHANNEL int;
alter table T_BD_LOADINGCHANNELS add FNCOMPANYNAME nvarchar(200);
alter table T_BD_LOADINGCHANNELS add FSHIPPINGCHANNELNAME nvarchar(200);
alter table T_BD_LOADINGCHANNELS add FSHIPPINGCHANNELNUMBER nvarchar(200);
alter table T_BD_LOADINGCHANNELS add FSTOCKNAME nvarchar(200);

-- T_BD_MEMBERCARD: columns the code uses that the table above lacks
alter table T_BD_MEMBERCARD add FCOMPANYNAME nvarchar(200);

-- used by BaseDataDALHelper
create table T_BD_MENU (
    FID bigint identity(1,1) primary key,
    FAUTHORITY nvarchar(200),
    FCHECKED int,
    FCREATEDATE datetime default getdate(),
    FCREATERID bigint,
    FFORBIDDATE datetime,
    FFORBIDDERID bigint,
    FFORBIDSTATUS int not null default 0,
    FICON nvarchar(200),
    FISSHORTCUT int,
    FMENUENNAME nvarchar(200),
    FMENUGROUPENNAME nvarchar(200),
    FMENUGROUPID bigint,
    FMENUGROUPNAME nvarchar(200),
    FMENUNAME nvarchar(200),
    FMENUTYPE nvarchar(200),
    FMODIFIERID bigint,
    FMODIFYDATE datetime,
    FPARENTID bigint,
    FSORTORDER int,
    FURL nvarchar(max)
);

-- T_BD_PEERSINFO: columns the code uses that the table above lacks
alter table T_BD_PEERSINFO add FCOMPANYENNAME nvarchar(200);

-- used by WayBillDALHelper
create table T_BD_PORTINFO (
    FID bigint identity(1,1) primary key,
    FNAME nvarchar(200)
);

-- used by BaseDataDALHelper
create table T_BD_POSTMENU (
    FID bigint identity(1,1) primary key,
    FCREATEDATE datetime default getdate(),
    FCREATERID bigint,
    FMENUID bigint,
    FPOSTID bigint
);

-- used by BaseDataDALHelper, ExpressDALHelper
create table T_BD_SHELF (
    FID bigint identity(1,1) primary key,
    FAREA nvarchar(200),
    FCREATEDATE datetime default getdate(),
    FCREATERID bigint,
    FLEVEL int,
    FLOCATION nvarchar(200),
    FMODIFIERID bigint,
    FMODIFYDATE datetime,
    FREMARK nvarchar(max),
    FSHELF nvarchar(200)
);

-- used by Bill.WayBillDALHelper, ContainerDALHelper, PriceListDALHelper, WayBillDALHelper
create table T_BD_SHIPPINGCHANNEL (
    FID bigint identity(1,1) primary key,
    FBILLINGMETHOD nvarchar(200),
    FCALRADIO decimal(18,4),
    FCHARGINGMODE nvarchar(200),
    FENAME nvarchar(200),
    FFORBIDSTATUS int not null default 0,
    FFREEWEIGHT decimal(18,4),
    FNAME nvarchar(200),
    FNUMBER nvarchar(200),
    FSHIPPINGMETHODID bigint
);

-- used by ExpressDALHelper
create table T_BD_SHIPPINGCHANNELENTRY (
    FID bigint identity(1,1) primary key
);

-- used by CustomerDALHelper, WayBillDALHelper
create table T_BD_SHIPPINGCHANNEL_G (
    FID bigint identity(1,1) primary key,
    FGOODSNATUREID bigint,
    FSHIPPINGCHANNELID bigint
);

-- used by BaseDataDALHelper
create table T_BD_SHORTCUTMENU (
    FID bigint identity(1,1) primary key,
    FCREATEDATE datetime default getdate(),
    FCREATERID bigint,
    FMENUID bigint,
    FSTAFFID bigint
);

-- T_BD_STAFF: columns the code uses that the table above lacks
alter table T_BD_STAFF add FISDEFAULT int;

-- T_BD_STOCK: columns the code uses that the table above lacks
alter table T_BD_STOCK add FCOUNTRYNAME nvarchar(200);
alter table T_BD_STOCK add FCOUNTRYNUMBER nvarchar(200);
alter table T_BD_STOCK add FNCOMPANYNAME nvarchar(200);
alter table T_BD_STOCK add FTEL nvarchar(200);

-- used by BaseDataDALHelper
create table T_BD_STOCKCOMPANY (
    FID bigint identity(1,1) primary key,
    FCOMPANYID bigint,
    FSTOCKID bigint
);

-- T_BD_WAREHOUSE: columns the code uses that the table above lacks
alter table T_BD_WAREHOUSE add FCOMPANYNAME nvarchar(200);
alter table T_BD_WAREHOUSE add FCUSTOMERID bigint;
alter table T_BD_WAREHOUSE add FENAME nvarchar(200);
alter table T_BD_WAREHOUSE add FNCOMPANY nvarchar(200);
alter table T_BD_WAREHOUSE add FNCOMPANYNAME nvarchar(200);
alter table T_BD_WAREHOUSE add FSTAFFID bigint;

-- used by BaseDataDALHelper
create table T_BD_WAREHOUSECAPACITY (
    FID bigint identity(1,1) primary key,
    FCREATEDATE datetime default getdate(),
    FCREATERID bigint,
    FMAXSTORAGE nvarchar(200),
    FMODIFIERID bigint,
    FMODIFYDATE datetime,
    FNAME nvarchar(200),
    FREMARK nvarchar(max),
    FSEQUENCENO nvarchar(200),
    FTOTALSTORAGE decimal(18,4),
    FUSEDSTORAGE nvarchar(200)
);

