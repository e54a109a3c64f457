-- 070_express.sql: express parcels (快递, T_SAL_DELIVERYEXPRESS; status strings of ExpressStatus), their
-- volumes, products, images, parcels (T_SAL_PARCEL_V) and purchase orders (代购: 商品信息, 购物车信息, 订单表).

-- No FWAYBILLID: model properties (GetSearchFormate) that other statements name
-- unqualified next to a table that has them (ExpressDALHelper.InspectionPhotos.cs:295), so one table only.
-- used by BaseDataDALHelper, ContainerDALHelper, CustomerDALHelper, ExpressDALHelper, WayBillDALHelper
create table T_SAL_DELIVERYEXPRESS (
    FID bigint identity(1,1) primary key,
    FBATCHNUMBER nvarchar(200),
    FCOMPANY bigint,
    FCOMPANYID bigint,
    FCOMPANYNAME nvarchar(200),
    FCREATEDATE datetime default getdate(),
    FCREATERID bigint,
    FCUSTOMERID bigint,
    FCUSTOMERNAME nvarchar(200),
    FCUSTOMERNUMBER nvarchar(200),
    FCUSTOMERVOLUME decimal(18,4),
    FDELIVERYDATE datetime,
    FEXPRESSCOMPANY nvarchar(200),
    FEXPRESSIMAGE nvarchar(max),
    FEXPRESSNO nvarchar(200),
    FEXPRESSTYPE nvarchar(200),
    FGOODSNAME nvarchar(200),
    FGOODSNATUREID bigint,
    FGOODSNATURENAME nvarchar(200),
    FGOODSVALUE decimal(18,4),
    FGROUPID bigint,
    FGROUPNAME nvarchar(200),
    FHEIGHT decimal(18,4),
    FIMAGECOUNT int,
    FIMAGEID bigint,
    FIMAGEURI nvarchar(max),
    FISDELAY int,
    FISFORECAST int,
    FISGROUP int,
    FISOPEN int,
    FISORDER nvarchar(50),
    FISSHOWVLOUNM nvarchar(10),
    FLENGTH decimal(18,4),
    FMARKS nvarchar(200),
    FMODIFIERID bigint,
    FMODIFYDATE datetime,
    FMODIFYNAME nvarchar(200),
    FOMNIPOTENT nvarchar(200),
    FORDERNUMBER nvarchar(200),
    FORDERSTATUS nvarchar(50),
    FORDERTYPE nvarchar(200),
    FPACKINGDATE datetime,
    FPACKINGUSERID bigint,
    FPAIDAMOUNT decimal(18,4),
    FPCS int,
    FPOSTSTATIONNAME nvarchar(200),
    FPRIMARYID bigint,
    FPRINTCOUNT int,
    FPUTAWAYDATE datetime,
    FQTY int,
    FREJECTDATE datetime,
    FREJECTSTATUS int,
    FRELMARKDATE datetime,
    FRELMARKSUSERID bigint,
    FRELMARKUSERID bigint,
    FREMARKS nvarchar(max),
    FSALEERID bigint,
    FSHELFNO nvarchar(200),
    FSHELFSTATUS nvarchar(50),
    FSHIPPINGMARKSID bigint,
    FSTATUS nvarchar(50),
    FSTOCKID bigint,
    FSTOCKNAME nvarchar(200),
    FSTORAGEDATE datetime,
    FSTUFFDATE datetime,
    FSTUFFUSERID bigint,
    FSUPPLIER nvarchar(200),
    FVOLUME decimal(18,4),
    FWEIGHT decimal(18,4),
    FWIDTH decimal(18,4),
    订单表GUID uniqueidentifier
);

-- used by ExpressDALHelper, WayBillDALHelper
create table T_SAL_DELIVERYEXPRESS_I (
    FID bigint identity(1,1) primary key,
    FCREATEDATE datetime default getdate(),
    FCREATERID bigint,
    FEXPRESSID bigint,
    FEXPRESSNO nvarchar(200),
    FIMAGEURI nvarchar(max)
);

-- used by ExpressDALHelper
create table T_SAL_DELIVERYEXPRESS_P (
    FID bigint identity(1,1) primary key,
    FEXPRESSID bigint,
    FPRODUCTNAME nvarchar(200),
    FQTY int,
    FUNITPRICE decimal(18,4)
);

-- No FGOODSNAME: model properties (GetSearchFormate) that other statements name
-- unqualified next to a table that has them (ExpressDALHelper.cs:32), so one table only.
-- used by BaseDataDALHelper, ExpressDALHelper, WayBillDALHelper
create table T_SAL_DELIVERYEXPRESS_V (
    FID bigint identity(1,1) primary key,
    FEXPRESSID bigint,
    FGOODSVALUE decimal(18,4),
    FHEIGHT decimal(18,4),
    FISFULLVOLUME int,
    FLENGTH decimal(18,4),
    FQTY int,
    FSTORAGEDATE datetime,
    FSUPPLIER nvarchar(200),
    FVOLUME decimal(18,4),
    FWEIGHT decimal(18,4),
    FWIDTH decimal(18,4)
);

-- used by ExpressDALHelper
create table T_SAL_PARCEL_V (
    FID bigint identity(1,1) primary key,
    FBULKWEIGHT decimal(18,4),
    FCREATEDATE datetime default getdate(),
    FCREATERID bigint,
    FHEIGHT decimal(18,4),
    FISFULLVOLUME int,
    FLENGTH decimal(18,4),
    FMODIFIERID bigint,
    FPARCELNO nvarchar(200),
    FQTY int,
    FREMARKS nvarchar(max),
    FSTAFFID bigint,
    FTAG nvarchar(200),
    FVOLUME decimal(18,4),
    FVOLUMEFACTOR decimal(18,4),
    FWEIGHT decimal(18,4),
    FWIDTH decimal(18,4)
);

-- Purchase orders (代购), read and written through Currency's presets (SHOPPING, GetShopCat, ShopCat, Order,
-- 详情页查订单信息): products, cart lines and orders; cart lines belong to an order by 订单表外键 = 订单表.FGUID,
-- and an order's parcels by T_SAL_DELIVERYEXPRESS.订单表GUID
create table 商品信息 (
    FID bigint identity(1,1) primary key,
    商品Id nvarchar(200),
    商品名称 nvarchar(500),
    商品链接 nvarchar(max),
    商品图片链接 nvarchar(max),
    店铺Id nvarchar(200),
    商铺名称 nvarchar(200)
);

create table 购物车信息 (
    FID bigint identity(1,1) primary key,
    订单表外键 uniqueidentifier,
    客户Id bigint,
    商品Id nvarchar(200),
    商品规格 nvarchar(500),
    商品单价 decimal(18,4),
    数量 int,
    商品快递费 decimal(18,4)
);

create table 订单表 (
    FID bigint identity(1,1) primary key,
    FGUID uniqueidentifier default newid(),
    订单号 nvarchar(200),
    运单id bigint,
    状态 nvarchar(50),
    创建人 nvarchar(200),
    下单时间 datetime default getdate(),
    总费用 decimal(18,4),
    补差价 decimal(18,4)
);
