/*
 * Groups a list of ExpressModel entries under one shipping mark number.
 */
using System.Collections.Generic;

namespace MIROVIA.Services.YN.Model
{
    /// <summary>
    /// 快递关联唛头
    /// </summary>
    public class RelExpressModel
    {
        public string ShippingMarksNO { get; set; }
        /// <summary>
        /// Stays null until a caller assigns a list.
        /// </summary>
        public List<ExpressModel> ExpressCollection { get; set; }
    }
}
