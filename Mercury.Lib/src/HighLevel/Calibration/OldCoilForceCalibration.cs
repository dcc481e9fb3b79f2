/*
 * Holds a coil-force calibration and moves it between three forms: a text file, a 256-byte image
 * and a computed force. The calibration is a serial/part string, a unit name, a unit, a method
 * number and a coefficient list. Read(string) and Write(string) use one value per line in the same
 * order; Read(byte[]) and GetBytes use fixed offsets. GetRealForce picks a formula by cfMethod and
 * applies it to cforceCffs. A separate two-buffer Read fills the inherited pressure and
 * temperature fields from two 256-byte sensor images. Load or save failures surface as the
 * calibration exception types, and the original exception is not kept.
 */
using Mercury.Lib.HighLevel.Calibration.Exceptions;
using System;
using System.Text.RegularExpressions;
using System.IO;

namespace Mercury.Lib.HighLevel.Calibration
{
    public class OldCoilForceCalibration : DualPiezoCalibration
    {
        /// <summary>
        /// Selects the formula in GetRealForce; method numbers other than 1 to 8 fall to the
        /// default branch.
        /// </summary>
        public int cfMethod = 1;
        /// <summary>
        /// Empty until a Read succeeds; while empty, GetRealForce returns NaN and
        /// IsCalibrationLoaded returns false.
        /// </summary>
        public double[] cforceCffs = new double[]{};
        /// <summary>
        /// Byte 255 of the first image, as read by the two-buffer Read; checksum2 is the same byte
        /// of the second image.
        /// </summary>
        public byte checksum1 { get; set; }
        public byte checksum2 { get; set; }
        /// <summary>
        /// Used only by method 8 and the default formula, as the diameter in the area term
        /// π·(Orifice/2)²; left at 0 unless assigned, which makes that term zero.
        /// </summary>
        public double Orifice;
        public string snSensor1 { get; set; }
        public string snSensor2 { get; set; }
        /// <summary>
        /// Set together with sn by both single-buffer Reads; Write and GetBytes emit sn, not this
        /// field.
        /// </summary>
        public string cfSN;
        public string cfUName = string.Empty;
        public string cfUnit = string.Empty;

        public OldCoilForceCalibration()
            : base()
        {
        }

        public OldCoilForceCalibration(OldCoilForceCalibration rhs)
            : base(rhs)
        {
        }

        /// <summary>
        /// Expects non-blank values in this order: serial, unit name, unit, method, coefficient
        /// count, then that many coefficient lines. Text after '#' is ignored, so a count line of
        /// "3 # coefficients" must be followed by three coefficient lines.
        /// </summary>
        public override void Read(string filename)
        {
            try
            {
                // FileShare.Read lets other readers open the file while it is parsed.
                using (FileStream fs = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.Read))
                using (StreamReader sr = new StreamReader(fs))
                {
                    sn = cfSN = getLine(sr);    // Sn/Part #
                    cfUName = getLine(sr);     // This is cfg material's name
                    cfUnit = getLine(sr);    // cfg data unit
                    cfMethod = int.Parse(getLine(sr));     // method: used to calculate the range
                    // If the file ends early, getLine returns null and int.Parse throws, which
                    // lands in the catch below.
                    int CoeCount = int.Parse(getLine(sr));  // number of coef
                    cforceCffs = new double[CoeCount];

                    for (int k = 0; k < CoeCount; k++)
                    {   // using k as a temporary variable
                        cforceCffs[k] = MultiplierConverter.ConvertFromString(getLine(sr));    // read coef
                    }
                }
            }
            catch (Exception)
            {
                // Fields assigned before the failure keep their new values.
                throw new Mercury.Lib.HighLevel.Calibration.Exceptions.LoadCalibrationFailedException();
            }
        }

