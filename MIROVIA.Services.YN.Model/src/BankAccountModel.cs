/*
 * Bank account record that mixes stored columns with display and filter values such as
 * CurrencyName, NCompanyName, Ids and Keywords. Id carries the primary-key Field attribute.
 * CompanyId is a string, unlike the numeric CurrencyId, and all values stay null when unset.
 */
using System;

namespace MIROVIA.Services.YN.Model
{
    /// <summary>
    /// 银行账户（T_BD_BANKACCOUNT / V_BD_BankAccount）
    /// </summary>
    public class BankAccountModel
    {
        [Field(PKField = true)]
        public long? Id { get; set; }
        public string BankName { get; set; }
        public string BankDescribe { get; set; }
        public string BankImage { get; set; }
        public int? Seq { get; set; }
        public string CustomerShow { get; set; }
        public long? CurrencyId { get; set; }
        public string CurrencyName { get; set; }
        public decimal? Balance { get; set; }
        public DateTime? CreateDate { get; set; }
        public string NCompany { get; set; }
        public string NCompanyName { get; set; }
        public string CompanyId { get; set; }
        public string CompanyType { get; set; }
        public string Ids { get; set; }
        public string Keywords { get; set; }
    }
}
