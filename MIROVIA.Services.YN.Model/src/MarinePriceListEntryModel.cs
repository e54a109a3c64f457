/*
 * One row of a sea-freight price list, keyed to its parent list by MarinePriceListId and linked to
 * a country and a fee model.
 */
namespace MIROVIA.Services.YN.Model
{
    /// <summary>
    /// 海运价目表明细（T_SAL_MARINEPRICELISTENTRY）
    /// </summary>
    public class MarinePriceListEntryModel
    {
        public long? Id { get; set; }
        public long? MarinePriceListId { get; set; }
        public long? CountryId { get; set; }
        /// <summary>
        /// The volume fields, the price, VolumeWeight and AddRate are all nullable, so a row may
        /// omit any of them, and no range is checked here.
        /// </summary>
        public decimal? FromVolume { get; set; }
        public decimal? EndVolume { get; set; }
        public decimal? StartVolume { get; set; }
        public int? VolumeWeight { get; set; }
        public decimal? Price { get; set; }
        public long? CreaterId { get; set; }
        public long? ModifierId { get; set; }
        public string ModifyDate { get; set; }
        /// <summary>
        /// CountryName and FeeModelName sit beside their Ids as display text.
        /// </summary>
        public string CountryName { get; set; }
        public long? FeemodelId { get; set; }
        public string FeeModelName { get; set; }
        public decimal? AddRate { get; set; }
    }
}
