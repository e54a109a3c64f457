/*
 * Defines two generic result shapes for the signature image endpoints. One carries a code and a
 * message. The other adds the file name as data and an access address as url. Each type argument
 * is chosen per use, so the code can be a number or text.
 */
namespace MIROVIA.Services.YN.Model.DRANEVIK
{
    /// <summary>
    /// 签收图片接口的返回（状态码、消息）
    /// </summary>
    public class ResultModel<T1, T2>
    {
        /// <summary>
        /// This is the only constructor, so every instance must be built with both values. The
        /// public setters still allow changes afterwards.
        /// </summary>
        public ResultModel(T1 code, T2 msg)
        {
            this.code = code;
            this.msg = msg;
        }

        public T1 code { get; set; }
        public T2 msg { get; set; }
    }

    /// <summary>
    /// 签收图片接口的返回（状态码、消息、文件名、访问地址）
    /// </summary>
    public class ResultModel<T1, T2, T3, T4>
    {
        /// <summary>
        /// All four values are required when the object is built, and there is no parameterless
        /// constructor.
        /// </summary>
        public ResultModel(T1 code, T2 msg, T3 data, T4 url)
        {
            this.code = code;
            this.msg = msg;
            this.data = data;
            this.url = url;
        }

        public T1 code { get; set; }
        public T2 msg { get; set; }
        public T3 data { get; set; }
        public T4 url { get; set; }
    }
}
