namespace MIROVIA.Services.YN.Model
{
    /// <summary>
    /// 自提地址目的地（国家 / 州 / 城市 三级树节点）
    /// </summary>
    public class DestinationModel
    {
        public string Token { get; set; }
        public long? value { get; set; }
        public string name { get; set; }
        public long? parent { get; set; }
    }
}
