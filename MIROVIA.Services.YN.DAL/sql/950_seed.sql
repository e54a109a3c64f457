-- 950_seed.sql: the rows a fresh database needs that no action of this API creates (companies, staff, currencies,
-- support info, search conditions are kept by other programs). Loaded after the schema at every start. Ids are
-- given where the code refers to them; SET IDENTITY_INSERT ... OFF lets each identity continue after them.

-- Support info types. The code reads countries as type 3 (WayBillDALHelper.ImportShippingMarks) and waybill
-- track names as type 11 (TrackDALHelper.BatchAddTrack); ZCGJ, YDTYGj and GZTYGj are the type numbers it asks for.
set identity_insert T_BD_SUPPORTINFOTYPE on;
insert T_BD_SUPPORTINFOTYPE (FID, FNUMBER, FNAME) values (1, N'GW', N'岗位');
insert T_BD_SUPPORTINFOTYPE (FID, FNUMBER, FNAME) values (2, N'FYLX', N'费用类型');
insert T_BD_SUPPORTINFOTYPE (FID, FNUMBER, FNAME) values (3, N'ZCGJ', N'国家');
insert T_BD_SUPPORTINFOTYPE (FID, FNUMBER, FNAME) values (4, N'GZTYGj', N'柜子轨迹');
insert T_BD_SUPPORTINFOTYPE (FID, FNUMBER, FNAME) values (5, N'BJFA', N'报价方案');
insert T_BD_SUPPORTINFOTYPE (FID, FNUMBER, FNAME) values (6, N'CYFS', N'承运方式');
insert T_BD_SUPPORTINFOTYPE (FID, FNUMBER, FNAME) values (7, N'YNFL', N'印尼分类');
insert T_BD_SUPPORTINFOTYPE (FID, FNUMBER, FNAME) values (8, N'GX', N'柜型');
insert T_BD_SUPPORTINFOTYPE (FID, FNUMBER, FNAME) values (11, N'YDTYGj', N'运单轨迹');
set identity_insert T_BD_SUPPORTINFOTYPE off;

