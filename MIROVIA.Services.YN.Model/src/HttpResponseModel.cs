/*
 * A response envelope with a code, a message, an untyped data payload and a count.
 */
namespace MIROVIA.Services.YN.Model
{
    /// <summary>
    /// 接口返回
    /// </summary>
    public class HttpResponseModel
    {
        public int code { get; set; }
        public string msg { get; set; }
        /// <summary>
        /// data is typed object, so any payload can be attached and readers must cast it.
        /// </summary>
        public object data { get; set; }
        public int count { get; set; }
    }
}
