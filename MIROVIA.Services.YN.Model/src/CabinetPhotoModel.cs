/*
 * Describes a photo or file attached to a container record. The container is given by id or inside
 * number, with an attachment type number and either one image URI or a list of them.
 */
using System.Collections.Generic;

namespace MIROVIA.Services.YN.Model
{
    /// <summary>
    /// 柜子照片 / 文件（T_BD_FILE，FFORTABLE='T_SAL_CONTAINER'）
    /// </summary>
    public class CabinetPhotoModel
    {
        public string Token { get; set; }
        public long? Id { get; set; }
        public long? ContainerId { get; set; }
        public string InsideNO { get; set; }
        public string AnnexTypeNumber { get; set; }
        public string ImageUri { get; set; }
        public List<string> ImageList { get; set; }
        public string FormNO { get; set; }
    }
}
