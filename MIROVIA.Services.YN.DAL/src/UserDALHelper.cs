/*
 * Reads data about signed-in staff and customers with Dapper. GetAllCompanyId fills the session's
 * comma list of company ids, which later queries use to limit results. It takes the staff path or
 * the customer path depending on whether AllCompany already holds text. QueryStaffInfo builds a
 * parameterized filter from the model, then loads each staff member's posts over the same open
 * connection. Both methods log their errors and rethrow them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;
using Dapper;
using MIROVIA.Services.YN.Library;
using MIROVIA.Services.YN.Model;

namespace MIROVIA.Services.YN.DAL
{
    /// <summary>
    /// 登录用户（员工、客户）的资料
    /// </summary>
    public class UserDALHelper
    {
        /// <summary>
        /// A single static logger named "logger" is shared by the catch blocks of both public
        /// methods.
        /// </summary>
        private static readonly log4net.ILog logger = log4net.LogManager.GetLogger("logger");

        /// <summary>
        /// 填写会话的 AllCompany（逗号分隔的公司 Id，查询按它限定公司）。
        /// 带公司列表的会话是员工的：以 T_BD_STAFFCOMPANY 里该员工的公司为准（没有记录时保留原值）；
        /// 不带公司列表的是客户的：取客户所属公司（T_BD_CUSTOMER.FCOMPANY），找不到时用会话的 Company。
        /// </summary>
        /// <param name="userSession"></param>
        public static void GetAllCompanyId(ref UserSession userSession)
        {
            try
            {
                // A null session is left as it is, and no query runs.
                if (userSession == null) return;
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // Staff and customer sessions are told apart only by whether AllCompany
                    // already holds non-blank text.
                    if (!string.IsNullOrWhiteSpace(userSession.AllCompany))
                    {
                        // Null and zero company ids are filtered out, and distinct removes
                        // repeated links.
                        List<long> staffCompanies = conn.Query<long>(@"select distinct FCOMPANYID from T_BD_STAFFCOMPANY where FSTAFFID=@UserId and isnull(FCOMPANYID,0)>0;",
                            new { UserId = userSession.UserId }).ToList();
                        // The ids are sorted ascending, so companies 7, 3 and 5 become "3,5,7".
                        // When the query returns no rows, the existing AllCompany is kept.
                        if (staffCompanies.Count > 0)
                            userSession.AllCompany = string.Join(",", staffCompanies.OrderBy(c => c));
                        // Returning here means the customer lookup below never runs for a staff
                        // session.
                        return;
                    }

                    object company = conn.ExecuteScalar(@"select FCOMPANY from T_BD_CUSTOMER where FID=@UserId;",
                        new { UserId = userSession.UserId });
                    // A missing row, a null FCOMPANY or non-numeric text all parse to 0, and 0
                    // selects the fallback branch.
                    long.TryParse(Convert.ToString(company), out long customerCompany);
                    if (customerCompany > 0)
                    {
                        // Company is overwritten too, so the session's single company matches the
                        // one entry in AllCompany.
                        userSession.Company = customerCompany;
                        userSession.AllCompany = customerCompany.ToString();
                    }
                    else
                    {
                        // The fallback uses the session's current Company as the only entry in the
                        // list.
                        userSession.AllCompany = userSession.Company.ToString();
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error("GetAllCompanyId error", ex);
                // The exception is rethrown after logging, so the caller sees the failure and the
                // session may be left partly unchanged.
                throw ex;
            }
        }

        /// <summary>
        /// 查询员工资料及其岗位（Post：员工在 T_BD_STAFFPOST 里的岗位，岗位名取辅助资料名称）
        /// </summary>
        /// <param name="staffModel">条件：Id、Number、Name</param>
        /// <returns></returns>
        public static List<StaffModel> QueryStaffInfo(StaffModel staffModel)
        {
            List<StaffModel> result = new List<StaffModel>();
            try
            {
                // A null model applies no filters, so every staff row is returned.
                if (staffModel == null) staffModel = new StaffModel();
                DynamicParameters parameters = new DynamicParameters();
                // Starting with "1=1" lets each condition below be appended as " and ...".
                string wheresql = " 1=1 ";
                if (staffModel.Id != null && staffModel.Id > 0)
                {
                    wheresql += " and a.FID=@Id ";
                    parameters.Add("Id", staffModel.Id);
                }
                if (!string.IsNullOrWhiteSpace(staffModel.Number))
                {
                    wheresql += " and a.FNUMBER=@Number ";
                    parameters.Add("Number", staffModel.Number.Trim());
                }
                if (!string.IsNullOrWhiteSpace(staffModel.Name))
                {
                    wheresql += " and a.FNAME like @Name ";
                    // Name is a contains match: "Li" becomes the pattern "%Li%".
                    parameters.Add("Name", string.Format("%{0}%", staffModel.Name.Trim()));
                }

                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // Only the fixed where fragments are interpolated into the SQL, and every
                    // value goes through parameters. ForbidStatus comes back as text, with null
                    // read as "0".
                    string sql = $@"select a.FID Id,a.FNUMBER Number,a.FNAME Name,a.FTEL Tel,a.FCOMPANYNAME CompanyName
                                    ,a.FNCOMPANY NCompany,Convert(nvarchar,isnull(a.FFORBIDSTATUS,0)) ForbidStatus
                                    from T_BD_STAFF a where {wheresql} order by a.FID;";
                    result = conn.Query<StaffModel>(sql, parameters).ToList();
                    // One post query runs for each returned staff member on the same connection,
                    // so a result of N staff costs N extra round trips.
                    foreach (StaffModel staff in result)
                    {
                        staff.Post = QueryPosts(conn, staff.Id);
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error("QueryStaffInfo error", ex);
                throw ex;
            }
            return result;
        }

        /// <summary>
        /// 员工的岗位
        /// </summary>
        private static List<StaffPostModel> QueryPosts(SqlConnection conn, long? staffId)
        {
            // The left join keeps posts that have no T_BD_SUPPORTINFO row, and their PostNumber
            // and PostName are then null.
            string sql = @"select b.FPOSTID PostId,bs.FNUMBER PostNumber,bs.FNAME PostName
                        from T_BD_STAFFPOST b left join T_BD_SUPPORTINFO bs on bs.FID=b.FPOSTID
                        where b.FSTAFFID=@StaffId order by b.FPOSTID;";
            // A null staff id is queried as 0.
            return conn.Query<StaffPostModel>(sql, new { StaffId = staffId ?? 0 }).ToList();
        }
    }
}
