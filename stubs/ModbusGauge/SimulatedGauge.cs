// Stand-in for a Modbus pressure gauge (a memory logger with a Modbus port), used on machines that
// lack one. It serves the gauge's register map from the state it holds, as Modbus TCP on a loopback
// port and as Modbus RTU on a pseudo-terminal; every reply is computed from that state and the request.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Modbus.Device;
using ToolSimulator;

namespace ModbusGauge
{
    /// <summary>
    /// The register map: input registers 0-5 (live readings); holding registers 0-1 (identity
    /// <c>type&lt;&lt;8|type2</c>, <c>year&lt;&lt;8|week</c>); 0xFFDC-0xFFDE the command words;
    /// 0xFFDF-0xFFFE the 64-byte memory window; 0xFFFF the status register. Writing
    /// <c>{0x167B, addrHi, addrLo}</c> at 0xFFDC points the window at a memory address; writing
    /// <c>{0xD68A, w, data}</c> runs a command: w = 0xF1F1 pauses logging, otherwise
    /// <c>w = gauge&lt;&lt;8|op</c> runs calibration op (0x01 atm, 0x30 load, 0x40 save, 0xAB low-volt reset).
    /// Other addresses answer exception 2, other functions exception 1, bad values exception 3.
    /// </summary>
    public class SimulatedGauge : IDisposable
    {
        public const ushort CommandRegister = 0xFFDC;
        public const ushort WindowRegister = 0xFFDF;
        public const ushort StatusRegister = 0xFFFF;
        public const ushort ReadUnlock = 0x167B;
        public const ushort CommandUnlock = 0xD68A;
        public const ushort PauseWord = 0xF1F1;

        private readonly List<Thread> threads = new List<Thread>();
        private readonly List<IDisposable> links = new List<IDisposable>();
        private volatile bool running = true;
        private TcpListener listener;
        private PseudoTerminal pty;

        /// <summary>
        /// The Modbus unit address it answers; requests to other units get no reply.
        /// </summary>
        public byte Unit = 1;

        public byte GaugeType = 0xC5;
        public byte GaugeType2 = 0x02;
        public byte Year = 26;
        public byte Week = 10;

        /// <summary>
        /// Input registers 0-5.
        /// </summary>
        public ushort[] InputRegisters = { 1013, 2150, 3600, 0, 0, 1 };

        /// <summary>
        /// The logged memory the window reads; bytes never written read 0xFF, as erased flash.
        /// </summary>
        public byte[] Memory = new byte[0x40000];

        public bool Logging = true;
        public bool Paused;

        /// <summary>
        /// The running calibration op (gauge&lt;&lt;8|op) shown in the status register until it
        /// has been polled <see cref="CalibrationPolls"/> times, then 0.
        /// </summary>
        public ushort PendingCalibration;
        public int CalibrationPolls;
        private int calibrationPollsLeft;

        /// <summary>
        /// Calibration state: the atmospheric value of the last 0x01 op, the edit registers
        /// loaded by 0x30 (gauge -> data), those saved by 0x40, and the low-volt resets (0xAB).
        /// </summary>
        public ushort AtmCalibration;
        public Dictionary<byte, ushort> EditRegisters = new Dictionary<byte, ushort>();
        public Dictionary<byte, ushort> SavedRegisters = new Dictionary<byte, ushort>();
        public int LowVoltResets;

        /// <summary>
        /// Every memory address the window was pointed at, in order.
        /// </summary>
        public List<int> WindowRequests = new List<int>();
        private int windowAddress;
        /// <summary>
        /// The last accepted words at 0xFFDC-0xFFDE.
        /// </summary>
        public readonly ushort[] CommandWords = new ushort[3];

        public SimulatedGauge()
        {
            for (int i = 0; i < Memory.Length; i++)
            {
                Memory[i] = 0xFF;
            }
        }

        /// <summary>
        /// The TCP port after <see cref="StartTcp"/>.
        /// </summary>
        public int TcpPort { get { return ((IPEndPoint)listener.LocalEndpoint).Port; } }

        /// <summary>
        /// The slave path of the pseudo-terminal after <see cref="StartRtu"/>.
        /// </summary>
        public string PortPath { get { return pty.SlavePath; } }

