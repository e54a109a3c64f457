/*
 * Reads and writes tracking events for waybills and containers in SQL Server, and fetches tracking
 * from outside HTTP services. Manual tracks are inserted into a per-waybill or per-container track
 * table. A "latest track" column on the parent row is then recomputed from the newest event,
 * joined to T_BD_SUPPORTINFO for its name. Bulk imports check every row before any SQL runs and do
 * delete-then-insert inside one transaction. Lookups merge waybill and container tracks and pass
 * them through SortlstReturn for formatting and de-duplication, while the HTTP helpers post JSON
 * and return or map the reply. All members are static, and the database methods open their own
 * connection per call.
 */
using Aspose.Words.Tables;
using Dapper;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using MIROVIA.Services.YN.DAL.ToolClass;
using MIROVIA.Services.YN.Library;
using MIROVIA.Services.YN.Model;

namespace MIROVIA.Services.YN.DAL
{
    /// <summary>
    /// Stateless static helper. Callers pass request models and, where needed, a UserSession whose
    /// UserId or LoginCompany feeds the SQL.
    /// </summary>
    public class TrackDALHelper
    {
        /// <summary>
        /// Shared log4net logger, looked up by the fixed name logger. It records bulk failures and
        /// the raw text of outside tracking replies.
        /// </summary>
        private static readonly log4net.ILog logger = log4net.LogManager.GetLogger("logger");

        /// <summary>
        /// Adds one track event to many waybills at once, optionally updates their status, then
        /// refreshes each waybill's latest-track column. The statements are concatenated and sent
        /// as a single batch through SqlHelper.ExecuteSQL.
        /// </summary>
        public static bool BatchAddWayBillTrack(SupportTrackModel supportTrackModel, UserSession userSession = null)
        {
            bool result = false;
            try
            {
                // Cleans the comma-separated id list before it is spliced into the three IN
                // clauses; see SqlIdList for which items survive.
                string ids = SqlIdList(supportTrackModel.ids);
                // The NOT IN subquery skips waybills that already carry this TrackId, so repeating
                // the call adds nothing for them. Text fields go through SqlText so embedded
                // quotes are doubled inside the literals.
                string sql = string.Format(@"insert into T_SAL_WAYBILL_T(FWAYBILLID,FTRACKID,FCREATEDATE,FREMARKS,FSTAGE,FLOCATION)
 (SELECT FID,'{0}','{1}','{2}','{3}','{4}'  from T_SAL_WAYBILL WHERE FID in({5}) and FID not in(select FWAYBILLID from T_SAL_WAYBILL_T where FTrackId ='{6}' and  FWAYBILLID in({7})) );",
     supportTrackModel.TrackId, SqlText(supportTrackModel.CreateDate), SqlText(supportTrackModel.Remarks), SqlText(supportTrackModel.Stage), SqlText(supportTrackModel.Location), ids, supportTrackModel.TrackId, ids
     );
                // Status is touched only when a stage is supplied. An empty stage leaves FSTATUS
                // and FDELIVERYDATE unchanged.
                if(!string.IsNullOrWhiteSpace(supportTrackModel.Stage))
                {
                    // The CASE sets FDELIVERYDATE to the track's CreateDate only when the stage is
                    // '已出货' and FSHIPPINGMETHODID is 16. Every other waybill keeps its existing
                    // delivery date.
                    sql += @"update T_SAL_WAYBILL set FSTATUS='" + SqlText(supportTrackModel.Stage) + "',FDELIVERYDATE=case when '" + SqlText(supportTrackModel.Stage) + "'='已出货' and FSHIPPINGMETHODID=16 then '" + SqlText(supportTrackModel.CreateDate) + "' else FDELIVERYDATE end  where FID in(" + ids + ");";
                }
                // Recomputes FWAYBILLNEWTRACK as the track name, a comma and the event time in
                // style 120 (yyyy-mm-dd hh:mi:ss). It uses the row whose FCREATEDATE equals the
                // waybill's maximum and ignores rows with null dates. Example: if the newest event
                // is named X, the column becomes X, then a comma, then that event's formatted date
                // and time.
                sql += string.Format(@"update t1 set t1.FWAYBILLNEWTRACK = t2.track from T_SAL_WAYBILL t1 
                                    inner join (
                                    select a.FWAYBILLID,c.FNAME + ',' + Convert(varchar(50), a.FCREATEDATE, 120) as track from T_SAL_WAYBILL_T a inner join
                                    (
                                    select FWAYBILLID,max(FCREATEDATE) as FCREATEDATE from T_SAL_WAYBILL_T group by FWAYBILLID
                                    )  as b on a.FWAYBILLID = b.FWAYBILLID and a.FCREATEDATE = b.FCREATEDATE
                                    inner join T_BD_SUPPORTINFO c on a.FTRACKID = c.FID
                                    where a.FCREATEDATE is not null
                                    ) as t2 on t1.FID = t2.FWAYBILLID where t1.FID in ({0}) ;",
ids);
                // The whole batch runs in one call. The result is true only when the helper's
                // returned count is positive.
                int count = ToolClass.SqlHelper.ExecuteSQL(sql);
                result = count > 0 ? true : false;
            }
            catch (Exception ex)
            {
                // Logs only ex.Message, not the stack, then rethrows so the caller still sees the
                // failure.
                logger.Error("批量添加运单轨迹失败，错误：" + ex.Message);
                throw ex;
            }
            return result;
        }

