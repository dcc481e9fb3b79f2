/*
 * Adds burst-pressure calibration on top of the shared Calibration data: a polynomial coefficient
 * set (fbp0 plus 25 abp values) and a table of up to 12 measured pressure/count points.
 * CalculateBurstPressure evaluates the polynomial in normalized pressure and temperature.
 * CalculateAbsolutePressure and CalculateAbsolutePressureCounts interpolate linearly through the
 * point table in either direction, and the delta variants use the slope from the first point to
 * the last. The data moves through a fixed 896-byte image (Read(byte[]) and GetBytes, with
 * coefficients at 0x23C and the table at 0x308), two text files beside the base file (.cfb for
 * coefficients, .bdat for points) and a ToString dump. Each override calls the base version first,
 * and the point table is sorted only when it is loaded from .bdat.
 */
using System;
using System.Text;
using System.IO;
using System.Globalization;
using Mercury.Lib.HighLevel.Calibration.Exceptions;
using SharedLibs;

namespace Mercury.Lib.HighLevel.Calibration
{
    public class BurstCalibration : Calibration, ICalculateBurstPressure
    {
        #region Serialize/Deserialize

        /// <summary>
        /// Size of the byte image: the base bytes, fbp0 at 0x23C, 25 coefficients of up to 8 bytes
        /// ending at 0x308 (776), then len and 12 points of 8 bytes ending at 876; Read(byte[])
        /// rejects any shorter buffer.
        /// </summary>
        public const int TOTAL_LENGTH = 896;

        #region Public Properties
        /// <summary>
        /// Offset subtracted from the pressure input before the polynomial is evaluated in
        /// CalculateBurstPressure.
        /// </summary>
        public int             fbp0        { get; protected set; }
        /// <summary>
        /// Holds 25 entries; the polynomial uses the first (npp + 1) × (ntp + 1) of them, and abp[i
        /// × (ntp + 1) + j] multiplies pressure term i and temperature term j.
        /// </summary>
        public double[]        abp         { get; protected set; }
        /// <summary>
        /// Number of valid entries at the front of burstarray; interpolation and serialization stop
        /// at len, while the capacity stays at BDAT_LEN.
        /// </summary>
        public int             len         { get; protected set; }
	    #endregion Public Properties

        protected const string CFB_EXT     = "cfb";
        protected const string BDAT_EXT    = "bdat";

        /// <summary>
        /// Capacity of the point table, used by both the .bdat reader and the byte image.
        /// </summary>
        protected const int BDAT_LEN = 12;

        // burst
        protected BurstStruct[] burstarray { get; set; }

        // conversion
        protected IFloatingPointConverter _burstCoefficientsConverter;
        #endregion Properties

        #region Consturctors

        public BurstCalibration(IFloatingPointConverter multiplierConverter,
                                IFloatingPointConverter coefficientsConverter,
                                IFloatingPointConverter burstCoefficientsConverter)
                                : base(multiplierConverter, coefficientsConverter)
        {
            this.fbp0 = 0;
            this.abp = new double[25];
            this.len = 0;

            this.burstarray = new BurstStruct[BDAT_LEN];

            // Sets the width of each abp entry in the byte image: on read, 8 bytes for
            // DoubleFloatingPointConverter and 4 otherwise; on write, whatever length
            // ConvertToBytes returns.
            this._burstCoefficientsConverter = burstCoefficientsConverter;
        }
        public BurstCalibration(BurstCalibration rhs) : base(rhs)
        {
            // The arrays are reallocated and copied element by element, so the clone owns its own
            // data; the converter reference is shared.
            this.fbp0 = rhs.fbp0;
            this.abp  = new double[25];
            for (int n = 0; n < 25; n++) { this.abp[n] = rhs.abp[n]; }
            this.len  = rhs.len;

            this.burstarray = new BurstStruct[BDAT_LEN];
            for (int n = 0; n < BDAT_LEN; n++)
            {
                this.burstarray[n].bpr = rhs.burstarray[n].bpr;
                this.burstarray[n].bpx = rhs.burstarray[n].bpx;
            }

            this._burstCoefficientsConverter = rhs._burstCoefficientsConverter;
        }

