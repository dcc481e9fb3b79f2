/*
 * Maps one pressure-sensor calibration to and from a fixed 256-byte image. Read(byte[]) parses the
 * image into the inherited orders, multipliers, reference counts and pressure/temperature
 * coefficient tables. GetBytes writes the same layout back with an XOR checksum in the last byte.
 * Byte-sized fields sit in 4-byte slots padded with 0xFF, and the two coefficient tables start at
 * 32 and 132. Serial, device id, pmax and date follow from offset 232, with the checksum at 255.
 * Read(string) passes straight to the base class.
 */
using Mercury.Lib.HighLevel.Calibration.Exceptions;
using System;
using SharedLibs;
using System.Globalization;

namespace Mercury.Lib.HighLevel.Calibration
{
    public class PressureSensorCalibration : Calibration
    {
        /// <summary>
        /// Byte 242 of the image; 1 until an image is read or copied in.
        /// </summary>
        public byte deviceID { get; set; }
        /// <summary>
        /// Byte 255: whatever was found by Read, or the XOR value last computed by GetBytes.
        /// </summary>
        public byte checksum { get; set; }

        public const int TOTAL_LENGTH = 256;

        /// <summary>
        /// Width of the serial field at 232 used by GetBytes; Read uses the same width as a literal
        /// 10.
        /// </summary>
        const int SENSOR_SN_LENGTH = 10;

        /// <summary>
        /// PressureSensorCalibration constructor.
        /// </summary>
        public PressureSensorCalibration()
            : base(new SingleFloatingPointConverter(), new SingleFloatingPointConverter())
        {
            deviceID = 1;
            checksum = 0;
        }

        public PressureSensorCalibration(PressureSensorCalibration rhs)
            : base(rhs)
        {
            deviceID = rhs.deviceID;
            checksum = rhs.checksum;
        }

        public override CalibrationBase Clone()
        {
            return new PressureSensorCalibration(this);
        }

        /// <summary>
        /// Offsets: ntp 0, ntt 4, mt 8, ft0 12, npp 16, npt 20, mp 24, fp0 28, pressure
        /// coefficients from 32, temperature coefficients from 132, serial 232-241, deviceID 242,
        /// pmax 243-246, date 247-254, checksum 255.
        /// </summary>
        public override void Read(byte[] buffer)
        {
            try
            {
                if (buffer == null)
                {
                    throw new LoadCalibrationFailedException();
                }

                // A buffer shorter than 256 bytes is refused before any field changes.
                if (buffer.Length < PressureSensorCalibration.TOTAL_LENGTH)
                {
                    throw new LoadCalibrationFailedException();
                }

                int cumByteCount = 0;
                 // Only the first byte of each 4-byte slot carries the value; the other three are
                 // padding.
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


                // Reads ap.Length coefficients of 4 bytes each, so the array length decides how
                // much of 32-131 is used.
                for (int index = 0; index < ap.Length; index++)
                {
                    ap[index] = CoefficientsConverter.ConvertFromBytes(buffer, cumByteCount);
                    cumByteCount += (4);
                }
                cumByteCount = 132;
                for (int index = 0; index < at.Length; index++)
                {
                    at[index] = CoefficientsConverter.ConvertFromBytes(buffer, cumByteCount);
                    cumByteCount += (4);
                }
                cumByteCount = 232;
                sn = ByteUtilities.GetString(buffer, cumByteCount, 10);
                cumByteCount += 10;
                deviceID = buffer[cumByteCount];
                cumByteCount++;  // skip 1 byte
                BitConverter.ToSingle(buffer, cumByteCount);
                // The float is truncated toward zero, so 5000.9 becomes 5000.
                pmax = (int)BitConverter.ToSingle(buffer, cumByteCount);

                cumByteCount += 4;

                // read date:
                string dateString = ByteUtilities.GetString(buffer, cumByteCount, 8);
                date = ConvertToDateTime(dateString);
                cumByteCount += 8;


                checksum = buffer[cumByteCount];
                // Fields the image does not hold are given fixed values after parsing.
                ct = "pressure"; cu = "psia"; pt = 1; pp = 1; span = 1; zero = 0; tmin = 0; tmax = 0; pmin = 0; model = "psia";

            }
            catch
            {
                // Any failure, including a too-short buffer, reaches the caller as this one
                // exception type.
                throw new LoadCalibrationFailedException();
            }
        }

        public override void Read(string filename)
        {
            base.Read(filename);
        }

