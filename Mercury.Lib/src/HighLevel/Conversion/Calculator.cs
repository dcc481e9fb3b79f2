/*
 * Turns raw tool readings into engineering values by handing them to whatever calibration object
 * is assigned to Calibration. Each calc method pattern-matches that object against one capability
 * interface and calls it. When the calibration lacks that capability or is null, the method
 * returns NaN, or 0 for count results, because type patterns never match null. Pressure results
 * can then pass through an atmospheric correction that depends on atmosphericCorrection, toolID
 * and maximumCalibrationPressure, so set those before calling calcPres or calcPres2. The helpers
 * at the end compute vibration, RTD temperature, flow and supply voltage from fixed formulas
 * without using Calibration.
 */
using System;

using Mercury.Lib.HighLevel.Calibration; // for ICalculatePressure

namespace Mercury.Lib.HighLevel.Conversion
{
    public class Calculator
    {
        /// <summary>
        /// Strategy object for all calibrated conversions. Replacing it changes which calc methods
        /// return numbers, because each method tests it for a different interface.
        /// </summary>
        public Calibration.CalibrationBase Calibration
        {
            get;
            set;

        }

        /// <summary>
        /// Turns on CompensatePressure in calcPres and calcPres2. It only takes effect when
        /// Calibration also implements IAtmosphericCorrection and toolID is one of the listed IDs.
        /// </summary>
        public bool atmosphericCorrection { get; set; }

        /// <summary>
        /// Decides whether pressure compensation applies and which CalculateVoltage formula is
        /// used.
        /// </summary>
        public byte toolID { get; set; }

        /// <summary>
        /// Used with toolID in CalculateVoltage to choose the formula.
        /// </summary>
        public byte subToolID { get; set; }

        /// <summary>
        /// Passed unchanged as the second argument of CompensatePressure.
        /// </summary>
        public double maximumCalibrationPressure { get; set; }

        /// <summary>
        /// Does Pressure Calculation.
        /// Returns NaN if there is no calibration available to calculate pressure
        /// </summary>
        /// <param name="xp"></param>
        /// <param name="xt"></param>
        /// <returns></returns>
        public double calcPres(double xp, double xt)
        {
            // Starts as NaN, so a calibration without ICalculatePressure yields NaN.
            double p = double.NaN;
            switch (Calibration)
            {
                case ICalculatePressure pc:
                    p = pc.CalculatePressure(xp, xt);
                    break;
                default:
                    break;
            }
            
            // A separate switch, because one calibration may implement both interfaces.
            // Compensation runs on the result of the first step, so a calibration with no pressure
            // interface hands NaN to CompensatePressure.
            switch(Calibration)
            {
                case IAtmosphericCorrection ac:
                    if (this.atmosphericCorrection == true)
                    {
                        // Compensation applies only for these eleven tool IDs; any other ID
                        // returns the uncompensated value.
                        if ((toolID == 3) || (toolID == 13) || (toolID == 10) || (toolID == 7) || (toolID == 11) || (toolID == 64) || (toolID == 65) || (toolID == 66) || (toolID == 67) || (toolID == 18) || (toolID == 28))
                        {
                            p = ac.CompensatePressure(p, maximumCalibrationPressure);
                            break;
                        }
                    }
                    break;
            }

            return p;
        }

        /// <summary>
        /// Same two-stage flow as calcPres, except the first stage uses ICalculatePressure2.
        /// </summary>
        public double calcPres2(double xp, double xt)
        {
            double p = double.NaN;
            switch (Calibration)
            {
                case ICalculatePressure2 pc:
                    p = pc.CalculatePressure2(xp, xt);
                    break;
                default:
                    break;
            }

            switch (Calibration)
            {
                case IAtmosphericCorrection ac:
                    if (this.atmosphericCorrection == true)
                    {
                        if ((toolID == 3) || (toolID == 13) || (toolID == 10) || (toolID == 7) || (toolID == 11) || (toolID == 64) || (toolID == 65) || (toolID == 66) || (toolID == 67) || (toolID == 18) || (toolID == 28))
                        {
                            p = ac.CompensatePressure(p, maximumCalibrationPressure);
                            break;
                        }
                    }
                    break;
            }

            return p;
        }