        public override CalibrationBase Clone()
        {
            return new BurstCalibration(this);
        }
        #endregion Consturctors

        #region Methods
        /// <summary>
        /// Read fields from Byte Array
        /// Must be overrided by any derived classes that add more fields
        /// </summary>
        /// <exception cref="Mercury.Lib.HighLevel.Calibration.Exceptions.LoadCalibrationFailedException">failed to read the byte array</exception>
        /// <param name="buffer">byte array to read</param>
        public override void Read(byte[] buffer)
        {
            // The length is checked before base.Read, so a short buffer fails before any field
            // changes.
            if (buffer == null) { throw new LoadCalibrationFailedException(); }
            if (buffer.Length < TOTAL_LENGTH) { throw new LoadCalibrationFailedException(); }

            base.Read(buffer);

            try
            {
                int index = 0x23C;
                #region ABP
                // 0x23C (572) is where the burst fields begin in this layout, after the base
                // class's bytes.
                this.fbp0 = BitConverter.ToInt32(buffer, index);
                index += 0x04;
                for (int i = 0; i < abp.Length; i++) 
                {
                    abp[i] = this._burstCoefficientsConverter.ConvertFromBytes(buffer, index);
                    index += 0x04;
                    // A double coefficient takes 8 bytes, so the index moves 4 more; with 25
                    // doubles, the coefficients fill exactly up to 0x308.
                    if (this._burstCoefficientsConverter is DoubleFloatingPointConverter)
                    {
                        index += 0x04;
                    }
                }
                #endregion

                #region BDAT
                // The point table sits at a fixed offset whatever width the coefficients used, so
                // narrower coefficients leave a gap before it.
                index = 0x308;
                this.len = BitConverter.ToInt32(buffer, index);
                index += 4;
                // Reads at most len points and never goes past the 12-slot table.
                for (int i = 0; i < this.len && i < this.burstarray.Length; i++)
                {
                    // Eight 0xFF bytes where a point should be end the table early; len keeps the
                    // count stored in the buffer.
                    if (ByteUtilities.Is0xFFBytes(buffer, index, 8))
                        break;

                    this.burstarray[i].bpr = BitConverter.ToSingle(buffer, index);
                    index += 0x04;
                    this.burstarray[i].bpx = BitConverter.ToUInt32(buffer, index);
                    index += 0x04;
                }
                #endregion
            }
            catch { throw new LoadCalibrationFailedException(); }
        }

        /// <summary>
        /// Read from file
        /// </summary>
        /// <param name="filename">File to read</param>
        public override void Read(string filename)
        {
            // The base file is read first; both companion files are then checked before either is
            // parsed, so a missing .bdat fails before the .cfb is opened.
            base.Read(filename);

            // Used here only to name the base .cff file in CalibrationFileNotFoundException.
            var cff = new FileInfo(Path.ChangeExtension(filename, CFF_EXT));

            #region CFB
            var cfbfile = Path.ChangeExtension(filename, CFB_EXT);
            var cfbfileInfo = new FileInfo(cfbfile);

            if (cfbfileInfo != null && !cfbfileInfo.Exists)
            { throw new CalibrationFileNotFoundException(cfbfileInfo.Name, cff.Name); }
            #endregion

            #region BDAT
            var bdatfile = Path.ChangeExtension(filename, BDAT_EXT);
            var bdatfileInfo = new FileInfo(bdatfile);

            if (bdatfileInfo != null && !bdatfileInfo.Exists)
            { throw new CalibrationFileNotFoundException(bdatfileInfo.Name, cff.Name); }
            #endregion

            // The .cfb reader sizes its coefficient loop from ntp and npp as they stand after
            // base.Read.
            this.ReadFromCFBFile(cfbfile);
            this.ReadFromBDATFile(bdatfile);
        }

        /// <summary>
        /// Write to file
        /// </summary>
        /// <param name="filename">File to write</param>
        public override void Write(string filename)
        {
            base.Write(filename);

            this.WriteToCFBFile(Path.ChangeExtension(filename, CFB_EXT));
            this.WriteToBDATFile(Path.ChangeExtension(filename, BDAT_EXT));
        }