        /// <summary>
        /// The layout is serial at 0-19, unit name at 20-39, unit at 40-59, method at 60-61, count
        /// at 62-63, then 4-byte coefficients from 64, the same layout GetBytes writes.
        /// </summary>
        public override void Read(byte[] buffer)
        {
            try
            {
                // An image that is entirely 0xFF is treated as empty: no field changes and nothing
                // is thrown.
                if (!SharedLibs.ByteUtilities.Is0xFFBytes(buffer, 0, buffer.Length))
                {
                    sn = cfSN = SharedLibs.ByteUtilities.GetString(buffer, 0, 20);  // Sn/Part #
                    cfUName = SharedLibs.ByteUtilities.GetString(buffer, 20, 20);      // This is cfg material's name
                    cfUnit = SharedLibs.ByteUtilities.GetString(buffer, 40, 20);             // cfg data unit
                    // Both 16-bit values use the machine byte order that BitConverter.GetBytes
                    // uses in GetBytes.
                    cfMethod = BitConverter.ToUInt16(buffer, 60);   // method: used to calculate the range
                    UInt16 CoeCount = BitConverter.ToUInt16(buffer, 62);
                    cforceCffs = new double[CoeCount];
                    for (int k = 0; k < CoeCount; k++)
                    {   // using k as a temporary variable
                        // Coefficient k starts at 64 + 4k, so the third one (k = 2) starts at 72;
                        // a count that runs past the buffer throws and is wrapped below.
                        cforceCffs[k] = CoefficientsConverter.ConvertFromBytes(buffer, 64 + k * 4);    // read coef
                    }
                }
            }
            catch (Exception)
            {
                throw new Mercury.Lib.HighLevel.Calibration.Exceptions.LoadCalibrationFailedException();
            }
        }

        /// <summary>
        /// FileMode.Create replaces any existing file. The lines come out in the order Read(string)
        /// expects, without '#' comments, so the two round-trip.
        /// </summary>
        public override void Write(string filename)
        {
            try
            {
                using (FileStream fs = new FileStream(filename, FileMode.Create))
                using (StreamWriter sw = new StreamWriter(fs))
                {
                    sw.WriteLine(sn);
                    sw.WriteLine(cfUName);
                    sw.WriteLine(cfUnit);
                    sw.WriteLine(cfMethod.ToString());
                    sw.WriteLine(cforceCffs.Length.ToString());
                    foreach (double d in cforceCffs)
                    {
                        sw.WriteLine(d);    // Super sweet Overload
                    }
                }
            }
            catch (Exception)
            {
                throw new Mercury.Lib.HighLevel.Calibration.Exceptions.DownloadCalibrationFailedException();
            }

        }

        /// <summary>
        /// Unused bytes stay 0xFF. With 4-byte coefficients, 48 fit after offset 64 (64 + 48·4 =
        /// 256), and one more makes Array.Copy throw.
        /// </summary>
        public override byte[] GetBytes()
        {
            byte[] buffer;

            byte[] bytes = SharedLibs.ByteUtilities.Create0xFFByteArray(256); // Creates buffer filled with 0xFF.
            int byteOffset = 0;
            // Each string gets a fixed 20-byte field that Read(byte[]) reads back with the same
            // width.
            SharedLibs.ByteUtilities.SetString(ref bytes, byteOffset, 20, sn);      // copy sn
            byteOffset += 20;
            SharedLibs.ByteUtilities.SetString(ref bytes, byteOffset, 20, cfUName);      // copy material name
            byteOffset += 20;
            SharedLibs.ByteUtilities.SetString(ref bytes, byteOffset, 20, cfUnit);      // copy unit
            byteOffset += 20;

            buffer = BitConverter.GetBytes((UInt16)cfMethod);
            Array.Copy(buffer, 0, bytes, byteOffset, 2);       // cfMethod 2 bytes
            byteOffset += 2;
            buffer = BitConverter.GetBytes((UInt16)cforceCffs.Length);
            Array.Copy(buffer, 0, bytes, byteOffset, 2);       // cf count 2 bytes
            byteOffset += 2;
            for (int i = 0; i < cforceCffs.Length; i++)
            {
                buffer = CoefficientsConverter.ConvertToBytes(cforceCffs[i]);
                Array.Copy(buffer, 0, bytes, byteOffset, buffer.Length);   // copy force coeffs
                byteOffset += buffer.Length;
            }

            return bytes;
        }

