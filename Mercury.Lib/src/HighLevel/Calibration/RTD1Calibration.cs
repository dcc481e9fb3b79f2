/*
 * Calibrates an RTD channel with a cubic polynomial. Counts are first turned into a resistance,
 * then run through K1..K4, scaled by m and shifted by b. The same values round-trip through three
 * forms: the 640-byte device image, with the base part first and this block at offset 572; a
 * one-value-per-line text file with the rtd1 extension, beside the base calibration file; and a
 * readable text dump. Version 2 adds ROffset, which is added to the resistance and is stored after
 * the other values only when the version is 2. The base Read, Write and GetBytes always run before
 * the RTD1-specific step.
 */
using System;
using System.IO;
using System.Text;

using SharedLibs;

using Mercury.Lib.HighLevel.Calibration.Exceptions;

namespace Mercury.Lib.HighLevel.Calibration
{
  public class RTD1Calibration : Calibration, ICalculateRTDTemperature
  {
    /// <summary>
    /// Highest version the text-file reader accepts; the byte reader checks against the literal 2
    /// instead.
    /// </summary>
    private const int MaxVersion = 2;

    // calibration variables
    public ushort version = 1;

    public float K1;
    public float K2;
    public float K3;
    public float K4;

    public float m;
    public float b;

    public float Rref;
    /// <summary>
    /// NaN means no offset. Only the constructors given a version above 1 set it to 0.3, and the
    /// temperature calculation skips a NaN offset.
    /// </summary>
    public float ROffset = float.NaN;

    public float rtdmin;
    public float rtdmax;

    public string rtdCalDate;

    /// <summary>
    /// Size of the device image: Read rejects shorter buffers, and GetBytes returns exactly this
    /// many bytes, with any byte not written left at 0xFF.
    /// </summary>
    public const int TOTAL_LENGTH = 640;

    // file extensions
    public const string RTD1_EXT = "rtd1";

    /// <summary>
    /// Builds a version 1 calibration with the caller's converters.
    /// </summary>
    public RTD1Calibration(IFloatingPointConverter multiplierConverter, IFloatingPointConverter coefficientsConverter)
      : this((ushort)1, multiplierConverter, coefficientsConverter)
    {
    }

    /// <summary>
    /// Sets the same defaults as the version-only constructor below, but hands the caller's
    /// converters to the base class.
    /// </summary>
    public RTD1Calibration(ushort ver, IFloatingPointConverter multiplierConverter, IFloatingPointConverter coefficientsConverter)
      : base(multiplierConverter, coefficientsConverter)
    {
      version = ver;
      K1 = -252.03f;
      K2 = 0.245196f;
      K3 = 8.70006E-06f;
      K4 = 8.15042E-10f;
      m = 1.0f;
      b = 0.0f;
      Rref = 2000.0f;
      rtdmin = -20.0f;
      rtdmax = 150.0f;
      // Today's date as day/month/year text; this string is written to and read back from the rtd1
      // file unchanged.
      rtdCalDate = DateTime.Today.ToString("dd/MM/yyyy");
      if (ver > 1) {
        ROffset = 0.3f; // >50K Ohm impedance temperature Offset
      }
    }

    /// <summary>
    /// Copy constructor
    /// </summary>
    /// <param name="rhs"></param>
    public RTD1Calibration(RTD1Calibration rhs)
      : base(rhs)
    {
      version = rhs.version;
      K1 = rhs.K1;
      K2 = rhs.K2;
      K3 = rhs.K3;
      K4 = rhs.K4;
      m = rhs.m;
      b = rhs.b;
      Rref = rhs.Rref;
      rtdmin = rhs.rtdmin;
      rtdmax = rhs.rtdmax;
      rtdCalDate = rhs.rtdCalDate;
      ROffset = rhs.ROffset;
    }

    /// <summary>
    /// Default constructor
    /// </summary>    
    public RTD1Calibration()
      : this((ushort)1)
    {
    }