        /// <summary>
        /// Get byte array representation of the class
        /// </summary>
        /// <returns>byte array</returns>
        public override byte[] GetBytes()
        {
            // Returns TOTAL_LENGTH bytes: the base bytes at the front, coefficients from 0x23C and
            // the point table from 0x308; if a step throws, the array is returned as filled so
            // far.
            var ba = ByteUtilities.Create0xFFByteArray(TOTAL_LENGTH);

            try
            {
                var base_ba = base.GetBytes();
                Array.Copy(base_ba, ba, base_ba.Length);

                int index = 0x23C;
                byte[] tempbyte;
                #region ABP
                tempbyte = BitConverter.GetBytes(fbp0);
                Array.Copy(tempbyte, 0, ba, index, 0x04);
                index += 0x04;

                for (int i = 0; i < abp.Length; i++)
                {
                    tempbyte = this._burstCoefficientsConverter.ConvertToBytes(abp[i]);
                    Array.Copy(tempbyte, 0, ba, index, tempbyte.Length);
                    // Advances by the converter's actual output width, mirroring the 4- or 8-byte
                    // step in Read(byte[]).
                    index += tempbyte.Length;
                }
                #endregion

                #region BDAT
                index = 0x308;

                tempbyte = BitConverter.GetBytes(len);
                Array.Copy(tempbyte, 0, ba, index, tempbyte.Length);
                index += 4;

                // Only the first len points are written; the slots after them keep the array's
                // initial contents.
                for (int i = 0; i < this.len && i < this.burstarray.Length; i++)
                {
                    tempbyte = BitConverter.GetBytes(burstarray[i].bpr);
                    Array.Copy(tempbyte, 0, ba, index, 0x04);
                    index += 0x04;

                    tempbyte = BitConverter.GetBytes(burstarray[i].bpx);
                    Array.Copy(tempbyte, 0, ba, index, 0x04);
                    index += 0x04;
                }
                #endregion
            }
            catch { }

            return ba;
        }

        /// <summary>
        /// Calculates the Burst Pressure
        /// </summary>
        /// <param name="xbp">%FSO</param>
        /// <param name="xt">temperature</param>
        /// <returns>pressure</returns>
        public virtual double CalculateBurstPressure(double xbp, double xt)
        {
            // Normalizes both inputs, evaluates the two-variable polynomial by nested Horner
            // steps, then multiplies by span and adds zero. With npp = 1 and ntp = 1, the index
            // starts at 4 and the result is (abp[3]·t + abp[2])·p + abp[1]·t + abp[0], where p and
            // t are the normalized pressure and temperature.
            try
            {
                double pressure = 0;

                xbp -= this.fbp0;
                xbp *= this.mp;
                xt -= this.ft0;
                xt *= this.mt;

                double tp;
                // Coefficients are consumed from the end backwards: the highest pressure order
                // first, and within it the highest temperature order first.
                int abp_index = (npp + 1) * (ntp + 1);
                for (int i = 0; i <= npp; i++)
                {
                    tp = 0;
                    pressure *= xbp;
                    for (int j = 0; j <= ntp; j++)
                    {
                        tp *= xt;
                        tp += abp[--abp_index];
                    }
                    pressure += tp;
                }
                pressure *= span;
                pressure += zero;

                return pressure;
            }
            catch
            {
                // An index past the 25 coefficients, like any other exception here, comes back as
                // NaN.
                return Double.NaN;
            }
        }

