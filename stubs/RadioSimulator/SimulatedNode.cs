// Stand-in for a logger node (a radio end device with its tool), used on machines that lack one. It
// holds the tool's identity, memory, EEPROM, serial number, readings and sampling state, and computes
// the reply to each node command from them.
using System;
using System.Collections.Generic;
using System.Text;

namespace RadioSimulator
{
    /// <summary>
    /// A node behind the simulated radio. <see cref="Answer"/> takes a node command (the command byte
    /// and its arguments from a transmit request) and returns the reply data that follows the command
    /// byte in the receive packet, or null when the node does not answer.
    /// </summary>
    public class SimulatedNode
    {
        public byte[] Address64;
        public byte[] Address16;
        public string Name;

        /// <summary>
        /// toolID, number of memories, memory type, year-2000, week, sub type. Tool 0x08 measures
        /// pressure and temperature, 0x09 temperature only.
        /// </summary>
        public byte[] ToolId = { 0x08, 0x01, 0x00, 0x1A, 0x0A, 0x02 };

        /// <summary>
        /// Addressed by the two address bytes of the memory commands; never-written bytes read 0xFF.
        /// </summary>
        public byte[] Memory = new byte[0x10000 + 128];

        public byte[] Eeprom = new byte[256 + 128];

        /// <summary>
        /// Up to 10 characters in sample records; the serial number commands carry 8.
        /// </summary>
        public string SerialNumber = "RN00000001";

        /// <summary>
        /// Up to 12 characters, sent in sample records.
        /// </summary>
        public string Label = "NODE";

        public float Pressure = 1013.25f;
        public float Temperature = 21.5f;

        /// <summary>
        /// The PAN ID and encryption key the node was last told (8 characters each).
        /// </summary>
        public string PanId = string.Empty;
        public string EncryptionKey = string.Empty;

        /// <summary>
        /// Continuous sampling: the command that started it (0x80 sends sample records, 0x81 real
        /// values), the rate in seconds and when the next sample is due.
        /// </summary>
        public byte SamplingCommand;
        public int SampleRate = 1;
        public DateTime NextSample;

        public SimulatedNode(int number, byte toolId)
        {
            Address64 = new byte[] { 0x00, 0x13, 0xA2, 0x00, 0x40, 0x00, 0x00, (byte)number };
            Address16 = new byte[] { 0x10, (byte)number };
            Name = "NODE" + number;
            Label = "WELL-" + number;
            ToolId[0] = toolId;
            for (int i = 0; i < Memory.Length; i++)
            {
                Memory[i] = 0xFF;
            }
        }

        public bool HasPressure { get { return ToolId[0] == 0x08; } }

        public bool Sampling { get { return SamplingCommand != 0; } }

        public byte[] Answer(byte cmd, byte[] args)
        {
            List<byte> reply = new List<byte>();
            switch (cmd)
            {
                case 0x00: // null response
                case 0xB2: // always-on mode
                case 0xB3: // cyclic sleep mode
                    break;
                case 0x40:
                    reply.AddRange(ToolId);
                    break;
                case 0x0A: // 00 a1 a0 -> 00 a1 a0 + 128 bytes
                    reply.AddRange(Slice(args, 0, 3));
                    reply.AddRange(Slice(Memory, MemoryAddress(args), 128));
                    break;
                case 0x1A: // 00 a1 a0 + 128 bytes -> 00 a1 a0
                    Array.Copy(args, 3, Memory, MemoryAddress(args), 128);
                    reply.AddRange(Slice(args, 0, 3));
                    break;
                case 0x20: // erase sector 0 (the first 4 KB)
                    for (int i = 0; i < 4096; i++)
                    {
                        Memory[i] = 0xFF;
                    }
                    break;
                case 0x90: // start -> start + 128 bytes
                    reply.Add(args[0]);
                    reply.AddRange(Slice(Eeprom, args[0], 128));
                    break;
                case 0x91: // start + 128 bytes -> start
                    Array.Copy(args, 1, Eeprom, args[0], 128);
                    reply.Add(args[0]);
                    break;
                case 0x92:
                    reply.AddRange(Encoding.ASCII.GetBytes(SerialNumber));
                    break;
                case 0x93:
                    SerialNumber = Text(args, 0, 8);
                    break;
                case 0x30: // 24-bit counts: (P,) T
                    if (HasPressure)
                    {
                        reply.AddRange(Counts(Pressure * 100));
                    }
                    reply.AddRange(Counts((Temperature + 50) * 1000));
                    break;
                case 0xA0:
                case 0xA1:
                    reply.AddRange(RealValues());
                    break;
                case 0x67: // bootload: 01 = ok
                    reply.Add(0x01);
                    break;
                case 0x80: // refresh rate -> starts sample records
                    SampleRate = args[1];
                    SamplingCommand = cmd;
                    NextSample = DateTime.UtcNow;
                    return null;
                case 0x81: // starts real values at the current rate
                    SamplingCommand = cmd;
                    NextSample = DateTime.UtcNow;
                    return null;
                case 0x82:
                    SamplingCommand = 0;
                    break;
                case 0x83:
                    SampleRate = args[0];
                    reply.Add(args[0]);
                    break;
                case 0xB0:
                    PanId = Text(args, 0, 8);
                    break;
                case 0xB1:
                    EncryptionKey = Text(args, 0, 8);
                    break;
                case 0xB4:
                    PanId = Text(args, 0, 8);
                    EncryptionKey = Text(args, 8, 8);
                    break;
                default:
                    return null;
            }

            return reply.ToArray();
        }

        /// <summary>
        /// The data of the next continuous sample: for 0x80, a count of 1 then the record
        /// <c>tool serial(10) label(12) [P] T</c>; for 0x81, the real values.
        /// </summary>
        public byte[] NextSampleData()
        {
            NextSample = NextSample.AddSeconds(SampleRate);
            if (SamplingCommand == 0x81)
            {
                return RealValues();
            }

            List<byte> data = new List<byte> { 1, ToolId[0] };
            data.AddRange(Padded(SerialNumber, 10));
            data.AddRange(Padded(Label, 12));
            data.AddRange(RealValues());
            return data.ToArray();
        }

        private byte[] RealValues()
        {
            List<byte> data = new List<byte>();
            if (HasPressure)
            {
                data.AddRange(BigEndian(Pressure));
            }
            data.AddRange(BigEndian(Temperature));
            return data.ToArray();
        }

        private static int MemoryAddress(byte[] args)
        {
            return (args[1] << 8) | args[2];
        }

        private static byte[] Slice(byte[] source, int start, int length)
        {
            byte[] part = new byte[length];
            Array.Copy(source, start, part, 0, length);
            return part;
        }

        private static string Text(byte[] args, int start, int length)
        {
            return Encoding.ASCII.GetString(args, start, length).TrimEnd('\0');
        }

        private static byte[] Padded(string s, int length)
        {
            byte[] bytes = new byte[length];
            Encoding.ASCII.GetBytes(s, 0, Math.Min(s.Length, length), bytes, 0);
            return bytes;
        }

        private static byte[] Counts(float value)
        {
            int count = Math.Max(0, Math.Min(0xFFFFFF, (int)value));
            return new byte[] { (byte)(count >> 16), (byte)(count >> 8), (byte)count };
        }

        private static byte[] BigEndian(float value)
        {
            byte[] bytes = BitConverter.GetBytes(value);
            Array.Reverse(bytes);
            return bytes;
        }
    }
}
