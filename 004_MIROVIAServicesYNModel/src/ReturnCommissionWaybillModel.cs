namespace MIROVIA.Services.YN.Model
{
    /// <summary>
    /// 返佣收货单查询
    /// </summary>
    public class ReturnCommissionWaybillModel
    {
        [Field(PKField = true)]
        public long? Id { get; set; }
        public string Token { get; set; }
        public string Keywords { get; set; }
        public string ReturnCommissionStatus { get; set; }
        public decimal? ReturnCommissionAmount { get; set; }
        public decimal? RebatePrice { get; set; }
        public string CreateDate { get; set; }
        public string SysMBOL { get; set; }
    }
}
