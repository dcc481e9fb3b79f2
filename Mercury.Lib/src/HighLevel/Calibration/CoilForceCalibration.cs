/*
 * Holds a coil force calibration and moves it between three forms: text files, a fixed-layout byte
 * buffer, and computed readings. A main text file, or the first 256 bytes of a buffer, carries the
 * serial number, date, method flag and a list of linear coefficients. When the method flag is 1,
 * polynomial data travels with it in fields inherited from CalibrationBase: as two sibling text
 * files (.cff for axial force, .cft for temperature) or as a 580-byte block at offset 256.
 * CalculateAxialForce, CalculateTorque and CalculateTemperature turn raw counts into values using
 * whatever the last Read left in those fields.
 */
using Mercury.Lib.HighLevel.Calibration.Exceptions;
using System;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using SharedLibs;

namespace Mercury.Lib.HighLevel.Calibration
{
    public class CoilForceCalibration : CalibrationBase, ICalculateTemperature
    {
        /// <summary>
        /// Extensions passed to Path.ChangeExtension to find the polynomial files beside the main
        /// file, so "cal/X1.txt" pairs with "cal/X1.cff" and "cal/X1.cft"; ChangeExtension supplies
        /// the dot itself.
        /// </summary>
        protected const string CFF_EXT = "cff";
        protected const string CFT_EXT = "cft";


        /// <summary>
        /// Selects the conversion. 0 is linear in cforceCffs. 1 adds the CFF/CFT polynomial data to
        /// reading, writing, serialising and comparing. Any other value makes CalculateAxialForce
        /// and CalculateTemperature return NaN.
        /// </summary>
        public int cfMethod;
        /// <summary>
        /// Linear coefficients. For method 0 axial force, [0] is the gain and [1] the offset. [2]
        /// is added in both methods. [3] to [5] are the torque gain and two offsets. Starts empty,
        /// which IsCalibrationLoaded reports as not loaded.
        /// </summary>
        public double[] cforceCffs = new double[0];

        #region Constructor
        public CoilForceCalibration()
            : base(new SingleFloatingPointConverter(), new SingleFloatingPointConverter())
        {
        }
        /// <summary>
        /// Copies the coefficient array element by element, so the clone and the source never share
        /// it.
        /// </summary>
        public CoilForceCalibration(CoilForceCalibration rhs)
            : base(rhs)
        {
            cfMethod = rhs.cfMethod;
            cforceCffs = new double[rhs.cforceCffs.Length];
            for (int i = 0; i < cforceCffs.Length; i++)
                cforceCffs[i] = rhs.cforceCffs[i];
        }
        /// <summary>
        /// Goes through the copy constructor, so a cloned calibration's coefficient array can be
        /// edited without touching this one's.
        /// </summary>
        public override CalibrationBase Clone()
        {
            return new CoilForceCalibration(this);
        }
        #endregion


        #region Read files\buffer
        /// <summary>
        /// After comment stripping by getLine, expects these lines: serial number, date as
        /// yyyyMMdd, method, coefficient count, then one coefficient per line. For method 1, both
        /// sibling files must exist before either is parsed, and they are parsed between the method
        /// line and the count line. The CFF and CFT readers also assign sn, date and the shared
        /// scaling fields, and the CFT file is read second, so its values are the ones left
        /// afterwards.
        /// </summary>
        public override void Read(string filename)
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
                            // An unparsable or missing date does not fail the load; the current
                            // time is used instead.
                            date = DateTime.ParseExact(getLine(sr), "yyyyMMdd", CultureInfo.InvariantCulture);
                        }
                        catch
                        {
                            date = DateTime.Now;
                        }
                        // A missing line makes getLine return null, int.Parse then throws, and the
                        // outer catch turns that into a load failure.
                        cfMethod = int.Parse(getLine(sr));
                        if (cfMethod == 1)
                        {
                            // Read cff and cft file
                            string accessFilename = Path.ChangeExtension(filename, CFF_EXT);
                            FileInfo accessFileCFF = new FileInfo(accessFilename);
                            if (accessFileCFF != null && !accessFileCFF.Exists)
                            {
                                throw new CalibrationFileNotFoundException(accessFileCFF.Name);
                            }

                            string accessFileName = Path.ChangeExtension(filename, CFT_EXT);
                            FileInfo accessFileCFT = new FileInfo(accessFileName);
                            // The exception for a missing CFT file carries the CFF file name as
                            // well.
                            if (accessFileCFT != null && !accessFileCFT.Exists)
                            {
                                throw new CalibrationFileNotFoundException(accessFileCFT.Name, accessFileCFF.Name);
                            }

                            ReadFromCFFFile(accessFilename);
                            ReadFromCFTFile(accessFileName);

                        }
                        // The count line sizes the array. A count of 0 leaves the calibration
                        // reported as not loaded. A negative count throws and becomes a load
                        // failure.
                        int numberOfCoeffiences = int.Parse(getLine(sr));
                        cforceCffs = new double[numberOfCoeffiences];

