/*
 * Models a waybill with its ids for company, customer, saler, stock, port, channel and line, its
 * goods and measurements, each fee component and the total, plus nested lists of parcels, volume
 * lines and three photo sets. The nested lists start as null. Request values such as Token and
 * FormNO travel in the same object.
 */
using System.Collections.Generic;

namespace MIROVIA.Services.YN.Model
{
    /// <summary>
    /// 收货单（T_SAL_WAYBILL）
    /// </summary>
    public class WayBillModel
    {
        [Field(PKField = true)]
        public long? Id { get; set; }
        public string Number { get; set; }
        /// <summary>
        /// Status is a free string. The WayBillStatus constants name values for it, but nothing
        /// here restricts it to them.
        /// </summary>
        public string Status { get; set; }
        /// <summary>
        /// Inside this class the simple name WaybillType binds to this string property, not to the
        /// WaybillType constants class, so code written here must qualify the class with its
        /// namespace to reach Express or Large.
        /// </summary>
        public string WaybillType { get; set; }
        public string PaymentStatus { get; set; }
        public long? CompanyId { get; set; }
        public long? CustomerId { get; set; }
        public long? SalerId { get; set; }
        public long? StockId { get; set; }
        public string StorageLocation { get; set; }
        public long? PortId { get; set; }
        public long? ShippingChannelId { get; set; }
        public long? CargoStowageModeId { get; set; }
        public long? SplitWaybillId { get; set; }
        public string Marks { get; set; }
        public string ExpressNO { get; set; }
        public string GoodsName { get; set; }
        public string Supplier { get; set; }
        public int? QTY { get; set; }
        public decimal? Weight { get; set; }
        public decimal? Volume { get; set; }
        public decimal? ChargeVolume { get; set; }
        public decimal? Freight { get; set; }
        public decimal? Tax { get; set; }
        public decimal? ExtrasAmount { get; set; }
        public decimal? DeliveryCharge { get; set; }
        public decimal? PackingCharge { get; set; }
        public decimal? SpecialOperationFee { get; set; }
        public decimal? PayCharge { get; set; }
        public decimal? FumigationCost { get; set; }
        public decimal? InsuranceCost { get; set; }
        public decimal? CustomsClearanceFee { get; set; }
        public decimal? PreferentialAmount { get; set; }
        /// <summary>
        /// TotalAmount sits beside Freight and each charge but is not summed from them here, so a
        /// change to any charge leaves it as it was.
        /// </summary>
        public decimal? TotalAmount { get; set; }
        public string StorageDate { get; set; }
        public long? CreaterId { get; set; }
        public string CreateDate { get; set; }
        public long? ModifierId { get; set; }
        public string ModifyDate { get; set; }
        public string Remarks { get; set; }
        public string type { get; set; }
        public List<ExpressModel> ExpressCollection { get; set; }
        public List<WayBillVolumeModel> VolumeCollection { get; set; }
        public List<WaybillPhotoModel> PhotoCollection { get; set; }
        /// <summary>
        /// SignForCollection and ReturnedPhotoCollection reuse WaybillPhotoModel, the same type as
        /// PhotoCollection. The list an item is in, along with the item's own Type string, is what
        /// tells the photo sets apart.
        /// </summary>
        public List<WaybillPhotoModel> SignForCollection { get; set; }
        public List<WaybillPhotoModel> ReturnedPhotoCollection { get; set; }
        public string FormNO { get; set; }
        public string Token { get; set; }
        public string JobNo { get; set; }
        public string PsRemarks { get; set; }
        public string Address { get; set; }
        public string Tel { get; set; }
        public string Postcode { get; set; }
        public string Consignees { get; set; }
        public string DeclareName { get; set; }
        public decimal? ConfirmVolume { get; set; }
        public decimal? SerialNumber { get; set; }
        public long? CNGoodsNatureId { get; set; }
        public long? IDNGoodsNatureId { get; set; }
        public long? PackagingTypeId { get; set; }
        public string Contacts { get; set; }
        public long? LineId { get; set; }
    }
}
