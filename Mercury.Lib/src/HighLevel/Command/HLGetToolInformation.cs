/*
 * Reads the stored tool information record for tool types other than QSIT and FVT and decodes its
 * fields from fixed offsets. The constructor chooses between one bulk FRAM read for the monitoring
 * tool and a series of 64-byte block reads for other tools, and sizes the buffer to match. Execute
 * fills that buffer, and every property reads from it on access. Text fields go through
 * ByteUtilities.GetString, dates are parsed from ASCII digits with fallbacks, and numeric fields
 * are read in host byte order.
 */
using System;
using System.Collections.Generic;
using Mercury.Lib.LowLevel.Command;
using Mercury.Lib.LowLevel.Communicator;
using SharedLibs;
using SharedLibs.Conversions;
using Mercury.Lib.HighLevel.Tool;

namespace Mercury.Lib.HighLevel.Command
{
    public class HLGetToolInformation : IHLCommand
    {
        #region Properties

        public string SerialNumber
        {
            get
            {
                return ByteUtilities.GetString(toolInfoBuffer, 0, 20);
            }
        }

        public string MaximumCalibrationPressure
        {
            get
            {
                return ByteUtilities.GetString(toolInfoBuffer, 20, 19);
            }
        }

        public PressureUnit PressureUnit
        {
            get
            {
                // A unit index past the last known pressure unit falls back to PSIA. The format
                // and unit properties below use the same pattern.
                if (toolInfoBuffer[39] > UnitConverter.TotalPressureUnits - 1)
                    return PressureUnit.PSIA;
                else
                    return (PressureUnit)toolInfoBuffer[39];
            }
        }
        public string MaximumCalibrationTemperature
        {
            get
            {
                return ByteUtilities.GetString(toolInfoBuffer, 40, 16);
            }
        }

        public DateFormat DateFormat
        {
            get
            {
                if (toolInfoBuffer[56] > UnitConverter.TotalDateFormats - 1)
                    return DateFormat.MMDDYYYY;
                else
                    return (DateFormat)toolInfoBuffer[56];
            }
        }

        public TimeColumn TimeColumn
        {
            get
            {
                if (toolInfoBuffer[57] > UnitConverter.TotalTimeColumns - 1)
                    return TimeColumn.RealTime;
                else
                    return (TimeColumn)toolInfoBuffer[57];
            }
        }

        public TimeUnit TimeUnit
        {
            get
            {
                if (toolInfoBuffer[58] > UnitConverter.TotalTimeUnits - 1)
                    return TimeUnit.SECOND;
                else
                    return (TimeUnit)toolInfoBuffer[58];
            }
        }

        public TemperatureUnit TemperatureUnit
        {
            get
            {
                if (toolInfoBuffer[59] > UnitConverter.TotalTemperatureUnits - 1)
                    return TemperatureUnit.DEGC;
                else
                    return (TemperatureUnit)toolInfoBuffer[59];
            }
        }

        public string Notes
        {
            get
            {
                // Notes spans offsets 60..2423. The fields after it sit back to back: calibration
                // date at 2424, programmed date at 2432, location at 2440, company at 2470, and
                // the binary values from 2500 to 2521.
                return ByteUtilities.GetString(toolInfoBuffer, 60, 2364);
            }
        }

        public DateTime CalibrationDate
        {
            get
            {
                // Day, month and year are parsed as two, two and four ASCII digits at offsets
                // 2424, 2426 and 2428. A field that fails to parse or is out of range becomes 1, 1
                // or 2001 respectively.
                try
                {
                    int day;
                    if (!Int32.TryParse(ByteUtilities.GetString(toolInfoBuffer, 2424, 2), out day) || day <= 0)
                        day = 1;

                    int month;
                    if (!Int32.TryParse(ByteUtilities.GetString(toolInfoBuffer, 2426, 2), out month) || month <= 0)
                        month = 1;

                    int year;
                    if (!Int32.TryParse(ByteUtilities.GetString(toolInfoBuffer, 2428, 4), out year) || year <= 0)
                        year = 2001;

                    if (year < 2001)
                        year = 2001;

                    if (year < 2001)
                        year = 2001;

                    if (month > 12 || month < 1)
                        month = 1;

                    if (day > 31 || day < 1)
                        day = 1;

                    // The range checks ignore month lengths. A day of 31 with month 02 makes
                    // DateTime throw, and the catch then returns 1 Jan 2001.
                    return new DateTime(year, month, day);
                }
                catch
                {
                    return new DateTime(2001, 1, 1);
                }
                
            }
        }

        public DateTime ProgrammedDate
        {
            get
            {
                // Parses the same way as CalibrationDate, from offsets 2432, 2434 and 2436.
                // Example: "07", "13", "1999" gives day 7, month reset to 1 and year raised to
                // 2001.
                try
                {
                    int day;
                    if (!Int32.TryParse(ByteUtilities.GetString(toolInfoBuffer, 2432, 2), out day) || day <= 0)
                        day = 1;

                    int month;
                    if (!Int32.TryParse(ByteUtilities.GetString(toolInfoBuffer, 2434, 2), out month) || month <= 0)
                        month = 1;

                    int year;
                    if (!Int32.TryParse(ByteUtilities.GetString(toolInfoBuffer, 2436, 4), out year) || year <= 0)
                        year = 2001;

                    if (year < 2001)
                        year = 2001;
                    if (month > 12 || month < 1)
                        month = 1;
                    if (day > 31 || day < 1)
                        day = 1;

                    return new DateTime(year, month, day);
                }
                catch
                {
                    return new DateTime(2001, 1, 1);
                }
            }
        }