        /// <summary>
        /// Doubles single quotes so a value can sit inside a quoted SQL literal; for example, it's
        /// becomes it''s. Null passes through, and string.Format then renders it as an empty
        /// string.
        /// </summary>
        private static string SqlText(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Resolves an import file name against the configured import folder and rejects any result
        /// outside that folder. filePath is appended to basePath as plain text, so basePath needs a
        /// trailing separator (or filePath a leading one) for them to join. Example: base C:\imp\
        /// with file ..\x.xlsx resolves to C:\x.xlsx, which does not start with C:\imp\ and throws.
        /// </summary>
        private static string ImportFileFullPath(string basePath, string filePath)
        {
            // An empty base falls back to the current directory for the root check. The root gets
            // a trailing separator so a sibling such as C:\imp2 cannot pass the StartsWith test
            // against C:\imp.
            string root = Path.GetFullPath(string.IsNullOrEmpty(basePath) ? "." : basePath);
            string separator = Path.DirectorySeparatorChar.ToString();
            if (!root.EndsWith(separator))
                root += separator;
            string fullPath = Path.GetFullPath(string.Format("{0}{1}", basePath, filePath));
            // The prefix test ignores case, as Windows paths do.
            if (!fullPath.StartsWith(root, StringComparison.OrdinalIgnoreCase))
                throw new Exception("文件路径不正确!");
            return fullPath;
        }

        /// <summary>
        /// Keeps only the comma-separated items that parse as a long after trimming spaces and
        /// single quotes, then re-joins them with commas. Example: 12, '34',x gives 12,34. Null or
        /// whitespace input is returned unchanged, and if no item parses the result is an empty
        /// string.
        /// </summary>
        private static string SqlIdList(string ids)
        {
            if (string.IsNullOrWhiteSpace(ids))
                return ids;
            List<string> idList = new List<string>();
            foreach (string item in ids.Split(','))
            {
                long id;
                if (long.TryParse(item.Trim().Trim('\''), out id))
                    idList.Add(id.ToString());
            }
            return string.Join(",", idList);
        }

        /// <summary>
        /// 批量操作柜子
        /// </summary>
        public static bool AddContainerTrack(SupportTrackModel supportTrackModel, UserSession userSession)
        {
            bool result = false;
            try
            {
                // containerModel is filled only when the container is found by InsideNO; the rest
                // of the method works from supportTrackModel.
                ContainerModel containerModel = new ContainerModel();
                // Without a positive ContainerId, the container is resolved from InsideNO, whose
                // trimmed value must not be empty.
                if (supportTrackModel.ContainerId == null || supportTrackModel.ContainerId <= 0)
                {
                    if (supportTrackModel == null || string.IsNullOrWhiteSpace(supportTrackModel.InsideNO.Trim()))
                    {
                        throw new Exception("柜号必须输入！");
                    }

                    //查询柜号是否存在
                    List<ContainerModel> modelList = ContainerDALHelper.QueryContainer(new ContainerModel { InsideNO = supportTrackModel.InsideNO.Trim() });
                    if (modelList == null || modelList.Count < 1)
                    {
                        throw new Exception("传入的柜号不存在！");
                    }
                    else
                    {
                        // The first matching container supplies the id. InsideNO is cleared before
                        // GetSearchFormate reads the model below.
                        supportTrackModel.ContainerId = modelList[0].Id;
                        containerModel = modelList[0];
                        supportTrackModel.InsideNO = null;
                    }
                }

                // TrackId and CreateDate are both required; the track date drives the latest-track
                // recomputation further down.
                if (supportTrackModel.TrackId == null || supportTrackModel.TrackId <= 0)
                {
                    throw new Exception("请选择轨迹信息。");
                }
                if (string.IsNullOrWhiteSpace(supportTrackModel.CreateDate))
                {
                    throw new Exception("请选择轨迹发生时间。");
                }

                // GetSearchFormate supplies the InsertField and InsertValue text that goes into
                // the insert statement; null aborts with an error.
                SearchFormateModel searchFormate = CommonFunctionHelper.GetSearchFormate(supportTrackModel);
                if (searchFormate == null)
                    throw new Exception("插入内容不能为空！");

                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // Rejects a second copy of the same track on the same container.
                    // QueryFirstOrDefault<long> yields 0 when no row exists.
                    string sql = string.Format(@"select FId  from T_SAL_CONTAINER_T where FContainerId=@ContainerId and FTRACKID=@TrackId");
                    long id = conn.QueryFirstOrDefault<long>(sql, new { ContainerId = supportTrackModel.ContainerId, TrackId = supportTrackModel.TrackId });
                    if (id > 0)
                    {
                        throw new Exception("柜子不能重复添加相同轨迹。");
                    }
                    // SCOPE_IDENTITY returns the new row's id as the first result set, which
                    // QueryFirstOrDefault<int> reads, so count is that id and is positive on
                    // success. The model is the parameter object, so @ names inside InsertValue
                    // bind to its properties.
                    sql = string.Format(@"insert T_SAL_CONTAINER_T {0}
                                                                values {1};SELECT SCOPE_IDENTITY();", searchFormate.InsertField, searchFormate.InsertValue);
                    // Refreshes the container's FNEWTRACK from its newest track, in the same
                    // name-plus-style-120 format as the waybill column.
                    sql += string.Format(@"update t1 set t1.FNEWTRACK = t2.track from T_SAL_CONTAINER t1
                                    inner join (
                                    select a.FCONTAINERID,c.FNAME + ',' + Convert(varchar(50), a.FCREATEDATE, 120) as track from T_SAL_CONTAINER_T a inner join
                                    (
                                    select FCONTAINERID,max(FCREATEDATE) as FCREATEDATE from T_SAL_CONTAINER_T group by FCONTAINERID
                                    )  as b on a.FCONTAINERID = b.FCONTAINERID and a.FCREATEDATE = b.FCREATEDATE
                                    inner join T_BD_SUPPORTINFO c on a.FTRACKID = c.FID
                                    where a.FCREATEDATE is not null
                                    ) as t2 on t1.FID = t2.FCONTAINERID where t1.FID ={0};", supportTrackModel.ContainerId);
                    // Copies the container's newest track onto FWAYBILLNEWTRACK of each waybill
                    // linked through T_SAL_CONTAINER_W. Waybills whose status is
                    // WayBillStatus.SignFor keep their own latest track.
                    sql += string.Format(@"update t1 set t1.FWAYBILLNEWTRACK = t2.track from T_SAL_WAYBILL t1 
                                    inner join T_SAL_CONTAINER_W t3 on t1.FID=t3.FWAYBILLID
                                    inner join (
                                    select a.FCONTAINERID,c.FNAME + ',' + Convert(varchar(50), a.FCREATEDATE, 120) as track from T_SAL_CONTAINER_T a inner join
                                    (
                                    select FCONTAINERID,max(FCREATEDATE) as FCREATEDATE from T_SAL_CONTAINER_T group by FCONTAINERID
                                    )  as b on a.FCONTAINERID = b.FCONTAINERID and a.FCREATEDATE = b.FCREATEDATE
                                    inner join T_BD_SUPPORTINFO c on a.FTRACKID = c.FID
                                    where a.FCREATEDATE is not null
                                    ) as t2 on t3.FCONTAINERID = t2.FCONTAINERID where t3.FCONTAINERID ={0} and t1.FSTATUS<>'{1}';", supportTrackModel.ContainerId,WayBillStatus.SignFor);
                    // All three statements go in one command, so the updates already see the
                    // inserted row.
                    int count = conn.QueryFirstOrDefault<int>(sql, supportTrackModel);
                    result = count > 0 ? true : false;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return result;
        }

        /// <summary>
        /// 删除柜子轨迹
        /// </summary>
        public static bool DelContainerTrack(SupportTrackModel supportTrackModel)
        {
            bool result = false;
            try
            {
                // Only Id is checked, but the refresh statements below filter on ContainerId. The
                // caller must also set ContainerId for the container and its waybills to be
                // recomputed.
                if (supportTrackModel == null || supportTrackModel.Id == null || supportTrackModel.Id < 1)
                {
                    throw new Exception("传入的参数不对，轨迹Id不允许为空！");
                }
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // Deletes the track row, then rebuilds FNEWTRACK and the linked waybills'
                    // FWAYBILLNEWTRACK from the remaining tracks, all in the same command.
                    string sql = string.Format(@"delete T_SAL_CONTAINER_T where FID = @Id; ");
                    sql += string.Format(@"update t1 set t1.FNEWTRACK = t2.track from T_SAL_CONTAINER t1
                                    inner join (
                                    select a.FCONTAINERID,c.FNAME + ',' + Convert(varchar(50), a.FCREATEDATE, 120) as track from T_SAL_CONTAINER_T a inner join
                                    (
                                    select FCONTAINERID,max(FCREATEDATE) as FCREATEDATE from T_SAL_CONTAINER_T group by FCONTAINERID
                                    )  as b on a.FCONTAINERID = b.FCONTAINERID and a.FCREATEDATE = b.FCREATEDATE
                                    inner join T_BD_SUPPORTINFO c on a.FTRACKID = c.FID
                                    where a.FCREATEDATE is not null
                                    ) as t2 on t1.FID = t2.FCONTAINERID where t1.FID ={0};", supportTrackModel.ContainerId);
                    sql += string.Format(@"update t1 set t1.FWAYBILLNEWTRACK = t2.track from T_SAL_WAYBILL t1 
                                    inner join T_SAL_CONTAINER_W t3 on t1.FID=t3.FWAYBILLID
                                    inner join (
                                    select a.FCONTAINERID,c.FNAME + ',' + Convert(varchar(50), a.FCREATEDATE, 120) as track from T_SAL_CONTAINER_T a inner join
                                    (
                                    select FCONTAINERID,max(FCREATEDATE) as FCREATEDATE from T_SAL_CONTAINER_T group by FCONTAINERID
                                    )  as b on a.FCONTAINERID = b.FCONTAINERID and a.FCREATEDATE = b.FCREATEDATE
                                    inner join T_BD_SUPPORTINFO c on a.FTRACKID = c.FID
                                    where a.FCREATEDATE is not null
                                    ) as t2 on t3.FCONTAINERID = t2.FCONTAINERID where t3.FCONTAINERID ={0} and t1.FSTATUS<>'{1}';",
                        supportTrackModel.ContainerId, WayBillStatus.SignFor);
                    // Execute returns the rows affected by the whole batch, so count includes rows
                    // touched by the two updates as well as the delete.
                    int count = conn.Execute(sql, supportTrackModel);
                    result = count > 0 ? true : false;

                    if (result)
                    {
                        // The operation log is written on the same connection, and only after
                        // something changed. Its text uses InsideNO and TrackName from the
                        // caller's model.
                        CommonDALHelper.WriteOperateLog(new OperationLogModel
                        {
                            UserId = supportTrackModel.CreaterId,
                            BillId = count,
                            TableName = DBTableName.Container,
                            OperateDate = DateTime.Now.ToString(),
                            OperateType = "删除柜子轨迹",
                            Contents = string.Format("删除柜子{0}的轨迹：{1}", supportTrackModel.InsideNO, supportTrackModel.TrackName),
                            JsonData = Newtonsoft.Json.JsonConvert.SerializeObject(supportTrackModel)
                        }, conn);
                    }


                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return result;
        }

        /// <summary>
        /// 查询柜子轨迹
        /// </summary>
        public static List<V_SupportTrackModel> QueryContainerTrack(V_SupportTrackModel v_SupportTrackModel)
        {
            List<V_SupportTrackModel> modelList = new List<V_SupportTrackModel>();
            try
            {
                // The search format decides the filter. A primary-key value limits the query to
                // that track row; otherwise QueryField is appended after the column prefix sct.F.
                SearchFormateModel searchFormate = CommonFunctionHelper.GetSearchFormate(v_SupportTrackModel);
                string whereSql = " 1=1 ";
                if (!string.IsNullOrWhiteSpace(searchFormate.PKField))
                {
                    whereSql += string.Format(" and sct.FId=@Id");
                }
                else if (!string.IsNullOrWhiteSpace(searchFormate.QueryField))
                    whereSql += " and sct.F" + searchFormate.QueryField;

                if (!string.IsNullOrWhiteSpace(v_SupportTrackModel.Keywords))
                {
                    // Keywords is rewritten in place as a %...% pattern, so the caller's model
                    // holds the wrapped value after the call.
                    v_SupportTrackModel.Keywords = string.Format("%{0}%", v_SupportTrackModel.Keywords);
                    whereSql += " and sc.FInsideNO like @Keywords";
                }

                if (!string.IsNullOrWhiteSpace(v_SupportTrackModel.BegEndDate))
                {
                    // BegEndDate must be start - end, with spaces around the dash. Without that
                    // separator, arr has one item and arr[1] throws.
                    string[] arr = v_SupportTrackModel.BegEndDate.Split(new string[] { " - " }, StringSplitOptions.None);
                    // Keywords was already wrapped above when present, so this test is false
                    // whenever a keyword was given, and the date range is then ignored.
                    if (string.IsNullOrWhiteSpace(v_SupportTrackModel.Keywords))
                    {
                        // Both bounds are inclusive by day. DATEDIFF(dd, created, start) <= 0
                        // keeps dates on or after start, and DATEDIFF(dd, created, end) >= 0 keeps
                        // those on or before end.
                        whereSql += string.Format(" and DATEDIFF(dd,sct.FCreateDate,'{0}')<=0 and DATEDIFF(dd,sct.FCreateDate,'{1}')>=0 ", SqlText(arr[0]), SqlText(arr[1]));
                    }
                }
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // The left joins keep containers without tracks, and isnull(sct.FTRACKID,0)>0
                    // then removes them, so only real track rows return, newest first. Style 20
                    // formats the date as yyyy-mm-dd hh:mi:ss.
                    string sql = string.Format(@"select sct.FID Id,sc.FId ContainerId,sc.FINSIDENO InsideNO, bs.FNAME TrackName,bs.FENAME TrackEnName
                                                ,Convert(nvarchar,sct.FCREATEDATE,20) CreateDate,sct.FREMARKS Remarks from T_SAL_CONTAINER sc 
                                                left join T_SAL_CONTAINER_T sct on sct.FCONTAINERID=sc.FID
                                                left join T_BD_SUPPORTINFO bs on bs.FId=sct.FTRACKID
                                                where  {0} and isnull(sct.FTRACKID,0)>0  order by sct.FCREATEDATE desc;", whereSql);
                    modelList = conn.Query<V_SupportTrackModel>(sql, v_SupportTrackModel).ToList();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return modelList;
        }

        /// <summary>
        /// 添加运单轨迹
        /// </summary>
        public static bool AddWayBillTrack(SupportTrackModel supportTrackModel, UserSession userSession = null)
        {
            bool result = false;
            try
            {

                // WayBillId is required; it is later compared, as text, with both the waybill id
                // and the waybill number.
                if (supportTrackModel.WayBillId == null || supportTrackModel.WayBillId < 1)
                {
                    throw new Exception("运单号必须输入！");
                }

                if (supportTrackModel.TrackId == null || supportTrackModel.TrackId <= 0)
                {
                    throw new Exception("请选择轨迹信息。");
                }
                if (string.IsNullOrWhiteSpace(supportTrackModel.CreateDate))
                {
                    throw new Exception("请选择轨迹发生时间。");
                }

                SearchFormateModel searchFormate = CommonFunctionHelper.GetSearchFormate(supportTrackModel);
                if (searchFormate == null)
                    throw new Exception("插入内容不能为空！");

                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // Accepts either the numeric id or the waybill number: FId is converted to
                    // varchar and both columns are compared against the same string.
                    string sql = string.Format(@"select FID ID,FNUMBER Number,FMARKS Marks,FCUSTOMERID CustomerId from T_SAL_Waybill where Convert(varchar, FId)=@Number or FNumber=@Number");
                    List<V_WayBillModel> wayBillModels = conn.Query<V_WayBillModel>(sql, new { Number = supportTrackModel.WayBillId.ToString() }).ToList();
                    if (wayBillModels == null || wayBillModels.Count < 1)
                    {
                        throw new Exception("传入运单号不存在！");
                    }

                    // Duplicate guard: the same track cannot be added twice to one waybill.
                    sql = string.Format(@"select FId  from T_SAL_WAYBILL_T where FWAYBILLID=@WaybillId and FTRACKID=@TrackId");
                    long id = conn.QueryFirstOrDefault<long>(sql, new { WaybillId = supportTrackModel.WayBillId, TrackId = supportTrackModel.TrackId });
                    if (id > 0)
                    {
                        throw new Exception("运单不能重复添加相同轨迹。");
                    }




                    // SCOPE_IDENTITY follows the insert, so count holds the new row id and is
                    // positive on success.
                    sql = string.Format(@"insert T_SAL_WAYBILL_T {0}
                                                                values {1};SELECT SCOPE_IDENTITY();", searchFormate.InsertField, searchFormate.InsertValue);
                    int count = conn.QueryFirstOrDefault<int>(sql, supportTrackModel);


                    // Runs as a separate command after the insert and takes the newest FCREATEDATE
                    // for this waybill. Adding a track dated earlier than the newest one leaves
                    // the column value as it was.
                    sql = string.Format(@"update t1 set t1.FWAYBILLNEWTRACK = t2.track from T_SAL_WAYBILL t1 
                                    inner join (
                                    select a.FWAYBILLID,c.FNAME + ',' + Convert(varchar(50), a.FCREATEDATE, 120) as track from T_SAL_WAYBILL_T a inner join
                                    (
                                    select FWAYBILLID,max(FCREATEDATE) as FCREATEDATE from T_SAL_WAYBILL_T group by FWAYBILLID
                                    )  as b on a.FWAYBILLID = b.FWAYBILLID and a.FCREATEDATE = b.FCREATEDATE
                                    inner join T_BD_SUPPORTINFO c on a.FTRACKID = c.FID
                                    where a.FCREATEDATE is not null
                                    ) as t2 on t1.FID = t2.FWAYBILLID where t1.FID ={0} ;", supportTrackModel.WayBillId);
                    conn.Execute(sql);
                    // The result depends only on the insert; the refresh above does not affect it.
                    result = count > 0 ? true : false;

                    // A customer notice is attempted only after a successful insert, and only when
                    // the waybill has a customer id.
                    if (result && !string.IsNullOrWhiteSpace(wayBillModels[0].CustomerId))
                    {
                        //轨迹通知客户
                        sql = string.Format(@"select FOPENID as OpenId,FCLIENTID as ClientId,FCOMPANY as Company from T_BD_CUSTOMER where FID=@Id");
                        // Query<object> yields Dapper rows read through dynamic, so OpenId and
                        // Company resolve by the column aliases in the select.
                        dynamic customerInfo = conn.Query<object>(sql, new { Id = wayBillModels[0].CustomerId }).FirstOrDefault();
                        if (customerInfo != null && !string.IsNullOrWhiteSpace(customerInfo.OpenId))
                        {
                            AppletMessageModel message = new AppletMessageModel();
                            message.Token = supportTrackModel.Token;
                            message.openid = customerInfo.OpenId;
                            message.OrderId = wayBillModels[0].Id.ToString();
                            message.Freight = wayBillModels[0].TotalAmount;
                            message.OperationDate = DateTime.Now.ToString();
                            message.Marks = wayBillModels[0].Marks;
                            // The notice text joins the cached support info's Chinese and English
                            // track names with a space.
                            SupportInfoModel supportInfo = CommonCache.GetSupportInfoById(Convert.ToInt64(supportTrackModel.TrackId));
                            message.Remarks = supportInfo.Name + " " + supportInfo.EName;
                            message.Status = "轨迹";
                            V_CompanyInfoModel company = CommonCache.GetCompanyInfo(customerInfo.Company);
                            message.CompanyName = company.ShortName;
                            // Pushes only for two specific company short names, compared after
                            // trimming. Other companies are skipped without any error.
                            if (company.ShortName.Trim() == "ENT" || company.ShortName.Trim() == "正奇")
                            {
                                //指定公司的运单时，发送通知
                                AppletMessageDALHelper.AddPushMessage(message, userSession);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return result;
        }



        /// <summary>
        /// 添加LINECLEAR轨迹
        /// </summary>
        public static bool AddLineclearTrack(List<ConsignmentTrack> consignmentTracks)
        {
            bool result = false;
            // Declared before the using block so one transaction spans every command on the
            // connection.
            IDbTransaction tran = null;
            try
            {
                // A null or empty list is rejected before any connection is opened.
                if (consignmentTracks == null || consignmentTracks.Count < 1)
                {
                    throw new Exception("插入的数据不可为空");
                }


                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // BeginTransaction needs an open connection, so it is opened here explicitly.
                    if (conn.State == ConnectionState.Closed) conn.Open();
                    tran = conn.BeginTransaction();
                    //第一步 获取集合里面所有的单号 并查询数据库中已经存在的信息
                    var dockNos = consignmentTracks.Select(i => i.DOCKNO).ToList();
                    if (dockNos != null && dockNos.Count > 0)
                    {
                        // Loads every stored event for the incoming dock numbers. Dapper expands
                        // @DockNos into one parameter per item for the IN list.
                        string sql = string.Format(@"select FDOCKNO as DOCKNO,FACTIVITY as ACTIVITY,FEVENTDATE as EVENTDATE,FEVENTTIME as EVENTTIME,
                                                FNEXT_LOCATION as NEXT_LOCATION,FTRACKING_CODE as TRACKING_CODE,FTRANSIT_LOCATION as TRANSIT_LOCATION 
                                                from T_BD_LINECLEARTRACK where  FDOCKNO in @DockNos ");
                        var consignmentTracksInfo = conn.Query<ConsignmentTrack>(sql, new { DockNos = dockNos }, tran).ToList();
                        // Except compares with ConsignmentTrack's equality. Only dock numbers with
                        // an incoming event not yet stored are rewritten, with all their incoming
                        // events; the other dock numbers are left as stored.
                        var newDockNos = consignmentTracks.Except(consignmentTracksInfo).Select(i => i.DOCKNO).ToList();
                        consignmentTracks = consignmentTracks.Where(i => newDockNos.Contains(i.DOCKNO)).ToList();
                    }

                    // When every incoming event is already stored, this list is empty. Dapper then
                    // turns the IN list into a condition that matches nothing, so nothing is
                    // deleted or inserted.
                    var DOCKNOs = consignmentTracks.Select(i => i.DOCKNO).ToList();
                    // Replace, not merge: all stored rows for the changed dock numbers are
                    // deleted, then rewritten from the incoming list.
                    string selectSql = string.Format(@"delete T_BD_LINECLEARTRACK where FDOCKNO in @DOCKNOs");
                    int count = conn.Execute(selectSql, new { DOCKNOs = DOCKNOs }, tran);

                    var insertSql = @"insert T_BD_LINECLEARTRACK (FDOCKNO,FACTIVITY,FEVENTDATE,FEVENTTIME,FNEXT_LOCATION,FTRACKING_CODE,FTRANSIT_LOCATION)
                                                               values (@DOCKNO,@ACTIVITY,@EVENTDATE,@EVENTTIME,@NEXT_LOCATION,@TRACKING_CODE,@TRANSIT_LOCATION);";
                    // Given a list, Dapper runs the insert once per element and returns the summed
                    // count.
                    int insertCount = conn.Execute(insertSql, consignmentTracks, tran);
                    result = insertCount > 0 ? true : false;
                    tran.Commit();
                    // This overwrites the insert-based value, so a committed call returns true
                    // even when nothing was inserted. Any exception skips Commit, and the deletes
                    // and inserts stay uncommitted.
                    result = true;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return result;
        }

        /// <summary>
        /// 删除运单的轨迹
        /// </summary>
        public static bool DelWayBillTrack(SupportTrackModel supportTrackModel)
        {
            bool result = false;
            try
            {
                // Only the track row id is required. WayBillId and TrackName on the model feed
                // just the log text.
                if (supportTrackModel == null || supportTrackModel.Id == null || supportTrackModel.Id < 1)
                {
                    throw new Exception("传入的参数不对，轨迹Id不允许为空！");
                }
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    string sql = string.Format(@"delete T_SAL_WAYBILL_T  where FID = @Id;");
                    // Binds @Id from the model. count is the number of deleted rows, so an unknown
                    // id returns false and writes no log.
                    int count = conn.Execute(sql, supportTrackModel);
                    result = count > 0 ? true : false;

                    if (result)
                    {
                        // The log records the caller's CreaterId and a JSON copy of the whole
                        // request model.
                        CommonDALHelper.WriteOperateLog(new OperationLogModel
                        {
                            UserId = supportTrackModel.CreaterId,
                            BillId = count,
                            TableName = DBTableName.WAYBILL,
                            OperateDate = DateTime.Now.ToString(),
                            OperateType = "删除运单轨迹",
                            Contents = string.Format("删除运单{0}的轨迹：{1}", supportTrackModel.WayBillId, supportTrackModel.TrackName),
                            JsonData = Newtonsoft.Json.JsonConvert.SerializeObject(supportTrackModel)
                        }, conn);
                    }


                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return result;
        }

        /// <summary>
        /// 批量导入轨迹
        /// </summary>
        public static bool BatchAddTrack(UserSession userSession, ImportWayBillModel importWayBill)
        {
            bool result = false;
            try
            {
                // Imports a spreadsheet of waybill number, track name and track date. Every row is
                // checked first, then each waybill's copy of that track is replaced in one
                // transaction.
                if (string.IsNullOrWhiteSpace(importWayBill.FilePath))
                {
                    throw new Exception("文件路径不能为空!");
                }

                // The uploaded name is resolved under the configured import folder;
                // ImportFileFullPath throws if it points outside.
                string filePath = ImportFileFullPath(ConfigHelper.GetConfigValue(ConfigKey.ImportFilePath), importWayBill.FilePath);

                if (!System.IO.File.Exists(filePath))
                {
                    throw new Exception("找不到上传文件!");
                }

                DataTable importDT = new DataTable();
                // ExcelHeper fills importDT from the file; an empty table stops the import.
                ExcelHeper.ReadExcelFileFromRow(filePath, ref importDT, 0, 0);
                if (importDT == null || importDT.Rows.Count == 0)
                    throw new Exception("文件内容为空!");
                // Required header names; each must appear among the sheet's columns.
                List<string> titles = new List<string>();
                titles.Add("单号");
                titles.Add("轨迹名称");
                titles.Add("轨迹日期");
                List<string> canNotGetValueTitles = new List<string>();
                foreach (string title in titles)
                {
                    bool IsHave = false;
                    foreach (DataColumn column in importDT.Columns)
                    {
                        // string.Compare with ignoreCase true already ignores case, so ToUpper
                        // does not change the outcome. Headers must otherwise match exactly, with
                        // no trimming.
                        if (string.Compare(column.ColumnName.ToUpper(), title, true) == 0)
                        {
                            IsHave = true;
                            break;
                        }
                    }
                    if (!IsHave)
                    {
                        canNotGetValueTitles.Add(title);
                    }
                }
                // All missing headers are reported together, separated by semicolons.
                if (canNotGetValueTitles.Count > 0)
                {
                    throw new Exception(string.Format("列{0} 没有找到! ", string.Join(@";", canNotGetValueTitles)));
                }

                IDbTransaction tran = null;
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (conn.State == ConnectionState.Closed) conn.Open();
                    string sql = "";
                    // Every row is checked and turned into SQL before anything executes, so one
                    // bad row aborts the whole file with nothing written.
                    for (int i = 0; i < importDT.Rows.Count; i++)
                    {
                        DataRow row = importDT.Rows[i];

                        // Cells are read by header name. Convert.ToString turns DBNull into an
                        // empty string, which the checks below reject.
                        string Number = Convert.ToString(row["单号"]).Trim();
                        string TrackName = Convert.ToString(row["轨迹名称"]).Trim();
                        string TrackDate = Convert.ToString(row["轨迹日期"]).Trim();

                        // The number and name lose every space and line break, so AB 12 matches
                        // waybill AB12. The date keeps its inner spaces so the time part stays
                        // separate.
                        Number = Number.Replace("\r", "").Replace("\n", "").Replace(" ", "");
                        TrackName = TrackName.Replace("\r", "").Replace("\n", "").Replace(" ", "");
                        TrackDate = TrackDate.Replace("\r", "").Replace("\n", "").Trim();
                        if (string.IsNullOrWhiteSpace(Number))
                        {
                            // i + 1 numbers data rows from 1 in the error messages.
                            throw new Exception(string.Format("第{0}行[单号]没有值! ", (i + 1).ToString()));
                        }
                        if (string.IsNullOrWhiteSpace(TrackName))
                        {
                            throw new Exception(string.Format("第{0}行[轨迹名称]没有值! ", (i + 1).ToString()));
                        }
                        if (string.IsNullOrWhiteSpace(TrackDate))
                        {
                            throw new Exception(string.Format("第{0}行[轨迹日期]没有值! ", (i + 1).ToString()));
                        }


                        // The track name must exactly match a support-info row of type 11. A
                        // result of 0 from QueryFirstOrDefault means no match.
                        string selectSql = string.Format("select FID from T_BD_SUPPORTINFO   where FSUPPORTINFOTYPEID=11 and FNAME=@Name;");
                        int supportInfo = conn.QueryFirstOrDefault<int>(selectSql, new { Name = TrackName });
                        if (!(supportInfo > 0))
                        {
                            throw new Exception(string.Format("第{0}行[轨迹名称]不对，请录入基础资料里的轨迹名称! ", (i + 1).ToString()));
                        }



                        // Waybills are matched by FNUMBER only, whereas AddWayBillTrack also
                        // accepts the id.
                        selectSql = string.Format("select FID from T_SAL_WAYBILL   where FNUMBER=@Number;");
                        int WayBill = conn.QueryFirstOrDefault<int>(selectSql, new { Number = Number });
                       if (!(WayBill > 0))
                        {
                            throw new Exception(string.Format("第{0}行[单号]在系统中找不到，请检查单号! ", (i + 1).ToString()));
                        }
                        // A date that does not parse is rejected like one that is too old.
                        DateTime currentDate = new DateTime();
                        // Dates are parsed with the server's current culture and rejected when
                        // more than five years old. Future dates pass.
                        if (DateTime.TryParse(TrackDate, out currentDate))
                        {
                            if (currentDate < DateTime.Now.AddYears(-5)) //当轨迹日期小于日期差的时候返回提示
                            {
                                throw new Exception(string.Format("第{0}行[轨迹日期]格式不对，请检查! ", (i + 1).ToString()));
                            }
                        }
                        else
                        {
                            throw new Exception(string.Format("第{0}行[轨迹日期]格式不对，请检查! ", (i + 1).ToString()));
                        }
                        // Delete-then-insert means re-importing a row replaces that waybill's
                        // existing track instead of duplicating it. Example: a row for waybill 501
                        // and track 7 appends a delete of (501,7) followed by an insert of
                        // (501,7,user,date).
                        sql += string.Format("delete from T_SAL_WAYBILL_T where FWAYBILLID={0} and FTRACKID={1};", WayBill, supportInfo);
                        // currentDate is written with DateTime's default ToString, so SQL Server
                        // must be able to read the server culture's date format. Columns not
                        // listed are left to their table defaults.
                        sql += string.Format("insert T_SAL_WAYBILL_T(FWAYBILLID,FTRACKID,FCREATERID,FCREATEDATE) select '{0}',{1},{2},'{3}'; ",WayBill, supportInfo,userSession.UserId, currentDate);

                    }
                    if (sql.Length < 1)
                        return false;
                    // The transaction starts only after every row has passed, and it wraps the
                    // single batched command.
                    tran = conn.BeginTransaction();
                    // Its scalar result is unused; reaching Commit is what marks success.
                    var count = conn.QueryFirstOrDefault<int>(sql, null, tran);
                    tran.Commit();
                    result = true;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return result;
        }



        /// <summary>
        /// 根据运单号查询所有运单的轨迹信息
        /// </summary>
        public static List<V_SupportTrackModel> QueryWayBillTrack(V_SupportTrackModel v_SupportTrackModel, UserSession userSession)
        {
            List<V_SupportTrackModel> modelList = new List<V_SupportTrackModel>();

            // Hides track rows dated in the future. Through the {1} placeholder, it applies only
            // to the container branch of the query below.
            string whereSql = " where CreateDate<=getdate() ";
            // && binds tighter than ||, so the filter is dropped when the login company contains
            // none of the first four names, or contains the fifth. Only companies matching one of
            // the four, and not the fifth, keep the future-date filter.
            if (!userSession.LoginCompany.Contains("ENT")
                && !userSession.LoginCompany.Contains("骐盛")
                && !userSession.LoginCompany.Contains("正奇")
                && !userSession.LoginCompany.Contains("集豹")
                || userSession.LoginCompany.Contains("艾文娜")
                )
            {
                whereSql = "";
            }
            try
            {
                // TrackKeywords is required and is trimmed in place on the caller's model before
                // binding.
                if (v_SupportTrackModel == null || string.IsNullOrWhiteSpace(v_SupportTrackModel.TrackKeywords))
                {
                    throw new Exception("运单号不可为空！");
                }
                v_SupportTrackModel.TrackKeywords = v_SupportTrackModel.TrackKeywords.Trim();
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {

                    string sql = "";
                    // Searches only waybills created within the last 93 days, matching number,
                    // marks, id as text, or one entry of the comma-separated FEXPRESSNO. Wrapping
                    // both sides in commas makes entries match whole: for FEXPRESSNO A1,B2,
                    // keyword B2 matches ,A1,B2, but B alone does not.
                    sql = string.Format(@"select  FID from T_SAL_WAYBILL where  DateDiff(dd,FCREATEDATE,getdate())<=93 and (FNUMBER =@TrackKeywords or  FMARKS =@TrackKeywords or CONVERT(varchar,FId)=@TrackKeywords or ','+FEXPRESSNO+',' like '%,'+@TrackKeywords+',%'  )");
                    List<string> FIDs = conn.Query<string>(sql, v_SupportTrackModel).ToList();
                    // Falls back to express numbers in the delivery-express table when the first
                    // search finds nothing. If both come back empty, the IN list below matches no
                    // rows.
                    if (FIDs == null || FIDs.Count < 1)
                    {
                        sql = string.Format(@"select FID  from T_SAL_WAYBILL where  DateDiff(dd,FCREATEDATE,getdate())<=93 
                            and 
                            (FID in (select FWAYBILLID from T_SAL_WAYBILL_E a left join T_SAL_DELIVERYEXPRESS b on a.FEXPRESSID=b.FID where b.FEXPRESSNO=@TrackKeywords)
                            )");
                        FIDs = conn.Query<string>(sql, v_SupportTrackModel).ToList();
                    }

                    // Unions waybill tracks (TrackType y) with the tracks of every container
                    // holding those waybills (TrackType g). Column names come from the first
                    // branch, so the second maps by position, and UNION drops rows identical in
                    // every column. The container branch appends vessel/voyage text and the
                    // estimated arrival date only for support-info number YLG and an arrival date
                    // past the CASE's guard value.
                    sql = string.Format(@"select a.FId as Id, c.FNUMBER as Number,c.FMARKS as Marks,f.FInsideNO as InsideNO,a.FCREATEDATE as CreateDate,b.FENAME +' '+a.FREMARKS+' '+' '+b.FREMARKS as TrackEnName,
                     b.FNAME+(case when a.FREMARKS='' then '' else ' '+a.FREMARKS end)+','+b.FREMARKS as TrackName,
                     b.FREMARKS as Location,'y' as TrackType  
                     from T_SAL_WAYBILL_T a
                      inner join T_BD_SUPPORTINFO b on a.FTRACKID=b.FID 
                      inner join T_SAL_WAYBILL c on a.FWAYBILLID=c.FID 
		              left join T_SAL_CONTAINER_W d on d.FWAYBILLID=c.FID
					  left join T_SAL_CONTAINER f on f.FID=d.FCONTAINERID
                      where   a.FWAYBILLID in @lstOrder 
 
                   union

                     select Id as Id, Number as Number,'' as Marks,FINSIDENO as InsideNo,Createdate,
                      isnull(EName,'')+','+isnull(CMHC_cn,'')+isnull(yjdgrq,'') as Ename,--isnull(GH_EN,'')+','+
                     isnull(Name,''),--+isnull(CMHC_cn,'')+isnull(kcrq,'')+isnull(yjdgrq,'')+','+isnull(Location,'') as Name,--isnull(GH,'')+','+
                     Location,'g' TrackType  from 
                     (
	                     select c.FId as Id, e.FNUMBER as Number, c.FCREATEDATE as Createdate,
	                     d.FENAME+' '+c.FREMARKS  as Ename,
	                     d.FNAME+' '+c.FREMARKS  as Name,
	                     d.FREMARKS as Location,
	                     b.FINSIDENO,
	                     '柜号'+b.FINSIDENO as GH,
                         'Container No.'+b.FINSIDENO as GH_EN,
                         case when  d.FNUMBER='YLG' and isnull(FCMHC,'')<>'' then '船名航次：'+FCMHC else '' end CMHC_cn,
						case when   isnull(FCMHC,'')='' then '' else 'VESSEL/VOYAGE:'+FCMHC end CMHC_en,
	                    '' kcrq,-- case when d.FNUMBER='WCZG' and b.FSTARTDATE>'1990-01-01' then ',开船日期:'+Convert(varchar(50),b.FSTARTDATE,23) else '' end   kcrq,
	                    '' kcrq_en, --case when d.FNUMBER='WCZG' and b.FSTARTDATE>'1990-01-01' then ',Sailing date:'+Convert(varchar(50),b.FSTARTDATE,23) else '' end   kcrq_en,
	                     case when d.FNUMBER='YLG' and b.FESTIMATEDARRIVALDATE>'1990-01-01' then ',预计到港日期:'+Convert(varchar(50),b.FESTIMATEDARRIVALDATE,23) else '' end   yjdgrq ,
                         case when d.FNUMBER='YLG' and b.FESTIMATEDARRIVALDATE>'1990-01-01' then ',ESTIMATED ARRIVAL DATE:'+Convert(varchar(50),b.FESTIMATEDARRIVALDATE,23) else '' end   yjdgrq_en

	                      from T_SAL_CONTAINER_W  a left join T_SAL_CONTAINER  b on a.FCONTAINERID=b.FID
	                     inner join T_SAL_CONTAINER_T c on b.FID=c.FCONTAINERID
	                     inner join T_BD_SUPPORTINFO d on c.FTRACKID=d.FID 
                         inner join T_SAL_WAYBILL e on a.FWAYBILLID=e.FID 
	                      where a.FWAYBILLID in @lstOrder 
                     ) as tb {1}  order by  Number desc ,InsideNo,Createdate desc ",
                    v_SupportTrackModel.TrackKeywords, whereSql);

                    // Binds the found waybill ids to @lstOrder, which Dapper expands into both IN
                    // lists.
                    modelList = conn.Query<V_SupportTrackModel>(sql, new { lstOrder = FIDs }).ToList();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            // Rows are normalised and de-duplicated by SortlstReturn before being returned.
            return SortlstReturn(modelList);
        }

        /// <summary>
        /// Formats each row's CreateDate as yyyy-MM-dd  HH:mm:ss (two spaces) and strips one
        /// trailing comma from both names. It keeps the first row for each Number, InsideNO and
        /// TrackName, then returns the survivors newest first. Rows are modified in place.
        /// </summary>
        public static List<V_SupportTrackModel> SortlstReturn(List<V_SupportTrackModel> lstReturn)
        {
            if (lstReturn != null && lstReturn.Count > 0)
            {

                var lstNew = new List<V_SupportTrackModel>();
                foreach (var item in lstReturn)
                {
                    // DateTime.Parse throws on a null or unreadable CreateDate, which fails the
                    // whole call.
                    DateTime dateTime = DateTime.Parse(item.CreateDate);
                    item.CreateDate = dateTime.ToString("yyyy-MM-dd  HH:mm:ss");
                    // A trailing comma appears when the remark appended after the comma is empty;
                    // only one comma is removed.
                    if (!string.IsNullOrWhiteSpace(item.TrackName) && item.TrackName.EndsWith(","))
                    {
                        item.TrackName = item.TrackName.Substring(0, item.TrackName.Length - 1);
                    }
                    if (!string.IsNullOrWhiteSpace(item.TrackEnName) && item.TrackEnName.EndsWith(","))
                    {
                        item.TrackEnName = item.TrackEnName.Substring(0, item.TrackEnName.Length - 1);
                    }
                    // Contains uses the model's Equals. The loop below adds a key check on Number,
                    // InsideNO and TrackName, so a later row with the same key is dropped even if
                    // its time differs.
                    if (!lstNew.Contains(item))
                    {
                        bool isHave = true;
                        foreach (var v_SupportTrackModel in lstNew)
                        {
                            if (v_SupportTrackModel.Number == item.Number && v_SupportTrackModel.InsideNO == item.InsideNO && v_SupportTrackModel.TrackName == item.TrackName)
                            {
                                isHave = false;
                            }
                        }
                        if (isHave)
                        {
                            lstNew.Add(item);
                        }
                    }
                }
                lstReturn = lstNew;
                // The date strings are fixed-width and zero-padded, so sorting them gives
                // chronological order. OrderByDescending is stable, so equal times keep the order
                // from the query.
                lstReturn = lstReturn.OrderByDescending(i => i.CreateDate).ToList();
            }
            return lstReturn;
        }

        /// <summary>
        /// Turns Unix seconds into a clock time eight hours ahead of UTC. Appending seven zeros
        /// multiplies by 10^7, converting seconds to 100-nanosecond ticks: 90 becomes 900000000
        /// ticks, which is 90 seconds. The epoch has Kind Unspecified, which ConvertTime treats as
        /// local, so dtStart keeps the epoch's clock value whatever the machine's zone.
        /// </summary>
        public static DateTime ConvertTimeStampToDateTime(long timeStamp)
        {
            DateTime dtStart = TimeZoneInfo.ConvertTime(new DateTime(1970, 1, 1), TimeZoneInfo.Local);
            // If the padded text exceeds the range of long, long.Parse throws OverflowException.
            long ticks = long.Parse(timeStamp + "0000000");
            TimeSpan toNow = new TimeSpan(ticks);
            DateTime TimeStamp = dtStart.Add(toNow).AddHours(8);
            return TimeStamp;
        }

        /// <summary>
        /// Returns the track choices for a container or waybill: a general type number for that
        /// kind plus a port-specific one. Example: a waybill whose port support-info number is P1
        /// queries types YDTYGj and P1Gj. If neither InsideNO nor WayBillId is set, the type number
        /// stays null and Split throws.
        /// </summary>
        public static List<SupportInfoModel> QuerySupportTrackInfo(SupportTrackModel supportTrackModel)
        {
            List<SupportInfoModel> SupportInfoModels = new List<SupportInfoModel>();
            try
            {
                SupportInfoModel supportInfoModel = new SupportInfoModel();

                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    string YardNo = "";
                    if (!string.IsNullOrWhiteSpace(supportTrackModel.InsideNO))
                    {
                        // The container's end-port number, taken from a support-info row that is
                        // not forbidden, selects the port-specific list.
                        string sql = string.Format(@"select b.FNUmber from T_SAL_Container a LEFT JOIN T_BD_SUPPORTINFO b 
                                                    on b.FID=a.FENDPORTID where FInsideNO=@InsideNO and b.FForbidStatus=0");
                        YardNo = conn.QueryFirstOrDefault<string>(sql, supportTrackModel);
                        supportInfoModel.SupporInfoTypeNumber = "GZTYGj";
                    }
                    // If both keys are set, the waybill wins: its port replaces YardNo and its
                    // type replaces the container type. This lookup binds @Number from the model's
                    // Number property, not from WayBillId.
                    if (supportTrackModel.WayBillId > 0)
                    {
                        string sql = string.Format(@"select b.FNUmber from T_SAL_WAYBILL a LEFT JOIN T_BD_SUPPORTINFO b 
                                                    on b.FID=a.FPORTID where a.FNUMBER=@Number and b.FForbidStatus=0");
                        YardNo = conn.QueryFirstOrDefault<string>(sql, supportTrackModel);
                        supportInfoModel.SupporInfoTypeNumber = "YDTYGj";
                    }
                    if (!string.IsNullOrWhiteSpace(YardNo))
                    {
                        supportInfoModel.SupporInfoTypeNumber += string.Format(",{0}Gj", YardNo);
                    }
                    string whereSql = " 1=1 ";
                    whereSql += " and SupporInfoTypeNumber in @TypeNumbers ";

                    string sql1 = string.Format(@"select Id,Number,Name,Remarks,Seq,SupportInfoTypeId,SupporInfoTypeNumber,SupportInfoTypeName,ForbidStatus,ForbidderName,EName,
                                                    Forbiddate,ModiferName,ModifyDate,CreaterName,CreateDate from V_BD_SupportInfo
                                                                where  {0};", whereSql);
                    // Split produces the array that Dapper expands for the IN clause.
                    SupportInfoModels = conn.Query<SupportInfoModel>(sql1, new { TypeNumbers = supportInfoModel.SupporInfoTypeNumber.Split(',') }).ToList();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return SupportInfoModels;
        }

        /// <summary>
        /// 根据单号，批量更新Linclear 轨迹信息
        /// </summary>
        public static bool BacthLinclearTrackInfo(UserSession oUserSession)
        {
            bool result = false;
            List<string> DocKNos = new List<string>();
            if (DocKNos != null && DocKNos.Count > 0)
            {
                foreach (string DockNo in DocKNos)
                {
                    // Each dock number is queried from the web service, and every returned
                    // Hashtable becomes one ConsignmentTrack.
                    XmlDocument xml = LineClearWebServiceHelper.QuerySoapWebService(DockNo);
                    List<Hashtable> result2 = LineClearWebServiceHelper.GetXMLInformation(xml);

                    List<ConsignmentTrack> consignmentTracks = new List<ConsignmentTrack>();
                    if (result2 != null && result2.Count > 0)
                    {
                        foreach (Hashtable hashtable in result2)
                        {
                            ConsignmentTrack consignmentTrack = new ConsignmentTrack();
                            // A missing key casts to null, while a value that is not a string
                            // throws InvalidCastException.
                            consignmentTrack.DOCKNO = (string)hashtable["DOCKNO"];
                            consignmentTrack.ACTIVITY = (string)hashtable["ACTIVITY"];
                            consignmentTrack.EVENTDATE = (string)hashtable["EVENTDATE"];
                            consignmentTrack.EVENTTIME = (string)hashtable["EVENTTIME"];
                            consignmentTrack.NEXT_LOCATION = (string)hashtable["NEXT_LOCATION"];
                            consignmentTrack.TRACKING_CODE = (string)hashtable["TRACKING_CODE"];
                            consignmentTrack.TRANSIT_LOCATION = (string)hashtable["TRANSIT_LOCATION"];
                            consignmentTracks.Add(consignmentTrack);
                        }
                    }
                    if (consignmentTracks != null && consignmentTracks.Count > 0)
                    {
                        // Each dock number is stored through its own AddLineclearTrack call, so
                        // result reflects the last call.
                        result = AddLineclearTrack(consignmentTracks);
                    }
                }
            }
            else
            {
                throw new Exception("单号不可为空！");
            }
            return result;
        }

        /// <summary>
        ///  查询所有非美东的海铁的运单
        /// </summary>
        public static List<string> QueryLineclearWaybill()
        {
            List<string> TrackNos = new List<string>();
            try
            {
                List<string> DocNos = new List<string>();
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    //查询所有海铁的运单
                    string selectSql = string.Format(@"select FTRACKNO from T_SAL_WAYBILL where FShippingMethodId in( 16 ,15) and  PATINDEX('%[吖-做]%',[FTRACKNO])=0 
                                                   and isnull(FTRACKNO, '') <> '' and PATINDEX('%[，|,]%',[FTRACKNO]) = 0  ; ");
                    DocNos = conn.Query<string>(selectSql).ToList();

                    // Removes dock numbers already refreshed today, or whose stored code is D.
                    // DATEDIFF(d, ...) = 0 means the same calendar day.
                    var sql = string.Format(@"select FDOCKNO from  T_BD_LINECLEARTRACK where FDOCKNO in @TrackNOs and (datediff(d,FTRACKDATE,getdate())=0 or FTRACKING_CODE='D')");
                    var consignmentTracksDocNos = conn.Query<string>(sql, new { TrackNos = DocNos }).ToList();

                    // Except also removes duplicate numbers from DocNos.
                    TrackNos = DocNos.Except(consignmentTracksDocNos).ToList();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return TrackNos;
        }



        /// <summary>
        /// 根据柜号查询所有柜的轨迹(wanhai外部地)
        /// </summary>
        public static List<WAIHAITrack> QueryContainerTrackbyExternal(WAIHAITrack wAIHAITrack)
        {
            List<WAIHAITrack> modelList = new List<WAIHAITrack>();
            try
            {
                SearchFormateModel searchFormate = CommonFunctionHelper.GetSearchFormate(wAIHAITrack);
                string whereSql = " 1=1 ";
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // Lists containers loaded in the last 30 days that still need external
                    // tracking. Containers with any row whose status contains 'Full container
                    // withdrawn ' are left out. Only rows with a null track date or a date later
                    // than today remain, plus containers that have no track rows.
                    string sql = string.Format(@"select a.FEXTERNALNO as ExternalNo,Convert(nvarchar,a.FLOADINGDATE,20) as LoadingDate,a.FID as ContainerId,Convert(nvarchar,b.FCTNRDATE,20) as CtneDate
                                                    ,FSTATUSNAME as StatusName,FCTNRDEPOTNAME as CtneDepotName,FVOYAGE as Voyage ,FVESSELNAME as VesselName,FBOOKNO as BookNo
                                                    ,Convert(nvarchar,b.FTRACKDATE,20) as TrackDate,b.FID as Id 
                                                    from T_SAL_CONTAINER a  left join T_BD_WANHAITRACK b on b.FCONTAINERID=a.Fid
                                                    where a.FId not in ( select FCONTAINERID from T_BD_WANHAITRACK where FSTATUSNAME like '%Full container withdrawn %')
													 and (isnull(b.FTRACKDATE,'')='' or DATEDIFF(dd,b.FTRACKDATE,getdate())<0) 
													and FLOADINGDATE between  dateadd(d,-30,getdate()) and getdate() 
                                                    ", whereSql);

                    modelList = conn.Query<WAIHAITrack>(sql, wAIHAITrack).ToList();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return modelList;
        }


        public static bool AddContainerTrackbyExternal(UserSession oUserSession, WaiHaiTracks waiHaiTracks)
        {
            bool result = false;
            IDbTransaction tran = null;
            try
            {
                // At least one track is required, and Tracks itself must not be null. A
                // ContainerId of 0 passes this check and skips the comparison below.
                if (waiHaiTracks == null || waiHaiTracks.Tracks.Count <= 0 || waiHaiTracks.ContainerId < 0)
                {
                    throw new Exception("插入的数据不全！");
                }

                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (conn.State == ConnectionState.Closed) conn.Open();
                    tran = conn.BeginTransaction();

                    // Stops when the stored row count equals the incoming count, naming the
                    // container's external number in the message. Only the counts are compared,
                    // not the contents.
                    if (waiHaiTracks.ContainerId > 0)
                    {
                        // Filtering on FCONTAINERID makes the left join act as an inner join, so a
                        // container with no stored tracks returns zero rows.
                        string sql = string.Format(@"select a.FEXTERNALNO as ExternalNo,Convert(nvarchar,a.FLOADINGDATE,20) as LoadingDate,a.FID as ContainerId,Convert(nvarchar,b.FCTNRDATE,20) as CtneDate
                                                    ,FSTATUSNAME as StatusName,FCTNRDEPOTNAME as CtneDepotName,FVOYAGE as Voyage ,FVESSELNAME as VesselName,FBOOKNO as BookNo
                                                    ,Convert(nvarchar,b.FTRACKDATE,20) as TrackDate,b.FID as Id 
                                                    from T_SAL_CONTAINER a  left join T_BD_WANHAITRACK b on b.FCONTAINERID=a.Fid where  FCONTAINERID = @ContainerId ");

                        List<WAIHAITrack> modelList = conn.Query<WAIHAITrack>(sql, new { ContainerId = waiHaiTracks.ContainerId }, tran).ToList();
                        if (modelList.Count == waiHaiTracks.Tracks.Count)
                        {
                            throw new Exception(string.Format("柜子{0}的轨迹不需要更新！", modelList[0].ExternalNo));
                        }
                    }

                    // Replaces the container's whole track set: all stored rows are deleted, then
                    // each incoming track is inserted, inside the one transaction.
                    string selectSql = string.Format(@"delete T_BD_WANHAITRACK where FCONTAINERID = @ContainerId");
                    int count = conn.Execute(selectSql, new { ContainerId = waiHaiTracks.ContainerId }, tran);
                    var insertSql = @"insert T_BD_WANHAITRACK (FCONTAINERID,FCTNRDATE,FSTATUSNAME,FCTNRDEPOTNAME,FVOYAGE,FVESSELNAME,FBOOKNO)
                                                               values (@ContainerId,@CtneDate,@StatusName,@CtneDepotName,@Voyage,@VesselName,@BookNo);";
                    // Each track is projected to an anonymous object so @ContainerId binds on
                    // every row; Dapper runs the insert once per element.
                    var trackParams = waiHaiTracks.Tracks.Select(track => new
                    {
                        ContainerId = waiHaiTracks.ContainerId,
                        track.CtneDate,
                        track.StatusName,
                        track.CtneDepotName,
                        track.Voyage,
                        track.VesselName,
                        track.BookNo
                    }).ToList();
                    int insertCount = conn.Execute(insertSql, trackParams, tran);
                    result = insertCount > 0 ? true : false;
                    tran.Commit();
                    // Set to true after Commit regardless of insertCount. An exception skips
                    // Commit, so nothing is kept.
                    result = true;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return result;
        }

        /// <summary>
        /// 根据线上的跟踪号去查询物流商的轨迹
        /// </summary>
        public static List<V_SupportTrackModel> QuerySYTrack(string TrackNo)
        {
            List<V_SupportTrackModel> supportTracks = new List<V_SupportTrackModel>();
            if (string.IsNullOrWhiteSpace(TrackNo))
            {
                throw new Exception("请传国际单号");
            }
            // The endpoint, API id and key come from static SYAPIIdentityComfig settings.
            string url = MIROVIA.Services.YN.Model.SYAPIIdentityComfig.Url;
            string contentType = "application/json;charset=utf-8";



            var trackParams = new { TrackNo = TrackNo };
            // The body is {"TrackNo":...}. The same serialized text is signed and then sent, so it
            // must not be re-serialized in between; the digest is the lower-case MD5 of that text
            // immediately followed by the key.
            string data = JsonConvert.SerializeObject(trackParams);
            //按照传入数据和key生成签名
            string dataDigest = EncryDecryHelper.MD5ToLowerString(string.Format("{0}{1}", data, MIROVIA.Services.YN.Model.SYAPIIdentityComfig.api_key));

            // The headers carry a fixed message id of 1, the message type QueryTrack, the partner
            // code and the digest.
            Dictionary<string, string> headerDict = new Dictionary<string, string>();
            headerDict.Add("msgId", "1");
            headerDict.Add("msgType", "QueryTrack");
            headerDict.Add("partnerCode", MIROVIA.Services.YN.Model.SYAPIIdentityComfig.APIId);
            headerDict.Add("dataDigest", dataDigest);


            string result = MIROVIA.Services.YN.Model.CommonFun.HttpPostData(url
                , data, Encoding.UTF8, contentType,headerDict);
            JObject o = (JObject)JsonConvert.DeserializeObject(result);
            logger.Info("商壹返回结果：" + result);
            // Only a code of "200" counts as success. Any other reply returns an empty list
            // without raising an error.
            if (!string.IsNullOrWhiteSpace(o.Value<string>("code")) && o.Value<string>("code") == "200")
            {
                // A success reply without a data array leaves TrackInfoes null, and the foreach
                // throws.
                JArray TrackInfoes = o.Value<JArray>("data");
                foreach (var track in TrackInfoes) {
                    JObject TrackInfo = JObject.Parse(track.ToString());
                    V_SupportTrackModel v_SupportTrackModel = new V_SupportTrackModel();

                    // Each element maps datetime, podName, podNameCh and remark. A missing
                    // datetime makes the ToString call throw.
                    v_SupportTrackModel.CreateDate = TrackInfo.Value<string>("datetime").ToString();
                    v_SupportTrackModel.TrackEnName = TrackInfo.Value<string>("podName");
                    v_SupportTrackModel.TrackName = TrackInfo.Value<string>("podNameCh");
                    v_SupportTrackModel.Remarks = TrackInfo.Value<string>("remark");
                   
                    supportTracks.Add(v_SupportTrackModel);
                }
               
            }
            return supportTracks;
        }

        #region 合作方轨迹
        /// <summary>
        /// Posts a token and the waybill marks to the YHTrackUrl endpoint and returns the raw JSON
        /// text, which ToConvertTrack can turn into models.
        /// </summary>
        public static string QueryYHWayBillTrack(string Marks)
        {
            string url = ConfigHelper.GetConfigValue("YHTrackUrl") + "/api/ExternalAPI/QueryWayBillTrackbyExternal";//正式地址

            string contentType = "application/json";

            string postData = JsonConvert.SerializeObject(YHWayBillTrackdata(Marks));

            string returnmodel = MIROVIA.Services.YN.Model.CommonFun.HttpPostData(url
                , postData, Encoding.UTF8, contentType);

            logger.Info("查询远川轨迹返回" + returnmodel);
            // o is not used afterwards, but the cast to JObject throws when the reply is not a
            // JSON object. Such a reply is logged and then reaches the caller as an exception.
            JObject o = (JObject)JsonConvert.DeserializeObject(returnmodel);
            return returnmodel;
        }
        /// <summary>
        /// Appends each element of the reply's data array to lstResult, deserialized by matching
        /// property names, and returns the same list instance. A reply without data makes the
        /// foreach throw.
        /// </summary>
        public static List<V_SupportTrackModel> ToConvertTrack(List<V_SupportTrackModel> lstResult, string result)
        {
            JObject o = (JObject)JsonConvert.DeserializeObject(result);
            JArray customresult = o.Value<JArray>("data");
            foreach (var customtrack in customresult)
            {
                V_SupportTrackModel v_SupportTrackModel = JsonConvert.DeserializeObject<V_SupportTrackModel>(customtrack.ToString());
                lstResult.Add(v_SupportTrackModel);
            }
            return lstResult;
        }
        #endregion

        /// <summary>
        /// Makes the same exchange as QueryYHWayBillTrack, but against ETATrackUrl.
        /// </summary>
        public static string QuerETAWayBillTrack(string Number)
        {

            string url = ConfigHelper.GetConfigValue("ETATrackUrl") + "/api/ExternalAPI/QueryWayBillTrackbyExternal";//ETA接口地址

            string contentType = "application/json";
            string postData = JsonConvert.SerializeObject(ETAWayBillTrackdata(Number));

            string result = MIROVIA.Services.YN.Model.CommonFun.HttpPostData(url
                , postData, Encoding.UTF8, contentType);

            // Parsing comes before logging here, so a reply that is not a JSON object throws
            // before it is logged.
            JObject o = (JObject)JsonConvert.DeserializeObject(result);
            logger.Info("查询ETA轨迹返回" + result);
            return result;
        }
        /// <summary>
        /// 查询物流单号
        /// </summary>
        public static string QueryContainerWLS(string TrackKeywords)
        {

            // Returns the waybill's marks only when its container's logistics provider has number
            // YH; otherwise returns an empty string. Only the first row matched by tracking
            // number, waybill number or marks is considered.
            string ucode = "";
            using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
            {
                string sql = string.Format(@"select FMARKS as Marks,d.FNUMBER as LogisticsNumber from T_SAL_WAYBILL a 
                        left join T_SAL_CONTAINER_W b on a.FID=b.FWaybillId left join T_SAL_CONTAINER c on c.FId=b.Fcontainerid 
                        left join ( select * from  T_BD_SUPPORTINFO) d on c.FLOGISTICSID=d.FID where FTrackNo = @TrackKeywords or a.FNumber = @TrackKeywords or FMarks=@TrackKeywords ");
                dynamic v_Container = conn.QueryFirstOrDefault<object>(sql, new { TrackKeywords = TrackKeywords });
                // The values are dynamic, so LogisticsNumber == "YH" is a string comparison
                // resolved at run time.
                if (v_Container != null && v_Container.LogisticsNumber != null && v_Container.LogisticsNumber == "YH")
                {
                    ucode = v_Container.Marks;

                }
            }

            return ucode;
        }
        /// <summary>
        /// 正则提取运单号
        /// </summary>
        public static string[] QueryWaybillNumber(string TrackKeywords)
        {
            // Splits a found waybill number into base and suffix when it ends in _E or _Y; for
            // example, AB12_E gives [AB12, _E]. Otherwise, or when no waybill matches, null is
            // returned.
            string[] Waybill = null;
            using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
            {
                string sql = string.Format(@"select a.FNUMBER as Number from T_SAL_WAYBILL a 
                         where FTrackNo = @TrackKeywords or a.FNumber = @TrackKeywords or convert(varchar, FID)=@TrackKeywords or FCUSTNUMER=@TrackKeywords ");
                string wNumber = conn.QueryFirstOrDefault<string>(sql, new { TrackKeywords = TrackKeywords });

                if (!string.IsNullOrWhiteSpace(wNumber))
                {
                    // A number shorter than two characters makes Substring throw.
                    string sufix = wNumber.Substring(wNumber.Length - 2, 2);
                    if (sufix == "_E" || sufix == "_Y")
                    {
                        Waybill = new string[2] { wNumber.Substring(0, wNumber.Length - 2), sufix };
                    }

                }
                // Logs the number and the split result on every call, including when Waybill is
                // null.
                logger.Info(wNumber + "测试" + StringUtils.JsonToString(Waybill));
            }
            return Waybill;
        }
        /// <summary>
        /// Request body for the YH query, serialized with keys Token and Marks.
        /// </summary>
        private static object YHWayBillTrackdata(string Marks)
        {
            var YHWayBillTrack = new { Token = "YOUR_PARTNER_TOKEN", Marks = Marks };
            return YHWayBillTrack;
        }

        /// <summary>
        /// Same shape for the ETA query; the caller's Number value is sent under the Marks key.
        /// </summary>
        private static object ETAWayBillTrackdata(string Marks)
        {
            var ETAWayBillTrack = new { Token = "YOUR_ETA_TOKEN", Marks = Marks };
            return ETAWayBillTrack;
        }

        /// <summary>
        /// Converts Unix milliseconds to a DateTime. Appending four zeros multiplies by 10^4,
        /// turning milliseconds into ticks: 1500 becomes 15000000 ticks, which is 1.5 seconds.
        /// Unlike ConvertTimeStampToDateTime, it adds no fixed eight-hour shift; dtStart is the
        /// epoch passed through the machine zone's ToLocalTime.
        /// </summary>
        public static DateTime ConvertStringToDateTime(string timeStamp)
        {
            DateTime dtStart = TimeZone.CurrentTimeZone.ToLocalTime(new System.DateTime(1970, 1, 1)); // 当地时区
            // Text that is not an integer, or that overflows long once padded, makes long.Parse
            // throw.
            long lTime = long.Parse(timeStamp + "0000");
            TimeSpan toNow = new TimeSpan(lTime);
            return dtStart.Add(toNow);
        }
    }

}
