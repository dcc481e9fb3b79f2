// Stand-in for an XBee-style ZigBee coordinator radio (API mode, no escaping) with its logger nodes,
// used on machines that lack one. It owns a pseudo-terminal, answers AT command frames from its own
// parameters, passes transmit requests to its nodes and sends their replies as receive packets,
// announces nodes with node identification frames, and sends each frame a few milliseconds late.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using ToolSimulator;

namespace RadioSimulator
{
    /// <summary>
    /// A simulated coordinator on a pseudo-terminal. Frames are <c>7E lenHi lenLo data cs</c>, cs =
    /// 0xFF - (byte sum of data). It answers <c>08 id c1 c2 [args]</c> with <c>88 id c1 c2 status
    /// [data]</c>, <c>10 id dst64 dst16 00 00 cmd args</c> with the node's <c>90 src64 src16 01 cmd
    /// data</c>, and <see cref="Announce"/> sends <c>95 src64 src16 02 src16 src64 NI 00 ...</c>.
    /// </summary>
    public class SimulatedRadio : IDisposable
    {
        private static readonly string[] Settable = { "ID", "SC", "SD", "ZS", "NI", "EE", "EO", "KY", "AO", "SP", "SN" };

        private readonly PseudoTerminal pty = new PseudoTerminal();
        private readonly List<byte> input = new List<byte>();
        private readonly List<KeyValuePair<DateTime, byte[]>> outgoing = new List<KeyValuePair<DateTime, byte[]>>();
        private DateTime lastSent = DateTime.MinValue;
        private Thread thread;
        private volatile bool running;

        /// <summary>
        /// The slave path a client opens as its serial port.
        /// </summary>
        public string PortPath { get { return pty.SlavePath; } }

        public List<SimulatedNode> Nodes = new List<SimulatedNode>();

        /// <summary>
        /// The AT parameters in use; <c>RE</c> restores the defaults, <c>WR</c> copies them to
        /// <see cref="Saved"/>.
        /// </summary>
        public Dictionary<string, byte[]> Parameters = Defaults();
        public Dictionary<string, byte[]> Saved = Defaults();

        /// <summary>
        /// Delay of each reply after its request, and the least time between two frames sent, so
        /// that frames arrive one by one as over a radio link.
        /// </summary>
        public int ReplyDelayMs = 10;
        public int FrameGapMs = 20;

        public SimulatedRadio(int numberOfNodes)
        {
            for (int i = 1; i <= numberOfNodes; i++)
            {
                Nodes.Add(new SimulatedNode(i, (byte)(i % 2 == 1 ? 0x08 : 0x09)));
            }
        }

        public void Start()
        {
            running = true;
            thread = new Thread(Run) { IsBackground = true, Name = "SimulatedRadio" };
            thread.Start();
        }

        /// <summary>
        /// The node joins: a node identification frame is sent.
        /// </summary>
        public void Announce(SimulatedNode node)
        {
            List<byte> data = new List<byte> { 0x95 };
            data.AddRange(node.Address64);
            data.AddRange(node.Address16);
            data.Add(0x02);
            data.AddRange(node.Address16);
            data.AddRange(node.Address64);
            data.AddRange(Encoding.ASCII.GetBytes(node.Name));
            data.AddRange(new byte[] { 0x00, 0xFF, 0xFE, 0x02, 0x01, 0xC1, 0x05, 0x10, 0x1E });
            Send(data.ToArray());
        }

        /// <summary>
        /// Wraps frame data in the API envelope.
        /// </summary>
        public static byte[] Frame(byte[] data)
        {
            List<byte> frame = new List<byte> { 0x7E, (byte)(data.Length >> 8), (byte)data.Length };
            frame.AddRange(data);
            frame.Add((byte)(0xFF - data.Sum(b => b)));
            return frame.ToArray();
        }

        private static Dictionary<string, byte[]> Defaults()
        {
            return new Dictionary<string, byte[]>
            {
                { "ID", new byte[8] }, { "SC", new byte[] { 0x7F, 0xFF } }, { "SD", new byte[] { 0x03 } },
                { "ZS", new byte[] { 0x00 } }, { "NI", new byte[] { 0x20 } }, { "EE", new byte[] { 0x00 } },
                { "EO", new byte[] { 0x00 } }, { "KY", new byte[0] }, { "AO", new byte[] { 0x00 } },
                { "SP", new byte[] { 0x00, 0x20 } }, { "SN", new byte[] { 0x00, 0x01 } },
                { "VR", new byte[] { 0x21, 0xA7 } }, { "HV", new byte[] { 0x19, 0x4B } },
            };
        }

