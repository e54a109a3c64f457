/*
 * Maps a postal code to its city name in three text forms.
 */
namespace MIROVIA.Services.YN.Model
{
    /// <summary>
    /// 邮编
    /// </summary>
    public class PostCodeModel
    {
        public string PostCode { get; set; }
        public string CityName { get; set; }
        public string CityThName { get; set; }
        public string CityEnName { get; set; }
    }
}
