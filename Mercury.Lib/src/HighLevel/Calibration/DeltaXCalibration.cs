/*
 * Extends a base calibration with a delta-x coefficient set carried after the base data. In
 * buffers it is a header at offset CalibrationBase.TOTAL_LENGTH inside an 832-byte image; on disk
 * it is a .cfdx text file beside the main file. Each Read and Write first lets the base class
 * handle its part, then handles the delta-x part. The delta-x header repeats the coil-force header
 * layout: serial, yyyyMMdd date, ushort method, ushort count, then coefficients in 4-byte steps.
 */
using Mercury.Lib.HighLevel.Calibration.Exceptions;
using SharedLibs;
using System;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

// cff = Coefficients file
// cfdx = Coefficients file for delta x

namespace Mercury.Lib.HighLevel.Calibration
{
    public class DeltaXCalibration : Calibration
    {
        public int cfMethod;
        public double[] coefficients = new double[0];

        protected const string CFDX_EXT = "cfdx";
        /// <summary>
        /// Hides the base TOTAL_LENGTH: Read(byte[]) demands at least this many bytes, and GetBytes
        /// always produces exactly this many.
        /// </summary>
        public const int TOTAL_LENGTH = 832;//256+576=832

        # region Constructor
        public DeltaXCalibration()
            : base(new SingleFloatingPointConverter(), new SingleFloatingPointConverter())
        {
        }
        public DeltaXCalibration(DeltaXCalibration rhs)
            : base(rhs)
        {
            cfMethod = rhs.cfMethod;
            coefficients = new double[rhs.coefficients.Length];
            for (int i = 0; i < coefficients.Length; i++)
                coefficients[i] = rhs.coefficients[i];
        }
        /// <summary>
        /// Keeps the caller's array itself, not a copy, so later changes to it show through this
        /// instance.
        /// </summary>
        public DeltaXCalibration(int cfMethod, double[] cforceCffs)
            : base(new SingleFloatingPointConverter(), new SingleFloatingPointConverter())
        {
            this.cfMethod = cfMethod;
            this.coefficients = cforceCffs;
        }
        public override CalibrationBase Clone()
        {
            return new DeltaXCalibration(this);
        }
        #endregion

        #region Read files\buffer
        /// <summary>
        /// Rejects null or short buffers before the base class sees them. After the base read, a
        /// tail made only of 0xFF bytes means there is no delta-x data, and cfMethod and
        /// coefficients keep their previous values.
        /// </summary>
        public override void Read(byte[] buffer)
        {
            if (buffer == null)
            {
                throw new LoadCalibrationFailedException();//if no calibration, and download calibration occurs.
            }
            if (buffer.Length < TOTAL_LENGTH)
            {
                throw new LoadCalibrationFailedException();
            }

            base.Read(buffer);

            try
            {
                int position = CalibrationBase.TOTAL_LENGTH;
                if (!ByteUtilities.Is0xFFBytes(buffer, CalibrationBase.TOTAL_LENGTH, buffer.Length - CalibrationBase.TOTAL_LENGTH))
                {
                    //sn of CFDX file
                    string dxSN = ByteUtilities.GetString(buffer, position, 20);
                    // The delta-x serial number is used only when the base read left sn empty. The
                    // date, by contrast, is always overwritten, with the current time when it is
                    // unparsable.
                    if (String.IsNullOrEmpty(sn))
                    {
                        sn = dxSN;
                    }

                    //date
                    string dateStr = ByteUtilities.GetString(buffer, position + 20, 8);
                    try
                    {
                        date = DateTime.ParseExact(dateStr, "yyyyMMdd", CultureInfo.InvariantCulture);
                    }
                    catch
                    {
                        date = DateTime.Now;
                    }
                    cfMethod = BitConverter.ToUInt16(buffer, position + 28);
                    ushort numberOfCof = BitConverter.ToUInt16(buffer, position + 30);
                    coefficients = new double[numberOfCof];

                    //coefficients
                    for (int i = 0; i < numberOfCof; i++)
                    {
                        // Coefficient i sits at the base length + 32 + 4i; for example, i = 3 is
                        // 44 bytes past the base data.
                        coefficients[i] = CoefficientsConverter.ConvertFromBytes(buffer, position + 32 + i * 4);
                    }
                }
            }
            catch
            {
                throw new LoadCalibrationFailedException();
            }
        }
        /// <summary>
        /// Base data is read first, then the .cfdx sibling must exist. This check sits outside any
        /// try, so CalibrationFileNotFoundException, naming both the .cfdx and .cff files, reaches
        /// the caller directly. Parse errors inside the .cfdx file become
        /// LoadCalibrationFailedException.
        /// </summary>
        public override void Read(string filename)
        {
            base.Read(filename);

            //DeltaX coefficients
            FileInfo accessFileCFF = new FileInfo(Path.ChangeExtension(filename, CFF_EXT));
            string dxFile = Path.ChangeExtension(filename, CFDX_EXT);
            FileInfo accessFileCFDX = new FileInfo(dxFile);
            if (accessFileCFDX != null && !accessFileCFDX.Exists)
            {
                throw new CalibrationFileNotFoundException(accessFileCFDX.Name, accessFileCFF.Name);
            }
            ReadFromCFDXFile(dxFile);
        }
        #endregion

