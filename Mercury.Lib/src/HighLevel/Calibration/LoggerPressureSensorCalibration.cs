/*
 * Extends a pressure sensor calibration with a logger-specific tail. Read and GetBytes hand the
 * first PressureSensorCalibration.TOTAL_LENGTH bytes to the base class and then handle two 20-byte
 * strings, seven 4-byte numeric fields and a 20-byte model string, at the same offsets and in the
 * same order. Any change to the field order must be made in both methods so the 384-byte image
 * still reads back as it was written. Reading from a file goes through the base class and then
 * resets deviceID to 0x01.
 */
namespace Mercury.Lib.HighLevel.Calibration
{
    using System;
    using Exceptions;
    using SharedLibs;

    public class LoggerPressureSensorCalibration : 
        PressureSensorCalibration
    {
        #region Public Fields

        /// <summary>
        /// Read rejects buffers shorter than this, and GetBytes returns a buffer of exactly this
        /// size; bytes not written keep the buffer's initial fill.
        /// </summary>
        public const int TOTAL_LENGTH = 384;

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// A new instance starts with device ID 0x01 and a zero checksum; the copy constructor
        /// copies both after the base state.
        /// </summary>
        public LoggerPressureSensorCalibration()
        {
            this.deviceID = 0x01;
            this.checksum = 0x00;
        }

        public LoggerPressureSensorCalibration(LoggerPressureSensorCalibration rhs)
            : base(rhs)
        {
            this.deviceID = rhs.deviceID;
            this.checksum = rhs.checksum;
        }

        #endregion

        #region Public Methods and Operators

        public override CalibrationBase Clone()
        {
            return new LoggerPressureSensorCalibration(this);
        }

        public override void Read(byte[] buffer)
        {
            // Every failure inside the try is caught and rethrown as a new
            // LoadCalibrationFailedException with no inner exception. This covers the null and
            // length checks and any out-of-range read, here or in the base.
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

                base.Read(buffer);

                // The tail starts right after the base block and takes 88 bytes (20 + 20 + 7 × 4 +
                // 20), so the base block plus 88 bytes must fit within TOTAL_LENGTH.
                int idx = 0;
                idx = PressureSensorCalibration.TOTAL_LENGTH;
                ct = ByteUtilities.GetString(buffer, idx, 20);
                idx += 20;
                cu = ByteUtilities.GetString(buffer, idx, 20);
                idx += 20;

                // BitConverter reads in the machine's byte order, so an image reads back correctly
                // only between hosts of the same endianness.
                pt = BitConverter.ToInt32(buffer, idx);
                idx += 4;
                pp = BitConverter.ToInt32(buffer, idx);
                idx += 4;
                this.span = BitConverter.ToSingle(buffer, idx);
                idx += 4;
                this.zero = BitConverter.ToSingle(buffer, idx);
                idx += 4;
                tmin = BitConverter.ToInt32(buffer, idx);
                idx += 4;
                tmax = BitConverter.ToInt32(buffer, idx);
                idx += 4;
                pmin = BitConverter.ToInt32(buffer, idx);
                idx += 4;
                model = ByteUtilities.GetString(buffer, idx, 20);
                idx += 20;
            }
            catch
            {
                throw new LoadCalibrationFailedException();
            }
        }

        public override void Read(string filename)
        {
            base.Read(filename);
            // Whatever the file contained, the device ID is forced back to 0x01 after the base
            // read.
            this.deviceID = 0x01;
        }

        public override byte[] GetBytes()
        {
            byte[] buffer = ByteUtilities.Create0xFFByteArray(TOTAL_LENGTH);

            try
            {
                // Only the first PressureSensorCalibration.TOTAL_LENGTH bytes of the base image
                // are kept, and the tail written below fills the bytes after them.
                Array.Copy(base.GetBytes(), buffer, PressureSensorCalibration.TOTAL_LENGTH);

                int idx = 0;
                idx = PressureSensorCalibration.TOTAL_LENGTH;
                ByteUtilities.SetString(ref buffer, idx, 20, ct);
                idx += 20;
                ByteUtilities.SetString(ref buffer, idx, 20, cu);
                idx += 20;
                Array.Copy(BitConverter.GetBytes(pt), 0, buffer, idx, 4);
                idx += 4;
                Array.Copy(BitConverter.GetBytes(pp), 0, buffer, idx, 4);
                idx += 4;
                Array.Copy(BitConverter.GetBytes(this.span), 0, buffer, idx, 4);
                idx += 4;
                Array.Copy(BitConverter.GetBytes(this.zero), 0, buffer, idx, 4);
                idx += 4;
                Array.Copy(BitConverter.GetBytes(tmin), 0, buffer, idx, 4);
                idx += 4;
                Array.Copy(BitConverter.GetBytes(tmax), 0, buffer, idx, 4);
                idx += 4;
                Array.Copy(BitConverter.GetBytes(pmin), 0, buffer, idx, 4);
                idx += 4;
                ByteUtilities.SetString(ref buffer, idx, 20, model);
                idx += 20;
            }
            catch
            {
                // Exceptions pass through unchanged here, whereas Read wraps every failure in
                // LoadCalibrationFailedException.
                throw;
            }

            return buffer;
        }

        #endregion

    }
}
