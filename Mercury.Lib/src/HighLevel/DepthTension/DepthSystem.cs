using Mercury.Lib.HighLevel.DepthTension.Exceptions;
using Mercury.Lib.LowLevel.Command;
using Mercury.Lib.LowLevel.Communicator;
using SharedLibs;
using System;
using SharedLibs.Conversions;
namespace Mercury.Lib.HighLevel.DepthTension
{
    /// <summary>
    /// Contains methods and properties to configure and operate a Depth-Tension system
    /// </summary>
    public class DepthSystem
    {
        #region Public Properties

        /// <summary>
        /// Returns the bytes of the internal EEPROM buffer. Used mainly for setting settings files on a unit.
        /// </summary>
        public byte[] EEPROMBuffer
        {
            get { return _eepromBuffer; }
        }

        public string SerialNo
        {
            get { return serialNo; }
            set { serialNo = value; }
        }

        /// <summary>
        /// This is the current selected Depth reading (could be Depth1 or Depth2).
        /// </summary>
        public double Depth
        { get { return depth; } }

        /// <summary>
        /// This is the current selected Tension reading (could be Tension1 or Tension2).
        /// </summary>
        public double Tension
        { get { if (useInputTwo) return tension2; else return tension1; } }

        /// <summary>
        /// This is the current selected Speed reading  (could be Speed1 or Speed2).
        /// </summary>
        public double Speed
        { get { return speed; } }

        /// <summary>
        /// Indicates if the system is using input two.
        /// </summary>
        public bool UseInputTwo
        {
            get { return useInputTwo; }
            set { useInputTwo = value; }
        }

        /// <summary>
        /// Indicates whether channel 1 depth is the primary depth. Overridden if the same encoder flag is set.
        /// </summary>
        public bool UseDepth1
        {
            get { return useDepth1; }
            set { useDepth1 = value; }
        }

        /// <summary>
        /// Indicates whether channel 2 depth is the primary depth. Overridden if the same encoder flag is set.
        /// </summary>
        public bool UseDepth2
        {
            get { return useDepth2; }
            set { useDepth2 = value; }
        }

        /// <summary>
        /// Indicates if the system uses reverse depth for depth 1.
        /// </summary>
        public bool ReverseDepth
        {
            get { return reverseDepth; }
            set { reverseDepth = value; }
        }

        /// <summary>
        /// Indicates if the system uses reverse depth for depth 2.
        /// </summary>
        public bool ReverseDepth2
        {
            get { return reverseDepth2; }
            set { reverseDepth2 = value; }
        }

        /// <summary>
        /// If set denotes that both depth values should try to use the same encoder settings for depth. Used for single wheel systems.
        /// </summary>
        public bool SameEncoderSettings
        {
            get { return sameEncoderSettings; }
            set { sameEncoderSettings = value; }
        }

        /// <summary>
        /// Indicate if the system is set to metric units.
        /// </summary>
        public bool IsMetric
        {
            get { return isMetric; }
            set { isMetric = value; }
        }

        /// <summary>
        /// Used for Depth1 calculations.
        /// </summary>
        public double Diameter
        {
            get { return diameter; }
            set { diameter = value; }
        }

        /// <summary>
        /// Used for Depth1 calculations.
        /// </summary>
        public double CountsPerRevolution
        {
            get { return countsPerRevolution; }
            set { countsPerRevolution = value; }
        }

        /// <summary>
        /// Used for Depth1 calculations.
        /// </summary>
        public double WheelCorrection
        {
            get { return wheelCorrection; }
            set { wheelCorrection = value; }
        }

        /// <summary>
        /// Used for Depth1 calculations
        /// </summary>
        public double DepthZeroOffset
        {
            get { return depthZeroOffset; }
            set { depthZeroOffset = value; }
        }

        /// <summary>
        /// Use for Depth2 calculations.
        /// </summary>
        public double Diameter2
        {
            get { return diameter2; }
            set { diameter2 = value; }
        }

        /// <summary>
        /// Use for Depth2 calculations.
        /// </summary>
        public double CountsPerRevolution2
        {
            get { return countsPerRevolution2; }
            set { countsPerRevolution2 = value; }
        }

        /// <summary>
        /// Use for Depth2 calculations.
        /// </summary>
        public double WheelCorrection2
        {
            get { return wheelCorrection2; }
            set { wheelCorrection2 = value; }
        }

        /// <summary>
        /// Use for Depth2 calculations.
        /// </summary>
        public double DepthZeroOffset2
        {
            get { return depthZeroOffset2; }
            set { depthZeroOffset2 = value; }
        }

        /// <summary>
        /// Use this to set an arbitrary visual depth offset.
        /// </summary>
        public double DepthVisualOffset
        {
            get { return depthVisualOffset; }
            set { depthVisualOffset = value; }
        }

        /// <summary>
        /// Use this to set the maximum amount of tension.
        /// </summary>
        public double MaxTension
        {
            get { return maxTension; }
            set { maxTension = value; }
        }

        /// <summary>
        /// Use this to set an arbitrary tension offset.
        /// </summary>
        public double TensionOffset
        {
            get { return tensionOffset; }
            set { tensionOffset = value; }
        }

        /// <summary>
        /// Use this to set the sheave angle setting.
        /// </summary>
        public double SheaveAngle
        {
            get { return sheaveAngle; }
            set { sheaveAngle = value; }
        }

        public TensionUnit DTTensionUnit
        {
            get { return tensionUnit; }
            set { tensionUnit = value; }
        }

        public SpeedUnit DTSpeedUnit
        {
            get { return speedUnit; }
            set { speedUnit = value; }
        }

        public DateFormat DTDateFormat
        {
            get { return dateFormat; }
            set { dateFormat = value; }
        }

        public TimeColumn DTTimeColumn
        {
            get { return timeColumn; }
            set { timeColumn = value; }
        }

        public TimeUnit DTTimeUnit
        {
            get { return timeUnit; }
            set { timeUnit = value; }
        }

        public double MinDepthAlarm
        {
            get { return minDepthAlarm; }
            set { minDepthAlarm = value; }
        }

