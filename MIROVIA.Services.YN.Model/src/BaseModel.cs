namespace MIROVIA.Services.YN.Model
{
    /// <summary>
    /// 基础查询条件（日期范围 "开始 - 结束"）
    /// </summary>
    public class BaseModel
    {
        public string BegEndDate { get; set; }
    }
}
