/*
 * A pass request for cabinets: a token, the cabinet Ids, a pass type string and an int status.
 */
using System.Collections.Generic;

namespace MIROVIA.Services.YN.Model
{
    /// <summary>
    /// 柜子报关/清关通过
    /// </summary>
    public class PassedModel
    {
        public string Token { get; set; }
        public List<long> IdCollection { get; set; }
        public string PassedType { get; set; }
        /// <summary>
        /// Status is not nullable, so it reads 0 if omitted.
        /// </summary>
        public int Status { get; set; }
    }
}
