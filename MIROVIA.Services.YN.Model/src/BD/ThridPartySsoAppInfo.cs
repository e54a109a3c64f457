/*
 * Per-application sign-in settings: an identifier and secret, callback URIs for H5 and web, and
 * authorize, token and verify endpoints. Type and State are plain strings, and no field carries
 * the primary-key attribute.
 */
namespace MIROVIA.Services.YN.Model.BD
{
    /// <summary>
    /// 第三方登录应用信息（T_BD_THRIDPARTYSSOAPPINFO）
    /// </summary>
    public class ThridPartySsoAppInfo
    {
        public string Type { get; set; }
        public long? Id { get; set; }
        public string DomainName { get; set; }
        public string AppId { get; set; }
        public string AppSecret { get; set; }
        public string CallbackUriH5 { get; set; }
        public string CallbackUriWeb { get; set; }
        public string AuthorizeUri { get; set; }
        public string TokenUri { get; set; }
        public string VerifyUri { get; set; }
        public string State { get; set; }
    }
}