        public double MaxDepthAlarm
        {
            get { return maxDepthAlarm; }
            set { maxDepthAlarm = value; }
        }

        public double DepthProximityAlarm
        {
            get { return depthProximityAlarm; }
            set { depthProximityAlarm = value; }
        }

        public double LowTensionAlarm
        {
            get { return lowTensionAlarm; }
            set { lowTensionAlarm = value; }
        }

        public double HighTensionAlarm
        {
            get { return highTensionAlarm; }
            set { highTensionAlarm = value; }
        }

        public double LowTensionShutoff
        {
            get { return lowTensionShutoff; }
            set { lowTensionShutoff = value; }
        }

        public double HighTensionShutoff
        {
            get { return highTensionShutoff; }
            set { highTensionShutoff = value; }
        }

        public double HighSpeedAlarm
        {
            get { return highSpeedAlarm; }
            set { highSpeedAlarm = value; }
        }

        /// <summary>
        /// Sample rate in ms
        /// </summary>
        public int SampleRate
        {
            get { return sampleRate; }
            set { sampleRate = value; }
        }

        /// <summary>
        /// Set the db logging rate.
        /// </summary>
        public int FileSampleRate
        {
            get { return fileSampleRate; }
            set { fileSampleRate = value; }
        }

        /// <summary>
        /// Set to start logging to a ACM file. 
        /// </summary>
        public bool LoggingFlag
        {
            get { return loggingFlag; }
            set { loggingFlag = value; }
        }


        #endregion

        #region Internal Constants

        /// <summary>
        /// This is the actual byte location in EEPROM (also the first byte in the buffer) for the serial number
        /// </summary>
        private readonly UInt16 SerialNumberOffset = 1;

        // offsets not including the serial number offset as the actual EEPROM data will start at the byte after the serial number.
        // used for copying data from the EEPROM buffer to the class properties and back when saving settings to the EEPROM

        // Used to determine format of EEPOROM data. If ADDR 0x00 == DefaultStorageFormat then it is a format known to this software and 
        // thus EEPROM position of other values are as expected
        private readonly UInt16 StorageFormatOffset = 0x00;       // contains a unique ID that determines how the following data in EEPROM is set, consider this as a version number

        //EEPROM byte layout
        private readonly UInt16 DiameterOffset = 9;               // that starting address would not wrap from row 0 to row 1 in EEPROM, i.e previously this address was 8 and with the added sering number it would be row 0 = 31 and row 1 = 0,1,2.....
        /// <summary>
        /// Each double setting is 8 bytes, so consecutive offsets step by 8. Diameter takes 9 to
        /// 16, straight after the serial in 1 to 8.
        /// </summary>
        private readonly UInt16 CountsPerRevolutionOffset = 17;
        private readonly UInt16 WheelCorrectionOffset = 25;
        private readonly UInt16 DepthZeroOffsetOffset = 33;
        private readonly UInt16 Diameter2Offset = 41;
        private readonly UInt16 CountsPerRevolution2Offset = 49;
        private readonly UInt16 WheelCorrection2Offset = 57;
        private readonly UInt16 DepthZeroOffset2Offset = 65;
        private readonly UInt16 DepthVisualOffsetOffset = 73;
        private readonly UInt16 MaxTensionOffset = 81;
        private readonly UInt16 TensionOffsetOffset = 89;
        private readonly UInt16 SheaveAngleOffset = 97;
        private readonly UInt16 MinDepthAlarmOffset = 105;
        private readonly UInt16 MaxDepthAlarmOffset = 113;
        private readonly UInt16 DepthProximityAlarmOffset = 121;
        private readonly UInt16 LowTensionAlarmOffset = 129;
        private readonly UInt16 HighTensionAlarmOffset = 137;
        private readonly UInt16 LowTensionShutoffOffset = 145;
        private readonly UInt16 HighTensionShutoffOffset = 153;

        /// <summary>
        /// Bytes 161 to 256 hold no setting. They are neither loaded nor written from properties
        /// and are not compared by verification.
        /// </summary>
        private readonly UInt16 CorrectionOffset = 257;
        /// <summary>
        /// SampleRate and FileSampleRate are 4-byte ints, so the single-byte fields start at 273.
        /// </summary>
        private readonly UInt16 SampleRateOffset = 265;
        private readonly UInt16 FileSampleRateOffset = 269;
        private readonly UInt16 DepthUnitsOffset = 273;
        private readonly UInt16 TensionUnitsOffset = 274;
        private readonly UInt16 SpeedUnitsOffset = 275;
        private readonly UInt16 UseInputTwoOffset = 276;
        private readonly UInt16 ReverseDepthOffset = 277;
        private readonly UInt16 DateFormatOffset = 278;
        private readonly UInt16 TimeColumnOffset = 279;
        private readonly UInt16 TimeUnitOffset = 280;
        private readonly UInt16 UseDepthOffset = 281;
        private readonly UInt16 SameEncoderSettingsOffset = 282;
        private readonly UInt16 ReverseDepth2Offset = 283;
        private readonly UInt16 LoggingFlagOffset = 284;
        private readonly UInt16 HighSpeedAlarmOffset = 285;

        // note offsets end at byte address 292 for the setting values. It is an arbitrary amount of padding at this time and may change later. 
        private readonly UInt16 EndOfSettingsOffset = 292;  // last address used by a settings value

        /// <summary>
        /// This is the 1345 ma value that is used to calculate tensionCounts. It may be corrected on a per tool basis.
        /// </summary>
        public double CORRECTION = 1.044648266928525;

        // these byte values appear to modify how the settings are set / saved. - intended to preseve backwards compatability
        // e.g. tools that have a multiple settings format in EEPROM can store more settings but there is a lower limit to the software which limits the length of the serial number.

        /// <summary>
        /// Default Storage format SHOULD always be 1 to indicate that the EEPROM data is in teh current setting storage format,
        /// if reloading an older version of firmware be aware that this value may change back
        /// </summary>
        private readonly Byte DefaultStorageFormat = 1;

        /// <summary>
        /// Only the serial number is contained in teh EEPROM - No settings are valid.
        /// </summary>
        private readonly Byte SerialNumberOnly = 254;

