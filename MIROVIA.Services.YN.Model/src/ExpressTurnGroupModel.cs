/*
 * Carries the parcel id, tracking number, two group ids and a delay flag for moving a parcel
 * between groups.
 */
namespace MIROVIA.Services.YN.Model
{
    /// <summary>
    /// 快递转拼团
    /// </summary>
    public class ExpressTurnGroupModel
    {
        public long? ExpressId { get; set; }
        public string ExpressNO { get; set; }
        public long? GroupId { get; set; }
        public long? NGroupId { get; set; }
        public string IsDelay { get; set; }
    }
}
