/*
 * Reads three appSettings entries into static fields the first time the class is used. A missing
 * key leaves its field null.
 */
using System.Configuration;

namespace MIROVIA.Services.YN.Model
{
    /// <summary>
    /// 商壹轨迹接口的身份配置（地址、合作方编码、签名密钥），取自 Web.config
    /// </summary>
    public static class SYAPIIdentityComfig
    {
        public static string Url = ConfigurationManager.AppSettings["SYTrackUrl"];
        public static string APIId = ConfigurationManager.AppSettings["SYTrackAPIId"];
        public static string api_key = ConfigurationManager.AppSettings["SYTrackApiKey"];
    }
}
