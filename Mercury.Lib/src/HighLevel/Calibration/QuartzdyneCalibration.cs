/*
 * Converts a 256-byte quartz calibration image to and from the inherited calibration fields, and
 * loads or saves that image as an Intel HEX text file through the IntelHexParser serializer.
 * GetQuartzBytes builds the image with a BCD serial and date, signed-byte ranges, big-endian
 * coefficient words and a final checksum byte. ReadQuartzBytes reverses that layout, fills in the
 * fields the image lacks, checks the stored checksum and rebuilds a full model string. ReadHex and
 * WriteHex wrap those two methods with file access, while the Read, Write and GetBytes overrides
 * keep the base-class format.
 */
using System;
using Mercury.Lib.HighLevel.Calibration.Exceptions;
using SharedLibs;
using System.Linq;
using Mercury.Lib.HighLevel.Calibration.IntelHexParser;
using System.IO;


namespace Mercury.Lib.HighLevel.Calibration
{
    public class QuartzdyneCalibration : Calibration
    {
        /// <summary>
        /// True until ReadQuartzBytes compares the stored checksum with one computed over the
        /// image.
        /// </summary>
        public bool ChecksumMatch { get { return checksumMatch; } set { checksumMatch = value; } }

        private byte checksum;
        private bool checksumMatch = true;

        public QuartzdyneCalibration(IFloatingPointConverter multiplierConverter, IFloatingPointConverter coefficientsConverter)
            : base(multiplierConverter, coefficientsConverter)
        {
            IsQuartz = true;
        }

        public QuartzdyneCalibration(QuartzdyneCalibration rhs)
            : base(rhs)
        {

        }

