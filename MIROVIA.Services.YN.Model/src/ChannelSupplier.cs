/*
 * Maps a channel supplier record. Each foreign id (supplier, print format, country, goods nature,
 * company) is paired with a display name carried alongside it, followed by forbid and
 * create/modify audit fields and search inputs.
 */
using System;

namespace MIROVIA.Services.YN.Model
{
    /// <summary>
    /// 渠道供应商（T_BD_CHANNEL_SUPPLIER / V_BD_Channel_supplier）
    /// </summary>
    public class ChannelSupplier
    {
        /// <summary>
        /// The Field attribute marks Id as the key for attribute-driven mapping; Id is nullable, so
        /// a record can exist without one.
        /// </summary>
        [Field(PKField = true)]
        public long? Id { get; set; }
        public string Number { get; set; }
        public string ChannelName { get; set; }
        public string Account { get; set; }
        public string Remark { get; set; }
        public long? SupplierId { get; set; }
        public string SupplierName { get; set; }
        public long? PrintFormatId { get; set; }
        public string PrintFormatName { get; set; }
        public long? CountryId { get; set; }
        public string CountryName { get; set; }
        public long? GoodsNatureId { get; set; }
        public string GoodsNatureName { get; set; }
        public long? CompanyId { get; set; }
        public string CompanyName { get; set; }
        /// <summary>
        /// Forbid state, forbidder and forbid date are all nullable; null means not set rather than
        /// zero.
        /// </summary>
        public int? ForbidStatus { get; set; }
        public long? ForbidderId { get; set; }
        public string ForbidderName { get; set; }
        public DateTime? ForbidDate { get; set; }
        public long? CreateId { get; set; }
        public string CreaterName { get; set; }
        public DateTime? CreateDate { get; set; }
        public long? ModifierId { get; set; }
        /// <summary>
        /// ModiferName is spelled as it stands; name-based binding or serialization uses that exact
        /// spelling.
        /// </summary>
        public string ModiferName { get; set; }
        public DateTime? ModifyDate { get; set; }
        public string Keywords { get; set; }
        public string FormNO { get; set; }
    }
}
