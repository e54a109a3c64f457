/*
 * Describes one track entry for a container or a waybill. It also carries Token and an ids string
 * for requests.
 */
namespace MIROVIA.Services.YN.Model
{
    /// <summary>
    /// 柜子/运单轨迹
    /// </summary>
    public class SupportTrackModel
    {
        /// <summary>
        /// Token and ids are request fields, not track columns.
        /// </summary>
        public string Token { get; set; }
        /// <summary>
        /// Id is the only property in this class marked Field(PKField = true).
        /// </summary>
        [Field(PKField = true)]
        public long? Id { get; set; }
        /// <summary>
        /// ContainerId and WayBillId are both nullable. Which one is set decides what the entry
        /// belongs to, and nothing here prevents both or neither.
        /// </summary>
        public long? ContainerId { get; set; }
        public string InsideNO { get; set; }
        public long? WayBillId { get; set; }
        public string Number { get; set; }
        public long? TrackId { get; set; }
        public string TrackName { get; set; }
        public string Stage { get; set; }
        public string Location { get; set; }
        public string Remarks { get; set; }
        public string CreateDate { get; set; }
        public long? CreaterId { get; set; }
        public string ids { get; set; }
    }
}