        /** GENERATE A BYTE ARRAY THAT REPRESENTS THE ENTIRE QUARTZDYNE FILE. **/
        public byte[] GetQuartzBytes()
        {
            // Zero-filled, so coefficient slots with no matching array entry stay 0.
            byte[] buffer = ByteUtilities.Create0x00ByteArray(256);
            int pos = 0;
            byte[] byteBuf;
            //addr 0-5
            buffer[pos++] = (byte)0x0D;
            // Bytes 0-4 are a fixed header that ReadQuartzBytes skips.
            buffer[pos++] = (byte)0x01;
            buffer[pos++] = (byte)0x01;
            buffer[pos++] = (byte)0x23;
            buffer[pos++] = (byte)0x0D;

            //addr 5-8 - SN
            Int32 sn = Convert.ToInt32(this.sn);
            byteBuf = new byte[3];
            // Packs the six lowest decimal digits as BCD, two per byte, most significant byte
            // first: 123456 becomes 0x12 0x34 0x56. Convert.ToInt32 throws when sn is not numeric.
            for (int i = 0; i < 3; i++)
            {
                buffer[pos + 2 - i] = (byte)(sn % 10);
                sn /= 10;
                buffer[pos + 2 - i] |= (byte)((sn % 10) << 4);
                sn /= 10;
            }
            pos += 3;

            //addr 8-16 - Model
            string model = this.model;
            // Only the part before the first '-' is stored; ReadQuartzBytes appends the pressure
            // and temperature again.
            if (this.model.Contains("-"))
            {
                model = (this.model.Substring(0, this.model.IndexOf("-")));
            }

            // The NUL terminator is added and the name is cut or zero-padded to 8 bytes, so
            // "DXB012" takes 6 bytes followed by two zeros.
            byte[] cal_Ascii = System.Text.Encoding.ASCII.GetBytes(model + "\0");
            for (int i = 0; i < 8; i++)
            {
                if (cal_Ascii.Length <= i)
                {
                    buffer[pos++] = 0;
                }
                else
                {
                    buffer[pos++] = cal_Ascii[i];
                }
            }
            //addr 16-20 - Date
            sn = date.Year;
            byteBuf = new byte[2];
            // Year in BCD over two bytes: 2021 becomes 0x20 0x21.
            for (int i = 0; i < 2; i++)
            {
                buffer[pos + 1 - i] = (byte)(sn % 10);
                sn /= 10;
                buffer[pos + 1 - i] |= (byte)((sn % 10) << 4);
                sn /= 10;
            }
            pos += 2;
            // Month and day are one BCD byte each, so July becomes 0x07.
            sn = date.Month;
            buffer[pos] = (byte)(sn % 10);
            sn /= 10;
            buffer[pos] |= (byte)((sn % 10) << 4);
            sn /= 10;
            pos++;
            sn = date.Day;
            buffer[pos] = (byte)(sn % 10);
            sn /= 10;
            buffer[pos] |= (byte)((sn % 10) << 4);
            sn /= 10;
            pos++;

            //addr 20-24 - pres-temp range
            sbyte pmin = (sbyte)(this.pmin / 1000);
            // Pressures are stored in whole thousands by integer division, so 16000 and 16500 both
            // become 16; the signed byte limits the stored value to -128..127.
            sbyte pmax = (sbyte)(this.pmax / 1000);

            // Temperatures are stored in steps of 5, so 177 becomes 35 and reads back as 175.
            sbyte tmin = (sbyte)(this.tmin / 5);
            sbyte tmax = (sbyte)(this.tmax / 5);

            buffer[pos++] = (byte)pmin;
            buffer[pos++] = (byte)pmax;
            buffer[pos++] = (byte)tmin;
            buffer[pos++] = (byte)tmax;

            //addr 24-140 - Coeff Pres
            buffer[pos++] = (byte)0x01;
            buffer[pos++] = (byte)0x03;

            buffer[pos++] = (byte)npp;
            buffer[pos++] = (byte)ntp;
            // Writes the first four BitConverter bytes of span in reverse order, giving a
            // big-endian word on a little-endian host; ReadQuartzBytes reverses them again.
            byteBuf = BitConverter.GetBytes(span);
            for (int i = 3; i >= 0; i--)
            {
                buffer[pos++] = byteBuf[i];
            }

            // Fixed words at 32-39, not taken from any field; ReadQuartzBytes skips them.
            buffer[pos++] = (byte)0x37;
            buffer[pos++] = (byte)0x8D;
            buffer[pos++] = (byte)0x34;
            buffer[pos++] = (byte)0x66;

            buffer[pos++] = 0;
            buffer[pos++] = 0;
            buffer[pos++] = 0;
            buffer[pos++] = 0;

            // 25 pressure slots at 40-139. Each entry is rounded to Int32 by Convert.ToInt32, with
            // midpoints going to even so 2.5 becomes 2, and a value outside Int32 throws
            // OverflowException.
            for (int i = 0; i < 25; i++)
            {
                if (i < ap.Length)
                {
                    byteBuf = BitConverter.GetBytes(Convert.ToInt32(ap[i]));
                    for (int j = 3; j >= 0; j--)
                    {
                        buffer[pos++] = byteBuf[j];
                    }
                }
                else
                {
                    pos += 4;
                }
            }
            //addr 140-252 - Coeff Temp
            buffer[pos++] = 2; //0x02
            buffer[pos++] = 3; //0x03
            // The temperature section at 140-155 repeats the pressure header shape, with the same
            // span value.
            buffer[pos++] = (byte)npt;
            buffer[pos++] = (byte)ntt;
            byteBuf = BitConverter.GetBytes(span);
            for (int i = 3; i >= 0; i--)
            {
                buffer[pos++] = byteBuf[i];
            }


            buffer[pos++] = 0x39;
            buffer[pos++] = 0xE6;
            buffer[pos++] = 0x66;
            buffer[pos++] = 0x66;

            // Fixed bytes at 152-155 that ReadQuartzBytes skips.
            buffer[pos++] = 0;
            buffer[pos++] = 1;
            buffer[pos++] = 28;
            buffer[pos++] = 113;

            // 24 temperature slots at 156-251, rounded and ordered like the pressure slots.
            for (int i = 0; i < 24; i++)
            {
                if (i < at.Length)
                {
                    byteBuf = BitConverter.GetBytes(Convert.ToInt32(at[i]));
                    for (int j = 3; j >= 0; j--)
                    {
                        buffer[pos++] = byteBuf[j];
                    }
                }
                else
                {
                    pos += 4;
                }
            }

            //addr 252-255 - Trim Coeff P
            buffer[pos++] = 0xFF;
            buffer[pos++] = 0x00;
            buffer[pos++] = 0x00;
            //addr 255 - checksum
            buffer[pos] = QuartzdyneChecksum(buffer);
            return buffer;
        }

