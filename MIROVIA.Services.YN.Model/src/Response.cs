/*
 * Wraps a reply as code, msg, data and count, with ReturnMsg filling all four at once.
 */
namespace MIROVIA.Services.YN.Model
{
    /// <summary>
    /// 通用数据接口（CurrencyController）的返回
    /// </summary>
    public class Response
    {
        public int code { get; set; }
        public string msg { get; set; }
        public object data { get; set; }
        public int count { get; set; }

        /// <summary>
        /// 写入消息、数据与条数；消息含“成功”时 code 为 0，否则为 1
        /// </summary>
        public Response ReturnMsg(string msg, object data = null, int count = 0)
        {
            this.msg = msg;
            // Every call overwrites data and count, so omitting them resets them to null and 0.
            this.data = data;
            this.count = count;
            // For example, ReturnMsg("保存成功", list, 3) gives code 0, and ReturnMsg(null) gives code
            // 1.
            this.code = msg != null && msg.Contains("成功") ? 0 : 1;
            return this;
        }
    }
}