        /// <summary>
        /// Single stage only: no atmospheric correction is applied to burst pressure.
        /// </summary>
        public double calcBurstPres(double xbp, double xt)
        {
            switch (Calibration)
            {
                case ICalculateBurstPressure pc:
                    return pc.CalculateBurstPressure(xbp, xt);
                default:
                    return double.NaN;
            }
            
        }

        /// <summary>
        /// The count conversions use the same ICalculateBurstPressure capability as calcBurstPres.
        /// An unsupported calibration returns 0 here, because uint has no NaN.
        /// </summary>
        public uint calcAbsolutePCounts(double pval)
        {
            switch (Calibration)
            {
                case ICalculateBurstPressure pc:
                    return pc.CalculateAbsolutePressureCounts(pval);
                default:
                    return 0U;
            }
        }

        public uint calcDeltaPCounts(double pval)
        {
            switch (Calibration)
            {
                case ICalculateBurstPressure pc:
                    return pc.CalculateDeltaPressureCounts(pval);
                default:
                    return 0U;
            }
        }

        /// <summary>
        /// Converts counts back to pressure, the reverse of calcAbsolutePCounts, and returns NaN
        /// when unsupported.
        /// </summary>
        public double calcAbsoluteP(uint xbp)
        {
            switch (Calibration)
            {
                case ICalculateBurstPressure pc:
                    return pc.CalculateAbsolutePressure(xbp);
                default:
                    return double.NaN;
            }

        }

        public double calcDeltaP(uint xbp)
        {
            switch (Calibration)
            {
                case ICalculateBurstPressure pc:
                    return pc.CalculateDeltaPressure(xbp);
                default:
                    return double.NaN;
            }

        }

        /// <summary>
        ///  Does Temperature Calculation.
        ///  Returns NaN if there is no calibration available to calculate temperature
        /// </summary>
        /// <param name="xp"></param>
        /// <param name="xt"></param>
        /// <returns></returns>
        public double calcTemp(double xp, double xt)
        {
            switch (Calibration)
            {
                case ICalculateTemperature pc:
                    return pc.CalculateTemperature(xp, xt);
                default:
                    return double.NaN;
            }
            
        }

        /// <summary>
        /// Same pattern as calcTemp, using ICalculateTemperature2.
        /// </summary>
        public double calcTemp2(double xp, double xt)
        {
            switch (Calibration)
            {
                case ICalculateTemperature2 pc:
                    return pc.CalculateTemperature2(xp, xt);
                default:
                    return double.NaN;
            }

        }

        /// <summary>
        /// Does RTD Temperature Calculation.
        /// Returns NaN if there is no calibration available to calculate temperature
        /// </summary>
        /// <param name="rtd_temperature"></param>
        /// <returns></returns>
        public double calcRTDTemp(uint rtd_temperature)
        {
            switch (Calibration)
            {
                case ICalculateRTDTemperature tc:
                    return tc.CalculateRTDTemperature(rtd_temperature);
                default:
                    return double.NaN;
            }
        }


        /// <summary>
        /// Returns NaN if there is no calibration available to calculate angle
        /// </summary>
        /// <param name="rawx"></param>
        /// <param name="rawy"></param>
        /// <param name="rawz"></param>
        /// <returns></returns>
        public double calcAngle(int rawx, int rawy, int rawz)
        {
            switch (Calibration)
            {
                case ICalculateAngle ac:
                    return ac.CalculateAngle(rawx, rawy, rawz);
                default:
                    return double.NaN;
            }
        }


        /// <summary>
        /// Returns NaN if there is no calibration available to calculate rotation
        /// </summary>
        /// <param name="rawx"></param>
        /// <param name="rawy"></param>
        /// <param name="rawz"></param>
        /// <returns></returns>
        public double calcRotation(int rawx, int rawy, int rawz)
        {
            switch (Calibration)
            {
                case ICalculateRotation rc:
                    return rc.CalculateRotation(rawx, rawy, rawz);
                default:
                    return double.NaN;
            }
        }