        public string Location
        {
            get
            {
                return ByteUtilities.GetString(toolInfoBuffer, 2440, 30);
            }
        }

        public string CompanyName
        {
            get
            {
                return ByteUtilities.GetString(toolInfoBuffer, 2470, 30);
            }
        }

        public float G
        {
            get
            {
                // Reads a four-byte float in host byte order, which needs a buffer of at least
                // 2504 bytes. The 2560-byte monitoring buffer meets this.
                return BitConverter.ToSingle(toolInfoBuffer, 2500);
            }
        }

        public float TVD
        {
            get
            {
                return BitConverter.ToSingle(toolInfoBuffer, 2504);
            }
        }

        public float AWBT
        {
            get
            {
                return BitConverter.ToSingle(toolInfoBuffer, 2508);
            }
        }

        public float ThermoOffset
        {
            get
            {
                return BitConverter.ToSingle(toolInfoBuffer, 2512);
            }
        }

        public byte ThermoType
        {
            get
            {
                // The raw byte is returned without a range check, the same as DepthUnit.
                return toolInfoBuffer[2516];
            }
        }

        public byte DepthUnit
        {
            get
            {
                return toolInfoBuffer[2517];
            }
        }

        public float PressureOffset
        {
            get
            {
                // This is the last field, ending at byte 2521.
                return BitConverter.ToSingle(toolInfoBuffer, 2518);
            }
        }
        #endregion

        #region Private Vars
        private byte toolID;
        private byte subToolID;
        /// <summary>
        /// The constructor fixes the buffer's size. Properties index it directly, so any offset
        /// beyond its length throws.
        /// </summary>
        private byte[] toolInfoBuffer;

        /// <summary>
        /// Payload bytes per Read64Bytes reply, and the stride for both addresses and buffer slots.
        /// </summary>
        const int fullBlockSize = 64;

        List<ILLCommand> llcommands = new List<ILLCommand>();
        #endregion

        #region Constructors

        public HLGetToolInformation(byte toolID, byte subToolID)
        {
            this.toolID = toolID;
            this.subToolID = subToolID;

            switch (toolID)
            {
                case ToolType.QSITParentTool:
                case ToolType.QSITChildTool:
                case ToolType.FVTTool:
                    // These types are rejected here; the factory routes them to
                    // HLGetQSITToolInformation.
                    throw new NotSupportedException();
                default:
                    break;
            }

            if (toolID == ToolType.MonitoringTool)
            {
                // The monitoring tool is read with one Read8192Bytes command from the FRAM user
                // data start, and only 2560 bytes of the result are kept.
                llcommands.Add(new LLReadFRAMBytesCommand(LLCommandType.Read8192Bytes, ToolCharacteristics.FRAM_UserDataStartAddress));
                toolInfoBuffer = new byte[2560];
            }
            else
            {
                // Addresses step by 64 while below TI_MemoryUsed, so the buffer is rounded up to
                // whole blocks. The data logger uses FRAM reads, tools flagged by
                // ToolCharacteristics use 4-byte addressing, and all others use plain reads.
                for (int address = ToolCharacteristics.TI_SerialNumberAddress; address < ToolCharacteristics.TI_MemoryUsed; address += fullBlockSize)
                {
                    if ((toolID == ToolType.DataLoggerTool))
                        llcommands.Add(new LLReadFRAMBytesCommand(LLCommandType.Read64Bytes, address));
                    else if (ToolCharacteristics.Uses4ByteAddressing(toolID, subToolID))
                        llcommands.Add(new LLReadBytes4ByteAddressingCommand(LLCommandType.Read64Bytes, address));
                    else
                        llcommands.Add(new LLReadBytesCommand(LLCommandType.Read64Bytes, address));
                }
                // Allocate memory for the complete byte array.
                toolInfoBuffer = new byte[llcommands.Count * fullBlockSize];
            }
        }
        #endregion

        #region IHLCommand implementation

        public void Execute(Mercury.Lib.LowLevel.Communicator.ICommunicator communicator)
        {
            try
            {
                // The 2560 bytes are copied starting at reply index 2565, so that reply must be at
                // least 5125 bytes long.
                if (toolID == ToolType.MonitoringTool)      // MGMD uses a different protocol and does not return 64 chunks of data. It just returns the 2560 bytes in a row.
                    Array.Copy(communicator.Write(llcommands[0]), 2565, toolInfoBuffer, 0, toolInfoBuffer.Length);
                else
                {
                    // Each reply's payload starts at index 5, and block i lands at buffer offset
                    // i*64. A failed Write leaves the later slots zero.
                    for (int i = 0; i < llcommands.Count; i++)
                        Array.Copy(communicator.Write(llcommands[i]), 5, toolInfoBuffer, i * fullBlockSize, fullBlockSize);
                }
            }
            catch (LibException e)
            {
                throw e;
            }
        }

        #endregion
    }
}
