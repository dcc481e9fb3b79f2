/*
 * Static numeric helpers: the median and the inclusive-range mean of double arrays, and a
 * strain-to-force conversion with fixed coefficients and a cubic temperature correction.
 */
using System;

namespace Mercury.Lib.HighLevel.Conversion
{
    public class ConversionMath
    {
        // Returns Median value of data, 
        // Note: data must be in increasing order
        public static double Median(double[] data)
        {
            if (data.Length == 0)
            {
                return double.NaN;
            }
            // An even length averages the two middle items, so {1,2,3,4} gives (2+3)/2 = 2.5. An
            // odd length takes the middle item, so {1,5,9} gives 5. An empty array gives NaN.
            int iMed = data.Length / 2;
            if (data.Length % 2 == 0)
            {
                return ((data[iMed-1] + data[iMed]) / 2);
            }
            else
            {
                return data[iMed];
            }
        }

        /// <summary>
        /// Averages data[start] through data[end] inclusive, so start 1 and end 3 divides by 3.
        /// start &gt; end returns 0, and indices outside the array throw.
        /// </summary>
        public static double Mean(double[] data, int start, int end)
        {
            if (start > end)
            {
                return 0d;
            }
            double mean = 0;
            for (int z = start; z <= end; z++)
            {
                mean += data[z];
            }
            mean /= (end - start) + 1;
            return mean;
        }

        /// <summary>
        /// Strain starts from the integer midpoint of maxStrain and minStrain; uint division
        /// truncates, so 10 and 5 give 7, and maxStrain must not be below minStrain because the
        /// difference is unsigned. A cubic temperature term is added, which is -2697.897 at
        /// temperature 0. Force then adds both pressures with fixed weights and is scaled by
        /// 0.135633166 with an offset of -1140486.024.
        /// </summary>
        internal static double ConvertToForce(double InternalPressure, double ExternalPressure, uint maxStrain, uint minStrain, uint rtd_temperature, double calibratedRTDTemp)
        {
            // Strain
            double Strain = ((maxStrain - minStrain) / 2 + minStrain) +
                        (8.396149e+06 -
                         (-0.002010025 * Math.Pow(calibratedRTDTemp, 3) + 0.269645336 * Math.Pow(calibratedRTDTemp, 2) + -137.5723868 * calibratedRTDTemp + 8.398846897e+06));
            // Force
            double Force = Strain -
                            ExternalPressure * -4.37434486215121 * 7.362791333 -
                           InternalPressure * -5.658576597;

            Force = Force * 0.135633166 + (-1140486.0240);
            return Force;
        }

        private static double calculateStrain(uint rawStrain, double calibratedRTDTemp)
        {
            return ((rawStrain) +
                     (8396149 -
                      (-0.002010025 * Math.Pow(calibratedRTDTemp, 3) + 0.269645336 * Math.Pow(calibratedRTDTemp, 2) + -137.5723868 * calibratedRTDTemp + 8398846.897)));
        }
    }
}
