/*
 * Serves as both the filter and the result row for tracks. It carries number, name, keyword,
 * date-range and paging inputs beside the track columns.
 */
namespace MIROVIA.Services.YN.Model
{
    /// <summary>
    /// 轨迹视图（轨迹查询条件与结果）
    /// </summary>
    public class V_SupportTrackModel
    {
        public string Number { get; set; }
        public string InsideNO { get; set; }
        public string TrackName { get; set; }
        /// <summary>
        /// TrackName, TrackEnName and TrackKeywords are three separate text fields for one track.
        /// </summary>
        public string TrackEnName { get; set; }
        public string TrackKeywords { get; set; }
        public string CreateDate { get; set; }
        public string Remarks { get; set; }
        /// <summary>
        /// BegEndDate is a single string, and any split into two dates happens elsewhere.
        /// </summary>
        public string BegEndDate { get; set; }
        public string Keywords { get; set; }
        public string Token { get; set; }
        /// <summary>
        /// page and limit are non-nullable ints and default to 0 when unset.
        /// </summary>
        public int page { get; set; }
        public int limit { get; set; }
        public long? Id { get; set; }
        /// <summary>
        /// ContainerId is nullable, so a row may have no container.
        /// </summary>
        public long? ContainerId { get; set; }
        public string Marks { get; set; }
        public string Location { get; set; }
        public string TrackType { get; set; }
    }
}
