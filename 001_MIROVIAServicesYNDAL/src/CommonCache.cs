using System.Collections.Generic;
using System.Linq;
using MIROVIA.Services.YN.Model;

namespace MIROVIA.Services.YN.DAL
{
    /// <summary>
    /// 公共缓存
    /// </summary>
    public class CommonCache
    {
        private static List<SearchConditionModel> searchConditions;

        /// <summary>
        /// 按单据编号取查询条件（首次调用时从数据库读入）
        /// </summary>
        /// <param name="FormNumber"></param>
        /// <returns></returns>
        public static SearchConditionModel GetSearchConditions(string FormNumber)
        {
            if (searchConditions == null)
                searchConditions = CommonFunctionDALHelper.GetAllSearchCondition();
            return searchConditions.FirstOrDefault(a => a.FormNumber == FormNumber);
        }
    }
}
