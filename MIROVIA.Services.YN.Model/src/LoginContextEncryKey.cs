/*
 * Holds two constant key strings, Key and ExternalKey, used for the token cipher.
 */
namespace MIROVIA.Services.YN.Model
{
    /// <summary>
    /// 登录Token的DES密钥（4个字符，Unicode编码后为8字节）
    /// </summary>
    public class LoginContextEncryKey
    {
        public const string Key = "Mv9k";
        public const string ExternalKey = "Ex7q";
    }
}
