/*
 * An unclaimed express entry with its id, number and storage date string.
 */
namespace MIROVIA.Services.YN.Model
{
    /// <summary>
    /// 无主快递
    /// </summary>
    public class UnknowExpressNOModel
    {
        public long? Id { get; set; }
        public string ExpressNO { get; set; }
        public string StorageDate { get; set; }
    }
}
