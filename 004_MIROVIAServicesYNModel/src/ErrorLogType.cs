namespace MIROVIA.Services.YN.Model
{
    /// <summary>
    /// 错误日志类型（写入错误日志的操作名）
    /// </summary>
    public class ErrorLogType
    {
        public const string AddLoadingChannels = "新增配载渠道";
        public const string ModifyLoadingChannels = "修改配载渠道";
        public const string QueryLoadingChannels = "查询配载渠道";
    }
}
