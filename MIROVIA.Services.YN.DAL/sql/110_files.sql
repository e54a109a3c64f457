-- 110_files.sql: files and photos attached to any row (FFORTABLE = table name, FTABLEDATAID = row id, FTYPE).

-- used by ContainerDALHelper, CustomerDALHelper, HomePageDALHelper, SigForDALHelpr, WayBillDALHelper
create table T_BD_FILE (
    FID bigint identity(1,1) primary key,
    FFILEURL nvarchar(max),
    FFORTABLE nvarchar(200),
    FTABLEDATAID bigint,
    FTYPE nvarchar(200)
);

