/*
 * One message payload carrying both recipient identifiers, openid with templateId and ClientId,
 * plus waybill details as display strings. Only Freight is numeric. The Boby property keeps its
 * name as it stands; nothing here checks which fields are filled.
 */
namespace MIROVIA.Services.YN.Model
{
    /// <summary>
    /// 小程序订阅消息 / App 推送消息
    /// </summary>
    public class AppletMessageModel
    {
        public string Token { get; set; }
        public string openid { get; set; }
        public string templateId { get; set; }
        public string ClientId { get; set; }
        public string Title { get; set; }
        public string Boby { get; set; }
        public string OrderId { get; set; }
        public string ExpressNO { get; set; }
        public string Volume { get; set; }
        public string Weight { get; set; }
        public decimal? Freight { get; set; }
        public string Marks { get; set; }
        public string Remarks { get; set; }
        public string OperationDate { get; set; }
        public string Status { get; set; }
        public string CompanyName { get; set; }
    }
}