        /// <summary>
        /// Calculates the Absolute Pressure
        /// </summary>
        /// <param name="bpx">counts</param>
        /// <returns>pressure</returns>
        public virtual double CalculateAbsolutePressure(uint bpx)
        {
            // Interpolates linearly on the point table, which it expects to be ascending in both
            // bpr and bpx (SortBDAT orders by bpr). Below the first point, and at or above the
            // last, the nearest segment's slope is used to extrapolate. With points (14.7, 1000)
            // and (100, 5000), bpx 3000 gives slope 85.3/4000 = 0.021325 and pressure 14.7 + 2000
            // × 0.021325 = 57.35.
            try
            {
                float pressure = Single.NaN;
                float m = 0;
                uint length = 0;

                // No points gives NaN, and a single point gives a constant, since a slope needs
                // two points.
                if (this.len == 0) return Double.NaN;
                if (this.len == 1) return burstarray[0].bpr;

                if (bpx < burstarray[0].bpx)
                {
                    m = (burstarray[1].bpr - burstarray[0].bpr) / (float)(burstarray[1].bpx - burstarray[0].bpx);
                    length = burstarray[0].bpx - bpx;
                    pressure = (float)burstarray[0].bpr - (m * (float)length);
                }
                else if (bpx >= burstarray[this.len - 1].bpx)
                {
                    m = (burstarray[this.len - 1].bpr - burstarray[this.len - 2].bpr) / (float)(burstarray[this.len - 1].bpx - burstarray[this.len - 2].bpx);
                    length = bpx - burstarray[this.len - 1].bpx;
                    pressure = ((float)burstarray[this.len - 1].bpr + (m * (float)length));
                }
                else
                {
                    // If no segment brackets bpx, the loop ends without a match and NaN is
                    // returned.
                    for (int i = 0; i < this.len - 1; i++)
                    {
                        if (bpx >= burstarray[i].bpx && bpx < burstarray[i + 1].bpx)
                        {
                            m = ((burstarray[i + 1].bpr - burstarray[i].bpr) / (float)(burstarray[i + 1].bpx - burstarray[i].bpx));
                            length = bpx - burstarray[i].bpx;
                            pressure = (((float)length * m) + (float)burstarray[i].bpr);
                            break;
                        }
                    }
                }

                return pressure;
            }
            catch
            {
                return Double.NaN;
            }
        }