        /// <summary>
        /// Axis 0, 1 and 2 map to X, Y and Z. Any other axis, or a calibration without
        /// ICalculateAcceleration, gives NaN.
        /// </summary>
        public double calcAccG(int axis, int counts)
        {
            switch (Calibration)
            {
                case ICalculateAcceleration acc:
                    switch (axis)
                    {
                        case 0:
                            return acc.CalculateXAcceleration(counts);
                        case 1:
                            return acc.CalculateYAcceleration(counts);
                        case 2:
                            return acc.CalculateZAcceleration(counts);
                        default:
                            return double.NaN;
                    }
                default:
                    return double.NaN;
            }
        }

  
        /// <summary>
        /// Values of the kind passed as CalculateVibration's constant argument; a smaller constant
        /// gives a larger result for the same counts.
        /// </summary>
        public const double VibrationXAxisConstant = 0.027;
        public const double VibrationYAxisConstant = 0.055;
        public const double Vibration18gConstant = .100;

        /// <summary>
        /// Scales counts to a fraction of 16777216, then multiplies by 5 / constant. For counts
        /// 8388608 with VibrationXAxisConstant this is 0.5 * 5 / 0.027, about 92.59. A constant of
        /// 0 gives infinity or NaN from double division.
        /// </summary>
        public static double CalculateVibration(double counts, double constant)
        {
            double f = counts / 16777216.0;
            return f * (5d / constant);
        }

        /// <summary>
        /// Treats counts as a proportion of the 3000-ohm reference, so counts 8388608 give 1500
        /// ohms, which the shared resistance formula then converts.
        /// </summary>
        public double CalculateRTDTemperature(double counts)
        {
            double sensor_value = counts;

            double ref_res = 3000;  // fixed reference resistor
            double res = sensor_value / 16777216.0 * ref_res;  // scale counts to resistance

            return CalculateRTDTemperatureFromResistance(res);
        }


        /// <summary>
        /// Reads counts as a 0 to 5 V reading and solves a divider against the 3000-ohm reference;
        /// counts 8388608 give 2.5 V and 3000 ohms. At counts 16777216 the divisor 5 - sensor_value
        /// is zero, so the resistance is infinite and the temperature comes out NaN.
        /// </summary>
        public static double CalculateQSITRTDTemperature(double counts)
        {
            double ref_res = 3000; // fixed reference resistor
            double sensor_value = (counts / 16777216.0 * 5.0); // convert millivoltage to voltage via division
            double res = sensor_value / (5 - sensor_value) * ref_res; // scale millivolt to resistance
            return CalculateRTDTemperatureFromResistance(res);
        }

        /// <summary>
        /// Solves a quadratic in the resistance r: u = (r/1000 - 1) * s + q^2, and temperature = q
        /// - sqrt(u). At r = 1000, u equals q^2 and the result is 0; r = 1100 gives about 25.7.
        /// Above roughly 7612 ohms u becomes negative and Math.Sqrt returns NaN.
        /// </summary>
        private static double CalculateRTDTemperatureFromResistance(double r)
        {
            double p = 1000.0;
            double q = 3383.81;
            double s = -1731601.0;
            double u = (r * s / p) - s + Math.Pow(q, 2);
            double temperature = q - Math.Sqrt(u);
            return temperature;
        }

        /// <summary>
        /// Returns revolutions per second, for example 500 counts at 100 per revolution over 2 s
        /// gives 2.5. A zero interval returns 0 instead of dividing, but a zero countsPerRevolution
        /// still yields infinity or NaN.
        /// </summary>
        public double CalculateFlow(double counts, double seconds, double countsPerRevolution)
        {
            if (seconds == 0)
                return 0d;
            return ((counts / countsPerRevolution) / seconds);
        }

        /// <summary>
        /// Note: the vcounts value (_meterx100) is typically a geopressure meter counts, but is also the flowmeter counts as well depending
        /// on the application and class calling this method. It's called _meterx100 because during the conversion, the value is
        /// divided by 100 in the power supply voltage equations.
        /// </summary>
        /// <param name="vCounts"></param>
        /// <returns></returns>
        public double CalculateVoltage(UInt16 vCounts)
        {
            // The formula depends on the tool pair. For 12/3, vCounts 16383 gives 5.0. For 7/3 the
            // result is inversely proportional to vCounts, so 0 gives positive infinity. For any
            // other pair, vCounts 1000 gives about 15.29.
            if (toolID == 12 && subToolID == 3)
            {
                return ((double)vCounts / (16384.0 - 1.0)) * 2.5 * 2.0;
            }
            else if (toolID == 7 && subToolID == 3)
            {
                return 2557.5 / (double)vCounts;
            }
            else
            {
                return ((2.5 * (double)vCounts) * 11.9) / 1945.6;
            }
        }
    }
}