        public void ReadQuartzBytes(byte[] buffer)
        {
            try
            {

                // The index stops at 4, so the serial loop below (x = 1..3) reads bytes 5-7.
                int i = 0;
                i += 2;
                i += 2;


                string digits = "";
                for (int x = 1; x < 4; x++)
                {
                    // Each byte gives two decimal digits from its nibbles, so 0x01 0x23 0x45
                    // becomes "012345"; the next step strips the single leading zero to give
                    // "12345".
                    digits += String.Format("{0}", (buffer[i + x] & 0xF0) >> 4);
                    digits += String.Format("{0}", buffer[i + x] & 0x0F);
                }

                this.sn = digits;

                if (this.sn.StartsWith("0"))
                {
                    this.sn = this.sn.Substring(1, this.sn.Length - 1);
                }

                i += 4;
                byte[] cal_Ascii = new byte[8];
                for (int j = 0; j < 8; j++)
                {
                    cal_Ascii[j] = buffer[i + j];
                }
                // Trailing NULs from the 8-byte field are removed, so a 6-character name comes
                // back at length 6.
                this.model = System.Text.Encoding.ASCII.GetString(cal_Ascii).TrimEnd('\0');


                i += 8;
                digits = "";
                // Four BCD bytes become eight digits: 0x20 0x21 0x07 0x05 gives "20210705", which
                // is 5 July 2021. Digits that do not form a valid date throw and are wrapped
                // below.
                for (int j = 0; j < 4; j++)
                {
                    digits += String.Format("{0}", (buffer[i + j] & 0xF0) >> 4);
                    digits += String.Format("{0}", buffer[i + j] & 0x0F);
                }
                string year = digits.Substring(0, 4);
                string month = digits.Substring(4, 2);
                string day = digits.Substring(6, 2);
                this.date = new DateTime(Convert.ToInt32(year), Convert.ToInt32(month), Convert.ToInt32(day));

                i += 4;
                // The arithmetic gives back the byte value (~b + 1 = -b, then times -1), and the
                // sbyte cast reads it as signed: 0xFE becomes -2, so pmin is -2000.
                this.pmin = (sbyte)((~(buffer[i++]) + 1) * -1) * 1000;
                this.pmax = (sbyte)((~(buffer[i++]) + 1) * -1) * 1000;
                this.tmin = (sbyte)((~(buffer[i++]) + 1) * -1) * 5;
                this.tmax = (sbyte)((~(buffer[i++]) + 1) * -1) * 5;
                // With this substitution, a tmax of 177 written as 35 comes back as 177.
                if (tmax == 175) tmax = 177; //cal mgr does not accept this number
                i++; //0x01
                i++; //0x03

                // npp and ntp are at 26 and 27, read as signed bytes in the same way.
                this.npp = ((sbyte)((~(buffer[i++]) + 1) * -1));
                this.ntp = ((sbyte)((~(buffer[i++]) + 1) * -1));

                byte[] byteHelper = new byte[4];

                //pres span
                for (int j = 0; j < 4; j++)
                {
                    // Reverses the big-endian word at 28-31 into native order before converting it
                    // to a float.
                    byteHelper[3 - j] = buffer[i + j];
                }
                i += 4;
                this.span = BitConverter.ToSingle(byteHelper, 0);
                i += 4; //pres span over range
                i += 4;

                // Fills ap[0..24] from 40-139, so ap needs at least 25 entries or the read fails.
                for (int j = 0; j < 25; j++)
                {
                    for (int jj = 0; jj < 4; jj++)
                    {
                        byteHelper[3 - jj] = buffer[i + jj];
                    }
                    i += 4;
                    this.ap[j] = Convert.ToDouble(BitConverter.ToInt32(byteHelper, 0));
                }
                i++;//0x02
                i++;//0x03
                // npt and ntt are at 142 and 143.
                this.npt = ((sbyte)((~(buffer[i++]) + 1) * -1));
                this.ntt = ((sbyte)((~(buffer[i++]) + 1) * -1));
                //temp span
                for (int j = 0; j < 4; j++)
                {
                    byteHelper[3 - j] = buffer[i + j];
                }
                i += 4;
                // span is replaced by the temperature-section value at 144-147; GetQuartzBytes
                // writes one span to both sections, so a round trip keeps it.
                this.span = BitConverter.ToSingle(byteHelper, 0);
                i += 4; //temp span over range
                i += 4;


                // Fills at[0..23] from 156-251.
                for (int j = 0; j < 24; j++)
                {
                    for (int ii = 0; ii < 4; ii++)
                    {
                        byteHelper[3 - ii] = buffer[i + ii];
                    }
                    i += 4;
                    this.at[j] = Convert.ToDouble(BitConverter.ToInt32(byteHelper, 0));
                }


                // The image holds no reference counts, multipliers or zero, so these fields get
                // fixed values.
                ft0 = 0;
                fp0 = 0;
                mp = 5.960464477539063E-08;
                mt = 5.960464477539063E-08;
                this.zero = 0;

                // Skips the trim bytes at 252-254, leaving i at 255.
                i += 3; //trim coef

                this.checksum = buffer[i];
                // A mismatch is only recorded in ChecksumMatch and does not stop the load.
                checksumMatch = (this.checksum == QuartzdyneChecksum(buffer));

                pp = 1; pt = 1;

                // A bare 6-character name gets the pressure in thousands and the temperature
                // appended: "DXB012" with pmax 16000 and tmax 177 becomes "DXB012-16-177", the
                // full model string GetQuartzBytes cut at its first '-'.
                if (model.Length == 6)
                {
                    model = String.Format("{0}-{1}-{2}", model, this.pmax / 1000, this.tmax);
                }
                else if (string.IsNullOrEmpty(model) || model == "????????")
                {
                    // An empty name or one of eight '?' characters gets the "DXB012" prefix.
                    model = String.Format("DXB012-{0}-{1}", this.pmax / 1000, this.tmax);
                }

            }
            catch
            {
                // Any parsing failure, such as a short buffer or bad date digits, reaches the
                // caller as this one exception type, and the original is not kept.
                throw new LoadQuartzdyneCalibrationFailedException();
            }
        }

