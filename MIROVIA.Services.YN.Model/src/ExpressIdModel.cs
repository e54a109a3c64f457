/*
 * Wraps a list of express record ids for batch operations. The list is null until assigned.
 */
using System.Collections.Generic;

namespace MIROVIA.Services.YN.Model
{
    /// <summary>
    /// 快递Id集合
    /// </summary>
    public class ExpressIdModel
    {
        public List<long> ExpressIds { get; set; }
    }
}
