/*
 * Maps a company record with its full and short names, type, code and a SalerId link. Id is
 * flagged as the primary key for attribute-driven mapping.
 */
namespace MIROVIA.Services.YN.Model
{
    /// <summary>
    /// 公司（T_BD_COMPANY）
    /// </summary>
    public class CompanyInfoModel
    {
        [Field(PKField = true)]
        public long? Id { get; set; }
        public string CompanyName { get; set; }
        public string ShortName { get; set; }
        public string CompanyType { get; set; }
        public string CompanyCode { get; set; }
        public long? SalerId { get; set; }
    }
}
