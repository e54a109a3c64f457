/*
 * Gathers the appSettings key names the service reads. They cover the connection string, import
 * and export paths, file-storage access settings, callback and web addresses, and three sets of
 * AES and signing key names (Public, Scan, ScanAliPay) with hlb number and URL keys.
 */
namespace MIROVIA.Services.YN.Model
{
    /// <summary>
    /// Web.config appSettings 的键名
    /// </summary>
    public class ConfigKey
    {
        /// <summary>
        /// Only key names live here and the values come from the configuration file, so renaming a
        /// constant requires the matching config entry to change too.
        /// </summary>
        public const string ConnectString = "ConnectString";
        public const string ExportFilePath = "ExportFilePath";
        public const string ImportFilePath = "ImportFilePath";
        public const string OSSSrvFileVisitUrl = "OSSSrvFileVisitUrl";
        public const string ServerCallbackUrl = "ServerCallbackUrl";
        public const string WebUri = "WebUri";
        public const string accessKeyId = "accessKeyId";
        public const string accessKeySecret = "accessKeySecret";
        public const string bucketname = "bucketname";
        public const string endpoint = "endpoint";
        public const string aesKeyPublic = "aesKeyPublic";
        public const string aesKeyScan = "aesKeyScan";
        public const string aesKeyScanAliPay = "aesKeyScanAliPay";
        public const string signKeyPublic = "signKeyPublic";
        public const string signKeyScan = "signKeyScan";
        public const string signKeyScanAliPay = "signKeyScanAliPay";
        public const string hlbNumber = "hlbNumber";
        public const string hlbPublicUrl = "hlbPublicUrl";
        public const string hlbScanUrl = "hlbScanUrl";
    }
}
