/*
 * A company drop-down item: id, two names and a flag string.
 */
namespace MIROVIA.Services.YN.Model
{
    /// <summary>
    /// 登录员工可选公司（下拉）
    /// </summary>
    public class V_CompanyDropDownInfoModel
    {
        public long? Id { get; set; }
        public string CompanyName { get; set; }
        public string CompanyEnName { get; set; }
        public string FISSHOWVLOUNM { get; set; }
    }
}
