/*
 * Handles mobile waybill scanning and sign-for against T_SAL_WAYBILL. InsertSignForMsg and
 * DeliveryScan follow the same path: open a connection and a transaction, locate the waybill with
 * FindWayBill, check it against the session's companies with CheckCompany, require the Arrived
 * status, insert a record and commit. Sign-for also replaces the sign-for pictures, moves the
 * waybill to the signed status and writes a track through AddTrack. Only after the commit, and
 * only when IsPush is 1, PushToCustomer queues a message on its own connection, so a push failure
 * cannot undo the scan or sign-for.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Data.SqlClient;
using Dapper;
using Newtonsoft.Json;
using MIROVIA.Services.YN.Library;
using MIROVIA.Services.YN.Model;

namespace MIROVIA.Services.YN.DAL
{
    /// <summary>
    /// 签收（手机端）：发件扫描、提交签收信息、查询签收信息。
    /// 每次扫描或签收记一行 T_SAL_WAYBILL_SIGNFOR（FTYPE 为 "发件" 或 "签收"），
    /// 签收图片与签收拍照一样写在 T_BD_FILE（FFORTABLE='T_SAL_WAYBILL'，FTYPE=已签收）。
    /// 出错不抛出：返回 code=Fail 和 msg（控制器直接把结果返回给前端）。
    /// </summary>
    public class SigForDALHelpr
    {
        private static readonly log4net.ILog logger = log4net.LogManager.GetLogger("logger");

        /// <summary>
        /// 发件扫描
        /// </summary>
        public const string TypeDelivery = "发件";

        /// <summary>
        /// 签收
        /// </summary>
        public const string TypeSignFor = "签收";

        /// <summary>
        /// 查询签收信息
        /// </summary>
        /// <param name="signForModel">条件：Id（收货单）、Number（收货单号或转单号）、Type、Keywords（单号、唛头、签收人模糊）</param>
        /// <param name="userSession"></param>
        /// <returns>data 为签收记录列表</returns>
        public static HttpResponseModel SelectSignForMsg(V_WayBillModel_SignFor signForModel, UserSession userSession)
        {
            HttpResponseModel hrm = new HttpResponseModel();
            // The response starts as Fail so any path that does not reach the success lines
            // reports failure.
            hrm.code = HttpResponseCode.Fail;
            try
            {
                // A null filter means no conditions, so every record of the session's companies is
                // returned.
                if (signForModel == null) signForModel = new V_WayBillModel_SignFor();
                DynamicParameters parameters = new DynamicParameters();
                string wheresql = " 1=1 ";
                if (signForModel.Id != null && signForModel.Id > 0)
                {
                    wheresql += " and sw.FID=@Id ";
                    parameters.Add("Id", signForModel.Id);
                }
                if (!string.IsNullOrWhiteSpace(signForModel.Number))
                {
                    wheresql += " and (sw.FNUMBER=@Number or sw.FTRACKNO=@Number) ";
                    // The number is matched after CutScanSuffix, against both the waybill number
                    // and the track number; scanning "A123-2" searches for "A123".
                    parameters.Add("Number", CutScanSuffix(signForModel.Number));
                }
                if (!string.IsNullOrWhiteSpace(signForModel.Type))
                {
                    wheresql += " and s.FTYPE=@Type ";
                    parameters.Add("Type", signForModel.Type.Trim());
                }
                if (!string.IsNullOrWhiteSpace(signForModel.Keywords))
                {
                    // Keywords is a plain substring match on the number, track number, marks and
                    // signer name, with no suffix cutting.
                    wheresql += " and (sw.FNUMBER like @Keywords or sw.FTRACKNO like @Keywords or sw.FMARKS like @Keywords or s.FSIGNFORNAME like @Keywords) ";
                    parameters.Add("Keywords", string.Format("%{0}%", signForModel.Keywords.Trim()));
                }
                // Uses the same company list as CheckCompany; when the session has no list that
                // parses, the query is not limited by company.
                List<long> companyIds = SessionCompanyIds(userSession);
                if (companyIds.Count > 0)
                {
                    wheresql += " and sw.FCOMPANYID in @CompanyIds ";
                    parameters.Add("CompanyIds", companyIds);
                }

                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // Rows are per sign-for record, so a waybill with both a delivery scan and a
                    // sign-for appears twice. SignForImage joins the waybill's sign-for file URLs:
                    // FOR XML PATH prefixes each one with a comma and STUFF removes the first
                    // comma, giving "u1,u2", or null when there are none. IsPush defaults to 0;
                    // SignForDate comes from the waybill, while CreateDate is the record's own
                    // time.
                    string sql = $@"select s.FID SignForId,sw.FID Id,sw.FNUMBER Number,sw.FTRACKNO TrackNo,sw.FMARKS Marks,sw.FSTATUS Status
                                    ,bc.FNAME CustomerName,s.FTYPE Type,s.FSIGNFORNAME SignForName,s.FSIGNFORTEL SignForTel,s.FREMARKS Remarks
                                    ,isnull(s.FISPUSH,0) IsPush,Convert(nvarchar,sw.FSIGNFORDATE,20) SignForDate,Convert(nvarchar,s.FCREATEDATE,20) CreateDate
                                    ,bs.FNAME CreaterName
                                    ,SignForImage = STUFF((select ','+f.FFILEURL from T_BD_FILE f where f.FTABLEDATAID=sw.FID and f.FFORTABLE='T_SAL_WAYBILL'
                                        and f.FTYPE='{WayBillStatus.SignFor}' for xml path('')),1,1,'')
                                    from T_SAL_WAYBILL_SIGNFOR s
                                    inner join T_SAL_WAYBILL sw on sw.FID=s.FWAYBILLID
                                    left join T_BD_CUSTOMER bc on bc.FID=sw.FCUSTOMERID
                                    left join T_BD_STAFF bs on bs.FID=s.FCREATERID
                                    where {wheresql} order by s.FID desc;";
                    List<V_WayBillModel_SignFor> list = conn.Query<V_WayBillModel_SignFor>(sql, parameters).ToList();
                    hrm.code = HttpResponseCode.Success;
                    // count is simply the number of rows returned; there is no paging.
                    hrm.count = list.Count;
                    hrm.data = list;
                }
            }
            catch (Exception ex)
            {
                logger.Error("SelectSignForMsg error", ex);
                // Errors are returned in the response with the exception message appended, not
                // thrown.
                hrm.code = HttpResponseCode.Fail;
                hrm.msg = string.Format("查询签收信息失败：{0}", ex.Message);
            }
            return hrm;
        }

        /// <summary>
        /// 提交签收信息：已到库的收货单改为已签收，记下签收人、图片和轨迹。IsPush=1 时给客户记一条推送消息。
        /// </summary>
        /// <param name="signForModel">Number（或 Id）必填；SignForName、SignForTel、SignForImage（逗号分隔，或 fileName 一张）、Remarks</param>
        /// <param name="userSession"></param>
        /// <returns></returns>
        public static HttpResponseModel InsertSignForMsg(V_WayBillModel_SignFor signForModel, UserSession userSession)
        {
            HttpResponseModel hrm = new HttpResponseModel();
            hrm.code = HttpResponseCode.Fail;
            IDbTransaction trans = null;
            try
            {
                if (signForModel == null) throw new Exception("请传入签收的收货单");
                // Picture URLs are worked out before the transaction starts; an empty list later
                // means the existing pictures are left alone.
                List<string> images = ImageUrls(signForModel);

                WayBillModel wayBill = null;
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (conn.State == ConnectionState.Closed) conn.Open();
                    trans = conn.BeginTransaction();

                    // The order matters: the waybill must be found, then belong to the session's
                    // companies, then be in the right status. An already signed waybill gets its
                    // own message before the general Arrived check.
                    wayBill = FindWayBill(conn, trans, signForModel);
                    CheckCompany(userSession, wayBill);
                    if (wayBill.Status == WayBillStatus.SignFor)
                        throw new Exception(string.Format("收货单{0}已签收，不能重复签收", wayBill.Number));
                    if (wayBill.Status != WayBillStatus.Arrived)
                        throw new Exception(string.Format("收货单{0}的状态为{1}，{2}的收货单才可以签收", wayBill.Number, wayBill.Status, WayBillStatus.Arrived));

                    // The record stores IsPush as sent; the creator is 0 when there is no session.
                    conn.Execute(@"insert T_SAL_WAYBILL_SIGNFOR(FWAYBILLID,FTYPE,FSIGNFORNAME,FSIGNFORTEL,FREMARKS,FISPUSH,FCREATERID)
                                    values (@WayBillId,@Type,@SignForName,@SignForTel,@Remarks,@IsPush,@CreaterId);",
                        new
                        {
                            WayBillId = wayBill.Id,
                            Type = TypeSignFor,
                            SignForName = signForModel.SignForName,
                            SignForTel = signForModel.SignForTel,
                            Remarks = signForModel.Remarks,
                            IsPush = signForModel.IsPush,
                            CreaterId = userSession != null ? userSession.UserId : 0
                        }, trans);

                    if (images.Count > 0)
                    {
                        // New pictures replace the ones of an earlier sign-for photo.
                        conn.Execute($@"delete T_BD_FILE where FTABLEDATAID=@TableDataId and FFORTABLE='T_SAL_WAYBILL' and FTYPE='{WayBillStatus.SignFor}';",
                            new { TableDataId = wayBill.Id }, trans);
                        // Dapper runs the insert once per URL, and each row is tagged with the
                        // sign-for status so that SelectSignForMsg and the delete above find it.
                        conn.Execute(@"insert T_BD_FILE(FTABLEDATAID,FFORTABLE,FFILEURL,FTYPE) values(@TableDataId,@ForTable,@ImageUri,@Type);",
                            images.Select(u => new { TableDataId = wayBill.Id, ForTable = "T_SAL_WAYBILL", ImageUri = u, Type = WayBillStatus.SignFor }).ToList(), trans);
                    }

                    // The update only applies while the status is still Arrived. If another
                    // request signed the same waybill after it was read, 0 rows change, the
                    // exception below skips Commit, and none of this call's record or picture
                    // changes are kept.
                    int count = conn.Execute(@"update T_SAL_WAYBILL set FSTATUS=@Status,FSIGNFORDATE=getdate() where FID=@Id and FSTATUS=@OldStatus;",
                        new { Status = WayBillStatus.SignFor, Id = wayBill.Id, OldStatus = WayBillStatus.Arrived }, trans);
                    if (count <= 0) throw new Exception(string.Format("收货单{0}签收失败，请刷新后重试", wayBill.Number));

                    // The track is written inside the same transaction; if no support record has
                    // the number "YQS", AddTrack writes nothing and the sign-for still succeeds.
                    AddTrack(conn, trans, wayBill.Id, "YQS", userSession);
                    trans.Commit();
                }

                hrm.code = HttpResponseCode.Success;
                hrm.msg = "签收成功！";
                // data carries the stored waybill number, which is the plain number even when a
                // track number or a suffixed scan was sent.
                hrm.data = wayBill.Number;
                // The push runs after the connection is closed and only when IsPush is 1;
                // PushToCustomer catches its own errors, so the response stays Success.
                if (signForModel.IsPush == 1)
                    PushToCustomer(wayBill, WayBillStatus.SignFor, signForModel.Remarks, signForModel.Token, userSession);
            }
            catch (Exception ex)
            {
                // The input is serialized into the log line so the failing request can be seen
                // next to the exception.
                logger.Error("InsertSignForMsg error:" + StringUtils.JsonToString(signForModel), ex);
                hrm.code = HttpResponseCode.Fail;
                hrm.msg = string.Format("签收失败：{0}", ex.Message);
            }
            return hrm;
        }

        /// <summary>
        /// 发件扫描：扫描已到库的收货单（收货单号或转单号，"-件号"后缀忽略），记一次发件；同一收货单只能发件一次。
        /// IsPush=1 时给客户记一条推送消息。
        /// </summary>
        /// <param name="signForModel"></param>
        /// <param name="userSession"></param>
        /// <returns>data 为扫描到的收货单号</returns>
        public static HttpResponseModel DeliveryScan(V_WayBillModel_SignFor signForModel, UserSession userSession)
        {
            HttpResponseModel hrm = new HttpResponseModel();
            hrm.code = HttpResponseCode.Fail;
            IDbTransaction trans = null;
            try
            {
                if (signForModel == null) throw new Exception("请扫描收货单号");

                WayBillModel wayBill = null;
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (conn.State == ConnectionState.Closed) conn.Open();
                    trans = conn.BeginTransaction();

                    wayBill = FindWayBill(conn, trans, signForModel);
                    CheckCompany(userSession, wayBill);
                    // Delivery scanning only needs Arrived and does not change the waybill status,
                    // so the waybill can still be signed afterwards.
                    if (wayBill.Status != WayBillStatus.Arrived)
                        throw new Exception(string.Format("收货单{0}的状态为{1}，{2}的收货单才可以发件", wayBill.Number, wayBill.Status, WayBillStatus.Arrived));

                    // Each waybill gets at most one delivery record: a second scan of the same
                    // waybill is rejected, even with a different piece suffix.
                    long scanned = conn.QueryFirstOrDefault<long>("select count(1) from T_SAL_WAYBILL_SIGNFOR where FWAYBILLID=@Id and FTYPE=@Type;",
                        new { Id = wayBill.Id, Type = TypeDelivery }, trans);
                    if (scanned > 0) throw new Exception(string.Format("收货单{0}已发件扫描", wayBill.Number));

                    conn.Execute(@"insert T_SAL_WAYBILL_SIGNFOR(FWAYBILLID,FTYPE,FREMARKS,FISPUSH,FCREATERID)
                                    values (@WayBillId,@Type,@Remarks,@IsPush,@CreaterId);",
                        new
                        {
                            WayBillId = wayBill.Id,
                            Type = TypeDelivery,
                            Remarks = signForModel.Remarks,
                            IsPush = signForModel.IsPush,
                            CreaterId = userSession != null ? userSession.UserId : 0
                        }, trans);
                    trans.Commit();
                }

                hrm.code = HttpResponseCode.Success;
                hrm.msg = "发件扫描成功！";
                hrm.data = wayBill.Number;
                // The customer message for a delivery scan uses fixed text with the waybill number
                // instead of the Remarks sent in.
                if (signForModel.IsPush == 1)
                    PushToCustomer(wayBill, TypeDelivery, string.Format("您的订单{0}已发件，请注意签收", wayBill.Number), signForModel.Token, userSession);
            }
            catch (Exception ex)
            {
                logger.Error("DeliveryScan error:" + StringUtils.JsonToString(signForModel), ex);
                hrm.code = HttpResponseCode.Fail;
                hrm.msg = string.Format("发件扫描失败：{0}", ex.Message);
            }
            return hrm;
        }

        /// <summary>
        /// 按 Id 或单号（收货单号、转单号）找收货单
        /// </summary>
        private static WayBillModel FindWayBill(SqlConnection conn, IDbTransaction trans, V_WayBillModel_SignFor signForModel)
        {
            WayBillModel wayBill;
            string fields = "select FID as Id,FNUMBER as Number,FSTATUS as Status,FMARKS as Marks,FCOMPANYID as CompanyId,FCUSTOMERID as CustomerId from T_SAL_WAYBILL";
            // A positive Id takes priority; Number is used only when Id is missing.
            if (signForModel.Id != null && signForModel.Id > 0)
            {
                wayBill = conn.Query<WayBillModel>(fields + " where FID=@Id;", new { Id = signForModel.Id }, trans).FirstOrDefault();
            }
            else
            {
                if (string.IsNullOrWhiteSpace(signForModel.Number)) throw new Exception("请传入收货单号");
                string number = CutScanSuffix(signForModel.Number);
                // If several waybills share the number or track number, ordering by FID descending
                // picks the newest one.
                wayBill = conn.Query<WayBillModel>(fields + " where FNUMBER=@Number or FTRACKNO=@Number order by FID desc;", new { Number = number }, trans).FirstOrDefault();
            }
            // When nothing is found the method throws, and the message shows the number sent, or
            // the Id when no number was given.
            if (wayBill == null)
                throw new Exception(string.Format("收货单{0}未找到", signForModel.Number ?? Convert.ToString(signForModel.Id)));
            return wayBill;
        }

        /// <summary>
        /// 会话有公司列表时，收货单必须属于其中一个公司
        /// </summary>
        private static void CheckCompany(UserSession userSession, WayBillModel wayBill)
        {
            List<long> companyIds = SessionCompanyIds(userSession);
            // An empty company list skips the check entirely; otherwise the waybill's company must
            // be one of the listed ids.
            if (companyIds.Count > 0 && !companyIds.Contains(Convert.ToInt64(wayBill.CompanyId)))
                throw new Exception(string.Format("登录员工没有操作收货单{0}的权限", wayBill.Number));
        }

        /// <summary>
        /// Parses the session's comma-separated AllCompany into ids, skipping blank or non-numeric
        /// entries: "3,x, 5" gives [3, 5], and a null session gives an empty list.
        /// </summary>
        private static List<long> SessionCompanyIds(UserSession userSession)
        {
            List<long> list = new List<long>();
            if (userSession == null || string.IsNullOrWhiteSpace(userSession.AllCompany)) return list;
            foreach (string item in userSession.AllCompany.Split(','))
            {
                if (long.TryParse(item.Trim(), out long id)) list.Add(id);
            }
            return list;
        }

        /// <summary>
        /// 扫描到的 "A123-2" 取 "A123"（件号后缀不参与查找）
        /// </summary>
        private static string CutScanSuffix(string number)
        {
            // Callers check that the number is not blank first, since Trim needs a non-null
            // string. Everything from the first '-' onward is dropped, so "A123-2-1" also becomes
            // "A123".
            number = number.Trim();
            if (number.Contains('-')) number = number.Split('-')[0];
            return number;
        }

        /// <summary>
        /// 签收图片：SignForImage 逗号分隔，没有时用 fileName；不带地址的文件名补上 OSS 访问地址
        /// </summary>
        private static List<string> ImageUrls(V_WayBillModel_SignFor signForModel)
        {
            // SignForImage is used when it is not blank; fileName is the fallback for a single
            // picture.
            string raw = !string.IsNullOrWhiteSpace(signForModel.SignForImage) ? signForModel.SignForImage : signForModel.fileName;
            List<string> list = new List<string>();
            if (string.IsNullOrWhiteSpace(raw)) return list;
            string visitUrl = ConfigHelper.GetConfigValue(ConfigKey.OSSSrvFileVisitUrl) ?? "";
            foreach (string item in raw.Split(','))
            {
                string url = item.Trim();
                if (url.Length == 0) continue;
                // Entries that start with http (in any case) or already start with the configured
                // visit URL are kept as they are; any other entry is treated as a file name and
                // prefixed, so "a.jpg" becomes the visit URL followed by "a.jpg".
                if (!url.StartsWith("http", StringComparison.OrdinalIgnoreCase) && !url.StartsWith(visitUrl))
                    url = visitUrl + url;
                list.Add(url);
            }
            return list;
        }

        /// <summary>
        /// 记一条收货单轨迹并更新收货单的最新轨迹（轨迹类型是编号为 trackNumber 的辅助资料；没有该辅助资料时不记）
        /// </summary>
        private static void AddTrack(SqlConnection conn, IDbTransaction trans, long? wayBillId, string trackNumber, UserSession userSession)
        {
            // QueryFirstOrDefault gives 0 when no support record has this number, and then nothing
            // is written.
            long trackId = conn.QueryFirstOrDefault<long>("select top 1 FID from T_BD_SUPPORTINFO where FNUMBER=@Number;", new { Number = trackNumber }, trans);
            if (trackId <= 0) return;
            // Both statements run as one batch in the caller's transaction: the track row is
            // added, and the waybill's latest track becomes the support record's name, a comma and
            // the current time in style 120, such as name,yyyy-mm-dd hh:mi:ss.
            conn.Execute(@"insert T_SAL_WAYBILL_T(FWAYBILLID,FTRACKID,FCREATERID,FCREATEDATE) values(@WaybillId,@TrackId,@UserId,getdate());
                            update T_SAL_WAYBILL set FWAYBILLNEWTRACK=(select FNAME from T_BD_SUPPORTINFO where FID=@TrackId) + ',' + Convert(varchar(50), getdate(), 120) where FID=@WaybillId;",
                new { WaybillId = wayBillId, TrackId = trackId, UserId = userSession != null ? userSession.UserId : 0 }, trans);
        }

        /// <summary>
        /// 客户绑定了微信时给他记一条推送消息；推送失败不影响扫描/签收结果
        /// </summary>
        private static void PushToCustomer(WayBillModel wayBill, string status, string remarks, string token, UserSession userSession)
        {
            try
            {
                // Uses its own connection without a transaction, because the scan or sign-for has
                // already been committed.
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    var customer = conn.Query<dynamic>("select FOPENID as OpenId,FCOMPANY as Company from T_BD_CUSTOMER where FID=@Id;",
                        new { Id = wayBill.CustomerId }).FirstOrDefault();
                    // A customer without a bound OpenId gets no message; the method simply
                    // returns.
                    if (customer == null || string.IsNullOrWhiteSpace((string)customer.OpenId)) return;
                    string companyName = conn.QueryFirstOrDefault<string>("select FSHORTNAME from T_BD_COMPANY where FID=@Id;", new { Id = wayBill.CompanyId });
                    // OperationDate is the server's local time formatted by the current culture;
                    // Status is either the sign-for status or the delivery type text.
                    AppletMessageModel message = new AppletMessageModel
                    {
                        Token = token,
                        openid = (string)customer.OpenId,
                        OrderId = wayBill.Number,
                        Marks = wayBill.Marks,
                        Remarks = remarks,
                        OperationDate = DateTime.Now.ToString(),
                        Status = status,
                        CompanyName = companyName
                    };
                    AppletMessageDALHelper.AddPushMessage(message, userSession);
                }
            }
            catch (Exception ex)
            {
                // Any failure here is only logged with the waybill number and is never passed back
                // to the caller.
                logger.Error("SignFor push message error:" + wayBill.Number, ex);
            }
        }
    }
}
