/*
 * Maps the container record and doubles as its request and query model. Besides the stored fields
 * it carries a token, search keywords, a BegEndDate text, a form number, paging, and nested
 * waybill and photo lists. Each port, stock, cabinet type, cargo mode, stowage and loading-method
 * id is paired with a display name. Id bears the Field key attribute.
 */
using System.Collections.Generic;

namespace MIROVIA.Services.YN.Model
{
    /// <summary>
    /// 柜子 / 批次（T_SAL_CONTAINER）
    /// </summary>
    public class ContainerModel
    {
        public string Token { get; set; }
        /// <summary>
        /// Id is nullable, so a record can be sent without one; the attribute marks it as the key
        /// column.
        /// </summary>
        [Field(PKField = true)]
        public long? Id { get; set; }
        public string InsideNO { get; set; }
        public string ExternalNO { get; set; }
        public string TitleNO { get; set; }
        public string BLNO { get; set; }
        /// <summary>
        /// Every date here is a string, so its format is whatever the caller sends, and it compares
        /// as text.
        /// </summary>
        public string LoadingDate { get; set; }
        public string ETDDate { get; set; }
        public string EstimatedArrivalDate { get; set; }
        public string ExpectedDeliveryDate { get; set; }
        public string ArrivalEndStockDate { get; set; }
        public int? Qty { get; set; }
        public string Status { get; set; }
        public string NewTrack { get; set; }
        public string Remarks { get; set; }
        public long? CompanyId { get; set; }
        public long? StockId { get; set; }
        public string StockName { get; set; }
        public long? EndStockId { get; set; }
        public string EndStockName { get; set; }
        public long? FromPortId { get; set; }
        public string FromPortName { get; set; }
        public long? EndPortId { get; set; }
        public string EndPortName { get; set; }
        public string EndPortNumber { get; set; }
        public long? CabinetTypeId { get; set; }
        public string CabinetTypeName { get; set; }
        public long? CargoModeId { get; set; }
        public string CargoModeName { get; set; }
        public string CargoModeNumber { get; set; }
        public long? CargoStowageModeId { get; set; }
        public string CargoStowageModeName { get; set; }
        /// <summary>
        /// CargoLoadingMethodId pairs with CorgoLoadingMethod, whose spelling stays as it stands.
        /// </summary>
        public long? CargoLoadingMethodId { get; set; }
        public string CorgoLoadingMethod { get; set; }
        public long? ShippingCompanyId { get; set; }
        public string ShippingCompanyName { get; set; }
        public long? HandleCompanyId { get; set; }
        public string HandleCompanyName { get; set; }
        public string CMHC { get; set; }
        /// <summary>
        /// FXDate through YDGDate are kept as text like the other dates.
        /// </summary>
        public string FXDate { get; set; }
        public string TDCDate { get; set; }
        public string DFDate { get; set; }
        public string YLGDate { get; set; }
        public string YDGDate { get; set; }
        /// <summary>
        /// The four day counts are nullable ints; null means no value, not zero days.
        /// </summary>
        public int? CustomsDeclarationDays { get; set; }
        public int? StorageDays { get; set; }
        public int? ShippingDays { get; set; }
        public int? CustomsClearanceDays { get; set; }
        public int? ForbidStatus { get; set; }
        public string ForbidderName { get; set; }
        /// <summary>
        /// This property is spelled Forbiddate here but ForbidDate in V_ContainerModel;
        /// case-sensitive binding treats them as different names.
        /// </summary>
        public string Forbiddate { get; set; }
        public long? CreaterId { get; set; }
        public string CreaterName { get; set; }
        public string CreateDate { get; set; }
        public long? ModifierId { get; set; }
        public string ModiferName { get; set; }
        public string ModifyDate { get; set; }
        public string Marks { get; set; }
        public string Keywords { get; set; }
        public string BegEndDate { get; set; }
        public string FormNO { get; set; }
        /// <summary>
        /// WayBillCollection holds ContainerWaybillModel rows, while V_ContainerModel uses
        /// V_WayBillModel; each list stays null unless sent.
        /// </summary>
        public List<ContainerWaybillModel> WayBillCollection { get; set; }
        public List<CabinetPhotoModel> PhotoCollection { get; set; }
        public List<CabinetPhotoModel> UnloadingPhotoCollection { get; set; }
        /// <summary>
        /// page and limit bind as 0 when omitted.
        /// </summary>
        public int page { get; set; }
        public int limit { get; set; }
    }
}
