/*
 * Holds three-point accelerometer calibration tables for the X, Y and Z axes on top of the shared
 * Calibration data, and turns raw counts into acceleration in g by piecewise linear interpolation
 * between those points. The tables travel three ways: a fixed 704-byte image (Read(byte[]) and
 * GetBytes, starting at offset 572 after the base class's bytes), a text .acc file kept beside the
 * base file (Read(string) and Write), and a ToString dump. Each override calls the base version
 * first, so the shared fields are handled before the axis tables. CalculateX/Y/ZAcceleration each
 * pass the matching table to CalculateAcceleration, whose branch order expects point 0 to have the
 * highest count and point 2 the lowest.
 */
using System;
using System.Text;
using System.IO;
using SharedLibs;
using Mercury.Lib.HighLevel.Calibration.Exceptions;

namespace Mercury.Lib.HighLevel.Calibration
{
    public class AccelerometerCalibration : Calibration, ICalculateAcceleration
    {
        #region Serialize/Deserialize

        /// <summary>
        /// Size of the full byte image: the base bytes, then 9 points of 8 bytes from offset 572,
        /// ending at 644; GetBytes returns this many bytes and Read(byte[]) rejects any shorter
        /// buffer.
        /// </summary>
        public const int TOTAL_LENGTH     = 704;

        /// <summary>
        /// Extension swapped onto the calibration file name to find the companion text file that
        /// holds the axis tables.
        /// </summary>
        protected const string ACC_EXT     = "acc";

        /// <summary>
        /// Three calibration points per axis, with index 0 expected at the highest count and index
        /// 2 at the lowest, as the branch order in CalculateAcceleration requires.
        /// </summary>
        protected AccStruct[]  xacc        { get; set; }
        protected AccStruct[]  yacc        { get; set; }
        protected AccStruct[]  zacc        { get; set; }
        #endregion Properties

        #region Constructors
        public AccelerometerCalibration(IFloatingPointConverter multiplierConverter,
                                        IFloatingPointConverter coefficientsConverter) :
            base(multiplierConverter, coefficientsConverter)
        {
            // Each table is fixed at three points; Read, GetBytes and CalculateAcceleration all
            // index positions 0 to 2 directly.
            xacc = new AccStruct[3];
            yacc = new AccStruct[3];
            zacc = new AccStruct[3];
        }
        public AccelerometerCalibration(AccelerometerCalibration rhs) : base(rhs)
        {
            // AccStruct is a value type, so assigning each element copies it; the clone gets its
            // own arrays, and later edits to either object stay separate.
            this.xacc = new AccStruct[3];
            this.xacc[0] = rhs.xacc[0];
            this.xacc[1] = rhs.xacc[1];
            this.xacc[2] = rhs.xacc[2];

            this.yacc = new AccStruct[3];
            this.yacc[0] = rhs.yacc[0];
            this.yacc[1] = rhs.yacc[1];
            this.yacc[2] = rhs.yacc[2];

            this.zacc = new AccStruct[3];
            this.zacc[0] = rhs.zacc[0];
            this.zacc[1] = rhs.zacc[1];
            this.zacc[2] = rhs.zacc[2];
        }

        public override CalibrationBase Clone()
        {
            return new AccelerometerCalibration(this);
        }
        #endregion Constructors

