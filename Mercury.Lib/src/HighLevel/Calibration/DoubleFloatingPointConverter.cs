/*
 * Converts coefficients as 8-byte doubles, parsing text under the current culture;
 * ReadAxialForceBytes checks for this type and then steps 8 bytes per coefficient instead of 4.
 */
using System;
using System.Text;

namespace Mercury.Lib.HighLevel.Calibration
{
    public class DoubleFloatingPointConverter : IFloatingPointConverter
    {
        public double ConvertFromBytes(byte[] buffer, int startIndex)
        {
            return BitConverter.ToDouble(buffer, startIndex);
        }

        public double ConvertFromString(string value)
        {
            return Convert.ToDouble(value);
        }

        public byte[] ConvertToBytes(double value)
        {
            return BitConverter.GetBytes(value);
        }
    }
}
