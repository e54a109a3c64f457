/*
 * Chinese string constants naming logged operations. They cover creating and modifying, express
 * handling, customer links, photographs, warehouse entry and exit, sign-off, receivables, member
 * cards and payments.
 */
namespace MIROVIA.Services.YN.Model
{
    /// <summary>
    /// 操作日志类型（写入操作日志的操作名）
    /// </summary>
    public class OperationLogType
    {
        /// <summary>
        /// These are const strings, so their values are compiled into calling assemblies, and
        /// changing one needs those callers rebuilt.
        /// </summary>
        public const string Create = "新增";
        public const string Modify = "修改";
        public const string Batch = "批量预报";
        public const string AddExpress = "新增快递";
        public const string ModifyExpress = "修改快递";
        public const string DelExpress = "删除快递";
        public const string RejectExpress = "拒收快递";
        public const string ExpressOffShelf = "快递下架";
        public const string RelateCustomer = "关联客户";
        public const string DelCustomer = "删除客户";
        public const string ReceiptPhotograph = "拍照";
        public const string EnteredWarehouse = "进仓";
        public const string OutOfWarehouse = "出仓";
        public const string ContainerWaybillSignFor = "柜子运单签收";
        public const string SaveReceivable = "保存收款";
        public const string SaveAndReviewReceivable = "保存并审核收款";
        /// <summary>
        /// membershipCard, payment and paymentOrder use lower-case names, unlike the others, and
        /// callers must refer to them by these exact names.
        /// </summary>
        public const string membershipCard = "会员卡";
        public const string payment = "付款";
        public const string paymentOrder = "支付订单";
    }
}
