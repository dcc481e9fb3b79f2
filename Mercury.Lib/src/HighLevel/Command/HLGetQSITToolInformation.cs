/*
 * Reads the parameter area of QSIT parent, QSIT child, airflow and FVT tools as consecutive
 * 64-byte blocks and decodes fields from fixed offsets in the assembled buffer. The constructor
 * picks an address offset by tool type, builds one read command per block and sizes the buffer to
 * match. Execute sends the commands in order and copies each reply's 64 payload bytes into the
 * matching buffer slot. The properties decode the buffer on every access, so they reflect device
 * data only after Execute, and fields left at 0xFF fall back to defaults chosen by tool and sub
 * tool.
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
    public class HLGetQSITToolInformation : IHLCommand
    {
        #region Properties

        public string SerialNumber
        {
            get
            {
                return ByteUtilities.GetString(toolInfoBuffer, 0, 20);
            }
        }

        public string ValveSize
        {
            get
            {
                return ByteUtilities.GetString(toolInfoBuffer, 20, 19);
            }
        }

        public int NumberOfRetries
        {
            get
            {
                // 0xFF means the byte was never written, and the default depends on the tool. For
                // example, a parent tool with sub tool 2 gives 1, and sub tool 1 gives 3.
                if (toolInfoBuffer[39] == 0xFF)
                {
                    // MGHC QSIT or older versions of other QSITs.
                    if (toolID == ToolType.QSITParentTool && subToolID != 1)
                        return 1;
                    else
                        return 3;
                }
                else
                    return toolInfoBuffer[39];
            }
        }

        public string HousingMaterial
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
                // A stored index past the last known format, such as an unwritten 0xFF, falls back
                // to MMDDYYYY. The three unit properties below follow the same pattern.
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

        public int MaximumCurrentLimit
        {
            get
            {
                int maxCurrentLimit;
                if (toolID == ToolType.AirflowTool)
                {
                    // Airflow tools store this limit as three bytes at offsets 2048..2050. All
                    // three at 0xFF means the value was never written, and the sub tool then
                    // selects a default.
                    if (toolInfoBuffer[2048] == 0xFF && toolInfoBuffer[2049] == 0xFF && toolInfoBuffer[2050] == 0xFF)
                    {
                        // MGHC Airflow or older versions of EA
                        if (subToolID == 0)
                            return 1500;
                        else
                            return 1200;
                    }
                    else
                    {
                        // The three bytes are read as a little-endian 24-bit value with a zero top
                        // byte and scaled as value/2^24*5000. The result is rounded to the nearest
                        // 100, with halves rounding up. Example: 00 00 80 is 8388608, giving
                        // 0.5*5000 = 2500, which returns 2500; a solid of 2550 returns 2600, and
                        // 2549 returns 2500.
                        byte[] bytes = new byte[] { toolInfoBuffer[2048], toolInfoBuffer[2049], toolInfoBuffer[2050], 0x00 };
                        int solid = (int)((BitConverter.ToInt32(bytes, 0) / 16777216.0) * 5 * 1000);
                        maxCurrentLimit = (solid / 100);
                        if ((solid % 100) > 49)
                            maxCurrentLimit++;

                        // return solid integer to users.
                        return maxCurrentLimit * 100;
                    }
                }
                else
                {
                    if (toolInfoBuffer[60] == 0xFF && toolInfoBuffer[61] == 0xFF)
                    {
                        switch (toolID)
                        {
                            case ToolType.FVTTool:
                                return 1500;
                            case ToolType.QSITChildTool:
                            case ToolType.QSITParentTool:
                            default:
                                return 1200;
                        }
                    }
                    else
                    {
                        // Other tools store a 16-bit value at offsets 60..61, scaled as
                        // value*5000/1024 and rounded the same way. Example: bytes 00 01 on a
                        // little-endian host give 256, which scales to 1250 and rounds to 1300.
                        int solidInteger = (int)(BitConverter.ToInt16(new byte[] { toolInfoBuffer[60], toolInfoBuffer[61]}, 0) * 5 * 1000 / 1024.0);
                        maxCurrentLimit = (solidInteger / 100);
                        if ((solidInteger % 100) > 49)
                            maxCurrentLimit++;

                        // return solid integer to users.
                        return maxCurrentLimit * 100;
                    }
                }
            }
        }

        public int MaximumValveTime
        {
            get
            {
                // Both bytes at 0xFF means the value was never written. The constructor admits
                // only the four switched tool types, so every such case returns a default here.
                if (toolInfoBuffer[62] == 0xFF && toolInfoBuffer[63] == 0xFF)
                {
                    switch (toolID)
                    {
                        case ToolType.FVTTool:
                            return 400;
                        case ToolType.QSITParentTool:
                            if (subToolID == 1)
                                return 10;
                            else
                                return 4;
                        case ToolType.QSITChildTool:
                            return 360;
                        case ToolType.AirflowTool:
                            if (subToolID == 0)
                                return 400;
                            else
                                return 360;
                    }
                }
                // Integer division truncates: a stored 125 returns 12.
                return BitConverter.ToInt16(new byte[] { toolInfoBuffer[62], toolInfoBuffer[63] }, 0) / 10;       // Convert from 10ths of a second to seconds.
            }
        }

        public string Notes
        {
            get
            {
                return ByteUtilities.GetString(toolInfoBuffer, 64, 1984);
            }
        }
        #endregion

        public bool HasBeenInitialized
        {
            get
            {
                // Before Execute the buffer holds zeros rather than 0xFF, so this reads true from
                // construction onward unless Is0xFFBytes reports the whole filled buffer.
                return !ByteUtilities.Is0xFFBytes(toolInfoBuffer, 0, toolInfoBuffer.Length);
            }
        }

        #region Private Stuff
        private byte toolID;
        private byte subToolID;

        /// <summary>
        /// Added to every block address. It is nonzero only for airflow tools, which read the same
        /// layout from the EAParameters area.
        /// </summary>
        private int byteOffset = 0;
        private byte[] toolInfoBuffer;

        /// <summary>
        /// Payload bytes per Read64Bytes reply, and the stride for both device addresses and buffer
        /// slots.
        /// </summary>
        const int fullBlockSize = 64;

        List<ILLCommand> llcommands = new List<ILLCommand>();
        #endregion

        #region Constructors

        public HLGetQSITToolInformation(byte toolID, byte subToolID)
        {
            this.toolID = toolID;
            this.subToolID = subToolID;

            // Sets the proper byte offset for unique tools.
            switch (toolID)
            {
                case ToolType.AirflowTool:
                    byteOffset = QSITParentToolFRAMMemoryLocations.EAParameters;
                    break;
                case ToolType.QSITChildTool:
                case ToolType.FVTTool:
                case ToolType.QSITParentTool:
                    break;
                default:
                    // Any other tool type is rejected, so the properties never see an unknown
                    // toolID.
                    throw new NotSupportedException();
            }

            // Generate the read block commands.
            for (int address = QSITParentToolFRAMMemoryLocations.PersistentParameters + byteOffset; address <= QSITParentToolFRAMMemoryLocations.Notes + byteOffset; address += fullBlockSize)
                llcommands.Add(new LLReadBytesCommand(LLCommandType.Read64Bytes, address));

            // The loop's end test is inclusive, so the block at the Notes address is also read.
            // Airflow tools then add one more block from the ADC limit area, which lands after the
            // Notes blocks in the buffer.
            if (toolID == ToolType.AirflowTool)
                llcommands.Add(new LLReadBytesCommand(LLCommandType.Read64Bytes, QSITParentToolFRAMMemoryLocations.ADCLimitTestParameters + byteOffset));

            // Allocate memory for the complete byte array.
            toolInfoBuffer = new byte[llcommands.Count * fullBlockSize];
        }
        #endregion

        #region IHLCommand implementation

        public void Execute(Mercury.Lib.LowLevel.Communicator.ICommunicator communicator)
        {
            for (int i = 0; i < llcommands.Count; i++)
            {
                try
                {
                    // Each reply's payload starts at index 5, and block i fills buffer bytes i*64
                    // to i*64+63, so replies must arrive in command order. If a Write fails, the
                    // loop stops and the later slots stay zero.
                    Array.Copy(communicator.Write(llcommands[i]), 5, toolInfoBuffer, i * fullBlockSize, fullBlockSize);
                }
                catch (LibException e)
                {
                    throw e;
                }
            }
        }

        #endregion
    }
}
