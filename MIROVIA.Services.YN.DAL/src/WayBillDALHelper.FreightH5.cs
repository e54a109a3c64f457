/*
 * Runs two read-only SQL Server queries through Dapper for waybill receivables and customer
 * waybill counts, each on its own connection from ConfigHelper. QueryWayBillFreightH5 takes some
 * filter values off the caller's model and nulls them there, and turns them into hand-written
 * conditions. The rest of the model goes through CommonFunctionHelper.GetSearchFormate and is used
 * as the parameter object. Conditions use a placeholder alias "a." that is later rewritten for one
 * of two query shapes chosen by FormNO: statement rows when it is "DZD", otherwise a union of
 * receivable rows for the waybills. QueryCustoemrFreightCount builds parameterised filters and
 * returns one grouped row per customer with a waybill count.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dapper;
using System.Data.SqlClient;
using MIROVIA.Services.YN.Model;
using MIROVIA.Services.YN.Library;

namespace MIROVIA.Services.YN.DAL
{
    public partial class WayBillDALHelper
    {
        /// <summary>
        /// Changes the caller's model: every filter field it takes over is set to null on that
        /// object, so the same instance does not keep the caller's input after the call.
        /// </summary>
        public static List<WaybillReceivableModel> QueryWayBillFreightH5(UserSession userSession, WaybillReceivableModel waybillReceivable)
        {
            List<WaybillReceivableModel> searchResults = new List<WaybillReceivableModel>();//返回的结果集合
            try
            {
                // Each block below copies a filter value into a local and clears it on the model.
                // The model later given to GetSearchFormate and DynamicParameters then carries
                // null for these fields, and the locals that are used later drive conditions built
                // here.
                string VolumeId = "";
                // These first blocks test the model for null, but the shipping-channel code below
                // reads it without a test, so a non-null model is required.
                if (waybillReceivable != null && !string.IsNullOrWhiteSpace(waybillReceivable.VolumeId))
                {
                    VolumeId = waybillReceivable.VolumeId.Trim();
                    waybillReceivable.VolumeId = null;
                }
                string WriteoffStatus = "";
                if (waybillReceivable != null && !string.IsNullOrWhiteSpace(waybillReceivable.WriteoffStatus))
                {
                    WriteoffStatus = waybillReceivable.WriteoffStatus.Trim();
                    waybillReceivable.WriteoffStatus = null;
                }
                string InsideNO = "";
                if (waybillReceivable != null && !string.IsNullOrWhiteSpace(waybillReceivable.InsideNO))
                {
                    InsideNO = waybillReceivable.InsideNO.Trim();
                    waybillReceivable.InsideNO = null;
                }
                string ReceivableIds = "";
                if (waybillReceivable != null && !string.IsNullOrWhiteSpace(waybillReceivable.ReceivableIds))
                {
                    ReceivableIds = waybillReceivable.ReceivableIds.Trim();
                    waybillReceivable.ReceivableIds = null;
                }
                string CompanyIds = "";
                // CompanyId is nullable, so a null or non-positive id compares false and stays on
                // the model unchanged.
                if (waybillReceivable != null && waybillReceivable.CompanyId > 0)
                {
                    CompanyIds = waybillReceivable.CompanyId.ToString();
                    waybillReceivable.CompanyId = null;
                }
                //承运方式搜索
                string ShippingChannelNumber = "";
                // The raw input is kept because the property is cleared a few lines down, and the
                // channel-id test still needs to know whether "ALL" was chosen.
                string shippingChannelNumberInput = waybillReceivable.ShippingChannelNumber;
                // "ALL" in any case with surrounding spaces means no carrier filter: " all " trims
                // and upper-cases to "ALL". Any other value is kept as entered, untrimmed.
                if (!string.IsNullOrWhiteSpace(waybillReceivable.ShippingChannelNumber) && waybillReceivable.ShippingChannelNumber.Trim().ToUpper() != "ALL")
                {
                    ShippingChannelNumber = waybillReceivable.ShippingChannelNumber;
                }
                // Cleared whether or not a filter was taken, unlike the date fields, which are
                // cleared only when set.
                waybillReceivable.ShippingChannelNumber = null;
                //出货渠道id搜索
                string SalesChannelIds = "";
                // The channel id applies only when the carrier input is not "ALL". With
                // ShippingChannelId 5 and input "All" no filter is added; with input null or "",
                // SalesChannelIds becomes "5".
                if (waybillReceivable.ShippingChannelId != null && waybillReceivable.ShippingChannelId > 0 && (shippingChannelNumberInput ?? "").Trim().ToUpper() != "ALL")
                {
                    SalesChannelIds = waybillReceivable.ShippingChannelId.ToString();
                }
                waybillReceivable.ShippingChannelId = null;
                string LoadingDate = "";
                if (!string.IsNullOrWhiteSpace(waybillReceivable.LoadingDate))
                {
                    LoadingDate = waybillReceivable.LoadingDate;
                    waybillReceivable.LoadingDate = null;
                }
                string StorageDate = "";
                if (!string.IsNullOrWhiteSpace(waybillReceivable.StorageDate))
                {
                    StorageDate = waybillReceivable.StorageDate;
                    waybillReceivable.StorageDate = null;
                }
                string AccountPeriod = "";
                if (!string.IsNullOrWhiteSpace(waybillReceivable.AccountPeriod))
                {
                    AccountPeriod = waybillReceivable.AccountPeriod;
                    waybillReceivable.AccountPeriod = null;

                }
                string AccountPeriod_C = "";
                if (!string.IsNullOrWhiteSpace(waybillReceivable.AccountPeriod_C))
                {
                    AccountPeriod_C = waybillReceivable.AccountPeriod_C;
                    waybillReceivable.AccountPeriod_C = null;
                }
                // Built from the stripped model. PKField and QueryField decide the generic part of
                // the WHERE clause.
                SearchFormateModel searchFormateModel = CommonFunctionHelper.GetSearchFormate(waybillReceivable);//调用函获得查询条件
                // Dapper uses the model's public properties as named parameters, so the @names in
                // QueryField and @Id resolve against whatever is still set on the model.
                DynamicParameters parameters = new DynamicParameters(waybillReceivable);
                //where 1=1
                string whereSql = " 1=1 ";
                // When PKField is set, only the Id condition is used and QueryField is ignored.
                if (!string.IsNullOrWhiteSpace(searchFormateModel.PKField))//若主键存在，按主键查询
                {
                    whereSql += string.Format(" and a.Id=@Id");
                }
                else if (!string.IsNullOrWhiteSpace(searchFormateModel.QueryField))//否则构造查询条件
                {
                    // Puts the placeholder alias on every condition after the first, and the next
                    // line adds it to the first. "Status=@Status and Number=@Number" becomes " and
                    // a.Status=@Status and a.Number=@Number".
                    searchFormateModel.QueryField = searchFormateModel.QueryField.Replace("and ", "and a.");
                    whereSql += " and a." + searchFormateModel.QueryField;
                }
                // Every date-range filter below is skipped when Keywords is given, so a keyword
                // search ignores date ranges.
                if (!string.IsNullOrWhiteSpace(StorageDate))//制单日期
                {
                    // Splits on " - " and takes the first and last parts as bounds: "start - end"
                    // gives ["start","end"]. A value without the separator gives one part, used as
                    // both bounds, which makes it a one-day range.
                    var storageData = StorageDate.Split(new string[] { " - " }, StringSplitOptions.None);//转换成数组
                    if (string.IsNullOrWhiteSpace(waybillReceivable.Keywords))
                    {
                        // DATEDIFF(dd,col,@Begin)<=0 holds when col falls on or after Begin's day,
                        // and the End test holds on or before End's day, so both bounds are
                        // inclusive by calendar day. For "DZD" the statement create date is
                        // filtered instead of the storage date.
                        if (waybillReceivable.FormNO != "DZD") whereSql += " and DATEDIFF(dd,a.StorageDate,@StorageDateBegin)<=0 and DATEDIFF(dd,a.StorageDate,@StorageDateEnd)>=0 "; else whereSql += " and DATEDIFF(dd,a.CreateDate,@StorageDateBegin)<=0 and DATEDIFF(dd,a.CreateDate,@StorageDateEnd)>=0 ";
                        parameters.Add("StorageDateBegin", storageData[0]);
                        parameters.Add("StorageDateEnd", storageData[storageData.Length - 1]);
                    }
                }
                if (!string.IsNullOrWhiteSpace(LoadingDate))//提单日期
                {
                    var storageData = LoadingDate.Split(new string[] { " - " }, StringSplitOptions.None);//转换成数组
                    if (string.IsNullOrWhiteSpace(waybillReceivable.Keywords))
                    {
                        // Outside "DZD" this uses the container loading date from alias sc. For
                        // "DZD" it uses the statement create date, like the storage-date filter.
                        if (waybillReceivable.FormNO != "DZD") whereSql += " and DATEDIFF(dd,sc.FLOADINGDATE,@LoadingDateBegin)<=0 and DATEDIFF(dd,sc.FLOADINGDATE,@LoadingDateEnd)>=0 "; else whereSql += " and DATEDIFF(dd,a.CreateDate,@LoadingDateBegin)<=0 and DATEDIFF(dd,a.CreateDate,@LoadingDateEnd)>=0 ";
                        parameters.Add("LoadingDateBegin", storageData[0]);
                        parameters.Add("LoadingDateEnd", storageData[storageData.Length - 1]);
                    }
                }
                // BegEndDate is read straight from the model and not cleared, so it also stays
                // visible to GetSearchFormate and the parameter object.
                if (!string.IsNullOrWhiteSpace(waybillReceivable.BegEndDate))//账单日期
                {
                    var storageData = waybillReceivable.BegEndDate.Split(new string[] { " - " }, StringSplitOptions.None);//转换成数组
                    if (string.IsNullOrWhiteSpace(waybillReceivable.Keywords))
                    {
                        if (waybillReceivable.FormNO != "DZD") whereSql += " and DATEDIFF(dd,a.StorageDate,@BegEndDateBegin)<=0 and DATEDIFF(dd,a.StorageDate,@BegEndDateEnd)>=0 "; else whereSql += " and DATEDIFF(dd,a.CreateDate,@BegEndDateBegin)<=0 and DATEDIFF(dd,a.CreateDate,@BegEndDateEnd)>=0 ";
                        parameters.Add("BegEndDateBegin", storageData[0]);
                        parameters.Add("BegEndDateEnd", storageData[storageData.Length - 1]);
                    }
                }
                // The range is applied only for "DZD" and only when " - " is present, so index 1
                // always exists.
                if (!string.IsNullOrWhiteSpace(AccountPeriod) && AccountPeriod.Contains(" - "))//账期日期
                {
                    var storageData = AccountPeriod.Split(new string[] { " - " }, StringSplitOptions.None);//转换成数组
                    if (string.IsNullOrWhiteSpace(waybillReceivable.Keywords))
                    {
                        if (waybillReceivable.FormNO == "DZD")
                        {
                            whereSql += " and DATEDIFF(dd,a.AccountPeriod,@AccountPeriodBegin)<=0 and DATEDIFF(dd,a.AccountPeriod,@AccountPeriodEnd)>=0 ";
                            parameters.Add("AccountPeriodBegin", storageData[0]);
                            parameters.Add("AccountPeriodEnd", storageData[1]);
                        }
                    }
                }
                if (!string.IsNullOrWhiteSpace(AccountPeriod_C) && AccountPeriod_C.Contains(" - "))//账期天数
                {
                    var storageData = AccountPeriod_C.Split(new string[] { " - " }, StringSplitOptions.None);//转换成数组
                    if (string.IsNullOrWhiteSpace(waybillReceivable.Keywords))
                    {
                        if (waybillReceivable.FormNO == "DZD")
                        {
                            // Keeps statements where the customer's term code (t6.FCODE, or 0 when
                            // missing) lies between the day counts from the account period to the
                            // two bounds.
                            whereSql += " and DATEDIFF(dd,a.AccountPeriod,@AccountPeriodDaysBegin)<=isnull(t6.FCODE,0) and DATEDIFF(dd,a.AccountPeriod,@AccountPeriodDaysEnd)>=isnull(t6.FCODE,0) ";
                            parameters.Add("AccountPeriodDaysBegin", storageData[0]);
                            parameters.Add("AccountPeriodDaysEnd", storageData[1]);
                        }
                    }
                }
                if (!string.IsNullOrWhiteSpace(waybillReceivable.Keywords))
                {
                    // One keyword per line. Entries are trimmed, which also drops a trailing
                    // carriage return, and blank lines are skipped, so "A1\r\n\nB2" gives A1 and
                    // B2.
                    var cNOs = waybillReceivable.Keywords.Split('\n');//根据回车分割。
                    List<string> cNOsList = new List<string>();
                    foreach (var item in cNOs)
                    {
                        if (!string.IsNullOrWhiteSpace(item))//去除空的字符串。
                        {
                            cNOsList.Add(item.Trim());
                        }
                    }
                    // Joining with commas and splitting again at the Add below means a keyword
                    // that contains a comma is searched as two separate values.
                    string cNOsStr = string.Join(",", cNOsList.ToArray());
                    // A keyword matches either the waybill number or the marks field. Dapper
                    // expands the array parameter into a list for IN.
                    if(waybillReceivable.FormNO != "DZD") whereSql += "and (sw.FNUMBER in @KeywordList or sw.FMARKS in @KeywordList)";//运单号/提单号
                    else
                    {
                        // For statements, a row matches when any receivable linked to it belongs
                        // to a waybill with a matching number or marks.
                        whereSql += @"and  t1.FID in (select FSTATEMENTID from T_AR_STATEMENTRECEIVABLE asr 
											left join T_AR_RECEIVABLE ar on ar.FId=asr.FRECEIVABLEID
											left join T_SAL_WAYBILL sw on sw.FID=ar.FWAYBILLID
                                            where (sw.FNUMBER in @KeywordList or sw.FMARKS in @KeywordList)
                            )";
                    }
                    parameters.Add("KeywordList", cNOsStr.Split(','));
                }
                // Outside "DZD", write-off states are matched against the receivable (t14) as a
                // trimmed comma list. The "DZD" meaning is handled after the connection opens.
                if (!string.IsNullOrWhiteSpace(WriteoffStatus) && waybillReceivable.FormNO != "DZD")//核销状态
                {
                    whereSql += " and t14.FWRITEOFFSTATUS in @WriteoffStatusValues ";
                    parameters.Add("WriteoffStatusValues", WriteoffStatus.Split(',').Select(s => s.Trim()).ToArray());
                }
                // Inserted right after whereSql as the {1} slot of the non-"DZD" query.
                string whereClause = " ";
                if (userSession != null && !string.IsNullOrWhiteSpace(userSession.AllCompany))//可用公司权限
                {
                    // The company list is placed into the SQL as text, so AllCompany must already
                    // be a comma-separated id list. For "DZD", "a.CompanyId" becomes
                    // "t1.FCompanyId" and then "t4.FCompany" through the replacements below.
                    whereSql += string.Format(" and a.CompanyId in ({0}) ", userSession.AllCompany);
                }
                // The country restriction is not applied to statement queries.
                if (userSession != null && !string.IsNullOrWhiteSpace(userSession.AllCountry) && waybillReceivable.FormNO != "DZD")//可用国家权限
                {
                    whereSql += string.Format(" and a.PortId in ({0}) ", userSession.AllCountry);
                }
                if (!string.IsNullOrWhiteSpace(CompanyIds))//关联公司。
                {
                    whereSql += string.Format(" and a.CompanyId in ({0}) ", CompanyIds);
                }
                // Outside "DZD" the carrier code is compared on the joined support-info row. For
                // statements, a subquery walks statement, receivable, waybill and carrier.
                if(!string.IsNullOrWhiteSpace(ShippingChannelNumber))//承运方式
                {
                    if (waybillReceivable.FormNO != "DZD") whereSql += " and bscy.FNUMBER = @ShippingChannelNumberValue "; else whereSql += @" and t1.FID in (select FSTATEMENTID from T_AR_STATEMENTRECEIVABLE asr 
											    left join T_AR_RECEIVABLE ar on ar.FId=asr.FRECEIVABLEID
											    left join T_SAL_WAYBILL sw on sw.FID=ar.FWAYBILLID
                                                left join T_BD_SUPPORTINFO bscy on bscy.FID=sw.FSHIPPINGCHANNELID  --承运方式（出货渠道） 
                                            where bscy.FNUMBER = @ShippingChannelNumberValue) ";
                    parameters.Add("ShippingChannelNumberValue", ShippingChannelNumber);
                }
                if (!string.IsNullOrWhiteSpace(SalesChannelIds))//承运方式
                {
                    // The numeric channel id is formatted into the SQL as a quoted literal. For
                    // statements it matches through the same receivable-to-waybill path.
                    if (waybillReceivable.FormNO != "DZD") whereSql += string.Format(" and sw.FSHIPPINGCHANNELID = '{0}' ", SalesChannelIds); else whereSql += string.Format(@" and t1.FID in (select FSTATEMENTID from T_AR_STATEMENTRECEIVABLE asr 
											    left join T_AR_RECEIVABLE ar on ar.FId=asr.FRECEIVABLEID
											    left join T_SAL_WAYBILL sw on sw.FID=ar.FWAYBILLID
                                            where sw.FSHIPPINGCHANNELID = '{0}') ", SalesChannelIds);
                }
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))//创建连接
                {
                    string querySql = "";//sql文本
                    if (!string.IsNullOrWhiteSpace(waybillReceivable.FormNO) && waybillReceivable.FormNO.ToUpper() == "DZD")
                    {
                        // For statements, WriteoffStatus is applied here, against t1, rather than
                        // by the receivable condition above.
                        if (!string.IsNullOrWhiteSpace(WriteoffStatus))
                        {
                            // This literal selects statements whose days since the account period
                            // exceed the customer's term code and whose status is not
                            // WriteOffStatus.Complete. Any other value is taken as a comma list of
                            // statuses and is not trimmed, unlike the receivable branch.
                            if (WriteoffStatus == "已逾期")
                            {
                                whereSql += string.Format(" and DATEDIFF(dd,t1.FAccountPeriod,CONVERT(VARCHAR, GETDATE(), 120))>isnull(t6.FCODE,0) and t1.FSTATUS<> '{0}'", WriteOffStatus.Complete);
                            }
                            else
                            {
                                whereSql += " and t1.FSTATUS in @WriteoffStatusList";
                                parameters.Add("WriteoffStatusList", WriteoffStatus.Split(','));
                            }
                        }
                        // Rewrites the placeholder alias for the statement table:
                        // "a.AccountPeriod" becomes "t1.FAccountPeriod". The two replacements
                        // after it match text produced by this one, so the order matters.
                        whereSql = whereSql.Replace("a.", "t1.F");
                        whereSql = whereSql.Replace("t1.FCustomerName", "t4.FNAME");
                        whereSql = whereSql.Replace("t1.FCompanyId", "t4.FCompany");
                        // Returns one row per statement with customer, currency and term code,
                        // plus the unverified amount: amount minus write-off, with nulls counted
                        // as 0. Newest statements come first.
                        querySql = string.Format(@"select t1.FID StatementId,t1.FAccountPeriod AccountPeriod,t1.FCUSTOMERID CustomerId,t4.FNUMBER as CustomerNumber
                                              ,t4.FNAME as CustomerName,t1.FAMOUNT Amount,CONVERT(nvarchar,t1.FCREATEDATE,23) as StorageDate,t1.FStatus Status
                                            ,t1.FCURRENCYID CurrencyId,t5.FNAME CurrencyName,t5.FNUMBER CurrencyNumber,t5.FSysmBOL SysmBOL 
                                            ,t1.FNUMBER StatementNumber,t1.FWriteoffAmount WriteoffAmount,isnull(t1.FAMOUNT,0)-isnull(t1.FWriteoffAmount,0) UnverifiedAmount
                                            ,isnull(t6.FCODE,'0') AccountPeriod_C 
                                            from T_AR_STATEMENT t1  left join T_BD_CUSTOMER t4 on t1.FCUSTOMERID=t4.FID
                                            left join T_BD_CURRENCY t5 on t1.FCURRENCYID = t5.FID
                                            left join T_BD_SUPPORTINFO t6 on t4.FAccountPeriodId = t6.FID
                                            --left join T_AR_STATEMENTRECEIVABLE asr on FSTATEMENTID=t1.FID
											--left join T_AR_RECEIVABLE ar on ar.FId=asr.FRECEIVABLEID
											--left join T_SAL_WAYBILL sw on sw.FID=ar.FWAYBILLID
                                            --left join T_BD_SUPPORTINFO bscy on bscy.FID=sw.FSHIPPINGCHANNELID  --承运方式（出货渠道）
                                             where  {0}  order by t1.FCREATEDATE desc", whereSql);
                    }
                    else
                    {
                        // Rewrites the placeholder for the waybill table: "a.PortId" becomes
                        // "sw.FPortId", "a.Id" becomes "sw.FId".
                        whereSql = whereSql.Replace("a.", "sw.F");
                        whereSql = whereSql.Replace("t1.FCustomerName", "t4.FNAME");
                        if (!string.IsNullOrWhiteSpace(InsideNO))
                        {
                            // Added after the alias rewrite, so this subquery's own alias "a"
                            // stays unchanged. It keeps waybills loaded in a container with the
                            // given inside number.
                            whereSql += @"and sw.FID in(select FWAYBILLID from T_SAL_CONTAINER_W a left join  T_SAL_CONTAINER b on a.FCONTAINERID=b.FID  where b.FINSIDENO=@InsideNOValue)";
                            parameters.Add("InsideNOValue", InsideNO);
                        }
                        // The first part gives one row per receivable volume with its receivable.
                        // The second gives receivables without a volume, with the volume columns
                        // filled by blanks and zeros. UNION removes identical rows. Both parts use
                        // whereSql, but {1} appears only in the first.
                        querySql = string.Format(@"SELECT arv.FId VolumeId, arv.FPACKAGINGID PackagingId,sw.FNUMBER Number,sw.FID WaybillId,sw.FMARKS Marks,sw.FSTATUS Status, t4.FNUMBER as CustomerNumber,t4.FNAME as CustomerName
                        ,sw.FCUSTOMERID CustomerId ,arv.FGoodsName GoodsName ,arv.FGoodsEnName GoodsEnName,arv.FQTY QTY,arv.FVolume Volume,sw.FWeight Weight,arv.FAMOUNT GoodsAmount
                        ,Convert(nvarchar,sw.FStorageDate,20) StorageDate,isnull(t14.FBASECURRENCYAMOUNT,0) BaseCurrencyAmount,t14.FEXCHANGERATE ExchangeRate
                        ,arv.FSHIPPINGCHANNELID SalesChannelId,jsqd.FNAME SalesChannelName,jsqd.FNUMBER SalesChannelNumber --销售渠道
                        ,sw.FSHIPPINGCHANNELID ShippingChannelId,bscy.FNAME ShippingChannelName,bscy.FNUMBER ShippingChannelNumber --承运方式
                        ,jsqd.FENAME ShippingChannelEName,arv.FIDNGOODSNATUREID IDNGoodsNatureId,bsi.FNAME IDNGoodsNatureName,bsi.FEName IDNGoodsNatureEName,bsi.FNUMBER IDNGoodsNatureNumber
						,arv.FBILLINGVALUE BillingValue,sc.FINSIDENO InsideNO,t14.FID ReceivableId,t4.FSCHEMEID SchemeId,sw.FCOMPANYID CompanyId,sw.FPORTID PortId,t14.FNUMBER ReceivableNo
                        ,t4.FCURRENCYID CustomerCurrencyId,t5.FNAME CustomerCurrencyName ,t14.FAMOUNT Amount,t14.FCURRENCYID CurrencyId,t18.FNAME CurrencyName
                        ,t15.FNAME ExpenseTypeName,t14.FExpenseTypeId ExpenseTypeId,Convert(nvarchar,t14.FCREATEDATE,20) CreateDate,Convert(nvarchar,sc.FLOADINGDATE,23) LoadingDate
                        ,sw.FInvoiceNo InvoiceNo --isnull(sw.FMARKS,'')+'-'+isnull(sc.FInsideNO,'')+'-'+FORMAT(sw.FStorageDate,'MMMyyyy','en-Us')+'-'+isnull(bcp.FCOMPANYNAME,'') InvoiceNo
                        ,t14.FUnitPrice UnitPrice,FCHARGEQUANTITY ChargeQuantity,sc.FId ContainerId,bs.FNAME SalerName,bs.FId SalerId,isnull(t6.FCODE,'0') AccountPeriod_C 
						FROM T_AR_RECEIVABLE_VOLUME arv
                        left join T_AR_RECEIVABLE t14 on t14.FVOLUMEID=arv.FID
                        left join T_SAL_WAYBILL sw on sw.FId=arv.FWaybillId 
                        left join T_BD_STAFF bs on bs.FID=sw.FSalerId
                        left join T_BD_COMPANY bcp on sw.FCOMPANYID=bcp.FID
                        --left join T_SAL_WAYBILL_STATISTICS sws on sws.FWAYBILLID=sw.FID
						left join T_BD_SUPPORTINFO bsi on bsi.FID=arv.FIDNGOODSNATUREID --印尼货物性质
						left join T_BD_SHIPPINGCHANNEL jsqd on jsqd.FID=arv.FSHIPPINGCHANNELID  --（计费渠道）
                        left join T_BD_SUPPORTINFO bscy on bscy.FID=sw.FSHIPPINGCHANNELID  --承运方式（出货渠道）
                        left join T_SAL_CONTAINER_W scw on scw.FWAYBILLID=sw.FID
                        left join T_SAL_CONTAINER sc on sc.FId=scw.FCONTAINERID
						left join T_BD_CUSTOMER t4 on sw.FCUSTOMERID=t4.FID 
                        left join T_BD_CURRENCY t5 on t4.FCURRENCYID = t5.FID --客户币别
						left join T_BD_CURRENCY t18 on t14.FCURRENCYID = t18.FID --币别
                        left join T_BD_SUPPORTINFO t15 on t14.FExpenseTypeId=t15.FID --费用类型
                        left join T_AR_STATEMENTRECEIVABLE t16 on t16.FRECEIVABLEID=t14.FId --账单应收关联表
                        left join T_AR_STATEMENT t17 on t17.FID=t16.FSTATEMENTID  --对账单
                        left join T_BD_SUPPORTINFO t6 on t4.FAccountPeriodId = t6.FID
                        where {0}{1} --and sw.FSTATUS='{2}'
                        union
                            SELECT '' VolumeId, '' PackagingId,sw.FNUMBER Number,sw.FID WaybillId,sw.FMARKS Marks,sw.FSTATUS Status, t4.FNUMBER as CustomerNumber,t4.FNAME as CustomerName,sw.FCUSTOMERID CustomerId
                                               ,sw.FGoodsName GoodsName ,sw.FGoodsEnName GoodsEnName,sw.FQTY QTY,sw.FVolume Volume,sw.FWeight Weight,sw.FAMOUNT GoodsAmount, Convert(nvarchar,sw.FStorageDate,20) StorageDate
                                ,isnull(t14.FBASECURRENCYAMOUNT,0) BaseCurrencyAmount,isnull(t14.FEXCHANGERATE,1) ExchangeRate,0 SalesChannelId,'' SalesChannelName,'' SalesChannelNumber --销售渠道								
                                ,sw.FSHIPPINGCHANNELID ShippingChannelId,bscy.FNAME ShippingChannelName,bscy.FNUMBER ShippingChannelNumber,bscy.FENAME ShippingChannelEName
										,0 IDNGoodsNatureId,'' IDNGoodsNatureName,'' IDNGoodsNatureEName,sws.FIDNGOODSNATURE IDNGoodsNatureNumber
                                                ,0 BillingValue,sc.FINSIDENO InsideNO,t14.FID ReceivableId,t4.FSCHEMEID SchemeId,sw.FCOMPANYID CompanyId,sw.FPORTID PortId,t14.FNUMBER ReceivableNo
                                                ,t4.FCURRENCYID CustomerCurrencyId,t5.FNAME CustomerCurrencyName ,t14.FAMOUNT Amount,t14.FCURRENCYID CurrencyId,t18.FNAME CurrencyName
                                                ,t15.FNAME ExpenseTypeName,t14.FExpenseTypeId ExpenseTypeId,Convert(nvarchar,t14.FCREATEDATE,20) CreateDate,Convert(nvarchar,sc.FLOADINGDATE,23) LoadingDate
                                                ,sw.FINVOICENO as InvoiceNo --isnull(sw.FMARKS,'')+'-'+isnull(sc.FInsideNO,'')+'-'+FORMAT(sw.FStorageDate,'MMMyyyy','en-Us')+'-'+isnull(bcp.FCOMPANYNAME,'') InvoiceNo
                                                ,t14.FUnitPrice UnitPrice,FCHARGEQUANTITY ChargeQuantity,sc.FId ContainerId,bs.FNAME SalerName,bs.FId SalerId,isnull(t6.FCODE,'0') AccountPeriod_C 
										FROM T_AR_RECEIVABLE t14 left join T_SAL_WAYBILL sw on sw.FId=t14.FWaybillId 
                                                left join T_BD_STAFF bs on bs.FID=sw.FSalerId
                                                left join T_BD_COMPANY bcp on sw.FCOMPANYID=bcp.FID
                                                left join T_SAL_WAYBILL_STATISTICS sws on sws.FWAYBILLID=sw.FID
										--left join T_BD_SUPPORTINFO bsi on bsi.FID=sw.IDNGoodsNatureId --印尼货物性质
										left join T_BD_SUPPORTINFO bscy on bscy.FID=sw.FSHIPPINGCHANNELID  --承运方式（出货渠道）
                                                left join T_SAL_CONTAINER_W scw on scw.FWAYBILLID=sw.FID
                                                left join T_SAL_CONTAINER sc on sc.FId=scw.FCONTAINERID
										left join T_BD_CUSTOMER t4 on sw.FCUSTOMERID=t4.FID 
                                                left join T_BD_CURRENCY t5 on t4.FCURRENCYID = t5.FID --币别
										left join T_BD_CURRENCY t18 on t14.FCURRENCYID = t18.FID --币别
                                                left join T_BD_SUPPORTINFO t15 on t14.FExpenseTypeId=t15.FID --费用类型
                                                left join T_AR_STATEMENTRECEIVABLE t16 on t16.FRECEIVABLEID=t14.FId --账单应收关联表
                                                left join T_AR_STATEMENT t17 on t17.FID=t16.FSTATEMENTID  --对账单
                                                left join T_BD_SUPPORTINFO t6 on t4.FAccountPeriodId = t6.FID
										where {0} and isnull(t14.FVolumeId,0) =0
                        order by CreateDate desc, StorageDate desc, WaybillId desc", whereSql, whereClause, WayBillStatus.OutWarehouse);
                    }
                    // Dapper maps each column alias to the WaybillReceivableModel property of the
                    // same name. The parameters hold the remaining model properties plus the ones
                    // added above.
                    searchResults = conn.Query<WaybillReceivableModel>(querySql, parameters).ToList();// 搜索结果       
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return searchResults;
        }

        /// <summary>
        /// 查询客户运单票数：每个客户的收货单数（不含作废），按票数从多到少。
        /// 可按客户Id、客户代码、客户名称（模糊）、关键字（代码或名称）、销售员筛选，限登录员工的公司
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="customerModel"></param>
        /// <returns>CustomerId,CustomerNumber,CustomerName,SaleerId,SaleerName,WaybillCount</returns>
        public static List<dynamic> QueryCustoemrFreightCount(UserSession userSession, CustomerModel customerModel)
        {
            List<dynamic> result = new List<dynamic>();
            try
            {
                // A null model is replaced by an empty one, so only the status and company
                // conditions apply.
                if (customerModel == null) customerModel = new CustomerModel();
                // isnull turns a null status into an empty string, so waybills with no status
                // still count. Without it, NULL<>@Voided would be unknown and those rows would be
                // dropped.
                string whereSql = " isnull(sw.FSTATUS,'')<>@Voided ";
                DynamicParameters parameters = new DynamicParameters();
                parameters.Add("Voided", WayBillStatus.Voided);
                if (customerModel.Id != null && customerModel.Id > 0)
                {
                    whereSql += " and bc.FID=@Id";
                    parameters.Add("Id", customerModel.Id);
                }
                if (!string.IsNullOrWhiteSpace(customerModel.Number))
                {
                    whereSql += " and bc.FNUMBER=@Number";
                    parameters.Add("Number", customerModel.Number.Trim());
                }
                if (!string.IsNullOrWhiteSpace(customerModel.Name))
                {
                    // The name is wrapped in % for a contains match. Any % or _ the user types
                    // also act as LIKE wildcards.
                    whereSql += " and bc.FNAME like @Name";
                    parameters.Add("Name", "%" + customerModel.Name.Trim() + "%");
                }
                if (!string.IsNullOrWhiteSpace(customerModel.Keywords))
                {
                    // One parameter is matched against both the customer code and the customer
                    // name.
                    whereSql += " and (bc.FNUMBER like @Keywords or bc.FNAME like @Keywords)";
                    parameters.Add("Keywords", "%" + customerModel.Keywords.Trim() + "%");
                }
                if (customerModel.SaleerId != null && customerModel.SaleerId > 0)
                {
                    whereSql += " and bc.FSALEERID=@SaleerId";
                    parameters.Add("SaleerId", customerModel.SaleerId);
                }
                if (userSession != null && !string.IsNullOrWhiteSpace(userSession.AllCompany))
                {
                    whereSql += " and sw.FCOMPANYID in @AllCompanyIds";
                    // AllCompany is parsed into a list of longs with blank entries dropped, so "3,
                    // 7," gives [3,7]. A non-numeric entry makes Convert.ToInt64 throw, and the
                    // catch rethrows it.
                    parameters.Add("AllCompanyIds", userSession.AllCompany.Split(',').Where(s => !string.IsNullOrWhiteSpace(s)).Select(s => Convert.ToInt64(s)).ToList());
                }
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // The inner join counts only waybills whose customer exists. Rows are grouped
                    // per customer and salesperson name, and sorted by count descending, then by
                    // customer code for equal counts.
                    string sql = string.Format(@"select bc.FID CustomerId,bc.FNUMBER CustomerNumber,bc.FNAME CustomerName,bc.FSALEERID SaleerId,bs.FNAME SaleerName,count(sw.FID) WaybillCount
                                        from T_SAL_WAYBILL sw inner join T_BD_CUSTOMER bc on sw.FCUSTOMERID=bc.FID
                                        left join T_BD_STAFF bs on bc.FSALEERID=bs.FID
                                        where {0}
                                        group by bc.FID,bc.FNUMBER,bc.FNAME,bc.FSALEERID,bs.FNAME
                                        order by count(sw.FID) desc,bc.FNUMBER", whereSql);
                    // Each dynamic row exposes the selected column aliases as members.
                    result = conn.Query<dynamic>(sql, parameters).ToList();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return result;
        }
    }
}