    /// <summary>
    /// Same defaults as above, with single-precision converters for the base class.
    /// </summary>
    public RTD1Calibration(ushort ver)
      : base(new SingleFloatingPointConverter(), new SingleFloatingPointConverter())
    {
      version = ver;
      K1 = -252.03f;
      K2 = 0.245196f;
      K3 = 8.70006E-06f;
      K4 = 8.15042E-10f;
      m = 1.0f;
      b = 0.0f;
      Rref = 2000.0f;
      rtdmin = -20.0f;
      rtdmax = 150.0f;
      rtdCalDate = DateTime.Today.ToString("dd/MM/yyyy");
      if (ver > 1) {
        ROffset = 0.3f; // >50K Ohm impedance temperature Offset
      }
    }

    /// <summary>
    /// Deep copy
    /// </summary>
    /// <returns></returns>
    public override CalibrationBase Clone() {
      return new RTD1Calibration(this);
    }

    #region De/Serializers

    /// <summary>
    /// A null buffer or one shorter than 640 bytes fails at once. Otherwise the base part is
    /// parsed, then the RTD1 block at offset 572.
    /// </summary>
    public override void Read(byte[] buffer) {
      if (buffer == null)
        throw new LoadCalibrationFailedException();

      if (buffer.Length < TOTAL_LENGTH)
        throw new LoadCalibrationFailedException();

      // base
      base.Read(buffer);

      // Read RTD1 specific buffer data
      try {
        // The block is 38 bytes (2 for the version plus nine 4-byte floats), plus 4 for ROffset in
        // version 2, so it ends at byte 614 at most, inside the 640-byte image.
        int offset = 572; // v1.x RTD1 base offset  
        readRTDBytes(buffer, offset);
      }
      catch (LibException le) {
        // Library exceptions raised inside propagate as they are; any other failure becomes
        // LoadCalibrationFailedException.
        throw le;
      }
      catch {
        throw new LoadCalibrationFailedException();
      }
    }

    /// <summary>
    /// The base file is read first. Then the rtd1 file with the same name is required, and the
    /// not-found error names both that file and the base cff file.
    /// </summary>
    public override void Read(string filename) {
      // base
      base.Read(filename);

      FileInfo cfinfo = new FileInfo(Path.ChangeExtension(filename, CFF_EXT));

      string mf = Path.ChangeExtension(filename, RTD1_EXT);
      FileInfo mfinfo = new FileInfo(mf);
      if (mfinfo != null && (!mfinfo.Exists)) {
        throw new CalibrationFileNotFoundException(mfinfo.Name, cfinfo.Name);
      }
      ReadFromRTD1File(mf);
    }

    public override void Write(string filename) {
      // base
      base.Write(filename);

      // Write to RTD1 file
      WriteToRTD1File(Path.ChangeExtension(filename, RTD1_EXT));
    }

    /// <summary>
    /// Any failure while building is swallowed, and the buffer is returned with whatever was copied
    /// so far; the rest stays 0xFF.
    /// </summary>
    public override byte[] GetBytes() {
      byte[] buffer = ByteUtilities.Create0xFFByteArray(TOTAL_LENGTH);
      try {
        // base
        byte[] bbuffer = base.GetBytes();
        Array.Copy(bbuffer, 0, buffer, 0, bbuffer.Length);

        // Build the RTD1 byte buffer
        int offset = 572; // v1.x RTD1 base offset                
        fillRTD1Bytes(buffer, offset);
      }
      catch {
      }
      return buffer;
    }

    #endregion De/Serializers


    #region Calibration functions

    /// <summary>
    /// Resistance is counts over 2^24 times Rref. For example, counts 8388608 with Rref 2000 give
    /// 1000 ohms, and the defaults then give -252.03 + 245.196 + 8.70006 + 0.815042 ≈ 2.68. Any
    /// exception yields NaN.
    /// </summary>
    public virtual double CalculateRTDTemperature(uint counts) {
      try {
        // Equation for converting the code to temperature:
        //  Y = K1 + K2*RTDR + K3*RTDR2 + K4*RTDR3 
        //  where
        //  RTDR = counts / 16,777,216 * Rref
        double RTDR = (counts / 16777216.0) * Rref;
        // For version 2, use calibration temperature offset
        if ((version == 2) && !float.IsNaN(ROffset)) { RTDR += ROffset; }
        // The slope m and intercept b act on the polynomial result, not on the resistance.
        return (K1 + (K2 * RTDR) + (K3 * Math.Pow(RTDR, 2)) + (K4 * Math.Pow(RTDR, 3))) * m + b;
      }
      catch {
        return double.NaN;
      }
    }

