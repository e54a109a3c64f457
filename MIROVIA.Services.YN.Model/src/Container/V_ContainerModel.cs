/*
 * Holds a container view used for details, packing lists and list exports. It carries numbers,
 * ports, carrier and handler names and ids, cargo mode and stowage, dates kept as text, exchange
 * rate, stocks, status and audit names. It nests the container's waybills in two V_WayBillModel
 * lists and three attachment lists built from CabinetPhotoModel. Unlike ContainerModel, it has no
 * Field key attribute, token or paging fields.
 */
using System.Collections.Generic;

namespace MIROVIA.Services.YN.Model.Container
{
    /// <summary>
    /// 柜子（批次）视图：明细、装箱单与清单导出
    /// </summary>
    public class V_ContainerModel
    {
        public long? Id { get; set; }
        public string InsideNO { get; set; }
        public string ExternalNO { get; set; }
        public string TitleNO { get; set; }
        public string BLNO { get; set; }
        public string CMHC { get; set; }
        public int? QTY { get; set; }
        public long? CompanyId { get; set; }
        public long? CargoModeId { get; set; }
        public string CargoModeNumber { get; set; }
        public long? CargoStowageModeId { get; set; }
        public long? CargoStowageModeCompanyId { get; set; }
        /// <summary>
        /// CorgoLoadingMethod keeps its spelling as it stands and matches the ContainerModel
        /// property of the same name.
        /// </summary>
        public string CorgoLoadingMethod { get; set; }
        public string CabinetTypeName { get; set; }
        public string FromPortName { get; set; }
        public string EndPortName { get; set; }
        public string ShippingCompanyName { get; set; }
        public string HandleCompanyName { get; set; }
        /// <summary>
        /// ExchangeRate is nullable, so a missing rate stays null and is not read as zero.
        /// </summary>
        public decimal? ExchangeRate { get; set; }
        /// <summary>
        /// Dates are strings, so their format is whatever the filler writes, and they sort as text
        /// rather than by date.
        /// </summary>
        public string StartDate { get; set; }
        public string LoadingDate { get; set; }
        public string ETDDate { get; set; }
        public string EstimatedArrivalDate { get; set; }
        /// <summary>
        /// Both waybill lists use V_WayBillModel; nothing here ties one to the other, and each
        /// stays null unless filled.
        /// </summary>
        public List<V_WayBillModel> WayBillCollection { get; set; }
        public List<V_WayBillModel> WayBillDetailsCollection { get; set; }
        /// <summary>
        /// The three attachment lists share CabinetPhotoModel and are told apart only by which list
        /// holds an item.
        /// </summary>
        public List<CabinetPhotoModel> PhotoCollection { get; set; }
        public List<CabinetPhotoModel> UnloadingPhotoCollection { get; set; }
        public List<CabinetPhotoModel> FileCollection { get; set; }
        public long? StockId { get; set; }
        public string StockName { get; set; }
        public string Remarks { get; set; }
        public string Status { get; set; }
        public int? ForbidStatus { get; set; }
        public string ForbidderName { get; set; }
        public string ForbidDate { get; set; }
        public string ModiferName { get; set; }
        public string ModifyDate { get; set; }
        public string CreaterName { get; set; }
        public string CreateDate { get; set; }
        /// <summary>
        /// The ids repeat the port, cabinet type, end stock, shipping and handling names above as
        /// keys; ids and names are separate properties, so one can be set without the other.
        /// </summary>
        public long? FromPortId { get; set; }
        public long? EndPortId { get; set; }
        public long? CabinetTypeId { get; set; }
        public long? EndStockId { get; set; }
        public string EndStockName { get; set; }
        public string CargoModeName { get; set; }
        public string NewTrack { get; set; }
        public string CargoStowageModeName { get; set; }
        public long? ShippingCompanyId { get; set; }
        public long? HandleCompanyId { get; set; }
    }
}
