/*
 * A shelving request: a token, the shelf number, the express records to place, and the lstDONO
 * string list.
 */
using System.Collections.Generic;

namespace MIROVIA.Services.YN.Model
{
    /// <summary>
    /// 上架（快递上架、柜子运单进仓）
    /// </summary>
    public class OnShelfModel
    {
        public string Token { get; set; }
        public string ShelfNO { get; set; }
        public List<ExpressModel> ExpressCollection { get; set; }
        public List<string> lstDONO { get; set; }
    }
}
