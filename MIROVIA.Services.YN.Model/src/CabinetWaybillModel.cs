/*
 * Holds one container waybill row as it moves through unloading, warehouse entry, exit and
 * sign-for. It carries the consignee address, cargo counts and measures, and a goods name. It also
 * has paging fields for list queries. The status texts for these stages are gathered in
 * ContainerStatus.
 */
namespace MIROVIA.Services.YN.Model
{
    /// <summary>
    /// 柜子运单（T_SAL_CABINETWAYBILL：卸柜、进仓、出仓、签收）
    /// </summary>
    public class CabinetWaybillModel
    {
        public string Token { get; set; }
        public long? Id { get; set; }
        public string ContainerNo { get; set; }
        public string JobNo { get; set; }
        public string MarkNo { get; set; }
        public string DONO { get; set; }
        public string DONOType { get; set; }
        /// <summary>
        /// CTN and UpLoadingCTN are separate nullable counts; nothing here keeps one in step with
        /// the other.
        /// </summary>
        public int? CTN { get; set; }
        public int? UpLoadingCTN { get; set; }
        public decimal? CBM { get; set; }
        public decimal? WeightA { get; set; }
        public string Status { get; set; }
        public string ShelfNO { get; set; }
        public long? CabinetLineId { get; set; }
        public long? ContainerId { get; set; }
        public string InsideNO { get; set; }
        public string Consignee { get; set; }
        public string Phone { get; set; }
        public string Address { get; set; }
        public string PostCode { get; set; }
        public string State { get; set; }
        public string City { get; set; }
        public string GoodsName { get; set; }
        public decimal? COD { get; set; }
        /// <summary>
        /// page and limit are plain ints, so a request that omits them binds them as 0.
        /// </summary>
        public int page { get; set; }
        public int limit { get; set; }
    }
}
