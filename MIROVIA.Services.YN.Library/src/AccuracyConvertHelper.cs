/*
 * Rounds a nullable decimal away from zero to Accuracy decimal places by working on its text form.
 * Digits past the kept places are cut off, and if any of them is non-zero, one unit of the last
 * kept place is added with the value's sign. Null values come back as they are. Values with no
 * fractional part, or with no more than Accuracy fractional digits, also come back as they are.
 */
using System;
using System.Linq;

namespace MIROVIA.Services.YN.Library
{
    public class AccuracyConvertHelper
    {
        /// <summary>
        /// 精度转换
        /// </summary>
        /// <param name="Volume"></param>
        /// <param name="Accuracy"></param>
        /// <returns></returns>
        public static decimal? VConvert(decimal? Volume, int Accuracy)
        {
            if (!Volume.HasValue)
            {
                return Volume;
            }

            double val = 1 / Math.Pow(10, Convert.ToDouble(Accuracy));

            string strVolume = Volume.ToString();
            string[] strVolumeSplit = strVolume.Split('.');
            if (strVolumeSplit.Length > 1)
            {
                string strDecimal = strVolumeSplit[1];
                if (strDecimal.Length >= Accuracy + 1)
                {
                    string strTest = strDecimal.Substring(0, Accuracy + 1);
                    // For 1.231 with Accuracy 2, the tail "1" is non-zero, so the result is 1.23 +
                    // 0.01 = 1.24, and -1.231 gives -1.23 - 0.01 = -1.24. For 1.2300 the tail "00"
                    // is all zeros, so the value is only cut to 1.23.
                    if (strDecimal.Substring(Accuracy).All(c => c == '0'))
                    {
                        Volume = Convert.ToDecimal(strVolumeSplit[0] + "." + strTest.Substring(0, Accuracy));
                    }
                    else
                    {
                        Volume = Convert.ToDecimal(strVolumeSplit[0] + "." + strTest.Substring(0, Accuracy)) + (Volume < 0 ? -(decimal)val : (decimal)val);
                    }

                }
            }
            return Volume;
        }
    }
}
