/*
 * Stores a straight-line temperature calibration and moves it between three forms: a fixed byte
 * block, a seven-line text file with the .inc extension, and the in-memory m and b plus the
 * inherited sn, cu, tmin, tmax and date. Read(byte[]) and GetBytes walk the same field order at
 * the same offsets, and ReadFromINCFile and WriteToINCFile walk the same line order, so a change
 * on one side must be made on its pair. Read failures become LoadCalibrationFailedException or
 * LoadCalibrationFromFileFailedException, and write failures become
 * DownloadCalibrationFailedException. GetBytes swallows its failures instead.
 */
using System;

using SharedLibs;

using Mercury.Lib.HighLevel.Calibration.Exceptions;
using System.IO;

namespace Mercury.Lib.HighLevel.Calibration
{
  /// <summary>
  /// Straight-line model: temperature = m * xt + b, stored in a 76-byte block (4+4+20+20+4+4+20).
  /// </summary>
  public class TemperatureSlopeCalibration : CalibrationBase, ICalculateTemperature
  {
    public const int TOTAL_LENGTH = 76;
    protected const string INC_EXT = "inc";
    /// <summary>
    /// m and b are written with six fixed decimals, so for example 1.23456789 is stored in the text
    /// file as 1.234568.
    /// </summary>
    protected const string FLOAT_FORMAT = "#0.000000";
    /// <summary>
    /// Day first with no leading zeros; it is used for both the text file and the 20-byte date
    /// field of the block.
    /// </summary>
    protected const string DATE_FORMAT = "d/M/yyyy";

    public int len { get; protected set; }
    public double m { get; protected set; }
    public double b { get; protected set; }

    /// <summary>
    /// NaN in m or b marks "not loaded" for IsCalibrationLoaded.
    /// </summary>
    public TemperatureSlopeCalibration() : base(null, null) {
      m = double.NaN;
      b = double.NaN;
    }

    /// <summary>
    /// Copy constructor
    /// </summary>
    /// <param name="rhs"></param>
    public TemperatureSlopeCalibration(TemperatureSlopeCalibration rhs) : base(rhs) {
      m = rhs.m;
      b = rhs.b;
      len = rhs.len;
    }

    /// <summary>
    /// Deep copy
    /// </summary>
    /// <returns></returns>
    public override CalibrationBase Clone() {
      return new TemperatureSlopeCalibration(this);
    }

    #region De/Serializers

    public override void Read(byte[] buffer) {
      if (buffer == null) throw new LoadCalibrationFailedException();
      if (buffer.Length < TOTAL_LENGTH) throw new LoadCalibrationFailedException();

      try {
        int currentByte = 0;
        // A new single-precision converter is used here, as in GetBytes, so m and b each take 4
        // bytes no matter what the base holds; the constructor passes null converters to the base.
        IFloatingPointConverter converter = new SingleFloatingPointConverter();
        m = converter.ConvertFromBytes(buffer, currentByte);
        currentByte += 4;
        b = converter.ConvertFromBytes(buffer, currentByte);
        currentByte += 4;
        // Block offsets: m at 0, b at 4, sn at 8, cu at 28, tmin at 48, tmax at 52, and the date
        // string from 56 to 76.
        sn = ByteUtilities.GetString(buffer, currentByte, 20);
        currentByte += 20;
        cu = ByteUtilities.GetString(buffer, currentByte, 20);
        currentByte += 20;
        tmin = BitConverter.ToInt32(buffer, currentByte);
        currentByte += 4;
        tmax = BitConverter.ToInt32(buffer, currentByte);
        currentByte += 4;
        string dates = ByteUtilities.GetString(buffer, currentByte, 20);
        date = ConvertToDateTime(dates);
      }
      catch {
        throw new LoadCalibrationFailedException();
      }
    }

    /// <summary>
    /// Uses only the .inc file; unlike the RTD models, there is no base file.
    /// </summary>
    public override void Read(string filename) {
      string mf = Path.ChangeExtension(filename, INC_EXT);
      FileInfo mfinfo = new FileInfo(mf);
      if (mfinfo != null && (!mfinfo.Exists)) {
        throw new CalibrationFileNotFoundException(mfinfo.Name);
      }
      ReadFromINCFile(mf);
    }

