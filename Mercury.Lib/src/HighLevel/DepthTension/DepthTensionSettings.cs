/*
 * Holds the encoder, tension, alarm and file-format settings of a depth-tension setup as public
 * fields, and compares two setups field by field. Equals first checks the alarm and shutoff
 * thresholds through alarmsEqual, where two NaN values count as equal, then compares every other
 * field with plain equality. It overloads object.Equals rather than overriding it, so == and
 * collections still compare references.
 */
using SharedLibs.Conversions; // for UnitConverter
// Library Includes
using Mercury.Lib.HighLevel.DepthTension.Exceptions;

namespace Mercury.Lib.HighLevel.DepthTension
{
    public class DepthTensionSettings
    {
        public string SerialNo;
        public double Diameter;
        public double CountsPerRevolution;
        public double WheelCorrection;
        public double DepthZeroOffset;
        /// <summary>
        /// The four fields suffixed 2 mirror the four fields above, and Equals compares each one
        /// separately.
        /// </summary>
        public double Diameter2;
        public double CountsPerRevolution2;
        public double WheelCorrection2;
        public double DepthZeroOffset2;
        public double DepthVisualOffset;
        public double MaxTension;
        public double TensionOffset;
        public double SheaveAngle;
        /// <summary>
        /// Alarm and shutoff thresholds; these are the fields compared in alarmsEqual, which lets
        /// NaN in both objects match.
        /// </summary>
        public double MinDepthAlarm;
        public double MaxDepthAlarm;
        public double DepthProximityAlarm;
        public double LowTensionAlarm;
        public double HighTensionAlarm;
        public double LowTensionShutoff;
        public double HighTensionShutoff;
        public double HighSpeedAlarm;
        public double Correction;
        public int SampleRate;
        public int FileSampleRate;
        public bool IsMetric;
        public TensionUnit TensionUnits;
        public SpeedUnit SpeedUnits;
        public bool UseInputTwo;
        public bool ReverseDepth;
        public DateFormat DFormat;
        public TimeColumn TColumn;
        public TimeUnit TUnit;
        public byte UseDepth;
        public bool SameEncoderSettings;
        public bool ReverseDepth2;

        /// <summary>
        /// A null argument returns false. SerialNo uses string value equality, so two null serials
        /// match. The other doubles use ==, so a NaN in one of them, such as Diameter, makes even
        /// identical copies unequal.
        /// </summary>
        public bool Equals(DepthTensionSettings comp)
        {
            if (comp == null)
                return false;
            if (!alarmsEqual(comp))
                return false;

            return (SerialNo == comp.SerialNo) &&
                (Diameter == comp.Diameter) &&
                (CountsPerRevolution == comp.CountsPerRevolution) &&
                (WheelCorrection == comp.WheelCorrection) &&
                (DepthZeroOffset == comp.DepthZeroOffset) &&
                (DepthVisualOffset == comp.DepthVisualOffset) &&
                (MaxTension == comp.MaxTension) &&
                (TensionOffset == comp.TensionOffset) &&
                (SheaveAngle == comp.SheaveAngle) &&
                (Correction == comp.Correction) &&
                (SampleRate == comp.SampleRate) &&
                (FileSampleRate == comp.FileSampleRate) &&
                (IsMetric == comp.IsMetric) &&
                (TensionUnits == comp.TensionUnits) &&
                (SpeedUnits == comp.SpeedUnits) &&
                (UseInputTwo == comp.UseInputTwo) &&
                (ReverseDepth == comp.ReverseDepth) &&
                (DFormat == comp.DFormat) &&
                (TColumn == comp.TColumn) &&
                (TUnit == comp.TUnit) &&
                (Diameter2 == comp.Diameter2) &&
                (CountsPerRevolution2 == comp.CountsPerRevolution2) &&
                (WheelCorrection2 == comp.WheelCorrection2) &&
                (DepthZeroOffset2 == comp.DepthZeroOffset2) &&
                (UseDepth == comp.UseDepth) &&
                (SameEncoderSettings == comp.SameEncoderSettings) &&
                (ReverseDepth2 == comp.ReverseDepth2);
        }

        /// <summary>
        /// A threshold counts as different only if the values are unequal and not both NaN, because
        /// NaN != NaN under IEEE comparison. MinDepthAlarm NaN on both sides passes, while NaN
        /// against 0 fails.
        /// </summary>
        private bool alarmsEqual(DepthTensionSettings comp)
        {
            if ((MinDepthAlarm != comp.MinDepthAlarm) &&
                !(double.IsNaN(MinDepthAlarm) && double.IsNaN(comp.MinDepthAlarm)))
                return false;
            if ((MaxDepthAlarm != comp.MaxDepthAlarm) &&
                !(double.IsNaN(MaxDepthAlarm) && double.IsNaN(comp.MaxDepthAlarm)))
                return false;
            if ((DepthProximityAlarm != comp.DepthProximityAlarm) &&
                !(double.IsNaN(DepthProximityAlarm) && double.IsNaN(comp.DepthProximityAlarm)))
                return false;
            if ((LowTensionAlarm != comp.LowTensionAlarm) &&
                !(double.IsNaN(LowTensionAlarm) && double.IsNaN(comp.LowTensionAlarm)))
                return false;
            if ((HighTensionAlarm != comp.HighTensionAlarm) &&
                !(double.IsNaN(HighTensionAlarm) && double.IsNaN(comp.HighTensionAlarm)))
                return false;
            if ((LowTensionShutoff != comp.LowTensionShutoff) &&
                !(double.IsNaN(LowTensionShutoff) && double.IsNaN(comp.LowTensionShutoff)))
                return false;
            if ((HighTensionShutoff != comp.HighTensionShutoff) &&
                !(double.IsNaN(HighTensionShutoff) && double.IsNaN(comp.HighTensionShutoff)))
                return false;
            if ((HighSpeedAlarm != comp.HighSpeedAlarm) &&
                !(double.IsNaN(HighSpeedAlarm) && double.IsNaN(comp.HighSpeedAlarm)))
                return false;
            return true;
        }
    }
}
