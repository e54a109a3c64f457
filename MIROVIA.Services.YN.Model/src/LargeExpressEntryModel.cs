/*
 * One entry of a large express shipment, holding only its express number.
 */
namespace MIROVIA.Services.YN.Model
{
    /// <summary>
    /// 大件快递明细
    /// </summary>
    public class LargeExpressEntryModel
    {
        public string ExpressNO { get; set; }
    }
}
