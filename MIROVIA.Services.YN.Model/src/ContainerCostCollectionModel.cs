/*
 * Wraps a list of container cost entries with a token so several container costs can be changed in
 * one request.
 */
using System.Collections.Generic;

namespace MIROVIA.Services.YN.Model
{
    /// <summary>
    /// 批量修改柜子成本
    /// </summary>
    public class ContainerCostCollectionModel
    {
        public string Token { get; set; }
        public List<ContainerCostModel> ContainerCostCollection { get; set; }
    }
}
