// Stand-in for a downhole tool (and for a recorder, PMR), used on machines that lack one. It owns
// a pseudo-terminal and answers the serial frames of the tool link from the memory, EEPROM, tag
// table and recorder files it holds; every reply is computed from that state and the request.
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;

namespace ToolSimulator
{
    /// <summary>
    /// A simulated tool on a pseudo-terminal. Requests are
    /// <c>AA.. 55 cmd lenHi lenLo payload xor</c>, replies <c>FF AA cmd lenHi lenLo data xor</c>;
    /// in recorder mode both directions are <c>AA AA AA AA len[4] cmd payload</c>.
    /// Add a command by adding a case to <see cref="Answer"/> (or <see cref="AnswerRecorder"/>).
    /// </summary>
    public class SimulatedTool : IDisposable
    {
        private const int PageSize = 0x10000;

        private readonly PseudoTerminal pty = new PseudoTerminal();
        private readonly List<byte> input = new List<byte>();
        private readonly Dictionary<int, byte[]> pages = new Dictionary<int, byte[]>();
        private Thread thread;
        private volatile bool running;
        private string recorderFile;
        private int recorderOffset;
        private byte[] lastRecorderBlock;

        /// <summary>
        /// True: the recorder (PMR) framing; false: the tool link.
        /// </summary>
        public bool RecorderMode { get; private set; }

        /// <summary>
        /// The slave path a client opens as its serial port.
        /// </summary>
        public string PortPath { get { return pty.SlavePath; } }

        /// <summary>
        /// The tool ID reply data: tool id, number of memories, memory type, year-2000, week, sub type.
        /// </summary>
        public byte[] ToolId = { 0x0C, 0x01, 0x00, 0x1A, 0x0A, 0x03 };

        public byte[] Eeprom = new byte[4096];

        /// <summary>
        /// FRAM, addressed by the <c>80 00 00 aHi aLo</c> form.
        /// </summary>
        public byte[] Fram = new byte[0x10000];

        public Dictionary<ushort, byte[]> Tags = new Dictionary<ushort, byte[]>();

        /// <summary>
        /// Recorder files by their 8-character name.
        /// </summary>
        public Dictionary<string, byte[]> RecorderFiles = new Dictionary<string, byte[]>();

        /// <summary>
        /// Recorder data block size of the 0x84 replies.
        /// </summary>
        public int RecorderBlockSize = 256;

        /// <summary>
        /// The recorder clock is the host clock plus this offset; 0x8A sets it.
        /// </summary>
        public TimeSpan RecorderClockOffset = TimeSpan.Zero;

        /// <summary>
        /// Fault injection: this many next replies carry a wrong checksum.
        /// </summary>
        public int CorruptReplies;

        /// <summary>
        /// Fault injection: this many next EEPROM writes (0x13) are acknowledged but not stored.
        /// </summary>
        public int DropEepromWrites;

        /// <summary>
        /// Fault injection: this many next 64-byte reads (0x01) return erased (0xFF) data.
        /// </summary>
        public int EraseNextBlockReads;

        /// <summary>
        /// Tags the tool refuses to write (0x9A replies 55).
        /// </summary>
        public HashSet<ushort> ReadOnlyTags = new HashSet<ushort>();

        /// <summary>
        /// Depth/tension box inputs: 24-bit counts of input 2 and tension input 1 (0x30), and the
        /// 32-bit depth encoder counts of both channels (0x34), which 0x35 sets to zero.
        /// </summary>
        public int Input2Counts;
        public int Tension1Counts;
        public int Depth1Counts;
        public int Depth2Counts;

        /// <summary>
        /// Network settings by adaptor: dhcp (1 = on), ip[4], cidr, gw[4].
        /// </summary>
        public Dictionary<byte, byte[]> NetworkSettings = new Dictionary<byte, byte[]>();

        /// <summary>
        /// Every command byte received, in order.
        /// </summary>
        public List<byte> Received = new List<byte>();

        public SimulatedTool(bool recorderMode)
        {
            RecorderMode = recorderMode;
        }

        public void Start()
        {
            running = true;
            thread = new Thread(Run) { IsBackground = true, Name = "SimulatedTool" };
            thread.Start();
        }

        /// <summary>
        /// Reads len bytes of memory; bytes never written read 0xFF, as erased flash.
        /// </summary>
        public byte[] ReadMemory(int address, int len)
        {
            byte[] data = new byte[len];
            for (int i = 0; i < len; i++)
            {
                byte[] page;
                int a = address + i;
                data[i] = pages.TryGetValue(a / PageSize, out page) ? page[a % PageSize] : (byte)0xFF;
            }

            return data;
        }