        #endregion

        #region Private Fields

        /// <summary>
        /// Raw counts of input 2.
        /// </summary>
        public int input2Counts;

        /// <summary>
        /// Raw counts of tension input 1.
        /// </summary>
        public int tension1Counts;

        /// <summary>
        /// Raw depth counts of channel 1.
        /// </summary>
        public int depthCounts;

        /// <summary>
        /// Tension input 1 in mA.
        /// </summary>
        public double mATension1;

        /// <summary>
        /// Input 2 in mA.
        /// </summary>
        public double mAInput2;

        /// <summary>
        /// Tension 1 before the sheave angle correction.
        /// </summary>
        public double tension1PreSheave;

        /// <summary>
        /// Tension 2 before the sheave angle correction.
        /// </summary>
        public double tension2PreSheave;

        /// <summary>
        /// Tension 1 before the tension offset is applied.
        /// </summary>
        public double tension1PreOffset;

        /// <summary>
        /// Tension 2 before the tension offset is applied.
        /// </summary>
        public double tension2PreOffset;

        /// <summary>
        /// Calculated tension for input 1.
        /// </summary>
        public double tension1;

        /// <summary>
        /// Calculated tension for input 2.
        /// </summary>
        public double tension2;

        public int input3Counts;

        public int input4Counts;

        /// <summary>
        /// Raw depth counts of channel 2.
        /// </summary>
        public int depth2Counts;

        private string serialNo;

        /// <summary>
        /// This is the calculated primary speed.
        /// </summary>
        private double speed;

        /// <summary>
        /// Calculated speed for channel 1.
        /// </summary>
        public double speed1;

        /// <summary>
        /// Calculated speed for channel 2.
        /// </summary>
        public double speed2;

        private bool reverseDepth;

        private double wheelCorrection;

        private double depthZeroOffset;

        private double depthVisualOffset;

        private double tensionOffset;

        private double sheaveAngle;

        private bool useDepth2;

        private bool reverseDepth2;

        private double wheelCorrection2;

        private double depthZeroOffset2;

        private TensionUnit tensionUnit;

        private SpeedUnit speedUnit;

        private TimeUnit timeUnit;

        private bool loggingFlag;

        /// <summary>
        /// Communicator used to talk to the tool.
        /// </summary>
        private ICommunicator Communicator;

        /// <summary>
        /// Used for comparing with new depth counts to calculate if the tool is winching in or out.
        /// </summary>
        private double oldDepth = Double.NaN;

        /// <summary>
        /// Used for comparing with new depth counts to calculate if the tool is winching in or out.
        /// </summary>
        private double oldDepth1 = Double.NaN;

        /// <summary>
        /// Used for comparing with new depth counts to calculate if the tool is winching in or out.
        /// </summary>
        private double oldDepth2 = Double.NaN;

        /// <summary>
        /// This is the calculated depth.
        /// </summary>
        private double depth = Double.NaN;
        /// <summary>
        /// This is the calculated depth for channel 1.
        /// </summary>
        public double depth1 = Double.NaN;
        /// <summary>
        /// This is the calculated depth for channel 2.
        /// </summary>
        public double depth2 = Double.NaN;

        /// <summary>
        /// Indicates that the system is using input two.
        /// </summary>
        private bool useInputTwo = true;

        /// <summary>
        /// Indicates whether the system is using metric or not.
        /// </summary>
        private bool isMetric = true;

        /// <summary>
        /// Used for Depth1 calculations.
        /// </summary>
        private double diameter = 1;

        /// <summary>
        /// Used for Depth1 calculations.
        /// </summary>
        private double countsPerRevolution = 200;

        /// <summary>
        /// This is the max possible tensionRaw PreOffset
        /// </summary>
        private double maxTension = 2000;

        /// <summary>
        /// Indicates whether channel 1 has been designated as the primary depth.
        /// </summary>
        private bool useDepth1 = true;

        /// <summary>
        /// Indicates if both channel 1 and channel 2 depths are using the same hardware encoder setting.
        /// </summary>
        private bool sameEncoderSettings = true;

        /// <summary>
        /// Used for Depth2 calculations.
        /// </summary>
        private double diameter2 = 1;

        /// <summary>
        /// Used for Depth2 calculations.
        /// </summary>
        private double countsPerRevolution2 = 200;

        /// <summary>
        /// Date format for the DT.
        /// </summary>
        private DateFormat dateFormat = DateFormat.MMDDYYYY;

        /// <summary>
        /// DT acm log time format.
        /// </summary>
        private TimeColumn timeColumn = TimeColumn.RealTime;

        /// <summary>
        /// Used by ACME_NG and ACME_Win for the Depth Alarm for 
        /// values lower than this.
        /// </summary>
        private double minDepthAlarm = Double.NaN;

        /// <summary>
        /// Used by ACME_NG and ACME_Win for the Depth Alarm for 
        /// values deeper than this.
        /// </summary>
        private double maxDepthAlarm = Double.NaN;

        /// <summary>
        /// Used by ACME_NG and ACME_Win for distance before depth alarm comes on.
        /// </summary>
        private double depthProximityAlarm = Double.NaN;

        /// <summary>
        /// Used by ACME_NG and ACME_Win for tension alarms greater than this.
        /// </summary>
        private double highTensionAlarm = Double.NaN;

        /// <summary>
        /// Used by ACME_NG and ACME_Win for tension alarms less than this.
        /// </summary>
        private double lowTensionAlarm = Double.NaN;

        /// <summary>
        /// Used by ACME_NG and ACME_Win for the tension shutoff points.
        /// </summary>
        private double highTensionShutoff = Double.NaN;

        /// <summary>
        /// Used by ACME_NG and ACME_Win for the tension shutoff points.
        /// </summary>
        private double lowTensionShutoff = Double.NaN;

        /// <summary>
        /// Used by ACME_NG and ACME_Win for high speed alarm.
        /// </summary>
        private double highSpeedAlarm = Double.NaN;

        /// <summary>
        /// The rate at which tension and depth will be sampled and logged in ms.
        /// </summary>
        private int sampleRate = 250;

