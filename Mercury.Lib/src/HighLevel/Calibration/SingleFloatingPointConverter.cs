/*
 * Stores values as 4-byte single-precision floats in machine byte order, widening to double on
 * read and narrowing on write, so precision beyond float is lost. Strings parse in the current
 * culture.
 */
using System;
using System.Text;

namespace Mercury.Lib.HighLevel.Calibration
{
  public class SingleFloatingPointConverter : IFloatingPointConverter
  {
    public double ConvertFromBytes(byte[] buffer, int startIndex) {
      return BitConverter.ToSingle(buffer, startIndex);
    }

    public double ConvertFromString(string value) {
      return Convert.ToSingle(value);
    }

    public byte[] ConvertToBytes(double value) {
      return BitConverter.GetBytes((float)value);
    }
  }
}
