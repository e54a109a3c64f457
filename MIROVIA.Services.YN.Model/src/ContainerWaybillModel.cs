/*
 * Maps one waybill placed in a container. It links the container, waybill, detail volume, stock,
 * shipping method, channel and stowage mode, and adds quantity, volume, weight, loading position,
 * scan and append flags and scan time.
 */
namespace MIROVIA.Services.YN.Model
{
    /// <summary>
    /// 柜子装柜收货单（T_SAL_CONTAINER_W）
    /// </summary>
    public class ContainerWaybillModel
    {
        [Field(PKField = true)]
        public long? Id { get; set; }
        public long? ContainerId { get; set; }
        public long? WayBillId { get; set; }
        public long? VolumeId { get; set; }
        public string Number { get; set; }
        public long? StockId { get; set; }
        public long? ShippingMethodId { get; set; }
        public long? ShippingChannelId { get; set; }
        public long? CargoStowageModeId { get; set; }
        /// <summary>
        /// QTY is a nullable long here, unlike the nullable int counts in the other container
        /// models.
        /// </summary>
        public long? QTY { get; set; }
        public decimal? Volume { get; set; }
        public decimal? Weight { get; set; }
        public string LoadingPosition { get; set; }
        /// <summary>
        /// IsScan and IsAppend are strings, so flag values are text; ScanDate is text as well.
        /// </summary>
        public string IsScan { get; set; }
        public string IsAppend { get; set; }
        public string ScanDate { get; set; }
    }
}
