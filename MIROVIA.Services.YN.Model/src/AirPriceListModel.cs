/*
 * Header of a sales price list bound to a shipping channel, a currency and a scheme. Its detail
 * rows travel in EntityCollection as AirPriceListEntryModel items, and Id carries the primary-key
 * Field attribute. Scalars are nullable or string, so unset values stay null.
 */
using System;
using System.Collections.Generic;

namespace MIROVIA.Services.YN.Model
{
    /// <summary>
    /// 空运价目表（T_SAL_AIRPRICELIST）
    /// </summary>
    public class AirPriceListModel
    {
        [Field(PKField = true)]
        public long? Id { get; set; }
        public string Name { get; set; }
        public long? ShippingChannelId { get; set; }
        public string ChargingMode { get; set; }
        public int? FreeWeight { get; set; }
        public int? CalRadio { get; set; }
        public long? CurrencyId { get; set; }
        public string Remarks { get; set; }
        public int? ForbidStatus { get; set; }
        public long? SchemeId { get; set; }
        public long? CreaterId { get; set; }
        public DateTime? CreateDate { get; set; }
        public long? ModifierId { get; set; }
        public DateTime? ModifyDate { get; set; }
        public List<AirPriceListEntryModel> EntityCollection { get; set; }
    }
}