                        for (int i = 0; i < numberOfCoeffiences; i++)
                        {
                            cforceCffs[i] = CoefficientsConverter.ConvertFromString(getLine(sr));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Every exception above, including the CalibrationFileNotFoundException for a
                // missing sibling file, reaches callers only as LoadCalibrationFailedException.
                throw new LoadCalibrationFailedException();
            }
        }

        /// <summary>
        /// Returns the next meaningful line: everything from the first '#' onward is removed, the
        /// rest is trimmed, and lines left empty are skipped. For "  3  # method" it returns "3";
        /// at end of stream it returns null.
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
        /// Buffer layout: bytes 0-19 serial number, 20-27 date text yyyyMMdd, 28-29 method and
        /// 30-31 coefficient count as ushort, coefficients from 32 in 4-byte steps, and for method
        /// 1 the polynomial block from 256. A buffer made only of 0xFF bytes, the fill GetBytes
        /// uses for unwritten space, counts as empty and leaves every field unchanged. A null
        /// buffer ends in LoadCalibrationFailedException like any other error.
        /// </summary>
        public override void Read(byte[] buffer)
        {
            try
            {
                if (!ByteUtilities.Is0xFFBytes(buffer, 0, buffer.Length))
                {
                    sn = ByteUtilities.GetString(buffer, 0, 20);


                    //date
                    string dateStr = ByteUtilities.GetString(buffer, 20, 8);
                    try
                    {
                        date = DateTime.ParseExact(dateStr, "yyyyMMdd", CultureInfo.InvariantCulture);
                    }
                    catch
                    {
                        date = DateTime.Now;
                    }
                    // Read as a ushort, so the method can only be 0 to 65535 here.
                    cfMethod = BitConverter.ToUInt16(buffer, 28);
                    ushort numberOfCof = BitConverter.ToUInt16(buffer, 30);
                    cforceCffs = new double[numberOfCof];

                    //coefficients
                    for (int i = 0; i < numberOfCof; i++)
                    {
                        // Offsets grow by 4 whatever the converter is; for example, coefficient 2
                        // is read at 32 + 2*4 = 40.
                        cforceCffs[i] = CoefficientsConverter.ConvertFromBytes(buffer, 32 + i * 4);
                    }

                    if (cfMethod == 1)
                    {
                        //cff content
                        byte[] cffBuffer = new byte[buffer.Length - 256];
                        // Everything past offset 256 is handed over, and ReadAxialForceBytes
                        // rejects it if it is too short. A buffer under 256 bytes gives a negative
                        // array size, and that exception becomes a load failure.
                        Array.Copy(buffer, 256, cffBuffer, 0, cffBuffer.Length);
                        ReadAxialForceBytes(cffBuffer);
                    }
                }

            }
            catch (Exception ex)
            {
                throw new LoadCalibrationFailedException();
            }
        }
        #endregion

        #region Write files/buffer
        /// <summary>
        /// Writes the main file in the line order Read expects; for method 1, the two sibling files
        /// are written only afterwards. FileMode.Create replaces existing files, and any error is
        /// reported as DownloadCalibrationFailedException.
        /// </summary>
        public override void Write(string filename)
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
                        sw.WriteLine(cforceCffs.Length.ToString());

                        foreach (double cforceCff in cforceCffs)
                        {
                            sw.WriteLine(cforceCff);
                        }
                    }
                }

                if (cfMethod == 1)
                {
                    WriteToCFFFile(Path.ChangeExtension(filename, CFF_EXT));
                    WriteToCFTFile(Path.ChangeExtension(filename, CFT_EXT));
                }
            }
            catch (Exception ex)
            {
                throw new DownloadCalibrationFailedException();
            }
        }

        /// <summary>
        /// Builds the buffer Read(byte[]) parses: 256 header bytes, plus the 580-byte polynomial
        /// block at offset 256 for method 1, all prefilled with 0xFF so unused bytes read back as
        /// empty. The header leaves 224 bytes after offset 32, room for 56 coefficients of 4 bytes.
        /// </summary>
        public override byte[] GetBytes()
        {
            byte[] cffBuffer;
            byte[] buffer;
            if (cfMethod == 1)
            {
                //256 bytes common
                //580 bytes cf & cft
                buffer = ByteUtilities.Create0xFFByteArray(256 + 580);
                cffBuffer = GetAxialForceBytes();
                // GetAxialForceBytes always returns a 580-byte array, which matches this copy
                // length.
                Array.Copy(cffBuffer, 0, buffer, 256, 580);
            }
            else
                buffer = ByteUtilities.Create0xFFByteArray(256);
            byte[] bytes;

            int position = 0;
            ByteUtilities.SetString(ref buffer, position, 20, sn);
            position += 20;

            ByteUtilities.SetString(ref buffer, position, 8, date.ToString("yyyyMMdd"));
            position += 8;

            // Method and count are stored as 2-byte unsigned values, mirroring the ToUInt16 reads
            // in Read(byte[]).
            bytes = BitConverter.GetBytes((ushort)cfMethod);
            Array.Copy(bytes, 0, buffer, position, 2);
            position += 2;

            bytes = BitConverter.GetBytes((ushort)cforceCffs.Length);
            Array.Copy(bytes, 0, buffer, position, 2);
            position += 2;

            for (int i = 0; i < cforceCffs.Length; i++)
            {

                bytes = CoefficientsConverter.ConvertToBytes(cforceCffs[i]);
                Array.Copy(bytes, 0, buffer, position, bytes.Length);
                position += bytes.Length;
            }
            return buffer;
        }
        #endregion

        #region Check
        /// <summary>
        /// Loaded means at least one linear coefficient is present; the polynomial fields are not
        /// checked.
        /// </summary>
        public override bool IsCalibrationLoaded()
        {
            if (cforceCffs != null && cforceCffs.Length != 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Equal only when the other object is a CoilForceCalibration with the same method and
        /// exactly the same coefficients, compared with != and no tolerance. Method 1 also requires
        /// the base-class comparison to pass. Null, another type, or any exception gives false.
        /// </summary>
        public override bool CoefficentsEqual(CalibrationBase cal2)
        {
            try
            {
                if (cal2 is CoilForceCalibration)
                {
                    CoilForceCalibration cfc2 = cal2 as CoilForceCalibration;
                    if (this.cfMethod != cfc2.cfMethod)
                        return false;

                    if (this.cforceCffs.Length != cfc2.cforceCffs.Length)
                        return false;

                    for (int i = 0; i < this.cforceCffs.Length; i++)
                    {
                        if (this.cforceCffs[i] != cfc2.cforceCffs[i])
                            return false;
                    }

                    if (cfMethod == 1)
                        return base.CoefficentsEqual(cal2);

                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                return false;
            }
        }
        #endregion

        // 信号值转换为轴向力
        public double CalculateAxialForce(uint axialCounts, uint temperature)
        {
            // Method 0 is linear: with [0]=0.5, [1]=10, [2]=-2 and 1000 counts it gives
            // 0.5*1000+10-2 = 508. The temperature argument is used only by method 1. Both methods
            // read index 2, so fewer than three coefficients throws IndexOutOfRangeException to
            // the caller.
            if (cfMethod == 0)
                return cforceCffs[0] * axialCounts + cforceCffs[1] + cforceCffs[2];
            else if (cfMethod == 1)
                return CalculateAxialForceHelper(axialCounts, temperature) + cforceCffs[2];//cforceCffs[2] is zero offset
            else
                return double.NaN;
        }

        /// <summary>
        /// Evaluates the force polynomial with two nested Horner loops in single precision. Inputs
        /// are first normalised to F = (xf - fp0) * mp and T = (xt - ft0) * mt. ap is walked from
        /// its end, so ap[i*(ntp+1)+j] multiplies F^i T^j. With npp = ntp = 1, m starts at 4 and
        /// the result is ap[0] + ap[1]T + ap[2]F + ap[3]FT, then multiplied by span plus zero. An
        /// exception, such as ap being too short, gives NaN.
        /// </summary>
        private double CalculateAxialForceHelper(double xf, double xt)
        {
            float fload;
            float temperature;

            fload = (float)xf;
            temperature = (float)xt;
            try
            {
                float sum = 0f;
                fload = fload - fp0;
                fload = fload * (float)mp;
                temperature = temperature - ft0;
                temperature = temperature * (float)mt;
                float t;
                // m starts one past the last coefficient used and drops by one per inner step,
                // reaching 0 after the final term.
                int m = (npp + 1) * (ntp + 1);
                for (int i = 0; i <= npp; i++)
                {
                    t = 0.0f;
                    // Multiplying the running sum by F before adding the next row is what raises
                    // earlier rows to higher powers of F.
                    sum = sum * fload;
                    for (int j = 0; j <= ntp; j++)
                    {
                        t = t * temperature;
                        m = m - 1;
                        t = t + (float)ap[m];
                    }
                    sum = sum + t;
                }
                sum = sum * span;
                sum = sum + zero;
                return sum;
            }
            catch
            {
                return System.Double.NaN;
            }
        }

        /// <summary>
        /// Linear in torque counts whatever the method, using coefficients 3 to 5, so at least six
        /// are needed. For example, [3]=2, [4]=1, [5]=0.5 and 100 counts give 201.5.
        /// </summary>
        public double CalculateTorque(uint torqueCounts)
        {
            return cforceCffs[3] * torqueCounts + cforceCffs[4] + cforceCffs[5];
        }

        // 实际测量值计算温度
        public virtual double CalculateTemperature(double xf, double xt)
        {
            // Uses the same two-level Horner scheme as CalculateAxialForceHelper, but in double
            // precision over at, with npt and ntt as orders. It shares the normalising and
            // span/zero fields, which after Read hold the CFT file's values. Only method 1 has a
            // temperature model.
            if (cfMethod == 1)
            {
                try
                {
                    double sum = 0;
                    double t;
                    xf = xf - fp0;
                    xf = xf * mp;
                    xt = xt - ft0;
                    xt = xt * mt;
                    int m = (npt + 1) * (ntt + 1);
                    for (int i = 0; i <= npt; i++)
                    {
                        t = 0;
                        sum = sum * xf;
                        for (int j = 0; j <= ntt; j++)
                        {
                            t = t * xt;
                            m = m - 1;
                            t = t + at[m];
                        }
                        sum = sum + t;
                    }
                    sum = sum * span;
                    sum = sum + zero;
                    return sum;
                }
                catch
                {
                    return Double.NaN;
                }
            }
            else
            {
                return double.NaN;
            }
        }

        #region Special files-CFF & CFT
        /// <summary>
        /// Reads a fixed-order file with one value per line and no comment handling: serial, two
        /// text labels, ntp, pt, mt, ft0, npp, pp, mp, fp0, the (ntp+1)*(npp+1) ap coefficients,
        /// span, zero, tmin, tmax, pmin, pmax, date, model. This matches the order WriteToCFFFile
        /// writes. Any parse or I/O error becomes LoadCalibrationFromFileFailedException.
        /// </summary>
        protected virtual void ReadFromCFFFile(string filename)
        {
            try
            {
                using (FileStream fs = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    using (StreamReader sr = new StreamReader(fs))
                    {
                        sn = sr.ReadLine();
                        ct = sr.ReadLine();
                        cu = sr.ReadLine();
                        ntp = Convert.ToInt32(sr.ReadLine());
                        pt = Convert.ToInt32(sr.ReadLine());
                        mt = MultiplierConverter.ConvertFromString(sr.ReadLine());
                        ft0 = Convert.ToInt32(sr.ReadLine());
                        npp = Convert.ToInt32(sr.ReadLine());
                        pp = Convert.ToInt32(sr.ReadLine());
                        mp = MultiplierConverter.ConvertFromString(sr.ReadLine());
                        fp0 = Convert.ToInt32(sr.ReadLine());

                        // ap is filled in place, not reallocated, so it must already have enough
                        // slots; for example, ntp = 2 and npp = 3 read 12 values.
                        for (int i = 0; i < (ntp + 1) * (npp + 1); i++)
                        {
                            ap[i] = CoefficientsConverter.ConvertFromString(sr.ReadLine());
                        }
                        span = Convert.ToSingle(sr.ReadLine());
                        zero = Convert.ToSingle(sr.ReadLine());
                        // Limits are parsed as double and truncated toward zero, so "125.7"
                        // becomes 125.
                        tmin = (int)Convert.ToDouble(sr.ReadLine());
                        tmax = (int)Convert.ToDouble(sr.ReadLine());
                        pmin = (int)Convert.ToDouble(sr.ReadLine());
                        pmax = (int)Convert.ToDouble(sr.ReadLine());
                        date = ConvertToDateTime(sr.ReadLine());
                        model = sr.ReadLine();
                    }
                }
            }
            catch
            {
                throw new LoadCalibrationFromFileFailedException();
            }
        }
        /// <summary>
        /// Mirrors ReadFromCFFFile for the temperature model: ntt and npt take the places of ntp
        /// and npp, and the values fill at. The shared fields it also assigns (sn, pt, mt, ft0, pp,
        /// mp, fp0, span, zero, limits, date, model) replace those read from the CFF file, because
        /// Read calls this second.
        /// </summary>
        protected virtual void ReadFromCFTFile(string filename)
        {
            try
            {
                using (FileStream fs = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    using (StreamReader sr = new StreamReader(fs))
                    {
                        sn = sr.ReadLine();
                        ct = sr.ReadLine();
                        cu = sr.ReadLine();
                        ntt = Convert.ToInt32(sr.ReadLine());
                        pt = Convert.ToInt32(sr.ReadLine());
                        mt = MultiplierConverter.ConvertFromString(sr.ReadLine());
                        ft0 = Convert.ToInt32(sr.ReadLine());
                        npt = Convert.ToInt32(sr.ReadLine());
                        pp = Convert.ToInt32(sr.ReadLine());
                        mp = MultiplierConverter.ConvertFromString(sr.ReadLine());
                        fp0 = Convert.ToInt32(sr.ReadLine());

                        for (int i = 0; i < (ntt + 1) * (npt + 1); i++)
                        {
                            at[i] = CoefficientsConverter.ConvertFromString(sr.ReadLine());
                        }
                        span = Convert.ToSingle(sr.ReadLine());
                        zero = Convert.ToSingle(sr.ReadLine());
                        tmin = (int)Convert.ToDouble(sr.ReadLine());
                        tmax = (int)Convert.ToDouble(sr.ReadLine());
                        pmin = (int)Convert.ToDouble(sr.ReadLine());
                        pmax = (int)Convert.ToDouble(sr.ReadLine());
                        date = ConvertToDateTime(sr.ReadLine());
                        model = sr.ReadLine();
                    }
                }
            }
            catch
            {
                throw new LoadCalibrationFromFileFailedException();
            }
        }
        /// <summary>
        /// Writes lines in the order ReadFromCFFFile reads them, with fixed label text instead of
        /// ct and cu. IsQuartz switches label case and unit as well as number and date formats: F19
        /// for multipliers, F12 for span, F3 for zero, and "dd MMM yyyy" instead of "d/M/yyyy".
        /// Otherwise values use default formatting.
        /// </summary>
        protected virtual void WriteToCFFFile(string filename)
        {
            try
            {
                using (FileStream fs = new FileStream(filename, FileMode.Create))
                {
                    using (StreamWriter sw = new StreamWriter(fs))
                    {

                        //SN
                        sw.WriteLine(sn);


                        if (IsQuartz)
                        {
                            sw.WriteLine("Pressure");
                            sw.WriteLine("psia");
                        }
                        else
                        {
                            sw.WriteLine("pressure");
                            sw.WriteLine("psi");
                        }

                        sw.WriteLine(ntp);
                        sw.WriteLine(pt);

                        if (IsQuartz)
                        {
                            // F19 keeps 19 decimals, so a small multiplier such as 0.0000123 is
                            // not written in exponent form as the default ToString would write it.
                            sw.WriteLine(mt.ToString("F19"));
                        }
                        else
                        {
                            sw.WriteLine(mt);
                        }
                        sw.WriteLine(ft0);
                        sw.WriteLine(npp);
                        sw.WriteLine(pp);

                        if (IsQuartz)
                        {
                            sw.WriteLine(mp.ToString("F19"));
                        }
                        else
                        {
                            sw.WriteLine(mp);
                        }
                        sw.WriteLine(fp0);


                        // Writes exactly as many ap entries as the reader expects for the same ntp
                        // and npp.
                        for (int i = 0; i < (ntp + 1) * (npp + 1); i++)
                        {
                            sw.WriteLine(ap[i]);
                        }

                        if (IsQuartz)
                        {
                            sw.WriteLine(span.ToString("F12"));
                            sw.WriteLine(zero.ToString("F3"));
                        }
                        else
                        {
                            sw.WriteLine(span);
                            sw.WriteLine(zero);
                        }

                        sw.WriteLine(tmin);
                        sw.WriteLine(tmax);
                        sw.WriteLine(pmin);
                        sw.WriteLine(pmax);

                        if (IsQuartz)
                        {
                            sw.WriteLine(date.ToString("dd MMM yyyy"));//with characters, eg. 22 Jul 2013
                        }
                        else
                        {
                            sw.WriteLine(date.ToString("d/M/yyyy"));
                        }

                        sw.WriteLine(model);
                    }
                }
            }
            catch
            {
                throw new DownloadCalibrationFailedException();
            }
        }
        /// <summary>
        /// Same layout and IsQuartz formatting as WriteToCFFFile, but with "Temperature" as the
        /// label, °C or DegC as the unit, ntt and npt as the orders and at as the coefficients. It
        /// must stay line for line in step with ReadFromCFTFile.
        /// </summary>
        protected virtual void WriteToCFTFile(string filename)
        {
            try
            {
                using (FileStream fs = new FileStream(filename, FileMode.Create))
                {
                    using (StreamWriter sw = new StreamWriter(fs))
                    {
                        //SN
                        sw.WriteLine(sn);

                        sw.WriteLine("Temperature");

                        if (IsQuartz)
                        {
                            sw.WriteLine("°C");

                        }
                        else
                        {
                            sw.WriteLine("DegC");
                        }

                        sw.WriteLine(ntt);
                        sw.WriteLine(pt);

                        if (IsQuartz)
                        {
                            sw.WriteLine(mt.ToString("F19"));
                        }
                        else
                        {
                            sw.WriteLine(mt);
                        }

                        sw.WriteLine(ft0);
                        sw.WriteLine(npt);

                        sw.WriteLine(pp);

                        if (IsQuartz)
                        {
                            sw.WriteLine(mp.ToString("F19"));
                        }
                        else
                        {
                            sw.WriteLine(mp);
                        }
                        sw.WriteLine(fp0);



                        for (int i = 0; i < (ntt + 1) * (npt + 1); i++)
                        {
                            sw.WriteLine(at[i]);
                        }

                        if (IsQuartz)
                        {
                            sw.WriteLine(span.ToString("F12"));
                            sw.WriteLine(zero.ToString("F3"));
                        }
                        else
                        {
                            sw.WriteLine(span);
                            sw.WriteLine(zero);
                        }
                        sw.WriteLine(tmin);
                        sw.WriteLine(tmax);
                        sw.WriteLine(pmin);
                        sw.WriteLine(pmax);

                        if (IsQuartz)
                        {
                            sw.WriteLine(date.ToString("dd MMM yyyy"));//with characters, eg. 22 Jul 2013
                        }
                        else
                        {
                            sw.WriteLine(date.ToString("d/M/yyyy"));
                        }

                        sw.WriteLine(model);
                    }
                }
            }
            catch
            {
                throw new DownloadCalibrationFailedException();
            }
        }

        /// <summary>
        /// Parses the block GetAxialForceBytes produces. Offsets: sn 0, ct 20, cu 40, ntp 60, ntt
        /// 64, pt 68, mt 72 (8 bytes), ft0 80, npp 84, npt 88, pp 92, mp 96 (8 bytes), fp0 104, ap
        /// from 108, at from 308, limits from 508, date text 524, model 544, span 564, zero 568. A
        /// null buffer, or one shorter than TOTAL_LENGTH, fails before any field changes.
        /// </summary>
        private void ReadAxialForceBytes(byte[] buffer)
        {
            try
            {
                if (buffer == null)
                {
                    throw new LoadCalibrationFailedException();//if no calibration, and download calibration occurs.
                }
                if (buffer.Length < TOTAL_LENGTH)
                {
                    throw new LoadCalibrationFailedException();
                }

                int position = 0;

                sn = ByteUtilities.GetString(buffer, position, 20);
                position += 20;

                ct = ByteUtilities.GetString(buffer, position, 20);
                position += 20;

                cu = ByteUtilities.GetString(buffer, position, 20);
                position += 20;

                ntp = BitConverter.ToInt32(buffer, position);
                position += 4;

                ntt = BitConverter.ToInt32(buffer, position);
                position += 4;

                pt = BitConverter.ToInt32(buffer, position);
                position += 4;

                mt = MultiplierConverter.ConvertFromBytes(buffer, position);
                position += 8;

                ft0 = BitConverter.ToInt32(buffer, position);
                position += 4;

                npp = BitConverter.ToInt32(buffer, position);
                position += 4;

                npt = BitConverter.ToInt32(buffer, position);
                position += 4;

                pp = BitConverter.ToInt32(buffer, position);
                position += 4;

                mp = MultiplierConverter.ConvertFromBytes(buffer, position);
                position += 8;

                fp0 = BitConverter.ToInt32(buffer, position);
                position += 4;

                // Reads ap.Length entries whatever ntp and npp are, stepping 8 bytes when the
                // coefficient converter is DoubleFloatingPointConverter and 4 otherwise.
                for (int i = 0; i < ap.Length; i++)
                {
                    ap[i] = CoefficientsConverter.ConvertFromBytes(buffer, position);
                    position += 4;
                    if (CoefficientsConverter is DoubleFloatingPointConverter)
                    {
                        position += 4;
                    }
                }

                // Jumping to a fixed offset makes the at section independent of how many ap bytes
                // were consumed; 308 - 108 leaves a 200-byte ap region.
                position = 308;
                for (int i = 0; i < at.Length; i++)
                {
                    at[i] = CoefficientsConverter.ConvertFromBytes(buffer, position);
                    position += 4;
                    if (CoefficientsConverter is DoubleFloatingPointConverter)
                    {
                        position += 4;
                    }
                }

                // The limits likewise start at a fixed offset after the 200-byte at region.
                position = 508;

                tmin = BitConverter.ToInt32(buffer, position);
                position += 4;

                tmax = BitConverter.ToInt32(buffer, position);
                position += 4;

                pmin = BitConverter.ToInt32(buffer, position);
                position += 4;

                pmax = BitConverter.ToInt32(buffer, position);
                position += 4;

                //readback a string first, then convert to a date value.
                string calibrationDate = ByteUtilities.GetString(buffer, position, 20);
                date = ConvertToDateTime(calibrationDate);
                position += 20;

                model = ByteUtilities.GetString(buffer, position, 20);
                position += 20;

                span = BitConverter.ToSingle(buffer, position);
                position += 4;

                zero = BitConverter.ToSingle(buffer, position);
                position += 4;
            }
            catch
            {
                throw new LoadCalibrationFailedException();
            }
        }
        /// <summary>
        /// Serialises the polynomial fields into a 580-byte, 0xFF-filled block with the layout
        /// ReadAxialForceBytes reads. Data ends at offset 572, so the last 8 bytes stay 0xFF. Any
        /// exception is swallowed and the block is returned as far as it was filled.
        /// </summary>
        private byte[] GetAxialForceBytes()
        {
            byte[] buffer = ByteUtilities.Create0xFFByteArray(580);
            try
            {
                byte[] bytes;
                int position = 0;
                ByteUtilities.SetString(ref buffer, position, 20, sn);
                position += 20;

                ByteUtilities.SetString(ref buffer, position, 20, ct);
                position += 20;

                ByteUtilities.SetString(ref buffer, position, 20, cu);
                position += 20;

                bytes = BitConverter.GetBytes(ntp);
                Array.Copy(bytes, 0, buffer, position, 4);
                position += 4;

                bytes = BitConverter.GetBytes(ntt);
                Array.Copy(bytes, 0, buffer, position, 4);
                position += 4;

                bytes = BitConverter.GetBytes(pt);
                Array.Copy(bytes, 0, buffer, position, 4);
                position += 4;

                bytes = MultiplierConverter.ConvertToBytes(mt);
                Array.Copy(bytes, 0, buffer, position, bytes.Length);
                position += 8;

                bytes = BitConverter.GetBytes(ft0);
                Array.Copy(bytes, 0, buffer, position, 4);
                position += 4;

                bytes = BitConverter.GetBytes(npp);
                Array.Copy(bytes, 0, buffer, position, 4);
                position += 4;

                bytes = BitConverter.GetBytes(npt);
                Array.Copy(bytes, 0, buffer, position, 4);
                position += 4;

                bytes = BitConverter.GetBytes(pp);
                Array.Copy(bytes, 0, buffer, position, 4);
                position += 4;

                bytes = MultiplierConverter.ConvertToBytes(mp);
                Array.Copy(bytes, 0, buffer, position, bytes.Length);
                position += 8;

                bytes = BitConverter.GetBytes(fp0);
                Array.Copy(bytes, 0, buffer, position, 4);
                position += 4;

                // Only (npp+1)*(ntp+1) ap entries are written; the rest of the region up to 308
                // stays 0xFF.
                for (int i = 0; i < ((npp + 1) * (ntp + 1)); i++)
                {
                    bytes = CoefficientsConverter.ConvertToBytes(ap[i]);
                    Array.Copy(bytes, 0, buffer, position, bytes.Length);
                    position += bytes.Length;
                }
                position = 308;
                for (int i = 0; i < ((npt + 1) * (ntt + 1)); i++)
                {
                    bytes = CoefficientsConverter.ConvertToBytes(at[i]);
                    Array.Copy(bytes, 0, buffer, position, bytes.Length);
                    position += bytes.Length;
                }

                position = 508;

                bytes = BitConverter.GetBytes(tmin);
                Array.Copy(bytes, 0, buffer, position, 4);
                position += 4;

                bytes = BitConverter.GetBytes(tmax);
                Array.Copy(bytes, 0, buffer, position, 4);
                position += 4;

                bytes = BitConverter.GetBytes(pmin);
                Array.Copy(bytes, 0, buffer, position, 4);
                position += 4;

                bytes = BitConverter.GetBytes(pmax);
                Array.Copy(bytes, 0, buffer, position, 4);
                position += 4;

                // 为保持和QuartZ中Millibar的计算一致，这里格式修改为 18 May 2013
                if (IsQuartz)
                {
                    ByteUtilities.SetString(ref buffer, position, 20, date.ToString("dd MMM yyyy"));//with characters, eg. 22 Jul 2013
                }
                else
                {
                    ByteUtilities.SetString(ref buffer, position, 20, date.ToString("d/M/yyyy"));
                }
                position += 20;

                ByteUtilities.SetString(ref buffer, position, 20, model);
                position += 20;

                // span and zero are stored as 4-byte floats, matching the ToSingle reads.
                bytes = BitConverter.GetBytes(span);
                Array.Copy(bytes, 0, buffer, position, 4);
                position += 4;

                bytes = BitConverter.GetBytes(zero);
                Array.Copy(bytes, 0, buffer, position, 4);
                position += 4;
            }
            catch
            {
                ;
            }
            return buffer;
        }
        #endregion


    }
}
