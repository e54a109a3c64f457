/*
 * Passes the express-number question for list data straight to
 * ContainerDALHelper.isListDataIncludeExpressNO and returns its answer unchanged.
 */
namespace MIROVIA.Services.YN.DAL
{
    /// <summary>
    /// 非标准需求（按登录公司区分的定制规则）
    /// </summary>
    public class NotStandardRequirementHelper
    {
        /// <summary>
        /// 清单表格是否要显示包裹快递单号（集豹展示运输服务商的规则，见 ContainerDALHelper.isListDataIncludeExpressNO）
        /// </summary>
        /// <returns></returns>
        public static bool isListDataIncludeExpressNO()
        {
            return ContainerDALHelper.isListDataIncludeExpressNO();
        }
    }
}
