/*
 * Wraps arbitrary data in a pass-through frame: preamble, command byte, two count bytes, the data
 * copied from index 7, and a trailing checksum. One constructor always uses ModBusPassThrough. The
 * other takes any command byte and also reads the first two data bytes as Modbus and gauge
 * addresses. DataStartIndex tells users of the frame where the data begins.
 */
using System;
using SharedLibs;

namespace Mercury.Lib.LowLevel.Command
{
    public class LLModbusPassThroughCommand : ILLCommand, ILLWriteCommand
    {
        #region Protected Data Members

        /// <summary>
        /// The field initializer runs before either constructor body, so the calculator is ready
        /// for the checksum step.
        /// </summary>
        protected ICRCCalculator CRCCalc = new XORedCRC8Calculator();

        #endregion Protected Data Members

        #region Public Data Members

        public byte[] CommandBuffer
        {
            get;
            protected set;
        }

        public byte CommandByte
        {
            get;
            protected set;
        }

        #endregion Public Data Members
        /// <summary>
        /// Creates a new low-level Modbus Passthrough command based on user-specified byte array.
        /// </summary>
        /// <param name="data">User-specified byte array containing modbus data from the device.</param>
        /// <exception cref="ArgumentNullException">Thrown when argument data is null.</exception>
        public LLModbusPassThroughCommand(byte[] data)
        {
            if (data == null)
            {
                throw new ArgumentNullException("ERROR: Data can't be null.");
            }

            // The frame is 8 bytes longer than the data. For example, 4 data bytes give a 12-byte
            // buffer with data at 7 to 10 and the checksum at 11. Empty data is allowed and gives
            // an 8-byte frame with no payload.
            int s = data.Length;
            this.CommandBuffer = new byte[8 + s];
            this.CommandBuffer[0] = 0xAA;
            this.CommandBuffer[1] = 0xAA;
            this.CommandBuffer[2] = 0xAA;
            this.CommandBuffer[3] = 0x55;
            this.CommandBuffer[4] = this.CommandByte = LLCommandType.ModBusPassThrough;
            this.CommandBuffer[5] = ByteUtilities.GetSingleByteFromInt32(s, 2);
            this.CommandBuffer[6] = ByteUtilities.GetSingleByteFromInt32(s, 1);
            // The data is copied, so later changes to the caller's array alter neither the frame
            // nor its checksum.
            Array.Copy(data, 0, this.CommandBuffer, 7, s);
            this.CommandBuffer[this.CommandBuffer.Length - 1] = (byte)this.CRCCalc.Calculate(this.CommandBuffer);
            // Always 7, the first byte after the preamble, command byte and two count bytes.
            DataStartIndex = 7;
        }

        /// <summary>
        /// Creates a new low-level Modbus Passthrough command based on user-specified byte array and command type.
        /// </summary>
        /// <param name="cmd">Command Byte/Type.</param>
        /// <param name="data">User-specified byte array containing modbus data from the device.</param>
        /// <exception cref="ArgumentNullException">Thrown when argument data is null.</exception>
        public LLModbusPassThroughCommand(byte cmd, byte[] data)
        {
            if (data == null)
            {
                throw new ArgumentNullException("ERROR: Data can't be null.");
            }

            int s = data.Length;
            this.CommandBuffer = new byte[8 + s];
            this.CommandBuffer[0] = 0xAA;
            this.CommandBuffer[1] = 0xAA;
            this.CommandBuffer[2] = 0xAA;
            this.CommandBuffer[3] = 0x55;
            // cmd is stored without checking it against LLCommandType.
            this.CommandBuffer[4] = this.CommandByte = cmd;
            this.CommandBuffer[5] = ByteUtilities.GetSingleByteFromInt32(s, 2);
            this.CommandBuffer[6] = ByteUtilities.GetSingleByteFromInt32(s, 1);
            Array.Copy(data, 0, this.CommandBuffer, 7, s);
            this.CommandBuffer[this.CommandBuffer.Length - 1] = (byte)this.CRCCalc.Calculate(this.CommandBuffer);
            this.DataStartIndex = 7;
            // With fewer than two data bytes, both addresses stay at their default 0. With data
            // starting 0x01, 0x03, ModbusAddress becomes 0x01 and GaugeAddress 0x03. The first
            // constructor never sets them.
            if (data.Length >= 2)
            {
                this.ModbusAddress = data[0];
                this.GaugeAddress = data[1];
            }
        }

        public int Address
        {
            get;
            protected set;
        }

        public int Length
        {
            get;
            protected set;
        }
        public int DataStartIndex
        {
            get;
            protected set;
        }
        public byte GaugeAddress
        {
            get;
            protected set;
        }
        public byte ModbusAddress
        {
            get;
            protected set;
        }
    }
}
