/*
 * Lists the shelf location codes to delete in one request; no token field is carried.
 */
using System.Collections.Generic;

namespace MIROVIA.Services.YN.Model
{
    /// <summary>
    /// 批量删除货架（按位置编码）
    /// </summary>
    public class BatchShelfDelete
    {
        public List<string> LocationCollection { get; set; }
    }
}
