/*
 * Header information for a peer company: name and logo, ship-to address and phone, a show flag,
 * and remarks.
 */
namespace MIROVIA.Services.YN.Model
{
    /// <summary>
    /// 同行（抬头公司）信息（T_BD_PEERSINFO）
    /// </summary>
    public class PeersInfoModel
    {
        public long? Id { get; set; }
        /// <summary>
        /// CustomerId is a string here, unlike the long customer Ids in the other models.
        /// </summary>
        public string CustomerId { get; set; }
        public string CompanyName { get; set; }
        public string CompanyLogo { get; set; }
        public string ShipToAddr { get; set; }
        public string ShipToTel { get; set; }
        public string IsShow { get; set; }
        public string Remarks { get; set; }
    }
}
