/*
 * One container tracking event, linked to its container by ContainerId. All of its dates,
 * including CtneDate, LoadingDate and TrackDate, are kept as strings, so ordering or comparing
 * them as dates needs parsing outside this class.
 */
namespace MIROVIA.Services.YN.Model
{
    /// <summary>
    /// 万海柜子轨迹（T_BD_WANHAITRACK）
    /// </summary>
    public class WAIHAITrack
    {
        public string ExternalNo { get; set; }
        public string CtneDate { get; set; }
        public string StatusName { get; set; }
        public string CtneDepotName { get; set; }
        public string Voyage { get; set; }
        public string VesselName { get; set; }
        public string BookNo { get; set; }
        public string LoadingDate { get; set; }
        public long? ContainerId { get; set; }
        public string TrackDate { get; set; }
        public long? Id { get; set; }
    }
}
