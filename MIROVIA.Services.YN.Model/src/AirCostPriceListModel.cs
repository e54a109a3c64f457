/*
 * Header of a cost price list whose detail rows travel in EntityCollection as
 * AirCostPriceListEntryModel items. Id carries the primary-key Field attribute. Every scalar is
 * nullable or string, so a partially filled model leaves the other values null.
 */
using System;
using System.Collections.Generic;

namespace MIROVIA.Services.YN.Model
{
    /// <summary>
    /// 空运成本价目表（T_BD_AIRCOSTPRICELIST）
    /// </summary>
    public class AirCostPriceListModel
    {
        [Field(PKField = true)]
        public long? Id { get; set; }
        public long? ChannelId { get; set; }
        public string ChannelName { get; set; }
        public string ChargingMode { get; set; }
        public int? FreeWeight { get; set; }
        public int? CalRadio { get; set; }
        public string Remarks { get; set; }
        public int? ForbidStatus { get; set; }
        public long? CreaterId { get; set; }
        public DateTime? CreateDate { get; set; }
        public long? ModifierId { get; set; }
        public DateTime? ModifyDate { get; set; }
        public List<AirCostPriceListEntryModel> EntityCollection { get; set; }
    }
}