        public virtual uint CalculateAbsolutePressureCounts(double bpr)
        {
            // Inverse of CalculateAbsolutePressure on the same table, interpolating counts from
            // pressure; results are truncated to uint, and an exception or an empty table gives 0.
            // With the points above, 57.35 maps back to 1000 + 42.65 × (4000/85.3), about 3000
            // counts before truncation.
            try
            {
                uint bpx = 0;
                double m = 0;
                double length = 0;

                if (this.len == 0) return (0);
                if (this.len == 1) return burstarray[0].bpx;

                if (bpr < burstarray[0].bpr)
                {
                    m = (float)(burstarray[1].bpx - burstarray[0].bpx) / (burstarray[1].bpr - burstarray[0].bpr);
                    length = burstarray[0].bpr - bpr;
                    bpx = (uint)(burstarray[0].bpx - (m * length));
                }
                else if (bpr >= burstarray[this.len - 1].bpr)
                {
                    m = (float)(burstarray[this.len - 1].bpx - burstarray[this.len - 2].bpx) / (burstarray[this.len - 1].bpr - burstarray[this.len - 2].bpr);
                    length = bpr - burstarray[this.len - 1].bpr;
                    bpx = (uint)(burstarray[this.len - 1].bpx + (m * length));
                }
                else
                {
                    for (int i = 0; i < this.len - 1; i++)
                    {
                        if (bpr >= burstarray[i].bpr && bpr < burstarray[i + 1].bpr)
                        {
                            m = (float)(burstarray[i + 1].bpx - burstarray[i].bpx) / (burstarray[i + 1].bpr - burstarray[i].bpr);
                            length = bpr - burstarray[i].bpr;
                            bpx = (uint)((length * m) + burstarray[i].bpx);
                            break;
                        }
                    }
                }

                return bpx;
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// Multiplies a count difference by the end-to-end slope between the first and last table
        /// points, with no offset, so 0 counts gives 0. With the example points, 400 counts gives
        /// 400 × 0.021325 = 8.53.
        /// </summary>
        public virtual double CalculateDeltaPressure(uint bpx)
        {
            try
            {
                if (this.len < 1)
                    return Double.NaN;

                double m = (this.burstarray[this.len - 1].bpr - this.burstarray[0].bpr) / (float)(this.burstarray[this.len - 1].bpx - this.burstarray[0].bpx);
                return ((double)bpx * m);
            }
            catch
            {
                return Double.NaN;
            }
        }

        /// <summary>
        /// Reverse of CalculateDeltaPressure, using the inverted end-to-end slope; the product is
        /// truncated to uint, and failures give 0.
        /// </summary>
        public virtual uint CalculateDeltaPressureCounts(double bpr)
        {
            try
            {
                if (this.len < 1)
                    return 0;

                double m = (float)(this.burstarray[this.len - 1].bpx - this.burstarray[0].bpx) / (this.burstarray[this.len - 1].bpr - this.burstarray[0].bpr);
                return (uint)(bpr * m);
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// Exchange sort of the first len points by ascending bpr; bpr and bpx are swapped
        /// together, so each pair stays intact.
        /// </summary>
        private void SortBDAT()
        {
            try
            {
                for (int i = 0; i < this.len; i++)
                {
                    for (int j = i; j < this.len; j++)
                    {
                        if (burstarray[i].bpr > burstarray[j].bpr)
                        {
                            float temp_bpr = burstarray[i].bpr;
                            burstarray[i].bpr = burstarray[j].bpr;
                            burstarray[j].bpr = temp_bpr;

                            uint temp_bpx = burstarray[i].bpx;
                            burstarray[i].bpx = burstarray[j].bpx;
                            burstarray[j].bpx = temp_bpx;
                        }
                    }
                }
            }
            catch { }
        }

        #endregion Methods

        #region File read/write
        /// <summary>
        /// Read from .CFB file
        /// </summary>
        /// <param name="filename">file to read</param>
        protected virtual void ReadFromCFBFile(string filename)
        {
            // Expects the WriteToCFBFile layout: ten leading lines (the serial number, two label
            // lines and the temperature and pressure settings), then fbp0, then (ntp + 1) × (npp +
            // 1) coefficients, then eight trailing lines that are skipped. Any error is rethrown
            // as LoadCalibrationFromFileFailedException.
            try
            {
                using (FileStream file = new FileStream(filename, FileMode.Open, FileAccess.Read))
                {
                    using (StreamReader sr = new StreamReader(file))
                    {
                        sr.ReadLine();
                        sr.ReadLine();
                        sr.ReadLine();
                        sr.ReadLine();
                        sr.ReadLine();
                        sr.ReadLine();
                        sr.ReadLine();
                        sr.ReadLine();
                        sr.ReadLine();
                        sr.ReadLine();

                        this.fbp0 = Convert.ToInt32(sr.ReadLine());
                        // The coefficient count depends on ntp and npp as already loaded; more
                        // than 25 entries makes the index throw, and the read fails.
                        for (int i = 0; i < (this.ntp + 1) * (this.npp + 1); i++)
                        {
                            this.abp[i] = this._burstCoefficientsConverter.ConvertFromString(sr.ReadLine());
                        }

                        sr.ReadLine();
                        sr.ReadLine();
                        sr.ReadLine();
                        sr.ReadLine();
                        sr.ReadLine();
                        sr.ReadLine();
                        sr.ReadLine();
                        sr.ReadLine();
                    }
                }
            }
            catch { throw new LoadCalibrationFromFileFailedException(); }
        }

        /// <summary>
        /// Read from .BDAT file
        /// </summary>
        /// <param name="filename">file to read</param>
        protected virtual void ReadFromBDATFile(string filename)
        {
            // Skips the four header lines that WriteToBDATFile writes, then reads up to 12
            // "pressure,counts" lines with invariant-culture parsing, counting them into len.
            try
            {
                using (FileStream file = new FileStream(filename, FileMode.Open, FileAccess.Read))
                {
                    using (StreamReader sr = new StreamReader(file))
                    {
                        sr.ReadLine();
                        sr.ReadLine();
                        sr.ReadLine();
                        sr.ReadLine();

                        // len is rebuilt from the lines actually read, so a shorter file shrinks
                        // the table.
                        this.len = 0;
                        string line;
                        for (int i = 0; i < this.burstarray.Length; i++)
                        {
                            line = sr.ReadLine();
                            // A blank line or the end of the file ends the table.
                            if (string.IsNullOrEmpty(line))
                                break;

                            var bpxdata = line.Split(',');
                            if (line.Length < 2)
                                break;

                            this.burstarray[i].bpr = Convert.ToSingle(bpxdata[0].Trim(), CultureInfo.InvariantCulture);
                            this.burstarray[i].bpx = Convert.ToUInt32(bpxdata[1].Trim(), CultureInfo.InvariantCulture);
                            this.len++;
                        }
                        // Sorting by pressure puts the points in the order the interpolation
                        // methods expect.
                        SortBDAT();
                    }
                }
            }
            catch { throw new LoadCalibrationFromFileFailedException(); }
        }

        /// <summary>
        /// Write to .CFB file
        /// </summary>
        /// <param name="filename">file to write</param>
        protected virtual void WriteToCFBFile(string filename)
        {
            try
            {
                // ReadFromCFBFile reads this file by line position; adding or removing a line here
                // would shift fbp0 and the coefficients.
                using (FileStream file = new FileStream(filename, FileMode.Create))
                {
                    using (StreamWriter sw = new StreamWriter(file))
                    {
                        sw.WriteLine(this.sn);
                        sw.WriteLine("pressure");
                        sw.WriteLine("psi");

                        sw.WriteLine(ntp);
                        sw.WriteLine(pt);
                        sw.WriteLine(mt);
                        sw.WriteLine(ft0);

                        sw.WriteLine(this.npp);
                        sw.WriteLine(this.pp);
                        sw.WriteLine(this.mp);

                        sw.WriteLine(this.fbp0);
                        // Only the coefficients in use are written, matching the count that
                        // ReadFromCFBFile reads back.
                        for (int i = 0; i < (ntp + 1) * (npp + 1); i++)
                        {
                            sw.WriteLine(abp[i]);
                        }

                        sw.WriteLine(span);
                        sw.WriteLine(zero);
                        sw.WriteLine(tmin);
                        sw.WriteLine(tmax);
                        sw.WriteLine(pmin);
                        sw.WriteLine(pmax);
                        sw.WriteLine(this.date.ToString("d/M/yyyy"));
                        sw.WriteLine(this.model);
                    }
                }
            }
            catch { throw new DownloadCalibrationFailedException(); }
        }

        /// <summary>
        /// Write to .BDAT file
        /// </summary>
        /// <param name="filename">file to write</param>
        protected virtual void WriteToBDATFile(string filename)
        {
            try
            {
                // Writes the four header lines that ReadFromBDATFile skips, then one
                // invariant-culture "pressure,counts" line per valid point.
                using (FileStream file = new FileStream(filename, FileMode.Create))
                {
                    using (StreamWriter sw = new StreamWriter(file))
                    {
                        sw.WriteLine("\"{0}\",", this.sn);
                        sw.WriteLine("\"Pressure\",\"Xbp\"");
                        sw.WriteLine("\"psia\",\"(Counts)\"");
                        sw.WriteLine("\"TRUE\",\"PPCH_Internal pressure reference: {0} psi a\"", this.pmax);
                        for (int i = 0; i < this.len && i < this.burstarray.Length; i++)
                        {
                            sw.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0},{1}", burstarray[i].bpr, burstarray[i].bpx));
                        }
                        sw.Flush();
                    }
                }
            }
            catch { throw new DownloadCalibrationFailedException(); }
        }
        #endregion File read/write

        #region Overrides

        /// <summary>
        /// Displays the .cff as a string
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Lists all 12 table slots, including any past len.
            StringBuilder sb = new StringBuilder(base.ToString());

            sb.AppendFormat("fbp0 : [{0}]\n", this.fbp0);
            #region ABP
            sb.AppendFormat("abp  :\n");
            foreach (var x in this.abp)
            {
                sb.AppendFormat("\t{0}\n", x);
            }
            #endregion
            sb.AppendFormat("len  : {0}\n", this.len);
            #region BDAT
            sb.AppendFormat("bpr  :\n");
            for (int i = 0; i < this.burstarray.Length; i++)
            {
                sb.AppendFormat("\t{0}: {1}\n", i, this.burstarray[i].bpr);
            }
            sb.AppendFormat("bpx  :\n");
            for (int i = 0; i < this.burstarray.Length; i++)
            {
                sb.AppendFormat("\t{0}: {1}\n", i, this.burstarray[i].bpx);
            }
            #endregion

            return sb.ToString();
        }
        #endregion Overrides

        #region ABDATStruct
        /// <summary>
        /// One table point: bpr is the pressure and bpx the raw count measured for it.
        /// </summary>
        protected struct BurstStruct
        {
            public float  bpr;
            public uint   bpx;
        }
        #endregion BDATStruct
    }
}