        /// <summary>
        /// Listens on 127.0.0.1:port (0: an ephemeral port), one thread per connection.
        /// </summary>
        public void StartTcp(int port)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            StartThread(() =>
            {
                while (running)
                {
                    TcpClient client;
                    try
                    {
                        client = listener.AcceptTcpClient();
                    }
                    catch (SocketException)
                    {
                        return;
                    }

                    lock (links)
                    {
                        links.Add(client);
                    }

                    StartThread(() => ServeTcp(client));
                }
            });
        }

        /// <summary>
        /// Serves RTU frames on a new pseudo-terminal (<see cref="PortPath"/>).
        /// </summary>
        public void StartRtu()
        {
            pty = new PseudoTerminal();
            links.Add(pty);
            StartThread(ServeRtu);
        }

        private void StartThread(ThreadStart body)
        {
            Thread thread = new Thread(body) { IsBackground = true, Name = "SimulatedGauge" };
            lock (threads)
            {
                threads.Add(thread);
            }

            thread.Start();
        }

        private void ServeTcp(TcpClient client)
        {
            try
            {
                NetworkStream stream = client.GetStream();
                byte[] header = new byte[7];
                while (running && ReadFull(stream, header, 7))
                {
                    int length = (header[4] << 8) | header[5];
                    byte[] pdu = new byte[Math.Max(length - 1, 0)];
                    if (!ReadFull(stream, pdu, pdu.Length) || pdu.Length == 0 || header[6] != Unit)
                    {
                        continue;
                    }

                    byte[] reply = Answer(pdu);
                    ushort transaction = (ushort)((header[0] << 8) | header[1]);
                    byte[] frame = ModbusIpMaster.Frame(transaction, Unit, reply);
                    stream.Write(frame, 0, frame.Length);
                }
            }
            catch (IOException)
            {
            }
            catch (ObjectDisposedException)
            {
            }
            finally
            {
                client.Close();
            }
        }

        private static bool ReadFull(Stream stream, byte[] buffer, int count)
        {
            for (int done = 0; done < count;)
            {
                int n = stream.Read(buffer, done, count - done);
                if (n <= 0)
                {
                    return false;
                }

                done += n;
            }

            return true;
        }

        /// <summary>
        /// Collects bytes until a quiet gap (no bytes for 20 ms) ends the frame, as RTU's silent
        /// interval does; a frame with a bad CRC or for another unit gets no reply.
        /// </summary>
        private void ServeRtu()
        {
            List<byte> input = new List<byte>();
            while (running)
            {
                byte[] bytes = pty.Read(input.Count == 0 ? 50 : 20);
                if (bytes.Length > 0)
                {
                    input.AddRange(bytes);
                    continue;
                }

                if (input.Count < 4)
                {
                    input.Clear();
                    continue;
                }

                byte[] frame = input.ToArray();
                input.Clear();
                ushort crc = ModbusSerialMaster.Crc16(frame, 0, frame.Length - 2);
                if (frame[0] != Unit || frame[frame.Length - 2] != (byte)crc || frame[frame.Length - 1] != (byte)(crc >> 8))
                {
                    continue;
                }

                byte[] pdu = new byte[frame.Length - 3];
                Array.Copy(frame, 1, pdu, 0, pdu.Length);
                pty.Write(ModbusSerialMaster.Frame(Unit, Answer(pdu)));
            }
        }

