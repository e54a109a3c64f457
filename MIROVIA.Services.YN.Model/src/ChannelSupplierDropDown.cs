/*
 * Supplies only a channel supplier's id and channel name for drop-down lists.
 */
namespace MIROVIA.Services.YN.Model
{
    /// <summary>
    /// 渠道供应商下拉
    /// </summary>
    public class ChannelSupplierDropDown
    {
        public long? Id { get; set; }
        public string ChannelName { get; set; }
    }
}
