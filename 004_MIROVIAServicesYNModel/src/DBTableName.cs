namespace MIROVIA.Services.YN.Model
{
    /// <summary>
    /// 数据库表名
    /// </summary>
    public class DBTableName
    {
        public const string LoadingChannels = "T_BD_LOADINGCHANNELS";
    }
}
