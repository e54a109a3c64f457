using System.Collections.Generic;

namespace MIROVIA.Services.YN.Model
{
    /// <summary>
    /// 收货单视图（查询条件、列表、明细、导出共用）
    /// </summary>
    public class V_WayBillModel
    {
        public long? Id { get; set; }
        public string Number { get; set; }
        public string WaybillId { get; set; }
        public string lstNumber { get; set; }
        public string Status { get; set; }
        public string WaybillType { get; set; }
        public string WriteOffStatus { get; set; }
        public string PaymentStatus { get; set; }
        public string CustomerId { get; set; }
        public string CustomerName { get; set; }
        public string CustomerNumber { get; set; }
        public string CustNumer { get; set; }
        public string Company { get; set; }
        public long? CompanyId { get; set; }
        public long? SalerId { get; set; }
        public string Contacts { get; set; }
        public string Tel { get; set; }
        public string Address { get; set; }
        public string Marks { get; set; }
        public string BatchMarks { get; set; }
        public string InsideNO { get; set; }
        public string ExpressNo { get; set; }
        public string ExpressNoFindWillWay { get; set; }
        public string InvoiceNo { get; set; }
        public string BoxNo { get; set; }
        public long? PackagingId { get; set; }
        public string PackagingType { get; set; }
        public string GoodsName { get; set; }
        public string GoodsEnName { get; set; }
        public string GoodsModel { get; set; }
        public string Brands { get; set; }
        public string Material { get; set; }
        public string Picture { get; set; }
        public string Supplier { get; set; }
        public string CNGoodsNatureIds { get; set; }
        public string CNGoodsNatureNumber { get; set; }
        public long? IDNGoodsNatureId { get; set; }
        public string IDNGoodsNatureNumber { get; set; }
        public long? ContainerId { get; set; }
        public long? ShippingChannelId { get; set; }
        public string ShippingChannelNumber { get; set; }
        public string CargoStowageModeId { get; set; }
        public string CargoStowageModeName { get; set; }
        public string LoadingPosition { get; set; }
        public string PortName { get; set; }
        public long? StockId { get; set; }
        public string StorageLocation { get; set; }
        public long? EndStockId { get; set; }
        public string EndStockLocation { get; set; }
        public string CurrencyId { get; set; }
        public string CurrencyNumber { get; set; }
        public int? QTY { get; set; }
        public int? PCS { get; set; }
        public int? TotalQTY { get; set; }
        public decimal? Length { get; set; }
        public decimal? Width { get; set; }
        public decimal? Height { get; set; }
        public decimal? UnitVolume { get; set; }
        public decimal? UnitWeight { get; set; }
        public decimal? Volume { get; set; }
        public decimal? Weight { get; set; }
        public decimal? ChargeVolume { get; set; }
        public decimal? Price { get; set; }
        public decimal? Amount { get; set; }
        public decimal? UnitPrice { get; set; }
        public decimal? Freight { get; set; }
        public decimal? Tax { get; set; }
        public decimal? PayCharge { get; set; }
        public decimal? OtherTotalCost { get; set; }
        public decimal? TotalAmount { get; set; }
        public decimal? ActualPayment { get; set; }
        public decimal? SpecialOperationFee { get; set; }
        public decimal? DeliveryCharge { get; set; }
        public decimal? InsuranceCost { get; set; }
        public decimal? FumigationCost { get; set; }
        public decimal? CustomsClearanceFee { get; set; }
        public decimal? PackingCharge { get; set; }
        public decimal? ExtrasAmount { get; set; }
        public string StorageDate { get; set; }
        public string UnpackingDate { get; set; }
        public string LoadingDate { get; set; }
        public string DeliveryDate { get; set; }
        public string EstimatedArrivalDate { get; set; }
        public string ArrivalEndStockDate { get; set; }
        public string BegEndDate { get; set; }
        public string ShBegEndDate { get; set; }
        public string CyBegEndDate { get; set; }
        public string QsBegEndDate { get; set; }
        public long? ModifierId { get; set; }
        public string ModifyDate { get; set; }
        public string Remarks { get; set; }
        public string BillRemarks { get; set; }
        public List<WayBillVolumeModel> VolumeCollection { get; set; }
        public List<WayBillVolumeModel> CVolumeCollection { get; set; }
        public List<WayBillDeclareModel> DeclareCollection { get; set; }
        public List<WayBillExpressModel> ExpressCollection { get; set; }
        public List<WayBillContainerModel> ContainerCollection { get; set; }
        public List<WayBillExpenseDetailsModel> FeeCollection { get; set; }
        public List<WaybillPhotoModel> PhotoCollection { get; set; }
        public List<WaybillPhotoModel> SignForCollection { get; set; }
        public string SortField { get; set; }
        public string FormNO { get; set; }
        public string platform { get; set; }
        public string Keywords { get; set; }
        public string Token { get; set; }
        public int page { get; set; }
        public int limit { get; set; }
    }
}