-- Support info. 4: the destination AddWayBill takes when none is given (WayBillDALHelper.AddWayBill), MY for
-- ImportWayBill; 13: the salesman post RelateSaler checks (FPOSTID=13), numbered SALES for CustomerRelateSaler;
-- 运费: the expense type GenerateReceivableInfo finds by name; 清关费 (QGF): a second expense type, since a waybill
-- holds one receivable of each type (BatchSaveReceivableInfo); VIP1: the price scheme WxPcLogin falls back to;
-- VIP2: a second price scheme to move a customer to (Customer/ModifyCustomerPrice);
-- YSH, YFH, YQS: waybill tracks (received on AddWayBill, shipped, signed for); YCY, YDK: container tracks
-- (FinishContainer, BatchModifyContainerStock); 海运: the carrying mode of waybills and containers, which the
-- shipping channel below serves; 普货: the Indonesian class BatchConfirmIDNGoodsNature groups volume lines by;
-- 报关费: a second expense type, for a container's costs (Container/AddContainerExpense takes one of each type);
-- 40HQ: a cabinet type (type GX, which Container/ImportContainerInfo reads the 柜型 cell against).
set identity_insert T_BD_SUPPORTINFO on;
insert T_BD_SUPPORTINFO (FID, FNUMBER, FNAME, FENAME, FSUPPORTINFOTYPEID, FSEQ, FFORBIDSTATUS) values (1, N'ADMIN', N'管理员', N'Administrator', 1, 1, 0);
insert T_BD_SUPPORTINFO (FID, FNUMBER, FNAME, FENAME, FSUPPORTINFOTYPEID, FSEQ, FFORBIDSTATUS) values (2, N'YF', N'运费', N'Freight', 2, 1, 0);
insert T_BD_SUPPORTINFO (FID, FNUMBER, FNAME, FENAME, FSUPPORTINFOTYPEID, FSEQ, FFORBIDSTATUS) values (3, N'VIP1', N'VIP1', N'VIP1', 5, 1, 0);
insert T_BD_SUPPORTINFO (FID, FNUMBER, FNAME, FENAME, FSUPPORTINFOTYPEID, FSEQ, FFORBIDSTATUS) values (4, N'MY', N'马来西亚', N'Malaysia', 3, 1, 0);
insert T_BD_SUPPORTINFO (FID, FNUMBER, FNAME, FENAME, FSUPPORTINFOTYPEID, FSEQ, FFORBIDSTATUS) values (5, N'YSH', N'已收货', N'Received', 11, 1, 0);
insert T_BD_SUPPORTINFO (FID, FNUMBER, FNAME, FENAME, FSUPPORTINFOTYPEID, FSEQ, FFORBIDSTATUS) values (6, N'YFH', N'已发货', N'Shipped', 11, 2, 0);
insert T_BD_SUPPORTINFO (FID, FNUMBER, FNAME, FENAME, FSUPPORTINFOTYPEID, FSEQ, FFORBIDSTATUS) values (7, N'YQS', N'已签收', N'Signed for', 11, 3, 0);
insert T_BD_SUPPORTINFO (FID, FNUMBER, FNAME, FENAME, FSUPPORTINFOTYPEID, FSEQ, FFORBIDSTATUS) values (8, N'YCY', N'已出运', N'Departed', 4, 1, 0);
insert T_BD_SUPPORTINFO (FID, FNUMBER, FNAME, FENAME, FSUPPORTINFOTYPEID, FSEQ, FFORBIDSTATUS) values (9, N'YDK', N'已到库', N'Arrived at warehouse', 4, 2, 0);
insert T_BD_SUPPORTINFO (FID, FNUMBER, FNAME, FENAME, FSUPPORTINFOTYPEID, FSEQ, FFORBIDSTATUS) values (10, N'SEA', N'海运', N'Sea freight', 6, 1, 0);
insert T_BD_SUPPORTINFO (FID, FNUMBER, FNAME, FENAME, FSUPPORTINFOTYPEID, FSEQ, FFORBIDSTATUS) values (11, N'PH', N'普货', N'General cargo', 7, 1, 0);
insert T_BD_SUPPORTINFO (FID, FNUMBER, FNAME, FENAME, FSUPPORTINFOTYPEID, FSEQ, FFORBIDSTATUS) values (12, N'QGF', N'清关费', N'Customs clearance', 2, 2, 0);
insert T_BD_SUPPORTINFO (FID, FNUMBER, FNAME, FENAME, FSUPPORTINFOTYPEID, FSEQ, FFORBIDSTATUS) values (13, N'SALES', N'销售员', N'Salesman', 1, 2, 0);
insert T_BD_SUPPORTINFO (FID, FNUMBER, FNAME, FENAME, FSUPPORTINFOTYPEID, FSEQ, FFORBIDSTATUS) values (14, N'VIP2', N'VIP2', N'VIP2', 5, 2, 0);
insert T_BD_SUPPORTINFO (FID, FNUMBER, FNAME, FENAME, FSUPPORTINFOTYPEID, FSEQ, FFORBIDSTATUS) values (21, N'BGF', N'报关费', N'Customs declaration', 2, 3, 0);
insert T_BD_SUPPORTINFO (FID, FNUMBER, FNAME, FENAME, FSUPPORTINFOTYPEID, FSEQ, FFORBIDSTATUS) values (22, N'40HQ', N'40尺高柜', N'40ft high cube', 8, 1, 0);
set identity_insert T_BD_SUPPORTINFO off;

-- Currencies and the rate from the company's currency to the other (CommonDALHelper.QueryRate)
set identity_insert T_BD_CURRENCY on;
insert T_BD_CURRENCY (FID, FNUMBER, FNAME, FSYSMBOL) values (1, N'RMB', N'人民币', N'¥');
insert T_BD_CURRENCY (FID, FNUMBER, FNAME, FSYSMBOL) values (2, N'MYR', N'马来西亚林吉特', N'RM');
set identity_insert T_BD_CURRENCY off;
insert T_BD_EXCHANGERATE (FCURRENCYID, FEXCHANGECURRENCYID, FEXCHANGERATE, FFORBIDSTATUS, FCREATERID, FCREATEDATE) values (1, 2, 0.65, 0, 1, getdate());

-- Staff: 1 the administrator (the user a creator id of 0 falls back to), 2 the head company's salesman, whose
-- number prefixes the customer numbers (CommonDALHelper.GetCustomerNumber) and who is the default salesman
-- (WxLoginDALHelper.WxPcLogin)
set identity_insert T_BD_STAFF on;
insert T_BD_STAFF (FID, FNUMBER, FNAME, FCOMPANYNAME, FISDEFAULT, FFORBIDSTATUS) values (1, N'ADMIN', N'管理员', N'总公司', 0, 0);
insert T_BD_STAFF (FID, FNUMBER, FNAME, FCOMPANYNAME, FISDEFAULT, FFORBIDSTATUS) values (2, N'XS', N'业务员', N'总公司', 1, 0);
set identity_insert T_BD_STAFF off;
insert T_BD_STAFFPOST (FSTAFFID, FPOSTID) values (1, 1);
insert T_BD_STAFFPOST (FSTAFFID, FPOSTID) values (2, 13);
insert T_BD_STAFFCOMPANY (FSTAFFID, FCOMPANYID) values (1, 1);
insert T_BD_STAFFCOMPANY (FSTAFFID, FCOMPANYID) values (2, 1);

