/*
 * A mark query: a token, free-text keywords and a list of mark strings.
 */
using System.Collections.Generic;

namespace MIROVIA.Services.YN.Model
{
    /// <summary>
    /// 唛头查询
    /// </summary>
    public class MarksModel
    {
        public string Token { get; set; }
        public string Keywords { get; set; }
        public List<string> Marks { get; set; }
    }
}
