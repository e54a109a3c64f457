-- 100_tracks.sql: tracking records pulled from carriers (Kerry, Wan Hai, Line Clear).

-- used by WayBillDALHelper
create table T_BD_KERRY (
    FID bigint identity(1,1) primary key,
    FPACKAGEID bigint,
    FREFERENCENUMBER nvarchar(200),
    FTRACKINGNUMBER nvarchar(max),
    FWAYBILLID bigint
);

-- used by TrackDALHelper
create table T_BD_LINECLEARTRACK (
    FID bigint identity(1,1) primary key,
    FACTIVITY nvarchar(200),
    FDOCKNO nvarchar(200),
    FEVENTDATE datetime,
    FEVENTTIME datetime,
    FNEXT_LOCATION nvarchar(200),
    FTRACKDATE datetime,
    FTRACKING_CODE nvarchar(max),
    FTRANSIT_LOCATION nvarchar(200)
);

-- used by TrackDALHelper
create table T_BD_WANHAITRACK (
    FID bigint identity(1,1) primary key,
    FBOOKNO nvarchar(200),
    FCONTAINERID bigint,
    FCTNRDATE datetime,
    FCTNRDEPOTNAME nvarchar(200),
    FSTATUSNAME nvarchar(50),
    FTRACKDATE datetime,
    FVESSELNAME nvarchar(200),
    FVOYAGE nvarchar(200)
);

