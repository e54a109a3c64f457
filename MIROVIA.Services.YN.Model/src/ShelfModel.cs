/*
 * Shelf record whose Id is marked Field(PKField = true), with a location and modifier id.
 */
namespace MIROVIA.Services.YN.Model
{
    /// <summary>
    /// 货架（T_BD_SHELF）
    /// </summary>
    public class ShelfModel
    {
        [Field(PKField = true)]
        public long? Id { get; set; }
        public string Location { get; set; }
        public long? ModifierId { get; set; }
    }
}
