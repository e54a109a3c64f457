/*
 * Serves both as the report query (InsideNO, CustomerName, Marks, SalerId, BegEndDate, page,
 * limit) and as a report row with quantity, volume, freight, tax and the other amounts.
 */
using System;
namespace MIROVIA.Services.YN.Model
{
    /// <summary>
    /// 收货单报表查询条件
    /// </summary>
    public class WayBillReportForm
    {
        public string InsideNO { get; set; }
        public string CustomerName { get; set; }
        public string Marks { get; set; }
        public long? SalerId { get; set; }
        /// <summary>
        /// BegEndDate is a single string, and this class neither splits it nor parses it.
        /// </summary>
        public string BegEndDate { get; set; }
        public string Token { get; set; }
        public int page { get; set; }
        public int limit { get; set; }
        public long? Id { get; set; }
        public string Number { get; set; }
        /// <summary>
        /// LoadingDate is DateTime?, whereas the query date above is a string.
        /// </summary>
        public DateTime? LoadingDate { get; set; }
        public int? QTY { get; set; }
        public decimal? Volume { get; set; }
        public string BillRemarks { get; set; }
        public string Remarks { get; set; }
        public decimal? Freight { get; set; }
        public decimal? Tax { get; set; }
        public decimal? OtherTotalCost { get; set; }
        public decimal? TotalAmount { get; set; }
        public decimal? PayCharge { get; set; }
        public decimal? SgValue { get; set; }
        public decimal? ActualDeclaredValue { get; set; }
        public decimal? CustomerConsumptionTax { get; set; }
    }
}
