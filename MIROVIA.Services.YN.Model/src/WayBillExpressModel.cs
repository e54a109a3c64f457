/*
 * Describes a parcel linked to a waybill, joining parcel fields such as number, shelf, dimensions,
 * weight and value with customer, post station and channel details. expressPhotoModels carries the
 * parcel's photos as a nested list.
 */
using System;
using System.Collections.Generic;

namespace MIROVIA.Services.YN.Model
{
    /// <summary>
    /// 收货单关联的快递（包裹）
    /// </summary>
    public class WayBillExpressModel
    {
        public long? WayBillId { get; set; }
        public long? ExpressId { get; set; }
        public string ExpressNO { get; set; }
        public long? CustomerId { get; set; }
        public string CustomerNumber { get; set; }
        public long? GroupId { get; set; }
        public string ShelfNO { get; set; }
        public string PostStationNumber { get; set; }
        public string GoodsName { get; set; }
        public int? PCS { get; set; }
        /// <summary>
        /// Length, Width, Height, Weight and Volume are independent nullable decimals; Volume is
        /// not computed here from the three dimensions.
        /// </summary>
        public decimal? Length { get; set; }
        public decimal? Width { get; set; }
        public decimal? Height { get; set; }
        public decimal? Weight { get; set; }
        public string StorageDate { get; set; }
        public string Remarks { get; set; }
        /// <summary>
        /// Null until assigned; the class does not create an empty list.
        /// </summary>
        public List<ExpressPhotoModel> expressPhotoModels { get; set; }
        /// <summary>
        /// ModifyDate is DateTime? while StorageDate and CreateDate are strings, so the two kinds
        /// of date need different handling when they are compared.
        /// </summary>
        public DateTime? ModifyDate { get; set; }
        public int? ExpressCount { get; set; }
        public string ShippingMarksNumber { get; set; }
        public string CreateDate { get; set; }
        public long? CompanyId { get; set; }
        public string CustomerName { get; set; }
        public string CustomerCode { get; set; }
        public string Status { get; set; }
        public string ChannelNumber { get; set; }
        public string PostStationName { get; set; }
        public decimal? GoodsValue { get; set; }
        public int? QTY { get; set; }
        public long? ImageId { get; set; }
        public decimal? Volume { get; set; }
        public string BatchNumber { get; set; }
        public string ExpressCompany { get; set; }
        public int? VolumeCount { get; set; }
    }
}
