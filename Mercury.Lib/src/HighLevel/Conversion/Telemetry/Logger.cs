using Mercury.Lib.HighLevel.Conversion.Telemetry;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using static SharedLibs.ByteUtilities;

namespace Mercury.Lib.HighLevel.Conversion.Telemetry
{
    /// <summary>
    /// Use for both HST and HSP loggers. 
    /// </summary>
    public class Logger
    {

        /// <summary>
        /// Tool ID Logger
        /// </summary>
        public byte ToolID { get; set; }

        /// <summary>
        /// Firmware Year
        /// </summary>
        public byte firmwareYear { get; set; }

        /// <summary>
        /// Firmware Week
        /// </summary>
        public byte firmwareWeek { get; set; }

        /// <summary>
        /// Serial Number
        /// </summary>
        public string SerialNumber { get; set; }

        /// <summary>
        /// Pressure Unit
        /// </summary>
        public SBPressureUnits PressureUnit { get; set; }

        /// <summary>
        /// Character Position 79
        /// </summary>
        public SBTemperatureUnits TemperatureUnit { get; set; }

        /// <summary>
        /// Character Position 80
        /// </summary>
        public SBVoltUnits VoltsUnit { get; set; }

        /// <summary>
        /// Character Position 81
        /// </summary>
        public SBCurrentUnits CurrentUnit { get; set; }


        /// <summary>
        /// Character Position 82
        /// </summary>
        public SBAccelerationUnits AccelerationUnit { get; set; }

        /// <summary>
        /// Tons/Hr or bpd
        /// </summary>
        public SBFlowUnits FlowUnit { get; set; }

        /// <summary>
        /// A list of all the Telemetry cards within the logger
        /// </summary>
        public List<TelemetryCard> TelemetryList { get; set; }

        /// <summary>
        /// Sampling rate of the logger in seconds between samples. 
        /// </summary>
        public int LoggingSamplePeriod { get; set; }

        /// <summary>
        /// Starting Position of the Modbus Map
        /// </summary>
        public int StartAddress { get; set; }

        /// <summary>
        /// Company Info
        /// </summary>
        public string CompanyInfo { get; set; }

        /// <summary>
        /// Location Info
        /// </summary>
        public string LocationInfo { get; set; }

        /// <summary>
        /// File Path
        /// </summary>
        public string FilePath { get; set; }

