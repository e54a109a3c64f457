namespace MIROVIA.Services.YN.Model
{
    /// <summary>
    /// 微信 jsapi_ticket
    /// </summary>
    public class Ticket
    {
        public string ticket { get; set; }
    }
}
