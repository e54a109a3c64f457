/*
 * Carries a token, a list of record ids and an integer status for batch forbid or unforbid
 * requests.
 */
using System.Collections.Generic;

namespace MIROVIA.Services.YN.Model
{
    /// <summary>
    /// 禁用/反禁用
    /// </summary>
    public class ForbiddenModel
    {
        public string Token { get; set; }
        public List<long> IdCollection { get; set; }
        public int Status { get; set; }
    }
}
