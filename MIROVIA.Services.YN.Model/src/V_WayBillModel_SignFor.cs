/*
 * A plain property bag for sign-for data: the signer's name, phone and date, the image name, and
 * the fields of a sign-for message. Id and SignForId are separate nullable ids, and either may be
 * null.
 */
namespace MIROVIA.Services.YN.Model
{
    /// <summary>
    /// 收货单签收信息（签收图片上传/删除、签收消息）
    /// </summary>
    public class V_WayBillModel_SignFor
    {
        /// <summary>
        /// IsPush is a non-nullable int, so an omitted value reads as 0.
        /// </summary>
        public int IsPush { get; set; }
        public string fileName { get; set; }
        public string Token { get; set; }
        public long? SignForId { get; set; }
        public long? Id { get; set; }
        public string Number { get; set; }
        public string TrackNo { get; set; }
        public string Marks { get; set; }
        public string Status { get; set; }
        public string CustomerName { get; set; }
        public string Type { get; set; }
        public string SignForName { get; set; }
        public string SignForTel { get; set; }
        public string Remarks { get; set; }
        public string SignForDate { get; set; }
        public string CreateDate { get; set; }
        public string CreaterName { get; set; }
        public string SignForImage { get; set; }
        public string Keywords { get; set; }
    }
}
