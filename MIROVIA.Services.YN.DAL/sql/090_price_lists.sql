-- 090_price_lists.sql: sales price lists (air / marine) and cost price lists (air / marine) with their entries.

-- used by CommonFunctionDALHelper, PriceListDALHelper
create table T_BD_AIRCOSTPRICELIST (
    FID bigint identity(1,1) primary key,
    FCALRADIO int,
    FCHANNELID bigint,
    FCHANNELNAME nvarchar(200),
    FCHARGINGMODE nvarchar(200),
    FCREATEDATE datetime default getdate(),
    FCREATERID bigint,
    FFORBIDDATE datetime,
    FFORBIDDERID bigint,
    FFORBIDSTATUS int not null default 0,
    FFREEWEIGHT int,
    FMODIFIERID bigint,
    FMODIFYDATE datetime,
    FREMARKS nvarchar(max)
);

-- used by PriceListDALHelper
create table T_BD_AIRCOSTPRICELISTENTITY (
    FID bigint identity(1,1) primary key,
    FAIRPRICELISTID bigint,
    FCREATERID int,
    FENDWEIGHT decimal(18,4),
    FFEEMODELID bigint,
    FFROMWEIGHT decimal(18,4),
    FISFIRSTWEIGHT int,
    FMODIFIERID int,
    FMODIFYDATE datetime,
    FPRICE decimal(18,4),
    FUNITWEIGHT decimal(18,4)
);

-- used by CommonFunctionDALHelper, PriceListDALHelper
create table T_BD_MARINECOSTPRICELIST (
    FID bigint identity(1,1) primary key,
    FCHANNELID bigint,
    FCHANNELNAME nvarchar(200),
    FCHANNELNUMBER nvarchar(200),
    FCREATEDATE datetime default getdate(),
    FCREATERID bigint,
    FFORBIDDATE datetime,
    FFORBIDDERID bigint,
    FFORBIDSTATUS int not null default 0,
    FMODIFIERID bigint,
    FMODIFYDATE datetime,
    FREMARKS nvarchar(max),
    FSUPPLIERNAME nvarchar(200),
    FSUPPLIERNUMBER nvarchar(200)
);

-- used by PriceListDALHelper
create table T_BD_MARINECOSTPRICELISTENTRY (
    FID bigint identity(1,1) primary key,
    FCREATERID bigint,
    FENDVOLUME decimal(18,4),
    FFROMVOLUME decimal(18,4),
    FMARINEPRICELISTID bigint,
    FMODIFIERID bigint,
    FMODIFYDATE datetime,
    FPRICE decimal(18,4),
    FSTARTVOLUME decimal(18,4),
    FVOLUMEWEIGHT int
);

-- used by CommonFunctionDALHelper
create table T_BD_MARINEPSHIPPINGPRICELIST (
    FID bigint identity(1,1) primary key,
    FCHANNELID bigint,
    FFORBIDSTATUS int not null default 0
);

-- used by CommonFunctionDALHelper, PriceListDALHelper
create table T_SAL_AIRPRICELIST (
    FID bigint identity(1,1) primary key,
    FCALRADIO int,
    FCHARGINGMODE nvarchar(200),
    FCREATEDATE datetime default getdate(),
    FCREATERID bigint,
    FCURRENCYID bigint,
    FCUSTOMERID bigint,
    FFORBIDDATE datetime,
    FFORBIDDERID bigint,
    FFORBIDSTATUS int not null default 0,
    FFREEWEIGHT int,
    FMODIFIERID bigint,
    FMODIFYDATE datetime,
    FNAME nvarchar(200),
    FREMARKS nvarchar(max),
    FSCHEMEID bigint,
    FSHIPPINGCHANNELID bigint,
    FSHIPPINGMETHODID bigint
);

-- used by PriceListDALHelper
create table T_SAL_AIRPRICELISTENTRY (
    FID bigint identity(1,1) primary key,
    FAIRPRICELISTID bigint,
    FCOUNTRYID bigint,
    FCREATEDATE datetime default getdate(),
    FCREATERID int,
    FENDWEIGHT decimal(18,4),
    FFEEMODELID bigint,
    FFORBIDDATE datetime,
    FFORBIDDERID bigint,
    FFORBIDSTATUS int not null default 0,
    FFROMWEIGHT decimal(18,4),
    FISFIRSTWEIGHT int,
    FMODIFIERID int,
    FMODIFYDATE datetime,
    FNAME nvarchar(200),
    FPRICE decimal(18,4),
    FTAXRATE decimal(18,4),
    FUNITWEIGHT decimal(18,4)
);

-- used by CommonFunctionDALHelper, PriceListDALHelper, WayBillDALHelper
create table T_SAL_MARINEPRICELIST (
    FID bigint identity(1,1) primary key,
    FCREATEDATE datetime default getdate(),
    FCREATERID bigint,
    FCURRENCYID bigint,
    FCURRENCYNAME nvarchar(200),
    FCUSTOMERID bigint,
    FFORBIDDATE datetime,
    FFORBIDDERID bigint,
    FFORBIDSTATUS int not null default 0,
    FMODIFIERID bigint,
    FMODIFYDATE datetime,
    FNAME nvarchar(200),
    FREMARKS nvarchar(max),
    FSCHEMEID bigint,
    FSHIPPINGCHANNELID bigint,
    FSHIPPINGCHANNELNAME nvarchar(200),
    FSHIPPINGMETHODID bigint,
    FSHIPPINGMETHODNAME nvarchar(200),
    FSYSMBOL nvarchar(200)
);

-- used by PriceListDALHelper, WayBillDALHelper
create table T_SAL_MARINEPRICELISTENTRY (
    FID bigint identity(1,1) primary key,
    FADDRATE decimal(18,4),
    FCOUNTRYID bigint,
    FCOUNTRYNAME nvarchar(200),
    FCREATEDATE datetime default getdate(),
    FCREATERID bigint,
    FENDVOLUME decimal(18,4),
    FFEEMODELID bigint,
    FFEEMODELNAME nvarchar(200),
    FFORBIDDATE datetime,
    FFORBIDDERID bigint,
    FFORBIDSTATUS int not null default 0,
    FFROMVOLUME decimal(18,4),
    FGOODSNATUREID bigint,
    FMARINEPRICELISTID bigint,
    FMODIFIERID bigint,
    FMODIFYDATE datetime,
    FNAME nvarchar(200),
    FPRICE decimal(18,4),
    FSTARTVOLUME decimal(18,4),
    FVOLUMEWEIGHT int
);

