/*
 * Holds only a nullable Id and a Name, and Id is the only property tagged with the Field
 * attribute's PKField flag.
 */
namespace MIROVIA.Services.YN.Model
{
    /// <summary>
    /// 库区（仓库容量）
    /// </summary>
    public class WarehouseCapacityModel
    {
        [Field(PKField = true)]
        public long? Id { get; set; }
        public string Name { get; set; }
    }
}
