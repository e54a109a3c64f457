/*
 * Carries both a single ImageUri and a list in ImageList, plus a Type string. ImageList is null
 * until assigned, and nothing here keeps the two in step.
 */
using System.Collections.Generic;

namespace MIROVIA.Services.YN.Model
{
    /// <summary>
    /// 收货单照片
    /// </summary>
    public class WaybillPhotoModel
    {
        public string WaybillNumber { get; set; }
        public string ImageUri { get; set; }
        public List<string> ImageList { get; set; }
        public string Type { get; set; }
        public string Remarks { get; set; }
        public string Token { get; set; }
        public long? Id { get; set; }
        public long? WaybillId { get; set; }
    }
}