        /// <summary>
        /// Only a non-null, non-empty coefficient array counts as loaded.
        /// </summary>
        public override bool IsCalibrationLoaded()
        {
            bool bLoaded = ((cforceCffs != null) && (cforceCffs.Length != 0)) ? true : false;
            return bLoaded;
        }

        /// <summary>
        /// Every formula starts from the strain midpoint (maxStrain - minStrain) / 2 + minStrain,
        /// worked in unsigned integer arithmetic, so min 100 and max 301 give 201 / 2 = 100, plus
        /// 100, which is 200. Branches index fixed coefficient positions, and too short an array
        /// throws IndexOutOfRangeException, which is not caught here.
        /// </summary>
        public float GetRealForce(UInt32 minStrain, UInt32 maxStrain, double PE, double PI, double T)
        {
            float f;
            // This check runs before the method switch, so even method 4, which uses no
            // coefficients, returns NaN when nothing is loaded.
            if (cforceCffs.Length == 0)
                f = float.NaN;
            else
            {
                switch (this.cfMethod)
                {
                    // Needs cforceCffs[0..6]. It subtracts a cubic in T with no constant term and
                    // the PE and PI terms from the midpoint, scales by [5], adds [6] and negates
                    // the whole result.
                    case 1:
                        // used by2Pwell series valves
                        f = (float)-(((maxStrain - minStrain) / 2 + minStrain - (cforceCffs[0] * Math.Pow(T, 3) + cforceCffs[1] * Math.Pow(T, 2) + cforceCffs[2] * T) - PE * (-4.374345) * cforceCffs[3] - PI * cforceCffs[4]) * cforceCffs[5] + cforceCffs[6]);
                        break;
                    // Needs indices 3 to 6 and ignores T and PE.
                    case 2:
                        // used by2P20psid
                        f = (float)-(((maxStrain - minStrain) / 2 + minStrain) * cforceCffs[5] + cforceCffs[6] + cforceCffs[3] - PI * cforceCffs[4]);
                        break;

                    // Uses only the fixed constants below, T and PI, and no coefficients. When
                    // binMid equals zeroBin the strain is 0, so the result is just twist =
                    // 2π·0.75²·PI ≈ 3.534·PI.
                    case 4:
                        // used by back to MINT valve, temperture compensation
                        double K = 2.88e7; //SST_modulus; 
                        double nu = 0.288;
                        double OD = 1.0315;
                        double ID = 0.75;
                        double delta_t = T - 20;
                        double alpha = 0.000013158;  //WTC
                        uint binMid = (maxStrain - minStrain) / 2 + minStrain;
                        double fullScale = 8388607;
                        double zeroBin = 8388607;
                        double gain = 64;
                        // binMid becomes a double in this subtraction, so a midpoint below zeroBin
                        // gives a negative strain rather than wrapping.
                        double strain = (binMid - zeroBin) / (gain * fullScale); //calculate strain
                        double ratio = 0.0006;
                        double F_a = 20000;
                        double stiff = 2 * ratio * K * (Math.PI * (Math.Pow(OD, 2) - Math.Pow(ID, 2))) / (F_a * (1 + nu - ratio * (1 - nu)));
                        double force_strain = strain * 2 * K * Math.PI * (Math.Pow(OD, 2) - Math.Pow(ID, 2)) / (1 + nu);
                        double comp = 1 / stiff + alpha * delta_t;
                        double twist = 2 * Math.PI * Math.Pow(ID, 2) * PI;
                        return f = (float)(force_strain * comp + twist);

                    // Like method 2 plus a linear temperature term T·[2] + [1]; needs 7
                    // coefficients.
                    case 3:
                        // used by back 0.5psid, temperature compensation
                        f = (float)-(((maxStrain - minStrain) / 2 + minStrain) * cforceCffs[5] + cforceCffs[6] + cforceCffs[3] - PI * cforceCffs[4] - (T * cforceCffs[2] + cforceCffs[1]));
                        break;
                    // Method 3 plus a PE·[7] term; needs 8 coefficients.
                    case 5:
                        // used by back , temperature compensation
                        f = (float)-(((maxStrain - minStrain) / 2 + minStrain) * cforceCffs[5] + cforceCffs[6] + cforceCffs[3] - PI * cforceCffs[4] - PE * cforceCffs[7] - (T * cforceCffs[2] + cforceCffs[1]));
                        break;
                    // Not negated. It uses slope/offset pairs: midpoint [3]/[2], PI [5]/[4], PE
                    // [7]/[6] and T [1]/[0].
                    case 6:
                        // used by back , temperature compensation
                        f = (float)(((maxStrain - minStrain) / 2 + minStrain) * cforceCffs[3] + cforceCffs[2] - (PI * cforceCffs[5] + cforceCffs[4]) - (PE * cforceCffs[7] + cforceCffs[6]) - (T * cforceCffs[1] + cforceCffs[0]));
                        break;
                    // Subtracts offsets from the pressures before scaling, with [5] for PI (used
                    // with both [2] and [3]) and [6] for PE; needs 8 coefficients.
                    case 7:
                        f = (float)(((maxStrain - minStrain) / 2 + minStrain) * cforceCffs[0] + cforceCffs[1] +
                            (PI - cforceCffs[5]) * cforceCffs[2] + (PI - cforceCffs[5]) * cforceCffs[3] +
                            (PE - cforceCffs[6]) * cforceCffs[4] - cforceCffs[7]);
                        break;
                    // Needs 9 coefficients. The last product takes the pressure difference (PE -
                    // [7]) - (PI - [6]) times [5] minus the orifice area.
                    case 8:
                        f = (float)(((maxStrain - minStrain) / 2 + minStrain) * cforceCffs[0] + cforceCffs[1] +
                            (PI - cforceCffs[5]) * cforceCffs[2] + (PI - cforceCffs[6]) * cforceCffs[3] +
                            (PE - cforceCffs[7]) * cforceCffs[4] + (PE - cforceCffs[7] - (PI - cforceCffs[6])) * (cforceCffs[5] - Math.PI * Math.Pow((Orifice / 2), 2)) - cforceCffs[8]);
                        break;
                    // Any method number not listed, for example 0 or 9, gets the same formula as
                    // method 8.
                    default:
                        // 2Pwell series valves
                        f = (float)(((maxStrain - minStrain) / 2 + minStrain) * cforceCffs[0] + cforceCffs[1] +
                            (PI - cforceCffs[5]) * cforceCffs[2] + (PI - cforceCffs[6]) * cforceCffs[3] +
                            (PE - cforceCffs[7]) * cforceCffs[4] + (PE - cforceCffs[7] - (PI - cforceCffs[6])) * (cforceCffs[5] - Math.PI * Math.Pow((Orifice / 2), 2)) - cforceCffs[8]);
                        break;
                }
            }

            return f;
        }