-- The head company (CommonCache.GetHeadCompanyId: FCOMPANYTYPE '总公司'): its salesman, currency and price scheme
-- go to new customers, its code starts the waybill numbers (WayBillDALHelper.GenerateWaybillNumber), and its
-- official-account ids sign WeChat users in (WxLoginDALHelper, WxCode.CreateWxCode_GZH; the HTTP stand-in takes any)
set identity_insert T_BD_COMPANY on;
insert T_BD_COMPANY (FID, FCOMPANYNAME, FSHORTNAME, FCOMPANYTYPE, FCOMPANYCODE, FSALERID, FCURRENCYID, FSCHEMEID, FISSHOWVLOUNM,
    FGZHAPPID, FGZHAPPKEY, FFORBIDSTATUS)
values (1, N'总公司', N'总公司', N'总公司', N'HQ', 2, 1, 3, N'1', N'wxlocalgzh', N'localsecret', 0);
-- A branch with its own official account: WxPay/test makes the official-account QR code of company 21
insert T_BD_COMPANY (FID, FCOMPANYNAME, FSHORTNAME, FCOMPANYTYPE, FCOMPANYCODE, FSALERID, FCURRENCYID, FSCHEMEID, FGZHAPPID, FGZHAPPKEY, FFORBIDSTATUS)
values (21, N'分公司', N'分公司', N'分公司', N'FG', 2, 1, 3, N'wxlocalgzh21', N'localsecret21', 0);
-- A branch reached under its own domain name: a request whose address holds lunkai.localhost has 伦凯 as its login
-- company (CommonCache.GetCompanyName); Container/PrintCustomsDeclarationList and PrintHandoverList write their workbook
-- only for 伦凯 or 正奇
insert T_BD_COMPANY (FID, FCOMPANYNAME, FSHORTNAME, FCOMPANYTYPE, FCOMPANYCODE, FSALERID, FCURRENCYID, FSCHEMEID, FDOMAINNAME, FFORBIDSTATUS)
values (22, N'伦凯', N'伦凯', N'分公司', N'LK', 2, 1, 3, N'lunkai.localhost', 0);
set identity_insert T_BD_COMPANY off;

-- The sea-freight channel to Malaysia and its VIP1 price per cubic metre (WayBillDALHelper.CalculateBilling finds the
-- channel by carrying mode, GenerateReceivableInfo the price by scheme, channel and destination)
set identity_insert T_BD_SHIPPINGCHANNEL on;
insert T_BD_SHIPPINGCHANNEL (FID, FNUMBER, FNAME, FENAME, FSHIPPINGMETHODID, FFORBIDSTATUS) values (1, N'SEA-MY', N'海运马来西亚', N'Sea freight Malaysia', 10, 0);
set identity_insert T_BD_SHIPPINGCHANNEL off;
set identity_insert T_SAL_MARINEPRICELIST on;
insert T_SAL_MARINEPRICELIST (FID, FNAME, FSCHEMEID, FSHIPPINGCHANNELID, FSHIPPINGMETHODID, FCURRENCYID, FFORBIDSTATUS, FCREATERID)
values (1, N'海运马来西亚 VIP1', 3, 1, 10, 1, 0, 1);
set identity_insert T_SAL_MARINEPRICELIST off;
insert T_SAL_MARINEPRICELISTENTRY (FMARINEPRICELISTID, FCOUNTRYID, FFROMVOLUME, FENDVOLUME, FSTARTVOLUME, FPRICE, FFORBIDSTATUS, FCREATERID)
values (1, 4, 0, 0, 0.5, 1200, 0, 1);

-- The company's bank accounts (RMB and MYR), offered on statements (V_BD_BankAccount, T_BD_ACCOUNTCOMPANY)
set identity_insert T_BD_BANKACCOUNT on;
insert T_BD_BANKACCOUNT (FID, FBANKNAME, FBANKDESCRIBE, FCOMPANYID, FCURRENCYID, FCURRENCYNAME, FBALANCE, FSEQ, FCUSTOMERSHOW)
values (1, N'中国银行', N'总公司 人民币账户', 1, 1, N'人民币', 0, 1, N'1');
insert T_BD_BANKACCOUNT (FID, FBANKNAME, FBANKDESCRIBE, FCOMPANYID, FCURRENCYID, FCURRENCYNAME, FBALANCE, FSEQ, FCUSTOMERSHOW)
values (2, N'Maybank', N'总公司 林吉特账户', 1, 2, N'马来西亚林吉特', 0, 2, N'1');
set identity_insert T_BD_BANKACCOUNT off;
insert T_BD_ACCOUNTCOMPANY (FACCOUNTID, FCOMPANYID) values (1, 1);
insert T_BD_ACCOUNTCOMPANY (FACCOUNTID, FCOMPANYID) values (2, 1);

