// Stand-in for the Modbus.Device library (a Modbus master), used on machines that lack it: only the
// members ModbusCommunicator calls (read holding/input registers, write multiple registers, dispose),
// speaking Modbus RTU over a SerialPort and Modbus TCP over a TcpClient. Written from the callers.
using System;
using System.IO;

namespace Modbus.Device
{
    /// <summary>
    /// A Modbus master: each call sends one request to the slave (unit) and waits for its reply.
    /// A Modbus exception reply throws <see cref="SlaveException"/>; a missing or malformed reply
    /// throws TimeoutException or IOException.
    /// </summary>
    public interface IModbusMaster : IDisposable
    {
        ushort[] ReadHoldingRegisters(byte slaveAddress, ushort startAddress, ushort numberOfPoints);

        ushort[] ReadInputRegisters(byte slaveAddress, ushort startAddress, ushort numberOfPoints);

        void WriteMultipleRegisters(byte slaveAddress, ushort startAddress, ushort[] data);
    }

    /// <summary>
    /// Builds the request PDUs (function codes 0x03, 0x04, 0x10) and checks the reply PDUs; the
    /// transports add the RTU or TCP framing.
    /// </summary>
    public abstract class ModbusMaster : IModbusMaster
    {
        public const byte ReadHoldingRegistersCode = 0x03;
        public const byte ReadInputRegistersCode = 0x04;
        public const byte WriteMultipleRegistersCode = 0x10;

        public ushort[] ReadHoldingRegisters(byte slaveAddress, ushort startAddress, ushort numberOfPoints)
        {
            return ReadRegisters(ReadHoldingRegistersCode, slaveAddress, startAddress, numberOfPoints);
        }

        public ushort[] ReadInputRegisters(byte slaveAddress, ushort startAddress, ushort numberOfPoints)
        {
            return ReadRegisters(ReadInputRegistersCode, slaveAddress, startAddress, numberOfPoints);
        }

        public void WriteMultipleRegisters(byte slaveAddress, ushort startAddress, ushort[] data)
        {
            byte[] pdu = new byte[6 + data.Length * 2];
            pdu[0] = WriteMultipleRegistersCode;
            PutWord(pdu, 1, startAddress);
            PutWord(pdu, 3, (ushort)data.Length);
            pdu[5] = (byte)(data.Length * 2);
            for (int i = 0; i < data.Length; i++)
            {
                PutWord(pdu, 6 + i * 2, data[i]);
            }

            byte[] reply = Transact(slaveAddress, pdu);
            if (reply.Length != 5 || Word(reply, 1) != startAddress || Word(reply, 3) != data.Length)
            {
                throw new IOException("Modbus: the write reply does not echo the request");
            }
        }

        public abstract void Dispose();

        /// <summary>
        /// Sends one request PDU to the slave and returns its reply PDU (function code first).
        /// </summary>
        protected abstract byte[] SendReceive(byte slaveAddress, byte[] pdu);

        /// <summary>
        /// The length of a reply PDU once its first two bytes are known (exception replies are 2 bytes).
        /// </summary>
        protected static int ReplyPduLength(byte function, byte second)
        {
            if ((function & 0x80) != 0)
            {
                return 2;
            }

            return function == WriteMultipleRegistersCode ? 5 : 2 + second;
        }

        private ushort[] ReadRegisters(byte function, byte slaveAddress, ushort startAddress, ushort count)
        {
            byte[] pdu = new byte[5];
            pdu[0] = function;
            PutWord(pdu, 1, startAddress);
            PutWord(pdu, 3, count);

            byte[] reply = Transact(slaveAddress, pdu);
            if (reply.Length != 2 + count * 2 || reply[1] != count * 2)
            {
                throw new IOException("Modbus: the reply carries " + reply[1] + " bytes for " + count + " registers");
            }

            ushort[] registers = new ushort[count];
            for (int i = 0; i < count; i++)
            {
                registers[i] = Word(reply, 2 + i * 2);
            }

            return registers;
        }

        private byte[] Transact(byte slaveAddress, byte[] pdu)
        {
            byte[] reply = SendReceive(slaveAddress, pdu);
            if (reply[0] == (pdu[0] | 0x80))
            {
                throw new SlaveException(slaveAddress, pdu[0], reply[1]);
            }

            if (reply[0] != pdu[0])
            {
                throw new IOException("Modbus: reply function 0x" + reply[0].ToString("X2") + " to request 0x" + pdu[0].ToString("X2"));
            }

            return reply;
        }

        protected static ushort Word(byte[] buffer, int index)
        {
            return (ushort)((buffer[index] << 8) | buffer[index + 1]);
        }

        protected static void PutWord(byte[] buffer, int index, ushort value)
        {
            buffer[index] = (byte)(value >> 8);
            buffer[index + 1] = (byte)value;
        }

        /// <summary>
        /// Reads exactly count bytes into buffer at offset from a stream whose reads time out.
        /// </summary>
        protected static void ReadExactly(Func<byte[], int, int, int> read, byte[] buffer, int offset, int count)
        {
            while (count > 0)
            {
                int n = read(buffer, offset, count);
                if (n <= 0)
                {
                    throw new IOException("Modbus: the connection closed before the reply was complete");
                }

                offset += n;
                count -= n;
            }
        }
    }

    /// <summary>
    /// A Modbus exception reply: the slave refused the request with an exception code
    /// (1 illegal function, 2 illegal data address, 3 illegal data value, 4 device failure).
    /// </summary>
    public class SlaveException : Exception
    {
        public SlaveException(byte slaveAddress, byte functionCode, byte exceptionCode)
            : base("Modbus exception " + exceptionCode + " from slave " + slaveAddress + " to function 0x" + functionCode.ToString("X2"))
        {
            FunctionCode = functionCode;
            SlaveExceptionCode = exceptionCode;
        }

        public byte FunctionCode { get; private set; }

        public byte SlaveExceptionCode { get; private set; }
    }
}
