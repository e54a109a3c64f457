/*
 * Carries one customer image as an id, an image address and a type string.
 */
namespace MIROVIA.Services.YN.Model
{
    /// <summary>
    /// 客户图片（T_BD_FILE，FFORTABLE='T_BD_CUSTOMER'）
    /// </summary>
    public class CustomerPhotoModel
    {
        public long? Id { get; set; }
        public string ImageUri { get; set; }
        public string Type { get; set; }
    }
}
