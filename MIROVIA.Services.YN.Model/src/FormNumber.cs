/*
 * Lists form numbers used to look up saved default query conditions. Each constant's value is the
 * same text as its own name, so renaming a constant does not change the stored key.
 */
namespace MIROVIA.Services.YN.Model
{
    /// <summary>
    /// 单据编号（T_BD_SEARCHCONDITION.FFORMNUMBER，查询默认条件用）
    /// </summary>
    public class FormNumber
    {
        public const string QueryContainer = "QueryContainer";
        public const string QueryCustomer = "QueryCustomer";
        public const string QueryDFK = "QueryDFK";
        public const string QueryExpress = "QueryExpress";
        public const string QueryPriceList = "QueryPriceList";
        public const string QueryShippingMarks = "QueryShippingMarks";
        public const string QueryWayBill = "QueryWayBill";
    }
}
