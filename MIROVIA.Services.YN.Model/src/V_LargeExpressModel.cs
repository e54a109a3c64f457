/*
 * A large express row linking a mark number and express number to an entry id.
 */
namespace MIROVIA.Services.YN.Model
{
    /// <summary>
    /// 大件快递视图
    /// </summary>
    public class V_LargeExpressModel
    {
        /// <summary>
        /// PortId and SalerId are strings, while Id and EntryId are long?.
        /// </summary>
        public string PortId { get; set; }
        public string SalerId { get; set; }
        public long? Id { get; set; }
        public string ShippingMarksNO { get; set; }
        public long? EntryId { get; set; }
        public string ExpressNO { get; set; }
    }
}
