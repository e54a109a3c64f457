/*
 * The weight result for an order: order Id, amount, charge weight and weight as strings, a
 * shipping channel Id, and fee items.
 */
using System.Collections.Generic;

namespace MIROVIA.Services.YN.Model
{
    /// <summary>
    /// 订单重量信息（回传给下单平台）
    /// </summary>
    public class OrderWeightInfo
    {
        public long? orderid { get; set; }
        /// <summary>
        /// amount and the two weights are strings, not decimals, so their number format is chosen
        /// by whoever fills them.
        /// </summary>
        public string amount { get; set; }
        public string chargeweight { get; set; }
        public string weight { get; set; }
        public long? shippingchannelid { get; set; }
        public List<Feecollection> feecollection { get; set; }
    }
}
