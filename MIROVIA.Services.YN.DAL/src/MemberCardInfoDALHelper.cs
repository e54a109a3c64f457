/*
 * Reads and writes member card types in T_BD_MEMBERCARD and the cards customers hold in
 * T_BD_CUSTOMER_MEMBERCARD, using Dapper over a new SqlConnection per call built from
 * ConfigHelper. Adding and editing first validate the model with CheckCardValues and blank out
 * non-column fields with ClearNonColumnFields. They then have
 * CommonFunctionHelper.GetSearchFormate build the SQL column fragments, and reject a name already
 * used in the same company via JudgeMemberCardRepeat. Querying builds a parameterised where clause
 * from whichever filters are set and can narrow results to the session's companies. Giving a card
 * to a customer runs its checks and insert inside one transaction.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Data.SqlClient;
using Dapper;
using MIROVIA.Services.YN.Library;
using MIROVIA.Services.YN.Model;

namespace MIROVIA.Services.YN.DAL
{
    /// <summary>
    /// 会员卡（T_BD_MEMBERCARD）与客户持有的会员卡（T_BD_CUSTOMER_MEMBERCARD）。
    /// Forfree=1 的卡是新客户注册时自动赠送的免费卡（WxLoginDALHelper 按公司查找）。
    /// </summary>
    public class MemberCardInfoDALHelper
    {
        /// <summary>
        /// Shared by the methods below; most of them log the error here and then rethrow it, so
        /// callers get the exception rather than a false result.
        /// </summary>
        private static readonly log4net.ILog logger = log4net.LogManager.GetLogger("logger");

        /// <summary>
        /// 会员卡表
        /// </summary>
        private const string MemberCardTable = "T_BD_MEMBERCARD";

        /// <summary>
        /// 添加会员卡
        /// </summary>
        /// <param name="memberCardInfo"></param>
        /// <returns></returns>
        public static bool AddMemberCard(MemberCardInfoModel memberCardInfo)
        {
            bool result = false;
            try
            {
                // Rejects a null model and a blank name; the name is trimmed before the duplicate
                // check, so " Gold " and "Gold" are compared as the same name.
                if (memberCardInfo == null) throw new Exception("插入内容不能为空！");
                if (string.IsNullOrWhiteSpace(memberCardInfo.Name)) throw new Exception("会员卡名称不能为空！");
                memberCardInfo.Name = memberCardInfo.Name.Trim();
                // Only checks values that are present; null price, discount or valid days pass.
                CheckCardValues(memberCardInfo);

                // Clears any caller-supplied key and status, so neither is taken from the model on
                // insert. The new key is read back from SCOPE_IDENTITY, and enabling or disabling
                // is done through ForbiddenMemberCard.
                memberCardInfo.Id = null;
                memberCardInfo.ForbidStatus = null;
                ClearNonColumnFields(memberCardInfo);

                // GetSearchFormate supplies the column list and values clause for the insert; an
                // empty InsertField means there is nothing to insert and is treated like a null
                // model.
                SearchFormateModel searchFormate = CommonFunctionHelper.GetSearchFormate(memberCardInfo);
                if (searchFormate == null || string.IsNullOrWhiteSpace(searchFormate.InsertField))
                    throw new Exception("插入内容不能为空！");

                // A null id becomes 0 inside JudgeMemberCardRepeat, so the FID<>@Id condition
                // excludes no row and any card with the same name in the company counts as a
                // duplicate.
                if (JudgeMemberCardRepeat(memberCardInfo.Name, memberCardInfo.CompanyId, null))
                    throw new Exception(string.Format("会员卡名称:{0}不允许重复，请核查！", memberCardInfo.Name));

                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // SCOPE_IDENTITY in the same batch returns the FID of the row just inserted,
                    // which QueryFirstOrDefault reads as the single result; success means that key
                    // is positive.
                    string insertSQL = $@"insert T_BD_MEMBERCARD {searchFormate.InsertField}
                                                values {searchFormate.InsertValue};SELECT SCOPE_IDENTITY();";
                    long id = conn.QueryFirstOrDefault<long>(insertSQL, memberCardInfo);
                    result = id > 0;
                }
            }
            catch (Exception ex)
            {
                logger.Error("AddMemberCard error", ex);
                // Rethrows after logging, so result stays false only when the insert returned no
                // positive key.
                throw ex;
            }
            return result;
        }

        /// <summary>
        /// 修改会员卡
        /// </summary>
        /// <param name="memberCardInfo"></param>
        /// <returns></returns>
        public static bool ModifyMemberCard(MemberCardInfoModel memberCardInfo)
        {
            bool result = false;
            try
            {
                if (memberCardInfo == null) throw new Exception("更新内容不能为空！");
                // The key is mandatory because it is the only condition in the update's where
                // clause.
                if (memberCardInfo.Id == null || memberCardInfo.Id <= 0) throw new Exception("更新时不能没有主键！");
                // A null Name means the name is not being changed; an empty or whitespace name is
                // still rejected.
                if (memberCardInfo.Name != null)
                {
                    if (string.IsNullOrWhiteSpace(memberCardInfo.Name)) throw new Exception("会员卡名称不能为空！");
                    memberCardInfo.Name = memberCardInfo.Name.Trim();
                }
                CheckCardValues(memberCardInfo);

                // Enabling and disabling go through ForbiddenMemberCard.
                memberCardInfo.ForbidStatus = null;
                // Cleared so an edit never rewrites who created the card.
                memberCardInfo.CreaterId = null;
                ClearNonColumnFields(memberCardInfo);

                // The key is taken off while the update fields are built and put back for the
                // @Id parameter, so the update works whether or not Id carries the PK attribute.
                long? id = memberCardInfo.Id;
                memberCardInfo.Id = null;
                SearchFormateModel searchFormate = CommonFunctionHelper.GetSearchFormate(memberCardInfo);
                memberCardInfo.Id = id;
                if (searchFormate == null || string.IsNullOrWhiteSpace(searchFormate.UpdateField))
                    throw new Exception("更新内容不能为空！");

                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // The duplicate check runs only when the edit sets a name.
                    if (!string.IsNullOrWhiteSpace(memberCardInfo.Name))
                    {
                        // The name is unique within the card's company; the stored company is used
                        // when the edit does not change it.
                        long? companyId = memberCardInfo.CompanyId;
                        // If the card does not exist this returns null, which
                        // JudgeMemberCardRepeat treats as company 0; the missing row is then
                        // reported by the update count below.
                        if (companyId == null)
                            companyId = conn.QueryFirstOrDefault<long?>("select FCOMPANYID from T_BD_MEMBERCARD where FID=@Id;", new { Id = memberCardInfo.Id });
                        // Passing the card's own Id excludes it from the check. For example,
                        // saving card 7 with its current name does not count as a repeat.
                        if (JudgeMemberCardRepeat(memberCardInfo.Name, companyId, memberCardInfo.Id))
                            throw new Exception(string.Format("会员卡名称:{0}不允许重复，请核查！", memberCardInfo.Name));
                    }

                    string updateSQL = $@"Update T_BD_MEMBERCARD set {searchFormate.UpdateField}
                                                where FID=@Id;";
                    // Zero affected rows means no row had that FID, which is turned into an error
                    // instead of a false return.
                    int count = conn.Execute(updateSQL, memberCardInfo);
                    if (count <= 0) throw new Exception("会员卡不存在或已删除！");
                    result = true;
                }
            }
            catch (Exception ex)
            {
                logger.Error("ModifyMemberCard error", ex);
                throw ex;
            }
            return result;
        }

        /// <summary>
        /// 查询会员卡
        /// </summary>
        /// <param name="memberCardInfo">条件：Id、Name（模糊）、Forfree、CompanyId、ForbidStatus（空为只查启用）、Keywords</param>
        /// <param name="userSession">可为空（注册赠卡时）；有公司列表时只查这些公司的卡</param>
        /// <returns></returns>
        public static List<MemberCardInfoModel> QueryMemberCard(MemberCardInfoModel memberCardInfo, UserSession userSession)
        {
            List<MemberCardInfoModel> result = new List<MemberCardInfoModel>();
            try
            {
                // A null model means no filters, so the query returns every enabled card, subject
                // only to the session company filter.
                if (memberCardInfo == null) memberCardInfo = new MemberCardInfoModel();
                DynamicParameters parameters = new DynamicParameters();
                // The always-true start lets every optional filter below be appended with a
                // leading "and".
                string wheresql = " 1=1 ";
                if (memberCardInfo.Id != null && memberCardInfo.Id > 0)
                {
                    wheresql += " and a.FID=@Id ";
                    parameters.Add("Id", memberCardInfo.Id);
                }
                if (!string.IsNullOrWhiteSpace(memberCardInfo.Name))
                {
                    wheresql += " and a.FNAME like @Name ";
                    // Wraps the trimmed name in wildcards for a contains match; "Gold" becomes
                    // "%Gold%".
                    parameters.Add("Name", string.Format("%{0}%", memberCardInfo.Name.Trim()));
                }
                if (memberCardInfo.Forfree != null)
                {
                    // Cards with a null FFORFREE are treated as 0, so they match Forfree=0.
                    wheresql += " and isnull(a.FFORFREE,0)=@Forfree ";
                    parameters.Add("Forfree", Convert.ToInt32(memberCardInfo.Forfree));
                }
                if (memberCardInfo.CompanyId != null && memberCardInfo.CompanyId > 0)
                {
                    wheresql += " and a.FCOMPANYID=@CompanyId ";
                    parameters.Add("CompanyId", memberCardInfo.CompanyId);
                }
                string forbidStatus = memberCardInfo.ForbidStatus;
                // An empty status shows only enabled cards. "0" or "1" is written into the SQL
                // directly, which is limited to those two literals by the check. Any other value
                // adds no status filter, so both enabled and disabled cards are returned.
                if (string.IsNullOrWhiteSpace(forbidStatus))
                    wheresql += " and isnull(a.FFORBIDSTATUS,0)=0 ";
                else if (forbidStatus == "0" || forbidStatus == "1")
                    wheresql += $" and isnull(a.FFORBIDSTATUS,0)={forbidStatus} ";
                if (!string.IsNullOrWhiteSpace(memberCardInfo.Keywords))
                {
                    wheresql += " and (a.FNAME like @Keywords or a.FREMARKS like @Keywords) ";
                    parameters.Add("Keywords", string.Format("%{0}%", memberCardInfo.Keywords.Trim()));
                }
                // The session's company list applies only when the caller did not ask for a
                // specific company. Cards with no company (null or 0) stay visible to every
                // session.
                if (userSession != null && !string.IsNullOrWhiteSpace(userSession.AllCompany)
                    && (memberCardInfo.CompanyId == null || memberCardInfo.CompanyId <= 0))
                {
                    // For example, AllCompany "3, 5,x" gives [3, 5]; if nothing parses, no company
                    // filter is added.
                    List<long> companyIds = ParseIds(userSession.AllCompany);
                    if (companyIds.Count > 0)
                    {
                        wheresql += " and (isnull(a.FCOMPANYID,0)=0 or a.FCOMPANYID in @SessionCompanyIds) ";
                        // Dapper expands the list into the values of the "in" clause.
                        parameters.Add("SessionCompanyIds", companyIds);
                    }
                }

                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // The left join keeps cards without a company, leaving CompanyName null. Dates
                    // use style 20 (yyyy-mm-dd hh:mi:ss), and ForbidStatus comes back as the
                    // string "0" or "1", the same form the filter above accepts. Results are
                    // ordered newest key first.
                    string selectSQL = $@"select a.FID Id,a.FNAME Name,a.FPRICE Price,a.FDISCOUNT Discount,a.FVALIDDAYS ValidDays
                                        ,isnull(a.FFORFREE,0) Forfree,a.FREMARKS Remarks,a.FCOMPANYID CompanyId,bc.FCOMPANYNAME CompanyName
                                        ,Convert(nvarchar,isnull(a.FFORBIDSTATUS,0)) ForbidStatus,a.FCREATERID CreaterId,Convert(nvarchar,a.FCREATEDATE,20) CreateDate
                                        ,a.FMODIFIERID ModifierId,Convert(nvarchar,a.FMODIFYDATE,20) ModifyDate
                                        from T_BD_MEMBERCARD a
                                        left join T_BD_COMPANY bc on bc.FID=a.FCOMPANYID
                                        where {wheresql} order by a.FID desc;";
                    result = conn.Query<MemberCardInfoModel>(selectSQL, parameters).ToList();
                }
            }
            catch (Exception ex)
            {
                logger.Error("QueryMemberCard error", ex);
                throw ex;
            }
            return result;
        }

        /// <summary>
        /// 禁用/反禁用会员卡
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="forbiddenModel"></param>
        /// <returns></returns>
        public static bool ForbiddenMemberCard(UserSession userSession, ForbiddenModel forbiddenModel)
        {
            bool result = false;
            try
            {
                // Delegates to the shared enable/disable routine with this table's name; unlike
                // the other methods, errors here are rethrown without logging.
                result = CommonDALHelper.Forbidden(userSession, MemberCardTable, forbiddenModel);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return result;
        }

        /// <summary>
        /// 赠送客户会员卡：客户得到一张启用的会员卡，有效期从今天起 ValidDays 天（0 或空为长期有效）。
        /// 客户已持有同一张未过期的卡时不再赠送。
        /// </summary>
        /// <param name="customerMemberCardModel"></param>
        /// <returns></returns>
        public static bool GiveMemberCard(CustomerMemberCardModel customerMemberCardModel)
        {
            // Declared outside the using block so each query and the insert below run on the same
            // transaction.
            IDbTransaction trans = null;
            bool result = false;
            try
            {
                if (customerMemberCardModel == null) throw new Exception("赠送内容不能为空！");
                if (customerMemberCardModel.CustomerId == null || customerMemberCardModel.CustomerId <= 0) throw new Exception("客户不能为空！");
                if (customerMemberCardModel.MemberCardId == null || customerMemberCardModel.MemberCardId <= 0) throw new Exception("会员卡不能为空！");

                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // The connection must be open before BeginTransaction can be called.
                    if (conn.State == ConnectionState.Closed) conn.Open();
                    trans = conn.BeginTransaction();

                    var card = conn.QueryFirstOrDefault<dynamic>(@"select FID,FNAME,isnull(FFORBIDSTATUS,0) FFORBIDSTATUS,isnull(FVALIDDAYS,0) FVALIDDAYS
                                                            from T_BD_MEMBERCARD where FID=@MemberCardId;",
                        new { MemberCardId = customerMemberCardModel.MemberCardId }, trans);
                    if (card == null) throw new Exception("会员卡不存在！");
                    // A disabled card type cannot be given away.
                    if (Convert.ToInt32(card.FFORBIDSTATUS) != 0) throw new Exception(string.Format("会员卡{0}已禁用，不能赠送！", (string)card.FNAME));

                    long customerCount = conn.QueryFirstOrDefault<long>("select count(1) from T_BD_CUSTOMER where FID=@CustomerId;",
                        new { CustomerId = customerMemberCardModel.CustomerId }, trans);
                    if (customerCount <= 0) throw new Exception("客户不存在！");

                    // datediff(d,FENDDATE,getdate())<=0 holds while the end date is today or
                    // later. A holding that ends today still blocks a second gift, while an
                    // expired one does not.
                    long held = conn.QueryFirstOrDefault<long>(@"select count(1) from T_BD_CUSTOMER_MEMBERCARD
                                                    where FCUSTOMERID=@CustomerId and FMEMBERCARDID=@MemberCardId
                                                    and (FENDDATE is null or datediff(d,FENDDATE,getdate())<=0);",
                        new { CustomerId = customerMemberCardModel.CustomerId, MemberCardId = customerMemberCardModel.MemberCardId }, trans);
                    if (held > 0) throw new Exception(string.Format("客户已持有会员卡{0}，不能重复赠送！", (string)card.FNAME));

                    // A null FVALIDDAYS was read as 0, so the card never expires.
                    int validDays = Convert.ToInt32(card.FVALIDDAYS);
                    DateTime begDate = DateTime.Today;
                    DateTime? endDate = null;
                    // For example, a card with ValidDays 30 given today gets an end date 30 days
                    // after today; 0 leaves the end date null, meaning no expiry.
                    if (validDays > 0) endDate = begDate.AddDays(validDays);

                    int count = conn.Execute(@"insert T_BD_CUSTOMER_MEMBERCARD(FCUSTOMERID,FMEMBERCARDID,FBEGDATE,FENDDATE,FCREATERID)
                                            values (@CustomerId,@MemberCardId,@BegDate,@EndDate,@CreaterId);",
                        new
                        {
                            CustomerId = customerMemberCardModel.CustomerId,
                            MemberCardId = customerMemberCardModel.MemberCardId,
                            BegDate = begDate,
                            EndDate = endDate,
                            CreaterId = customerMemberCardModel.CreaterId ?? 0
                        }, trans);
                    // Commits only when a row was inserted. If an exception is thrown first,
                    // nothing is committed, and disposing the connection ends the open transaction
                    // without saving it.
                    result = count > 0;
                    if (result)
                        trans.Commit();
                    else
                        trans.Rollback();
                }
            }
            catch (Exception ex)
            {
                logger.Error("GiveMemberCard error", ex);
                throw ex;
            }
            return result;
        }

        /// <summary>
        /// 查询客户持有的会员卡
        /// </summary>
        /// <param name="customerMemberCardDetails">CustomerId 必填</param>
        /// <param name="userSession"></param>
        /// <returns></returns>
        public static List<CustomerMemberCardDetailsModel> QueryMemberCardbyCustomer(CustomerMemberCardDetailsModel customerMemberCardDetails, UserSession userSession)
        {
            List<CustomerMemberCardDetailsModel> result = new List<CustomerMemberCardDetailsModel>();
            try
            {
                // A missing or non-positive customer key is rejected, because the query has no
                // other condition.
                if (customerMemberCardDetails == null || customerMemberCardDetails.CustomerId == null || customerMemberCardDetails.CustomerId <= 0)
                    throw new Exception("请传入客户");

                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // Status is worked out from the validity dates: a card without end date never
                    // expires; a disabled card type shows as disabled.
                    string selectSQL = @"select b.FID Id,b.FCUSTOMERID CustomerId,b.FMEMBERCARDID MemberCardId,a.FNAME MemberCardName
                                        ,a.FDISCOUNT Discount,a.FPRICE Price,Convert(nvarchar,b.FBEGDATE,23) BegDate,Convert(nvarchar,b.FENDDATE,23) EndDate
                                        ,case when isnull(a.FFORBIDSTATUS,0)=1 then '已禁用'
                                              when b.FENDDATE is not null and datediff(d,b.FENDDATE,getdate())>0 then '已过期'
                                              else '有效' end Status
                                        ,Convert(nvarchar,b.FCREATEDATE,20) CreateDate
                                        from T_BD_CUSTOMER_MEMBERCARD b
                                        inner join T_BD_MEMBERCARD a on a.FID=b.FMEMBERCARDID
                                        where b.FCUSTOMERID=@CustomerId
                                        order by b.FID desc;";
                    result = conn.Query<CustomerMemberCardDetailsModel>(selectSQL, new { CustomerId = customerMemberCardDetails.CustomerId }).ToList();
                }
            }
            catch (Exception ex)
            {
                logger.Error("QueryMemberCardbyCustomer error", ex);
                throw ex;
            }
            return result;
        }

        /// <summary>
        /// 同一公司下会员卡名称是否重复
        /// </summary>
        private static bool JudgeMemberCardRepeat(string name, long? companyId, long? id)
        {
            // Names must match exactly; a null company compares as 0, the same as cards stored
            // with no company. A null id becomes 0, so FID<>@Id rules out no row for a new card,
            // while on an edit it leaves out the card itself.
            List<dynamic> rows = CommonDALHelper.QueryData(@"select FID from T_BD_MEMBERCARD where FNAME=@Name and isnull(FCOMPANYID,0)=@CompanyId and FID<>@Id;",
                new { Name = name, CompanyId = companyId ?? 0, Id = id ?? 0 }).ToList();
            return rows.Count > 0;
        }

        /// <summary>
        /// 价格、折扣、有效天数不能为负；折扣在 0 到 10 之间（10 为不打折）
        /// </summary>
        private static void CheckCardValues(MemberCardInfoModel memberCardInfo)
        {
            // A null value means not provided and is skipped. The bounds themselves are allowed:
            // price 0 and discount 0 or 10 pass, while discount 10.5 or valid days -1 throw.
            if (memberCardInfo.Price != null && memberCardInfo.Price < 0) throw new Exception("会员卡价格不能小于零！");
            if (memberCardInfo.Discount != null && (memberCardInfo.Discount < 0 || memberCardInfo.Discount > 10)) throw new Exception("会员卡折扣必须在0到10之间！");
            if (memberCardInfo.ValidDays != null && memberCardInfo.ValidDays < 0) throw new Exception("会员卡有效天数不能小于零！");
        }

        /// <summary>
        /// 去掉不是 T_BD_MEMBERCARD 列的字段
        /// </summary>
        private static void ClearNonColumnFields(MemberCardInfoModel memberCardInfo)
        {
            // These come from the company join and the formatted date in QueryMemberCard. They are
            // blanked so a model that was read back and edited does not carry them into the
            // generated insert or update fields.
            memberCardInfo.CompanyName = null;
            memberCardInfo.CreateDate = null;
        }

        /// <summary>
        /// Splits a comma-separated id list, trimming each item and skipping blanks or non-numbers;
        /// "1, 2,,x" gives [1, 2], and a null or blank string gives an empty list.
        /// </summary>
        private static List<long> ParseIds(string ids)
        {
            List<long> list = new List<long>();
            if (string.IsNullOrWhiteSpace(ids)) return list;
            foreach (string item in ids.Split(','))
            {
                if (long.TryParse(item.Trim(), out long id)) list.Add(id);
            }
            return list;
        }
    }
}
