/*
 * Holds just the name of the company this service instance belongs to.
 */
namespace MIROVIA.Services.YN.Model
{
    /// <summary>
    /// 当前服务所属公司（按访问地址识别）
    /// </summary>
    public class CompanyServerModel
    {
        public string CompanyName { get; set; }
    }
}
