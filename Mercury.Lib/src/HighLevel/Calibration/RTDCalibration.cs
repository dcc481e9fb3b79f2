/*
 * Calibrates an RTD channel from a table of up to 20 (temperature, counts) points, using linear
 * interpolation between points and extending the end segments past the table. Points are loaded
 * from the 768-byte device image at offset 572, 8 bytes each, stopping at an all-0xFF slot, or
 * from a comma-separated rtd text file after six header lines. Both readers drop a point whose
 * temperature is within 1 degree of the last kept point. len counts the valid leading entries of
 * rtdarray, and calculation and writing use only those. Base reading and writing always run before
 * the table step.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;

using SharedLibs;

using Mercury.Lib.HighLevel.Calibration.Exceptions;

namespace Mercury.Lib.HighLevel.Calibration
{
  public class RTDCalibration : Calibration, ICalculateRTDTemperature
  {
    /// <summary>
    /// One table point: rtdr is the temperature returned for that point, and rtdx is the raw
    /// counts.
    /// </summary>
    protected struct RTDStruct
    {
      public float rtdr;
      public uint rtdx;
    };

    /// <summary>
    /// 572 + 20 points × 8 bytes = 732, so the table fits inside this image size.
    /// </summary>
    public const int TOTAL_LENGTH = 768;

    protected const string RTD_EXT = "rtd";

    /// <summary>
    /// Number of valid entries at the front of rtdarray, from 0 to 20.
    /// </summary>
    public int len { get; protected set; }

    protected RTDStruct[] rtdarray { get; set; }

    public RTDCalibration(IFloatingPointConverter multiplierConverter, IFloatingPointConverter coefficientsConverter)
      : base(multiplierConverter, coefficientsConverter)
    {
      // Fixed capacity of 20 points; readers stop when it is full.
      rtdarray = new RTDStruct[20];
      len = 0;
    }

    /// <summary>
    /// Copy constructor
    /// </summary>
    /// <param name="rhs"></param>
    public RTDCalibration(RTDCalibration rhs)
      : base(rhs)
    {
      // All 20 slots are copied, including ones beyond len.
      rtdarray = new RTDStruct[20];
      len = rhs.len;
      for (int i = 0; i < 20; i++) {
        rtdarray[i].rtdr = rhs.rtdarray[i].rtdr;
        rtdarray[i].rtdx = rhs.rtdarray[i].rtdx;
      }
    }

    /// <summary>
    /// Copy constructor
    /// </summary>
    /// <param name="rhs"></param>
    public RTDCalibration(RTDCalibration rhs, IFloatingPointConverter multiplierConverter, IFloatingPointConverter coefficientsConverter)
      : base(rhs)
    {
      // Same copy, but the converters are then replaced with the ones given.
      rtdarray = new RTDStruct[20];
      len = rhs.len;
      for (int i = 0; i < 20; i++) {
        rtdarray[i].rtdr = rhs.rtdarray[i].rtdr;
        rtdarray[i].rtdx = rhs.rtdarray[i].rtdx;
      }
      this.MultiplierConverter = multiplierConverter;
      this.CoefficientsConverter = coefficientsConverter;
    }

    /// <summary>
    /// Deep copy
    /// </summary>
    /// <returns></returns>
    public override CalibrationBase Clone() {
      return new RTDCalibration(this);
    }

    #region De/Serializers

    public override void Read(byte[] buffer) {
      if (buffer == null)
        throw new LoadCalibrationFailedException();

      if (buffer.Length < TOTAL_LENGTH)
        throw new LoadCalibrationFailedException();

      // base
      base.Read(buffer);

      // Read RTD specific buffer data
      try {
        // Skipped duplicate slots still use up one of the 20 loop passes, so at most 20 slots of
        // the image are examined.
        len = 0; // reset before reading
        int index = 572; // v1.x RTD base offset  
        for (int i = 0; i < rtdarray.Length; i++) {
          // check for blank lines
          if (ByteUtilities.Is0xFFBytes(buffer, index, 8)) break;
          float rtd = BitConverter.ToSingle(buffer, index);
          if (len > 0)
            if (Math.Abs(rtdarray[len - 1].rtdr - rtd) < 1.0f) { index += 8; continue; }
          rtdarray[len].rtdr = BitConverter.ToSingle(buffer, index);
          index += 4;
          rtdarray[len].rtdx = BitConverter.ToUInt32(buffer, index);
          index += 4;
          len++;
        }
      }
      catch {
        throw new LoadCalibrationFailedException();
      }
    }

    public override void Read(string filename) {
      // base
      base.Read(filename);

      FileInfo cfinfo = new FileInfo(Path.ChangeExtension(filename, CFF_EXT));

      string mf = Path.ChangeExtension(filename, RTD_EXT);
      FileInfo mfinfo = new FileInfo(mf);
      if (mfinfo != null && (!mfinfo.Exists)) {
        throw new CalibrationFileNotFoundException(mfinfo.Name, cfinfo.Name);
      }
      ReadFromRTDFile(mf);
    }

    public override void Write(string filename) {
      // base
      base.Write(filename);

      // Write to RTD file
      WriteToRTDFile(Path.ChangeExtension(filename, RTD_EXT));
    }

    /// <summary>
    /// Writes only the first len points; the slots after them stay 0xFF, which Read takes as the
    /// end. Failures are swallowed and the partly filled buffer is returned.
    /// </summary>
    public override byte[] GetBytes() {
      byte[] buffer = ByteUtilities.Create0xFFByteArray(TOTAL_LENGTH);
      try {
        // base
        byte[] bbuffer = base.GetBytes();
        Array.Copy(bbuffer, 0, buffer, 0, bbuffer.Length);

        // Build the RTD byte buffer
        int index = 572; // v1.x RTD base offset  
        for (int i = 0; i < len && i < rtdarray.Length; i++) {
          bbuffer = BitConverter.GetBytes(rtdarray[i].rtdr);
          Array.Copy(bbuffer, 0, buffer, index, 4);
          index += 4;
          bbuffer = BitConverter.GetBytes(rtdarray[i].rtdx);
          Array.Copy(bbuffer, 0, buffer, index, 4);
          index += 4;
        }
      }
      catch {
      }
      return buffer;
    }

    #endregion De/Serializers


    #region Calibration functions

    /// <summary>
    /// Expects rtdx to be ascending. With points (0, 1000) and (100, 2000), counts 1500 gives a
    /// slope of 0.1 and 50 degrees, 500 gives -50, and 2500 gives 150. No points gives NaN, and one
    /// point gives its temperature whatever the counts.
    /// </summary>
    public virtual double CalculateRTDTemperature(uint counts) {
      try {
        double y = double.NaN;

        // no calibration loaded
        if (len == 0) return double.NaN;
        // a single calibration
        if (len == 1) return rtdarray[0].rtdr;

        double m;
        uint delta;
        // Below the first point, the slope of the first two points is extended.
        if (counts < rtdarray[0].rtdx) { // less than minimum range
          m = (rtdarray[1].rtdr - rtdarray[0].rtdr) / (float)(rtdarray[1].rtdx - rtdarray[0].rtdx);
          // counts is smaller here, so the unsigned subtraction cannot wrap.
          delta = rtdarray[0].rtdx - counts;
          y = rtdarray[0].rtdr - m * delta;
        }
        else if (counts > rtdarray[len - 1].rtdx) { // greater than maximum range
          m = (rtdarray[len - 1].rtdr - rtdarray[len - 2].rtdr) / (float)(rtdarray[len - 1].rtdx - rtdarray[len - 2].rtdx);
          delta = counts - rtdarray[len - 1].rtdx;
          y = rtdarray[len - 1].rtdr + m * delta;
        }
        else { // normal calibration
          for (int i = 0; i < len; i++) {
            // Finds the segment strictly containing counts, or an exact point. If nothing matches,
            // y stays NaN.
            if (i < (len - 1) && counts > rtdarray[i].rtdx && counts < rtdarray[i + 1].rtdx) {
              m = (rtdarray[i + 1].rtdr - rtdarray[i].rtdr) / (float)(rtdarray[i + 1].rtdx - rtdarray[i].rtdx);
              delta = counts - rtdarray[i].rtdx;
              y = delta * m + rtdarray[i].rtdr;
              break;
            }
            else if (counts == rtdarray[i].rtdx) {
              y = rtdarray[i].rtdr;
              break;
            }
          }
        }

        return y;
      }
      catch {
        return double.NaN;
      }
    }

    #endregion Calibration functions


    #region Read/Write/Copy/Fill file helpers

    /// <summary>
    /// Skips the six header lines WriteToRTDFile writes, then reads "temperature,counts" lines,
    /// with temperatures in the invariant culture. It stops at end of file, at an empty line or
    /// line shorter than 2 characters, or after 20 points.
    /// </summary>
    protected virtual void ReadFromRTDFile(string filename) {
      try {
        using (FileStream fs = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
        using (StreamReader sr = new StreamReader(fs)) {
          sr.ReadLine(); // skip sn
          sr.ReadLine(); // skip date
          sr.ReadLine(); // skip type
          sr.ReadLine(); // skip rawtype
          sr.ReadLine(); // skip unit (units)
          sr.ReadLine(); // skip searchable
          len = 0; // reset before reading
          string line;
          int index = 0;
          while (index < rtdarray.Length) {
            if (string.IsNullOrEmpty(line = sr.ReadLine()))
              break;
            string[] strs = line.Split(new char[] { ',' });
            if (line.Length < 2)
              break;
            if (index > 0) {
              if (Math.Abs(Convert.ToSingle(strs[0].Trim(), CultureInfo.InvariantCulture) - rtdarray[index - 1].rtdr) < 1.0f) {
                // Steps index and len back so the increments below leave them unchanged, which
                // drops this near-duplicate point.
                index--;
                len--;
              }
              else {
                rtdarray[index].rtdr = Convert.ToSingle(strs[0].Trim(), CultureInfo.InvariantCulture);
                rtdarray[index].rtdx = Convert.ToUInt32(strs[1].Trim());
              }
            }
            else {
              rtdarray[index].rtdr = Convert.ToSingle(strs[0].Trim(), CultureInfo.InvariantCulture);
              rtdarray[index].rtdx = Convert.ToUInt32(strs[1].Trim());
            }
            index++;
            len++;
          }
        }
      }
      catch {
        throw new LoadCalibrationFromFileFailedException();
      }
    }

    /// <summary>
    /// Writes six header lines, then one "temperature,counts" line per valid point, with three
    /// decimals in the invariant culture. The date uses the current culture's month names.
    /// </summary>
    protected virtual void WriteToRTDFile(string filename) {
      try {
        using (FileStream fs = new FileStream(filename, FileMode.Create))
        using (StreamWriter sw = new StreamWriter(fs)) {
          sw.WriteLine("Serial Number:,{0}", sn);
          sw.WriteLine("Calibration Date:,{0}", date.ToString("MMM d yyyy"));
          sw.WriteLine("T,");
          sw.WriteLine("Temperature,Xt");
          sw.WriteLine("DegC,(Counts)");
          sw.WriteLine("TRUE,EC127");
          for (int i = 0; i < len && i < rtdarray.Length; i++) {
            sw.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0:#0.000},{1:#0}", rtdarray[i].rtdr, rtdarray[i].rtdx));
          }
        }
      }
      catch {
        throw new DownloadCalibrationFailedException();
      }
    }

    #endregion Read/Write/Copy/Fill file helpers

    /// <summary>
    /// Lists all 20 slots, including those beyond len.
    /// </summary>
    public override string ToString() {
      StringBuilder builder = new StringBuilder(base.ToString());
      builder.AppendFormat("rtdr :\n");
      for (int i = 0; i < rtdarray.Length; i++) {
        builder.AppendFormat("\t{0}: {1}\n", i, rtdarray[i].rtdr);
      }
      builder.AppendFormat("rtdx :\n");
      for (int i = 0; i < rtdarray.Length; i++) {
        builder.AppendFormat("\t{0}: {1}\n", i, rtdarray[i].rtdx);
      }
      return builder.ToString();
    }
  }
}