        public void WriteMemory(int address, byte[] data, int start, int len)
        {
            for (int i = 0; i < len; i++)
            {
                int a = address + i;
                byte[] page;
                if (!pages.TryGetValue(a / PageSize, out page))
                {
                    page = new byte[PageSize];
                    for (int j = 0; j < PageSize; j++)
                    {
                        page[j] = 0xFF;
                    }

                    pages[a / PageSize] = page;
                }

                page[a % PageSize] = data[start + i];
            }
        }

        private void Run()
        {
            while (running)
            {
                byte[] bytes = pty.Read(50);
                lock (this)
                {
                    input.AddRange(bytes);
                    byte[] reply;
                    while ((reply = RecorderMode ? NextRecorderReply() : NextReply()) != null)
                    {
                        pty.Write(reply);
                    }
                }
            }
        }

        #region Tool link
        /// <summary>
        /// Takes one complete request off the input and returns its reply frame, an empty array
        /// when the request gets no reply, or null when no complete request is buffered.
        /// </summary>
        private byte[] NextReply()
        {
            // Drop bytes up to the 0x55 that ends the AA AA AA preamble.
            int start = input.IndexOf(0x55);
            if (start < 0)
            {
                input.Clear();
                return null;
            }

            if (input.Count < start + 4)
            {
                return null;
            }

            int len = (input[start + 2] << 8) | input[start + 3];
            if (input.Count < start + 5 + len)
            {
                return null;
            }

            byte x = 0;
            for (int i = start; i < start + 4 + len; i++)
            {
                x ^= input[i];
            }

            byte cmd = input[start + 1];
            byte[] payload = input.GetRange(start + 4, len).ToArray();
            bool checksumOk = x == input[start + 4 + len];
            input.RemoveRange(0, start + 5 + len);
            if (!checksumOk)
            {
                return new byte[0];
            }

            Received.Add(cmd);
            byte[] data = Answer(cmd, payload);
            return data == null ? new byte[0] : Frame(cmd, data);
        }

        /// <summary>
        /// Builds <c>FF AA cmd lenHi lenLo data xor</c>; a 65536-byte block carries length 0.
        /// </summary>
        private byte[] Frame(byte cmd, byte[] data)
        {
            byte[] frame = new byte[data.Length + 6];
            frame[0] = 0xFF;
            frame[1] = 0xAA;
            frame[2] = cmd;
            frame[3] = (byte)(data.Length >> 8);
            frame[4] = (byte)data.Length;
            Array.Copy(data, 0, frame, 5, data.Length);
            byte x = 0;
            for (int i = 1; i < frame.Length - 1; i++)
            {
                x ^= frame[i];
            }

            if (CorruptReplies > 0)
            {
                CorruptReplies--;
                x ^= 0xFF;
            }

            frame[frame.Length - 1] = x;
            return frame;
        }