        #region Methods
        /// <summary>
        /// Read fields from Byte Array
        /// Must be overrided by any derived classes that add more fields
        /// </summary>
        /// <exception cref="Mercury.Lib.HighLevel.Calibration.Exceptions.LoadCalibrationFailedException">failed to read the byte array</exception>
        /// <param name="buffer">byte array to read</param>
        public override void Read(byte[] buffer)
        {
            // The length is checked before base.Read, so a short buffer fails before any field is
            // parsed.
            if (buffer == null) { throw new LoadCalibrationFailedException(); }
            if (buffer.Length < TOTAL_LENGTH) { throw new LoadCalibrationFailedException(); }

            base.Read(buffer);

            try
            {
                // 0x23C is 572, the same offset GetBytes writes to; each point is a 4-byte signed
                // g followed by a 4-byte unsigned count, in the order X, Y, Z, using
                // BitConverter's native byte order.
                int index = 0x23C;
                #region ACC
                for (int i = 0; i < xacc.Length; i++) { xacc[i].g = BitConverter.ToInt32(buffer, index); index += 4; xacc[i].x = BitConverter.ToUInt32(buffer, index); index += 4; }
                for (int i = 0; i < yacc.Length; i++) { yacc[i].g = BitConverter.ToInt32(buffer, index); index += 4; yacc[i].x = BitConverter.ToUInt32(buffer, index); index += 4; }
                for (int i = 0; i < zacc.Length; i++) { zacc[i].g = BitConverter.ToInt32(buffer, index); index += 4; zacc[i].x = BitConverter.ToUInt32(buffer, index); index += 4; }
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
            base.Read(filename);

            // Used here only to name the base .cff file in the not-found exception.
            var cff = new FileInfo(Path.ChangeExtension(filename, CFF_EXT));
            #region ACC
            var accfile = Path.ChangeExtension(filename, ACC_EXT);
            var accfileInfo = new FileInfo(accfile);

            // A missing .acc file fails the whole read with CalibrationFileNotFoundException, even
            // though the base file has already been loaded.
            if (accfileInfo != null && !accfileInfo.Exists)
            { throw new CalibrationFileNotFoundException(accfileInfo.Name, cff.Name); }

            this.ReadFromACCFile(accfile);
            #endregion
        }

        /// <summary>
        /// Write to file
        /// </summary>
        /// <param name="filename">File to write</param>
        public override void Write(string filename)
        {
            // The base file is written first; the .acc file then goes beside it, with the same
            // name and the acc extension.
            base.Write(filename);

            this.WriteToACCFile(Path.ChangeExtension(filename, ACC_EXT));
        }

        /// <summary>
        /// Get byte array representation of the class
        /// </summary>
        /// <returns>byte array</returns>
        public override byte[] GetBytes()
        {
            // The result is TOTAL_LENGTH bytes: the base class's bytes are copied to the front and
            // the axis points are written from 572 on; if a step throws, the array is returned as
            // filled so far.
            var ba = ByteUtilities.Create0xFFByteArray(TOTAL_LENGTH);

            try
            {
                var base_ba = base.GetBytes();
                Array.Copy(base_ba, ba, base_ba.Length);

                int index = 572;
                #region ACC
                byte[] tempbyte;
                // The order X, Y, Z, and g before count within each point, must match Read(byte[])
                // for the image to round-trip.
                foreach (AccStruct[] acc_struct_array in new AccStruct[3][] { xacc, yacc, zacc })
                {
                    foreach (AccStruct acc_struct in acc_struct_array)
                    {
                        tempbyte = BitConverter.GetBytes(acc_struct.g);
                        Array.Copy(tempbyte, 0, ba, index, 0x04);
                        index += 0x04;

                        tempbyte = BitConverter.GetBytes(acc_struct.x);
                        Array.Copy(tempbyte, 0, ba, index, 0x04);
                        index += 0x04;
                    }
                }
                #endregion
            }
            catch { }

            return ba;
        }

        /// <summary>
        /// Calculates the X Acceleration in gs
        /// </summary>
        /// <param name="counts">raw counts</param>
        /// <returns>Xacceleration</returns>
        public virtual double CalculateXAcceleration(int counts)
        {
            return this.CalculateAcceleration(this.xacc, counts);
        }

        /// <summary>
        /// Calculates the Y Acceleration in gs
        /// </summary>
        /// <param name="counts">raw counts</param>
        /// <returns>Yacceleration</returns>
        public virtual double CalculateYAcceleration(int counts)
        {
            return this.CalculateAcceleration(this.yacc, counts);
        }

        /// <summary>
        /// Calculates the Z Acceleration in gs
        /// </summary>
        /// <param name="counts">raw counts</param>
        /// <returns>Zacceleration</returns>
        public virtual double CalculateZAcceleration(int counts)
        {
            return this.CalculateAcceleration(this.zacc, counts);
        }      

        /// <summary>
        /// Maps counts through the three points piecewise linearly and extrapolates with the outer
        /// segment's slope beyond either end. With points (1 g, 3000), (0 g, 2000) and (-1 g,
        /// 1000), counts 2500 falls between points 1 and 0 with slope 1/1000, giving 0 + 500 ×
        /// 0.001 = 0.5 g; counts 500 lies below point 2, giving -1 − 500 × 0.001 = -1.5 g.
        /// </summary>
        protected virtual double CalculateAcceleration(AccStruct[] acc, int counts)
        {
            try
            {
                double acceleration = Double.NaN;
                double m;
                int length;
                // The int counts and the uint x are both widened to long for the comparison, so
                // negative counts land in this lower extrapolation branch.
                if (counts < acc[2].x)
                {
                    m = (double)(acc[1].g - acc[2].g) / (double)(acc[1].x - acc[2].x);
                    length = (int)acc[2].x - counts;
                    acceleration = acc[2].g - (m * length);
                }
                else if (counts > acc[0].x)
                {
                    m = ((double)(acc[0].g - acc[1].g) / (double)(acc[0].x - acc[1].x));
                    length = counts - (int)acc[0].x;
                    acceleration = (acc[0].g + (m * length));
                }
                else if (counts > acc[1].x && counts < acc[0].x)
                {
                    m = ((double)(acc[0].g - acc[1].g) / (double)(acc[0].x - acc[1].x));
                    length = counts - (int)acc[1].x;
                    acceleration = ((length * m) + acc[1].g);
                }
                else if (counts > acc[2].x && counts < acc[1].x)
                {
                    m = ((double)(acc[1].g - acc[2].g) / (double)(acc[1].x - acc[2].x));
                    length = counts - (int)acc[2].x;
                    acceleration = ((length * m) + acc[2].g);
                }
                else
                {
                    // Reached when none of the range tests matched, for example when counts equals
                    // a point's count exactly; a match returns that point's g, and anything else
                    // gives NaN.
                    for (int i = 0; i < acc.Length; i++)
                    {
                        if (counts == acc[i].x) { return acc[i].g; }
                    }
                    return Double.NaN;
                }
                return acceleration;
            }
            catch
            {
                // Any exception, such as a null table, is returned as NaN rather than thrown.
                return Double.NaN;
            }
        }
        #endregion Methods

        #region File read/write
        /// <summary>
        /// Read from .ACC file
        /// </summary>
        /// <param name="filename">file to read</param>
        protected virtual void ReadFromACCFile(string filename)
        {
            // Expects the layout WriteToACCFile produces: two header lines, three "g,counts" lines
            // per axis, and three lines between axes (the blank separator, the axis title and the
            // column header). Any parse or I/O error is rethrown as
            // LoadCalibrationFromFileFailedException.
            try
            {
                string line;

                using (FileStream file = new FileStream(filename, FileMode.Open, FileAccess.Read))
                {
                    using (StreamReader sr = new StreamReader(file))
                    {
                        // header.
                        sr.ReadLine();
                        sr.ReadLine();
                        #region X-Axis
                        for (int i = 0; i < xacc.Length; i++)
                        {
                            line = sr.ReadLine();

                            // An empty line or the end of the file stops this axis early, and the
                            // remaining points keep their previous values.
                            if (string.IsNullOrEmpty(line))
                                break;

                            var xaccdata = line.Split(',');

                            if (line.Length < 2)
                                break;

                            xacc[i].g = Convert.ToInt32(xaccdata[0]);
                            xacc[i].x = Convert.ToUInt32(xaccdata[1]);
                        }
                        #endregion

                        // Skips the blank separator, the "Y-Axis" title and the column header that
                        // WriteToACCFile writes.
                        sr.ReadLine();
                        sr.ReadLine();
                        sr.ReadLine();

                        #region Y-Axis
                        for (int i = 0; i < yacc.Length; i++)
                        {
                            line = sr.ReadLine();

                            if (string.IsNullOrEmpty(line))
                                break;

                            var yaccdata = line.Split(',');

                            if (line.Length < 2)
                                break;

                            yacc[i].g = Convert.ToInt32(yaccdata[0]);
                            yacc[i].x = Convert.ToUInt32(yaccdata[1]);
                        }
                        #endregion

                        sr.ReadLine();
                        sr.ReadLine();
                        sr.ReadLine();

                        #region Z-Axis
                        for (int i = 0; i < zacc.Length; i++)
                        {
                            line = sr.ReadLine();

                            if (string.IsNullOrEmpty(line))
                                break;

                            var zaccdata = line.Split(',');

                            if (line.Length < 2)
                                break;

                            zacc[i].g = Convert.ToInt32(zaccdata[0]);
                            zacc[i].x = Convert.ToUInt32(zaccdata[1]);
                        }
                        #endregion
                    }
                }
            }
            catch { throw new LoadCalibrationFromFileFailedException(); }
        }

        /// <summary>
        /// Write to .ACC file
        /// </summary>
        /// <param name="filename">file to write</param>
        protected virtual void WriteToACCFile(string filename)
        {
            try
            {
                // FileMode.Create overwrites an existing file; any failure is rethrown as
                // DownloadCalibrationFailedException.
                using (FileStream file = new FileStream(filename, FileMode.Create))
                {
                    using (StreamWriter sw = new StreamWriter(file))
                    {
                        #region X-Axis
                        sw.WriteLine("X-Axis");
                        sw.WriteLine("g,counts");
                        foreach (var accx in xacc) { sw.WriteLine("{0},{1}", accx.g, accx.x); }
                        // This blank line is the separator the reader skips, together with the
                        // next axis title and header.
                        sw.WriteLine();
                        #endregion

                        #region Y-Axis
                        sw.WriteLine("Y-Axis");
                        sw.WriteLine("g,counts");
                        foreach (var accy in yacc) { sw.WriteLine("{0},{1}", accy.g, accy.x); }
                        sw.WriteLine();
                        #endregion

                        #region Z-Axis
                        sw.WriteLine("Z-Axis");
                        sw.WriteLine("g,counts");
                        foreach (var accz in zacc) { sw.WriteLine("{0},{1}", accz.g, accz.x); }
                        #endregion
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
            // Appends each axis table after the base class's text, one "g: count" line per point.
            StringBuilder sb = new StringBuilder(base.ToString());

            #region xacc
            sb.AppendFormat("xacc :\n");
            foreach (var x in xacc)
            {
                sb.AppendFormat("\t{0}: {1}\n", x.g, x.x);
            }
            #endregion
            #region yacc
            sb.AppendFormat("yacc :\n");
            foreach (var x in yacc)
            {
                sb.AppendFormat("\t{0}: {1}\n", x.g, x.x);
            }
            #endregion
            #region zacc
            sb.AppendFormat("zacc :\n");
            foreach (var x in zacc)
            {
                sb.AppendFormat("\t{0}: {1}\n", x.g, x.x);
            }
            #endregion

            return sb.ToString();
        }
        #endregion Overrides

        #region AccStruct
        /// <summary>
        /// One calibration point: g is the acceleration as a whole number of g, and x is the raw
        /// count it was measured at.
        /// </summary>
        protected struct AccStruct
        {
            public int g;
            public uint x;
        }
        #endregion AccStruct
    }
}