    #endregion Calibration functions



    #region Read/Write/Copy/Fill RTD1 file helpers

    /// <summary>
    /// Three header lines are skipped, then version, date, rtdmin, rtdmax, K1..K4, m, b and Rref
    /// are read, plus ROffset when the version is 2. Numbers parse in the current culture. Version
    /// is assigned before its check, and values read before a failing line stay set.
    /// </summary>
    public virtual void ReadFromRTD1File(string filename) {
      try {
        using (FileStream fs = new FileStream(filename, FileMode.Open, FileAccess.Read))
        using (StreamReader sr = new StreamReader(fs)) {
          sr.ReadLine(); // skip sn
          sr.ReadLine(); // skip "Temperature"
          sr.ReadLine(); // skip "DegC"
          version = Convert.ToUInt16(sr.ReadLine());
          if (version > MaxVersion) throw new CalibrationNotSupportedException();
          rtdCalDate = sr.ReadLine();
          rtdmin = Convert.ToSingle(sr.ReadLine());
          rtdmax = Convert.ToSingle(sr.ReadLine());
          K1 = Convert.ToSingle(sr.ReadLine());
          K2 = Convert.ToSingle(sr.ReadLine());
          K3 = Convert.ToSingle(sr.ReadLine());
          K4 = Convert.ToSingle(sr.ReadLine());
          m = Convert.ToSingle(sr.ReadLine());
          b = Convert.ToSingle(sr.ReadLine());
          Rref = Convert.ToSingle(sr.ReadLine());
          if (version == 2) { // new calibration version 02
            ROffset = Convert.ToSingle(sr.ReadLine());
          }
        }
      }
      catch (CalibrationNotSupportedException ce) {
        // The unsupported-version error is passed on as it is; any other failure becomes
        // LoadCalibrationFromFileFailedException.
        throw ce;
      }
      catch {
        throw new LoadCalibrationFromFileFailedException();
      }
    }

    /// <summary>
    /// Writes the lines in the exact order ReadFromRTD1File expects, starting with the base serial
    /// number. FileMode.Create replaces an existing file. Numbers use current-culture formatting,
    /// matching the reader.
    /// </summary>
    public virtual void WriteToRTD1File(string filename) {
      try {
        using (FileStream fs = new FileStream(filename, FileMode.Create))
        using (StreamWriter sw = new StreamWriter(fs)) {
          sw.WriteLine(sn);
          sw.WriteLine("Temperature");
          sw.WriteLine("DegC");
          sw.WriteLine(version.ToString());
          sw.WriteLine(rtdCalDate);
          sw.WriteLine(rtdmin.ToString());
          sw.WriteLine(rtdmax.ToString());
          sw.WriteLine(K1.ToString());
          sw.WriteLine(K2.ToString());
          sw.WriteLine(K3.ToString());
          sw.WriteLine(K4.ToString());
          sw.WriteLine(m.ToString());
          sw.WriteLine(b.ToString());
          sw.WriteLine(Rref.ToString());
          if (version == 2) { // new calibration version 02
            sw.WriteLine(ROffset.ToString());
          }
        }
      }
      catch {
        throw new DownloadCalibrationFailedException();
      }
    }

