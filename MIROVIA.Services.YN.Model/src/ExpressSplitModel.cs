/*
 * Describes one piece produced by splitting a parcel. It keeps the source id, a tracking number,
 * the group, an image and remarks.
 */
namespace MIROVIA.Services.YN.Model
{
    /// <summary>
    /// 快递拆分
    /// </summary>
    public class ExpressSplitModel
    {
        public long? PrimaryId { get; set; }
        public string ExpressNO { get; set; }
        public long? GroupId { get; set; }
        public string ImageUri { get; set; }
        public string Remarks { get; set; }
    }
}
