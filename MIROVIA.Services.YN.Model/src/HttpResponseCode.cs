/*
 * Defines two response codes: 0 for success and 1 for failure.
 */
namespace MIROVIA.Services.YN.Model
{
    /// <summary>
    /// 接口返回码
    /// </summary>
    public class HttpResponseCode
    {
        public const int Success = 0;
        public const int Fail = 1;
    }
}
