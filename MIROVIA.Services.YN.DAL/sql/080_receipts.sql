-- 080_receipts.sql: receipts (T_AR_RECEIPT), receivables, statements, write-off records, bank accounts and
-- their statements, customer statements, and the serial tables they number from.

-- used by ReceiptDALHelper, WriteOffDALHelper
-- FAUDITSTATUS 0 (unaudited): WxPayCallback audits a paid receipt only when its AuditStatus is set and not 1
create table T_AR_ACCOUNTSTATEMENT (
    FID bigint identity(1,1) primary key,
    FACCOUNTID bigint,
    FACCOUNTNAME nvarchar(200),
    FAMOUNT decimal(18,4),
    FASSOCIATEDNUMBER nvarchar(200),
    FBALANCE decimal(18,4),
    FCOMPANY bigint,
    FCOMPANYID bigint,
    FCOMPANYNAME nvarchar(200),
    FCREATEDATE datetime default getdate(),
    FCURRENCYID bigint,
    FCURRENCYNAME nvarchar(200),
    FISDELETE int,
    FISRECONCILE int,
    FMODIFIERID bigint,
    FMODIFYDATE datetime,
    FPAYDATE datetime,
    FRECEIPTID bigint,
    FREMARKS nvarchar(max),
    FSTATEMENTID bigint,
    FSTATEMENTNAME nvarchar(200),
    FSTATUS int,
    FTRANSACTIONTYPE nvarchar(200)
);

-- used by ReceiptDALHelper
create table T_AR_CUSTOMER_SERIAL (
    FID bigint identity(1,1) primary key,
    FCUSTOMERID bigint,
    FSERIALNO bigint,
    FYEAR nvarchar(200)
);

-- used by CommonFunctionDALHelper, CustomerController, CustomerDALHelper, ReceiptDALHelper, WriteOffDALHelper
create table T_AR_RECEIPT (
    FID bigint identity(1,1) primary key,
    FACCOUNTID bigint,
    FACCOUNTNAME nvarchar(200),
    FAMOUNT decimal(18,4),
    FAMOUNTRANGE nvarchar(200),
    FAUDITSTATUS int default 0,
    FCANCELDATE datetime,
    FCANCELLERID bigint,
    FCANCELSTATUS int,
    FCOMPANY bigint,
    FCOMPANYID bigint,
    FCOMPANYNAME nvarchar(200),
    FCREATEDATE datetime default getdate(),
    FCREATERID bigint,
    FCURRENCYID bigint,
    FCURRENCYNAME nvarchar(200),
    FCUSTOMERID bigint,
    FCUSTOMERNAME nvarchar(200),
    FCUSTOMERNUMBER nvarchar(200),
    FEXCHANGERATE decimal(18,8),
    FFILENAME nvarchar(200),
    FMARKS nvarchar(200),
    FMODIFIERID bigint,
    FMODIFYDATE datetime,
    FNUMBER nvarchar(200),
    FPAIDDATE datetime,
    FPAYTYPE nvarchar(200),
    FREBATEPRICE decimal(18,4),
    FRECHARGEAMOUNT decimal(18,4),
    FRECHARGECURRENCYID bigint,
    FRECHARGECURRENCYNAME nvarchar(200),
    FRECHARGEMETHODID bigint,
    FRECHARGEMETHODNAME nvarchar(200),
    FRECHARGEMETHODNUMBER nvarchar(200),
    FREMARKS nvarchar(max),
    FSALEERID bigint,
    FSERIALNUMBER nvarchar(200),
    FSTATEMENTID bigint,
    FSTATEMENTNUMBER nvarchar(200),
    FSTATUS nvarchar(50),
    FSYSMBOL nvarchar(200),
    FUNVERIFIEDAMOUNT decimal(18,4),
    FWAYBILLID bigint,
    FWAYBILLNUMBER nvarchar(200),
    FWRITEOFFAMOUNT decimal(18,4)
);