        /// <summary>
        /// Job Number
        /// </summary>
        public string JobNo { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        public Logger()
        {
            // These defaults apply until parseModBusMap reads the unit bytes.
            PressureUnit = SBPressureUnits.PSIA;
            TemperatureUnit = SBTemperatureUnits.C;
            VoltsUnit = SBVoltUnits.VOLTS;
            CurrentUnit = SBCurrentUnits.AMPS;
            AccelerationUnit = SBAccelerationUnits.G;
            FlowUnit = SBFlowUnits.RAW;
            // parseModBusMap adds to this list without clearing it, so a second parse on the same
            // instance keeps the earlier cards.
            TelemetryList = new List<TelemetryCard>();
            StartAddress = 0;
        }

        #region Helper Methods
        /// <summary>
        /// Parse ModBus Map
        /// </summary>
        /// <param name="modbusBytes"></param>
        public void parseModBusMap(byte[] modbusBytes)
        {
            // The first two bytes are read as a 16-bit word, and the cast keeps only its low byte
            // as the tool ID.
            ToolID = (byte)BitConverter.ToUInt16(modbusBytes, 0);
            firmwareYear = modbusBytes[2];
            firmwareWeek = modbusBytes[3];
            SerialNumber = SharedLibs.ByteUtilities.GetString(modbusBytes, 4, 10);
            CompanyInfo = SharedLibs.ByteUtilities.GetString(modbusBytes, 15, 30);
            LocationInfo = SharedLibs.ByteUtilities.GetString(modbusBytes, 45, 30);
            //GetUnits
            //Temp Unit is Byte 79
            if (modbusBytes[StartAddress + 79] == 255)
            {
                TemperatureUnit = SBTemperatureUnits.C;
            }
            else
            {
                // A unit byte of 255 marks an unset field and picks the default. Any other value
                // is cast straight to the enum without a range check.
                TemperatureUnit = (SBTemperatureUnits)modbusBytes[StartAddress + 79];
            }
            //Pressure Units is Byte 78
            if (modbusBytes[StartAddress + 78] == 255)
            {
                PressureUnit = SBPressureUnits.PSIA;
            }
            else
            {
                PressureUnit = (SBPressureUnits)modbusBytes[StartAddress + 78];

            }
            //Volt Unit is Byte 80
            if (modbusBytes[StartAddress + 80] == 255)
            {
                VoltsUnit = SBVoltUnits.VOLTS;
            }
            else
            {
                VoltsUnit = (SBVoltUnits)modbusBytes[StartAddress + 80];

            }
            //Current Unit is Byte 81
            if (modbusBytes[StartAddress + 81] == 255)
            {
                // Unlike the constructor, which starts with amps, an unset current byte here
                // selects milliamps.
                CurrentUnit = SBCurrentUnits.MILLI_AMPS;
            }
            else
            {
                CurrentUnit = (SBCurrentUnits)modbusBytes[StartAddress + 81];
            }
            //acceleration Units is Byte 82
            if (modbusBytes[StartAddress + 82] == 255)
            {
                AccelerationUnit = SBAccelerationUnits.G;
            }
            else
            {
                AccelerationUnit = (SBAccelerationUnits)modbusBytes[StartAddress + 82];
            }
            //Logger Sample rate
            //Sample in sec
            if (GetInt32FromByte(modbusBytes[StartAddress + 129], modbusBytes[StartAddress + 128]) < 65535)
            {
                // The two bytes at 128 and 129 give seconds between samples. A result of 65535,
                // with both bytes unset, is replaced with 1 second.
                LoggingSamplePeriod = GetInt32FromByte(modbusBytes[StartAddress + 129], modbusBytes[StartAddress + 128]);
            }
            else
            {
                LoggingSamplePeriod = 1;
            }
            int cardcount = 0;
            Dictionary<TelemetryCard, int> cardSlots = new Dictionary<TelemetryCard, int>();
            int totalReadings = 0;
            //10 Card Slots
            for (int i = 0; i < 20; i += 2)
            {
                int modaddress = GetInt32FromByte(modbusBytes[StartAddress + i + 161], modbusBytes[StartAddress + i + 160]);

                // Only addresses 1 to 99, or 254, count as a fitted card. Any other value leaves
                // the slot unread.
                if ((modaddress < 100 && modaddress > 0) || modaddress == 254)
                {
                    byte[] mModBus = new byte[640];
                    // The slot counter advances for empty slots too, so slot n always reads its
                    // own 640-byte block at 1998 + n*640. For example, slot 3 (i = 6) starts at
                    // 1998 + 3*640 = 3918. The input must reach at least that far past
                    // StartAddress.
                    Array.Copy(modbusBytes, StartAddress + (1998 + (cardcount * 640)), mModBus, 0, 640);
                    //Create a new Telemetry card
                    TelemetryCard card = new TelemetryCard { Parent = this, ModbusAddress = (byte)modaddress };
                    card.parseModBusMap(mModBus);
                    // Cards that are not calibrated are left out of TelemetryList, but they still
                    // use up their slot's block position.
                    if (card.isCalibrated)
                    {
                        TelemetryList.Add(card);
                        cardSlots[card] = cardcount;
                    }
                    totalReadings += card.NoOfReadings;
                }
                cardcount++;
            }
            //put in lables

            if (ToolID == (byte)DeviceTypesWithPN.HST || ToolID == (byte)DeviceTypesWithPN.HSP)
            {
                // Labels are read only for HST and HSP tool IDs. For other tools each card's
                // Labels list stays as the card left it.
                int cardposition = 0;
                foreach (TelemetryCard card in TelemetryList)
                {
                    // The label position follows the card's slot, like its card block.
                    // Each slot owns 1280 bytes, which is 64 labels of 20 bytes. For example, the
                    // labels of slot 1 start at 8396 + 1280 = 9676.
                    int slot;
                    if (!cardSlots.TryGetValue(card, out slot)) slot = cardposition;
                    UInt16 add = (UInt16)(StartAddress + 8396 + (slot * 1280));
                    for (int i = 0; i < card.NoOfReadings; i++)
                    {
                        // Each reading gets one 20-byte label, in the same order as the card's
                        // readings.
                        card.Labels.Add(SharedLibs.ByteUtilities.GetString(modbusBytes, add, 20));
                        add += 20;
                    }
                    cardposition++;
                }
            }
        }

        /// <summary>
        /// Create ModBus Map
        /// </summary>
        /// <param name="deviceModBytes"></param>
        public static List<byte> CreateModbusLoggerMap(Byte[] deviceModBytes)
        {
            //Add the Telemetry Map to the Device Map
            Byte[] mobubusMap = SharedLibs.ByteUtilities.Create0xFFByteArray(8396);//HST  min
                                                                                   //Add Filter Block to Card Map
            Array.Copy(deviceModBytes, 0, mobubusMap, 1998, 630);
            //Tool ID
            Array.Copy(deviceModBytes, 0, mobubusMap, 0, 2);
            //Serial Number
            Array.Copy(deviceModBytes, 2, mobubusMap, 4, 10);
            //Firmware Year and Week
            Array.Copy(deviceModBytes, 12, mobubusMap, 2, 2);
            // This copies offsets 18 through 83. That range covers the location text and the unit
            // bytes 78 to 82.
            Array.Copy(deviceModBytes, 18, mobubusMap, 18, 66);
            //Sampling Rate
            Array.Copy(deviceModBytes, 120, mobubusMap, 128, 2);
            //First card slot
            mobubusMap[160] = 254;
            // Slot 0 gets address 254, which parseModBusMap accepts, so the map yields one card
            // read from offset 1998. The card block holds 630 copied bytes and keeps 0xFF in its
            // last 10.
            mobubusMap[161] = 0;
            // The buffer starts as 8396 bytes of 0xFF, so every field not copied in reads as 255.
            // parseModBusMap then falls back to its defaults for those fields.
            return new List<byte>(mobubusMap);
        }

        #endregion

        #region Overloads

        /// <summary>
        /// Override the to string
        /// </summary>
        /// <returns>Summary of the pressure and Log</returns>
        public override string ToString()
        {
            StringBuilder deviceDetails = new StringBuilder();
            deviceDetails.AppendLine("Device Details:");
            deviceDetails.AppendLine(string.Format("{0:15:-}", ""));
            deviceDetails.AppendLine(string.Format("Serial Number:\t\t{0}", SerialNumber));
            deviceDetails.AppendLine(string.Format("FY:\t{0}\tFW:\t{1}", firmwareYear, firmwareWeek));
            deviceDetails.AppendLine(string.Format("No of Cards:\t{0}\tSample Period:\t{1} sec(s)", TelemetryList.Count, LoggingSamplePeriod));
            deviceDetails.AppendLine(string.Format("Company Info:\t{0}\tLocation Info:\t{1}", CompanyInfo, LocationInfo));
            deviceDetails.AppendLine();

            deviceDetails.AppendLine("Units");
            deviceDetails.AppendLine(string.Format("{0:5:-}", ""));

            deviceDetails.AppendLine(string.Format("Pressure:\t{0}", Enums.getDevicePressureUnitString(PressureUnit)));
            deviceDetails.AppendLine(string.Format("Temperature:\t{0}", Enums.getDeviceTemperatureUnitString(TemperatureUnit)));
            deviceDetails.AppendLine(string.Format("Flow:\t{0}", Enums.getDeviceFlowUnitString(FlowUnit)));
            deviceDetails.AppendLine(string.Format("Acceleration:\t{0}", Enums.getDeviceAccelerationUnitString(AccelerationUnit)));
            deviceDetails.AppendLine(string.Format("Voltage:\t{0}", Enums.getDeviceVoltUnitString(VoltsUnit)));
            deviceDetails.AppendLine(string.Format("Current:\t{0}", Enums.getDeviceCurrentUnitString(CurrentUnit)));
            return deviceDetails.ToString();
        }

        #endregion
    }
}
