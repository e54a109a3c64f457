namespace MIROVIA.Services.YN.Model
{
    /// <summary>
    /// 装车 / 卸车扫描（Id 为柜子 Id；IsLoading：0 装车，1 已装，2 卸车）
    /// </summary>
    public class ContainerLoadingModel
    {
        public string Token { get; set; }
        public long? Id { get; set; }
        public long? WayBillId { get; set; }
        public string WayBillNumber { get; set; }
        public string IsLoading { get; set; }
        public string IsScan { get; set; }
    }
}