        /// <summary>
        /// The rate at database should begin logging in ms.
        /// </summary>
        private int fileSampleRate = 1000;

        /// <summary>
        /// This holds the full 4 KB EEPROM image. Index 0 is the format byte and indices 1 to 8 are
        /// the serial.
        /// </summary>
        private byte[] _eepromBuffer = new byte[0x1000];

        #endregion

        #region Constructors
        /// <summary>
        /// Denotes that the system will load from a settings file.
        /// Do not use this constructor to create an instance which is going to be used to flash a tool.
        /// </summary>
        public DepthSystem()
        {
            // nothing necessary
        }

        /// <summary>
        /// Indicates that this DT system should be communicate with a tool.
        /// </summary>
        /// <param name="communicator">MercXCMcommunicator or MercXCALcommunicator object.</param>
        public DepthSystem(ICommunicator communicator)
        {
            this.Communicator = communicator;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Updates the DT.DT_DATA structure from a live string.
        /// </summary>
        /// <param name="d">The depth value.</param>
        /// <param name="t">The tension value.</param>
        /// <param name="s">The speed value.</param>
        public void SetLiveSample(double d, double t, double s)
        {
            // A NaN value leaves the matching reading unchanged.
            if (!Double.IsNaN(d))
                depth = d;

            // A live tension goes into both inputs, so Tension returns it whichever input is
            // selected.
            if (!Double.IsNaN(t))
                tension1 = tension2 = t;

            if (!Double.IsNaN(s))
                speed = s;
        }

        /// <summary>
        /// Loads the settings from the tool's EEPROM. As a side effect the bytes are loaded into the LoadedEEPROMBuffer. 
        /// This allows for copying EEPROM settings from one tool to another.
        /// </summary>
        /// <returns></returns>
        public bool LoadSettingsFromTool()
        {
            byte[] reply = Communicator.Write(new LLReadEEPROM4096BytesCommand());

            if ((reply == null) || (reply.Length != 4101))
                throw new DTEEPROMReadFailed();

            // copy the EEPROM data into the DT EEpromBuffer
            Array.Copy(reply, 5, _eepromBuffer, 0, 0x1000); // skip the ares of the Byte[] that have the header information

            return GetSettingsFromEEPROM();
        }

        /// <summary>
        /// Saves the DT data values to the EEPROM on the tool.
        /// </summary>
        public void SaveSettingsToTool()
        {
            // copy the settings from the class to the eepromBuffer
            CopySettingsToEEPROM();

            // This one 32-byte array is reused for every chunk. It is refilled before each write
            // command is built.
            byte[] settingsToWrite = new byte[32];

            // go through the EEPROM buffer in 32 byte chunks and send
            // each one to the attached tool for writing.
            for (byte i = 0; i < 128; i++)
            {
                // Chunk i covers bytes i*32 to i*32+31. For example, i = 127 gives 4064 to 4095,
                // so 128 chunks cover the full 0x1000 buffer.
                UInt16 location = (UInt16)(i * 0x20);
                Array.Copy(_eepromBuffer, location, settingsToWrite, 0, 32);
                Communicator.Write(new LLWriteEEPROM32BytesCommand(location, settingsToWrite));
            }

            // The whole 4 KB image is written a second time when the read-back differs. If the
            // second read-back still differs, DTSettingsVerificationError is thrown.
            if (!verifySettings())// try to write again if write attempt failed i.e. verifySettings() returns false
            {
                // go through the EEPROM buffer in 32 byte chunks and send
                // each one to the attached tool for writing.
                for (byte i = 0; i < 128; i++)
                {
                    UInt16 location = (UInt16)(i * 0x20);
                    Array.Copy(_eepromBuffer, location, settingsToWrite, 0, 32);
                    Communicator.Write(new LLWriteEEPROM32BytesCommand(location, settingsToWrite));
                }
            }// try to write again

            if (!verifySettings())
                throw new DTSettingsVerificationError();

        }

        /// <summary>
        /// Verifies that the DT settings were saved.
        /// 
        /// Note: The way this function works implies that the object which is created to call LoadSettingsFromTool() and SaveSettingsToTool() must
        /// be a separatre instance, otherwise the settings of that instance would be overwritten and compared with themselves...rendering the call useless.
        /// 
        /// </summary>
        /// <returns>True if the settings on the tool match the buffer.</returns>
        public bool verifySettings()
        {
            // this buffer is used to get the current data from the tool to check what is being written
            byte[] _newEeleprom = new byte[0x1000];
            //Try to read the EEPROM Settings
            byte[] reply = Communicator.Write(new LLReadEEPROM4096BytesCommand());

            if ((reply == null) || (reply.Length != 4101))
                throw new DTEEPROMReadFailed();

            // copy the settings into the recently created buffer
            Array.Copy(reply, 5, _newEeleprom, 0, EndOfSettingsOffset + 1); // skip the area of the Byte[] that have the header informaion. Limit the copying to the part of the EEPROM memry that actially holds DT settings

            // This compares against _eepromBuffer, so the result is meaningful only if the buffer
            // holds what was just written and not a fresh read of the same tool.
            return ByteSettingsCompare(_newEeleprom, _eepromBuffer);//comapre

        }

        /// <summary>
        /// compare the byte arrays containing the settings
        /// </summary>
        /// <param name="a1"></param>
        /// <param name="a2"></param>
        /// <returns>true is byte arrays are the same in teh considerable size</returns>
        private bool ByteSettingsCompare(byte[] a1, byte[] a2)
        {
            // Bytes are compared up to index 292 or the length of a1, whichever comes first. a2
            // must be at least that long.
            for (int i = 0; i < a1.Length && i <= EndOfSettingsOffset; i++)// loop throufgh the arrays, adjusting tagets to the shortest array
            {
                if (a1[i] != a2[i])
                    return false;
            }
            return true;// no failures so return true.
        }

        /// <summary>
        /// Formats the EEPROM to 0xFF.
        /// </summary>
        public void FormatEEPROM()
        {
            // The same all-0xFF chunk is written at all 128 locations, covering the full 4096
            // bytes.
            byte[] settingsToWrite = ByteUtilities.Create0xFFByteArray(32);

            // go through the EEPROM buffer in 32 byte chunks and send
            // each one to the attached tool for writing.
            for (byte i = 0; i < 128; i++)
            {
                UInt16 location = (UInt16)(i * 0x20);
                Communicator.Write(new LLWriteEEPROM32BytesCommand(location, settingsToWrite));
            }
        }

        /// <summary>
        /// Resets the tool to factory defaults, only the serial number remains.
        /// </summary>
        public void ClearSettings()
        {
            // clear the tool
            FormatEEPROM();

            // Only the first chunk is rewritten after the format. Byte 0 gets the
            // serial-number-only marker, bytes 1 to 8 get the serial, and the rest stays 0xFF.
            byte[] settingsToWrite = ByteUtilities.Create0xFFByteArray(32);

            settingsToWrite[0] = SerialNumberOnly;

            if ((SerialNo != null) && (SerialNo != ""))
            {
                // At most 8 characters are stored and longer serials are truncated. A serial
                // shorter than 8 leaves the following bytes at 0xFF, which
                // GetSerialNumberFromEEPROM reads as the terminator.
                for (int i = 0; i < 8 && i < SerialNo.Length; i++)
                {
                    // Each char is cast to byte, so only its low 8 bits are kept.
                    settingsToWrite[SerialNumberOffset + i] = (byte)SerialNo[i];
                }
            }
            Communicator.Write(new LLWriteEEPROM32BytesCommand(0, settingsToWrite));
        }


        /// <summary>
        /// Samples tension and parses results for input 1 and input 2. This also
        /// calculates calibrated and offset tensions. The data may be retrived from
        /// the Tension1, Tension2 properties, which are in the specified unit system.
        /// </summary>
        public void SampleTension()
        {
            byte[] reply = null;

            try
            {
                var cmd = new LLCommand(LLCommandType.GetSample);
                // Exceptions from Write propagate to the caller. Only parsing errors below are
                // swallowed.
                reply = Communicator.Write(cmd, 1000, 1);
            }
            catch (LibException ex)
            {
                throw ex;
            }

            // A reply shorter than 11 bytes throws inside this block and is swallowed. Fields
            // assigned before the failing index keep their new values, and the rest keep their
            // previous ones.
            try
            {
                // Calculate raw counts
                input2Counts = reply[5] * 65536 + reply[6] * 256 + reply[7];
                // Each input is a 24-bit big-endian count. For example, bytes 0x80 0x00 0x00 give
                // 8388608.
                tension1Counts = reply[8] * 65536 + reply[9] * 256 + reply[10];

                // Convert to mA
                mATension1 = ((double)tension1Counts / 16777216.0) * 20 * CORRECTION;

                mAInput2 = ((double)input2Counts / 16777216.0) * 20 * CORRECTION;

                // Now get tension. 4mA = 0.0, 20mA = 2000 lbs
                tension1PreSheave = (mATension1 - 4) * (maxTension / 16);

                tension2PreSheave = (mAInput2 - 4) * (maxTension / 16);

                // Apply sheave angle calculation
                tension1PreOffset = this.calculateSheaveTension(tension1PreSheave);

                tension2PreOffset = this.calculateSheaveTension(tension2PreSheave);

                // Apply offset
                tension1 = tension1PreOffset + tensionOffset;
                tension2 = tension2PreOffset + tensionOffset;
            }
            catch
            { }
        }

        /// <summary>
        /// Applies the sheave angle to the tension calculation.
        /// </summary>
        /// <param name="tension"></param>
        /// <returns>The sheave corrected tension.</returns>
        private double calculateSheaveTension(double tension)
        {
            double sheaveTension = 0;

            // Get the abolute value of the tension. Squaring the tension
            // value later will take care of that.
            sheaveTension = Math.Sqrt(Math.Pow((tension * 2), 2) / (2 * (1 - Math.Cos(DegreeToRadian((180 - this.SheaveAngle))))));

            // The sign of the input tension is put back so negative readings stay negative.
            if (tension < 0)
                sheaveTension *= -1;

            return sheaveTension;
        }

        /// <summary>
        /// Converts an angle in degrees to an angle in radians.
        /// </summary>
        /// <param name="angle">Angle in gegrees.</param>
        /// <returns>Angle in radians.</returns>
        private double DegreeToRadian(double angle)
        {
            return (Math.PI * angle) / 180.0;
        }

        /// <summary>
        /// Calculates the max tension reading with/without sheaveAngle correction.
        /// </summary>
        /// <returns>Max tension between 0 and maxTension.</returns>
        public double MaxTensionReading()
        {
            // this function doesn't sample anything, just returns
            // the tensions set in the constructor or through the properties
            return calculateSheaveTension(maxTension);
        }

        /// <summary>
        /// Samples depth and parses results.
        /// </summary>
        public void SampleDepth()
        {
            byte[] reply = null;

            try
            {
                var cmd = new LLCommand(LLCommandType.GetDepth);
                reply = Communicator.Write(cmd, 1000, 1);
            }
            catch (LibException ex)
            {
                throw ex;
            }

            try
            {
                // Save old depth for comparing direction (winch in/out)
                oldDepth = this.depth;
                oldDepth1 = this.depth1;
                oldDepth2 = this.depth2;

                // Convert the depth into an 32 bit integer
                byte[] temp = new byte[4];
                // Reply bytes 5 to 8 are a big-endian signed 32-bit count. They are reversed into
                // temp because BitConverter reads in the host's order, which is little-endian on
                // .NET Framework targets.
                temp[3] = reply[5];
                temp[2] = reply[6];
                temp[1] = reply[7];
                temp[0] = reply[8];

                depthCounts = BitConverter.ToInt32(temp, 0);

                // Convert the depth into an 32 bit integer
                temp[3] = reply[9];
                temp[2] = reply[10];
                temp[1] = reply[11];
                temp[0] = reply[12];

                depth2Counts = BitConverter.ToInt32(temp, 0);

                // calculate depth for channel 1
                if ((!Double.IsNaN(this.diameter)) && (!Double.IsNaN(this.countsPerRevolution)))
                {
                    // Convert to inches
                    double revolutions = depthCounts / countsPerRevolution;

                    // this will get it to inches
                    depth1 = ((diameter) * Math.PI) * revolutions;

                    // now add in the wheelCorrection
                    double correction = 1.0 + (this.WheelCorrection / 1000000);

                    depth1 *= correction;
                }
                else
                    depth1 = Double.NaN;

                // Reversal is applied before the zero offset, so the offset is never negated.
                if (reverseDepth == true)
                    depth1 *= -1;

                // add the offset for depth
                depth1 = depth1 + depthZeroOffset;

                // calculate depth for channel 2
                if ((!Double.IsNaN(this.diameter2)) && (!Double.IsNaN(this.countsPerRevolution2)))
                {
                    double revolutions = depth2Counts / countsPerRevolution2;

                    // this will get in inches
                    depth2 = ((diameter2) * Math.PI) * revolutions;

                    // now add the wheel correction
                    double correction = 1.0 + (this.WheelCorrection2 / 1000000);

                    depth2 *= correction;
                }
                else
                    depth2 = Double.NaN;

                if (reverseDepth2 == true)
                    depth2 *= -1;

                // A NaN diameter or count per revolution leaves depth2 NaN here. The speed for
                // that channel is then 0.
                depth2 = depth2 + depthZeroOffset2;

                // determine which becomes the primary depth.
                if (this.useDepth1 == true)
                    depth = depth1;
                else
                    depth = depth2;

                // This must run after depth1 and depth2 are updated and oldDepth1 and oldDepth2
                // are saved, because speed is the difference between them.
                calculateSpeed();
            }
            catch
            { }
        }

        /// <summary>
        /// Zeroes out the tension on the tool.
        /// In order to zero tension there must have been a valid
        /// tension sample (i.e. SampliteTension() was called).
        /// </summary>
        public void ZeroTension()
        {
            // The offset is the negated pre-offset tension of the selected input. A later sample
            // with the same reading then gives 0. It relies on the last SampleTension values.
            if (this.useInputTwo == true)
                tensionOffset = tension2PreOffset * -1;
            else
                tensionOffset = tension1PreOffset * -1;
        }   // ZeroTension()

        /// <summary>
        /// Clear the zero offset so that the tension value will be the same
        /// as when zeroed at the factory.
        /// </summary>
        public void ClearTensionOffset()
        {
            tensionOffset = 0;
        }   // ClearTensionOffset()

        /// <summary>
        /// Zeros out the depth on the attached Tension & Depth tool.
        /// </summary>
        public void ZeroDepth()
        {
            byte[] reply = null;

            try
            {
                var cmd = new LLCommand(LLCommandType.ZeroDepth);
                // The zero command is given a 5000 ms argument, compared with 1000 for sampling.
                reply = Communicator.Write(cmd, 5000, 1);

                // The software zero offsets are cleared only after the zero command returns
                // without throwing.
                this.depthZeroOffset = 0;
                this.depthZeroOffset2 = 0;
            }
            catch (LibException ex)
            {
                throw ex;
            }
            //verify proper num of values were returned from tool
            try
            {
                // Reading reply[5] only checks that the reply is long enough. The exception from a
                // short or null reply is swallowed.
                var b = reply[5];
            }
            catch
            { }
        }

        /// <summary>
        /// Resets appropriate Depth1 and Depth2 values.
        /// </summary>
        public void ResetDepth()
        {
            // Setting the old depths to NaN makes the next calculateSpeed give 0 instead of a jump
            // from a stale depth.
            this.oldDepth = this.depth = Double.NaN;
            this.depth1 = this.depth2 = this.oldDepth1 = this.oldDepth2 = Double.NaN; 
        }   // ResetDepth()

        /// <summary>
        /// Closes the DTSample object's Communicator.
        /// </summary>
        public void Close()
        {
            // Close is skipped when there is no communicator, as with the parameterless
            // constructor.
            if (Communicator != null && Communicator.IsConnected == true)
                Communicator.Close();
        }   // Close()

        #endregion

        #region Private Methods

        /// <summary>
        /// Calculates the speed of the tool.
        /// Makes the assumption that the tool is being logged at the rate specified 
        /// in data.sampleRate.
        /// </summary>
        private void calculateSpeed()
        {
            // do this for depth1
            if (!Double.IsNaN(depth1) && !Double.IsNaN(oldDepth1))
            {
                // For example, a 1.5 change over a 250 ms sample rate gives 1.5 / 0.25 = 6 per
                // second before unit conversion. A SampleRate of 0 would divide by zero and give
                // an infinite or NaN speed.
                double distance = depth1 - oldDepth1;

                // Speed = distance / time 
                speed1 = distance / (sampleRate / 1000.0);

                // now convert to the appropriate unit of measure
                speed1 = UnitConverter.ConvertSpeedUnitFromPerSecond(speed1, speedUnit);
            }
            else
            {
                // The first sample after ResetDepth, or any NaN depth, reports zero speed for the
                // channel.
                speed1 = 0;
            }

            // do it for depth2
            if (!Double.IsNaN(depth2) && !Double.IsNaN(oldDepth2))
            {
                double distance = depth2 - oldDepth2;

                // Speed = distance / time 
                speed2 = distance / (sampleRate / 1000.0);

                // now convert to the appropriate unit of measure
                speed2 = UnitConverter.ConvertSpeedUnitFromPerSecond(speed2, speedUnit);
            }   // if ( (depth2...
            else
            {
                speed2 = 0;
            }   // else
            // The primary speed follows the same useDepth1 choice as the primary depth.
            if (useDepth1 == true)
            {
                this.speed = speed1;
            }   // if ( useDepth1...
            else
            {
                this.speed = speed2;
            }   // else
        }   // calculateSpeed()

        /// <summary>
        /// Returns the serial number from the contents of the eepromBuffer
        /// </summary>
        /// <returns></returns>
        private string GetSerialNumberFromEEPROM()
        {
            // The serial takes at most 8 bytes starting at SerialNumberOffset. The first 0xFF ends
            // it. For example, if byte 1 is 0xFF the result is an empty string.
            char[] serial = new char[8];
            int delimeter = 0; // denotes the index of the 0xFF delimter that terminates the serial number.

            for (int i = 0; i < 8; i++)
            {
                byte character = _eepromBuffer[SerialNumberOffset + i];
                if (character == 0xFF)
                {
                    // this is the delimiter. Clear all the characters beyond.
                    delimeter = i;
                    break;
                }
                else
                {
                    serial[i] = (char)character;
                    delimeter = i + 1;
                }
            }

            return new string(serial, 0, delimeter);
        }

        /// <summary>
        /// Moves the _eepromBuffer data into the appropriate DT class properties.
        /// </summary>
        private bool GetSettingsFromEEPROM()
        {
            // Only format 1 has settings at the offsets below. For any other format byte the
            // properties keep their current values and false is returned. SerialNo is loaded only
            // for the serial-number-only marker (254); otherwise it is set to null.
            if (_eepromBuffer[StorageFormatOffset] != DefaultStorageFormat)
            {
                // if the _eepromBuffer contains a serial number only then load that field.
                if (_eepromBuffer[StorageFormatOffset] == SerialNumberOnly)
                {
                    // there is no default setting format so just try to load the serial number
                    SerialNo = GetSerialNumberFromEEPROM();
                }
                else
                {
                    SerialNo = null;
                }
                return false;//flag for settings not loaded
            }

            // From here on, every value is read from the buffer offsets. Doubles take 8 bytes,
            // ints take 4, and flags and enums take 1. The last one, HighSpeedAlarm, ends exactly
            // at EndOfSettingsOffset (285 + 8 - 1 = 292).
            SerialNo = GetSerialNumberFromEEPROM();
            Diameter = BitConverter.ToDouble(_eepromBuffer, DiameterOffset);
            CountsPerRevolution = BitConverter.ToDouble(_eepromBuffer, CountsPerRevolutionOffset);
            WheelCorrection = BitConverter.ToDouble(_eepromBuffer, WheelCorrectionOffset);
            DepthZeroOffset = BitConverter.ToDouble(_eepromBuffer, DepthZeroOffsetOffset);
            Diameter2 = BitConverter.ToDouble(_eepromBuffer, Diameter2Offset);
            CountsPerRevolution2 = BitConverter.ToDouble(_eepromBuffer, CountsPerRevolution2Offset);
            WheelCorrection2 = BitConverter.ToDouble(_eepromBuffer, WheelCorrection2Offset);
            DepthZeroOffset2 = BitConverter.ToDouble(_eepromBuffer, DepthZeroOffset2Offset);
            DepthVisualOffset = BitConverter.ToDouble(_eepromBuffer, DepthVisualOffsetOffset);
            MaxTension = BitConverter.ToDouble(_eepromBuffer, MaxTensionOffset);
            TensionOffset = BitConverter.ToDouble(_eepromBuffer, TensionOffsetOffset);
            SheaveAngle = BitConverter.ToDouble(_eepromBuffer, SheaveAngleOffset);
            MinDepthAlarm = BitConverter.ToDouble(_eepromBuffer, MinDepthAlarmOffset);
            MaxDepthAlarm = BitConverter.ToDouble(_eepromBuffer, MaxDepthAlarmOffset);
            DepthProximityAlarm = BitConverter.ToDouble(_eepromBuffer, DepthProximityAlarmOffset);
            LowTensionAlarm = BitConverter.ToDouble(_eepromBuffer, LowTensionAlarmOffset);
            HighTensionAlarm = BitConverter.ToDouble(_eepromBuffer, HighTensionAlarmOffset);
            LowTensionShutoff = BitConverter.ToDouble(_eepromBuffer, LowTensionShutoffOffset);
            HighTensionShutoff = BitConverter.ToDouble(_eepromBuffer, HighTensionShutoffOffset);
            // The per-tool mA correction is overwritten from EEPROM, so SampleTension uses the
            // stored value after a load.
            CORRECTION = BitConverter.ToDouble(_eepromBuffer, CorrectionOffset);
            SampleRate = BitConverter.ToInt32(_eepromBuffer, SampleRateOffset);
            FileSampleRate = BitConverter.ToInt32(_eepromBuffer, FileSampleRateOffset);
            // BitConverter.ToBoolean treats any nonzero byte as true, so a formatted 0xFF byte
            // reads as true.
            IsMetric = BitConverter.ToBoolean(_eepromBuffer, DepthUnitsOffset);
            DTTensionUnit = (TensionUnit)_eepromBuffer[TensionUnitsOffset];
            DTSpeedUnit = (SpeedUnit)_eepromBuffer[SpeedUnitsOffset];
            UseInputTwo = BitConverter.ToBoolean(_eepromBuffer, UseInputTwoOffset);
            ReverseDepth = BitConverter.ToBoolean(_eepromBuffer, ReverseDepthOffset);
            DTDateFormat = (DateFormat)_eepromBuffer[DateFormatOffset];
            DTTimeColumn = (TimeColumn)_eepromBuffer[TimeColumnOffset];
            DTTimeUnit = (TimeUnit)_eepromBuffer[TimeUnitOffset];
            // Only a stored 1 selects channel 1. Any other byte, including 0xFF, selects channel
            // 2. CopySettingsToEEPROM writes 1 or 2.
            if (_eepromBuffer[UseDepthOffset] == 1)
            {
                UseDepth1 = true;
                UseDepth2 = false;
            }// if
            else
            {
                UseDepth1 = false;
                UseDepth2 = true;
            }// else
            SameEncoderSettings = BitConverter.ToBoolean(_eepromBuffer, SameEncoderSettingsOffset);
            ReverseDepth2 = BitConverter.ToBoolean(_eepromBuffer, ReverseDepth2Offset);
            LoggingFlag = BitConverter.ToBoolean(_eepromBuffer, LoggingFlagOffset);
            HighSpeedAlarm = BitConverter.ToDouble(_eepromBuffer, HighSpeedAlarmOffset);

            return true;
        }

        /// <summary>
        /// Copies the DepthSystem member variables (settings) into their proper places in the eepromBuffer.
        /// </summary>
        private void CopySettingsToEEPROM()
        {
            // set the formatversion byte ( always should be
            _eepromBuffer[StorageFormatOffset] = DefaultStorageFormat;

            // clear the serial number location in teh buffer. NOTE: The location in the buffer is different from the correct location in the EEPROM. 
            // The buffer always points at byte position 0, the EEPROM has a serial no positioned differently.
            for (int i = 0; i < 8; i++)
            {
                // The serial slot is filled with 0xFF first so a shorter serial leaves no
                // characters from an earlier, longer one.
                _eepromBuffer[SerialNumberOffset + i] = 0xFF;
            }

            // copy the serial number
            if ((SerialNo != null) && (SerialNo != ""))
            {
                // use the smalled count from either the serial number or the width of the serial numbersettngs allotment in EEPROM buffer
                for (int i = 0; (i < 8) && (i < SerialNo.Length); i++)
                {
                    _eepromBuffer[SerialNumberOffset + i] = (byte)SerialNo[i];
                }
            }
            /* 
             * These offset addresses are relative only to the EEPROM buffer, which always starts at zero, DO NOT use the EEPROM locations
             * where the serial number is 10 bytes long.
             * The addresses used here allow room for the serial number to be 8 bytes long without overwriting / corruipting 
             * other parts of the EEPROM if the same code is used on older tools, hence the advantage of this EEPROM address layout that is more efficient in 
             * respect of saving precious EEPROM memory.
             */
            Array.Copy(BitConverter.GetBytes(Diameter), 0, _eepromBuffer, DiameterOffset, 8);
            Array.Copy(BitConverter.GetBytes(CountsPerRevolution), 0, _eepromBuffer, CountsPerRevolutionOffset, 8);
            Array.Copy(BitConverter.GetBytes(WheelCorrection), 0, _eepromBuffer, WheelCorrectionOffset, 8);
            Array.Copy(BitConverter.GetBytes(DepthZeroOffset), 0, _eepromBuffer, DepthZeroOffsetOffset, 8);
            Array.Copy(BitConverter.GetBytes(Diameter2), 0, _eepromBuffer, Diameter2Offset, 8);
            Array.Copy(BitConverter.GetBytes(CountsPerRevolution2), 0, _eepromBuffer, CountsPerRevolution2Offset, 8);
            Array.Copy(BitConverter.GetBytes(WheelCorrection2), 0, _eepromBuffer, WheelCorrection2Offset, 8);
            Array.Copy(BitConverter.GetBytes(DepthZeroOffset2), 0, _eepromBuffer, DepthZeroOffset2Offset, 8);
            Array.Copy(BitConverter.GetBytes(DepthVisualOffset), 0, _eepromBuffer, DepthVisualOffsetOffset, 8);
            Array.Copy(BitConverter.GetBytes(MaxTension), 0, _eepromBuffer, MaxTensionOffset, 8);
            Array.Copy(BitConverter.GetBytes(TensionOffset), 0, _eepromBuffer, TensionOffsetOffset, 8);
            Array.Copy(BitConverter.GetBytes(SheaveAngle), 0, _eepromBuffer, SheaveAngleOffset, 8);
            Array.Copy(BitConverter.GetBytes(MinDepthAlarm), 0, _eepromBuffer, MinDepthAlarmOffset, 8);
            Array.Copy(BitConverter.GetBytes(MaxDepthAlarm), 0, _eepromBuffer, MaxDepthAlarmOffset, 8);
            Array.Copy(BitConverter.GetBytes(DepthProximityAlarm), 0, _eepromBuffer, DepthProximityAlarmOffset, 8);
            Array.Copy(BitConverter.GetBytes(LowTensionAlarm), 0, _eepromBuffer, LowTensionAlarmOffset, 8);
            Array.Copy(BitConverter.GetBytes(HighTensionAlarm), 0, _eepromBuffer, HighTensionAlarmOffset, 8);
            Array.Copy(BitConverter.GetBytes(LowTensionShutoff), 0, _eepromBuffer, LowTensionShutoffOffset, 8);
            Array.Copy(BitConverter.GetBytes(HighTensionShutoff), 0, _eepromBuffer, HighTensionShutoffOffset, 8);
            Array.Copy(BitConverter.GetBytes(CORRECTION), 0, _eepromBuffer, CorrectionOffset, 8);
            Array.Copy(BitConverter.GetBytes(SampleRate), 0, _eepromBuffer, SampleRateOffset, 4);
            Array.Copy(BitConverter.GetBytes(FileSampleRate), 0, _eepromBuffer, FileSampleRateOffset, 4);

            // BitConverter.GetBytes(bool) yields 1 or 0, and byte 0 of it is stored.
            _eepromBuffer[DepthUnitsOffset] = BitConverter.GetBytes(IsMetric)[0];
            _eepromBuffer[TensionUnitsOffset] = (byte)DTTensionUnit;
            _eepromBuffer[SpeedUnitsOffset] = (byte)DTSpeedUnit;
            _eepromBuffer[UseInputTwoOffset] = BitConverter.GetBytes(UseInputTwo)[0];
            _eepromBuffer[ReverseDepthOffset] = BitConverter.GetBytes(ReverseDepth)[0];
            _eepromBuffer[DateFormatOffset] = (byte)DTDateFormat;
            _eepromBuffer[TimeColumnOffset] = (byte)DTTimeColumn;
            _eepromBuffer[TimeUnitOffset] = (byte)DTTimeUnit;
            // The primary-depth choice is stored as 1 or 2, not as a boolean byte.
            if (UseDepth1)
                _eepromBuffer[UseDepthOffset] = 1;
            else
                _eepromBuffer[UseDepthOffset] = 2;
            _eepromBuffer[SameEncoderSettingsOffset] = BitConverter.GetBytes(SameEncoderSettings)[0];
            _eepromBuffer[ReverseDepth2Offset] = BitConverter.GetBytes(ReverseDepth2)[0];
            _eepromBuffer[LoggingFlagOffset] = BitConverter.GetBytes(LoggingFlag)[0];
            Array.Copy(BitConverter.GetBytes(HighSpeedAlarm), 0, _eepromBuffer, HighSpeedAlarmOffset, 8);
        }
        #endregion
    }
}