        /// <summary>
        /// Returns the next line that still has content once comments are removed, or null at end
        /// of stream.
        /// </summary>
        string getLine(StreamReader sr)
        {
            string s = null;

            while ((s = sr.ReadLine()) != null)
            {
                // Cuts everything from the first '#' and trims, so "  12.5  # gain" becomes "12.5"
                // and a line that is only a comment becomes empty and is skipped.
                s = Regex.Replace(s, "#.*", "").Trim();
                if (!string.IsNullOrEmpty(s))
                    return s;
            }

            return s;
        }

        // for cfg
        public void Read(byte[] buffer, byte[] buffer2)
        {
            try
            {
                // Both images use the 256-byte layout that PressureSensorCalibration.Read parses,
                // one per sensor.
                if (buffer == null || buffer2 == null)
                {
                    throw new LoadCalibrationFailedException();
                }

                if (buffer.Length < 256 || buffer2.Length < 256)
                {
                    throw new LoadCalibrationFailedException();
                }

                // Byte-sized orders sit in 4-byte slots, so the offsets run 0, 4, 8, … up to 28
                // before the coefficient table at 32.
                int cumByteCount = 0;
                ntp = buffer[cumByteCount];
                cumByteCount += (4);
                ntt = buffer[cumByteCount];
                cumByteCount += (4);
                mt = MultiplierConverter.ConvertFromBytes(buffer, cumByteCount);
                cumByteCount += (4);
                ft0 = BitConverter.ToInt32(buffer, cumByteCount);
                cumByteCount += (4);
                npp = buffer[cumByteCount];
                cumByteCount += (4);
                npt = buffer[cumByteCount];
                cumByteCount += (4);
                mp = MultiplierConverter.ConvertFromBytes(buffer, cumByteCount);
                cumByteCount += (4);
                fp0 = BitConverter.ToInt32(buffer, cumByteCount);
                cumByteCount += (4);

                for (int index = 0; index < ap.Length; index++)
                {
                    ap[index] = CoefficientsConverter.ConvertFromBytes(buffer, cumByteCount);
                    cumByteCount += (4);
                }
                // The temperature table always starts at 132, whatever number of pressure
                // coefficients was read, so ap.Length · 4 bytes from 32 must end by 132.
                cumByteCount = 132;
                for (int index = 0; index < at.Length; index++)
                {
                    at[index] = CoefficientsConverter.ConvertFromBytes(buffer, cumByteCount);
                    cumByteCount += (4);
                }
                cumByteCount = 232;
                snSensor1 = SharedLibs.ByteUtilities.GetString(buffer, cumByteCount, 10);
                cumByteCount += 10;

                // Skips byte 242, which PressureSensorCalibration reads as deviceID.
                cumByteCount++;  // skip 1 byte

                // pmax is a float at 243-246, truncated toward zero by the int cast, so 5000.9
                // becomes 5000.
                pmax = (int)BitConverter.ToSingle(buffer, cumByteCount);

                cumByteCount += 4;

                // read date:
                string dateStr = SharedLibs.ByteUtilities.GetString(buffer, cumByteCount, 8);
                // A date that does not parse as yyyyMMdd becomes 1 January 2000.
                date = ConvertToDateTime(dateStr);
                cumByteCount += 8;


                checksum1 = buffer[cumByteCount];
                cumByteCount++;
                // Second Sensor
                cumByteCount = 0;
                // The second image's ntp, ntt and mt slots (bytes 0-11) are not read.
                cumByteCount += 4;
                cumByteCount += 4;
                cumByteCount += 4;


                ft0_2 = BitConverter.ToInt32(buffer2, cumByteCount);
                cumByteCount += 4;
                npp = buffer2[cumByteCount];
                cumByteCount += 4;
                npt = buffer2[cumByteCount];
                cumByteCount += 4;

                // Skips the second image's mp slot at 24-27.
                cumByteCount += 4;

                fp0_2 = BitConverter.ToInt32(buffer2, cumByteCount);
                cumByteCount += 4;

                for (int index = 0; index < ap_2.Length; index++)
                {
                    ap_2[index] = CoefficientsConverter.ConvertFromBytes(buffer2, cumByteCount);
                    cumByteCount += (4);
                }
                cumByteCount = 132;
                for (int index = 0; index < at_2.Length; index++)
                {
                    at_2[index] = CoefficientsConverter.ConvertFromBytes(buffer2, cumByteCount);
                    cumByteCount += (4);
                }
                cumByteCount = 232;
                snSensor2 = SharedLibs.ByteUtilities.GetString(buffer2, cumByteCount, 10);
                cumByteCount += 10;
                cumByteCount++;  // skip 1 byte
                // Skips pmax and the date, so the offset reaches 243 + 4 + 8 = 255, the checksum
                // byte.
                cumByteCount += (4);

                cumByteCount += (8);
                checksum2 = buffer2[cumByteCount];
                // These fields have no place in the images and get fixed values.
                ct = "pressure"; cu = "psia"; pt = 1; pp = 1; span = 1; zero = 0; tmin = 0; tmax = 0; pmin = 0; model = "psia";

            }
            catch
            {
                throw new LoadCalibrationFailedException();
            }
        }
    }
}
