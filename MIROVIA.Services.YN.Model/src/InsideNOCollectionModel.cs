/*
 * A print or export request keyed by cabinet or waybill numbers. It takes a single InsideNO or
 * lists of numbers, with optional container, customer and print settings.
 */
using System.Collections.Generic;

namespace MIROVIA.Services.YN.Model
{
    /// <summary>
    /// 按柜号/运单号集合打印、导出
    /// </summary>
    public class InsideNOCollectionModel
    {
        public string Token { get; set; }
        public string InsideNO { get; set; }
        public List<string> InsideNOCollection { get; set; }
        public List<string> WayBillNumberCollection { get; set; }
        public long? ContainerId { get; set; }
        public long? CustomerId { get; set; }
        /// <summary>
        /// IsPrintExpress is a nullable int rather than a bool, so it can also be left unset.
        /// </summary>
        public int? IsPrintExpress { get; set; }
        public string Suffix { get; set; }
    }
}
