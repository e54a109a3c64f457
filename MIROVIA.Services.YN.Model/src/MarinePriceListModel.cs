/*
 * The header of a sea-freight price list: scheme, shipping channel and method, currency, status
 * and audit fields, with its rows in EntityCollection.
 */
using System.Collections.Generic;

namespace MIROVIA.Services.YN.Model
{
    /// <summary>
    /// 海运价目表（T_SAL_MARINEPRICELIST）
    /// </summary>
    public class MarinePriceListModel
    {
        /// <summary>
        /// Id is tagged as the key field through the Field attribute.
        /// </summary>
        [Field(PKField = true)]
        public long? Id { get; set; }
        public string Name { get; set; }
        public long? SchemeId { get; set; }
        public long? ShippingChannelId { get; set; }
        public long? ShippingMethodId { get; set; }
        /// <summary>
        /// CurrencyId is a string here, while the other Ids are nullable longs.
        /// </summary>
        public string CurrencyId { get; set; }
        public long? CreaterId { get; set; }
        public long? ModifierId { get; set; }
        public string ModifyDate { get; set; }
        /// <summary>
        /// EntityCollection has no initializer, so it is null until a caller assigns a list of
        /// entry rows.
        /// </summary>
        public List<MarinePriceListEntryModel> EntityCollection { get; set; }
        public string ShippingMethodName { get; set; }
        public string ShippingChannelName { get; set; }
        public string CurrencyName { get; set; }
        public string Sysmbol { get; set; }
        public string Remarks { get; set; }
        public string ForbidStatus { get; set; }
        public string CreateDate { get; set; }
    }
}
