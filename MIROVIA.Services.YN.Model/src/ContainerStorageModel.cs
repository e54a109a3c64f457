/*
 * Carries a container storage query or row for the overseas warehouse. It holds container and job
 * numbers, status, creation date, two carton counts, keywords and paging.
 */
namespace MIROVIA.Services.YN.Model
{
    /// <summary>
    /// 海外仓柜子堆存
    /// </summary>
    public class ContainerStorageModel
    {
        public string Token { get; set; }
        public long? Id { get; set; }
        public string InsideNO { get; set; }
        public string ExternalNO { get; set; }
        public string TitleNO { get; set; }
        public string JobNo { get; set; }
        public string Status { get; set; }
        public string CreateDate { get; set; }
        public int? CTN { get; set; }
        /// <summary>
        /// UnLoadingCTN is spelled differently from UpLoadingCTN in CabinetWaybillModel, and the
        /// two are unrelated properties.
        /// </summary>
        public int? UnLoadingCTN { get; set; }
        public string Keywords { get; set; }
        public int page { get; set; }
        public int limit { get; set; }
    }
}