-- The sender company printed on delivery lists when a customer has none of its own (Container/ExportSendList)
insert T_BD_PEERSINFO (FCOMPANYID, FCOMPANYNAME, FSHIPTOADDR, FSHIPTOTEL, FISSHOW, FREMARKS, FFORBIDSTATUS, FCREATERID, FCREATEDATE)
values (1, N'总公司', N'广东省广州市白云区机场路1号', N'020-00000000', 1, N'默认地址', 0, 1, getdate());

-- The official account's QR code shown to customers (WxLoginDALHelper.QueryCustomerbyId, WxPay/CheckIsFollow)
insert T_BD_ACTIVITY (FTITLE, FBIZTYPE, FPICURL, FCOMPANYID, FCREATERID, FCREATEDATE)
values (N'公众号二维码', N'首页公众号二维码', N'http://127.0.0.1:8080/oss/gzh_qrcode.png', 1, 1, getdate());

-- The Keywords condition of each form number the code names (FormNumber), over the fields that form lists;
-- the code has already wrapped @Keywords in % (CommonFunctionDALHelper.GetKeywordsSearchCondition)
insert T_BD_SEARCHCONDITION (FFORMNUMBER, FVALUES) values (N'QueryCustomer', N'(Number like @Keywords or Name like @Keywords or Tel like @Keywords or Email like @Keywords)');
insert T_BD_SEARCHCONDITION (FFORMNUMBER, FVALUES) values (N'QueryContainer', N'(t1.FINSIDENO like @Keywords or t1.FBLNO like @Keywords)');
insert T_BD_SEARCHCONDITION (FFORMNUMBER, FVALUES) values (N'QueryWayBill', N'(a.Number like @Keywords or a.Marks like @Keywords or a.TrackNo like @Keywords or a.FeeCustomerName like @Keywords)');
insert T_BD_SEARCHCONDITION (FFORMNUMBER, FVALUES) values (N'QueryDFK', N'(a.Number like @Keywords or a.Marks like @Keywords or a.TrackNo like @Keywords or a.CustomerName like @Keywords)');
insert T_BD_SEARCHCONDITION (FFORMNUMBER, FVALUES) values (N'QueryShippingMarks', N'(bsm.FNUMBER like @Keywords or bc.FNUMBER like @Keywords or bc.FNAME like @Keywords or bsm.FSHIPTOCONTACT like @Keywords)');
insert T_BD_SEARCHCONDITION (FFORMNUMBER, FVALUES) values (N'QueryExpress', N'(ExpressNO like @Keywords or Marks like @Keywords or CustomerNumber like @Keywords or CustomerName like @Keywords)');
insert T_BD_SEARCHCONDITION (FFORMNUMBER, FVALUES) values (N'QueryPriceList', N'(Name like @Keywords)');

-- A customer of the old system not yet taken over (Customer/QueryOldCustomer; UpdateOldCustomer gives a new customer its id
-- and number). Old ids lie above the new customers' ids; its status is NULL until it is taken over.
set identity_insert T_BD_OLDCUSTOMER on;
insert T_BD_OLDCUSTOMER (FID, FNUMBER, FEMAIL, FBALANCE, FUSERTYPE) values (90001, N'OLD0001', N'old0001@toko.example', 0, N'老客户');
set identity_insert T_BD_OLDCUSTOMER off;

-- A parcel received at the warehouse, with its volume line: parcels are recorded by the express program, not by an
-- action of this API, and WayBill/AddJiYunWayBill ships received parcels as one waybill
set identity_insert T_SAL_DELIVERYEXPRESS on;
insert T_SAL_DELIVERYEXPRESS (FID, FEXPRESSNO, FEXPRESSCOMPANY, FGOODSNAME, FGOODSVALUE, FSUPPLIER, FSTATUS, FSTORAGEDATE, FPCS, FCOMPANYID, FCREATERID, FCREATEDATE)
values (1, N'YT0000000001', N'圆通', N'蓝牙耳机', 300, N'深圳电子', N'已入库', getdate(), 2, 1, 1, getdate());
set identity_insert T_SAL_DELIVERYEXPRESS off;
insert T_SAL_DELIVERYEXPRESS_V (FEXPRESSID, FLENGTH, FWIDTH, FHEIGHT, FVOLUME, FWEIGHT, FQTY, FISFULLVOLUME) values (1, 40, 30, 20, 0.048, 3.5, 2, 0);

