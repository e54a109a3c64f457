namespace MIROVIA.Services.YN.Model
{
    /// <summary>
    /// Web.config appSettings 的键名
    /// </summary>
    public class ConfigKey
    {
        public const string ConnectString = "ConnectString";
    }
}
