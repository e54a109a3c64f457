-- SQL Server DDL for the tables of the loading-channel job (loading channels, their companies, the
-- lookups they join, saved search conditions and the error log). Plainest form: each table has an
-- identity key FID; column names and types follow what the DAL's SQL and models use.

CREATE TABLE T_BD_LOADINGCHANNELS (
    FID bigint IDENTITY(1,1) PRIMARY KEY,
    FNUMBER nvarchar(100),
    FNAME nvarchar(200),
    FENAME nvarchar(200),
    FSEQ int,
    FSTOCKID bigint,
    FSHIPPINGCHANNELID bigint,
    FCOMPANYID bigint,
    FFORBIDSTATUS int NOT NULL DEFAULT 0,
    FFORBIDDERID bigint,
    FFORBIDDATE datetime,
    FCREATERID bigint,
    FCREATEDATE datetime DEFAULT getdate(),
    FMODIFIERID bigint,
    FMODIFYDATE datetime
);

CREATE TABLE T_BD_CHANNEL_COMPANY (
    FID bigint IDENTITY(1,1) PRIMARY KEY,
    FCHANNELID bigint,
    FCOMPANYID bigint
);

CREATE TABLE T_BD_WAREHOUSE (
    FID bigint IDENTITY(1,1) PRIMARY KEY,
    FNUMBER nvarchar(100),
    FNAME nvarchar(200)
);

CREATE TABLE T_BD_SUPPORTINFO (
    FID bigint IDENTITY(1,1) PRIMARY KEY,
    FNUMBER nvarchar(100),
    FNAME nvarchar(200)
);

CREATE TABLE T_BD_COMPANY (
    FID bigint IDENTITY(1,1) PRIMARY KEY,
    FCOMPANYNAME nvarchar(200)
);

CREATE TABLE T_BD_SEARCHCONDITION (
    FID bigint IDENTITY(1,1) PRIMARY KEY,
    FFORMNUMBER nvarchar(100),
    FVALUES nvarchar(max),
    FPROCESSSTATUS nvarchar(100)
);

CREATE TABLE T_SYS_ERRORLOG (
    FID bigint IDENTITY(1,1) PRIMARY KEY,
    FUSERID bigint,
    FOPERATETYPE nvarchar(200),
    FBILLNUMBER nvarchar(500),
    FISSUCCESS bit,
    FMESSAGE nvarchar(max),
    FCREATEDATE datetime
);
