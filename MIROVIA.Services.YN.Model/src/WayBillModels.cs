/*
 * Bundles a list of waybills with one container and the customer, saler, channel and submit status
 * to apply to them in a batch, plus an export file name. wayBills and container are null until
 * set.
 */
using System.Collections.Generic;
using MIROVIA.Services.YN.Model.Container;

namespace MIROVIA.Services.YN.Model
{
    /// <summary>
    /// 收货单批量操作请求（关联客户/业务员/渠道、导出）
    /// </summary>
    public class WayBillModels
    {
        public List<WayBillModel> wayBills { get; set; }
        public V_ContainerModel container { get; set; }
        public long? CustomerId { get; set; }
        public string CustomerName { get; set; }
        public long? SalerId { get; set; }
        public string SalerName { get; set; }
        public long? ChannelId { get; set; }
        public string SubmitStatus { get; set; }
        public string ExportFileName { get; set; }
        public string FormNO { get; set; }
        public string Token { get; set; }
    }
}
