/*
 * The header of a sea-freight cost price list: channel, supplier, status and audit fields, with
 * its volume-band rows in EntityCollection.
 */
using System.Collections.Generic;

namespace MIROVIA.Services.YN.Model
{
    /// <summary>
    /// 海运成本价目表（T_BD_MARINECOSTPRICELIST）
    /// </summary>
    public class MarineCostPriceListModel
    {
        [Field(PKField = true)]
        public long? Id { get; set; }
        public long? ChannelId { get; set; }
        public string ChannelName { get; set; }
        public long? CreaterId { get; set; }
        public long? ModifierId { get; set; }
        public string ModifyDate { get; set; }
        /// <summary>
        /// EntityCollection is an auto-property with no initializer, so it is null until a caller
        /// assigns a list.
        /// </summary>
        public List<MarineCostPriceListEntryModel> EntityCollection { get; set; }
        public string ChannelNumber { get; set; }
        public string SupplierName { get; set; }
        public string SupplierNumber { get; set; }
        public string Remarks { get; set; }
        /// <summary>
        /// ForbidStatus and the date fields are strings, and their values are not set in this
        /// class.
        /// </summary>
        public string ForbidStatus { get; set; }
        public string CreateDate { get; set; }
    }
}