    protected virtual void ReadFromINCFile(string filename) {
      try {
        IFloatingPointConverter converter = new SingleFloatingPointConverter();
        using (FileStream fs = new FileStream(filename, FileMode.Open, FileAccess.Read))
        using (StreamReader sr = new StreamReader(fs)) {
          // One value per line in this order: m, b, sn, cu, tmin, tmax, date, the same order that
          // WriteToINCFile writes.
          m = converter.ConvertFromString(sr.ReadLine());
          b = converter.ConvertFromString(sr.ReadLine());
          sn = sr.ReadLine();
          cu = sr.ReadLine();
          // Parsed as double and then truncated, so a value such as 150.7 is stored as 150.
          tmin = (int)Convert.ToDouble(sr.ReadLine());
          tmax = (int)Convert.ToDouble(sr.ReadLine());
          date = ConvertToDateTime(sr.ReadLine());
        }
      }
      catch {
        throw new LoadCalibrationFromFileFailedException();
      }
    }

    public override void Write(string filename) {
      WriteToINCFile(Path.ChangeExtension(filename, INC_EXT));
    }

    protected virtual void WriteToINCFile(string filename) {
      try {
        using (FileStream fs = new FileStream(filename, FileMode.Create))
        using (StreamWriter sw = new StreamWriter(fs)) {
          sw.WriteLine(m.ToString(FLOAT_FORMAT));
          sw.WriteLine(b.ToString(FLOAT_FORMAT));
          sw.WriteLine(sn);
          sw.WriteLine(cu);
          // tmin and tmax are written as whole numbers, so the truncating read gives back the same
          // values.
          sw.WriteLine(tmin);
          sw.WriteLine(tmax);
          sw.WriteLine(date.ToString(DATE_FORMAT));
        }
      }
      catch {
        throw new DownloadCalibrationFailedException();
      }
    }

    public override byte[] GetBytes() {
      // Bytes that are never written stay 0xFF. If a step throws, the partly filled buffer is
      // still returned.
      byte[] buffer = ByteUtilities.Create0xFFByteArray(TOTAL_LENGTH);
      try {
        var converter = new Mercury.Lib.HighLevel.Calibration.SingleFloatingPointConverter();
        int currentByte = 0;
        byte[] bbuffer;
        bbuffer = converter.ConvertToBytes(m);
        Array.Copy(bbuffer, 0, buffer, currentByte, bbuffer.Length);
        currentByte += bbuffer.Length;
        bbuffer = converter.ConvertToBytes(b);
        Array.Copy(bbuffer, 0, buffer, currentByte, bbuffer.Length);
        currentByte += bbuffer.Length;
        ByteUtilities.SetString(ref buffer, currentByte, 20, sn);
        currentByte += 20;
        ByteUtilities.SetString(ref buffer, currentByte, 20, cu);
        currentByte += 20;
        bbuffer = BitConverter.GetBytes(tmin);
        Array.Copy(bbuffer, 0, buffer, currentByte, bbuffer.Length);
        currentByte += bbuffer.Length;
        bbuffer = BitConverter.GetBytes(tmax);
        Array.Copy(bbuffer, 0, buffer, currentByte, bbuffer.Length);
        currentByte += bbuffer.Length;
        // The date is formatted again with DATE_FORMAT, so the block holds day first whatever
        // culture built the DateTime.
        ByteUtilities.SetString(ref buffer, currentByte, 20, date.ToString(DATE_FORMAT));
        currentByte += 20;
      }
      catch {
      }
      return buffer;
    }

    #endregion De/Serializers

    #region Calibration functions

    /// <summary>
    /// xp is ignored; only xt goes through the line.
    /// </summary>
    public double CalculateTemperature(double xp, double xt) {
      // Example: m = 2, b = -10 and xt = 30 give 50. A NaN in m or b gives NaN.
      return m * xt + b;
    }

    public override Boolean IsCalibrationLoaded() {
      // Both values must be numbers; one NaN, as the parameterless constructor leaves them, counts
      // as not loaded.
      return (Double.IsNaN(m) || Double.IsNaN(b)) ? false : true;
    }

    #endregion Calibration functions

  }

}
