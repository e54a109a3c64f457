/*
 * Carries a channel-number batch made of a batch number, its shipping channel, an import file path
 * and the creator id. The same shape also serves mark imports.
 */
namespace MIROVIA.Services.YN.Model
{
    /// <summary>
    /// 渠道单号（T_BD_CHANNELNO）批量添加 / 导入 / 删除；也用于导入唛头
    /// </summary>
    public class ChannelNo
    {
        public string Token { get; set; }
        public string BatchNo { get; set; }
        public long ShippingChannelId { get; set; }
        public string FilePath { get; set; }
        public long CreaterId { get; set; }
    }
}
