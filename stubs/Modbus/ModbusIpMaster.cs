// Stand-in for the Modbus.Device library's TCP master, used on machines that lack the library:
// frames are the MBAP header (transaction, protocol 0, length, unit) and the PDU, no CRC.
using System;
using System.IO;
using System.Net.Sockets;

namespace Modbus.Device
{
    /// <summary>
    /// A Modbus TCP master on a connected TcpClient. A client without a receive timeout gets
    /// <see cref="DefaultReadTimeout"/>, so a silent slave ends in an IOException.
    /// </summary>
    public class ModbusIpMaster : ModbusMaster
    {
        public const int DefaultReadTimeout = 1000;

        private readonly TcpClient client;
        private ushort transaction;

        private ModbusIpMaster(TcpClient client)
        {
            this.client = client;
        }

        public static ModbusIpMaster CreateIp(TcpClient tcpClient)
        {
            if (tcpClient.ReceiveTimeout == 0)
            {
                tcpClient.ReceiveTimeout = DefaultReadTimeout;
            }

            return new ModbusIpMaster(tcpClient);
        }

        /// <summary>
        /// Returns txn(2) 00 00 len(2) unit pdu, len counting the unit and the PDU.
        /// </summary>
        public static byte[] Frame(ushort transactionId, byte unit, byte[] pdu)
        {
            byte[] frame = new byte[7 + pdu.Length];
            PutWord(frame, 0, transactionId);
            PutWord(frame, 4, (ushort)(pdu.Length + 1));
            frame[6] = unit;
            Array.Copy(pdu, 0, frame, 7, pdu.Length);
            return frame;
        }

        protected override byte[] SendReceive(byte slaveAddress, byte[] pdu)
        {
            NetworkStream stream = client.GetStream();
            transaction++;
            byte[] request = Frame(transaction, slaveAddress, pdu);
            stream.Write(request, 0, request.Length);

            byte[] header = new byte[7];
            ReadExactly(stream.Read, header, 0, 7);
            int length = Word(header, 4);
            if (Word(header, 0) != transaction || Word(header, 2) != 0 || header[6] != slaveAddress || length < 3)
            {
                throw new IOException("Modbus TCP: the reply header does not match the request");
            }

            byte[] replyPdu = new byte[length - 1];
            ReadExactly(stream.Read, replyPdu, 0, replyPdu.Length);
            return replyPdu;
        }

        public override void Dispose()
        {
            client.Close();
        }
    }
}