        #region Write files/buffer
        public override void Write(string filename)
        {
            base.Write(filename);

            //write cfdx
            string toFileName = Path.ChangeExtension(filename, CFDX_EXT);
            WriteToCFDXFile(toFileName);
        }
        /// <summary>
        /// Copies the base image to the start of an 832-byte 0xFF buffer and appends the delta-x
        /// header at CalibrationBase.TOTAL_LENGTH. Exceptions are swallowed, so callers get the
        /// buffer as filled up to the point of failure.
        /// </summary>
        public override byte[] GetBytes()
        {
            byte[] buffer = ByteUtilities.Create0xFFByteArray(TOTAL_LENGTH);
            try
            {
                byte[] bytes = base.GetBytes();
                Array.Copy(bytes, 0, buffer, 0, bytes.Length);

                int position = CalibrationBase.TOTAL_LENGTH;
                ByteUtilities.SetString(ref buffer, position, 20, sn);
                position += 20;
                ByteUtilities.SetString(ref buffer, position, 8, date.ToString("yyyyMMdd"));
                position += 8;

                bytes = BitConverter.GetBytes((ushort)cfMethod);
                Array.Copy(bytes, 0, buffer, position, 2);
                position += 2;

                bytes = BitConverter.GetBytes((ushort)coefficients.Length);
                Array.Copy(bytes, 0, buffer, position, 2);
                position += 2;

                for (int i = 0; i < coefficients.Length; i++)
                {
                    bytes = CoefficientsConverter.ConvertToBytes(coefficients[i]);
                    Array.Copy(bytes, 0, buffer, position, bytes.Length);
                    position += bytes.Length;
                }
            }
            catch
            {
                ;
            }
            return buffer;
        }
        #endregion

        #region Special files - CFDX
        /// <summary>
        /// Uses the same line format as the coil-force main file, without the CFF/CFT step, parsed
        /// through getLine so '#' comments and blank lines are skipped. It overwrites sn and date,
        /// and any error becomes LoadCalibrationFailedException.
        /// </summary>
        protected virtual void ReadFromCFDXFile(string filename)
        {
            try
            {
                using (FileStream fs = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    using (StreamReader sr = new StreamReader(fs))
                    {
                        sn = getLine(sr);

                        try
                        {
                            date = DateTime.ParseExact(getLine(sr), "yyyyMMdd", CultureInfo.InvariantCulture);
                        }
                        catch
                        {
                            date = DateTime.Now;
                        }
                        cfMethod = int.Parse(getLine(sr));

                        int numberOfCoeffiences = int.Parse(getLine(sr));
                        coefficients = new double[numberOfCoeffiences];

                        for (int i = 0; i < numberOfCoeffiences; i++)
                        {
                            coefficients[i] = CoefficientsConverter.ConvertFromString(getLine(sr));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new LoadCalibrationFailedException();
            }
        }

        /// <summary>
        /// Returns the next non-blank line with any '#' comment cut off and whitespace trimmed, or
        /// null at end of stream.
        /// </summary>
        private string getLine(StreamReader sr)
        {
            string s = null;
            while ((s = sr.ReadLine()) != null)
            {
                s = Regex.Replace(s, @"#.*", "").Trim();

                if (!String.IsNullOrEmpty(s))
                {
                    return s;
                }
            }

            return s;
        }

        /// <summary>
        /// Writes the lines ReadFromCFDXFile expects, replacing any existing file.
        /// </summary>
        protected virtual void WriteToCFDXFile(string filename)
        {
            try
            {

                using (FileStream fs = new FileStream(filename, FileMode.Create))
                {
                    using (StreamWriter sw = new StreamWriter(fs))
                    {
                        sw.WriteLine(sn);
                        sw.WriteLine(date.ToString("yyyyMMdd"));
                        sw.WriteLine(cfMethod.ToString());
                        sw.WriteLine(coefficients.Length.ToString());

                        foreach (double cforceCff in coefficients)
                        {
                            sw.WriteLine(cforceCff);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new DownloadCalibrationFailedException();
            }
        }
        #endregion
    }
}
