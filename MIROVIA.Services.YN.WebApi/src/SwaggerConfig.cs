using System;

namespace MIROVIA.Services.YN.WebApi
{
    /// <summary>
    /// Swagger 配置
    /// </summary>
    public class SwaggerConfig
    {
        /// <summary>
        /// 隐藏接口,不在文档中显示
        /// </summary>
        [AttributeUsage(AttributeTargets.Method | AttributeTargets.Class)]
        public class HiddenApiAttribute : Attribute
        {
        }
    }
}
