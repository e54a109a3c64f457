/*
 * A drop-down item made of an id, a name and an alternate name.
 */
namespace MIROVIA.Services.YN.Model
{
    /// <summary>
    /// 辅助资料下拉项
    /// </summary>
    public class SupportInfoDropDownModel
    {
        public long? Id { get; set; }
        public string Name { get; set; }
        public string EName { get; set; }
    }
}