-- No FINVOICENO, FSTATEMENTID: model properties (GetSearchFormate) that other statements name
-- unqualified next to a table that has them (WayBillDALHelper.FreightSettlement.cs:473, WayBillDALHelper.Receivables.cs:59), so one table only.
-- used by ContainerDALHelper, ReceiptDALHelper, WayBillDALHelper
create table T_AR_RECEIVABLE (
    FID bigint identity(1,1) primary key,
    FAMOUNT decimal(18,4),
    FAUDITDATE datetime,
    FAUDITID bigint,
    FAUDITSTATUS nvarchar(50),
    FBASECURRENCYAMOUNT decimal(18,4),
    FBILLINGVALUE decimal(18,4),
    FCHARGEQUANTITY decimal(18,4),
    FCHARGEUNIT bigint,
    FCHARGEUNITNAME nvarchar(200),
    FCONTAINERID bigint,
    FCREATEDATE datetime default getdate(),
    FCREATERID bigint,
    FCURRENCYID bigint,
    FCURRENCYNAME nvarchar(200),
    FCURRENCYNUMBER nvarchar(200),
    FCUSTOMERCURRENCYID bigint,
    FCUSTOMERCURRENCYNAME nvarchar(200),
    FCUSTOMERCURRENCYNUMBER nvarchar(200),
    FCUSTOMERID bigint,
    FCUSTOMERSYSMBOL nvarchar(200),
    FDELIVERYDATE datetime,
    FEXCHANGERATE decimal(18,8),
    FEXPENSETYPEID bigint,
    FEXPENSETYPENAME nvarchar(200),
    FEXPENSETYPENUMBER nvarchar(200),
    FGOODSAMOUNT decimal(18,4),
    FGOODSENNAME nvarchar(200),
    FGOODSNAME nvarchar(200),
    FIDNGOODSNATUREID bigint,
    FIDNGOODSNATURENAME nvarchar(200),
    FIDNGOODSNATURENUMBER nvarchar(200),
    FINSIDENO nvarchar(200),
    FMARKS nvarchar(200),
    FMODIFIERID bigint,
    FMODIFYDATE datetime,
    FNUMBER nvarchar(200),
    FPACKAGINGID nvarchar(500),
    FQTY int,
    FREMARKS nvarchar(max),
    FSHIPPINGCHANNELID bigint,
    FSHIPPINGCHANNELNAME nvarchar(200),
    FSHIPPINGCHANNELNUMBE nvarchar(200),
    FSTATEMENTNUMBER nvarchar(200),
    FSTORAGEDATE datetime,
    FSYSMBOL nvarchar(200),
    FUNITPRICE decimal(18,4),
    FVOLUME decimal(18,4),
    FVOLUMEID bigint,
    FWAYBILLID bigint,
    FWAYBILLNUMBER nvarchar(200),
    FWAYBILLSTATUS nvarchar(50),
    FWEIGHT decimal(18,4),
    FWRITEOFFAMOUNT decimal(18,4),
    FWRITEOFFSTATUS nvarchar(50)
);

-- used by ReceiptDALHelper
create table T_AR_RECEIVABLE_R (
    FID bigint identity(1,1) primary key,
    FRECEIPTID bigint,
    FRECEIVABLEID bigint,
    FWRITEOFFAMOUNT decimal(18,4),
    FWRITEOFFID bigint
);

-- used by ContainerDALHelper, WayBillDAL.DALHelper, WayBillDALHelper
create table T_AR_RECEIVABLE_VOLUME (
    FID bigint identity(1,1) primary key,
    FAMOUNT decimal(18,4),
    FBILLINGVALUE decimal(18,4),
    FGOODSENNAME nvarchar(200),
    FGOODSNAME nvarchar(200),
    FIDNGOODSNATUREID bigint,
    FPACKAGINGID nvarchar(500),
    FQTY int,
    FSHIPPINGCHANNELID bigint,
    FVOLUME decimal(18,4),
    FWAYBILLID bigint,
    FWEIGHT decimal(18,4)
);

