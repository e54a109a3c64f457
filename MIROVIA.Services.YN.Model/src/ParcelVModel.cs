/*
 * A parcel dimension record: size, quantity, volume, weight, volume factor and bulk weight, with
 * search fields Keywords, BegEndDate and IdCollection.
 */
using System.Collections.Generic;

namespace MIROVIA.Services.YN.Model
{
    /// <summary>
    /// 包裹体积（T_SAL_PARCEL_V）
    /// </summary>
    public class ParcelVModel
    {
        public string Keywords { get; set; }
        public string BegEndDate { get; set; }
        [Field(PKField = true)]
        public long? Id { get; set; }
        /// <summary>
        /// IdCollection holds Ids as strings, while Id itself is a nullable long.
        /// </summary>
        public List<string> IdCollection { get; set; }
        public string ParcelNO { get; set; }
        public decimal? Length { get; set; }
        public decimal? Width { get; set; }
        public decimal? Height { get; set; }
        public int? QTY { get; set; }
        /// <summary>
        /// Volume, VolumeFactor and BulkWeight are stored as given; this class computes none of
        /// them from Length, Width and Height.
        /// </summary>
        public decimal? Volume { get; set; }
        public string Remarks { get; set; }
        public string Tag { get; set; }
        public long? StaffId { get; set; }
        public long? CreaterId { get; set; }
        public long? ModifierId { get; set; }
        public decimal? Weight { get; set; }
        /// <summary>
        /// IsFullVolume is a string flag rather than a bool.
        /// </summary>
        public string IsFullVolume { get; set; }
        public string CreateDate { get; set; }
        public decimal? VolumeFactor { get; set; }
        public decimal? BulkWeight { get; set; }
    }
}
