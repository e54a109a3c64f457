/*
 * Runs one filtered SQL Server query for freight receivables and returns the rows as
 * WaybillReceivableModel objects. A FormNO of "DZD" selects a query over statements; any other
 * value selects a union over receivable volume rows and waybill-level receivables.
 * QueryWayBillFreight first copies several filter fields out of the incoming model into locals and
 * nulls them on the model. This keeps those fields out of the search format and Dapper parameters
 * built from the model, and applies them through hand-written conditions instead. Conditions are
 * written against a placeholder alias "a." and are rewritten to the real table alias once the
 * branch is known. QueryUnverifiedWayBillReceivable only presets the status and delegates, so the
 * caller's model is changed by both methods.
 */
using Dapper;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using MIROVIA.Services.YN.Library;
using MIROVIA.Services.YN.Model;

namespace MIROVIA.Services.YN.DAL
{
    public partial class WayBillDALHelper
    {
        /// <summary>
        /// 按运单运费费用结算
        /// </summary>
        public static List<WaybillReceivableModel> QueryWayBillFreight(UserSession userSession, WaybillReceivableModel waybillReceivable)
        {
            // Holds the query result; it stays empty only if the query returns no rows.
            List<WaybillReceivableModel> tabList = new List<WaybillReceivableModel>();
            try
            {
                // An explicit Status takes priority. Otherwise FormNO codes DSCYF, DSH and DSCZD
                // map to the three status texts. Any other FormNO leaves _Status empty, and no
                // status condition is added.
                string _Status = "";

                if (waybillReceivable != null && !string.IsNullOrWhiteSpace(waybillReceivable.Status))
                {
                    _Status = waybillReceivable.Status.Trim();
                    // The value is cleared after copying because GetSearchFormate and
                    // DynamicParameters are both built from this same model later. Clearing it
                    // means it only reaches the SQL through the explicit status conditions further
                    // down.
                    waybillReceivable.Status = null;
                }
                else
                {
                    // This branch runs only when Status is empty.
                    if (!string.IsNullOrWhiteSpace(waybillReceivable.FormNO))
                    {
                        if (waybillReceivable.FormNO == "DSCYF")
                        {
                            _Status = "待生成运费";
                        }
                        else if (waybillReceivable.FormNO == "DSH")
                        {
                            _Status = "待审核";
                        }
                        else if (waybillReceivable.FormNO == "DSCZD")
                        {
                            _Status = "待生成账单";
                        }
                    }
                }

                // A comma-separated list of volume ids. It is used only in the 待生成运费 state, to
                // restrict the volume half of the union.
                string _VolumeId = "";
                if (waybillReceivable != null && !string.IsNullOrWhiteSpace(waybillReceivable.VolumeId))
                {
                    _VolumeId = waybillReceivable.VolumeId.Trim();
                    waybillReceivable.VolumeId = null;
                }

                // Used only in the DZD statement branch, either as the overdue keyword or as a
                // comma list of statement statuses.
                string _WriteoffStatus = "";
                if (waybillReceivable != null && !string.IsNullOrWhiteSpace(waybillReceivable.WriteoffStatus))
                {
                    _WriteoffStatus = waybillReceivable.WriteoffStatus.Trim();
                    waybillReceivable.WriteoffStatus = null;
                }

                // Used only in the non-DZD branch, where it matches waybills through their
                // container's inside number.
                string _InsideNO = "";
                if (waybillReceivable != null && !string.IsNullOrWhiteSpace(waybillReceivable.InsideNO))
                {
                    _InsideNO = waybillReceivable.InsideNO.Trim();
                    waybillReceivable.InsideNO = null;
                }

                string _ReceivableIds = "";
                if (waybillReceivable != null && !string.IsNullOrWhiteSpace(waybillReceivable.ReceivableIds))
                {
                    _ReceivableIds = waybillReceivable.ReceivableIds.Trim();
                    waybillReceivable.ReceivableIds = null;
                }

                // A null CompanyId compares as false with > 0, so only a positive id is copied.
                // Clearing it leaves the explicit "a.CompanyId in (...)" condition as the only
                // company filter taken from the model.
                string _CompanyId = "";
                if (waybillReceivable != null && waybillReceivable.CompanyId > 0)
                {
                    _CompanyId = waybillReceivable.CompanyId.ToString();
                    waybillReceivable.CompanyId = null;
                }

                string _ShippingChannelNumber = "";
                // "ALL", in any case and with surrounding spaces, means no channel filter. The
                // untrimmed value is what gets copied.
                if (!string.IsNullOrWhiteSpace(waybillReceivable.ShippingChannelNumber) && waybillReceivable.ShippingChannelNumber.Trim().ToUpper() != "ALL")
                {
                    _ShippingChannelNumber = waybillReceivable.ShippingChannelNumber;
                }

                string _ShippingChannelId = "";
                // The channel id counts only when the channel number is not "ALL". A null number
                // is treated as an empty string here, so the id still applies.
                if (waybillReceivable.ShippingChannelId != null && waybillReceivable.ShippingChannelId > 0 && (waybillReceivable.ShippingChannelNumber ?? "").Trim().ToUpper() != "ALL")
                {
                    _ShippingChannelId = waybillReceivable.ShippingChannelId.ToString();
                }
                // Unlike the other fields, both channel properties are cleared unconditionally.
                // This keeps them out of the generic filter even when "ALL" was sent.
                waybillReceivable.ShippingChannelNumber = null;
                waybillReceivable.ShippingChannelId = null;

                // Loading date, storage date and both account-period fields are range strings.
                // They are moved out of the model for the same reason as the fields above.
                string _LoadingDate = "";
                if (!string.IsNullOrWhiteSpace(waybillReceivable.LoadingDate))
                {
                    _LoadingDate = waybillReceivable.LoadingDate;
                    waybillReceivable.LoadingDate = null;
                }

                string _StorageDate = "";
                if (!string.IsNullOrWhiteSpace(waybillReceivable.StorageDate))
                {
                    _StorageDate = waybillReceivable.StorageDate;
                    waybillReceivable.StorageDate = null;
                }
                string _AccountPeriod = "";
                if (!string.IsNullOrWhiteSpace(waybillReceivable.AccountPeriod))
                {
                    _AccountPeriod = waybillReceivable.AccountPeriod;
                    waybillReceivable.AccountPeriod = null;
                }
                string _AccountPeriod_C = "";
                if (!string.IsNullOrWhiteSpace(waybillReceivable.AccountPeriod_C))
                {
                    _AccountPeriod_C = waybillReceivable.AccountPeriod_C;
                    waybillReceivable.AccountPeriod_C = null;
                }

                // The search format is built from the model after the fields above were cleared.
                // Its PKField and QueryField drive the generic conditions that follow.
                SearchFormateModel search = CommonFunctionHelper.GetSearchFormate<WaybillReceivableModel>(waybillReceivable);
                // The parameters start from the model's remaining properties, so @Id and the
                // placeholders inside QueryField resolve against them. Named values added later
                // extend this set.
                DynamicParameters parameters = new DynamicParameters(waybillReceivable);
                // Starting with " 1=1 " lets every later fragment begin with "and" whatever came
                // before it.
                string whereStr = " 1=1 ";


                // When a primary key is present, only the Id condition is used and QueryField is
                // ignored.
                if (!string.IsNullOrWhiteSpace(search.PKField))
                {
                    whereStr += string.Format(" and a.Id=@Id");
                }
                else if (!string.IsNullOrWhiteSpace(search.QueryField))
                {
                    search.QueryField = search.QueryField.Replace("and ", "and a.");
                    whereStr = whereStr + " and a." + search.QueryField;
                }

                if (!string.IsNullOrWhiteSpace(_StorageDate))
                {
                    // Date ranges are expected as "from - to", split on " - " with its spaces; a single date is both ends.
                    // Both DATEDIFF tests together keep rows whose day lies within the range, with
                    // both ends included.
                    var range = _StorageDate.Split(new string[] { " - " }, StringSplitOptions.None);
                    // Every date-range filter is skipped whenever Keywords is filled, so a keyword
                    // search ignores dates.
                    if (string.IsNullOrWhiteSpace(waybillReceivable.Keywords))
                    {
                        parameters.Add("StorageDateFrom", range[0]);
                        // For "X - Y", From is X and To is Y. Without the separator, both take the
                        // whole string. The DZD branch filters statement creation dates instead of
                        // storage dates.
                        parameters.Add("StorageDateTo", range[range.Length - 1]);
                        if (waybillReceivable.FormNO != "DZD")
                            whereStr += " and DATEDIFF(dd,a.StorageDate,@StorageDateFrom)<=0 and DATEDIFF(dd,a.StorageDate,@StorageDateTo)>=0 ";
                        else
                            whereStr += " and DATEDIFF(dd,a.CreateDate,@StorageDateFrom)<=0 and DATEDIFF(dd,a.CreateDate,@StorageDateTo)>=0 ";
                    }
                }

                // Loading date comes from the joined container (sc) in the receivable query, and
                // from the statement creation date for DZD.
                if (!string.IsNullOrWhiteSpace(_LoadingDate))
                {
                    var range = _LoadingDate.Split(new string[] { " - " }, StringSplitOptions.None);
                    if (string.IsNullOrWhiteSpace(waybillReceivable.Keywords))
                    {
                        parameters.Add("LoadingDateFrom", range[0]);
                        parameters.Add("LoadingDateTo", range[range.Length - 1]);
                        if (waybillReceivable.FormNO != "DZD")
                            whereStr += " and DATEDIFF(dd,sc.FLOADINGDATE,@LoadingDateFrom)<=0 and DATEDIFF(dd,sc.FLOADINGDATE,@LoadingDateTo)>=0 ";
                        else
                            whereStr += " and DATEDIFF(dd,a.CreateDate,@LoadingDateFrom)<=0 and DATEDIFF(dd,a.CreateDate,@LoadingDateTo)>=0 ";
                    }
                }

                // BegEndDate is read straight from the model and is not cleared. It filters the
                // same columns as the storage date.
                if (!string.IsNullOrWhiteSpace(waybillReceivable.BegEndDate))
                {
                    var range = waybillReceivable.BegEndDate.Split(new string[] { " - " }, StringSplitOptions.None);
                    if (string.IsNullOrWhiteSpace(waybillReceivable.Keywords))
                    {
                        parameters.Add("BegEndDateFrom", range[0]);
                        parameters.Add("BegEndDateTo", range[range.Length - 1]);
                        if (waybillReceivable.FormNO != "DZD")
                            whereStr += " and DATEDIFF(dd,a.StorageDate,@BegEndDateFrom)<=0 and DATEDIFF(dd,a.StorageDate,@BegEndDateTo)>=0 ";
                        else
                            whereStr += " and DATEDIFF(dd,a.CreateDate,@BegEndDateFrom)<=0 and DATEDIFF(dd,a.CreateDate,@BegEndDateTo)>=0 ";
                    }
                }

                // Applied only for DZD and only when the separator is present. Just the first two
                // parts are used.
                if (!string.IsNullOrWhiteSpace(_AccountPeriod) && _AccountPeriod.Contains(" - "))
                {
                    var range = _AccountPeriod.Split(new string[] { " - " }, StringSplitOptions.None);
                    if (string.IsNullOrWhiteSpace(waybillReceivable.Keywords))
                    {
                        if (waybillReceivable.FormNO == "DZD")
                        {
                            parameters.Add("AccountPeriodFrom", range[0]);
                            parameters.Add("AccountPeriodTo", range[1]);
                            whereStr += " and DATEDIFF(dd,a.AccountPeriod,@AccountPeriodFrom)<=0 and DATEDIFF(dd,a.AccountPeriod,@AccountPeriodTo)>=0 ";
                        }
                    }
                }

                if (!string.IsNullOrWhiteSpace(_AccountPeriod_C) && _AccountPeriod_C.Contains(" - "))
                {
                    var range = _AccountPeriod_C.Split(new string[] { " - " }, StringSplitOptions.None);
                    if (string.IsNullOrWhiteSpace(waybillReceivable.Keywords))
                    {
                        if (waybillReceivable.FormNO == "DZD")
                        {
                            parameters.Add("AccountPeriodCFrom", range[0]);
                            parameters.Add("AccountPeriodCTo", range[1]);
                            // DATEDIFF(dd,start,end) is end minus start. So the two tests keep
                            // statements where AccountPeriod plus t6.FCODE days lies between From
                            // and To, both ends included. For example, with a code of 30 this is a
                            // range on AccountPeriod+30 days. A customer without a period code
                            // counts as 0.
                            whereStr += " and DATEDIFF(dd,a.AccountPeriod,@AccountPeriodCFrom)<=isnull(t6.FCODE,0) and DATEDIFF(dd,a.AccountPeriod,@AccountPeriodCTo)>=isnull(t6.FCODE,0) ";
                        }
                    }
                }

                #region 关键字查询
                if (!string.IsNullOrWhiteSpace(waybillReceivable.Keywords))
                {
                    // Keywords come one per line. Each non-blank line is trimmed, then the lines
                    // are joined with commas and split again, so a line holding commas yields
                    // several keywords. For example, "A1\n B2,B3 \n" gives A1, B2 and B3.
                    var favList = waybillReceivable.Keywords.Split('\n');
                    List<string> strArr = new List<string>();
                    foreach (var item in favList)
                    {
                        if (!string.IsNullOrWhiteSpace(item))
                        {
                            strArr.Add(item.Trim());
                        }
                    }

                    var strWhere = string.Join(",", strArr.ToArray());
                    // Dapper expands "in @KeywordList" into one parameter per array element.
                    parameters.Add("KeywordList", strWhere.Split(','));

                    // A keyword matches a waybill number or marks. For DZD, a statement matches
                    // when any waybill linked to it through its receivables matches.
                    if (waybillReceivable.FormNO != "DZD")
                        whereStr += "and (sw.FNUMBER in @KeywordList or sw.FMARKS in @KeywordList)";
                    else
                    {
                        whereStr += @"and  t1.FID in (select FSTATEMENTID from T_AR_STATEMENTRECEIVABLE asr 
													left join T_AR_RECEIVABLE ar on ar.FId=asr.FRECEIVABLEID
													left join T_SAL_WAYBILL sw on sw.FID=ar.FWAYBILLID
                                            where (sw.FNUMBER in @KeywordList or sw.FMARKS in @KeywordList)
                            )";
                    }
                }
                #endregion

                // Holds an extra condition inserted as {1} only into the volume half of the union;
                // the waybill-level half never gets it.
                string sd = " ";

                //状态判断
                if (!string.IsNullOrWhiteSpace(_Status))
                {
                    if (_Status == "待生成运费")
                    {
                        if (!string.IsNullOrWhiteSpace(_VolumeId))
                        {
                            // Entries that do not parse as a long are dropped, so only numeric
                            // text enters the IN list.
                            var volumeIds = _VolumeId.Split(',').Select(v => v.Trim()).Where(v => { long id; return long.TryParse(v, out id); });
                            sd += string.Format(" and arv.FId in ({0}) ", string.Join(",", volumeIds));
                        }
                        // 待生成运费 means no receivable has been joined to the row yet.
                        whereStr += " and t14.FID is null  ";
                    }
                    else if (_Status == "待审核" || _Status == "待生成账单")
                    {
                        string auditWhere = "";
                        if (_Status == "待审核")
                        {
                            auditWhere = string.Format(@"and isnull(t14.FAUDITSTATUS,0)=0");
                        }
                        else if (_Status == "待生成账单")
                        {
                            auditWhere = string.Format(@"and isnull(t14.FAUDITSTATUS,0)=1");
                        }
                        // Both remaining states need an existing receivable that sits on no
                        // statement. A null audit status counts as 0, which means awaiting audit;
                        // 1 means audited and awaiting a statement.
                        whereStr += string.Format(" and isnull(t14.FId,0)>0 and isnull(t17.FId,0)=0 {0}", auditWhere);
                    }
                }

                // AllCompany is inserted as text and is expected to be a comma-separated list of
                // ids.
                if (userSession != null && !string.IsNullOrWhiteSpace(userSession.AllCompany))
                {
                    whereStr += string.Format(" and a.CompanyId in ({0}) ", userSession.AllCompany);
                }
                if (userSession != null && !string.IsNullOrWhiteSpace(userSession.AllCountry) && waybillReceivable.FormNO != "DZD")//财务按账单维护不做国家限制
                {
                    whereStr += string.Format(" and a.PortId in ({0}) ", userSession.AllCountry);
                }

                #region 转义字段
                // _CompanyId holds a single id taken from the model, and this is added on top of
                // the session company list.
                if (!string.IsNullOrWhiteSpace(_CompanyId))
                {
                    whereStr += string.Format(" and a.CompanyId in ({0}) ", _CompanyId);
                }
                if (!string.IsNullOrWhiteSpace(_ShippingChannelNumber))
                {
                    // Outside DZD the channel number filters through the joined bscy row. For DZD
                    // it selects statements that contain any waybill on that channel.
                    parameters.Add("ShippingChannelNo", _ShippingChannelNumber);
                    if (waybillReceivable.FormNO != "DZD")
                        whereStr += " and bscy.FNUMBER = @ShippingChannelNo ";
                    else
                        whereStr += @" and t1.FID in (select FSTATEMENTID from T_AR_STATEMENTRECEIVABLE asr 
													    left join T_AR_RECEIVABLE ar on ar.FId=asr.FRECEIVABLEID
													    left join T_SAL_WAYBILL sw on sw.FID=ar.FWAYBILLID
                                                left join T_BD_SUPPORTINFO bscy on bscy.FID=sw.FSHIPPINGCHANNELID  --承运方式（出货渠道） 
                                            where bscy.FNUMBER = @ShippingChannelNo) ";
                }
                // The number filter and the id filter can both apply in the same query.
                if (!string.IsNullOrWhiteSpace(_ShippingChannelId))
                {
                    if (waybillReceivable.FormNO != "DZD")//按账单和费用维护不一样
                        whereStr += string.Format(" and sw.FSHIPPINGCHANNELID = '{0}' ", _ShippingChannelId);
                    else
                        whereStr += string.Format(@" and t1.FID in (select FSTATEMENTID from T_AR_STATEMENTRECEIVABLE asr 
													    left join T_AR_RECEIVABLE ar on ar.FId=asr.FRECEIVABLEID
													    left join T_SAL_WAYBILL sw on sw.FID=ar.FWAYBILLID
                                            where sw.FSHIPPINGCHANNELID = '{0}') ", _ShippingChannelId);
                }
                #endregion

