namespace MIROVIA.Services.YN.Model
{
    /// <summary>
    /// 按 Id 查询 / 操作（Id、VolumeId 为逗号分隔）
    /// </summary>
    public class BatchSearchById
    {
        public string Token { get; set; }
        public string Id { get; set; }
        public string VolumeId { get; set; }
        public string FormNO { get; set; }
    }
}