    /// <summary>
    /// Layout in machine byte order: a 2-byte version, then K1, K2, K3, K4, m, b, Rref, rtdmin and
    /// rtdmax as 4-byte floats, 38 bytes in all, with ROffset at offset+38 for version 2. This
    /// order differs from the text file, where rtdmin and rtdmax come before K1.
    /// </summary>
    public void fillRTD1Bytes(byte[] buffer, int offset) {
      // check if buffer has enough space
      if (buffer.Length < (offset + 38))
        throw new LoadCalibrationFailedException();

      // copy RTD1 data bytes to buffer 
      int currentByte = offset;

      // version is written in little endian style

      Array.Copy(BitConverter.GetBytes(version), 0, buffer, currentByte, 2);
      currentByte += 2;

      Array.Copy(BitConverter.GetBytes(K1), 0, buffer, currentByte, 4);
      currentByte += 4;

      Array.Copy(BitConverter.GetBytes(K2), 0, buffer, currentByte, 4);
      currentByte += 4;

      Array.Copy(BitConverter.GetBytes(K3), 0, buffer, currentByte, 4);
      currentByte += 4;

      Array.Copy(BitConverter.GetBytes(K4), 0, buffer, currentByte, 4);
      currentByte += 4;

      Array.Copy(BitConverter.GetBytes(m), 0, buffer, currentByte, 4);
      currentByte += 4;

      Array.Copy(BitConverter.GetBytes(b), 0, buffer, currentByte, 4);
      currentByte += 4;

      Array.Copy(BitConverter.GetBytes(Rref), 0, buffer, currentByte, 4);
      currentByte += 4;

      Array.Copy(BitConverter.GetBytes(rtdmin), 0, buffer, currentByte, 4);
      currentByte += 4;

      Array.Copy(BitConverter.GetBytes(rtdmax), 0, buffer, currentByte, 4);
      currentByte += 4;

      // version 2 specific
      if (version == 2) {
        Array.Copy(BitConverter.GetBytes(ROffset), 0, buffer, currentByte, 4);
        currentByte += 4;
      }
    }

    public void readRTDBytes(byte[] buffer, int offset) {
      // check if buffer has enough space
      if (buffer.Length < (offset + 38))
        throw new LoadCalibrationFailedException();

      int currentByte = offset;

      version = BitConverter.ToUInt16(buffer, currentByte);
      // A version of 0xFFFF, as in a block GetBytes left unwritten, is let through; its floats
      // then read as NaN. Any other version above 2 is rejected.
      if ((version != 0xFFFF) && (version > 2)) throw new CalibrationNotSupportedException();
      currentByte += 2;
      K1 = BitConverter.ToSingle(buffer, currentByte);
      currentByte += 4;
      K2 = BitConverter.ToSingle(buffer, currentByte);
      currentByte += 4;
      K3 = BitConverter.ToSingle(buffer, currentByte);
      currentByte += 4;
      K4 = BitConverter.ToSingle(buffer, currentByte);
      currentByte += 4;
      m = BitConverter.ToSingle(buffer, currentByte);
      currentByte += 4;
      b = BitConverter.ToSingle(buffer, currentByte);
      currentByte += 4;
      Rref = BitConverter.ToSingle(buffer, currentByte);
      currentByte += 4;
      rtdmin = BitConverter.ToSingle(buffer, currentByte);
      currentByte += 4;
      rtdmax = BitConverter.ToSingle(buffer, currentByte);
      currentByte += 4;
      // For other versions ROffset is not read and keeps its previous value.
      if (version == 2) {
        ROffset = BitConverter.ToSingle(buffer, currentByte);
        currentByte += 4;
      }
    }

    #endregion Read/Write/Copy/Fill RTD1 file helpers

    /// <summary>
    /// Base text first, then the RTD1 fields.
    /// </summary>
    public override string ToString() {
      StringBuilder builder = new StringBuilder(base.ToString());
      appendString(builder);
      return builder.ToString();
    }

    /// <summary>
    /// ROffset is printed only for version 2, matching what the serializers store.
    /// </summary>
    public void appendString(StringBuilder sb) {
      sb.AppendFormat("rtd version : {0}\n", this.version);
      sb.AppendFormat("rtdcal date : {0}\n", this.rtdCalDate);
      sb.AppendFormat("rtdmin      : {0}\n", this.rtdmin);
      sb.AppendFormat("rtdmax      : {0}\n", this.rtdmax);
      sb.AppendFormat("coefficent 1: {0}\n", this.K1);
      sb.AppendFormat("coefficent 2: {0}\n", this.K2);
      sb.AppendFormat("coefficent 3: {0}\n", this.K3);
      sb.AppendFormat("coefficent 4: {0}\n", this.K4);
      sb.AppendFormat("slope       : {0}\n", this.m);
      sb.AppendFormat("intercept   : {0}\n", this.b);
      sb.AppendFormat("Rref        : {0}\n", this.Rref);
      if (version == 2) {
        sb.AppendFormat("ROffset     : {0}\n", this.ROffset);
      }

    }

  }
}