        /// <summary>
        /// The reply data to one request, or null for no reply (the tool ignores the command).
        /// </summary>
        protected virtual byte[] Answer(byte cmd, byte[] payload)
        {
            switch (cmd)
            {
                case 0x00: // null response: baud probe
                    return new byte[] { 0xFA };
                case 0x40: // tool ID
                    return (byte[])ToolId.Clone();
                case 0x01: // read 64
                    if (EraseNextBlockReads > 0)
                    {
                        EraseNextBlockReads--;
                        byte[] erased = new byte[0x40];
                        for (int i = 0; i < erased.Length; i++)
                        {
                            erased[i] = 0xFF;
                        }

                        return erased;
                    }

                    return Read(payload, 0x40);
                case 0x04: // read 8192
                    return Read(payload, 0x2000);
                case 0x07: // read 1024
                    return Read(payload, 0x400);
                case 0x06: // read 65536
                    return Read(payload, 0x10000);
                case 0x05: // EEPROM 4096 read, payload 03 01 00 00
                    return (byte[])Eeprom.Clone();
                case 0x10: // write 64
                    return Write(payload, 0x40);
                case 0x11: // write 256
                    return Write(payload, 0x100);
                case 0x12: // write 512
                    return Write(payload, 0x200);
                case 0x1A: // write 4
                    return Write(payload, 4);
                case 0x13: // EEPROM write: aHi aLo + 32 bytes
                    if (DropEepromWrites > 0)
                    {
                        DropEepromWrites--;
                        return new byte[] { 0xFA };
                    }

                    Array.Copy(payload, 2, Eeprom, (payload[0] << 8) | payload[1], 32);
                    return new byte[] { 0xFA };
                case 0x21: // erase jobs: memory reads erased again; the reply has no data
                    pages.Clear();
                    return new byte[0];
                case 0x99: // tag read: tag(2) -> tag(2) len(2) data
                    return ReadTag((ushort)((payload[0] << 8) | payload[1]));
                case 0x9A: // tag write: tag(2) len(2) data -> AA, or 55 for a read-only tag
                    return ReadOnlyTags.Contains((ushort)((payload[0] << 8) | payload[1])) ? new byte[] { 0x55 } : WriteTag(payload);
                case 0x30: // depth/tension box tension sample: input2[3] tension1[3], big-endian
                    return new byte[] { (byte)(Input2Counts >> 16), (byte)(Input2Counts >> 8), (byte)Input2Counts, (byte)(Tension1Counts >> 16), (byte)(Tension1Counts >> 8), (byte)Tension1Counts };
                case 0x34: // depth/tension box depth sample: depth1[4] depth2[4], big-endian
                    return new byte[] { (byte)(Depth1Counts >> 24), (byte)(Depth1Counts >> 16), (byte)(Depth1Counts >> 8), (byte)Depth1Counts, (byte)(Depth2Counts >> 24), (byte)(Depth2Counts >> 16), (byte)(Depth2Counts >> 8), (byte)Depth2Counts };
                case 0x35: // depth/tension box zero depth
                    Depth1Counts = Depth2Counts = 0;
                    return new byte[] { 0xFA };
                case 0x9C: // network settings: adaptor -> adaptor dhcp ip[4] cidr gw[4]
                    byte[] settings;
                    if (!NetworkSettings.TryGetValue(payload[0], out settings))
                    {
                        settings = new byte[10];
                        settings[0] = 1;
                    }

                    return Concat(payload[0], settings);
                case 0x9D: // set network settings: adaptor 1 | adaptor 0 ip[4] cidr gw[4] -> adaptor 1
                    byte[] stored = new byte[10];
                    Array.Copy(payload, 1, stored, 0, Math.Min(10, payload.Length - 1));
                    NetworkSettings[payload[0]] = stored;
                    return new byte[] { payload[0], 0x01 };
                default:
                    return null;
            }
        }

        /// <summary>
        /// The address forms: 3 or 4 bytes big-endian; 5 bytes <c>80 00 00 aHi aLo</c> for FRAM,
        /// <c>00 a3 a2 a1 a0</c> for flash.
        /// </summary>
        private static int Address(byte[] payload, int len, out bool fram)
        {
            fram = len == 5 && payload[0] == 0x80;
            int address = 0;
            for (int i = len == 5 ? 1 : 0; i < len; i++)
            {
                address = (address << 8) | payload[i];
            }

            return address;
        }

        private byte[] Read(byte[] payload, int len)
        {
            bool fram;
            int address = Address(payload, payload.Length, out fram);
            if (fram)
            {
                byte[] data = new byte[len];
                Array.Copy(Fram, address, data, 0, Math.Min(len, Fram.Length - address));
                return data;
            }

            return ReadMemory(address, len);
        }

        private byte[] Write(byte[] payload, int len)
        {
            bool fram;
            int addressLength = payload.Length - len;
            int address = Address(payload, addressLength, out fram);
            if (fram)
            {
                Array.Copy(payload, addressLength, Fram, address, len);
            }
            else
            {
                WriteMemory(address, payload, addressLength, len);
            }

            return new byte[] { 0xFA };
        }

        private byte[] ReadTag(ushort tag)
        {
            byte[] value;
            if (!Tags.TryGetValue(tag, out value))
            {
                value = new byte[0];
            }

            byte[] data = new byte[value.Length + 4];
            data[0] = (byte)(tag >> 8);
            data[1] = (byte)tag;
            data[2] = (byte)(value.Length >> 8);
            data[3] = (byte)value.Length;
            Array.Copy(value, 0, data, 4, value.Length);
            return data;
        }