-- Two small sea parcels combined into a big package (status 已转大包, FCOMBINENO the package's id): packages are made by
-- the express program, not by an action of this API; WayBill/ExportWaybillDetails lists a package's parcels
set identity_insert T_SAL_WAYBILL on;
insert T_SAL_WAYBILL (FID, FNUMBER, FSTATUS, FCOMPANYID, FPORTID, FQTY, FWEIGHT, FVOLUME, FGOODSNAME, FISCOMBINE)
values (1, N'HQ000001D', N'已入库', 1, 4, 2, 8.5, 0.06, N'小包', 1);
insert T_SAL_WAYBILL (FID, FNUMBER, FSTATUS, FCOMPANYID, FPORTID, FQTY, FWEIGHT, FVOLUME, FGOODSNAME, FTRACKNO, FCONSIGNEES, FTEL, FADDRESS, FPOSTCODE, FCOMBINENO)
values (2, N'HQ000002X', N'已转大包', 1, 4, 1, 3.5, 0.02, N'蓝牙耳机', N'MY10000001', N'Siti Aminah', N'0123456789', N'12 Jalan Ampang, Kuala Lumpur', N'50450', N'1');
insert T_SAL_WAYBILL (FID, FNUMBER, FSTATUS, FCOMPANYID, FPORTID, FQTY, FWEIGHT, FVOLUME, FGOODSNAME, FTRACKNO, FCONSIGNEES, FTEL, FADDRESS, FPOSTCODE, FCOMBINENO)
values (3, N'HQ000003X', N'已转大包', 1, 4, 1, 5, 0.04, N'手机壳', N'MY10000002', N'Lim Wei', N'0198765432', N'8 Jalan Bukit Bintang, Kuala Lumpur', N'55100', N'1');
set identity_insert T_SAL_WAYBILL off;

-- A group buy (拼团) led by a customer, with a waybill in it: groups are made by the express program
-- (WayBill/QueryGroupWayBillbyH5 lists waybills with FGROUPID > 0, BatchGetGroupPrintDataCOMONE prints T_SAL_GROUP),
-- and a commission receipt that the leader earns on it (Customer/QueryReturnCommissionWaybillInfo), written by the
-- same program
set identity_insert T_BD_CUSTOMER on;
insert T_BD_CUSTOMER (FID, FNUMBER, FNAME, FTEL, FCOMPANY, FSALEERID, FCURRENCYID, FFORBIDSTATUS, FCREATERID, FCREATEDATE)
values (1, N'TZ0001', N'陈团长', N'0167778888', N'1', 2, 1, 0, 1, getdate());
set identity_insert T_BD_CUSTOMER off;
set identity_insert T_SAL_GROUP on;
insert T_SAL_GROUP (FID, FNUMBER, FNAME, FCUSTOMERID, FPORTID, FSHIPPINGCHANNELID, FCONTACT, FTEL, FADDR, FCITY, FSTATE, FPOSTCODE,
    FMARKS, FSTATUS, FQTY, FWEIGHT, FVOLUME, FENDDATE)
values (1, N'GP0001', N'吉隆坡驿站', 1, 4, 1, N'Chen Mei Ling', N'0167778888', N'3 Jalan Pudu, Kuala Lumpur', N'Kuala Lumpur',
    N'Wilayah Persekutuan', N'55100', N'TZ0001', N'未截团', 1, 6, 0.05, getdate() + 7);
set identity_insert T_SAL_GROUP off;
set identity_insert T_SAL_WAYBILL on;
insert T_SAL_WAYBILL (FID, FNUMBER, FSTATUS, FCOMPANYID, FPORTID, FCUSTOMERID, FMARKS, FGROUPID, FQTY, FWEIGHT, FVOLUME, FGOODSNAME)
values (4, N'HQ000004G', N'已入库', 1, 4, 1, N'TZ0001', 1, 1, 6, 0.05, N'女装');
set identity_insert T_SAL_WAYBILL off;
insert T_AR_RECEIPT (FCUSTOMERID, FWAYBILLID, FAMOUNT, FREBATEPRICE, FCURRENCYID, FAUDITSTATUS, FREMARKS, FCREATEDATE)
values (1, 4, 6, 120, 1, 0, N'拼团返佣', getdate());
