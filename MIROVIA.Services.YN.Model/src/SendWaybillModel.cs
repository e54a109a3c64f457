/*
 * Collects the data for one line of a shipping list. It holds waybill numbers, addresses and the
 * consignee, declared goods, quantities, fees and per-fee symbol strings, plus a nested list of
 * declarations. All numbers are nullable and all dates are strings, so the class does no parsing,
 * formatting or arithmetic.
 */
using System.Collections.Generic;

namespace MIROVIA.Services.YN.Model
{
    /// <summary>
    /// 发货清单（按唛头的运单）
    /// </summary>
    public class SendWaybillModel
    {
        public long? Id { get; set; }
        public string Number { get; set; }
        public string InsideNO { get; set; }
        /// <summary>
        /// LoadingDate, StorageDate and CreateDate are plain strings, so their format is whatever
        /// the filling code supplies, and sorting them compares text.
        /// </summary>
        public string LoadingDate { get; set; }
        public string ShippingMarksNumber { get; set; }
        public string Address { get; set; }
        public string ShipAddress { get; set; }
        public string CompanyName { get; set; }
        public string UEN { get; set; }
        public string UENCOMPANY { get; set; }
        public string IsSeparateCustomsClearance { get; set; }
        public string CurrencyNumber { get; set; }
        public string DeclareName { get; set; }
        /// <summary>
        /// DeclareQTY, OutQTY and QTY are separate nullable counts. Null means the value was not
        /// supplied, which is distinct from zero.
        /// </summary>
        public int? DeclareQTY { get; set; }
        public int? OutQTY { get; set; }
        public int? QTY { get; set; }
        public decimal? Price { get; set; }
        public decimal? Amount { get; set; }
        /// <summary>
        /// Freight, CustomsClearanceFee, Tax and OtherFee are independent nullable decimals. Any
        /// total or rounding over them is done outside this class.
        /// </summary>
        public decimal? Freight { get; set; }
        public decimal? CustomsClearanceFee { get; set; }
        public decimal? Tax { get; set; }
        public decimal? OtherFee { get; set; }
        /// <summary>
        /// SerialNumber is typed decimal?, not an integer.
        /// </summary>
        public decimal? SerialNumber { get; set; }
        public string YFSysbol { get; set; }
        public string XFSYFSysbol { get; set; }
        public string QGFSysbol { get; set; }
        public string Remarks { get; set; }
        /// <summary>
        /// Stays null until a caller assigns a list, so readers must check it before iterating.
        /// </summary>
        public List<WayBillDeclareModel> DeclareCollection { get; set; }
        public string CustomerName { get; set; }
        public string Consignees { get; set; }
        public string ShipToContact { get; set; }
        public string ShipToTel { get; set; }
        public string Tel { get; set; }
        public string Postcode { get; set; }
        public string GoodsName { get; set; }
        public decimal? Weight { get; set; }
        public decimal? Volume { get; set; }
        public string StorageDate { get; set; }
        public string CreateDate { get; set; }
        public string SalerName { get; set; }
        public string PsRemarks { get; set; }
        public string ExpressNo { get; set; }
        public string Size { get; set; }
        public string DeclareEnName { get; set; }
        public decimal? ExtrasAmount { get; set; }
        public decimal? PayCharge { get; set; }
        public decimal? ConfirmVolume { get; set; }
        public string GoodsNatureName { get; set; }
    }
}
