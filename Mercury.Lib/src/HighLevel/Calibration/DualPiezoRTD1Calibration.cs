using System;
using SharedLibs;
using Mercury.Lib.HighLevel.Calibration.Exceptions;
using System.IO;
using System.Text;

namespace Mercury.Lib.HighLevel.Calibration
{
    /// <summary>
    /// The DualPiezoRTD1Calibration class
    /// </summary>
    public class DualPiezoRTD1Calibration : DualPiezoCalibration, ICalculateRTDTemperature
    {
        #region Constants

        /// <summary>
        /// The length of the calibration
        /// </summary>
        public new const int TOTAL_LENGTH = 640;

        #endregion //Constants

        #region Member Vars

        /// <summary>
        /// The RTD1 calibration
        /// </summary>
        protected RTD1Calibration rtd1Cal = new RTD1Calibration((UInt16)2);

        /// <summary>
        /// Whether the dual cal was loaded as dual
        /// </summary>
        public bool DualCalLoaded = true;

        public bool RtdLoaded = true;

        #endregion Member Vars
        #region Constructor

        public DualPiezoRTD1Calibration() : base()
        {
            this.rtd1Cal.Rref = 3000.0f;
        }//DualPiezoRTD1Calibration()

        public DualPiezoRTD1Calibration(DualPiezoRTD1Calibration rhs) : base(rhs)
        {
            this.rtd1Cal = new RTD1Calibration(rhs.rtd1Cal);
            this.DualCalLoaded = rhs.DualCalLoaded;
            this.RtdLoaded = rhs.RtdLoaded;
        }//DualPiezoRTD1Calibration

        #endregion //Constructor

        #region Methods

        /// <summary>
        /// Make a deep copy of this object
        /// </summary>
        /// <returns>The clone</returns>
        public override CalibrationBase Clone()
        {
            return new DualPiezoRTD1Calibration(this);
        }//Clone

        /// <summary>
        /// Reads a byte buffer into this instance of the class
        /// </summary>
        /// <param name="buffer">Byte buffer to read</param>
        public override void Read(byte[] buffer)
        {
            if (buffer == null)
                throw new LoadCalibrationFailedException();
            else if (buffer.Length < TOTAL_LENGTH)
                throw new LoadCalibrationFailedException();

            // Read in the default packet
            base.Read(buffer);

            try
            {
                // The RTD block starts at offset 0x244, which is 580, inside the 640-byte packet
                // and after the dual-calibration fields that end at 540.
                int idx = 0x244;

                this.rtd1Cal.readRTDBytes(buffer, idx);
                // The RTD calibration takes its serial number and date from the pressure
                // calibration, not from its own data.
                this.rtd1Cal.sn = this.sn;
                this.rtd1Cal.rtdCalDate = this.date.ToString("dd/MM/yyyy");

            }//try
            catch (LibException le)
            {
                // Library exceptions from the RTD parser pass through. Any other error becomes
                // LoadCalibrationFailedException.
                throw le;
            }//catch (LibException le)
            catch
            {
                throw new LoadCalibrationFailedException();
            }//catch
        }//Read

        /// <summary>
        /// Reads the calibration files into this instance of the class
        /// </summary>
        /// <param name="filename">Calibration file to read</param>
        public override void Read(string filename)
        {
            try
            {
                base.Read(filename);
            }//try
            catch
            {
                // If the dual-format files cannot be read, the calibration is built from
                // single-sensor CFF and CFT files instead, and DualCalLoaded records this.
                this.CreateDualCalFromSingle(filename);

                this.DualCalLoaded = false;
            }//catch

            string rtdfilename = Path.ChangeExtension(filename, "rtd1");
            FileInfo fileInfo = new FileInfo(rtdfilename);

            // When no .rtd1 file is present, the RTD calibration is reset to a fresh default with
            // Rref 3000 and RtdLoaded becomes false.
            if (fileInfo != null && !fileInfo.Exists)
            {
                RtdLoaded = false;
                rtd1Cal = new RTD1Calibration((UInt16)2);
                rtd1Cal.Rref = 3000.0f;
            }
            else
            {
                // Read the RTD1 calibration
                rtd1Cal.ReadFromRTD1File(rtdfilename);
            }

            this.rtd1Cal.sn = this.sn;
            this.rtd1Cal.rtdCalDate = this.date.ToString("dd/MM/yyyy");

        }//Read


        /// <summary>
        /// Writes the calibration files of this instance of the class
        /// </summary>
        /// <param name="filename">Calibration file to write</param>
        public override void Write(string filename)
        {
            // Write the Pressure and Temperature Calibration Files
            base.Write(filename);

            // Write the RTD File
            this.rtd1Cal.WriteToRTD1File(Path.ChangeExtension(filename, "rtd1"));
        }//Write

        /// <summary>
        /// Retrieves the byte representation of this instance of the class
        /// </summary>
        /// <returns>Byte buffer representing this instance of the class</returns>
        public override byte[] GetBytes()
        {
            // Create and initialize the calibration data packet with size 640
            byte[] bytes = ByteUtilities.Create0xFFByteArray(TOTAL_LENGTH);

            try
            {
                // Get the default packet
                byte[] def = base.GetBytes();
                // The base packet is the same 640 bytes, and the RTD data is written over it
                // starting at 0x244.
                Array.Copy(def, 0, bytes, 0, def.Length);

                int idx = 0x244;

                // Write the RTD1 calibration data
                this.rtd1Cal.fillRTD1Bytes(bytes, idx);

            }//try
            catch
            {
                // No operation
            }//catch

            return bytes;
        }//GetBytes

        /// <summary>
        /// Handler for calculating the RTD temperature
        /// </summary>
        /// <param name="counts">Raw queried counts</param>
        /// <returns>Temperature</returns>
        public virtual double CalculateRTDTemperature(UInt32 counts)
        {
            try
            {
                // Any failure in the RTD calculation gives NaN.
                return rtd1Cal.CalculateRTDTemperature((UInt32)counts);
            }//try
            catch
            {
                return double.NaN;
            }//catch
        }//CalculateRTDTemperature

        /// <summary>
        /// Provides a string representation of the object
        /// </summary>
        /// <returns>String representing the object</returns>
        public override string ToString()
        {
            StringBuilder builder = new StringBuilder(base.ToString());

            this.rtd1Cal.appendString(builder);

            return builder.ToString();
        }//ToString

        #endregion //Methods

    }//DualPiezoRTD1Calibration

}//namespace Mercury.Lib.HighLevel.Calibration
