/*
 * Lists operation names in Chinese that are written into the error log. Each constant's value is
 * the text that gets stored.
 */
namespace MIROVIA.Services.YN.Model
{
    /// <summary>
    /// 错误日志类型（写入错误日志的操作名）
    /// </summary>
    public class ErrorLogType
    {
        /// <summary>
        /// The entries follow an add, modify, query pattern per business object. Customer also has
        /// a delete entry.
        /// </summary>
        public const string AddLoadingChannels = "新增配载渠道";
        public const string ModifyLoadingChannels = "修改配载渠道";
        public const string QueryLoadingChannels = "查询配载渠道";
        public const string AddContainer = "新增柜子";
        public const string ModifyContainer = "修改柜子";
        public const string QueryContainer = "查询柜子";
        public const string AddCustomer = "新增客户";
        public const string ModifyCustomer = "修改客户";
        public const string DeleteCustomer = "删除客户";
        public const string QueryCustomer = "查询客户";
        public const string ModifyExpress = "修改快递";
        public const string QueryExpress = "查询快递";
        public const string AddShippingMarks = "新增唛头";
        public const string ModifyShippingMarks = "修改唛头";
        public const string QueryShippingMarks = "查询唛头";
        public const string AddWarehouse = "新增仓库";
        public const string ModifyWarehouse = "修改仓库";
        public const string QueryWarehouse = "查询仓库";
        public const string AddWayBill = "新增收货单";
        public const string ModifyWayBill = "修改收货单";
        public const string QueryWayBill = "查询收货单";
        public const string QuerySupportInfo = "查询辅助资料";
        /// <summary>
        /// The last three entries cover the shopping cart and the two payment flows rather than
        /// record maintenance.
        /// </summary>
        public const string AddShoppingCart = "加入购物车";
        public const string WxPayAPPLET = "小程序微信支付";
        public const string AliPayScan = "支付宝扫码支付";
    }
}
