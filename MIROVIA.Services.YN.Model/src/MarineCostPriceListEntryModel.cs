/*
 * One volume band of a sea-freight cost price list, tied to its parent list by MarinePriceListId.
 */
namespace MIROVIA.Services.YN.Model
{
    /// <summary>
    /// 海运成本价目表明细
    /// </summary>
    public class MarineCostPriceListEntryModel
    {
        public long? Id { get; set; }
        public long? MarinePriceListId { get; set; }
        public long? CreaterId { get; set; }
        public long? ModifierId { get; set; }
        public string ModifyDate { get; set; }
        /// <summary>
        /// The three volume fields and the price are all nullable, and no range or order between
        /// them is checked here.
        /// </summary>
        public decimal? FromVolume { get; set; }
        public decimal? EndVolume { get; set; }
        public decimal? StartVolume { get; set; }
        public int? VolumeWeight { get; set; }
        public decimal? Price { get; set; }
    }
}