        private void Send(byte[] data)
        {
            lock (outgoing)
            {
                outgoing.Add(new KeyValuePair<DateTime, byte[]>(DateTime.UtcNow.AddMilliseconds(ReplyDelayMs), data));
            }
        }

        private void Run()
        {
            while (running)
            {
                try
                {
                    input.AddRange(pty.Read(2));
                    byte[] data;
                    while ((data = NextFrame()) != null)
                    {
                        Handle(data);
                    }

                    foreach (SimulatedNode node in Nodes.Where(n => n.Sampling && DateTime.UtcNow >= n.NextSample))
                    {
                        Reply(node, node.SamplingCommand, node.NextSampleData());
                    }

                    SendDue();
                }
                catch (Exception)
                {
                    // A closed pseudo-terminal ends the loop below; anything else drops the request.
                }
            }
        }

        private void SendDue()
        {
            lock (outgoing)
            {
                if (outgoing.Count > 0 && outgoing[0].Key <= DateTime.UtcNow && (DateTime.UtcNow - lastSent).TotalMilliseconds >= FrameGapMs)
                {
                    pty.Write(Frame(outgoing[0].Value));
                    outgoing.RemoveAt(0);
                    lastSent = DateTime.UtcNow;
                }
            }
        }

        /// <summary>
        /// Takes the next whole frame with a good checksum off the input and returns its data;
        /// null while none is complete. Bytes before a delimiter and frames with a bad checksum are
        /// dropped.
        /// </summary>
        private byte[] NextFrame()
        {
            while (input.Count > 0)
            {
                int start = input.IndexOf(0x7E);
                if (start < 0)
                {
                    input.Clear();
                    return null;
                }

                input.RemoveRange(0, start);
                if (input.Count < 3)
                {
                    return null;
                }

                int length = (input[1] << 8) | input[2];
                if (input.Count < length + 4)
                {
                    return null;
                }

                byte[] data = input.Skip(3).Take(length).ToArray();
                bool good = (byte)(0xFF - data.Sum(b => b)) == input[length + 3];
                input.RemoveRange(0, good ? length + 4 : 1);
                if (good)
                {
                    return data;
                }
            }

            return null;
        }

        private void Handle(byte[] data)
        {
            if (data[0] == 0x08 && data.Length >= 4)
            {
                HandleAT(data[1], Encoding.ASCII.GetString(data, 2, 2), data.Skip(4).ToArray());
            }
            else if (data[0] == 0x10 && data.Length >= 15)
            {
                SimulatedNode node = Nodes.FirstOrDefault(n => n.Address64.SequenceEqual(data.Skip(2).Take(8)));
                byte[] reply = node == null ? null : node.Answer(data[14], data.Skip(15).ToArray());
                if (reply != null)
                {
                    Reply(node, data[14], reply);
                }
            }
        }

        private void HandleAT(byte frameId, string command, byte[] args)
        {
            byte status = 0x00;
            byte[] value = new byte[0];
            if (command == "ND")
            {
                foreach (SimulatedNode node in Nodes)
                {
                    byte[] found = node.Address16.Concat(node.Address64).Concat(Encoding.ASCII.GetBytes(node.Name)).Concat(new byte[] { 0x00 }).ToArray();
                    Send(new byte[] { 0x88, frameId, (byte)'N', (byte)'D', 0x00 }.Concat(found).ToArray());
                }

                return;
            }

            if (command == "RE")
            {
                Parameters = Defaults();
            }
            else if (command == "WR")
            {
                Saved = new Dictionary<string, byte[]>(Parameters);
            }
            else if (Settable.Contains(command) && args.Length > 0)
            {
                Parameters[command] = args;
            }
            else if (Parameters.ContainsKey(command) && command != "KY")
            {
                value = Parameters[command];
            }
            else if (command != "KY" && command != "NR")
            {
                status = 0x02;
            }

            Send(new byte[] { 0x88, frameId, (byte)command[0], (byte)command[1], status }.Concat(value).ToArray());
        }

        private void Reply(SimulatedNode node, byte cmd, byte[] data)
        {
            Send(new byte[] { 0x90 }.Concat(node.Address64).Concat(node.Address16).Concat(new byte[] { 0x01, cmd }).Concat(data).ToArray());
        }

        public void Dispose()
        {
            running = false;
            if (thread != null)
            {
                thread.Join(1000);
            }

            pty.Dispose();
        }
    }
}
