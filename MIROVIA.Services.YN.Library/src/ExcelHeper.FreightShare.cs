/*
 * Splits a freight charge across waybill entries by share. CalculateFreight multiplies unit price
 * by charged volume and by the entry's fraction of the total: volume over total volume when the
 * billing method is "1", weight over total weight when it is "0". GetPercentage returns that
 * fraction alone, using the same checks.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using Aspose.Cells.Drawing;
using MIROVIA.Services.YN.Model;

namespace MIROVIA.Services.YN.Library
{
    public partial class ExcelHeper
    {
        public static decimal CalculateFreight(ContainerWayBillVolumeModel containerWayBillVolumes)
        {
            decimal Freight = 0;
            // A null or non-positive unit price or a blank billing method gives 0, as does any
            // method code other than "1" or "0".
            if (containerWayBillVolumes.UnitPrice > 0 && !string.IsNullOrWhiteSpace((containerWayBillVolumes.BillingMethod)))
            {
                decimal Proportion = 0;
                if (containerWayBillVolumes.BillingMethod == "1")
                {
                    if (containerWayBillVolumes.Volume > 0 && containerWayBillVolumes.TVolume > 0)
                    {
                        // Example: Volume 2 of TVolume 8 gives 0.25, so UnitPrice 10 and
                        // ChargeVolume 50 give 10 × 50 × 0.25 = 125.00.
                        Proportion = Convert.ToDecimal(containerWayBillVolumes.Volume / containerWayBillVolumes.TVolume);
                        Freight = Math.Round(containerWayBillVolumes.UnitPrice.Value * containerWayBillVolumes.ChargeVolume.Value * Proportion, 2);
                    }
                }
                else if (containerWayBillVolumes.BillingMethod == "0")
                {
                    if (containerWayBillVolumes.Weight > 0 && containerWayBillVolumes.TWeight > 0)
                    {
                        // Same formula as the volume branch, with weight over total weight as the
                        // share.
                        Proportion = Convert.ToDecimal(containerWayBillVolumes.Weight / containerWayBillVolumes.TWeight);
                        Freight = Math.Round(containerWayBillVolumes.UnitPrice.Value * containerWayBillVolumes.ChargeVolume.Value * Proportion, 2);
                    }
                }
            }
            return Freight;
        }

        /// <summary>
        /// Returns the unrounded share under the same checks as CalculateFreight, so a 0 here means
        /// CalculateFreight also returns 0.
        /// </summary>
        public static decimal GetPercentage(ContainerWayBillVolumeModel containerWayBillVolumes)
        {
            decimal Proportion = 0;
            if (containerWayBillVolumes.UnitPrice > 0 && !string.IsNullOrWhiteSpace(containerWayBillVolumes.BillingMethod))
            {
                if (containerWayBillVolumes.BillingMethod == "1")
                {
                    if (containerWayBillVolumes.Volume > 0 && containerWayBillVolumes.TVolume > 0)
                    {
                        Proportion = Convert.ToDecimal(containerWayBillVolumes.Volume / containerWayBillVolumes.TVolume);
                    }
                }
                else if (containerWayBillVolumes.BillingMethod == "0")
                {
                    if (containerWayBillVolumes.Weight > 0 && containerWayBillVolumes.TWeight > 0)
                    {
                        Proportion = Convert.ToDecimal(containerWayBillVolumes.Weight / containerWayBillVolumes.TWeight);
                    }
                }
            }
            return Proportion;
        }
    }
}