                // A new connection is opened per call and disposed when the using block ends.
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    string sql = "";
                    if (!string.IsNullOrWhiteSpace(waybillReceivable.FormNO) && waybillReceivable.FormNO.ToUpper() == "DZD")
                    {
                        if (!string.IsNullOrWhiteSpace(_WriteoffStatus))
                        {
                            // Overdue means more days have passed since FAccountPeriod than the
                            // customer's period code allows.
                            if (_WriteoffStatus == "已逾期")
                            {
                                //还必须是未收齐状态的才能逾期，已收齐的就算了
                                whereStr += string.Format(" and DATEDIFF(dd,t1.FAccountPeriod,CONVERT(VARCHAR, GETDATE(), 120))>isnull(t6.FCODE,0) and t1.FSTATUS<> '{0}'", WriteOffStatus.Complete);
                            }
                            else
                            {
                                // Any other value is a comma list of statement statuses, expanded
                                // by Dapper like the keyword list.
                                parameters.Add("WriteoffStatusList", _WriteoffStatus.Split(','));
                                whereStr += " and t1.FSTATUS in @WriteoffStatusList";
                            }
                        }

                        // This maps placeholder columns to statement columns, for example
                        // a.CompanyId to t1.FCompanyId, which the next lines move to the customer
                        // table: t4.FCompany. The replacement is plain text, so it applies to
                        // every "a." in the clause.
                        whereStr = whereStr.Replace("a.", "t1.F");
                        whereStr = whereStr.Replace("t1.FCustomerName", "t4.FNAME");
                        whereStr = whereStr.Replace("t1.FCompanyId", "t4.FCompany");

                        // Columns are aliased to model property names so Dapper can map them. The
                        // statement creation date is returned as StorageDate.
                        sql = string.Format(@"select t1.FID StatementId,t1.FAccountPeriod AccountPeriod,t1.FCUSTOMERID CustomerId,t4.FNUMBER as CustomerNumber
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
                                             where  {0}  order by t1.FCREATEDATE desc", whereStr);
                    }
                    else
                    {
                        // For example, a.WaybillId becomes sw.FWaybillId and is then corrected to
                        // the waybill key sw.FID.
                        whereStr = whereStr.Replace("a.", "sw.F");
                        whereStr = whereStr.Replace("sw.FWaybillId", "sw.FID");
                        whereStr = whereStr.Replace("t1.FCustomerName", "t4.FNAME");

                        if (!string.IsNullOrWhiteSpace(_InsideNO))
                        {
                            parameters.Add("InsideNOValue", _InsideNO);
                            // Matches waybills linked to a container whose inside number equals
                            // the given value.
                            whereStr += @"and sw.FID in(select FWAYBILLID from T_SAL_CONTAINER_W a left join  T_SAL_CONTAINER b on a.FCONTAINERID=b.FID  where b.FINSIDENO=@InsideNOValue)";
                        }
                        // The first half lists receivable volume rows with their receivable, if
                        // one exists. The second half lists receivables with no volume id at
                        // waybill level and fills the volume-only columns with blanks or zeros.
                        // UNION drops identical rows, and the ORDER BY applies to the combined
                        // result.
                        sql = string.Format(@"SELECT arv.FId VolumeId, arv.FPACKAGINGID PackagingId,sw.FNUMBER Number,sw.FID WaybillId,sw.FMARKS Marks,sw.FSTATUS Status, t4.FNUMBER as CustomerNumber,t4.FNAME as CustomerName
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
                        order by CreateDate desc, StorageDate desc, WaybillId desc", whereStr, sd, WayBillStatus.OutWarehouse);
                    }

                    // Parameters hold the model's remaining properties plus every value added
                    // above. Columns map to properties by alias name.
                    tabList = conn.Query<WaybillReceivableModel>(sql, parameters).ToList();
                }
            }

            catch (Exception ex)
            {
                throw ex;
            }

            return tabList;
        }

        /// <summary>
        /// 查询运费待审核的运单明细：QueryWayBillFreight 的“待审核”（已生成应收、未审核、未出对账单）
        /// </summary>
        public static List<WaybillReceivableModel> QueryUnverifiedWayBillReceivable(UserSession userSession, WaybillReceivableModel waybillReceivable)
        {
            // Any status the caller set is overwritten. QueryWayBillFreight then copies the value
            // out and clears it, so Status is null on the model after this returns.
            waybillReceivable.Status = "待审核";
            return QueryWayBillFreight(userSession, waybillReceivable);
        }
    }
}
