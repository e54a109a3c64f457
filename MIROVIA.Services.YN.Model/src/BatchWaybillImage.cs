/*
 * Pairs a picture read from a spreadsheet with the row it came from and its waybill number.
 */
using System.Drawing;

namespace MIROVIA.Services.YN.Model
{
    /// <summary>
    /// Excel 中读取的收货单图片（所在行、收货单号、图片）
    /// </summary>
    public class BatchWaybillImage
    {
        public int row { get; set; }
        public string Number { get; set; }
        public Image WaybillImage { get; set; }
    }
}
