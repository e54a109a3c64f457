/*
 * A large express record: a keyed Id, a shipping mark number, and the list of its express entries.
 */
using System.Collections.Generic;

namespace MIROVIA.Services.YN.Model
{
    /// <summary>
    /// 大件快递
    /// </summary>
    public class LargeExpressModel
    {
        /// <summary>
        /// Id carries the Field attribute with PKField set to true.
        /// </summary>
        [Field(PKField = true)]
        public long? Id { get; set; }
        public string ShippingMarksNO { get; set; }
        public List<LargeExpressEntryModel> ExpressCollection { get; set; }
    }
}
