/*
 * Holds one photo of an express parcel, tied by tracking number, with an optional group id and
 * remarks.
 */
namespace MIROVIA.Services.YN.Model
{
    /// <summary>
    /// 快递图片
    /// </summary>
    public class ExpressPhotoModel
    {
        public string ExpressNO { get; set; }
        public string ImageUri { get; set; }
        public long? GroupId { get; set; }
        public string Remarks { get; set; }
        public long? Id { get; set; }
    }
}
