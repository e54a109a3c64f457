/*
 * Describes an arrived express parcel together with the request inputs that list and edit calls
 * send. The record fields cover customer, warehouse, shelf, status and order flags, goods,
 * measurements, group and audit data. The three child lists carry volume lines, product lines and
 * photos for one parcel. Id is the only property flagged as primary key.
 */
using System.Collections.Generic;

namespace MIROVIA.Services.YN.Model
{
    /// <summary>
    /// 到货快递（T_SAL_DELIVERYEXPRESS）
    /// </summary>
    public class ExpressModel
    {
        /// <summary>
        /// These first fields are request inputs such as token, keywords, paging, form number, date
        /// range and platform, rather than parcel columns.
        /// </summary>
        public string Token { get; set; }
        public string Keywords { get; set; }
        /// <summary>
        /// page and limit are non-nullable ints and read as 0 when omitted.
        /// </summary>
        public int page { get; set; }
        public int limit { get; set; }
        public string FormNO { get; set; }
        public string BegEndDate { get; set; }
        public string platform { get; set; }
        public string ExpressNoFindWillWay { get; set; }
        [Field(PKField = true)]
        public long? Id { get; set; }
        public string ExpressNO { get; set; }
        public long? CustomerId { get; set; }
        public string CustomerName { get; set; }
        public string CustomerNumber { get; set; }
        public string Marks { get; set; }
        public string Company { get; set; }
        public long? CompanyId { get; set; }
        public long? StockId { get; set; }
        public string ShelfNO { get; set; }
        public string ShelfStatus { get; set; }
        public string Status { get; set; }
        public string IsOrder { get; set; }
        public string IsDelay { get; set; }
        /// <summary>
        /// IsForecast is a nullable int, while IsOrder and IsDelay are strings, so the flags do not
        /// share one representation.
        /// </summary>
        public int? IsForecast { get; set; }
        public string OrderNumber { get; set; }
        public string OrderStatus { get; set; }
        public string OrderType { get; set; }
        public string ExpressType { get; set; }
        public string GoodsName { get; set; }
        public decimal? Weight { get; set; }
        public decimal? Volume { get; set; }
        public int? PCS { get; set; }
        public string StorageDate { get; set; }
        public string ExpressImage { get; set; }
        public string Remarks { get; set; }
        public long? SaleerId { get; set; }
        public long? PrimaryId { get; set; }
        public string Omnipotent { get; set; }
        public long? CreaterId { get; set; }
        public long? ModifierId { get; set; }
        /// <summary>
        /// The three child lists have no initializer and stay null unless set, so check before
        /// iterating.
        /// </summary>
        public List<ExpressVModel> VolumeCollection { get; set; }
        public List<ExpressPModel> ProductCollection { get; set; }
        public List<ExpressPhotoModel> PhotoCollection { get; set; }
        /// <summary>
        /// The single set of dimensions and quantity here is separate from VolumeCollection.
        /// Nothing in this class keeps the two in agreement.
        /// </summary>
        public decimal? Length { get; set; }
        public decimal? Width { get; set; }
        public decimal? Height { get; set; }
        public int? QTY { get; set; }
        public string ImageId { get; set; }
        public string ImageUri { get; set; }
        public string ExpressCompany { get; set; }
        public long? GoodsNatureId { get; set; }
        public string GoodsNatureName { get; set; }
        public string BatchNumber { get; set; }
        public string RejectStatus { get; set; }
        public long? RelMarksUserId { get; set; }
        public string RelMarkDate { get; set; }
        public long? PackingUserId { get; set; }
        public string PackingDate { get; set; }
        public long? StuffUserId { get; set; }
        public string StuffDate { get; set; }
        public string CreateDate { get; set; }
        public string ModifyDate { get; set; }
        public string ModifyName { get; set; }
        public int? PrintCount { get; set; }
        public decimal? PaidAmount { get; set; }
        public string PutawayDate { get; set; }
        public string DeliveryDate { get; set; }
        public decimal? GoodsValue { get; set; }
        public string Supplier { get; set; }
        public decimal? CustomerVolume { get; set; }
        public string CompanyName { get; set; }
        public string PostStationName { get; set; }
        public long? GroupId { get; set; }
        public string GroupName { get; set; }
        public string IsGroup { get; set; }
        public long? WaybillID { get; set; }
        public string STOCKNAME { get; set; }
        public string ISSHOWVLOUNM { get; set; }
    }
}
