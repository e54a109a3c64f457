/*
 * Holds one detail row of a price list as settable properties, linked to its parent list by
 * AirPriceListId and to a country by CountryId, with a weight range, price and tax rate.
 */
using System;

namespace MIROVIA.Services.YN.Model
{
    /// <summary>
    /// 空运价目表明细（T_SAL_AIRPRICELISTENTRY）
    /// </summary>
    public class AirPriceListEntryModel
    {
        [Field(PKField = true)]
        public long? Id { get; set; }
        public long? AirPriceListId { get; set; }
        public long? CountryId { get; set; }
        /// <summary>
        /// All numeric and date fields are nullable, so an unset value stays null rather than
        /// becoming 0.
        /// </summary>
        public decimal? FromWeight { get; set; }
        public decimal? EndWeight { get; set; }
        public decimal? Price { get; set; }
        public decimal? TaxRate { get; set; }
        public string FeemodelId { get; set; }
        public decimal? UnitWeight { get; set; }
        public int? IsFirstWeight { get; set; }
        public int? CreaterId { get; set; }
        public int? ModifierId { get; set; }
        public DateTime? ModifyDate { get; set; }
    }
}
