// Stand-in for the Modbus.Device library's RTU master, used on machines that lack the library:
// frames are unit, PDU, CRC-16/MODBUS (low byte first) on the SerialPort the caller opened.
using System;
using System.IO;
using System.IO.Ports;

namespace Modbus.Device
{
    /// <summary>
    /// A Modbus RTU master on an open serial port; a silent slave ends in the port's ReadTimeout.
    /// </summary>
    public class ModbusSerialMaster : ModbusMaster
    {
        private readonly SerialPort port;

        private ModbusSerialMaster(SerialPort port)
        {
            this.port = port;
        }

        public static ModbusSerialMaster CreateRtu(SerialPort serialPort)
        {
            return new ModbusSerialMaster(serialPort);
        }

        /// <summary>
        /// CRC-16/MODBUS: init 0xFFFF, reflected polynomial 0xA001; sent low byte first.
        /// </summary>
        public static ushort Crc16(byte[] buffer, int offset, int count)
        {
            ushort crc = 0xFFFF;
            for (int i = offset; i < offset + count; i++)
            {
                crc ^= buffer[i];
                for (int bit = 0; bit < 8; bit++)
                {
                    crc = (crc & 1) != 0 ? (ushort)((crc >> 1) ^ 0xA001) : (ushort)(crc >> 1);
                }
            }

            return crc;
        }

        /// <summary>
        /// Returns unit + pdu + CRC.
        /// </summary>
        public static byte[] Frame(byte slaveAddress, byte[] pdu)
        {
            byte[] frame = new byte[pdu.Length + 3];
            frame[0] = slaveAddress;
            Array.Copy(pdu, 0, frame, 1, pdu.Length);
            ushort crc = Crc16(frame, 0, pdu.Length + 1);
            frame[pdu.Length + 1] = (byte)crc;
            frame[pdu.Length + 2] = (byte)(crc >> 8);
            return frame;
        }

        protected override byte[] SendReceive(byte slaveAddress, byte[] pdu)
        {
            byte[] request = Frame(slaveAddress, pdu);
            port.DiscardInBuffer();
            port.Write(request, 0, request.Length);

            byte[] head = new byte[3];
            ReadExactly(port.Read, head, 0, 3);
            int pduLength = ReplyPduLength(head[1], head[2]);
            byte[] reply = new byte[pduLength + 3];
            Array.Copy(head, reply, 3);
            ReadExactly(port.Read, reply, 3, reply.Length - 3);

            ushort crc = Crc16(reply, 0, reply.Length - 2);
            if (reply[reply.Length - 2] != (byte)crc || reply[reply.Length - 1] != (byte)(crc >> 8))
            {
                throw new IOException("Modbus RTU: CRC mismatch in the reply");
            }

            if (reply[0] != slaveAddress)
            {
                throw new IOException("Modbus RTU: reply from slave " + reply[0] + ", expected " + slaveAddress);
            }

            byte[] replyPdu = new byte[pduLength];
            Array.Copy(reply, 1, replyPdu, 0, pduLength);
            return replyPdu;
        }

        /// <summary>
        /// The port belongs to the caller, which closes it.
        /// </summary>
        public override void Dispose()
        {
        }
    }
}
