/*
 * Groups track rows under one ContainerId. Tracks is null until it is assigned, not an empty list.
 */
using System.Collections.Generic;

namespace MIROVIA.Services.YN.Model
{
    /// <summary>
    /// 万海柜子轨迹批量写入请求
    /// </summary>
    public class WaiHaiTracks
    {
        public long? ContainerId { get; set; }
        public List<WAIHAITrack> Tracks { get; set; }
    }
}
