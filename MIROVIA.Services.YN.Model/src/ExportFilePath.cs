/*
 * Names export folders and Excel template files as relative paths. Callers combine them with a
 * root directory taken from configuration. Because the values are const, changing a name requires
 * rebuilding every caller. The template names must match files that actually exist under that
 * root.
 */
namespace MIROVIA.Services.YN.Model
{
    /// <summary>
    /// 导出用的文件夹与模板（相对于 ExportFilePath / ImportFilePath 配置的根目录）
    /// </summary>
    public class ExportFilePath
    {
        /// <summary>
        /// The three folder names have no separators, so they can be joined with a root path as
        /// single path segments.
        /// </summary>
        public const string ExportPath = "Export";
        public const string PeersPath = "Peers";
        public const string ShippingLabelPath = "ShippingLabel";
        /// <summary>
        /// The verbatim strings keep the backslash literal, so each template path is the Template
        /// folder plus an xlsx file name with a Windows-style separator.
        /// </summary>
        public const string AccountStatementTemplate = @"Template\AccountStatementTemplate.xlsx";
        /// <summary>
        /// The _fs and _ZY entries are separate files next to the base statement template, and each
        /// is picked by its own constant.
        /// </summary>
        public const string AccountStatementTemplate_fs = @"Template\AccountStatementTemplate_fs.xlsx";
        public const string AccountStatementTemplate_ZY = @"Template\AccountStatementTemplate_ZY.xlsx";
        public const string CabinetListTemplate = @"Template\CabinetListTemplate.xlsx";
        public const string CommercialInvoiceListTemplate = @"Template\CommercialInvoiceListTemplate.xlsx";
        public const string ContainerMasterListExportTemplate = @"Template\ContainerMasterListExportTemplate.xlsx";
        public const string CountingCabinetListTemplate = @"Template\CountingCabinetListTemplate.xlsx";
        public const string CustomerDetailsListExportTemplate = @"Template\CustomerDetailsListExportTemplate.xlsx";
        public const string CustomerMasterListExportTemplate = @"Template\CustomerMasterListExportTemplate.xlsx";
        public const string CustomerVolumeStatisticsTemplate = @"Template\CustomerVolumeStatisticsTemplate.xlsx";
        public const string CustomsDeclarationListTemplate = @"Template\CustomsDeclarationListTemplate.xlsx";
        public const string DeliveryListTemplate = @"Template\DeliveryListTemplate.xlsx";
        public const string ExportDeliveryForm = @"Template\ExportDeliveryForm.xlsx";
        public const string ExportInventoryListTemplate = @"Template\ExportInventoryListTemplate.xlsx";
        public const string ExportLoadingPosition = @"Template\ExportLoadingPosition.xlsx";
        public const string ExportReachWayBillTemplate = @"Template\ExportReachWayBillTemplate.xlsx";
        public const string ExportWaybillData = @"Template\ExportWaybillData.xlsx";
        public const string ExpressLabel = @"Template\ExpressLabel.xlsx";
        public const string HandoverListTemplate = @"Template\HandoverListTemplate.xlsx";
        public const string MasterDetailsListExportTemplate = @"Template\MasterDetailsListExportTemplate.xlsx";
        public const string MasterListExportTemplate = @"Template\MasterListExportTemplate.xlsx";
        public const string PackingListTemplate = @"Template\PackingListTemplate.xlsx";
        public const string PickingLabelTemplate = @"Template\PickingLabelTemplate.xlsx";
        public const string PrintPacklingListTemplate = @"Template\PrintPacklingListTemplate.xlsx";
        public const string RoadMapENT = @"Template\RoadMapENT.xlsx";
        public const string SendListSummaryTemplate = @"Template\SendListSummaryTemplate.xlsx";
        public const string SendListTemplate = @"Template\SendListTemplate.xlsx";
        /// <summary>
        /// The _SG variant is a distinct file from SendListTemplate; the two share no content
        /// through this class.
        /// </summary>
        public const string SendListTemplate_SG = @"Template\SendListTemplate_SG.xlsx";
        public const string UnloadingListTemplate = @"Template\UnloadingListTemplate.xlsx";
        public const string WaitShipTemplate = @"Template\WaitShipTemplate.xlsx";
        public const string WayBillPackageLabel = @"Template\WayBillPackageLabel.xlsx";
        public const string WayHYBillPackageLabel = @"Template\WayHYBillPackageLabel.xlsx";
        public const string WaybillDetailsTemplate = @"Template\WaybillDetailsTemplate.xlsx";
        /// <summary>
        /// The d-prefixed entries are further statement templates with their own file names. They
        /// are matched by exact case against the files on disk.
        /// </summary>
        public const string dAccountStatementTemplate = @"Template\dAccountStatementTemplate.xlsx";
        public const string dAccountStatementTemplate_fs = @"Template\dAccountStatementTemplate_fs.xlsx";
        public const string dAccountStatementTemplate_yc = @"Template\dAccountStatementTemplate_yc.xlsx";
    }
}
