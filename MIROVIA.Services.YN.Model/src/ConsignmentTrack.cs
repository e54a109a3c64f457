/*
 * Represents one tracking event with value equality over all seven string fields. Because of this,
 * events with identical fields count as duplicates in hash-based sets, dictionaries or Distinct.
 */
namespace MIROVIA.Services.YN.Model
{
    /// <summary>
    /// LineClear 轨迹事件（T_BD_LINECLEARTRACK）；按全部字段比较相等
    /// </summary>
    public class ConsignmentTrack
    {
        public string DOCKNO { get; set; }
        public string ACTIVITY { get; set; }
        public string EVENTDATE { get; set; }
        public string EVENTTIME { get; set; }
        public string NEXT_LOCATION { get; set; }
        public string TRACKING_CODE { get; set; }
        public string TRANSIT_LOCATION { get; set; }

        public override bool Equals(object obj)
        {
            // as yields null for null or any other type, so Equals returns false instead of
            // throwing.
            ConsignmentTrack other = obj as ConsignmentTrack;
            if (other == null) return false;
            return DOCKNO == other.DOCKNO && ACTIVITY == other.ACTIVITY && EVENTDATE == other.EVENTDATE
                && EVENTTIME == other.EVENTTIME && NEXT_LOCATION == other.NEXT_LOCATION
                && TRACKING_CODE == other.TRACKING_CODE && TRANSIT_LOCATION == other.TRANSIT_LOCATION;
        }

        public override int GetHashCode()
        {
            // Joins the fields with '|' so equal objects build the same text and the hash agrees
            // with Equals. The separator keeps ("ab","c") and ("a","bc") from producing the same
            // text. Null fields join as empty text. String hash codes may differ between
            // processes, so the result must not be stored.
            return (DOCKNO + "|" + ACTIVITY + "|" + EVENTDATE + "|" + EVENTTIME + "|" + NEXT_LOCATION
                + "|" + TRACKING_CODE + "|" + TRANSIT_LOCATION).GetHashCode();
        }
    }
}
