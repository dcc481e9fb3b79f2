/*
 * Holds an RTD table of up to len points, each pairing a 24-bit count (rtdx) with a float reading
 * (rtdr), along with a serial number, temperature limits, date, device ID and an XOR checksum.
 * Read and GetBytes share one 384-byte image with fixed offsets: serial at 1, point count at 12,
 * 3-byte counts from 13, floats from 0x80, limits at 0xE4, date at 0xEC, device ID at 254 and
 * checksum at 255. GetTransmitterBytes builds a separate 256-byte image on the same offsets, with
 * the byte order of points reversed and at most 25 points. Reading and writing by file name switch
 * the extension to RTD_EXT, and the pressure methods are not supported.
 */
namespace Mercury.Lib.HighLevel.Calibration
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Text.RegularExpressions;
    using Exceptions;
    using SharedLibs;

    /// <summary>
    /// Encapsulates calibration for a built in temperature sensor.
    /// </summary>
    public class LoggerRTDSensorCalibration : RTDCalibration
    {
        #region Public Fields

        /// <summary>
        /// Read rejects buffers shorter than this. GetBytes fills bytes 0 to 255 and leaves the
        /// rest at the buffer's initial fill.
        /// </summary>
        public const int TOTAL_LENGTH = 384;

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets or sets the device identifier associated with this calibration.
        /// </summary>
        public byte deviceID
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the checksum specifying the calibration's integrity.
        /// </summary>
        public byte checksum
        {
            get;
            set;
        }
        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Initializes new instance of <see cref="LoggerRTDSensorCalibration"/>.
        /// </summary>
        public LoggerRTDSensorCalibration()
            : base(null, null)
        {
        }
        /// <summary>
        /// Initializes new instance of <see cref="LoggerRTDSensorCalibration"/>.
        /// </summary>
        /// <param name="rhs">The source instance.</param>
        public LoggerRTDSensorCalibration(LoggerRTDSensorCalibration rhs)
            : base(rhs)
        {
        }

        #endregion

        #region Public Methods

        /// <see cref="CalibrationBase.Clone"/>
        public override CalibrationBase Clone()
        {
            return new LoggerRTDSensorCalibration(this);
        }

        public override void Read(byte[] buffer)
        {
            try
            {
                if (buffer == null)
                {
                    throw new LoadCalibrationFailedException();
                }

                if (buffer.Length < TOTAL_LENGTH)
                {
                    throw new LoadCalibrationFailedException();
                }

                // rtdxbytes is reused for every point. Its fourth byte is set to zero, so the
                // three stored bytes become the low bytes of a UInt32 in the machine's byte order.
                byte[] rtdxbytes = new byte[4];

                // Bytes 0 and 11 are skipped, so the serial number is bytes 1 to 10, the point
                // count is byte 12, and the counts start at byte 13.
                int byteNdx = 0;
                byteNdx++;
                this.sn = ByteUtilities.GetString(buffer, byteNdx, 10);

                byteNdx += 10;
                byteNdx++;
                byte byte132 = buffer[byteNdx];
                this.len = byte132;
                byteNdx++;
                // The table is reallocated to exactly the stored count n, and the counts take
                // bytes 13 to 13 + 3n − 1. A count large enough to run past the buffer throws,
                // which is reported as LoadCalibrationFailedException.
                this.rtdarray = new RTDStruct[byte132];
                for (int i = 0; i < byte132; i++)
                {
                    rtdxbytes[0] = buffer[byteNdx];
                    rtdxbytes[1] = buffer[byteNdx + 1];
                    rtdxbytes[2] = buffer[byteNdx + 2];
                    rtdxbytes[3] = 0;
                    this.rtdarray[i].rtdx = BitConverter.ToUInt32(rtdxbytes, 0);
                    byteNdx += 3;
                }

                // Readings start at the fixed offset 0x80 no matter how many counts came before,
                // and the block up to 0xE4 has room for 25 floats.
                byteNdx = 0x80;
                for (int i = 0; i < byte132; i++)
                {
                    this.rtdarray[i].rtdr = BitConverter.ToSingle(buffer, byteNdx);
                    byteNdx += 4;
                }

                byteNdx = 0xE4;
                // Limits are stored as floats and truncated to int here; GetBytes writes them back
                // as floats.
                this.tmin = (int)BitConverter.ToSingle(buffer, byteNdx);
                byteNdx += 4;
                this.tmax = (int)BitConverter.ToSingle(buffer, byteNdx);
                byteNdx += 4;

                string d1 = ByteUtilities.GetString(buffer, byteNdx, 8);
                // A date string that cannot be parsed becomes the fixed fallback date from
                // ConvertToDateTime instead of raising an error.
                this.date = ConvertToDateTime(d1);
                byteNdx += 8;

                // Reserved for Wifi
                byteNdx += 10;

                // After the reserved bytes the index is 254, so the device ID is byte 254 and the
                // checksum is byte 255. The stored checksum is taken as it is and not recomputed.
                this.deviceID = buffer[byteNdx++];
                           
                this.checksum = buffer[byteNdx++];
            }
            catch
            {
                throw new LoadCalibrationFailedException();
            }
        }

        public override void Read(string filename)
        {
            // The extension is replaced, so any name passed in is read as the RTD_EXT file with
            // the same base name. A missing file raises CalibrationFileNotFoundException naming
            // the changed path.
            string trimmedFilename = System.IO.Path.ChangeExtension(filename, RTD_EXT);

            FileInfo fileInfo = new FileInfo(trimmedFilename);
            if (fileInfo != null)
            {
                if (!fileInfo.Exists)
                {
                    throw new CalibrationFileNotFoundException(trimmedFilename);
                }
            }

            this.ReadFromRTDFile(trimmedFilename);
        }

        public override void Write(string filename)
        {
            string trimmedFilename= System.IO.Path.ChangeExtension(filename, RTD_EXT);
            // Write uses the same extension switch, so Write and Read given one name address the
            // same file.
            WriteToRTDFile(trimmedFilename);
        }

        public override byte[] GetBytes()
        {
            byte[] buffer = ByteUtilities.Create0xFFByteArray(TOTAL_LENGTH);

            try
            {
                byte[] bytes;

                int byteNdx = 0;

                byteNdx++;
                ByteUtilities.SetString(ref buffer, byteNdx, 10, this.sn);

                byteNdx += 10;

                byteNdx++;

                // The count byte is len, or 0 when there is no table. The loops below write only
                // min(len, table length) points, so the count byte can exceed the number of points
                // actually written.
                if (this.rtdarray != null)
                {
                    buffer[byteNdx] = (byte)this.len;
                }
                else
                {
                    buffer[byteNdx] = 0;
                }

                byteNdx++;
                for (int i = 0; (this.rtdarray != null) && (i < this.rtdarray.Length) && (i < this.len); i++)
                {
                    bytes = BitConverter.GetBytes(this.rtdarray[i].rtdx);
                    // Each count keeps the first three bytes of BitConverter's output, in the
                    // order Read reassembles them; on a little-endian host these are the low 24
                    // bits.
                    buffer[byteNdx] = bytes[0];
                    buffer[byteNdx + 1] = bytes[1];
                    buffer[byteNdx + 2] = bytes[2];
                    byteNdx += 3;
                }

                byteNdx = 0x80;

                for (int i = 0; (this.rtdarray != null) && (i < this.rtdarray.Length) && (i < this.len); i++)
                {
                    bytes = BitConverter.GetBytes(this.rtdarray[i].rtdr);
                    Array.Copy(bytes, 0, buffer, byteNdx, 4);
                    byteNdx += 4;
                }

                byteNdx = 0xE4;

                bytes = BitConverter.GetBytes((float)this.tmin);
                Array.Copy(bytes, 0, buffer, byteNdx, 4);
                byteNdx += 4;

                bytes = BitConverter.GetBytes((float)this.tmax);
                Array.Copy(bytes, 0, buffer, byteNdx, 4);
                byteNdx += 4;

                // The date is written as eight yyyyMMdd characters, the format ConvertToDateTime
                // parses back.
                ByteUtilities.SetString(ref buffer, byteNdx, 8, this.date.ToString("yyyyMMdd"));
                byteNdx += 8;

                // Reserved for Wifi
                byteNdx += 10;

                // At this point byteNdx is 254 (0xE4 + 4 + 4 + 8 + 10). The device ID byte is
                // always written as 0x01 here, not taken from deviceID.
                buffer[byteNdx] = 0x01;
                byteNdx++;
            
                // The checksum is the XOR of bytes 0 to 254 and is stored in byte 255. Calling
                // GetBytes also overwrites the checksum property with this value.
                this.checksum = 0;

                for (int i = 0; i < byteNdx; i++)
                {
                    this.checksum ^= buffer[i];
                }

                buffer[byteNdx] = this.checksum;
                byteNdx++;
            }
            catch
            {
                throw;
            }

            return buffer;
        }

        public byte[] GetTransmitterBytes()
        {
            // The transmitter image is 256 bytes, each 0xFF until overwritten, with the checksum
            // in the last byte.
            byte[] buffer = new byte[256];

            for (int i = 0; i < buffer.Length; ++i)
            {
                buffer[i] = 0xFF;
            }

            // Serial Number
            int byteNdx = 0;
            // Up to 10 characters of sn go to bytes 1 to 10. sn must not be null, and
            // Convert.ToByte throws for any character above 255.
            if (this.sn.Length > 0)
            {
                char[] sn = this.sn.ToCharArray();
                byteNdx = 10;
                if (sn.Length < 10)
                {
                    byteNdx = sn.Length;
                }

                for (int i = 0; i < byteNdx; ++i)
                {
                    buffer[i + 1] = Convert.ToByte(sn[i]);
                }
            }

            // RTD vector
            byteNdx = 25;
            // At most 25 points are sent. With len 30 the count byte is 25, the counts fill bytes
            // 13 to 87 and the readings fill bytes 128 to 227, just before the limits at 228.
            // rtdarray must hold at least this many entries.
            if (len < byteNdx)
            {
                byteNdx = len;
            }

            buffer[12] = Convert.ToByte(byteNdx);
            for (int i = 0; i < byteNdx; ++i)
            {
                var ndx = 3 * i + 13;
                byte[] temp = new byte[4];
                temp = BitConverter.GetBytes(this.rtdarray[i].rtdx);
                // Each count is written with the byte order reversed from BitConverter's output;
                // on a little-endian host the high byte comes first.
                buffer[ndx++] = temp[2];
                buffer[ndx++] = temp[1];
                buffer[ndx] = temp[0];
            }

            float rtdMin = float.MaxValue;
            float rtdMax = float.MinValue;
            // RTD resistance reading
            for (int i = 0; i < byteNdx; ++i)
            {
                int ndx = 4 * i + 128;
                byte[] temp = new byte[4];
                temp = BitConverter.GetBytes(this.rtdarray[i].rtdr);
                // Readings are also written with their four bytes reversed from BitConverter's
                // order.
                buffer[ndx++] = temp[3];
                buffer[ndx++] = temp[2];
                buffer[ndx++] = temp[1];
                buffer[ndx] = temp[0];
                // The limits sent are the smallest and largest rtdr among the sent points, not
                // tmin or tmax. With no points they stay float.MaxValue and float.MinValue.
                rtdMin = this.rtdarray[i].rtdr < rtdMin ? this.rtdarray[i].rtdr : rtdMin;
                rtdMax = this.rtdarray[i].rtdr > rtdMax ? this.rtdarray[i].rtdr : rtdMax;
            }

            // Min and Max temperatures
            byte[] limitBytes = new byte[4];
            // Limits are written in BitConverter's order, unlike the reversed readings.
            limitBytes = BitConverter.GetBytes(rtdMin);
            buffer[228] = limitBytes[0];
            buffer[229] = limitBytes[1];
            buffer[230] = limitBytes[2];
            buffer[231] = limitBytes[3];

            limitBytes = BitConverter.GetBytes(rtdMax);
            buffer[232] = limitBytes[0];
            buffer[233] = limitBytes[1];
            buffer[234] = limitBytes[2];
            buffer[235] = limitBytes[3];

            // Date
            string d1 = string.Format("{0:yyyyMMdd}", this.date);
            // The formatted date is also printed to the console.
            Console.WriteLine(d1);
            char[] date = d1.ToCharArray();
            for (int i = 0; i < date.Length && i < 8; ++i)
            {
                buffer[236 + i] = Convert.ToByte(date[i]);
            }

            // DeviceId
            buffer[254] = (byte)this.deviceID;

            // Checksum
            byte checksum = 0;
            // This is the same XOR over bytes 0 to 254 as in GetBytes, but the result stays local
            // and the checksum property is unchanged. Here the device byte comes from deviceID.
            for (int i = 0; i < buffer.Length - 1; ++i)
            {
                checksum ^= buffer[i];
            }

            buffer[255] = checksum;

            return buffer;
        }
        /// <summary>
        /// This calibration has no pressure or temperature computation, so each of the three
        /// calculation overrides throws NotSupportedException.
        /// </summary>
        public override double CalculatePressure(double xp, double xt)
        {
            throw new NotSupportedException();
        }

        public override double CalculateTemperature(double xp, double xt)
        {
            throw new NotSupportedException();
        }

        public override double CompensatePressure(double zint, double maxcalp)
        {
            throw new NotSupportedException();
        }

        #endregion

        #region Protected Methods and Operators

        /// <summary>
        /// Parses exactly eight yyyyMMdd digits with the invariant culture. Any other input,
        /// including an empty or short string, gives the fixed fallback date instead of throwing.
        /// </summary>
        protected DateTime ConvertToDateTime(string dateString)
        {
            DateTime dateTime = DateTime.Now;
            if (!DateTime.TryParseExact(dateString, "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out dateTime))
            {
                dateTime = new DateTime(2000, 1, 1);
            }

            return dateTime;
        }

        /// <see cref="RTDCalibration.ReadFromRTDFile"/>
        protected override void ReadFromRTDFile(string filename)
        {
            const string CAL_DATE_REGEX = "Calibration Date:,(.*)";

            try
            {
                // The device ID is set before parsing because the text format read below has no
                // device ID field.
                this.deviceID = 0x01;

                using (FileStream fs = new FileStream(filename, FileMode.Open, FileAccess.Read))
                {
                    using (StreamReader sr = new StreamReader(fs))
                    {
                        string line = sr.ReadLine();
                        // The serial number is the second comma-separated field of the first line,
                        // trimmed, or empty when that line has no comma. A file with no lines
                        // throws here and is reported as LoadCalibrationFromFileFailedException.
                        string[] values = line.Split(',');
                        if (values != null)
                        {
                            if (values.Length > 1)
                            {
                                this.sn = values[1].Trim();
                            }
                            else
                            {
                                this.sn = string.Empty;
                            }
                        }

                        line = sr.ReadLine();

                        // In the second line, group 1 captures the text after the label, which is
                        // parsed with the current culture; if parsing fails, the fixed fallback
                        // date is used.
                        var regex = new Regex(CAL_DATE_REGEX);
                        var match = regex.Match(line);
                        if (match.Groups.Count > 0)
                        {
                            line = match.Groups[1].ToString();
                        }

                        DateTime dateTime = DateTime.Now;
                        if (DateTime.TryParse(line, null, DateTimeStyles.None, out dateTime))
                        {
                            this.date = dateTime;
                        }
                        else
                        {
                            this.date = new DateTime(2000, 1, 1);
                        }

                        // blank line
                        line = sr.ReadLine();
                        // coefficient descriptor "Polynomial Coefficients..."
                        line = sr.ReadLine();
                        // column header "a,b,c,d,e,Minimum..."
                        line = sr.ReadLine();
                        // unit descriptor "no units,Counts..."
                        line = sr.ReadLine();

                        List<string> readings = new List<string>();

                        // Data lines are read until a blank line, the end of the file, or
                        // rtdarray.Length lines. The existing table's length sets the capacity,
                        // and the table is not reallocated.
                        for (int i = 0; i < rtdarray.Length; i++)
                        {
                            line = sr.ReadLine();
                            if (string.IsNullOrEmpty(line))
                            {
                                break;
                            }

                            readings.Add(line);
                        }

                        this.len = 0;
                        for (int i = 0; i < readings.Count; ++i)
                        {
                            string[] columns = readings[i].Split(',');
                            // A line shorter than two characters ends parsing. Otherwise column 0
                            // is the reading, parsed with the invariant culture, and column 1 is
                            // the count; a line without a comma throws and fails the whole load.
                            if (readings[i].Length < 2)
                            {
                                break;
                            }

                            this.rtdarray[i].rtdr = Convert.ToSingle(columns[0].Trim(), CultureInfo.InvariantCulture);
                            this.rtdarray[i].rtdx = Convert.ToUInt32(columns[1].Trim());

                            // tmin and tmax are widened by each reading and truncated to int,
                            // starting from whatever values they held before this call.
                            this.tmin = (int)Math.Min(tmin, rtdarray[i].rtdr);
                            this.tmax = (int)Math.Max(tmax, rtdarray[i].rtdr);

                            // len ends as the number of rows parsed, for example 3 after three
                            // data lines followed by a blank line.
                            len++;
                        }
                    }
                }
            }
            catch
            {
                // Any failure, including a parse error or a short file, is reported as
                // LoadCalibrationFromFileFailedException without the original exception attached.
                throw new LoadCalibrationFromFileFailedException();
            }
        }
        #endregion
    }
}
