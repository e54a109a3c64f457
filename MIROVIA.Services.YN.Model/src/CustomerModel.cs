/*
 * Carries a customer record together with the inputs that customer-facing requests send alongside
 * it. The record part covers identity, contact, company, currency, sales and rebate settings,
 * approval and lock flags, and audit fields. The request part covers the password pair, login
 * type, third-party open ids, verification ticket, keyword and paging fields. The class adds no
 * behaviour, so rules about which fields a given request must fill are outside it. Id is the only
 * property flagged as primary key.
 */
using System.Collections.Generic;

namespace MIROVIA.Services.YN.Model
{
    /// <summary>
    /// 客户（T_BD_CUSTOMER / V_BD_Customer），也用于客户登录、注册与微信授权
    /// </summary>
    public class CustomerModel
    {
        public string Token { get; set; }
        [Field(PKField = true)]
        public long? Id { get; set; }
        public string Number { get; set; }
        public string Name { get; set; }
        public string Tel { get; set; }
        public string Address { get; set; }
        public string Email { get; set; }
        public string Consignees { get; set; }
        public string WeiXinNO { get; set; }
        public string ImageUrl { get; set; }
        public string Remarks { get; set; }
        public string Company { get; set; }
        public string CompanyName { get; set; }
        public string ShortCompanyName { get; set; }
        /// <summary>
        /// CurrencyId and CurrencyName are separate properties, so nothing here keeps the name in
        /// step with the id.
        /// </summary>
        public long? CurrencyId { get; set; }
        public string CurrencyName { get; set; }
        public string SysMBOL { get; set; }
        public long? SaleerId { get; set; }
        public string SaleerName { get; set; }
        public long? SchemeId { get; set; }
        public string SchemeName { get; set; }
        public long? ReturnId { get; set; }
        public string ReturnName { get; set; }
        /// <summary>
        /// The rebate, coefficient and exchange-rate fields are nullable decimals. A missing value
        /// stays null, and code doing arithmetic with them has to decide how to treat null.
        /// </summary>
        public decimal? WeightRebate { get; set; }
        public decimal? VolumeRebate { get; set; }
        public decimal? AdditionCoefficient { get; set; }
        public decimal? OtherExchangeRMBRate { get; set; }
        public decimal? RMBExchangeOtherRate { get; set; }
        public long? AccountPeriodId { get; set; }
        public long? REFERENCEPROGRAMME { get; set; }
        public long? FORREFERRERDISCOUNT { get; set; }
        public string ISSHOWVLOUNM { get; set; }
        public string BusinessLicense { get; set; }
        public string IDNumber { get; set; }
        public string StarLabel { get; set; }
        public string Approval { get; set; }
        public string PaymentMethod { get; set; }
        public string OnlineCustomer { get; set; }
        public string Referrer { get; set; }
        public string AREACODE { get; set; }
        public string MemberNumber { get; set; }
        public string KOL { get; set; }
        public string IsAgent { get; set; }
        /// <summary>
        /// These Chinese-named properties are ordinary C# identifiers. Any name-based mapping uses
        /// these exact names as keys, separate from the English-named properties above.
        /// </summary>
        public string 身份证号 { get; set; }
        public string 公司营业执照 { get; set; }
        public string 账期 { get; set; }
        public string DomainName { get; set; }
        public string Website { get; set; }
        public string IsLock { get; set; }
        public string ForbidStatus { get; set; }
        public string ForbidderName { get; set; }
        public string Forbiddate { get; set; }
        public long? CreaterId { get; set; }
        public string CreaterName { get; set; }
        public string CreateDate { get; set; }
        public long? ModifierId { get; set; }
        public string ModiferName { get; set; }
        public string ModifyDate { get; set; }
        /// <summary>
        /// Pwd and NewPwd are two independent strings. Nothing in the class compares them or
        /// requires one when the other is set.
        /// </summary>
        public string Pwd { get; set; }
        public string NewPwd { get; set; }
        public string LoginType { get; set; }
        /// <summary>
        /// Each sign-in channel has its own id string, and one object can hold several at once.
        /// Which one a request uses is not decided here.
        /// </summary>
        public string OpenId { get; set; }
        public string APPOPENID { get; set; }
        public string PcOpenId { get; set; }
        public string UnionId { get; set; }
        public string LineOpenId { get; set; }
        public string TikTokOpenId { get; set; }
        public string ThirdpartySsoType { get; set; }
        public string ClientId { get; set; }
        public string SessionKey { get; set; }
        /// <summary>
        /// CustomerId is a string while Id is a nullable long, so the two are not interchangeable
        /// without conversion.
        /// </summary>
        public string CustomerId { get; set; }
        public string IsFirst { get; set; }
        public string IsUpdate { get; set; }
        public string publicImg { get; set; }
        public string aid { get; set; }
        public string Ticket { get; set; }
        public string Randstr { get; set; }
        public string platform { get; set; }
        public string Keywords { get; set; }
        public string FormNO { get; set; }
        /// <summary>
        /// The photo list has no initializer and is null unless assigned, so iterate it only after
        /// a null check.
        /// </summary>
        public List<CustomerPhotoModel> customerPhotoModels { get; set; }
        /// <summary>
        /// page and limit default to 0 because they are non-nullable ints.
        /// </summary>
        public int page { get; set; }
        public int limit { get; set; }
    }
}
