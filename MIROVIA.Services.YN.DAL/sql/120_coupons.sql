-- 120_coupons.sql: coupons and the coupons customers hold.

-- used by CouponInfoDALHelper, WriteOffDALHelper
create table T_BD_COUPONINFO (
    FID bigint identity(1,1) primary key,
    FAUDITSTATUS int,
    FBEGDATE datetime,
    FCLAIMANTLIMIT nvarchar(200),
    FCOMPANYID bigint,
    FCOUPONAMOUNT decimal(18,4),
    FCREATEDATE datetime default getdate(),
    FCREATERID bigint,
    FCURRENCYID bigint,
    FCUSTOMERID bigint,
    FENDDATE datetime,
    FINITIALNUMBER nvarchar(200),
    FLIMITAMOUNT decimal(18,4),
    FMODIFIERID bigint,
    FMODIFYDATE datetime,
    FNAME nvarchar(200),
    FNUMBER int,
    FRECEIVEDCOUNT int,
    FUSEDCOUNT int,
    FUSEFULLIFE int,
    FUSERESTRICTION nvarchar(200),
    FUSETIMELIMIT nvarchar(200)
);

-- used by CouponInfoDALHelper, WriteOffDALHelper
create table T_BD_CUSTOMER_COUPON (
    FID bigint identity(1,1) primary key,
    FBEGDATE datetime,
    FCOUPONID bigint,
    FCREATEDATE datetime default getdate(),
    FCREATERID bigint,
    FCUSTOMERID bigint,
    FDISABLEDATE datetime,
    FDISABLEID bigint,
    FENDDATE datetime,
    FISDISABLE int,
    FWAYBILLID bigint
);