        #region Register map
        /// <summary>
        /// Answers one request PDU with a reply PDU (an exception reply when refused).
        /// </summary>
        public byte[] Answer(byte[] pdu)
        {
            lock (this)
            {
                byte function = pdu[0];
                if (function != 0x03 && function != 0x04 && function != 0x10)
                {
                    return Exception(function, 1);
                }

                if (pdu.Length < 5)
                {
                    return Exception(function, 3);
                }

                int start = (pdu[1] << 8) | pdu[2];
                int count = (pdu[3] << 8) | pdu[4];
                if (function == 0x10)
                {
                    if (count < 1 || count > 123 || pdu.Length != 6 + count * 2 || pdu[5] != count * 2)
                    {
                        return Exception(function, 3);
                    }

                    ushort[] values = new ushort[count];
                    for (int i = 0; i < count; i++)
                    {
                        values[i] = (ushort)((pdu[6 + i * 2] << 8) | pdu[7 + i * 2]);
                    }

                    byte code = Write(start, values);
                    return code != 0 ? Exception(function, code) : new byte[] { function, pdu[1], pdu[2], pdu[3], pdu[4] };
                }

                if (count < 1 || count > 125)
                {
                    return Exception(function, 3);
                }

                byte[] reply = new byte[2 + count * 2];
                reply[0] = function;
                reply[1] = (byte)(count * 2);
                for (int i = 0; i < count; i++)
                {
                    int value = function == 0x04 ? ReadInput(start + i) : ReadHolding(start + i);
                    if (value < 0)
                    {
                        return Exception(function, (byte)-value);
                    }

                    reply[2 + i * 2] = (byte)(value >> 8);
                    reply[3 + i * 2] = (byte)value;
                }

                return reply;
            }
        }

        private static byte[] Exception(byte function, byte code)
        {
            return new byte[] { (byte)(function | 0x80), code };
        }

        /// <summary>
        /// A register's value, or minus the exception code.
        /// </summary>
        private int ReadInput(int register)
        {
            return register < InputRegisters.Length ? InputRegisters[register] : -2;
        }

        private int ReadHolding(int register)
        {
            if (register == 0)
            {
                return (GaugeType << 8) | GaugeType2;
            }

            if (register == 1)
            {
                return (Year << 8) | Week;
            }

            if (register >= CommandRegister && register < WindowRegister)
            {
                return CommandWords[register - CommandRegister];
            }

            if (register >= WindowRegister && register < StatusRegister)
            {
                int address = windowAddress + (register - WindowRegister) * 2;
                return (Memory[address] << 8) | Memory[address + 1];
            }

            if (register == StatusRegister)
            {
                return Status();
            }

            return -2;
        }

        /// <summary>
        /// While a calibration op runs the status register shows it; otherwise bit 0x10 means
        /// logging and bit 0x02 paused.
        /// </summary>
        private int Status()
        {
            if (PendingCalibration != 0)
            {
                if (calibrationPollsLeft-- > 0)
                {
                    return PendingCalibration;
                }

                PendingCalibration = 0;
                return 0;
            }

            return (Logging ? 0x10 : 0) | (Paused ? 0x02 : 0);
        }

        /// <summary>
        /// Writes registers; returns 0 or the exception code.
        /// </summary>
        private byte Write(int start, ushort[] values)
        {
            if (start != CommandRegister || values.Length != 3)
            {
                return 2;
            }

            if (values[0] == ReadUnlock)
            {
                int address = (values[1] << 16) | values[2];
                if (address < 0 || address + 64 > Memory.Length)
                {
                    return 3;
                }

                windowAddress = address;
                WindowRequests.Add(address);
            }
            else if (values[0] == CommandUnlock && values[1] == PauseWord)
            {
                Paused = Logging;
            }
            else if (values[0] == CommandUnlock)
            {
                byte gauge = (byte)(values[1] >> 8);
                switch (values[1] & 0xFF)
                {
                    case 0x01:
                        AtmCalibration = values[2];
                        break;
                    case 0x30:
                        EditRegisters[gauge] = values[2];
                        break;
                    case 0x40:
                        if (EditRegisters.ContainsKey(gauge))
                        {
                            SavedRegisters[gauge] = EditRegisters[gauge];
                        }

                        break;
                    case 0xAB:
                        LowVoltResets++;
                        break;
                    default:
                        return 3;
                }

                PendingCalibration = values[1];
                calibrationPollsLeft = CalibrationPolls;
            }
            else
            {
                return 3;
            }

            Array.Copy(values, CommandWords, 3);
            return 0;
        }
        #endregion

        public void Dispose()
        {
            running = false;
            if (listener != null)
            {
                listener.Stop();
            }

            lock (links)
            {
                foreach (IDisposable link in links)
                {
                    link.Dispose();
                }
            }
        }
    }
}
