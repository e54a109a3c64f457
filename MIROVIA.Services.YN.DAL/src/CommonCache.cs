/*
 * Keeps process-wide, in-memory copies of reference data read with Dapper. Search conditions load
 * once. The company list loads whenever it is empty, so it reloads after being cleared. Support
 * info reloads after ten minutes or on a lookup miss. The login company is found by matching the
 * request URL against company domain names, with the head company as fallback, and is kept per
 * HTTP request in HttpContext.Items or, with no request, in a thread-static field. Company and
 * support-info loads each run under their own lock.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Web;
using Dapper;
using MIROVIA.Services.YN.Library;
using MIROVIA.Services.YN.Model;

namespace MIROVIA.Services.YN.DAL
{
    /// <summary>
    /// 公共缓存
    /// </summary>
    public class CommonCache
    {
        /// <summary>
        /// Loaded on the first GetSearchConditions call and kept for the life of the process;
        /// nothing in this class reloads it.
        /// </summary>
        private static List<SearchConditionModel> searchConditions;

        /// <summary>
        /// 按单据编号取查询条件（首次调用时从数据库读入）
        /// </summary>
        /// <param name="FormNumber"></param>
        /// <returns></returns>
        public static SearchConditionModel GetSearchConditions(string FormNumber)
        {
            if (searchConditions == null)
                searchConditions = CommonFunctionDALHelper.GetAllSearchCondition();
            return searchConditions.FirstOrDefault(a => a.FormNumber == FormNumber);
        }

        #region 公司信息
        /// <summary>
        /// 公司信息缓存（T_BD_COMPANY 的全部公司）；公司新增、修改、禁用后调用 Clear，下次读取时重新加载
        /// </summary>
        public static List<V_CompanyInfoModel> CompanyInfoCache = new List<V_CompanyInfoModel>();

        /// <summary>
        /// Guards the check-then-load in GetAllCompanyInfo so concurrent first callers run the
        /// T_BD_COMPANY query once.
        /// </summary>
        private static readonly object companyLock = new object();

        /// <summary>
        /// 请求上下文中保存当前登录公司的键
        /// </summary>
        private const string CompanyServerKey = "MIROVIA.CompanyServer";

        /// <summary>
        /// 没有请求上下文（如后台线程）时的当前登录公司
        /// </summary>
        [ThreadStatic]
        private static CompanyServerModel threadCompanyServer;

        /// <summary>
        /// 取全部公司（缓存为空时从 T_BD_COMPANY 读入）
        /// </summary>
        /// <returns></returns>
        private static List<V_CompanyInfoModel> GetAllCompanyInfo()
        {
            lock (companyLock)
            {
                // An empty list is the reload signal: after CompanyInfoCache.Clear() the next call
                // queries again, and if T_BD_COMPANY has no rows, every call queries again.
                if (CompanyInfoCache.Count == 0)
                {
                    try
                    {
                        using (SqlConnection sqlConnection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                        {
                            string StrSql = @"select FID as Id,FCOMPANYNAME as CompanyName,FSHORTNAME as ShortName,FCOMPANYTYPE as CompanyType,FDOMAINNAME as DomainName
                                                    ,FGZHAPPID as GzhAppid,FGZHAPPKEY as GzhAppKey,FSALERID as SalerId,FSCHEMEID as SchemeId,FCURRENCYID as CurrencyId
                                                    ,FISSHOWVLOUNM as ISSHOWVLOUNM
                                            from T_BD_COMPANY order by FID;";
                            CompanyInfoCache.AddRange(sqlConnection.Query<V_CompanyInfoModel>(StrSql));
                        }
                    }
                    catch (Exception ex)
                    {
                        throw ex;
                    }
                }
                // Returns a new list of the same cached objects: callers may add or remove entries
                // without touching the cache, but property edits on an item are shared.
                return CompanyInfoCache.ToList();
            }
        }

        /// <summary>
        /// 按公司Id取公司信息，找不到时返回 null
        /// </summary>
        /// <param name="CompanyId"></param>
        /// <returns></returns>
        public static V_CompanyInfoModel GetCompanyInfo(string CompanyId)
        {
            if (string.IsNullOrWhiteSpace(CompanyId)) return null;
            // Compares text forms after trimming, so " 12 " finds the company with Id 12; a null
            // Id gives empty text and never matches a non-blank input.
            return GetAllCompanyInfo().FirstOrDefault(a => a.Id.ToString() == CompanyId.Trim());
        }

        /// <summary>
        /// 取总公司Id，没有总公司时返回 0
        /// </summary>
        /// <returns></returns>
        public static long GetHeadCompanyId()
        {
            // The first company in FID order whose CompanyType is "总公司" counts as head; a null Id
            // also becomes 0.
            V_CompanyInfoModel headCompany = GetAllCompanyInfo().FirstOrDefault(a => a.CompanyType == "总公司");
            return headCompany == null ? 0 : headCompany.Id.GetValueOrDefault();
        }

        /// <summary>
        /// 按访问地址取登录公司名称：域名（FDOMAINNAME，可逗号或分号分隔多个）出现在地址中的公司；
        /// 没有匹配的公司时取总公司，都没有时返回空字符串
        /// </summary>
        /// <param name="Url">访问地址（调用方已转为小写）</param>
        /// <returns></returns>
        public static string GetCompanyName(string Url)
        {
            List<V_CompanyInfoModel> companys = GetAllCompanyInfo();
            // Both the URL and each domain are lowercased, so matching ignores case whatever the
            // caller passes; a null URL becomes empty, matches no domain and falls back to the
            // head company.
            string url = (Url ?? string.Empty).ToLower();
            // Splits FDOMAINNAME on ASCII and full-width commas and semicolons and takes the first
            // company, in FID order, with any trimmed domain occurring anywhere in the URL; with
            // domains "a;b", a URL containing "b" picks that company.
            V_CompanyInfoModel company = companys.FirstOrDefault(a => !string.IsNullOrWhiteSpace(a.DomainName)
                && a.DomainName.Split(new char[] { ',', ';', '，', '；' }, StringSplitOptions.RemoveEmptyEntries)
                        .Any(d => !string.IsNullOrWhiteSpace(d) && url.Contains(d.Trim().ToLower())));
            if (company == null) company = companys.FirstOrDefault(a => a.CompanyType == "总公司");
            return company == null ? string.Empty : (company.CompanyName ?? string.Empty);
        }

        /// <summary>
        /// 按本次请求的地址设置当前登录公司（保存在本次请求中）
        /// </summary>
        /// <param name="RequestUri"></param>
        public static void initCurrentLoginCompany(Uri RequestUri)
        {
            // A new model is built on every call, so GetSessionCompanyServer always finds a value
            // after calling this.
            CompanyServerModel companyServer = new CompanyServerModel()
            {
                CompanyName = GetCompanyName(RequestUri == null ? string.Empty : RequestUri.ToString().ToLower())
            };
            // Per-request storage under ASP.NET; otherwise the thread-static field, which keeps
            // this company for the thread until the next call here replaces it.
            if (HttpContext.Current != null)
                HttpContext.Current.Items[CompanyServerKey] = companyServer;
            else
                threadCompanyServer = companyServer;
        }

        /// <summary>
        /// 取当前登录公司；本次请求未设置时按请求地址设置，没有请求时取总公司；不会返回 null
        /// </summary>
        /// <returns></returns>
        public static CompanyServerModel GetSessionCompanyServer()
        {
            CompanyServerModel companyServer = null;
            HttpContext httpContext = HttpContext.Current;
            if (httpContext != null)
            {
                // The first read in a request resolves the company from the request URL and stores
                // it; later reads in the same request reuse that object.
                companyServer = httpContext.Items[CompanyServerKey] as CompanyServerModel;
                if (companyServer == null)
                {
                    initCurrentLoginCompany(httpContext.Request.Url);
                    companyServer = httpContext.Items[CompanyServerKey] as CompanyServerModel;
                }
            }
            else
            {
                // With no request the URL is empty, so the thread gets the head company or an
                // empty name.
                if (threadCompanyServer == null) initCurrentLoginCompany(null);
                companyServer = threadCompanyServer;
            }
            if (companyServer.CompanyName == null) companyServer.CompanyName = string.Empty;
            return companyServer;
        }
        #endregion

        #region 辅助资料
        /// <summary>
        /// 辅助资料缓存（全部）
        /// </summary>
        private static List<SupportInfoModel> supportInfos;

        /// <summary>
        /// 未禁用的辅助资料缓存（按类别取列表时使用）
        /// </summary>
        private static List<SupportInfoModel> activeSupportInfos;

        /// <summary>
        /// 辅助资料缓存的读入时间
        /// </summary>
        private static DateTime supportInfoLoadTime = DateTime.MinValue;

        /// <summary>
        /// 辅助资料缓存的有效时间（分钟）
        /// </summary>
        private const int SupportInfoExpireMinutes = 10;

        private static readonly object supportInfoLock = new object();

        /// <summary>
        /// 读入辅助资料缓存（过期或强制时从 V_BD_SupportInfo 重新读入）
        /// </summary>
        /// <param name="Reload">是否强制重新读入</param>
        private static void LoadSupportInfo(bool Reload)
        {
            lock (supportInfoLock)
            {
                // Skips the query while the cache is under ten minutes old, unless a reload is
                // forced; a null list on the first call always loads.
                if (!Reload && supportInfos != null && DateTime.Now.Subtract(supportInfoLoadTime).TotalMinutes < SupportInfoExpireMinutes)
                    return;
                try
                {
                    using (SqlConnection sqlConnection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                    {
                        string StrSql = @"select Id,Number,Name,EName,Code,IsDefault,Remarks,Seq,SupportInfoTypeId,SupporInfoTypeNumber,SupportInfoTypeName,ForbidStatus
                                        from V_BD_SupportInfo order by Seq,Id;";
                        // The full list serves lookups by Id or number, and the ForbidStatus=0
                        // list serves per-type lists; each assignment swaps in a whole new list,
                        // so readers outside the lock see old or new contents, never a half-filled
                        // list.
                        supportInfos = sqlConnection.Query<SupportInfoModel>(StrSql).ToList();
                        StrSql = @"select Id,Number,Name,EName,Code,IsDefault,Remarks,Seq,SupportInfoTypeId,SupporInfoTypeNumber,SupportInfoTypeName,ForbidStatus
                                        from V_BD_SupportInfo where ForbidStatus=0 order by Seq,Id;";
                        activeSupportInfos = sqlConnection.Query<SupportInfoModel>(StrSql).ToList();
                        // Set only after both queries succeed; a failure in either leaves the load
                        // time unchanged, so the next call loads again.
                        supportInfoLoadTime = DateTime.Now;
                    }
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
        }

        /// <summary>
        /// 在缓存中查找辅助资料，找不到时重新读入一次再找
        /// </summary>
        /// <param name="predicate"></param>
        /// <returns></returns>
        private static SupportInfoModel FindSupportInfo(Func<SupportInfoModel, bool> predicate)
        {
            LoadSupportInfo(false);
            SupportInfoModel supportInfo = supportInfos.FirstOrDefault(predicate);
            // A miss forces one fresh load before giving up, so a newly added entry is found
            // without waiting for expiry; an Id or number that does not exist costs a reload on
            // every call.
            if (supportInfo == null)
            {
                LoadSupportInfo(true);
                supportInfo = supportInfos.FirstOrDefault(predicate);
            }
            return supportInfo;
        }

        /// <summary>
        /// 按Id取辅助资料，找不到时返回 null
        /// </summary>
        /// <param name="Id"></param>
        /// <returns></returns>
        public static SupportInfoModel GetSupportInfoById(long Id)
        {
            return FindSupportInfo(a => a.Id == Id);
        }

        /// <summary>
        /// 按辅助资料编码取辅助资料，找不到时返回 null
        /// </summary>
        /// <param name="Number">辅助资料编码，如 YSH（已收货）</param>
        /// <returns></returns>
        public static SupportInfoModel GetSupportInfoBySupportInfoNumber(string Number)
        {
            return FindSupportInfo(a => a.Number == Number);
        }

        /// <summary>
        /// 按辅助资料类别编码取该类别下未禁用的辅助资料
        /// </summary>
        /// <param name="TypeNumber">辅助资料类别编码，如 ZCGJ（国家）</param>
        /// <returns></returns>
        public static List<SupportInfoModel> GetSupportInfoByNumber(string TypeNumber)
        {
            LoadSupportInfo(false);
            // Reads only the non-disabled list and, unlike the single-item lookups, does not
            // reload on an empty result; an unknown type number yields an empty list.
            return activeSupportInfos.Where(a => a.SupporInfoTypeNumber == TypeNumber).ToList();
        }
        #endregion
    }
}