        private byte[] WriteTag(byte[] payload)
        {
            int len = (payload[2] << 8) | payload[3];
            if (payload.Length < len + 4)
            {
                return new byte[] { 0x55 };
            }

            byte[] value = new byte[len];
            Array.Copy(payload, 4, value, 0, len);
            Tags[(ushort)((payload[0] << 8) | payload[1])] = value;
            return new byte[] { 0xAA };
        }
        #endregion

        #region Recorder link
        /// <summary>
        /// Takes one recorder request off the input and returns its reply frame (empty: no reply),
        /// or null when no complete request is buffered.
        /// </summary>
        private byte[] NextRecorderReply()
        {
            int start = 0;
            while (start + 4 <= input.Count && !(input[start] == 0xAA && input[start + 1] == 0xAA && input[start + 2] == 0xAA && input[start + 3] == 0xAA))
            {
                start++;
            }

            if (input.Count < start + 8)
            {
                return null;
            }

            int len = (input[start + 4] << 24) | (input[start + 5] << 16) | (input[start + 6] << 8) | input[start + 7];
            if (input.Count < start + 8 + len)
            {
                return null;
            }

            byte cmd = input[start + 8];
            byte[] payload = input.GetRange(start + 9, len - 1).ToArray();
            input.RemoveRange(0, start + 8 + len);
            Received.Add(cmd);
            byte[] reply = AnswerRecorder(cmd, payload);
            if (reply == null)
            {
                return new byte[0];
            }

            byte[] frame = new byte[reply.Length + 8];
            frame[0] = frame[1] = frame[2] = frame[3] = 0xAA;
            frame[4] = (byte)(reply.Length >> 24);
            frame[5] = (byte)(reply.Length >> 16);
            frame[6] = (byte)(reply.Length >> 8);
            frame[7] = (byte)reply.Length;
            Array.Copy(reply, 0, frame, 8, reply.Length);
            return frame;
        }

        /// <summary>
        /// The reply (command byte + data) to one recorder request, or null for no reply.
        /// </summary>
        protected virtual byte[] AnswerRecorder(byte cmd, byte[] payload)
        {
            switch (cmd)
            {
                case 0x80: // file list -> 81, the names, each ended by 00
                    StringBuilder names = new StringBuilder();
                    foreach (string name in RecorderFiles.Keys)
                    {
                        names.Append(name).Append('\0');
                    }

                    return Concat(0x81, Encoding.ASCII.GetBytes(names.ToString()));
                case 0x82: // get file: 8 name chars + "LWM" 00 -> 84 + first block
                    recorderFile = Encoding.ASCII.GetString(payload, 0, 8);
                    recorderOffset = 0;
                    return NextBlock();
                case 0x85: // next block
                    return NextBlock();
                case 0x86: // resend the last block
                    return lastRecorderBlock;
                case 0x8A: // sync clock: yy mo dd hh mi ss -> 8B + the recorder's clock after setting
                    DateTime set = new DateTime(2000 + payload[0], payload[1], payload[2], payload[3], payload[4], payload[5]);
                    RecorderClockOffset = set - DateTime.Now;
                    DateTime now = DateTime.Now + RecorderClockOffset;
                    return new byte[] { 0x8B, (byte)(now.Year - 2000), (byte)now.Month, (byte)now.Day, (byte)now.Hour, (byte)now.Minute, (byte)now.Second };
                default:
                    return null;
            }
        }

        /// <summary>
        /// 84, then a status byte (1 = more blocks follow, 0 = last block, FF = no such file),
        /// then up to RecorderBlockSize bytes of the file.
        /// </summary>
        private byte[] NextBlock()
        {
            byte[] file;
            if (recorderFile == null || !RecorderFiles.TryGetValue(recorderFile, out file))
            {
                return lastRecorderBlock = new byte[] { 0x84, 0xFF };
            }

            int n = Math.Min(RecorderBlockSize, file.Length - recorderOffset);
            byte[] block = new byte[n];
            Array.Copy(file, recorderOffset, block, 0, n);
            recorderOffset += n;
            lastRecorderBlock = Concat(0x84, Concat(recorderOffset < file.Length ? (byte)1 : (byte)0, block));
            return lastRecorderBlock;
        }

        private static byte[] Concat(byte first, byte[] rest)
        {
            byte[] all = new byte[rest.Length + 1];
            all[0] = first;
            Array.Copy(rest, 0, all, 1, rest.Length);
            return all;
        }
        #endregion

        public void Dispose()
        {
            running = false;
            if (thread != null)
            {
                thread.Join(500);
            }

            pty.Dispose();
        }
    }
}