        /** LOAD A QUARTZDYNE FROM THE CALIBRATION FILE **/
        public void ReadHex(string filename)
        {
            try
            {
                string data = File.ReadAllText(filename);
                var deserializer = new Serializer();
                // HEX-record checksum errors are set to be ignored here; the image's own checksum
                // is still compared in ReadQuartzBytes.
                deserializer.IgnoreChecksumErrors = true;
                var memory = deserializer.Deserialize(data);
                ReadQuartzBytes(memory);
            }
            catch
            {
                throw new LoadCalibrationFromFileFailedException();
            }
        }

        /** WRITE A QUARTZDYNE TO THE CALIBRATION FILE **/
        public void WriteHex(string filename)
        {
            try
            {

                var serializer = new Serializer();
                byte[] memory = GetQuartzBytes();
                var serializedData = serializer.Serialize(memory);

                // Makes sure the file ends with a line break.
                if (serializedData[serializedData.Length - 1] != '\n')
                    serializedData += Environment.NewLine;

                File.WriteAllText(filename, serializedData);
            }
            catch
            {
                // Failures building, serializing or writing the image all come out as this
                // exception.
                throw new DownloadCalibrationFailedException();
            }

        }

        public override CalibrationBase Clone()
        {
            return new QuartzdyneCalibration(this);
        }

        public override void Read(byte[] buffer)
        {
            base.Read(buffer);
        }

        public override void Read(string filename)
        {
            base.Read(filename);
        }

        public override void Write(string filename)
        {
            base.Write(filename);
        }

        public override byte[] GetBytes()
        {
            return base.GetBytes();
        }

        /** HELPER TO GENERATE A QUARTZDYNE CHECKSUM **/
        private byte QuartzdyneChecksum(byte[] buffer)
        {
            if (buffer == null)
            {
                throw new ArgumentNullException("ERROR: Buffer can't be null.");
            }

            // Sums every byte except the last (the checksum slot) modulo 256 and negates the sum,
            // so all 256 bytes together sum to 0 modulo 256. A sum of 0x1234 keeps 0x34 and gives
            // 0xCC.
            byte checksum = 0;
            int length = buffer.Length;
            if (length > 0)
            {
                checksum = buffer[0];
            }
            for (int i = 1; i < length - 1; i++)
            {
                checksum = (byte)(checksum + buffer[i]);
            }
            return (byte)(0 - checksum);
        }

    }
}