-- used by ContainerDALHelper, ReceiptDALHelper, WayBillDALHelper
create table T_AR_STATEMENT (
    FID bigint identity(1,1) primary key,
    FACCOUNTPERIOD datetime,
    FAMOUNT decimal(18,4),
    FCREATEDATE datetime default getdate(),
    FCREATERID bigint,
    FCURRENCYID bigint,
    FCUSTOMERID bigint,
    FMODIFIERID bigint,
    FMODIFYDATE datetime,
    FNUMBER nvarchar(200),
    FSTATUS nvarchar(50),
    FWRITEOFFAMOUNT decimal(18,4)
);

-- used by ContainerDALHelper, ReceiptDALHelper, WayBillDALHelper
create table T_AR_STATEMENTRECEIVABLE (
    FID bigint identity(1,1) primary key,
    FRECEIVABLEID bigint,
    FSTATEMENTID bigint
);

-- used by WayBillDALHelper
create table T_AR_STATEMENT_BANK (
    FID bigint identity(1,1) primary key,
    FACCOUNTID bigint,
    FSTATEMENTID bigint
);

-- used by CustomerController, CustomerDALHelper, ReceiptDALHelper, WayBillDALHelper_MF, WriteOffDALHelper
create table T_AR_WRITEOFFRECORDS (
    FID bigint identity(1,1) primary key,
    FCREATEDATE datetime default getdate(),
    FCREATERID bigint,
    FCURRENCYID bigint,
    FCUSTOMERID bigint,
    FDISABLESTATUS int,
    FSRCID bigint,
    FSRCTYPE nvarchar(200),
    FWRITEOFFAMOUNT decimal(18,4),
    FWRITEOFFSEQ int,
    FWRITEOFFTYPE nvarchar(200)
);

-- used by CommonFunctionDALHelper, ReceiptDALHelper, WriteOffDALHelper
create table T_BD_BANKACCOUNT (
    FID bigint identity(1,1) primary key,
    FBALANCE decimal(18,4),
    FBANKDESCRIBE nvarchar(200),
    FBANKIMAGE nvarchar(max),
    FBANKNAME nvarchar(200),
    FCOMPANYID bigint,
    FCOMPANYTYPE nvarchar(200),
    FCREATEDATE datetime default getdate(),
    FCURRENCYID bigint,
    FCURRENCYNAME nvarchar(200),
    FCUSTOMERSHOW nvarchar(200),
    FIDS nvarchar(max),
    FNCOMPANYNAME nvarchar(200),
    FSEQ int
);

-- used by CustomerController, CustomerStatementDALHelper
create table T_BD_CUSTOMERSTATEMENT (
    FID bigint identity(1,1) primary key,
    FAMOUNT decimal(18,4),
    FASSOCIATEDNUMBER nvarchar(200),
    FBALANCE decimal(18,4),
    FCOMPANY bigint,
    FCOMPANYID bigint,
    FCOMPANYNAME nvarchar(200),
    FCREATEDATE datetime default getdate(),
    FCURRENCYID bigint,
    FCURRENCYNAME nvarchar(200),
    FCUSTOMERID bigint,
    FCUSTOMERNAME nvarchar(200),
    FCUSTOMERNUMBER nvarchar(200),
    FISDELETE int,
    FISRECONCILE int,
    FMODIFIERID bigint,
    FMODIFYDATE datetime,
    FPAYDATE datetime,
    FRECEIPTID bigint,
    FREMARKS nvarchar(max),
    FSTATEMENTID bigint,
    FSTATEMENTNAME nvarchar(200),
    FSTATUS int,
    FTRANSACTIONTYPE nvarchar(200),
    FWAYBILLNUMBER nvarchar(200)
);

-- Write-off sequence (CommonFunctionDALHelper.GetWriteOffSeq: insert one row, read SCOPE_IDENTITY, delete).
-- used by CommonFunctionDALHelper
create table Z_AR_WRITEOFFRECORDS (
    FID bigint identity(1,1) primary key,
    FVALUE nvarchar(50)
);

