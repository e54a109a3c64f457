/*
 * Holds the fields of a logged-in session, including user, company, scope strings and language.
 */
using System;

namespace MIROVIA.Services.YN.Model
{
    /// <summary>
    /// 登录会话（Token 解密后的内容）
    /// </summary>
    public class UserSession
    {
        /// <summary>
        /// UserId is a non-nullable long, so an unset session reads as 0.
        /// </summary>
        public long UserId { get; set; }
        public string UserName { get; set; }
        public string LoginType { get; set; }
        /// <summary>
        /// LoginDate is a DateTime and defaults to DateTime.MinValue when never set.
        /// </summary>
        public DateTime LoginDate { get; set; }
        public string LoginCompany { get; set; }
        /// <summary>
        /// Company is a numeric id, while LoginCompany, CompanyName and AllCompany are separate
        /// strings.
        /// </summary>
        public long? Company { get; set; }
        public string CompanyName { get; set; }
        public string AllCompany { get; set; }
        public string AllCountry { get; set; }
        public string Stock { get; set; }
        public string PostName { get; set; }
        public string LanguageNumber { get; set; }
    }
}
