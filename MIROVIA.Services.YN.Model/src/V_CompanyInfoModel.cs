/*
 * Describes a company view row with contact, address, locale, type and audit columns. It also
 * carries FormNO and Keywords as query inputs.
 */
namespace MIROVIA.Services.YN.Model
{
    /// <summary>
    /// 公司信息视图
    /// </summary>
    public class V_CompanyInfoModel
    {
        /// <summary>
        /// Id is the only property in this class marked Field(PKField = true).
        /// </summary>
        [Field(PKField = true)]
        public long? Id { get; set; }
        public string ShortName { get; set; }
        /// <summary>
        /// CompanyType is a string, while CompanyTypeId below holds the numeric id. Both can be set
        /// independently.
        /// </summary>
        public string CompanyType { get; set; }
        public string GzhAppid { get; set; }
        public string GzhAppKey { get; set; }
        /// <summary>
        /// SalerId, SchemeId and CurrencyId are nullable ids, so null means none assigned.
        /// </summary>
        public long? SalerId { get; set; }
        public long? SchemeId { get; set; }
        public long? CurrencyId { get; set; }
        public string ISSHOWVLOUNM { get; set; }
        /// <summary>
        /// FormNO and Keywords are query inputs, not company columns.
        /// </summary>
        public string FormNO { get; set; }
        public string Keywords { get; set; }
        public string CompanyName { get; set; }
        public string CompanyEnName { get; set; }
        /// <summary>
        /// The country appears as CountryId, CountryName and CountryNumber. Nothing here keeps them
        /// consistent.
        /// </summary>
        public long? CountryId { get; set; }
        public string CountryName { get; set; }
        public string State { get; set; }
        public string City { get; set; }
        public string Street { get; set; }
        public string PostCode { get; set; }
        public string ContactName { get; set; }
        public string Phone { get; set; }
        public string QQNumber { get; set; }
        public string WechatNumber { get; set; }
        public string CountryNumber { get; set; }
        public string DomainName { get; set; }
        public string Website { get; set; }
        public long? CompanyTypeId { get; set; }
        public string CompanyCode { get; set; }
        public string Remarks { get; set; }
        /// <summary>
        /// LocaleId and LocaleName form a separate id-and-text pair.
        /// </summary>
        public long? LocaleId { get; set; }
        public string LocaleName { get; set; }
        /// <summary>
        /// The forbid, modify and create fields are all strings, including their dates, so no date
        /// parsing happens in this class.
        /// </summary>
        public string ForbidStatus { get; set; }
        public string ForbidderName { get; set; }
        public string ForbidDate { get; set; }
        public string ModiferName { get; set; }
        public string ModifyDate { get; set; }
        public string CreaterName { get; set; }
        public string CreateDate { get; set; }
        public string SalerName { get; set; }
    }
}
