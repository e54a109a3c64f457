/*
 * Validates a waybill before it is saved, and rebuilds the comma-joined summary text columns that
 * SQL Server stores for a waybill and its lines. CheckedWaybillRepeatValue runs its rules in order
 * and throws on the first one that fails: number and express-number uniqueness against
 * T_SAL_WAYBILL, a required company, the number prefix matching the company's codes, and the
 * loading channel matching company, shipping channel and stock. The three update methods each open
 * their own connection and run a pre-check query first. Their UPDATE batches run only when that
 * query returns rows. The batches build text with STUFF over FOR XML PATH(''), which turns child
 * rows into one comma-separated value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;

using MIROVIA.Services.YN.Model;
using Dapper;
using MIROVIA.Services.YN.Library;
using System.Data;
using System.Text.RegularExpressions;
using System.Web;

namespace MIROVIA.Services.YN.DAL
{
    public partial class WayBillDALHelper
    {
        /// <summary>
        /// Returns nothing and signals failure only by throwing. It also upper-cases
        /// wayBillModel.Number in place, so the caller sees the normalized number afterwards. The
        /// duplicate checks run before the company check, so a duplicate number is reported even
        /// when no company is chosen.
        /// </summary>
        private static void CheckedWaybillRepeatValue(MIROVIA.Services.YN.Model.WayBillModel wayBillModel, UserSession userSession)
        {
            try
            {
                string strSql;

                
                // The connection is never opened explicitly, so Dapper opens and closes it around
                // each query. It serves only the first four checks; the channel check uses its own
                // helper.
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    strSql = "";

                    if (!string.IsNullOrWhiteSpace(wayBillModel.Number))
                    {
                        wayBillModel.Number = wayBillModel.Number.ToUpper();
                        // FID<>@Id keeps a saved waybill from matching itself. A new waybill with
                        // a null Id is sent as 0, so any existing row with this number counts as a
                        // duplicate.
                        strSql = "select FID Id from T_SAL_WAYBILL where FNUMBER=@Number  and FID<> @Id ";
                        var model = conn.QueryFirstOrDefault<MIROVIA.Services.YN.Model.WayBillModel>(strSql, new { Number = wayBillModel.Number, Id = wayBillModel.Id == null ? 0 : wayBillModel.Id });
                        if (model != null && model.Id != null && model.Id > 0)
                            throw new Exception(string.Format("收货单号【{0}】重复", wayBillModel.Number));
                    }
                    if (!string.IsNullOrWhiteSpace(wayBillModel.ExpressNO))
                    {
                        // Number is selected as well so the message can name the waybill that
                        // already holds this express number. ExpressNO is compared exactly as
                        // given, without upper-casing.
                        strSql = "select FID Id,FNUMBER Number from T_SAL_WAYBILL where FExpressNO=@ExpressNO and FID<> @Id";
                        var model = conn.QueryFirstOrDefault<MIROVIA.Services.YN.Model.WayBillModel>(strSql, new { ExpressNO = wayBillModel.ExpressNO, Id = wayBillModel.Id == null ? 0 : wayBillModel.Id });
                        if (model != null && model.Id != null && model.Id > 0)
                            throw new Exception(string.Format("快递单号【{0}】重复,收货单号{1}已录入此快递单号", wayBillModel.ExpressNO, model.Number));
                    }

                    // A null or non-positive CompanyId fails here even when the number is blank.
                    if(wayBillModel.CompanyId==null || wayBillModel.CompanyId<=0)
                        throw new Exception("请选择收货单所属公司");

                    if (!string.IsNullOrWhiteSpace(wayBillModel.Number))
                    {
                        wayBillModel.Number = wayBillModel.Number.ToUpper();
                        // FCOMPANYCODE is read as a comma-separated list of allowed number
                        // prefixes. When it is empty, or the company row is missing, no prefix
                        // check is done.
                        strSql = "select FCOMPANYCODE from T_BD_COMPANY where FId=@CompanyId ";
                        var str= conn.QueryFirstOrDefault<string>(strSql, new { CompanyId = wayBillModel.CompanyId });
                        if(!string.IsNullOrWhiteSpace(str))
                        {
                            // Example: number " ab123" is trimmed and upper-cased to "AB123", the
                            // regex takes the leading letters "AB", and codes "AB,CD" pass while
                            // "XY" throws. Split does not trim, so the list entries must match
                            // exactly.
                            Regex regex = new Regex(@"^[A-Z]+");
                            string numberStr = regex.Match(wayBillModel.Number.Trim().ToUpper()).Value;
                            List<string> strList = str.Split(',').ToList();
                            if (!strList.Contains(numberStr))
                                throw new Exception("收货单号的前缀和选择的所属公司不匹配，请检查收货单号");
                        }
                    }
                }

                if (wayBillModel.CargoStowageModeId != null && wayBillModel.CargoStowageModeId > 0)
                {
                    // The lookup is filtered by the channel id and the user's AllCompany value,
                    // and the first returned row is taken as the channel.
                    List<LoadingChannelsModel> loadingList = LoadingChannelsDALHelper.QueryLoadingChannels(new LoadingChannelsModel { Id = wayBillModel.CargoStowageModeId,NCompany=userSession.AllCompany }, null);

                    // A company that differs from the channel's own company can still be accepted
                    // through the channel's NCompany list of ids. Example: channel company 3 with
                    // NCompany "5,7" accepts waybill company 7 and throws for 4. An empty NCompany
                    // always throws on a mismatch.
                    if (wayBillModel.CompanyId > 0 && loadingList[0].CompanyId != wayBillModel.CompanyId)
                    {
                        List<string> listCompanyId = new List<string>();
                        if (!string.IsNullOrWhiteSpace(loadingList[0].NCompany))
                        {
                            listCompanyId = loadingList[0].NCompany.Split(',').ToList();
                            if (!listCompanyId.Contains(wayBillModel.CompanyId.ToString()))
                                throw new Exception("所选的公司和配置渠道不匹配");
                        }
                        else
                        {
                            throw new Exception("所选的公司和配置渠道所属公司不匹配");
                        }
                    }
                    // Shipping channel and stock are compared only when the waybill sets them to a
                    // positive id.
                    if (wayBillModel.ShippingChannelId > 0 && loadingList[0].ShippingChannelId != wayBillModel.ShippingChannelId)
                        throw new Exception("所选的运输方式和配置渠道不匹配");
                    if (wayBillModel.StockId > 0 && loadingList[0].StockId != wayBillModel.StockId)
                        throw new Exception("所选的仓库和配置渠道不匹配");
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Rebuilds the header FGOODSNAME, FGOODSENNAME and FBRANDS from the waybill's lines in
        /// T_SAL_WAYBILL_V.
        /// </summary>
        public static void UpdateWayBillGoodsName(long FID)
        {
            try
            {
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (conn.State == ConnectionState.Closed) conn.Open();

                    string strSQL = "";

                    // This is the gate for the update. The update runs only if at least one line
                    // has a non-empty goods name. If none does, the header keeps its old values
                    // even when lines carry English names or brands.
                    strSQL = string.Format("select FGOODSNAME from T_SAL_WAYBILL_V where FWAYBILLID={0} and Isnull(FGOODSNAME,'')<>''", FID);

                    var ro = conn.Query<string>(strSQL).ToList();
                    if (ro != null && ro.Count > 0)
                    {
                        // Each STUFF term joins the distinct, non-empty values of the waybill's
                        // lines with a comma prefix and then removes the first comma. Example:
                        // lines named Shoe, Bag and Shoe give two names joined as one string.
                        // SUBSTRING with start 0 and length 100 keeps at most 99 characters. The
                        // left join plus isnull writes empty strings when no aggregate row exists.
                        strSQL = @"update t1 set t1.FGOODSNAME=SUBSTRING( isnull(t2.GoodsName,''),0,100),
                                            t1.FGOODSENNAME=SUBSTRING(isnull(t2.GoodsEnName,''),0,100),
                                            t1.FBRANDS=SUBSTRING(isnull(t2.Brands,''),0,100)
                                            from T_SAL_WAYBILL t1 left join 
                                                    (select t3.FWAYBILLID,  STUFF((select ',' + t1.FGOODSNAME from T_SAL_WAYBILL_V t1
                                            where t1.FWAYBILLID = t3.FWAYBILLID and  isnull(FGOODSNAME,'')<>'' group by t1.FGOODSNAME for xml path('')),1,1,'') as GoodsName
                                           ,STUFF((select ',' + t1.FGOODSENNAME from T_SAL_WAYBILL_V t1
                                            where t1.FWAYBILLID = t3.FWAYBILLID and  isnull(FGOODSENNAME,'')<>'' group by t1.FGOODSENNAME for xml path('')),1,1,'') as GoodsEnName
                                            ,STUFF((select ',' + t1.FBRANDS from T_SAL_WAYBILL_V t1
                                            where t1.FWAYBILLID = t3.FWAYBILLID and  isnull(FBRANDS,'')<>'' group by t1.FBRANDS for xml path('')),1,1,'') as Brands
                                            from T_SAL_WAYBILL_V t3  group by t3.FWAYBILLID )  t2 on t1.FID =t2.FWAYBILLID  where t1.FID=@Id  ";
                        // Here the id is bound as a parameter, while the pre-check formats it into
                        // the SQL text.
                        conn.Execute(strSQL, new { Id = FID });
                    }

                }
            }
            catch (Exception E)
            {
                throw E;
            }
        }
        
        /// <summary>
        /// Refreshes packaging-type text on one waybill's lines, then its T_SAL_WAYBILL_STATISTICS
        /// row.
        /// </summary>
        public static void UpdateWayBillStatistics(long FID)
        {
            try
            {
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (conn.State == ConnectionState.Closed) conn.Open();

                    string strSQL = "";
                    // Returns the ids of this waybill's lines that have at least one
                    // packaging-type row. A line with two such rows appears twice, which only
                    // repeats a value inside the later IN list.
                    strSQL = string.Format(@"select t1.FID from T_SAL_WAYBILL_V  t1 
                                    left join T_SAL_WAYBILL_PACKAGINGTYPE t2 on t2.FPACKAGINGID=t1.FID  where FWAYBILLID={0} and isnull(t2.FID,0)<>0 ", FID);

                    var ro = conn.Query<string>(strSQL).ToList();
                    // When no line has a packaging type, neither statement runs, so FCNGOODSNATURE
                    // and FIDNGOODSNATURE on the statistics row are not refreshed either.
                    if (ro != null && ro.Count > 0)
                    {
                        // Sets each listed line's FPACKAGINGTYPE to the FNUMBER codes of all its
                        // packaging rows, joined by commas without grouping and cut to 99
                        // characters.
                        strSQL = string.Format(@"update swv set swv.FPACKAGINGTYPE=SUBSTRING(isnull(t2.PackagingType,''),0,100) from T_SAL_WAYBILL_V swv left join 
                                                    (select swp.FPACKAGINGID,  STUFF((select ',' + bs.FNUMBER from T_SAL_WAYBILL_PACKAGINGTYPE wp left join T_BD_SUPPORTINFO bs
													on wp.FPACKAGINGTYPEID = bs.FID where wp.FPACKAGINGID =swp.FPACKAGINGID for xml path('')),1,1,'') as PackagingType
																		 from T_SAL_WAYBILL_PACKAGINGTYPE swp  group by swp.FPACKAGINGID )  t2 on swv.FID =t2.FPACKAGINGID 
                                            where swv.FID in ({0}) ; ", string.Join(",", ro.ToArray()));

                        // This statement is appended to the same batch, so it runs after the line
                        // values above. FCNGOODSNATURE becomes the text of the summed FVOLUME of
                        // lines whose goods-nature code is in the listed set, or 'NO' when that
                        // sum is zero or absent. The other two columns take the distinct codes
                        // across all lines. Only an existing statistics row is updated; none is
                        // inserted.
                        strSQL += string.Format(@"update sws set sws.FCNGOODSNATURE=(case when isnull(bss.Volume,0)>0 then Convert(varchar,bss.Volume) else 'NO' end),
                         FPACKAGINGTYPE=SUBSTRING(isnull(bsp.FPACKAGINGTYPE,''),0,100),FIDNGOODSNATURE= SUBSTRING(isnull(swi.FIDNGOODSNATURE,''),0,100)   from T_SAL_WAYBILL_STATISTICS sws 
                        left join (select FWAYBILLID,sum(FVOLUME) Volume from T_SAL_WAYBILL_V swv left join T_BD_SUPPORTINFO bs on swv.FCNGOODSNATUREID=bs.FID
                        where bs.FNUMBER in ('HG','IB') group by FWAYBILLID) bss on sws.FWAYBILLID=bss.FWAYBILLID 
                            left join (select FWAYBILLID  ,STUFF((select ',' + bs.FNUMBER from T_SAL_WAYBILL_V t1
										left join T_SAL_WAYBILL_PACKAGINGTYPE wp on wp.FPACKAGINGID=t1.FID 
                                        left join T_BD_SUPPORTINFO bs on wp.FPACKAGINGTYPEID = bs.FID
                    where t1.FWAYBILLID = t3.FWAYBILLID and  isnull(bs.FNUMBER,'')<>'' group by bs.FNUMBER  for xml path('')),1,1,'') as FPACKAGINGTYPE
                                  from T_SAL_WAYBILL_V t3  group by t3.FWAYBILLID ) bsp on sws.FWAYBILLID=bsp.FWAYBILLID  
                    left join (select FWAYBILLID  ,STUFF((select ',' + bs.FNUMBER from T_SAL_WAYBILL_V t1
                                        left join T_BD_SUPPORTINFO bs on t1.FIDNGOODSNATUREID = bs.FID
                    where t1.FWAYBILLID = t3.FWAYBILLID and  isnull(bs.FNUMBER,'')<>'' group by bs.FNUMBER  for xml path('')),1,1,'') as FIDNGOODSNATURE
                                  from T_SAL_WAYBILL_V t3  group by t3.FWAYBILLID ) swi on  sws.FWAYBILLID=swi.FWAYBILLID
                            where sws.FWAYBILLID={0};", FID);

                        // Both UPDATE statements go to the server in one Execute call.
                        conn.Execute(strSQL, new {Id=FID });
                    }
                }
            }
            catch (Exception E)
            {
                throw E;
            }
        }

        /// <summary>
        /// Does the same work as UpdateWayBillStatistics for several waybills in one batch, with
        /// the ids joined into IN lists. Here the line FPACKAGINGTYPE is not truncated. The
        /// statistics FPACKAGINGTYPE and FIDNGOODSNATURE take the joined value directly, so a
        /// waybill with no codes gets NULL instead of an empty string.
        /// </summary>
        public static void BatchUpdateWayBillStatistics(List<long> lstWaybillId)
        {
            try
            {
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (conn.State == ConnectionState.Closed) conn.Open();

                    string strSQL = "";
                    strSQL = string.Format(@"select t1.FID from T_SAL_WAYBILL_V  t1 
                                    left join T_SAL_WAYBILL_PACKAGINGTYPE t2 on t2.FPACKAGINGID=t1.FID  where FWAYBILLID in ({0}) and isnull(t2.FID,0)<>0 ", string.Join(",", lstWaybillId.ToArray()));

                    var ro = conn.Query<string>(strSQL).ToList();
                    // If none of the listed waybills has a packaging row, nothing is updated for
                    // any of them, including their volume-based FCNGOODSNATURE.
                    if (ro != null && ro.Count > 0)
                    {
                        strSQL = string.Format(@"update swv set swv.FPACKAGINGTYPE=isnull(t2.PackagingType,'') from T_SAL_WAYBILL_V swv left join 
                                                    (select swp.FPACKAGINGID,  STUFF((select ',' + bs.FNUMBER from T_SAL_WAYBILL_PACKAGINGTYPE wp left join T_BD_SUPPORTINFO bs
													on wp.FPACKAGINGTYPEID = bs.FID where wp.FPACKAGINGID =swp.FPACKAGINGID for xml path('')),1,1,'') as PackagingType
																		 from T_SAL_WAYBILL_PACKAGINGTYPE swp  group by swp.FPACKAGINGID )  t2 on swv.FID =t2.FPACKAGINGID 
                                            where swv.FID in ({0}) ; ", string.Join(",", ro.ToArray()));

                        strSQL += string.Format(@"update sws set sws.FCNGOODSNATURE=(case when isnull(bss.Volume,0)>0 then Convert(varchar,bss.Volume) else 'NO' end),
                         FPACKAGINGTYPE=bsp.FPACKAGINGTYPE,FIDNGOODSNATURE= swi.FIDNGOODSNATURE from T_SAL_WAYBILL_STATISTICS sws 
                        left join (select FWAYBILLID,sum(FVOLUME) Volume from T_SAL_WAYBILL_V swv left join T_BD_SUPPORTINFO bs on swv.FCNGOODSNATUREID=bs.FID
                        where bs.FNUMBER in ('HG','IB') group by FWAYBILLID) bss on sws.FWAYBILLID=bss.FWAYBILLID 
                            left join (select FWAYBILLID  ,STUFF((select ',' + bs.FNUMBER from T_SAL_WAYBILL_V t1
										left join T_SAL_WAYBILL_PACKAGINGTYPE wp on wp.FPACKAGINGID=t1.FID 
                                        left join T_BD_SUPPORTINFO bs on wp.FPACKAGINGTYPEID = bs.FID
                    where t1.FWAYBILLID = t3.FWAYBILLID and  isnull(bs.FNUMBER,'')<>'' group by bs.FNUMBER  for xml path('')),1,1,'') as FPACKAGINGTYPE
                                  from T_SAL_WAYBILL_V t3  group by t3.FWAYBILLID ) bsp on sws.FWAYBILLID=bsp.FWAYBILLID  
                             left join (select FWAYBILLID  ,STUFF((select ',' + bs.FNUMBER from T_SAL_WAYBILL_V t1
                                        left join T_BD_SUPPORTINFO bs on t1.FIDNGOODSNATUREID = bs.FID
                    where t1.FWAYBILLID = t3.FWAYBILLID and  isnull(bs.FNUMBER,'')<>'' group by bs.FNUMBER  for xml path('')),1,1,'') as FIDNGOODSNATURE
                                  from T_SAL_WAYBILL_V t3  group by t3.FWAYBILLID ) swi on  sws.FWAYBILLID=swi.FWAYBILLID
                            where sws.FWAYBILLID in ({0});", string.Join(",", lstWaybillId.ToArray()));

                        // No parameters are passed, because every id is already formatted into the
                        // SQL text.
                        conn.Execute(strSQL);
                    }
                }
            }
            catch (Exception E)
            {
                throw E;
            }
        }

    }
}
