/*
 * The header of a printed packing list. It holds numbers, loading and arrival dates, invoice,
 * company names and logo, rules name, marks, storage and supply info, and its detail rows in
 * printPacklingWaybill_V.
 */
using System.Collections.Generic;

namespace MIROVIA.Services.YN.Model
{
    /// <summary>
    /// 打印装箱单（运单）
    /// </summary>
    public class PrintPacklingWaybill
    {
        public string Number { get; set; }
        public string InsideNO { get; set; }
        public string LoadingDate { get; set; }
        public string EstimatedArrivalDate { get; set; }
        public string InvoiceNo { get; set; }
        public string CompanyName { get; set; }
        public string CompanyEnName { get; set; }
        public string CompanyLogo { get; set; }
        public string RulesName { get; set; }
        /// <summary>
        /// The detail rows; the list has no initializer, so it is null until assigned.
        /// </summary>
        public List<PrintPacklingWaybill_V> printPacklingWaybill_V { get; set; }
        public string Marks { get; set; }
        public string StorageDate { get; set; }
        /// <summary>
        /// Supplier and ExpressNo also appear on each detail row.
        /// </summary>
        public string Supplier { get; set; }
        public string ExpressNo { get; set; }
    }
}