        /// <summary>
        /// Any exception during serialization is passed on to the caller; no partly filled buffer
        /// is returned.
        /// </summary>
        public override byte[] GetBytes()
        {
            // Starts all 0xFF, so any region not written, such as unused coefficient slots, stays
            // 0xFF.
            byte[] bytes = SharedLibs.ByteUtilities.Create0xFFByteArray(TOTAL_LENGTH);

            try
            {
                byte[] buffer;
                byte byteToWrite;

                int cumByteCount = 0;


                // Writes each byte-sized field into a 4-byte slot with 0xFF padding, matching
                // Read's 4-byte steps.
                byteToWrite = (byte)ntp;
                bytes[cumByteCount] = byteToWrite;
                bytes[cumByteCount + 1] = 0xFF;
                bytes[cumByteCount + 2] = 0xFF;
                bytes[cumByteCount + 3] = 0xFF;
                cumByteCount += (4);

                byteToWrite = (byte)ntt;
                bytes[cumByteCount] = byteToWrite;
                bytes[cumByteCount + 1] = 0xFF;
                bytes[cumByteCount + 2] = 0xFF;
                bytes[cumByteCount + 3] = 0xFF;
                cumByteCount += (4);

                buffer = MultiplierConverter.ConvertToBytes(mt);
                Array.Copy(buffer, 0, bytes, cumByteCount, buffer.Length);
                cumByteCount += (4);

                buffer = BitConverter.GetBytes(ft0);
                Array.Copy(buffer, 0, bytes, cumByteCount, 4);
                cumByteCount += (4);

                byteToWrite = (byte)npp;
                bytes[cumByteCount] = byteToWrite;
                bytes[cumByteCount + 1] = 0xFF;
                bytes[cumByteCount + 2] = 0xFF;
                bytes[cumByteCount + 3] = 0xFF;
                cumByteCount += (4);

                byteToWrite = (byte)npt;
                bytes[cumByteCount] = byteToWrite;
                bytes[cumByteCount + 1] = 0xFF;
                bytes[cumByteCount + 2] = 0xFF;
                bytes[cumByteCount + 3] = 0xFF;
                cumByteCount += (4);

                buffer = MultiplierConverter.ConvertToBytes(mp);
                Array.Copy(buffer, 0, bytes, cumByteCount, buffer.Length);
                cumByteCount += (4);

                buffer = BitConverter.GetBytes(fp0);
                Array.Copy(buffer, 0, bytes, cumByteCount, 4);
                cumByteCount += (4);

                // Writes (npp+1)·(ntp+1) coefficients. For example, npp = 4 and ntp = 4 give 25
                // coefficients, which fill 32-131 at 4 bytes each, so the product must not exceed
                // ap.Length.
                for (int i = 0; i < ((npp + 1) * (ntp + 1)); i++)
                {
                    buffer = CoefficientsConverter.ConvertToBytes(ap[i]);
                    Array.Copy(buffer, 0, bytes, cumByteCount, buffer.Length);   // copy pressure s coeffs
                    cumByteCount += buffer.Length;
                }
                // Jumps to the fixed start of the temperature table, which is sized by
                // (npt+1)·(ntt+1) the same way.
                cumByteCount = 132;
                for (int i = 0; i < ((npt + 1) * (ntt + 1)); i++)
                {
                    buffer = CoefficientsConverter.ConvertToBytes(at[i]);
                    Array.Copy(buffer, 0, bytes, cumByteCount, buffer.Length);   // copy temperature coeffs
                    cumByteCount += buffer.Length;
                }
                cumByteCount = 232;
                ByteUtilities.SetString(ref bytes, cumByteCount, SENSOR_SN_LENGTH, sn);
                cumByteCount += 10;

                // Device id goes at 242, right after the 10-byte serial.
                bytes[cumByteCount] = deviceID;
                cumByteCount++;  // skip 1 byte

                // Add Pmax:
                buffer = BitConverter.GetBytes((float)pmax);
                Array.Copy(buffer, 0, bytes, cumByteCount, 4);
                cumByteCount += 4;

                // The date is eight ASCII digits at 247-254, the format ConvertToDateTime parses.
                ByteUtilities.SetString(ref bytes, cumByteCount, 8, date.ToString("yyyyMMdd"));
                cumByteCount += 8;

                // Calculate checksum value (XOR):

                checksum = 0;
                // XOR of bytes 0-254, stored at 255, so the XOR of all 256 bytes is 0; bytes 0x03
                // and 0x05 alone would give 0x06.
                for (int i = 0; i < cumByteCount; i++)
                {
                    checksum = (byte)(checksum ^ bytes[i]);
                }
                bytes[cumByteCount] = checksum;

            }
            catch
            {
                throw;
            }

            return bytes;
        }

        /// <summary>
        /// Also used by the two-buffer Read of the coil-force calibration. Text that is not a valid
        /// yyyyMMdd date, for example "20211305" with month 13, yields 1 January 2000.
        /// </summary>
        protected DateTime ConvertToDateTime(string dateString)
        {
            DateTime result = DateTime.Now;

            if (DateTime.TryParseExact(dateString, "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out result))
            {
                return result;
            }
            else
            {
                return new DateTime(2000, 1, 1);
            }
        }
    }
}
